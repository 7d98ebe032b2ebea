/*
 * Parses a weather-station XML element into an object by walking its child elements and sending
 * each one, by lower-cased name, to a virtual handler. The base station handles id, city, state
 * and country. The personal-station and airport subclasses override the handler, try their own
 * names first and then fall back to the base, so one LoadXml loop serves all three types. Unknown
 * elements are only traced, never thrown, and a value that fails to parse leaves the property as
 * it was. The owning location is passed in at construction and kept as a back reference.
 */
using System;
using System.Xml;
using System.Globalization;

namespace ALBELOR.Net.ForecastAPI {
    public class ForecastWeatherStation {
        private ForecastLocation _Location = null;
        private string _City = null;
        private string _State = null;
        private string _Country = null;
        private string _Id = null;

        public ForecastLocation Location { get { return _Location; } set { _Location = value; } }
        public string City { get { return _City; } set { _City = value; } }
        public string State { get { return _State; } set { _State = value; } }
        public string Country { get { return _Country; } set { _Country = value; } }
        public string Id { get { return _Id; } set { _Id = value; } }

        public ForecastWeatherStation(ForecastLocation location) {
            _Location = location;
        }

        /// <summary>
        /// Null input leaves every property unchanged. Each child node goes through LoadXmlElements
        /// in document order, so a repeated element overwrites the earlier one. A false result
        /// writes the runtime type's full name and the element name to the trace, so subclass names
        /// show in the log.
        /// </summary>
        public void LoadXml(System.Xml.XmlNode xmlWeatherStation) {
            if (xmlWeatherStation == null) return;


            foreach (var node in xmlWeatherStation.ChildNodes) {
                var element = node as System.Xml.XmlNode;
                if (!LoadXmlElements(element.Name, element)) {
                    var msg = "" + this.GetType().FullName + " unknown Element '" + element.Name + "'";
                    System.Diagnostics.Trace.WriteLine(msg);
                }
            }
        }

        /// <summary>
        /// Returns true when the name is consumed. Matching ignores case, so 'City' and 'CITY' both
        /// set City. Comment nodes report the name '#comment' and are accepted without effect.
        /// </summary>
        protected virtual bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "id": Id = element.InnerText; return true;

                case "city": City = element.InnerText; return true;
                case "state": State = element.InnerText; return true;
                case "country": Country = element.InnerText; return true;
                case "#comment": return true;
            }
            return false;
        }
    }

    // Personal weather stations.
    public class ForecastPWS : ForecastWeatherStation {
        private string _Neighborhood = null;
        private uint _DistanceInKm = 0;
        private uint _DistanceInMiles = 0;

        public string Neighborhood { get { return _Neighborhood; } set { _Neighborhood = value; } }
        public uint DistanceInKm { get { return _DistanceInKm; } set { _DistanceInKm = value; } }
        public uint DistanceInMiles { get { return _DistanceInMiles; } set { _DistanceInMiles = value; } }

        public ForecastPWS(ForecastLocation location) : base(location) { }

        /// <summary>
        /// Checked before the base names, so a subclass adds its own elements without touching the
        /// base switch; anything not matched here still reaches id, city, state and country.
        /// </summary>
        protected override bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "neighborhood": Neighborhood = element.InnerText; return true;

                case "distance_km":
                case "distancekm": {
                        uint v = 0;
                        // NumberStyles.Any with the invariant culture accepts "12" or "12.0" but
                        // rejects "-3" or "2.5" for a uint. On failure the distance keeps its
                        // prior value, yet the element still counts as handled.
                        if (uint.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) DistanceInKm = v;
                        return true;
                    }
                case "distance_mi":
                case "distancemi": {
                        uint v = 0;
                        if (uint.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) DistanceInMiles = v;
                        return true;
                    }
            }
            return base.LoadXmlElements(name, element);
        }
    }

    /// <summary>
    /// ICAO is stored in the base Id, so an 'icao' element and an 'id' element fill the same value
    /// and whichever comes later in the document wins.
    /// </summary>
    public class ForecastAirport : ForecastWeatherStation {

        // ICAO station ID. Web API returns id, we map it to ICAO property only.
        public string ICAO { get { return Id; } set { Id = value; } }

        // airport latitude and longitude
        private double _Latitude = 0;
        private double _Longitude = 0;

        public double Latitude { get { return _Latitude; } set { _Latitude = value; } }
        public double Longitude { get { return _Longitude; } set { _Longitude = value; } }

        public ForecastAirport(ForecastLocation location) : base(location) { }

        protected override bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "icao": ICAO = element.InnerText; return true;

                case "lat": case "latitude": {
                        double v = 0;
                        // The invariant culture fixes the decimal separator as '.', so "45.59"
                        // gives 45.59 under any machine locale. Unparsable text leaves the
                        // coordinate at 0 or its earlier value.
                        if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) Latitude = v;
                        return true;
                    }

                case "lng": case "lon": case "longitude":
                    {
                        double v = 0.0d;
                        if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out v)) Longitude = v;
                        return true;
                    }
            }
            return base.LoadXmlElements(name, element);
        }
    }
}
