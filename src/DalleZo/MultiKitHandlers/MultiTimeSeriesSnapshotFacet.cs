namespace DalleZo.MultiKitHandlers
{
	using System;
	using System.Reflection;

	using DalleZo.Avalanche;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Avalanche.TimeSeriesSuite;
	using DalleZo.Avalanche.KitSupport;

	/// <summary>
	/// Implementation class for the Multi Time Series Snapshot Facet.
	/// </summary>
	[MultiFacetHandlerClass(typeof(TimeSeriesSnapshotFacet))]
	public class MultiTimeSeriesSnapshotFacet
	{
		/*==============================================================================
					Methods
		==============================================================================*/

		/// <summary>
		/// Segements a multi symbol and directs the request appropriately.
		/// </summary>
		/// <param name="kits">An array of kits composing the multilevel kit</param>
		/// <param name="method">The MethodInfo object from reflection that represents the method in a facet class being invoked</param>
		/// <param name="parameters">An array of parameters to the method</param>
		/// <returns></returns>
		[MultiFacetHandlerMethod(typeof(TimeSeriesSnapshotFacet))]
		public static object MultiTimeSeriesSnapshotFacetHandler(Kit[] kits, MethodInfo method, object[] parameters)
		{
			// The snapshot facet's first parameter is always the symbol name, for both GetTail and
			// GetRange.
			string Symbol  = ((SymbolName)parameters[0]).ToString();
			MultiSymbolSegmenter parser = new MultiSymbolSegmenter(kits, Symbol);

			if(parser.Kit != null)
			{	// Single symbol - Just redirect
				// This alias changes the caller's array in place, so the caller will see the
				// stripped symbol.
				object[] NewParams = parameters;
				NewParams[0] = new SymbolName(parser.SymbolName);
				// Invoked on the owning kit with the kit-specific symbol instead of the combined
				// one.
				return method.Invoke(parser.Kit, NewParams);
			}
			else
			{	// Multi symbol - One case for each method

				if(method.Name == "GetTail")
				{
					// GetTail passes a bar count; the range dates are unused, so MinValue is
					// passed.
					return new MultiTimeSeriesSnapshotSymbolContainmentProxy(kits,
						(SymbolName)parameters[0],
						(Aggregation) parameters[1],
						(int) parameters[2],
						DateTime.MinValue,
						DateTime.MinValue);
				}
				else	// assume this is GetRange
				{
					// A count of -1 tells the proxy to call GetRange with parameters 2 and 3
					// instead of GetTail.
					return new MultiTimeSeriesSnapshotSymbolContainmentProxy(kits,
						(SymbolName)parameters[0],
						(Aggregation) parameters[1],
						-1,
						(DateTime)parameters[2],
						(DateTime)parameters[3]);
				}
			}
		}
	}
}
