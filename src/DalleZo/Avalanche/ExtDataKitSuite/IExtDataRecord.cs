/*
 * Contracts for a collection of external data records and for a single record whose values are
 * read and written by column. The collection gives records by position and as first, last and
 * second-to-last, reports the dates it spans, and turns a date or time into an index, so callers
 * can find records around a point in time. Each record also carries its date and time, a settable
 * source index and its column set.
 */
using System;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{ 
    public interface IExtDataRecordCollection
    {
        int Count { get; }

        IExtDataRecord this[int index] { get; }

        IExtDataRecord First { get; }
        IExtDataRecord Last { get; }
        IExtDataRecord PrevLast { get; }

        Date FirstDate { get; }
        Date LastDate { get; }
        DateTime FirstDateTime { get; }
        DateTime LastDateTime { get; }

        bool IsInDateRange(Date d);
        bool IsInDateRange(DateTime dt);
        bool IsInDateTimeRange(DateTime dt);

        IExtDataRecord[] AsArray { get; }

        Array ToArray(Type type);

        Date[] DateArray { get; }
        DateTime[] DateTimeArray { get; }

		/// <summary>
		/// These lookups take either a calendar date or a full date and time, and return the index
		/// of a record on the side of that value that the method name states.
		/// </summary>
		int IndexOfSmallerOrEqualDate(Date geDate);

		int IndexOfSmallerOrEqualDateTime(DateTime geDT);

		int IndexOfGreaterOrEqualDate(Date leDate);

		int IndexOfGreaterOrEqualDateTime(DateTime leDT);

        object ReadField(RecordField fld);
	}




    public interface IExtDataRecord
    {
        void SetValue(ExtDataColumn col, object val);

        object GetValue(ExtDataColumn col);
        double GetDoubleValue(ExtDataColumn col);
        int GetIntValue(ExtDataColumn col);
        long GetLongValue(ExtDataColumn col);
        string GetStrValue(ExtDataColumn col);

        object GetValue(TimeSeriesField tsField);

        object ReadField(RecordField fld);

        ExtDataColumnSet AllColumns { get; }

        TimeSpan GetTimeSpan();
        Date GetDate();
        DateTime GetDateTime();

		void ApplyTimeOffset(TimeSpan timeOffset);

        bool IsTick { get; }
        bool IsIntraday { get; }
        bool IsDWM { get; }

        int SourceIndex { get; set; }

        void InventMissingFields();

        void CheckDataValidity();
    }
}
