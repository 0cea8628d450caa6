/*
 * Walks the records of a ZEDataTimeSeries one position at a time and reads typed field values from
 * the record under that position. The position is stored relative to the series' IndexOffset at
 * construction, and every read goes through Index, which adds back any later change in that
 * offset. Index -1 is the head, before the first record, where reads give undefined values.
 * Decrement may ask the series for more data before stepping back. The typed readers convert
 * between int, long and double by calling one another.
 */
using System;
using System.Linq;

using DalleZo.Avalanche.TimeSeriesSuite;


namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ZEDataTimeSeriesIterator : TimeSeriesIterator
    {
        Aggregation myAggregation;
        ZEDataTimeSeries myTimeSeries;
        /// <summary>
        /// Raw position fixed at construction or by stepping; Index, not this field, addresses the
        /// collection.
        /// </summary>
        int myIndex;
        /// <summary>
        /// IndexOffset of the series when the position was fixed; it stays 0 when the two-argument
        /// constructor is used.
        /// </summary>
        int myInitialOffset;

        private int Index
        {
            get
            {
                // Example: captured offset 5, current offset 8 and myIndex 2 give Index 5.
                return myIndex + Offset;
            }
        }

        private int Offset
        {
            get
            {
                return myTimeSeries.IndexOffset - myInitialOffset;
            }
        }

        public ZEDataTimeSeriesBar CurrentRecord
        {
            get
            {
                // Null at the head (-1) and past the last record, so the readers below return
                // undefined values instead of indexing.
                if (Index != -1 && Index < myTimeSeries.TimeSeriesRecordCollection.Count())
                {
                    return myTimeSeries.TimeSeriesRecordCollection[Index];
                }
                return null;
            }
        }


        /// <summary>
        /// Leaves myIndex and myInitialOffset at 0, so the iterator starts on the first record.
        /// </summary>
        public ZEDataTimeSeriesIterator(Aggregation aggregation, ZEDataTimeSeries timeSeries)
        {
            this.myAggregation = aggregation;
            this.myTimeSeries = timeSeries;
        }

        public ZEDataTimeSeriesIterator(Aggregation aggregation, ZEDataTimeSeries timeSeries, DateTime dateTime) :
            this(aggregation, timeSeries)
        {
            myIndex = myTimeSeries.TimeSeriesRecordCollection.GetIndexForEqualOrLesserDate(dateTime);
            // GetIndexForEqualOrLesserDate also gives 0 when every record is later than dateTime;
            // then no record qualifies and the iterator is put at the head instead.
            if (myIndex == 0 && myTimeSeries.TimeSeriesRecordCollection.Count > 0 &&
                myTimeSeries.TimeSeriesRecordCollection[0].GetDateTime() > dateTime)
            {
                myIndex = -1;
            }
            // Captured after the index is found, so Offset starts at zero.
            myInitialOffset = myTimeSeries.IndexOffset;
        }



        public ZEDataTimeSeriesIterator(ZEDataTimeSeriesIterator otherIterator) :
            this(otherIterator.myAggregation, otherIterator.myTimeSeries) 
        {
            // Both values are copied so the copy's Index matches the original's even after the
            // series offset has moved.
            myIndex = otherIterator.myIndex;
            myInitialOffset = otherIterator.myInitialOffset;
        }

        public bool Increment()
        {
            // Stays on the last record: with 10 records and Index 9 it returns false and leaves
            // the position unchanged.
            if (Index + 1 >= myTimeSeries.TimeSeriesRecordCollection.Count)
            {
                return false;
            }
            myIndex++;
            return true;
        }

        public bool Decrement()
        {
            // On the first record or at the head, more data is requested before stepping back.
            // Index is read again afterwards, so a changed offset is seen.
            if (Index <= 0 && !myTimeSeries.IsExhausted)
            {
                myTimeSeries.RequestMoreSeries();
            }
            // From Index 0 the step to -1 succeeds and lands on the head; only from the head does
            // it fail.
            if (Index < 0)
            {
                return false;
            }
            myIndex--;
            return true;
        }

        public bool IsAtHead()
        {
            return (Index == -1);
        }

        public System.DateTime Time
        {
            get
            {
                if (CurrentRecord != null)
                {
                    return CurrentRecord.GetDateTime();
                }
                return Value.UndefinedDateTime;
            }
        }

        public object ReadField(TimeSeriesField field)
        {
            if (CurrentRecord != null)
            {
                return CurrentRecord.GetValue(field);
            }
            else
            {
                return Value.GetUndefinedFor(field.FieldType);
            }
        }

        public int ReadIntField(TimeSeriesField field)
        {
            // Each typed reader reads its own type through ReadField and converts the other types
            // through the matching reader. An int field read as double goes ReadDoubleField,
            // ReadIntField, ReadField, without looping back.
            if (field.FieldType == typeof(double))
            {
                double value = this.ReadDoubleField(field);
                if (!Value.IsUndefined(value)) 
                {
                    // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                    return (int)Math.Round(value);
                }
                // int.MinValue is the undefined result here and for unhandled field types.
                return int.MinValue;
            }
            if (field.FieldType == typeof(int))
            {
                return (int)this.ReadField(field);
            }
            if (field.FieldType == typeof(long))
            {
                long value = this.ReadLongField(field);
                if (!Value.IsUndefined(value)) 
                {
                    return (int)value;
                }
                else
                {
                    return int.MinValue;
                }
            }
            return int.MinValue;
        }

        public long ReadLongField(TimeSeriesField field)
        {
            if (field.FieldType == typeof(double))
            {
                double value = this.ReadDoubleField(field);
                if (!Value.IsUndefined(value))
                {
                    return (long)Math.Round(value);
                }
                else
                {
                    return long.MinValue;
                }
            }
            if (field.FieldType == typeof(long))
            {
                return (long)this.ReadField(field);
            }
            if (field.FieldType == typeof(int))
            {
                int value = this.ReadIntField(field);
                if (!Value.IsUndefined(value))
                {
                    return value;
                }
                else
                {
                    return long.MinValue;
                }
            }
            return Int32.MinValue;
        }

        public double ReadDoubleField(TimeSeriesField field)
        {
            if (field.FieldType == typeof(double))
            {
                return (double)this.ReadField(field);
            }
            if (field.FieldType == typeof(int))
            {
                int value = this.ReadIntField(field);
                if (!Value.IsUndefined(value))
                {
                    return value;
                }
                else
                {
                    // Undefined int and long values become NaN.
                    return double.NaN;
                }
            }
            if (field.FieldType == typeof(long))
            {
                long value = this.ReadLongField(field);
                if (!Value.IsUndefined(value))
                {
                    return value;
                }
                else
                {
                    return double.NaN;
                }
            }
            return Double.NaN;
        }

        public TimeSeriesIterator MakeCopy()
        {
            return new ZEDataTimeSeriesIterator(this);
        }
    }
}
