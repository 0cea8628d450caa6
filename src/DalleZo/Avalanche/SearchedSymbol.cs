namespace DalleZo.Avalanche
{
	/// <summary>
	/// A symbol found by a symbol search.
	/// </summary>
	public interface SearchedSymbol
	{
		string Kit { get; }

		string Exchange { get; }

		SymbolType SymbolType { get; }

		string Symbol { get; }

		/// <summary>
		/// The forward (contract month) of the symbol, where it has one.
		/// </summary>
		string Forward { get; }

		string Desc { get; }

		string Source { get; }

		/// <summary>
		/// True when the symbol matched the query exactly.
		/// </summary>
		bool Match { get; }
	}
}
