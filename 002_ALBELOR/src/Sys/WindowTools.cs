/*
 * Finds, moves, restyles and hides Win32 top-level windows through the WinApi wrapper. Every
 * search starts from GetTopLevelWindows, which takes a snapshot of the handles EnumWindows
 * reports. Other methods filter that list by class name, title or owning process id, then read or
 * change each window's style, placement or visibility. No state is shared between calls apart from
 * the buffer size used for text and class-name queries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;

namespace ALBELOR.Sys
{
    public class WindowTools
    {
        /// <summary>
        /// Passed as the buffer size to the text and class-name queries, so longer strings come
        /// back cut short.
        /// </summary>
        private const int MaxWindowStringLength = 200;

        /// <summary>
        /// Filters the snapshot lazily, in EnumWindows order. A null className accepts any class
        /// and a null titleCondition accepts any title, so a caller taking FirstOrDefault gets the
        /// first match in enumeration order.
        /// </summary>
        static IEnumerable<IntPtr> FindTopLevelWindowWithClassAndTitle(
            string className, Predicate<string> titleCondition = null)
        {
            foreach (IntPtr hwnd in GetTopLevelWindows())    {
                string clazz = GetWindowClassName(hwnd);
                string title = GetWindowText(hwnd);
                if (className != null && clazz != className)
                    continue;
                Trace.WriteLine($"found window {hwnd} with class {className} and title {title}");
                if (titleCondition!=null && !titleCondition(title))
                    continue;
                yield return hwnd;
            }
        }

        /// <summary>
        /// Clears the frame, caption and system-menu bits listed here and sets WS_OVERLAPPED in one
        /// read-modify-write through ChangeWindowStyle. Its success flag is ignored, so a style
        /// that does not stick is only traced.
        /// </summary>
        public static void RemoveWindowFrameAndTitle(IntPtr hWnd)
        {
          ChangeWindowStyle(hWnd, WinApi.GWL_STYLE, 
            WinApi.WindowStyles.WS_MINIMIZE | WinApi.WindowStyles.WS_BORDER |
            WinApi.WindowStyles.WS_DLGFRAME | WinApi.WindowStyles.WS_SYSMENU |
                WinApi.WindowStyles.WS_THICKFRAME | WinApi.WindowStyles.WS_TABSTOP |
                    WinApi.WindowStyles.WS_EX_CLIENTEDGE,
                    WinApi.WindowStyles.WS_OVERLAPPED);
        }

        /// <summary>
        /// Returns false without changing anything when no window has this class and exactly this
        /// title. The frame is stripped before the move, so the rectangle applies to the frameless
        /// window. Rect is position plus size: Rectangle(100, 50, 800, 600) puts the window at
        /// (100, 50) with size 800x600.
        /// </summary>
        public static bool MoveWindow(string className, string title, Rectangle rect, bool noFrame)
        {
            // FirstOrDefault yields IntPtr.Zero when nothing matches, which the next check relies
            // on.
            var hwnd = FindTopLevelWindowWithClassAndTitle(className, t => t == title).FirstOrDefault();
            if (hwnd == IntPtr.Zero)    {
                Trace.WriteLine($"no window found with class {className} and title {title}");
                return false;
            }
            if (noFrame)    {
                RemoveWindowFrameAndTitle(hwnd);
            }
          Rectangle rectold = WinApi.GetWindowRect(hwnd);
          Trace.WriteLine($"hwnd:{hwnd} rect:{rectold}");

            WinApi.MoveWindow(hwnd, rect.Left, rect.Top, rect.Width, rect.Height, true);
            Rectangle newrect = WinApi.GetWindowRect(hwnd);
            WinApi.ShowWindow(hwnd, WinApi.CmdShow.Show);
            return true;
        }

        /// <summary>
        /// EnumWindows invokes the callback synchronously once per top-level window, and returning
        /// true keeps the enumeration going. The list is a snapshot, so a window may be gone by the
        /// time its handle is used.
        /// </summary>
        public static List<IntPtr> GetTopLevelWindows()
        {
            List<IntPtr> handles = new List<IntPtr>();
            WinApi.EnumWindowsCallBackDelegate callback = delegate(IntPtr hwnd, int lparam)
                                                          {
                                                              handles.Add(hwnd);
                                                              return true;
                                                          };
            WinApi.EnumWindows(callback, 0);
            return handles;
        }

        public static IntPtr[] GetTopLevelWindowsForProcess(Process process)
        {
            // One process-id lookup is made per top-level window, keeping those owned by
            // process.Id.
            var windows = from win in WindowTools.GetTopLevelWindows() where ProcessHasWindow(process, win) select win;
            return windows.ToArray();
        }

        public static string GetWindowText(IntPtr hwnd)
        {
            StringBuilder textbuffer = new StringBuilder(MaxWindowStringLength);
            WinApi.GetWindowText(hwnd, textbuffer, MaxWindowStringLength);
            return textbuffer.ToString();
        }

        public static string GetWindowClassName(IntPtr hwnd)
        {
            StringBuilder textbuffer = new StringBuilder(MaxWindowStringLength);
            WinApi.GetClassName(hwnd, textbuffer, MaxWindowStringLength);
            return textbuffer.ToString();
        }
        public static bool ProcessHasWindow(Process process, IntPtr hwnd)
        {
            int winpid = GetWindowProcessId(hwnd);
            return (winpid == process.Id);
        }

        public static int GetWindowProcessId(IntPtr hwnd)
        {
            int pid;
            WinApi.GetWindowThreadProcessId(hwnd, out pid);
            return pid;
        }

        /// <summary>
        /// Computes (old &amp; ~clearbits) | setbits, so a bit present in both masks ends up set.
        /// For example, old 0x00CF0000 with clear 0x00C00000 and set 0 gives 0x000F0000. The value
        /// is read back, and true is returned only if it equals the requested style; a mismatch is
        /// traced with all three values in hex.
        /// </summary>
        public static bool ChangeWindowStyle(IntPtr handle, int index, WinApi.WindowStyles clearbits,
 WinApi.WindowStyles setbits)
        {
            WinApi.WindowStyles oldstyle = (WinApi.WindowStyles)WinApi.GetWindowLong(handle, index);
            var style = unchecked(oldstyle & ~clearbits | setbits);
            WinApi.SetWindowLong(handle, index, (uint)style);
            WinApi.WindowStyles styleset = (WinApi.WindowStyles)WinApi.GetWindowLong(handle, index);
            if (styleset != style)
            {
                Trace.WriteLine(string.Format("change window style problem on handle:{4} index:{3} oldstyle:{0:X8} newstyle:{2:X8} effective:{1:X8} ", (uint)oldstyle, (uint)style, (uint)styleset, index, handle.GetInfo()));
            }
            return (styleset == style);
        }

        /// <summary>
        /// Hides every top-level window of the process that owns handle, including handle itself.
        /// </summary>
        public static void HideTopLevelWindowsOfProcess(IntPtr handle)
        {
            int pid = GetWindowProcessId(handle);
            GetTopLevelWindows().ForEach(dlg => HideTopLevelWindow(dlg, pid));
        }

        private static void HideTopLevelWindow(IntPtr hwnd, int wantedpid)
        {
            int pid = GetWindowProcessId(hwnd);
            if (pid != wantedpid)
                return;            
            // Windows carrying WS_CHILD are left alone even though EnumWindows reported them.
            if ((WinApi.GetWindowLong(hwnd, WinApi.GWL_STYLE) & (int)WinApi.WindowStyles.WS_CHILD) != 0)
                return;            
            Trace.WriteLine("hide top level window " + hwnd.GetInfo() + " for process " + wantedpid);
            WinApi.HideWindow(hwnd);
        }

        /// <summary>
        /// Acts only on a maximized or minimized window: it logs, waits 200 ms, then issues
        /// cmdShow. A normal window returns at once with no wait.
        /// </summary>
        static void CheckMaximizedOrMinimized(IntPtr handle, WinApi.CmdShow cmdShow)
        {
            if (WinApi.IsZoomed(handle))  {
                Trace.WriteLine("window " + handle.GetInfo() + " is maximized, trying " + cmdShow);
            }
            else if (WinApi.IsIconic(handle))    {
                Trace.WriteLine("window " + handle.GetInfo() + " is minimized, trying " + cmdShow);
            }
            else 
                return;
            System.Threading.Thread.Sleep(200);
            WinApi.ShowWindow(handle, cmdShow);       
         }

        /// <summary>
        /// Each show command is tried only if the window is still maximized or minimized after the
        /// previous one, so the sequence costs at most five 200 ms waits. The finally block hides
        /// the window even if a call throws. A zero handle is ignored.
        /// </summary>
        public static void SetWindowStyle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return;
            var info = handle.GetInfo();
            try
            {
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.ShowNoActivate);
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.ShowNA);
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.Show);
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.ShowNormal);
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.Restore);
            }
            finally
            {
                WinApi.HideWindow(handle);
            } 
        }
    }
}
