using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Reflection;
using Meldavio;
using Alletor.Crystal.Controls;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Design-time sample image collector
    /// </summary>
    [ToolboxItem(false)]
    public class CrystalDesignCollector : CrystalCollector
    {
        /// <summary>
        /// Number of sample items placed in the design-time grid.
        /// </summary>
        private const int _designCount = 30;

        #region Methods

        /// <summary>
        /// Does not load images from disk.
        /// </summary>
        /// <param name="ImageFullPath">path/file of the image to load.</param>
        /// <returns>Always null.</returns>
        public override Image LoadImage(string ImageFullPath)
        {
            // Design time never reads files, so every path gives null.
            return null;
        }
        /// <summary>
        /// Checks whether the CrystalImageItem full image is present
        /// </summary>
        /// <param name="imageItem">Working item to check.</param>
        /// <returns></returns>
        public override bool LoadImage(ref CrystalImageItem imageItem)
        {
            // Succeeds only once CollectImages has attached a full image to the item.
            return (imageItem.FullImage != null);
        }
        /// <summary>
        /// Checks whether the CrystalImageItem thumbnail image is present
        /// </summary>
        /// <param name="imageItem">Working item to check.</param>
        /// <returns></returns>
        public override bool LoadThumbnailImage(ref CrystalImageItem imageItem)
        {
            return (imageItem.ThumbnailImage != null);
        }
        /// <summary>
        /// Collects images
        /// </summary>
        /// <returns>True upon success</returns>
        public override bool CollectImages()
        {
            // With no grid there is nothing to fill: nothing is added and the call reports
            // failure.
            if (this.GridView == null) return false;
            List<CrystalImageItem> designItems = new List<CrystalImageItem>();
            for (int counter = 0; counter < _designCount; counter++)
            {
                CrystalImageItem item = CreateCrystalImage();
                item.ImageName = "Crystal Image ";
                item.ImageName += counter.ToString();
                // Every even index starts selected, so 15 of the 30 samples show as selected.
                if (counter % 2 == 0) item.Selected = true;
                if (this.GridView != null) item.BorderColor = this.GridView.CellBorderColor;
                designItems.Add(item);
            }
            _gridModel.AddList(designItems);
            // The virtual grid must be laid out before the loop below, because each thumbnail is
            // sized from item.ImageRect.
            _gridModel.CalculateVirtualGrid();
            foreach (CrystalImageItem item in _gridModel)
            {
                item.ThumbnailImage = Alletor.Crystal.Tools.CrystalTools.GetDefaultThumbnail(System.Reflection.Assembly.GetAssembly(typeof(CrystalDesignCollector)), item.ImageRect);
                // Every item gets the same default image from this assembly as its full image.
                item.FullImage = Alletor.Crystal.Tools.CrystalTools.GetAssemblyDefaultImage(System.Reflection.Assembly.GetAssembly(typeof(CrystalDesignCollector)));
            }
            if (this.GridView != null) this.GridView.DrawGrid();
            return true;
        }

        /// <summary>
        /// Collects images used for a group
        /// </summary>
        /// <param name="groupItem">Group for which to do the collecting</param>
        /// <returns></returns>
        public override bool CollectImages(CrystalGroupItem groupItem)
        {
            // Groups get no sample images at design time; this always reports failure.
            return false;
        }


        /// <summary>
        /// Purge in-memory held images.
        /// </summary>
        public override void PurgeImages()
        {
        }

        /// <summary>
        /// Reset the collector current state
        /// </summary>
        public override void StopCollection()
        {
            //Does Nothing
        }

        /// <summary>
        /// Gets the thumbnail for an image
        /// </summary>
        public override bool CollectThumbnailImage(ref  CrystalImageItem crystalImage, bool overwriteExisting)
        {
            // Thumbnails are attached only in CollectImages, so this always reports failure.
            return false;
        }
        #endregion

    }
}
