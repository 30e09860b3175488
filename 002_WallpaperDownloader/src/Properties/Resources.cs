using System.Drawing;
using System.Reflection;

namespace WallpaperDownloader.Properties
{
    /// <summary>
    /// The program's embedded resources
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The program's icon, for the window and the tray
        /// </summary>
        internal static Icon AppIcon
        {
            get { return new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("WallpaperDownloader.Resources.app.ico")); }
        }
    }
}
