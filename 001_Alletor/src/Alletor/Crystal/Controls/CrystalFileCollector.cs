using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// CrystalFileCollector collects the images of a folder (ImageLocation) that match ImageFilter,
	/// and thumbnails them in a background thread.
	/// </summary>
	[ToolboxItem(false)]
	public class CrystalFileCollector : CrystalCollector
	{
		#region Constructors
		public CrystalFileCollector()
		{
			Thumbnailer = new CrystalThumbnailer();
			// Thumbnails go under the application's per-user data folder.
			Thumbnailer.ThumbLocationRoot = Application.UserAppDataPath;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// LoadImage reads an image file into memory without keeping the file open.
		/// </summary>
		/// <param name="ImageFullPath"></param>
		/// <returns>The image or null if it cannot be read</returns>
		public override Image LoadImage(string ImageFullPath)
		{
			if (!File.Exists(ImageFullPath))
				return null;
			try
			{
				// The image reads from a copy in memory, keeping its RawFormat
				return Image.FromStream(new MemoryStream(File.ReadAllBytes(ImageFullPath)));
			}
			catch (Exception ex)
			{
				CrystalLogger.LogException("Cannot load image " + ImageFullPath, ex);
				return null;
			}
		}

		/// <summary>
		/// Loads the item's full image from its file
		/// </summary>
		/// <returns>True if the image was loaded or was already loaded</returns>
		public override bool LoadImage(ref CrystalImageItem imageItem)
		{
			if (imageItem.FullImage == null)
				imageItem.FullImage = LoadImage(imageItem.ImageFullPath);
			return imageItem.FullImage != null;
		}

		/// <summary>
		/// Loads the item's stored thumbnail when it matches the image's LastWriteTime
		/// </summary>
		/// <returns>True if the thumbnail was loaded or was already loaded</returns>
		public override bool LoadThumbnailImage(ref CrystalImageItem imageItem)
		{
			if (imageItem == null)
				return false;
			if (imageItem.ThumbnailImage != null)
				return true;
			string thumbPath = Thumbnailer.GetThumbFullPath(imageItem);
			if (thumbPath == null)
				return false;
			try
			{
				// Assigned only when found, so a thumbnail that the collection thread sets meanwhile stays
				Image thumb = Thumbnailer.Load(thumbPath, imageItem.LastWriteTime);
				if (thumb != null)
					imageItem.ThumbnailImage = thumb;
			}
			catch (Exception ex)
			{
				// The collection thread may be writing this thumbnail right now
				CrystalLogger.LogException("Cannot load thumbnail " + thumbPath, ex);
			}
			return imageItem.ThumbnailImage != null;
		}

		/// <summary>
		/// Gives the item a thumbnail: the stored one, or one generated from the full image (and
		/// stored when PersistThumbnails is on)
		/// </summary>
		/// <param name="crystalImage"></param>
		/// <param name="overwriteExisting">Generate even when a stored thumbnail exists</param>
		/// <returns>True if the item has its thumbnail</returns>
		public override bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting)
		{
			if (!overwriteExisting && LoadThumbnailImage(ref crystalImage))
				return true;
			if (!LoadImage(ref crystalImage))
				return false;
			Image fullImage = crystalImage.FullImage;
			Image thumb = Thumbnailer.Generate(fullImage, crystalImage.ImageRect.Size);
			if (thumb != null && PersistThumbnails)
			{
				string thumbPath = Thumbnailer.GetThumbFullPath(crystalImage);
				if (thumbPath != null)
					Thumbnailer.Store(thumbPath, thumb, crystalImage.LastWriteTime, crystalImage.ImageFormat);
			}
			crystalImage.ThumbnailImage = thumb;
			crystalImage.OptThumbnailImage = null;
			crystalImage.FullImage = null;
			fullImage.Dispose();
			return thumb != null;
		}

		/// <summary>
		/// Collects ImageLocation's images into the model and starts thumbnailing them
		/// </summary>
		/// <returns>false if ImageLocation is not a folder</returns>
		public override bool CollectImages()
		{
			List<CrystalImageItem> imageList = GetFolderImages();
			if (imageList == null)
				return false;
			PurgeImages();
			GridModel.AddList(imageList);
			StartCollection();
			return true;
		}

		/// <summary>
		/// Collects ImageLocation's images into the group, adds the group to the model and starts
		/// thumbnailing
		/// </summary>
		public override bool CollectImages(CrystalGroupItem groupItem)
		{
			List<CrystalImageItem> imageList = GetFolderImages();
			if (imageList == null || groupItem == null)
				return false;
			KillCollectionThread();
			foreach (CrystalImageItem item in imageList)
				item.Parent = groupItem;
			groupItem.CrystalImageList.AddRange(imageList);
			if (!GridModel.CrystalImageList.Contains(groupItem))
				GridModel.AddItem(groupItem);
			StartCollection();
			return true;
		}

		/// <summary>
		/// Stops the thumbnail thread
		/// </summary>
		public override void StopCollection()
		{
			KillCollectionThread();
		}

		/// <summary>
		/// Stops thumbnailing and empties the model (the model object stays)
		/// </summary>
		public override void PurgeImages()
		{
			KillCollectionThread();
			if (_gridModel != null)
				_gridModel.ClearModel();
			if (GridView != null)
				UpdateResizeVirtualGrid();
		}

		public override void Dispose()
		{
			KillCollectionThread();
			base.Dispose();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Sets the tooltip: name, date, type and size; fills ImageFormatString and ImageSize
		/// </summary>
		protected virtual void SetToolTipText(ref CrystalImageItem theImage, FileInfo fileInfo)
		{
			SetToolTipText(ref theImage, fileInfo.LastWriteTime, fileInfo.Extension, fileInfo.Length);
		}

		/// <summary>
		/// Sets the tooltip from an image's date, extension (such as ".jpg") and size in bytes
		/// </summary>
		protected void SetToolTipText(ref CrystalImageItem theImage, DateTime lastWriteTime, string extension, long length)
		{
			StringBuilder str = new StringBuilder();
			str.Append(theImage.ImageName);
			str.Append("\n");
			str.Append(lastWriteTime.ToShortDateString());
			str.Append("\nType: ");
			if (extension != string.Empty)
				extension = extension.Remove(0, 1);
			theImage.ImageFormatString = extension.ToUpper();
			str.Append(theImage.ImageFormatString);
			str.Append(" Image");
			str.Append("\nSize: ");
			theImage.ImageSize = CrystalTools.FormatFileSizeString(length);
			str.Append(theImage.ImageSize);
			theImage.ToolTipText = str.ToString();
		}

		/// <summary>
		/// Sets the file dates and image format
		/// </summary>
		protected virtual void SetImageAttributes(ref CrystalImageItem theImage, FileInfo fileInfo)
		{
			theImage.LastWriteTime = fileInfo.LastWriteTime;
			theImage.CreationTime = fileInfo.CreationTime;
			SetImageFormat(ref theImage, fileInfo.Extension);
		}

		/// <summary>
		/// Sets ImageFormat from a file extension such as ".png"
		/// </summary>
		protected virtual void SetImageFormat(ref CrystalImageItem theImage, string extension)
		{
			switch (extension.ToLower())
			{
				case ".png":
					theImage.ImageFormat = ImageFormat.Png;
					break;
				case ".bmp":
					theImage.ImageFormat = ImageFormat.Bmp;
					break;
				case ".gif":
					theImage.ImageFormat = ImageFormat.Gif;
					break;
				case ".tif":
				case ".tiff":
					theImage.ImageFormat = ImageFormat.Tiff;
					break;
				default:
					theImage.ImageFormat = ImageFormat.Jpeg;
					break;
			}
		}

		/// <summary>
		/// Stops the thumbnail thread if it runs
		/// </summary>
		protected virtual void KillCollectionThread()
		{
			Thread thread = _collectThread;
			_collectThread = null;
			if (thread != null && thread != Thread.CurrentThread && thread.IsAlive)
			{
				thread.Abort();
				thread.Join();
			}
			_thumbnailThreadRunning = false;
		}

		/// <summary>
		/// Thread body: gives each image its thumbnail, stored or generated, tells the subscribers
		/// of each and of the end
		/// </summary>
		protected void CollectThumbnailImages()
		{
			_thumbnailThreadRunning = true;
			for (int index = 0; index < GridModel.Count; index++)
			{
				CrystalImageItem item = GridModel[index];
				if (item == null)
					continue;
				if (CollectThumbnailImage(ref item, false))
					UpdateSubscribers(item, index);
			}
			_thumbnailThreadRunning = false;
			UpdateThumbnailComplete();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The items of ImageLocation's files that match the filter, null if it is not a folder
		/// </summary>
		private List<CrystalImageItem> GetFolderImages()
		{
			if (string.IsNullOrEmpty(ImageLocation) || !Directory.Exists(ImageLocation))
				return null;
			List<string> files = new List<string>();
			bool useFilter = !string.IsNullOrEmpty(ImageFilter) && (GridView == null || GridView.ImageItemFilter != CrystalFilterType.AllImages);
			if (useFilter)
			{
				foreach (string pattern in ImageFilter.Split(';'))
				{
					foreach (string file in Directory.GetFiles(ImageLocation, pattern.Trim()))
					{
						if (!files.Contains(file))
							files.Add(file);
					}
				}
			}
			else
			{
				files.AddRange(Array.FindAll(Directory.GetFiles(ImageLocation), CrystalTools.IsFileImage));
			}
			files.Sort(StringComparer.OrdinalIgnoreCase);

			List<CrystalImageItem> imageList = new List<CrystalImageItem>();
			foreach (string file in files)
			{
				FileInfo fileInfo = new FileInfo(file);
				CrystalImageItem crystalImage = CreateCrystalImage();
				crystalImage.SplitImagePath(fileInfo.FullName);
				SetToolTipText(ref crystalImage, fileInfo);
				SetImageAttributes(ref crystalImage, fileInfo);
				if (GridView != null)
					crystalImage.BorderColor = GridView.CellBorderColor;
				Thumbnailer.AdjustThumbLocation(crystalImage);
				imageList.Add(crystalImage);
			}
			return imageList;
		}

		/// <summary>
		/// Lays out the grid, starts the thumbnail thread and tells the view
		/// </summary>
		protected void StartCollection()
		{
			GridModel.CalculateVirtualGrid();
			_thumbnailThreadRunning = true;
			_collectThread = new Thread(new ThreadStart(CollectThumbnailImages));
			_collectThread.IsBackground = true;
			_collectThread.Start();
			UpdateResizeVirtualGrid();
		}

		#endregion

		#region Member Variables

		protected Thread _collectThread;

		#endregion
	}
}
