/*
 * Wraps one symbol's live record, display name, format definition and time-zone offset, all taken
 * from the parent's kit, and turns them into formatted strings, numeric values and price-direction
 * flags. Several members rely on Initialize having run, since it acquires these objects,
 * subscribes to their change events and creates three timers. When the record's fields change, the
 * previous last, high and low are tracked, the flashing, new-high or new-low flags are set, their
 * timers are restarted, and then FieldsChangedEvent is raised. Each timer tick clears its flag and
 * raises the event again. Dispose unsubscribes, stops the timers and decrements the reference
 * counts of the acquired objects; Deinitialize goes through Dispose so that Initialize can run
 * again.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.OptionBoard {
    public delegate void SymbolNameChangedType(SymbolDataSource dataSource);
    public delegate void SymbolFieldsChangedType(SymbolDataSource dataSource);

    public class SymbolDataSource : IDisposable, StatusSource {
        public event SymbolNameChangedType SymbolNameChangedEvent;
        public event SymbolFieldsChangedType FieldsChangedEvent;
        public event StatusChanged StatusChangedEvent;
        private RecordSuite.Record myRecord;
        private LiveFormatDef myFormatDef;
        private ErgonomicName myErgonomicName;
        private TimeZoneOffset myTimeZoneOffset;
        private SymbolName mySymbolName;
        private OBDataSource myParent;
        private CompositeStatus myStatus;
        private CommonTimer myFlashTimer;
        private CommonTimer myNewHighTimer;
        private CommonTimer myNewLowTimer;
        private bool myFlashing;
        private bool myIsNewHigh;
        private bool myIsNewLow;
        /// <summary>
        /// mySavedLast holds the most recently read LAST and myPrevLast holds the one before it;
        /// LastChange compares the record's current LAST against myPrevLast.
        /// </summary>
        private Price myPrevLast = Price.UNDEFINED;
        private Price mySavedLast = Price.UNDEFINED;
        /// <summary>
        /// These start as NaN so the first HIGH or LOW update never counts as a new high or low:
        /// any comparison with NaN is false, so 12.5 &gt; NaN is false and 12.5 is simply stored.
        /// </summary>
        private double myPrevHigh = double.NaN;
        private double myPrevLow = double.NaN;
        private bool myInitialized;

        /// <summary>
        /// Only stores the parent and builds the symbol name; every live resource is acquired later
        /// by Initialize.
        /// </summary>
        public SymbolDataSource(OBDataSource parent, string symbol) {
            myParent = parent;
            mySymbolName = new SymbolName(symbol);
        }

        /// <summary>
        /// Returns at once when already initialized; every path that completes returns true, so the
        /// result never signals failure.
        /// </summary>
        public bool Initialize() {
            if(myInitialized) {
                return true;
            }

            Param.NotNull(myParent, myParent.Kit);

            // The parent's Kit is cast to both facets, so it must implement SymbolInfoFacet and
            // RecordFacet, or the cast throws InvalidCastException.
            SymbolInfoFacet sif = (SymbolInfoFacet)myParent.Kit;
            RecordFacet rf = (RecordFacet)myParent.Kit;

            // Each object obtained from the facets here is released with DecrementRefCount in
            // Dispose.
            myRecord = rf.GetRecordFor(mySymbolName);
            myRecord.FieldsChangedEvent += OnFieldsChanged;
            myErgonomicName = sif.GetErgonomicNameFor(mySymbolName);
            myErgonomicName.ErgonomicNameChanged += OnNameChanged;
            myFormatDef = sif.GetFormatDefFor(mySymbolName);
            myTimeZoneOffset = sif.GetTimeZoneOffsetFor(mySymbolName);
            // StatusCode and StatusDescription read from this composite, which is built from the
            // record, the format definition and the ergonomic name.
            myStatus = new CompositeStatus();
            myStatus.Add(myRecord, myFormatDef, myErgonomicName);
            myStatus.StatusChangedEvent += OnStatusChanged;

            // OnFieldsChanged restarts these timers; each tick handler clears its own flag. The
            // delays are 250 for the flash and 5000 for the new-high and new-low markers, and
            // Circular is set to false on all three.
            myFlashTimer = new CommonTimer(250, OnFlashTimerTick);
            myFlashTimer.Circular = false;
            myNewHighTimer = new CommonTimer(5000, OnNewHighTimerTick);
            myNewHighTimer.Circular = false;
            myNewLowTimer = new CommonTimer(5000, OnNewLowTimerTick);
            myNewLowTimer.Circular = false;

            // Queues an OnStatusChanged call for this instance, so StatusChangedEvent is raised
            // once without waiting for a source to change.
            MessageQueuePoster.Post(new StatusChanged(OnStatusChanged), new object[] { this });

            myInitialized = true;
            return true;
        }

        /// <summary>
        /// Does nothing when not initialized. Otherwise it disposes and clears the flag, so a later
        /// Initialize acquires fresh resources.
        /// </summary>
        public void Deinitialize() {
            if(!myInitialized) {
                return;
            }

            Dispose();
           
            myInitialized = false;
        }

        public bool IsInitialized { get { return myInitialized; } }

        /// <summary>
        /// Every field is null-checked and then set to null after release, so a second call finds
        /// nothing left to release. The timers are stopped before the data objects are let go.
        /// </summary>
        public virtual void Dispose() {
            if(myStatus != null) {
                myStatus.StatusChangedEvent -= OnStatusChanged;
                myStatus = null;
            }
            if(myNewLowTimer != null) {
                myNewLowTimer.Stop();
                myNewLowTimer.Dispose();
                myNewLowTimer = null;
            }
            if(myNewHighTimer != null) {
                myNewHighTimer.Stop();
                myNewHighTimer.Dispose();
                myNewHighTimer = null;
            }
            if(myFlashTimer != null) {
                myFlashTimer.Stop();
                myFlashTimer.Dispose();
                myFlashTimer = null;
            }

            // The handler is removed before the reference is dropped, so OnFieldsChanged is no
            // longer reached through this record.
            if(myRecord != null) {
                myRecord.FieldsChangedEvent -= OnFieldsChanged;
                myRecord.DecrementRefCount();
                myRecord = null;
            }
            if(myFormatDef != null) {
                myFormatDef.DecrementRefCount();
                myFormatDef = null;
            }
            if(myErgonomicName != null) {
                myErgonomicName.ErgonomicNameChanged -= OnNameChanged;
                myErgonomicName.DecrementRefCount();
                myErgonomicName = null;
            }
            if(myTimeZoneOffset != null) {
                myTimeZoneOffset.DecrementRefCount();
                myTimeZoneOffset = null;
            }
        }

        /// <summary>
        /// Returns an empty string before initialization or after disposal. SYMBOL is answered from
        /// the ergonomic short name, falling back to the raw symbol. Other fields are formatted by
        /// type: Price and double through the format definition, DateTime with the time-zone
        /// offset, and int and long as plain numbers.
        /// </summary>
        public virtual String GetFieldString(RecordField fld) {
            if(myRecord == null) {
                return "";
            }

            if(fld == StandardRecordFields.SYMBOL) {
                if(myErgonomicName != null) {
                    return myErgonomicName.ShortName;
                }
                return mySymbolName.ToString();
            }
              
            Object x = myRecord.ReadField(fld);
            // Blank when the field holds no value or the format definition's status is not OK.
            if(x == null || myFormatDef.StatusCode != StatusCode.OK) {
                return "";
            }

            if(fld.FieldType == typeof(Price)) {
                return myFormatDef.FormatDef.Format((Price)x);
            } else if(fld.FieldType == typeof(double)) {
                return myFormatDef.FormatDef.Format((double)x);
            } else if(fld.FieldType == typeof(DateTime)) {
                return TimeDisplay.Format((DateTime)x, myTimeZoneOffset);
            } else if(fld.FieldType == typeof(int)) {
                int i = (int)x;
                // The minimum value of the type is shown as blank, so -2147483648 gives "" here,
                // and the same holds for Int64.MinValue below.
                if(i == Int32.MinValue) {
                    return "";
                }
                return i.ToString();
            } else if(fld.FieldType == typeof(long)) {
                long l = (long)x;
                if(l == Int64.MinValue) {
                    return "";
                }
                return l.ToString();
            }
            return x.ToString();
        }

        /// <summary>
        /// Gives, for a field, the longest suffix GetFieldSuffix can return: LAST can carry both s
        /// and f, VOLUME only E, and any other field has none.
        /// </summary>
        public static String GetMaxSuffixForAField(RecordField fld) {
            if(fld == StandardRecordFields.LAST) {
                return "sf";
            }
            if(fld == StandardRecordFields.VOLUME) {
                return "E";
            }

            return "";
        }
       
        public String GetFieldSuffix(RecordField fld) {
            if(fld == StandardRecordFields.LAST) {
                return GetLastSuffix();
            }
            if(fld == StandardRecordFields.VOLUME) {
                return GetVolumeSuffix();
            }

            return "";
        }

        /// <summary>
        /// Appends s when IS_SETTLE is true and then f when IS_FAST_MARKET is true, so both true
        /// gives "sf". Nothing is appended while LAST is undefined, and flags that are missing or
        /// not bool count as false.
        /// </summary>
        private String GetLastSuffix() {
            String suffix = "";
            if(myRecord == null) {
                return "";
            }
            Price last = (Price)myRecord.ReadField(StandardRecordFields.LAST);
            if(!Value.IsDefined(last)) {
                return "";
            }
            Object x = myRecord.ReadField(StandardRecordFields.IS_SETTLE);
            Object y = myRecord.ReadField(StandardRecordFields.IS_FAST_MARKET);
            if(x is bool && (bool)x) {
                suffix += "s";
            }
            if(y is bool && (bool)y) {
                suffix += "f";
            }
            return suffix;
        }

        /// <summary>
        /// Gives E only when LAST and VOLUME are both defined and IS_ESTIMATED_VOLUME holds true.
        /// </summary>
        private String GetVolumeSuffix() {
            if(myRecord == null) {
                return "";
            }
            Price last = (Price)myRecord.ReadField(StandardRecordFields.LAST);
            if(!Value.IsDefined(last)) {
                return "";
            }
            long vol = (long)myRecord.ReadField(StandardRecordFields.VOLUME);
            if(!Value.IsDefined(vol)) {
                return "";
            }
            Object x = myRecord.ReadField(StandardRecordFields.IS_ESTIMATED_VOLUME);
            if(x is bool && (bool)x) {
                return "E";
            }
            return "";
        }

        /// <summary>
        /// Returns NaN for a null field, or for a field whose type is neither Price nor double.
        /// Price values go through Price's conversion to double.
        /// </summary>
        public virtual double GetFieldValue(RecordField fld) {
            if(fld == null) {
                return double.NaN;
            }
            Object x = myRecord.ReadField(fld);
            if(fld.FieldType == typeof(Price)) {
                return (double)(Price)x;
            } else if(fld.FieldType == typeof(double)) {
                return (double)x;
            }

            return double.NaN;
        }

        /// <summary>
        /// Uses the long name only when the ergonomic name's status is OK, and the raw symbol
        /// otherwise. The SYMBOL branch of GetFieldString uses ShortName without this status check.
        /// </summary>
        public string ErgonomicName {
            get {
                if(myErgonomicName != null && myErgonomicName.StatusCode == StatusCode.OK) {
                    return myErgonomicName.LongName;
                }
                return mySymbolName.ToString();
            }
        }

        public String SymbolName {
            get { return mySymbolName.ToString(); }
        }

        /// <summary>
        /// Increments the reference count before returning, so the caller holds a reference it must
        /// decrement. Returns null before Initialize.
        /// </summary>
        public LiveFormatDef GetFormatDef() {
            if(myFormatDef != null) {
                myFormatDef.IncrementRefCount();
            }
            return myFormatDef;
        }

        /// <summary>
        /// Requires an initialized instance, because myStatus is null before Initialize and after
        /// Dispose.
        /// </summary>
        public StatusCode StatusCode {
            get { return myStatus.StatusCode; }
        }
        public StatusDescription StatusDescription {
            get { return myStatus.StatusDescription; }
        }

        public bool Flashing { get { return myFlashing; } }
        public bool IsNewHigh { get { return myIsNewHigh; } }
        public bool IsNewLow { get { return myIsNewLow; } }
        /// <summary>
        /// True only when the record's IS_BIDASKLESSCURRENT field holds true; a missing or non-bool
        /// value gives false.
        /// </summary>
        public bool IsLessRecentBidAsk {
            get {
                if(myRecord == null) {
                    return false;
                }
                Object x = myRecord.ReadField(StandardRecordFields.IS_BIDASKLESSCURRENT);
                return x is bool && (bool)x;
            }
        }

        /// <summary>
        /// Compares the record's current LAST with myPrevLast, the value before the latest LAST
        /// update. The result is Zero when either value is undefined or the two are equal; for
        /// example, a previous 10.25 and a current 10.50 give Up.
        /// </summary>
        public PriceDirection LastChange {
            get {
                if(myRecord == null) {
                    return PriceDirection.Zero;
                }
                Price l = (Price)myRecord.ReadField(StandardRecordFields.LAST);
                Price p = myPrevLast;
                if((l == Price.UNDEFINED) || (p == Price.UNDEFINED)) {
                    return PriceDirection.Zero;
                }
                Double lv = (double)l;
                Double pv = (double)p;
                if(lv == pv) {
                    return PriceDirection.Zero;
                } else if(lv > pv) {
                    return PriceDirection.Up;
                }
                return PriceDirection.Down;
            }
        }

        /// <summary>
        /// Follows the sign of NET_CHANGE: positive gives Up, negative gives Down, and zero or
        /// undefined gives Zero.
        /// </summary>
        public PriceDirection NetChange {
            get {
                if(myRecord == null) {
                    return PriceDirection.Zero;
                }
                Price nc = (Price)myRecord.ReadField(StandardRecordFields.NET_CHANGE);
                if(nc == Price.UNDEFINED) {
                    return PriceDirection.Zero;
                }
                Double x = (double)nc;
                if(x == 0) {
                    return PriceDirection.Zero;
                } else if(x > 0) {
                    return PriceDirection.Up;
                }
                return PriceDirection.Down;
            }
        }

        /// <summary>
        /// When both flags are set, the new high takes precedence and Up is returned.
        /// </summary>
        public PriceDirection NewHLDirection {
            get {
                if(myIsNewHigh) {
                    return PriceDirection.Up;
                }
                if(myIsNewLow) {
                    return PriceDirection.Down;
                }
                return PriceDirection.Zero;
            }
        }

        /// <summary>
        /// Reached through the ergonomic name's change event. Subclasses may override it and
        /// replace the SymbolNameChangedEvent notification.
        /// </summary>
        protected virtual void OnNameChanged(ErgonomicName ename) {
            if(SymbolNameChangedEvent != null) {
                SymbolNameChangedEvent(this);
            }
        }

        /// <summary>
        /// Tracking runs only while FieldsChangedEvent has a subscriber. Updates that arrive with
        /// none leave myPrevLast, mySavedLast, myPrevHigh and myPrevLow unchanged.
        /// </summary>
        protected virtual void OnFieldsChanged(RecordSuite.Record record, RecordField[] changedFields) {
            if(FieldsChangedEvent != null) {
                Boolean lastFlashTime = false;
                Boolean newHighTime = false;
                Boolean newLowTime = false;
                foreach(RecordField rf in changedFields) {
                    if(rf == StandardRecordFields.LAST) {
                        // The saved last is shifted into myPrevLast before the new one is read.
                        // The flash starts only when both the old and new values are defined, so
                        // the first defined LAST does not flash.
                        myPrevLast = mySavedLast;
                        mySavedLast = (Price)myRecord.ReadField(StandardRecordFields.LAST);
                        if((mySavedLast != Price.UNDEFINED) && (myPrevLast != Price.UNDEFINED)) {
                            lastFlashTime = true;
                        }
                    } else if(rf == StandardRecordFields.HIGH) {
                        // A high above the stored one flags a new high, as stored 12.5 and new
                        // 12.75 do. A NaN high never flags and is not stored, so the previous high
                        // is kept.
                        double h = (double)(Price)myRecord.ReadField(StandardRecordFields.HIGH);
                        if(h > myPrevHigh) {
                            newHighTime = true;
                        }
                        if(!double.IsNaN(h)) {
                            myPrevHigh = h;
                        }
                    } else if(rf == StandardRecordFields.LOW) {
                        // Mirrors the high logic: a defined low below the stored low flags a new
                        // low, and NaN is not stored.
                        double l = (double)(Price)myRecord.ReadField(StandardRecordFields.LOW);
                        if(l < myPrevLow) {
                            newLowTime = true;
                        }
                        if(!double.IsNaN(l)) {
                            myPrevLow = l;
                        }
                    }
                }
                // The timers are restarted after the loop, so a batch that changes several fields
                // restarts each timer at most once.
                if(lastFlashTime) {
                    myFlashing = true;
                    myFlashTimer.Restart();
                }
                if(newHighTime) {
                    myIsNewHigh = true;
                    myNewHighTimer.Restart();
                }
                if(newLowTime) {
                    myIsNewLow = true;
                    myNewLowTimer.Restart();
                }
                // Raised on every notification, even when no flag changed, so each field update
                // reaches subscribers.
                FieldsChangedEvent(this);
            }
        }

        /// <summary>
        /// Forwards a status change from the composite and reports this data source as the sender.
        /// </summary>
        private void OnStatusChanged(StatusSource source) {
            if(StatusChangedEvent != null) {
                StatusChangedEvent(this);
            }
        }

        /// <summary>
        /// Each tick handler clears its own flag and raises FieldsChangedEvent, so subscribers see
        /// the highlight end.
        /// </summary>
        private void OnFlashTimerTick(Object sender, EventArgs e) {
            myFlashing = false;
            if(FieldsChangedEvent != null) {
                FieldsChangedEvent(this);
            }
        }

        private void OnNewHighTimerTick(Object sender, EventArgs e) {
            myIsNewHigh = false;
            if(FieldsChangedEvent != null) {
                FieldsChangedEvent(this);
            }
        }

        private void OnNewLowTimerTick(Object sender, EventArgs e) {
            myIsNewLow = false;
            if(FieldsChangedEvent != null) {
                FieldsChangedEvent(this);
            }
        }
    }
}
