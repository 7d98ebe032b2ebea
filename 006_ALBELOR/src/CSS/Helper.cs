/*
 * Converts between dash-separated CSS names and PascalCase identifiers.
 */
using System.Linq;
using System.Text;

namespace ALBELOR.CSS {
	public static class Helper {
		private static string ToCamelCase(string s) {
			// Empty segments become "_", so "-webkit-x" gives "_WebkitX".
			return s.Length > 0 ? s.Substring(0, 1).ToUpper() + s.Substring(1) : "_";
		}
		public static string GetCamelCaseName(string name) {
			return string.Concat(name.Split('-').Select(ToCamelCase));
		}
		/// <summary>
		/// Puts a dash before each capital except at the start or after a digit: "FontSize" gives
		/// "font-size", "ABC" gives "a-b-c", "H2Title" gives "h2title".
		/// </summary>
		public static string GetCSSName(string name) {
			var inLowerCase = false;
			var sb = new StringBuilder();
			foreach (var c in name) {
				if (char.IsUpper(c)) {
					if (sb.Length > 0 && !inLowerCase) {
						sb.Append('-');
					}
					sb.Append(char.ToLower(c));
				}
				else {
					sb.Append(c);
				}

				// Holds whether the previous character was a digit.
				inLowerCase = char.IsDigit(c);
			}
			return sb.ToString();
		}
	}
}
