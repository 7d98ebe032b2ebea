/*
 * A rectangular area stored as two corner Locations, south-west and north-east, with the four edge
 * values exposed as properties that read and write those corners' Lat and Lng. It can be built
 * from two corners, from four edge numbers, or from an XML node. When loading from XML,
 * LoadXmlElements accepts either whole corner elements or separate edge numbers. The north-west
 * and south-east corners are not stored; they are built fresh from the edges on every read.
 */
namespace ALBELOR.Net.GoogleAPI.Geocode
{
    using System;
    using System.Diagnostics;
    using System.Xml;
    using System.Globalization;

    /// <summary>
    ///  A view port object.
    /// </summary>
    public class ViewPort
    {
        /// <summary>
        /// The south west location.
        /// </summary>
        public Location SouthWest
        {
            get
            {
                return _SouthWest;
            }
            set
            {
                _SouthWest = value;
            }
        }
        /// <summary>
        /// The south value.
        /// </summary>
        public double South
        {
            get
            {
               // Edge properties go through the corner object itself, so they need a non-null
               // SouthWest; North and East likewise need a non-null NorthEast.
               return SouthWest.Lat;
            }
            set
            {
               // Changing South edits the shared SouthWest Location, so any other holder of that
               // Location sees the change.
               SouthWest.Lat = value;
            }
        }
        /// <summary>
        /// The west value.
        /// </summary>
        public double West
        {
            get
            {
               return SouthWest.Lng;
            }
            set
            {
               SouthWest.Lng = value;
            }
        }
        /// <summary>
        /// The north east location.
        /// </summary>
        public Location NorthEast
        {
            get
            {
               return _NorthEast;
            }
            set
            {
               _NorthEast = value;
            }
        }
        /// <summary>
        /// The north value.
        /// </summary>
        public double North
        {
            get
            {
               return NorthEast.Lat;
            }
            set
            {
               NorthEast.Lat = value;
            }
        }
        /// <summary>
        /// The east value.
        /// </summary>
        public double East
        {
            get
            {
               return NorthEast.Lng;
            }
            set
            {
               NorthEast.Lng = value;
            }
        }        
        /// <summary>
        /// A generated north west value.
        /// </summary>
        public Location NorthWest
        {
            get
            {
                // Returns a new Location each time, so changing it leaves the viewport untouched.
                // With north 10 and west 15, for example, it is new Location(10, 15).
                return new Location(this.North, this.West);
            }
        }
        /// <summary>
        /// A generated south east value.
        /// </summary>
        public Location SouthEast
        {
            get
            {
                return new Location(this.South, this.East);
            }
        }
        
        /// <summary>
        /// Both corners start as fresh Locations so the edge setters work on a default-constructed
        /// viewport.
        /// </summary>
        private Location _SouthWest = new Location();
        private Location _NorthEast = new Location();

        public ViewPort() : base()
        {
        }

        /// <summary>
        /// Takes north-east first and south-west second, and stores the given Location objects as
        /// they are, so later edits to them show through the viewport.
        /// </summary>
        public ViewPort(Location northeast, Location southwest) : base()
        {
            this.NorthEast = northeast;
            this.SouthWest = southwest;
        }

        /// <summary>
        /// Edges come in north, east, south, west order and are packed into the two corners.
        /// </summary>
        public ViewPort(double north, double east, double south, double west) : base()
        {
            this.NorthEast = new Location(north, east);
            this.SouthWest = new Location(south, west);
        }

        public void LoadXml( XmlNode xmlViewPort )
        {
            if(xmlViewPort == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlViewPort.ChildNodes )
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
                case "southwest":
                case "south_west":
                    // A whole corner element replaces the corner object, so edge values set
                    // earlier for that corner are lost. A south or west element that comes after
                    // it edits the new corner.
                    Location southwest = new Location();
                    southwest.LoadXml(element);
                    this.SouthWest = southwest;
                    return true;

                case "south":
                    Double dsouth = 0;
                    // Edge values parse with the invariant culture. An unparsable value is
                    // ignored, but the element still counts as known.
                    if(Double.TryParse(element.InnerText, NumberStyles.Any,CultureInfo.InvariantCulture,out dsouth)) this.South = dsouth;
            		return true;

                case "west":
                    Double dwest = 0;
                    if(Double.TryParse(element.InnerText, NumberStyles.Any,CultureInfo.InvariantCulture,out dwest)) this.West = dwest;
            		return true;

            	case "northeast":
            	case "north_east":
                    // Same as the south-west case: the north-east corner is replaced, so earlier
                    // north or east values are dropped.
                    Location northeast = new Location();
                    northeast.LoadXml(element);
                    this.NorthEast = northeast;
            		return true;

                case "north":
                    Double dnorth = 0;
                    if(Double.TryParse(element.InnerText, NumberStyles.Any,CultureInfo.InvariantCulture,out dnorth)) this.North = dnorth;
            		return true;

                case "east":
                    Double deast = 0;
                    if(Double.TryParse(element.InnerText, NumberStyles.Any,CultureInfo.InvariantCulture,out deast)) this.East = deast;
            		return true;
            	
            	// Comments are accepted so they are not traced as unknown elements.
            	case "#comment":
            		return true;                
            	
            	default:
            		return false;
            }
        }        
    }
}
