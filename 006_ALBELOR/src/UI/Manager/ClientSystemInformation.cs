/*
 * Supplies menu, scroll bar, caption button and mouse wheel metrics to the UI. Each value comes
 * from the Windows Forms SystemInformation class unless the static Headless flag is set, in which
 * case the property returns a fixed value instead. The menu font is cached on first access, while
 * every other metric is evaluated fresh on each read. So changing Headless later affects every
 * metric except the font.
 */
using System.Drawing;
using System.Windows.Forms;


namespace ALBELOR.UI.Manager
{
    public class ClientSystemInformation
    {
        /// <summary>
        /// When true, the properties return fixed sizes instead of querying the system: 10 by 10
        /// for the check and caption button sizes, 16 pixels for scroll bar measures, 3 lines per
        /// wheel step and Arial 9 for the menu font.
        /// </summary>
        public static bool Headless = false;


        /// <summary>
        /// Filled on the first read of MenuFont and never cleared, so it keeps whichever source
        /// Headless selected at that moment.
        /// </summary>
        private static System.Drawing.Font _MenuFont = null;


        public static System.Drawing.Size MenuCheckSize
        {
            get
            {
                if (Headless)
                    return new Size(10, 10);
                return SystemInformation.MenuCheckSize;
            }
        }
        public static System.Drawing.Font MenuFont
        {
            get
            {
                if (_MenuFont == null)
                {
                    if (Headless)
                        _MenuFont = new Font("Arial", 9.0f);
                    else
                        _MenuFont = SystemInformation.MenuFont;
                }
                return _MenuFont;
            }
        }
        public static int VerticalScrollBarWidth
        {
            get
            {
                if (Headless)
                    return 16;
                return SystemInformation.VerticalScrollBarWidth;
            }
        }
        public static int HorizontalScrollBarHeight
        {
            get
            {
                if (Headless)
                    return 16;
                return SystemInformation.HorizontalScrollBarHeight;
            }
        }
        public static System.Drawing.Size SmallCaptionButtonSize
        {
            get
            {
                if (Headless)
                    return new Size(10, 10);
                return SystemInformation.SmallCaptionButtonSize;
            }
        }
        public static int VerticalScrollBarArrowHeight
        {
            get
            {
                if (Headless)
                    return 16;
                return SystemInformation.VerticalScrollBarArrowHeight;
            }
        }
        public static int HorizontalScrollBarArrowWidth
        {
            get
            {
                if (Headless)
                    return 16;
                return SystemInformation.HorizontalScrollBarArrowWidth;
            }
        }
        public static int MouseWheelScrollLines
        {
            get
            {
                if (Headless)
                    return 3;
                return SystemInformation.MouseWheelScrollLines;
            }
        }
    }
}
