using System.Diagnostics;
using System.Net.Sockets;

namespace ALBELOR.Net;

/// <summary>
/// Listens on an address and port; every accepted client gets a ProtocolSocket of its own that
/// reads HTTP requests (or HL7 messages, which start with 0x0B) and answers each with what the
/// callback returns. A null answer means "not yet" while the request is still being read; for a
/// whole HTTP request it is answered 404. NoResponse means the response is sent later through
/// SendResponse.
/// </summary>
public class ProtocolSocket : TcpSocket
{
    public delegate IProtocolResponse RequestDelegate(ProtocolRequest request);

    readonly RequestDelegate _RequestCallback;

    ProtocolRequest _Request;

    // answered before all of its content was in: the rest is read, not answered again
    ProtocolRequest _Answered;

    public ProtocolSocket(IPAddressAndPort addrPort, RequestDelegate requestCallback)
    {
        _RequestCallback = requestCallback;
        Listen(addrPort, client => new ProtocolSocket(client, requestCallback).Start());
    }

    ProtocolSocket(TcpClient client, RequestDelegate requestCallback) : base(null, client)
    {
        _RequestCallback = requestCallback;
    }

    protected override bool Received(int cnt)
    {
        var buffer = Buffer;
        // Several requests may arrive in one read (keep-alive), so the loop goes on while bytes are
        // left and each request is answered.
        while (cnt > 0 && buffer.Length > 0)
        {
            var request = _Request ??= buffer.PeekByte() == HL7Request.HL7STARTTAG
                ? new HL7Request(this)
                : new HttpRequest(this);
            IProtocolResponse response;
            try
            {
                request.Read(buffer);
                if (request == _Answered)
                {
                    if (!request.Ready)
                        break;
                    _Request = _Answered = null;
                    continue;
                }
                response = _RequestCallback(request);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{this} {request.LogInfo}: {e}");
                response = request.ErrorResponse(e.ToString());
            }
            if (response == null)
            {
                // not all in yet, or the connection was handed over (websocket); a whole HTTP
                // request nobody answers is not found (NoResponse is the answer that comes later)
                if (!request.Ready || !OwnsClient || !(request is HttpRequest))
                    break;
                response = new HttpResponse("not found") { Status = HttpResponse.Header.NotFound };
            }
            if (!SendResponse(response))
                return false;
            if (!request.Ready)
                _Request = _Answered = request;
        }
        buffer.Collapse();
        return Connected;
    }

    /// <summary>
    /// Writes the response, ends the current request and closes the connection when the response
    /// asks for it.
    /// </summary>
    public bool SendResponse(IProtocolResponse response)
    {
        _Request = null;
        var sent = false;
        try
        {
            var result = response.Result;
            sent = result == null || Send(result, 0, result.Length);
            if (sent)
                response.StreamTo(Stream);
        }
        catch (Exception e)
        {
            Trace.WriteLine($"{this} send response: {e.Message}");
            sent = false;
        }
        if (!sent || response.CloseSocket)
        {
            Disconnected();
            return false;
        }
        return true;
    }
}
