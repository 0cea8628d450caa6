using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// Steps through the trading days of a daily series: the days whose weekday is in the day
	/// map (bit 1 &lt;&lt; DayOfWeek, Sunday being bit 0) and which are no holiday. Times are
	/// the midnights starting those days.
	/// </summary>
	public class DayTraverser : TimeTraverser
	{
		private readonly int myDayMap;
		private readonly HolidayChecker myHolidays;

		public DayTraverser(int dayMap, HolidayChecker holidays)
		{
			Param.check((dayMap & 127) != 0);
			myDayMap = dayMap & 127;
			myHolidays = holidays;
		}

		/// <summary>
		/// The days from firstDay to lastDay; a range such as Friday to Monday wraps over the
		/// weekend.
		/// </summary>
		public DayTraverser(DayOfWeek firstDay, DayOfWeek lastDay, HolidayChecker holidays)
			: this(DayMap.GetDaysAsBits(firstDay, lastDay), holidays)
		{
		}

		public DayTraverser(DayOfWeek firstDay, DayOfWeek lastDay)
			: this(firstDay, lastDay, null)
		{
		}

		public void Increment(ref DateTime t, ref int cookie)
		{
			DateTime d = t.Date;
			do
			{
				d = d.AddDays(1);
			} while (!IsTradingDay(d));
			t = d;
		}

		public void Decrement(ref DateTime t, ref int cookie)
		{
			DateTime d = t.Date;
			// A time inside a day goes back to the start of that day first.
			if (d == t && IsTradingDay(d) || !IsTradingDay(d))
			{
				do
				{
					d = d.AddDays(-1);
				} while (!IsTradingDay(d));
			}
			t = d;
		}

		public int SetToSmallerOrEqualTime(out DateTime t, DateTime reference)
		{
			DateTime d = reference.Date;
			while (!IsTradingDay(d))
			{
				d = d.AddDays(-1);
			}
			t = d;
			return 0;
		}

		private bool IsTradingDay(DateTime d)
		{
			if (!DayMap.IsDayInMap(d, myDayMap))
				return false;
			return myHolidays == null || !myHolidays.IsHoliday(Date.From(d));
		}
	}
}
