/*
 * Wraps a System.Drawing Graphics with its own offset, scale and clip, so callers can draw in
 * logical coordinates. Each draw or fill method maps points with TransformPixelX/Y (x * scale +
 * offset) and sizes with ScalePixelX/Y before it calls Graphics; paths get the same mapping
 * through an equivalent Matrix. TranslateTransform and ScaleTransform build up that mapping, and a
 * State taken in a using block puts it back afterwards. The clip is stored already mapped and is
 * pushed to Graphics whenever it changes. The file also picks rendering hints by GDI mode, caches
 * measured text rectangles, and draws images with partial opacity.
 */
using ALBELOR.Sys;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;

namespace ALBELOR.Drawing;

public partial class DrawContext : IDisposable
{
	public class Common
	{
		/// <summary>
		/// Default for limits and for the clip of a context built without a Graphics.
		/// </summary>
		public const int NoLimit = 1073741823; //'足够大的一个正数

		public const float NoLimitF = 1000000;

		public static readonly System.Drawing.Size NoLimitSize = new System.Drawing.Size(NoLimit, NoLimit);

		public static readonly System.Drawing.Rectangle NoLimitRect = new System.Drawing.Rectangle(0, 0, NoLimit, NoLimit);

		public static readonly System.Drawing.RectangleF NoLimitRectF = new System.Drawing.RectangleF(0, 0, NoLimitF, NoLimitF);

		public static int ParseInt(string s)
		{
			// Matching is case-insensitive, so "MAX" and "Max" both give int.MaxValue; a null
			// string throws at ToLower, and any other text goes to int.Parse, which throws on bad
			// input.
			s = s.ToLower();
			if (s == "max")
				return int.MaxValue;
			else if (s == "min")
				return int.MinValue;
			else
				return int.Parse(s);
		}

		public static string FormatInt(int v)
		{
			// Zero gives null rather than "0"; the two extremes give the same keywords that
			// ParseInt accepts.
			if (v == 0)
				return null;
			else if (v == int.MaxValue)
				return "max";
			else if (v == int.MinValue)
				return "min";
			else
				return v.ToString();
		}
	}

	public GDI.GDIMode GDIMode;
	public FontDescriptor DefaultFont;

	/// <summary>
	/// Read only when a context is created, because it seeds the CanScroll field below; changing it
	/// later leaves existing contexts alone.
	/// </summary>
	public static bool AllowScroll;

	public Graphics Graphics
	{
		get;private set;
	}

	public void SetGDIMode()
	{
		SetGDIMode(GDI.GDIMode.Plus);
	}
	public void SetGDIMode(GDI.GDIMode mode)
	{
		// Off Windows the request is always forced to Plus, whatever mode was asked for.
		if (!CoreEnvironment.IsWindows)
			mode = GDI.GDIMode.Plus;

		// An unchanged mode returns before touching Graphics, so calling again with the same mode
		// does not reapply the hints.
		if (GDIMode == mode)
			return;
		GDIMode = mode;
		// Contexts made with the (mode, object) constructor have no Graphics, so only the field is
		// updated.
		if (Graphics != null)
		{
			switch (GDIMode)
			{
				case GDI.GDIMode.Native:
					Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
					Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
					break;
				case GDI.GDIMode.Plus:
					if (AntiAlias)
					{
						Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
						Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					}
					else
					{
						// Without antialiasing, text snaps to the pixel grid, shapes are
						// unsmoothed and scaled images use nearest-neighbor sampling.
						Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
						Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
						Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
					}
					break;
			}
		}
	}

	public object Object = null;
	public bool Cancel = false;
	public bool CanBeCanceled = false;
	public enum Modes
	{
		Draw,
		Invalidate
	}
	public DrawContext.Modes DrawMode = DrawContext.Modes.Draw;

	public bool AntiAlias = true;
	public bool LazyImageLoading = true;
	public bool IgnoreFontDpi = false;

