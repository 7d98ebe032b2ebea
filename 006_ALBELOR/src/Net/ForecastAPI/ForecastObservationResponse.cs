/*
 * Turns one current-observation XML reply into a flat object of weather readings and icon links.
 * LoadXml(string) parses the text and passes the root element to LoadXml(XmlNode), which insists
 * that the root is current_observation and then hands it to LoadXmlElements. That method switches
 * on each lowercased element name, recursing into the root and into icons. It writes strings,
 * invariant-culture numbers, dates and nested location or icon objects into the backing fields.
 * Unknown names are only traced and never stop the load, so a partly understood reply still loads.
 * The Icon property lazily builds a style-to-icon dictionary from the icon name, icons and
 * icon_set elements can reset or override it, and the static IconStyle picks the entry for every
 * instance.
 */
using System;

namespace ALBELOR.Net.ForecastAPI
{
    ///<summary>
    /// POJO for the date given by a Observation Request
    /// http://api.wunderground.com/auto/wui/geo/WXCurrentObXML/index.xml?ID=GMNYCLEV2
    ///</summary>
    public class ForecastObservationResponse
    {
        /// <summary>
        /// Gets or sets the display location.
        /// </summary>
        /// <value>The display location.</value>
        public ForecastSimpleLocation DisplayLocation
        {
            get { return _DisplayLocation; }
            set { _DisplayLocation = value; }
        }

        /// <summary>
        /// Gets or sets the observation location.
        /// </summary>
        /// <value>The observation location.</value>
        public ForecastSimpleLocation ObservationLocation
        {
            get { return _ObservationLocation; }
            set { _ObservationLocation = value; }
        }

        /// <summary>
        /// Gets or sets the station ID.
        /// </summary>
        /// <value>The station ID.</value>
        public string StationID
        {
            get { return _StationID; }
            set { _StationID = value; }
        }

        /// <summary>
        /// Gets or sets the type of the station.
        /// </summary>
        /// <value>The type of the station.</value>
        public string StationType
        {
            get { return _StationType; }
            set { _StationType = value; }
        }

        /// <summary>
        /// Gets or sets the observation time.
        /// </summary>
        /// <value>The observation time.</value>
        public DateTime ObservationTime
        {
            get { return _ObservationTime; }
            set { _ObservationTime = value; }
        }

        /// <summary>
        /// Gets or sets the local time.
        /// </summary>
        /// <value>The local time.</value>
        public DateTime LocalTime
        {
            get { return _LocalTime; }
            set { _LocalTime = value; }
        }

        /// <summary>
        /// Gets or sets the weather.
        /// </summary>
        /// <value>The weather.</value>
        public string Weather
        {
            get { return _Weather; }
            set { _Weather = value; }
        }

        /// <summary>
        /// Gets or sets the temperature string.
        /// </summary>
        /// <value>The temperature string.</value>
        public string TemperatureString
        {
            get { return _TemperatureString; }
            set { _TemperatureString = value; }
        }

        /// <summary>
        /// Gets or sets the temperature F.
        /// </summary>
        /// <value>The temperature F.</value>
        public double TemperatureF
        {
            get { return _TemperatureF; }
            set { _TemperatureF = value; }
        }

        /// <summary>
        /// Gets or sets the temperature C.
        /// </summary>
        /// <value>The temperature C.</value>
        public double TemperatureC
        {
            get { return _TemperatureC; }
            set { _TemperatureC = value; }
        }

        /// <summary>
        /// Gets or sets the relative humidity.
        /// </summary>
        /// <value>The relative humidity.</value>
        public double RelativeHumidity
        {
            get { return _RelativeHumidity; }
            set { _RelativeHumidity = value; }
        }

        /// <summary>
        /// Gets or sets the wind string.
        /// </summary>
        /// <value>The wind string.</value>
        public string WindString
        {
            get { return _WindString; }
            set { _WindString = value; }
        }

        /// <summary>
        /// Gets or sets the wind direction.
        /// </summary>
        /// <value>The wind direction.</value>
        public string WindDirection
        {
            get { return _WindDirection; }
            set { _WindDirection = value; }
        }

        /// <summary>
        /// Gets or sets the wind degrees.
        /// </summary>
        /// <value>The wind degrees.</value>
        public double WindDegrees
        {
            get { return _WindDegrees; }
            set { _WindDegrees = value; }
        }

