/*
 * Describes how one instrument's prices are shown: decimal places or primary and secondary
 * fraction denominators, plus a minimum move in ticks. The constructor derives ticks per point and
 * picks a PriceFormatter by format type, and the price Format overloads, ParsePrice and Describe
 * delegate to it. Static members hold process-wide display settings (value display format, Greek
 * display format, volatility in percents). They raise the static Changed event when a setter
 * changes a value, persist as NamedValues through an IFormatter, and feed WinForms menu items that
 * set them.
 */
#region Using directives

using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Runtime.Serialization;

using System.Windows.Forms;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

#endregion Using directives

namespace DalleZo.Avalanche
{
	[Serializable]
	public class FormatDefinition
	{
		public static FormatDefinition Create(PriceFormatType type, int decimals, int prim, int sec, int minMove, bool usingFLFormat, bool useTreasuryNoteFormatting)
		{
			// Every Create overload maps a minimum move of zero or less to 1, so 0 or -5 becomes
			// one tick; the public constructors store minMove unchanged.
			return new FormatDefinition(type, decimals, prim, sec, minMove <= 0 ? 1 : minMove, usingFLFormat, useTreasuryNoteFormatting);
		}

		public static FormatDefinition Create(PriceFormatType type, int decimals, int prim, int sec, int minMove)
		{
			return new FormatDefinition(type, decimals, prim, sec, minMove <= 0 ? 1 : minMove, false, false);
		}

		public static FormatDefinition Create(int decimals, int prim, int sec)
		{
			// Overloads without a type use PriceFormatType.Standard, and those without flags pass
			// false for both the FL format and treasury note formatting.
			return Create(PriceFormatType.Standard, decimals, prim, sec, 1, false, false);
		}

		public static FormatDefinition Create(int decimals, int prim, int sec, bool usingFLFormat)
		{
			return Create(PriceFormatType.Standard, decimals, prim, sec, 1, usingFLFormat, false);
		}

		public static FormatDefinition Create(int decimals, int prim, int sec, int minMove)
		{
			return Create(PriceFormatType.Standard, decimals, prim, sec, minMove <= 0 ? 1 : minMove, false, false);
		}

		public static FormatDefinition Create(int decimals, int prim, int sec, int minMove, bool usingFLFormat)
		{
			return Create(PriceFormatType.Standard, decimals, prim, sec, minMove <= 0 ? 1 : minMove, usingFLFormat, false);
		}

		public static FormatDefinition Create(int decimals, int prim, int sec, int minMove, bool usingFLFormat, bool useTreasuryNoteFormatting)
		{
			return Create( PriceFormatType.Standard, decimals, prim, sec, minMove <= 0 ? 1 : minMove, usingFLFormat, useTreasuryNoteFormatting );
		}

		// static evant handlers

		public static event FormatDefinitionChanged Changed;

		// methods

		public bool IsEqualTo(FormatDefinition other)
		{
			// Compares decimals, both denominators and minimum move only; format type and the two
			// formatting flags take no part, so definitions differing only in those count as
			// equal.
			return myNumDecimals == other.myNumDecimals && myPrimaryDenominator == other.myPrimaryDenominator && mySecondaryDenominator == other.mySecondaryDenominator && myMinimumMove == other.myMinimumMove;
		}

		public FormatDefinition(PriceFormatType type, int decimals, int prim, int sec, int minMove)
			: this(type, decimals, prim, sec, minMove, false, false)
		{
		}

