/*
 * Declares an empty public class in the drawing namespace, holding no state or behavior.
 */
namespace ALBELOR.Drawing
{
    /// <summary>
    /// Only the default parameterless constructor exists, so instances carry no data.
    /// </summary>
    public class Windows
    {
    }
}
