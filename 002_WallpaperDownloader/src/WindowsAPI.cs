/*
 * Wraps Win32 and registry calls for the program: raising a window, adding and removing sign-in
 * startup commands, reading the system volume's serial, and reading or setting the desktop
 * wallpaper and background colour. Each public method is a thin, stateless wrapper, so callers may
 * use them in any order. Registry work goes through the key that SettingHelper.GetAppRegKey
 * returns for a given path. Native failures come back as false or an empty string rather than as
 * exceptions.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace WallpaperDownloader
{
    /// <summary>
    /// The Windows calls of the program: windows, the startup items, the disk serial and the desktop
    /// </summary>
    static class WindowsAPI
    {
        private const string REG_KEY_RUN = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string REG_KEY_DESKTOP = "Control Panel\\Desktop";
        private const int SW_RESTORE = 9;
        private const int SPI_SETDESKWALLPAPER = 0x0014;
        private const int SPI_GETDESKWALLPAPER = 0x0073;
        private const int SPIF_UPDATEINIFILE = 0x01;
        private const int SPIF_SENDWININICHANGE = 0x02;
        private const int COLOR_DESKTOP = 1;
        private const int MAX_PATH = 260;

        #region Imports

        /// <summary>
        /// Both imports return the native BOOL as a bool; BringWindowToForeground relies only on
        /// the second one's result.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The string overload passes a path in, for setting the wallpaper; the StringBuilder
        /// overload below gives the native call a writable buffer for reading the path back.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam, string pvParam, int fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam, StringBuilder pvParam, int fWinIni);

        [DllImport("user32.dll")]
        private static extern int GetSysColor(int nIndex);

        [DllImport("user32.dll")]
        private static extern bool SetSysColors(int cElements, int[] lpaElements, int[] lpaRgbValues);

        /// <summary>
        /// Only the serial is wanted, so the name buffers are passed as null with size 0.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformationW", CharSet = CharSet.Unicode)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);

        #endregion

        /// <summary>
        /// Restores the window and brings it to the front
        /// </summary>
        public static bool BringWindowToForeground(IntPtr hWnd)
        {
            // Restoring first brings back a minimized window before it is raised; ShowWindow's own
            // result is ignored.
            ShowWindow(hWnd, SW_RESTORE);
            return SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Runs the command when the user signs in (the current user's Run key)
        /// </summary>
        /// <returns>true if the item was written</returns>
        public static bool AddStartupItem(string name, string command)
        {
            // Any exception, such as a key that cannot be opened or written, is traced and turned
            // into false, so callers never see it.
            try
            {
                using (RegistryKey key = SettingHelper.GetAppRegKey(REG_KEY_RUN))
                    key.SetValue(name, command, RegistryValueKind.String);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes the startup item
        /// </summary>
        /// <returns>true if it is gone</returns>
        public static bool RemoveStartupItem(string name)
        {
            try
            {
                // DeleteValue with false does not throw for a missing value, so removing an item
                // that was never added still returns true.
                using (RegistryKey key = SettingHelper.GetAppRegKey(REG_KEY_RUN))
                    key.DeleteValue(name, false);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The serial number of the system disk's volume, in hex
        /// </summary>
        public static string getHDSerialNumber()
        {
            uint serial, maxComponent, flags;
            // Falls back to "C:" when SystemDrive is unset; the trailing backslash gives the root
            // path form GetVolumeInformation takes.
            string root = (Environment.GetEnvironmentVariable("SystemDrive") ?? "C:") + "\\";
            // "X8" writes eight upper-case hex digits with leading zeros, e.g. serial 0x1A2B gives
            // "00001A2B".
            if (GetVolumeInformation(root, null, 0, out serial, out maxComponent, out flags, null, 0))
                return serial.ToString("X8");
            return string.Empty;
        }

        public static string GetDesktopWallpaperPath()
        {
            // The buffer's capacity and the uiParam both use MAX_PATH, so the returned path fits
            // the buffer; on failure the result is empty.
            StringBuilder path = new StringBuilder(MAX_PATH);
            if (SystemParametersInfo(SPI_GETDESKWALLPAPER, MAX_PATH, path, 0))
                return path.ToString();
            return string.Empty;
        }

        /// <summary>
        /// Sets the desktop's wallpaper and its style
        /// </summary>
        public static bool SetDesktopBackground(string path, DesktopBackgroundStyle style)
        {
            // The style values are written before the wallpaper call, so they are already set when
            // that call applies and broadcasts the change; registry exceptions here are not
            // caught.
            using (RegistryKey key = SettingHelper.GetAppRegKey(REG_KEY_DESKTOP))
            {
                // Stretched gives WallpaperStyle "2" and TileWallpaper "0"; Tiled gives "0" and
                // "1"; any other style gives "0" and "0".
                key.SetValue("WallpaperStyle", style == DesktopBackgroundStyle.Stretched ? "2" : "0", RegistryValueKind.String);
                key.SetValue("TileWallpaper", style == DesktopBackgroundStyle.Tiled ? "1" : "0", RegistryValueKind.String);
            }
            return SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, path, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }

        public static Color GetDesktopBackgroundColor()
        {
            // ColorTranslator converts between the Win32 colour value and a Color in both
            // directions.
            return ColorTranslator.FromWin32(GetSysColor(COLOR_DESKTOP));
        }

        public static bool SetDesktopBackgroundColor(Color color)
        {
            // The two one-element arrays pair the desktop index with its new colour.
            return SetSysColors(1, new int[] { COLOR_DESKTOP }, new int[] { ColorTranslator.ToWin32(color) });
        }
    }
}
