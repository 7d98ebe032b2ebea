/*
 * An XmlDocument whose elements remember the source file path, line and column where the parser
 * created them. LoadFromFile sets FilePath before loading so each XmlPosElement picks it up. Load
 * keeps the reader's line info for CreateElement.
 */
using System;
using Xml = System.Xml;

namespace ALBELOR.Sys
{
  public class XmlPosDocument : Xml.XmlDocument
  {               
    Xml.IXmlLineInfo _XmlLineInfo;
    
    public string FilePath;

    public void LoadFromFile(string filename)
    {
      try
      {      
        using (ResInfo info = ResManager.ReadFile(filename))
        {
             // A missing resource leaves the document empty and FilePath unchanged, without
             // raising an error.
             if (info == null)
               return;
          FilePath = info.Path;
          using (var reader = new Xml.XmlTextReader(info.Stream))
          {
            // With no resolver, external DTDs and entities are not fetched.
            reader.XmlResolver = null;
            Load(reader);
          }
        }
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// The base loader calls CreateElement for each element while reading, which is why the
    /// reader's line info must be captured here.
    /// </summary>
    public override void Load(Xml.XmlReader reader)
    {
      _XmlLineInfo = reader as Xml.IXmlLineInfo;
      
      if (_XmlLineInfo == null)
        throw new Exception(this.GetType().FullName + " can only load via xmlreader supporting IXmlLineInfo");

      base.Load(reader);      
    }
    
    public override Xml.XmlElement CreateElement(string prefix, 
                                                 string localName, 
                                                 string namespaceURI)
    {
      int line =0, pos = 0;
      if (_XmlLineInfo !=null)
      {
        line = _XmlLineInfo.LineNumber;
        pos = _XmlLineInfo.LinePosition;
      }
      return new XmlPosElement(prefix, localName, namespaceURI, 
        this, line, pos);
    }
    
  }
}
