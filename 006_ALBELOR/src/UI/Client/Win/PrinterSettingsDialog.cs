/*
 * Shows the printer driver's own document properties dialog for a PrinterSettings object and, on
 * OK, writes the edited device mode back into the settings. The current DEVMODE is taken from the
 * settings as a global handle and passed in as input. The driver fills a separate output buffer
 * with the user's choices.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using ALBELOR.Sys;

namespace ALBELOR.UI.Client.Win
{
  public class PrinterSettingsDialog
  {
    IntPtr Parent = IntPtr.Zero;

    public PrinterSettingsDialog(Window parent)
    {
      Parent = parent.Handle;
    }

    const int DM_PROMPT = 4;
    const int DM_OUT_BUFFER = 2;
    const int DM_IN_BUFFER = 8;

    [DllImport("kernel32.dll")]
    static extern IntPtr GlobalLock(IntPtr hMem);
    [DllImport("kernel32.dll")]
    static extern bool GlobalUnlock(IntPtr hMem);
    [DllImport("kernel32.dll")]
    static extern bool GlobalFree(IntPtr hMem);

    [DllImport("winspool.Drv", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall, BestFitMapping = false)]
    static extern private int DocumentProperties(
        IntPtr hwnd,
        IntPtr hPrinter,
        [MarshalAs(UnmanagedType.LPTStr)] string pDeviceName,
        IntPtr pDevModeOutput,
        IntPtr pDevModeInput,
        int fMode
		);

    public DialogResult EditPrinterSettings(PrinterSettings printerSettings, PageSettings pageSettings)
    {
      string printerName = printerSettings.PrinterName;
      DialogResult result = DialogResult.Cancel;

      IntPtr hDevMode = printerSettings.GetHdevmode(pageSettings);
      IntPtr pDevMode = GlobalLock(hDevMode);

      IntPtr ptrDevModeOut = IntPtr.Zero;
      try
      {
        // With no mode flags the call only reports the buffer size the output DEVMODE needs; a
        // negative value is an error.
        int sizeout = DocumentProperties(Parent, IntPtr.Zero, printerName, IntPtr.Zero, pDevMode, 0);
        if (sizeout < 0)
          throw new Exception("cannot get documentproperties for printer " + printerName);
        ptrDevModeOut = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeout);
        // Prompts modally over the parent window, reading the current settings and writing the
        // user's choice to the output buffer. A return of 1 means the user pressed OK, so on
        // cancel the settings stay untouched and Cancel is returned.
        long success = DocumentProperties(Parent, IntPtr.Zero, printerName, ptrDevModeOut, pDevMode, DM_OUT_BUFFER | DM_IN_BUFFER | DM_PROMPT);

        if (success == 1)
        {
          DeviceMode dm = new DeviceMode(ptrDevModeOut);
          result = DialogResult.OK;
          dm.SetHdevmodeTo(printerSettings, pageSettings);
        }
      }
      finally
      {
        // Runs even when the size query throws. The handle from GetHdevmode belongs to the caller,
        // so it is unlocked and freed here, and the output buffer is freed only if it was
        // allocated.
        GlobalUnlock(hDevMode);
        GlobalFree(hDevMode);

        if (ptrDevModeOut != IntPtr.Zero)
          System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrDevModeOut);
      }
      return result;
    }
  }


}
