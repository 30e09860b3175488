/*
 * Declares the viewer's image size modes, slide directions and slideshow transition effects.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using Alletor.Crystal;
using Alletor.Crystal.Controls;

namespace Alletor.Crystal.Controls
{
	#region Enumeration

	public enum SizeMode
	{
		Scrollable,
		RatioStretch,
		CDisplay
	}

	public enum SlideType
	{
		LeftSlide,
		RightSlide,
		TopSlide,
		BottomSlide
	}

	public enum SlideShowEffect
	{
		Fade,
		Iris,
		Slide,
		Spin,
		/// <summary>
		/// Cycle is pinned to 9, so values 4 to 8 are left unnamed.
		/// </summary>
		Cycle = 9

	}
	#endregion
}
