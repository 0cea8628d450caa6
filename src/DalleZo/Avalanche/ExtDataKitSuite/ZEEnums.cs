/*
 * Kinds of request, from one record to a whole time series, and the sampling intervals, from one
 * minute to annual.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public enum RequestType
    {
     Record,     
     HistoryRecord,
     TimeSerie
    }

    public enum ZETimeInterval
    {
        Minute,
        FiveMinutes,
        TenMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Quarterly,
        Annual
    }
}
