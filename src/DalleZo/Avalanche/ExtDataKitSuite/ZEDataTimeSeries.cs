/*
 * Holds the bars for one symbol as a time series and tells listeners when those bars change.
 * RequestMoreSeries and RequestNewSeries ask the shared record manager for data and set a flag
 * that blocks further requests until AddData runs. AddData maps the incoming values to fields
 * through observation mappings and adds bars to the bar collection. It counts in IndexOffset each
 * bar added before the previous first time, and then raises the first-time, timeline and per-field
 * bar events. Disposal removes the series from the manager and unsubscribes from the properties'
 * change event.
 */
using System;
using System.Xml.Linq;
using System.ServiceModel;
using DalleZo.Utility;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using DalleZo.Avalanche.Utility;
using System.ServiceModel.Configuration;
using DalleZo.Avalanche.TimeSeriesSuite;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Resources;
using System.CodeDom.Compiler;
using System.Threading;
namespace DalleZo.Avalanche.ExtDataKitSuite
{
  public class ZEDataTimeSeries : RefCountedStatusSource, TimeSeries, Timeline, RefCounted, StatusSource, FieldCollection
  {
    private TimeSeriesProperties myProperties;
    private bool seriesRequested;
    /// <summary>
    /// A single session from Sunday to Saturday, broken down once into canonical sessions. Every
    /// instance shares the result, and GetSessions returns it.
    /// </summary>
    private static readonly TradingSession[] ourDefaultTradingSessions = new TradingSession[1]
    {
      new TradingSession(DayOfWeek.Sunday, DayOfWeek.Saturday, 0, 1439)
    };
    private static readonly CanonicalSession[] ourDefaultCanonicalSessions = CanonicalSession.BreakDown(ourDefaultTradingSessions, TimeSpan.Zero);
    private BarsInRangeChanged myBarsInRangeChanged;
    private FieldsChanged myFieldsChanged;
    private TimelineIdentityChanged myTimelineIdentityChanged;
    private TimelineChanged myTimelineChanged;
    private LastTimeChanged myLastTimeChanged;
    private FirstTimeChanged myFirstTimeChanged;
    private TimeSeriesField[] myFields;
    public SymbolName Symbol { get; set; }

    public TimeSeriesProperties Properties
    {
      get
      {
        return this.myProperties;
      }
      set
      {
        this.myProperties = value;
      }
    }

    internal int IndexOffset { get; set; }

    /// <summary>
    /// Does nothing while a request is pending or once the series is marked exhausted.
    /// FirstExistingTime is a default DateTime when there are no bars, and otherwise the earliest
    /// bar's time.
    /// </summary>
    public void RequestMoreSeries()
    {
      if (this.seriesRequested || this.IsExhausted)
        return;
      this.seriesRequested = true;
      this.SetStatus((StatusCode) 2, new ZEStatusDescription("Downloading"));
      ZEDataRecordManager.Instance.RequestTimeSeries(this, this.FirstExistingTime);
    }

    /// <summary>
    /// Unlike RequestMoreSeries, this ignores IsExhausted, sets no status and always passes a
    /// default DateTime as the time.
    /// </summary>
    public void RequestNewSeries()
    {
      if (this.seriesRequested)
        return;
      this.seriesRequested = true;
      ZEDataRecordManager.Instance.RequestTimeSeries(this, new DateTime());
    }

    public ZEDataTimeSeriesBarsCollection TimeSeriesRecordCollection { get; protected set; }

    /// <summary>
    /// Properties must not be null, because the constructor subscribes to its change event at once;
    /// dispose removes that subscription.
    /// </summary>
    public ZEDataTimeSeries(SymbolName symbol, TimeSeriesProperties properties)
    {
      this.seriesRequested = false;
      this.Properties = properties;
      this.Symbol = symbol;
      this.TimeSeriesRecordCollection = new ZEDataTimeSeriesBarsCollection();
      this.Properties.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(this.myProperties_TimeSeriesPropertiesChangedEvent);
      this.IndexOffset = 0;
    }

