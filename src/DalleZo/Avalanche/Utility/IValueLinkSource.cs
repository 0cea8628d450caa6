/*
 * A link source recognises link prefixes or RTD function names and builds the matching IValueLink
 * for each.
 */
#region Using directives

using System;

using DalleZo.Avalanche.Utility;

#endregion

namespace DalleZo.Avalanche.Utility
{
	public interface IValueLinkSource
	{
		bool IsValueLinkPrefix(String linkStr);
		IValueLink GetLink(String linkStr);

		bool IsRtdFunction(String rtdFunction);
		IValueLink GetRtdLink(String linkStr, String rtdFunction, String[] rtdParams);
	}
}
