/*
 * Stores four edge widths (left, top, right, bottom) that shrink or grow rectangles and sizes. A
 * stored -1 means no value. The public getters turn it into 0, while IsNone, ToString, Parse and
 * Zoom keep it. Parse and ToString convert between the struct and text holding one, two or four
 * comma- or semicolon-separated numbers.
 */
using System;
using System.Web.Configuration;
using System.Drawing;


namespace ALBELOR.Drawing
{
	[Serializable()]
	public struct Rail
	{
		private const int 	NoValue = -1;

        private int _Top;
        private int _Left;
        private int _Right;
        private int _Bottom;

		public bool IsNone
		{
			get
			{
				return _Left == -1 && _Right == -1 && _Top == -1 && _Bottom == -1;
			}
		}

		/// <summary>
		/// Reads Bottom through its getter, so a bottom of -1 with the other fields 0 also counts
		/// as zero.
		/// </summary>
		public bool IsZero
		{
			get
			{
				return _Left == 0 && _Right == 0 && _Top == 0 && Bottom == 0;
			}
		}

		/// <summary>
		/// True when no edge is positive, so None, Zero and negative widths all count as empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return _Left <= 0 && _Right <= 0 && _Top <= 0 && !(Bottom > 0);
			}
		}

		public override int GetHashCode()
		{
			return _Top ^ _Left ^ _Right ^ _Bottom;
		}

		public static bool operator ==(Rail a, Rail b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Rail a, Rail b)
		{
			return !a.Equals(b);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Rail))
				return false;

			if (!(((Rail)obj)._Top == _Top))
				return false;

			if (!(((Rail)obj)._Left == _Left))
				return false;

			if (!(((Rail)obj)._Right == _Right))
				return false;

			if (!(((Rail)obj)._Bottom == _Bottom))
				return false;

			return true;
		}

		/// <summary>
		/// Adds through the getters, so -1 counts as 0. None + None gives Zero, and Rail(1,2,3,4) +
		/// None gives Rail(1,2,3,4).
		/// </summary>
		public static Rail operator +(Rail a, Rail b)
		{
			a.Top += b.Top;
			a.Left += b.Left;
			a.Right += b.Right;
			a.Bottom += b.Bottom;
			return a;
		}

		public static Rail operator -(Rail a, Rail b)
		{
			a.Top -= b.Top;
			a.Left -= b.Left;
			a.Right -= b.Right;
			a.Bottom -= b.Bottom;
			return a;
		}

		public static Rail None = new Rail(-1);
		public static Rail Zero = new Rail(0);
		public static Rail One = new Rail(1);
		public static Rail Two = new Rail(2);
		public static Rail Three = new Rail(3);

		public int Left
		{
			get
			{
				return _Left == -1 ? 0 : _Left;
			}
			set
			{
				_Left = value;
			}
		}

		public int Top
		{
			get
			{
				return _Top == -1 ? 0 : _Top;
			}
			set
			{
				_Top = value;
			}
		}

		public int Right
		{
			get
			{
				return _Right == -1 ? 0 : _Right;
			}
			set
			{
				_Right = value;
			}
		}

		public int Bottom
		{
			get
			{
				return _Bottom == -1 ? 0 : _Bottom;
			}
			set
			{
				_Bottom = value;
			}
		}

		public int Width
		{
			get
			{
				return Left + Right;
			}
		}

		public int Height
		{
			get
			{
				return Top + Bottom;
			}
		}
        public Rail(int l, int t, int r, int b)
        {
            _Top = t;
            _Left = l;
            _Right = r;
            _Bottom = b;
        }

        public Rail(int tlrb)
        {
            _Top = tlrb;
            _Left = tlrb;
            _Right = tlrb;
		    _Bottom = tlrb;
		}

        public Rail(int lr, int tb)
		{
            _Top = tb;
            _Left = lr;
            _Right = lr;
            _Bottom = tb;
		}

		public void Reset()
		{
			_Top = -1;
			_Left = -1;
			_Right = -1;
			_Bottom = -1;
		}

		/// <summary>
		/// Shrinks a rectangle by the edges: (0,0,100,50) minus Rail(5,10) gives (5,10,90,30). The
		/// + operator grows it by the same amounts.
		/// </summary>
		public static Rectangle operator - (Rectangle r, Rail rail)
		{
			return new Rectangle(r.Left + rail.Left, r.Top + rail.Top, r.Width - rail.Width, r.Height - rail.Height);
		}

		public static Size operator - (Size s, Rail rail)
		{
			return new Size(s.Width - rail.Width, s.Height - rail.Height);
		}

		public static Rectangle operator + (Rectangle r, Rail rail)
		{
			return new Rectangle(r.Left - rail.Left, r.Top - rail.Top, r.Width + rail.Width, r.Height + rail.Height);
		}

		public static Size operator + (Size s, Rail rail)
		{
			return new Size(s.Width + rail.Width, s.Height + rail.Height);
		}

		/// <summary>
		/// Fills left, top, right and bottom from up to four values, and empty entries stay -1. One
		/// value sets all four, and two set left/right and top/bottom, so "5,10" gives left 5, top
		/// 10, right 5, bottom 10. "5," gives 5 for left and right and -1 for top and bottom. A
		/// parse error shows a message box and keeps the values read before it, with the rest at
		/// -1.
		/// </summary>
		public void Parse(string s)
		{
			string[] ss = s.Split(";,".ToCharArray());
			int l = ss.Length;
			if (l > 4)
				l = 4;

			int[] px = new int[4];
            for (int i = 0; i<4; i++)
                px[i] = -1;
			try
			{
				for (int i = 0; i<l; i++)
				{
					string sp = ss[i].Trim();
					if (sp != String.Empty)
						px[i] = int.Parse(ss[i]);
				}
			}
			catch(Exception ex)
			{
				ALBELOR.Sys.MessageBox.Show("problem parsing rail: " + s + Environment.NewLine + ex.ToString());
			}

			_Left = px[0]; 
			_Top = px[1]; 
			_Right = px[2]; 
			_Bottom = px[3];

			if (l == 1)
				_Top = _Left;
				
			if (l <= 2)
			{
				_Right = _Left;
				_Bottom = _Top;
			}
		}
		
		/// <summary>
		/// Writes the shortest form that Parse reads back: one value, "left,top", or all four, with
		/// -1 written as empty.
		/// </summary>
		public override string ToString()
		{
			if (_Top == _Left && _Left == _Right && _Right == _Bottom) 
			{
				return valstring(_Top);
			}
			else if (_Top == _Bottom && _Left == _Right)
				return valstring(_Left) + "," + valstring(_Top);
			else
				return valstring(_Left) + "," + valstring(_Top) + "," + valstring(_Right) + "," + valstring(_Bottom);
		}

		private string valstring(int i)
		{
			if (i == -1)
				return String.Empty;
			else
				return i.ToString();
		}

		/// <summary>
		/// Scales the set edges and truncates toward zero, so 3 at factor 1.5 becomes 4. Edges at
		/// -1 stay -1.
		/// </summary>
		public void Zoom(float factor)
		{
			if (_Top != -1)
				_Top = (int)(_Top * factor);
			if (_Left != -1)
				_Left = (int)(_Left * factor);
			if (_Right != -1)
				_Right = (int)(_Right * factor);
			if (_Bottom != -1)
				_Bottom = (int)(_Bottom * factor);
		}

	}
}
