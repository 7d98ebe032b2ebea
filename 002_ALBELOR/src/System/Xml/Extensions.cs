/*
 * Searches an XML subtree for the node whose id attribute matches a name, ignoring case, and
 * returns the shallowest match. The search recurses depth-first, and level reports how far below
 * the starting node the match lies. When several children hold matches, each parent keeps the one
 * with the smallest level.
 */
using System;
using System.Xml;

namespace System.Xml
{
    public static class Extensions
    {
        public static XmlNode GetNodeById(this XmlNode node, string name)
        {
            int level;
            return node.GetNodeById(name, out level);
        }

        public static XmlNode GetNodeById(this XmlNode node, string name, out int level)
        {
            level = 0;
            if (node.Attributes != null)
            {
                XmlAttribute attribnode = node.Attributes["id"];
                if (attribnode != null)
                {
                    if (String.Compare(attribnode.Value, name, true) == 0)
                    {
                        return node;
                    }
                }
            }

            XmlNode rt = null;

            if (node.HasChildNodes)
            {
                // MaxValue means no match has been found yet. The strict less-than keeps the
                // earliest child when two matches lie at the same depth.
                level = int.MaxValue;
                foreach (XmlNode child in node.ChildNodes)
                {
                    int childlevel;
                    XmlNode temp = child.GetNodeById(name, out childlevel);
                    if (temp != null && childlevel < level)
                    {
                        rt = temp;
                        level = childlevel;
                    }
                }
            }
            // The level grows by one for each step up from the match. For example, a grandchild
            // match returns 0 from itself, 1 from the child and 2 here. A leaf with no match
            // returns level 1 with null, and callers ignore that level.
            if (level != int.MaxValue)
            {
                level++;
            }
            return rt;
        }
    }
}
