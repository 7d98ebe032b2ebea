/*
 * Extension methods write a Bitmap as JPEG at quality 100 to a file path or a stream, reusing the
 * codec and parameters cached as statics on Image.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;

namespace ALBELOR.Imaging
{
	public static class BitmapExtension
	{

		public static void SaveBestQualityJpeg(this Bitmap bitmap, string filePath)
		{
			bitmap.Save(filePath, Image.JpegCodecInfo, Image.Quality100);
		}

		public static void SaveBestQualityJpeg(this Bitmap bitmap, Stream stream)
		{
			bitmap.Save(stream, Image.JpegCodecInfo, Image.Quality100);
		}

	}



}
