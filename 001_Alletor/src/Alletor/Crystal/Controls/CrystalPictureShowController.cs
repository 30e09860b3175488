using System;
using System.Windows.Forms;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// Joins a collector, the grid view it fills and a picture show: the image selected in the
	/// grid is shown in the picture show.
	/// </summary>
	public class CrystalPictureShowController
	{
		#region Events

		/// <summary>
		/// Fires when the shown image changes, with its CrystalImageDisplayInfo
		/// </summary>
		public event EventHandler<CrystalImageDisplayInfo> ImageDisplayed;

		#endregion

		#region Properties

		/// <summary>The collector of the current source</summary>
		public CrystalCollector Collector
		{
			get { return _collector; }
		}

		/// <summary>The grid view that the collector fills</summary>
		public CrystalImageGridView GridView
		{
			get { return _gridView; }
			set
			{
				if (_gridView != null)
					_gridView.ImageSelected -= new EventHandler<CrystalImageSelectEventArgs>(GridView_ImageSelected);
				_gridView = value;
				if (_gridView != null)
					_gridView.ImageSelected += new EventHandler<CrystalImageSelectEventArgs>(GridView_ImageSelected);
			}
		}

		/// <summary>The control that shows the image</summary>
		public CrystalPictureShow PictureShow
		{
			get { return _pictureShow; }
			set { _pictureShow = value; }
		}

		/// <summary>The form that holds the picture show</summary>
		public Form ImageForm
		{
			get { return _imageForm; }
			set { _imageForm = value; }
		}

		/// <summary>The image shown, null for none</summary>
		public CrystalImageItem CurrentImage
		{
			get { return _currentImage; }
		}

		public CrystalViewMode CurrentViewMode
		{
			get { return _currentViewMode; }
			set { _currentViewMode = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates the collector for a folder or archive
		/// </summary>
		public virtual CrystalCollector CreateCollector(string sourcePath)
		{
			return CrystalCollectorFactory.DefaultFactory.CreateCollector(sourcePath);
		}

		/// <summary>
		/// Replaces the collector by one for the source, sets it up on the grid view and collects
		/// </summary>
		/// <returns>true if collecting started</returns>
		public virtual bool InitCollector(string sourcePath)
		{
			CrystalCollector collector = CreateCollector(sourcePath);
			if (_collector != null)
			{
				_collector.ThumbnailComplete -= new EventHandler(Collector_ThumbnailComplete);
				_collector.Dispose();
			}
			SetNullImage();
			_collector = collector;
			_collector.ThumbnailComplete += new EventHandler(Collector_ThumbnailComplete);
			_collector.SetupView(_gridView);
			return _collector.CollectImages();
		}

		/// <summary>
		/// Shows the image in the picture show
		/// </summary>
		/// <returns>true if it was shown</returns>
		public virtual bool DisplayImage(CrystalImageItem imageItem)
		{
			if (imageItem == null || _collector == null || !_collector.LoadImage(ref imageItem))
				return false;
			CrystalImageItem previous = _currentImage;
			_currentImage = imageItem;
			_pictureShow.Image = imageItem.FullImage;
			// A file or archive collector reloads a released image when it is shown again
			if (previous != null && previous != imageItem && previous.FullImage != null && _collector is CrystalFileCollector)
			{
				previous.FullImage.Dispose();
				previous.FullImage = null;
			}
			UpdateDisplaySubscribers();
			return true;
		}

		/// <summary>
		/// Shows the image at the index, selecting it in the grid when select is set
		/// </summary>
		public void InitInitialImage(int index, bool select)
		{
			if (_pictureShow != null && _pictureShow.InvokeRequired)
			{
				_pictureShow.BeginInvoke(new MethodInvoker(delegate { InitInitialImage(index, select); }));
				return;
			}
			if (_collector == null)
				return;
			if (select)
				_collector.SelectImage(index);
			else
				DisplayImage(_collector.GridModel[index]);
		}

		/// <summary>
		/// Clears the picture
		/// </summary>
		public void SetNullImage()
		{
			_currentImage = null;
			if (_pictureShow != null)
				_pictureShow.Image = null;
		}

		/// <summary>
		/// Fits the image in the picture show
		/// </summary>
		public void SetFitImage()
		{
			_pictureShow.ImageSizeMode = SizeMode.RatioStretch;
		}

		/// <summary>
		/// Tells the ImageDisplayed subscribers what is shown now
		/// </summary>
		public void UpdateDisplaySubscribers()
		{
			if (ImageDisplayed == null)
				return;
			CrystalImageDisplayInfo info = new CrystalImageDisplayInfo();
			if (_currentImage != null)
				info = new CrystalImageDisplayInfo(_currentImage.FullImage, _currentImage.DisplayName);
			ImageDisplayed(this, info);
		}

		/// <summary>
		/// Index of the first selected image, -1 if none
		/// </summary>
		public int GetSelectedItemIndex()
		{
			if (_collector == null)
				return -1;
			int index = 0;
			foreach (CrystalImageItem item in _collector.GridModel)
			{
				if (item.Selected)
					return index;
				index++;
			}
			return -1;
		}

		/// <summary>
		/// Stops the collector's thumbnail thread
		/// </summary>
		public void StopThumbnailer()
		{
			if (_collector != null)
				_collector.StopCollection();
		}

		/// <summary>
		/// Shows the image fitted, for full screen
		/// </summary>
		public virtual void FullScreenMode()
		{
			CurrentViewMode = CrystalViewMode.FullScreenView;
			SetFitImage();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Called on the picture show's thread when the collector has thumbnailed every image
		/// </summary>
		protected virtual void ThumbnailingComplete()
		{
			CrystalLogger.LogEvent("Picture show: thumbnailing complete");
		}

		#endregion

		#region Private Methods

		private void GridView_ImageSelected(object sender, CrystalImageSelectEventArgs e)
		{
			DisplayImage(e.selectedImage);
		}

		private void Collector_ThumbnailComplete(object sender, EventArgs e)
		{
			if (_pictureShow != null && _pictureShow.InvokeRequired)
				_pictureShow.BeginInvoke(new MethodInvoker(ThumbnailingComplete));
			else
				ThumbnailingComplete();
		}

		#endregion

		#region Member Variables

		private CrystalCollector _collector;
		private CrystalImageGridView _gridView;
		private CrystalPictureShow _pictureShow;
		private Form _imageForm;
		private CrystalImageItem _currentImage;
		private CrystalViewMode _currentViewMode = CrystalViewMode.SplitView;

		#endregion
	}
}
