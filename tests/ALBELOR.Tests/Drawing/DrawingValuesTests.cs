using System.Drawing;
using ALBELOR.Drawing;
using NUnit.Framework;

namespace ALBELOR.Tests.Drawing
{
    public class DrawingValuesTests
    {
        static void AssertRgb(int r, int g, int b, Color c) => Assert.AreEqual((r, g, b), (c.R, c.G, c.B), c.ToString());

        /// <summary>
        /// Colour names with luminance steps, colour functions (channel functions inside rgb()
        /// included), HSV conversion, margin and corner texts read and written back, and a size
        /// fitted into a rectangle.
        /// </summary>
        [Test]
        public void ColorsRailsRoundingsAndRectanglesAreParsed()
        {
            AssertRgb(255, 127, 127, ColorParser.Parse("red;l50"));
            AssertRgb(10, 20, 30, ColorParser.Parse("rgb(10, 20, 30)"));
            AssertRgb(0, 0, 255, ColorParser.Parse("hsv(170,255,255)"));
            AssertRgb(178, 0, 76, ColorParser.Parse("mix(red, blue, 30)"));
            AssertRgb(255, 128, 255, ColorParser.Parse("rgb(red(red), 128, blue(blue))"));
            Assert.AreEqual("(85, 255, 255)", HSV.ColorToHSV(Color.Lime).ToString());

            var rail = new Rail();
            rail.Parse("1,2");
            Assert.AreEqual("1,2", rail.ToString());
            Assert.AreEqual(new Rectangle(1, 2, 98, 46), new Rectangle(0, 0, 100, 50) - rail);

            var rounding = new Rounding();
            rounding.Parse("1,2,3,4");
            Assert.AreEqual((1, 2, 3, 4), (rounding.TopLeft, rounding.TopRight, rounding.BottomRight, rounding.BottomLeft));
            Assert.AreEqual("1,2,3,4", rounding.ToString());

            Assert.AreEqual(new Rectangle(10, 22, 100, 75), new Size(4, 3).FitToRectangle(new Rectangle(10, 10, 100, 100)));
        }

        /// <summary>
        /// Saturation and value scaled to or past the top stay at full strength.
        /// </summary>
        [Test]
        public void SaturationAndValueAreClampedAtFull()
        {
            AssertRgb(255, 0, 0, ColorParser.Parse("sat(red, 100)"));
            AssertRgb(255, 0, 0, ColorParser.Parse("val(rgb(200, 0, 0), 150)"));
        }
    }
}
