/*
 * Builds an elevation request URL from the output format, a set of locations or a sampled path,
 * and the sensor flag, then fetches and parses the answer. FullURL assembles the query string, and
 * Response reads FullURL and calls CallResponse only when the URL differs from the last one it
 * called. CallResponse downloads the body over HTTP and hands it to Response.LoadXml. The last URL
 * and its Response are kept on the instance, so repeated reads with unchanged settings do not go
 * to the network again.
 */
namespace ALBELOR.Net.GoogleAPI.Elevation
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Net;

    /// <summary>
    ///  A class that encapsulate a google elevation request.
    /// </summary>
    public class Request
    {
        private const string URL = "http://maps.google.com/maps/api/elevation/";

        /// <summary>
        /// The output format.
        /// </summary>
        public OutputFormats OutputFormat
        {
            get
            {
                return _OutputFormat;
            }
            set
            {
                _OutputFormat = value;
            }
        }
        /// <summary>
        /// A collection of locations.
        /// </summary>
        public LocationList Locations
        {
            get
            {
                return _Locations;
            }
            set
            {
                _Locations = value;
            }
        }
        /// <summary>
        /// A collection of locations that define the path.
        /// </summary>
        public LocationList Path
        {
            get
            {
                return _Path;
            }
            set
            {
                _Path = value;
            }
        }
        /// <summary>
        /// The number of locations that will be returned along the path.
        /// </summary>
        public uint Samples
        {
            get
            {
                return _Samples;
            }
            set
            {
                _Samples = value;
            }
        }
        /// <summary>
        /// The sensor flag.
        /// </summary>
        public bool Sensor
        {
            get
            {
                return _Sensor;
            }
            set
            {
                _Sensor = value;
            }
        }
        /// <summary>
        /// The full url of this request.
        /// </summary>
        public String FullURL
        {
			get
			{
			    StringBuilder sb = new StringBuilder();
            
                // Output Format
                if ( OutputFormat == null ) OutputFormat = OutputFormats.XML;
                // The getter itself replaces a null format with XML, so reading FullURL can change
                // OutputFormat. The format code becomes the path segment after the base URL.
                sb.Append(OutputFormat.Code);
                sb.Append ("?");
                
                // Directions
                if ( Locations != null && Locations.Count != 0 )
                {
                    sb.Append ("locations=");
                    sb.Append(System.Net.WebUtility.UrlEncode(Locations.Code));
                    sb.Append ("&");
                }
                else if ( Path != null && Path.Count != 0 )
                {
                    sb.Append ("path=");
                    sb.Append(System.Net.WebUtility.UrlEncode(Path.Code));
                    sb.Append ("&");
                    // Samples is raised to at least the number of path points and to at least 2.
                    // For example, Samples 0 with 3 path points sends samples=3, and 0 with 1
                    // point sends samples=2.
                    uint numsamples = this.Samples;
                    if ( numsamples < Path.Count ) numsamples = (uint)Path.Count;
                    if(numsamples < 2) numsamples = 2;
                    sb.Append ("samples=");
                    sb.Append(numsamples.ToString());
                    sb.Append ("&");
                }
                // At this point sb always holds at least the format code and "?", so the sensor
                // parameter is always appended.
                if ( sb.Length > 0 )
                {
                    sb.Append ("sensor=");
                    // bool.ToString gives True or False, which is lower-cased to true or false for
                    // the query.
                    sb.Append(Sensor.ToString().ToLower());
                }
                
                if(sb.Length > 0) return URL + sb.ToString();
                return null;
			}
        }
        /// <summary>
        /// The response of this request.
        /// </summary>
        public Response Response
        {
            get
            {
                // Calculate only if url has changed
                string url = FullURL;
                // Compares URLs instead of tracking property changes. A call that returned null is
                // cached for that URL too, and is not repeated until the URL changes.
                if (url != _LastResponseCallURL)
                {
                    _Response = Request.CallResponse(url);
                    _LastResponseCallURL = url;
                }
                return _Response;
            }
        }

		/// <summary>
		/// Creates a google response.
		/// </summary>
        public static Response CallResponse( string url )
        {
            // Uses a timeout of 5, which the other overload treats as seconds.
            return Request.CallResponse( url, 5 );
        }
		/// <summary>
		/// Creates a google response.
		/// </summary>
        public static Response CallResponse( string url, int timeout )
        {
            try
            {
                HttpWebRequest wrq = (HttpWebRequest)HttpWebRequest.Create(url);
                // timeout is given in seconds and converted to the milliseconds that
                // HttpWebRequest.Timeout expects, e.g. 5 becomes 5000.
                wrq.Timeout = timeout * 1000;
                HttpWebResponse wres = (HttpWebResponse)wrq.GetResponse();
                // The body is decoded as UTF-8 whatever the response headers say.
                System.IO.StreamReader sr = new System.IO.StreamReader(wres.GetResponseStream(), Encoding.UTF8);
                string data = sr.ReadToEnd();
                sr.Close();

                Response response = new Response();
                // A body that is not valid XML gives null.
                if (!response.LoadXml(data)) return null;
                return response;
            }
            catch(Exception ex )
            {
                // Any exception from the network, the read or the parse is traced and turned into
                // a null result instead of propagating.
                Trace.WriteLine(ex.ToString());
                return null;
            }
        }
        
        /// <summary>
        /// A fresh request asks for XML with empty location and path lists, zero samples and sensor
        /// set to false.
        /// </summary>
        private OutputFormats _OutputFormat = OutputFormats.XML;
        private LocationList _Locations = new LocationList();
        private LocationList _Path = new LocationList();
        private uint _Samples = 0;
        private bool _Sensor = false;
        /// <summary>
        /// Together with _Response, this forms a one-entry cache keyed by the last URL called. Both
        /// start null, so the first read of Response always makes a call.
        /// </summary>
        private string _LastResponseCallURL = null;
        private Response _Response = null;
        
        /// <summary>
        /// Creates the class instance.
        /// </summary>
        public Request() : base()
        {
        }
    }
}
