/*
 * Queries an IP-lookup web service and parses its XML reply. That reply wraps one host record in
 * namespace-prefixed geography markup. HostIPRequest builds the URL from an IP, caches one reply
 * per distinct URL and downloads through CallResponse. HostIPResponse checks the root, reads
 * header values from attributes or elements, and walks the wrapper elements to reach the host
 * record. HostIP then collects the address, place names and a coordinate pair, recursing through
 * the nested point wrappers and converting the pair into a Location.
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
    /// Holds the address to look up and remembers the last reply and the URL that produced it.
    /// </summary>
    public class HostIPRequest
    {
        const string URL = "http://api.hostip.info/get_xml.php?";

        public string IP
        {
            get { return this._IP; }
            set { this._IP = value; }
        }

        /// <summary>
        /// Null or empty IP gives a null URL; otherwise "ip=" and the encoded address follow the
        /// base URL.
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
                    return HostIPRequest.URL + sb.ToString();

                return null;
            }
        }

        private string _IP = null;

        string _LastResponseCallURL = null;
        HostIPResponse _Response = null;

        public HostIPRequest()
        {
        }

        public HostIPRequest(string ip)
        {
            this._IP = ip;
        }

        /// <summary>
        /// A request is made only when the URL differs from the last one. With no IP the null URL
        /// matches the initial null and no call is made. A failed call caches null until the IP
        /// changes.
        /// </summary>
        public HostIPResponse Response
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

        public static HostIPResponse CallResponse(string url)
        {
            return HostIPRequest.CallResponse(
                url,
                5);
        }

        /// <summary>
        /// The seconds are converted to milliseconds for HttpWebRequest. Any exception is traced
        /// and becomes a null result. The bool from LoadXml is not checked.
        /// </summary>
        public static HostIPResponse CallResponse(string url, int timeout)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout * 1000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                System.IO.StreamReader sr = new System.IO.StreamReader(
                    response.GetResponseStream(), Encoding.UTF8);
                string res = sr.ReadToEnd();
                sr.Close();

                HostIPResponse ret = new HostIPResponse();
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
    /// Header values from the result set plus the single host record it contains.
    /// </summary>
    public class HostIPResponse
    {
        public string Version { get { return this._Version; } }
        public string Description { get { return this._Description; } }
        public string Name { get { return this._Name; } }
        public string BoundedBy { get { return this._BoundedBy; } }

        public HostIP HostIP { get { return this._HostIP; } }

        private string _Version = null;
        private string _Description = null;
        private string _Name = null;
        private string _BoundedBy = null;
        private HostIP _HostIP = null;

        public HostIPResponse()
        {
        }

        public bool LoadXml(string xmltext)
        {
            XmlPosDocument xmldoc = new XmlPosDocument();
            xmldoc.XmlResolver = null;
            try { xmldoc.LoadXml(xmltext); }
            catch (Exception e) { Trace.WriteLine(e.ToString()); return false; }

            return LoadXml(xmldoc.DocumentElement);
        }



        /// <summary>
        /// The root name must equal HostipLookupResultSet, ignoring case. Header values may come
        /// from attributes or from child elements, with the children read last and so taking
        /// precedence.
        /// </summary>
        public bool LoadXml(XmlNode xmlInfoResponse)
        {
            if (xmlInfoResponse == null)
                return false;

            if (string.Compare(xmlInfoResponse.Name, "HostipLookupResultSet", true) != 0)
            {
                Trace.WriteLine("wrong root element '" + xmlInfoResponse.Name + "' != 'HostipLookupResultSet'");
                return false;
            }

            if (xmlInfoResponse.Attributes != null && xmlInfoResponse.Attributes.Count != 0)
            {
                foreach (XmlAttribute e in xmlInfoResponse.Attributes)
                {
                    switch (e.Name.ToLower())
                    {
                        // Matching uses the full qualified name lowercased, so both "gml:name" and
                        // a bare "name" reach the same field.
                        case "version": case "gml:version": _Version = e.Value; break;
                        case "description": case "gml:description": _Description = e.Value; break;
                        case "name": case "gml:name": _Name = e.Value; break;
                        case "boundedby": case "gml:boundedby": _BoundedBy = e.Value; break;
                        // Namespace and schema attributes are listed only so they are skipped on
                        // purpose; other unknown attributes are skipped as well.
                        case "xmlns:gml":
                        case "xmlns:xsi":
                        case "xsi:nonamespaceschemalocation":
                            break;
                    }
                }

            }

            foreach (XmlNode e in xmlInfoResponse.ChildNodes)
            {
                LoadXmlElements(e.Name, e);

            }
            return true;
        }

        /// <summary>
        /// Recursive dispatcher over the element tree below the root. Unknown elements are ignored
        /// without a trace.
        /// </summary>
        private void LoadXmlElements(string name, XmlNode element)
        {
            switch (name.ToLower())
            {
                case "version": case "gml:version": _Version = element.InnerText; break;
                case "description": case "gml:description": _Description = element.InnerText; break;
                case "name": case "gml:name": _Name = element.InnerText; break;
                case "boundedby": case "gml:boundedby":
                    // First stores the whole text of the box. A nested null element, handled by
                    // the recursion below, then overwrites it with its own text, so
                    // <gml:null>X</gml:null> inside the box leaves "X".
                    _BoundedBy = element.InnerText;
                    foreach (XmlNode e in element.ChildNodes)
                        LoadXmlElements(e.Name, e);
                    break;
                case "null": case "gml:null": _BoundedBy = element.InnerText; break;
                // A pure wrapper: only its children are examined. A name element directly inside
                // it therefore sets the response's Name, whereas one inside Hostip goes to the
                // HostIP object.
                case "featuremember": case "gml:featuremember":
                    foreach (XmlNode e in element.ChildNodes)
                        LoadXmlElements(e.Name, e);
                    break;
                case "hostip": case "gml:hostip":
                    // If several Hostip elements are present, the last one parsed is kept.
                    HostIP hostIP = new HostIP(this);
                    hostIP.LoadXml(element);
                    _HostIP = hostIP;
                    break;
                case "#comment": break;
            }
        }
    }


    /// <summary>
    /// One host record: address, name, country, and a Location built from a coordinate string.
    /// </summary>
    public class HostIP
    {
        private HostIPResponse _Response = null;
        private string _IP = null;
        private string _Name = null;
        private string _CountryName = null;
        private string _CountryAbbrev = null;
        private ALBELOR.Net.GoogleAPI.Location _Location = null;

        public HostIPResponse Response { get { return this._Response; } set { this._Response = value; } }

        public string IP { get { return this._IP; } set { this._IP = value; } }
        
        public string Name { get { return this._Name; } set { this._Name = value; } }
        public string CountryName { get { return this._CountryName; } set { this._CountryName = value; } }
        public string CountryAbbrev { get { return this._CountryAbbrev; } set { this._CountryAbbrev = value; } }

        public ALBELOR.Net.GoogleAPI.Location Location { get { return this._Location; } set { this._Location = value; } }

        public HostIP(HostIPResponse response)
        {
            this._Response = response;
        }

        /// <summary>
        /// A null node leaves all fields unchanged. Direct children that are unknown, or whose
        /// coordinates fail to parse, are traced.
        /// </summary>
        public void LoadXml(XmlNode xmlHostIP)
        {
            if (xmlHostIP == null)
                return;


            foreach (XmlNode e in xmlHostIP.ChildNodes)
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
                case "ip": case "gml:ip": _IP = element.InnerText; return true;
                case "name": case "gml:name": _Name = element.InnerText; return true;
                case "countryname": case "gml:countryname": _CountryName = element.InnerText; return true;
                case "countryabbrev": case "gml:countryabbrev": _CountryAbbrev = element.InnerText; return true;

                // These wrappers only nest the coordinate element, so their children are
                // dispatched here again. Failures inside them are not traced, because the
                // recursive results are discarded.
                case "location": case "iplocation": case "gml:iplocation":
                case "pointproperty": case "gml:pointproperty":
                case "point": case "gml:point":
                    foreach (XmlNode e in element.ChildNodes)
                        LoadXmlElements(e.Name, e);
                    return true;
                case "coordinates":
                case "coordinate":
                case "gml:coordinates":
                case "gml:coordinate":
                    // Non-empty text without a comma is rejected. Empty text skips that check but
                    // splits into zero parts, so it is rejected below as well.
                    string xy = element.InnerText;
                    if (!string.IsNullOrEmpty(xy))
                        if (!xy.Contains(","))
                            return false;

                    // Empty pieces are dropped, so "12.5,,41.9" still yields two parts, while
                    // "1,2,3" yields three and is rejected.
                    string[] xysplit = xy.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (xysplit.Length != 2)
                        return false;

                    double x = 0;
                    double y = 0;
                    // Both parts must parse as invariant-culture numbers, with surrounding spaces
                    // allowed, or the location keeps its previous value.
                    if (double.TryParse(xysplit[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x) &&
                        double.TryParse(xysplit[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out y))
                    {
                        // The pair is read as x first, then y, but y is passed first. So
                        // "12.5,41.9" gives x = 12.5 and y = 41.9 and builds Location(41.9, 12.5).
                        ALBELOR.Net.GoogleAPI.Location loc = new ALBELOR.Net.GoogleAPI.Location(y, x);
                        _Location = loc;
                        return true;
                    }
                    return false;

                case "#comment": return true;

                default: return false;
            }
        }
    }
}
