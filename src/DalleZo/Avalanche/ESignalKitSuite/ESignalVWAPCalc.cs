/*
 * Exposes a VWAP computed by a native VWAPCalculation, whose value is its VolSum divided by its
 * Size. Progress reports from any thread reach VWAPCalcUpdate subscribers on the posting thread.
 * dispose releases the native calculator.
 */
using System;
using System.Collections.Generic;

namespace DalleZo.Avalanche.ESignalKitSuite
{
  using System;
  using System.Runtime.InteropServices;
  using DalleZo.Avalanche;
  using DalleZo.Avalanche.VWAPCalc;
  using DalleZo.Utility;

  public unsafe class ESignalVWAPCalc : RefCountedImpl, IVWAPCalc
  {
    /// <summary>
    /// Matches OnVWAPCalcUpdate so that method can be posted back to itself. It is a different type
    /// from the namespace delegate of the same name that the event uses, hence the fully qualified
    /// names below.
    /// </summary>
    public delegate void VWAPCalcUpdateDelegate(double p0, [MarshalAs(UnmanagedType.I1)] bool p1);

    DalleZo.Avalanche.VWAPCalc.VWAPCalcUpdateDelegate myVWAPCalcUpdate;
    protected EManager* myEManager;
    protected SymbolName mySymbol;
    protected VWAPCalculation* myCalculator;

    public unsafe override double get_CalculatedValue()
    {
      if (myCalculator != null)
      {
        // Guards the division. Example: VolSum 1000 and Size 50 give 20, while a Size of 0 or no
        // calculator gives 0.
        if (myCalculator->Size == 0.0)
          return 0.0;
        return myCalculator->VolSum / myCalculator->Size;
      }
      return 0.0;      
    }

    public unsafe override double get_CalculatedSize()
    {
      if (myCalculator != null)
        return myCalculator->Size;
      return 0.0;      
    }

    public void OnVWAPCalcUpdate(double percentage, [MarshalAs(UnmanagedType.I1)] bool finished)
    {
      if (MessageQueuePoster.IsPostingThread)
      {
        if (myVWAPCalcUpdate != null)
          myVWAPCalcUpdate(percentage, finished);
      }
      else
      {
        // Off the posting thread, the call is queued only if handlers exist at that moment, and
        // the queued call checks again before raising.
        if (myVWAPCalcUpdate != null)
          MessageQueuePoster.Post(new VWAPCalcUpdateDelegate(OnVWAPCalcUpdate), new object[] { percentage, finished });
      }
    }

    public unsafe void SetEManager(EManager* eManager)
    {
      myEManager = eManager;
    }

    protected override unsafe void dispose()
    {
      if (myCalculator != null)
      {
        // The calculator goes to Module1.bxl before Module1.delete, and a null pointer skips both.
        Module1.bxl(myCalculator);
        Module1.delete(myCalculator);
      }
    }

    public override event DalleZo.Avalanche.VWAPCalc.VWAPCalcUpdateDelegate VWAPCalcUpdate 
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        myVWAPCalcUpdate = (DalleZo.Avalanche.VWAPCalc.VWAPCalcUpdateDelegate)System.Delegate.Combine(myVWAPCalcUpdate, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        myVWAPCalcUpdate = (DalleZo.Avalanche.VWAPCalc.VWAPCalcUpdateDelegate)System.Delegate.Remove(myVWAPCalcUpdate, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_VWAPCalcUpdate(double i1, [MarshalAs(UnmanagedType.I1)] bool i2)
    {
      if (myVWAPCalcUpdate != null)
      {
        myVWAPCalcUpdate(i1, i2);
      }
    }
  }

}
