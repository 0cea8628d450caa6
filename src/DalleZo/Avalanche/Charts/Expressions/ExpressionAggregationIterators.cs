/*
 * Presents a coarser series of open/high/low/close bars that is built on demand from a finer
 * source time series. ExpressionAggregationTimeSeriesIterator walks the shared ts.Bars list. When
 * it runs past either end of that list, it reads source entries backwards, merges each into the
 * bar that GetBarTimes assigns it, and inserts the finished bars into the list. Several iterators
 * can share one list, so each iterator remembers the start of the first bar and uses it to find
 * its place again after another iterator has inserted bars at the front.
 * ExpressionAggregationTimeIterator walks only bar start times, stepping a source time iterator
 * across bar boundaries without building any bars.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility.Undo;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
  internal class ExpressionAggregationTimeSeriesIterator : TimeSeriesIterator
  {
    private ExpressionAggregationTimeSeries myTimeSeries;
    private CanonicalSession[] mySessions;
    private Bar myCurrentBar;
    /// <summary>
    /// Index of myCurrentBar in the bars list. A negative value means the iterator is at head.
    /// </summary>
    private int myPos;
    private int myInterval;
    /// <summary>
    /// Start of Bars[0] as this iterator last saw it, or DateTime.MinValue for an empty list. A
    /// mismatch means bars were inserted at the front and every index shifted, so myPos is found
    /// again from myCurrentBar.Start.
    /// </summary>
    private DateTime myLastKnownFirstTime;

    public ExpressionAggregationTimeSeriesIterator(ExpressionAggregationTimeSeries ts, DateTime t)
    {
      this.myTimeSeries = ts;
      this.mySessions = ts.GetSessions();
      this.myInterval = myTimeSeries.Interval;
      this.myLastKnownFirstTime = myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start;
      myCurrentBar = null;

      DateTime barStart, barEnd, sessionStart, sessionEnd;
      // Snaps t to the start of the bar that contains it, so the lookup below and the later
      // re-lookup both use a bar start.
      myTimeSeries.GetBarTimes(t, out barStart, out barEnd);
      t = barStart;
      myPos = myTimeSeries.FindBarIndex(t);

      // No built bar holds t yet. Bars are built backwards from the source, starting just before
      // the current first bar (or at the series' LastTime when there are none) and continuing down
      // to the source's head.
      if (myPos < 0)
      {
        TimeSeriesIterator sourceIterator = myTimeSeries.SourceTimeSeries.GetSmallerOrEqualIterator(t);
        // Returning here leaves myPos negative and myCurrentBar null, so the new iterator stands
        // at head.
        if(myTimeSeries.StatusCode == StatusCode.Connecting)
          return;

        if (sourceIterator.IsAtHead())
          return;

        DateTime sourceBarStart;
        // sourceBarStart is the start of the bar holding the newest source entry at or before t.
        // The check at the end of this branch uses it to see whether the backfill reached that
        // far.
        myTimeSeries.GetBarTimes(sourceIterator.Time, out sourceBarStart, out sessionEnd);

        sourceIterator = myTimeSeries.SourceTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.Bars.Count == 0 ? myTimeSeries.LastTime : (myTimeSeries.Bars[0].Start - TimeSpan.FromSeconds(1)));
        DateTime barStart2;
        myTimeSeries.GetBarTimes(sourceIterator.Time, out barStart2, out sessionEnd);
        Bar b = new Bar(sourceIterator.Time, sourceIterator.Time,
            sourceIterator.ReadDoubleField(StandardFields.Open),
            sourceIterator.ReadDoubleField(StandardFields.High),
            sourceIterator.ReadDoubleField(StandardFields.Low),
            sourceIterator.ReadDoubleField(StandardFields.Close));

        sourceIterator.Decrement();
        while (!sourceIterator.IsAtHead())
        {
          // A source time earlier than the current bar's start closes that bar. Its Start is set
          // to the computed bar start and it goes in front of all bars, so walking backwards keeps
          // the list in ascending order.
          if (sourceIterator.Time < barStart2)
          {
            b.Start = barStart2;
            myTimeSeries.Bars.Insert(0, b);

            myTimeSeries.GetBarTimes(sourceIterator.Time, out barStart2, out sessionEnd);
            b = new Bar(sourceIterator.Time, sourceIterator.Time,
                sourceIterator.ReadDoubleField(StandardFields.Open),
                sourceIterator.ReadDoubleField(StandardFields.High),
                sourceIterator.ReadDoubleField(StandardFields.Low),
                sourceIterator.ReadDoubleField(StandardFields.Close));
          }
          else
            b.Merge(sourceIterator.Time, sourceIterator.Time,
                sourceIterator.ReadDoubleField(StandardFields.Open),
                sourceIterator.ReadDoubleField(StandardFields.High),
                sourceIterator.ReadDoubleField(StandardFields.Low),
                sourceIterator.ReadDoubleField(StandardFields.Close));

          sourceIterator.Decrement();
        }
        // The oldest bar gathered when the source runs out is kept only if its Start equals its
        // computed bar start; otherwise it is not inserted.
        if (b.Start == barStart2)
          myTimeSeries.Bars.Insert(0, b);

        // Records the new first bar so that this iterator's own insertions are not later taken for
        // another iterator's.
        if (myTimeSeries.Bars.Count > 0)
          myLastKnownFirstTime = myTimeSeries.Bars[0].Start;

        // There is a bar to stand on only when the backfill reached back to t's bar; otherwise the
        // iterator stays at head.
        if (myTimeSeries.Bars.Count > 0 && myTimeSeries.Bars[0].Start <= sourceBarStart)
        {
          myPos = myTimeSeries.FindBarIndex(t);
          myCurrentBar = myTimeSeries.Bars[myPos];
        }
      }
      else if (myPos == myTimeSeries.Bars.Count - 1)
      {
        // t is in the last built bar. The source is read from its newest entry before that bar's
        // end, so that newer entries can be merged into that bar or added after it.
        TimeSeriesIterator sourceIterator = myTimeSeries.SourceTimeSeries.GetSmallerOrEqualIterator(barEnd - TimeSpan.FromSeconds(1));
        if (sourceIterator.IsAtHead())
        {
          myPos = -1;
          return;
        }

        Bar b = myTimeSeries.Bars[myTimeSeries.Bars.Count - 1];
        myTimeSeries.GetBarTimes(sourceIterator.Time, out sessionStart, out sessionEnd);
        // The newest source entry maps to b's own bar, so entries at or after b.End are merged
        // into b from newest to oldest.
        if (b.Start == sessionStart)
        {
          DateTime barEnd2 = b.End;

          while (sourceIterator.Time >= barEnd2)
          {
            b.Merge(sourceIterator.Time, sourceIterator.Time,
                sourceIterator.ReadDoubleField(StandardFields.Open),
                sourceIterator.ReadDoubleField(StandardFields.High),
                sourceIterator.ReadDoubleField(StandardFields.Low),
                sourceIterator.ReadDoubleField(StandardFields.Close));

            sourceIterator.Decrement();
          }

          myCurrentBar = b;
        }
        else
        {
          // Bars are built from the newest source entry back toward b.End. Each one is inserted at
          // i, the count before this pass, so an older bar pushes newer ones right. Example: with
          // 5 bars i is 5; the first finished bar goes to 5, then the next older one also goes to
          // 5 and moves the first to 6.
          DateTime barStart2 = b.Start;
          DateTime barEnd2 = b.End;

          int i = myTimeSeries.Bars.Count;
          Bar b2 = new Bar(sourceIterator.Time, sourceIterator.Time,
              sourceIterator.ReadDoubleField(StandardFields.Open),
              sourceIterator.ReadDoubleField(StandardFields.High),
              sourceIterator.ReadDoubleField(StandardFields.Low),
              sourceIterator.ReadDoubleField(StandardFields.Close));

          sourceIterator.Decrement();
          while (sourceIterator.Time >= barEnd2 && !sourceIterator.IsAtHead())
          {
            if (sourceIterator.Time < sessionStart)
            {
              b2.Start = sessionStart;
              myTimeSeries.Bars.Insert(i, b2);

              myTimeSeries.GetBarTimes(sourceIterator.Time, out sessionStart, out sessionEnd);
              // Once the walk maps back into b's bar, further entries merge into b instead of
              // starting a new bar.
              if (sessionStart > barStart2)
                b2 = new Bar(sourceIterator.Time, sourceIterator.Time,
                  sourceIterator.ReadDoubleField(StandardFields.Open),
                  sourceIterator.ReadDoubleField(StandardFields.High),
                  sourceIterator.ReadDoubleField(StandardFields.Low),
                  sourceIterator.ReadDoubleField(StandardFields.Close));
              else
                b2 = b;
            }
            else
            {
              b2.Merge(sourceIterator.Time, sourceIterator.Time,
                  sourceIterator.ReadDoubleField(StandardFields.Open),
                  sourceIterator.ReadDoubleField(StandardFields.High),
                  sourceIterator.ReadDoubleField(StandardFields.Low),
                  sourceIterator.ReadDoubleField(StandardFields.Close));
            }
            sourceIterator.Decrement();
          }

          myCurrentBar = myTimeSeries.Bars[myTimeSeries.Bars.Count - 1];
          myPos = myTimeSeries.Bars.Count - 1;
        }
      }
      else if (myPos < myTimeSeries.Bars.Count)
      {
        myCurrentBar = myTimeSeries.Bars[myPos];
      }

      // Touch is called only when the iterator stands on a bar.
      if (myPos >= 0)
        myTimeSeries.Touch(myPos);
    }

    /// <summary>
    /// Positions the iterator by index without reading the source; an index outside the list leaves
    /// myCurrentBar null.
    /// </summary>
    public ExpressionAggregationTimeSeriesIterator(ExpressionAggregationTimeSeries ts, int pos)
    {
      this.myTimeSeries = ts;
      this.myInterval = myTimeSeries.Interval;
      this.mySessions = ts.GetSessions();
      this.myPos = pos;

      if (myPos >= 0 && myPos < myTimeSeries.Bars.Count)
        myCurrentBar = myTimeSeries.Bars[myPos];

      this.myLastKnownFirstTime = myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start;
    }

    public bool Increment()
    {
      // Bars were inserted at the front since the last step, so the index is found again from the
      // current bar's start before stepping.
      if (myLastKnownFirstTime != (myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start))
      {
        myPos = myCurrentBar == null ? -1 : myTimeSeries.FindBarIndex(myCurrentBar.Start);
        myLastKnownFirstTime = myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start;
      }

      int newPos = myPos + 1;
      if (newPos < myTimeSeries.Bars.Count)
      {
        myCurrentBar = myTimeSeries.Bars[newPos];
        myPos = newPos;
      }

      // Returns false and leaves the position unchanged on the last bar, because this method never
      // builds newer bars.
      return myPos == newPos;
    }

    public bool Decrement()
    {
      if (myLastKnownFirstTime != (myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start))
      {
        myPos = myCurrentBar == null ? -1 : myTimeSeries.FindBarIndex(myCurrentBar.Start);
        myLastKnownFirstTime = myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start;
      }

      // Touch receives the index one before the current one, clamped to 0, before any move.
      myTimeSeries.Touch(myPos > 0 ? myPos - 1 : 0);

      if (myPos == -1)
        return false;

      int newPos = myPos - 1;
      if (newPos >= 0)
      {
        myCurrentBar = myTimeSeries.Bars[newPos];
        myPos = newPos;
        return true;
      }

      // On the first bar, myPos is set to -1 before the source is read. If the source has nothing
      // older, the method returns true with the iterator at head; otherwise one older bar is built
      // from entries before the current bar's start.
      myPos = -1;
      TimeSeriesIterator sourceIterator = myTimeSeries.SourceTimeSeries.GetSmallerOrEqualIterator(myCurrentBar.Start - TimeSpan.FromSeconds(1));
      if (sourceIterator.IsAtHead())
        return true;

      DateTime barStart, barEnd;
      myTimeSeries.GetBarTimes(sourceIterator.Time, out barStart, out barEnd);
      Bar b = new Bar(sourceIterator.Time, sourceIterator.Time,
          sourceIterator.ReadDoubleField(StandardFields.Open),
          sourceIterator.ReadDoubleField(StandardFields.High),
          sourceIterator.ReadDoubleField(StandardFields.Low),
          sourceIterator.ReadDoubleField(StandardFields.Close));

      sourceIterator.Decrement();
      // Gathers every source entry down to the bar start computed from the newest earlier entry.
      while (sourceIterator.Time >= barStart && !sourceIterator.IsAtHead())
      {
        b.Merge(sourceIterator.Time, sourceIterator.Time,
        sourceIterator.ReadDoubleField(StandardFields.Open),
        sourceIterator.ReadDoubleField(StandardFields.High),
        sourceIterator.ReadDoubleField(StandardFields.Low),
        sourceIterator.ReadDoubleField(StandardFields.Close));

        sourceIterator.Decrement();
      }

      // The source ran out while b.Start is still after the computed bar start, so that bar is not
      // inserted and the iterator stays at head.
      if (sourceIterator.IsAtHead() && b.Start > barStart)
        return true;

      b.Start = barStart;
      // Inserting at 0 changes Bars[0].Start, which other iterators detect through
      // myLastKnownFirstTime; this iterator sets its own position to 0 directly.
      myTimeSeries.Bars.Insert(0, b);
      myCurrentBar = b;
      myPos = 0;
      return true;
    }

    public bool IsAtHead()
    {
      return myPos < 0;
    }

    public DateTime Time
    {
      get { return myCurrentBar == null ? DateTime.MinValue : myCurrentBar.Start; }
    }

    /// <summary>
    /// Bars hold only doubles, so a value is read only for double fields and every other type gets
    /// its undefined value.
    /// </summary>
    public object ReadField(TimeSeriesField field)
    {
      if (field.FieldType == typeof(Double))
        return ReadDoubleField(field);

      return Value.GetUndefinedFor(field.FieldType);
    }

    /// <summary>
    /// Returns int.MinValue for every field, and ReadLongField below returns long.MinValue for
    /// every field.
    /// </summary>
    public int ReadIntField(TimeSeriesField field)
    {
      return int.MinValue;
    }

    public long ReadLongField(TimeSeriesField field)
    {
      return long.MinValue;
    }

    /// <summary>
    /// Yields NaN at head and for any field other than the four price fields.
    /// </summary>
    public double ReadDoubleField(TimeSeriesField field)
    {
      if (myCurrentBar == null)
        return Double.NaN;

      if (field == StandardFields.Open)
        return myCurrentBar.Open;

      if (field == StandardFields.High)
        return myCurrentBar.High;

      if (field == StandardFields.Low)
        return myCurrentBar.Low;

      if (field == StandardFields.Close)
        return myCurrentBar.Close;

      return double.NaN;
    }

    /// <summary>
    /// Finds the index again before copying so the copy, built from an index alone, points at the
    /// same bar.
    /// </summary>
    public TimeSeriesIterator MakeCopy()
    {
      if (myLastKnownFirstTime != (myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start))
      {
        myPos = myCurrentBar == null ? -1 : myTimeSeries.FindBarIndex(myCurrentBar.Start);
        myLastKnownFirstTime = myTimeSeries.Bars.Count == 0 ? DateTime.MinValue : myTimeSeries.Bars[0].Start;
      }
      return new ExpressionAggregationTimeSeriesIterator(myTimeSeries, myPos);
    }
  }

  /// <summary>
  /// Steps through bar start times over a source time iterator. myBarStart and myBarEnd bound the
  /// bar that holds the source's current time.
  /// </summary>
  internal class ExpressionAggregationTimeIterator : TimeIterator
  {
    private ExpressionAggregationTimeSeries myTimeSeries;
    private DateTime myBarStart;
    private DateTime myBarEnd;
    private int myInterval;

    private TimeIterator mySourceIterator;

    public ExpressionAggregationTimeIterator(ExpressionAggregationTimeSeries ts, DateTime t)
    {
      this.myTimeSeries = ts;
      this.myInterval = myTimeSeries.Interval;

      this.mySourceIterator = myTimeSeries.SourceTimeSeries.GetSmallerOrEqualTimeIterator(t);

      myTimeSeries.GetBarTimes(mySourceIterator.Time, out myBarStart, out myBarEnd);
      // Backs the source up to the bar start or earlier. Example: suppose GetBarTimes maps 10:30
      // to 10:00–11:00; with source entries at 10:00 and 10:30 and t at 10:30, the source moves
      // back to 10:00.
      while (mySourceIterator.Time > myBarStart)
        mySourceIterator.Decrement();
    }

    /// <summary>
    /// Used by MakeCopy: puts the source at its latest entry at or before the bar start and does
    /// not back up any further.
    /// </summary>
    public ExpressionAggregationTimeIterator(ExpressionAggregationTimeSeries ts, DateTime t, bool copy)
    {
      this.myTimeSeries = ts;
      this.myInterval = myTimeSeries.Interval;

      myTimeSeries.GetBarTimes(t, out myBarStart, out myBarEnd);
      this.mySourceIterator = myTimeSeries.SourceTimeSeries.GetSmallerOrEqualTimeIterator(myBarStart);
    }

    public void Increment()
    {
      // Advances the source to the first entry at or after the bar end, then takes the bounds of
      // that entry's bar. Example: in 10:00–11:00 with entries at 10:30 and 11:00, the source
      // lands on 11:00 and the bounds become the bar that holds 11:00.
      while (mySourceIterator.Time < myBarEnd)
        mySourceIterator.Increment();

      myTimeSeries.GetBarTimes(mySourceIterator.Time, out myBarStart, out myBarEnd);
    }

    public void Decrement()
    {
      // Moves the source to the first entry before the bar start, so Time becomes the start of the
      // previous bar that has data.
      while (mySourceIterator.Time >= myBarStart)
        mySourceIterator.Decrement();

      myTimeSeries.GetBarTimes(mySourceIterator.Time, out myBarStart, out myBarEnd);
    }

    public DateTime Time
    {
      get { return myBarStart; }
    }

    public TimeIterator MakeCopy()
    {
      return new ExpressionAggregationTimeIterator(myTimeSeries, myBarStart, true);
    }
  }
}
