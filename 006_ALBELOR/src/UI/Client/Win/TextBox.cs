/*
 * A WinForms text box wired into the client UI through IClientText. It decides, key by key,
 * whether the box consumes a key or lets it pass to the form's key processing, so arrows, page
 * keys and Return leave the box at its edges. Line and selection details are read straight from
 * the native edit control with window messages. Text filled in from the server goes through an
 * AutoFiller.
 */
using ALBELOR.UI.Painting;
using System.Drawing;
using System.Windows.Forms;

namespace ALBELOR.UI.Client.Win
{
  public class TextBox : System.Windows.Forms.TextBox, IClientText
  {
    public void SelectText(int startpos, int endpos)
    {
      // Sends the native select message with both positions.
      ALBELOR.Sys.WinApi.SendMessage(this.Handle, ALBELOR.Sys.WinApi.EM_SETSEL_MSG, startpos, endpos);
    }

    public void SetBounds(System.Drawing.Rectangle rect)
    {
      base.SetBounds(rect.X, rect.Y, rect.Width, rect.Height);
    }

    private AutoFiller _AutoFiller;
    public void FillUpText(string serverText)
    {
      this._AutoFiller.FillUpText(serverText);
    }

    private bool _NotifyServer;

    public TextBox()
    {
      // With AutoSize off, the height follows the given bounds, even for single-line boxes.
      this.AutoSize = false;
      _AutoFiller = new AutoFiller(this);
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
    }

    [System.Runtime.InteropServices.DllImport("user32")]
    private static extern int GetCaretPos(ref System.Drawing.Point lpPoint);
    protected override bool IsInputKey(System.Windows.Forms.Keys key)
    {
      // In DOM debug mode no key is an input key, so every key reaches the window's dialog-key
      // handling.
      if (ClientSession.DOMDebug)
        return false;

      switch (key)
      {
        case Keys.Return:
          // Return stays in the box only when it is multiline.
          return Multiline;
        case Keys.Space:
          return true;
        case Keys.Up:
        case Keys.Prior:
          // Up and PageUp leave the box when it is single-line or the caret is on the first line,
          // so the window can act on them. Down and PageDown do the same on the last line.
          if (!Multiline || this.CurrentLine == 0)
            return false;
          break;
        case Keys.Down:
        case Keys.Next:
          if (!Multiline || this.CurrentLine == LineCount - 1)
            return false;
          break;
        case Keys.Left:
          // Left escapes only with the caret at position 0 and nothing selected; Right escapes
          // only at the end of the text.
          if (SelectionStart == 0 && SelectionLength == 0)
          {
            return false;
          }
          break;
        case Keys.Right:
          if (SelectionStart == Text.Length && SelectionLength == 0)
          {
            return false;
          }
          break;
        case Keys.Back:
          // The auto filler sees Backspace before the base class decides whether it is an input
          // key.
          _AutoFiller.HandleBackKey();
          break;
        case Keys.Home:
          break;
        case Keys.End:
          break;
      }

      bool res = base.IsInputKey(key);
      return res;
    }

    public System.Drawing.Point GetCaretXYPosition
    {
      get
      {
        System.Drawing.Point point = System.Drawing.Point.Empty;
        GetCaretPos(ref point);
        return point;
      }
    }

    int IClientText.SelectionStart { get => this.SelectionStart; }
    private int CurrentLine
    {
      get
      {
        // A line index of -1 asks for the zero-based line holding the caret or the selection
        // start.
        return ALBELOR.Sys.WinApi.SendMessage(this.Handle, ALBELOR.Sys.WinApi.EM_LINEFROMCHAR_MSG, -1, 0);
      }
    }

    private int LineCount
    {
      get
      {
        return ALBELOR.Sys.WinApi.SendMessage(this.Handle, 0xBA, 0, 0);
      }
    }
    protected override void WndProc(ref Message m)
    {
      const int WM_SETFONT = 0x30;
      const int EM_SETMARGINS = 0xD3;
      switch (m.Msg)
      {
        case WM_SETFONT:
          {
            base.WndProc(ref m);
            // Resends the margin message right after the base handles the font change, so the
            // margins are set again for each new font.
            ALBELOR.Sys.WinApi.SendMessage(this.Handle, EM_SETMARGINS, 3, 0);
            break;
          }
        default:
          base.WndProc(ref m);
          break;
      }
    }


    /// <summary>
    /// A plain flag with no behavior in this class.
    /// </summary>
    public bool NotifyServer
    {
      get
      {
        return this._NotifyServer;
      }
      set
      {
        this._NotifyServer = value;
      }
    }

    void IClientControl.Hide() => this.Hide();
    void IClientControl.Show() => this.Show();
    bool IClientControl.Focus() => this.Focus();
    void IClientControl.Invalidate(System.Drawing.Rectangle rect) => this.Invalidate(rect);
    System.Drawing.Rectangle IClientControl.Bounds { set => this.Bounds = value; }

  }
}
