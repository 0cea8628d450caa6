namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that looks symbols up. A search answers with categories (a root on an
	/// exchange), each of which lists its symbols or forex rates on demand. A kit may add searches
	/// of its own, each shown as a control and known by its designator.
	/// </summary>
	public interface SymbolSearchFacet
	{
		/// <summary>
		/// Starts a search of the given type for the query. The caller releases the search with
		/// DecrementRefCount.
		/// </summary>
		LiveSymbolSearch GetSymbolSearchFor(char searchType, string query, bool hideSessions);

		/// <summary>
		/// The designators of the kit's additional searches; empty when it has none.
		/// </summary>
		string[] GetAdditionalSearchDesignators();

		/// <summary>
		/// The additional search known by the designator, or null when the kit has none by that
		/// name.
		/// </summary>
		AdditionalSearch GetAdditionalSearch(string designator);
	}
}
