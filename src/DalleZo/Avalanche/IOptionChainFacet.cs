namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that keeps the chain of options of a root up to date.
	/// </summary>
	public interface IOptionChainFacet
	{
		/// <summary>
		/// The chain of the root; the caller disposes it.
		/// </summary>
		IOptionChain GetOptionChainFor(string root);
	}
}
