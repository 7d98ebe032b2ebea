/*
 * Geometric details of a geocoding result, read from an XML node: a point location, a location
 * type, a viewport and bounds. LoadXml sends each child to LoadXmlElements, which creates Location
 * and ViewPort objects that parse their own sub-nodes, and resolves the location type through the
 * shared LocationTypes registry. The owning Result is kept from the constructor.
 */
namespace ALBELOR.Net.GoogleAPI.Geocode
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    ///  A class that has a geometric details.
    /// </summary>
    public class Geometry
    {
        /// <summary>
        /// The parent result object.
        /// </summary>
        public Result Result
        {
            get
            {
               return _Result;
            }
            set
            {
               _Result = value;
            }
        }               
        /// <summary>
        /// The location of the geometry.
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
        /// The location type of the geometry.
        /// </summary>
        public LocationTypes LocationType
        {
            get
            {
                return _LocationType;
            }
            set
            {
                _LocationType = value;
            }
        }
        /// <summary>
        /// The view port of this geometry.
        /// </summary>
        public ViewPort ViewPort
        {
            get
            {
                return _ViewPort;
            }
            set
            {
                _ViewPort = value;
            }
        }        
        /// <summary>
        /// The bounds the geometry.
        /// </summary>
        public ViewPort Bounds
        {
            get
            {
               return _Bounds;
            }
            set
            {
               _Bounds = value;
            }
        }
        
        private Result _Result = null;
        private Location _Location = null;
        /// <summary>
        /// All parts stay null until the matching element is loaded, so callers need to check them
        /// before use.
        /// </summary>
        private LocationTypes _LocationType = null;
        private ViewPort _ViewPort = null;
        private ViewPort _Bounds = null;

        public Geometry( Result result ) : base()
        {
            // Only stores the owner; the geometry is not attached to the result here.
            _Result = result;
        }

        public void LoadXml( XmlNode xmlGeometry )
        {
            if(xmlGeometry == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlGeometry.ChildNodes )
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
            // Names are lower-cased first, so case does not matter, and location_type is also
            // accepted as locationtype.
            switch ( name.ToLower() )
            {
                case "location":
                    // A repeated location element replaces the earlier point.
                    Location locaction = new Location();
                    locaction.LoadXml(element);
                    _Location = locaction;
                    return true;
                case "location_type":
                case "locationtype":
                    // Lookup ignores case and takes either the name or the code, e.g. "ROOFTOP",
                    // "rooftop" or "Rooftop".
                    LocationTypes locationtype = LocationTypes.GetType(element.InnerText);
                    // An unknown or empty type string returns false, which LoadXml traces as an
                    // unknown element, and any LocationType set earlier stays in place.
                    if( locationtype == null ) return false;
                    _LocationType = locationtype;
                    return true;                
                case "viewport":
                    // viewport and bounds use the same ViewPort type but fill separate fields, and
                    // each new element replaces the previous one.
                    ViewPort viewport = new ViewPort();
                    viewport.LoadXml(element);
                    _ViewPort = viewport;
                    return true;
                case "bounds":
                    ViewPort bounds = new ViewPort();
                    bounds.LoadXml(element);
                    _Bounds = bounds;
                    return true;
            	
            	case "#comment":
            		return true;                
            	
            	default:
            		return false;
            }
        }

        public override string ToString()
        {
            // Prints an empty value when LocationType is null, which is its state before loading
            // or when the type text was not recognised.
            return "Geometry locationtype='" + ( this.LocationType == null ? "" : this.LocationType.ToString() ) + "'";
        }
    }
}
