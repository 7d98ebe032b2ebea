/*
 * Reports progress of a transfer as megabytes, elapsed time and megabits per second, timed from
 * when the meter is constructed.
 */
using JetBrains.Annotations;
using System;
using System.Diagnostics;

namespace ALBELOR.Sys
{
  [PublicAPI]
  public class SpeedMeter
  {
    private long TotalSize;
    private DateTime Start;
    public SpeedMeter(long totalSize)
    {
      this.TotalSize = totalSize;
      this.Start = DateTime.UtcNow;
    }

    public override string ToString()
    {
      return this.GetInfo(this.TotalSize);
    }

    internal string GetInfo(long size)
    {
      try
      {
        // Integer division truncates, so 3.5 MiB counts as 3 before any rate is computed.
        long megabytes = size / 1048576L;
        TimeSpan timeSpan = DateTime.UtcNow - this.Start;
        // Hours are not wrapped at 24: 26 h 5 min 3 s gives "26:05:03".
        string elapsed = ((int) timeSpan.TotalHours).ToString() + ":" + timeSpan.ToString("mm\\:ss");
        double totalSeconds = timeSpan.TotalSeconds;
        if (totalSeconds == 0.0)
          totalSeconds = 0.001;
        long megabits = megabytes * 8L;
        // Example: 100 MB after 10 s gives 800 / 10 = 80, shown as "100.0 MB in 0:00:10 80.0
        // mbit".
        double megabitsPerSecond = megabits / totalSeconds;
        return $"{megabytes.ToString("N1")} MB in {elapsed} {megabitsPerSecond.ToString("N1")} mbit";
      }
      catch (Exception ex)
      {
        string str = $"error getting time info: {ex}";
        Trace.WriteLine(str);
        return str;
      }
    }
  }
}
