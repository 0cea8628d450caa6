/*
 * Defines the two-argument #SR expression function, which takes a chart data source and a
 * reference year. It shifts the source through a SeasonalChartDataSourceProxy for that year, then
 * wraps it in a RestrictionChartDataSourceProxy with months fixed at 1 and 12.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	/// <summary>
	/// f(x) = y(x+n)
	/// </summary>
	public class SeasonalDisplacementWithImplicitRestrictionFunction : Function {
        private readonly Kit myKit;
        public SeasonalDisplacementWithImplicitRestrictionFunction(Kit kit) {
            Param.NotNull(kit);
            myKit = kit;
        }

		public Type GetReturnType() {
            return typeof(RestrictionChartDataSourceProxy);
		}
		public Type[] GetParameterTypes() {
			return new Type[] { typeof(ChartDataSource), typeof(int) };
		}
		public object Call(object[] parameters)
		{
			ChartDataSource cds = (ChartDataSource)parameters[0];
			int refYear = (int)parameters[1];

			SeasonalChartDataSourceProxy innerSeasonalCds = new SeasonalChartDataSourceProxy(cds, refYear); 
			// Months 1 and 12 are passed fixed, covering the whole year. The current year is read
			// from DateTime.Now on each call.
			return new RestrictionChartDataSourceProxy(innerSeasonalCds, refYear, DateTime.Now.Year, 1, 12);
		}
		public string GetName() {
			return "#SR";
		}
		public string[] GetParameterDiscriminators() {
			return new string[2];
		}
	}
}
