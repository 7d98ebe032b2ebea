using System;

namespace ALBELOR.Sys
{
  public static class GuidExtension
  {
    /// <summary>
    /// Formats the GUID as 32 hex digits without hyphens or braces.
    /// </summary>
    public static string CompactString(this Guid guid)
    {
      // 0-9 a-f
      return guid.ToString("N");
    }
  }
}
