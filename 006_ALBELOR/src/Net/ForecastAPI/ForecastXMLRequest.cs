/*
 * Fetches a weather forecast over HTTP for a location and parses the XML reply into an in-memory
 * object graph. ForecastXmlRequest builds the query URL from its Location and caches one parsed
 * reply per distinct URL. CallResponse downloads the body and hands it to
 * ForecastXmlResponse.LoadXml. That method checks the root element and dispatches each child by
 * lowercased name, building ForecastDay entries and an optional ForecastMoonPhase. Both child
 * objects receive the response as a back reference. Unrecognised elements are traced and skipped
 * rather than failing the load.
 */
using ALBELOR.Net.GoogleAPI;
using ALBELOR.Sys;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace ALBELOR.Net.ForecastAPI
{
    /// <summary>
    /// Holds the location to query and memoises the last reply, so reading Response repeatedly for
    /// the same location costs one HTTP call.
    /// </summary>
    public class ForecastXmlRequest
    {
        const string URL = "http://api.wunderground.com/auto/wui/geo/ForecastXML/index.xml?";

        public Location Location
        {
            get { return this._Location; }
            set { this._Location = value; }
        }

        /// <summary>
        /// Yields null while Location is unset; otherwise it is the base URL followed by "query="
        /// and the URL-encoded Location.Code, so a space in the code becomes "+".
        /// </summary>
        public string FullURL
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if (this.Location == null)
                    return null;

                sb.Append("query="); sb.Append(WebUtility.UrlEncode(Location.Code));

                if (sb.Length > 0)
                    return ForecastXmlRequest.URL + sb.ToString();

                return null;
            }
        }

        private Location _Location = null;

        string _LastResponseCallURL = null;
        ForecastXmlResponse _Response = null;

        public ForecastXmlRequest()
        {
        }

        public ForecastXmlRequest(Location location)
        {
            this._Location = location;
        }

        /// <summary>
        /// Re-downloads only when FullURL differs from the URL of the previous call. A failed call
        /// stores null together with its URL, so it is not retried until the location changes. With
        /// no Location, the URL is null and matches the initial null, so no request is made and
        /// null is returned.
        /// </summary>
        public ForecastXmlResponse Response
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
        /// Uses a five-second timeout.
        /// </summary>
        public static ForecastXmlResponse CallResponse(string url)
        {
            return ForecastXmlRequest.CallResponse(url,
                5);
        }

        /// <summary>
        /// Any exception from the request, the network read or the parse is written to the trace
        /// and turned into a null return.
        /// </summary>
        public static ForecastXmlResponse CallResponse(string url, int timeoutInSecondes)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // HttpWebRequest.Timeout is in milliseconds, so a timeout of 5 becomes 5000.
                request.Timeout = timeoutInSecondes * 1000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string res = sr.ReadToEnd();
                sr.Close();

                ForecastXmlResponse ret = new ForecastXmlResponse();
                // The bool from LoadXml is not checked, so a body with a wrong root or bad XML
                // still returns a response object, with an empty day list and no moon phase.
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
    /// Parsed forecast: an ordered list of days plus optional moon and sun data, filled by LoadXml.
    /// </summary>
    public class ForecastXmlResponse
    {
        public List<ForecastDay> DayList {
            get
            {
                return _DayList; }
            set {
                this._DayList = value; }
        }
        /// <summary>
        /// Returns at most the first three days. With five days it builds a new list holding days
        /// 0, 1 and 2. With three or fewer it returns DayList itself rather than a copy. With no
        /// days it returns a new empty list.
        /// </summary>
        public List<ForecastDay> Days3
        {
            get {

                if(!HasDays)
                    return new List<ForecastDay>();

                List<ForecastDay> li = DayList;

                if (li.Count <= 3)
                    return li;
                else
                {
                    List<ForecastDay> ret = new List<ForecastDay>();
                    for (int i = 0; i < 3; i++ )
                        ret.Add(li[i]);

                    return ret;
                }
            }
        }

        /// <summary>
        /// False for both a null list and an empty one.
        /// </summary>
        public bool HasDays 
        { 
            get 
            {
                List<ForecastDay> li = DayList;
                return li != null && li.Count != 0;
            } 
        }

        /// <summary>
        /// Returns null for an empty list.
        /// </summary>
        public ForecastDay FirstDay 
        {
            get 
            {
                List<ForecastDay> li = DayList;
                if(li!=null && li.Count == 0) return null;
                return li[0]; 
            } 
        }
        /// <summary>
        /// Returns null for an empty list; otherwise the entry at Count - 1, which is the last
        /// forecastday read.
        /// </summary>
        public ForecastDay LastDay 
        { 
            get 
            {
                List<ForecastDay> li = DayList;
                if (li != null && li.Count == 0) return null;
                return li[li.Count - 1]; 
            } 
        }

        public ForecastMoonPhase MoonPhase { get { return this._MoonPhase; } set { this._MoonPhase = value; } }

        /// <summary>
        /// Starts empty rather than null, so HasDays is false and Days3 is empty before any load.
        /// </summary>
        private List<ForecastDay> _DayList = new List<ForecastDay>();
        private ForecastMoonPhase _MoonPhase = null;

        public ForecastXmlResponse()
        {
        }

        /// <summary>
        /// Parse errors are traced and reported as false; the object keeps whatever it held before.
        /// </summary>
        public bool LoadXml(string xmltext)
        {
            XmlPosDocument xmldoc = new XmlPosDocument();
            xmldoc.XmlResolver = null;
            try { xmldoc.LoadXml(xmltext); }
            catch (Exception e) { Trace.WriteLine(e.ToString()); return false; }

            return LoadXml(xmldoc.DocumentElement);
        }



        /// <summary>
        /// The root name is compared case-insensitively with "forecast"; any other root returns
        /// false without touching the fields. Once the root matches, the result is true even if
        /// every child was unknown.
        /// </summary>
        public bool LoadXml(XmlNode xmlResponse)
        {
            if (xmlResponse == null)
                return false;

            if (string.Compare(xmlResponse.Name, "forecast", true) != 0)
            {
                Trace.WriteLine("wrong root element '" + xmlResponse.Name + "' != 'forecast'");
                return false;
            }

            foreach (XmlNode e in xmlResponse.ChildNodes)
            {
                if (!LoadXmlElements(e.Name, e))
                {
                    string message = this.GetType().FullName + " unknown Element '" + e.Name + "'";
                    Trace.WriteLine(message);
                }
            }
            return true;
        }
        /// <summary>
        /// Shared dispatcher for root children and for the children of simpleforecast. It returns
        /// false only for names it does not know, so the caller can trace them. Known but ignored
        /// sections return true.
        /// </summary>
        private bool LoadXmlElements(string name, XmlNode element)
        {
            ForecastDay fd;

            switch (name.ToLower())
            {
                case "termsofservice":
                    return true;
                case "txt_forecast":
                    return true;
                case "simpleforecast":
                    // Each simpleforecast replaces the list, so a second such section discards the
                    // days of the first. Its forecastday children then append to the new list
                    // through the recursive calls below.
                    _DayList = new List<ForecastDay>();
                    foreach (XmlNode e in element.ChildNodes)
                    {
                        if (!LoadXmlElements(e.Name, e))
                        {
                            string message = this.GetType().FullName + " unknown SubElement '" + e.Name + "'";
                            Trace.WriteLine(message);
                        }
                    }
                    return true;
                // A forecastday is appended to whichever list is current, so one that appears
                // directly under the root is also collected.
                case "forecastday":
                    fd = new ForecastDay(this);
                    fd.LoadXml(element);
                    _DayList.Add(fd);
                    return true;
                // Both spellings are accepted. A later moon element replaces an earlier one.
                case "moon_phase": case "moonphase":
                    _MoonPhase = new ForecastMoonPhase(this);
                    _MoonPhase.LoadXml(element);
                    return true;
                case "#comment":
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Moon illumination, moon age and the three times found in a moon phase element, with a back
    /// reference to the response that owns it.
    /// </summary>
    public class ForecastMoonPhase
    {
        private ForecastXmlResponse _Response = null;
        private int _PercentIlluminated = 0;
        private int _AgeOfMoon = 0;
        private ForecastTime _CurrentTime = null;
        private ForecastTime _Sunset = null;
        private ForecastTime _Sunrise = null;

        public ForecastXmlResponse Response { get { return this._Response; } set { this._Response = value; } }
        public int PercentIlluminated { get { return this._PercentIlluminated; } set { this._PercentIlluminated = value; } }
        public int AgeOfMoon { get { return this._AgeOfMoon; } set { this._AgeOfMoon = value; } }
        public ForecastTime CurrentTime { get { return this._CurrentTime; } set { this._CurrentTime = value; } }
        public ForecastTime Sunset { get { return this._Sunset; } set { this._Sunset = value; } }
        public ForecastTime Sunrise { get { return this._Sunrise; } set { this._Sunrise = value; } }

        public ForecastMoonPhase(ForecastXmlResponse response)
        {
            this._Response = response;
        }

        /// <summary>
        /// A null node leaves every field at its previous value. Unknown or unparsable children are
        /// traced and skipped.
        /// </summary>
        public void LoadXml(XmlNode xmlMoonPhase)
        {
            if (xmlMoonPhase == null)
                return;

            foreach (XmlNode e in xmlMoonPhase.ChildNodes)
            {
                if (!LoadXmlElements(e.Name, e))
                {
                    string message = this.GetType().FullName + " unknown Element '" + e.Name + "'";
                    Trace.WriteLine(message);
                }
            }
        }

        private bool LoadXmlElements(string name, XmlNode element)
        {
            switch (name.ToLower())
            {
                case "percentilluminated":
                    int i = 0;
                    // int.TryParse accepts whole numbers only, so a value such as "12.5" is
                    // reported as unknown and the field keeps its previous value, which is 0 on a
                    // fresh object.
                    if (!int.TryParse(element.InnerText, out i))
                        return false;

                    _PercentIlluminated = i;
                    return true;

                case "ageofmoon":
                    int j = 0;
                    if (!int.TryParse(element.InnerText, out j))
                        return false;

                    _AgeOfMoon = j;
                    return true;

                case "current_time":
                case "currenttime":
                    // Each time element gets a fresh ForecastTime, so a repeated element replaces
                    // the earlier one.
                    _CurrentTime = new ForecastTime();
                    _CurrentTime.LoadXml(element);
                    return true;

                case "sunset":
                    _Sunset= new ForecastTime();
                    _Sunset.LoadXml(element);
                    return true;

                case "sunrise":
                    _Sunrise = new ForecastTime();
                    _Sunrise.LoadXml(element);
                    return true;

                case "#comment":
                    return true;

                default:
                    return false;
            }
        }
    }
}
