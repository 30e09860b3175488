using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// The images of a grid and their cells. Groups stand in CrystalImageList with their images;
	/// Count, the indexer and the enumerator see the images alone, in display order.
	/// </summary>
	public class CrystalImageGridModel : IDisposable, IEnumerable<CrystalImageItem>
	{
		#region Layout

		/// <summary>Size of one thumbnail cell</summary>
		internal static readonly Size ThumbSize = new Size(120, 120);
		/// <summary>Space around each cell, room for the caption below it</summary>
		internal const int CellMargin = 10;
		internal const int CaptionHeight = 16;
		/// <summary>Height of a group header, as CrystalHeaderStyle's default</summary>
		internal const int HeaderHeight = 25;

		#endregion

		#region Properties

		/// <summary>The view that shows this model</summary>
		public CrystalImageGridView View
		{
			get { return _view; }
			set { _view = value; }
		}

		/// <summary>The top level list: images and groups</summary>
		public List<CrystalImageItem> CrystalImageList
		{
			get { return _crystalImageList; }
		}

		/// <summary>Number of images, those in groups included</summary>
		public int Count
		{
			get { return GetImages().Count; }
		}

		public CrystalImageItem this[int index]
		{
			get
			{
				List<CrystalImageItem> images = GetImages();
				if (index < 0 || index >= images.Count)
					return null;
				return images[index];
			}
		}

		#endregion

		#region Public Methods

		public void AddItem(CrystalImageItem imageItem)
		{
			lock (_crystalImageList)
				_crystalImageList.Add(imageItem);
		}

		public void AddList(List<CrystalImageItem> imageList)
		{
			lock (_crystalImageList)
				_crystalImageList.AddRange(imageList);
		}

		/// <summary>
		/// Lays out every cell: rows of thumbnails as wide as the view allows, each group's header
		/// on a row of its own followed by its images.
		/// </summary>
		public void CalculateVirtualGrid()
		{
			int cellWidth = ThumbSize.Width + 2 * CellMargin;
			int cellHeight = ThumbSize.Height + 2 * CellMargin + CaptionHeight;
			int width = (_view != null) ? _view.ClientSize.Width : cellWidth;
			int columns = Math.Max(1, width / cellWidth);
			int column = 0;
			int top = 0;
			lock (_crystalImageList)
			{
				foreach (CrystalImageItem item in _crystalImageList)
				{
					CrystalGroupItem group = item as CrystalGroupItem;
					if (group == null)
					{
						PlaceCell(item, ref column, ref top, columns, cellWidth, cellHeight);
						continue;
					}
					if (column > 0)
					{
						column = 0;
						top += cellHeight;
					}
					group.ImageRect = new Rectangle(0, top, Math.Max(width, cellWidth), HeaderHeight);
					top += HeaderHeight;
					foreach (CrystalImageItem child in group.CrystalImageList)
						PlaceCell(child, ref column, ref top, columns, cellWidth, cellHeight);
					if (column > 0)
					{
						column = 0;
						top += cellHeight;
					}
				}
			}
		}

		/// <summary>
		/// Finds an image by name
		/// </summary>
		/// <param name="imageName">The image's file name, or its full path when matchFullPath is set</param>
		/// <param name="matchFullPath">Compare with ImageFullPath instead of ImageName</param>
		/// <param name="matchCase">Compare case-sensitively</param>
		/// <returns>The first image found or null</returns>
		public CrystalImageItem FindImage(string imageName, bool matchFullPath, bool matchCase)
		{
			StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			foreach (CrystalImageItem item in GetImages())
			{
				string name = matchFullPath ? item.ImageFullPath : item.ImageName;
				if (string.Equals(name, imageName, comparison))
					return item;
			}
			return null;
		}

		/// <summary>Index of the image, -1 if not in the model</summary>
		public int GetImageIndex(CrystalImageItem imageItem)
		{
			return GetImages().IndexOf(imageItem);
		}

		public List<CrystalImageItem> GetSelectedImageList()
		{
			return GetImages().FindAll(delegate(CrystalImageItem item) { return item.Selected; });
		}

		/// <summary>
		/// Drops every item with its images
		/// </summary>
		public void ClearModel()
		{
			lock (_crystalImageList)
			{
				foreach (CrystalImageItem item in GetImages())
				{
					item.FullImage = null;
					item.ThumbnailImage = null;
					item.OptThumbnailImage = null;
				}
				_crystalImageList.Clear();
			}
		}

		public void Dispose()
		{
			ClearModel();
		}

		public IEnumerator<CrystalImageItem> GetEnumerator()
		{
			return GetImages().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Private Methods

		private List<CrystalImageItem> GetImages()
		{
			List<CrystalImageItem> images = new List<CrystalImageItem>();
			lock (_crystalImageList)
			{
				foreach (CrystalImageItem item in _crystalImageList)
				{
					CrystalGroupItem group = item as CrystalGroupItem;
					if (group != null)
						images.AddRange(group.CrystalImageList);
					else
						images.Add(item);
				}
			}
			return images;
		}

		private static void PlaceCell(CrystalImageItem item, ref int column, ref int top, int columns, int cellWidth, int cellHeight)
		{
			item.ImageRect = new Rectangle(column * cellWidth + CellMargin, top + CellMargin, ThumbSize.Width, ThumbSize.Height);
			if (++column == columns)
			{
				column = 0;
				top += cellHeight;
			}
		}

		#endregion

		#region Member Variables

		private CrystalImageGridView _view;
		private List<CrystalImageItem> _crystalImageList = new List<CrystalImageItem>();

		#endregion
	}
}
