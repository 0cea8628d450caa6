/*
 * Stands in for a time series whose symbol no kit claimed outright, until the shared resolver
 * names a kit. While no kit is known, it answers with placeholders: fields from the default kit,
 * an empty iterator, simulated times and a fixed weekday session. When resolution reports a kit,
 * it asks that kit's TimeSeriesFacet for the real series. It then raises change events so
 * listeners reload, and re-raises the inner series' events with itself as the sender. Dispose
 * releases the inner series and the resolver reference.
 */
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Utilities;
using DalleZo.Avalanche.Utility;
using System;

namespace DalleZo.MultiKitHandlers
{
  internal class MultiTimeSeriesSymbolContainmentProxy : RefCountedStatusSource, TimeSeries
  {
    /// <summary>
    /// Taken once at construction, so LastTime stays fixed for as long as the symbol is unresolved.
    /// </summary>
    private DateTime myDefaultLastTime = DateTime.Now;

    private SymbolName mySymbolName;
    private SymbolResolver mySymbolResolver;
    private TimeSeries myInnerObject = null;
    private TimeSeriesProperties myTimeSeriesProperties;

    /// <summary>
    /// A resolver that has already finished lets the real series be built at once; only a pending
    /// one leaves the proxy in Pending status and waiting on the event.
    /// </summary>
    public MultiTimeSeriesSymbolContainmentProxy(Kit[] kits, SymbolName symbolName, TimeSeriesProperties tsProperties)
    {
      if (!MultiSymbolResolver.Instance.IsInitialized)
        MultiSymbolResolver.Instance.Init(kits);

      mySymbolName = symbolName;
      myTimeSeriesProperties = tsProperties;

      mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);
      if (!mySymbolResolver.Resolved)
      {
        SetStatus(StatusCode.Pending, new SimpleStatusDescription("Resolving symbol"));
        mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(OnSymbolResolved);
      }
      else if (mySymbolResolver.ResolvedToKit != null)
      {
        myInnerObject = ((TimeSeriesFacet) mySymbolResolver.ResolvedToKit).GetTimeSeriesFor(
                                                        mySymbolName,myTimeSeriesProperties);
        // Copies the inner series' current status; the null argument is fine because the handler
        // ignores its source.
        OnInnerObjectStatusChanged(null);

        ConnectEvents();
      }
      else
        SetStatus(StatusCode.Bad, new SimpleStatusDescription("Symbol does not belong to any kit"));
    }

    #region TimeSeries implementation
    /// <summary>
    /// Until resolution, the default kit answers for the symbol, and that kit is cast to
    /// TimeSeriesFacet.
    /// </summary>
    public TimeSeriesField DefaultField
    {
      get
      {
	if (myInnerObject == null)
          return ((TimeSeriesFacet) MultiSymbolResolver.Instance.DefaultKit).GetDefaultFieldFor(mySymbolName,myTimeSeriesProperties);
        else
          return myInnerObject.DefaultField;
      }
    }

    public DateTime LastTime
    {
      get
      {
	if (myInnerObject == null)
          return myDefaultLastTime;
        else
          return myInnerObject.LastTime;
      }
    }

    public DateTime FirstTime
    {
      get
      {
	if (myInnerObject == null)
          return DateTime.MinValue ;
        else
          return myInnerObject.FirstTime;
      }
    }

    public bool HasFirstTime
    {
      get
      {
	if (myInnerObject == null)
          return false ;
        else
          return myInnerObject.HasFirstTime;
      }
    }

    public TimeSeriesDataInfo GetDataInfo()
    {
      if (myInnerObject == null)
        return new TimeSeriesDataInfo();
      else
        return myInnerObject.GetDataInfo();
    }

    public bool Expired
    {
      get
      {
	if (myInnerObject == null)
          return false ;
        else
          return myInnerObject.Expired;
      }
    }

    public TimeSeriesField[] Fields
    {
      get
      {
	if (myInnerObject == null)
          return ((TimeSeriesFacet) MultiSymbolResolver.Instance.DefaultKit).GetFieldsFor(mySymbolName,myTimeSeriesProperties);
        else
          return myInnerObject.Fields;
      }
    }

