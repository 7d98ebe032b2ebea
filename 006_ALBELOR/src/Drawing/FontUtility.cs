/*
 * Defines the PANOSE family-kind values and declares gdi32 imports for reading a font's outline
 * text metrics and selecting a GDI object into a device context.
 */
using System;
using ALBELOR.Sys;
using ALBELOR.Drawing;

namespace ALBELOR.Drawing
{
    public class FontUtility
    {
public enum PanoseFontFamilyTypes   : int
{
PAN_ANY=0,
PAN_NO_FIT=1,
PAN_FAMILY_TEXT_DISPLAY=2,
PAN_FAMILY_SCRIPT=3,
PAN_FAMILY_DECORATIVE=4,
PAN_FAMILY_PICTORIAL=5,
}

[System.Runtime.InteropServices.DllImport("gdi32", CharSet =System.Runtime.InteropServices.CharSet.Ansi)]
private static extern int GetOutlineTextMetrics(IntPtr hdc, int cbData, IntPtr lpOtm);

[System.Runtime.InteropServices.DllImport("gdi32")]
private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObj);

    }

}
