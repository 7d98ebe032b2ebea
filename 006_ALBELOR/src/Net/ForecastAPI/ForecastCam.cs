/*
 * Holds one webcam entry from a location response and fills it from XML. LoadXml walks the child
 * elements of a cam node and hands each to LoadXmlElements, which matches the lower-cased element
 * name, including alternate spellings, and copies the text into one property. Numeric and date
 * elements are stored only when they parse, so a bad value leaves the default of 0, 0.0 or
 * DateTime.MinValue. Unmatched elements are written to the trace rather than rejected. The owning
 * ForecastLocation is kept as a back reference supplied by the constructor.
 */
using System;
using System.Globalization;
using System.Xml;

namespace ALBELOR.Net.ForecastAPI {
    // wunderground.com webcam
    public class ForecastCam {
        /// <summary>
        /// Back reference to the location whose cam list holds this object. It is set by the
        /// constructor and can be replaced through the property.
        /// </summary>
        private ForecastLocation _Location = null;
        private string _Handle = null;
        private string _CamID = null;
        /// <summary>
        /// Stays 0 when the element is missing or is not a plain unsigned number.
        /// </summary>
        private uint _CamIndex = 0;
        private string _Type = null; // "free", ... ?;
        private string _AssocStationID = null;
        private string _ImageUrl = null;
        private string _Link = null;
        private string _LinkText = null;
        private string _CameraType = null; // "CCD";
        private string _Organization = null; //"Oregon Department of Transportation";
        private string _Neighborhood = null; // "CLACKAMAH"
        private string _Zip = null; // "97015"
        private string _Country = null;
        private string _State = null;
        private string _City = null; // "Molalla"
        private string _TZName = null;  // "America/Los_Angeles"
        private string _Hexant = null; // "35LWX1528"
        private string _HexID = null; // "A05900"
        private double _Latitude = 0.0;
        private double _Longitude = 0.0;

        /// <summary>
        /// DateTime.MinValue marks a timestamp that was absent or did not match either accepted
        /// layout.
        /// </summary>
        private System.DateTime _Updated = System.DateTime.MinValue; // 2016-02-19 23:33:43

        //2016-02-19 23:33:43
        private System.DateTime _Downloaded = System.DateTime.MinValue;

        private string _Hash = null;

        //"true"
        private string _IsRecent = null;

        //5 # sec
        private uint _Frequency = 0;

        private string _Curqueue = null;

        private string _CurrentImageUrl = null;

        private string _WidgetCurrentImageUrl = null;

        private string _CamUrl = null;

        public ForecastLocation Location { get { return _Location; } set { _Location = value; } }
        public string Handle { get { return _Handle; } set { _Handle = value; } }
        public string CamID { get { return _CamID; } set { _CamID = value; } }
        public uint CamIndex { get { return _CamIndex; } set { _CamIndex = value; } }
        public string Type { get { return _Type; } set { _Type = value; } }
        public string AssocStationID { get { return _AssocStationID; } set { _AssocStationID = value; } }
        public string ImageUrl { get { return _ImageUrl; } set { _ImageUrl = value; } }
        public string Link { get { return _Link; } set { _Link = value; } }
        public string LinkText { get { return _LinkText; } set { _LinkText = value; } }
        public string CameraType { get { return _CameraType; } set { _CameraType = value; } }
        public string Organization { get { return _Organization; } set { _Organization = value; } }
        public string Neighborhood { get { return _Neighborhood; } set { _Neighborhood = value; } }
        public string Zip { get { return _Zip; } set { _Zip = value; } }
        public string Country { get { return _Country; } set { _Country = value; } }
        public string State { get { return _State; } set { _State = value; } }
        public string City { get { return _City; } set { _City = value; } }
        public string TZName { get { return _TZName; } set { _TZName = value; } }
        public string Hexant { get { return _Hexant; } set { _Hexant = value; } }
        public string HexID { get { return _HexID; } set { _HexID = value; } }
        public double Latitude { get { return _Latitude; } set { _Latitude = value; } }
        public double Longitude { get { return _Longitude; } set { _Longitude = value; } }
        public DateTime Updated { get { return _Updated; } set { _Updated = value; } }
        public DateTime Downloaded { get { return _Downloaded; } set { _Downloaded = value; } }
        public string Hash { get { return _Hash; } set { _Hash = value; } }
        public string IsRecent { get { return _IsRecent; } set { _IsRecent = value; } }
        public uint Frequency { get { return _Frequency; } set { _Frequency = value; } }
        public string Curqueue { get { return _Curqueue; } set { _Curqueue = value; } }
        public string CurrentImageUrl { get { return _CurrentImageUrl; } set { _CurrentImageUrl = value; } }
        public string WidgetCurrentImageUrl { get { return _WidgetCurrentImageUrl; } set { _WidgetCurrentImageUrl = value; } }
        public string CamUrl { get { return _CamUrl; } set { _CamUrl = value; } }

