/*
 * Dispatches random-access time series facet calls across kits. For GetRandomAccessTimeSeriesTail,
 * MultiSymbolSegmenter splits the symbol text. If it names a kit, the call goes to that kit with
 * the remaining symbol. Otherwise a containment proxy is built over all kits from the four
 * parameters. Any other method goes to the first kit.
 */
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.MultiKitHandlers {
  [MultiFacetHandlerClass(typeof(RandomAccessTimeSeriesFacet))]
  public class MultiRandomAccessTimeSeriesFacet {
    [MultiFacetHandlerMethod(typeof(RandomAccessTimeSeriesFacet))]
    public static object MultiRecordFacetHandler(Kit[] kits, MethodInfo method, object[] parameters) {
      if (method.Name == "GetRandomAccessTimeSeriesTail") {
        string symbolText = ((SymbolName)parameters[0]).ToString();

        MultiSymbolSegmenter sym_parts = new MultiSymbolSegmenter(kits, symbolText);
        if (sym_parts.Kit != null) {
          // args is the same array as parameters, so the caller's first parameter is replaced by
          // the shortened symbol too.
          object[] args = parameters;
          args[0] = new SymbolName(sym_parts.SymbolName);

          return method.Invoke(sym_parts.Kit, args);
        }
		return new MultiRandomAccessTimeSeriesSymbolContainmentProxy (kits, (SymbolName)parameters[0], (Aggregation)parameters[1], (int)parameters[2], (RandomAccessTimeSeriesListener)parameters[3]);
	  }
      return method.Invoke (kits[0], parameters);
    } 
  }
}
