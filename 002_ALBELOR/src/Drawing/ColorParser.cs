/*
 * Turns a color string into a Color in one of two forms. The first is a color the ColorConverter
 * can read, followed by separator-delimited modifiers such as "l20" or "c-10". The second is an
 * expression containing '(' after its first character, which is parsed into a tree and evaluated
 * recursively by Eval. Eval dispatches function names to helpers that work either on clamped 0-255
 * RGB or on the HSV struct, whose hue, saturation and value are all scaled to 0-255. Leaf strings
 * inside expressions go back through Parse, so plain colors with modifiers also work as function
 * arguments.
 */
using System;
using System.Drawing;
using ALBELOR.Math;
using System.Diagnostics;
using System.Globalization;

namespace ALBELOR.Drawing
{
	public class ColorParser
	{
		/// <summary>
		/// Weights for Luminance(Color); they sum to 1.0. They are public and mutable, so a change
		/// affects every later gray and luminance result.
		/// </summary>
		public static float LuminosityRed = 0.3086f;
		public static float LuminosityGreen = 0.6094f;
		public static float LuminosityBlue = 0.082f;
		const int MaxColorByte = 255;
		private static char[] colorpartseparators = new char[] { ';', ',', '|' };
		private static ColorConverter _ColorConverter = new ColorConverter();

		public static Color Parse(string s)
		{
			// Null or empty input gives Color.Empty rather than throwing.
			if (s == null || s == String.Empty)
				return Color.Empty;
			// treat strings with an expression as an expression
			if (s.IndexOf("(") > 0)
				return ParseString(s);
			// Example: "Red; l20" splits into "red" and "l20". The first part must be readable by
			// the ColorConverter, and each later part is a letter followed by a signed integer.
			string[] parts = s.Split(colorpartseparators);
			for (int i = 0; i < parts.Length; i++)
				parts[i] = parts[i].Trim().ToLower();
			s = parts[0];
			Color res = (Color)_ColorConverter.ConvertFromString(s);
			for (int i = 1; i < parts.Length; i++)
			{
				s = parts[i];
				// Parts shorter than two characters, such as an empty part left by a trailing
				// separator, are skipped.
				if (s.Length < 2)
					continue;
				// The digits are parsed before the letter is checked: a non-numeric suffix throws,
				// while an unknown letter with a valid number is silently ignored.
				int val = int.Parse(s.Substring(1));
				switch (s[0])
				{
					case 'l':
						res = Luminance(res, val);
						break;
					case 'c':
						res = Contrast(res, val);
						break;
				}
			}
			return res;
		}

		/// <summary>
		/// Clamps to the byte range; for example, -5 gives 0 and 300 gives 255.
		/// </summary>
		public static int ColorByte(int c)
		{
			if (c < 0)
				c = 0;
			if (c > MaxColorByte)
				c = MaxColorByte;
			return c;
		}

		private static Color ColorFromRGB(int r, int g, int b)
		{
			// Color.FromArgb with three components yields alpha 255, so every color built here is
			// opaque.
			return Color.FromArgb(ColorByte(r), ColorByte(g), ColorByte(b));
		}

		private static Color Contrast(Color color, int percent)
		{
			// Scales each channel by (100+percent)%: c20 turns 200 into 240, c-50 halves it, and
			// results above 255 clamp.
			percent = 100 + percent;
			return ColorFromRGB((color.R * percent) / 100, (color.G * percent) / 100, (color.B * percent) / 100);
		}

		private static int Luminance(Color color)
		{
			return (int)((color.R * LuminosityRed) + (color.G * LuminosityGreen) + (color.B * LuminosityBlue));
		}

		private static Color Gray(Color color)
		{
			int lum = Luminance(color);
			return ColorFromRGB(lum, lum, lum);
		}

		private static Color Sixt(Color color)
		{
			return ColorFromRGB(Sixt(color.R), Sixt(color.G), Sixt(color.B));
		}

