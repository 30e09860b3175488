/*
 * Names the image source kinds, file, archive, design and memory, numbered 0 to 5.
 */
using System.Drawing.Imaging;

namespace Alletor.Crystal.Controls
{
	public enum CrystalCollectorType
	{
		CrystalFileCollector,
		CrystalZipCollector,
		CrystalMemoryZipCollector,
		CrystalRarCollector,
		CrystalDesignCollector,
		CrystalMemoryCollector,
	}
}
