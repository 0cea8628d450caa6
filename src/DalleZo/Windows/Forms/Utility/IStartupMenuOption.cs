using System;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A startup option that brings its own menu item; the host hands it the handler to call when
	/// the item is chosen.
	/// </summary>
	public interface IStartupMenuOption : IStartupOption, IDisposable
	{
		MenuItem MenuItem { get; }

		IStartupOption[] SubOptions { get; }

		StartupOptionEventHandler StartupOptionEventHandler { get; set; }
	}
}
