/*
 * Mirrors the Win32 TRACKMOUSEEVENT structure; cbSize must hold its marshaled size before use.
 */
using System;
using System.Runtime.InteropServices;

namespace Raldanex.Windows.Forms.Native
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct TRACKMOUSEEVENT
	{
		public int cbSize;
		public TME dwFlags;
		public IntPtr hwndTrack;
		public int dwHoverTime;
	}
}
