namespace ALBELOR.Net;

/// <summary>
/// A request read from a ProtocolSocket: Read parses it piece by piece from the socket's buffer as
/// the bytes arrive, until it is Ready.
/// </summary>
public abstract class ProtocolRequest
{
    protected enum States
    {
        ReadHeader,
        ReadTextContent,
        ReadBinaryContent,
        Ready
    }

    protected States _State = States.ReadHeader;

    public ProtocolSocket Socket;

    protected ProtocolRequest(ProtocolSocket socket)
    {
        Socket = socket;
    }

    public bool Ready => _State == States.Ready;

    /// <summary>
    /// The header is complete; the content may still be arriving.
    /// </summary>
    public bool HeaderReady => _State != States.ReadHeader;

    public abstract string LogInfo { get; }

    public virtual string RemoteIP => Socket?.RemoteIP;

    public string LocalIP => Socket?.LocalIP;

    public abstract void Read(Buffer buffer);

    internal abstract IProtocolResponse ErrorResponse(string msg);
}
