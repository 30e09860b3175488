/*
 * Picks and prepares an image collector for a source path. The string overload maps the lowercased
 * file extension to a collector type: .cbz and .zip go to the memory zip collector, .cbr and .rar
 * to the rar collector, and anything else, including a null or empty path, to the file collector.
 * It builds that collector through the type overload and then hands it to InitCollectorSource. A
 * settable static DefaultFactory lets callers put in a subclass that overrides any of these
 * virtual methods.
 */
using System;
using System.IO;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
	public class CrystalCollectorFactory
	{
		static CrystalCollectorFactory _defaultFactory = new CrystalCollectorFactory();
		/// <summary>
		/// Shared by the whole process: assigning a new factory changes what every later caller of
		/// DefaultFactory gets.
		/// </summary>
		public static CrystalCollectorFactory DefaultFactory
		{
			get
			{
				return _defaultFactory;
			}
			set
			{
				_defaultFactory = value;
			}
		}

		public virtual CrystalCollector CreateCollector(string sourcePath)
		{
			CrystalCollector theCollector = null;
			if (!string.IsNullOrEmpty(sourcePath))
			{
				string sourceExtension = Path.GetExtension(sourcePath);
				// Lowercasing lets ".CBZ" or ".Rar" match the comparisons below.
				sourceExtension = sourceExtension.ToLower();
				if (sourceExtension == ".cbz" ||
					sourceExtension == ".zip")
				{
					theCollector = CreateCollector(CrystalCollectorType.CrystalMemoryZipCollector);
				}
				else if (sourceExtension == ".cbr" ||
					sourceExtension == ".rar")
				{
					theCollector = CreateCollector(CrystalCollectorType.CrystalRarCollector);
				}
			}
			// Unknown extensions and empty paths both end up here with a file collector.
			if (theCollector == null)
			{
				theCollector = CreateCollector(CrystalCollectorType.CrystalFileCollector);
			}
			// This runs even when sourcePath is null or empty, so InitCollectorSource must handle
			// that case.
			InitCollectorSource(sourcePath, theCollector);
			return theCollector;
		}

		public virtual CrystalCollector CreateCollector(CrystalCollectorType collectorType)
		{
			CrystalLogger.LogEvent(string.Format("Factory creating a collector for type: {0}", collectorType));
			// CrystalZipCollector is only reachable by asking for its type here, because no
			// extension maps to it; the default branch covers the file collector and any unlisted
			// type.
			switch (collectorType)
			{
				case CrystalCollectorType.CrystalZipCollector:
					return new CrystalZipCollector();
				case CrystalCollectorType.CrystalMemoryZipCollector:
					return new CrystalMemoryZipCollector();
				case CrystalCollectorType.CrystalRarCollector:
					return new CrystalRarCollector();
				case CrystalCollectorType.CrystalDesignCollector:
					return new CrystalDesignCollector();
				case CrystalCollectorType.CrystalMemoryCollector:
					return new CrystalMemoryCollector();
				default:
					return new CrystalFileCollector();
			}
		}

		public virtual void InitCollectorSource(string sourcePath, CrystalCollector collector)
		{
			if (!string.IsNullOrEmpty(sourcePath))
			{
				CrystalLogger.LogEvent(string.Format("Factory initializing {0} for source: {1}", collector.GetType(), sourcePath));
			}
			else
			{
				CrystalLogger.LogEvent(string.Format("Factory initializing {0} for null source: {1}", collector.GetType(), "default is My Pictures folder."));
			}
			// A compressed collector gets the path as the archive to unpack, null included, while
			// any other collector takes it as its image location.
			if (collector is ICrystalCompressedCollector)
			{
				ICrystalCompressedCollector compressedCollector = (ICrystalCompressedCollector)collector;
				compressedCollector.InitCompressedFile(sourcePath);
			}
			else
			{
				// With no path, the collector keeps whatever ImageLocation it already had.
				if (!string.IsNullOrEmpty(sourcePath))
				{
					collector.ImageLocation = sourcePath;
				}
			}
		}
	}
}
