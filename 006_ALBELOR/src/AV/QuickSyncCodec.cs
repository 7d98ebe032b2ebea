/*
 * Decodes H.264 through QSLib.Decode, which RunDecoder starts on a thread-pool worker queued by
 * the constructor. The decoder pulls compressed input through ReadNextFrame and hands decoded
 * pictures to WriteYUVFrame. Packets pass through the h264_mp4toannexb bitstream filter into
 * CurrentOutBuf. ReadNextFrame then appends that buffer to the library's mfxBitstream and frees
 * it.
 */
using ALBELOR.Sys.Telemetry;
using ALBELOR.AV.Interop;
using ALBELOR.AV.Interop.Codec;
using ALBELOR.AV.Interop.Format;
using ALBELOR.AV.Interop.QuickSync;
using ALBELOR.AV.Interop.Util;
using System;
using System.Diagnostics;
using System.Threading;

namespace ALBELOR.AV;

public unsafe partial class QuickSyncCodec : IAcceleratedVideoDecoder
{
	private const AVPixelFormat _PixelFormat = AVPixelFormat.AV_PIX_FMT_NV12;
	private bool _Running = true;
	private AVBitStreamFilterContext* _BitStreamFilterContext;
	private AVFormatContext* _FormatCtx;
	private int m_videoStreamIdx;


	/// <summary>
	/// Stored in fields so the delegates stay reachable for as long as native code may call them.
	/// </summary>
	ReadBitstreamCallbackFunc ReadBitstreamCallback;
	WriteYUVCallbackFunc WriteYUVCallback;

	/// <summary>
	/// Filtered Annex B bytes for one packet, allocated by the filter and released with av_free in
	/// ClearCurrentOutbuf.
	/// </summary>
	private byte* CurrentOutBuf = null;
	private int CurrentOutBufSize = 0;
	private AVCodecContext* _CodecContext = null;

	private AVPacket* CurrentPacket;
	private AVFrame* CurrentFrame;

	bool SizeWarned = false;



	/// <summary>
	/// Writes all debugging statements to the debugger output window.
	/// </summary>
	public static bool DebugOutput = false;

	object _LockObject = new();


	/// <summary>
	/// Initialize a hardware video decoder for the specified codec context.
	/// </summary>
	/// <param name="context"></param>
	public QuickSyncCodec( AVCodecContext* context )
	{
		_CodecContext = context;

		// Decoding runs off the caller's thread, so the constructor returns before the filter is
		// set up.
		ThreadPool.QueueUserWorkItem( _ => RunDecoder() );
	}

	private void InitBitStreamFilterContext()
	{
		_BitStreamFilterContext = Lib.av_bitstream_filter_init( "h264_mp4toannexb" );
		if (_BitStreamFilterContext == null)
		{
			throw new Exception( "Could not aquire h264_mp4toannexb filter" );
		}
	}


	public void RunDecoder()
	{
		InitBitStreamFilterContext();
		// Runs a callback round trip through QSLib before decoding; in debug builds any result
		// other than 4 fails the assert.
		var t = QSLib.AddOne( i => i + 1, 3 );
		Debug.Assert( t == 4 );



		DecodeInputParams p = new DecodeInputParams();
		p.bUseHWLib = true;
		p.videoType = QSLib.MFX_CODEC_AVC;
		p.memType = MemType.SYSTEM_MEMORY;
		p.mode = WorkMode.WM_METRICS;
		p.nAsyncDepth = 1;
		p.bIsMVC = false;
		ReadBitstreamCallback = new ReadBitstreamCallbackFunc( ReadNextFrame );
		p.readCallback = ReadBitstreamCallback;
		WriteYUVCallback = new WriteYUVCallbackFunc( WriteYUVFrame );
		p.writeCallback = WriteYUVCallback;

		QSLib.Decode( ref p );
	}



	private void ClearCurrentOutbuf()
	{
		if (CurrentOutBuf != null)
		{
			Lib.av_free( CurrentOutBuf );
			CurrentOutBuf = null;
			CurrentOutBufSize = 0;
		}
	}

	private void ConvertPacketToOutputBuf( AVCodecContext* codec, AVPacket* packet )
	{
		byte* newBuf;
		int outBufSize;
		// Bit 0 of the packet flags is FFmpeg's keyframe flag, passed to the filter as its
		// keyframe argument.
		var flag = ((int)packet->flags & 1);
		Lib.av_bitstream_filter_filter( _BitStreamFilterContext, codec, null, &newBuf, &outBufSize, (byte*)packet->data, packet->size, flag );
		CurrentOutBuf = newBuf;
		CurrentOutBufSize = outBufSize;
	}




	private mfxStatus ReadNextFrame( mfxBitstream* pBS )
	{
		var totalReadLength = 0;

		if (DebugOutput)
			Debug.WriteLine( $"f:{pBS->DataFlag} l:{pBS->DataLength} o:{pBS->DataOffset} dts:{pBS->DecodeTimeStamp} ft:{pBS->FrameType} maxl:{pBS->MaxLength} ps:{pBS->PicStruct} ts:{pBS->TimeStamp}" );

		// Moves the bytes the decoder has not consumed to the front of the buffer so new data can
		// be appended after them.
		if (pBS->DataLength != 0)
			Lib.MemCopy( pBS->Data, pBS->Data + pBS->DataOffset, (int)pBS->DataLength );
		pBS->DataOffset = 0;


		while (ReadIntoCurrentOutBuf())
		{

			var maxlength = pBS->MaxLength - pBS->DataLength;

			// Example: MaxLength 1000 and DataLength 300 leave 700 bytes, so a 500-byte packet
			// fits and a following 400-byte one does not. The loop then breaks with CurrentOutBuf
			// still held.
			if (maxlength < CurrentOutBufSize)
			{
				// Only a packet that cannot fit even on its own is reported as NOT_ENOUGH_BUFFER.
				if (totalReadLength == 0)
				{
					Debug.WriteLine( "read into buffer not enough space: " + maxlength + " < " + CurrentOutBufSize + " offset:" + pBS->DataOffset + " len:" + pBS->DataLength + " max:" + pBS->MaxLength );
					return mfxStatus.MFX_ERR_NOT_ENOUGH_BUFFER;
				}
				break;
			}


			Lib.MemCopy( pBS->Data + pBS->DataLength, CurrentOutBuf, CurrentOutBufSize );

			pBS->DataLength += (uint)CurrentOutBufSize;

			totalReadLength += CurrentOutBufSize;

			ClearCurrentOutbuf();
		}

		// MORE_DATA signals that no packet was appended in this call.
		return totalReadLength == 0 ? mfxStatus.MFX_ERR_MORE_DATA : mfxStatus.MFX_ERR_NONE;
	}

	private void Reset()
	{
		// Seeks the video stream to timestamp 0 with no seek flags.
		var ret = Lib.av_seek_frame( _FormatCtx, m_videoStreamIdx, 0, 0 );
		Lib.CheckAVError( ret, "Couldn't seek to beginning of stream" );
	}

	public void Dispose() => Close();

	public AVPixelFormat PixelFormat => _PixelFormat;
}
