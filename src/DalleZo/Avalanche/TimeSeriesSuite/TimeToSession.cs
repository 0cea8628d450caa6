using System;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// Finds the trading session of the week that a time belongs to, the way TickTimeToDate finds its
	/// date: the time is moved to exchange time by the time zone offset and placed in its week.
	/// </summary>
	public class TimeToSession
	{
		/// <summary>
		/// Gives the index in sessions (sorted by starting minute) of the session that contains the
		/// time or, between sessions, of the last one that started before it. A time before the
		/// week's first session belongs to the last session of the week before, so sessions that
		/// run over Sunday/Monday night keep one index.
		/// </summary>
		public static int GetSessionToWhichTimeBelongs(DateTime utcTime, TimeSpan timeZoneOffset, CanonicalSession[] sessions)
		{
			if (sessions == null || sessions.Length == 0)
				return 0;

			DateTime exchangeTime = utcTime + timeZoneOffset;
			DateTime weekStart = exchangeTime.Date.AddDays(-(int)exchangeTime.DayOfWeek);
			double minuteOfWeek = (exchangeTime - weekStart).TotalMinutes;

			int index = sessions.Length - 1;
			for (int i = 0; i < sessions.Length; i++)
			{
				if (sessions[i].StartingMinuteOfWeek > minuteOfWeek)
					break;
				index = i;
			}
			return index;
		}
	}
}
