/*
 * Holds a corner radius for each corner of a rectangle, with -1 marking an unset corner that the
 * getters and the addition operator read as 0. Equality, hashing, IsNone, ToString and Zoom work
 * on the raw values. Parse and ToString share a comma text in top-left, top-right, bottom-right,
 * bottom-left order, which differs from the four-argument constructor's tl,tr,bl,br order.
 */
using System;


namespace ALBELOR.Drawing {
	/// <summary>
	/// Summary description for Rounding.
	/// </summary>
	/// 
	[Serializable]
	public struct Rounding {
		public static Rounding None=new Rounding(NoValue);
		public static Rounding One=new Rounding(1);
		public static Rounding Two=new Rounding(2);
		public static Rounding Three=new Rounding(3);
		
		private const int NoValue=-1;
		
		private int _TopLeft;
		private int _TopRight;
		private int _BottomLeft;
		private int _BottomRight;

		public bool IsNone {
			get {
				return (_TopRight==NoValue && _BottomLeft==NoValue && _TopLeft==NoValue && _BottomRight==NoValue);
			}
		}
		public bool IsZero {
			get {
				return (_TopRight==0 && _BottomLeft==0 && _TopLeft==0 && BottomRight==0);
			}
		}
		public bool IsEmpty {
			get {
				return (_TopRight<=0 && _BottomLeft <=0 && _TopLeft <=0 && BottomRight<=0);
			}
		}

		public override int GetHashCode()
		{
			return _TopLeft^_TopRight^_BottomLeft^_BottomRight;
		}
		static public bool operator==(Rounding a,Rounding b) {
			return a.Equals(b);
		}
		static public bool operator!=(Rounding a,Rounding b) {
			return !a.Equals(b);
		}
		public override bool Equals(object obj)
		{
			if (! (obj is Rounding)) {
				return false;
			}
			if (((Rounding)obj)._TopLeft!=_TopLeft) return false;
			if (((Rounding)obj)._TopRight!=_TopRight) return false;
			if (((Rounding)obj)._BottomLeft!=_BottomLeft) return false;
			if (((Rounding)obj)._BottomRight!=_BottomRight) return false;
			return true;
		}
		/// <summary>
		/// Adds corner by corner through the getters, so an unset corner contributes 0.
		/// </summary>
		static public Rounding operator+(Rounding a,Rounding b) {
			a.TopLeft+=b.TopLeft;
			a.TopRight+=b.TopRight;
			a.BottomLeft+=b.BottomLeft;
			a.BottomRight+=b.BottomRight;
			return a;
		}

		public int TopRight {
			get { if (_TopRight!=NoValue) return _TopRight; return 0; }
			set { _TopRight=value; }
		}
		public int TopLeft {
			get { if (_TopLeft!=NoValue) return _TopLeft; return 0; }
			set { _TopLeft=value; }
		}
		public int BottomLeft {
			get { if (_BottomLeft!=NoValue) return _BottomLeft; return 0; }
			set { _BottomLeft=value; }
		}
		public int BottomRight {
			get { if (_BottomRight!=NoValue) return _BottomRight; return 0; }
			set { _BottomRight=value; }
		}

		public Rounding(int tl,int tr,int bl,int br) {
			_TopLeft=tl;
			_TopRight=tr;
			_BottomLeft=bl;
			_BottomRight=br;
		}
		public Rounding(int round) {
			_TopLeft=round;
			_TopRight=round;
			_BottomLeft=round;
			_BottomRight=round;
		}
		public Rounding(int top,int bottom) {
			_TopLeft=top;
			_TopRight=top;
			_BottomLeft=bottom;
			_BottomRight=bottom;
		}
		public void Reset() {
			_TopLeft=NoValue;
			_TopRight=NoValue;
			_BottomLeft=NoValue;
			_BottomRight=NoValue;
		}
		/// <summary>
		/// Fewer than four parts copy the first value to every corner, so "3" and "3,4,5" both give
		/// 3 everywhere; exactly two parts then split top and bottom, so "2,5" gives 2 on the top
		/// corners and 5 on the bottom. Four parts map clockwise from top-left. Blank parts stay
		/// -1, and a bad number is rethrown wrapped with the input text.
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
					new Exception("problem parsing Rounding: "+s+Environment.NewLine+e.ToString());
			}
			_TopLeft=nn[0];
			_TopRight=nn[1];
			_BottomRight=nn[2];
			_BottomLeft=nn[3];
			if (pcount<4) {
				_TopRight=_TopLeft;
				_BottomLeft=_TopLeft;
				_BottomRight=_TopLeft;
			}
			if (pcount==2) {
				_BottomRight=nn[1];
				_BottomLeft=_BottomRight;
				_TopRight=_TopLeft;
			}
		}
		/// <summary>
		/// Prints one value when all corners match, otherwise all four in the clockwise order Parse
		/// expects, so "2,5" comes back as "2,2,5,5", which parses to the same corners.
		/// </summary>
		public override string ToString() {
			if (_TopLeft==_TopRight && _TopRight==_BottomLeft && _BottomLeft==_BottomRight) {
				return valstring(_TopLeft);
			}
			return 
				valstring(_TopLeft)+","+
				valstring(_TopRight)+","+
				valstring(_BottomRight)+","+
				valstring(_BottomLeft);
		}
		private string valstring(int i) {
			if (i==NoValue) return string.Empty;
			return i.ToString();
		}
		/// <summary>
		/// Scales the set corners, truncating toward zero, and leaves unset corners at -1.
		/// </summary>
		public void Zoom(float factor) {
			if (_TopLeft!=NoValue) _TopLeft=(int) (_TopLeft*factor);
			if (_TopRight!=NoValue) _TopRight=(int) (_TopRight*factor);
			if (_BottomLeft!=NoValue) _BottomLeft=(int) (_BottomLeft*factor);
			if (_BottomRight!=NoValue) _BottomRight=(int) (_BottomRight*factor);
		}
	}
}