    private void myProperties_TimeSeriesPropertiesChangedEvent(TimeSeriesProperties properties)
    {
    }

    /// <summary>
    /// dispose sets Properties to null at its end, so the null check turns a second call into a
    /// no-op. The removal at the next step matches the earlier subscription because delegates
    /// compare equal by target and method.
    /// </summary>
    protected override void dispose()
    {
      if (this.Properties == null)
        return;
      ZEDataRecordManager.Instance.RemoveTimeSeries(this);
      this.Properties.TimeSeriesPropertiesChangedEvent -= new TimeSeriesPropertiesChanged(this.myProperties_TimeSeriesPropertiesChangedEvent);
      this.Properties = null;
    }

    public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
    {
      return new ZEDataTimeSeriesIterator(this.Properties.Aggregation, this, d);
    }

    public event BarsInRangeChanged BarsInRangeChanged
    {
      add
      {
        // Lock-free add: it reads the current delegate, builds the combined one and swaps it in
        // only if the field is unchanged. If another thread changed the field in between, the loop
        // retries with the newer value. The other event accessors below work the same way.
        BarsInRangeChanged barsInRangeChanged = this.myBarsInRangeChanged;
        BarsInRangeChanged comparand;
        do
        {
          comparand = barsInRangeChanged;
          barsInRangeChanged = Interlocked.CompareExchange<BarsInRangeChanged>(ref this.myBarsInRangeChanged, Delegate.Combine(comparand, value) as BarsInRangeChanged, comparand);
        }
        while (barsInRangeChanged != comparand);
      }
      remove
      {
        BarsInRangeChanged barsInRangeChanged = this.myBarsInRangeChanged;
        BarsInRangeChanged comparand;
        do
        {
          comparand = barsInRangeChanged;
          barsInRangeChanged = Interlocked.CompareExchange<BarsInRangeChanged>(ref this.myBarsInRangeChanged, Delegate.Remove(comparand, value) as BarsInRangeChanged, comparand);
        }
        while (barsInRangeChanged != comparand);
      }
    }

    protected void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
    {
      if (this.myBarsInRangeChanged == null)
        return;
      this.myBarsInRangeChanged(source, from, to, changedField);
    }

    public event FieldsChanged FieldsChanged
    {
      add
      {
        FieldsChanged fieldsChanged = this.myFieldsChanged;
        FieldsChanged comparand;
        do
        {
          comparand = fieldsChanged;
          fieldsChanged = Interlocked.CompareExchange<FieldsChanged>(ref this.myFieldsChanged, Delegate.Combine(comparand, value) as FieldsChanged, comparand);
        }
        while (fieldsChanged != comparand);
      }
      remove
      {
        FieldsChanged fieldsChanged = this.myFieldsChanged;
        FieldsChanged comparand;
        do
        {
          comparand = fieldsChanged;
          fieldsChanged = Interlocked.CompareExchange<FieldsChanged>(ref this.myFieldsChanged, Delegate.Remove(comparand, value) as FieldsChanged, comparand);
        }
        while (fieldsChanged != comparand);
      }
    }

    protected void OnFieldsChanged()
    {
      if (this.myFieldsChanged == null)
        return;
      this.myFieldsChanged(this);
    }

    public event TimelineIdentityChanged TimelineIdentityChanged
    {
      add
      {
        TimelineIdentityChanged timelineIdentityChanged = this.myTimelineIdentityChanged;
        TimelineIdentityChanged comparand;
        do
        {
          comparand = timelineIdentityChanged;
          timelineIdentityChanged = Interlocked.CompareExchange<TimelineIdentityChanged>(ref this.myTimelineIdentityChanged, Delegate.Combine(comparand, value) as TimelineIdentityChanged, comparand);
        }
        while (timelineIdentityChanged != comparand);
      }
      remove
      {
        TimelineIdentityChanged timelineIdentityChanged = this.myTimelineIdentityChanged;
        TimelineIdentityChanged comparand;
        do
        {
          comparand = timelineIdentityChanged;
          timelineIdentityChanged = Interlocked.CompareExchange<TimelineIdentityChanged>(ref this.myTimelineIdentityChanged, Delegate.Remove(comparand, value) as TimelineIdentityChanged, comparand);
        }
        while (timelineIdentityChanged != comparand);
      }
    }

