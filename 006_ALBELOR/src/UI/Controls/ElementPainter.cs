/*
 * Static drawing helpers for element parts: check boxes, buttons, tree toggles, plus/minus
 * switches, drop-down buttons, focus frames and scrollbar arrows. Most draw through a DrawContext.
 * Some draw on its raw Graphics after mapping the rectangle with TransformRect. Drop-down button
 * bitmaps are built lazily and shared through a static cache keyed by size and style.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ALBELOR.Drawing;
using ALBELOR.Sys;
using ALBELOR.Util;

namespace ALBELOR.UI.Controls
{
    public class ElementPainter
    {
        public static Size SysCheckBoxSize = ALBELOR.UI.Manager.ClientSystemInformation.MenuCheckSize;

        public static void DrawCheck(DrawContext dc, int dimension, Rectangle r, ALBELOR.UI.Elements.ButtonState cs)
        {
            // The element state maps onto WinForms flags. Unknown becomes flat and greyed, Active
            // becomes flat and checked, and Inactive stays plain flat.
            ButtonState state = ButtonState.Flat;
            switch (cs)
            {
                case ALBELOR.UI.Elements.ButtonState.Unknown:
                    state |= ButtonState.Inactive;
                    break;
                case ALBELOR.UI.Elements.ButtonState.Inactive:
                    break;
                case ALBELOR.UI.Elements.ButtonState.Active:
                    state |= ButtonState.Checked;
                    break;
            }
            int sz = dimension;
            // A box wider than the rectangle is shrunk to width minus 2 and kept square. For
            // example, width 10 and dimension 13 give an 8 by 8 box.
            if (sz > r.Width)
                sz = r.Width - 2;
            int szy = sz;
            // The box is centred. With the rectangle above at height 20, it starts 1 pixel in from
            // the left and 6 down from the top.
            int l = r.Left + (r.Width - sz) / 2;
            int t = r.Top + (r.Height - szy) / 2;
            dc.DrawCheckBox(l, t, sz, szy, state);
        }

        public static void DrawButton(DrawContext dc, Rectangle rect, ALBELOR.UI.Elements.ButtonState bs)
        {
            // The GDI edge drawer works on the underlying Graphics, so the rectangle is mapped
            // through the context first.
            rect = dc.TransformRect(rect);
            ALBELOR.Drawing.GDI.DrawEdge(dc.Graphics, rect, bs);
        }

        public static void DrawToggle(DrawContext dc, Rectangle r, bool expanded, Color foreground, Color background)
        {
            int midx = r.Left + r.Width / 2;
            int midy = r.Top + r.Height / 2;
            // An 8 by 8 box is centred in r. For r = (0,0,20,20), it spans 6 to 14.
            r = new Rectangle(midx - 4, midy - 4, 8, 8);
            int w2 = r.Width / 2;
            int h2 = r.Height / 2;
            Pen pen = GDICache.GetPen(foreground);
            if (pen == null)
                return;
            // Expanded draws a downward triangle filled with the background colour, for example
            // (6,10),(14,10),(10,14). Collapsed draws a right-pointing one filled with the
            // foreground colour. No pen means nothing is drawn.
            Brush brush = GDICache.GetBrush(expanded ? background : foreground);
            Point[] pts;
            if (expanded)
                pts = new Point[] {
					new Point(r.Left, r.Top+h2), new Point(r.Right, r.Top+h2), 
				new Point(r.Left+w2, r.Bottom)};
            else
                pts = new Point[] {new Point(r.Left+w2, r.Top),
                                  new Point(r.Left+w2, r.Bottom), new Point(r.Right, r.Top+h2)};
            dc.FillPolygon(brush, pts);
            dc.DrawPolygon(pen, pts);
        }

        public static void DrawSwitch(DrawContext dc, Rectangle r, bool expanded, Color foreground, Color background)
        {
            int midx = r.Left + r.Width / 2;
            int midy = r.Top + r.Height / 2;
            // A 5 by 5 box is centred in r. For r = (0,0,20,20), it is (8,8,5,5), and the
            // horizontal stroke runs at y 10 from x 8 to 12.
            r = new Rectangle(midx - 2, midy - 2, 5, 5);
            Pen pen = GDICache.GetPen(foreground);
            if (pen == null)
                return;
            dc.DrawLine(pen, r.Left, r.Top + r.Height / 2, r.Right - 1, r.Top + r.Height / 2);
            // Collapsed adds the vertical stroke, turning the minus into a plus.
            if (!expanded)
            {
                dc.DrawLine(pen, r.Left + r.Width / 2, r.Top, r.Left + r.Width / 2, r.Bottom - 1);
            }
            // The frame is grown by 2 on each side to 9 by 9. It is outlined in the system dark
            // control colour, one pixel short so it stays inside.
            r.Inflate(2, 2);
            pen = SystemPens.ControlDark;
            dc.DrawRectangle(pen, new Rectangle(r.Left, r.Top, r.Width - 1, r.Height - 1));
        }

        public static void DrawDropBox(Graphics g, Rectangle rect, bool down)
        {
            ButtonState bs = down ? ButtonState.Pushed : ButtonState.Flat;
            ControlPaint.DrawComboButton(g, rect, bs);
        }

        public static void DrawFocus(DrawContext dc, Rectangle rect, Pen pen)
        {
            // Like DrawButton, this draws on the raw Graphics and maps the rectangle first. The
            // pen outline is followed by the dotted system focus rectangle.
            rect = dc.TransformRect(rect);
            Graphics g = dc.Graphics;
            g.DrawRectangle(pen, rect.Left, rect.Top, rect.Width - 1, rect.Height - 1);
            ControlPaint.DrawFocusRectangle(g, rect);
        }

        /// <summary>
        /// Only the two arrow buttons at the ends are drawn. Each is as long as the bar is thick,
        /// but at most half its length. A vertical 16 by 20 bar gives 10-pixel buttons.
        /// </summary>
        public static void DrawScrollbar(DrawContext dc, ALBELOR.UI.Elements.Scrollbar scrollbar)
        {
            Rectangle r = scrollbar.Rect;
            if (scrollbar.IsVertical)
            {
                int bh = System.Math.Min(r.Width, r.Height / 2);
                ControlPaint.DrawScrollButton(dc.Graphics, new Rectangle(r.Left, r.Top, r.Width, bh), ScrollButton.Up, ButtonState.Flat);
                ControlPaint.DrawScrollButton(dc.Graphics, new Rectangle(r.Left, r.Bottom - bh, r.Width, bh), ScrollButton.Down, ButtonState.Flat);
            }
            else
            {
                int bw = System.Math.Min(r.Height, r.Width / 2);
                ControlPaint.DrawScrollButton(dc.Graphics, new Rectangle(r.Left, r.Top, bw, r.Height), ScrollButton.Left, ButtonState.Flat);
                ControlPaint.DrawScrollButton(dc.Graphics, new Rectangle(r.Right - bw, r.Top, bw, r.Height), ScrollButton.Right, ButtonState.Flat);
            }
        }

        private enum ImageStyles {
            DownArrow,
            Calendar};

        /// <summary>
        /// Cache key and holder for one drop-down image. Width, Height and Style drive hashing and
        /// equality, so equal sizes share one bitmap.
        /// </summary>
        private class CacheImage
        {
            public int Height;
            public int Width;
            public ImageStyles Style;
            private Image _Image;

            public CacheImage(int width, int height, ImageStyles style)
            {
                this.Height = height;
                this.Width = width;
                this.Style = style;
            }

            public Image Image
            {
                get
                {
                    // On first access, a flat combo button of the stored size is drawn into a new
                    // bitmap while holding GraphicsLock.
                    if (this._Image == null)
                    {
                        this._Image = new Bitmap(this.Width, this.Height);
                        using (GraphicsLock.Lock())
                        {
                            using (Graphics g = Graphics.FromImage(this._Image))
                            {
                                ALBELOR.UI.Controls.ElementPainter.DrawDropBox(g, new System.Drawing.Rectangle(0, 0, this.Width, this.Height), false);
                            }
                        }
                    }
                    return this._Image;
                }
                set
                {
                    this._Image = value;
                }
            }

            public override int GetHashCode()
            {
                // XOR lets swapped sizes such as 10 by 20 and 20 by 10 share a hash. Equals still
                // tells them apart.
                return this.Height ^ this.Width ^ this.Style.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj is CacheImage)
                {
                    CacheImage other = (CacheImage)obj;
                    return (other.Width == this.Width) && (other.Height == this.Height) && (other.Style == this.Style);
                }
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Keys and values are the same CacheImage objects.
        /// </summary>
        private static Hashtable _ImageCache = new Hashtable();

        internal static Image GetDropDownImage(ALBELOR.UI.Elements.Input input)
        {
            Rectangle r = input.DropBoxRect;
            CacheImage ddimage = new CacheImage(r.Width, r.Height, ImageStyles.DownArrow);
            return GetDropDownImage(ddimage);
        }

        public static Image GetSmartTagImage()
        {
            Size sz = ALBELOR.UI.Manager.ClientSystemInformation.SmallCaptionButtonSize;
            CacheImage ddimage = new CacheImage(sz.Width, sz.Height, ImageStyles.DownArrow);
            return GetDropDownImage(ddimage);
        }

        /// <summary>
        /// The probe object itself is stored on a miss. Each later request for the same size and
        /// style gets the very same Image instance back.
        /// </summary>
        private static Image GetDropDownImage(CacheImage ddimage)
        {
            CacheImage cachedimg = (CacheImage)_ImageCache[ddimage];
            if (cachedimg == null)
            {
                cachedimg = ddimage;
                _ImageCache.Add(ddimage, ddimage);
            }
            return cachedimg.Image;
        }
    }
}
