using System.Runtime.InteropServices;
using System.Threading;

namespace ALBELOR.Sys
{
    /// <summary>
    /// The operating system the process runs on, the same on .NET and Mono.
    /// </summary>
    public static class CoreEnvironment
    {
        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public static bool IsLinux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        public static bool IsMac => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        /// <summary>
        /// Unlike Environment.OSVersion on Mono, a Mac gives MacOSX rather than Unix.
        /// </summary>
        public static PlatformID Platform => IsWindows ? PlatformID.Win32NT : IsMac ? PlatformID.MacOSX : PlatformID.Unix;

        /// <summary>
        /// Runtime folder name such as win-x64, linux-x64 or osx-arm64.
        /// </summary>
        public static string PlatformName =>
            (IsWindows ? "win" : IsMac ? "osx" : "linux") + "-" + RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();

        /// <summary>
        /// Blocks until ctrl-c (SIGINT) or the process exit; on SIGTERM the process ends without
        /// returning here.
        /// </summary>
        public static void WaitForUnixTerminationSignal()
        {
            using var signal = new ManualResetEvent(false);
            ConsoleCancelEventHandler cancel = (s, e) => { e.Cancel = true; signal.Set(); };
            EventHandler exit = (s, e) => signal.Set();
            System.Console.CancelKeyPress += cancel;
            AppDomain.CurrentDomain.ProcessExit += exit;
            try
            {
                signal.WaitOne();
            }
            finally
            {
                System.Console.CancelKeyPress -= cancel;
                AppDomain.CurrentDomain.ProcessExit -= exit;
            }
        }
    }
}
