namespace DalleZo.Avalanche
{
	/// <summary>
	/// Sends a symbol chosen in a grid to the windows linked to it. Returns true when the link
	/// was handled, so that the grid does nothing more with the click.
	/// </summary>
	public delegate bool SendSymbolLinkDelegateType(string symbol, bool doubleClick, bool altPressed, bool forced);
}
