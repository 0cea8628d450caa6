/*
 * Answers IKitCollection queries straight from the kit array, in array order, comparing kit IDs
 * with KitPrefix by exact, case-sensitive equality. Members other than Count, KitIDs, Contains and
 * KitByID return null.
 */
using System;
using System.Reflection;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.MultiKitHandlers
{
	[MultiFacetHandlerClass(typeof(IKitCollection))]
	public class MultiKitCollection
	{
        [MultiFacetHandlerMethod(typeof(IKitCollection))]
        public static Object MultiFuturesSearchHandler(Kit[] kits, MethodInfo method, Object[] parameters)
		{
			if (method.Name == "get_Count")
			{
				return kits.Length;
			}
			if (method.Name == "get_KitIDs")
			{
				String[] kitIDs = new String[kits.Length];
				for (int i = 0; i < kits.Length; i++)
				{
					kitIDs[i] = kits[i].KitPrefix;
				}
				return kitIDs;
			}
			else if (method.Name == "Contains")
			{
				String kitID = (String) parameters[0];
				for (int i = 0; i < kits.Length; i++)
				{
					if (kits[i].KitPrefix == kitID)
						return true;
				}
				return false;
			}
			else if (method.Name == "KitByID")
			{
				// When two kits share a prefix, the earlier one is returned.
				String kitID = (String) parameters[0];
				for (int i = 0; i < kits.Length; i++)
				{
					if (kits[i].KitPrefix == kitID)
						return kits[i];
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Routes a futures search the same way as MultiFuturesSearchFacet does, but without
		/// quoting roots that contain '-' or '='.
		/// </summary>
		private static LiveFuturesSearch GetFuturesSearchFor(Kit[] kits, String root)
		{
			int sep = root.IndexOf('@', 1);
			if (sep != -1)
			{
				String kitPrefix = root.Substring(0, sep);
				String encoded = root.Substring(sep + 1);
				String symbol = DalleZo.Utility.SymbolNameEncoder.Decode(encoded);
				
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
