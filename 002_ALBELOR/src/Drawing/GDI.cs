using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ALBELOR.Drawing
{
	/// <summary>
	/// Text measuring and drawing through GDI+ (System.Drawing), which works on every platform,
	/// plus the gdi32 region calls used for HDC clipping, which need Windows.
	/// </summary>
	public static class GDI
	{
		/// <summary>
		/// Native is the default value of an unset field.
		/// </summary>
		public enum GDIMode
		{
			Native,
			Plus
		}

		#region gdi32

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		[DllImport("gdi32.dll")]
		public static extern bool SetRectRgn(IntPtr hrgn, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		[DllImport("gdi32.dll")]
		public static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		#endregion

		[ThreadStatic]
		private static DrawContext _DrawContextScreen;

		/// <summary>
		/// A per-thread context for measuring, on the Graphics of a 1x1 bitmap, with
		/// FontDescriptor.Default as its default font.
		/// </summary>
		public static DrawContext DrawContextScreen
		{
			get
			{
				if (_DrawContextScreen == null)
				{
					Graphics g = Graphics.FromImage(new Bitmap(1, 1));
					_DrawContextScreen = new DrawContext(g) { DefaultFont = FontDescriptor.Default };
				}
				return _DrawContextScreen;
			}
		}

		/// <summary>
		/// Size of the text on a single line.
		/// </summary>
		public static Size GetDimension(string text, Font font, DrawContext dc)
		{
			Rectangle rect = DrawContext.Common.NoLimitRect;
			DrawString(dc, text, font, Color.Empty, Color.Empty, ref rect, false, true, HorizontalAlign.None, VerticalAlign.None);
			return rect.Size;
		}

		/// <summary>
		/// Measures the text laid out in rect (wrapped at rect's width when multiLine, else on one
		/// line) and, unless measureOnly, fills rect with back (when not empty) and draws the text
		/// with the alignments. rect is in the context's coordinates; on return it keeps its
		/// location and holds the measured size, rounded up.
		/// </summary>
		public static void DrawString(DrawContext dc, string text, Font font, Color fore, Color back, ref Rectangle rect, bool multiLine, bool measureOnly, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign)
		{
			Graphics g = dc.Graphics;
			StringFormat format = GetStringFormat(multiLine, horizontalAlign, verticalAlign);
			SizeF layout = new SizeF(multiLine ? System.Math.Min(rect.Width, DrawContext.Common.NoLimitF) : DrawContext.Common.NoLimitF, DrawContext.Common.NoLimitF);
			SizeF size = g.MeasureString(text, font, layout, format);
			if (!measureOnly)
			{
				RectangleF r = dc.TransformRect((RectangleF)rect);
				if (!back.IsEmpty)
					g.FillRectangle(GDICache.GetBrush(back), r);
				g.DrawString(text, font, GDICache.GetBrush(fore), r, format);
			}
			rect.Size = Size.Ceiling(size);
		}

		[ThreadStatic]
		private static Dictionary<GDICache.StringFormatTypes, StringFormat> _StringFormats;

		/// <summary>
		/// A copy of the GDICache format that also measures trailing spaces, so " " has a width.
		/// </summary>
		private static StringFormat GetStringFormat(bool multiLine, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign)
		{
			GDICache.StringFormatTypes fmt;
			switch (horizontalAlign)
			{
				case HorizontalAlign.Center:
					fmt = GDICache.StringFormatTypes.Center;
					break;
				case HorizontalAlign.Right:
					fmt = GDICache.StringFormatTypes.Right;
					break;
				default:
					fmt = GDICache.StringFormatTypes.Left;
					break;
			}
			switch (verticalAlign)
			{
				case VerticalAlign.Center:
					fmt |= GDICache.StringFormatTypes.Middle;
					break;
				case VerticalAlign.Bottom:
					fmt |= GDICache.StringFormatTypes.Bottom;
					break;
				default:
					fmt |= GDICache.StringFormatTypes.Top;
					break;
			}
			if (!multiLine)
				fmt |= GDICache.StringFormatTypes.NoWrap;

			if (_StringFormats == null)
				_StringFormats = new Dictionary<GDICache.StringFormatTypes, StringFormat>();
			StringFormat format;
			if (!_StringFormats.TryGetValue(fmt, out format))
			{
				format = new StringFormat(GDICache.GetStringFormat(fmt));
				format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				_StringFormats.Add(fmt, format);
			}
			return format;
		}
	}
}
