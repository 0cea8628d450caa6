using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
    /// <summary>
    /// This structure represents a trading session (as defined by the exchanges).
    ///
    /// This structure stores the minimum information required to determine if a given minute-of-day
    /// and day-of-week fall within the trading session: a bit-map of the weekdays on which the
    /// session starts, the starting minute of the day and the length of the session in minutes.
    /// </summary>

    [Serializable()]
    public struct TradingSession
    {
        private int mySessionDayMap; // interpretted as a bit-map of weekdays when the session is active
        private int myStartingMinute; // interpretted as minutes after midnight
        private int mySessionLength; // duration of the session in minutes

        /// <summary>
        /// Unlike the other constructor, this one lets startingMinute equal MinutesInADay.
        /// </summary>
        public TradingSession(DayOfWeek sessionStartDay, DayOfWeek sessionEndDay, 
                              int startingMinute, int endingMinute)
        {
            Param.check(0 <= startingMinute && startingMinute <= MinutesInADay);
            Param.check(0 <= endingMinute && endingMinute <= MinutesInADay);
            mySessionDayMap = DayMap.GetDaysAsBits(sessionStartDay, sessionEndDay);
            myStartingMinute = startingMinute;
            // An ending minute at or before the start means the session runs past midnight, so a
            // day is added. Equal minutes give a full 1440-minute session; 1320 to 120 gives 240.
            mySessionLength =  startingMinute < endingMinute
                                  ? endingMinute - startingMinute :
                                    endingMinute - startingMinute + MinutesInADay;
        }

        public TradingSession(int sessionDayMap, int startingMinute, 
                              int endingMinute)
        {
            Param.check(0 <= sessionDayMap && sessionDayMap <= 127);
            Param.check(0 <= startingMinute && startingMinute < MinutesInADay);
            Param.check(0 <= endingMinute && endingMinute <= MinutesInADay);
            mySessionDayMap = sessionDayMap;
            myStartingMinute = startingMinute;
            mySessionLength =  startingMinute < endingMinute
                                  ? endingMinute - startingMinute : endingMinute - startingMinute + MinutesInADay;
        }            

        public int SessionDayMap { get { return mySessionDayMap; } }

        public int StartingMinute { get { return myStartingMinute; } }

        public int LengthInMinutes { get { return mySessionLength; } }

        public readonly static int MinutesInADay = 1440;

        public bool Overlaps(TradingSession session)
        {
            Int32 startingMinute = session.StartingMinute;
            Int32 length = session.LengthInMinutes;
            Int32 sessionDaymap = session.SessionDayMap;

            Int32 daymap = this.mySessionDayMap;
            // Two sessions absolutely overlap if they share the same days and their times overlap
            if (RangesOverlap(this.myStartingMinute, this.mySessionLength, startingMinute, length))
                if ((daymap & sessionDaymap) != 0)
                    return true;

            // Sessions may also overlap when one of them runs past midnight into the next day.

            // we get this case by subtracting 1 day from the start time of "this"
            if (RangesOverlap(this.myStartingMinute - MinutesInADay, this.mySessionLength, startingMinute, length))
                // by shifting the daymap of "this" one day to the left
                if ((ShiftDaymapLeft(daymap) & sessionDaymap) != 0)
                    return true;

            // once again we use the daymap of "this" but we subtract 1 day from "session"'s starting minute
            if (RangesOverlap(this.myStartingMinute, this.mySessionLength, startingMinute - MinutesInADay, length))
                // by shifting "session"'s daymap one day forward or one day left
                if ((daymap & ShiftDaymapLeft(sessionDaymap)) != 0)
                    return true;

            return false;
        }

        public int NumberOfTradingDays
        {
            get
            {
                Int32 result = 0;
                for (Int32 i = 0; i < 7; i++)
                {
                    if ((mySessionDayMap & 1 << i) != 0)
                        result++;
                }
                return result;
            }
        }

        // Shift the daymap left or forward one day 6 here represents Sat (Sunday is 0)
        private static Int32 ShiftDaymapLeft(Int32 daymap)
        {
            // Moves each day to the next one and wraps Saturday (bit 64) around to Sunday (bit 1),
            // so 64 becomes 1 and 3 becomes 6. Bit 7 from the left shift is kept in the result,
            // but no mask test ever reads it.
            return ((daymap << 1) | ((daymap & 64) >> 6));
        }

        public bool Matches(Int32 dayOfWeek, Int32 minuteOfDay)
        {
            // endTime can pass MinutesInADay for overnight sessions, so the first test covers only
            // the part before midnight.
            Int32 endTime = myStartingMinute + mySessionLength;
           
            if ((myStartingMinute <= minuteOfDay && minuteOfDay < endTime) && 
                ((mySessionDayMap & 1 << dayOfWeek) != 0))
                return true;

            // if there is a minute of the day before the beginning of trading that is
            // supposedly within the trading session --
            if ((myStartingMinute <= MinutesInADay + minuteOfDay && MinutesInADay + minuteOfDay < endTime) && 
                // and that minute falls on a day when its shifted trading day is active --
                ((ShiftDaymapLeft(mySessionDayMap) & (1 << dayOfWeek)) != 0)) 
                // then we are inside the session.
                return true;

            return false;
        }

        public bool MatchesExtended(Int32 dayOfWeek, Int32 minuteOfDay)
        {
            // create an extended market hours reference by including the
            // extended market hour (60 minutes).
            Int32 endTime = myStartingMinute + mySessionLength + 60;
           
            if ((myStartingMinute <= minuteOfDay && minuteOfDay < endTime) && 
                ((mySessionDayMap & 1 << dayOfWeek) != 0))
                return true;

            // if there is a minute of the day before the beginning of trading that is
            // supposedly within the trading session --
            if ((myStartingMinute <= MinutesInADay + minuteOfDay && MinutesInADay + minuteOfDay < endTime) && 
                // and that minute falls on a day when its shifted trading day is active --
                ((ShiftDaymapLeft(mySessionDayMap) & (1 << dayOfWeek)) != 0)) 
                // then we are inside the session.
                return true;

            return false;
        }

        /// <returns>A string representation of the trading session</returns>
        public override string ToString()
        {
            string result = "";

            if ((mySessionDayMap & 1) != 0) result += "Sun ";
            if ((mySessionDayMap & 2) != 0) result += "Mon ";
            if ((mySessionDayMap & 4) != 0) result += "Tue ";
            if ((mySessionDayMap & 8) != 0) result += "Wed ";
            if ((mySessionDayMap & 16) != 0) result += "Thu ";
            if ((mySessionDayMap & 32) != 0) result += "Fri ";
            if ((mySessionDayMap & 64) != 0) result += "Sat ";

            Int32 startingHour = myStartingMinute / 60;
            Int32 startingMinute = myStartingMinute % 60;
            Int32 endingMinute = myStartingMinute + mySessionLength;
            // This wraps overnight ends into the next day. A session ending exactly at midnight
            // prints as 24:0 rather than 0:0.
            if (endingMinute > MinutesInADay) endingMinute -= MinutesInADay;
            Int32 endingHour = endingMinute / 60;
            Int32 endingMinuteOfHour = endingMinute % 60;

            // Minutes are printed without zero padding, so 9:05 is shown as 9:5.
            result += startingHour + ":" + startingMinute + "-" + endingHour + ":" + endingMinuteOfHour;

            return result;
        }
    
        /// <summary>
        /// Two sessions are equal only if all three fields match; the same hours written with
        /// different day maps count as different sessions.
        /// </summary>
        public bool Equals(TradingSession other)
        {
            return this.mySessionDayMap == other.mySessionDayMap && this.myStartingMinute == other.myStartingMinute
                && this.mySessionLength == other.mySessionLength;
        }

        private bool RangesOverlap(Int32 start1, Int32 length1, Int32 start2, Int32 length2)
        {
            // The ranges are half-open, so a session ending at minute 600 does not overlap one
            // that starts at 600.
            return (start2 < (start1 + length1)) && (start1 < (start2 + length2));
        }

}
}