	/// <summary>
	/// Builds a context with no Graphics; the draw methods below use Graphics directly and need the
	/// other constructors.
	/// </summary>
	public DrawContext(DrawContext.Modes drawmode, object obj)
	{
		Object = obj;
		DrawMode = drawmode;
	}

	public DrawContext(Graphics graphics) : this(graphics, true) { }

	public DrawContext(Graphics graphics, bool antialias)
	{
		AntiAlias = antialias;
		Graphics = graphics;
		// The initial clip is taken from the Graphics as it is now.
		_ClipRect = graphics.ClipBounds;
		SetGDIMode();
	}
	public DrawContext(Graphics graphics, GDI.GDIMode gdimode, bool antialias)
	{
		AntiAlias = antialias;
		Graphics = graphics;
		_ClipRect = graphics.ClipBounds;
		SetGDIMode(gdimode);
	}

	private System.Drawing.RectangleF _ClipRect = Common.NoLimitRectF;
	private float _OffsetX = 0;
	private float _OffsetY = 0;
	private float _ScaleX = 1;
	private float _ScaleY = 1;

	private IntPtr _CurrentClipRegion = IntPtr.Zero;

	/// <summary>
	/// Copied from the static AllowScroll as each instance is created.
	/// </summary>
	public bool CanScroll = AllowScroll;
	public System.Drawing.Size NativeDPI = System.Drawing.Size.Empty;

	public bool IsScaled { get { return _ScaleX != 1.0 || _ScaleY != 1.0; } }
	/// <summary>
	/// Maps a logical x to device space: with scale 2 and offset 10, x = 5 gives 5 * 2 + 10 = 20.
	/// </summary>
	public float TransformPixelX(float x)
	{
		return ((ScalePixelX(x) + _OffsetX));
	}
	public float TransformPixelY(float y)
	{
		return (ScalePixelY(y) + _OffsetY);
	}
	public float ScalePixelX(float x)
	{
		return (x * _ScaleX);
	}
	public float ScalePixelY(float y)
	{
		return (y * _ScaleY);
	}

	/// <summary>
	/// Snapshot of offset, scale and clip; Dispose writes them back, so a using block undoes any
	/// translate, scale or clip change made inside it. A null context makes both steps do nothing.
	/// </summary>
	public class State : IDisposable
	{
		private DrawContext _Context;
		public float OffsetX;
		public float OffsetY;
		public float ScaleX;
		public float ScaleY;
		public RectangleF ClipRect;

		public State(DrawContext context)
		{
			_Context = context;
			if (_Context == null)
				return;
			OffsetX = context._OffsetX;
			OffsetY = context._OffsetY;
			ScaleX = context._ScaleX;
			ScaleY = context._ScaleY;
			ClipRect = context.ClipRect;
		}

		public void Dispose()
		{
			if (_Context == null)
				return;
			this._Context._OffsetX = OffsetX;
			this._Context._OffsetY = OffsetY;
			this._Context._ScaleX = ScaleX;
			this._Context._ScaleY = ScaleY;
			// Restored through the property, so Graphics gets its clip back too.
			this._Context.ClipRect = ClipRect;
		}

	}


	public void TranslateTransform(float x, float y)
	{
		// The shift is scaled by the scale in force now: with scale 2, TranslateTransform(10, 5)
		// adds 20 and 10 to the offset. Scaling after translating leaves the offset as it was.
		_OffsetX += ScalePixelX(x);
		_OffsetY += ScalePixelY(y);
	}
	public void ScaleTransform(float sx, float sy)
	{
		_ScaleX *= sx;
		_ScaleY *= sy;
	}

		public System.Drawing.RectangleF ClipRect
	{
		get {
			return _ClipRect;
		}
		set {
			// Skipping equal rectangles avoids a redundant Graphics.SetClip call.
			if (_ClipRect == value) return;
			_ClipRect = value;
			// The stored rectangle is already in device coordinates; SetClip and IntersectClip map
			// it before assigning.
			if (Graphics != null) Graphics.SetClip(_ClipRect);
		}
	}

