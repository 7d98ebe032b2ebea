using System;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
    public static class ByteArrayExtensions
    {
        public static string ByteArrayToHexString(this byte[] bytes, int bytesperline, bool space)
        {
            return Tools.ByteArrayToHexString(bytes, bytesperline, space);
        }

        public static byte[] HexStringToByteArray(this string hex)
        {
            return Tools.HexStringToByteArray(hex);
        }

        /// <summary>
        /// The array is pinned only while action runs, so the address must not be kept.
        /// </summary>
        public static unsafe void WithNativePointer(this byte[] bytes, Action<nint> action)
        {
            fixed (byte* p = bytes)
            {
                action((nint)p);
            }
        }

        /// <summary>
        /// action gets a copy of the bytes in an unmanaged block (a fixed HGLOBAL on Windows), which
        /// is freed when action returns.
        /// </summary>
        public static void WithHGlobal(this byte[] bytes, Action<nint> action)
        {
            IntPtr hGlobal = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, hGlobal, bytes.Length);
                action(hGlobal);
            }
            finally
            {
                Marshal.FreeHGlobal(hGlobal);
            }
        }
    }
}
