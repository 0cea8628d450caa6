namespace DalleZo.Avalanche
{
	/// <summary>
	/// One option of an option chain.
	/// </summary>
	public interface IOptionChainItem
	{
		string Symbol { get; }

		string Underlying { get; }

		/// <summary>
		/// The month and year of the series as one string.
		/// </summary>
		string MY { get; }

		double StrikePrice { get; }

		bool IsCall { get; }
	}
}
