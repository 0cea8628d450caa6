/*
 * Presents an input time series cut down to a month-and-day window, with first and last times
 * computed from that window in the original season's calendar. The constructor stores the window,
 * takes a reference on the input, computes both bounds and then binds event handlers; dispose
 * unbinds and releases the reference. The ListensTo handlers re-raise the input's events with this
 * series as sender, and recompute the bounds before forwarding timeline and last-time changes.
 * Everything else delegates to the input, except GetSmallerOrEqualIterator, which wraps the input
 * iterator in a DailyRestrictedIterator.
 */
#region using

using System;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

#endregion
namespace DalleZo.Avalanche.Charts
{
	public class DailyRestrictedTimeSeries : RefCountedImpl, TimeSeries
	{
		private readonly TimeSeries myInput;
		private readonly int myRestrictionSeason;
		private readonly int myOriginalSeason;
		private readonly int myMonthFrom;
		private readonly int myMonthTo;
		private readonly int myDayFrom;
		private readonly int myDayTo;
		private readonly bool myIsCurrentSeason;
		private DateTime myLastTime;
		private DateTime myFirstTime;

		public DailyRestrictedTimeSeries(TimeSeries input, int restrictionSeason, int originalSeason,
		                                 int monthFrom, int dayFrom, int monthTo, int dayTo, bool isCurrentSeason)
		{
			myInput = input;
			myRestrictionSeason = restrictionSeason;
			myOriginalSeason = originalSeason;
			myMonthFrom = monthFrom;
			myDayFrom = dayFrom;
			myMonthTo = monthTo;
			myDayTo = dayTo;
			myIsCurrentSeason = isCurrentSeason;
			// This reference is balanced by DecrementRefCount in dispose.
			myInput.IncrementRefCount();
			// Must come after myInput is assigned, since the bound calculation queries the input's
			// aggregation and time iterator.
			CalcLastTime();

			EventBinder.Bind(this, typeof (DailyRestrictedTimeSeries));
		}

		public DateTime LastTime
		{
			get { return myLastTime; }
		}

		public DateTime FirstTime
		{
			get { return myFirstTime; }
		}

		public bool HasFirstTime
		{
			// Only a daily series reports a first time, although myFirstTime is always computed.
			get { return (GetAggregation() == Aggregation.Daily); }
		}

		public TimeSeriesDataInfo GetDataInfo()
		{
			return myInput.GetDataInfo();
		}

		private void CalcLastTime()
		{
			myLastTime = CalcLastTimeInternal();
			myFirstTime = CalcFirstTimeInternal();
		}

		private DateTime GetLastTimeInternalNonExpiredCase()
		{
			int timeDelta;

			// A window whose start lies after its end crosses the year boundary. For example, Nov
			// 1 to Mar 31 ends in the following year, so timeDelta is 1.
			if(myMonthFrom <= myMonthTo && (myMonthFrom != myMonthTo || myDayFrom <= myDayTo))
			{
				timeDelta = 0;	
			}
			else 
			{
				timeDelta = 1;
			}

			DateTime result;
			// The end bound is exclusive: the day after myDayTo. Feb 28 in a 28-day February rolls
			// to Mar 1, and Dec 31 rolls to Jan 1 of the next year.
			if (DateTime.DaysInMonth(myOriginalSeason + timeDelta, myMonthTo) > myDayTo)
			{
				result = new DateTime(myOriginalSeason + timeDelta, myMonthTo, myDayTo + 1);
			}
			else if (myMonthTo < 12)
			{
				result = new DateTime(myOriginalSeason + timeDelta, myMonthTo + 1, 1);
			}
			else
			{
				result = new DateTime(myOriginalSeason + timeDelta + 1, 1, 1);
			}

			// For the current season, an end still in the future is pulled back. Daily uses now,
			// weekly uses the next Sunday and monthly uses the first of this month. Other
			// aggregations keep the computed date.
			if (myIsCurrentSeason && (result.CompareTo(DateTime.Now) > 0))
			{
				Aggregation rangeAggregation = GetAggregation();
				DateTime now = DateTime.Now;

				if (rangeAggregation == Aggregation.Daily)
				{
					result = now;
				}
				else if (rangeAggregation == Aggregation.Weekly)
				{
					result = GetNextWeekBeginning(now);
				}
				else if (rangeAggregation == Aggregation.Monthly)
				{
					result = new DateTime(now.Year, now.Month, 1);
				}
			}

			// Snaps the bound to the input's latest time at or before it.
			return GetSmallerOrEqualTimeIterator(result).Time;
		}

