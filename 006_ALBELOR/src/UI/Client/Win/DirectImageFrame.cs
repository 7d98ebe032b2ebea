/*
 * Draws a frame's image layers with Direct2D straight onto the container window's handle rather
 * than through GDI. Device resources are created lazily on paint, resized with the frame, and torn
 * down on dispose or on any paint error, so the next paint rebuilds them. Painting runs in two
 * passes under the shared lock. First each layer uploads its pixels into a bitmap tied to the
 * render target, then all layers are drawn in list order over the background color.
 */
using ALBELOR.UI.Sys;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.DXGI;
using System;
using System.Drawing;

namespace ALBELOR.UI.Client.Win
{
  public class DirectImageFrame : BaseImageFrame<DirectImageLayer>, IImageFrame
  {

    private IntPtr _ParentHandle;

    public DirectImageFrame(IClientControlContainer container)
      : base(container)
    {
      // The handle is captured once at construction, and the render target is later bound to this
      // window.
      _ParentHandle = this._ContainerControl.Handle;
      InitEvents();
    }

    /// <summary>
    /// Keeps the render target's pixel size matched to ScreenRect; a failed resize is only logged,
    /// and the base resize still runs afterwards.
    /// </summary>
    protected override void Resize()
    {
      lock (_LockObject)
      {
        if (RenderTarget2D != null)
        {
          Size size = ScreenRect.Size;
          try
          {
            RenderTarget2D.Resize(new SharpDX.Size2(size.Width, size.Height));
          }
          catch (Exception error)
          {
            System.Diagnostics.Debug.WriteLine("rendertarget resize exception: "+error.Message);
          }
        }
      }
      base.Resize();
    }

    public override void Dispose()
    {
      lock (_LockObject)
      {
        if (_Disposed)
          return;

        base.Dispose();
        // Base disposal runs first, then the render target and both factories are released, under
        // the same lock the paint path takes.
        DestroyDirect2DResources();
      }
    }

    SharpDX.Direct2D1.Factory Factory2D;
    SharpDX.DirectWrite.Factory FactoryDWrite;
    SharpDX.Direct2D1.WindowRenderTarget RenderTarget2D;

    /// <summary>
    /// The factories are made once. The render target is made only when ScreenRect has a nonzero
    /// area, so a collapsed frame leaves it null and painting returns early until the frame grows.
    /// </summary>
    private void CreateDirect2DResources()
    {
      if (Factory2D == null)
      {
        Factory2D = new SharpDX.Direct2D1.Factory();
        FactoryDWrite = new SharpDX.DirectWrite.Factory();
      }

      if (RenderTarget2D == null)
      {
        Size size = ScreenRect.Size;
        if (size.Width == 0 || size.Height == 0)
          return;

        SharpDX.Direct2D1.HwndRenderTargetProperties hwndrtp = new HwndRenderTargetProperties();
        // A zero or invalid handle is only logged; creation still proceeds with it.
        if (_ParentHandle == IntPtr.Zero)
          System.Diagnostics.Debug.WriteLine("zero parent handle for directimageframe#" + this.GetHashCode());

        if (!ALBELOR.Sys.WinApi.IsWindow(_ParentHandle))
          System.Diagnostics.Debug.WriteLine("invalid window handle");

        hwndrtp.Hwnd = _ParentHandle;
        hwndrtp.PixelSize = new SharpDX.Size2(size.Width, size.Height);
        // Presents immediately rather than waiting for vertical sync.
        hwndrtp.PresentOptions = SharpDX.Direct2D1.PresentOptions.Immediately;

        SharpDX.Direct2D1.PixelFormat pf;
        // An unknown format lets Direct2D use the window's default pixel format, with
        // premultiplied alpha.
        pf = new SharpDX.Direct2D1.PixelFormat(SharpDX.DXGI.Format.Unknown, SharpDX.Direct2D1.AlphaMode.Premultiplied);
        RenderTargetProperties rtp = new SharpDX.Direct2D1.RenderTargetProperties(pf);
        RenderTarget2D = new SharpDX.Direct2D1.WindowRenderTarget(Factory2D, rtp, hwndrtp);
        RenderTarget2D.AntialiasMode = AntialiasMode.PerPrimitive;

      }
    }

    /// <summary>
    /// Releases in reverse order of creation and nulls each field, so it can run repeatedly and
    /// CreateDirect2DResources will rebuild everything afterwards.
    /// </summary>
    private void DestroyDirect2DResources()
    {
      if (RenderTarget2D != null)
      {
        RenderTarget2D.Dispose();
        RenderTarget2D = null;
      }
      if (FactoryDWrite != null)
      {
        FactoryDWrite.Dispose();
        FactoryDWrite = null;
      }
      if (Factory2D != null)
      {
        Factory2D.Dispose();
        Factory2D = null;
      }
    }

    SharpDX.Color4 BackgroundColor4 = new SharpDX.Color4(0);
    public override System.Drawing.Color BackgroundColor
    {
      set
      {
        base.BackgroundColor = value;
        // Converts 0 to 255 channels to the 0 to 1 floats Direct2D uses; for example, an R of 255
        // gives 1.0 and 51 gives 0.2.
        BackgroundColor4 = new SharpDX.Color4(value.R / 255f, value.G / 255f, value.B / 255f, value.A / 255f);
      }
    }

    /// <summary>
    /// Direct2D renders to the window handle, so no GDI Graphics is supplied, and
    /// PaintFrameInternal never uses its argument.
    /// </summary>
    protected override Graphics GetContainerGraphics()
    {
      return null;
    }

    protected override void PaintFrameInternal(System.Drawing.Graphics graphics)
    {
      lock (_LockObject)
      {
        if (_Disposed)
          return;

        try
        {
          this.RawPaintCount++;
          this.CreateDirect2DResources();

          if (RenderTarget2D == null)
            return;

          {
            SharpDX.Size2F size = RenderTarget2D.Size;
            if (size.Width == 0 || size.Height == 0)
              return;
          }

          // The first layer's bitmap is created with alpha ignored as an opaque base, and every
          // later layer with premultiplied alpha so it blends over what lies beneath.
          bool useAlpha = false;
          foreach (DirectImageLayer layer in ImageLayers)
          {
            layer.RenderImageForDirect2D(RenderTarget2D, useAlpha);
            useAlpha = true;
          }

          {
            RenderTarget2D.BeginDraw();
            RenderTarget2D.Clear(BackgroundColor4);
            foreach (DirectImageLayer layer in ImageLayers)
              layer.Paint(RenderTarget2D);

            PaintCount++;

            RenderTarget2D.EndDraw();
          }
        }
        catch (Exception error)
        {
          // Any failure drops every layer bitmap along with the render target, since the bitmaps
          // were created from that target; the next paint recreates both.
          System.Diagnostics.Debug.WriteLine("error painting frame: " + error.ToString());
          foreach (DirectImageLayer layer in ImageLayers)
            layer.Destroy2DResource();

          DestroyDirect2DResources();
        }
      }
    }

  }
}
