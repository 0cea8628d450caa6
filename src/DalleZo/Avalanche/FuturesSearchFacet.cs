namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that lists the futures contracts of a root.
	/// </summary>
	public interface FuturesSearchFacet
	{
		/// <summary>
		/// Starts the search for the contracts of the root. The caller releases the search with
		/// DecrementRefCount.
		/// </summary>
		LiveFuturesSearch GetFuturesSearchFor(string root);
	}
}
