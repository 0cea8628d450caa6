/*
 * Formats and parses prices quoted as a whole part plus a count of 1/denominator steps. A value is
 * snapped to the min move, scaled by the denominator into one integer, and split into whole and
 * fraction by division and remainder. The fraction is zero-padded to the digit count of the
 * denominator. Classic text joins the two parts as digits, and pretty text separates them with an
 * apostrophe. Both parsers rebuild the integer and divide back. Truncated mode uses a 2.5-step min
 * move and lowers the fraction's last digit to 0, 2, 5 or 7.
 */
using System;
using System.Diagnostics;


namespace DalleZo.Avalanche
  {
  /// <summary>
  /// Provides price formatting for fractional prices with one
  /// numeric fract (like eurodollars)
  /// </summary>
  [Serializable]
  public class PriceFormatter_OneFraction : PriceFormatterBase
    {
    public PriceFormatter_OneFraction( int denominator )
      {
      myDenominator = denominator;
      // The digit count is ceil(log10(denominator)): 32 gives 2, 100 gives 2 and 320 gives 3. The
      // decimal default digit count is set to the same value.
      myNumDigits = (int)Math.Ceiling( Math.Log10( myDenominator ) );
      myIsTruncated = false;
      myMinMove = calcMinMove( denominator, false );

      myDefaultDecimalDigits = myNumDigits;
      }

    public PriceFormatter_OneFraction( int denominator, bool isTruncated )
      {
      myDenominator = denominator;
      myNumDigits = (int)Math.Ceiling( Math.Log10( myDenominator ) );
      myIsTruncated = isTruncated;
      myMinMove = calcMinMove( denominator, isTruncated );

      myDefaultDecimalDigits = myNumDigits;
      }

    /// <summary>
    /// Separates whole and fraction in pretty text, so 101.5 at denominator 32 is "101'16".
    /// </summary>
    private const char SEPARATOR = '\'';

    #region --== FIELDS AND PROPERTIES ==--

    private int myDenominator;
    private int myNumDigits;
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
      string intStr, fracStr;
      // Classic output joins the whole part and the padded fraction. At denominator 32, 101.5
      // gives "101" + "16" = "10116". A price below one, such as 0.5, gives "016", which is
      // trimmed to "16".
      IntStrings( adjustedValue, out intStr, out fracStr );

      // Concatenate both integer parts;
      string priceStr = RemoveLeadingZeros( intStr + fracStr );
      return ApplySign( negative, priceStr );
      }

    protected override double Parse_Classic( string s )
      {
      bool negative = ExtractSign( ref s );

      // Get intPart from left [1/denominator] digits of priceString
      // and fracPart from right [1/denominator] digits, assuming
      // denominator is power of 10 +1, e.g. 10*10^{numDigits-1} = 10^{numDigits}
      long intPart, fracPart;
      // The last myNumDigits characters form the fraction. "10116" at 32 splits into 101 and 16,
      // so 101*32+16 = 3248, and 3248/32 = 101.5.
      if ( s.Length > myNumDigits )
        {
        string intPartStr = s.Substring( 0, s.Length - myNumDigits );
        string fracPartStr = s.Substring( s.Length - myNumDigits );
        intPart = long.Parse( intPartStr );
        fracPart = long.Parse( fracPartStr );
        }
      else
        {
        // A string no longer than the fraction width is read as fraction only, so "16" is 16/32 =
        // 0.5.
        intPart = 0;
        Debug.Assert( s != null );
        fracPart = long.Parse( s );
        }

      // Get integral representation
      long ival = intPart * myDenominator + fracPart;
      // Get decimal representation
      double val = DoubleFromInternalInt( ival );

      return ApplySign( negative, val );
      }

    protected override string Format_Pretty( double p )
      {
      bool negative = ExtractSign( ref p );

      double adjustedValue = AdjustPriceValue( p );
      string intStr, fracStr;
      IntStrings( adjustedValue, out intStr, out fracStr );

      string priceStr = intStr + SEPARATOR.ToString() + fracStr;
      return ApplySign( negative, priceStr );
      }

    protected override double Parse_Pretty( string s )
      {
      bool negative = ExtractSign( ref s );

      int ind1 = s.IndexOf( SEPARATOR );
      string intPartStr;
      if ( ind1 != -1 )
        intPartStr = s.Substring( 0, ind1 );
      else
        intPartStr = "0";
      // Without a separator ind1 is -1, so Substring(0) takes the whole string as the fraction and
      // "16" also reads as 0.5.
      string fracPartStr = s.Substring( ind1 + 1 );

      long intPart = long.Parse( intPartStr );
      // A fraction at or above the denominator is not rejected. It carries into the whole part
      // through the multiplication below.
      long fracPart = long.Parse( fracPartStr );

      // Get integral representation
      long ival = intPart * myDenominator + fracPart;

      // Get decimal representation
      double val = DoubleFromInternalInt( ival );
      return ApplySign( negative, val );
      }
    #endregion

    private void IntStrings( double d, out string intStr, out string fracStr )
      {
      long intPart, fracPart;
      IntParts( d, out intPart, out fracPart );
      intStr = intPart.ToString();
      // Padding keeps the fraction width fixed so that classic text can be split by length.
      // Fraction 8 at denominator 32 becomes "08".
      fracStr = fracPart.ToString().PadLeft( myNumDigits, '0' );
      }

    private void IntParts( double d, out long intPart, out long fracPart )
      {
      // Convert [p] to integer of implied decimal w/rounding
      long li = InternalIntFromDouble( d );
      // With truncation the fraction's last digit is lowered, so 163 at denominator 320 becomes
      // 162.
      fracPart = li % myDenominator;
      if ( myIsTruncated )
        fracPart = AdjustTruncatedIntValue( fracPart );
      intPart = li / myDenominator;
      }

    private long InternalIntFromDouble( double d )
      {
      double temp1 = d * myDenominator;
      // Rounding the scaled value half up absorbs floating error, so 3247.9999 becomes 3248.
      long li = (long)AdjustedRound( temp1 );
      return li;
      }

    private double DoubleFromInternalInt( long lv )
      {
      // Parsed values are snapped to the min move again, so parsing and formatting share one grid.
      return AdjustPriceValue( lv / (double)myDenominator );
      }

    public override string Describe()
      {
      return
        "Fractional price formatter:\n" +
        "Denominator         : " + myDenominator.ToString() + "\n" +
        "Truncated           : " + ( myIsTruncated ? "Yes" : "No" ) + "\n\n" +
        "Global price formatting option: " + FormatDefinition.ValueDisplayFormatName
        ;
      }

    private double AdjustPriceValue( double p )
      {
      return ApplyMinMove( p, myMinMove );
      }

    /// <summary>
    /// The min move is one fraction step, or 2.5 steps when truncated. Denominator 32 gives 1/32 =
    /// 0.03125.
    /// </summary>
    private static double calcMinMove( double denominator, bool isTruncated )
      {
      if ( isTruncated )
        return 2.5 / denominator;
      return 1 / denominator;
      }
    }
  }
