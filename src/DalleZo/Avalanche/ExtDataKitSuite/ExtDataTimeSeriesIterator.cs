/*
 * Walks the cached records of one aggregation by index and reads their fields, translating record
 * times to UTC for intraday data. The cursor runs from -1, a head position before the oldest
 * record, up to the last record index. Increment and Decrement move it one step and return false
 * instead of leaving that range. Field reads convert between double, int and long, and return
 * undefined values when the cursor is not on a record. The record collection is fetched from the
 * cache item each time it is needed.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite {
	class ExtDataTimeSeriesIterator:TimeSeriesIterator {
		Aggregation myAggregation;
		ExtDataCacheItem myData;
		int myIndex;

		#region construction
		//-------------------------------
		// instance creation
		public ExtDataTimeSeriesIterator(Aggregation agg, ExtDataCacheItem data) {
			myAggregation=agg;
			myData=data;
			// Starts on the oldest record. With an empty collection, this index names no record,
			// so reads return undefined.
			myIndex=0;
        }
		public ExtDataTimeSeriesIterator(Aggregation agg, ExtDataCacheItem data, DateTime geDateTime) {
			myAggregation=agg;
			myData=data;
			if (Data!=null) {
                // Positions on the last record at or before the given time, converted to internal
                // time for intraday aggregations. A null collection puts the cursor at head.
                myIndex=Data.IndexOfSmallerOrEqualDateTime(toInternal(geDateTime));
			}
			else {
				myIndex=-1;
			}
		}
		/// <summary>
		/// Copies share the same cache item; only the index is per instance, so copies move
		/// independently.
		/// </summary>
		public ExtDataTimeSeriesIterator(ExtDataTimeSeriesIterator other) {
			myAggregation=other.myAggregation;
			myData=other.myData;
			myIndex=other.myIndex;
        }
        #endregion construction

        // TimeSeriesIterator interface
		public object ReadField(TimeSeriesField field) {
			// Off a record, the undefined value for the field's declared type is returned.
			if (CurRecord!=null) {
				return CurRecord.GetValue(field);
			}
			return Value.GetUndefinedFor(field.FieldType);
		}
		
		/// <summary>
		/// Double fields are read directly. Int and long fields are widened unless they hold the
		/// undefined marker; that case, and any other type, gives NaN.
		/// </summary>
		public double ReadDoubleField(TimeSeriesField field) {
			if (field.FieldType==typeof(double)) {
				return (double)ReadField(field);
			}
			else if (field.FieldType==typeof(int)) {
				int result=ReadIntField(field);
				if (!Value.IsUndefined(result)) {
					return result;
				}
			}
			else if (field.FieldType==typeof(long)) {
				long result=ReadLongField(field);
				if (!Value.IsUndefined(result)) {
					return result;
				}
			}
			return double.NaN;
        }
		
		public int ReadIntField(TimeSeriesField field) {
			if (field.FieldType==typeof(double)) {
				double result=ReadDoubleField(field);
				if (!Value.IsUndefined(result)) {
					// Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4.
					// Undefined doubles and other types give int.MinValue.
					return(int)Math.Round(result);
				}
			}
			else if (field.FieldType==typeof(int)) {
				return (int)ReadField(field);
			}
			else if (field.FieldType==typeof(long)) {
				long result=ReadLongField(field);
				if (!Value.IsUndefined(result)) {
					return (int)result;
				}
			}
			return int.MinValue;
        }

		public long ReadLongField(TimeSeriesField field) {
			// Doubles are rounded the same way. Undefined doubles and ints give long.MinValue,
			// while any other field type returns int.MinValue widened to long.
			if (field.FieldType==typeof(double)) {
				double result=ReadDoubleField(field);
				if (!Value.IsUndefined(result)) {
					return(long)Math.Round(result);
				}
				return long.MinValue;
			}
			else if (field.FieldType==typeof(long)) {
				return (long)ReadField(field);
			}
			else if (field.FieldType==typeof(int)) {
				int result=ReadIntField(field);
				if (!Value.IsUndefined(result)) {
					return result;
				}
				return long.MinValue;
			}
			return int.MinValue;
        }

        // public interface
		public DateTime Time {
			get {
                if (CurRecord!=null) {
                    return toUtc(CurRecord.GetDateTime());
				}
				return Value.UndefinedDateTime;
			}
        }

		public TimeSeriesIterator MakeCopy() {
			return new ExtDataTimeSeriesIterator(this);
		}

		public bool IsAtHead() {
			return isBeforeOldestTime();
		}

		bool isBeforeOldestTime() {
			return myIndex==-1;
		}

		bool isOldestTime() {
			return myIndex==0;
		}

		bool isNewestTime() {
			// With no records, DataLength-1 is -1, so the head position also counts as newest.
			return myIndex==(DataLength-1);
		}

		bool incrementIndex() {
			// Stepping onto -1 or any record index is allowed. Increment from head reaches index
			// 0, and Decrement from index 0 reaches head. Decrement at head and Increment at the
			// last record return false and leave the index unchanged.
			if (!isValidIndex(myIndex+1)) {
				return false;
			}
			++myIndex;
			return true;
		}
		
		bool decrementIndex() {
			if (!isValidIndex(myIndex-1)) {
				return false;
			}
			--myIndex;
			return true;
		}

        bool incrementTime() {
			return incrementIndex();
        }
        
        bool decrementTime() {
			return decrementIndex();
        }

		public bool Increment() {
			return incrementTime();
		}

		public bool Decrement() {
			return decrementTime();
        }

        //=========================================================
        // utilities
		private DateTime toUtc(DateTime internalTime) {
			if (myAggregation.IsDailyOrGreater) {
				return internalTime;
			}
			return myData.ToUtcTime(internalTime);
        }

		private DateTime toInternal(DateTime utcTime) {
			if (myAggregation.IsDailyOrGreater) {
				return utcTime;
			}
			return myData.ToInternalTime(utcTime);
        }

		bool isValidIndex(int index) {
			return index==-1 || isValidDataIndex(index);
		}

		bool isValidDataIndex(int index) {
			return 0<=index && index<DataLength;
        }
        
        //=========================================================
        // properties
        // myData
		int DataLength {
			get {
				if (Data==null ) {
					return 0;
				}
				return Data.Count;
			}
		}

		IExtDataRecord CurRecord {
			get {
				// Null whenever the index is -1 or not below the current collection's count.
				if (!isValidDataIndex(myIndex)) {
					return null;
				}
				return Data[myIndex];
			}
        }
        
        ExtDataRecordCollection Data {
            get {
                return myData.GetRecords(myAggregation);
            }
        }
    }
}
