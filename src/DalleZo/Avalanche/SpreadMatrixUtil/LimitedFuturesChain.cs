/*
 * Presents a possibly shortened view of a shared rolling futures chain. The constructors and the
 * Root setter fetch the chain for a root from RollingFuturesChainRepository and subscribe to it,
 * and Dispose unsubscribes and hands it back. Count caps the underlying size at CountLimit when
 * the limit is positive. Status changes of the underlying chain, a root change, and a limit change
 * that alters Count are all re-raised as StatusChanged.
 */
using System;
using System.Linq;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.SpreadMatrixUtil
{
  class LimitedFuturesChain : IFuturesChain, IDisposable
  {
    #region StatusChanged event

    public event EventHandler StatusChanged;

    #endregion

    #region Public implementation - lifetime

    public LimitedFuturesChain(string root, int countLimit)
    {
      myCountLimit = countLimit;
      initChain(root);
    }

    /// <summary>
    /// A limit of zero means no cap, so Count equals ChainSize.
    /// </summary>
    public LimitedFuturesChain(string root)
    {
      myCountLimit = 0;
      initChain(root);
    }

    public void Dispose()
    {
      deinitChain();
    }

    #endregion //Public implementation - lifetime


    #region Public implementation - root

    public ChainRoot ChainRoot { get { return myChain.ChainRoot; } }


    public string Root
    {
      get
      {
        return ChainRoot.Root;
      }
      set
      {
        // If ChainRoot.IsRoot accepts the value, the current chain is kept and no event is raised;
        // otherwise the old chain is released before the new one is fetched.
        if (ChainRoot.IsRoot(value))
          return;

        initChain(value);
        fireStatusChanged();
      }
    }
    public string BareRoot { get { return ChainRoot.BareRoot; } }
    public string RootExt { get { return ChainRoot.RootExt; } }

    public bool IsRootEmpty { get { return ChainRoot.IsEmpty; } }
    public bool IsRootSet { get { return ChainRoot.IsSet; } }
    public bool HasRootExt { get { return ChainRoot.HasRootExt; } }

    #endregion //Public implementation - root


    #region Public implementation - chain

    public int ChainSize { get { return myChain.Count; } }

    /// <summary>
    /// For example, ChainSize 8 gives 5 with limit 5, 8 with limit 12, and 8 with limit 0.
    /// </summary>
    public int Count
    {
      get 
      {
        if (!HasCountLimit)
          return ChainSize;

        return Math.Min(ChainSize, CountLimit);
      }
    }

    public bool HasCountLimit { get { return myCountLimit > 0; } }
    public int CountLimit
    {
      get { return myCountLimit; }
      set 
      {
        // Effective counts are compared, so the event fires only when the visible size changes:
        // with ChainSize 3, moving the limit from 5 to 10 leaves Count at 3 and raises nothing.
        int oldCount = Count;
        myCountLimit = value;
        if (Count != oldCount)
          fireStatusChanged();
      }
    }

    public bool IsValidIndex(int index)
    {
      return 0 <= index && index < Count;
    }

    /// <summary>
    /// Indexes are checked against the capped Count, so with ChainSize 8 and limit 5, index 6
    /// yields null even though the underlying chain holds that item.
    /// </summary>
    public IFuturesChainItem this[int index]
    {
      get
      {
        if (!IsValidIndex(index))
          return null;

        return myChain[index];
      }
    }

    public string SymbolNameAt(int index)
    {
      return myChain.FutAt(index);
    }


    public string SymbolNameMYPartAt(int index)
    {
      return myChain.MYAt(index);
    }


    #endregion //Public implementation - chain


    #region Public implementation - status

    public bool IsReady
    {
      get
      {
        return myChain.IsReady;
      }
    }

    public bool IsError
    {
      get
      {
        return myChain.IsError;
      }
    }

    public bool IsDownloading
    {
      get
      {
        return myChain.IsDownloading;
      }
    }

    public bool IsNoData
    {
      get
      {
        // Because a positive limit never reduces Count to zero, this is true only for a ready
        // chain with no items.
        return IsReady && Count == 0;
      }
    }

    public string ErrorMessage
    {
      get
      {
        return myChain.ErrorMessage;
      }
    }

    public string StatusText
    {
      get
      {
        // No Data is tested first because it implies IsReady; a ready chain with items shows its
        // capped and full counts, such as "Ready (5 of 8)".
        if (IsNoData)
          return "No Data";

        if (IsReady)
          return "Ready (" + Count.ToString() + " of " + myChain.Count + ")";

        if (IsError)
          return "Error: " + ErrorMessage;

        return "Downloading...";
      }
    }

    #endregion //Public implementation - status

    #region Private implementation

    private void initChain(string root)
    {
      // Releasing first removes the previous chain's handler and returns that chain to the
      // repository before a new one is taken.
      deinitChain();
      myChain = createChain(root);
    }

    private void deinitChain()
    {
      // myChain is cleared only when a chain was actually dropped; when it was null, it stays
      // null.
      if (dropChain(myChain))
        myChain = null;
    }

    private RollingFuturesChain createChain(string root)
    {
      var chain = RollingFuturesChainRepository.Get(root);
      // This subscription is paired with the unsubscribe in dropChain, so a released shared chain
      // stops calling back into this instance.
      chain.StatusChanged += OnChainStatusChanged;
      return chain;
    }

    private bool dropChain(RollingFuturesChain chain)
    {
      if (chain == null)
        return false;

      chain.StatusChanged -= OnChainStatusChanged;
      RollingFuturesChainRepository.Release(chain);
      
      return true;
    }

    protected virtual void OnChainStatusChanged(object sender, EventArgs e)
    {
      fireStatusChanged();
    }

    private void fireStatusChanged()
    {
      // Copying the delegate means a handler removed between the check and the call cannot cause a
      // null invocation; listeners receive null event args.
      var handler = StatusChanged;
      if (handler != null)
        handler(this, null);
    }

    #endregion //Private implementation
    #region Private data

    RollingFuturesChain myChain;
    int myCountLimit;
    #endregion //Private data

  }
}
