using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// One image of a CrystalImageGridModel: where it lives, its images and its cell in the grid
	/// </summary>
	public class CrystalImageItem
	{
		#region Properties

		/// <summary>The full-size image, when loaded</summary>
		public Image FullImage
		{
			get { return _fullImage; }
			set { _fullImage = value; }
		}

		/// <summary>The thumbnail, when loaded or generated</summary>
		public Image ThumbnailImage
		{
			get { return _thumbnailImage; }
			set { _thumbnailImage = value; }
		}

		/// <summary>The thumbnail fitted to this item's cell</summary>
		public Image OptThumbnailImage
		{
			get { return _optThumbnailImage; }
			set { _optThumbnailImage = value; }
		}

		/// <summary>File name of the image (for archives, the entry's name with its path)</summary>
		public string ImageName
		{
			get { return _imageName; }
			set { _imageName = value; }
		}

		/// <summary>Caption shown in the grid</summary>
		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		/// <summary>The display name in lower case, the key of a case-blind sort</summary>
		public string DisplayNameLower
		{
			get { return _displayName == null ? string.Empty : _displayName.ToLower(); }
		}

		public string ToolTipText
		{
			get { return _toolTipText; }
			set { _toolTipText = value; }
		}

		public Color BorderColor
		{
			get { return _borderColor; }
			set { _borderColor = value; }
		}

		/// <summary>The thumbnail's cell in the virtual grid</summary>
		public Rectangle ImageRect
		{
			get { return _imageRect; }
			set { _imageRect = value; }
		}

		public DateTime LastWriteTime
		{
			get { return _lastWriteTime; }
			set { _lastWriteTime = value; }
		}

		public DateTime CreationTime
		{
			get { return _creationTime; }
			set { _creationTime = value; }
		}

		/// <summary>The folder that holds the image</summary>
		public string ImageLocation
		{
			get { return _imageLocation; }
			set { _imageLocation = value; }
		}

		/// <summary>ImageLocation joined with ImageName</summary>
		public string ImageFullPath
		{
			get { return Path.Combine(_imageLocation ?? string.Empty, _imageName ?? string.Empty); }
		}

		/// <summary>The folder of this image's stored thumbnails</summary>
		public string ThumbLocation
		{
			get { return _thumbLocation; }
			set { _thumbLocation = value; }
		}

		public ImageFormat ImageFormat
		{
			get { return _imageFormat; }
			set { _imageFormat = value; }
		}

		/// <summary>The file type, such as JPG</summary>
		public string ImageFormatString
		{
			get { return _imageFormatString; }
			set { _imageFormatString = value; }
		}

		/// <summary>The file size as text</summary>
		public string ImageSize
		{
			get { return _imageSize; }
			set { _imageSize = value; }
		}

		/// <summary>Whatever the collector keeps with the item</summary>
		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		public bool Selected
		{
			get { return _selected; }
			set { _selected = value; }
		}

		/// <summary>The group that holds this item, if any</summary>
		public CrystalGroupItem Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the location, name, display name and file dates from a file's full path
		/// </summary>
		/// <param name="fullPath"></param>
		public void SplitImagePath(string fullPath)
		{
			_imageLocation = Path.GetDirectoryName(fullPath);
			_imageName = Path.GetFileName(fullPath);
			_displayName = Path.GetFileNameWithoutExtension(fullPath);
			if (File.Exists(fullPath))
			{
				_lastWriteTime = File.GetLastWriteTime(fullPath);
				_creationTime = File.GetCreationTime(fullPath);
			}
		}

		#endregion

		#region Member Variables

		private Image _fullImage;
		private Image _thumbnailImage;
		private Image _optThumbnailImage;
		private string _imageName = string.Empty;
		private string _displayName = string.Empty;
		private string _toolTipText = string.Empty;
		private Color _borderColor = Color.Gray;
		private Rectangle _imageRect;
		private DateTime _lastWriteTime;
		private DateTime _creationTime;
		private string _imageLocation = string.Empty;
		private string _thumbLocation = string.Empty;
		private ImageFormat _imageFormat = ImageFormat.Jpeg;
		private string _imageFormatString = string.Empty;
		private string _imageSize = string.Empty;
		private object _tag;
		private bool _selected;
		private CrystalGroupItem _parent;

		#endregion
	}

	/// <summary>
	/// A header in the grid with the images that it groups
	/// </summary>
	public class CrystalGroupItem : CrystalImageItem
	{
		/// <summary>The group's images</summary>
		public List<CrystalImageItem> CrystalImageList
		{
			get { return _crystalImageList; }
		}

		private List<CrystalImageItem> _crystalImageList = new List<CrystalImageItem>();
	}
}
