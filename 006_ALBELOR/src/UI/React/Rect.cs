/*
 * Holds a rectangle in CSS units and writes it as inline style text. decimal.MinValue marks a side
 * that is not set: Render leaves it out and Right and Bottom count it as 0.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace ALBELOR.UI.React
{
    public class Rect
    {
        public readonly string Unit;
        public readonly decimal Left = decimal.MinValue, Top = decimal.MinValue, Width = decimal.MinValue, Height = decimal.MinValue;
        public decimal Right { get { return GetVal(Left) + GetVal(Width); } }
        public decimal Bottom { get { return GetVal(Top) + GetVal(Height); } }
        private static decimal GetVal(decimal val)
        {
            return val == decimal.MinValue ? 0M : val;
        }
        public override string ToString()
        {
            return StyleCSSText;
        }
        public string StyleCSSText { get { var sb = new StringBuilder(); Render(sb); return sb.ToString(); } }
        private Rect() { }
        /// <summary>
        /// Example: Rect(10, width: 20) renders as "left:10px;width:20px;" and has Right 30, while
        /// Top and Height stay unset.
        /// </summary>
        public Rect(decimal left = decimal.MinValue, decimal top = decimal.MinValue, decimal width = decimal.MinValue, decimal height = decimal.MinValue, string unit = "px") { Unit = unit; Left = left; Top = top; Width = width; Height = height; }
        public void Render(StringBuilder sb)
        {
            // The invariant culture keeps a period as the decimal separator, whatever the current
            // culture.
            var ic = CultureInfo.InvariantCulture;
            AddCoord("left:", Left, Unit, sb, ic);
            AddCoord("top:", Top, Unit, sb, ic);
            AddCoord("width:", Width, Unit, sb, ic);
            AddCoord("height:", Height, Unit, sb, ic);
        }
        private static void AddCoord(string name, decimal val, string unit, StringBuilder sb, CultureInfo culture)
        {
            if (val != decimal.MinValue)
            {
                sb.Append(name);
                sb.Append(val.ToString(culture));
                sb.Append(unit);
                sb.Append(";");
            }
        }
        internal Tuple<string, string> GetDelta()
        {
            return null;
        }
        public void SetDelta(PointF animate) { }
        /// <summary>
        /// Width, height and unit are kept and the given offsets are added to Left and Top.
        /// </summary>
        public Rect Translate(decimal left, decimal top)
        {
            return new Rect(Left + left, Top + top, Width, Height, Unit);
        }
        public Rect Clone()
        {
            return new Rect(Left, Top, Width, Height, Unit);
        }
    }
}