        /// <summary>
        /// Gets or sets the wind MPH.
        /// </summary>
        /// <value>The wind MPH.</value>
        public double WindMPH
        {
            get { return _WindMPH; }
            set { _WindMPH = value; }
        }

        /// <summary>
        /// Gets or sets the wind gust MPH.
        /// </summary>
        /// <value>The wind gust MPH.</value>
        public double WindGustMPH
        {
            get { return _WindGustMPH; }
            set { _WindGustMPH = value; }
        }

        /// <summary>
        /// Gets or sets the pressure string.
        /// </summary>
        /// <value>The pressure string.</value>
        public string PressureString
        {
            get { return _PressureString; }
            set { _PressureString = value; }
        }

        /// <summary>
        /// Gets or sets the pressure MB.
        /// </summary>
        /// <value>The pressure MB.</value>
        public double PressureMB
        {
            get { return _PressureMB; }
            set { _PressureMB = value; }
        }

        /// <summary>
        /// Gets or sets the pressure in.
        /// </summary>
        /// <value>The pressure in.</value>
        public double PressureIN
        {
            get { return _PressureIN; }
            set { _PressureIN = value; }
        }

        /// <summary>
        /// Gets or sets the dew point string.
        /// </summary>
        /// <value>The dew point string.</value>
        public string DewpointString
        {
            get { return _DewpointString; }
            set { _DewpointString = value; }
        }

        /// <summary>
        /// Gets or sets the dew point F.
        /// </summary>
        /// <value>The dew point F.</value>
        public double DewpointF
        {
            get { return _DewpointF; }
            set { _DewpointF = value; }
        }

        /// <summary>
        /// Gets or sets the dew point C.
        /// </summary>
        /// <value>The dew point C.</value>
        public double DewpointC
        {
            get { return _DewpointC; }
            set { _DewpointC = value; }
        }

        /// <summary>
        /// Gets or sets the heat index string.
        /// </summary>
        /// <value>The heat index string.</value>
        public string HeatIndexString
        {
            get { return _HeatIndexString; }
            set { _HeatIndexString = value; }
        }

        /// <summary>
        /// Gets or sets the heat index F.
        /// </summary>
        /// <value>The heat index F.</value>
        public double HeatIndexF
        {
            get { return _HeatIndexF; }
            set { _HeatIndexF = value; }
        }

        /// <summary>
        /// Gets or sets the heat index C.
        /// </summary>
        /// <value>The heat index C.</value>
        public double HeatIndexC
        {
            get { return _HeatIndexC; }
            set { _HeatIndexC = value; }
        }

        /// <summary>
        /// Gets or sets the windchill string.
        /// </summary>
        /// <value>The windchill string.</value>
        public string WindchillString
        {
            get { return _WindchillString; }
            set { _WindchillString = value; }
        }

        /// <summary>
        /// Gets or sets the windchill F.
        /// </summary>
        /// <value>The windchill F.</value>
        public double WindchillF
        {
            get { return _WindchillF; }
            set { _WindchillF = value; }
        }

        /// <summary>
        /// Gets or sets the windchill C.
        /// </summary>
        /// <value>The windchill C.</value>
        public double WindchillC
        {
            get { return _WindchillC; }
            set { _WindchillC = value; }
        }

        /// <summary>
        /// Gets or sets the visibility KM.
        /// </summary>
        /// <value>The visibility KM.</value>
        public double VisibilityKM
        {
            get { return _VisibilityKM; }
            set { _VisibilityKM = value; }
        }

        /// <summary>
        /// Gets or sets the visibility mi.
        /// </summary>
        /// <value>The visibility mi.</value>
        public double VisibilityMI
        {
            get { return _VisibilityMI; }
            set { _VisibilityMI = value; }
        }

