/*
 * Named crypto modes exist as static instances that add themselves to a shared list. GetCryptoMode
 * maps a user-given name, ignoring case and accepting aliases, to one of these instances.
 */
using System;
using System.Collections.Generic;

namespace ALBELOR.Cryptography
{
	public class CryptoModes
	{
		public static CryptoModes Rijndael = new CryptoModes("Rijndael");
		public static CryptoModes TripleDES = new CryptoModes("TripleDES");
		public static CryptoModes Flate = new CryptoModes("Flate");

		private string _Name;

		/// <summary>
		/// This field has no initializer, so the constructor creates the list on first use. Each
		/// constructor call appends to it, so List holds the three static modes plus any instance
		/// built later.
		/// </summary>
		private static List<CryptoModes> _List;
		public static List<CryptoModes> List
		{
			get { return _List; }
		}
		public string Name
		{
			get { return _Name; }
		}
		public string XmlName
		{
			get
			{
				if (string.IsNullOrEmpty(Name)) return null;
				return Name.ToLower();
			}
		}

		public CryptoModes(string name)
		{
			_Name = name;
			if (_List == null) _List = new List<CryptoModes>();
			_List.Add(this);
		}

		/// <summary>
		/// Null, empty or unknown names return null. For example, "3DES" lowers to "3des" and
		/// returns TripleDES.
		/// </summary>
		public static CryptoModes GetCryptoMode(string modename)
		{
			if (string.IsNullOrEmpty(modename)) return null;
			switch (modename.ToLower())
			{
				case "flate":
				case "zip":
					return Flate;
				case "rijndael":
					return Rijndael;
				case "tripledes":
				case "tdes":
				case "3des":
				case "3ddes":
					return TripleDES;
			}

			return null;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
