/*
 * Carries a drag mode and an optional subject, both fixed by the public constructor.
 */
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.React
{
    public class DragInfo
    {
        public readonly DragMode Mode;
        public readonly DragContext Context;
        public readonly object Subject;

        private DragInfo() { }

        public DragInfo(DragMode mode, object subject = null)
        {
            Mode = mode;
            Subject = subject;
        }
    }
}
