/*
 * Contract for thumbnail storage; Load, Store and Exists all take the source's last write time
 * alongside the thumbnail path, Generate turns a full image into one of a given size, and
 * GetThumbFullPath derives the path either from an item or from name, location, size and format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Alletor.Crystal.Controls
{
	public interface ICrystalThumbnailer
	{
		string ThumbLocationRoot {get; set;}
		Image Load(string thumbFullPath, DateTime lastWriteTime);
		void Store(string thumbFullPath, Image thumbImage, DateTime lastWriteTime, ImageFormat imageFormat);
		Image Generate(Image fullImage, Size thumbSize);
		bool Remove(string thumbFullPath);

		bool Exists(string thumbFullPath, DateTime lastWriteTime);
		void AdjustThumbLocation(CrystalImageItem imageItem);
		string GetThumbFullPath(CrystalImageItem imageItem);

		string GetThumbFullPath(string imageName, string thumbLocation, Size thumbSize, ImageFormat imageFormat);
	}
}
