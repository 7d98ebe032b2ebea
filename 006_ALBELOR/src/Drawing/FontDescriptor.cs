/*
 * Holds a font as three plain values (family name, style name and size) with value equality, and
 * is serializable for data exchange. Default is one shared mutable instance.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace ALBELOR.Drawing
{
    /// <summary>
    /// 此格式為輕量級，主要是作為資料交換用，使用於DataExchange等。
    /// </summary>
    [Serializable]
    public class FontDescriptor
    {
        public string Family;
        public string Style;
        public float Size;

        public static FontDescriptor Default = new FontDescriptor
        {
            Family = "Tahoma",
            Style = "Regular",
            Size = 9f,
        };

        public override bool Equals(object obj)
        {
            FontDescriptor other = obj as FontDescriptor;
            // For a non-FontDescriptor argument, base.Equals gives reference equality, which is
            // false.
            if (other == null) return base.Equals(obj);
            return Family == other.Family && Style == other.Style && Size == other.Size;
        }

        public override int GetHashCode()
        {
            // Throws if Family or Style is null.
            return Family.GetHashCode() ^ Style.GetHashCode() ^ Size.GetHashCode();
        }

        public string SizeString
        {
            // Invariant culture keeps the decimal point fixed: 9.5 gives "9.5" in any locale, and
            // ToString gives "{Tahoma,Regular,9}" for Default.
            get { return Size.ToString(CultureInfo.InvariantCulture); }
        }

        public override string ToString()
        {
            return "{" + Family + "," + Style + "," + SizeString + "}";
        }
    }
}
