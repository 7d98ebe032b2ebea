using System;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    /// <summary>
    /// The base type is uint, and the values are single bits that combine by OR-ing.
    /// </summary>
    [Flags]
    public enum AVFMT_FLAG : uint
    {
        /// <summary>
        /// Generate missing pts even if it requires parsing future frames.
        /// </summary>
        AVFMT_FLAG_GENPTS = 0x0001,

        /// <summary>
        /// Ignore index.
        /// </summary>
        AVFMT_FLAG_IGNIDX = 0x0002, 
    }
}