	internal void SetClip(System.Drawing.RectangleF rect)
	{
		RectangleF r = TransformRect(rect);
		ClipRect = r;
	}
	public void IntersectClip(System.Drawing.RectangleF rect)
	{
		RectangleF r = TransformRect(rect);
		// With no overlap, Intersect gives an empty rectangle, and later drawing is clipped away
		// entirely.
		r.Intersect(_ClipRect);
		ClipRect = r;
	}

	private PointF TransformPoint(Point point)
	{
		return new PointF(TransformPixelX(point.X), TransformPixelY(point.Y));
	}

	internal RectangleF TransformRect(RectangleF rect)
	{
		return new RectangleF(TransformPixelX(rect.Left), TransformPixelY(rect.Top), ScalePixelX(rect.Width), ScalePixelY(rect.Height));
	}

	internal Rectangle TransformRect(Rectangle rect)
	{
		// Casting truncates toward zero: x = 3 at scale 1.5 gives 4.5, stored as 4. Use
		// TransformRectCeiling to round up instead.
		return new Rectangle((int)TransformPixelX(rect.Left), (int)TransformPixelY(rect.Top), (int)ScalePixelX(rect.Width), (int)ScalePixelY(rect.Height));
	}
	
	internal Rectangle ScaleRect(Rectangle rect)
	{
		// Applies only the scale, with no offset, so it suits sizes and relative positions.
		return new Rectangle((int)ScalePixelX(rect.Left), (int)ScalePixelY(rect.Top), (int)ScalePixelX(rect.Width), (int)ScalePixelY(rect.Height));
	}

	internal Rectangle TransformRectCeiling(Rectangle rect)
	{
		// Rectangle.Ceiling rounds each field up: 4.5 becomes 5, where TransformRect(Rectangle)
		// would give 4.
		return Rectangle.Ceiling(TransformRect((RectangleF)rect));
	}
	internal Rectangle TransformRectCeiling(RectangleF rect)
	{
		return Rectangle.Ceiling(TransformRect(rect));
	}

	

	public void DrawRectangle(System.Drawing.Pen pen, System.Drawing.Rectangle rect)
	{
		RectangleF r = TransformRect(rect);
		Graphics.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
	}	
	
	public void DrawEllipse(System.Drawing.Pen pen, System.Drawing.Rectangle rect)
	{
		RectangleF r = TransformRect(rect);
		Graphics.DrawEllipse(pen, r.X, r.Y, r.Width, r.Height);
	}
	
	public void DrawPath(System.Drawing.Pen pen, GraphicsPath path)
	{
		// Matrix (sx, 0, 0, sy, dx, dy) gives the same mapping as TransformPixelX/Y.
		using (Matrix transform1 = new Matrix(_ScaleX, 0, 0, _ScaleY, _OffsetX, _OffsetY))
		{
			// Transform changes the caller's path itself, leaving it in device coordinates after
			// the call; a path reused by the caller gets mapped again on each call.
			path.Transform(transform1);
			Graphics.DrawPath(pen, path);
		}
	}

	public void DrawLine(System.Drawing.Pen pen, int x1, int y1, int x2, int y2)
	{
		float tx1 = TransformPixelX(x1);
		float tx2 = TransformPixelX(x2);
		float ty1 = TransformPixelY(y1);
		float ty2 = TransformPixelY(y2);
		Graphics.DrawLine(pen, tx1, ty1, tx2, ty2);
	}
	
	public void DrawString(string text, Font font, float fontsize, Color color, Rectangle rect)
	{
		RectangleF r = TransformRect(rect);
		Brush brush = GDICache.GetBrush(color);
		Graphics.DrawString(text, font, brush, r);
	}

