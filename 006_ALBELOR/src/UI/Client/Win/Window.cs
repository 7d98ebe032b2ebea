/*
 * Top-level form for a remote UI session. It routes keys to the session or, in DOM debug mode, to
 * the debug handler. It reports its screen client rectangle and border thickness to the session on
 * every move or resize. Unless CanClose is set, it blocks a user close and sends a windowclosing
 * command instead. A static constructor measures the border of a plain form once into NormalRail.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ALBELOR.Drawing;

namespace ALBELOR.UI.Client.Win
{
  public class Window : System.Windows.Forms.Form
  {
    protected override void OnMouseUp(MouseEventArgs e)
    {
      System.Diagnostics.Debug.WriteLine("window.mouseup " + e.Location);
      base.OnMouseUp(e);
    }

    private static int _nextid = 0;
    private int _id;
    /// <summary>
    /// Border thickness of a default Form, measured once by the static constructor.
    /// </summary>
    public static Rail NormalRail;
    private RUISession _Session;

    public Window(RUISession session)
    {
      this._Session = session;

      this.TabStop = false;
      // Set true here, so the field's false initializer has no effect; OnClosing blocks a close
      // only once CanClose is false again.
      this.CanClose = true;

      this._id = _nextid = _nextid + 1;
      this.Name = "win" + this._id;
    }

    protected override Boolean ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Keys that AppWindow rejects as primary input are reported as handled, which swallows them.
      if (!AppWindow.IsPrimaryKeyboardInput(keyData))
      {
        return true;
      }
      return base.ProcessCmdKey(ref msg, keyData);
    }

    protected override bool ProcessDialogKey(Keys keyData)
    {
      // F12 toggles DOM debug when it is allowed. While DOM debug is on, every dialog key goes to
      // the debug handler and the window is repainted.
      if (ClientSession.AllowDOMDebug && keyData == Keys.F12)
      {
        this._Session.ToggleDomDebug();
        this._Session.InvalidateWindow();
        return true;
      }
      else if (ClientSession.DOMDebug)
      {
        this._Session.HandleDOMDebugKey(keyData);
        this._Session.InvalidateWindow();
        return true;
      }
      else
      {

        // process dialogkey will sometimes hang the program if a webbrowser is to be spellchecked
        bool browsefocus = false;
        Control sender = GetChildWithFocus(this);
        if (sender is WebBrowser)
          browsefocus = true;

        // Otherwise the session gets the key first, unless a WebBrowser has focus; unhandled keys
        // go on to normal dialog processing such as Tab navigation.
        if (!browsefocus && this._Session != null)
          if (this._Session.HandleKeyDown(keyData))
            return true;

        return base.ProcessDialogKey(keyData);
      }
    }

    /// <summary>
    /// Depth-first search for the focused control; returns the deepest control that contains focus,
    /// so a control whose native child window holds focus is returned itself.
    /// </summary>
    private static Control GetChildWithFocus(Control control)
    {
      Control result = null;
      if (control.ContainsFocus)
      {
        if (control.Focused)
        {
          result = control;
        }
        if (control.HasChildren)
        {
          foreach (Control childControl in control.Controls)
          {
            result = GetChildWithFocus(childControl);
            if (result != null)
            {
              break;
            }
          }
        }
        if (result == null)
          result = control;
      }
      return result;
    }

    /// <summary>
    /// While false, a user close is cancelled and reported to the session as windowclosing.
    /// </summary>
    public bool CanClose = false;

    private void DumpUIState()
    {
      this._Session.DumpUIState();
    }

    public class FormWithGetFocusControl : System.Windows.Forms.Form
    {
      [System.Runtime.InteropServices.DllImport("user32.dll")]
      static extern IntPtr GetFocus();

      /// <summary>
      /// Returns the WinForms control that owns the thread's focused native window, or null when
      /// nothing has focus or the handle is not a WinForms control.
      /// </summary>
      public static Control GetFocusControl()
      {
        Control focusedControl = null;
        IntPtr focusedHandle = GetFocus();
        if (focusedHandle != IntPtr.Zero)
          focusedControl = Control.FromHandle(focusedHandle);
        return focusedControl;
      }

    }

    static Window()
    {
      // A throwaway form is shown only so its border can be measured, then it is closed.
      Form form3 = new Form();
      form3.Visible = true;
      NormalRail = GetRail(form3);
      form3.Close();
    }

    /// <summary>
    /// Measures border thickness as the distances between the outer bounds and the client area, in
    /// screen coordinates. For bounds at (100, 100) sized 816 by 639 and a client area at (108,
    /// 131) sized 800 by 600, the rail is 8 left, 31 top, 8 right and 8 bottom.
    /// </summary>
    private static Rail GetRail(Form form)
    {
      Rectangle screenrect = form.Bounds;
      // A child form's bounds are relative to its parent, so they are converted to screen
      // coordinates first.
      if (form.Parent != null)
        screenrect = form.Parent.RectangleToScreen(screenrect);
      Rectangle clientrect = form.RectangleToScreen(form.ClientRectangle);
      Rail rail = new Rail(
        clientrect.Left - screenrect.Left, 
        clientrect.Top - screenrect.Top,
        screenrect.Right - clientrect.Right,
        screenrect.Bottom - clientrect.Bottom);
      return rail;

    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
      base.OnPaintBackground(e);
    }

    /// <summary>
    /// Paints nothing itself; only the background and child controls are drawn.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
    }

    public Rectangle ScreenClientRect
    {
      get
      {
        return this.RectangleToScreen(this.ClientRectangle);
      }
    }
    public void HandleLocationResize()
    {
      Rectangle frameRect = ScreenClientRect;
      Rail DestFrameFrame = GetRail(this);
      // Only an AppWindow reports its rectangle to the session; other windows just log.
      if (!(this is AppWindow))
        System.Diagnostics.Debug.WriteLine("ALBELOR.UI.Client.Window.HandleResize: non appwindow wants to send resize");
      else
        this._Session.SetFrameRect(frameRect, DestFrameFrame);
    }

    public ClientSession Session
    {
      get { return this._Session; }
      // Any session assigned must be a RUISession, or the cast throws.
      set { this._Session = (RUISession)value; }
    }

    protected void SendCommand(ALBELOR.UI.Manager.Command cmd)
    {
      this._Session.SendCommand(cmd, false);
    }

    protected override void OnResize(EventArgs e)
    {
      HandleLocationResize();
      base.OnResize(e);
    }

    protected override void OnLocationChanged(EventArgs e)
    {
      HandleLocationResize();
      base.OnLocationChanged(e);
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      if (!this.CanClose)
      {
        SendCommand(new ALBELOR.UI.Manager.Command(null, "windowclosing"));
        e.Cancel = true;
      }
      base.OnClosing(e);
    }

    private delegate void SetCursorDelegate(Cursor cursor);
    public void SetCursor(Cursor cursor)
    {
      // Blocks the caller until the cursor has been set on the UI thread.
      this.InvokeSynchronousOnUIThread((Action)(() =>
      {
        this.Cursor = cursor;
      }));
    }

  }
}
