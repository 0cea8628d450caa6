using System;
using System.Reflection;
using System.Globalization;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Implementation class for the Multi Instrument Search Facet.
	/// </summary>
	[MultiFacetHandlerClass(typeof(InstrumentSearchFacet))]
	public class MultiInstrumentSearchFacet
	{
		/// <summary>
		/// Direct calls from the proxy to the appropriate kit, using the root to figure out which one to contact.
		/// </summary>
		/// <param name="kits">An array of kits composing the multilevel kit</param>
		/// <param name="method">The MethodInfo object from reflection that represents the method in a facet class being invoked</param>
		/// <param name="parameters">An array of parameters to the method</param>
		/// <returns></returns>
		[MultiFacetHandlerMethod(typeof(InstrumentSearchFacet))]
		public static object MultiFuturesSearchHandler(Kit[] kits, MethodInfo method, object[] parameters)
		{
			if(method.Name == "GetInstrumentSearchFor")
			{
				// The first parameter is the search root, which may carry a kit prefix.
				return GetInstrumentSearchFor(kits, (string)parameters[0]);
			}
			else
			{	// Non-implemented method
				return null;
			}
		}

		/// <summary>
		/// Internal function to find the right kit to query for symbol search results.
		/// </summary>
		/// <param name="kits"></param>
		/// <param name="root"></param>
		/// <returns></returns>
		private static LiveInstrumentSearch GetInstrumentSearchFor(Kit[] kits, string root)
		{
			string kitprefix, resolvedroot;
			// First, see if there is a kit prefix on this root
			SymbolRootMapper.ResolveRoot(root, out kitprefix, out resolvedroot);

			// Search through all the kits and find one with the same kit prefix
			foreach(Kit kit in kits)
			{
				// The prefix is upper-cased invariantly, so kit prefixes must be stored in upper
				// case to match.
				if(kitprefix.ToUpper(CultureInfo.InvariantCulture) == kit.KitPrefix && kit is InstrumentSearchFacet)
				{
					// With a matching kit, the search uses the root without its prefix.
					return (kit as InstrumentSearchFacet).GetInstrumentSearchFor(resolvedroot);
				}
			}

			// If the user did not pass a kit prefix or we did not find it, try all kits
			foreach(Kit kit in kits)
			{
				if(kit is InstrumentSearchFacet)
				{
					// The fallback passes the original root, prefix included, to the first kit
					// with search support.
					return (kit as InstrumentSearchFacet).GetInstrumentSearchFor(root);
				}
			}

			// Null when no kit supports instrument search.
			return null;
		}
	}
}
