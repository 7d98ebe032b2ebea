/*
 * Looks up an IP address with a geolocation web service and maps the XML reply onto a flat set of
 * place, coordinate and currency fields. GeoPluginRequest builds the query URL from its IP and
 * caches one reply per distinct URL. Its static CallResponse performs the HTTP GET and passes the
 * body to GeoPluginResponse.LoadXml. LoadXml accepts the values either as attributes on the root
 * or as child elements, each under up to three name variants. The children are read after the
 * attributes, so a child wins over an attribute for the same field. Fields that never appear, or
 * whose numbers fail to parse, keep their null or zero defaults.
 */
using ALBELOR.Sys;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace ALBELOR.Net.IPLocatorAPI
{
    /// <summary>
    /// Holds the address to look up and memoises the last reply for it.
    /// </summary>
    public class GeoPluginRequest
    {
        const string URL = "http://www.geoplugin.net/xml.gp?";

        public string IP
        {
            get { return this._IP; }
            set { this._IP = value; }
        }

        /// <summary>
        /// An empty IP is treated like a null one, and both yield null. Otherwise the encoded
        /// address follows "ip=" after the base URL.
        /// </summary>
        public string FullURL
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if (string.IsNullOrEmpty(this.IP))
                    return null;

                sb.Append("ip="); sb.Append(WebUtility.UrlEncode(IP));

                if (sb.Length > 0)
                    return GeoPluginRequest.URL + sb.ToString();

                return null;
            }
        }

        private string _IP = null;

        string _LastResponseCallURL = null;
        GeoPluginResponse _Response = null;

        public GeoPluginRequest()
        {
        }

        public GeoPluginRequest(string ip)
        {
            this._IP = ip;
        }

        /// <summary>
        /// Calls the service only when the URL differs from the one used last. While IP is unset
        /// the URL is null and equals the initial null, so nothing is fetched and null is returned.
        /// A failed call caches null for that URL until IP changes.
        /// </summary>
        public GeoPluginResponse Response
        {
            get
            {
                string url = FullURL;

                if (url != this._LastResponseCallURL)
                {
                    this._Response = CallResponse(url);
                    this._LastResponseCallURL = url;
                }

                return _Response;
            }
        }

        /// <summary>
        /// Five-second default timeout.
        /// </summary>
        public static GeoPluginResponse CallResponse(string url)
        {
            return GeoPluginRequest.CallResponse(url, 5);
        }

        /// <summary>
        /// The timeout is in seconds and is multiplied by 1000 because HttpWebRequest.Timeout takes
        /// milliseconds. Every exception becomes a trace line and a null result.
        /// </summary>
        public static GeoPluginResponse CallResponse(string url, int timeout)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout * 1000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string res = sr.ReadToEnd();
                sr.Close();

                GeoPluginResponse ret = new GeoPluginResponse();
                // The parse result is ignored, so a reply with the wrong root still comes back as
                // an object whose fields are all null or zero.
                ret.LoadXml(res);

                return ret;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return null;
            }
        }
    }

    /// <summary>
    /// Read-only view of one lookup; the values can be set only through LoadXml.
    /// </summary>
    public class GeoPluginResponse
    {
        /// <summary>
        /// City, town correspond to ip searched
        /// </summary>
        public string City { get { return this._City; } }
        /// <summary>
        /// Region correspond to ip
        /// </summary>
        public string Region { get { return this._Region; } }
        /// <summary>
        /// Correspond to telephone area code
        /// </summary>
        public string AreaCode { get { return this._AreaCode; } }
        /// <summary>
        /// Combine with Area code to determine local televison broadcast times (America)
        /// </summary>
        public string DMACode { get { return this._DMACode; } }
        /// <summary>
        /// Country code(ISO 3166-1 alpha-2)
        /// </summary>
        public string CountryCode { get { return this._CountryCode; } }
        /// <summary>
        /// Full country name
        /// </summary>
        public string CountryName { get { return this._CountryName; } }
        /// <summary>
        /// Continent Code(AN-Antartica,AF-Africa,AS-Asia,EU-Europe, NA-North America,OC-Oceania,SA-South America)
        /// </summary>
        public string ContinentCode { get { return this._ContinentCode; } }
        /// <summary>
        /// Latitude correspond to city and coordinate precision
        /// </summary>
        public double Latitude { get { return this._Latitude; } }
        /// <summary>
        /// Longitude correspond to city and coordinate precision
        /// </summary>
        public double Longitude { get { return this._Longitude; } }

        /// <summary>
        /// Builds a new Location on every read from the current latitude and longitude, in that
        /// order. If neither coordinate was parsed this is (0, 0), not null.
        /// </summary>
        public ALBELOR.Net.GoogleAPI.Location Location { get { return new ALBELOR.Net.GoogleAPI.Location(this.Latitude, this.Longitude); } }

        /// <summary>
        /// Region Code, Usa & Canada state code
        /// </summary>
        public string RegionCode { get { return this._RegionCode; } }
        /// <summary>
        /// Region name
        /// </summary>
        public string RegionName { get { return this._RegionName; } }
        /// <summary>
        /// Three letter ISO-4217 code
        /// </summary>
        public string CurrencyCode { get { return this._CurrencyCode; } }
        /// <summary>
        /// Html currency symbol(some not supported by most browsers)
        /// </summary>
        public string CurrencySymbol { get { return this._CurrencySymbol; } }
        /// <summary>
        /// Amount of $1(USD) converted to local currency
        /// </summary>
        public double CurrencyConverter { get { return this._CurrencyConverter; } }

        /// <summary>
        /// Null strings and zero numbers mean the value was absent or unparsable. A real coordinate
        /// of 0 therefore cannot be told apart from a missing one.
        /// </summary>
        private string _City = null;
        private string _Region = null;
        private string _AreaCode = null;
        private string _DMACode = null;
        private string _CountryCode = null;
        private string _CountryName = null;
        private string _ContinentCode = null;
        private double _Latitude = 0;
        private double _Longitude = 0;
        private string _RegionCode = null;
        private string _RegionName = null;
        private string _CurrencyCode = null;
        private string _CurrencySymbol = null;
        private double _CurrencyConverter = 0;

        public GeoPluginResponse()
        {
        }

        /// <summary>
        /// Malformed XML is traced and reported as false, and the fields are left unchanged.
        /// </summary>
        public bool LoadXml(string xmltext)
        {
            XmlPosDocument xmldoc = new XmlPosDocument();
            xmldoc.XmlResolver = null;
            try { xmldoc.LoadXml(xmltext); }
            catch (Exception e) { Trace.WriteLine(e.ToString()); return false; }

            // The root element is passed in, so the root-name check below sees its name.
            return LoadXml(xmldoc.DocumentElement);
        }



        /// <summary>
        /// The root must be named geoPlugin, compared case-insensitively. Once it matches, the
        /// method returns true whatever the children contain.
        /// </summary>
        public bool LoadXml(XmlNode xmlResponse)
        {
            if (xmlResponse == null)
                return false;

            if (string.Compare(xmlResponse.Name, "geoPlugin", true) != 0)
            {
                Trace.WriteLine("wrong root element '" + xmlResponse.Name + "' != 'geoPlugin'");
                return false;
            }

            // Attribute names are lowercased before matching, so "geoplugin_City" and
            // "geoplugin_city" fill the same field. Unknown attributes fall through the switch
            // without effect.
            if (xmlResponse.Attributes != null && xmlResponse.Attributes.Count != 0)
            {
                foreach (XmlAttribute e in xmlResponse.Attributes)
                {
                    switch (e.Name.ToLower())
                    {
                        case "geoplugin_city": case "geoplugincity": case "city": _City = e.Value; break;
                        case "geoplugin_region": case "geopluginregion": case "region": _Region = e.Value; break;
                        case "geoplugin_areacode": case "geopluginareacode": case "areacode": _AreaCode = e.Value; break;
                        case "geoplugin_dmacode": case "geoplugdmacode": case "dmacode": _DMACode = e.Value; break;
                        case "geoplugin_countrycode": case "geoplugincountrycode": case "countrycode": _CountryCode = e.Value; break;
                        case "geoplugin_countryname": case "geoplugincountryname": case "countryname": _CountryName = e.Value; break;
                        case "geoplugin_continentcode": case "geoplugincontinentcode": case "continentcode": _ContinentCode = e.Value; break;
                        // Numbers are parsed with the invariant culture, so "48.85" reads as 48.85
                        // whatever the machine's locale. NumberStyles.Any also allows surrounding
                        // whitespace and group separators, so "1,234.5" reads as 1234.5. A value
                        // that fails to parse leaves the field as it was.
                        case "geoplugin_latitude": case "geopluginlatitude": case "latitude": double latitude = 0; if (double.TryParse(e.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out latitude)) _Latitude = latitude; break;
                        case "geoplugin_longitude": case "geopluginlongitude": case "longitude": double longitude = 0; if (double.TryParse(e.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out longitude)) _Longitude = longitude; break;
                        case "geoplugin_regioncode": case "geopluginregioncode": case "regioncode": _RegionCode = e.Value; break;
                        case "geoplugin_regionname": case "geopluginregionname": case "regionname": _RegionName = e.Value; break;
                        case "geoplugin_currencycode": case "geoplugincurrencycode": case "currencycode": _CurrencyCode = e.Value; break;
                        case "geoplugin_currencysymbol": case "geoplugincurrencysymbol": case "currencysymbol": _CurrencySymbol = e.Value; break;
                        case "geoplugin_currencyconverter": case "geoplugincurrencyconverter": case "currencyconverter": double currencyConverter = 0; if (double.TryParse(e.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out currencyConverter)) _CurrencyConverter = currencyConverter; break;


                    }
                }

            }

            // Runs after the attribute loop, so an element overwrites any attribute that set the
            // same field.
            foreach (XmlNode e in xmlResponse.ChildNodes)
            {
                LoadXmlElements(e.Name, e);

            }
            return true;
        }

        /// <summary>
        /// Uses the same name table as the attribute switch but reads the element's InnerText.
        /// Unknown names, including comments, are ignored silently and not traced.
        /// </summary>
        private void LoadXmlElements(string name, XmlNode element)
        {
            switch (name.ToLower())
            {
                case "geoplugin_city": case "geoplugincity": case "city": _City = element.InnerText; break;
                case "geoplugin_region": case "geopluginregion": case "region": _Region = element.InnerText; break;
                case "geoplugin_areacode": case "geopluginareacode": case "areacode": _AreaCode = element.InnerText; break;
                case "geoplugin_dmacode": case "geoplugdmacode": case "dmacode": _DMACode = element.InnerText; break;
                case "geoplugin_countrycode": case "geoplugincountrycode": case "countrycode": _CountryCode = element.InnerText; break;
                case "geoplugin_countryname": case "geoplugincountryname": case "countryname": _CountryName = element.InnerText; break;
                case "geoplugin_continentcode": case "geoplugincontinentcode": case "continentcode": _ContinentCode = element.InnerText; break;
                case "geoplugin_latitude": case "geopluginlatitude": case "latitude":double latitude =0; if(double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out latitude)) _Latitude = latitude;break;
                case "geoplugin_longitude": case "geopluginlongitude": case "longitude":double longitude =0; if(double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out longitude)) _Longitude = longitude ;break;
                case "geoplugin_regioncode": case "geopluginregioncode": case "regioncode": _RegionCode = element.InnerText; break;
                case "geoplugin_regionname": case "geopluginregionname": case "regionname": _RegionName = element.InnerText; break;
                case "geoplugin_currencycode": case "geoplugincurrencycode": case "currencycode": _CurrencyCode = element.InnerText; break;
                case "geoplugin_currencysymbol": case "geoplugincurrencysymbol": case "currencysymbol": _CurrencySymbol = element.InnerText; break;
                // For example, a converter text of "0.92" stores 0.92. An empty text fails to
                // parse and keeps the previous value.
                case "geoplugin_currencyconverter": case "geoplugincurrencyconverter": case "currencyconverter": double currencyConverter =0; if(double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out currencyConverter)) _CurrencyConverter = currencyConverter;break;
                case "#comment": break;
                default:
                    break;
            }
        }

    }
}
