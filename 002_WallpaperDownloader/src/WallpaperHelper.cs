/*
 * Runs a desktop wallpaper slideshow over one of two lists of image file names: the newest JPEG
 * files found in the save folder, or a set the user picked. The _userSelection flag chooses which
 * list every navigation method reads. Init must run first, because it loads the settings and the
 * user selection from the application registry key and creates the temp folder; Save writes the
 * settings back. SlideShowNext, SlideShowPrev and SetWallpaper move a shared index and push
 * earlier indexes onto a history stack. UpdateWallpaperList resets that index and history whenever
 * the folder list changes. Each image is applied through WindowsAPI and converted to BMP first on
 * systems below Vista.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Collections;
using System.Diagnostics;

namespace WallpaperDownloader
{
    /// <summary>
    /// Singleton that holds the slideshow settings, the two image name lists and the navigation
    /// position; callers reach it through get().
    /// </summary>
    class WallpaperHelper
    {
        private bool _userSelection = false; // false = all images in the setting folder; true = the images selected by user only
        private int _inclusionImageNumber = 10; // valid only when _userSelection is false. > 0: inlcude only latest N images in the setting folder; <=0: include all.
        private int _slideshowInterval = 900000; // in milliseconds, default is 15 minutes
        /// <summary>
        /// Filled by UpdateWallpaperList with the folder's .jpg names ordered newest first by last
        /// write time, and capped unless _useAllImages is set.
        /// </summary>
        private List<string> _listWallpaperSlideShow; // images available in the setting folder for slide show; always sync with disk, file names only
        private List<string> _listWallpaperUserSelection; // images selected by user; file names only
        private Random _randomGenerator;
        /// <summary>
        /// History of earlier values of _slideshowIndex, which SlideShowPrev pops; it is cleared
        /// whenever the list it indexes may have changed.
        /// </summary>
        private Stack<int> _slideshowPrevIndex;
        /// <summary>
        /// -1 means nothing has been shown from the current list yet, so a plain SlideShowNext
        /// moves it to 0.
        /// </summary>
        private int _slideshowIndex = -1; // the index of list which points to the current wallpaper, in the alphabetical order
        private bool _shuffleMode = false; 
        private bool _useAllImages = false;
        private DesktopBackgroundStyle _wallpaperStyle;

        private const string REG_VALUE_USE_SELECTION = "UseSelection";
        private const string REG_VALUE_USE_ALL = "UseAll";
        private const string REG_VALUE_SHUFFLE_MODE = "ShuffleMode";
        private const string REG_VALUE_INCLUSION_IMAGES = "InclusionImages";
        private const string REG_VALUE_SELECTION_IMAGES = "SelectionImages";
        private const string REG_VALUE_SLIDESHOW_INTERVAL = "SlideshowInterval";
        private const string REG_VALUE_WP_STYLE = "WallpaperStyle";
        private const string REG_VALUE_WP_BGCOLOR = "BackgroundColor";

        private const string FOLDER_NAME__TEMP_IMAGES = "Wallpaper";
        /// <summary>
        /// Holds BMP copies made by ConvertImageToBMP; the constructor fills it in, ending with a
        /// separator so names can be appended directly.
        /// </summary>
        private string _imageTempFolder = null;

        // the singleton implementation
        public static WallpaperHelper get() { return _instance; }
        /// <summary>
        /// Created eagerly by the static initializer, so the private constructor runs once, before
        /// get() first returns.
        /// </summary>
        private static WallpaperHelper _instance = new WallpaperHelper();


        // singleton constructor
        private WallpaperHelper()
        {
            // The 50s are only starting capacities; the lists and stack grow as needed.
            _listWallpaperSlideShow = new List<string>(50);
            _listWallpaperUserSelection = new List<string>(50);
            _slideshowPrevIndex = new Stack<int>(50);
            _randomGenerator = new Random();

            // the temp folder for downloaded images, alwyas in the Windows temp folder
            _imageTempFolder = System.IO.Path.GetTempPath() + FOLDER_NAME__TEMP_IMAGES + System.IO.Path.DirectorySeparatorChar;
        }

        public bool Init()
        {
            bool bRet = true;
            // The key is closed below once every value has been read.
            RegistryKey akey = SettingHelper.GetAppRegKey();

            // Flags are stored as DWORDs, where 0 means false and any other value means true; a
            // missing value falls back to the given default.
            this._userSelection = ((int)akey.GetValue(REG_VALUE_USE_SELECTION, 0) != 0);
            this._useAllImages = ((int)akey.GetValue(REG_VALUE_USE_ALL, 0) != 0);
            this._shuffleMode = ((int)akey.GetValue(REG_VALUE_SHUFFLE_MODE, 0) != 0);
            this._inclusionImageNumber = (int) akey.GetValue(REG_VALUE_INCLUSION_IMAGES, 10);
            this._slideshowInterval = (int) akey.GetValue(REG_VALUE_SLIDESHOW_INTERVAL, 900000);
            // The style is stored as its integer enum value, the same form Save writes.
            this._wallpaperStyle = (DesktopBackgroundStyle)(int)akey.GetValue(REG_VALUE_WP_STYLE, 0);

            // The value is a MultiString, read back as a string array; it is null when the value
            // has never been saved.
            string[] registryStrArray = (string[])akey.GetValue(REG_VALUE_SELECTION_IMAGES);
            if (null != registryStrArray && registryStrArray.Length > 0)
            {
                // string array from registry is already sorted
                this._listWallpaperUserSelection.AddRange(registryStrArray);
            }

            akey.Close();
            akey = null;

            // make sure temp folder exists!
            if (!Directory.Exists(_imageTempFolder))
            {
                Directory.CreateDirectory(_imageTempFolder);
            }

            return bRet;
        }

        // save to registry
        public bool Save()
        {
            bool bRet = true;
            RegistryKey akey = SettingHelper.GetAppRegKey();

            // Booleans become DWORD 1 or 0, the form Init reads back.
            akey.SetValue(REG_VALUE_USE_SELECTION, this._userSelection ? 1 : 0, RegistryValueKind.DWord);
            akey.SetValue(REG_VALUE_USE_ALL, this._useAllImages ? 1 : 0, RegistryValueKind.DWord);
            akey.SetValue(REG_VALUE_SHUFFLE_MODE, this._shuffleMode ? 1 : 0, RegistryValueKind.DWord);
            akey.SetValue(REG_VALUE_INCLUSION_IMAGES, this._inclusionImageNumber, RegistryValueKind.DWord);
            akey.SetValue(REG_VALUE_SLIDESHOW_INTERVAL, this._slideshowInterval, RegistryValueKind.DWord);
            akey.SetValue(REG_VALUE_WP_STYLE, (int) this._wallpaperStyle, RegistryValueKind.DWord);

            string[] stringArr = this._listWallpaperUserSelection.ToArray();
            if (null != stringArr)
            {
                // Saved in list order. AddWallpaperListToSelection keeps the list sorted, and
                // DeleteWallpaperListFromSelection's BinarySearch depends on that order surviving
                // the round trip through Init.
                akey.SetValue(REG_VALUE_SELECTION_IMAGES, stringArr, RegistryValueKind.MultiString);
            }
            akey.Close();
            akey = null;

            return bRet;
        }

        public bool IsShuffleOn()
        {
            return this._shuffleMode;
        }

        public void SetShuffleMode(bool bShuffleOn)
        {
            this._shuffleMode = bShuffleOn;
        }

        public bool UseUserSelectedImages()
        {
            return this._userSelection;
        }

        public bool UseAllImages()
        {
            return this._useAllImages;
        }

        public int getIncludedLatestImages()
        {
            return this._inclusionImageNumber; 
        }

        public void setInclusionImageCount(int includedImages)
        {
            this._inclusionImageNumber = includedImages;
        }

        public void setUseSelectionFlag(bool useSelection)
        {
            this._userSelection = useSelection;
        }

        public void setUseAllFlag(bool useAll)
        {
            this._useAllImages = useAll;
        }

        public bool IsHistoryEmpty()
        {
            return 0 == this._slideshowPrevIndex.Count;
        }

        public bool IsWallpaperListEmpty()
        {
            // Selection mode reads the user's picks, otherwise the folder list; the same choice is
            // repeated in every method that navigates.
            List<string> aList = (UseUserSelectedImages()) ? this._listWallpaperUserSelection : this._listWallpaperSlideShow;
            return (aList.Count == 0);
        }

        public DesktopBackgroundStyle getWallpaperBackgroundStyle()
        {
            return this._wallpaperStyle;
        }

        public void setWallpaperBackgroundStyle(DesktopBackgroundStyle style, bool update)
        {
            this._wallpaperStyle = style;
            // When update is true, the wallpaper currently set in Windows is applied again so the
            // new style shows at once; any failure is only traced.
            if (update)
            {
                try
                {
                    string wpPath = WindowsAPI.GetDesktopWallpaperPath();
                    if (!string.IsNullOrEmpty(wpPath))
                    {
                        SetWallpaperImage(wpPath, this._wallpaperStyle);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }
        }

        public int getSlideShowInterval()
        {
            return this._slideshowInterval;
        }

        public void setSlideShowInterval(int interval)
        {
            this._slideshowInterval = interval;
        }

        public Color getWallpaperBackgroundColor()
        {
            return WindowsAPI.GetDesktopBackgroundColor();
        }

        public void setWallpaperBackgroundColor(Color clr)
        {
            // The color is only pushed to Windows while the style is Centered; in other styles the
            // call does nothing.
            if (this._wallpaperStyle == DesktopBackgroundStyle.Centered)
            {
                try
                {
                    WindowsAPI.SetDesktopBackgroundColor(clr);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }

        // OS before Vista only support BMP wallpaper
        public string ConvertImageToBMP(string imagePath)
        {
            string dstPath = imagePath;

            // The extension is compared in lower case, so both ".bmp" and ".BMP" return the input
            // path unchanged.
            if (System.IO.Path.GetExtension(imagePath).ToLower().CompareTo(".bmp") != 0)
            {
                // Example: a source named sunset.jpg becomes sunset.bmp inside the temp Wallpaper
                // folder.
                dstPath = _imageTempFolder + System.IO.Path.GetFileNameWithoutExtension(imagePath) + ".bmp";
                try
                {
                    // A BMP already in the temp folder under that name is reused and not converted
                    // again.
                    if (!File.Exists(dstPath))
                    {
                        using (Image image = Image.FromFile(imagePath))
                        {
                            image.Save(dstPath, System.Drawing.Imaging.ImageFormat.Bmp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An empty result signals failure, and SetWallpaperImage checks for it before
                    // calling Windows.
                    dstPath = String.Empty;
                    Trace.WriteLine(ex.ToString());
                }
            }

            return dstPath;
        }

        private bool SetWallpaperImage(string imagePath, DesktopBackgroundStyle style)
        {
            bool bRet = false;

            string finalPath = imagePath;
            // Below Vista the path handed to Windows is the BMP copy, not the original image.
            if (Globals.IsOSBelowVista())
            {
                finalPath = ConvertImageToBMP(imagePath);
            }

            if (!string.IsNullOrEmpty(finalPath))
            {
                // Returns false without calling Windows when the BMP conversion failed.
                bRet = WindowsAPI.SetDesktopBackground(finalPath, style);
            }

            return bRet;
        }

        public bool SlideShowNext()
        {
            bool bRet = false;

            List<string> aList = (UseUserSelectedImages()) ? this._listWallpaperUserSelection : this._listWallpaperSlideShow;
            if (aList.Count > 0)
            {
                // The current index is saved even when it is -1, so SlideShowPrev can return to
                // this point.
                this._slideshowPrevIndex.Push(this._slideshowIndex);
                if (this._shuffleMode)
                {
                    // The offset is kept between 1 and Count-1, so with more than one image
                    // shuffle never picks the current one again. Example: Count 5, index 2 and a
                    // random 0 becomes 1, giving index 3; a random 4 gives 6, which wraps to 1.
                    int randomNum = this._randomGenerator.Next(aList.Count);
                    randomNum = (randomNum == 0) ? 1 : randomNum;
                    randomNum = (randomNum == aList.Count) ? randomNum - 1 : randomNum;
                    this._slideshowIndex = this._slideshowIndex + randomNum;
                }
                else
                {
                    this._slideshowIndex = this._slideshowIndex + 1;
                }
                // Wraps past the end of the list. With a single image the shuffle offset is 1, so
                // the index becomes 1 % 1 = 0.
                this._slideshowIndex = (this._slideshowIndex >= aList.Count) ? (this._slideshowIndex % aList.Count) : this._slideshowIndex;
                // Guards the start case: from -1, any offset of at least 1 already reaches 0 or
                // more.
                this._slideshowIndex = (this._slideshowIndex < 0) ? 0 : this._slideshowIndex;

                try
                {
                    // List entries are bare file names; GetImageFullPath turns them into paths in
                    // the save folder.
                    bRet = SetWallpaperImage(SettingHelper.get().GetImageFullPath(aList[this._slideshowIndex]), this._wallpaperStyle);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("SlideShowNext(): _slideshowIndex = " + this._slideshowIndex.ToString() + "; Count=" + aList.Count);
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                    bRet = false;
                }
            }

            return bRet;
        }

        public bool SlideShowPrev()
        {
            bool bRet = false;

            List<string> aList = (UseUserSelectedImages()) ? this._listWallpaperUserSelection : this._listWallpaperSlideShow;
            if (aList.Count > 0)
            {
                if (this._slideshowPrevIndex.Count > 0)
                {
                    // Returns to the index saved by SlideShowNext or SetWallpaper, which may be -1
                    // if nothing had been shown at that time.
                    this._slideshowIndex = this._slideshowPrevIndex.Pop();
                }
                else
                {
                    // With no history left, steps back one position in list order.
                    this._slideshowIndex = this._slideshowIndex - 1;
                }
                // Negative values wrap to the last image. Example: with Count 4, a popped -1 or a
                // step back from 0 selects index 3.
                this._slideshowIndex = (this._slideshowIndex < 0) ? aList.Count - 1 : this._slideshowIndex;
                // to deal with the list changing on the fly
                this._slideshowIndex = (this._slideshowIndex >= aList.Count) ? (this._slideshowIndex % aList.Count) : this._slideshowIndex;

                try
                {
                    bRet = SetWallpaperImage(SettingHelper.get().GetImageFullPath(aList[this._slideshowIndex]), this._wallpaperStyle);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("SlideShowPrev(): _slideshowIndex = " + this._slideshowIndex.ToString() + "; Count=" + aList.Count);
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                    bRet = false;
                }
            }

            return bRet;
        }

        public bool SetWallpaper(string fileName)
        {
            bool bRet = false;

            List<string> aList = (UseUserSelectedImages()) ? this._listWallpaperUserSelection : this._listWallpaperSlideShow;
            if (aList.Count > 0)
            {
                int index = 0;
                // Linear search for an exact name match; index ends up equal to Count when the
                // name is absent.
                foreach (string s in aList)
                {
                    if (s.CompareTo(fileName) == 0)
                    {
                        break;
                    }
                    ++index;
                }

                // Does nothing and returns false if the name is missing or already current, so no
                // duplicate history entry is pushed.
                if ((index < aList.Count) && (index != this._slideshowIndex))
                {
                    this._slideshowPrevIndex.Push(this._slideshowIndex);
                    this._slideshowIndex = index;

                    try
                    {
                        bRet = SetWallpaperImage(SettingHelper.get().GetImageFullPath(aList[this._slideshowIndex]), this._wallpaperStyle);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("SetWallpaper(): _slideshowIndex = " + this._slideshowIndex.ToString() + "; Count=" + aList.Count);
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                        bRet = false;
                    }
                }
            }

            return bRet;
        }

        public void ShowCurrentWallpaperPage()
        {
            List<string> aList = (UseUserSelectedImages()) ? this._listWallpaperUserSelection : this._listWallpaperSlideShow;
            // Runs only while the index points into the active list, so nothing opens before the
            // first image is shown or after a reset to -1.
            if (aList.Count > this._slideshowIndex && this._slideshowIndex >= 0)
            {
                string sName = System.IO.Path.GetFileNameWithoutExtension(aList[this._slideshowIndex]);
                if (!string.IsNullOrEmpty(sName))
                {
                    // The page is chosen by the current image's file name with its extension
                    // removed.
                    Globals.OpenUrl("http://www.images.example/bing-wallpaper/images/title/" + sName);
                }
            }
        }

        public string GetCurrentWallpaperFilePath()
        {
            string wallpaperFilePath = null;

            List<string> aList = (UseUserSelectedImages()) ? this._listWallpaperUserSelection : this._listWallpaperSlideShow;
            if (aList.Count > this._slideshowIndex && this._slideshowIndex >= 0)
            {
                // Entries of both lists are file names of the save folder.
                wallpaperFilePath = SettingHelper.get().GetImageFullPath(aList[this._slideshowIndex]);
            }
            // Falls back to the wallpaper Windows reports when no valid list position exists, such
            // as right after a reset.
            if (string.IsNullOrEmpty(wallpaperFilePath))
            {
                wallpaperFilePath = WindowsAPI.GetDesktopWallpaperPath();
            }

            return wallpaperFilePath;
        }

        public int UpdateWallpaperList()
        {
            int iNewImageCount = 0;

            // In selection mode the folder is not scanned and 0 is returned.
            if (!UseUserSelectedImages())
            {
                DirectoryInfo di = new DirectoryInfo(SettingHelper.get().SaveToFolder);
                FileInfo[] fileInfoArr = di.GetFiles("*.jpg");
                // CompareFileInfo sorts newest first, so the cap below keeps the most recent
                // files.
                Array.Sort(fileInfoArr, new CompareFileInfo());

                List<string> aList = new List<string>(50);

                int iFileCounter = 0;
                foreach (FileInfo fileInfo in fileInfoArr)
                {
                    // Stops after _inclusionImageNumber files unless UseAllImages is set. Example:
                    // with 10 and 25 files, the 10 newest are kept.
                    if (!UseAllImages() && iFileCounter >= this._inclusionImageNumber) { break; }

                    aList.Add(fileInfo.Name);
                    ++iFileCounter;
                }

                {
                    // Counts differences between the new and old lists: position-by-position
                    // mismatches plus entries either list has beyond the other's length.
                    IEnumerator<string> enum1 = aList.GetEnumerator();
                    IEnumerator<string> enum2 = this._listWallpaperSlideShow.GetEnumerator();
                    if (aList.Count > 0 && this._listWallpaperSlideShow.Count > 0)
                    {
                        while (enum1.MoveNext() && enum2.MoveNext()) // only compare current and saved list
                        {
                            if (enum1.Current.CompareTo(enum2.Current) != 0)
                            {
                                iNewImageCount++;
                            }
                        }

                        // If the loop stopped because the old list ran out, enum1 is already on an
                        // extra new entry, which is counted here. Example: old [a,b,c] and new
                        // [a,b,c,d] give 1.
                        if (null != enum1.Current) { ++iNewImageCount; }
                    }

                    // Counts new entries past that point, or every new entry when the old list was
                    // empty.
                    while (enum1.MoveNext()) // don't forget the remaining strings in the new list
                    {
                        iNewImageCount++;
                    }

                    // Counts old entries past the end of the new list, or every old entry when the
                    // new list is empty.
                    while (enum2.MoveNext()) // count the remaining strings in the old list
                    {
                        iNewImageCount++;
                    }

                    // A count of 0 means the lists match, so the position and history are kept.
                    if (iNewImageCount > 0) // there are changes for the new image list
                    {
                        List<string> toDelete = this._listWallpaperSlideShow;
                        this._listWallpaperSlideShow = aList;
                        this._slideshowPrevIndex.Clear();
                        toDelete.Clear();
                        toDelete = null;
                        // Stored indexes belonged to the old list. After the reset a non-shuffle
                        // SlideShowNext starts from the first, newest image.
                        this._slideshowIndex = -1; // need to reset slideshow if the list changes
                    }
                }
            }

            return iNewImageCount;
        }

        public int AddWallpaperListToSelection(string[] wallpaperList)
        {
            int iNewImageCount = 0;
            // Names are added without a duplicate check; every element adds one to the count.
            foreach (string file in wallpaperList)
            {
                this._listWallpaperUserSelection.Add(file);
                iNewImageCount++;
            }
            if (iNewImageCount > 0)
            {
                // Sorted so that DeleteWallpaperListFromSelection can use BinarySearch and Save
                // stores a sorted array.
                this._listWallpaperUserSelection.Sort();
            }

            return iNewImageCount;
        }

        public int DeleteWallpaperListFromSelection(string[] wallpaperList)
        {
            int iDeleteImageCount = 0;

            foreach (string file in wallpaperList)
            {
                // BinarySearch needs the list to be sorted. It finds one match, so a name present
                // twice loses only one entry per call.
                int index = this._listWallpaperUserSelection.BinarySearch(file);
                if (index >= 0)
                {
                    this._listWallpaperUserSelection.RemoveAt(index);
                    iDeleteImageCount++;
                }
            }

            if (iDeleteImageCount > 0)
            {
                // Removing entries shifts the later positions, so the saved indexes no longer
                // point at the same images.
                this._slideshowPrevIndex.Clear();
            }

            return iDeleteImageCount;
        }

        // for the images list box display
        public List<string> getWallpaperList()
        {
            List<string> orig = (UseUserSelectedImages()) ? this._listWallpaperUserSelection : this._listWallpaperSlideShow;
            // Capacity is sized to the source list; the result holds one full path per entry, in
            // the same order.
            List<string> dst = new List<string>(orig.Count + 1);
            foreach (string f in orig)
            {
                // Both lists hold file names of the save folder, expanded here to full paths. The
                // result is a copy, so callers cannot change the internal lists.
                string wp = SettingHelper.get().GetImageFullPath(f);
                dst.Add(wp);
            }

            return dst;
        }

    }

    /// <summary>
    /// Orders FileInfo entries by last write time, newest first.
    /// </summary>
    internal class CompareFileInfo : IComparer<FileInfo>
    {
        public int Compare(FileInfo file1, FileInfo file2)
        {
            // The arguments are swapped to reverse the order: a file written later compares as
            // smaller, so it sorts ahead of an older one.
            return DateTime.Compare(file2.LastWriteTime, file1.LastWriteTime); // descending
        }
    }
}
