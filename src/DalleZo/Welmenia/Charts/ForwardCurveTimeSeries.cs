using System;
using DalleZo.Avalanche.Charts;


namespace DalleZo.Welmenia.Charts
{
    /// <summary>
    /// base contract for forward curve time series
    /// </summary>
    public interface ForwardCurveTimeSeries
    {
        /// <summary>
        /// Returns an information about extended time series at time corresponding to a forward curve
        /// </summary>
        /// <param name="d"> Date time</param>
        /// <returns>extended time series information</returns>
        ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d);

        /// <summary>
        /// Returns an information about extended time series at time corresponding to a forward curve
        /// </summary>
        /// <param name="d1">Start contract date time</param>
        /// <param name="d">Contract date time</param>
        /// <param name="d2">End  contract date time </param>
        /// <returns>extended time series information</returns>
        ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2);
    }
}
