/*
 * Represents one step of a leg and reads it from its XML element in the same way as Route: LoadXml
 * passes each child to the virtual LoadXmlElements and traces any name it returns false for. Mode
 * text is resolved through Modes.GetMode. Duration, distance, the locations and the polyline are
 * each read by their own class into a new object. The HTML instruction text is kept as is. Each
 * step links back to the leg passed to its constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace ALBELOR.Net.GoogleAPI.Directions {
  public class Step {
    // links
    private Leg      _Leg = null;       public Leg      Leg      { get { return this._Leg;      } set { this._Leg = value;      } }
    // props
    private Modes    _TravelMode = Modes.Driving; public Modes    TravelMode    { get { return _TravelMode;    } set { _TravelMode = value;    } }
    /// <summary>
    /// Duration and distance start as new objects, so they are not null before loading. A matching
    /// element replaces them.
    /// </summary>
    private Duration _Duration = new Duration(); public Duration Duration { get { return _Duration; } set { _Duration = value; } }
    private Distance _Distance = new Distance(); public Distance Distance { get { return _Distance; } set { _Distance = value; } }
    // node
    private Location   _StartLocation = null; public Location   StartLocation   { get { return _StartLocation;   } set { _StartLocation = value;   } }
    private Location   _EndLocation = null;     public Location   EndLocation     { get { return _EndLocation;     } set { _EndLocation = value;     } }
    private Polyline _Polyline = null;        public Polyline Polyline        { get { return _Polyline;        } set { _Polyline = value;        } }
    private string     _HtmlInstructions = null;  public string     HtmlInstructions  { get { return _HtmlInstructions;  } set { _HtmlInstructions = value;  } }

    public Step(Leg leg) {
      this._Leg = leg;
    }
      
    //http://code.google.com/intl/de-DE/apis/maps/documentation/directions/
    public void LoadXml(XmlNode xmlStep) {
	  if (xmlStep == null) return;

      // children
      foreach (XmlNode e in xmlStep.ChildNodes) {
      	if (!LoadXmlElements(e.Name, e)) {
	      	string warning = this.GetType().FullName + " unknown Element '" + e.Name + "'";
      		Trace.WriteLine(warning); 
      	}
      }
    }
      
    protected virtual bool LoadXmlElements(string name, XmlNode element) {
      switch (name.ToLower()) {

        case "mode":
        case "travel_mode":
        case "travelmode":
          // Unknown mode text sets TravelMode to null, which ToString handles.
          _TravelMode = Modes.GetMode(element.InnerText);
          return true;
          
        case "duration":
          // A new object is made for each element, so a repeated element replaces the earlier
          // value instead of adding to it.
          Duration d = new Duration();
          d.LoadXml(element);
          _Duration = d;
          return true;
          
        case "distance":
          Distance di = new Distance();
          di.LoadXml(element);
          _Distance = di;
          return true;

        // Start and end locations are each read into a new Location, so a repeated element
        // replaces the earlier one.
        case "start_location":
        case "startlocation":
          Location l = new Location();
          l.LoadXml(element);
          _StartLocation = l;
          return true;
          
        case "end_location":
        case "endlocation":
          Location ll = new Location();
          ll.LoadXml(element);
          _EndLocation = ll;
          return true;
          
        case "polyline":
          Polyline p = new Polyline();
          p.LoadXml(element);
          _Polyline = p;
          return true;
          
        case "html_instructions":
        case "htmlinstructions":
        case "html_instruction":
        case "htmlinstruction":
          // InnerText returns the text with XML entities decoded, so escaped markup in the
          // instructions comes back as tags.
          _HtmlInstructions = element.InnerText;
          return true;

        // comment
        case "#comment":
          return true;
      } // switch
      return false;
      } // LoadXmlElements
      public override string ToString() {
        // Prints the mode code, for example Step travelmode='walking', or just Step when no mode
        // is known.
        if (this.TravelMode != null) return "Step travelmode='" + this.TravelMode.Code + "'";
        else return "Step";
      }  
  } // Step

  public class StepList : List<Step> {
    public StepList() {}
    public StepList(IEnumerable<Step> collection) : base(collection) {}
    public StepList(int capacity) : base(capacity) {}
  } // StepList

} // ALBELOR.Net.GoogleAPI.Directions
