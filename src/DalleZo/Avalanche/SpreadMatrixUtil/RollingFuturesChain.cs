/*
 * Builds a futures chain that starts at the contract matching the first forward of a root. It
 * obtains the raw chain from the kit's IFuturesChainFacet and a FutFwdInfo for forward 1.
 * mySkipCount holds the position of the matching contract within the raw chain, so index 0 of this
 * chain is that contract. Status changes of the raw chain and Changed events of the forward both
 * recompute that offset and raise StatusChanged. Dispose tears down the forward first and then the
 * raw chain.
 */
using System;
using System.Linq;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.SpreadMatrixUtil
{       
  /// <summary>
  /// Represents a rolling futures chain relative to the front month
  /// </summary>
  public class RollingFuturesChain : IFuturesChain, IDisposable
  {
    public int RefCount;

    #region StatusChanged event

    public event EventHandler StatusChanged;
    /// <summary>
    /// Limits retryChain to a single re-fetch for the lifetime of the object.
    /// </summary>
    private bool myWasRetry;

    #endregion


    #region Public implementation - lifetime

    public RollingFuturesChain(Kit kit, string root)
    {
      initAll(kit, root);
    }

    public void Dispose()
    {
      deinitAll();
    }

    #endregion //Public implementation - lifetime


    #region Public implementation - root

    public ChainRoot ChainRoot { get { return myRoot; } }
    public string Root { get { return myRoot.Root; } }
    public string BareRoot { get { return myRoot.BareRoot; } }
    public string RootExt { get { return myRoot.RootExt; } }

    #endregion //Public implementation - root


    #region Public implementation - chain

    public int Count
    {
      get 
      {
        if (myChain == null)
          return 0;
        // Subtracting the offset hides contracts that come before the forward match; a skip of -1
        // adds one slot instead, so 4 raw items give a Count of 5.
        return Math.Max(0, myChain.Count - mySkipCount);
      }
    }



    public IFuturesChainItem this[int index]
    {
      get
      {
        if (index < 0 || index >= Count)
          return null;

        // A skip of -1 means the forward matched no contract, so the forward itself fills slot 0
        // and index 1 maps to raw item 0; with a skip of 2, index 0 maps to raw item 2.
        if (index == 0 && mySkipCount == -1)
          return myForward;

        return myChain[mySkipCount + index];
      }
    }

    #endregion //Public implementation - chain


    #region Public implementation - status

    public bool IsReady
    {
      get
      {
        // Without a raw chain, the object reports itself ready with no items, neither downloading
        // nor in error.
        if (myChain == null)
          return true;

        return myChain.IsReady;
      }
    }

    public bool IsError
    {
      get
      {
        if (myChain == null)
          return false;
        
        return myChain.IsError;
      }
    }

    public string ErrorMessage
    {
      get
      {
        if (myChain == null)
          return "Not Initialized";

        return myChain.ErrorMessage;
      }
    }

    public bool IsDownloading
    {
      get
      {
        if (myChain == null)
          return false;

        return !myChain.IsReady && !myChain.IsError;
      }
    }
    #endregion //Public implementation - status

    public string FutAt(int index)
    {
      var item = this[index];
      if (item == null)
        return null;
      return item.Symbol;
    }

    public string MYAt(int index)
    {
      var fut = FutAt(index);
      return ChainRoot.ExtractMY(fut);
    }

    #region Private implementation

    private void fireStatusChanged()
    {
      var handler = StatusChanged;
      if (handler != null)
        handler(this, null);
    }

    private bool initAll(Kit kit, string root)
    {
      myKit = kit;

      myRoot = new ChainRoot(root);

      // Each step stops at the first failure, leaving later members null and mySkipCount at its
      // default of 0.
      if (myKit == null || myRoot.IsEmpty)
        return false;

      if (!initChain())
        return false;

      if (!initForward())
        return false;

      updateSkipCount();
      return true;
    }


    private void deinitAll()
    {
      deinitForward();
      deinitChain();
    }

    private bool initChain()
    {
      var facet = myKit as IFuturesChainFacet;
      if (facet == null)
        return false;

      myChain = facet.GetFuturesChainFor(myRoot.Root);
      if (myChain == null)
        return false;

      myChain.StatusChanged += myChain_StatusChanged;
      return true;
    }

    private void deinitChain()
    {
      if (myChain != null)
      {
        myChain.StatusChanged -= myChain_StatusChanged;
        myChain.Dispose();
        myChain = null;
      }
    }

    private void retryChain()
    {
      // Only the first call re-fetches; later ready-but-empty notifications leave the chain as it
      // is.
      if (myWasRetry)
        return;

      myWasRetry = true;
      deinitChain();
      initChain();
    }

    #region Forward handling

    private bool initForward()
    {
      // Forward 1 of the root determines the contract at which this chain starts.
      var name = new SymbolName(myRoot.GetForward(1));
      myForward = new FutFwdInfo(myKit, name);
      myForward.Changed += myForward_Changed;
      return true;
    }

    private void deinitForward()
    {
      if (myForward != null)
      {
        myForward.Changed -= myForward_Changed;
        myForward.Dispose();
        myForward = null;
      }
    }

    private int calcSkipCount()
    {
      // Any missing data yields 0, which shows the raw chain from its start until both the chain
      // and the forward are ready.
      if (!this.IsReady)
        return 0;
      if (!myForward.IsReady)
        return 0;

      var ff = myForward.MY;
      if (string.IsNullOrEmpty(ff))
        return 0;

      // A month-year part ending in an exclamation mark is not matched against the chain, so the
      // offset stays 0.
      if (ff.EndsWith("!"))
        return 0;

      // The first matching contract wins; if none matches, -1 is returned so the indexer shows the
      // forward in slot 0.
      for (int i = 0; i < myChain.Count; ++i)
      {
        if (myForward.IsMatch(myChain[i]))
          return i;
      }

      return -1;
    }

    private bool updateSkipCount()
    {
      int newSkipCount = calcSkipCount();
      // Returns whether the offset changed.
      if (newSkipCount == mySkipCount)
        return false;

      mySkipCount = newSkipCount;
      return true;
    }

    #endregion //Forward handling

    #endregion //Private implementation


    #region Event handlers

    private void myForward_Changed(object sender, EventArgs e)
    {
      updateSkipCount();
      fireStatusChanged();
    }

    private void myChain_StatusChanged(object sender, EventArgs e)
    {
      // A ready raw chain that leaves no visible items triggers the one allowed re-fetch before
      // the offset is recomputed.
      if (IsReady && myChain != null && Count == 0)
        retryChain();

      updateSkipCount();

      fireStatusChanged();
    }

    #endregion //Event handlers


    #region Private data

    private Kit myKit;
    private ChainRoot myRoot;
    private IFuturesChain myChain;
    private FutFwdInfo myForward;
    private int mySkipCount;

    #endregion //Private data

  }//RollingFuturesChain
}