        public ForecastCam(ForecastLocation location) {
            _Location = location;
        }

        /// <summary>
        /// A null node leaves all fields as they are. Every child node is offered to
        /// LoadXmlElements in document order, so a repeated element overwrites the value from the
        /// earlier one.
        /// </summary>
        public void LoadXml(System.Xml.XmlNode xmlCam) {
            if (xmlCam == null) return;

            foreach (var node in xmlCam.ChildNodes) {
                var element = node as System.Xml.XmlNode;
                if (!LoadXmlElements(element.Name, element)) {
                    var msg = "" + this.GetType().FullName + " unknown Element '" + element.Name + "'";
                    System.Diagnostics.Trace.WriteLine(msg);
                }
            }
        }

        /// <summary>
        /// Returns false only for names it does not know. Numeric or date text that fails to parse
        /// still returns true, because the element itself was recognised.
        /// </summary>
        protected virtual bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "handle": Handle = element.InnerText; return true;
                case "camid": CamID = element.InnerText; return true;
                // Unlike the coordinates, this uses the default integer style and the current
                // culture, so only digits with an optional sign and surrounding white space are
                // accepted, and any negative value fails for a uint.
                case "camindex": { uint v = 0; if (uint.TryParse(element.InnerText, out v)) CamIndex = v; return true; }
                case "type": Type = element.InnerText; return true;
                // The underscored and run-together spellings map to the same property; the later
                // occurrence wins.
                case "assoc_station_id": case "assocstationid": AssocStationID = element.InnerText; return true;
                case "imageurl": ImageUrl = element.InnerText; return true;
                case "link": Link = element.InnerText; return true;
                case "linktext": LinkText = element.InnerText; return true;
                case "cameratype": CameraType = element.InnerText; return true;
                case "organization": Organization = element.InnerText; return true;
                case "neighborhood": Neighborhood = element.InnerText; return true;
                case "zip": Zip = element.InnerText; return true;
                case "city": City = element.InnerText; return true;
                case "state": State = element.InnerText; return true;
                case "country": Country = element.InnerText; return true;
                case "tzname": TZName = element.InnerText; return true;
                case "hexant": Hexant = element.InnerText; return true;
                case "hexid": HexID = element.InnerText; return true;
                // Any number style with the invariant culture, so "45.16" parses the same
                // regardless of the machine's decimal separator.
                case "lat": case "latitude": { double v = 0; if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) Latitude = v; return true; }
                case "lng": case "lon": case "longitude": { double v = 0; if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) Longitude = v; return true; }

                // Only two exact layouts are accepted: dashes and colons with a space between date
                // and time, or fourteen digits run together, both with a 24-hour hour. Any other
                // text, including a trailing zone, leaves Downloaded unchanged.
                // DateTimeStyles.None yields a value of Unspecified kind.
                case "downloaded": { DateTime dateVal = DateTime.MinValue; if (DateTime.TryParseExact(element.InnerText, new string[] { "yyyy-MM-dd HH:mm:ss", "yyyyMMddHHmmss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateVal)) Downloaded = dateVal; return true; }
                // Uses the same two layouts as Downloaded; the result is stored without any
                // time-zone conversion.
                case "updated": { DateTime dateVal = DateTime.MinValue; if (DateTime.TryParseExact(element.InnerText, new string[] { "yyyy-MM-dd HH:mm:ss", "yyyyMMddHHmmss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateVal)) Updated = dateVal; return true; }

                case "hash": Hash = element.InnerText; return true;
                case "isrecent": IsRecent = element.InnerText; return true;
                // Parsed by the same integer rule as CamIndex; non-numeric text keeps the previous
                // frequency.
                case "frequency": { uint v = 0; if (uint.TryParse(element.InnerText, out v)) Frequency = v; return true; }
                case "curqueue": Curqueue = element.InnerText; return true;
                // The single-r and double-r spellings both fill the same property, as they do for
                // the widget URL below.
                case "curentimageurl": case "currentimageurl": CurrentImageUrl = element.InnerText; return true;
                case "widgetcurentimageurl": case "widgetcurrentimageurl": WidgetCurrentImageUrl = element.InnerText; return true;
                case "camurl": CamUrl = element.InnerText; return true;
                // XmlNode names comment nodes '#comment', so comments inside a cam element are
                // skipped without a trace message.
                case "#comment": return true;
            }
            return false;
        }
    }
}
