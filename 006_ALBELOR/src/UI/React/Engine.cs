/*
 * Converts a tree of VNode objects into a tree of HTMLElement objects, and pairs a newly built
 * VNode tree with the one it replaces. Building starts at BuildHtmlElementFromNode, which walks
 * the tree through BuildIntoHtmlElement and BuildChildrenIntoHtmlParent and lets the HTMLAdapter
 * decide layouts and register keyed elements. Reconcile calls Morph, which recurses through
 * MorphChildren to match each new child with a previous child, by key or else by position and node
 * type. The static constructor checks the drag-mode mapping once, before the type is first used.
 */
using ALBELOR.CSS;
using ALBELOR.UI.Web;
using System;
using System.Collections.Generic;

namespace ALBELOR.UI.React
{
    public class Engine
    {
        /// <summary>
        /// Shown in place of a non-empty password value, so the real value is never put into the
        /// element's text.
        /// </summary>
        public static string DefaultPasswordMaskText = "********";
        /// <summary>
        /// Checks every DragMode value: the zero value must map to null and each other value to its
        /// lowercase name. A value with no case in GetHtmlDragMode fails the check, and the throw
        /// surfaces as a TypeInitializationException on first use of Engine.
        /// </summary>
        static Engine()
        {
            foreach (DragMode e in System.Enum.GetValues(typeof(DragMode)))
            {
                string gethtmldragmode = Engine.GetHtmlDragMode(e);
                if (0 == (int)e)
                {
                    if (gethtmldragmode != null) 
                        throw new System.Exception("gethtmldragmode must return null for mode None");
                }
                else if (gethtmldragmode != e.ToString().ToLower())
                    throw new System.Exception("wrong result " + gethtmldragmode + " of " + "GetHtmlDragMode" + " for " + e.ToString());
            }
        }
        /// <summary>
        /// Returns null for a null node; otherwise everything is built under a fresh
        /// HTMLElementRoot with a new adapter, and that root is returned.
        /// </summary>
        public static HTMLElement BuildHtmlElementFromNode(VNode node)
        {
            if (null == node) return null;
            HTMLElementRoot root = new HTMLElementRoot();
            HTMLAdapter adapter = new HTMLAdapter(true);
            BuildIntoHtmlElement(node, root, adapter);
            return root;
        }
        /// <summary>
        /// Does nothing when both arguments are the same instance. Otherwise the new tree takes a
        /// version one above the previous one, or 1 when there is no previous node; for example,
        /// previous version 4 gives 5.
        /// </summary>
        public static void Reconcile(VNode nextNode, VNode previousNode)
        {
            if (nextNode == previousNode) return;
            Engine.Morph(previousNode, nextNode);
            nextNode.Version = ((previousNode != null) ? previousNode.Version : 0) + 1;
        }
        /// <summary>
        /// Gives the attribute text for a drag mode; any mode without a case, including the zero
        /// value, yields null.
        /// </summary>
        private static string GetHtmlDragMode(DragMode mode)
        {
            string t;
            switch (mode)
            {
                case DragMode.Source:
                    t = "source";
                    break;
                case DragMode.ActiveSource:
                    t = "activesource";
                    break;
                case DragMode.Target:
                    t = "target";
                    break;
                case DragMode.Proxy:
                    t = "proxy";
                    break;
                case DragMode.Frame:
                    t = "frame";
                    break;
                default:
                    t = null;
                    break;
            }
            return t;
        }
        /// <summary>
        /// Appends the element built for one node, with its subtree, to parent; a null node adds
        /// nothing.
        /// </summary>
        public static void BuildIntoHtmlElement(VNode node, HTMLElement parent, HTMLAdapter adapter)
        {
            if (null == node) return;
            // Fragment and component nodes produce no element of their own, so their children land
            // directly in the given parent.
            if (node.NodeType == VNodeType.Fragment)
            {
                Engine.BuildChildrenIntoHtmlParent(node, parent, adapter);
                return;
            }
            if (node.NodeType == VNodeType.Component)
            {
                Engine.BuildChildrenIntoHtmlParent(node, parent, adapter);
                return;
            }
            // A plain div with no layout is the fallback; the switch below only changes what
            // differs from it.
            HTMLTag tag = HTMLTag.Div;
            HTMLLayout layout = HTMLLayout.None;
            switch (node.NodeType)
            {
                case VNodeType.Div:
                    break;
                case VNodeType.RawText:
                case VNodeType.RawCode:
                    tag = HTMLTag.None;
                    break;
                case VNodeType.Row:
                    // The adapter's FlexBox setting picks between the flex layout and the
                    // table-based layout for every row, flow and column type.
                    layout = (adapter.FlexBox ? HTMLLayout.FlexRow : HTMLLayout.TableRow);
                    break;
                case VNodeType.RowFlow:
                case VNodeType.Flow:
                    layout = (adapter.FlexBox ? HTMLLayout.FlexRowFlow : HTMLLayout.TableCellFlow);
                    break;
                case VNodeType.Col:
                    layout = (adapter.FlexBox ? HTMLLayout.FlexCol : HTMLLayout.TableCol);
                    break;
                case VNodeType.ColFlow:
                    layout = (adapter.FlexBox ? HTMLLayout.FlexColFlow : HTMLLayout.TableRowFlow);
                    break;
                case VNodeType.Input:
                    tag = ((node.InputVariant == VNode.InputVariants.Multiline) ? HTMLTag.TextArea : HTMLTag.Input);
                    break;
                case VNodeType.FileUpload:
                    tag = HTMLTag.Label;
                    break;
                case VNodeType.Text:
                    tag = HTMLTag.Div;
                    break;
                case VNodeType.FlowText:
                    tag = HTMLTag.Span;
                    break;
                case VNodeType.Label:
                    tag = HTMLTag.Label;
                    break;
                case VNodeType.Image:
                    tag = HTMLTag.Img;
                    break;
                case VNodeType.Video:
                    tag = HTMLTag.Video;
                    break;
                case VNodeType.Custom:
                    tag = HTMLTag.Custom;
                    break;
                case VNodeType.Html:
                    tag = HTMLTag.Element;
                    break;
                // An unknown node type is only traced and still becomes a div.
                default:
                    System.Diagnostics.Trace.WriteLine("unknown nodetype " + node.NodeType.ToString());
                    break;
            }
            HTMLElement htmlelement = new HTMLElement(tag)
            {
                Parent = parent,
                ClassText = node.ClassName,
                Text = node.Text,
                Node = node,
                Layout = layout,
                Key = node.Key
            };
            if (HTMLTag.Custom == tag)
                htmlelement.CustomTag = node.CustomTag;
            // Tab index 0 is set only when the node can be a click target, the tag is neither
            // Input nor TextArea, and InputMode lacks the NoTab flag.
            if (node.CanBeClickTarget && HTMLTag.Input != tag && (HTMLTag.TextArea != tag && !node.InputMode.HasFlag(InputMode.NoTab))) htmlelement.TabIndex = 0;
            htmlelement.Info = node.DebugInfo;
            htmlelement.CustomData = node.Data;
            htmlelement.CustomAttributes = node.CustomAttributes;
            htmlelement.Rule = node.Rule;
            // While an animation rectangle is present, the unanimated class text is kept in
            // FinalClassText and the live class text gains "animation transition".
            if (node.Animation?.Rect != null)
            {
                htmlelement.FinalClassText = htmlelement.ClassText;
                htmlelement.ClassText = HTMLElement.AppendClass(htmlelement.ClassText, "animation transition");
            }
            if (node.Drag != null)
                htmlelement.Drag = Engine.GetHtmlDragMode(node.Drag.Mode);
            if (node.OnContent != null)
                HTMLAdapter.MarkAsContentProvider(htmlelement);
            switch (node.NodeType)
            {
                case VNodeType.FileUpload:
                    Engine.BuildFileUpload(htmlelement, node.Object as FileUploadManager);
                    break;
                case VNodeType.Image:
                case VNodeType.Video:
                    htmlelement.Source = node.Value;
                    break;
                // For raw code and HTML nodes the text is moved to HTMLText and cleared from Text,
                // so it is carried as markup rather than as plain text.
                case VNodeType.RawCode:
                case VNodeType.Html:
                    htmlelement.HTMLText = htmlelement.Text;
                    htmlelement.Text = null;
                    break;
            }
            switch (node.InputVariant)
            {
                // A password keeps no real text: null or empty stays null, and anything else
                // becomes the mask string.
                case VNode.InputVariants.Password:
                    htmlelement.IsPassword = true;
                    htmlelement.Text = string.IsNullOrEmpty(htmlelement.Text) ? null : DefaultPasswordMaskText;
                    break;
                case VNode.InputVariants.EMail:
                    htmlelement.InputType = "email";
                    break;
                case VNode.InputVariants.Tel:
                    htmlelement.InputType = "tel";
                    break;
                case VNode.InputVariants.Date:
                    htmlelement.InputType = "date";
                    break;
                case VNode.InputVariants.Url:
                    htmlelement.InputType = "url";
                    break;
                case VNode.InputVariants.Number:
                    htmlelement.InputType = "number";
                    break;
            }
            htmlelement.Placeholder = node.Placeholder;
            htmlelement.Title = node.Tooltip;
            // The autocapitalize value is set only when the adapter enables it; any other
            // AutoCapitalize value leaves the element unchanged.
            switch (node.AutoCapitalize)
            {
                case VNode.AutoCapitalization.Off:
                    if (adapter.AutoCapitalization) htmlelement.AutoCapitalize = "off";
                    break;
                case VNode.AutoCapitalization.On:
                    if (adapter.AutoCapitalization) htmlelement.AutoCapitalize = "on";
                    break;
                case VNode.AutoCapitalization.Words:
                    if (adapter.AutoCapitalization) htmlelement.AutoCapitalize = "words";
                    break;
                case VNode.AutoCapitalization.Characters:
                    if (adapter.AutoCapitalization) htmlelement.AutoCapitalize = "characters";
                    break;
            }
            // Children are built into the new element before it is attached to parent, and its key
            // is registered only after that.
            Engine.BuildChildrenIntoHtmlParent(node, htmlelement, adapter);
            parent.Add(htmlelement);
            if (htmlelement.Key != null)
                adapter.RegisterElementForKey(htmlelement);
        }
        /// <summary>
        /// A missing manager leaves the label element without file-input markup.
        /// </summary>
        private static void BuildFileUpload(HTMLElement html, FileUploadManager uploadManager)
        {
            if (null == uploadManager) return;
            bool allowMultiple = uploadManager.AllowMultipleUploads;
            int hashCode = uploadManager.GetHashCode();
            HTMLElement htmlElement = html;
            // The input's name is "F" followed by the manager's hash code, and "multiple" is added
            // when several uploads are allowed; a hash code of 123 with multiple uploads gives
            // name="F123" multiple.
            htmlElement.HTMLText = string.Format("<input type=\"file\" class=\"fileuploadinput\" onchange=\"{0}.BeginFileUpload(this);\" name=\"F{1}\"{2} />", "ALBELORClient", hashCode, (allowMultiple ? " multiple" : ""));
        }
        private static void BuildChildrenIntoHtmlParent(VNode node, HTMLElement parent, HTMLAdapter adapter)
        {
            VNode[] children = node.Children;
            if (children != null)
            {
                foreach (VNode child in children) Engine.BuildIntoHtmlElement(child, parent, adapter);
            }
        }
        /// <summary>
        /// A state component reuses or creates its state based on the previous node. Any other node
        /// records the new node as the previous node's Successor, and for a string node the
        /// recursion stops there.
        /// </summary>
        public static void Morph(VNode previousNode, VNode nextNode)
        {
            if (nextNode.IsStateComponent)
                nextNode.InstantiateOrReuseStateComponentOnVNode(previousNode);
            else
            {
                if (previousNode != null)
                    previousNode.Successor = nextNode;
                if (nextNode.IsString) return;
            }
            Engine.MorphChildren(previousNode, nextNode);
        }
        /// <summary>
        /// Previous children are split into a key dictionary and an ordered list of unkeyed nodes.
        /// Each new child first tries an exact key match and otherwise claims the first unclaimed
        /// unkeyed node of the same type inside the window from startIndex to endIndex. A claimed
        /// slot is set to null so it cannot be matched twice.
        /// </summary>
        private static void MorphChildren(VNode previousNode, VNode nextNode)
        {
            List<VNode> unkeyedVNodes = null;
            Dictionary<object, VNode> keyedNodes = null;
            int startIndex = 0;
            // endIndex ends as the index of the last unkeyed previous child, so it stays -1 and no
            // unkeyed search runs when there are none.
            int endIndex = -1;
            int prevLen = previousNode?.Children?.Length ?? 0;
            if (prevLen > 0)
            {
                // Pre-process previous children into keyed/unkeyed lists
                unkeyedVNodes = new List<VNode>();
                for (int i = 0; i < prevLen; i++)
                {
                    VNode vnode = previousNode.Children[i];
                    if (vnode != null)
                    {
                        object vnodeKey = vnode.Key;
                        if (vnodeKey != null)
                        {
                            if (keyedNodes == null) keyedNodes = new Dictionary<object, VNode>();
                            // When two previous children share a key, the later one overwrites the
                            // earlier and only the later one can be matched.
                            keyedNodes[vnodeKey] = vnode;
                        }
                        else
                        {
                            unkeyedVNodes.Add(vnode);
                            endIndex++;
                        }
                    }
                }
            }
            foreach (VNode nextChild in nextNode.Children ?? new VNode[0])
            {
                if (nextChild != null)
                {
                    VNode previousChild = null;
                    // 1. Check for exact key match
                    if (keyedNodes != null)
                    {
                        object nextKey = nextChild.Key;
                        // A key match is removed so no later child can take it, and it is used
                        // whatever its node type; a new child whose key is absent falls through to
                        // the unkeyed search.
                        if (nextKey != null && keyedNodes.TryGetValue(nextKey, out previousChild))
                            keyedNodes.Remove(nextKey);
                    }
                    // 2. Check for an unkeyed element at the same index (as long as it's not claimed)
                    if (previousChild == null)
                    {
                        // Example with unkeyed [Div, Text, Div] and new children Text, Div, Div:
                        // Text claims slot 1 and the window stays 0..2; Div claims slot 0, so
                        // startIndex becomes 1; the last Div skips the null slot 1, claims slot 2,
                        // and endIndex drops to 1.
                        for (int i = startIndex; i <= endIndex; i++)
                        {
                            VNode tmpVNode = unkeyedVNodes[i];
                            if (tmpVNode != null && Engine.IsSameNodeType(tmpVNode, nextChild))
                            {
                                previousChild = tmpVNode;
                                unkeyedVNodes[i] = null;
                                // The window shrinks by only one step from either end, so claimed
                                // slots further inside stay as nulls and are skipped by the null
                                // check.
                                if (i >= endIndex) endIndex--;
                                if (i > startIndex) break;
                                startIndex++;
                                break;
                            }
                        }
                    }
                    // A child with no match gets a null previous node and is processed as new;
                    // previous children left unclaimed are not visited.
                    Engine.Morph(previousChild, nextChild);
                }
            }
        }
        /// <summary>
        /// The check is not symmetric: only nodeB decides whether component state types are
        /// compared, and only nodeA decides whether both must be strings.
        /// </summary>
        private static bool IsSameNodeType(VNode nodeA, VNode nodeB)
        {
            if (nodeB.IsStateComponent) return nodeA.ComponentStateType == nodeB.ComponentStateType;
            if (nodeA.IsString) return nodeB.IsString;
            return nodeB.NodeType == nodeA.NodeType;
        }
    }
}
