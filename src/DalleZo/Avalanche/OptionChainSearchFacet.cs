namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that lists the options on an underlyer.
	/// </summary>
	public interface OptionChainSearchFacet
	{
		/// <summary>
		/// Starts the search for the options on the underlyer named by the query. The caller
		/// releases the search with DecrementRefCount.
		/// </summary>
		LiveOptionChainSearch GetOptionChainSearchFor(string query);
	}
}
