/*
 * Builds a geo-lookup query URL from a Location, fetches it over HTTP and parses the body into a
 * ForecastGeoLookupResponse. FullURL yields the fixed base plus query= and the URL-encoded
 * Location.Code, or null when no Location is set. Response calls CallResponse only when that URL
 * differs from the last one fetched and otherwise returns the stored result. CallResponse waits up
 * to 20 seconds by default and reads the body as UTF-8. It turns any exception or a failed load
 * into null.
 */
using ALBELOR.Net.GoogleAPI;
using ALBELOR.Sys;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastGeoLookupRequest
    {
        private const string URL = "http://api.wunderground.com/auto/wui/geo/GeoLookupXML/index.xml?";

        private Location _Location = null;
        public Location Location
        {
            get { return _Location; }
            set { _Location = value; }
        }

        public string FullURL
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if (Location == null)
                    return null;

                sb.Append("query=");
                sb.Append(System.Net.WebUtility.UrlEncode(Location.Code));

                if (sb.Length > 0)
                    return URL + sb.ToString();

                return null;
            }
        }

        public ForecastGeoLookupRequest()
        {
        }

        public ForecastGeoLookupRequest(Location location)
        {
            _Location = location;
        }

        private string _LastResponseCallURL = null;

        private ForecastGeoLookupResponse _Response = null;
        public ForecastGeoLookupResponse Response
        {
            get
            {
                string fullurl = FullURL;
                // The URLs are compared as strings, so a new Location with the same Code does not
                // trigger a request, and a null result stays cached until the URL changes. Before
                // any Location is set both sides are null, so nothing is fetched.
                if (fullurl != _LastResponseCallURL)
                {
                    _Response = CallResponse(fullurl);
                    _LastResponseCallURL = fullurl;
                }

                return _Response;
            }
        }

        public static ForecastGeoLookupResponse CallResponse(string url)
        {
            return CallResponse(url, 20);
        }

        public static ForecastGeoLookupResponse CallResponse(string url, int timeoutInSecondes)
        {
            try
            {
                HttpWebRequest httpwebrequest = (HttpWebRequest)WebRequest.Create(url);
                // The timeout is given in seconds and converted to milliseconds; the default of 20
                // gives 20000.
                httpwebrequest.Timeout = (timeoutInSecondes * 1000);
                HttpWebResponse httpresponse = (HttpWebResponse)httpwebrequest.GetResponse();

                System.IO.StreamReader streamreader = new System.IO.StreamReader(
                    httpresponse.GetResponseStream(), System.Text.Encoding.UTF8);

                string responsetext = streamreader.ReadToEnd();

                streamreader.Close();

                ForecastGeoLookupResponse response = new ForecastGeoLookupResponse();
                // An unparsable body gives null.
                if (!response.LoadXml(responsetext)) return null;
                return response;
            }
            catch (Exception x)
            {
                // Network errors, timeouts and non-success HTTP status codes, which GetResponse
                // raises as exceptions, all end here; they are traced and null is returned.
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }

            return null;
        }

    }



}
