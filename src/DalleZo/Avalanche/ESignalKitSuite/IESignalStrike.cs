using System;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// The strike price of an option symbol, ready once it is known.
	/// </summary>
	public interface IESignalStrike : IDisposable
	{
		string Symbol { get; }
		double Value { get; }
		bool IsReady { get; }

		event EventHandler StatusChanged;
	}
}
