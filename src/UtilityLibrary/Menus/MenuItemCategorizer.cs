using System.Windows.Forms;

namespace UtilityLibrary.Menus {
	/// <summary>
	/// Collects menu items, some of them CategorizedMenuItems, and lays them out by the category
	/// each has under the chosen categorization. The implementations differ only in layout:
	/// cascading submenus, separated groups or columns.
	/// </summary>
	public interface MenuItemCategorizer {
		///<summary>
		///Uses the given item as the entry for the named category instead of a new one.
		///</summary>
		void UsePredefinedMenuItemForCategory (string categoryName, CategorizedMenuItem placeHolder);

		///<summary>
		///Adds a menu item; items that are not CategorizedMenuItems come after all categories.
		///</summary>
		void Add (MenuItem menuItem);

		///<summary>
		///Gets the added items laid out by category.
		///</summary>
		MenuItem[] GetCategorized ();
	}
}
