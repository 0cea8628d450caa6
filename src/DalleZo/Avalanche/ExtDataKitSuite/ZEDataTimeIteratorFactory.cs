/*
 * Chooses how time advances over a ZE data series for a given aggregation. Tick, tick-bar,
 * intraday, daily and weekly aggregations step by a fixed interval from startTime. Monthly through
 * annual ones step by whole months and keep startTime's day of month.
 */
using System;

using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ZEDataTimeIteratorFactory
	{
		public static TimeIterator Create(Aggregation agg, DateTime startTime, ZEDataTimeSeries timeSeries)
		{
			switch (agg.AggregationType)
			{
				case AggregationType.Tick:
				case AggregationType.TickBar:
				case AggregationType.Intraday:
				case AggregationType.Daily:
				case AggregationType.Weekly:
					return new ExtDataTimeIteratorFactory.IntervalTimeIterator(ExtDataTimeIteratorFactory.TimeTraverserUtility.IntervalForAggregation(agg), startTime);

				case AggregationType.Monthly:
				case AggregationType.Quarterly:
				case AggregationType.Semiannually:
				case AggregationType.Annually:
					return new ExtDataTimeIteratorFactory.DayOfMonthTimeIterator(ExtDataTimeIteratorFactory.TimeTraverserUtility.NumberOfMonthsForAggregation(agg), startTime.Day, startTime);

				// Any other aggregation type has no iterator and returns null.
				default:
					return null;
			}
		}

	}
}
