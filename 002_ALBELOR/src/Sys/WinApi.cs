using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Win32 declarations from user32 and kernel32, plus a few small helpers built on them. All of
    /// them need Windows.
    /// </summary>
    public static class WinApi
    {
        /// <summary>
        /// Index for GetWindowLong and SetWindowLong to reach the style bits.
        /// </summary>
        public const int GWL_STYLE = -16;

        /// <summary>
        /// Window style bits. WS_EX_CLIENTEDGE is an extended style value (GWL_EXSTYLE).
        /// </summary>
        [Flags]
        public enum WindowStyles : uint
        {
            /// <summary>
            /// WS_OVERLAPPED is 0, so HasFlag(WS_OVERLAPPED) is true for every value.
            /// </summary>
            WS_OVERLAPPED = 0x00000000,
            WS_TABSTOP = 0x00010000,
            WS_THICKFRAME = 0x00040000,
            WS_SYSMENU = 0x00080000,
            WS_DLGFRAME = 0x00400000,
            WS_BORDER = 0x00800000,
            WS_MINIMIZE = 0x20000000,
            WS_CHILD = 0x40000000,
            WS_EX_CLIENTEDGE = 0x00000200,
        }

        /// <summary>
        /// Values are the native SW_ constants passed to ShowWindow.
        /// </summary>
        public enum CmdShow
        {
            /// <summary>
            /// Show and Restore activate the window; ShowNoActivate and ShowNA do not.
            /// </summary>
            Hide = 0,
            ShowNormal = 1,
            ShowNoActivate = 4,
            Show = 5,
            ShowNA = 8,
            Restore = 9,
        }

        /// <summary>
        /// Same layout as the native RECT; right and bottom lie just outside the rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// The wide (DEVMODEW) layout, 220 bytes, with the printer members of the unions. The
        /// driver's private data (dmDriverExtra bytes) follows it in memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            /// <summary>
            /// ByValTStr with 32 holds at most 31 characters plus the terminator; longer names are
            /// cut.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            /// <summary>
            /// Callers set this to Marshal.SizeOf(typeof(DEVMODE)) before passing the struct in, so
            /// Windows knows which layout it gets.
            /// </summary>
            public ushort dmSize;
            public ushort dmDriverExtra;
            public uint dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public ushort dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public uint dmNup;
            public uint dmDisplayFrequency;
            public uint dmICMMethod;
            public uint dmICMIntent;
            public uint dmMediaType;
            public uint dmDitherType;
            public uint dmReserved1;
            public uint dmReserved2;
            public uint dmPanningWidth;
            public uint dmPanningHeight;
        }

        /// <summary>
        /// A class, so it is passed by reference; the constructor sets dwLength as the API requires.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;

            public MEMORYSTATUSEX()
            {
                // 2 uints and 7 ulongs make 64 bytes.
                dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            }
        }

        /// <summary>
        /// Return true to go on with the next window, false to stop enumerating.
        /// </summary>
        public delegate bool EnumWindowsCallBackDelegate(IntPtr hwnd, int lParam);

        #region kernel32

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Returns IntPtr.Zero on failure; each successful lock is paired with GlobalUnlock.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// [In, Out] copies the filled fields back into the class instance.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

        #endregion

        #region user32

        /// <summary>
        /// Null for either argument matches any class or title.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, CmdShow nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsZoomed(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// Enumerates top-level windows only, calling back synchronously before it returns.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsCallBackDelegate lpEnumFunc, nint lParam);

        /// <summary>
        /// nMaxCount counts the terminating null, so the builder's capacity must be at least that.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Returns the previous value; 0 may mean failure, told apart by Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Every DC obtained here must be released with ReleaseDC and the same hWnd.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        #endregion

        #region helpers

        /// <summary>
        /// The result is not checked: on failure the RECT stays zeroed and an empty Rectangle at
        /// 0,0 comes back.
        /// </summary>
        public static Rectangle GetWindowRect(IntPtr hWnd)
        {
            RECT rect = new RECT();
            GetWindowRect(hWnd, ref rect);
            return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
        }

        public static void SetWindowVisible(IntPtr hWnd, bool visible)
        {
            // Show also activates the window.
            ShowWindow(hWnd, visible ? CmdShow.Show : CmdShow.Hide);
        }

        public static void HideWindow(IntPtr hWnd)
        {
            ShowWindow(hWnd, CmdShow.Hide);
        }

        #endregion
    }
}
