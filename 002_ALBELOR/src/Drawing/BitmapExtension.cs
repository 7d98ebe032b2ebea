/*
 * Duplicates a bitmap by locking the source and a new bitmap of the same size and pixel format,
 * then copying the raw pixel bytes in one block; the finally block unlocks whichever locks
 * succeeded, even if the copy throws.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ALBELOR.Sys;

namespace ALBELOR.Drawing
{
  public static class BitmapExtension
  {
    public static Bitmap Copy(this Bitmap original)
    {
      var width = original.Width;
      var height = original.Height;
      var pixfmt = original.PixelFormat;
      var newBMP = new Bitmap(width, height, pixfmt);

      var rect = new Rectangle(0, 0, width, height);
      BitmapData origdata = null;
      BitmapData newdata = null;
      try
      {
        origdata = original.LockBits(rect, ImageLockMode.ReadOnly, pixfmt);
        newdata = newBMP.LockBits(rect, ImageLockMode.WriteOnly, pixfmt);
        // A single copy of Stride*Height bytes is only valid when both row layouts match, so a
        // mismatch throws before any bytes are written.
        if (newdata.Stride != origdata.Stride)
          throw new Exception($"non matching stride in bitmap copy:{origdata.Stride} copy:{newdata.Stride}");
        Memory.memcpy(newdata.Scan0, origdata.Scan0, origdata.Stride * origdata.Height);
      }
      finally
      {
        if (newdata != null)
          newBMP.UnlockBits(newdata);
        if (origdata != null)
          original.UnlockBits(origdata);
      }
      return newBMP;
    }
  }
}
