using System.Net;
using System.Net.Sockets;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class WakeOnLanTests
    {
        [Test]
        public void MagicPacketReachesTheGivenHostAndPort()
        {
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // The timeout keeps Receive from blocking forever if nothing arrives.
            receiver.Client.ReceiveTimeout = 5000;
            var port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;

            // The target is given as "mac/host:port".
            WakeOnLan.SendMagicPacketViaAllInterfaces($"01:23:45:67:89:ab/127.0.0.1:{port}");

            IPEndPoint from = null;
            var packet = receiver.Receive(ref from);
            var mac = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab };
            // Six 0xFF bytes followed by the MAC 16 times: 6 + 16 × 6 = 102 bytes.
            var expected = Enumerable.Repeat((byte)0xff, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(b => b)).ToArray();
            CollectionAssert.AreEqual(expected, packet);
        }
    }
}
