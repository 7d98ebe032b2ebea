/*
 * Finds the form that hosts a control and moves forms to the monitors reported by Screen, either
 * filling a whole screen's bounds or part of the primary screen's working area. Each method does
 * nothing for a null form, returning false or null where it returns a value.
 */
using System.Windows.Forms;

namespace ALBELOR.Sys
{
    public class WindowPositioning
    {
        /// <summary>
        /// Follows Parent links until it reaches a Form; a control not placed on any form yields
        /// null.
        /// </summary>
        public static Form GetWindow(Control ctl)
        {
            if (ctl == null)
                return null;
            var frm = ctl as Form;
            if (frm != null)
                return frm;
            return GetWindow(ctl.Parent);
        }
        /// <summary>
        /// screen is 1-based, so 0, negative values or numbers above the screen count return false;
        /// with two monitors, 2 selects AllScreens[1]. A maximized or minimized form is set to
        /// Normal first, so the new bounds become its normal bounds, and then its old state is
        /// reapplied.
        /// </summary>
        public static bool MoveToScreen(Form form, int screen)
        {
            if (form == null)
                return false;
            if (screen < 1)
                return false;
            var screens = System.Windows.Forms.Screen.AllScreens;

            if (screens.Length < screen)
                return false;

            var target = screens[screen - 1];
            var bounds = target.Bounds;
            // A form already covering the target screen counts as success, and its state is left
            // as it is.
            if (form.Bounds == bounds)
                return true;
            // Manual start position makes the form use the Bounds set here instead of a computed
            // start position.
            form.StartPosition = FormStartPosition.Manual;
            var oldstate = form.WindowState;
            if (oldstate != FormWindowState.Normal)
                form.WindowState = FormWindowState.Normal;
            form.Bounds = bounds;
            if (oldstate != FormWindowState.Normal)
                form.WindowState = oldstate;
            return true;
        }
        /// <summary>
        /// Uses the first non-primary entry in AllScreens order and leaves the form in Normal
        /// state; returns false when only the primary screen exists.
        /// </summary>
        public static bool MoveToSecondScreen(Form form)
        {
            if (form == null)
                return false;
            var screens = System.Windows.Forms.Screen.AllScreens;
            foreach (var scr in screens)
            {
                if (scr.Primary)
                    continue;
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = scr.Bounds;
                form.WindowState = FormWindowState.Normal;
                return true;
            }
            return false;
        }

        /// <summary>
        /// WorkingArea excludes the taskbar, unlike the full Bounds used by MoveToScreen.
        /// </summary>
        public static void MoveToFirstScreen(Form form)
        {
            if (form == null)
                return;
            var bounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            form.Bounds = bounds;
        }
        /// <summary>
        /// Right third of the primary working area at full height; for a working area 1920 wide
        /// starting at X 0, the width is 640 and the form starts at X 1280.
        /// </summary>
        public static void MoveToFirstScreenRight(Form form)
        {
            if (form == null)
                return;
            var rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            var width = rect.Width / 3;
            form.Bounds = new System.Drawing.Rectangle(rect.Right - width, rect.Y, width, rect.Height);
        }
    }

}
