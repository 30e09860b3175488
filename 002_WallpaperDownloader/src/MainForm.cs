using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Alletor.Crystal.Controls;
using WallpaperDownloader.Properties;

namespace WallpaperDownloader
{
    /// <summary>
    /// The main window: the gallery of downloaded wallpapers, the menu and the tray icon with the
    /// program's commands, and the timers of the automatic checks and the slideshow.
    /// </summary>
    class MainForm : Form
    {
        private MenuStrip _menu;
        private ContextMenuStrip _trayMenu;
        private NotifyIcon _trayIcon;
        private ToolStripStatusLabel _statusLabel;
        private CrystalImageGridView _gridView;
        private ImageCollector _collector;
        private System.Windows.Forms.Timer _syncTimer;
        private System.Windows.Forms.Timer _slideShowTimer;
        private bool _startMinimized;
        private bool _checksStarted;
        private bool _exiting;
        private bool _downloading;

        public MainForm()
        {
            Text = ResHelper.APP_NAME();
            Icon = Resources.AppIcon;
            Size = new Size(SettingHelper.get().MainFormWidth > 0 ? SettingHelper.get().MainFormWidth : 800,
                SettingHelper.get().MainFormHeight > 0 ? SettingHelper.get().MainFormHeight : 600);
            _startMinimized = Array.IndexOf(Environment.GetCommandLineArgs(), "-minimized") > 0;

            _gridView = new CrystalImageGridView();
            _gridView.Dock = DockStyle.Fill;
            _gridView.DoubleClick += delegate { SetSelectedAsWallpaper(); };
            new ToolTip().SetToolTip(_gridView, ResHelper.TOOLTIP_SHOW_100_IMAGES());
            _collector = new ImageCollector();
            _collector.SetupView(_gridView);

            StatusStrip status = new StatusStrip();
            _statusLabel = new ToolStripStatusLabel(ResHelper.LAST_CHECK_PREFIX() + DownloadHelper.get().getLastSyncTimeString());
            status.Items.Add(_statusLabel);

            _menu = new MenuStrip();
            AddCommands(_menu.Items);
            _trayMenu = new ContextMenuStrip();
            _trayMenu.Items.Add(ResHelper.MENU_OPEN(), null, delegate { ShowWindow(); });
            AddCommands(_trayMenu.Items);
            _trayMenu.Opening += delegate { UpdateMenuItems(_trayMenu.Items); };
            _trayIcon = new NotifyIcon();
            _trayIcon.Icon = Icon;
            _trayIcon.Text = ResHelper.APP_NAME();
            _trayIcon.ContextMenuStrip = _trayMenu;
            _trayIcon.DoubleClick += delegate { ShowWindow(); };
            _trayIcon.Visible = true;

            Controls.Add(_gridView);
            Controls.Add(status);
            Controls.Add(_menu);
            MainMenuStrip = _menu;

            _syncTimer = new System.Windows.Forms.Timer();
            _syncTimer.Interval = DownloadHelper.get().GetDownloadInterval();
            _syncTimer.Tick += delegate { CheckAutomatically(); };
            _syncTimer.Start();
            _slideShowTimer = new System.Windows.Forms.Timer();
            _slideShowTimer.Interval = WallpaperHelper.get().getSlideShowInterval();
            _slideShowTimer.Tick += delegate { WallpaperHelper.get().SlideShowNext(); };
            _slideShowTimer.Enabled = SettingHelper.get().AutoSlideShow;

            RefreshGallery();
        }

        #region Window

