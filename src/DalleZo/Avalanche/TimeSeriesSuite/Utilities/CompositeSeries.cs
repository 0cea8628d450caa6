/*
 * Presents several input time series as one series whose fields are each input field renamed with
 * the input's index, and whose iterator steps through the union of the inputs' bar times. The
 * constructor takes a reference on each input and on the schedule, subscribes to their change
 * events and registers them with the base status. Dispose runs when the count reaches zero and
 * reverses those steps. The renaming map is built lazily and dropped when an input's fields
 * change. CompositeIterator caches each input's latest reading, so an input with no bar at the
 * current time still reports its previous values.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.Utilities
{
  using System;
  using System.Collections;

  using DalleZo.Utility;
  using DalleZo.Avalanche.Utility;
  using DalleZo.Utility.Serialization;

  [Serializable]
  public class CompositeSeries : CompositeStatus, TimeSeries
  {
    public static readonly TimeSeriesField FIELD = StandardFields.DefaultDoubleField;

    private static readonly TimeSeriesField[] ourOutputFields = new TimeSeriesField[] {FIELD};

    /// <summary>
    /// Pairs an input series' field with the renamed field this series exposes for it, as built by
    /// BuildFieldMapAndMyFields.
    /// </summary>
    [Serializable]
    private struct OldAndNewFields
    {
      public TimeSeriesField OriginalField;
      public TimeSeriesField MyField;
    }

    /// <summary>
    /// Bumped by the handlers for timeline, bars, fields and identity changes; the last-time and
    /// first-time handlers leave it alone.
    /// </summary>
    protected readonly IteratorVersion myIteratorVersion = new IteratorVersion();

    /// <summary>
    /// Order is fixed at construction and sets both the index suffix of every output field and the
    /// order of the iterator's inputs.
    /// </summary>
    private TimeSeries[] myInputSeries;
    /// <summary>
    /// With one input this is that input itself, holding an extra reference. With more inputs it is
    /// a CompositeTimeline over all of them. Time iteration, aggregation, sessions and identity are
    /// delegated to it.
    /// </summary>
    private Timeline mySchedule;
    /// <summary>
    /// Starts at one for the creator's reference; Dispose runs on the DecrementRefCount that brings
    /// it to zero.
    /// </summary>
    [NonSerialized]
    private int myRefCount;

    /// <summary>
    /// Requires a non-null, non-empty array with no null entries. The array reference is kept as
    /// given, not copied.
    /// </summary>
    public CompositeSeries(TimeSeries[] inputSeries)
    {
      Param.Check(inputSeries != null);
      Param.Check(inputSeries.Length >= 1);
      Param.ArrayNotNull(inputSeries);
      myRefCount = 1;

      myInputSeries = inputSeries;

      // A single input serves as the schedule directly and so takes its own reference here, which
      // Dispose releases along with the input's own one.
      if (inputSeries.Length > 1)
      {
        CompositeTimeline inputSchedule = new CompositeTimeline();
        for (int i = 0; i < inputSeries.Length; ++i)
        {
          inputSchedule.Add(inputSeries[i]);
        }
        mySchedule = inputSchedule;
      }
      else if (inputSeries.Length == 1)
      {
        mySchedule = inputSeries[0];
        mySchedule.IncrementRefCount();
      }

      // Each input gets one reference and a handler for all six change events; Dispose removes
      // exactly these.
      foreach (TimeSeries ser in myInputSeries)
      {
        ser.IncrementRefCount();
        Add(ser);
        ser.BarsInRangeChanged += OnBarsInRangeChanged;
        ser.FieldsChanged += OnFieldsChanged;
        ser.LastTimeChanged += OnLastTimeChanged;
        ser.FirstTimeChanged += OnFirstTimeChanged;
        ser.TimelineChanged += OnTimelineChanged;
        ser.TimelineIdentityChanged += OnTimelineIdentityChanged;
      }

    }

    public CompositeSeries(TimeSeries inputSeries1, TimeSeries inputSeries2)
      : this(new TimeSeries[] {inputSeries1, inputSeries2})
    {
    }

    #region Timeline Members

    /// <summary>
    /// If any input is expired, the result is the earliest last time among expired inputs and live
    /// inputs are ignored. Otherwise it is the latest last time of the live inputs, or MinValue if
    /// none is later. Example: a live input ending 10:00 and an expired one ending 9:00 give 9:00.
    /// </summary>
    public DateTime LastTime
    {
      get
      {
        DateTime result = DateTime.MinValue;
        DateTime minLastTime = DateTime.MaxValue;
        foreach (TimeSeries ser in myInputSeries)
        {
          DateTime st = ser.LastTime;
          if (ser.Expired)
          {
            if (st < minLastTime) minLastTime = st;
          }
          else
          {
            if (st > result) result = st;
          }
        }
        if (minLastTime != DateTime.MaxValue) return minLastTime;
        return result;
      }
    }

    /// <summary>
    /// If an expired input has a first time later than MinValue, the result is the latest such
    /// first time. Otherwise it is the earliest live first time, skipping MinValue entries, or
    /// MaxValue if none remains. Example: live inputs starting 08:00 and 09:00 give 08:00.
    /// </summary>
    public DateTime FirstTime
    {
      get
      {
        DateTime result = DateTime.MaxValue;
        DateTime maxFirstTime = DateTime.MinValue;
        foreach (TimeSeries ser in myInputSeries)
        {
          DateTime st = ser.FirstTime;
          if (ser.Expired)
          {
            if (st > maxFirstTime) maxFirstTime = st;
          }
          else
          {
            if (st != DateTime.MinValue && st < result) result = st;
          }
        }
        if (maxFirstTime != DateTime.MinValue) return maxFirstTime;
        return result;
      }
    }

    /// <summary>
    /// True as soon as any one input has a first time.
    /// </summary>
    public bool HasFirstTime
    {
      get
      {
        foreach (TimeSeries ser in myInputSeries)
        {
          if (ser.HasFirstTime) return true;
        }
        return false;
      }
    }

    /// <summary>
    /// True when any input is expired, the same condition under which LastTime and new iterators
    /// stop at the expired inputs' end.
    /// </summary>
    public bool Expired
    {
      get
      {
        foreach (TimeSeries ser in myInputSeries)
        {
          if (ser.Expired) return true;
        }
        return false;
      }
    }

    [NonSerializedEvent]
    public event TimelineIdentityChanged TimelineIdentityChanged;
    [NonSerializedEvent]
    public event TimelineChanged TimelineChanged;
    [NonSerializedEvent]
    public event LastTimeChanged LastTimeChanged;
    [NonSerializedEvent]
    public event FirstTimeChanged FirstTimeChanged;
    #endregion

    #region TimeSeries Members

    /// <summary>
    /// Built lazily from the inputs' current fields and rebuilt after any input reports a field
    /// change.
    /// </summary>
    public TimeSeriesField[] Fields
    {
      get
      {
        return (GetOutputFields());
      }
    }

    /// <summary>
    /// No default field is offered; callers pick one of the renamed fields.
    /// </summary>
    public TimeSeriesField DefaultField
    {
      get { return TimeSeriesField.None; }
    }

    /// <summary>
    /// Restores the reference on the schedule and on each input, and the six handlers per input.
    /// The Add registration and the initial count are not repeated here.
    /// </summary>
    protected override void OnDeserializationImpl()
    {
      base.OnDeserializationImpl();
      mySchedule.IncrementRefCount();

      foreach (TimeSeries ser in myInputSeries)
      {
        ser.IncrementRefCount();
        ser.BarsInRangeChanged += OnBarsInRangeChanged;
        ser.FieldsChanged += OnFieldsChanged;
        ser.LastTimeChanged += OnLastTimeChanged;
        ser.FirstTimeChanged += OnFirstTimeChanged;
        ser.TimelineChanged += OnTimelineChanged;
        ser.TimelineIdentityChanged += OnTimelineIdentityChanged;
      }

    }

    /// <summary>
    /// Earliest last time among expired inputs, or MaxValue when none is expired, so using it as an
    /// upper bound leaves a requested time unchanged in that case.
    /// </summary>
    private DateTime GetLastExpiredContractMinLastTime()
    {
      DateTime result = DateTime.MaxValue;
      foreach (TimeSeries ser in myInputSeries)
      {
        if (ser.Expired)
        {
          DateTime lt = ser.LastTime;
          if (lt < result) result = lt;
        }
      }
      return result;
    }

    /// <summary>
    /// Clamps d to the expired bound before positioning each input at or before it. The same bound
    /// goes to the iterator so Increment won't move past it. Example: an expired input ending 9:00
    /// turns a request for 10:00 into one for 9:00.
    /// </summary>
    public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
    {
      TimeSeriesIterator[] iterators = new TimeSeriesIterator[myInputSeries.Length];
      DateTime maxTime = GetLastExpiredContractMinLastTime();
      if (maxTime < d)
      {
        d = maxTime;
      }
      for (int i = 0; i < myInputSeries.Length; ++i)
      {
        iterators[i] = myInputSeries[i].GetSmallerOrEqualIterator(d);
      }
      return new CompositeIterator(iterators, myInputSeries, GetFieldMap(), maxTime);
    }


    public int RefCount { get { return myRefCount; } }
    #region RefCounted Members

    public void IncrementRefCount()
    {
      ++myRefCount;
    }

    /// <summary>
    /// Dispose runs only on the decrement that reaches exactly zero.
    /// </summary>
    public void DecrementRefCount()
    {
      --myRefCount;
      if (myRefCount == 0) Dispose();
    }

    public int GetRefCount()
    {
      return myRefCount;
    }

    /// <summary>
    /// Per input: removes it from the base status, detaches all six handlers, then releases the
    /// reference; the schedule's reference is released last.
    /// </summary>
    protected virtual void Dispose()
    {
      foreach (TimeSeries ser in myInputSeries)
      {
        Remove(ser);
        ser.BarsInRangeChanged -= OnBarsInRangeChanged;
        ser.FieldsChanged -= OnFieldsChanged;
        ser.LastTimeChanged -= OnLastTimeChanged;
        ser.FirstTimeChanged -= OnFirstTimeChanged;
        ser.TimelineChanged -= OnTimelineChanged;
        ser.TimelineIdentityChanged -= OnTimelineIdentityChanged;
        ser.DecrementRefCount();
      }
      mySchedule.DecrementRefCount();
    }

    #endregion

    /// <summary>
    /// Delegates to the schedule; unlike GetSmallerOrEqualIterator, d is not clamped to the expired
    /// bound.
    /// </summary>
    public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
    {
      return (mySchedule.GetSmallerOrEqualTimeIterator(d));
    }

    /// <summary>
    /// Return the series' "aggregation", e.g. 30-minute intraday bars.
    /// </summary>
    public Aggregation GetAggregation()
    {
      return (mySchedule.GetAggregation());
    }

    public CanonicalSession[] GetSessions()
    {
      return (mySchedule.GetSessions());
    }

    public object GetIdentity()
    {
      return mySchedule.GetIdentity();
    }

    /// <summary>
    /// The range is widened to run from `from` to MaxValue, since composite bars carry input values
    /// forward into later times; the input's own end time is not passed on.
    /// </summary>
    public void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
    {
      this.myIteratorVersion.IncrementVersion();
      if (TimelineChanged != null) TimelineChanged(this, from, DateTime.MaxValue);
    }

    /// <summary>
    /// Reported with StandardFields.All and an open end, because the input's field has a different
    /// name here and its readings carry into later composite bars.
    /// </summary>
    public virtual void OnBarsInRangeChanged(TimeSeries source,
                                               DateTime from, DateTime to,
                                               TimeSeriesField changedField)
    {
      this.myIteratorVersion.IncrementVersion();
      if (BarsInRangeChanged != null) BarsInRangeChanged(this, from, DateTime.MaxValue, StandardFields.All);
    }

    /// <summary>
    /// Matches by reference, not Equals; returns -1 when source is not an input.
    /// </summary>
    protected int GetInputTimeSeriesIndex(TimeSeries source)
    {
      for (int i = 0; i < myInputSeries.Length; ++i)
        if ((object)myInputSeries[i] == (object)source) return (i);
      return (-1);
    }

    /// <summary>
    /// Drops the cached field map so the next Fields or iterator request rebuilds it from the
    /// inputs' current fields.
    /// </summary>
    public void OnFieldsChanged(TimeSeries source)
    {
      this.myIteratorVersion.IncrementVersion();
      ResetFieldsCache();
      if (FieldsChanged != null) FieldsChanged(this);
    }

    /// <summary>
    /// A new identity is treated as all data changing: listeners first get a bars-changed notice
    /// over the whole time range, then the identity notice.
    /// </summary>
    public void OnTimelineIdentityChanged(Timeline source)
    {
      this.myIteratorVersion.IncrementVersion();
      if (BarsInRangeChanged != null) BarsInRangeChanged(this, DateTime.MinValue, DateTime.MaxValue, StandardFields.All);
      if (TimelineIdentityChanged != null) TimelineIdentityChanged(this);
    }

    public void OnLastTimeChanged(Timeline source)
    {
      if (LastTimeChanged != null) LastTimeChanged(this);
    }

    public void OnFirstTimeChanged(Timeline source)
    {
      if (FirstTimeChanged != null) FirstTimeChanged(this);
    }

    [NonSerializedEvent]
    public event BarsInRangeChanged BarsInRangeChanged;

    [NonSerializedEvent]
    public event FieldsChanged FieldsChanged;

    /// <summary>
    /// Combines the inputs into the range they all cover. The result is exhausted only if every
    /// input is, its first bar is the latest of the first bars, and its last bar is the earliest of
    /// the last bars. Example: inputs spanning 1–10 and 3–8 give 3–8.
    /// </summary>
    public TimeSeriesDataInfo GetDataInfo()
    {
      TimeSeriesDataInfo result = new TimeSeriesDataInfo();
      bool isFirst = true;

      foreach (TimeSeries ts in myInputSeries)
      {
        TimeSeriesDataInfo data = ts.GetDataInfo();

        if (isFirst)
        {
          isFirst = false;
          result.IsExhausted = data.IsExhausted;
          result.FirstBarTime = data.FirstBarTime;
          result.LastBarTime = data.LastBarTime;
        }
        else
        {
          result.IsExhausted = result.IsExhausted && data.IsExhausted;
          result.FirstBarTime = DateTimeUtils.Max(result.FirstBarTime, data.FirstBarTime);
          result.LastBarTime = DateTimeUtils.Min(result.LastBarTime, data.LastBarTime);
        }
      }

      return (result);
    }


    #endregion

    /// <summary>
    /// Returns the internal array itself, not a copy.
    /// </summary>
    public TimeSeries[] GetInputSeries()
    {
      return (myInputSeries);
    }

    /// <summary>
    /// Walks the union of the inputs' times, with Time as the latest time reached. Each input's
    /// last read values are cached per type and keyed by renamed field, so reads come from this
    /// cache rather than from the input iterators.
    /// </summary>
    class CompositeIterator: MarshalByRefObject, TimeSeriesIterator
    {
      struct DoubleFieldInfo
      {
        public TimeSeriesField OriginalField;
        public TimeSeriesField MyField;
        public double FieldValue;
      }

      struct IntFieldInfo
      {
        public TimeSeriesField OriginalField;
        public TimeSeriesField MyField;
        public int FieldValue;
      }

      struct LongFieldInfo
      {
        public TimeSeriesField OriginalField;
        public TimeSeriesField MyField;
        public long FieldValue;
      }

      struct ObjectFieldInfo
      {
        public TimeSeriesField OriginalField;
        public TimeSeriesField MyField;
        public object FieldValue;
      }

      /// <summary>
      /// Readings of one input, split by field type so double, int and long values are held
      /// unboxed; every other type goes to Objects.
      /// </summary>
      struct InputIteratorInfo
      {
        public DoubleFieldInfo[] Doubles;
        public IntFieldInfo[] Ints;
        public LongFieldInfo[] Longs;
        public ObjectFieldInfo[] Objects;
      }

      private TimeSeries[] myInputSeries;

      private readonly TimeSeriesIterator[] myIterators;
      /// <summary>
      /// Latest position reached in the union of input times.
      /// </summary>
      private DateTime myTime = new DateTime();
      /// <summary>
      /// Upper bound from the expired inputs; an input that steps past it is stepped back.
      /// </summary>
      private readonly DateTime myMaxTime;
      private readonly InputIteratorInfo[] myIteratorReadings;


      /// <summary>
      /// myTime starts at the latest current time of inputs not at head, so it is MinValue when all
      /// are at head. Each input's field map is then split by type: one pass counts, a second fills
      /// arrays of exactly that size. Current values are cached only for inputs not at head.
      /// </summary>
      public CompositeIterator(TimeSeriesIterator[] iterators, TimeSeries[] inputSeries,
        OldAndNewFields[][] oldAndNewFields, DateTime maxTime)
      {
        this.myIterators = iterators;
        myInputSeries = inputSeries;
        myTime = DateTime.MinValue;
        myMaxTime = maxTime;
        for (int i = 0; i < iterators.Length; ++i)
        {
          if (!iterators[i].IsAtHead())
          {
            DateTime d = iterators[i].Time;
            if (d > myTime) myTime = d;
          }
        }

        myIteratorReadings = new InputIteratorInfo[inputSeries.Length];
        for (int serInd = 0; serInd < inputSeries.Length; ++serInd)
        {
          OldAndNewFields[] series_oldandnewfields = oldAndNewFields[serInd];
          int doubleFieldsCount = 0;
          int intFieldsCount = 0;
          int longFieldsCount = 0;
          int objFieldsCount = 0;
          int fieldInd;
          for (fieldInd = 0; fieldInd < series_oldandnewfields.Length; ++fieldInd)
          {
            Type fieldType = series_oldandnewfields[fieldInd].OriginalField.FieldType;
            if (fieldType == typeof (double)) ++doubleFieldsCount;
            else if (fieldType == typeof (int)) ++intFieldsCount;
            else if (fieldType == typeof (long)) ++longFieldsCount;
            else ++objFieldsCount;
          }

          myIteratorReadings[serInd].Doubles = new DoubleFieldInfo[doubleFieldsCount];
          myIteratorReadings[serInd].Ints = new IntFieldInfo[intFieldsCount];
          myIteratorReadings[serInd].Longs = new LongFieldInfo[longFieldsCount];
          myIteratorReadings[serInd].Objects = new ObjectFieldInfo[objFieldsCount];

          int doubleFieldNum = 0;
          int intFieldNum = 0;
          int longFieldNum = 0;
          int objFieldNum = 0;
          for (fieldInd = 0; fieldInd < series_oldandnewfields.Length; ++fieldInd)
          {
            OldAndNewFields oanf = series_oldandnewfields[fieldInd];
            TimeSeriesField srcField = oanf.OriginalField;
            Type fieldType = srcField.FieldType;

            if (fieldType == typeof (double))
            {
              myIteratorReadings[serInd].Doubles[doubleFieldNum].OriginalField = oanf.OriginalField;
              myIteratorReadings[serInd].Doubles[doubleFieldNum].MyField = oanf.MyField;
              if (!iterators[serInd].IsAtHead())
              {
                myIteratorReadings[serInd].Doubles[doubleFieldNum].FieldValue = iterators[serInd].ReadDoubleField(oanf.OriginalField);
              }
              ++doubleFieldNum;
            }
            else if (fieldType == typeof (int))
            {
              myIteratorReadings[serInd].Ints[intFieldNum].OriginalField = oanf.OriginalField;
              myIteratorReadings[serInd].Ints[intFieldNum].MyField = oanf.MyField;
              if (!iterators[serInd].IsAtHead())
              {
                myIteratorReadings[serInd].Ints[intFieldNum].FieldValue = iterators[serInd].ReadIntField(oanf.OriginalField);
              }
              ++intFieldNum;
            }
            else if (fieldType == typeof (long))
            {
              myIteratorReadings[serInd].Longs[longFieldNum].OriginalField = oanf.OriginalField;
              myIteratorReadings[serInd].Longs[longFieldNum].MyField = oanf.MyField;
              if (!iterators[serInd].IsAtHead())
              {
                myIteratorReadings[serInd].Longs[longFieldNum].FieldValue = iterators[serInd].ReadLongField(oanf.OriginalField);
              }
              ++longFieldNum;
            }
            else
            {
              myIteratorReadings[serInd].Objects[objFieldNum].OriginalField = oanf.OriginalField;
              myIteratorReadings[serInd].Objects[objFieldNum].MyField = oanf.MyField;
              if (!iterators[serInd].IsAtHead())
              {
                myIteratorReadings[serInd].Objects[objFieldNum].FieldValue = iterators[serInd].ReadField(oanf.OriginalField);
              }
              ++objFieldNum;
            }
          }
        }
      }

      /// <summary>
      /// Each input iterator is copied with MakeCopy and the reading arrays are cloned, so the
      /// struct entries are separate and advancing either iterator leaves the other's cache alone.
      /// The input series array is shared.
      /// </summary>
      private CompositeIterator(CompositeIterator other)
      {
        Param.NotNull(other);
        this.myInputSeries = other.myInputSeries;
        this.myIterators = new TimeSeriesIterator[other.myIterators.Length];
        for (int i = 0; i < this.myIterators.Length; ++i)
          myIterators[i] = other.myIterators[i].MakeCopy();
        this.myTime = other.myTime;
        this.myMaxTime = other.myMaxTime;
        this.myIteratorReadings = new InputIteratorInfo[other.myIteratorReadings.Length];

        for (int i = 0; i < this.myIteratorReadings.Length; ++i)
        {
          InputIteratorInfo src = other.myIteratorReadings[i];
          myIteratorReadings[i].Doubles = (DoubleFieldInfo[]) src.Doubles.Clone();
          myIteratorReadings[i].Ints = (IntFieldInfo[]) src.Ints.Clone();
          myIteratorReadings[i].Longs = (LongFieldInfo[]) src.Longs.Clone();
          myIteratorReadings[i].Objects = (ObjectFieldInfo[]) src.Objects.Clone();
        }
      }

      /// <summary>
      /// Returning null gives this remoting object a lease that does not expire.
      /// </summary>
      public override object InitializeLifetimeService()
      {
        return null;
      }

      /// <summary>
      /// If any input is still at head, each such input advances to its first bar. The composite
      /// then starts at the latest of those times, all inputs are repositioned at or before it, and
      /// all are read. Otherwise inputs at or before myTime advance one bar, and the composite
      /// moves to the nearest later input time, reading only inputs exactly there. Example: A at 1,
      /// 2, 3 and B at 1, 3, from time 1, give 2 (A read), then 3 (both read).
      /// </summary>
      public bool Increment()
      {
        DateTime maxIteratorTime = DateTime.MinValue;
        bool someIteratorAtHead = false;
        bool someIteratorTimeGreaterThanMaxTime = false;
        for (int i = 0; i < myIterators.Length; ++i)
        {
          if (myIterators[i].IsAtHead())
          {
            // An input with no bar at all stops the whole iterator from advancing.
            if (myIterators[i].Increment())
            {
              DateTime t = myIterators[i].Time;
              if (t > maxIteratorTime) maxIteratorTime = t;
              someIteratorAtHead = true;
              // A first bar beyond the expired bound is undone and ends the advance.
              if (t > myMaxTime)
              {
                someIteratorTimeGreaterThanMaxTime = true;
                myIterators[i].Decrement();
                break;
              }
              continue;
            }
            return (false);
          }
          else
          {
            // Inputs already ahead of myTime stay put as candidates for the next time. A step past
            // the expired bound is undone, leaving the input on its last allowed bar.
            if (myIterators[i].Time <= myTime)
            {
              if ((myIterators[i].Increment()) && (myIterators[i].Time > myMaxTime))
              {
                myIterators[i].Decrement();
              }
            }
          }
        }

        if (someIteratorTimeGreaterThanMaxTime) return (false);

        // Fresh iterators from the series replace the advanced ones, so every input sits at its
        // last bar at or before the common start. An input with nothing that early means there is
        // no composite bar yet.
        if (someIteratorAtHead)
        {
          for (int i = 0; i < myInputSeries.Length; ++i)
            myIterators[i] = myInputSeries[i].GetSmallerOrEqualIterator(maxIteratorTime);
          for (int i = 0; i < myIterators.Length; ++i)
            if (myIterators[i].IsAtHead()) return (false);

          ReadIteratorValues();
          myTime = maxIteratorTime;
          return (true);
        }
        else
        {
          // Smallest input time strictly after myTime. If every input is at or before myTime, all
          // are exhausted within the bound.
          DateTime minTimeNotLessThanMyTime = DateTime.MaxValue;
          bool found = false;
          for (int i = 0; i < myIterators.Length; ++i)
          {
            DateTime t = myIterators[i].Time;
            if (t > myTime)
            {
              if (t < minTimeNotLessThanMyTime) minTimeNotLessThanMyTime = t;
              found = true;
            }
          }

          if (!found) return (false);

          for (int i = 0; i < myIterators.Length; ++i)
          {
            DateTime t = myIterators[i].Time;
            // Since the minimum was taken over these same times, t <= minimum selects exactly the
            // inputs at the new time.
            if ((t > myTime) && (t <= minTimeNotLessThanMyTime))
            {
              ReadIteratorValues(i);
            }
          }

          myTime = minTimeNotLessThanMyTime;
          return (true);
        }
      }

      /// <summary>
      /// Copying the struct into m still shares its arrays, so the writes below update the cache.
      /// An input at head gets NaN, int.MinValue, long.MinValue or null.
      /// </summary>
      private void ReadIteratorValues(int i)
      {
        InputIteratorInfo m = myIteratorReadings[i];

        for (int j = 0; j < m.Doubles.Length; ++j)
        {
          if (myIterators[i].IsAtHead()) m.Doubles[j].FieldValue = double.NaN;
          else m.Doubles[j].FieldValue = myIterators[i].ReadDoubleField(m.Doubles[j].OriginalField);
        }

        for (int j = 0; j < m.Ints.Length; ++j)
        {
          if (myIterators[i].IsAtHead()) m.Ints[j].FieldValue = int.MinValue;
          else m.Ints[j].FieldValue = myIterators[i].ReadIntField(m.Ints[j].OriginalField);
        }

        for (int j = 0; j < m.Longs.Length; ++j)
        {
          if (myIterators[i].IsAtHead()) m.Longs[j].FieldValue = long.MinValue;
          else m.Longs[j].FieldValue = myIterators[i].ReadLongField(m.Longs[j].OriginalField);
        }

        for (int j = 0; j < m.Objects.Length; ++j)
        {
          if (myIterators[i].IsAtHead()) m.Objects[j].FieldValue = null;
          else m.Objects[j].FieldValue = myIterators[i].ReadField(m.Objects[j].OriginalField);
        }
      }

      private void ReadIteratorValues()
      {
        for (int i = 0; i < myIteratorReadings.Length; ++i)
        {
          ReadIteratorValues(i);
        }
      }

      /// <summary>
      /// Fails if any input is at head. Otherwise inputs at or after myTime step back one bar, and
      /// myTime becomes the latest input time now earlier than it. Example: A and B both at 3 step
      /// back to 2 and 1, so myTime is 2 and B reads its bar at 1. If no input has a bar before
      /// myTime, myTime only moves back one tick.
      /// </summary>
      public bool Decrement()
      {
        for (int i = 0; i < myIterators.Length; ++i)
        {
          if (myIterators[i].IsAtHead()) return false;
        }
        for (int i = 0; i < myIterators.Length; ++i)
        {
          DateTime d = myIterators[i].Time;
          if (d >= myTime) myIterators[i].Decrement();
        }
        DateTime maxTime = DateTime.MinValue;
        bool itemExists = false;
        for (int i = 0; i < myIterators.Length; ++i)
        {
          DateTime d = myIterators[i].Time;
          if ((!myIterators[i].IsAtHead()) && (d < myTime))
          {
            if (d > maxTime) maxTime = d;
            itemExists = true;
          }
        }
        if (!itemExists)
        {
          myTime -= TimeSpan.FromTicks(1);
        }
        else
        {
          this.myTime = maxTime;
        }
        ReadIteratorValues();
        return true;
      }

      public DateTime Time
      {
        get { return (myTime); }
      }

      /// <summary>
      /// At head while any input is at head, that is, until every input has a bar.
      /// </summary>
      public bool IsAtHead()
      {
        for (int i = 0; i < myIterators.Length; ++i)
          if (myIterators[i].IsAtHead()) return (true);
        return (false);
      }

      /// <summary>
      /// Double, int and long fields go to the typed readers. Other types are searched by renamed
      /// field across all inputs, and an unknown field fails Param.Check.
      /// </summary>
      public object ReadField(TimeSeriesField field)
      {
        Param.Check(!IsAtHead());

        if (field.FieldType == typeof (double)) return ReadDoubleField(field);
        if (field.FieldType == typeof (int)) return ReadIntField(field);
        if (field.FieldType == typeof (long)) return ReadLongField(field);

        for (int serInd = 0; serInd < myIteratorReadings.Length; ++serInd)
        {
          InputIteratorInfo m = myIteratorReadings[serInd];
          for (int fieldInd = 0; fieldInd < m.Objects.Length; ++fieldInd)
          {
            if (m.Objects[fieldInd].MyField == field) return (m.Objects[fieldInd].FieldValue);
          }
        }
        Param.Check(false, "Unknown field read");
        return null;
      }

      /// <summary>
      /// Linear search over every input's int entries for the renamed field.
      /// </summary>
      public int ReadIntField(TimeSeriesField field)
      {
        for (int serInd = 0; serInd < myIteratorReadings.Length; ++serInd)
        {
          InputIteratorInfo m = myIteratorReadings[serInd];
          for (int fieldInd = 0; fieldInd < m.Ints.Length; ++fieldInd)
          {
            if (m.Ints[fieldInd].MyField == field) return (m.Ints[fieldInd].FieldValue);
          }
        }
        Param.Check(false);
        return 0;
      }

      public long ReadLongField(TimeSeriesField field)
      {
        for (int serInd = 0; serInd < myIteratorReadings.Length; ++serInd)
        {
          InputIteratorInfo m = myIteratorReadings[serInd];
          for (int fieldInd = 0; fieldInd < m.Longs.Length; ++fieldInd)
          {
            if (m.Longs[fieldInd].MyField == field) return (m.Longs[fieldInd].FieldValue);
          }
        }
        Param.Check(false);
        return 0L;
      }

      /// <summary>
      /// Fields are matched against the renamed fields from the series' map, so an input's original
      /// field is not found here.
      /// </summary>
      public double ReadDoubleField(TimeSeriesField field)
      {
        Param.Check(!IsAtHead());

        for (int serInd = 0; serInd < myIteratorReadings.Length; ++serInd)
        {
          InputIteratorInfo m = myIteratorReadings[serInd];
          for (int fieldInd = 0; fieldInd < m.Doubles.Length; ++fieldInd)
          {
            if (m.Doubles[fieldInd].MyField == field) return (m.Doubles[fieldInd].FieldValue);
          }
        }
        Param.Check(false, "Unknow field read");
        return 0;
      }

      public TimeSeriesIterator MakeCopy()
      {
        return (new CompositeIterator(this));
      }
    }

    /// <summary>
    /// Finds the renamed field for an input's original field by input index; an unmapped field
    /// fails Param.Check. Example: field Close of input 1 maps to Close.1.
    /// </summary>
    public TimeSeriesField MapField(int timeSeriesNum, TimeSeriesField field)
    {
      OldAndNewFields[][] fieldMap = GetFieldMap();
      for (int i = 0; i < fieldMap[timeSeriesNum].Length; i++)
        if (fieldMap[timeSeriesNum][i].OriginalField == field)
          return (fieldMap[timeSeriesNum][i].MyField);
      Param.Check(false);
      return (TimeSeriesField.None);
    }

    /// <summary>
    /// Array.IndexOf compares with Equals; the series must be one of the inputs.
    /// </summary>
    public TimeSeriesField MapField(TimeSeries inputSeries, TimeSeriesField field)
    {
      int i = System.Array.IndexOf(myInputSeries, inputSeries);
      Param.Check(i != -1);
      return (MapField(i, field));
    }

    private void ResetFieldsCache()
    {
      myFieldMap = null;
    }

    private TimeSeriesField[] GetOutputFields()
    {
      if (myFieldMap == null) BuildFieldMapAndMyFields();
      return myFields;
    }

    private OldAndNewFields[][] GetFieldMap()
    {
      if (myFieldMap == null) BuildFieldMapAndMyFields();
      return myFieldMap;
    }

    private TimeSeriesField[] myFields;
    private OldAndNewFields[][] myFieldMap;

    /// <summary>
    /// Each input field becomes a new field with the same type, named with a dot and the input
    /// index, listed input by input. Example: two inputs each with Open and Close give Open.0,
    /// Close.0, Open.1, Close.1.
    /// </summary>
    private void BuildFieldMapAndMyFields()
    {
      System.Collections.ArrayList arrayOfMyFields = new System.Collections.ArrayList();
      myFieldMap = new OldAndNewFields[myInputSeries.Length][];
      for (int serInd = 0; serInd < myInputSeries.Length; ++serInd)
      {
        TimeSeriesField[] srcFields = myInputSeries[serInd].Fields;
        myFieldMap[serInd] = new OldAndNewFields[srcFields.Length];
        for (int fieldInd = 0; fieldInd < srcFields.Length; ++fieldInd)
        {
          OldAndNewFields oanf;
          oanf.OriginalField = srcFields[fieldInd];
          oanf.MyField = new TimeSeriesField(srcFields[fieldInd].Name + "." + serInd, srcFields[fieldInd].FieldType);
          myFieldMap[serInd][fieldInd] = oanf;
          arrayOfMyFields.Add(oanf.MyField);
        }
      }
      myFields = (TimeSeriesField[]) arrayOfMyFields.ToArray(typeof (TimeSeriesField));
    }


    /// <summary>
    /// Iterates the whole series, still bounded by any expired input's end.
    /// </summary>
    public TimeSeriesIterator GetIterator()
    {
      return (GetSmallerOrEqualIterator(DateTime.MaxValue));
    }
  }
}
