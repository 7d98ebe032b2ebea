/*
 * Measures the border thickness of an ordinary top-level window and caches it as a Rail. The first
 * read of NormalWindowRail shows a throwaway Form, measures its frame and closes it. Rail.None
 * serves as the not-yet-measured marker.
 */
using ALBELOR.Drawing;
using System.Windows.Forms;

namespace ALBELOR.UI.Controls
{
    public class Window
    {
        private static Rail _NormalWindowRail = Rail.None;

        public static Rail NormalWindowRail
        {
            get
            {
                // defer initialization til we are sure we are on gui thread
                if (_NormalWindowRail == Rail.None)
                    InitNormalWindowRail();
                return _NormalWindowRail;
            }
        }

        private static void InitNormalWindowRail()
        {
            // A visible, icon-less form gives the frame metrics of a normal window.
            Form normalForm = new Form();
            normalForm.Icon = null;
            normalForm.ShowIcon = false;
            normalForm.Visible = true;
            _NormalWindowRail = GetRail(normalForm);
            normalForm.Close();
        }

        private static Rail GetRail(Form form)
        {
            // Bounds are relative to a parent when one exists, so they are mapped to the screen to
            // match the client rectangle.
            System.Drawing.Rectangle outerRect = form.Bounds;
            if (form.Parent != null)
                outerRect = form.Parent.RectangleToScreen(outerRect); // map to screen
            System.Drawing.Rectangle innerRect = form.RectangleToScreen(form.ClientRectangle);
            // Each side is the gap between outer and client edges. For outer (100,100,816,639) and
            // client screen edges 108,131,908,731, the result is left 8, top 31, right 8, bottom
            // 8.
            Rail rail = new Rail(innerRect.Left - outerRect.Left, innerRect.Top - outerRect.Top,
                            outerRect.Right - innerRect.Right, outerRect.Bottom - innerRect.Bottom);
            return rail;
        }
    }
}
