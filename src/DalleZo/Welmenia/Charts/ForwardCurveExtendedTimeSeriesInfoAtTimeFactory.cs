using System;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Welmenia.Charts
{
    /// <summary>
    /// Contains definition for forward curve information factory
    /// </summary>
    class ForwardCurveExtendedTimeSeriesInfoAtTimeFactory
    {
        /// <summary>
        /// Returns information correlated to the specified contract
        /// </summary>
        /// <param name="descriptiveName">Descriptive name</param>
        /// <param name="symbolNames">Array of the contract's symbol names</param>
        /// <param name="atDate">Choosen insight date</param>
        /// <param name="expDates">Array of delivery expiration dates</param>
        /// <param name="dt">Expiration date</param>
        /// <returns>The extended infomation object containing the specified informations</returns>
        public static ForwardCurveExtendedTimeSeriesInfoAtTime Create(string descriptiveName, string[] symbolNames, DateTime atDate, DateTime[] expDates, DateTime dt)
        {
            // Only an exact tick-for-tick match counts, and the first matching index wins when
            // dates repeat.
            for (int i = 0; i < expDates.Length; i++)
            {
                if (expDates[i] == dt)
                {
                    // symbolNames is indexed in parallel with expDates, so it must be at least as
                    // long.
                    return new ForwardCurveExtendedTimeSeriesInfoAtTime(descriptiveName, atDate, symbolNames[i], expDates[i]);
                }
            }
            // An empty symbol with DateTime.MaxValue is the not-found result.
            return new ForwardCurveExtendedTimeSeriesInfoAtTime(descriptiveName, atDate, "", DateTime.MaxValue);
        }



        /// <summary>
        /// Returns information correlated to the specified contract
        /// </summary>
        /// <param name="descriptiveName">descriptive name</param>
        /// <param name="symbolNames">array of contract's symbol names</param>
        /// <param name="atDate">Contract's at date</param>
        /// <param name="expDates">Contract's expiration date</param>
        /// <param name="dt">expiration date time</param>
        /// <param name="d1"> start contract time </param>
        /// <param name="d2">end contract time</param>
        /// <returns>The extended information object containing the specified information</returns>
        public static ForwardCurveExtendedTimeSeriesInfoAtTime Create(string descriptiveName, string[] symbolNames, DateTime atDate, DateTime[] expDates, DateTime dt, DateTime d1, DateTime d2)
        {
            System.Collections.ArrayList ar = new System.Collections.ArrayList();
            int indx = -1;
            // -1 means no candidate yet; a real distance is never negative after Math.Abs.
            long diff = -1;

            for (int i = 0; i < expDates.Length; i++)
            {
                //if the date is within the specified range for simulated index time series
                if ((d1 <= expDates[i]) && (expDates[i] <= d2))
                {
                    ar.Add(expDates[i]);
                    // The tick difference of two DateTimes always fits in a long, so Math.Abs
                    // cannot overflow here.
                    long dtt = Math.Abs(expDates[i].Ticks - dt.Ticks);
                    // Strict less-than keeps the earlier index on ties, e.g. dt on the 15th with
                    // expiries on the 10th and 20th keeps whichever comes first in the array.
                    if (dtt < diff || diff == -1)
                    {
                        diff = dtt;
                        indx = i;
                    }
                }
            }

            // An empty array or no expiry inside the range gives the not-found result.
            if (indx != -1)
            {
                return new ForwardCurveExtendedTimeSeriesInfoAtTime(descriptiveName, atDate, symbolNames[indx], expDates[indx]);
            }


            return new ForwardCurveExtendedTimeSeriesInfoAtTime(descriptiveName, atDate, "", DateTime.MaxValue);
        }


    }
}
