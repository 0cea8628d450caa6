/*
 * Implements a time series that yields the same double at every point in time, with status Ok from
 * construction on. Each iterator it hands out walks simulated bar times for the aggregation in the
 * given TimeSeriesProperties and returns the constant for every double read. Its range has no real
 * first time: FirstTime is DateTime.MinValue and HasFirstTime is false. Its last time is fixed
 * when the object is created. Event handlers are kept in private delegate fields through explicit
 * add and remove accessors.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
    internal class ConstDoubleTimeSeries : RefCountedStatusSource, TimeSeries
    {
        #region data members
        BarsInRangeChanged myBarsInRangeEvent;
        FieldsChanged myFieldChangedEvent;
        TimelineIdentityChanged myTimelineIdentityChangedEvent;
        TimelineChanged myTimelineChangedEvent;
        LastTimeChanged myLastTimeChangeEvent;
        FirstTimeChanged myFirstTimeChangeEvent;
        private double myValue;
        private TimeSeriesProperties myTimeSeriesProperties;
        private Kit myKit;
        #endregion

        #region methods
        public ConstDoubleTimeSeries(Kit kit, double value, TimeSeriesProperties tsp)
            : base(StatusCode.Ok, new SimpleStatusDescription("Ok"))
        {
            myTimeSeriesProperties = tsp;
            myKit = kit;
            myValue = value;
        }

        /// <summary>
        /// Each call builds a fresh iterator that starts from d, so callers may hold several
        /// iterators at once without affecting each other.
        /// </summary>
        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            return new ConstDoubleTimeSeriesIterator(myValue, d,
                myTimeSeriesProperties);
        }

        public event BarsInRangeChanged BarsInRangeChanged
        {
            add { myBarsInRangeEvent += value; }
            remove { myBarsInRangeEvent -= value; }
        }

        public event FieldsChanged FieldsChanged
        {
            add { myFieldChangedEvent += value; }
            remove { myFieldChangedEvent -= value; }
        }

        public bool Expired => false;

        public TimeSeriesDataInfo GetDataInfo() => new TimeSeriesDataInfo(FirstTime,
            LastTime, true);

        /// <summary>
        /// Times come from the simulated iterator for the aggregation, not from stored bars,
        /// because the series has no bars.
        /// </summary>
        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d) =>
            SimulatedTimeIterator.NewDefaultIteratorForAggregation(d,
                myTimeSeriesProperties.Aggregation);

        public Aggregation GetAggregation() => myTimeSeriesProperties.Aggregation;

        /// <summary>
        /// Returns null rather than an empty array, so callers must check for null.
        /// </summary>
        public CanonicalSession[] GetSessions() => null;

        public event TimelineIdentityChanged TimelineIdentityChanged
        {
            add { myTimelineIdentityChangedEvent += value; }
            remove { myTimelineIdentityChangedEvent -= value; }
        }

        public event TimelineChanged TimelineChanged
        {
            add { myTimelineChangedEvent += value; }
            remove { myTimelineChangedEvent -= value; }
        }

        public event LastTimeChanged LastTimeChanged
        {
            add { myLastTimeChangeEvent += value; }
            remove { myLastTimeChangeEvent -= value; }
        }

        public event FirstTimeChanged FirstTimeChanged
        {
            add { myFirstTimeChangeEvent += value; }
            remove { myFirstTimeChangeEvent -= value; }
        }
        #endregion
        #region properties

        /// <summary>
        /// The instance itself is the identity, so two series with equal values still count as
        /// different.
        /// </summary>
        public object GetIdentity() => this;

        /// <summary>
        /// The field initializer runs once at construction, so LastTime is the local creation time
        /// and does not move forward as the series ages.
        /// </summary>
        private DateTime myDefaultLastTime = DateTime.Now;
        public DateTime LastTime => myDefaultLastTime;

        public DateTime FirstTime => DateTime.MinValue;

        public bool HasFirstTime => false;

        /// <summary>
        /// Every get builds a new array, so a caller that changes it does not affect other callers.
        /// Open, high, low, close and the default double field all read the same constant.
        /// </summary>
        public TimeSeriesField[] Fields
        {
            get
            {
                TimeSeriesField[] fields = new TimeSeriesField[5];
                fields[0] = StandardFields.Open;
                fields[1] = StandardFields.High;
                fields[2] = StandardFields.Low;
                fields[3] = StandardFields.Close;
                fields[4] = StandardFields.DefaultDoubleField;
                return fields;
            }
        }

        public TimeSeriesField DefaultField => StandardFields.Close;
        #endregion

        /// <summary>
        /// Nothing to release, because the Kit and the properties are only referenced here.
        /// </summary>
        protected override void dispose() { }
    }
}
