/*
 * Represents a restriction of time series data to trades only or to quotes only. The constructor
 * is private, so instances come only from the two static properties. Each property call creates a
 * new object, which is why equality compares the flags rather than references.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite
{
    using System.Xml.Serialization;
    using DalleZo.Utility;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Formatters.Soap;
    using System.Runtime.Serialization.Formatters.Binary;

    public class TimeSeriesFilter
    {
        private readonly bool myTradesOnly;
        private readonly bool myQuotesOnly;

        private TimeSeriesFilter(bool tradesOnly, bool quotesOnly)
        {
            myTradesOnly = tradesOnly;
            myQuotesOnly = quotesOnly;
        }
        
        public static TimeSeriesFilter TradesOnlyFilter
        {
            get { return new TimeSeriesFilter(true, false); }
        }
        
        public static TimeSeriesFilter QuotesOnlyFilter
        {
            get { return new TimeSeriesFilter(false, true); }
        }

        /// <summary>
        /// The ReferenceEquals check handles two nulls. The casts to object make the null checks
        /// bypass this operator instead of calling it again.
        /// </summary>
        public static bool operator == (TimeSeriesFilter f1, TimeSeriesFilter f2)
        {
            if (object.ReferenceEquals(f1, f2))
                return true;
            
            if ((object)f1 == null || (object)f2 == null)
                return false;
            
            return
                f1.QuotesOnly == f2.QuotesOnly &&
                f1.TradesOnly == f2.TradesOnly;
        }

        public static bool operator != (TimeSeriesFilter f1, TimeSeriesFilter f2)
        {
            // Defined as the negation of ==, so the null handling matches.
            return !(f1 == f2);
        }
        
        public bool TradesOnly
        {
            get { return myTradesOnly; }
        }

        public bool QuotesOnly
        {
            get { return myQuotesOnly; }
        }
    }
}
