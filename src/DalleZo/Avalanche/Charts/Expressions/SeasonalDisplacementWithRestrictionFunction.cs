/*
 * Defines the four-argument #SR expression function. It has the same name as
 * SeasonalDisplacementWithImplicitRestrictionFunction and differs only in its parameter list. It
 * passes caller-chosen first and last months to RestrictionChartDataSourceProxy instead of 1 and
 * 12.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	/// <summary>
	/// f(x) = y(x+n) from nm-firstmonth to nm-lastmonth
	/// </summary>
	public class SeasonalDisplacementWithRestrictionFunction : Function {
        private readonly Kit myKit;
        public SeasonalDisplacementWithRestrictionFunction(Kit kit) {
            Param.NotNull(kit);
            myKit = kit;
        }

		public Type GetReturnType() {
			return typeof(RestrictionChartDataSourceProxy);
		}
		public Type[] GetParameterTypes() {
			return new Type[] { typeof(ChartDataSource), typeof(int), typeof(int), typeof(int) };
		}
		public object Call(object[] parameters)
		{
			ChartDataSource cds = (ChartDataSource)parameters[0];
			int refYear = (int)parameters[1];
			int firstMonth = (int)parameters[2];
			int lastMonth = (int)parameters[3];

            SeasonalChartDataSourceProxy newSrc = new SeasonalChartDataSourceProxy(cds, refYear);
			// Months are passed unchecked, and the current year is DateTime.Now.Year at call time,
			// as in the other seasonal functions.
			return new RestrictionChartDataSourceProxy(newSrc, refYear, DateTime.Now.Year, firstMonth, lastMonth);
		}
		public string GetName() {
			return "#SR";
		}
		public string[] GetParameterDiscriminators() {
			return new string[4];
		}
	}
}
