/*
 * Applies per-pixel operations directly to the byte planes of video frames: table lookups for
 * fades and tone curves, histograms, weighted blends of two frames, clipped overlays, plane copies
 * that can skip lines and columns, and fills. Most routines assume 8-bit planar YUV with 4:2:0
 * chroma, so plane 0 is handled at full size and planes 1 and 2 at half height, and at half width
 * where a width is used. Fade gets 256-entry tables from the nested map cache, keyed by a
 * fixed-point factor out of 256 and a midpoint, and passes them to the same row walker that Lookup
 * uses. Blend turns a percentage into two such factors and sends each plane to either a
 * four-bytes-at-a-time mixer or a per-byte mixer, depending on its width. The Copy and Fill entry
 * points choose plane counts, heights and chroma offsets for each format, then hand the work to
 * CopyPlane and FillPlane.
 */
using ALBELOR.AV.Interop;
using ALBELOR.AV.Interop.Codec;
using ALBELOR.AV.Interop.Filter;
using ALBELOR.AV.Interop.Format;
using ALBELOR.AV.Interop.Util;
using ALBELOR.Base.Logging;
using ALBELOR.Sys;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ALBELOR.AV
{
    public partial class VideoFilter
    {
        private partial class MapCacheEntry : IComparable<MapCacheEntry>
        {
            /// <summary>
            /// Shared store of entries, read and written only inside the lock taken in GetEntryFor.
            /// </summary>
            private static Dictionary<MapCacheEntry, MapCacheEntry> Maps = new Dictionary<MapCacheEntry, MapCacheEntry>();

            /// <summary>
            /// Fixed-point gain where 256 leaves values unchanged; each table entry scales its
            /// value's distance from MidPoint by Faktor/256.
            /// </summary>
            private int Faktor;
            private int MidPoint;

            /// <summary>
            /// One entry for every possible 8-bit sample value, so any byte read from a plane is a
            /// valid index.
            /// </summary>
            private const int MapLength = 256;

            private unsafe byte* _ByteMap = null;
            private unsafe int* _IntMap = null;
            private byte[] _Map = null;
            private unsafe ushort* _UShortDoubleMap = null;

            public static byte[] GetMap(int faktor, int midpoint)
            {

                // The table itself is not built here; it is built on the first read of the entry's
                // Map property.
                var e = MapCacheEntry.GetEntryFor(faktor, midpoint);
                return e.Map;
            }

            public static unsafe int* GetIntMap(int faktor, int midpoint)
            {
                var e = MapCacheEntry.GetEntryFor(faktor, midpoint);
                return e.IntMap;
            }

            public static unsafe byte* GetByteMap(int faktor, int midpoint)
            {
                var e = MapCacheEntry.GetEntryFor(faktor, midpoint);
                return e.ByteMap;
            }

            public static MapCacheEntry GetEntryFor(int faktor, int midpoint)
            {
                // A new probe entry is built on every call and is only kept when the dictionary
                // lookup finds nothing for it.
                var c = new MapCacheEntry() { Faktor = faktor, MidPoint = midpoint };
                MapCacheEntry e;
                lock (Maps)
                {
                    if (!Maps.TryGetValue(c, out e))
                    {
                        e = c;
                        // The probe is stored as both key and value, so a later lookup that finds
                        // this key returns this same instance.
                        Maps.Add(c, e);
                    }
                }

                return e;
            }

            public byte[] Map
            {
                get
                {
                    // The first check runs without the lock so repeated reads stay cheap; the
                    // second check inside the lock stops two threads from both building the table.
                    if (_Map == null)
                    {
                        lock (this)
                        {
                            if (_Map == null)
                            {
                                // The table is filled in a local array and only then assigned to
                                // _Map, so a reader that passes the unlocked check never sees a
                                // partly filled table.
                                var map = new byte[MapLength];
                                // Each value becomes MidPoint + ((Faktor*(i-MidPoint))>>8), cast
                                // to a byte. With Faktor 128 and MidPoint 128, i=0 gives
                                // (128*-128)>>8 = -64, so 64, and i=255 gives (128*127)>>8 = 63,
                                // so 191. The shift rounds negative products toward minus
                                // infinity, and the byte cast keeps only the low 8 bits of any
                                // result outside 0..255.
                                for (int i = 0; i < MapLength; i++)
                                    map[i] = (byte)(((Faktor * (i - MidPoint)) >> 8) + MidPoint);
                                _Map = map;
                            }
                        }
                    }
                    return _Map;
                }
            }

            public int CompareTo(MapCacheEntry other)
            {
                // Each comparison puts the other entry's value first, so entries sort by Faktor
                // descending, then by MidPoint descending.
                var i = other.Faktor.CompareTo(Faktor);
                if (i == 0)
                    i = other.MidPoint.CompareTo(MidPoint);
                return i;
            }

            public override int GetHashCode()
            {
                // Combines the two keys with XOR, so for example (3,5) and (5,3) get the same
                // hash.
                return Faktor ^ MidPoint;
            }

            private int ScaledValue(int i)
            {
                // Same formula as each Map element, but without the byte cast.
                return ((Faktor * (i - MidPoint)) >> 8) + MidPoint;
            }
        }

        /// <summary>
        /// Index of the alpha plane, which Copy copies for YUVA420P frames.
        /// </summary>
        public const int AlphaPlane = 3;

        private const int MaxAlpha = 255;
        private const int MaxScale = 100;

        /// <summary>
        /// Weights and factors are fixed-point with 8 fractional bits: 256 stands for 1.0, and
        /// products are shifted right by this amount.
        /// </summary>
        private const int ScaleFactorShift = 8;

        public unsafe static void Fade(AVFrame* pSourceFrame, AVFrame* pDestFrame, int height, int percent, int lumamidpoint, int chromamidpoint)
        {
            // The percentage becomes a factor out of 256, truncated. 50 gives 12800/100 = 128; 100
            // gives 256 and an identity table; 0 gives a table where every entry equals the
            // midpoint.
            int factor = (percent << ScaleFactorShift) / MaxScale;

            // Luma is pulled toward lumamidpoint over all height rows of plane 0.
            var ymap = MapCacheEntry.GetMap(factor, lumamidpoint);
            LookupPlane(pSourceFrame, pDestFrame, 0, height, ymap);

            // One chroma table serves both planes 1 and 2, each height/2 rows tall, which is the
            // 4:2:0 chroma height.
            var cmap = MapCacheEntry.GetMap(factor, chromamidpoint);
            LookupPlane(pSourceFrame, pDestFrame, 1, height / 2, cmap);
            LookupPlane(pSourceFrame, pDestFrame, 2, height / 2, cmap);
        }

        public unsafe static void Lookup(AVFrame* pSourceFrame, AVFrame* pDestFrame, int height, byte[] ymap, byte[] umap, byte[] vmap)
        {
            // Both frames must be YUV420P, because the plane heights below assume half-height
            // chroma.
            if (pSourceFrame->PixelFormat != pDestFrame->PixelFormat || pSourceFrame->PixelFormat != AVPixelFormat.AV_PIX_FMT_YUV420P)
                throw new Exception("lookup expects pixel format 420p only");
            LookupPlane(pSourceFrame, pDestFrame, 0, height, ymap);
            LookupPlane(pSourceFrame, pDestFrame, 1, height / 2, umap);
            LookupPlane(pSourceFrame, pDestFrame, 2, height / 2, vmap);
        }

        /// <summary>
        /// Same as the array overload, but each table is a raw pointer and the caller must supply
        /// 256 readable bytes for it.
        /// </summary>
        public unsafe static void Lookup(AVFrame* pSourceFrame, AVFrame* pDestFrame, int height, byte* ymap, byte* umap, byte* vmap)
        {
            if (pSourceFrame->PixelFormat != pDestFrame->PixelFormat || pSourceFrame->PixelFormat != AVPixelFormat.AV_PIX_FMT_YUV420P)
                throw new Exception("lookup expects pixel format 420p only");
            LookupPlane(pSourceFrame, pDestFrame, 0, height, ymap);
            LookupPlane(pSourceFrame, pDestFrame, 1, height / 2, umap);
            LookupPlane(pSourceFrame, pDestFrame, 2, height / 2, vmap);
        }

        private unsafe static void LookupPlane(AVFrame* pSourceFrame, AVFrame* pDestFrame, int plane, int height, byte* map)
        {
            byte* src = (byte*)pSourceFrame->data[plane];
            byte* dst = (byte*)pDestFrame->data[plane];
            // Rows are walked as one continuous run. Each row converts linesize bytes, padding
            // included, and the destination pointer advances by the source line size, so the
            // destination plane needs the same line size as the source.
            int linesize = pSourceFrame->linesize[plane];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < linesize; j++)
                    *dst++ = map[*src++];
            }
        }

        private unsafe static void LookupPlane(AVFrame* pSourceFrame, AVFrame* pDestFrame, int plane, int height, byte[] map)
        {
            byte* src = (byte*)pSourceFrame->data[plane];
            byte* dst = (byte*)pDestFrame->data[plane];
            // Indexing the array is range-checked by the runtime, but a source byte is at most
            // 255, so a 256-entry table always covers it.
            int linesize = pSourceFrame->linesize[plane];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < linesize; j++)
                    *dst++ = map[*src++];
            }
        }

        public unsafe static void Histogram(AVFrame* pSourceFrame, int height, uint[] ysum, uint[] usum, uint[] vsum)
        {
            // Only YUV420P is accepted, to match the half-height chroma planes counted below.
            if (pSourceFrame->PixelFormat != AVPixelFormat.AV_PIX_FMT_YUV420P)
                throw new Exception("histrogram expects pixel format 420p only");

            HistogramPlane(pSourceFrame, 0, height, ysum);
            HistogramPlane(pSourceFrame, 1, height / 2, usum);
            HistogramPlane(pSourceFrame, 2, height / 2, vsum);

        }

        private unsafe static void HistogramPlane(AVFrame* pSourceFrame, int plane, int height, uint[] sum)
        {
            // zero it
            for (int c = 0; c < 256; c++)
                sum[c] = 0;

            byte* src = (byte*)pSourceFrame->data[plane];
            // Every byte in each row is counted, padding past the visible width included, so the
            // totals add up to linesize times height rather than the pixel count. Each sum array
            // needs at least 256 entries and is cleared on every call, so counts never carry over
            // between frames.
            int linesize = pSourceFrame->linesize[plane];

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < linesize; j++)
                    sum[*src++]++;
            }
        }

        public unsafe static void MixPlaneCalc(AVFrame* sourceA, AVFrame* sourceB, AVFrame* dest, int plane,
            int width, int height, int weight1, int weight2)
        {
            byte* a = (byte*)sourceA->data[plane];
            byte* b = (byte*)sourceB->data[plane];
            byte* d = (byte*)dest->data[plane];

            int a_linesize = sourceA->linesize[plane];
            int b_linesize = sourceB->linesize[plane];
            int d_linesize = dest->linesize[plane];

            // Padding bytes at the end of each row. Adding them after a row moves each pointer to
            // the start of its next row, which lets the three frames have different line sizes.
            int a_diff = a_linesize - width;
            int b_diff = b_linesize - width;
            int d_diff = d_linesize - width;

            // A line size shorter than the width would make each row run into the next one, so the
            // call throws.
            if (a_diff < 0)
                throw new Exception("invalid sourceA linesize " + a_linesize.ToString() + " < " + width.ToString());
            if (b_diff < 0)
                throw new Exception("invalid sourceB linesize " + b_linesize.ToString() + " < " + width.ToString());
            if (d_diff < 0)
                throw new Exception("invalid dest linesize " + d_linesize.ToString() + " < " + width.ToString());

            // Reached only when width is zero or negative, because a positive width with a zero
            // line size has already thrown above.
            if (a_linesize == 0)
                return;

            int y;
            int x;

            // Each output byte is (a*weight1 + b*weight2) >> 8. With weights 128 and 128, a=200
            // and b=100 give (25600+12800)>>8 = 150. If the weights sum to more than 256, the byte
            // cast keeps only the low 8 bits of any result over 255.
            for (y = height; y > 0; y--)
            {
                for (x = width; x > 0; x--)
                {
                    *d++ = (byte)((*a * weight1 + *b++ * weight2) >> ScaleFactorShift);
                    a++;
                }
                a += a_diff;
                b += b_diff;
                d += d_diff;
            }
        }


        public unsafe static void MixPlaneCalcInt(AVFrame* sourceA, AVFrame* sourceB, AVFrame* dest, int plane, int width, int height, int weight1, int weight2)
        {
            int* a = (int*)sourceA->data[plane];
            int* b = (int*)sourceB->data[plane];
            int* d = (int*)dest->data[plane];

            // Line sizes and width are converted from bytes to 32-bit words. Integer division
            // drops any remainder, and MixPlaneFast sends only widths divisible by 4 here.
            var a_linesize = sourceA->linesize[plane] / 4;
            var b_linesize = sourceB->linesize[plane] / 4;
            var d_linesize = dest->linesize[plane] / 4;

            width = width / 4;

            int a_diff = a_linesize - width;
            int b_diff = b_linesize - width;
            int d_diff = d_linesize - width;

            if (a_diff < 0)
                throw new Exception("invalid sourceA linesize " + a_linesize.ToString() + " < " + width.ToString());
            if (b_diff < 0)
                throw new Exception("invalid sourceB linesize " + b_linesize.ToString() + " < " + width.ToString());
            if (d_diff < 0)
                throw new Exception("invalid dest linesize " + d_linesize.ToString() + " < " + width.ToString());

            if (a_linesize == 0)
                return;

            ulong val;

            int y;
            int x;

            for (y = height; y > 0; y--)
            {
                for (x = width; x > 0; x--)
                {
                    val = (ulong)*a;
                    // The four bytes of the word are spread into separate 16-bit lanes of a 64-bit
                    // value, at bits 0, 16, 32 and 48. The masks keep only the low 32 bits, so
                    // sign extension from casting the int has no effect.
                    val = (val & 0xff) | (val & 0xFF00) << 8 | (val & 0xFF0000) << 16 | (val & 0xFF000000) << 24;
                    var val1 = (ulong)*b;
                    val1 = (val1 & 0xff) | (val1 & 0xFF00) << 8 | (val1 & 0xFF0000) << 16 | (val1 & 0xFF000000) << 24;
                    // Each lane is multiplied and summed on its own, peaking at
                    // 255*(weight1+weight2). For percentages 0 to 100, Blend's factors sum to at
                    // most 256 (30% gives 76+179 = 255), so a lane stays at or below 65280 and
                    // never carries into the next lane. The store below takes the high byte of
                    // each lane, which is the lane divided by 256, and packs the four bytes back
                    // into one word in their original order.
                    val = (val * (ulong)weight1 + val1 * (ulong)weight2);

                    *d = (int)((val >> ScaleFactorShift) & 0xff | (val >> (16)) & 0xff00 | (val >> (24)) & 0xff0000 | (val >> (32)) & 0xff000000);

                    d++;
                    a++;
                    b++;
                }
                a += a_diff;
                b += b_diff;
                d += d_diff;
            }
        }



        /// <summary>
        /// Mixes two planes through per-value tables instead of multiplications: each output byte
        /// is weightMapA[a] + weightMapB[b], cast to a byte, so each table needs 256 entries. Row
        /// padding and line size checks work as in MixPlaneCalc.
        /// </summary>
        private unsafe static void MixPlaneLookup(AVFrame* sourceA, AVFrame* sourceB, AVFrame* dest, int plane,
            int width, int height, byte* weightMapA, byte* weightMapB)
        {
            byte* a = (byte*)sourceA->data[plane];
            byte* b = (byte*)sourceB->data[plane];
            byte* d = (byte*)dest->data[plane];

            int a_linesize = sourceA->linesize[plane];
            int b_linesize = sourceB->linesize[plane];
            int d_linesize = dest->linesize[plane];

            int a_diff = a_linesize - width;
            int b_diff = b_linesize - width;
            int d_diff = d_linesize - width;

            if (a_diff < 0)
                throw new Exception("invalid sourceA linesize " + a_linesize.ToString() + " < " + width.ToString());
            if (b_diff < 0)
                throw new Exception("invalid sourceB linesize " + b_linesize.ToString() + " < " + width.ToString());
            if (d_diff < 0)
                throw new Exception("invalid dest linesize " + d_linesize.ToString() + " < " + width.ToString());

            if (a_linesize == 0)
                return;

            int y;
            int x;

            for (y = height; y > 0; y--)
            {
                for (x = width; x > 0; x--)
                {
                    *d++ = (byte)(weightMapA[*a] + weightMapB[*b++]);
                    a++;
                }
                a += a_diff;
                b += b_diff;
                d += d_diff;
            }
        }

        private unsafe static void MixPlaneU(AVFrame* sourceA, AVFrame* sourceB, AVFrame* dest, int plane,
            int width, int height, ushort* weightMapA, ushort* weightMapB)
        {
            // Works in 16-bit units. Width and line sizes are halved from bytes to ushorts, and
            // each unit indexes the weight tables directly, so each table needs 65536 entries and
            // results are computed per byte pair rather than per byte.
            width = width / 2;
            ushort* a = (ushort*)sourceA->data[plane];
            ushort* b = (ushort*)sourceB->data[plane];
            ushort* d = (ushort*)dest->data[plane];

            int a_linesize = sourceA->linesize[plane] / 2;
            int b_linesize = sourceB->linesize[plane] / 2;
            int d_linesize = dest->linesize[plane] / 2;

            int a_diff = a_linesize - width;
            int b_diff = b_linesize - width;
            int d_diff = d_linesize - width;

            if (a_diff < 0)
                throw new Exception("invalid sourceA linesize " + a_linesize.ToString() + " < " + width.ToString());
            if (b_diff < 0)
                throw new Exception("invalid sourceB linesize " + b_linesize.ToString() + " < " + width.ToString());
            if (d_diff < 0)
                throw new Exception("invalid dest linesize " + d_linesize.ToString() + " < " + width.ToString());

            if (a_linesize == 0)
                return;

            int y;
            int x;

            for (y = height; y > 0; y--)
            {
                for (x = width; x > 0; x--)
                {
                    *d++ = (ushort)(weightMapA[*a] + weightMapB[*b++]);
                    a++;
                }
                a += a_diff;
                b += b_diff;
                d += d_diff;
            }
        }


        public unsafe static void Blend(AVFrame* sourceA, AVFrame* sourceB, AVFrame* destination, int width, int height, int blendpercent)
        {
            // blendpercent is sourceA's share. 30 gives factor1 = 7680/100 = 76 and factor2 =
            // 17920/100 = 179. Truncation can make the factors sum to 255 instead of 256, so
            // mixing two full-scale 255 samples gives (255*255)>>8 = 254.
            var factor1 = (blendpercent << ScaleFactorShift) / 100;
            var factor2 = (((100 - blendpercent) << ScaleFactorShift) / 100);

            // Planes 1 and 2 get half the width and half the height, so all three frames are
            // treated as 4:2:0 planar.
            MixPlaneFast(sourceA, sourceB, destination, 0, width, height, factor1, factor2);
            MixPlaneFast(sourceA, sourceB, destination, 1, width / 2, height / 2, factor1, factor2);
            MixPlaneFast(sourceA, sourceB, destination, 2, width / 2, height / 2, factor1, factor2);
        }

        private unsafe static void MixPlaneFast(AVFrame* sourceA, AVFrame* sourceB, AVFrame* destination, int plane, int width, int height, int scale1, int scale2)
        {
            // Widths that are multiples of 4 use the four-byte path. Other widths go to the
            // per-byte path.
            if (width % 4 == 0)
                MixPlaneCalcInt(sourceA, sourceB, destination, plane, width, height, scale1, scale2);
            else
                MixPlaneCalc(sourceA, sourceB, destination, plane, width, height, scale1, scale2);
        }

        public unsafe static void Overlay(AVFrame* source, AVFrame* overlay, AVFrame* dest, int width, int height, int left, int top, int alpha)
        {
            // The source frame's own size is the clipping bound. The requested rectangle at (left,
            // top) is intersected with it, and if the intersection is empty the method returns
            // before writing anything.
            Rectangle sr = new Rectangle(0, 0, source->width, source->height);

            if (sr.Width <= 0 || sr.Height <= 0)
                throw new Exception("invalid source frame for overlay: " + sr.ToString());

            Rectangle r = new Rectangle(left, top, width, height);

            Rectangle ir = sr;
            ir.Intersect(r);
            int w = ir.Width;
            int h = ir.Height;

            if (w <= 0 || h <= 0)
                return;

            // The clip origin is rounded down to even coordinates so that halving it for chroma
            // lands on whole chroma samples. For example, an overlay at left -10, top 5, size
            // 100x50 on a 640x480 source clips to (0,5,90,50), giving ol=0, ot=4, il=10 and it=0.
            int ol = ir.Left & ~0x1;
            int ot = ir.Top & ~0x1;

            // Offset of the visible part inside the overlay image; it is nonzero only when the
            // rectangle starts left of or above the source frame.
            int il = ir.Left - r.Left;
            int it = ir.Top - r.Top;

            OverlayPlane(source, overlay, dest, 0, w, h, ol, ot, il, it, alpha);
            // Planes 1 and 2 get every size and offset halved, to match 4:2:0 chroma.
            for (int p = 1; p <= 2; p++)
                OverlayPlane(source, overlay, dest, p, w / 2, h / 2, ol / 2, ot / 2, il / 2, it / 2, alpha);
        }

        public unsafe static void CopyPlane(AVFrame* pSourceFrame, int sourceFirstLine, int sourceLineInc, AVFrame* pDestFrame, int destFirstLine, int destLineInc, int plane, int height)
        {
            IntPtr src = pSourceFrame->data[plane];
            IntPtr dst = pDestFrame->data[plane];
            byte* src1 = (byte*)src;
            byte* dst1 = (byte*)dst;
            int src_linesize = pSourceFrame->linesize[plane];
            int dst_linesize = pDestFrame->linesize[plane];
            // Each row copies as many bytes as the shorter of the two line sizes, padding
            // included.
            int len = Math.Min(src_linesize, dst_linesize);

            if (src_linesize == 0)
                return;

            // Line increments let a copy take every n-th line. For example, sourceFirstLine 1 with
            // sourceLineInc 2 takes the odd lines; with line size 1920 the copy starts at byte
            // 1920 and steps 3840 bytes.
            src1 += (sourceFirstLine * src_linesize);
            int src_inc = (sourceLineInc * src_linesize);
            dst1 += (destFirstLine * (dst_linesize));
            int dst_inc = (destLineInc * (dst_linesize));

            // When both steps equal the copied row length, as with increments of 1 and equal line
            // sizes, the rows sit back to back in both planes, so the block is passed as a single
            // row of len*height bytes.
            if (src_inc == dst_inc && len == src_inc)
            {
                int l = len * height;
                Lib.av_image_copy_plane(dst1, l, src1, l, l, 1);
            }
            else
            {
                Lib.av_image_copy_plane(
                       dst1,
                       dst_inc,
                       src1,
                       src_inc,
                       len,
                       height);
            }
        }

        public unsafe static void CopyPlane(AVFrame* pSourceFrame, int sourceFirstLine, int sourceLineInc, int sourceFirstCol, AVFrame* pDestFrame, int destFirstLine, int destLineInc, int destFirstCol, int plane, int height, int width)
        {
            IntPtr src = pSourceFrame->data[plane];
            IntPtr dst = pDestFrame->data[plane];
            byte* src1 = (byte*)src;
            byte* dst1 = (byte*)dst;
            int src_linesize = pSourceFrame->linesize[plane];
            int dst_linesize = pDestFrame->linesize[plane];
            int len = Math.Min(src_linesize, dst_linesize);

            if (src_linesize == 0)
                return;

            // Column offsets are in bytes, and exactly width bytes are copied per row, unlike the
            // overload without column arguments, which copies whole rows.
            src1 += (sourceFirstLine * src_linesize) + sourceFirstCol;
            int src_inc = (sourceLineInc * src_linesize);
            dst1 += (destFirstLine * (dst_linesize)) + destFirstCol;
            int dst_inc = (destLineInc * (dst_linesize));
            Lib.av_image_copy_plane(
                    dst1,
                    dst_inc,
                    src1,
                    src_inc,
                    width,
                    height);
        }

        public unsafe static void CopyPlane(AVFrame* pSourceFrame, int sourceFirstLine, int sourceLineInc, int sourceFirstCol, int sourceColInc, AVFrame* pDestFrame, int destFirstLine, int destFirstCol, int plane, int height, int width)
        {
            IntPtr src = pSourceFrame->data[plane];
            IntPtr dst = pDestFrame->data[plane];
            byte* src1 = (byte*)src;
            byte* dst1 = (byte*)dst;
            int src_linesize = pSourceFrame->linesize[plane];
            int dst_linesize = pDestFrame->linesize[plane];
            int len = Math.Min(src_linesize, dst_linesize);

            if (src_linesize == 0)
                return;

            src1 += (sourceFirstLine * src_linesize) + sourceFirstCol;
            int src_inc = (sourceLineInc * src_linesize);
            dst1 += (destFirstLine * (dst_linesize)) + destFirstCol;
            // Each destination row takes width bytes, read from every sourceColInc-th byte of
            // every sourceLineInc-th source line, while the destination moves one byte and one
            // line at a time. With both increments at 2 and width 320, source bytes 0, 2, ..., 638
            // of every second line are read.
            while (height-- > 0)
            {
                byte* s = src1;
                byte* d = dst1;
                int w = width;
                while (w-- > 0)
                {
                    *d = *s;
                    s += sourceColInc;
                    d++;
                }
                src1 += src_inc;
                dst1 += dst_linesize;
            }
        }

        public unsafe static void Copy(AVFrame* fromFrame, AVFrame* toFrame, Size Size, AVPixelFormat pixelformat)
        {
            int height = Size.Height;

            int u_size;

            // u_size is the row count of each chroma plane: 0 for single-plane packed formats,
            // height/2 for 4:2:0, height for 4:2:2, and a negative value for NV12, whose
            // interleaved chroma lives in plane 1 alone.
            switch (pixelformat)
            {
                case AVPixelFormat.AV_PIX_FMT_YUYV422:
                case AVPixelFormat.AV_PIX_FMT_ARGB:
                case AVPixelFormat.AV_PIX_FMT_RGBA:
                case AVPixelFormat.AV_PIX_FMT_ABGR:
                case AVPixelFormat.AV_PIX_FMT_BGRA:
                    u_size = 0;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV420P:
                case AVPixelFormat.AV_PIX_FMT_YUVJ420P:
                case AVPixelFormat.AV_PIX_FMT_YUVA420P:
                    u_size = height / 2;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV422P:
                case AVPixelFormat.AV_PIX_FMT_YUVJ422P:
                    u_size = height;
                    break;
                case AVPixelFormat.AV_PIX_FMT_NV12:
                    u_size = -height / 2;
                    break;
                default:
                    throw new Exception("unknown pixel format " + pixelformat.ToString() + " for copy");
            }

            // Whole rows are copied, so Size.Width plays no part and the full line widths are
            // transferred.
            CopyPlane(fromFrame, 0, 1, toFrame, 0, 1, 0, height);
            if (u_size > 0)
            {
                CopyPlane(fromFrame, 0, 1, toFrame, 0, 1, 1, u_size);
                CopyPlane(fromFrame, 0, 1, toFrame, 0, 1, 2, u_size);
            }
            else if (u_size < 0)
            {
                CopyPlane(fromFrame, 0, 1, toFrame, 0, 1, 1, -u_size);
            }
            // YUVA420P also carries an alpha plane at full luma height.
            if (pixelformat == AVPixelFormat.AV_PIX_FMT_YUVA420P)
                CopyPlane(fromFrame, 0, 1, toFrame, 0, 1, AlphaPlane, height);
        }

        public unsafe static void Copy(AVFrame* fromFrame, Point fromPoint, AVFrame* toFrame,
            Point toPoint, Size Size, AVPixelFormat pixelformat)
        {
            int height = Size.Height;
            int width = Size.Width;

            int u_size;
            int u_width = Size.Width / 2;
            int from_u_left = fromPoint.X / 2;
            int to_u_left = toPoint.X / 2;

            int planeIndex = 0;
            int planeHeight = 0;
            // Only packed RGB-family formats and planar 4:2:0 and 4:2:2 are accepted here.
            // planeIndex and planeHeight receive the first chroma row in source and destination,
            // halved only for 4:2:0: fromPoint (10,7) in YUV420P reads chroma from row 3, column
            // 5.
            switch (pixelformat)
            {
                case AVPixelFormat.AV_PIX_FMT_ARGB:
                case AVPixelFormat.AV_PIX_FMT_RGBA:
                case AVPixelFormat.AV_PIX_FMT_ABGR:
                case AVPixelFormat.AV_PIX_FMT_BGRA:
                    u_size = 0;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV420P:
                    u_size = height / 2;
                    planeIndex = fromPoint.Y / 2;
                    planeHeight = toPoint.Y / 2;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV422P:
                    u_size = height;
                    planeIndex = fromPoint.Y;
                    planeHeight = toPoint.Y;
                    break;
                default:
                    throw new Exception("unknown pixel format " + pixelformat.ToString() + " for copy");
            }
            // Packed formats hold 4 bytes per pixel in plane 0, so column offsets and width are
            // converted to bytes; planar luma uses 1 byte per sample.
            int bytesPerPixel = u_size == 0 ? 4 : 1;
            CopyPlane(fromFrame, fromPoint.Y, 1, fromPoint.X * bytesPerPixel, toFrame, toPoint.Y, 1, toPoint.X * bytesPerPixel, 0, height, width * bytesPerPixel);
            if (u_size > 0)
            {
                // Both 4:2:0 and 4:2:2 halve chroma horizontally, so both use the halved width and
                // column offsets.
                CopyPlane(fromFrame, planeIndex, 1, from_u_left, toFrame, planeHeight, 1, to_u_left, 1, u_size, u_width);
                CopyPlane(fromFrame, planeIndex, 1, from_u_left, toFrame, planeHeight, 1, to_u_left, 2, u_size, u_width);
            }
        }

        public unsafe static void Copy(AVFrame* fromFrame, Point fromPoint, int shrinkX, int shrinkY, AVFrame* toFrame, Point toPoint, Size Size, AVPixelFormat pixelformat)
        {
            int height = Size.Height;
            int width = Size.Width;

            int u_size;
            int u_width = Size.Width / 2;
            int from_u_left = fromPoint.X / 2;
            int to_u_left = toPoint.X / 2;

            int planeIndex = 0;
            int planeHeight = 0;
            // Chroma steps equal the luma steps, because chroma offsets and widths are already
            // given in chroma samples.
            int u_shrink_x = shrinkX;
            // Stays 1 for packed formats, which return before any chroma is copied.
            int u_shrink_y = 1;
            switch (pixelformat)
            {
                case AVPixelFormat.AV_PIX_FMT_ARGB:
                case AVPixelFormat.AV_PIX_FMT_RGBA:
                case AVPixelFormat.AV_PIX_FMT_ABGR:
                case AVPixelFormat.AV_PIX_FMT_BGRA:
                    u_size = 0;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV420P:
                    u_size = height / 2;
                    planeIndex = fromPoint.Y / 2;
                    planeHeight = toPoint.Y / 2;
                    u_shrink_y = shrinkY;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV422P:
                    u_size = height;
                    planeIndex = fromPoint.Y;
                    planeHeight = toPoint.Y;
                    u_shrink_y = shrinkY;
                    break;
                default:
                    throw new Exception("unknown pixel format " + pixelformat.ToString() + " for copy");
            }
            if (u_size == 0)
            {
                // Packed formats hold 4 bytes per pixel, so whole pixels are sampled.
                for (int y = 0; y < height; y++)
                {
                    // The source row advances shrinkY lines for each output row, and the column
                    // moves shrinkX pixels for each output pixel, so shrinking by 2 in both
                    // directions keeps every second pixel of every second line. Here fromPoint.X
                    // and toPoint.X count whole pixels, not bytes.
                    int* s = (int*)((byte*)fromFrame->data[0] + (fromPoint.Y + y * shrinkY) * fromFrame->linesize[0]) + fromPoint.X;
                    int* d = (int*)((byte*)toFrame->data[0] + (toPoint.Y + y) * toFrame->linesize[0]) + toPoint.X;
                    for (int x = 0; x < width; x++, s += shrinkX)
                        *d++ = *s;
                }
                return;
            }
            // Planar luma goes through the column-stepping CopyPlane, and the chroma planes then
            // start at the halved column offsets computed above.
            CopyPlane(fromFrame, fromPoint.Y, shrinkY, fromPoint.X, shrinkX, toFrame, toPoint.Y, toPoint.X, 0, height, width);
            if (u_size > 0)
            {
                CopyPlane(fromFrame, planeIndex, u_shrink_y, from_u_left, u_shrink_x, toFrame, planeHeight, to_u_left, 1, u_size, u_width);
                CopyPlane(fromFrame, planeIndex, u_shrink_y, from_u_left, u_shrink_x, toFrame, planeHeight, to_u_left, 2, u_size, u_width);
            }
        }

        public unsafe static void Fill(AVFrame* toFrame, Point toPoint, Size Size, AVPixelFormat pixelformat)
        {
            int height = Size.Height;
            int width = Size.Width;

            int u_size;
            int u_width = Size.Width / 2;
            int to_u_left = toPoint.X / 2;

            int planeIndex = 0;

            // Chroma planes default to 128, the neutral value for 8-bit chroma, so together with
            // luma 0 a YUV region turns black.
            int u_value = 128;
            int a_size = 0;

            switch (pixelformat)
            {
                case AVPixelFormat.AV_PIX_FMT_ARGB:
                case AVPixelFormat.AV_PIX_FMT_RGBA:
                case AVPixelFormat.AV_PIX_FMT_ABGR:
                case AVPixelFormat.AV_PIX_FMT_BGRA:
                    u_size = 0;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV420P:
                    u_size = height / 2;
                    planeIndex = toPoint.Y / 2;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUVA420P:
                    u_size = height / 2;
                    planeIndex = toPoint.Y / 2;
                    a_size = height;
                    break;
                case AVPixelFormat.AV_PIX_FMT_YUV422P:
                    u_size = height;
                    planeIndex = toPoint.Y;
                    break;
                // GBRAP has four full-size planes, so planes 1 and 2 use the full width, full
                // height and unscaled column, and every plane, alpha included, is set to 0.
                case AVPixelFormat.AV_PIX_FMT_GBRAP:
                    u_size = height;
                    u_value = 0;
                    u_width = width;
                    to_u_left = toPoint.X;
                    planeIndex = toPoint.Y;
                    a_size = height;
                    break;
                default:
                    throw new Exception("unknown pixel format " + pixelformat.ToString() + " for fill");
            }
            // Plane 0 is always set to 0. For packed formats this zeroes all four bytes of each
            // pixel, alpha included.
            int bytesPerPixel = u_size == 0 ? 4 : 1;
            FillPlane(toFrame, toPoint.Y, toPoint.X * bytesPerPixel, 0, height, width * bytesPerPixel, 0);
            if (u_size > 0)
            {
                FillPlane(toFrame, planeIndex, to_u_left, 1, u_size, u_width, u_value);
                FillPlane(toFrame, planeIndex, to_u_left, 2, u_size, u_width, u_value);
            }
            // Formats with an alpha plane have it set to 0 over the whole region.
            if (a_size > 0)
                FillPlane(toFrame, toPoint.Y, toPoint.X, 3, a_size, width, 0);
        }

        public unsafe static void FillPlane(AVFrame* pDestFrame, int destFirstLine, int destFirstCol, int plane, int height, int width, int value)
        {
            IntPtr dst = pDestFrame->data[plane];
            byte* dst1 = (byte*)dst;
            int dst_linesize = pDestFrame->linesize[plane];
            dst1 += (destFirstLine * (dst_linesize)) + destFirstCol;
            // If the region starts at column 0 and its byte width equals the frame's pixel width,
            // the rows are filled as one block of linesize*height bytes, padding included.
            // Otherwise each row gets width bytes and the pointer steps by one line size.
            if (destFirstCol == 0 && width == pDestFrame->width)
            {
                Memory.memset(new IntPtr(dst1), value, dst_linesize * height);
            }
            else
            {
                while (height-- > 0)
                {
                    Memory.memset(new IntPtr(dst1), value, width);
                    dst1 += dst_linesize;
                }
            }
        }
    }
}
