/*
 * Time iterator that moves in fixed five-minute steps from its start time. For example, starting
 * at 10:00, Increment gives 10:05, and two Decrements after that give 09:55.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche
{
    class NullTimeSeriesTimeIterator : MarshalByRefObject, TimeIterator
    {
        public NullTimeSeriesTimeIterator(DateTime startDate)
        {
            this.myDate = startDate;
        }

        public void Increment()
        {
            myDate = myDate.AddMinutes(5);
        }

        public void Decrement()
        {
            myDate = myDate.AddMinutes(-5);
        }

        public DateTime Time
        {
            get { return myDate; }
        }

        /// <summary>
        /// The copy starts at the current time and then moves independently of this iterator.
        /// </summary>
        public TimeIterator MakeCopy()
        {
            return new NullTimeSeriesTimeIterator(this.myDate);
        }

        private DateTime myDate;
    }
}
