using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using ALBELOR.Drawing;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace ALBELOR.Tests.Drawing
{
    /// <summary>
    /// GDI+ (net48 under Mono).
    /// </summary>
    public class GDICacheTests
    {
        /// <summary>
        /// Debian's fonts-dejavu-core path; the web-font half of the test asserts that it exists.
        /// </summary>
        const string DejaVuSans = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        /// <summary>
        /// Shared fonts, pens and brushes, a rounded path filled on a bitmap (and an unrounded one
        /// asked for twice), font metrics, and a web font: a combined CSS is split per font, zipped
        /// with the font file, loaded from a folder, and read back as @font-face CSS and the font's
        /// bytes.
        /// </summary>
        [Test]
        public void CachesDrawingObjectsMeasuresFontsAndServesWebFonts()
        {
            Font bold = GDICache.GetFont("DejaVu Sans", "Bold", "10");
            // Family and style are matched regardless of case, so the same cached Font comes back.
            Assert.AreSame(bold, GDICache.GetFont("dejavu sans", "bold", "10"));
            Assert.IsTrue(bold.Bold);
            // An empty colour gives no pen at all, not a transparent one.
            Assert.IsNull(GDICache.GetPen(Color.Empty));
            Assert.AreSame(GDICache.GetPen(Color.Red), GDICache.GetPen(Color.Red));
            Assert.AreEqual(Color.Blue, ((SolidBrush)GDICache.GetBrush(Color.Blue)).Color);

            var rounding = new Rounding { TopLeft = 20, BottomRight = 20 };
            GraphicsPath path = GDICache.GetGraphicsPath(new Rectangle(0, 0, 100, 50), rounding);
            // The same rectangle and rounding return one shared path object. It is filled below
            // but not disposed.
            Assert.AreSame(path, GDICache.GetGraphicsPath(new Rectangle(0, 0, 100, 50), rounding));
            using (var bmp = new Bitmap(110, 60))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillPath(Brushes.Black, path);
                // Worked: the top-left corner is rounded with radius 20, so (1,1) lies outside the
                // curve. The top-right corner is square, so (98,1) is filled. The bottom-right
                // corner is rounded, so (98,48) stays white.
                Assert.AreEqual(Color.White.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
                Assert.AreEqual(Color.Black.ToArgb(), bmp.GetPixel(98, 1).ToArgb());
                Assert.AreEqual(Color.Black.ToArgb(), bmp.GetPixel(50, 25).ToArgb());
                Assert.AreEqual(Color.White.ToArgb(), bmp.GetPixel(98, 48).ToArgb());
            }
            // With no rounding there is no path; a second call still gives null.
            Assert.IsNull(GDICache.GetGraphicsPath(new Rectangle(0, 0, 7, 7), Rounding.None));
            Assert.IsNull(GDICache.GetGraphicsPath(new Rectangle(0, 0, 7, 7), Rounding.None));

            DrawContext dc = GDI.DrawContextScreen;
            Font regular = GDICache.GetFont("DejaVu Sans", "Regular", "11");
            FontInfo info = GDICache.GetFontInfo("DejaVu Sans", "Regular", "11", dc);
            Assert.AreSame(info, GDICache.GetFontInfo("DejaVu Sans", "Regular", "11", dc));
            Size x = GDI.GetDimension("x", regular, dc);
            // CharSize takes its height from a measured "x"; its width must stay between half and
            // twice that of "x".
            Assert.AreEqual(x.Height, info.CharSize.Height);
            Assert.That(info.CharSize.Width, Is.InRange(x.Width / 2, x.Width * 2));
            // SpaceWidth is two thirds of a measured space, using integer division. Example: a
            // 4-pixel space gives 8 / 3 = 2.
            Assert.AreEqual(GDI.GetDimension(" ", regular, dc).Width * 2 / 3, info.SpaceWidth);

            // Assert rather than Assume, so a missing font fails the test instead of skipping it.
            Assert.That(File.Exists(DejaVuSans), "needs Debian's fonts-dejavu-core");
            string dir = Path.Combine(Path.GetTempPath(), "gdicache-" + Guid.NewGuid().ToString("N"));
            string fonts = Path.Combine(dir, "fonts");
            Directory.CreateDirectory(fonts);
            try
            {
                string all = Path.Combine(dir, "all.css");
                File.WriteAllText(all, "/* generated */\n@font-face {\n  font-family: 'Web Sans';\n  src: url('../fonts/TestWebSans.ttf') format('truetype');\n  font-weight: bold;\n}\n"
                    + "@font-face {\n  font-family: 'Web Serif';\n  src: url('../fonts/TestWebSerif.ttf') format('truetype');\n}\n");
                PrivateFont.SplitCSS(all);
                // SplitCSS writes one CSS file per font beside all.css, named after the font file,
                // with "../fonts/" turned into "fonts/".
                string css = File.ReadAllText(Path.Combine(dir, "TestWebSans.css"));
                StringAssert.Contains("url('fonts/TestWebSans.ttf')", css);
                Assert.IsTrue(File.Exists(Path.Combine(dir, "TestWebSerif.css")));

                ALBELOR.Sys.Core.Init(); // as every web UI app does: zip work goes on after it
                using (var zip = new ZipOutputStream(File.Create(Path.Combine(fonts, "TestWebSans.zip"))))
                {
                    // The zip carries the split CSS and the TTF under the font's file name and is
                    // named the same way.
                    foreach (var (name, bytes) in new[] { ("TestWebSans.css", Encoding.UTF8.GetBytes(css)), ("TestWebSans.ttf", File.ReadAllBytes(DejaVuSans)) })
                    {
                        zip.PutNextEntry(new ZipEntry(name));
                        zip.Write(bytes, 0, bytes.Length);
                        zip.CloseEntry();
                    }
                }
                GDICache.LoadFonts(fonts);

                PrivateFont font = PrivateFont.List.Single(f => f.FileName == "TestWebSans");
                StringAssert.Contains("@font-face", font.CSS);
                StringAssert.Contains("font-family: 'Web Sans';", font.CSS);
                // Once loaded, the URL becomes the absolute "/fonts/" path. Both files are then
                // served by name, with "font/ttf" and "text/css" MIME types.
                StringAssert.Contains("src: url('/fonts/TestWebSans.ttf') format('truetype');", font.CSS);
                var ttf = GDICache.GetFontContent("TestWebSans.ttf");
                Assert.AreEqual("font/ttf", ttf.MimeType);
                CollectionAssert.AreEqual(File.ReadAllBytes(DejaVuSans), ttf.Bytes);
                Assert.AreEqual("text/css", GDICache.GetFontContent("TestWebSans.css").MimeType);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