		private static int Sixt(int i)
		{
			// Snaps a channel to the nearest multiple of 51, giving six levels from 0 to 255; for
			// example, 130 gives (155/51)*51 = 153.
			return ((i + 25) / 51) * 51;
		}

		private static Color Luminance(Color color, int percent)
		{
			// The percent is taken of 255 and added to each channel: l20 adds 51, turning
			// (100,150,200) into (151,201,251), with clamping at both ends.
			percent = (percent * MaxColorByte) / 100;
			return ColorFromRGB(color.R + percent, color.G + percent, color.B + percent);
		}

		private static int Hue(Color color)
		{
			return HSV.ColorToHSV(color).Hue;
		}

		private static int Saturation(Color color)
		{
			return HSV.ColorToHSV(color).Saturation;
		}

		private static int Value(Color color)
		{
			return HSV.ColorToHSV(color).Value;
		}

		private static Color Hue(Color color, int percent)
		{
			HSV hsv = HSV.ColorToHSV(color);
			// Multiplies the hue and wraps it with % 255; for example, hue 200 at 150 percent
			// gives 300 % 255 = 45.
			hsv.Hue = (hsv.Hue * percent) / 100 % MaxColorByte;
			return HSV.HSVtoColor(hsv);
		}

		private static Color Saturation(Color color, int percent)
		{
			HSV hsv = HSV.ColorToHSV(color);
			hsv.Saturation = ColorByte((hsv.Saturation * percent) / 100);
			return HSV.HSVtoColor(hsv);
		}

		private static Color Value(Color color, int percent)
		{
			HSV hsv = HSV.ColorToHSV(color);
			hsv.Value = ColorByte((hsv.Value * percent) / 100);
			return HSV.HSVtoColor(hsv);
		}

		private static Color ParseString(string s)
		{
			Debug.WriteLine("parse colorstring " + s);
			// The invariant culture keeps numeric literals parsed with '.' as the decimal
			// separator whatever the thread culture is.
			ALBELOR.Math.Expression expr = Parser.ParseExpr(s, System.Globalization.CultureInfo.InvariantCulture);
			Color c= (Color)Eval(expr);
			return c;
		}

		private static Color EvalColor(Expression expr)
		{
			return (Color)Eval(expr);
		}

		private static object Eval(Expression expr)
		{
			// A leaf is either a decimal literal or a string. A string goes back through Parse, so
			// names like "red" or "red;l10" work as arguments.
			if (expr.IsLeaf)
			{
				if (expr.Token is decimal)
					return (decimal)expr.Token;
				else
					return Parse((string)expr.Token);
			}
			else
			{
				// Function names are matched case-insensitively. Channel functions return an int,
				// not a Color, so they can only feed numeric arguments. Any other name is
				// evaluated by the expression's own Function.
				switch (((string)expr.Token).ToLower())
				{
					case "scale":
						return Scale(expr);
					case "mix":
						return Mix(expr);
					case "red":
						return (int)EvalColor(expr.Lhs).R;
					case "green":
						return (int)EvalColor(expr.Lhs).G;
					case "blue":
						return (int)EvalColor(expr.Lhs).B;
					case "lum":
					case "luminance":
						// With a second argument this returns an adjusted Color; with one argument
						// it returns the int luminance. Hue, sat and val follow the same pattern.
						if(expr.HasRhs)
    					return Luminance(EvalColor(expr.Lhs),EvalInt(expr.Rhs));
  						return Luminance(EvalColor(expr.Lhs));
					case "con":
					case "contrast":
						// Contrast always reads a second argument.
						return Contrast(EvalColor(expr.Lhs), EvalInt(expr.Rhs));
					case "hue":
						if(expr.HasRhs)
    					return Hue(EvalColor(expr.Lhs),EvalInt(expr.Rhs));
  						return Hue(EvalColor(expr.Lhs));
					case "sat":
					case "saturation":
						if(expr.HasRhs)
    					return Saturation(EvalColor(expr.Lhs),EvalInt(expr.Rhs));
  						return Saturation(EvalColor(expr.Lhs));
					case "val":
					case "value":
						if(expr.HasRhs)
    					return Value(EvalColor(expr.Lhs),EvalInt(expr.Rhs));
  						return Value(EvalColor(expr.Lhs));
					case "hsv":
					case "hsvcolor":
						return HSVColor(expr);
					case "rgb":
					case "rgbcolor":
						return RGBColor(expr);
					case "gray":
						return Gray(EvalColor(expr.Lhs));
					case "sixt":
						return Sixt(EvalColor(expr.Lhs));
					default:
						return expr.Function.Eval(expr);
				}
			}
		}

