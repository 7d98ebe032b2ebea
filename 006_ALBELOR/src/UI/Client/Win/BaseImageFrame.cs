/*
 * Base for frames that draw a list of image layers of one type into a container control. Both the
 * container's Paint event and explicit PaintFrame calls end in the subclass's PaintFrameInternal;
 * PaintFrame takes its own Graphics from GetContainerGraphics and disposes it. The base Resize
 * clears LastTargetRect and invalidates the container after ScreenRect is refreshed. The layer
 * list is guarded by _LockObject, and Dispose disposes the layers only on its first call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using ALBELOR.UI.Client;
using ALBELOR.UI.Elements;

using Gmif = ALBELOR.UI.Elements.Graphics.Image.Frame;
using Message = ALBELOR.UI.Message.Message;

using ALBELOR.AV;

namespace ALBELOR.UI.Client.Win
{
    public abstract class BaseImageFrame<LayerType>
        where LayerType : IImageLayer, new()
    {

        protected Control _ContainerControl;

        protected RectangleF LastTargetRect;

        protected Rectangle LastScreenRect;

		public Rectangle ScreenRect {
			get;
			set;
		}
		static SystemTimer _Timer = new SystemTimer();
        /// <summary>
        /// Must run after construction, because it uses _ContainerControl; a second call would
        /// subscribe both handlers twice.
        /// </summary>
        protected void InitEvents() {
            _ContainerControl.Paint += new PaintEventHandler(Container_Paint);
            _ContainerControl.Resize += new EventHandler(Container_Resize);
			SetScreenRectFromContainer();
        }

        private void Container_Paint(object sender, PaintEventArgs e) {
            PaintFrameInternal(e.Graphics);
        }
        
        private void Container_Resize(object sender, EventArgs e) {
			SetScreenRectFromContainer();
			Resize();
        }

		/// <summary>
		/// Refreshed only at setup and on resize, so ScreenRect goes stale if the container moves
		/// without resizing.
		/// </summary>
		protected void SetScreenRectFromContainer()
		{
			var r = _ContainerControl.ClientRectangle;
			ScreenRect = _ContainerControl.RectangleToScreen(r);
		}
        
        protected virtual void Resize() {
            LastTargetRect = RectangleF.Empty;
            _ContainerControl.Invalidate();
        }
        
        /// <summary>
        /// Painting exceptions are logged and swallowed, and the Graphics is disposed in every case
        /// when one was obtained.
        /// </summary>
        public void PaintFrame() {
            Graphics g = GetContainerGraphics();
            try
            {

                PaintFrameInternal(g);
            }
            catch (Exception e)
            {
                Debug.WriteLine("paintframe error: " + e.ToString());
            }

            finally
            {
                if (g != null) g.Dispose();
            }
        }

		protected abstract System.Drawing.Graphics GetContainerGraphics();
        
        protected abstract void PaintFrameInternal(Graphics graphics);
		
		Color _BackgroundColor;

		public virtual Color BackgroundColor
		{
			get { return _BackgroundColor;
			}
			// The color is copied to the container's BackColor, so the control's own background
			// erase uses it too.
			set {
				_BackgroundColor = value;
				SyncContainerControlBackground();
			}
		}
		
		private void SyncContainerControlBackground()
		{
			if (_ContainerControl != null) _ContainerControl.BackColor = _BackgroundColor;
		}

        public IImageLayer CreateLayer()
        {
            lock(_LockObject) {
                LayerType item = new LayerType();
                ImageLayers.Add(item);
                return item;
            }
        }

        /// <summary>
        /// An index at or past the end gives null instead of throwing; a negative index still
        /// throws from the list.
        /// </summary>
        public IImageLayer this[int i] {
            get {
                lock (_LockObject) {
                    if (ImageLayers.Count <= i) return null;
                    return ImageLayers[i];
                }
            }
        }

        public int LayerCount {
            get { return ImageLayers.Count; }
            // Shrinking removes and disposes layers from the end, so going from 5 to 3 disposes
            // indices 4 and then 3. Growing calls CreateLayer, which takes the same lock again;
            // that is allowed because Monitor locks are reentrant.
            set
                {
                    lock (_LockObject) {
                        while (ImageLayers.Count > value) {
                            int i = ImageLayers.Count - 1;
                            LayerType item = ImageLayers[i];
                            ImageLayers.RemoveAt(i);
                            item.Dispose();
                        }
                        while (ImageLayers.Count < value) {
                            CreateLayer();
                        }
                    }
                }
        }
        
        protected List<LayerType> ImageLayers = new List<LayerType>();

        protected object _LockObject = new object();
        
        public int PaintCount = 0;
        public int RawPaintCount = 0;
        
        protected bool _Disposed = false;

        /// <summary>
        /// The container must be a Control at runtime, or the cast throws.
        /// </summary>
        public BaseImageFrame(IClientControlContainer container)
        {
            this._ContainerControl = (Control)container;
        }

        public virtual void Dispose() {
            lock (_LockObject) {
                if (_Disposed) return;
                foreach (LayerType layer in ImageLayers) layer.Dispose();
                ImageLayers.Clear();
                _Disposed = true;
            }
        }
    }
}
