using ALBELOR.AV.Interop.Codec;

namespace ALBELOR.AV.Interop.Filter
{
    /// <summary>
    /// Every list here is a raw pointer to native memory that ends with its own sentinel value.
    /// Code reading these lists must stop at the sentinel, not at a known length.
    /// </summary>
    public unsafe struct AVABufferSinkParams
    {
        /// <summary>
        /// list of allowed sample formats, terminated by AV_SAMPLE_FMT_NONE
        /// </summary>
        public AVSampleFormat* sample_fmts;

        /// <summary>
        /// list of allowed channel layouts
        /// </summary>
        public AVChannelLayout* channel_layouts;

        /// <summary>
        /// list of unsigned 32-bit channel count, terminated by -1
        /// </summary>
        public int* channel_counts;


        /// <summary>
        /// This is a plain int, not a list.
        /// </summary>
        public int all_channel_counts;

        /// <summary>
        /// list of allowed sample rates, terminated by 0
        /// </summary>
        public int *sample_rates;
    }
}
