/*
 * Declares a disposable per-symbol data source that exposes its format, time zone offset and error
 * state. It also offers record collections for tick, Intraday1, daily, weekly and monthly data, a
 * GetRecords lookup by Aggregation, and a Changed event whose handlers receive an
 * IExtDataCacheItem.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public delegate void ExtDataCacheItemEvent(IExtDataCacheItem source);

    public interface IExtDataCacheItem : IDisposable
    {
        string Symbol { get; }
        FormatDefinition FormatDef { get; }
        TimeSpan TimeZoneOffset { get; }

        object ReadField(RecordField fld);

        bool IsError { get; }
        string ErrorDescription { get; }
        void Refresh();

         ExtDataRecordCollection TickRecords { get; }
         ExtDataRecordCollection Intraday1Records { get; }
         ExtDataRecordCollection DailyRecords { get; }
         ExtDataRecordCollection WeeklyRecords { get; }
        ExtDataRecordCollection MonthlyRecords { get; }

        ExtDataRecordCollection GetRecords(Aggregation agg);

        event ExtDataCacheItemEvent Changed;

        bool ShowGaps { get; }
        DateTime LastTime { get; }
    }
}
