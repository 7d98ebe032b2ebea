/*
 * Describes one forecast icon as a style plus an image URL, and loads the image on demand. LoadXml
 * reads the style and URL from attributes or child elements, each accepted under two names. Child
 * elements are read after attributes, so they win. Image looks the URL up in a cache shared by all
 * instances and fetches it only when it is absent, so icons with the same URL share one image.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Diagnostics;
using ALBELOR.Imaging;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastIcon
    {

        private IconStyles _Style = null;
        public IconStyles Style
        {
            get { return _Style; }
            set { _Style = value; }
        }

        private string _Url = null;
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }

        private ALBELOR.Imaging.Image _Image = null;
        public ALBELOR.Imaging.Image Image
        {
            get
            {
                // Nothing is fetched while the instance already holds an image or has no URL. The
                // static cache is keyed by the lowercased URL, so URLs that differ only in case
                // share one entry.
                if (_Image == null && !String.IsNullOrEmpty(Url))
                {
                    if (_ImageDictionary.ContainsKey(Url.ToLower()))
                    {
                        _Image = _ImageDictionary[Url.ToLower()];
                    }
                    else
                    {
                        // The fetched value is stored even when it is null, so that URL is not
                        // requested again by any instance.
                        _Image = ALBELOR.Net.GoogleAPI.StaticMap.Request.CallImage(Url, 3);
                        _ImageDictionary.Add(Url.ToLower(), _Image);
                    }
                }

                return _Image;
            }
        }

        public ForecastIcon()
        {
            
        }

        public ForecastIcon(IconStyles style, string url)
        {
            _Style = style;
            _Url = url;
        }

        public void LoadXml(XmlNode xmlIcon)
        {
            if (xmlIcon == null)
                return;

            if (xmlIcon.Attributes != null && xmlIcon.Attributes.Count > 0)
            {
                foreach (XmlAttribute attr in xmlIcon.Attributes)
                {
                    if (!LoadXmlAttributes(attr.Name, attr.Value))
                    {
                        string trace = this.GetType().FullName + " unknown Attribute '" + attr.Name + "'";
                        Trace.WriteLine(trace);
                    }
                }
            }

            foreach (XmlNode node in xmlIcon.ChildNodes)
            {
                if (!LoadXmlElements(node.Name, node))
                {
                    string trace = this.GetType().FullName + " unknown Element '" + node.Name + "'";
                    Trace.WriteLine(trace);
                }
            }
        }

        protected virtual bool LoadXmlAttributes(string name, string val)
        {
            try
            {
                switch (name.ToLower())
                {
                    case "icon_name":
                    // GetStyle matches Name or Code without regard to case and returns null for
                    // unknown or empty text, which leaves Style null.
                    case "name": IconStyles style = IconStyles.GetStyle(val);
                        _Style = style;
                        return true;


                    case "icon_url":
                    case "url": _Url = val;
                        return true;

                }
            }
            catch (Exception x)
            {
                Trace.WriteLine(x);
            }

            return false;
        }

        private bool LoadXmlElements(string name, XmlNode element)
        {
            switch (name.ToLower())
            {
                case "icon_name":
                case "name": IconStyles style = IconStyles.GetStyle(element.InnerText);
                    _Style = style;
                    return true;


                case "icon_url": 
                case "url": _Url = element.InnerText;
                    return true;

                case "#comment": return true;
            }

            return false;
        }

        public override string ToString()
        {
            // A null Style prints as empty text after the label.
            return "style: " + this.Style?.ToString();
        }

        /// <summary>
        /// Static and private, with no code that removes entries, so it keeps every image fetched
        /// during the process's life.
        /// </summary>
        private static Dictionary<string, ALBELOR.Imaging.Image> _ImageDictionary = new Dictionary<string, ALBELOR.Imaging.Image>();
    }
}
