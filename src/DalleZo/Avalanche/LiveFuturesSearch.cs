using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// A futures search in progress. Hits holds the contracts once the status is Ok.
	/// </summary>
	public interface LiveFuturesSearch : RefCounted, StatusSource
	{
		string Root { get; }

		SearchedFutures[] Hits { get; }

		void CancelSearch();
	}
}
