/*
 * Copies the pixels of a window, or of the whole desktop, into a .NET Image through GDI.
 * CaptureWindow takes the window's device context and blits the chosen area into a compatible
 * bitmap selected into a memory DC. It then releases the GDI objects and wraps the bitmap with
 * Bitmap.FromHbitmap. The GDI32 class holds the gdi32 imports it uses, and WinApi supplies the
 * window queries.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System;

namespace ALBELOR.Sys
{
    public class ScreenCapture
    {
        [DllImport("user32.dll")]
        private static extern bool ClientToScreen(IntPtr hWnd, ref Point lpPoint);

        /// <summary>
        /// Passes Rectangle.Empty, so the whole desktop window rectangle is copied.
        /// </summary>
        public static Image CaptureScreen()
        {
            return CaptureWindow(WinApi.GetDesktopWindow(), Rectangle.Empty);
        }

        /// <summary>
        /// partrect is given in client coordinates; an empty rectangle copies the whole window
        /// including its frame, starting at the window DC origin.
        /// </summary>
        public static Image CaptureWindow(IntPtr handle, Rectangle partrect )
        {
            // get te hDC of the target window
            IntPtr hdcSrc = WinApi.GetWindowDC(handle);
            // get the size
            WinApi.RECT windowRect = new WinApi.RECT();
            WinApi.GetWindowRect(handle, ref windowRect);
            int width = windowRect.right - windowRect.left;
            int height = windowRect.bottom - windowRect.top;
            int x = 0, y = 0;
            // Converts the client-relative part into window-DC coordinates: with the window's left
            // edge at 100, the client origin on screen at 108, clientRect.left 0 and partrect.Left
            // 20, x becomes 108 - 100 + 0 + 20 = 28.
            if (!partrect.IsEmpty)
            {
                WinApi.RECT clientRect = new WinApi.RECT();
                WinApi.GetClientRect(handle, ref clientRect);
                Point clientOrigin = new Point(0, 0);
                ClientToScreen(handle, ref clientOrigin);
                width = partrect.Width;
                height = partrect.Height;
                x = clientOrigin.X - windowRect.left + clientRect.left + partrect.Left;
                y = clientOrigin.Y - windowRect.top + clientRect.top + partrect.Top;
            }

            // create a device context we can copy to
            IntPtr hdcDest = GDI32.CreateCompatibleDC(hdcSrc);
            // create a bitmap we can copy it to
            IntPtr hBitmap = GDI32.CreateCompatibleBitmap(hdcSrc, width, height);
            // select the bitmap object
            IntPtr hOld = GDI32.SelectObject(hdcDest, hBitmap);
            // bitblt over
            GDI32.BitBlt(hdcDest, 0, 0, width, height, hdcSrc, x, y, GDI32.SRCCOPY);
            // restore selection
            GDI32.SelectObject(hdcDest, hOld);
            // clean up
            GDI32.DeleteDC(hdcDest);
            // The source DC came from GetWindowDC, so it is released against the same window
            // handle.
            WinApi.ReleaseDC(handle, hdcSrc);
            // get a .NET image object for it
            Image img = Bitmap.FromHbitmap(hBitmap);
            // free up the Bitmap object
            GDI32.DeleteObject(hBitmap);

            return img;
        }

        /// <summary>
        /// Thin P/Invoke declarations; the caller owns every DC and bitmap they create and must
        /// delete each one after use.
        /// </summary>
        public class GDI32
        {

            public const int SRCCOPY = 0x00CC0020; /* dest = source*/
            [DllImport("gdi32.dll")]
            public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest,
              int nWidth, int nHeight, IntPtr hObjectSource,
              int nXSrc, int nYSrc, Int32 dwRop);
            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth,
              int nHeight);

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

            [DllImport("gdi32.dll")]
            public static extern bool DeleteDC(IntPtr hDC);
            [DllImport("gdi32.dll")]
            public static extern bool DeleteObject(IntPtr hObject);

            [DllImport("gdi32.dll")]
            public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        }
    }
}
