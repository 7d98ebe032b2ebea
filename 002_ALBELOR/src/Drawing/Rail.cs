/*
 * Holds four integer edge widths (left, top, right, bottom) used to inset or grow rectangles and
 * sizes. Any side may hold the marker -1, meaning unset. The public getters, the arithmetic
 * operators and Width/Height read an unset side as 0, while IsNone, Equals, ToString and Zoom see
 * the raw marker. Parse and ToString share a comma text of one, two or four values.
 */
namespace ALBELOR.Drawing
{
	using System;
	using System.Drawing;
	/// <summary>
	/// Summary description for Rail.
	/// </summary>
	/// 
	/// Note: Wenn Left, Top, Right oder Bottom -1 ist, Standart Rail
	public struct Rail {
		public static Rail None=new Rail(NoValue);
		public static Rail Zero=new Rail(0);
		public static Rail One=new Rail(1);
		public static Rail Two=new Rail(2);
		public static Rail Three=new Rail(3);
		
		/// <summary>
		/// Marker for an unset side; a side explicitly set to -1 cannot be told apart from one left
		/// unset.
		/// </summary>
		private const int NoValue=-1;
		
		private int _Top;
		private int _Left;
		private int _Right;
		private int _Bottom;

		public bool IsNone {
			get {
				return (_Left==NoValue && _Right==NoValue && _Top==NoValue && _Bottom==NoValue);
			}
		}
		public bool IsZero {
			get {
				return (_Left==0 && _Right==0 && _Top==0 && Bottom==0);
			}
		}
		/// <summary>
		/// True when no side is positive, so an all-unset rail and one with negative insets both
		/// count as empty.
		/// </summary>
		public bool IsEmpty {
			get {
				return (_Left<=0 && _Right<=0 && _Top<=0 && Bottom<=0);
			}
		}

		public override int GetHashCode()
		{
			return _Top^_Left^_Right^_Bottom;
		}
		static public bool operator==(Rail a,Rail b) {
			return a.Equals(b);
		}
		static public bool operator!=(Rail a,Rail b) {
			return !a.Equals(b);
		}
		public override bool Equals(object obj)
		{
			if (! (obj is Rail)) {
				return false;
			}
			if (((Rail)obj)._Top!=_Top) return false;
			if (((Rail)obj)._Left!=_Left) return false;
			if (((Rail)obj)._Right!=_Right) return false;
			if (((Rail)obj)._Bottom!=_Bottom) return false;
			return true;
		}
		/// <summary>
		/// Sums go through the property getters, so an unset side adds as 0; the changed copy of a
		/// is returned.
		/// </summary>
		static public Rail operator+(Rail a,Rail b) {
			a.Top+=b.Top;
			a.Left+=b.Left;
			a.Right+=b.Right;
			a.Bottom+=b.Bottom;
			return a;
		}
		static public Rail operator-(Rail a,Rail b) {
			a.Top-=b.Top;
			a.Left-=b.Left;
			a.Right-=b.Right;
			a.Bottom-=b.Bottom;
			return a;
		}

		public int Left {
			get { if (_Left!=NoValue) return _Left; return 0; }
			set { _Left=value; }
		}
		public int Top {
			get { if (_Top!=NoValue) return _Top; return 0; }
			set { _Top=value; }
		}
		public int Right {
			get { if (_Right!=NoValue) return _Right; return 0; }
			set { _Right=value; }
		}
		public int Bottom {
			get { if (_Bottom!=NoValue) return _Bottom; return 0; }
			set { _Bottom=value; }
		}
		public int Width {
			get { return Left+Right; }
		}
		public int Height {
			get { return Top+Bottom; }
		}

		public Rail(int l,int t,int r,int b) {
			_Top=t;
			_Left=l;
			_Right=r;
			_Bottom=b;
		}
		public Rail(int tlrb) {
			_Top=tlrb;
			_Left=tlrb;
			_Right=tlrb;
			_Bottom=tlrb;
		}
		public Rail(int lr,int tb) {
			_Top=tb;
			_Left=lr;
			_Right=lr;
			_Bottom=tb;
		}
		public void Reset() {
			_Top=NoValue;
			_Left=NoValue;
			_Right=NoValue;
			_Bottom=NoValue;
		}
		/// <summary>
		/// Shrinks a rectangle: Rectangle(10,10,100,50) minus Rail(2,3,4,5) gives x 12, y 13, width
		/// 94, height 42.
		/// </summary>
		static public Rectangle operator-(Rectangle r,Rail rail) {
			return new Rectangle(r.Left+rail.Left,
				r.Top+rail.Top,
				r.Width-rail.Width,
				r.Height-rail.Height);
		}
		static public Size operator-(Size s,Rail rail) {
			return new Size(
				s.Width-rail.Width,
				s.Height-rail.Height);
		}
		static public Rectangle operator+(Rectangle r,Rail rail) {
			return new Rectangle(r.Left-rail.Left,
				r.Top-rail.Top,
				r.Width+rail.Width,
				r.Height+rail.Height);
		}
		static public Size operator+(Size s,Rail rail) {
			return new Size(
				s.Width+rail.Width,
				s.Height+rail.Height);
		}
		
		/// <summary>
		/// Reads left,top,right,bottom split on comma or semicolon; only the first four parts count
		/// and blank parts stay unset. One value fills all sides, two give left/right then
		/// top/bottom ("2,4" is L=R=2, T=B=4), three leave bottom unset. A bad number is rethrown
		/// as a plain Exception carrying the input text.
		/// </summary>
		public void Parse(string s) {
			string[] parts = s.Split(";,".ToCharArray());
			int pcount = parts.Length;
			if (pcount >4) {
				pcount=4;
			}
			int[] nn = new int[4];
			for (int i=0;i<4;++i) {
				nn[i]=NoValue;
			}
			try {
				for (int i=0;i<pcount;++i) {
					if (parts[i].Trim() != string.Empty) {
						nn[i] = int.Parse(parts[i])  ;
					}
				}
			}
			catch (Exception e) {
				throw 
					new Exception("problem parsing rail: "+s+Environment.NewLine+e.ToString());
			}
			_Left=nn[0];
			_Top=nn[1];
			_Right=nn[2];
			_Bottom=nn[3];
			if (pcount==1) {
				_Top=_Left;
			}
			if (pcount<=2) {
				_Right=_Left;
				_Bottom=_Top;
			}
		}
		/// <summary>
		/// Writes the shortest form Parse reads back: one value when all sides match, two when left
		/// equals right and top equals bottom, else four; unset sides print as empty.
		/// </summary>
		public override string ToString() {
			if (_Top==_Left && _Left==_Right && _Right==_Bottom) {
				return valstring(_Top);
			}
			if (_Top==_Bottom && _Left==_Right) {
				return valstring(_Left)+","+valstring(_Top);
			}
			return 
				valstring(_Left)+","+
				valstring(_Top)+","+
				valstring(_Right)+","+
				valstring(_Bottom);
		}
		private string valstring(int i) {
			if (i==NoValue) return string.Empty;
			return i.ToString();
		}
		/// <summary>
		/// Scales only the set sides, truncating toward zero, so 5 at factor 1.5 becomes 7 and
		/// unset sides stay -1.
		/// </summary>
		public void Zoom(float factor) {
			if (_Top!=NoValue) _Top=(int) (_Top*factor);
			if (_Left!=NoValue) _Left=(int) (_Left*factor);
			if (_Right!=NoValue) _Right=(int) (_Right*factor);
			if (_Bottom!=NoValue) _Bottom=(int) (_Bottom*factor);
		}
	}
	
}
