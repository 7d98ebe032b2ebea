/*
 * Holds an encoded polyline as point and level strings read from an XML node, and decodes the
 * points into a LocationList on first access through PointDecoder. Setting Points or Levels to a
 * different value replaces the cached list with an empty one, so the next LocationList read
 * decodes again.
 */
namespace ALBELOR.Net.GoogleAPI.Directions
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    ///  A polyline object.
    /// </summary>
    public class Polyline
    {
        /// <summary>
        /// The points of the polyline.
        /// </summary>
        public string Points
        {
            get
            {
               return _Points;
            }
            set
            {
                // Only a changed value discards the decoded list; assigning the same string keeps
                // the cached locations.
                if(_Points != value) _LocationList = new LocationList();
                _Points = value;
            }
        }
        /// <summary>
        /// The levels of the polyline.
        /// </summary>
        public string Levels
        {
            get
            {
               return _Levels;
            }
            set
            {
                if(_Levels != value) _LocationList = new LocationList();
                _Levels = value;
            }
        }
        /// <summary>
        /// The decoded point list.
        /// </summary>
        public LocationList LocationList
        {
            get
            {
                // An empty list counts as not yet decoded, so decoding runs on every read while
                // the list stays empty and Points is non-empty. With null or empty Points, the
                // stored list is returned as it is.
                if( _LocationList == null || _LocationList.Count == 0 )
                {
                    if( !String.IsNullOrEmpty(this.Points ) ) _LocationList = PointDecoder.Decode( this.Points );
                }
                return _LocationList;
            }
        }
        
        private string _Points = null;
        private string _Levels = null;
        /// <summary>
        /// Cache of the decoded points. Because it is public, outside code can replace it directly
        /// without going through the resets in the setters.
        /// </summary>
        public LocationList _LocationList = new LocationList();
        
        public Polyline() : base()
        {
        }

        public void LoadXml( XmlNode xmlPolyline )
        {
            if(xmlPolyline == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlPolyline.ChildNodes )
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
            	case "points":
            	    // Assigns through the property setters so that new strings from the XML reset
            	    // the decoded cache.
            	    Points = element.InnerText;
            		return true;
            	
            	case "levels":
            	    Levels = element.InnerText;
            		return true;
            	
            	case "#comment":
            		return true;                
            	
            	default:
            		return false;
            }
        }

        public override string ToString()
        {
            return "polyline points='" + this.Points + "'";
        }
    }
}
