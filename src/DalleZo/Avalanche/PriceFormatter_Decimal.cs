/*
 * Formats and parses prices as decimals with a fixed number of places. Classic text is an integer
 * with the decimal point implied by the display decimals. Pretty text is a fixed-point string in
 * invariant culture. Each formatter strips the sign, snaps the absolute value through
 * AdjustPriceValue and then reapplies the sign, so rounding is symmetric around zero. Truncated
 * mode snaps values to quarter steps of the last displayed digit and drops that digit from the
 * output. The classic parser restores that digit.
 */
using System;
using System.Globalization;


namespace DalleZo.Avalanche
  {
  /// <summary>
  /// Provides decimal-based price formatting
  /// </summary>
  [Serializable]
  public class PriceFormatter_Decimal : PriceFormatterBase
    {
    public PriceFormatter_Decimal( int numDecimals )
      : this( false, numDecimals )
      {
      }

    /// <summary>
    /// With FL format and fewer than four round decimals, this builds a custom pattern. For 2
    /// decimals that is "00" plus "##", giving "0.00##": two places always, up to four when
    /// present. At four or more decimals no pattern is built, and pretty output uses the plain
    /// fixed branch.
    /// </summary>
    public PriceFormatter_Decimal( bool usingFLFormat, int numDecimals )
      {
      myRoundDecimals = numDecimals;
      myDisplayDecimals = numDecimals;
      myDoubleToIntMultiplicator = Math.Pow( 10, myDisplayDecimals );
      myIsTruncated = false;
      myTruncatedMinMove = 0;
      myUsingFLFormat = usingFLFormat;
      if ( myUsingFLFormat && myRoundDecimals < 4 )
        myFLFormatString = "0." + ( "0000".Substring( 0, myRoundDecimals ) )
          + ( "####".Substring( 0, 4 - myRoundDecimals ) );
      myDefaultDecimalDigits = myDisplayDecimals;
      }

    /// <summary>
    /// Rounds to roundDecimals but shows only dispDecimals. The classic multiplier follows the
    /// display count, and FL format stays off.
    /// </summary>
    public PriceFormatter_Decimal( int roundDecimals, int dispDecimals )
      {
      myRoundDecimals = roundDecimals;
      myDisplayDecimals = dispDecimals;
      myDoubleToIntMultiplicator = Math.Pow( 10, myDisplayDecimals );
      myIsTruncated = false;
      myTruncatedMinMove = 0;
      myDefaultDecimalDigits = myDisplayDecimals;
      }

    /// <summary>
    /// The truncated min move is a quarter of the last displayed step, so 2 decimals gives 2.5 *
    /// 0.01 = 0.025.
    /// </summary>
    public PriceFormatter_Decimal( int numDecimals, bool isTruncated )
      {
      myRoundDecimals = numDecimals;
      myDisplayDecimals = numDecimals;
      myDoubleToIntMultiplicator = Math.Pow( 10, myDisplayDecimals );
      myIsTruncated = isTruncated;
      if ( myIsTruncated )
        myTruncatedMinMove = 2.5 * Math.Pow( 10, -myDisplayDecimals );
      else
        myTruncatedMinMove = 0;
      myDefaultDecimalDigits = myDisplayDecimals;
      }

    protected override string Format_Classic( double p )
      {
      // Classic output is the snapped value times 10^display decimals, rounded half up. With 2
      // decimals, -12.34 becomes "-1234".
      bool negative = ExtractSign( ref p );
      // Get adjusted value of p in double format with min move applied
      double pAdjusted = AdjustPriceValue( p );

      // Convert to an integer value that reflects the implied decimal
      long iv = (long)AdjustedRound( pAdjusted * myDoubleToIntMultiplicator );

      // If prices are truncated, throw out the units of the increment of
      // displayed precision, which should be zero (because adjustment above)
      if ( myIsTruncated )
        iv /= 10;
      return ApplySign( negative, iv.ToString() );
      }

    protected override double Parse_Classic( string s )
      {
      bool negative = ExtractSign( ref s );
      // long.Parse throws on signs left inside the text or on non-digits. The base Parse catches
      // that and returns UNDEFINED.
      long iv = long.Parse( s );
      // The dropped digit comes back as a trailing zero, rounded up to the next multiple of 25.
      // With 2 decimals, "12" becomes 120, then 125, then 1.25.
      if ( myIsTruncated )
        iv = ApplyMinMove( iv * 10, 25 );

      double dv = iv / myDoubleToIntMultiplicator;
      return ApplySign( negative, dv );
      }

    protected override string Format_Pretty( double p )
      {
      bool negative = ExtractSign( ref p );
      double temp1 = AdjustPriceValue( p );

      string price;
      // With zero display decimals the snapped value is rounded half up to a whole number.
      if ( myDisplayDecimals == 0 )
        {
        price = ( (long)AdjustedRound( temp1 ) ).ToString();
        }
      else if ( myRoundDecimals > myDisplayDecimals )
        {
        string temp = temp1.ToString( "f" + myRoundDecimals.ToString(),
          CultureInfo.InvariantCulture.NumberFormat );
        // Extra round digits are cut from the text, not rounded again. With round 4 and display 2,
        // 1.23456 gives "1.2346" and then "1.23".
        int numDel = myRoundDecimals - myDisplayDecimals;
        price = temp.Substring( 0, temp.Length - numDel );
        }
      else if ( myUsingFLFormat && myFLFormatString != null )
        {
        // This branch formats the sign-stripped input p rather than the snapped value, so the
        // custom pattern does the rounding.
        price = p.ToString( myFLFormatString, CultureInfo.InvariantCulture.NumberFormat );
        }
      else
        {
        price = temp1.ToString( "f" + myDisplayDecimals.ToString(),
          CultureInfo.InvariantCulture.NumberFormat );

        // If prices are truncated, throw out the units of the increment of
        // displayed precision, which should be zero (because adjustment above)
        if ( myIsTruncated )
          price = price.Substring( 0, price.Length - 1 );
        }
      return ApplySign( negative, price );
      }

    /// <summary>
    /// Pretty input is read as a plain invariant-culture decimal. Only truncated mode snaps it to
    /// the min move afterwards.
    /// </summary>
    protected override double Parse_Pretty( string s )
      {
      double p = Parse_Decimal( s );
      if ( myIsTruncated )
        p = AdjustPriceValue( p );
      return p;
      }

    public override string Describe()
      {
      return
        "Decimal price formatter:\n" +
        "Round to decimals: " + myRoundDecimals.ToString() + "\n" +
        "Display decimals : " + myDisplayDecimals.ToString() + "\n" +
        "Truncated        : " + ( myIsTruncated ? "Yes" : "No" ) + "\n\n" +
        "Global price formatting option: " + FormatDefinition.ValueDisplayFormatName + "\n" +
        "Using eSignal's FL1, FL2, FL3 format: " + ( myUsingFLFormat ? "Yes" : "No" )
        ;
      }

    #region --== PRIVATE AND PROTECTED ==--

    /// <summary>
    /// Truncated prices snap half up to the nearest multiple of the min move. Other prices round
    /// half up at the round decimals.
    /// </summary>
    private double AdjustPriceValue( double val )
      {
      double result;
      if ( myIsTruncated )
        result = ApplyMinMove( val, myTruncatedMinMove );
      else
        result = AdjustedRound( val, myRoundDecimals );
      return result;
      }

    #endregion

    #region --== FIELDS AND PROPERTIES ==--

    private int myRoundDecimals;
    private int myDisplayDecimals;
    /// <summary>
    /// Equals 10^display decimals and scales between a price and its classic integer.
    /// </summary>
    private double myDoubleToIntMultiplicator;
    private bool myIsTruncated;
    private double myTruncatedMinMove;
    private bool myUsingFLFormat;
    /// <summary>
    /// Stays null unless the FL constructor built a pattern.
    /// </summary>
    private string myFLFormatString;

    public override bool IsTruncated
      {
      get { return myIsTruncated; }
      }

    #endregion
    }
  }
