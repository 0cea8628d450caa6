/*
 * Wraps internal chain data for callers that search instruments or follow a futures chain.
 * ESignalLiveInstrumentSearch picks a chain type and root from a query string in Create, then
 * turns each chain entry into a search hit, using the option subclass when the instrument type is
 * an option. ESignalFuturesChain takes a futures chain for a root from the process-wide
 * ESignalChainCache and relays both its status and contents changes as one StatusChanged event.
 * The item wrappers keep the internal chain item and read from it on every property access.
 */
using System;
using System.Globalization;
using System.Collections;
using FatherPkg = DalleZo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite {
  //-------------------------ESigComparer---------------------------
  public class ESignalChainItemComparer : IComparer {
    /// <summary>
    /// Both arguments must be ESignalChainItemInternal, or the casts throw InvalidCastException;
    /// the ordering itself comes from the item type's static Compare.
    /// </summary>
    public virtual int Compare(object x, object y) {
      return ESignalChainItemInternal.Compare((ESignalChainItemInternal) x, (ESignalChainItemInternal) y);
    }
    public bool IsEqArray(ArrayList xArr, ArrayList yArr) {
      if((xArr == null) && (yArr == null))
        return true;
      else
        return false;
    }
  }
  //-------------------------ESigSearchedInstrument---------------------------
  // A homegrown class.  Each cache can make one of these in response to a
  // request.

  // A ESigSearchedInstrument represents a search "hit".  The caller can see
  // what the instrument type of the underlying hit is (they search using an
  // instrument type) and you can ask for a symbol.

  // Notice that we use a ChainItem to initialize.
  public class ESignalSearchedInstrument : SearchedInstrument {
    /// <summary>
    /// Given by the caller rather than read from the item, so every hit from one search reports
    /// that search's type.
    /// </summary>
    protected InstrumentType myInstrumentType;
    protected ESignalChainItemInternal myInner;
    public ESignalSearchedInstrument(InstrumentType instrumentType, ESignalChainItemInternal chainItem) {
      myInstrumentType = instrumentType;
      myInner = chainItem;
    }
    public virtual string Symbol {
      // The symbol comes from the item's OptionSymbol even for hits that are not options, such as
      // futures.
      get { return myInner.OptionSymbol; }
    }
    public virtual InstrumentType InstrumentType {
      get { return myInstrumentType; }
    }
  }
  //-------------------------ESigSearchedOptionInstrument---------------------------
  public partial class ESignalSearchedOptionInstrument : ESignalSearchedInstrument, SearchedOptionInstrument {
    public virtual bool IsPut { get { return myInner.IsPut; } }
    public virtual bool IsCall { get { return myInner.IsCall; } }
    public virtual int Month { get { return myInner.Month;  } }
    public virtual int Year  { get { return myInner.Year;   } }
    /// <summary>
    /// Reads the item's integer StrikeInt rather than a fractional price.
    /// </summary>
    public virtual int Strike{ get { return myInner.StrikeInt; } }
    public virtual string Underlyer{ get { return myInner.Underlying; } }
  }
  //-------------------------ESigLiveInstrumentSearch---------------------------
  public class ESignalLiveInstrumentSearch : ESignalChainRCBase, LiveInstrumentSearch {
    InstrumentType myInstrumentType;

    /// <summary>
    /// The chain type code sets the reported instrument type: 0 gives equity option, 2 gives future
    /// and 3 gives future option, and any other code gives UNKNOWN_TYPE.
    /// </summary>
    public unsafe ESignalLiveInstrumentSearch(EManager *eManager, int chainType, string root, string underSymbol, string optionSymbol) : base(eManager, chainType, root, underSymbol, optionSymbol) {
      switch(chainType) {
        case 0:
          myInstrumentType = InstrumentType.EQUITYOPTION;
          break;
        case 2:
          myInstrumentType = InstrumentType.FUTURE;
          break;
        case 3:
          myInstrumentType = InstrumentType.FUTUREOPTION;
          break;
        default:
          myInstrumentType = InstrumentType.UNKNOWN_TYPE;
          break;
      }
    }

    public override SearchedInstrument[] Hits {
      get {
        // Null means there is no chain; a chain that exists but is empty gives an empty array.
        if(InnerChain == null) return null;

        ArrayList arr = new ArrayList();
        for(int i=0; i<InnerChain.Count; i++) {
          arr.Add(GetHitAt(i));
        }
        // Each read builds a new array and new hit objects, so repeated reads return distinct
        // instances.
        return arr.ToArray(typeof(SearchedInstrument)) as SearchedInstrument[];
      }
    }

    public InstrumentType InstrumentType {
      get { return myInstrumentType; }
    }

    public static unsafe ESignalLiveInstrumentSearch Create(EManager *eManager, string query) {
      // The trimmed, upper-case copy is used for the tests and for finding roots, but the two
      // future branches below pass the query as given, untrimmed and in its original case.
      string query2 = query.Trim().ToUpper(CultureInfo.InvariantCulture);
      // A query with no space, such as "ES", is taken as a futures root. Because this returns
      // first, the continuation test below only sees queries that contain a space.
      if(query2.IndexOf(" ") == -1) {
        // Future
        return new ESignalLiveInstrumentSearch(eManager, 2, query, null, null);
      }

      if(query2.EndsWith("=1") || query2.EndsWith("=2")) {
        // Continuation Future
        return new ESignalLiveInstrumentSearch(eManager, 2, query, null, null);
      } else if(query2.EndsWith(" P") || query2.EndsWith(" C")) {
        // Futures Option Root
        string shortRoot = query2.Substring(0, query2.Length-2);
        return new ESignalLiveInstrumentSearch(eManager, 3, shortRoot, null, null);
      } else {
        // Futures Option symbol
        string root = ESSSymbolSegmenter.ExtractRoot(query2);
        // Any other query with a space is a full option symbol: its root is extracted, and the
        // normalized symbol is passed along with it.
        return new ESignalLiveInstrumentSearch(eManager, 3, root, query2, null);
      }
    }

    private ESignalSearchedInstrument GetHitAt(int index) {
      ESignalChainItemInternal chainItem = InnerChain.GetItemAt(index);
      // Option types get the subclass so that callers can read put or call, month, year, strike
      // and underlyer.
      if(myInstrumentType.IsOption) {
        return new ESignalSearchedOptionInstrument(myInstrumentType, chainItem);
      } else {
        return new ESignalSearchedInstrument(myInstrumentType, chainItem);
      }
    }
  }
  //------------------ESignalFuturesChainItem-------------------------
  // Implements the IFuturesChainItem interface
  public class ESignalFuturesChainItem : IFuturesChainItem {
    private ESignalChainItemInternal myInternalItem;

    public ESignalFuturesChainItem(ESignalChainItemInternal internalItem) {
      myInternalItem = internalItem;
    }
    public virtual string Symbol { 
      get { return myInternalItem.OptionSymbol; }
    }
    public virtual DateTime ExpirationDate { 
      get {
        try {
          // Any exception while reading the item's expiration becomes DateTime.MinValue, so
          // callers must treat MinValue as unknown.
          return myInternalItem.ExpirationDate;
        } catch(Exception) {
          return DateTime.MinValue;
        }
      }
    }
  }
  //---------------------------ESignalFuturesChain---------------------------------
  public class ESignalFuturesChain : IFuturesChain {
    EventHandler myListeners;

    IESignalChainInternal myInternalChain; // Internal access point.

    // chainCache - Process wide object in charge of managing all chains of this sort.
    public unsafe ESignalFuturesChain(EManager *eManager, string root) {
      myListeners = null;

      // The chain comes from the shared cache. If the cache returns null, no handlers are
      // attached, and the members below that read myInternalChain would throw.
      IESignalChainInternal chain = ESignalChainCache.Instance.GetFuturesChainFor(root);

      myInternalChain = chain;
      if(chain != null) {
        myInternalChain.ChainStatusChanged   += OnChainStatusChanged;
        // Contents changes go to the same handler, so listeners get StatusChanged for either kind
        // of change and must read the chain again to see what changed.
        myInternalChain.ChainContentsChanged += OnChainStatusChanged;
      }
    }

    public virtual void Dispose () {
      if(myInternalChain != null) {
        // Handlers are detached before the shared chain is disposed, so no further events reach
        // this object; clearing the field makes a second Dispose do nothing.
        myInternalChain.ChainStatusChanged   -= OnChainStatusChanged;
        myInternalChain.ChainContentsChanged -= OnChainStatusChanged;
        myInternalChain.Dispose();
        myInternalChain = null;
      }
    }

    public virtual string Root { 
      get { return myInternalChain.Root; }
    }
    public virtual int Count { 
      get { return myInternalChain.Count; }
    }

    public virtual IFuturesChainItem this[int index] { 
      // Each read wraps the item in a new ESignalFuturesChainItem, and valid indexes are those of
      // the internal chain.
      get { return new ESignalFuturesChainItem(myInternalChain.GetItemAt(index)); }
    }
    public virtual bool IsReady { 
      get { return myInternalChain.IsReady; }
    }
    public virtual bool IsError { 
      get { return myInternalChain.IsError; }
    }
    public virtual string ErrorMessage { 
      get { return myInternalChain.ErrorMessage; }
    }

    //---------------------------Chain Events Watching---------------------------
    protected virtual void OnStatusChanged () {
      // Listeners receive this chain as the sender and null event arguments.
      if(myListeners != null)
        myListeners (this, null);
    }

    protected virtual void OnChainStatusChanged (object src, EventArgs args) {
      OnStatusChanged();
    }

    public virtual event EventHandler StatusChanged {
      add { myListeners += value; }
      remove { myListeners -= value; }
    }
  }
}
