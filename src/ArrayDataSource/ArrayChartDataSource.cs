/*
 * Chart data source that passes its time series and display settings unchanged to
 * ChartDataSourceBase and answers the base class's queries with fixed values.
 */
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace ArrayDataSource
{
  /// <summary>
  /// Represents our concrete chart data source type.
  /// </summary>
  public class ArrayChartDataSource :
    ChartDataSourceBase
  {
    #region Construction and Destruction
    public ArrayChartDataSource(TimeSeries timeSeries, LiveFormatDefPlaceholder liveFormatDef, ErgonomicNamePlaceholder ergonomicName, TimeZoneOffsetPlaceholder timeZoneOffset) : base(timeSeries, liveFormatDef, ergonomicName, timeZoneOffset)
    {
    }
    #endregion
    #region Overridable methods
    public override bool DependsOn(ChartDataSource chartDataSource)
    {
        // Reference comparison, so the source depends on itself and on no other source.
        return chartDataSource == this;
    }

    public override string GetName(KindOfName kind)
    {
        // Every kind of name yields the same empty string.
        return string.Empty;
    }

    public override bool IsAggregationSpecific()
    {
        return true;
    }

    public override bool IsWithDefaultField()
    {
        return true;
    }
    #endregion
  }
}
