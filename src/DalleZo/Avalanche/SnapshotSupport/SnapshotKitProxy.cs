/*
 * Puts a snapshot or live face on a base Kit and acts as its RecordFacet and SymbolInfoFacet.
 * Requests whose snapshot flag matches the kit's own share one proxy per symbol, kept in four
 * Hashtables keyed by SymbolName.Value. The first request creates the proxy and hooks its
 * Disposing event, later ones increment its reference count, and the Disposing handlers remove the
 * entry. A request with the other flag gets a fresh proxy that is neither stored nor tracked.
 * Changing IsSnapshot pushes the new flag into every stored proxy, and the remaining facet members
 * pass straight to the base kit.
 */
#region Using declarations

using System;
using System.Windows.Forms;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

#endregion

namespace DalleZo.Avalanche.SnapshotSupport
{
  /// <summary>
  /// SnapshotKitProxy - derives from RecordFacet, implements SymbolInfoFacet, IDisposable
  /// </summary>
  public class SnapshotKitProxy : RecordFacet, SymbolInfoFacet, IDisposable
  {
    #region Private Variables

    private Kit myBaseKit;
    private bool myIsSnapshot;

    /// <summary>
    /// Both are the base kit cast with as, so each is null when the base kit lacks that interface.
    /// Nested proxies wrap these, so they wrap the base kit's objects rather than this proxy's.
    /// </summary>
    private RecordFacet myRecordFacet;
    private SymbolInfoFacet mySymbolInfoFacet;

    /// <summary>
    /// Each table holds only proxies created with the kit's current flag, keyed by
    /// SymbolName.Value, so two SymbolName objects with equal Value share one entry.
    /// </summary>
    private Hashtable myRecords = new Hashtable();
    private Hashtable myLiveFormatDefs = new Hashtable();
    private Hashtable myErgonomicNames = new Hashtable();
    private Hashtable myTimeZoneOffsets = new Hashtable();

    #endregion

    #region Contruction and Destruction

    public SnapshotKitProxy(Kit baseKit, bool isSnapshot)
    {
      myBaseKit = baseKit;
      myIsSnapshot = isSnapshot;
      myRecordFacet = myBaseKit as RecordFacet;
      mySymbolInfoFacet = myBaseKit as SymbolInfoFacet;
    }

    public void Dispose()
    {
    }

    #endregion
    #region Public Interface - SnapshotKitProxy Specific

    public bool IsSnapshot
    {
      get
      {
        return myIsSnapshot;
      }
      set
      {
        if (myIsSnapshot == value)
          return;

        // After the loops every stored proxy carries the new flag again, so the rule that stored
        // proxies match the kit's flag still holds.
        myIsSnapshot = value;

        // Set IsSnapshot for all outstanding Record objects
        foreach (RecordSnapshotProxy record in myRecords.Values)
          record.IsSnapshot = myIsSnapshot;

        // Set IsSnapshot for all outstanding LiveFormatDef objects
        foreach (LiveFormatDefSnapshotProxy liveFormatDef in myLiveFormatDefs.Values)
          liveFormatDef.IsSnapshot = myIsSnapshot;

        // Set IsSnapshot for all outstanding ErgonomicName objects
        foreach (ErgonomicNameSnapshotProxy ergonomicName in myErgonomicNames.Values)
          ergonomicName.IsSnapshot = myIsSnapshot;

        // Set IsSnapshot for all outstanding TimeZoneOffset objects
        foreach (TimeZoneOffsetSnapshotProxy timeZoneOffset in myTimeZoneOffsets.Values)
          timeZoneOffset.IsSnapshot = myIsSnapshot;
      }
    }

    #endregion
    #region Public Interface - RecordFacet Interface

    public Record GetRecordFor(SymbolName symbol)
    {
      // Uses the kit's flag, so it always goes through the shared table.
      return this.GetRecordFor(symbol, this.myIsSnapshot);
    }

    public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
    {
      // For example, with the kit in snapshot mode a request for live data gets a new untracked
      // proxy on every call, and a later IsSnapshot change does not reach it.
      if (isSnapshot != myIsSnapshot)
        return new RecordSnapshotProxy(myRecordFacet, symbol, isSnapshot);
      else
      {
        RecordSnapshotProxy proxy = myRecords[symbol.Value] as RecordSnapshotProxy;

        // On a miss the new proxy is stored with its Disposing hooked; on a hit the same proxy is
        // returned with one more reference, so each caller must release its own.
        if (proxy == null)
        {
          proxy = new RecordSnapshotProxy(myRecordFacet, symbol, isSnapshot);
          proxy.Disposing += new EventHandler(OnRecordDisposing);
          myRecords[symbol.Value] = proxy;
        }
        else
          proxy.IncrementRefCount();

        return proxy;
      }
    }

