using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that shows, for debugging, the chain it keeps for a root.
	/// </summary>
	public interface IDebugChainFacet
	{
		IDebugTextItem GetDebugChainItemFor(string root);
	}
}
