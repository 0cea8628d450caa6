/*
 * Implements a time series over native bar and tick sets and exposes it through the Timeline and
 * TimeSeries contracts. It raises change events, supplies time iterators for tick, intraday and
 * daily axes, maps aggregations to field lists and interval codes, converts time_t values, and
 * drives lazy download, expansion and update throttling. Two shared IteratorVersion counters are
 * bumped whenever data or timeline content changes, and iterators compare them against the version
 * they captured. Download, expansion and final release are posted through MessageQueuePoster, and
 * FireEverythingChanged asserts that it runs on the posting thread.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;


using DalleZo.Avalanche.ESignalKitSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
internal partial class ESignalTimeSeries : RefCountedStatusSource, TimeSeries
{
	#region events

	/// <summary>
	/// Each raise_ helper invokes its event only when a handler is attached, so firing with no
	/// subscribers does nothing. Several methods below invoke the events directly with the same
	/// null check.
	/// </summary>
	public override event TimelineIdentityChanged TimelineIdentityChanged;
	protected void raise_TimelineIdentityChanged( Timeline i1 ) { if( this.TimelineIdentityChanged != null ) this.TimelineIdentityChanged( i1 ); }

	public override event TimelineChanged TimelineChanged;
	protected void raise_TimelineChanged( Timeline i1, DateTime i2, DateTime i3 ) { if( this.TimelineChanged != null ) this.TimelineChanged( i1, i2, i3 ); }

	public override event LastTimeChanged LastTimeChanged;
	protected void raise_LastTimeChanged( Timeline i1 ) { if( this.LastTimeChanged != null ) this.LastTimeChanged( i1 ); }

	public override event FirstTimeChanged FirstTimeChanged;
	protected void raise_FirstTimeChanged( Timeline i1 ) { if( this.FirstTimeChanged != null ) this.FirstTimeChanged( i1 ); }

	public override event BarsInRangeChanged BarsInRangeChanged;
	protected void raise_BarsInRangeChanged( TimeSeries i1, DateTime i2, DateTime i3, TimeSeriesField i4 ) { if( this.BarsInRangeChanged != null ) this.BarsInRangeChanged( i1, i2, i3, i4 ); }

	public override event FieldsChanged FieldsChanged;
	protected void raise_FieldsChanged( TimeSeries i1 ) { if( this.FieldsChanged != null ) this.FieldsChanged( i1 ); }
	#endregion

	#region state ================================================================
	/// <summary>
	/// When set, the intraday time iterators follow actual bar times inside the series range
	/// instead of the session grid; it changes only through SetGapless.
	/// </summary>
	private bool myGaplessIntraday;
	private bool myUseCloseOnly;
	private bool myFixSettleRange;
	private bool myShiftVolume;
	private bool myShiftOpenInterest;
	private bool myIsContinuation;
	private string myListExchange;
	/// <summary>
	/// Bumped by FireEverythingChanged when the series has no tic set, telling bar consumers that
	/// earlier positions may be stale.
	/// </summary>
	private IteratorVersion myTimeSeriesIteratorVersion;
	/// <summary>
	/// Bumped when a tic set is present, on expiry change, and on a gapless change for intraday
	/// series; TickTimeIterator and TickIterator check their captured version with Param.Check on
	/// every access.
	/// </summary>
	private IteratorVersion myTimelineIteratorVersion;
	private MyHolidayChecker myHolidayChecker;
	private CanonicalSession[] myCachedStdSessions;
	private CanonicalSession[] myCachedDstSessions;
	private CanonicalSession[] myCachedStdExtendedSessions;
	private CanonicalSession[] myCachedDstExtendedSessions;
	/// <summary>
	/// Last LastTime value seen by FireEverythingChanged, so LastTimeChanged fires only when that
	/// value actually moves.
	/// </summary>
	private DateTime myLastKnownLastTime;

	unsafe private EManager* myEManager;
	private SymbolName mySymbolName;
	private string myExchangeName;
	unsafe private DSTHelper* myDstHelper;
	private Aggregation myAggregation;
	private string myTimeTemplate;
	private TimeTemplateEntry myTimeTemplateEntry;
	private TimeSeriesFilter myFilter;
	private static DateTime myDefaultLastTime;
	private ESignalTimeSeriesDisposed myCallWhenDisposed;
	unsafe private IBarSet* myBarSet;
	unsafe private MyBarSetListener* myBarSetListener;
	unsafe private ITicSet* myTicSet;
	unsafe private MyTicSetListener* myTicSetListener;
	/// <summary>
	/// InitDataDownloadIfNecessary acts only in NoData, and InitExpandIfPossible acts only in
	/// Stable.
	/// </summary>
	private QueryState myQueryState;
	/// <summary>
	/// Set before posting, so repeated calls do not queue a second download or expansion while one
	/// is pending.
	/// </summary>
	private bool myDownloadDataPosted;
	unsafe private ICalendar* myCalendar;
	private bool myIsDataFetchingPosted;
	private bool myIsDataSourceExhausted;
	private bool myExtendSessions;
	private int myBarSetSizeBeforeExpand;
	private int myTicSetSizeBeforeExpand;
	/// <summary>
	/// Smallest bar index reported through Touch, with 0 treated as not yet set;
	/// ShiftTouchedIndices moves it.
	/// </summary>
	private int myLastTouchedBarIndex;
	private System.Windows.Forms.Timer myCleanupTimer;
	private int myCleanupTimerTickCount;
	private bool myIsForex;
	private ESignalExpiryTester myExpiryTester;
	private DateTime[] myDailyDatesCache;
	#endregion

	public delegate void BarUpdateAsyncDelegate( DateTime barTime );

	/// <summary>
	/// Checks supplied dates and marks them as holidays 
	/// </summary>
	private class MyHolidayChecker : HolidayChecker
	{
		/// <summary>
		/// Kept sorted so that both lookups can binary search; RemoveHoliday replaces it with a
		/// shorter copy rather than tracking a separate length.
		/// </summary>
		private DalleZo.Utility.Date[] myDates;

		/// <summary>
		/// Array.Sort reorders the caller's array in place, and that same array is then held as the
		/// holiday list.
		/// </summary>
		public MyHolidayChecker( DalleZo.Utility.Date[] dates ) {
			Array.Sort( (System.Array) dates );
			this.myDates = dates;
		}

		public bool IsHoliday( DalleZo.Utility.Date date ) {
			// RULE: perform a binary search over the date list
			int l = 0, r = this.myDates.Length, m;
			// Uses a half-open range [l, r). Example with {Jan 2, Jan 5, Jan 9} searching Jan 6:
			// m=1 gives Jan 6 > Jan 5, so l=2; m=2 gives Jan 6 < Jan 9, so r=2; the loop ends and
			// no holiday is found.
			while( l < r ) {
				m = (l + r) / 2;
				DalleZo.Utility.Date t = this.myDates[m];
				if( date < t ) r = m;
				else if( date > t ) l = m + 1;
				else return true;
			}

			// An empty list never enters the loop, so every date counts as a trading date.
			return false;
		}

		public bool RemoveHoliday( DalleZo.Utility.Date date ) {
			// RULE: perform a binary search over the date list
			int l = 0, r = this.myDates.Length, m;
			while( l < r ) {
				m = (l + r) / 2;
				DalleZo.Utility.Date t = this.myDates[m];
				if( date < t ) r = m;
				else if( date > t ) l = m + 1;
				else {
					// HACK: this a hack; I don't want to introduce another member variable to keep track of the actual array size.
					DalleZo.Utility.Date[] tmp = this.myDates;
					// Builds an array one element shorter and copies the parts before and after m,
					// keeping the order sorted. Example: length 3, m=1 copies tmp[0] to slot 0 and
					// tmp[2] to slot 1.
					this.myDates = new DalleZo.Utility.Date[tmp.Length - 1];
					Array.Copy( tmp, 0, this.myDates, 0, m );
					Array.Copy( tmp, m + 1, this.myDates, m, tmp.Length - m - 1);
					return true;
				}
			}

			// When the date is absent, the list is left untouched.
			return false;
		} // RemoveHoliday
	} // MyHolidayChecker

	#region bar set iterator ================================================================

	private partial class BarSetIterator : TimeSeriesIterator
	{
		unsafe private IBarSet* myBarSet;
		/// <summary>
		/// -1 marks the head, a position before the first bar, as IsAtHead reports.
		/// </summary>
		private int myPos;
		private ESignalTimeSeries myTimeSeries;
		unsafe private IBar* myCurrentBar;
		private int myCurrentBarIndex;
		private int myOffsetBarMinutes;
		private bool myIsTickBar;

		/// <summary>
		/// The owner decides the next index; the index being left is passed to Touch. The result is
		/// false when the owner returns the same index, meaning the iterator could not move.
		/// </summary>
		unsafe public bool Increment() {
			int old = this.myPos;
			this.myPos = myTimeSeries.IncrementBarIndex( old );
			this.myTimeSeries.Touch( old );

			return old != this.myPos;

		} // Increment

		/// <summary>
		/// DecrementBarIndex stops at -1 and requests an expansion of older data on reaching it.
		/// Unlike Increment, the new position is the one passed to Touch.
		/// </summary>
		unsafe public bool Decrement() {
			int old = this.myPos;
			this.myPos = myTimeSeries.DecrementBarIndex( old );
			this.myTimeSeries.Touch( this.myPos );

			return old != this.myPos;

		} // Decrement

		public bool IsAtHead() {
			return this.myPos == -1;
		}

		/// <summary>
		/// Builds a new iterator from the current position, bar set, owner and offset minutes, so
		/// moving the copy does not move this one.
		/// </summary>
		unsafe public TimeSeriesIterator MakeCopy() {
			return new ESignalTimeSeries.BarSetIterator( this.myBarSet, this.myPos, this.myTimeSeries, this.myOffsetBarMinutes );
		}
	}
	#endregion

	#region bate iterator ================================================================
	// CAVEAT: we use ordinary int's to address series elements. To avoid computing the index from the counter
	// (i.e. index / 2), we simply increment our counter by 2, while using the alternative time flag (i.e index % 2).

	private partial class BateIterator : TimeSeriesIterator
	{
		unsafe private ITicSet* myTicSet;
		private int myPos;
		/// <summary>
		/// Together with myPos it identifies the element the iterator stands on, as the caveat
		/// above describes; MakeCopy carries both.
		/// </summary>
		private bool myIsAlternateTime;
		private ESignalTimeSeries myTimeSeries;

		public bool IsAtHead() {
			return this.myPos == -1;
		}

		unsafe public TimeSeriesIterator MakeCopy() {
			return new ESignalTimeSeries.BateIterator( this.myTimeSeries, this.myTicSet, this.myPos, this.myIsAlternateTime );
		}
	}
	#endregion

	#region TickIterator ================================================================

	private partial class TickIterator : TimeSeriesIterator
	{
		private ESignalTimeSeries myTimeSeries;
		unsafe private ITicSet* myTicSet;
		private int myPos;
		private IteratorVersion myIteratorVersion;
		/// <summary>
		/// This is the value of the shared IteratorVersion captured for this iterator; any access
		/// after the series bumps that version fails the Param.Check calls.
		/// </summary>
		private int myVersion;
		private bool myIncludeQuotes;

		public bool IsAtHead()
		{
			Param.Check( this.myIteratorVersion.Version == this.myVersion );
			return this.myPos == -1;
		}

		/// <summary>
		/// Widens the int field value; values that Value.IsDefined rejects come back as
		/// long.MinValue instead of their widened int.
		/// </summary>
		public long ReadLongField( TimeSeriesField field )
		{
			int v = this.ReadIntField( field );

			if( DalleZo.Avalanche.Value.IsDefined( v ) )
				return v;
			else
				return long.MinValue;
		}

		unsafe public TimeSeriesIterator MakeCopy()
		{
			Param.Check( this.myIteratorVersion.Version == this.myVersion );
			// The copy is tied to the same IteratorVersion object, so it becomes invalid at the
			// same moment as this iterator.
			return new ESignalTimeSeries.TickIterator( this.myTimeSeries, this.myTicSet, this.myIncludeQuotes, this.myPos, this.myIteratorVersion );
		}
	}
	#endregion

	#region tick time iterator ================================================================

	/// <summary>
	/// Walks a time axis that uses real tick times inside the series range and whole-minute steps
	/// outside it, switching between the two at the range edges.
	/// </summary>
	private class TickTimeIterator : TimeIterator
	{
		private ESignalTimeSeries myTimeSeries;
		private DateTime mySeriesLeft;
		private DateTime mySeriesRight;
		private DateTime myTime;
		private TimeSeriesIterator myIterator;
		private IteratorVersion myIteratorVersion;
		private int myVersion;

		public TickTimeIterator( ESignalTimeSeries timeSeries, DateTime seriesLeft, DateTime seriesRight, DateTime t, IteratorVersion iteratorVersion ) {
			this.myTimeSeries = timeSeries;
			this.mySeriesLeft = seriesLeft;
			this.mySeriesRight = seriesRight;
			this.myTime = t;
			this.myIteratorVersion = iteratorVersion;
			this.myVersion = iteratorVersion.Version;

			// The upper bound is seriesRight truncated to the minute plus one minute. Example:
			// seriesRight 10:41:30 gives 10:42:00, so a start of 10:41:50 still snaps to the tick
			// at or before it.
			DateTime tmp = this.mySeriesRight;
			DalleZo.Utility.Time.TruncateToMinutePrecision( ref tmp );
			tmp += TimeSpan.FromMinutes( 1.0 );

			if( seriesLeft <= this.myTime && this.myTime < tmp ) {
				myIterator = myTimeSeries.GetSmallerOrEqualIterator( this.myTime );

				this.myTime = myIterator.Time;

				DebugHelpers.Assert( !myIterator.IsAtHead() );
			}
			else {
				// Outside the range no tick iterator is kept, and the time is aligned to the
				// minute grid.
				DalleZo.Utility.Time.TruncateToMinutePrecision( ref this.myTime );
				myIterator = null;
			}
		} // ctor

		/// <summary>
		/// On a tick, the tick iterator advances; if it cannot move, time steps one minute past the
		/// last tick. Off ticks, the minute step lands exactly on seriesLeft when it would cross
		/// it.
		/// </summary>
		public void Increment() {
			Param.Check( this.myIteratorVersion.Version == this.myVersion );

			if( myIterator != null && !myIterator.IsAtHead() && this.myTime == myIterator.Time ) {
				if( myIterator.Increment() )
					this.myTime = myIterator.Time;
				else
					this.myTime = this.myTime + TimeSpan.FromMinutes( 1.0 );
			}
			else {
				// Example: myTime 09:29:00 and seriesLeft 09:29:40 gives 09:29 < 09:29:40 <=
				// 09:30, so time becomes 09:29:40 and ticks are followed from there.
				if( this.myTime < this.mySeriesLeft && this.mySeriesLeft <= this.myTime + TimeSpan.FromMinutes( 1.0 ) ) {
					if( myIterator == null || this.mySeriesLeft != myIterator.Time )
						this.myIterator = myTimeSeries.GetSmallerOrEqualIterator( this.mySeriesLeft );

					DebugHelpers.Assert( this.myIterator.Time == this.mySeriesLeft );
					this.myTime = this.mySeriesLeft;
				}
				else {
					this.myTime = this.myTime + TimeSpan.FromMinutes( 1.0 );

					// Realigns times that came off a tick with seconds. Example: 10:41:50 plus one
					// minute is 10:42:50, which truncates to 10:42:00.
					DalleZo.Utility.Time.TruncateToMinutePrecision( ref this.myTime );
				}
			}
		}

		public void Decrement()
		{
			Param.Check( this.myIteratorVersion.Version == this.myVersion );

			if( this.myIterator != null && !this.myIterator.IsAtHead() && this.myTime == this.myIterator.Time ) {
				// At or before seriesLeft the tick iterator cannot go back further. Time drops to
				// the minute grid: 09:29:40 becomes 09:29:00, while a time already on a boundary
				// such as 09:30:00 becomes 09:29:00.
				if( this.myTime > this.mySeriesLeft ) {
					this.myIterator.Decrement();
					DebugHelpers.Assert( this.myIterator.Time >= this.mySeriesLeft );
					this.myTime = this.myIterator.Time;
				}
				else {
					DateTime t = this.myTime;
					DalleZo.Utility.Time.TruncateToMinutePrecision( ref t );
					if( t == this.myTime )
						this.myTime = t - TimeSpan.FromMinutes( 1.0 );
					else
						this.myTime = t;
				}
			}
			else {
				DateTime prev = this.myTime;
				this.myTime = this.myTime - TimeSpan.FromMinutes( 1.0 );
				// Stepping back across seriesRight lands exactly on it. Example: seriesRight
				// 10:41:30, prev 10:42:00 gives 10:41:00 < 10:41:30 < 10:42:00, so time becomes
				// 10:41:30 on the last tick.
				if( this.myTime < this.mySeriesRight && this.mySeriesRight < prev ) {
					if( myIterator == null || this.mySeriesRight != myIterator.Time )
						this.myIterator = myTimeSeries.GetSmallerOrEqualIterator( this.mySeriesRight );

					DebugHelpers.Assert( this.myIterator.Time == this.mySeriesRight );
					this.myTime = this.mySeriesRight;
				}
			}
		}

		public DateTime Time {
			get {
				Param.Check( this.myIteratorVersion.Version == this.myVersion );
				return this.myTime;
			}
		}

		public TimeIterator MakeCopy() {
			Param.Check( this.myIteratorVersion.Version == this.myVersion );
			// Rebuilding through the constructor reattaches a tick iterator when the current time
			// lies inside the range.
			return new ESignalTimeSeries.TickTimeIterator( this.myTimeSeries, mySeriesLeft, mySeriesRight, this.myTime, this.myIteratorVersion );
		}
	}// TickTimeIterator
	#endregion

	#region IntradayTimeIterator ================================================================

	private partial class IntradayTimeIterator : TimeIterator
	{
		private ESignalTimeSeries myTimeSeries;
		private int myIntradayMinutes;
		private CanonicalSession[] myStdSessions = null;
		private CanonicalSession[] myStdExtendedSessions = null;
		private CanonicalSession[] myDstExtendedSessions = null;
		unsafe private DSTHelper* myDstHelper;
		private HolidayChecker myHolidayChecker;

		private bool myExtendSessions;
		private TimeSpan myTimeZoneOffset;

		/// <summary>
		/// The next five fields hold grid state: the index into myStdSessions, the bar slot inside
		/// that session, the session's start time, its slot count, and the minute offset that
		/// IncrementSession and DecrementSession subtract from the start time before calling
		/// SetSessionInfo.
		/// </summary>
		private int mySession;
		private int mySessionPosition;
		private DateTime mySessionBeginning;
		private int mySessionLength;
		private int mySessionBeginningMinute;

		private DateTime myTime;
		private DateTime mySeriesLeft, mySeriesRight;

		private TimeSeriesIterator myIterator;

		unsafe public IntradayTimeIterator( ESignalTimeSeries timeSeries, int intradayMinutes,
			CanonicalSession[] stdSessions, DSTHelper* dstHelper, TimeSpan timeZoneOffset,
			DateTime t, HolidayChecker holidayChecker, bool extendSessions,
			CanonicalSession[] extendedStdSessions, CanonicalSession[] extendedDstSessions,
			DateTime seriesLeft, DateTime seriesRight )
		{
			myTimeSeries = timeSeries;
			myIntradayMinutes = intradayMinutes;
			mySeriesLeft = seriesLeft;
			mySeriesRight = seriesRight;

			myTimeZoneOffset = timeZoneOffset;
			myHolidayChecker = holidayChecker;
			myExtendSessions = extendSessions;

			myStdSessions = stdSessions;
			myStdExtendedSessions = extendedStdSessions;
			myDstExtendedSessions = extendedDstSessions;
			myDstHelper = dstHelper;

			myTime = t;

			// In gapless mode inside the inclusive range, the iterator snaps to the bar at or
			// before t. Otherwise it places itself on the session grid.
			if( myTimeSeries.GaplessIntraday && mySeriesLeft <= myTime && myTime <= mySeriesRight ) {
				myIterator = myTimeSeries.GetSmallerOrEqualIterator( myTime );

				this.myTime = myIterator.Time;

				DebugHelpers.Assert( !myIterator.IsAtHead() );
			}
			else {
				myIterator = null;
				this.InternalSetToSmallerOrEqualTime( t );

				// Grid time is the session start plus slot times bar length. Example: 5-minute
				// bars, session start 09:30, slot 3 gives 09:45.
				TimeSpan offset = TimeSpan.FromMinutes( mySessionPosition * myIntradayMinutes );
				DateTime internalTime = this.mySessionBeginning + offset;

				this.myTime = internalTime;
			}
		} // ctor

		public void Increment() {
			// When stepping forward from the right edge in gapless mode, the session position is
			// rebuilt from the current time and the bar iterator is dropped, so later steps
			// continue on the grid.
			if( myTimeSeries.GaplessIntraday && myTime >= mySeriesRight && myIterator != null) {
				this.InternalSetToSmallerOrEqualTime( myTime );
				myIterator = null;
			}

			// Inside the half-open range the iterator follows bars; one is created lazily when
			// entering from the left.
			if( myTimeSeries.GaplessIntraday && mySeriesLeft <= myTime && myTime < mySeriesRight) {
				if( myTime >= mySeriesLeft && myIterator == null ) {
					myIterator = myTimeSeries.GetSmallerOrEqualIterator( myTime );
				}

				this.myIterator.Increment();
				DateTime newTime = myIterator.Time;

				this.myTime = newTime;
			}
			else {
				// Past the last slot the iterator moves to later sessions until
				// IsCurrentSessionTraded accepts one, then restarts at slot 0. Example: 78 slots,
				// slot 77 becomes 78, which equals the length and triggers a session change.
				this.mySessionPosition++;
				if( mySessionPosition == mySessionLength ) {
					do {
						IncrementSession();
					}
					while( !IsCurrentSessionTraded() );

					mySessionPosition = 0;
				}

				TimeSpan offset = TimeSpan.FromMinutes( myIntradayMinutes * mySessionPosition );
				DateTime internalTime = this.mySessionBeginning + offset;

				this.myTime = internalTime;
			} // else
		}

		public void Decrement() {
			// Mirror of Increment. The range test that follows includes seriesRight, so a step
			// back from the right edge walks bars.
			if( myTimeSeries.GaplessIntraday && myTime <= mySeriesLeft && myIterator != null) {
				this.InternalSetToSmallerOrEqualTime( myTime );
				myIterator = null;
			}

			if( myTimeSeries.GaplessIntraday && mySeriesLeft <= myTime && myTime <= mySeriesRight) {
				if( myTime <= mySeriesRight && myIterator == null ) {
					myIterator = myTimeSeries.GetSmallerOrEqualIterator( myTime );
				}

				myIterator.Decrement();
				DateTime newTime = myIterator.Time;

				myTime = newTime;
			}
			else {
				this.mySessionPosition--;
				// Before slot 0 the iterator moves to earlier traded sessions and lands on the
				// last slot of the new one.
				if( this.mySessionPosition < 0 ) {
					do {
						DecrementSession();
					}
					while( !IsCurrentSessionTraded() );

					this.mySessionPosition = this.mySessionLength - 1;
				}

				TimeSpan offset = TimeSpan.FromMinutes( myIntradayMinutes * mySessionPosition );
				DateTime internalTime = this.mySessionBeginning + offset;

				this.myTime = internalTime;
			}
		}

		public DateTime Time {
			get { return myTime; }
		}

		unsafe public TimeIterator MakeCopy() {
			DateTime t = Time;
			// The copy is rebuilt from the current time, so grid or bar position is recomputed
			// rather than copied field by field.
			ESignalTimeSeries.IntradayTimeIterator iti = new ESignalTimeSeries.IntradayTimeIterator( this.myTimeSeries, this.myIntradayMinutes,
				this.myStdSessions, this.myDstHelper, this.myTimeZoneOffset,
				t, this.myHolidayChecker, this.myExtendSessions,
				this.myStdExtendedSessions, this.myDstExtendedSessions,
				this.mySeriesLeft, this.mySeriesRight );

			return iti;
		}

		#region routines for keeping internal time ================================================================
		private DateTime GetInternalTime() {
			TimeSpan offset = TimeSpan.FromMinutes( this.myIntradayMinutes * this.mySessionPosition );
			DateTime internalTime = this.mySessionBeginning + offset;

			return internalTime;
		}

		private void IncrementSession() {
			// Wraps modulo the session count; wrapping to 0 means a new week, so seven days are
			// added. Example: 5 sessions, index 4 becomes 0.
			this.mySession = (this.mySession + 1) % this.myStdSessions.Length;

			DateTime sessionStart = this.mySessionBeginning - TimeSpan.FromMinutes( this.mySessionBeginningMinute );

			if( this.mySession == 0 ) {
				// apparently we went to the next week; adjust
				sessionStart += new TimeSpan( 7, 0, 0, 0 );
			}

			SetSessionInfo( sessionStart );
		} //  IncrementSession

		private void DecrementSession() {
			int l = this.myStdSessions.Length;
			// Adding l avoids a negative modulo. Example: l=5 and index 0 gives (5+0-1)%5=4, and a
			// week is subtracted.
			this.mySession = (l + this.mySession - 1) % l;

			DateTime sessionStart = this.mySessionBeginning - TimeSpan.FromMinutes( this.mySessionBeginningMinute );

			if( this.mySession == this.myStdSessions.Length - 1 ) {
				// apparently we went to the previous week; adjust
				sessionStart -= new TimeSpan( 7, 0, 0, 0 );
			}

			SetSessionInfo( sessionStart );
		} // DecrementSession

		/// <summary>
		/// Counts from Sunday 00:00 because DayOfWeek.Sunday is 0. Example: Monday 09:30 gives 30 +
		/// (9 + 24) * 60 = 2010.
		/// </summary>
		private int GetMinuteInsideWeek( DateTime t ) {
			return (t.Minute + (t.Hour + (int) t.DayOfWeek * 24) * 60);
		}
		#endregion
	} // IntradayTimeIterator
	#endregion

	#region DailyTimeIterator ================================================================

	/// <summary>
	/// Inside the series range, steps through the precomputed dates cache by index; outside it, a
	/// DayTraverser walks Monday to Friday skipping holidays.
	/// </summary>
	private class DailyTimeIterator : TimeIterator
	{
		private ESignalTimeSeries myTimeSeries;
		private MyHolidayChecker myHolidayChecker;
		private DayTraverser myDayTraverser;
		private DateTime myTime;
		private DateTime mySeriesLeft;
		private DateTime mySeriesRight;
		private DateTime[] myDatesCache;
		private int myIndex;

		public DailyTimeIterator( ESignalTimeSeries timeSeries, DateTime t, MyHolidayChecker holidayChecker,
			DateTime seriesLeft, DateTime seriesRight, DateTime[] datesCache )
		{
			this.myTimeSeries = timeSeries;
			this.mySeriesLeft = seriesLeft;
			this.mySeriesRight = seriesRight;
			this.myHolidayChecker = holidayChecker;
			this.myDayTraverser = new DayTraverser( DayOfWeek.Monday, DayOfWeek.Friday, holidayChecker );
			this.myDatesCache = datesCache;

			// Only the date part of t is used.
			this.InternalSetToSmallerOrEqualTime( new DateTime( t.Year, t.Month, t.Day ) );
		} // ctor

		public void Increment() {
			Debug.Assert( this.myDatesCache != null );

			int wd = 0;

			if( this.myTime < this.mySeriesLeft ) {
				this.myDayTraverser.Increment( ref this.myTime, ref wd );

				// Entering the range snaps to seriesLeft at index 0, which matches
				// ComputeDailyDatesCache always adding seriesLeft first.
				if( this.myTime >= this.mySeriesLeft ) {
					this.myIndex = 0;
					this.myTime = this.mySeriesLeft;
				}
			}
			else if( this.myTime == this.mySeriesRight ) {
				// At the right edge the time is first re-anchored onto the weekday grid, then
				// stepped forward off the cache.
				this.myDayTraverser.SetToSmallerOrEqualTime( out this.myTime, this.myTime );
				this.myDayTraverser.Increment( ref this.myTime, ref wd );
			}
			else if( this.myTime > this.mySeriesRight ) {
				this.myDayTraverser.Increment( ref this.myTime, ref wd );
			}
			else {
				// Inside the range the next cached date is used, which may include bar dates the
				// weekday grid skips.
				int idx = ++this.myIndex;
				this.myTime = this.myDatesCache[idx];
			}
		}

		public void Decrement() {
			Debug.Assert( this.myDatesCache != null );

			int wd = 0;

			if( this.myTime > this.mySeriesRight ) {
				this.myDayTraverser.Decrement( ref this.myTime, ref wd );

				if( this.myTime <= this.mySeriesRight ) {
					this.myIndex = this.myDatesCache.Length - 1;
					this.myTime = this.mySeriesRight;
				}
			}
			else if( this.myTime == this.mySeriesLeft ) {
				// At the left edge the time is re-anchored onto the weekday grid; if that gives
				// seriesLeft itself, one more weekday step back leaves the range.
				this.myDayTraverser.SetToSmallerOrEqualTime( out this.myTime, this.myTime );

				if( this.myTime == this.mySeriesLeft )
					this.myDayTraverser.Decrement( ref this.myTime, ref wd );
			}
			else if( this.myTime < this.mySeriesLeft ) {
				this.myDayTraverser.Decrement( ref this.myTime, ref wd );
			}
			else {
				int idx = --this.myIndex;
				this.myTime = this.myDatesCache[idx];
			}
		} // Decrement

		public DateTime Time {
			get { return this.myTime; }
		}

		public TimeIterator MakeCopy() {
			DateTime t = Time;
			TimeIterator ti;
			ti = new ESignalTimeSeries.DailyTimeIterator( this.myTimeSeries, t, this.myHolidayChecker, this.mySeriesLeft, this.mySeriesRight, this.myDatesCache );

			return ti;
		}

		/// <summary>
		/// Outside the range the traverser finds the weekday at or before the reference; the cache
		/// is searched only if that weekday falls inside the range. Inside the range a binary
		/// search gives the exact date or a neighbour of the insertion point.
		/// </summary>
		private void InternalSetToSmallerOrEqualTime( DateTime reference ) {
			if( reference < this.mySeriesLeft || reference > this.mySeriesRight ) {
				myDayTraverser.SetToSmallerOrEqualTime( out this.myTime, reference );
				if( this.myTime >= this.mySeriesLeft && this.myTime <= this.mySeriesRight )
					reference = this.myTime;
				else
					return;
			}

			// do a binary search
			int l = 0, r = this.myDatesCache.Length, m;
			DateTime t;

			while( l < r ) {
				m = (l + r) / 2;
				t = this.myDatesCache[m];

				if( reference < t ) r = m;
				else if( reference > t ) l = m + 1;
				else  {
					this.myIndex = m;
					this.myTime = t;
					return;
				}
			}

			// After the loop l is the insertion point; a reference greater than the date there
			// selects l, otherwise l-1, the date before it.
			if( reference > this.myDatesCache[l] )
				this.myIndex = l;
			else
				this.myIndex = l - 1;

			this.myTime = this.myDatesCache[this.myIndex];
		} // InternalSetToSmallerOrEqualTime
	} // DailyTimeIterator
	#endregion

	/// <summary>
	/// The numeric order goes from no data through fetching and stable to expanding and error; the
	/// code below compares only for equality.
	/// </summary>
	private enum QueryState { Error = 4, Expanding = 3, Stable = 2, FetchingInitial = 1, NoData = 0 };

	/// <summary>
	/// Shared by every instance. StartThrottler uses it as a timer period of 1000/value ms; for
	/// example, 4 gives 250 ms.
	/// </summary>
	public static int GetGlobalUpdatesPerSecond() {
		return ESignalTimeSeries.ourUpsValue;
	}

	public static void SetGlobalUpdatesPerSecond( int val ) {
		ESignalTimeSeries.ourUpsValue = val;
	} // SetGlobalUpdatesPerSecond

	public override Aggregation GetAggregation() {
		return this.myAggregation;
	}

	public delegate void TicUpdateAsyncDelegate( DateTime t );

	public string TimeTemplate {
		get { return this.myTimeTemplate; }
	}

	public SymbolName Symbol {
		get { return this.mySymbolName; }
	}

	public bool ExtendSessions {
		get { return this.myExtendSessions; }
	}

	public bool IsThrottled {
		get { return this.myIsThrottled; }
	}

	public TimeSeriesFilter FilterData {
		get { return myFilter; }
	}

	/// <summary>
	/// Fills the extended session caches ahead of time, the standard ones first.
	/// </summary>
	public void CacheSessions() {
		GetStdExtendedSessionsInternal();
		GetDstExtendedSessionsInternal();
	} // CacheSessions

	#region implements RefCountedObject -----------------------------------------------------------

	public override object GetIdentity() { return this; }

	/// <summary>
	/// Only a release that would end the last reference is deferred; the posted
	/// InternalDecrementRefCount then lowers the count through the base class on the queue's
	/// thread.
	/// </summary>
	public override void DecrementRefCount() {
		if( this.RefCount > 1 )
			base.DecrementRefCount();
		else {
			// this is inherently racy, but we'll live with it
			MessageQueuePoster.Post( new VoidFunction( InternalDecrementRefCount ) );
		}
	} // DecrementRefCount

	public void InternalDecrementRefCount() {
		base.DecrementRefCount();
	} // InternalDecrementRefCount
	#endregion

	#region implements Timeline -----------------------------------------------------------
	/// <summary>
	/// Only intraday series have a first time. Forex uses the local midnight of LastTime's day
	/// converted back to UTC. Other series look back 24 hours from LastTime and move forward to the
	/// nearest session start within a day.
	/// </summary>
	public override DateTime FirstTime {
		get {
			if( this.myAggregation.AggregationType == AggregationType.Intraday ) {
				DateTime now = LastTime;

				if( this.myIsForex ) {
					DateTime localNow = now.ToLocalTime();
					return localNow.Date.ToUniversalTime();
				}

				TimeSpan oneDay = TimeSpan.FromDays( 1.0 );
				DateTime now24 = now.Subtract( oneDay );

				CanonicalSession[] canonicalSessions = GetStdSessionsInternal();

				if( null == canonicalSessions || 0 == canonicalSessions.Length ) {
					return now24;
				}

				int n = (int) now24.DayOfWeek;

				n *= 24;
				int n2 = now24.Hour + n;

				n2 *= 60;
				// now24's minute of the week, counted from Sunday 00:00. Example: Tuesday
				// 14:00 gives 2*1440 + 840 = 3720.
				int minuteOfWeek = now24.Minute + n2;

				// Starting guess: the distance to the first session of next week, reset to 0 when
				// more than a day away. Example with Mon–Fri sessions at 09:30 (2010, 3450, 4890,
				// 6330, 7770) and now24 Tue 14:00 (3720): 2010 + 10080 - 3720 = 8370, so the guess
				// becomes 0.
				int d = canonicalSessions[0].StartingMinuteOfWeek + (7 * 24 * 60 - minuteOfWeek);

				if( d > 24 * 60 ) d = 0;

				int candidate = d;

				int i;
				// Scans sessions from the last one back while they start at or after now24,
				// keeping the earliest distance within a day. Same example: 7770 and 6330 are too
				// far; 4890 - 3720 = 1170 is kept; 3450 ends the scan, so the result is Wed 09:30.
				for( i = canonicalSessions.Length - 1; i >= 0 && canonicalSessions[i].StartingMinuteOfWeek >= minuteOfWeek; --i ) {
					d = canonicalSessions[i].StartingMinuteOfWeek - minuteOfWeek;
					if( d <= 24 * 60 ) {
						candidate = d;
					}
				}

				// CAVEAT: wrap around, also, wrap it around only starting with candidate index 0
				d = canonicalSessions[0].StartingMinuteOfWeek - minuteOfWeek;

				if( d >= 0 ) {
					d = canonicalSessions[canonicalSessions.Length - 1].StartingMinuteOfWeek + (-7 * 24 * 60 - minuteOfWeek);

					if( d < 24 * 60 && 0 <= d ) {
						candidate = d;
					}

				}


				return now24.AddMinutes( candidate );

			}
			else
				return DateTime.MinValue;
		}
	}

	public override bool HasFirstTime {
		get { return (this.myAggregation.AggregationType == AggregationType.Intraday); }
	}

	#endregion

	#region implements TimeSeries interface -----------------------------------------------------------

	/// <summary>
	/// Reading fields also starts the lazy download; the forex flag is passed as includeQuotes, so
	/// a non-forex tick series gets the trades-only list.
	/// </summary>
	public override TimeSeriesField[] Fields {
		get {
			Param.Check( this.GetRefCount() > 0 );
			InitDataDownloadIfNecessary();

			return GetFieldsFor( this.myAggregation, this.myIsForex );
		}
	}

	public override TimeSeriesField DefaultField {
		get {
			Param.Check( this.GetRefCount() > 0 );
			InitDataDownloadIfNecessary();

			return GetDefaultFieldFor( this.myAggregation );
		}
	}
	#endregion

	#region expiry stuff ================================================================
	#region underlying syntetic series expiry ================================================================
	/// <summary>
	/// A series without an expiry tester never counts as expired.
	/// </summary>
	public override bool Expired {
		get {
			ESignalExpiryTester et = this.myExpiryTester;
			if( et == null ) return false;

			return et.IsExpired;
		}
	}

	/// <summary>
	/// Refreshes both bar consumers and timeline consumers over the full range, since expiry can
	/// change both the data and the time axis.
	/// </summary>
	public void OnExpiredChanged() {
		FireEverythingChanged( DateTime.MinValue, DateTime.MaxValue );
		this.myTimelineIteratorVersion.IncrementVersion();

		if( this.TimelineChanged != null )
			this.TimelineChanged( this, DateTime.MinValue, DateTime.MaxValue );
	} // OnExpiredChanged
	#endregion

	/// <summary>
	/// Bate series have no default field.
	/// </summary>
	public static TimeSeriesField GetDefaultFieldFor( Aggregation ag ) {
		if( ag.AggregationType == AggregationType.Tick )
			return StandardFields.Price;
		else if( ag.AggregationType == AggregationType.Bate )
			return StandardFields.None;
		else
			return StandardFields.Close;
	}

	public static TimeSeriesField[] GetFieldsFor( Aggregation ag ) {
		if( ag.AggregationType == AggregationType.Tick )
			return TICK_FIELD_STORAGE;
		else if( ag.AggregationType == AggregationType.Bate )
			return BATE_FIELD_STORAGE;
		else if( ag.AggregationType == AggregationType.Intraday || ag.AggregationType == AggregationType.TickBar )
			return INTRADAY_FIELD_STORAGE;
		else
			return DAILY_WEEKLY_MONTHLY_FIELD_STORAGE;
	}

	/// <summary>
	/// Only tick series depend on includeQuotes; the trades-only list drops the bid and ask fields
	/// but keeps the Null marker at the end.
	/// </summary>
	public static TimeSeriesField[] GetFieldsFor( Aggregation ag, bool includeQuotes ) {
		if( ag.AggregationType == AggregationType.Tick && !includeQuotes )
			return TICK_TRADESONLY_FIELD_STORAGE;

		return GetFieldsFor( ag );
	}
	#endregion

	#region field storage ================================================================
	private static TimeSeriesField[] DAILY_WEEKLY_MONTHLY_FIELD_STORAGE = {
		StandardFields.Open,
		StandardFields.High, 
		StandardFields.Low, 
		StandardFields.Close, 
		StandardFields.Volume, 
		StandardFields.OpenInterest };

	private static TimeSeriesField[] INTRADAY_FIELD_STORAGE = {
		StandardFields.Open,
		StandardFields.High, 
		StandardFields.Low, 
		StandardFields.Close, 
		StandardFields.Volume,
		ESeriesFields.UpDown,
		ESeriesFields.UpTicks,
		ESeriesFields.DownTicks,
		ESeriesFields.NeutralVolume,
		ESeriesFields.UpVolume,
		ESeriesFields.DownVolume,
		ESeriesFields.UpTimeVolume,
		ESeriesFields.DownTimeVolume,
		ESeriesFields.UpChangeFromPreviousClose,
		ESeriesFields.DownChangeFromPreviousClose};

	private static TimeSeriesField[] TICK_FIELD_STORAGE = {
		StandardFields.Size, 
		StandardFields.Price,  
		StandardFields.Volume, 
		ESeriesFields.Type, 
		ESeriesFields.Bid, 
		ESeriesFields.BidSize, 
		ESeriesFields.Ask, 
		ESeriesFields.AskSize, 
		ESeriesFields.Mmid, 
		// CAVEAT: if you rearrange the fields before Null, update GetFieldsFor function

		ESeriesFields.Null
		};

	private static TimeSeriesField[] TICK_TRADESONLY_FIELD_STORAGE = {
		StandardFields.Size, 
		StandardFields.Price,  
		StandardFields.Volume, 
		ESeriesFields.Type, 
		ESeriesFields.Mmid, 
		ESeriesFields.Null
		};

	private static TimeSeriesField[] BATE_FIELD_STORAGE = {
		ESeriesFields.Bid,
		ESeriesFields.BidSize,
		ESeriesFields.Ask,
		ESeriesFields.AskSize };

	#endregion

	#region time_t <-> DateTime translation ================================================================
	
	/// <summary>
	/// The Unix epoch with unspecified kind; time_t values are treated as plain seconds from it,
	/// without time zone conversion.
	/// </summary>
	private static DateTime ourBaseTime = new DateTime( 1970, 1, 1, 0, 0, 0 );

	public static DateTime FromTimeT( int t ) {
		TimeSpan offset = TimeSpan.FromSeconds( t );
		return ourBaseTime + offset;
	} // FromTimeT

	/// <summary>
	/// Monthly and longer aggregations truncate to the first day of the month at midnight; for
	/// example, a mid-March value becomes March 1 for Quarterly as well. All other aggregations
	/// return the raw time.
	/// </summary>
	public static DateTime FromTimeT( int t, AggregationType ag ) {
		TimeSpan offset = TimeSpan.FromSeconds( t );
		DateTime d1 = ourBaseTime + offset;

		switch( ag ) {
			default:
                    break;
			case AggregationType.Monthly:
                    d1 = new DateTime( d1.Year, d1.Month, 1 );
                    break;
			case AggregationType.Quarterly:
                    d1 = new DateTime( d1.Year, d1.Month, 1 );
                    break;
			case AggregationType.Semiannual:
                    d1 = new DateTime( d1.Year, d1.Month, 1 );
                    break;
			case AggregationType.Annual:
                    d1 = new DateTime( d1.Year, d1.Month, 1 );
                    break;
		} // conver to our time

		return d1;
	} // FromTimeT

	public static DateTime FromTimeT( int t, Aggregation ag ) {
		return FromTimeT( t, ag.AggregationType );
	}

	/// <summary>
	/// Years outside 1970–2037 map to 0, the epoch itself; the upper bound keeps the seconds count
	/// within int range.
	/// </summary>
	public static int ToTimeT( DateTime t ) {
		if( t.Year >= 1970 && t.Year < 2038 ) {
			TimeSpan offset = t - ourBaseTime;

			return (int) offset.TotalSeconds;
		}
		else {
			return 0;
		}
	} // ToTimeT

	/// <summary>
	/// A round trip that normalizes a time_t for the aggregation, for example snapping a monthly
	/// value to the first of the month.
	/// </summary>
	public static int AdjustTimeT( int t, AggregationType ag ) {
		return ToTimeT( FromTimeT( t, ag ) );
	} // AdjustTimeT
	#endregion

	#region bar request stuff ================================================================

	/// <summary>
	/// -1 is a floor: index 0 becomes -1 and requests an expansion, and -1 is returned unchanged
	/// without requesting again.
	/// </summary>
	public int DecrementBarIndex( int index ) {
		if( index > -1 ) {
			--index;
			if( index == -1 )
				this.ExpandRequested();

			return index;
		}

		return index;
	}
	#endregion

	#region global access to internals ================================================================
	internal unsafe void SetEManager( EManager* eManager ) { this.myEManager = eManager; }

	internal bool GaplessIntraday {
		get { return this.myGaplessIntraday; }
	}

	/// <summary>
	/// A repeated value does nothing. Bar consumers are always refreshed, but the timeline only
	/// changes for intraday series, since only their iterators use the gapless flag.
	/// </summary>
	internal void SetGapless( bool newValue ) {
		if( this.myGaplessIntraday != newValue ) {
			this.myGaplessIntraday = newValue;

			this.FireEverythingChanged( DateTime.MinValue, DateTime.MaxValue );

			if( this.myAggregation.AggregationType == AggregationType.Intraday ) {
				this.myTimelineIteratorVersion.IncrementVersion();

				if( this.TimelineChanged != null )
					this.TimelineChanged( this, DateTime.MinValue, DateTime.MaxValue );
			}
		}
	} // SetGapless

	internal bool UseCloseOnly {
		get { return this.myUseCloseOnly; }
	}

	/// <summary>
	/// Changing how bars are read refreshes all consumers over the full range; setting the same
	/// value fires nothing.
	/// </summary>
	internal void SetUseCloseOnly( bool newValue ) {
		if( this.myUseCloseOnly != newValue ) {
			this.myUseCloseOnly = newValue;
			FireEverythingChanged( DateTime.MinValue, DateTime.MaxValue );
		}
	}

	internal bool FixSettleRange {
		get { return this.myFixSettleRange; }
	}

	internal void SetFixSettleRange( bool newValue ) {
		if( this.myFixSettleRange != newValue ) {
			this.myFixSettleRange = newValue;
			FireEverythingChanged( DateTime.MinValue, DateTime.MaxValue );
		}
	}

	internal bool ShiftVolume {
		get { return this.myShiftVolume; }
	}

	internal bool ShiftOpenInterest {
		get { return this.myShiftOpenInterest; }
	}

	internal bool IsContinuation {
		get { return this.myIsContinuation; }
	}

	/// <summary>
	/// Keeps the smallest index seen, with 0 meaning unset. Example: 0 then Touch(40) gives 40;
	/// Touch(55) keeps 40; Touch(12) gives 12.
	/// </summary>
	internal void Touch( int barPos ) {
		int i = this.myLastTouchedBarIndex;
		if( barPos < i || i == 0 ) {
			this.myLastTouchedBarIndex = barPos;
		}
	}

	/// <summary>
	/// Adds diff to the recorded index; a diff of zero is skipped.
	/// </summary>
	internal void ShiftTouchedIndices( int diff ) {
		if( 0 != diff ) {
			this.myLastTouchedBarIndex += diff;
		}
	}

	/// <summary>
	/// Intraday maps to its positive minute count, and every other aggregation maps to a fixed
	/// negative code. An unknown type asserts in debug builds and falls back to -1, the same code
	/// as Daily.
	/// </summary>
	internal static int AggregationToEManagerInterval( Aggregation ag ) {
		switch( ag.AggregationType ) {
			case AggregationType.TickBar:
				switch( ag.TickBarType ) {
					case BarType.Volume:
						return -100;

					case BarType.Ticks:
						return -101;

					case BarType.Stransaction:
						return -102;

					case BarType.DynamicTen:
						return -103;

					default:
						DebugHelpers.Assert( false );
						return -1;
				}
			case AggregationType.Intraday:
				return ag.IntradayMinutes;

			case AggregationType.Daily:
				return -1;

			case AggregationType.Weekly:
				return -2;

			case AggregationType.Monthly:
				return -3;

			case AggregationType.Quarterly:
				return -10;

			case AggregationType.Semiannual:
				return -11;

			case AggregationType.Annual:
				return -12;
            default:
                    DebugHelpers.Assert( false );
                    break;
		}

		return -1;
	} // AggregationToEManagerInterval
	#endregion

	#region private implementation details ================================================================
	/// <summary>
	/// Fires LastTimeChanged first, and only when LastTime moved. A series with a tic set then
	/// bumps the timeline version and reports the full range, ignoring from and to; a bar-only
	/// series bumps the series version and reports from..to with all fields.
	/// </summary>
	private unsafe void FireEverythingChanged( DateTime from, DateTime to ) {
		DebugHelpers.Assert( MessageQueuePoster.IsPostingThread );

		DateTime newTime = this.LastTime;

		if( this.myLastKnownLastTime != newTime ) {
			this.myLastKnownLastTime = this.LastTime;
			if( null != this.LastTimeChanged )
				this.LastTimeChanged( this );
		}

		if( null != this.myTicSet ) {
			this.myTimelineIteratorVersion.IncrementVersion();

			if( this.TimelineChanged != null )
				TimelineChanged( this, DateTime.MinValue, DateTime.MaxValue );
		}
		else {
			this.myTimeSeriesIteratorVersion.IncrementVersion();

			if( null != this.BarsInRangeChanged )
				this.BarsInRangeChanged( this, from, to, StandardFields.All );
		}
	} // FireEverythingChanged

	/// <summary>
	/// Posts the initial download at most once, and only while no data has been requested.
	/// </summary>
	private void InitDataDownloadIfNecessary() {
		if( !this.myDownloadDataPosted && QueryState.NoData == this.myQueryState ) {
			this.myDownloadDataPosted = true;
			MessageQueuePoster.Post( new VoidFunction( this.InitDataDownloadIfNecessaryLater ) );
		}
	} // InitDataDownloadIfNecessary

	/// <summary>
	/// Expansion is posted only from Stable, with no post pending, and while the source still has
	/// data.
	/// </summary>
	private void InitExpandIfPossible() {
		if( !this.myDownloadDataPosted && QueryState.Stable == this.myQueryState && !this.myIsDataSourceExhausted ) {
			this.myDownloadDataPosted = true;
			MessageQueuePoster.Post( new VoidFunction( this.InitExpandIfPosibleLater ) );
		}
	} // InitExpandIfPossible

	private void ExpandRequested() {
		this.InitExpandIfPossible();
	} // ExpandRequested

	/// <summary>
	/// Merges the Monday–Friday calendar with actual bar times from seriesLeft onward into one
	/// sorted list, starting at seriesLeft and ending at the first value at or after seriesRight.
	/// Returns null when either bound is MinValue, and a single entry when seriesLeft is not below
	/// seriesRight.
	/// </summary>
	private DateTime[] ComputeDailyDatesCache( DateTime seriesLeft, DateTime seriesRight, MyHolidayChecker holidayChecker ) {
		if( seriesLeft != DateTime.MinValue && seriesRight != DateTime.MinValue ) {
			DayTraverser dt = new DayTraverser( DayOfWeek.Monday, DayOfWeek.Friday, holidayChecker );
			ArrayList tmp = new ArrayList();

			DateTime t;
			int wd = 0;
			dt.SetToSmallerOrEqualTime( out t, seriesLeft );

			// Moves the weekday cursor t to the first trading weekday at or after seriesLeft.
			if( t < seriesLeft ) {
				while( t < seriesLeft ) {
					dt.Increment( ref t, ref wd );
				}
			}

			TimeSeriesIterator smallerIt = this.GetSmallerOrEqualIterator( seriesLeft );

			DateTime current = seriesLeft;

			if( seriesLeft < seriesRight ) {
				do {
					tmp.Add( current );

					if( current == smallerIt.Time ) {
						// we are at a day when we are holiday; no bar here

						if( t > smallerIt.Time )
							dt.Increment( ref t, ref wd );

						smallerIt.Increment();

						if( t > smallerIt.Time )
							dt.Increment( ref t, ref wd );

					}
					else {
						// we really are holiday

						if( smallerIt.Time < t )
							smallerIt.Increment();

						dt.Increment( ref t, ref wd );
						if( smallerIt.Time < t )
							smallerIt.Increment();
					}

					// The next entry is the earlier of the next bar time and the next weekday, so
					// dates with bars and dates without bars both appear.
					if( smallerIt.Time <= t )
						current = smallerIt.Time;
					else
						current = t;
				}
				while( current < seriesRight );
			}

			tmp.Add( current );

			return tmp.ToArray( typeof( DateTime ) ) as DateTime[];
		}
		else {
			return null;
		}
	} // computeDailyDatesCache
	#endregion

	#region Throttling support ================================================================

	private bool myIsThrottled;
	private bool myThrottlerStarted;
	private static int ourUpsValue;
	private CommonTimer myUpdateTimer;
	private DateTime myUpdateBarTime;
	private DateTime myUpdateTickTime;
	private bool myHasPendingUpdate;

	/// <summary>
	/// Restarting the timer makes a new global rate take effect on a running throttler.
	/// </summary>
	public void UpdatesPerSecondChanged() {
		if( this.myThrottlerStarted ) {
			this.StopThrottler();
			this.StartThrottler();
		}
	}

	private void StartThrottler() {
		if( !this.myThrottlerStarted ) {
			// Pending bar and tick times are reset to MinValue each time the throttler starts.
			myUpdateTimer = new CommonTimer( 1000 / ourUpsValue, new EventHandler( OnUpdateTimer ) );
			myUpdateBarTime = DateTime.MinValue;
			myUpdateTickTime = DateTime.MinValue;
			myUpdateTimer.Start();

			myThrottlerStarted = true;
		}
	}

	private void StopThrottler() {
		if( this.myThrottlerStarted ) {
			if( myUpdateTimer != null ) {
				myUpdateTimer.Stop();
				myUpdateTimer.Dispose();
				myUpdateTimer = null;
			}

			myThrottlerStarted = false;
		}
	} // StopThrottler

	public void OnBarBackFill() {
		OnBarBackFillFinished();
	}

	/// <summary>
	/// Because of the Conditional attribute, calls and their argument expressions are removed from
	/// builds without DEBUG.
	/// </summary>
	[Conditional( "DEBUG" )]
	public void Assert( bool b ) {
		if( !b )
			throw new Exception();
	}

	#endregion

	#region more private crap ================================================================
	/// <summary>
	/// Unthrottled series fire right away from t onward. Throttled series keep only the earliest
	/// pending time. Example: pending 10:05, then 10:03 replaces it while 10:07 is ignored.
	/// </summary>
	public void OnTicUpdateHelper( DateTime t ) {
		if( !this.IsThrottled )
			this.FireEverythingChanged( t, DateTime.MaxValue );
		else if( !this.myHasPendingUpdate ) {
			this.myHasPendingUpdate = true;
			this.myUpdateTickTime = t;
		}
		else if( t < this.myUpdateTickTime )
			this.myUpdateTickTime = t;
	}

	/// <summary>
	/// Full-range refresh, used where the caller has no narrower range to report.
	/// </summary>
	public void OnCIDFireEverythingChanged() {
		this.FireEverythingChanged( DateTime.MinValue, DateTime.MaxValue );
	} // OnCIDFireEverythingChanged
	#endregion
} // class
} // namespace
