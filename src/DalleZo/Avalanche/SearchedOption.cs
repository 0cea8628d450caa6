namespace DalleZo.Avalanche
{
	/// <summary>
	/// An option found by an option chain search.
	/// </summary>
	public interface SearchedOption
	{
		string Symbol { get; }

		double StrikePrice { get; }

		bool IsPut { get; }

		bool IsCall { get; }
	}
}
