/*
 * Declares sequential-layout copies of Win32 list-view, custom-draw and non-client sizing
 * structures so message parameters can be marshaled to and from native memory. Field order and
 * field sizes fix the native layout, so moving or resizing a field shifts every later offset.
 * Several structs put NMHDR or NMCUSTOMDRAW first, so one notification pointer can be read as the
 * header first and then as the larger struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Raldanex.Windows.Forms.Native
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct LVCOLUMNW
	{
		public LVCF mask;
		public LVCFMT fmt;
		public int cx;
		/// <summary>
		/// Marshaled as a pointer to a UTF-16 string, so it occupies one pointer slot in the
		/// layout.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)] public string pszText;
		public int cchTextMax;
		public int iSubItem;
		public int iImage;
		public int iOrder;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct LVDISPINFOW
	{
		public NMHDR hdr;
		public LVITEMW item;
	}


	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct NCCALCSIZE_PARAMS
	{
		public RECT rgrc1;
		public RECT rgrc2;
		public RECT rgrc3;
		public IntPtr lppos;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct NMCUSTOMDRAW
	{
		public NMHDR nmcd;
		public int dwDrawStage;
		public IntPtr hdc;
		public RECT rc;
		public IntPtr dwItemSpec;
		public int uItemState;
		public IntPtr lItemlParam;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct NMLVCUSTOMDRAW
	{
		public NMCUSTOMDRAW nmcd;
		public int clrText;
		public int clrTextBk;
		public int iSubItem;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct NMHDR
	{
		public IntPtr hwndFrom;
		/// <summary>
		/// UIntPtr keeps idFrom pointer-sized, so code lands at the right offset in both 32-bit and
		/// 64-bit processes.
		/// </summary>
		public UIntPtr idFrom;
		public uint code;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct NMLISTVIEW
	{
		public NMHDR hdr;
		public int iItem;
		public int iSubItem;
		public LVIS uNewState;
		public LVIS uOldState;
		public uint uChanged;
		public POINT ptAction;
		public IntPtr lParam;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct POINT
	{
		public int x;
		public int y;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct LVITEMW
	{
		public LVIF mask;
		public int iItem;
		public int iSubItem;
		public LVIS state;
		public LVIS stateMask;
		[MarshalAs(UnmanagedType.LPWStr)] public string pszText;
		public int cchTextMax;
		public int iImage;
		public IntPtr lParam;
		public int iIndent;
	}

	/// <summary>
	/// Holds no strings, so it needs no CharSet; four ints, 16 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
}
