using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using ALBELOR.Net;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    public class UdpSocketTests
    {
        [Test]
        public void DatagramsAndGroupMessagesAreReceived()
        {
            var texts = new BlockingCollection<string>();
            var datagrams = new BlockingCollection<byte[]>();
            // The group address lies in the administratively scoped multicast range.
            var groupAddress = IPAddress.Parse("239.255.42.99");
            var loopback = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            // Port 0 picks a free port, read back through Port.
            var udp = new UDPSocket(0);
            var group = new MulticastSocket(groupAddress, 0, loopback);
            try
            {
                // The cast selects the Listen overload that delivers text.
                udp.Listen((Action<string>)texts.Add);
                UDPSocket.SendMessage("127.0.0.1:" + udp.Port, Encoding.UTF8.GetBytes("hello"));
                Assert.IsTrue(texts.TryTake(out var text, 5000));
                Assert.AreEqual("hello", text);

                // the group is joined on the loopback adapter, so the message stays on this host
                group.Listen((Action<byte[]>)datagrams.Add);
                using (var sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Sending through the loopback interface makes the datagram reach the group
                    // joined on that adapter.
                    sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                    sender.SendTo(new byte[] { 1, 2, 3 }, new IPEndPoint(groupAddress, group.Port));
                }
                Assert.IsTrue(datagrams.TryTake(out var datagram, 5000));
                CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, datagram);
            }
            finally
            {
                udp.CloseSocket();
                group.CloseSocket();
            }
        }
    }
}
