/*
 * Declares a managed view of a COM interface, identified by its Guid, for mapping URLs to security
 * zones, querying URL action and custom policies, and reading or setting zone mappings. Every
 * method is PreserveSig, so each returns the raw HRESULT as an int instead of throwing, and
 * callers must check it.
 */
using System;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
    /// <summary>
    /// ComImport with InterfaceIsIUnknown means calls go through the vtable in declaration order,
    /// so members must not be reordered or removed.
    /// </summary>
    [ComImport, ComConversionLoss, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("79EAC9EE-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetSecurityManager
    {
        [PreserveSig]
        int SetSecuritySite([In] IntPtr pSite);

        [PreserveSig]
        int GetSecuritySite([Out] IntPtr pSite);

        /// <summary>
        /// Read pdwZone only after the returned HRESULT signals success.
        /// </summary>
        [PreserveSig]
        int MapUrlToZone([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, out uint pdwZone, uint dwFlags);

        [PreserveSig]
        int GetSecurityId([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pbSecurityId,
            ref uint pcbSecurityId, uint dwReserved);

        [PreserveSig]
        int ProcessUrlAction([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, uint dwAction,
            out byte pPolicy, uint cbPolicy,
            byte pContext, uint cbContext, uint dwFlags, uint dwReserved);

        [PreserveSig]
        int QueryCustomPolicy([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl,
            ref Guid guidKey,
            ref byte ppPolicy, ref uint pcbPolicy, ref byte pContext,
            uint cbContext, uint dwReserved);

        [PreserveSig]
        int SetZoneMapping(uint dwZone, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszPattern, uint dwFlags);

        [PreserveSig]
        int GetZoneMappings(uint dwZone, out System.Runtime.InteropServices.ComTypes.IEnumString ppenumString, uint dwFlags);
    }
}
