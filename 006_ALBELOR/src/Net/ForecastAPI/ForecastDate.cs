/*
 * Extends ForecastTime with a calendar day, month and year, filled from XML attributes or child
 * elements. The inherited LoadXml calls the overridden hooks. Each hook handles the date names and
 * passes anything else to the ForecastTime versions, so hour, minute and second are still read. An
 * epoch attribute sets all six fields at once, while the many display-only child elements are
 * accepted and dropped. ToString joins the date with the base time text, and DateTime parses that
 * text back.
 */
using System;
using System.Xml;

using System.Diagnostics;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastDate : ForecastTime
    {
        /// <summary>
        /// Parses ToString() (day.month.year time) in that fixed layout and yields
        /// DateTime.MinValue if parsing fails, e.g. when the fields are still 0.
        /// </summary>
        public DateTime DateTime
        {
            get 
            {
                // Out-of-range parts such as Month 13 or Day 0 make the parse fail, and dt then
                // holds MinValue, because TryParseExact sets it on failure.
                DateTime dt = DateTime.MinValue;
                DateTime.TryParseExact(ToString(), "dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt);
                return dt;
            }
        }

        private int _Year = 0;
        public int Year
        {
            get { return _Year; }
            set { _Year = value; }
        }

        private int _Month = 0;
        public int Month
        {
            get { return _Month; }
            set { _Month = value; }
        }

        private int _Day = 0;
        public int Day
        {
            get { return _Day; }
            set { _Day = value; }
        }

     
        public ForecastDate()
        {
        }

        protected override bool LoadXmlAttributes(string name, string val)
        {
            try
            {
                switch (name.ToLower())
                {
                    case "year": int nYear = 0;
                        // A non-numeric value returns false without reaching the base, so the
                        // attribute is traced as unknown and _Year keeps its old value.
                        if (!Int32.TryParse(val, out nYear))
                            return false;

                        _Year = nYear;
                        return true;
                    case "month": int nMonth = 0;
                        if (!Int32.TryParse(val, out nMonth))
                            return false;

                        _Month = nMonth;
                        return true;
                    case "day": int nDay = 0;
                        if (!Int32.TryParse(val, out nDay))
                            return false;

                        _Day = nDay;
                        return true;
                    case "epoch":
                        long nEpoch = 0;
                        if (!Int64.TryParse(val, out nEpoch))
                            return false;

                        // Epoch is read as seconds after the start of 1970 and added to that base,
                        // with no time zone applied. For example, 90061 seconds adds 1 day, 1
                        // hour, 1 minute and 1 second, giving Day 2, Hour 1, Minute 1 and Second
                        // 1.
                        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                        dt = dt.AddSeconds(nEpoch);
                        _Year = dt.Year;
                        _Month = dt.Month;
                        _Day = dt.Day;
                        this.Hour = dt.Hour;
                        this.Minute = dt.Minute;
                        this.Second = dt.Second;
                        
                        return true;

                }
            }
            catch (Exception x)
            {
                // An overflow from AddSeconds on a huge epoch is caught here. The name then falls
                // through to the base, which does not know epoch, so it is also traced.
                Trace.WriteLine(x);
            }

            return base.LoadXmlAttributes(name, val);
        }

        protected override bool LoadXmlElements(string name, XmlNode element)
        {
            switch(name.ToLower())
            {
                case "year": int nYear = 0;
                    if (!Int32.TryParse(element.InnerText, out nYear))
                        return false;

                    _Year = nYear;
                    return true;
                case "month": int nMonth = 0;
                    if (!Int32.TryParse(element.InnerText, out nMonth))
                        return false;

                    _Month = nMonth;
                    return true;
                case "day": int nDay = 0;
                    if (!Int32.TryParse(element.InnerText, out nDay))
                        return false;

                    _Day = nDay;
                    return true;
                // As a child element, epoch is ignored like these display strings; only the
                // attribute form sets the fields.
                case "epoch":
                case "pretty_short":
                case "pretty":
                case "yday":
                case "isdst":
                case "monthname":
                case "weekday_short":
                case "weekday" :
                case "ampm":
                case "tz_short":
                case "tz_long": return true;
                case "#comment" : return true;
                // Hour, minute and second elements are left to ForecastTime.
                default:
                    return base.LoadXmlElements(name, element);
            }
        }

        public override string ToString()
        {
            // The year is padded to four digits, and day and month to two; fields left at 0 print
            // as 00.00.0000.
            return Day.ToString("00") + "." + Month.ToString("00") + "." + Year.ToString("0000") + " " + base.ToString();
        }
    }
}
