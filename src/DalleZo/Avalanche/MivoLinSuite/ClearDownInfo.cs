/*
 * Decides whether an exchange's data should be cleared down, using a weekly schedule of at most
 * one H:M time per day. The constructor turns that schedule into minutes from the start of the
 * week, where day 0 lines up with DayOfWeek.Sunday. The TimeZoneOffset setter gives the exchange's
 * offset from UTC in minutes, and both ShouldClearDown overloads add it before comparing. One
 * overload asks whether a last update came before the most recent scheduled clear-down. The other
 * asks whether a given UTC minute of the week is exactly a clear-down minute.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using DalleZo.Utility;

namespace DalleZo.Avalanche.MivoLinSuite
{
    class ClearDownInfo {
        private string myExchange;
        /// <summary>
        /// In ascending order when every time falls within its own day; the backward search in
        /// ShouldClearDown relies on that order.
        /// </summary>
        private int[] myClearDownMinutes;
        private int myTimeZoneOffsetMinutes;
        private bool myTimeZoneOffsetValid;

        private const int AWEEK = 7 * 24 * 60;

        /// <summary>
        /// weeklyTimes needs at least seven entries, with index 0 for Sunday. An entry that is
        /// null, not of the form H:M, or fails to parse adds nothing.
        /// </summary>
        public ClearDownInfo(string exchange, string[] weeklyTimes) {
            myTimeZoneOffsetValid = false;
            myExchange = exchange;
            ArrayList clearDownMinutes = new ArrayList();
            char[] sep = {':'};
            String[] time, tempTimes;
            int day, dayMins, hr, min;

            for (day = 0; day < 7; day++) {
                if (weeklyTimes[day] != null) {
                    try {
                        time = weeklyTimes[day].Split(sep,3);
                        if (time.Length == 2) {
                            hr = Int32.Parse(time[0]);
                            min = Int32.Parse(time[1]);
                            // Example: day 1 with "17:30" gives ((1*24)+17)*60+30 = 2490.
                            dayMins = ((day * 24) + hr) * 60 + min;

                            clearDownMinutes.Add(dayMins);
                        }
                    } catch (Exception) {}
                }
            }

            myClearDownMinutes = (int[])clearDownMinutes.ToArray(typeof(System.Int32));
        }

        /// <summary>
        /// Minutes added to UTC to get exchange time, e.g. -360 for an exchange six hours behind.
        /// If never set, it stays 0.
        /// </summary>
        public int TimeZoneOffset
	     {
	         set
	         {
	             myTimeZoneOffsetMinutes = value;
	             myTimeZoneOffsetValid = true;
	         }
	     }
       
        public int TimeZoneOffsetValid
        {
            get
            {
                if (myTimeZoneOffsetValid)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
		
        public string Exchange {
            get {
                return myExchange;
            }
        }

        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ShouldClearDown(DateTime currentTimeUTC, DateTime lastUpdateTimeUTC) {
            //Watch for situation where exchange time is behind GMT (eg Chicago -6 hrs)
            //and the local time is a new day.
            //    eg exchange time 13:38 a Monday is 19:38 Sunday in GMT, so clear down
            //    on the following day's message would fail if we don't consider exchange time.

            DateTime currentExchangeTime = currentTimeUTC + TimeSpan.FromMinutes(myTimeZoneOffsetMinutes);
            DateTime lastUpdateExchangeTime = lastUpdateTimeUTC + TimeSpan.FromMinutes(myTimeZoneOffsetMinutes);
            
            int dayMins = ((int)currentExchangeTime.DayOfWeek)*24*60;
            int curHrMin  = currentExchangeTime.Hour*60 + dayMins;
            int curTimeInMins = currentExchangeTime.Minute + curHrMin;
            int i, diffMin;

            if (myClearDownMinutes.Length == 0) {
                return false;
            }
            // Finds the latest clear-down at or before now; i ends at -1 when now comes before
            // every entry this week.
            for (i = myClearDownMinutes.Length-1; i >= 0; i--) {
                if (myClearDownMinutes[i] <= curTimeInMins) {
                    break;
                }
            }
            if (i >= 0) {
                diffMin = curTimeInMins - myClearDownMinutes[i];
            }
            else {
                // Wraps to the last clear-down of the previous week. Example: with only 2490
                // scheduled and now Sunday 10:00 (600), diffMin = -2490 + 600 + 10080 = 8190,
                // which points back to the previous Monday 17:30.
                diffMin = -myClearDownMinutes[myClearDownMinutes.Length-1] + curTimeInMins + AWEEK;
            }

            TimeSpan offset  = TimeSpan.FromMinutes(diffMin);
            DateTime d = currentExchangeTime - offset;
            Time.TruncateToMinutePrecision(ref d);
            // True when the last update came before that most recent clear-down moment.
            return lastUpdateExchangeTime < d;
        }

        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ShouldClearDown(int weeklyMinuteUTC) {
            // Shifts to exchange time and wraps once into 0..AWEEK-1, so the input must lie within
            // one week of that range. Example: 2850 (Monday 23:30 UTC) with offset -360 gives
            // 2490, matching Monday 17:30.
            int normWeeklyMin = weeklyMinuteUTC + myTimeZoneOffsetMinutes;

            if (normWeeklyMin < 0) {
                normWeeklyMin += AWEEK;
            }
            if (normWeeklyMin >= AWEEK) {
                normWeeklyMin -= AWEEK;
            }
            // Only an exact minute match counts, so a check at any other minute returns false.
            for (int i = 0; i < myClearDownMinutes.Length; i++) {
                if (normWeeklyMin == myClearDownMinutes[i]) {
                    return true;
                }
            }

            return false;
        }

    } // end class ClearDownInfo

} // end namespace DalleZo.Avalanche.MivoLinSuite
