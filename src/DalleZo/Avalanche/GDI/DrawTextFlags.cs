using System;

namespace DalleZo.Avalanche.GDI
{
	/// <summary>
	/// Format flags for GdiAPI.DrawText; the values are the Win32 DT_* constants and combine
	/// bitwise.
	/// </summary>
	[Flags]
	public enum DrawTextFlags : uint
	{
		DT_TOP = 0x00000000,
		DT_LEFT = 0x00000000,
		DT_CENTER = 0x00000001,
		DT_RIGHT = 0x00000002,
		DT_VCENTER = 0x00000004,
		DT_BOTTOM = 0x00000008,
		DT_WORDBREAK = 0x00000010,
		DT_SINGLELINE = 0x00000020,
		DT_CALCRECT = 0x00000400,
		DT_NOPREFIX = 0x00000800,
		DT_END_ELLIPSIS = 0x00008000
	}
}
