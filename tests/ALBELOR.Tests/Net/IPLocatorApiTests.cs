using ALBELOR.Net.IPLocatorAPI;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    public class IPLocatorApiTests : WebApiStandIn
    {
        [Test]
        public void MadeUpAddressesAreLocated()
        {
            foreach (var ip in new[] { "81.169.145.10", "134.119.24.29" })
            {
                var plugin = new GeoPluginRequest(ip).Response;
                Assert.IsNotEmpty(plugin.City, ip);
                Assert.AreEqual(2, plugin.CountryCode.Length, ip);
                Assert.AreEqual(plugin.Latitude, plugin.Location.Lat);
                // hostip.info sends "lng,lat"
                var host = new HostIPRequest(ip).Response.HostIP;
                Assert.AreEqual(ip, host.IP);
                Assert.AreEqual(plugin.CountryCode, host.CountryAbbrev);
                Assert.AreEqual(plugin.Latitude, host.Location.Lat, 1e-9, ip);
                Assert.AreEqual(plugin.Longitude, host.Location.Lng, 1e-9, ip);
            }
            Assert.AreNotEqual(new GeoPluginRequest("81.169.145.10").Response.Latitude, new GeoPluginRequest("134.119.24.29").Response.Latitude);

            // a private address is not located
            Assert.AreEqual("", new GeoPluginRequest("192.168.1.20").Response.City);
            var hidden = new HostIPRequest("192.168.1.20").Response.HostIP;
            Assert.AreEqual("(Private Address)", hidden.Name);
            Assert.IsNull(hidden.Location);
        }
    }
}
