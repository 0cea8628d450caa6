/*
 * Collects a fixed list of record fields into one static array that callers read through AsArray.
 * The class is abstract and has only a protected constructor, so it is used through its static
 * member rather than by creating instances. The list is built once, when the class is initialized,
 * and is then shared by every caller.
 */
namespace DalleZo.Avalanche.KitSupport
{
	using DalleZo.Avalanche.RecordSuite;

	public abstract class ESignalRecordFields : DalleZo.Avalanche.RecordSuite.StandardRecordFields
	{

		/// <summary>
		/// The list is grouped into identifiers and exchanges, prices and sizes, boolean flags,
		/// times, and descriptive or derived fields, in that order. VOLUME, LAST_TIME and
		/// PERCENT_CHANGE each appear twice, so Length is larger than the number of distinct
		/// fields. Code that needs each field once must remove repeats itself.
		/// </summary>
		static readonly DalleZo.Avalanche.RecordSuite.RecordField[] ourArray =
											 {
												 SYMBOL,
												 LISTEXCHANGE,
												 BIDEXCHANGE,
												 ASKEXCHANGE,
												 TRADEEXCHANGE,
												 TICK,
												 OPEN,
												 HIGH,
												 LOW,
												 CLOSE,
												 VOLUME,
												 OPEN_INT,
												 VOLUME_0,
												 OPEN_INT_0,
												 LAST,
												 LAST_TIME,

												 ASK,
												 BID,
												 ASK_SIZE,
												 BID_SIZE,
												 NET_CHANGE,
												 VOLUME,
												 TRADEPRICE,
												 TRADE_SIZE,
												 BIDTICK,
												 PERCENT_CHANGE,
												 NEW_SETTLE,
												 SETTLEMENTTIME,
												 ACC_VOLUME,
												 UPC,

												 ISFUTURE,
												 ISLOWCOST,
												 ISFREE,
												 ISOPTION,
												 ISTRADE,
												 ISQUOTE,
												 ISREALTIMEBID,
												 ISREALTIMEASK,
												 ISSNAPSHOT,
												 ISREADY,
												 ISLASTVALID,
												 ISINTERNATIONAL,
												 ISFORMT,
												 ISREALTIME,
												 ISBIDWANTED,
												 ISASKWANTED,
												 ISUNPRICEDBID,
												 ISUNPRICEDASK,

												  LAST_TIME,
												 DATE,
												 DATACHANGETIME,
												 UPDATE_TIME,
												 OPEN_TIME,

												 HIGH52WEEK,
												 LOW52WEEK,
												 DATE52WEEKHIGH,
												 DATE52WEEKLOW,
												 BASECODE,
												 EXCHANGE,
												 COMPANYNAME,
												 ASSETS,
												 AVERAGE_VOLUME,
												 COUPON,
												 CURRENCY_CODE,
												 CUSIP,
												 DESCRIPTION,
												 KASSAPRICE,
												 MATURITY,
												 MATURITY_DATE,
												 MID_PRICE,
												 NAV,
												 SOES_SIZE,
												 CDATE,
												 YIELD,
												 YIELD_7DAY,
												 YIELD_7DAY_EFF,
												 FORMT_LAST,
												 DELAY,
												 PREV_SETTLE,
												 UND_INSTRUMENT,
												 STRIKE,
												 PERCENT_CHANGE,
												 EXPIRATION,
												 LAST_TRADING_DAY,
												 CURRENT_TRADING_DAY,
												 DELIVERY,
												 RANGE,
												 MIDPOINT,
												 DTE,
												 DTE_TD,
												 IS_YIELD_BASED,
												 IS_DTE_USES_TRDAYS,
												 IS_TRUNCATED_QUARTERS_STRIKE,
												 IS_PUT,
												 TYPE,
												 RECENT,
												 MARKET,
												 PREV_NET_CHANGE,
												 PREV1,
												 PREV2,
												 PREV3,
												 PREVASK1,
												 PREVASK2,
												 PREVASK3,
												 PREVBID1,
												 PREVBID2,
												 PREVBID3,
												 PREV1_TIME,
												 PREV2_TIME,
												 PREV3_TIME,
												 IS_SETTLE,
												 IS_BIDASKMORECURRENT,
												 IS_BIDASKLESSCURRENT,
												 IS_FAST_MARKET,
												 POINT_VALUE,
												 MIN_MOVE,
												 MSTATUS,
												 BID_QUALIFIERS_CODED,
												 BID_QUALIFIERS,
												 ASK_QUALIFIERS_CODED,
												 ASK_QUALIFIERS,
												 LAST_QUALIFIERS_CODED,
												 LAST_QUALIFIERS,
												 BID_SEQNUM,
												 ASK_SEQNUM,
												 LAST_SEQNUM,
												 CONTRACTLOW,
												 CONTRACTHIGH,
												 KIT_ID,
												 KIT_Name
											 };

		/// <summary>
		/// Returns the shared static array itself, not a copy. Because readonly only fixes the
		/// reference, a caller that writes into an element changes what every later caller sees.
		/// </summary>
		public static DalleZo.Avalanche.RecordSuite.RecordField[] AsArray()
		{
			return ourArray;
		}

		/// <summary>
		/// Being protected, this constructor only lets derived classes be built, and it does
		/// nothing beyond the base constructor.
		/// </summary>
		protected ESignalRecordFields()
		{
		}
	}


}
