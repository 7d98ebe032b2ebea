/*
 * Wraps a System.Drawing.Image and uses the wrapped image object itself as the lock for drawing,
 * saving, cloning, encoding and rotating, so those calls run one at a time per image. Bytes
 * encodes the image once, as JPEG or PNG, and caches the result; RotateFlip clears that cache and
 * refreshes the stored Size. Static helpers build a grayscale matrix and a tint matrix for
 * TintImage, and look up encoders by MIME type or format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace ALBELOR.Imaging
{
	public class Image
	{
		/// <summary>
		/// These weights sum to 1.0 (0.3086 + 0.6094 + 0.082), so white stays white after the gray
		/// conversion.
		/// </summary>
		public static float LuminosityRed = 0.3086f;
		public static float LuminosityGreen = 0.6094f;
		public static float LuminosityBlue = 0.082f;
		static float[] grayvector = new float[] { LuminosityRed, LuminosityGreen, LuminosityBlue, 0, 0 };
		/// <summary>
		/// GDI+ multiplies the pixel as a row vector by this matrix, so row i holds input channel
		/// i's share of every output channel. Pure red (1,0,0) becomes 0.3086 in R, G and B, and
		/// alpha passes through unchanged.
		/// </summary>
		static ColorMatrix graymatrix = new ColorMatrix(new float[][]{
			new float[]{LuminosityRed,   LuminosityRed,    LuminosityRed,   0, 0},
			new float[]{LuminosityGreen, LuminosityGreen,  LuminosityGreen, 0, 0},
			new float[]{LuminosityBlue,  LuminosityBlue,   LuminosityBlue,  0, 0},
			new float[]{       0,                               0,                              0,          1, 0},
			new float[]{       0,                               0,                              0,          0, 1}
		});

		private System.Drawing.Image _Image;
		private Size _Size;

		/// <summary>
		/// This is set when the type is initialized and is null if no encoder reports "image/jpeg".
		/// </summary>
		public readonly static ImageCodecInfo JpegCodecInfo = GetImageCodeInfoForMimeType("image/jpeg");
		public readonly static EncoderParameters Quality100 = GetQualityEncoderParameters(100);

		/// <summary>
		/// Converts src to gray level g, then maps each channel to bk + g*(fg - bk), so black
		/// becomes the background colour and white comes close to the foreground. Dividing by 256
		/// means a channel of 255 gives 0.996, not 1.0. Example: background black, foreground
		/// (255,0,0), g = 0.5 gives red ≈ 0.498. The caller owns the returned bitmap; the gray
		/// intermediate is disposed here.
		/// </summary>
		public static Bitmap TintImage(Bitmap src, Color background, Color foreground)
		{
			int width = src.Width;
			int height = src.Height;

			float bkR = background.R / 256.0f;
			float bkG = background.G / 256.0f;
			float bkB = background.B / 256.0f;
			float fgR = foreground.R / 256.0f;
			float fgG = foreground.G / 256.0f;
			float fgB = foreground.B / 256.0f;

			ColorMatrix matrix = new ColorMatrix(new float[][]{
							new float[]{fgR-bkR,  0,  0, 0, 0},
							new float[]{ 0,  fgG-bkG,  0, 0, 0},
							new float[]{ 0,  0,  fgB-bkB, 0, 0},
							new float[]{ 0,  0,  0, 1, 0},
							new float[]{ bkR,  bkG,  bkB, 0, 1}});

			Bitmap Gray = Image.ApplyColorMatrix(src, graymatrix, PixelFormat.Format32bppArgb);
			Bitmap Tinted = Image.ApplyColorMatrix(Gray, matrix, PixelFormat.Format32bppPArgb);
			Gray.Dispose();
			return Tinted;
		}

		/// <summary>
		/// Draws src at its full size onto a new bitmap of the given pixel format through the
		/// matrix. The caller owns the result.
		/// </summary>
		private static Bitmap ApplyColorMatrix(Bitmap src, ColorMatrix matrix, PixelFormat pixelformat)
		{
			ImageAttributes attributes = new ImageAttributes();

			attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

			int width = src.Width;
			int height = src.Height;

			Bitmap dest = new Bitmap(src.Width, src.Height, pixelformat);

			using (Graphics graph = Graphics.FromImage(dest))
			{
				Rectangle rect = new Rectangle(0, 0, width, height);

				graph.DrawImage(src, rect,
					0, 0, width, height,
					GraphicsUnit.Pixel,
					attributes);
			}

			return dest;
		}

		public Size Size
		{
			get { return _Size; }
		}

		public int Width
		{
			get { return _Size.Width; }
		}

		public int Height
		{
			get { return _Size.Height; }
		}

		public bool Permanent = false;

		private byte[] _Bytes = null;
		/// <summary>
		/// Takes the value of EnableJPG when the instance is created; changing EnableJPG later does
		/// not affect existing instances.
		/// </summary>
		public bool IsJPG = EnableJPG;

		/// <summary>
		/// Reads Size while holding the image's lock, the same lock every other member takes on
		/// this object.
		/// </summary>
		public Image(System.Drawing.Image image)
		{
			_Image = image;
			Monitor.Enter(image);
			try
			{
				_Size = image.Size;
			}
			finally
			{
				Monitor.Exit(image);
			}
		}

		public void Draw(System.Drawing.Graphics graphics, Rectangle rect)
		{
			Monitor.Enter(_Image);
			try
			{
				try
				{
					graphics.DrawImage(_Image, rect);
				}
				catch { throw; }
			}
			finally
			{
				Monitor.Exit(_Image);
			}
		}

		internal void Draw(System.Drawing.Graphics graphics, RectangleF rectf)
		{
			Monitor.Enter(_Image);
			try
			{
				try
				{
					// Skips drawing when the pixel format is 0 (Undefined) and returns without
					// error.
					if (_Image.PixelFormat != 0)
						graphics.DrawImage(_Image, rectf);
				}
				catch { throw; }
			}
			finally
			{
				Monitor.Exit(_Image);
			}
		}

		internal void Save(Stream stream, ImageFormat savetyp)
		{
			Monitor.Enter(_Image);
			try
			{
				try { _Image.Save(stream, savetyp); }
				catch { throw; }
			}
			finally
			{
				Monitor.Exit(_Image);
			}
		}

		public void Save(string path, ImageFormat savetyp)
		{
			FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
			this.Save(fs, savetyp);
			fs.Close();
		}

		/// <summary>
		/// Bytes uses these parameters with JpegCodecInfo only when they are non-null and IsJPG is
		/// set; otherwise the default Save for the format is used.
		/// </summary>
		public static EncoderParameters JpegEncoderParameters = null;
		private static ImageCodecInfo _JpegCodecInfo = null;
		public static bool EnableJPG = true;

		/// <summary>
		/// The MIME comparison is exact and case-sensitive. Returns null when no encoder matches.
		/// </summary>
		public static ImageCodecInfo GetImageCodeInfoForMimeType(string mimeType)
		{
			foreach (ImageCodecInfo ici in ImageCodecInfo.GetImageEncoders())
			{
				if (ici.MimeType == mimeType)
					return ici;
			}
			return null;
		}

		/// <summary>
		/// Searches the decoder list and matches on the format GUID; returns null if none matches.
		/// </summary>
		public static ImageCodecInfo GetEncoder(ImageFormat format)
		{
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
			{
				if (codec.FormatID == format.Guid)
				{
					return codec;
				}
			}
			return null;
		}

		public static EncoderParameters GetQualityEncoderParameters(int quality)
		{
			EncoderParameter qualityParam =
				new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
			EncoderParameters encoderParams = new EncoderParameters(1);
			encoderParams.Param[0] = qualityParam;
			return encoderParams;
		}


		/// <summary>
		/// Double-checked caching: the outer null test avoids locking once bytes exist, and the
		/// inner test covers another thread that filled them while this one waited. If encoding
		/// throws, the error is traced, null is returned and the next read tries again.
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				if (_Bytes == null && _Image != null)
				{
					lock (_Image)
					{
						if (_Bytes == null)
						{
							try
							{
								using (MemoryStream mem = new MemoryStream())
								{
									if (IsJPG && JpegEncoderParameters != null)
									{
										_Image.Save(mem, JpegCodecInfo, JpegEncoderParameters);
									}
									else
									{
										ImageFormat format = IsJPG ? ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png;
										_Image.Save(mem, format);
									}
									mem.Close();
									// MemoryStream.ToArray still returns the contents after Close.
									_Bytes = mem.ToArray();
								}
							}
							catch (Exception e)
							{
								Trace.WriteLine($"error creating byte array for image: {e}");
							}
						}
					}
				}

				return _Bytes;
			}
		}

		private void DebugBytes(string filename, byte[] _Bytes)
		{
			if (File.Exists(filename)) return;
			Trace.WriteLine("debugbytes " + Path.GetFullPath(filename));
			FileStream f = new FileStream(filename, FileMode.Create);
			f.Write(_Bytes, 0, _Bytes.Length);
			f.Close();
		}

		/// <summary>
		/// Finds the codec by its upper-cased FormatDescription being "JPEG" and keeps it in the
		/// static field.
		/// </summary>
		private ImageCodecInfo JpegCodec
		{
			get
			{
				if (_JpegCodecInfo == null)
				{
					ImageCodecInfo[] CodecInfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
					for (int i = 0; i < CodecInfo.Length; i++)
					{
						if (CodecInfo[i].FormatDescription.ToUpper() == "JPEG")
						{
							_JpegCodecInfo = CodecInfo[i];
							break;
						}
					}
				}
				return _JpegCodecInfo;
			}
		}

		/// <summary>
		/// The clone is made under the lock and belongs to the caller.
		/// </summary>
		public System.Drawing.Image GetImageClone()
		{
			Monitor.Enter(_Image);
			try
			{
				return (System.Drawing.Image)_Image.Clone();
			}
			catch { throw; }
			finally
			{
				Monitor.Exit(_Image);
			}
		}

		/// <summary>
		/// Rotation changes the image in place. A 90-degree turn swaps width and height, so Size is
		/// re-read, and clearing _Bytes makes the next Bytes call re-encode.
		/// </summary>
		public void RotateFlip(RotateFlipType rotateFlipType)
		{
			lock (_Image)
			{
				_Image.RotateFlip(rotateFlipType);
				_Size = _Image.Size;
				_Bytes = null;
			}
		}

		/// <summary>
		/// GDI+ images created from a stream need that stream to stay open as long as the image is
		/// used.
		/// </summary>
		public static Image FromStream(Stream imgStream)
		{
			return new Image(System.Drawing.Image.FromStream(imgStream));
		}
		public static Image FromFile(string imgFile)
		{
			return new Image(System.Drawing.Image.FromFile(imgFile));
		}

	}
}
