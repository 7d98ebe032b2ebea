/*
 * Wraps one native video frame plus its position, size, pixel format, sample aspect ratio and an
 * optional owned pixel buffer, and is the image chunk handed to the encoder. Pixel memory comes
 * from one of three sources: an AVBuffer this image allocates, an AVBuffer shared with another
 * image through AddOwner, or a frame pointer passed in from outside. Cloning shares the buffer
 * rather than copying pixels, and helpers wrap the frame as a Bitmap, blend overlays into it, copy
 * pixels between matching images, and print debug dumps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ALBELOR.AV;
using ALBELOR.AV.Graphics;
using ALBELOR.AV.Interop.Codec;
using ALBELOR.AV.Interop.Raw;
using ALBELOR.AV.Interop.Util;
using System.Drawing;
using Codec = ALBELOR.AV.Interop.Codec;
using Util = ALBELOR.AV.Interop.Util;
namespace ALBELOR.AV
{
    public unsafe class AVImage : ChunkBase
    {
            private AVFrame* _Frame;
            private static List< AVImage > ActiveImages;



            #region debugging code

            /// <summary>
            /// Prints a coarse picture of the first plane: one byte every 24 columns and every 48
            /// rows, mapped to five characters by dividing by 52, so 0 to 51 gives a space and 208
            /// to 255 gives '#'. Compressed frames are refused.
            /// </summary>
            public void Dump()
            {
                if (CodecID != AVCodecID.AV_CODEC_ID_NONE)
                    System.Diagnostics.Debug.WriteLine("cannot dump compressed frame " + CodecID.ToString());
                else
                {
                    StringBuilder sb = new StringBuilder();
                    byte* line = (byte*)this.Frame->data[0];
                    int dx = 24;
                    int dy = 48;
                    int step = Frame->linesize[0] * dy;
                    int width = this.Size.Width;
                    int height = this.Size.Height;

                    for (int y = 0; y < height; y += dy)
                    {
                        byte* d = line;
                        for (int x = 0; x < width; x += dx)
                        {
                            sb.Append(" .-+#"[(*d) / 52]);

                            d += dx;
                        }

                        sb.Append(Environment.NewLine);
                        line += step;
                    }

                    Console.Write(sb.ToString());

                }


            }
            #endregion

            /// <summary>
            /// Multiplies width by the pixel aspect numerator and height by its denominator, then
            /// reduces. For example 720x576 with pixel aspect 16/15 gives 11520/8640, which reduces
            /// to 4/3.
            /// </summary>
            public static AVRational GetDisplayAspectRatio(Size size, AVRational pixelAspect)
            {
                var ar1 = new AVRational(
                    size.Width * pixelAspect.Nominator,
                    size.Height * pixelAspect.Denominator);
                var ar2 = ar1.Reduce();
                return ar2;

            }


            /// <summary>
            /// Throws unless size and pixel format match exactly, since the copy uses the source's
            /// size and format for both frames.
            /// </summary>
            public void CopyPixelsFrom(AVImage source)
            {
                if (source.Size != Size || source.PixelFormat != PixelFormat)
                    throw new Exception("cannot copy non matching images");

                VideoFilter.Copy(source.Frame, this.Frame, source.Size, source.PixelFormat);
            }


            public Point Location;
            public Size CanvasSize;
            public Size Size;
            private AVPixelFormat _PixelFormat;

            private AVRational _SampleAspectRatio;
            /// <summary>
            /// Copies timing only: position, length and time base.
            /// </summary>
            public void CopyPositionFrom(AVImage source)
            {
                PositionInUnits = source.PositionInUnits;
                LengthInUnits = source.LengthInUnits;
                TimeBase = source.TimeBase;
            }
            public bool IsValid { get { return Frame != null; } }
            static AVImage()
            {
                ActiveImages = new List<AVImage>();
            }

            private static  object ShowMemoryUsage ()
            {
            while(true)
            {
                System.Threading.Thread.Sleep(3000);

                System.Diagnostics.Debug.WriteLine("avimages:" + ActiveImages.Count.ToString());
            }
            }
            private static void AddImage(AVImage image)
            {
            }
            private static void RemoveImage(AVImage image)
            {
            }
            

            
            /// <summary>
            /// The raw native frame; it may be null, which IsValid reports.
            /// </summary>
            public AVFrame* Frame { get { return _Frame; } set { _Frame = value; } }
            public AVPixelFormat PixelFormat { get { return _PixelFormat; } set { _PixelFormat = value; } }
            public AVRational SampleAspectRatio
            {
                get { return _SampleAspectRatio; }
                set { _SampleAspectRatio = value; }
            }
            /// <summary>
            /// Disposes the image and clears the caller's variable; a null reference is left as it
            /// is.
            /// </summary>
            public static void Release(ref AVImage image)
            {
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
            }
            public AVCodecID CodecID = AVCodecID.AV_CODEC_ID_NONE;
            public int MemoryAlignment = 16;
           
            private AVImage():base()
            {
                AddImage(this);
            }

            public AVImage(AVImage original):this()
            {
                DuplicateFrom(original);
            }
            public override IChunk Clone()
            {
                return new AVImage(this);
            }
            /// <summary>
            /// Disposes current data first, then copies the descriptive fields and takes a
            /// reference to the original's pixels rather than a copy.
            /// </summary>
            internal void DuplicateFrom(AVImage original)
            {
                Dispose();//prepare for new data

                Info = "dupof " + original.Info;
                Disposed = original.Disposed;
                Size = original.Size;
                Location = original.Location;
                CanvasSize = original.CanvasSize;
                PixelFormat = original.PixelFormat;
                CodecID = original.CodecID;
                SampleAspectRatio = original.SampleAspectRatio;
                Immutable = original.Immutable;


                DuplicateBufferReferenceAndSetupFrame(original);

                CopyPositionFrom(original);

            }

            /// <summary>
            /// With an AVBuffer the image becomes a co-owner and gets a fresh frame whose struct is
            /// copied from the original, so its plane pointers point into the shared buffer.
            /// Without one the native frame is cloned with av_frame_clone. A disposed original
            /// throws.
            /// </summary>
            protected void  DuplicateBufferReferenceAndSetupFrame(AVImage original)
            {
                if (original.Disposed)
                    throw new Exception("cannot copy from disposed original " + original.ToString());
                AVBuffer buffer = original._Buffer;
                if (buffer != null)
                {
                    _Buffer = buffer.AddOwner(this);
                    AllocateFrame();
                    *this.Frame = *original.Frame;
                }
                else
                    this.Frame = Interop.Lib.av_frame_clone(original.Frame);

            }
            private System.Drawing.Bitmap _TemporaryBitmap;
            /// <summary>
            /// Created once and cached; only BGRA images qualify. The Bitmap is built on the
            /// frame's first plane and stride, so it uses the frame memory and depends on it
            /// staying alive.
            /// </summary>
            public System.Drawing.Bitmap TemporaryBitmap
            {
                get
                {
                    if (_TemporaryBitmap == null)
                    {
                        if (PixelFormat != AVPixelFormat.AV_PIX_FMT_BGRA)
                            throw new Exception ("image has pixelformat " + PixelFormat.ToString() + "  but temporarybitmap needs " + AVPixelFormat.AV_PIX_FMT_BGRA.ToString());

                        _TemporaryBitmap = new Bitmap(Size.Width, Size.Height, Frame->linesize[0], System.Drawing.Imaging.PixelFormat.Format32bppArgb, Frame->data[0]);
                        
                    }

                    return _TemporaryBitmap;
                }
            }
 


            /// <summary>
            /// Allocates pixel memory straight away.
            /// </summary>
            public AVImage(Size size, AVPixelFormat pixelformat):this (size,pixelformat,true)
            {
            }


            /// <summary>
            /// Sets only position and time base, with no frame or buffer.
            /// </summary>
            public AVImage(long pos, AVRational timeBase)
                : base(pos, timeBase)
            { 
            }


            public AVImage(Size size, AVPixelFormat pixelformat, bool allocate)
                : this()
            {
                Size = size;
                PixelFormat = pixelformat;
                if (allocate)
                    this.Allocate();
            }


            public AVImage(Size size, AVPixelFormat pixelformat, AVRational sampleAspectRatio)
                : this(size, pixelformat, sampleAspectRatio, Point.Empty)
            {


            }
            public AVImage(Size size, AVPixelFormat pixelformat, AVRational sampleAspectRatio, Point location)
                : this()
            {
                this.Size = size;
                this.Location = location;
                PixelFormat = pixelformat;
                Allocate();
                SampleAspectRatio = sampleAspectRatio;
            }

            public bool Interlaced
            {
               get
               { return (Frame->interlaced_frame != 0); }
                // Setting true also marks the top field as first; setting false clears both flags.
                set
                { Frame->interlaced_frame = value ? 1 : 0; 
                    Frame->top_field_first = value ? 1 : 0; }

            }

            /// <summary>
            /// Adopts the given frame pointer without allocating a buffer, taking size, pixel
            /// format, pts and sample aspect ratio from it; HasBuffer stays false.
            /// </summary>
            public AVImage(ALBELOR.AV.Interop.Codec.AVFrame* frame, AVRational timeBase)
                : this()
            {
                Frame = frame;
                Size = new Size(frame->width, frame->height);
                PixelFormat = frame->PixelFormat;

                this.PositionInUnits = frame->pts;
                this.TimeBase = timeBase;

                _SampleAspectRatio = frame->sample_aspect_ratio;
            }
            /// <summary>
            /// A second call throws instead of replacing the existing frame.
            /// </summary>
            public void AllocateFrame()
            {
                if (_Frame != null)
                {
                    throw new Exception("cannot reallocate frame on avimage");
                }

                Frame = ALBELOR.AV.Interop.Lib.av_frame_alloc();
                if (Frame == null)
                    throw new Exception("cannot alloc frame");
            }

            public bool HasBuffer { get { return _Buffer != null; } }

            /// <summary>
            /// Refuses to replace a buffer already set.
            /// </summary>
            public void SetBuffer(AVBuffer buffer)
            {
                if (_Buffer != null)
                    throw new Exception("cannot overwrite buffer in image");
                _Buffer = buffer;

            }
            /// <summary>
            /// Sizes the buffer with PictureBufferSize for the current size, format and alignment,
            /// so Size and PixelFormat must be set first; the allocation time is recorded.
            /// </summary>
            public new void Allocate()
            {
                int bufferSize = this.PictureBufferSize;

                _Buffer = new AVBuffer(bufferSize, this);
                if (_Buffer == null)
                    throw new Exception("cannot allocate buffer");

                AllocatedTime = DateTime.UtcNow;
                LinkToBuffer((IntPtr)_Buffer, MemoryAlignment);
            }

            private DateTime AllocatedTime;


            /// <summary>
            /// Recomputed on every read from the current format, size and MemoryAlignment (16 by
            /// default).
            /// </summary>
            public int PictureBufferSize { get { return ALBELOR.AV.Interop.Lib.av_image_get_buffer_size(PixelFormat, Size.Width, Size.Height, MemoryAlignment); } }

            private static void DumpIntPtrArray(ALBELOR.AV.Interop.IntPtrArray8  intPtrArray8,int count)
            {
                for (int i = 0; i < count; i++)
                    System.Diagnostics.Debug.Write(" " +i+":"+ intPtrArray8[i].ToString());
            }
            private static void DumpIntArray(ALBELOR.AV.Interop.IntArray8 intArray, int count)
            {
                for (int i = 0; i < count; i++)
                    System.Diagnostics.Debug.Write(" " +i+ ":"+intArray[i].ToString());
            }
            /// <summary>
            /// Writes format, buffer size, and the first three plane pointers and line sizes to
            /// debug output.
            /// </summary>
            public void DumpInfo()
            {
                System.Diagnostics.Debug.WriteLine("format:" + PixelFormat.ToString() + " bufsize:" + PictureBufferSize + " size:" + Size.ToString());
                DumpIntPtrArray(Frame->data, 3);
                System.Diagnostics.Debug.WriteLine("");
                DumpIntArray(Frame->linesize, 3);
                System.Diagnostics.Debug.WriteLine("");
            }

            #region filtering

            internal void Overlay(AVImage overlay, int alpha)
            {
                Rectangle r = new Rectangle(overlay.Location, overlay.Size);
                // The whole overlay must fit inside the image; Right and Bottom are exclusive and
                // may equal the size, and an overlay reaching past the image is skipped silently.
                if (r.Left < 0 || r.Right > Size.Width || r.Top < 0 || r.Bottom > Size.Height)
                     return;
                // This image's frame is passed both as the base and as the destination, so the
                // overlay is blended in place at its Location with the given alpha.
                VideoFilter.Overlay(this.Frame, overlay.Frame, this.Frame, overlay.Size.Width, overlay.Size.Height, overlay.Location.X,overlay.Location.Y, alpha);
            }


            #endregion filtering

            /// <summary>
            /// True for an owned or shared buffer, or for an adopted frame whose first plane
            /// pointer is set.
            /// </summary>
            public bool HasData { get { return (_Buffer != null) || (Frame!=null && Frame->data[0] != IntPtr.Zero); } }



        }
    }
