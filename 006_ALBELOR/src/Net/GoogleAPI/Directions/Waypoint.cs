/*
 * Holds a waypoint read from XML: its location, a step index and a step interpolation value.
 * LoadXml feeds each child to the virtual LoadXmlElements in the same pattern as Route and Step,
 * tracing any name it does not handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace ALBELOR.Net.GoogleAPI.Directions {
  public class Waypoint {
      private Location   _Location          = null; public Location   Location          { get { return _Location;          } set { _Location = value;          } }
      /// <summary>
      /// Stays 0 when there is no step_index element or its text is not a non-negative whole
      /// number.
      /// </summary>
      private uint     _StepIndex         = 0; public uint     StepIndex         { get { return _StepIndex;         } set { _StepIndex = value;         } }
      private double      _StepInterpolation   = 0; public double      StepInterpolation { get { return _StepInterpolation; } set { _StepInterpolation = value; } }

    // ctor
    public Waypoint() {}
      
    //http://code.google.com/intl/de-DE/apis/maps/documentation/directions/
    public void LoadXml(XmlNode xmlWaypoint) {
      if (xmlWaypoint == null) return;

      // children
        foreach (XmlNode e in xmlWaypoint.ChildNodes) {
      	if (!LoadXmlElements(e.Name, e)) {
	      	string warning = this.GetType().FullName + " unknown Element '" + e.Name + "'";
      		Trace.WriteLine(warning); 
      	}
      }
    }
      
    protected virtual bool LoadXmlElements(string name, XmlNode element) {
      switch (name.ToLower()) {

        case "location":
          Location l = new Location();
          l.LoadXml(element);
          _Location = l;
          return true;
          
        case "step_index":
        case "stepindex":
          UInt32 ul = 0;
          if (UInt32.TryParse(element.InnerText, out ul)) _StepIndex = ul;
          return true;
          
        case "step_interpolation":
        case "stepinterpolation":
          Double d = 0;
          // Parsed with the invariant culture, so "0.25" reads as 0.25 under any locale. Text that
          // does not parse leaves the earlier value.
          if (Double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) _StepInterpolation = d;
          return true;

        // comment
        case "#comment":
          return true;
      } // switch
      return false;
      } // LoadXmlElements
      public override string ToString() {
        return "Waypoint stepindex='" + this.StepIndex.ToString() + "'";
      }  
  } // Waypoint

  /// <summary>
  /// Named list type for waypoints, with the three usual List constructors.
  /// </summary>
  public class WaypointList : List<Waypoint> {
    public WaypointList() {}
    public WaypointList(IEnumerable<Waypoint> collection) : base(collection) {}
    public WaypointList(int capacity) : base(capacity) {}
  } // WaypointList

} // ALBELOR.Net.GoogleAPI.Directions
