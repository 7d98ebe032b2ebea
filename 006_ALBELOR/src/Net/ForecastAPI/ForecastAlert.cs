/*
 * Holds one weather alert parsed from an XML alert item, with a link back to the response that
 * owns it. LoadXml walks the item's child elements and hands each to LoadXmlElements. That method
 * matches the element name without regard to case and stores text fields directly, or builds a
 * ForecastDate for the date and expires elements. Names it does not know are written to the trace
 * and skipped, so parsing never stops on them.
 */
using System;
using System.Xml;

using System.Diagnostics;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastAlert
    {
        /// <summary>
        /// Owning response, set by the constructor; ForecastAlertsResponse passes itself when it
        /// creates each alert.
        /// </summary>
        private ForecastAlertsResponse _Response = null;
        public ForecastAlertsResponse Response
        {
            get { return _Response; }
            set { _Response = value; }
        }

        private string _Type = null;
        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        
        private string _Description = null;
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        private ForecastDate _Date = null;
        public ForecastDate Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        private ForecastDate _Expires = null;
        public ForecastDate Expires
        {
            get { return _Expires; }
            set { _Expires = value; }
        }

        private string _Message = null;
        public string Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        private string _Phenomena = null;
        public string Phenomena
        {
            get { return _Phenomena; }
            set { _Phenomena = value; }
        }

        private string _Significance = null;
        public string Significance
        {
            get { return _Significance; }
            set { _Significance = value; }
        }


        public ForecastAlert(ForecastAlertsResponse response)
        {
            _Response = response;
        }

        /// <summary>
        /// Null input leaves every field as it was. A child element that appears twice overwrites
        /// the earlier value, since each match simply assigns.
        /// </summary>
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
                case "type":          _Type = element.InnerText;
                    return true;
                case "description":   _Description = element.InnerText;
                    return true;
                // A fresh ForecastDate is made for each date element, so a repeated element
                // replaces the old one rather than merging with it; parts the element lacks stay
                // 0.
                case "date":          _Date = new ForecastDate();
                                      _Date.LoadXml(element);
                                       return true;
                case "expires":       _Expires = new ForecastDate();
                                      _Expires.LoadXml(element);
                                      return true;
                case "message":       _Message = element.InnerText;
                    return true;
                case "phenomena":     _Phenomena = element.InnerText;
                    return true;
                case "significance": _Significance = element.InnerText;
                    return true;
                // XML comments count as handled, so they never reach the unknown-element trace.
                case "#comment": return true;
            }

            // False makes LoadXml trace the name; text nodes also land here, as their name is
            // #text.
            return false;
        }
    }
}
