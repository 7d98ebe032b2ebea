using System;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    /// <summary>
    /// The strings are native sbyte pointers, not managed strings.
    /// </summary>
    public unsafe struct AVProbeData
    {
        public sbyte* filename;

        /// <summary>
	    /// Buffer must have AVPROBE_PADDING_SIZE of extra allocated bytes filled with zero.
	    /// </summary>
        public byte* buf;

        /// <summary>
        /// Size of buf except extra allocated bytes
        /// </summary>
        public int buf_size;

        /// <summary>
        /// mime_type is readonly and cannot be set from managed code.
        /// </summary>
        public readonly sbyte* mime_type;
    }
}
