/*
 * Shows a Yes/No message box with no caption and reports whether Yes was chosen.
 */
using System.Windows.Forms;

namespace ALBELOR.Sys
{
    class SimpleDialog
    {
        public static bool Ask(string s)
        {
            var res = System.Windows.Forms.MessageBox.Show(s, null, MessageBoxButtons.YesNo);
            return res == DialogResult.Yes;
        }
    }
}
