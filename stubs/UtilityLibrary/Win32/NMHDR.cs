// Stand-in for UtilityLibrary.Win32.NMHDR: the header of a Win32 WM_NOTIFY message.
using System;
using System.Runtime.InteropServices;

namespace UtilityLibrary.Win32
{
	[StructLayout(LayoutKind.Sequential)]
	public struct NMHDR
	{
		public IntPtr hwndFrom;
		public IntPtr idFrom;
		public int code;
	}
}
