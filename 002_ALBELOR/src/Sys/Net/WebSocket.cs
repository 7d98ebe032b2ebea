using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ALBELOR.Net;

namespace ALBELOR.Sys.Net
{
    /// <summary>
    /// The server side of a websocket (RFC 6455) on the connection of an HTTP upgrade request:
    /// Start answers the handshake and takes the connection over from its ProtocolSocket; text
    /// messages arrive through OnTextMessage on the websocket's own thread, Send writes one.
    /// </summary>
    public class WebSocket
    {
        public static bool DebugOutput = false;

        /// <summary>
        /// Fixed GUID that RFC 6455 appends to the client key to form the accept key.
        /// </summary>
        const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        const int OpContinuation = 0x0;
        const int OpText = 0x1;
        const int OpBinary = 0x2;
        const int OpClose = 0x8;
        const int OpPing = 0x9;
        const int OpPong = 0xA;

        public Action<string> OnTextMessage;

        readonly object _SendLock = new object();
        TcpClient _Client;
        Stream _Stream;
        bool _Closed;
        string _Name;

        /// <summary>
        /// Base64 of SHA-1 over the trimmed key plus the GUID; key "dGhlIHNhbXBsZSBub25jZQ==" gives
        /// "s3pPLMBiTxaQ9kYGzzhZRbK+xOo=". A null key throws.
        /// </summary>
        public static string GetAcceptKey(string secWebSocketKey)
        {
            using (var sha1 = SHA1.Create())
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(secWebSocketKey.Trim() + AcceptGuid)));
        }

        public void Start(HttpRequest request)
        {
            var socket = request.Socket;
            _Name = "websocket " + request.RemoteIP;
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 101 Switching Protocols\r\n");
            sb.Append("Upgrade: websocket\r\n");
            sb.Append("Connection: Upgrade\r\n");
            sb.Append("Sec-WebSocket-Accept: ").Append(GetAcceptKey(request.SecWebSocketKey)).Append("\r\n");
            var protocol = request.SecWebSocketProtocol;
            // Only the first offered subprotocol is echoed: "chat, superchat" gives "chat".
            if (!string.IsNullOrEmpty(protocol))
                sb.Append("Sec-WebSocket-Protocol: ").Append(protocol.Split(',')[0].Trim()).Append("\r\n");
            // The blank line ends the response header.
            sb.Append("\r\n");

            // The ProtocolSocket reads no more once it has handed out its client.
            _Client = socket.GetClient();
            _Stream = socket.Stream;
            // An open websocket may stay silent for long; only the peer or an error ends it.
            _Stream.ReadTimeout = Timeout.Infinite;
            var handshake = Encoding.ASCII.GetBytes(sb.ToString());
            // Under the send lock, so no frame from another thread can interleave with the
            // handshake bytes.
            lock (_SendLock)
                _Stream.Write(handshake, 0, handshake.Length);
            if (DebugOutput)
                Trace.WriteLine($"{_Name} open");
            // Reading starts only after the handshake has been written.
            new Thread(ReadLoop) { IsBackground = true, Name = _Name }.Start();
        }

        public void Send(string text)
        {
            if (text == null)
                return;
            if (DebugOutput)
                Trace.WriteLine($"{_Name} send {text}");
            SendFrame(OpText, Encoding.UTF8.GetBytes(text));
        }

        void SendFrame(int opcode, byte[] payload)
        {
            var len = payload.Length;
            // Header is 2 bytes below 126, 4 with a 16-bit length up to 65535, else 10 with a
            // 64-bit length. A 300-byte payload gives 0x81, 126, 0x01, 0x2C.
            var header = new byte[len < 126 ? 2 : len <= ushort.MaxValue ? 4 : 10];
            // FIN is always set, so each send is one whole frame; server frames are never masked.
            header[0] = (byte)(0x80 | opcode);
            if (len < 126)
                header[1] = (byte)len;
            else if (len <= ushort.MaxValue)
            {
                header[1] = 126;
                header[2] = (byte)(len >> 8);
                header[3] = (byte)len;
            }
            else
            {
                header[1] = 127;
                // Big-endian; len is an int, so the top four bytes are always zero.
                for (var i = 0; i < 8; i++)
                    header[9 - i] = (byte)((long)len >> (8 * i));
            }
            lock (_SendLock)
            {
                // After Shutdown, frames are dropped without error.
                if (_Closed)
                    return;
                try
                {
                    _Stream.Write(header, 0, header.Length);
                    _Stream.Write(payload, 0, len);
                    _Stream.Flush();
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"{_Name} send error: {e.Message}");
                    // Shutdown takes _SendLock again; Monitor locks are reentrant, so this cannot
                    // deadlock.
                    Shutdown();
                }
            }
        }

        void ReadLoop()
        {
            var message = new MemoryStream();
            var messageOpcode = -1;
            try
            {
                while (!_Closed)
                {
                    var head = ReadExactly(2);
                    if (head == null)
                        break;
                    var fin = (head[0] & 0x80) != 0;
                    var opcode = head[0] & 0x0F;
                    var masked = (head[1] & 0x80) != 0;
                    // 126 and 127 are markers for a 16-bit or 64-bit length that follows.
                    long len = head[1] & 0x7F;
                    if (len == 126)
                    {
                        var ext = ReadExactly(2);
                        if (ext == null)
                            break;
                        len = (ext[0] << 8) | ext[1];
                    }
                    else if (len == 127)
                    {
                        var ext = ReadExactly(8);
                        if (ext == null)
                            break;
                        len = 0;
                        for (var i = 0; i < 8; i++)
                            len = (len << 8) | ext[i];
                    }
                    var mask = masked ? ReadExactly(4) : null;
                    if (masked && mask == null)
                        break;
                    var payload = ReadExactly((int)len);
                    if (payload == null)
                        break;
                    // Client frames carry a 4-byte key: byte i is XORed with key byte i mod 4.
                    if (mask != null)
                        for (var i = 0; i < payload.Length; i++)
                            payload[i] ^= mask[i & 3];

                    // Control frames are handled at once, even between fragments, and never touch
                    // the message buffer.
                    switch (opcode)
                    {
                        case OpClose:
                            if (DebugOutput)
                                Trace.WriteLine($"{_Name} close from peer");
                            // Only the two-byte status code is echoed, never the reason text.
                            SendFrame(OpClose, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                            Shutdown();
                            return;
                        case OpPing:
                            SendFrame(OpPong, payload);
                            continue;
                        case OpPong:
                            continue;
                        case OpText:
                        case OpBinary:
                            // A new text or binary frame drops any unfinished fragmented message.
                            messageOpcode = opcode;
                            message.SetLength(0);
                            break;
                        // Continuation keeps the opcode of the message's first frame.
                        case OpContinuation:
                            break;
                        default:
                            Trace.WriteLine($"{_Name} unknown opcode {opcode}");
                            // Unknown opcodes are skipped; the connection stays open.
                            continue;
                    }
                    message.Write(payload, 0, payload.Length);
                    if (!fin)
                        continue;
                    // Binary messages are read fully but discarded.
                    if (messageOpcode == OpText)
                    {
                        var text = Encoding.UTF8.GetString(message.ToArray());
                        if (DebugOutput)
                            Trace.WriteLine($"{_Name} received {text}");
                        // A failing handler does not end the connection.
                        try
                        {
                            OnTextMessage?.Invoke(text);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine($"{_Name} error handling message: {e}");
                        }
                    }
                    else if (DebugOutput)
                        Trace.WriteLine($"{_Name} ignore binary message of {message.Length} bytes");
                    message.SetLength(0);
                    messageOpcode = -1;
                }
            }
            catch (Exception e)
            {
                // Closing the client ends a blocked read with an error, which is expected after
                // Shutdown and not traced.
                if (!_Closed)
                    Trace.WriteLine($"{_Name} read error: {e.Message}");
            }
            Shutdown();
        }

        /// <summary>
        /// Gives null when the peer ends the stream before count bytes; count 0 gives an empty
        /// array without reading.
        /// </summary>
        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var offset = 0;
            while (offset < count)
            {
                var n = _Stream.Read(buffer, offset, count - offset);
                if (n <= 0)
                    return null;
                offset += n;
            }
            return buffer;
        }

        /// <summary>
        /// Runs once; the flag is set under _SendLock, so no frame is written after it, while the
        /// close itself happens outside the lock.
        /// </summary>
        void Shutdown()
        {
            lock (_SendLock)
            {
                if (_Closed)
                    return;
                _Closed = true;
            }
            if (DebugOutput)
                Trace.WriteLine($"{_Name} closed");
            try
            {
                _Client?.Close();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{_Name} error closing: {e.Message}");
            }
        }
    }
}
