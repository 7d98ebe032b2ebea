/*
 * Loads an XML file and expands its include elements by appending the content of the files they
 * name to the document element, and can save the merged result to another file. Load and the
 * include walk call each other, so an included file is fully expanded before its content is
 * appended. Include names are combined with the including file's path and may end in a wildcard
 * mask.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace ALBELOR.Sys
{
    public class XmlMerge
    {
        /// <summary>
        /// Relative paths resolve against the current directory, and an existing destination is
        /// overwritten.
        /// </summary>
        public static void Merge(string src, string dst)
        {
            var doc = Load(src);
            dst = Path.GetFullPath(dst);
            doc.Save(dst);

        }
        /// <summary>
        /// A load error is printed and rethrown as a plain Exception holding the path and the
        /// original error text; on success, include elements are expanded before the document is
        /// returned.
        /// </summary>
        public static XmlDocument Load(string path)
        {
            path = Path.GetFullPath(path);
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (System.Exception ex)
            {
                var msg = "error loading " + path + Environment.NewLine + ex.ToString();
                Console.WriteLine(msg);
                throw new Exception(msg);
            }
            LoadIncludes(doc, path);
            return doc;
        }
        /// <summary>
        /// Depth-first walk. The child list is copied with ToList because appending included nodes
        /// to the document element changes ChildNodes while the loop runs; every name attribute, in
        /// any letter case, triggers one include.
        /// </summary>
        private static bool LoadIncludes(XmlNode parent, string path)
        {
            var tk = parent as XmlElement;
            // Include elements are not searched further and stay in the document; matching files'
            // nodes are appended to the document element.
            if (tk != null && tk.Name.ToLower() == "include")
            {
                foreach (XmlAttribute attr in tk.Attributes)
                {
                    if (attr.Name.ToLower() == "name")
                        LoadIncludeFiles(tk.OwnerDocument, path, attr.Value);
                }
                return true;
            }
            foreach (XmlNode chld in parent.ChildNodes.Cast<XmlNode>().ToList())
            {
                LoadIncludes(chld, path);
            }
            return false;
        }

        private static void LoadIncludeFiles(XmlDocument parent, string basepath, string filemask)
        {
            if (filemask == null)
                return;
            var path = IO.GetDirectoryName(basepath);

            filemask = filemask.Replace("/", "\\");
            path = Path.Combine(path, filemask);
            var dir = IO.GetDirectoryName(path);
            var fnm = Path.GetFileName(path);

            string[] files = Directory.GetFiles(dir, fnm);
            // Finding no match is only printed, not treated as an error.
            if (files.Length == 0)
                Console.WriteLine(basepath + " fehler: keine includes für " + dir + @"\" + fnm);
            foreach (string fname in files)
            {
                // Skipping the including file itself stops a mask such as *.xml from including the
                // file that contains it.
                if (String.Compare(fname, basepath, true) == 0) continue;
                var doc = Load(fname);
                Merge(parent, doc);

            }
        }
        /// <summary>
        /// Imports every top-level node except the XML declaration, including the included file's
        /// root element and any top-level comments, as children of the target's document element.
        /// </summary>
        private static void Merge(XmlDocument parent, XmlDocument doc)
        {
            var chld = doc.ChildNodes;
            int i = -1;
            // The loop begins at the first node and keeps document order.
            while (++i < chld.Count)
            {
                var node = chld[i];
                if (node is XmlDeclaration)
                    continue;
                parent.DocumentElement.AppendChild(parent.ImportNode(node, true));
            }
        }
    }
}
