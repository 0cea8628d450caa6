/*
 * Carries a new, empty context menu and the object that raised the event, so handlers can add
 * items to the menu before it is shown.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts
{
	public class ContextMenuOpenedEventArgs
	{
		private ContextMenu		myContextMenu;
		private readonly object myEventSource;
		public ContextMenuOpenedEventArgs(
			object				eventSource)
		{
			myContextMenu = new ContextMenu();
			myEventSource = eventSource;
		}
		public object EventSource => myEventSource;

		public ContextMenu ContextMenu => myContextMenu;

		/// <summary>
		/// Null items are skipped but still returned, so callers can pass the result of an optional
		/// item builder straight through.
		/// </summary>
		public MenuItem Add(MenuItem menuItem)
		{
			if (menuItem != null)
			{
				myContextMenu.MenuItems.Add(menuItem);
			}
			return menuItem;
		}
		public void Add(MenuItem[] menuItems)
		{
			foreach (MenuItem menuItem in menuItems)
			{
				Add(menuItem);
			}
		}
		/// <summary>
		/// Wraps the group in "-" separator items; with an empty array the result is just two
		/// adjacent separators.
		/// </summary>
		public void AddSeparated(MenuItem[] menuItems)
		{
			Add(new MenuItem("-"));
			Add(menuItems);
			Add(new MenuItem("-"));
		}
	}
}
