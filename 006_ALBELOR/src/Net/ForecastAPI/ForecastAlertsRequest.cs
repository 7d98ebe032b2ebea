/*
 * Builds the query URL for the alerts service from a Location, then fetches and parses the answer
 * into a ForecastAlertsResponse. FullURL joins a fixed base with the URL-encoded Location.Code.
 * Response compares that URL with the one last fetched and calls CallResponse only when they
 * differ; otherwise it reuses the stored result. CallResponse does the HTTP GET and reads the body
 * as UTF-8. It returns null on any exception or when the body does not load as an alerts document.
 */
using ALBELOR.Net.GoogleAPI;
using ALBELOR.Sys;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastAlertsRequest
    {
        private const string URL = "http://api.wunderground.com/auto/wui/geo/AlertsXML/index.xml?";

        private Location _Location = null;
        public Location Location
        {
            get { return _Location; }
            set { _Location = value; }
        }

        /// <summary>
        /// Null when no Location is set; otherwise the base URL plus query= and the encoded code,
        /// so a code containing spaces or commas reaches the server escaped.
        /// </summary>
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

        public ForecastAlertsRequest()
        {
        }

        public ForecastAlertsRequest(Location location)
        {
            _Location = location;
        }

        private string _LastResponseCallURL = null;

        private ForecastAlertsResponse _Response = null;
        public ForecastAlertsResponse Response
        {
            get
            {
                string fullurl = FullURL;
                // The URL string, not the Location object, is the cache key: a new Location with
                // the same Code reuses the old result, and a null result is kept just like a good
                // one. With no Location the URL is null, which equals the initial last URL, so no
                // request is made and null comes back.
                if (fullurl != _LastResponseCallURL)
                {
                    _Response = CallResponse(fullurl);
                    _LastResponseCallURL = fullurl;
                }

                return _Response;
            }
        }

        public static ForecastAlertsResponse CallResponse(string url)
        {
            // Uses a default timeout of 5 seconds.
            return CallResponse(url, 5);
        }

        public static ForecastAlertsResponse CallResponse(string url, int timeoutInSecondes)
        {
            try
            {
                HttpWebRequest httpwebrequest = (HttpWebRequest)WebRequest.Create(url);
                // Converts seconds to the milliseconds HttpWebRequest.Timeout expects; 5 gives
                // 5000.
                httpwebrequest.Timeout = (timeoutInSecondes * 1000);
                HttpWebResponse httpresponse = (HttpWebResponse)httpwebrequest.GetResponse();

                System.IO.StreamReader streamreader = new System.IO.StreamReader(
                    httpresponse.GetResponseStream(), System.Text.Encoding.UTF8);

                string responsetext = streamreader.ReadToEnd();
                streamreader.Close();

                ForecastAlertsResponse response = new ForecastAlertsResponse();
                // Malformed XML gives null.
                if (!response.LoadXml(responsetext)) return null;
                return response;
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine(x.ToString());
            }

            return null;
        }

    }



}
