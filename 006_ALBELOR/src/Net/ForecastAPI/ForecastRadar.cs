/*
 * Holds a radar image link and a page link for a location and fills them from the 'imageurl' and
 * 'url' child elements of a radar node, matched without regard to case. Other elements are traced
 * and skipped; a null node leaves both values null.
 */
namespace ALBELOR.Net.ForecastAPI {
    public class ForecastRadar {
        private string _ImageUrl = null;
        private string _Url = null;

        public string ImageUrl { get { return _ImageUrl; } set { _ImageUrl = value; } }
        public string Url { get { return _Url; } set { _Url = value; } }

        public ForecastRadar() { }

        public void LoadXml(System.Xml.XmlNode xmlRadar) {
            if (xmlRadar == null) return;

            foreach (var node in xmlRadar.ChildNodes) {
                var element = node as System.Xml.XmlNode;
                if (!LoadXmlElements(element.Name, element)) {
                    var msg = "" + this.GetType().FullName + " unknown Element '" + element.Name + "'";
                    System.Diagnostics.Trace.WriteLine(msg);
                }
            }
        }

        /// <summary>
        /// Comment nodes are accepted without a trace message; a repeated element overwrites the
        /// earlier value.
        /// </summary>
        protected virtual bool LoadXmlElements(string name, System.Xml.XmlNode element) {
            switch (name.ToLower()) {
                case "imageurl": ImageUrl = element.InnerText; return true;
                case "url": Url = element.InnerText; return true;
                case "#comment": return true;
            }
            return false;
        }
    }
}