		private DateTime GetFirstTimeInternalNonExpiredCase()
		{
			// The start always uses the original season's year, with no year-crossing shift.
			DateTime result = new DateTime(myOriginalSeason, myMonthFrom, myDayFrom);
			if (myIsCurrentSeason && (result.CompareTo(DateTime.Now) > 0))
			{
				Aggregation rangeAggregation = GetAggregation();
				DateTime now = DateTime.Now;

				if (rangeAggregation == Aggregation.Daily)
				{
					result = now;
				}
				else if (rangeAggregation == Aggregation.Weekly)
				{
					result = GetNextWeekBeginning(now);
				}
				else if (rangeAggregation == Aggregation.Monthly)
				{
					result = new DateTime(now.Year, now.Month, 1);
				}
			}

			return GetSmallerOrEqualTimeIterator(result).Time;
		}

		private DateTime GetNextWeekBeginning(DateTime d)
		{
			// A date that is already a Sunday is returned unchanged, and its time of day is kept.
			while (d.DayOfWeek != DayOfWeek.Sunday)
			{
				d = d.Add(TimeSpan.FromDays(1));
			}

			return d;
		}

		private DateTime CalcLastTimeInternal()
		{
			// An expired input caps the end at the earlier of the window end and the input's own
			// last time.
			if (myInput.Expired)
			{
				DateTime expiredTime = GetLastTimeInternalNonExpiredCase();
				DateTime innerTime = myInput.LastTime;

				if (innerTime.CompareTo(expiredTime) > 0)
				{
					return expiredTime;
				}
				else
				{
					return innerTime;
				}
			}
			return GetLastTimeInternalNonExpiredCase();
		}

		private DateTime CalcFirstTimeInternal()
		{
			return GetFirstTimeInternalNonExpiredCase();
		}

		public bool Expired
		{
			get { return myInput.Expired; }
		}


		protected override void dispose()
		{
			EventBinder.Unbind(this, typeof (DailyRestrictedTimeSeries));
			myInput.DecrementRefCount();
		}

		public event BarsInRangeChanged BarsInRangeChanged;
		public event TimelineIdentityChanged TimelineIdentityChanged;
		public event TimelineChanged TimelineChanged;
		public event LastTimeChanged LastTimeChanged;
		public event FirstTimeChanged FirstTimeChanged;
		public event StatusChanged StatusChangedEvent;
		public event FieldsChanged FieldsChanged;

		/// <summary>
		/// EventBinder wires these handlers to the named event of the myInput field, and the sender
		/// is replaced by this wrapper.
		/// </summary>
		[ListensTo("myInput", "StatusChangedEvent")]
		public void OnInnerStatusChanged(StatusSource source)
		{
			if (StatusChangedEvent != null)
			{
				StatusChangedEvent(this);
			}
		}

		[ListensTo("myInput", "TimelineChanged")]
		public void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
		{
			// Bounds are recomputed before subscribers are notified, so they read the updated
			// times.
			CalcLastTime();

			if (TimelineChanged != null)
			{
				TimelineChanged(this, from, to);
			}
		}

		[ListensTo("myInput", "BarsInRangeChanged")]
		public void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to,
		                                 TimeSeriesField changedField)
		{
			if (BarsInRangeChanged != null)
			{
				BarsInRangeChanged(this, from, to, changedField);
			}
		}

		[ListensTo("myInput", "FieldsChanged")]
		public void OnFieldsChanged(TimeSeries source)
		{
			if (FieldsChanged != null)
			{
				FieldsChanged(this);
			}
		}

		[ListensTo("myInput", "TimelineIdentityChanged")]
		public void OnTimelineIdentityChanged(Timeline source)
		{
			if (TimelineIdentityChanged != null)
			{
				TimelineIdentityChanged(this);
			}
		}

		[ListensTo("myInput", "LastTimeChanged")]
		public void OnLastTimeChanged(Timeline source)
		{
			// Recomputed first for the same reason as in OnTimelineChanged.
			CalcLastTime();

			if (LastTimeChanged != null)
			{
				LastTimeChanged(this);
			}
		}

		public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
		{
			TimeIterator it = myInput.GetSmallerOrEqualTimeIterator(d);
			// d is first snapped to an existing input time, and the value iterator starts there.
			// The filter uses myRestrictionSeason rather than myOriginalSeason.
			return new DailyRestrictedIterator(myInput.GetSmallerOrEqualIterator(it.Time),
			                                   myRestrictionSeason, myMonthFrom, myDayFrom, myMonthTo, myDayTo);
		}

		public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
		{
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
			// The identity is this wrapper instance, not the input's identity.
			return this;
		}

		public StatusCode StatusCode
		{
			get { return myInput.StatusCode; }
		}

		public StatusDescription StatusDescription
		{
			get { return myInput.StatusDescription; }
		}

		public TimeSeriesField[] Fields
		{
			get { return myInput.Fields; }
		}

		public TimeSeriesField DefaultField
		{
			get { return myInput.DefaultField; }
		}
	}
}
