namespace DalleZo.Avalanche.Toolbars
{
	using DalleZo.Utility;
	using LorleZo;
	
	/// <summary>
	/// This class represents a predefined toolbar that can be instantiated on a top-level window.
	/// </summary>
	public interface IToolbarDefiner
	{
		/// <summary>
		/// Returns predefined toolbar slot names.
		/// </summary>
		/// <returns></returns>
		string[] DefinedToolbarSlotNames();

		/// <summary>
		/// Gets the defined toolbar names
		/// </summary>
		/// <returns></returns>
		ToolbarInfo[] DefinedToolbars();

		/// <summary>
		/// Returns a toolbar slot name for a toolbar.
		/// </summary>
		/// <param name="slotName"></param>
		/// <returns></returns>
		string GetToolbarNameForSlot(string slotName);

		/// <summary>
		/// Returns predefined toolbar item group names.
		/// </summary>
		/// <returns></returns>
		ToolbarItemGroupInfo[] DefinedToolbarItemGroups();

		/// <summary>
		/// Returns a new ControlledToolbarItem for a given itemName or a null reference if the itemName is unknown.
		/// </summary>
		/// <param name="itemName"></param>
		/// <returns></returns>
		ControlledToolbarItem CreateToolbarItem(string itemName);

		/// <summary>
		/// Returns a new IToolbarItemController for a given itemName or a null reference if the itemName is unknown.
		/// </summary>
		/// <param name="itemName"></param>
		/// <returns></returns>
		IToolbarItemController CreateToolbarItemController(string itemName);
	}
}
