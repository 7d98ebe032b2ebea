/*
 * Holds one decoded AVImage for a display layer and works out where it should be painted.
 * AdjustPaintRect turns the image size, sample aspect ratio and optional canvas placement into
 * PaintRect. Two version counters tell the painter whether the layer changed since it was last
 * drawn. _LockObject keeps the image from being swapped or disposed while the rectangle is
 * computed. The layer owns its image, so replacing it or disposing the layer disposes the previous
 * one.
 */
using System;
using System.Drawing;
using ALBELOR.AV;
using ALBELOR.AV.Player;
using ALBELOR.AV.Interop.Util;
using ALBELOR.Drawing;
using System.Windows.Forms;

namespace ALBELOR.UI.Client
{
    public class BaseImageLayer : IImageLayer, IDisposable
    {
        public RectangleF PaintRect;
        protected RectangleF LastPaintRect;
        protected AVRational SampleAspectRatio;
        protected object _LockObject = new object();
        protected bool _Disposed = false;
        private int _VersionToPaint;
        private int _VersionPainted;
        protected AVImage _Image;

        internal void AdjustPaintRect(RectangleF outputRect)
        {
            lock (this._LockObject)
            {
                // PaintRect is reset first so that a layer with no image ends with an empty
                // rectangle.
                this.PaintRect = RectangleF.Empty;
                if (this._Image == null)
                    return;
                this.SampleAspectRatio = this._Image.SampleAspectRatio;
                SizeF origSize = (SizeF)this._Image.Size;
                // Applies the sample aspect ratio, e.g. 720x576 with ratio 16/15 gives 768x576.
                SizeF sourceSize = new SizeF(origSize.Width * this.SampleAspectRatio.Nominator / this.SampleAspectRatio.Denominator, origSize.Height);
                Size canvasSize = this._Image.CanvasSize;
                // With a canvas size, the image is placed at its Location offset from the output
                // origin, and its size is scaled by output/canvas and truncated. For example,
                // source width 768, output width 768 and canvas width 1536 give 384. Without a
                // canvas, the aspect-corrected size is fitted into the whole output rectangle.
                if (canvasSize.Width != 0 && canvasSize.Height != 0)
                {
                    Point filmPos = this._Image.Location;
                    this.PaintRect.X = (float)outputRect.Left + (float)filmPos.X;
                    this.PaintRect.Y = (float)outputRect.Top + (float)filmPos.Y;
                    this.PaintRect.Width = (float)(int)((long)sourceSize.Width * outputRect.Width / canvasSize.Width);
                    this.PaintRect.Height = (float)(int)((long)sourceSize.Height * outputRect.Height / canvasSize.Height);
                }
                else
                    this.PaintRect = System.Drawing.Extensions.FitToRectangle(sourceSize, new RectangleF(outputRect.Left, outputRect.Top, (float)outputRect.Width, (float)outputRect.Height));
            }
        }

        /// <summary>
        /// mark the current version for painting
        /// </summary>
        public void MarkForPaint()
        {
            // The version advances only when the layer is up to date. Several marks before one
            // paint therefore leave a single pending version, and NeedsPaint stays true until
            // MarkAsPainted catches up.
            if (this._VersionPainted == this._VersionToPaint)
                this._VersionToPaint = this._VersionPainted + 1;
        }
        /// <summary>
        /// mark the current version as being painted
        /// </summary>
        public void MarkAsPainted()
        {
            this._VersionPainted = this._VersionToPaint;
        }

        public bool NeedsPaint
        {
            get
            {
                return this._VersionPainted != this._VersionToPaint;
            }
        }

        public AVImage Image
        {
            set
            {
                lock (this._LockObject)
                {
                    // A new image disposes the old one and counts as a change to paint.
                    this.ReleaseImage();
                    this._Image = value;
                    this.MarkForPaint();
                    
                }
            }
        }

        private void ReleaseImage()
        {
            if (this._Image != null)
            {
                this._Image.Dispose();
                this._Image = null;
            }
        }

        public virtual void Dispose()
        {
            lock (this._LockObject)
            {
                // The _Disposed flag makes repeated Dispose calls harmless.
                if (this._Disposed)
                    return;
                this.ReleaseImage();
                this._Disposed = true;
            }
        }
    }
}
