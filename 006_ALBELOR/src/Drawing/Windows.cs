/*
 * Thin wrappers over WinApi. Show reads the form's size, forces creation of its window handle,
 * reapplies that size and passes the show command on. TopMost puts the form above non-topmost
 * windows without moving, resizing or activating it.
 */
using System;
using System.Windows.Forms;
using ALBELOR.Sys;

namespace ALBELOR.Drawing
{
    public class Windows
    {
        public static void Show(Form form, WinApi.CmdShow cmdshow)
        {
            System.Drawing.Size size = form.Size;
            IntPtr hwnd = form.Handle;
            form.Size = size;
            WinApi.ShowWindow(hwnd, cmdshow);
        }

        public static void TopMost(Form form)
        {
            WinApi.SetWindowPos(form.Handle,
                WinApi.SetWindowPosOrder.TOPMOST,
                0, 0, 0, 0,
                WinApi.SetWindowPosFlag.SWP_NOSIZE |
                WinApi.SetWindowPosFlag.SWP_NOMOVE |
                WinApi.SetWindowPosFlag.SWP_NOACTIVATE );

        }
    }
}
