/*
 * Adds comic-book handling on top of the picture show controller. When the default factory returns
 * a compressed collector, this controller resets an unpack counter, listens to the collector's
 * ImageUpdated events and turns comic-book mode on. Once the fourth image is unpacked, it shows
 * the first image and raises CDisplayModeReady. While unpacking, an optional wait form is shown
 * beside the image form. That form is hidden when thumbnailing completes, or when the form reports
 * that unpacking was terminated, which also stops the thumbnailer. Full screen uses the CDisplay
 * size mode in comic-book mode and the fit mode otherwise.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Alletor.Tools;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
	public class CrystalComicShowController : CrystalPictureShowController
	{
		/// <summary>
		/// Used to run HideUnpackForm again on the wait form's own thread.
		/// </summary>
		private delegate void HideUnpackFormDelegate();
		/// <summary>
		/// True only while the current collector is compressed, and FullScreenMode uses it to
		/// choose the size mode.
		/// </summary>
		bool _comicBookMode;
		/// <summary>
		/// Counts ImageUpdated events since the last compressed collector was created; only the
		/// value 4 triggers anything.
		/// </summary>
		int _unpackTotal;
		Form _waitUnpackForm;

		public event EventHandler CDisplayModeReady;

		public Form WaitUnpackForm
		{
			get { return _waitUnpackForm; }
			set { _waitUnpackForm = value; }
		}

		public CrystalComicShow ComicShow
		{
			get { return (CrystalComicShow)PictureShow; }
		}

		public override CrystalCollector CreateCollector(string sourcePath)
		{
			// Detaches from the previous collector so its late unpack events no longer drive this
			// controller's counter.
			if (Collector != null)
			{
				Collector.ImageUpdated -= new System.EventHandler(ImageUnpacked);
			}
			CrystalCollector sourceCollector = CrystalCollectorFactory.DefaultFactory.CreateCollector(sourcePath);
			if (sourceCollector is ICrystalCompressedCollector)
			{
				_unpackTotal = 0;
				// The counter is reset before subscribing, so the count starts fresh for each
				// archive.
				sourceCollector.ImageUpdated += new System.EventHandler(ImageUnpacked);
				_comicBookMode = true;
			}
			else
			{
				_comicBookMode = false;
			}
			return sourceCollector;
		}

		private void ImageUnpacked(object sender, System.EventArgs e)
		{
			if (CDisplayModeReady != null)
			{
				// With no CDisplayModeReady subscribers the count stays unchanged; with
				// subscribers it passes 4 exactly once per collector, so the ready event fires
				// once and later images only keep counting.
				_unpackTotal++;
				//Based on testing, let's wait until the 4th image has been unpacked, so that spacing grid sizes are pretty much final:
				if (_unpackTotal == 4)
				{
					//load the initial image:
					InitInitialImage(0, true);
					EventNotifier.UpdateSubscribers(CDisplayModeReady, e, sender);
				}
			}
		}

		public override bool InitCollector(string sourcePath)
		{
			// If the base initialisation fails, no wait form is shown and false is returned.
			if (base.InitCollector(sourcePath))
			{
				if (Collector is ICrystalCompressedCollector)
				{
					ShowUnpackForm(sourcePath);
				}
				return true;
			}
			return false;
		}

		private void SetCDisplayImage()
		{
			PictureShow.ImageSizeMode = SizeMode.CDisplay;
		}

		public override void FullScreenMode()
		{
			CurrentViewMode = CrystalViewMode.FullScreenView;
			if (_comicBookMode)
			{
				SetCDisplayImage();
			}
			else
			{
				SetFitImage();
			}
			// Entering full screen always scrolls back to the top-left corner.
			ComicShow.SetScrollPos(new Point(0, 0));
		}

		public override bool DisplayImage(CrystalImageItem imageItem)
		{
			// An unselected item is treated like no item: the display is cleared and subscribers
			// are told.
			if (imageItem == null || !imageItem.Selected)
			{
				SetNullImage();
				UpdateDisplaySubscribers();
				return false;
			}
			else if (imageItem != CurrentImage)
			{
				// The page caption is set before the base class displays the image, and only in
				// CDisplay full screen.
				if (ComicShow.IsCDisplay() && CurrentViewMode == CrystalViewMode.FullScreenView)
					ComicShow.PageNumberCaption = CrystalTools.GetPageString(GetSelectedItemIndex(), Collector.GridModel.Count);
				return base.DisplayImage(imageItem);
			}
			// Asking for the image already shown changes nothing and returns false.
			return false;
		}

		private Form GetUnpackForm(string fileName)
		{
			if (_waitUnpackForm != null)
			{
				if (_waitUnpackForm is ICrystalWaitUnpack)
				{
					ICrystalWaitUnpack unpackForm = (ICrystalWaitUnpack)_waitUnpackForm;
					// Removing the handler before adding it keeps it registered once however often
					// a form is requested.
					unpackForm.UnpackTerminated -= new System.EventHandler(_waitUnpackForm_UnpackTerminated);
					unpackForm.UnpackTerminated += new System.EventHandler(_waitUnpackForm_UnpackTerminated);
					unpackForm.ImageName = Path.GetFileName(fileName);
					unpackForm.StartShow();
				}
			}
			// A form that is not an ICrystalWaitUnpack is returned as it is, without a name or
			// StartShow; a null form makes ShowUnpackForm do nothing.
			return _waitUnpackForm;
		}

		void _waitUnpackForm_UnpackTerminated(object sender, EventArgs e)
		{
			HideUnpackForm();
			StopThumbnailer();
		}

		private void ShowUnpackForm(string fileName)
		{
			Form unpackWaitForm = GetUnpackForm(fileName);

			if (unpackWaitForm != null)
			{
				unpackWaitForm.StartPosition = FormStartPosition.Manual;
				Point offsetLocation = ImageForm.Location;
				// The form is placed 30 pixels right and down from the image form, for example
				// (100, 50) becomes (130, 80).
				offsetLocation.X += 30;
				offsetLocation.Y += 30;
				unpackWaitForm.Location = offsetLocation;
				unpackWaitForm.Show(ImageForm);
			}
		}

		private void HideUnpackForm()
		{
			if (_waitUnpackForm != null)
			{
				// Called from a thread other than the form's, Invoke runs this same method on the
				// form's thread, where this branch is then taken.
				if (!_waitUnpackForm.InvokeRequired)
				{
					if (_waitUnpackForm is ICrystalWaitUnpack)
					{
						ICrystalWaitUnpack unpackForm = (ICrystalWaitUnpack)_waitUnpackForm;
						unpackForm.EndShow();
					}
					_waitUnpackForm.Hide();
				}
				else
				{
					_waitUnpackForm.Invoke(new HideUnpackFormDelegate(HideUnpackForm));
				}
			}
		}

		protected override void ThumbnailingComplete()
		{
			// The base handling runs first, and the wait form is hidden afterwards.
			base.ThumbnailingComplete ();
			HideUnpackForm();
		}
	}
}
