using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ALBELOR.Sys;

public static class RegistryWOW6432 {
	/// <summary>
	/// Predefined hive handle values as passed to the Win32 registry calls.
	/// </summary>
	public static nuint HKEY_LOCAL_MACHINE = 0x80000002u;
	public static nuint HKEY_CURRENT_USER = 0x80000001u;

	internal const int ERROR_SUCCESS = 0x0;
	internal const int ERROR_ACCESS_DENIED = 0x5;
	internal const int ERROR_NO_MORE_ITEMS = 259;

	[DllImport("Advapi32.dll")]
	static extern uint RegOpenKeyEx(nuint hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult);

	[DllImport("Advapi32.dll")]
	static extern uint RegCloseKey(int hKey);

	[DllImport("advapi32.dll")]
	public static extern int RegQueryValueEx(int hKey, string lpValueName, int lpReserved, ref Microsoft.Win32.RegistryValueKind lpType, StringBuilder lpData, ref uint lpcbData);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
	static extern int RegQueryValueEx(int hKey, string lpValueName, int lpReserved, ref Microsoft.Win32.RegistryValueKind lpType, [Out] byte[] lpData, ref uint lpcbData);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
	static extern int RegQueryValueEx(int hKey, string lpValueName, int lpReserved, ref Microsoft.Win32.RegistryValueKind lpType, out uint dwData, ref uint lpcbData);

	[DllImport("advapi32.dll")]
	public static extern int RegEnumKeyEx(nuint hkey, uint index, StringBuilder lpName, ref uint lpcbName, nint reserved, nint lpClass, nint lpcbClass, nint lpftLastWriteTime);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
	static extern int RegEnumValue(int keyBase, int index, StringBuilder nameBuffer, ref int nameLength, nint reserved, ref Microsoft.Win32.RegistryValueKind type, nint data, nint dataLength);

	/// <summary>
	/// WOW64_32Key and WOW64_64Key choose the 32- or 64-bit registry view regardless of the bitness
	/// of this process.
	/// </summary>
	public enum RegSAM {
		QueryValue = 0x0001,
		SetValue = 0x0002,
		CreateSubKey = 0x0004,
		EnumerateSubKeys = 0x0008,
		Notify = 0x0010,
		CreateLink = 0x0020,
		WOW64_32Key = 0x0200,
		WOW64_64Key = 0x0100,
		WOW64_Res = 0x0300,
		Read = 0x00020019,
		Write = 0x00020006,
		Execute = 0x00020019,
		AllAccess = 0x000f003f
	}

	/// <summary>
	/// Splits the key's full name into hive and subkey; only HKEY_LOCAL_MACHINE and
	/// HKEY_CURRENT_USER map to a hive, others give zero.
	/// </summary>
	public static string GetRegKey64(this Microsoft.Win32.RegistryKey inKey, string inPropertyName) {
		string FullName = inKey.ToString();
		string[] split = FullName.Split('\\');
		string hive = split[0];
		string subKeyName = FullName.Substring(FullName.IndexOf('\\') + 1);

		return (GetRegKey64(GetRegHiveFromString(hive), subKeyName, RegSAM.WOW64_64Key, inPropertyName));
	}

	public static string GetRegKey32(this Microsoft.Win32.RegistryKey inKey, string inPropertyName) {
		string FullName = inKey.ToString();
		string[] split = FullName.Split('\\');
		string hive = split[0];
		string subKeyName = FullName.Substring(FullName.IndexOf('\\') + 1);

		return (GetRegKey64(GetRegHiveFromString(hive), subKeyName, RegSAM.WOW64_32Key, inPropertyName));
	}
	public static byte[]? GetRegKey64AsByteArray(this Microsoft.Win32.RegistryKey inKey, string inPropertyName) {
		string FullName = inKey.ToString();
		string[] split = FullName.Split('\\');
		string hive = split[0];
		string subKeyName = FullName.Substring(FullName.IndexOf('\\') + 1);

		return (GetRegKey64AsByteArray(GetRegHiveFromString(hive), subKeyName, RegSAM.WOW64_64Key, inPropertyName));
	}
	public static byte[]? GetRegKey32AsByteArray(this Microsoft.Win32.RegistryKey inKey, string inPropertyName) {
		string FullName = inKey.ToString();
		string[] split = FullName.Split('\\');
		string hive = split[0];
		string subKeyName = FullName.Substring(FullName.IndexOf('\\') + 1);

		return (GetRegKey64AsByteArray(GetRegHiveFromString(hive), subKeyName, RegSAM.WOW64_32Key, inPropertyName));
	}

	static nuint GetRegHiveFromString(string inString) {
		if (inString == "HKEY_LOCAL_MACHINE") {
			return HKEY_LOCAL_MACHINE;
		}
		else if (inString == "HKEY_CURRENT_USER") {
			return HKEY_CURRENT_USER;
		}
		else
			return UIntPtr.Zero;
	}

