namespace DalleZo.Avalanche
{
	/// <summary>
	/// An instrument found by an instrument search. Options come as SearchedOptionInstrument.
	/// </summary>
	public interface SearchedInstrument
	{
		string Symbol { get; }

		InstrumentType InstrumentType { get; }
	}
}
