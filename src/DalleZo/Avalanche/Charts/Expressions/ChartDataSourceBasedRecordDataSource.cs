/*
 * Wraps a chart data source as a record data source. The constructor takes a reference to the
 * source and to its time series and resolves the default field, and GetRecord lazily builds one
 * TimeSeriesBasedRecord over that series, field and bar offset. Dispose releases all three. After
 * deserialization the time series is fetched again, and the record is rebuilt on the next
 * GetRecord call.
 */
using System;
using System.Globalization;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;
using System.Runtime.Serialization;

namespace DalleZo.Avalanche.Charts.Expressions {
	[Serializable]
	public class ChartDataSourceBasedRecordDataSource : RefCountedImpl, RecordDataSource, DomObject, IDeserializationCallback {
		private ChartDataSource myDataSource;
		[NonSerialized]
		private TimeSeries myTimeSeries;
		private TimeSeriesField myDefaultField;
		private int myTimeSeriesOffset;  //Relative time series offset to use, this emulates the "d-1/d/d+1" notation in formulas
		[NonSerialized] //Records cannot be serialized
		private TimeSeriesBasedRecord myRecord;

		public ChartDataSourceBasedRecordDataSource(ChartDataSource dataSource, int timeSeriesOffset) {
			myDataSource=dataSource;
			myDataSource.IncrementRefCount();
			this.myTimeSeries=dataSource.GetTimeSeries();
			this.myTimeSeriesOffset=timeSeriesOffset;
			//Find proper field
			TimeSeriesField defaultField=this.myTimeSeries.DefaultField;
			String name=defaultField.Name;
			if (name==null) {
				this.myDefaultField=TimeSeriesField.None;
				return;
			}
			foreach (TimeSeriesField field in this.myTimeSeries.Fields) {
				if (field.Name.ToUpper(CultureInfo.InvariantCulture)==name.ToUpper(CultureInfo.InvariantCulture)) {
					this.myDefaultField=field;
					return;
				}
			}
			// Drops this instance's reference count before throwing, since no caller will receive
			// the object to release it.
			DecrementRefCount();
			throw new ExpressionException("Field "+name+" not found",new InputPosition(0,0));

		}
		/// <summary>
		/// Offset -1 reads the last bar, just as 0 does, because the record's step-back loop runs
		/// zero times; it also leaves the name without a suffix.
		/// </summary>
		public ChartDataSourceBasedRecordDataSource(ChartDataSource dataSource) : this(dataSource,-1) { }

		public ChartDataSource GetChartDataSource() {
			myDataSource.IncrementRefCount();
			return myDataSource;
		}

		/// <summary>
		/// Every call returns a new reference to the same cached record, which the caller must
		/// release.
		/// </summary>
		public Record GetRecord() {
			if (myRecord==null)
				CreateRecord();
			myRecord.IncrementRefCount();
			return myRecord;
		}

		private void CreateRecord() {
			this.myRecord=new TimeSeriesBasedRecord(this.myTimeSeries,myDefaultField,myTimeSeriesOffset);
		}
		public LiveFormatDef GetFormatDef() {
			return myDataSource.GetFormatDef();
		}
		public override string ToString() {
			// For example, a source named X with offset 2 prints as "X(2)".
			string ret=myDataSource.GetName(KindOfName.ShortAsEntered);
			if (myTimeSeriesOffset!=-1)
				ret=ret+"("+myTimeSeriesOffset+")";
			return ret;
		}

		public ErgonomicName GetErgonomicName() {
			DalleZo.Avalanche.Utility.CompoundErgonomicName ret=
				new DalleZo.Avalanche.Utility.CompoundErgonomicName();
			ErgonomicName dsName=myDataSource.GetErgonomicName();
			ret.Append(dsName);
			dsName.DecrementRefCount();
			if (myTimeSeriesOffset!=-1)
				ret.Append("("+myTimeSeriesOffset+")");
			return ret;
		}

		public TimeZoneOffset GetTimeZoneOffset() {
			return myDataSource.GetTimeZoneOffset();
		}
		protected override void dispose() {
			this.myTimeSeries.DecrementRefCount();
			myDataSource.DecrementRefCount();
			if (this.myRecord!=null)
				this.myRecord.DecrementRefCount();
		}
		/// <summary>
		/// The time series is not serialized, so it is fetched again from the data source, and the
		/// data source reference is taken anew.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender) {
			myDataSource.IncrementRefCount();
			this.myTimeSeries=myDataSource.GetTimeSeries();
		}
	}
}
