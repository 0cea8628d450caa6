using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// Steps through the first days of every month (or of every n-th month, counted from
	/// January, for quarterly, half-yearly and yearly series).
	/// </summary>
	public class MonthTraverser : TimeTraverser
	{
		private readonly int myMonths;

		public MonthTraverser() : this(1)
		{
		}

		public MonthTraverser(int months)
		{
			Param.check(months == 1 || months == 2 || months == 3 || months == 4 || months == 6 || months == 12);
			myMonths = months;
		}

		public void Increment(ref DateTime t, ref int cookie)
		{
			DateTime start;
			SetToSmallerOrEqualTime(out start, t);
			t = start.AddMonths(myMonths);
		}

		public void Decrement(ref DateTime t, ref int cookie)
		{
			DateTime start;
			SetToSmallerOrEqualTime(out start, t);
			t = start == t ? start.AddMonths(-myMonths) : start;
		}

		public int SetToSmallerOrEqualTime(out DateTime t, DateTime reference)
		{
			int month = (reference.Month - 1) / myMonths * myMonths + 1;
			t = new DateTime(reference.Year, month, 1);
			return 0;
		}
	}
}
