namespace ALBELOR.Sys;

/// <summary>
/// A wall-clock date and time without a zone, as Time converts to and from.
/// </summary>
public readonly record struct LocalDateTime(DateOnly Date, TimeOnly Time);
