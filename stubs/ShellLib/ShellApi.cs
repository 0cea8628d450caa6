// Stand-in for ShellLib's ShellApi: the Win32 combo box query that finds a combo's edit field.
using System;
using System.Runtime.InteropServices;

namespace ShellLib
{
	/// <summary>
	/// Win32 calls used to reach a combo box's edit field.
	/// </summary>
	public static class ShellApi
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// The Win32 COMBOBOXINFO layout; set cbSize before the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ComboBoxInfo
		{
			public int cbSize;
			public RECT rcItem;
			public RECT rcButton;
			public int stateButton;
			public IntPtr hwndCombo;
			public IntPtr hwndEdit;
			public IntPtr hwndList;
		}

		[DllImport("user32.dll", EntryPoint = "GetComboBoxInfo")]
		private static extern bool NativeGetComboBoxInfo(IntPtr hwndCombo, ref ComboBoxInfo info);

		/// <summary>
		/// Fills info for the combo box; false where there is no Win32 window manager (Mono on
		/// Linux), as the native call would.
		/// </summary>
		public static bool GetComboBoxInfo(IntPtr hwndCombo, ref ComboBoxInfo info)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return false;
			return NativeGetComboBoxInfo(hwndCombo, ref info);
		}
	}
}
