/*
 * Wraps another TimeSeriesProperties: time template and filter reads and writes go straight
 * through to it, while the proxy exposes its own aggregation. When special intraday handling is on
 * and the parent's aggregation is intraday, the exposed aggregation is replaced by an intraday one
 * of 1; otherwise it mirrors the parent. Subscribers are told when the exposed setting or the flag
 * changes.
 */
using System;
using System.Collections.Generic;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
  public class ExpressionTimeSeriesPropertiesProxy : TimeSeriesProperties
  {
    /// <summary>
    /// The exposed aggregation; it equals myParentAg except in the special intraday case.
    /// </summary>
    private Aggregation myAg;
    /// <summary>
    /// The parent's aggregation as last seen, used to tell whether a parent change touched the
    /// aggregation.
    /// </summary>
    private Aggregation myParentAg;

    private bool mySpecialIntradayHandling;
    public bool SpecialIntradayHandling
    {
      get { return mySpecialIntradayHandling; }
      set
      {
        // With a non-intraday parent, myAg stays as it is, but subscribers are still notified of
        // the flag change.
        if (mySpecialIntradayHandling != value)
        {
          mySpecialIntradayHandling = value;
          if (myParentAg.AggregationType == AggregationType.Intraday)
          {
            myAg = mySpecialIntradayHandling ? new Aggregation(AggregationType.Intraday, 1) : myParentAg;
          }
          if (myChangedHandlers != null)
          {
            myChangedHandlers(this);
          }
        }
      }
    }
    
    public Aggregation ParentAggregation
    {
      get { return myParentTSProps.Aggregation; }
    }

    public Aggregation Aggregation
    {
      get { return myAg; }
    }

    public string TimeTemplate
    {
      get
      {
        return myParentTSProps.TimeTemplate;
      }
      set
      {
        myParentTSProps.TimeTemplate = value;
      }
    }

    public TimeSeriesFilter FilterData
    {
      get
      {
        return myParentTSProps.FilterData;
      }
      set
      {
        myParentTSProps.FilterData = value;
      }
    }
    
    public ExpressionTimeSeriesPropertiesProxy(TimeSeriesProperties props)
    {
      myParentTSProps = props;
      myParentAg = myParentTSProps.Aggregation;
      myAg = myParentTSProps.Aggregation;
      myParentTSProps.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(OnParentTSPropsChanged);
    }
    
    private TimeSeriesProperties myParentTSProps;
    
    private void OnParentTSPropsChanged(TimeSeriesProperties prop)
    {
      // Only aggregation changes are acted on. A parent change to the template or filter does not
      // reach this proxy's subscribers.
      if (myParentTSProps.Aggregation != myParentAg)
      {
        myParentAg = myParentTSProps.Aggregation;
        if (myParentAg.AggregationType == AggregationType.Intraday && mySpecialIntradayHandling)
        {
          myAg = new Aggregation(AggregationType.Intraday, 1);
        }
        else
        {
          myAg = myParentAg;
        }
        if (myChangedHandlers != null) myChangedHandlers (this);
      }  
    }
    
    public event TimeSeriesPropertiesChanged TimeSeriesPropertiesChangedEvent
    {
      add
      {
        myChangedHandlers = (TimeSeriesPropertiesChanged) System.Delegate.Combine(myChangedHandlers, value);
      }
      remove
      {
        myChangedHandlers = (TimeSeriesPropertiesChanged) System.Delegate.Remove(myChangedHandlers, value);
      }

    }
    
    private TimeSeriesPropertiesChanged myChangedHandlers;
  }
}
