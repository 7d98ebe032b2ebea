using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ALBELOR.Drawing;
using NUnit.Framework;
using Image = ALBELOR.Imaging.Image;

namespace ALBELOR.Tests.Imaging
{
    /// <summary>
    /// GDI+ (net48 under Mono).
    /// </summary>
    public class ImagingTests
    {
        /// <summary>
        /// A tolerance of 6 per channel absorbs rounding in tinting and JPEG loss; alpha is not
        /// compared.
        /// </summary>
        static void AssertNear(Color expected, Color actual)
        {
            Assert.That(System.Math.Abs(expected.R - actual.R) <= 6 && System.Math.Abs(expected.G - actual.G) <= 6 && System.Math.Abs(expected.B - actual.B) <= 6, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// Tint and gray of single pixels, an image's JPEG and PNG bytes decoded back, an 8-bit
        /// PNG and a best-quality JPEG saved to files, and a raw bitmap copy.
        /// </summary>
        [Test]
        public void TintsEncodesSavesAndCopiesBitmaps()
        {
            using (var src = new Bitmap(3, 1, PixelFormat.Format32bppArgb))
            {
                src.SetPixel(0, 0, Color.Black);
                src.SetPixel(1, 0, Color.White);
                src.SetPixel(2, 0, Color.Red);
                // Black maps to the first colour and white to the second. Black comes back within
                // 1 of (0,0,128), white within 1 of (255,200,0).
                using (Bitmap tinted = Image.TintImage(src, Color.FromArgb(0, 0, 128), Color.FromArgb(255, 200, 0)))
                {
                    AssertNear(Color.FromArgb(0, 0, 127), tinted.GetPixel(0, 0));
                    AssertNear(Color.FromArgb(254, 199, 0), tinted.GetPixel(1, 0));
                }
                // From black to white the tint is a gray scale. Pure red gives 77, about 0.3 ×
                // 255.
                using (Bitmap gray = Image.TintImage(src, Color.Black, Color.White))
                    AssertNear(Color.FromArgb(77, 77, 77), gray.GetPixel(2, 0));
            }

            string dir = Path.Combine(Path.GetTempPath(), "imaging-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (var bmp = new Bitmap(40, 30))
                {
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.Red);
                        // Left half red, right half blue. x = 5 and x = 30 sample well inside each
                        // half, away from the edge where JPEG blurs.
                        g.FillRectangle(Brushes.Blue, 20, 0, 20, 30);
                    }

                    var image = new Image(bmp);
                    Assert.AreEqual(new Size(40, 30), image.Size);
                    // Bytes are JPEG by default: the start-of-image marker FF D8 first, the
                    // end-of-image marker FF D9 last.
                    byte[] jpeg = image.Bytes;
                    Assert.AreEqual(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
                    Assert.AreEqual(new byte[] { 0xFF, 0xD9 }, new[] { jpeg[jpeg.Length - 2], jpeg[jpeg.Length - 1] });
                    using (var back = new Bitmap(new MemoryStream(jpeg)))
                    {
                        Assert.AreEqual(ImageFormat.Jpeg.Guid, back.RawFormat.Guid);
                        AssertNear(Color.Red, back.GetPixel(5, 15));
                        AssertNear(Color.Blue, back.GetPixel(30, 15));
                    }
                    // With IsJPG off the bytes are PNG. PNG is lossless, so the colour check below
                    // is exact.
                    byte[] png = new Image(bmp) { IsJPG = false }.Bytes;
                    // a PNG ends with its IEND chunk
                    Assert.AreEqual("IEND", System.Text.Encoding.ASCII.GetString(png, png.Length - 8, 4));
                    using (var back = new Bitmap(new MemoryStream(png)))
                        Assert.AreEqual(Color.Blue.ToArgb(), back.GetPixel(30, 15).ToArgb());

                    string pngPath = Path.Combine(dir, "palette.png");
                    // Pure red must survive the 8-bit palette exactly.
                    ALBELOR.Imaging.PaletteBitmap.Save8bppPNG(bmp, pngPath);
                    using (var back = new Bitmap(pngPath))
                    {
                        Assert.AreEqual(ImageFormat.Png.Guid, back.RawFormat.Guid);
                        Assert.AreEqual(Color.Red.ToArgb(), back.GetPixel(5, 15).ToArgb());
                    }
                    string jpgPath = Path.Combine(dir, "best.jpg");
                    // JPEG is lossy, so this file is only checked with the tolerance.
                    ALBELOR.Imaging.BitmapExtension.SaveBestQualityJpeg(bmp, jpgPath);
                    using (var back = new Bitmap(jpgPath))
                        AssertNear(Color.Blue, back.GetPixel(30, 15));

                    // Rotating by 90 degrees swaps width and height, in Size and in the encoded
                    // bytes alike.
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    Assert.AreEqual(new Size(30, 40), image.Size);
                    using (var back = new Bitmap(new MemoryStream(image.Bytes)))
                        Assert.AreEqual(new Size(30, 40), back.Size);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }

            // Covers formats with and without alpha; the copy must keep the source's pixel format.
            foreach (PixelFormat format in new[] { PixelFormat.Format32bppArgb, PixelFormat.Format24bppRgb })
                using (var original = new Bitmap(3, 3, format))
                {
                    // The colour is opaque, so the 24-bit copy loses nothing.
                    original.SetPixel(1, 2, Color.FromArgb(10, 20, 30));
                    using (Bitmap copy = ALBELOR.Drawing.BitmapExtension.Copy(original))
                    {
                        Assert.AreEqual(format, copy.PixelFormat);
                        Assert.AreEqual(Color.FromArgb(10, 20, 30).ToArgb(), copy.GetPixel(1, 2).ToArgb());
                    }
                }
        }
    }
}
