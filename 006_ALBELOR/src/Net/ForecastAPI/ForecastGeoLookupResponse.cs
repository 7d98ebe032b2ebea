/*
 * Parses a geo-lookup reply into a list of ForecastLocation objects. The string overload loads the
 * text into a document and passes its root to the node overload. That overload accepts only a
 * 'locations' or 'location' root and then recurses through LoadXmlElements. A 'locations' element
 * starts a new list and visits its children; each 'location' element becomes a ForecastLocation
 * that parses itself and is appended.
 */
namespace ALBELOR.Net.ForecastAPI {
    public class ForecastGeoLookupResponse {
        private System.Collections.Generic.List<ForecastLocation> _LocationList = new System.Collections.Generic.List<ForecastLocation>();

        public System.Collections.Generic.List<ForecastLocation> LocationList { get { return _LocationList; } set { _LocationList = value; } }

        /// <summary>
        /// HasLocations, FirstLocation and LastLocation treat a null list like an empty one and
        /// return false or null instead of throwing.
        /// </summary>
        public bool HasLocations { get { var a = LocationList; return a != null && a.Count != 0; } }
        public ForecastLocation FirstLocation { get { var lis = LocationList; if (lis == null || lis.Count == 0) return null; return lis[0]; } }
        public ForecastLocation LastLocation { get { var lis = LocationList; if (lis == null || lis.Count == 0) return null; return lis[lis.Count - 1]; } }

        public ForecastGeoLookupResponse() { }

        public bool LoadXml(string xmltext) {
            var doc = new ALBELOR.Sys.XmlPosDocument();
            // The resolver is cleared so that loading the text does not fetch any external
            // resource it references.
            doc.XmlResolver = null;

            try {
                doc.LoadXml(xmltext);
            } catch (System.Exception ex) {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return false;
            }

            return LoadXml(doc.DocumentElement);
        }

        public bool LoadXml(System.Xml.XmlNode xmlResponse) {
            if (xmlResponse == null) return false;

            // The root name is compared ignoring case. Past this check the method returns true
            // whether or not any location was read.
            if (string.Compare(xmlResponse.Name, "locations", true) != 0 && string.Compare(xmlResponse.Name, "location", true) != 0) { System.Diagnostics.Trace.WriteLine("wrong root element '" + xmlResponse.Name + "' != 'locations' && 'location'"); return false; }

            if (!LoadXmlElements(xmlResponse.Name, xmlResponse)) {
                var msg = "" + this.GetType().FullName + " unknown Element '" + xmlResponse.Name + "'";
                System.Diagnostics.Trace.WriteLine(msg);
            }

            return true;
        }

        bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "termsofservice":
                return true;

                case "locations":
                    // A new list replaces any locations from an earlier load, so each 'locations'
                    // root yields only its own entries.
                    _LocationList = new System.Collections.Generic.List<ForecastLocation>();
                    foreach (var node in element.ChildNodes) {
                        var xmlNode = node as System.Xml.XmlNode;
                        if (!LoadXmlElements(xmlNode.Name, xmlNode)) {
                            var msg = "" + this.GetType().FullName + " unknown SubElement '" + xmlNode.Name + "'";
                            System.Diagnostics.Trace.WriteLine(msg);
                        }
                    }
                return true;

                case "location":
                    // A bare 'location' root reaches here directly and is appended to the current
                    // list without clearing it, so repeated single-location loads accumulate.
                    var lo = new ForecastLocation(this);
                    lo.LoadXml(element);
                    _LocationList.Add(lo);
                return true;

                case "#comment": return true;
            }
            return false;
        }
    }
}
