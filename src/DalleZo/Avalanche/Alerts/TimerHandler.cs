/*
 * Schedules objects to be handed to FireTimerEvent at given times, using a WinForms timer that
 * ticks every 500 ms. Pending events are kept in a list sorted by time. On a tick whose Second is
 * 0, every event due by now is removed and fired in time order, and a change of calendar date is
 * posted to DateChanged.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;    // for timer
using DalleZo.Utility;


namespace DalleZo.Avalanche.Alerts
{
	public class TimerHandler: IDisposable
	{
		public DalleZo.Utility.VoidFunction DateChanged;
		protected System.Windows.Forms.Timer myTimer;
		protected EventsCollection myEvents = new EventsCollection();
		public delegate void FireTimer(object o);
		public FireTimer FireTimerEvent;		
		/// <summary>
		/// Holds the date seen at the last second-zero tick so that a date rollover can be
		/// detected.
		/// </summary>
		private DateTime myCurrentDate = DateTime.Now.Date;
		
		public void Dispose()
		{
			myTimer.Stop();
			myTimer.Tick -= new System.EventHandler(this.OnTimerTick);
			myEvents.Clear();
			myTimer.Dispose();
		}
		
		public TimerHandler()
		{
			myTimer = new System.Windows.Forms.Timer();
			myTimer.Tick += new System.EventHandler(this.OnTimerTick);
			// At 500 ms, one or two ticks usually fall within each second-zero window. A second
			// tick in that window finds the due events already removed.
			myTimer.Interval = 500;
			myTimer.Enabled = true;		
		}

		public void AddEvent(DateTime t, object o)
		{
			DateTime dt = DateTime.Now;
			DateTime d = dt;

			Time.TruncateToMinutePrecision(ref d);
			// Times after the truncated now are queued, a time equal to it fires at once, and
			// earlier times are dropped without notice.
			if (t > d)
				lock (this)
				{
					myEvents.Insert(new TimerEvent(t, o));
				}
			else
			if (t == d)
			{
				// Fires synchronously on the caller's thread rather than waiting for a tick.
				OnFireTimer(o);		
			}

		}
		
		public void RemoveEvent(DateTime t, object o)
		{
			// no need for lock, remove is initiated by the same thread as
			// the OnTimerTick fire event (by the events fire process)
			
			for(int i=0; i<myEvents.Count; i++)
				if (myEvents[i].T == t && myEvents[i].BoundObject == o)
				{
					myEvents.RemoveAt(i);
					return;
				}
		}

		protected void OnTimerTick(object sender, System.EventArgs e)
		{
			DateTime TimeNow = DateTime.Now;
			// Ticks outside second zero do no work.
			if (TimeNow.Second != 0)
				return;

			// The date check comes before the empty-list return, so the date change is reported
			// whether or not an event is pending.
			if (myCurrentDate != DateTime.Now.Date)
			{
				myCurrentDate = DateTime.Now.Date;
				if (DateChanged != null)
					MessageQueuePoster.Post(DateChanged);
			}

			if (myEvents.Count == 0)
				return;

			ArrayList expired = new ArrayList();

			// The list is sorted ascending, so due events sit at the front, and the loop stops at
			// the first future one.
			while (myEvents.Count > 0 && myEvents[0].T <= TimeNow)
			{
				expired.Add(myEvents[0].BoundObject);
				myEvents.RemoveAt(0);
			}

			// Objects are collected before firing, so handlers that call AddEvent or RemoveEvent
			// do not disturb the scan of myEvents. When no handler is set, the due objects are
			// discarded.
			if (FireTimerEvent != null)
				foreach (object o in expired)
			{
				FireTimerEvent(o);		
			}	
		}
		
			
		protected void OnFireTimer(object o)
		{
			if (FireTimerEvent != null)
				FireTimerEvent( o );
		}


		protected class TimerEvent
		{			
			public DateTime T = DateTime.Now;
			public object BoundObject;
			
			public TimerEvent(DateTime t, object o)
			{
				T = t;
				BoundObject = o;
			}
			
			/// <summary>
			/// This is an overload, not an override, so List.Remove, Contains and IndexOf still
			/// match by reference.
			/// </summary>
			public bool Equals(TimerEvent other)
			{
				return T == other.T && BoundObject==other.BoundObject;
			}
		
		} //TimerEvent
		
	
		protected class EventsCollection : CollectionBase
		{
			public void Add(TimerEvent item)
			{
				List.Add( item );
			}
			
			public void AddAt(int index, TimerEvent item)
			{
				List.Insert( index, item );
			}
			
			/// <summary>
			/// A linear scan places the item after every event with an equal or earlier time, which
			/// keeps equal times in arrival order. Example: inserting 10:00 into [10:00, 10:05]
			/// returns 1.
			/// </summary>
			public int Insert(TimerEvent item)
			{
				int i = 0;
				while ( i<List.Count && ((TimerEvent)List[i]).T <= item.T )
					i++;

				List.Insert( i, item );
				return i;
			}
			
			public void Remove(TimerEvent item)
			{
				List.Remove( item );
			}


			public void Clear()
			{
				base.Clear();
			}			

			
			public int IndexOf(TimerEvent item)
			{
				return List.IndexOf( item );
			}
			
			public bool Contains(TimerEvent item)
			{
				return List.Contains( item );
			}
						
			public TimerEvent this[int index]
			{
				get	{ return (TimerEvent)List[index]; }
			}
					
		} //EventsCollection			
		
					
	} //TimerHandler

} //DalleZo.Avalanche.Alerts
