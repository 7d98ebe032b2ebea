/*
 * Builds a query URL for the chart image service from a PieChart's settings, and loads the image
 * it returns. FullURL reads each property and appends one key=value pair for each option that is
 * set. The Image property rebuilds that URL on every read and fetches a new image only when the
 * URL differs from the last one fetched. Charttypes supplies the codes for the cht parameter. Its
 * instances register themselves in a shared list that GetCharttype searches by name or code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using ALBELOR.Imaging;
using Image = ALBELOR.Imaging.Image;

namespace ALBELOR.Net.GoogleAPI.Chart {
  //http://code.google.com/intl/de-DE/apis/chart/
  public class PieChart {
    /// <summary>
    /// Base address. FullURL appends the parameter string directly after the question mark.
    /// </summary>
    private   const  string      URL = "http://chart.apis.google.com/chart?";

              public Charttypes  Charttype     { get { return _Charttype;     } set { _Charttype = value;     } }
              public Size        Size          { get { return _Size;          } set { _Size = value;          } }
              public Color       Color         { get { return _Color;         } set { _Color = value;         } }
              public List<string>   Labels        { get { return _Labels;        } set { _Labels = value;        } }
              public List<string>   Legends       { get { return _Legends;       } set { _Legends = value;       } }
              public string         Title         { get { return _Title;         } set { _Title = value;         } }
              public Color       TitleColor    { get { return _TitleColor;    } set { _TitleColor = value;    } }
              public float       TitleFontSize { get { return _TitleFontSize; } set { _TitleFontSize = value; } }
              public List<double>   Data          { get { return _Data;          } set { _Data = value;          } }

      /// <summary>
      /// Defaults are the plain pie kind, 100x100 pixels, no slice colour, a black title with no
      /// size and empty lists, so a new chart already yields cht and chs.
      /// </summary>
      private Charttypes _Charttype     = Charttypes.P;
      private Size       _Size          = new Size(100, 100);
      private Color      _Color         = Color.Empty;
      private List<string>  _Labels        = new List<string>();
      private List<string>  _Legends       = new List<string>();
      private string        _Title         = null;
      private Color      _TitleColor    = Color.Black;
      private float      _TitleFontSize = 0;
      private List<double>  _Data          = new List<double>();
      /// <summary>
      /// URL of the last image fetch and its result. Image compares the current URL with this one
      /// to decide whether to fetch again.
      /// </summary>
      private string        _LastImageCallURL = null;
      private Image         _Image         = null;


    /// <summary>
    /// Appends in a fixed order: kind, size, colour, title, title format, data, labels, legends.
    /// Each pair ends with '&amp;', so the result ends with a trailing '&amp;'. Example: a default
    /// chart with Data 30 and 70 gives ...?cht=p&amp;chs=100x100&amp;chd=t:30,70&amp;.
    /// </summary>
    public string FullURL { get {
      StringBuilder s = new StringBuilder();

      s.Append("cht=");
      s.Append(Charttype.Code);
      s.Append("&");

      // Size.IsEmpty is true only when width and height are both zero. For example, 250x100 gives
      // chs=250x100.
      if (!Size.IsEmpty) {
        s.Append("chs=");
        s.Append(Size.Width.ToString());
        s.Append("x");
        s.Append(Size.Height.ToString());
        s.Append("&");
      }
      if (Color != Color.Empty) {
        s.Append("chco=");
        // The chart API takes the colour as six hex digits RRGGBB, e.g. "1E90FF".
        s.Append((Color.ToArgb() & 0xFFFFFF).ToString("X6"));
        s.Append("&");
      }

      // Title + Title color + fontsize
      if (!String.IsNullOrEmpty(Title)) {
        // Leading and trailing blanks are trimmed, each line break becomes '|' and each space
        // becomes '+'. So "Top sellers", a line break and "East" become Top+sellers|East.
        s.Append("chtt=");
        s.Append(Title.Trim().Replace(Environment.NewLine, "|").Replace(" ", "+"));
        s.Append("&");

        // Title color and font size
        string titleFormat = null;
        // Black counts as the default and is left out. Red with size 12 gives chts=FF0000,12.
        // Black with size 12 gives chts=12. Black with no size writes no chts at all.
        if ((TitleColor != Color.Empty) && (TitleColor != Color.Black)) {
          titleFormat = (TitleColor.ToArgb() & 0xFFFFFF).ToString("X6");
        }
        if (TitleFontSize > 0) {
          if (titleFormat != null) titleFormat += "," + TitleFontSize.ToString(CultureInfo.InvariantCulture);
          else titleFormat = TitleFontSize.ToString(CultureInfo.InvariantCulture);
        }
        if (titleFormat != null) {
          s.Append("chts=");
          s.Append(titleFormat);
          s.Append("&");
        }
      }

      // Data
      if ((Data != null) && (Data.Count > 0)) {
        s.Append("chd=t:");

        // Values are written with the invariant culture and joined with commas, so 12.5 stays 12.5
        // rather than 12,5 under a comma-decimal locale.
        StringBuilder data = new StringBuilder();
        foreach (double d in Data) {
          if (data.Length > 0) data.Append(",");
          data.Append(d.ToString(CultureInfo.InvariantCulture));
        }
        s.Append(data);

        s.Append("&");
      }

      // Slice Labels
      if ((Labels != null) && (Labels.Count > 0)) {
        s.Append("chl=");

        StringBuilder labels = new StringBuilder();
        foreach(string l in Labels) {
          if (labels.Length > 0) labels.Append("|");
          // The separator is added before the emptiness test. So an empty label that follows a
          // written one leaves an empty field: A, empty, C gives A||C. A label with no text adds
          // no text of its own.
          if (String.IsNullOrEmpty(l)) continue;
          labels.Append(l.Replace(" ", "+"));
        }
        s.Append(labels);

        s.Append("&");
      }

      // Legends
      if ((Legends != null) && (Legends.Count > 0)) {
        s.Append("chdl=");

        StringBuilder legends = new StringBuilder();
        foreach(string l in Legends) {
          if (legends.Length > 0) legends.Append("|");
          // Joined the same way as the labels, and written to chdl.
          if (String.IsNullOrEmpty(l)) continue;
          legends.Append(l.Replace(" ", "+"));
        }
        s.Append(legends);

        s.Append("&");
      }

      // Never null in practice, since cht is always appended; the parameters follow the base
      // address as they are, as in the directions request.
      if (s.Length > 0) return URL + s;
      else return null;
    }}
      
    /// <summary>
    /// Fetches only when the URL has changed and the size is not empty. With an empty size, the
    /// previous image (or null) is returned and the stored URL is left unchanged. A null from a
    /// failed fetch is stored with its URL, so the same settings are not fetched again.
    /// </summary>
    public Image Image { get {
    string url = this.FullURL;
      if (url != _LastImageCallURL) {
      	if (!Size.IsEmpty) {
     		_Image = CallImage(url);
        	_LastImageCallURL = url;
        	}
      }
    return _Image;
    }}
    /// <summary>
    /// Passes 1000 as the timeout to the two-argument overload.
    /// </summary>
    public static Image CallImage(string url) {
      return CallImage(url, 1000);
    }
    public static Image CallImage(string url, int timeout) {
      // The QR code request loads its images the same way; any failure gives null.
      return QRCode.CallImage(url, timeout);
    }
  }
    
  //Charttypes
  public class Charttypes {
    /// <summary>
    /// Shared registry of every Charttypes instance, in creation order. The public constructor adds
    /// to it, so GetCharttype also finds instances created outside this class.
    /// </summary>
    public static List<Charttypes> List;
    public static Charttypes P;
    public static Charttypes P3;
    public static Charttypes PC;

    private string _Name;
    public string Name { get { return _Name; } }
    private string _Code;
    public string Code { get { return _Code; } }

    /// <summary>
    /// The constructor registers each of the three instances and creates the list on first use, so
    /// the null check that follows only matters if no instance were created.
    /// </summary>
    static Charttypes() {  
      P   = new Charttypes("P", "p");
      P3  = new Charttypes("P3", "p3");
      PC  = new Charttypes("PC", "pc");
      if(List == null) {
		    List = new List<Charttypes>();
      }
    }
    public Charttypes(string name, string code) {
      if(List == null) {
		    List = new List<Charttypes>();
    	}
    	List.Add(this);
		_Name = name;
		_Code = code;
	}
    
    /// <summary>
    /// Returns the first registered entry whose name or code equals the text, ignoring case. "p3"
    /// and "P3" both give P3. Null or empty text, or no match, gives null.
    /// </summary>
    public static Charttypes GetCharttype(string charttypename) {
      if (String.IsNullOrEmpty(charttypename)) return null;
      
      foreach (Charttypes c in List) {
        if (c == null) continue;
        if ((String.Compare(c.Name, charttypename, true) == 0) || 
            (String.Compare(c.Code, charttypename, true) == 0)) return c;
      }
      return null;
    }
      public override string ToString() {
        return this.Name;
      }
  }
}