    public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime)
    {
      // Historic records are not wrapped or cached; the base facet's result is returned as is.
      return myRecordFacet.GetHistoricRecordFor(symbol, forWhen, ag, exactTime);
    }

    public RecordField[] GetFields()
    {
      return myRecordFacet.GetFields();
    }

    public bool ThrottleRecordUpdates
    {
      get
      {
        return myRecordFacet.ThrottleRecordUpdates;
      }
      set
      {
        myRecordFacet.ThrottleRecordUpdates = value;
      }
    }

    #endregion
    #region Public Interface - SymbolInfoFacet Interface

    public bool IsQuotesOnlySymbol(SymbolName s)
    {
      return mySymbolInfoFacet.IsQuotesOnlySymbol(s);
    }

    public LiveFormatDef GetFormatDefFor(SymbolName s)
    {
      // Shared per symbol like records; a new proxy takes the kit's current flag.
      LiveFormatDefSnapshotProxy proxy = myLiveFormatDefs[s.Value] as LiveFormatDefSnapshotProxy;

      if (proxy == null)
      {
        proxy = new LiveFormatDefSnapshotProxy(mySymbolInfoFacet, s, myIsSnapshot);
        proxy.Disposing += new EventHandler(OnLiveFormatDefDisposing);
        myLiveFormatDefs[s.Value] = proxy;
      }
      else
        proxy.IncrementRefCount();

      return proxy;
    }

    public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
    {
      // Only a matching flag reaches the shared table; any other flag gets a private, untracked
      // proxy.
      if (isSnapshot != myIsSnapshot)
        return new LiveFormatDefSnapshotProxy(mySymbolInfoFacet, s, isSnapshot);
      else
        return GetFormatDefFor(s);
    }

    public ErgonomicName GetErgonomicNameFor(SymbolName s)
    {
      // Reuse increments the reference count, so the proxy is disposed only after every holder has
      // released it.
      ErgonomicNameSnapshotProxy proxy = myErgonomicNames[s.Value] as ErgonomicNameSnapshotProxy;

      if (proxy == null)
      {
        proxy = new ErgonomicNameSnapshotProxy(mySymbolInfoFacet, s, myIsSnapshot);
        proxy.Disposing += new EventHandler(OnErgonomicNameDisposing);
        myErgonomicNames[s.Value] = proxy;
      }
      else
        proxy.IncrementRefCount();

      return proxy;
    }

    public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
    {
      if (isSnapshot != myIsSnapshot)
        return new ErgonomicNameSnapshotProxy(mySymbolInfoFacet, s, isSnapshot);
      else
        return GetErgonomicNameFor(s);
    }

    public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
    {
      // Same sharing rule as the tables above, keyed by the symbol's Value.
      TimeZoneOffsetSnapshotProxy proxy = myTimeZoneOffsets[s.Value] as TimeZoneOffsetSnapshotProxy;

      if (proxy == null)
      {
        proxy = new TimeZoneOffsetSnapshotProxy(mySymbolInfoFacet, s, myIsSnapshot);
        proxy.Disposing += new EventHandler(OnTimeZoneOffsetDisposing);
        myTimeZoneOffsets[s.Value] = proxy;
      }
      else
        proxy.IncrementRefCount();

      return proxy;
    }

    public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
    {
      if (isSnapshot != myIsSnapshot)
        return new TimeZoneOffsetSnapshotProxy(mySymbolInfoFacet, s, isSnapshot);
      else
        return GetTimeZoneOffsetFor(s);
    }

    #endregion
    #region Event Handlers & Misc

    /// <summary>
    /// Called from a proxy's dispose before it releases its inner object; the next request for that
    /// symbol builds a new proxy.
    /// </summary>
    private void OnRecordDisposing(object sender, EventArgs e)
    {
      RecordSnapshotProxy proxy = sender as RecordSnapshotProxy;

      if (proxy != null)
        myRecords.Remove(proxy.Symbol.Value);
    }

    private void OnLiveFormatDefDisposing(object sender, EventArgs e)
    {
      LiveFormatDefSnapshotProxy proxy = sender as LiveFormatDefSnapshotProxy;

      if (proxy != null)
        myLiveFormatDefs.Remove(proxy.Symbol.Value);
    }

    private void OnErgonomicNameDisposing(object sender, EventArgs e)
    {
      ErgonomicNameSnapshotProxy proxy = sender as ErgonomicNameSnapshotProxy;

      if (proxy != null)
        myErgonomicNames.Remove(proxy.Symbol.Value);
    }

    private void OnTimeZoneOffsetDisposing(object sender, EventArgs e)
    {
      TimeZoneOffsetSnapshotProxy proxy = sender as TimeZoneOffsetSnapshotProxy;

      if (proxy != null)
        myTimeZoneOffsets.Remove(proxy.Symbol.Value);
    }

    #endregion
  }
}
