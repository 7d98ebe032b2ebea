using System;
using System.Linq;
using System.Runtime.InteropServices;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Codec
{
    /// <summary>
    /// The numeric values are matched against the native library, so reordering or renumbering
    /// these members changes what the native side receives.
    /// </summary>
    public enum Motion_Est_ID
    {
        ME_ZERO = 1,
        ME_FULL = 2,
        ME_LOG = 3,
        ME_PHODS = 4,
        ME_EPZS = 5,
        ME_X1 = 6,
        ME_HEX = 7,
        ME_UMH = 8,
        ME_ITER = 9
    }

    /// <summary>
    /// These bits are not in ascending order by name: P8X8 is 0x010 and P4X4 is 0x020. Keep each
    /// value as written rather than renumbering to follow the member order.
    /// </summary>
    public enum X264_PART
    {
        I4X4 = 0x001,
        I8X8 = 0x002,
        P4X4 = 0x020,
        P8X8 = 0x010,
        B8X8 = 0x100
    }

    /// <summary>
    /// This is a bit set, so both strategies can be requested together by passing 3.
    /// </summary>
    [Flags]
    public enum FF_EC
    {
        FF_EC_GUESS_MVS = 1,
        FF_EC_DEBLOCK =	2
    }

    /// <summary>
    /// FF_BUG_AC_VLC is 0, so it cannot be tested with a bit mask and always compares equal to an
    /// empty value. The other members are single bits that can be OR-ed together, even though the
    /// enum has no Flags attribute.
    /// </summary>
    public enum FF_BUG
    {
        FF_BUG_AUTODETECT = 1,  ///< autodetection
        FF_BUG_OLD_MSMPEG4 = 2,
        FF_BUG_XVID_ILACE = 4,
        FF_BUG_UMP4 = 8,
        FF_BUG_NO_PADDING = 16,
        FF_BUG_AMV = 32,
        FF_BUG_AC_VLC = 0,
        FF_BUG_QPEL_CHROMA = 64,
        FF_BUG_STD_QPEL = 128,
        FF_BUG_QPEL_CHROMA2 = 256,
        FF_BUG_DIRECT_BLOCKSIZE = 512,
        FF_BUG_EDGE = 1024,
        FF_BUG_HPEL_CHROMA = 2048,
        FF_BUG_DC_CLIP = 4096,
        FF_BUG_MS = 8192,
        FF_BUG_TRUNCATED = 16384,
    }

    /// <summary>
    /// The base type is uint because FF_MM_FORCE uses the top bit, 0x80000000. That value does not
    /// fit in a signed int enum.
    /// </summary>
    [Flags]
    public enum FF_MM : uint
    {
        FF_MM_FORCE = 0x80000000,
        FF_MM_MMX = 0x0001, /* standard MMX */
        FF_MM_3DNOW = 0x0004, /* AMD 3DNOW */
        FF_MM_MMXEXT = 0x0002, /* SSE integer functions or AMD MMX ext */
        FF_MM_SSE = 0x0008, /* SSE functions */
        FF_MM_SSE2 = 0x0010, /* PIII/P4 SSE functions and probably SSE2 ones */
        FF_MM_3DNOWEXT = 0x0020, /* AMD 3DNowExt */
        FF_MM_SSE3 = 0x0040, /* Prescott SSE3 functions */
        FF_MM_SSSE3 = 0x0080, /* Conroe SSSE3 functions */
        FF_MM_IWMMXT = 0x0100 /* XScale IWMMXT */
    }

 
    /// <summary>
    /// The three VIS_MV values reuse bits 1, 2 and 4. They overlap PICT_INFO, RC and BITSTREAM, so
    /// a numeric value alone cannot tell these members apart.
    /// </summary>
    public enum FF_DEBUG
    {
        FF_DEBUG_PICT_INFO = 1,
        FF_DEBUG_RC = 2,
        FF_DEBUG_BITSTREAM = 4,
        FF_DEBUG_MB_TYPE = 8,
        FF_DEBUG_QP = 16,
        FF_DEBUG_MV = 32,
        FF_DEBUG_DCT_COEFF = 0x00000040,
        FF_DEBUG_SKIP = 0x00000080,
        FF_DEBUG_STARTCODE = 0x00000100,
        FF_DEBUG_PTS = 0x00000200,
        FF_DEBUG_ER = 0x00000400,
        FF_DEBUG_MMCO = 0x00000800,
        FF_DEBUG_BUGS = 0x00001000,
        FF_DEBUG_VIS_QP = 0x00002000,
        FF_DEBUG_VIS_MB_TYPE = 0x00004000,
        FF_DEBUG_BUFFERS = 0x00008000,
        FF_DEBUG_THREADS = 0x00010000,
        FF_DEBUG_VIS_MV_P_FOR = 0x00000001, //visualize forward predicted MVs of P frames
        FF_DEBUG_VIS_MV_B_FOR = 0x00000002, //visualize forward predicted MVs of B frames
        FF_DEBUG_VIS_MV_B_BACK = 0x00000004, //visualize backward predicted MVs of B frames
    }

    /// <summary>
    /// FF_CMP_CHROMA is 256 and sits above the low comparison ids. It reads as a modifier to be
    /// OR-ed onto one of them, for example FF_CMP_SAD | FF_CMP_CHROMA = 256.
    /// </summary>
    public enum FF_CMP
    {
        FF_CMP_SAD = 0,
        FF_CMP_SSE = 1,
        FF_CMP_SATD = 2,
        FF_CMP_DCT = 3,
        FF_CMP_PSNR = 4,
        FF_CMP_BIT = 5,
        FF_CMP_RD = 6,
        FF_CMP_ZERO = 7,
        FF_CMP_VSAD = 8,
        FF_CMP_VSSE = 9,
        FF_CMP_NSSE = 10,
        FF_CMP_W53 = 11,
        FF_CMP_W97 = 12,
        FF_CMP_DCTMAX = 13,
        FF_CMP_DCT264 = 14,
        FF_CMP_CHROMA = 256
    }

    public enum FF_DCT
    {
        FF_DCT_AUTO = 0,
        FF_DCT_FASTINT = 1,
        FF_DCT_INT = 2,
        FF_DCT_MMX = 3,
        FF_DCT_ALTIVEC = 5,
        FF_DCT_FAAN = 6
    }

    public enum FF_IDCT
    {
        FF_IDCT_AUTO = 0,
        FF_IDCT_INT = 1,
        FF_IDCT_SIMPLE = 2,
        FF_IDCT_SIMPLEMMX = 3,
        FF_IDCT_ARM = 7,
        FF_IDCT_ALTIVEC = 8,
        FF_IDCT_SH4 = 9,
        FF_IDCT_SIMPLEARM = 10,
        FF_IDCT_IPP = 13,
        FF_IDCT_XVIDMMX = 14,
        FF_IDCT_SIMPLEARMV5TE = 16,
        FF_IDCT_SIMPLEARMV6 = 17,
        FF_IDCT_SIMPLEVIS = 18,
        FF_IDCT_FAAN = 20,
        FF_IDCT_SIMPLENEON = 22,
        FF_IDCT_SIMPLEALPHA = 23
    }

    public enum FF_SUB_CHARENC_MODE
    {
        FF_SUB_CHARENC_MODE_DO_NOTHING = -1,  ///< do nothing (demuxer outputs a stream supposed to be already in UTF-8, or the codec is bitmap for instance)
        FF_SUB_CHARENC_MODE_AUTOMATIC = 0,    ///< libavcodec will select the mode itself
        FF_SUB_CHARENC_MODE_PRE_DECODER = 1,  ///< the AVPacket data needs to be recoded to UTF-8 before being fed to the decoder, requires iconv
    }

    public enum FF_CODER_TYPE
    {
        FF_CODER_TYPE_VLC = 0,
        FF_CODER_TYPE_AC = 1,
        FF_CODER_TYPE_RAW = 2,
        FF_CODER_TYPE_RLE = 3,
        FF_CODER_TYPE_DEFLATE = 4
    }

    public enum FF_MB_DECISION
    {
        FF_MB_DECISION_SIMPLE = 0,  ///< uses mb_cmp
        FF_MB_DECISION_BITS = 1,    ///< chooses the one which needs the fewest bits
        FF_MB_DECISION_RD = 2       ///< rate distortion
    }

    public enum FF_COMPLIANCE
    {
        FF_COMPLIANCE_VERY_STRICT = 2,  ///< Strictly conform to an older more strict version of the spec or reference software.
        FF_COMPLIANCE_STRICT = 1,       ///< Strictly conform to all the things in the spec no matter what consequences.
        FF_COMPLIANCE_NORMAL = 0,
        FF_COMPLIANCE_UNOFFICIAL = -1,  ///< Allow unofficial extensions
        FF_COMPLIANCE_EXPERIMENTAL = -2 ///< Allow nonstandardized experimental extensions
    }

    public enum FF_RC_STRATEGY
    {
        FF_RC_STRATEGY_XVID = 1
    }

    public enum FF_AA
    {
        Auto = 0,
        FastInt = 1,
        Int = 2,
        Float = 3,
    }

    public enum FF_PRED
    {
        FF_PRED_LEFT    =0,
        FF_PRED_PLANE   =1,
        FF_PRED_MEDIAN  =2
    }

    public enum FF_DTG
    {
        FF_DTG_AFD_SAME         =8,
        FF_DTG_AFD_4_3          =9,
        FF_DTG_AFD_16_9         =10,
        FF_DTG_AFD_14_9         =11,
        FF_DTG_AFD_4_3_SP_14_9  =13,
        FF_DTG_AFD_16_9_SP_14_9 =14,
        FF_DTG_AFD_SP_4_3       =15
    }

    public enum FF_ER
    {
        FF_ER_CAREFUL         =1,
        FF_ER_COMPLIANT       =2,
        FF_ER_AGGRESSIVE      =3,
        FF_ER_VERY_AGGRESSIVE =4
    }

    /// <summary>
    /// The H.264 intra and constrained variants are built by OR-ing a profile_idc with a high
    /// marker bit. For example, FF_PROFILE_H264_HIGH_10_INTRA = 110 | 2048 = 2158.
    /// </summary>
    public enum FF_PROFILE
    {
        FF_PROFILE_UNKNOWN = -99,
        FF_PROFILE_AAC_MAIN = 0,
        FF_PROFILE_AAC_LOW = 1,
        FF_PROFILE_AAC_SSR = 2,
        FF_PROFILE_AAC_LTP = 3,
        /* Note: There are (and have been) some sample files and publicly available decoder
         * that don't follow the spec with regards to High 4:4:4 Intra (and set the
         * constraint_set3_flag instead of following Annex A), thus it is recommended
         * to accept streams that set either the constraint_set3_flag or the profile_idc
         * to High 4:4:4 Intra when decoding High 4:4:4 Intra profile. */
        FF_PROFILE_H264_CONSTRAINED = (1<<9),  // 8+1; constraint_set1_flag
        FF_PROFILE_H264_INTRA = (1<<11),       // 8+3; constraint_set3_flag
        FF_PROFILE_H264_BASELINE = 66,        // profile_idc == 66
        /// <summary>
        /// This evaluates to 66 | 512 = 578. Keep it declared after FF_PROFILE_H264_CONSTRAINED so
        /// the reference reads clearly.
        /// </summary>
        FF_PROFILE_H264_CONSTRAINED_BASELINE = (66|FF_PROFILE_H264_CONSTRAINED),
        FF_PROFILE_H264_MAIN = 77,            // profile_idc == 77
        FF_PROFILE_H264_EXTENDED = 88,        // profile_idc == 88
        FF_PROFILE_H264_HIGH = 100,           // profile_idc == 100
        FF_PROFILE_H264_HIGH_10 = 110,        // profile_idc == 110
        FF_PROFILE_H264_HIGH_10_INTRA = (110|FF_PROFILE_H264_INTRA), // profile_idc == 110, constraint_set3_flag == 1
        FF_PROFILE_H264_HIGH_422 = 122,       // profile_idc == 122
        FF_PROFILE_H264_HIGH_422_INTRA = (122|FF_PROFILE_H264_INTRA), // profile_idc == 122, constraint_set3_flag == 1
        FF_PROFILE_H264_HIGH_444 = 144,       // profile_idc == 144
        FF_PROFILE_H264_HIGH_444_PREDICTIVE = 244, // profile_idc == 244
        FF_PROFILE_H264_HIGH_444_INTRA = (244|FF_PROFILE_H264_INTRA), // profile_idc == 244, constraint_set3_flag == 1
        FF_PROFILE_H264_CAVLC_444 = 44              // profile_idc == 44, constraint_set3_flag == 1
    }

    /// <summary>
    /// The base type is uint because CODEC_FLAG_CLOSED_GOP uses bit 31 (1U &lt;&lt; 31), which
    /// overflows a signed int.
    /// </summary>
    [Flags]
    [Exclude]
    public enum CODEC_FLAG : uint
    {
        None = 0,
        CODEC_FLAG_QSCALE = (1 << 1),       // use fixed qscale
        CODEC_FLAG_4MV = (1 << 2),          // 4 MV per MB allowed / advanced prediction for H.263
        CODEC_FLAG_QPEL = (1 << 4),         // quarter pel MC
        CODEC_FLAG_GMC = (1 << 5),          // global motion compensation
        CODEC_FLAG_MV0 = (1 << 6),
        CODEC_FLAG_PART = (1 << 7),         // data partitioning
        CODEC_FLAG_INPUT_PRESERVED = (1 << 8),
        CODEC_FLAG_PASS1 = (1 << 9),        // use internal 2pass ratecontrol in first pass mode
        CODEC_FLAG_PASS2 = (1 << 10),       // use internal 2pass ratecontrol in second pass mode
        CODEC_FLAG_EXTERN_HUFF = (1 << 12), // use external huffman table (for MJPEG)
        CODEC_FLAG_GRAY = (1 << 13),        // only decode/encode grayscale
        CODEC_FLAG_EMU_EDGE = (1 << 14),    // emulates edges
        CODEC_FLAG_PSNR = (1 << 15),  // error[?] variables will be set during encoding
        CODEC_FLAG_TRUNCATED = (1 << 16),
        CODEC_FLAG_NORMALIZE_AQP = (1 << 17),  // normalize adaptive quantization
        CODEC_FLAG_INTERLACED_DCT = (1 << 18),  // use interlaced dct
        CODEC_FLAG_LOW_DELAY = (1 << 19),     // force low delay
        CODEC_FLAG_ALT_SCAN = (1 << 20),    // use alternate scan
        CODEC_FLAG_TRELLIS_QUANT = (1 << 21),  // use trellis quantization
        CODEC_FLAG_GLOBAL_HEADER = (1 << 22),  // place global headers in extradata instead of every keyframe
        CODEC_FLAG_BITEXACT = (1 << 23),  // use only bitexact stuff (except (i)dct)
        CODEC_FLAG_AC_PRED = (1 << 24),  // H.263 advanced intra coding / MPEG-4 AC prediction
        CODEC_FLAG_H263P_UMV = (1 << 25),  // unlimited motion vector
        CODEC_FLAG_CBP_RD = (1 << 26),  // use rate distortion optimization for cbp
        CODEC_FLAG_QP_RD = (1 << 27),  // use rate distortion optimization for qp selection
        /// <summary>
        /// OBMC, H263P_AIV and LOOP_FILTER fill bits 0, 3 and 11, which are otherwise skipped
        /// above. Check every bit before adding a new flag so none collide.
        /// </summary>
        CODEC_FLAG_H263P_AIV = (1 << 3),  // h263 alternative inter vlc
        CODEC_FLAG_OBMC = (1 << 0),  // OBMC
        CODEC_FLAG_LOOP_FILTER = (1 << 11),  // loop filter
        CODEC_FLAG_H263P_SLICE_STRUCT = (1 << 28),
        CODEC_FLAG_INTERLACED_ME = (1 << 29),  // interlaced motion estimation
        CODEC_FLAG_SVCD_SCAN_OFFSET = (1 << 30),  // will reserve space for SVCD scan offset user data
        CODEC_FLAG_CLOSED_GOP = (1U << 31),  // closed gop

        /// <summary>
        /// The members from here on are aliases with the same values as the CODEC_FLAG_ names.
        /// ToString on a value may therefore return either name.
        /// </summary>
        [Exclude]
        FourMv = CODEC_FLAG_4MV,
        [Exclude]
        AcPred = CODEC_FLAG_AC_PRED,
        [Exclude]
        AltScan = CODEC_FLAG_ALT_SCAN,
        [Exclude]
        BitExact = CODEC_FLAG_BITEXACT,
        [Exclude]
        CbpRd = CODEC_FLAG_CBP_RD,
        [Exclude]
        ClosedGop = CODEC_FLAG_CLOSED_GOP,
        [Exclude]
        EmuEdge = CODEC_FLAG_EMU_EDGE,
        [Exclude]
        ExternHuff = CODEC_FLAG_EXTERN_HUFF,
        [Exclude]
        GlobalHeader = CODEC_FLAG_GLOBAL_HEADER,
        [Exclude]
        GMC = CODEC_FLAG_GMC,
        [Exclude]
        Gray = CODEC_FLAG_GRAY,
        [Exclude]
        H263P_Aiv = CODEC_FLAG_H263P_AIV,
        [Exclude]
        H263P_SlictStruct = CODEC_FLAG_H263P_SLICE_STRUCT,
        [Exclude]
        H263P_Umv = CODEC_FLAG_H263P_UMV,
        [Exclude]
        InputPreserved = CODEC_FLAG_INPUT_PRESERVED,
        [Exclude]
        InterlacedDct = CODEC_FLAG_INTERLACED_DCT,
        [Exclude]
        InterlacedMe = CODEC_FLAG_INTERLACED_ME,
        [Exclude]
        LoopFilter = CODEC_FLAG_LOOP_FILTER,
        [Exclude]
        LowDelay = CODEC_FLAG_LOW_DELAY,
        [Exclude]
        MV0 = CODEC_FLAG_MV0,
        [Exclude]
        NormalizeAqp = CODEC_FLAG_NORMALIZE_AQP,
        [Exclude]
        Obmc = CODEC_FLAG_OBMC,
        [Exclude]
        Part = CODEC_FLAG_PART,
        [Exclude]
        Pass1 = CODEC_FLAG_PASS1,
        [Exclude]
        Pass2 = CODEC_FLAG_PASS2,
        [Exclude]
        Psnr = CODEC_FLAG_PSNR,
        [Exclude]
        QpRd = CODEC_FLAG_QP_RD,
        [Exclude]
        Qpel = CODEC_FLAG_QPEL,
        [Exclude]
        QScale = CODEC_FLAG_QSCALE,
        [Exclude]
        SvcdScanOffset = CODEC_FLAG_SVCD_SCAN_OFFSET,
        [Exclude]
        TrellisQuant = CODEC_FLAG_TRELLIS_QUANT,
        [Exclude]
        Truncated = CODEC_FLAG_TRUNCATED
    }
    
    /// <summary>
    /// These delegates are marshalled to native function pointers. Keep a managed reference to any
    /// delegate handed to native code for as long as native code may call it, otherwise the garbage
    /// collector can collect it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int GetBufferCallback(ref AVCodecContext pAVCodecContext, ref AVFrame pAVFrame);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int RegetBufferCallback(ref AVCodecContext pAVCodecContext, ref AVFrame pAVFrame);

    /// <summary>
    /// This delegate marshals with the Cdecl calling convention, like the other callbacks here.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ExecuteCallback(ref AVCodecContext pAVCodecContext, [MarshalAs(UnmanagedType.FunctionPtr)]FuncCallback func, ref IntPtr arg2, ref int ret, int count);


    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void ReleaseBufferCallback(ref AVCodecContext pAVCodecContext, ref AVFrame pAVFrame);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate ALBELOR.AV.Interop.Util.AVPixelFormat GetFormatCallback(ref AVCodecContext pAVCodecContext, Util.AVPixelFormat pPixelFormat);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void DrawhorizBandCallback(ref AVCodecContext pAVCodecContext, ref AVFrame pAVFrame, ref int offset, int y, int type, int height);

    /// <summary>
    /// The ref byte[] parameter marshals a managed array reference, not the raw native pointer the
    /// native side passes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RtpCallback(ref AVCodecContext pAVCodecContext, ref byte[] pdata, int size, int mb_nb);


    /// <summary>
    /// (thread_type & FF_THREAD_FRAME) ? application - set before opening codec
    /// (thread_type & FF_THREAD_SLICE) ? codec init() - so codec can remove workaround
    /// (thread_type & FF_THREAD_FRAME) ? codec close() - again remove possible workarounds
    /// </summary>
    [Flags]
    public enum ThreadType
    {
        /// <summary>
        /// This enum is a bit set, so FF_THREAD_FRAME | FF_THREAD_SLICE = 3 asks for both kinds of
        /// threading.
        /// </summary>
        FF_THREAD_FRAME = 1, ///< Decode more than one frame at once
        FF_THREAD_SLICE = 2, ///< Decode more than one part of a single frame at once
    }

    [Flags]
    public enum CODEC_FLAG2
    {
        CODEC_FLAG2_FAST = 0x00000001, ///< Allow non spec compliant speedup tricks.
        CODEC_FLAG2_NO_OUTPUT = 0x00000004, ///< Skip bitstream encoding.
        CODEC_FLAG2_LOCAL_HEADER = 0x00000008, ///< Place global headers at every keyframe instead of in extradata.
        CODEC_FLAG2_DROP_FRAME_TIMECODE = 0x00002000, ///< timecode is in drop frame format. DEPRECATED!!!!
        CODEC_FLAG2_IGNORE_CROP = 0x00010000, ///< Discard cropping information from SPS.

        CODEC_FLAG2_CHUNKS = 0x00008000, ///< Input bitstream might be truncated at a packet boundaries instead of only at frame boundaries.

        CODEC_FLAG2_SHOW_ALL = 0x00400000, ///< Show all frames before the first keyframe

    };

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int SplitCallback(ref AVCodecContext pAVCodecContext, [In, Out] byte[] buf, int buf_size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int InitCallback(ref AVCodecContext pAVCodecContext);

    /// <summary>
    /// This struct holds three pointer-sized fields laid out in order, so it can stand in for a
    /// fixed native array of three pointers.
    /// </summary>
    [Exclude]
    public unsafe struct IntPtrArray3 { public IntPtr p0, p1, p2; }

    /// <summary>
    /// The string parameter is marshalled from a native char pointer on each call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void LogCallback(string text);

   
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FlushCallback(ref AVCodecContext pAVCodecContext);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int FuncCallback(ref AVCodecContext pAVCodecContext, object parg);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int CloseCallback(ref AVCodecContext pAVCodecContext);

    /// <summary>
    /// AVCodec.decode
    /// output_size, src, src_size
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DecodeCallback(
        ref AVCodecContext pAVCodecContext,
        ref byte[] outdata,
        ref int outdata_size,
        byte[] buf,
        int buf_size
    );

    /// <summary>
    /// AVCodec.encode
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int EncodeCallback(
        ref AVCodecContext pAVCodecContext,
        byte[] buf,
        int buf_size,
       
        byte[] data
    );

    /// <summary>
    /// AVCodecParser.parser_close
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void ParserCloseCallback(
        ref AVCodecParserContext pAVcodecParserContext
    );

    /// <summary>
    /// AVCodecParser.parser_parse
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ParserParseCallback(
        ref AVCodecParserContext pAVCodecParserContext,
        ref AVCodecContext pAVCodecContext,
         ref byte[] poutbuf, ref int poutbuf_size,
         byte[] buf, int buf_size
   );

    /// <summary>
    /// quality (between 1 (good) and FF_LAMBDA_MAX (bad))
    /// </summary>
    public enum GlobalQuality
    {
        /// <summary>
        /// The quantities derive from each other: the scale is 1 &lt;&lt; 7 = 128, and the maximum
        /// is 256 * 128 - 1 = 32767. FF_QUALITY_SCALE equals FF_LAMBDA_SCALE.
        /// </summary>
        FF_LAMBDA_SHIFT = 7,
        FF_LAMBDA_SCALE = (1 << FF_LAMBDA_SHIFT),
        FF_QP2LAMBDA = 118, // factor to convert from H.263 QP to lambda
        FF_LAMBDA_MAX = (256 * 128 - 1),
        FF_QUALITY_SCALE = FF_LAMBDA_SCALE
    }

    [Exclude]
    public enum MpegQuant
    {
        H263 = 0,
        Mpeg = 1
    }

}
