/*
 * Builds a directions query URL from route settings and turns the service reply into a Response
 * object. FullURL reads the output format, origin, destination, mode, waypoints, alternatives,
 * avoid option, language and sensor flag. It appends only those that differ from their defaults,
 * except sensor, which is always written. The Response property rebuilds the URL on each read,
 * calls CallResponse only when the URL has changed and caches the result. OutputFormats, Modes and
 * Avoids are lookup classes of named codes. Each keeps a static list of all its instances, which
 * its lookup method searches by name or code, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace ALBELOR.Net.GoogleAPI.Directions {
  public class Request {
    private   const  string      URL                          = "http://maps.google.com/maps/api/directions/";

              public OutputFormats OutputFormat { get { return _OutputFormat; } set { _OutputFormat = value; } }
              public Position      Origin       { get { return _Origin;       } set { _Origin = value;       } }
              public Position      Destination  { get { return _Destination;  } set { _Destination = value;  } }
              public Modes         Mode         { get { return _Mode;         } set { _Mode = value;         } }
              public PositionList  WayPoints    { get { return _WayPoints;    } set { _WayPoints = value;    } }
              public bool          Alternatives { get { return _Alternatives; } set { _Alternatives = value; } }
              public Avoids        Avoid        { get { return _Avoid;        } set { _Avoid = value;        } }
              public bool          Sensor       { get { return _Sensor;       } set { _Sensor = value;       } }
      
      /// <summary>
      /// CallResponse passes the reply only to Response.LoadXml, so with JSON the body does not
      /// load and the call gives null.
      /// </summary>
      private OutputFormats _OutputFormat  = OutputFormats.XML;
      private Position      _Origin       = null;
              public Position      _Destination  = null;
              public Modes         _Mode         = Modes.Driving;
      private PositionList         _WayPoints    = new PositionList();
              /// <summary>
              /// When set, the waypoints value starts with optimize:true| before the list codes.
              /// </summary>
              public bool             WayPointsOptimze = false;
              public bool          _Alternatives = false;
              public Avoids        _Avoid        = Avoids.None;
              /// <summary>
              /// Sent as the language parameter. Null or empty leaves it out.
              /// </summary>
              public string           Language     = "de";
      private bool          _Sensor       = false;

      /// <summary>
      /// Parameters follow the format code and '?' in a fixed order. Example: XML, origin code A,
      /// destination code B and defaults otherwise give
      /// xml?origin=A&amp;destination=B&amp;language=de&amp;sensor=false.
      /// </summary>
      public string FullURL { get {
      StringBuilder s = new StringBuilder();
      // A null format is reset to XML here, so reading the URL changes the property.
      if (OutputFormat == null) OutputFormat = OutputFormats.XML;
      	s.Append(OutputFormat.Code);
      	s.Append("?");
      if (Origin != null && !String.IsNullOrEmpty(Origin.Code)) {
      	s.Append("origin=");
      	s.Append(Origin.Code);
      	s.Append("&");
      	}
      if (Destination != null && !String.IsNullOrEmpty(Destination.Code)) {
      	s.Append("destination=");
      	s.Append(Destination.Code);
      	s.Append("&");
      	}
      // Driving is the service default, so it is not written. A null mode is also left out.
      if (Mode != null && Mode != Modes.Driving) {
      	s.Append("mode=");
      	s.Append(Mode.Code);
      	s.Append("&");
      	}
      if (WayPoints != null && WayPoints.Count > 0) {
      	s.Append("waypoints=");
      	if (WayPointsOptimze) s.Append("optimize:true|");
      	s.Append(WayPoints.Code);
      	s.Append("&");
      	}
      if (Alternatives) {
      	s.Append("alternatives=");
      	s.Append("true");
      	s.Append("&");
      	}
      // None has an empty code, so it is left out along with null.
      if (Avoid != null && Avoid != Avoids.None) {
      	s.Append("avoid=");
      	s.Append(Avoid.Code);
      	s.Append("&");
      	}
      if (!String.IsNullOrEmpty(Language)) {
      	s.Append("language=");
      	s.Append(Language);
      	s.Append("&");
      	}
      // This is always true once the format code is written. So sensor is always the last
      // parameter, in lowercase true or false, and the string never ends with '&'.
      if (s.Length > 0) {
      	s.Append("sensor=");
      	s.Append(Sensor.ToString().ToLower());
      	}
      	
      // The parameters go after the base address as they are; the codes are already in query form.
      if (s.Length > 0) return URL + s;
      else return null;
      }}

      /// <summary>
      /// URL and result of the last call. Response compares against these.
      /// </summary>
      private string _LastResponseCallURL = null;
      private Response _Response = null;
      public  Response Response { get {
      string url = this.FullURL;
      // A null from a failed call is stored with its URL too, so unchanged settings are not
      // retried until the URL changes.
      if (url != _LastResponseCallURL) {
      	_Response = CallResponse(url);
        _LastResponseCallURL = url;
        }
      return _Response;
      }}
      /// <summary>
      /// Passes a timeout of 10, which the next overload treats as seconds.
      /// </summary>
      public static Response CallResponse(string url) {
        return CallResponse(url, 10);
      }
      public static Response CallResponse(string url, int timeout) {
        try {
        	Trace.WriteLine("callresponse: " + url);
          WebRequest r = WebRequest.Create(url);
          // The timeout is given in seconds and converted to the milliseconds WebRequest.Timeout
          // expects, so 10 becomes 10000. Any exception, such as a network error, a timeout or an
          // error status from GetResponse, is traced and gives null.
          r.Timeout = timeout * 1000;
            HttpWebResponse response = (HttpWebResponse) r.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string xml = sr.ReadToEnd();
            sr.Close();

            Response res = new Response();
            // A body that is not valid XML gives null.
            if (!res.LoadXml(xml)) return null;

            return res;
        }
        catch (Exception e) {
            Trace.WriteLine(e.ToString());
            return null;
        }
      }
    }
  //OutputFormats
  public class OutputFormats {
    /// <summary>
    /// Registry of all instances, filled by the constructor. The static constructor adds JSON and
    /// XML first.
    /// </summary>
    public static List<OutputFormats> List;
    public static OutputFormats JSON;
    public static OutputFormats XML;

    private string _Name;
    private string _Code;
    public string Name { get { return _Name; } }
    public string Code { get { return _Code; } }

    static OutputFormats() {  
      JSON = new OutputFormats("JSON", "json");
      XML  = new OutputFormats("XML",  "xml");
      if(List == null) {
		    List = new List<OutputFormats>();
      }
    }
    public OutputFormats(string name, string code) {
      if(List == null) {
		    List = new List<OutputFormats>();
    	}
    	List.Add(this);
		_Name = name;
		_Code = code;
	}
    
    /// <summary>
    /// Returns the first match on name or code, ignoring case, so "Xml" gives XML. Null, empty or
    /// unknown text gives null.
    /// </summary>
    public static OutputFormats GetFormat(string formatname) {
      if (String.IsNullOrEmpty(formatname)) return null;
      
      foreach (OutputFormats o in List) {
        if (o == null) continue;
        if ((String.Compare(o.Name, formatname, true) == 0) || 
            (String.Compare(o.Code, formatname, true) == 0)) return o;
      }
      return null;
    }
      public override string ToString() {
        return this.Name;
      }
  } // OutputFormats
    
  //Modes
  public class Modes {
    /// <summary>
    /// Registry filled by the constructor in creation order: Driving, Walking, Bicycling, then any
    /// instances created elsewhere.
    /// </summary>
    public static List<Modes> List;
    public static Modes Driving;
    public static Modes Walking;
    public static Modes Bicycling;

    private string _Name;
    public string Name { get { return _Name; } }
    private string _Code;
    public string Code { get { return _Code; } }

    static Modes() {  
      Driving   = new Modes("Driving", "driving");
      Walking   = new Modes("Walking", "walking");
      Bicycling = new Modes("Bicycling", "bicycling");
      if(List == null) {
		    List = new List<Modes>();
      }
    }
    public Modes(string name, string code) {
      if(List == null) {
		    List = new List<Modes>();
    	}
    	List.Add(this);
		_Name = name;
		_Code = code;
	}
    
    /// <summary>
    /// Step also uses this to read travel_mode text. "WALKING" matches Walking by name or code. Any
    /// text that matches no entry gives null.
    /// </summary>
    public static Modes GetMode(string modename) {
      if (String.IsNullOrEmpty(modename)) return null;
      
      foreach (Modes m in List) {
        if (m == null) continue;
        if ((String.Compare(m.Name, modename, true) == 0) || 
            (String.Compare(m.Code, modename, true) == 0)) return m;
      }
      return null;
    }
      public override string ToString() {
        return this.Name;
      }
  }

    
  //Avoids
  public class Avoids {
    public static List<Avoids> List;
    public static Avoids None;
    public static Avoids Tolls;
    public static Avoids Highways;

    private string _Name;
    public string Name { get { return _Name; } }
    private string _Code;
    public string Code { get { return _Code; } }

    static Avoids() {  
      // None carries an empty code, which FullURL treats as no avoid parameter.
      None      = new Avoids("None", "");
      Tolls     = new Avoids("Tolls", "tolls");
      Highways  = new Avoids("Highways", "highways");
      if(List == null) {
		    List = new List<Avoids>();
      }
    }
    public Avoids(string name, string code) {
      if(List == null) {
		    List = new List<Avoids>();
    	}
    	List.Add(this);
		_Name = name;
		_Code = code;
	}
    
    /// <summary>
    /// Matches on name or code, ignoring case. Empty input returns null at once, so None can only
    /// be found by its name, not by its empty code.
    /// </summary>
    public static Avoids GetAvoid(string avoidname) {
      if (String.IsNullOrEmpty(avoidname)) return null;
      
      foreach (Avoids a in List) {
        if (a == null) continue;
        if ((String.Compare(a.Name, avoidname, true) == 0) || 
            (String.Compare(a.Code, avoidname, true) == 0)) return a;
      }
      return null;
    }
      public override string ToString() {
        return this.Name;
      }
  }

}
