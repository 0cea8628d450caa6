/*
 * Builds the collection of season-average expression functions that share one kit and one set of
 * time series properties. The ten functions differ only in the name an expression uses to call
 * them and the ESeason value they average over. Every function here is created with includeExpired
 * set to false, so none of these names reaches expired contracts through this path. Adding a
 * season means adding one line with a new name and ESeason value.
 */
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	/// <summary>
    /// Creates Functions.
	/// </summary>
	public class SeasonAverageFunctionFinder {
        /// <summary>
        /// <para>Creates all [Season average] functions.</para>
        /// </summary>
        public static FunctionCollection Create(Kit kit, TimeSeriesProperties timeSeriesProperties) {
            // A fresh collection is built on each call, so the functions are bound to the kit and
            // properties passed this time and not to those of an earlier call.
            FunctionCollection functions = new FunctionCollection();

            // The string is the token an expression uses and the ESeason value is what it
            // averages; for example SUMMER maps to ESSummer.
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "SUMMER", DalleZo.Avalanche.Expressions.ESeason.ESSummer, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "WINTER", DalleZo.Avalanche.Expressions.ESeason.ESWinter, false));
            // ANNUAL and CAL are separate names with distinct ESeason values, ESWholeYear and
            // ESWholeYearAlt.
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "ANNUAL", DalleZo.Avalanche.Expressions.ESeason.ESWholeYear, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "CAL", DalleZo.Avalanche.Expressions.ESeason.ESWholeYearAlt, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "QUARTER1", DalleZo.Avalanche.Expressions.ESeason.ESQuarter1, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "QUARTER2", DalleZo.Avalanche.Expressions.ESeason.ESQuarter2, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "QUARTER3", DalleZo.Avalanche.Expressions.ESeason.ESQuarter3, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "QUARTER4", DalleZo.Avalanche.Expressions.ESeason.ESQuarter4, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "SEMIANNUAL1", DalleZo.Avalanche.Expressions.ESeason.ESSemiAnnual1, false));
            functions.Add(new SeasonAverageFunction(kit, timeSeriesProperties, "SEMIANNUAL2", DalleZo.Avalanche.Expressions.ESeason.ESSemiAnnual2, false));
            return functions;
        }
    }
}
