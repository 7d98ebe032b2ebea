/*
 * Turns a string into outline geometry instead of an SVG text element, so the output does not
 * depend on fonts at the viewer. GenSVG fills a GraphicsPath from the text and font, stores it as
 * the inherited path, and lets SVGPath write the result. The placement is either a single start
 * point or a layout rectangle, both kept in one rectangle field.
 */
#region Using directives

using ALBELOR.Sys;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using WF = System.Windows.Forms;
#endregion Using directives

namespace ALBELOR.SVG
{
    // w3c Scalable Vector Graphics (SVG) 1.1 Specification
    // http://www.w3.org/TR/2003/REC-SVG11-20030114/
    internal class SVGTextPath : SVGPath
    {
        private string _Text = null;

        private Font _Font = SystemFonts.DefaultFont;
        private RectangleF _LayoutRectangle = RectangleF.Empty;

        #region Public Properties

        internal string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
            }
        }

        internal Font Font
        {
            get
            {
                return _Font;
            }
            set
            {
                _Font = value;
            }
        }

        /// <summary>
        /// A start point is stored as a zero-size rectangle at that position, so setting it
        /// discards any earlier layout size.
        /// </summary>
        internal PointF StartPoint
        {
            get
            {
                return new PointF(_LayoutRectangle.Left, _LayoutRectangle.Top);
            }
            set
            {
                _LayoutRectangle = new RectangleF(value.X, value.Y, 0, 0);
            }
        }

        internal RectangleF LayoutRectangle
        {
            get
            {
                return _LayoutRectangle;
            }
            set
            {
                _LayoutRectangle = value;
            }
        }

        #endregion Public Properties

        #region Constructors

        public SVGTextPath(string text, Font font, PointF startPoint)
        : base(null)
        {
            this.Text = text;
            this.Font = font;
            this.StartPoint = startPoint;
        }

        public SVGTextPath(string text, Font font, RectangleF layoutRectangle)
        : base(null)
        {
            this.Text = text;
            this.Font = font;
            this.LayoutRectangle = layoutRectangle;
        }

        #endregion Constructors

        /// <summary>
        /// Each call rebuilds the path from the current text, font and placement, replacing the
        /// inherited path before the base class writes it.
        /// </summary>
        internal override System.Xml.XmlNode GenSVG(System.Xml.XmlDocument xmlDoc)
        {
            GraphicsPath graphicsPath = new GraphicsPath();

            // AddString takes the em size in world units, which are CSS px (96 per inch) here, as
            // for the font-size SVGStyle writes; a size in points is converted unless already px.
            float emSize = this.Font.Unit == GraphicsUnit.Pixel ? this.Font.Size : this.Font.SizeInPoints * 96f / 72f;

            // Zero width and zero height mean a start point was given, so the point overload is
            // used with no wrapping. For example, a 12-point font becomes 16 px. If either
            // dimension is non-zero, the rectangle overload lays the text out inside it.
            if (this.LayoutRectangle.Width == 0 && this.LayoutRectangle.Height == 0)
            {
                graphicsPath.AddString(
                    this.Text,
                    this.Font.FontFamily,
                    (int)this.Font.Style,
                    emSize,
                    this.StartPoint,
                    StringFormat.GenericDefault);
            }
            else
            {
                graphicsPath.AddString(
                    this.Text,
                    this.Font.FontFamily,
                    (int)this.Font.Style,
                    emSize,
                    this.LayoutRectangle,
                    StringFormat.GenericDefault);
            }

            this._Path = graphicsPath;

            return base.GenSVG(xmlDoc);
        }
    }
}
