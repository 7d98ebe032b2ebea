using System.Globalization;
using System.Text;
using ALBELOR.Net.GoogleAPI;
using NUnit.Framework;
using Directions = ALBELOR.Net.GoogleAPI.Directions;
using Elevation = ALBELOR.Net.GoogleAPI.Elevation;
using StaticMap = ALBELOR.Net.GoogleAPI.StaticMap;
using Translate = ALBELOR.Net.GoogleAPI.Translate;

namespace ALBELOR.Tests.Net
{
    public class GoogleApiTests : WebApiStandIn
    {
        [Test]
        public void DirectionsRouteThroughMadeUpPlacesIsParsed()
        {
            var request = new Directions.Request
            {
                Origin = new Address("Lindenweg", "7", "54321", "Kleinbergen"),
                Destination = new Address("Obermühle & See"),
                WayPoints = new PositionList { new Location(50.1, 8.7) }
            };
            // The origin's parts are joined with '+' for spaces and a comma between number and
            // postcode, matching the address line the first leg reports.
            StringAssert.StartsWith("http://maps.google.com/maps/api/directions/xml?origin=Lindenweg+7,54321+Kleinbergen&", request.FullURL);

            var response = request.Response;
            Assert.AreSame(Directions.ResponseStatus.OK, response.Status);
            // One way point splits the route into two legs, which is why LegsCount is 2 and the
            // way point is the first leg's end.
            Assert.AreEqual(1, response.RoutesCount);
            var route = response.FirstRoute;
            Assert.AreEqual(2, route.LegsCount);
            Assert.AreEqual("Lindenweg 7, 54321 Kleinbergen", route.FirstLeg.StartAddress);
            Assert.AreEqual("Obermühle & See", route.LastLeg.EndAddress);
            Assert.AreEqual("50.1,8.7", route.FirstLeg.EndLocation.Code);
            Assert.AreEqual(3, route.FirstLeg.StepsCount);
            Assert.AreSame(Directions.Modes.Driving, route.FirstLeg.FirstStep.TravelMode);
            // With two legs, the route distance must equal the sum of both leg distances.
            Assert.AreEqual(route.FirstLeg.Distance.Value + route.LastLeg.Distance.Value, route.Distance.Value);
            Assert.Greater(route.Duration.Value, 0u);
            // the overview line decodes to the corners of both legs
            var line = route.OverviewPolyline.LocationList;
            Assert.AreEqual(7, line.Count);
            // The 1e-5 tolerance allows for encoded polylines storing coordinates rounded to five
            // decimals.
            Assert.AreEqual(route.FirstLeg.StartLocation.Lat, line[0].Lat, 1e-5);
            Assert.AreEqual(route.LastLeg.EndLocation.Lng, line[6].Lng, 1e-5);

            // without a destination the service refuses the request
            request.Destination = null;
            // Response is read again after Destination changes, so it reflects the request's
            // current properties.
            Assert.AreSame(Directions.ResponseStatus.INVALID_REQUEST, request.Response.Status);
            Assert.IsFalse(request.Response.HasRoutes);
        }

        [Test]
        public void ElevationOfMadeUpPointsAndPathIsParsed()
        {
            var a = new Location(47.1, 11.2);
            var b = new Location(38.5, -120.2);
            var points = new Elevation.Request { Locations = new LocationList { a, b } }.Response;
            Assert.AreSame(Elevation.ResponseStatus.OK, points.Status);
            Assert.AreEqual(2, points.ResultList.Count);
            Assert.AreEqual(a, points.ResultList[0].Location);
            Assert.AreEqual(b, points.ResultList[1].Location);
            Assert.AreNotEqual(points.ResultList[0].Elevation, points.ResultList[1].Elevation);

            // Four samples along the a-b path give both end points plus two between, so samples 0
            // and 3 must match the point elevations of a and b.
            var path = new Elevation.Request { Path = new LocationList { a, b }, Samples = 4 }.Response;
            Assert.AreEqual(4, path.ResultList.Count);
            Assert.AreEqual(points.ResultList[0].Elevation, path.ResultList[0].Elevation, 1e-6);
            Assert.AreEqual(points.ResultList[1].Elevation, path.ResultList[3].Elevation, 1e-6);

            // no points at all
            var none = new Elevation.Request().Response;
            // With neither Locations nor Path set, the status is INVALID_REQUEST and ResultList
            // stays null rather than empty.
            Assert.AreSame(Elevation.ResponseStatus.INVALID_REQUEST, none.Status);
            Assert.IsNull(none.ResultList);

            // a JSON answer is no XML, so there is no response rather than an empty one
            var json = new Elevation.Request { Locations = new LocationList { a }, OutputFormat = Elevation.OutputFormats.JSON }.Response;
            Assert.IsNull(json);
        }

