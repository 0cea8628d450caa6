using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// Stops a control from repainting while it lives, so that a series of changes shows at once
	/// when it is disposed, which repaints the control and its children.
	/// </summary>
	public class PaintingProhibitor : IDisposable
	{
		private const int WM_SETREDRAW = 0x000B;

		private Control myControl;

		public PaintingProhibitor(Control control)
		{
			myControl = control;
			if (myControl != null && myControl.IsHandleCreated)
			{
				SetRedraw(false);
			}
			else
			{
				myControl = null;
			}
		}

		public void Dispose()
		{
			if (myControl == null)
			{
				return;
			}
			if (!myControl.IsDisposed && myControl.IsHandleCreated)
			{
				SetRedraw(true);
				myControl.Refresh();
			}
			myControl = null;
		}

		private void SetRedraw(bool redraw)
		{
			try
			{
				SendMessage(myControl.Handle, WM_SETREDRAW, redraw ? 1 : 0, 0);
			}
			catch (EntryPointNotFoundException)
			{
				// Without the native call the control simply keeps painting.
			}
			catch (DllNotFoundException)
			{
			}
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
	}
}
