namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Marks a form template that contributes items to the pop-up menus PopUpMenuManager builds
	/// for queries about several symbols at once.
	/// </summary>
	public interface IMenuMultiHandlerBase
	{
	}
}
