/*
 * Stands in for a time series that has no bars, so a chart can still lay out a time axis and field
 * list before a real symbol is chosen. Its data iterator is always empty, its timeline is
 * simulated from the configured aggregation, and its first and last times form a fixed window
 * captured at construction. Field lists come from the kit, queried for a fixed placeholder symbol
 * name with the given properties.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Utilities;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
    public class EmptyTimeSeries : RefCountedStatusSource, TimeSeries
    {
        /// <summary>
        /// Both bounds are taken once when the object is built, giving a window of 360 days that
        /// ends at that moment and does not move afterward.
        /// </summary>
        DateTime myDefaultLastTime = DateTime.Now;
        DateTime myDefaultFirstTime = DateTime.Now.Subtract(TimeSpan.FromDays(360));
        TimeSeriesProperties myTimeSeriesProperties; // no ref-count, because ref-counted by TimeSeries
        Kit myKit; // no ref-count, because ref-counted by TimeSeriesProperties

        public EmptyTimeSeries(Kit kit, TimeSeriesProperties tsp)
            : base(DalleZo.Avalanche.StatusCode.Ok, new SimpleStatusDescription("Ok"))
        {
            myTimeSeriesProperties = tsp;
            myKit = kit;
        }

        /// <summary>
        /// Ignores d and always returns the shared empty iterator, so callers looking for data at
        /// or before a time find none.
        /// </summary>
        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            return EmptyTimeSeriesIterator.Instance;
        }

        #region TimeSeries
        public event BarsInRangeChanged BarsInRangeChanged;
        public event FieldsChanged FieldsChanged;
        public bool Expired { get { return false; } }

        public TimeSeriesDataInfo GetDataInfo()
        {
            return new TimeSeriesDataInfo();
        }
        #endregion

        #region Timeline
        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            // Time points are generated from d and the aggregation even though no data exists,
            // which lets the axis render.
            return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, myTimeSeriesProperties.Aggregation);
        }

        public Aggregation GetAggregation()
        {
            return myTimeSeriesProperties.Aggregation;
        }

        public CanonicalSession[] GetSessions()
        {
            // Returns null rather than an empty array.
            return null;
        }

        public event TimelineIdentityChanged TimelineIdentityChanged;
        public event TimelineChanged TimelineChanged;
        public event LastTimeChanged LastTimeChanged;
        public event FirstTimeChanged FirstTimeChanged;

        public object GetIdentity()
        {
            // The identity is this instance itself, so each empty series has its own timeline
            // identity.
            return this;
        }

        public DateTime LastTime
        {
            get { return myDefaultLastTime; }
        }

        public DateTime FirstTime
        {
            get { return myDefaultFirstTime; }
        }

        public bool HasFirstTime
        {
            get { return true; }
        }
        #endregion

        #region FieldCollection
        public TimeSeriesField[] Fields
        {
            get
            {
                // The kit is cast to TimeSeriesFacet, so a kit that does not implement that
                // interface throws InvalidCastException here.
                return ((TimeSeriesFacet)myKit).GetFieldsFor(new SymbolName("XX@Placeholder"), myTimeSeriesProperties);
            }
        }

        public TimeSeriesField DefaultField
        {
            get
            {
                return ((TimeSeriesFacet)myKit).GetDefaultFieldFor(new SymbolName("XX@Placeholder"), myTimeSeriesProperties);
            }
        }
        #endregion

        /// <summary>
        /// Nothing to release, since neither held reference is counted by this object.
        /// </summary>
        protected override void dispose()
        {
        }
    }
}
