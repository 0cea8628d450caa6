using System;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// A source of chart data: a time series with its format, ergonomic name and time zone. The Get
	/// methods hand out a counted reference, which the caller releases with DecrementRefCount.
	/// </summary>
	public interface ChartDataSource : RefCounted, FieldCollection, DomObject
	{
		/// <summary>
		/// The name of the source in the requested form.
		/// </summary>
		string GetName(KindOfName kind);
		/// <summary>
		/// True if the data differs with the aggregation setting.
		/// </summary>
		bool IsAggregationSpecific();
		/// <summary>
		/// True if the source yields a series with a default field.
		/// </summary>
		bool IsWithDefaultField();
		/// <summary>
		/// True if this source is, or is computed from, the given one.
		/// </summary>
		bool DependsOn(ChartDataSource chartDataSource);
		/// <summary>
		/// Extra information on the data point at exactly the given time, or null.
		/// </summary>
		ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d);
		/// <summary>
		/// Extra information on the data point at d, or the nearest one between d1 and d2, or null.
		/// </summary>
		ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2);
		bool TimeSeriesHasFirstTime { get; }
		TimeSeries GetTimeSeries();
		LiveFormatDef GetFormatDef();
		ErgonomicName GetErgonomicName();
		TimeZoneOffset GetTimeZoneOffset();
	}
}
