// Stand-in for the UtilityLibrary Win32 message constants used by its controls' message filters.
namespace UtilityLibrary.General
{
	public static class API
	{
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int WM_RBUTTONDOWN = 0x0204;
		public const int WM_NCLBUTTONDOWN = 0x00A1;
	}
}
