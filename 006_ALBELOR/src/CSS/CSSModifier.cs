using System;
using System.Globalization;
using System.Text;

// The project's own code, in the namespace its callers use (the AngleSharp.Css package has no
// such class): the declaration rewrite of the generated style sheets.
namespace AngleSharp.Css.Mod
{
	/// <summary>
	/// Rescales the rem values of CSS declarations to pixels for a given size of one rem, so a
	/// style sheet looks the same whatever root font size the browser has:
	/// with 16 pixels per rem, "margin: 0.5rem 1rem" becomes "margin: 8px 16px;".
	/// </summary>
	public class CSSModifier
	{
		readonly float RemPixel;

		public CSSModifier(float remPixel)
		{
			RemPixel = remPixel;
		}

		/// <summary>
		/// Takes a declaration "property: value" (without ";") and gives it back with its rem values
		/// in pixels, ending in ";", or null when it holds no rem value (the caller then keeps its
		/// own text). Quoted strings and url(…) are left as they are.
		/// </summary>
		public string ModifyDeclaration(string declaration)
		{
			if (declaration == null)
				return null;
			var colon = declaration.IndexOf(':');
			if (colon < 0 || declaration.IndexOf("rem", colon, StringComparison.OrdinalIgnoreCase) < 0)
				return null;
			var sb = new StringBuilder(declaration.Length);
			sb.Append(declaration, 0, colon + 1);
			var changed = false;
			var i = colon + 1;
			var n = declaration.Length;
			while (i < n)
			{
				var c = declaration[i];
				if (c == '"' || c == '\'')
				{
					var end = declaration.IndexOf(c, i + 1);
					end = end < 0 ? n : end + 1;
					sb.Append(declaration, i, end - i);
					i = end;
				}
				else if (string.Compare(declaration, i, "url(", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
				{
					var end = declaration.IndexOf(')', i);
					end = end < 0 ? n : end + 1;
					sb.Append(declaration, i, end - i);
					i = end;
				}
				else if ((char.IsDigit(c) || c == '.') && !IsNamePart(declaration, i - 1))
				{
					// a number, then its unit
					var start = i;
					while (i < n && (char.IsDigit(declaration[i]) || declaration[i] == '.'))
						i++;
					var unitEnd = i;
					while (unitEnd < n && (char.IsLetter(declaration[unitEnd]) || declaration[unitEnd] == '%'))
						unitEnd++;
					var unit = declaration.Substring(i, unitEnd - i);
					if (string.Equals(unit, "rem", StringComparison.OrdinalIgnoreCase)
						&& float.TryParse(declaration.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var rem))
					{
						sb.Append((rem * RemPixel).ToString("0.####", CultureInfo.InvariantCulture)).Append("px");
						changed = true;
					}
					else
						sb.Append(declaration, start, unitEnd - start);
					i = unitEnd;
				}
				else
				{
					sb.Append(c);
					i++;
				}
			}
			return changed ? sb.Append(';').ToString() : null;
		}

		/// <summary>
		/// A digit right after a letter, digit, '-' or '_' of a name (as in "h1" or "#a2") starts no
		/// number.
		/// </summary>
		static bool IsNamePart(string text, int index)
		{
			if (index < 0)
				return false;
			var c = text[index];
			if (char.IsLetterOrDigit(c) || c == '_')
				return true;
			// "-1.5rem": a minus sign before a number; "a-1": part of a name
			return c == '-' && index > 0 && (char.IsLetterOrDigit(text[index - 1]) || text[index - 1] == '_' || text[index - 1] == '-');
		}
	}
}
