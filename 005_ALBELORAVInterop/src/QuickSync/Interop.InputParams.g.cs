using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.QuickSync
{
    [Include("sInputParams")]
    public unsafe struct InputParams
    {
        public MFX_TARGETUSAGE nTargetUsage;
        public uint CodecId;
        public uint ColorFormat;
        public ushort nPicStruct;
        public ushort nWidth;
        public ushort nHeight;
        public double dFrameRate;
        public ushort nBitRate;
        public ushort MVC_flags;
        public ushort nQuality;
        public uint numViews;
        public ushort nDstWidth;
        public ushort nDstHeight;
        public MemType memType;
        ushort _bUseHWLib; public bool bUseHWLib { get { return _bUseHWLib != 0; } set { _bUseHWLib = (ushort)(value ? 255 : 0); } }

        public fixed char strSrcFile[QSLib.MSDK_MAX_FILENAME_LEN];
        public char* srcFileBuff;
        public char* dstFileBuff;
        public uint HEVCPluginVersion;
        public byte nRotationAngle;

        public fixed char strPluginDLLPath[QSLib.MSDK_MAX_FILENAME_LEN];
        public ushort _bLABRC;
        public ushort nLADepth;

    }
}
