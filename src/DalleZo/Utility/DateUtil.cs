using System;

namespace DalleZo.Utility {

	/// <summary>Utility calculations for computing with encoded dates</summary>
	/// <remarks>Encoding: The integer representing a day in the encoding follows the same form as a .Net ticker, but expressed in days instead of 100-nanoseconds.  The day of 01/Jan/0001 is encoded as 0.  Each subsequent day increments this value by one (so 02/Jan/0001 is 1, and 31/Dec/2006 is 732675)</remarks>
	public class DateUtil {
		
		/// number of days to the beginning of each month in a non leap year
		public static readonly int[] monthDayIndexes = new int[] {0,31,59,90,120,151,181,212,243,273,304,334};

		/// number of days to the beginning of each month in a leap year
		public static readonly int[] leapYearMonthDayIndexes = new int[] {0,31,60,91,121,152,182,213,244,274,305,335};

		
		/// number of days in each month in a non leap-year
		public static readonly int[] monthLengths = new int[] {0,31,28,31,30,31,30,31,31,30,31,30,31};
		/// number of days in each month in a leap-year
		public static readonly int[] leapMonthLengths = new int[] {0,31,29,31,30,31,30,31,31,30,31,30,31};

		/// <summary>Encodes a given date</summary>
		/// <remarks>Translates a gregorian date (y/m/d) to an integer date representation</remarks>
		/// <param name="year">The year: minumim value is 1</param>
		/// <param name="month">The month: 1..12</param>
		/// <param name="day">The day: 1..(month_length)</param>
		/// <returns>the encoded date</returns>
		public static int EncodeDate (int year, int month, int day) {
			Param.check (1 <= year);
			Param.check (1 <= month && month <= 12);
			Param.check (1 <= day && day <= GetMonthLengthsFor(year)[month]);
			
			// Days in all whole years before this one: 365 each plus the leap days from the
			// 4/100/400 rule. For year 2: 365.
			int d = (year-1) * 365 + (year-1)/4 - (year-1)/100 + (year-1)/400;
			// monthDayIndexes counts non-leap days; the leap day is added next for months after
			// February.
			d += monthDayIndexes[month-1] + day-1;
			if (month > 2 && IsLeapYear (year))
				d++;
			return d;
		}

		/// <summary>Given an encoded date, return the year</summary>
		public static int GetYear (int encodedDate) {
			int wholeTicks = encodedDate;
				// 146097 days per 400 years, 36524 per 100 years, 1461 per 4 years and 365 per
				// year.
				int quad400  = wholeTicks / (146097) ; wholeTicks -= quad400  * 146097;
					// A remainder of 4 centuries can only be the last day of a 400-year cycle, 31
					// December of a leap year, so it is clamped to 3 to stay in that year.
					int quad100  = wholeTicks / (36524)  ; if (quad100 == 4) quad100 = 3; wholeTicks -= quad100  *  36524;
						int quad4    = wholeTicks / (1461)   ; wholeTicks -= quad4    *   1461;
							// Same clamp for the 366th day of a leap year at the end of a 4-year
							// block.
							int quad1    = wholeTicks / (365)    ; if (quad1 == 4) quad1 = 3; wholeTicks -= quad1    *    365;
			
			return quad400 * 400 + quad100 * 100 + quad4 * 4 + quad1 + 1;
		}
		
		/// <summary>Get the day-of-year (0-indexed) component of a given encoded date</summary>
		/// <returns>0..365</returns>
		private static int InternalDayOfYear (int encodedDate) {
			// The same breakdown as GetYear; the remainder is the 0-based day in the year.
			int wholeTicks = encodedDate;
				int quad400  = wholeTicks / (146097) ; wholeTicks -= quad400  * 146097;
					int quad100  = wholeTicks / (36524)  ; if (quad100 == 4) quad100 = 3; wholeTicks -= quad100  *  36524;
						int quad4    = wholeTicks / (1461)   ; wholeTicks -= quad4    *   1461;
							int quad1    = wholeTicks / (365)    ; if (quad1 == 4) quad1 = 3; wholeTicks -= quad1    *    365;
			
			return wholeTicks;
		}
		/// <summary>Get the day-of-year (1-indexed) component of a given encoded date</summary>
		/// <param name="encodedDate"></param>
		/// <returns>1..366</returns>
		public static int GetDayOfYear (int encodedDate) {
			return InternalDayOfYear (encodedDate) + 1;
		}
		/// <summary>Gets the month component of a given encoded date</summary>
		/// <returns>1..12</returns>
		public static int GetMonth (int encodedDate) {
			int dayIdx = InternalDayOfYear (encodedDate);
			int[] monthIndexes = IsLeapYear (GetYear (encodedDate)) ? leapYearMonthDayIndexes : monthDayIndexes;
			// Scans from December back to find the last month start not after the day index;
			// returns always hit m = 0, since index 0 starts January.
			for (int m = 11; m >= 0; m--)
				if (dayIdx >= monthIndexes[m])
					return m+1;
			return 0;
		}
		/// <summary>Gets the day-of-month component of a given encoded date</summary>
		/// <returns>1..31</returns>
		public static int GetDay (int encodedDate) {
			int dayIdx = InternalDayOfYear (encodedDate);
			int[] monthIndexes = IsLeapYear (GetYear (encodedDate)) ? leapYearMonthDayIndexes : monthDayIndexes;
			for (int m = 11; m >= 0; m--)
				if (dayIdx >= monthIndexes[m])
					return dayIdx - monthIndexes[m] + 1;
			return 0;
		}
		
		/// <summary>get the day-of-week, given an encoded date</summary>
		/// <remarks>EncodeDate (0001, 01, 01) is a Monday</remarks>
		public static DayOfWeek GetWeekday (int encodedDate) {
			// Day 0 is a Monday and DayOfWeek counts Sunday as 0, hence the +1: encoded 0 gives 1,
			// Monday.
			return (DayOfWeek) ((encodedDate + 1) % 7);
		}
		/// <summary>For testing, use alternative means to calcualte DOW</summary>
		private static DayOfWeek testGetWeekday (int encodedDate) {
			return Date.From (encodedDate).ToDateTime().DayOfWeek;
		}
		
		/// <summary>Tells whether a given year is a leap-year</summary>
		public static bool IsLeapYear (int year) {
			// Divisible by 4, except centuries not divisible by 400: 1900 is not leap, 2000 is.
			return ((year % 4) == 0) && ((year % 100) != 0 || (year % 400) == 0);
		}
		
		/// <summary>get the month lengths table</summary>
		/// <returns>A an array of length 13 where the smallest indexed non-zero element is at index 1</returns>
		public static int [] GetMonthLengthsFor (int year) {
			// Index 0 is a placeholder so that month numbers 1..12 index directly.
			if (!IsLeapYear (year))
				return monthLengths;
			return leapMonthLengths;
		}
	}
	
}
