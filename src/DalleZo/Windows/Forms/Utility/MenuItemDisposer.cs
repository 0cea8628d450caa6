namespace DalleZo.Windows.Forms.Utility
{
	using System;
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// MenuItem, created as part of control construction and added to the control's context menu may need to be disposed when the control is disposed.
	/// This class defines the methods that allow the consistent handling of such item creation/disposal. In the most general case
	/// a control will implement a constructor as follows:
	/// 
	/// <code>
	///		myMenuItemDisposer = new MenuItemDisposer();
	///		myContextMenu.MenuItems.Clear();
	///		myContextMenu.MenuItems.AddRange(
	///			myMenuItemDisposer.Replace(new MenuItem[] { li_pause, li_followProcess, li_followThread }));
	/// </code>
	/// and dispose of the MenuItemDisposer when the control is disposed.
	/// </summary>
	public class MenuItemDisposer : CollectionBase, IDisposable
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public MenuItemDisposer()
		{
		}

		/// <summary>
		/// Disposes of all menu items in the list.
		/// </summary>
		public void Dispose()
		{
			// Disposes every tracked item and empties the list; calling it again is harmless
			// because the list is already empty.
			DisposeMenuItems();
		}

		#region addition and removal of items to be disposed
		/// <summary>
		/// Adds a menu item to the list of items to be disposed.
		/// </summary>
		/// <param name="menuItem">The item to be disposed.</param>
		public void Add(MenuItem menuItem)
		{
			// don't add if already added
			if((menuItem != null) && (!List.Contains(menuItem)))
			{
				List.Add(menuItem);
				// The handler lets an item that is disposed elsewhere drop itself from the list,
				// so it is not disposed a second time here; Remove unhooks it again.
				menuItem.Disposed += new EventHandler(this.MenuItem_Disposed);
			}
		}

		/// <summary>
		/// Adds a set of menu items to the list of items to be disposed.
		/// </summary>
		/// <param name="menuItems">The items to be disposed.</param>
		public void AddRange(MenuItem[] menuItems)
		{
			if(menuItems != null)
			{
				foreach(MenuItem menuItem in menuItems)
				{
					this.Add(menuItem);
				}
			}
		}
		#endregion

		#region removing an item from disposal list
		/// <summary>
		/// Removes a menu item from the list of disposable items.
		/// </summary>
		/// <param name="menuItem">The item to remove from the disposable list.</param>
		public void Remove(MenuItem menuItem)
		{
			// ignore request to remove a non-existent item.
			if((menuItem != null) && (List.Contains(menuItem)))
			{
				List.Remove(menuItem);
				menuItem.Disposed -= new EventHandler(this.MenuItem_Disposed);
			}
		}
		#endregion

		#region disposal support
		/// <summary>
		/// Disposes of menu items in the list and clears the list.
		/// </summary>
		public void DisposeMenuItems()
		{
			// this code should never throw as it is invoked as part of disposal, and hence
			// protects further destruction from failure.
			try
			{
				foreach(object item in List)
				{
					MenuItem menuItem = item as MenuItem; // catch bad types

					// orphan if it gets an item; since we're going to dispose it.
					if(menuItem != null)
					{
						// Unhook before disposing. Otherwise the Disposed event would call Remove
						// and change List during the foreach, the enumeration would throw, and the
						// catch would leave the remaining items undisposed.
						menuItem.Disposed -= new EventHandler(this.MenuItem_Disposed);
						menuItem.Dispose();
					}
				}
			}
			catch
			{
				// do nothing if anything failed trying to dispose of menu items.
			}

			// Clear runs even if disposal failed partway, so the list is always empty afterwards,
			// though items after the failing one were never disposed.
			List.Clear();
		}
		#endregion

		/// <summary>
		/// Sets a menuItem to be the only one to be disposed, disposing and removing the previous items.
		/// </summary>
		/// <param name="menuItem">The item to be replaced.</param>
		/// <returns>The newly set item.</returns>
		public MenuItem Replace(MenuItem menuItem)
		{
			// Only items tracked here are disposed, not the menu's own items. Callers still clear
			// the menu themselves, as the class example shows.
			DisposeMenuItems();
			Add(menuItem);
			return menuItem;
		}

		/// <summary>
		/// Sets an array of menu items to be the only ones disposed, disposing and removing the previous items.
		/// </summary>
		/// <param name="menuItems">The items to be replaced.</param>
		/// <returns>The set of items added.</returns>
		public MenuItem[] Replace(MenuItem[] menuItems)
		{
			DisposeMenuItems();
			AddRange(menuItems);
			return menuItems;
		}

		#region delegates
		/// <summary>
		/// delegate to remove a disposed menu item from disposal list.
		/// </summary>
		/// <param name="sender">Object that caused the event that triggered the delegate.</param>
		/// <param name="args">additional event arguments.</param>
		private void MenuItem_Disposed(object sender, EventArgs args)
		{
			// A sender that is not a MenuItem becomes null, which Remove ignores.
			Remove(sender as MenuItem);
		}
		#endregion
	}
}
