/*
 * Holds a forecast temperature in both Fahrenheit and Celsius as whole numbers read from the child
 * elements of an XML node. LoadXml passes each child to LoadXmlElements, which parses the two
 * known names and traces anything else.
 */
using System;
using System.Xml;

using System.Diagnostics;

namespace ALBELOR.Net.ForecastAPI
{
    public class ForecastTemperature
    {

        private int _Fahrenheit = 0;
        public int Fahrenheit
        {
            get { return _Fahrenheit; }
            set { _Fahrenheit = value; }
        }

        private int _Celsius = 0;
        public int Celsius
        {
            get { return _Celsius; }
            set { _Celsius = value; }
        }




        public ForecastTemperature()
        {

        }


        public void LoadXml(XmlNode xmlTemperature)
        {
            if (xmlTemperature == null)
                return;

            foreach (XmlNode node in xmlTemperature.ChildNodes)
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
                // A non-integer value such as 21.5 fails the parse, so the element is traced as
                // unknown and the field keeps 0 or its earlier value. The two scales are stored as
                // given and never converted into each other.
                case "fahrenheit": int nFahrenheit = 0;
                    if (!Int32.TryParse(element.InnerText, out nFahrenheit))
                        return false;

                    _Fahrenheit = nFahrenheit;
                    return true;
                case "celsius": int nCelsius = 0;
                    if (!Int32.TryParse(element.InnerText, out nCelsius))
                        return false;

                    _Celsius = nCelsius;
                    return true;
                case "#comment": return true;
            }

            return false;
        }

        public override string ToString()
        {
            return "celsius: " + Celsius.ToString() + " fahrenheit: " + Fahrenheit.ToString();
        }
    }
}
