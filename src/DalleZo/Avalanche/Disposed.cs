using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised by an IDisposeSignal when obj is disposed.
	/// </summary>
	public delegate void Disposed(IDisposable obj);
}