    private void OnTimelineIdentityChanged(Timeline source)
    {
      if (this.myTimelineIdentityChanged == null)
        return;
      this.myTimelineIdentityChanged(source);
    }

    public event TimelineChanged TimelineChanged
    {
      add
      {
        TimelineChanged timelineChanged = this.myTimelineChanged;
        TimelineChanged comparand;
        do
        {
          comparand = timelineChanged;
          timelineChanged = Interlocked.CompareExchange<TimelineChanged>(ref this.myTimelineChanged, Delegate.Combine(comparand, value) as TimelineChanged, comparand);
        }
        while (timelineChanged != comparand);
      }
      remove
      {
        TimelineChanged timelineChanged = this.myTimelineChanged;
        TimelineChanged comparand;
        do
        {
          comparand = timelineChanged;
          timelineChanged = Interlocked.CompareExchange<TimelineChanged>(ref this.myTimelineChanged, Delegate.Remove(comparand, value) as TimelineChanged, comparand);
        }
        while (timelineChanged != comparand);
      }
    }

    protected void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
    {
      if (this.myTimelineChanged == null)
        return;
      this.myTimelineChanged(source, from, to);
    }

    public event LastTimeChanged LastTimeChanged
    {
      add
      {
        LastTimeChanged lastTimeChanged = this.myLastTimeChanged;
        LastTimeChanged comparand;
        do
        {
          comparand = lastTimeChanged;
          lastTimeChanged = Interlocked.CompareExchange<LastTimeChanged>(ref this.myLastTimeChanged, Delegate.Combine(comparand, value) as LastTimeChanged, comparand);
        }
        while (lastTimeChanged != comparand);
      }
      remove
      {
        LastTimeChanged lastTimeChanged = this.myLastTimeChanged;
        LastTimeChanged comparand;
        do
        {
          comparand = lastTimeChanged;
          lastTimeChanged = Interlocked.CompareExchange<LastTimeChanged>(ref this.myLastTimeChanged, Delegate.Remove(comparand, value) as LastTimeChanged, comparand);
        }
        while (lastTimeChanged != comparand);
      }
    }

    protected void OnLastTimeChanged(Timeline source)
    {
      if (this.myLastTimeChanged == null)
        return;
      this.myLastTimeChanged(source);
    }

    public event FirstTimeChanged FirstTimeChanged
    {
      add
      {
        FirstTimeChanged firstTimeChanged = this.myFirstTimeChanged;
        FirstTimeChanged comparand;
        do
        {
          comparand = firstTimeChanged;
          firstTimeChanged = Interlocked.CompareExchange<FirstTimeChanged>(ref this.myFirstTimeChanged, Delegate.Combine(comparand, value) as FirstTimeChanged, comparand);
        }
        while (firstTimeChanged != comparand);
      }
      remove
      {
        FirstTimeChanged firstTimeChanged = this.myFirstTimeChanged;
        FirstTimeChanged comparand;
        do
        {
          comparand = firstTimeChanged;
          firstTimeChanged = Interlocked.CompareExchange<FirstTimeChanged>(ref this.myFirstTimeChanged, Delegate.Remove(comparand, value) as FirstTimeChanged, comparand);
        }
        while (firstTimeChanged != comparand);
      }
    }

    protected void OnFirstTimeChanged(Timeline source)
    {
      if (this.myFirstTimeChanged == null)
        return;
      this.myFirstTimeChanged(source);
    }

