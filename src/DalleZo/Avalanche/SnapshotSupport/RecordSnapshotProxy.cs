/*
 * Wraps the Record for one symbol, obtained from either a RecordFacet or a GetRecordForDelegate,
 * and forwards its fields, field changes and status. Unlike the name, format and time zone
 * proxies, it keeps no copied values. The snapshot flag is passed to the source when the inner
 * record is requested, and changing the flag or calling Refresh discards the inner record and
 * requests a new one. In snapshot mode LAST is read right after each acquisition.
 * InnerRecordInitialized and InnerRecordDeinitializing are raised around every swap so that
 * listeners can follow the replaced InnerRecord.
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
  /// RecordSnapshotProxy - derives from RefCountedStatusSource, implements Record
  /// </summary>
  public class RecordSnapshotProxy : RefCountedStatusSource, Record
  {
    #region Private Variables

    /// <summary>
    /// Each constructor sets exactly one of these two sources and leaves the other null; initRecord
    /// prefers the facet.
    /// </summary>
    private RecordFacet myRecordFacet;
    private GetRecordForDelegate myGetRecordForDelegate;
    private SymbolName mySymbol;
    private bool myIsSnapshot;

    /// <summary>
    /// Replaced on every mode switch or Refresh, so callers holding InnerRecord directly must watch
    /// the two events below.
    /// </summary>
    private Record myRecord;

    #endregion

    #region Contruction and Destruction

    /// <summary>
    /// The inner record is requested with this snapshot flag straight away, so the proxy is usable
    /// as soon as it is built.
    /// </summary>
    public RecordSnapshotProxy(RecordFacet recordFacet, SymbolName symbol, bool isSnapshot)
    {
      this.myRecordFacet = recordFacet;
      this.myGetRecordForDelegate = null;
      this.mySymbol = symbol;
      this.myIsSnapshot = isSnapshot;

      initRecord();
    }

    public RecordSnapshotProxy(GetRecordForDelegate getRecordForDelegate, SymbolName symbol, bool isSnapshot)
    {
      this.myRecordFacet = null;
      this.myGetRecordForDelegate = getRecordForDelegate;
      this.mySymbol = symbol;
      this.myIsSnapshot = isSnapshot;

      initRecord();
    }

    protected override void dispose()
    {
      // Raised before the inner record is released, so the owning kit can drop this proxy from its
      // table first.
      if (Disposing != null)
        Disposing(this, null);

      deinitRecord();
    }

    #endregion
    #region Public Interface

    public SymbolName Symbol
    {
      get
      {
        return mySymbol;
      }
    }

    public event EventHandler Disposing;

    public Record InnerRecord
    {
      get
      {
        return myRecord;
      }
    }

    public event EventHandler InnerRecordInitialized;

    public event EventHandler InnerRecordDeinitializing;

    public RecordField[] GetFields()
    {
      if (myRecord != null)
        return myRecord.GetFields();

      // Without an inner record an empty array is returned, not null.
      return new RecordField[0];
    }

    public object ReadField(RecordField field)
    {
      if (myRecord != null)
        return myRecord.ReadField(field);

      // Without an inner record the value is the undefined value for the field's type, not null.
      return Value.GetUndefinedFor(field.FieldType);
    }

    public event FieldsChangedDelegate FieldsChangedEvent;

    public bool Initialized
    {
      get
      {
        // Reports false while no inner record is attached, as well as while the attached one is
        // not yet initialized.
        return (myRecord != null) && (myRecord.Initialized);
      }
    }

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

        myIsSnapshot = value;
        // The old record was fetched with the old flag, so it is released and a new one is
        // requested with the new flag.
        deinitRecord();
        initRecord();

        if (myIsSnapshot)
        {
          // For Snapshots, need to subscribe in order to get values and track LAST_TIME (New Value arrival time)
          myRecord.ReadField(StandardRecordFields.LAST);
        }
      }
    }

    /// <summary>
    /// Refreshing means dropping the snapshot record and fetching a new one, with the same LAST
    /// read that initRecord already performs.
    /// </summary>
    public void Refresh()
    {
      if (myIsSnapshot)
      {
        deinitRecord();
        initRecord();
        myRecord.ReadField(StandardRecordFields.LAST);
      }
    }

    #endregion
    #region Properties and Methods

    private void OnRecord_FieldsChangedEvent(Record record, RecordField[] changedFields)
    {
      // The sender is replaced by this proxy so that subscribers see the object they asked for.
      if (FieldsChangedEvent != null)
        FieldsChangedEvent(this, changedFields);
    }

    private void OnRecord_StatusChangedEvent(StatusSource source)
    {
      SetStatus(source.StatusCode, source.StatusDescription);
    }

    #endregion
    #region Init / Deinit

    private void initRecord()
    {
      if (myRecord == null)
      {
        // The snapshot flag goes to the source with the request; this proxy keeps no copies of its
        // own.
        if (myRecordFacet != null)
          myRecord = myRecordFacet.GetRecordFor(mySymbol, myIsSnapshot);
        else if (myGetRecordForDelegate != null)
          myRecord = myGetRecordForDelegate(mySymbol, myIsSnapshot);

        myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnRecord_FieldsChangedEvent);
        myRecord.StatusChangedEvent += new StatusChanged(OnRecord_StatusChangedEvent);

        if (myIsSnapshot)
        {
          // For Snapshots, need to subscribe in order to get values and track LAST_TIME (New Value arrival time)
          myRecord.ReadField(StandardRecordFields.LAST);
        }

        // Copies the current status once, since the status event only reports later changes.
        SetStatus(myRecord.StatusCode, myRecord.StatusDescription);

        if (InnerRecordInitialized != null)
          InnerRecordInitialized(this, null);
      }
    }

    private void deinitRecord()
    {
      if (myRecord != null)
      {
        // Raised while InnerRecord still returns the old record and before its handlers are
        // removed.
        if (InnerRecordDeinitializing != null)
          InnerRecordDeinitializing(this, null);

        myRecord.FieldsChangedEvent -= OnRecord_FieldsChangedEvent;
        myRecord.StatusChangedEvent -= OnRecord_StatusChangedEvent;

        // Handlers are detached first, so the released record cannot call back; the null field
        // makes repeat calls no-ops.
        myRecord.DecrementRefCount();
        myRecord = null;
      }
    }

    private void deinitRecordLater()
    {
      MessageQueuePoster.Post(new VoidFunction(deinitRecord));
    }

    #endregion
  }
}
