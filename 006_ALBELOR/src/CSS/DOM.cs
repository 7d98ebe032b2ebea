/*
 * Builds CSS from C# through static helpers. The factories pair a fixed CSS property name with a
 * raw string value to make a Declaration, and the selector helpers compose Rule, MediaQuery and
 * Keyframes objects. RegisterStyles<T> uses reflection to fill each null static Style field of a
 * type with a new instance and gives it a CSS name. That name comes from a NameAttribute, a
 * caller-supplied provider, or the type's namespace plus the field name, optionally replaced by a
 * generated code. It must run before those fields are read. GetRulesOfType gathers Rule[]
 * properties across an object's base chain, and LoadCustomSettings and SaveCustomSettings map an
 * object's instance fields to and from one JSON file whose path both compute the same way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ALBELOR.CSS;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using ALBELOR.UI.Manager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable enable

namespace ALBELOR.CSS
{
    /// <summary>
    /// All members are static, so the caches, the counter and the switches below are shared by the
    /// whole process; the names styles receive depend on the order in which types are registered
    /// and on the switch values at that moment.
    /// </summary>
    public static class DOM
    {
        /// <summary>
        /// Lets a Rule[] property be written as one call with a list of rules; the params array the
        /// caller builds is returned as is, so RuleSet() yields an empty array and RuleSet(a, b)
        /// yields the two rules in call order, which GetRulesOfType later reads back through
        /// reflection.
        /// </summary>
        public static Rule[] RuleSet(params Rule[] rules)
        {
            return rules;
        }

        /// <summary>
        /// Selects only the instance properties each type declares itself, public or not;
        /// GetPropertiesRecursive applies it per type along the base chain, and DeclaredOnly is
        /// what stops an inherited public property being reported again for every descendant.
        /// </summary>
        const BindingFlags BindingFlagsAllInstanceDeclared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance;

       
        /// <summary>
        /// When true, RegisterStyles replaces default-derived names with short generated codes. It
        /// is read only at registration time and only for fields with no NameAttribute and no
        /// nameProvider, so it must be set before the RegisterStyles calls it should affect; styles
        /// already created keep their names.
        /// </summary>
        public static bool ScrambleStyleNames = false;
        static int NextCacheId = 0;
        /// <summary>
        /// Every generated name starts with this text; without it a code such as "1a" would begin
        /// with a digit, which a CSS class selector cannot start with unescaped.
        /// </summary>
        static string ObfuscatePrefix = "albelor_";

        /// <summary>
        /// Maps an unscrambled style name to a generated one by formatting the next counter value
        /// with CodeFromInt and adding the prefix. Codes follow the order of factory calls: the
        /// first name produced becomes albelor_0, the eleventh albelor_a, and the sixty-third
        /// albelor_10.
        /// </summary>
        static Cache<string, string> ObfuscateMap = new(s => ObfuscatePrefix + CodeFromInt(NextCacheId++));
        /// <summary>
        /// The 62 digit symbols used by CodeFromInt, in digit-value order: index 0 is '0', index 10
        /// is 'a', index 36 is 'A' and index 61 is 'Z'.
        /// </summary>
        const string Letters = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Writes n in base 62 with the most significant digit first, using Letters as digits. For
        /// n = 125: 125 / 62 gives p = 2 with remainder 1, the recursive call for 2 returns "2",
        /// and Letters[1] is appended, giving "21". For n = 62 the result is "10", and any n below
        /// 62 gives a single character.
        /// </summary>
        static string CodeFromInt(int n)
        {
            var m = Letters.Length;
            var p = n / m;
            // The recursive call produces the higher digits before the current remainder is
            // appended, so the output reads from the largest place down; when p is 0 the null
            // prefix concatenates as an empty string.
            return (p > 0 ? CodeFromInt(p) : null) + Letters[n % m];
        }

        /// <summary>
        /// Supplies, per type, the namespace text that RegisterStyles turns into a name prefix;
        /// GetNameSpaceForStyle is the factory for each type's entry.
        /// </summary>
        static Cache<Type, string> TypeNamespaceNames = new(GetNameSpaceForStyle);

        /// <summary>
        /// Creates a Style for every null static Style field visible on T and gives it a CSS name.
        /// For each field the name source is chosen in this order: a NameAttribute, then
        /// nameProvider, then the type's namespace prefix plus the field name, optionally
        /// scrambled. Until this runs, such fields stay null unless assigned elsewhere. A second
        /// call for the same T skips fields already set, so the first names are kept.
        /// </summary>
        public static void RegisterStyles<T>(Func<FieldInfo, string>? nameProvider = null)
        {
            var t = typeof(T);

            // FlattenHierarchy adds the public and protected static fields of base classes but not
            // their private ones. Such an inherited field lives on the base type, so registering a
            // derived type first fills it with a name built from the derived type's prefix.
            var fields = t
                .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(IsStyleField).ToArray();

            // A type without Style fields returns here before its namespace is looked up, so no
            // namespace entry is requested for it.
            if (fields.Length == 0)
                return;


            // Either the NameSpaceAttribute value or text such as "App.UI_Panel.Item" built from
            // the namespace and declaring-type chain; see GetNameSpaceForStyle.
            var ns = TypeNamespaceNames[t];
            // Rewrites the namespace for use inside a class name and adds a separator: '.' and '`'
            // become '-', '+' becomes '_', and '_' is appended. For "App.UI_Panel.Item`1" the
            // prefix is "App-UI_Panel-Item-1_". An empty namespace gives null, which concatenates
            // as nothing, so names are then the bare field or attribute name.
            var ns2 = string.IsNullOrEmpty(ns) ? null : ns.Replace(".", "-").Replace("`", "-").Replace("+", "_") + "_";

            foreach (var f in fields)
            {
                // A field can also be non-null because code assigned it or because registering
                // another type filled the shared inherited field; in every case the existing
                // instance and its name are left as they are.
                if (f.GetValue(null) is not null)
                    continue; // the style has already been created


                // Throws on the first readonly Style field found; the loop does not roll back, so
                // fields processed before it are already filled and stay filled.
                if (f.IsInitOnly)
                    throw new Exception($"style field {t}.{f.Name} cannot be readonly/initonly");

                var prop = f.Name;


                // When the field carries this attribute, it takes precedence over both
                // nameProvider and ScrambleStyleNames.
                NameAttribute attr = f.GetCustomAttribute<NameAttribute>();


                string name;
                if (attr is not null)
                {
                    // An explicit Name wins. Otherwise LowerFieldName selects plain lowercasing of
                    // the field name, and without it the name comes from Helper.GetCSSName applied
                    // to the field name. For a field HeaderTitle with LowerFieldName set, the
                    // result is "headertitle".
                    name = attr.Name ?? (attr.LowerFieldName ? prop.ToLower() : Helper.GetCSSName(prop));
                    // Prefix adds the same namespace prefix the default branch uses, and a null
                    // prefix leaves the name unchanged; names chosen through the attribute are
                    // never scrambled.
                    if (attr.Prefix)
                        name = ns2 + name;
                }
                else if (nameProvider is not null)
                    name = nameProvider(f);
                else
                {
                    // Default naming is the prefix plus the field name exactly as declared: a
                    // field Header in class Panel of namespace App.UI becomes
                    // "App-UI_Panel_Header".
                    name = ns2 + prop;
                    // The lookup key is the full prefixed name, so the same field name in two
                    // types gives two different keys and each gets its own code when first
                    // produced.
                    if (ScrambleStyleNames)
                        name = ObfuscateMap[name];
                }

                // Instantiates the field's declared type, which may be Style or a subclass;
                // Activator needs a public parameterless constructor on that type and throws
                // otherwise. The cast always succeeds because IsStyleField already required the
                // field type to be Style or derived from it.
                var style = (Style)Activator.CreateInstance(f.FieldType);
                // The name is set before the field is written, so once the field turns non-null
                // its Style already carries the chosen name.
                style.CSSName = name;
                // The field is static, so the target is null; from now on the field is non-null
                // and later registrations skip it.
                f.SetValue(null, style);
            }
        }

        /// <summary>
        /// Returns the raw namespace text for a type. A NameSpaceAttribute value is used verbatim.
        /// Otherwise the result is the CLR namespace, an underscore, and the names of the type and
        /// its enclosing types joined with dots from the outermost inward. Class Item nested in
        /// Panel in namespace App.UI gives "App.UI_Panel.Item", and a type in the global namespace
        /// gives "_Panel.Item" because its null namespace concatenates as empty.
        /// </summary>
        private static string GetNameSpaceForStyle(Type type)
        {
            string? ns = type.GetCustomAttribute<NameSpaceAttribute>()?.NameSpace;
            if (ns is null)
            {
                // GetParentTypeChain yields the type itself first and its outermost container
                // last, so Reverse puts the outermost type at the front of the dotted list.
                ns = type.Namespace + "_" + string.Join(".", GetParentTypeChain(type).Reverse().Select(GetSimpleTypeName));
            }
            return ns;
        }

        /// <summary>
        /// Type.Name carries no namespace or enclosing type, but a generic type keeps its arity
        /// suffix, as in "Item`1", which is why RegisterStyles replaces '`' in the prefix.
        /// </summary>
        private static string GetSimpleTypeName(Type type)
        {
            return type.Name;
        }

        /// <summary>
        /// Walks DeclaringType links outward, starting with the given type itself and ending after
        /// the outermost type, whose DeclaringType is null; a type that is not nested yields only
        /// itself.
        /// </summary>
        private static IEnumerable<Type> GetParentTypeChain(Type type)
        {
            while (type is not null)
            {
                yield return type;
                type = type.DeclaringType;
            }
        }

        /// <summary>
        /// Gives the same chain as GetBaseTypeChain but with the root first, normally
        /// System.Object, down to the given type, so members of ancestors are listed before those
        /// of descendants.
        /// </summary>
        private static IEnumerable<Type> GetBaseTypeChainFromRoot(Type type)
        {
            return GetBaseTypeChain(type).Reverse();
        }

        /// <summary>
        /// Yields the type itself and then each BaseType in turn until null; for a class the last
        /// item is System.Object. The sequence is lazy, and Reverse in the caller buffers it in
        /// full.
        /// </summary>
        private static IEnumerable<Type> GetBaseTypeChain(Type type)
        {
            while (type is not null)
            {
                yield return type;
                type = type.BaseType;
            }
        }

        /// <summary>
        /// Each type in the chain contributes only the instance properties it declares, public and
        /// non-public, in root-to-leaf order, so a property inherited unchanged appears once, under
        /// the type that declares it.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetPropertiesRecursive(Type type)
        {
            return GetBaseTypeChainFromRoot(type).SelectMany(t => t.GetProperties(BindingFlagsAllInstanceDeclared));
        }

        /// <summary>
        /// Holds, per runtime type, the properties whose declared type is exactly Rule[]; a
        /// property typed as an array of a Rule subclass or as IEnumerable&lt;Rule&gt; is not
        /// picked up. The filter runs over the root-first list, so base-class properties come ahead
        /// of derived ones.
        /// </summary>
        readonly static Cache<Type, PropertyInfo[]> RulePropertiesOfType = new(type => GetPropertiesRecursive(type).Where(p => p.PropertyType == typeof(Rule[])).ToArray());

        /// <summary>
        /// Reads every Rule[] property of the instance's runtime type, concatenates the arrays in
        /// property order with base classes first, and drops null entries. A base property
        /// returning [a, null] and a derived one returning [b] give [a, b], and an object with no
        /// such properties yields an empty array.
        /// </summary>
        public static Rule[] GetRulesOfType(object instance)
        {
            return RulePropertiesOfType[instance.GetType()].SelectMany(r => (Rule[])r.GetValue(instance)).Where(r => r is not null).ToArray();
        }

        /// <summary>
        /// Builds one rule whose selector lists each style as a class selector, separated by
        /// commas: styles x and y give ".x, .y", each style contributing its string form through
        /// interpolation. An empty sequence gives an empty selector string.
        /// </summary>
        public static Rule Def(IEnumerable<Style> styles, params IRulePart[] declarations)
        {
            return Def(string.Join(", ", styles.Select(selector => $".{selector}")), declarations);
        }

        /// <summary>
        /// Adds '&amp;' with no space, which in CSS nesting syntax binds the selector to the
        /// enclosing rule's own element: AndDef(":hover") gives "&amp;:hover".
        /// </summary>
        public static Rule AndDef(string selector, params IRulePart[] declarations)
        {
            return Def("&" + selector, declarations);
        }

        /// <summary>
        /// '&amp;' followed by a space makes a descendant selector relative to the enclosing rule:
        /// ChildDef("span") gives "&amp; span", which matches span elements at any depth.
        /// </summary>
        public static Rule ChildDef(string selector, params IRulePart[] declarations)
        {
            return Def("& " + selector, declarations);
        }

        /// <summary>
        /// Uses the child combinator, so only immediate children match: DirectChildDef("li") gives
        /// "&amp; &gt; li".
        /// </summary>
        public static Rule DirectChildDef(string selector, params IRulePart[] declarations)
        {
            return Def("& > " + selector, declarations);
        }

        /// <summary>
        /// Each style becomes "&amp;.name" and the entries are joined with commas, so the rule
        /// applies when the enclosing element also carries any of the listed classes; styles a and
        /// b give "&amp;.a, &amp;.b".
        /// </summary>
        public static Rule AndDef(IEnumerable<Style> styles, params IRulePart[] declarations)
        {
            return Def(string.Join(", ", styles.Select(selector => $"&.{selector}")), declarations);
        }

        /// <summary>
        /// Every entry repeats '&amp;' so each part of the comma list stays relative to the
        /// enclosing rule: styles a and b give "&amp; .a, &amp; .b".
        /// </summary>
        public static Rule ChildDef(IEnumerable<Style> styles, params IRulePart[] declarations)
        {
            return Def(string.Join(", ", styles.Select(selector => $"& .{selector}")), declarations);
        }

        /// <summary>
        /// Same as the descendant form but with the child combinator on each entry: styles a and b
        /// give "&amp; &gt; .a, &amp; &gt; .b".
        /// </summary>
        public static Rule DirectChildDef(IEnumerable<Style> styles, params IRulePart[] declarations)
        {
            return Def(string.Join(", ", styles.Select(selector => $"& > .{selector}")), declarations);
        }

        /// <summary>
        /// String entries are attached verbatim after '&amp;', so each must carry its own '.', ':'
        /// or '[': [":hover", ".active"] gives "&amp;:hover, &amp;.active".
        /// </summary>
        public static Rule AndDef(IEnumerable<string> styles, params IRulePart[] declarations)
        {
            return Def(string.Join(", ", styles.Select(selector => "&" + selector)), declarations);
        }

        /// <summary>
        /// Raw selector strings become descendant selectors joined by commas: ["p", "ul li"] gives
        /// "&amp; p, &amp; ul li".
        /// </summary>
        public static Rule ChildDef(IEnumerable<string> styles, params IRulePart[] declarations)
        {
            return Def(string.Join(", ", styles.Select(selector => "& " + selector)), declarations);
        }

        /// <summary>
        /// Raw selector strings become child selectors: ["a", "button"] gives "&amp; &gt; a, &amp;
        /// &gt; button"; in a multi-part entry such as "ul li", only the first part must be a
        /// direct child.
        /// </summary>
        public static Rule DirectChildDef(IEnumerable<string> styles, params IRulePart[] declarations)
        {
            return Def(string.Join(", ", styles.Select(selector => "& > " + selector)), declarations);
        }

        /// <summary>
        /// The result is typed as Rule, so a media block can sit in the same Rule[] lists as
        /// ordinary rules; the media text is passed on untouched, for example "(max-width: 600px)".
        /// </summary>
        public static Rule MediaQuery(string media, params IRulePart[] declarations)
        {
            return new MediaQuery(media, declarations);
        }

        /// <summary>
        /// Wraps the selector text in a new Style so every string-selector overload ends in
        /// Def(Style, ...), the single place where a Rule with a selector is created.
        /// </summary>
        public static Rule Def(string selector, params IRulePart[] declarations)
        {
            return Def(new Style(selector), declarations);
        }

        /// <summary>
        /// Passes the Style object itself as the selector, whereas the AndDef, ChildDef and
        /// DirectChildDef Style overloads first wrap its string form in a class selector.
        /// </summary>
        public static Rule Def(Style selector, params IRulePart[] declarations)
        {
            return new Rule(selector, declarations);
        }

        /// <summary>
        /// Turns the style into a class selector and reuses the string AndDef: a style whose string
        /// form is "btn" yields "&amp;.btn".
        /// </summary>
        public static Rule AndDef(Style selector, params IRulePart[] declarations)
        {
            return AndDef($".{selector}", declarations);
        }

        /// <summary>
        /// Yields "&amp; .name" through the string ChildDef, matching descendants that carry the
        /// style's class.
        /// </summary>
        public static Rule ChildDef(Style selector, params IRulePart[] declarations)
        {
            return ChildDef($".{selector}", declarations);
        }

        /// <summary>
        /// Yields "&amp; &gt; .name" through the string DirectChildDef, matching only immediate
        /// children with the style's class.
        /// </summary>
        public static Rule DirectChildDef(Style selector, params IRulePart[] declarations)
        {
            return DirectChildDef($".{selector}", declarations);
        }

        /// <summary>
        /// Unlike every other Def overload, no selector is passed, so the Rule holds only its
        /// parts.
        /// </summary>
        public static Rule Def(params IRulePart[] declarations)
        {
            return new Rule(declarations);
        }

        /// <summary>
        /// Takes a Style as the animation name, so a keyframes block can be named by a registered
        /// style field and carry that field's generated name; the declarations are the frame parts.
        /// </summary>
        public static Keyframes Keyframes(Style name, params IRulePart[] declarations)
        {
            return new Keyframes(name, declarations);
        }

        /// <summary>
        /// Joins the parts with single spaces and passes the result to the string overload; with
        /// one string argument C# picks the non-params overload as the better match, so this does
        /// not call itself. BoxShadow("0", "2px", "4px", "black") gives "0 2px 4px black". No
        /// commas are added between shadow layers.
        /// </summary>
        public static Declaration BoxShadow(params string[] values)
        {
            return BoxShadow(string.Join(" ", values));
        }

        /// <summary>
        /// Same space joining for the radii: BorderRadius("4px", "0", "4px", "0") gives "4px 0 4px
        /// 0"; a '/' between horizontal and vertical radii must be passed as its own part.
        /// </summary>
        public static Declaration BorderRadius(params string[] values)
        {
            return BorderRadius(string.Join(" ", values));
        }

        /// <summary>
        /// Every factory from here on pairs a fixed CSS property name with the caller's value,
        /// which is stored as given with no validation, trimming or unit handling; an empty or
        /// malformed value goes into the Declaration unchanged.
        /// </summary>
        public static Declaration PointerEvents(string val)
        {
            return new("pointer-events", val);
        }

        public static Declaration BackdropFilter(string val)
        {
            return new("backdrop-filter", val);
        }

        /// <summary>
        /// A leading underscore in a factory name stands for a leading hyphen in the property name,
        /// which a C# identifier cannot start with; this one emits "-webkit-overflow-scrolling".
        /// </summary>
        public static Declaration _WebkitOverflowScrolling(string val)
        {
            return new("-webkit-overflow-scrolling", val);
        }

        /// <summary>
        /// The prefixed and unprefixed declarations are separate objects, so a rule that needs both
        /// must contain both, for example BackdropFilter(v) and _WebkitBackdropFilter(v) with the
        /// same v.
        /// </summary>
        public static Declaration _WebkitBackdropFilter(string val)
        {
            return new("-webkit-backdrop-filter", val);
        }

        public static Declaration _WebkitBorderRadius(string val)
        {
            return new("-webkit-border-radius", val);
        }

        public static Declaration _WebkitBackfaceVisibility(string val)
        {
            return new("-webkit-backface-visibility", val);
        }

        public static Declaration _WebkitMaskImage(string val)
        {
            return new ("-webkit-mask-image", val);
        }

        public static Declaration _WebkitMaskSize(string val)
        {
            return new("-webkit-mask-size", val);
        }

        public static Declaration AlignContent(string val)
        {
            return new("align-content", val);
        }

        public static Declaration AlignItems(string val)
        {
            return new("align-items", val);
        }

        public static Declaration AlignmentBaseline(string val)
        {
            return new("alignment-baseline", val);
        }

        /// <summary>
        /// Serves as the field filter in RegisterStyles. Only the declared field type is tested, so
        /// a field typed as object or an interface does not match, whatever it holds at run time.
        /// </summary>
        public static bool IsStyleField(FieldInfo field)
        {
            return IsSameOrSubclass(typeof(Style), field.FieldType);
        }

        /// <summary>
        /// True for the type itself or any class derived from it; IsSubclassOf alone returns false
        /// when both types are equal, which is why the equality test comes first.
        /// </summary>
        public static bool IsSameOrSubclass(Type baseType, Type derivedType)
        {
            return derivedType == baseType || derivedType.IsSubclassOf(baseType);
        }

        public static Declaration AlignSelf(string val)
        {
            return new("align-self", val);
        }

        public static Declaration All(string val)
        {
            return new("all", val);
        }

        public static Declaration Animation(string val)
        {
            return new("animation", val);
        }

        public static Declaration AnimationDelay(string val)
        {
            return new("animation-delay", val);
        }

        public static Declaration AnimationDirection(string val)
        {
            return new("animation-direction", val);
        }

        public static Declaration AnimationDuration(string val)
        {
            return new("animation-duration", val);
        }

        public static Declaration AnimationFillMode(string val)
        {
            return new("animation-fill-mode", val);
        }

        public static Declaration AnimationIterationCount(string val)
        {
            return new("animation-iteration-count", val);
        }

        public static Declaration AnimationName(string val)
        {
            return new("animation-name", val);
        }

        public static Declaration AnimationPlayState(string val)
        {
            return new("animation-play-state", val);
        }

        public static Declaration AnimationTimingFunction(string val)
        {
            return new("animation-timing-function", val);
        }

        public static Declaration Appearance(string val)
        {
            return new("appearance", val);
        }

        public static Declaration Azimuth(string val)
        {
            return new("azimuth", val);
        }

        /// <summary>
        /// Shorthand: in CSS a longhand such as BackgroundColor placed after it in the same rule
        /// overrides the matching part, while the shorthand placed after a longhand resets it, so
        /// the order of declarations inside one rule matters.
        /// </summary>
        public static Declaration Background(string val)
        {
            return new("background", val);
        }

        public static Declaration BackgroundAttachment(string val)
        {
            return new("background-attachment", val);
        }

        public static Declaration BackgroundBlendMode(string val)
        {
            return new("background-blend-mode", val);
        }

        public static Declaration BackgroundClip(string val)
        {
            return new("background-clip", val);
        }

        public static Declaration BackgroundColor(string val)
        {
            return new("background-color", val);
        }

        public static Declaration BackgroundImage(string val)
        {
            return new("background-image", val);
        }

        public static Declaration BackgroundImageTransform(string val)
        {
            return new("background-image-transform", val);
        }

        public static Declaration BackgroundOrigin(string val)
        {
            return new("background-origin", val);
        }

        public static Declaration BackgroundPosition(string val)
        {
            return new("background-position", val);
        }

        public static Declaration BackgroundRepeat(string val)
        {
            return new("background-repeat", val);
        }

        public static Declaration BackgroundSize(string val)
        {
            return new("background-size", val);
        }

        public static Declaration BaselineShift(string val)
        {
            return new("baseline-shift", val);
        }

        public static Declaration BlockOverflow(string val)
        {
            return new("block-overflow", val);
        }

        public static Declaration BlockSize(string val)
        {
            return new("block-size", val);
        }

        public static Declaration BlockStep(string val)
        {
            return new("block-step", val);
        }

        public static Declaration BlockStepAlign(string val)
        {
            return new("block-step-align", val);
        }

        public static Declaration BlockStepInsert(string val)
        {
            return new("block-step-insert", val);
        }

        public static Declaration BlockStepRound(string val)
        {
            return new("block-step-round", val);
        }

        public static Declaration BlockStepSize(string val)
        {
            return new("block-step-size", val);
        }

        public static Declaration BookmarkLabel(string val)
        {
            return new("bookmark-label", val);
        }

        public static Declaration BookmarkLevel(string val)
        {
            return new("bookmark-level", val);
        }

        public static Declaration BookmarkState(string val)
        {
            return new("bookmark-state", val);
        }

        /// <summary>
        /// Takes width, style and color in one string, as in "1px solid #ccc"; without a style
        /// keyword CSS uses none and no border is drawn.
        /// </summary>
        public static Declaration Border(string val)
        {
            return new("border", val);
        }

        public static Declaration BorderBlock(string val)
        {
            return new("border-block", val);
        }

        public static Declaration BorderBlockColor(string val)
        {
            return new("border-block-color", val);
        }

        public static Declaration BorderBlockEnd(string val)
        {
            return new("border-block-end", val);
        }

        public static Declaration BorderBlockEndColor(string val)
        {
            return new("border-block-end-color", val);
        }

        public static Declaration BorderBlockEndStyle(string val)
        {
            return new("border-block-end-style", val);
        }

        public static Declaration BorderBlockEndWidth(string val)
        {
            return new("border-block-end-width", val);
        }

        public static Declaration BorderBlockStart(string val)
        {
            return new("border-block-start", val);
        }

        public static Declaration BorderBlockStartColor(string val)
        {
            return new("border-block-start-color", val);
        }

        public static Declaration BorderBlockStartStyle(string val)
        {
            return new("border-block-start-style", val);
        }

        public static Declaration BorderBlockStartWidth(string val)
        {
            return new("border-block-start-width", val);
        }

        public static Declaration BorderBlockStyle(string val)
        {
            return new("border-block-style", val);
        }

        public static Declaration BorderBlockWidth(string val)
        {
            return new("border-block-width", val);
        }

        public static Declaration BorderBottom(string val)
        {
            return new("border-bottom", val);
        }

        public static Declaration BorderBottomColor(string val)
        {
            return new("border-bottom-color", val);
        }

        public static Declaration BorderBottomLeftRadius(string val)
        {
            return new("border-bottom-left-radius", val);
        }

        public static Declaration BorderBottomRightRadius(string val)
        {
            return new("border-bottom-right-radius", val);
        }

        public static Declaration BorderBottomStyle(string val)
        {
            return new("border-bottom-style", val);
        }

        public static Declaration BorderBottomWidth(string val)
        {
            return new("border-bottom-width", val);
        }

        public static Declaration BorderBoundary(string val)
        {
            return new("border-boundary", val);
        }

        public static Declaration BorderCollapse(string val)
        {
            return new("border-collapse", val);
        }

        public static Declaration BorderColor(string val)
        {
            return new("border-color", val);
        }

        public static Declaration BorderImage(string val)
        {
            return new("border-image", val);
        }

        public static Declaration BorderImageOutset(string val)
        {
            return new("border-image-outset", val);
        }

        public static Declaration BorderImageRepeat(string val)
        {
            return new("border-image-repeat", val);
        }

        public static Declaration BorderImageSlice(string val)
        {
            return new("border-image-slice", val);
        }

        public static Declaration BorderImageSource(string val)
        {
            return new("border-image-source", val);
        }

        public static Declaration BorderImageTransform(string val)
        {
            return new("border-image-transform", val);
        }

        public static Declaration BorderImageWidth(string val)
        {
            return new("border-image-width", val);
        }

        public static Declaration BorderInline(string val)
        {
            return new("border-inline", val);
        }

        public static Declaration BorderInlineColor(string val)
        {
            return new("border-inline-color", val);
        }

        public static Declaration BorderInlineEnd(string val)
        {
            return new("border-inline-end", val);
        }

        public static Declaration BorderInlineEndColor(string val)
        {
            return new("border-inline-end-color", val);
        }

        public static Declaration BorderInlineEndStyle(string val)
        {
            return new("border-inline-end-style", val);
        }

        public static Declaration BorderInlineEndWidth(string val)
        {
            return new("border-inline-end-width", val);
        }

        public static Declaration BorderInlineStart(string val)
        {
            return new("border-inline-start", val);
        }

        public static Declaration BorderInlineStartColor(string val)
        {
            return new("border-inline-start-color", val);
        }

        public static Declaration BorderInlineStartStyle(string val)
        {
            return new("border-inline-start-style", val);
        }

        public static Declaration BorderInlineStartWidth(string val)
        {
            return new("border-inline-start-width", val);
        }

        public static Declaration BorderInlineStyle(string val)
        {
            return new("border-inline-style", val);
        }

        public static Declaration BorderInlineWidth(string val)
        {
            return new("border-inline-width", val);
        }

        public static Declaration BorderLeft(string val)
        {
            return new("border-left", val);
        }

        public static Declaration BorderLeftColor(string val)
        {
            return new("border-left-color", val);
        }

        public static Declaration BorderLeftStyle(string val)
        {
            return new("border-left-style", val);
        }

        public static Declaration BorderLeftWidth(string val)
        {
            return new("border-left-width", val);
        }

        /// <summary>
        /// Target of the params overload above; one to four lengths set the corners clockwise from
        /// top-left, and a '/' separates horizontal from vertical radii.
        /// </summary>
        public static Declaration BorderRadius(string val)
        {
            return new("border-radius", val);
        }

        public static Declaration BorderRight(string val)
        {
            return new("border-right", val);
        }

        public static Declaration BorderRightColor(string val)
        {
            return new("border-right-color", val);
        }

        public static Declaration BorderRightStyle(string val)
        {
            return new("border-right-style", val);
        }

        public static Declaration BorderRightWidth(string val)
        {
            return new("border-right-width", val);
        }

        public static Declaration BorderSpacing(string val)
        {
            return new("border-spacing", val);
        }

        public static Declaration BorderStyle(string val)
        {
            return new("border-style", val);
        }

        public static Declaration BorderTop(string val)
        {
            return new("border-top", val);
        }

        public static Declaration BorderTopColor(string val)
        {
            return new("border-top-color", val);
        }

        public static Declaration BorderTopLeftRadius(string val)
        {
            return new("border-top-left-radius", val);
        }

        public static Declaration BorderTopRightRadius(string val)
        {
            return new("border-top-right-radius", val);
        }

        public static Declaration BorderTopStyle(string val)
        {
            return new("border-top-style", val);
        }

        public static Declaration BorderTopWidth(string val)
        {
            return new("border-top-width", val);
        }

        public static Declaration BorderWidth(string val)
        {
            return new("border-width", val);
        }

        public static Declaration Bottom(string val)
        {
            return new("bottom", val);
        }

        public static Declaration BoxDecorationBreak(string val)
        {
            return new("box-decoration-break", val);
        }

        /// <summary>
        /// Receives the joined text from the params overload; several shadow layers are separated
        /// by commas inside this one value.
        /// </summary>
        public static Declaration BoxShadow(string val)
        {
            return new("box-shadow", val);
        }

        public static Declaration BoxSizing(string val)
        {
            return new("box-sizing", val);
        }

        public static Declaration BoxSnap(string val)
        {
            return new("box-snap", val);
        }

        public static Declaration BreakAfter(string val)
        {
            return new("break-after", val);
        }

        public static Declaration BreakBefore(string val)
        {
            return new("break-before", val);
        }

        public static Declaration BreakInside(string val)
        {
            return new("break-inside", val);
        }

        public static Declaration CaptionSide(string val)
        {
            return new("caption-side", val);
        }

        public static Declaration Caret(string val)
        {
            return new("caret", val);
        }

        public static Declaration CaretColor(string val)
        {
            return new("caret-color", val);
        }

        public static Declaration CaretShape(string val)
        {
            return new("caret-shape", val);
        }

        public static Declaration Chains(string val)
        {
            return new("chains", val);
        }

        public static Declaration Clear(string val)
        {
            return new("clear", val);
        }

        public static Declaration Clip(string val)
        {
            return new("clip", val);
        }

        public static Declaration ClipPath(string val)
        {
            return new("clip-path", val);
        }

        public static Declaration ClipRule(string val)
        {
            return new("clip-rule", val);
        }

        public static Declaration Color(string val)
        {
            return new("color", val);
        }

        public static Declaration ColorAdjust(string val)
        {
            return new("color-adjust", val);
        }

        public static Declaration ColorInterpolationFilters(string val)
        {
            return new("color-interpolation-filters", val);
        }

        public static Declaration ColumnCount(string val)
        {
            return new("column-count", val);
        }

        public static Declaration ColumnFill(string val)
        {
            return new("column-fill", val);
        }

        public static Declaration ColumnGap(string val)
        {
            return new("column-gap", val);
        }

        public static Declaration ColumnRule(string val)
        {
            return new("column-rule", val);
        }

        public static Declaration ColumnRuleColor(string val)
        {
            return new("column-rule-color", val);
        }

        public static Declaration ColumnRuleStyle(string val)
        {
            return new("column-rule-style", val);
        }

        public static Declaration ColumnRuleWidth(string val)
        {
            return new("column-rule-width", val);
        }

        public static Declaration Columns(string val)
        {
            return new("columns", val);
        }

        public static Declaration ColumnSpan(string val)
        {
            return new("column-span", val);
        }

        public static Declaration ColumnWidth(string val)
        {
            return new("column-width", val);
        }

        public static Declaration Contain(string val)
        {
            return new("contain", val);
        }

        /// <summary>
        /// CSS needs string content quoted inside the value, so an empty pseudo-element needs
        /// Content("''"); Content("") with an empty C# string yields a declaration with no value
        /// rather than an empty CSS string.
        /// </summary>
        public static Declaration Content(string val)
        {
            return new("content", val);
        }

        public static Declaration Continue(string val)
        {
            return new("continue", val);
        }

        public static Declaration CounterIncrement(string val)
        {
            return new("counter-increment", val);
        }

        public static Declaration CounterReset(string val)
        {
            return new("counter-reset", val);
        }

        public static Declaration CounterSet(string val)
        {
            return new("counter-set", val);
        }

        public static Declaration Cue(string val)
        {
            return new("cue", val);
        }

        public static Declaration CueAfter(string val)
        {
            return new("cue-after", val);
        }

        public static Declaration CueBefore(string val)
        {
            return new("cue-before", val);
        }

        public static Declaration Cursor(string val)
        {
            return new("cursor", val);
        }

        public static Declaration Direction(string val)
        {
            return new("direction", val);
        }

        public static Declaration Display(string val)
        {
            return new("display", val);
        }

        public static Declaration DominantBaseline(string val)
        {
            return new("dominant-baseline", val);
        }

        public static Declaration Elevation(string val)
        {
            return new("elevation", val);
        }

        public static Declaration EmptyCells(string val)
        {
            return new("empty-cells", val);
        }

        public static Declaration Fill(string val)
        {
            return new("fill", val);
        }

        public static Declaration FillBreak(string val)
        {
            return new("fill-break", val);
        }

        public static Declaration FillColor(string val)
        {
            return new("fill-color", val);
        }

        public static Declaration FillImage(string val)
        {
            return new("fill-image", val);
        }

        public static Declaration FillOpacity(string val)
        {
            return new("fill-opacity", val);
        }

        public static Declaration FillOrigin(string val)
        {
            return new("fill-origin", val);
        }

        public static Declaration FillPosition(string val)
        {
            return new("fill-position", val);
        }

        public static Declaration FillRepeat(string val)
        {
            return new("fill-repeat", val);
        }

        public static Declaration FillRule(string val)
        {
            return new("fill-rule", val);
        }

        public static Declaration FillSize(string val)
        {
            return new("fill-size", val);
        }

        public static Declaration Filter(string val)
        {
            return new("filter", val);
        }

        /// <summary>
        /// Shorthand for grow, shrink and basis, as in "1 1 0"; a single number such as "1" sets
        /// grow and, per CSS, shrink 1 and basis 0%.
        /// </summary>
        public static Declaration Flex(string val)
        {
            return new("flex", val);
        }

        public static Declaration FlexBasis(string val)
        {
            return new("flex-basis", val);
        }

        public static Declaration FlexDirection(string val)
        {
            return new("flex-direction", val);
        }

        public static Declaration FlexFlow(string val)
        {
            return new("flex-flow", val);
        }

        public static Declaration FlexGrow(string val)
        {
            return new("flex-grow", val);
        }

        public static Declaration FlexShrink(string val)
        {
            return new("flex-shrink", val);
        }

        public static Declaration FlexWrap(string val)
        {
            return new("flex-wrap", val);
        }

        public static Declaration Float(string val)
        {
            return new("float", val);
        }

        public static Declaration FloatDefer(string val)
        {
            return new("float-defer", val);
        }

        public static Declaration FloatOffset(string val)
        {
            return new("float-offset", val);
        }

        public static Declaration FloatReference(string val)
        {
            return new("float-reference", val);
        }

        public static Declaration FloodColor(string val)
        {
            return new("flood-color", val);
        }

        public static Declaration FloodOpacity(string val)
        {
            return new("flood-opacity", val);
        }

        public static Declaration Flow(string val)
        {
            return new("flow", val);
        }

        public static Declaration FlowFrom(string val)
        {
            return new("flow-from", val);
        }

        public static Declaration FlowInto(string val)
        {
            return new("flow-into", val);
        }

        /// <summary>
        /// CSS requires at least a size and a family in this shorthand, as in "bold 14px
        /// sans-serif"; leaving either out makes the whole declaration invalid.
        /// </summary>
        public static Declaration Font(string val)
        {
            return new("font", val);
        }

        /// <summary>
        /// Family names containing spaces go in quotes inside the value, as in "'My Font',
        /// sans-serif", with a generic family last as the fallback.
        /// </summary>
        public static Declaration FontFamily(string val)
        {
            return new("font-family", val);
        }

        public static Declaration FontFeatureSettings(string val)
        {
            return new("font-feature-settings", val);
        }

        public static Declaration FontKerning(string val)
        {
            return new("font-kerning", val);
        }

        public static Declaration FontLanguageOverride(string val)
        {
            return new("font-language-override", val);
        }

        public static Declaration FontMaxSize(string val)
        {
            return new("font-max-size", val);
        }

        public static Declaration FontMinSize(string val)
        {
            return new("font-min-size", val);
        }

        public static Declaration FontOpticalSizing(string val)
        {
            return new("font-optical-sizing", val);
        }

        public static Declaration FontPalette(string val)
        {
            return new("font-palette", val);
        }

        public static Declaration FontSize(string val)
        {
            return new("font-size", val);
        }

        public static Declaration FontSizeAdjust(string val)
        {
            return new("font-size-adjust", val);
        }

        public static Declaration FontStretch(string val)
        {
            return new("font-stretch", val);
        }

        public static Declaration FontStyle(string val)
        {
            return new("font-style", val);
        }

        public static Declaration FontSynthesis(string val)
        {
            return new("font-synthesis", val);
        }

        public static Declaration FontVariant(string val)
        {
            return new("font-variant", val);
        }

        public static Declaration FontVariantAlternates(string val)
        {
            return new("font-variant-alternates", val);
        }

        public static Declaration FontVariantCaps(string val)
        {
            return new("font-variant-caps", val);
        }

        public static Declaration FontVariantEastAsian(string val)
        {
            return new("font-variant-east-asian", val);
        }

        public static Declaration FontVariantEmoji(string val)
        {
            return new("font-variant-emoji", val);
        }

        public static Declaration FontVariantLigatures(string val)
        {
            return new("font-variant-ligatures", val);
        }

        public static Declaration FontVariantNumeric(string val)
        {
            return new("font-variant-numeric", val);
        }

        public static Declaration FontVariantPosition(string val)
        {
            return new("font-variant-position", val);
        }

        public static Declaration FontVariationSettings(string val)
        {
            return new("font-variation-settings", val);
        }

        /// <summary>
        /// Numeric weights are passed as text, for example "600"; the factory does no number
        /// formatting.
        /// </summary>
        public static Declaration FontWeight(string val)
        {
            return new("font-weight", val);
        }

        public static Declaration FootnoteDisplay(string val)
        {
            return new("footnote-display", val);
        }

        public static Declaration FootnotePolicy(string val)
        {
            return new("footnote-policy", val);
        }

        /// <summary>
        /// Two values set the row gap and then the column gap, as in "8px 16px"; one value applies
        /// to both.
        /// </summary>
        public static Declaration Gap(string val)
        {
            return new("gap", val);
        }

        public static Declaration GlyphOrientationVertical(string val)
        {
            return new("glyph-orientation-vertical", val);
        }

        public static Declaration Grid(string val)
        {
            return new("grid", val);
        }

        public static Declaration GridArea(string val)
        {
            return new("grid-area", val);
        }

        public static Declaration GridAutoColumns(string val)
        {
            return new("grid-auto-columns", val);
        }

        public static Declaration GridAutoFlow(string val)
        {
            return new("grid-auto-flow", val);
        }

        public static Declaration GridAutoRows(string val)
        {
            return new("grid-auto-rows", val);
        }

        public static Declaration GridColumn(string val)
        {
            return new("grid-column", val);
        }

        public static Declaration GridColumnEnd(string val)
        {
            return new("grid-column-end", val);
        }

        public static Declaration GridColumnStart(string val)
        {
            return new("grid-column-start", val);
        }

        public static Declaration GridRow(string val)
        {
            return new("grid-row", val);
        }

        public static Declaration GridRowEnd(string val)
        {
            return new("grid-row-end", val);
        }

        public static Declaration GridRowStart(string val)
        {
            return new("grid-row-start", val);
        }

        public static Declaration GridTemplate(string val)
        {
            return new("grid-template", val);
        }

        /// <summary>
        /// Each row is a quoted string inside the value, so the argument must contain its own
        /// quotes, as in "'head head' 'nav main'".
        /// </summary>
        public static Declaration GridTemplateAreas(string val)
        {
            return new("grid-template-areas", val);
        }

        public static Declaration GridTemplateColumns(string val)
        {
            return new("grid-template-columns", val);
        }

        public static Declaration GridTemplateRows(string val)
        {
            return new("grid-template-rows", val);
        }

        public static Declaration HangingPunctuation(string val)
        {
            return new("hanging-punctuation", val);
        }

        /// <summary>
        /// In CSS a percentage height resolves against the parent only when the parent's height is
        /// definite; otherwise it behaves as auto.
        /// </summary>
        public static Declaration Height(string val)
        {
            return new("height", val);
        }

        public static Declaration HyphenateCharacter(string val)
        {
            return new("hyphenate-character", val);
        }

        public static Declaration HyphenateLimitChars(string val)
        {
            return new("hyphenate-limit-chars", val);
        }

        public static Declaration HyphenateLimitLast(string val)
        {
            return new("hyphenate-limit-last", val);
        }

        public static Declaration HyphenateLimitLines(string val)
        {
            return new("hyphenate-limit-lines", val);
        }

        public static Declaration HyphenateLimitZone(string val)
        {
            return new("hyphenate-limit-zone", val);
        }

        public static Declaration Hyphens(string val)
        {
            return new("hyphens", val);
        }

        public static Declaration ImageOrientation(string val)
        {
            return new("image-orientation", val);
        }

        public static Declaration ImageResolution(string val)
        {
            return new("image-resolution", val);
        }

        public static Declaration InitialLetter(string val)
        {
            return new("initial-letter", val);
        }

        public static Declaration InitialLetterAlign(string val)
        {
            return new("initial-letter-align", val);
        }

        public static Declaration InitialLetterWrap(string val)
        {
            return new("initial-letter-wrap", val);
        }

        public static Declaration InlineSize(string val)
        {
            return new("inline-size", val);
        }

        public static Declaration Inset(string val)
        {
            return new("inset", val);
        }

        public static Declaration InsetBlock(string val)
        {
            return new("inset-block", val);
        }

        public static Declaration InsetBlockEnd(string val)
        {
            return new("inset-block-end", val);
        }

        public static Declaration InsetBlockStart(string val)
        {
            return new("inset-block-start", val);
        }

        public static Declaration InsetInline(string val)
        {
            return new("inset-inline", val);
        }

        public static Declaration InsetInlineEnd(string val)
        {
            return new("inset-inline-end", val);
        }

        public static Declaration InsetInlineStart(string val)
        {
            return new("inset-inline-start", val);
        }

        public static Declaration Isolation(string val)
        {
            return new("isolation", val);
        }

        public static Declaration JustifyContent(string val)
        {
            return new("justify-content", val);
        }

        public static Declaration JustifyItems(string val)
        {
            return new("justify-items", val);
        }

        public static Declaration JustifySelf(string val)
        {
            return new("justify-self", val);
        }

        public static Declaration Left(string val)
        {
            return new("left", val);
        }

        public static Declaration LetterSpacing(string val)
        {
            return new("letter-spacing", val);
        }

        public static Declaration LightingColor(string val)
        {
            return new("lighting-color", val);
        }

        public static Declaration LineBreak(string val)
        {
            return new("line-break", val);
        }

        public static Declaration LineClamp(string val)
        {
            return new("line-clamp", val);
        }

        public static Declaration LineGrid(string val)
        {
            return new("line-grid", val);
        }

        /// <summary>
        /// A unitless value such as "1.5" scales with each descendant's own font size, while
        /// "1.5em" is computed once and inherited as a fixed length.
        /// </summary>
        public static Declaration LineHeight(string val)
        {
            return new("line-height", val);
        }

        public static Declaration LineHeightStep(string val)
        {
            return new("line-height-step", val);
        }

        public static Declaration LineSnap(string val)
        {
            return new("line-snap", val);
        }

        public static Declaration ListStyle(string val)
        {
            return new("list-style", val);
        }

        public static Declaration ListStyleImage(string val)
        {
            return new("list-style-image", val);
        }

        public static Declaration ListStylePosition(string val)
        {
            return new("list-style-position", val);
        }

        public static Declaration ListStyleType(string val)
        {
            return new("list-style-type", val);
        }

        /// <summary>
        /// One to four values apply to top, right, bottom and left with the usual CSS repetition:
        /// "0 auto" sets top and bottom to 0 and left and right to auto.
        /// </summary>
        public static Declaration Margin(string val)
        {
            return new("margin", val);
        }

        public static Declaration MarginBlock(string val)
        {
            return new("margin-block", val);
        }

        public static Declaration MarginBlockEnd(string val)
        {
            return new("margin-block-end", val);
        }

        public static Declaration MarginBlockStart(string val)
        {
            return new("margin-block-start", val);
        }

        public static Declaration MarginBottom(string val)
        {
            return new("margin-bottom", val);
        }

        public static Declaration MarginInline(string val)
        {
            return new("margin-inline", val);
        }

        public static Declaration MarginInlineEnd(string val)
        {
            return new("margin-inline-end", val);
        }

        public static Declaration MarginInlineStart(string val)
        {
            return new("margin-inline-start", val);
        }

        public static Declaration MarginLeft(string val)
        {
            return new("margin-left", val);
        }

        public static Declaration MarginRight(string val)
        {
            return new("margin-right", val);
        }

        public static Declaration MarginTop(string val)
        {
            return new("margin-top", val);
        }

        public static Declaration Marker(string val)
        {
            return new("marker", val);
        }

        public static Declaration MarkerEnd(string val)
        {
            return new("marker-end", val);
        }

        public static Declaration MarkerKnockoutLeft(string val)
        {
            return new("marker-knockout-left", val);
        }

        public static Declaration MarkerKnockoutRight(string val)
        {
            return new("marker-knockout-right", val);
        }

        public static Declaration MarkerMid(string val)
        {
            return new("marker-mid", val);
        }

        public static Declaration MarkerPattern(string val)
        {
            return new("marker-pattern", val);
        }

        public static Declaration MarkerSegment(string val)
        {
            return new("marker-segment", val);
        }

        public static Declaration MarkerSide(string val)
        {
            return new("marker-side", val);
        }

        public static Declaration MarkerStart(string val)
        {
            return new("marker-start", val);
        }

        public static Declaration MarqueeDirection(string val)
        {
            return new("marquee-direction", val);
        }

        public static Declaration MarqueeLoop(string val)
        {
            return new("marquee-loop", val);
        }

        public static Declaration MarqueeSpeed(string val)
        {
            return new("marquee-speed", val);
        }

        public static Declaration MarqueeStyle(string val)
        {
            return new("marquee-style", val);
        }

        public static Declaration Mask(string val)
        {
            return new("mask", val);
        }

        public static Declaration MaskBorder(string val)
        {
            return new("mask-border", val);
        }

        public static Declaration MaskBorderMode(string val)
        {
            return new("mask-border-mode", val);
        }

        public static Declaration MaskBorderOutset(string val)
        {
            return new("mask-border-outset", val);
        }

        public static Declaration MaskBorderRepeat(string val)
        {
            return new("mask-border-repeat", val);
        }

        public static Declaration MaskBorderSlice(string val)
        {
            return new("mask-border-slice", val);
        }

        public static Declaration MaskBorderSource(string val)
        {
            return new("mask-border-source", val);
        }

        public static Declaration MaskBorderWidth(string val)
        {
            return new("mask-border-width", val);
        }

        public static Declaration MaskClip(string val)
        {
            return new("mask-clip", val);
        }

        public static Declaration MaskComposite(string val)
        {
            return new("mask-composite", val);
        }

        public static Declaration MaskImage(string val)
        {
            return new("mask-image", val);
        }

        public static Declaration MaskMode(string val)
        {
            return new("mask-mode", val);
        }

        public static Declaration MaskOrigin(string val)
        {
            return new("mask-origin", val);
        }

        public static Declaration MaskPosition(string val)
        {
            return new("mask-position", val);
        }

        public static Declaration MaskRepeat(string val)
        {
            return new("mask-repeat", val);
        }

        public static Declaration MaskSize(string val)
        {
            return new("mask-size", val);
        }

        public static Declaration MaskType(string val)
        {
            return new("mask-type", val);
        }

        public static Declaration MaxBlockSize(string val)
        {
            return new("max-block-size", val);
        }

        public static Declaration MaxHeight(string val)
        {
            return new("max-height", val);
        }

        public static Declaration MaxInlineSize(string val)
        {
            return new("max-inline-size", val);
        }

        public static Declaration MaxLines(string val)
        {
            return new("max-lines", val);
        }

        public static Declaration MaxWidth(string val)
        {
            return new("max-width", val);
        }

        public static Declaration MinBlockSize(string val)
        {
            return new("min-block-size", val);
        }

        public static Declaration MinHeight(string val)
        {
            return new("min-height", val);
        }

        public static Declaration MinInlineSize(string val)
        {
            return new("min-inline-size", val);
        }

        public static Declaration MinWidth(string val)
        {
            return new("min-width", val);
        }

        public static Declaration MixBlendMode(string val)
        {
            return new("mix-blend-mode", val);
        }

        public static Declaration NavDown(string val)
        {
            return new("nav-down", val);
        }

        public static Declaration NavLeft(string val)
        {
            return new("nav-left", val);
        }

        public static Declaration NavRight(string val)
        {
            return new("nav-right", val);
        }

        public static Declaration NavUp(string val)
        {
            return new("nav-up", val);
        }

        public static Declaration ObjectFit(string val)
        {
            return new("object-fit", val);
        }

        public static Declaration ObjectPosition(string val)
        {
            return new("object-position", val);
        }

        public static Declaration Offset(string val)
        {
            return new("offset", val);
        }

        public static Declaration OffsetAfter(string val)
        {
            return new("offset-after", val);
        }

        public static Declaration OffsetAnchor(string val)
        {
            return new("offset-anchor", val);
        }

        public static Declaration OffsetBefore(string val)
        {
            return new("offset-before", val);
        }

        public static Declaration OffsetDistance(string val)
        {
            return new("offset-distance", val);
        }

        public static Declaration OffsetEnd(string val)
        {
            return new("offset-end", val);
        }

        public static Declaration OffsetPath(string val)
        {
            return new("offset-path", val);
        }

        public static Declaration OffsetPosition(string val)
        {
            return new("offset-position", val);
        }

        public static Declaration OffsetRotate(string val)
        {
            return new("offset-rotate", val);
        }

        public static Declaration OffsetStart(string val)
        {
            return new("offset-start", val);
        }

        /// <summary>
        /// The value is emitted as given, so a number formatted under a culture with comma decimals
        /// yields "0,5", which CSS does not read as 0.5; format such numbers with the invariant
        /// culture before passing them.
        /// </summary>
        public static Declaration Opacity(string val)
        {
            return new("opacity", val);
        }

        public static Declaration Order(string val)
        {
            return new("order", val);
        }

        public static Declaration Orphans(string val)
        {
            return new("orphans", val);
        }

        public static Declaration Outline(string val)
        {
            return new("outline", val);
        }

        public static Declaration OutlineColor(string val)
        {
            return new("outline-color", val);
        }

        public static Declaration OutlineOffset(string val)
        {
            return new("outline-offset", val);
        }

        public static Declaration OutlineStyle(string val)
        {
            return new("outline-style", val);
        }

        public static Declaration OutlineWidth(string val)
        {
            return new("outline-width", val);
        }

        /// <summary>
        /// Two values set the x axis and then the y axis, as in "hidden auto"; one value applies to
        /// both.
        /// </summary>
        public static Declaration Overflow(string val)
        {
            return new("overflow", val);
        }

        public static Declaration OverflowBlock(string val)
        {
            return new("overflow-block", val);
        }

        public static Declaration OverflowInline(string val)
        {
            return new("overflow-inline", val);
        }

        public static Declaration OverflowStyle(string val)
        {
            return new("overflow-style", val);
        }

        public static Declaration OverflowWrap(string val)
        {
            return new("overflow-wrap", val);
        }

        public static Declaration OverflowX(string val)
        {
            return new("overflow-x", val);
        }

        public static Declaration OverflowY(string val)
        {
            return new("overflow-y", val);
        }

        public static Declaration Padding(string val)
        {
            return new("padding", val);
        }

        public static Declaration PaddingBlock(string val)
        {
            return new("padding-block", val);
        }

        public static Declaration PaddingBlockEnd(string val)
        {
            return new("padding-block-end", val);
        }

        public static Declaration PaddingBlockStart(string val)
        {
            return new("padding-block-start", val);
        }

        public static Declaration PaddingBottom(string val)
        {
            return new("padding-bottom", val);
        }

        public static Declaration PaddingInline(string val)
        {
            return new("padding-inline", val);
        }

        public static Declaration PaddingInlineEnd(string val)
        {
            return new("padding-inline-end", val);
        }

        public static Declaration PaddingInlineStart(string val)
        {
            return new("padding-inline-start", val);
        }

        public static Declaration PaddingLeft(string val)
        {
            return new("padding-left", val);
        }

        public static Declaration PaddingRight(string val)
        {
            return new("padding-right", val);
        }

        public static Declaration PaddingTop(string val)
        {
            return new("padding-top", val);
        }

        public static Declaration Page(string val)
        {
            return new("page", val);
        }

        public static Declaration PageBreakAfter(string val)
        {
            return new("page-break-after", val);
        }

        public static Declaration PageBreakBefore(string val)
        {
            return new("page-break-before", val);
        }

        public static Declaration PageBreakInside(string val)
        {
            return new("page-break-inside", val);
        }

        public static Declaration Pause(string val)
        {
            return new("pause", val);
        }

        public static Declaration PauseAfter(string val)
        {
            return new("pause-after", val);
        }

        public static Declaration PauseBefore(string val)
        {
            return new("pause-before", val);
        }

        public static Declaration Pitch(string val)
        {
            return new("pitch", val);
        }

        public static Declaration PitchRange(string val)
        {
            return new("pitch-range", val);
        }

        public static Declaration PlaceContent(string val)
        {
            return new("place-content", val);
        }

        public static Declaration PlaceItems(string val)
        {
            return new("place-items", val);
        }

        public static Declaration PlaceSelf(string val)
        {
            return new("place-self", val);
        }

        public static Declaration PlayDuring(string val)
        {
            return new("play-during", val);
        }

        /// <summary>
        /// "sticky" takes effect only with an offset such as Top("0") in the same rule, and
        /// "absolute" positions the box relative to its nearest positioned ancestor.
        /// </summary>
        public static Declaration Position(string val)
        {
            return new("position", val);
        }

        public static Declaration PresentationLevel(string val)
        {
            return new("presentation-level", val);
        }

        public static Declaration Quotes(string val)
        {
            return new("quotes", val);
        }

        public static Declaration RegionFragment(string val)
        {
            return new("region-fragment", val);
        }

        public static Declaration Resize(string val)
        {
            return new("resize", val);
        }

        public static Declaration Rest(string val)
        {
            return new("rest", val);
        }

        public static Declaration RestAfter(string val)
        {
            return new("rest-after", val);
        }

        public static Declaration RestBefore(string val)
        {
            return new("rest-before", val);
        }

        public static Declaration Richness(string val)
        {
            return new("richness", val);
        }

        public static Declaration Right(string val)
        {
            return new("right", val);
        }

        public static Declaration Rotation(string val)
        {
            return new("rotation", val);
        }

        public static Declaration RotationPoint(string val)
        {
            return new("rotation-point", val);
        }

        public static Declaration RowGap(string val)
        {
            return new("row-gap", val);
        }

        public static Declaration RubyAlign(string val)
        {
            return new("ruby-align", val);
        }

        public static Declaration RubyMerge(string val)
        {
            return new("ruby-merge", val);
        }

        public static Declaration RubyPosition(string val)
        {
            return new("ruby-position", val);
        }

        public static Declaration Running(string val)
        {
            return new("running", val);
        }

        public static Declaration ScrollbarGutter(string val)
        {
            return new("scrollbar-gutter", val);
        }

        public static Declaration ScrollBehavior(string val)
        {
            return new("scroll-behavior", val);
        }

        public static Declaration ScrollMargin(string val)
        {
            return new("scroll-margin", val);
        }

        public static Declaration ScrollMarginBlock(string val)
        {
            return new("scroll-margin-block", val);
        }

        public static Declaration ScrollMarginBlockEnd(string val)
        {
            return new("scroll-margin-block-end", val);
        }

        public static Declaration ScrollMarginBlockStart(string val)
        {
            return new("scroll-margin-block-start", val);
        }

        public static Declaration ScrollMarginBottom(string val)
        {
            return new("scroll-margin-bottom", val);
        }

        public static Declaration ScrollMarginInline(string val)
        {
            return new("scroll-margin-inline", val);
        }

        public static Declaration ScrollMarginInlineEnd(string val)
        {
            return new("scroll-margin-inline-end", val);
        }

        public static Declaration ScrollMarginInlineStart(string val)
        {
            return new("scroll-margin-inline-start", val);
        }

        public static Declaration ScrollMarginLeft(string val)
        {
            return new("scroll-margin-left", val);
        }

        public static Declaration ScrollMarginRight(string val)
        {
            return new("scroll-margin-right", val);
        }

        public static Declaration ScrollMarginTop(string val)
        {
            return new("scroll-margin-top", val);
        }

        public static Declaration ScrollPadding(string val)
        {
            return new("scroll-padding", val);
        }

        public static Declaration ScrollPaddingBlock(string val)
        {
            return new("scroll-padding-block", val);
        }

        public static Declaration ScrollPaddingBlockEnd(string val)
        {
            return new("scroll-padding-block-end", val);
        }

        public static Declaration ScrollPaddingBlockStart(string val)
        {
            return new("scroll-padding-block-start", val);
        }

        public static Declaration ScrollPaddingBottom(string val)
        {
            return new("scroll-padding-bottom", val);
        }

        public static Declaration ScrollPaddingInline(string val)
        {
            return new("scroll-padding-inline", val);
        }

        public static Declaration ScrollPaddingInlineEnd(string val)
        {
            return new("scroll-padding-inline-end", val);
        }

        public static Declaration ScrollPaddingInlineStart(string val)
        {
            return new("scroll-padding-inline-start", val);
        }

        public static Declaration ScrollPaddingLeft(string val)
        {
            return new("scroll-padding-left", val);
        }

        public static Declaration ScrollPaddingRight(string val)
        {
            return new("scroll-padding-right", val);
        }

        public static Declaration ScrollPaddingTop(string val)
        {
            return new("scroll-padding-top", val);
        }

        public static Declaration ScrollSnapAlign(string val)
        {
            return new("scroll-snap-align", val);
        }

        public static Declaration ScrollSnapStop(string val)
        {
            return new("scroll-snap-stop", val);
        }

        public static Declaration ScrollSnapType(string val)
        {
            return new("scroll-snap-type", val);
        }

        public static Declaration ShapeImageThreshold(string val)
        {
            return new("shape-image-threshold", val);
        }

        public static Declaration ShapeInside(string val)
        {
            return new("shape-inside", val);
        }

        public static Declaration ShapeMargin(string val)
        {
            return new("shape-margin", val);
        }

        public static Declaration ShapeOutside(string val)
        {
            return new("shape-outside", val);
        }

        public static Declaration Size(string val)
        {
            return new("size", val);
        }

        public static Declaration Speak(string val)
        {
            return new("speak", val);
        }

        public static Declaration SpeakAs(string val)
        {
            return new("speak-as", val);
        }

        public static Declaration SpeakHeader(string val)
        {
            return new("speak-header", val);
        }

        public static Declaration SpeakNumeral(string val)
        {
            return new("speak-numeral", val);
        }

        public static Declaration SpeakPunctuation(string val)
        {
            return new("speak-punctuation", val);
        }

        public static Declaration SpeechRate(string val)
        {
            return new("speech-rate", val);
        }

        public static Declaration Stress(string val)
        {
            return new("stress", val);
        }

        public static Declaration StringSet(string val)
        {
            return new("string-set", val);
        }

        public static Declaration Stroke(string val)
        {
            return new("stroke", val);
        }

        public static Declaration StrokeAlign(string val)
        {
            return new("stroke-align", val);
        }

        public static Declaration StrokeAlignment(string val)
        {
            return new("stroke-alignment", val);
        }

        public static Declaration StrokeBreak(string val)
        {
            return new("stroke-break", val);
        }

        public static Declaration StrokeColor(string val)
        {
            return new("stroke-color", val);
        }

        public static Declaration StrokeDashadjust(string val)
        {
            return new("stroke-dashadjust", val);
        }

        public static Declaration StrokeDasharray(string val)
        {
            return new("stroke-dasharray", val);
        }

        /// <summary>
        /// Differs from StrokeDashCorner below only in the casing of its C# name, which yields
        /// "stroke-dashcorner" here and "stroke-dash-corner" there; picking one or the other writes
        /// a different property name.
        /// </summary>
        public static Declaration StrokeDashcorner(string val)
        {
            return new("stroke-dashcorner", val);
        }

        public static Declaration StrokeDashCorner(string val)
        {
            return new("stroke-dash-corner", val);
        }

        public static Declaration StrokeDashJustify(string val)
        {
            return new("stroke-dash-justify", val);
        }

        public static Declaration StrokeDashoffset(string val)
        {
            return new("stroke-dashoffset", val);
        }

        public static Declaration StrokeImage(string val)
        {
            return new("stroke-image", val);
        }

        public static Declaration StrokeLinecap(string val)
        {
            return new("stroke-linecap", val);
        }

        public static Declaration StrokeLinejoin(string val)
        {
            return new("stroke-linejoin", val);
        }

        public static Declaration StrokeMiterlimit(string val)
        {
            return new("stroke-miterlimit", val);
        }

        public static Declaration StrokeOpacity(string val)
        {
            return new("stroke-opacity", val);
        }

        public static Declaration StrokeOrigin(string val)
        {
            return new("stroke-origin", val);
        }

        public static Declaration StrokePosition(string val)
        {
            return new("stroke-position", val);
        }

        public static Declaration StrokeRepeat(string val)
        {
            return new("stroke-repeat", val);
        }

        public static Declaration StrokeSize(string val)
        {
            return new("stroke-size", val);
        }

        public static Declaration StrokeWidth(string val)
        {
            return new("stroke-width", val);
        }

        public static Declaration TableLayout(string val)
        {
            return new("table-layout", val);
        }

        public static Declaration TabSize(string val)
        {
            return new("tab-size", val);
        }

        public static Declaration TextAlign(string val)
        {
            return new("text-align", val);
        }

        public static Declaration TextAlignAll(string val)
        {
            return new("text-align-all", val);
        }

        public static Declaration TextAlignLast(string val)
        {
            return new("text-align-last", val);
        }

        public static Declaration TextCombineUpright(string val)
        {
            return new("text-combine-upright", val);
        }

        public static Declaration TextDecoration(string val)
        {
            return new("text-decoration", val);
        }

        public static Declaration TextDecorationColor(string val)
        {
            return new("text-decoration-color", val);
        }

        public static Declaration TextDecorationLine(string val)
        {
            return new("text-decoration-line", val);
        }

        public static Declaration TextDecorationSkip(string val)
        {
            return new("text-decoration-skip", val);
        }

        public static Declaration TextDecorationSkipInk(string val)
        {
            return new("text-decoration-skip-ink", val);
        }

        public static Declaration TextDecorationStyle(string val)
        {
            return new("text-decoration-style", val);
        }

        public static Declaration TextDecorationWidth(string val)
        {
            return new("text-decoration-width", val);
        }

        public static Declaration TextEmphasis(string val)
        {
            return new("text-emphasis", val);
        }

        public static Declaration TextEmphasisColor(string val)
        {
            return new("text-emphasis-color", val);
        }

        public static Declaration TextEmphasisPosition(string val)
        {
            return new("text-emphasis-position", val);
        }

        public static Declaration TextEmphasisSkip(string val)
        {
            return new("text-emphasis-skip", val);
        }

        public static Declaration TextEmphasisStyle(string val)
        {
            return new("text-emphasis-style", val);
        }

        public static Declaration TextIndent(string val)
        {
            return new("text-indent", val);
        }

        public static Declaration TextJustify(string val)
        {
            return new("text-justify", val);
        }

        public static Declaration TextOrientation(string val)
        {
            return new("text-orientation", val);
        }

        /// <summary>
        /// In CSS "ellipsis" shows only when the text cannot wrap and is clipped, which takes
        /// WhiteSpace("nowrap") and Overflow("hidden") in the same rule.
        /// </summary>
        public static Declaration TextOverflow(string val)
        {
            return new("text-overflow", val);
        }

        public static Declaration TextShadow(string val)
        {
            return new("text-shadow", val);
        }

        public static Declaration TextSpaceCollapse(string val)
        {
            return new("text-space-collapse", val);
        }

        public static Declaration TextSpaceTrim(string val)
        {
            return new("text-space-trim", val);
        }

        public static Declaration TextSpacing(string val)
        {
            return new("text-spacing", val);
        }

        public static Declaration TextTransform(string val)
        {
            return new("text-transform", val);
        }

        public static Declaration TextUnderlineOffset(string val)
        {
            return new("text-underline-offset", val);
        }

        public static Declaration TextUnderlinePosition(string val)
        {
            return new("text-underline-position", val);
        }

        public static Declaration TextWrap(string val)
        {
            return new("text-wrap", val);
        }

        public static Declaration Top(string val)
        {
            return new("top", val);
        }

        /// <summary>
        /// The order of functions in the value matters: "rotate(45deg) translateX(10px)" moves the
        /// box along the rotated axis, unlike the reverse order.
        /// </summary>
        public static Declaration Transform(string val)
        {
            return new("transform", val);
        }

        public static Declaration TransformBox(string val)
        {
            return new("transform-box", val);
        }

        public static Declaration TransformOrigin(string val)
        {
            return new("transform-origin", val);
        }

        /// <summary>
        /// Holds one entry per transitioned property, comma separated, as in "opacity 0.2s ease,
        /// transform 0.2s"; durations need a unit, since CSS rejects a bare number here.
        /// </summary>
        public static Declaration Transition(string val)
        {
            return new("transition", val);
        }

        public static Declaration TransitionDelay(string val)
        {
            return new("transition-delay", val);
        }

        public static Declaration TransitionDuration(string val)
        {
            return new("transition-duration", val);
        }

        public static Declaration TransitionProperty(string val)
        {
            return new("transition-property", val);
        }

        public static Declaration TransitionTimingFunction(string val)
        {
            return new("transition-timing-function", val);
        }

        public static Declaration UnicodeBidi(string val)
        {
            return new("unicode-bidi", val);
        }

        public static Declaration UserSelect(string val)
        {
            return new("user-select", val);
        }

        /// <summary>
        /// Applies only to inline and table-cell boxes; on a block box it has no effect.
        /// </summary>
        public static Declaration VerticalAlign(string val)
        {
            return new("vertical-align", val);
        }

        public static Declaration Visibility(string val)
        {
            return new("visibility", val);
        }

        public static Declaration VoiceBalance(string val)
        {
            return new("voice-balance", val);
        }

        public static Declaration VoiceDuration(string val)
        {
            return new("voice-duration", val);
        }

        public static Declaration VoiceFamily(string val)
        {
            return new("voice-family", val);
        }

        public static Declaration VoicePitch(string val)
        {
            return new("voice-pitch", val);
        }

        public static Declaration VoiceRange(string val)
        {
            return new("voice-range", val);
        }

        public static Declaration VoiceRate(string val)
        {
            return new("voice-rate", val);
        }

        public static Declaration VoiceStress(string val)
        {
            return new("voice-stress", val);
        }

        public static Declaration VoiceVolume(string val)
        {
            return new("voice-volume", val);
        }

        public static Declaration Volume(string val)
        {
            return new("volume", val);
        }

        public static Declaration WhiteSpace(string val)
        {
            return new("white-space", val);
        }

        public static Declaration Widows(string val)
        {
            return new("widows", val);
        }

        /// <summary>
        /// With BoxSizing("border-box") the width includes padding and border; with the default
        /// content-box they are added on top of it.
        /// </summary>
        public static Declaration Width(string val)
        {
            return new("width", val);
        }

        public static Declaration WillChange(string val)
        {
            return new("will-change", val);
        }

        public static Declaration WordBreak(string val)
        {
            return new("word-break", val);
        }

        public static Declaration WordSpacing(string val)
        {
            return new("word-spacing", val);
        }

        public static Declaration WordWrap(string val)
        {
            return new("word-wrap", val);
        }

        public static Declaration WrapAfter(string val)
        {
            return new("wrap-after", val);
        }

        public static Declaration WrapBefore(string val)
        {
            return new("wrap-before", val);
        }

        public static Declaration WrapFlow(string val)
        {
            return new("wrap-flow", val);
        }

        public static Declaration WrapInside(string val)
        {
            return new("wrap-inside", val);
        }

        public static Declaration WrapThrough(string val)
        {
            return new("wrap-through", val);
        }

        public static Declaration WritingMode(string val)
        {
            return new("writing-mode", val);
        }

        public static Declaration ZIndex(string val)
        {
            // Takes text like every factory here, so an integer must be converted by the caller,
            // for example ZIndex(10.ToString()).
            return new("z-index", val);
        }

        /// <summary>
        /// Config files are stored in the etc folder next to the executable's folder
        /// </summary>
        static string ETCPath => Path.Combine(Application.ExeDirectory, "..", "etc"); 


        /// <summary>
        /// Uses name when given, otherwise the full name of T, and resolves the '..' into an
        /// absolute path. With ExeDirectory "/app/bin" and T = App.Settings, the path is
        /// "/app/etc/App.Settings.json"; for a nested type the full name contains '+', as in
        /// "App.Outer+Settings.json".
        /// </summary>
        private static string GetCustomSettingsFilePath<T>(string? name) => Path.GetFullPath(Path.Combine(ETCPath, (name ?? typeof(T).FullName) + ".json"));

        /// <summary>
        /// Global switch checked at the start of both LoadCustomSettings and SaveCustomSettings:
        /// while it is true, loading returns false without touching the object and saving writes
        /// nothing.
        /// </summary>
        public static bool DisableCustomSettings = false;

        /// <summary>
        /// Overwrites fields of obj with values from the JSON object at the settings path for T,
        /// matching each JSON property to an instance field of the same name; fields with no
        /// matching property keep their current values. Returns false when disabled or when the
        /// file is missing, and true once every present value is applied. A value that cannot be
        /// converted throws after earlier fields were already set.
        /// </summary>
        public static bool LoadCustomSettings<T>(T obj, string? name = null)
        {
            if (DisableCustomSettings)
                return false;

            // Uses the same path rule as SaveCustomSettings, so a name passed to one must also be
            // passed to the other for both to use the same file.
            var fullPath = GetCustomSettingsFilePath<T>(name);
            // A missing file only produces a trace line, and obj keeps the values it had.
            if (!File.Exists(fullPath))
            {
                Trace.WriteLine("no custom settings file " + fullPath);
                return false;
            }

            Trace.WriteLine("read custom settings from " + fullPath);

            // The whole file is parsed as one JSON object; text that is not JSON, or a top-level
            // array or other token, makes JObject.Parse throw.
            var o = JObject.Parse(File.ReadAllText(fullPath));

            // Iterates the instance fields of the static type T, not of obj's runtime type, so
            // fields declared only on a subclass are never loaded.
            foreach (var field in GetFields<T>())
            {
                // The property name must match the field name exactly. Any token is turned into
                // text: a JSON string gives its content without quotes, a number such as 5 gives
                // "5", and an object or array gives its JSON text.
                string? val = o[field.Name]?.ToString();
                if (val is not null)
                {

                    try
                    {
                        // Every value arrives as a string, so ConvertValueToType returns it
                        // unchanged for string fields and otherwise needs an implicit conversion
                        // from string declared on the field's type; int, bool and enum fields have
                        // none and take the exception path.
                        field.SetValue(obj, ConvertValueToType(val, field.FieldType));
                    }
                    catch (Exception x)
                    {
                        Trace.WriteLine($"customsettings: error setting {val} to {field.Name} / {field.FieldType}: {x.ToString()}");
                        // The failure is traced with the value, field and type and then rethrown
                        // unchanged, so the caller receives the original exception and the loop
                        // stops at this field.
                        throw;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Returns val unchanged when its runtime type already equals desiredType; otherwise it
        /// finds a public static op_Implicit on desiredType taking val's runtime type and invokes
        /// it. For a field type that declares an implicit conversion from string, the text "abc"
        /// goes through that operator; without one, the thrown exception names both types.
        /// </summary>
        private static object ConvertValueToType(object val, Type desiredType)
        {
            var type = val.GetType();
            // Only exact type equality short-cuts here: a value whose type merely derives from
            // desiredType still goes through the operator search below.
            if (desiredType == type)
                return val;

            // Only public static methods declared on desiredType itself are searched, so a
            // conversion operator defined on the source type is not found.
            var implicitOperator = desiredType.GetMethod("op_Implicit", BindingFlags.Public | BindingFlags.Static, null, new[] { type }, Array.Empty<ParameterModifier>());
            if (implicitOperator is null)
                throw new Exception($"no implicit operator found on {desiredType} to convert {type}");

            // Conversion operators are static, so the target argument to Invoke is ignored; val is
            // passed as the operator's single argument.
            return implicitOperator.Invoke(val, new[] { val });
        }


        /// <summary>
        /// Writes the instance fields of obj to the settings path as a JSON object of strings.
        /// Unless overWrite is set, an existing file is left alone, so calling this on every start
        /// writes the defaults once and keeps later hand edits. Each value is stored as its
        /// ToString text, which LoadCustomSettings passes back through ConvertValueToType, so a
        /// field loads again only if its type converts implicitly from that text.
        /// </summary>
        public static void SaveCustomSettings<T>(T obj, string? name = null, bool overWrite = false)
        {
            if (DisableCustomSettings)
                return;

            var fullPath = GetCustomSettingsFilePath<T>(name);
            // Returns without writing or tracing when the file exists and overWrite is false.
            if (!overWrite && File.Exists(fullPath))
                return;
            
            // Same field set as loading, taken from T and not from obj's runtime type.
            var settings = GetFields<T>();

            var o = new JObject();
            foreach (var field in settings)
            {
                // Null fields are left out of the JSON instead of being written as null, so a
                // later load leaves such fields at whatever value obj holds.
                string? val = field.GetValue(obj)?.ToString();
                if (val is not null)
                {
                    // Stored as a JSON string even for numbers: a field holding 5 is written as
                    // "5".
                    o[field.Name] = val;
                }
            }
            // Indented output puts each property on its own line in the file.
            string? v = o.ToString(Formatting.Indented);


            // The target folder may not exist on first save; CreateDirectory also creates any
            // missing parent folders.
            var path = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // WriteAllText replaces an existing file's content, which happens here only when
            // overWrite was true.
            File.WriteAllText(fullPath, v);
            Trace.WriteLine("wrote custom settings to " + fullPath);
        }
       
        
        /// <summary>
        /// Returns the public and non-public instance fields of T plus the public and protected
        /// ones inherited from base classes; private fields of base classes are not included, and
        /// FlattenHierarchy has no effect on instance members.
        /// </summary>
        private static FieldInfo[] GetFields<T>()
        {
            return typeof(T).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
        }
    }
}
