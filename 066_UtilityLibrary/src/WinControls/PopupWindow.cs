using System;
using System.Windows.Forms;

namespace UtilityLibrary.WinControls
{
	/// <summary>
	/// A borderless drop-down window showing one control, filling it whatever its size.
	/// </summary>
	public class PopupWindow : ToolStripDropDown
	{
		private ToolStripControlHost myHost;

		public PopupWindow(Control content)
		{
			myHost = new ToolStripControlHost(content);
			myHost.AutoSize = false;
			myHost.Margin = Padding.Empty;
			myHost.Padding = Padding.Empty;
			Padding = Padding.Empty;
			AutoSize = false;
			Items.Add(myHost);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (myHost != null)
			{
				myHost.Size = ClientSize;
			}
		}
	}
}
