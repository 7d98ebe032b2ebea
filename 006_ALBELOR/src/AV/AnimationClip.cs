/*
 * Produces video frames for a clip with no audio, caching one converted image between calls.
 * RenderSingleFrame turns a clock value into a clamped frame position, asks the overridable
 * RenderFrame for a new RGB image, converts it into the cached _CurrentImage in RGBA or RGB24
 * format, and returns a separate AVImage stamped with position and time base. Deactivate disposes
 * the converter and the cache, so the next render starts fresh.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using ALBELOR.Sys;
using ALBELOR.AV.Interop.Util;

namespace ALBELOR.AV
{
    /// <summary>
    /// SimpleClips are a single animation, which can change over time.
    /// </summary>
    public class AnimationClip : SimpleClip
    {
        //-------------------- paint event ----------------------------
        private AVImage _CurrentImage;
        private Bitmap _DefaultBitmap;
        public override bool HasAudio { get { return false; } }
        public override bool HasVideo { get { return true; } }

        public System.Drawing.Size VideoSize
        {
            get { return Target.Size; }
        }

        public bool UseAlpha = true; // use ARGB images

        private AVImageConverter _Converter = null;

        public AnimationClip(double start, double length) : base(start, length) { }
        public AnimationClip(double start, double length, Bitmap defaultBitmap )
            : this(start, length)
        {
            DefaultBitmap = defaultBitmap;
        }

        /// <summary>
        /// Releasing the cached image here is what lets the default RenderFrame draw the bitmap
        /// again after the clip is activated anew.
        /// </summary>
        internal override void Deactivate()
        {
            base.Deactivate();
            if(_Converter != null)
            {
                _Converter.Dispose();
                _Converter = null;
            }

			if (_CurrentImage != null)
			{
				_CurrentImage.Dispose();
				_CurrentImage = null;
			}
		}
		
		internal override AVImage RenderSingleFrame(double clock)
        {
            int pos = (int)TimeBase.ScaleFromDouble(clock);
            int total = (int)LengthInUnits;
            
            // Positions are clamped to 0..LengthInUnits: with a length of 250 units, a clock that
            // scales to 300 renders position 250, and a negative one renders 0.
            if(pos<0) pos = 0;
            if(pos>total) pos = total;

            using (AVImage rgb = RenderFrame(pos, total))
            {
                // nulls is true when RenderFrame returned an image; a new image replaces the
                // cache, while a null result keeps the previous frame.
                bool nulls = rgb != null;
                if (nulls && _CurrentImage != null)
                {
                    _CurrentImage.Dispose();
                    _CurrentImage = null;
                }
                // With no new frame and no cache, an image of VideoSize is made and cleared, so a
                // clip with nothing to draw returns a blank frame.
                if(_CurrentImage == null)
                {
                    AVPixelFormat format = UseAlpha ? AVPixelFormat.RGBA : AVPixelFormat.RGB24;
                     _CurrentImage = new AVImage(
                        nulls ? rgb.Size : VideoSize,
                        format, Target.PixelAspectRatio,
                        nulls ? rgb.Location : System.Drawing.Point.Empty);
                    if(!nulls)	_CurrentImage.Clear();
                }
                if(nulls)
                {
                    if(_Converter == null)_Converter = new AVImageConverter();
                    _Converter.Convert(rgb, _CurrentImage); // convert picture
                }
                // return a copy of the current image
                AVImage rVal = new AVImage(_CurrentImage);
                rVal.Info = "{" + this.ToString() + "}#" + pos;
                rVal.PositionInUnits = pos;
                rVal.TimeBase = TimeBase;
                return rVal;
            }
        }

        public Bitmap DefaultBitmap
        {
            // Falls back to the target's default thumbnail when no bitmap was set.
            get { return (_DefaultBitmap == null) ? Target.DefaultThumbnail : _DefaultBitmap; }
            set { _DefaultBitmap = value; }
        }
        /// <summary>
        /// The base version draws DefaultBitmap only once: it returns null whenever an image is
        /// already cached, so later frames reuse the cached picture until Deactivate clears it.
        /// Overrides can return a new image for each position.
        /// </summary>
        public virtual AVImage RenderFrame(int pos, int total)
        {
            if(_CurrentImage != null) return null;
         
            System.Drawing.Size vSize = VideoSize;

            // create a RGB image with alpha
            AVImage rVal = CreateRGBImage(vSize, true);
            // get a bitmap instance
            Bitmap bm =  rVal.TemporaryBitmap;

			using (GraphicsLock.Lock())
			{
				using (Graphics g = Graphics.FromImage(bm))
				{
					Rectangle target = new Rectangle(0, 0, vSize.Width, vSize.Height);
					// The fitted rectangle is the destination DrawImage scales the bitmap into
					// within the frame.
					Rectangle source = DefaultBitmap.Size.FitToRectangle(target);
					g.DrawImage(DefaultBitmap, source);
				}
			}
			return rVal;
		}
	}
}
