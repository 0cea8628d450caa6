namespace DalleZo.Avalanche
{
	/// <summary>
	/// An option on a futures contract found by an option chain search, with the month and year
	/// of the series it belongs to.
	/// </summary>
	public interface SearchedFutureOption : SearchedOption
	{
		/// <summary>
		/// The month and year of the series as one string.
		/// </summary>
		string MY { get; }
	}
}
