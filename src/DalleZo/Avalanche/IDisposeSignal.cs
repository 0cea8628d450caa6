namespace DalleZo.Avalanche
{
	/// <summary>
	/// An object that tells when it is disposed, so that whoever watches it can let it go.
	/// </summary>
	public interface IDisposeSignal
	{
		event Disposed Disposed;
	}
}
