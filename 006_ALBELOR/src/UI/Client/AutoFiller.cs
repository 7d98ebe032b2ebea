/*
 * Completes the text in an IClientText from a suggested full string. It keeps the characters typed
 * before the caret and replaces only what follows. FillUpText takes each new suggestion and stores
 * the typed prefix in _LastStartText between calls. HandleBackKey reads that stored prefix so that
 * a backspace also shortens it.
 */
using System;
using System.Windows.Forms;

namespace ALBELOR.UI.Client
{
    public class AutoFiller
    {
        IClientText _TextBox;
        string _LastStartText = null;

        public AutoFiller(IClientText textbox)
        {
            _TextBox = textbox;
        }

        public void FillUpText(string fulltext)
        {
            // An empty or null suggestion clears the remembered prefix, so the next suggestion is
            // applied from scratch.
            if (fulltext == null || fulltext == String.Empty)
            {
                _LastStartText = null;
                // user deleted, no completion
                return;
            }
            int startTextLen = _TextBox.SelectionStart;
            // The text is rewritten only in three cases: on first use, when the suggestion no
            // longer starts with the remembered prefix (case ignored), or when the caret has moved
            // past that prefix.
            if (_LastStartText == null || !fulltext.StartsWith(_LastStartText, StringComparison.CurrentCultureIgnoreCase) || startTextLen > _LastStartText.Length)
            {
                string newtext = fulltext;
                // This keeps the user's own casing. For example, typed "ab" with the caret at 2
                // and suggestion "Abcdef" gives "ab" + "cdef". A caret at 0, or at or beyond the
                // suggestion's end, takes the suggestion unchanged.
                if (startTextLen > 0 && startTextLen < fulltext.Length)
                    newtext = StartText + fulltext.Substring(startTextLen);
                _TextBox.Text = newtext;
                System.Diagnostics.Debug.WriteLine("autofill starttext:[" + StartText + "] fulltext:[" + fulltext + "] newtext.length:" + newtext.Length.ToString() + "->" + startTextLen.ToString());
                _TextBox.SelectText(newtext.Length, startTextLen);
            }
            _LastStartText = StartText;
        }

        public string StartText
        {
            get
            {
                // StartText is everything before the caret, or empty when Text is null.
                string text = _TextBox.Text;
                if (text == null)
                    return string.Empty;
                int pos = _TextBox.SelectionStart;
                return text.Substring(0, pos);
            }
        }

        internal void HandleBackKey()
        {
            // This acts only while the caret still sits right after the remembered prefix. With
            // remembered "abc" in "abcdef", SelectText gets 6 and 2.
            if (this._TextBox.Text != null && _LastStartText != null && _LastStartText.Length > 0  && this.StartText == _LastStartText)
            {
                int oldlen = _TextBox.Text.Length;
                int newlen = _LastStartText.Length - 1;
                System.Diagnostics.Debug.WriteLine("handlebackkey " + oldlen.ToString() + ":" + newlen.ToString());
                _TextBox.SelectText(oldlen, newlen);
            }
        }
    }
}
