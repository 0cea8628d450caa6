namespace DalleZo.Avalanche
{
	/// <summary>
	/// An option found by an instrument search, with its series and its underlyer.
	/// </summary>
	public interface SearchedOptionInstrument : SearchedInstrument
	{
		bool IsPut { get; }

		bool IsCall { get; }

		int Month { get; }

		int Year { get; }

		/// <summary>
		/// The strike as the raw integer the feed sends.
		/// </summary>
		int Strike { get; }

		string Underlyer { get; }
	}
}
