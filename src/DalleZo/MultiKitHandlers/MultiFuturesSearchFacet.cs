/*
 * Routes GetFuturesSearchFor across kits. A "prefix@encoded" root is decoded and sent to the
 * FuturesSearchFacet kit with that prefix, and any other root goes to the first kit that offers
 * futures search. Other members return null.
 */
using System;
using System.Reflection;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.MultiKitHandlers
{
	[MultiFacetHandlerClass(typeof(FuturesSearchFacet))]
	public class MultiFuturesSearchFacet
	{
        [MultiFacetHandlerMethod(typeof(FuturesSearchFacet))]
        public static Object MultiFuturesSearchHandler(Kit[] kits, MethodInfo method, Object[] parameters)
		{
			if (method.Name == "GetFuturesSearchFor")
			{
				return GetFuturesSearchFor(kits, (String) parameters[0]);
			}

			return null;
		}

		private static LiveFuturesSearch GetFuturesSearchFor(Kit[] kits, String root)
		{
			int sep = root.IndexOf('@', 1);
			if (sep == -1)
			{
				// A root without '@' that has '-' or '=' after its first character is quoted under
				// the "ES" prefix: "AB-C" becomes "ES@'AB-C'", with the separator at 2.
				if (root.IndexOf('-') > 1 || root.IndexOf('=') > 1)
				{
					root = "ES@'" + root + "'";
					sep = root.IndexOf('@', 1);
				}
			}

			if (sep != -1)
			{
				String kitPrefix = root.Substring(0, sep);
				String encoded = root.Substring(sep + 1);
				String symbol = DalleZo.Utility.SymbolNameEncoder.Decode(encoded);
				
				// An empty decoded symbol skips the prefix match and falls through to the
				// first-kit search below.
				if (symbol.Length > 0)
				{
					foreach (Kit kit in kits)
					{
						if (kitPrefix.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == kit.KitPrefix && kit is FuturesSearchFacet)
						{
							return ((FuturesSearchFacet) kit).GetFuturesSearchFor(symbol);
						}
					}
				}
			}

			// The fallback gets the root undecoded, including any "ES@'...'" rewrite made above.
			foreach (Kit kit in kits)
			{
				if (kit is FuturesSearchFacet)
				{
					return ((FuturesSearchFacet) kit).GetFuturesSearchFor(root);
				}
			}

			return null;
		}
	}
}
