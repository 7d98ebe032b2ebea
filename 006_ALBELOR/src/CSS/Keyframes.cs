/*
 * A rule for a @keyframes block; the generator writes its nested rules inside.
 */
using ALBELOR.UI.React;

namespace ALBELOR.CSS {
	public class Keyframes : Rule {
		public override string ToString() {
			return $"keyframes {Selector}[{Declarations.Length}]";
		}
		public Keyframes(Style style, params IRulePart[] declarations): base(style, declarations) {}
	}
}
