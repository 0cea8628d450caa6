/*
 * Provides time series for external-data symbols by delegating the series, the field list and the
 * default field to the ZEDataRecordManager singleton. GetFieldsFor ignores its arguments and
 * returns the full field list. Session times are one fixed value for every symbol and session
 * index. Throttling reports off and its setters discard input, while the three flag properties
 * simply store what callers set.
 */
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ZEDataTimeSeriesFacet : TimeSeriesFacet
	{
		public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return ZEDataRecordManager.Instance.GetTimeSeries(symbol, timeSeriesProperties);
		}

		public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return ZEDataRecordManager.Instance.GetAllTimeSeriesFields().ToArray();
		}

		public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return ZEDataRecordManager.Instance.GetDefaultTimeSeriesField(symbol);
		}

		public SessionTimes GetSessionTimes(SymbolName symbol, int nSession)
		{
			return new SessionTimes(9, 0, 17, 0);
		}

		public bool ThrottleTimeSeriesUpdates
		{
			get { return false; }
			set { }
		}

		public int TimeSeriesUpdatesPerSecond
		{
			get { return 0; }
			set { }
		}

		public bool GaplessIntraday { get; set; }

		public bool UseCloseOnlyForDailyBars { get; set; }

		public bool FixSettleRange { get; set; }
	}
}
