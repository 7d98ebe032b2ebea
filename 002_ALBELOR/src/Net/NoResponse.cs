using System.IO;

namespace ALBELOR.Net;

/// <summary>
/// The answer that sends nothing now: the request is done with, and its real response goes out
/// later through ProtocolSocket.SendResponse (e.g. a long poll).
/// </summary>
public class NoResponse : IProtocolResponse
{
    public static readonly NoResponse Instance = new();

    NoResponse() { }

    public byte[] Result => null;

    public long StreamLength => 0;

    public bool CloseSocket => false;

    public void StreamTo(Stream outputStream) { }
}
