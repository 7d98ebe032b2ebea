using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using ALBELOR.Net;
using ALBELOR.Sys;
using ICSharpCode.SharpZipLib.Zip;

namespace ALBELOR.Drawing
{
	/// <summary>
	/// Caches GDI objects per thread, because the maps are ThreadStatic. Objects handed out are
	/// shared and stay in the cache, so callers must not dispose them.
	/// </summary>
	public class GDICache
	{
		/// <summary>
		/// Dictionary key that compares the rectangle and the rounding by value.
		/// </summary>
		class GraphicsPathKey
		{
			private Rectangle _Rect;
			private Rounding _Rounding;

			public GraphicsPathKey(Rectangle rect, Rounding rounding)
			{
				_Rect = rect;
				_Rounding = rounding;
			}

			public override bool Equals(object obj)
			{
				GraphicsPathKey key = obj as GraphicsPathKey;

				if (key == null)
					return false;

				return key._Rect == _Rect && key._Rounding == _Rounding;
			}

			public override int GetHashCode()
			{
				return _Rect.GetHashCode() ^ _Rounding.GetHashCode();
			}
		}

		static GDICache()
		{
			// Makes code-page encodings available, since .NET 6 provides only a few encodings by
			// default. .NET Framework has them built in, and under Mono the provider breaks
			// Encoding.GetEncoding(0) (it asks the Windows API), which SharpZipLib needs.
#if NET
			System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
#endif
		}

		[ThreadStatic] private static Dictionary<string, Font> FontMap;
		private static string DefaultFontName = "Arial";
		private static string DefaultFontStyle = "Regular";
		private static string DefaultFontSize = "10";

		/// <summary>
		/// Drops this thread's font map. The Font objects in it are not disposed here.
		/// </summary>
		public static void ResetForThread()
		{
			FontMap = null;
		}

