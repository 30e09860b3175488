/*
 * Declares three enumerations for view modes, sort keys and filter choices; no member has an
 * explicit value, so each takes its position counting from zero.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Raldanex.Windows.Forms.Native;
using log4net;

namespace Alletor.Crystal.Controls
{
	#region enumeration

	public enum CrystalViewMode
	{
		SplitView,
		ThumbView,
		ImageView,
		FullScreenView,
		SlideShowMode,
	}

	/// <summary>
	/// The blank lines group name and type keys, then the two time keys; DisplayName ends the list
	/// with value 4.
	/// </summary>
	public enum CrystalSortType
	{
		ImageName,
		ImageType,

		CreationTime,
		LastWriteTime,

		DisplayName,
	}

	public enum CrystalFilterType
	{
		AllImages,
		ModifiedImages,
		CustomFilter,
	}

	#endregion

	#region delegate, structure

	#endregion

	#region Exception

	#endregion
}
