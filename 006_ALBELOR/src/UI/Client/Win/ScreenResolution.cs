/*
 * Changes a display's resolution through the Win32 display settings API. The current mode of the
 * chosen screen is read first so that only width and height change. The new mode is then tried as
 * a test and applied only after that, either for the session or saved.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ALBELOR.UI.Client.Win
{
  internal class User32
  {
    public const int ENUM_CURRENT_SETTINGS = -1;

    public const int CDS_UPDATEREGISTRY = 1;
    public const int CDS_TEST = 2;
    public const int CDS_TEMPORARY = 4;

    public const int DISP_CHANGE_SUCCESSFUL = 0;
    public const int DISP_CHANGE_RESTART = 1;
    public const int DISP_CHANGE_FAILED = -1;

    [DllImport("user32.dll")]
    public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE1 devMode);

    [DllImport("user32.dll")]
    public static extern int ChangeDisplaySettings(ref DEVMODE1 devMode, int flags);

    [DllImport("user32.dll")]
    public static extern int ChangeDisplaySettingsEx(string deviceName, ref DEVMODE1 devMode, IntPtr hwnd, int flags, IntPtr lParam);
  }


  public class ScreenResolution
  {
    public static bool SetResolution(int width, int height, bool temporary = false, Screen screen = null)
    {
      string deviceName = null;
      // With no screen given, the device name stays null, which the API treats as the current
      // display; the primary screen is then used only in error messages.
      if (screen == null)
        screen = Screen.PrimaryScreen;
      else
        deviceName = screen.DeviceName;

      DEVMODE1 dm = new DEVMODE1();
      // The fixed name fields are padded to 32 characters and dmSize is set to the marshaled size,
      // so the structure matches what the API expects.
      dm.dmDeviceName = new String(new char[32]);
      dm.dmFormName = new String(new char[32]);
      dm.dmSize = (short)Marshal.SizeOf(dm);

      if (0 != User32.EnumDisplaySettings(deviceName, User32.ENUM_CURRENT_SETTINGS, ref dm))
      {
        dm.dmPelsWidth = width;
        dm.dmPelsHeight = height;

        int iRet = User32.ChangeDisplaySettingsEx(deviceName, ref dm, IntPtr.Zero, User32.CDS_TEST, IntPtr.Zero);
        // Only an outright failure of the test aborts; other test results go on to the real
        // change.
        if (iRet == User32.DISP_CHANGE_FAILED)
        {
          throw new Exception("cannot set resolution to " + width + "x" + height + " on screen " + screen);
        }
        else
        {
          // Temporary changes are not stored; otherwise the mode is saved to the registry.
          iRet = User32.ChangeDisplaySettingsEx(deviceName, ref dm, IntPtr.Zero, temporary ? User32.CDS_TEMPORARY : User32.CDS_UPDATEREGISTRY, IntPtr.Zero);
          switch (iRet)
          {
            case User32.DISP_CHANGE_SUCCESSFUL:
              return true;
            // The change was accepted but needs a restart to take effect, so the method returns
            // false rather than throwing.
            case User32.DISP_CHANGE_RESTART:
              return false;
            default:
              throw new Exception("failed to set resolution after test to " + width + "x" + height + " on " + screen);
          }
        }
      }
      else
      {
        throw new Exception("cannot enum current display settings for screen " + screen.DeviceName);
      }
    }

  }
}