		public static Font GetFont(string name, string style, string size)
		{
			if (FontMap == null)
			{
				FontMap = new Dictionary<string, Font>();
			}
			if (name == null)
				name = DefaultFontName;
			if (style == null)
				style = DefaultFontStyle;
			if (size == null)
				size = DefaultFontSize;
			// The key is lowercased, so "Arial;Bold;10" and "arial;bold;10" share one Font. Size
			// strings that differ, such as "10" and "10.0", create separate entries.
			string key = name + ";" + style + ";" + size;
			key = key.ToLower();
			Font f;
			try
			{
				if (FontMap.TryGetValue(key, out f))
					return f;

				FontStyle fs;
				// If the style cannot be parsed, the result is ignored and fs stays Regular.
				Enum.TryParse(style, true, out fs);
				float fsz = Convert.ToSingle(size, System.Globalization.NumberFormatInfo.InvariantInfo);
				f = new Font(name, fsz, fs);
				FontMap.Add(key, f);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("GDICache error getting font with key " + key + ": " + ex.ToString());
				throw;
			}
			finally
			{
			}
			return f;
		}
		/// <summary>
		/// The size is formatted with the invariant culture to match the parse in GetFont.
		/// </summary>
		internal static Font GetFont(Font font, float size)
		{
			return GetFont(font.Name, font.Style.ToString(), size.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
		}

		/// <summary>
		/// Shared across all threads, so every access locks on the dictionary.
		/// </summary>
		static Dictionary<FontInfo, FontInfo> FontInfoMap = new Dictionary<FontInfo, FontInfo>();

		/// <summary>
		/// Equal requests share one FontInfo instance. Calculate runs under the lock, so each key
		/// is computed exactly once across threads.
		/// </summary>
		public static FontInfo GetFontInfo(string family, string style, string size, DrawContext dc)
		{
			FontInfo fi = new FontInfo(family, style, size, dc);

			FontInfo fiNew;

			lock (FontInfoMap)
			{
				if (!FontInfoMap.TryGetValue(fi, out fiNew))
				{
					fi.Calculate(dc);
					FontInfoMap.Add(fi, fi);
					fiNew = fi;
				}
			}

			return fiNew;
		}

		#region Pen
		[ThreadStatic]
		private static Hashtable PenMap;

		public static Pen GetPen(Color color)
		{
			// An empty color gives a null pen, so callers must check for null.
			if (color.IsEmpty)
				return null;

			if (PenMap == null)
				PenMap = new Hashtable();

			Pen pen = (Pen)PenMap[color];
			if (pen == null)
			{
				pen = new Pen(color);
				PenMap.Add(color, pen);
			}
			return pen;
		}
		#endregion

		#region Brush
		[ThreadStatic]
		private static Hashtable BrushMap;

		public static Brush GetBrush(Color color)
		{
			// NOTE: observations show that brushing with Empty color paints a black rect on black background, so we do NOT do that test!
			if (BrushMap == null)
				BrushMap = new Hashtable();

			Brush brush = (Brush)BrushMap[color];
			if (brush == null)
			{
				brush = new SolidBrush(color);
				BrushMap.Add(color, brush);
			}
			return brush;
		}
		#endregion

		#region StringFormat
		/// <summary>
		/// Horizontal and vertical values are single choices inside their masks. NoWrap and NoClip
		/// are independent flags.
		/// </summary>
		[Flags]
		public enum StringFormatTypes
		{
			Left = 0x00000001,
			Center = 0x00000002,
			Right = 0x00000004,
			HorizontalMask = 0x00000007,
			Top = 0x00000008,
			Middle = 0x00000010,
			Bottom = 0x00000020,
			VerticalMask = 0x00000038,
			NoWrap = 0x0000040,
			NoClip = 0x00000080,
		}

		[ThreadStatic]
		private static Hashtable StringFormats;

		public static StringFormat GetStringFormat(StringFormatTypes fmt)
		{
			if (StringFormats == null)
				StringFormats = new Hashtable();

			StringFormat stringFormat = (StringFormat)StringFormats[fmt];
			if (stringFormat == null)
			{
				// Starts from a copy of GenericTypographic, so the shared instance is left
				// unchanged.
				stringFormat = new StringFormat(StringFormat.GenericTypographic);
				// horiz
				switch (fmt & StringFormatTypes.HorizontalMask)
				{
					case StringFormatTypes.Left:
						stringFormat.Alignment = StringAlignment.Near;
						break;
					case StringFormatTypes.Center:
						stringFormat.Alignment = StringAlignment.Center;
						break;
					case StringFormatTypes.Right:
						stringFormat.Alignment = StringAlignment.Far;
						break;
				}
				// vert
				switch (fmt & StringFormatTypes.VerticalMask)
				{
					case StringFormatTypes.Top:
						stringFormat.LineAlignment = StringAlignment.Near;
						break;
					case StringFormatTypes.Middle:
						stringFormat.LineAlignment = StringAlignment.Center;
						break;
					case StringFormatTypes.Bottom:
						stringFormat.LineAlignment = StringAlignment.Far;
						break;
				}
				if ((fmt & StringFormatTypes.NoWrap) == StringFormatTypes.NoWrap)
					stringFormat.FormatFlags |= StringFormatFlags.NoWrap;

				if ((fmt & StringFormatTypes.NoClip) == StringFormatTypes.NoClip)
					stringFormat.FormatFlags |= StringFormatFlags.NoClip;
				else
					stringFormat.FormatFlags &= ~StringFormatFlags.NoClip;

				stringFormat.FormatFlags &= ~StringFormatFlags.DisplayFormatControl;

				StringFormats[fmt] = stringFormat;
			}
			return stringFormat;
		}
		#endregion

		#region Rounding
		[ThreadStatic]
		private static Hashtable GraphicsPathCache;

		/// <summary>
		/// The path is cached per rectangle and rounding. An empty rounding gives null (RoundRect
		/// returns null), so its lookup misses every time and stores null again.
		/// </summary>
		public static GraphicsPath GetGraphicsPath(Rectangle rect, Rounding rounding)
		{
			if (GraphicsPathCache == null)
				GraphicsPathCache = new Hashtable();

			GraphicsPathKey key = new GraphicsPathKey(rect, rounding);
			GraphicsPath graphicsPath = (GraphicsPath)GraphicsPathCache[key];
			if (graphicsPath == null)
			{
				graphicsPath = RoundRect(rect, rounding);

				GraphicsPathCache[key] = graphicsPath;
			}
			return graphicsPath;
		}

		/// <summary>
		/// Builds the outline clockwise from the top-left. The rounding values are used directly as
		/// the arc size in pixels, so they act as corner diameters. Empty rounding gives null.
		/// </summary>
		public static GraphicsPath RoundRect(Rectangle rect, Rounding rounds)
		{
			if (rounds.IsEmpty)
				return null;

			GraphicsPath path = new GraphicsPath();
			path.StartFigure();
			int t = rect.Top;
			int l = rect.Left;
			int r = rect.Right;
			int b = rect.Bottom;

			int dTopLeft = rounds.TopLeft;
			int dTopRight = rounds.TopRight;
			int dBottomLeft = rounds.BottomLeft;
			int dBottomRight = rounds.BottomRight;

			// A square corner adds the straight edge up to where the next arc starts. After a
			// rounded corner, GraphicsPath joins the segments automatically.
			if (dTopLeft == 0)
				path.AddLine(l, t, r - dTopRight, t);
			else
				path.AddArc(l, t, dTopLeft, dTopLeft, 180, 90);
			if (dTopRight == 0)
				path.AddLine(r, t, r, b - dBottomRight);
			else
				path.AddArc(r - dTopRight, t, dTopRight, dTopRight, 270, 90);
			if (dBottomRight == 0)
				path.AddLine(r, b, l + dBottomLeft, b);
			else
				path.AddArc(r - dBottomRight, b - dBottomRight, dBottomRight, dBottomRight, 0, 90);
			if (dBottomLeft == 0)
				path.AddLine(l, b, l, t + dTopLeft);
			else
				path.AddArc(l, b - dBottomLeft, dBottomLeft, dBottomLeft, 90, 90);
			path.CloseFigure();
			return path;
		}
		#endregion

		public static Size ScreenResolution
		{
			get { return _ScreenResolution; }
			set { _ScreenResolution = value; }
		}

		[ThreadStatic]
		private static Size _ScreenResolution;
		[ThreadStatic]
		private static FontDescriptor _ScreenSystemFont;
		public static FontDescriptor ScreenSystemFont
		{
			get { return _ScreenSystemFont; }
			set { _ScreenSystemFont = value; }
		}


		#region fonts

		/// <summary>
		/// A relative path is resolved against the executable's directory. The path may be a single
		/// file or a directory. Files in a directory are loaded in sorted order, so with duplicate
		/// entry names the earliest file wins.
		/// </summary>
		public static void LoadFonts(string fontPath)
		{
			if (String.IsNullOrEmpty(fontPath))
				return;

			System.Diagnostics.Trace.WriteLine("gdicache loadfonts:" + fontPath);
			if (!Path.IsPathRooted(fontPath))
				fontPath = Path.Combine(Tools.ExeDirectory, fontPath);
			fontPath = Path.GetFullPath(fontPath);
			if (File.Exists(fontPath))
			{
				LoadPrivateFont(fontPath);
			}
			else if (Directory.Exists(fontPath))
			{
				System.Diagnostics.Trace.WriteLine("load fonts from directoy " + fontPath);
				List<string> files = Directory.GetFiles(fontPath).ToList();
				files.Sort();
				foreach (string file in files)
					LoadPrivateFont(file);
			}
			else
				System.Diagnostics.Trace.WriteLine("font path or file not found: " + fontPath);
		}

		/// <summary>
		/// Only .zip archives are loaded. Every other file is ignored.
		/// </summary>
		private static void LoadPrivateFont(string file)
		{
			string ext = Path.GetExtension(file).ToLower();
			switch (ext)
			{
				case ".zip":
					PrivateFont.Load(file);
					break;
			}
		}

		#endregion

		#region merge resources (fichiers css, fonts, etc.) incorpores dans les zip qui contiennent les PrivateFont en lieu et place de fichiers simples

		/// <summary>
		/// Looks up a file by its name without extension among the loaded fonts, then matches the
		/// full filePath against the zip entry names. Returns null if nothing matches.
		/// </summary>
		public static IMimeStreamContent GetFontContent(string filePath)
		{
			string fileName = Path.GetFileNameWithoutExtension(filePath);
			foreach (PrivateFont pf in PrivateFont.List)
				if (pf.FileName == fileName)
					return pf.GetContent(filePath);

			return null;
		}
		#endregion
	}
}
