using System.Runtime.InteropServices;
using System.Security;


namespace ALBELOR.AV.Interop.QuickSync
{
    [SuppressUnmanagedCodeSecurity]
    public class QS2Lib
    {
        private const string ACLQS2DllPath = "aclqs2.dll";

        [DllImport(ACLQS2DllPath, CallingConvention = CallingConvention.Cdecl)] public static extern int fnaclqs2();

    }
}
