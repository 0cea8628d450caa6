/*
 * Wraps one symbol's ErgonomicName from a SymbolInfoFacet so that it can act either live or as a
 * one-time snapshot. initErgonomicName fetches the inner name and subscribes to it, and its change
 * and status events lead into procSnapshotIfReady. In snapshot mode that method copies the short
 * and long names once the inner status code is 0, then queues the release of the inner object
 * through MessageQueuePoster. While the inner object is attached, names are read from it; after
 * release they come from the copies, so a snapshot keeps answering. Status changes are mirrored
 * onto this proxy, and dispose raises Disposing before letting go of the inner reference.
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
  /// ErgonomicNameSnapshotProxy - derives from RefCountedStatusSource, implements ErgonomicName
  /// </summary>
  public class ErgonomicNameSnapshotProxy : RefCountedStatusSource, ErgonomicName
  {
    #region Private Variables

    private SymbolInfoFacet mySymbolInfoFacet;
    private SymbolName mySymbol;
    private bool myIsSnapshot;

    /// <summary>
    /// Non-null only while a live source is attached; the two strings below are read only once it
    /// has been released, and they stay null until a first snapshot is taken.
    /// </summary>
    private ErgonomicName myErgonomicName;
    private string myShortName;
    private string myLongName;

    #endregion

    #region Contruction and Destruction

    /// <summary>
    /// Attaches at once; in snapshot mode a source already at status 0 is copied here and its
    /// release is queued rather than done inside the constructor.
    /// </summary>
    public ErgonomicNameSnapshotProxy(SymbolInfoFacet symbolInfoFacet, SymbolName symbol, bool isSnapshot)
    {
      this.mySymbolInfoFacet = symbolInfoFacet;
      this.mySymbol = symbol;
      this.myIsSnapshot = isSnapshot;

      initErgonomicName();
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
        // Turning snapshot on tries to copy and release straight away; turning it off reattaches a
        // source if one was released, so the getters follow it again.
        if (myIsSnapshot == value)
          return;

        myIsSnapshot = value;
        initErgonomicName();
        procSnapshotIfReady();
      }
    }

    /// <summary>
    /// Only snapshot mode reacts: a released source is fetched again and copied as soon as it
    /// reports status 0, giving fresh copies.
    /// </summary>
    public void Refresh()
    {
      if (myIsSnapshot)
      {
        initErgonomicName();
        procSnapshotIfReady();
      }
    }

    protected override void dispose()
    {
      // Raised first so the owning kit drops this proxy from its table while the inner source is
      // still attached.
      if (Disposing != null)
        Disposing(this, null);

      deinitErgonomicName();
    }

    public SymbolName Symbol
    {
      get
      {
        return mySymbol;
      }
    }

    public event EventHandler Disposing;

    public string ShortName
    {
      get
      {
        if (myErgonomicName != null)
          return myErgonomicName.ShortName;

        return myShortName;
      }
    }

    public string LongName
    {
      get
      {
        if (myErgonomicName != null)
          return myErgonomicName.LongName;

        return myLongName;
      }
    }

    public event ErgonomicNameChanged ErgonomicNameChanged;

    #endregion
    #region Properties and Methods

    private void OnErgonomicName_ErgonomicNameChanged(ErgonomicName n)
    {
      // The copy is taken before listeners are told, so they read the new names either from the
      // source or from the fresh copies.
      procSnapshotIfReady();

      if (ErgonomicNameChanged != null)
        ErgonomicNameChanged(this);
    }

    private void OnErgonomicName_StatusChangedEvent(StatusSource source)
    {
      procSnapshotIfReady();
      SetStatus(source.StatusCode, source.StatusDescription);
    }

    #endregion
    #region Implementation

    private void procSnapshotIfReady()
    {
      // Nothing is copied while the source reports a nonzero status, so partial names never
      // replace earlier copies.
      if (myIsSnapshot && isErgonomicNameReady())
      {
        myShortName = myErgonomicName.ShortName;
        myLongName = myErgonomicName.LongName;
        // The source stays attached until the posted call runs, so release does not happen inside
        // its own event dispatch.
        deinitErgonomicNameLater();
      }
    }

    private bool isErgonomicNameReady()
    {
      if (myErgonomicName == null)
        return false;

      if (myErgonomicName.StatusCode != 0)
        return false;

      return true;
    }

    #endregion
    #region Init / Deinit

    private void initErgonomicName()
    {
      if (myErgonomicName == null)
      {
        myErgonomicName = mySymbolInfoFacet.GetErgonomicNameFor(mySymbol);
        myErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnErgonomicName_ErgonomicNameChanged);
        myErgonomicName.StatusChangedEvent += new StatusChanged(OnErgonomicName_StatusChangedEvent);
      }
    }

    private void deinitErgonomicName()
    {
      if (myErgonomicName != null)
      {
        // Handlers are detached before the count is dropped, so a released source can no longer
        // call back into this proxy.
        myErgonomicName.ErgonomicNameChanged -= OnErgonomicName_ErgonomicNameChanged;
        myErgonomicName.StatusChangedEvent -= OnErgonomicName_StatusChangedEvent;

        myErgonomicName.DecrementRefCount();
        // Nulling the field makes a second posted release a no-op.
        myErgonomicName = null;
      }
    }

    private void deinitErgonomicNameLater()
    {
      MessageQueuePoster.Post(new VoidFunction(deinitErgonomicNameIfSnapshot));
    }

    private void deinitErgonomicNameIfSnapshot()
    {
      // If snapshot mode was switched off after the release was posted, the live source is kept.
      if (myIsSnapshot)
        deinitErgonomicName();
    }

    #endregion
  }
}
