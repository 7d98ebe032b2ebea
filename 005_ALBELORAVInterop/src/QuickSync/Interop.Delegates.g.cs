using System.Runtime.InteropServices;

namespace ALBELOR.AV.Interop.QuickSync
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void InitDecodeCallbackFunc(mfxInfoMFX* info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate mfxStatus ReadBitstreamCallbackFunc(mfxBitstream* pBS);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void WriteBitstreamCallbackFunc(mfxBitstream* pBS);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void WriteYUVCallbackFunc(mfxFrameSurface1* pSF);
}
