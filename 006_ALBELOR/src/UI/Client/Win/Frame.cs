/*
 * A WinForms control that paints one element through a ClientElementPainter and exposes itself
 * through the IClientControl interface. Each instance takes a process-wide sequence number as its
 * Name, which is the key WindowsClientControl.GetChild uses to look up children. The painter is
 * handed the control's Invalidate, so element changes trigger repaints of the affected rectangle.
 */
using System;
using System.Windows.Forms;
using ALBELOR.UI.Sys;
using ALBELOR.UI.Elements; using ALBELOR.UI.Elements.Events;
using System.Drawing;
using ALBELOR.UI.Client;
using ALBELOR.Sys;

namespace ALBELOR.UI.Client.Win
{
  public class Frame : WindowsClientControl, IClientFrame
  {

    private static int _nextid = 0;
    private int _id;
    private ClientElementPainter _Painter;

    public Frame(ClientSession session) : base(session)
    {
      lock (typeof(Frame))
      {
        // The lock keeps two frames built on different threads from getting the same number.
        this._id = _nextid = _nextid + 1;
      }
      this.Name = _id.ToString();

      this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
      this.TabStop = false;

      _Painter = new ClientElementPainter(((Action<System.Drawing.Rectangle>)Invalidate));
    }

    private void Frame_DragEnter(object sender, DragEventArgs e)
    {
      // Accepts only file drops, and only as copies.
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
        e.Effect = DragDropEffects.Copy;
      else
        e.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// Acts only when hosted directly in a Window. CanClose is set first so Window.OnClosing lets
    /// the close through instead of cancelling it and sending windowclosing.
    /// </summary>
    public void Close()
    {
      Window window = (Parent) as Window;
      if (window != null)
      {
        window.CanClose = true;
        window.Close();
      }
    }

    public override string ToString()
    {
      return "frame #" + _id + " " + Tools.ObjString(Element);
    }

    public ALBELOR.UI.Elements.RUIElement Element
    {
      get { return _Painter.Element; }
      set { _Painter.Element = value; }
    }

    public Rectangle FocusRect
    {
      get { return _Painter.FocusRect; }
      set { _Painter.FocusRect = value; }
    }

    protected override void OnPaint(PaintEventArgs pea)
    {
      Graphics graphics = pea.Graphics;
      // In the designer only an outline and the control's name are drawn.
      if (this.DesignMode)
      {
        graphics.DrawRectangle(System.Drawing.SystemPens.Control, 0, 0, Width - 1, Height - 1);
        graphics.DrawString(this.Name, System.Drawing.SystemFonts.DefaultFont, System.Drawing.SystemBrushes.ControlText, 0, 0);
      }
      else
      {
        _Painter.PaintElement(graphics);
      }
    }

    public ALBELOR.Drawing.GDI.GDIMode GDIMode
    {
      set { this._Painter.GDIMode = value; }
    }

    void IClientControl.Hide() => this.Hide();
    void IClientControl.Show() => this.Show();
    bool IClientControl.Focus() => this.Focus();
    void IClientControl.Invalidate(System.Drawing.Rectangle rect) => this.Invalidate(rect);
    System.Drawing.Rectangle IClientControl.Bounds { set => this.Bounds = value; }
  }
}
