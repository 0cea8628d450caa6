namespace DalleZo.Avalanche
{
	/// <summary>
	/// Marks a form that takes part in symbol linking; AvalancheFormBase then draws the link
	/// indicator in its caption and offers the link menu.
	/// </summary>
	public interface ISymbolLinkClient
	{
	}
}
