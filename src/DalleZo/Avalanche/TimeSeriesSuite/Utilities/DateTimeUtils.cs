/*
 * Returns the later or the earlier of two DateTime values; on a tie, both methods return b.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.Utilities
{
	/// <summary>
	/// Helpers for comparing times.
	/// </summary>
	public class DateTimeUtils
	{
		public static DateTime Max(DateTime a, DateTime b)
		{
			return a > b ? a : b;
		}

		public static DateTime Min(DateTime a, DateTime b)
		{
			return a < b ? a : b;
		}
	}
}
