using static ALBELOR.Sys.AlignmentChecks;
using System;
using System.Runtime.InteropServices;


namespace ALBELOR.AV.Interop.QuickSync
{
    [Include("sDecodeInputParams")]
    public unsafe struct DecodeInputParams
    {
        public uint videoType;
        public WorkMode mode;
        public MemType memType;
        byte _bUseHWLib; public bool bUseHWLib { get { return _bUseHWLib != 0; } set { _bUseHWLib = (byte)(value ? 255 : 0); } }
        byte _bIsMVC; public bool bIsMVC { get { return _bIsMVC != 0; } set { _bIsMVC = (byte)(value ? 255 : 0); } }
        byte _bLowLat; public bool bLowLat { get { return _bLowLat != 0; } set { _bLowLat = (byte)(value ? 255 : 0); } }
        byte _bCalLat; public bool bCalLat { get { return _bCalLat != 0; } set { _bCalLat = (byte)(value ? 255 : 0); } }
        public uint nWallCell;
        public uint nWallW;
        public uint nWallH;
        public uint nWallMonitor;
        public uint nWallFPS;
        byte _bWallNoTitle; public bool bWallNoTitle { get { return _bWallNoTitle != 0; } set { _bWallNoTitle = (byte)(value ? 255 : 0); } }
        public uint nWallTimeout;
        public uint numViews;
        public uint nRotation;
        public ushort nAsyncDepth;

        public fixed char strSrcFile[QSLib.MSDK_MAX_FILENAME_LEN];
        public fixed char strDstFile[QSLib.MSDK_MAX_FILENAME_LEN];
        public fixed char strPluginPath[QSLib.MSDK_MAX_FILENAME_LEN];
        IntPtr _readCallback; public ReadBitstreamCallbackFunc readCallback { set { _readCallback = Marshal.GetFunctionPointerForDelegate<ReadBitstreamCallbackFunc>(value); } }
        IntPtr _writeCallback; public WriteYUVCallbackFunc writeCallback { set { _writeCallback = Marshal.GetFunctionPointerForDelegate<WriteYUVCallbackFunc>(value); } }
        IntPtr _initDecodeCallback; public InitDecodeCallbackFunc initDecodeCallback { set { _initDecodeCallback = Marshal.GetFunctionPointerForDelegate<InitDecodeCallbackFunc>(value); } }
    }
}
