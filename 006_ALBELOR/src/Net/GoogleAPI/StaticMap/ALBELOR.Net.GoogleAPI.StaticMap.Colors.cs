/*
 * Defines a fixed set of named static-map colors, each pairing a display name with the code
 * written into map URLs, and keeps a registry of every instance. Each constructor call adds the
 * new object to the shared List, so colors created by callers are found by GetColor alongside the
 * built-in ones.
 */
using System.Collections.Generic;

namespace ALBELOR.Net.GoogleAPI.StaticMap
{
	/// <summary>
	/// Summary description for StaticMapColor.
	/// </summary>
	public class Colors
	{
		public static List<Colors> List;
		public static Colors None;
		public static Colors Black;
		public static Colors Brown;
		public static Colors Green;
		public static Colors Purple;
		public static Colors Yellow;
		public static Colors Blue;
		public static Colors Gray;
		public static Colors Orange;
		public static Colors Red;
		public static Colors White;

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

		static Colors()
		{
			None    = new Colors("None", "");
			Black   = new Colors("Black", "black");
			Brown   = new Colors("Brown", "brown");
			Green   = new Colors("Green", "green");
			Purple  = new Colors("Purple", "purple");
			Yellow  = new Colors("Yellow", "yellow");
			Blue    = new Colors("Blue", "blue");
			Gray    = new Colors("Gray", "gray");
			Orange  = new Colors("Orange", "orange");
			Red     = new Colors("Red", "red");
			White   = new Colors("White", "white");

			if (List == null) 
			{
				List = new List<Colors>();
			}
		}

		public Colors(string name, string code)
		{
			if (List == null) 
			{
				List = new List<Colors>();
			}
			// Duplicates are not filtered, so creating a second "Red" leaves the built-in one
			// first in lookup order.
			List.Add(this);
			_Name = name;
			_Code = code;
		}

		public static Colors GetColor(string colorname)
		{
			// Empty input returns null before the loop, so None, whose code is empty, can be found
			// only by its name; matching is case-insensitive, e.g. "RED" gives Red.
			if (string.IsNullOrEmpty(colorname))
				return null;

			foreach(Colors c in List) 
			{
				if (c == null) 
					continue;
				if (string.Compare(c.Name, colorname, true) == 0 || string.Compare(c.Code, colorname, true) == 0)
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
