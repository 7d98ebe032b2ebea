/*
 * An XmlElement carrying the file path, line and column it was read from, taken from its
 * XmlPosDocument owner; ToString prints that location.
 */
using System;
using Xml = System.Xml;

namespace ALBELOR.Sys
{
  public class XmlPosElement : Xml.XmlElement 
  {
    public FileLocation FileLocation;

    /// <summary>
    /// Copies only names and the owner; FileLocation stays null, so ToString returns "".
    /// </summary>
    public XmlPosElement(XmlPosElement template)
      : base(template.Prefix, template.LocalName, template.NamespaceURI, template.OwnerDocument)
    {
    }

    public XmlPosElement(string prefix, string localname, 
      string nsuri, Xml.XmlDocument doc, int line, int pos)      
      : base(prefix, localname, nsuri, doc)
    {

      XmlPosDocument posdoc = doc as XmlPosDocument;
      // Only an XmlPosDocument supplies FilePath; any other owner throws.
      if (posdoc == null)
        throw new Exception("cannot create xmlposelement without XmlPosDocument");
      FileLocation = new FileLocation(posdoc.FilePath, line, pos); 
    }

    public override string ToString()
    {
      if (FileLocation == null)
        return "";
      return FileLocation.ToString();
    }
  }
}
