/*
 * Presents the latest bar of a time series, stepped back by a bar offset, as a record with two
 * fields, LAST and LAST_TIME. Both values are read lazily and cached. Every change event of the
 * series except status clears both caches and raises FieldsChangedEvent for the two fields, while
 * status changes are passed on as they are. The constructor and OnDeserialization take a series
 * reference and subscribe the same six handlers, and dispose undoes both, so these three places
 * must stay in step.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	[Serializable]
	public class TimeSeriesBasedRecord : RefCountedImpl, Record, StatusSource, System.Runtime.Serialization.IDeserializationCallback {
		private TimeSeries myTimeSeries;
		private TimeSeriesField myDefaultField;
		private int myTimeSeriesOffset;
		public TimeSeriesBasedRecord(TimeSeries timeSeries, TimeSeriesField defaultField, int timeSeriesOffset) {
			this.myTimeSeries=timeSeries;
			this.myTimeSeries.IncrementRefCount();
			this.myTimeSeriesOffset=timeSeriesOffset;
			this.myDefaultField=defaultField;
			// Removal in dispose works with new delegate instances because C# delegates compare
			// equal by target and method.
			this.myTimeSeries.FieldsChanged+=new TimeSeriesSuite.FieldsChanged(OnFieldsChanged);
			this.myTimeSeries.BarsInRangeChanged+=new BarsInRangeChanged(OnBarsInRangeChanged);
			this.myTimeSeries.TimelineChanged+=new TimelineChanged(OnTimelineChanged);
			this.myTimeSeries.TimelineIdentityChanged+=new TimelineIdentityChanged(OnTimelineIdentityChanged);
			this.myTimeSeries.LastTimeChanged+=new LastTimeChanged(OnLastTimeChanged);
			this.myTimeSeries.StatusChangedEvent+=new StatusChanged(OnStatusChanged);
		}
		private void OnFieldsChanged(TimeSeries source) {
			// Clearing to null forces the next ReadField to read the series again.
			this.myCachedValue=null;
			this.myCachedLastTime=null;
			if (this.FieldsChangedEvent!=null)
				this.FieldsChangedEvent(this,new RecordField[] {StandardRecordFields.LAST,StandardRecordFields.LAST_TIME});
		}	
		private void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField) {
			this.OnFieldsChanged(source);
		}
		private void OnTimelineChanged(Timeline source, DateTime from, DateTime to) {
			this.OnFieldsChanged(this.myTimeSeries);
		}
		private void OnTimelineIdentityChanged(Timeline source) {
			this.OnFieldsChanged(this.myTimeSeries);
		}
		private void OnLastTimeChanged(Timeline source) {
			this.OnFieldsChanged(this.myTimeSeries);
		}
		private void OnStatusChanged(StatusSource source) {
			// The source is passed through as the series raised it, not replaced by this record.
			if (StatusChangedEvent!=null) StatusChangedEvent(source);
		}
			
		#region StatusSource and Record Members

		public RecordField[] GetFields() {
			//We need to return both running fields. 
			//Because running field values are read in the or order, LAST will trigger data pull for both fields from
			//the original timeseries in the correct order.
			return new RecordField[] { StandardRecordFields.LAST,StandardRecordFields.LAST_TIME };
		}
		private object myCachedValue;
		private object myCachedLastTime;
		/// <summary>
		/// LAST and LAST_TIME are served from the caches; any other field is looked up afresh on
		/// each call.
		/// </summary>
		public object ReadField(RecordField field) {
			if (field==StandardRecordFields.LAST) {
				if (myCachedValue==null)
					myCachedValue=ReadValue();
				return myCachedValue;
			}
			if (field==StandardRecordFields.LAST_TIME) {
				if (myCachedLastTime==null)
					myCachedLastTime=ReadLastTime();
				return myCachedLastTime;
			}
			return ReadValue(field);
		}
		private object ReadValue(RecordField field) {
			TimeSeriesField tsField=TimeSeriesField.None;
			if (field!=null) {
				// Names are compared ignoring case, and the last matching series field wins.
				foreach (TimeSeriesField f in this.myTimeSeries.Fields) {
					if (f.Name.ToUpper()==field.Name.ToUpper()) {
						tsField=f;
					}
				}
			}
			if (tsField!=TimeSeriesField.None) {
				// Starts at the bar at or before LastTime; an iterator at head means there is no
				// such bar, so an undefined value of the field's type is returned.
				TimeSeriesIterator it=this.myTimeSeries.GetSmallerOrEqualIterator(this.myTimeSeries.LastTime);
				if (it.IsAtHead()) return Value.GetUndefinedFor(field.FieldType);
				// Steps back one bar per unit of offset. With bars at t1 to t5 and offset 2, the
				// result comes from t3, while with only two bars the second step reaches head and
				// yields undefined. Offsets of 0 or -1 skip the loop and read the last bar.
				for (int i=0;i<myTimeSeriesOffset;i++) {
					it.Decrement();
					if (it.IsAtHead()) return Value.GetUndefinedFor(field.FieldType);
				}
				return it.ReadDoubleField(tsField);
			}
			return Value.GetUndefinedFor(field.FieldType);
		}
		private object ReadValue() {
			TimeSeriesField defaultField=this.myTimeSeries.DefaultField;
			// The series' own default field decides whether a value exists, but the value read is
			// the stored myDefaultField, wrapped in a Price.
			if (defaultField!=TimeSeriesField.None) {
				TimeSeriesIterator it=this.myTimeSeries.GetSmallerOrEqualIterator(this.myTimeSeries.LastTime);
				if (it.IsAtHead()) return Value.UndefinedPrice;
				for (int i=0;i<myTimeSeriesOffset;i++) {
					it.Decrement();
					if (it.IsAtHead()) return Value.UndefinedPrice;
				}
				return new Price(it.ReadDoubleField(this.myDefaultField));
			}
			return Value.UndefinedPrice;
		}
		private object ReadLastTime() {
			TimeSeriesField defaultField=this.myTimeSeries.DefaultField;
			if (defaultField!=TimeSeriesField.None) {
				// Walks the same path as ReadValue, so LAST_TIME is the time of the bar whose
				// value LAST returns.
				TimeSeriesIterator it=this.myTimeSeries.GetSmallerOrEqualIterator(this.myTimeSeries.LastTime);
				if (it.IsAtHead()) return Value.UndefinedDateTime;
				for (int i=0;i<myTimeSeriesOffset;i++) {
					it.Decrement();
					if (it.IsAtHead()) return Value.UndefinedDateTime;
				}
				return it.Time;
			}
			return Value.UndefinedDateTime;
		}
		public event FieldsChangedDelegate FieldsChangedEvent;
		public event StatusChanged StatusChangedEvent;
		public bool Initialized {
			get { return true; }
		}
		/// <summary>
		/// The record is always live; assignments are ignored.
		/// </summary>
		public bool IsSnapshot {
			get { return false; }
			set { }//cannot change
		}
		/// <summary>
		/// There is nothing to refresh, as values are pulled from the series on demand.
		/// </summary>
		public void Refresh() { }

		public StatusCode StatusCode {
			// Status comes straight from the underlying series.
			get { return this.myTimeSeries.StatusCode; }
		}
		public StatusDescription StatusDescription {
			get { return this.myTimeSeries.StatusDescription; }
		}
		#endregion

		protected override void dispose() {
			this.myTimeSeries.FieldsChanged-=new TimeSeriesSuite.FieldsChanged(OnFieldsChanged);
			this.myTimeSeries.BarsInRangeChanged-=new BarsInRangeChanged(OnBarsInRangeChanged);
			this.myTimeSeries.TimelineChanged-=new TimelineChanged(OnTimelineChanged);
			this.myTimeSeries.TimelineIdentityChanged-=new TimelineIdentityChanged(OnTimelineIdentityChanged);
			this.myTimeSeries.LastTimeChanged-=new LastTimeChanged(OnLastTimeChanged);
			this.myTimeSeries.StatusChangedEvent-=new StatusChanged(OnStatusChanged);
			this.myTimeSeries.DecrementRefCount();
		}

		void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender) {
			// Takes the series reference and subscriptions the constructor would have set up,
			// mirroring what dispose removes.
			myTimeSeries.IncrementRefCount();
			this.myTimeSeries.FieldsChanged+=new TimeSeriesSuite.FieldsChanged(OnFieldsChanged);
			this.myTimeSeries.BarsInRangeChanged+=new BarsInRangeChanged(OnBarsInRangeChanged);
			this.myTimeSeries.TimelineChanged+=new TimelineChanged(OnTimelineChanged);
			this.myTimeSeries.TimelineIdentityChanged+=new TimelineIdentityChanged(OnTimelineIdentityChanged);
			this.myTimeSeries.LastTimeChanged+=new LastTimeChanged(OnLastTimeChanged);
			this.myTimeSeries.StatusChangedEvent+=new StatusChanged(OnStatusChanged);
		}
	}
}
