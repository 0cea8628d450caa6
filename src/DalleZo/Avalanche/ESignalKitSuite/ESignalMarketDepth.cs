/*
 * Wraps native market-depth objects behind the managed market-depth interfaces. ESignalMarketDepth
 * holds native pointers to a manager, a depth object and a listener. OnMarketDepthUpdate forwards
 * an update only when it concerns the depth object this instance holds, and disposal disconnects
 * before announcing Disposing. The two data classes each keep only the native pointer passed to
 * their constructor.
 */
using System;
using System.Collections.Generic;

namespace DalleZo.Avalanche.ESignalKitSuite
{
  using System;
  using DalleZo.Utility;
  using DalleZo.Avalanche;
  using DalleZo.Avalanche.Utility;
  using DalleZo.Avalanche.MarketDepth;

  class ESignalMarketDepthData: IMarketDepthData
  {
    unsafe global::IMarketDepthData*  myMDData;
  
    public unsafe ESignalMarketDepthData(global::IMarketDepthData* mdData)
    {
      myMDData = mdData;
    }

    /// <summary>
    /// Converts Unix seconds to a DateTime of Unspecified kind. Example: 86400 gives one day after
    /// the epoch, and negative values land before it.
    /// </summary>
    DateTime FromTimeT(int t)
    {
      TimeSpan s = TimeSpan.FromSeconds(t);
      DateTime epoch = new DateTime(1970, 1, 1);
      return epoch + s;
    }
  }

  class ESignalMarketDepthTSData : IMarketDepthTSData
  {
    unsafe global::IMarketDepthTSData* myMDTSData;

    public unsafe ESignalMarketDepthTSData(global::IMarketDepthTSData* mdData)
    {
      myMDTSData = mdData;
    }

    DateTime FromTimeT(int t)
    {
      TimeSpan s = TimeSpan.FromSeconds(t);
      DateTime epoch = new DateTime(1970, 1, 1);
      return epoch + s;
    }
  }

  public unsafe partial class ESignalMarketDepth : RefCountedStatusSource, IMarketDepth
  {    
    EventHandler myDisposing;
    MarketDepthUpdated myMarketDepthUpdatedEvent;
    EManager* myEManager;
    global::IMarketDepth* myMarketDepth;
    SymbolName mySymbol;
    ESignalMarketDepthListener* myListener;

    public unsafe void SetEManager(EManager* eManager)
    {
      myEManager = eManager;      
    }

    public unsafe void OnMarketDepthUpdate(global::IMarketDepth* md)
    {
      // Updates whose pointer differs from the one held are ignored, and nothing is raised when no
      // handler is attached.
      if (myMarketDepth == md)
        if (myMarketDepthUpdatedEvent != null)
          raise_MarketDepthUpdatedEvent();
    }

    public override SymbolName Symbol 
    { 
      get 
      { 
        return mySymbol; 
      } 
    }

    protected override void dispose()
    {
      // Disconnect runs before Disposing handlers are called, and those handlers receive this
      // instance and empty EventArgs.
      Disconnect();

      if (myDisposing != null)
        myDisposing(this, new EventArgs());
    }

    public event EventHandler Disposing
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        myDisposing = (EventHandler)System.Delegate.Combine(myDisposing, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        myDisposing = (EventHandler)System.Delegate.Remove(myDisposing, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_Disposing(object i1, System.EventArgs i2)
    {
      if (myDisposing != null)
      {
        myDisposing(i1, i2);
      }
    }

    /// <summary>
    /// Handlers receive no arguments, so they learn only that the held depth object changed.
    /// </summary>
    public override event MarketDepthUpdated MarketDepthUpdatedEvent
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        myMarketDepthUpdatedEvent = (MarketDepthUpdated)System.Delegate.Combine(myMarketDepthUpdatedEvent, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        myMarketDepthUpdatedEvent = (MarketDepthUpdated)System.Delegate.Remove(myMarketDepthUpdatedEvent, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_MarketDepthUpdatedEvent()
    {
      if (myMarketDepthUpdatedEvent != null)
      {
        myMarketDepthUpdatedEvent();
      }
    }
  }

}
