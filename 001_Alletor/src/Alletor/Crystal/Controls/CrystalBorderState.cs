/*
 * Names four border variants, frame, split, rounded and rounded filled, numbered 0 to 3.
 */
using System.Windows;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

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
