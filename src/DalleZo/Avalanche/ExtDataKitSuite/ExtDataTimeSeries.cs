/*
 * Exposes one symbol's cached external data as a time series. The constructor builds an
 * ExtDataCacheItem from the symbol's decoded name and subscribes to it and to the series
 * properties. Cache changes refresh the status and then raise LastTimeChanged, and property
 * changes raise TimelineChanged for the whole range. Iterators, fields and LastTime are all read
 * from the shared cache item under the current aggregation, and dispose detaches both handlers and
 * releases the cache item.
 */
using System;
using System.ServiceModel;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ExtDataTimeSeries : RefCountedStatusSource, TimeSeries
    {
        private SymbolName mySymbolName;
        private TimeSeriesProperties myTsProps;

        private ExtDataCacheItem myCacheItem;
        
        public ExtDataTimeSeries(SymbolName symbol, TimeSeriesProperties tsProps)
        {
            mySymbolName = symbol;
            myTsProps = tsProps;

            // The cache item is keyed by the decoded symbol, so the series reads only that
            // symbol's data.
            myCacheItem = new ExtDataCacheItem(mySymbolName.Decoded);
            
            myTsProps.TimeSeriesPropertiesChangedEvent += OnTimeSeriesPropertiesChanged;
            myCacheItem.Changed += myCacheItem_Changed;

            // Runs after subscribing so the initial status already shows an error the cache item
            // holds at construction.
            updateStatus();
        }

        /// <summary>
        /// Each branch nulls its field after detaching, so a second call skips both branches.
        /// </summary>
        protected override void dispose()
        {
            if (myTsProps != null)
            {
                myTsProps.TimeSeriesPropertiesChangedEvent -= OnTimeSeriesPropertiesChanged;
                myTsProps = null;
            }

            if (myCacheItem != null)
            {
                myCacheItem.Changed -= myCacheItem_Changed;
                myCacheItem.Dispose();
                myCacheItem = null;
            }
        }

        /// <summary>
        /// Status is refreshed before LastTimeChanged fires, so listeners reacting to the new last
        /// time already see the matching error or OK status.
        /// </summary>
        private void myCacheItem_Changed(IExtDataCacheItem source)
        {
            updateStatus();

            if (LastTimeChanged != null)
                LastTimeChanged(this);
            
        }

        /// <summary>
        /// Any property change, such as a new aggregation, reports the full MinValue to MaxValue
        /// range because every bar may be regrouped.
        /// </summary>
        private void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop)
        {
            if (TimelineChanged != null)
                TimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
        }

        #region FieldCollection Members

        public event FieldsChanged FieldsChanged;

        #endregion

        #region TimeSeriesAspect Members

        public bool Expired
        {
            get { return true; }
        }

        public TimeSeriesDataInfo GetDataInfo()
        {
            // FirstTime is always MinValue here, so the reported range runs from MinValue up to
            // the cache item's current last time.
            return new TimeSeriesDataInfo(FirstTime, LastTime, true);
        }

        #endregion

        #region TimeSeries Members

        public event BarsInRangeChanged BarsInRangeChanged;

        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            ExtDataTimeSeriesIterator it = new ExtDataTimeSeriesIterator(myTsProps.Aggregation, myCacheItem, d);
            DateTime tm = it.Time;
            return it;
        }

        #endregion

        #region Timeline Members

        public event TimelineChanged TimelineChanged;

        public event TimelineIdentityChanged TimelineIdentityChanged;

        public event LastTimeChanged LastTimeChanged;

        public event FirstTimeChanged FirstTimeChanged;
        
        /// <summary>
        /// Each instance is its own identity, so two series for the same symbol never count as one
        /// timeline.
        /// </summary>
        public object GetIdentity()
        {
            return this;
        }

        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            return ExtDataTimeIteratorFactory.Create(myTsProps.Aggregation, myCacheItem, d);
        }

        /// <summary>
        /// One session from Sunday to Saturday with bounds 0 and 60 * 24 - 1 = 1439, spanning a
        /// 1440-minute day, so every day is treated as fully open.
        /// </summary>
        private static readonly TradingSession[] ourDefaultTradingSessions = new TradingSession[] { new TradingSession(DayOfWeek.Sunday, DayOfWeek.Saturday, 0, 60 * 24 - 1) };
        /// <summary>
        /// Broken down once with a zero offset, and the same array is returned to every caller.
        /// </summary>
        private static readonly CanonicalSession[] ourDefaultCanonicalSessions = CanonicalSession.BreakDown(ourDefaultTradingSessions, new TimeSpan(0));
        public CanonicalSession[] GetSessions()
        {
            return ourDefaultCanonicalSessions;
        }

        public DateTime LastTime
        {
            get
            {
                // The cache item's last time is passed through its own ToUtcTime, so callers get
                // UTC.
                return myCacheItem.ToUtcTime(myCacheItem.LastTime);
            }
        }

        public DateTime FirstTime
        {
            get
            {
                // Paired with HasFirstTime returning false: MinValue means no known start, not a
                // real first bar.
                return DateTime.MinValue;
            }
        }

        public bool HasFirstTime
        {
            get { return false; }
        }

        #endregion

        public Aggregation GetAggregation()
        {
            return myTsProps.Aggregation;
        }


        /// <summary>
        /// Field lists depend only on the current aggregation and come from the facet's shared
        /// static arrays.
        /// </summary>
        public TimeSeriesField[] Fields
        {
            get
            {
                return ExtDataTimeSeriesFacet.GetFieldsFor(GetAggregation());
            }
        }

        public TimeSeriesField DefaultField
        {
            get
            {
                return ExtDataTimeSeriesFacet.GetDefaultFieldFor(GetAggregation());
            }
        }

        /// <summary>
        /// An error always wins, and OK is set only when the status is not already OK, so repeated
        /// good updates cause no extra SetStatus calls. For example, Error followed by a clean
        /// change gives one switch to OK, and a second clean change does nothing.
        /// </summary>
        private void updateStatus()
        {
            if (myCacheItem.IsError)
                SetStatus(StatusCode.Error, new SimpleStatusDescription(myCacheItem.ErrorDescription));
            else if (StatusCode != StatusCode.OK)
                SetStatus(StatusCode.OK, new SimpleStatusDescription(StatusCode.OK));
        }
    }
}
