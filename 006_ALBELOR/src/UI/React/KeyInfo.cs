/*
 * Describes one key event: Key holds the key code combined with modifier flags, which Control, Alt
 * and Shift test by masking, and Up is simply the opposite of Down.
 */
using System.Windows.Forms;

namespace ALBELOR.UI.React
{
    public class KeyInfo
    {
        public Keys Key;
        public bool Down;
        public bool Up => !this.Down;
        public bool Handled;
        public bool Control => (this.Key & Keys.Control) == Keys.Control;
        public bool Alt => (this.Key & Keys.Alt) == Keys.Alt;
        public bool Shift => (this.Key & Keys.Shift) == Keys.Shift;
    }
}
