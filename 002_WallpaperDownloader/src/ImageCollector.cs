/*
 * Fills the thumbnail grid with a single group of image files. CollectImages first purges whatever
 * the grid already holds, then builds one image item per path, up to 100. Each item gets its path,
 * tooltip, attributes, border color and thumbnail position before it joins the group. The group is
 * then added to the grid model, the virtual grid is recalculated and a background thread starts
 * making the thumbnails.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;

using Alletor.Crystal.Controls;
using System.Windows.Forms;

namespace WallpaperDownloader
{
    class ImageCollector : CrystalFileCollector
    {
        #region Collector

        /// <summary>
        /// Returns true when the grid changed, either because it was cleared or because it was
        /// filled. With an empty grid and an empty list nothing happens and no thread starts. When
        /// useSelection is true the caller's order is kept; otherwise the items are sorted by image
        /// name.
        /// </summary>
        public bool CollectImages(List<string> listImagesPath, bool useSelection)
        {
            bool needToCalc = false;

            if (this.GridModel.Count > 0)
            {
                needToCalc = true;
                PurgeImages();
            }

            if (listImagesPath.Count > 0)
            {
                //Create a crystal group to store all of these files
                CrystalGroupItem crystalGroup = CreateGroupItem();


                //Max 100 files can be added to the window
                int fileCount = 0;
                FileInfo fileInfo;
                foreach (string imagePath in listImagesPath)
                {
                    // Paths after the first 100 are ignored, so 150 paths give 100 items.
                    if (fileCount >= 100)
                        break;

                    //Create a file info to get the raw information about the file
                    fileInfo = new System.IO.FileInfo(imagePath);

                    //Create a new CrystalImage with all of the required information
                    CrystalImageItem crystalImage = CreateCrystalImage();

                    //Sets the file path (used through out the grid for general functionality)
                    crystalImage.SplitImagePath(fileInfo.FullName);

                    //Set the tooltip text
                    SetToolTipText(ref crystalImage, fileInfo);

                    //Set the attribute works

                    SetImageAttributes(ref crystalImage, fileInfo);

                    //Update the border color
                    if (GridView != null)
                    {
                        crystalImage.BorderColor = GridView.CellBorderColor;
                    }

                    //Adjust the thumbnail location
                    Thumbnailer.AdjustThumbLocation(crystalImage);

                    //Set the parent
                    crystalImage.Parent = crystalGroup;

                    //Have to add the crystal file to the crystal group to get it to show up
                    crystalGroup.CrystalImageList.Add(crystalImage);

                    fileCount++;
                }

                if (!useSelection)
                {
                    SortCrystalList(CrystalSortType.ImageName, false, crystalGroup.CrystalImageList);
                }

                //Add the crystal group to the model
                GridModel.AddItem(crystalGroup);

                needToCalc = true;
            }


            // This also runs when the list was empty but old items were purged, so the grid is
            // recalculated for the now-empty model.
            if (needToCalc)
            {
                // update our model, perform these calculations that we didn't get a chance to perform
                // before because the collection process takes so much time.
                GridModel.CalculateVirtualGrid();
                UpdateResizeVirtualGrid();

                // thumbnail the images in the background
                _collectThread = new System.Threading.Thread(new System.Threading.ThreadStart(CollectThumbnailImages));
                // A new thread is started on every call that changed the grid.
                _collectThread.Start();
            }

            return needToCalc;
        }

        #endregion
    }
}
