/*
 * Declares delegate signatures for native format and I/O callbacks, so managed methods can be
 * handed to native code as function pointers. Pointer parameters such as byte* and AVPacket* give
 * direct access to native memory. Ref and array parameters go through the marshaler instead. A
 * delegate instance passed to native code must stay referenced from managed code while native code
 * may call it, or the garbage collector can reclaim it.
 */
using System;
using System.Runtime.InteropServices;
using ALBELOR.AV.Interop;
using ALBELOR.AV.Interop.Codec;
using ALBELOR.AV.Interop.Filter;
using ALBELOR.AV.Interop.Util;

namespace ALBELOR.AV.Interop.Format
{
    /// <summary>
    /// AVInputFormat.read_probe
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ReadProbe(ref AVProbeData pAVProbeDate);

    /// <summary>
    /// AVInputFormat.read_seek2
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int64 ReadSeekCallback(IntPtr opaque, int stream_index, Int64 timestamp, int flags);

    /// <summary>
    /// AVInputFormat.read_pause
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ReadPauseCallback(IntPtr opaque, int stream_index, Int64 timestamp, int flags);

    /// <summary>
    /// callback is used for softwar update of checksum
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate UInt32 UpdateChecksumCallback(UInt32 checksum, [In, Out] byte[] buf, uint size);


    /// <summary>
    /// uses for avio_alloc_context
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int WriteBufferCallback(IntPtr opaque, byte* buf, int buf_size);

    /// <summary>
    /// Receives the opaque value unchanged and a native buffer of buf_size bytes to fill in place;
    /// the int return reports the outcome.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int ReadBufferCallback(IntPtr opaque, byte* buf, int buf_size);

    /// <summary>
    /// The offset and the 64-bit return value allow positions beyond the 32-bit range.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate Int64 SeekCallback(IntPtr opaque, Int64 offset, int whence);

    /// <summary>
    /// The packet arrives as a raw pointer, so the callback reads the native packet directly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int WritePacketCallback(ref AVFormatContext pAVFormatContext, AVPacket* pAVPacket);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int WriteHeaderCallback(ref AVFormatContext pAVFormatContext);

    /// <summary>
    /// Output and input packets are separate pointers, and flush is passed as an int rather than a
    /// bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int InterleavePacketCallback(ref AVFormatContext pAVFormatContext, AVPacket* pOutAVPacket, AVPacket* pInAVPacket, int flush);


    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int WriteTrailerCallback(ref AVFormatContext pAVFormatContext);

    /// <summary>
    /// Takes only the packet pointer, with no context argument.
    /// </summary>
    public unsafe delegate void DestructCallback(AVPacket* pAVPacket);
}
