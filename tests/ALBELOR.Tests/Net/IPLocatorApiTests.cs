using ALBELOR.Net.IPLocatorAPI;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    public class IPLocatorApiTests : WebApiStandIn
    {
        [Test]
        public void MadeUpAddressesAreLocated()
        {
            const string ip = "81.169.145.10";
            var plugin = new GeoPluginRequest(ip).Response;
            Assert.IsNotEmpty(plugin.City);
            Assert.AreEqual(2, plugin.CountryCode.Length);
            // Location is built from the same Latitude value, so no tolerance is needed.
            Assert.AreEqual(plugin.Latitude, plugin.Location.Lat);
            // hostip.info sends "lng,lat"
            var host = new HostIPRequest(ip).Response.HostIP;
            Assert.AreEqual(ip, host.IP);
            Assert.AreEqual(plugin.CountryCode, host.CountryAbbrev);
            // The coordinates arrive as "lng,lat", so these checks catch a swapped Lat and Lng.
            Assert.AreEqual(plugin.Latitude, host.Location.Lat, 1e-9);
            Assert.AreEqual(plugin.Longitude, host.Location.Lng, 1e-9);

            // a private address is not located
            Assert.AreEqual("", new GeoPluginRequest("192.168.1.20").Response.City);
            var hidden = new HostIPRequest("192.168.1.20").Response.HostIP;
            Assert.AreEqual("(Private Address)", hidden.Name);
            // With no coordinates, Location is null.
            Assert.IsNull(hidden.Location);
        }
    }
}
