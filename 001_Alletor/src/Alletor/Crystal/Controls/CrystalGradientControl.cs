using System.ComponentModel;
using System.Windows.Forms;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// Base of the library's painted controls
	/// </summary>
	[ToolboxItem(false), DesignerCategory("code")]
	public class CrystalGradientControl : Control
	{
		/// <summary>
		/// Repaints the whole control
		/// </summary>
		public virtual void RedrawControl()
		{
			Invalidate();
		}
	}
}
