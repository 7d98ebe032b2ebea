/*
 * Pairs a serializable server-side description of an embedded web page with a client-side wrapper
 * that hosts a WinForms WebBrowser on a form. The server object carries only the URL and an
 * identity number. The client object copies the URL and creates the real browser once Parent is
 * assigned. After that it keeps the browser's bounds, visibility and page in step with its own
 * properties.
 */
using System;
using System.Collections.Generic;
using ALBELOR.UI.Elements;
using System.Windows.Forms;
using ALBELOR.UI.Client;

namespace ALBELOR.UI.Controls
{
    [Serializable]
    public class WebBrowser : IServerObject
    {
        string _Url;
        public int ServerHash;

        public WebBrowser( string url)
        {
            this.Url = url;
            // ServerHash is taken once from the default object hash and travels with
            // serialization. Copies on either side therefore compare equal and hash alike.
            this.ServerHash = base.GetHashCode();
        }

        public string Url { get { return _Url; } set { _Url = value; } }

        #region IServerObject Members

        public override int GetHashCode()
        {
            return ServerHash;
        }

        public override bool Equals(object obj)
        {
            if (obj is WebBrowser)
                return this.ServerHash == ((WebBrowser)obj).ServerHash;
            return base.Equals(obj);
        }

        #endregion
    }

    public class ClientWebBrowser : IUserControl, IDisposable
    {
        private System.Windows.Forms.WebBrowser _Browser;
        bool _Active;
        bool _Visible = false;
        ALBELOR.UI.Client.IClientControlContainer _Parent = null;
        System.Drawing.Rectangle _Rectangle;
        string _Url;


        public ClientWebBrowser(WebBrowser serverWebBrowser )
        {
            // No browser exists yet, so navigation waits until Parent is assigned.
            Url = serverWebBrowser.Url;
        }


        public bool Visible { get { return _Visible; } set { _Visible = value; if (_Browser != null) this._Browser.Visible = _Visible; } }

        #region IUserControl Members

        public bool Active { get { return _Active; } set { _Active = value; } }

        #endregion

        public ALBELOR.UI.Client.IClientControlContainer Parent
        {
            get { return this._Parent; }
            set
            {
                _Parent = value;
                // The browser is created only on the first Parent assignment, and Parent must be a
                // Form or the cast throws. Later Parent assignments update _Parent but leave the
                // browser on the first form.
                if (_Browser == null)
                {
                    _Browser = new System.Windows.Forms.WebBrowser();
                    Form frm = (Form)this._Parent;
                    frm.Controls.Add(this._Browser);
                    _Browser.ScriptErrorsSuppressed = true;
                    int idx = frm.Controls.IndexOf(_Browser);
                    // BringToFront puts the browser above the form's other controls. idx and
                    // newidx are only written to the debug log.
                    _Browser.BringToFront();
                    int newidx = frm.Controls.IndexOf(_Browser);
                    // This applies a Rectangle that may have been set before the browser existed,
                    // then loads the stored Url.
                    SyncBrowserPositionWithRectangle();
                    System.Diagnostics.Debug.WriteLine("idx " + idx.ToString() + " newidx " + newidx.ToString());
                    this._Browser.Navigate(Url);

                }
            }
        }

        public System.Drawing.Rectangle Rectangle { get { return this._Rectangle; } set { this._Rectangle = value; SyncBrowserPositionWithRectangle(); } }

        private void SyncBrowserPositionWithRectangle()
        {
            if(_Browser != null)
                this._Browser.Bounds = this._Rectangle;
        }

        /// <summary>
        /// Once the browser exists, each Url assignment navigates straight away.
        /// </summary>
        public string Url { get { return _Url; } set { _Url = value; if (this._Browser != null) this._Browser.Navigate(_Url); } }

        #region IDisposable Members

        public void Dispose()
        {
            if (_Browser != null)
            {
                Form frm = (Form)this._Parent;
                // The browser is removed from the form before it is disposed. Nulling it lets
                // Dispose run again without effect.
                if (_Parent != null && frm.Controls != null)
                    frm.Controls.Remove(this._Browser);
                _Browser.Dispose();
                _Browser = null;
            }
        }

        #endregion
    }
}
