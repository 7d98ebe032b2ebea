using System.Runtime.InteropServices;

namespace ALBELOR.Sys.Machine;

/// <summary>
/// Structure describing CPU time.
/// </summary>
public struct TimeSample {
    /// <summary>
    /// Values are in clock ticks, not seconds; divide by the system tick rate.
    /// </summary>
    public long tms_utime;
    public long tms_stime;
    public long tms_cutime;
    public long tms_cstime;
}

/// <summary>
/// Structure describing CPU time, for legacy (32-bit) systems.
/// </summary>
public struct TimeSample_32bit {
    public int tms_utime;
    public int tms_stime;
    public int tms_cutime;
    public int tms_cstime;
}

/// <summary>
/// Syscall interface.
/// </summary>
public static class Syscall {
    internal const string LIBC_6 = "libc";

    /// <summary>
    /// Both overloads bind the same native entry point; the caller picks the struct width matching
    /// the platform's clock_t size.
    /// </summary>
    [DllImport(LIBC_6, EntryPoint="times", SetLastError=true)]
    public static extern long times (ref TimeSample info);

    [DllImport(LIBC_6, EntryPoint="times", SetLastError=true)]
    public static extern long times (ref TimeSample_32bit info);
}
