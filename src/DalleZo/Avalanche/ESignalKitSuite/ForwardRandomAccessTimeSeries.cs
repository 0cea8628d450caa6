/*
 * Presents a random-access time series for a forward symbol that must first be resolved to a
 * concrete symbol. The constructor subscribes to the forward symbol's Changed event. Once the
 * symbol is ready, OnForwardReady asks the kit for the tail series under the resolved name,
 * passing itself as that series' listener, and then drops the forward symbol. Bar and chunk
 * callbacks from the underlying series fan out to every registered listener, and its status
 * changes are re-raised with this object as the source. Data reads go straight to the underlying
 * series.
 */
namespace DalleZo.Avalanche.ESignalKitSuite
{
  using System;
  using System.Windows.Forms;
  using System.Collections;
  using DalleZo.Avalanche;
  using DalleZo.Utility;
  using DalleZo.Avalanche.Utility;
  using DalleZo.Avalanche.TimeSeriesSuite;
  using DalleZo.Avalanche.KitSupport;

  class ForwardRandomAccessTimeSeries: RandomAccessTimeSeries, RandomAccessTimeSeriesListener
  {
    event StatusChanged myStatusChanged;
    ESignalForwardSymbol myForwardSymbol;
    RandomAccessTimeSeries myUnderlyingSeries;
    Aggregation myAggregation;
    Kit myKit;
    /// <summary>
    /// Number of bars requested for the tail once the symbol is resolved.
    /// </summary>
    int myNumBars;
    ArrayList myListeners;
    /// <summary>
    /// Set only when the forward symbol reports an error, and read by StatusCode.
    /// </summary>
    bool myIsError;
    
    public ForwardRandomAccessTimeSeries(ESignalForwardSymbol forwardSymbol, Kit kit, Aggregation ag, int numBars, RandomAccessTimeSeriesListener listener)
    {
      myStatusChanged = null;
      myListeners = new ArrayList();
      myUnderlyingSeries = null;      
      myForwardSymbol = forwardSymbol;
      myKit = kit;
      myAggregation = ag;
      myNumBars = numBars;
      if (listener != null)
      {
        myListeners.Add(listener);
      }
      
      // Subscribing before the check covers both a symbol that resolves later and one already
      // ready or failed, which is handled at once.
      myForwardSymbol.Changed += new EventHandler(OnForwardReady);
      if (myForwardSymbol.IsReady || myForwardSymbol.IsError)
      {
        OnForwardReady(null, EventArgs.Empty);
      }
    }
    
    public virtual void Dispose()
    {
      // Either reference may already be null, because the forward symbol is released as soon as it
      // resolves and the underlying series exists only after success.
      if (myUnderlyingSeries != null)
      {
        myUnderlyingSeries.Dispose();
        myUnderlyingSeries = null;
      }
      
      if (myForwardSymbol != null)
      {
        myForwardSymbol.Dispose();
        myForwardSymbol = null;
      }
    }
    
    public virtual int Count
    {
      get
      {
        // Reports 0 until the underlying series exists, so callers can check for data before using
        // the other read methods, which need that series.
        return (myUnderlyingSeries != null) ? myUnderlyingSeries.Count : 0;
      }
    }
    
    public virtual double ReadDoubleFieldAt(int index, TimeSeriesField field)
    {
      return (myUnderlyingSeries.ReadDoubleFieldAt(index, field));
    }
    
    public virtual int ReadIntFieldAt(int index, TimeSeriesField field)
    {
      return (myUnderlyingSeries.ReadIntFieldAt(index, field));
    }
    
    public virtual long ReadLongFieldAt(int index, TimeSeriesField field)
    {
      return (myUnderlyingSeries.ReadLongFieldAt(index, field));
    }
    
    public virtual object ReadFieldAt(int index, TimeSeriesField field)
    {
      return (myUnderlyingSeries.ReadFieldAt(index, field));
    }
    
    public virtual DateTime GetTimeAt(int index)
    {
      return (myUnderlyingSeries.GetTimeAt(index));
    }
    
    public virtual void AddListener(RandomAccessTimeSeriesListener listener)
    {
      Param.NotNull(listener);
      myListeners.Add(listener);
    }
    
