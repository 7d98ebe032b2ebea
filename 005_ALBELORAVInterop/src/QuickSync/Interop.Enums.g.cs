using System;

namespace ALBELOR.AV.Interop.QuickSync
{
    [Flags]
    public enum DataFlags : ushort
    {
        MFX_BITSTREAM_COMPLETE_FRAME = 1,
        MFX_BITSTREAM_EOS = 2,
    }

    [Flags]
    public enum FrameTypes : ushort
    {
        MFX_FRAMETYPE_UNKNOWN = 0,
        MFX_FRAMETYPE_I = 1,
        MFX_FRAMETYPE_P = 2,
        MFX_FRAMETYPE_B = 4,
        MFX_FRAMETYPE_S = 8,
        MFX_FRAMETYPE_REF = 64,
        MFX_FRAMETYPE_IDR = 128,
        MFX_FRAMETYPE_xI = 256,
        MFX_FRAMETYPE_xP = 512,
        MFX_FRAMETYPE_xB = 1024,
        MFX_FRAMETYPE_xS = 2048,
        MFX_FRAMETYPE_xREF = 16384,
        MFX_FRAMETYPE_xIDR = 32768,
    }

    [Flags]
    public enum MFX_GOP : ushort
    {
        CLOSED = 1,
        STRICT = 2,
    }

    [Flags]
    public enum MFX_PICSTRUCT : ushort
    {
        UNKNOWN = 0,
        PROGRESSIVE = 1,
        FIELD_TFF = 2,
        FIELD_BFF = 4,
        FIELD_REPEATED = 16,
        FRAME_DOUBLING = 32,
        FRAME_TRIPLING = 64,
    }

    public enum MFX_RATECONTROL : ushort
    {
        CBR = 1,
        VBR = 2,
        CQP = 3,
        AVBR = 4,
    }

    public enum MFX_TARGETUSAGE : ushort
    {
        UNKNOWN = 0,
        BEST_QUALITY = 1,
        BALANCED = 4,
        BEST_SPEED = 7,
    }

    public enum MemType
    {
        SYSTEM_MEMORY = 0,
        D3D9_MEMORY = 1,
        D3D11_MEMORY = 2,
    }

    public enum WorkMode
    {
        MODE_PERFORMANCE = 0,
        MODE_RENDERING = 1,
        MODE_FILE_DUMP = 2,
    }

    [Flags]
    public enum mfxFrameDataCorrupted : ushort
    {
        MINOR = 1,
        MAJOR = 2,
        ABSENT_TOP_FIELD = 4,
        ABSENT_BOTTOM_FIELD = 8,
        REFERENCE_FRAME = 16,
        REFERENCE_LIST = 32,
    }

    [Flags]
    public enum mfxFrameDataFlag : ushort
    {
        ORIGINAL_TIMESTAMP = 1,
    }

    public enum mfxStatus
    {
        MFX_ERR_NONE = 0,
        MFX_ERR_UNKNOWN = -1,
        MFX_ERR_NULL_PTR = -2,
        MFX_ERR_UNSUPPORTED = -3,
        MFX_ERR_MEMORY_ALLOC = -4,
        MFX_ERR_NOT_ENOUGH_BUFFER = -5,
        MFX_ERR_INVALID_HANDLE = -6,
        MFX_ERR_LOCK_MEMORY = -7,
        MFX_ERR_NOT_INITIALIZED = -8,
        MFX_ERR_NOT_FOUND = -9,
        MFX_ERR_MORE_DATA = -10,
        MFX_ERR_MORE_SURFACE = -11,
        MFX_ERR_ABORTED = -12,
        MFX_ERR_DEVICE_LOST = -13,
        MFX_ERR_INCOMPATIBLE_VIDEO_PARAM = -14,
        MFX_ERR_INVALID_VIDEO_PARAM = -15,
        MFX_ERR_UNDEFINED_BEHAVIOR = -16,
        MFX_ERR_DEVICE_FAILED = -17,
        MFX_ERR_MORE_BITSTREAM = -18,
        MFX_WRN_IN_EXECUTION = 1,
        MFX_WRN_DEVICE_BUSY = 2,
        MFX_WRN_VIDEO_PARAM_CHANGED = 3,
        MFX_WRN_PARTIAL_ACCELERATION = 4,
        MFX_WRN_INCOMPATIBLE_VIDEO_PARAM = 5,
        MFX_WRN_VALUE_NOT_CHANGED = 6,
        MFX_WRN_OUT_OF_RANGE = 7,
        MFX_TASK_DONE = 0,
        MFX_TASK_WORKING = 8,
        MFX_TASK_BUSY = 9,
    }
}
