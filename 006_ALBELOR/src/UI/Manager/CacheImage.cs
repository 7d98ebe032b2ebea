/*
 * Holds an arbitrary drawing object together with a process-wide Id and a UTC last-touched time.
 * On demand it resolves the object to an Imaging.Image, wrapping a plain System.Drawing.Image if
 * needed, and caches that image's encoded bytes a second time here.
 */
using System;
using ALBELOR.Sys;
using SDI = System.Drawing.Imaging;
using SD = System.Drawing;
using System.Threading;

namespace ALBELOR.UI.Manager
{
	public class CacheImage
	{
		internal DateTime LastTouched;

		private byte[] _Bytes;

		/// <summary>
		/// Shared by all instances. Interlocked.Increment gives distinct ids even when instances
		/// are built concurrently; the first id is 1.
		/// </summary>
		private static int _Counter = 0;
		public int Id;

		private object _DrawingObject;
		private ALBELOR.Imaging.Image _DrawingImage;


		/// <summary>
		/// Both get and set resolve DrawingImage, which throws for unsupported objects. Changing
		/// the value after bytes are cached does not re-encode them.
		/// </summary>
		public bool IsJPG
		{
			get { return DrawingImage.IsJPG; }
			set { DrawingImage.IsJPG = value; }
		}

		/// <summary>
		/// Becomes true only after a read of Bytes returned non-null.
		/// </summary>
		public bool Downloaded
		{
			get { return _Bytes != null; }
		}

		public byte[] Bytes
		{
			// If encoding fails and returns null, _Bytes stays null and the next read tries again.
			get { return _Bytes ?? (_Bytes = DrawingImage.Bytes); }
		}

		private void SetNextId()
		{
			Id = Interlocked.Increment(ref _Counter);
		}

		/// <summary>
		/// Checks _DrawingObject, not the wrapper, so a plain System.Drawing.Image always reports
		/// false.
		/// </summary>
		public bool Permanent
		{
			get
			{
				var image = _DrawingObject as ALBELOR.Imaging.Image;
				return image != null && image.Permanent;
			}
		}

		public object DrawingObject
		{
			get { return _DrawingObject; }
		}

		internal ALBELOR.Imaging.Image DrawingImage
		{
			get { return _DrawingImage ?? (_DrawingImage = GetImageForObject()); }
		}

		private ALBELOR.Imaging.Image GetImageForObject()
		{
			var image = _DrawingObject as ALBELOR.Imaging.Image;
			if (image != null) return image;
			var drew = _DrawingObject as System.Drawing.Image;
			if (drew != null) return new Imaging.Image(drew);
			// Reached for null and for any other object type.
			throw new Exception("cannot get drawingimage for CacheImage #" + GetHashCode() + " with _DrawingObject " + Tools.ObjString(_DrawingObject));
		}

		public CacheImage(object obj)
		{
			_DrawingObject = obj;
			SetNextId();
			Touch();
		}

		internal void Touch()
		{
			LastTouched = DateTime.UtcNow;
		}
	}
}
