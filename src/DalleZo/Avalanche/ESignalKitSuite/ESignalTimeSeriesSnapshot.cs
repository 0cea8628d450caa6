/*
 * Exposes a time-series snapshot for one symbol and aggregation, backed by native bar and tick
 * sets and their listeners. Metadata comes from stored fields, except Fields, which asks the kit
 * on each read. Dispose defers teardown by posting DelayedDispose to the message queue. The static
 * and time helpers convert aggregations and times into the integer forms passed to the native
 * manager.
 */
namespace DalleZo.Avalanche.ESignalKitSuite
{
  using System;
  using DalleZo.Avalanche;
  using DalleZo.Avalanche.Utility;
  using DalleZo.Avalanche.TimeSeriesSuite;
  using DalleZo.Utility;  

  public unsafe partial class ESignalTimeSeriesSnapshot : SimpleStatusSource, TimeSeriesSnapshot
  {  
    event StatusChanged myStatusChanged;
    ESignalKit myKit;          
    SymbolName mySymbolName;
    Aggregation myAggregation;
    LiveFormatDef myFormatDef;
    TimeZoneOffset myTimeZoneOffset;

    int myCount;
    DateTime myStartTime;    
    DateTime myEndTime;    
    int myLastBarCount;
    int myBarOffset;
        
    IBarSet*          myBarSet;
    ITicSet*          myTicSet;
    IBarListener*     myBarSetListener;
    ITicListener*     myTicSetListener;
    DSTHelper*        myDSTHelper;
        
    public override void Dispose()
    {
      MessageQueuePoster.Post(new VoidFunction(DelayedDispose));
    }      

    public override SymbolName SymbolName
    {
      get
      {
        return mySymbolName;
      }
    }        

    public override Aggregation Aggregation 
    {
      get
      {
        return myAggregation;
      }
    }        

    public override TimeSeriesField[] Fields 
    {
      get
      {
        // Builds fresh properties from the aggregation on every read rather than caching the field
        // list.
        return myKit.GetFieldsFor(mySymbolName, new SimpleTimeSeriesProperties (myAggregation));
      }
    }        

    public override FormatDefinition FormatDefinition 
    {
      get
      {        
        return myFormatDef.FormatDef;
      }
    }        

    public override TimeSpan GetOffsetFromUTC(DateTime t)
    {
      return myTimeZoneOffset.GetOffsetFromUTC(t);
    }
    
    /// <summary>
    /// Intraday passes its minute count straight through, e.g. 5-minute bars give 5, and the other
    /// listed types map to fixed negative codes. An unlisted type fails the debug assertion and
    /// falls back to -1, the same code as Daily.
    /// </summary>
    static int AggregationToEManagerInterval(Aggregation ag)
    {
      switch (ag.AggregationType)
      {
      case AggregationType.Hourly:
        return -100;
      case AggregationType.Intraday:
        return ag.IntradayMinutes;
      case AggregationType.Daily:
        return -1;
      case AggregationType.Weekly:
        return -2;
      case AggregationType.Monthly:
        return -3;
      }
      DebugHelpers.Assert(false);
      return -1;
    }
    
    DateTime FromTimeT (int t)
    {
      TimeSpan s = TimeSpan.FromSeconds(t);
      DateTime epoch = new DateTime(1970, 1, 1);
      return epoch + s;
    }
    
    /// <summary>
    /// Truncates fractional seconds toward zero, e.g. the epoch plus 90.7 seconds gives 90. The
    /// DateTime kind is ignored, and the result fits only while the span stays within int range.
    /// </summary>
    int ToTimeT (DateTime t)
    {
      DateTime epoch = new DateTime(1970, 1, 1);
      TimeSpan s = t - epoch;
      return (int)s.TotalSeconds;
    }       

    public event StatusChanged StatusChanged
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
    protected void raise_StatusChanged(StatusSource i1)
    {
      if (myStatusChanged != null)
      {
        myStatusChanged(i1);
      }
    }
  }
}
