using DalleZo.Utility;
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
    public abstract class DayMap
    {
        /// <returns>the given day (0 = Sunday, 6 = Saturday) as bits (1, 2, 4 ... 64)</returns>
        public static int GetDayAsBits(DayOfWeek dayParam)
        {
            Int32 day = (Int32)dayParam;
            Param.check(0 <= day && day < 7);
            return 1 << (day % 7);
        }

        /// <returns>the given start and end days (0 = Sunday, 6 = Saturday) 
        /// as bits (1, 2, 4 ... 64)</returns>
        public static int GetDaysAsBits(DayOfWeek startDayParam, DayOfWeek endDayParam)
        {
            Int32 startDay = (Int32)startDayParam;
            Int32 endDay = (Int32)endDayParam;

            Param.check(0 <= startDay && startDay < 7);
            Param.check(0 <= endDay && endDay < 7);
            Int32 result = 0;
            // A wrapping range such as Friday to Monday is unrolled past Saturday so the loop runs
            // 5..8 and the modulo folds 7 and 8 back to Sunday and Monday, giving 32|64|1|2 = 99.
            endDay = startDay <= endDay ? endDay : endDay + 7;
            for (Int32 day = startDay; day <= endDay; day++)
                result |= 1 << (day % 7);
            return result;
        }

        // tests if the given day is represented in the day map
        public static bool IsWeekdayInMap(DayOfWeek weekDay, int dayMap)
        {
            Int32 day = (Int32)weekDay;
            Param.check(0 <= day && day < 7);
            // A valid day map uses only the low seven bits, one per weekday, so values run from 0
            // to 127.
            Param.check(0 <= dayMap && dayMap < 128);
            return ((1 << day) & dayMap) != 0;
        }

        /// <summary>
        /// Only the weekday of the date is tested; its time of day is ignored.
        /// </summary>
        public static bool IsDayInMap(DateTime d, int dayMap)
        {
            return IsWeekdayInMap(d.DayOfWeek, dayMap);
        }
    }
}
