/*
 * Collects images from a RAR archive by extracting them into a folder kept for that archive, and
 * then treats them like ordinary image files. InitCompressedFile records the archive and derives
 * that folder under UnpackLocationRoot from a hash of the lowercased path. CollectImages clears
 * earlier state and starts a thread running CollectRarImages. That method reads each entry header,
 * skips folders, dot-files and non-images, builds an image item per entry and extracts entries not
 * yet on disk. It then sorts the items by display name, fills the grid model and starts a second
 * thread for thumbnails. Dispose deletes the unpack folder and releases the archive handle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Meldavio;
using System.Threading;
using System.ComponentModel;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
	[ToolboxItem(false)]
	public class CrystalRarCollector : CrystalFileCollector, ICrystalCompressedCollector
	{
		string _unpackLocationRoot = string.Empty;
		protected Thread _collectRarThread;
		string _rarFileName = string.Empty;
		protected Unrar _rarFile;

		public string UnpackLocationRoot
		{
			get { return _unpackLocationRoot; }
			set { _unpackLocationRoot = value; }
		}

		public string CompressedFileName
		{
			get { return _rarFileName; }
			set { _rarFileName = value; }
		}

		public object CompressedFile
		{
			get 
			{
				// Returns null when no archive name is set; otherwise it creates a new, unopened
				// Unrar if there is none or if the one held points at another archive.
				if (CompressedFileName == null || CompressedFileName == String.Empty)
					return null;
				if (_rarFile == null || _rarFile.ArchivePathName != CompressedFileName)
				{
					_rarFile = new Unrar();
				}
				return _rarFile;
			}
		}

		public void InitCompressedFile(string compressedFileName)
		{
			// A null, empty or missing archive leaves the collector's state unchanged.
			if (compressedFileName == null || compressedFileName == String.Empty)
				return;
			if (!File.Exists(compressedFileName))
				return;
			CompressedFileName = compressedFileName;
			// Hashing the lowercased path sends differently cased spellings of one archive to the
			// same folder; a hash of 12345 gives <root>\12345\ with a trailing backslash.
			int hashValue = compressedFileName.ToLower().GetHashCode();
			string imageLoc = UnpackLocationRoot;	
			imageLoc += "\\";
			imageLoc += hashValue.ToString();
			ImageLocation = imageLoc;
			ImageLocation += '\\';
			if (!Directory.Exists(ImageLocation))
			{
				Directory.CreateDirectory(ImageLocation);
			}
		}

		/// <summary>
		/// Extracts every image entry in one pass, using the same skip rules as CollectRarImages
		/// but creating no items; it always returns true.
		/// </summary>
		public bool UncompressFiles()
		{
			_rarFile = (Unrar)CompressedFile;
			_rarFile.Open(CompressedFileName, Unrar.OpenMode.Extract);
			_rarFile.DestinationPath = ImageLocation;

			while(_rarFile.ReadHeader())
			{
				if(_rarFile.CurrentFile.IsDirectory)
				{
					// this archive entry is folder, nothing to do with it, proceed to next one
					_rarFile.Skip();
				}
				else
				{
					string archiveFileName = Path.GetFileName(_rarFile.CurrentFile.FileName);
					// The dot test looks at the entry's name without its folder part.
					if (archiveFileName.Length > 0 && archiveFileName[0] == '.')
					{
						_rarFile.Skip();
						continue;
					}

					//skip ignored files:
					if (!CrystalTools.IsFileImage(_rarFile.CurrentFile.FileName))
					{
						_rarFile.Skip();
						continue;
					}
					_rarFile.Extract();
				}
			}
			return true;
		}

		public bool RemovedUncompressedFiles()
		{
			// A recursive delete happens only when ImageLocation lies under the unpack root, so a
			// location outside that root is never removed.
			if (!String.IsNullOrEmpty(UnpackLocationRoot) && ImageLocation.Contains(UnpackLocationRoot))
			{
				CrystalLogger.LogEvent(string.Format("Removing Uncompressed Files from Rar: {0}", ImageLocation));
				if (Directory.Exists(ImageLocation))
				{
					Directory.Delete(ImageLocation, true);
				}
			}
			return true;
		}

		public CrystalRarCollector()
		{
			StringBuilder str = new StringBuilder();
			str.Append(Application.UserAppDataPath);
			str.Append("\\");
			str.Append("unpack");
			UnpackLocationRoot = str.ToString();
		}

		protected virtual void SetToolTipText(ref CrystalImageItem theImage, RARFileInfo entry)
		{
			StringBuilder str = new StringBuilder();
			str.Append(theImage.ImageName);
			str.Append("\n");
			str.Append(entry.FileTime.ToShortDateString());
			str.Append("\nType: ");
			string entryFileName = Path.GetExtension(entry.FileName);
			if (entryFileName != string.Empty)
				entryFileName = entryFileName.Remove(0,1);
			theImage.ImageFormatString = entryFileName.ToUpper();
			str.Append(theImage.ImageFormatString);
			str.Append(" Image");
			str.Append("\nSize: ");
			theImage.ImageSize = CrystalTools.FormatFileSizeString(entry.UnpackedSize);

			str.Append(theImage.ImageSize);
			theImage.ToolTipText = str.ToString();
		}

		protected virtual void SetImageAttributes(ref CrystalImageItem theImage, RARFileInfo entry)
		{
			// The archive gives one time per entry, so it serves as both the write time and the
			// creation time.
			theImage.LastWriteTime = entry.FileTime;
			theImage.CreationTime = entry.FileTime;
			SetImageFormat(ref theImage, Path.GetExtension(entry.FileName));
		}

		protected override void KillCollectionThread()
		{
			if (_collectRarThread != null)
			{
				// The archive thread is stopped before the base class stops its own thread.
				_collectRarThread.Abort();
				_collectRarThread = null;
			}
			base.KillCollectionThread ();
		}

		public override bool CollectImages()
		{
			if (CompressedFileName == null ||
				CompressedFileName == String.Empty)
			{
				return false;
			}

			if (!File.Exists(CompressedFileName))
			{
				return false;
			}

			// Every check happens before any state is touched, so a false result leaves earlier
			// images in place.
			if (GridView == null)
			{
				return false;
			}

			// The old handle is disposed and cleared so that CompressedFile creates a fresh Unrar
			// for this run.
			PurgeImages();
			if (_rarFile != null)
				_rarFile.Dispose();
			_rarFile = null;

			KillCollectionThread();

			_collectRarThread = new Thread(new ThreadStart(CollectRarImages));
			_collectRarThread.Start();
			return true;
		}

		protected bool UnrarImage(CrystalImageItem imageItem)
		{
			// Uses its own Unrar instead of _rarFile and scans headers until a name matches the
			// item's Tag, which must hold the RARFileInfo that CollectRarImages stored; it returns
			// false when no entry matches.
			Unrar unrarFile = new Unrar();
			unrarFile.Open(CompressedFileName, Unrar.OpenMode.Extract);
			unrarFile.DestinationPath = ImageLocation;

			RARFileInfo rarEntry = (RARFileInfo)imageItem.Tag;
			while(unrarFile.ReadHeader())
			{
				if (unrarFile.CurrentFile.FileName == rarEntry.FileName)
				{
					// found: extract the file
					unrarFile.Extract();
					unrarFile.Dispose();
					return true;
				}
				else
				{
					//no file: proceed to next entry
					unrarFile.Skip();
				}
			}
			unrarFile.Dispose();
			return false;
		}

		protected void CollectRarImages()
		{
			_rarFile = (Unrar)CompressedFile;
			_rarFile.Open(CompressedFileName, Unrar.OpenMode.Extract);
			_rarFile.DestinationPath = ImageLocation;
			List<CrystalImageItem> crystalImageList = new List<CrystalImageItem>();

			while (_rarFile.ReadHeader())
			{
				if (_rarFile.CurrentFile.IsDirectory)
				{
					// this archive entry is folder, nothing to do with it, proceed to next one
					_rarFile.Skip();
				}
				else
				{
					string archiveFileName = Path.GetFileName(_rarFile.CurrentFile.FileName);
					if (archiveFileName.Length > 0 && archiveFileName[0] == '.')
					{
						_rarFile.Skip();
						continue;
					}

					//skip ignored files:
					if (!CrystalTools.IsFileImage(_rarFile.CurrentFile.FileName))
					{
						_rarFile.Skip();
						continue;
					}

					CrystalImageItem newImage = CreateCrystalImage();
					newImage.ImageLocation = ImageLocation;
					newImage.ImageName = _rarFile.CurrentFile.FileName;
					newImage.DisplayName = Path.GetFileNameWithoutExtension(newImage.ImageName);
					// The header stays on the item so UnrarImage can find this entry again later.
					newImage.Tag = _rarFile.CurrentFile;
					SetToolTipText(ref newImage, _rarFile.CurrentFile); 
					SetImageAttributes(ref newImage, _rarFile.CurrentFile);
					if (GridView != null)
					{
						newImage.BorderColor = GridView.CellBorderColor;
					}
					// The thumbnail folder is derived from ImageLocation, so all entries of one
					// archive share it.
					Thumbnailer.AdjustThumbLocation(newImage);
					crystalImageList.Add(newImage);
					// The unpack folder is reused for the same archive, so files left by an
					// earlier run are not extracted again.
					if (!File.Exists(newImage.ImageFullPath))
					{
						_rarFile.Extract();
					}
					else
					{
						//we already extracted it:
						_rarFile.Skip();
					}
				}
			}
			// Items are sorted and added to the grid only once the whole archive has been read.
			SortCrystalList(CrystalSortType.DisplayName, true, crystalImageList);
			_gridModel.AddList(crystalImageList);
			_gridModel.CalculateVirtualGrid();
			// Thumbnailing starts only after the grid model is complete.
			_collectThread = new Thread(new ThreadStart(CollectThumbnailImages));
			_collectThread.Start();
			UpdateResizeVirtualGrid();
		}

		public override void Dispose()
		{
			// Base cleanup runs first, then the extracted files are deleted, then the archive
			// handle is released.
			base.Dispose ();
			RemovedUncompressedFiles();
			if (_rarFile != null)
			{
				_rarFile.Dispose();
				_rarFile = null;
			}
		}
	}
}
