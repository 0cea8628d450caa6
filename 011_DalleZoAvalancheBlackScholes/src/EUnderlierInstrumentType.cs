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
		YieldBasedFutures = 3
	};
}
