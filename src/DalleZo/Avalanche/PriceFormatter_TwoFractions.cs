/*
 * Formats and parses prices made of a whole part, a primary fraction in 1/primDenominator steps,
 * and a secondary fraction that splits each primary step into secDenominator parts. A price is
 * snapped to the min move and scaled by prim*sec into one internal integer. That integer is split
 * into the three parts by remainder and division, with each fraction zero-padded to its
 * denominator's digit count. Classic text concatenates the parts, and pretty text uses an
 * apostrophe and a dot, or a treasury style with a space and "+". The parsers rebuild the integer
 * as (whole*prim+primary)*sec+secondary and divide back.
 */
using System;
using System.Diagnostics;


namespace DalleZo.Avalanche
  {
  /// <summary>
  /// Provides price formatting for fractional prices with two
  /// numeric fracts (like US bonds)
  /// </summary>
  [Serializable]
  public class PriceFormatter_TwoFractions : PriceFormatterBase
    {
    public PriceFormatter_TwoFractions(
      int primDenominator,
      int secDenominator,
      bool useTreasuryNoteFormatting )
      {
      myPrimDenominator = primDenominator;
      mySecDenominator = secDenominator;
      myUseTreasuryNoteFormatting = useTreasuryNoteFormatting;
      // The internal integer counts steps of 1/(prim*sec). With 32 and 10 that is 320, with digit
      // counts 2 and 1 and 3 default decimal digits.
      myDoubleToInternalIntMultiplier = myPrimDenominator * mySecDenominator;
      myPrimDigits = (int)Math.Ceiling( Math.Log10( myPrimDenominator ) );
      mySecDigits = (int)Math.Ceiling( Math.Log10( mySecDenominator ) );
      myIsTruncated = false;
      myMinMove = calcMinMove( myDoubleToInternalIntMultiplier, false );

      myDefaultDecimalDigits = (int)Math.Ceiling( Math.Log10( myDoubleToInternalIntMultiplier ) );
      }

    public PriceFormatter_TwoFractions(
      int primDenominator,
      int secDenominator,
      bool isTruncated,
      bool useTreasuryNoteFormatting )
      {
      myPrimDenominator = primDenominator;
      mySecDenominator = secDenominator;
      myUseTreasuryNoteFormatting = useTreasuryNoteFormatting;
      myDoubleToInternalIntMultiplier = myPrimDenominator * mySecDenominator;
      myPrimDigits = (int)Math.Ceiling( Math.Log10( myPrimDenominator ) );
      mySecDigits = (int)Math.Ceiling( Math.Log10( mySecDenominator ) );
      myIsTruncated = isTruncated;
      // Truncation widens the min move to 2.5 internal steps and lowers the secondary digit when
      // splitting.
      myMinMove = calcMinMove( myDoubleToInternalIntMultiplier, isTruncated );

      myDefaultDecimalDigits = (int)Math.Ceiling( Math.Log10( myDoubleToInternalIntMultiplier ) );
      }

    /// <summary>
    /// Pretty text reads whole'primary.secondary, such as "108'08.5".
    /// </summary>
    private const char PRIM_SEPARATOR = '\'';
    private const char SEC_SEPARATOR = '.';

    #region --== FIELDS AND PROPERTIES ==--

    private int myPrimDenominator;
    private int mySecDenominator;
    /// <summary>
    /// Treasury mode uses a space instead of the apostrophe, drops the dot and writes half a
    /// secondary step as "+".
    /// </summary>
    private bool myUseTreasuryNoteFormatting;
    private double myDoubleToInternalIntMultiplier;
    private int myPrimDigits;
    private int mySecDigits;
    private bool myIsTruncated;
    private double myMinMove;

    public override bool IsTruncated
      {
      get { return myIsTruncated; }
      }

    #endregion

    #region --== IPriceFormatter METHODS ==--

    protected override string Format_Classic( double p )
      {
      bool negative = ExtractSign( ref p );

      double adjustedValue = AdjustPriceValue( p );
      string intStr, primFracStr, secFracStr;
      // Classic output concatenates the padded parts. At 32 and 10, 108.265625 is 34645 internal
      // steps, giving 108, "08" and "5", so the text is "108085".
      IntStrings( adjustedValue, out intStr, out primFracStr, out secFracStr );

      // Concatenate both integer parts;
      string priceStr = RemoveLeadingZeros( intStr + primFracStr + secFracStr );
      return ApplySign( negative, priceStr );
      }

    protected override double Parse_Classic( string s )
      {
      bool negative = ExtractSign( ref s );

      long intPart, primFracPart, secFracPart;
      // Get [intPart] from left (N-3) digits of classicStr
      // Get [primFracPart? from next 3 digits
      // Get [secFracPart] from right 2 digits
      if ( s.Length > myPrimDigits + mySecDigits )
        {
        // The split works at fixed widths from the right, so "108085" gives whole 108, primary
        // "08" and secondary "5".
        string intPartStr = s.Substring( 0, s.Length - myPrimDigits - mySecDigits );
        intPart = long.Parse( intPartStr );
        string primFracStr = s.Substring( intPartStr.Length, myPrimDigits );
        primFracPart = long.Parse( primFracStr );
        string secFracStr = s.Substring( s.Length - mySecDigits );
        // In treasury mode a trailing "+" stands for half the secondary denominator, so "10808+"
        // reads as 5 secondary steps. The shorter branches below do not accept "+".
        if ( myUseTreasuryNoteFormatting && secFracStr == "+" )
          secFracStr = ( mySecDenominator / 2 ).ToString();
        secFracPart = long.Parse( secFracStr );
        }
      else if ( s.Length > mySecDigits )
        {
        // A string no longer than both fraction widths has no whole part, so "085" reads as
        // primary 8 and secondary 5.
        intPart = 0;
        string primFracStr = s.Substring( 0, s.Length - mySecDigits );
        primFracPart = long.Parse( primFracStr );
        string secFracStr = s.Substring( primFracStr.Length );
        secFracPart = long.Parse( secFracStr );
        }
      else
        {
        // A string no longer than the secondary width is the secondary fraction alone.
        intPart = 0;
        primFracPart = 0;
        Debug.Assert( s != null );
        secFracPart = long.Parse( s );
        }

      // Get integral representation
      long ival = ( intPart * myPrimDenominator + primFracPart ) * mySecDenominator
        + secFracPart;
      // Get decimal representation
      double val = DoubleFromInternalInt( ival );

      // The rebuild gives (108*32+8)*10+5 = 34645, and 34645/320 = 108.265625 before the sign is
      // reapplied.
      return ApplySign( negative, val );
      }

    /// <summary>
    /// Format price according to pretty format, class based or override.
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    protected override string Format_Pretty( double p )
      {
      bool negative = ExtractSign( ref p );

      double adjustedValue = AdjustPriceValue( p );
      string intStr, primFracStr, secFracStr;
      IntStrings( adjustedValue, out intStr, out primFracStr, out secFracStr );

      if ( myUseTreasuryNoteFormatting )
        {
        // EndsWith compares the last characters with half the secondary denominator. At 32 and 10
        // a secondary "5" gives "108 08+", and a secondary "0" is dropped to give "108 08".
        if ( secFracStr.EndsWith( ( mySecDenominator / 2 ).ToString() ) )
          secFracStr = secFracStr.Substring( 0, secFracStr.Length - 1 ) + '+';
        else if ( secFracStr == "0" )
          secFracStr = "";
        string priceStr = intStr + ' ' + primFracStr + secFracStr;
        return ApplySign( negative, priceStr );
        }
      else
        {
        string priceStr = intStr
          + PRIM_SEPARATOR.ToString()
          + primFracStr
          + SEC_SEPARATOR.ToString()
          + secFracStr;
        return ApplySign( negative, priceStr );
        }
      }

    protected override double Parse_Pretty( string s )
      {
      bool negative = ExtractSign( ref s );

      int ind1 = s.IndexOf( PRIM_SEPARATOR );
      // Searches after the primary separator. With no primary separator it searches from index 0.
      // Without "." the remainder after the primary separator is read as the primary fraction,
      // and with neither separator the whole string is read as the secondary fraction.
      int ind2 = s.IndexOf( SEC_SEPARATOR, ind1 + 1 );
      string intPartStr;
      if ( ind1 != -1 )
        intPartStr = s.Substring( 0, ind1 );
      else
        intPartStr = "0";
      string primFracStr;
      if ( ind2 != -1 )
        primFracStr = s.Substring( ind1 + 1, ind2 - ind1 - 1 );
      else if ( ind1 != -1 )
        primFracStr = s.Substring( ind1 + 1 );
      else
        primFracStr = "0";
      // The secondary defaults to "0" only when the apostrophe is present without a dot, so
      // "108'08" reads as 108'08.0.
      string secFracStr = ( ind2 == -1 && ind1 != -1 ) ? "0" : s.Substring( ind2 + 1 );

      long intPart = long.Parse( intPartStr );
      long primFracPart = long.Parse( primFracStr );
      long secFracPart = long.Parse( secFracStr );

      // Get integral representation
      long ival = ( intPart * myPrimDenominator + primFracPart ) * mySecDenominator + secFracPart;
      // Get decimal representation
      double val = DoubleFromInternalInt( ival );
      return ApplySign( negative, val );
      }
    #endregion

    private void IntStrings( double d, out string intStr, out string primFracStr, out string secFracStr )
      {
      long intPart, primFracPart, secFracPart;
      IntParts( d, out intPart, out primFracPart, out secFracPart );
      intStr = intPart.ToString();
      // Padding to fixed widths lets classic parsing split by position, so primary 8 becomes "08".
      primFracStr = primFracPart.ToString().PadLeft( myPrimDigits, '0' );
      secFracStr = secFracPart.ToString().PadLeft( mySecDigits, '0' );
      }

    private void IntParts( double d, out long intPart, out long primFracPart, out long secFracPart )
      {
      // Convert [p] to integer of implied decimal w/rounding
      long li = InternalIntFromDouble( d );
      // Splits the lowest unit first. 34645 gives secondary 5, then 3464 gives primary 8 and whole
      // 108. Truncation changes only the secondary digit, for example 8 to 7.
      secFracPart = li % mySecDenominator;
      if ( myIsTruncated )
        secFracPart = AdjustTruncatedIntValue( secFracPart );
      li = li / mySecDenominator;
      primFracPart = li % myPrimDenominator;
      intPart = li / myPrimDenominator;
      }

    private long InternalIntFromDouble( double d )
      {
      double temp1 = d * myDoubleToInternalIntMultiplier;
      // The scaled value is rounded half up, so 108.2421875*320 = 34637.5 becomes 34638.
      long li = (long)AdjustedRound( temp1 );
      return li;
      }

    private double DoubleFromInternalInt( long lv )
      {
      // Parsed values are snapped to the min move as well, so parsing and formatting share one
      // grid.
      return AdjustPriceValue( lv / myDoubleToInternalIntMultiplier );
      }

    public override string Describe()
      {
      return
        "Fractional price formatter:\n" +
        "Denominators        : " + myPrimDenominator.ToString() + "; " + mySecDenominator.ToString() + "\n" +
        "Truncated           : " + ( myIsTruncated ? "Yes" : "No" ) + "\n\n" +
        "Global price formatting option: " + FormatDefinition.ValueDisplayFormatName
        ;
      }

    /// <summary>
    /// The truncated min move is 2.5 internal steps, so 2.5/320 = 0.0078125. Otherwise it is one
    /// step, 1/320.
    /// </summary>
    private static double calcMinMove( double compoundedDenominator, bool isTruncated )
      {
      if ( isTruncated )
        return 2.5 / compoundedDenominator;
      return 1 / compoundedDenominator;
      }

    private double AdjustPriceValue( double p )
      {
      return ApplyMinMove( p, myMinMove );
      }

    // TESTING -- BEGIN

    public static void Test( int primDenominator, int secDenominator,
      bool isTruncated, double price )
      {
      // Builds a non-treasury formatter and runs the decimal, classic and pretty formatters on one
      // price.
      PriceFormatter_TwoFractions pf = new PriceFormatter_TwoFractions(
        primDenominator, secDenominator, isTruncated, false );
      pf.Format_Decimal( price );
      pf.Format_Classic( price );
      pf.Format_Pretty( price );
      }

    public static void Test()
      {
      // Truncated at 32 and 10, 108.240625 snaps to 108.2421875, which is 34638 steps. Its
      // secondary 8 lowers to 7, giving classic "108077" and pretty "108'07.7".
      double testPrice = 108.240625;
      Test( 32, 10, true, testPrice );
      }

    // TESTING -- END
    }
  }
