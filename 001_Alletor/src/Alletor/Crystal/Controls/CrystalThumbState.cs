/*
 * Names thumbnail states; Normal is 0, the default of an unset field.
 */
namespace Alletor.Crystal.Controls
{
	public enum CrystalThumbState
	{
		Normal,
		Pressed,
		Erased,
		Hover,
		Disabled,
	}
}
