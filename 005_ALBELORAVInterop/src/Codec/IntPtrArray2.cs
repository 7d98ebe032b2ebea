/*
 * Two pointer-sized fields laid out sequentially, so the struct matches a native pair of pointers.
 */
using System;
using System.Runtime.InteropServices;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Codec
{
    [Exclude]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IntPtrArray2
    {
        public IntPtr Pointer1;
        public IntPtr Pointer2;
    }
}
