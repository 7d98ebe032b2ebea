/*
 * Represents one leg of a route built from an XML node. LoadXml passes each child node to
 * LoadXmlElements, which creates Step, Duration, Distance, Location and Waypoint objects, lets
 * each load its own sub-node, and stores them. Steps are appended to StepList in document order
 * and receive this leg as their owner; the leg in turn keeps the Route passed to its constructor.
 * The step accessors tolerate a null or empty list by returning 0, false or null.
 */
namespace ALBELOR.Net.GoogleAPI.Directions
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    ///  A leg object.
    /// </summary>
    public class Leg
    {
        /// <summary>
        /// The parent route object.
        /// </summary>
        public Route Route
        {
            get
            {
                return _Route;
            }
            set
            {
                _Route = value;
            }
        }
    
        /// <summary>
        /// The steps to go.
        /// </summary>
        public StepList StepList
        {
            get
            {
                return _StepList;
            }
            set
            {
                _StepList = value;
            }
        }
        /// <summary>
        /// The numbers of the steps to go.
        /// </summary>
        public int StepsCount
        {
            get
            {
                StepList stepl = this.StepList;
                // StepList has a public setter and may be null, so the count falls back to 0
                // instead of throwing.
                if ( stepl == null ) return 0;
                return stepl.Count;
            }
        }
        /// <summary>
        /// True, if the leg has a step to go.
        /// </summary>
        public bool HasSteps
        {
            get
            {
                StepList stepl = this.StepList;
                return ( stepl != null && stepl.Count != 0 );
            }
        }
        
        /// <summary>
        /// The first step to go.
        /// </summary>
        public Step FirstStep
        {
            get
            {
                StepList stepl = this.StepList;
                // Returns null rather than throwing when there are no steps; with a single step,
                // FirstStep and LastStep are the same object.
                if( stepl == null || stepl.Count == 0 ) return null;
                return stepl[0];
            }
        }
        /// <summary>
        /// The last step to go.
        /// </summary>
        public Step LastStep
        {
            get
            {
                StepList stepl = this.StepList;
                if( stepl == null || stepl.Count == 0 ) return null;
                // The last index is Count - 1, e.g. index 2 when there are three steps.
                return stepl[ stepl.Count - 1 ];
            }
        }
         
        /// <summary>
        /// The duration of the leg.
        /// </summary>
        public Duration Duration
        {
            get
            {
               return _Duration;
            }
            set
            {
               _Duration = value;
            }
        }
        /// <summary>
        /// The distance of the leg.
        /// </summary>
        public Distance Distance
        {
            get
            {
               return _Distance;
            }
            set
            {
               _Distance = value;
            }
        }
        /// <summary>
        /// The start location of the leg.
        /// </summary>
        public Location StartLocation
        {
            get
            {
               return _StartLocation;
            }
            set
            {
               _StartLocation = value;
            }
        }
        /// <summary>
        /// The end location of the leg.
        /// </summary>
        public Location EndLocation
        {
            get
            {
               return _EndLocation;
            }
            set
            {
               _EndLocation = value;
            }
        }
        /// <summary>
        /// The start address of the leg.
        /// </summary>
        public string StartAddress
        {
            get
            {
               return _StartAddress;
            }
            set
            {
               _StartAddress = value;
            }
        }
        /// <summary>
        /// The end address of the leg.
        /// </summary>
        public string EndAddress
        {
            get
            {
               return _EndAddress;
            }
            set
            {
               _EndAddress = value;
            }
        }
        /// <summary>
        /// The via waypoint on the leg.
        /// </summary>
        public Waypoint ViaWaypoint
        {
            get
            {
               return _ViaWaypoint;
            }
            set
            {
               _ViaWaypoint = value;
            }
        }
        
        private Route _Route = null;
        /// <summary>
        /// A new leg starts with an empty step list and blank Duration and Distance objects, so
        /// these are non-null until a setter replaces them. Locations, addresses and the waypoint
        /// stay null until they are loaded.
        /// </summary>
        private StepList _StepList = new StepList();
        private Duration _Duration = new Duration();
        private Distance _Distance = new Distance();
        private Location _StartLocation = null;
        private Location _EndLocation = null;
        private string _StartAddress = null;
        private string _EndAddress = null;
        private Waypoint _ViaWaypoint = null;
        
        /// <summary>
        /// The route is only stored; the leg is not added to any list of that route here.
        /// </summary>
        public Leg(Route route) : base()
        {
            _Route = route;
        }

        public void LoadXml( XmlNode xmlLeg )
        {
            if(xmlLeg == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlLeg.ChildNodes )
            {
                // Unrecognised children are traced and skipped, so loading continues past them.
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
            // Names are lower-cased before matching, so case does not matter, and several fields
            // accept both an underscore and a joined spelling.
            switch ( name.ToLower() )
            {
            	case "step":
                    // Each step element becomes a new Step that refers back to this leg and is
                    // appended. Calling LoadXml twice therefore accumulates steps rather than
                    // replacing them.
                    Step step = new Step(this);
                    step.LoadXml(element);
                    // Recreates the list if a caller has set StepList to null.
                    if (_StepList == null) _StepList = new StepList();
                    _StepList.Add(step);
            		return true;
            	                	
            	case "duration":
                    Duration duration = new Duration();
                    duration.LoadXml(element);
                    // A later duration element replaces an earlier one; the same last-one-wins
                    // rule holds for distance, both locations, both addresses and the waypoint.
                    _Duration = duration;
            		return true;
                	
            	case "distance":
                    Distance distance = new Distance();
                    distance.LoadXml(element);
                    _Distance = distance;
            		return true;
                	
            	case "start_location":
            	case "startlocation":
                    Location startlocation = new Location();
                    startlocation.LoadXml(element);
                    _StartLocation = startlocation;
            		return true;
                	
            	case "end_location":
            	case "endlocation":
                    Location endlocation = new Location();
                    endlocation.LoadXml(element);
                    _EndLocation = endlocation;
            		return true;
                	
            	case "start_address":
            	case "startaddress":
            		_StartAddress = element.InnerText;
            		return true;
            	
            	case "end_address":
            	case "endaddress":
                    _EndAddress = element.InnerText;
            		return true;
            	
            	case "via_waypoint":
            	// Both spellings fill the single ViaWaypoint, so when several such elements appear
            	// only the last one is kept.
            	case "waypoint":
                    Waypoint viawaypoint = new Waypoint();
                    viawaypoint.LoadXml(element);
                    _ViaWaypoint = viawaypoint;
            		return true;
            	
            	case "#comment":
            		return true;                
            	
            	default:
            		return false;
            }
        }

        public override string ToString()
        {
            return "Leg steps='" + this.StepList.Count.ToString() + "'";
        }
    }
}