	public static List<string>? GetRegKey32Subkeys(nuint inHive, string inKeyName) {
		return GetRegKeySubkeys(inHive, inKeyName, RegSAM.WOW64_32Key);
	}

	/// <summary>
	/// Returns null when the key cannot be opened and throws on any enumeration error other than
	/// end of list.
	/// </summary>
	public static List<string>? GetRegKeySubkeys(nuint inHive, string inKeyName, RegSAM in32or64key) {

		int handle = 0;

		try {
			uint lResult = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.EnumerateSubKeys | (int)in32or64key, out handle);
			if (lResult != ERROR_SUCCESS) {
				return (null);
			}
			else {
				var subkeys = new List<string>();
				uint i = 0;
				while (true) {
					// Buffer of 1024 characters per name; lcName is reset each turn because the
					// call overwrites it with the name length.
					StringBuilder lpName = new StringBuilder(1024);
					uint lcName = 1024;
					//RegEnumKeyExW (hkey, dwIndex, lpName, lpcName, dwReserved, lpClass, lpcClass, lpftLastWriteTime)
					int retval = RegEnumKeyEx((nuint)handle, i, lpName, ref lcName, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
					if (retval == ERROR_NO_MORE_ITEMS) break;
					if (retval != ERROR_SUCCESS) throw new Exception("cannot get entry " + i + " in " + inKeyName + ": " + retval);

					var subkeyname = lpName.ToString();
					subkeys.Add(subkeyname);
					i++;
				}
				return subkeys;
			}
		}
		finally {
			if (handle != 0) RegCloseKey(handle);
		}
	}

	public static string? GetRegKey32(nuint inHive, string inKeyName, string inPropertyName) {
		return (GetRegKey64(inHive, inKeyName, RegSAM.WOW64_32Key, inPropertyName));
	}

	/// <summary>
	/// Returns null when the key cannot be opened; the query result is not checked, so a missing
	/// value gives an empty string.
	/// </summary>
	public static string? GetRegKey64(nuint inHive, string inKeyName, RegSAM in32or64key, string inPropertyName) {

		int handle = 0;

		try {
			uint lResult = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out handle);
			if (lResult != ERROR_SUCCESS) {
				return (null);
			}
			else {
				Microsoft.Win32.RegistryValueKind lpRegKeyDataType = Microsoft.Win32.RegistryValueKind.Unknown;
				uint lpcbLength = 1024;
				StringBuilder data = new StringBuilder(1024);
				RegQueryValueEx(handle, inPropertyName, 0, ref lpRegKeyDataType, data, ref lpcbLength);
				return (data.ToString());
			}
		}
		finally {
			if (handle != 0) RegCloseKey(handle);
		}
	}


	public static byte[]? GetRegKey32AsByteArray(nuint inHive, string inKeyName, string inPropertyName) {
		return (GetRegKey64AsByteArray(inHive, inKeyName, RegSAM.WOW64_32Key, inPropertyName));
	}

	public static UInt32 GetRegKey32AsDWORD(nuint inHive, string inKeyName, string inPropertyName) {
		return GetRegKey64AsDWORD(inHive, inKeyName, RegSAM.WOW64_32Key, inPropertyName);
	}
	/// <summary>
	/// Returns 0 both for a key that cannot be opened and for a stored zero.
	/// </summary>
	public static UInt32 GetRegKey64AsDWORD(nuint inHive, string inKeyName, RegSAM in32or64key, string inPropertyName) {

		int handle = 0;

		try {
			uint lResult = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out handle);
			if (lResult != ERROR_SUCCESS) {
				return 0;
			}
			else {
				Microsoft.Win32.RegistryValueKind lpRegKeyDataType = Microsoft.Win32.RegistryValueKind.Unknown;
				uint lpcbLength = 4;
				uint lpData;
				RegQueryValueEx(handle, inPropertyName, 0, ref lpRegKeyDataType, out lpData, ref lpcbLength);
				return (lpData);
			}
		}
		finally {
			if (handle != 0) RegCloseKey(handle);
		}
	}


	public static byte[]? GetRegKey64AsByteArray(nuint inHive, string inKeyName, RegSAM in32or64key, string inPropertyName) {

		int handle = 0;

		try {
			uint lResult = RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out handle);
			if (lResult != ERROR_SUCCESS) {
				return (null);
			}
			else {
				Microsoft.Win32.RegistryValueKind lpRegKeyDataType = Microsoft.Win32.RegistryValueKind.Unknown;
				uint lpcbLength = 1000;
				byte[] lpData = new byte[1000];

				// First call learns the data size in lpcbLength; the second reads into a buffer of
				// exactly that size.
				RegQueryValueEx(handle, inPropertyName, 0, ref lpRegKeyDataType, lpData, ref lpcbLength);

				lpData = new byte[lpcbLength];
				RegQueryValueEx(handle, inPropertyName, 0, ref lpRegKeyDataType, lpData, ref lpcbLength);

				return (lpData);
			}
		}
		finally {
			if (handle != 0) RegCloseKey(handle);
		}
	}
}
