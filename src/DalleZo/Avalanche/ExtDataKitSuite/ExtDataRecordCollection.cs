/*
 * Keeps time-stamped records of one aggregation kind (tick, intraday or DWM), chosen by three
 * constructor flags, and refuses records of any other kind on Add. Records are stored in insertion
 * order and sorted by time span only when needed: Add marks the list unsorted, and the indexer,
 * First, Last, PrevLast, the searches, the date arrays and Aggregate call sortIfNeeded first. On
 * that order the class builds first, last and previous lookups, inclusive range tests, binary
 * searches by date or date-time, regrouping into another aggregation, a time offset for non-DWM
 * data, and field reads from the newest records.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using System.Collections;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ExtDataRecordCollection : IExtDataRecordCollection
    {
        /// <summary>
        /// The flags decide which record kinds Add accepts and how AllColumns, the searches,
        /// Aggregate, ApplyTimeOffset and ReadField behave. With all three false, every Add throws.
        /// </summary>
        public ExtDataRecordCollection(bool isTick, bool isIntraday, bool isDWM)
        {
            myIsTick = isTick;
            myIsIntraday = isIntraday;
            myIsDWM = isDWM;
        }

        public ExtDataColumnSet AllColumns
        {
            get
            {
                // Tick is checked before intraday, and a collection with no flag set falls through
                // to the DWM columns.
                if (IsTick) return ExtDataColumn.AllTick;
                else if (IsIntraday) return ExtDataColumn.AllIntraday;
                else return ExtDataColumn.AllDWM;
            }
        }

        #region records

        public int Count
        {
            get { return myRecords.Count; }
        }

        /// <summary>
        /// SourceIndex numbering restarts at 0 after Clear, because Add takes it from the current
        /// Count.
        /// </summary>
        public void Clear()
        {
            myRecords.Clear();

            // no records = sorted
            myIsSorted = true;
        }

        public void Add(IExtDataRecord rec)
        {
            // The kind check runs before SourceIndex is written, so a rejected record leaves both
            // itself and the list unchanged.
            checkRecordAggregationType(rec);

            // SourceIndex is the insertion position (0 for the first record, 1 for the next) and
            // keeps that meaning after sorting moves the record.
            rec.SourceIndex = myRecords.Count;
            myRecords.Add(rec);

            // added record not sorted - sort later on access
            myIsSorted = false;
        }

        public void AddRange(IExtDataRecord[] recs)
        {
            foreach (IExtDataRecord rec in recs) Add(rec);
        }

        /// <summary>
        /// Reads the other collection's list in its current storage order without sorting it. Each
        /// record goes through Add, so the kind check applies and SourceIndex is renumbered for
        /// this collection.
        /// </summary>
        public void AddRange(ExtDataRecordCollection other)
        {
            foreach (IExtDataRecord rec in other.myRecords) Add(rec);
        }

        /// <summary>
        /// Shared non-inverted comparer that sortIfNeeded uses, giving ascending time order.
        /// </summary>
        private static ExtDataRecordComparer ourComparer = new ExtDataRecordComparer(false);
        class ExtDataRecordComparer : IComparer
        {
            bool myInvert;

            public ExtDataRecordComparer(bool invert)
            {
                myInvert = invert;
            }

            /// <summary>
            /// Orders records by GetTimeSpan alone, and myInvert flips the sign for descending
            /// order. Records with equal spans compare as 0, and ArrayList.Sort is not a stable
            /// sort, so their relative order after sorting may differ from insertion order.
            /// </summary>
            public int Compare(object x, object y)
            {
                IExtDataRecord xx = x as IExtDataRecord;
                IExtDataRecord yy = y as IExtDataRecord;
                TimeSpan xTime = xx.GetTimeSpan();
                TimeSpan yTime = yy.GetTimeSpan();
                int res = xTime.CompareTo(yTime);
                if (myInvert) res = -res;
                return res;
            }
        }

        /// <summary>
        /// Indexes the sorted order, not insertion order; SourceIndex keeps where a record was
        /// added.
        /// </summary>
        public IExtDataRecord this[int index]
        {
            get 
            {
              sortIfNeeded();
              return myRecords[index] as IExtDataRecord;
            }
        }

        /// <summary>
        /// Returns null when empty. The count check comes before sorting, so an empty collection is
        /// never sorted.
        /// </summary>
        public IExtDataRecord First
        {
            get
            {
                if (Count == 0) return null;

                sortIfNeeded();
                return myRecords[0] as IExtDataRecord;
            }
        }

        public IExtDataRecord Last
        {
            get
            {
                if (Count == 0) return null;

                sortIfNeeded();
                return myRecords[Count-1] as IExtDataRecord;
            }
        }

        /// <summary>
        /// The record just before the newest one. It is null with fewer than two records, and
        /// ReadField turns that into Price.UNDEFINED through SafeReadPriceField.
        /// </summary>
        public IExtDataRecord PrevLast
        {
            get
            {
                if (Count < 2) return null;

                sortIfNeeded();
                return myRecords[Count - 2] as IExtDataRecord;
            }
        }

        public Date FirstDate
        {
            get
            {
                IExtDataRecord rec = First;
                if (rec == null) return Date.Undefined;
                return rec.GetDate();
            }
        }

        public Date LastDate
        {
            get
            {
                IExtDataRecord rec = Last;
                if (rec == null) return Date.Undefined;
                return rec.GetDate();
            }
        }

        public DateTime FirstDateTime
        {
            get
            {
                IExtDataRecord rec = First;
                if (rec == null) return Value.UndefinedDateTime;
                return rec.GetDateTime();
            }
        }

        public DateTime LastDateTime
        {
            get
            {
                IExtDataRecord rec = Last;
                if (rec == null) return Value.UndefinedDateTime;
                return rec.GetDateTime();
            }
        }

        /// <summary>
        /// Inclusive at both ends: the first and the last record's dates both count. An undefined
        /// date or an empty collection gives false.
        /// </summary>
        public bool IsInDateRange(Date d)
        {
            if (d.IsUndefined) return false;
            if (Count == 0) return false;
            // With one record the range collapses to that record's date, so only equality can
            // match.
            if (Count == 1) return d == FirstDate;

            return FirstDate <= d && d <= LastDate;
        }

        public bool IsInDateRange(DateTime dt)
        {
            if (Value.IsUndefined(dt)) return false;

            // The DateTime is converted with Date.From and then tested against the first and last
            // records' dates, not their date-times.
            Date d = Date.From(dt);
            return IsInDateRange(d);
        }

        /// <summary>
        /// Compares full date-times against the first and last records, inclusive at both ends.
        /// </summary>
        public bool IsInDateTimeRange(DateTime dt)
        {
            if (Value.IsUndefined(dt)) return false;
            if (Count == 0) return false;
            if (Count == 1) return dt == FirstDateTime;

            return FirstDateTime <= dt && dt <= LastDateTime;
        }

        /// <summary>
        /// Does not call sortIfNeeded, so the array follows the list's current order, which is
        /// insertion order for records added since the last sort.
        /// </summary>
        public IExtDataRecord[] AsArray
        {
            get
            {
                return myRecords.ToArray(typeof(IExtDataRecord)) as IExtDataRecord[];
            }
        }

        /// <summary>
        /// Uses the same unsorted storage order as AsArray. ArrayList.ToArray throws if any record
        /// cannot be stored as the given element type.
        /// </summary>
        public Array ToArray(Type type)
        {
            return myRecords.ToArray(type);
        }

        /// <summary>
        /// Sorts first, so the dates follow record time order. There is one entry per record, and
        /// duplicates are kept.
        /// </summary>
        public Date[] DateArray
        {
            get
            {
                sortIfNeeded();
                ArrayList arr = new ArrayList();
                foreach (IExtDataRecord rec in myRecords) arr.Add(rec.GetDate());
                return arr.ToArray(typeof(Date)) as Date[];
            }
        }

        public DateTime[] DateTimeArray
        {
            get
            {
                sortIfNeeded();
                ArrayList arr = new ArrayList();
                foreach (IExtDataRecord rec in myRecords) arr.Add(rec.GetDateTime());
                return arr.ToArray(typeof(DateTime)) as DateTime[];
            }
        }

        /// <summary>
        /// Returns the index of the last record whose date is at or before geDate, or -1 when every
        /// record is later. On an exact hit it returns the probed index, which tick and intraday
        /// collections then move back to the first record with that date.
        /// </summary>
        public int IndexOfSmallerOrEqualDate(Date geDate)
        {
            if (Count == 0) return -1;
            sortIfNeeded();

            if (First.GetDate() > geDate) return -1;
            // Shortcut: a geDate at or past the newest date returns the last index. For example,
            // dates 1,3,5 searched with 9 give 2.
            if (Last.GetDate() <= geDate) return Count - 1;

            int minIdx = 0;
            int maxIdx = Count - 1;

            while (true)
            {
                if (minIdx >= maxIdx) return minIdx;

                // Rounding the midpoint up keeps the search moving. With minIdx 1 and maxIdx 2,
                // (1+2)/2 would be 1, and minIdx = newIdx would loop forever. Trace for dates
                // 1,3,5 and geDate 4: newIdx 1 (3 < 4) sets minIdx to 1, newIdx 2 (5 > 4) sets
                // maxIdx to 1, and 1 is returned.
                int newIdx = (minIdx + maxIdx + 1) / 2;
                Date rndDate = this[newIdx].GetDate();

                // Duplicate example: dates 1,2,2,3 searched with 2 probe index 2. An intraday
                // collection walks back to 1, while a DWM collection returns 2. The walk never
                // passes minIdx.
                if (rndDate == geDate)
                {
                    // first date at same index?
                    if (myIsTick || myIsIntraday)
                        while (newIdx > minIdx && this[newIdx - 1].GetDate() == geDate) newIdx--;


                    return newIdx;
                }
                else if (rndDate > geDate) maxIdx = newIdx - 1;
                else minIdx = newIdx;
            }
        }

        /// <summary>
        /// The same search over full date-times, except that only tick collections walk back over
        /// equal timestamps.
        /// </summary>
        public int IndexOfSmallerOrEqualDateTime(DateTime geDT)
        {
            if (Count == 0) return -1;
            sortIfNeeded();

            if (First.GetDateTime() > geDT) return -1;
            if (Last.GetDateTime() <= geDT) return Count - 1;

            int minIdx = 0;
            int maxIdx = Count - 1;

            while (true)
            {
                if (minIdx >= maxIdx) return minIdx;

                int newIdx = (minIdx + maxIdx + 1) / 2;
                DateTime rndDateTime = this[newIdx].GetDateTime();

                if (rndDateTime == geDT)
                {
                    // first date at same index?
                    if (myIsTick)
                        while (newIdx > minIdx && this[newIdx - 1].GetDateTime() == geDT) newIdx--;

                    return newIdx;
                }
                else if (rndDateTime > geDT) maxIdx = newIdx - 1;
                else minIdx = newIdx;
            }
        }

        /// <summary>
        /// Returns the index of the first record whose date is at or after leDate. It returns 0
        /// when the oldest record already qualifies and -1 when every record is earlier.
        /// </summary>
        public int IndexOfGreaterOrEqualDate(Date leDate)
        {
            if (Count == 0) return -1;
            sortIfNeeded();

            if (First.GetDate() >= leDate) return 0;
            if (Last.GetDate() < leDate) return -1;

            int minIdx = 0;
            int maxIdx = Count - 1;

            while (true)
            {
                if (minIdx >= maxIdx) return minIdx;

                // The midpoint rounds down here because the upper bound moves to newIdx itself.
                // For dates 1,3,5 and leDate 4, newIdx 1 (3 < 4) sets minIdx to 2, and 2 is
                // returned.
                int newIdx = (minIdx + maxIdx) / 2;
                Date rndDate = this[newIdx].GetDate();

                if (rndDate == leDate)
                {
                    // first date at same index?
                    if (myIsTick || myIsIntraday)
                        while (newIdx > minIdx && this[newIdx - 1].GetDate() == leDate) newIdx--;

                    return newIdx;
                }
                else if (rndDate > leDate) maxIdx = newIdx;
                else minIdx = newIdx + 1;
            }
        }

        /// <summary>
        /// The date-time version of the search above; equal timestamps are walked back only in tick
        /// collections.
        /// </summary>
        public int IndexOfGreaterOrEqualDateTime(DateTime leDT)
        {
            if (Count == 0) return -1;
            sortIfNeeded();

            if (First.GetDateTime() >= leDT) return 0;
            if (Last.GetDateTime() < leDT) return -1;

            int minIdx = 0;
            int maxIdx = Count - 1;

            while (true)
            {
                if (minIdx >= maxIdx) return minIdx;

                int newIdx = (minIdx + maxIdx) / 2;
                DateTime rndDateTime = this[newIdx].GetDateTime();

                if (rndDateTime == leDT)
                {
                    // first date at same index?
                    if (myIsTick)
                        while (newIdx > minIdx && this[newIdx - 1].GetDateTime() == leDT) newIdx--;

                    return newIdx;
                }
                else if (rndDateTime > leDT) maxIdx = newIdx;
                else minIdx = newIdx + 1;
            }
        }
        #endregion records

        #region aggregation

        /// <summary>
        /// Rebuilds the records at another aggregation from this collection in time order. When no
        /// change is needed it returns this same instance, not a new collection. It returns null
        /// for an aggregation that is not tick, intraday, or daily or greater.
        /// </summary>
        public ExtDataRecordCollection Aggregate(Aggregation agg)
        {
            sortIfNeeded();

            if (agg.IsTick)
            {
                // no further agg possible
                if (IsTick) return this;

                // A non-tick source cannot be turned into ticks, so it yields an empty tick
                // collection.
                return new ExtDataRecordCollection(true, false, false);
            }
            else if (agg.IsIntraday)
            {
                // Only a one-minute request counts as unchanged. Intraday data asked for any other
                // minute count is regrouped.
                if (IsIntraday && agg.IntradayMinutes == 1) return this;

                ExtDataRecordCollection res = new ExtDataRecordCollection(false, true, false);

                foreach (IExtDataRecord rec in myRecords)
                {

                    DateTime rt = rec.GetDateTime();

                    // Source records arrive sorted, so only the newest result bucket can take the
                    // current record. When that bucket's range does not cover rt, a new bucket is
                    // started at rt and appended.
                    ExtDataRecord_Intraday resRecord = res.Last as ExtDataRecord_Intraday;
                    if (resRecord != null && !resRecord.IsInRange(agg, rt))
                        resRecord = null;

                    if (resRecord == null)
                    {
                       resRecord = new ExtDataRecord_Intraday(agg, rt);
                       res.Add(resRecord);
                    }

                    // The source record is cast to the type for this collection's kind, so the
                    // matching Aggregate overload folds it into the bucket.
                    if (IsTick) resRecord.Aggregate(rec as ExtDataRecord_Tick);
                    else if (IsIntraday) resRecord.Aggregate(rec as ExtDataRecord_Intraday);
                    else resRecord.Aggregate(rec as ExtDataRecord_DWM);
                }

                return res;
            }
            else if (agg.IsDailyOrGreater)
            {
                // For DWM data only a daily request counts as unchanged. Other daily-or-greater
                // requests regroup the records by their dates.
                if (IsDWM && agg == Aggregation.Daily) return this;

                ExtDataRecordCollection res = new ExtDataRecordCollection(false, false, true);

                foreach (IExtDataRecord rec in myRecords)
                {
                    Date rd = rec.GetDate();

                    ExtDataRecord_DWM resRecord = res.Last as ExtDataRecord_DWM;
                    if (resRecord != null && !resRecord.IsInRange(agg, rd))
                        resRecord = null;

                    if (resRecord == null)
                    {
                        resRecord = new ExtDataRecord_DWM(agg, rd);
                        res.Add(resRecord);
                    }

                    if (IsTick) resRecord.Aggregate(rec as ExtDataRecord_Tick);
                    else if (IsIntraday) resRecord.Aggregate(rec as ExtDataRecord_Intraday);
                    else resRecord.Aggregate(rec as ExtDataRecord_DWM);
                }

                return res;
            }

            return null;
        }

        #endregion aggregation

        #region gaps

        /// <summary>
        /// Shifts every record's time by the offset. DWM collections and a zero offset are left
        /// untouched.
        /// </summary>
        public void ApplyTimeOffset(TimeSpan timeOffset)
        {
            if (timeOffset != TimeSpan.Zero && !IsDWM)
            {
                foreach (IExtDataRecord rec in myRecords)
                {
                    rec.ApplyTimeOffset(timeOffset);
                }
            }
        }

#pragma warning disable 0618
        #endregion gaps

        #region recent fields
        /// <summary>
        /// A null record, such as PrevLast on a one-record collection, gives Price.UNDEFINED
        /// instead of a read.
        /// </summary>
        private Price SafeReadPriceField(IExtDataRecord rec, RecordField fld)
        {
            if (rec == null) return Price.UNDEFINED;

            return (Price)rec.ReadField(fld);
        }

        /// <summary>
        /// With no records, returns the undefined value for the field's type. For DWM collections,
        /// RECENT and the PREV_ fields are answered from the last two records, and PREV_SETTLE
        /// reads the previous record's CLOSE. These fields are matched by reference to the
        /// StandardRecordFields instances, so an equal but distinct field object reads from Last
        /// like every other case.
        /// </summary>
        public object ReadField(RecordField fld)
        {
            if (Last == null)
                return Value.GetUndefinedFor(fld.FieldType);

            if (myIsDWM)
            {
                if (Object.ReferenceEquals(fld, StandardRecordFields.RECENT))
                {
                    Price p = (Price)Last.ReadField(StandardRecordFields.LAST);
                    // If the newest record has no LAST price, the previous record's LAST is used
                    // instead. With a single record, that gives Price.UNDEFINED.
                    if (p.IsUndefined()) p = SafeReadPriceField(PrevLast, StandardRecordFields.LAST);
                    return p;
                }
                else if (Object.ReferenceEquals(fld, StandardRecordFields.PREV_HIGH))
                    return SafeReadPriceField(PrevLast, StandardRecordFields.HIGH);
                else if (Object.ReferenceEquals(fld, StandardRecordFields.PREV_LOW))
                    return SafeReadPriceField(PrevLast, StandardRecordFields.LOW);
                else if (Object.ReferenceEquals(fld, StandardRecordFields.PREV_OPEN))
                    return SafeReadPriceField(PrevLast, StandardRecordFields.OPEN);
                else if (Object.ReferenceEquals(fld, StandardRecordFields.PREV_SETTLE))
                    return SafeReadPriceField(PrevLast, StandardRecordFields.CLOSE);
                else if (Object.ReferenceEquals(fld, StandardRecordFields.PREV_MIDPOINT))
                    return SafeReadPriceField(PrevLast, StandardRecordFields.MIDPOINT);
            }

            return Last.ReadField(fld);
        }

        #pragma warning restore 0618

        #endregion recent fields

        private void checkRecordAggregationType(IExtDataRecord rec)
        {
            if (!isValidRecordAggregationType(rec))
                throw new FormatException("Record aggregation type not allowed in this collection");
        }

        private bool isValidRecordAggregationType(IExtDataRecord rec)
        {
            // A record is accepted only if the flag for its own kind is set. A record that reports
            // none of the three kinds is always refused.
            return rec.IsTick ? myIsTick : (rec.IsIntraday ? myIsIntraday : (rec.IsDWM && myIsDWM));
        }

        /// <summary>
        /// Runs only on tick collections, right after sorting. Each tick record's AdjustTickTime
        /// receives the time returned for the previous tick, starting from Value.UndefinedDateTime.
        /// Records that are not ticks leave that time unchanged.
        /// </summary>
        private void adjustTicksIfNeeded()
        {
            if (IsTick)
            {
                DateTime lastTime = Value.UndefinedDateTime;
                // Iterates myRecords directly; going through the indexer would call sortIfNeeded
                // again before myIsSorted is set.
                foreach (IExtDataRecord r in myRecords)
                {
                    ExtDataRecord_Tick rec = r as ExtDataRecord_Tick;
                    if (rec != null) lastTime = rec.AdjustTickTime(lastTime);
                }
            }
        }

        private void sortIfNeeded()
        {
            if (!myIsSorted)
            {
                myRecords.Sort(ourComparer);
                // The tick adjustment runs after Sort, so it sees the records in time order.
                adjustTicksIfNeeded();
                myIsSorted = true;
            }
        }

        #region member variables

        public bool IsTick { get { return myIsTick; } }
        public bool IsIntraday { get { return myIsIntraday; } }
        public bool IsDWM { get { return myIsDWM; } }

        /// <summary>
        /// Untyped list of IExtDataRecord. A record's position matches time order only while
        /// myIsSorted is true.
        /// </summary>
        ArrayList myRecords = new ArrayList();
        bool myIsTick;
        bool myIsIntraday;
        bool myIsDWM;
        /// <summary>
        /// Starts true because an empty list is already in order.
        /// </summary>
        bool myIsSorted = true;

        #endregion member variables
    }
}
