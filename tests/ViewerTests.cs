/*
 * Exercises CrystalComicShowController as a viewer made of a grid view docked on the left, a comic
 * show filling the rest and a wait form, and checks what it shows. Viewer wires these parts to the
 * controller and counts its CDisplayModeReady events. WaitForm records StartShow and EndShow apart
 * from its visibility, and it can raise UnpackTerminated as a user's cancel. Each test opens an
 * archive or a folder with InitCollector, then waits through TestSupport.WaitFor for the work the
 * controller finishes later.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The picture and comic viewer: CrystalComicShowController on its base, with a grid view, a
	/// comic show and a wait form, as the example joins them
	/// </summary>
	public class ViewerTests
	{
		/// <summary>The caller's wait form</summary>
		class WaitForm : Form, ICrystalWaitUnpack
		{
			/// <summary>
			/// Raised by Cancel to report that the user cancelled the unpacking.
			/// </summary>
			public event EventHandler UnpackTerminated;
			public CrystalCollector ImageCollector { get; set; }
			public string ImageName { get; set; }
			/// <summary>
			/// True between StartShow and EndShow, so a test can tell the controller's calls apart
			/// from whether the form is visible.
			/// </summary>
			public bool Showing;

			public void StartShow()
			{
				Showing = true;
			}

			public void EndShow()
			{
				Showing = false;
			}

			public void Cancel()
			{
				UnpackTerminated(this, EventArgs.Empty);
			}
		}

		class Viewer : IDisposable
		{
			public readonly Form Form = new Form { ClientSize = new Size(800, 600) };
			public readonly CrystalImageGridView Grid = new CrystalImageGridView { Dock = DockStyle.Left, Width = 300 };
			public readonly CrystalComicShow Comic = new CrystalComicShow { Dock = DockStyle.Fill };
			public readonly WaitForm Wait = new WaitForm();
			public readonly CrystalComicShowController Controller = new CrystalComicShowController();
			/// <summary>
			/// Counts CDisplayModeReady events, so a test can check that the event fired exactly
			/// once.
			/// </summary>
			public int ReadyCount;
			public bool Ready { get { return ReadyCount > 0; } }

			public Viewer()
			{
				// The fill control is added before the docked grid: WinForms docks the control
				// added last first, so the grid takes its 300 pixels on the left and the comic
				// fills what remains.
				Form.Controls.Add(Comic);
				Form.Controls.Add(Grid);
				Form.Show();
				Controller.GridView = Grid;
				Controller.PictureShow = Comic;
				Controller.ImageForm = Form;
				Controller.WaitUnpackForm = Wait;
				Controller.CDisplayModeReady += delegate { ReadyCount++; };
			}

			public void Dispose()
			{
				// A collector exists only after InitCollector, so it is disposed only when one was
				// created.
				if (Controller.Collector != null)
					Controller.Collector.Dispose();
				Wait.Dispose();
				Form.Dispose();
			}
		}

		[Fact]
		public void OpeningAComicShowsTheWaitFormThenTheFirstPage()
		{
			using (Viewer viewer = new Viewer())
			{
				// For a comic archive the wait form is shown at once and named after the file,
				// before the pages are ready.
				Assert.True(viewer.Controller.InitCollector(TestSupport.DataFile("comic.rar")));
				Assert.Equal("comic.rar", viewer.Wait.ImageName);
				Assert.True(viewer.Wait.Showing);
				Assert.True(viewer.Wait.Visible);

				// Unpacking goes on in the background; once the wait form is gone, the first page,
				// named cover, is current at index 0.
				Assert.True(TestSupport.WaitFor(() => viewer.Ready && !viewer.Wait.Visible && viewer.Controller.CurrentImage != null));
				Assert.False(viewer.Wait.Showing);
				Assert.Same(viewer.Controller.Collector.GridModel[0], viewer.Controller.CurrentImage);
				Assert.Equal("cover", viewer.Controller.CurrentImage.DisplayName);
				Assert.NotNull(viewer.Comic.Image);
				Assert.Equal(0, viewer.Controller.GetSelectedItemIndex());
			}
		}

		[Fact]
		public void AComicOfMoreThanFourPagesIsReadyOnce()
		{
			string folder = TestSupport.NewFolder();
			string zip = Path.Combine(folder, "six.cbz");
			// Six small pages are built into a .cbz zip, more than four, the case in which the
			// ready event must not repeat.
			using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
			{
				for (int i = 1; i <= 6; i++)
					System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, TestSupport.MakeImage(folder, "page" + i + ".png", Color.Red), "page" + i + ".png");
			}
			using (Viewer viewer = new Viewer())
			{
				Assert.True(viewer.Controller.InitCollector(zip));
				Assert.True(TestSupport.WaitFor(() => viewer.Ready && !viewer.Wait.Visible));
				Assert.Equal(1, viewer.ReadyCount);
			}
		}

		[Fact]
		public void CancellingTheWaitFormStopsTheThumbnailer()
		{
			string folder = TestSupport.NewFolder();
			string zip = Path.Combine(folder, "big.cbz");
			using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
			{
				for (int i = 0; i < 30; i++)
					System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, TestSupport.MakeImage(folder, "page" + i.ToString("00") + ".png", Color.Red, 1500, 2000), "page" + i.ToString("00") + ".png");
			}
			using (Viewer viewer = new Viewer())
			{
				Assert.True(viewer.Controller.InitCollector(zip));
				// Cancelling hides the wait form, ends its show and stops the thumbnail thread,
				// which leaves some pages without a thumbnail.
				viewer.Wait.Cancel();
				Assert.False(viewer.Wait.Visible);
				Assert.False(viewer.Wait.Showing);
				Assert.False(viewer.Controller.Collector.ThumbnailThreadRunning);
				Assert.Contains(viewer.Controller.Collector.GridModel, item => item.ThumbnailImage == null);
			}
		}

		[Fact]
		public void ChoosingAPageShowsItWithItsCaptionInFullScreen()
		{
			using (Viewer viewer = new Viewer())
			{
				viewer.Controller.InitCollector(ArchiveTests.MakeZip("comic.zip"));
				Assert.True(TestSupport.WaitFor(() => viewer.Ready && !viewer.Wait.Visible));

				// Full screen with a comic switches the show to the CDisplay size mode.
				viewer.Controller.FullScreenMode();
				Assert.Equal(CrystalViewMode.FullScreenView, viewer.Controller.CurrentViewMode);
				Assert.True(viewer.Comic.IsCDisplay());
				Assert.Equal(SizeMode.CDisplay, viewer.Comic.ImageSizeMode);

				// Selecting index 2 in the collector makes the third of the zip's four pages
				// current and sets its caption.
				viewer.Controller.Collector.SelectImage(2);
				CrystalImageItem page3 = viewer.Controller.Collector.GridModel[2];
				Assert.Same(page3, viewer.Controller.CurrentImage);
				Assert.Equal("Page 3 of 4", viewer.Comic.PageNumberCaption);
				Assert.Equal(200, viewer.Comic.Image.Width);
				// Fitted to the width, the page scrolls down
				Assert.Equal(viewer.Comic.ClientSize.Width / 2, viewer.Comic.AutoScrollMinSize.Height);

				// A deselected page is not displayed: DisplayImage returns false and clears both
				// the image and the current image; a null item returns false as well.
				page3.Selected = false;
				Assert.False(viewer.Controller.DisplayImage(page3));
				Assert.Null(viewer.Comic.Image);
				Assert.Null(viewer.Controller.CurrentImage);
				Assert.False(viewer.Controller.DisplayImage(null));
			}
		}

		[Fact]
		public void FullScreenFitsAFolderAndViewsItsPagesWithoutCaption()
		{
			string folder = TestSupport.NewFolder();
			TestSupport.MakeImage(folder, "a.jpg", Color.Red, 400, 300);
			TestSupport.MakeImage(folder, "b.jpg", Color.Green, 400, 300);
			using (Viewer viewer = new Viewer())
			{
				bool complete = false;
				Assert.True(viewer.Controller.InitCollector(folder));
				// ThumbnailComplete signals that every thumbnail of the folder is made; a plain
				// folder shows no wait form and never raises CDisplayModeReady.
				viewer.Controller.Collector.ThumbnailComplete += delegate { complete = true; };
				Assert.False(viewer.Wait.Showing);
				Assert.True(TestSupport.WaitFor(() => complete));
				Assert.False(viewer.Ready);

				// For plain images, full screen replaces the scrollable mode with ratio stretching
				// rather than CDisplay.
				viewer.Comic.ImageSizeMode = SizeMode.Scrollable;
				viewer.Controller.FullScreenMode();
				Assert.Equal(SizeMode.RatioStretch, viewer.Comic.ImageSizeMode);
				Assert.False(viewer.Comic.IsCDisplay());
				// InitInitialImage(1, true) shows the second image, b, with no page caption and no
				// scroll area.
				viewer.Controller.InitInitialImage(1, true);
				Assert.Equal("b", viewer.Controller.CurrentImage.DisplayName);
				Assert.Equal(string.Empty, viewer.Comic.PageNumberCaption);
				Assert.Equal(Size.Empty, viewer.Comic.AutoScrollMinSize);
			}
		}
	}
}
