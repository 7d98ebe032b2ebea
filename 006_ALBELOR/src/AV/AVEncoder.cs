/*
 * Encodes video and audio into an output container through the wrapped native media library, or
 * stream-copies packets from an existing video stream. Callers append chunks (images or sample
 * blocks); with Threaded set, a clone of each chunk is queued and a background thread encodes it,
 * otherwise the chunk is encoded on the calling thread. Video setup picks a stream-copy path when
 * RawInputVideoStream was set beforehand, and WritePacket rescales copied packets into the output
 * stream's time base. Dispose runs Close once: it drains the queue, flushes both encoders, writes
 * the trailer, and frees native contexts and buffers in that order.
 */
using System;
using System.Text;
using ALBELOR.AV;
using ALBELOR.AV.Interop;
using ALBELOR.AV.Interop.Codec;
using ALBELOR.AV.Interop.Format;
using ALBELOR.AV.Interop.Util;
namespace ALBELOR.AV
{
    public unsafe partial class AVEncoder : IAVEncoder, IDisposable
    {
        #region fields
        /// <summary>
        /// Planar YUV 4:2:0 is the default video output format; the alpha variant adds a fourth
        /// plane for sources that carry transparency.
        /// </summary>
        public const AVPixelFormat DefaultVideoPixelFormat = AVPixelFormat.AV_PIX_FMT_YUV420P;
        public const AVPixelFormat DefaultVideoWithAlphaPixelFormat = AVPixelFormat.AV_PIX_FMT_YUVA420P;
        /// <summary>
        /// BGRA is the native byte order of a GDI+ 32bpp ARGB bitmap, so frames in this format can
        /// be wrapped as a Bitmap without reordering bytes.
        /// </summary>
        public const AVPixelFormat DefaultBitmapPixelFormat = AVPixelFormat.AV_PIX_FMT_BGRA;
        public const System.Drawing.Imaging.PixelFormat DefaultDrawingPixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;

        /// <summary>
        /// Two MiB, that is 2 * 1024 * 1024 = 2097152 bytes.
        /// </summary>
        private const int OUTPUTBUFFERSIZE = 2*1024 * 1024;
        private const long MAXVOBSIZE = 1048576000L;

        private AVOutputFormat* _OutputFormat;
        private AVFormatContext* _OutputFormatCtx;
        private AVIOContext* _IOContext;
        private AVCodecContext* _VideoCodecCtx;
        private AVCodecContext* _AudioCodecCtx;
        private AVStream* _VideoStream;
        private AVStream* _AudioStream;
        private IntPtr _VideoBuffer;
        private string _FilePath;
        private IOManager _Manager;
        private Target _Target;
        /// <summary>
        /// Set this before the video context is initialised to switch from encoding images to
        /// copying packets from that stream.
        /// </summary>
        public AVStream* RawInputVideoStream;
        #endregion

        #region properties

        public AVCodecContext* VideoCodecContext
        {
            get { return _VideoCodecCtx; }
        }
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
        }

