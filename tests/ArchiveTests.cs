/*
 * Tests RAR and ZIP archive handling: Meldavio.Unrar on its own, the collector factory's choice of
 * type, and the RAR, on-disk ZIP and in-memory ZIP collectors. Each test builds its input fresh:
 * the shared comic.rar, a renamed copy of it, or a ZIP that MakeZip assembles with the same
 * entries. Collect sets up a collector and blocks until its thumbnail pass finishes.
 * AssertComicCollected then checks that only the four page images were taken, in order and with
 * thumbnails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Alletor.Crystal.Controls;
using Meldavio;
using Xunit;

namespace Tests
{
	/// <summary>
	/// RAR and ZIP archives: Meldavio.Unrar, the archive collectors and the factory.
	/// data/comic.rar holds, stored: cover.jpg, page2.jpg, the folder pages with pages\page3.png and
	/// pages\page4.jpg, the dot-file .hidden.jpg and readme.txt.
	/// </summary>
	public class ArchiveTests
	{
		/// <summary>
		/// Display names, without extensions, in the order the collectors should list the four
		/// images; .hidden.jpg and readme.txt are never among them.
		/// </summary>
		static readonly string[] ComicPages = { "cover", "page2", "page3", "page4" };

		static string CopyOf(string source, string name)
		{
			// Copying into a fresh folder lets a test give the file another name and extension
			// without touching the shared data file.
			string path = Path.Combine(TestSupport.NewFolder(), name);
			File.Copy(source, path);
			return path;
		}

		/// <summary>A zip with the same kinds of entries as comic.rar</summary>
		public static string MakeZip(string name)
		{
			string folder = TestSupport.NewFolder();
			// Building under a "source" subfolder keeps the ZIP itself out of the tree being
			// zipped; CreateFromDirectory leaves out the base folder by default, so entries start
			// at cover.jpg and pages/.
			string source = Path.Combine(folder, "source");
			Directory.CreateDirectory(Path.Combine(source, "pages"));
			TestSupport.MakeImage(source, "cover.jpg", Color.Red);
			TestSupport.MakeImage(source, "page2.jpg", Color.Green);
			TestSupport.MakeImage(source, Path.Combine("pages", "page3.png"), Color.Blue);
			TestSupport.MakeImage(source, Path.Combine("pages", "page4.jpg"), Color.Yellow);
			TestSupport.MakeImage(source, ".hidden.jpg", Color.Black);
			File.WriteAllText(Path.Combine(source, "readme.txt"), "text");
			string zip = Path.Combine(folder, name);
			ZipFile.CreateFromDirectory(source, zip);
			return zip;
		}

		static T Collect<T>(string archive, out int updates) where T : CrystalFileCollector, ICrystalCompressedCollector, new()
		{
			T collector = new T();
			// Fresh unpack and thumbnail roots keep each run's files apart.
			collector.UnpackLocationRoot = TestSupport.NewFolder();
			collector.Thumbnailer.ThumbLocationRoot = TestSupport.NewFolder();
			collector.InitCompressedFile(archive);
			collector.SetupView(new CrystalImageGridView { Width = 600 });
			int count = 0;
			ManualResetEvent done = new ManualResetEvent(false);
			// The count uses Interlocked because the thumbnail events can come from the
			// collector's background thread.
			collector.ImageUpdated += delegate { Interlocked.Increment(ref count); };
			collector.ThumbnailComplete += delegate { done.Set(); };
			Assert.True(collector.CollectImages());
			// The ThumbnailComplete signal, not CollectImages' return, marks the end of the work;
			// after 15 seconds without it the test fails instead of hanging.
			Assert.True(done.WaitOne(15000));
			updates = count;
			return collector;
		}

		static void AssertComicCollected(CrystalCollector collector, int updates)
		{
			// One ImageUpdated per image: the four pages, but not the directory entry, the
			// dot-file or the text file.
			Assert.Equal(4, updates);
			List<CrystalImageItem> items = new List<CrystalImageItem>(collector.GridModel);
			Assert.Equal(ComicPages, items.ConvertAll(i => i.DisplayName).ToArray());
			Assert.All(items, i => Assert.NotNull(i.ThumbnailImage));
		}

		[Fact]
		public void UnrarReadsHeadersAndExtractsWithTheEntryPath()
		{
			string destination = TestSupport.NewFolder();
			using (Unrar unrar = new Unrar())
			{
				unrar.Open(TestSupport.DataFile("comic.rar"), Unrar.OpenMode.Extract);
				unrar.DestinationPath = destination;
				List<string> names = new List<string>();
				// ReadHeader goes through all seven entries: cover.jpg, page2.jpg, pages/,
				// page3.png, page4.jpg, .hidden.jpg and readme.txt; each must be followed by
				// Extract or Skip.
				while (unrar.ReadHeader())
				{
					names.Add(unrar.CurrentFile.FileName + (unrar.CurrentFile.IsDirectory ? "/" : ""));
					if (unrar.CurrentFile.FileName.EndsWith("page4.jpg"))
					{
						Assert.Equal(294, unrar.CurrentFile.UnpackedSize);
						Assert.True(unrar.CurrentFile.FileTime > new DateTime(2020, 1, 1));
						unrar.Extract();
					}
					else
						unrar.Skip();
				}
				Assert.Equal(7, names.Count);
				Assert.Contains("pages/", names);
				// Extract keeps the entry's folder, so page4 lands in pages/ under the
				// destination.
				string page4 = Path.Combine(destination, "pages", "page4.jpg");
				Assert.True(File.Exists(page4));
				Assert.Equal(294, new FileInfo(page4).Length);
				// A single file in the whole tree shows that the skipped entries wrote nothing.
				Assert.Single(Directory.GetFiles(destination, "*", SearchOption.AllDirectories));
			}
		}

		[Fact]
		public void FactoryPicksTheCollectorByExtension()
		{
			CrystalCollectorFactory factory = CrystalCollectorFactory.DefaultFactory;
			string rar = TestSupport.DataFile("comic.rar");
			// The upper-case "CBR" extension still picks the RAR collector, so the match ignores
			// case.
			CrystalCollector fromRar = factory.CreateCollector(CopyOf(rar, "comic.CBR"));
			Assert.IsType<CrystalRarCollector>(fromRar);
			Assert.EndsWith("comic.CBR", ((ICrystalCompressedCollector)fromRar).CompressedFileName);
			Assert.IsType<CrystalMemoryZipCollector>(factory.CreateCollector(MakeZip("comic.cbz")));
			Assert.IsType<CrystalMemoryZipCollector>(factory.CreateCollector(MakeZip("comic.zip")));
			Assert.IsType<CrystalZipCollector>(factory.CreateCollector(CrystalCollectorType.CrystalZipCollector));

			string folder = TestSupport.NewFolder();
			CrystalCollector fromFolder = factory.CreateCollector(folder);
			Assert.IsType<CrystalFileCollector>(fromFolder);
			Assert.Equal(folder, fromFolder.ImageLocation);

			// A missing .rar still yields a compressed collector, just with an empty name and no
			// file, and collecting from it fails.
			ICrystalCompressedCollector missing = (ICrystalCompressedCollector)factory.CreateCollector(Path.Combine(folder, "missing.rar"));
			Assert.Equal(string.Empty, missing.CompressedFileName);
			Assert.Null(missing.CompressedFile);
			Assert.False(((CrystalCollector)missing).CollectImages());
		}

		[Fact]
		public void RarCollectorCollectsUnpacksAndRemovesTheImages()
		{
			int updates;
			CrystalRarCollector collector = Collect<CrystalRarCollector>(TestSupport.DataFile("comic.rar"), out updates);
			AssertComicCollected(collector, updates);
			string unpacked = collector.ImageLocation;
			Assert.Equal(4, Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories).Length);
			// Index 2 is page3, which sits in the archive's pages folder, so its unpacked path
			// includes that folder.
			Assert.True(File.Exists(collector.GridModel[2].ImageFullPath));

			// After the unpacked folder is emptied, UncompressFiles writes the four images again.
			Directory.Delete(unpacked, true);
			Directory.CreateDirectory(unpacked);
			Assert.True(collector.UncompressFiles());
			Assert.Equal(4, Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories).Length);

			collector.Dispose();
			// Dispose deletes the unpack folder.
			Assert.False(Directory.Exists(unpacked));
		}

		[Fact]
		public void ZipCollectorsCollectFromDiskAndFromMemory()
		{
			string zip = MakeZip("comic.cbz");
			int updates;
			CrystalZipCollector onDisk = Collect<CrystalZipCollector>(zip, out updates);
			AssertComicCollected(onDisk, updates);
			Assert.Equal(4, Directory.GetFiles(onDisk.ImageLocation, "*", SearchOption.AllDirectories).Length);
			string unpacked = onDisk.ImageLocation;
			onDisk.Dispose();
			Assert.False(Directory.Exists(unpacked));

			CrystalMemoryZipCollector inMemory = Collect<CrystalMemoryZipCollector>(zip, out updates);
			AssertComicCollected(inMemory, updates);
			// The memory collector writes nothing to disk; LoadImage reads page3 straight from the
			// archive, at the 200×100 size MakeImage gave it.
			Assert.Empty(Directory.GetFiles(inMemory.ImageLocation, "*", SearchOption.AllDirectories));
			CrystalImageItem page3 = inMemory.GridModel[2];
			Assert.True(inMemory.LoadImage(ref page3));
			Assert.Equal(new Size(200, 100), page3.FullImage.Size);
			inMemory.Dispose();
		}
	}
}
