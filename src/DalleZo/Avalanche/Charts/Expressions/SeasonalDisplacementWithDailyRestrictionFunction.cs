/*
 * Defines the #SDR expression function. It takes a chart data source, a reference year, and first
 * and last month and day. It wraps the source in a SeasonalChartDataSourceProxy for that reference
 * year, then wraps that proxy in a DailyRestrictionChartDataSourceProxy.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	public class SeasonalDisplacementWithDailyRestrictionFunction : Function {
        private readonly Kit myKit;
        public SeasonalDisplacementWithDailyRestrictionFunction(Kit kit) {
            Param.NotNull(kit);
            myKit = kit;
        }


        public Type GetReturnType() {
            return typeof(DailyRestrictionChartDataSourceProxy);
        }
        public Type[] GetParameterTypes() {
            return new Type[] { typeof(ChartDataSource), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) };
        }


        /// <summary>
        /// Arguments are cast without range checks in the order of GetParameterTypes: source, year,
        /// first month, last month, first day, last day.
        /// </summary>
        public object Call(object[] parameters) {
            ChartDataSource cds = (ChartDataSource)parameters[0];
            int refYear = (int)parameters[1];

            int firstMonth = (int)parameters[2];
            int lastMonth = (int)parameters[3];

            int firstDay = (int)parameters[4];
            int lastDay = (int)parameters[5];

            SeasonalChartDataSourceProxy newSrc = new SeasonalChartDataSourceProxy(cds, refYear);
            // The current year is read from DateTime.Now on each call, so the same expression gets
            // a different current year when it is called in a different year.
            return new DailyRestrictionChartDataSourceProxy(newSrc, refYear, DateTime.Now.Year, firstMonth, lastMonth, firstDay, lastDay);
        }
        public string GetName() {
            return "#SDR";
        }
        public string[] GetParameterDiscriminators() {
            return new string[4];
        }
    }
}
