/*
 * Flags enum with a single bit: KeyFrame is bit 0, value 1.
 */
using System;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    
    [Flags]
    public enum AVINDEX_FLAG
    {
        /// <summary>
        /// keyframe
        /// </summary>
       	KeyFrame = 0x0001
    }
}
