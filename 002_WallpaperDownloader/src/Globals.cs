using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;

namespace WallpaperDownloader
{
    /// <summary>
    /// Facts about the machine and the program
    /// </summary>
    static class Globals
    {
        public static string GetWindowsUserName()
        {
            return Environment.UserName;
        }

        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The program's version, such as 1.0.0.0
        /// </summary>
        public static string GetVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// The primary screen's size, such as 1024x768
        /// </summary>
        public static string GetScreenResolution()
        {
            return Screen.PrimaryScreen.Bounds.Width + "x" + Screen.PrimaryScreen.Bounds.Height;
        }

        /// <summary>
        /// The size of the desktop over all monitors
        /// </summary>
        public static string GetMonitorResolution()
        {
            return SystemInformation.VirtualScreen.Width + "x" + SystemInformation.VirtualScreen.Height;
        }

        public static bool IsOSBelowVista()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major < 6;
        }

        /// <summary>
        /// Opens the page in the user's browser
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
