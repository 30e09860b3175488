using System.Drawing;
using System.Windows.Forms;
using Alletor.Crystal.Tools;
using System.Drawing.Imaging;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// Size and expand/collapse images of a group header.
	/// </summary>
	public class CrystalHeaderStyle
	{
		/// <summary>
		/// Loads the default collapsed and expanded images
		/// </summary>
		public CrystalHeaderStyle()
		{
			// Both default icons are resources in the assembly that defines this type.
			CollapsedImage = CrystalTools.GetAssemblyImage(System.Reflection.Assembly.GetAssembly(typeof(CrystalHeaderStyle)), CrystalTools.CollapsedImageName);
			ExpandedImage = CrystalTools.GetAssemblyImage(System.Reflection.Assembly.GetAssembly(typeof(CrystalHeaderStyle)), CrystalTools.ExpandedImageName);
		}

		#region Public Member Variables
		/// <summary>
		/// Size of the header
		/// </summary>
		public Size HeaderSize
		{
			get { return _headerSize; }
			set { _headerSize = value; }
		}

		/// <summary>
		/// Image shown when the header is collapsed
		/// </summary>
		public Image CollapsedImage
		{
			get { return _collapsedImage; }
			set { _collapsedImage = value; }
		}

		/// <summary>
		/// Image shown when the header is expanded
		/// </summary>
		public Image ExpandedImage
		{
			get { return _expandedImage; }
			set { _expandedImage = value; }
		}
		#endregion

		#region Private Member Variables
		/// <summary>
		/// A header is 25 by 25 pixels unless HeaderSize is set.
		/// </summary>
		private Size _headerSize = new Size(25, 25);

		private Image _collapsedImage;
		private Image _expandedImage;
		#endregion
	}
}
