/*
 * Root element that finds elements by key: a VNode key is found by searching the tree, and any
 * other key through the ElementByKey dictionary, which may be null.
 */
using System.Collections.Generic;
using ALBELOR.UI.React;

namespace ALBELOR.UI.Web
{
	public class HTMLElementRoot : HTMLElement
	{
		public Dictionary<object, HTMLElement> ElementByKey;
		public HTMLElementRoot() : base(HTMLTag.Div)
		{
		}
		public HTMLElement GetElementByKey(object key)
		{
			return key == null ? null
				: key is VNode node ? ElementByNode(node)
				: ElementByKey == null ? null
				: ElementByKey.TryGetValue(key, out HTMLElement element) ? element
				: null;
		}
		static string LogMissingKey(object key)
		{
			return null;
		}
	}
}
