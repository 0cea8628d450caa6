namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Marks a form template that contributes items to the pop-up menus PopUpMenuManager builds
	/// for queries about one chart source expression that has a default field.
	/// </summary>
	public interface IMenuSingleChartSourceWithDefaultFieldHandlerBase
	{
	}
}
