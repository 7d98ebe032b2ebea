/*
 * Keeps an element's children and converts between list positions and markup slots. None-tag
 * children weigh 0 and take no slot; every other tag weighs 1.
 */
using System;
using System.Collections.Generic;

namespace ALBELOR.UI.Web
{
    public class HTMLElementList : List<HTMLElement>
    {
        public HTMLElementList()
        {
        }

        public HTMLElementList(IEnumerable<HTMLElement> children) : base(children)
        {
        }

        /// <summary>
        /// Find the index of the child element in HTML coordinates.
        /// </summary>
        public int HtmlIndexOf(HTMLElement elem)
        {
            // Counts the slots taken before elem. If elem is not in the list, the result is the
            // total slot count.
            int htmlIdx = 0;
            foreach(HTMLElement child in this) {
                if(child == elem) {
                    break;
                }
                htmlIdx += HtmlIndexWeight(child);
            }
            return htmlIdx;
        }
		public int CalcHtmlIndices()
		{
			int htmlIdx = 0;
			foreach(HTMLElement child in this) {
				child.Index = htmlIdx;
				htmlIdx += HtmlIndexWeight(child);
			}
			return htmlIdx;
		}
		internal HTMLElement ByHtmlIndex(int idx)
		{
			int htmlIdx = 0;
			foreach(HTMLElement child in this) {
				int weight = HtmlIndexWeight(child);
				// In [Div, None, Span], Div is slot 0 and Span is slot 1, while the None child can
				// never be returned.
				if(weight <= 0) {
					continue;
				}
				if(htmlIdx == idx) {
					return child;
				}
				htmlIdx += weight;
			}
			return null;
		}
		internal void ShiftIndices(int startIndex, int stopIndex, int delta)
		{
			foreach(HTMLElement child in this) {
				if(child.Index >= startIndex && child.Index <= stopIndex) {
					child.Index += delta;
				}
			}
		}
		static int HtmlIndexWeight(HTMLElement elem)
		{
			switch(elem.Tag) {
			case HTMLTag.None:
				return 0;
			default:
				return 1;
			}
		}
    }
}
