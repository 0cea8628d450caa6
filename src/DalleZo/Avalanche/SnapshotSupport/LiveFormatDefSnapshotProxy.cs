/*
 * Wraps one symbol's LiveFormatDef from a SymbolInfoFacet so that it can act either live or as a
 * one-time snapshot. initLiveFormatDef fetches and subscribes to the inner definition, and its
 * format and status events lead into procSnapshotIfReady. In snapshot mode that method stores the
 * FormatDefinition once the inner status code is 0 and queues the release of the inner object
 * through MessageQueuePoster. FormatDef reads the attached source when there is one and the stored
 * copy otherwise. Status is mirrored onto this proxy, and dispose raises Disposing before dropping
 * the inner reference.
 */
#region Using declarations

using System;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

#endregion

namespace DalleZo.Avalanche.SnapshotSupport
{
  /// <summary>
  /// LiveFormatDefSnapshotProxy - derives from RefCountedStatusSource, implements LiveFormatDef
  /// </summary>
  public class LiveFormatDefSnapshotProxy : RefCountedStatusSource, LiveFormatDef
  {
    #region Private Variables

    private SymbolInfoFacet mySymbolInfoFacet;
    private SymbolName mySymbol;
    private bool myIsSnapshot;

    private LiveFormatDef myLiveFormatDef;
    /// <summary>
    /// Holds the copy taken in snapshot mode; it is null until the first copy and is read only
    /// while no source is attached.
    /// </summary>
    private FormatDefinition myFormatDefinition;

    #endregion

    #region Contruction and Destruction

    /// <summary>
    /// Attaches immediately; a snapshot whose source is already at status 0 is copied here, and its
    /// release is posted for later.
    /// </summary>
    public LiveFormatDefSnapshotProxy(SymbolInfoFacet symbolInfoFacet, SymbolName symbol, bool isSnapshot)
    {
      this.mySymbolInfoFacet = symbolInfoFacet;
      this.mySymbol = symbol;
      this.myIsSnapshot = isSnapshot;

      initLiveFormatDef();
      procSnapshotIfReady();
    }

    #endregion
    #region Public Interface

    public bool IsSnapshot
    {
      get
      {
        return myIsSnapshot;
      }
      set
      {
        // Switching to live reattaches a previously released source; switching to snapshot copies
        // and queues release if the source is ready.
        if (myIsSnapshot == value)
          return;

        myIsSnapshot = value;
        initLiveFormatDef();
        procSnapshotIfReady();
      }
    }

    /// <summary>
    /// In live mode the source is already attached, so only a snapshot needs to be refetched and
    /// recopied.
    /// </summary>
    public void Refresh()
    {
      if (myIsSnapshot)
      {
        initLiveFormatDef();
        procSnapshotIfReady();
      }
    }

    protected override void dispose()
    {
      // Lets the owning kit remove its table entry before the inner source is released.
      if (Disposing != null)
        Disposing(this, null);

      deinitLiveFormatDef();
    }

    public SymbolName Symbol
    {
      get
      {
        return mySymbol;
      }
    }

    public event EventHandler Disposing;

    public FormatDefinition FormatDef
    {
      get
      {
        if (myLiveFormatDef != null)
          return myLiveFormatDef.FormatDef;

        return myFormatDefinition;
      }
    }

    public event FormatDefChanged FormatDefChanged;

    #endregion
    #region Properties and Methods

    private void OnLiveFormatDef_FormatDefChanged(LiveFormatDef d)
    {
      // Copying first means listeners notified below see the new definition through FormatDef.
      procSnapshotIfReady();

      if (FormatDefChanged != null)
        FormatDefChanged(this);
    }

    private void OnLiveFormatDef_StatusChangedEvent(StatusSource source)
    {
      procSnapshotIfReady();
      SetStatus(source.StatusCode, source.StatusDescription);
    }

    #endregion
    #region Implementation

    private void procSnapshotIfReady()
    {
      // A nonzero status code counts as not ready, so an unfinished definition never overwrites
      // the stored one.
      if (myIsSnapshot && isLiveFormatDefReady())
      {
        myFormatDefinition = myLiveFormatDef.FormatDef;
        // Deferred so that the source is not detached and released inside its own event callback
        // or during construction.
        deinitLiveFormatDefLater();
      }
    }

    private bool isLiveFormatDefReady()
    {
      if (myLiveFormatDef == null)
        return false;

      if (myLiveFormatDef.StatusCode != 0)
        return false;

      return true;
    }

    #endregion
    #region Init / Deinit

    private void initLiveFormatDef()
    {
      if (myLiveFormatDef == null)
      {
        myLiveFormatDef = mySymbolInfoFacet.GetFormatDefFor(mySymbol);
        myLiveFormatDef.FormatDefChanged += new FormatDefChanged(OnLiveFormatDef_FormatDefChanged);
        myLiveFormatDef.StatusChangedEvent += new StatusChanged(OnLiveFormatDef_StatusChangedEvent);
      }
    }

    private void deinitLiveFormatDef()
    {
      if (myLiveFormatDef != null)
      {
        myLiveFormatDef.FormatDefChanged -= OnLiveFormatDef_FormatDefChanged;
        myLiveFormatDef.StatusChangedEvent -= OnLiveFormatDef_StatusChangedEvent;

        // Handlers come off before the count drops, so the released source cannot call back into
        // this proxy.
        myLiveFormatDef.DecrementRefCount();
        myLiveFormatDef = null;
      }
    }

    private void deinitLiveFormatDefLater()
    {
      MessageQueuePoster.Post(new VoidFunction(deinitLiveFormatDefIfSnapshot));
    }

    private void deinitLiveFormatDefIfSnapshot()
    {
      // Skips the release if live mode was restored before the queued call ran.
      if (myIsSnapshot)
        deinitLiveFormatDef();
    }

    #endregion
  }
}
