using System.Drawing.Imaging;
using Alletor.Crystal.FileFormats;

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
