namespace ALBELOR.Sys
{
    /// <summary>
    /// An object that reads itself from an XmlObjectReader and writes itself to an XmlObjectWriter.
    /// </summary>
    public interface IXmlObjectSerializable
    {
        /// <summary>
        /// False when the reader does not stand on this object's element (nothing is read then).
        /// </summary>
        bool XmlRead(XmlObjectReader reader);

        void XmlWrite(XmlObjectWriter writer);
    }
}
