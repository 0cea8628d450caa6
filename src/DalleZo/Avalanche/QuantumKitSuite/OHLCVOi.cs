/*
 * Holds one serializable bar of open, high, low and close prices, with volume and open interest,
 * at a timestamp. An undefined bar is marked with sentinels: DateTime.MaxValue for the time, NaN
 * for the prices and int.MinValue for the counts. IsDefined checks only the time. Static helpers
 * convert raw feed values and map the feed's own undefined marker onto these same sentinels.
 */
namespace DalleZo.Avalanche.QuantumKitSuite
{
    using System;

    [Serializable]
    internal struct OHLCVOi : AdjustableTimeSeriesElement, SeriesElement
    {
        public static OHLCVOi Create( DateTime t, double open, double high, double low,
                                     double close, int volume, int openInterest )
        {
            return new OHLCVOi { myDateTime = t, myOpen = open, myHigh = high, myLow = low,
                myClose = close, myVolume = volume, myOpenInterest = openInterest } ;
        }
        /// <summary>
        /// Fills every field with its sentinel, so IsDefined returns false because the time is
        /// DateTime.MaxValue.
        /// </summary>
        public static OHLCVOi CreateUndefined()
        {
            return new OHLCVOi { myDateTime = DateTime.MaxValue, myOpen = double.NaN, myHigh = double.NaN, myLow = double.NaN, 
                myClose = double.NaN, myVolume = int.MinValue, myOpenInterest = int.MinValue } ;
        }

        public static OHLCVOi CreateFrom( OHLCVOi other )
        {
            return new OHLCVOi { myDateTime = other.myDateTime, myOpen = other.myOpen, myHigh = other.myHigh, myLow = other.myLow,
                myClose = other.myClose, myVolume = other.myVolume, myOpenInterest = other.myOpenInterest } ;
        }

        public bool IsDefined()
        {
            return myDateTime != DateTime.MaxValue ;
        }
    
        /// <summary>
        /// Prices are compared through Value.Equal rather than ==, while the time, volume and open
        /// interest must match exactly.
        /// </summary>
        public bool Equals( OHLCVOi other )
        {
            return myDateTime == other.myDateTime
                && Value.Equal( myOpen, other.myOpen )
                && Value.Equal( myHigh, other.myHigh )
                && Value.Equal( myLow, other.myLow )
                && Value.Equal( myClose, other.myClose )
                && myVolume == other.myVolume
                && myOpenInterest == other.myOpenInterest ;
        }

        public DateTime GetDateTime() { return myDateTime ; }
        public void SetDateTime( DateTime t ) { myDateTime = t ; }

        public double GetOpen() { return myOpen ; }
        public void SetOpen( double open ) { myOpen = open ; }
        public double GetHigh() { return myHigh ; }
        public void SetHigh( double high ) { myHigh = high ; }
        public double GetLow() { return myLow ; }
        public void SetLow( double low ) { myLow = low ; }
        /// <summary>
        /// Returns NaN unless high, low and close all pass Value.IsDefined. For high 10, low 8 and
        /// close 9 the result is (10 + 8 + 9) / 3 = 9.
        /// </summary>
        public double GetHLCAvg()
        { 
            if ( Value.IsDefined( myHigh ) && Value.IsDefined( myLow ) && Value.IsDefined( myClose ) )
            {
                return ( myHigh + myLow + myClose ) / 3.0 ;
            }
            return double.NaN ;
        }
        public double GetClose() { return myClose ; }
        public void SetClose( double close ) { myClose = close ; }

        public int GetVolume() { return myVolume ; }
        public void SetVolume( int volume ) { myVolume = volume ; }

        public int GetOpenInterest() { return myOpenInterest ; }
        public void SetOpenInterest( int openInterest ) { myOpenInterest = openInterest ; }

        /// <summary>
        /// Raw value that the conversion helpers treat as missing. It is one above Int32.MinValue,
        /// so it differs from the int.MinValue sentinel used in this struct.
        /// </summary>
        private const long MDS_UNDEFINED = Int32.MinValue+1;

        /// <summary>
        /// A price arrives as a scaled integer: 12345 with multiplier 0.01 gives 123.45. The
        /// undefined marker gives NaN instead.
        /// </summary>
        static public double ConvertMDSPrice( int price,
                                                     double multiplier )
        {
            return price == MDS_UNDEFINED ? double.NaN : price * multiplier ;
        }

        /// <summary>
        /// Passes any value through unchanged except the undefined marker, which becomes
        /// int.MinValue.
        /// </summary>
        static public int ConvertMDSInt( int val )
        {
            return val == MDS_UNDEFINED ? int.MinValue : val ; 
        }

        static public long ConvertMDSLong( long val )
        {
            return val == MDS_UNDEFINED ? int.MinValue : val ; 
        }

        /// <summary>
        /// Lists the time and the four prices only; volume and open interest are left out.
        /// </summary>
        public override string ToString()
        {
            return myDateTime.ToString() + " O:" + myOpen + " H:" + myHigh + " L:" + myLow + " C:" + myClose ;
        }

        #region Data

        DateTime myDateTime ;
        double myOpen, myHigh, myLow, myClose ;
        int myOpenInterest, myVolume ;

        #endregion          // Data
    }
}
