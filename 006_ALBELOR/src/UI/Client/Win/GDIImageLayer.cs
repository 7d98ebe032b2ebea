/*
 * Draws a layer's temporary bitmap, stretched into its paint rectangle, with GDI+. It returns true
 * only when it drew; a missing image or bitmap, or an empty rectangle, returns false.
 */
using ALBELOR.UI.Sys;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ALBELOR.UI.Client.Win
{
  public class GDIImageLayer : BaseImageLayer
  {
    internal bool Paint(System.Drawing.Graphics graphics)
    {
      lock (_LockObject)
      {
        if (_Image == null)
          return false;

        if (PaintRect.Width == 0 || PaintRect.Height == 0)
          return false;

        Bitmap temporaryBitmap = _Image.TemporaryBitmap;
        if (temporaryBitmap == null)
          return false;

        graphics.DrawImage(temporaryBitmap, PaintRect);
        return true;
      }
    }
  }
}
