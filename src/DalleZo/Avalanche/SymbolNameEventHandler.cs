namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised with a symbol name whose original name was mapped to another one.
	/// </summary>
	public delegate void SymbolNameEventHandler(SymbolName symbolName);
}
