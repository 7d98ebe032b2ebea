/*
 * Mirrors the C structures returned by getifaddrs so that the native list of interfaces can be
 * walked from managed code. Each ifaddrs node points to the next node and to address records whose
 * layouts match sockaddr_in, sockaddr_in6 or sockaddr_ll, depending on the address family.
 */
using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
	// More Information: http://man7.org/linux/man-pages/man3/getifaddrs.3.html
  [StructLayout(LayoutKind.Explicit)]
  internal struct ifa_ifu
    {
      /// <summary>
      /// Both fields share offset zero like a C union, so the same pointer is either the broadcast
      /// address or the point-to-point destination, depending on the interface flags.
      /// </summary>
      [FieldOffset(0)]
      public System.IntPtr ifu_broadaddr;
      [FieldOffset(0)]
      public System.IntPtr ifu_dstaddr;
    }

	// More Information: http://man7.org/linux/man-pages/man3/getifaddrs.3.html
	internal struct ifaddrs
	{
		public nint ifa_next;
		public string ifa_name;
		public uint ifa_flags;
		public nint ifa_addr;
		public nint ifa_netmask;
		public ifa_ifu ifa_ifu;
		public nint ifa_data;
	}

	// More Information: http://man7.org/linux/man-pages/man7/ipv6.7.html
	internal struct in6_addr
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] u6_addr8;
	}

	// More Information: http://man7.org/linux/man-pages/man7/ip.7.html
	internal struct sockaddr_in
	{
		public ushort sin_family;
		public ushort sin_port;
		public uint sin_addr;
	}

	// More Information: http://man7.org/linux/man-pages/man7/ipv6.7.html
	internal struct sockaddr_in6
	{
		public ushort sin6_family;
		public ushort sin6_port;
		public uint sin6_flowinfo;
		public in6_addr sin6_addr;
		public uint sin6_scope_id;
	}

	// More Information: http://man7.org/linux/man-pages/man7/packet.7.html
	internal struct sockaddr_ll
	{
		public ushort sll_family;
		public ushort sll_protocol;
		public int sll_ifindex;
		public ushort sll_hatype;
		public byte sll_pkttype;
		public byte sll_halen;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] sll_addr;
	}
}
