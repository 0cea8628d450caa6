using System;
using DalleZo.Avalanche.TimeSeriesSuite;


namespace DalleZo.Welmenia.Charts
{
    /// <summary>
    /// Contains definition for date corrector
    /// </summary>
    internal class ExpDateCorrector
    {
        /// <summary>
        /// correctly align date time adjusting it's day of month and time related informations
        /// </summary>
        /// <param name="dt">DateTime(Contract's delivery) to adjust</param>
        /// <param name="alignment">day of month to adjust</param>
        /// <param name="ag">Aggregation unit used by the time series</param>
        /// <returns>Date time corrected whit adjusted time and alignment</returns>
        internal static DateTime CorrectDateTime(DateTime dt, int alignment, Aggregation ag)
        {
            /* adjust day of month(day of month = 45, so we use DateTime.DaysInMonth to correct the DateTime)*/
            DateTime tmp = dt.Date;
            // Zero alignment keeps the delivery's own day of month.
            if (alignment != 0)
            {   
                // A day past month end is clamped to the last day, e.g. alignment 31 in a 28-day
                // February gives the 28th, so the DateTime constructor never gets an invalid day.
                if (alignment > DateTime.DaysInMonth(tmp.Year, tmp.Month))
                {
                    alignment = DateTime.DaysInMonth(tmp.Year, tmp.Month);
                }              
                tmp = new DateTime(tmp.Year, tmp.Month, alignment);
            }
            /*remove day of month and time related informations and create the date time*/   
            tmp =  SimulatedTimeIterator.NewDefaultIteratorForAggregation(
                                  tmp, ag).Time;


            if (ag == Aggregation.Daily)
            {
                return tmp;    
            }
            if (ag == Aggregation.Weekly)
            {
                // Weekly grid points are Fridays.
                return GetNextFriday(tmp);
            }
            if (ag == Aggregation.Monthly)
            {
                // Monthly ignores alignment and always snaps to the first of the month.
                return new DateTime(tmp.Year, tmp.Month, 1);
            }
            // Any other aggregation returns the input unchanged, time of day included, and
            // discards the iterator result.
            return dt;
        
        }

        private static DateTime GetNextFriday(DateTime d)
        {
            // A Friday is returned as is; otherwise this advances at most six days, possibly into
            // the next month.
            while (d.DayOfWeek != DayOfWeek.Friday)
	            {
                    d = d.Add(TimeSpan.FromDays(1.0));
	            }

            return d;
        }
    }
}
