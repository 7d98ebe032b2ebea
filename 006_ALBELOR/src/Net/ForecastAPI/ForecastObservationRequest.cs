using System;

namespace ALBELOR.Net.ForecastAPI
{
    /// <summary>
    /// Builds the observation query URL from a station ID or a location and caches the parsed reply
    /// for that URL.
    /// </summary>
    public class ForecastObservationRequest
    {

        /// <summary>
        /// Sample of an observation request
        /// http://api.wunderground.com/auto/wui/geo/WXCurrentObXML/index.xml?ID=GMNYCLEV2
        /// http://stackoverflow.com/questions/7565203/wunderground-api-how-to-get-weather-by-postal-or-zip-code-not-by-city-and-st
        /// </summary>
        private const string URL = "http://api.wunderground.com/auto/wui/geo/WXCurrentObXML/index.xml?";

        private ALBELOR.Net.GoogleAPI.Location _Location = null;
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public ALBELOR.Net.GoogleAPI.Location Location
        {
            get { return this._Location; }
            set { this._Location = value; }
        }

        private string _StationID = null;
        /// <summary>
        /// Gets or sets the station ID.
        /// </summary>
        /// <value>The station ID.</value>
        public string StationID
        {
            get { return this._StationID; }
            set { this._StationID = value; }
        }

        /// <summary>
        /// Gets the full URL.
        /// </summary>
        /// <value>The full URL.</value>
        public string FullURL
        {
            get
            {
                System.Text.StringBuilder urlwithparams = new System.Text.StringBuilder();
                // A station ID takes priority over Location when both are set. The ID is
                // URL-encoded, but Location.Code is appended as it stands, so it must already be
                // in query form.
                if (!string.IsNullOrEmpty(this.StationID))
                {
                    urlwithparams.Append("ID=");
                    urlwithparams.Append(System.Net.WebUtility.UrlEncode(this.StationID));
                }
                else if (this.Location != null)
                {
                    urlwithparams.Append("query=");
                    urlwithparams.Append(this.Location.Code);
                }

                // With neither a station ID nor a location there is no URL, and null is returned
                // instead of the bare base address.
                if (urlwithparams.Length > 0)
                    return URL + urlwithparams.ToString();
                else
                    return null;
            }
        }

        /// <summary>
        /// Request Response
        /// </summary>
        private string _LastResponseCallURL = null;
        private ForecastObservationResponse _Response = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForecastObservationRequest"/> class.
        /// </summary>
        public ForecastObservationRequest()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ForecastObservationRequest"/> class.
        /// </summary>
        /// <param name="location">The location.</param>
        public ForecastObservationRequest(ALBELOR.Net.GoogleAPI.Location location)
        {
            this._Location = location;
        }

       /// <summary>
        /// Gets the response.
        /// </summary>
        /// <value>The response.</value>
        public ForecastObservationResponse Response
        {
            get
            {
                // FullURL is rebuilt on every read, so changing StationID or Location between
                // reads leads to a fresh call.
                string fullurl = this.FullURL;

                // The cache is keyed only on the URL string. The same URL never calls the service
                // again, even if the last call returned null. Because _LastResponseCallURL starts
                // as null, a null FullURL makes no call at all.
                if (fullurl != this._LastResponseCallURL)
                {
                    this._Response = CallResponse(fullurl);
                    this._LastResponseCallURL = fullurl;
                }

                return this._Response;
            }
        }

        /// <summary>
        /// Calls the response.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>ForecastObservationResponse.</returns>
        public static ForecastObservationResponse CallResponse(string url)
        {
            // The default timeout is 20 seconds.
            return CallResponse(url, 20);
        }

        /// <summary>
        /// Calls the response.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="timeoutInSecondes">The timeout in secondes.</param>
        /// <returns>ForecastObservationResponse.</returns>
        public static ForecastObservationResponse CallResponse(string url, int timeoutInSecondes)
        {
            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                // HttpWebRequest.Timeout is in milliseconds, so 20 becomes 20000.
                request.Timeout = timeoutInSecondes * 1000;

                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();

                System.IO.StreamReader readstream = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
                string jsonresponse = readstream.ReadToEnd();
                readstream.Close();

                ForecastObservationResponse objresponse = new ForecastObservationResponse();
                // A reply that fails to parse gives null.
                if (!objresponse.LoadXml(jsonresponse)) return null;

                return objresponse;
            }
            catch (Exception ex)
            {
                // Any failure, including a null or malformed URL, a timeout or an HTTP error, is
                // traced and turned into a null result instead of an exception.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return null;
            }
        }
    }
}
