using System.Drawing;
using ALBELOR.Drawing;
using NUnit.Framework;

namespace ALBELOR.Tests.Drawing
{
    /// <summary>
    /// GDI+ (net48 under Mono).
    /// </summary>
    public class DrawContextTests
    {
        /// <summary>
        /// A context on a bitmap: text measured on one line and wrapped, a fill under translate,
        /// scale and clip that a State undoes, text drawn on a back colour, and an image drawn at
        /// half opacity.
        /// </summary>
        [Test]
        public void MeasuresAndDrawsTextShapesAndImagesThroughTransformAndClip()
        {
            using (var bmp = new Bitmap(200, 100))
            using (var g = Graphics.FromImage(bmp))
            using (var dc = new DrawContext(g, false))
            {
                g.Clear(Color.White);
                Font font = GDICache.GetFont("DejaVu Sans", "Regular", "12");

                Size one = GDI.GetDimension("Hello", font, dc);
                Size two = GDI.GetDimension("HelloHello", font, dc);
                Assert.That(one.Width, Is.GreaterThan(10));
                // Width must scale with text length: twice the text measures twice as wide, give
                // or take 2 pixels of rounding.
                Assert.That(two.Width, Is.InRange(2 * one.Width - 2, 2 * one.Width + 2));
                // 60 pixels is narrower than the phrase on one line. Wrapped, it takes at least
                // two lines; unwrapped, it is wider than 60.
                Rectangle wrapped = dc.CalcTextRect(new Rectangle(0, 0, 60, 1000), "one two three four", true, font);
                Rectangle single = dc.CalcTextRect(new Rectangle(0, 0, 60, 1000), "one two three four", false, font);
                Assert.That(wrapped.Width, Is.LessThanOrEqualTo(60));
                Assert.That(wrapped.Height, Is.GreaterThanOrEqualTo(2 * single.Height));
                Assert.That(single.Width, Is.GreaterThan(60));
                Assert.AreEqual(single.Height, one.Height);

                RectangleF clipBefore = dc.ClipRect;
                // Disposing the State restores the transform and clip that were in force before
                // it.
                using (new DrawContext.State(dc))
                {
                    dc.TranslateTransform(10, 10);
                    dc.ScaleTransform(2, 2);
                    dc.IntersectClip(new RectangleF(0, 0, 20, 20));
                    // Worked: translate 10 then scale 2 maps the 20×20 clip to (10,10,40,40) in
                    // device pixels. The 100×100 fill is cut to pixels 10..49, so pixels 9 and 50
                    // stay white.
                    Assert.AreEqual(new RectangleF(10, 10, 40, 40), dc.ClipRect);
                    dc.FillRectangle(Brushes.Red, 0, 0, 100, 100);
                }
                Assert.AreEqual(clipBefore, dc.ClipRect);
                Assert.AreEqual(Color.White.ToArgb(), bmp.GetPixel(9, 9).ToArgb());
                Assert.AreEqual(Color.Red.ToArgb(), bmp.GetPixel(10, 10).ToArgb());
                Assert.AreEqual(Color.Red.ToArgb(), bmp.GetPixel(49, 49).ToArgb());
                Assert.AreEqual(Color.White.ToArgb(), bmp.GetPixel(50, 50).ToArgb());

                var rect = new Rectangle(100, 10, 90, 40);
                GDI.DrawString(dc, "Hi", font, Color.Black, Color.Yellow, ref rect, false, false, HorizontalAlign.Left, VerticalAlign.Top);
                Assert.AreEqual(new Point(100, 10), rect.Location);
                Assert.AreEqual(one.Height, rect.Height);
                // (189,49) is the last pixel of the 90×40 rectangle as passed in. The back colour
                // covers all of it, even though rect comes back shrunk to one line of text.
                Assert.AreEqual(Color.Yellow.ToArgb(), bmp.GetPixel(189, 49).ToArgb());
                // Counts dark pixels inside the returned text rectangle; more than 10 shows that
                // glyphs were drawn.
                int dark = 0;
                for (int x = 100; x < 100 + rect.Width; x++)
                    for (int y = 10; y < 10 + rect.Height; y++)
                        if (bmp.GetPixel(x, y).R < 128) dark++;
                Assert.That(dark, Is.GreaterThan(10));

                using (var blue = new Bitmap(10, 10))
                {
                    using (var bg = Graphics.FromImage(blue)) bg.Clear(Color.Blue);
                    // Worked: 50 gives half opacity. Blue over white yields R and G of about 255 /
                    // 2 ≈ 128, while B stays 255.
                    dc.DrawImage(blue, new RectangleF(0, 60, 20, 20), 50);
                }
                Color half = bmp.GetPixel(5, 65);
                Assert.That(half.R, Is.InRange(120, 135));
                Assert.AreEqual(255, half.B);
            }
        }
    }
}
