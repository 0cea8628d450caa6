namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that knows the trading calendar of a symbol.
	/// </summary>
	public interface IWorkdayCheckerFacet
	{
		/// <summary>
		/// The calendar of the symbol; the caller disposes it.
		/// </summary>
		IWorkdayChecker GetWorkdayCheckerFor(SymbolName symbolName);
	}
}
