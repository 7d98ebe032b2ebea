using System.Drawing;
using ALBELOR.Net.ForecastAPI;
using ALBELOR.Net.GoogleAPI;
using ALBELOR.Net.GoogleAPI.Chart;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    // net48 only (GDI+ under Mono): chart, QR and weather icon images from the stand-in
    public class NetImagesTests : WebApiStandIn
    {
        [Test]
        public void ChartQRCodeAndIconImagesLoad()
        {
            var pie = new PieChart { Size = new Size(200, 100), Data = new List<double> { 30, 50, 20 }, Color = Color.DodgerBlue };
            var chart = (Bitmap)pie.Image.GetImageClone();
            Assert.AreEqual(new Size(200, 100), chart.Size);
            Assert.AreNotEqual(chart.GetPixel(100, 30).ToArgb(), chart.GetPixel(100, 70).ToArgb(), "two slices");
            Assert.AreEqual(Color.White.ToArgb(), chart.GetPixel(2, 2).ToArgb());
            Assert.AreEqual(Color.DodgerBlue.ToArgb(), chart.GetPixel(100, 30).ToArgb());

            var qr = new QRCode { Data = "Hello ALBELOR", Size = new Size(145, 145) };
            var code = (Bitmap)qr.Image.GetImageClone();
            Assert.AreEqual(145, code.Width);
            // 21 modules and a margin of 4 at 5 pixels each: the finder pattern's dark corner
            Assert.AreEqual(Color.Black.ToArgb(), code.GetPixel(22, 22).ToArgb());
            Assert.AreEqual(Color.White.ToArgb(), code.GetPixel(2, 2).ToArgb());
            // no margin at the default correction level: 6-pixel modules, centred, dark from 9 on
            var tight = (Bitmap)new QRCode { Data = "Hello ALBELOR", Size = new Size(145, 145), Margin = 0 }.Image.GetImageClone();
            Assert.AreEqual(Color.Black.ToArgb(), tight.GetPixel(12, 12).ToArgb());
            // nothing to encode, nothing fetched
            Assert.IsNull(new QRCode { Data = "" }.Image);

            var icon = new ForecastObservationRequest(new Location(48.1, 11.6)).Response.Icon;
            Assert.AreEqual(42, icon.Image.Width);
        }
    }
}
