using System;
using Microsoft.Win32;

namespace ALBELOR.Sys;

public class RegistryHelper {

	/// <summary>
	/// Walks keypath one segment per recursion, creating missing keys; changed is set when a key is
	/// created or the value differs.
	/// </summary>
	public static void Write(RegistryKey basekey, string? keypath, string name, string? value, ref bool changed) {
		if (keypath == null || keypath == string.Empty) {
			//avoid setting it constantly(e.g. for proxy changes)
			if (value != null && ((string?)basekey.GetValue(name)) != value) {
				basekey.SetValue(name, value);
				changed = true;
			}
		}
		else {
			string path = keypath;
			string? wastpath = null;
			var pos = keypath.IndexOf('\\');
			if (pos >= 0) {
				path = keypath[..pos];
				wastpath = keypath[(pos + 1)..];
			}
			var key = basekey.OpenSubKey(path, true);
			if (key == null) {
				key = basekey.CreateSubKey(path);
				changed = true;
			}
			Write(key, wastpath, name, value, ref changed);
			key.Close();

		}
	}

	/// <summary>
	/// Does nothing when path does not exist.
	/// </summary>
	public static void Delete(RegistryKey basekey, string path, string keyname) {
		var k = basekey.OpenSubKey(path, true);
		if (k != null) k.DeleteSubKeyTree(keyname);
	}
}
