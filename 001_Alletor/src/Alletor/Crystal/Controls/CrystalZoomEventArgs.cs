/*
 * Carries to zoom handlers whether to magnify, the size mode in use and the current zoom scale,
 * all given to the constructor as public fields.
 */
using System;

namespace Alletor.Crystal.Controls
{
	public class CrystalZoomEventArgs : EventArgs
	{
		public SizeMode CurrentSizeMode;
		public float CurrentZoomScale;
		public bool ZoomMagnify;

		public CrystalZoomEventArgs(bool magnify, SizeMode sizeMode, float currentScale)
		{
			CurrentSizeMode = sizeMode;
			CurrentZoomScale = currentScale;
			ZoomMagnify = magnify;
		}

	}
}
