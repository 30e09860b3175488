/*
 * Holds the application's settings in one shared instance, loading them from and saving them to
 * the current user's registry key Software\WallpaperDownloader. Load fills the fields, with
 * defaults for missing values, then initialises UserProfile, DownloadHelper and WallpaperHelper
 * and registers the startup entry if enabled. Save runs those helpers' Save methods first and then
 * writes its own values back. Both report false if any helper fails, but keep going through every
 * step. The AutoStartup setter and Load keep the flag equal to the result of the WindowsAPI
 * startup calls rather than to what was asked for.
 */
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using System;

namespace WallpaperDownloader
{
    class SettingHelper
    {
        /// <summary>
        /// Persisted as the DWORD ProxySetting; Load falls back to Auto when the value is absent.
        /// </summary>
        public enum ProxyType { Auto, HTTP, NONE };

        /// <summary>
        /// Value names under the app key; REG_VALUE_STARTUP_VALUE is instead the entry name passed
        /// to the WindowsAPI startup calls.
        /// </summary>
        private const string REG_VALUE_SAVE_FOLDER = "ImageFolder";
        private const string REG_VALUE_AUTO_STARTUP = "AutoStartup";
        private const string REG_VALUE_AUTO_DOWNLOAD = "AutoDownload";
        private const string REG_VALUE_AUTO_SLIDESHOW = "AutoSlideshow";
        private const string REG_VALUE_STARTUP_VALUE = "WallpaperDownloader";
        private const string REG_VALUE_WND_WIDTH = "FormWidth";
        private const string REG_VALUE_WND_HEIGHT = "FormHeight";
        private const string REG_VALUE_SHOW_NEWS = "ShowNews";
        private const string REG_VALUE_PROXY_SETTING = "ProxySetting";
        private const string REG_VALUE_PROXY_ADDRESS = "ProxyAddress";
        private const string REG_VALUE_PROXY_USERNAME = "ProxyUsername";
        private const string REG_VALUE_PROXY_PASSWORD = "ProxyPassword";
        /// <summary>
        /// Subfolder of My Pictures used when no save folder is stored.
        /// </summary>
        private const string FOLDER_NAME_IMAGES = "Bing Wallpaper";

        /// <summary>
        /// These defaults only last until Load overwrites them from the registry.
        /// </summary>
        private string _savetoFolder = null;
        private bool _autoStartup = true;
        private bool _autoDownload = false;
        private bool _autoSlideshow = false;
        private int _mainFormWidth = 0;
        private int _mainFormHeight = 0;
        private bool _showNews = true;

		private ProxyType _proxyType = ProxyType.Auto;
        private string _proxyAddress = null;
        private string _proxyUsername = null;
        private string _proxyPassword = null;

        /// <summary>
        /// Created eagerly once; every caller shares it through get().
        /// </summary>
        private static SettingHelper _instance = new SettingHelper();

        public static SettingHelper get()
        {
            return _instance;
        }

