namespace DalleZo.Avalanche
{
	/// <summary>
	/// One hit of a symbol search: a root symbol on an exchange, from a data source. Its symbols
	/// (or, for forex, its rates) are fetched by a further search.
	/// </summary>
	public interface SymbolCategory
	{
		/// <summary>
		/// The name of the kit that found the category.
		/// </summary>
		string Kit { get; }

		string Exchange { get; }

		SymbolType SymbolType { get; }

		string Symbol { get; }

		string Desc { get; }

		string Source { get; }

		/// <summary>
		/// True when the category matched the query exactly.
		/// </summary>
		bool ExactMatch { get; }

		/// <summary>
		/// Starts the search for the symbols of the category; with unexpiredOnly, expired
		/// contracts are left out.
		/// </summary>
		LiveSymbolList GetSymbols(bool unexpiredOnly);

		LiveForexList GetForexes();
	}
}
