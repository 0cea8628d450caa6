/*
 * Routes GetOptionChainSearchFor on a group of kits after normalizing the symbol through
 * SymbolName. When MultiSymbolSegmenter ties the symbol to a kit, that kit's search is returned
 * directly. Otherwise a LiveMultiOptionChainSearch is built over every kit with
 * OptionChainSearchFacet, and it works out the owning kit itself.
 */
using System.Collections;
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Summary description for MultiOptionChainSearchFacet.
	/// </summary>
	[MultiFacetHandlerClassAttribute(typeof(OptionChainSearchFacet))]
	public class MultiOptionChainSearchFacet
	{
		public MultiOptionChainSearchFacet()
		{}
		
		
		[MultiFacetHandlerMethodAttribute(typeof(OptionChainSearchFacet))]
		public static object MultiOptionChainSearchFacetHandler(
			Kit[] kits,
			System.Reflection.MethodInfo method,
			object[] parameters)
		{
			if (method.Name == "GetOptionChainSearchFor")
			{
				string sym = parameters[0] as string;
				string symNorm = new SymbolName(sym).Normalized;
				MultiSymbolSegmenter seg = new MultiSymbolSegmenter(kits, symNorm);

				if (seg.Kit != null)
				{
					OptionChainSearchFacet kit = seg.Kit as OptionChainSearchFacet;
					if (kit == null) return null;

					return kit.GetOptionChainSearchFor(seg.SymbolName);
				}
				else
				{
					ArrayList tmp = new ArrayList();

					foreach(Kit kit in kits)
					{
						if (kit is OptionChainSearchFacet)
							tmp.Add(kit);
					}
					
					// Multi symbol handlers need this...
					if (!MultiSymbolResolver.Instance.IsInitialized)
						MultiSymbolResolver.Instance.Init(kits);

					// LiveMultiOptionChainSearch asks MultiSymbolResolver for a resolver in its
					// constructor, which is why the singleton is initialized with all kits just
					// above on first use.
					return new LiveMultiOptionChainSearch((OptionChainSearchFacet[]) tmp.ToArray(typeof(OptionChainSearchFacet)) /*actually all are capable*/, seg.SymbolName);
				}

			}
			return null;
		}
	}
}
