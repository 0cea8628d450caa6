/*
 * Builds time iterators that step along a time axis for a given aggregation, and provides the
 * calendar arithmetic they share. Create first snaps the start time to the aggregation's boundary.
 * If the data item shows gaps, it returns a pure calendar stepper, which uses either fixed
 * TimeSpan steps or month steps anchored to a day of the month. Otherwise it returns an iterator
 * that steps by the calendar and then snaps onto the nearest record of the cached data. Every
 * iterator here moves its time through the nested utility class, whose methods update a DateTime
 * in place through a ref parameter.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite {
	//=========================================================
	// Factory for Time Iterators
	//=========================================================
	class ExtDataTimeIteratorFactory {
        //=========================================================
        // Time Traversal utilities
        //=========================================================
        //-------------------------------
        // Time Traverser helpers
        static readonly TimeSpan WeekTimeSpan=TimeTraverserUtility.IntervalInDays(7);
        //-------------------------------
        public class TimeTraverserUtility {
            // create a TimeSpan from some unit
            public static TimeSpan IntervalInMilliseconds(int msecs) {
                return TimeSpan.FromMilliseconds(msecs);
            }
            public static TimeSpan IntervalInSeconds(int secs) {
                return TimeSpan.FromSeconds(secs);
            }
            public static TimeSpan IntervalInMinutes(int mins) {
                return TimeSpan.FromMinutes(mins);
            }
            public static TimeSpan IntervalInHours(int hrs) {
                return TimeSpan.FromHours(hrs);
            }
            public static TimeSpan IntervalInDays(int days) {
                return TimeSpan.FromDays(days);
            }
            // normalize time, arbitrary interval
            // using 'reference' as the 'zero' of the interval time scale, 
            // normalize 't' to nearest prior interval
            public static void NormalizeToInterval(DateTime reference, TimeSpan interval, ref DateTime t) {
                // A negative interval is flipped to its positive length so the remainders below
                // are measured against a positive step.
                if (interval.Ticks<0) {
                    interval=new TimeSpan(-interval.Ticks);
                }
                // Before the reference, the distance back to the previous boundary is the interval
                // minus the remainder. Example: reference 10:00, interval 15 minutes, t 9:50 gives
                // span 10, remainder 10 and delta 5, so t becomes 9:45. Equal times skip both
                // branches and leave t unchanged.
                if (reference>t) {      
                    TimeSpan span=(reference).Subtract(t);
                    long remainder=span.Ticks%interval.Ticks;
                    long delta=interval.Ticks-remainder;
                    t=t.AddTicks(-delta);
                }
                else if (reference<t) {
                    // After the reference, the remainder itself is the distance back. Example:
                    // reference midnight, interval 15 minutes, t 10:07 gives a span of 607 minutes
                    // and a remainder of 7, so t becomes 10:00.
                    TimeSpan span=t.Subtract(reference);
                    long remainder=span.Ticks%interval.Ticks;
                    long delta=remainder;
                    t=t.AddTicks(-delta);
                }
            }
            // normalize time to time of day
            public static void NormalizeToTimeOfDay(int hr, int min, int sec, ref DateTime t) {
                // Keeps the date, replaces the clock with hr:min:sec and drops milliseconds; this
                // DateTime constructor yields Unspecified Kind whatever Kind t had.
                t=new DateTime(t.Year, t.Month, t.Day, hr, min, sec);        
            }
            // normalize time to day of week
            public static void NormalizeToDayOfWeek(DayOfWeek dayOfWeek, ref DateTime t) {
                // Moves back to the most recent given weekday, keeping the time of day, or leaves
                // t alone if it already falls on that day. Example: a Wednesday (3) normalized to
                // Friday (5) gives adj -2, so t moves back 5 days.
                int adj=(int)(t.DayOfWeek)-(int)dayOfWeek;
                if (adj>0) {
                    t=t.AddDays(-adj);
                }
                else if (adj<0) {
                    t=t.AddDays(-7-adj);
                }
            }
            // normalize to day of month, month interval
            static int AdjustedDayOfMonth(int year, int month, int day) {
                // February is special case
                if (month==2) {
                    // Clamps to 28 or 29 depending on whether the year is a leap year; for
                    // example, day 31 in a leap year's February gives 29.
                    return Math.Min(day, DateTime.IsLeapYear(year)?29:28);
                }
                // these months always 30 days
                if    ( (month==4)
                    ||  (month==6)
                    ||  (month==9)
                    ||  (month==11)) {
                    return Math.Min(day, 30);
                }
                // return adjusted day
                return day;
            }

            /// <summary>
            /// Moves t back to the most recent occurrence of dayOfMonth, keeping the time down to
            /// milliseconds. Past that day, t stays in the same month, where the day exists because
            /// it is smaller than t.Day. Before it, t goes to the previous month, clamped to that
            /// month's length; for example, anchor 31 from the 15th of March gives the last day of
            /// February. An equal day leaves t unchanged.
            /// </summary>
            public static void NormalizeToDayOfMonth(int dayOfMonth, ref DateTime t) {
                if (t.Day>dayOfMonth) {
                    t=new DateTime(t.Year, t.Month, dayOfMonth, t.Hour, t.Minute, t.Second, t.Millisecond);
                }
                else if (t.Day<dayOfMonth) {
                    int year=t.Year;
                    int month=t.Month-1;
                    // Stepping back from January rolls over to December of the prior year.
                    if (month==0) {
                        year-=1;
                        month=12;
                    }
                    int day=AdjustedDayOfMonth(year, month, dayOfMonth);
                    t=new DateTime(year, month, day, t.Hour, t.Minute, t.Second, t.Millisecond);
                }
            }

            public static void IncrementByInterval(TimeSpan interval, ref DateTime t) {
                t=t.Add(interval);
            }
            public static void DecrementByInterval(TimeSpan interval, ref DateTime t) {
                t=t.Subtract(interval);
            }
            public static void IncrementWeek(ref DateTime t) {
                IncrementByInterval(WeekTimeSpan, ref t);
            }
            public static void DecrementWeek(ref DateTime t) {
                DecrementByInterval(WeekTimeSpan, ref t);
            }
            /// <summary>
            /// Jumping 31 days always leaves the current month, and the normalize step then snaps
            /// back to the anchor. Example: the 31st of January with anchor 31 plus 31 days is the
            /// 3rd of March in a common year, which normalizes to the 28th of February.
            /// </summary>
            public static void IncrementMonth(int dayOfMonth, ref DateTime t) {
                t=t.AddDays(31);
                NormalizeToDayOfMonth(dayOfMonth, ref t);
            }
            public static void DecrementMonth(int dayOfMonth, ref DateTime t) {
                // Example: the 15th of March minus 28 days is the 16th of February in a leap year,
                // which normalizes to the 15th.
                t=t.AddDays(-28);
                NormalizeToDayOfMonth(dayOfMonth, ref t);
            }
            public static void IncrementMonth(ref DateTime t) {
                // The anchor is t's current day, so after landing on a clamped day such as the
                // 28th, later steps keep the 28th.
                IncrementMonth(t.Day, ref t);
            }
            public static void DecrementMonth(ref DateTime t) {
                DecrementMonth(t.Day, ref t);
            }
            /// <summary>
            /// DateTime.AddMonths already clamps the day to the target month. The extra 3 days push
            /// t just past the anchor so that normalizing snaps back to it. Example: the 28th of
            /// February with anchor 31 and one month gives the 28th of March, then the 31st, which
            /// is kept. Without the added days, 28 is below 31, and t would snap back into
            /// February.
            /// </summary>
            public static void AddMonths(int monthCount, int dayOfMonth, ref DateTime t) {
                // navigating months
                t=t.AddMonths(monthCount);
                // 3 days should be okay for February
                t=t.AddDays(3);
                NormalizeToDayOfMonth(dayOfMonth, ref t);
            }
            /// <summary>
            /// Fixed step lengths: tick types step by one millisecond and intraday by the
            /// aggregation's minute count. Every other type, including the month-based ones, gets
            /// TimeSpan.Zero.
            /// </summary>
            public static TimeSpan IntervalForAggregation(Aggregation agg) {
                switch (agg.AggregationType) {
                case AggregationType.Tick:
                case AggregationType.TickBar:
                    return IntervalInMilliseconds(1);
                case AggregationType.Intraday:
                    return IntervalInMinutes(agg.IntradayMinutes);
                case AggregationType.Daily:
                    return IntervalInDays(1);
                case AggregationType.Weekly:
                    return IntervalInDays(7);      
                default:
                    return TimeSpan.Zero;
                }
            }
            /// <summary>
            /// Month counts for the month-based aggregations; any other type returns 0.
            /// </summary>
            public static int NumberOfMonthsForAggregation(Aggregation agg) {
                switch (agg.AggregationType) {
                case AggregationType.Monthly:
                    return 1;
                case AggregationType.Quarterly:
                    return 3;
                case AggregationType.Semiannually:
                    return 6;
                case AggregationType.Annually:
                    return 12;
                default:
                    return 0;            
                }
            }
            public static void IncrementForAggregation(Aggregation agg, ref DateTime t) {
                // Month-based aggregations move by calendar months anchored on t's current day;
                // all others add or subtract the fixed interval.
                if (agg.IsMonthlyOrGreater) {
                    AddMonths(NumberOfMonthsForAggregation(agg), t.Day, ref t);
                }
                else {
                    IncrementByInterval(IntervalForAggregation(agg), ref t);
                }
            }
            public static void DecrementForAggregation(Aggregation agg, ref DateTime t) {
                if (agg.IsMonthlyOrGreater) {
                    AddMonths(-NumberOfMonthsForAggregation(agg), t.Day, ref t);
                }
                else {
                    DecrementByInterval(IntervalForAggregation(agg), ref t);
                }
            }
        }

        //-------------------------------
        // simple time traversers
		public static TimeIterator Create(Aggregation agg, ExtDataCacheItem data, DateTime startTime) {
			// normalize starting time for aggregation
			if (agg.IsDailyOrGreater) {
				// Daily and longer aggregations start at midnight of the start date.
				TimeTraverserUtility.NormalizeToTimeOfDay(0, 0, 0, ref startTime);
            } else if (agg.IsIntraday) {
                // Intraday starts snap back to the last bar boundary counted from that day's
                // midnight; for example, 10:07 with 5-minute bars becomes 10:05.
                TimeTraverserUtility.NormalizeToInterval(startTime.Date, TimeTraverserUtility.IntervalInMinutes(agg.IntradayMinutes), ref startTime);
			}
			// filter on ShowGaps
			if (data.ShowGaps) {
				// With gaps shown, the iterator steps by the calendar regardless of records;
				// otherwise it snaps onto existing records.
				return CreateWithGaps(agg, startTime);
			}
			return CreateGapless(agg, data, startTime);
        }

		//-------------------------------
		// Gapless iterators
		static TimeIterator CreateGapless(Aggregation agg, ExtDataCacheItem data, DateTime startTime) {
			var ti=new ExtCacheItemTimeIterator(agg, data, startTime);
			return ti;
		}
		//-------------------------------
		// Iterators with gaps
		static TimeIterator CreateWithGaps(Aggregation agg, DateTime startTime) {
			// Sub-monthly types step by a fixed TimeSpan. Month-based types use a day-of-month
			// iterator anchored on the normalized start's day.
			switch (agg.AggregationType) {
			case AggregationType.Tick:
			case AggregationType.TickBar:
			case AggregationType.Intraday:
			case AggregationType.Daily:
			case AggregationType.Weekly:
				return new IntervalTimeIterator(TimeTraverserUtility.IntervalForAggregation(agg), startTime);
			case AggregationType.Monthly:
			case AggregationType.Quarterly:
			case AggregationType.Semiannually:
			case AggregationType.Annually:
				return new DayOfMonthTimeIterator(TimeTraverserUtility.NumberOfMonthsForAggregation(agg), startTime.Day, startTime);
			}
			// Aggregation types not listed yield null, which Create returns as is.
			return null;
		}
        //=========================================================
        // Generic time iterators
        //=========================================================
        //-------------------------------
        // interval-based time traverser
        public class IntervalTimeIterator:TimeIterator {
            /// <summary>
            /// Step length and current position; both are value types, so copies made by MakeCopy
            /// move independently.
            /// </summary>
            TimeSpan myInterval;
            DateTime myTime;

            public IntervalTimeIterator(TimeSpan interval, DateTime tStart) {
                myInterval=interval;
                myTime=tStart;
            }

            // TimeIterator interface
            public void Increment() {
                // Moves exactly one interval, with no bounds or calendar adjustment.
                TimeTraverserUtility.IncrementByInterval(myInterval, ref myTime);
            }
            
            public void Decrement() {
                TimeTraverserUtility.DecrementByInterval(myInterval, ref myTime);
            }

            public DateTime Time {
                get {
                    return myTime;
                }
            }

            public TimeIterator MakeCopy() {
                return new IntervalTimeIterator(myInterval, myTime);
            }
        }
        //-------------------------------
        // Day of Month-based time traverser
        public class DayOfMonthTimeIterator:TimeIterator {
            /// <summary>
            /// The anchor day is kept across steps, so a month that clamps the day does not shift
            /// later results.
            /// </summary>
            int myStepInMonths;
            int myDayOfMonth;
            DateTime myTime;

            /// <summary>
            /// Defaults: anchor on the start's own day, and one month per step.
            /// </summary>
            public DayOfMonthTimeIterator(DateTime tStart)
                :this(tStart.Day, tStart) {
            }
            public DayOfMonthTimeIterator(int dayOfMonth, DateTime tStart)
                :this(1, dayOfMonth, tStart) {
            }
            public DayOfMonthTimeIterator(int stepInMonths, int dayOfMonth, DateTime tStart) {
                myStepInMonths=stepInMonths;
                myDayOfMonth=dayOfMonth;
                myTime=tStart;
                // The start is moved back to the most recent anchor day, so Time may be earlier
                // than tStart. For example, anchor 20 with a start on the 5th gives the 20th of
                // the prior month.
                TimeTraverserUtility.NormalizeToDayOfMonth(dayOfMonth, ref myTime);
            }

            // TimeIterator interface
            public void Increment() {
                // Uses the stored anchor rather than the current day, so an anchor of 31, clamped
                // to the 28th in February, returns to the 31st in March.
                TimeTraverserUtility.AddMonths(myStepInMonths, myDayOfMonth, ref myTime);
            }
            public void Decrement() {
                TimeTraverserUtility.AddMonths(-myStepInMonths, myDayOfMonth, ref myTime);
            }

            public DateTime Time {
                get {
                    return myTime;
                }
            }

            public TimeIterator MakeCopy() {
                return new DayOfMonthTimeIterator(myStepInMonths, myDayOfMonth, myTime);
            }
        }
        //-------------------------------
        // Extension cache item time traverser
        class ExtCacheItemTimeIterator:TimeIterator {
            Aggregation myAggregation;
            ExtDataCacheItem myData;
            /// <summary>
            /// Converted to and from the data's internal time for intraday aggregations; for daily
            /// and longer aggregations, no conversion is applied.
            /// </summary>
            DateTime myUtcTime;
            
            // Creators
            public ExtCacheItemTimeIterator(Aggregation agg, ExtDataCacheItem data, DateTime tStart) {
                myAggregation=agg;
                myData=data;
                myUtcTime=tStart;
            }
            
            // TimeIterator interface
            public void Increment() {
                // Steps by the calendar. If the result lies inside the data's time range, it then
                // moves forward to the first record at or after it, skipping gaps between records.
                // If no such index is found, the converted time is kept. Outside the range, the
                // plain calendar step stands.
                TimeTraverserUtility.IncrementForAggregation(myAggregation, ref myUtcTime);
                if (IsInDateTimeRange(myUtcTime)) {
                    // the time is in range of data, adjust to next 
                    DateTime t=toInternal(myUtcTime);
                    int index=Data.IndexOfGreaterOrEqualDateTime(t);
                    if (index>=0) {
                        t=Data[index].GetDateTime();
                    }
                    myUtcTime=toUtc(t);
                }
            }

            public void Decrement() {
                // Mirror of Increment: snaps to the last record at or before the stepped time.
                TimeTraverserUtility.DecrementForAggregation(myAggregation, ref myUtcTime);
                if (IsInDateTimeRange(myUtcTime)) {
                    // the time is in range of data, adjust to previous 
                    DateTime t=toInternal(myUtcTime);
                    int index=Data.IndexOfSmallerOrEqualDateTime(t);
                    if (index>=0) {
                        t=Data[index].GetDateTime();
                    }
                    myUtcTime=toUtc(t);
                }
            }

            public DateTime Time {
                get {
                    return myUtcTime;
                }
            }

            public TimeIterator MakeCopy() {
                return new ExtCacheItemTimeIterator(myAggregation, myData, myUtcTime);
            }

            bool IsInDateTimeRange(DateTime dt) {
                // A missing record collection counts as out of range, leaving the iterator on
                // plain calendar steps.
                if (Data==null) {
                    return false;
                }
                return Data.IsInDateTimeRange(toInternal(dt));
            }

            DateTime toUtc(DateTime internalTime) {
                // Daily and longer aggregations use times as they are; only finer ones are
                // converted through the cache item.
                if (myAggregation.IsDailyOrGreater) {
                    return internalTime;
                }
                return myData.ToUtcTime(internalTime);
            }

            DateTime toInternal(DateTime utcTime) {
                if (myAggregation.IsDailyOrGreater) {
                    return utcTime;
                }
                return myData.ToInternalTime(utcTime);
            }

            /// <summary>
            /// Fetched from the cache item on every access rather than stored, so each step sees
            /// the collection currently returned for this aggregation.
            /// </summary>
            ExtDataRecordCollection Data {
                get {
                    return myData.GetRecords(myAggregation);
                }
            }
        }
    }
}
