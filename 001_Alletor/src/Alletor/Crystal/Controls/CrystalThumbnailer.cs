/*
 * Creates, caches and loads thumbnail images on disk. Store saves a thumbnail and stamps the file
 * with the source image's last write time. Exists and Load accept a cached file only when its time
 * matches that stamp within 10 ticks, so a thumbnail whose source has changed is treated as
 * missing. Generate scales an image to fit a size using high-quality drawing settings.
 * AdjustThumbLocation gives each image folder its own thumbnail folder, named by a hash of its
 * lowercased path, under ThumbLocationRoot.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
	public class CrystalThumbnailer : ICrystalThumbnailer
	{
		bool _useFileStream = true;
		string _thumbLocationRoot = string.Empty;

		public string ThumbLocationRoot
		{
			get { return _thumbLocationRoot; }
			set { _thumbLocationRoot = value; }
		}

		public bool UseFileStream
		{
			get { return _useFileStream; }
			set { _useFileStream = value; }
		}

		public virtual Image Load(string thumbFullPath, DateTime lastWriteTime)
		{
			if (Exists(thumbFullPath, lastWriteTime))
			{
				Image thumbImage;
				if (UseFileStream)
				{
					// The image reads its stream as long as it lives: it gets the file's bytes in
					// memory, and the file is closed at once
					thumbImage = Image.FromStream(new MemoryStream(File.ReadAllBytes(thumbFullPath)));
				}
				else
				{
					// Image.FromFile keeps the file open until the image is disposed.
					thumbImage = Image.FromFile(thumbFullPath);
				}

				if (thumbImage != null)
				{
					return thumbImage;
				}
			}
			return null;
		}

		public virtual void Store(string thumbFullPath, Image thumbImage, DateTime lastWriteTime, ImageFormat imageFormat)
		{
			// The old file is removed first, so storing a null image leaves no thumbnail at all.
			Remove(thumbFullPath);
			if (thumbImage == null)
			{
				return;
			}
			string thumbFolderPath = Path.GetDirectoryName(thumbFullPath);
			if (!Directory.Exists(thumbFolderPath))
			{
				Directory.CreateDirectory(thumbFolderPath);
			}
			thumbImage.Save(thumbFullPath, imageFormat);

			// The stamp is written after saving, because saving would set the time to now.
			File.SetLastWriteTime(thumbFullPath, lastWriteTime);
		}

		protected static bool ThumbNailCallBack()
		{
			return false;
		}

		public virtual Image Generate(Image fullImage, Size thumbSize)
		{
			if (fullImage == null)
			{
				return null;
			}

			int outputWidth =0;
			int outputHeight =0;
			CrystalTools.GetImageRatio(thumbSize.Width, thumbSize.Height, fullImage.Width, fullImage.Height, ref outputWidth, ref outputHeight);
			// A side that comes out below 1 is raised to 1, because a Bitmap needs both sides to
			// be at least one pixel.
			if (outputHeight < 1)
			{
				outputHeight = 1;
			}
			if (outputWidth < 1)
			{
				outputWidth = 1;
			}
			
			// The returned bitmap belongs to the caller, and its 32-bit ARGB format keeps
			// transparency.
			Bitmap newImage = new Bitmap(outputWidth, outputHeight, PixelFormat.Format32bppArgb);

			using (Graphics g = Graphics.FromImage(newImage))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic; 
				g.SmoothingMode = SmoothingMode.HighQuality; 
				g.PixelOffsetMode = PixelOffsetMode.HighQuality; 
				g.CompositingQuality = CompositingQuality.HighQuality;
				g.DrawImage(fullImage, 0, 0, outputWidth, outputHeight);
			}
			return newImage;
		}

		public virtual bool Remove(string thumbFullPath)
		{
			if (File.Exists(thumbFullPath))
			{
				File.Delete(thumbFullPath);
			}
			return true;
		}

		/// <summary>
		/// Ten ticks are one microsecond, so any larger time difference, or a missing file, means
		/// the thumbnail is not valid.
		/// </summary>
		public virtual bool Exists(string thumbFullPath, DateTime lastWriteTime)
		{
			// File systems keep times to the microsecond at best, so a stored time may lose its last tick
			return File.Exists(thumbFullPath) && Math.Abs((lastWriteTime - File.GetLastWriteTime(thumbFullPath)).Ticks) < 10;
		}

		public virtual void AdjustThumbLocation(CrystalImageItem imageItem)
		{
			string imageFullPath = imageItem.ImageLocation;
			string lowerFullPath = imageFullPath.ToLower();
			// Differently cased spellings of one folder hash alike and share one thumbnail folder,
			// which is created if it is missing.
			int pathHashCode = lowerFullPath.GetHashCode();
			StringBuilder str = new StringBuilder(ThumbLocationRoot);
			str.Append("\\");
			str.Append(pathHashCode.ToString());
			imageItem.ThumbLocation = str.ToString();

			if (!Directory.Exists(imageItem.ThumbLocation))
			{
				Directory.CreateDirectory(imageItem.ThumbLocation);
			}
		}

		public virtual string GetThumbFullPath(CrystalImageItem imageItem)
		{
			// Returns null when the location or the name is empty, and otherwise uses the item's
			// rectangle size as the thumbnail size.
			if (imageItem.ImageLocation.Length > 0 &&
				imageItem.ImageName.Length > 0)
			{
				return CrystalTools.GetThumbnailName(imageItem.ImageName, 
					imageItem.ThumbLocation,
					imageItem.ImageRect.Size,
					imageItem.ImageFormat);
			}
			return null;
		}

		public virtual string GetThumbFullPath(string imageName, string thumbLocation, Size thumbSize, ImageFormat imageFormat)
		{
			// Unlike the item overload, this one checks the thumbnail location rather than the
			// image location.
			if (thumbLocation.Length > 0 &&
				imageName.Length > 0)
			{
				return CrystalTools.GetThumbnailName(imageName, 
					thumbLocation,
					thumbSize,
					imageFormat);
			}
			return null;
		}
	}
}
