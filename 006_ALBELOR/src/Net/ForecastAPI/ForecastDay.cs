/*
 * Holds one forecast day parsed from XML: period number, date, high and low temperatures,
 * condition text, icon names and pop text, plus a link to its owning response. LoadXml sends each
 * child to LoadXmlElements, which fills the fields and delegates dates and temperatures to
 * ForecastDate and ForecastTemperature. Icons are kept as a dictionary from IconStyles to
 * ForecastIcon. The dictionary is first generated from the icon name and can then be overridden by
 * icon_set elements. Icon and SkyIcon pick from such a dictionary using the static IconStyle that
 * every day shares, falling back to the default style.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Diagnostics;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastDay
    {
        private ForecastXmlResponse _Response = null;
        public ForecastXmlResponse Response
        {
            get { return _Response; }
            set { _Response = value; }
        }

        private int _Period = 0;
        public int Period
        {
            get { return _Period; }
            set { _Period = value; }
        }

        private ForecastDate _Date = null;
        public ForecastDate Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        private ForecastTemperature _High = null;
        public ForecastTemperature High
        {
            get { return _High; }
            set { _High = value; }
        }


        private ForecastTemperature _Low = null;
        public ForecastTemperature Low
        {
            get { return _Low; }
            set { _Low = value; }
        }

        
        private string _Conditions = null;
        public string Conditions
        {
            get { return _Conditions; }
            set { _Conditions = value; }
        }

        private string _IconName = null;
        public string IconName
        {
            get { return _IconName; }
            set { _IconName = value; }
        }
        /// <summary>
        /// Per-style icon cache for IconName. It is filled by parsing or on the first Icon read,
        /// and it is not rebuilt if IconName changes later.
        /// </summary>
        private Dictionary<IconStyles, ForecastIcon> _IconDictionary = null;
        public ForecastIcon Icon
        {
            get
            {
                // With no icon name nothing is returned, even if icon_set entries were loaded.
                if (String.IsNullOrEmpty(IconName))
                    return null;

                if (_IconDictionary == null)
                    _IconDictionary = CreateIconDictionary(IconName);

                // The requested style is used if present, otherwise Default. If neither is
                // present, as when only icon_set entries for other styles were loaded, null is
                // returned.
                IconStyles style = IconStyle;
                if (!_IconDictionary.ContainsKey(style))
                    style = IconStyles.Default;

                if (!_IconDictionary.ContainsKey(style))
                    return null;

                return _IconDictionary[style];
            }
        }

        private string _SkyIconName = null;
        public string SkyIconName
        {
            get { return _SkyIconName; }
            set { _SkyIconName = value; }
        }
        /// <summary>
        /// Built lazily from SkyIconName only; icon_set elements never touch it, so sky icons
        /// always use the generated URLs.
        /// </summary>
        private Dictionary<IconStyles, ForecastIcon> _SkyIconDictionary = null;
        public ForecastIcon SkyIcon
        {
            get
            {
                if (String.IsNullOrEmpty(SkyIconName))
                    return null;

                if (_SkyIconDictionary == null)
                    _SkyIconDictionary = CreateIconDictionary(SkyIconName);

                IconStyles style = IconStyle;
                if (!_SkyIconDictionary.ContainsKey(style))
                    style = IconStyles.Default;

                if (!_SkyIconDictionary.ContainsKey(style))
                    return null;

                return _SkyIconDictionary[style];
            }
        }

        /// <summary>
        /// Returns an empty dictionary for a null or empty name. Otherwise it adds one entry for
        /// each of the ten styles, each URL made of a per-style fixed prefix, the lowercased name
        /// and .gif.
        /// </summary>
        private Dictionary<IconStyles, ForecastIcon> CreateIconDictionary(string iconname)
        {
            Dictionary<IconStyles, ForecastIcon> result = new Dictionary<IconStyles, ForecastIcon>();

            if (!String.IsNullOrEmpty(iconname))
            {
                result.Add(IconStyles.Default, new ForecastIcon(IconStyles.Default, "http://icons-ecast.wxug.com/i/c/a/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Smiley, new ForecastIcon(IconStyles.Smiley, "http://icons-ecast.wxug.com/i/c/b/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Generic, new ForecastIcon(IconStyles.Generic, "http://icons-ecast.wxug.com/i/c/c/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.OldSchool, new ForecastIcon(IconStyles.OldSchool, "http://icons-ecast.wxug.com/i/c/d/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Cartoon, new ForecastIcon(IconStyles.Cartoon, "http://icons-ecast.wxug.com/i/c/e/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Mobile, new ForecastIcon(IconStyles.Mobile, "http://icons-ecast.wxug.com/i/c/f/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Simple, new ForecastIcon(IconStyles.Simple, "http://icons-ecast.wxug.com/i/c/g/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Contemporary, new ForecastIcon(IconStyles.Contemporary, "http://icons-ecast.wxug.com/i/c/h/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Helen, new ForecastIcon(IconStyles.Helen, "http://icons-ecast.wxug.com/i/c/i/" + iconname.ToLower() + ".gif"));
                result.Add(IconStyles.Incredible, new ForecastIcon(IconStyles.Incredible, "http://icons-ecast.wxug.com/i/c/k/" + iconname.ToLower() + ".gif"));
            }

            return result;
        }

        private string _Pop = null;
        public string Pop
        {
            get { return _Pop; }
            set { _Pop = value; }
        }


        public ForecastDay(ForecastXmlResponse response)
        {
            _Response = response;
        }


        /// <summary>
        /// Shared by every ForecastDay in the process. Changing it switches the style returned by
        /// all later Icon and SkyIcon reads at once, since the style is chosen at read time, not at
        /// parse time.
        /// </summary>
        public static IconStyles IconStyle = IconStyles.Default;

        public void LoadXml(XmlNode xmlDay)
        {
            if (xmlDay == null)
                return;

            foreach (XmlNode node in xmlDay.ChildNodes)
            {
                if (!LoadXmlElements(node.Name, node))
                {
                    string trace = this.GetType().FullName + " unknown Element '" + node.Name + "'";
                    Trace.WriteLine(trace);
                }
            }
        }

        private bool LoadXmlElements(string name, XmlNode element)
        {
            switch (name.ToLower())
            {
                // An unparsable period returns false, so it is traced as unknown and the period
                // keeps its previous value.
                case "period":     int nPeriod = 0;
                                   if (!Int32.TryParse(element.InnerText, out nPeriod))
                                        return false;

                                   _Period = nPeriod;
                                   return true;
                case "date":       _Date = new ForecastDate();
                                   _Date.LoadXml(element);
                                    return true;
                case "high":       _High = new ForecastTemperature();
                                   _High.LoadXml(element);
                                   return true;
                case "low":        _Low = new ForecastTemperature();
                                   _Low.LoadXml(element);
                                   return true;
                // The singular and plural names fill the same field.
                case "condition":
                case "conditions": _Conditions = element.InnerText;
                                   return true;
                case "icon":       _IconName = element.InnerText;
                                   return true;
                // The dictionary is rebuilt from the icon name known at this point, which discards
                // earlier icon_set entries. If the icon element comes later in the document, the
                // generated entries are missing and only icon_set children fill it. Children go
                // back through this same method, so icon_set items inside are merged in.
                case "icons":      _IconDictionary = CreateIconDictionary(IconName);
                                   foreach (XmlNode node in element.ChildNodes)
                                   {
                                       if (!LoadXmlElements(node.Name, node))
                                       {
                                           string trace = this.GetType().FullName + " unknown SubElement '" + node.Name + "'";
                                           Trace.WriteLine(trace);
                                       }
                                   }
                                    return true;
                // An icon_set replaces the generated entry for its parsed style or adds a new one,
                // so its URL wins over the generated URL.
                case "icon_set":   ForecastIcon icon = new ForecastIcon();
                                   icon.LoadXml(element);

                                   if (_IconDictionary == null)
                                       _IconDictionary = CreateIconDictionary(IconName);

                                   if (_IconDictionary.ContainsKey(icon.Style))
                                            _IconDictionary[icon.Style] = icon;
                                   else _IconDictionary.Add(icon.Style, icon);

                                   return true;

                case "skyicon":    _SkyIconName = element.InnerText;
                                   return true;

                case "pop":        _Pop = element.InnerText;
                                   return true;

                
                case "#comment" :  return true;
                // Unknown names return false here, which LoadXml traces.
                default:           return false;
            }
        }

        public override string ToString()
        {
            if (Date != null)
                return "day: " + Date.ToString();

            return "day: ?";
        }
    }
}
