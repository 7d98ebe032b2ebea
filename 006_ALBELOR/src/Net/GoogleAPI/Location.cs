/*
 * Models geographic points in two shapes: Coordinate is a plain latitude/longitude pair, while
 * Location is a Position whose setters clamp latitude to -90..90 and longitude to -180..180.
 * Implicit operators convert between the two by building a new object each time. A Location's Code
 * joins its invariant-culture latitude and longitude with a comma, and that string drives
 * ToString, Equals and GetHashCode. Enc hands the point to PointEncoder, and LocationList does the
 * same for many points, joining their codes with "|".
 */
using ALBELOR.Net.GoogleAPI;

namespace ALBELOR.Net.GoogleAPI
{
    #region using ...
    using System;
    using System.Linq;
    using System.Text;
    using System.Collections.Generic;
    using System.Xml;
    using System.Diagnostics;
    using System.Globalization;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    #endregion using ...

    #region Coordinate

    /// <summary>
    /// Holds the two values with no range checks. X and Y are aliases that read and write the same
    /// storage as Latitude and Longitude.
    /// </summary>
    public class Coordinate
    {
        public double Latitude
        {
            get;
            set;
        }

        public double Longitude
        {
            get;
            set;
        }

        public double X
        {
            get
            {
                return Latitude;
            }
            set
            {
                Latitude = value;
            }
        }

        public double Y
        {
            get
            {
                return Longitude;
            }
            set
            {
                Longitude = value;
            }
        }

        public Coordinate(double lat, double lng)
        {
            Latitude = lat;
            Longitude = lng;
        }

        public Coordinate(Location location)
        {
            Latitude = location.Lat;
            Longitude = location.Lng;
        }

        public override string ToString()
        {
            // X is the latitude, so the text puts latitude first, e.g. "51.5, -0.12". It is
            // formatted with the current culture, unlike Location.Code.
            return X + ", " + Y;
        }
    }

    #endregion Coordinate

    #region Location

    /// <summary>
    /// Location stores geo-coordinates with 8 decimal places precission
    /// http://en.wikipedia.org/wiki/Global_Positioning_System
    /// </summary>
    public class Location : Position
    {
        #region Public Properties

        /// <summary>
        /// Lat - Latitude, Y
        /// </summary>
        public double Lat
        {
            get 
            { 
                return _Lat; 
            }
            set
            {
                // Out-of-range input is clamped rather than rejected, e.g. 95 becomes 90 and -120
                // becomes -90. The constructors go through this setter too.
                if (value < -90) value = -90;
                if (value > 90) value = 90;
                _Lat = value;
            }
        }

        public string Latitude
        {
            get
            {
                // Invariant culture keeps a dot as the decimal separator whatever the thread
                // culture, so Code stays in the "lat,lng" shape.
                return Lat.ToString(CultureInfo.InvariantCulture);
            }
        }

        public string LatitudeGMS
        {
            get
            {
                return GMS("NS", (decimal)_Lat);
            }
        }

        public double X
        {
            get
            {
                return Lat;
            }
            set
            {
                Lat = value;
            }
        }

        /// <summary>
        /// Lng - Longitude, X
        /// </summary>
        public double Lng
        {
            get
            {
                return _Lng;
            }
            set
            {
                if (value < -180) value = -180;
                if (value > 180) value = 180;
                _Lng = value;
            }
        }

        public string Longitude
        {
            get
            {
                return Lng.ToString(CultureInfo.InvariantCulture);
            }
        }

        public string LongitudeGMS
        {
            get
            {
                return GMS("EW", (decimal)_Lng);
            }
        }

        public double Y
        {
            get
            {
                return Lng;
            }
            set
            {
                Lng = value;
            }
        }

        public string Code
        {
            get
            {
                // Example: Lat 51.5 and Lng -0.12 give "51.5,-0.12". This string is also the
                // identity that Equals and GetHashCode use.
                return Latitude + "," + Longitude;
            }
        }

        public string Enc
        {
            get
            {
                return PointEncoder.Encode(this);
            }
        }
        #endregion Public Properties
        #region Private Class variables
		
		private double _Lat = 0;
		private double _Lng = 0;
		
