/*
 * Sends and receives UDP datagrams over IPv4. Constructors only create the socket. Listen then
 * binds it to all addresses on the configured port and starts a receive loop that hands each
 * datagram to a byte or text callback. Connect instead binds to a local address of the chosen
 * network interface and fixes the remote peer, so Send goes to it. A static helper finds usable
 * IPv4 addresses on active, non-loopback interfaces.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace ALBELOR.Net {
    public class UDPSocket {
        protected Socket _Socket;
        protected int _Port;
        public int Port => _Port;
        protected System.Net.IPAddress _IPAddress;
        protected NetworkInterface _NetworkInterface;
        /// <summary>
        /// All receives share this 4096-byte buffer. Only one receive is pending at a time, because
        /// the next one starts after the previous datagram has been delivered.
        /// </summary>
        byte[] _ReceiveBuffer = new byte[4096];

        public UDPSocket(int port = 0) {
            Init(IPAddress.Any, port, null);
        }
        public UDPSocket(string ipAddressAndPort, NetworkInterface networkInterface) {
            ParseAddressAndPort(ipAddressAndPort, out var ipAddress, out var port);
            Init(ipAddress, port, networkInterface);
        }
        public UDPSocket(IPAddress ipAddress, int port, NetworkInterface networkInterface) {
            Init(ipAddress, port, networkInterface);
        }
        /// <summary>
        /// Stores the target or listen address and port and creates the IPv4 datagram socket.
        /// Binding happens later in Listen or Connect.
        /// </summary>
        protected void Init(IPAddress ipAddress, int port, NetworkInterface networkInterface = null) {
            _IPAddress = ipAddress;
            _Port = port;
            _NetworkInterface = networkInterface;
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
        }
        public static void ParseAddressAndPort(string addressAndPort, out IPAddress address, out int port) {
            var aap = addressAndPort.Split(':');
            address = IPAddress.Parse(aap[0]);
            port = Int32.Parse(aap[1]);
        }
        /// <summary>
        /// A bytes callback registered here takes precedence over a text callback when both are
        /// set.
        /// </summary>
        public void Listen(Action<byte[]> bytesReceived) {
            BytesReceived = bytesReceived;
            StartReceiving();
        }
        internal void Send(byte[] message) {
            _Socket.Send(message);
        }
        public void Listen(Action<string> textReceived) {
            TextReceived = textReceived;
            StartReceiving();
        }
        /// <summary>
        /// Binds to the interface's first IPv4 unicast address, or to any address if none is found,
        /// on a system-chosen port. It then connects to the stored peer, so Send needs no
        /// destination.
        /// </summary>
        public void Connect() { 
            var ui = GetUnicastAddressInformations(_NetworkInterface);
            var ipaddr = ui?.FirstOrDefault()?.Address;
            if (ipaddr == null)
                ipaddr = IPAddress.Any;
            var endpoint = new IPEndPoint(ipaddr, 0);
            _Socket.Bind(endpoint);
            var peer = new IPEndPoint(_IPAddress, _Port);
            _Socket.Connect(peer);//associate remote
        }
        /// <summary>
        /// Called just before Bind in StartReceiving, so derived classes can set socket options
        /// that must precede binding.
        /// </summary>
        protected virtual void PrepareForReceive() {
        }
        /// <summary>
        /// Setting _Socket to null makes the receive loop stop at its next null check.
        /// </summary>
        public void CloseSocket() {
            if (_Socket != null) {
                _Socket.Close();
                _Socket = null;
            }
        }
        Action<byte[]> BytesReceived;
        Action<string> TextReceived;
        /// <summary>
        /// Uses a new socket for one datagram and disposes it afterwards. Failures are traced, not
        /// thrown.
        /// </summary>
        public static void SendMessage(string address, byte[] bytes) {
            try {
                var aap = address.Split(':');
                var ipaddr = IPAddress.Parse(aap[0]);
                var port = Int32.Parse(aap[1]);
                using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                    var produces = new System.Net.IPEndPoint(ipaddr, port);
                    s.Connect(produces);
                    s.Send(bytes, SocketFlags.None);
                }
            } catch(Exception ex) {
                Trace.WriteLine("error broadcasting message to " + address + ": " + ex.Message);
            }
        }
        /// <summary>
        /// Binds to all local addresses on _Port and starts the receive loop. Any failure is traced
        /// and closes the socket.
        /// </summary>
        protected void StartReceiving() {
            try {
                PrepareForReceive();
                _Socket.Bind(new IPEndPoint(IPAddress.Any, _Port));
                // With port 0 the system assigns a port, and it is read back so Port reports it.
                // -1 marks an endpoint that is not an IPEndPoint.
                if (_Port == 0) {
                    _Port = (_Socket.LocalEndPoint as IPEndPoint)?.Port ?? -1;
                }
                BeginReceive();
            } catch (Exception ex) {
                Trace.WriteLine("error running client: " + ex.ToString());
                CloseSocket();
            }
        }
        /// <summary>
        /// Delivers one datagram and issues the next receive. Any other exception is traced and
        /// closes the socket, which ends the loop.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar) {
            try {
                if (_Socket != null) {
                    int read;
                    try {
                        read = _Socket.EndReceive(ar);
                    } catch (SocketException se) when (se.SocketErrorCode == SocketError.MessageSize) {
                        // The buffer holds the first part of the datagram.
                        read = _ReceiveBuffer.Length;
                    }
                    Received(read);
                    BeginReceive();
                }
            } catch (Exception ex) {
                Trace.WriteLine("multicast client receive exception: " + ex.Message);
                CloseSocket();
            }
        }
        /// <summary>
        /// Empty datagrams are skipped. Bytes are copied out before the callback because the shared
        /// buffer is reused. Exceptions from the callbacks are swallowed so the loop continues.
        /// </summary>
        void Received(int count) {
            try {
                if (count > 0) {
                    if (BytesReceived != null) {
                        byte[] b = new byte[count];
                        Array.Copy(_ReceiveBuffer, b, count);
                        BytesReceived(b);
                    } else if (TextReceived != null) {
                        var s = Encoding.UTF8.GetString(_ReceiveBuffer, 0, count);
                        TextReceived(s);
                    }
                }
            } catch {
            }
        }
        void BeginReceive() {
            if (_Socket != null) {
                _Socket.BeginReceive(_ReceiveBuffer, 0, _ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), null);
            }
        }
        /// <summary>
        /// The enumeration is lazy, so interfaces are queried only as the caller iterates.
        /// </summary>
        public static IEnumerable<UnicastIPAddressInformation> GetUnicastAddressInformations() {
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach(var nic in nics) {
                var ips = GetUnicastAddressInformations(nic);
                if(ips != null) {
                    foreach(var ip in ips) {
                        yield return ip;
                    }
                }
            }
        }
        /// <summary>
        /// Returns null for a null adapter, one without unicast addresses, one that is not up, a
        /// loopback adapter, one without IPv4 settings, or when a query throws. Otherwise it
        /// returns its IPv4 unicast addresses.
        /// </summary>
        static IEnumerable<UnicastIPAddressInformation>? GetUnicastAddressInformations(NetworkInterface adapter) {
            if (adapter == null)
                return null;
            try {
                if (!adapter.GetIPProperties().UnicastAddresses.Any())
                    return null; // also filters many virtual

                // Match only active interfaces
                if (OperationalStatus.Up != adapter.OperationalStatus)
                    return null;

                // Exclude loopback interfaces
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    return null;

                // Match only those with ipv4 configuration
                var properties = adapter.GetIPProperties();
                if (properties.GetIPv4Properties() == null)
                    return null;

                // The filter is deferred and runs when the caller enumerates, outside this try
                // block.
                return properties.UnicastAddresses
                    .Where(ua => ua.Address?.AddressFamily == AddressFamily.InterNetwork);
            } catch (Exception ex) {
                Trace.WriteLine("unicast address enumeration exception: " + ex.Message);
            }
            return null;
        }
    }
}
