/*
 * Runs an option chain search for a query through the kit, then loads the underlying instrument's
 * record to get its recent price, and also lets callers browse the root option and futures chains.
 * InitSearch checks the kit, sets up the chains through InitIOptionChainFacet and starts a live
 * search. OnSrchStatusChanged turns the search hits into the result and requests the underlying
 * record, and OnUnderStatusChanged stores the price and marks the search completed. Clear must run
 * before any restart because it unsubscribes handlers and releases reference counts. GetValues and
 * SetValues persist the state, and a restored state that is not completed starts the search again.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{

  public class OSOptionChainSearch : IDisposable
  {

    /// <summary>
    /// Option chain for the root taken from the query; the root properties read it only once it
    /// reports IsReady.
    /// </summary>
    IOptionChain myIOChain ;
    /// <summary>
    /// RootMYs, RootUnderlyings and RootFutures fill these caches lazily, and InitIOptionChainFacet
    /// resets them to null so a new chain rebuilds them.
    /// </summary>
    string[] myRootMYs ;
    string[] myRootUnderlyings ;
    string[] myRootFutures ;
    IFuturesChain myFuturesIOChain ;
    /// <summary>
    /// Subscriber delegate for the Changed event, combined and removed through its add and remove
    /// accessors.
    /// </summary>
    OSOptionChainSearchEventHandler ap ;
    Kit myKit ;
    string mySrchQry;
    LiveOptionChainSearch mySrch ;
    string myUnderlyingSymbol ;
    Record myUnderlyingRecord ;
    /// <summary>
    /// NaN until the underlying record's price is read or a saved MidStrike is restored.
    /// </summary>
    double myUnderlyingMidStrike = Double.NaN ;
    SearchedFutureOptionPairCollection myResult ;
    bool myIsCompleted ;
    bool myIsError ;
    string myErrorText ;

    /// <summary>
    /// Set to true by ChangeUnderlying.
    /// </summary>
    internal bool mySettingNewBase ;

    public OSOptionChainSearch(Kit kit, string qry)
    {
      myKit = kit ;
      InitSearch(qry) ;
    }

    /// <summary>
    /// Expects the stream to hold a NamedValues object like the one Serialize writes.
    /// </summary>
    public OSOptionChainSearch(Kit kit, IFormatter formatter, Stream stream)
    {
      myKit = kit ;
      NamedValues nvs = (NamedValues)formatter.Deserialize(stream) ;
      SetValues(nvs) ;
    }

    public OSOptionChainSearch(Kit kit, NamedValues nvs)
    {
      myKit = kit ;
      SetValues(nvs) ;
    }

    public void Serialize(IFormatter formatter, Stream stream)
    {
      formatter.Serialize(stream, GetValues("OSOptionChainSearch")) ;
    }

    /// <summary>
    /// Marking the search as errored makes IsSearching false and makes both status handlers ignore
    /// any late callbacks.
    /// </summary>
    public void Dispose()
    {
      Clear() ;
      myIsError = true ;
      myErrorText = "Disposed" ;
    }

    /// <summary>
    /// Error text is written only for an error state; the symbol, result and price are written only
    /// when the search is completed, and MidStrike gives the live price if the record is ready.
    /// </summary>
    public NamedValues GetValues(string nvsName)
    {
      NamedValues nvs = new NamedValues(nvsName) ;
      nvs.Add("SrchQry",mySrchQry) ;
      nvs.Add("IsError",IsError) ;
      if (IsError) {
        nvs.Add("ErrorText",ErrorText) ;
      }
      else {
        nvs.Add("IsCompleted",IsCompleted) ;
        if (IsCompleted) {
          nvs.Add("UnderlyingSymbol",UnderlyingSymbol) ;
          nvs.Add(myResult.GetValues("Result")) ;
          nvs.Add("MidStrike",MidStrike) ;
        }
      }
      if (IsCompleted) {
        string us = UnderlyingSymbol ;
      }
      return nvs ;
    }

    public void SetValues(NamedValues nvs)
    {
      // Releases any existing subscriptions before the restored state replaces them.
      Clear() ;
      mySrchQry = nvs.GetString("SrchQry") ;
      myIsError = nvs.GetBoolean("IsError") ;
      if (myIsError) {
        myErrorText = nvs.GetString("ErrorText") ;
      }
      else {
        myIsCompleted = nvs.GetBoolean("IsCompleted") ;
        if (myIsCompleted) {
          // A completed state saved without an underlying symbol is treated as not completed, so
          // the saved query is searched again.
          string us = nvs.SafeGetString("UnderlyingSymbol",null) ;
          if (us == null) {
            myIsCompleted = false ;
          }
        }
        if (myIsCompleted) {
          myUnderlyingSymbol = nvs.GetString("UnderlyingSymbol") ;
          myResult = new SearchedFutureOptionPairCollection(nvs.GetNamedValues("Result")) ;
          myUnderlyingMidStrike = nvs.GetDouble("MidStrike") ;
        }
        else {
          InitSearch(mySrchQry) ;
        }
      }
      InitIOptionChainFacet(mySrchQry) ;
      FireChanged() ;
    }

    /// <summary>
    /// Presets myUnderlyingSymbol after Clear so that UnderlyingSymbol returns the new symbol until
    /// the new search is ready; Changed is then raised by the status handlers.
    /// </summary>
    public void ChangeUnderlying(string newUnderlying)
    {
      Clear() ;
      myIsCompleted = false ;
      mySrchQry = newUnderlying ;
      myUnderlyingSymbol = newUnderlying ;
      mySettingNewBase = true;
      InitSearch(newUnderlying) ;
      InitIOptionChainFacet(newUnderlying) ;
    }

    private void FireChanged()
    {
      if (ap != null) ap(this) ;
    }

    /// <summary>
    /// Fails with an error and starts no live search if the kit lacks OptionChainSearchFacet or has
    /// no option chain for the query's root.
    /// </summary>
    private void InitSearch(string srchQry)
    {
      mySrchQry = srchQry ;

      // Check the kit
      OptionChainSearchFacet optionChainSearchFacet
        = myKit as OptionChainSearchFacet ;
      if (optionChainSearchFacet == null) {
        myIsError = true ;
        myErrorText = "Option Chain Search not supported" ;
        return ;
      }
      InitIOptionChainFacet(srchQry) ;
      if (myIOChain == null) {
        myIsError = true ;
        myErrorText = "Option Chain Search not supported for "+srchQry ;
        return ;
      }

      // Make a live search
      mySrch = optionChainSearchFacet.GetOptionChainSearchFor(srchQry) ;
      // The handler is subscribed before the status is checked, and a search that has already
      // finished is handled at once, so its result is not lost.
      mySrch.StatusChangedEvent += new StatusChanged(OnSrchStatusChanged) ;
      if (mySrch.StatusCode != StatusCode.DOWNLOADING) {
        OnSrchStatusChanged(mySrch) ;
      }
    }


    /// <summary>
    /// Leaves myUnderlyingSymbol and myUnderlyingMidStrike in place, so the previous values stay
    /// visible until they are replaced.
    /// </summary>
    private void Clear()
    {
      if (myUnderlyingRecord != null) {
        myUnderlyingRecord.StatusChangedEvent -= new StatusChanged(OnUnderStatusChanged) ;
        myUnderlyingRecord.DecrementRefCount() ;
        myUnderlyingRecord = null ;
      }
      if (mySrch != null) {
        mySrch.StatusChangedEvent -= new StatusChanged(OnSrchStatusChanged) ;
        mySrch.DecrementRefCount() ;
        mySrch = null ;
      }
      DeinitIOptionChainFacet() ;
      myResult = null ;
      mySrchQry = null ;
      myIsCompleted = false ;
      myIsError = false ;
      myErrorText = null ;
    }

    /// <summary>
    /// With no space the whole query is the root; otherwise the root is the text before the space
    /// plus everything from the first hyphen. For "ABC XYZ-M5", n is 3 and m is 7, which gives
    /// "ABC-M5"; "ABC XYZ" gives "ABC".
    /// </summary>
    private string extractRoot(string srchQry) {
      int n = srchQry.IndexOf(' ') ;
      if (n < 0) {
        return (srchQry) ;
      } else {
        string underlyingSymbol = srchQry.Substring(0,n) ;
        int m = srchQry.IndexOf('-') ;
        if (m > 0) {
          string postfixMY = srchQry.Substring(m) ;
          string root = underlyingSymbol + postfixMY ;
          return (root);
        } else {
          return(underlyingSymbol);
        }
      }
    }
  
    /// <summary>
    /// Requests the futures chain only when the kit supports it, and leaves myIOChain null when the
    /// kit has no option chain facet or no chain for the root; InitSearch treats a null chain as an
    /// error.
    /// </summary>
    private void InitIOptionChainFacet(string srchQry)
    {
  
      DeinitIOptionChainFacet() ;
      myRootMYs = null ;
      myRootUnderlyings = null ;
      myRootFutures = null ;

      // Initialize the futures chain
      string searchRoot = extractRoot(srchQry) ;
      IFuturesChainFacet myFuturesChainFacet
        = myKit as IFuturesChainFacet ;

      if (myFuturesChainFacet != null) {
        myFuturesIOChain = myFuturesChainFacet.GetFuturesChainFor(searchRoot) ;
        myFuturesIOChain.StatusChanged += new EventHandler(FuturesIOChain_StatusChanged) ;
      }

      // Initialize the interface
      IOptionChainFacet myOptionChainFacet
        = myKit as IOptionChainFacet ;
      if (myOptionChainFacet == null) {
        return ;
      }
      myIOChain = myOptionChainFacet.GetOptionChainFor(searchRoot) ;
      if (myIOChain == null) {
        return ;
      }

      // Initialize the event handling
      myIOChain.StatusChanged
        += new EventHandler(IOChain_StatusChanged) ;
      IOChain_StatusChanged(myIOChain,null) ;
    }

    private void DeinitIOptionChainFacet()
    {
      // Each handler is unsubscribed before its chain is disposed.
      if(myFuturesIOChain!=null){
        myFuturesIOChain.StatusChanged
          -= new EventHandler(FuturesIOChain_StatusChanged) ;
        myFuturesIOChain.Dispose();      
        myFuturesIOChain = null ;
      }
      if (myIOChain != null) {
        myIOChain.StatusChanged
          -= new EventHandler(IOChain_StatusChanged) ;
        myIOChain.Dispose() ;
        myIOChain = null ;
      }
    }

    private void IOChain_StatusChanged(object sender,EventArgs e)
    {
      if (myIOChain.IsReady) return ;
      if (myIOChain.IsError) return ;
    }

    private void FuturesIOChain_StatusChanged(object sender,EventArgs e)
    {
    }

    public IOptionChain RootChain {
      get { return myIOChain ; }
    }

    /// <summary>
    /// Returns an empty array without caching while the chain is missing or not ready; otherwise
    /// returns the distinct MY values in chain order, cached until the chain is set up again.
    /// </summary>
    public string[] RootMYs {
      get {
        if ((myIOChain == null) || (!myIOChain.IsReady)) {
          return new string[0] ;
        }
        if (myRootMYs == null) {
          StringCollection sc = new StringCollection() ;
          for (int i = 0 ; i < myIOChain.Count ; i++) {
            string mY = myIOChain[i].MY ;
            if (!sc.Contains(mY)) {
              sc.Add(mY) ;
            }
          }
          myRootMYs = new string[sc.Count] ;
          sc.CopyTo(myRootMYs,0) ;
        }
        return myRootMYs ;
      }
    }

    /// <summary>
    /// A symbol with no space, such as "ABC", counts as root only, while "ABC XYZ" does not.
    /// </summary>
    private bool isRootOnlyUnderlying(string undSymbol)
    {
      return undSymbol.IndexOf(' ') < 0 ;
    }

    /// <summary>
    /// Distinct underlyings that contain a space, in chain order; root-only symbols are left out.
    /// </summary>
    public string[] RootUnderlyings {
      get {
        if ((myIOChain == null) || (!myIOChain.IsReady)) {
          return new string[0] ;
        }
        if (myRootUnderlyings == null) {
          StringCollection sc = new StringCollection() ;
          for (int i = 0 ; i < myIOChain.Count ; i++) {
            string und = myIOChain[i].Underlying ;
            if (!isRootOnlyUnderlying(und) && !(sc.Contains(und))) {
              sc.Add(und) ;
            }
          }
          myRootUnderlyings = new string[sc.Count] ;
          sc.CopyTo(myRootUnderlyings,0) ;
        }
        return myRootUnderlyings ;
      }
    }
  
    /// <summary>
    /// Unlike the option chain properties, keeps every futures symbol in chain order without
    /// removing duplicates.
    /// </summary>
    public string[] RootFutures {
      get {
        if ((myFuturesIOChain == null) || (!myFuturesIOChain.IsReady)) {
          return new string[0] ;
        }
        if (myRootFutures == null) {
          StringCollection sc = new StringCollection() ;
          for (int i = 0 ; i < myFuturesIOChain.Count ; i++) {
            string sb = myFuturesIOChain[i].Symbol ;
            sc.Add(sb) ;
          }
          myRootFutures = new string[sc.Count] ;
          sc.CopyTo(myRootFutures,0) ;
        }
        return myRootFutures ;
      }
    }

    /// <summary>
    /// Linear scan with exact string equality; it returns an empty array when the chain is not
    /// ready or nothing matches.
    /// </summary>
    public IOptionChainItem[] ItemsForRootMY(string mY)
    {
      if ((myIOChain == null) || (!myIOChain.IsReady)) {
        return new IOptionChainItem[0] ;
      }
      ArrayList al = new ArrayList() ;
      for (int i = 0 ; i < myIOChain.Count ; i++) {
        if (myIOChain[i].MY.Equals(mY)) {
          al.Add(myIOChain[i]) ;
        }
      }
      return (IOptionChainItem[])al.ToArray(typeof(IOptionChainItem)) ;
    }

    public IOptionChainItem[] ItemsForRootUnderlying(string underlying)
    {
      if ((myIOChain == null) || (!myIOChain.IsReady)) {
        return new IOptionChainItem[0] ;
      }
      ArrayList al = new ArrayList() ;
      for (int i = 0 ; i < myIOChain.Count ; i++) {
        if (myIOChain[i].Underlying.Equals(underlying)) {
          al.Add(myIOChain[i]) ;
        }
      }
      return (IOptionChainItem[])al.ToArray(typeof(IOptionChainItem)) ;
    }

    public event OSOptionChainSearchEventHandler Changed {
      add { ap = (OSOptionChainSearchEventHandler)Delegate.Combine(ap,value) ; }
      remove { ap = (OSOptionChainSearchEventHandler)Delegate.Remove(ap,value) ; }
    }

    public bool IsCompleted {
      get { return myIsCompleted ; }
    }

    public bool IsError {
      get { return myIsError ; }
    }

    public string ErrorText {
      get { return myErrorText ; }
    }

    /// <summary>
    /// True while the live search or the underlying record is still downloading, and never true
    /// once an error is set.
    /// </summary>
    public bool IsSearching {
      get {
        if (IsError) return false ;
        if (mySrch != null && mySrch.StatusCode == StatusCode.DOWNLOADING) return true ;
        if (myUnderlyingRecord != null && myUnderlyingRecord.StatusCode == StatusCode.DOWNLOADING) return true ;
        return false ;
      }
    }

    public string SrchQry {
      get { return mySrchQry ; }
    }

    public SearchedFutureOptionPairCollection Result  {
      get { return myResult ; }
    }

    /// <summary>
    /// Gives the live RECENT price while the record is ready; otherwise it gives the stored value,
    /// which may still be NaN.
    /// </summary>
    public double MidStrike {
      get {
        if (myUnderlyingRecord != null && myUnderlyingRecord.StatusCode == StatusCode.READY) {
          return (double)(Price)myUnderlyingRecord.ReadField(StandardRecordFields.RECENT) ;
        }
        return (myUnderlyingMidStrike) ;
      }
    }

    /// <summary>
    /// Prefers the ready search's underlyer symbol and falls back to the stored symbol when the
    /// search has none.
    /// </summary>
    public string UnderlyingSymbol {
      get { 
        if (mySrch != null && mySrch.StatusCode == StatusCode.READY) {
          string us = mySrch.UnderlyerSymbol;
          if (us == null) us = myUnderlyingSymbol ;
          return us ; 
        } else {
          return(myUnderlyingSymbol) ;
        }
      }
    }

    /// <summary>
    /// Returns null before completion or when the result finds no put below the price; startPut is
    /// passed on to the result's search.
    /// </summary>
    public string FindFirstPutSymbolBelow(double price, string startPut = "")
    {
      if (!myIsCompleted) {
        return (null) ;
      }
      SearchedOption so = myResult.FindFirstPutBelow(price, startPut);
      if (so == null) {
        return (null);
      } else {
        return (so.Symbol);
      }
    }

    public string FindFirstCallSymbolAbove(double price, string startCall = "")
    {
      if (!myIsCompleted) {
        return (null) ;
      }
      SearchedOption so = myResult.FindFirstCallAbove(price, startCall);
      if (so == null) {
        return (null) ;
      } else {
        return (so.Symbol) ;
      }
    }
    
    /// <summary>
    /// Does nothing once a final state is reached or while downloading. The null checks keep
    /// repeated callbacks from rebuilding the result or fetching the record again.
    /// </summary>
    private void OnSrchStatusChanged(StatusSource source)
    {
      if (myIsCompleted || myIsError) return ;
      if (mySrch.StatusCode == StatusCode.DOWNLOADING) return ;
      if (mySrch.StatusCode == StatusCode.ERROR) {
        myIsError = true ;
        myErrorText = mySrch.StatusDescription.ToString() ;
        FireChanged() ;
        return ;
      }
      // A successful search with zero hits is reported as an error, not as an empty result.
      if (mySrch.Hits.Length == 0) {
        myIsError = true ;
        myErrorText = "Query yielded no result" ;
        FireChanged() ;
        return ;
      }
      if (myResult == null) {
        myResult = new SearchedFutureOptionPairCollection(mySrch.Hits) ;
      }
      if (myUnderlyingRecord == null) {
        myUnderlyingSymbol = mySrch.UnderlyerSymbol ;
        // The kit is cast to RecordFacet and used without a null check, so this path needs a kit
        // that provides records.
        RecordFacet recordFacet = myKit as RecordFacet ;
        myUnderlyingRecord = recordFacet.GetRecordFor(new SymbolName(myUnderlyingSymbol)) ;
        myUnderlyingRecord.StatusChangedEvent += new StatusChanged(OnUnderStatusChanged) ;
        // Same subscribe-then-check order as in InitSearch, so a record that is already ready
        // completes the search at once.
        if (myUnderlyingRecord.StatusCode != StatusCode.DOWNLOADING) {
          OnUnderStatusChanged(myUnderlyingRecord) ;
        }
      }
      
    }

    /// <summary>
    /// READY stores the RECENT price, read as a Price and converted to double, and marks the search
    /// completed; ERROR sets an error. Any other status raises Changed with no change of state.
    /// </summary>
    private void OnUnderStatusChanged(StatusSource source)
    {
      if (myIsCompleted || myIsError) return ;
      if (myUnderlyingRecord.StatusCode == StatusCode.READY) {
        myUnderlyingMidStrike = (double)(Price)myUnderlyingRecord.ReadField(StandardRecordFields.RECENT);
        myIsCompleted = true ;
      } else if (myUnderlyingRecord.StatusCode == StatusCode.ERROR) {
        myIsError = true ;
        myErrorText = "Error downloading underlying instrument" ;
      }
      FireChanged() ;
    }

  }
}
