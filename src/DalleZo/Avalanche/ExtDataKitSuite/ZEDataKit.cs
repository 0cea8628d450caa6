/*
 * Presents the ZE kit as one object that implements the time series, symbol info and record facets
 * by forwarding every member to one of three private facet objects. Its lifetime is tied to the
 * shared ZEDataManager: construction calls Connect and Dispose calls Disconnect, so each kit
 * should be disposed once it is no longer used. Settings such as throttling and update rates live
 * only in the facets; the kit itself holds no state beyond them.
 */
using System;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The kit of the economic data service symbols (prefix ZE): records, time series and symbol
	/// information through the ZE facets. Creating it signs in to the service.
	/// </summary>
	public class ZEDataKit : Kit, IDisposable, TimeSeriesFacet, SymbolInfoFacet, RecordFacet
	{
		/// <summary>
		/// Returned by KitPrefix. Being static and readonly, every instance reports the same
		/// prefix.
		/// </summary>
		public static readonly string KIT_PREFIX = "ZE";

		/// <summary>
		/// The facets are created with the kit and live as long as it does. The time series members
		/// below all forward here, so their settings are stored in this object, not in the kit.
		/// </summary>
		private ZEDataTimeSeriesFacet myTsFacet = new ZEDataTimeSeriesFacet();
		private ZEDataSymbolInfoFacet mySiFacet = new ZEDataSymbolInfoFacet();
		private ZEDataRecordFacet myRecordFacet = new ZEDataRecordFacet();

		public ZEDataKit()
		{
			// The connection belongs to the shared ZEDataManager instance, not to this kit, so
			// other users of the manager see the same connection.
			ZEDataManager.Instance.Connect();
		}

		public void Dispose()
		{
			// Acts on the shared manager instance rather than on anything owned by this kit.
			ZEDataManager.Instance.Disconnect();
		}

		public string KitPrefix
		{
			get { return KIT_PREFIX; }
		}

		#region TimeSeries Facet

		public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return myTsFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);
		}

		public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return myTsFacet.GetFieldsFor(symbol, timeSeriesProperties);
		}

		public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			return myTsFacet.GetDefaultFieldFor(symbol, timeSeriesProperties);
		}

		public SessionTimes GetSessionTimes(SymbolName symbol, int nSession)
		{
			return myTsFacet.GetSessionTimes(symbol, nSession);
		}

		/// <summary>
		/// The kit keeps no copy of these values; every read goes straight to the time series
		/// facet, so it always reflects the facet's current state.
		/// </summary>
		public bool ThrottleTimeSeriesUpdates
		{
			get { return myTsFacet.ThrottleTimeSeriesUpdates; }
			set { myTsFacet.ThrottleTimeSeriesUpdates = value; }
		}

		public int TimeSeriesUpdatesPerSecond
		{
			get { return myTsFacet.TimeSeriesUpdatesPerSecond; }
			set { myTsFacet.TimeSeriesUpdatesPerSecond = value; }
		}

		public bool GaplessIntraday
		{
			get { return myTsFacet.GaplessIntraday; }
			set { myTsFacet.GaplessIntraday = value; }
		}

		public bool UseCloseOnlyForDailyBars
		{
			get { return myTsFacet.UseCloseOnlyForDailyBars; }
			set { myTsFacet.UseCloseOnlyForDailyBars = value; }
		}

		public bool FixSettleRange
		{
			get { return myTsFacet.FixSettleRange; }
			set { myTsFacet.FixSettleRange = value; }
		}

		#endregion

		#region Symbol Info Facet

		public bool IsQuotesOnlySymbol(SymbolName s)
		{
			return mySiFacet.IsQuotesOnlySymbol(s);
		}

		public LiveFormatDef GetFormatDefFor(SymbolName s)
		{
			return mySiFacet.GetFormatDefFor(s);
		}

		/// <summary>
		/// The isSnapshot overloads pass the flag through unchanged; the kit adds no handling of
		/// its own.
		/// </summary>
		public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
		{
			return mySiFacet.GetFormatDefFor(s, isSnapshot);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s)
		{
			return mySiFacet.GetErgonomicNameFor(s);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
		{
			return mySiFacet.GetErgonomicNameFor(s, isSnapshot);
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
		{
			return mySiFacet.GetTimeZoneOffsetFor(s);
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
		{
			return mySiFacet.GetTimeZoneOffsetFor(s, isSnapshot);
		}

		#endregion

		#region Record Facet

		public RecordField[] GetFields()
		{
			return myRecordFacet.GetFields();
		}

		public Record GetRecordFor(SymbolName symbol)
		{
			return myRecordFacet.GetRecordFor(symbol);
		}

		public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
		{
			return myRecordFacet.GetRecordFor(symbol, isSnapshot);
		}

		public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime)
		{
			return myRecordFacet.GetHistoricRecordFor(symbol, forWhen, ag, exactTime);
		}

		/// <summary>
		/// Record throttling is separate from ThrottleTimeSeriesUpdates: this one lives in the
		/// record facet, the other in the time series facet.
		/// </summary>
		public bool ThrottleRecordUpdates
		{
			get { return myRecordFacet.ThrottleRecordUpdates; }
			set { myRecordFacet.ThrottleRecordUpdates = value; }
		}

		#endregion
	}
}
