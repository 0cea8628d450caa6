using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// Builds the menu items that offer a template's startup options.
	/// </summary>
	public static class StartupOptionUtility
	{
		/// <summary>
		/// One item per option, sub-options as sub-menus; choosing an item calls the handler with
		/// its option. With showShortcuts the options' shortcuts are shown and active. Returns null
		/// when the source offers no options, so that the caller can make the window at once.
		/// </summary>
		public static MenuItem[] GetStartupOptionMenuItems(IStartupOptionSource source,
			StartupOptionEventHandler handler, bool showShortcuts)
		{
			if (source == null)
			{
				return null;
			}
			IStartupOption[] options = source.GetStartupOptions();
			if (options == null || options.Length == 0)
			{
				return null;
			}
			return CreateMenuItems(options, handler, showShortcuts);
		}

		private static MenuItem[] CreateMenuItems(IStartupOption[] options, StartupOptionEventHandler handler,
			bool showShortcuts)
		{
			List<MenuItem> items = new List<MenuItem>();
			foreach (IStartupOption option in options)
			{
				if (option != null)
				{
					items.Add(CreateMenuItem(option, handler, showShortcuts));
				}
			}
			return items.ToArray();
		}

		private static MenuItem CreateMenuItem(IStartupOption option, StartupOptionEventHandler handler,
			bool showShortcuts)
		{
			IStartupMenuOption menuOption = option as IStartupMenuOption;
			if (menuOption != null && menuOption.MenuItem != null)
			{
				// The option's own item calls the handler itself when chosen.
				menuOption.StartupOptionEventHandler = handler;
				return menuOption.MenuItem;
			}

			if (option.Text == "-")
			{
				return new MenuItem("-");
			}

			IStartupOption[] subOptions = GetSubOptions(option);
			if (subOptions != null && subOptions.Length > 0)
			{
				return new MenuItem(option.Text, CreateMenuItems(subOptions, handler, showShortcuts));
			}

			IStartupOption chosen = option;
			MenuItem item = new MenuItem(option.Text, delegate(object sender, EventArgs e)
			{
				if (handler != null)
				{
					handler(chosen);
				}
			});
			item.Enabled = option.IsSelectable;
			if (showShortcuts && option.Shortcut != Shortcut.None)
			{
				item.Shortcut = option.Shortcut;
				item.ShowShortcut = true;
			}
			return item;
		}

		private static IStartupOption[] GetSubOptions(IStartupOption option)
		{
			SimpleStartupOption simple = option as SimpleStartupOption;
			if (simple != null)
			{
				return simple.SubOptions;
			}
			IStartupMenuOption menuOption = option as IStartupMenuOption;
			return (menuOption != null) ? menuOption.SubOptions : null;
		}
	}
}