	public void FillRectangle(Brush brush, float x, float y, float w, float h)
	{
		float tx = TransformPixelX(x);
		float ty = TransformPixelY(y);
		float tx1 = ScalePixelX(w);
		float ty1 = ScalePixelY(h);
		Graphics.FillRectangle(brush, tx, ty, tx1, ty1);
	}
	
	public void FillRectangle(Color c, Color c2, float ga, float x, float y, float w, float h)
	{
		float tx = TransformPixelX(x);
		float ty = TransformPixelY(y);
		float tx1 = ScalePixelX(w);
		float ty1 = ScalePixelY(h);
		RectangleF r = new RectangleF(tx, ty, tx1, ty1);
		// The gradient spans the mapped rectangle; TileFlipXY mirrors the gradient wherever the
		// fill goes past its bounds.
		using (LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(r, c, c2, ga))
		{
			brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipXY;
			Graphics.FillRectangle(brush, r);
		}
	}

	public void FillPath(Brush brush, System.Drawing.Drawing2D.GraphicsPath path)
	{
		using (Matrix transform1 = new Matrix(_ScaleX, 0, 0, _ScaleY, _OffsetX, _OffsetY))
		{
			path.Transform(transform1);
			Graphics.FillPath(brush, path);
		}
	}
	
	public void FillPath(Color c, Color c2, float ga, System.Drawing.Drawing2D.GraphicsPath path)
	{
		using (Matrix transform1 = new Matrix(_ScaleX, 0, 0, _ScaleY, _OffsetX, _OffsetY))
		{
			path.Transform(transform1);
			// Bounds are read after the transform, so the gradient lines up with the device-space
			// shape.
			using (LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(path.GetBounds(), c, c2, ga))
			{
				brush.WrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipXY;
				Graphics.FillPath(brush, path);
			}
		}
	}

	internal bool RectInClip(Rectangle rect)
	{
		RectangleF r = TransformRect(rect);
		// The rectangle is mapped first because _ClipRect is held in device coordinates.
		return (_ClipRect.IntersectsWith(r));
	}

	private PointF[] TransformPoints(Point[] points)
	{
		int size = points.Length;
		PointF[] result = new PointF[size];
		// Produces a new array, so the caller's points stay unchanged.
		for (int i = 0; i < size; i++)
			result[i] = new PointF(TransformPixelX(points[i].X), TransformPixelY(points[i].Y));
		return result;
	}

	public void FillPolygon(Brush brush, Point[] points)
	{
		PointF[] pts = TransformPoints(points);
		Graphics.FillPolygon(brush, pts);
	}
	
	public void DrawPolygon(System.Drawing.Pen pen, Point[] points)
	{
		PointF[] pts = TransformPoints(points);
		Graphics.DrawPolygon(pen, pts);
	}

	internal void SetHDCClipRect(IntPtr hdc, Rectangle cliprect)
	{
		// The region handle is created on first use and then reused, with SetRectRgn reshaping it
		// for each call.
		if (_CurrentClipRegion == IntPtr.Zero)
			_CurrentClipRegion = ALBELOR.Drawing.GDI.CreateRectRgn(0, 0, 0, 0);
		ALBELOR.Drawing.GDI.SetRectRgn(_CurrentClipRegion, cliprect.Left, cliprect.Top, cliprect.Right, cliprect.Bottom);
		ALBELOR.Drawing.GDI.SelectClipRgn(hdc, _CurrentClipRegion);
	}
	internal void ResetHDCClipRect(IntPtr hdc)
	{
		// Passes IntPtr.Zero as the region, in place of the stored handle.
		ALBELOR.Drawing.GDI.SelectClipRgn(hdc, IntPtr.Zero);
	}