    public virtual void Remove(RandomAccessTimeSeriesListener listener)
    {
      Param.PartOf(myListeners, listener);
      myListeners.Remove(listener);
    }
    
    public virtual void RequestMoreBars(int numBars)
    {
      myUnderlyingSeries.RequestMoreBars(numBars);
    }
    
    public virtual CanonicalSession[] GetSessions()
    {
      return (myUnderlyingSeries.GetSessions());
    }

    public virtual void OnBarAdded(DateTime t)
    {
      for (int i = 0; i < myListeners.Count; i++)
      {
        // Entries come only from the constructor and AddListener, so the cast yields a listener,
        // and calls go out in registration order.
        RandomAccessTimeSeriesListener listener = myListeners[i] as RandomAccessTimeSeriesListener;
        listener.OnBarAdded(t);
      }
    }
    
    public virtual void OnBarChanged(DateTime t)
    {
      for (int i = 0; i < myListeners.Count; i++)
      {
        RandomAccessTimeSeriesListener listener = myListeners[i] as RandomAccessTimeSeriesListener;
        listener.OnBarChanged(t);
      }
    }
    
    public virtual void OnChunkReceived()
    {
      for (int i = 0; i < myListeners.Count; i++)
      {
        RandomAccessTimeSeriesListener listener = myListeners[i] as RandomAccessTimeSeriesListener;
        listener.OnChunkReceived();
      }
    }
    
    public virtual void OnAllChunksReceived()
    {
      for (int i = 0; i < myListeners.Count; i++)
      {
        RandomAccessTimeSeriesListener listener = myListeners[i] as RandomAccessTimeSeriesListener;
        listener.OnAllChunksReceived();
      }
    }
    
    public virtual TimeSeriesField[] Fields
    {
      get
      {
        return (myUnderlyingSeries.Fields);
      }
    }
    
    public virtual TimeSeriesField DefaultField
    {
      get
      {
        return (myUnderlyingSeries.DefaultField);
      }
    }
    
    public virtual StatusCode StatusCode
    {
      get
      {
        // Returns only Ok or Error, so it still reports Ok before resolution and while the
        // underlying series loads.
        return myIsError ? StatusCode.Error : StatusCode.Ok;
      }
    }
    
    public virtual StatusDescription StatusDescription
    {
      get
      {
        return new SimpleStatusDescription(StatusCode);
      }
    }                    
    
    void OnForwardReady(object sender, EventArgs args)
    {
      // The underlying series gets this object as its listener, and its status event is hooked so
      // changes propagate upward.
      if (myForwardSymbol.IsReady)
      {     
        SymbolName tmpSymbolName = new SymbolName(myForwardSymbol.SymbolName);
        myUnderlyingSeries = (myKit as RandomAccessTimeSeriesFacet).GetRandomAccessTimeSeriesTail(tmpSymbolName, myAggregation, myNumBars, this);
        ((StatusSource)myUnderlyingSeries).StatusChangedEvent += new StatusChanged(OnUnderlyingStatusChanged);
      }
      else if (myForwardSymbol.IsError)
      {
        myIsError = true;
        if (myStatusChanged != null)
        {
          myStatusChanged(this);
        }
      }
      // A new delegate with the same target and method compares equal, so this removes the
      // constructor's subscription. The forward symbol is disposed on every path through here, so
      // Dispose later finds it null.
      myForwardSymbol.Changed -= new EventHandler(OnForwardReady);
      myForwardSymbol.Dispose();
      myForwardSymbol = null;
    }
    
    void OnUnderlyingStatusChanged(StatusSource source)
    {
      if (myStatusChanged != null)
      {
        // Re-raised with this object as the source, so subscribers see the wrapper rather than the
        // underlying series.
        myStatusChanged(this);
      }
    }                                      
    
    public virtual event StatusChanged StatusChangedEvent
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        myStatusChanged = (StatusChanged) System.Delegate.Combine(myStatusChanged, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        myStatusChanged = (StatusChanged) System.Delegate.Remove(myStatusChanged, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_StatusChangedEvent(StatusSource i1)
    {
      if (myStatusChanged != null)
      {
        myStatusChanged(i1);
      }
    }
  }
  
}
