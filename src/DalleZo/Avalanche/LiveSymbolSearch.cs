using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// A symbol search in progress. Hits holds the categories found once the status is Ok.
	/// </summary>
	public interface LiveSymbolSearch : RefCounted, StatusSource
	{
		SymbolCategory[] Hits { get; }

		/// <summary>
		/// True when the search looks for forex rates rather than symbols.
		/// </summary>
		bool ForForex { get; }

		bool ByExchange { get; }

		bool ByDescription { get; }

		void CancelSearch();
	}
}
