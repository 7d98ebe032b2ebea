/*
 * Loads an XML file and expands its include elements by appending the nodes of the matching files
 * under the document's root element, then can save the expanded result. Load parses a file and
 * hands it to LoadIncludes, which walks the tree. For each include it finds, LoadIncludeFiles
 * resolves the mask against the including file's folder. It calls Load on each match, so nested
 * includes expand first, and Merge then appends the result.
 */
using System;
using System.Xml;
using System.IO;

namespace ALBELOR.Sys
{
    public class XmlMerge
    {
        /// <summary>
        /// Only reads src with its includes expanded and writes that to dst, overwriting it.
        /// </summary>
        public static void Merge(string src, string dst)
        {
            XmlDocument doc = Load(src);

            dst = Path.GetFullPath(dst);
            doc.Save(dst);
        }

        public static XmlDocument Load(string path)
        {
            path = Path.GetFullPath(path);
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(path);
            }
            catch (Exception x)
            {
                string msg = "error loading " + path + Environment.NewLine + x.ToString();
                ALBELOR.Console.WriteLine(msg);
                // The failure is written to the console, then rethrown as a plain Exception whose
                // message holds the path and the full inner exception text.
                throw new Exception(msg);
            }

            LoadIncludes(doc, path);
            return doc;
        }

        /// <summary>
        /// Depth-first. An include element's own children are not visited, and the element itself
        /// stays in the document. Every attribute named "name", in any case, supplies a file mask.
        /// </summary>
        static bool LoadIncludes(XmlNode parent, string path)
        {
            if (parent is XmlElement && ((XmlElement)parent).Name.ToLower() == "include")
            {
                foreach (XmlAttribute attr in ((XmlElement)parent).Attributes)
                {
                    if (attr.Name.ToLower() == "name")
                    {
                        LoadIncludeFiles(((XmlElement)parent).OwnerDocument, path, attr.Value);
                    }
                }
                return true;
            }

            // Copies the child list first, because merges append to the root element during the
            // walk. The appended nodes were already expanded by their own Load and must not be
            // visited again.
            foreach (XmlNode childnode in parent.ChildNodes.Cast<XmlNode>().ToList())
            {
                LoadIncludes(childnode, path);
            }

            return false;
        }

        static void LoadIncludeFiles(XmlDocument parent, string basepath, string filemask)
        {
            if (filemask == null)
                return;

            string directory = IO.GetDirectoryName(basepath);

            filemask = filemask.Replace("/", @"\");
            string path = Path.Combine(directory, filemask);

            string direc = IO.GetDirectoryName(path);
            string mask = Path.GetFileName(IO.NormalizeToFilePath(path));

            string[] files = Directory.GetFiles(direc, mask);
            if (files.Length == 0)
            {
                ALBELOR.Console.WriteLine(basepath + " error: no includes for " + direc + @"\" + mask);
            }
            foreach (string filepath in files)
            {
                // Skips the including file when its own mask matches it, such as "*.xml" in its
                // own folder. The path comparison ignores case.
                if (String.Compare(filepath, basepath, true) == 0)
                {
                    continue;
                }

                XmlDocument subdoc = Load(filepath);
                Merge(parent, subdoc);
            }

        }

        /// <summary>
        /// Deep-imports each top-level node of doc except its XML declaration and appends it to
        /// parent's root element. The sub-document's root therefore becomes a child of the parent's
        /// root, not its siblings.
        /// </summary>
        static void Merge(XmlDocument parent, XmlDocument doc)
        {
            XmlNodeList l = doc.ChildNodes;
            int i = -1;
            while (++i < l.Count)
            {
                XmlNode node = l[i];
                if (node is XmlDeclaration)
                    continue;
                parent.DocumentElement.AppendChild(parent.ImportNode(node, true));
            }
        }
    }
}
