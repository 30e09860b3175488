using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;


namespace Alletor.Crystal.Controls
{
	/// <summary>
	/// The event is generated if the user selects  the image and if the MouseClicksFireEvent property
	/// is true.
	/// </summary>
	/// <remarks>This event indicates what happened at the CrystalImagePane level.</remarks>
	[System.ComponentModel.ToolboxItem(false)]
	[DesignerCategory("code")]
	public class CrystalImageSelectEventArgs : System.EventArgs
	{

		/// <summary>
		/// Left false by default; StartIndex and EndIndex keep -1 unless a multi selection fills
		/// them in.
		/// </summary>
		public bool MultiSelect;
		// the last index of a multi selection that is on
		public int EndIndex = -1;
		// the first index of a multi selection that is on.
		public int StartIndex = -1;
		// This will be the current image.  A new selection may overwrite this.
		public CrystalImageItem selectedImage = null;
		/// <summary>The default constructor fills in the public attribute which is only for internal use.</summary>
		/// <param name="theImage">The currently selected image.</param>
		public CrystalImageSelectEventArgs(CrystalImageItem theImage)
		{
			// May be null, since the constructor does not check it, so handlers should test it
			// before use.
			selectedImage = theImage;
		}
	}

	/// <summary>
	/// The event is generated if the user selects  an image (or images) and if the MouseClicksFireEvent property
	/// is true.  This event will only be generated if the current image is about to change as a result of a left mouse
	/// down action.  Use this event to handle things like unsaved annotations in the image that is currently selected.
	/// </summary>
	[DesignerCategory("code")]
	[ToolboxItem(false)]

	public class CrystalSelectionChangedEventArgs : System.EventArgs
	{
		// the number of items in the ListSelected
		public int NumItemsSelected = 0;
		// the list of selected items, new (not possibly selected) until after this event is complete.
		// this will be null or empty list and NumItemsSelected == 0 if cleared its selection with no new image
		public List<CrystalImageItem> ListSelectedImageItems;

		/// <summary>
		/// The default constructor fills in the public attributes.
		/// </summary>
		/// <param name="selectedImageItems"></param>
		public CrystalSelectionChangedEventArgs(List<CrystalImageItem> selectedImageItems)
		{
			// The list is kept by reference, so NumItemsSelected is only a snapshot and can differ
			// from the list if it is changed later.
			ListSelectedImageItems = selectedImageItems;
			// A null list is allowed and means the selection was cleared with no new image; the
			// count is then 0.
			if (ListSelectedImageItems != null)
				NumItemsSelected = ListSelectedImageItems.Count;
			else
				NumItemsSelected = 0;
		}
	}
}
