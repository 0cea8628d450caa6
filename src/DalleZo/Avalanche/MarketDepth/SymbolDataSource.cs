/*
 * Presents one symbol's live record as formatted strings, numeric values and up/down indicators
 * for display. Initialize acquires the record, ergonomic name, format definition and time-zone
 * offset from the parent's Kit, subscribes to their changes and creates three timers. Dispose
 * unsubscribes and releases those reference counts, and Deinitialize lets Initialize run again
 * later. Record changes flow through OnFieldsChanged, which tracks the last, high and low, sets
 * the flash and new-high or new-low flags and raises FieldsChangedEvent. Each timer later clears
 * its flag and raises the event again so listeners redraw.
 */
using System;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.MarketDepth {

public class SymbolDataSource : IDisposable, StatusSource {
    
    public event SymbolNameChangedType SymbolNameChangedEvent;
    public event SymbolFieldsChangedType FieldsChangedEvent;
    public event StatusChanged StatusChangedEvent;
    
    private Record myRecord;
    private LiveFormatDef myFormatDef;
    private ErgonomicName myErgonomicName;
    private TimeZoneOffset myTimeZoneOffset;
    private SymbolName mySymbolName;
    private MDDataSource myParent;
    private CompositeStatus myStatus;
    private CommonTimer myFlashTimer;
    private CommonTimer myNewHighTimer;
    private CommonTimer myNewLowTimer;
    private bool myFlashing;
    private bool myIsNewHigh;
    private bool myIsNewLow;
    /// <summary>
    /// mySavedLast is the LAST seen at the latest change notification and myPrevLast is the one
    /// seen before it; LastChange compares the record's current LAST against myPrevLast.
    /// </summary>
    private Price myPrevLast = Price.UNDEFINED;
    private Price mySavedLast = Price.UNDEFINED;
    /// <summary>
    /// Both start as NaN, and any comparison with NaN is false, so the first high or low reported
    /// only seeds these values and never counts as new.
    /// </summary>
    private double myPrevHigh = double.NaN;
    private double myPrevLow = double.NaN;

    /// <summary>
    /// Set only by Initialize and cleared only by Deinitialize; Dispose alone leaves it true, so a
    /// later Initialize would return without acquiring anything again.
    /// </summary>
    private bool myInitialized;

    public SymbolDataSource(
        MDDataSource parent,
        string symbol) {
        myParent = parent;
        mySymbolName = new SymbolName(symbol);
    }

    /// <summary>
    /// Returns true at once when already initialized, so repeated calls neither acquire nor
    /// subscribe twice. The Kit is cast to SymbolInfoFacet and RecordFacet, and a Kit lacking
    /// either interface throws InvalidCastException.
    /// </summary>
    public bool Initialize() {
        if (myInitialized) {
            return true;
        }
        Param.NotNull(myParent, myParent.Kit);
        SymbolInfoFacet symbolInfo = (SymbolInfoFacet)myParent.Kit;
        RecordFacet recordFacet = (RecordFacet)myParent.Kit;
        myRecord = recordFacet.GetRecordFor(mySymbolName);
        myRecord.FieldsChangedEvent +=
            new FieldsChangedDelegate(OnFieldsChanged);
        myRecord.ReadField(StandardRecordFields.LAST);
        myErgonomicName = symbolInfo.GetErgonomicNameFor(mySymbolName);
        myErgonomicName.ErgonomicNameChanged +=
            new ErgonomicNameChanged(OnNameChanged);
        myFormatDef = symbolInfo.GetFormatDefFor(mySymbolName);
        myTimeZoneOffset = symbolInfo.GetTimeZoneOffsetFor(mySymbolName);
        myStatus = new CompositeStatus();
        // The composite combines the record, format definition and name statuses and backs
        // StatusCode, StatusDescription and StatusChangedEvent.
        myStatus.Add(myRecord, myFormatDef, myErgonomicName);
        myStatus.StatusChangedEvent +=
            new StatusChanged(OnStatusChanged);
        // Each timer has Circular set to false and is restarted on every qualifying update, so its
        // flag stays set until one full interval (250 for flash, 5000 for a new high or low)
        // passes with no further trigger.
        myFlashTimer = new CommonTimer(250, OnFlashTimerTick);
        myFlashTimer.Circular = false;
        myNewHighTimer = new CommonTimer(5000, OnNewHighTimerTick);
        myNewHighTimer.Circular = false;
        myNewLowTimer = new CommonTimer(5000, OnNewLowTimerTick);
        myNewLowTimer.Circular = false;
        myInitialized = true;
        return true;
    }

    /// <summary>
    /// Calling Dispose and then clearing the flag is what lets Initialize run again on the same
    /// object.
    /// </summary>
    public void Deinitialize() {
        if (myInitialized) {
            Dispose();
            myInitialized = false;
        }
    }

    /// <summary>
    /// Every resource is null-checked and then nulled, so a second call, or a call before
    /// Initialize, does nothing. Each handler is removed before its object's reference count is
    /// decremented, so this source gets no further callbacks from that object.
    /// </summary>
    public virtual void Dispose() {
        if (myStatus != null) {
            myStatus.StatusChangedEvent -=
                new StatusChanged(OnStatusChanged);
            myStatus = null;
        }
        if (myNewLowTimer != null) {
            myNewLowTimer.Stop();
            myNewLowTimer.Dispose();
            myNewLowTimer = null;
        }
        if (myNewHighTimer != null) {
            myNewHighTimer.Stop();
            myNewHighTimer.Dispose();
            myNewHighTimer = null;
        }
        if (myFlashTimer != null) {
            myFlashTimer.Stop();
            myFlashTimer.Dispose();
            myFlashTimer = null;
        }
        if (myRecord != null) {
            myRecord.FieldsChangedEvent -= 
                new FieldsChangedDelegate(OnFieldsChanged);
            myRecord.DecrementRefCount();
            myRecord = null;
        }
        if (myFormatDef != null) {
            myFormatDef.DecrementRefCount();
            myFormatDef = null;
        }
        if (myErgonomicName != null) {
            myErgonomicName.ErgonomicNameChanged -=
                new ErgonomicNameChanged(OnNameChanged);
            myErgonomicName.DecrementRefCount();
            myErgonomicName = null;
        }
        if (myTimeZoneOffset != null) {
            myTimeZoneOffset.DecrementRefCount();
            myTimeZoneOffset = null;
        }
    }

    /// <summary>
    /// Returns empty before Initialize or after Dispose. SYMBOL is answered from the name objects
    /// without reading the record, and it uses ShortName whatever the name's status, unlike
    /// ResolvedName. Other values come back empty when they are missing or while the format
    /// definition's status is not GOOD. Int32.MinValue and Int64.MinValue count as no value, so an
    /// int field holding -2147483648 shows as empty. Price and double values use the symbol's
    /// format, and DateTime values use the symbol's time-zone offset.
    /// </summary>
    public virtual string GetFieldString(RecordField fld) {
        if (myRecord == null) {
            return "";
        }
        if (fld == StandardRecordFields.SYMBOL) {
            if (myErgonomicName != null) {
                return myErgonomicName.ShortName;
            } else {
                return mySymbolName.ToString();
            }
        }
        object val = myRecord.ReadField(fld);
        if (val == null || myFormatDef.StatusCode != StatusCode.GOOD) {
            return "";
        }
        if (fld.FieldType == typeof(Price)) {
            return myFormatDef.FormatDef.Format((Price)val);
        } else if (fld.FieldType == typeof(double)) {
            return myFormatDef.FormatDef.Format((double)val);
        } else if (fld.FieldType == typeof(DateTime)) {
            return TimeDisplay.Format((DateTime)val, myTimeZoneOffset);            
        } else if (fld.FieldType == typeof(int)) {
            int intVal = (int)val;
            if (intVal == Int32.MinValue) {
                return "";
            }
            return intVal.ToString();
        } else if (fld.FieldType == typeof(long)) {
            long longVal = (long)val;
            if (longVal == Int64.MinValue) {
                return "";
            }
            return longVal.ToString();
        } else {
            return val.ToString();
        }
    }

    public string FormatPrice(Price p) {
        return myFormatDef.FormatDef.Format(p);
    }

    public string FormatTime(DateTime t) {
        return TimeDisplay.Format(t, myTimeZoneOffset);
    }

    /// <summary>
    /// Returns the longest suffix GetFieldSuffix can produce for the field: LAST can carry both the
    /// settle and fast-market marks, giving "sf", and VOLUME can only carry "E".
    /// </summary>
    public static string GetMaxSuffixForAField(RecordField fld) {
        if (fld == StandardRecordFields.LAST) {
            return "sf";
        } else if (fld == StandardRecordFields.VOLUME) {
            return "E";
        } else {
            return "";
        }
    }

    public string GetFieldSuffix(RecordField fld) {
        if (fld == StandardRecordFields.LAST) {
            return GetLastSuffix();
        } else if (fld == StandardRecordFields.VOLUME) {
            return GetVolumeSuffix();
        } else {
            return "";
        }
    }    

    /// <summary>
    /// Empty unless LAST is defined. Otherwise it adds "s" when IS_SETTLE is true and then "f" when
    /// IS_FAST_MARKET is true, so both flags give "sf". A flag that is missing or is not a bool
    /// adds nothing.
    /// </summary>
    private string GetLastSuffix() {
        string result = "";

        if (myRecord == null) {
            return "";
        }
        Price lastVal = (Price)myRecord.ReadField(StandardRecordFields.LAST);
        if (!Value.IsDefined(lastVal)) {
            return "";
        }
        object isSettle = myRecord.ReadField(StandardRecordFields.IS_SETTLE);
        object isFastMarket =
            myRecord.ReadField(StandardRecordFields.IS_FAST_MARKET);
        if (isSettle is bool && (bool)isSettle) {
            result += "s";
        }
        if (isFastMarket is bool && (bool)isFastMarket) {
            result += "f";
        }
        return result;
    }

    /// <summary>
    /// Returns "E" only when LAST and VOLUME are both defined and IS_ESTIMATED_VOLUME is true;
    /// otherwise it returns empty.
    /// </summary>
    private string GetVolumeSuffix() {
        if (myRecord == null) {
            return "";
        }
        Price lastVal = (Price)myRecord.ReadField(StandardRecordFields.LAST);
        if (!Value.IsDefined(lastVal)) {
            return "";
        }
        int vl = (int)myRecord.ReadField(
            StandardRecordFields.VOLUME);
        if (!Value.IsDefined(vl)) {
            return "";
        }
        object isEstimated = myRecord.ReadField(
            StandardRecordFields.IS_ESTIMATED_VOLUME);
        if (isEstimated is bool && (bool)isEstimated) {
            return "E";
        }
        return "";
    }

    /// <summary>
    /// A null field gives NaN, as does any field whose type is not Price or double. Unlike
    /// GetFieldString, it reads myRecord without a null check, so it must only be called after
    /// Initialize and before Dispose.
    /// </summary>
    public virtual double GetFieldValue(RecordField fld) {
        if (fld == null) {
            return double.NaN;
        }
        object val = myRecord.ReadField(fld);
        if (fld.FieldType == typeof(Price)) {
            return (double)(Price)val;
        } else if (fld.FieldType == typeof(double)) {
            return (double)val;
        } else {
            return double.NaN;
        }
    }

    public string ErgonomicName {
        get {
            if (myErgonomicName != null &&
                myErgonomicName.StatusCode == StatusCode.GOOD) {
                return myErgonomicName.LongName;
            } else {
                return mySymbolName.ToString();
            }
        }
    }

    /// <summary>
    /// An empty result means the name has not reached GOOD status; ErgonomicName falls back to the
    /// raw symbol in that case instead.
    /// </summary>
    public string ResolvedName {
        get {
            if (myErgonomicName != null &&
                myErgonomicName.StatusCode == StatusCode.GOOD) {
                return myErgonomicName.ShortName;
            } else {
                return "";
            }
        }
    }

    public string SymbolName {
        get {
            return mySymbolName.ToString();
        }
    }

    /// <summary>
    /// Adds a reference to the returned object, so the caller must call DecrementRefCount on it
    /// when done; returns null before Initialize.
    /// </summary>
    public LiveFormatDef GetFormatDef() {
        if (myFormatDef != null) {
            myFormatDef.IncrementRefCount();
        }
        return myFormatDef;
    }

    /// <summary>
    /// Reads the composite built in Initialize, so it throws NullReferenceException before
    /// Initialize or after Dispose.
    /// </summary>
    public StatusCode StatusCode {
        get {
            return myStatus.StatusCode;
        }
    }

    public StatusDescription StatusDescription {
        get {
            return myStatus.StatusDescription;
        }
    }

    public bool Flashing {
        get {
            return myFlashing;
        }
    }

    public bool IsNewHigh {
        get {
            return myIsNewHigh;
        }
    }

    public bool IsNewLow {
        get {
            return myIsNewLow;
        }
    }

    /// <summary>
    /// Returns false before Initialize; otherwise it expects IS_BIDASKLESSCURRENT to hold a bool.
    /// </summary>
    public bool IsLessRecentBidAsk {
        get {
            if (myRecord == null) {
                return false;
            }
            return (bool)myRecord.ReadField(
                StandardRecordFields.IS_BIDASKLESSCURRENT);
        }
    }

    /// <summary>
    /// Gives the direction of the current LAST against the value recorded one notification earlier,
    /// and Zero when either is undefined or they are equal. For example, LAST reported as 10.00 and
    /// then 10.25 leaves myPrevLast at 10.00, so the result is Up.
    /// </summary>
    public PriceDirection LastChange {
        get {
            if (myRecord == null) {
                return PriceDirection.Zero;
            }
            Price lastVal = (Price)myRecord.ReadField(
                StandardRecordFields.LAST);
            Price prevVal = myPrevLast;
            if (lastVal == Price.UNDEFINED ||
                prevVal == Price.UNDEFINED) {
                return PriceDirection.Zero;
            }
            double lastDbl = (double)lastVal;
            double prevDbl = (double)prevVal;
            if (lastDbl == prevDbl) {
                return PriceDirection.Zero;
            } else if (lastDbl > prevDbl) {
                return PriceDirection.Up;
            } else {
                return PriceDirection.Down;
            }
        }
    }

    /// <summary>
    /// Follows the sign of NET_CHANGE; an undefined value and an exact zero both give Zero.
    /// </summary>
    public PriceDirection NetChange {
        get {
            if (myRecord == null) {
                return PriceDirection.Zero;
            }
            Price netChg = (Price)myRecord.ReadField(
                StandardRecordFields.NET_CHANGE);
            if (netChg == Price.UNDEFINED) {
                return PriceDirection.Zero;
            } else if ((double)netChg == 0.0) {
                return PriceDirection.Zero;
            } else if ((double)netChg > 0.0) {
                return PriceDirection.Up;
            } else {
                return PriceDirection.Down;
            }
        }
    }

    /// <summary>
    /// A new high takes precedence when both flags are set.
    /// </summary>
    public PriceDirection NewHLDirection {
        get {
            if (myIsNewHigh) {
                return PriceDirection.Up;
            } else if (myIsNewLow) {
                return PriceDirection.Down;
            } else {
                return PriceDirection.Zero;
            }
        }
    }

    protected virtual void OnNameChanged(ErgonomicName ename) {
        if (SymbolNameChangedEvent != null) {
            SymbolNameChangedEvent(this);
        }
    }

    /// <summary>
    /// All tracking sits inside the subscriber check, so with no FieldsChangedEvent listener the
    /// previous last, high and low are not updated and no flag is set. Values are read from the
    /// record when the notification is handled, not carried in the notification itself.
    /// </summary>
    protected virtual void OnFieldsChanged(
        Record record,
        RecordField[] changedFields) {
        if (FieldsChangedEvent != null) {
            bool lastChanged = false;
            bool newHigh = false;
            bool newLow = false;
            foreach (RecordField fld in changedFields) {
                if (fld == StandardRecordFields.LAST) {
                    // Shifting the saved value into the previous one before reading keeps a
                    // two-step history. lastChanged needs both values defined but does not compare
                    // them, so a trade at an unchanged price still flashes.
                    myPrevLast = mySavedLast;
                    mySavedLast =
                        (Price)myRecord.ReadField(
                            StandardRecordFields.LAST);
                    if (mySavedLast != Price.UNDEFINED &&
                        myPrevLast != Price.UNDEFINED) {
                        lastChanged = true;
                    }
                } else if (fld == StandardRecordFields.HIGH) {
                    double curHigh =
                        (double)(Price)myRecord.ReadField(
                            StandardRecordFields.HIGH);
                    // With myPrevHigh at 50, a high of 51 marks a new high and becomes the new
                    // reference; a NaN high is neither a new high nor stored.
                    if (curHigh > myPrevHigh) {
                        newHigh = true;
                    }
                    if (!Double.IsNaN(curHigh)) {
                        myPrevHigh = curHigh;
                    }
                } else if (fld == StandardRecordFields.LOW) {
                    double curLow =
                        (double)(Price)myRecord.ReadField(
                            StandardRecordFields.LOW);
                    // Mirrors the high check: a low below the stored low marks a new low.
                    if (curLow < myPrevLow) {
                        newLow = true;
                    }
                    if (!Double.IsNaN(curLow)) {
                        myPrevLow = curLow;
                    }
                }
            }
            // Flags are set once per batch, after the loop, and each Restart begins the interval
            // again, so frequent updates keep a flag set longer.
            if (lastChanged) {
                myFlashing = true;
                myFlashTimer.Restart();
            }
            if (newHigh) {
                myIsNewHigh = true;
                myNewHighTimer.Restart();
            }
            if (newLow) {
                myIsNewLow = true;
                myNewLowTimer.Restart();
            }

            // Raises one notification per batch, after the flags are updated, so listeners read
            // the new Flashing, IsNewHigh and IsNewLow values.
            FieldsChangedEvent(this);
        }
    }

    /// <summary>
    /// Forwards composite status changes with this source, not the composite, as the sender.
    /// </summary>
    private void OnStatusChanged(StatusSource source) {
        if (StatusChangedEvent != null) {
            StatusChangedEvent(this);
        }
    }

    /// <summary>
    /// Raises FieldsChangedEvent after clearing the flag so listeners see Flashing turn false
    /// without waiting for a record change; the high and low tick handlers below do the same for
    /// their flags.
    /// </summary>
    private void OnFlashTimerTick(object sender, EventArgs e) {
        myFlashing = false;
        if (FieldsChangedEvent != null) {
            FieldsChangedEvent(this);
        }
    }

    private void OnNewHighTimerTick(object sender, EventArgs e) {
        myIsNewHigh = false;
        if (FieldsChangedEvent != null) {
            FieldsChangedEvent(this);
        }
    }

    private void OnNewLowTimerTick(object sender, EventArgs e) {
        myIsNewLow = false;
        if (FieldsChangedEvent != null) {
            FieldsChangedEvent(this);
        }
    }
}
}
