using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// The bounds a main window has in the Normal state, whatever state it is in now.
	/// </summary>
	public class RestoredWindowPosition
	{
		public static Rectangle Get(Form form)
		{
			return form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
		}

		/// <summary>
		/// A maximized or minimized window gets the bounds for when it is restored and keeps its
		/// state.
		/// </summary>
		public static void Set(Form form, Rectangle bounds)
		{
			FormWindowState state = form.WindowState;
			if (state != FormWindowState.Normal)
			{
				form.WindowState = FormWindowState.Normal;
			}
			form.StartPosition = FormStartPosition.Manual;
			form.Bounds = bounds;
			if (state != FormWindowState.Normal)
			{
				form.WindowState = state;
			}
		}
	}
}
