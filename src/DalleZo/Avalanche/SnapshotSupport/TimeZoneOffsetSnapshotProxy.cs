/*
 * Wraps one symbol's TimeZoneOffset from a SymbolInfoFacet so that it can act either live or as a
 * one-time snapshot. initTimeZoneOffset fetches and subscribes to the inner offset, and its offset
 * and status events lead into procSnapshotIfReady. In snapshot mode that method records the offset
 * for the current local time once the inner status code is 0, then posts the release of the inner
 * object through MessageQueuePoster. After release, GetOffsetFromUTC answers every date with that
 * single stored offset. Status is mirrored onto this proxy, and dispose raises Disposing before
 * dropping the inner reference.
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
  /// TimeZoneOffsetSnapshotProxy - derives from RefCountedStatusSource, implements TimeZoneOffset
  /// </summary>
  public class TimeZoneOffsetSnapshotProxy : RefCountedStatusSource, TimeZoneOffset
  {
    #region Private Variables

    private SymbolInfoFacet mySymbolInfoFacet;
    private SymbolName mySymbol;
    private bool myIsSnapshot;

    private TimeZoneOffset myTimeZoneOffset;
    /// <summary>
    /// One fixed offset rather than a rule per date; it holds the default TimeSpan until the first
    /// snapshot.
    /// </summary>
    private TimeSpan myOffsetFromUtc;

    #endregion

    #region Contruction and Destruction

    /// <summary>
    /// Attaches at once; if the source is already ready in snapshot mode, the offset is taken here
    /// and release is posted.
    /// </summary>
    public TimeZoneOffsetSnapshotProxy(SymbolInfoFacet symbolInfoFacet, SymbolName symbol, bool isSnapshot)
    {
      this.mySymbolInfoFacet = symbolInfoFacet;
      this.mySymbol = symbol;
      this.myIsSnapshot = isSnapshot;

      initTimeZoneOffset();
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
        // Live mode reattaches a released source so offsets again depend on the requested date;
        // snapshot mode captures and queues release.
        if (myIsSnapshot == value)
          return;

        myIsSnapshot = value;
        initTimeZoneOffset();
        procSnapshotIfReady();
      }
    }

    /// <summary>
    /// Refetches the source and recaptures the offset at the current time, but only in snapshot
    /// mode.
    /// </summary>
    public void Refresh()
    {
      if (myIsSnapshot)
      {
        initTimeZoneOffset();
        procSnapshotIfReady();
      }
    }

    protected override void dispose()
    {
      // Lets the owning kit remove its table entry before the source is released.
      if (Disposing != null)
        Disposing(this, null);

      deinitTimeZoneOffset();
    }

    public SymbolName Symbol
    {
      get
      {
        return mySymbol;
      }
    }

    public event EventHandler Disposing;

    /// <summary>
    /// While attached, t is passed through; after release t is ignored. For example, if +01:00 was
    /// captured, a later call for a date where the live source would give +02:00 still returns
    /// +01:00.
    /// </summary>
    public TimeSpan GetOffsetFromUTC(DateTime t)
    {
      if (myTimeZoneOffset != null)
        return myTimeZoneOffset.GetOffsetFromUTC(t);

      return myOffsetFromUtc;
    }

    public event TimeZoneOffsetChanged TimeZoneOffsetChanged;

    #endregion
    #region Properties and Methods

    private void procSnapshotIfReady()
    {
      if (myIsSnapshot && isTimeZoneOffsetReady())
      {
        // The offset is evaluated at the moment of capture, so it reflects whatever rule applies
        // at that instant.
        myOffsetFromUtc = myTimeZoneOffset.GetOffsetFromUTC(DateTime.Now);
        // Deferred so that the source is not released inside its own event callback or during
        // construction.
        deinitTimeZoneOffsetLater();
      }
    }

    private bool isTimeZoneOffsetReady()
    {
      if (myTimeZoneOffset == null)
        return false;

      if (myTimeZoneOffset.StatusCode != 0)
        return false;

      return true;
    }

    #endregion
    #region Init / Deinit

    private void initTimeZoneOffset()
    {
      if (myTimeZoneOffset == null)
      {
        myTimeZoneOffset = mySymbolInfoFacet.GetTimeZoneOffsetFor(mySymbol);
        myTimeZoneOffset.TimeZoneOffsetChanged += new TimeZoneOffsetChanged(OnTimeZoneOffset_TimeZoneOffsetChanged);
        myTimeZoneOffset.StatusChangedEvent += new StatusChanged(OnTimeZoneOffset_StatusChangedEvent);
      }
    }

    private void deinitTimeZoneOffset()
    {
      if (myTimeZoneOffset != null)
      {
        myTimeZoneOffset.TimeZoneOffsetChanged -= OnTimeZoneOffset_TimeZoneOffsetChanged;
        myTimeZoneOffset.StatusChangedEvent -= OnTimeZoneOffset_StatusChangedEvent;

        // Handlers are detached before the count drops; nulling the field turns repeated posted
        // releases into no-ops.
        myTimeZoneOffset.DecrementRefCount();
        myTimeZoneOffset = null;
      }
    }

    private void deinitTimeZoneOffsetLater()
    {
      MessageQueuePoster.Post(new VoidFunction(deinitTimeZoneOffsetIfSnapshot));
    }

    private void deinitTimeZoneOffsetIfSnapshot()
    {
      // If live mode was restored before this ran, the source is kept attached.
      if (myIsSnapshot)
        deinitTimeZoneOffset();
    }

    private void OnTimeZoneOffset_TimeZoneOffsetChanged(TimeZoneOffset n)
    {
      // The capture happens before listeners are notified, so they read the updated offset.
      procSnapshotIfReady();

      if (TimeZoneOffsetChanged != null)
        TimeZoneOffsetChanged(this);
    }

    private void OnTimeZoneOffset_StatusChangedEvent(StatusSource source)
    {
      procSnapshotIfReady();
      SetStatus(source.StatusCode, source.StatusDescription);
    }

    #endregion
  }
}
