/*
 * Routes GetOptionChainFor calls on a group of kits to a single kit. MultiSymbolSegmenter picks a
 * kit from the symbol when it can; otherwise the first kit implementing IOptionChainFacet is used.
 * In both cases the kit receives the segmenter's SymbolName rather than the raw argument, and any
 * other method returns null.
 */
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Summary description for MultiOptionChainFacet.
	/// </summary>
	[MultiFacetHandlerClassAttribute(typeof(IOptionChainFacet))]
	public class MultiOptionChainFacet
	{
		public MultiOptionChainFacet()
		{}
		
		[MultiFacetHandlerMethodAttribute(typeof(IOptionChainFacet))]
		public static object MultiOptionChainFacetHandler(
			Kit[] kits,
			System.Reflection.MethodInfo method,
			object[] parameters)
		{
			if (method.Name == "GetOptionChainFor")
			{
				string symbolName = parameters[0] as string;
				MultiSymbolSegmenter seg = new MultiSymbolSegmenter(kits, symbolName);

				if (seg.Kit != null)
				{
					IOptionChainFacet kit = seg.Kit as IOptionChainFacet;
					// A kit named by the symbol but lacking the facet yields null instead of
					// falling back to another kit.
					if (kit == null) return null;

					return kit.GetOptionChainFor(seg.SymbolName);
				}
				else
				{
					foreach (Kit kit in kits)
					{
						if (kit is IOptionChainFacet)
							return ((IOptionChainFacet) kit).GetOptionChainFor(seg.SymbolName);
					}
					return null;
				}
			}
			return null;
		}
	}
}
