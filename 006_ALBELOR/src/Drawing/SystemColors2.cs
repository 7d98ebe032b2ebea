/*
 * Reads the Windows gradient caption colours for active and inactive windows once, when the type
 * is first used, so later theme changes are not picked up. GetSysColor returns 0x00BBGGRR, which
 * FromWin32Value splits with red in the low byte.
 */
using System.Drawing;

namespace ALBELOR.Drawing
{
    public class SystemColors2
    {
        private const int COLOR_GRADIENTACTIVECAPTION = 27;
        private const int COLOR_GRADIENTINACTIVECAPTION = 28;

        public static Color GradientActiveCaption;
        public static Color GradientInactiveCaption;

        static SystemColors2()
        {
            GradientActiveCaption = FromWin32Value(GetSysColor(COLOR_GRADIENTACTIVECAPTION));
            GradientInactiveCaption = FromWin32Value(GetSysColor(COLOR_GRADIENTINACTIVECAPTION));
        }

        private static Color FromWin32Value(int value)
        {
            return Color.FromArgb(
                value & 0xFF,
                (value >> 8) & 0xFF,
                (value >> 16) & 0xFF);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetSysColor(int nIndex);

    }
}
