using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Writes objects as XML elements whose attributes hold the public fields of simple type
    /// (text, numbers, bool, enums, dates, Guid, TimeSpan); null values and other fields are left
    /// out. Result holds the text written so far.
    /// </summary>
    public class XmlObjectWriter
    {
        private readonly StringBuilder _Text = new StringBuilder();
        private readonly XmlWriter _Writer;

        public XmlObjectWriter()
        {
            _Writer = XmlWriter.Create(_Text, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment });
        }

        public string Result
        {
            get
            {
                _Writer.Flush();
                return _Text.ToString();
            }
        }

        public void WriteStartElement(string name)
        {
            _Writer.WriteStartElement(name);
        }

        public void WriteEndElement()
        {
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the public simple fields of obj as attributes of the open element.
        /// </summary>
        public void WriteAttributeValues(object obj)
        {
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                string text = ToText(field.GetValue(obj));
                if (text != null)
                    _Writer.WriteAttributeString(field.Name, text);
            }
        }

        /// <summary>
        /// Writes obj: through its own XmlWrite, or else as an element named like its type.
        /// </summary>
        public void WriteObject(object obj)
        {
            IXmlObjectSerializable serializable = obj as IXmlObjectSerializable;
            if (serializable != null)
            {
                serializable.XmlWrite(this);
                return;
            }
            WriteStartElement(obj.GetType().Name);
            WriteAttributeValues(obj);
            WriteEndElement();
        }

        public void Close()
        {
            _Writer.Close();
        }

        private static string ToText(object value)
        {
            if (value == null)
                return null;
            if (value is string)
                return (string)value;
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is decimal || value is Guid || value is TimeSpan)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return null;
        }
    }
}
