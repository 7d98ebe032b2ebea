/*
 * Reads HL7 messages from a Buffer by waiting for the end tag 0x1C 0x0D and taking everything from
 * the current position up to and including it as the request's Content, then marking the request
 * Ready. The matching response only returns its bytes, never streams and never closes the socket.
 */
namespace ALBELOR.Net;

public class HL7Request : ProtocolRequest
{
    static readonly HL7Response NoResponse = new HL7Response() { Content = Array.Empty<byte>() };

    public override string LogInfo => "?HL7Request.LogInfo";

    /// <summary>
    /// Errors produce the shared empty response, so nothing is written back.
    /// </summary>
    internal override IProtocolResponse ErrorResponse(string msg)
    {
        return NoResponse;
    }

    public const char HL7STARTTAG = (char)0x0B;
    public static readonly byte[] HL7ENDTAG = new byte[] { 0x1C, 0x0D };

    public byte[] Content;

    public HL7Request(ProtocolSocket socket) : base(socket)
    {
    }

    public override void Read(Buffer buffer)
    {
        while (true)
            switch (_State)
            {
                case States.ReadHeader:
                    if (ReadHeader(buffer))
                        continue;
                    return;
                default:
                    return;
            }
    }

    private bool ReadHeader(Buffer buffer)
    {
        // Without a complete end tag nothing is consumed and Read returns, leaving the partial
        // message in the buffer for the next call.
        var endIdx = buffer.IndexOf(HL7ENDTAG);
        if (endIdx < 0)
        {
            return false;
        }

        var msgLength = endIdx + HL7ENDTAG.Length;
        Content = buffer.ReadBinary(msgLength);
        _State = States.Ready;
        return true;
    }
}

public class HL7Response : IProtocolResponse
{
    public byte[] Content;
    public bool CloseSocket => false;

    public byte[] Result => Content;
    public long StreamLength => 0;

    public void StreamTo(Stream stream) { }
}