        protected override void SetVisibleCore(bool value)
        {
            // Started with -minimized (the run-at-startup command), the window stays in the tray.
            if (_startMinimized && !IsHandleCreated)
            {
                CreateHandle();
                value = false;
            }
            base.SetVisibleCore(value);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            StartChecks();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_startMinimized)
                BeginInvoke(new MethodInvoker(StartChecks));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_exiting && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                _trayIcon.ShowBalloonTip(3000, ResHelper.APP_NAME(), ResHelper.TOOLTIP_SHOW_MIMINIZED_INFO(), ToolTipIcon.Info);
                return;
            }
            base.OnFormClosing(e);
        }

        private void ShowWindow()
        {
            _startMinimized = false;
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        private void ExitProgram()
        {
            if (_downloading)
            {
                if (MessageBox.Show(this, ResHelper.DOWNLOADING_IN_PROGRESS(), ResHelper.APP_NAME(), MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                DownloadHelper.get().StopDownload();
            }
            if (MessageBox.Show(this, ResHelper.EXIT_CONFIRM(), ResHelper.APP_NAME(), MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            _exiting = true;
            _collector.StopCollection();
            SettingHelper.get().MainFormWidth = Width;
            SettingHelper.get().MainFormHeight = Height;
            SettingHelper.get().Save();
            Program.ReleaseMutexes();
            _trayIcon.Visible = false;
            Application.Exit();
        }

        private void ShowAbout()
        {
            MessageBox.Show(this, ResHelper.APP_NAME() + " " + Globals.GetVersionString(), ResHelper.ABOUT());
        }

        #endregion

        #region Menu

        /// <summary>
        /// Adds every command to a menu; the window's menu and the tray's get the same
        /// </summary>
        private void AddCommands(ToolStripItemCollection items)
        {
            ToolStripMenuItem feed = AddMenu(items, ResHelper.MENU_FEED());
            AddItem(feed, ResHelper.MENU_CHECK_NEW(), delegate { CheckNewWallpapers(true); });
            AddItem(feed, ResHelper.MENU_DOWNLOAD_NEW(), delegate { DownloadNewWallpapers(); });
            AddItem(feed, ResHelper.MENU_DOWNLOAD_ALL(), delegate { DownloadAllWallpapers(); });
            AddItem(feed, ResHelper.MENU_CHECK_UPGRADE(), delegate { CheckUpgrade(true); });
            feed.DropDownItems.Add(new ToolStripSeparator());
            AddItem(feed, ResHelper.ABOUT(), delegate { ShowAbout(); });
            AddItem(feed, ResHelper.MENU_EXIT(), delegate { ExitProgram(); });

            WallpaperHelper wallpapers = WallpaperHelper.get();
            ToolStripMenuItem wallpaper = AddMenu(items, ResHelper.WALLPAPER());
            AddItem(wallpaper, ResHelper.MENU_NEXT(), delegate { wallpapers.SlideShowNext(); });
            AddItem(wallpaper, ResHelper.MENU_PREVIOUS(), delegate { wallpapers.SlideShowPrev(); });
            AddItem(wallpaper, ResHelper.MENU_SET_WALLPAPER(), delegate { SetSelectedAsWallpaper(); });
            AddItem(wallpaper, ResHelper.MENU_WALLPAPER_PAGE(), delegate { wallpapers.ShowCurrentWallpaperPage(); });
            AddCheck(wallpaper, ResHelper.MENU_SHUFFLE(), wallpapers.IsShuffleOn, delegate { wallpapers.SetShuffleMode(!wallpapers.IsShuffleOn()); });
            AddCheck(wallpaper, ResHelper.MENU_SLIDESHOW(), delegate { return SettingHelper.get().AutoSlideShow; }, delegate { ToggleSlideShow(); });
            AddItem(wallpaper, ResHelper.MENU_SLIDESHOW_INTERVAL(), delegate { ChooseSlideShowInterval(); });
            ToolStripMenuItem style = AddMenu(wallpaper.DropDownItems, ResHelper.MENU_STYLE());
            foreach (DesktopBackgroundStyle value in Enum.GetValues(typeof(DesktopBackgroundStyle)))
            {
                DesktopBackgroundStyle each = value;
                AddCheck(style, ResHelper.STYLE_NAME(each), delegate { return wallpapers.getWallpaperBackgroundStyle() == each; },
                    delegate { wallpapers.setWallpaperBackgroundStyle(each, true); });
            }
            AddItem(wallpaper, ResHelper.MENU_BACKGROUND_COLOR(), delegate { ChooseBackgroundColor(); });

            ToolStripMenuItem imageSet = AddMenu(items, ResHelper.MENU_IMAGE_SET());
            AddCheck(imageSet, ResHelper.MENU_LATEST_IMAGES(), delegate { return !wallpapers.UseUserSelectedImages() && !wallpapers.UseAllImages(); }, delegate { ChooseLatestImages(); });
            AddCheck(imageSet, ResHelper.MENU_ALL_IMAGES(), delegate { return !wallpapers.UseUserSelectedImages() && wallpapers.UseAllImages(); },
                delegate { wallpapers.setUseAllFlag(true); wallpapers.setUseSelectionFlag(false); RefreshGallery(); });
            AddCheck(imageSet, ResHelper.MENU_MY_SELECTION(), wallpapers.UseUserSelectedImages, delegate { wallpapers.setUseSelectionFlag(true); RefreshGallery(); });
            AddItem(imageSet, ResHelper.MENU_ADD_SELECTION(), delegate { wallpapers.AddWallpaperListToSelection(GetSelectedFileNames()); RefreshGallery(); });
            AddItem(imageSet, ResHelper.MENU_REMOVE_SELECTION(), delegate { wallpapers.DeleteWallpaperListFromSelection(GetSelectedFileNames()); RefreshGallery(); });

            SettingHelper settings = SettingHelper.get();
            ToolStripMenuItem options = AddMenu(items, ResHelper.MENU_OPTIONS());
            AddItem(options, ResHelper.MENU_SAVE_FOLDER(), delegate { ChooseSaveFolder(); });
            AddCheck(options, ResHelper.MENU_AUTO_STARTUP(), delegate { return settings.AutoStartup; }, delegate { ToggleAutoStartup(); });
            AddCheck(options, ResHelper.MENU_AUTO_DOWNLOAD(), delegate { return settings.AutoDownload; }, delegate { settings.AutoDownload = !settings.AutoDownload; settings.Save(); });
            AddCheck(options, ResHelper.MENU_AUTO_SLIDESHOW(), delegate { return settings.AutoSlideShow; }, delegate { ToggleSlideShow(); });
            ToolStripMenuItem proxy = AddMenu(options.DropDownItems, ResHelper.MENU_PROXY());
            foreach (SettingHelper.ProxyType value in Enum.GetValues(typeof(SettingHelper.ProxyType)))
            {
                SettingHelper.ProxyType each = value;
                AddCheck(proxy, ResHelper.PROXY_NAME(each), delegate { return settings.ProxySetting == each; }, delegate { ChooseProxy(each); });
            }

            ToolStripMenuItem account = AddMenu(items, ResHelper.MY_ACCOUNT());
            ToolStripMenuItem signIn = AddItem(account, ResHelper.SIGN_IN(), delegate { SignInOrOut(); });
            account.DropDownOpening += delegate { signIn.Text = UserProfile.get().IsUserAccountValid() ? ResHelper.SIGN_OUT() : ResHelper.SIGN_IN(); };
        }

        private ToolStripMenuItem AddMenu(ToolStripItemCollection items, string text)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            menu.DropDownOpening += delegate { UpdateMenuItems(menu.DropDownItems); };
            items.Add(menu);
            return menu;
        }

        private ToolStripMenuItem AddItem(ToolStripMenuItem menu, string text, EventHandler command)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, command);
            menu.DropDownItems.Add(item);
            return item;
        }

        /// <summary>
        /// Adds an item whose check mark shows the state that isChecked reads
        /// </summary>
        private void AddCheck(ToolStripMenuItem menu, string text, Func<bool> isChecked, EventHandler command)
        {
            AddItem(menu, text, command).Tag = isChecked;
        }

        private static void UpdateMenuItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null && menuItem.Tag is Func<bool>)
                    menuItem.Checked = ((Func<bool>)menuItem.Tag)();
            }
        }

        #endregion

        #region Feed

        private void StartChecks()
        {
            // Once, when the window first shows or, started minimized, once it runs
            if (_checksStarted)
                return;
            _checksStarted = true;
            if (DownloadHelper.get().ShouldUpgrade())
                AskForUpgrade();
            else if (DownloadHelper.get().CanCheckUpgradeNow())
                CheckUpgrade(false);
            if (DownloadHelper.get().IsFirstTimeUser())
                CheckNewWallpapers(false);
        }

        private void CheckAutomatically()
        {
            if (DownloadHelper.get().CanSyncNow())
                CheckNewWallpapers(false);
            if (DownloadHelper.get().CanCheckUpgradeNow())
                CheckUpgrade(false);
        }

        private void CheckNewWallpapers(bool userAsked)
        {
            if (!DownloadHelper.get().CanSyncNow())
            {
                if (userAsked)
                    MessageBox.Show(this, ResHelper.RESTRICT_SYNC_FREQUENCY(), ResHelper.APP_NAME());
                return;
            }
            SetStatus(ResHelper.BEGIN_SYNC());
            RunInBackground(delegate
            {
                int newImages = DownloadHelper.get().SyncNow();
                string error = DownloadHelper.get().GetLastErrorMessage();
                BeginInvoke(new MethodInvoker(delegate
                {
                    SetStatus(ResHelper.LAST_CHECK_PREFIX() + DownloadHelper.get().getLastSyncTimeString());
                    if (newImages < 0)
                        MessageBox.Show(this, ResHelper.TRIAL_DAYS_LEFT(0) + "\n" + ResHelper.ASK_FOR_PURCHASE(), ResHelper.APP_NAME());
                    else if (error != null)
                        ShowResult(ResHelper.NETWORK_ERROR());
                    else if (newImages == 0)
                        ShowResult(ResHelper.SYNC_RET_NO());
                    else
                    {
                        ShowResult(ResHelper.SYNC_RET_YES());
                        if (SettingHelper.get().AutoDownload)
                            DownloadNewWallpapers();
                    }
                }));
            });
        }

        private void DownloadNewWallpapers()
        {
            if (_downloading)
                return;
            _downloading = true;
            SetStatus(ResHelper.BEGIN_DOWNLOAD());
            RunInBackground(delegate
            {
                int count = DownloadHelper.get().DownloadImagesNow(ShowDownloading);
                BeginInvoke(new MethodInvoker(delegate { EndDownload(count); }));
            });
        }

        private void DownloadAllWallpapers()
        {
            if (_downloading)
                return;
            _downloading = true;
            SetStatus(ResHelper.BEGIN_DOWNLOAD());
            RunInBackground(delegate
            {
                int count = DownloadHelper.get().DownloadAll(delegate(int found) { SetStatus(ResHelper.DOWNLOADING_IMAGE_COUNT(found)); }, ShowDownloading);
                BeginInvoke(new MethodInvoker(delegate
                {
                    if (count < 0)
                    {
                        _downloading = false;
                        MessageBox.Show(this, ResHelper.USER_ACCOUNT_REQUIRED(), ResHelper.APP_NAME());
                    }
                    else
                        EndDownload(count);
                }));
            });
        }

        private void ShowDownloading(ImageObject image, bool result)
        {
            SetStatus(ResHelper.DOWNLOADING_PREFIX() + image.getTitle());
        }

        private void EndDownload(int count)
        {
            _downloading = false;
            ShowResult(count > 0 ? ResHelper.DOWNLOADED_IMAGE_COUNT(count) : ResHelper.DOWNLOADED_EMPTY());
            _trayIcon.ShowBalloonTip(3000, ResHelper.APP_NAME(), ResHelper.END_DOWNLOAD(), ToolTipIcon.Info);
            DownloadHelper.get().Save();
            RefreshGallery();
        }

        private void CheckUpgrade(bool userAsked)
        {
            RunInBackground(delegate
            {
                if (DownloadHelper.get().CheckForUpgradeNow())
                    BeginInvoke(new MethodInvoker(AskForUpgrade));
            });
        }

        private void AskForUpgrade()
        {
            if (MessageBox.Show(this, ResHelper.ASK_FOR_UPGRADE(), ResHelper.APP_NAME(), MessageBoxButtons.YesNo) == DialogResult.Yes)
                Globals.OpenUrl(DownloadHelper.get().GetUpgradeURL());
        }

        #endregion

        #region Wallpaper and image set

        /// <summary>
        /// Collects the wallpaper list into the gallery
        /// </summary>
        private void RefreshGallery()
        {
            try
            {
                WallpaperHelper.get().UpdateWallpaperList();
                _collector.CollectImages(WallpaperHelper.get().getWallpaperList(), WallpaperHelper.get().UseUserSelectedImages());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        private string[] GetSelectedFileNames()
        {
            List<string> names = new List<string>();
            foreach (CrystalImageItem item in _collector.GridModel.GetSelectedImageList())
                names.Add(item.ImageName);
            return names.ToArray();
        }

        private void SetSelectedAsWallpaper()
        {
            string[] names = GetSelectedFileNames();
            if (names.Length > 0)
                WallpaperHelper.get().SetWallpaper(names[0]);
        }

        private void ToggleSlideShow()
        {
            SettingHelper.get().AutoSlideShow = !SettingHelper.get().AutoSlideShow;
            _slideShowTimer.Interval = WallpaperHelper.get().getSlideShowInterval();
            _slideShowTimer.Enabled = SettingHelper.get().AutoSlideShow;
            SettingHelper.get().Save();
        }

        private void ChooseSlideShowInterval()
        {
            string[] units = { ResHelper.SECOND(), ResHelper.MINUTE(), ResHelper.HOUR() };
            int[] unitMilliseconds = { 1000, 60000, 3600000 };
            int interval = WallpaperHelper.get().getSlideShowInterval();
            int unit = interval % 3600000 == 0 ? 2 : interval % 60000 == 0 ? 1 : 0;
            string[] values = AskValues(ResHelper.MENU_SLIDESHOW_INTERVAL(), new string[] { ResHelper.LABEL_INTERVAL() },
                new string[] { (interval / unitMilliseconds[unit]).ToString() }, units, unit);
            int number;
            if (values == null || !int.TryParse(values[0], out number) || number <= 0)
                return;
            WallpaperHelper.get().setSlideShowInterval(number * unitMilliseconds[Array.IndexOf(units, values[1])]);
            _slideShowTimer.Interval = WallpaperHelper.get().getSlideShowInterval();
            SettingHelper.get().Save();
        }

        private void ChooseBackgroundColor()
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                dialog.Color = WallpaperHelper.get().getWallpaperBackgroundColor();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    WallpaperHelper.get().setWallpaperBackgroundColor(dialog.Color);
            }
        }

        private void ChooseLatestImages()
        {
            string[] values = AskValues(ResHelper.MENU_LATEST_IMAGES(), new string[] { ResHelper.LABEL_IMAGE_COUNT() },
                new string[] { WallpaperHelper.get().getIncludedLatestImages().ToString() }, null, 0);
            int count;
            if (values == null || !int.TryParse(values[0], out count))
                return;
            WallpaperHelper.get().setInclusionImageCount(count);
            WallpaperHelper.get().setUseAllFlag(false);
            WallpaperHelper.get().setUseSelectionFlag(false);
            RefreshGallery();
        }

        #endregion

        #region Options and account

        private void ChooseSaveFolder()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = SettingHelper.get().SaveToFolder;
                while (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    string folder = dialog.SelectedPath;
                    if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        folder += Path.DirectorySeparatorChar;
                    if (IsFolderWritable(folder))
                    {
                        SettingHelper.get().SaveToFolder = folder;
                        SettingHelper.get().Save();
                        RefreshGallery();
                        return;
                    }
                    if (MessageBox.Show(this, ResHelper.ASK_FOR_CHOOSE_FOLER(folder), ResHelper.APP_NAME(), MessageBoxButtons.YesNo) != DialogResult.Yes)
                        return;
                }
            }
        }

        private static bool IsFolderWritable(string folder)
        {
            try
            {
                string probe = Path.Combine(folder, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return false;
            }
        }

        private void ToggleAutoStartup()
        {
            bool wanted = !SettingHelper.get().AutoStartup;
            SettingHelper.get().AutoStartup = wanted;
            if (wanted && !SettingHelper.get().AutoStartup)
                MessageBox.Show(this, ResHelper.ASK_FOR_ADMIN(), ResHelper.APP_NAME());
            SettingHelper.get().Save();
        }

        private void ChooseProxy(SettingHelper.ProxyType proxy)
        {
            SettingHelper settings = SettingHelper.get();
            if (proxy == SettingHelper.ProxyType.HTTP)
            {
                string[] values = AskValues(ResHelper.MENU_PROXY(),
                    new string[] { ResHelper.LABEL_PROXY_HOST(), ResHelper.LABEL_USER_NAME(), ResHelper.LABEL_PASSWORD() },
                    new string[] { settings.ProxyAddress, settings.ProxyUsername, settings.ProxyPassword }, null, 0);
                if (values == null)
                    return;
                if (values[0].Trim().Length == 0)
                {
                    MessageBox.Show(this, ResHelper.INVALID_PROXY_HOST(), ResHelper.APP_NAME());
                    return;
                }
                if (values[1].Length > 0 && values[2].Length == 0)
                {
                    MessageBox.Show(this, ResHelper.INVALID_PROXY_CREDENTIAL(), ResHelper.APP_NAME());
                    return;
                }
                settings.ProxyAddress = values[0].Trim();
                settings.ProxyUsername = values[1];
                settings.ProxyPassword = values[2];
            }
            settings.ProxySetting = proxy;
            settings.Save();
        }

        private void SignInOrOut()
        {
            if (UserProfile.get().IsUserAccountValid())
            {
                UserProfile.get().ClearUserRegInfo();
                return;
            }
            string[] values = AskValues(ResHelper.SIGN_IN(), new string[] { ResHelper.LABEL_EMAIL(), ResHelper.LABEL_PASSWORD() },
                new string[] { UserProfile.get().getUserEmail(), string.Empty }, null, 0);
            if (values == null)
                return;
            if (!UserProfile.ValideEmail(values[0]))
            {
                MessageBox.Show(this, ResHelper.INVALID_EMAIL(), ResHelper.APP_NAME());
                return;
            }
            if (!UserProfile.ValidePassword(values[1]))
            {
                MessageBox.Show(this, ResHelper.PASSWORD_REQUIREMENT(), ResHelper.APP_NAME());
                return;
            }
            SetStatus(ResHelper.CHECK_ACCOUNT());
            RunInBackground(delegate
            {
                int result = UserProfile.get().ValidateUserProfile(values[0].Trim(), values[1]);
                BeginInvoke(new MethodInvoker(delegate
                {
                    ShowResult(result > 0 ? ResHelper.THANK_FOR_REGISTRATION() : result == 0 ? ResHelper.INVALID_USER_PROFILE() : ResHelper.NETWORK_ERROR());
                    MessageBox.Show(this, _statusLabel.Text, ResHelper.MY_ACCOUNT());
                }));
            });
        }

        #endregion

        #region Helpers

        private static void RunInBackground(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Shows the text in the status line, from any thread
        /// </summary>
        private void SetStatus(string text)
        {
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(delegate { SetStatus(text); }));
            else
                _statusLabel.Text = text;
        }

        /// <summary>
        /// Shows a result in the status line, and in the tray while the window is hidden
        /// </summary>
        private void ShowResult(string text)
        {
            SetStatus(text);
            if (!Visible)
                _trayIcon.ShowBalloonTip(3000, ResHelper.APP_NAME(), text, ToolTipIcon.Info);
        }

        /// <summary>
        /// Asks for values in a small dialog: a text box a label (the last one hides its text when
        /// it is a password), and a list of choices when given
        /// </summary>
        /// <returns>The values, with the choice last, or null if cancelled</returns>
        private string[] AskValues(string title, string[] labels, string[] values, string[] choices, int choice)
        {
            using (Form dialog = new Form())
            {
                dialog.Text = title;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                TableLayoutPanel table = new TableLayoutPanel();
                table.Dock = DockStyle.Fill;
                table.ColumnCount = 2;
                table.Padding = new Padding(8);
                List<Control> inputs = new List<Control>();
                for (int i = 0; i < labels.Length; i++)
                {
                    TextBox box = new TextBox();
                    box.Width = 220;
                    box.Text = values[i] ?? string.Empty;
                    box.UseSystemPasswordChar = labels[i] == ResHelper.LABEL_PASSWORD();
                    table.Controls.Add(new Label { Text = labels[i], AutoSize = true, Anchor = AnchorStyles.Left });
                    table.Controls.Add(box);
                    inputs.Add(box);
                }
                if (choices != null)
                {
                    ComboBox list = new ComboBox();
                    list.DropDownStyle = ComboBoxStyle.DropDownList;
                    list.Items.AddRange(choices);
                    list.SelectedIndex = choice;
                    table.Controls.Add(new Label());
                    table.Controls.Add(list);
                    inputs.Add(list);
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Dock = DockStyle.Bottom;
                buttons.Height = 36;
                Button cancel = new Button { Text = ResHelper.CANCEL(), DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = ResHelper.OK(), DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.Controls.Add(table);
                dialog.Controls.Add(buttons);
                dialog.ClientSize = new Size(360, 56 + 30 * inputs.Count);
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return null;
                return inputs.ConvertAll(delegate(Control input) { return input.Text; }).ToArray();
            }
        }

        #endregion
    }
}