    /// <summary>
    /// Taken from the properties passed in, so it is the same before and after resolution.
    /// </summary>
    public Aggregation GetAggregation() { return myTimeSeriesProperties.Aggregation; }
    public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
    {
      // Builds a simulated iterator from the requested time and aggregation, since no bar data
      // exists yet.
      if (myInnerObject == null)
        return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d,myTimeSeriesProperties.Aggregation);
      else
        return myInnerObject.GetSmallerOrEqualTimeIterator(d);
    }
    public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
    {
      if (myInnerObject == null)
        return EmptyTimeSeriesIterator.Instance;
      else
        return myInnerObject.GetSmallerOrEqualIterator(d);
    }
    public CanonicalSession[] GetSessions()
    {
      if (myInnerObject == null)
      {
        // A zero TimeSpan is passed to BreakDown together with the single Monday to Friday session
        // bounded by 540 and 1020.
        TimeSpan msInADay = TimeSpan.FromHours(0.0);

	TradingSession[] tss = { new TradingSession(DayOfWeek.Monday, DayOfWeek.Friday, 540, 1020) } ;
	CanonicalSession[] css = CanonicalSession.BreakDown(tss,msInADay);

        return css;
      }
      else
        return myInnerObject.GetSessions();
    }

    /// <summary>
    /// Identity is the proxy itself until resolution and the inner series' identity afterwards,
    /// which is why OnSymbolResolved raises TimelineIdentityChanged.
    /// </summary>
    public object GetIdentity()
    {
      if (myInnerObject == null)
        return this;
      else
        return myInnerObject.GetIdentity() ;
    }

    public event BarsInRangeChanged BarsInRangeChanged;
    public event FieldsChanged FieldsChanged;
    public event LastTimeChanged LastTimeChanged;
    public event FirstTimeChanged FirstTimeChanged;
    public event TimelineChanged TimelineChanged;
    public event TimelineIdentityChanged TimelineIdentityChanged;
    #endregion //TimeSeries implementation

    /// <summary>
    /// Takes no information from its source and always reads myInnerObject, so it must only run
    /// once the inner series exists.
    /// </summary>
    private void OnInnerObjectStatusChanged(StatusSource source)
    {
      SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
    }

    /// <summary>
    /// Each forwarder re-raises with this as the sender, so subscribers only ever see the proxy.
    /// </summary>
    private void OnInnerObjectBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
    {
      if (BarsInRangeChanged != null)
        BarsInRangeChanged(this, from, to, changedField);
    }

    private void OnInnerObjectFieldsChanged(TimeSeries source)
    {
      if (FieldsChanged != null)
        FieldsChanged(this);
    }

    private void OnInnerObjectLastTimeChanged(Timeline source)
    {
      if (LastTimeChanged != null)
        LastTimeChanged(this);
    }

    private void OnInnerObjectFirstTimeChanged(Timeline source)
    {
      if (FirstTimeChanged != null)
        FirstTimeChanged(this);
    }

    private void OnInnerObjectTimelineChanged(Timeline source, DateTime from, DateTime to)
    {
      if (TimelineChanged != null)
        TimelineChanged(this, from, to);
    }

    private void OnInnerObjectTimelineIdentityChanged(Timeline source)
    {
      if (TimelineIdentityChanged != null)
        TimelineIdentityChanged(this);
    }

    /// <summary>
    /// Inner-series handlers and the inner reference exist only if resolution reached a kit, so
    /// they are released only then. The resolver handler is removed in every case, including after
    /// OnSymbolResolved already detached it.
    /// </summary>
    protected override void dispose()
    {
      if (myInnerObject != null)
      {
        DisconnectEvents();
        myInnerObject.DecrementRefCount();
      }
      mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
      // Balances the GetResolverFor call in the constructor.
      mySymbolResolver.DecrementRefCount();
      // maybe we should remove the resolver from a pool (to be reused) ?
      // no need to do this - because if the symbol has been resolved the
      // resolver no longer has a pending pointer to this object
    }

    private void OnSymbolResolved(SymbolName symbolName, Kit kit)
    {
      // The handler is detached first, so resolution is handled only once for each proxy.
      mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
      if (mySymbolResolver.ResolvedToKit != null)
      {
        myInnerObject = ((TimeSeriesFacet) mySymbolResolver.ResolvedToKit).GetTimeSeriesFor(
                                                        mySymbolName,myTimeSeriesProperties);
        // Raises status, fields, full timeline range and identity changes, so listeners that saw
        // placeholders re-read everything. These are sent before ConnectEvents, so they come from
        // the proxy rather than the inner series.
        OnInnerObjectStatusChanged(null);
        OnInnerObjectFieldsChanged(null);
        OnInnerObjectTimelineChanged(null,DateTime.MinValue,DateTime.MaxValue);
        OnInnerObjectTimelineIdentityChanged(null);

        ConnectEvents();
      }
      else
        SetStatus(StatusCode.Bad, new SimpleStatusDescription("Symbol does not belong to any kit"));        
    }

    /// <summary>
    /// DisconnectEvents must remove exactly this set of handlers, so the two methods must change
    /// together.
    /// </summary>
    private void ConnectEvents()
    {
      myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
      myInnerObject.BarsInRangeChanged += new BarsInRangeChanged(OnInnerObjectBarsInRangeChanged);
      myInnerObject.FieldsChanged += new FieldsChanged(OnInnerObjectFieldsChanged);
      myInnerObject.LastTimeChanged += new LastTimeChanged(OnInnerObjectLastTimeChanged);
      myInnerObject.FirstTimeChanged += new FirstTimeChanged(OnInnerObjectFirstTimeChanged);
      myInnerObject.TimelineChanged += new TimelineChanged(OnInnerObjectTimelineChanged);
      myInnerObject.TimelineIdentityChanged += new TimelineIdentityChanged(OnInnerObjectTimelineIdentityChanged);
    }

    private void DisconnectEvents()
    {
      myInnerObject.StatusChangedEvent -= new StatusChanged(OnInnerObjectStatusChanged);
      myInnerObject.BarsInRangeChanged -= new BarsInRangeChanged(OnInnerObjectBarsInRangeChanged);
      myInnerObject.FieldsChanged -= new FieldsChanged(OnInnerObjectFieldsChanged);
      myInnerObject.LastTimeChanged -= new LastTimeChanged(OnInnerObjectLastTimeChanged);
      myInnerObject.FirstTimeChanged -= new FirstTimeChanged(OnInnerObjectFirstTimeChanged);
      myInnerObject.TimelineChanged -= new TimelineChanged(OnInnerObjectTimelineChanged);
      myInnerObject.TimelineIdentityChanged -= new TimelineIdentityChanged(OnInnerObjectTimelineIdentityChanged);
    }
  }
}
