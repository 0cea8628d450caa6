/*
 * Presents another time series restricted to a range of months of one season, passing most data,
 * status and field queries straight through to the input. The constructor takes a reference on the
 * input, caches the first and last times, and binds the ListensTo-marked handlers to the input's
 * events; dispose unbinds them and releases the reference. Iterators it hands out wrap the input's
 * iterator in a RestrictedIterator carrying the restriction season and month range. When the input
 * reports a timeline or last-time change, the cached times are recomputed before the event is
 * re-raised with this object as source.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
	public class RestrictedTimeSeries : RefCountedImpl, TimeSeries {
		private readonly TimeSeries myInput;
		/// <summary>
		/// Passed only to RestrictedIterator, while the first and last time calculations use
		/// myOriginalSeason instead.
		/// </summary>
		private readonly int myRestrictionSeason;
		private readonly int myOriginalSeason;
		private readonly int myMonthFrom;
		private readonly int myMonthTo;
		/// <summary>
		/// When set, a season boundary lying after DateTime.Now is pulled back to where the next
		/// bar would start, depending on the aggregation.
		/// </summary>
		private readonly bool myIsCurrentSeason;
		

		public RestrictedTimeSeries(TimeSeries input, int restrictionSeason, int originalSeason, int monthFrom, int monthTo, bool isCurrentSeason) {
			myInput = input;
			myRestrictionSeason = restrictionSeason;
			myOriginalSeason = originalSeason;
			myMonthFrom = monthFrom;
			myMonthTo = monthTo;
			myIsCurrentSeason = isCurrentSeason;
			// The input is queried by CalcLastTime on the next line, and dispose releases this
			// same reference.
			myInput.IncrementRefCount();
			CalcLastTime();
			// Done after the times are cached, since bound handlers recompute them when the input
			// raises events.
			EventBinder.Bind(this, typeof(RestrictedTimeSeries));
		}


		#region Timeline implementation
		private BarsInRangeChanged myBarsInRangeChanged;
		private TimelineIdentityChanged myTimelineIdentityChanged;
		private TimelineChanged myTimelineChanged;
		private LastTimeChanged myLastTimeChanged;
		private FirstTimeChanged myFirstTimeChanged;

		public DateTime LastTime {
			get {
				return myLastTime;
			}
		}

		public DateTime FirstTime {
			get {
				return myFirstTime;
			}
		}

		/// <summary>
		/// FirstTime is computed for every aggregation, but it is reported as available only for
		/// daily data.
		/// </summary>
		public bool HasFirstTime {
			get {
				return GetAggregation() == Aggregation.Daily;
			}
		}

		public TimeSeriesDataInfo GetDataInfo() {
			return myInput.GetDataInfo();
		}

		#region Overriden Timeline Members

		private DateTime myLastTime;
		private DateTime myFirstTime;
		/// <summary>
		/// Both cached values are refreshed together, so the first time is recalculated even when
		/// only the last time changed.
		/// </summary>
		private void CalcLastTime() {
			myLastTime = CalcLastTimeInternal();
			myFirstTime = CalcFirstTimeInternal();
		}


		private DateTime GetLastTimeInternalNonExpiredCase() {
			// Example with original season 2004: months 5 to 4 cross the year, so res becomes
			// 2005-05-01. Months 1 to 12 do not cross, and the December branch gives 2005-01-01.
			bool crossesYear = myMonthFrom > myMonthTo; // example: season "2004-2005" -> May 2004 - Apr.2005; number of "yearly boundaries" crossed is 1

			// `first month after last' // possibly of a -next- year
			DateTime res = myMonthTo < 12 ? new DateTime(myOriginalSeason + (crossesYear ? 1 : 0), myMonthTo + 1, 1) : new DateTime(myOriginalSeason + (crossesYear ? 1 : 0) + 1, 1, 1);

			// The current-season clamp applies only for daily, weekly and monthly aggregation.
			// Daily uses the current moment, and weekly uses the next Sunday. Monthly uses the
			// first day of the current month. Any other aggregation keeps the season boundary.
			if (myIsCurrentSeason && res.CompareTo(DateTime.Now) > 0) {
				// find the time where a _new_ (not-yet-existent) bar should start in the ORIGINAL timeline:
				Aggregation aggregation = GetAggregation();

				DateTime now = DateTime.Now;

				if (aggregation == Aggregation.Daily) {
					res = now;
				} else if (aggregation == Aggregation.Weekly) {
					res = GetNextWeekBeginning(now);
				} else if (aggregation == Aggregation.Monthly) {
					res = new DateTime(now.Year, now.Month, 1);
				}
			}

			// Snaps the candidate to the input's timeline entry at or before it, so the result is
			// a time taken from the input.
			TimeIterator timeIterator = GetSmallerOrEqualTimeIterator(res);
			return timeIterator.Time;
		}

		private DateTime GetFirstTimeInternalNonExpiredCase() {
			// The season starts on the first day of myMonthFrom in the original season's year; the
			// same current-season clamp as for the last time follows.
			DateTime res = new DateTime(myOriginalSeason, myMonthFrom, 1);

			if (myIsCurrentSeason && res.CompareTo(DateTime.Now) > 0) {
				// find the time where a _new_ (not-yet-existent) bar should start in the ORIGINAL timeline:
				Aggregation aggregation = GetAggregation();

				DateTime now = DateTime.Now;
				if (aggregation == Aggregation.Daily) {
					res = now;
				} else if (aggregation == Aggregation.Weekly) {
					res = GetNextWeekBeginning(now);
				} else if (aggregation == Aggregation.Monthly) {
					res = new DateTime(now.Year, now.Month, 1);
				}
			}

			TimeIterator timeIterator = GetSmallerOrEqualTimeIterator(res);
			return timeIterator.Time;
		}
		

		/// <summary>
		/// Returns d unchanged if it is already a Sunday and keeps its time of day. For example, a
		/// Wednesday advances four days.
		/// </summary>
		private DateTime GetNextWeekBeginning(DateTime d) {
			while (d.DayOfWeek != DayOfWeek.Sunday) {
				d = d.Add(TimeSpan.FromDays(1));
			}
			return d;
		}


		private DateTime CalcLastTimeInternal() {
			// For an expired input the result is the earlier of the computed season end and the
			// input's own LastTime, so it never runs past the input's data.
			if (myInput.Expired) {
				DateTime lastTime = GetLastTimeInternalNonExpiredCase();
				DateTime inputLastTime = myInput.LastTime;
				if (inputLastTime.CompareTo(lastTime) > 0) {
					return lastTime;
				} else {
					return inputLastTime;
				}
			} else {
				return GetLastTimeInternalNonExpiredCase();
			}
		}

		private DateTime CalcFirstTimeInternal() {
			return GetFirstTimeInternalNonExpiredCase();
		}
		#endregion

		public bool Expired {
			get {
				return myInput.Expired;
			}
		}

		/// <summary>
		/// Reverses the constructor: the handlers are unbound first, then the reference on the
		/// input is released.
		/// </summary>
		protected override void dispose() {
			EventBinder.Unbind(this, typeof(RestrictedTimeSeries));
			myInput.DecrementRefCount();
		}

		/// <summary>
		/// Each accessor reads the current delegate, builds the combined or reduced list, and
		/// installs it only if the field still holds what was read, retrying otherwise. Concurrent
		/// add and remove calls therefore do not overwrite each other. Every event in this class
		/// uses the same pattern.
		/// </summary>
		public event BarsInRangeChanged BarsInRangeChanged {
			add {
				BarsInRangeChanged p;
				BarsInRangeChanged org;
				do {
					org = this.myBarsInRangeChanged;
					p = (BarsInRangeChanged) Delegate.Combine(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myBarsInRangeChanged, p, org), org ));
			}
			remove {
				BarsInRangeChanged p;
				BarsInRangeChanged org;
				do {
					org = this.myBarsInRangeChanged;
					p = (BarsInRangeChanged) Delegate.Remove(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myBarsInRangeChanged, p, org), org ));
			}
		}
		
		public event TimelineIdentityChanged TimelineIdentityChanged {
			add {
				TimelineIdentityChanged p;
				TimelineIdentityChanged org;
				do {
					org = this.myTimelineIdentityChanged;
					p = (TimelineIdentityChanged) Delegate.Combine(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myTimelineIdentityChanged, p, org), org ));
			}
			remove {
				TimelineIdentityChanged p;
				TimelineIdentityChanged org;
				do {
					org = this.myTimelineIdentityChanged;
					p = (TimelineIdentityChanged) Delegate.Remove(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myTimelineIdentityChanged, p, org), org ));
			}
		}
		
		public event TimelineChanged TimelineChanged {
			add {
				TimelineChanged p;
				TimelineChanged org;
				do {
					org = this.myTimelineChanged;
					p = (TimelineChanged) Delegate.Combine(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myTimelineChanged, p, org), org ));
			}
			remove {
				TimelineChanged p;
				TimelineChanged org;
				do {
					org = this.myTimelineChanged;
					p = (TimelineChanged) Delegate.Remove(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myTimelineChanged, p, org), org ));
			}
		}
		
		public event LastTimeChanged LastTimeChanged {
			add {
				LastTimeChanged p;
				LastTimeChanged org;
				do {
					org = this.myLastTimeChanged;
					p = (LastTimeChanged) Delegate.Combine(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myLastTimeChanged, p, org), org ));
			}
			remove {
				LastTimeChanged p;
				LastTimeChanged org;
				do {
					org = this.myLastTimeChanged;
					p = (LastTimeChanged) Delegate.Remove(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myLastTimeChanged, p, org), org ));
			}
		}
		
		public event FirstTimeChanged FirstTimeChanged {
			add {
				FirstTimeChanged p;
				FirstTimeChanged org;
				do {
					org = this.myFirstTimeChanged;
					p = (FirstTimeChanged) Delegate.Combine(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myFirstTimeChanged, p, org), org ));
			}
			remove {
				FirstTimeChanged p;
				FirstTimeChanged org;
				do {
					org = this.myFirstTimeChanged;
					p = (FirstTimeChanged) Delegate.Remove(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myFirstTimeChanged, p, org), org ));
			}
		}
		
		/// <summary>
		/// EventBinder connects this handler to the named event of myInput. It re-raises the status
		/// change with this object as source.
		/// </summary>
		[ListensTo("myInput", "StatusChangedEvent")]
		public void OnInnerStatusChanged(StatusSource source) {
			if (myStatusChangedEvent != null) {
				myStatusChangedEvent(this);
			}
		}

		[ListensTo("myInput", "TimelineChanged")]
		public void OnTimelineChanged(Timeline source, DateTime from, DateTime to) {
			// Recomputed before forwarding so subscribers that read FirstTime or LastTime in the
			// handler see the new values.
			CalcLastTime();
			if (myTimelineChanged != null) {
				myTimelineChanged(this, from, to);
			}
		}
		[ListensTo("myInput", "BarsInRangeChanged")]
		public void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField) {
			if (myBarsInRangeChanged != null) {
				myBarsInRangeChanged(this, from, to, changedField);
			}
		}

		[ListensTo("myInput", "FieldsChanged")]
		public void OnFieldsChanged(TimeSeries source) {
			if (myFieldsChanged != null) {
				myFieldsChanged(this);
			}
		}

		[ListensTo("myInput", "TimelineIdentityChanged")]
		public void OnTimelineIdentityChanged(Timeline source) {
			if (myTimelineIdentityChanged != null) {
				myTimelineIdentityChanged(this);
			}
		}

		[ListensTo("myInput", "LastTimeChanged")]
		public void OnLastTimeChanged(Timeline source) {
			// The input's last time can move the restricted last time, for example when the input
			// is expired and its LastTime is the earlier bound.
			CalcLastTime();
			if (myLastTimeChanged != null) {
				myLastTimeChanged(this);
			}
		}

		/// <summary>
		/// First finds the input's time at or before d, then asks the input for its series iterator
		/// at that exact time and wraps it with the season restriction.
		/// </summary>
		public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d) {
			TimeIterator timeIterator = myInput.GetSmallerOrEqualTimeIterator(d);
			return new RestrictedIterator(myInput.GetSmallerOrEqualIterator(timeIterator.Time), myRestrictionSeason, myMonthFrom, myMonthTo);
		}

		/// <summary>
		/// Unlike the series iterator, this time iterator is the input's own and is not restricted
		/// to the season months.
		/// </summary>
		public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d) {
			return myInput.GetSmallerOrEqualTimeIterator(d);
		}

		public Aggregation GetAggregation() {
			return myInput.GetAggregation();
		}

		public CanonicalSession[] GetSessions() {
			return myInput.GetSessions();
		}

		/// <summary>
		/// The identity is this wrapper, not the input, so two restrictions of the same input have
		/// different identities.
		/// </summary>
		public object GetIdentity() {
			return this;
		}
		#endregion

		#region AVStatusSource

		public event StatusChanged StatusChangedEvent {
			add {
				StatusChanged p;
				StatusChanged org;
				do {
					org = this.myStatusChangedEvent;
					p = (StatusChanged) Delegate.Combine(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myStatusChangedEvent, p, org), org ));
			}
			remove {
				StatusChanged p;
				StatusChanged org;
				do {
					org = this.myStatusChangedEvent;
					p = (StatusChanged) Delegate.Remove(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myStatusChangedEvent, p, org), org ));
			}
		}
		private StatusChanged myStatusChangedEvent;
		/// <summary>
		/// Status, description and status events all come from the input; this class adds no status
		/// of its own.
		/// </summary>
		public StatusCode StatusCode {
			get {
				return myInput.StatusCode;
			}
		}

		public StatusDescription StatusDescription {
			get {
				return myInput.StatusDescription;
			}
		}
		#endregion

		#region FieldCollection
		public event FieldsChanged FieldsChanged {
			add {
				FieldsChanged p;
				FieldsChanged org;
				do {
					org = this.myFieldsChanged;
					p = (FieldsChanged) Delegate.Combine(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myFieldsChanged, p, org), org ));
			}
			remove {
				FieldsChanged p;
				FieldsChanged org;
				do {
					org = this.myFieldsChanged;
					p = (FieldsChanged) Delegate.Remove(org, value);
				} while (!Object.ReferenceEquals( System.Threading.Interlocked.CompareExchange(ref this.myFieldsChanged, p, org), org ));
			}
		}
		private FieldsChanged myFieldsChanged;

		/// <summary>
		/// Field list and default field are the input's; a restriction does not change which fields
		/// exist.
		/// </summary>
		public TimeSeriesField[] Fields {
			get {
				return myInput.Fields;
			}
		}

		public TimeSeriesField DefaultField {
			get {
				return myInput.DefaultField;
			}
		}
		#endregion
	}
}
