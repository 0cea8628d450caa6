/*
 * Placeholder time series for when no real data is available. It carries a status and an
 * aggregation, has no fields or bars, and reports itself expired. Its data iterator is the shared
 * empty iterator. Its time iterator is simulated from the aggregation, so code that walks time can
 * still run. The stored aggregation is its only state, and it feeds both the time iterator and
 * GetAggregation.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;


namespace DalleZo.Avalanche 
{
    class NullTimeSeries : NullRefCountedStatusSource, TimeSeries
    {
        public event TimelineChanged TimelineChanged;

        public event LastTimeChanged LastTimeChanged;

        public event FirstTimeChanged FirstTimeChanged;

        public event TimelineIdentityChanged TimelineIdentityChanged;

        public TimeSeriesField[] Fields
        {
            get { return new TimeSeriesField[0]; }
        }

        public TimeSeriesField DefaultField
        {
            get { return StandardFields.Last; }
        }


        /// <summary>
        /// Each instance serves as its own identity object.
        /// </summary>
        public object GetIdentity()
        {
            return this;
        }

        private Aggregation myAggregation;

        public NullTimeSeries(StatusCode statusCode, Aggregation agg) : base(statusCode)
        {
            this.myAggregation = agg;
        }

        public event FieldsChanged FieldsChanged;

        public bool Expired
        {
            get { return true; }
        }

        public event BarsInRangeChanged BarsInRangeChanged;

        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            return TimeSeriesSuite.Utilities.EmptyTimeSeriesIterator.Instance;
        }

        public TimeSeriesDataInfo GetDataInfo()
        {
            return new TimeSeriesDataInfo();
        }

        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, this.myAggregation);
        }

        public CanonicalSession[] GetSessions()
        {
            // Returns null rather than an empty array, so callers must check for null.
            return null;
        }

        public DateTime LastTime
        {
            // The last time is today's local date at midnight. HasFirstTime is false, so FirstTime
            // is only a minimum-value filler.
            get { return DateTime.Today; }
        }

        public DateTime FirstTime
        {
            get { return DateTime.MinValue; }
        }

        public bool HasFirstTime
        {
            get { return false; }
        }

        public Aggregation GetAggregation()
        {
            return this.myAggregation;
        }

    }
}
