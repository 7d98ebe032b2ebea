using static ALBELOR.Sys.AlignmentChecks;
using System;
using System.Runtime.InteropServices;

namespace ALBELOR.AV.Interop.QuickSync
{
    public unsafe struct mfxBitstream
    {
        [Exclude]
        public mfxBitstreamHeader Header;
        public long DecodeTimeStamp;
        public ulong TimeStamp;
        public byte* Data;
        public uint DataOffset;
        public uint DataLength;
        public uint MaxLength;
        public MFX_PICSTRUCT PicStruct;
        public FrameTypes FrameType;
        public DataFlags DataFlag;
        public ushort reserved2;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct mfxBitstreamHeader
    {
        [FieldOffset(0)]
        public mfxEncryptedHeader EncryptedHeader;
        [FieldOffset(0)]
        public mfxReservedHeader ReservedHeader;
    }

    public struct mfxEncryptedHeader
    {
        IntPtr EncryptedData;
        IntPtr ExtParam;
        ushort NumExtParam;
    }

    public unsafe struct mfxReservedHeader
    {
        fixed uint reserved[6];
    }

    public unsafe struct mfxFrameData
    {
        public ulong reserved2;
        public ushort NumExtParam;
        fixed ushort reserved[10];
        public ushort PitchHigh;
        public ulong TimeStamp;
        public uint FrameOrder;
        public ushort Locked;
        public ushort Pitch;
        public byte* Y;
        public byte* U;
        public byte* V;
        public byte* A;
        void* MemId;
        public mfxFrameDataCorrupted Corrupted;
        public mfxFrameDataFlag DataFlag;
    }

    public struct mfxFrameId
    {
        public ushort TemporalId;
        public ushort PriorityId;
        public ushort DependencyId;
        public ushort QualityId;
    }

    public unsafe struct mfxFrameInfo
    {
        public fixed uint reserved[4];
        public ushort reserved4;
        public ushort BitDepthLuma;
        public ushort BitDepthChroma;
        public ushort Shift;
        public mfxFrameId FrameId;
        public uint FourCC;
        public ushort Width;
        public ushort Height;
        public ushort CropX;
        public ushort CropY;
        public ushort CropW;
        public ushort CropH;
        public uint FrameRateExtN;
        public uint FrameRateExtD;
        public ushort reserved3;
        public ushort AspectRatioW;
        public ushort AspectRatioH;
        public MFX_PICSTRUCT PicStruct;
        public ushort ChromaFormat;
        public ushort reserved2;
    }

    public unsafe struct mfxFrameSurface1
    {
        public fixed uint reserved[4];
        public mfxFrameInfo Info;
        public mfxFrameData Data;
    }

    public unsafe struct mfxInfoMFX
    {
        fixed uint reserved[7];
        ushort reserved4;
        public ushort BRCParamMultiplier;
        public mfxFrameInfo FrameInfo;
        public uint CodecId;
        public ushort CodecProfile;
        public ushort CodecLevel;
        public ushort NumThread;
        public ushort DecodedOrder;
        public ushort ExtendedPicStruct;
        public ushort TimeStampCalc;
        public ushort SliceGroupsPresent;
        fixed ushort reserved2[9];
    }
}
