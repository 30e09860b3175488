/*
 * Tests the image grid end to end: folder collection with stored thumbnails, stopping the
 * thumbnail thread, painting and click selection in a shown form, sorting, renaming, scaling and
 * removing in a memory collector, filter changes, single-file adds, the design collector, label
 * sizing, the thumbnailer's ratio and its store and load by write time, and the CrystalTools
 * formatting helpers. Shared helpers build the collectors, and CollectAndWait blocks until
 * thumbnailing ends. Fresh temporary folders keep tests from seeing each other's files or stored
 * thumbnails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using Alletor.Crystal.Tools;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The image grid: file collector, grid view, the collector's operations, the memory and design
	/// collectors, label and header style, thumbnailer
	/// </summary>
	public class GridTests
	{
		/// <summary>A thumbnailer that counts how often it generates</summary>
		class CountingThumbnailer : CrystalThumbnailer
		{
			/// <summary>
			/// Incremented with Interlocked because Generate runs on the collector's thumbnail
			/// thread.
			/// </summary>
			public int Generated;

			public override Image Generate(Image fullImage, Size thumbSize)
			{
				Interlocked.Increment(ref Generated);
				return base.Generate(fullImage, thumbSize);
			}
		}

		/// <summary>A grid view whose clicks a test can make</summary>
		class ClickableGridView : CrystalImageGridView
		{
			public void ClickAt(Point p)
			{
				// AutoScrollPosition is zero or negative, so adding it turns a point in the
				// scrolled content into client coordinates; scrolled down 120, content Y 300
				// becomes client Y 180.
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X + AutoScrollPosition.X, p.Y + AutoScrollPosition.Y, 0));
			}
		}

		static CrystalFileCollector NewFolderCollector(string folder, CountingThumbnailer thumbnailer, CrystalImageGridView view)
		{
			CrystalFileCollector collector = new CrystalFileCollector();
			collector.Thumbnailer = thumbnailer;
			// A fresh thumbnail root keeps stored thumbnails from other tests out of this one.
			thumbnailer.ThumbLocationRoot = TestSupport.NewFolder();
			collector.ImageLocation = folder;
			// With this filter the .bmp and .txt files in the folder are ignored.
			collector.ImageFilter = "*.jpg;*.png";
			collector.SetupView(view);
			return collector;
		}

		static int CollectAndWait(CrystalCollector collector)
		{
			int updates = 0;
			ManualResetEvent done = new ManualResetEvent(false);
			EventHandler updated = delegate { Interlocked.Increment(ref updates); };
			EventHandler complete = delegate { done.Set(); };
			// The handlers are removed again afterwards, so repeated calls on one collector count
			// only their own run.
			collector.ImageUpdated += updated;
			collector.ThumbnailComplete += complete;
			Assert.True(collector.CollectImages());
			Assert.True(done.WaitOne(15000));
			collector.ImageUpdated -= updated;
			collector.ThumbnailComplete -= complete;
			return updates;
		}

		[Fact]
		public void FileCollectorThumbnailsAFolderAndReusesStoredThumbnails()
		{
			string folder = TestSupport.NewFolder();
			TestSupport.MakeImage(folder, "a.jpg", Color.Red);
			TestSupport.MakeImage(folder, "b.png", Color.Green);
			TestSupport.MakeImage(folder, "c.jpg", Color.Blue, 50, 300);
			TestSupport.MakeImage(folder, "d.bmp", Color.Blue);
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");
			CountingThumbnailer thumbnailer = new CountingThumbnailer();
			CrystalImageGridView view = new CrystalImageGridView { Width = 600, Height = 400 };
			CrystalFileCollector collector = NewFolderCollector(folder, thumbnailer, view);

			// Three updates: a.jpg, b.png and the tall 50×300 c.jpg; d.bmp and notes.txt fall
			// outside the filter.
			Assert.Equal(3, CollectAndWait(collector));
			Assert.Equal(3, collector.GridModel.Count);
			Assert.Equal(new[] { "a.jpg", "b.png", "c.jpg" }, new List<CrystalImageItem>(collector.GridModel).ConvertAll(i => i.ImageName));
			foreach (CrystalImageItem item in collector.GridModel)
			{
				Assert.NotNull(item.ThumbnailImage);
				Assert.True(File.Exists(thumbnailer.GetThumbFullPath(item)));
			}
			Assert.Equal(3, thumbnailer.Generated);
			Assert.False(collector.ThumbnailThreadRunning);

			// Collected again, the stored thumbnails are used; a changed file is thumbnailed anew
			File.SetLastWriteTime(Path.Combine(folder, "b.png"), DateTime.Now.AddMinutes(5));
			// Only b.png, whose write time now differs from the stored thumbnail's, is generated
			// again, so the count goes from 3 to 4.
			CollectAndWait(collector);
			Assert.Equal(4, thumbnailer.Generated);

			// With PersistThumbnails off, nothing is stored
			collector.PersistThumbnails = false;
			TestSupport.MakeImage(folder, "e.jpg", Color.Yellow);
			CollectAndWait(collector);
			// The upper-case name still finds e.jpg.
			CrystalImageItem added = collector.GridModel.FindImage("E.JPG", false, false);
			Assert.NotNull(added.ThumbnailImage);
			Assert.False(File.Exists(thumbnailer.GetThumbFullPath(added)));

			collector.PurgeImages();
			Assert.Equal(0, collector.GridModel.Count);
			Assert.False(new CrystalFileCollector { ImageLocation = Path.Combine(folder, "missing") }.CollectImages());
		}

		[Fact]
		public void StopCollectionEndsTheThumbnailThread()
		{
			string folder = TestSupport.NewFolder();
			// Forty 1200×900 images make sure thumbnailing is still running when StopCollection is
			// called.
			for (int i = 0; i < 40; i++)
				TestSupport.MakeImage(folder, "image" + i + ".jpg", Color.Red, 1200, 900);
			CrystalFileCollector collector = NewFolderCollector(folder, new CountingThumbnailer(), new CrystalImageGridView());
			bool completed = false;
			collector.ThumbnailComplete += delegate { completed = true; };
			Assert.True(collector.CollectImages());
			// StopCollection returns with the thread ended, ThumbnailComplete never raised and at
			// least one item left without a thumbnail.
			collector.StopCollection();
			Assert.False(collector.ThumbnailThreadRunning);
			Assert.False(completed);
			Assert.Contains(collector.GridModel, item => item.ThumbnailImage == null);
		}

		[Fact]
		public void GridViewPaintsCellsAndSelectsOnClick()
		{
			string folder = TestSupport.NewFolder();
			for (int i = 0; i < 12; i++)
				TestSupport.MakeImage(folder, "image" + i.ToString("00") + ".jpg", Color.Red);
			// The form is shown so the view really lays out and paints; twelve cells in 460×300
			// need more height than the client area, which the wait below checks.
			using (Form form = new Form { ClientSize = new Size(460, 300) })
			{
				ClickableGridView view = new ClickableGridView { Dock = DockStyle.Fill, CellBorderColor = Color.Blue };
				form.Controls.Add(view);
				form.Show();
				CrystalFileCollector collector = NewFolderCollector(folder, new CountingThumbnailer(), view);
				CollectAndWait(collector);
				Assert.True(TestSupport.WaitFor(() => view.AutoScrollMinSize.Height > view.ClientSize.Height));

				CrystalImageItem first = collector.GridModel[0];
				using (Bitmap shot = new Bitmap(view.Width, view.Height))
				{
					view.DrawToBitmap(shot, new Rectangle(Point.Empty, view.Size));
					Point center = new Point(first.ImageRect.Left + first.ImageRect.Width / 2, first.ImageRect.Top + first.ImageRect.Height / 2);
					Color inside = shot.GetPixel(center.X, center.Y);
					Assert.True(inside.R > 200 && inside.G < 60, "thumbnail drawn: " + inside);
					// Three pixels left of the image rectangle falls on the cell border, drawn in
					// the CellBorderColor set above.
					Color border = shot.GetPixel(first.ImageRect.Left - 3, center.Y);
					Assert.Equal(Color.Blue.ToArgb(), border.ToArgb());
				}

				List<CrystalImageSelectEventArgs> selected = new List<CrystalImageSelectEventArgs>();
				view.ImageSelected += (sender, e) => selected.Add(e);
				CrystalImageItem second = collector.GridModel[1];
				// Clicking five pixels inside the second cell raises ImageSelected for it and
				// makes it the only selected image.
				view.ClickAt(new Point(second.ImageRect.Left + 5, second.ImageRect.Top + 5));
				Assert.Same(second, selected[0].selectedImage);
				Assert.Equal(new[] { second }, collector.GridModel.GetSelectedImageList());

				// Selecting the last image scrolls it into view and selects it alone
				collector.SelectImage(99);
				CrystalImageItem last = collector.GridModel[11];
				Assert.True(-view.AutoScrollPosition.Y > 0);
				Assert.Equal(new[] { last }, collector.GridModel.GetSelectedImageList());
				Assert.True(collector.SelectImage("image00.jpg"));
				Assert.Equal(0, view.AutoScrollPosition.Y);
				Assert.False(collector.SelectImage("nothing.jpg"));
				collector.Dispose();
			}
		}

		static CrystalMemoryCollector NewMemoryCollector(params string[] names)
		{
			CrystalMemoryCollector collector = new CrystalMemoryCollector();
			collector.Thumbnailer.ThumbLocationRoot = TestSupport.NewFolder();
			int i = 0;
			foreach (string name in names)
			{
				// Widths of 300, 301, … make each bitmap differ; write times rise with i and
				// creation times fall with i, which the time sorts below rely on.
				Bitmap full = new Bitmap(300 + i, 150);
				CrystalImageItem item = collector.AddImage(full, full, name);
				item.LastWriteTime = new DateTime(2020, 1, 1).AddDays(i);
				item.CreationTime = new DateTime(2021, 1, 1).AddDays(-i);
				item.ImageFormatString = name.Substring(name.Length - 3);
				i++;
			}
			collector.SetupView(new CrystalImageGridView { Width = 500 });
			// UpdateGrid after SetupView lays out the cells, so ImageRect has a size.
			collector.UpdateGrid();
			return collector;
		}

		static string[] Names(CrystalCollector collector)
		{
			return new List<CrystalImageItem>(collector.GridModel).ConvertAll(i => i.ImageName).ToArray();
		}

		[Fact]
		public void CollectorSortsRemovesRenamesAndScalesThumbnails()
		{
			// Items go in as b.png (i=0), C.jpg (1) and a.gif (2).
			CrystalMemoryCollector collector = NewMemoryCollector("b.png", "C.jpg", "a.gif");
			collector.SortCrystalList(CrystalSortType.ImageName, true, true);
			// a, b, C shows that name order ignores case.
			Assert.Equal(new[] { "a.gif", "b.png", "C.jpg" }, Names(collector));
			collector.SortCrystalList(CrystalSortType.ImageName, false, true);
			Assert.Equal(new[] { "C.jpg", "b.png", "a.gif" }, Names(collector));
			collector.SortCrystalList(CrystalSortType.DisplayName, true, false);
			Assert.Equal(new[] { "a.gif", "b.png", "C.jpg" }, Names(collector));
			// By type gif, jpg, png gives a.gif, C.jpg, b.png; LastWriteTime descending (days 2,
			// 1, 0) and CreationTime ascending (most days subtracted first) give the same order.
			collector.SortCrystalList(CrystalSortType.ImageType, true, false);
			Assert.Equal(new[] { "a.gif", "C.jpg", "b.png" }, Names(collector));
			collector.SortCrystalList(CrystalSortType.LastWriteTime, false, false);
			Assert.Equal(new[] { "a.gif", "C.jpg", "b.png" }, Names(collector));
			collector.SortCrystalList(CrystalSortType.CreationTime, true, false);
			Assert.Equal(new[] { "a.gif", "C.jpg", "b.png" }, Names(collector));

			// Renaming changes the item's names alone
			Assert.True(collector.RenameImage(0, "z.gif", true, IntPtr.Zero));
			Assert.Equal("z", collector.GridModel[0].DisplayName);
			Assert.Equal("z.gif", collector.GridModel[0].ToolTipText);
			// Only indexes 0 to 2 exist, so index 3 fails.
			Assert.False(collector.RenameImage(3, "x.gif", true, IntPtr.Zero));

			// The optimized thumbnail is scaled down to the cell, never up
			CrystalImageItem item = collector.GridModel[0];
			// The 302×150 thumbnail is wider than the cell, so it is scaled down to exactly the
			// cell's width.
			Image large = collector.GetOptimizedThumbnailImage(ref item);
			Assert.True(large.Width <= item.ImageRect.Width && large.Height <= item.ImageRect.Height);
			Assert.Equal(item.ImageRect.Width, large.Width);
			CrystalImageItem small = collector.AddImage(new Bitmap(10, 10), new Bitmap(10, 10), "small.png");
			collector.UpdateGrid();
			// A 10×10 image already fits the cell, so the same thumbnail object comes back
			// unscaled.
			Assert.Same(small.ThumbnailImage, collector.GetOptimizedThumbnailImage(ref small));
			collector.ClearThumbnailImages();
			Assert.Null(small.ThumbnailImage);
			Assert.Null(small.OptThumbnailImage);

			// Removing the selected images
			collector.GridModel[1].Selected = true;
			collector.GridModel[2].Selected = true;
			Assert.True(collector.RemoveSelectedImages(IntPtr.Zero));
			Assert.Equal(new[] { "z.gif", "small.png" }, Names(collector));
			// An empty list removes nothing and returns 0.
			Assert.Equal(0, collector.RemoveImages(new List<CrystalImageItem>()));

			collector.Dispose();
			Assert.Equal(0, collector.GridModel.Count);
		}

		[Fact]
		public void ApplyImageFilterCollectsAgainWithTheViewsFilter()
		{
			string folder = TestSupport.NewFolder();
			TestSupport.MakeImage(folder, "a.jpg", Color.Red);
			TestSupport.MakeImage(folder, "b.png", Color.Red);
			CrystalImageGridView view = new CrystalImageGridView();
			CrystalFileCollector collector = NewFolderCollector(folder, new CountingThumbnailer(), view);
			collector.ImageFilter = "*.png";
			CollectAndWait(collector);
			Assert.Equal(new[] { "b.png" }, Names(collector));
			collector.ApplyImageFilter(CrystalFilterType.AllImages, view);
			Assert.Equal(CrystalFilterType.AllImages, view.ImageItemFilter);
			Assert.Equal(new[] { "a.jpg", "b.png" }, Names(collector));
			// The test does not wait for thumbnailing, so StopCollection ends the thread the
			// collection started.
			collector.StopCollection();
		}

		[Fact]
		public void AddNewModelImageAddsTheFileAndStoresItsThumbnail()
		{
			string folder = TestSupport.NewFolder();
			string path = TestSupport.MakeImage(folder, "new.jpg", Color.Red);
			CountingThumbnailer thumbnailer = new CountingThumbnailer();
			CrystalFileCollector collector = NewFolderCollector(folder, thumbnailer, new CrystalImageGridView());
			// The file is added without keeping its full image, and its thumbnail is stored under
			// the file's last write time.
			Assert.True(collector.AddNewModelImage(path));
			CrystalImageItem item = collector.GridModel[0];
			Assert.Equal("new.jpg", item.ImageName);
			Assert.Null(item.FullImage);
			Assert.True(thumbnailer.Exists(thumbnailer.GetThumbFullPath(item), item.LastWriteTime));
			Assert.False(collector.AddNewModelImage(Path.Combine(folder, "missing.jpg")));
		}

		[Fact]
		public void MemoryAndDesignCollectorsFillTheirGrids()
		{
			CrystalMemoryCollector memory = NewMemoryCollector("one.jpg", "two.jpg");
			Assert.True(memory.CollectImages());
			// Without a thumbnail, one is made from the full image when needed
			Assert.Null(memory.AddImage(null, new Bitmap(5, 5), "nofull.jpg"));
			CrystalImageItem item = memory.AddImage(new Bitmap(300, 150), null, "nothumb.jpg");
			memory.UpdateGrid();
			// The thumbnail, missing until now, is made from the 300×150 image and fitted to the
			// cell.
			Assert.True(memory.LoadThumbnailImage(ref item));
			Assert.True(item.ThumbnailImage.Width <= item.ImageRect.Width);
			// Purged, the view is emptied and stays the collector's
			CrystalImageGridView view = memory.GridView;
			Assert.NotEqual(0, view.AutoScrollMinSize.Height);
			memory.PurgeImages();
			Assert.Equal(0, memory.GridModel.Count);
			// Purging empties the model, resets the view's scroll size and keeps the same view.
			Assert.Equal(0, view.AutoScrollMinSize.Height);
			Assert.Same(view, memory.GridView);

			CrystalDesignCollector design = new CrystalDesignCollector();
			// Without a view the design collector collects nothing; with one it makes 30 items,
			// every other one selected starting with the first.
			Assert.False(design.CollectImages());
			design.SetupView(new CrystalImageGridView { Width = 500 });
			Assert.True(design.CollectImages());
			Assert.Equal(30, design.GridModel.Count);
			Assert.Equal(15, design.GridModel.GetSelectedImageList().Count);
			Assert.True(design.GridModel[0].Selected);
			Assert.NotNull(design.GridModel[29].ThumbnailImage);
			Assert.NotNull(design.GridModel[29].FullImage);
		}

		[Fact]
		public void LabelSizesToItsTextAndHeaderStyleLoadsItsImages()
		{
			CrystalLabel label = new CrystalLabel();
			label.Text = "A longer caption than the default";
			Size measured = TextRenderer.MeasureText(label.Text, label.Font);
			// The label sizes itself to its text, and a larger font makes it taller.
			Assert.Equal(measured, label.Size);
			label.Font = new Font(label.Font.FontFamily, 20f);
			Assert.True(label.Height > measured.Height);

			CrystalHeaderStyle style = new CrystalHeaderStyle();
			Assert.NotNull(style.CollapsedImage);
			Assert.NotNull(style.ExpandedImage);
		}

		[Fact]
		public void ThumbnailerKeepsRatioAndRoundTripsByLastWriteTime()
		{
			CrystalThumbnailer thumbnailer = new CrystalThumbnailer();
			Image thumb = thumbnailer.Generate(new Bitmap(400, 100), new Size(120, 120));
			// 400×100 fitted into 120×120 scales by 120/400 = 0.3, giving 120×30.
			Assert.Equal(new Size(120, 30), thumb.Size);
			// 1×1000 scales by 0.12, which would make it under one pixel wide; the width is kept
			// at 1.
			Assert.Equal(new Size(1, 120), thumbnailer.Generate(new Bitmap(1, 1000), new Size(120, 120)).Size);
			Assert.Null(thumbnailer.Generate(null, new Size(120, 120)));

			string path = Path.Combine(TestSupport.NewFolder(), "thumbs", "a_120x120.png");
			DateTime written = new DateTime(2021, 3, 4, 5, 6, 8);
			thumbnailer.Store(path, thumb, written, ImageFormat.Png);
			// Exists and Load match the stored write time exactly; two seconds off, Exists is
			// false and Load returns null.
			Assert.True(thumbnailer.Exists(path, written));
			Assert.False(thumbnailer.Exists(path, written.AddSeconds(2)));
			Assert.Null(thumbnailer.Load(path, written.AddSeconds(2)));
			Assert.Equal(thumb.Size, thumbnailer.Load(path, written).Size);
			thumbnailer.Remove(path);
			Assert.False(File.Exists(path));
		}

		[Fact]
		public void ToolsFormatSizesPagesAndThumbnailNames()
		{
			Assert.Equal("512 bytes", CrystalTools.FormatFileSizeString(512));
			// 1536 / 1024 = 1.5 gives "1.5 KB".
			Assert.Equal("1.5 KB", CrystalTools.FormatFileSizeString(1536));
			Assert.Equal("2 MB", CrystalTools.FormatFileSizeString(2 * 1024 * 1024));
			// The page index starts at zero, so 2 shows as page 3.
			Assert.Equal("Page 3 of 12", CrystalTools.GetPageString(2, 12));
			Assert.True(CrystalTools.IsFileImage("x/Page.JPEG"));
			Assert.False(CrystalTools.IsFileImage("readme.txt"));
			// The slash becomes an underscore, and the size and format's extension are appended
			// under the given folder.
			Assert.Equal(Path.Combine("t", "dir_a.png_120x120.jpg"), CrystalTools.GetThumbnailName("dir/a.png", "t", new Size(120, 120), ImageFormat.Jpeg));
		}
	}
}
