using ALBELOR.AV.Interop.Util;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Filter
{
    /// <summary>
    /// The field order and types must match the native struct exactly, because the struct is read
    /// through pointers.
    /// </summary>
    public unsafe struct AVFilterBufferRefVideoProps
    {
	    // width and heigh in pixels
		public int	w;

        public int	h;

		/// <summary>
		/// sample aspect ratio
		/// </summary>
        public AVRational	sample_aspect_ratio;

        public int				interlaced;

        public int				top_field_first;
        public AVPictureType	pict_type;
	    /// <summary>
	    /// frame is a key frame
	    /// 
        /// </summary>
        public int				key_frame;

        public int				qp_table_linesize;      ///< qp_table stride
        public int				qp_table_size;          ///< qp_table size
        /// <summary>
        /// qp_table points into native memory. Its valid extent is given by qp_table_size, and
        /// qp_table_linesize gives the row stride.
        /// </summary>
        public  sbyte* qp_table;               ///< array of Quantization Parameters
    }

    /// <summary>
    /// The field order mirrors the native layout, so new fields must not be inserted between the
    /// existing ones.
    /// </summary>
    public unsafe struct AVFilterBufferRefAudioProps
    {
	    // channel layout
        public ulong channel_layout;
	
        // number of audio samples per channel
        public int nb_samples;

	    // audio sample rate
        public int sample_rate;

        // number of channels
        public int channels;
    }
}
