using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Alletor.Crystal;
using Alletor.Crystal.Tools;
using Alletor.Tools;
using Phydeaux.Utilities;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// CrystalCollector is the interface for classes that contain and
	/// manage collections of CrystalImageItem 
	/// </summary>
	[ToolboxItem(false)]
	public abstract class CrystalCollector : IDisposable
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		protected CrystalCollector()
		{

		}

		#region Public Methods

		/// <summary>
		/// Load full image size from persistent store
		/// </summary>
		/// <param name="imageItem"></param>
		/// <returns>True if the image was loaded or was already loaded</returns>
		public abstract bool LoadImage(ref CrystalImageItem imageItem);

		/// <summary>
		/// LoadImage attempts to load an image into memory given a full path.
		/// </summary>
		/// <param name="ImageFullPath"></param>
		/// <returns>The image or null if not found</returns>
		public abstract Image LoadImage(string ImageFullPath);

		/// <summary>
		/// Load thumbnail image from persistent store
		/// </summary>
		/// <param name="imageItem"></param>
		/// <returns>True if the thumbnail was loaded or was already loaded</returns>		
		public abstract bool LoadThumbnailImage(ref CrystalImageItem imageItem);

		/// <summary>
		/// CollectThumbnailImage is currently used for Attaching Images where
		/// a thumbnail is created from the generic CrystalImageItem::FullImage
		/// </summary>
		/// <param name="crystalImage"></param>
		/// <param name="overwriteExisting">Overwrite existing thumbnails</param>
		/// <returns>True if successful</returns>
		public abstract bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting);

		/// <summary>
		/// CollectImages will build up a grid of all matching images base on the
		/// current CrystalCollector's parameters
		/// </summary>
		/// <returns>true if successful</returns>
		public abstract bool CollectImages();

		/// <summary>
		/// CollectImages will build up a grid of all matching images base on supplied
		/// CrystalGroupItem and the current CrystalCollector's parameters.
		/// </summary>
		/// <param name="groupItem"></param>
		/// <returns></returns>
		public abstract bool CollectImages(CrystalGroupItem groupItem);

		/// <summary>
		/// StopCollection should stop the CollectImage thumbnail thread. Thumbnails
		/// then have to be re generated which can be slow and memory intensive
		/// </summary>
		public abstract void StopCollection();

		/// <summary>
		/// Removes all current images and disposes of them. Also clears thumbnails 
		/// </summary>
		public abstract void PurgeImages();

		#endregion

		#region Events
		/// <summary>
		/// Alert subscribers when full image is updated so that they can req
		/// </summary>
		public event EventHandler ImageUpdated;

		/// <summary>
		/// Fires when we finish generating thumbnails
		/// </summary>
		public event EventHandler ThumbnailComplete;

		/// <summary>
		/// Fires when we resize the virtual grid
		/// </summary>
		public event EventHandler VirtualGridUpdated;
		#endregion

		#region Properties

		/// <summary>
		/// CrystalImageGridModel object
		/// </summary>
		[Browsable(false)]
		virtual public CrystalImageGridModel GridModel
		{
			get
			{
				// Create if needed
				if (_gridModel == null)
				{
					// Created on first read, so GridModel never returns null; the null checks on
					// it further down never take their early exit.
					_gridModel = new CrystalImageGridModel();
				}
				return _gridModel;
			}
		}

		/// <summary>
		/// ImageGridView is a shortcut to the CrystalImageGridView if available
		/// </summary>
		[Browsable(false)]
		public CrystalImageGridView GridView
		{
			get
			{
				// Reads the field rather than GridModel so that asking for the view does not
				// create an empty model as a side effect.
				if (_gridModel == null)
					return null;
				else
					return _gridModel.View;
			}
		}

		/// <summary>
		/// The root folder being searched
		/// </summary>
		public string ImageLocation
		{
			get { return _imageLocation; }
			set { _imageLocation = value; }
		}

		/// <summary>
		/// Image filter for creating a list
		/// </summary>
		/// <remarks>Examples: *.jpg;*.jpeg   or *.bmp or *.png;*.bmp</remarks>
		public string ImageFilter
		{
			get { return _imageFilter; }
			set { _imageFilter = value; }
		}

		/// <summary>
		/// Thumbnails will not be saved unless true
		/// </summary>
		public bool PersistThumbnails
		{
			get { return _persistThumbs; }
			set { _persistThumbs = value; }
		}

		/// <summary>
		/// The thumbnailer used to generate, locate and store thumbnails
		/// </summary>
		public ICrystalThumbnailer Thumbnailer
		{
			get { return _thumbnailer; }
			set { _thumbnailer = value; }
		}

		/// <summary>
		/// True if CollectThumbnailThread is running
		/// </summary>
		public bool ThumbnailThreadRunning
		{
			get { return _thumbnailThreadRunning; }
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Create an empty CrystalImageItem
		/// </summary>
		/// <returns></returns>
		public virtual CrystalImageItem CreateCrystalImage()
		{
			return new CrystalImageItem();
		}

		/// <summary>
		/// Create an empty CrystalGroupItem
		/// </summary>
		/// <returns></returns>
		public virtual CrystalGroupItem CreateGroupItem()
		{
			return new CrystalGroupItem();
		}

		/// <summary>
		/// MV controller code - sends all this generated to views
		/// </summary>
		/// <param name="crystalImage"></param>
		protected virtual void UpdateSubscribers(CrystalImageItem crystalImage)
		{
			// With no subscribers, no event args are built and nothing is sent.
			if (ImageUpdated != null)
			{
				CrystalImageUpdateEventArgs e = new CrystalImageUpdateEventArgs(crystalImage);
				EventNotifier.UpdateSubscribers(ImageUpdated, e, this);
			}
		}

		/// <summary>
		/// MV controller code - sends all this generated to views
		/// </summary>
		/// <param name="crystalImage"></param>
		protected virtual void UpdateSubscribers(CrystalImageItem crystalImage, int imageIndex)
		{
			if (ImageUpdated != null)
			{
				CrystalImageUpdateEventArgs e = new CrystalImageUpdateEventArgs(crystalImage);
				e.imageIndex = imageIndex;
				// imageCount is the model's item count at the moment of the update, so subscribers
				// can check imageIndex against it.
				if (GridModel != null)
					e.imageCount = GridModel.Count;
				EventNotifier.UpdateSubscribers(ImageUpdated, e, this);
			}
		}

		/// <summary>
		/// Notifies subscribers that the disk collection is complete
		/// </summary>
		protected virtual void UpdateThumbnailComplete()
		{
			CrystalLogger.LogEvent("Thumbnail thread has finished");
			if (ThumbnailComplete != null)
			{
				EventArgs e = new EventArgs();
				EventNotifier.UpdateSubscribers(ThumbnailComplete, e, this);
			}
		}

		/// <summary>
		/// Notifies subscribers that the ImageGridView needs to be recalcualated
		/// </summary>
		protected virtual void UpdateResizeVirtualGrid()
		{
			if (VirtualGridUpdated != null)
			{
				EventArgs e = new EventArgs();
				EventNotifier.UpdateSubscribers(VirtualGridUpdated, e, this);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Attaches ourselves and our GridModel to the view
		/// </summary>
		/// <param name="imageGridView"></param>
		public virtual void SetupView(CrystalImageGridView imageGridView)
		{
			// Give view access to model		
			GridModel.View = imageGridView;

			// Model and view are linked both ways: the model holds the view and the view holds
			// this collector as its controller.
			imageGridView.GridController = this;
		}

		/// <summary>
		/// Applies the specified color to each image in the control's display
		/// </summary>
		/// <param name="borderColor"></param>
		public virtual void ApplyBorderColor(Color borderColor)
		{
			if (GridModel == null)
				return;
			foreach (CrystalImageItem crystalImage in GridModel)
				crystalImage.BorderColor = borderColor;
		}

		/// <summary>
		/// Add a CrystalImageItem to the CrystalImageGridModel
		/// </summary>
		/// <param name="fullImage">the image</param>
		/// <param name="thumbImage">the thumbnail for this image. This is handled automatically during
		/// Collect() methods. Set only if you need it</param>
		/// <param name="imageName">Any identifier for this image</param>
		/// <returns>The new crystalimage</returns>
		public virtual CrystalImageItem AddImage(Image fullImage, Image thumbImage, String imageName)
		{
			// The full image is required; without it nothing is added and null is returned. A
			// missing thumbnail is generated from it when first needed.
			if (fullImage == null)
				return null;

			CrystalImageItem crystalImage = CreateCrystalImage();

			crystalImage.FullImage = fullImage;
			crystalImage.ThumbnailImage = thumbImage;
			crystalImage.ImageName = imageName;
			// For an imageName of "photo.jpg" the DisplayName is "photo"; the full name is kept as
			// the tooltip.
			crystalImage.DisplayName = System.IO.Path.GetFileNameWithoutExtension(imageName);
			crystalImage.ToolTipText = imageName;

			AddImageItem(crystalImage);

			return crystalImage;
		}

		/// <summary>
		/// Add a CrystalImageItem object to the current model's collection
		/// </summary>
		/// <param name="imageItem"></param>
		public virtual void AddImageItem(CrystalImageItem imageItem)
		{
			if (GridModel == null)
				_gridModel = new CrystalImageGridModel();
			// Only adds the item; the virtual grid is not recalculated here, so callers must call
			// UpdateGrid or CalculateVirtualGrid afterwards.
			_gridModel.AddItem(imageItem);
		}

		/// <summary>
		/// called manually to update visible grid upon a change in the Model-
		/// CalculateVirtualGrid(), no longer called during AddImageItem
		/// </summary>
		public void UpdateGrid()
		{
			if (GridModel != null && GridModel.View != null)
			{
				// Skipped when no view is attached, so a model filled without a view has a stale
				// virtual grid until UpdateGrid runs again.
				_gridModel.CalculateVirtualGrid();
				UpdateResizeVirtualGrid();
			}
		}

		/// <summary>
		/// Replaces the current grid model with this one and updates the Grid in the controller
		/// GridView
		/// </summary>
		/// <param name="newGridModel"></param>
		public void ReplaceGrid(CrystalImageGridModel newGridModel)
		{
			if (newGridModel != null)
			{
				// The previous model is replaced without being disposed; whoever owns it must
				// release it.
				_gridModel = newGridModel;
				UpdateGrid();
			}
		}

		/// <summary>
		/// Adds an image manually to the display lists and creates its thumbnail if needed.
		/// </summary>
		/// <param name="imageFileName"></param>
		/// <returns>true if successful</returns>
		public virtual bool AddNewModelImage(String imageFileName)
		{
			if (String.IsNullOrEmpty(imageFileName))
				return false;

			System.IO.FileInfo fileInfo;

			if (System.IO.File.Exists(imageFileName))
			{
				fileInfo = new System.IO.FileInfo(imageFileName);

				// Create crystalimage
				CrystalImageItem crystalImage = CreateCrystalImage();
				// The item's path fields and LastWriteTime come from the file, and the thumbnail
				// check below relies on that timestamp.
				crystalImage.SplitImagePath(fileInfo.FullName);
				if (GridView != null)
					crystalImage.BorderColor = GridView.CellBorderColor;

				// Generate thumb name
				Thumbnailer.AdjustThumbLocation(crystalImage);

				// Add to display list				
				AddImageItem(crystalImage);

				// Update grid so we have something to draw
				GridModel.CalculateVirtualGrid();

				// Load original image
				Image fullImage;
				// If the full image cannot be loaded, the item has already been added to the model
				// and stays there although false is returned.
				if (LoadImage(ref crystalImage))
					fullImage = crystalImage.FullImage;
				else
					return false;

				// Load thumbnail				
				String thumbPath = Thumbnailer.GetThumbFullPath(crystalImage);
				// An existing thumbnail is only reused when it matches the image's LastWriteTime;
				// otherwise a new one is generated.
				bool result = Thumbnailer.Exists(thumbPath, crystalImage.LastWriteTime);
				if (result == false)
				{
					// Generate thumbnail
					Image thumbImage = Thumbnailer.Generate(fullImage, crystalImage.ImageRect.Size);

					// Save new thumb
					if (thumbImage != null && PersistThumbnails == true)					
						Thumbnailer.Store(thumbPath, thumbImage, crystalImage.LastWriteTime, fullImage.RawFormat);				
					crystalImage.ThumbnailImage = thumbImage;
				}

				// unload original image
				if (fullImage != null)
				{
					// The reference on the item is cleared before the image is disposed, so the
					// item is never left holding a disposed Image.
					crystalImage.FullImage = null;
					fullImage.Dispose();
				}

				// Update
				UpdateResizeVirtualGrid();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Sorting List alorithems are below.
		/// </summary>
		/// <remarks>See SortCrystalList(CrystalSortType, bool, bool) for user friendly version</remarks>		
		protected virtual void SortCrystalList(String orderBy, bool ascendingOrder, List<CrystalImageItem> crystalList)
		{
			// DynamicComparer 
			if (_gridModel == null || crystalList == null)
				return;
			// The sort expression becomes "<property> ASC" or "<property> DESC", e.g. "ImageName
			// DESC", for DynamicComparer.
			if (ascendingOrder == true)
				orderBy = orderBy + " ASC";
			else
				orderBy = orderBy + " DESC";

			DynamicComparer<CrystalImageItem> dc = new DynamicComparer<CrystalImageItem>(orderBy);
			// List.Sort is not stable, so items that compare equal may change their relative order
			// on each sort.
			crystalList.Sort(dc.Compare);
		}

		/// <summary>
		/// Sorting List alorithems are below.
		/// </summary>
		/// <remarks>See SortCrystalList(CrystalSortType, bool, bool) for user friendly version</remarks>		
		protected virtual void SortCrystalList(CrystalSortType sortType, bool ascendingOrder, List<CrystalImageItem> crystalList)
		{
			// A sort type not listed below leaves the property name empty, producing the
			// expression " ASC" or " DESC".
			String parameter = String.Empty;
			switch (sortType)
			{
				case CrystalSortType.ImageName:
					parameter = "ImageName";
					break;
				case CrystalSortType.ImageType:
					parameter = "ImageFormatString";
					break;
				case CrystalSortType.CreationTime:
					parameter = "CreationTime";
					break;
				case CrystalSortType.LastWriteTime:
					parameter = "LastWriteTime";
					break;
				case CrystalSortType.DisplayName:
					// Sorts on the lowercase display name, so the order ignores case.
					parameter = "DisplayNameLower";
					break;
			}
			SortCrystalList(parameter, ascendingOrder, crystalList);
		}

		/// <summary>
		/// Sorts the current lists on various parameters. This does not re-sort the main
		/// list so any Reload, Collect, etc will result in original, unsorted listings
		/// </summary>
		public virtual void SortCrystalList(CrystalSortType sortType, bool ascendingOrder, bool reDrawGrid)
		{
			if (_gridModel == null)
				return;

			// Sort items
			SortCrystalList(sortType, ascendingOrder, _gridModel.CrystalImageList);

			// Reset the virtual grid
			_gridModel.CalculateVirtualGrid();

			// Render
			if (reDrawGrid == true)
				UpdateResizeVirtualGrid();
		}

		/// <summary>
		/// Selects the Image at this index. This index is the same as the index in the CrystalImageGridModel::CrystalImageList.
		/// This moves the ImageGridView down to make sure the selected item is the first item visible
		/// </summary>
		/// <param name="imageIndex"></param>
		public virtual void SelectImage(int imageIndex)
		{
			// An empty model selects nothing; an index past the end is clamped to the last item.
			if (GridModel.Count > 0)
			{
				// Index validation - to avoid errors of too large an index
				int last = GridModel.Count - 1;
				// Only the upper bound is clamped; a negative index is passed to the model
				// unchanged.
				if (last < imageIndex)
					imageIndex = last;

				// Load image
				CrystalImageItem crystalImage = GridModel[imageIndex];
				if (crystalImage != null && GridView != null)
				{
					// Select it
					GridView.SelectImage(crystalImage);
				}
			}
		}

		/// <summary>
		/// Selects the image in the ImageGridView (moving scroll bar if necessary) that has this name
		/// </summary>
		/// <param name="imageName">The FileNameOnly member of a CrystalImageItem that was created
		/// from this control (use SplitImagePath()).</param>
		/// <returns>true if found</returns>
		public virtual bool SelectImage(String imageName)
		{
			if (GridModel == null)
				return false;
			// The name is matched as documented for the FileNameOnly member; the two false flags
			// are passed straight to the model's FindImage.
			CrystalImageItem crystalImage = _gridModel.FindImage(imageName, false, false);
			if (crystalImage != null && GridView != null)
			{
				GridView.SelectImage(crystalImage);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes these images from the model list, the virtual grid, and updates the ImageGridView display
		/// </summary>
		/// <param name="crystalImageList"></param>
		/// <returns>The number of images removed</returns>
		public virtual int RemoveImages(List<CrystalImageItem> crystalImageList)
		{
			// Validation
			int result = 0;
			// Removes exactly the given items; the return counts non-null entries even if one was
			// not in the model.
			if (GridModel == null)
				return result;
			if (crystalImageList == null || crystalImageList.Count == 0)
				return result;

			// Find the index of the first image
			int startIndex = GridModel.GetImageIndex(crystalImageList[0]);

			// Remove all the objects one at a time
			// Note: must remove back to front otherwise indexes change
			for (int loop = crystalImageList.Count - 1; loop >= 0; loop--)
			{
				CrystalImageItem crystalImage = crystalImageList[loop];
				if (crystalImage != null)
				{
					// Removing by reference makes the loop direction irrelevant to which items go;
					// back-to-front only keeps the listed order of work.
					GridModel.CrystalImageList.Remove(crystalImage);
					result++;
				}
			}

			// Recalc
			_gridModel.CalculateVirtualGrid();

			// Update
			if (GridView != null)
			{
				// Update view
				UpdateResizeVirtualGrid();

				// Select an image?
				SelectImage(startIndex);
			}
			return result;
		}

		/// <summary>
		/// Removes the images referenced by the collector model's Selected Images collection
		/// from the model and the display.
		/// </summary>
		/// <param name="ownerWindow">The owner window</param>
		/// <returns>true if any image was removed</returns>
		public virtual bool RemoveSelectedImages(IntPtr ownerWindow)
		{
			// Validate
			if (GridModel == null)
				return false;

			// Returns true only when at least one selected item was counted as removed;
			// ownerWindow is not used.
			return RemoveImages(GridModel.GetSelectedImageList()) > 0;
		}

		/// <summary>
		/// Renames the label attached to this CrystalImageItem via index lookup.
		/// </summary>
		/// <param name="index">Location</param>
		/// <param name="imageName">new image name</param>
		/// <param name="bRenameFileNow">Set to false to store renaming for later application</param>
		/// <param name="ownerWindow">Owner for warning prompts</param>
		/// <returns></returns>
		public virtual bool RenameImage(int index, string imageName, bool bRenameFileNow, IntPtr ownerWindow)
		{
			// Changes only the item's names and tooltip; bRenameFileNow and ownerWindow are not
			// used, and no file on disk is touched.
			if (_gridModel != null && index >= 0 && index < _gridModel.Count)
			{
				CrystalImageItem crystalImage = _gridModel[index];
				if (crystalImage == null)
					return false;

				// Adjust crystal image file name
				String fullFileName = crystalImage.ImageName;

				crystalImage.ImageName = imageName;
				crystalImage.DisplayName = System.IO.Path.GetFileNameWithoutExtension(imageName);

				// Update crystal image item's path name too..
				String oldPath = crystalImage.ToolTipText;
				// Replaces every occurrence of the old name in the tooltip path; for "C:\a\x.jpg"
				// renamed to "y.jpg" the tooltip becomes "C:\a\y.jpg".
				crystalImage.ToolTipText = oldPath.Replace(fullFileName, imageName);

				// Sends the index so that views can redraw just this cell.
				UpdateSubscribers(crystalImage, index);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies the full image to the windows clipboard
		/// </summary>
		/// <param name="crystalImage"></param>
		public virtual void CopyToClipboard(CrystalImageItem crystalImage)
		{
			if (crystalImage == null)
				return;
			// The image is copied only when the collector reports it as loaded; otherwise the
			// clipboard is left unchanged.
			if (LoadImage(ref crystalImage))
				System.Windows.Forms.Clipboard.SetDataObject(crystalImage.FullImage);
		}

		/// <summary>
		/// Sets the view's image filter and collects the images again
		/// </summary>
		/// <param name="crystalImageFilter"></param>
		/// <param name="imageGridView"></param>
		public virtual void ApplyImageFilter(CrystalFilterType crystalImageFilter, CrystalImageGridView imageGridView)
		{
			if (imageGridView != null)
			{
				imageGridView.ImageItemFilter = crystalImageFilter;
				// Collecting again applies the new filter; a null view changes nothing and nothing
				// is collected.
				CollectImages();
			}
		}

		/// <summary>
		/// Clears all cached thumbnail images
		/// </summary>
		public virtual void ClearThumbnailImages()
		{
			if (GridModel == null)
				return;
			foreach (CrystalImageItem ci in _gridModel)
			{
				ci.ThumbnailImage = null;
				// The optimized thumbnail is cleared too, because it is derived from the regular
				// thumbnail.
				ci.OptThumbnailImage = null;
			}
		}

		/// <summary>
		/// Clears all cached optimized thumbnail images
		/// </summary>
		public virtual void ClearOptimizedThumbnailImages()
		{
			if (GridModel == null)
				return;
			foreach (CrystalImageItem ci in _gridModel)
				ci.OptThumbnailImage = null;
		}

		/// <summary>
		/// GetOptimizedThumbnailImage is the key thumbnail method for controls that customize their grid.
		/// Returns an image which is optimized to exactly the grid size rather than thumb size.
		/// </summary>
		/// <remarks>ClearOptimizedThumbnailImages() will purge memory when full-sized thumbnails are no longer needed</remarks>
		/// <param name="imageItem"></param>
		/// <returns></returns>
		public virtual Image GetOptimizedThumbnailImage(ref CrystalImageItem imageItem)
		{
			// Validation
			if (imageItem == null)
				return null;

			// Image already cached?
			if (imageItem.OptThumbnailImage != null)
				return imageItem.OptThumbnailImage;

			// Image Thumbnail exists?
			if (imageItem.ThumbnailImage == null)
				LoadThumbnailImage(ref imageItem);

			// Return thumbnail?
			if (imageItem.ThumbnailImage != null)
			{
				// A thumbnail that already fits inside ImageRect is cached as is, sharing the same
				// Image object as ThumbnailImage.
				Image thumbnailImage = imageItem.ThumbnailImage;
				// Only thumbnails larger than the cell are scaled down; smaller ones are never
				// enlarged.
				if (thumbnailImage.Width > imageItem.ImageRect.Width ||
						thumbnailImage.Height > imageItem.ImageRect.Height)
				{
					// generate a new one
					thumbnailImage = CrystalTools.GenerateThumbnail(thumbnailImage, imageItem.ImageRect);
				}

				imageItem.OptThumbnailImage = thumbnailImage;
				return imageItem.OptThumbnailImage;
			}
			return null;
		}

		/// <summary>
		/// Invalidate all controls created from this collector
		/// </summary>
		public virtual void InvalidateImageGridViews()
		{
			if (GridView != null)
			{
				// Invalidate must run on the thread that owns the control, so calls from worker
				// threads are marshalled with Invoke.
				if (GridView.InvokeRequired)
					GridView.Invoke((System.Windows.Forms.MethodInvoker)(
							delegate
							{
								GridView.Invalidate();
							}), null);
				else
					GridView.Invalidate();
			}

		}

		/// <summary>
		/// Clears the model of any references to images, thumbs, rectangles
		/// </summary>
		public virtual void ClearModel()
		{
			if (_gridModel != null)
				_gridModel.ClearModel();
		}

		#region IDisposable Members

		/// <summary>
		/// CrystalCollector IDisposable.
		/// </summary>
		public virtual void Dispose()
		{
			if (_gridModel != null)
				_gridModel.Dispose();
			CrystalLogger.LogEvent("CrystalCollector getting disposed.");

			// No finalizer is declared here; suppressing it covers derived types that add one.
			GC.SuppressFinalize(this);
		}

		#endregion

		#endregion

		#region Member Variables

		protected CrystalImageGridModel _gridModel;
		private string _imageLocation;
		private string _imageFilter;
		private ICrystalThumbnailer _thumbnailer;
		protected bool _thumbnailThreadRunning;
		private bool _persistThumbs = true;

		#endregion
	}

	/// <summary>
	/// CrystalMemoryCollector takes image system memory objects rather than reading them
	/// from a file system. 
	/// </summary>
	/// <remarks>
	/// CrystalMemoryCollector is intended for uses like outlook where we
	/// need to import memory streamed objects that arrive from network sources
	/// </remarks>
	[ToolboxItem(false)]
	public class CrystalMemoryCollector : CrystalCollector
	{
		#region Private Member Variables
		#endregion

		#region Constructors
		public CrystalMemoryCollector()
		{
			Thumbnailer = new CrystalThumbnailer();
			// Thumbnails go under the application's per-user data folder.
			Thumbnailer.ThumbLocationRoot = System.Windows.Forms.Application.UserAppDataPath;

		}
		#endregion

		#region Public Methods
		/// <summary>
		/// LoadImage attempts to load an image into memory given a full path.
		/// </summary>
		/// <param name="ImageFullPath"></param>
		/// <returns>The image or null if not found</returns>
		public override Image LoadImage(string ImageFullPath)
		{
			// This is not actually used right now
			return null;
		}

		/// <summary>
		/// Memory images are always loaded if they have a full image
		/// </summary>
		/// <param name="imageItem"></param>
		/// <returns>True if the full image is present</returns>
		public override bool LoadImage(ref CrystalImageItem imageItem)
		{
			// A memory item has nothing to load from storage, so it counts as loaded exactly when
			// FullImage is set.
			if (imageItem.FullImage == null)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Returns the thumbnail, generating it from the full image if needed
		/// </summary>
		/// <param name="imageItem"></param>
		/// <returns>True if a thumbnail is available</returns>
		public override bool LoadThumbnailImage(ref CrystalImageItem imageItem)
		{
			// Validation
			if (imageItem == null)
				return false;

			// Image already loaded?
			if (imageItem.ThumbnailImage != null)
				return true;

			// Without a full image there is nothing to generate from, so no thumbnail can be
			// produced.
			if (imageItem.FullImage == null)
				return false;

			// Generate a thumbnail on the fly
			Image newThumb = Thumbnailer.Generate(imageItem.FullImage, imageItem.ImageRect.Size);
			if (newThumb != null)
			{
				// Alert class user the thumbnail is loaded
				imageItem.ThumbnailImage = newThumb;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the grid from the images already held in memory
		/// </summary>
		/// <returns>Always true</returns>
		public override bool CollectImages()
		{
			// Resize grid
			if (GridModel != null)
				UpdateGrid();
			// Items are already in memory, so collecting only recalculates the grid.
			return true;
		}

		/// <summary>
		/// CollectImages will build up a grid of all matching images base on supplied
		/// CrystalGroupItem and the current CrystalCollector's parameters.
		/// </summary>
		/// <param name="groupItem"></param>
		/// <returns></returns>
		public override bool CollectImages(CrystalGroupItem groupItem)
		{
			// Not available in this collector
			return false;
		}

		/// <summary>
		/// Removes all current images and disposes of them
		/// </summary>
		public override void PurgeImages()
		{
			CrystalImageGridView view = GridView;

			// Dispose old references
			_gridModel = null;

			// Tell the grid to recalculate, on a new model that keeps the view
			if (view != null)
			{
				GridModel.View = view;
				UpdateResizeVirtualGrid();
			}

			// Dropping the model leaves its images to the garbage collector rather than disposing
			// them; the forced collection reclaims them at once.
			GC.Collect();
		}

		/// <summary>
		/// StopCollection should stop the CollectImage thumbnail thread. Thumbnails
		/// then have to be re generated which can be slow and memory intensive
		/// </summary>
		public override void StopCollection()
		{
		}

		/// <summary>
		/// Not used by this collector
		/// </summary>
		/// <param name="crystalImage"></param>
		/// <param name="overwriteExisting"></param>
		/// <returns>Always false</returns>
		public override bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting)
		{
			// Not used by this collector
			return false;
		}


		#endregion
	}
}
