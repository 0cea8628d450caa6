using System;

namespace DalleZo.Avalanche.BlackScholes
{
	/// <summary>
	/// Underlier kind passed to the calculation record; equity options map to Futures.
	/// </summary>
	public enum EUnderlierInstrumentType
	{
		Undefined = 0,
		Index = 1,
		Futures = 2,
		YieldBasedFutures = 3,
		// Names the option source uses for the same kinds
		UNKNOWN = Undefined,
		INDEX = Index,
		STOCK = Futures,
		CONTIR = YieldBasedFutures,
		EquityOrFutureOption = Futures,
		YieldBasedFutureOption = YieldBasedFutures,
		IndexOption = Index
	};
}