		/// <summary>
		/// Interpolates linearly between two ints: scale(100, 200, 25) gives 100 + 100*25/100 =
		/// 125.
		/// </summary>
		private static int Scale(Expression expr)
		{
			// NOTE: for now we do not scale alpha
			int v1 = EvalInt(expr[0]);
			int v2 = EvalInt(expr[1]);
			int pct = EvalInt(expr[2]);
			return v1 + ((v2 - v1) * pct) / 100;
		}

		private static Color RGBColor(Expression expr)
		{
			int red = EvalInt(expr[0]);
			int green = EvalInt(expr[1]);
			int blue = EvalInt(expr[2]);
			return ColorFromRGB(red, green, blue);
		}

		private static Color HSVColor(Expression expr)
		{
			int H = EvalInt(expr[0]);
			int S = EvalInt(expr[1]);
			int V = EvalInt(expr[2]);
			// The three arguments are clamped to 0-255 by the HSV constructor, so the hue is also
			// given on a 0-255 scale, not in degrees.
			Color c = HSV.HSVtoColor(new HSV(H, S, V));
			return c;
		}

		private static Color Mix(Expression expr)
		{
			Color c1 = (Color)Eval(expr[0]);
			Color c2 = (Color)Eval(expr[1]);
			int ratio = EvalInt(expr[2]);
			// The ratio is the percent taken from the second color, and 0 is treated as 50. With
			// ratio 25, a red channel of 200 mixed with 0 gives 200*75/100 = 150.
			if (ratio == 0)
				ratio = 50;
			int rem = 100 - ratio;
			return ColorFromRGB(((c1.R * rem) + (c2.R * ratio)) / 100, ((c1.G * rem) + (c2.G * ratio)) / 100, ((c1.B * rem) + (c2.B * ratio)) / 100);
		}

		private static int EvalInt(Expression expr)
		{
			// A leaf here must be numeric; a color-name leaf fails the cast.
			if (expr.IsLeaf)
			{
				return (int)(decimal)expr.Token;
			}
			else
			{
				object val = Eval(expr);
				// Non-numeric results, such as a Color returned by a nested function, become 0.
				if (val is int)
					return (int)val;
				else if (val is decimal)
					return (int)(decimal)val;
				else if (val is float)
					return (int)(float)val;
				else if (val is double)
					return (int)(double)val;
				else
					return 0;
			}
		}
	}

	/// <summary>
	/// Every component is clamped to 0-255 when constructed.
	/// </summary>
	public struct RGB
	{
		public int Red;
		public int Green;
		public int Blue;

		public RGB(int r, int g, int b)
		{
			Red = ColorParser.ColorByte(r);
			Green = ColorParser.ColorByte(g);
			Blue = ColorParser.ColorByte(b);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", Red, Green, Blue);
		}
	}

	/// <summary>
	/// All three components are stored on a 0-255 scale; a hue of 255 corresponds to 360 degrees.
	/// </summary>
	public struct HSV
	{
		public int Hue;
		public int Saturation;
		public int Value;

		public HSV(int h, int s, int v)
		{
			Hue = ColorParser.ColorByte(h);
			Saturation = ColorParser.ColorByte(s);
			Value = ColorParser.ColorByte(v);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", Hue, Saturation, Value);
		}

		/// <summary>
		/// Converts an HSV color value to RGB. Conversion formula
		/// adapted from http://en.wikipedia.org/wiki/HSV_color_space.
		/// All components are in [0, 255].
		/// </summary>
		public static RGB HSVtoRGB(int H, int S, int V)
		{
			return HSVtoRGB(new HSV(H, S, V));
		}

