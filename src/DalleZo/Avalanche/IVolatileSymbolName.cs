using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// A symbol name that stands for another one and whose resolution can change over time (for
	/// example the nearest futures contract). Changed is raised each time the resolution changes.
	/// </summary>
	public interface IVolatileSymbolName : IDisposable
	{
		/// <summary>
		/// The name as the user gave it.
		/// </summary>
		string OriginalSymbolName { get; }

		/// <summary>
		/// The name it currently resolves to; valid when IsReady.
		/// </summary>
		string SymbolName { get; }

		bool IsReady { get; }

		bool IsError { get; }

		event EventHandler Changed;
	}
}
