using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.KitSupport
{
	#region MdsRecordFields
	#region Doc
	/// <summary>
	/// <para>
	/// This class stores a list of standard record fields for that a reference.
	/// </para>
	/// <para>
	/// For example, you wanted a record field that stored the recent "last" price for a
	/// specific record.  You may use the field below to access this.
	///</para>
	/// </doc>
	/// </summary>
	#endregion
	public abstract class MdsRecordFields : StandardRecordFields
	{
		#region Private Vars
		#region Conditions
		/// <summary>
		/// The Fast Market bit flag.
		/// </summary>
		public const int CONDITION_BIT_FAST = 0x0001;
		/// <summary>
		/// The End-of-Period Trading Condition bit flag.
		/// </summary>
		public const int CONDITION_BIT_SETTLE = 0x0002;
		/// <summary>
		/// The New High bit flag.
		/// </summary>
		public const int CONDITION_BIT_NEWHIGH = 0x0004;
		/// <summary>
		/// The New Low bit flag.
		/// </summary>
		public const int CONDITION_BIT_NEWLOW= 0x0008;
		/// <summary>
		/// The Nominal bit flag.
		/// </summary>
		public const int CONDITION_BIT_NOMINAL= 0x0010;
		/// <summary>
		/// The Actual Volume conditional bit flag
		/// </summary>
		public const int CONDITION_BIT_VOLUMEACTUAL = 0x0100;
		/// <summary>
		/// The Actual Open-Interest bit flag.
		/// </summary>
		public const int CONDITION_BIT_OPENINTACTUAL= 0x0200;
		#endregion

		#region Options
		/// <summary>
		/// Option bits are independent flags in the low nibble. For example, 0x0005 means PUT plus
		/// DTE-uses-trading-days, and 0x000F sets all four. The values overlap the CONDITION_BIT
		/// values, so they must only be tested against an options value, never against a condition
		/// value.
		/// </summary>
		public const int OPTION_BIT_PUT= 0x0001;
		/// <summary>
		/// Bit value 2.
		/// </summary>
		public const int OPTION_BIT_YIELDBASED= 0x0002;
		/// <summary>
		/// Bit value 4.
		/// </summary>
		public const int OPTION_BIT_DTEUSESTRDAYS= 0x0004;
		/// <summary>
		/// Bit value 8. This is the highest option bit defined here.
		/// </summary>
		public const int OPTION_BIT_STRIKE_TRUNCATED_QUARTERS= 0x0008;
		#endregion
		#endregion
	
		#region --- MDS RecordFields ---
		/// <summary>
		/// Instruments containing information about a subscribed instrument in Mds.
		/// </summary>
		#region QUALIFIED_NAME
		/// <doc type="RecordField">
		/// <remarks>
		/// Fully qualified name retrieved from our calculated offsets
		///</remarks>
		/// </doc>
		public static RecordField QUALIFIED_NAME = new RecordField( "QualifiedName", "qname", typeof( string ), IS_DEBUG );
		#endregion
		#region Strike_Int
		/// <doc type="RecordField">
		/// <remarks>
		/// Strike_Int is the strike price of option/combination.
		/// For 25 we adjust this value.
		///
		/// <para>Default Value is 0.</para>
		///</remarks>
		/// </doc>
		public static RecordField STRIKE_INT = new RecordField( "StrikeInt", "strI", typeof( int ), IS_DEBUG );
		#endregion
		#region StrikeX
		/// <doc type="RecordField">
		/// <remarks>
		/// Needs to be calculated by the user and returned from a MetaDataFunction.
		///</remarks>
		/// </doc>
		public static RecordField STRIKE_X = new RecordField( "StrikeX", "strX", typeof( int ), IS_DEBUG );
		#endregion
		#endregion

		/// <summary>
		/// Returns a static array of the record fields
		/// </summary>
		public static RecordField[] AsArray()
		{
			// This returns the shared array itself, not a copy. A caller that overwrites an
			// element changes the list every other caller of AsArray sees. STRIKE_INT and STRIKE_X
			// are declared on this class but are not in the list.
			return(ourArray);
		}


		#region Private Vars
		/// <summary>
		/// Static initializers run in textual order. This array must stay below QUALIFIED_NAME, or
		/// that entry would be captured as null. QUALIFIED_NAME is not readonly, so reassigning it
		/// later does not change what this array holds.
		/// </summary>
		private static readonly RecordField[] ourArray = new RecordField[] 
		{ 
			StandardRecordFields.LAST,
			StandardRecordFields.PREV1,
			StandardRecordFields.PREV2,
			StandardRecordFields.PREV3,
			StandardRecordFields.HIGH,
			StandardRecordFields.LOW,
			StandardRecordFields.BID,
			StandardRecordFields.PREVBID1,
			StandardRecordFields.PREVBID2,
			StandardRecordFields.PREVBID3,
			StandardRecordFields.ASK,
			StandardRecordFields.PREVASK1,
			StandardRecordFields.PREVASK2,
			StandardRecordFields.PREVASK3,
			StandardRecordFields.OPEN,
			StandardRecordFields.OPEN2,
			StandardRecordFields.CLOSE,
			StandardRecordFields.CLOSE2,
			StandardRecordFields.SUSPEND1,
			StandardRecordFields.SUSPEND2,
			StandardRecordFields.RESUME1,
			StandardRecordFields.RESUME2,
			StandardRecordFields.PREV_SETTLE,
			StandardRecordFields.VOLUME,
			StandardRecordFields.OPEN_INT,
			StandardRecordFields.VOLUME_0,
			StandardRecordFields.OPEN_INT_0,
			StandardRecordFields.EXPIRATION,
			StandardRecordFields.LAST_TIME,
			StandardRecordFields.PREV1_TIME,
			StandardRecordFields.PREV2_TIME,
			StandardRecordFields.PREV3_TIME,
			StandardRecordFields.YIELD,
			StandardRecordFields.ISSUE,
			StandardRecordFields.COUPON,
			StandardRecordFields.CONTRIBUTOR,
			StandardRecordFields.PREV_WHO1,
			StandardRecordFields.PREV_WHO2,
			StandardRecordFields.PREV_WHO3,
			StandardRecordFields.CONDITION_FLAG,
			StandardRecordFields.BID_SIZE,
			StandardRecordFields.ASK_SIZE,
			StandardRecordFields.PLATTS_FREQ,
			StandardRecordFields.PLATTS_CURRENCY,
			StandardRecordFields.PLATTS_UNITS,
			StandardRecordFields.PLATTS_CATEGORY,
			StandardRecordFields.PLATTS_INDEX,
			StandardRecordFields.PLATTS_YINDEX,
			StandardRecordFields.PREV_OPEN,
			StandardRecordFields.PREV_HIGH,
			StandardRecordFields.PREV_LOW,
			StandardRecordFields.TRADE_SIZE,
			StandardRecordFields.BASE,
			StandardRecordFields.STRIKE,
			StandardRecordFields.RAW_STRIKE,
			StandardRecordFields.EXCHANGE,
			StandardRecordFields.DESCRIPTION,
			StandardRecordFields.UPDATE_NUMBER,
			StandardRecordFields.ROOT,
			StandardRecordFields.TYPE,
			StandardRecordFields.DELAY,
			StandardRecordFields.DTE,
			StandardRecordFields.TREND,
			StandardRecordFields.SPEC,
			StandardRecordFields.DELIVERY,
			StandardRecordFields.BID_ASK,
			StandardRecordFields.SYMBOL,
			StandardRecordFields.NET_CHANGE,
			StandardRecordFields.CONDITION_FLAG_DEBUG,
			StandardRecordFields.IS_FAST_MARKET,
			StandardRecordFields.IS_SETTLE,
			StandardRecordFields.IS_BIDASKMORECURRENT,
			StandardRecordFields.IS_BIDASKLESSCURRENT,
			StandardRecordFields.NEW_SETTLE,
			StandardRecordFields.DTE_TD,			
			StandardRecordFields.UND_INSTRUMENT,
			StandardRecordFields.OPT_FLAGS,
			StandardRecordFields.OPT_FLAGS_DEBUG,
			StandardRecordFields.IS_PUT,
			StandardRecordFields.IS_YIELD_BASED,
			StandardRecordFields.IS_DTE_USES_TRDAYS,		
			StandardRecordFields.IS_TRUNCATED_QUARTERS_STRIKE,			
			StandardRecordFields.PERCENT_CHANGE,
			StandardRecordFields.DATE,
			StandardRecordFields.MIDPOINT,
			StandardRecordFields.PREV_MIDPOINT,
			StandardRecordFields.MIDPOINT_CHANGE,
			StandardRecordFields.PLATTS_INDEX_CHANGE,
			StandardRecordFields.RANGE,
			StandardRecordFields.RECENT,
			StandardRecordFields.IS_ESTIMATED_VOLUME,
			StandardRecordFields.IS_ESTIMATED_OPEN_INTEREST,		
			QUALIFIED_NAME,
			StandardRecordFields.OPTION_MONTH,
			StandardRecordFields.OPTION_MONTH_LETTER,
			StandardRecordFields.OPTION_YEAR,
			StandardRecordFields.EXPIRED,
			StandardRecordFields.KIT_ID,
			StandardRecordFields.KIT_Name,
		};
		#endregion
	}
	#endregion /// --End MdsRecordFields
}
