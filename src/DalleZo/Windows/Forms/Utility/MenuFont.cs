using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// The system menu font, used by grids, editors and popups so they read like the menus.
	/// Controls given the font through ImbueInto follow it when the system setting changes.
	/// </summary>
	public static class MenuFont
	{
		private static Font ourInstance;
		private static List<WeakReference> ourImbuedControls = new List<WeakReference>();

		/// <summary>
		/// The current menu font.
		/// </summary>
		public static Font Instance
		{
			get
			{
				if (ourInstance == null)
				{
					ourInstance = SystemInformation.MenuFont;
				}
				return ourInstance;
			}
		}

		/// <summary>
		/// Gives the control the menu font and remembers it, so that ApplyIfChanged updates it.
		/// </summary>
		public static void ImbueInto(Control control)
		{
			control.Font = Instance;
			ourImbuedControls.Add(new WeakReference(control));
		}

		/// <summary>
		/// Reads the system menu font again, after a settings change; when it differs, every live
		/// imbued control gets the new font. Returns whether it changed.
		/// </summary>
		public static bool ApplyIfChanged()
		{
			Font current = SystemInformation.MenuFont;
			if (ourInstance != null && ourInstance.Equals(current))
			{
				return false;
			}
			ourInstance = current;

			List<WeakReference> alive = new List<WeakReference>();
			foreach (WeakReference reference in ourImbuedControls)
			{
				Control control = reference.Target as Control;
				if (control != null && !control.IsDisposed)
				{
					control.Font = current;
					alive.Add(reference);
				}
			}
			ourImbuedControls = alive;
			return true;
		}
	}
}
