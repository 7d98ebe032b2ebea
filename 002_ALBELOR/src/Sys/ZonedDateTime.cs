/*
 * Parses ISO 8601 timestamps carrying a UTC offset into two values. Global is the offset-aware
 * parse, and Local is the date and time part with the zone dropped, read as local time. Instances
 * come only from the private constructors.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ALBELOR.Sys
{
  public class ZonedDateTime
  {
    /// <summary>
    /// Its length, 27, sets how many characters ParseLocalPart keeps.
    /// "2008-10-31T15:07:38.6875000-10:00" keeps "2008-10-31T15:07:38.6875000", and a shorter input
    /// makes Substring throw.
    /// </summary>
    private const string TimeWithoutZoneSample = "2013-12-24T10:05:11.5627716";

    public DateTime Global;
    public DateTime Local;
        
    public static DateTime ParseLocalPart(string text)
    {
      return DateTime.Parse(text.Substring(0, TimeWithoutZoneSample.Length),
        CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
    }

    /// <summary>
    /// When the text has an offset, DateTime.Parse converts it to the machine's local time.
    /// </summary>
    public static DateTime Parse(string text)
    {
        return DateTime.Parse(text, CultureInfo.InvariantCulture);
    }

    static void TestDateTime()
    {
      // First throws when no system time zone's display name contains this text.
      TimeZoneInfo tzi_hawaii = TimeZoneInfo.GetSystemTimeZones().First(tz => tz.DisplayName.Contains("Hawaii"));
      TimeZoneInfo tzi_berlin = TimeZoneInfo.GetSystemTimeZones().First(tz => tz.DisplayName.Contains("Berlin"));
      DateTimeOffset dto = new DateTimeOffset(2010, 10, 10, 22, 0, 0, TimeSpan.FromHours(-10));
      DebugDate(dto.DateTime);
      DebugDate(dto.LocalDateTime);
      DebugDate(dto.UtcDateTime);
       DebugDate(TimeZoneInfo.ConvertTime(new DateTime(2010, 10, 10, 22, 0, 0), tzi_hawaii, tzi_berlin));

      string xml = "2008-10-31T15:07:38.6875000-10:00";
      DateTime withtz = DateTime.Parse(xml, CultureInfo.InvariantCulture);
      DebugDate(withtz);
      DateTime.Parse(xml, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
      DebugDate(withtz);
    }

    private static void DebugDate(DateTime dateTime)
    {
      System.Diagnostics.Trace.WriteLine(dateTime.ToString("o") + " " + dateTime.Kind);
    }

    private ZonedDateTime(string text)
    {
      Global = DateTime.Parse(text, CultureInfo.InvariantCulture);
      Local = ParseLocalPart(text);
    }

    /// <summary>
    /// The "o" format writes seven fractional digits, so the string has the full 27-character date
    /// and time part that ParseLocalPart expects.
    /// </summary>
    private ZonedDateTime(DateTime global)
      :this(global.ToString("o"))
    {
    }
  }
}
