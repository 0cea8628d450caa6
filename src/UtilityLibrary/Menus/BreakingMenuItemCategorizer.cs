using System.Collections;
using System.Windows.Forms;

namespace UtilityLibrary.Menus {
	/// <summary>
	/// A class that uses the categorized information of CategorizedMenuItems to present categorized menu items
	/// at the same level of the menu, in a consecutive order, with each category preceded by a seperator.
	/// </summary>
	public class BreakingMenuItemCategorizer : SingleLevelMenuItemCategorizerBase {
		public BreakingMenuItemCategorizer() {}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categorization">The string which denotes the categorization to use.</param>
		public BreakingMenuItemCategorizer (object categorization) : base(categorization) {}

		public override MenuItem[] GetCategorized() {
			ArrayList list = new ArrayList();
			foreach (string category in myCategories) {
				ArrayList categoryList = (ArrayList)myCategorizedMenuItems[category];
				// No separator goes before the first group, so the menu never begins with one.
				if (list.Count != 0) list.Add(new MenuItem("-"));
				foreach (MenuItem menuItem in categoryList) {
					list.Add(menuItem);
				}
			}
			
			if (myUncategorizedMenuItems.Count > 0) {
				// Always added here because at least one category precedes it; with no categories
				// the menu would begin with a separator.
				list.Add(new MenuItem("-"));
				foreach (MenuItem menuItem in myUncategorizedMenuItems) {
					list.Add(menuItem);
				}
			}
			
			return (MenuItem[])list.ToArray(typeof(MenuItem));
		}
	}
}
