// Chart data source that aggregates based on aggregation in Expression

#region Imports -----------------------------------------------------------


using DalleZo.Utility;
using DalleZo.Avalanche;
using System;
using System.Runtime.Serialization;  // SerializationInfo, StreamingContext,

#endregion

namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// Restricted form of ChartDataSource -- doesn't allow for column #
	/// </summary>
	public class ExpressionAggregationChartDataSource :
		  ArithmeticResultChartDataSource, QuestionablyLinear, IDeserializationCallback
	{
		/// <summary>
		/// Create ExpressionAggregationChartDataSource
		/// </summary>
		/// <param name="ds">ChartDataSource to aggregate, must be passed in with outstanding reference count (which is cloned)</param>
		/// <param name="tsp">ExpressionAggregationTimeSeries to connect to</param>
		public ExpressionAggregationChartDataSource(
			  ChartDataSource ds, TimeSeriesSuite.ExpressionTimeSeriesPropertiesProxy tsp
			  )
		{
			// This object keeps its own reference to the source, released in dispose; the caller's
			// reference stays the caller's to release.
			myDataSource = ds;
			myDataSource.IncrementRefCount();
			myTimeSeriesProperties = tsp;
			// Set before any time series is built, because ExpressionAggregationTimeSeries reads
			// this flag when deciding whether to regroup bars.
			tsp.SpecialIntradayHandling = true;
		}



		/// <summary>
		/// True if linear
		/// </summary>
		public bool IsLinear
		{
			// Linearity is decided by the wrapped source, not by the aggregation.
			get
			{
				return IsDataSourceLinear(myDataSource);
			}
		}

		/// <summary>
		/// true if aggregation specific
		/// </summary>
		/// <returns>true if aggregation specific</returns>
		public override bool IsAggregationSpecific()
		{
			return myDataSource.IsAggregationSpecific();
		}


		/// <summary>
		/// true iff we include no field names when we refer to time series in expression language
		/// (ExpressionAggregationTimeSeries has no field)
		/// </summary>
		/// <returns>true</returns>
		public override bool IsWithDefaultField()
		{
			// Always true, so expressions refer to this series without a field name.
			return true;
		}


		/// <summary>
		/// extended time series info at specific time
		/// </summary>
		/// <param name="d">time</param>
		/// <returns>extended time series info at specific time</returns>
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime( DateTime d )
		{
			return myDataSource.GetExtendedTimeSeriesInfoAtTime( d );
		}

		/// <summary>
		/// extended time series info at specific time
		/// </summary>
		/// <param name="d1">first time</param>
		/// <param name="d">time</param>
		/// <param name="d2">second time</param>
		/// <returns>extended time series info at specific time</returns>
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime( DateTime d1, DateTime d, DateTime d2 )
		{
			return myDataSource.GetExtendedTimeSeriesInfoAtTime( d1, d, d2 );
		}

		/// <summary>
		/// does the time series this references have a first time?
		/// </summary>
		public override bool TimeSeriesHasFirstTime
		{
			get
			{
				return myDataSource.TimeSeriesHasFirstTime;
			}
		}

		/// <summary>
		/// retrieve the name of this ChartDataSource as a plain text string
		/// </summary>
		/// <returns>name as a string</returns>
		public override string GetNameAsEntered()
		{
            return myDataSource.GetName(KindOfName.ShortAsEntered);
		}

        /// <summary>
        /// retrieve the name of this ChartDataSource as a plain text string
        /// </summary>
        /// <returns>name as a string</returns>
        public override string GetCommonName()
        {
            return myDataSource.GetName(KindOfName.Common);
        }

        /// <summary>
        /// retrieve the name of this ChartDataSource as a plain text string
        /// </summary>
        /// <returns>name as a string</returns>
        public override string GetIndividualName()
        {
            return myDataSource.GetName(KindOfName.Individual);
        }

        /// <summary>
        /// retrieve the name of this ChartDataSource as an ergonomic name
        /// </summary>
        /// <returns>name as an ergonomic name</returns>
        public override ErgonomicName GetErgonomicName()
        {
            return myDataSource.GetErgonomicName();
        }


		/// <summary>
		/// Gets an enumeration of fields for this.
		/// </summary>
		public override DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField[] Fields
		{
			get
			{
				return myDataSource.Fields;
			}
		}


		/// <summary>
		/// time zone offset from GMT -- Reference Page 43
		/// </summary>
		/// <returns>offset or null meaning no information</returns>
		public override TimeZoneOffset GetTimeZoneOffset()
		{
			return myDataSource.GetTimeZoneOffset();
		}


		/// <summary>
		/// Get the format info currently in effect -- Reference Page 43
		/// </summary>
		/// <returns>format info currently in effect</returns>
		public override LiveFormatDef GetFormatDef()
		{
			return myDataSource.GetFormatDef();
		}


		/// <summary>
		/// Get the timeseries that contiains information about the data.  Increments refcount
		/// on returned timeseries
		/// </summary>
		/// <returns>a timeseries</returns>
		public override DalleZo.Avalanche.TimeSeriesSuite.TimeSeries GetTimeSeries()
		{
			// Built once on first request and cached; later calls return the same instance.
			if ( myTimeSeries == null )
			{
				// GetTimeSeries hands back an extra reference, and the new series takes its own,
				// so this temporary one is dropped right after construction.
				TimeSeriesSuite.TimeSeries ts = myDataSource.GetTimeSeries();
				this.myTimeSeries = new ExpressionAggregationTimeSeries( ts, myTimeSeriesProperties );
				ts.DecrementRefCount();
			}
			// Each caller receives its own reference and must decrement it; the cached one is
			// released in dispose.
			myTimeSeries.IncrementRefCount();
			return myTimeSeries;
		}


		/// <summary>
		/// release resources
		/// </summary>
		override protected void dispose()
		{
			// Releases the cached series, if it was ever built, and the reference taken in the
			// constructor.
			base.dispose();
			if ( myTimeSeries != null )
			{
				myTimeSeries.DecrementRefCount();
			}
			myDataSource.DecrementRefCount();
		}

		/// <summary>
		/// IDeserializationCallback implementation
		/// </summary>
		override protected void OnDeserialization()
		{
			base.OnDeserialization();
			// A deserialized instance does not run the constructor, so the reference that dispose
			// later releases is taken here instead.
			myDataSource.IncrementRefCount();
		}
		void IDeserializationCallback.OnDeserialization( object sender )
		{
			OnDeserialization();
		}


		/// <summary>
		/// the data source to aggregate
		/// </summary>
		private ChartDataSource myDataSource;
		/// <summary>
		/// the aggregation properties to use
		/// </summary>
		private TimeSeriesSuite.ExpressionTimeSeriesPropertiesProxy myTimeSeriesProperties;
		/// <summary>
		/// the resulting timeseries, null if not gotten yet
		/// </summary>
		private TimeSeriesSuite.TimeSeries myTimeSeries;
	}
}
