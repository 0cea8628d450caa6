/*
 * Caches the times and field values that a StudyIterator yields, one row per iterator position.
 * Expand moves a tail iterator forward and appends its row. When the tail reaches the save time, a
 * copy of it is kept. InvalidateFrom can then cut the cache back to that row, and RebaseIterators
 * rewires both iterators to a new source and rebuilds the tail from the copy. The time vector and
 * every value vector always have equal length.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    internal class TimeSeriesCache
    {
        // ************************************************************************

        private readonly TimeVector myTimeVector;
        /// <summary>
        /// Holds one vector per entry of myFields, at the same index, each with as many values as
        /// myTimeVector has times.
        /// </summary>
        private readonly DoubleVector[] myValueVectors;
        private readonly TimeSeriesField[] myFields;
        /// <summary>
        /// Sits at the last cached row; it is null between InvalidateFrom and RebaseIterators.
        /// </summary>
        private StudyIterator myTailIterator;
        private DateTime myIteratorSaveTime;
        /// <summary>
        /// Copy of the tail taken when it stood at myIteratorSaveTime; null until then.
        /// </summary>
        private StudyIterator mySavedIterator;

        // ************************************************************************

        public TimeSeriesCache(TimeSeriesField[] fields, StudyIterator initial, DateTime iteratorSaveTime)
        {
            Param.NotNull(fields);
            // The iterator must already be on a data row, because the constructor reads its
            // current values as the first row.
            Param.Check(!initial.IsAtHead());
            myTimeVector = new TimeVector();
            myValueVectors = new DoubleVector[fields.Length];
            {
                for (int i = 0; i < fields.Length; ++i)
                {
                    myValueVectors[i] = new DoubleVector();
                }
            }
            myFields = fields;
            myIteratorSaveTime = iteratorSaveTime;
            myTailIterator = initial;
            ReadValuesFromIterator();
        }

        // ************************************************************************

        public int Size
        {
            get { return myTimeVector.Size; }
        }

        // ************************************************************************

        public DateTime GetTimeAt(int index)
        {
            return myTimeVector[index];
        }

        public int GetTimeIndex(DateTime t)
        {
            return myTimeVector.GetTimeIndex(t);
        }

        // ************************************************************************

        public void Truncate(int newSize)
        {
            myTimeVector.Truncate(newSize);
            {
                for (int i = 0; i < myValueVectors.Length; ++i)
                {
                    myValueVectors[i].Truncate(newSize);
                }
            }
        }

        // ************************************************************************

        public bool Expand()
        {
            // Each successful Increment appends at most one row; false means no further data, and
            // the cache is unchanged.
            if (myTailIterator.Increment())
            {
                ReadValuesFromIterator();
                return true;
            }
            return false;
        }

        // ************************************************************************

        private void ReadValuesFromIterator()
        {
            // A time the time vector rejects is skipped entirely, so no value vector gains a row
            // without a matching time.
            if (myTimeVector.IsSafeToAdd(myTailIterator.Time))
            {
                myTimeVector.Add(myTailIterator.Time);
                {
                    for (int i = 0; i < myFields.Length; ++i)
                    {
                        myValueVectors[i].Add(myTailIterator.ReadDoubleField(myFields[i]));
                    }
                }
                if (myTailIterator.Time == myIteratorSaveTime)
                {
                    mySavedIterator = (StudyIterator) myTailIterator.MakeCopy();
                }
            }
        }

        // ************************************************************************

        public double ReadDoubleField(int pos, TimeSeriesField field)
        {
            Param.Check(0 <= pos && pos < Size);
            int fieldIndex = TimeSeriesField.IndexOf(myFields, field);
            // An unknown field returns NaN, while an out-of-range pos fails the Param check.
            if (fieldIndex == -1)
            {
                return Double.NaN;
            }
            return myValueVectors[fieldIndex][pos];
        }

        // ************************************************************************

        public bool InvalidateFrom(DateTime t)
        {
            // A change later than the last cached time affects no cached row.
            if (t > GetTimeAt(Size - 1))
            {
                return true;
            }
            // Example: times 10, 20, 30, 40, save time 20, t = 35. GetTimeIndex gives 1, so
            // Truncate(2) keeps rows 10 and 20. The tail stood at 40, so it is dropped, and Expand
            // needs RebaseIterators to restore it.
            if (mySavedIterator != null && t > myIteratorSaveTime)
            {
                myTailIterator = null;
                int i = GetTimeIndex(myIteratorSaveTime);
                // Should always be found
                Truncate(i + 1);
                return true;
            }
            else
            {
                // With no saved copy, or t at or before the save time, false is returned and the
                // cache is left as it is.
                return false;
            }
        }

        // ************************************************************************

        public void RebaseIterators(RebaseIteratorsDataSource source)
        {
            if (mySavedIterator != null)
            {
                TimeSeriesIterator iter = source.GetInnerIterator(myIteratorSaveTime);
                mySavedIterator.ReplaceInputIterator(iter);
            }
            if (myTailIterator != null)
            {
                TimeSeriesIterator iter = source.GetInnerIterator(GetTimeAt(Size - 1));
                myTailIterator.ReplaceInputIterator(iter);
            }

            myIteratorSaveTime = source.GetIteratorSaveTime();
            if (myTailIterator != null)
            {
                // A save time beyond the tail has not been reached yet. The copy is dropped, and
                // ReadValuesFromIterator takes a new one when Expand gets there.
                if (myIteratorSaveTime > myTailIterator.Time)
                {
                    mySavedIterator = null;
                }
                else if (myIteratorSaveTime == myTailIterator.Time)
                {
                    mySavedIterator = (StudyIterator) myTailIterator.MakeCopy();
                }
            }
            // When the new save time lies strictly between the copy and the tail, the copy steps
            // forward until its time is no longer earlier than the save time.
            if (mySavedIterator != null && myTailIterator != null &&
                (mySavedIterator.Time < myIteratorSaveTime) && (myIteratorSaveTime < myTailIterator.Time))
            {
                while (mySavedIterator.Time < myIteratorSaveTime)
                {
                    mySavedIterator.Increment();
                }
            }
            if (myTailIterator == null)
            {
                if (mySavedIterator != null)
                {
                    // After InvalidateFrom, the tail restarts from the saved copy, which sits at
                    // the last kept row, so the next Expand appends the row after it.
                    myTailIterator = (StudyIterator) mySavedIterator.MakeCopy();
                }
            }
        }
    }
}
