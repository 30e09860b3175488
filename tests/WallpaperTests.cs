/*
 * Starts the feed server as a python3 process shared by the tests of each class, then tests the
 * program's singleton helpers directly against it: syncing, downloading, upgrade checks, account
 * checks, wallpaper changes and settings kept in the registry. FeedServer points the proxy setting
 * at the server's port, the save folder at a fresh folder and the desktop state at a file in its
 * data folder. It also writes the trial file the server reads. Each WallpaperTests constructor
 * puts the helpers back to a state with nothing synced, a trial started today and an empty save
 * folder, because the singletons outlive every test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;
using WallpaperDownloader;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The feed stand-in (stubs/feedserver) on a free port of 127.0.0.1, with the program's proxy
	/// setting, save folder and desktop stand-in state pointed at this test run
	/// </summary>
	public class FeedServer : IDisposable
	{
		/// <summary>
		/// Passed to the server as --data; it holds the trial file the server reads and the desktop
		/// state file.
		/// </summary>
		public readonly string DataFolder = TestSupport.NewFolder();
		/// <summary>
		/// Ends with the directory separator, so tests join file names to it by plain
		/// concatenation, as in SaveFolder + b.jpg.
		/// </summary>
		public readonly string SaveFolder = TestSupport.NewFolder() + Path.DirectorySeparatorChar;
		public readonly int Port;
		/// <summary>
		/// Every server started here; Dispose kills them all.
		/// </summary>
		private readonly List<Process> _servers = new List<Process>();

		public FeedServer()
		{
			// Desktop changes are kept in the desktop file of DataFolder, which
			// WallpaperCommandsReachTheDesktop reads back.
			Environment.SetEnvironmentVariable("WIN32DESKTOP_STATE", Path.Combine(DataFolder, "desktop"));
			Port = Start("9.0.0.0");
			SettingHelper.get().ProxySetting = SettingHelper.ProxyType.HTTP;
			SettingHelper.get().ProxyAddress = "127.0.0.1:" + Port;
			SettingHelper.get().SaveToFolder = SaveFolder;
			UserProfile.get().Init();
		}

		/// <summary>Starts a feed stand-in that offers the version; returns its port</summary>
		public int Start(string version)
		{
			// Binding to port 0 makes the system pick a free port; the listener is stopped again
			// to leave that port to the server.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The script is found four folders above the test binaries' base directory.
			string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/feedserver/feedserver.py"));
			ProcessStartInfo start = new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --data \"{2}\" --version {3} --page http://www.imagefeed.example/new",
				script, port, DataFolder, version));
			// Shell execution must be off for standard output to be redirected.
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process server = Process.Start(start);
			_servers.Add(server);
			// Blocks until the server writes its first line of output, and only then hands back
			// the port.
			server.StandardOutput.ReadLine();
			return port;
		}

		/// <summary>Makes the trial of this machine's user serial start the given number of days ago</summary>
		public void StartTrialDaysAgo(int days)
		{
			// Spaces in the serial become underscores, so the one space in the line separates the
			// serial from the date; for example, days 30 writes the date 30 days before today as
			// yyyyMMdd.
			string serial = UserProfile.get().getUserSN().Replace(" ", "_");
			File.WriteAllText(Path.Combine(DataFolder, "trial.txt"), serial + " " + DateTime.Today.AddDays(-days).ToString("yyyyMMdd") + "\n");
		}

		public void Dispose()
		{
			foreach (Process server in _servers)
				server.Kill();
		}
	}

	/// <summary>
	/// WallpaperDownloader's helpers against the feed and desktop stand-ins
	/// </summary>
	public class WallpaperTests : IClassFixture<FeedServer>
	{
		private readonly FeedServer _feed;

		public WallpaperTests(FeedServer feed)
		{
			_feed = feed;
			feed.StartTrialDaysAgo(0);
			// The upgrade test points the proxy at another server, so each test points it back at
			// the fixture's server.
			SettingHelper.get().ProxyAddress = "127.0.0.1:" + feed.Port;
			// A sync and a download of all more than 15 seconds ago, and nothing synced yet
			SetField(DownloadHelper.get(), "_lastSyncTime", DateTime.MinValue);
			SetField(DownloadHelper.get(), "_lastDownloadAllTime", DateTime.MinValue);
			((Hashtable)GetField(DownloadHelper.get(), "_tableImages")).Clear();
			((List<string>)GetField(DownloadHelper.get(), "_listImagesToDownload")).Clear();
			// Emptied so that file counts and downloads start from nothing.
			foreach (string file in Directory.GetFiles(feed.SaveFolder))
				File.Delete(file);
		}

		static object GetField(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		static void SetField(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		[Fact]
		public void SyncCountsNewEntriesOverPagesAndStopsWhenTheTrialHasExpired()
		{
			Assert.Equal(ResHelper.NEVER_CHECK(), DownloadHelper.get().getLastSyncTimeString());
			// A sync returns the number of new entries, 12 from the server's data, and blocks
			// another sync straight after.
			Assert.Equal(12, DownloadHelper.get().SyncNow());
			Assert.NotEqual(ResHelper.NEVER_CHECK(), DownloadHelper.get().getLastSyncTimeString());
			Assert.False(DownloadHelper.get().CanSyncNow());

			// Moving the last sync back isolates the trial check: a trial started 30 days ago
			// makes SyncNow return -1, while one started 29 days ago still syncs.
			SetField(DownloadHelper.get(), "_lastSyncTime", DateTime.UtcNow.AddDays(-2));
			_feed.StartTrialDaysAgo(30);
			Assert.Equal(-1, DownloadHelper.get().SyncNow());
			_feed.StartTrialDaysAgo(29);
			SetField(DownloadHelper.get(), "_lastSyncTime", DateTime.UtcNow.AddDays(-2));
			Assert.Equal(12, DownloadHelper.get().SyncNow());
		}

		[Fact]
		public void DownloadsTheSyncedImagesAndKeepsThePendingListInTheRegistry()
		{
			DownloadHelper.get().SyncNow();
			// Save keeps the entries not yet downloaded as a registry string array, each as the
			// URL, the file name and the title separated by commas.
			Assert.True(DownloadHelper.get().Save());
			string[] pending = (string[])SettingHelper.GetAppRegKey().GetValue("PendingDownload");
			Assert.Equal(12, pending.Length);
			Assert.Contains("http://www.imagefeed.example/images/Sample_Wallpaper_03.jpg,Sample_Wallpaper_03.jpg,Sample Wallpaper 03", pending);

			// Reloaded from the registry, the pending images download
			((Hashtable)GetField(DownloadHelper.get(), "_tableImages")).Clear();
			((List<string>)GetField(DownloadHelper.get(), "_listImagesToDownload")).Clear();
			// Init reloads the pending list from the registry into the cleared tables.
			Assert.True(DownloadHelper.get().Init());
			List<string> titles = new List<string>();
			// DownloadImagesNow returns the number downloaded and calls back once per image with
			// whether that image succeeded.
			Assert.Equal(12, DownloadHelper.get().DownloadImagesNow(delegate(ImageObject image, bool ok) { if (ok) titles.Add(image.getTitle()); }));
			Assert.Equal(12, titles.Count);
			// The saved file must match the server's image byte for byte.
			Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/feedserver/images/Sample_Wallpaper_07.jpg")),
				File.ReadAllBytes(_feed.SaveFolder + "Sample_Wallpaper_07.jpg"));
			// Nothing is pending any more, so a second call downloads 0 and the saved list becomes
			// empty.
			Assert.Equal(0, DownloadHelper.get().DownloadImagesNow(delegate { }));
			DownloadHelper.get().Save();
			Assert.Empty((string[])SettingHelper.GetAppRegKey().GetValue("PendingDownload"));
		}

		[Fact]
		public void DownloadAllFollowsThePagesAndIsDeniedAfterTheTrial()
		{
			List<int> counts = new List<int>();
			int downloaded = 0;
			// Right after a sync, as a user may choose it
			DownloadHelper.get().SyncNow();
			// Download-all reports progress 10 then 12 through its first callback and calls the
			// second once per downloaded image.
			Assert.Equal(12, DownloadHelper.get().DownloadAll(counts.Add, delegate { downloaded++; }));
			Assert.Equal(new[] { 10, 12 }, counts);
			Assert.Equal(12, downloaded);
			Assert.Equal(12, Directory.GetFiles(_feed.SaveFolder, "*.jpg").Length);
			// Asked again within 15 seconds, it does nothing
			Assert.Equal(0, DownloadHelper.get().DownloadAll(null, null));

			// With the last download-all two days back, the refusal with -1 comes from the trial
			// started 31 days ago.
			SetField(DownloadHelper.get(), "_lastDownloadAllTime", DateTime.UtcNow.AddDays(-2));
			_feed.StartTrialDaysAgo(31);
			Assert.Equal(-1, DownloadHelper.get().DownloadAll(null, null));
		}

		[Fact]
		public void UpgradeCheckFindsANewerVersionAndNotAnEqualOne()
		{
			// Right after a check, another check may not run yet.
			Assert.True(DownloadHelper.get().CheckForUpgradeNow());
			Assert.True(DownloadHelper.get().ShouldUpgrade());
			Assert.Equal("http://www.imagefeed.example/new", DownloadHelper.get().GetUpgradeURL());
			Assert.False(DownloadHelper.get().CanCheckUpgradeNow());

			// A second server offering the program's own version gives no upgrade, because an
			// equal version is not newer.
			SettingHelper.get().ProxyAddress = "127.0.0.1:" + _feed.Start(Globals.GetVersionString());
			Assert.False(DownloadHelper.get().CheckForUpgradeNow());
			Assert.False(DownloadHelper.get().ShouldUpgrade());
		}

		[Fact]
		public void AccountCheckIsRefusedByTheStandInAndFailsWithoutAServer()
		{
			UserProfile.get().ClearUserRegInfo();
			// The server refuses the account with 0, and no email is stored; with no server on the
			// port, the result is -1.
			Assert.Equal(0, UserProfile.get().ValidateUserProfile("user@mail.example", "secret"));
			Assert.False(UserProfile.get().IsUserAccountValid());
			Assert.Equal(string.Empty, (string)SettingHelper.GetAppRegKey().GetValue("UserEmail"));

			// This port is taken and released at once, so nothing is expected to listen on it.
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			int port = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			SettingHelper.get().ProxyAddress = "127.0.0.1:" + port;
			Assert.Equal(-1, UserProfile.get().ValidateUserProfile("user@mail.example", "secret"));
			Assert.False(UserProfile.get().IsUserAccountValid());
		}

		[Fact]
		public void WallpaperCommandsReachTheDesktop()
		{
			foreach (string name in new[] { "a.jpg", "b.jpg", "c.jpg" })
				TestSupport.MakeImage(_feed.SaveFolder, name, Color.Red);
			WallpaperHelper wallpapers = WallpaperHelper.get();
			wallpapers.setUseSelectionFlag(false);
			// All images in the save folder, shuffle off and the stretched style make next and
			// previous predictable.
			wallpapers.setUseAllFlag(true);
			wallpapers.SetShuffleMode(false);
			wallpapers.setWallpaperBackgroundStyle(DesktopBackgroundStyle.Stretched, false);
			wallpapers.UpdateWallpaperList();
			Assert.Equal(3, wallpapers.getWallpaperList().Count);

			Assert.True(wallpapers.SetWallpaper("b.jpg"));
			Assert.Equal(_feed.SaveFolder + "b.jpg", WindowsAPI.GetDesktopWallpaperPath());
			Assert.Equal(_feed.SaveFolder + "b.jpg", wallpapers.GetCurrentWallpaperFilePath());
			// The expected next image follows b in the list and wraps around: at index 2 of 3, (2
			// + 1) % 3 = 0, the first image.
			string next = wallpapers.getWallpaperList()[(wallpapers.getWallpaperList().IndexOf(_feed.SaveFolder + "b.jpg") + 1) % 3];
			Assert.True(wallpapers.SlideShowNext());
			Assert.Equal(next, WindowsAPI.GetDesktopWallpaperPath());
			Assert.True(wallpapers.SlideShowPrev());
			Assert.Equal(_feed.SaveFolder + "b.jpg", WindowsAPI.GetDesktopWallpaperPath());
			// With shuffle on, the next image is only known not to be b; it must still appear in
			// the desktop state file.
			wallpapers.SetShuffleMode(true);
			Assert.True(wallpapers.SlideShowNext());
			Assert.NotEqual(_feed.SaveFolder + "b.jpg", WindowsAPI.GetDesktopWallpaperPath());
			Assert.Contains(WindowsAPI.GetDesktopWallpaperPath(), File.ReadAllText(Path.Combine(_feed.DataFolder, "desktop")));

			// The colour reaches the desktop in the centered style alone
			Color before = wallpapers.getWallpaperBackgroundColor();
			// XOR with 0x55 changes the red part, so the colour always differs from the current
			// one; in the stretched style it is not taken.
			wallpapers.setWallpaperBackgroundColor(Color.FromArgb(before.R ^ 0x55, 20, 30));
			Assert.Equal(before.ToArgb(), wallpapers.getWallpaperBackgroundColor().ToArgb());
			wallpapers.setWallpaperBackgroundStyle(DesktopBackgroundStyle.Centered, true);
			Assert.Equal("0", SettingHelper.GetAppRegKey("Control Panel\\Desktop").GetValue("TileWallpaper"));
			wallpapers.setWallpaperBackgroundColor(Color.FromArgb(before.R ^ 0x55, 20, 30));
			Assert.Equal(Color.FromArgb(before.R ^ 0x55, 20, 30).ToArgb(), wallpapers.getWallpaperBackgroundColor().ToArgb());
			// The tiled style sets TileWallpaper to 1.
			wallpapers.setWallpaperBackgroundStyle(DesktopBackgroundStyle.Tiled, true);
			Assert.Equal("1", SettingHelper.GetAppRegKey("Control Panel\\Desktop").GetValue("TileWallpaper"));

			// My selection lists its images by their full paths too
			wallpapers.AddWallpaperListToSelection(new[] { "c.jpg", "a.jpg" });
			// Listed as full paths with a before c, although c was added first; deleting both
			// returns 2.
			wallpapers.setUseSelectionFlag(true);
			Assert.Equal(new[] { _feed.SaveFolder + "a.jpg", _feed.SaveFolder + "c.jpg" }, wallpapers.getWallpaperList());
			Assert.Equal(2, wallpapers.DeleteWallpaperListFromSelection(new[] { "a.jpg", "c.jpg" }));
			// Turned off again for later tests that share the singleton.
			wallpapers.setUseSelectionFlag(false);
		}

		[Fact]
		public void SettingsRoundTripThroughTheRegistryAndTheStartupItem()
		{
			SettingHelper settings = SettingHelper.get();
			settings.AutoDownload = true;
			settings.AutoSlideShow = true;
			settings.MainFormWidth = 640;
			settings.MainFormHeight = 480;
			settings.ProxyUsername = "proxyuser";
			settings.ProxyPassword = "proxypass";
			// The startup item: the setter's add needs the program's own entry assembly, so it is added here directly
			Assert.True(WindowsAPI.AddStartupItem("WallpaperDownloader", "wallpaperdownloader -minimized"));
			Assert.Equal("wallpaperdownloader -minimized", SettingHelper.GetAppRegKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("WallpaperDownloader"));
			// The private flag is set so the setter sees a change to false and removes the Run
			// entry.
			SetField(settings, "_autoStartup", true);
			settings.AutoStartup = false;
			Assert.Null(SettingHelper.GetAppRegKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("WallpaperDownloader"));
			// Saved, then each value is changed in memory, so Load must bring back every saved
			// one.
			Assert.True(settings.Save());

			settings.AutoDownload = false;
			settings.AutoSlideShow = false;
			settings.MainFormWidth = 1;
			settings.ProxySetting = SettingHelper.ProxyType.NONE;
			settings.ProxyUsername = null;
			Assert.True(settings.Load());
			Assert.True(settings.AutoDownload);
			Assert.True(settings.AutoSlideShow);
			Assert.Equal(640, settings.MainFormWidth);
			Assert.Equal(480, settings.MainFormHeight);
			Assert.Equal(SettingHelper.ProxyType.HTTP, settings.ProxySetting);
			Assert.Equal("127.0.0.1:" + _feed.Port, settings.ProxyAddress);
			Assert.Equal("proxyuser", settings.ProxyUsername);
			Assert.Equal(_feed.SaveFolder, settings.SaveToFolder);
			Assert.False(settings.AutoStartup);

			// Left with automatic download and slideshow off for the tests that follow.
			settings.AutoDownload = false;
			settings.AutoSlideShow = false;
			settings.Save();
		}
	}
}
