using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// An option chain search in progress. Hits holds the options once the status is Ok.
	/// </summary>
	public interface LiveOptionChainSearch : RefCounted, StatusSource
	{
		SearchedOption[] Hits { get; }

		/// <summary>
		/// The symbol of the underlyer the options are on.
		/// </summary>
		string UnderlyerSymbol { get; }

		void CancelSearch();
	}
}
