using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Asks the owner of a chart or table for the context-menu items to put at the given position.
	/// </summary>
	public delegate MenuItem[] GetMenuItemsFunction(object sender, EMenuItemsPosition itemsPosition);
}
