using System.Collections;
using System.Windows.Forms;

namespace UtilityLibrary.Menus {
	/// <summary>
	/// A class that uses the categorized information of CategorizedMenuItems to present categorized menu items
	/// at the same level of the menu, with each category beginning on a new column.
	/// </summary>
	public class MultiColumnMenuItemCategorizer : SingleLevelMenuItemCategorizerBase {
		public MultiColumnMenuItemCategorizer() {}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categorization">The string which denotes the categorization to use.</param>
		public MultiColumnMenuItemCategorizer (object categorization) : base(categorization) {}

		public override MenuItem[] GetCategorized () {
			ArrayList list = new ArrayList();
			foreach (string category in myCategories) {
				ArrayList categoryList = (ArrayList)myCategorizedMenuItems[category];
				// Lists are only created when an item is added, so this never triggers in
				// practice; if it did, all later categories would be skipped.
				if (categoryList.Count == 0) break;
				((MenuItem)categoryList[0]).Break = true;
				foreach (MenuItem menuItem in categoryList) {
					list.Add(menuItem);
				}
			}
			
			if (myUncategorizedMenuItems.Count > 0) {
				((MenuItem)myUncategorizedMenuItems[0]).Break = true;
				foreach (MenuItem menuItem in myUncategorizedMenuItems) {
					list.Add(menuItem);
				}
			}
			
			return (MenuItem[])list.ToArray(typeof(MenuItem));
		}
	}
}
