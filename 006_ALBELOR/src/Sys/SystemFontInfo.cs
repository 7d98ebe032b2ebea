/*
 * Finds the full path of the file behind a Windows font. The Font and FontFamily overloads reduce
 * to a name plus bold and italic flags. GetFontPath then locates the fonts folder under
 * SystemRoot, and GetFontKey looks the name up in the registry's Fonts key to get the file name. A
 * failed step yields null instead of a path, including when not on Windows, when no registry name
 * contains the font name, or when the resulting file does not exist.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace ALBELOR.Sys
{
	/// <summary>
	/// Dient zur Bereitstellung von Namen und Pfaden von Systemfonts.
	/// </summary>
	public class SystemFontInfo
	{
		/// <summary>
		/// Ermittelt den Namen der Font-Datei eines Fonts
		/// </summary>
		/// <param name="font">Font-Objekt</param>
		/// <returns>Vollstaendig qualifizierter Pfad</returns>
        public static string GetFontFileName( Font font )
		{
			if ( font == null )
				return null;

			// Only Bold and Italic carry over; size, underline and strikeout do not affect the
			// lookup.
			return GetFontFileName( font.FontFamily , font.Bold , font.Italic );
		}

		/// <summary>
		/// Ermittelt den Namen der Font-Datei zu einer FontFamily
		/// </summary>
		/// <param name="fontfamily">FontFamily-Objekt</param>
		/// <returns>Vollstaendig qualifizierter Pfad</returns>
        public static string GetFontFileName( FontFamily fontfamily , bool bold , bool italic )
		{
			if ( fontfamily == null )
				return null;

			return GetFontFileName( fontfamily.Name , bold , italic );
		}

		/// <summary>
		/// Ermittelt den Namen der Font-Datei zu einer FontName
		/// </summary>
		/// <param name="fontname">Name des Fonts</param>
		/// <param name="italic">true falls Italic</param>
		/// <param name="bold">true falls Bold</param>
		/// <returns>Vollstaendig qualifizierter Pfad</returns>
        public static string GetFontFileName( string fontname , bool bold , bool italic )
		{
			if ( fontname == null || fontname == String.Empty )
				return null;

            string fontpath = GetFontPath();

            if (fontpath == null)
                return null;            

            string fontkey = GetFontKey( fontname , bold , italic );

            if (fontkey == null)
                return null;

            // Path.Combine returns the registry value unchanged when it is already rooted, so
            // entries that store a full path also resolve.
            string fullfontpath = Path.Combine( fontpath , fontkey );
            FileInfo fi = new FileInfo( fullfontpath );

            if( fi.Exists == false )
                return null;

            return fi.FullName;
        }

		/// <summary>
		/// Ermittelt den vollqualifizierten Font-Pfad
		/// </summary>
		/// <returns></returns>
		private static string GetFontPath()
		{
            //Windows
            string windowspath = Environment.GetEnvironmentVariable("SystemRoot");

            // SystemRoot exists only on Windows; elsewhere it is null and null is returned.
            if ( String.IsNullOrEmpty( windowspath ) )
                return null;

            DirectoryInfo windowsinfo = new DirectoryInfo( windowspath );

            if ( windowsinfo.Exists == false )
                return null;

            // Windows paths are case-insensitive, so "fonts" matches the Fonts folder.
            string fontssystempath = Path.Combine( windowsinfo.FullName , "fonts" );
            DirectoryInfo fontsinfo = new DirectoryInfo(fontssystempath);

            if ( fontsinfo.Exists == false )
                return null;

            return fontsinfo.FullName;
		}

		/// <summary>
		/// Ermittelt den Font-Dateinamen aus der Registry
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static string GetFontKey( string fontname , bool bold , bool italic )
		{
			// Returns null before touching the registry unless CoreEnvironment.IsWindows is true.
			if( ! CoreEnvironment.IsWindows ) 
			    return null;

				if ( fontname == null || fontname == String.Empty )
					return null;

				Microsoft.Win32.RegistryKey lm = Microsoft.Win32.Registry.LocalMachine;

				// The Windows NT key is tried first, with the other Fonts key as the fallback.
				Microsoft.Win32.RegistryKey fontkey = lm.OpenSubKey( "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts" );

				if ( fontkey == null )
					fontkey = lm.OpenSubKey( "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Fonts" );

				if ( fontkey == null )
					return null;

				// The lowercased name is both the substring every accepted value name must contain
				// and the base of the exact candidates.
				string name = fontname.ToLower();
				string value = name;
 
				if (bold == true)
					value = value + " ###b###";

				if (italic == true)
					value = value + " ###i###";

				// For "Arial" bold italic, value becomes "arial ###b### ###i### (truetype)". The
				// padding is trimmed away again, and any "(true type)" or "(truetype)" already in
				// the name is removed so the suffix is not doubled.
				value = value.ToLower() + "                ";
				value = value.Replace( "(true type)" , "" );
				value = value.Replace( "(truetype)" , "" );
				value = value.Trim();
				value = value + " (truetype)";

				List<string> value_kandidaten = new List<string>();
				
				//Deutsch
				string valuev = value.Replace("###b###", "fett").Replace("###i###", "kursiv");
				string valuev2 = valuev.Replace(" (truetype)", "");

				// The German candidates are "arial fett kursiv (truetype)" and "arial fett
				// kursiv"; the English ones below use "bold italic".
				value_kandidaten.Add(valuev);
				value_kandidaten.Add(valuev2);

				//Englisch
				string valuee = value.Replace("###b###", "bold").Replace("###i###", "italic");
				string valuee2 = valuee.Replace(" (truetype)", "");

				value_kandidaten.Add(valuee);
				value_kandidaten.Add(valuee2); 

				// Word order and spacing of combined styles vary between names, so the variants
				// "kursiv fett", "fettkursiv" and "kursivfett" and their English equivalents are
				// also tried, with and without the suffix.
				if ( bold && italic )
				{
					value_kandidaten.Add( valuev.Replace( "fett kursiv" , "kursiv fett" ) );
					value_kandidaten.Add( valuev.Replace( "fett kursiv" , "fettkursiv" ) );
					value_kandidaten.Add( valuev.Replace( "fett kursiv" , "kursivfett" ) );

					value_kandidaten.Add( valuev2.Replace( "fett kursiv" , "kursiv fett" ) );
					value_kandidaten.Add( valuev2.Replace( "fett kursiv" , "fettkursiv" ) );
					value_kandidaten.Add( valuev2.Replace( "fett kursiv" , "kursivfett" ) );

					value_kandidaten.Add( valuee.Replace( "bold italic" , "italic bold" ) );
					value_kandidaten.Add( valuee.Replace( "bold italic" , "bolditalic" ) );
					value_kandidaten.Add( valuee.Replace( "bold italic" , "italicbold" ) );

					value_kandidaten.Add( valuee2.Replace( "bold italic" , "italic bold" ) );
					value_kandidaten.Add( valuee2.Replace( "bold italic" , "bolditalic" ) );
					value_kandidaten.Add( valuee2.Replace( "bold italic" , "italicbold" ) );
				}

                string[] keys = fontkey.GetValueNames();
                string value_first = null;

				// Only value names containing the font name count, and an exact candidate match
				// returns its data at once.
				foreach ( string key in keys)
				{
					string keylow = key.ToLower();

					if ( keylow.Contains( name ) == false )
					{
						continue;
					}

					// value_first is overwritten for each containing name, so it ends as the last
					// such name, not the first.
					value_first = keylow;

					if ( value_kandidaten.Contains( keylow ) )
					{
						object fontvalue = fontkey.GetValue( key );
						return fontvalue.ToString();
					}
				}

				// Without an exact match, the last name containing the font name is used whatever
				// its style, so a bold lookup for a family with no bold entry returns one of its
				// other entries.
				if ( value_first != null )
				{
					// value_first is lowercased, which still finds the value because registry
					// value names are case-insensitive.
					object fontvalue = fontkey.GetValue( value_first );
					return fontvalue.ToString();
				}

                return null;
		}
	}
}
