using System.Collections;
using System.Windows.Forms;

namespace UtilityLibrary.Menus {
	/// <summary>
	/// A class that organizes CategorizedMenuItems into groups and allows access to the menu items
	/// organized into a flat hierarchy.
	/// </summary>
	public abstract class SingleLevelMenuItemCategorizerBase : MenuItemCategorizer {
		protected object myCategorization;

		protected Hashtable myCategorizedMenuItems = new Hashtable();
		protected ArrayList myUncategorizedMenuItems = new ArrayList();
		protected ArrayList myCategories = new ArrayList();

		public SingleLevelMenuItemCategorizerBase() {}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categorization">The string which denotes the categorization to use.</param>
		public SingleLevelMenuItemCategorizerBase (object categorization) {
			UseCategorization(categorization);
		}

		///<summary>
		///Sets the categorization this menu categorizer is to use to build its menus.
		///</summary>
		public void UseCategorization (object categorization) {
			myCategorization = categorization;
		}

		/// <summary>
		/// Accepted for interface compatibility; predefined placeholders have no effect in
		/// single-level layouts.
		/// </summary>
		public void UsePredefinedMenuItemForCategory (string categoryName,CategorizedMenuItem placeHolder) {
		}

		///<summary>
		///Adds the given menu item to the categorized menu.
		///</summary>
		public void Add (MenuItem menuItem) {
			if (menuItem == null) return;
			if (menuItem is CategorizedMenuItem) {
				CategorizedMenuItem cmItem = (CategorizedMenuItem)menuItem;
				string itemCategoryName = cmItem.GetCategoryName(myCategorization);
				if (itemCategoryName == null) {
					myUncategorizedMenuItems.Add(menuItem);
					return;
				}
				// The category name is the Hashtable key, so a missing category (null) cannot be
				// stored here.
				if (!myCategorizedMenuItems.ContainsKey(itemCategoryName)) {
					myCategorizedMenuItems[itemCategoryName] = new ArrayList();
					myCategories.Add(itemCategoryName);
				}
				(myCategorizedMenuItems[itemCategoryName] as ArrayList).Add(cmItem);
			} else {
				// Plain MenuItems are kept separately and always laid out after all categories.
				myUncategorizedMenuItems.Add(menuItem);
			}
		}

		///<summary>
		///Gets the array of MenuItems representing the menu items added to this categorizer categorized and organized according to their categorizations and names.
		///</summary>
		public abstract MenuItem[] GetCategorized ();
	}
}
