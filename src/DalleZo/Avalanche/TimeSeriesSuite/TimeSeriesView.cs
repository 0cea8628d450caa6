using System;
using System.Collections.Generic;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite.Utilities;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	// The TimeSeriesView class, facilitates a view to a timeseries in which you can easily control 
	// its range and its integrity
	
	// The source is the time series data
	// from/to specifies the limits of the given view  
	
	public delegate void BarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField);
	
	/// <summary>
	/// Weak views hold no reference on the source; Strong views add one here and release it in
	/// dispose, so the source can outlive no Strong view.
	/// </summary>
	public class TimeSeriesView: RefCountedImpl
	{
		public enum ObservationType
		{
			Strong,
			Weak
		}
		 
		public delegate void ReadyChangedEvent(TimeSeriesView source);
		
		ObservationType observationType;
		TimeSeries source;
		
		public TimeSeriesView(TimeSeries source): this(source, DateTime.MinValue, DateTime.Now, ObservationType.Strong)
		{
		}

		public TimeSeriesView(TimeSeries source, ObservationType observationType): this(source, DateTime.MinValue, DateTime.Now, observationType)
		{
		}

		public TimeSeriesView(TimeSeries source, DateTime firstTime, DateTime lastTime, ObservationType observationType)
		{
			this.observationType = observationType;
			
			this.source = source;
			
			if(observationType == ObservationType.Strong)
				source.IncrementRefCount();
			
			// Listen to the status changed event on the Timeseries
			source.StatusChangedEvent += this.source_StatusChangedEvent;
			
			// set the times
			this.FirstTime = firstTime;
			
			// LastTime is capped at the current time, so a future lastTime still ends the view at
			// now.
			this.LastTime = DateTimeUtils.Min(DateTime.Now, lastTime);

			this.dataReady = false;

			// Listen to the bars in range event on the Timeseries
			source.BarsInRangeChanged += this.source_BarsInRangeChanged;

			// Starting at now means the first range notification with an earlier from walks the
			// series back to FirstTime.
			this.FirstReadyTime = DateTime.Now;
		}

		protected override void dispose()
		{
			if(observationType == ObservationType.Strong)
				source.DecrementRefCount();
				
			source = null;
		}
		
		public TimeSeries Source
		{
			get
			{
				return source; 
			}
		}

		public event BarsInRangeChanged BarsInRangeChanged;
		
		// The first time at view
		public DateTime FirstTime {get; private set; }

		// The last time at view
		public DateTime LastTime {get; private set; }
		
		public DateTime FirstReadyTime {get; private set; }

		bool dataReady;
		public bool DataReady
		{
			get { return dataReady; }
			private set 
			{ 
				dataReady = value;
				
				if(OnReadyChanged != null)
					OnReadyChanged(this);
			}
		}
		
		public event ReadyChangedEvent OnReadyChanged;
		
		public List<T> GetData<T>(TimeSeriesField field)
		{
			List<T> result  = new List<T>();
			
			TimeSeriesIterator it = source.GetSmallerOrEqualIterator(LastTime);
			
			while(!it.IsAtHead())
			{
				// The iterator walks backwards from LastTime, so each value is inserted at the
				// front to keep the list in ascending time order.
				result.Insert(0, (T)it.ReadField(field));
				
				// The bar at or before FirstTime is still included, so the list may start one bar
				// before the view.
				if(it.Time <= FirstTime)
					break;
				
				if(!it.Decrement())
					break; 
			}
			
			return result;
		}
		
		public void Include(DateTime date)
		{
			// no change
			if(date >= FirstTime && date <= LastTime)
				return;
			
			// change first/last time to contain DateTime
			FirstTime = DateTimeUtils.Min(FirstTime, date);
			LastTime = DateTimeUtils.Max(LastTime, date);
			
			TouchData();
		}
		
		void source_StatusChangedEvent(StatusSource source)
		{
			// not any more available
			if(this.source == null)
				return;
			
			// source is ok and we have all the data available
 			if(source.StatusCode == StatusCode.Ok && this.source.GetDataInfo().IsExhausted)
			{
				// Once the source reports Ok and exhausted, no further load is requested.
				DataReady = true;
				return; 
			}
				
			TouchData();
		}
		
		void TouchData()
		{
			// dataTouched is set but not read in this class.
			dataTouched = true;
			
			// we can assume, that there HAS been a touch of the data
			// that means, there WILL be bars in range changed after the flag is set to false
			
			source.GetSmallerOrEqualIterator(LastTime);		// this ensure that LastTime .. Now is covered
			source.GetSmallerOrEqualIterator(FirstTime);	// this ensures that FirstTime ... LastTime is covered
		}
		
		bool dataTouched;

		// this is used by bars in range changed, 
		int dataCount;
		public int DataCount { get { return dataCount; } }
		
		void source_BarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
		{
			if(source != this.source)
				return;
			
			try
			{
				// single change notification
				if(from == to)
				{
					// A single-time change only forwards the notification and does not recount
					// data.
					RaiseBarsInRangeChanged(source, from, to, changedField);
					return;
				}
				
				var info = source.GetDataInfo();
				
				// dataCount is rebuilt on every range notification, so it counts only the bars
				// walked in this pass.
				dataCount = 0; 
				
				var it = source.GetSmallerOrEqualIterator(LastTime);

				// it might be, that the full data range has already been checked for
				// don't check for it further
				if(from < FirstReadyTime)
				{
					while(!it.IsAtHead())
					{
						// MinValue times are skipped so a placeholder bar cannot pull
						// FirstReadyTime to the start of time.
						if(FirstReadyTime > it.Time && it.Time != DateTime.MinValue)
							FirstReadyTime = it.Time;
						
						dataCount++;
							
						if(it.Time <= FirstTime)
						{
							Log.Info("Reached first specified time (at {0}) after {1} iterations", FirstReadyTime, dataCount);
	
							// Reaching FirstTime means the whole view is loaded, so readiness is
							// set before subscribers are told.
							DataReady = true;
							RaiseBarsInRangeChanged(source, from, to, changedField);
							return;
						}
						
						it.Decrement();
					}
				}
				
				if(source.GetDataInfo().IsExhausted)
				{
					if(!DataReady)
						Log.Info("Source exhausted at {0} with {1} data items", FirstReadyTime, dataCount);
					DataReady = true;
				}
				else
					TouchData();
			} 
			catch(Exception)
			{ 
			}
			 
			RaiseBarsInRangeChanged(source, from, to, changedField);
		}
		
		void RaiseBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
		{
			if(BarsInRangeChanged != null)
				BarsInRangeChanged(source, from, to, changedField);
		}
		
		public T GetData<T>(DateTime dateTime, TimeSeriesField changedField)
		{
			TimeSeriesIterator it = source.GetSmallerOrEqualIterator(dateTime);
			
			// Only an exact time match returns a value; a gap returns default(T).
			if(it.Time == dateTime)
				return ((T)it.ReadField(changedField));
			
			return default(T); 
		}
		
		/// <summary>
		/// Returns one slot per time step from the step at or before start to the one after end;
		/// steps without a bar hold default(T).
		/// </summary>
		public T[] GetData<T>(DateTime start, DateTime end, TimeSeriesField changedField)
		{
			// the end must not lie before the start
			Param.Check(end >= start);
			
			// MinValue and MaxValue are rejected because the time iterators are stepped past the
			// bounds.
			Param.Check(start != DateTime.MinValue);
			Param.Check(start != DateTime.MaxValue);

			Param.Check(end != DateTime.MinValue);
			Param.Check(end != DateTime.MaxValue);

			DateTime h1 = this.source.GetSmallerOrEqualTimeIterator(start).Time;
			DateTime h2 = this.source.GetSmallerOrEqualTimeIterator(end).Time;
			
			TimeIterator it = source.GetSmallerOrEqualTimeIterator(h1);
			
			// The loop steps the iterator one past h2, so count ends as the number of steps from
			// h1 to h2 plus one, e.g. 3 steps give 4.
			int count = 1;
			
			while(it.Time <= h2)
			{
				it.Increment();
				count++;
			}
			
			T[] result = new T[count];
			
			int o = count - 1;
			
			TimeSeriesIterator tit = source.GetSmallerOrEqualIterator(h2);
			
			while(tit.Time < it.Time && !tit.IsAtHead())
			{
				it.Decrement();
				result[o] = default(T);
				o--;
			}
			
			if(o < 0)
				o = 0;

			while(tit.Time >= h1)
			{
				if(tit.IsAtHead())
					break;
				
				if(it.Time > tit.Time)
				{
					result[o] = default(T);
					it.Decrement();
					o--;
					continue;
				}
				
				result[o] = (T)tit.ReadField(changedField);
				
				tit.Decrement();
				it.Decrement();
				o--;
			}
			
			while(it.Time >= h1)
			{
				result[o] = default(T);
				it.Decrement();
				o--;
			}
			
			return result;
		}
	}
}
