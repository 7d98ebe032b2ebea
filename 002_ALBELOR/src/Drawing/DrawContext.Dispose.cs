using System;

namespace ALBELOR.Drawing;

public partial class DrawContext
{
	/// <summary>
	/// Frees the clip region made by SetHDCClipRect; the Graphics belongs to the caller and is not
	/// disposed. Zeroing the handle makes a second call harmless.
	/// </summary>
	public void Dispose()
	{
		if (_CurrentClipRegion != IntPtr.Zero)
		{
			GDI.DeleteObject(_CurrentClipRegion);
			_CurrentClipRegion = IntPtr.Zero;
		}
	}
}
