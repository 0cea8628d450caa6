using System;
using System.Collections;
using System.Windows.Forms;

namespace UtilityLibrary.Menus {

	/// <summary>
	/// A class that uses the categorized information of CategorizedMenuItems to present a hierarchical
	/// cascading menu.  Categories that have only one menu item will be displayed as only that menu item, and not the
	/// empty category menu item.
	/// </summary>
	public class CascadingMenuItemCategorizer : MenuItemCategorizer {
		object myCategorization;
		Hashtable myCategoryMenuItems = new Hashtable();
		ArrayList myUncategorizedMenuItems = new ArrayList();
		ArrayList myCategories = new ArrayList();

		public CascadingMenuItemCategorizer() {}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categorization">The string which denotes the categorization to use.</param>
		public CascadingMenuItemCategorizer (object categorization) {
			UseCategorization(categorization);
		}

		///<summary>
		///Sets the categorization this menu categorizer is to use to build its menus.
		///</summary>
		public void UseCategorization (object categorization) {
			myCategorization = categorization;
		}

		/// <summary>
		/// The placeholder's existing children and handler are discarded. Calling this twice with
		/// the same name lists the category twice in the output.
		/// </summary>
		public void UsePredefinedMenuItemForCategory (string categoryName,CategorizedMenuItem placeHolder) {
			myCategoryMenuItems[categoryName] = placeHolder;
			myCategories.Add(categoryName);
			placeHolder.MenuItems.Clear();
			placeHolder.EventHandler = null;
		}

		///<summary>
		///Adds the given menu item to the categorized menu.
		///</summary>
		public void Add (MenuItem menuItem) {
			if (menuItem == null) return;
			if (menuItem is CategorizedMenuItem) {
				CategorizedMenuItem cmItem = (CategorizedMenuItem)menuItem;
				string itemCategoryName = cmItem.GetCategoryName(myCategorization);
				// An item with no category for this categorization would be a null key, which the
				// Hashtable rejects, so it is listed with the uncategorized items.
				if (itemCategoryName == null) {
					myUncategorizedMenuItems.Add(menuItem);
					return;
				}
				if (!myCategoryMenuItems.ContainsKey(itemCategoryName)) {
					myCategoryMenuItems[itemCategoryName] = new CategorizedMenuItem(itemCategoryName);
					myCategories.Add(itemCategoryName);
				}
				(myCategoryMenuItems[itemCategoryName] as CategorizedMenuItem).MenuItems.Add(cmItem);
			} else {
				myUncategorizedMenuItems.Add(menuItem);
			}
		}

		///<summary>
		///Gets the array of MenuItems representing the menu items added to this categorizer categorized and cascaded according to their categorizations and names.
		///</summary>
		public MenuItem[] GetCategorized () {
			ArrayList list = new ArrayList();
			foreach (string category in myCategories) {
				CategorizedMenuItem catMenu = (CategorizedMenuItem)myCategoryMenuItems[category];
				// A category with no items stays visible but disabled, so a predefined placeholder
				// is not dropped.
				if (catMenu.MenuItems.Count == 0) {
					catMenu.EventHandler = null;
					catMenu.Enabled      = false;
				} else if (catMenu.MenuItems.Count == 1) {
					// With one item, the category entry takes over that item's text, handler and
					// enabled state, and the child is removed. So GetCategorized changes state and
					// is not meant to be called twice.
					CategorizedMenuItem itemMenu = (CategorizedMenuItem)catMenu.MenuItems[0];
					catMenu.Text         = itemMenu.Text;
					catMenu.EventHandler = itemMenu.EventHandler;
					catMenu.Enabled      = itemMenu.Enabled;
					catMenu.MenuItems.Clear();
				} else {
					catMenu.EventHandler = null;
					catMenu.Text         = category;
					catMenu.Enabled      = true;
					foreach (CategorizedMenuItem itemMenu in catMenu.MenuItems) {
						// Inside a submenu, items show their per-categorization name instead of
						// their constructed text.
						itemMenu.Text = itemMenu.GetMenuItemName(myCategorization);
					}
				}
				list.Add(catMenu);
			}

			foreach (MenuItem menuItem in myUncategorizedMenuItems) {
				list.Add(menuItem);
			}
			
			return (MenuItem[])list.ToArray(typeof(MenuItem));
		}
	}
}
