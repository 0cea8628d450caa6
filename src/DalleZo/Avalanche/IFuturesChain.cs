using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The futures contracts of a root, as a live list. StatusChanged is raised when the chain
	/// becomes ready, fails, or its contracts change.
	/// </summary>
	public interface IFuturesChain : IDisposable
	{
		string Root { get; }

		int Count { get; }

		IFuturesChainItem this[int index] { get; }

		bool IsReady { get; }

		bool IsError { get; }

		string ErrorMessage { get; }

		event EventHandler StatusChanged;
	}
}