		public static Color HSVtoColor(HSV hsv)
		{
			RGB rgb = HSVtoRGB(hsv);
			return Color.FromArgb(rgb.Red, rgb.Green, rgb.Blue);
		}

		public static Color HSVtoColor(int H, int S, int V)
		{
			return HSVtoColor(new HSV(H, S, V));
		}

		public static RGB HSVtoRGB(HSV HSV)
		{
			double H, S, V;
			double R = 0, G = 0, B = 0;
			// Maps the 0-255 hue to degrees. Since 255 becomes 360, the modulo that follows folds
			// it back to 0.
			H = (HSV.Hue / 255.0) * 360.0;
			S = HSV.Saturation / 255.0;
			V = HSV.Value / 255.0;

			H %= 360;
			// Zero saturation means gray: every channel equals the value, and the hue is ignored.
			if (S == 0f)
			{
				R = V;
				G = V;
				B = V;
			}
			else
			{
				double f, p, q, t;
				int i;

				double we = H / 60;                // sector 0 to 5

				i = (int)System.Math.Floor(we);
				f = we - i;                       // fractional part of h
				p = V * (1 - S);
				q = V * (1 - S * f);
				t = V * (1 - S * (1 - f));

				// Each 60-degree sector uses a different order of V, p, q and t. The default case
				// covers sector 5.
				switch (i)
				{
					case 0:
						R = V;
						G = t;
						B = p;
						break;

					case 1:
						R = q;
						G = V;
						B = p;
						break;

					case 2:
						R = p;
						G = V;
						B = t;
						break;

					case 3:
						R = p;
						G = q;
						B = V;
						break;

					case 4:
						R = t;
						G = p;
						B = V;
						break;

					default:
						R = V;
						G = p;
						B = q;
						break;
				}
			}

			// Truncation rather than rounding means a round trip through RGBtoHSV can lose a step
			// in a channel.
			return new RGB((int)(R * 255.0), (int)(G * 255.0), (int)(B * 255.0));
		}

		public static HSV ColorToHSV(Color color)
		{
			return RGBtoHSV(color.R, color.G, color.B);
		}

		/// <summary>Converts an RGB color value to HSV. Conversion formula
		/// adapted from http://en.wikipedia.org/wiki/HSV_color_space.
		/// All components are in [0, 255].
		/// </summary>
		public static HSV RGBtoHSV(int r, int g, int b)
		{
			return RGBtoHSV(new RGB(r, g, b));
		}

		public static HSV RGBtoHSV(RGB RGB)
		{
			double H, S, V;
			double R = RGB.Red / 255.0;
			double G = RGB.Green / 255.0;
			double B = RGB.Blue / 255.0;
			double h, s, v;

			double min = System.Math.Min(System.Math.Min(R, G), B);
			double max = System.Math.Max(System.Math.Max(R, G), B);
			v = max;
			double delta = max - min;

			// For black or any gray, hue and saturation are set to 0.
			if (max == 0 || delta == 0)
			{
				// R, G, and B must be 0, or all the same.
				// In this case, S is 0, and H is undefined.
				// Using H = 0 is as good as any...
				s = 0;
				h = 0;
			}
			else
			{
				s = delta / max;

				if (R == max)
				{
					h = (G - B) / delta;        // between yellow & magenta
				}
				else if (G == max)
				{
					h = 2 + ((B - R) / delta);  // between cyan & yellow
				}
				else
				{
					h = 4 + ((R - G) / delta);  // between magenta & cyan
				}
			}

			// Scale h to degrees.
			h *= 60;

			// When red is the largest channel and blue exceeds green, h is negative and is wrapped
			// into 0-360.
			if (h < 0)
			{
				h += 360;
			}
			// Degrees are scaled back to 0-255 and truncated; for example, pure green (120
			// degrees) gives a hue of 85.
			return new HSV((int)((h / 360.0) * 255.0), (int)(s * 255.0), (int)(v * 255.0));
		}
	}
}
