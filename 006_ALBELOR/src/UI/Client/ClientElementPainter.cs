/*
 * Paints one element onto a WinForms Graphics through a DrawContext, then draws a focus border
 * around FocusRect. Invalidation goes only through the callback given to the constructor. A flag
 * blocks nested paint calls, and a cancelled paint invalidates the clip area so it is painted
 * again later. FocusRect, FocusStrokeSize and DrawBorderRect all use the same border geometry, so
 * the area invalidated when the focus moves matches the area painted.
 */
using System;
using ALBELOR.Drawing;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ALBELOR.Drawing.GDI;
using ALBELOR.UI.Elements;

namespace ALBELOR.UI.Client
{
    public class ClientElementPainter
    {
        private Rectangle _FocusRect;
        public RUIElement Element;

        /// <summary>
        /// Callback that asks the host to repaint a rectangle; every invalidation in this class
        /// goes through it.
        /// </summary>
        private Action<Rectangle> Invalidate;

        public ClientElementPainter(Action<Rectangle> invalidateCallback)
        {
            Invalidate = invalidateCallback;
        }

        public Rectangle FocusRect
        {
            get
            {
                return _FocusRect;
            }
            set
            {
                // The old border is invalidated before the change and the new one after it, so the
                // old border is erased and the new one is drawn. An unchanged value causes no
                // repaint.
                if (_FocusRect == value)
                    return;
                InvalidateFocusRect();
                _FocusRect = value;
                InvalidateFocusRect();
            }
        }

        /// <summary>
        /// Invalidates four strips that match DrawBorderRect's geometry. For example, rect
        /// (10,20,100,30) with stroke 3 gives offset 1 and the strips (9,19,103,3), (9,19,3,33),
        /// (9,48,103,3) and (108,19,3,33). An empty rect or a zero stroke invalidates nothing.
        /// </summary>
        private void InvalidateFocusRect()
        {
            if (_FocusRect == Rectangle.Empty || FocusStrokeSize == 0)
                return;
            var strokeVOffset = FocusStrokeSize / 2;
            var top = _FocusRect.Top - strokeVOffset;
            var strokeHOffset = FocusStrokeSize / 2;
            var left = _FocusRect.Left - strokeHOffset;
            var width = _FocusRect.Width + FocusStrokeSize;
            var height = _FocusRect.Height + FocusStrokeSize;

            Invalidate(new Rectangle(left, top, width, FocusStrokeSize));
            Invalidate(new Rectangle(left, top, FocusStrokeSize, height));
            Invalidate(new Rectangle(left, top + FocusRect.Height - 1, width, FocusStrokeSize));
            Invalidate(new Rectangle(left + _FocusRect.Width - 1, top, FocusStrokeSize, height));
        }



        /// <summary>
        /// Re-entrancy guard: it is true while PaintElement is drawing, so a nested call skips all
        /// work and also skips the cancel invalidation.
        /// </summary>
        private bool _InPaint = false;

        public int FocusStrokeSize = 1;
        public GDIMode GDIMode = GDIMode.Plus;
        public Color FocusColor = Color.Transparent;

        public void PaintElement(System.Drawing.Graphics graphics)
        {
            bool cancel = false;

            //if in paint, we are on the same stack 
            if (_InPaint)
            {
                Debug.WriteLine("nested onpaint call - flattening...");
            }
            cancel = _InPaint;
            if (!cancel)
            {
                _InPaint = true;
                // Holds the element's monitor while drawing, so other code that locks the same
                // element waits until this paint is done.
                lock (Element)
                {
                    try
                    {
                        using (DrawContext dc = new DrawContext(graphics, GDIMode, true))
                        {
                            dc.CanBeCanceled = true;
                            Rectangle clippadrect = Element.PadRect;
                            using (new DrawContext.State(dc))
                            {
                                // Shifts drawing so that the element's pad rect top-left lands at
                                // the Graphics origin.
                                dc.TranslateTransform(-clippadrect.Left, -clippadrect.Top);
                                Element.Draw(dc);
                                if (ClientSession.DOMDebug)
                                {
                                    var s = Element.Session;
                                    if (s == null)
                                        throw new Exception("no session for element in domdebug");
                                    Element.Session.DrawDOMDebug(dc);
                                }
                            }
                            //strokesize 0, color transparent => use windows somehow to draw focus
                            if (FocusColor != Color.Transparent
                                && dc.ClipRect.IntersectsWith(FocusRect))
                            {
                                DrawBorderRect(dc, _FocusRect, FocusStrokeSize, FocusColor);
                            }
                            cancel = dc.Cancel;
                        }
                        // A focus rect with zero width or height is treated as Empty, so no system
                        // focus rectangle is drawn for it.
                        if (_FocusRect.Width == 0 || _FocusRect.Height == 0)
                            _FocusRect = Rectangle.Empty;
                        if (_FocusRect != Rectangle.Empty)
                            System.Windows.Forms.ControlPaint.DrawFocusRectangle(graphics, _FocusRect);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("frame paint exception" + Environment.NewLine + ex.ToString());
                    }
                    finally
                    {
                        _InPaint = false;
                    }
                }
            }
            // A nested call leaves _InPaint true and does nothing here. Only the outer call
            // re-invalidates after a cancelled draw.
            if (cancel && !_InPaint)
            {
                Debug.WriteLine("cancel paint and invalidate on frame " + GetHashCode().ToString());
                System.Drawing.RectangleF clip = graphics.ClipBounds;
                // Left and top are truncated, and right and bottom are rounded. For example, clip
                // 10.2..50.6 becomes left 10 and right 51.
                var clipTop = (int)clip.Top;
                var clipLeft = (int)clip.Left;
                var clipRight = (int)(clip.Right + 0.5);
                var clipBottom = (int)(clip.Bottom + 0.5);
                var clipRect = new System.Drawing.Rectangle(clipLeft, clipTop, clipRight - clipLeft, clipBottom - clipTop);
                if (clipRight <= clipLeft || clipBottom <= clipTop)
                {
                    Debug.WriteLine("empty cliprect:" + clipRect);
                }
                Invalidate(clipRect);
            }
        }

        private static void DrawBorderRect(DrawContext dc, Rectangle rect, int stroke, Color color)
        {
            var strokeVOffset = stroke / 2;
            var top = rect.Top - strokeVOffset;
            var strokeHOffset = stroke / 2;
            var left = rect.Left - strokeHOffset;
            var width = rect.Width + stroke;
            var height = rect.Height + stroke;

            using (var brush = new SolidBrush(color))
            {
                dc.FillRectangle(brush, left, top, width, stroke);
                dc.FillRectangle(brush, left, top, stroke, height);
                dc.FillRectangle(brush, left, top + rect.Height - 1, width, stroke);
                dc.FillRectangle(brush, left + rect.Width - 1, top, stroke, height);
            }
        }
    }
}
