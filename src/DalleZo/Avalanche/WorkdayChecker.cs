/*
 * Answers working-day questions from a weekday bitmask and a set of holiday day numbers, and
 * shares checkers by symbol. WorkdayCheckerImpl counts a day as working only when its weekday bit
 * is set and it is not a holiday. WorkdayCheckerImplProxy hands out wrappers around a static
 * per-symbol cache: Create registers a checker with count 1, and Reuse finds it and adds one. Each
 * proxy's Dispose releases one, and at zero the checker is disposed and dropped from the cache.
 */
using System;
using System.Collections;
using DalleZo.Utility;
using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

namespace DalleZo.Avalanche
{

public class WorkdayCheckerImpl : IWorkdayChecker {
    /// <summary>
    /// Bit n is set for a working weekday: Monday through Saturday use bits 1 to 6, and Sunday is
    /// moved from 0 to bit 7. A Monday to Friday week is therefore 0x3E and all seven days 0xFE.
    /// </summary>
    private int myWorkingDayOfWeekMask;
    /// <summary>
    /// Created on the first holiday, and null means there are no holidays. Keys and values are both
    /// the day number.
    /// </summary>
    private Hashtable myHolidayMap;

    /// <summary>
    /// Leaves the mask at 0, so no day counts as working until weekdays are added.
    /// </summary>
    public WorkdayCheckerImpl() {
    }
    
    public WorkdayCheckerImpl(bool setStandardWorkingWeekDays) {
        if (setStandardWorkingWeekDays) {
            SetStandardWorkingWeekDays();
        }
    }

    public void Dispose() {}

    /// <summary>
    /// Counts working days in the half-open range from the earlier date up to, but not including,
    /// the later one, and negates the count when d1 is not before d2. With a Monday to Friday week
    /// and no holidays, Monday to the next Monday gives 5, the reverse gives -5, and equal dates
    /// give 0.
    /// </summary>
    public int NumberOfWorkingDaysBetween(Date d1, Date d2) {
        int start = Math.Min(d1.TotalDays, d2.TotalDays);
        int end = Math.Max(d1.TotalDays, d2.TotalDays);
        int n = 0;
        for (int d = start; d < end; ++d) {
            if (isWorkingDay(d)) {
                ++n;
            }
        }
        if (d1 < d2)
            return n;
        else
            return -n;
    }

    public bool IsWorkingDay(Date d) {
        return isWorkingDay(d.TotalDays);
    }

    public bool IsHoliday(Date d) {
        return isHoliday(d.TotalDays);
    }

    public bool IsWorkingDayOfWeek(Date d) {
        return isWorkingWeekDay(d.TotalDays);
    }

    public void ClearHolidays() {
        myHolidayMap = null;
    }

    public void AddHoliday(int year, int month, int day) {
         addHoliday(DateUtil.EncodeDate(year, month, day));
    }
       
    public void AddHoliday(Date d) {
        addHoliday(d.TotalDays);
    }
    
    private void addHoliday(int encodedDate) {
        if (myHolidayMap == null) {
            myHolidayMap = new Hashtable();
        }
        // Hashtable.Add throws on a key that is already present, so adding the same holiday twice
        // fails.
        myHolidayMap.Add(encodedDate, encodedDate);
    }

    private bool isWorkingDay(int encodedDate) {
        if (!isWorkingWeekDay(encodedDate)) {
            return false;
        }
        if (isHoliday(encodedDate)) {
            return false;
        }
        return true;
    }

    private bool isHoliday(int encodedDate) {
        if (myHolidayMap == null) {
            return false;
        }
        return myHolidayMap.Contains(encodedDate);
    }

    /// <summary>
    /// Maps Sunday to 7 in the same way as AddWorkingWeekDay, so both agree on bit positions.
    /// </summary>
    private bool isWorkingWeekDay(int encodedDate) {
        int wd = (int) DateUtil.GetWeekday(encodedDate);
        if (wd == (int) DayOfWeek.Sunday) {
            wd = (int) DayOfWeek.Sunday + 7;
        }
        return ((myWorkingDayOfWeekMask & (1 << wd)) != 0);
    }

