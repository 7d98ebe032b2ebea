/*
 * Rounds decimals half away from zero, using a table of powers of ten built once.
 */
using System;

namespace ALBELOR.Math
{
	/// <summary>
	/// Summary description for Tools.
	/// </summary>
	public class Tools
	{
		public Tools()
		{
		}
		static Tools() {
			_PowersOfTen = new decimal[MaxRoundPrecisision];
			decimal d = decimal.One;
			for (int i = 0; i < MaxRoundPrecisision; i++)
			{
				_PowersOfTen[i] = d;
				d *= 10;
			}
		}

		/// <summary>
		/// Works on the absolute value, scales, adds 0.5 and floors: 12.5 at 0 decimals gives 13,
		/// and -2.345 at 2 gives -2.35. decimals must be 0 to 27.
		/// </summary>
		public static decimal RoundUp(decimal d, int decimals) {
			// weil bei 12.5 nach 12,0 gerundet wird.... :-(
			decimal p = _PowersOfTen[decimals];
			decimal c = decimal.Floor((d < decimal.Zero ? -d : d)*p + (decimal)0.5 )/p;
			return d < decimal.Zero ? -c :c;
		}
		private static decimal[] _PowersOfTen;

		private const int MaxRoundPrecisision = 28;
	} 
}
