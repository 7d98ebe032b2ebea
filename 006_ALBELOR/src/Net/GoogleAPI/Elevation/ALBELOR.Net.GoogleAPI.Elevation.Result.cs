/*
 * One elevation result, filled from a result XML node. LoadXml sends each child to
 * LoadXmlElements, which loads a nested Location and parses the elevation and resolution numbers.
 * Names it does not know are traced. The Response passed to the constructor is kept as the owning
 * object.
 */
namespace ALBELOR.Net.GoogleAPI.Elevation
{
    using System;
    using System.Diagnostics;
    using System.Xml;
    using System.Globalization;

    /// <summary>
    ///  A result for a location query.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// The result parent object.
        /// </summary>
        public Response Response
        {
            get
            {
               return _Response;
            }
            set
            {
               _Response = value;
            }
        }
        /// <summary>
        /// The location element.
        /// </summary>
        public Location Location
        {
            get
            {
               return _Location;
            }
            set
            {
               _Location = value;
            }
        }
        /// <summary>
        /// The elevation element.
        /// </summary>
        public double Elevation
        {
            get
            {
               return _Elevation;
            }
            set
            {
               _Elevation = value;
            }
        }
        /// <summary>
        /// The resolution element.
        /// </summary>
        public double Resolution
        {
            get
            {
               return _Resolution;
            }
            set
            {
               _Resolution = value;
            }
        }
        
        private Response _Response = null;
        private Location _Location = null;
        /// <summary>
        /// Both numbers default to 0, so a missing or unparsable element cannot be told apart from
        /// a real value of 0.
        /// </summary>
        private double _Elevation = 0;
        private double _Resolution = 0;

        public Result( Response response ) : base()
        {
            _Response = response;
        }
        
        public void LoadXml( XmlNode xmlResult )
        {
            if(xmlResult == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlResult.ChildNodes )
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
            	case "location":
                    // The new Location parses its own sub-elements; a repeated location element
                    // replaces the earlier one.
                    Location location = new Location();
                    location.LoadXml(element);
                    _Location = location;
            		return true;
                                		
            	case "elevation":
                    Double elevation = 0;
                    // Parsing uses the invariant culture, so a dot decimal separator works
                    // whatever the machine's locale. NumberStyles.Any also admits forms such as
                    // exponents and thousands separators. A failed parse keeps the previous value,
                    // but the element still counts as known.
                    if(Double.TryParse(element.InnerText, NumberStyles.Any,CultureInfo.InvariantCulture,out elevation)) _Elevation = elevation;
            		return true;
                                		
            	case "resolution":
                    Double resolution = 0;
                    if(Double.TryParse(element.InnerText, NumberStyles.Any,CultureInfo.InvariantCulture,out resolution)) _Resolution = resolution;
            		return true;
            	
            	// Comments are accepted so they are not traced as unknown elements.
            	case "#comment":
            		return true;
            	
            	default:
            		return false;
            }
        }

        public override string ToString()
        {
            // Formats with the invariant culture so the text does not vary by locale, e.g. 12.5
            // prints as 12.5 and not 12,5.
            return "Result elevation='" + this.Elevation.ToString(CultureInfo.InvariantCulture) + "'";
        }
    }
}
