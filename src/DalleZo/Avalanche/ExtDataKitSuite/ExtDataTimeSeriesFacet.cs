/*
 * Acts as the factory and field catalogue for the external data time series. GetTimeSeriesFor
 * creates a new ExtDataTimeSeries per request. The static GetFieldsFor and GetDefaultFieldFor
 * choose fields by aggregation type, and the series reuses them. Session times and update
 * throttling are fixed values. The three option flags are static, so they hold across all facet
 * instances.
 */
using System.ServiceModel;


using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;


namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ExtDataTimeSeriesFacet : TimeSeriesFacet
    {
        /// <summary>
        /// Instance properties read and write static fields, so setting a flag through any facet
        /// changes it for every facet.
        /// </summary>
        private static bool ourGaplessIntraday = false;
        public bool GaplessIntraday
        {
            get { return ourGaplessIntraday; }
            set { ourGaplessIntraday = value; }
        }

        private static bool ourUseCloseOnlyForDailyBars = false;
        public bool UseCloseOnlyForDailyBars
        {
            get { return ourUseCloseOnlyForDailyBars; }
            set { ourUseCloseOnlyForDailyBars = value; }
        }

        private static bool ourFixSettleRange = true;
        public bool FixSettleRange
        {
            get { return ourFixSettleRange; }
            set { ourFixSettleRange = value; }
        }

        #region TimeSeriesFacet Members

        public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
        {
            return GetFieldsFor(timeSeriesProperties.Aggregation);
        }

        public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
        {
            return GetDefaultFieldFor(timeSeriesProperties.Aggregation);
        }

        #endregion

        #region TimeSeriesFacet Members

        /// <summary>
        /// Each call creates a separate series with its own cache item and subscriptions; nothing
        /// is shared or reused between calls.
        /// </summary>
        public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
        {
            return new ExtDataTimeSeries(symbol, timeSeriesProperties);
        }

        #endregion

        #region TimeSeriesFacet Members

        public SessionTimes GetSessionTimes(SymbolName symbol, int nSession)
        {
            // Returns 9, 0, 17, 0 whatever symbol or session index is asked for.
            return new SessionTimes(9, 0, 17, 0);
        }

        /// <summary>
        /// Throttling is always on; assignments are accepted but ignored.
        /// </summary>
        public bool ThrottleTimeSeriesUpdates
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Always 5; the setter drops the value.
        /// </summary>
        public int TimeSeriesUpdatesPerSecond
        {
            get { return 5; }
            set { }
        }


        #endregion

        #region private

        /// <summary>
        /// Daily, weekly and monthly bars carry OpenInterest, which the intraday list lacks.
        /// </summary>
        private static readonly TimeSeriesField[] DAILY_WEEKLY_MONTHLY_FIELD_STORAGE = new TimeSeriesField[] {
            StandardFields.Open,
            StandardFields.High,
            StandardFields.Low,
            StandardFields.Close,
            StandardFields.Volume,
            StandardFields.OpenInterest};

        /// <summary>
        /// Intraday bars add HLCAvg and TickCount to the OHLC and volume fields.
        /// </summary>
        private static readonly TimeSeriesField[] INTRADAY_FIELD_STORAGE = new TimeSeriesField[] {
            StandardFields.Open,
            StandardFields.High,
            StandardFields.Low,
            StandardFields.Close,
            StandardFields.HLCAvg,
            StandardFields.Volume,
            StandardFields.TickCount};

        private static readonly TimeSeriesField[] TICK_FIELD_STORAGE = new TimeSeriesField[] {
            StandardFields.Price,
            StandardFields.Size};

        /// <summary>
        /// Bid, ask, settle or trade records pair the price and size with a type and its flags.
        /// </summary>
        private static readonly TimeSeriesField[] BATE_FIELD_STORAGE = new TimeSeriesField[] {
            StandardFields.BidAskSettleOrTrade,
            StandardFields.Price,
            StandardFields.Size,
            StandardFields.BidAskSettleOrTradeFlags};

        /// <summary>
        /// Returns the shared static arrays themselves, so altering an element would affect every
        /// series. Any type other than Tick, BidsAsksAndTrades or Intraday gets the daily, weekly
        /// and monthly list.
        /// </summary>
        public static TimeSeriesField[] GetFieldsFor(Aggregation agg)
        {
            if (agg.AggregationType == AggregationType.Tick)
                return TICK_FIELD_STORAGE;
            else if (agg.AggregationType == AggregationType.BidsAsksAndTrades)
                return BATE_FIELD_STORAGE;
            else if (agg.AggregationType == AggregationType.Intraday)
                return INTRADAY_FIELD_STORAGE;
            else
                return DAILY_WEEKLY_MONTHLY_FIELD_STORAGE;
        }

        /// <summary>
        /// BidsAsksAndTrades gets None as its default field. Intraday and all other bar types fall
        /// through to Close.
        /// </summary>
        public static TimeSeriesField GetDefaultFieldFor(Aggregation ag)
        {
            if (ag.AggregationType == AggregationType.Tick)
                return StandardFields.Price;
            else if (ag.AggregationType == AggregationType.BidsAsksAndTrades)
                return StandardFields.None;
            else
                return StandardFields.Close;
        }
        #endregion

    }
}
