/*
 * Holds a parsed directions reply: its status and the routes it contains. LoadXml(string) parses
 * the text and passes the root element to LoadXml(XmlNode). That method checks that the root is
 * DirectionsResponse, then walks its children, mapping status text through
 * ResponseStatus.GetStatus and building a Route for each route element. ResponseStatus is a lookup
 * class of status codes, kept in a static list like the other code classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using ALBELOR.Sys;

namespace ALBELOR.Net.GoogleAPI.Directions {
  public class Response {
      private ResponseStatus  _Status    = null;
    public ResponseStatus  Status    { get { return _Status;    } }
      private RouteList       _RouteList = null;
    public RouteList       RouteList { get { return _RouteList; } }
    /// <summary>
    /// The list stays null until the first route element is read, so these accessors treat null
    /// like an empty list: count 0, no routes, and null for the first and last route.
    /// </summary>
    public int             RoutesCount { get {
		  RouteList l = this.RouteList;
		  if (l == null) return 0;
		  else         return l.Count;
		  }}
    public bool               HasRoutes { get {
		  RouteList l = this.RouteList;
		  return (l != null) && (l.Count != 0);
		  }}
    public Route             FirstRoute { get {
		  RouteList l = this.RouteList;
		  if ((l == null) || (l.Count == 0)) return null;
		  return l[0];
		  }}
    public Route              LastRoute { get {
		  RouteList l = this.RouteList;
		  if ((l == null) || (l.Count == 0)) return null;
		  return l[l.Count - 1];
		  }}

    //http://code.google.com/intl/de-DE/apis/maps/documentation/directions/
    public bool LoadXml(string xmltext) {
      XmlPosDocument doc = new XmlPosDocument();
      // With no resolver, the parser does not fetch external references named in the text.
      doc.XmlResolver = null;
      // Text that fails to parse is traced and gives false, which CallResponse turns into a null
      // response.
      try { doc.LoadXml(xmltext); }
      catch (Exception e) {
		  Trace.WriteLine(e.ToString());
      	return false;
      	}
      return LoadXml(doc.DocumentElement);
      }
    /// <summary>
    /// Returns true once the root name matches, whether or not a status or routes were found.
    /// Calling it again on the same object adds routes to those already loaded and overwrites the
    /// status.
    /// </summary>
    public bool LoadXml(XmlNode xmlDirectionsResponse) {
      if (xmlDirectionsResponse == null) return false;
      // Root
      if (String.Compare(xmlDirectionsResponse.Name, "DirectionsResponse", true) != 0) {
          Trace.WriteLine("wrong root element '" + xmlDirectionsResponse.Name + "' != 'DirectionsResponse'");
          return false;
      }
      
      // Child names are compared in lower case, so Status and status both count. Other elements
      // are ignored without a trace.
      foreach (XmlNode e in xmlDirectionsResponse.ChildNodes) {
        switch (e.Name.ToLower()) {
          case "status":
              // Unknown status text gives a null status rather than failing the load.
              _Status = ResponseStatus.GetStatus(e.InnerText);
              break;

          case "route":
              // The route keeps a link back to this response.
              Route r = new Route(this);
              r.LoadXml(e);
              if (_RouteList == null) _RouteList = new RouteList();
              _RouteList.Add(r);
              break;
      }} // foreach
      
      return true;
    } // LoadXml
  } // Response

  // ResponseStatus
  public class ResponseStatus {
    public static List<ResponseStatus> List;

    public static ResponseStatus OK;
    public static ResponseStatus ZERO_RESULTS;
    public static ResponseStatus MAX_WAYPOINTS_EXCEEDED;
    public static ResponseStatus INVALID_REQUEST;
    public static ResponseStatus OVER_QUERY_LIMIT;
    public static ResponseStatus REQUEST_DENIED;
    public static ResponseStatus UNKNOWN_ERROR;
    
    private string _Name;
    public string Name { get { return _Name; } }
    private string _Code;
    public string Code { get { return _Code; } }
    
    static ResponseStatus() {
      OK        = new ResponseStatus("OK", "OK");
      ZERO_RESULTS = new ResponseStatus("ZERO RESULTS", "ZERO_RESULTS");
      MAX_WAYPOINTS_EXCEEDED = new ResponseStatus("MAX WAYPOINTS EXCEEDED", "MAX_WAYPOINTS_EXCEEDED");
      INVALID_REQUEST = new ResponseStatus("INVALID REQUEST", "INVALID_REQUEST");
      OVER_QUERY_LIMIT = new ResponseStatus("OVER QUERY LIMIT", "OVER_QUERY_LIMIT");
      REQUEST_DENIED = new ResponseStatus("REQUEST DENIED", "REQUEST_DENIED");
      UNKNOWN_ERROR = new ResponseStatus("UNKNOWN ERROR", "UNKNOWN_ERROR");
      if(List == null) {
		    List = new List<ResponseStatus>();
      }
    } // static ResponseStatus
    public ResponseStatus(string name, string code) {
      if(List == null) {
		    List = new List<ResponseStatus>();
    	}
    	List.Add(this);
		_Name = name;
		_Code = code;
	}
    
    /// <summary>
    /// Matches name or code, ignoring case, so both ZERO_RESULTS and ZERO RESULTS give
    /// ZERO_RESULTS. Any other text gives null.
    /// </summary>
    public static ResponseStatus GetStatus(string statusname) {
      if (String.IsNullOrEmpty(statusname)) return null;
      
      foreach (ResponseStatus r in List) {
        if (r == null) continue;
        if ((String.Compare(r.Name, statusname, true) == 0) || 
            (String.Compare(r.Code, statusname, true) == 0)) return r;
      }
      return null;
    } // GetStatus
    
      public override string ToString() {
        return Name;
      }
  } // ResponseStatus

} // ALBELOR.Net.GoogleAPI.Directions
