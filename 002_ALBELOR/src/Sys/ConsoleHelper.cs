using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Tells when the console window goes away: on Windows when it is closed, or the user logs off
    /// or the system shuts down (console control handler); elsewhere when the process exits.
    /// </summary>
    public static class ConsoleHelper
    {
        delegate bool ConsoleCtrlHandler(int ctrlType);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetConsoleCtrlHandler(ConsoleCtrlHandler handler, bool add);

        const int CTRL_CLOSE_EVENT = 2;
        const int CTRL_LOGOFF_EVENT = 5;
        const int CTRL_SHUTDOWN_EVENT = 6;

        static readonly object LockObject = new object();
        static ConsoleCtrlHandler _Handler; // kept referenced while registered
        static Action _ConsoleExit;

        public static event Action ConsoleExit
        {
            add
            {
                lock (LockObject)
                {
                    Register();
                    _ConsoleExit += value;
                }
            }
            remove
            {
                lock (LockObject)
                {
                    _ConsoleExit -= value;
                }
            }
        }

        static void Register()
        {
            if (_Handler != null)
                return;
            _Handler = OnConsoleCtrl;
            if (CoreEnvironment.IsWindows)
                SetConsoleCtrlHandler(_Handler, true);
            else
                AppDomain.CurrentDomain.ProcessExit += (s, e) => RaiseConsoleExit();
        }

        static bool OnConsoleCtrl(int ctrlType)
        {
            switch (ctrlType)
            {
                case CTRL_CLOSE_EVENT:
                case CTRL_LOGOFF_EVENT:
                case CTRL_SHUTDOWN_EVENT:
                    RaiseConsoleExit();
                    break;
            }
            // Not handled: the default handler ends the process afterwards.
            return false;
        }

        static void RaiseConsoleExit()
        {
            Action handlers;
            lock (LockObject)
                handlers = _ConsoleExit;
            try
            {
                handlers?.Invoke();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error on console exit: " + ex);
            }
        }
    }
}