		#endregion Private Class variables

        #region Class Imlimentation
        public Location() {}

        public Location(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public Location(Coordinate coord)
        {
            Lat = coord.Latitude;
            Lng = coord.Longitude;
        }

        #region XML

        public void LoadXml(XmlNode xmlLocation)
        {
            if (xmlLocation == null) return;

            foreach (XmlNode node in xmlLocation.ChildNodes)
            {
                // Unrecognised child elements are reported through Trace and skipped rather than
                // stopping the load, so the other elements still apply.
                if (LoadXmlElements(node.Name, node) == false)
                {
                    string error = this.GetType().FullName + " unknown Element '" + node.Name + "'";
                    Trace.WriteLine(error);
                }
            }
        }
        #endregion xml

        private bool LoadXmlElements(string name, XmlNode element)
        {
            switch (name.ToLower())
            {
                case "lat":
                case "latitude":
                    double val;
                    // Parsed values go straight into the field, bypassing the range clamp in Lat.
                    // Text that fails to parse leaves the old value in place and still counts as a
                    // known element.
                    if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out val)) _Lat = val;
                    return true;
                case "lng":
                case "lon":
                case "longitude":
                    double val2;
                    if (double.TryParse(element.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out val2)) _Lng = val2;
                    return true;
                case "#comment":
                    return true;
            }
            return false;
        }

        /// <summary>Latitude & Longitude</summary>
        public override string ToString()
        {
            return Code;
        }

        /// <summary>
        /// Formats a decimal degree as hemisphere letter, degrees, minutes and whole seconds,
        /// truncating each part. Example with "NS" and -33.8675: t is "S", d is -33, rem is
        /// 0.8675*60 = 52.05 so m is 52, then rem is 0.05*60 = 3.00 so s is 3, giving S33° 52' 3".
        /// A type string that is not exactly two characters long returns null.
        /// </summary>
        static string GMS(string type, decimal val)
        {
            if (string.IsNullOrEmpty(type)) return null;
            if (type.Length != 2) return null;
            string t = type[0].ToString();
            if (val < 0) t = type[1].ToString();
            int d = (int)val;
            decimal rem = Math.Abs(val - d) * 60;
            int m = (int)rem;
            rem = Math.Abs(rem - m) * 60;
            int s = (int)rem;

            return t + Math.Abs(d).ToString() + "° " + m.ToString() + "' " + s.ToString() + "\"";
        }
        #endregion Class Imlimentation

        public override bool Equals(object obj)
        {
            // Any Position, not only a Location, compares equal when its Code text matches. Null
            // and other types return false because the is test fails for them.
            if ((obj is ALBELOR.Net.GoogleAPI.Position) == false) return false;
            Position op = obj as Position;

            return string.Equals(op.Code, Code);
        }

        public override int GetHashCode()
        {
            if (Code == null) return 0;
            return Code.GetHashCode();
        }

        public static implicit operator Location(Coordinate coord)
        {
            // Builds a new Location through the clamping setters, so a Coordinate of 100, 0
            // becomes 90, 0.
            return new Location(coord);
        }

        public static implicit operator Coordinate(Location location)
        {
            return new Coordinate(location);
        }
    }
    #endregion Location

    #region LocationList

    public class LocationList : List<Location>
    {
        #region Public Properties

        /// <summary>"lat,lon|lat,lng|lat,lng" = LocationList </summary>
        public string Code
        {
            get
            {
                // An empty list yields null rather than an empty string; otherwise separators go
                // only between items, e.g. "1.5,2|3,4".
                if (Count == 0) return null;

                StringBuilder data = new StringBuilder();
                foreach (Location loc in this)
                {
                    if (data.Length > 0) data.Append("|");
                    data.Append(loc.Code);
                }
                return data.ToString();
            }
        }

        public string Enc
        {
            get
            {
                if (Count == 0) return null;

                return PointEncoder.Encode(this);
            }
        }
        #endregion Public Properties

        #region Class imlimentation

        public LocationList() {}

        public LocationList(IEnumerable<Location> collection) : base(collection) {}

        public LocationList(int capacity) : base(capacity) {}
        #endregion Class imlimentation
    }
    #endregion LocationList
}
