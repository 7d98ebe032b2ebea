using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Codec
{
    /// <summary>
    /// The values are distinct bits and are combined by OR-ing, although the enum has no Flags
    /// attribute.
    /// </summary>
    public enum SLICE_FLAG
    {
        /// <summary>
        /// draw_horiz_band() is called in coded order instead of display
        /// </summary>
        SLICE_FLAG_CODED_ORDER = 1,

        /// <summary>
        /// allow draw_horiz_band() with field slices (MPEG2 field pictures)
        /// </summary>
        SLICE_FLAG_ALLOW_FIELD = 2, 

        /// <summary>
        /// allow draw_horiz_band() with 1 component at a time (SVQ1)
        /// </summary>
        SLICE_FLAG_ALLOW_PLANE = 4, 
    }
}
