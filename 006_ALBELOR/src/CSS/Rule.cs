/*
 * Base node of the CSS tree: an optional selector plus an ordered array of parts, which can be
 * declarations, styles or nested rules.
 */
using System;
using ALBELOR.UI.React;

namespace ALBELOR.CSS {
	public class Rule : IRulePart {
		public Style Selector;
		public IRulePart[] Declarations;
		public override string ToString() {
			return $"{Selector}[{Declarations.Length}]";
		}
		public Rule(Style selector, params IRulePart[] declarations) {
			// Passing null throws, so selectorless rules must use the other constructor.
			Selector = selector ?? throw new ArgumentNullException("selector cannot be null if given for a rule; missing static constructor with DOM.RegisterType?");
			Declarations = declarations;
		}
		public Rule(params IRulePart[] declarations) {
			Declarations = declarations;
		}
	}
}
