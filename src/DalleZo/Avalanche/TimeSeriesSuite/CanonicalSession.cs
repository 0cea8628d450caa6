using System;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// One trading session placed in the week: it starts StartingMinuteOfWeek minutes after
	/// Sunday midnight and lasts Length minutes. SessionNumber tells which of the symbol's trading
	/// sessions it comes from. A week has 10080 minutes; a session may run past its end into the
	/// next week.
	/// </summary>
	[Serializable]
	public struct CanonicalSession
	{
		public const int MinutesInAWeek = 10080;

		/// <summary>
		/// A session over each whole day of the week, used where a timeline has no sessions.
		/// </summary>
		public static readonly CanonicalSession[] DEFAULT_TRADING_SESSIONS = BreakDown(
			new TradingSession[] { new TradingSession(DayOfWeek.Monday, DayOfWeek.Sunday, 0, 0) }, new TimeSpan(0));

		private int myStartingMinuteOfWeek;
		private int myLength;
		private int mySessionNumber;

		public CanonicalSession(int startingMinuteOfWeek, int length, int sessionNumber)
		{
			myStartingMinuteOfWeek = startingMinuteOfWeek;
			myLength = length;
			mySessionNumber = sessionNumber;
		}

		public int StartingMinuteOfWeek
		{
			get { return myStartingMinuteOfWeek; }
		}

		/// <summary>
		/// The length in minutes.
		/// </summary>
		public int Length
		{
			get { return myLength; }
		}

		public int SessionNumber
		{
			get { return mySessionNumber; }
		}

		/// <summary>
		/// Places each trading session on every weekday of its day map, moved by offset, and gives
		/// them sorted by starting minute. The session number is the index of the trading session
		/// in the array.
		/// </summary>
		public static CanonicalSession[] BreakDown(TradingSession[] sessions, TimeSpan offset)
		{
			ArrayList result = new ArrayList();
			int offsetMinutes = (int)Math.Round(offset.TotalMinutes);
			for (int n = 0; n < sessions.Length; n++)
			{
				TradingSession s = sessions[n];
				for (int day = 0; day < 7; day++)
				{
					if ((s.SessionDayMap & (1 << day)) == 0)
						continue;
					int start = day * TradingSession.MinutesInADay + s.StartingMinute + offsetMinutes;
					start = ((start % MinutesInAWeek) + MinutesInAWeek) % MinutesInAWeek;
					result.Add(new CanonicalSession(start, s.LengthInMinutes, n));
				}
			}
			CanonicalSession[] array = (CanonicalSession[])result.ToArray(typeof(CanonicalSession));
			int[] keys = new int[array.Length];
			for (int i = 0; i < array.Length; i++)
				keys[i] = array[i].StartingMinuteOfWeek;
			Array.Sort(keys, array);
			return array;
		}
	}
}
