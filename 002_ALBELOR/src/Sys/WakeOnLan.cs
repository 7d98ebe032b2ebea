using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Used to send magic packets
    /// </summary>
    public static class WakeOnLan
    {
        /// <summary>
        /// The payload is six 0xFF bytes followed by the 6-byte MAC repeated 16 times: 6 + 16 * 6 =
        /// 102.
        /// </summary>
        private const int _PayloadSize = 102;

        private static readonly byte[] Preamble = [255, 255, 255, 255, 255, 255];
        private static readonly byte[] BroadCast = [255, 255, 255, 255];

        private static int RemotePort = 9;

        public static NetworkInterfaceType[] DefaultWantedNetworkAdapterTypes = [
                         NetworkInterfaceType.Wireless80211,
              NetworkInterfaceType.Ethernet,
              NetworkInterfaceType.Ethernet3Megabit,
              NetworkInterfaceType.FastEthernetFx,
              NetworkInterfaceType.FastEthernetT,
              NetworkInterfaceType.GigabitEthernet
          ];

        public static bool DebugOutput = false;

        public static void SendMagicPacket(string mac, IPEndPoint local = null, IPEndPoint remote = null)
        {
            // Colon-separated input is turned into the dashed form expected by
            // PhysicalAddress.Parse.
            mac = mac.Replace(':', '-').ToUpper();
            SendMagicPacket(PhysicalAddress.Parse(mac), local, remote);
        }

        /// <summary>
        /// Sends a magic packet to a given device on a sub-net directed broadcast address.
        /// Also see: http://en.wikipedia.org/wiki/Wake-on-LAN
        /// </summary>
        /// <example>
        /// WakeOnLan.SendMagicPacket(PhysicalAddress.Parse("00-1E-8C-87-05-F8"));
        /// </example>
        /// <param name="mac">The Media Access Control (MAC) address for the device</param>
        /// <param name="local">An end point that specifies the local Internet Protocol (IP) address and port number of the connection.
        ///                     Leave null to allow the system to assign one in the ephemeral port range.</param>
        /// <param name="remote">An end point that specifies the remote Internet Protocol (IP) address and port number of the connection,
        ///                      this is probably always a subnet wide broadcasting address. Default is always 255.255.255.255:9</param>
        public static void SendMagicPacket(PhysicalAddress mac, IPEndPoint local = null, IPEndPoint remote = null)
        {
            if (remote == null)
            {
                remote = new IPEndPoint(new IPAddress(BroadCast), RemotePort);
            }
            byte[] payload = new byte[_PayloadSize];
            Buffer.BlockCopy(Preamble, 0, payload, 0, Preamble.Length);
            var macBytes = mac.GetAddressBytes();
            // repeat runs from 1 to 16, filling offsets 6 through 96, right after the preamble.
            for (int repeat = 1; repeat < 17; repeat++)
            {
                // Assumes a 6-byte MAC; a shorter address throws an ArgumentException.
                Buffer.BlockCopy(macBytes, 0, payload, 6 * repeat, 6);
            }

            // Binding to a local endpoint chooses which interface the broadcast leaves through.
            using (var udpClient = local == null ? new UdpClient() : new UdpClient(local))
            {
                udpClient.Send(payload, payload.Length, remote);
            }
        }

        /// <param name="macAndIp">mac address, optionally slash and ip address / target broadcast</param>
        public static void SendMagicPacketViaAllInterfaces(string macAndIp)
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            var visitedBroadcastAddresses = new HashSet<IPAddress>();

            // up to three values
            var pc = macAndIp.Split('/');
            // target is behind nat and router port forwarding
            var targetMac = pc[0];

            // After the slash, a host with an optional ":port" is given, reached through a router
            // that forwards the port.
            var targetIP = pc.Length > 1 ? pc[1] : null;

            if (targetIP != null)
            {
                var pp = targetIP.Split(':');
                var routerAddress = Dns.GetHostAddresses(pp[0]);
                // The router port defaults to 9, the same as the broadcast port.
                var routerPort = pp.Length > 1 ? int.Parse(pp[1]) : 9;
                foreach (var routerHost in routerAddress)
                {
                    SendMagicPacket(targetMac, null, new IPEndPoint(routerHost, routerPort));
                }
                // With a target host no local broadcast is sent.
                return;
            }

            foreach (var card in nics)
            {
                try
                {
                    if (!DefaultWantedNetworkAdapterTypes.Contains(card.NetworkInterfaceType))
                    {
                        continue;
                    }

                    if (card.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    var adapterProperties = card.GetIPProperties();
                    if (adapterProperties == null)
                    {
                        continue;
                    }

                    // https://forums.kali.org/showthread.php?23202-What-is-the-broadcast-address-of-address-169-254-0-0
                    foreach (var address in adapterProperties.UnicastAddresses)
                    {
                        var addr = address.Address;
                        if (addr.AddressFamily == AddressFamily.InterNetwork)
                        {
                            var mask = address.IPv4Mask;
                            var broadcast = Abstract.IPAddressExtensions.GetBroadcastAddress(addr, mask);

                            // Interfaces on the same subnet share one broadcast address, so each
                            // subnet is sent to only once.
                            if (!visitedBroadcastAddresses.Add(broadcast))
                            {
                                continue;
                            }

                            if (DebugOutput)
                            {
                                System.Diagnostics.Trace.WriteLine($"{targetMac} => {addr}/{mask} => {broadcast}");
                            }

                            try
                            {
                                // Binding to the interface address with port 0 makes the packet
                                // leave that interface; the broadcast address is the limited one,
                                // not the computed subnet one.
                                SendMagicPacket(targetMac, new IPEndPoint(addr, 0), null);
                            }
                            catch (Exception ex)
                            {
                                // unknown/unreachable
                                System.Diagnostics.Trace.WriteLine($"problem sending to {targetMac} via {addr}/{mask} => {broadcast}: {ex.Message}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one adapter is logged and the loop goes on to the remaining
                    // ones.
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
        }
    }
}
