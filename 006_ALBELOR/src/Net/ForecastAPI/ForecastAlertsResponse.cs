/*
 * Holds the list of alerts parsed from an alerts XML document. LoadXml(string) parses text into a
 * document and passes its root to LoadXml(XmlNode), which checks the root name and walks its
 * children through LoadXmlElements. That method recurses: an alerts or alert element starts a new
 * list and feeds its own children back in. Each alertitem becomes a ForecastAlert that is parsed
 * and appended. HasAlerts, FirstAlert and LastAlert read whatever list is current and tolerate a
 * list set to null.
 */
using ALBELOR.Sys;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastAlertsResponse
    {
        private List<ForecastAlert> _AlertList = new List<ForecastAlert>();
        public List<ForecastAlert> AlertList
        {
            get { return _AlertList; }
            set { _AlertList = value; }
        }
        /// <summary>
        /// True only for a non-null list with at least one entry.
        /// </summary>
        public bool HasAlerts
        {
            get
            {
                List<ForecastAlert> list = AlertList;
                if (list != null && list.Count > 0)
                    return true;

                return false;
            }
        }
        public ForecastAlert FirstAlert
        {
            get
            {
                List<ForecastAlert> list = AlertList;
                if (list == null || list.Count == 0)
                    return null;


                return list[0];
            }
        }
        public ForecastAlert LastAlert
        {
            get
            {
                List<ForecastAlert> list = AlertList;
                if (list == null || list.Count == 0)
                    return null;


                return list[list.Count - 1];
            }
        }
        public ForecastAlertsResponse()
        {
        }

        public bool LoadXml(string xmltext)
        {
            // XmlPosDocument is loaded and its root element passed on. Its name must be "alerts",
            // compared without regard to case, for LoadXml(XmlNode) to accept it.
            XmlPosDocument doc = new XmlPosDocument();

            try
            {
                doc.LoadXml(xmltext);
            }
            catch (Exception x)
            {
                // A parse error is traced and reported as false, and the alert list is left
                // unchanged.
                System.Diagnostics.Trace.WriteLine(x.ToString());
                return false;
            }

            return LoadXml(doc.DocumentElement);
        }

        public bool LoadXml(XmlNode xmlResponse)
        {
            if (xmlResponse == null)
                return false;

            // Rejects any root element whose name is not "alerts" without reading it.
            if (String.Compare(xmlResponse.Name, "alerts", true) != 0)
            {
                System.Diagnostics.Trace.WriteLine("wrong root element '" + xmlResponse.Name + "' != 'alerts'");
                return false;
            }

            // An accepted root returns true even if none of its children were recognised, so a
            // caller can see success with an empty list.
            foreach (XmlNode node in xmlResponse.ChildNodes)
            {
                if (!LoadXmlElements(node.Name, node))
                {
                    string trace = this.GetType().FullName + " unknown Element '" + node.Name + "'";
                    System.Diagnostics.Trace.WriteLine(trace);
                }

            }

            return true;
        }

        private bool LoadXmlElements(string name, XmlNode element)
        {
            switch(name.ToLower())
            {
                // The terms-of-service element is accepted and ignored.
                case "termsofservice": return true;
                
                case "alerts":
                // Each alerts or alert container replaces the list before reading its children. If
                // a document holds two such containers, only the items of the last one survive.
                case "alert" : _AlertList = new List<ForecastAlert>();
                                foreach (XmlNode node in element.ChildNodes)
                                {
                                    if (!LoadXmlElements(node.Name, node))
                                    {
                                        string trace = this.GetType().FullName + " unknown SubElement '" + node.Name + "'";
                                        System.Diagnostics.Trace.WriteLine(trace);
                                    }
                                }
                                return true;


                // Items go into whichever list is current: the one made at construction, or the
                // latest container's list.
                case "alertitem":
                    ForecastAlert alert = new ForecastAlert(this);
                    alert.LoadXml(element);
                    _AlertList.Add(alert);
                    return true;

                case "#comment": return true;
            }

            return false;
        }
    }
}
