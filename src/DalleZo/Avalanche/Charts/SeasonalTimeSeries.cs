/*
 * Shifts an input time series forward by the distance from its season year to the current year, so
 * that bars from a past season line up with this year's calendar. The constructor works out the
 * offsets first and then the shifted first and last times. The handlers bound to the input's
 * events recompute those values and re-raise each event with the changed range moved by the same
 * offset. Daily series shift by whole days, with a separate offset from March onward to absorb
 * leap-year differences. Weekly and monthly series step a time iterator by a bar count, and any
 * other aggregation gets no shift. DailyRestrictedIterator masks values that fall outside a
 * month/day window of one season.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Utilities;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// Holds one reference on the input for its whole life: it is taken in the constructor and
    /// released in dispose.
    /// </summary>
    public class SeasonalTimeSeries : RefCountedImpl, TimeSeries, StatusSource
    {
        private readonly TimeSeries myInput;
        /// <summary>
        /// Season year, used as the year of a January 1 date when the offset is worked out.
        /// </summary>
        private readonly int mySeason;
        /// <summary>
        /// Units depend on the aggregation: days for daily, weeks for weekly, months for monthly.
        /// For non-daily series it is used as a number of iterator steps.
        /// </summary>
        private int myDisplacement;
        /// <summary>
        /// Daily offset applied to dates in March or later. It differs from myDisplacement by one
        /// day when exactly one of the two years is a leap year.
        /// </summary>
        private int myDisplacementAfterFebruary;
        private DateTime myLastTime;
        private DateTime myFirstTime;

        public SeasonalTimeSeries(TimeSeries input, int season)
        {
            myInput = input;
            mySeason = season;
            myInput.IncrementRefCount();
            // Must run before CalcLastTime and CalcFirstTime, because both read the offsets.
            CalcDisplacement();
            CalcLastTime();
            CalcFirstTime();
            // Paired with Unbind in dispose. The handlers below carry ListensTo attributes that
            // name myInput and its events.
            EventBinder.Bind(this,typeof(SeasonalTimeSeries));
        }

        private DateTime GetWeekBeginning(DateTime d)
        {
            // Steps back one day at a time, at most six times, and returns a Sunday unchanged. For
            // example, Wednesday 1 January 2025 becomes Sunday 29 December 2024.
            while (d.DayOfWeek != DayOfWeek.Sunday)
                d = d.Subtract (TimeSpan.FromDays (1.0));
            return d;
        }

        private void CalcDisplacement()
        {
            // Reads the clock, so the offsets reflect the year at the moment this runs. They are
            // recomputed only here in the constructor and on TimelineChanged.
            int currentYear = DateTime.Now.Year;
            int years = currentYear - mySeason;

            Aggregation aggregation = GetAggregation();
            if (aggregation == Aggregation.Daily)
            {
                // Season 2020 against 2024 gives 1461 days; both years are leap years, so the
                // after-February offset stays 1461.
                TimeSpan diff = new DateTime(currentYear, 1, 1) - new DateTime(mySeason, 1, 1);
                myDisplacement = diff.Days;
                myDisplacementAfterFebruary = myDisplacement;
                // Season 2023 against 2024 gives 365 for January and February and 366 after. 1
                // March 2023 plus 366 days is 1 March 2024, because the span crosses 29 February.
                if (DateTime.IsLeapYear(currentYear) && !DateTime.IsLeapYear(mySeason))
                    ++myDisplacementAfterFebruary;
                else if (DateTime.IsLeapYear(mySeason) && !DateTime.IsLeapYear(currentYear))
                    --myDisplacementAfterFebruary;
            }
            else if (aggregation == Aggregation.Weekly)
            {
                // Both ends are Sundays, so the difference is an exact multiple of seven and the
                // division gives whole weeks.
                TimeSpan diff = GetWeekBeginning(new DateTime(currentYear, 1, 1)) - GetWeekBeginning(new DateTime(mySeason, 1, 1));
                myDisplacement = diff.Days / 7;
                myDisplacementAfterFebruary = myDisplacement;
            }
            else if (aggregation == Aggregation.Monthly)
            {
                // Each year between the season and now counts as twelve monthly bars.
                myDisplacement = years * 12;
                myDisplacementAfterFebruary = myDisplacement;
            }
            else
            {
                // Any other aggregation is left unshifted.
                myDisplacement = 0;
                myDisplacementAfterFebruary = 0;
            }
        }

        public DateTime LastTime => myLastTime;

        public DateTime FirstTime => myFirstTime;

        /// <summary>
        /// Reports a first time only for daily series, even though CalcFirstTime computes a value
        /// for any aggregation whose input has one.
        /// </summary>
        public bool HasFirstTime => GetAggregation() == Aggregation.Daily;

        public TimeSeriesDataInfo GetDataInfo()
        {
            return myInput.GetDataInfo();
        }

        /// <summary>
        /// Snaps the input's first time to a point on its own timeline, then shifts it. If the
        /// input has no first time, MinValue is used.
        /// </summary>
        private void CalcFirstTime()
        {
            if (myInput.HasFirstTime)
            {
                Aggregation aggregation = GetAggregation();

                TimeIterator sourceWindowEnd = myInput.GetSmallerOrEqualTimeIterator(myInput.FirstTime);
                DateTime sourceWindowEndTime = sourceWindowEnd.Time;

                // Month 1 or 2 takes the base offset and later months take the after-February
                // offset, both counted in days.
                if (aggregation == Aggregation.Daily)
                    myFirstTime = sourceWindowEnd.Time.Add(TimeSpan.FromDays(sourceWindowEnd.Time.Month <= 2 ? myDisplacement : myDisplacementAfterFebruary));
                else
                {
                    // Steps myDisplacement points along the input's timeline, so the shifted bound
                    // lands on a real bar time.
                    MoveTimeIterator(sourceWindowEnd, myDisplacement);
                    myFirstTime = sourceWindowEnd.Time;
                }
            }
            else
                myFirstTime = DateTime.MinValue;
        }

        /// <summary>
        /// Same mapping as CalcFirstTime, applied to the input's last time. The input's first-time
        /// flag is not checked here.
        /// </summary>
        private void CalcLastTime()
        {
            Aggregation aggregation = GetAggregation();
            TimeIterator sourceWindowEnd = myInput.GetSmallerOrEqualTimeIterator(myInput.LastTime);
            DateTime sourceWindowEndTime = sourceWindowEnd.Time;

            if (aggregation == Aggregation.Daily)
                myLastTime = sourceWindowEnd.Time.Add(TimeSpan.FromDays(sourceWindowEnd.Time.Month <= 2 ? myDisplacement : myDisplacementAfterFebruary));
            else
            {
                MoveTimeIterator(sourceWindowEnd, myDisplacement);
                myLastTime = sourceWindowEnd.Time;
            }
        }

        public bool Expired => myInput.Expired;

        protected override void dispose()
        {
            EventBinder.Unbind(this, typeof(SeasonalTimeSeries));
            myInput.DecrementRefCount();
        }

#pragma warning disable 67
        public event BarsInRangeChanged BarsInRangeChanged;
        public event TimelineIdentityChanged TimelineIdentityChanged;
        public event TimelineChanged TimelineChanged;
        public event LastTimeChanged LastTimeChanged;
        public event FirstTimeChanged FirstTimeChanged;
        public event StatusChanged StatusChangedEvent;
        public event FieldsChanged FieldsChanged;
#pragma warning restore 67

        /// <summary>
        /// Re-raises the input's status change with this wrapper as the source.
        /// </summary>
        [ListensTo("myInput", "StatusChangedEvent")]
        public void OnInnerStatusChanged(StatusSource source)
        {
            if (StatusChangedEvent != null)
                StatusChangedEvent(this);
        }

        /// <summary>
        /// Raises the whole range, MinValue to MaxValue, because new offsets can move every bar.
        /// </summary>
        [ListensTo("myInput", "TimelineChanged")]
        public void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
        {
            // The offsets are recomputed before the bounds because both bounds depend on them.
            CalcDisplacement();
            CalcLastTime ();
            CalcFirstTime();
            if (TimelineChanged != null)
            {
                TimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
            }
        }

        [ListensTo("myInput", "BarsInRangeChanged")]
        public void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
        {
            // Translates the input's changed range into shifted times before re-raising it.
            if (BarsInRangeChanged != null)
            {
                // A zero offset means input times and shifted times coincide.
                if (myDisplacement == 0)
                    BarsInRangeChanged(this, from, to, changedField);
                else
                    try
                    {
                        if (GetAggregation() == Aggregation.Daily)
                        {
                            DateTime start = from.Add(TimeSpan.FromDays(from.Month <= 2 ? myDisplacement : myDisplacementAfterFebruary));
                            // An open-ended MaxValue is passed through as is, since adding days to
                            // it would throw.
                            DateTime end = to == DateTime.MaxValue ? to : to.Add(TimeSpan.FromDays(to.Month <= 2 ? myDisplacement : myDisplacementAfterFebruary));
                            BarsInRangeChanged(this, start, end, changedField);
                        }
                        else
                        {
                            // Each end is snapped to an input bar, then moved myDisplacement steps
                            // along the input's timeline.
                            TimeIterator it = myInput.GetSmallerOrEqualTimeIterator (from);
                            MoveTimeIterator (it, myDisplacement);
                            DateTime start = it.Time;
                            it = myInput.GetSmallerOrEqualTimeIterator (to);
                            MoveTimeIterator (it, myDisplacement);
                            DateTime end = it.Time;
                            BarsInRangeChanged(this, start, end, changedField);
                        }
                    }
                    catch
                    {
                        // Any failure while translating the range is reported as a change over the
                        // whole series.
                        BarsInRangeChanged(this, DateTime.MinValue, DateTime.MaxValue, changedField);
                    }
            }
        }

        [ListensTo("myInput", "FieldsChanged")]
        public void OnFieldsChanged(TimeSeries source)
        {
            if (FieldsChanged != null)
                FieldsChanged(this);
        }

        [ListensTo("myInput", "TimelineIdentityChanged")]
        public void OnTimelineIdentityChanged(Timeline source)
        {
            if (TimelineIdentityChanged != null)
                TimelineIdentityChanged(this);
        }

        [ListensTo("myInput", "LastTimeChanged")]
        public void OnLastTimeChanged(Timeline source)
        {
            // Only the last bound is refreshed; the offsets stay as they were.
            CalcLastTime();
            if (LastTimeChanged != null)
                LastTimeChanged(this);
        }

        [ListensTo("myInput", "FirstTimeChanged")]
        public void OnFirstTimeChanged(Timeline source)
        {
            CalcFirstTime();
            if (FirstTimeChanged != null)
                FirstTimeChanged(this);
        }

        /// <summary>
        /// Takes d in shifted time, maps it back into the input's time, and returns an iterator
        /// that adds the offset back.
        /// </summary>
        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            if (myDisplacement != 0)
            {
                if (GetAggregation() == Aggregation.Daily)
                {
                    // The month test uses the shifted date. With season 2023 in 2024, 5 March 2024
                    // minus 366 days gives 5 March 2023.
                    DateTime before = d.Subtract(TimeSpan.FromDays(d.Month <= 2 ? myDisplacement : myDisplacementAfterFebruary));
                    return new SeasonalIterator(myInput.GetSmallerOrEqualIterator(before), myDisplacement, myDisplacementAfterFebruary);
                }
                else
                {
                    // Snaps d to the input's timeline and steps back myDisplacement points.
                    // DisplacedIterator then reports each bar's time that many steps forward.
                    TimeIterator it = myInput.GetSmallerOrEqualTimeIterator(d);
                    MoveTimeIterator(it, -myDisplacement);
                    return new DisplacedIterator(myInput.GetSmallerOrEqualIterator(it.Time), myInput, myDisplacement);
                }
            }
            else
            {
                Aggregation aggregation = GetAggregation();
                // CalcDisplacement leaves the offset at zero for any other aggregation, so such
                // series always return an empty iterator here.
                if (aggregation == Aggregation.Daily || aggregation == Aggregation.Weekly || aggregation == Aggregation.Monthly)
                    return myInput.GetSmallerOrEqualIterator(d);
                else
                    return new EmptyTimeSeriesIterator();
            }
        }

        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            // Daily series take their time axis from a SimulatedTimeIterator started at d rather
            // than from the input's bars. Other aggregations reuse the input's unshifted timeline.
            if (GetAggregation() == Aggregation.Daily)
                return new SimulatedTimeIterator(d, new DayTraverser(DayOfWeek.Sunday, DayOfWeek.Saturday));

            return myInput.GetSmallerOrEqualTimeIterator(d);
        }

        public Aggregation GetAggregation()
        {
            return myInput.GetAggregation();
        }

        public CanonicalSession[] GetSessions()
        {
            return myInput.GetSessions();
        }

        /// <summary>
        /// Returns the wrapper itself rather than forwarding, so the shifted series has an identity
        /// distinct from its input.
        /// </summary>
        public Object GetIdentity()
        {
            return this;
        }

        public StatusCode StatusCode => myInput.StatusCode;
        public StatusDescription StatusDescription => myInput.StatusDescription;

        public TimeSeriesField[] Fields => myInput.Fields;
        public TimeSeriesField DefaultField => myInput.DefaultField;

        /// <summary>
        /// Reads values from the input iterator but reports each bar's time as the point
        /// myDisplacement steps ahead on the input timeline.
        /// </summary>
        class DisplacedIterator : MarshalByRefObject, TimeSeriesIterator
        {
            private readonly TimeSeriesIterator myInput;
            /// <summary>
            /// Tracks the input's current position on the timeline, while myDistanceIterator tracks
            /// that position shifted. Both stay null until Time is first read.
            /// </summary>
            private TimeIterator myCurPosIterator;
            private TimeIterator myDistanceIterator;
            private readonly Timeline myInputTimeline;
            private readonly int myDisplacement;

            public DisplacedIterator(TimeSeriesIterator input, Timeline timeline, int displacement)
            {
                Param.NotNull(input, timeline);

                myInput = input;
                myInputTimeline = timeline;
                myDisplacement = displacement;
            }

            /// <summary>
            /// A null lease makes the remoting lifetime unlimited for this MarshalByRefObject.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }

            public bool Increment()
            {
                // If the input cannot move, the cached time iterators are left untouched.
                if (!myInput.Increment())
                    return false;

                if (myCurPosIterator != null)
                {
                    myCurPosIterator.Increment();
                    // If the timeline step matches the input's new time, the shifted iterator
                    // advances in step. Otherwise both are dropped and rebuilt on the next Time
                    // read.
                    if (myInput.Time == myCurPosIterator.Time)
                        myDistanceIterator.Increment();
                    else
                    {
                        myDistanceIterator = null;
                        myCurPosIterator = null;
                    }
                }

                return true;
            }

            public bool Decrement()
            {
                if (!myInput.Decrement())
                    return false;

                if (myCurPosIterator != null)
                {
                    myCurPosIterator.Decrement();
                    // At the head the input's time is not compared, and the shifted iterator
                    // simply steps back.
                    if (myInput.IsAtHead() || myInput.Time == myCurPosIterator.Time)
                        myDistanceIterator.Decrement();
                    else
                    {
                        myDistanceIterator = null;
                        myCurPosIterator = null;
                    }
                }

                return true;
            }

            public bool IsAtHead()
            {
                return myInput.IsAtHead();
            }

            public DateTime Time
            {
                get
                {
                    // The head position reports MinValue instead of a shifted time.
                    if (IsAtHead())
                        return DateTime.MinValue;

                    if (myDistanceIterator == null)
                        MakeTimeIterators();

                    return myDistanceIterator.Time;
                }
            }

            public object ReadField(TimeSeriesField field)
            {
                return myInput.ReadField (field);
            }

            public int ReadIntField(TimeSeriesField field)
            {
                return myInput.ReadIntField(field);
            }

            public long ReadLongField(TimeSeriesField field)
            {
                return myInput.ReadLongField(field);
            }

            public double ReadDoubleField(TimeSeriesField field)
            {
                return myInput.ReadDoubleField(field);
            }

            /// <summary>
            /// The copy starts without cached time iterators and rebuilds them on its first Time
            /// read.
            /// </summary>
            public TimeSeriesIterator MakeCopy()
            {
                return new DisplacedIterator(myInput.MakeCopy(), myInputTimeline, myDisplacement);
            }

            private void MakeTimeIterators()
            {
                // Builds the cache from the input's current time: one iterator at that point, and
                // a copy moved forward by the offset.
                myCurPosIterator = myInputTimeline.GetSmallerOrEqualTimeIterator(myInput.Time);
                myDistanceIterator = myCurPosIterator.MakeCopy();

                MoveTimeIterator(myDistanceIterator, myDisplacement);
            }
        }

        /// <summary>
        /// Moves forward for a positive count and backward for a negative one, one step at a time.
        /// For example, a monthly series of a season four years back takes 48 steps.
        /// </summary>
        private static void MoveTimeIterator(TimeIterator it, int howMuch)
        {
            for (; howMuch > 0; --howMuch)
                it.Increment();
            for (; howMuch < 0; ++howMuch)
                it.Decrement();
        }
    }

    /// <summary>
    /// Passes navigation straight through to the input, but masks values outside a window that runs
    /// from the season's monthFrom/dayFrom to monthTo/dayTo. That end can fall in the following
    /// year.
    /// </summary>
    internal class DailyRestrictedIterator : MarshalByRefObject, TimeSeriesIterator
    {
        private readonly TimeSeriesIterator myInput;
        private readonly int mySeason;
        private readonly int myMonthFrom;
        private readonly int myDayFrom;
        private readonly int myMonthTo;
        private readonly int myDayTo;

        public DailyRestrictedIterator(TimeSeriesIterator input, int season, int monthFrom, int dayFrom, int monthTo, int dayTo)
        {
            Param.NotNull(input);
            myInput = input;
            mySeason = season;
            myMonthFrom = monthFrom;
            myDayFrom = dayFrom;
            myMonthTo = monthTo;
            myDayTo = dayTo;
        }

        /// <summary>
        /// True for any date before the window opens in the season year, including every earlier
        /// year.
        /// </summary>
        private bool IsBeforeRestrictedPeriod(DateTime d)
        {
            if (d.Year < mySeason)
                return true;
            if (d.Year == mySeason && d.Month < myMonthFrom)
                return true;
            if (d.Year == mySeason && d.Month == myMonthFrom && d.Day < myDayFrom)
                return true;
            return false;
        }

        private bool IsAfterRestrictedPeriod(DateTime d)
        {
            // The window wraps into the next year when it ends earlier in the calendar than it
            // starts. November 1 to March 31 gives 1, and so does March 5 to March 1; March 1 to
            // March 5 gives 0.
            int yearsSpan = myMonthFrom <= myMonthTo && (myMonthFrom != myMonthTo || myDayFrom <= myDayTo) ? 0 : 1;
            if (d.Year > mySeason + yearsSpan)
                return true;
            if (d.Year == mySeason + yearsSpan && d.Month > myMonthTo)
                return true;
            if (d.Year == mySeason + yearsSpan && d.Month == myMonthTo && d.Day > myDayTo)
                return true;
            return false;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool Increment()
        {
            return myInput.Increment();
        }

        public bool Decrement()
        {
            return myInput.Decrement();
        }

        public bool IsAtHead()
        {
            return myInput.IsAtHead();
        }

        public DateTime Time => myInput.Time;

        /// <summary>
        /// Outside the window, reads return null here and int.MinValue, long.MinValue or NaN in the
        /// typed readers. Inside it, they return the input's value.
        /// </summary>
        public object ReadField(TimeSeriesField field)
        {
            var t = myInput.Time;
            if (IsBeforeRestrictedPeriod(t) || IsAfterRestrictedPeriod(t))
                return null;
            return myInput.ReadField(field);
        }

        public int ReadIntField(TimeSeriesField field)
        {
            var t = myInput.Time;
            if (IsBeforeRestrictedPeriod(t) || IsAfterRestrictedPeriod(t))
                return int.MinValue;
            return myInput.ReadIntField(field);
        }

        public long ReadLongField(TimeSeriesField field)
        {
            var t = myInput.Time;
            if (IsBeforeRestrictedPeriod(t) || IsAfterRestrictedPeriod(t))
                return long.MinValue;
            return myInput.ReadLongField(field);
        }

        public double ReadDoubleField(TimeSeriesField field)
        {
            var t = myInput.Time;
            if (IsBeforeRestrictedPeriod(t) || IsAfterRestrictedPeriod(t))
                return double.NaN;
            return myInput.ReadDoubleField(field);
        }

        /// <summary>
        /// The copy keeps the same season and window around a copy of the input.
        /// </summary>
        public TimeSeriesIterator MakeCopy()
        {
            return new DailyRestrictedIterator(myInput.MakeCopy(), mySeason, myMonthFrom, myDayFrom, myMonthTo, myDayTo);
        }
    }

}
