using System;

namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// The mouse buttons held during an event, as the browser's MouseEvent.buttons bit mask sends
    /// them ("but").
    /// </summary>
    [Flags]
    public enum MouseButtonStates
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4
    }
}
