namespace WallpaperDownloader
{
    /// <summary>
    /// How the desktop shows its wallpaper
    /// </summary>
    public enum DesktopBackgroundStyle
    {
        Tiled = 0,
        Centered = 1,
        Stretched = 2
    }
}
