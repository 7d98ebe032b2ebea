using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Adds URL patterns to an Internet Explorer security zone through the urlmon security manager
    /// (Windows only).
    /// </summary>
    public class SecurityZoneMapping : IDisposable
    {
        public enum Zones : uint
        {
            URLZONE_INTRANET = 1
        }

        const uint SZM_CREATE = 0;
        const uint SZM_DELETE = 1;

        IInternetSecurityManager _Manager;

        public SecurityZoneMapping()
        {
            Marshal.ThrowExceptionForHR(CoInternetCreateSecurityManager(IntPtr.Zero, out _Manager, 0));
        }

        /// <summary>
        /// With replace set, an existing mapping of the pattern is removed first; returns whether
        /// the mapping was added.
        /// </summary>
        public bool Add(Zones zone, string pattern, bool replace)
        {
            if (replace)
                _Manager.SetZoneMapping((uint)zone, pattern, SZM_DELETE);
            return _Manager.SetZoneMapping((uint)zone, pattern, SZM_CREATE) == 0;
        }

        public void Dispose()
        {
            if (_Manager != null)
            {
                Marshal.ReleaseComObject(_Manager);
                _Manager = null;
            }
        }

        [DllImport("urlmon.dll")]
        static extern int CoInternetCreateSecurityManager(IntPtr pSP, out IInternetSecurityManager ppSM, uint dwReserved);
    }
}
