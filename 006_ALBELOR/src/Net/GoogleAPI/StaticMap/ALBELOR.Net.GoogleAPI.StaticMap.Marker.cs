/*
 * Describes one marker group for a static map request, made of a size, a color, an optional label
 * and one or more positions, and renders it as a markers= parameter; MarkerList joins several
 * groups. Code writes only the settings that differ from Normal size and None color. It returns
 * null when there are no positions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ALBELOR.Net.GoogleAPI.StaticMap
{
	/// <summary>
	/// Summary description for StaticMapMarker.
	/// </summary>

	public class Marker
	{
		private MarkerSizes _Size  = MarkerSizes.Normal;
		private Colors _Color      = Colors.None;
		private string _Label      = null;

		private PositionList _PositionList = new PositionList();

		public MarkerSizes Size
		{
			get 
			{
				return _Size;
			}
			set 
			{
				_Size = value;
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

		public string Label
		{
			get 
			{
				return _Label;
			}
			set 
			{
				// Only the first character is kept and upper-cased, e.g. "abc" becomes "A"; null
				// or empty clears the label.
				if (string.IsNullOrEmpty(value))
					value = null;
				else
					value = value.Substring(0, 1).ToUpper();
				_Label = value;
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
			// The list can be null after the PositionList setter or after the list constructor is
			// called with null, so a new one is created; a position the list already contains is
			// not added again.
			if (_PositionList == null)
				_PositionList = new PositionList();
			if (! _PositionList.Contains(position))
				_PositionList.Add(position);
		}

		public Marker(MarkerSizes size, Colors color, string label, PositionList positionlist)
		{
			this.Size            = size;
			this.Color           = color;
			this.Label           = label;
			this.PositionList    = positionlist;
		}

		public Marker(PositionList positionlist)
			:this(MarkerSizes.Normal, Colors.None, null, positionlist)
		{
			
		}

		public Marker(MarkerSizes size, Colors color, string label, Position position)
		{
			this.Size            = size;
			this.Color           = color;
			this.Label           = label;

			// With a null position the empty list from the field initializer stays, so Code
			// returns null for this marker.
			if (position != null) 
			{
				this.PositionList = new PositionList();
				this.PositionList.Add(position);
			}
		}

		public Marker(Position position)
			:this(MarkerSizes.Normal, Colors.None, null, position)
		{
			
		}

		/// <summary>
		/// Returns the markers part of the google static map API query string,
		/// e.g. markers=size:mid|color:red|label:A| followed by the positions.
		/// </summary>
		public string Code
		{
			get 
			{
				if (this.PositionList == null || this.PositionList.Count == 0)
					return null;

				StringBuilder sb = new StringBuilder();
				sb.Append("markers=");

				if (Size != null && Size != MarkerSizes.Normal) 
				{
					sb.Append("size:");
					sb.Append(Size.Code);
					sb.Append("|");
				}
				if (Color != null && Color != Colors.None) 
				{
					sb.Append("color:");
					sb.Append(Color.Code);
					sb.Append("|");
				}
				// A label is written only for sizes other than Tiny and Small, so a label set on
				// such a marker is left out of the output.
				if (! string.IsNullOrEmpty(Label) && Size != MarkerSizes.Tiny && Size != MarkerSizes.Small) 
				{
					sb.Append("label:");
					sb.Append(Label.ToUpper());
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

	/// <summary>
	/// Summary description for MarkerList.
	/// </summary>
	public class MarkerList : System.Collections.Generic.List<Marker>
	{
		public MarkerList()
		{
		}

		public MarkerList(System.Collections.Generic.IEnumerable<Marker> collection) : base(collection)
		{
		}

		public MarkerList(int capacity) : base(capacity)
		{
		}

		public string Code
		{
			get 
			{
				// An empty list gives null instead of an empty string; otherwise each marker
				// becomes its own markers= parameter, separated by '&'.
				if (this.Count == 0)
					return null;

				StringBuilder sb = new StringBuilder();
				foreach(Marker marker in this) 
				{
					if (sb.Length > 0)
						sb.Append("&");
					sb.Append(marker.Code);
				}
				return sb.ToString();
			}
		}
	}
}
