/*
 * Contract for an archive-backed source; InitCompressedFile takes the archive name, and unpack and
 * removal report success.
 */
namespace Alletor.Crystal.Controls
{
	public interface ICrystalCompressedCollector
	{
		string UnpackLocationRoot {get; set;}

		string CompressedFileName {get; set;}

		object CompressedFile { get;}

		void InitCompressedFile(string compressedFileName);
		bool UncompressFiles();
		bool RemovedUncompressedFiles();
	}
}
