using System;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// Sent with CrystalCollector.ImageUpdated when an image or its thumbnail changes
	/// </summary>
	public class CrystalImageUpdateEventArgs : EventArgs
	{
		// The updated image
		public CrystalImageItem crystalImage;
		// Its index in the model, -1 when not known
		public int imageIndex = -1;
		// The model's item count at the time of the update
		public int imageCount = 0;

		public CrystalImageUpdateEventArgs(CrystalImageItem theImage)
		{
			crystalImage = theImage;
		}
	}
}
