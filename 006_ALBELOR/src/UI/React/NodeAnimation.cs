/*
 * Describes animation settings for a node and a tree of measured rectangles. An Anchor serializes
 * its reference point, container, style and modifiers into one colon-separated string, resolving
 * the two keys to element paths through caller-supplied lookups. NodeRect links each child back to
 * its parent so positions can be read relative to the parent.
 */
using System;
using System.Drawing;
using System.Text;

namespace ALBELOR.UI.React
{
    public class NodeAnimation
    {
        private NodeAnimation() { }
        public NodeAnimation(Rect rect = null) { Rect = rect; }
        [Flags]
        public enum AnchorModifier { None = 0, Width = 1, Height = 2, CenterX = 4, CenterY = 8, Size = 1 | 2, Center = 4 | 8 }
        public class Anchor
        {
            public string GetData(string prefix, Func<object, Web.HTMLElement> prevByKey, Func<object, Web.HTMLElement> currByKey)
            {
                return AppendData(new StringBuilder(), prefix, prevByKey, currByKey).ToString();
            }
            /// <summary>
            /// Output has the form prefix, reference path, container path, style and modifiers,
            /// separated by colons; a key with no element gives an empty segment. Flag names lose
            /// their spaces, so Width|CenterX becomes "Width,CenterX", and Width|Height prints as
            /// "Size".
            /// </summary>
            public StringBuilder AppendData(StringBuilder sb, string prefix, Func<object, Web.HTMLElement> prevByKey, Func<object, Web.HTMLElement> currByKey)
            {
                sb.Append(prefix);
                sb.Append(prevByKey(this.RefPoint)?.Path);
                sb.Append(':');
                sb.Append(currByKey(this.Container)?.Path);
                sb.Append(':');
                sb.Append(this.Style?.ToString());
                sb.Append(':');
                if (AnchorModifier.None != this.Modifier)
                    sb.Append(this.Modifier.ToString().Replace(" ", ""));
                return sb;
            }
            public object RefPoint;
            public object Container;
            public Style Style;
            public AnchorModifier Modifier;
        }
        public enum Modes { None, MoveSelf }
        public Modes Mode;
        public Rect Rect;
        public Anchor Enter;
        public Anchor Leave;
    }

    public class NodeRect
    {
        public double X, Y, W, H;
        public NodeRect[] Children;
        public NodeRect Parent;
        public override string ToString()
        {
            // For example, a rectangle at 1,2 of size 3x4 with two children prints "1:2:3:4[2]".
            return $"{X}:{Y}:{W}:{H}" + (Children != null ? $"[{Children.Length}]" : null);
        }
        /// <summary>
        /// Sets Parent on every descendant; call it before reading OffsetX or OffsetY, which
        /// otherwise measure from 0.
        /// </summary>
        public void CompleteTree()
        {
            if (Children != null)
                foreach (NodeRect r in Children)
                {
                    r.CompleteTree();
                    r.Parent = this;
                }
        }
        public double OffsetX { get { return X - (Parent?.X ?? 0); } }
        public double OffsetY { get { return Y - (Parent?.Y ?? 0); } }
    }
}
