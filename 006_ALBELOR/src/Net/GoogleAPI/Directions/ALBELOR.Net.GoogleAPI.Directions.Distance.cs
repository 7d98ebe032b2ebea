/*
 * Holds a distance as an unsigned whole number plus a display text, both filled from the child
 * elements of an XML node. When no text was given, the text is derived from the number. LoadXml
 * walks every child node and hands it to LoadXmlElements, which sets Value or Text by element name
 * and returns false for names it does not know, so LoadXml can trace them.
 */
namespace ALBELOR.Net.GoogleAPI.Directions
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    ///  A distance object.
    /// </summary>
    public class Distance
    {
        /// <summary>
        /// The value of the distance.
        /// </summary>
        public uint Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }
        /// <summary>
        /// The text of the distance.
        /// </summary>
        public string Text
        {
            get
            {
                // The text is built only when none is set and the value is non-zero. The result is
                // cached in _Text, so a later change to Value does not refresh it. A zero value
                // with no text returns null.
                if( String.IsNullOrEmpty(_Text) && _Value != 0 )
                {
                    // Below 1000 the value is shown in metres, e.g. 999 gives "999 m". Otherwise
                    // it is divided by 1000 and shown with one decimal in the current culture,
                    // e.g. 1234 gives "1.2 km".
                    if (_Value < 1000) _Text = _Value.ToString() + " m";
                    else
                    {
                        double kilometers = _Value / 1000d;
                        _Text = kilometers.ToString("0.0") + " km";
                    }
                }
                return _Text;
            }
            set
            {
                _Text = value;
            }
        }
        
        private uint _Value = 0;
        private string _Text = null;
        
        public Distance() : base()
        {
        }

        public void LoadXml( XmlNode xmlDistance )
        {
            if(xmlDistance == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlDistance.ChildNodes )
            {
                if(!LoadXmlElements(element.Name, element))
                {
                    String msg = this.GetType().FullName + " unknown Element '" + element.Name + "'";
                    Trace.WriteLine(msg);
                }
            }        
        }

        /// <summary> 
        /// Loads a xml element,returns true if the element was found, false if not.
        /// </summary>
        protected virtual bool LoadXmlElements( string name, XmlNode element )
        {     
            switch ( name.ToLower() )
            {   
            	case "value":
                    UInt32 duration = 0;
                    // Text that does not parse as an unsigned 32-bit integer leaves Value
                    // unchanged, yet the element still counts as recognised.
                    if(UInt32.TryParse(element.InnerText, out duration)) Value = duration;
            		return true;
            	
            	case "text":
            		Text = element.InnerText;
            		return true;            	
            		
            	// Comment nodes are accepted silently so they are not traced as unknown elements.
            	case "#comment":
            		return true;                
            	
            	default:
            		return false;
            }
        }

        public override string ToString()
        {
            // Reports the raw Value with an m suffix, never the Text.
            return "distance='" + this.Value.ToString() + "m'";
        }
    }
}
