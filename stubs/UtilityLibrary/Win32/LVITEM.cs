// Stand-in for UtilityLibrary.Win32.LVITEM: the Win32 list-view item structure.
using System;
using System.Runtime.InteropServices;

namespace UtilityLibrary.Win32
{
	[StructLayout(LayoutKind.Sequential)]
	public struct LVITEM
	{
		public uint mask;
		public int iItem;
		public int iSubItem;
		public uint state;
		public uint stateMask;
		public IntPtr pszText;
		public int cchTextMax;
		public int iImage;
		public IntPtr lParam;
		public int iIndent;
	}
}
