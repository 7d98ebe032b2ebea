/*
 * Mirrors a native filter-graph link as a plain struct. It holds the source and destination filter
 * contexts with their pads, the media type, the video size and aspect, the audio layout and rate,
 * the negotiation lists and the runtime counters.
 */
using System;
using ALBELOR.AV.Interop.Codec;
using ALBELOR.AV.Interop.Util;

namespace ALBELOR.AV.Interop.Filter
{
    public unsafe struct AVFilterLink
    {
        /// <summary>
        /// Field order and types define the memory layout, so adding, removing or reordering a
        /// field shifts every later offset.
        /// </summary>
        public AVFilterContext* src;
        public AVFilterPad* srcpad;
        public AVFilterContext* dst;
        public AVFilterPad* dstpad;

        public AVMediaType type;

        public int w;
        public int h;
        public AVRational sample_aspect_ratio;

        public AVChannelLayout channel_layout;
        public int sample_rate;
        public int format;
        public AVRational time_base;

        public AVFilterFormats* in_formats;
        public AVFilterFormats* out_formats;
        public AVFilterFormats* in_samplerates;
        public AVFilterFormats* out_samplerates;
        /// <summary>
        /// The channel layout lists are untyped pointers, unlike the typed format lists above.
        /// </summary>
        public IntPtr in_channel_layouts;
        public IntPtr out_channel_layouts;

        public int request_samples;
        public int init_state;
        public AVFilterGraph* graph;
        /// <summary>
        /// Both values are 64-bit, so large timestamps do not overflow.
        /// </summary>
        public long current_pts;
        public long current_pts_us;
        public int age_index;
        public AVRational frame_rate;
        public AVFrame* partial_buf;
        public int partial_buf_size;
        public int min_samples;
        public int max_samples;
        public int status;
        public int channels;
        public uint flags;
        public long frame_count;
        public IntPtr video_frame_pool;
        public int frame_wanted_in;
        public int frame_wanted_out;
    }
}
