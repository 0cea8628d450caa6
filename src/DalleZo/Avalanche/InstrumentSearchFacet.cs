namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that lists the instruments (futures, options, ...) of a root.
	/// </summary>
	public interface InstrumentSearchFacet
	{
		/// <summary>
		/// Starts the search for the instruments of the root. The caller releases the search with
		/// DecrementRefCount.
		/// </summary>
		LiveInstrumentSearch GetInstrumentSearchFor(string query);
	}
}
