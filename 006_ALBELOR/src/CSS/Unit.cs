/*
 * A CSS length that pairs a decimal value with a unit suffix. It converts to and from strings with
 * the invariant culture. It supports scaling, negation, and addition or subtraction of matching
 * units.
 */
using System;
using System.Globalization;

namespace ALBELOR.CSS {
	public struct Unit {
		public const string rem = "rem";
		public const string em = "em";
		public const string percent = "%";
		public const string vh = "vh";
		public const string vw = "vw";
		public const string px = "px";
		/// <summary>
		/// Order matters when parsing: "rem" is tried before "em", so "2rem" is not cut into "2r"
		/// plus em.
		/// </summary>
		private static readonly string[] Units = { rem, percent, vh, vw, px, em };
		private static readonly string ErrorMessage = "cannot parse other units than " + string.Join(",", Units);
		public string UnitName;
		public decimal Value;
		public override string ToString() {
			// Decimal keeps its scale, so Rem(1.5m) * 2 prints "3.0rem".
			return Value.ToString(CultureInfo.InvariantCulture) + UnitName;
		}
		public static implicit operator string(Unit unit) {
			return unit.ToString();
		}

		/// <summary>
		/// The text before the suffix is trimmed, so "1.5 rem" parses as 1.5 rem. An unknown suffix
		/// throws.
		/// </summary>
		public static implicit operator Unit(string str) {
			foreach (var s in Units) {
				if (str.EndsWith(s)) {
					return new Unit {
						Value = ParseValue(str.Substring(0, str.Length - s.Length).Trim()),
						UnitName = s
					};
				}
			}
			throw new Exception(ErrorMessage);
		}
		private static decimal ParseValue(string str) {
			// The dot is the decimal separator whatever the current locale.
			return decimal.Parse(str, CultureInfo.InvariantCulture);
		}
		public static Unit Rem(decimal val) {
			return new Unit {UnitName = rem, Value = val};
		}
		public static Unit Em(decimal val) {
			return new Unit { UnitName = em, Value = val };
		}
		public static Unit operator *(Unit a, decimal b) {
			return new Unit { UnitName = a.UnitName, Value = a.Value * b };
		}
		public static Unit operator *(decimal b, Unit a) {
			return new Unit { UnitName = a.UnitName, Value = a.Value * b };
		}
		public static Unit operator /(Unit a, decimal b) {
			return new Unit { UnitName = a.UnitName, Value = a.Value / b };
		}
		public static Unit operator -(Unit a) {
			return new Unit { UnitName = a.UnitName, Value = -a.Value };
		}
		public static Unit operator +(Unit a, Unit b) {
			// Units are compared by name, so adding "1rem" and "2px" throws.
			if (a.UnitName != b.UnitName) {
				throw new Exception($"non matching units to add {a} and {b}");
			}
			return new Unit { UnitName = a.UnitName, Value = a.Value + b.Value };
		}
		public static Unit operator -(Unit a, Unit b) {
			if (a.UnitName != b.UnitName) {
				throw new Exception($"non matching units to subtract {a} and {b}");
			}
			return new Unit { UnitName = a.UnitName, Value = a.Value - b.Value };
		}
	}
}
