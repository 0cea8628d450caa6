/*
 * Checks how CompositeTimeline merges the sessions of the timelines added to it. SessionTimeline
 * is a timeline that has only fixed trading sessions and no bars. Two of them are combined: a
 * 9:30-16:00 session and an 8:00-12:00 session. The test checks that the overlapping morning
 * sessions are cut back, that adding and removing inputs changes the result, and how the input's
 * reference count moves when the composite takes and releases it.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using Xunit;

namespace Avalanche.Tests
{
	public class CompositeTimelineTests
	{
		/// <summary>
		/// An intraday timeline with fixed trading sessions and no bars.
		/// </summary>
		private class SessionTimeline : RefCountedStatusSource, Timeline
		{
			/// <summary>
			/// Built once in the constructor and returned unchanged by GetSessions.
			/// </summary>
			private readonly CanonicalSession[] mySessions;

			public SessionTimeline(params TradingSession[] sessions)
			{
				// BreakDown turns the weekday ranges into canonical per-day sessions, with a zero
				// TimeSpan offset.
				mySessions = CanonicalSession.BreakDown(sessions, new TimeSpan(0));
			}

			protected override void dispose() { }
			public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d) { throw new NotSupportedException(); }
			public Aggregation GetAggregation() { return Aggregation.Intraday5min; }
			public CanonicalSession[] GetSessions() { return mySessions; }
			public object GetIdentity() { return this; }
			/// <summary>
			/// With no bars, LastTime and FirstTime return the opposite extremes and HasFirstTime
			/// is false.
			/// </summary>
			public DateTime LastTime { get { return DateTime.MinValue; } }
			public DateTime FirstTime { get { return DateTime.MaxValue; } }
			public bool HasFirstTime { get { return false; } }
			public event TimelineIdentityChanged TimelineIdentityChanged;
			public event TimelineChanged TimelineChanged;
			public event LastTimeChanged LastTimeChanged;
			public event FirstTimeChanged FirstTimeChanged;
		}

		[Fact]
		public void CombinedTimelineCutsOverlappingSessionsOfItsInputs()
		{
			// A 9:30-16:00 day session and an 8:00-12:00 morning session, Monday to Friday.
			SessionTimeline day = new SessionTimeline(new TradingSession(DayOfWeek.Monday, DayOfWeek.Friday, 570, 960));
			SessionTimeline morning = new SessionTimeline(new TradingSession(DayOfWeek.Monday, DayOfWeek.Friday, 480, 720));
			CompositeTimeline both = new CompositeTimeline();
			both.Add(day);
			both.Add(morning);

			CanonicalSession[] sessions = both.GetSessions();

			// Five weekdays with two sessions each give 10 sessions, sorted by start.
			Assert.Equal(10, sessions.Length);
			for (int i = 0; i < sessions.Length; i++)
			{
				// Each morning session now ends where the day session of the same day starts.
				int dayStart = (1 + i / 2) * 1440;
				// Minute 1440 is Monday 0:00, so i = 0 and 1 fall on Monday and i = 2 and 3 on
				// Tuesday (2880). An even i is a morning session from minute 480 that is cut at
				// 570, so its length is 90. An odd i is a day session from 570 to 960, so its
				// length is 390.
				Assert.Equal(i % 2 == 0 ? dayStart + 480 : dayStart + 570, sessions[i].StartingMinuteOfWeek);
				Assert.Equal(i % 2 == 0 ? 90 : 390, sessions[i].Length);
			}
			// The count is 2: the one the timeline started with plus one taken by the composite.
			Assert.Equal(2, day.RefCount);

			both.Remove(morning);
			// With the morning input removed, only the five day sessions are left.
			Assert.Equal(5, both.GetSessions().Length);
			// Releasing the composite gives back the count it took on day, so day is left at 1.
			both.DecrementRefCount();
			Assert.Equal(1, day.RefCount);
		}
	}
}