        /// <summary>
        /// Opens the key writable and creates it on first use; the caller owns the handle and must
        /// Close it.
        /// </summary>
        public static RegistryKey GetAppRegKey()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\WallpaperDownloader", true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey("Software\\WallpaperDownloader");
            }
            return regKey;
        }
        
        /// <summary>
        /// Same open-or-create rule for any path under HKEY_CURRENT_USER.
        /// </summary>
        public static RegistryKey GetAppRegKey(string path)
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(path, true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey(path);
            }
            return regKey;
        }

        public string GetImageFullPath(string imageFilename)
        {
            // Plain concatenation, so the folder must end with a separator; the default does,
            // giving ".../Bing Wallpaper/" + "a.jpg".
            return _savetoFolder + imageFilename;
        }

        public string GetAutoRunPath()
        {
            // Adds the -minimized argument to the running executable's path for the startup entry.
            return Assembly.GetEntryAssembly().Location + " -minimized";
        }        

        public bool Load()
        {
            bool bResult = true;

            RegistryKey regKey = GetAppRegKey();
            _savetoFolder = (string)regKey.GetValue(REG_VALUE_SAVE_FOLDER);
            // The int casts expect DWORDs as written by Save; AutoStartup and ShowNews default to
            // 1 (on), the other flags to 0.
            _autoStartup = ((int)regKey.GetValue(REG_VALUE_AUTO_STARTUP, 1) != 0);
            _autoDownload = ((int)regKey.GetValue(REG_VALUE_AUTO_DOWNLOAD, 0) != 0);
            _autoSlideshow = ((int)regKey.GetValue(REG_VALUE_AUTO_SLIDESHOW, 0) != 0);            
            // A width or height of 0 means none has been saved yet.
            _mainFormWidth = (int)regKey.GetValue(REG_VALUE_WND_WIDTH, 0);
            _mainFormHeight = (int)regKey.GetValue(REG_VALUE_WND_HEIGHT, 0);
            _showNews = ((int)regKey.GetValue(REG_VALUE_SHOW_NEWS, 1) != 0);

            // proxy setttings
            _proxyType = (ProxyType)regKey.GetValue(REG_VALUE_PROXY_SETTING, ProxyType.Auto);
            // Proxy strings stay null when their values were never written.
            _proxyAddress = (string)regKey.GetValue(REG_VALUE_PROXY_ADDRESS);
            _proxyUsername = (string)regKey.GetValue(REG_VALUE_PROXY_USERNAME);
            _proxyPassword = (string)regKey.GetValue(REG_VALUE_PROXY_PASSWORD);

            // With no stored folder, builds My Pictures + separator + "Bing Wallpaper" +
            // separator, creates it and stores it so later runs reuse it.
            if (_savetoFolder == null || _savetoFolder.Length == 0)
            {
                _savetoFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) +
                    Path.DirectorySeparatorChar + FOLDER_NAME_IMAGES + Path.DirectorySeparatorChar;
                if (!Directory.Exists(_savetoFolder))
                {
                    Directory.CreateDirectory(_savetoFolder);
                }
                regKey.SetValue(REG_VALUE_SAVE_FOLDER, _savetoFolder, RegistryValueKind.String);                
            }
            // The handle is closed before the helpers' Init calls, which open their own handles to
            // this key.
            regKey.Close();
            
            // Every Init runs even after an earlier one fails; one failure is enough to make Load
            // return false.
            if (!UserProfile.get().Init())
                bResult = false;
            if (!DownloadHelper.get().Init())
                bResult = false;
            if (!(WallpaperHelper.get().Init()))
                bResult = false;
			if (_autoStartup)
			{
				// The flag becomes the outcome of registration, so a failed add leaves it false.
				_autoStartup = WindowsAPI.AddStartupItem(REG_VALUE_STARTUP_VALUE, GetAutoRunPath());
			}
            return bResult;
        }

        public bool Save()
        {
            bool bResult = true;
            // Helper settings are saved first, and a failure doesn't stop the writes below.
            if (!UserProfile.get().Save())
                bResult = false;
            if (!DownloadHelper.get().Save())
                bResult = false;
            if (!WallpaperHelper.get().Save())
                bResult = false;

            RegistryKey regKey = GetAppRegKey();
            // Null strings are skipped, so values already in the registry stay as they were.
            if(_savetoFolder != null)
                regKey.SetValue(REG_VALUE_SAVE_FOLDER, _savetoFolder, RegistryValueKind.String);
            if (_proxyAddress != null)
                regKey.SetValue(REG_VALUE_PROXY_ADDRESS, _proxyAddress, RegistryValueKind.String);
            if(_proxyUsername != null)
                regKey.SetValue(REG_VALUE_PROXY_USERNAME, _proxyUsername, RegistryValueKind.String);
            if (_proxyPassword != null)
                regKey.SetValue(REG_VALUE_PROXY_PASSWORD, _proxyPassword, RegistryValueKind.String);
            
            // Booleans are stored as 1/0 DWORDs, matching Load's != 0 test.
            regKey.SetValue(REG_VALUE_AUTO_STARTUP, _autoStartup ? 1 : 0, RegistryValueKind.DWord);
            regKey.SetValue(REG_VALUE_AUTO_DOWNLOAD, _autoDownload ? 1 : 0, RegistryValueKind.DWord);
            regKey.SetValue(REG_VALUE_AUTO_SLIDESHOW, _autoSlideshow ? 1 : 0, RegistryValueKind.DWord);
            regKey.SetValue(REG_VALUE_WND_WIDTH, _mainFormWidth, RegistryValueKind.DWord);
            regKey.SetValue(REG_VALUE_WND_HEIGHT, _mainFormHeight, RegistryValueKind.DWord);
            regKey.SetValue(REG_VALUE_SHOW_NEWS, _showNews ? 1 : 0, RegistryValueKind.DWord);
            regKey.SetValue(REG_VALUE_PROXY_SETTING, _proxyType, RegistryValueKind.DWord);

            regKey.Close();

            return bResult;
        }

        public string SaveToFolder { get { return _savetoFolder; } set { _savetoFolder = value; } }
        public bool AutoStartup
        {
            get { return _autoStartup; }
            set {
                // Only acts on a change, so setting the current value makes no startup call.
                if (_autoStartup != value)
                {
                    _autoStartup = value;
                    if (_autoStartup)
                    {
                        _autoStartup = WindowsAPI.AddStartupItem(REG_VALUE_STARTUP_VALUE, GetAutoRunPath());
                    }
                    else
                    {
                        // Stays true when removal fails, so the flag still shows a registered
                        // entry.
                        _autoStartup = !WindowsAPI.RemoveStartupItem(REG_VALUE_STARTUP_VALUE);
                    }
                }
            }
        }
        public bool AutoDownload { get { return _autoDownload; } set { _autoDownload = value; } }		
        public bool AutoSlideShow { get { return _autoSlideshow; } set { _autoSlideshow = value; } }
        public int MainFormWidth { get { return _mainFormWidth; } set { _mainFormWidth = value; } }
        public int MainFormHeight { get { return _mainFormHeight; } set { _mainFormHeight = value; } }
        public bool ShowNews { get { return _showNews; } set { _showNews = value; } }

		// Proxy settings.  
		public ProxyType ProxySetting { get { return _proxyType; } set { _proxyType = value; } }
        public string ProxyAddress { get { return _proxyAddress; } set { _proxyAddress = value; } }
        public string ProxyUsername { get { return _proxyUsername; } set { _proxyUsername = value; } }
        public string ProxyPassword { get { return _proxyPassword; } set { _proxyPassword = value; } }
    }
}
