using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// Collects the images of a .zip/.cbz archive: unpacks them into its unpack folder, like the RAR
	/// collector, and thumbnails them from there.
	/// </summary>
	[ToolboxItem(false)]
	public class CrystalZipCollector : CrystalFileCollector, ICrystalCompressedCollector
	{
		string _unpackLocationRoot = string.Empty;
		string _zipFileName = string.Empty;
		protected ZipArchive _zipFile;

		public CrystalZipCollector()
		{
			UnpackLocationRoot = Application.UserAppDataPath + "\\" + "unpack";
		}

		#region ICrystalCompressedCollector

		public string UnpackLocationRoot
		{
			get { return _unpackLocationRoot; }
			set { _unpackLocationRoot = value; }
		}

		public string CompressedFileName
		{
			get { return _zipFileName; }
			set { _zipFileName = value; }
		}

		/// <summary>
		/// The archive opened for reading, null without a file name
		/// </summary>
		public object CompressedFile
		{
			get
			{
				if (String.IsNullOrEmpty(CompressedFileName))
					return null;
				if (_zipFile == null)
					_zipFile = ZipFile.OpenRead(CompressedFileName);
				return _zipFile;
			}
		}

		/// <summary>
		/// Takes an existing archive and points ImageLocation at its own unpack folder
		/// </summary>
		public void InitCompressedFile(string compressedFileName)
		{
			if (String.IsNullOrEmpty(compressedFileName) || !File.Exists(compressedFileName))
				return;
			CloseArchive();
			CompressedFileName = compressedFileName;
			ImageLocation = UnpackLocationRoot + "\\" + compressedFileName.ToLower().GetHashCode().ToString() + '\\';
			if (!Directory.Exists(ImageLocation))
				Directory.CreateDirectory(ImageLocation);
		}

		/// <summary>
		/// Unpacks the archive's images into ImageLocation
		/// </summary>
		public bool UncompressFiles()
		{
			ZipArchive archive = (ZipArchive)CompressedFile;
			if (archive == null)
				return false;
			lock (archive)
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (!IsArchiveImage(entry))
						continue;
					string target = Path.Combine(ImageLocation, entry.FullName);
					if (File.Exists(target))
						continue;
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					entry.ExtractToFile(target);
				}
			}
			return true;
		}

		/// <summary>
		/// Deletes the unpack folder
		/// </summary>
		public bool RemovedUncompressedFiles()
		{
			if (!String.IsNullOrEmpty(UnpackLocationRoot) && ImageLocation != null && ImageLocation.Contains(UnpackLocationRoot))
			{
				CrystalLogger.LogEvent(string.Format("Removing Uncompressed Files from Zip: {0}", ImageLocation));
				if (Directory.Exists(ImageLocation))
					Directory.Delete(ImageLocation, true);
			}
			return true;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Collects the archive's images, sorted by display name, and starts thumbnailing them
		/// </summary>
		public override bool CollectImages()
		{
			if (String.IsNullOrEmpty(CompressedFileName) || !File.Exists(CompressedFileName) || GridView == null)
				return false;
			PurgeImages();
			if (UnpackToDisk)
				UncompressFiles();

			ZipArchive archive = (ZipArchive)CompressedFile;
			List<CrystalImageItem> crystalImageList = new List<CrystalImageItem>();
			lock (archive)
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (!IsArchiveImage(entry))
						continue;
					CrystalImageItem newImage = CreateCrystalImage();
					newImage.ImageLocation = ImageLocation;
					newImage.ImageName = entry.FullName;
					newImage.DisplayName = Path.GetFileNameWithoutExtension(entry.Name);
					newImage.Tag = entry.FullName;
					newImage.LastWriteTime = entry.LastWriteTime.DateTime;
					newImage.CreationTime = entry.LastWriteTime.DateTime;
					SetImageFormat(ref newImage, Path.GetExtension(entry.Name));
					SetToolTipText(ref newImage, newImage.LastWriteTime, Path.GetExtension(entry.Name), entry.Length);
					newImage.BorderColor = GridView.CellBorderColor;
					Thumbnailer.AdjustThumbLocation(newImage);
					crystalImageList.Add(newImage);
				}
			}
			SortCrystalList(CrystalSortType.DisplayName, true, crystalImageList);
			GridModel.AddList(crystalImageList);
			StartCollection();
			return true;
		}

		public override void Dispose()
		{
			base.Dispose();
			CloseArchive();
			RemovedUncompressedFiles();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// True when CollectImages unpacks the images to disk before reading them
		/// </summary>
		protected virtual bool UnpackToDisk
		{
			get { return true; }
		}

		/// <summary>
		/// An image entry that is not in a dot-file
		/// </summary>
		protected static bool IsArchiveImage(ZipArchiveEntry entry)
		{
			return entry.Name.Length > 0 && entry.Name[0] != '.' && CrystalTools.IsFileImage(entry.Name);
		}

		private void CloseArchive()
		{
			if (_zipFile != null)
			{
				_zipFile.Dispose();
				_zipFile = null;
			}
		}

		#endregion
	}

	/// <summary>
	/// Collects the images of a .zip/.cbz archive and reads each one straight out of the archive
	/// into memory, unpacking nothing to disk.
	/// </summary>
	[ToolboxItem(false)]
	public class CrystalMemoryZipCollector : CrystalZipCollector
	{
		/// <summary>
		/// Reads the item's image from its archive entry
		/// </summary>
		public override bool LoadImage(ref CrystalImageItem imageItem)
		{
			if (imageItem.FullImage != null)
				return true;
			ZipArchive archive = (ZipArchive)CompressedFile;
			if (archive == null || imageItem.Tag == null)
				return false;
			MemoryStream memory = new MemoryStream();
			lock (archive)
			{
				ZipArchiveEntry entry = archive.GetEntry((string)imageItem.Tag);
				if (entry == null)
					return false;
				using (Stream stream = entry.Open())
					stream.CopyTo(memory);
			}
			memory.Position = 0;
			imageItem.FullImage = System.Drawing.Image.FromStream(memory);
			return true;
		}

		protected override bool UnpackToDisk
		{
			get { return false; }
		}
	}
}
