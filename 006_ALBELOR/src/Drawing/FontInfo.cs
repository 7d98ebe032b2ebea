/*
 * Measures a font's average character size and space width on a given drawing context. The
 * constructor fixes the font parts, falling back to the context's default font, and records the
 * unit, GDI mode and DPI. Calculate fills CharSize and SpaceWidth, which stay empty until it runs.
 * Equality and hashing use all seven stored values, so the same font on another DPI or mode is a
 * different key.
 */
#region Using Directives

using System;
using System.Drawing;

#endregion

namespace ALBELOR.Drawing
{
    public class FontInfo
    {
        #region CharSize

        /// <summary>
        /// Static fields initialise in textual order, so CharSizeBase must stay above
        /// CharSizeString, which formats it.
        /// </summary>
        private static readonly decimal CharSizeBase = 12345678901234567890.00M;
        private static string CharSizeString = string.Format(CharSizeFormat, CharSizeBase) + "M";
        private const int CharSizeCount = 23;
        private const string CharSizeFormat = "{0:###,###,###,###,###,###,###,###,###,###.00}";

        private Size _CharSize = Size.Empty;

        public Size CharSize
        {
            get { return _CharSize; }
        }

        #endregion

        #region SpaceWidth

        private int _SpaceWidth = 0;

        public int SpaceWidth
        {
            get { return _SpaceWidth; }
        }

        #endregion

        #region FontInfo

        private string _FontFamily;
        private string _FontStyle;
        private string _FontSize;
        private GDI.GDIMode _Mode;
        private System.Drawing.GraphicsUnit _Unit;
        private float _DpiX;
        private float _DpiY;

        /// <summary>
        /// A null dc falls back to GDI.DrawContextScreen; a context without Graphics throws. Size
        /// stays a string, as SizeString gives it.
        /// </summary>
        public FontInfo(string family, string style, string size, DrawContext dc)
        {
            if (dc == null) dc = GDI.DrawContextScreen;
            _FontFamily = family == null ? dc.DefaultFont.Family : family;
            _FontStyle = style == null ? dc.DefaultFont.Style : style;
            _FontSize = size == null ? dc.DefaultFont.SizeString : size;
            System.Drawing.Graphics g = dc.Graphics;
            if (g == null) throw new ArgumentNullException("dc.Graphics");
            _Unit = g.PageUnit;
            _Mode = dc.GDIMode;
            _DpiX = g.DpiX;
            _DpiY = g.DpiY;
        }

        internal void Calculate(DrawContext dc)
        {
            if (dc == null)
            {
                _CharSize = Size.Empty;
                _SpaceWidth = 0;
            }
            else
            {
                System.Drawing.Font f = GDICache.GetFont(_FontFamily, _FontStyle, _FontSize);
                System.Drawing.Size size = GDI.GetDimension(FontInfo.CharSizeString, f, dc);
                // The width of the sample string is divided by CharSizeCount and rounded up: a
                // width of 161 gives 7, 162 gives 8.
                _CharSize = new Size((size.Width + CharSizeCount - 1) / CharSizeCount, size.Height);
                size = GDI.GetDimension(" ", f, dc);
                int sw = size.Width;
                // The space width is taken as two thirds of the measured width, by integer
                // division, and kept at least 1: 7 gives 4, and 1 gives 0, which becomes 1.
                sw = sw * 2 / 3;
                if (sw <= 0) sw = 1;
                _SpaceWidth = sw;
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            FontInfo other = obj as FontInfo;
            if (other == null) return base.Equals(obj);
            return _FontFamily == other._FontFamily && _FontStyle == other._FontStyle && _FontSize == other._FontSize
                && _Mode == other._Mode && _Unit == other._Unit && _DpiX == other._DpiX && _DpiY == other._DpiY;
        }

        public override int GetHashCode()
        {
            return _FontFamily.GetHashCode() ^ _FontStyle.GetHashCode() ^ _FontSize.GetHashCode()
                ^ _Mode.GetHashCode() ^ _Unit.GetHashCode() ^ _DpiX.GetHashCode() ^ _DpiY.GetHashCode();
        }
    }
}
