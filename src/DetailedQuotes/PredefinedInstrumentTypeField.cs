/*
 * Lists the predefined instrument categories with explicit values from zero to five, with Unknown
 * last.
 */
using Avalanche = DalleZo.Avalanche;

namespace DetailedQuotes
{
	#region Public Enums

	public enum PredefinedInstrumentTypeField
	{
		Futures = 0,
		Options = 1,
		Forex = 2,
		Platts = 3,
		Index = 4,
		Unknown = 5,
	}
	#endregion
}
