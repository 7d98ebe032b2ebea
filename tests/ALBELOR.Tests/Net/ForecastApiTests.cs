/*
 * Runs geo lookup, observation, forecast and alert requests for two coordinates and checks what
 * the responses parse into. It covers place and station data, humidity as a fraction, icon URLs,
 * forecast day lists, dates that do not depend on the current culture, alert times, and an empty
 * observation for an unknown station.
 */
using System.Globalization;
using ALBELOR.Net.ForecastAPI;
using ALBELOR.Net.GoogleAPI;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    public class ForecastApiTests : WebApiStandIn
    {
        [Test]
        public void WeatherOfMadeUpPlacesIsParsed()
        {
            // a place in central Europe (its observation time comes as CET) and one near the pole
            var south = new Location(48.1, 11.6);
            var north = new Location(85.3, 20.7);

            var place = new ForecastGeoLookupRequest(south).Response.FirstLocation;
            Assert.AreEqual("DE", place.Country);
            Assert.AreEqual(48.1, place.Latitude);
            Assert.IsTrue(place.HasAirports);
            // The lookup for the southern place lists three personal weather stations.
            Assert.AreEqual(3, place.PWSList.Count);

            var observed = new ForecastObservationRequest(south).Response;
            Assert.AreEqual(place.City, observed.DisplayLocation.City);
            Assert.AreNotEqual(DateTime.MinValue, observed.ObservationTime);
            Assert.Greater(observed.RelativeHumidity, 0.0);
            // A value strictly between 0 and 1 shows humidity is kept as a fraction, not a
            // percentage.
            Assert.Less(observed.RelativeHumidity, 1.0);
            StringAssert.EndsWith("/i/c/a/" + observed.IconName + ".gif", observed.Icon.Url);
            // the same weather read at a station the lookup named
            var station = new ForecastObservationRequest { StationID = place.FirstPWS.Id }.Response;
            Assert.AreEqual(place.FirstPWS.Id, station.StationID);
            Assert.AreEqual(place.FirstPWS.Neighborhood, station.DisplayLocation.City);

            var forecast = new ForecastXmlRequest(north).Response;
            Assert.AreEqual(6, forecast.DayList.Count);
            Assert.AreEqual(3, forecast.Days3.Count);
            Assert.AreEqual(1, forecast.FirstDay.Period);
            Assert.GreaterOrEqual(forecast.FirstDay.High.Celsius, forecast.FirstDay.Low.Celsius);
            // A delta of one year lets a forecast that crosses into a new year still pass.
            Assert.AreEqual(DateTime.UtcNow.Year, forecast.FirstDay.Date.Year, 1);
            // the date reads the same under a month-first culture
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // Under en-US the built date must still be 4 March, not 3 April; the finally block
            // restores the culture for later tests.
            try { Assert.AreEqual(new DateTime(2026, 3, 4), new ForecastDate { Year = 2026, Month = 3, Day = 4 }.DateTime); }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.IsNotNull(forecast.MoonPhase.Sunrise);

            Assert.IsFalse(new ForecastAlertsRequest(south).Response.HasAlerts);
            var alert = new ForecastAlertsRequest(north).Response.FirstAlert;
            Assert.AreEqual("WIN", alert.Type);
            // Adding 24 before the modulo keeps the result non-negative past midnight: a date at
            // 18h expiring at 6h gives (6 - 18 + 24) % 24 = 12.
            Assert.AreEqual(12, (alert.Expires.Hour - alert.Date.Hour + 24) % 24);

            // a station the service does not know gives an empty observation
            var unknown = new ForecastObservationRequest { StationID = "NOSUCHSTATION" }.Response;
            // An unknown station yields an empty id, not null, and a zero temperature.
            Assert.AreEqual("", unknown.StationID);
            Assert.AreEqual(0.0, unknown.TemperatureC);
        }
    }
}
