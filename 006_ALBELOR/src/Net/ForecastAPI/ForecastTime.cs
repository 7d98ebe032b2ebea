/*
 * Holds an hour, minute and second read from an XML node, and serves as the base of ForecastDate.
 * LoadXml first offers every attribute to LoadXmlAttributes, then every child element to
 * LoadXmlElements. Both hooks are virtual, so a subclass handles its own names and passes the rest
 * down here. Because elements are read second, an element overrides an attribute that sets the
 * same field. Names that either hook rejects are traced and skipped.
 */
using System;
using System.Xml;

using System.Diagnostics;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastTime
    {

        private int _Hour = 0;
        public int Hour
        {
            get { return _Hour; }
            set { _Hour = value; }
        }

        private int _Minute = 0;
        public int Minute
        {
            get { return _Minute; }
            set { _Minute = value; }
        }

        private int _Second = 0;
        public int Second
        {
            get { return _Second; }
            set { _Second = value; }
        }


        public ForecastTime()
        {
          
        }


        public void LoadXml(XmlNode xmlTime)
        {
            if (xmlTime == null)
                return;

            // Only element nodes carry attributes, so other nodes report null here and go straight
            // to their children.
            if (xmlTime.Attributes != null && xmlTime.Attributes.Count > 0 )
            {
                foreach (XmlAttribute attr in xmlTime.Attributes)
                {
                    if (!LoadXmlAttributes(attr.Name, attr.Value))
                    {
                        string trace = this.GetType().FullName + " unknown Attribute '" + attr.Name + "'";
                        Trace.WriteLine(trace);
                    }
                }
            }

            foreach (XmlNode node in xmlTime.ChildNodes)
            {
                if (!LoadXmlElements(node.Name, node))
                {
                    string trace = this.GetType().FullName + " unknown Element '" + node.Name + "'";
                    Trace.WriteLine(trace);
                }
            }
        }

        /// <summary>
        /// Returns false for unknown names and for unparsable numbers, which LoadXml reports as
        /// unknown attributes.
        /// </summary>
        protected virtual bool LoadXmlAttributes(string name, string val)
        {
            try
            {
                switch (name.ToLower())
                {
                    // No range check is made, so an hour of 25 is stored as given and later makes
                    // ForecastDate.DateTime fall back to MinValue.
                    case "hour": int nHour = 0;
                        if (!Int32.TryParse(val, out nHour))
                            return false;

                        _Hour = nHour;
                        return true;
                    // Short and long names are both accepted for minute and second.
                    case "min":
                    case "minute": int nMinute = 0;
                        if (!Int32.TryParse(val, out nMinute))
                            return false;

                        _Minute = nMinute;
                        return true;
                    case "sec":
                    case "second": int nSecond = 0;
                        if (!Int32.TryParse(val, out nSecond))
                            return false;

                        _Second = nSecond;
                        return true;
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine(x);
            }


            return false;
        }

        protected virtual bool LoadXmlElements(string name, XmlNode element)
        {
            switch(name.ToLower())
            {
                case "hour": int nHour = 0;
                    if (!Int32.TryParse(element.InnerText, out nHour))
                        return false;

                    _Hour = nHour;
                    return true;
                case "min":
                case "minute": int nMinute = 0;
                    if (!Int32.TryParse(element.InnerText, out nMinute))
                        return false;

                    _Minute = nMinute;
                    return true;
                case "sec":
                case "second": int nSecond = 0;
                    if (!Int32.TryParse(element.InnerText, out nSecond))
                        return false;

                    _Second = nSecond;
                    return true;
                case "#comment" : return true;
            }


            return false;
        }

        public override string ToString()
        {
            // Each part is padded to two digits; for example, 7, 5 and 0 give 07:05:00.
            return Hour.ToString("00") + ":" + Minute.ToString("00") + ":" + Second.ToString("00");
        }
    }
}