    /// <summary>
    /// Always false, so this series never reports itself as expired.
    /// </summary>
    public bool Expired
    {
      get
      {
        return false;
      }
    }

    public bool IsExhausted { get; set; }

    public TimeSeriesDataInfo GetDataInfo()
    {
      return new TimeSeriesDataInfo(this.FirstTime, this.LastTime, this.IsExhausted);
    }

    public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
    {
      return ZEDataTimeIteratorFactory.Create(this.Properties.Aggregation, d, this);
    }

    public Aggregation GetAggregation()
    {
      return this.Properties.Aggregation;
    }

    public CanonicalSession[] GetSessions()
    {
      return ZEDataTimeSeries.ourDefaultCanonicalSessions;
    }

    public object GetIdentity()
    {
      return this;
    }

    /// <summary>
    /// With no bars this gives the current UTC time, not a bar time. The setter discards any value
    /// assigned.
    /// </summary>
    public DateTime LastTime
    {
      get
      {
        if (this.TimeSeriesRecordCollection.Last != null)
          return this.TimeSeriesRecordCollection.Last.GetDateTime();
        return DateTime.UtcNow;
      }
      set
      {
      }
    }

    /// <summary>
    /// With no bars this gives DateTime.MinValue; the setter discards any value assigned.
    /// </summary>
    public DateTime FirstTime
    {
      get
      {
        if (this.TimeSeriesRecordCollection.First != null)
          return this.TimeSeriesRecordCollection.First.GetDateTime();
        return DateTime.MinValue;
      }
      set
      {
      }
    }

    /// <summary>
    /// Counts by enumerating the whole collection. An empty series gives new DateTime(), which
    /// equals DateTime.MinValue.
    /// </summary>
    public DateTime FirstExistingTime
    {
      get
      {
        if (Enumerable.Count<ZEDataTimeSeriesBar>(this.TimeSeriesRecordCollection) == 0)
          return new DateTime();
        return this.TimeSeriesRecordCollection.First.GetDateTime();
      }
    }

    public override void DecrementRefCount()
    {
      base.DecrementRefCount();
    }

    public override void IncrementRefCount()
    {
      base.IncrementRefCount();
    }

    /// <summary>
    /// Always false, whatever bars are held.
    /// </summary>
    public bool HasFirstTime
    {
      get
      {
        return false;
      }
    }

    public TimeSeriesField[] Fields
    {
      get
      {
        return this.myFields;
      }
      // FieldsChanged fires on every assignment, even when the same array is assigned again.
      set
      {
        this.myFields = value;
        this.OnFieldsChanged();
      }
    }
    /// <summary>
    /// Gives the first field whose type is double or Price, or null when none matches.
    /// Enumerable.Where throws if Fields is null.
    /// </summary>
    public TimeSeriesField DefaultField
    {
      get
      {
        return Enumerable.FirstOrDefault<TimeSeriesField>(Enumerable.Where<TimeSeriesField>(this.Fields, (f =>
        {
          if (!(f.FieldType == typeof (double)))
            return f.FieldType == typeof (Price);
          return true;
        })));
      }
    }

    /// <summary>
    /// Old mappings are indexed by observation name, so duplicate names in oldMapping make
    /// ToDictionary throw. A new mapping whose name has no old entry is skipped. For example, if
    /// observation "X" resolved to field A before and now resolves to field B, then ChangeField(B,
    /// A) runs between StartChange and EndChange.
    /// </summary>
    public void ChangeMapping(List<ZEObservationMapping> newMapping, List<ZEObservationMapping> oldMapping)
    {
      Dictionary<string, ZEObservationMapping> dictionary = Enumerable.ToDictionary<ZEObservationMapping, string>(oldMapping, m => m.Observation.Name);
      this.TimeSeriesRecordCollection.StartChange();
      foreach (ZEObservationMapping observationMapping1 in newMapping)
      {
        ZEObservationMapping observationMapping2;
        if (dictionary.TryGetValue(observationMapping1.Observation.Name, out observationMapping2))
        {
          TimeSeriesField timeSeriesField1 = ZEDataRecordManager.Instance.GetTimeSeriesField(observationMapping1);
          TimeSeriesField timeSeriesField2 = ZEDataRecordManager.Instance.GetTimeSeriesField(observationMapping2);
          if (timeSeriesField1 != timeSeriesField2)
            this.TimeSeriesRecordCollection.ChangeField(timeSeriesField1, timeSeriesField2);
        }
      }
      this.TimeSeriesRecordCollection.EndChange();
    }

