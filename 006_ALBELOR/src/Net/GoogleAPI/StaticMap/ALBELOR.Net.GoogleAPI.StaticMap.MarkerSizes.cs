/*
 * Defines the marker sizes Normal, Tiny, Mid and Small as named objects with URL codes. Each
 * constructor call registers the new object in a shared List, as Colors does.
 */
using System.Collections.Generic;

namespace ALBELOR.Net.GoogleAPI.StaticMap
{
	/// <summary>
	/// Summary description for StaticMapMarkerSize.
	/// </summary>
	public class MarkerSizes
	{
		public static List<MarkerSizes> List;
		public static MarkerSizes Normal;
		public static MarkerSizes Tiny;
		public static MarkerSizes Mid;
		public static MarkerSizes Small;

		private string _Name;
		private string _Code;

		public string Name
		{
			get 
			{
				return _Name;
			}
		}

		public string Code
		{
			get 
			{
				return _Code;
			}
		}

		static MarkerSizes()
		{
			Normal = new MarkerSizes("Normal", "normal");
			Tiny   = new MarkerSizes("Tiny", "tiny");
			Mid    = new MarkerSizes("Mid", "mid");
			Small  = new MarkerSizes("Small", "small");

			if (List == null) 
			{
				List = new List<MarkerSizes>();
			}
		}

		public MarkerSizes(string name, string code)
		{
			if (List == null) 
			{
				List = new List<MarkerSizes>();
			}
			List.Add(this);
			_Name = name;
			_Code = code;
		}

		public static MarkerSizes GetSize(string sizename)
		{
			// Lookup is case-insensitive on either Name or Code and returns the first match, e.g.
			// "MID" gives Mid; null or empty input gives null.
			if (string.IsNullOrEmpty(sizename))
				return null;

			foreach(MarkerSizes c in List) 
			{
				if (c == null) 
					continue;
				if (string.Compare(c.Name, sizename, true) == 0 || string.Compare(c.Code, sizename, true) == 0)
					return c;
			}
			return null;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
