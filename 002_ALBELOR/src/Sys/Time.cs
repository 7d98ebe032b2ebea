/*
 * Converts between absolute timestamps and wall-clock date and time in a chosen time zone. Each
 * conversion takes an optional override zone and otherwise uses the static TimeZone property,
 * which starts as the machine's local zone. Local-to-offset conversions reject wall times that the
 * zone skips. The Zone enum names a few regions that FindTimeZone maps to system time zone IDs,
 * and FindTimeZoneByIdOrName resolves strings through the enum, then system IDs, then standard
 * names.
 */
using JetBrains.Annotations;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ALBELOR.Sys;

[PublicAPI]
public class Time
{
  /// <summary>
  /// Logical time zones, named by region or city
  /// </summary>
  public enum Zone
  {
    None, // uses the currently set time zone
    PacificHonolulu,
    AmericaPhoenix,
    AmericaChicago,
    AmericaNewYork,
    EuropeBerlin,
    AsiaDubai
  }

  /// <summary>
  /// None and any unmapped value yield false with a null name.
  /// </summary>
  private static bool TryGetZoneName(Zone zone, [NotNullWhen(true)] out string name)
  {
    name = zone switch
    {
      Zone.PacificHonolulu => "Hawaiian Standard Time",
      Zone.AmericaPhoenix => "US Mountain Standard Time",
      Zone.AmericaChicago => "Central Standard Time",
      Zone.AmericaNewYork => "Eastern Standard Time",
      Zone.EuropeBerlin => "W. Europe Standard Time",
      Zone.AsiaDubai => "Arabian Standard Time",
      _ => null
    };
    return name != null;
  }

  /// <summary>
  /// The instant is unchanged; only the offset and clock reading move to the target zone.
  /// </summary>
  public static DateTimeOffset ToTimeZone(DateTimeOffset dateTimeOffset, TimeZoneInfo? overrideTimeZone = null)
  {
    return TimeZoneInfo.ConvertTime(dateTimeOffset, overrideTimeZone ?? TimeZone);
  }

  public static bool IsInvalidTime(LocalDateTime localDateTime, TimeZoneInfo? overrideTimeZone = null)
  {
    return IsInvalidTime(localDateTime.Date, localDateTime.Time, overrideTimeZone);
  }
  
  public static bool IsInvalidTime(DateOnly date, TimeOnly time, TimeZoneInfo? overrideTimeZone = null)
  {
    // A time is invalid when it falls in the hour skipped when clocks go forward, such as 02:30 on
    // the spring-forward night in EuropeBerlin.
    return (overrideTimeZone ?? TimeZone).IsInvalidTime(date.ToDateTime(time));
  }

  public static bool TryToOffset(DateOnly date, TimeOnly time, out DateTimeOffset result, System.TimeZoneInfo? overrideTimeZone = null)
  {
    result = default;
    var dateTime = date.ToDateTime(time);
    if ((overrideTimeZone ?? TimeZone).IsInvalidTime(dateTime)) return false;
    // For a time repeated when clocks go back, GetUtcOffset treats it as standard time, so the
    // later of the two instants is chosen.
    var offset = (overrideTimeZone ?? TimeZone).GetUtcOffset(dateTime);
    result = new DateTimeOffset(dateTime, offset);
    return true;
  }

  public static DateTimeOffset ToOffset(DateOnly date, TimeOnly time, System.TimeZoneInfo? overrideTimeZone = null)
  {
    if (!TryToOffset(date, time, out var result, overrideTimeZone)) throw new ArgumentException("not a valid time in this time zone");
    return result;
  }

  public static DateTimeOffset ToOffset(LocalDateTime localDateTime, System.TimeZoneInfo? overrideTimeZone = null)
  {
    return ToOffset(localDateTime.Date, localDateTime.Time, overrideTimeZone);
  }
  
  public static bool TryToOffset(LocalDateTime localDateTime, out DateTimeOffset result, System.TimeZoneInfo? overrideTimeZone = null)
  {
    return TryToOffset(localDateTime.Date, localDateTime.Time, out result, overrideTimeZone);
  }
  
  public static DateOnly ToTimeZoneDate(DateTimeOffset dateTimeOffset, TimeZoneInfo? overrideTimeZone = null)
  {
    return DateOnly.FromDateTime(Time.ToTimeZone(dateTimeOffset, overrideTimeZone).Date);
  }
  
  public static TimeOnly ToTimeZoneTime(DateTimeOffset dateTimeOffset, TimeZoneInfo? overrideTimeZone = null)
  {
    return TimeOnly.FromTimeSpan(Time.ToTimeZone(dateTimeOffset, overrideTimeZone).TimeOfDay);
  }

  public static LocalDateTime ToTimeZoneLocal(DateTimeOffset dateTimeOffset, TimeZoneInfo? overrideTimeZone = null)
  {
    // Each half converts the same instant, so date and time always agree.
    return new LocalDateTime(Time.ToTimeZoneDate(dateTimeOffset, overrideTimeZone), Time.ToTimeZoneTime(dateTimeOffset, overrideTimeZone));
  }
  
  /// <summary>
  /// Gets the current time in the currently set time zone
  /// </summary>
  public static DateTimeOffset Now => ToTimeZone(DateTimeOffset.UtcNow);
  
  public static DateOnly Today => ToTimeZoneDate(Now);
  
  public static TimeOnly NowTime => ToTimeZoneTime(Now);
  
  public static LocalDateTime NowLocal => ToTimeZoneLocal(Now);

  /// <summary>
  /// Gets or sets the time zone. Used to determine local time from a UTC time stamp or UTC DateTime
  /// </summary>
  public static TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;
  
  public static TimeZoneInfo FindTimeZone(Zone zone)
  {
    // None means the currently set zone, not a fixed one.
    if (zone == Zone.None) return TimeZone;
    if (TryGetZoneName(zone, out var name))
    {
      // If a mapped ID equalled the enum name, FindTimeZoneByIdOrName would parse it back to the
      // same enum value and recurse forever.
      if (name == zone.ToString())
        throw new Exception($"Zone enum value '{zone}' creates circle reference when trying to find time zone");
      return FindTimeZoneByIdOrName(name);
    }
    else
    {
      throw new ArgumentException($"no time zone set for enum value '{zone}'");
    }
  }
  
  public static TimeZoneInfo FindTimeZoneByIdOrName(string idOrName)
  {
    // first check for the logical time zone enum zones
    if (Enum.TryParse(idOrName, true, out Zone zone)) return FindTimeZone(zone);
    
    // check for a system time zone ID
    try
    {
      // FindSystemTimeZoneById throws when the ID is unknown, which sends control to the
      // standard-name search below.
      return TimeZoneInfo.FindSystemTimeZoneById(idOrName);
    }
    catch
    {
      var tz = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(tz => tz.StandardName == idOrName);
      if (tz != null) return tz;

      // couldn't find anything
      DumpTimeZones();
      throw new ArgumentException("no time zone found for ID or name '" + idOrName + "'");
    }
  }

  private static void DumpTimeZones()
  {
    foreach (var d in TimeZoneInfo.GetSystemTimeZones())
    {
    }
  }
}
