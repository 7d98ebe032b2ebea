/*
 * Declares horizontal and vertical alignment choices, each with None as its zero default.
 */
namespace ALBELOR.Drawing
{
    public enum HorizontalAlign
    {
        None,
        Left,
        Center,
        Right,
        Block
    }
    public enum VerticalAlign
    {
        None,
        Top,
        Center,
        Bottom
    }
}
