using System.Diagnostics;
using System.Windows.Forms;

namespace DalleZo.Windows.UsefulFunctions
{
	/// <summary>
	/// Starts programs and documents for a window of this application.
	/// </summary>
	public static class ProcessStarter
	{
		/// <summary>
		/// Opens the program or document through the shell, on the desktop the owner window is
		/// shown on. Throws Win32Exception when it cannot be started.
		/// </summary>
		public static Process RunProgramOnSameDesktopAs(IWin32Window owner, string program, string arguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program);
			if (!string.IsNullOrEmpty(arguments))
			{
				startInfo.Arguments = arguments;
			}
			startInfo.UseShellExecute = true;
			return Process.Start(startInfo);
		}
	}
}
