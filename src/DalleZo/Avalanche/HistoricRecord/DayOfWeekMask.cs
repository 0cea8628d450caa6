namespace DalleZo.Avalanche.HistoricRecord {
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

    /// <summary>
    /// simple representation of a set of DayOfWeek values,
    /// stored as a bitmask with one bit per day
    /// </summary>
    public class DayOfWeekMask {

        /// <summary>
        /// a mask representation of all days-of-week selected
        /// </summary>
        public static readonly DayOfWeekMask ALL = new DayOfWeekMask().SetAll();
        /// <summary>
        /// Bits 1 through 5 make 62, i.e. Monday..Friday with Sunday (bit 0) and Saturday (bit 6)
        /// left clear.
        /// </summary>
        public static readonly DayOfWeekMask WORKDAYS = new DayOfWeekMask().SetMondayToFriday();

        #region constructors

        /// <summary>
        /// initialize to empty mask
        /// </summary>
        public DayOfWeekMask() {
            // An empty mask: Contains is false for every day, and ContainsAll of it from any other
            // mask is true.
            myDayOfWeekMask = 0;
        }

        /// <summary>
        /// initialize from another mask
        /// </summary>
        /// <param name="mask">mask to use for this mask</param>
        public DayOfWeekMask(DayOfWeekMask mask) {
            // Copies the bit value, so later changes to either mask do not affect the other.
            myDayOfWeekMask = mask.myDayOfWeekMask;
        }

        /// <summary>
        /// initialize from some day-of-week
        /// </summary>
        /// <param name="dow">day-of-week to set in newly created mask</param>
        public DayOfWeekMask(DayOfWeek dow) {
            // Set clears before adding, which here only repeats the zero default of a new field.
            Set(dow);
        }

        /// <summary>
        /// initialize from a list of days-of-weeks
        /// </summary>
        /// <param name="list">the list of days-of-week</param>
        public DayOfWeekMask(IList<DayOfWeek> list) {
            Set(list);
        }

        #endregion constructors

        #region operations

        /// <summary>
        /// return true if this mask has this day-of-week set
        /// </summary>
        /// <param name="dow">the day-of-week</param>
        /// <returns>true if contained</returns>
        public bool Contains(DayOfWeek dow) { return 0 != (myDayOfWeekMask & dowMask(dow)); }

        /// <summary>
        /// same as contains(dt.DayOfWeek)
        /// </summary>
        /// <param name="dt">the date whose day-of-week is tested</param>
        /// <returns>boolean</returns>
        public bool Contains(DateTime dt) { return Contains(dt.DayOfWeek); }

        /// <summary>
        /// return true if one or more days is set in both masks
        /// </summary>
        /// <param name="mask">a mask to compare against this</param>
        /// <returns>true if any of the days-of-week are set in both masks</returns>
        public bool ContainsAny(DayOfWeekMask mask) { return 0 != (myDayOfWeekMask & mask.myDayOfWeekMask); }

        /// <summary>
        /// return true if one or more days in the input list is set in this mask
        /// </summary>
        /// <param name="list">the days-of-week to test</param>
        /// <returns>true if one or more of the days in the input list is set in this mask</returns>
        public bool ContainsAny(IList<DayOfWeek> list) {
            // An empty list returns false.
            foreach (DayOfWeek dow in list)
                if (Contains(dow))
                    return true;
            return false;
        }

        /// <summary>
        /// return true if every day that is set in the input mask is set in this mask also
        /// </summary>
        /// <param name="mask">the mask whose days are tested</param>
        /// <returns>true if every day set in the input mask is set in this mask</returns>
        public bool ContainsAll(DayOfWeekMask mask) { return (myDayOfWeekMask & mask.myDayOfWeekMask) == mask.myDayOfWeekMask; }

        /// <summary>
        /// return true if every day in the input list is set in this mask
        /// </summary>
        /// <param name="list">the days-of-week to test</param>
        /// <returns>false if some day set in the input list is not set in the mask</returns>
        public bool ContainsAll(IList<DayOfWeek> list) {
            // An empty list returns true.
            foreach (DayOfWeek dow in list)
                if (!Contains(dow))
                    return false;
            return true;
        }

        /// <summary>
        /// return the underlying bit-map representation of the mask                   
        /// </summary>
        public int BitMask { get { return myDayOfWeekMask; } }

        /// <summary>
        /// clear all days from the mask
        /// </summary>
        public void Clear() { myDayOfWeekMask = 0; }

        /// <summary>
        /// set this mask from a day-of-week
        /// </summary>
        /// <param name="dow">the day-of-week</param>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask Set(DayOfWeek dow) { Clear(); return Add(dow); }

        /// <summary>
        /// change the value of this mask to the input mask
        /// </summary>
        /// <param name="mask">the new mask</param>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask Set(DayOfWeekMask mask) { Clear(); return Add(mask); }

        /// <summary>
        /// change the value of this mask to the days in the input list
        /// </summary>
        /// <param name="list">the day-of-week list</param>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask Set(IList<DayOfWeek> list) { Clear(); return Add(list); }

        /// <summary>
        /// set this week mask to all days
        /// </summary>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask SetAll() { myDayOfWeekMask = 127; return this; }

        /// <summary>
        /// set this week mask to Monday to Friday (no weekend)
        /// </summary>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask SetMondayToFriday() { myDayOfWeekMask = 62; return this; }

        /// <summary>
        /// add a day to set
        /// </summary>
        /// <param name="dow">the day to add</param>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask Add(DayOfWeek dow) { myDayOfWeekMask |= dowMask(dow); return this; }

        /// <summary>
        /// add all days from a mask
        /// </summary>
        /// <param name="mask">the mask containing some days that we should add to our set</param>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask Add(DayOfWeekMask mask) { myDayOfWeekMask |= mask.myDayOfWeekMask; return this; }

        /// <summary>
        /// add multiple days to this mask from an input list
        /// </summary>
        /// <param name="list">the days-of-week to add to this mask</param>
        /// <returns>this mask after this operation</returns>
        public DayOfWeekMask Add(IList<DayOfWeek> list) { foreach (DayOfWeek dow in list) Add(dow); return this; }

        /// <summary>
        /// Removing a day that is not set leaves the mask unchanged.
        /// </summary>
        public DayOfWeekMask Remove(DayOfWeek dow) { myDayOfWeekMask &= ~dowMask(dow); return this; }

        public DayOfWeekMask Remove(DayOfWeekMask mask) { myDayOfWeekMask &= ~mask.myDayOfWeekMask; return this; }
        
        /// <summary>
        /// Removes each listed day in turn; duplicates and absent days have no effect.
        /// </summary>
        public DayOfWeekMask Remove(IList<DayOfWeek> list) { foreach (DayOfWeek dow in list) Remove(dow); return this; }

        /// <summary>
        /// Days come out in Sunday-first order regardless of the order they were added.
        /// </summary>
        public DayOfWeek[] AsArray() {
            List<DayOfWeek> list = new List<DayOfWeek>();
            addIfExists(list, DayOfWeek.Sunday);
            addIfExists(list, DayOfWeek.Monday);
            addIfExists(list, DayOfWeek.Tuesday);
            addIfExists(list, DayOfWeek.Wednesday);
            addIfExists(list, DayOfWeek.Thursday);
            addIfExists(list, DayOfWeek.Friday);
            addIfExists(list, DayOfWeek.Saturday);
            return list.ToArray();
        }

        /// <summary>
        /// Produces ascending digits, one per set day (Monday to Friday gives "12345"); an empty
        /// mask gives an empty string. The output is the format SetString_Digits and Parse read
        /// back, and the history factory uses it in its cache key.
        /// </summary>
        public string ToString_Digits() {
            StringBuilder sb = new StringBuilder();
            for (int ii = 0; ii <= 6; ii++) {
                if (Contains((DayOfWeek)ii))
                    sb.Append((char)('0' + ii));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Clears first, so on failure the mask keeps only the digits read before the bad
        /// character; "15x" leaves Monday and Friday set and returns false. An empty string yields
        /// an empty mask and true. Duplicate digits are harmless.
        /// </summary>
        public bool SetString_Digits(string s) {
            Clear();
            foreach (char c in s) {
                // Subtracting '0' makes any non-digit fall outside 0..6, so one range test rejects
                // letters, spaces and '7'-'9' alike.
                int i = c - '0';
                if (i < 0 || i > 6) { return false; }
                Add((DayOfWeek)i);
            }
            return true;
        }

        private void addIfExists(List<DayOfWeek> list, DayOfWeek dow) {
            if (Contains(dow)) {
                list.Add(dow);
            }
        }

        #endregion operations

        // the bitmask value
        private int myDayOfWeekMask;

        /// <summary>
        /// All seven day bits set: 1+2+4+8+16+32+64 = 127, the same value SetAll stores.
        /// </summary>
        private int fullMask() { return 127; }
        /// <summary>
        /// DayOfWeek runs Sunday=0 .. Saturday=6, so each day maps to one bit from 1 to 64;
        /// Wednesday (3) gives 8.
        /// </summary>
        private int dowMask(DayOfWeek dow) { return 1 << (int)dow; }

        /// <summary>
        /// create a mask from a string of day-of-week digits (0 = Sunday .. 6 = Saturday)
        /// </summary>
        /// <param name="s">the digit string</param>
        /// <returns>new DOWMask, null if input string is invalid</returns>
        public static DayOfWeekMask  Parse(string s) {
            // Null rather than a partial mask is returned whenever any character is not 0..6.
            DayOfWeekMask mask = new DayOfWeekMask();
            bool status = mask.SetString_Digits(s);
            if (!status)
                return null;
            return mask;
        }
    }
}
