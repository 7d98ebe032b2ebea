/*
 * Turns a tree of Rule objects into CSS text in three passes. First, each top-level rule with a
 * lone class selector is indexed by that class. Any nested Style part naming such a class is
 * replaced by that rule's parts. Next, nested rules are flattened into top-level rules with
 * combined selectors, where & stands for the parent. Finally each flat rule is written through an
 * IndentedTextWriter, with media and keyframes blocks wrapping their child rules.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ALBELOR.UI.React;

namespace ALBELOR.CSS {
	public static class Generator {
		private static readonly char[] Operators = "+-/*".ToArray();
		/// <summary>
		/// If modify is given, it gets each declaration's text, and its return value becomes the
		/// whole written line, so it must supply its own semicolon. A null return falls back to the
		/// default line.
		/// </summary>
		public static string GetCSS(Rule[] rules, Func<string, string> modify = null) {
			if (rules == null) {
				throw new ArgumentNullException("no rules given to generate css");
			}

			Func<Declaration, string> modifyDecl = modify == null ? null : (decl => {
				var declString = decl.ToString();
				var modDeclString = modify(declString);
				return modDeclString;
			});
			// Extends are resolved before flattening, so the lookup map only sees selectors of the
			// top-level rules.
			var extendedRules = ResolveExtends(rules);
			var allRulesFlattened = extendedRules.SelectMany(r => GetAllRulesInTree(r)).ToArray();

			using (var sw = new StringWriter()) {
				using (var iw = new IndentedTextWriter(sw)) {
					foreach (var r in allRulesFlattened) {
						WriteRule(iw, r, modifyDecl);
					}
					return sw.ToString();
				}
			}
		}
		private static IEnumerable<string> GetSelectorComponents(string selector) {
			// A null selector yields one empty component, because splitting "" gives [""].
			return (selector??"").Split(',').Select(s => s.Trim());
		}
		/// <summary>
		/// True for a lone class such as ".btn-primary"; ".a .b" and "div" fail. A bare "." passes,
		/// because All is true on an empty string.
		/// </summary>
		private static bool IsSingleSelector(string selector) {
			return
				selector != null &&
				selector.StartsWith(".") &&
				selector.Substring(1).All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-')
				;
		}
		private static IEnumerable<Rule> ResolveExtends(Rule[] rules) {
			// Registers each rule under every lone-class component of its selector, so ".a, .b"
			// lands under both keys.
			var resolveExtendMap = (
				from r in rules
				from sc in GetSelectorComponents(r.Selector?.SelectorText)
				where IsSingleSelector(sc)
				let sp = new { Selector = sc, Rule = r }
				group sp by sp.Selector into g
				select new {
					Selector = g.Key, Rules = g.Select(e => e.Rule).ToArray()
				}
			).ToDictionary(
				e => e.Selector,
				e => e.Rules
			);
			return rules.Select(r => ExtendRule(r, resolveExtendMap, new List<Style>()));
		}
		/// <summary>
		/// Rebuilds a rule of the same kind with its parts extended. Include rules are copied with
		/// their path, flag or code, and their parts are left alone.
		/// </summary>
		private static Rule ExtendRule(Rule rule, Dictionary<string, Rule[]> resolveExtendMap, List<Style> extendChain) {
			switch (rule) {
				case IncludeFile includeFile:
					return new IncludeFile(includeFile.FilePath, includeFile.ThrowErrors);
				case IncludeCode code:
					return new IncludeCode(code.Code);
			}

			var declarations = (
				from p in rule.Declarations
				from pp in ExtendRulePart(p, resolveExtendMap, extendChain)
				select pp
			).ToArray();

			Rule newRule;
			switch (rule) {
				case Keyframes _:
					newRule = new Keyframes(rule.Selector, declarations);
					break;
				case MediaQuery mq:
					newRule = new MediaQuery(mq.Media, declarations);
					break;
				default:
					// A selectorless rule needs the parameterless constructor, because the other
					// one throws on null.
					newRule = rule.Selector == null
						? new Rule(declarations)
						: new Rule(rule.Selector, declarations)
						;
					break;
			}
			return newRule;
		}
		private static IEnumerable<IRulePart> ExtendRulePart(IRulePart part, Dictionary<string, Rule[]> resolveExtendMap, List<Style> extendChain) {
			switch (part) {
				case Style style: {
					// A Style with no registered class rule yields nothing, so it disappears from
					// the output.
					if (!resolveExtendMap.TryGetValue(style.SelectorText, out var additionalParts)) {
						yield break;
					}
					// Guards against cycles, such as .a pulling .b which pulls .a. A style already
					// in the chain is dropped with a trace warning.
					if (extendChain.Contains(style)) {
						Trace.WriteLine($"warning: style loop for {style} with chain {string.Join(";", extendChain)}");
						yield break;
					}
					// The chain is copied so that sibling branches don't see each other's entries.
					var childExtendChain = new List<Style>(extendChain) { style };
					// Splices in the parts of every rule registered for the class, expanding the
					// styles inside them in turn.
					var parts = additionalParts.SelectMany(p => p.Declarations).SelectMany(p => ExtendRulePart(p, resolveExtendMap, childExtendChain));
					foreach (var p in parts) {
						yield return p;
					}
					yield break;
				}
				case Rule rule:
					yield return ExtendRule(rule, resolveExtendMap, extendChain);
					yield break;
				case Declaration decl:
					yield return decl;
					yield break;
				case null:
					yield break;
				default:
					Trace.WriteLine("unknown rule part " + part.GetType());
					yield break;
			}
		}
		/// <summary>
		/// Reads every static Rule[] property of the type, public or not, and flattens each rule
		/// tree.
		/// </summary>
		private static IEnumerable<Rule> GetRulesOfTypeFlattened(Type type) {
			var ctlrs = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(p => p.PropertyType == typeof(Rule[])).ToArray();
			if (ctlrs != null) {
				foreach (var p in ctlrs) {
					var rules = (Rule[]) p.GetValue(null);
					foreach (var r in rules.SelectMany(r => GetAllRulesInTree(r))) {
						yield return r;
					}
				}
			}

			yield break;
		}
		/// <summary>
		/// Emits a rule under its combined selector, followed depth-first by its nested rules.
		/// Includes and keyframes pass through unchanged.
		/// </summary>
		private static IEnumerable<Rule> GetAllRulesInTree(Rule rule, string parentSelector = null) {
			switch (rule) {
				case IncludeFile include:
					yield return include;
					yield break;
				case IncludeCode code:
					yield return code;
					yield break;
				case Keyframes keyframes:
					yield return keyframes;
					yield break;
				case MediaQuery query: {
					var parts = FlattenRuleParts(rule).ToArray();
					var p = query.Media;
					// The parent selector is kept, so rules inside a media query nested in ".x"
					// still come out prefixed with ".x".
					var allRulesFlattened = parts.OfType<Rule>().SelectMany(r => GetAllRulesInTree(r, parentSelector)).ToArray();
					var newQuery = new MediaQuery(p, allRulesFlattened);
					yield return newQuery;
					yield break;
				}
			}

			// A plain rule without a selector produces nothing here.
			if (rule.Selector == null) {
				yield break;
			}
			// Parent ".card" and selector "& :hover, .title" give ".card :hover, .card .title".
			var selector = string.Join(", ",ReplaceAmpersand(parentSelector, rule.Selector.SelectorText));
			var declarations = FlattenRuleParts(rule).ToArray();

			// The emitted rule still holds its nested rules, but the writer only prints its
			// Declaration parts; the children follow as rules of their own.
			yield return new Rule(new Style(selector), declarations);
			foreach (var r in declarations.OfType<Rule>()) {
				foreach (var child in GetAllRulesInTree(r, selector)) {
					yield return child;
				}
			}
		}
		/// <summary>
		/// Yields every child-parent pair, child-major: parents ".a, .b" and child ".c" give ".a
		/// .c" and ".b .c".
		/// </summary>
		private static IEnumerable<string> ReplaceAmpersand(string parentSelector, string selector) {
			if (parentSelector == null) {
				yield return selector;
				yield break;
			}
			var parentComponents = GetSelectorComponents(parentSelector).ToArray();
			foreach (var component in GetSelectorComponents(selector)) {
				foreach (var parent in parentComponents) {
					yield return component.Contains("&") ? component.Replace("&", parent) : parent + " " + component;
				}
			}
		}
		private static IEnumerable<IRulePart> FlattenRuleParts(Rule rule) {
			return rule.Declarations.SelectMany(FlattenRulePart);
		}
		/// <summary>
		/// A selectorless rule other than a media query is inlined, so its declarations and nested
		/// rules become part of the parent. A media query stays a rule of its own.
		/// </summary>
		private static IEnumerable<IRulePart> FlattenRulePart(IRulePart part) {
			switch (part) {
				case Declaration decl:
					yield return decl;
					yield break;
				case MediaQuery query:
					yield return query;
					yield break;
				case Rule r when r.Selector == null:
					foreach (var p in FlattenRuleParts(r)) {
						yield return p;
					}
					yield break;
				case Rule r:
					yield return r;
					yield break;
				case Style style:
					yield return style;
					yield break;
				default:
					Trace.WriteLine($"ignore {part.GetType()} in flatten");
					yield break;
			}
		}
		private static readonly HashSet<string> DumpedDeclarations = new HashSet<string>();

		/// <summary>
		/// Include rules print their code unindented; a file include may throw while loading its
		/// content.
		/// </summary>
		private static void WriteRule(IndentedTextWriter iw, Rule rule, Func<Declaration, string> modifyDeclaration = null) {
			var style = rule.Selector;
			switch (rule) {
				case Keyframes keyframes:
					iw.Write("@keyframes " + style.CSSName + " ");
					WriteChildRuleDeclarations(iw, modifyDeclaration, keyframes.Declarations);
					return;
				case MediaQuery mediaRule:
					iw.WriteLine("@media " + mediaRule.Media + " ");
					WriteChildRuleDeclarations(iw, modifyDeclaration, mediaRule.Declarations);
					return;
				case IncludeFile includeFile:
					iw.WriteLineNoTabs(includeFile.Code);
					return;
				case IncludeCode includeCode:
					iw.WriteLineNoTabs(includeCode.Code);
					return;
			}

			iw.WriteLine(style.SelectorText + " ");
			WriteRuleDeclarations(iw, rule.Declarations, modifyDeclaration);
		}
		private static void WriteChildRuleDeclarations(IndentedTextWriter iw, Func<Declaration, string> modifyDeclaration, IRulePart[] declarations) {
			iw.WriteLine("{");
			iw.Indent++;
			// Declarations placed directly in a media or keyframes block are not written; only its
			// rules are.
			foreach (var r in declarations.OfType<Rule>()) {
				WriteRule(iw, r, modifyDeclaration);
			}
			iw.Indent--;
			iw.WriteLine("}");
		}
		private static void WriteRuleDeclarations(IndentedTextWriter iw, IRulePart[] declarations, Func<Declaration, string> modifyDeclaration = null) {
			iw.WriteLine("{");
			iw.Indent++;
			foreach (var d in declarations.OfType<Declaration>()) {
				var line = modifyDeclaration?.Invoke(d) ?? d + ";";
				iw.WriteLine(line);
			}
			iw.Indent--;
			iw.WriteLine("}");
		}
	}
}
