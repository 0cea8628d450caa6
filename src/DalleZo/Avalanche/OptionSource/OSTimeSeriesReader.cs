/*
 * Wraps one symbol's time series, fetched from a kit, plus an optional record, and answers
 * date-based questions against them: the nearest bar on, before or after a date, single field
 * values, and ranges of values copied into lists or named column types. Every bar lookup goes
 * through the private iterator helpers, and each helper first calls updateMinDates. That call
 * tracks the earliest date asked for and the earliest bar actually available, and the status
 * handler uses the two to decide whether the series is exhausted. The series and record are
 * reference counted: the copy constructor adds a count and Dispose releases it. Series events are
 * re-raised as Changed, and data-inspection changes from the provider are re-raised as
 * DataInspectionChanged.
 */
using System;
using System.Collections.Generic;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// The reader holds counted references to the series, its view, the record and a data provider,
	/// so every instance must be disposed to give them back.
	/// </summary>
	public class OSTimeSeriesReader : System.IDisposable, DataInspection.IDataInspection
	{
		/// <summary>
		/// isLastBarUpdateOnly is true only when a range change covered exactly the last bar's
		/// time; see myTimeSeries_BarsInRangeChanged.
		/// </summary>
		public delegate void ChangedHandler(OSTimeSeriesReader source, bool isLastBarUpdateOnly);

		private string mySymbol;
		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeries myTimeSeries;
		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesView myTimeSeriesView;
		private DalleZo.Avalanche.RecordSuite.Record myRecord;
		/// <summary>
		/// Earliest date any lookup has asked for. It only ever moves earlier during lookups, and
		/// it becomes tomorrow on the first update if nothing has been asked yet.
		/// </summary>
		private DalleZo.Utility.Date myMinRqDate = DalleZo.Utility.Date.Undefined;
		/// <summary>
		/// Date of the bar found at or before myMinRqDate. If no bar is that early, it is the first
		/// bar at or after it; Undefined if there is no bar at all.
		/// </summary>
		private DalleZo.Utility.Date myMinReadyDate = DalleZo.Utility.Date.Undefined;
		/// <summary>
		/// Re-entrancy guard, needed because updateMinDates calls the iterator helpers, which call
		/// updateMinDates again.
		/// </summary>
		private bool myInUpdateMinDates = false;
		/// <summary>
		/// Set from the status handler. While it is true, updateMinDates returns at once, so both
		/// min dates stay frozen.
		/// </summary>
		private bool myIsTimeSeriesExausted = false;
		private DalleZo.Avalanche.TimeSeriesSuite.Aggregation myAggregation;
		/// <summary>
		/// Created with the reader but only bound to the series in linkEvents, so it stays unbound
		/// when the kit supplies no series.
		/// </summary>
		private DataInspection.TimeSeriesDataProvider mySeriesDataProvider = new DataInspection.TimeSeriesDataProvider();

		public OSTimeSeriesReader(DalleZo.Avalanche.KitSupport.Kit kit, string symbolName, bool initRecord, DalleZo.Avalanche.TimeSeriesSuite.Aggregation aggregation)
		{
			mySymbol = symbolName;
			// getTimeSeries returns null when the kit lacks the time-series facet. In that case
			// there is no view, IsTimeSeriesError is true and the lookups are unusable.
			myTimeSeries = getTimeSeries(kit, mySymbol, aggregation);
			if (myTimeSeries != null)
				myTimeSeriesView = new DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesView(myTimeSeries);
			// When initRecord is false, the record stays null, so IsRecordRequested is false and
			// IsError and IsReady ignore the record entirely.
			myRecord = initRecord ? getRecord(kit, symbolName) : null;
			myAggregation = aggregation;

			// TouchDate needs the view, which exists when the kit gave a series. Events are
			// linked only afterwards, so this first pull raises no Changed from the handlers.
			if (myTimeSeriesView != null)
				TouchDate(DalleZo.Utility.Date.Today);

			linkEvents();
		}

		/// <summary>
		/// Shares the other reader's series and record and raises their counts, so each reader's
		/// Dispose releases exactly one count. The view, the min dates and the data provider are
		/// new to this copy.
		/// </summary>
		public OSTimeSeriesReader(OSTimeSeriesReader other)
		{
			mySymbol = other.mySymbol;

			myTimeSeries = other.myTimeSeries;
			if (myTimeSeries != null)
				myTimeSeriesView = new DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesView(myTimeSeries);
			myRecord = other.myRecord;

			if (myTimeSeries != null)
				myTimeSeries.IncrementRefCount();
			if (myRecord != null)
				myRecord.IncrementRefCount();

			linkEvents();
		}

		public void Dispose()
		{
			// Must come first: unlinkEvents does nothing once myTimeSeries is null, so nulling it
			// earlier would leave the handlers attached.
			unlinkEvents();

			if (myTimeSeries != null)
			{
				myTimeSeries.DecrementRefCount();
				myTimeSeries = null;
			}

			if (myRecord != null)
			{
				myRecord.DecrementRefCount();
				myRecord = null;
			}

            if (myTimeSeriesView != null)
            {
                myTimeSeriesView.DecrementRefCount();
                myTimeSeriesView = null;
            }

            if (mySeriesDataProvider != null)
            {
                // Raises Obsoleted while the provider is still linked, so the change is still
                // forwarded through DataInspectionChanged before the provider is released.
                mySeriesDataProvider.RaiseDataInspectionChanged(this, DataInspection.ChangeEventData.CreateChangeList(mySeriesDataProvider, DataInspection.ChangeType.Obsoleted, ""));
                mySeriesDataProvider.DecrementRefCount();
                mySeriesDataProvider = null;
            }
		}

        /// <summary>
        /// Re-raises provider changes with this reader, not the provider, as the sender.
        /// </summary>
        private void mySeriesDataProvider_DataInspectionChanged(DataInspection.IDataInspection sender, IList<DataInspection.ChangeEventData> eventData)
        {
            if (DataInspectionChanged != null)
            {
                DataInspectionChanged(this, eventData);
            }
        }

		public string Symbol
		{
			get
			{
				return mySymbol;
			}
		}

		public event ChangedHandler Changed;

		public bool IsError
		{
			get
			{
				// The record only counts toward the error state when one was requested.
				if (IsTimeSeriesError)
					return true;

				if (IsRecordRequested && IsRecordError)
					return true;

				return false;
			}
		}

		public bool IsReady
		{
			get
			{
				if (!IsTimeSeriesReady)
					return false;

				if (IsRecordRequested && !IsRecordReady)
					return false;

				return true;
			}
		}

		public bool IsTimeSeriesError
		{
			get
			{
				// A missing series counts as an error. IsTimeSeriesDownloading below also reports
				// true in that case.
				if (myTimeSeries == null)
					return true;

				return myTimeSeries.StatusCode == DalleZo.Avalanche.StatusCode.Error;
			}
		}

		public bool IsTimeSeriesDownloading
		{
			get
			{
				if (myTimeSeries == null)
					return true;

				return myTimeSeries.StatusCode == DalleZo.Avalanche.StatusCode.InProgress;
			}
		}

		public bool IsTimeSeriesReady
		{
			get
			{
				if (myTimeSeries == null)
					return false;

				if (myTimeSeriesView == null)
					return false;

				// Readiness comes from the view's DataReady, not from the series status code.
				return myTimeSeriesView.DataReady;
			}
		}

		public bool IsTimeSeriesExausted
		{
			get
			{
				return myIsTimeSeriesExausted;
			}
		}

		public bool IsDateReady(DalleZo.Utility.Date d)
		{
			if (!IsTimeSeriesReady)
				return false;

			// Also requires at least one bar on or before d. The lookup lowers myMinRqDate to d as
			// a side effect.
			return getTimeSeriesIteratorLE(d) != null;
		}

		public bool IsRecordRequested
		{
			get
			{
				return myRecord != null;
			}
		}

		public bool IsRecordReady
		{
			get
			{
				if (myRecord == null)
					return false;

				if (myRecord.StatusCode != DalleZo.Avalanche.StatusCode.Ok)
					return false;

				return true;
			}
		}

		public bool IsRecordDownloading
		{
			get
			{
				if (myRecord == null)
					return false;

				if (myRecord.StatusCode != DalleZo.Avalanche.StatusCode.InProgress)
					return false;

				return true;
			}
		}

		public bool IsRecordError
		{
			get
			{
				// Reports true when no record exists, which is why IsError checks
				// IsRecordRequested first.
				if (myRecord == null)
					return true;

				if (myRecord.StatusCode == DalleZo.Avalanche.StatusCode.Error)
					return true;

				return false;
			}
		}

		public object ReadRecordField(DalleZo.Avalanche.RecordSuite.RecordField fld)
		{
			// Any status other than Ok yields the field's own undefined value instead of reading
			// the record.
			if (!IsRecordReady)
				return fld.UndefinedValue;

			return myRecord.ReadField(fld);
		}

		public double ReadRecordDbl(DalleZo.Avalanche.RecordSuite.RecordField fld)
		{
			// Price fields are converted through AsDouble. Any other field is unboxed straight to
			// double, so it must hold a boxed double or the cast throws.
			if (fld.FieldType == typeof(DalleZo.Avalanche.Price))
				return ((DalleZo.Avalanche.Price)ReadRecordField(fld)).AsDouble;

			return (double)ReadRecordField(fld);
		}

		public int ReadRecordInt(DalleZo.Avalanche.RecordSuite.RecordField fld)
		{
			return (int)ReadRecordField(fld);
		}

		public DalleZo.Utility.Date ReadRecordDate(DalleZo.Avalanche.RecordSuite.RecordField fld)
		{
			return (DalleZo.Utility.Date)ReadRecordField(fld);
		}

		public bool HasBarDateGE(DalleZo.Utility.Date d)
		{
			// Each HasBarDate check runs a full lookup, so it also updates the min dates.
			return getTimeSeriesIteratorGE(d) != null;
		}

		public bool HasBarDateLE(DalleZo.Utility.Date d)
		{
			return getTimeSeriesIteratorLE(d) != null;
		}

		public bool HasBarDateGT(DalleZo.Utility.Date d)
		{
			return getTimeSeriesIteratorGT(d) != null;
		}

		public bool HasBarDateLT(DalleZo.Utility.Date d)
		{
			return getTimeSeriesIteratorLT(d) != null;
		}

		public bool HasBarDateEQ(DalleZo.Utility.Date d)
		{
			return getTimeSeriesIteratorEQ(d) != null;
		}

		public DalleZo.Utility.Date GetBarDateGE(DalleZo.Utility.Date d)
		{
			// Returns only the calendar date of the bar found, through Date.From, or Undefined
			// when there is no match.
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorGE(d);
			if (tsit == null)
				return DalleZo.Utility.Date.Undefined;

			return DalleZo.Utility.Date.From(tsit.Time);
		}

		public DalleZo.Utility.Date GetBarDateLE(DalleZo.Utility.Date d)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorLE(d);
			if (tsit == null)
				return DalleZo.Utility.Date.Undefined;

			return DalleZo.Utility.Date.From(tsit.Time);
		}

		public DalleZo.Utility.Date GetBarDateGT(DalleZo.Utility.Date d)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorGT(d);
			if (tsit == null)
				return DalleZo.Utility.Date.Undefined;

			return DalleZo.Utility.Date.From(tsit.Time);
		}

		public DalleZo.Utility.Date GetBarDateLT(DalleZo.Utility.Date d)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorLT(d);
			if (tsit == null)
				return DalleZo.Utility.Date.Undefined;

			return DalleZo.Utility.Date.From(tsit.Time);
		}

		public int ReadInt(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date d,
			bool exactDate = false
			)
		{
			// With exactDate false this reads the latest bar on or before d; with true, only a bar
			// dated exactly d. When there is no bar, int.MinValue is returned as the marker.
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorAt(d, exactDate);
			if (tsit == null)
				return int.MinValue;

			return tsit.ReadIntField(fld);
		}

		public long ReadLong(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date d,
			bool exactDate = false
			)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorAt(d, exactDate);
			if (tsit == null)
				return long.MinValue;

			return tsit.ReadLongField(fld);
		}

		public double ReadDbl(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date d,
			bool exactDate = false
			)
		{
			// A missing bar reads as NaN, so callers test with double.IsNaN rather than ==.
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorAt(d, exactDate);
			if (tsit == null)
				return double.NaN;

			return tsit.ReadDoubleField(fld);
		}

		public double ReadDbl(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			System.DateTime d,
			bool exactDate = false
			)
		{
			// The DateTime overload with exactDate true needs the bar's time to match d exactly,
			// not just its date.
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorAt(d, exactDate);
			if (tsit == null)
				return double.NaN;

			return tsit.ReadDoubleField(fld);
		}

		public object ReadObj(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date d,
			bool exactDate = false
			)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorAt(d, exactDate);
			// A missing bar yields the undefined value for the field's type, not null.
			if (tsit == null)
				return DalleZo.Avalanche.Value.GetUndefinedFor(fld.FieldType);

			return tsit.ReadField(fld);
		}

		public string ReadStr(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date d,
			bool exactDate = false
			)
		{
			object v = ReadObj(fld, d, exactDate);
			// A null value becomes an empty string.
			if (v == null)
				return string.Empty;

			return v.ToString();
		}

		// read data
		public bool ReadBarTimes(
			IList<System.DateTime> vals,
			System.DateTime from,
			System.DateTime to
			)
		{
			// Appends to vals without clearing it. It returns false on a series error or when no
			// bar lies at or after from.
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				vals.Add(tsit.Time);
			});
		}

		public System.DateTime GetTimeAtOffset(System.DateTime at, int offset)
		{
			// Starts at the first bar time at or after at, then steps offset bars: for example, 2
			// means two increments and -1 means one decrement. An offset of 0 returns the starting
			// time. This path does not touch the min dates.
			DalleZo.Avalanche.TimeSeriesSuite.TimeIterator ti = this.getTimeIteratorGE(at);
			if (offset > 0)
			{
				for (int i = 0; i < offset; ++i)
					ti.Increment();
			}
			else
			{
				for (int i = 0; i < -offset; ++i)
					ti.Decrement();
			}

			return ti.Time;
		}

		public bool ReadBarDates(IList<DalleZo.Utility.Date> vals, DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				vals.Add(DalleZo.Utility.Date.From(tsit.Time));
			});
		}

		public bool ReadColInt(
			IList<int> vals,
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			// The ReadCol overloads share forEachTimeSeriesIterator and differ only in which typed
			// read they append.
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				vals.Add(tsit.ReadIntField(fld));
			});
		}

		public bool ReadColLong(
			IList<long> vals,
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				vals.Add(tsit.ReadLongField(fld));
			});
		}

		public bool ReadColDbl(
			IList<double> vals,
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				vals.Add(tsit.ReadDoubleField(fld));
			});
		}

		public bool ReadColDbl(
			IList<double> vals,
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			System.DateTime from,
			System.DateTime to
			)
		{
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				vals.Add(tsit.ReadDoubleField(fld));
			});
		}

		public bool ReadColObj(
			IList<object> vals,
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				vals.Add(tsit.ReadField(fld));
			});
		}

		public bool ReadColStr(
			IList<string> vals,
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			return forEachTimeSeriesIterator(from, to, (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit) =>
			{
				// A null value is stored as an empty string, so one entry is still added per bar.
				object v = tsit.ReadField(fld);
				string s = v == null ? string.Empty : v.ToString();
				vals.Add(s);
			});
		}

		// wrap-it-alls
		public IList<System.DateTime> ReadBarTimes(System.DateTime from, System.DateTime to)
		{
			// The wrapper overloads discard the bool from the list overloads, so an error and an
			// empty range both return an empty list.
			List<System.DateTime> vals = new List<System.DateTime>();
			ReadBarTimes(vals, from, to);
			return vals;
		}

		public IList<DalleZo.Utility.Date> ReadBarDates(DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			List<DalleZo.Utility.Date> vals = new List<DalleZo.Utility.Date>();
			ReadBarDates(vals, from, to);
			return vals;
		}

		public IList<int> ReadColInt(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			List<int> vals = new List<int>();
			ReadColInt(vals, fld, from, to);
			return vals;
		}

		public IList<long> ReadColLong(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			List<long> vals = new List<long>();
			ReadColLong(vals, fld, from, to);
			return vals;
		}

		public IList<double> ReadColDbl(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			List<double> vals = new List<double>();
			ReadColDbl(vals, fld, from, to);
			return vals;
		}

		public IList<double> ReadColDbl(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			System.DateTime from,
			System.DateTime to
			)
		{
			List<double> vals = new List<double>();
			ReadColDbl(vals, fld, from, to);
			return vals;
		}

		public IList<object> ReadColObj(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			List<object> vals = new List<object>();
			ReadColObj(vals, fld, from, to);
			return vals;
		}

		public IList<string> ReadColStr(
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld,
			DalleZo.Utility.Date from,
			DalleZo.Utility.Date to
			)
		{
			List<string> vals = new List<string>();
			ReadColStr(vals, fld, from, to);
			return vals;
		}

		/// <summary>
		/// A List&lt;T&gt; carrying a column name and element type. Its constructors are protected,
		/// so only the named subclasses below are created.
		/// </summary>
		public class TCol<T> : System.Collections.Generic.List<T>
		{
			private string myName;
			protected TCol()
			{
				myName = string.Empty;
			}

			protected TCol(string name)
			{
				myName = name;
			}

			public string ColumnName
			{
				get
				{
					return myName;
				}
			}

			public Type ColumnType
			{
				get
				{
					return typeof(T);
				}
			}
		}

		public class TColBarTime : TCol<System.DateTime>
		{
			/// <summary>
			/// Bar-time and bar-date columns carry fixed names instead of a field.
			/// </summary>
			public TColBarTime() : base("BarTime") { }
		}

		public class TColBarDate : TCol<DalleZo.Utility.Date>
		{
			public TColBarDate() : base("BarDate") { }
		}

		public class TColFld<T> : TCol<T>
		{
			private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField myField;
			/// <summary>
			/// The column name is the field's name, and the field is kept so the Read overloads
			/// know what to read into the column.
			/// </summary>
			protected TColFld(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld, bool isExactType)
				: base(fld.Name)
			{
				myField = fld;
			}

			public DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField ColumnField
			{
				get
				{
					return myField;
				}
			}
		}

		public class TColInt : TColFld<int>
		{
			public TColInt(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld)
				: base(fld, true)
			{ }
		}

		public class TColLong : TColFld<long>
		{
			public TColLong(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld)
				: base(fld, true)
			{
			}
		}

		public class TColDbl : TColFld<double>
		{
			public TColDbl(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld)
				: base(fld, true)
			{
			}
		}

		public class TColObj : TColFld<object>
		{
			public TColObj(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld)
				: base(fld, false)
			{
			}
		}

		public class TColStr : TColFld<string>
		{
			public TColStr(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField fld)
				: base(fld, false)
			{
			}
		}

		// read into columns
		public bool Read(TColBarTime barTimes, System.DateTime from, System.DateTime to)
		{
			// Each Read overload appends into the column it is given, just as the list overloads
			// do.
			return ReadBarTimes(barTimes, from, to);
		}

		public bool Read(TColBarDate barDates, DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			return ReadBarDates(barDates, from, to);
		}

		public bool Read(TColInt intColumn, DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			return ReadColInt(intColumn, intColumn.ColumnField, from, to);
		}

		public bool Read(TColLong longColumn, DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			return ReadColLong(longColumn, longColumn.ColumnField, from, to);
		}

		public bool Read(TColDbl dblColumn, DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			return ReadColDbl(dblColumn, dblColumn.ColumnField, from, to);
		}

		public bool Read(TColObj objColumn, DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			return ReadColObj(objColumn, objColumn.ColumnField, from, to);
		}

		public bool Read(TColStr strColumn, DalleZo.Utility.Date from, DalleZo.Utility.Date to)
		{
			return ReadColStr(strColumn, strColumn.ColumnField, from, to);
		}

		// forwarding
		public System.DateTime LastTime
		{
			get
			{
				// Undefined when there is no series. LastDate below derives from this value.
				if (myTimeSeries == null)
					return DalleZo.Avalanche.Value.UndefinedDateTime;

				return myTimeSeries.LastTime;
			}
		}

		public DalleZo.Utility.Date LastDate
		{
			get
			{
				return DalleZo.Utility.Date.From(LastTime);
			}
		}

		public DalleZo.Utility.Date MinRqDate
		{
			get
			{
				return myMinRqDate;
			}

			set
			{
				// Assigning replaces the value outright, even with a later date, and then
				// recomputes MinReadyDate. Undefined becomes tomorrow. While the series is marked
				// exhausted the recompute is skipped.
				myMinRqDate = value;
				updateMinDates();
			}
		}

		public DalleZo.Utility.Date MinReadyDate
		{
			get
			{
				return myMinReadyDate;
			}
		}

		/// <summary>
		/// Pulls the series back towards the given date; it does not guarantee reaching either this.MinReadyDate or d.
		/// </summary>
		public void TouchDate(DalleZo.Utility.Date d)
		{
			// Include widens the view back to d, and the LE lookup then lowers myMinRqDate to d.
			myTimeSeriesView.Include(d.ToDateTime());
			this.getTimeSeriesIteratorLE(d);
		}

		/// <summary>
		/// Pulls the series back towards the given time; it does not guarantee reaching either this.MinReadyDate or the time.
		/// </summary>
		public void TouchTime(System.DateTime time)
		{
			myTimeSeriesView.Include(time);
			this.getTimeSeriesIteratorLE(time);
		}

		private void linkEvents()
		{
			// Nothing is linked without a series, and the provider only gets its series here.
			if (myTimeSeries != null)
			{
				// status
				myTimeSeries.StatusChangedEvent += this.myTimeSeries_StatusChangedEvent;

				// date range
				myTimeSeries.LastTimeChanged += this.myTimeSeries_LastTimeChanged;
				myTimeSeries.FirstTimeChanged += this.myTimeSeries_FirstTimeChanged;

				// bars in range
				myTimeSeries.BarsInRangeChanged += this.myTimeSeries_BarsInRangeChanged;
                
                mySeriesDataProvider.TimeSeries = myTimeSeries;
                mySeriesDataProvider.DataInspectionChanged += new DataInspection.DataInspectionChanged(mySeriesDataProvider_DataInspectionChanged);
            }
		}

		private void unlinkEvents()
		{
			// Removes the same series handlers that linkEvents added, which requires myTimeSeries
			// to still be set.
			if (myTimeSeries != null)
			{
				// status
				myTimeSeries.StatusChangedEvent -= this.myTimeSeries_StatusChangedEvent;

				// date range
				myTimeSeries.LastTimeChanged -= this.myTimeSeries_LastTimeChanged;
				myTimeSeries.FirstTimeChanged -= this.myTimeSeries_FirstTimeChanged;

				// bars in range
				myTimeSeries.BarsInRangeChanged -= this.myTimeSeries_BarsInRangeChanged;
			}
		}

		private void updateMinDates()
		{
			// Passing Undefined recomputes MinReadyDate without lowering myMinRqDate.
			updateMinDates(DalleZo.Utility.Date.Undefined);
		}

		private void updateMinDates(DalleZo.Utility.Date rqDate)
		{
			// Also stops the nested calls coming from the lookups below, so they return
			// immediately.
			if (myInUpdateMinDates)
				return;

			if (myIsTimeSeriesExausted)
				return;

			try
			{
				myInUpdateMinDates = true;
				if (rqDate.IsDefined)
				{
					// Keeps the minimum. If myMinRqDate is day 20 and day 15 is asked, it becomes
					// day 15; a later request for day 18 leaves it at 15.
					if (myMinRqDate.IsUndefined || myMinRqDate > rqDate)
						myMinRqDate = rqDate;
				}

				if (myMinRqDate.IsUndefined)
					myMinRqDate = DalleZo.Utility.Date.Today + 1;

				// If bars span days 10 to 30 and myMinRqDate is day 5, no bar is on or before day
				// 5. The GE fallback then gives day 10, so MinReadyDate becomes day 10.
				DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorLE(myMinRqDate);
				if (tsit == null)
					tsit = getTimeSeriesIteratorGE(myMinRqDate);

				myMinReadyDate = tsit == null ? DalleZo.Utility.Date.Undefined : DalleZo.Utility.Date.From(tsit.Time);
			}
			finally
			{
				// The finally block clears the guard even when a lookup throws, so later updates
				// are not blocked for good.
				myInUpdateMinDates = false;
			}
		}

		private void updateIsExausted()
		{
			// The value can also return to false when a later status is no longer Ok.
			bool newIsExausted = looksLikeExausted();
			if (newIsExausted != myIsTimeSeriesExausted)
			{
				myIsTimeSeriesExausted = newIsExausted;
			}
		}

		private bool looksLikeExausted()
		{
			// True when the series reports Ok yet its earliest bar found is later than the
			// earliest date asked for, as in the day 5 versus day 10 case above. It is called only
			// from the series status handler, so myTimeSeries is set.
			bool ret = myTimeSeries.StatusCode == DalleZo.Avalanche.StatusCode.Ok
					&& myMinRqDate.IsDefined && myMinReadyDate.IsDefined
					&& myMinRqDate < myMinReadyDate;

			return ret;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorLE(DalleZo.Utility.Date d)
		{
			if (d.IsUndefined)
				return null;

			this.updateMinDates(d);

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = myTimeSeries.GetSmallerOrEqualIterator(d.ToDateTime());
			// An iterator at head means no bar lies on or before d.
			if (tsit.IsAtHead())
				return null;

			return tsit;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorLE(System.DateTime time)
		{
			// No Undefined check here, and bars are matched by full time rather than by date.
			this.updateMinDates(DalleZo.Utility.Date.From(time));

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = myTimeSeries.GetSmallerOrEqualIterator(time);
			if (tsit.IsAtHead())
				return null;

			return tsit;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorLT(DalleZo.Utility.Date d)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = this.getTimeSeriesIteratorLE(d);
			if (tsit == null)
				return null;

			DalleZo.Utility.Date found = DalleZo.Utility.Date.From(tsit.Time);
			// Steps back over bars dated d itself. With bars on days 8, 9 and 10, LT of day 10
			// goes from 10 to 9; if Decrement fails, there is no earlier bar.
			while (found == d)
			{
				if (!tsit.Decrement())
					return null;

				found = DalleZo.Utility.Date.From(tsit.Time);
			}

			return tsit;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorGE(DalleZo.Utility.Date d)
		{
			if (d.IsUndefined)
				return null;

			this.updateMinDates(d);

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = myTimeSeries.GetSmallerOrEqualIterator(d.ToDateTime());
			// At head means every bar is after d, so the search moves onto the first bar, if one
			// exists.
			if (tsit.IsAtHead())
				if (!tsit.Increment())
					return null;

			DalleZo.Utility.Date found = DalleZo.Utility.Date.From(tsit.Time);
			// Moves forward to the first bar dated d or later. With bars on days 8 and 12, GE of
			// day 10 starts at 8, which is earlier, and then increments to 12.
			while (found < d)
			{
				if (!tsit.Increment())
					return null;

				found = DalleZo.Utility.Date.From(tsit.Time);
			}

			return tsit;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeIterator getTimeIteratorGE(System.DateTime d)
		{
			// Uses the time iterator and leaves the min dates untouched, unlike the other lookups.
			DalleZo.Avalanche.TimeSeriesSuite.TimeIterator ti = myTimeSeries.GetSmallerOrEqualTimeIterator(d);
			while(ti.Time < d)
				ti.Increment();

			return ti;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorGE(System.DateTime d)
		{
			this.updateMinDates(DalleZo.Utility.Date.From(d));

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = myTimeSeries.GetSmallerOrEqualIterator(d);
			if (tsit.IsAtHead())
				if (!tsit.Increment())
					return null;

			System.DateTime found = tsit.Time;
			while (found < d)
			{
				if (!tsit.Increment())
					return null;

				found = tsit.Time;
			}

			return tsit;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorGT(DalleZo.Utility.Date d)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = this.getTimeSeriesIteratorGE(d);
			if (tsit == null)
				return null;

			DalleZo.Utility.Date found = DalleZo.Utility.Date.From(tsit.Time);
			// Skips bars dated exactly d, leaving the first bar on a later date.
			while (found == d)
			{
				if (!tsit.Increment())
					return null;

				found = DalleZo.Utility.Date.From(tsit.Time);
			}

			return tsit;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorEQ(DalleZo.Utility.Date d)
		{
			if (d.IsUndefined)
				return null;

			this.updateMinDates(d);

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = myTimeSeries.GetSmallerOrEqualIterator(d.ToDateTime());
			if (tsit.IsAtHead())
				return null;

			DalleZo.Utility.Date found = DalleZo.Utility.Date.From(tsit.Time);
			// The bar on or before d must carry the date d itself; otherwise there is no match.
			if (found != d)
				return null;

			return tsit;
		}
		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorEQ(System.DateTime d)
		{
			this.updateMinDates(DalleZo.Utility.Date.From(d));

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = myTimeSeries.GetSmallerOrEqualIterator(d);
			if (tsit.IsAtHead())
				return null;

			// Exact time equality is required, not just the same date.
			if (tsit.Time != d)
				return null;

			return tsit;
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorAt(DalleZo.Utility.Date d, bool exactDate = false)
		{
			// exactDate chooses between the nearest earlier bar (LE) and an exact match (EQ).
			if (!exactDate)
				return getTimeSeriesIteratorLE(d);

			return getTimeSeriesIteratorEQ(d);
		}

		private DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator getTimeSeriesIteratorAt(System.DateTime d, bool exactDate = false)
		{
			if (!exactDate)
				return getTimeSeriesIteratorLE(d);

			return getTimeSeriesIteratorEQ(d);
		}

		private delegate void TSITDelegate(DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator it);
		/// <summary>
		/// Calls back for each bar from the first dated at or after dFrom through the last dated at
		/// or before dTo; an undefined dTo runs to the end. With bars on days 8, 9 and 12, a range
		/// of days 9 to 10 visits only day 9. A range starting at day 13 returns false. True is
		/// returned even when no callback runs. The same iterator object is passed to every
		/// callback and advanced afterwards.
		/// </summary>
		private bool forEachTimeSeriesIterator(DalleZo.Utility.Date dFrom, DalleZo.Utility.Date dTo, TSITDelegate callBack)
		{
			if (this.IsTimeSeriesError)
				return false;

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorGE(dFrom);
			if (tsit == null)
				return false;

			do
			{
				if (dTo.IsDefined)
				{
					DalleZo.Utility.Date c = DalleZo.Utility.Date.From(tsit.Time);
					if (c > dTo)
						break;
				}

				callBack(tsit);
			} while (tsit.Increment());

			return true;
		}

		private bool forEachTimeSeriesIterator(System.DateTime dFrom, System.DateTime dTo, TSITDelegate callBack)
		{
			if (this.IsTimeSeriesError)
				return false;

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesIterator tsit = getTimeSeriesIteratorGE(dFrom);
			if (tsit == null)
				return false;

			do
			{
				// Compares full times, and dTo has no undefined case here.
				if (tsit.Time > dTo)
					break;

				callBack(tsit);
			} while (tsit.Increment());

			return true;
		}

		public DalleZo.Avalanche.TimeSeriesSuite.Aggregation Aggregation { get; set; }

		#region notify

		private void fireChanged(bool isLastBarUpdateOnly)
		{
			if (this.Changed != null)
				Changed(this, isLastBarUpdateOnly);
		}

		#endregion

		#region handlers
		private void myTimeSeries_BarsInRangeChanged(DalleZo.Avalanche.TimeSeriesSuite.TimeSeries source, DateTime from, DateTime to, DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField changedField)
		{
			// Only a change with from and to both equal to LastTime counts as a last-bar update.
			// That alone cannot move the earliest bar, so the min-date recompute is skipped.
			bool lastBarUpdateOnly = from == to && to == this.LastTime;
			if (!lastBarUpdateOnly)
				updateMinDates();

			fireChanged(lastBarUpdateOnly);
		}

		private void myTimeSeries_FirstTimeChanged(DalleZo.Avalanche.TimeSeriesSuite.Timeline source)
		{
			var ff = source.FirstTime.ToShortDateString();
		}

		private void myTimeSeries_LastTimeChanged(DalleZo.Avalanche.TimeSeriesSuite.Timeline source)
		{
			var ff = source.LastTime.ToShortDateString();
		}

		private void myTimeSeries_StatusChangedEvent(DalleZo.Avalanche.StatusSource source)
		{
			// The min dates are recomputed before the exhaustion test reads them, and listeners
			// are told only after both steps.
			updateMinDates();

			updateIsExausted();

			fireChanged(false);
		}
		#endregion

		#region init data

		private static DalleZo.Avalanche.TimeSeriesSuite.TimeSeries getTimeSeries(
			DalleZo.Avalanche.KitSupport.Kit kit,
			string symbolName,
			DalleZo.Avalanche.TimeSeriesSuite.Aggregation aggregation
			)
		{
			// A kit without the time-series facet gives no series, and the reader then reports an
			// error.
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet tsFacet = kit as DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet;
			if (tsFacet == null)
				return null;

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesProperties tsProps = new DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties(aggregation);
			DalleZo.Avalanche.SymbolName sn = new DalleZo.Avalanche.SymbolName(symbolName);
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeries ts = tsFacet.GetTimeSeriesFor(sn, tsProps);

			return ts;
		}

		private static DalleZo.Avalanche.TimeSeriesSuite.TimeSeries getDailyTimeSeries(DalleZo.Avalanche.KitSupport.Kit kit, string symbolName)
		{
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet tsFacet = kit as DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet;
			if (tsFacet == null)
				return null;

			DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesProperties tsProps = new DalleZo.Avalanche.TimeSeriesSuite.SimpleTimeSeriesProperties(DalleZo.Avalanche.TimeSeriesSuite.Aggregation.Daily);
			DalleZo.Avalanche.SymbolName sn = new DalleZo.Avalanche.SymbolName(symbolName);
			DalleZo.Avalanche.TimeSeriesSuite.TimeSeries ts = tsFacet.GetTimeSeriesFor(sn, tsProps);

			return ts;
		}

		private static DalleZo.Avalanche.RecordSuite.Record getRecord(DalleZo.Avalanche.KitSupport.Kit kit, string symbolName)
		{
			// Likewise returns null when the kit has no record facet.
			DalleZo.Avalanche.RecordSuite.RecordFacet tsFacet = kit as DalleZo.Avalanche.RecordSuite.RecordFacet;
			if (tsFacet == null)
				return null;

			DalleZo.Avalanche.SymbolName sn = new DalleZo.Avalanche.SymbolName(symbolName);
			DalleZo.Avalanche.RecordSuite.Record r = tsFacet.GetRecordFor(sn);

			return r;
		}
		#endregion

		internal DalleZo.Avalanche.StatusSource GetStatusSource()
		{
			// Returns null when the kit gave no series.
			return myTimeSeries;
		}

        #region IDataInspection Members

        IDictionary<string, DataInspection.IDataProvider> DataInspection.IDataInspection.GetAvailableDataProviders()
        {
            // After Dispose the provider is null, so the reader reports empty dictionaries.
            if (mySeriesDataProvider != null)
                return mySeriesDataProvider.GetAvailableDataProviders();

            return new Dictionary<string, DataInspection.IDataProvider>();
        }

        IDictionary<string, DataInspection.IDataEvents> DataInspection.IDataInspection.GetAvailableDataEvents()
        {
            if (mySeriesDataProvider != null)
                return mySeriesDataProvider.GetAvailableDataEvents();

            return new Dictionary<string, DataInspection.IDataEvents>();
        }

        IDictionary<string, DataInspection.IStatusEvents> DataInspection.IDataInspection.GetAvailableStatusEvents()
        {
            if (mySeriesDataProvider != null)
                return mySeriesDataProvider.GetAvailableStatusEvents();

            return new Dictionary<string, DataInspection.IStatusEvents>();
        }

        IDictionary<string, DataInspection.ILogEvents> DataInspection.IDataInspection.GetAvailableLogEvents()
        {
            if (mySeriesDataProvider != null)
                return mySeriesDataProvider.GetAvailableLogEvents();

            return new Dictionary<string, DataInspection.ILogEvents>();
        }

        public event DataInspection.DataInspectionChanged DataInspectionChanged;
        #endregion
	}
}
