/*
 * Hosts a native WinForms scroll bar that mirrors an element-level Scrollbar. Assigning Element
 * marks the box as in use and builds or reuses a VScrollBar or HScrollBar matching the element's
 * orientation. User scrolling flows back through ValueChanged into the element. Range and step
 * setters only reach the native bar once it exists, so Element must be assigned before they take
 * effect.
 */
using System;
using System.Windows.Forms;
using ALBELOR.UI.Elements;

namespace ALBELOR.UI.Controls
{
    public class ScrollbarBox : Control, IElementControl
    {
        private Scrollbar _Element;
        private ScrollBar _Scrollbar = null;
        private bool _InUse = false;

        public ScrollbarBox()
        {
        }

        public bool InUse
        {
            get { return this._InUse; }
            set { this._InUse = value;  }
        }

        public Element Element
        {
            get { return this._Element; }
            set
            {
                // InUse is set even when the assigned element is not a Scrollbar, which leaves
                // _Element null and builds nothing.
                this._InUse = true;
                this._Element = value as Scrollbar;
                if (this._Element == null)
                    System.Diagnostics.Debug.WriteLine("  set scrollbar " + this.Name + " to null element");
                this.BuildScrollbar();
            }
        }

        bool IElementControl.Visible
        {
            get { return Visible; }
            // The explicit interface member forwards to the Control's own Visible.
            set { Visible = value;  }
        }

        private void BuildScrollbar()
        {
            if (this._Element == null)
                return;

            // An existing bar of the wrong orientation is removed, so a vertical element always
            // gets a VScrollBar and a horizontal one an HScrollBar.
            if (this._Scrollbar != null && ((this._Scrollbar is VScrollBar) != this._Element.IsVertical))
            {
                this.Controls.Remove(this._Scrollbar);
                this._Scrollbar = null;
            }
            if (this._Scrollbar == null)
            {
                if (this._Element.IsVertical)
                    this._Scrollbar = new VScrollBar();
                else
                    this._Scrollbar = new HScrollBar();
                this.Controls.Add(this._Scrollbar);
                // The new bar fills the client area. OnResize keeps it that size afterwards.
                this._Scrollbar.Size = this.ClientSize;
                this._Scrollbar.ValueChanged += new EventHandler(Scrollbar_ValueChanged);
                this._Scrollbar.HandleDestroyed += new EventHandler(_Scrollbar_HandleDestroyed);
                this._Scrollbar.Disposed += new EventHandler(_Scrollbar_Disposed);
            }
            this._Scrollbar.Visible = true;
        }

        private void _Scrollbar_HandleDestroyed(object sender, System.EventArgs e)
        {
        }

        private void _Scrollbar_Disposed(object sender, System.EventArgs e)
        {
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            if (this._Scrollbar != null)
                this._Scrollbar.Size = this.ClientSize;
        }

        private void Scrollbar_ValueChanged(object sender, System.EventArgs e)
        {
            Scrollbar sb = this.Element as Scrollbar;
            // The native bar's current value is pushed into the element whenever it changes.
            if (sb != null)
                sb.SetScrollVal(this._Scrollbar.Value);
        }

        /// <summary>
        /// Each of these setters is ignored while no native bar has been built.
        /// </summary>
        public int SmallChange { set { if (this._Scrollbar != null) this._Scrollbar.SmallChange = value; } }

        public int LargeChange { set { if (this._Scrollbar != null) this._Scrollbar.LargeChange = value; } }

        public int Maximum { set { if (this._Scrollbar != null) this._Scrollbar.Maximum = value; } }

        public int Minimum { set { if (this._Scrollbar != null) this._Scrollbar.Minimum = value; } }

        public int Value { set { if (this._Scrollbar != null) this._Scrollbar.Value = value; } }
    }
}
