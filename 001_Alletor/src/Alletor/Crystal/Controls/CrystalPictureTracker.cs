namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// Tracker of a picture form, as named by ITrackerForm
	/// </summary>
	public class CrystalPictureTracker
	{
	}
}
