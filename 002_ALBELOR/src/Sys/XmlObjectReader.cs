using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Reads objects from XML written by XmlObjectWriter: attributes and child elements with a
    /// text value go to the public fields of the same name (names compared without case); names
    /// without a field are skipped. An element's end tag is consumed by HasElement once it has no
    /// more child elements.
    /// </summary>
    public class XmlObjectReader
    {
        private readonly TextReader _TextReader;
        private readonly XmlReader _Reader;
        private bool _EmptyElementStarted;

        public XmlObjectReader(TextReader reader)
        {
            _TextReader = reader;
            _Reader = XmlReader.Create(reader, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreComments = true, IgnoreProcessingInstructions = true });
        }

        /// <summary>
        /// True when the next content is a start element with this name (any case).
        /// </summary>
        public bool IsStartElement(string name)
        {
            return _Reader.MoveToContent() == XmlNodeType.Element && string.Equals(_Reader.LocalName, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lower-case name of the current element.
        /// </summary>
        public string SwitchName
        {
            get
            {
                _Reader.MoveToContent();
                return _Reader.LocalName.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Sets the fields of obj from the attributes of the current element.
        /// </summary>
        public void ReadAttributes(object obj)
        {
            _Reader.MoveToContent();
            if (_Reader.MoveToFirstAttribute())
            {
                do
                {
                    SetField(obj, _Reader.LocalName, _Reader.Value);
                } while (_Reader.MoveToNextAttribute());
                _Reader.MoveToElement();
            }
        }

        /// <summary>
        /// Steps into the current element; false (and the element passed) when it is empty.
        /// </summary>
        public bool MoveToElements()
        {
            _Reader.MoveToContent();
            if (_Reader.IsEmptyElement)
            {
                _Reader.Read();
                return false;
            }
            _Reader.Read();
            return true;
        }

        /// <summary>
        /// True when a child element follows; at the parent's end tag that tag is read and false
        /// returned. Text between child elements is passed over.
        /// </summary>
        public bool HasElement()
        {
            while (true)
            {
                switch (_Reader.MoveToContent())
                {
                    case XmlNodeType.Element:
                        return true;
                    case XmlNodeType.EndElement:
                        _Reader.ReadEndElement();
                        return false;
                    case XmlNodeType.None:
                        return false;
                    default:
                        _Reader.Read();
                        break;
                }
            }
        }

        public void ReadStartElement()
        {
            _Reader.MoveToContent();
            _EmptyElementStarted = _Reader.IsEmptyElement;
            _Reader.ReadStartElement();
        }

        /// <summary>
        /// Reads the end tag of the element begun with ReadStartElement (an empty element has none).
        /// </summary>
        public void ReadEndElement()
        {
            if (_EmptyElementStarted)
            {
                _EmptyElementStarted = false;
                return;
            }
            _Reader.MoveToContent();
            _Reader.ReadEndElement();
        }

        /// <summary>
        /// Sets the field named like the current element to its text and passes the element.
        /// </summary>
        public void ReadElementValue(object obj)
        {
            _Reader.MoveToContent();
            string name = _Reader.LocalName;
            if (FindField(obj, name) == null)
            {
                _Reader.Skip();
                return;
            }
            SetField(obj, name, _Reader.ReadElementContentAsString());
        }

        /// <summary>
        /// Reads obj: through its own XmlRead, or else from an element named like its type.
        /// </summary>
        public bool ReadObject(object obj)
        {
            IXmlObjectSerializable serializable = obj as IXmlObjectSerializable;
            if (serializable != null)
                return serializable.XmlRead(this);
            if (!IsStartElement(obj.GetType().Name))
                return false;
            ReadAttributes(obj);
            if (MoveToElements())
            {
                while (HasElement())
                    ReadElementValue(obj);
            }
            return true;
        }

        public void Close()
        {
            _Reader.Close();
            _TextReader.Close();
        }

        private static FieldInfo FindField(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }

        private static void SetField(object obj, string name, string value)
        {
            FieldInfo field = FindField(obj, name);
            if (field == null || field.IsInitOnly)
                return;
            Type type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
            object converted;
            if (type == typeof(string))
                converted = value;
            else if (type.IsEnum)
                converted = Enum.Parse(type, value, true);
            else if (type == typeof(DateTime))
                converted = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
            else if (typeof(IConvertible).IsAssignableFrom(type))
                converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            else
                converted = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            field.SetValue(obj, converted);
        }
    }
}