		public FormatDefinition(PriceFormatType type, int decimals, int prim, int sec, int minMove, bool usingFLFormat, bool useTreasuryNoteFormatting)
		{
			myNumDecimals = decimals;
			myPrimaryDenominator = prim;
			mySecondaryDenominator = sec;
			// Decimal mode means exactly prim 1 and sec 1; any other pair, even one with sec 1, is
			// fractional.
			myIsDecimal = (prim == 1 && sec == 1);
			myMinimumMove = minMove;
			myUsingFLFormat = usingFLFormat;
			myUseTreasuryNoteFormatting = useTreasuryNoteFormatting;

			// precompute number of ticks per point

			if (myIsDecimal)
			{
				// Decimal ticks are powers of ten: 2 decimals gives 100 ticks per point, so one
				// tick is 0.01.
				myTicksPerPoint = (int)Math.Pow(10, myNumDecimals);
			}
			else
			{
				// Fractional ticks multiply the denominators: prim 32 with sec 4 gives 128 ticks
				// per point, prim 64 with sec 1 gives 64.
				myTicksPerPoint = myPrimaryDenominator * mySecondaryDenominator;
			}

			// set dollars per point to a default value
			myDollarsPerPoint = 1;

			// Formatter choice is separate from the tick computation: Platts always gets a decimal
			// formatter built from decimals and prim even when myIsDecimal is false, and unknown
			// types fall back to a plain decimal formatter.
			switch (type)
			{
				case PriceFormatType.Standard:
					if (prim == 1 && sec == 1)
						myPriceFormatter = new PriceFormatter_Decimal(usingFLFormat, decimals);
					else if (sec == 1)
						myPriceFormatter = new PriceFormatter_OneFraction(prim);
					else
						myPriceFormatter = new PriceFormatter_TwoFractions(prim, sec, false, useTreasuryNoteFormatting);
					break;
				case PriceFormatType.Truncated:
					if (prim == 1 && sec == 1)
						myPriceFormatter = new PriceFormatter_Decimal(decimals, true);
					else if (sec == 1)
						myPriceFormatter = new PriceFormatter_OneFraction(prim, true);
					else
						myPriceFormatter = new PriceFormatter_TwoFractions(prim, sec, true, useTreasuryNoteFormatting);
					break;
				case PriceFormatType.Platts:
					myPriceFormatter = new PriceFormatter_Decimal(decimals, prim);
					break;
				default:
					myPriceFormatter = new PriceFormatter_Decimal(decimals);
					break;

			}
		}

		public double Round(double d)
		{
			// Snaps to the nearest tick: with 32 ticks, 100.2 is 3206.4 ticks, rounds to 3206 and
			// returns 100.1875; Math.Round's default sends exact halves to the even tick.
			return Math.Round(d * myTicksPerPoint) / myTicksPerPoint;
		}

		public string Format(Price p)
		{
			return myPriceFormatter.Format(p);
		}

		public string Format(double d)
		{
			return myPriceFormatter.Format(new Price(d));
		}
		public string Format( Price p, ValueDisplayFormat valueDisplayFormat )
		{
			return myPriceFormatter.Format( p, valueDisplayFormat );
		}

		public string Format( double d, ValueDisplayFormat valueDisplayFormat )
		{
			return myPriceFormatter.Format( new Price( d ), valueDisplayFormat );
		}

		public Price ParsePrice(string priceStr)
		{
			return myPriceFormatter.Parse(priceStr);
		}

		public Price ParsePrice(string priceStr, bool checkFormat)
		{
			Price parsedPrice = ParsePrice(priceStr);
			// With checkFormat the input survives only if formatting the parsed price gives the
			// same digits back; if the formatter writes 100.50, input 0100.50 passes while 100.5
			// becomes UNDEFINED.
			if (checkFormat && parsedPrice.IsDefined()) // cannot format undefined prices
			{
				string s1 = UnifyPriceString(priceStr); // original price string

				// now we format the parsed price and unify the resulting string
				string s2 = UnifyPriceString(this.Format(parsedPrice));

				if (s1 != s2) // don't match
				{
					parsedPrice = Price.UNDEFINED;
				}
			}
			return parsedPrice;
		}

		/// <summary>
		/// Keeps the digits that follow the first nonzero digit, so signs, separators, spaces and
		/// leading zeros are ignored: "-0.25" gives "25", while "0", an empty string or null give
		/// "".
		/// </summary>
		private static string UnifyPriceString(string priceStr) {
			if (priceStr == null || priceStr.Length == 0)
				return "";

			int i = 0;
			// remove heading zeroes
			while ( i < priceStr.Length ) {
				char c = priceStr[i];
				if ( char.IsDigit(c) && c != '0' ) {
					break;
				}
				i++;
			}
			StringBuilder sb = new StringBuilder();
			// add all digits from the remining string
			for(;i < priceStr.Length; i++) {
				if ( char.IsDigit( priceStr[i] ) ) {
					sb.Append( priceStr[i] );
				}
			}

			return sb.ToString();
		}

		public static ValueDisplayFormat ValueDisplayFormat {
			get 
			{
				return defaultDisplayFormat;
			}
			set 
			{
				// assuming set operations are always called within the main thread, so no need to check access rights!
				if ( defaultDisplayFormat != value )
				{
					// Changed fires only when the value differs, so setting the current format
					// again raises nothing.
					defaultDisplayFormat = value;

					if (Changed != null) {
						Changed();
					}
				}
			}
		}

