/*
 * Paints a frame's image layers with GDI+ onto a Graphics from the container control. Layers are
 * drawn in list order. The first overwrites its pixels and has the area around it filled with the
 * background color, and later layers blend over it. When no layer draws anything, the whole
 * surface is cleared to the background.
 */
using ALBELOR.UI.Sys;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ALBELOR.UI.Client.Win
{
  public class GDIImageFrame : BaseImageFrame<GDIImageLayer>, IImageFrame
  {

    public GDIImageFrame(IClientControlContainer container) : base(container)
    {
      InitEvents();
    }

    protected override Graphics GetContainerGraphics()
    {
      if (_ContainerControl == null)
        return null;
      // Creates a new Graphics on each call; returns null when there is no container.
      return _ContainerControl.CreateGraphics();
    }

    protected override void PaintFrameInternal(System.Drawing.Graphics graphics)
    {
      lock (_LockObject)
      {
        if (graphics == null)
          return;

        if (_Disposed)
        return;

        RawPaintCount++;

        bool first = true;
        bool alpha = false;

        // The first layer uses SourceCopy so it replaces whatever was there, alpha included; the
        // mode switches to SourceOver once it is drawn.
        graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

        // Layer rectangles are fitted to the frame's size with a zero origin, in the frame's own
        // coordinates.
        Rectangle screenRect = new Rectangle(0, 0, ScreenRect.Width, ScreenRect.Height);
        {

          foreach (GDIImageLayer layer in ImageLayers)
          {
            layer.AdjustPaintRect(screenRect);
            if (first)
              ClearRestArea(graphics, screenRect, layer.PaintRect);

            // Paint reports whether it drew, so alpha ends true once any layer has painted.
            alpha |= layer.Paint(graphics);

            if (first)
            {
              first = false;
              graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
            }
          }

          if (!alpha)
            graphics.Clear(BackgroundColor);
        }
      }
    }

    /// <summary>
    /// Fills the strips of screenRect outside rect with the background color. Left and right strips
    /// span rect's rows, and top and bottom strips span the full width. For an 800 by 600 screen
    /// and a rect at (100, 0) sized 600 by 600, only the left strip 0 to 100 and the right strip
    /// 700 to 800 are filled.
    /// </summary>
    private void ClearRestArea(Graphics graphics, RectangleF screenRect, RectangleF rect)
    {
      if (screenRect == rect)
        return;
      using (SolidBrush alpha = new SolidBrush(BackgroundColor))
      {
        if (rect.Left > 0)
          graphics.FillRectangle(alpha, new RectangleF(0, rect.Top, rect.Left, rect.Height));
        if (rect.Right < screenRect.Right)
          graphics.FillRectangle(alpha, new RectangleF(rect.Right, rect.Top, screenRect.Right - rect.Right, rect.Height));
        if (rect.Top > 0)
          graphics.FillRectangle(alpha, new RectangleF(0, 0, screenRect.Width, rect.Top));
        if (rect.Bottom < screenRect.Bottom)
          graphics.FillRectangle(alpha, new RectangleF(0, rect.Bottom, screenRect.Width, screenRect.Bottom - rect.Bottom));
      }
    }

    protected override void Resize()
    {
      base.Resize();
    }

    public override void Dispose()
    {
      lock (_LockObject)
      {
        if (_Disposed)
          return;

        base.Dispose();
      }
    }

  }
}
