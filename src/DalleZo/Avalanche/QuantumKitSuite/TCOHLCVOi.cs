/*
 * Holds one serializable bar with a tick count alongside open, high, low, close, volume and open
 * interest at a timestamp. An undefined bar is filled with sentinels: DateTime.MaxValue for the
 * time, NaN for the prices and int.MinValue for volume, open interest and tick count.
 * EqualsNoTickCount lets two bars be compared while ignoring how many ticks built them.
 */
namespace DalleZo.Avalanche.QuantumKitSuite
{
    using System;

    [Serializable]
    internal struct TCOHLCVOi : AdjustableTimeSeriesElement, SeriesElement
    {
        public static TCOHLCVOi Create( DateTime t,
            double open, double high, double low, double close,
                                     int volume, int openInterest, int tickCount )
        {
            return new TCOHLCVOi { myDateTime = t, myOpen = open, myHigh = high, myLow = low, myClose = close,
                myVolume = volume, myOpenInterest = openInterest, myTickCount = tickCount } ;
        }

        /// <summary>
        /// Copies every field, including the tick count.
        /// </summary>
        public static TCOHLCVOi CreateFrom( TCOHLCVOi other )
        {
            return new TCOHLCVOi { myDateTime = other.myDateTime, myOpen = other.myOpen, myHigh = other.myHigh, myLow = other.myLow,
                myClose = other.myClose, myVolume = other.myVolume, myOpenInterest = other.myOpenInterest, myTickCount = other.myTickCount } ;
        }

        /// <summary>
        /// Sets each field to its sentinel, so callers can recognise an empty bar by its
        /// DateTime.MaxValue time.
        /// </summary>
        public static TCOHLCVOi CreateUndefined()
        {
            return new TCOHLCVOi { myDateTime = DateTime.MaxValue, myOpen = double.NaN, myHigh = double.NaN, myLow = double.NaN, 
                myClose = double.NaN, myVolume = int.MinValue, myOpenInterest = int.MinValue, myTickCount = int.MinValue } ;
        }

        /// <summary>
        /// Prices go through Value.Equal, every other field must match exactly, and the tick count
        /// is part of the comparison.
        /// </summary>
        public bool Equals( TCOHLCVOi other )
        {
            return myDateTime == other.myDateTime
                && Value.Equal( myOpen, other.myOpen )
                && Value.Equal( myHigh, other.myHigh )
                && Value.Equal( myLow, other.myLow )
                && Value.Equal( myClose, other.myClose )
                && myVolume == other.myVolume
                && myOpenInterest == other.myOpenInterest
                && myTickCount == other.myTickCount ;
        }

        /// <summary>
        /// Same test as Equals except for the tick count: two bars that differ only by 5 versus 6
        /// ticks compare equal here.
        /// </summary>
        public bool EqualsNoTickCount( TCOHLCVOi other )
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
        /// Returns NaN unless high, low and close all pass Value.IsDefined. For high 12, low 9 and
        /// close 10.5 the result is 31.5 / 3 = 10.5.
        /// </summary>
        public double GetHLCAvg()
        { 
            if ( Value.IsDefined( myHigh ) && Value.IsDefined( myLow ) && Value.IsDefined( myClose ) )
            {
                return ( myHigh + myLow + myClose ) / 3.0 ;
            }
            return double.NaN ;
        }

        public void SetTickCount( int tickCount ) { myTickCount = tickCount ; }
        public double GetClose() { return myClose ; }
        public void SetClose( double close ) { myClose = close ; }

        public int GetVolume() { return myVolume ; }

        public int GetTickCount() { return myTickCount ; }

        public void SetVolume( int volume ) { myVolume = volume ; }

        public int GetOpenInterest() { return myOpenInterest ; }
        public void SetOpenInterest( int openInterest ) { myOpenInterest = openInterest ; }

        /// <summary>
        /// Shows the time and the four prices only; volume, open interest and tick count are
        /// omitted.
        /// </summary>
        public override string ToString()
        {
            return myDateTime.ToString() + " O:" + myOpen + " H:" + myHigh + " L:" + myLow + " C:" + myClose ;
        }

        #region Data

        DateTime myDateTime ;
        double myOpen, myHigh, myLow, myClose ;
        int myOpenInterest, myVolume ;
        int myTickCount ;

        private const long MDS_UNDEFINED = Int32.MinValue+1;

        #endregion          // Data
    }
}