        /// <summary>
        /// Asks the file system for the current length of the file at _FilePath, so it counts only
        /// what has reached disk; FileInfo.Length throws if the file does not exist yet.
        /// </summary>
        public long BytesWritten
        {
            get
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(_FilePath);
                return fi.Length;
            }
        }

        public bool DebugMode = false;

        private int BytesPerFrame;
        private AVSampleFormat SampleFormat;
        private bool HasAudioData;
        private bool WroteAtLeastOneAudioPacket = false;
        private AVBuffer _ConvertBuffer;

        public bool UseAudio = false;
        private int NextStreamID;
        private long _LastPTS;
        private AVImageConverter _Converter;


        #endregion

        #region private methods
        /// <summary>
        /// Returns the current counter and then increments it, so the first call yields 0 (the
        /// field's default), the next 1, and so on.
        /// </summary>
        private int GetNextAvailableStreamID()
        {
            return NextStreamID++;
        }
        
        /// <summary>
        /// The choice depends only on whether RawInputVideoStream is non-null when this runs.
        /// </summary>
        private void InitVideoContext()
        {
            _VideoCodecCtx = null;
            bool stream = (RawInputVideoStream!=null);

            if (stream)
                InitRawOutputStream();
            else
                InitVideoContextNormal();        
        }

        /// <summary>
        /// Builds an output stream whose codec parameters are copied from the input stream, so
        /// packets can be written unchanged through WritePacket.
        /// </summary>
        private void InitRawOutputStream()
        {
            var codecCtx_v = RawInputVideoStream->codec;
            var codec_v = codecCtx_v->codec;

            AVStream* videoStream = Lib.avformat_new_stream(_OutputFormatCtx, codec_v);

            AVCodecContext* videoCodecCtx = videoStream->codec;
            int ret = Lib.avcodec_copy_context(videoCodecCtx, codecCtx_v);
            Lib.CheckAVError(ret, "error copying codec context");
            videoStream->id = GetNextAvailableStreamID();

            videoStream->sample_aspect_ratio = codecCtx_v->sample_aspect_ratio;

            // The input's real frame rate is used for both the real and the average rate of the
            // output stream.
            var tb = RawInputVideoStream->r_frame_rate;
            videoStream->r_frame_rate = tb;
            videoStream->avg_frame_rate = tb;

            // Containers that want codec extradata in their header get the global-header flag on
            // the copied context before the header is written.
            if ((_OutputFormatCtx->oformat->flags & Lib.AVFMT_GLOBALHEADER) != 0)
                videoCodecCtx->flags |= CODEC_FLAG.GLOBAL_HEADER;

            this._VideoStream = videoStream;
        }
        



        /// <summary>
        /// Returns at once when no output context exists, and the last step sets it to null, so a
        /// second call does nothing.
        /// </summary>
        private void Close()
        {
            if (_OutputFormatCtx == null) return;

            // The queue is finished and emptied first so that every chunk already handed to the
            // background thread is encoded before the encoders are flushed below.
            if (_Queue != null)
            {
                _Queue.FinishEnqueue();
                _Queue.WaitTilEmpty();
                _Queue.Dispose();
                _Queue = null;
            }
            if (_Converter != null)
            {
                _Converter.Dispose();
                _Converter = null;
            }


            // The null video frame is passed in a loop that runs while EncodeAVideoFrame returns
            // true; the audio path gets a null sample block and is then looped the same way.
            while (EncodeAVideoFrame(null, false)) { }

            AppendAudioSamples(null, 0);
            while (EncodeAudioFrame(IntPtr.Zero, 0)) { }

            // The trailer is written only after both flush loops and before the codec contexts are
            // closed; errors here and in CloseContext are checked with the extra true argument.
            var av_write_trailer_result = Lib.av_write_trailer(_OutputFormatCtx);
            Lib.CheckAVError(av_write_trailer_result, "error writing trailer",true);

            CloseContext(_VideoCodecCtx, "error closing video codec context");
            CloseContext(_AudioCodecCtx, "error closing audio codec context");

            IOManager.CloseIOContext(ref _IOContext);
            // When an IOManager exists it is disposed in place of freeing the format context
            // directly.
            if (_Manager != null)
            {
                _Manager.Dispose();
                _Manager = null;
            }
            else
                Lib.avformat_free_context(_OutputFormatCtx);
            _OutputFormatCtx = null;

            Lib.av_free(_VideoBuffer);
            if (_ConvertBuffer != null)
                _ConvertBuffer.Dispose();

            Lib.av_free(_AudioFrameBuffer);
            Lib.av_fifo_free(_AudioFIFO);

            System.Diagnostics.Debug.WriteLine("encoder " + _FilePath + " written frames " + this.VideoFrameCount + " " + this.FramesPerSecond + " fps");
        }

        /// <summary>
        /// Skips a null context, so streams that were never set up (for example no audio) are
        /// ignored.
        /// </summary>
        private static void CloseContext(AVCodecContext* context, string message)
        {
            if (context != null)
            {
                var avcodec_close_result = Lib.avcodec_close(context);
                Lib.CheckAVError(avcodec_close_result, message,true);
            }
        }

        #endregion

        #region bg encoding

        private ChunkQueue<IChunk> _Queue;
        public bool Threaded;

        /// <summary>
        /// In threaded mode the queue and its thread are created lazily on the first call, and a
        /// clone is enqueued so the caller may keep or dispose its own chunk; the worker disposes
        /// the clone after encoding it. Null chunks are never passed on in either mode.
        /// </summary>
        public void AppendChunk(IChunk chunk)
        {
            if (Threaded)
            {
                if (_Queue == null)
                    StartQueue();

                if ((chunk is AVImage) && ((AVImage)chunk).Frame == null)
                {
                    System.Diagnostics.Debug.WriteLine("null image frame in appendchunk");
                }

                if (chunk != null)
                    _Queue.Enqueue(chunk.Clone());
            }
            else
            {
                if (chunk != null)
                    AppendChunkInternal(chunk);
            }
        }

        private void StartQueue()
        {
            _Queue = new ChunkQueue<IChunk>();
            Sys.Tools.StartBackgroundThread("encoder start queue " + this.ToString(), EncodeThreaded);

        }

        /// <summary>
        /// Runs until Dequeue returns null, then the thread exits.
        /// </summary>
        private void EncodeThreaded()
        {
            while (true)
            {
                IChunk c = null;

                c = _Queue.Dequeue();
                if (c == null)
                    return;

                AppendChunkInternal(c);
                c.Dispose();
            }
        }

        /// <summary>
        /// Combines the hash code with the file path and target size and pixel aspect when they are
        /// set, which names the background thread uniquely.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("encoder " + this.GetHashCode().ToString());
            
            if (_FilePath != null)
                sb.Append(" " + _FilePath);

            if (_Target != null)
                sb.Append(" " + _Target.Size.ToString() + " " + _Target.PixelAspect.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Images go to the video path and sample blocks to the audio path with their byte length;
        /// other chunk types are ignored.
        /// </summary>
        private void AppendChunkInternal(IChunk chunk)
        {
            if (chunk is AVImage)
                AppendImage((AVImage)chunk);
            else if (chunk is AVSamples)
            {
                AVSamples samples = (AVSamples)chunk;
                AppendAudioSamples(samples.Samples, samples.LengthInBytes);
            }
        }

        #endregion

        #region copy meta

        /// <summary>
        /// Copies position, length, time base, sample aspect ratio and the native pts, but no
        /// pixels.
        /// </summary>
        private static void CopyImportantMetaData(AVImage source, AVImage dest)
        {
            //copy important meta data
            dest.CopyPositionFrom(source);
            dest.SampleAspectRatio = source.SampleAspectRatio;
            (*dest.Frame).pts = (*source.Frame).pts;
        }
        #endregion
        #region performance

        private int _VideoFrameCount=0;
        private long NextFrameNo;
        public int VideoFrameCount { get { return _VideoFrameCount; } }
        private DateTime StartTime;
        private DateTime LastTime;
        /// <summary>
        /// Divides frames by seconds since StartTime; a zero span counts as one second to avoid
        /// dividing by zero. For example 250 frames after 10 s give 25.
        /// </summary>
        public double FramesPerSecond
        {
            get
            {
                var span = DateTime.UtcNow - StartTime;
                var secs = span.TotalSeconds;
                if (secs == 0) secs = 1;
                return VideoFrameCount / secs;
            }
        }





        #endregion

        #region audio

        /// <summary>
        /// Two bytes per 16-bit sample times the channel count, so stereo gives 4 bytes per sample
        /// frame.
        /// </summary>
        public int BytesPerSampleWithChannels { get { return 2 * _AudioCodecCtx->channels; } }
        public AVChannelLayout ChannelLayout { get { return _AudioCodecCtx->channel_layout; } }

        private IntPtr _AudioFIFO;
        private IntPtr _AudioFrameBuffer;
        

        public long AudioByteCount = 0;

        #endregion
        #region float conversion


        /// <summary>
        /// Converts packed 16-bit samples to float in the range -1..1 that float codecs take. For
        /// example, a 4096-byte line gives 2048 samples and an 8192-byte float buffer.
        /// </summary>
        private void ConvertToFloat(AVFrame* frame)
        {
            //converts to float
            int nb = (frame->linesize[0] / 2);
            // Each float takes 4 bytes, so the float buffer is twice the size of the 16-bit line.
            int l2 = nb * 4;
            AllocateConvertBuffer(l2);

            short* source = (short*)frame->data[0];
            short* s = source;
            float* outbuf = (float*)_ConvertBuffer.Buffer;
            float* o = outbuf;
            int c = nb;

            while (c-- > 0)
            {
                *o = (*s) / 32768f;
                s++;
                o++;
            }

            // The frame now points into the encoder's shared convert buffer, so its data stays
            // valid only until the next conversion reuses or enlarges that buffer.
            frame->data[0] = (IntPtr)outbuf;
            frame->linesize[0] = l2;
        }

        /// <summary>
        /// De-interleaves packed 16-bit samples in place. Channel c's samples, found at every
        /// channels-th short starting at offset c, are gathered into block c of the convert buffer,
        /// which is then copied back over the source. For stereo with 1024 samples, channel 1
        /// starts 1024 shorts in and each plane's linesize becomes 2048 bytes.
        /// </summary>
        private void ConvertToPlanar(AVFrame* frame)
        {
            int l1 = frame->linesize[0];


            AllocateConvertBuffer(l1);

            short* source = (short*)frame->data[0];

            short* s;


            int channels = _AudioCodecCtx->channels;
            int samples = frame->nb_samples;

            for (int c = 0; c < channels; c++)
            {

                s = source + c;
                short* o2;

                o2 = ((short*)_ConvertBuffer.Buffer) + (c * samples);

                for (int i = 0; i < samples; i++)
                {
                    *o2 = *s;
                    s += channels;
                    o2++;
                }
            }


            // The copy back moves linesize[0] bytes, so the source line has to hold channels *
            // nb_samples shorts for the planes set up below to be complete.
            Lib.MemCopy((byte*)source, (byte*)_ConvertBuffer.Buffer, l1);

            int l2 = samples * 2;
            for (int c = 0; c < channels; c++)
            {
                frame->data[c] = (IntPtr)(source + c * samples);
                frame->linesize[c] = l2;
            }
             


        }

        /// <summary>
        /// The buffer only grows; a smaller request keeps the larger buffer already held.
        /// </summary>
        private void AllocateConvertBuffer(int byteCount)
        {
            if (_ConvertBuffer == null)
                _ConvertBuffer = new AVBuffer(byteCount, this);
            else if (_ConvertBuffer.Length < byteCount)
                _ConvertBuffer.Length = byteCount;// get new room, does not preserve content by default
        }

        #endregion

        #region IDisposable Members
        private bool _Disposed;

        public void Dispose()
        {
            if (!_Disposed)
            {
                this.Close();
                _Disposed = true;
            }
        }
        #endregion

        public bool ManualTimestamps = false;
        /// <summary>
        /// 1048576000 bytes; LimitReached turns true once the file on disk is larger.
        /// </summary>
        private long MaxBytesAllowed = 1048576000; //1000 Mb
        
        public bool LimitReached
        {
            get { return this.BytesWritten>MaxBytesAllowed; }
        }

        public void Finish()
        {
            AppendChunk(null);
        }

       /// <summary>
       /// Copies one compressed packet into the video stream, shifting timestamps by firstPTS and
       /// rescaling them from inputTimeBase to the stream's time base. For example with input base
       /// 1/90000, stream base 1/25, pts 93600 and firstPTS 3600, the 90000 remaining ticks become
       /// pts 25.
       /// </summary>
       public void WritePacket(AVPacket inputPacket, AVRational inputTimeBase, long firstPTS)
        {
            AVPacket packet = new AVPacket();
            Lib.av_init_packet(&packet);

            if (inputPacket.pts != Lib.AV_NOPTS_VALUE)
                packet.pts = Lib.av_rescale_q(inputPacket.pts - firstPTS, inputTimeBase, _VideoStream->time_base);
            else
                packet.pts = Lib.AV_NOPTS_VALUE;

            // A missing input dts is written as 0, while a missing pts stays unset.
            if (inputPacket.dts == Lib.AV_NOPTS_VALUE)
                packet.dts = 0;
            else
                packet.dts = Lib.av_rescale_q(inputPacket.dts - firstPTS, inputTimeBase, _VideoStream->time_base);


            packet.duration = (int)Lib.av_rescale_q(inputPacket.duration, inputTimeBase, _VideoStream->time_base);
            packet.flags = inputPacket.flags;
            // Only the payload pointer and size are assigned, so the bytes themselves are not
            // copied here.
            packet.data = inputPacket.data;
            packet.size = inputPacket.size;
            packet.stream_index = _VideoStream->index;

            int ret = Lib.av_interleaved_write_frame(_OutputFormatCtx, &packet);
            Lib.CheckAVError(ret, "append raw frame");
        }
    }
}
