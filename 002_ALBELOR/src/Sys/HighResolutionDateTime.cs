/*
 * Supplies the current UTC time from the precise system clock call when the OS has it, and falls
 * back to DateTime.UtcNow otherwise.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
  public static class HighResolutionDateTime
  {

    public static bool IsAvailable { get; private set; }

    [DllImport("Kernel32.dll", CallingConvention = CallingConvention.Winapi)]
    private static extern void GetSystemTimePreciseAsFileTime(out long filetime);

    public static DateTime UtcNow
    {
      get
      {
        if (!IsAvailable)
          return DateTime.UtcNow;

        GetSystemTimePreciseAsFileTime(out long filetime);
        // The FILETIME value counts 100-nanosecond intervals since 1601 UTC.
        return DateTime.FromFileTimeUtc(filetime);
      }
    }

    /// <summary>
    /// Probes the native call once; a missing DLL or entry point disables it for the lifetime of
    /// the process.
    /// </summary>
    static HighResolutionDateTime()
    {
      try
      {
        GetSystemTimePreciseAsFileTime(out long filetime);
        IsAvailable = true;
      }
      catch (Exception x) when (x is EntryPointNotFoundException || x is DllNotFoundException)
      {
        Trace.WriteLine("no hires timer available, need windows 8 or higher");
        // Not running Windows 8 or higher, or not Windows at all.
        IsAvailable = false;
      }
    }
  }
}
