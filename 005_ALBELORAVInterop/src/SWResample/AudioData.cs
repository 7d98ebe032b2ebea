using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.SWResample
{
    /// <summary>
    /// The fields are private, so the layout is the only contract here. ch is inline storage for 16
    /// pointers, one per channel plane.
    /// </summary>
    public unsafe struct AudioData
    {
        private IntPtrArray16 ch;
        private byte* data; //< audio data buffer
        private int ch_count; //< number of channels
        private int bps; //< bytes per sample
        private int count; //< number of samples
        private int planar; //< is it planar, or can we destructively modify data[] and linesize[] at will
    }
}