	public static Image GetAlphaImage(Image image, float Alpha)
	{
		using (System.Drawing.Imaging.ImageAttributes Attr = GetAlphaImageAttributes(Alpha))
		{
			// Opacity works only on an alpha channel, so the copy is 32bpp ARGB whatever the
			// source format; the caller owns the returned bitmap.
			Bitmap Result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
			using (Graphics graph = Graphics.FromImage(Result))
			{
				graph.DrawImage(image, new Rectangle(0, 0, Result.Width, Result.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, Attr);
			}
			return Result;
		}
	}

	private static System.Drawing.Imaging.ImageAttributes GetAlphaImageAttributes(float Alpha)
	{
		System.Drawing.Imaging.ImageAttributes Attr = new System.Drawing.Imaging.ImageAttributes();
		// Identity matrix except the alpha-to-alpha entry, which multiplies each pixel's alpha by
		// Alpha / 100: a value of 50 halves it, 100 leaves it unchanged.
		ColorMatrix Mat = new ColorMatrix(new float[][] {
		new float[]{1.0f,
						0.0f,
						0.0f,
						0.0f,
						0.0f},
		new float[]{0.0f,
						1.0f,
						0.0f,
						0.0f,
						0.0f},
		new float[]{0.0f,
						0.0f,
						1.0f,
						0.0f,
						0.0f},
		new float[]{0.0f,
						0.0f,
						0.0f,
						Convert.ToSingle((Alpha / 100.0f)),
						0.0f},
		new float[]{0.0f,
						0.0f,
						0.0f,
						0.0f,
						1.0f}
		});

		Attr.SetColorMatrix(Mat);
		return Attr;
	}

	public void DrawImage(Image image, RectangleF rect, float opacity)
	{
		if (image == null)
			return;
		RectangleF rectf = TransformRect(rect);
		// Opacity is a percentage; 0 skips the draw entirely and exactly 100 draws the source
		// image directly, without making a copy.
		if ((opacity) == 0.0)
			return;
		else if ((opacity) == 100.0)
			// There is no opacity: draw image
			DrawImage(image, Graphics, rectf, null);
		else
		{
			// Create image with proper opacity
			using (Image imageAlpha = GetAlphaImage(image, opacity))
			{
				// Draw image
				DrawImage(imageAlpha, Graphics, rectf, null);
			}
		}
	}



	private static void DrawImage(Image image, Graphics graphics, RectangleF rectf, System.Drawing.Imaging.ImageAttributes imageAttributes)
	{
		// Holding a lock on the image keeps two threads from drawing the same Image at once;
		// finally always releases it.
		Monitor.Enter(image);
		try
		{
			
			{
				if (imageAttributes == null)
				{
					graphics.DrawImage(image, rectf);
				}

			}
		}
		catch
		{
			throw;
		}
		finally
		{
			Monitor.Exit(image);
		}
	}
	
	public Rectangle CalcTextRect(Rectangle rect, string text, bool multiLine, Font font)
	{
		// The cache is per context and is created on first use; lookups go by TextInfo as the key.
		TextInfo info = new TextInfo(text, font, rect, multiLine);
		if (TextCache == null)
			TextCache = new Dictionary<TextInfo, TextInfo>();
		TextInfo info2;
		if (!TextCache.TryGetValue(info, out info2))
		{
			// On a miss, GDI.DrawString updates rect through ref, and that updated rect becomes
			// the cached result.
			ALBELOR.Drawing.GDI.DrawString(this, text, font, Color.Empty, Color.Empty, ref rect, multiLine, true, HorizontalAlign.None, VerticalAlign.None);
			info.Rect = rect;
			// Once the count passes MaxTextCacheSize, the whole cache is dropped and refilled, not
			// trimmed.
			if (TextCache.Count > MaxTextCacheSize)
				TextCache = new Dictionary<TextInfo, TextInfo>();
			TextCache.Add(info, info);
			info2 = info;
		}
		info2.UseCount++;
		return info2.Rect;
	}

	const int MaxTextCacheSize = 16384;
	private Dictionary<TextInfo, TextInfo> TextCache = null;

	private const float MinFloatVal = -1.7014117E+38F;
	private const float MaxFloatDiff = float.PositiveInfinity;

}
