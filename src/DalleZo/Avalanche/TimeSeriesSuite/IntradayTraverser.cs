using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// Steps through the bars of an intraday series: each trading session is cut into bars of the
	/// given number of minutes from its start, the last bar of a session possibly shorter. The
	/// sessions are given in minutes of the week of the symbol's time zone, which lies offset
	/// ahead of the times the traverser is handed; sessions starting on a holiday are skipped.
	/// </summary>
	public class IntradayTraverser : TimeTraverser
	{
		/// <summary>
		/// How many weeks a search looks before giving up; only a holiday calendar that closes
		/// every session can exhaust it.
		/// </summary>
		private const int MaxWeeksSearched = 60;

		private readonly int myMinutes;
		private readonly CanonicalSession[] mySessions;
		private readonly HolidayChecker myHolidays;
		private readonly TimeSpan myOffset;

		/// <param name="minutes">bar length in minutes</param>
		/// <param name="sessions">the sessions of the week; null or none means the whole week</param>
		/// <param name="holidays">may be null</param>
		/// <param name="timeZoneOffset">offset of the sessions' time zone from the times handed in</param>
		public IntradayTraverser(int minutes, CanonicalSession[] sessions, HolidayChecker holidays, TimeSpan timeZoneOffset)
		{
			myMinutes = Math.Max(1, minutes);
			mySessions = (sessions == null || sessions.Length == 0) ? CanonicalSession.DEFAULT_TRADING_SESSIONS : sessions;
			myHolidays = holidays;
			myOffset = timeZoneOffset;
		}

		#region TimeTraverser

		/// <summary>
		/// Moves to the start of the next bar.
		/// </summary>
		public void Increment(ref DateTime t, ref int cookie)
		{
			DateTime local = t + myOffset;
			Occurrence current;
			if (FindContaining(local, out current))
			{
				DateTime next = BarStart(current, local).AddMinutes(myMinutes);
				if (next < current.End)
				{
					t = next - myOffset;
					cookie = current.Number;
					return;
				}
			}
			Occurrence following = FindFirstStartingAfter(local);
			t = following.Start - myOffset;
			cookie = following.Number;
		}

		/// <summary>
		/// Moves to the start of the previous bar.
		/// </summary>
		public void Decrement(ref DateTime t, ref int cookie)
		{
			DateTime local = t + myOffset;
			Occurrence current;
			if (FindContaining(local, out current))
			{
				DateTime barStart = BarStart(current, local);
				if (barStart < local)
				{
					t = barStart - myOffset;
					cookie = current.Number;
					return;
				}
				if (barStart > current.Start)
				{
					t = barStart.AddMinutes(-myMinutes) - myOffset;
					cookie = current.Number;
					return;
				}
			}
			Occurrence previous = FindLastEndingAtOrBefore(local);
			t = LastBarStart(previous) - myOffset;
			cookie = previous.Number;
		}

		/// <summary>
		/// The start of the bar containing the reference time, or of the last bar before it when
		/// it lies outside the sessions; returns the session number.
		/// </summary>
		public int SetToSmallerOrEqualTime(out DateTime t, DateTime reference)
		{
			DateTime local = reference + myOffset;
			Occurrence current;
			if (FindContaining(local, out current))
			{
				t = BarStart(current, local) - myOffset;
				return current.Number;
			}
			Occurrence previous = FindLastEndingAtOrBefore(local);
			t = LastBarStart(previous) - myOffset;
			return previous.Number;
		}

		#endregion

		/// <summary>
		/// The start of the session the time belongs to: the one it lies in, else the last one
		/// before it.
		/// </summary>
		public DateTime GetBeginningOfSession(DateTime t)
		{
			return SessionOf(t + myOffset).Start - myOffset;
		}

		/// <summary>
		/// The length in minutes of the session the time belongs to.
		/// </summary>
		public int GetSessionLength(DateTime t)
		{
			return SessionOf(t + myOffset).Length;
		}

		#region Private helpers

		/// <summary>
		/// One session on one week, in local time.
		/// </summary>
		private struct Occurrence
		{
			public DateTime Start;
			public int Length;
			public int Number;

			public DateTime End
			{
				get { return Start.AddMinutes(Length); }
			}
		}

		private Occurrence SessionOf(DateTime local)
		{
			Occurrence current;
			if (FindContaining(local, out current))
			{
				return current;
			}
			return FindLastEndingAtOrBefore(local);
		}

		private DateTime BarStart(Occurrence session, DateTime local)
		{
			long minutesIn = (long)Math.Floor((local - session.Start).TotalMinutes);
			return session.Start.AddMinutes(minutesIn - minutesIn % myMinutes);
		}

		private DateTime LastBarStart(Occurrence session)
		{
			int lastIndex = Math.Max(0, (session.Length - 1) / myMinutes);
			return session.Start.AddMinutes(lastIndex * myMinutes);
		}

		private static DateTime WeekStart(DateTime local)
		{
			return local.Date.AddDays(-(int)local.DayOfWeek);
		}

		private bool IsOpen(Occurrence session)
		{
			return session.Length > 0 && (myHolidays == null || !myHolidays.IsHoliday(Date.From(session.Start)));
		}

		private Occurrence OccurrenceOf(DateTime weekStart, int index)
		{
			Occurrence occurrence;
			occurrence.Start = weekStart.AddMinutes(mySessions[index].StartingMinuteOfWeek);
			occurrence.Length = mySessions[index].Length;
			occurrence.Number = mySessions[index].SessionNumber;
			return occurrence;
		}

		/// <summary>
		/// Sessions may run past the end of their week, so the previous week is looked at too.
		/// </summary>
		private bool FindContaining(DateTime local, out Occurrence found)
		{
			DateTime weekStart = WeekStart(local);
			for (int week = 0; week >= -1; week--)
			{
				DateTime start = weekStart.AddDays(7 * week);
				for (int i = 0; i < mySessions.Length; i++)
				{
					Occurrence occurrence = OccurrenceOf(start, i);
					if (occurrence.Start <= local && local < occurrence.End && IsOpen(occurrence))
					{
						found = occurrence;
						return true;
					}
				}
			}
			found = new Occurrence();
			return false;
		}

		/// <summary>
		/// The week a candidate is found in and the week next to it are searched, as sessions
		/// need not be given in order and may run into the next week.
		/// </summary>
		private Occurrence FindFirstStartingAfter(DateTime local)
		{
			DateTime weekStart = WeekStart(local);
			bool found = false;
			Occurrence best = new Occurrence();
			for (int week = -1; week <= MaxWeeksSearched; week++)
			{
				DateTime start = weekStart.AddDays(7 * week);
				bool foundBefore = found;
				for (int i = 0; i < mySessions.Length; i++)
				{
					Occurrence occurrence = OccurrenceOf(start, i);
					if (occurrence.Start > local && IsOpen(occurrence) && (!found || occurrence.Start < best.Start))
					{
						best = occurrence;
						found = true;
					}
				}
				if (foundBefore)
				{
					return best;
				}
			}
			if (found)
			{
				return best;
			}
			throw new InvalidOperationException("No trading session after " + local);
		}

		private Occurrence FindLastEndingAtOrBefore(DateTime local)
		{
			DateTime weekStart = WeekStart(local);
			bool found = false;
			Occurrence best = new Occurrence();
			for (int week = 0; week >= -MaxWeeksSearched; week--)
			{
				DateTime start = weekStart.AddDays(7 * week);
				bool foundBefore = found;
				for (int i = 0; i < mySessions.Length; i++)
				{
					Occurrence occurrence = OccurrenceOf(start, i);
					if (occurrence.End <= local && IsOpen(occurrence) && (!found || occurrence.End > best.End))
					{
						best = occurrence;
						found = true;
					}
				}
				if (foundBefore)
				{
					return best;
				}
			}
			if (found)
			{
				return best;
			}
			throw new InvalidOperationException("No trading session before " + local);
		}

		#endregion
	}
}
