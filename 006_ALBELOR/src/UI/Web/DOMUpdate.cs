using System.Collections.Generic;
using System.Text;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.Web
{
	/// <summary>
	/// What the browser must do to turn the last sent DOM into the new one, read from the change
	/// flags HTMLElement.DetectChanges set on the new tree (each element's Original is its match in
	/// the last one). Sent as the "ops" of the updatedom message:
	/// <code>{ "html":"…", "pf":true, "ops":[ {"o":"r","p":".1","h":"…"}, {"o":"c","p":".","h":"…"}, {"o":"a","p":".2","c":"…","s":"…"} ] }</code>
	/// "html" (when not empty) replaces the whole content of the root element; otherwise each op
	/// addresses an element by its path (HTMLElement.Path, from the root element): "r" replaces the
	/// element with the HTML "h", "c" replaces its content with "h", "a" sets the attributes given:
	/// "c" class, "s" style, "src", "d" drag, "v" the value of an input. "pf": keep the focus.
	/// </summary>
	public class DOMUpdate : IJSONizable
	{
		public bool PreserveFocus;
		public readonly string Html = string.Empty;
		readonly List<Op> _Ops = new List<Op>();

		public Op[] Ops => _Ops.ToArray();

		public class Op
		{
			public string Kind;
			public string Path;
			public string Html;
			public Dictionary<string, string> Attributes;
		}

		public DOMUpdate(HTMLElementRoot dom, HTMLElementRoot last)
		{
			// with nothing sent before, or a root whose children no longer line up, the whole
			// content is sent
			if (last?.Children == null || dom.ContentChanged || !ChildrenLineUp(dom))
			{
				Html = dom.InnerHTML;
				return;
			}
			// the root element stands for the browser's root div, which keeps its own attributes
			AddChildren(dom);
		}

		void AddChanges(HTMLElement elem)
		{
			if (elem.ElementChanged || elem.Original == null)
			{
				var sb = new StringBuilder();
				elem.BuildHTML(sb);
				_Ops.Add(new Op { Kind = "r", Path = elem.Path, Html = sb.ToString() });
				return;
			}
			if (elem.AttributesChanged)
				AddAttributes(elem);
			if (elem.ContentChanged || !ChildrenLineUp(elem))
			{
				_Ops.Add(new Op { Kind = "c", Path = elem.Path, Html = elem.InnerHTML });
				return;
			}
			AddChildren(elem);
		}

		void AddChildren(HTMLElement elem)
		{
			if (elem.Children == null)
				return;
			foreach (var child in elem.Children)
				if (child.Tag != HTMLTag.None)
					AddChanges(child);
		}

		void AddAttributes(HTMLElement elem)
		{
			var orig = elem.Original;
			var attributes = new Dictionary<string, string>();
			void Set(string key, string value, string old)
			{
				if (orig == null || value != old)
					attributes[key] = value ?? string.Empty;
			}
			Set("c", elem.EffectiveClassText, orig?.EffectiveClassText);
			Set("s", elem.StyleCSSText, orig?.StyleCSSText);
			Set("src", elem.Source, orig?.Source);
			Set("d", elem.Drag, orig?.Drag);
			if (elem.Tag == HTMLTag.Input)
				Set("v", elem.Text, orig?.Text);
			if (attributes.Count > 0)
				_Ops.Add(new Op { Kind = "a", Path = elem.Path, Attributes = attributes });
		}

		/// <summary>
		/// The children can be updated one by one when the browser holds them at the same places:
		/// as many of them, each element the match of the old one at its place (or new in its
		/// place), each text (no element of its own) unchanged.
		/// </summary>
		static bool ChildrenLineUp(HTMLElement elem)
		{
			var children = elem.Children;
			var oldChildren = elem.Original?.Children;
			var count = children?.Count ?? 0;
			if (count != (oldChildren?.Count ?? 0))
				return false;
			for (var i = 0; i < count; i++)
			{
				HTMLElement child = children[i], old = oldChildren[i];
				if ((child.Tag == HTMLTag.None) != (old.Tag == HTMLTag.None))
					return false;
				if (child.Tag == HTMLTag.None)
				{
					if (child.Text != old.Text || child.HTMLText != old.HTMLText || child.Children != null || old.Children != null)
						return false;
				}
				else if (child.Original != null && child.Original != old)
					return false;
			}
			return true;
		}

		public void Encode(StringBuilder sb)
		{
			sb.Append("{\"html\":\"").Append(JSON.Escape(Html)).Append("\",\"pf\":").Append(PreserveFocus ? "true" : "false");
			sb.Append(",\"ops\":[");
			for (var i = 0; i < _Ops.Count; i++)
			{
				var op = _Ops[i];
				if (i > 0)
					sb.Append(',');
				sb.Append("{\"o\":\"").Append(op.Kind).Append("\",\"p\":\"").Append(JSON.Escape(op.Path)).Append('"');
				if (op.Html != null)
					sb.Append(",\"h\":\"").Append(JSON.Escape(op.Html)).Append('"');
				if (op.Attributes != null)
					foreach (var kv in op.Attributes)
						sb.Append(",\"").Append(kv.Key).Append("\":\"").Append(JSON.Escape(kv.Value)).Append('"');
				sb.Append('}');
			}
			sb.Append("]}");
		}
	}
}
