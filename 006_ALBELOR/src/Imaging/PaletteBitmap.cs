/*
 * Saves a bitmap as PNG, passing an 8-bit ColorDepth encoder parameter. The PNG codec and the
 * parameter set are each found once on first use and kept in static fields.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace ALBELOR.Imaging
{
	public class PaletteBitmap
	{
		private static EncoderParameters _EncoderParameters8Bit;
		private static ImageCodecInfo _PNGCodec;

		public static void Save8bppPNG(Bitmap bitmap, string filePath)
		{
			bitmap.Save(filePath, PNGCodec, EncoderParameters8Bit);
		}

		private static EncoderParameters EncoderParameters8Bit
		{
			get
			{
				if (_EncoderParameters8Bit == null)
				{
					// The parameterless EncoderParameters constructor makes exactly one slot,
					// which index 0 fills.
					EncoderParameters encoderParametersTemp = new EncoderParameters();
					encoderParametersTemp.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (byte)8);
					_EncoderParameters8Bit = encoderParametersTemp;
				}
				return _EncoderParameters8Bit;
			}
		}

		private static ImageCodecInfo PNGCodec
		{
			get
			{
				if (_PNGCodec == null) _PNGCodec = GetPNGCodec();
				return _PNGCodec;
			}
		}

		private static ImageCodecInfo GetPNGCodec()
		{
			foreach (ImageCodecInfo imageCodecInfo in ImageCodecInfo.GetImageEncoders())
			{
				if (imageCodecInfo.FormatID == ImageFormat.Png.Guid) return imageCodecInfo;
			}
			// Throws when GDI+ has no PNG encoder. The cache is set only on success, so the next
			// call searches again.
			throw new Exception("no png encoder found");
		}

	}
}
