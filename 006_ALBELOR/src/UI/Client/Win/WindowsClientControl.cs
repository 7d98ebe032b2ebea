/*
 * Base WinForms control that hosts other client controls and paints its own background. Children
 * are added and looked up as Controls by name, so every IClientControl passed in must be a
 * Control. A name lookup finds the child whose Name matches, such as the number a Frame assigns
 * itself.
 */
using System;
using ALBELOR.UI.Sys;
using System.Windows.Forms;
using System.Drawing;

namespace ALBELOR.UI.Client.Win
{
  public class WindowsClientControl : System.Windows.Forms.Control, IClientControlContainer
  {
    public bool BubbleAllEvents = false;
    public WindowsClientControl(ClientSession session)
    {
      this.Session = session;
      // Opaque with all painting in WM_PAINT, so the background is drawn only by OnPaint below.
      this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);
      this.TabStop = false;
    }

    public ClientSession Session { get; set; }

    public void SetBounds(Rectangle rect)
    {
      SetBounds(rect.X, rect.Y, rect.Width, rect.Height);
    }

    public void AddChild(IClientControl child)
    {
      this.Controls.Add((Control)child);
    }

    public IClientControl GetChild(string name)
    {
      // Yields null when no child has that name.
      IClientControl child = (IClientControl)Controls[name];
      return child;
    }

    public void BringToFront(IClientControl child)
    {
      Control control = (Control)child;
      control.BringToFront();
    }

    protected override void OnPaint(PaintEventArgs pea)
    {
      Graphics graphics = pea.Graphics;
      // A transparent back color skips the fill, leaving only what the base painting draws.
      if (BackColor != Color.Transparent)
      {
        using (SolidBrush backgroundBrush = new SolidBrush(BackColor))
        {
          graphics.FillRectangle(backgroundBrush, pea.ClipRectangle);
        }
      }
      base.OnPaint(pea);
    }

    protected override void WndProc(ref Message m)
    {
      // With BubbleAllEvents set, this message is answered with -1 and never reaches the base
      // handler; all other messages go through normally.
      if (m.Msg == 0x0084 && BubbleAllEvents)
      {
        m.Result = (IntPtr)(-1);
      }
      else
      {
        base.WndProc(ref m);
      }
    }

    public bool DoubleBuffer
    {
      get { return GetStyle(ControlStyles.OptimizedDoubleBuffer); }
      set { SetStyle(ControlStyles.OptimizedDoubleBuffer, value); }
    }
    void IClientControl.Hide() => this.Hide();
    void IClientControl.Show() => this.Show();
    bool IClientControl.Focus() => this.Focus();
    void IClientControl.Invalidate(System.Drawing.Rectangle rect) => this.Invalidate(rect);
    System.Drawing.Rectangle IClientControl.Bounds { set => this.Bounds = value; }
  }
}
