namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that tells whether a symbol is one of the kit's own, so that a multikit
	/// can route the symbol to it.
	/// </summary>
	public interface SymbolContainmentFacet
	{
		/// <summary>
		/// Starts the query for the symbol. The caller releases it with DecrementRefCount.
		/// </summary>
		SymbolBelongsTo SymbolBelongsTo(SymbolName symbol);
	}
}
