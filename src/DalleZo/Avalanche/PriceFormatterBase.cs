using System;
using System.Globalization;


namespace DalleZo.Avalanche
  {
  /// <summary>
  /// Provides common functions for the PriceFormatter_XXXXX classes
  /// </summary>
  [Serializable]
  public abstract class PriceFormatterBase : IPriceFormatter
    {
    /// <summary>
    /// Default formatting method
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public string Format( Price p )
      {
      return Format( p, FormatDefinition.ValueDisplayFormat );
      }

    /// <summary>
    /// Format according to some custom overide, overriding the global
    /// setting
    /// </summary>
    /// <param name="p"></param>
    /// <param name="fmt"></param>
    /// <returns></returns>
    public string Format( Price p, ValueDisplayFormat fmt )
      {
      // An undefined price formats as an empty string whatever the format.
      if ( p.IsUndefined() )
        return "";
      switch ( fmt )
        {
        case ValueDisplayFormat.Classic:
          return Format_Classic( (double)p );
        case ValueDisplayFormat.Pretty:
          return Format_Pretty( (double)p );
        case ValueDisplayFormat.Decimal:
          return Format_Decimal( (double)p );
        // Any unlisted format falls back to decimal.
        default: // ValueDisplayFormat.Decimal
          return Format_Decimal( (double)p );
        }
      }

    /// <summary>
    /// Common aspects of a default parse for text input by the user or
    /// otherwise entered in "human" form.
    /// Parse classic or pretty form and returns a Price, as Price.UNDEFINED
    /// on failure
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public Price Parse( string s )
      {
      // Parse never throws. Null, empty or unparsable input gives UNDEFINED.
      if ( s == null || s.Length == 0 )
        return Price.UNDEFINED;
      try
        {
        double val;
        // Under the global Decimal setting input is always read as decimal. Otherwise a string of
        // only digits is read as classic, and anything else as pretty.
        if ( FormatDefinition.ValueDisplayFormat == ValueDisplayFormat.Decimal )
          val = Parse_Decimal( s );
        else if ( IsClassic( s ) )
          val = Parse_Classic( s );
        else
          val = Parse_Pretty( s );
        if ( double.IsNaN( val ) )
          return Price.UNDEFINED;
        return new Price( val );
        }
      catch
        {
        return Price.UNDEFINED;
        }
      }

    /// <summary>
    /// Common aspects of parse using an override of the format definition
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public Price Parse( string s, ValueDisplayFormat fmt )
      {
      if ( s == null || s.Length == 0 )
        return Price.UNDEFINED;
      try
        {
        double val;
        if ( fmt == ValueDisplayFormat.Decimal )
          val = Parse_Decimal( s );
        else if ( fmt == ValueDisplayFormat.Classic )
          val = Parse_Classic( s );
        else
          val = Parse_Pretty( s );
        if ( double.IsNaN( val ) )
          return Price.UNDEFINED;
        return new Price( val );
        }
      catch
        {
        return Price.UNDEFINED;
        }
      }

    /// <summary>
    /// -1 means no fixed digit count, so the plain ToString is used. Subclasses set this in their
    /// constructors.
    /// </summary>
    protected int myDefaultDecimalDigits = -1;

    protected abstract string Format_Classic( double p );
    protected abstract double Parse_Classic( string s );
    protected abstract string Format_Pretty( double p );
    protected abstract double Parse_Pretty( string s );

    protected string Format_Decimal( double p )
      {
      return Format_Decimal( p, myDefaultDecimalDigits );
      }

    protected string Format_Decimal( double p, int numDecimals )
      {
      // A negative digit count prints the value with default formatting instead of the
      // fixed-point "f" form.
      if ( numDecimals < 0 )
        return p.ToString();
      double tempVal = AdjustedRound( p, numDecimals );
      return tempVal.ToString( "f" + numDecimals.ToString() );
      }

    /// <summary>
    /// Returns NaN instead of throwing. Parse then returns UNDEFINED for NaN.
    /// </summary>
    protected double Parse_Decimal( string s )
      {
      try
        {
        return double.Parse( s,
          CultureInfo.InvariantCulture.NumberFormat );
        }
      catch
        {
        return double.NaN;
        }
      }

    public abstract string Describe();

    public abstract bool IsTruncated { get; }

    /// <summary>
    /// Digits only: a sign, separator or decimal point makes the input non-classic. An empty string
    /// counts as classic.
    /// </summary>
    protected virtual bool IsClassic( string s )
      {
      foreach ( char c in s.ToCharArray() )
        if ( !char.IsDigit( c ) )
          return false;
      return true;
      }

    /// <summary>
    /// Rounds half up toward positive infinity: 2.5 gives 3 and -2.5 gives -2. Callers strip the
    /// sign first.
    /// </summary>
    protected static double AdjustedRound( double d )
      {
      double intPart = Math.Floor( d );
      double fracPart = d - intPart;
      bool doRound = ( fracPart >= 0.5 );
      double result = intPart + ( doRound ? 1 : 0 );
      return result;
      }

    /// <summary>
    /// Rounds half up at numDecimals places. For 1.005 with 2 decimals, it scales to about 100.5
    /// and becomes 101, giving 1.01 (binary error in the scaling can shift this). Math.Round then
    /// removes float noise after the division.
    /// </summary>
    protected static double AdjustedRound( double d, int numDecimals )
      {
      double shiftFactor = Math.Pow( 10, numDecimals );
      double dt1 = d * shiftFactor;
      double intPart = Math.Floor( dt1 );
      double fracPart = dt1 - intPart;
      bool doRound = ( fracPart >= 0.5 );
      double dt2 = intPart + ( doRound ? 1 : 0 );
      double result = Math.Round( dt2 / shiftFactor, numDecimals );
      return result;
      }

    /// <summary>
    /// Rounds up to the next multiple of minMove. For val 2410 and minMove 25, the remainder is 10,
    /// so the result is 2425. A zero minMove leaves the value unchanged. Negative values move
    /// toward zero.
    /// </summary>
    protected static long ApplyMinMove( long val, long minMove )
      {
      if ( minMove == 0 )
        return val;
      long rem = val % minMove;
      if ( rem == 0 )
        return val;
      return ( val / minMove + 1 ) * minMove;
      }

    /// <summary>
    /// Snaps to the nearest multiple of minMove, with halves rounding up. For 0.013 and 0.025 the
    /// ratio is 0.52, so the result is 0.025.
    /// </summary>
    protected static double ApplyMinMove( double val, double minMove )
      {
      if ( minMove == 0 )
        return val;
      double dival = AdjustedRound( val / minMove );
      return dival * minMove;
      }

    /// <summary>
    /// Maps a last digit onto the truncated quarter steps 0, 2, 5 and 7. A value outside 0 to 9
    /// gives 0.
    /// </summary>
    protected static long AdjustTruncatedDigit( long truncDigit )
      {
      switch ( truncDigit )
        {
        case 0:
        case 1:
          return 0;
        case 2:
        case 3:
        case 4:
          return 2;
        case 5:
        case 6:
          return 5;
        case 7:
        case 8:
        case 9:
          return 7;
        }
      return 0;
      }

    /// <summary>
    /// Replaces only the last decimal digit. For 13, the digit 3 becomes 2, giving 12.
    /// </summary>
    protected static long AdjustTruncatedIntValue( long truncVal )
      {
      long ld = truncVal % 10;
      long ad = AdjustTruncatedDigit( ld );
      if ( ld == ad )
        return truncVal;
      return truncVal - ld + ad;
      }

    protected static string RemoveLeadingZeros( string s )
      {
      int skipCount = 0;
      // Stops before the last character, so "000" becomes "0" and not an empty string.
      for ( int i = 0, n = s.Length - 1; i < n; i++ )
        {
        if ( s[ i ] != '0' )
          break;
        ++skipCount;
        }
      return s.Substring( skipCount );
      }

    /// <summary>
    /// Test for leading minus sign, return true if the sign is negative false otherwise
    /// Normally only called when sign has been extracted from a double
    /// and is being restored to a series of ints
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    protected static bool ExtractSign( ref string s )
      {
      bool result = false;
      int index = 0;
      for ( index = 0; index < s.Length; ++index )
        {
        char c = s[ index ];
        if ( c == '-' )
          {
          // Each minus flips the sign, so "--5" is positive. Plus signs and spaces are skipped.
          result = !result;
          continue;
          }
        if ( c == '+' || c == ' ' )
          continue;
        break;
        }
      if ( index > 0 )
        s = s.Substring( index );
      return result;
      }

    /// <summary>
    /// Extract sign as bool, set double to absolute value
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    protected static bool ExtractSign( ref double d )
      {
      if ( d < 0 )
        {
        d = Math.Abs( d );
        return true;
        }
      return false;
      }

    protected static string ApplySign( bool isNegative, string priceStr )
      {
      if ( isNegative )
        return "-" + priceStr;
      return priceStr;
      }

    protected static double ApplySign( bool isNegative, double price )
      {
      if ( isNegative )
        return -price;
      return price;
      }
    }
  }
