/*
 * Sends and receives multicast UDP on every usable network interface at once. MulticastAnySocket
 * picks interfaces from GetMulticastInterfaces through an optional filter and opens one
 * MulticastSocket per interface for listening. On the first Send it opens one connected UDPSocket
 * per interface and writes each message to all of them. MulticastSocket joins the group on its
 * interface when it prepares to receive. Close shuts both socket lists and clears them, so a later
 * Send builds fresh send sockets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;

namespace ALBELOR.Net;

public class MulticastAnySocket
{
    private Func<NetworkInterface, bool> Filter;
    public readonly IPAddress MulticastAddress;
    public readonly int Port;

    public MulticastAnySocket(string ipAddressAndPort, Func<NetworkInterface, bool> filter = null)
    {
        SetFilter(filter);
        UDPSocket.ParseAddressAndPort(ipAddressAndPort, out MulticastAddress, out Port);
    }

    public MulticastAnySocket(IPAddress multicastAddress, int port, Func<NetworkInterface, bool> filter = null)
    {
        SetFilter(filter);
        MulticastAddress = multicastAddress;
        Port = port;
    }

    /// <summary>
    /// A null filter becomes one that accepts every interface, so GetDesiredInterfaces can apply it
    /// without a check.
    /// </summary>
    private void SetFilter(Func<NetworkInterface, bool> filter)
    {
        Filter = filter ?? (_ => true);
    }

    List<MulticastSocket> ListenSockets;
    List<UDPSocket> SendSockets;

    public void Listen(Action<string> textReceived)
    {
        InitListenSockets(socket => socket.Listen(textReceived));
    }

    public void Listen(Action<byte[]> bytesReceived)
    {
        InitListenSockets(socket => socket.Listen(bytesReceived));
    }

    private void InitListenSockets(Action<MulticastSocket> action)
    {
        ListenSockets = new List<MulticastSocket>();

        // Interfaces are enumerated at call time, so one that comes up later is not covered until
        // Listen is called again.
        foreach (var adapter in GetDesiredInterfaces())
        {
            var s = new MulticastSocket(MulticastAddress, Port, adapter);
            action(s);
            ListenSockets.Add(s);
        }
    }

    private void InitSendSockets()
    {
        SendSockets = new List<UDPSocket>();

        foreach (var adapter in GetDesiredInterfaces())
        {
            var s = new UDPSocket(MulticastAddress, Port, adapter);
            s.Connect();
            SendSockets.Add(s);
        }
    }

    private IEnumerable<NetworkInterface> GetDesiredInterfaces()
    {
        return MulticastSocket.GetMulticastInterfaces().Where(Filter);
    }

    public void Send(string text)
    {
        var message = Encoding.UTF8.GetBytes(text);
        Send(message);
    }

    public void Send(byte[] message)
    {
        // Send sockets are created lazily and kept until Close; if no interface passes the filter,
        // Send writes nothing.
        if (SendSockets == null)
            InitSendSockets();

        foreach (var s in SendSockets)
            s.Send(message);
    }

    public void Close()
    {
        if (SendSockets != null)
        {
            foreach (var s in SendSockets)
                s.CloseSocket();
            SendSockets = null;
        }
        if (ListenSockets != null)
        {
            foreach (var s in ListenSockets)
                s.CloseSocket();
            ListenSockets = null;
        }
    }
}

public class MulticastSocket : UDPSocket
{
    public MulticastSocket(string ipAddressAndPort, NetworkInterface networkInterface = null) : base(ipAddressAndPort, networkInterface)
    {
    }

    public MulticastSocket(IPAddress ipAddress, int port, NetworkInterface networkInterface = null) : base(ipAddress, port, networkInterface)
    {
    }

    /// <summary>
    /// Keeps only interfaces that are up, support multicast, are not loopback and have IPv4
    /// properties plus an IPv4 unicast address; an interface that throws while being inspected is
    /// logged and skipped.
    /// </summary>
    public static IEnumerable<NetworkInterface> GetMulticastInterfaces()
    {
        NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
        foreach (var nic in adapters)
        {
            IPInterfaceProperties adapterProperties;
            try
            {
                adapterProperties = nic.GetIPProperties();
                if (!nic.SupportsMulticast)
                    continue;
                if (OperationalStatus.Up != nic.OperationalStatus)
                    continue;
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                if (null == adapterProperties.GetIPv4Properties())
                    continue;
                if (null == adapterProperties.UnicastAddresses.FirstOrDefault(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)?.Address)
                    continue;
            }
            catch(Exception ex)
            {
                Trace.WriteLine($"multicast adapter enumeration exception: {ex.Message}");
                continue;
            }
            // The yield sits outside the try because C# does not allow yield return inside a try
            // block that has a catch clause.
            yield return nic;
        }
    }

    static NetworkInterface GetAdapterForIP(string adapterIP)
    {
        // Compares the given address with the string form of each unicast address and returns null
        // when no multicast interface has it.
        var nic = MulticastSocket.GetMulticastInterfaces().FirstOrDefault(nic =>
            nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.ToString() == adapterIP)
            );
        return nic;
    }

    protected override void PrepareForReceive()
    {
        base.PrepareForReceive();

        // Join multicast group.
        _Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, GetMulticastOptionForInterface());
    }

    private MulticastOption GetMulticastOptionForInterface()
    {
        // With a bound interface, its IPv4 index selects both the outgoing multicast interface and
        // the interface that joins the group, and an interface without IPv4 properties throws.
        // Without one, the group is joined on IPAddress.Any and the system chooses the interface.
        if (_NetworkInterface != null)
        {
            int adapterIndex = _NetworkInterface.GetIPProperties().GetIPv4Properties()?.Index ?? -1;
            if (adapterIndex == -1)
                throw new Exception($"cannot bind to adapter {_NetworkInterface}");
            Trace.WriteLine($"bind {_IPAddress} to adapter #{adapterIndex} {_NetworkInterface.Name}");
            // The index is converted with HostToNetworkOrder before being passed as the
            // MulticastInterface option value.
            _Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(adapterIndex));
            return new MulticastOption(_IPAddress, adapterIndex);
        }
        return new MulticastOption(_IPAddress, IPAddress.Any);
    }
}
