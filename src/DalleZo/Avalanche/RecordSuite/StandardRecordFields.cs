using System;
using System.Reflection;
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RecordSuite
{

	#region StandardRecordFields
	#region Doc
	/// <summary>
	/// <para>
	/// This class stores a list of standard record fields for that a reference.
	/// </para>
	/// <para>
	/// For example, you wanted a record field that stored the recent "last" price for a
	/// specific record.  You may use the field below to access this.
	///</para>
	/// <example>
	/// <code language="C++">
	///	void MyClass::AnOperation( Record* r_ )
	///	{
	///		std::cout<<"Last Price: "<<r_->GetFieldValue( LAST )<<std::endl;
	///	}
	/// </code>
	/// <code language="Study Language">
	///	&lt;?
	///	var myRecord = GetRecordForDefaultSymbol();
	///	myRecord += LAST;
	///	&gt;
	///</code>
	/// </example>
	/// <para>
	///		The above shows two methods of printing out the LAST price using this class.
	///		The first, using pure-c++, requires that you always use the namespace prefix to
	///		enable this feature.  Although it's not shown, this is also enabled within the EzLanguage splits,
	///		which are much simpler to use.
	///	</para>
	/// <para>
	///		The second split is an example for using this within Study Language.
	/// </para>
	/// </doc>
	/// </summary>
	public abstract class StandardRecordFields 
	{
		#region Private Vars
	  /// <summary>
	  /// This is static readonly rather than const, so it is read while the type initializer runs.
	  /// It is declared first, so the field initializers below that pass IS_DEBUG see its assigned
	  /// value. Today that value is false, so those fields get the same last argument as the ones
	  /// that pass false.
	  /// </summary>
	  protected static readonly bool IS_DEBUG = false;
		#endregion

		#region Furture Specific Fields(Pound-Sign Fields)
	  #region Price Fields
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest Price. If there's an error in 
		/// retrieving the LAST price, then the field returns 0.
		/// </remarks>
		/// </doc>
		public static readonly RecordField LAST = new RecordField( "Last", "L", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the highest Price this period. If there 
		/// is an error in retrieving the data, then the field returns 0.
		/// </remarks>
		/// </doc>
		public static readonly RecordField HIGH = new RecordField( "High", "Hi", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the lowest Price this period. If there 
		/// is an error in retrieving the data, then the field returns 0.
		/// </remarks>
		/// </doc>
		public static readonly RecordField LOW = new RecordField( "Low", "Lo",typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest Ask Price. If there 
		/// is an error in retrieving the data, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField ASK = new RecordField( "Ask", "A", typeof( Price ) );


		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest Bid Price. If there 
		/// is an error in retrieving the data, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField BID = new RecordField( "Bid", "B", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the previous Price. If there is an error in 
		/// retrieving the PREV1 price, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV1 = new RecordField( "Prev1", "P1", typeof( Price ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the previous Price. If there is an error in 
		/// retrieving the PREV2 price, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV2 = new RecordField( "Prev2", "P2", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the previous Price. If there is an error in 
		/// retrieving the PREV3 price, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV3 = new RecordField( "Prev3", "P3", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the previous BID price.
		/// </remarks>
		/// </doc>
		public static readonly RecordField PREVBID1 = new RecordField( "PrvBid1", "PB1", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the second to the last BID price.
		/// </remarks>
		/// </doc>
		public static readonly RecordField PREVBID2 = new RecordField( "PrvBid2", "PB2", typeof( Price ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the third to the last BID price.
		/// </remarks>
		/// </doc>
		public static readonly RecordField PREVBID3 = new RecordField( "PrvBid3", "PB3", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the previous ASK price.
		/// </remarks>
		/// </doc>
		public static readonly RecordField PREVASK1 = new RecordField( "PrvAsk1", "PA1", typeof( Price ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the second to the last ASK price.
		/// </remarks>
		/// </doc>
		public static readonly RecordField PREVASK2 = new RecordField( "PrvAsk2", "PA2", typeof( Price ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the third to the last ASK price.
		/// </remarks>
		/// </doc>
		public static readonly RecordField PREVASK3 = new RecordField( "PrvAsk3", "PA3", typeof( Price ) );
		
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest open price. If there is an error 
		/// in retrieving the OPEN price, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField OPEN = new RecordField( "Open", "O", typeof( Price ) );
		/// <summary>
		/// This is a second open price, with the same Price type as OPEN.
		/// </summary>
		public static readonly RecordField OPEN2 = new RecordField( "Open2", "O2", typeof( Price ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest close price. If there is an error 
		/// in retrieving the CLOSE price, then the field returns 0.
		/// 
		/// </remarks>
		/// </doc>
		public static readonly RecordField CLOSE = new RecordField( "Close", "C", typeof( Price ) );
		/// <summary>
		/// This is a second close price, with the same Price type as CLOSE.
		/// </summary>
		public static readonly RecordField CLOSE2 = new RecordField( "Close2", "C2", typeof( Price ) );
		/// <summary>
		/// Its short names start with lowercase "s". Short names are compared as given, so they
		/// must not be normalised.
		/// </summary>
		public static readonly RecordField SUSPEND1 = new RecordField( "Susp1", "s1", typeof( Price ) );
		/// <summary>
		/// Pair of SUSPEND1, with the same Price type.
		/// </summary>
		public static readonly RecordField SUSPEND2 = new RecordField( "Susp2", "s2", typeof( Price ) );
		/// <summary>
		/// Its short names start with lowercase "r", in the same style as the suspend fields.
		/// </summary>
		public static readonly RecordField RESUME1 = new RecordField( "Resm1", "r1", typeof( Price ) );
		/// <summary>
		/// Pair of RESUME1, with the same Price type.
		/// </summary>
		public static readonly RecordField RESUME2 = new RecordField( "Resm2", "r2", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		///  Use this record field to retrieve the previous settlement price.  If there is an error 
		/// in retrieving the PREV_SETTLE price, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_SETTLE = new RecordField( "OldSet", "PS", typeof( Price ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Type is DateTime
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_SETTLETIME = new RecordField( "PrevSettleTime", "PrevSetTime", typeof( DateTime ), false );

	  #endregion

		#region Volume Fields
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest volume. If there is an error in 
		/// retrieving the VOLUME, then the field returns 0.
		///
		///<para>
		/// Note: This volume is the channel TOTAL volume for all contracts. 
		/// To retrieve individual volume use RecordField <see cref="VOLUME_0"/>
		/// </para>
		/// </remarks>
		/// </doc>
		public static readonly RecordField VOLUME = new RecordField( "Volume", "V", typeof( long ) );
		
		/// <doc type="RecordField">
		/// <remarks>
		/// Use thes record field to retrieve the latest open interest. If there is an error in 
		/// retrieving the OPEN_INT, then the field returns 0.
		///
		///<para>
		/// Note: This open interest is the channel TOTAL open interest for all contracts. 
		/// To retrieve individual open interest use RecordField <see cref="OPEN_INT_0"/>
		/// </para>
		/// </remarks>
		/// </doc>
		public static readonly RecordField OPEN_INT = new RecordField( "OpenInt", "OI", typeof( int ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use thes record field to retrieve the latest volume for the CURRENT contract ONLY! 
		/// This value is DIFFERENT than <see cref="VOLUME"/>. If there is an error in 
		/// retrieving the VOLUME_0, then the field returns 0.
		///</remarks>
		/// </doc>
		public static readonly RecordField VOLUME_0 = new RecordField( "Volume0", "V0", typeof( long ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use thes record field to retrieve the latest open interest. If there is an error in 
		/// retrieving the OPEN_INT_0, then the field returns 0.
		/// </remarks>
		/// </doc>
		public static readonly RecordField OPEN_INT_0 = new RecordField( "OpenInt0", "OI0", typeof( int ), false );

		#endregion

		#region Expiration, Trade/Settle times
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the expiration date. Note that 
		/// this field functions differently for combination products.
		///</remarks>
		/// </doc>
		public static readonly RecordField EXPIRATION = new RecordField( "Exp", "Et", typeof( Date ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest time.  If There is an error in the
		/// retrieving the LAST_TIME field.  Then this record will be the UNIX_TIME_ZERO value,
		/// <para>"Jan 1, 1970 00:00:00 GMT"</para>
		///</remarks>
		/// </doc>
		public static readonly RecordField LAST_TIME = new RecordField( "Time", "t", typeof( DateTime ) );

    /// <summary>
    /// Doc-Type="RecordField"
    /// <para>
    /// Use this record field to retrieve the previous date/time stamp.  
    /// </para>
    /// </summary>
		public static readonly RecordField PREV1_TIME = new RecordField( "PrvTm1", "P1t", typeof( DateTime ) );
    /// <summary>
    /// Doc-Type="RecordField"
    /// <para>
    /// Use this record field to retrieve the second to the last date/time stamp.  
    /// </para>
    /// </summary>
		public static readonly RecordField PREV2_TIME = new RecordField( "PrvTm2", "P2t", typeof( DateTime ) );

    /// <summary>
    /// Doc-Type="RecordField"
    /// <para>
    /// Use this record field to retrieve the third to the last date/time stamp.  
    /// </para>
    /// </summary>
		public static readonly RecordField PREV3_TIME = new RecordField( "PrvTm3", "P3t", typeof( DateTime ) );
		#endregion

		#region Bond Code
		/// <doc type="RecordField">
		/// <remarks>
		/// Used yield.
		///<para>Default Value is 0.</para>
		///</remarks>
		/// </doc>
		public static readonly RecordField YIELD = new RecordField( "Yield", "Y", typeof( double ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Time.
		/// <para>Default Value is UTC (sec) 0x0</para>
		///</remarks>
		/// </doc>
		public static readonly RecordField ISSUE = new RecordField( "Issue", "Iss", typeof( DateTime ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Used for bond instruments.  One of the coupon quotes.  You can find all the quotes
		/// by using Transformations.
		///<para>Default Value is 0.</para>
		///</remarks>
		/// </doc>
		public static readonly RecordField COUPON = new RecordField( "Coupon", "Coupon", typeof( string ) );
		#endregion

		#region FutureMetaKit RecordFields
		#region --- FutureMetaKit RecordFields Doc ---
		/// <summary>
		/// <para>
		/// Instruments containing information directly from the MINOZO/fs data stream.	
		/// </para>
		/// <para>
		/// Note: When requesting web symbols (for instance from the MetaSymbolDialogs all
		/// fields with IS_WEB_SUPPLIED types will always be "ready", and should not be checked first.
		/// </para>
		/// </summary>
		#endregion --- Doc ---
		#region Conditions
		/// <doc type="RecordField">
		/// <remarks>
		/// Determines information about the trade condition.  
		/// </remarks>
		/// </doc>
		public static readonly RecordField CONDITION_FLAG = new RecordField( "CondCode", "Cond", typeof( int ), IS_DEBUG );
		/// <summary>
		/// This is the string companion of CONDITION_FLAG. It takes the same IS_DEBUG argument, so
		/// the two always agree on that setting.
		/// </summary>
		public static readonly RecordField CONDITION_FLAG_DEBUG = new RecordField( "CondCodeDebug", "CondDbg", typeof( string ), IS_DEBUG );

		/// <doc type="RecordField">
		/// <remarks>
		/// Calculates if the trading condition means it's the end of period.  IsSettle
		/// returns true also for closes/opens, of any kind, because they mean 
		/// something settled.
		/// </remarks>
		/// </doc>
		public static readonly RecordField IS_SETTLE = new RecordField( "IsSettle", "Stl", typeof( bool ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// Whether commodity is currently in fast market.
		/// </remarks>
		/// </doc>
		public static readonly RecordField IS_FAST_MARKET = new RecordField( "IsFastMarket", "FM", typeof( bool ), false );

		#endregion
		/// <summary>
		/// Priced like PREV_SETTLE. Only NEW_SETTLE, not NEW_SETTLETIME or SETTLE_CHANGE, is in the
		/// MdsRecordFields subset.
		/// </summary>
		public static readonly RecordField NEW_SETTLE = new RecordField( "NewSettle", "NewSet", typeof( Price ) );
		/// <summary>
		/// This holds a DateTime, not a Date, unlike the Date-typed fields such as EXPIRATION.
		/// </summary>
		public static readonly RecordField NEW_SETTLETIME = new RecordField( "NewSettleTime", "NewSetTime", typeof( DateTime ) );
		/// <summary>
		/// This is Price-typed, so it carries the same representation as the settle prices.
		/// </summary>
		public static readonly RecordField SETTLE_CHANGE = new RecordField( "SettleChg", "SChg", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest BID size.  If there is an error in 
		/// retrieving the BID _SIZE, then the field returns 0.
		///
		/// <para>
		/// Note: The same as Transformation BIDSIZE.
		///</para>
		///</remarks>
		/// </doc>
		public static readonly RecordField BID_SIZE = new RecordField( "BidSize", "BS", typeof( int ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Use this record field to retrieve the latest ASK size.  If there is an error in 
		/// retrieving the ASK_SIZE, then the field returns 0.
		///
		/// <para>
		/// Note: The same as Transformation ASKSIZE.
		///</para>
		///</remarks>
		/// </doc>
		public static readonly RecordField ASK_SIZE = new RecordField( "AskSize", "AS", typeof( int ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Platts schedule string.
		/// </remarks>
		/// </doc>
		public static readonly RecordField PLATTS_FREQ = new RecordField( "PlFreq", "PFr", typeof( string ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// Platts currency code	
		/// </remarks>
		/// </doc>
		public static readonly RecordField PLATTS_CURRENCY = new RecordField( "PlCurrency", "PCr", typeof( string ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Platts unit of measure
		///</remarks>
		/// </doc>
		public static readonly RecordField PLATTS_UNITS = new RecordField( "PlUnits", "PUn", typeof( string ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// Platts index category
		///</remarks>
		/// </doc>
		public static readonly RecordField PLATTS_CATEGORY = new RecordField( "PlCategory", "PCt", typeof( string ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// Platts index value—adjusted
		///</remarks>
		/// </doc>
		public static readonly RecordField PLATTS_INDEX = new RecordField( "PlIndex", "PIn", typeof( int ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Platts index value—unadjusted
		///</remarks>
		/// </doc>
		public static readonly RecordField PLATTS_YINDEX = new RecordField( "PlYIndex", "PYI", typeof( int ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// Previous open price.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_OPEN = new RecordField( "PrevOpen", "PO", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Previous high Price
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_HIGH = new RecordField( "PrevHigh", "PH", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Previous low Price
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_LOW = new RecordField( "PrevLow", "PL", typeof( Price ) );

		/// <doc type="RecordField"  RemoveFromDoc="True">
		/// <remarks>
		/// Previous volume accumulated
		/// OBSOLETE
		///</remarks>
		/// </doc>
		public static readonly RecordField TRADE_SIZE = new RecordField( "TradeSize", "Tsz", typeof( int ), true );

		/// <doc type="RecordField">
		/// <remarks>
		/// Specific strike for option or option combination. Strike for physical-forward,
		/// or value for Intrinsic, fabricated, spatial (normal), or quality spreads.
		///</remarks>
		/// </doc>
		public static readonly RecordField STRIKE = new RecordField( "Strike", "X", typeof( Price ) );


		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "RawStrike"<br/>
		/// Stream Quote = "Strike" Transformation Value<br/>
		/// C++ Keyname = "RAW_STRIKE"<br/>
		/// </para>
		/// </summary>
		public static readonly RecordField RAW_STRIKE = new RecordField( "RawStrike", "RawX", typeof( int ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// Exchange from 'ORS/fs' symbol.
		///</remarks>
		/// </doc>
		public static readonly RecordField EXCHANGE = new RecordField( "Exchange", "Ex",typeof( string ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Description of 'ORS/fs' symbol.
		///</remarks>
		/// </doc>
		public static readonly RecordField DESCRIPTION = new RecordField( "Description", "Dsk", typeof( string ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Update Number - internal to server
		///</remarks>
		/// </doc>
		public static readonly RecordField UPDATE_NUMBER = new RecordField( "UpdateNum", "Upn", typeof( int ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Root of 'ORS/fs' symbol.
		///</remarks>
		/// </doc>
		public static readonly RecordField ROOT = new RecordField( "Root", "Rt", typeof( string ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Type of 'ORS/fs' Instrument.
		///</remarks>
		/// </doc>
		public static readonly RecordField TYPE = new RecordField( "Type", "Tp", typeof( InstrumentType ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Delay in seconds.
		///</remarks>
		/// </doc>
		public static readonly RecordField DELAY = new RecordField( "Delay", "Dy", typeof( int ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Contributor of the most frequent quote of period.
		///</remarks>
		/// </doc>
		public static readonly RecordField CONTRIBUTOR = new RecordField( "Contributor", "W", typeof( string ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// The previous contributor: previous price.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_WHO1 = new RecordField( "PrCntrb1", "PW1", typeof( string ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// The previous contributor: 2nd previous price.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_WHO2 = new RecordField( "PrCntrb2", "PW2", typeof( string ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// The previous contributor: 3rd previous price.
		///</remarks>
		/// </doc>
		public static readonly RecordField PREV_WHO3 = new RecordField( "PrCntrb3", "PW3", typeof( string ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Contributor of the most frequent quote of period in short form.
		///</remarks>
		/// </doc>
		public static readonly RecordField CONTRIBUTOR_SHORT = new RecordField( "ContribShort", "WS", typeof( string ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Number of days for product contract.
		///</remarks>
		/// </doc>
		public static readonly RecordField DTE = new RecordField( "DTE", "DTE", typeof( int ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Number of Trading Days to Expiration.
		///</remarks>
		/// </doc>
		public static readonly RecordField DTE_TD = new RecordField( "DTE TD", "DTE TD", typeof( int ) );
		/// <doc type="RecordField">
		/// <remarks>
		/// Underlying instrument, for option, or option-combination.
		///</remarks>
		/// </doc>
		public static readonly RecordField UND_INSTRUMENT = new RecordField( "Underlying", "Und", typeof( string ) );
		/// <summary>
		/// Holds the raw option bitmask that the MdsRecordFields OPTION_BIT constants are tested
		/// against. Its last argument is IS_DEBUG, so it currently matches false.
		/// </summary>
		public static readonly RecordField OPT_FLAGS = new RecordField( "OptFlags", "OpF", typeof( int ), IS_DEBUG );
		/// <summary>
		/// This is the string companion of OPT_FLAGS. It is built with the same IS_DEBUG argument.
		/// </summary>
		public static readonly RecordField OPT_FLAGS_DEBUG = new RecordField( "OptFlagsDebug", "OpFDbg", typeof( string ), IS_DEBUG );

		/// <summary>
		/// This is a boolean view of a single option. It is passed false directly instead of
		/// IS_DEBUG, unlike the three fields below.
		/// </summary>
		public static readonly RecordField IS_PUT = new RecordField( "IsPut", "Put", typeof( bool ), false );
		/// <summary>
		/// Its last argument follows IS_DEBUG, which is currently false.
		/// </summary>
		public static readonly RecordField IS_YIELD_BASED = new RecordField( "IsYield", "Yld", typeof( bool ), IS_DEBUG );
		/// <summary>
		/// Its last argument follows IS_DEBUG, which is currently false.
		/// </summary>
		public static readonly RecordField IS_DTE_USES_TRDAYS = new RecordField( "IsDTETr", "TrD", typeof( bool ), IS_DEBUG );
		/// <summary>
		/// Its last argument follows IS_DEBUG, which is currently false.
		/// </summary>
		public static readonly RecordField IS_TRUNCATED_QUARTERS_STRIKE = new RecordField( "IsTQStrike", "TQStr", typeof( bool ), IS_DEBUG );

		/// <doc type="RecordField">
		/// <remarks>
		/// OBSOLETE
		///</remarks>
		/// </doc>
		public static readonly RecordField BASE = new RecordField( "Base", null, typeof( string ), false );
		/// <doc type="RecordField">
		/// <remarks>
		/// Trend of the chart.
		///</remarks>
		/// </doc>
		public static readonly RecordField TREND = new RecordField( "Chart Trend", "CTr", typeof( string ), false );
		/// <summary>
		/// This is a string field; its last argument is false.
		/// </summary>
		public static readonly RecordField SPEC = new RecordField( "Spec", "SP", typeof( string ), false );
		/// <summary>
		/// This uses the three-argument constructor, unlike SPEC above it.
		/// </summary>
		public static readonly RecordField DELIVERY = new RecordField( "Delivery", "DE", typeof( string ) ); 

		/// <summary>
		/// The short name "BA" is also used by IS_BIDASKMORECURRENT. Code that looks fields up by
		/// short name cannot assume short names are unique.
		/// </summary>
		public static readonly RecordField BID_ASK = new RecordField( "Bid-Ask", "BA", typeof( string ), false );
		/// <summary>
		/// Its value type is SymbolName, not string, so readers must expect that type.
		/// </summary>
		public static readonly RecordField SYMBOL = new RecordField( "Symbol", "Sym", typeof( SymbolName ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Absolute change for period.
		///</remarks>
		/// </doc>
		public static readonly RecordField NET_CHANGE = new RecordField( "Change", "Ch", typeof( Price ) );

		/// <doc type="RecordField">
		/// <remarks>
		/// Percentage Change for period
		///</remarks>
		/// </doc>
		public static readonly RecordField PERCENT_CHANGE = new RecordField( "%Change", "PCh", typeof( double ) );

		/// <summary>
		/// Doc-Type="RecordField"
		/// </summary>
		public static readonly RecordField DATE = new RecordField("Date", "Dt", typeof(Date));
		#region Web Specific--All pass 1?
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "Midpoint"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "MIDPOINT"</br>
		/// </para>
		/// </summary>
		public static readonly RecordField MIDPOINT = new RecordField("Midpoint", "MPt", typeof(Price));
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "PrevMidpoint"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "PREV_MIDPOINT"</br>
		/// </para>
		/// </summary>
		public static readonly RecordField PREV_MIDPOINT = new RecordField("PrMidpoint", "PMp", typeof(Price), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "MidpointChange"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "MIDPOINT_CHANGE"</br>
		/// </para>
		/// </summary>
		public static readonly RecordField MIDPOINT_CHANGE = new RecordField("MidpointChg", "MpC", typeof(Price), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "PlattsIndexChange"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "PLATTS_INDEX_CHANGE"</br>
		/// </para>
		/// </summary>	
		public static readonly RecordField PLATTS_INDEX_CHANGE = new RecordField("PlIndexChg", "PIC", typeof(Int32), false);
		#endregion


		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "Range"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "RANGE"</br>
		/// </para>
		/// </summary>			
		public static readonly RecordField RANGE = new RecordField("Range", "Rng", typeof(Price));
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "Recent"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "RECENT"</br>
		/// </para>
		/// </summary>	
		public static readonly RecordField RECENT = new RecordField("Recent", "Rct", typeof(Price));
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "IsEstimatedVolume"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "IS_ESTIMATED_VOLUME"</br>
		/// </para>
		/// </summary>					
		public static readonly RecordField IS_ESTIMATED_VOLUME = new RecordField("VolEstimated", "VE", typeof(Boolean), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "IsEstimatedOpenInt"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "IS_ESTIMATED_OPEN_INTEREST"</br>
		/// </para>
		/// </summary>		
		public static readonly RecordField IS_ESTIMATED_OPEN_INTEREST = new RecordField("OIEst", "OIE", typeof(Boolean), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "OptionMonth"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "OPTION_MONTH"</br>
		/// </para>
		/// </summary>
		public static readonly RecordField OPTION_MONTH = new RecordField("OptionMonth", "OptM", typeof(Int32), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "OptionMonthLetter"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "OPTION_MONTH_LETTER"</br>
		/// </para>
		/// </summary>
		public static readonly RecordField OPTION_MONTH_LETTER = new RecordField("OptionMonthLetter", "OptML", typeof(String), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "OptionYear"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "OPTION_YEAR"</br>
		/// </para>
		/// </summary>
		public static readonly RecordField OPTION_YEAR = new RecordField("OptionYear", "OptY", typeof(Int32), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "DataStreamTime"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "DATA_STREAM_TIME"</br>
		/// </para>
		/// </summary>						
		public static readonly RecordField DATA_STREAM_TIME = new RecordField("DataStreamTime", "FS Tm", typeof(DateTime), false);
		/// <summary>
		/// Doc-Type="RecordField"
		/// <para>
		/// Column Name = "Expired"<br/>
		/// Stream Quote = N/A</br>
		/// C++ Keyname = "EXPIRED"</br>
		/// </para>
		/// </summary>
		public static readonly RecordField EXPIRED = new RecordField("Expired", "Exprd", typeof(Boolean), false);
        #endregion /// --End FutureMetaKit
        #endregion /// --End Pound-Sign Fields


        #region Common/ORS
        #region IS Prop Fields
        /// <summary>
        /// This field and the three that follow are exchange codes stored as strings.
        /// </summary>
        public static readonly RecordField LISTEXCHANGE = new RecordField("ListExchange", "ListEx", typeof(string));
        /// <summary>
        /// This is the exchange of the bid, as a string.
        /// </summary>
        public static readonly RecordField BIDEXCHANGE = new RecordField("BidExchange", "BidEx", typeof(string));
        /// <summary>
        /// This is the exchange of the ask, as a string.
        /// </summary>
        public static readonly RecordField ASKEXCHANGE = new RecordField("AskExchange", "AskEx", typeof(string));
        /// <summary>
        /// This is the exchange of the trade, as a string.
        /// </summary>
        public static readonly RecordField TRADEEXCHANGE = new RecordField("TradeExchange", "TradeEx", typeof(string));
        /// <summary>
        /// The display and short names are identical.
        /// </summary>
        public static readonly RecordField TICK = new RecordField("Tick", "Tick", typeof(string));
        /// <summary>
        /// The short name "Trade" is also the display and short name of ISTRADE.
        /// </summary>
        public static readonly RecordField TRADEPRICE = new RecordField("TradePrice", "Trade", typeof(Price));

        /// <summary>
        /// This is the only char-typed field in the catalogue.
        /// </summary>
        public static readonly RecordField BIDTICK = new RecordField("BidTick", "BidT", typeof(char), false);
        /// <summary>
        /// The display and short names are identical.
        /// </summary>
        public static readonly RecordField UPC = new RecordField("UPC", "UPC", typeof(bool), false);
        /// <summary>
        /// This field is declared with the three-argument constructor.
        /// </summary>
        public static readonly RecordField ISFUTURE = new RecordField("Future", "Future", typeof(bool));
        /// <summary>
        /// Its last argument is false.
        /// </summary>
        public static readonly RecordField ISLOWCOST = new RecordField("LowCost", "LowCost", typeof(bool), false);
        /// <summary>
        /// Its last argument is false.
        /// </summary>
        public static readonly RecordField ISFREE = new RecordField("Free", "Free", typeof(bool), false);
        /// <summary>
        /// The display and short names are identical.
        /// </summary>
        public static readonly RecordField ISOPTION = new RecordField("Option", "Option", typeof(bool));
        /// <summary>
        /// The display name "Trade" equals the short name of TRADEPRICE.
        /// </summary>
        public static readonly RecordField ISTRADE = new RecordField("Trade", "Trade", typeof(bool));
        /// <summary>
        /// The display and short names are identical.
        /// </summary>
        public static readonly RecordField ISQUOTE = new RecordField("Quote", "Quote", typeof(bool));
        /// <summary>
        /// This is the realtime bid flag; its names are identical.
        /// </summary>
        public static readonly RecordField ISREALTIMEBID = new RecordField("RTBid", "RTBid", typeof(bool));
        /// <summary>
        /// This is the realtime ask flag; its names are identical.
        /// </summary>
        public static readonly RecordField ISREALTIMEASK = new RecordField("RTAsk", "RTAsk", typeof(bool));
        /// <summary>
        /// This field is boolean.
        /// </summary>
        public static readonly RecordField ISSNAPSHOT = new RecordField("Snapshot", "Snpsht", typeof(bool));
        /// <summary>
        /// This field is boolean.
        /// </summary>
        public static readonly RecordField ISREADY = new RecordField("Ready", "Rdy", typeof(bool));
        /// <summary>
        /// The display and short names are identical.
        /// </summary>
        public static readonly RecordField ISLASTVALID = new RecordField("LastValid", "LastValid", typeof(bool));
        /// <summary>
        /// This field is boolean.
        /// </summary>
        public static readonly RecordField ISINTERNATIONAL = new RecordField("International", "Intl", typeof(bool));
        /// <summary>
        /// Its last argument is false, like the other Formt-named field below it.
        /// </summary>
        public static readonly RecordField ISFORMT = new RecordField("Formt", "Formt", typeof(bool), false);
        /// <summary>
        /// This field is boolean.
        /// </summary>
        public static readonly RecordField ISREALTIME = new RecordField("RealTime", "RT", typeof(bool));
        /// <summary>
        /// Its last argument is false.
        /// </summary>
        public static readonly RecordField ISBIDWANTED = new RecordField("BidWanted", "BidWntd", typeof(bool), false);
        /// <summary>
        /// Its last argument is false.
        /// </summary>
        public static readonly RecordField ISASKWANTED = new RecordField("AskWanted", "AskWntd", typeof(bool), false);
        /// <summary>
        /// Its last argument is false.
        /// </summary>
        public static readonly RecordField ISUNPRICEDBID = new RecordField("UnpricedBid", "UnprBid", typeof(bool), false);
        /// <summary>
        /// Its last argument is false.
        /// </summary>
        public static readonly RecordField ISUNPRICEDASK = new RecordField("UnpricedAsk", "UnprAsk", typeof(bool), false);
        /// <summary>
        /// This holds a DateTime value.
        /// </summary>
        public static readonly RecordField DATACHANGETIME = new RecordField("DataChangeTime", "ChgTime", typeof(DateTime));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "52 Week High"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "HIGH_52_WEEK"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField HIGH52WEEK = new RecordField("High52Week", "High52W", typeof(Price));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "52 Week Low"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "LOW_52_WEEK"</br>
        /// </para>
        /// </summary>        
        public static readonly RecordField LOW52WEEK = new RecordField("Low52Week", "Low52W", typeof(Price));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "52 Week High Date"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "DATE_52_WEEK_HIGH"</br>
        /// </para>
        /// </summary>        
        public static readonly RecordField DATE52WEEKHIGH = new RecordField("Date52WeekHigh", "Date52WH", typeof(Date));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "52 Week Low Date"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "DATE_52_WEEK_LOW"</br>
        /// </para>
        /// </summary>        
        public static readonly RecordField DATE52WEEKLOW = new RecordField("Date52WeekLow", "Date52WL", typeof(Date));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Company Name"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "COMPANY_NAME"</br>
        /// </para>
        /// </summary>        
        public static readonly RecordField COMPANYNAME = new RecordField("CompanyName", "Company", typeof(String));       
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Assets"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "ASSETS"</br>
        /// </para>
        /// </summary>        
        public static readonly RecordField ASSETS = new RecordField("Assets", "Assets", typeof(Double), false);
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Average Volume"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "AVERAGE_VOLUME"</br>
        /// </para>
        /// </summary>        
        public static readonly RecordField AVERAGE_VOLUME = new RecordField("AverageVolume", "AvgVol", typeof(Double));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "CurrencyCode"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "CURRENCY_CODE"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField CURRENCY_CODE = new RecordField("CurrencyCode", "CurrCode", typeof(String));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "CUSIP Number"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "CUSIP"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField CUSIP = new RecordField("CUSIP", "CUSIP",  typeof(String));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "KASSAPrice"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "KASSAPRICE"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField KASSAPRICE = new RecordField("KASSAPrice", "KASSA", typeof(Price), false);
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Maturity"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "MATURITY"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField MATURITY = new RecordField("Maturity", "Mat", typeof(Int32), false);
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "MatDate"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "MATURITY_DATE"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField MATURITY_DATE = new RecordField("MaturityDate", "MatDate", typeof(Date));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Mid-Price"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "MID_PRICE"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField MID_PRICE = new RecordField("MidPrice", "Mid", typeof(Price), false);
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Net Asset Value"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "NAV"</br>
        /// </para>
        /// </summary>        
        public static readonly RecordField NAV = new RecordField("NAV", "NAV", typeof(Double));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "SOESSize"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "SOES_SIZE"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField SOES_SIZE = new RecordField("SOESSize", "SOES", typeof(Double), false);
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "ChangeDate"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "CDATE"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField CDATE = new RecordField("ChangeDate", "ChgDate", typeof(String));
        #endregion
        #region Common IQ-Feed only
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "SettlementTime"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "SETTLEMENTTIME"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField SETTLEMENTTIME = new RecordField("SettleTime", "SetTime", typeof(DateTime));
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Yield7Day"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "YIELD_7DAY"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField YIELD_7DAY = new RecordField("Yield7Day", "Yield7d", typeof(Double), false);
        /// <summary>
        /// Doc-Type="RecordField"
        /// <para>
        /// Column Name = "Eff7DayYield"<br/>
        /// Stream Quote = N/A</br>
        /// C++ Keyname = "YIELD_7DAY_EFF"</br>
        /// </para>
        /// </summary>
        public static readonly RecordField YIELD_7DAY_EFF = new RecordField("Eff7DayYield", "EffYield7d", typeof(Double), false);        
        #endregion
        #region Common QuareviaIsKit Source
        /// <doc type="RecordField">
        /// <remarks>
        /// 
        ///<para>Default Value is 0.0.</para>
        ///</remarks>
        /// </doc>
        public static readonly RecordField FORMT_LAST = new RecordField("FormTLast", "FormTLast", typeof(double));
        /// <summary>
        /// This field and the one after it are Date-typed, not DateTime.
        /// </summary>
        public static readonly RecordField LAST_TRADING_DAY = new RecordField("LTD", "LTD", typeof(Date));
        /// <summary>
        /// This field is Date-typed.
        /// </summary>
        public static readonly RecordField CURRENT_TRADING_DAY = new RecordField("TradingDay", "TD", typeof(Date));
        #endregion
        #region Common Only
        #region IS Props
        /// <doc type="RecordField">
        /// <remarks>
        /// Used in option combinations for puts or calls.
        /// </remarks>
        /// </doc>
        public static readonly RecordField CALL_OR_PUT = new RecordField("C/P", "C/P", typeof(string), false);
        /// <summary>
        /// This code is stored as a string.
        /// </summary>
        public static readonly RecordField CATEGORY_CODE = new RecordField("CategoryCode", "CatCode", typeof(string));
        /// <summary>
        /// This code is stored as a string.
        /// </summary>
        public static readonly RecordField SUBCATEGORY_CODE = new RecordField("SubcategoryCode", "SubCatCode", typeof(string));

        /// <summary>
        /// This holds a DateTime value.
        /// </summary>
        public static readonly RecordField UPDATE_TIME = new RecordField("UpdTime", "TUpd", typeof(DateTime));
        /// <summary>
        /// This is long-typed, like VOLUME, not int.
        /// </summary>
        public static readonly RecordField ACC_VOLUME = new RecordField("VolumeAccum", "VolAcc", typeof(long));
        /// <doc type="RecordField" RemoveFromDoc="True">
        /// <remarks>
        /// 
        ///</remarks>
        /// </doc>
        public static readonly RecordField IS_BIDASKMORECURRENT = new RecordField("IsBidAskMoreCurrent", "BA", typeof(bool), IS_DEBUG);
        /// <doc type="RecordField" RemoveFromDoc="True">
        /// <remarks>
        /// 
        /// </remarks>
        /// </doc>
        public static readonly RecordField IS_BIDASKLESSCURRENT = new RecordField("IsBidAskLessCurrent", "BAL", typeof(bool), IS_DEBUG);
        /// <summary>
        /// This holds a DateTime value.
        /// </summary>
        public static readonly RecordField OPEN_TIME = new RecordField("OpenTime", "TOpn", typeof(DateTime));
        /// <summary>
        /// This field is int-typed.
        /// </summary>
        public static readonly RecordField MSTATUS = new RecordField("MStatus", "MStat", typeof(int));
        /// <summary>
        /// This is the coded form of BID_QUALIFIERS. Its last argument is false.
        /// </summary>
        public static readonly RecordField BID_QUALIFIERS_CODED = new RecordField("BidQualifiersC", "BidQualC", typeof(string), false);
        /// <summary>
        /// This is the coded form of ASK_QUALIFIERS.
        /// </summary>
        public static readonly RecordField ASK_QUALIFIERS_CODED = new RecordField("AskQualifiersC", "AskQualC", typeof(string), false);
        /// <summary>
        /// This is the coded form of LAST_QUALIFIERS.
        /// </summary>
        public static readonly RecordField LAST_QUALIFIERS_CODED = new RecordField("LastQualifiersC", "LastQualC", typeof(string), false);

        /// <summary>
        /// This is the uncoded companion of BID_QUALIFIERS_CODED.
        /// </summary>
        public static readonly RecordField BID_QUALIFIERS = new RecordField("BidQualifiers", "BidQual", typeof(string));
        /// <summary>
        /// This is the uncoded companion of ASK_QUALIFIERS_CODED.
        /// </summary>
        public static readonly RecordField ASK_QUALIFIERS = new RecordField("AskQualifiers", "AskQual", typeof(string));
        /// <summary>
        /// This is the uncoded companion of LAST_QUALIFIERS_CODED.
        /// </summary>
        public static readonly RecordField LAST_QUALIFIERS = new RecordField("LastQualifiers", "LastQual", typeof(string));

        /// <summary>
        /// These sequence numbers are int-typed.
        /// </summary>
        public static readonly RecordField ASK_SEQNUM = new RecordField("AskSeq", "ASeq", typeof(int), false);
        /// <summary>
        /// This sequence number is int-typed.
        /// </summary>
        public static readonly RecordField BID_SEQNUM = new RecordField("BidSeq", "BSeq", typeof(int), false);
        /// <summary>
        /// This sequence number is int-typed.
        /// </summary>
        public static readonly RecordField LAST_SEQNUM = new RecordField("LastSeq", "LSeq", typeof(int), false);
        /// <summary>
        /// Priced like LOW, but under its own names.
        /// </summary>
        public static readonly RecordField CONTRACTLOW = new RecordField("CntrLow", "CLow", typeof(Price));
        /// <summary>
        /// Priced like HIGH, but under its own names.
        /// </summary>
        public static readonly RecordField CONTRACTHIGH = new RecordField("CntrHigh", "CHigh", typeof(Price));

        /// <doc type="RecordField" RemoveFromDoc="True">
        /// <remarks>
        /// 
        /// </remarks>
        /// </doc>
        public static readonly RecordField BASECODE = new RecordField("BaseCode", "Base", typeof(string), IS_DEBUG);
        /// <summary>
        /// This field is double-typed.
        /// </summary>
        public static readonly RecordField POINT_VALUE = new RecordField("PointValue", "PVal", typeof(double));
        /// <summary>
        /// This field is double-typed.
        /// </summary>
        public static readonly RecordField MIN_MOVE = new RecordField("MinMove", "MinMov", typeof(double));

        /// <doc type="RecordField">
        /// <remarks>
        ///Obsolete
        /// </remarks>
        /// </doc>
        public static readonly RecordField MARKET = new RecordField("Market", "Mkt", typeof(Price));
        /// <summary>
        /// This is Price-typed, like NET_CHANGE.
        /// </summary>
        public static readonly RecordField PREV_NET_CHANGE = new RecordField("PrevChange", "PrChg", typeof(Price));

		/// <doc type="RecordField" RemoveFromDoc="True">
		/// <remarks>
		/// 
		///</remarks>
		/// </doc>
		public static readonly RecordField KIT_ID = new RecordField( "Src", "Src", typeof( string ), false );

		/// <doc type="RecordField" RemoveFromDoc="True">
		/// <remarks>
		///
		/// Obsolete - use (StreamRuntime::GetRecordSubgraphTag())
		///</remarks>
		/// </doc>
		public static readonly RecordField KIT_Name = new RecordField( "SrcName", "SrcName", typeof( string ), false );

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this with data that contains the exact time when the Data has changed. 
		/// 
		/// <para>
		/// This does not mean that the time is changed for anything like a data-stream coming from ORS/fs, 
		/// because that would change the data every time it requests data from the data provider.
		/// </para>
		///</remarks>
		/// </doc>
        public static readonly RecordField BAR_TIME = new RecordField("BarTime", "BTime", typeof(DateTime), false);

		/// <doc type="RecordField">
		/// <remarks>
		/// Use this with data that contains the exact time when the Data has changed. 
		/// 
		/// <para>
		/// This does not mean that the time is changed for anything like a data-stream coming from ORS/fs, 
		/// because that would change the data every time it requests data from the data provider.
		/// </para>
		///</remarks>
		/// </doc>
		public static readonly RecordField FORWARD_TIME = new RecordField("ForwardTime", "FwdTime", typeof(DateTime), IS_DEBUG);
		#endregion
        #endregion
        #endregion
		/// <summary>
		/// Private Variable for all DefinedStandardRecordFields
		///</summary>
		private static RecordField[] myAllDefinedStandardRecordFields = null;

    /// <summary>
    /// Builds the full catalogue by reflection over this class only. Public static fields declared
    /// on subclasses, such as QUALIFIED_NAME, STRIKE_INT and STRIKE_X in MdsRecordFields, are not
    /// included, because GetFields is called on typeof(StandardRecordFields) and not on the runtime
    /// type.
    /// </summary>
    private static RecordField[] GetAllDefinedStandardRecordFields()
    {
        ArrayList allRecordFieldsArrayList = new ArrayList();

        Type recordFieldType = typeof(RecordField);
        BindingFlags static_and_public = BindingFlags.Static | BindingFlags.Public;

        // Reflection does not promise that fields come back in declaration order. Callers of All
        // must not rely on the array order matching the order of the declarations in this file.
        foreach (FieldInfo fieldInfo in typeof(StandardRecordFields).GetFields(static_and_public))
        {
            // The exact type match means only fields declared as RecordField are collected.
            // IS_DEBUG (a bool) is skipped. A field declared with a type derived from RecordField
            // would also be skipped.
            if (fieldInfo.FieldType == recordFieldType)
            {
                // The target is null because every matched field is static. The value is read
                // after the type initializer has run, so every entry is already constructed.
                allRecordFieldsArrayList.Add(fieldInfo.GetValue(null));
            }
        }

        // ToArray with an element type is needed because a plain ArrayList.ToArray() returns
        // object[], which cannot be cast to RecordField[].
        return ((RecordField[])allRecordFieldsArrayList.ToArray(typeof(RecordField)));
    }


    /// <summary>
    /// Returns an array of all defined standard record fields.  This way you can easily 
    /// iterate through them, or find out if there are any new fields.
    /// </summary>
    public static RecordField[] All
    {
        get
        {
            // The array is built on first access and then cached, so fields added at runtime by
            // reflection tricks will not appear later. The check is not locked. Two first callers
            // at once may each build an array; the last assignment is kept, and both arrays hold
            // the same field objects.
            if (myAllDefinedStandardRecordFields == null)
            {
                myAllDefinedStandardRecordFields = GetAllDefinedStandardRecordFields();
            }
            // Every caller gets the same array instance. Writing into an element changes what All
            // returns for everyone afterwards.
            return (myAllDefinedStandardRecordFields);
        }
    }

	}  //End StandardRecordFields

	#endregion /// --End class StandardRecordFields
	#endregion /// --End Standard Records Doc-Type
}
