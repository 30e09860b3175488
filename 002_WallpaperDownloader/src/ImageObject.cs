using System.IO;

namespace WallpaperDownloader
{
    /// <summary>
    /// One image of the feed's catalogue: the line "url,fileName,title" (the title may hold commas)
    /// </summary>
    class ImageObject
    {
        private string _url;
        private string _fileName;
        private string _title;

        public ImageObject(string url, string fileName, string title)
        {
            _url = url;
            _fileName = fileName;
            _title = title;
        }

        public string getTitle()
        {
            return _title;
        }

        /// <summary>
        /// True once the image's file is in the save folder
        /// </summary>
        public bool IsDownloaded()
        {
            return File.Exists(SettingHelper.get().GetImageFullPath(_fileName));
        }

        /// <summary>
        /// Fetches the image into the save folder
        /// </summary>
        /// <returns>1 when the file was fetched, 0 when it was not</returns>
        public int DownloadNow()
        {
            return DownloadHelper.get().DownloadFile(_url, SettingHelper.get().GetImageFullPath(_fileName)) ? 1 : 0;
        }

        /// <summary>
        /// The catalogue line of this image, as DownloadHelper.Init reads it back
        /// </summary>
        public string getImageEntryString()
        {
            return _url + "," + _fileName + "," + _title;
        }
    }
}
