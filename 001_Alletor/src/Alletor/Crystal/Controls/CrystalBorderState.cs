using System.Windows;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Alletor.Crystal.Types;

namespace Alletor.Crystal.Controls
{
	public enum CrystalBorderState
	{
		CrystalFrameRectBorder,
		CrystalSplitRectBorder,
		CrystalRoundedRectBorder,
		CrystalRoundedRectFilledBorder,
	}
}
