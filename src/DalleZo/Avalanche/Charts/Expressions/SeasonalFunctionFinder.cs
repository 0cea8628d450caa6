/*
 * Builds the collection of seasonal displacement functions bound to the given kit: #SDR and both
 * #SR forms.
 */
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	/// <summary>
	/// Creates Functions.
	/// </summary>
	public class SeasonalFunctionFinder {
		/// <summary>
		/// Creates all [Seasonal] functions.
		/// </summary>
		public static FunctionCollection Create(Kit kit, TimeSeriesProperties timeSeriesProperties) {
			// A new collection is built per call. The two #SR entries share a name and differ only
			// in their parameter types.
			FunctionCollection functions = new FunctionCollection();

            functions.Add(new SeasonalDisplacementWithDailyRestrictionFunction(kit));
            functions.Add(new SeasonalDisplacementWithRestrictionFunction(kit));
            functions.Add(new SeasonalDisplacementWithImplicitRestrictionFunction(kit));
			return functions;
		}
	}
}