    /// <summary>
    /// Clears the pending-request flag first, so a later call to RequestMoreSeries or
    /// RequestNewSeries can send a new request.
    /// </summary>
    internal void AddData(Dictionary<DateTime, Dictionary<TimeSeriesField, object>> fields, List<ZEObservationMapping> list)
    {
      this.seriesRequested = false;
      lock (this.TimeSeriesRecordCollection)
      {
        // The first time is captured before any bar is added, so IndexOffset counts only bars that
        // land before the old start. With a first bar at t3 and accepted new bars at t1 and t2 (t1
        // < t2 < t3), IndexOffset grows by 2. An empty series gives MinValue here, so nothing is
        // counted.
        DateTime firstTime = this.FirstTime;
        foreach (KeyValuePair<DateTime, Dictionary<TimeSeriesField, object>> keyValuePair in fields)
        {
          Dictionary<TimeSeriesField, object> dictionary = this.ApplyMapping(keyValuePair.Value, list);
          ZEDataTimeSeriesBar newbar = new ZEDataTimeSeriesBar(dictionary, keyValuePair.Key);
          // IndexOffset grows only when Add returns true.
          if (this.TimeSeriesRecordCollection.Add(newbar) && newbar.GetDateTime() < firstTime)
            ++this.IndexOffset;
        }
      }
      // An empty batch raises no events. The events are raised after the lock is released, and the
      // loop over Fields needs Fields to be non-null.
      if (fields.Count <= 0)
        return;
      this.OnFirstTimeChanged(this);
      DateTime from = this.FirstTime;
      DateTime to = this.LastTime;
      this.OnTimelineChanged(this, from, to);
      foreach (TimeSeriesField field in this.Fields)
        this.OnBarsInRangeChanged(this, from, to, field);
    }

    /// <summary>
    /// Builds a new dictionary keyed by mapped fields. For each incoming field, it uses the first
    /// mapping whose FSName, uppercased, equals the field's name. Incoming fields with no matching
    /// mapping are dropped. If two incoming fields resolve to the same target, the first value kept
    /// stays. Each value is passed to the converter as a string; any value that is not a string
    /// becomes null.
    /// </summary>
    private Dictionary<TimeSeriesField, object> ApplyMapping(Dictionary<TimeSeriesField, object> dictionary, List<ZEObservationMapping> list)
    {
      Dictionary<TimeSeriesField, object> dictionary1 = new Dictionary<TimeSeriesField, object>();
      foreach (KeyValuePair<TimeSeriesField, object> keyValuePair in dictionary)
      {
        foreach (ZEObservationMapping observationMapping in list)
        {
          if (keyValuePair.Key.Name == observationMapping.Observation.FSName.ToUpper())
          {
            TimeSeriesField timeSeriesField = ZEDataRecordManager.Instance.GetTimeSeriesField(observationMapping);
            if (!dictionary1.ContainsKey(timeSeriesField))
            {
              // Adds the converted value. The break right after it, and the one below, stop the
              // search at the first matching mapping, whether or not a value was added.
              dictionary1.Add(timeSeriesField, MiscHelper.ConvertZEStringToFieldType(keyValuePair.Value as string, timeSeriesField.FieldType));
              break;
            }
            break;
          }
        }
      }
      return dictionary1;
    }
  }
}
