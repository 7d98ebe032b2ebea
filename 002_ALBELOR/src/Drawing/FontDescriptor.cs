/*
 * Describes a font by family name, style name and point size, compares and hashes on all three
 * fields, and prints them as text such as {Tahoma,Regular,9} for Default.
 */
using System;
using System.Drawing;

namespace ALBELOR.Drawing
{
	public class FontDescriptor {
		/// <summary>
		/// A non-FontDescriptor argument falls back to reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			FontDescriptor fod=obj as FontDescriptor;
			if (fod==null) {
				return base.Equals(obj);
			}
			return (Family==fod.Family && Style==fod.Style && Size==fod.Size);
		}
		public override int GetHashCode()
		{
			return Family.GetHashCode()^Style.GetHashCode()^Size.GetHashCode();
		}
		public string SizeString {
			get {
				return Size.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		public override string ToString()
		{
			return "{"+Family+","+Style+","+SizeString+"}";
		}
		public string Family;
		public string Style;
		public float Size;
		public static FontDescriptor Default=new FontDescriptor { Family="Tahoma",Size=9.0F,Style="Regular"};
	}
}