        [Test]
        public void MapsLinkAndStaticMapCodesAreBuilt()
        {
            var de = new CultureInfo("de-DE");
            var query = Query.GetQueryString("Hauptstraße", "5", "12345", "Bergdorf");
            // The de-DE culture gives maps.google.de and hl=de, Direction gives f=d, Hybrid gives
            // t=h and Kml adds output=kml; ß is sent as its UTF-8 bytes %C3%9F and the comma as
            // %2C.
            Assert.AreEqual("http://maps.google.de/maps?&f=d&hl=de&t=h&ie=utf-8&oe=utf-8&output=kml&q=Hauptstra%C3%9Fe+5%2C12345+Bergdorf&",
                Query.GetLinkString(QueryForms.Direction, de, Encoding.UTF8, MapTypes.Hybrid, OutputFormats.Kml, query));
            // undefined choices fall back to the defaults
            Assert.AreEqual("http://maps.google.de/maps?&f=q&hl=de&t=m&ie=utf-8&oe=utf-8&q=x&",
                Query.GetLinkString((QueryForms)42, de, Encoding.UTF8, (MapTypes)42, (OutputFormats)42, "x"));

            var places = new PositionList { new Address("Bergdorf"), new Location(52.5, 13.4) };
            var marker = new StaticMap.Marker(StaticMap.MarkerSizes.Mid, StaticMap.Colors.Red, "abc", places);
            marker.AddPosition(new Location(52.5, 13.4));
            // Only the label's first letter is kept, upper-cased ("abc" becomes "A"), and
            // 52.5,13.4 appears once even after AddPosition with an equal location.
            Assert.AreEqual("markers=size:mid|color:red|label:A|Bergdorf|52.5,13.4", marker.Code);
            var path = new StaticMap.Path(3, StaticMap.Colors.Blue, StaticMap.Colors.None, places);
            // A fill colour of None leaves no fill entry in the path code.
            Assert.AreEqual("path=weight:3|color:blue|Bergdorf|52.5,13.4", path.Code);
        }

        [Test]
        public void GMSOfSouthernAndWesternPointHasNoMinusSign()
        {
            var location = new Location(-33.5, -70.25);
            // The sign becomes the S or W letter: 0.5 degrees is 30 minutes, and for the longitude
            // 0.25 degrees is 15 minutes.
            Assert.AreEqual("S33° 30' 0\"", location.LatitudeGMS);
            Assert.AreEqual("W70° 15' 0\"", location.LongitudeGMS);
        }

        [Test]
        public void TranslationIsParsed()
        {
            // BaseURL is static and shared with the other tests, so it is saved here and restored
            // in the finally block.
            var baseUrl = Translate.Request.BaseURL;
            Translate.Request.BaseURL = StandInUrl + "/ajax/services/language/translate?v=1.0";
            try
            {
                var request = new Translate.Request { Query = "Hallo schöne Welt", SourceLanguage = Languages.GERMAN, TargetLanguage = Languages.ENGLISH };
                // The translate reply carries its status as text, "200" on success.
                Assert.AreEqual("200", request.Response.Status);
                Assert.AreEqual("Hello beautiful World", request.Response.FirstData.TranslatedText);

                // "Default" is no language the service knows
                request.SourceLanguage = Languages.Default;
                // Changing SourceLanguage on the same request gives a fresh reply with status
                // "400" and the reason in Details.
                Assert.AreEqual("400", request.Response.Status);
                Assert.AreEqual("invalid translation language pair", request.Response.Details);
            }
            finally
            {
                Translate.Request.BaseURL = baseUrl;
            }
        }
    }
}