		public static string ValueDisplayFormatName 
		{
			get
			{
				return GetValueDisplayFormatName( ValueDisplayFormat );
			}
			set
			{
				// Unknown names, including the "Undefined" the getter can return, read back as
				// Pretty.
				ValueDisplayFormat = GetValueDisplayFormatFromName( value );
			}
		}

		public static FormatDefinitionSettings LoadSettings(IFormatter formatter, Stream stream)
		{
			FormatDefinitionSettings settings = new FormatDefinitionSettings();
			// Expects a NamedValues written by Save: DefaultDisplayFormat is read unconditionally,
			// GreekDisplayFormat only when present, and VolatilityInPercents with false as the
			// fallback.
			NamedValues info = (NamedValues)formatter.Deserialize(stream);
			string fmt = (string)info["DefaultDisplayFormat"];
			settings.ValueDisplayFormat = GetValueDisplayFormatFromName( fmt );
			if ( info.Contains( "GreekDisplayFormat" ) ) {
				settings.GreekDisplayFormat = GetGreekDisplayFormatFromName( info.GetString("GreekDisplayFormat") );
			}
			settings.VolatilityDisplayInPercents = info.SafeGetBoolean("VolatilityInPercents",false);
			return settings;
		}
		public static void Load(IFormatter formatter, Stream stream)
		{
			FormatDefinitionSettings settings = LoadSettings(formatter,stream);
			SetTo(settings);
		}

		public static void SetTo(FormatDefinitionSettings settings)
		{
			// The value format is written to the field directly, so unlike the two setters below
			// it raises no Changed; Changed fires here once for each of those two settings that
			// actually changes.
			defaultDisplayFormat = settings.ValueDisplayFormat;
			GreekDisplayFormat = settings.GreekDisplayFormat;
			VolatilityDisplayInPercents = settings.VolatilityDisplayInPercents;
		}
		public static void Save(IFormatter formatter, Stream stream)
		{
			NamedValues info = new NamedValues("FormatDefinition");

			// Stores names rather than enum numbers; Pretty is saved as "Formatted", which
			// GetValueDisplayFormatFromName maps back.
			info["DefaultDisplayFormat"] = ValueDisplayFormatName;
			info["GreekDisplayFormat"] = GetGreekDisplayFormatName(GreekDisplayFormat);
			info["VolatilityInPercents"] = VolatilityDisplayInPercents;

			formatter.Serialize(stream, info);
		}

		public string Describe()
		{
			return myPriceFormatter.Describe();
		}

		public static int GetNumDigitsIn(long number)
		{
			if(number < 0)
				number = -number;
			else if(number == 0)
				return 1;

			// count digits by repeated integer division by 10, which is exact for every value
			int num_digits = 1;
			// For 12345 the loop divides four times (1234, 123, 12, 1) and returns 5; -123 is
			// negated first and gives 3, and 0 returns 1 before the loop.
			while (number >= 10) {
				number /= 10;
				num_digits++;
			}
			return num_digits;
		}

		// Private data/methods
		private static string GetValueDisplayFormatName( ValueDisplayFormat fmt )
		{
			switch( fmt )
			{
				case ValueDisplayFormat.Classic : return "Classic";
				// Pretty is named "Formatted" here and in the menu, which is why the name parser
				// accepts both "FORMATTED" and "PRETTY".
				case ValueDisplayFormat.Pretty : return "Formatted";
				case ValueDisplayFormat.Decimal : return "Decimal";
				default : return "Undefined";
			}
		}

		private static ValueDisplayFormat GetValueDisplayFormatFromName( string fmtName )
		{
			// Matching is case-insensitive through ToUpper, a null name throws there, and any
			// unrecognised name yields Pretty, the same value as the static default.
			switch( fmtName.ToUpper() )
			{
				case "CLASSIC" : return ValueDisplayFormat.Classic;
				case "FORMATTED" : 
				case "PRETTY" : return ValueDisplayFormat.Pretty;
				case "DECIMAL" : return ValueDisplayFormat.Decimal;
				default: return ValueDisplayFormat.Pretty;
			}
		}

