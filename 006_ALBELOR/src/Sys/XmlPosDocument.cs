/*
 * Records, for each element created while loading, the file path and the line and position the
 * reader reports, so the element's ToString gives its source location. XmlPosDocument keeps the
 * reader's IXmlLineInfo from Load and reads it in CreateElement, which the XmlDocument loader
 * calls for each element; XmlPosElement stores the result in a FileLocation. Loading requires a
 * reader with line info, and LoadFromFile sets FilePath before it loads, so new elements pick up
 * the path.
 */
using System;
using System.Xml;

namespace ALBELOR.Sys
{
    public class XmlPosElement : XmlElement
    {
        /// <summary>
        /// Stays null for elements made by the template constructor, whose ToString then returns an
        /// empty string.
        /// </summary>
        public FileLocation FileLocation;

        /// <summary>
        /// Copies name, namespace and owner from the template, but not its FileLocation.
        /// </summary>
        public XmlPosElement(XmlPosElement template) : base(template.Prefix, template.LocalName, template.NamespaceURI, template.OwnerDocument) { }
        /// <summary>
        /// Requires an XmlPosDocument owner, because the path comes from its FilePath; line and pos
        /// are stored as passed.
        /// </summary>
        public XmlPosElement(string prefix, string localname, string nsuri, XmlDocument doc, int line, int pos)
            : base(prefix, localname, nsuri, doc)
        {
            var pdoc = doc as XmlPosDocument;
            if (pdoc == null)
                throw new Exception("cannot create xmlposelement without XmlPosDocument");
            FileLocation = new FileLocation(pdoc.FilePath, line, pos);
        }

        public override string ToString()
        {
            if (FileLocation == null)
                return string.Empty;
            return FileLocation.ToString();
        }
    }
    public class XmlPosDocument : XmlDocument
    {
        IXmlLineInfo _XmlLineInfo = null;
        public string FilePath;
        /// <summary>
        /// Returns without loading when ResManager.ReadFile yields null. XmlResolver is null, so
        /// external DTDs and entities are not fetched; the reader is closed in finally, and errors
        /// propagate unchanged.
        /// </summary>
        public void LoadFromFile(string filename)
        {
            XmlTextReader reader = null;
            try
            {
                using (var info = ResManager.ReadFile(filename))
                {
                    if (info == null)
                        return;

                    FilePath = info.Path;
                    reader = new XmlTextReader(info.Stream);
                    reader.XmlResolver = null;
                    Load(reader);
                }
            }

            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

        }
        /// <summary>
        /// Rejects readers without IXmlLineInfo before any node is read, so CreateElement can rely
        /// on the stored line info during the load.
        /// </summary>
        public override void Load(XmlReader reader)
        {
            _XmlLineInfo = reader as IXmlLineInfo;
            if (_XmlLineInfo == null)
                throw new Exception(GetType().FullName + " can only load via xmlreader supporting IXmlLineInfo");
            base.Load(reader);
        }
        /// <summary>
        /// Takes the line and position the reader is on at the moment the loader asks for the
        /// element; with no line info stored, both are 0.
        /// </summary>
        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            int ln = 0;
            int pos = 0;
            if (_XmlLineInfo != null)
            {
                ln = _XmlLineInfo.LineNumber;
                pos = _XmlLineInfo.LinePosition;
            }
            return new XmlPosElement(prefix, localName, namespaceURI, this, ln, pos);
        }
    }
}
