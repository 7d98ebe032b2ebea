/*
 * Builds a tree of HTML elements from VNodes, writes it out as markup, and compares a new tree
 * with an older one to mark what differs. Add links a child to its parent. Path and the
 * HTMLElementList index helpers address a child by its slot in the markup, and None-tag children
 * take no slot. BuildHTML writes the opening tag and its attributes, then recurses through
 * BuildInnerHTML into the children. DetectChanges sets the change flags and the Original/Successor
 * links, and RemoveOriginalInTree clears those links later. StyleCSSText, EffectiveClassText,
 * InnerHTML and Path keep the first value they compute, so the fields they read must be final
 * before they are first read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Diagnostics;
using ALBELOR.UI.React;
using System.Linq;
using System.Collections;


namespace ALBELOR.UI.Web
{
	public class HTMLElement : IDOMElement
	{
		#region attributes

		public VNode Node;
		public int Top;
		public int Left;
		public int Width;
		public int Height;
		/// <summary>
		/// Set by DetectChanges. ElementChanged means the element must be rebuilt,
		/// AttributesChanged means only its attributes differ, and ContentChanged means its text
		/// differs.
		/// </summary>
		public bool ContentChanged;
		public bool StyleChanged;
		public bool ElementChanged;
		public bool AttributesChanged;
		public bool ChildrenChanged;
		public object Key;
		/// <summary>
		/// Slot among siblings in markup order, written by HTMLElementList.CalcHtmlIndices and
		/// moved by ShiftIndices.
		/// </summary>
		public int Index;
		public HTMLElement NextChange;

		/// <summary>
		/// int.MinValue is the sentinel for "no tabindex attribute"; any other value, including 0,
		/// is written out.
		/// </summary>
		public int TabIndex = int.MinValue;
		public HTMLElement Parent;
		public HTMLTag Tag = HTMLTag.None;
		public string Source;
		public bool IsPassword;
		public string Text;
		public string Info;
		public string HTMLText;
		public string Drag;
		public string DataUrl;
		public string HRef;
		/// <summary>
		/// Read by AddClassesForLayout twice: once to pick this element's own container class, and
		/// once, through Parent, to pick its children's classes.
		/// </summary>
		public HTMLLayout Layout;
		public int ChildOffsetX;
		public int ChildOffsetY;

		public HTMLElementList Children;
		private string _InnerHTML;
		private string _StyleCSSText;
		/// <summary>
		/// Style without the animation rectangle. It is set only when the node has an animated
		/// Rect, and BuildHTML then also emits it as data-style.
		/// </summary>
		private string _FinalStyleCSSText;
		public string FinalClassText;
		public string ClassText;
		private string _EffectiveClassText;
		public string CustomData;
		public string CustomAttributes;
		public string CustomTag;
		public string Rule;

		private const char PathSeparator = '.';
		private string _Path;
		#endregion

		#region to string

		/// <summary>
		/// A Div with three children gives "Div[3]"; an element with no list gives just "Div".
		/// </summary>
		override public string ToString()
		{
			return Tag.ToString()
				+ (Children==null ? null : $"[{Children.Count}]"); 
		}
		public string DebugText {
			get {
				StringBuilder sb = new StringBuilder();
				GetDebugText(sb);
				return sb.ToString();
			}
		}
		/// <summary>
		/// Each nesting level adds one tab to the indent, giving one line per element in pre-order.
		/// </summary>
		private void GetDebugText(StringBuilder sb, string indent = null)
		{
			sb.Append(indent);
			sb.AppendLine(Tag.ToString());
			if(Children != null) {
				indent += "\t";
				foreach(HTMLElement child in Children) {
					child.GetDebugText(sb, indent);
				}
			}
		}
		#endregion

		#region constructor

		public HTMLElement(HTMLTag tag)
		{
			Tag = tag;
		}
		#endregion
		#region get html text

		public string LeftPixel {
			get { return Left.ToString() + "px"; }
		}
		public string TopPixel {
			get { return Top.ToString() + "px"; }
		}

		/// <summary>
		/// Width representation used for HTML
		/// </summary>
		public string WidthPixel {
			// A width of 0 yields null, so AddStyleProp leaves out the width property entirely.
			get {
				return Width == 0
					? null
					: Width.ToString() + "px";
			}
		}
		/// <summary>
		/// Height representation used for HTML
		/// </summary>
		public string HeightPixel
		{
			get
			{
				return Height == 0
					? null
					: Height.ToString() + "px";
			}
		}
		public string InnerHTML
		{
			get
			{
				// Built once on first read. Later changes to Text or to the children are not
				// reflected until a new element is created.
				if(_InnerHTML == null) {
					StringBuilder sb = new StringBuilder();
					BuildInnerHTML(sb);
					_InnerHTML = sb.ToString();
				}
				return _InnerHTML;
			}
		}
		public string StyleCSSText {
			get {
				// Combines the rectangle's CSS with the node's custom style. If nothing produces a
				// value, the null is not cached and the next read tries again.
				if(_StyleCSSText == null && Node != null) {
					_StyleCSSText = Node.Rect?.StyleCSSText;
					if(Node.CustomStyle != null) {
						_StyleCSSText = DOM.CombineClasses(_StyleCSSText, Node.CustomStyle);
					}
					Rect rect = Node.Animation?.Rect;
					if(rect != null) {
						// The style without the animation is kept aside, and the animation
						// rectangle's CSS is appended after it, so the later declarations take
						// effect.
						_FinalStyleCSSText = _StyleCSSText ?? string.Empty;
						_StyleCSSText = _FinalStyleCSSText + " " + rect.StyleCSSText;
					}
				}
				return _StyleCSSText;
			}
		}
		public string EffectiveClassText {
			get {
				// Cached on first read, so Layout and Parent (with its Layout and children) must
				// be set before anything reads it.
				return _EffectiveClassText ?? (_EffectiveClassText = AddClassesForLayout(ClassText));
			}
		}
		#endregion

		#region public methods

		/// <summary>
		/// Visits this element first and then each subtree in child order (pre-order).
		/// </summary>
		public void DoForAll(Action<HTMLElement> action)
		{
			action(this);
			if(Children != null) {
				foreach(HTMLElement child in Children) {
					child.DoForAll(action);
				}
			}
		}

		/// <summary>
		/// Depth-first search that checks this element before its children and returns the first
		/// match, or null.
		/// </summary>
		public HTMLElement ElementByNode(VNode node)
		{
			if(Node == node) {
				return this;
			}
			if(Children != null) {
				foreach(HTMLElement child in Children) {
					HTMLElement elem = child.ElementByNode(node);
					if(elem != null) {
						return elem;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Walks down from this element along a Path string and yields each element passed. For
		/// ".2." the parts are "", "2" and "", which select markup slot 2 and then that child's
		/// slot 0.
		/// </summary>
		public IEnumerable<HTMLElement> ElementsByPath(string path)
		{
			if(path == null) {
				yield break;
			}
			HTMLElement elem = this;
			string[] pathParts = path.Split(PathSeparator);
			// Part 0 is always the empty path of the starting element, so the walk starts at part
			// 1.
			for(int i = 1; i < pathParts.Length; i++) {
				string indexText = pathParts[i];
				// An empty part stands for slot 0, because Path leaves slot 0 out. A non-numeric
				// part makes int.Parse throw.
				int indexVal = indexText == string.Empty ? 0 : int.Parse(indexText);
				HTMLElement child = elem.Children?.ByHtmlIndex(indexVal);
				if(child == null) {
					Trace.WriteLine($"cannot find htmlelement for path {path} at index {i}");
					break;
				}
				elem = child;
				yield return elem;
			}
		}
		public string Path {
			get {
				// The root gives "". Its child in slot 0 gives ".", and its child in slot 2 gives
				// ".2". The value is cached, so the element must not move once Path has been read.
				if(_Path == null) {
					if(Parent == null) {
						_Path = string.Empty;
					}
					else {
						string path = Parent.Path + PathSeparator;
						int idx = Parent.Children.HtmlIndexOf(this);
						if(idx > 0) {
							path += idx;
						}
						_Path = path;
					}
				}
				return _Path;
			}
		}

		/// <summary>
		/// Creates the child list on first use and sets the child's Parent, which Path and
		/// AddClassesForLayout depend on.
		/// </summary>
		public void Add(HTMLElement htmlelement)
		{
			(Children ?? (Children = new HTMLElementList())).Add(htmlelement);
			htmlelement.Parent = this;
		}
		public void Add(IEnumerable<HTMLElement> elements)
		{
			foreach(HTMLElement element in elements) {
				Add(element);
			}
		}
		public void BuildHTML(StringBuilder sb)
		{
			// Tags with no text (None, and Element) produce no wrapper of their own; only their
			// content and children are emitted in place.
			string tagText = GetTagText();
			if(tagText == null) {
				BuildInnerHTML(sb);
				return;
			}
			string text = Text;
			sb.Append('<');
			sb.Append(tagText);
			if(Info != null) {
				sb.Append(" info=\"");
				sb.Append(EncodeAttribute(Info));
				sb.Append('"');
			}

			bool isVideo = Tag == HTMLTag.Video;
			bool isImage = Tag == HTMLTag.Img;
			// Images and videos get a src attribute, with "#" when Source is null. Only images,
			// and inputs below, are self-closed.
			bool empties = isImage || isVideo;
			bool empty = isImage;
			if(empties) {
				sb.Append(" src=\"");
				sb.Append(Source ?? "#");
				sb.Append('"');
				if(isVideo) {
					// Video elements need a Node here for the flag lookup.
					sb.Append(FormatVideoFlag(Node.VideoFlag));
				}
			}

			string cls = EffectiveClassText;
			if(!string.IsNullOrEmpty(cls)) {
				sb.Append(" class=\"");
				sb.Append(cls);
				sb.Append('"');
			}
			if(TabIndex == 0) {
				sb.Append(" tabindex=\"0\"");
			}
			else if(TabIndex != int.MinValue) {
				sb.Append(" tabindex=\"");
				sb.Append(TabIndex.ToString());
				sb.Append('"');
			}
			string style = StyleCSSText;
			if(!string.IsNullOrEmpty(style)) {
				sb.Append(" style=\"");
				sb.Append(style);
				sb.Append('"');
			}
			if(_FinalStyleCSSText != null) {
				// original style when animation isn't complete..
				sb.Append(" data-style=\"");
				sb.Append(_FinalStyleCSSText);
				sb.Append('"');
			}
			if(CustomData != null) {
				sb.Append(" data-js=\"");
				sb.Append(EncodeAttribute(CustomData));
				sb.Append('"');
			}
			if(Rule != null) {
				sb.Append(" data-rule=\"");
				sb.Append(EncodeAttribute(Rule));
				sb.Append('"');
			}
			if(Node?.OnKeyFilter != null) {
				sb.Append(" data-kf=\"");
				sb.Append(Node.OnKeyFilter.ID);
				sb.Append('"');
			}
			if(HRef != null) {
				sb.Append(" href=\"");
				sb.Append(EncodeAttribute(HRef));
				sb.Append('"');
			}
			if(Drag != null) {
				sb.Append(" drag=\"");
				sb.Append(Drag);
				sb.Append('"');
			}
			if(DataUrl != null) {
				sb.Append(" data-url=\"");
				sb.Append(EncodeAttribute(DataUrl));
				sb.Append('"');
			}
			if(Title != null) {
				sb.Append(" title=\"");
				sb.Append(EncodeAttribute(Title));
				sb.Append('"');
			}
			// Inputs carry their text as the value attribute rather than as content, and are
			// self-closed.
			if(Tag == HTMLTag.Input) {
				if(IsPassword) {
					sb.Append(" type=\"password\"");
					// A password input with empty text gets no value attribute at all.
					if(string.IsNullOrEmpty(text)) {
						text = null;
					}
				}
				else if(InputType != null) {
					sb.Append(" type=\"");
					sb.Append(InputType);
					sb.Append('"');
				}
				if(Placeholder != null) {
					sb.Append(" placeholder=\"");
					sb.Append(EncodeAttribute(Placeholder));
					sb.Append('"');
				}
				if(AutoCapitalize != null) {
					sb.Append(" autocapitalize=\"");
					sb.Append(AutoCapitalize);
					sb.Append('"');
				}
				if(text != null) {
					sb.Append(" value=\"");
					sb.Append(EncodeAttribute(text));
					sb.Append('"');
				}
				empty = true;
			}
			if(Node != null) {
				string mode = null;
				// If both conditions hold, "ns" replaces "fc" because it is checked second.
				if(Node.FocusMode == VNode.FocusModes.Child) {
					mode = "fc";
				}
				if(Node.InputMode.HasFlag(ALBELOR.UI.React.InputMode.Notify)) {
					mode = "ns";
				}
				if(mode != null) {
					sb.Append(" data-mode=\"");
					sb.Append(mode);
					sb.Append('"');
				}
			}
			if(CustomAttributes != null) {
				sb.Append(' ');		// starts with whitespace if nonempty
				sb.Append(CustomAttributes);
			}

			// Self-closed tags skip BuildInnerHTML, so any children of an img or input are not
			// written.
			if(empty) {
				sb.Append("/>");
				return;
			}
			sb.Append('>');
			BuildInnerHTML(sb);
			sb.Append("</");
			sb.Append(tagText);
			sb.Append('>');
		}
		#endregion

		/// <summary>
		/// Escapes characters such as quotes, &lt; and &amp; so the value stays inside its
		/// double-quoted attribute.
		/// </summary>
		public static string EncodeAttribute(string attr)
		{
			return WebUtility.HtmlEncode(attr);
		}
		/// <summary>
		/// Only the three flag combinations shown produce text. Any other value returns null, and
		/// appending null adds nothing.
		/// </summary>
		static string FormatVideoFlag(VNode.VideoFlags videoFlag)
		{
			switch(videoFlag) {
			case VNode.VideoFlags.AutoPlay:
				return " autoplay";
			case VNode.VideoFlags.Controls:
				return " controls";
			case VNode.VideoFlags.Controls | VNode.VideoFlags.AutoPlay:
				return " autoplay controls";
			}
			return null;
		}

		#region protected methods

		/// <summary>
		/// Maps the tag to its markup name, with null meaning no wrapper element. A tag not listed
		/// here throws.
		/// </summary>
		string GetTagText()
		{
			switch(Tag) {
			case HTMLTag.None:
				return null;
			case HTMLTag.Div:
				return "div";
			case HTMLTag.Anchor:
				return "a";
			case HTMLTag.Img:
				return "img";
			case HTMLTag.Input:
				return "input";
			case HTMLTag.TextArea:
				return "textarea";
			case HTMLTag.Span:
				return "span";
			case HTMLTag.Label:
				return "label";
			case HTMLTag.Video:
				return "video";
			case HTMLTag.DD:
				return "dd";
			case HTMLTag.DT:
				return "dt";
			case HTMLTag.Custom:
				return CustomTag;
			case HTMLTag.Element:
				return null;
			}
			throw new Exception($"cannot translate tag {Tag}");
		}

		/// <summary>
		/// Adds a container class for this element's own Layout and a child class for its parent's
		/// Layout. For example, a Row element inside a Col parent gets ClassText, then RowParent,
		/// then Col.
		/// </summary>
		string AddClassesForLayout(string cls)
		{
			switch(Layout) {
			case HTMLLayout.Row:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.RowParent);
				break;
			case HTMLLayout.RowFlow:
			case HTMLLayout.ColFlow:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.ContainFloats);
				break;
			case HTMLLayout.Overlay:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.OverlayParent);
				break;
			case HTMLLayout.FlexRow:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.FlexRow);
				break;
			case HTMLLayout.FlexRowFlow:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.FlexRowFlow);
				break;
			case HTMLLayout.FlexCol:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.FlexCol);
				break;
			case HTMLLayout.FlexColFlow:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.FlexColFlow);
				break;
			}
			if(Parent == null) {
				return cls;
			}
			switch(Parent.Layout) {
			case HTMLLayout.Row:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.Row);
				break;
			case HTMLLayout.RowFlow:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.Flow);
				break;
			case HTMLLayout.ColFlow:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.ColFlow);
				break;
			case HTMLLayout.Col:
				cls = AppendClass(cls, HTMLAdapter.LayoutClasses.Col);
				break;
			case HTMLLayout.Overlay:
				// Inside an overlay, the first child stays in flow; only the later children are
				// marked as overlaying it.
				if(Parent.Children[0] != this) {
					cls = AppendClass(cls, HTMLAdapter.LayoutClasses.OverlayChild);
				}
				break;
			}
			return cls;
		}
		/// <summary>
		/// ("a", "b") gives "a b"; a null or empty first argument gives just "b".
		/// </summary>
		public static string AppendClass(string cls1, string cls2)
		{
			if(!string.IsNullOrEmpty(cls1)) {
				return cls1 + ' ' + cls2;
			}
			return cls2;
		}

		/// <summary>
		/// Writes, for example, "top:10px;left:5px;width:40px;", leaving out height when it is 0.
		/// </summary>
		private void BuildStyle(StringBuilder sb)
		{
			AddStyleProp(sb, "top", TopPixel);
			AddStyleProp(sb, "left", LeftPixel);
			AddStyleProp(sb, "width", WidthPixel);
			AddStyleProp(sb, "height", HeightPixel);
		}
		#endregion
		/// <summary>
		/// Text is HTML-encoded, while HTMLText is appended as raw markup after it. Input is
		/// excluded because its text was already written as the value attribute.
		/// </summary>
		void BuildInnerHTML(StringBuilder sb)
		{
			string text = Text;
			if(text != null && Tag != HTMLTag.Input) {
				text = WebUtility.HtmlEncode(text);
				sb.Append(text);
			}
			if(HTMLText != null) {
				sb.Append(HTMLText);
			}

			if(Children != null) {
				foreach(HTMLElement child in Children) {
					child.BuildHTML(sb);
				}
			}
		}
		/// <summary>
		/// A null value drops the whole property, so that name:value; pairs appear only for real
		/// values.
		/// </summary>
		static void AddStyleProp(StringBuilder sb, string prop, string val)
		{
			if(val == null) {
				return;
			}
			sb.Append(prop);
			sb.Append(':');
			sb.Append(val);
			sb.Append(';');
		}
		static void AddStyleProp(StringBuilder sb, string propandval)
		{
			if(propandval == null) {
				return;
			}
			sb.Append(propandval);
		}

		#region garbage collection

		/// <summary>
		/// Remove original and successor
		/// </summary>
		public void RemoveOriginalInTree()
		{
			// Breaks the Original/Successor link from both sides across the whole subtree, so the
			// new tree no longer refers to the older one.
			if(Original != null) {
				Original.Successor = null;
				Original = null;
			}
			if(Children != null) {
				foreach(HTMLElement elem in Children) {
					elem.RemoveOriginalInTree();
				}
			}
		}
		#endregion

		public static Hashtable CSSCache = new Hashtable();
		/// <summary>
		/// A generated CSS class. Each instance gets a process-wide increasing Id from which its
		/// name and full rule text are derived.
		/// </summary>
		public class CSSClass
		{
			static int _GenId;
			private static readonly object _GenIdLock = new object();
			public int Id;
			public string Name;
			public string Style;
			public bool Sent;

			public CSSClass(string css)
			{
				// Locking on a shared static object serialises _GenId across threads.
				lock(_GenIdLock) {
					Id = ++_GenId;
				}
				Name = GetName(Id);
				// Name ends with a space, so Id 1 gives the rule ".B {css}" followed by a newline.
				Style = '.' + Name + '{' + css + '}' + Environment.NewLine;
			}
			/// <summary>
			/// Writes num in base 26 with the letters 'A' to 'Z' as digits, most significant first.
			/// 1 gives "B", 27 gives "BB", and 0 gives an empty name.
			/// </summary>
			static string GetName(int num)
			{
				string name = string.Empty;
				while(num > 0) {
					char c = (char)('A' + num % 26);
					name = c + name;
					num /= 26;
				}
				return name + ' ';
			}
		}
		/// <summary>
		/// Compares this new element with other, its counterpart from the older tree. A null other
		/// means there is no counterpart, so the element is marked as changed.
		/// </summary>
		public void DetectChanges(HTMLElement other)
		{
			if(other == null) {
				ElementChanged = true;
				return;
			}
			string debug = Node?.DebugInfo;

			Original = other;
			// Both style getters run before the comparisons below because they are what fill
			// _FinalStyleCSSText, which the first check compares.
			string otherStyle = other.StyleCSSText;
			string style = StyleCSSText;
			// Any difference here means the element is rebuilt. The return skips the text and
			// children checks.
			if(Tag != other.Tag
				|| HRef != other.HRef
				|| _FinalStyleCSSText != other._FinalStyleCSSText
				|| DataUrl != other.DataUrl
				|| IsPassword != other.IsPassword
				|| InputType != other.InputType
				|| AutoCapitalize != other.AutoCapitalize
				|| Placeholder != other.Placeholder
				|| Title != other.Title
				|| CustomData != other.CustomData
				|| Rule != other.Rule
				|| CustomTag != other.CustomTag
				|| CustomAttributes != other.CustomAttributes
				|| NodeAttributesDiffer(Node, other.Node)
				) {
				ElementChanged = true;
				return;
			}
			if(Source != other.Source
				|| Drag != other.Drag
				|| style != otherStyle
				|| EffectiveClassText != other.EffectiveClassText
				) {
				AttributesChanged = true;
			}
			// For inputs the text lives in the value attribute, so a text change counts as an
			// attribute change.
			if(Tag == HTMLTag.Input) {
				if(Text != other.Text) {
					AttributesChanged = true;
				}
			}
			else if(Text != other.Text || HTMLText != other.HTMLText) {
				// Raw-HTML nodes push the change up to the parent's content (Parent must be set),
				// and Html nodes are rebuilt. Each of these returns skips the children comparison.
				switch(Node?.NodeType) {
				case VNodeType.InnerHtml:
				case VNodeType.OuterHtml:
					Parent.ContentChanged = true;
					return;
				case VNodeType.Html:
					ElementChanged = true;
					return;
				}
				ContentChanged = true;
				return;
			}

			{
				// Every new child is compared. Old children that match no new child are never
				// visited here.
				int thisChildCount = Children == null ? 0 : Children.Count;
				HTMLElementList otherChildren = other.Children;
				int otherChildCount = otherChildren == null ? 0 : otherChildren.Count;
				if(thisChildCount > 0) {
					int otherIdx = 0;
					for(int thisIdx = 0; thisIdx < thisChildCount; thisIdx++) {
						HTMLElement child = Children[thisIdx];
						object childKey = child.Key;
						HTMLElement matchOther;
						// A keyed child may match an old child at any position. If no old child
						// has that key, null is passed and the child is marked ElementChanged.
						if(childKey != null) {
							// look for a matching key; ignore other
							matchOther = otherChildren?.FirstOrDefault(c => object.Equals(c.Key, childKey));
						}
						else { 
							// the children must match in order anyway
							// we just skip over 'other' if it has a key
							matchOther = null;
							while(otherIdx < otherChildCount) {
								HTMLElement otherChild = otherChildren[otherIdx++];
								if(otherChild.Key == null) {
									matchOther = otherChild;
									break;
								}
							}
						}
						// If the unkeyed old children run out, matchOther stays null and the child
						// counts as new.
						child.DetectChanges(matchOther);
					}
				}
			}
			// if ElementChanged, it has been replaced too
			if(!ElementChanged) {
				other.Successor = this;
			}
		}

		/// <summary>
		/// The same reference, or both null, means no difference. Exactly one null means they
		/// differ.
		/// </summary>
		static bool NodeAttributesDiffer(VNode a, VNode b)
		{
			// Keys here are compared with Equals, as when pairing children.
			return a != b 
				&& (a == null || b == null 
				|| a.FocusMode != b.FocusMode
				|| a.InputMode != b.InputMode
				|| a.Animation != b.Animation
				|| !object.Equals(a.Key, b.Key))
				;
		}

		/// <summary>
		/// Explicit interface members simply forward to the public fields of the same names.
		/// </summary>
		int IDOMElement.Top {
			get { return Top; }
			set { Top = value; }
		}
		int IDOMElement.Left {
			get { return Left; }
			set { Left = value; }
		}
		int IDOMElement.Width {
			get { return Width; }
			set { Width = value; }
		}
		int IDOMElement.Height {
			get { return Height; }
			set { Height = value; }
		}

		IDOMElement IDOMElement.Parent {
			get { return Parent; }
		}
		IDOMElement IDOMElement.this[int index] {
			get { return Children[index]; }
		}
		IEnumerable<IDOMElement> IDOMElement.Children {
			// A null child list is exposed as an empty sequence rather than as null.
			get { if(Children == null) { yield break; } foreach(IDOMElement element in Children) { yield return element; } }
		}

		public bool HasDebugInfo {
			// True if this node or any descendant carries debug info.
			get { return Node?.DebugInfo != null || Children?.Any(c => c.HasDebugInfo)==true; }
		}

		/// <summary>
		/// Set by DetectChanges and RemoveOriginalInTree: Original points to the older counterpart,
		/// and Successor points from that older element to its replacement.
		/// </summary>
		public HTMLElement Original;
		public HTMLElement Successor;
		public int Version;

		public string InputType;
		public string Placeholder;
		public string Title;
		public string AutoCapitalize;
		public string AnimationInfo;

		/// <summary>
		/// Values written verbatim into the type attribute of inputs.
		/// </summary>
		public class InputTypes
		{
			public const string Text = "text";
			public const string Url = "url";
			public const string Date = "date";
			public const string EMail = "email";
			public const string Tel = "tel";
			public const string Number = "number";
		}
		public class AutoCapitalization
		{
			public const string None = "none";
			public const string Off = "off";
			public const string On = "on";
			public const string Sentences = "on";
			public const string Words = "words";
			public const string Characters = "characters";
		}
	}
}
