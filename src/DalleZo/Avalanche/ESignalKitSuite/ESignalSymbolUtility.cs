/*
 * Each helper parses the symbol name afresh with an ESSSymbolSegmenter and returns one of its
 * properties, so callers needing several parts parse the same name several times.
 */
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.ESignalKitSuite {
	public class ESignalSymbolUtility
	{
		// Extract year from symbol
		public static int GetYearFromSymbolName(string symbolName)
		{
			ESSSymbolSegmenter ss = new ESSSymbolSegmenter(symbolName);

			return ss.ExpYear;
		}

		// Extract Month from symbol
		public static int GetMonthFromSymbolName(string symbolName)
		{
			ESSSymbolSegmenter ss = new ESSSymbolSegmenter(symbolName);

			return ss.ExpMonth;
		}


		public static bool IsExpired(string symbolName)
		{
			ESSSymbolSegmenter ss = new ESSSymbolSegmenter(symbolName);

			return ss.IsExpired;
		}
	}
}
