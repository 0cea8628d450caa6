/*
 * Moves a time cursor across tick times supplied by TickTraverserDataSupplier, with an int cookie
 * that is either a tick index or one of two markers for before the first tick and after the last.
 * On ticks, the cursor jumps from tick to tick. Outside them it steps by whole minutes and snaps
 * back onto the first or last tick when it reaches it. SetToSmallerOrEqualTime places the cursor
 * and yields the starting cookie; Increment and Decrement then take and update it by reference.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite {
  public class TickTraverser : TimeTraverser {
    private static TimeSpan ourOneMinute = new TimeSpan(0, 1, 0);
    /// <summary>
    /// Cookie markers. A valid cookie is one of these two or a tick index below the bar count;
    /// ERROR_COOKIE is not accepted as input.
    /// </summary>
    private const int AFTER_TICKS = -1;
    private const int BEFORE_TICKS = -2;
    private const int ERROR_COOKIE = -3;

    public TickTraverser(TickTraverserDataSupplier dataSupplier) {
      myDataSupplier = dataSupplier;
      myFinder = new Finder(dataSupplier);
    }
    
    public void Increment(ref DateTime t, ref int cookie) {
      Param.check(IsValidCookie(cookie));
      int barCount = myDataSupplier.GetBarCount();
      // With no ticks, every position counts as after the ticks, in both directions.
      if (barCount == 0) {
        t += ourOneMinute;
        cookie = AFTER_TICKS;
      } else if (0 <= cookie && (cookie < barCount - 1)) {
        cookie++;
        t = myDataSupplier.GetDateTimeOf(cookie);
      } else if (cookie == barCount - 1) {
        // Leaving the last tick moves to the next whole minute: 10:15:30 becomes 10:16:30,
        // truncated to 10:16:00.
        t += ourOneMinute;
        Time.TruncateToMinutePrecision(ref t);
        cookie = AFTER_TICKS;
      } else if (cookie == AFTER_TICKS) {
        t += ourOneMinute;
        cookie = AFTER_TICKS;
        // big skip possible, but not supported.
      } else if (cookie == BEFORE_TICKS) {
        // Example: with the first tick at 10:00:30 and t at 10:00:00, the step gives 10:01:00.
        // That passes the tick, so t snaps back to 10:00:30 with cookie 0.
        t += ourOneMinute;
        DateTime firstTickTime = myDataSupplier.GetDateTimeOf(0);
        if (t >= firstTickTime) {
          t = firstTickTime;
          cookie = 0;
        } else {
          cookie = BEFORE_TICKS;
        }
      }
      else {
        cookie = ERROR_COOKIE;
        // Behavior undefined. But let's leave the cursor as it is.
      }
    }

    public void Decrement(ref DateTime t, ref int cookie) {
      Param.check(IsValidCookie(cookie));
      int barCount = myDataSupplier.GetBarCount();
      if (barCount == 0) {
        t -= ourOneMinute;
        cookie = AFTER_TICKS;
      } else if (0 < cookie && (cookie < barCount)) {
        cookie--;
        t = myDataSupplier.GetDateTimeOf(cookie);
      } else if (cookie == 0) {
        // Stepping back from the first tick goes to the start of its minute if it has seconds
        // (10:00:30 to 10:00:00), or else a full minute earlier.
        DateTime truncTime = t;
        Time.TruncateToMinutePrecision(ref truncTime);
        if (truncTime == t) {
          t -= ourOneMinute;
        } else {
          t = truncTime;
        }
        cookie = BEFORE_TICKS;
        // big skip possible, but not supported.
      } else if (cookie == BEFORE_TICKS) {
        t -= ourOneMinute;
        cookie = BEFORE_TICKS;
      } else if (cookie == AFTER_TICKS) {
        // Mirror of the BEFORE_TICKS case in Increment: the step snaps to the last tick once it
        // reaches or passes it.
        t -= ourOneMinute;
        DateTime lastTickTime = myDataSupplier.GetDateTimeOf(barCount - 1);
        if (t <= lastTickTime) {
          t = lastTickTime;
          cookie = barCount - 1;
        } else {
          cookie = AFTER_TICKS;
        }
      }
      else{
        cookie = ERROR_COOKIE;
        // Behavior undefined. But let's leave the cursor as it is.
      }
    }

    public int SetToSmallerOrEqualTime(out DateTime t, DateTime reference) {
      int N = myDataSupplier.GetBarCount();
      if (N == 0) {
        t = reference; Time.TruncateToMinutePrecision(ref t);
        return AFTER_TICKS;
      }
      // The after-ticks zone begins at the minute following the last tick. With the last tick at
      // 10:15:30 that is 10:16:00, so a reference of 10:15:50 still resolves to a tick, while
      // 10:17:20 yields 10:17:00 and AFTER_TICKS.
      DateTime lastTickTimeNext = myDataSupplier.GetDateTimeOf(N - 1);
      lastTickTimeNext += ourOneMinute;
      Time.TruncateToMinutePrecision(ref lastTickTimeNext);
      if (lastTickTimeNext <= reference) {
        t = reference; Time.TruncateToMinutePrecision(ref t);
        return AFTER_TICKS;
      }
      DateTime firstTickTime = myDataSupplier.GetDateTimeOf(0);
      if (reference < firstTickTime) {
        t = reference; Time.TruncateToMinutePrecision(ref t);
        return BEFORE_TICKS;
      }
      // The shared Finder reads its target during Find, so SetTarget has to come first. t gets the
      // found tick's own time, not the reference.
      myFinder.SetTarget(reference);
      int pos = myFinder.Find(0, N - 1);
      t = myDataSupplier.GetDateTimeOf(pos);
      return pos;
    }

    private bool IsValidCookie(int cookie) {
      if (cookie == AFTER_TICKS || cookie == BEFORE_TICKS)
        return true;
      int barCount = myDataSupplier.GetBarCount();
      return (0 <= cookie && cookie < barCount);
    }

    private readonly TickTraverserDataSupplier myDataSupplier;

    /// <summary>
    /// Adapts the supplier's tick times to FindSmallerOrEqual by comparing the tick at a position
    /// with the target that was set last.
    /// </summary>
    private class Finder : FindSmallerOrEqual {
      public Finder(TickTraverserDataSupplier dataSupplier) {
        myDataSupplier = dataSupplier;
      }
      protected override ComparisonResult CompareElementAt(int pos) {
				DateTime t = myDataSupplier.GetDateTimeOf(pos);
        if(t < myTarget) {
          return ComparisonResult.SmallerThanTarget;
        } else if(t > myTarget) {
          return ComparisonResult.GreaterThanTarget;
        } else {
          return ComparisonResult.EqualToTarget;
        }
      }
      public void SetTarget(DateTime target) {
        myTarget = target;
      }
      private TickTraverserDataSupplier myDataSupplier;
      private DateTime myTarget;
    }
    private Finder myFinder;
  }
}
