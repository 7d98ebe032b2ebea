/*
 * NUnit tests round-trip two texts through CryptoAdapter's Flate, Rijndael and TripleDES encode
 * and decode under five encodings. Further tests check that a wrong password decodes to null, and
 * check hex conversion both ways, including high bytes, mixed case, and empty, null, odd-length or
 * non-hex input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NUnit.Framework;
using ALBELOR.Cryptography;

namespace ALBELOR.Cryptography
{
	[TestFixture]
	public class CryptoAdapterTest
	{
		/// <summary>
		/// For each encoding, a plain sentence and a string full of umlauts, symbols and control
		/// characters must come back exactly as they went in.
		/// </summary>
		[Test]
		public void TextFlate()
		{
			List<Encoding> encodings = new List<Encoding>();
			encodings.Add(Encoding.BigEndianUnicode);
			encodings.Add(Encoding.Default);
			encodings.Add(Encoding.Unicode);
			encodings.Add(Encoding.UTF32);
			encodings.Add(Encoding.UTF8);
			int i = 0;
			foreach(Encoding enc in encodings)
			{ // Test
				i++;
				string strOriginal = "Hier der erste Probetext";
				string crypted = CryptoAdapter.TextFlateEncode(strOriginal, enc);
				string strDecrypted = CryptoAdapter.TextFlateDecode(crypted, enc); 
				Assert.AreEqual(strOriginal, strDecrypted);

				// The second text adds quote, backslash, \n, \r and \t, so the encoded string must
				// carry these unchanged. The failure message names the encoding.
				strOriginal = "Umlaute: ÄÖÜäöüßáéíóúàèìòùâêîôû Sonderzeichen: @€!\"§$%&/()=?`´\n\r\t²³{[]}\\+#*',.-;:_<>|^°µ";
				crypted = CryptoAdapter.TextFlateEncode(strOriginal, enc);
				strDecrypted = CryptoAdapter.TextFlateDecode(crypted, enc);
				Assert.AreEqual(strOriginal, strDecrypted, "Encoding: " + enc.ToString());
			}
		}

		/// <summary>
		/// The same password is used to encode and decode; only the algorithm differs from
		/// TextFlate.
		/// </summary>
		[Test]
		public void TextRijndael()
		{
			List<Encoding> encodings = new List<Encoding>();
			encodings.Add(Encoding.BigEndianUnicode);
			encodings.Add(Encoding.Default);
			encodings.Add(Encoding.Unicode);
			encodings.Add(Encoding.UTF32);
			encodings.Add(Encoding.UTF8);
			int i = 0;
			foreach(Encoding enc in encodings)
			{ // Test
				i++;
				string strOriginal = "Hier der erste Probetext";
				string pass = "Ima7Dict";
				string crypted = CryptoAdapter.TextRijndaelEncode(strOriginal, enc, pass);
				string strDecrypted = CryptoAdapter.TextRijndaelDecode(crypted, enc, pass);
				Assert.AreEqual(strOriginal, strDecrypted);

				strOriginal = "Umlaute: ÄÖÜäöüßáéíóúàèìòùâêîôû Sonderzeichen: @€!\"§$%&/()=?`´\n\r\t²³{[]}\\+#*',.-;:_<>|^°µ";
				crypted = CryptoAdapter.TextRijndaelEncode(strOriginal, enc, pass);
				strDecrypted = CryptoAdapter.TextRijndaelDecode(crypted, enc, pass);
				Assert.AreEqual(strOriginal, strDecrypted, "Encoding: " + enc.ToString());
			}
		}

		/// <summary>
		/// Same pattern as TextRijndael, using TripleDES.
		/// </summary>
		[Test]
		public void TextTripleDES()
		{
			List<Encoding> encodings = new List<Encoding>();
			encodings.Add(Encoding.BigEndianUnicode);
			encodings.Add(Encoding.Default);
			encodings.Add(Encoding.Unicode);
			encodings.Add(Encoding.UTF32);
			encodings.Add(Encoding.UTF8);
			int i = 0;
			foreach(Encoding enc in encodings)
			{ // Test
				i++;
				string strOriginal = "Hier der erste Probetext";
				string pass = "Ima7Dict";
				string crypted = CryptoAdapter.TextTripleDESEncode(strOriginal, enc, pass);
				string strDecrypted = CryptoAdapter.TextTripleDESDecode(crypted, enc, pass);
				Assert.AreEqual(strOriginal, strDecrypted);

				strOriginal = "Umlaute: ÄÖÜäöüßáéíóúàèìòùâêîôû Sonderzeichen: @€!\"§$%&/()=?`´\n\r\t²³{[]}\\+#*',.-;:_<>|^°µ";
				crypted = CryptoAdapter.TextTripleDESEncode(strOriginal, enc, pass);
				strDecrypted = CryptoAdapter.TextTripleDESDecode(crypted, enc, pass);
				Assert.AreEqual(strOriginal, strDecrypted, "Encoding: " + enc.ToString());
			}
		}

		/// <summary>
		/// A wrong password fails the padding check; decoding gives null, not the bytes decrypted
		/// so far.
		/// </summary>
		[Test]
		public void DecodeWithWrongPasswordGivesNull()
		{
			string strOriginal = "Hier der erste Probetext";
			string crypted = CryptoAdapter.TextRijndaelEncode(strOriginal, Encoding.UTF8, "Ima7Dict");
			Assert.IsNull(CryptoAdapter.TextRijndaelDecode(crypted, Encoding.UTF8, "Falsch"));
			crypted = CryptoAdapter.TextTripleDESEncode(strOriginal, Encoding.UTF8, "Ima7Dict");
			Assert.IsNull(CryptoAdapter.TextTripleDESDecode(crypted, Encoding.UTF8, "Falsch"));
		}

		/// <summary>
		/// Expects two hex digits per byte with the leading zero kept, so 10 bytes give 20
		/// characters. Results are compared lower-cased, so either case is accepted.
		/// </summary>
		[Test]
		public void BytesToHexString()
		{
			byte[] original = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			string hex = CryptoAdapter.BytesToHexString(original);
			Assert.AreEqual(20, hex.Length);
			Assert.AreEqual("00010203040506070809", hex.ToLower());
			Assert.AreEqual("00", hex.Substring(0, 2).ToLower());
			Assert.AreEqual("01", hex.Substring(2, 2).ToLower());
			Assert.AreEqual("02", hex.Substring(4, 2).ToLower());
			Assert.AreEqual("03", hex.Substring(6, 2).ToLower());
			Assert.AreEqual("04", hex.Substring(8, 2).ToLower());
			Assert.AreEqual("05", hex.Substring(10, 2).ToLower());
			Assert.AreEqual("06", hex.Substring(12, 2).ToLower());
			Assert.AreEqual("07", hex.Substring(14, 2).ToLower());
			Assert.AreEqual("08", hex.Substring(16, 2).ToLower());
			Assert.AreEqual("09", hex.Substring(18, 2).ToLower());


			// Bytes at 0xfb and above must format as unsigned values, for example "ff", not a
			// negative number.
			original = new byte[] { 0xfb, 0xfc, 0xfd, 0xfe, 0xff };
			hex = CryptoAdapter.BytesToHexString(original);
			Assert.AreEqual(10, hex.Length);
			Assert.AreEqual("fbfcfdfeff", hex.ToLower());
			Assert.AreEqual("fb", hex.Substring(0, 2).ToLower());
			Assert.AreEqual("fc", hex.Substring(2, 2).ToLower());
			Assert.AreEqual("fd", hex.Substring(4, 2).ToLower());
			Assert.AreEqual("fe", hex.Substring(6, 2).ToLower());
			Assert.AreEqual("ff", hex.Substring(8, 2).ToLower());

			original = new byte[256];
			// The loop has no condition and breaks at 255, because with a byte counter a test of i
			// <= 255 is always true and i++ wraps 255 back to 0.
			for(byte i=0; ; i++)
			{
				original[i] = i;
				if(i == 255) break;
			}
			hex = CryptoAdapter.BytesToHexString(original);
			// 256 bytes times 2 digits gives 512 characters.
			Assert.AreEqual(512, hex.Length);
			Assert.AreEqual("000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f202122232425262728292a2b2c2d2e2f303132333435363738393a3b3c3d3e3f404142434445464748494a4b4c4d4e4f505152535455565758595a5b5c5d5e5f606162636465666768696a6b6c6d6e6f707172737475767778797a7b7c7d7e7f808182838485868788898a8b8c8d8e8f909192939495969798999a9b9c9d9e9fa0a1a2a3a4a5a6a7a8a9aaabacadaeafb0b1b2b3b4b5b6b7b8b9babbbcbdbebfc0c1c2c3c4c5c6c7c8c9cacbcccdcecfd0d1d2d3d4d5d6d7d8d9dadbdcdddedfe0e1e2e3e4e5e6e7e8e9eaebecedeeeff0f1f2f3f4f5f6f7f8f9fafbfcfdfeff", 
				hex.ToLower());

			// Empty:
			original = new byte[0];
			// An empty array gives null, not an empty string.
			hex = CryptoAdapter.BytesToHexString(original);
			Assert.AreEqual(null, hex);

			// Null:
			original = null;
			hex = CryptoAdapter.BytesToHexString(original);
			Assert.AreEqual(null, hex);
		}

		/// <summary>
		/// Parses the string in pairs of hex digits into bytes, ignoring case; any malformed input
		/// must give null.
		/// </summary>
		[Test]
		public void HexStringToBytes()
		{
			string hex = "00010203040506070809";
			byte[] excepted = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			byte[] actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted.Length, actual.Length);
			Assert.AreEqual(excepted[0], actual[0]);
			Assert.AreEqual(excepted[1], actual[1]);
			Assert.AreEqual(excepted[2], actual[2]);
			Assert.AreEqual(excepted[3], actual[3]);
			Assert.AreEqual(excepted[4], actual[4]);
			Assert.AreEqual(excepted[5], actual[5]);
			Assert.AreEqual(excepted[6], actual[6]);
			Assert.AreEqual(excepted[7], actual[7]);
			Assert.AreEqual(excepted[8], actual[8]);
			Assert.AreEqual(excepted[9], actual[9]);
			// NUnit's AreEqual compares arrays element by element, so this checks the whole
			// content after the spot checks above.
			Assert.AreEqual(excepted, actual);

			// Could Dotnet be that stupid (as like Java) to (mis)interpret sBytes (byte = signed byte) in C# as unsigned, 
			// if formatting is done by "ByteArray.ToString()"?:
			hex = "fbfcfdfeff";
			excepted = new byte[] { 0xfb, 0xfc, 0xfd, 0xfe, 0xff };
			actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted.Length, actual.Length);
			Assert.AreEqual(excepted[0], actual[0]);
			Assert.AreEqual(excepted[1], actual[1]);
			Assert.AreEqual(excepted[2], actual[2]);
			Assert.AreEqual(excepted[3], actual[3]);
			Assert.AreEqual(excepted[4], actual[4]);
			Assert.AreEqual(excepted, actual);

			// No case sensitivity:
			hex = "FBFCFDFEFF";
			actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted.Length, actual.Length);
			Assert.AreEqual(excepted[0], actual[0]);
			Assert.AreEqual(excepted[1], actual[1]);
			Assert.AreEqual(excepted[2], actual[2]);
			Assert.AreEqual(excepted[3], actual[3]);
			Assert.AreEqual(excepted[4], actual[4]);
			Assert.AreEqual(excepted, actual);

			// Case may differ even within one pair, as in "Fb" and "fC".
			hex = "FbfCFDFEff";
			actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted.Length, actual.Length);
			Assert.AreEqual(excepted[0], actual[0]);
			Assert.AreEqual(excepted[1], actual[1]);
			Assert.AreEqual(excepted[2], actual[2]);
			Assert.AreEqual(excepted[3], actual[3]);
			Assert.AreEqual(excepted[4], actual[4]);
			Assert.AreEqual(excepted, actual);

			// Larger:
			hex = "000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f202122232425262728292a2b2c2d2e2f303132333435363738393a3b3c3d3e3f404142434445464748494a4b4c4d4e4f505152535455565758595a5b5c5d5e5f606162636465666768696a6b6c6d6e6f707172737475767778797a7b7c7d7e7f808182838485868788898a8b8c8d8e8f909192939495969798999a9b9c9d9e9fa0a1a2a3a4a5a6a7a8a9aaabacadaeafb0b1b2b3b4b5b6b7b8b9babbbcbdbebfc0c1c2c3c4c5c6c7c8c9cacbcccdcecfd0d1d2d3d4d5d6d7d8d9dadbdcdddedfe0e1e2e3e4e5e6e7e8e9eaebecedeeeff0f1f2f3f4f5f6f7f8f9fafbfcfdfeff";
			excepted = new byte[256];
			// Same wrap-safe byte loop as in BytesToHexString.
			for(byte i=0; ; i++)
			{
				excepted[i] = i;
				if(i == 255) break;
			}
			actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted.Length, actual.Length);
			Assert.AreEqual(excepted[0], actual[0]);
			// Spot checks at scattered indices point to the failing position before the full
			// comparison.
			Assert.AreEqual(excepted[67], actual[67]);
			Assert.AreEqual(excepted[128], actual[128]);
			Assert.AreEqual(excepted[193], actual[193]);
			Assert.AreEqual(excepted[217], actual[217]);
			Assert.AreEqual(excepted[255], actual[255]);
			Assert.AreEqual(excepted, actual);


			//// Wrong hex String
			// Invalid letters:
			hex = "AAFFGG";
			excepted = null;
			// 'G' is not a hex digit, so the whole result must be null, not the partial bytes from
			// "AAFF".
			actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted, actual);

			// Hex String with uneven length N(= 3):
			hex = "ABC";
			excepted = null;
			// An odd length must give null rather than dropping the last digit.
			actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted, actual);

			// Hex String = null:
			hex = null;
			excepted = null;
			// Null input must give null without throwing.
			actual = CryptoAdapter.HexStringToBytes(hex);
			Assert.AreEqual(excepted, actual);
		}

	}
}
