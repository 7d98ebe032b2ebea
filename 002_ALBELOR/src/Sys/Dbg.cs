namespace ALBELOR.Sys
{
  /// <summary>
  /// Debugging helpers.
  /// </summary>
  public class Dbg
  {
    /// <summary>
    /// Returns the string form of the specified value.
    /// </summary>
    public static string Eval(object o) => o.ToString();
  }
}
