/*
 * Applies the base chain filter but first drops items whose option symbol ends in " #F", " #F=1"
 * or " #F=2".
 */
using System;


namespace DalleZo.Avalanche.ESignalKitSuite
{

	
	
	public class ESignalChainInternal_FuturesFilter : ESignalChainInternal_Filter
	{
		
		public ESignalChainInternal_FuturesFilter(IESignalChainInternal inner) : base (inner)
		{
		}
		
		public ESignalChainInternal_FuturesFilter()
		{
		}
		
		protected override bool IncludeItem(ESignalChainItemInternal item, bool useOptionNamePrefix)
		{
			if (item.OptionSymbol.EndsWith(" #F") || item.OptionSymbol.EndsWith(" #F=1") || item.OptionSymbol.EndsWith(" #F=2"))
				return false;
			return base.IncludeItem(item, useOptionNamePrefix);
		}
	}
}
