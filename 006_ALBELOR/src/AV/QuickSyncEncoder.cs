/*
 * Encodes images to H.264 through QSLib.Encode. AddImage and ReadCallback pass frames through a
 * single slot, CurrentImage, guarded by LockObject with Monitor Wait and Pulse. Run waits for the
 * first image to size the encoder, opens FilePath if set, blocks in Encode, then closes its
 * outputs. WriteCallback copies each encoded chunk into a reused buffer and forwards it to
 * BytesEncoded, the file and the UDP client. A null image becomes an empty sentinel that makes
 * ReadCallback return -1.
 */
using ALBELOR.AV.Interop;
using ALBELOR.AV.Interop.QuickSync;
using ALBELOR.Data;
using ALBELOR.Sys;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using ALBELOR.AV.Interop.Util;
using ALBELOR.AV.Interop.Codec;

namespace ALBELOR.AV;

public unsafe class QuickSyncEncoder : IAVEncoder
{
	private AVImage LastImage = null;
	private byte[] WriteBuffer = null;
	UdpClient _UdpClient = null;
	const int MaxPacketSize = 1400;
	byte[] SendBuffer = new byte[MaxPacketSize];


	object LockObject = new object();
	private AVImage CurrentImage = null;

	int FramesPerSecond = 25;

	public string FilePath = null;

	private Stream OutStream = null;

	int _VideoFrameCount = 0;

	/// <summary>
	/// 
	/// </summary>
	/// <param name="image"></param>
	public void AddImage( AVImage image )
	{
		lock (LockObject)
		{
			// Blocks the producer until the previous image has been taken, so at most one image is
			// pending.
			while (CurrentImage != null)
				Monitor.Wait( LockObject );

			if (image == null)
			{
				// A zero-size image marks the end of input for ReadCallback.
				CurrentImage = new AVImage( Size.Empty, AVPixelFormat.AV_PIX_FMT_NONE, false );
			}
			else
			{
				// The pixels are copied, so the caller may reuse or release its own image after
				// this returns.
				CurrentImage = new AVImage( image.Size, image.PixelFormat );
				CurrentImage.CopyPositionFrom( image );
				CurrentImage.CopyPixelsFrom( image );
			}

			// The count includes the end-of-input sentinel.
			_VideoFrameCount++;

			Monitor.Pulse( LockObject );
		}
	}

	public void Run()
	{
		InputParams p = new();

		p.CodecId = QSLib.MFX_CODEC_AVC;
		p.bUseHWLib = true;
		p.ColorFormat = QSLib.MFX_FOURCC_YV12;

		// Only waits for the first image and leaves it in the slot, so ReadCallback still receives
		// it.
		lock (LockObject)
			while (CurrentImage == null)
				Monitor.Wait( LockObject );

		p.nTargetUsage = MFX_TARGETUSAGE.MFX_TARGETUSAGE_7;

		var size = CurrentImage.Size;
		// Width and height are cast to ushort, so sizes above 65535 wrap.
		p.nWidth = (ushort)size.Width;
		p.nHeight = (ushort)size.Height;
		p.dFrameRate = FramesPerSecond;
		p.nBitRate = 8000;
		p.nDstWidth = p.nWidth;
		p.nDstHeight = p.nHeight;

		if (FilePath != null)
			OutStream = new FileStream( FilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None );

		var result = QSLib.Encode( ref p );
		Debug.WriteLine( "result code: " + result );



		if (_UdpClient != null)
			_UdpClient.Close();

		if (OutStream != null)
			OutStream.Close();
	}




	private void ReleaseLastImage()
	{
		if (LastImage != null)
		{
			AVImage.Release( ref LastImage );
		}
	}

	private int ReadCallback( byte* picPtr, ushort width, ushort height, ushort pitch, ushort viewId, out byte* srcPtr, out ushort srcPitch, out ushort srcUVPitch )
	{
		// Frees the frame handed out by the previous call before taking the next one.
		ReleaseLastImage();

		lock (LockObject)
		{
			while (CurrentImage == null)
				Monitor.Wait( LockObject );

			// Emptying the slot and pulsing lets a waiting AddImage store the next image.
			LastImage = CurrentImage;
			CurrentImage = null;

			Monitor.Pulse( LockObject );
		}

		if (LastImage == null || LastImage.Size == Size.Empty)
		{
			srcPtr = null;
			srcPitch = 0;
			srcUVPitch = 0;
			return -1;
		}

		var frame = LastImage.Frame;
		srcPtr = (byte*)frame->data[0];
		srcPitch = (ushort)frame->linesize[0];
		srcUVPitch = (ushort)frame->linesize[1];

		// Checks that the three planes lie back to back. For example, height 720 and pitch 1280
		// put plane 1 at 921600 bytes after plane 0, and plane 2 at 360 times the UV pitch after
		// plane 1.
		Debug.Assert( (IntPtr)frame->data[1] == (IntPtr)frame->data[0] + height * srcPitch );
		Debug.Assert( (IntPtr)frame->data[2] == (IntPtr)frame->data[1] + height / 2 * srcUVPitch );


		return 0;
	}

	public delegate void BytesEncodedDelegate( byte[] data, int length, long timeStamp );

	public event BytesEncodedDelegate BytesEncoded;

	private int WriteCallback( ulong TimeStamp, byte* Data, uint DataOffset, uint DataLength, uint MaxLength, ushort PicStruct, ushort FrameType, ushort DataFlag )
	{
		// The buffer only grows, so it can be longer than the data, and DataLength is passed along
		// with it.
		if (WriteBuffer == null || WriteBuffer.Length < DataLength)
			WriteBuffer = new byte[DataLength];

		fixed (byte* pBuffer = WriteBuffer)
			Lib.MemCopy( pBuffer, Data + DataOffset, (int)DataLength );


		if (BytesEncoded != null)
			BytesEncoded( WriteBuffer, (int)DataLength, (long)TimeStamp );

		if (OutStream != null)
			OutStream.Write( WriteBuffer, 0, (int)DataLength );

		if (_UdpClient != null)
		{
			// Splits the chunk into datagrams of at most 1400 bytes; 3000 bytes go out as 1400,
			// 1400 and 200.
			for (int i = 0; i < DataLength; i += MaxPacketSize)
			{
				var sendLen = MaxPacketSize;

				if (i + sendLen > DataLength)
					sendLen = (int)DataLength - i;

				Array.Copy( WriteBuffer, i, SendBuffer, 0, sendLen );

				_UdpClient.Send( SendBuffer, sendLen );
			}

		}

		return 0;
	}

	public void AppendChunk( IChunk chunk )
	{
		// Chunks that are not images are ignored.
		if (chunk is AVImage)
			AddImage( (object)chunk as AVImage );
	}

	public bool LimitReached => false;

	public int VideoFrameCount => _VideoFrameCount;

	public void Dispose()
	{
		// Skips CurrentImage when it is the same object as LastImage, so that object is not
		// disposed twice.
		if (CurrentImage != null && CurrentImage != LastImage)
			CurrentImage.Dispose();

		ReleaseLastImage();
	}
}
