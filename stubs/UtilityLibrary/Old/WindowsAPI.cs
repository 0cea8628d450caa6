// Stand-in for UtilityLibrary.Old.WindowsAPI: the older name of the Win32 declarations, which
// callers importing UtilityLibrary.Old reach; everything is inherited from UtilityLibrary.Win32.
namespace UtilityLibrary.Old
{
	public class WindowsAPI : UtilityLibrary.Win32.WindowsAPI
	{
	}
}
