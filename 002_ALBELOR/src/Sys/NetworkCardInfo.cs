using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

#nullable enable

namespace ALBELOR.Sys;

/// <summary>
/// Describes one network adapter; Mac holds the address bytes folded big-endian into a long, so a
/// 6-byte MAC fits with room to spare.
/// </summary>
public class NetworkCardInfo {
	public long Mac; //the mac address as a number
	public string Info; //adapter name and description
	public string?MacAddress;
	public bool IsUp;

	const string Separator = "\n";

	public NetworkCardInfo(long mac, string info, string? macAddress = null, bool isUp = true) {
		Mac = mac;
		Info = info;
		MacAddress = macAddress;
		IsUp = isUp;
	}

	/// <summary>
	/// Expects the first 10 characters to be the base-36 MAC as written by MacText, then the info
	/// text; anything shorter yields null.
	/// </summary>
	public static NetworkCardInfo? FromString(string text) {
		if (text.Length < 10) return null;

		var zeg = text.Substring(0, 10);
		text = text.Substring(10).TrimStart();

		var mac = BaseAnyConverter.ToInt64(zeg, 36);

		return new NetworkCardInfo(mac, text);
	}

	/// <summary>
	/// Base-36 padded to 10 characters, so FromString can cut the MAC off at a fixed width
	/// regardless of its value.
	/// </summary>
	public string MacText => BaseAnyConverter.ToString(Mac, 36, 10, null);

	public override string ToString() => MacText + " " + Info;

	/// <summary>
	/// Entries are joined by newline and the whole list is base64-encoded, so Info text with spaces
	/// survives transport as one token.
	/// </summary>
	public static string ListToString(List<NetworkCardInfo> macs) {
		var text = string.Join(Separator, macs.ConvertAll(ni => ni.ToString()).ToArray());
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	/// <summary>
	/// Empty lines are dropped; an entry shorter than 10 characters becomes a null element in the
	/// list.
	/// </summary>
	public static List<NetworkCardInfo> ListFromString(string basetext) {
		var text = Convert.FromBase64String(basetext);
		return Encoding.UTF8.GetString(text).Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries).ToList().ConvertAll(text => FromString(text));
	}

	public static NetworkInterfaceType[] DefaultWantedNetworkAdapterTypes = new NetworkInterfaceType[]{
		NetworkInterfaceType.Wireless80211,
		NetworkInterfaceType.Ethernet,
		NetworkInterfaceType.Ethernet3Megabit,
		NetworkInterfaceType.FastEthernetFx,
		NetworkInterfaceType.FastEthernetT,
		NetworkInterfaceType.GigabitEthernet,
		};

	/// <summary>
	/// Returns only adapters whose type is listed and whose name mentions neither openvpn nor
	/// vmware; adapters that are down are still included with IsUp false.
	/// </summary>
	public static List<NetworkCardInfo> GetNetworkCardInfos(NetworkInterfaceType[]? wantedTypes = null) {
		wantedTypes ??= DefaultWantedNetworkAdapterTypes;

		var infos = new List<NetworkCardInfo>();
		NetworkInterface[] fNics = NetworkInterface.GetAllNetworkInterfaces();
		if (fNics == null || fNics.Length < 1) return infos;

		if (fNics != null) {
			foreach (NetworkInterface adapter in fNics) {
				if (wantedTypes.Contains(adapter.NetworkInterfaceType)) {
					var name = adapter.Name.ToLower();
					//exclude vpns
					if (name.Contains("openvpn")) continue;
					//ignory virtual adapters
					if (name.Contains("vmware")) continue;

					var prop = adapter.GetIPProperties();
					PhysicalAddress phyAdr = adapter.GetPhysicalAddress();
					byte[] bytes = phyAdr.GetAddressBytes();
					long macval = 0;

					// Each byte shifts the value left by 8, e.g. 00-1A-2B gives 0x001A2B.
					for (int i = 0; i < bytes.Length; i++) {
						byte b = bytes[i];
						macval = (macval << 8) + b;
					}

					infos.Add(new NetworkCardInfo(macval, adapter.Name + "=" + adapter.Description, phyAdr.ToString(), adapter.OperationalStatus == OperationalStatus.Up));
				}
			}
		}
		return infos;
	}

}