        /// <summary>
        /// Gets or sets the name of the icon.
        /// </summary>
        /// <value>The name of the icon.</value>
        public string IconName
        {
            get { return _IconName; }
            set { _IconName = value; }
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public ForecastIcon Icon
        {
            get
            {
                // Without an icon name there is no icon, even if icon_set elements filled the
                // dictionary during loading.
                if (string.IsNullOrEmpty(this.IconName))
                    return null;

                // The dictionary is built once and cached. Assigning IconName later keeps the old
                // entries, because only the icons element rebuilds it.
                if (this._IconDictionary == null)
                    this._IconDictionary = CreateIconDictionary(this.IconName);

                // IconStyle is static, so changing it changes what Icon returns for every response
                // on its next read, with no rebuild.
                IconStyles iconstyle = IconStyle;

                // When the chosen style has no entry, Default is tried instead. This happens when
                // the dictionary came from an icons block read before the icon name and so holds
                // only the icon_set styles.
                if (!this._IconDictionary.ContainsKey(iconstyle))
                    iconstyle = IconStyles.Default;

                // If Default is missing too, the result is null rather than a KeyNotFoundException
                // from the indexer.
                if (!this._IconDictionary.ContainsKey(iconstyle))
                    return null;
                else
                    return this._IconDictionary[iconstyle];
            }
        }

        /// <summary>
        /// Creates the icon dictionary.
        /// </summary>
        /// <param name="iconname">The iconname.</param>
        /// <returns>System.Collections.Generic.Dictionary&lt;IconStyles, ForecastIcon&gt;.</returns>
        private System.Collections.Generic.Dictionary<IconStyles, ForecastIcon> CreateIconDictionary(string iconname)
        {
            // Builds one entry per style, ten in all, each a GIF link whose path differs only in
            // the single-letter folder before the lowercased name. For icon name PartlyCloudy the
            // Default entry ends in a/partlycloudy.gif and the Smiley entry in b/partlycloudy.gif.
            System.Collections.Generic.Dictionary<IconStyles, ForecastIcon> dicressult = new System.Collections.Generic.Dictionary<IconStyles, ForecastIcon>();

            // A null or empty name yields an empty dictionary that only icon_set elements can
            // fill.
            if (!string.IsNullOrEmpty(iconname))
            {
                //default http://icons-ecast.wxug.com/i/c/a/partlycloudy.gif
                dicressult.Add(IconStyles.Default, 
                    new ForecastIcon(IconStyles.Default, "http://icons-ecast.wxug.com/i/c/a/" + iconname.ToLower() + ".gif"));

                //smiley styles http://icons-ecast.wxug.com/i/c/b/partlycloudy.gif
                dicressult.Add(IconStyles.Smiley,
                    new ForecastIcon(IconStyles.Smiley, "http://icons-ecast.wxug.com/i/c/b/" + iconname.ToLower() + ".gif"));

                //generic http://icons-ecast.wxug.com/i/c/c/partlycloudy.gif
                dicressult.Add(IconStyles.Generic, 
                    new ForecastIcon(IconStyles.Generic, "http://icons-ecast.wxug.com/i/c/c/" + iconname.ToLower() + ".gif"));

                //old school http://icons-ecast.wxug.com/i/c/d/partlycloudy.gif
                dicressult.Add(IconStyles.OldSchool,
                    new ForecastIcon(IconStyles.OldSchool, "http://icons-ecast.wxug.com/i/c/d/" + iconname.ToLower() + ".gif"));

                //cartoon http://icons-ecast.wxug.com/i/c/e/partlycloudy.gif
                dicressult.Add(IconStyles.Cartoon,
                    new ForecastIcon(IconStyles.Cartoon, "http://icons-ecast.wxug.com/i/c/e/" + iconname.ToLower() + ".gif"));

                //mobile http://icons-ecast.wxug.com/i/c/f/partlycloudy.gif
                dicressult.Add(IconStyles.Mobile,
                    new ForecastIcon(IconStyles.Mobile, "http://icons-ecast.wxug.com/i/c/f/" + iconname.ToLower() + ".gif"));

                //simple http://icons-ecast.wxug.com/i/c/g/partlycloudy.gif
                dicressult.Add(IconStyles.Simple,
                    new ForecastIcon(IconStyles.Simple, "http://icons-ecast.wxug.com/i/c/g/" + iconname.ToLower() + ".gif"));

                //contemporary http://icons-ecast.wxug.com/i/c/h/partlycloudy.gif
                dicressult.Add(IconStyles.Contemporary,
                    new ForecastIcon(IconStyles.Contemporary, "http://icons-ecast.wxug.com/i/c/h/" + iconname.ToLower() + ".gif"));

                //helen http://icons-ecast.wxug.com/i/c/i/partlycloudy.gif
                dicressult.Add(IconStyles.Helen,
                    new ForecastIcon(IconStyles.Helen, "http://icons-ecast.wxug.com/i/c/i/" + iconname.ToLower() + ".gif"));

                //incredible http://icons-ecast.wxug.com/i/c/k/partlycloudy.gif
                dicressult.Add(IconStyles.Incredible,
                    new ForecastIcon(IconStyles.Incredible, "http://icons-ecast.wxug.com/i/c/k/" + iconname.ToLower() + ".gif"));
            }
            return dicressult;
        }

        /// <summary>
        /// Reference fields start null, so a location or text reading the reply never carried reads
        /// back as null.
        /// </summary>
        private ForecastSimpleLocation _DisplayLocation = null;
        private ForecastSimpleLocation _ObservationLocation = null;
        private string _StationID = null;
        private string _StationType = null;
        /// <summary>
        /// DateTime.MinValue stands for a time that was never reported or could not be parsed.
        /// </summary>
        private DateTime _ObservationTime = DateTime.MinValue;
        private DateTime _LocalTime = DateTime.MinValue;
        private string _Weather = null;
        private string _TemperatureString = null;
        /// <summary>
        /// Numeric readings start at 0 and stay 0 when their element is absent or unparsable, so a
        /// 0 cannot be told apart from a missing reading.
        /// </summary>
        private double _TemperatureF = 0;
        private double _TemperatureC = 0;
        private double _RelativeHumidity = 0;
        private string _WindString = null;
        private string _WindDirection = null;
        private double _WindDegrees = 0;
        private double _WindMPH = 0;
        private double _WindGustMPH = 0;
        private string _PressureString = null;
        private double _PressureMB = 0;
        private double _PressureIN = 0;
        private string _DewpointString = null;
        private double _DewpointF = 0;
        private double _DewpointC = 0;
        private string _HeatIndexString = null;
        private double _HeatIndexF = 0;
        private double _HeatIndexC = 0;
        private string _WindchillString = null;
        private double _WindchillF = 0;
        private double _WindchillC = 0;
        private double _VisibilityKM = 0;
        private double _VisibilityMI = 0;
        private string _IconName = null;
        /// <summary>
        /// Icon cache keyed by style. It is null until Icon is first read or an icons or icon_set
        /// element is loaded.
        /// </summary>
        private System.Collections.Generic.Dictionary<IconStyles, ForecastIcon> _IconDictionary = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForecastObservationResponse"/> class.
        /// </summary>
        public ForecastObservationResponse()
        {
        }

        /// <summary>
        /// Icon's style for all ForecastObservationResponse objects
        /// </summary>
        public static IconStyles IconStyle = IconStyles.Default;

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="xmltext">The xmltext.</param>
        /// <returns><c>true</c> if XML loaded, <c>false</c> otherwise.</returns>
        public bool LoadXml(string xmltext)
        {
            ALBELOR.Sys.XmlPosDocument xmldoc = new ALBELOR.Sys.XmlPosDocument();
            xmldoc.XmlResolver = null;

            // Text that fails to parse throws here; the exception is traced and false is returned,
            // which CallResponse in the request class turns into a null response.
            try
            {
                xmldoc.LoadXml(xmltext);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return false;
            }
            // Fields are overwritten only for elements present in the reply, so loading a second
            // reply into the same object keeps values that the second reply lacks.
            return LoadXml(xmldoc.DocumentElement);
        }
        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="xmlResponse">The XML response.</param>
        /// <returns><c>true</c> if XML loaded, <c>false</c> otherwise.</returns>
        public bool LoadXml(System.Xml.XmlNode xmlResponse)
        {
            // A null node counts as a failed load.
            if (xmlResponse == null)
                return false;

            // The root name is compared ignoring case, so CURRENT_OBSERVATION is also accepted.
            // Any other root is traced and rejected before any field is touched.
            if (string.Compare(xmlResponse.Name, "current_observation", true) != 0)
            {
                System.Diagnostics.Trace.WriteLine("wrong root element '" + xmlResponse.Name + "' != 'current_observation'");
                return false;
            }

            // For the accepted root, LoadXmlElements takes its current_observation case and
            // returns true, so this trace branch does not fire for the root itself. Unknown
            // children are reported inside that call.
            if (!LoadXmlElements(xmlResponse.Name, xmlResponse))
            {
                string msg = this.GetType().FullName + " unknown Element '" + xmlResponse.Name + "'";
                System.Diagnostics.Trace.WriteLine(msg);
            }

            // True means only that the root matched. Unknown children and unparsable values do not
            // change it.
            return true;
        }

        /// <summary>
        /// Loads the XML elements.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="element">The element.</param>
        /// <returns><c>true</c> if XML loaded, <c>false</c> otherwise.</returns>
        private bool LoadXmlElements(string name, System.Xml.XmlNode element)
        {
            // Dispatch is by lowercased name. True means the name was recognised, even if its
            // value failed to parse, and false tells the caller to trace the name as unknown.
            switch (name.ToLower())
            {
                case "current_observation":
                    {
                        // Every child node, including comment and text nodes, goes through this
                        // same switch in document order, so a later element overwrites an earlier
                        // one that sets the same field.
                        foreach (System.Xml.XmlNode subElement in element.ChildNodes)
                        {
                            if (!LoadXmlElements(subElement.Name, subElement))
                            {
                                string msg = this.GetType().FullName + " unknown SubElement '" + subElement.Name + "'";
                                System.Diagnostics.Trace.WriteLine(msg);
                            }
                        }
                    }
                    return true;

                // These names are accepted and dropped so they are not traced as unknown; their
                // values are not stored anywhere.
                case "credit":
                case "credit_url":
                case "crediturl":
                case "image":
                case "termsofservice":
                case "icon_url_base":
                case "icon_url_name":
                case "forecast_url":
                case "history_url":
                case "ob_url":
                    //not implemented. See http://www.wunderground.com/weather/api/d/docs?d=resources/terms-of-service for more information
                    return true;

                case "display_location":
                    {
                        // A new location object, given this response and a label, reads the
                        // element itself. A second display_location replaces the first.
                        ForecastSimpleLocation loc = new ForecastSimpleLocation(this);
                        loc.Type = "Display Location";
                        loc.LoadXml(element);

                        this._DisplayLocation = loc;
                    }
                    return true;

                case "observation_location":
                    {
                        // Same handling as display_location, but stored as the observation
                        // location.
                        ForecastSimpleLocation loc = new ForecastSimpleLocation(this);
                        loc.Type = "Observation Location";
                        loc.LoadXml(element);
                        this._ObservationLocation = loc;
                    }
                    return true;

                // Both the underscored and the joined spelling are accepted. The raw inner text is
                // stored untrimmed.
                case "station_id":
                case "stationid":
                    this.StationID = element.InnerText;
                    return true;
                case "station_type":
                case "stationtype":
                    this.StationType = element.InnerText;
                    return true;
                // Three elements write ObservationTime in different formats, and whichever comes
                // last in the reply wins. A value that fails to parse overwrites an earlier good
                // one with DateTime.MinValue.
                case "observation_time":
                    this.ObservationTime = GetLastUpdateDate(element.InnerText);
                    return true;
                case "observation_time_rfc822":
                    this.ObservationTime = GetRFC822Date(element.InnerText);
                    return true;
                case "observation_epoch":
                    this.ObservationTime = GetEpoceDate(element.InnerText);
                    return true;
                // LocalTime follows the same last-one-wins rule across its three formats.
                case "local_time":
                    this.LocalTime = GetLastUpdateDate(element.InnerText);
                    return true;
                case "local_time_rfc822":
                    this.LocalTime = GetRFC822Date(element.InnerText);
                    return true;
                case "local_epoch":
                    this.LocalTime = GetEpoceDate(element.InnerText);
                    return true;
                case "weather":
                    this.Weather = element.InnerText;
                    return true;
                case "temperature_string":
                    this.TemperatureString = element.InnerText;
                    return true;
                case "temp_f":
                    {
                        // Numbers parse with the invariant culture, so 12.5 reads as twelve and a
                        // half whatever the machine's locale. NumberStyles.Any also accepts signs,
                        // exponents, thousands separators and currency symbols. A failed parse
                        // keeps the previous value rather than writing 0.
                        double temp = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out temp))
                            this.TemperatureF = temp;
                    }
                    return true;
                case "temp_c":
                    {
                        double temp = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out temp))
                            this.TemperatureC = temp;
                    }
                    return true;
                // Humidity goes through GetPercent, so 65% is stored as 0.65 while a bare 65 stays
                // 65.
                case "relative_humidity":
                    this.RelativeHumidity = GetPercent(element.InnerText);
                    return true;
                case "wind_string":
                    this.WindString = element.InnerText;
                    return true;
                case "wind_dir":
                    this.WindDirection = element.InnerText;
                    return true;
                // Wind, pressure, dew point, heat index and wind chill numbers below follow the
                // same parse-or-keep pattern as temp_f.
                case "wind_degrees":
                    {
                        double degre = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out degre))
                            this.WindDegrees = degre;
                    }
                    return true;
                case "wind_mph":
                    {
                        double mph = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out mph))
                            this.WindMPH = mph;
                    }
                    return true;
                case "wind_gust_mph":
                    {
                        double mph = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out mph))
                            this.WindGustMPH = mph;
                    }
                    return true;
                case "pressure_string":
                    this.PressureString = element.InnerText;
                    return true;
                case "pressure_mb":
                    {
                        double pressure = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out pressure))
                            this.PressureMB = pressure;
                    }
                    return true;
                case "pressure_in":
                    {
                        double pressure = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out pressure))
                            this.PressureIN = pressure;
                    }
                    return true;
                case "dewpoint_string":
                    this.DewpointString = element.InnerText;
                    return true;
                case "dewpoint_f":
                    {
                        double degre = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out degre))
                            this.DewpointF = degre;
                    }
                    return true;
                case "dewpoint_c":
                    {
                        double degre = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out degre))
                            this.DewpointC = degre;
                    }
                    return true;
                case "heat_index_string":
                    this.HeatIndexString = element.InnerText;
                    return true;
                case "heat_index_f":
                    {
                        double degre = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out degre))
                            this.HeatIndexF = degre;
                    }
                    return true;
                case "heat_index_c":
                    {
                        double degre = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out degre))
                            this.HeatIndexC = degre;
                    }
                    return true;
                case "windchill_string":
                    this.WindchillString = element.InnerText;
                    return true;
                case "windchill_f":
                    {
                        double degre = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out degre))
                            this.WindchillF = degre;
                    }
                    return true;
                case "windchill_c":
                    {
                        double degre = 0;
                        if (double.TryParse(element.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out degre))
                            this.WindchillC = degre;
                    }
                    return true;
                // Visibility also goes through GetPercent. A plain reading such as 10.0 has no
                // percent sign and comes back unchanged as 10.0.
                case "visibility_mi":
                    this.VisibilityMI = GetPercent(element.InnerText);
                    return true;
                case "visibility_km":
                    this.VisibilityKM = GetPercent(element.InnerText);
                    return true;
                // Only the name is stored. An icon dictionary that already exists is not rebuilt,
                // so its links keep the earlier name.
                case "icon":
                    this._IconName = element.InnerText;
                    return true;
                // The dictionary is rebuilt from IconName as read so far. If the icon element has
                // not appeared yet, the dictionary starts empty, and only the icon_set children
                // below fill it.
                case "icons":
                    {
                        //reset the dictionary
                        this._IconDictionary = CreateIconDictionary(this.IconName);

                        // Children run through this same switch. icon_set entries override single
                        // styles, and any other known name sets its usual field.
                        foreach (System.Xml.XmlNode subElement in element.ChildNodes)
                        {
                            if (!LoadXmlElements(subElement.Name, subElement))
                            {
                                string msg = this.GetType().FullName + " unknown SubElement '" + subElement.Name + "'";
                                System.Diagnostics.Trace.WriteLine(msg);
                            }
                        }
                    }
                    return true;

                case "icon_set":
                    {
                        // The icon reads its own style and link from the element. Its Style is the
                        // key that decides which entry it replaces.
                        ForecastIcon icon = new ForecastIcon();
                        icon.LoadXml(element);

                        // An icon_set outside an icons block still works, because the dictionary
                        // is first created here from the current name.
                        if (this._IconDictionary == null)
                            this._IconDictionary = CreateIconDictionary(this.IconName);

                        // An existing entry for the style is replaced, otherwise a new one is
                        // added, so a repeated style never throws.
                        if (this._IconDictionary.ContainsKey(icon.Style))
                            this._IconDictionary[icon.Style] = icon;
                        else
                            this._IconDictionary.Add(icon.Style, icon);
                    }
                    return true;
                // XML comments are accepted silently.
                case "#comment":
                    //nothing
                    return true;
                // Anything else, including text nodes, is reported as unknown by the caller.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the last update date.
        /// </summary>
        /// <param name="datestring">The datestring.</param>
        /// <returns>DateTime.</returns>
        private static DateTime GetLastUpdateDate(string datestring)
        {
            //Last Updated on February 15, 3:47 PM CET
            string[] formats = { "MMMM d, h:mm tt CET", "MMMM d, h:mm tt CEST" };
            // Returns DateTime.MinValue for empty text or for text that matches neither format.
            DateTime result = DateTime.MinValue;

            if (string.IsNullOrEmpty(datestring))
                return result;

            // Removing the Last Updated on prefix leaves month name, day, h:mm, AM or PM and then
            // CET or CEST, which the two exact formats match. With no year in the text, the parse
            // fills in the current year.
            datestring = datestring.Replace("Last Updated on ", "");

            // The zone suffix is matched as literal text, so it only chooses the format and sets
            // no offset. The parsed value is a plain clock time of unspecified kind.
            if (DateTime.TryParseExact(datestring, formats, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out result))
            {
                //ca be CEST OR CET
                TimeZoneInfo euzone;
                // Mono off Windows knows only the IANA name of the zone.
                try { euzone = TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time"); }
                catch (TimeZoneNotFoundException) { euzone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"); }
                // That clock time is read as central European time and converted to the machine's
                // local zone, with the zone's own rules deciding between one and two hours ahead
                // of UTC. For example, 3:47 PM in winter becomes 2:47 PM on a machine set to UTC.
                DateTime euzonedate = TimeZoneInfo.ConvertTime(result, euzone, TimeZoneInfo.Local);
                result = euzonedate;
            }
            return result;
        }

        /// <summary>
        /// Gets the RFC822 date.
        /// </summary>
        /// <param name="datestring">The date string.</param>
        /// <returns>DateTime.</returns>
        private static DateTime GetRFC822Date(string datestring)
        {
            //<observation_time_rfc822>Fri, 15 Feb 2013 14:34:43 -0500</observation_time_rfc822>
            DateTime result;

            // Parses with the current culture. A failure leaves result at default(DateTime), which
            // equals DateTime.MinValue. When the text carries an offset such as -0500 or GMT, the
            // value is converted to the machine's local time.
            DateTime.TryParse(datestring, out result);
            return result;
        }

        /// <summary>
        /// Gets the epoce date.
        /// </summary>
        /// <param name="datestring">The datestring.</param>
        /// <returns>DateTime.</returns>
        private static DateTime GetEpoceDate(string datestring)
        {
            //<observation_epoch>1360954483</observation_epoch>
            DateTime result;

            long epoche = 0;
            // Numeric text is taken as a count of seconds since the Unix epoch in UTC.
            if (long.TryParse(datestring, out epoche))
            {
                DateTime epochetime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // AddSeconds throws for a count that leaves DateTime's range, and nothing in this
                // class catches it, so the exception reaches whoever called LoadXml.
                result = epochetime.AddSeconds(epoche);

                // The instant is formatted with the R pattern, which ends in GMT, and parsed back
                // below, so it comes out in local time like the RFC 822 elements. For example,
                // 3600 is one hour past the epoch in UTC, returned as the local equivalent.
                datestring = result.ToString("R");
            }

            // Non-numeric text skips the conversion and is parsed directly as a date string.
            return GetRFC822Date(datestring);
        }

        /// <summary>
        /// Gets the percent.
        /// </summary>
        /// <param name="percentstring">The percentstring.</param>
        /// <returns>System.Double.</returns>
        private static double GetPercent(string percentstring)
        {
            // Returns 0 for null or empty text.
            double result = 0;
            if (string.IsNullOrEmpty(percentstring))
                return result;

            // Text ending in a percent sign is read as a fraction: 65% becomes 65, then 0.65.
            if (percentstring.EndsWith("%"))
            {
                // Every percent sign is removed, not just the last one, and surrounding spaces are
                // trimmed.
                percentstring = percentstring.Replace("%", "").Trim();

                if (double.TryParse(percentstring, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
                {
                    return result / 100d;
                }
            }

            // This is reached for text without a trailing percent sign, which is returned as is.
            // Percent text that failed above also lands here and fails again. Anything unparsable
            // yields 0.
            if (double.TryParse(percentstring, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
                return result;
            else
                return 0;
        }

    }
}
