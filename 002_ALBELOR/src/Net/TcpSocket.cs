/*
 * Wraps one TCP connection or one listening port. In server use, Listen binds a TcpListener,
 * retrying for a limited time if the bind fails, and then keeps an asynchronous accept pending,
 * passing each accepted client to the caller's callback. In client use, the socket is built around
 * an existing TcpClient, and Start runs a read loop: each completed read adds its bytes to a
 * growable Buffer, then Received decides whether the next read is issued. The Connected flag is
 * shared by accept, close and disconnect so that each runs its teardown once and accepting stops
 * after Close.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;

namespace ALBELOR.Net {
    public class TcpSocket {
        static int Counter = 1;
        /// <summary>
        /// Each instance takes the next value of a process-wide counter, so ids are unique even
        /// when sockets are created concurrently. Counter starts at 1, so the first socket gets id
        /// 2.
        /// </summary>
        internal int _Id = Interlocked.Increment(ref Counter);
        public int Id => _Id;

        TcpListener? _Listener; //server
        protected TcpClient? _Client; //client

        /// <summary>
        /// Listen uses this as the total window, measured from its first attempt, during which a
        /// failed start is retried once per second.
        /// </summary>
        public static int SocketInUseWaitTime = 30; //wait seconds to retry listen if SocketInUse

        public static bool LogStart = false;

        private System.IO.Stream? _Stream;

        /// <summary>
        /// The network stream is created from _Client on first use and cached, so every later read,
        /// write and timeout setting uses the same stream.
        /// </summary>
        internal System.IO.Stream Stream => _Stream ?? (_Stream = _Client.GetStream());

        /// <summary>
        /// The receive buffer starts at StartBufferSize. When full it doubles, but never to less
        /// than InitialExpandBufferSize, and a growth beyond MaxBufferSize fails the read.
        /// </summary>
        public int StartBufferSize = 65536;
        public int InitialExpandBufferSize = 524288;
        public int MaxBufferSize = 67108864;

        public int SendBufferSize {
            get { return _Client.SendBufferSize; }
            set { _Client.SendBufferSize = value; }
        }

        /// <summary>
        /// This is the port the listener actually bound to, which differs from the requested one
        /// when port 0 asks the system to choose.
        /// </summary>
        public int ListenerPort => ((IPEndPoint)_Listener.LocalEndpoint).Port;

        public Buffer? Buffer;
        public object? Data;
        public string? Name;

        private AsyncCallback? DoReceiveCallback;
        public IPAddressAndPort? IPAddressAndPortInfo;
        /// <summary>
        /// While true, the read loop re-arms after each receive and Disconnected closes the stream.
        /// GetClient clears it so the caller takes over the client.
        /// </summary>
        public bool OwnsClient = true;
        private Action<TcpClient> OnClientConnect;

        public DateTime StartTime;

        /// <summary>
        /// Starts true. Close and Disconnected clear it, which makes both run only once and stops
        /// BeginAcceptClient from issuing further accepts.
        /// </summary>
        protected bool Connected = true;

        public bool KeepAlive = true;

        public bool IsProxy = false;

        public static bool DebugSocketExceptions = false;
        public bool TraceIOExceptions = false;

        public string? RemoteIP => _Client?.Client?.RemoteEndPoint?.ToString();
        public string? LocalIP => _Client?.Client?.LocalEndPoint?.ToString();

        public TcpSocket() { }
        public TcpSocket(string name, TcpClient client) : this() {
            this.Name = name;
            _Client = client;
        }
        public void Listen(string ipaddrport, Action<TcpClient> onClientConnect) {
            Listen(new IPAddressAndPort(ipaddrport), onClientConnect);
        }
        /// <summary>
        /// Starts the listener with exclusive address use, then begins accepting. If the start
        /// throws a SocketException it retries until SocketInUseWaitTime has elapsed and then
        /// rethrows the last exception.
        /// </summary>
        public void Listen(IPAddressAndPort ipaddrport, Action<TcpClient> onClientConnect) {
            IPAddressAndPortInfo = ipaddrport;
            OnClientConnect = onClientConnect;
            _Listener = new TcpListener(ipaddrport.IPAddr, ipaddrport.Port) {
                ExclusiveAddressUse = true
            };

            var start = DateTime.UtcNow;
            while(true) {
                try {
                    _Listener.Start();
                    var lp = ListenerPort;
                    // This writes the real port back into the caller's address object, so a
                    // request for port 0 reports the port that was actually assigned.
                    if (IPAddressAndPortInfo.Port != lp)
                        IPAddressAndPortInfo.Port = lp;
                    break;
                } catch (System.Net.Sockets.SocketException e) {
                    var dt = DateTime.UtcNow - start;
                    // Example: with a 30 second window and 12.4 seconds elapsed, sw is 17 and the
                    // retry is traced. Once 30 or more seconds have passed, sw is at most 0 and
                    // the exception propagates.
                    var sw = (int)(SocketInUseWaitTime - dt.TotalSeconds);
                    if (sw <= 0)
                        throw;
                    Trace.WriteLine($"listener {ipaddrport} start delayed ({e.Message}), retrying for {sw} seconds");
                    Thread.Sleep(1000);
                    continue;
                }
            }
            BeginAcceptClient();
        }
        void BeginAcceptClient() {
            if (Connected) {
                _Listener.BeginAcceptTcpClient((result) => {
                    // A synchronous completion runs on the thread that called
                    // BeginAcceptTcpClient. Queuing it to the pool keeps a chain of immediate
                    // accepts from nesting calls on one stack.
                    if (result.CompletedSynchronously) {
                        ThreadPool.QueueUserWorkItem((r) => OnAcceptClient((IAsyncResult)r), result);
                    } else {
                        OnAcceptClient(result);
                    }
                }, null);
            }
        }
        private void OnAcceptClient(IAsyncResult result) {
            try {
                // The next accept is issued before this client is handled, so a slow connect
                // callback does not delay other incoming connections.
                BeginAcceptClient();
                var client = _Listener?.EndAcceptTcpClient(result);
                HandleClient(client);
            } catch (Exception e) {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Ensures there is free space in Buffer, creating or growing it, and then starts one
        /// asynchronous read into that space. DoReceive completes the read.
        /// </summary>
        protected void BeginReadStreamToBuffer() {
            if (DoReceiveCallback == null)
                DoReceiveCallback = new AsyncCallback(DoReceive);
            if (Buffer == null) {
                Buffer = new Buffer(StartBufferSize);
            } else {
                if (Buffer.Free <= 0) {
                    // Example: a full 65536-byte buffer grows to 524288 rather than 131072. Later
                    // it doubles to 1048576 and so on up to 67108864. A full buffer of that size
                    // would need 134217728, so the read throws.
                    var sz = Buffer.Size * 2;
                    if (sz < InitialExpandBufferSize)
                        sz = InitialExpandBufferSize;
                    if (sz > MaxBufferSize)
                        throw new Exception($"new buffer size {sz} would exceed maxbuffersize {MaxBufferSize}, but incomplete request");
                    Buffer.Expand(sz);
                }
            }
            if (DebugOutput) {
                System.Diagnostics.Trace.WriteLine($"{this} read offset:{Buffer.AppendOffset} free:{Buffer.Free}");
            }
            Stream.BeginRead(Buffer.Bytes, Buffer.AppendOffset, Buffer.Free, DoReceiveCallback, null);
        }
        public bool DebugOutput = false;

        Func<int, bool> OnReceive;

        /// <summary>
        /// The optional callback gets each read's byte count. Returning false stops further reads,
        /// and without a callback reading continues.
        /// </summary>
        public void Start(Func<int, bool> received = null) {
            OnReceive = received;

            StartTime = DateTime.UtcNow;
            if (LogStart)
                Trace.WriteLine($"start {this}");
            StartReading();
        }
        private void StartReading() {
            SetTimeoutsOnStream();
            try {
                BeginReadStreamToBuffer();
            } catch (Exception e) {
                Trace.WriteLine(e);
                Disconnected();
            }
        }
        /// <summary>
        /// DefaultTimeout is in milliseconds, so 120000 gives 120 seconds for each read and write
        /// timeout.
        /// </summary>
        private void SetTimeoutsOnStream() {
            var stream = Stream;
            stream.ReadTimeout = DefaultTimeout;
            stream.WriteTimeout = DefaultTimeout;
        }

        /// <summary>
        /// Accepts clients with blocking calls until Connected is cleared. An
        /// InvalidOperationException ends the loop, while socket and other errors are traced and
        /// the loop goes on.
        /// </summary>
        private void StartListenThreaded() {
            while (Connected) {
                try {
                    var client = _Listener.AcceptTcpClient();
                    HandleClient(client);
                } catch (System.InvalidOperationException e) {
                    Trace.WriteLine($"listener error: {e}");
                    break;
                } catch (SocketException e) {
                    var w = e.ToString();
                    if (w.Contains("WSACancelBlockingCall") || !Connected) {
                        Trace.WriteLine($"listener socket exception (connected:{Connected}): {w}");
                    } else {
                        Trace.WriteLine($"listener socket error: {w}");
                    }
                } catch (Exception e) {
                    if (Connected) {
                        Trace.WriteLine($"listener error: {e}");
                    }
                }
            }
        }
        protected static void SetNoDelay(TcpClient client) {
            client.NoDelay = true;
        }
        /// <summary>
        /// Turns on TCP keep-alive and disables Nagle batching on the accepted client before giving
        /// it to the connect callback. Any exception from the callback is traced and does not end
        /// accepting.
        /// </summary>
        private void HandleClient(TcpClient? client) {
            try {
                if(DebugOutput) {
                    Trace.WriteLine("incoming tcpclient " + client.Client.RemoteEndPoint.ToString());
                }
                if(client != null) {
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    SetNoDelay(client);

                    OnClientConnect(client);
                }
            } catch(Exception ex) {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Stops the listener and closes the client, only while still connected. Errors during
        /// teardown are ignored, and Connected is cleared only if both steps succeed.
        /// </summary>
        public void Close() {
            if (Connected) {
                try {
                    if (_Listener != null) {
                        _Listener.Stop();
                        _Listener = null;
                    }
                    if (_Client != null) {
                        _Client.Close();
                        _Client = null;
                    }
                    Connected = false;
                } catch {
                }
            }
        }
        /// <summary>
        /// Hands the client to the caller. With OwnsClient false, the read loop stops after the
        /// current receive.
        /// </summary>
        public TcpClient GetClient() {
            this.OwnsClient = false;
            return _Client;
        }
        public static int OpenSockets = 0;
        public static int DefaultTimeout = 120_000;
        /// <summary>
        /// When the socket owns its client and a stream exists, only the stream is closed.
        /// Otherwise Close stops the listener and client.
        /// </summary>
        public virtual void Disconnected() {
            if(LogStart) { 
                var dt = DateTime.UtcNow - StartTime;
                Trace.WriteLine($"disconnect {this} after {dt.TotalMilliseconds}ms");
            }
            if (Connected) {
                Connected = false;
                if(_Stream != null && OwnsClient) { 
                    try {
                        _Stream.Close();
                    } catch(Exception e) {
                        Trace.WriteLine($"{this} tcpsocket error closing stream: {e.GetType().Name} {e.Message}");
                    }
                } else {
                    Close();
                }
            }
        }
        /// <summary>
        /// Completes the pending read and passes the byte count on. Any IOException,
        /// ObjectDisposedException or other exception disconnects the socket, while tracing differs
        /// by type and by the debug flags.
        /// </summary>
        private void DoReceive(IAsyncResult result) {
            try {
                if (result.IsCompleted) {
                    var stream = this.Stream;
                    if(!stream.CanRead)
                        return;

                    int cnt = stream.EndRead(result);
                    // As with accepts, a synchronously completed read is processed on the thread
                    // pool, so repeated immediate reads do not nest ever deeper on one stack.
                    if (result.CompletedSynchronously) {
                        ThreadPool.QueueUserWorkItem((c) => DoReceiveInternal((int)c), cnt);
                    } else {
                        DoReceiveInternal(cnt);
                    }
                }
            } catch (System.IO.IOException e) {
                if(TraceIOExceptions)
                    Trace.WriteLine($"{this} {e.Message}");
                Disconnected();
            } catch (ObjectDisposedException e) {
                Trace.WriteLine($"{this} {e.Message}");
                Disconnected();
            } catch (Exception e) {
                if (DebugSocketExceptions || !(e is SocketException)) {
                    Trace.WriteLine($"{this} {e}");
                }
                Disconnected();
            }
        }
        void DoReceiveInternal(int cnt) {
            try {
                // The buffer length is raised before Received runs, so the callback already sees
                // the new bytes.
                Buffer.Length += cnt;
                var cont = Received(cnt);

                // A count of 0 means the remote side closed the connection. Received is still
                // called with it before disconnecting.
                if (cnt <= 0) {
                    Disconnected();
                } else {
                    if (OwnsClient && cont)
                        BeginReadStreamToBuffer();
                }
            } catch (System.IO.IOException e) {
                // With TraceIOExceptions off, an IOException here is not traced, but the socket
                // is still disconnected.
                if(TraceIOExceptions)
                    HandleReceiveException(e);
                else
                    Disconnected();
            } catch (ObjectDisposedException e) {
                HandleReceiveException(e);
            } catch (System.InvalidOperationException e) {
                HandleReceiveException(e);
            } catch (Exception e) {
                if (DebugSocketExceptions || !(e is SocketException)) {
                    Trace.WriteLine($"{this} {e}");
                }
                Disconnected();
            }
        }
        void HandleReceiveException(Exception ex) {
            Trace.WriteLine($"{this} tcpsocket.receive: {ex.GetType().Name} {ex.Message}");
            Disconnected();
        }
        /// <summary>
        /// Derived classes can override this to parse the buffer. The return value decides whether
        /// the next read is issued.
        /// </summary>
        protected virtual bool Received(int cnt) {
            if (OnReceive == null)
                return true;
            return OnReceive(cnt);
        }
        /// <summary>
        /// Writes synchronously and returns false if the stream cannot write or the write throws.
        /// SocketExceptions are traced only when DebugSocketExceptions is set.
        /// </summary>
        public bool Send(byte[] buf, int offset, int count) {
            try {
                var stream = Stream;
                if (!stream.CanWrite)
                    return false;
                stream.Write(buf, offset, count);
                return true;
            } catch (Exception ex) {
                if (DebugSocketExceptions || !(ex is SocketException))
                    Trace.WriteLine($"{this} tcpsocket.send: {ex.GetType().Name} {ex.Message}");
            }
            return false;
        }
        public void Send(string s) {
            var cb = Encoding.UTF8.GetBytes(s);
            Send(cb, 0, cb.Length);
        }
        /// <summary>
        /// Example: Name "web" and id 3 give "Socket web.3#" followed by the current thread's hash
        /// code. Without a name the text is "Socket 3#...".
        /// </summary>
        public override string ToString() {
            return $"Socket {(String.IsNullOrEmpty(Name) ? String.Empty : Name + ".")}{_Id}#{Thread.CurrentThread.GetHashCode()}";
        }
    }
}
