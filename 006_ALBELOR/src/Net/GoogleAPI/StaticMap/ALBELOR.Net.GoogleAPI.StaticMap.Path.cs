/*
 * Describes a polyline for a static map request with a stroke weight, a color, a fill color and
 * positions, and renders it as a path= parameter; PathList joins several paths with '&'. Like
 * Marker, it writes only non-default settings and yields null when there are no positions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ALBELOR.Net.GoogleAPI.StaticMap
{
	/// <summary>
	/// Summary description for StaticMapPath.
	/// </summary>
	public class Path
	{
		/// <summary>
		/// Weight 5 is treated as the default: Code leaves it out, and the convenience constructors
		/// pass it.
		/// </summary>
		private uint _Weight = 5;
		private Colors _Color = Colors.None;
		private Colors _FillColor = Colors.None;

		private PositionList _PositionList = new PositionList();

		public uint Weight 
		{
			get 
			{
				return _Weight;
			}
			set 
			{
				_Weight = value;
			}
		}

		public Colors Color
		{
			get 
			{
				return _Color;
			}
			set 
			{
				_Color = value;
			}
		}

		public Colors FillColor
		{
			get 
			{
				return _FillColor;
			}
			set 
			{
				_FillColor = value;
			}
		}

		public PositionList PositionList
		{
			get 
			{
				return _PositionList;
			}
			set 
			{
				_PositionList = value;
			}
		}

		public void AddPosition(Position position)
		{
			if (position == null)
				return;
			if (_PositionList == null)
				_PositionList = new PositionList();
			if (! _PositionList.Contains(position))
				_PositionList.Add(position);
		}

		public Path(uint weight, Colors color, Colors fillcolor, PositionList positionlist)
		{
			this.Weight					= weight;
			this.Color					= color;
			this.FillColor = fillcolor;
			this.PositionList	= positionlist;
		}

		public Path(PositionList positionlist)
			:this(5, Colors.None, Colors.None, positionlist)
		{
			
		}

		public Path(uint weight, Colors color, Colors fillcolor, Position position)
		{
			this.Weight = weight;
			this.Color = color;
			this.FillColor = fillcolor;
			// A null position keeps the empty list from the field initializer, so Code returns
			// null for such a path.
			if (position != null) 
			{
				this.PositionList = new PositionList();
				this.PositionList.Add(position);
			}
		}

		public Path(Position position)
			:this(5, Colors.None, Colors.None, position)
		{
			
		}

		/// <summary>
		/// Returns the relevant part of the google static map API query string,
		/// e.g. path=weight:2|color:red|fillcolor:red|48.141598,11.580496|48.141944,11.581422
		/// </summary>
		public string Code
		{
			get 
			{
				if (this.PositionList == null || this.PositionList.Count == 0)
					return null;

				StringBuilder sb = new StringBuilder();
				sb.Append("path=");

				// Any other weight, including 0, is written, e.g. Weight 3 gives "path=weight:3|"
				// ahead of the colors and positions.
				if (Weight != 5) 
				{
					sb.Append("weight:");
					sb.Append(Weight.ToString());
					sb.Append("|");
				}
				if (Color != null && Color != Colors.None) 
				{
					sb.Append("color:");
					sb.Append(Color.Code);
					sb.Append("|");
				}
				if (FillColor != null && FillColor != Colors.None) 
				{
					sb.Append("fillcolor:");
					sb.Append(FillColor.Code);
					sb.Append("|");
				}

				if (this.PositionList != null && this.PositionList.Count > 0) 
				{
					sb.Append(this.PositionList.Code);
				}

				return sb.ToString();
			}
		}
	}

	public class PathList : System.Collections.Generic.List<Path>
	{
		public PathList()
		{
		}

		public PathList(System.Collections.Generic.IEnumerable<Path> collection) : base(collection)
		{
		}

		public PathList(int capacity) : base(capacity)
		{
		}

		public string Code
		{
			get 
			{
				// An empty PathList returns null; otherwise each path's Code follows the previous
				// one after an '&'.
				if (this.Count == 0)
					return null;

				StringBuilder sb = new StringBuilder();
				foreach(Path path in this) 
				{
					if (sb.Length > 0)
						sb.Append("&");
					sb.Append(path.Code);
				}
				return sb.ToString();
			}
		}
	}
}
