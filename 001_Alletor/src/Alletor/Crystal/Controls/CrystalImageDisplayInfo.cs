/*
 * Holds the image being displayed with its placement rectangle, zoom scale and title, as public
 * fields that callers read and set directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// Contains information about a currently displayed image.
	/// </summary>
	[ToolboxItem(false)]
	public class CrystalImageDisplayInfo
	{
		public Image DisplayImage;
		public Rectangle imageRect = new Rectangle(0, 0, 0, 0);
		public float zoomScale = 1.0F;
		public string imageTitle = String.Empty;

		public CrystalImageDisplayInfo()
		{
			DisplayImage = null;
			imageTitle = String.Empty;
		}

		/// <summary>
		/// Only the image and title are set here; the rectangle and zoom keep their starting
		/// values.
		/// </summary>
		public CrystalImageDisplayInfo(Image displayImage, string imageCaption)
		{
			DisplayImage = displayImage;
			imageTitle = imageCaption;
		}
	}
}
