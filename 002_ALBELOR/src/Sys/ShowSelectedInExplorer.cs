using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Opens the file manager at a file or folder: on Windows the Explorer window with the item
    /// selected (and its name in edit mode when asked), elsewhere the folder that holds it.
    /// </summary>
    public static class ShowSelectedInExplorer
    {
        public static void FileOrFolder(string path, bool edit)
        {
            path = Path.GetFullPath(path);
            if (!CoreEnvironment.IsWindows)
            {
                var folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
                Process.Start(new ProcessStartInfo(CoreEnvironment.IsMac ? "open" : "xdg-open", ProcessRunner.QuotedPath(folder)) { UseShellExecute = false });
                return;
            }
            SHParseDisplayName(path, IntPtr.Zero, out var item, 0, out _);
            if (item == IntPtr.Zero)
                throw new FileNotFoundException("cannot find " + path);
            try
            {
                Marshal.ThrowExceptionForHR(SHOpenFolderAndSelectItems(item, 0, null, edit ? OFASI_EDIT : 0));
            }
            finally
            {
                Marshal.FreeCoTaskMem(item);
            }
        }

        const uint OFASI_EDIT = 1;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        [DllImport("shell32.dll")]
        static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, IntPtr[] apidl, uint dwFlags);
    }
}
