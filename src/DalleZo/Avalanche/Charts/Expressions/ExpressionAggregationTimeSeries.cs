// Timeseries that aggregates based on aggregation in Expression

#region Imports ------------------


using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using System;
using System.Collections.Generic;

#endregion


namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// Class representing a special-intraday non-InSecond interval bar
	/// </summary>
	class Bar
	{
		/// <summary>
		/// Start time of the bar
		/// </summary>
		public DateTime Start;
		/// <summary>
		/// End time of the bar
		/// </summary>
		public DateTime End;
		/// <summary>
		/// Open of the bar
		/// </summary>
		public double Open;
		/// <summary>
		/// High of the bar
		/// </summary>
		public double High;
		/// <summary>
		/// Low of the bar
		/// </summary>
		public double Low;
		/// <summary>
		/// Close of the bar
		/// </summary>
		public double Close;

		/// <summary>
		/// Create a Bar
		/// </summary>
		/// <param name="start">start of the range</param>
		/// <param name="end">end of the range</param>
		/// <param name="open">open of the bar</param>
		/// <param name="high">high of the bar</param>
		/// <param name="low">low of the bar</param>
		/// <param name="close">close of the bar</param>
		public Bar( DateTime start, DateTime end, double open, double high, double low, double close )
		{
			Start = start;
			End = end;
			Open = open;
			High = high;
			Low = low;
			Close = close;
		}

		/// <summary>
		/// Merge this Bar with another bar potentially overlapping
		/// </summary>
		/// <param name="start">start of the range</param>
		/// <param name="end">end of the range</param>
		/// <param name="open">open of the bar</param>
		/// <param name="high">high of the bar</param>
		/// <param name="low">low of the bar</param>
		/// <param name="close">close of the bar</param>
		public void Merge( DateTime start, DateTime end, double open, double high, double low, double close )
		{
			// A piece that starts earlier supplies the open; one that ends at or after the current
			// end supplies the close, so the bar keeps first-open and last-close order whatever
			// order pieces arrive in.
			if ( start < this.Start )
			{
				Open = open;
				Start = start;
			}

			if ( high > this.High )
			{
				High = high;
			}

			if ( low < this.Low )
			{
				Low = low;
			}

			if ( end >= this.End )
			{
				End = end;
				Close = close;
			}
		}
	}


	/// <summary>
	/// Regroups intraday source data into bars of myInterval minutes aligned to session starts when
	/// active; when inactive, calls pass straight through to the source.
	/// </summary>
	class ExpressionAggregationTimeSeries : RefCountedStatusSource, TimeSeriesSuite.TimeSeries
	{
		#region Private static data
		/// <summary>
		/// Default trading sessions covering the whole week, used for aggregating intraday bars
		/// </summary>
		private static TimeSeriesSuite.CanonicalSession[] DEFAULT_TRADING_SESSIONS;

		static ExpressionAggregationTimeSeries()
		{
			TimeSeriesSuite.TradingSession[] sessions = new TimeSeriesSuite.TradingSession[1];
			// A single session spanning the week, broken down into canonical form, so bar
			// boundaries are counted from the start of the week.
			sessions[0] = new TimeSeriesSuite.TradingSession( DayOfWeek.Monday, DayOfWeek.Sunday, 0, 0 );
			DEFAULT_TRADING_SESSIONS = TimeSeriesSuite.CanonicalSession.BreakDown( sessions, new TimeSpan( 0 ) );
		}
		#endregion

		#region Constructors


		/// <summary>
		/// Create aggregation based on aggregation within timeSeriesProperties, hooked to the passed in data series
		/// </summary>
		/// <param name="source">timeseries to connect to</param>
		/// <param name="tsp">timeSeries properties that define aggregation that this timeseries creates</param>
		public ExpressionAggregationTimeSeries( TimeSeriesSuite.TimeSeries source, ExpressionTimeSeriesPropertiesProxy tsp )
			: base( source.StatusCode, source.StatusDescription )
		{
			mySource = source;
			mySessions = DEFAULT_TRADING_SESSIONS;
			mySource.IncrementRefCount();
			myTimeSeriesProperties = tsp;
			// Regrouping is done only for special intraday handling of Intraday
			// with more than 1 minute per bar; otherwise myInterval stays 0 and the series passes
			// through.
			myActive = tsp.SpecialIntradayHandling && tsp.ParentAggregation.AggregationType == TimeSeriesSuite.AggregationType.Intraday && tsp.ParentAggregation.IntradayMinutes > 1;
			if ( myActive )
			{
				myInterval = tsp.ParentAggregation.IntradayMinutes;
			}

			// A Windows Forms timer raises Tick on the thread that runs the message loop, so
			// cleanup does not run alongside other UI-thread event handlers.
			myCleanupTimer = new System.Windows.Forms.Timer();
			myCleanupTimer.Interval = 60000;  // 1 minute
			myCleanupTimer.Start();

			if ( ( myTimeSeriesProperties.TimeTemplate != null ) && ( myTimeSeriesProperties.TimeTemplate.Length > 0 ) )
			{
				myTimeTemplateEntry = TimeTemplatesManager.Instance.GetEntryForTemplate( myTimeSeriesProperties.TimeTemplate, myTimeSeriesProperties.ParentAggregation );
			}
			else
			{
				myTimeTemplateEntry = null;
			};

			// Hooks every ListensTo method to its event, including the source events, the
			// properties event and the timer Tick.
			EventBinder.Bind( this, typeof( ExpressionAggregationTimeSeries ) );  // bind all methods with attribute ListensTo(eventname) to event eventname
		}

		[ListensTo( "mySource", "TimelineIdentityChanged" )]
		private void SourceTimelineIdentityChanged( TimeSeriesSuite.Timeline source )
		{
			if ( myActive )
			{
				// Bars built from the old timeline no longer apply, so the cache is emptied and
				// listeners are told that everything changed.
				myBars.Clear();
				if ( FieldsChanged != null )
				{
					FieldsChanged( this );
				}
				if ( TimelineChanged != null )
				{
					TimelineChanged( this, DateTime.MinValue, DateTime.MaxValue );
				}
			}
			if ( TimelineIdentityChanged != null )
			{
				TimelineIdentityChanged( source );
			}
		}

		[ListensTo( "mySource", "TimelineChanged" )]
		private void SourceTimelineChanged( TimeSeriesSuite.Timeline source, DateTime from, DateTime to )
		{
			if ( TimelineChanged != null )
			{
				if ( myActive )
				{
					DateTime from2 = from, to2 = to;
					DateTime dt;
					// MinValue and MaxValue mean an open end and are passed on unchanged; mapping
					// them would step past the DateTime range.
					if ( from != DateTime.MinValue )
					{
						// The start of the range widens to the start of the bar that contains it,
						// since that whole bar is recomputed.
						GetBarTimes( from, out from2, out dt );
					}
					if ( to != DateTime.MaxValue )
					{
						GetBarTimes( to, out to2, out dt );
					}

					TimelineChanged( this, from2, to2 );
				}
				else
				{
					TimelineChanged( this, from, to );
				}
			}
		}

		[ListensTo( "mySource", "StatusChangedEvent" )]
		private void SourceStatusChangedEvent( StatusSource source )
		{
			SetStatus( mySource.StatusCode, mySource.StatusDescription );
		}

		[ListensTo( "mySource", "LastTimeChanged" )]
		private void SourceLastTimeChanged( TimeSeriesSuite.Timeline source )
		{
			if ( LastTimeChanged != null )
			{
				LastTimeChanged( this );
			}
		}

		[ListensTo( "mySource", "FieldsChanged" )]
		private void SourceFieldsChanged( TimeSeriesSuite.TimeSeries source )
		{
			if ( FieldsChanged != null )
			{
				FieldsChanged( this );
			}
			myBars.Clear();
		}

		[ListensTo( "mySource", "BarsInRangeChanged" )]
		private void SourceBarsInRangeChanged( TimeSeriesSuite.TimeSeries source, DateTime from, DateTime to, TimeSeriesSuite.TimeSeriesField changedField )
		{
			if ( myActive )
			{
				// Only the start is widened to its bar start; an all-range notice is forwarded as
				// it stands.
				if ( !( from == DateTime.MinValue && to == DateTime.MaxValue ) )
				{
					DateTime from2 = from, dt;
					if ( from != DateTime.MinValue )
					{
						GetBarTimes( from, out from2, out dt );
					}
					if ( BarsInRangeChanged != null )
					{
						BarsInRangeChanged( this, from2, to, changedField );
					}
				}
				else
				{
					// whole thing changed anyways
					if ( BarsInRangeChanged != null )
					{
						BarsInRangeChanged( this, from, to, changedField );
					}
				}
			}
			else
			{
				if ( BarsInRangeChanged != null )
				{
					BarsInRangeChanged( this, from, to, changedField );
				}
			}
		}

		/// <summary>
		/// Clean up
		/// </summary>
		protected override void dispose()
		{
			// Unbinding first stops source events and timer ticks from reaching a series that is
			// being torn down.
			EventBinder.Unbind( this, typeof( ExpressionAggregationTimeSeries ) );
			if ( myCleanupTimer != null )
			{
				myCleanupTimer.Stop();
				myCleanupTimer.Dispose();
				myCleanupTimer = null;
			}

			mySource.DecrementRefCount();
		}

		[ListensTo( "myTimeSeriesProperties", "TimeSeriesPropertiesChangedEvent" )]
		private void OnTimeSeriesPropertiesChanged( TimeSeriesSuite.TimeSeriesProperties prop )
		{
			bool oldActive = myActive;
			// Activity is recomputed from the new properties; when it turns off, myInterval keeps
			// its old value but is not used in pass-through mode.
			myActive = myTimeSeriesProperties.SpecialIntradayHandling && myTimeSeriesProperties.ParentAggregation.AggregationType == TimeSeriesSuite.AggregationType.Intraday && myTimeSeriesProperties.ParentAggregation.IntradayMinutes > 1;
			if ( myActive )
			{
				myInterval = myTimeSeriesProperties.ParentAggregation.IntradayMinutes;
				myBars.Clear();
			}

			if ( ( myTimeSeriesProperties.TimeTemplate != null ) && ( myTimeSeriesProperties.TimeTemplate.Length > 0 ) )
			{
				myTimeTemplateEntry = TimeTemplatesManager.Instance.GetEntryForTemplate( myTimeSeriesProperties.TimeTemplate, myTimeSeriesProperties.ParentAggregation );
			}
			else
			{
				myTimeTemplateEntry = null;
			}

			if ( myActive )
			{
				SetStatus( StatusCode.Ok, new SimpleStatusDescription( "Ok" ) );
			}

			// Listeners are notified when either the old or the new mode regroups bars, because
			// switching in either direction replaces the whole timeline.
			if ( myActive || oldActive )
			{
				if ( TimelineIdentityChanged != null )
				{
					TimelineIdentityChanged( this );
				}
				if ( FieldsChanged != null )
				{
					FieldsChanged( this );
				}
				if ( TimelineChanged != null )
				{
					TimelineChanged( this, DateTime.MinValue, DateTime.MaxValue );
				}
			}
		}
		#endregion

		#region Cleanup Timer Handling

		[ListensTo( "myCleanupTimer", "Tick" )]
		private void OnCleanupTimerTick( object source, EventArgs e )
		{
			// A disabled series skips the cycle without advancing the tick counter.
			if ( StatusCode == StatusCode.Disabled )
			{
				return;  // dead, don't bother
			}

			// With a 1 minute tick, ticks 1-3 do nothing, tick 4 sends a full refresh, and tick 5
			// trims old bars and starts the count again: a 5 minute cycle.
			if ( ++myCleanupTimerTickCount < 4 )
			{
				return;
			}

			if ( myCleanupTimerTickCount == 4 )
			{
				FireEverythingChanged( DateTime.MinValue, DateTime.MaxValue );
				if ( TimelineChanged != null )
				{
					TimelineChanged( this, DateTime.MinValue, DateTime.MaxValue );
				}
				return;
			}

			myCleanupTimerTickCount = 0;

			// At least 2000 bars are kept, or the template's bar count when it asks for more.
			int maxBarCount = 2000;
			if ( myTimeTemplateEntry != null )
			{
				if ( myTimeTemplateEntry.UsesBars || myTimeTemplateEntry.NumBars > 0 )
				{
					if ( myTimeTemplateEntry.NumBars > maxBarCount )
					{
						maxBarCount = myTimeTemplateEntry.NumBars;
					}
				}
			}

			// Bars before the lowest index touched since the last cleanup are dropped, while at
			// least maxBarCount bars are kept. Example with 5000 bars and a limit of 2000: lowest
			// touched 3000 removes 2999 bars, but lowest touched 4000 would leave 1001, so 3000
			// are removed instead. No touch (-1) removes nothing.
			if ( myLastTouchedBarIndex > maxBarCount )
			{
				int indexToFlushTo = myLastTouchedBarIndex - 1;
				if ( myBars.Count - indexToFlushTo < maxBarCount )
				{
					indexToFlushTo = myBars.Count - maxBarCount;  // n rows delay instead
				}

				if ( indexToFlushTo > 0 )
				{
					myBars.RemoveRange( 0, indexToFlushTo );
					FireEverythingChanged( DateTime.MinValue, DateTime.MaxValue );
					if ( TimelineChanged != null )
					{
						TimelineChanged( this, DateTime.MinValue, DateTime.MaxValue );
					}
				}
			}

			// Reset so that the next cycle records only indices touched during that cycle.
			myLastTouchedBarIndex = -1;
		}


		public void Touch( int index )
		{
			// Keeps the smallest index touched since the last cleanup; -1 means none yet.
			if ( myLastTouchedBarIndex > index || myLastTouchedBarIndex == -1 )
			{
				myLastTouchedBarIndex = index;
			}
		}

		private void FireEverythingChanged( DateTime from, DateTime to )
		{
			if ( LastTimeChanged != null )
			{
				LastTimeChanged( this );
			}
			if ( BarsInRangeChanged != null )
			{
				BarsInRangeChanged( this, from, to, StandardFields.All );
			}
		}

		#endregion

		#region TimeSeries Members

		/// <summary>
		/// Get iterator at passed in time, or if it doesn't match a time precisely, get the iterator just greater than
		/// that, or the last iterator
		/// </summary>
		/// <param name="d">time to position at</param>
		/// <returns>iterator for going forwards</returns>
		public TimeSeriesSuite.TimeSeriesIterator GetSmallerOrEqualIterator( DateTime d )
		{
			if ( !myActive )
			{
				return mySource.GetSmallerOrEqualIterator( d );
			}
			else
			{
				return new ExpressionAggregationTimeSeriesIterator( this, d );
			}
		}

		/// <summary>
		/// fires when one of the cells of the data structure changes
		/// </summary>
		public event BarsInRangeChanged BarsInRangeChanged;
		/// <summary>
		/// fires when something changes about the fields
		/// </summary>
		public event FieldsChanged FieldsChanged;
		#endregion  ------------------


		#region TimeSeriesDataInfoSource Members

		/// <summary>
		/// has the data expired?
		/// </summary>
		public bool Expired
		{
			get
			{
				return mySource.Expired;
			}
		}

		/// <summary>
		/// Informative info about the data
		/// </summary>
		/// <returns>info</returns>
		public TimeSeriesSuite.TimeSeriesDataInfo GetDataInfo()
		{
			return mySource.GetDataInfo();
		}

		#endregion

		#region Timeline Members

		/// <summary>
		/// Get iterator at passed in time, or if it doesn't match a time precisely, get the iterator just greater than
		/// that, or the last iterator
		/// </summary>
		/// <param name="d">time to position at</param>
		/// <returns>iterator for going forwards</returns>
		public TimeSeriesSuite.TimeIterator GetSmallerOrEqualTimeIterator( DateTime d )
		{
			if ( !myActive )
			{
				return mySource.GetSmallerOrEqualTimeIterator( d );
			}
			else
			{
				return new ExpressionAggregationTimeIterator( this, d );
			}
		}

		/// <summary>
		/// if this timeline is an aggregation, returns the aggregation properties of this timeline.  Note these
		/// aggregation properties are not the same ones that are passed in in CreateTimeSeries() in DataRequestSource.
		/// These are altered such that they are good for intervals rather than being bucket schemes, aka
		/// values of N are changed.
		/// </summary>
		/// <returns>the aggregation</returns>
		public TimeSeriesSuite.Aggregation GetAggregation()
		{
			return myTimeSeriesProperties.ParentAggregation;
		}

		/// <summary>
		/// all of the trading sessions that applied to this timeline.  Must not be null
		/// </summary>
		/// <returns>CalendarSession structures</returns>
		public TimeSeriesSuite.CanonicalSession[] GetSessions()
		{
			if ( myActive )
			{
				return mySessions;
			}
			else
			{
				return mySource.GetSessions();
			}
		}

		/// <summary>
		/// event fired when the identity changes see GetIdentity()
		/// </summary>
		public event TimelineIdentityChanged TimelineIdentityChanged;

		/// <summary>
		/// event fired when part of the data structure changes 
		/// </summary>
		public event TimelineChanged TimelineChanged;

		/// <summary>
		/// event fired when the last time changes
		/// </summary>
		public event LastTimeChanged LastTimeChanged;
		#endregion


		#region FirstTimeChanged Members

		/// <summary>
		/// event fired when the first time changes.
		/// TimelineChanged with param src MinTime, end MaxTime is also fired
		/// </summary>
		public event FirstTimeChanged FirstTimeChanged;

		#endregion

		#region Timeline Members

		/// <summary>
		/// Two Timelines (say before and after a transformation) are considered to represent
		/// the same data if they return the same identity (AvalancheFramework.Equals())
		/// </summary>
		/// <returns>identity</returns>
		public object GetIdentity()
		{
			return mySource.GetIdentity();
		}


		/// <summary>
		/// The last time within this time series that exists.  If no time series or no data, or all data
		/// posesses a NULL time for this timeline type, returns DateTime.MinValue.
		/// If data extends to the end of world, returns DateTime.MaxValue.
		/// </summary>
		public DateTime LastTime
		{
			get
			{
				// While active, the last time is the start of the bar holding the source's last
				// time; the MinValue and MaxValue markers pass through unmapped.
				if ( myActive && mySource.LastTime != DateTime.MinValue && mySource.LastTime != DateTime.MaxValue )
				{
					DateTime x, y;
					GetBarTimes( mySource.LastTime, out x, out y );
					return x;
				}

				return mySource.LastTime;
			}
		}

		/// <summary>
		/// The first time within this time series that exists.  If no time series or no data, or all
		/// data possesses a NULL time for this timeline type, returns DateTime.MaxValue.
		/// If data extends to the beginning of world, returns DateTime.MinValue.
		/// </summary>
		public DateTime FirstTime
		{
			get
			{
				return mySource.FirstTime;
			}
		}

		/// <summary>
		/// Most timelines return true, but in the case that it is entirely impossible (we've timed out, for instance)
		/// the property may return false, in which case FirstTime and LastTime may be inaccurate
		/// </summary>
		public bool HasFirstTime
		{
			get
			{
				return mySource.HasFirstTime;
			}
		}
		#endregion  ------------------

		#region FieldCollection Members


		/// <summary>
		/// fields of the ExpressionAggregationTimeSeries, which is just the fields of the source TimeSeries
		/// </summary>
		public TimeSeriesSuite.TimeSeriesField[] Fields
		{
			get
			{
				return mySource.Fields;
			}
		}


		/// <summary>
		/// default field of the ExpressionAggregationTimeSeries, which is just the default field of the source TimeSeries
		/// </summary>
		public TimeSeriesSuite.TimeSeriesField DefaultField
		{
			get
			{
				return mySource.DefaultField;
			}
		}
		#endregion  ------------------



		#region utility
		/// <summary>
		/// Find the bar index (like myBars.indexOf()) for the bar containing the time specified,
		/// rounded down, returning -1 if not found.
		/// </summary>
		/// <param name="t">time to search for</param>
		/// <returns>bar index or -1</returns>
		internal int FindBarIndex( DateTime t )
		{
			// -1 for an empty list or a time before the first bar; a time after the last bar's end
			// maps to the last bar.
			if ( myBars.Count == 0 || t < myBars[0].Start )
			{
				return -1;
			}
			if ( t > myBars[myBars.Count - 1].End )
			{
				return myBars.Count - 1;
			}

			// Binary search on bar starts; on a miss, left - 1 is the last bar starting before t.
			// Example with starts 9:00, 9:05, 9:10: 9:07 gives 1.
			int left = 0,
				right = myBars.Count;
			while ( left < right )
			{
				int middle = ( left + right ) / 2;
				DateTime cmp = myBars[middle].Start;
				if ( t < cmp )
				{
					right = middle;
				}
				else if ( t > cmp )
				{
					left = middle + 1;
				}
				else
				{
					return middle;
				}
			}

			// not found -- insertion point is in left, round down to the bar before it
			return left - 1;
		}

		/// <summary>
		/// Map a time to the start time and end time of the relevant bar
		/// </summary>
		/// <param name="t">time to map</param>
		/// <param name="startTime">(output) start of the appropriate bar</param>
		/// <param name="endTime">(output) end of the appropriate bar</param>
		internal void GetBarTimes( DateTime t, out DateTime startTime, out DateTime endTime )
		{
			// DayOfWeek numbers Sunday as 0, so minuteOfWeek counts from Sunday midnight and is
			// taken before truncation so seconds are ignored; dowStart is then that Sunday
			// midnight.
			int minuteOfWeek = (int)t.DayOfWeek * 24 * 60 + t.Hour * 60 + t.Minute;
			Time.TruncateToMinutePrecision( ref t );
			DateTime dowStart = t - TimeSpan.FromMinutes( minuteOfWeek );

			// there will always be at least 1 session
			int lastSession = mySessions.Length - 1;
			// Finds the last session starting at or before this minute; sessions are searched in
			// ascending order of start.
			for ( ; 0 <= lastSession; lastSession-- )
			{
				if ( mySessions[lastSession].StartingMinuteOfWeek <= minuteOfWeek )
				{
					break;
				}
			}

			if ( lastSession == -1 )
			{
				// before first session of week, so belongs to the last session of the previous week
				lastSession = mySessions.Length - 1;
				// Carried into the previous week so the offset from the session start stays
				// positive.
				minuteOfWeek += 7 * 24 * 60;
				dowStart -= new TimeSpan( 7, 0, 0, 0 ); // in case of week rollover
			}

			// Rounds down to a multiple of myInterval counted from the session start. Example:
			// session at minute 0, interval 5, minute 7 gives a start at 5 and an end at 10.
			// myInterval must be nonzero here, so this is only reached while active.
			minuteOfWeek -= ( minuteOfWeek - mySessions[lastSession].StartingMinuteOfWeek ) % myInterval;

			startTime = dowStart + TimeSpan.FromMinutes( minuteOfWeek );
			minuteOfWeek += myInterval;
			// A bar that would run past the session end is cut short at the session end.
			if ( minuteOfWeek - mySessions[lastSession].StartingMinuteOfWeek >= mySessions[lastSession].Length )
			{
				endTime = dowStart + TimeSpan.FromMinutes( mySessions[lastSession].StartingMinuteOfWeek + mySessions[lastSession].Length );
			}
			else
			{
				endTime = dowStart + TimeSpan.FromMinutes( minuteOfWeek );
			}
		}
		#endregion


		#region internal enumerator access for ExpressionAggregationTimeSeriesIterator

		/// <summary>
		/// list of the bars -- internal access so iterators can see it
		/// </summary>
		internal List<Bar> Bars
		{
			get
			{
				return myBars;
			}
		}

		/// <summary>
		/// source timeseries -- internal access so iterators can see it
		/// </summary>
		internal TimeSeriesSuite.TimeSeries SourceTimeSeries
		{
			get
			{
				return mySource;
			}
		}

		/// <summary>
		/// interval of bars in minutes -- internal access so iterators can see it
		/// </summary>
		internal int Interval
		{
			get
			{
				return myInterval;
			}
		}
		#endregion


		#region data ---------


		/// <summary>
		/// known bars holding all history
		/// </summary>
		private List<Bar> myBars = new List<Bar>();
		/// <summary>
		/// source data
		/// </summary>
		private TimeSeriesSuite.TimeSeries mySource;
		/// <summary>
		/// properties, which are relevant
		/// </summary>
		private ExpressionTimeSeriesPropertiesProxy myTimeSeriesProperties;
		/// <summary>
		/// indicates special-intraday is being done
		/// </summary>
		private bool myActive;
		/// <summary>
		/// simplified trading sessions
		/// </summary>
		private TimeSeriesSuite.CanonicalSession[] mySessions;
		/// <summary>
		/// size of the interval in minutes, or 0 if not in special intraday mode
		/// </summary>
		private int myInterval;
		/// <summary>
		/// timer to clean up, every 1 minute
		/// </summary>
		System.Windows.Forms.Timer myCleanupTimer;
		/// <summary>
		/// count of cleanup ticks since the last cleanup
		/// </summary>
		private int myCleanupTimerTickCount;
		/// <summary>
		/// the index of the last touched bar.  Any bar before this bar isn't immortal
		/// </summary>
		private int myLastTouchedBarIndex = -1;
		/// <summary>
		/// Template info
		/// </summary>
		private TimeTemplateEntry myTimeTemplateEntry;
		#endregion
	}
}
