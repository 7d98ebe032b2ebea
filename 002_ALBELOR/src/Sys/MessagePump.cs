using System.Runtime.InteropServices;
using System.Threading;

namespace ALBELOR.Sys
{
    /// <summary>
    /// A Windows message loop on a background STA thread, for windows, timers and hooks the
    /// process needs while its main thread waits. Start and Stop pair up; Windows only.
    /// </summary>
    public static class MessagePump
    {
        /// <summary>
        /// Field order and sizes must match the native MSG, as GetMessage writes into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll")]
        static extern int GetMessage(out MSG msg, IntPtr hWnd, uint filterMin, uint filterMax);

        [DllImport("user32.dll")]
        static extern bool TranslateMessage(ref MSG msg);

        [DllImport("user32.dll")]
        static extern IntPtr DispatchMessage(ref MSG msg);

        [DllImport("user32.dll")]
        static extern bool PeekMessage(out MSG msg, IntPtr hWnd, uint filterMin, uint filterMax, uint remove);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool PostThreadMessage(uint threadId, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        const uint WM_QUIT = 0x0012;
        const uint PM_NOREMOVE = 0;

        static readonly object LockObject = new object();
        static Thread _Thread;
        static uint _ThreadId;

        /// <summary>
        /// Does nothing while a pump is already running.
        /// </summary>
        public static void Start()
        {
            lock (LockObject)
            {
                if (_Thread != null)
                    return;
                // Start waits on this until the thread id is set, so a Stop right after Start
                // posts to the right thread.
                using (var started = new ManualResetEvent(false))
                {
                    _Thread = new Thread(() =>
                    {
                        // Peeking creates the thread's message queue, so WM_QUIT can be posted to
                        // it once Start returns.
                        PeekMessage(out var m, IntPtr.Zero, 0, 0, PM_NOREMOVE);
                        _ThreadId = GetCurrentThreadId();
                        started.Set();
                        // GetMessage gives 0 on WM_QUIT and -1 on error; both end the loop.
                        while (GetMessage(out var msg, IntPtr.Zero, 0, 0) > 0)
                        {
                            TranslateMessage(ref msg);
                            DispatchMessage(ref msg);
                        }
                    })
                    { IsBackground = true, Name = "ALBELOR.MessagePump" };
                    // The apartment can only be set before the thread starts.
                    _Thread.SetApartmentState(ApartmentState.STA);
                    _Thread.Start();
                    started.WaitOne();
                }
            }
        }

        public static void Stop()
        {
            lock (LockObject)
            {
                if (_Thread == null)
                    return;
                PostThreadMessage(_ThreadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
                // Waits at most 5000 ms; the field is cleared either way, so a later Start makes a
                // new thread.
                _Thread.Join(5000);
                _Thread = null;
            }
        }
    }
}
