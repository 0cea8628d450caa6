namespace DalleZo.Avalanche
{
	/// <summary>
	/// A futures contract found by a futures search: its symbol, its root and its delivery month.
	/// </summary>
	public interface SearchedFutures
	{
		string Symbol { get; }

		string Root { get; }

		int Month { get; }

		int Year { get; }
	}
}
