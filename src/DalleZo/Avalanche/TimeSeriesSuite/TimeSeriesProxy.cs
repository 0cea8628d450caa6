/*
 * Stands in for another time series. Every data, timeline and status member forwards to a held
 * inner series, and the proxy keeps one reference count on it. Each event of the inner series is
 * raised again with the proxy as sender. SetInnerTimeSeries swaps the target at any time, and
 * EventBinder moves the ListensTo handlers to the new series. Event subscribers are not
 * serialized, so deserialization takes the reference and bindings again, and dispose releases
 * them.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	[Serializable]
	public class TimeSeriesProxy : RefCountedImpl, TimeSeries, IDeserializationCallback
	{		
		/// <summary>
		/// Leaves no inner series, so the forwarding members need SetInnerTimeSeries to be called
		/// first.
		/// </summary>
		public TimeSeriesProxy()
		{
		}

	    public DateTime LastTime
	    {
	        get { return myInner.LastTime; }
	    }

	    public DateTime FirstTime
	    {
	        get { return myInner.FirstTime; }
	    }

	    public bool HasFirstTime
	    {
	        get { return myInner.HasFirstTime; }
	    }

	    public TimeSeriesDataInfo GetDataInfo()
	    {
	        return myInner.GetDataInfo();
	    }

	    protected TimeSeriesProxy(int forcedRefCount) : base(forcedRefCount)
        {
        }

        /// <summary>
        /// The change events raised inside SetInnerTimeSeries reach no one here, because no handler
        /// can subscribe before the constructor returns.
        /// </summary>
        public TimeSeriesProxy(TimeSeries inner)
		{
			SetInnerTimeSeries(inner);
		}
			
		protected virtual void SubscribeToEventsOnDeserialization()
		{
			EventBinder.Bind(this, typeof(TimeSeriesProxy));
		}

		/// <summary>
		/// Takes the reference on the inner series again and rebinds the handlers after
		/// deserialization. With no inner series it does nothing.
		/// </summary>
		protected virtual void OnDeserialization()
		{
			if (myInner != null)
			{
				myInner.IncrementRefCount();
				SubscribeToEventsOnDeserialization();
			}
		}
		
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			OnDeserialization();
		}

		/// <summary>
		/// Returns the inner series without touching its reference count, unlike
		/// GetInnerTimeSeries.
		/// </summary>
		public TimeSeries PeekInnerSeries()
		{
			return myInner;
		}

		public void SetInnerTimeSeries(TimeSeries inner)
		{
			// Setting the same instance again returns at once, so no reference is doubled and no
			// events fire.
			if (inner == myInner)
			{
				return;
			}
			// Releases the old series first, so the handlers are never bound to two series at
			// once.
			CleanUpInnerSeries();
			myInner = inner;
			EventBinder.Bind(this, typeof(TimeSeriesProxy));
			myInner.IncrementRefCount();
			// Raises status, identity and fields, then a timeline change over the whole DateTime
			// range, since any value may differ in the new series.
			OnInnerStatusChanged(this);
			OnTimelineIdentityChanged(this);
			OnFieldsChanged(this);
			OnTimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
		}

		#region TimeSeries Members
		public bool Expired
		{
			get
			{
				return myInner.Expired;
			}
		}

		/// <summary>
		/// Adds a reference that the caller owns and must give back with DecrementRefCount. Returns
		/// null, without counting, when no series is set.
		/// </summary>
		public TimeSeries GetInnerTimeSeries()
		{
			if (myInner != null)
			{
				myInner.IncrementRefCount();
			}
			return myInner;
		}

		public virtual TimeSeriesField[] Fields
		{
			get
			{
				return myInner.Fields;
			}
		}

		public virtual TimeSeriesField DefaultField
		{
			get
			{
				return myInner.DefaultField;
			}
		}

		public virtual TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
		{
			return myInner.GetSmallerOrEqualIterator(d);
		}

		#region EventSource implementation

		[NonSerializedEvent]
		public event TimelineIdentityChanged TimelineIdentityChanged;

		[NonSerializedEvent]
		public event TimelineChanged TimelineChanged;

		[NonSerializedEvent]
		public event LastTimeChanged LastTimeChanged;

		[NonSerializedEvent]
		public event FirstTimeChanged FirstTimeChanged;

		[NonSerializedEvent]
		public event BarsInRangeChanged BarsInRangeChanged;

		[NonSerializedEvent]
		public event FieldsChanged FieldsChanged;

		#endregion
		#endregion
				
		#region Timeline imlementation
		
		public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
		{
			return myInner.GetSmallerOrEqualTimeIterator(d);
		}

		public Aggregation GetAggregation()
		{
			return myInner.GetAggregation();
		}

		public CanonicalSession[] GetSessions()
		{
			return myInner.GetSessions();
		}
		
		public object GetIdentity()
		{
			return myInner.GetIdentity();
		}
		#endregion
		#region StatusSource Members

		[NonSerializedEvent]
		public event StatusChanged StatusChangedEvent;

		public virtual StatusCode StatusCode
		{
			get
			{
				return myInner.StatusCode;
			}
		}
		
		public virtual StatusDescription StatusDescription
		{
			get
			{
				return myInner.StatusDescription;
			}
		}
		#endregion
		protected override void dispose()
		{
			CleanUpInnerSeries();
		}

		private void CleanUpInnerSeries()
		{
			if (myInner != null)
			{
				// Unbinds before dropping the reference, so the proxy stops listening before it
				// gives up the series.
				EventBinder.Unbind(this, typeof(TimeSeriesProxy));

				myInner.DecrementRefCount();
				myInner = null;
			}
		}

		/// <summary>
		/// Each ListensTo handler names the field myInner and one of its events, then raises the
		/// matching proxy event with the proxy as source. Subscribers therefore see one sender
		/// across swaps.
		/// </summary>
		[ListensTo("myInner", "StatusChangedEvent")]
		public void OnInnerStatusChanged(StatusSource source)
		{
			if (StatusChangedEvent != null)
			{
			    StatusChangedEvent(this);
			}
		}

		[ListensTo("myInner", "TimelineChanged")]
		public void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
		{
			if (TimelineChanged != null)
			{
			    TimelineChanged(this, from, to);
			}
		}

		[ListensTo("myInner", "BarsInRangeChanged")]
		public void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
		{
			if (BarsInRangeChanged != null)
			{
			    BarsInRangeChanged(this, from, to, changedField);
			}
		}

		[ListensTo("myInner", "FieldsChanged")]
		public void OnFieldsChanged(TimeSeries source)
		{
			if (FieldsChanged != null)
			{
			    FieldsChanged(this);
			}
		}

		[ListensTo("myInner", "TimelineIdentityChanged")]
		public void OnTimelineIdentityChanged(Timeline source)
		{
			if (TimelineIdentityChanged != null)
			{
			    TimelineIdentityChanged(this);
			}
		}

		
		[ListensTo("myInner", "LastTimeChanged")]
		public void OnLastTimeChanged(Timeline source)
		{
			if (LastTimeChanged != null)
			{
			    LastTimeChanged(this);
			}
		}
		
		[ListensTo("myInner", "FirstTimeChanged")]
		public void OnFirstTimeChanged(Timeline source)
		{
			if (FirstTimeChanged != null)
			{
			    FirstTimeChanged(this);
			}
		}
		protected TimeSeries InnerSeries
		{
			get
			{
				return myInner;
			}
		}
		/// <summary>
		/// Null until a series is set. It holds one counted reference, which CleanUpInnerSeries
		/// releases.
		/// </summary>
		private TimeSeries myInner = null;
	}
}
