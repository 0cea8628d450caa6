/*
 * Maps chart times to horizontal pixel positions and back, and supplies bar widths, in one of two
 * modes set at construction. When stretched and the timeline has a first time, every timeline time
 * from first to last is listed once and the client width is split evenly among them, with lookups
 * cached per input. Otherwise a nested CoordinateMap lays bars outward from the timeline time at
 * or before a reference time. It asks the outer object for each bar's width and keeps the computed
 * points in two growing arrays, one per direction. The outer methods shift map coordinates by the
 * client width so the map's zero falls at the right edge of the client area.
 */
using System;
using System.Collections;


using System.Drawing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// Rendering context used by charts, and also by the studies in TimeScaleMode.StudyWindow mode.
    /// As such it can be used for both chart rows, and anchored rows.
    /// Concept:
    /// Time is mapped to X and back, relative to a reference time.
    /// 
    /// Yet another case is when time scalemode is Stretched. (not for studies)
    /// </summary>
    public class TimeScaleRenderingContext : XCoordinateMap {
        private readonly Size myClientSize;

        #region Data members for Stretched case
        /// <summary>
        /// Built only in the non-stretched case and left null in the stretched case.
        /// </summary>
        private CoordinateMap myCoordinateMap;
        /// <summary>
        /// Timeline times from FirstTime through LastTime in ascending order; the time at index i
        /// is drawn at x = myBarWidthActual * (1 + i).
        /// </summary>
        private DateTime[] myDateTimes;
        /// <summary>
        /// Returned by XTODateTime for x beyond the last slot, and whenever the list is empty.
        /// </summary>
        private DateTime myDateTimeAfterLast; // value for last member of myDateTimes +1.
        /// <summary>
        /// Client width divided by one more than the number of times, leaving one spare slot; e.g.
        /// width 1000 and 9 times gives 100.0.
        /// </summary>
        private double myBarWidthActual;
        /// <summary>
        /// Filled on demand by DateTimeToX and kept for the life of this instance.
        /// </summary>
        private Hashtable myDateTimeToXCache;
        /// <summary>
        /// Filled on demand by XTODateTime, keyed by the pixel x, and kept for the life of this
        /// instance.
        /// </summary>
        private Hashtable myXToDateTimeCache;
        #endregion

        #region Values supplied at construction time
        private readonly int myBarWidth;
        private readonly BarWidthSupplier myBarWidthSupplier;
        private readonly RenderingContext myRenderingContext;
        /// <summary>
        /// Not readonly because SetGraphics can replace it after construction.
        /// </summary>
        private Graphics myGraphics;
        private readonly Timeline myTimeline;
        private readonly bool myIsStretched;
        #endregion

        /// <param name="isStretched">For timescalemode Stretched we need special handling</param>
        public TimeScaleRenderingContext(DateTime referenceTime, Timeline timeline, int barWidth,
                                         Size clientSize, Rectangle deviceBounds, BarWidthSupplier barWidthSupplier, RenderingContext renderingContext,
                                         Graphics g, bool isStretched) {
            myClientSize = clientSize;
            myBarWidth = barWidth;
            myTimeline = timeline;
            myBarWidthSupplier = barWidthSupplier;
            myRenderingContext = renderingContext;
            myGraphics = g;
            myIsStretched = isStretched;

            // Selects which set of fields gets filled; every mapping method repeats this same test
            // to pick the branch that uses those fields.
            if (myIsStretched && myTimeline.HasFirstTime) {
                myDateTimes = ComputeRangeOfDateTimes();
                myBarWidthActual = (double)myClientSize.Width / (1 + myDateTimes.Length);
                myDateTimeToXCache = new Hashtable();
                myXToDateTimeCache = new Hashtable();
            } else {
                // The map stops adding points three device widths left of its zero and two to the
                // right; e.g. 200-pixel device bounds give limits -600 and 400.
                myCoordinateMap = new CoordinateMap(referenceTime, timeline,
                                                    this, -3 * deviceBounds.Width, 2 * deviceBounds.Width);
            }


        }

        #region IXCoordinateMap Members
        public Timeline TimelineRef {
            get { return myTimeline; }
        }

        public Size ClientSize {
            get { return myClientSize; }
        }

        public int BarWidth {
            get { return myBarWidth; }
        }

        public DateTime ReferenceTime {
            get {
                // In stretched mode the last timeline time stands in as the reference.
                if (myIsStretched && myTimeline.HasFirstTime) {
                    return myTimeline.LastTime;
                } else {
                    return myCoordinateMap.ReferenceTime;
                }


            }
        }

        public int DateTimeToX(DateTime t) {
            if (myIsStretched && myTimeline.HasFirstTime) {
                if (myDateTimeToXCache.ContainsKey(t)) {
                    return (int)myDateTimeToXCache[t];
                }
                // Default for a t later than every listed time: the spare slot at the right end,
                // e.g. 100 * 10 = 1000 with 9 times.
                int result=(int)(myBarWidthActual * (1 + myDateTimes.Length));
                // Linear scan for the first listed time at or after t, so a t between two times
                // takes the later one's slot; with width 100, t between index 1 and 2 gives 300.
                for(int i = 0; i < myDateTimes.Length; i++) {
                    if (myDateTimes[i] >= t) {
                        result = (int)(myBarWidthActual * (1 + i));
                        break;
                    } 
                }
               
                myDateTimeToXCache[t] = result;
                return result;

            } else {
                // Map coordinates put the reference bar just left of zero; adding the client width
                // moves that zero to the right edge of the client area.
                return myCoordinateMap.DateTimeToX(t) + myClientSize.Width;
            }

        }

        public DateTime XTODateTime(int x) {
            if (myIsStretched && myTimeline.HasFirstTime) {
                if (myXToDateTimeCache.ContainsKey(x)) {
                    return (DateTime)myXToDateTimeCache[x];
                }
                // Inverse of DateTimeToX with truncation toward zero; with width 100, x = 350
                // gives 2.5 → index 2, and x = 50 gives -0.5 → 0.
                int realIndex = (int)(x / myBarWidthActual - 1);
                if (myDateTimes.Length == 0) {
                    // best we can do......could perhaps do better but this works and means that we dont have to worry about 
                    // what happens if there are no times
                    return myDateTimeAfterLast;
                }
                DateTime result;
                // x left of the first slot clamps to the earliest time.
                if (realIndex < 0) {
                    result = myDateTimes[0];
                } else if (realIndex >= myDateTimes.Length) {
                    result = myDateTimeAfterLast;
                } else {
                    result = myDateTimes[realIndex];
                }
                myXToDateTimeCache[x] = result;
                return result;
            } else {
                // Undo the client-width shift applied in DateTimeToX before asking the map.
                return myCoordinateMap.XToDateTime(x - myClientSize.Width);
            }
        }

        public int GetBarWidth(DateTime t) {
            if (myIsStretched && myTimeline.HasFirstTime) {
                // Never below one pixel even when there are more times than pixels, e.g. 0.4 → 1.
                return Math.Max(1, (int)myBarWidthActual);
            } 
            
            return myBarWidthSupplier.GetBarWidth(t, myBarWidth, myGraphics, myRenderingContext);
        }

        #endregion
        public int GetBarWidthForPainting(DateTime t) {
            if (myIsStretched && myTimeline.HasFirstTime) {
                // Width scaled by 15 and clamped to 2..10; e.g. 0.4 → 6, 0.1 → 2, 100 → 10.
                return Math.Min(10,Math.Max(2, (int)(myBarWidthActual * 15)));
            } 
            return myBarWidthSupplier.GetBarWidth(t, myBarWidth, myGraphics, myRenderingContext);
        }


        /// <summary>
        /// Lazily built layout of bars around a reference time, holding each known time with its
        /// left-edge position and growing only as far as lookups demand.
        /// </summary>
        private class CoordinateMap {

            private readonly DateTime myReferenceTime;
            private readonly Timeline myTimeline;
            private readonly TimeScaleRenderingContext myContext;

            /// <summary>
            /// Index 0 is the timeline time at or before the reference; each later entry is one
            /// timeline step earlier with a smaller position, so times and positions both descend.
            /// </summary>
            private TimePoint[] myBeforePoints = new TimePoint[100];
            private int myBeforePointsCount;

            /// <summary>
            /// Index 0 holds the same starting time as myBeforePoints; each later entry is one step
            /// later, so times and positions both ascend.
            /// </summary>
            private TimePoint[] myAfterPoints = new TimePoint[100];
            private int myAfterPointsCount;

            /// <summary>
            /// Time-based expansion stops once the outermost point passes these limits.
            /// </summary>
            private readonly int myMinX;
            private readonly int myMaxX;

            private readonly MyAfterFinder myAfterFinder;
            private readonly MyBeforeFinder myBeforeFinder;

            private readonly MyAfterFinder2 myAfterFinder2;
            private readonly MyBeforeFinder2 myBeforeFinder2;

            private enum LastLookup { None, Before, After };
            /// <summary>
            /// Side hit by the previous DateTimeToX call; with myLastLookupPos it allows a short
            /// local scan when lookups arrive close together.
            /// </summary>
            private LastLookup myLastLookup;
            private int myLastLookupPos = 0;

            public CoordinateMap(DateTime referenceTime, Timeline timeline, TimeScaleRenderingContext context,
                             int minX, int maxX) {

                myReferenceTime = referenceTime;
                myTimeline = timeline;
                myContext = context;

                myAfterFinder = new MyAfterFinder(this);
                myBeforeFinder = new MyBeforeFinder(this);
                myAfterFinder2 = new MyAfterFinder2(this);
                myBeforeFinder2 = new MyBeforeFinder2(this);

                myMinX = minX;
                myMaxX = maxX;
            }

            public DateTime ReferenceTime {
                get {
                    return myReferenceTime;
                }
            }

            /// <summary>
            /// Drops every stored point so the next lookup rebuilds from the reference time;
            /// resetting myLastLookup keeps the local scan from using an index into the discarded
            /// arrays.
            /// </summary>
            public void Invalidate() {
                myBeforePointsCount = myAfterPointsCount = 0;
                myLastLookup = LastLookup.None;
                myBeforePoints = new TimePoint[100];
                myAfterPoints = new TimePoint[100];
            }

            #region Time2x
            public int DateTimeToX(DateTime t) {
                if (t <= myReferenceTime) {
                    // t is already covered when the earliest stored time is at or before it.
                    if (myBeforePointsCount != 0 && myBeforePoints[myBeforePointsCount - 1].Time <= t) {
                        LastLookup x = myLastLookup;
                        myLastLookup = LastLookup.Before;
                        if (x == LastLookup.Before) {
                            // Scan window of three entries either side of the previous hit,
                            // clamped to the stored range; e.g. previous hit 10 with 50 points
                            // scans 13 down to 9.
                            int max = Math.Min(myBeforePointsCount - 1, myLastLookupPos + 3);
                            int min = Math.Max(0, myLastLookupPos - 3);
                            for (int i = max; i > min + 1; i--) {
                                // Times descend, so bar i covers the interval from
                                // myBeforePoints[i].Time up to, but not including,
                                // myBeforePoints[i-1].Time.
                                if (myBeforePoints[i].Time <= t && t < myBeforePoints[i - 1].Time) {
                                    myLastLookupPos = i;
                                    return myBeforePoints[i].Position;
                                }
                            }
                        }
                        // The finder sees the array reversed into ascending order, so its result
                        // is converted back to a real index.
                        myBeforeFinder.SetTarget(t);
                        int pos = myBeforeFinder.Find(0, myBeforePointsCount - 1);
                        myLastLookupPos = myBeforePointsCount - 1 - pos;
                        return myBeforePoints[myLastLookupPos].Position;
                    } else {
                        // Expansion does not update myLastLookupPos, so the next call must not
                        // trust the local scan.
                        myLastLookup = LastLookup.None;
                        return ExpandLeftUntil(t);
                    }
                } else {
                    if (myAfterPointsCount != 0 && t <= myAfterPoints[myAfterPointsCount - 1].Time) {
                        LastLookup x = myLastLookup;
                        myLastLookup = LastLookup.After;
                        if (x == LastLookup.After) {
                            // Same ±3 window as the before side, scanned forward in ascending
                            // order.
                            int min = Math.Max(0, myLastLookupPos - 3);

                            int max = Math.Min(myLastLookupPos + 3, myAfterPointsCount - 1);
                            for (int i = min; i < max - 1; i++) {
                                // Bar i covers the interval from myAfterPoints[i].Time up to, but
                                // not including, the next stored time.
                                if (myAfterPoints[i].Time <= t && t < myAfterPoints[i + 1].Time) {
                                    myLastLookupPos = i;
                                    return myAfterPoints[i].Position;
                                }
                            }

                        }

                        myAfterFinder.SetTarget(t);
                        int pos = myAfterFinder.Find(0, myAfterPointsCount - 1);
                        // After points are ascending, so the finder's index is used directly.
                        myLastLookupPos = pos;
                        return myAfterPoints[pos].Position;
                    } else {
                        myLastLookup = LastLookup.None;
                        return ExpandRightUntil(t);
                    }
                }
            }


            #endregion


            #region x2Time
            public DateTime XToDateTime(int x) {
                // The sign of x chooses the side: stored before positions are negative, and
                // non-negative x goes to the after side.
                if (x < 0) {
                    if (myBeforePointsCount != 0 && myBeforePoints[myBeforePointsCount - 1].Position <= x) {
                        myBeforeFinder2.SetTarget(x);
                        int pos = myBeforeFinder2.Find(0, myBeforePointsCount - 1);
                        // Reversed index from the finder converted back into the real array index.
                        return myBeforePoints[myBeforePointsCount - 1 - pos].Time;
                    } else {
                        return ExpandLeftUntil(x);
                    }
                } else {
                    if (myAfterPointsCount != 0 && x <= myAfterPoints[myAfterPointsCount - 1].Position) {
                        myAfterFinder2.SetTarget(x);
                        int pos = myAfterFinder2.Find(0, myAfterPointsCount - 1);
                        return myAfterPoints[pos].Time;
                    } else {
                        return ExpandRightUntil(x);
                    }
                }
            }
            #endregion

            private DateTime GetTimelineTimeClosestToReferenceTime() {
                // The starting bar is the timeline time at or before the reference, so the
                // reference need not be a timeline time itself.
                return myTimeline.GetSmallerOrEqualTimeIterator(myReferenceTime).Time;
            }

            /// <summary>
            /// Expands the coordinate map as far left as necessary to include t
            /// </summary>
            /// <param name="t">time</param>
            /// <returns>The position corresponding to t, in a negative coordinate system, with a reference time corresponding to x=0;
            /// </returns>
            private int ExpandLeftUntil(DateTime t) {
                // First use seeds the list with the starting bar, whose right edge is at zero and
                // whose left edge is therefore at minus its width.
                if (myBeforePointsCount == 0) {

                    DateTime closest = GetTimelineTimeClosestToReferenceTime();
                    int width1 = myContext.GetBarWidth(closest);
                    int x1 = -width1;
                    AddMember(ref myBeforePoints, ref myBeforePointsCount, new TimePoint(closest, x1));
                    if (closest <= t) {
                        return x1;
                    }

                }
                // Resumes from the earliest stored time, so work from earlier calls is reused
                // rather than redone.
                TimeIterator iterator = myTimeline.GetSmallerOrEqualTimeIterator(myBeforePoints[myBeforePointsCount - 1].Time);
                while (true) {
                    // Past myMinX the leftmost stored position is returned, so every earlier time
                    // maps there.
                    if (myBeforePoints[myBeforePointsCount - 1].Position < myMinX) {
                        return myBeforePoints[myBeforePointsCount - 1].Position;
                    }

                    iterator.Decrement();
                    DateTime decremented = iterator.Time;
                    int width = myContext.GetBarWidth(decremented);
                    // Left edge of the new bar is the previous left edge minus the new bar's
                    // width; e.g. widths of 5 give -5, -10, -15.
                    int x = myBeforePoints[myBeforePointsCount - 1].Position - width;

                    AddMember(ref myBeforePoints, ref myBeforePointsCount, new TimePoint(decremented, x));
                    if (decremented <= t) {
                        return x;
                    }
                    
                }
            }

            private DateTime ExpandLeftUntil(int x) {
                if (myBeforePointsCount == 0) {

                    DateTime closest = GetTimelineTimeClosestToReferenceTime();
                    int width1 = myContext.GetBarWidth(closest);
                    int x1 = -width1;
                    AddMember(ref myBeforePoints, ref myBeforePointsCount, new TimePoint(closest, x1));
                    if (x1 <= x) {
                        return closest;
                    }
                }
                TimeIterator iterator = myTimeline.GetSmallerOrEqualTimeIterator(myBeforePoints[myBeforePointsCount - 1].Time);
                // Unlike the time-based version this loop has no myMinX stop; it continues until a
                // left edge reaches x.
                while (true) {
                    iterator.Decrement();
                    DateTime decremented = iterator.Time;
                    int width = myContext.GetBarWidth(decremented);
                    int decx = myBeforePoints[myBeforePointsCount - 1].Position - width;
                    AddMember(ref myBeforePoints, ref myBeforePointsCount, new TimePoint(decremented, decx));
                    if (decx <= x) {
                        return decremented;
                    }
                }
            }

            /// <summary>
            /// Expands the coordinate map as far right as necessary to include t
            /// </summary>
            /// <param name="t">time</param>
            /// <returns>The position corresponding to t, with a reference time corresponding to x=0</returns>
            private int ExpandRightUntil(DateTime t) {
                // Seeds with the same starting time and position as the before side, so both lists
                // agree at index 0.
                if (myAfterPointsCount == 0) {

                    DateTime closest = GetTimelineTimeClosestToReferenceTime();
                    int width1 = myContext.GetBarWidth(closest);
                    int x1 = -width1;
                    AddMember(ref myAfterPoints, ref myAfterPointsCount, new TimePoint(closest, x1));

                }
                // Resumes from the latest stored time so earlier expansion is reused.
                TimeIterator iterator = myTimeline.GetSmallerOrEqualTimeIterator(myAfterPoints[myAfterPointsCount - 1].Time);
                while (true) {
                    // The width of the current bar is taken before stepping, because the next bar
                    // starts at this bar's right edge.
                    int width = myContext.GetBarWidth(iterator.Time);
                    iterator.Increment();
                    // The limit is checked after stepping but before storing; the step is not
                    // lost, since the next call restarts from the latest stored time.
                    if (myAfterPoints[myAfterPointsCount - 1].Position > myMaxX) {
                        return myAfterPoints[myAfterPointsCount - 1].Position;
                    }

                    int x = myAfterPoints[myAfterPointsCount - 1].Position + width;

                    DateTime incremented = iterator.Time;

                    AddMember(ref myAfterPoints, ref myAfterPointsCount, new TimePoint(incremented, x));
                    // An exact match returns the new bar's edge; with widths of 5 and a start at
                    // -5, the next time lands at 0.
                    if (t == incremented) {
                        return x;
                    }
                    // t lies inside the previous bar, so the previous edge is returned; with the
                    // example above, a t between the first two times gives -5.
                    if (t < incremented) {
                        return x - width;
                    }

                }
            }

            private DateTime ExpandRightUntil(int x) {
                if (myAfterPointsCount == 0) {
                    DateTime closest = GetTimelineTimeClosestToReferenceTime();
                    int width1 = myContext.GetBarWidth(closest);
                    int x1 = -width1;
                    AddMember(ref myAfterPoints, ref myAfterPointsCount, new TimePoint(closest, x1));
                }
                TimeIterator iterator = myTimeline.GetSmallerOrEqualTimeIterator(myAfterPoints[myAfterPointsCount - 1].Time);
                // Tracks the previous time so its width places the next edge and so it can be
                // returned when x falls inside its bar.
                DateTime last = iterator.Time;
                while (true) {

                    iterator.Increment();
                    DateTime incremented = iterator.Time;
                    int width = myContext.GetBarWidth(last);
                    int incx = myAfterPoints[myAfterPointsCount - 1].Position + width;
                    AddMember(ref myAfterPoints, ref myAfterPointsCount, new TimePoint(incremented, incx));

                    if (x == incx) {
                        return incremented;
                    }
                    // x lies inside the previous bar; e.g. edges 0 and 5 with x = 3 return the
                    // time at 0.
                    if (x < incx) {

                        return last;
                    }
                    last = incremented;
                }
            }



            private void AddMember(ref TimePoint[] array, ref int size, TimePoint p) {
                // Doubles capacity when full, e.g. 100 → 200, so repeated appends copy rarely.
                if (array.Length == size) {
                    TimePoint[] newArray = new TimePoint[array.Length * 2];
                    Array.Copy(array, newArray, array.Length);
                    array = newArray;
                }

                array[size++] = p;
            }

            /// <summary>
            /// Three-way comparison of after-point times against a target for the
            /// FindSmallerOrEqual search; one instance per map is reused by setting the target
            /// before each Find.
            /// </summary>
            private class MyAfterFinder : FindSmallerOrEqual {
                private DateTime myTarget;
                private CoordinateMap myMap;

                public MyAfterFinder(CoordinateMap map) {
                    myMap = map;
                }

                public void SetTarget(DateTime target) {
                    myTarget = target;
                }
                protected override ComparisonResult CompareElementAt(int pos) {
                    DateTime current = myMap.myAfterPoints[pos].Time;
                    if (current < myTarget) {
                        return ComparisonResult.SmallerThanTarget;
                    } else if (current > myTarget) {
                        return ComparisonResult.GreaterThanTarget;
                    }

                    return ComparisonResult.EqualToTarget;
                }
            }

            /// <summary>
            /// Same as MyAfterFinder but compares pixel positions instead of times.
            /// </summary>
            private class MyAfterFinder2 : FindSmallerOrEqual {
                private int myTarget;
                private CoordinateMap myMap;

                public MyAfterFinder2(CoordinateMap map) {
                    myMap = map;
                }

                public void SetTarget(int target) {
                    myTarget = target;
                }
                protected override ComparisonResult CompareElementAt(int pos) {
                    int current = myMap.myAfterPoints[pos].Position;
                    if (current < myTarget) {
                        return ComparisonResult.SmallerThanTarget;
                    } else if (current > myTarget) {
                        return ComparisonResult.GreaterThanTarget;
                    }

                    return ComparisonResult.EqualToTarget;
                }
            }

            private class MyBeforeFinder : FindSmallerOrEqual {
                private DateTime myTarget;
                private CoordinateMap myMap;

                public MyBeforeFinder(CoordinateMap map) {
                    myMap = map;
                }

                public void SetTarget(DateTime target) {
                    myTarget = target;
                }
                protected override ComparisonResult CompareElementAt(int pos) {
                    // Index pos is read from the end, so the descending array is searched as if
                    // ascending.
                    DateTime current = myMap.myBeforePoints[myMap.myBeforePointsCount - 1 - pos].Time;
                    if (current < myTarget) {
                        return ComparisonResult.SmallerThanTarget;
                    } else if (current > myTarget) {
                        return ComparisonResult.GreaterThanTarget;
                    }

                    return ComparisonResult.EqualToTarget;
                }
            }

            private class MyBeforeFinder2 : FindSmallerOrEqual {
                private int myTarget;
                private CoordinateMap myMap;

                public MyBeforeFinder2(CoordinateMap map) {
                    myMap = map;
                }

                public void SetTarget(int target) {
                    myTarget = target;
                }
                protected override ComparisonResult CompareElementAt(int pos) {
                    // Reversed indexing as in MyBeforeFinder, applied to positions.
                    int current = myMap.myBeforePoints[myMap.myBeforePointsCount - 1 - pos].Position;
                    if (current < myTarget) {
                        return ComparisonResult.SmallerThanTarget;
                    } else if (current > myTarget) {
                        return ComparisonResult.GreaterThanTarget;
                    }

                    return ComparisonResult.EqualToTarget;
                }
            }


            /// <summary>
            /// Position is the left edge, in map coordinates, of the bar drawn for Time.
            /// </summary>
            private struct TimePoint {
                public readonly DateTime Time;
                public readonly int Position;

                public TimePoint(DateTime t, int pos) {
                    Time = t;
                    Position = pos;

                }
            }
        }

        private DateTime[] ComputeRangeOfDateTimes() {
            ArrayList result = new ArrayList();
            // Starts at the timeline time at or before FirstTime and steps forward until passing
            // LastTime, so LastTime is included.
            TimeIterator iterator = myTimeline.GetSmallerOrEqualTimeIterator(myTimeline.FirstTime);
            while (iterator.Time <= myTimeline.LastTime) {
                result.Add(iterator.Time);
                iterator.Increment();
            }
            // After the loop the iterator sits on the first time beyond LastTime, which becomes
            // myDateTimeAfterLast.
            this.myDateTimeAfterLast = iterator.Time;
            return (DateTime[])result.ToArray(typeof(DateTime));
        }

        #region Misc methods
        /// <summary>
        /// Later supplier calls use the new graphics; points already stored in the coordinate map
        /// keep the widths measured earlier.
        /// </summary>
        internal void SetGraphics(Graphics g) {
            myGraphics = g;
			 
        }
        #endregion
    }
}
