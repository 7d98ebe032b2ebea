using System;

namespace ALBELOR.Sys
{
  public static class IntPtrExtension
  {
    /// <summary>
    /// Formats the handle as uppercase hex padded to at least 8 digits, so 255 gives "000000FF".
    /// </summary>
    public static string GetInfo(this IntPtr handle)
    {
      return handle.ToString("X8");
    }
  }
}
