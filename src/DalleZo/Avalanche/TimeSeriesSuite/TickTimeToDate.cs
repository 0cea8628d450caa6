using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// Finds the trading date of a tick or intraday bar: the exchange date on which the session
	/// that holds it closes, so that an evening session counts for the next day.
	/// </summary>
	public class TickTimeToDate
	{
		/// <summary>
		/// A tick up to gracePeriod before a session opens or after it closes still belongs to
		/// it. Value.UndefinedDate when no session is near enough or there are no sessions.
		/// </summary>
		public static Date GetDateToWhichTickBelongs(DateTime utcTickTime, TimeSpan timeZoneOffset, CanonicalSession[] sessions, TimeSpan gracePeriod)
		{
			if (sessions == null || sessions.Length == 0)
				return Value.UndefinedDate;

			DateTime exchangeTime = utcTickTime + timeZoneOffset;
			DateTime weekStart = exchangeTime.Date.AddDays(-(int)exchangeTime.DayOfWeek);
			double minuteOfWeek = (exchangeTime - weekStart).TotalMinutes;
			double grace = gracePeriod.TotalMinutes;

			bool found = false;
			double bestDistance = double.MaxValue;
			int bestEnd = 0;
			foreach (CanonicalSession s in sessions)
			{
				// The session as placed in the week before, this week and the week after.
				for (int shift = -CanonicalSession.MinutesInAWeek; shift <= CanonicalSession.MinutesInAWeek; shift += CanonicalSession.MinutesInAWeek)
				{
					int start = s.StartingMinuteOfWeek + shift;
					int end = start + Math.Max(s.Length, 1);
					double distance;
					if (minuteOfWeek < start)
						distance = start - minuteOfWeek;
					else if (minuteOfWeek >= end)
						distance = minuteOfWeek - end;
					else
						distance = 0;
					if (distance <= grace && distance < bestDistance)
					{
						found = true;
						bestDistance = distance;
						bestEnd = end;
					}
				}
			}
			if (!found)
				return Value.UndefinedDate;
			return Date.From(weekStart.AddMinutes(bestEnd - 1));
		}
	}
}
