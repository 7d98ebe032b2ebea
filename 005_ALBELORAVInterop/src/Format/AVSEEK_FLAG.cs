using System;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    /// <summary>
    /// The named aliases at the end carry the same bits as the AVSEEK_FLAG_ names.
    /// </summary>
    [Flags]
    public enum AVSEEK_FLAG : int
    {
        [Exclude]
        None = 0,
        AVSEEK_FLAG_BACKWARD = 1, ///< seek backward
        AVSEEK_FLAG_BYTE = 2, ///< seeking based on position in bytes
        AVSEEK_FLAG_ANY = 4, ///< seek to any frame, even non-keyframes


        [Exclude]
        Any = AVSEEK_FLAG_ANY,
        [Exclude]
        Backward = AVSEEK_FLAG_BACKWARD,
        [Exclude]
        Byte = AVSEEK_FLAG_BYTE
    }
}
