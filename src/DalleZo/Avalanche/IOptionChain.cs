using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The options of a root, as a live list. StatusChanged is raised when the chain becomes
	/// ready, fails, or its options change.
	/// </summary>
	public interface IOptionChain : IDisposable
	{
		int Count { get; }

		IOptionChainItem this[int index] { get; }

		bool IsReady { get; }

		bool IsError { get; }

		event EventHandler StatusChanged;
	}
}
