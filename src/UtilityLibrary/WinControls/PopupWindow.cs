using System;
using System.Reflection;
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

		/// <summary>
		/// Mono makes a shown drop-down the keyboard capture, so the keys typed in the box that
		/// owns the list would all go to the list; off Windows the capture is let go.
		/// </summary>
		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				typeof(ToolStrip).GetProperty("KeyboardActive", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, false, null);
		}
	}
}
