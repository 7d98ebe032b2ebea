/*
 * Converts an RGBA color to hue, saturation and value, each in 0..1; alpha is dropped.
 */
using System.Linq;

namespace ALBELOR.CSS.Color {
	public struct Hsv {
		public Hsv(float h, float s, float v) {
			H = h;
			S = s;
			V = v;
		}
		public float H { get; }
		public float S { get; }
		public float V { get; }
		public static Hsv FromRgba(Rgba color) {
			var r = color.R / 255f;
			var b = color.B / 255f;
			var g = color.G / 255f;
			var Cmax = new[] { r, g, b }.Max();
			var Cmin = new[] { r, g, b }.Min();
			var delta = Cmax - Cmin;
			var H = 0.0f; // Hue
			var S = 0.0f; // Saturation
			var V = Cmax; // Value

			if (Cmax != 0) {
				S = delta / Cmax;
			}

			// Grays have no hue, so H stays 0.
			if (Cmax == Cmin) {
				H = 0;
			} else if (Cmax == r) {
				H = (g - b) / delta + (g < b ? 6 : 0);
			} else if (Cmax == g) {
				H = (b - r) / delta + 2;
			}
			else if (Cmax == b) {
				H = (r - g) / delta + 4;
			}
			H /= 6;
			return new Hsv(H, S, V);
		}
	}
}
