using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace Alletor.Crystal.Tools
{
	/// <summary>
	/// Image, file name and resource helpers of the Crystal controls
	/// </summary>
	public static class CrystalTools
	{
		#region Resource Names

		/// <summary>Resource name of the group header's collapsed image</summary>
		public const string CollapsedImageName = "Alletor.Resources.collapsed.png";
		/// <summary>Resource name of the group header's expanded image</summary>
		public const string ExpandedImageName = "Alletor.Resources.expanded.png";
		/// <summary>Resource name of the image shown for items without one</summary>
		private const string DefaultImageName = "Alletor.Resources.default.png";

		private static readonly string[] _imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a copy of the image scaled to fit the rectangle's size, its ratio kept
		/// </summary>
		public static Image GenerateThumbnail(Image image, Rectangle bounds)
		{
			if (image == null)
				return null;
			int width = 0;
			int height = 0;
			GetImageRatio(bounds.Width, bounds.Height, image.Width, image.Height, ref width, ref height);
			Bitmap thumb = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(thumb))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(image, 0, 0, thumb.Width, thumb.Height);
			}
			return thumb;
		}

		/// <summary>
		/// The caption of a page: "Page 3 of 12" for index 2 of 12
		/// </summary>
		public static string GetPageString(int index, int count)
		{
			return string.Format("Page {0} of {1}", index + 1, count);
		}

		/// <summary>
		/// The assembly's default image, fitted to the rectangle
		/// </summary>
		public static Image GetDefaultThumbnail(Assembly assembly, Rectangle bounds)
		{
			return GenerateThumbnail(GetAssemblyDefaultImage(assembly), bounds);
		}

		public static Image GetAssemblyDefaultImage(Assembly assembly)
		{
			return GetAssemblyImage(assembly, DefaultImageName);
		}

		/// <summary>
		/// Loads an image embedded in the assembly, null if it has no such resource
		/// </summary>
		public static Image GetAssemblyImage(Assembly assembly, string imageName)
		{
			using (Stream stream = assembly.GetManifestResourceStream(imageName))
			{
				if (stream == null)
					return null;
				using (Image image = Image.FromStream(stream))
					return new Bitmap(image);
			}
		}

		/// <summary>
		/// True if the file's extension is that of an image type the controls show
		/// </summary>
		public static bool IsFileImage(string fileName)
		{
			string extension = Path.GetExtension(fileName).ToLower();
			return Array.IndexOf(_imageExtensions, extension) >= 0;
		}

		/// <summary>
		/// A file size as text: 512 bytes, 12.5 KB, 3.2 MB
		/// </summary>
		public static string FormatFileSizeString(long fileSize)
		{
			if (fileSize < 1024)
				return fileSize.ToString() + " bytes";
			if (fileSize < 1024 * 1024)
				return (fileSize / 1024.0).ToString("0.#") + " KB";
			return (fileSize / (1024.0 * 1024.0)).ToString("0.#") + " MB";
		}

		/// <summary>
		/// The largest size of the image's ratio that fits in the box
		/// </summary>
		public static void GetImageRatio(int boxWidth, int boxHeight, int imageWidth, int imageHeight, ref int outputWidth, ref int outputHeight)
		{
			if (imageWidth <= 0 || imageHeight <= 0)
			{
				outputWidth = 0;
				outputHeight = 0;
				return;
			}
			double scale = Math.Min((double)boxWidth / imageWidth, (double)boxHeight / imageHeight);
			outputWidth = (int)Math.Round(imageWidth * scale);
			outputHeight = (int)Math.Round(imageHeight * scale);
		}

		/// <summary>
		/// Path of an image's stored thumbnail: its name (folders flattened), the thumbnail size and
		/// the format's extension, in the thumbnail folder
		/// </summary>
		public static string GetThumbnailName(string imageName, string thumbLocation, Size thumbSize, ImageFormat imageFormat)
		{
			string name = imageName.Replace('/', '_').Replace('\\', '_');
			string extension = ".png";
			if (ImageFormat.Jpeg.Equals(imageFormat))
				extension = ".jpg";
			else if (ImageFormat.Bmp.Equals(imageFormat))
				extension = ".bmp";
			else if (ImageFormat.Gif.Equals(imageFormat))
				extension = ".gif";
			return Path.Combine(thumbLocation, string.Format("{0}_{1}x{2}{3}", name, thumbSize.Width, thumbSize.Height, extension));
		}

		#endregion
	}
}
