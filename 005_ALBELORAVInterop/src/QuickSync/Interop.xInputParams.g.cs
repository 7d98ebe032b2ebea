namespace ALBELOR.AV.Interop.QuickSync
{
    public unsafe struct xInputParams
    {
        public MFX_TARGETUSAGE nTargetUsage;
        public uint CodecId;
        public uint ColorFormat;
        public ushort nPicStruct;
        public ushort nWidth;
        public ushort nHeight;
        public double dFrameRate;
        public ushort nBitRate;
        public ushort MaxBitRate;
        byte _bIsMVC; public bool bIsMVC { get { return _bIsMVC != 0; } set { _bIsMVC = (byte)(value ? 255 : 0); } }
        public uint numViews;
        public ushort nDstWidth;
        public ushort nDstHeight;
        byte _bd3dAlloc; public bool bd3dAlloc { get { return _bd3dAlloc != 0; } set { _bd3dAlloc = (byte)(value ? 255 : 0); } }
        internal byte _bUseHWLib; public bool bUseHWLib { get { return _bUseHWLib != 0; } set { _bUseHWLib = (byte)(value ? 255 : 0); } }
        public ushort GopPicSize;
        public ushort GopRefDist;
        public MFX_GOP GopOptFlag;
        public ushort IdrInterval;
        public ushort NumRefFrame;
        public ushort AsyncDepth;
        public MFX_RATECONTROL RateControlMethod;
        public byte nRotationAngle;

        public fixed char strPluginDLLPath[QSLib.MSDK_MAX_FILENAME_LEN];
    }
}
