using System;
using System.Reflection;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Implementation class for the Multi Futures Chain Facet.
	/// </summary>
	[MultiFacetHandlerClass(typeof(IFuturesChainFacet))]
	public class MultiFuturesChainFacet
	{
		/// <summary>
		/// Segements a multi symbol and directs the request appropriately.
		/// </summary>
		/// <param name="kits">An array of kits composing the multilevel kit</param>
		/// <param name="method">The MethodInfo object from reflection that represents the method in a facet class being invoked</param>
		/// <param name="parameters">An array of parameters to the method</param>
		/// <returns></returns>
		[MultiFacetHandlerMethod(typeof(IFuturesChainFacet))]
		public static object MultiFuturesChainFacetHandler(Kit[] kits, MethodInfo method, object[] parameters)
		{
			IFuturesChainFacet facetInterface;

			if(method.Name == "GetFuturesChainFor")
			{
				// The "as" cast gives null for a non-string argument, which the segmenter then
				// receives.
				string symbol = parameters[0] as string;
				MultiSymbolSegmenter parser = new MultiSymbolSegmenter(kits, symbol);

				if(parser.Kit != null)
				{	// Single symbol - Just redirect

					// Kits without the futures chain facet return null instead of throwing.
					facetInterface = parser.Kit as IFuturesChainFacet;
					if(facetInterface == null)
					{	// return null for those who cant do uncountable
						return null;
					}
					else
					{
						return facetInterface.GetFuturesChainFor(parser.SymbolName);
					}
				}
				else
				{	// Multi symbol - there are no multi symbol method
					// A combined symbol goes to the first kit in array order that supports futures
					// chains.
					foreach(Kit AKit in kits)
					{
						if(AKit is IFuturesChainFacet)
						{
							return (AKit as IFuturesChainFacet).GetFuturesChainFor(parser.SymbolName);
						}
					}

					// Null when no kit supports futures chains.
					return null;
				}
			}
			else
			{	// Non-implemented method
				// Only GetFuturesChainFor is routed; any other facet method gets null.
				return null;
			}
		}

	}
}
