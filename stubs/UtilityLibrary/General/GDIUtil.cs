// Stand-in for UtilityLibrary.General.GDIUtil: where a form stands in the desktop's z-order.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace UtilityLibrary.General
{
	public static class GDIUtil
	{
		private const uint GW_HWNDPREV = 3;

		/// <summary>
		/// How many top-level windows lie above the form: 0 for the topmost. Where the Win32 window
		/// list cannot be read, the active form counts as topmost and the other open forms follow
		/// in reverse opening order.
		/// </summary>
		public static int GetFormZOrderDepth(Form form)
		{
			try
			{
				int depth = 0;
				IntPtr hWnd = GetWindow(form.Handle, GW_HWNDPREV);
				while (hWnd != IntPtr.Zero)
				{
					depth++;
					hWnd = GetWindow(hWnd, GW_HWNDPREV);
				}
				return depth;
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}

			if (form == Form.ActiveForm)
			{
				return 0;
			}
			int index = 0;
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
			{
				Form openForm = Application.OpenForms[i];
				if (openForm == Form.ActiveForm)
				{
					continue;
				}
				index++;
				if (openForm == form)
				{
					return index;
				}
			}
			return index + 1;
		}

		[DllImport("user32.dll")]
		private static extern IntPtr GetWindow(IntPtr hWnd, uint command);
	}
}
