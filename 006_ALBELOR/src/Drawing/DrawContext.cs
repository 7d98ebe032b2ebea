/*
 * Wraps a System.Drawing Graphics or a PDF context behind one set of draw calls, so callers can
 * draw in local coordinates. Every Draw/Fill method first maps its input through the scale and
 * offset held in _OffsetX/_OffsetY/_ScaleX/_ScaleY, then sends the mapped shape to PDFContext when
 * one is set, or to Graphics when it is not. TranslateTransform, ScaleTransform and ClipRect
 * change that shared state, and the nested State class saves it and puts it back. The class also
 * owns a Win32 clip region used for HDC clipping, which Dispose frees, and a cache of measured
 * text rectangles.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ALBELOR.Drawing
{
    /// <summary>
    /// 繪圖設備，主要用於解決不同GDI間差異。
    /// </summary>
    public class DrawContext : IDisposable
    {
        /// <summary>
        /// When not null, this takes over drawing: every Draw/Fill method and the ClipRect setter
        /// check it before Graphics.
        /// </summary>
        public ALBELOR.UI.Server.PDFContext PDFContext;

        /// <summary>
        /// 實際繪圖時所用的圖型API。
        /// </summary>
        public GDI.GDIMode GDIMode;

        /// <summary>
        /// Set only by the DefaultGraphics constructors in this class; FontInfo reads its Family,
        /// Style and SizeString when no font parts are given.
        /// </summary>
        public FontDescriptor DefaultFont;

        const float MinFloatVal = -1.7014117e+38f;
        const float MaxFloatDiff = float.PositiveInfinity;

        #region Init

        /// <summary>
        /// 繪圖設備。
        /// </summary>
        public System.Drawing.Graphics Graphics { get; private set; }

        /// <summary>
        /// Leaves Graphics null, so SetGDIMode and the ClipRect setter skip the graphics object;
        /// _ClipRect keeps its NoLimitRectF default.
        /// </summary>
        public DrawContext(Modes drawmode, object obj)
        {
            Object = obj;
            DrawMode = drawmode;
        }

        public DrawContext(System.Drawing.Graphics graphics)
            : this(graphics, true)
        {
        }

        /// <summary>
        /// AntiAlias must be set before SetGDIMode, because the Plus branch reads it. _ClipRect is
        /// taken from ClipBounds directly, bypassing the setter, so the graphics clip is not set
        /// again.
        /// </summary>
        public DrawContext(System.Drawing.Graphics graphics, bool antialias)
        {
            AntiAlias = antialias;
            Graphics = graphics;
            _ClipRect = graphics.ClipBounds;
            SetGDIMode();
        }

        /// <summary>
        /// Uses the DefaultGraphics' own Graphics, with anti-aliasing on.
        /// </summary>
        public DrawContext(DefaultGraphics dg, GDI.GDIMode gdimode)
            : this(dg, dg.Graphics, gdimode)
        {
        }

        /// <summary>
        /// Takes only the default font from dg; the Graphics drawn on is g.
        /// </summary>
        public DrawContext(DefaultGraphics dg, System.Drawing.Graphics g, GDI.GDIMode gdimode)
            : this(g, gdimode, true)
        {
            DefaultFont = dg.DefaultFont;
        }

        public DrawContext(System.Drawing.Graphics graphics, GDI.GDIMode gdimode, bool antialias)
        {
            AntiAlias = antialias;
            Graphics = graphics;
            _ClipRect = graphics.ClipBounds;
            SetGDIMode(gdimode);
        }

        /// <summary>
        /// Chains to the print DefaultGraphics in Plus mode. PDFContext is assigned before
        /// ClipRect, so the setter forwards the unlimited clip to the PDF context instead of the
        /// print Graphics; if _ClipRect already equals NoLimitRectF, the setter returns early and
        /// nothing is forwarded.
        /// </summary>
        public DrawContext(ALBELOR.UI.Server.PDFContext pdfcontext)
            : this(DefaultGraphics.Print, GDI.GDIMode.Plus)
        {
            PDFContext = pdfcontext;
            ClipRect = Common.NoLimitRectF;
        }

        /// <summary>
        /// 設定 GDIMode，同時設定 Graphics.TextRenderingHint & Graphics.SmoothingMode.
        /// </summary>
        public void SetGDIMode()
        {
            SetGDIMode(GDI.GDIMode.Plus);
        }

        /// <summary>
        /// Off Windows the mode is forced to Plus. When the mode is unchanged the method returns
        /// before touching Graphics, so a later change to AntiAlias is only applied on the next
        /// real mode change.
        /// </summary>
        public void SetGDIMode(GDI.GDIMode mode)
        {
            if (!ALBELOR.Sys.CoreEnvironment.IsWindows) mode = GDI.GDIMode.Plus;
            if (GDIMode == mode) return;

            GDIMode = mode;
            if (Graphics != null)
            {
                switch (GDIMode)
                {
                    case GDI.GDIMode.Native:
                        Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                        Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                        break;
                    case GDI.GDIMode.Plus:
                        // Anti-aliased text and shapes when AntiAlias is set; otherwise
                        // grid-fitted 1-bit text, no smoothing and nearest-neighbour image
                        // scaling, which keeps pixels hard-edged.
                        if (AntiAlias)
                        {
                            Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        }
                        else
                        {
                            Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                            Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                            Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        }
                        break;
                }
            }
        }

        #endregion

        #region 資料

        /// <summary>
        /// 與 DrawMode == Invalidate 使用，當開始繪圖時，
        /// 可以用來記錄真正會繪到那些物件，這樣可以減少一次又一次的呼叫OnPaint而對繪圖的影響。
        /// </summary>
        public System.Object Object = null;

        // 繪圖中途可以透過設定 Cancel = true 來停止。
        public bool Cancel = false;

        // 讓 Standard Behavior 1.0 知道他可以被Cancel掉了。
        public bool CanBeCanceled = false;

        public Modes DrawMode = Modes.Draw;

        public bool AntiAlias = true;

        public bool LazyImageLoading = true;

        public bool IgnoreFontDpi = false;

        public bool CanScroll = true;

        public System.Drawing.Size NativeDPI = System.Drawing.Size.Empty;

        #endregion

        #region 裁剪資訊

        #region ClipRect

        System.Drawing.RectangleF _ClipRect = Common.NoLimitRectF;

        #endregion

        float _OffsetX = 0f;
        float _OffsetY = 0f;
        float _ScaleX = 1f;
        float _ScaleY = 1f;

        /// <summary>
        /// True when either axis has been scaled; offsets alone do not count.
        /// </summary>
        public bool IsScaled
        {
            get { return _ScaleX != 1.0f || _ScaleY != 1.0f; }
        }

        /// <summary>
        /// Maps a local x to device x as x * scale + offset; with scale 2 and offset 20, x = 3
        /// gives 26.
        /// </summary>
        public float TransformPixelX(float x)
        {
            return ScalePixelX(x) + _OffsetX;
        }

        public float TransformPixelY(float y)
        {
            return ScalePixelY(y) + _OffsetY;
        }

        public float ScalePixelX(float x)
        {
            return x * _ScaleX;
        }

        public float ScalePixelY(float y)
        {
            return y * _ScaleY;
        }

        /// <summary>
        /// The translation is scaled by the current scale before being added, so it is in local
        /// units: with scale 2, TranslateTransform(10, 5) adds 20 and 10 to the offsets. Calling
        /// ScaleTransform first therefore changes how far a later translate moves.
        /// </summary>
        public void TranslateTransform(float x, float y)
        {
            _OffsetX += ScalePixelX(x);
            _OffsetY += ScalePixelY(y);
        }

        /// <summary>
        /// Scales multiply, so two ScaleTransform(2, 2) calls give a total scale of 4; offsets
        /// already stored are not changed.
        /// </summary>
        public void ScaleTransform(float sx, float sy)
        {
            _ScaleX *= sx;
            _ScaleY *= sy;
        }

        /// <summary>
        /// One Win32 region handle, created on first use by SetHDCClipRect and reused by later
        /// calls, then deleted in Dispose.
        /// </summary>
        IntPtr _CurrentClipRegion = IntPtr.Zero;

        /// <summary>
        /// 設定實際繪圖的範圍為 rect，rect要用的是實際的座標。
        /// 返回 Empty表示沒有剪裁區域。
        /// </summary>
        public System.Drawing.RectangleF ClipRect
        {
            get { return _ClipRect; }
            set
            {
                // Skipping equal values avoids resetting the backend clip when nothing has
                // changed. The stored value is in device coordinates, and it is given unchanged to
                // PDFContext.SetClip or Graphics.SetClip.
                if (_ClipRect == value) return;
                _ClipRect = value;
                if (PDFContext != null) PDFContext.SetClip(_ClipRect); else if (Graphics != null) Graphics.SetClip(_ClipRect);
            }
        }

        /// <summary>
        /// Replaces the clip with rect, mapped from local to device coordinates.
        /// </summary>
        internal void SetClip(RectangleF rect)
        {
            RectangleF rectTransformed = TransformRect(rect);
            ClipRect = rectTransformed;
        }

        /// <summary>
        /// Narrows the current clip to its overlap with the mapped rect; if they do not overlap,
        /// RectangleF.Intersect leaves an empty rectangle, so later RectInClip checks fail.
        /// </summary>
        internal void IntersectClip(RectangleF rect)
        {
            RectangleF rectTransformed = TransformRect(rect);
            rectTransformed.Intersect(_ClipRect);
            ClipRect = rectTransformed;
        }

        System.Drawing.PointF TransformPoint(System.Drawing.Point point)
        {
            return new System.Drawing.PointF(TransformPixelX(point.X), TransformPixelY(point.Y));
        }

        /// <summary>
        /// Position gets scale plus offset, size gets scale only, so a rectangle keeps its top-left
        /// anchor.
        /// </summary>
        internal System.Drawing.RectangleF TransformRect(System.Drawing.RectangleF rect)
        {
            return new System.Drawing.RectangleF(
                TransformPixelX(rect.Left),
                TransformPixelY(rect.Top),
                ScalePixelX(rect.Width),
                ScalePixelY(rect.Height));
        }

        /// <summary>
        /// Each field is cut toward zero by the int cast, so with scale 1.5 a width of 3 becomes 4,
        /// not 5.
        /// </summary>
        internal System.Drawing.Rectangle TransformRect(System.Drawing.Rectangle rect)
        {
            return new System.Drawing.Rectangle(
                (int)TransformPixelX(rect.Left),
                (int)TransformPixelY(rect.Top),
                (int)ScalePixelX(rect.Width),
                (int)ScalePixelY(rect.Height));
        }

        /// <summary>
        /// Scales position and size but adds no offset, giving a rectangle relative to the current
        /// origin.
        /// </summary>
        internal System.Drawing.Rectangle ScaleRect(System.Drawing.Rectangle rect)
        {
            return new System.Drawing.Rectangle(
                (int)ScalePixelX(rect.Left),
                (int)ScalePixelY(rect.Top),
                (int)ScalePixelX(rect.Width),
                (int)ScalePixelY(rect.Height));
        }

        /// <summary>
        /// Rectangle.Ceiling rounds every field up: with scale 1.5 and no offset, x = 1, width 3
        /// maps to 1.5 and 4.5, then to 2 and 5, so the result covers every partly touched pixel.
        /// </summary>
        internal System.Drawing.Rectangle TransformRectCeiling(System.Drawing.Rectangle rect)
        {
            return Rectangle.Ceiling(TransformRect((RectangleF)rect));
        }

        internal System.Drawing.Rectangle TransformRectCeiling(System.Drawing.RectangleF rect)
        {
            return Rectangle.Ceiling(TransformRect(rect));
        }

        #endregion

        #region DrawXXXX

        /// <summary>
        /// Oversampling factor for the bitmap DrawCheckBox builds on the PDF path.
        /// </summary>
        static float ResolutionX = 2;
        static float ResolutionY = 2;

        public void DrawRectangle(System.Drawing.Pen pen, System.Drawing.Rectangle rect)
        {
            RectangleF rf = TransformRect(rect);
            if (PDFContext != null)
                PDFContext.DrawRectangle(pen, rf);
            else
                Graphics.DrawRectangle(pen, rf.X, rf.Y, rf.Width, rf.Height);
        }

        public void DrawEllipse(System.Drawing.Pen pen, System.Drawing.Rectangle rect)
        {
            RectangleF rf = TransformRect(rect);
            if (PDFContext != null)
                PDFContext.DrawEllipse(pen, rf);
            else
                Graphics.DrawEllipse(pen, rf.X, rf.Y, rf.Width, rf.Height);
        }

        /// <summary>
        /// GraphicsPath.Transform changes the given path in place, so the caller's path is left in
        /// device coordinates after the call.
        /// </summary>
        public void DrawPath(System.Drawing.Pen pen, System.Drawing.Drawing2D.GraphicsPath path)
        {
            using (System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix(_ScaleX, 0, 0, _ScaleY, _OffsetX, _OffsetY))
            {
                path.Transform(matrix);
                if (PDFContext != null)
                {
                }
                else
                    Graphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Ends are mapped separately and kept as floats, so fractional device positions reach the
        /// backend.
        /// </summary>
        public void DrawLine(System.Drawing.Pen pen, int x1, int y1, int x2, int y2)
        {
            float x1t = TransformPixelX(x1);
            float x2t = TransformPixelX(x2);
            float y1t = TransformPixelY(y1);
            float y2t = TransformPixelY(y2);
            if (PDFContext != null)
            {
                PDFContext.DrawLine(pen, new PointF(x1t, y1t), new PointF(x2t, y2t));
            }
            else
                Graphics.DrawLine(pen, x1t, y1t, x2t, y2t);
        }

        public void DrawImage(ALBELOR.Imaging.Image image, System.Drawing.RectangleF rect)
        {
            // A null image draws nothing rather than throwing.
            if (image == null) return;

            System.Drawing.RectangleF rectTransformed = TransformRect(rect);
            if (PDFContext != null)
                PDFContext.DrawImage(image, rectTransformed);
            else
            {
                image.Draw(Graphics, rectTransformed);
            }
        }

        /// <summary>
        /// On screen the brush comes from GDICache.GetBrush for the colour; fontsize is passed only
        /// to the PDF context.
        /// </summary>
        public void DrawString(string text, System.Drawing.Font font, float fontsize, System.Drawing.Color color, System.Drawing.Rectangle rect)
        {
            System.Drawing.RectangleF rectTransformed = TransformRect(rect);
            if (PDFContext != null)
                PDFContext.DrawString(text, font, fontsize, color, rectTransformed);
            else
                Graphics.DrawString(text, font, GDICache.GetBrush(color), rectTransformed);
        }

        public void FillRectangle(System.Drawing.Brush brush, float x, float y, float w, float h)
        {
            float x1 = TransformPixelX(x);
            float y1 = TransformPixelY(y);
            float w1 = ScalePixelX(w);
            float h1 = ScalePixelY(h);
            if (PDFContext != null)
                PDFContext.FillRectangle(brush, new System.Drawing.RectangleF(x1, y1, w1, h1));
            else
            {
                Graphics.FillRectangle(brush, x1, y1, w1, h1);
            }
        }

        /// <summary>
        /// The gradient runs across the mapped rectangle at angle ga in degrees; TileFlipXY mirrors
        /// the gradient if the fill goes past the brush's rectangle. The brush is disposed after
        /// the one fill.
        /// </summary>
        public void FillRectangle(System.Drawing.Color c, System.Drawing.Color c2, float ga, float x, float y, float w, float h)
        {
            float x1 = TransformPixelX(x);
            float y1 = TransformPixelY(y);
            float w1 = ScalePixelX(w);
            float h1 = ScalePixelY(h);

            RectangleF rectf = new RectangleF(x1, y1, w1, h1);
            using (System.Drawing.Drawing2D.LinearGradientBrush bush = new System.Drawing.Drawing2D.LinearGradientBrush(rectf, c, c2, ga))
            {
                bush.WrapMode = WrapMode.TileFlipXY;
                if (PDFContext != null)
                    PDFContext.FillRectangle(bush, rectf);
                else
                {
                    Graphics.FillRectangle(bush, rectf);
                }
            }
        }

        /// <summary>
        /// As with DrawPath, the caller's path is transformed in place. The PDF context also gets
        /// the first path point, so an empty path throws there.
        /// </summary>
        public void FillPath(System.Drawing.Brush brush, System.Drawing.Drawing2D.GraphicsPath path)
        {
            using (System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix(_ScaleX, 0, 0, _ScaleY, _OffsetX, _OffsetY))
            {
                path.Transform(matrix);
                if (PDFContext != null)
                {
                    PointF[] ps = path.PathPoints;
                    PDFContext.FillPath(brush, path, ps[0]);
                }
                else
                    Graphics.FillPath(brush, path);
            }
        }

        public void FillPath(System.Drawing.Color c, System.Drawing.Color c2, float ga, System.Drawing.Drawing2D.GraphicsPath path)
        {
            using (System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix(_ScaleX, 0, 0, _ScaleY, _OffsetX, _OffsetY))
            {
                path.Transform(matrix);
                // The gradient spans the bounds of the path after transformation, so it fits the
                // shape as drawn.
                using (System.Drawing.Drawing2D.LinearGradientBrush bush = new System.Drawing.Drawing2D.LinearGradientBrush(path.GetBounds(), c, c2, ga))
                {
                    bush.WrapMode = WrapMode.TileFlipXY;
                    if (PDFContext != null)
                    {
                        PointF[] ps = path.PathPoints;
                        PDFContext.FillPath(bush, path, ps[0]);
                    }
                    else
                        Graphics.FillPath(bush, path);
                }
            }
        }

        #region RectInClip

        /// <summary>
        /// Maps rect to device space and tests overlap with the current clip; callers can skip
        /// drawing when this is false.
        /// </summary>
        internal bool RectInClip(System.Drawing.Rectangle rect)
        {
            System.Drawing.RectangleF rectT = TransformRect(rect);
            return _ClipRect.IntersectsWith(rectT);
        }

        #endregion

        #region DrawCheckBox

        /// <summary>
        /// On the PDF path the checkbox is painted into a bitmap ResolutionX/Y times the mapped
        /// size and then drawn back at the mapped size: a 13 by 13 box becomes a 26 by 26 bitmap.
        /// On screen the mapped values are cut to ints for ControlPaint.
        /// </summary>
        internal void DrawCheckBox(int x, int y, int w, int h, ButtonState bs)
        {
            float x1 = TransformPixelX(x);
            float y1 = TransformPixelY(y);
            float w1 = ScalePixelX(w);
            float h1 = ScalePixelY(h);
            if (PDFContext != null)
            {
                int w2 = (int)(w1 * ResolutionX);
                int h2 = (int)(h1 * ResolutionY);
                using (System.Drawing.Bitmap img = new System.Drawing.Bitmap(w2, h2))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img))
                    {
                        ControlPaint.DrawCheckBox(g, 0, 0, w2, h2, bs);
                        PDFContext.DrawImage(new ALBELOR.Imaging.Image(img), new RectangleF(x1, y1, w1, h1));
                    }
                }
            }
            else
            {
                ControlPaint.DrawCheckBox(Graphics, (int)x1, (int)y1, (int)w1, (int)h1, bs);
            }
        }

        #endregion

        #region FillPolygon

        /// <summary>
        /// Maps each point with the same scale-plus-offset rule as TransformPixelX/Y, keeping
        /// fractions.
        /// </summary>
        PointF[] TransformPoints(Point[] points)
        {
            int n = points.Length;
            PointF[] res = new PointF[n];
            for (int i = 0; i < n; i++)
                res[i] = new PointF(TransformPixelX(points[i].X), TransformPixelY(points[i].Y));
            return res;
        }

        public void FillPolygon(System.Drawing.Brush brush, Point[] points)
        {
            PointF[] points2 = TransformPoints(points);
            if (PDFContext != null)
                PDFContext.FillPolygon(brush, points2);
            else
                Graphics.FillPolygon(brush, points2);
        }

        #endregion;

        #region DrawPolygon

        public void DrawPolygon(System.Drawing.Pen pen, Point[] points)
        {
            PointF[] points2 = TransformPoints(points);
            if (PDFContext != null)
                PDFContext.DrawPolygon(pen, points2);
            else
                Graphics.DrawPolygon(pen, points2);
        }

        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// Frees only the HDC clip region; Graphics and PDFContext are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_CurrentClipRegion != IntPtr.Zero)
            {
                GDI.DeleteObject(_CurrentClipRegion);
                _CurrentClipRegion = IntPtr.Zero;
            }
        }

        #endregion

        #region SetHDCClipRect,ResetHDCClipRect

        /// <summary>
        /// Reuses the one region handle by reshaping it with SetRectRgn, so repeated calls allocate
        /// no new regions. cliprect is used as given, without the local-to-device transform.
        /// </summary>
        internal void SetHDCClipRect(IntPtr hdc, System.Drawing.Rectangle cliprect)
        {
            if (_CurrentClipRegion == IntPtr.Zero)
                _CurrentClipRegion = GDI.CreateRectRgn(0, 0, 0, 0);
            GDI.SetRectRgn(_CurrentClipRegion, cliprect.Left, cliprect.Top, cliprect.Right, cliprect.Bottom);
            GDI.SelectClipRgn(hdc, _CurrentClipRegion);
        }

        /// <summary>
        /// Selecting a null region removes the HDC's clip entirely.
        /// </summary>
        internal void ResetHDCClipRect(IntPtr hdc)
        {
            GDI.SelectClipRgn(hdc, IntPtr.Zero);
        }

        #endregion

        #region DrawImage

        /// <summary>
        /// Returns a new 32-bit ARGB bitmap of the same pixel size with alpha scaled; the caller
        /// owns and must dispose it.
        /// </summary>
        public static System.Drawing.Image GetAlphaImage(System.Drawing.Image image, float Alpha)
        {
            using (var imageAttributes = GetAlphaImageAttributes(Alpha))
            {
                Bitmap bmp = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
                }
                return bmp;
            }
        }

        /// <summary>
        /// Alpha is on a 0 to 100 scale: the matrix multiplies each pixel's alpha by Alpha / 100,
        /// so 50 halves it and 100 keeps it.
        /// </summary>
        static System.Drawing.Imaging.ImageAttributes GetAlphaImageAttributes(float Alpha)
        {
            System.Drawing.Imaging.ImageAttributes res = new System.Drawing.Imaging.ImageAttributes();
            System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix(new float[][] {
				new float[] {1, 0, 0, 0, 0},
				new float[] {0, 1, 0, 0, 0},
				new float[] {0, 0, 1, 0, 0},
				new float[] {0, 0, 0, Convert.ToSingle(Alpha / 100.0f), 0},
				new float[] {0, 0, 0, 0, 1}
			 });
            res.SetColorMatrix(cm);
            return res;
        }

        /// <summary>
        /// Opacity uses the same 0 to 100 scale; 0 returns early, 100 draws the image as is, and
        /// other values draw a temporary alpha copy that is disposed after use. This overload draws
        /// onto Graphics.
        /// </summary>
        public void DrawImage(System.Drawing.Image image, System.Drawing.RectangleF rect, float opacity)
        {
            if (image == null) return;

            System.Drawing.RectangleF rectTransformed = TransformRect(rect);

            if (opacity == 0) return;

            if (opacity == 100)
            {
                DrawImage(image, Graphics, rectTransformed, null);
            }
            else
            {
                using (System.Drawing.Image alphaImage = GetAlphaImage(image, opacity))
                {
                    DrawImage(alphaImage, Graphics, rectTransformed, null);
                }
            }
        }

        /// <summary>
        /// Locks on the image object during the draw, so draws of one Image instance from several
        /// threads run one at a time.
        /// </summary>
        static void DrawImage(System.Drawing.Image image, System.Drawing.Graphics graphics, RectangleF rectf, System.Drawing.Imaging.ImageAttributes imageAttributes)
        {
            System.Threading.Monitor.Enter(image);
            try
            {
                if (imageAttributes == null)
                {
                    graphics.DrawImage(image, rectf);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                System.Threading.Monitor.Exit(image);
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Snapshot of the transform and clip taken at construction and written back in Dispose,
        /// meant for a using block around code that translates, scales or clips. The clip is
        /// restored through the ClipRect setter, so the backend clip is set again as well. A null
        /// context makes both steps no-ops.
        /// </summary>
        public class State : IDisposable
        {
            DrawContext _Context;

            public float OffsetX;
            public float OffsetY;
            public float ScaleX;
            public float ScaleY;
            public RectangleF ClipRect;

            public State(DrawContext context)
            {
                _Context = context;
                if (_Context == null) return;
                OffsetX = context._OffsetX;
                OffsetY = context._OffsetY;
                ScaleX = context._ScaleX;
                ScaleY = context._ScaleY;
                ClipRect = context.ClipRect;
            }

            public void Dispose()
            {
                if (_Context == null) return;
                _Context._OffsetX = OffsetX;
                _Context._OffsetY = OffsetY;
                _Context._ScaleX = ScaleX;
                _Context._ScaleY = ScaleY;
                _Context.ClipRect = ClipRect;
            }
        }
        #endregion

        #region CalcTextRect

        Dictionary<TextInfo, TextInfo> TextCache;
        const int MaxTextCacheSize = 16384;

        /// <summary>
        /// Results are cached per text, font, rectangle and multiLine flag. On a miss,
        /// GDI.DrawString is called with empty colours on a copy of rect, and the rectangle it
        /// leaves in that copy is stored as the answer.
        /// </summary>
        public System.Drawing.Rectangle CalcTextRect(Rectangle rect, string text, bool multiLine, System.Drawing.Font font)
        {
            TextInfo key = new TextInfo(text, font, rect, multiLine);
            if (TextCache == null) TextCache = new Dictionary<TextInfo, TextInfo>();
            TextInfo info;
            if (!TextCache.TryGetValue(key, out info))
            {
                System.Drawing.Rectangle rtemp = rect;
                GDI.DrawString(this, text, font, Color.Empty, Color.Empty, ref rtemp, multiLine, true, HorizontalAlign.None, VerticalAlign.None);
                key.Rect = rtemp;
                // Once the cache holds more than MaxTextCacheSize entries, the whole dictionary is
                // dropped before the new entry is added, rather than evicting single entries.
                if (TextCache.Count > MaxTextCacheSize) TextCache = new Dictionary<TextInfo, TextInfo>(); // 不容許他快取太多
                TextCache.Add(key, key);
                info = key;
            }

            // UseCount grows on every call, hit or miss.
            info.UseCount++;
            return info.Rect;
        }

        #endregion

        public class Common
        {
            public const int NoLimit = 1073741823;
            public const float NoLimitF = 1000000f;
            public static readonly Size NoLimitSize = new Size(NoLimit, NoLimit);
            public static readonly Rectangle NoLimitRect = new Rectangle(0, 0, NoLimit, NoLimit);
            public static readonly RectangleF NoLimitRectF = new RectangleF(0, 0, NoLimitF, NoLimitF);

            /// <summary>
            /// Lower-cases s, so "MAX" and "Min" map to the int limits; any other text goes to
            /// int.Parse, which throws on a non-number.
            /// </summary>
            public static int ParseInt(string s)
            {
                s = s.ToLower();
                if (s == "max") return int.MaxValue;
                else if (s == "min") return int.MinValue;
                else return int.Parse(s);
            }

            /// <summary>
            /// Zero gives null rather than "0"; the two int limits give the words ParseInt accepts.
            /// </summary>
            public static string FormatInt(int v)
            {
                if (v == 0) return null;
                else if (v == int.MaxValue) return "max";
                else if (v == int.MinValue) return "min";
                else return v.ToString();
            }
        }

        #region Modes

        /// <summary>
        /// 目前esystem用的繪圖方式。
        /// Draw可以讓 Behavior 實際繪圖，但是繪圖速度會比較慢。
        /// Invalidate 是採用比較保守的作法，繪圖速度會比 Draw 快一些。
        /// </summary>
        public enum Modes
        {
            Draw,
            Invalidate
        }

        #endregion
    }

}
