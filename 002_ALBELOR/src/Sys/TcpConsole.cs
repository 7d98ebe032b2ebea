/*
 * Line-oriented TCP endpoint with two independent roles. As a server, Listen accepts connections
 * on a background accept loop and hands each client to OnClient, or feeds each received line to
 * OnReadLine and writes back its reply, or otherwise passes the raw stream to OnClientStream. As a
 * client, Read and WriteLine lazily connect to Host and Port and share one stream, reconnecting
 * after the server closes it.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ALBELOR.Sys;

[PublicAPI]
public class TcpConsole
{
    private readonly string Host;
    private readonly int    Port;
    public           Func<string, string> OnReadLine;
    public           Action<NetworkStream> OnClientStream; 
    public           Action<TcpClient> OnClient;
    public readonly  TimeSpan ReceiveTimeout;
    public readonly  TimeSpan SendTimeout;
    private          Stream Stream;
    private          StreamReader Reader;

    /// <summary>
    /// Zero timeouts become 0 ms on the TcpClient, which it treats as no timeout.
    /// </summary>
    public TcpConsole(string host, int port) : this(host, port, TimeSpan.Zero, TimeSpan.Zero)
    {
    }

    public TcpConsole(string host, int port, TimeSpan timeout) : this(host, port, timeout, timeout)
    {
    }

    private TcpListener _Listener;

    public TcpConsole()
    {
    }

    public TcpConsole(string host, int port, TimeSpan receiveTimeout, TimeSpan sendTimeout)
    {
        Host = host;
        Port = port;
        ReceiveTimeout = receiveTimeout;
        SendTimeout    = sendTimeout;
    }

    /// <summary>
    /// Port 0 lets the system pick a free port; the real port is read from the listener after it
    /// starts and returned.
    /// </summary>
    public int Listen(int port = 0)
    {
        _Listener = new TcpListener(IPAddress.Any, port);
        _Listener.Start();
        BeginAcceptClient();
        port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
        Trace.WriteLine($"tcpconsole listen on port {port}");
        return port;
    }

    public void Close()
    {
        _Listener.Stop();
    }

    private void BeginAcceptClient()
    {
        // A synchronously completed accept runs on the calling thread, so it is moved to the
        // thread pool to avoid nesting accept loops deeper on one stack.
        _Listener.BeginAcceptTcpClient(result =>
        {
            if (result.CompletedSynchronously)
                ThreadPool.QueueUserWorkItem(r => OnAcceptClient((IAsyncResult)r), result);
            else
                OnAcceptClient(result);
        }, null);
    }

    private void OnAcceptClient(IAsyncResult result)
    {
        try
        {
            // The next accept starts before this client is handled, because HandleClient blocks
            // for the whole connection and other clients must still be accepted.
            BeginAcceptClient();
            TcpClient client = _Listener.EndAcceptTcpClient(result);
            client.NoDelay = true;
            HandleClient(client);
        }
        catch (Exception e)
        {
            Trace.WriteLine(e.ToString());
        }
    }

    private void HandleClient(TcpClient client)
    {
        // OnClient takes full ownership of the client; it is neither wrapped in the error handler
        // nor closed here.
        if (OnClient != null)
        {
            OnClient(client);
            return;
        }

        try
        {
            var stream = client.GetStream();
            if (OnReadLine != null)
            {
                ReadLines(stream);
            }
            else
            {
                OnClientStream(stream);
            }
        }
        catch (Exception e)
        {
            Trace.WriteLine("tcp console client disconnected: " + e.Message);
        }
        finally
        {
            // Every client handled through OnReadLine or OnClientStream is closed once that
            // handler returns or throws.
            client.Close();
        }
    }

    /// <summary>
    /// Reads until the peer closes the connection. A throwing OnReadLine is logged and the next
    /// line is still read; the reply is written as returned, with no newline added. Read errors end
    /// the loop silently.
    /// </summary>
    private void ReadLines(NetworkStream stream)
    {
        try
        {
            var r = new StreamReader(stream);
            while (true)
            {
                var line = r.ReadLine();
                if (line == null) break;
                try
                {
                    var reply = OnReadLine?.Invoke(line);
                    if (reply != null)
                    {
                        stream.WriteString(reply);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("error calling onread: " + e.ToString());
                }
            }
        }
        catch
        {
        }
    }

    private bool Running = true;

    /// <summary>
    /// When the server closes the connection a single null is yielded and the stream is cleared, so
    /// the next iteration connects again.
    /// </summary>
    public IEnumerable<string> Read()
    {
        while (Running)
        {
            EnsureStream();
            var line = Reader.ReadLine();
            if (line == null)
            {
                Reader.Dispose();
                Reader = null;
                Stream = null;
            }
            yield return line;
        }
    }

    public void WriteLine(string line)
    {
        // Connects first if needed, sharing the same connection as Read.
        EnsureStream();
        Stream.WriteString(line + Environment.NewLine);
    }

    private void EnsureStream()
    {
        // The connection is made once and then reused until the server closes it, so Read and
        // WriteLine share one stream.
        if (Stream != null) return;
        // The constructor connects synchronously; timeouts apply to the later reads and writes.
        var client = new TcpClient(Host, Port)
        {
            ReceiveTimeout = (int)ReceiveTimeout.TotalMilliseconds,
            SendTimeout = (int)SendTimeout.TotalMilliseconds,
            NoDelay = true
        };
        Stream = client.GetStream();
        Reader = new StreamReader(Stream);
    }
}
