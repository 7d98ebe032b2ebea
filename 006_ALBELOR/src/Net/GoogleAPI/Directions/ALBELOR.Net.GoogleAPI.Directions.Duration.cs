/*
 * Holds a duration value plus a display text, both loaded from the child elements of an XML node.
 * When no text was given, German day, hour and minute wording is derived from the value, treating
 * it as seconds. LoadXml passes each child to LoadXmlElements and traces every name that method
 * does not recognise.
 */
namespace ALBELOR.Net.GoogleAPI.Directions
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Xml;

    /// <summary>
    ///  A duration object.
    /// </summary>
    public class Duration
    {
        /// <summary>
        /// The value of the duration.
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
        /// The text of the duration.
        /// </summary>
        public string Text
        {
            get
            {
                // Text is derived only when none is set and the value is non-zero, and the result
                // is cached in _Text. A later change to Value is therefore not reflected, and a
                // zero value with no text returns null.
                if( String.IsNullOrEmpty(_Text) && _Value != 0 )
                {
                    // Any non-zero value under 60 becomes "1 Minute", so a short duration never
                    // reads as zero minutes.
                    if (_Value < 60) _Text = "1 Minute";
                    else
                    {
                        uint rest = this.Value;
                        
                        // Splits the value into days, hours and minutes; leftover seconds are
                        // dropped, not rounded. Example: 90061 gives 1 day with 3661 left, then 1
                        // hour with 61 left, then 1 minute with 1 left, so the text is "1 Tag, 1
                        // Stunde, 1 Minute".
                        uint days = rest / 86400;
                        rest = rest % 86400;
                        uint hours = rest / 3600;
                        rest = rest % 3600;
                        uint minutes = rest / 60;
                        rest = rest % 60;

                        StringBuilder sb = new StringBuilder();
                        if (days != 0)
                        {
                            if (days == 1) sb.Append(days.ToString() + " Tag"); else sb.Append(days.ToString() + " Tage");
                        }
                        if (hours != 0)
                        {
                            // A separator is added only after an earlier part, so zero parts are
                            // skipped without stray commas. For example 7200 gives just "2
                            // Stunden" and 86400 gives "1 Tag".
                            if (sb.Length > 0) sb.Append(", ");
                            if (hours == 1) sb.Append(hours.ToString() + " Stunde"); else sb.Append(hours.ToString() + " Stunden");
                        }
                        if (minutes != 0)
                        {
                            if (sb.Length > 0) sb.Append(", ");
                            if (minutes == 1) sb.Append(minutes.ToString() + " Minute"); else sb.Append(minutes.ToString() + " Minuten");
                        }
                        _Text = sb.ToString();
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
        
        public Duration() : base()
        {
        }

        public void LoadXml( XmlNode xmlDuration )
        {
            if(xmlDuration == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlDuration.ChildNodes )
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
            	    // A value that does not parse as an unsigned 32-bit integer leaves Value as it
            	    // was, but the element is still reported as known.
            	    if(UInt32.TryParse(element.InnerText, out duration)) Value = duration;
            		return true;
            	
            	case "text":
            	    Text = element.InnerText;
            		return true;            	
            		
            	case "#comment":
            		return true;                
            	
            	default:
            		return false;
            }
        }

        public override string ToString()
        {
            // Always shows the raw Value with an s suffix, not the derived text.
            return "duration='" + this.Value.ToString() + "s'";
        }
    }
}
