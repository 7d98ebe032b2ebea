/*
 * Byte-level copy, move and fill routines written with raw pointers. ManagedMove picks a forward
 * or backward copy depending on overlap. Both copy loops move 16 bytes as four ints, then 4-byte
 * ints, then single bytes. ManagedFill writes a replicated 32-bit pattern and then the leftover
 * bytes. The lowercase memcpy and memset are thin IntPtr wrappers over these.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace ALBELOR.Sys
{
    /// <summary>
    /// memcpy
    /// </summary>
    [SuppressUnmanagedCodeSecurityAttribute]
    public class Memory
    {
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr _memcpy(IntPtr dst, IntPtr src, UIntPtr count);

        [DllImport("ntdll.dll", EntryPoint = "memmove", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr _memmove(IntPtr dst, IntPtr src, UIntPtr count);

        [DllImport("ntdll.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr _memset(IntPtr dst, int filler, UIntPtr count);

        /// <summary>
        /// Unsafe memory move implementation for x86/AMD64 platforms
        /// </summary>
        /// <param name="source">Source pointer</param>
        /// <param name="dest">Destination pointer</param>
        /// <param name="length">Length of memory</param>
        public unsafe static void ManagedMove(byte* source, byte* dest, int length)
        {
            // If source is behind destination then we need to do memory copy by coping memory from end position illustrated bellow:
            // S - source
            // D - destination
            // 
            //                   length
            //   |---------------------------------------|
            // --+---------+--------------+----------+---+--
            //   |         |              |          |   |
            //   | unused  |  overlapping |  unused  |   |
            //   |         |              |          |   |
            // --+---------+--------------+----------+---+--
            //   |         |              |
            //   D         S              E

            // Pointer inside of border
            if ((ulong)(nint)source <= (ulong)(nint)dest && (ulong)(nint)(source + length) > (ulong)(nint)dest)
                ManagedCopyReverse(source, dest, length);
            else
                ManagedCopy(source, dest, length);
        }

        /// <summary>
        /// Forward copy that reads each chunk before writing it. For length 23 it does one 16-byte
        /// pass, one 4-byte pass and three single bytes. Zero or negative length copies nothing. It
        /// is correct for overlap only when dest is not inside the source range.
        /// </summary>
        private unsafe static void ManagedCopy(byte* source, byte* dest, int length)
        {
            while (length >= 16)
            {
                ((int*)dest)[0] = ((int*)source)[0];
                ((int*)dest)[1] = ((int*)source)[1];
                ((int*)dest)[2] = ((int*)source)[2];
                ((int*)dest)[3] = ((int*)source)[3];
                dest += 16;
                source += 16;
                length -= 16;
            }

            while (length >= 4)
            {
                ((int*)dest)[0] = ((int*)source)[0];
                dest += 4;
                source += 4;
                length -= 4;
            }

            while (length > 0)
            {
                dest[0] = source[0];
                dest++;
                source++;
                length--;
            }
        }

        /// <summary>
        /// Mirror of ManagedCopy that walks from the end downwards. When dest lies inside the
        /// source range, each source byte is read before the copy reaches it. For example, source
        /// 100, dest 104 and length 10 copy bytes 106..109 first.
        /// </summary>
        private unsafe static void ManagedCopyReverse(byte* source, byte* dest, int length)
        {
            // We put to the end of memory
            source += length;
            dest += length;

            while (length >= 16)
            {
                dest -= 16;
                source -= 16;

                ((int*)dest)[0] = ((int*)source)[0];
                ((int*)dest)[1] = ((int*)source)[1];
                ((int*)dest)[2] = ((int*)source)[2];
                ((int*)dest)[3] = ((int*)source)[3];

                length -= 16;
            }

            while (length >= 4)
            {
                dest -= 4;
                source -= 4;
                ((int*)dest)[0] = ((int*)source)[0];
                length -= 4;
            }

            while (length > 0)
            {
                dest--;
                source--;
                dest[0] = source[0];
                length--;
            }
        }

        /// <summary>
        /// Returns the same pointer it was given so it can be chained like memset.
        /// </summary>
        public unsafe static IntPtr ManagedFill(IntPtr dst, int filler, int count)
        {
            ManagedFill((byte*)dst.ToPointer(), filler, count);
            return dst;
        }

        /// <summary>
        /// Unsafe memory fill implementation for x86/AMD64 platforms
        /// </summary>
        /// <param name="dst">Destination pointer</param>
        /// <param name="filler">Filler value</param>
        /// <param name="count">Length of memory</param>
        public unsafe static byte* ManagedFill(byte* dst, int filler, int count)
        {
            // Count 10 gives two 4-byte stores plus two single-byte stores.
            int qwordsToFill = count >> 2;
            int remainingBytes = count & 3;
            byte byteValue = (byte)filler;
            // Filler 0xAB becomes 0xABABABAB. Any bits above the low byte of filler are ORed into
            // the pattern as well. The trailing bytes, however, use only the low byte.
            uint uintValue = (uint)(filler | (filler << 8) | (filler << 16) | (filler << 24));

            uint* dstPtr = (uint*)dst;
            // Count is expected to be zero or more; zero writes nothing.
            while (qwordsToFill-- != 0)
                *dstPtr++ = uintValue;

            byte* dstByte = (byte*)dstPtr;
            while (remainingBytes-- != 0)
                *dstByte++ = byteValue;

            return dst;
        }

        /// <summary>
        /// An unsafe version of memcpy
        /// </summary>
        public unsafe static void memcpy(IntPtr dst, IntPtr src, int count)
        {
            // Calls the forward copy directly, so unlike ManagedMove it does not check for
            // overlap. Note the argument order swap, since ManagedCopy takes source first.
            ManagedCopy((byte*)src, (byte*)dst, count);
        }

        /// <summary>
        /// An unsafe version of memset
        /// </summary>
        public static void memset(IntPtr dst, int filler, int count)
        {
            ManagedFill(dst, filler, count);
        }
    }
}
