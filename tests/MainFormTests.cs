/*
 * Drives MainForm end to end: each test clicks a menu command by its text, then checks the status
 * strip, the gallery grid, the registry or the singleton helpers the command changed. The
 * constructor resets the shared singletons and the save folder. It then starts a Windows Forms
 * timer before showing the window. Because that timer also ticks inside every modal message loop,
 * AnswerDialogs can record and close message boxes and fill input dialogs while PerformClick is
 * still blocked. Click sets the inputs for the next input dialog, and message boxes get _answer,
 * so both must be set before the click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using WallpaperDownloader;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The main window's commands, run from its menu as a user would, against the stand-ins. The
	/// dialogs they open are answered by a timer: message boxes are recorded and answered, input
	/// dialogs are filled in.
	/// </summary>
	public class MainFormTests : IClassFixture<FeedServer>, IDisposable
	{
		/// <summary>
		/// Shared by every test of the class through IClassFixture; the settings are pointed at its
		/// port and save folder.
		/// </summary>
		private readonly FeedServer _feed;
		private readonly MainForm _form;
		/// <summary>
		/// A Windows Forms timer, so AnswerDialogs runs on the UI thread and keeps ticking every 50
		/// ms while a command's modal dialog runs its own message loop.
		/// </summary>
		private readonly Timer _answerer = new Timer { Interval = 50 };
		/// <summary>
		/// Text of every message box answered since the last AssertMessage, which clears it.
		/// </summary>
		private readonly List<string> _messages = new List<string>();
		/// <summary>
		/// The answer given to message boxes; No keeps the window open when the exit confirmation
		/// appears.
		/// </summary>
		private DialogResult _answer = DialogResult.No;
		/// <summary>
		/// Values for the next input dialog, in the order of its text boxes and combo boxes; null
		/// leaves input dialogs alone.
		/// </summary>
		private string[] _inputs;

		public MainFormTests(FeedServer feed)
		{
			_feed = feed;
			// The trial starts today; tests that need it expired move it back themselves.
			feed.StartTrialDaysAgo(0);
			foreach (string file in Directory.GetFiles(feed.SaveFolder))
				File.Delete(file);
			// These three red images give a gallery of exactly 3 items at start.
			foreach (string name in new[] { "a.jpg", "b.jpg", "c.jpg" })
				TestSupport.MakeImage(feed.SaveFolder, name, Color.Red);
			// The helpers are process-wide singletons that earlier tests may have changed, so
			// every setting the window reads is put back here.
			SettingHelper.get().ProxySetting = SettingHelper.ProxyType.HTTP;
			SettingHelper.get().ProxyAddress = "127.0.0.1:" + feed.Port;
			SettingHelper.get().AutoDownload = false;
			SettingHelper.get().AutoSlideShow = false;
			SettingHelper.get().MainFormWidth = 700;
			WallpaperHelper.get().setUseSelectionFlag(false);
			WallpaperHelper.get().setUseAllFlag(false);
			// Caps the gallery at 10 items, which DownloadsRefreshTheGallery relies on after 12
			// downloads.
			WallpaperHelper.get().setInclusionImageCount(10);
			// Synced two days ago, upgrade checked today: the window starts without checking by itself
			DownloadHelper helper = DownloadHelper.get();
			SetField(helper, "_lastSyncTime", DateTime.UtcNow.AddDays(-2));
			SetField(helper, "_lastDownloadAllTime", DateTime.MinValue);
			SetField(helper, "_firstTimeUser", false);
			SetField(helper, "_lastCheckUpgradeTime", DateTime.UtcNow);
			SetField(helper, "_upgradeVersion", string.Empty);
			((Hashtable)GetField(helper, "_tableImages")).Clear();
			((List<string>)GetField(helper, "_listImagesToDownload")).Clear();

			// Started before the window exists, so any dialog the window opens while it is being
			// shown is answered too.
			_answerer.Tick += delegate { AnswerDialogs(); };
			_answerer.Start();
			_form = new MainForm();
			_form.Show();
		}

		public void Dispose()
		{
			// The timer stops first, so it does not touch the forms of a window that is being
			// disposed.
			_answerer.Stop();
			_form.Dispose();
		}

		static object GetField(object target, string name)
		{
			// The name must be a non-public instance field declared on the target's runtime type;
			// private fields of base types are not found this way.
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		static void SetField(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		private void AnswerDialogs()
		{
			// A copy of OpenForms is walked, because answering a dialog lets it close and the live
			// collection may change during the loop.
			foreach (Form dialog in new ArrayList(Application.OpenForms))
			{
				// A form whose type declares a private instance field msgbox_text is treated as a
				// message box: its text is recorded and it is closed with _answer.
				FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (text != null)
				{
					_messages.Add((string)text.GetValue(dialog));
					dialog.DialogResult = _answer;
				}
				else if (dialog.Modal && _inputs != null)
				{
					// The inputs are the text boxes and combo boxes directly inside the dialog's
					// first control, in that collection's order; _inputs must not outnumber them.
					List<Control> inputs = new List<Control>();
					foreach (Control control in dialog.Controls[0].Controls)
					{
						if (control is TextBox || control is ComboBox)
							inputs.Add(control);
					}
					for (int i = 0; i < _inputs.Length; i++)
						inputs[i].Text = _inputs[i];
					// The values are used once, so a later dialog of the same command is not
					// filled with them again.
					_inputs = null;
					dialog.DialogResult = DialogResult.OK;
				}
			}
		}

		/// <summary>Runs the command of the window's menu that has this text</summary>
		private void Click(string text, params string[] inputs)
		{
			// An empty params array becomes null, which tells AnswerDialogs to fill no input
			// dialog for this command.
			_inputs = inputs.Length > 0 ? inputs : null;
			ToolStripMenuItem item = FindItem(_form.MainMenuStrip.Items, text);
			Assert.NotNull(item);
			// PerformClick runs the handler synchronously; any modal dialog it opens blocks here
			// until the timer answers it.
			item.PerformClick();
		}

		private static ToolStripMenuItem FindItem(ToolStripItemCollection items, string text)
		{
			// Searches depth-first: items that are not menu items, such as separators, are
			// skipped, a direct match wins over a match in its drop-down, and the first match in
			// menu order is returned.
			foreach (ToolStripItem item in items)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				if (menuItem == null)
					continue;
				if (menuItem.Text == text)
					return menuItem;
				ToolStripMenuItem found = FindItem(menuItem.DropDownItems, text);
				if (found != null)
					return found;
			}
			return null;
		}

		private string Status
		{
			get
			{
				// Only the window's top-level controls are searched; the result is the text of the
				// first item of the first StatusStrip, or null when there is none.
				foreach (Control control in _form.Controls)
				{
					if (control is StatusStrip)
						return ((StatusStrip)control).Items[0].Text;
				}
				return null;
			}
		}

		private CrystalCollector Gallery
		{
			get
			{
				foreach (Control control in _form.Controls)
				{
					if (control is CrystalImageGridView)
						return ((CrystalImageGridView)control).GridController;
				}
				return null;
			}
		}

		private void AssertMessage(string expected)
		{
			// On failure this reports every message seen so far; clearing afterwards keeps one
			// command's messages from satisfying a later assertion.
			Assert.True(TestSupport.WaitFor(() => _messages.Contains(expected)), "message: " + expected + "; seen: " + string.Join(" | ", _messages));
			_messages.Clear();
		}

		[Fact]
		public void WindowStartsWithTheGalleryHidesToTheTrayAndAsksBeforeExit()
		{
			Assert.Equal(ResHelper.APP_NAME(), _form.Text);
			// The width comes from MainFormWidth, set to 700 in the constructor.
			Assert.Equal(700, _form.Width);
			Assert.StartsWith(ResHelper.LAST_CHECK_PREFIX(), Status);
			Assert.Equal(3, Gallery.GridModel.Count);
			Assert.True(TestSupport.WaitFor(() => new List<CrystalImageItem>(Gallery.GridModel).TrueForAll(i => i.ThumbnailImage != null)));

			// Closing only hides the window: it stays undisposed, and its menu commands still run.
			_form.Close();
			Assert.False(_form.Visible);
			Assert.False(_form.IsDisposed);

			Click(ResHelper.ABOUT());
			AssertMessage(ResHelper.APP_NAME() + " " + Globals.GetVersionString());
			// Answering No to the exit confirmation must leave the window alive.
			_answer = DialogResult.No;
			Click(ResHelper.MENU_EXIT());
			AssertMessage(ResHelper.EXIT_CONFIRM());
			Assert.False(_form.IsDisposed);
		}

		[Fact]
		public void CheckForNewWallpapersReportsItsResult()
		{
			// With the last sync two days back, the first check runs; a second check straight
			// after is refused by the sync frequency limit.
			Click(ResHelper.MENU_CHECK_NEW());
			Assert.True(TestSupport.WaitFor(() => Status == ResHelper.SYNC_RET_YES()));
			Click(ResHelper.MENU_CHECK_NEW());
			AssertMessage(ResHelper.RESTRICT_SYNC_FREQUENCY());

			// Moving the last sync back lifts that limit, so the next refusal comes from the trial
			// started 30 days ago, with zero days left.
			SetField(DownloadHelper.get(), "_lastSyncTime", DateTime.UtcNow.AddDays(-2));
			_feed.StartTrialDaysAgo(30);
			Click(ResHelper.MENU_CHECK_NEW());
			AssertMessage(ResHelper.TRIAL_DAYS_LEFT(0) + "\n" + ResHelper.ASK_FOR_PURCHASE());

			SetField(DownloadHelper.get(), "_lastSyncTime", DateTime.UtcNow.AddDays(-2));
			// With the proxy on port 1 instead of the feed's port, the check ends with a network
			// error in the status strip.
			SettingHelper.get().ProxyAddress = "127.0.0.1:1";
			Click(ResHelper.MENU_CHECK_NEW());
			Assert.True(TestSupport.WaitFor(() => Status == ResHelper.NETWORK_ERROR()));
		}

		[Fact]
		public void DownloadsRefreshTheGallery()
		{
			// With AutoDownload on, the check downloads the 12 synced images at once; the gallery
			// still shows 10, the inclusion count set in the constructor.
			SettingHelper.get().AutoDownload = true;
			Click(ResHelper.MENU_CHECK_NEW());
			Assert.True(TestSupport.WaitFor(() => Status == ResHelper.DOWNLOADED_IMAGE_COUNT(12)));
			Assert.Equal(10, Gallery.GridModel.Count);
			// Everything is already downloaded, so downloading new images finds nothing.
			Click(ResHelper.MENU_DOWNLOAD_NEW());
			Assert.True(TestSupport.WaitFor(() => Status == ResHelper.DOWNLOADED_EMPTY()));

			// The downloaded images start with Sample; removing them makes download-all fetch all
			// 12 again, beside the constructor's three images: 12 + 3 = 15 files.
			foreach (string file in Directory.GetFiles(_feed.SaveFolder, "Sample*"))
				File.Delete(file);
			Click(ResHelper.MENU_DOWNLOAD_ALL());
			Assert.True(TestSupport.WaitFor(() => Status == ResHelper.DOWNLOADED_IMAGE_COUNT(12)));
			Assert.Equal(15, Directory.GetFiles(_feed.SaveFolder).Length);

			// Moving the last download-all back lifts its frequency limit, so the refusal comes
			// from the trial, started 40 days ago.
			SetField(DownloadHelper.get(), "_lastDownloadAllTime", DateTime.UtcNow.AddDays(-2));
			_feed.StartTrialDaysAgo(40);
			Click(ResHelper.MENU_DOWNLOAD_ALL());
			AssertMessage(ResHelper.USER_ACCOUNT_REQUIRED());
		}

		[Fact]
		public void UpgradeCheckAsksToOpenTheNewVersion()
		{
			Click(ResHelper.MENU_CHECK_UPGRADE());
			AssertMessage(ResHelper.ASK_FOR_UPGRADE());
			Assert.Equal("http://www.imagefeed.example/new", DownloadHelper.get().GetUpgradeURL());
		}

		[Fact]
		public void WallpaperCommandsChangeTheDesktop()
		{
			Assert.True(Gallery.SelectImage("b.jpg"));
			Click(ResHelper.MENU_SET_WALLPAPER());
			Assert.Equal(_feed.SaveFolder + "b.jpg", WindowsAPI.GetDesktopWallpaperPath());
			// Shuffle off makes next and previous step through the list in order, so previous
			// returns to b.jpg.
			WallpaperHelper.get().SetShuffleMode(false);
			Click(ResHelper.MENU_NEXT());
			Assert.NotEqual(_feed.SaveFolder + "b.jpg", WindowsAPI.GetDesktopWallpaperPath());
			Click(ResHelper.MENU_PREVIOUS());
			Assert.Equal(_feed.SaveFolder + "b.jpg", WindowsAPI.GetDesktopWallpaperPath());
			Click(ResHelper.MENU_SHUFFLE());
			Assert.True(WallpaperHelper.get().IsShuffleOn());

			// Style commands are found by the style's display name; the centered style sets
			// TileWallpaper to 0 in the desktop registry key.
			Click(ResHelper.STYLE_NAME(DesktopBackgroundStyle.Centered));
			Assert.Equal(DesktopBackgroundStyle.Centered, WallpaperHelper.get().getWallpaperBackgroundStyle());
			Assert.Equal("0", SettingHelper.GetAppRegKey("Control Panel\\Desktop").GetValue("TileWallpaper"));

			// The interval dialog is filled with 5 and the minute unit: 5 × 60 × 1000 = 300000 ms.
			Click(ResHelper.MENU_SLIDESHOW_INTERVAL(), "5", ResHelper.MINUTE());
			Assert.Equal(300000, WallpaperHelper.get().getSlideShowInterval());
			// The slideshow command turns AutoSlideShow on, and the auto-slideshow command toggles
			// it back off.
			Click(ResHelper.MENU_SLIDESHOW());
			Assert.True(SettingHelper.get().AutoSlideShow);
			Click(ResHelper.MENU_AUTO_SLIDESHOW());
			Assert.False(SettingHelper.get().AutoSlideShow);
		}

		[Fact]
		public void ImageSetCommandsRefillTheGallery()
		{
			// Given 2, the latest-images dialog fills the gallery with 2 of the 3 images; all
			// images brings back all 3.
			Click(ResHelper.MENU_LATEST_IMAGES(), "2");
			Assert.Equal(2, Gallery.GridModel.Count);
			Click(ResHelper.MENU_ALL_IMAGES());
			Assert.Equal(3, Gallery.GridModel.Count);

			Gallery.SelectImage("c.jpg");
			// c.jpg goes into the user's selection; viewing the selection shows it alone, by its
			// full path, with its thumbnail filled in later.
			Click(ResHelper.MENU_ADD_SELECTION());
			Click(ResHelper.MENU_MY_SELECTION());
			Assert.True(WallpaperHelper.get().UseUserSelectedImages());
			CrystalImageItem selected = Gallery.GridModel[0];
			Assert.Equal(1, Gallery.GridModel.Count);
			Assert.Equal(_feed.SaveFolder + "c.jpg", selected.ImageFullPath);
			Assert.True(TestSupport.WaitFor(() => selected.ThumbnailImage != null));

			Gallery.SelectImage("c.jpg");
			Click(ResHelper.MENU_REMOVE_SELECTION());
			Assert.Equal(0, Gallery.GridModel.Count);
			// WallpaperHelper is shared with later tests, so the selection flag is turned off
			// again.
			WallpaperHelper.get().setUseSelectionFlag(false);
		}

		[Fact]
		public void OptionsCheckTheProxyAndKeepTheSettings()
		{
			// The proxy dialog takes an address, a user name and a password; an empty address is
			// refused.
			Click(ResHelper.PROXY_NAME(SettingHelper.ProxyType.HTTP), "", "", "");
			AssertMessage(ResHelper.INVALID_PROXY_HOST());
			// A user name without a password is refused too, and the stored address stays the
			// feed's.
			Click(ResHelper.PROXY_NAME(SettingHelper.ProxyType.HTTP), "proxy.example:8080", "user", "");
			AssertMessage(ResHelper.INVALID_PROXY_CREDENTIAL());
			Assert.Equal("127.0.0.1:" + _feed.Port, SettingHelper.get().ProxyAddress);
			Click(ResHelper.PROXY_NAME(SettingHelper.ProxyType.HTTP), "127.0.0.1:" + _feed.Port, "user", "pass");
			Assert.Equal("pass", SettingHelper.get().ProxyPassword);
			// Choosing no proxy is written to the registry as the enum's integer value.
			Click(ResHelper.PROXY_NAME(SettingHelper.ProxyType.NONE));
			Assert.Equal(SettingHelper.ProxyType.NONE, SettingHelper.get().ProxySetting);
			Assert.Equal((int)SettingHelper.ProxyType.NONE, SettingHelper.GetAppRegKey().GetValue("ProxySetting"));

			Click(ResHelper.MENU_AUTO_DOWNLOAD());
			Assert.True(SettingHelper.get().AutoDownload);
			Assert.Equal(1, SettingHelper.GetAppRegKey().GetValue("AutoDownload"));
			// A second click toggles automatic download back off.
			Click(ResHelper.MENU_AUTO_DOWNLOAD());
		}

		[Fact]
		public void SignInChecksItsInputAndTheAccount()
		{
			// Cleared first, so no account is signed in and the command asks for one.
			UserProfile.get().ClearUserRegInfo();
			// Each rejected input is reported in a message box: an empty email, then a
			// three-letter password, then an account the server refuses.
			Click(ResHelper.SIGN_IN(), "", "secret");
			AssertMessage(ResHelper.INVALID_EMAIL());
			Click(ResHelper.SIGN_IN(), "user@mail.example", "abc");
			AssertMessage(ResHelper.PASSWORD_REQUIREMENT());
			Click(ResHelper.SIGN_IN(), "user@mail.example", "secret");
			AssertMessage(ResHelper.INVALID_USER_PROFILE());
			Assert.False(UserProfile.get().IsUserAccountValid());

			// Signed in, the same command signs out
			SetField(UserProfile.get(), "_userEmail", "user@mail.example");
			// Given no inputs, so AnswerDialogs fills no input dialog for this click.
			Click(ResHelper.SIGN_IN());
			Assert.False(UserProfile.get().IsUserAccountValid());
		}
	}
}
