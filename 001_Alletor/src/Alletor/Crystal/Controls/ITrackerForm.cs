/*
 * Internal contract for forms that expose a read-only CrystalPictureTracker.
 */
using System.Windows.Forms;

namespace Alletor.Crystal.Controls
{
	internal interface ITrackerForm
	{
		CrystalPictureTracker Tracker
		{
			get;
		}
	}
}
