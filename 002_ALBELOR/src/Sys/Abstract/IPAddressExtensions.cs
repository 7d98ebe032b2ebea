using System.Net;

namespace ALBELOR.Sys.Abstract
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// The address with every host bit of the mask set, e.g. 192.168.1.7/255.255.255.0 gives
        /// 192.168.1.255.
        /// </summary>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            var addressBytes = address.GetAddressBytes();
            var maskBytes = subnetMask.GetAddressBytes();
            var broadcast = new byte[addressBytes.Length];
            for (var i = 0; i < broadcast.Length; i++)
                broadcast[i] = (byte)(addressBytes[i] | ~maskBytes[i]);
            return new IPAddress(broadcast);
        }
    }
}
