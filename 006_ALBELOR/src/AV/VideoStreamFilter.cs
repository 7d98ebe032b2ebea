/*
 * Builds a video filter graph from a fixed input description. The constructor records the input
 * size, sample aspect ratio, time base and pixel formats, formats them as source arguments, and
 * configures a graph from a "buffer" source to a "buffersink" sink, with sink parameters built
 * from the output pixel format.
 */
using System;
using System.Drawing;
using ALBELOR.AV.Interop.Filter;
using ALBELOR.AV.Interop.Util;

namespace ALBELOR.AV
{
    internal class VideoStreamFilter : StreamFilter
    {
        private AVRational _InputTimeBase;
        private AVRational _InputSampleAspectRatio;
        private int _InputWidth;
        private int _InputHeight;
        private AVPixelFormat _InputPixelFormat;
        private AVPixelFormat _OutputPixelFormat;

        public VideoStreamFilter(Size size, AVRational aspectRatio, AVRational timeBase, AVPixelFormat inputPixelFormat, AVPixelFormat outputPixelFormat, String graphDescription)
        {
            _InputTimeBase = timeBase;
            _InputSampleAspectRatio = aspectRatio;
            _InputWidth = size.Width;
            _InputHeight = size.Height;
            _InputPixelFormat = inputPixelFormat;
            _GraphDescription = graphDescription;
            _OutputPixelFormat = outputPixelFormat;

            // The pixel format is written as its integer enum value and each rational as a
            // numerator/denominator pair, for example video_size=1920x1080.
            var args = String.Format(
                "video_size={0}x{1}:pix_fmt={2}:time_base={3}/{4}:pixel_aspect={5}/{6}",
                _InputWidth, _InputHeight, (Int32)_InputPixelFormat,
                _InputTimeBase.Nominator, _InputTimeBase.Denominator,
                _InputSampleAspectRatio.Nominator, _InputSampleAspectRatio.Denominator);

            // The sink parameters are disposed once ConfigureSimpleFilter returns.
            using (var sinkParms = new BufferSinkParams(_OutputPixelFormat))
                ConfigureSimpleFilter("buffer", "buffersink", args, sinkParms);
        }
    }
}