		public int NumDecimals {
			get {
				return myNumDecimals;
			}
		}
		public int PrimaryDenominator {
			get {
				return myPrimaryDenominator;
			}
		}
		public int SecondaryDenominator {
			get {
				return mySecondaryDenominator;
			}
		}
		public bool IsDecimal {
			get {
				return myIsDecimal;
			}
		}
		public int TicksPerPoint {
			get {
				return myTicksPerPoint;
			}
		}
		public double DollarsPerTick {
			get {
				// A tick is a share of a point: with one dollar per point and 32 ticks per point a
				// tick is worth 1/32 of a dollar.
				return myDollarsPerPoint / myTicksPerPoint;
			}
		}
		public double DollarsPerPoint {
			get {
				return myDollarsPerPoint;
			}
		}

		public bool IsTruncatedPrice {
			get {
				Debug.Assert(myPriceFormatter != null);
				return myPriceFormatter.IsTruncated;
			}
		}

		public bool UseTreasuryNoteFormatting {
			get {
				return myUseTreasuryNoteFormatting;
			}
			set {
				// Updates only the flag; the formatter built in the constructor keeps the value it
				// was given.
				myUseTreasuryNoteFormatting = value;
			}
		}
		public int MinimumMove {
			get {
				return myMinimumMove;
			}
		}

		public double MinimumPriceMove {
			get {
				// Minimum move in price units: a move of 1 with 32 ticks per point is 0.03125, a
				// move of 2 with 100 decimal ticks is 0.02.
				return myMinimumMove / (double)myTicksPerPoint;
			}
		}

		// ValueDisplayFormat popup menu items

		private static void ChangeValueDisplayFormatMenuHandler( object sender, EventArgs e )
		{
			var mi = (MenuItem)sender;
			// The item's Text is parsed back into a format, so menu captions must stay in step
			// with the names the parser accepts.
			ValueDisplayFormat fmt = GetValueDisplayFormatFromName( mi.Text );
			FormatDefinition.ValueDisplayFormat = fmt;
		}

		public static MenuItem[] GetChangeValueDisplayFormatMenuItems()
		{
			var classicMi = new MenuItem( "Classic", ChangeValueDisplayFormatMenuHandler );
			var prettyMi = new MenuItem( "Formatted", ChangeValueDisplayFormatMenuHandler );
			var decMi = new MenuItem( "Decimal", ChangeValueDisplayFormatMenuHandler );
			// New items are built on each call, and one of the three is checked whenever the
			// current format is Classic, Pretty or Decimal.
			classicMi.Checked = ( ValueDisplayFormat == ValueDisplayFormat.Classic );
			prettyMi.Checked = ( ValueDisplayFormat == ValueDisplayFormat.Pretty );
			decMi.Checked = ( ValueDisplayFormat == ValueDisplayFormat.Decimal );

			var menuItems = new MenuItem[] { classicMi,prettyMi,decMi };
			return menuItems;
		}


		// Greek display format (+volatility as percent)

		public static EGreekDisplayFormat GreekDisplayFormat {
			get {
				return ourGreekDisplayFormat;
			}
			set {
				// Same change-only rule as ValueDisplayFormat, raising the one shared
				// argument-less Changed event, so listeners cannot tell from the event which
				// setting changed.
				if ( ourGreekDisplayFormat != value ) {
					ourGreekDisplayFormat = value;
					if ( Changed != null ) {
						Changed();
					}
				}
			}
		}

 		public static bool VolatilityDisplayInPercents {
			get {
				// The state lives in TVolatility.FormatInPercents, so changes made directly there
				// do not raise Changed here.
				return TVolatility.FormatInPercents;
			}
			set {
				if ( TVolatility.FormatInPercents != value ) {
					TVolatility.FormatInPercents = value;
					if ( Changed != null ) {
						Changed();
					}
				}
			}
		}

		private static string GetGreekDisplayFormatName( EGreekDisplayFormat fmt )
		{
			switch( fmt )
			{
				case EGreekDisplayFormat.Raw : return "Raw";
				case EGreekDisplayFormat.Ticks : return "Ticks";
				case EGreekDisplayFormat.RoundedTicks : return "Rounded Ticks";
				case EGreekDisplayFormat.Price : return "Price";
				default : return "Undefined";
			}
		}

