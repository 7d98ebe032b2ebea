/*
 * Turns a string of hex digits into bytes, reading two characters per byte in base 16.
 */
using System;

namespace ALBELOR.CSS.Color {
	static class HexString {
		internal static byte[] ToBytes(string hexString) {
			var bytes = new byte[hexString.Length / 2];
			for (var i = 0; i < hexString.Length; i += 2) {
				bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
			}

			return bytes;
		}
	}
}
