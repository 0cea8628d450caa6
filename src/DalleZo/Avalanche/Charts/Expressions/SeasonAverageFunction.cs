/*
 * Exposes one season-average calculation as an expression function. SeasonAverageFunctionFinder
 * builds one instance per season name. When an expression calls that name with a symbol and an
 * integer, Call builds a SeasonAverageChartDataSource from the stored kit, time series properties,
 * season and expired flag.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {

    public class SeasonAverageFunction : Function {
        private readonly Kit myKit;
        private readonly TimeSeriesProperties myTimeSeriesProperties;
        private readonly string myName;
        private readonly DalleZo.Avalanche.Expressions.ESeason mySeason;
        private readonly bool myIncludeExpired;
        /// <summary>
        /// Only kit is checked for null; timeSeriesProperties and name are stored as given, so a
        /// null name makes GetName return null.
        /// </summary>
        public SeasonAverageFunction(Kit kit, TimeSeriesProperties timeSeriesProperties, string name, DalleZo.Avalanche.Expressions.ESeason season, bool includeExpired) {
            Param.NotNull(kit);
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
            myName = name;
            mySeason = season;
            myIncludeExpired = includeExpired;
        }

        public Type GetReturnType() {
            return typeof(SeasonAverageChartDataSource);
        }
        public Type[] GetParameterTypes() {
            return new Type[] {
									typeof(SymbolToken),
									typeof(int)
							  };
        }
        /// <summary>
        /// Assumes the arguments already match GetParameterTypes: a non-SymbolToken first argument
        /// becomes null and throws at .Value, and a non-int second argument throws
        /// InvalidCastException.
        /// </summary>
        public object Call(object[] parameters) {
            string symbol = (parameters[0] as SymbolToken).Value;
            int seasonLength = (int)parameters[1];
            return new SeasonAverageChartDataSource(myKit, myTimeSeriesProperties, symbol, seasonLength, mySeason, myIncludeExpired);
        }
        public string GetName() {
            return myName;
        }
        public string[] GetParameterDiscriminators() {
            return new string[2];
        }
    }
}