    public void AddWorkingWeekDay(DayOfWeek dayOfWeek) {
        int wd = (int) dayOfWeek;
        if (wd == (int) DayOfWeek.Sunday) {
            wd = (int) DayOfWeek.Sunday + 7;
        }
        myWorkingDayOfWeekMask |= (1 << wd);
    }

    public void SetAllWorkingWeekDays() {
        ClearAllWorkingWeekDays();
        AddWorkingWeekDay(DayOfWeek.Monday);
        AddWorkingWeekDay(DayOfWeek.Tuesday);
        AddWorkingWeekDay(DayOfWeek.Wednesday);
        AddWorkingWeekDay(DayOfWeek.Thursday);
        AddWorkingWeekDay(DayOfWeek.Friday);
        AddWorkingWeekDay(DayOfWeek.Saturday);
        AddWorkingWeekDay(DayOfWeek.Sunday);
    } 
    
    public void SetStandardWorkingWeekDays() {
        ClearAllWorkingWeekDays();
        AddWorkingWeekDay(DayOfWeek.Monday);
        AddWorkingWeekDay(DayOfWeek.Tuesday);
        AddWorkingWeekDay(DayOfWeek.Wednesday);
        AddWorkingWeekDay(DayOfWeek.Thursday);
        AddWorkingWeekDay(DayOfWeek.Friday);
    } 
    
    public void ClearAllWorkingWeekDays() {
        myWorkingDayOfWeekMask = 0;
    }  
    
    /// <summary>
    /// The mask must use the bit layout described on myWorkingDayOfWeekMask.
    /// </summary>
    public void SetWorkingWeekDaysMask(int wdMask) {
        myWorkingDayOfWeekMask = wdMask;
    }  
}

public class WorkdayCheckerImplProxy : IWorkdayChecker {
    private SymbolName mySymbolName;
    private WorkdayCheckerImpl myInner;
    private static WorkdayCheckerImplCache ourCache = new WorkdayCheckerImplCache();

    public static IWorkdayChecker Reuse(SymbolName symbolName) {
        WorkdayCheckerImpl wdc = ourCache.Reuse(symbolName);
        if (wdc == null) {
            return null;
        }
        return new WorkdayCheckerImplProxy(symbolName, wdc);
    }

    public static IWorkdayChecker Create(SymbolName symbolName, WorkdayCheckerImpl innerChecker) {
        ourCache.Define(symbolName, innerChecker);
        return new WorkdayCheckerImplProxy(symbolName, innerChecker);
    }

    private WorkdayCheckerImplProxy(SymbolName symbolName, WorkdayCheckerImpl innerChecker) {
        mySymbolName = symbolName;
        myInner = innerChecker;
    }

    public void Dispose() {
        myInner = null;
        ourCache.Release(mySymbolName);
    }

    public bool IsWorkingDay(Date d) {
        return myInner.IsWorkingDay(d);
    }

    public int NumberOfWorkingDaysBetween(Date d1, Date d2) {
        return myInner.NumberOfWorkingDaysBetween(d1, d2);
    }

    internal class WorkdayCheckerImplCache {
        private class Elem {
            public WorkdayCheckerImpl WorkdayChecker;
            public int RefCount;
            public Elem(WorkdayCheckerImpl workdayChecker) {
                WorkdayChecker = workdayChecker;
                RefCount = 1;
            }
        }
        
        private Hashtable myElems = new Hashtable();

        /// <summary>
        /// Replaces any existing entry for the symbol and restarts its count at 1.
        /// </summary>
        public void Define(SymbolName symbolName, WorkdayCheckerImpl workdayChecker) {
            myElems[symbolName] = new Elem(workdayChecker);
        }

        public WorkdayCheckerImpl Reuse(SymbolName symbolName) {
            Elem elem = (Elem) myElems[symbolName];
            if (elem == null) {
                return null;
            }
            ++(elem.RefCount);
            return elem.WorkdayChecker;
        }

        /// <summary>
        /// Unknown symbols are ignored.
        /// </summary>
        public void Release(SymbolName symbolName) {
            Elem elem = (Elem) myElems[symbolName];
            if (elem != null) {
                --(elem.RefCount);
                if (elem.RefCount <= 0) {
                    elem.WorkdayChecker.Dispose();
                    myElems.Remove(symbolName);
                }
            }
        }
    }
}

} // DalleZo.Avalanche
