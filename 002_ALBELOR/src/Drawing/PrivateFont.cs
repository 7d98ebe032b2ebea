/*
 * Loads zip archives of font resources into a process-wide list. Each zip entry is grouped by its
 * file name without extension, so a font's .css and font files land in one PrivateFont. Load runs
 * under a static lock and skips paths already loaded. Each entry's bytes become a FontFile served
 * as MIME content, and a .css entry is also parsed for family, style and weight to derive the
 * FontStyle used by Matches. SplitCSS is a separate helper that splits one stylesheet into
 * per-font .css files with their url prefixes rewritten.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ALBELOR.Net;
using ICSharpCode.SharpZipLib.Zip;

namespace ALBELOR.Drawing
{
	public class PrivateFont
	{
		#region FontFile
		/// <summary>
		/// Keeps an entry's bytes in memory. Each read of Stream returns a new read-only
		/// MemoryStream over the same array, so readers do not share a position.
		/// </summary>
		public class FontFile : IMimeStreamContent
		{
			public string FileName;
			public FontFile(string name, byte[] bytes)
			{
				FileName = name;
				Bytes = bytes;
				MimeType = MimeTypeMapper.GetMimeType(name);
			}

			public Stream Stream
			{
				get
				{
					return new MemoryStream(Bytes, false);
				}
			}

			public void StreamTo(Stream stream) { Stream.CopyTo(stream); }

			public string MimeType { get; }

			public byte[] Bytes { get; }
			public DateTime Expires { get { return DateTime.MaxValue; } }
			public string SaveAsName { get { return FileName; } }
			public bool ShowInBrowser { get { return false; } }
			public bool SetContentDisposition { get { return false; } }
		}


		#endregion

		public string FileName;
		Dictionary<string, FontFile> Files = new Dictionary<string, FontFile>();

		/// <summary>
		/// Holds the paths already loaded. Where the separator is not '/', paths are lowercased
		/// first, so differently cased paths count as one there but not on '/' systems.
		/// </summary>
		private static readonly HashSet<string> LoadedFiles = new HashSet<string>();

		public static List<PrivateFont> List = new List<PrivateFont>();
		private static object _Lock = new object();

		public static void Load(string path)
		{
			lock (_Lock)
			{
				string absPath = (System.IO.Path.DirectorySeparatorChar == '/') ? path : path.ToLower();

				if (!LoadedFiles.Add(absPath))
				{
					System.Diagnostics.Trace.WriteLine("font from " + path + " already loaded");
					return;
				}
				System.Diagnostics.Trace.WriteLine("load font from " + path);

				ZipFile zf = new ZipFile(path);

				// foreach zipentryfile : if ( dotcss) extract css and build fonts references and paths; else add file data
				foreach (ZipEntry entry in zf)
				{
					string fileName = entry.Name;
					string fontName = Path.GetFileNameWithoutExtension(fileName);

					// Entries with the same base name share one PrivateFont, even across archives;
					// for example, "fonts/Foo.woff" and "Foo.css" both join "Foo".
					PrivateFont privateFont = List.FirstOrDefault(e => e.FileName == fontName);
					if (privateFont == null)
					{
						privateFont = new PrivateFont() { FileName = fontName };
						List.Add(privateFont);
					}


					using (Stream input = zf.GetInputStream(entry))
					{
						// The size comes from the entry header. The loop is needed because Read
						// may return fewer bytes than asked; if the stream ends early, the rest of
						// the array stays zero.
						int size = (int)entry.Size;
						byte[] bytes = new byte[size];
						int read = 0;
						while (read < size)
						{
							int n = input.Read(bytes, read, size - read);
							if (n <= 0)
								break;
							read += n;
						}
						// create  a fontfile for all the files that zip contains, including .css file
						FontFile fontFile = privateFont.AddFile(fileName, bytes);

						switch (Path.GetExtension(fileName).ToLower())
						{
							case ".css":
								#region read css file
								// The first three bytes are hex-encoded to detect UTF-16 and UTF-8
								// byte order marks, which cause the whole load to throw.
								string s = HexBytes(bytes, 3);
								if (s.StartsWith("FEFF") || s.StartsWith("FFFE") || s.StartsWith("EFBBBF"))
									throw new Exception("bom not allowed in " + fileName + " inside " + path);
								privateFont.SetCSS(Encoding.UTF8.GetString(bytes));
								#endregion
								break;
						}

					}
				}

			}
		}

		/// <summary>
		/// Writes two uppercase hex digits per byte and caps count at the array length, so short
		/// files are handled.
		/// </summary>
		private static string HexBytes(byte[] bytes, int count)
		{
			int bytesCount = bytes.Length;
			if (count > bytesCount)
				count = bytesCount;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < count; i++)
				sb.Append(bytes[i].ToString("X2"));
			return sb.ToString();
		}


		// font info
		public string CSS;
		string _FamilyName;
		string _Style;
		string _Weight;
		FontStyle _FontStyle;

		/// <summary>
		/// Takes the text after the first "prop:" up to the next ';' and strips one pair of quotes,
		/// so "font-family: 'Open Sans';" gives Open Sans. A missing property throws only when no
		/// default is given, and the value must end with ';'.
		/// </summary>
		private string GetCSSValue(string prop, string defaultVal = null)
		{
			prop += ":";
			int pos = CSS.IndexOf(prop);
			if (pos < 0)
			{
				if (defaultVal == null)
					throw new Exception("cannot find " + prop + " in CSS " + CSS.Substring(0, System.Math.Min(100, CSS.Length)));
				return defaultVal;
			}
			pos += prop.Length;
			int end = CSS.IndexOf(';', pos);
			string v = CSS.Substring(pos, end - pos).Trim();
			// unquote
			if (v.StartsWith("'") || v.StartsWith("\""))
				v = v.Substring(1, v.Length - 2);
			return v;
		}

		const string FontUrlBasePathForCSSInFontZipFile = "fonts/";
		public const string UrlPrefix = "url('";

		private void SetCSS(string css)
		{
			// Turns url('fonts/ into url('/fonts/, making font urls inside the CSS root-relative.
			CSS = css.Replace(PrivateFont.UrlPrefix + FontUrlBasePathForCSSInFontZipFile, PrivateFont.UrlPrefix + "/" + FontUrlBasePathForCSSInFontZipFile);

			_FamilyName = GetCSSValue("font-family", null);
			_Style = GetCSSValue("font-style", "normal");
			_Weight = GetCSSValue("font-weight", "normal");

			_FontStyle = FontStyle.Regular;
			if (_Style.IndexOf("italic", StringComparison.OrdinalIgnoreCase) >= 0)
				_FontStyle = FontStyle.Italic;

			// Maps CSS weight names to numeric weights and otherwise parses a number, falling back
			// to 400. Only weights above 500 add Bold, so 600 is bold and 500 is not.
			int iWeight = 400;
			switch (_Weight.ToLower())
			{
				case "thin":
				case "hairline":
					iWeight = 100;
					break;
				case "extra light":
				case "ultra light":
					iWeight = 200;
					break;
				case "light":
					iWeight = 300;
					break;
				case "normal":
					iWeight = 400;
					break;
				case "medum":
					iWeight = 500;
					break;
				case "semi bold":
				case "demi bold":
					iWeight = 600;
					break;
				case "bold":
					iWeight = 700;
					break;
				case "extra bold":
				case "ultra bold":
					iWeight = 800;
					break;
				case "heavy":
				case "black":
					iWeight = 900;
					break;
				default:
					if (!Int32.TryParse(_Weight, out iWeight))
					{
						iWeight = 400;
						System.Diagnostics.Trace.WriteLine("unknown font weight in css: " + _Weight);
					}
					break;
			}

			if (iWeight > 500)
				_FontStyle |= FontStyle.Bold;
		}

		private byte[] GetBytes(string fileName) { return GetContent(fileName).Bytes; }

		/// <summary>
		/// Returns null when no file with exactly this name was loaded.
		/// </summary>
		internal IMimeStreamContent GetContent(string fileName)
		{
			FontFile fontFile;
			Files.TryGetValue(fileName, out fontFile);
			return fontFile;
		}



		/// <summary>
		/// Locks the instance's file map and keeps the first entry for a name; a later duplicate is
		/// only traced.
		/// </summary>
		private FontFile AddFile(string name, byte[] bytes)
		{
			lock (Files)
			{
				FontFile fontFile;
				if (!Files.TryGetValue(name, out fontFile))
				{
					fontFile = new FontFile(name, bytes);
					Files.Add(name, fontFile);
				}
				else
					System.Diagnostics.Trace.WriteLine("duplicate entry for fontfile " + name);
				return fontFile;
			}
		}

		public static void SplitCSS(string file)
		{
			string dir = Path.GetDirectoryName(file);
			string[] lines = File.ReadAllLines(file);
			StringBuilder sb = null;
			string fontName = null;

			Action writeFont = () =>
			{
				if (fontName != null)
					File.WriteAllText(Path.Combine(dir, fontName + ".css"), sb.ToString());
			};
			string finalPrefix = null;
			foreach (string line in lines)
			{
				if (line.Contains("@font-face"))
				{
					writeFont();
					fontName = null;
					finalPrefix = null;
					sb = null;
				}
				else if (line.StartsWith("/*"))
					continue;

				// find fontName
				if (fontName == null)
					fontName = FindFontNameWithPrefix(line, out finalPrefix, "../fonts/", "/fonts/", FontUrlBasePathForCSSInFontZipFile);

				// replace the found prefix with fonts/
				string newLine = line;
				if (finalPrefix != null && finalPrefix != FontUrlBasePathForCSSInFontZipFile)
					newLine = line.Replace(finalPrefix, FontUrlBasePathForCSSInFontZipFile);

				if (sb == null)
					sb = new StringBuilder();
				sb.AppendLine(newLine);
			}
			writeFont();
		}

		/// <summary>
		/// Prefixes are tried in the given order. "../fonts/" must come before "/fonts/" and
		/// "fonts/" because those are substrings of it. The name runs from the prefix to the next
		/// '.'.
		/// </summary>
		private static string FindFontNameWithPrefix(string line, out string finalPrefix, params string[] prefixes)
		{
			finalPrefix = null;
			foreach (string prefix in prefixes)
			{
				int pos = line.IndexOf(prefix);
				if (pos >= 0)
				{
					pos += prefix.Length;
					int endPos = line.IndexOf('.', pos);
					finalPrefix = prefix;
					return line.Substring(pos, endPos - pos);
				}
			}
			return null;
		}

		/// <summary>
		/// Requires a case-sensitive exact family name and an exactly equal style, so Bold|Italic
		/// does not match a request for Bold.
		/// </summary>
		internal bool Matches(string familyName, FontStyle style)
		{
			return familyName == _FamilyName && style == _FontStyle;
		}

		internal bool Matches(FontFamily family, FontStyle style)
		{
			return family.Name == _FamilyName && style == _FontStyle;
		}

		public override string ToString() => "PrivateFont " + FileName;

	}
}
