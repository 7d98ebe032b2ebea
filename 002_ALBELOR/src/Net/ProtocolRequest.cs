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

    /// <summary>
    /// What a handler keeps with the request while its content arrives in parts (e.g. an upload).
    /// </summary>
    public object Object;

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

    /// <summary>
    /// Gives up the request: the connection is closed and nothing more is read.
    /// </summary>
    public void Cancel()
    {
        Socket?.Disconnected();
    }

    public abstract void Read(Buffer buffer);

    internal abstract IProtocolResponse ErrorResponse(string msg);
}
