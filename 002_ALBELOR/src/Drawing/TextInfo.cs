/*
 * A value-compared key: two instances are equal only with the same text, the same Font instance,
 * the same input rectangle and the same multiline flag. The hash is computed once in the
 * constructor, so text and font must be non-null. Rect and UseCount are mutable fields outside
 * equality.
 */
using System;
using System.Drawing;

namespace ALBELOR.Drawing
{
	internal class TextInfo
	{
		public Rectangle Rect;
		private string _Text;
		private Font _Font;
		private bool _MultiLine;
		private Rectangle _InputRect;
		private int _HashCode;
		public int UseCount;

		public TextInfo(string text, Font font, Rectangle inputRect, bool multiLine)
		{
			_Text = text;
			_Font = font;
			_InputRect = inputRect;
			_MultiLine = multiLine;
			_HashCode = text.GetHashCode() ^ font.GetHashCode() ^ inputRect.GetHashCode() ^ multiLine.GetHashCode();
		}

		public override int GetHashCode()
		{
			return _HashCode;
		}

		public override bool Equals(object obj)
		{
			TextInfo other = obj as TextInfo;

			if (other == null)
				return base.Equals(obj);

			return _Text == other._Text && ReferenceEquals(_Font, other._Font) && _InputRect == other._InputRect && _MultiLine == other._MultiLine;
		}
	}
}
