using System.Drawing;

namespace System.Drawing
{
    public static class Extensions
    {
        public static Rectangle FitToRectangle(this Size iSize, Rectangle destRect, Size sourceRatio)
        {
            // sourceRatio weights each axis before fitting, e.g. size 2x1 with ratio 1x2 is fitted
            // as a 2x2 square.
            return new Size(iSize.Width * sourceRatio.Width, iSize.Height * sourceRatio.Height).FitToRectangle(destRect);
        }

        public static Rectangle Scale(this Rectangle rect, float sx, float sy)
        {
            // Position is truncated but size rounded, e.g. X 3*1.5=4.5 gives 4 while width
            // 3*1.5=4.5 gives 5.
            return new Rectangle((int)(rect.X * sx), (int)(rect.Y * sy), (int)(rect.Width * sx + 0.5), (int)(rect.Height * sy + 0.5));
        }

        public static RectangleF Scale(this RectangleF rect, float sx, float sy)
        {
            return new RectangleF((float)(rect.X * sx), (float)(rect.Y * sy), (float)(rect.Width * sx), (float)(rect.Height * sy));
        }

        /// <summary>
        /// Largest rectangle of the source's aspect inside destRect, centered. E.g. 4x3 into
        /// 100x100 at 0,0 gives 100x75 at (0,12).
        /// </summary>
        public static Rectangle FitToRectangle(this Size sourceSize, Rectangle destRect)
        {
            int iSourceWidth = sourceSize.Width;
            int iSourceHeight = sourceSize.Height;
            // A zero dimension counts as 1 so the divisions below never divide by zero.
            if (iSourceWidth == 0)
                iSourceWidth = 1;
            if (iSourceHeight == 0)
                iSourceHeight = 1;
            int destWidth = destRect.Width;
            int destHeight = destRect.Height;
            // Choose an image size (destwidth, destHeight), based on the aspect
            // ratio of the source rect (iSourceWidth, iSourceHeight).
            long ratioSourceByDest = iSourceWidth * (long)destHeight;
            long ratioDestBySource = iSourceHeight * (long)destWidth;
            // Cross products compare the two aspects without division; long keeps them from
            // overflowing int.
            if (ratioSourceByDest < ratioDestBySource)
            {
                // Source image is taller than the area; use the full height
                // of the area
                destWidth = (int)(ratioSourceByDest / iSourceHeight);
                // Recomputed from the truncated width so both sides follow the same rounding.
                destHeight = (int)(destWidth * (long)iSourceHeight / iSourceWidth);
            }
            else
            {
                // Source image is wider than the area; use the full width
                // of the area
                destHeight = (int)(ratioDestBySource / iSourceWidth);
                destWidth = (int)(destHeight * (long)iSourceWidth / iSourceHeight);
            }
            // Assumes that the image should be centered in the area.
            return new Rectangle(destRect.Left + (destRect.Width - destWidth) / 2,
                destRect.Top + (destRect.Height - destHeight) / 2, destWidth, destHeight);
        }

        /// <summary>
        /// Empty returns the ratio itself; one zero side is derived from the other, e.g. 0x90 with
        /// ratio 16x9 gives 160x90. Two nonzero sides are returned unchanged. A zero ratio divisor
        /// throws DivideByZeroException.
        /// </summary>
        public static Size FitToRatio(this Size isize, Size ratio)
        {
            Size r = isize;
            if (r == Size.Empty)
                r = ratio;
            else if (r.Width == 0)
                r.Width = r.Height * ratio.Width / ratio.Height;
            else if (r.Height == 0)
                r.Height = r.Width * ratio.Height / ratio.Width;
            return r;
        }

        public static RectangleF FitToRectangle(this SizeF iSize, RectangleF destRect, SizeF sourceRatio)
        {
            return new SizeF(iSize.Width * sourceRatio.Width, iSize.Height * sourceRatio.Height).FitToRectangle(destRect);
        }

        /// <summary>
        /// Same fit as the int version, without rounding.
        /// </summary>
        public static RectangleF FitToRectangle(this SizeF sourceSizeF, RectangleF destRect)
        {
            float iSourceWidth = sourceSizeF.Width;
            float iSourceHeight = sourceSizeF.Height;
            if (iSourceWidth == 0) iSourceWidth = 1;
            if (iSourceHeight == 0) iSourceHeight = 1;
            float destWidth = destRect.Width;
            float destHeight = destRect.Height;
            // Choose an image size (destwidth, destHeight), based on the aspect
            // ratio of the source rect (iSourceWidth, iSourceHeight).
            float ratioSourceByDest = (float)iSourceWidth * destHeight;
            float ratioDestBySource = (float)iSourceHeight * destWidth;
            if (ratioSourceByDest < ratioDestBySource)
            {
                // Source image is taller than the area; use the full height
                // of the area
                destWidth = (float)(ratioSourceByDest / (float)iSourceHeight);
                destHeight = (float)((float)destWidth * (float)iSourceHeight / (float)iSourceWidth);
            }
            else
            {
                // Source image is wider than the area; use the full width
                // of the area
                destHeight = (float)(ratioDestBySource / (float)iSourceWidth);
                destWidth = (float)((float)destHeight * (float)iSourceWidth / (float)iSourceHeight);
            }
            // Assumes that the image should be centered in the area.
            return new RectangleF((float)(destRect.Left + (destRect.Width - destWidth) / 2),
                (float)(destRect.Top + (destRect.Height - destHeight) / 2), (float)destWidth, (float)destHeight);
        }

        /// <summary>
        /// Unlike the int version, a zero ratio divisor yields infinity or NaN rather than
        /// throwing.
        /// </summary>
        public static SizeF FitToRatio(this SizeF isize, SizeF ratio)
        {
            SizeF r = isize;
            if (r == SizeF.Empty)
                r = ratio;
            else if (r.Width == 0)
                r.Width = r.Height * ratio.Width / ratio.Height;
            else if (r.Height == 0f)
                r.Height = r.Width * ratio.Height / ratio.Width;
            return r;
        }
    }
}
