/*
 * Represents one location from a geo-lookup reply, together with its radar, webcams and nearby
 * stations, and builds all of them from a location XML node. LoadXml first copies the type, name
 * and link attributes and then walks the child elements through LoadXmlElements, so a child
 * element overrides an attribute with the same meaning. Container elements such as the cam list
 * and the nearby-stations block replace the matching list and recurse into their children with the
 * same method. Leaf elements such as 'cam' and 'station' create child objects that point back to
 * this location and append them. Unknown attributes and elements are traced and skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace ALBELOR.Net.ForecastAPI {

    public class ForecastLocation {
        private ForecastGeoLookupResponse _Response = null;
        private string _Type = null;
        private string _Name = null;
        private string _Link = null;
        private string _Country = null;
        private string _State = null;
        private string _City = null;
        private double _Latitude = 0;
        private double _Longitude = 0;
        private string _TZShort = null;
        private string _TZUnix = null;
        private string _Zip = null;
        private string _Magic = null;
        private string _WMO = null;
        private string _RequestUrl = null;
        private string _WUIUrl = null;
        private ForecastRadar _Radar = null;
        /// <summary>
        /// Starting empty lets a 'cam' or 'webcam' element placed directly under the location be
        /// appended without a surrounding list element.
        /// </summary>
        private List<ForecastCam> _CamList = new List<ForecastCam>();
        private List<ForecastAirport> _AirportList = new List<ForecastAirport>();
        private List<ForecastPWS> _PWSList = new List<ForecastPWS>();

        public ForecastGeoLookupResponse Response { get { return _Response; } set { _Response = value; } }

        public string Type { get { return _Type; } set { _Type = value; } }
        public string Name { get { return _Name; } set { _Name = value; } }
        public string Link { get { return _Link; } set { _Link = value; } }
        public string Country { get { return _Country; } set { _Country = value; } }
        public string State { get { return _State; } set { _State = value; } }
        public string City { get { return _City; } set { _City = value; } }

        public string TZShort { get { return _TZShort; } set { _TZShort = value; } }
        public string TZUnix { get { return _TZUnix; } set { _TZUnix = value; } }
        public double Latitude { get { return _Latitude; } set { _Latitude = value; } }
        public double Longitude { get { return _Longitude; } set { _Longitude = value; } }
        public string Zip { get { return _Zip; } set { _Zip = value; } }

        public string Magic { get { return _Magic; } set { _Magic = value; } }
        public string WMO { get { return _WMO; } set { _WMO = value; } }

        // Url of this location.
        public string RequestUrl { get { return _RequestUrl; } set { _RequestUrl = value; } }
        public string WUIUrl { get { return _WUIUrl; } set { _WUIUrl = value; } }

        public ForecastRadar Radar { get { return _Radar; } set { _Radar = value; } }

        public List<ForecastCam> CamList { get { return _CamList; } set { _CamList = value; } }
        /// <summary>
        /// The Has, First and Last helpers treat a null list, which the setters permit, as empty
        /// and return false or null.
        /// </summary>
        public bool HasCams { get { var a = CamList; return a != null && a.Count != 0; } }
        public ForecastCam FirstCam { get { var lis = CamList; if (lis == null || lis.Count == 0) return null; return lis[0]; } }
        public ForecastCam LastCam { get { var lis = CamList; if (lis == null || lis.Count == 0) return null; return lis[lis.Count - 1]; } }

        public List<ForecastAirport> AirportList { get { return _AirportList; } set { _AirportList = value; } }
        public bool HasAirports { get { var a = AirportList; return a != null && a.Count != 0; } }
        public ForecastAirport FirstAirport { get { var lis = AirportList; if (lis == null || lis.Count == 0) return null; return lis[0]; } }
        public ForecastAirport LastAirport { get { var lis = AirportList; if (lis == null || lis.Count == 0) return null; return lis[lis.Count - 1]; } }

        public List<ForecastPWS> PWSList { get { return _PWSList; } set { _PWSList = value; } }
        public bool HasPWSs { get { var a = PWSList; return a != null && a.Count != 0; } }
        public ForecastPWS FirstPWS { get { var lis = PWSList; if (lis == null || lis.Count == 0) return null; return lis[0]; } }
        public ForecastPWS LastPWS { get { var lis = PWSList; if (lis == null || lis.Count == 0) return null; return lis[lis.Count - 1]; } }

        /// <summary>
        /// The response may be null; it is only stored so callers can navigate back to the
        /// containing reply.
        /// </summary>
        public ForecastLocation(ForecastGeoLookupResponse response) {
            _Response = response;
        }

        /// <summary>
        /// Null input is ignored. Attributes are handled before child elements, which decides which
        /// source wins when both give the same value.
        /// </summary>
        public void LoadXml(XmlNode xmlLocation) {
            if (xmlLocation == null) return;

            if (xmlLocation.Attributes != null && xmlLocation.Attributes.Count != 0) {
                foreach (XmlAttribute att in xmlLocation.Attributes) {
                    if (!LoadXmlAttributes(att.Name, att.Value)) {
                        var msg = "" + this.GetType().FullName + " unknown Attribute '" + att.Name + "'";
                        System.Diagnostics.Trace.WriteLine(msg);
                    }
                }
            }

            foreach (var node in xmlLocation.ChildNodes) {
                var element = node as XmlNode;
                if (!LoadXmlElements(element.Name, element)) {
                    var msg = "" + this.GetType().FullName + " unknown Element '" + element.Name + "'";
                    System.Diagnostics.Trace.WriteLine(msg);
                }
            }
        }

        /// <summary>
        /// Returns true only for type, name and link. Any other attribute, including namespace
        /// declarations, makes LoadXml trace it as unknown. Exceptions are caught and traced so one
        /// attribute cannot abort the load.
        /// </summary>
        protected virtual bool LoadXmlAttributes(string name, string val) {
            try {
                switch (name.ToLower()) {
                    case "type": _Type = val; return true;
                    case "name": _Name = val; return true;
                    case "link": _Link = val; return true;
                }
            } catch (System.Exception ex) {
                System.Diagnostics.Trace.WriteLine(ex);
            }
            return false;
        }

        /// <summary>
        /// A single recursive dispatcher handles the location body and the children of its list
        /// elements. A sub-element is matched by its own name rather than by its container, except
        /// 'station', which needs its parent's name.
        /// </summary>
        bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "termsofservice":
                return true;

                case "type": Type = element.InnerText; return true;
                case "name": Name = element.InnerText; return true;
                case "link": Link = element.InnerText; return true;
                case "country": Country = element.InnerText; return true;
                case "state": State = element.InnerText; return true;
                case "city": City = element.InnerText; return true;
                case "tzshort": case "tz_short": TZShort = element.InnerText; return true;
                case "tzunix": case "tz_unix": TZUnix = element.InnerText; return true;
                // Coordinates use the invariant culture, so "-122.68" becomes -122.68 regardless
                // of locale. Failed parsing keeps 0 or the earlier value.
                case "lat": case "latitude": {
                        double v = 0.0d;
                        if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) { Latitude = v; }
                        return true;

                    }
                case "lon": case "lng": case "longitude": {
                        double v = 0.0d;
                        if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) { Longitude = v; }
                        return true;
                    }
                case "zip": Zip = element.InnerText; return true;
                case "magic": Magic = element.InnerText; return true;
                case "wmo": WMO = element.InnerText; return true;
                case "requesturl": RequestUrl = element.InnerText; return true;
                case "wuiurl": WUIUrl = element.InnerText; return true;
                case "radar": {
                        // A new radar object is parsed and assigned, so a second radar element
                        // replaces the first.
                        var radar = new ForecastRadar();
                        radar.LoadXml(element);
                        Radar = radar;
                        return true;
                    }

                case "webcams":
                case "webcamlist":
                case "cams":
                case "camlist": {
                        // Each list element starts a new cam list, so cams from an earlier list
                        // element are dropped. Its 'cam' or 'webcam' children are then appended by
                        // the case below.
                        _CamList = new System.Collections.Generic.List<ForecastCam>();
                        foreach (var node in element.ChildNodes) {
                            var xmlNode = node as System.Xml.XmlNode;
                            if (!LoadXmlElements(xmlNode.Name, xmlNode)) {
                                var msg = "" + this.GetType().FullName + " unknown SubElement '" + xmlNode.Name + "'";
                                System.Diagnostics.Trace.WriteLine(msg);
                            }
                        }
                        return true;
                    }

                case "webcam":
                case "cam": {
                        // Cams found directly under the location, without a list element, are
                        // appended to whatever list is current.
                        var cam = new ForecastCam(this);
                        cam.LoadXml(element);
                        _CamList.Add(cam);
                        return true;
                    }

                case "nearby_weather_stations":
                case "nearbyweatherstations": {
                        // Both station lists are reset here, and the 'airport' and 'pws' children
                        // visited below each reset their own list again.
                        _AirportList = new System.Collections.Generic.List<ForecastAirport>();
                        _PWSList = new System.Collections.Generic.List<ForecastPWS>();
                        foreach (var node in element.ChildNodes) {
                            var xmlNode = node as System.Xml.XmlNode;
                            if (!LoadXmlElements(xmlNode.Name, xmlNode)) {
                                var msg = "" + this.GetType().FullName + " unknown SubElement '" + xmlNode.Name + "'";
                                System.Diagnostics.Trace.WriteLine(msg);
                            }
                        }
                        return true;
                    }

                case "airport": {
                        // Each 'airport' element starts a fresh airport list, so if two such
                        // elements appear, only the stations of the last one remain.
                        _AirportList = new System.Collections.Generic.List<ForecastAirport>();
                        foreach (var node in element.ChildNodes) {
                            var xmlNode = node as System.Xml.XmlNode;
                            if (!LoadXmlElements(xmlNode.Name, xmlNode)) {
                                var msg = "" + this.GetType().FullName + " unknown SubElement '" + xmlNode.Name + "'";
                                System.Diagnostics.Trace.WriteLine(msg);
                            }
                        }
                        return true;
                    }

                case "pws": {
                        // The same reset rule as for airport elements applies here to personal
                        // stations.
                        _PWSList = new System.Collections.Generic.List<ForecastPWS>();
                        foreach (var node in element.ChildNodes) {
                            var xmlNode = node as System.Xml.XmlNode;
                            if (!LoadXmlElements(xmlNode.Name, xmlNode)) {
                                var msg = "" + this.GetType().FullName + " unknown SubElement '" + xmlNode.Name + "'";
                                System.Diagnostics.Trace.WriteLine(msg);
                            }
                        }
                        return true;
                    }

                case "station":
                    // A station with no parent is accepted but ignored.
                    if (element.ParentNode == null) return true;
                    // The parent's name, compared ignoring case, decides the station type: under
                    // 'airport' the station becomes a ForecastAirport and under 'pws' a
                    // ForecastPWS. Under any other parent it returns false and is traced as
                    // unknown.
                    switch (element.ParentNode.Name.ToLower()) {
                        case "airport": {
                                var air = new ForecastAirport(this);
                                air.LoadXml(element);
                                _AirportList.Add(air);
                                return true;
                            }
                        case "pws": {
                                var pws = new ForecastPWS(this);
                                pws.LoadXml(element);
                                _PWSList.Add(pws);
                                return true;
                            }
                    }
                    return false;

                // Comment nodes anywhere in the location tree are accepted silently.
                case "#comment": return true;
            }
            return false;
        }
    }
}
