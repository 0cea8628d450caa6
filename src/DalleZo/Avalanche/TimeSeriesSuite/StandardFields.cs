using System;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// The fields that time series of the kits and studies have in common: the bar prices, the
	/// tick fields, volume and open interest. All is not a field of any series: a change
	/// event carries it to say that every field changed.
	/// </summary>
	public class StandardFields
	{
		public static readonly TimeSeriesField None = TimeSeriesField.None;
		public static readonly TimeSeriesField All = new TimeSeriesField("All", typeof(object), "All Fields");

		public static readonly TimeSeriesField Open = new TimeSeriesField("Open", typeof(double), "Open");
		public static readonly TimeSeriesField High = new TimeSeriesField("High", typeof(double), "High");
		public static readonly TimeSeriesField Low = new TimeSeriesField("Low", typeof(double), "Low");
		public static readonly TimeSeriesField Close = new TimeSeriesField("Close", typeof(double), "Close");
		public static readonly TimeSeriesField HLCAvg = new TimeSeriesField("HLCAvg", typeof(double), "HLC Avg");
		public static readonly TimeSeriesField MidPoint = new TimeSeriesField("MidPoint", typeof(double), "Mid Point");
		public static readonly TimeSeriesField Last = new TimeSeriesField("Last", typeof(double), "Last");
		public static readonly TimeSeriesField Volume = new TimeSeriesField("Volume", typeof(int), "Volume");
		public static readonly TimeSeriesField OpenInterest = new TimeSeriesField("OpenInterest", typeof(int), "Open Interest");
		public static readonly TimeSeriesField TickCount = new TimeSeriesField("TickCount", typeof(int), "Tick Count");

		/// <summary>
		/// The tick and bid and ask fields are named as Time &amp; Sales reads them: Value, Size, Type, Flags.
		/// </summary>
		public static readonly TimeSeriesField Price = new TimeSeriesField("Value", typeof(double), "Price");
		public static readonly TimeSeriesField Size = new TimeSeriesField("Size", typeof(int), "Size");
		public static readonly TimeSeriesField BidAskSettleOrTrade = new TimeSeriesField("Type", typeof(BidAskSettleOrTrade), "Bid/Ask/Settle/Trade");
		public static readonly TimeSeriesField BidAskSettleOrTradeFlags = new TimeSeriesField("Flags", typeof(BidAskSettleOrTradeFlags), "Flags");
		public static readonly TimeSeriesField ExchangeTime = new TimeSeriesField("ExchangeTime", typeof(DateTime), "Exchange Time");
		public static readonly TimeSeriesField Qualifiers = new TimeSeriesField("Qualifiers", typeof(string), "Qualifiers");
		public static readonly TimeSeriesField ExtQualifiers = new TimeSeriesField("ExtQualifiers", typeof(string), "Extended Qualifiers");

		/// <summary>
		/// The single output field of a series that computes one value a bar.
		/// </summary>
		public static readonly TimeSeriesField DefaultDoubleField = new TimeSeriesField("DefaultValue", typeof(double), "Value");

		/// <summary>
		/// Every standard field, for lookups by name.
		/// </summary>
		public static readonly TimeSeriesField[] AsArray = new TimeSeriesField[] {
			Open, High, Low, Close, HLCAvg, MidPoint, Last, Volume, OpenInterest, TickCount,
			Price, Size, BidAskSettleOrTrade, BidAskSettleOrTradeFlags, ExchangeTime, Qualifiers, ExtQualifiers,
			DefaultDoubleField
		};
	}
}