		private static EGreekDisplayFormat GetGreekDisplayFormatFromName( string fmtName )
		{
			switch( fmtName.ToUpper() )
			{
				case "RAW" : return EGreekDisplayFormat.Raw;
				case "TICKS" : return EGreekDisplayFormat.Ticks;
 				// Greek names are matched upper-cased, with the space kept in "ROUNDED TICKS";
 				// unknown names yield Raw although the static default is Ticks.
 				case "ROUNDED TICKS" : return EGreekDisplayFormat.RoundedTicks;
				case "PRICE" : return EGreekDisplayFormat.Price;
				default: return EGreekDisplayFormat.Raw;
			}
		}

		private static void ChangeGreekDisplayFormatMenuHandler( object sender, EventArgs e )
		{
			var mi = (MenuItem)sender;
			EGreekDisplayFormat fmt = GetGreekDisplayFormatFromName( mi.Text );
			FormatDefinition.GreekDisplayFormat = fmt;
		}

		public static MenuItem[] GetChangeGreekDisplayFormatMenuItems()
		{
			// Offers Raw, Ticks and Rounded Ticks only; Price can be loaded or set in code, and
			// while it is active none of these items is checked.
			var rawMi = new MenuItem( "Raw", ChangeGreekDisplayFormatMenuHandler );
			var ticksMi = new MenuItem( "Ticks", ChangeGreekDisplayFormatMenuHandler );
			var roundedMi = new MenuItem( "Rounded Ticks", ChangeGreekDisplayFormatMenuHandler );

			rawMi.Checked = ( GreekDisplayFormat == EGreekDisplayFormat.Raw );
			ticksMi.Checked = ( GreekDisplayFormat == EGreekDisplayFormat.Ticks );
			roundedMi.Checked = ( GreekDisplayFormat == EGreekDisplayFormat.RoundedTicks );

			var menuItems = new MenuItem[] { rawMi,ticksMi,roundedMi };
			return menuItems;
		}

		public string Format( TGreek greek, EGreekDisplayFormat format )
		{
			// Greeks not marked as formatted are shown raw whatever format was asked for.
			if ( !greek.IsFormatted ) 
			{	// plain non-formatted double value (if some form of Avalanche denomination...)
				format = EGreekDisplayFormat.Raw;
			}
			switch ( format ) {
				case EGreekDisplayFormat.Raw:
					return greek.ToString();
				case EGreekDisplayFormat.Ticks :
					// Ticks and RoundedTicks both scale by this definition's TicksPerPoint and
					// differ only in the first argument, 2 versus 0.
					return greek.ToString( 2, TicksPerPoint );
				case EGreekDisplayFormat.RoundedTicks :
					return greek.ToString( 0, TicksPerPoint );
 				case EGreekDisplayFormat.Price :
					// Multiplies the Greek's value by DollarsPerPoint and formats the result as a
					// price with this definition's formatter.
					return Format( greek.DoubleValue * DollarsPerPoint );
				default :
					return greek.ToString();
			}
		}

		public string Format( TGreek greek )
		{
			return Format( greek, ourGreekDisplayFormat );
		}

		public string Format( TCurrency cur, int nDecDigits )
		{
			// Currency values use their own ToString and ignore this definition's formatter and
			// tick settings.
			return cur.ToString( nDecDigits );
		}

		public string Format( TCurrency cur )
		{
			return cur.ToString();
		}

		// data members

		private int myNumDecimals;
		private int myPrimaryDenominator;
		private int mySecondaryDenominator;
		private bool myIsDecimal;
		private int myTicksPerPoint;
		/// <summary>
		/// Set to 1 in the constructor and never reassigned in this class, so DollarsPerTick equals
		/// 1/TicksPerPoint.
		/// </summary>
		private double myDollarsPerPoint;
		private readonly int myMinimumMove;
		private readonly bool myUsingFLFormat;
		private bool myUseTreasuryNoteFormatting;
		/// <summary>
		/// Chosen once in the constructor from format type and denominators; the price Format
		/// overloads, ParsePrice, Describe and IsTruncatedPrice all go through it.
		/// </summary>
		private PriceFormatterBase myPriceFormatter;

		// static data members

		static ValueDisplayFormat defaultDisplayFormat = ValueDisplayFormat.Pretty;

		private static readonly double log10 = Math.Log(10); // natural logarithm of 10;

		/// <summary>
		/// The Greek format starts as Ticks and the value format as Pretty until the setters, Load
		/// or SetTo replace them.
		/// </summary>
		private static EGreekDisplayFormat ourGreekDisplayFormat = EGreekDisplayFormat.Ticks;
	}
}
