using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace ALBELOR.Net.GoogleAPI.Directions {
  public class Route {
    // links
    private Response     _Response = null;   public Response        Response        { get { return this._Response;        } set { this._Response = value;        } }

    private string        _Summary       = null; public string           Summary       { get { return _Summary;       } set { _Summary = value;       } }
    private LegList       _LegList       = new LegList(); public LegList          LegList       { get { return _LegList;       } set { _LegList = value;       } }
    /// <summary>
    /// LegsCount and HasLegs treat a null list like an empty one.
    /// </summary>
    public  int           LegsCount      { get {
		  LegList l = this.LegList;
		  if (l == null) return 0;
		  else         return l.Count;
		  }}
    public  bool          HasLegs      { get {
		  LegList l = this.LegList;
		  return (l != null) && (l.Count != 0);
		  }}
    /// <summary>
    /// An empty list gives null.
    /// </summary>
    public  Leg           FirstLeg     { get {
		  LegList l = this.LegList;
		  if ((l != null) && (l.Count == 0)) return null;
		  return l[0];
		  }}
    public  Leg           LastLeg      { get {
		  LegList l = this.LegList;
		  if ((l != null) && (l.Count == 0)) return null;
		  return l[l.Count - 1];
		  }}
    private string        _Copyright     = null; public string          Copyright     { get { return _Copyright;     } set { _Copyright = value;     } }
    private Polyline      _OverviewPolyline = null;        public Polyline       OverviewPolyline { get { return _OverviewPolyline; } set { _OverviewPolyline = value; } }
    /// <summary>
    /// Holds the index from each waypoint_index or waypoint_order element, one entry per element,
    /// in reading order.
    /// </summary>
    private List<uint>    _WayPointIndexList = new List<uint>();  public List<uint>  WayPointIndexList { get { return _WayPointIndexList; } set { _WayPointIndexList = value; } }
    private List<string>  _WarningList  = new List<string>();  public List<string>   WarningList  { get { return _WarningList;  } set { _WarningList = value;  } }
    /// <summary>
    /// Builds a new Duration on every read by adding up the legs' Value fields, skipping legs
    /// without a duration. Legs of 600 and 900 give 1500. No legs gives a Duration as newly
    /// constructed.
    /// </summary>
    public  Duration      Duration      { get {
      Duration d = new Duration();
      if ((this.LegList != null) && (this.LegList.Count > 0)) {
      	foreach (Leg l in this.LegList) {
	      	if (l.Duration != null)	d.Value += l.Duration.Value;
      		}
      	}
      return d;
      }}
    /// <summary>
    /// Summed the same way as Duration: a new object on each read, with each leg's distance Value
    /// added.
    /// </summary>
    public  Distance      Distance      { get {
      Distance d = new Distance();
      if ((this.LegList != null) && (this.LegList.Count > 0)) {
      	foreach (Leg l in this.LegList) {
      		if (l.Distance != null) d.Value += l.Distance.Value;
      		}
      	}
      return d;
      }}

    public Route(Response response) {
      this._Response = response;
    }
      
    //http://code.google.com/intl/de-DE/apis/maps/documentation/directions/
    public void LoadXml(XmlNode xmlRoute) {
	  if (xmlRoute == null) return;

      // children
      foreach (XmlNode e in xmlRoute.ChildNodes) {
      	// Unrecognised children are only traced, and reading goes on with the next child.
      	if (!LoadXmlElements(e.Name, e)) {
	      	string warning = this.GetType().FullName + " unknown Element '" + e.Name + "'";
      		Trace.WriteLine(warning); 
      	}
      }
    }
      
    /// <summary>
    /// Names are compared in lower case, and several spellings map to one field. Every matched
    /// element returns true, including comments, so only unlisted names are reported.
    /// </summary>
    protected virtual bool LoadXmlElements(string name, XmlNode element) {
      switch (name.ToLower()) {

        case "summary":
          _Summary = element.InnerText;
          return true;
          
        case "leg":
          // Each leg element adds one leg in document order, so FirstLeg and LastLeg follow that
          // order.
          Leg l = new Leg(this);
          l.LoadXml(element);
          if (_LegList == null) _LegList = new LegList();
          _LegList.Add(l);
          return true;
          
        case "copyright":
        case "copyrights":
          _Copyright = element.InnerText;
          return true;
          
        case "overview_polyline":
        case "overviewpolyline":
        case "overview_path":
        case "overviewpath":
          Polyline p = new Polyline();
          p.LoadXml(element);
          _OverviewPolyline = p;
          return true;
          
        case "waypoint_index":
        case "waypoint_order":
          // Text that is not a non-negative whole number is skipped, but the element still counts
          // as known.
          UInt32 index = 0;
          if (_WayPointIndexList == null) _WayPointIndexList = new List<uint>();
          if (UInt32.TryParse(element.InnerText, out index)) _WayPointIndexList.Add(index);
          return true;
          
        // Each warnings element adds its whole inner text as one entry.
        case "warnings":
          if (_WarningList == null) _WarningList = new List<string>();
          _WarningList.Add(element.InnerText);
          return true;

        // comment
        case "#comment":
          return true;
      } // switch
      return false;
      } // LoadXmlElements
      public override string ToString() {
        return "Route summary='" + this.Summary + "'";
      }  
  } // Route

  /// <summary>
  /// Named list type for routes, with the three usual List constructors.
  /// </summary>
  public class RouteList : List<Route> {
    public RouteList() {}
    public RouteList(IEnumerable<Route> collection) : base(collection) {}
    public RouteList(int capacity) : base(capacity) {}
  } // RouteList
} // ALBELOR.Net.GoogleAPI.Directions
