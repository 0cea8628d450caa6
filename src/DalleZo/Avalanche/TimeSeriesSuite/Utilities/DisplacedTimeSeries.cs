/*
 * Presents an input TimeSeries shifted by a fixed number of timeline steps. Times are moved by
 * stepping TimeIterators myDisplacement times, forward when positive and back when negative, while
 * field values are read unchanged from the input. The wrapper holds a reference on the input from
 * construction until dispose. It re-raises the input's events, wired through EventBinder and the
 * ListensTo attributes, with itself as the source. GetSmallerOrEqualIterator steps back by the
 * displacement to find the matching input bar and wraps it in DisplacedIterator, which computes
 * the shifted times lazily.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.Utilities
{
    public class DisplacedTimeSeries: RefCountedImpl, TimeSeries
    {
		private readonly TimeSeries myInput;
        private readonly int myDisplacement;

		public DisplacedTimeSeries(TimeSeries input, int displacement)
		{
			myInput = input;
            myDisplacement = displacement;
			// This reference is released in dispose, which keeps the input alive for as long as
			// the wrapper is.
			myInput.IncrementRefCount();
			// Connects the ListensTo handlers below to myInput's events; dispose undoes this with
			// Unbind.
			EventBinder.Bind(this, typeof(DisplacedTimeSeries));
		}

        public DateTime LastTime
        {
            get
            {
                // Example: with displacement -1 and input bars at 9:00, 9:05 and 9:10, the last
                // time 9:10 steps back once and LastTime reports 9:05.
                TimeIterator it = myInput.GetSmallerOrEqualTimeIterator(myInput.LastTime);
                MoveTimeIterator(it, myDisplacement);                
                return it.Time;
            }
        }

		public DateTime FirstTime
		{
			get
			{
                if (myInput.HasFirstTime)
                {
                    TimeIterator it = myInput.GetSmallerOrEqualTimeIterator(myInput.FirstTime);
                    // The first time moves in the same direction as LastTime and
                    // GetDataInfo.
                    MoveTimeIterator(it, myDisplacement);
                    return it.Time;
                }
                else
                {
                    // With no first time on the input, no iterator is made and DateTime.MinValue
                    // is returned.
                    return DateTime.MinValue;
                }
			}
		}

        public bool HasFirstTime
        {
            get
            {
                return myInput.HasFirstTime;
            }
        }

		public bool Expired
		{
			get
			{
				return myInput.Expired;
			}
		}

		/// <summary>
		/// FirstBarTime and LastBarTime are shifted exactly as FirstTime and LastTime are; every
		/// other part of the info comes straight from the input.
		/// </summary>
		public TimeSeriesDataInfo GetDataInfo()
		{
			TimeSeriesDataInfo dataInfo = myInput.GetDataInfo();
            TimeIterator it = myInput.GetSmallerOrEqualTimeIterator(dataInfo.FirstBarTime);
            MoveTimeIterator(it, myDisplacement);
            dataInfo.FirstBarTime = it.Time;

            it = myInput.GetSmallerOrEqualTimeIterator(dataInfo.LastBarTime);
            MoveTimeIterator(it, myDisplacement);
            dataInfo.LastBarTime = it.Time;

		    return dataInfo;
		}

		/// <summary>
		/// Unbinds the event handlers before releasing the reference taken in the constructor.
		/// </summary>
		protected override void dispose()
		{
			EventBinder.Unbind(this, typeof(DisplacedTimeSeries));
			myInput.DecrementRefCount();
		}

        /// <summary>
        /// Walks the input's bars unchanged but reports a shifted Time. myCurPosIterator follows
        /// the input's current time on the timeline, and myDistanceIterator stays myDisplacement
        /// steps away from it. Both are built only on the first Time request and are stepped
        /// alongside the input while the input's time matches the timeline position. On any
        /// mismatch both are dropped and rebuilt on the next Time request.
        /// </summary>
        private class DisplacedIterator
            :
                MarshalByRefObject,
                TimeSeriesIterator
        {
            private readonly TimeSeriesIterator myInput;
            private TimeIterator myCurPosIterator;
            private TimeIterator myDistanceIterator;
            private readonly Timeline myInputTimeline;
            private readonly int myDisplacement;

            public DisplacedIterator(TimeSeriesIterator input, Timeline timeline, int displacement)
            {
                DalleZo.Utility.Param.NotNull(input, timeline);
                myInput = input;
                myInputTimeline = timeline;
                myDisplacement = displacement;
            }

            public override object InitializeLifetimeService() 
            {
                // A null lease keeps this remoted object from being released by remoting lifetime
                // management.
                return null;
            }

            public bool Increment()
            {
                // If the input cannot move, the cached timeline iterators are left untouched and
                // false is returned.
                if (!myInput.Increment())
                    return false;
                if (myCurPosIterator != null)
                {
                    myCurPosIterator.Increment();
                    // The times can differ when the input skips a timeline slot. Dropping the
                    // cache then forces MakeTimeIterators to resync from the input's actual time.
                    if (myInput.Time == myCurPosIterator.Time)
                        myDistanceIterator.Increment();
                    else
                    {
                        myDistanceIterator = null;
                        myCurPosIterator = null;
                    }
                }
                return true;
            }

            public bool Decrement()
            {
                if (!myInput.Decrement())
                    return false;
                if (myCurPosIterator != null)
                {
                    myCurPosIterator.Decrement();
                    // At the head the input has no time to compare, so the distance iterator is
                    // simply stepped back; Time reports MinValue there anyway.
                    if (myInput.IsAtHead() || myInput.Time == myCurPosIterator.Time)
                        myDistanceIterator.Decrement();
                    else
                    {
                        myDistanceIterator = null;
                        myCurPosIterator = null;
                    }
                }
                return true;
            }

            public bool IsAtHead()
            {
                return myInput.IsAtHead();
            }

            public DateTime Time
            {
                get
                {
                    if (IsAtHead())
                        return DateTime.MinValue;
                    // Builds the cache lazily, so iterating without ever reading Time costs no
                    // timeline stepping.
                    if (myDistanceIterator == null)
                        MakeTimeIterators();
                    return myDistanceIterator.Time;
                }
            }

            /// <summary>
            /// Field reads are never shifted; only Time is displaced.
            /// </summary>
            public object ReadField(TimeSeriesField field)
            {
                return myInput.ReadField(field);
            }

            public int ReadIntField(TimeSeriesField field)
            {
                return myInput.ReadIntField(field);
            }

            public long ReadLongField(TimeSeriesField field)
            {
                return myInput.ReadLongField(field);
            }

            public double ReadDoubleField(TimeSeriesField field)
            {
                return myInput.ReadDoubleField(field);
            }

            public TimeSeriesIterator MakeCopy()
            {
                // The copy starts with no cached timeline iterators and builds its own on its
                // first Time request.
                return new DisplacedIterator(myInput.MakeCopy(), myInputTimeline, myDisplacement);
            }

            private void MakeTimeIterators()
            {
                // GetSmallerOrEqualIterator passes myInput itself as this timeline.
                myCurPosIterator = myInputTimeline.GetSmallerOrEqualTimeIterator(myInput.Time);
                myDistanceIterator = myCurPosIterator.MakeCopy();
                MoveTimeIterator(myDistanceIterator, myDisplacement);
            }
        }

		#region Event Handling
		public event BarsInRangeChanged BarsInRangeChanged;
		public event TimelineIdentityChanged TimelineIdentityChanged;
		public event TimelineChanged TimelineChanged;
		public event LastTimeChanged LastTimeChanged;
        public event FirstTimeChanged FirstTimeChanged;
		public event StatusChanged StatusChangedEvent;
		public event FieldsChanged FieldsChanged;

		[ListensTo("myInput", "StatusChangedEvent")]
		public void OnInnerStatusChanged(StatusSource source)
		{
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}
           
        [ListensTo("myInput", "TimelineChanged")]
        public void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
        {
            if (TimelineChanged != null)
            {
                // A non-negative displacement forwards the input's changed range as it is. A
                // negative one reports the whole span from MinValue to MaxValue instead of
                // shifting the range.
                if (myDisplacement >= 0)
                    TimelineChanged(this, from, to);
                else
                    TimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
            }
        }

        [ListensTo("myInput", "BarsInRangeChanged")]
        public void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
        {
            if (BarsInRangeChanged != null)
            {
                // The same rule as OnTimelineChanged applies to the bar range, and changedField is
                // passed through unchanged.
                if (myDisplacement >= 0)
                    BarsInRangeChanged(this, from, to, changedField);
                else
                    BarsInRangeChanged(this, DateTime.MinValue, DateTime.MaxValue, changedField);
            }
        }

        [ListensTo("myInput", "FieldsChanged")]
        public void OnFieldsChanged(TimeSeries source)
        {
            if (FieldsChanged != null)
                FieldsChanged(this);
        }                
        
        [ListensTo("myInput", "TimelineIdentityChanged")]
        public void OnTimelineIdentityChanged(Timeline source)
        {
			if (TimelineIdentityChanged != null)
				TimelineIdentityChanged(this);
        }

        [ListensTo("myInput", "LastTimeChanged")]
        public void OnLastTimeChanged(Timeline source)
        {
            if (LastTimeChanged != null)
                LastTimeChanged(this);
        }

        [ListensTo("myInput", "FirstTimeChanged")]
        public void OnFirstTimeChanged(Timeline source)
        {
            if (FirstTimeChanged != null)
                FirstTimeChanged(this);
        }

		#endregion

        #region Forwarding
        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            // Example: with displacement 1, d at 9:10, and bars at 9:00, 9:05 and 9:10, the
            // iterator steps back to 9:05. The input iterator at 9:05 is wrapped, so its Time
            // reports 9:10. A displacement of zero skips the wrapper entirely.
            if (myDisplacement != 0)
            {
                TimeIterator iter = myInput.GetSmallerOrEqualTimeIterator(d);
                MoveTimeIterator(iter, -myDisplacement);
                return new DisplacedIterator(myInput.GetSmallerOrEqualIterator(iter.Time), myInput, myDisplacement);
            }
            else
                return myInput.GetSmallerOrEqualIterator(d);
        }

        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            // Unlike GetSmallerOrEqualIterator, plain time iterators come from the input without
            // any shift.
            return myInput.GetSmallerOrEqualTimeIterator(d);
        }

        public Aggregation GetAggregation()
        {
            return myInput.GetAggregation();
        }

        public CanonicalSession[] GetSessions()
        {
            return myInput.GetSessions();
        }

        public object GetIdentity()
        {
            // Identity is the wrapper itself, so two wrappers over the same input are distinct.
            return this;
        }

        public StatusCode StatusCode
        {
            get
            {
                return myInput.StatusCode;
            }
        }

        public StatusDescription StatusDescription
        {
            get
            {
                return myInput.StatusDescription;
            }
        }

        public TimeSeriesField[] Fields
        {
            get
            {
                return myInput.Fields;
            }
        }

        public TimeSeriesField DefaultField
        {
            get
            {
                return myInput.DefaultField;
            }
        }

        #endregion

        /// <summary>
        /// Takes one Increment or Decrement per unit, so cost grows linearly with the displacement;
        /// a value of zero does nothing.
        /// </summary>
        private static void MoveTimeIterator(TimeIterator it, int howMuch)
        {
            for (; howMuch > 0; --howMuch)
                it.Increment();
            for (; howMuch < 0; ++howMuch)
                it.Decrement();
        }
    }
}
