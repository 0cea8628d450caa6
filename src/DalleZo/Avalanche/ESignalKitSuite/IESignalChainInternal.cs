using System;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// A futures or option chain as the kit holds it: its items once ready, or the error that
	/// stopped it, with events when either changes.
	/// </summary>
	public interface IESignalChainInternal : IDisposable
	{
		string Root { get; }
		int Count { get; }
		bool IsReady { get; }
		bool IsError { get; }
		string ErrorMessage { get; }

		ESignalChainItemInternal GetItemAt(int index);

		event EventHandler ChainStatusChanged;
		event EventHandler ChainContentsChanged;
	}
}
