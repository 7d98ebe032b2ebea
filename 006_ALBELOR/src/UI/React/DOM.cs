/*
 * Builds virtual DOM nodes: each factory returns a VNode whose node type selects the element kind,
 * with style, click handler, text or children set through object initializers. Typed Input
 * factories turn the entered string back into int, decimal, double or DateTime inside the setter
 * they store. The labelled Input overloads wrap such a node in a Div with a Label through the
 * shared Input(VNode, Style, string) helper. The nested DefaultStyles class registers its style
 * fields on first use and supplies base CSS rules, and CombineClasses joins class names into one
 * space-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALBELOR.CSS;
using ALBELOR.UI.Web;

namespace ALBELOR.UI.React
{
    public static class DOM
    {
        /// <summary>
        /// Container factories such as this one pass children, possibly null, to the VNode
        /// constructor and set the node type afterwards in the initializer; style and onclick stay
        /// null when omitted.
        /// </summary>
        [Permutation]
        public static VNode Div(Style style = null, Action onclick = null, IEnumerable<VNode> children = null)
            => new VNode(children) { NodeType = VNodeType.Div, Style = style, OnClick = onclick };

        [Permutation]
        public static VNode Row(Style style = null, Action onclick = null, IEnumerable<VNode> children = null)
            => new VNode(children) { NodeType = VNodeType.Row, Style = style, OnClick = onclick };

        [Permutation]
        public static VNode RowFlow(Style style = null, Action onclick = null, IEnumerable<VNode> children = null)
            => new VNode(children) { NodeType = VNodeType.RowFlow, Style = style, OnClick = onclick };

        [Permutation]
        public static VNode Col(Style style = null, Action onclick = null, IEnumerable<VNode> children = null)
            => new VNode(children) { NodeType = VNodeType.Col, Style = style, OnClick = onclick };

        [Permutation]
        public static VNode ColFlow(Style style = null, Action onclick = null, IEnumerable<VNode> children = null)
            => new VNode(children) { NodeType = VNodeType.ColFlow, Style = style, OnClick = onclick };

        // The argument order a source generator made from the [Permutation] Div that CheckBox uses:
        // the children as params.
        [PermutationGenerated]
        public static VNode Div(Style style, params VNode[] children)
            => new VNode(children) { NodeType = VNodeType.Div, Style = style };

        /// <summary>
        /// RawText, RawCode and HtmlNode below differ only in the node type they pass; each stores
        /// its string in Text with no style or handler.
        /// </summary>
        public static VNode RawText(string text)
            => new VNode(VNodeType.RawText) { Text = text };

        public static VNode RawCode(string html)
            => new VNode(VNodeType.RawCode) { Text = html };

        public static VNode HtmlNode(string html)
            => new VNode(VNodeType.Html) { Text = html };

        [Permutation]
        public static VNode Text(string text, Style style = null, Action onclick = null)
            => new VNode(VNodeType.Text) { Text = text, Style = style, OnClick = onclick };

        [Permutation]
        public static VNode FlowText(string text, Style style = null, Action onclick = null)
            => new VNode(VNodeType.FlowText) { Text = text, Style = style, OnClick = onclick };

        [Permutation]
        public static VNode Label(string text, Style style = null, Action onclick = null)
            => new VNode(VNodeType.Label) { Text = text, Style = style, OnClick = onclick };

        [Permutation]
        public static VNode Input(string text, Action<string> setter, Style style = null)
            => new VNode(VNodeType.Input)
            {
                Text = text,
                Setter = setter,
                Style = style,
                FocusMode = VNode.FocusModes.Self,
            };

        /// <summary>
        /// The stored setter takes the raw string and parses it before calling the typed setter, so
        /// int.Parse throws on text such as "12a" or "" and the typed setter is not reached; both
        /// ToString and Parse use the current culture.
        /// </summary>
        [Permutation]
        public static VNode Input(int val, Action<int> setter, Style style = null)
            => new VNode(VNodeType.Input)
               {
                   Text = val.ToString(),
                   Setter = s => setter(int.Parse(s)),
                   Style = style,
                   FocusMode = VNode.FocusModes.Self,
               };

        [Permutation]
        public static VNode Input(decimal val, Action<decimal> setter, Style style = null)
            => new VNode(VNodeType.Input)
               {
                   Text = val.ToString(),
                   Setter = s => setter(decimal.Parse(s)),
                   Style = style,
                   FocusMode = VNode.FocusModes.Self,
               };

        [Permutation]
        public static VNode Input(double val, Action<double> setter, Style style = null)
            => new VNode(VNodeType.Input)
               {
                   Text = val.ToString(),
                   Setter = s => setter(double.Parse(s)),
                   Style = style,
                   FocusMode = VNode.FocusModes.Self,
               };

        /// <summary>
        /// Text is the culture-formatted DateTime, while entered text comes back through
        /// DateTimeConverter.ParseWithoutSeparator rather than DateTime.Parse.
        /// </summary>
        [Permutation]
        public static VNode Input(DateTime val, Action<DateTime> setter, Style style = null)
            => new VNode(VNodeType.Input)
               {
                   Text = val.ToString(),
                   Setter = s => setter(DateTimeConverter.ParseWithoutSeparator(s)),
                   Style = style,
                   FocusMode = VNode.FocusModes.Self,
               };

        /// <summary>
        /// The upload manager is kept in Object, and the label, which may be null, goes to Text.
        /// </summary>
        public static VNode Upload(FileUploadManager uploadManager, Style style = null, string label = null)
            => new VNode(VNodeType.FileUpload) { Object = uploadManager, Style = style, Text = label };

        /// <summary>
        /// Holds the shared style fields that the static constructor hands to
        /// CSS.DOM.RegisterStyles, plus the base rules that go with them.
        /// </summary>
        public class DefaultStyles
        {
            [Name(prefix: true)]
            public static Style FileDropTarget;
            [Name(prefix: true)]
            public static Style DragOver;
            [Name]
            public static Style Input;
            [Name]
            public static Style Empty;
            [Name]
            public static Style Focus;
            [Name(prefix: true)]
            public static Style FocusWithin;
            [Name(prefix: true)]
            public static Style FocusKeyboard;
            [Name]
            public static Style Checkbox;
            [Name]
            public static Style Checked;
            [Name]
            public static Style Button;
            [Name(prefix: true)]
            public static Style SystemErrorMessage;
            [Name]
            public static Style AnimateEnterActive;
            [Name]
            public static Style AnimateLeaveActive;
            [Name]
            public static Style AnimateLeaveTo;
            [Name]
            public static Style AnimateMoveActive;
            [Name]
            public static Style AnimateEnter;

            /// <summary>
            /// Runs once, before the first access to any static member of the class, so reading
            /// DefaultStyles.Input from DOM triggers the registration.
            /// </summary>
            static DefaultStyles()
            {
                CSS.DOM.RegisterStyles<DefaultStyles>();
            }

            /// <summary>
            /// Instance property rebuilt on each read: it makes the root element visible and gives
            /// SystemErrorMessage a monospace font with preserved whitespace.
            /// </summary>
            public Rule[] DefaultRules =>
                CSS.DOM.RuleSet(
                                CSS.DOM.Def("#" + HTMLAdapter.RootDivNameSpace,
                                        CSS.DOM.Visibility("visible")),
                                CSS.DOM.Def(SystemErrorMessage,
                                        CSS.DOM.FontFamily("monospace"), CSS.DOM.WhiteSpace("pre"))
                               );
        }

        /// <summary>
        /// Builds the bare input first, then wraps it with the label through Input(VNode, Style,
        /// string) and calls WithFocusToChild on the wrapper; the inner node keeps FocusModes.Self.
        /// </summary>
        [Permutation]
        public static VNode Input(string text, Action<string> setter, Style style, string labelText,
                string errorText = null)
            => Input(Input(text, setter), style, labelText)
                .WithFocusToChild();

        [Permutation]
        public static VNode Input(int val, Action<int> setter, Style style, string labelText,
                string errorText = null)
            => Input(Input(val, setter), style, labelText)
                .WithFocusToChild();

        [Permutation]
        public static VNode Input(decimal val, Action<decimal> setter, Style style, string labelText,
                string errorText = null)
            => Input(Input(val, setter), style, labelText).WithFocusToChild();

        [Permutation]
        public static VNode Input(double val, Action<double> setter, Style style, string labelText,
                string errorText = null)
            => Input(Input(val, setter), style, labelText).WithFocusToChild();

        [Permutation]
        public static VNode Input(DateTime val, Action<DateTime> setter, Style style, string labelText,
                string errorText = null)
            => Input(Input(val, setter), style, labelText).WithFocusToChild();

        /// <summary>
        /// Shared by the labelled overloads: the wrapper's style always gains DefaultStyles.Input,
        /// and also gains DefaultStyles.Empty when the inner node's Text is null or empty, so an
        /// int input showing "0" does not get Empty.
        /// </summary>
        public static VNode Input(VNode input, Style style, string labelText)
        {
            style &= DefaultStyles.Input;
            if (string.IsNullOrEmpty(input.Text))
                style &= DefaultStyles.Empty;
            // Uses the params Div overload, so the input comes before the label among the
            // children.
            return Div(style, input, Label(labelText));
        }

        [Permutation]
        public static VNode Fragment(IEnumerable<VNode> children = null)
            => new VNode(children) { NodeType = VNodeType.Fragment };

        /// <summary>
        /// Renders as a Div whose Text is the label, not an input element; the click handler
        /// captures val at build time, so clicking a box built with val true calls setter(false).
        /// </summary>
        [Hidden]
        public static VNode CheckBox(bool val, Action<bool> setter, Style style, string labelText, string errorText = null)
        {
            // Checkbox is always applied, and Checked is added only when val is true.
            Style s = style &
                    (val ? DefaultStyles.Checkbox & DefaultStyles.Checked : DefaultStyles.Checkbox);

            return new VNode(VNodeType.Div)
            {
                Style = s,
                Text = labelText ?? string.Empty,
                OnClick = () => setter(!val)
            };
        }

        /// <summary>
        /// Materialises the sequence and defers to the params overload, so an empty sequence yields
        /// null.
        /// </summary>
        public static string CombineClasses(IEnumerable<string> parts)
        {
            return CombineClasses(parts.ToArray());
        }

        /// <summary>
        /// Returns null for a null or empty array; the first part is appended as given and later
        /// null or empty parts are skipped, so ("a", null, "b") gives "a b".
        /// </summary>
        public static string CombineClasses(params string[] parts)
        {
            if (parts == null || parts.Length == 0)
                return null;

            var sb = new StringBuilder();
            sb.Append(parts[0]);
            for (int i = 1; i < parts.Length; i++)
            {
                string p = parts[i];
                if (!string.IsNullOrEmpty(p))
                {
                    sb.Append(' ');
                    sb.Append(p);
                }
            }
            return sb.ToString();
        }
    }
}
