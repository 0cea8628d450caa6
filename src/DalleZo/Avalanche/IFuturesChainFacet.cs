namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that keeps the chain of futures contracts of a root up to date.
	/// </summary>
	public interface IFuturesChainFacet
	{
		/// <summary>
		/// The chain of the root; the caller disposes it.
		/// </summary>
		IFuturesChain GetFuturesChainFor(string root);
	}
}
