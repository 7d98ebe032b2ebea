/*
 * Moves one decoded image into a Direct2D bitmap and draws it scaled into the frame. The frame
 * calls RenderImageForDirect2D for every layer before drawing, then calls Paint inside its draw
 * pass. The bitmap is kept between paints and refilled only when the layer is marked for paint.
 */
using ALBELOR.UI.Sys;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using System.Drawing;
using System.Windows.Forms;
using SharpDX.DXGI;
using SharpDX.WIC;
using Direct2 = SharpDX.Direct2D1;
using ALBELOR.AV.Interop.Codec;
using ALBELOR.UI.Client.Codec;
using ALBELOR.Sys;

namespace ALBELOR.UI.Client.Win
{
  public class DirectImageLayer : BaseImageLayer
  {

    internal unsafe void RenderImageForDirect2D(SharpDX.Direct2D1.WindowRenderTarget renderTarget2D, bool useAlpha)
    {
      lock (_LockObject)
      {

        // Cleared first so a layer without an image ends with an empty rectangle and Paint skips
        // it.
        PaintRect = System.Drawing.RectangleF.Empty;

        if (_Image == null)
          return;

        Size ImageSize = _Image.Size;

        SharpDX.Size2F size = new SharpDX.Size2F(ImageSize.Width, ImageSize.Height);

        int pitch = (int) (size.Width * 4);

        if (Direct2DBitmap != null)
        {
          // A bitmap is reused only while the image size and sample aspect ratio are unchanged;
          // otherwise it is rebuilt.
          if (Direct2DBitmap.Size != size || SampleAspectRatio != _Image.SampleAspectRatio)
          {
            Direct2DBitmap.Dispose();
            Direct2DBitmap = null;
          }
        }

        if (Direct2DBitmap == null)
        {
          SharpDX.Direct2D1.AlphaMode alphaMode = useAlpha ? SharpDX.Direct2D1.AlphaMode.Premultiplied : SharpDX.Direct2D1.AlphaMode.Ignore;
          var bitmapProperties = new SharpDX.Direct2D1.BitmapProperties(new SharpDX.Direct2D1.PixelFormat(Format.B8G8R8A8_UNorm, alphaMode));
          var pixelSize = new Size2(ImageSize.Width, ImageSize.Height);
          Direct2DBitmap = new SharpDX.Direct2D1.Bitmap(renderTarget2D, pixelSize, bitmapProperties);
          SampleAspectRatio = _Image.SampleAspectRatio;
          // A fresh bitmap holds no pixels yet, so it is forced through the copy below.
          MarkForPaint();
        }

        if (NeedsPaint)
        {
          MarkAsPainted();
          ALBELOR.AV.Interop.Codec.AVFrame* frame = _Image.Frame;
          // Copies plane 0 using the frame's own line size as stride; the source must already be
          // 32-bit B8G8R8A8 data of the bitmap's size.
          Direct2DBitmap.CopyFromMemory(frame->data[0], frame->linesize[0]);
        }

        Size2F rendertargetsize = renderTarget2D.Size;
        // Fits the paint rectangle to the current render target size.
        AdjustPaintRect(new System.Drawing.RectangleF(0, 0, rendertargetsize.Width, rendertargetsize.Height));
      }
    }

    internal unsafe void Paint(SharpDX.Direct2D1.WindowRenderTarget RenderTarget2D)
    {
      if (Direct2DBitmap != null)
      {
        // Recorded even when the rectangle is empty and nothing is drawn.
        LastPaintRect = PaintRect;
        if (PaintRect.Width == 0 || PaintRect.Height == 0)
          return;
        var size = Direct2DBitmap.Size;
        // Draws the whole bitmap at full opacity with nearest-neighbor sampling into the paint
        // rectangle.
        RenderTarget2D.DrawBitmap(Direct2DBitmap, new SharpDX.RectangleF(PaintRect.X, PaintRect.Y, PaintRect.Right, PaintRect.Bottom), 1.0f, SharpDX.Direct2D1.BitmapInterpolationMode.NearestNeighbor, new SharpDX.RectangleF(0.0f,0.0f,size.Width,size.Height));
      }
    }

    private Direct2.Bitmap Direct2DBitmap = null;

    public override void Dispose()
    {
      lock (_LockObject)
      {
        base.Dispose();
        Destroy2DResource();
      }
    }

    /// <summary>
    /// Called by the frame after a paint error as well as on dispose; the bitmap was made from the
    /// render target, so it must go when the target does.
    /// </summary>
    internal void Destroy2DResource()
    {
      if (Direct2DBitmap != null)
      {
        Direct2DBitmap.Dispose();
        Direct2DBitmap = null;
      }
    }

  }
}
