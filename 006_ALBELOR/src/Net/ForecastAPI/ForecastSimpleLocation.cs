/*
 * Holds one entry of an autocomplete-style location result and fills it from XML. LoadXml reads
 * the 'type' attribute first and then every child element, so a 'type' element overrides the
 * attribute. Element names are matched without regard to case, and several have alternate
 * spellings. Latitude and longitude are parsed with the invariant culture, while elevation and zip
 * are kept as raw text. Unknown attributes and elements are traced and skipped.
 */
namespace ALBELOR.Net.ForecastAPI {
    // This class is used in open autocomplete api result.
    public class ForecastSimpleLocation {
        /// <summary>
        /// Back reference set by the constructor; it may be null.
        /// </summary>
        ForecastObservationResponse _Response = null;
        string _Type = null;         // country, state, city
        string _Full = null;         // al, al/anniston, al/birmingham, al/montgomery
        string _Country = null;      // United States, etc.
        string _CountryISO3166 = null;   // US, etc.
        string _State = null;        // Alabama, Alaska, Arizona, Arkansas, California
        string _City = null;         // Anchorage, Bethel, etc.
        double _Latitude = 0;
        double _Longitude = 0;
        /// <summary>
        /// Kept as text, so no unit or number format is imposed on it.
        /// </summary>
        string _Elevation = null;
        string _Zip = null;

        public ForecastObservationResponse Response { get { return _Response; } set { _Response = value; } }


        public string Type { get { return _Type; } set { _Type = value; } }
        public string Full { get { return _Full; } set { _Full = value; } }
        public string Country { get { return _Country; } set { _Country = value; } }
        public string CountryISO3166 { get { return _CountryISO3166; } set { _CountryISO3166 = value; } }
        public string State { get { return _State; } set { _State = value; } }
        public string City { get { return _City; } set { _City = value; } }

        public double Latitude { get { return _Latitude; } set { _Latitude = value; } }
        public double Longitude { get { return _Longitude; } set { _Longitude = value; } }
        public string Elevation { get { return _Elevation; } set { _Elevation = value; } }
        public string Zip { get { return _Zip; } set { _Zip = value; } }

        public ForecastSimpleLocation(ForecastObservationResponse response) {
            _Response = response;
        }

        /// <summary>
        /// Null input leaves all fields unchanged. Attributes are read before elements, which
        /// decides which source wins for Type.
        /// </summary>
        public void LoadXml(System.Xml.XmlNode xmlLocation) {
            if (xmlLocation == null) return;

            if (xmlLocation.Attributes != null && xmlLocation.Attributes.Count != 0) {
                foreach (System.Xml.XmlAttribute att in xmlLocation.Attributes) {
                    if (!LoadXmlAttributes(att.Name, att.Value)) {
                        var msg = "" + this.GetType().FullName + " unknown Attribute '" + att.Name + "'";
                        System.Diagnostics.Trace.WriteLine(msg);
                    }
                }
            }

            foreach (var node in xmlLocation.ChildNodes) {
                var element = node as System.Xml.XmlNode;
                if (!LoadXmlElements(element.Name, element)) {
                    var msg = "" + this.GetType().FullName + " unknown Element '" + element.Name + "'";
                    System.Diagnostics.Trace.WriteLine(msg);
                }
            }
        }

        /// <summary>
        /// Only 'type' is recognised; any other attribute returns false and is traced by LoadXml.
        /// </summary>
        protected virtual bool LoadXmlAttributes(string name, string val) {
            try {
                switch (name.ToLower()) {
                    case "type": _Type = val; return true;
                }
            } catch (System.Exception ex) {
                System.Diagnostics.Trace.WriteLine(ex);
            }
            return false;
        }

        bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "termsofservice":
                return true;

                case "type": _Type = element.InnerText; return true;
                case "full": Full = element.InnerText; return true;
                case "country": Country = element.InnerText; return true;
                // The underscored and run-together names feed the same property.
                case "country_iso3166": case "countryiso3166": CountryISO3166 = element.InnerText; return true;
                // Three spellings map to State; if more than one appears, the last in document
                // order wins.
                case "state": case "state_name": case "statename": State = element.InnerText; return true;
                case "city": City = element.InnerText; return true;
                case "lat": case "latitude": {
                        double v = 0.0d;
                        // Example: "33.52" parses to 33.52 with '.' as the separator under any
                        // machine locale. Text that fails to parse leaves 0 or the earlier value.
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out v)) { Latitude = v; }
                        return true;
                    }
                case "lon": case "lng": case "longitude": {
                        double v = 0.0d;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out v)) { Longitude = v; }
                        return true;
                    }
                // 'ele' and 'elevation' are both stored as raw text, with no parsing.
                case "ele": case "elevation": Elevation = element.InnerText; return true;
                case "zip": Zip = element.InnerText; return true;
                case "#comment": return true;
            }
            return false;
        }
    }
}
