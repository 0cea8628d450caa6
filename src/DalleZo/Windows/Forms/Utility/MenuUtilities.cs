namespace DalleZo.Windows.Forms.Utility
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Provides common utility for Menus.
	/// </summary>
	public class MenuUtilities
	{
		/// <summary>
		/// Disposes and Clears any pre-existing Menu Items in the menu
		/// </summary>
		public static void DisposeAndClearMenuItems(Menu menu)
		{
			// Dispose and Clear any pre-existing Menu Items 
			int itemCount = menu.MenuItems.Count;
			if (itemCount > 0)
			{
				MenuItem[] oldItems = new MenuItem[menu.MenuItems.Count];
              
				// The menu must not be null. Items are copied out and the menu is cleared before
				// any item is disposed, so disposal never runs while the live collection is being
				// enumerated.
				menu.MenuItems.CopyTo(oldItems, 0);
				menu.MenuItems.Clear();

				foreach (MenuItem item in oldItems)
				{
					item.Dispose();
				}
			}
		}

		/// <summary>
		/// Replaces the Menu Items in the given Menu with the given MenuItems
		/// </summary>
		public static void ReplaceMenuItems(Menu menu, MenuItem[] newMenuItems)
		{
			// Dispose and Clear any pre-existing Menu Items 
			DisposeAndClearMenuItems(menu);

			// Add the new Menu Items
			menu.MenuItems.AddRange(newMenuItems);
		}
	}
}
