/*
 * Wraps a RecordSnapshotProxy and presents its inner record's short and long names as an
 * ErgonomicName. Name-change events from the inner record are raised again with this wrapper as
 * the source. The record's status is copied into this object, and each status change that ends at
 * Ok is also reported as a name change. The second class serves symbols that have no record: it
 * returns the given symbol name for both names, starts in Ok and never raises its event.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.SnapshotSupport;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.ESignalKitSuite {
    /// <summary>
    /// Ergonomic name
    /// </summary>
    internal class ESignalErgonomicName : RefCountedStatusSource, ErgonomicName {

        /// <summary>
        /// The caller hands over one reference on the proxy, because dispose calls
        /// DecrementRefCount on it.
        /// </summary>
        public ESignalErgonomicName(RecordSnapshotProxy rec) {
            this.myRecord = rec;
            this.mySavedShortName = null;
            this.mySavedLongName = null;

            this.myRecord.StatusChangedEvent += new StatusChanged(this.OnRecordStatusChanged);
            this.myRecord.FieldsChangedEvent += new FieldsChangedDelegate(this.OnRecordFieldsChanged);
            // The inner record may not exist yet when this is built, and then no name-change
            // subscription is made here.
            if (InnerRecord != null) {
                InnerRecord.ErgonomicNameChanged += new ErgonomicNameChanged(this.OnErgonomicNameChanged);
            }
            this.myRecord.InnerRecordDeinitializing += new EventHandler(this.OnInnerRecordDeinitializing);
        }

        /// <summary>
        /// Gets the short ergonomic name.
        /// </summary>
        public string ShortName {
            // The value is read from the inner record on each call rather than cached, so it
            // throws if the proxy has no inner record.
            get {
                return InnerRecord.ShortName;
            }
        }

        /// <summary>
        /// Gets the long ergonomic name.
        /// </summary>
        public string LongName {
            get {
                return InnerRecord.LongName;
            }
        }

        public bool IsSnapshot {
            get {
                return this.myRecord.IsSnapshot;
            }
            set {
                this.myRecord.IsSnapshot = value;
            }
        }

        public void Refresh() {
            this.myRecord.Refresh();
        }
        
        /// <summary>
        /// The null check and clearing myRecord make a second dispose call do nothing instead of
        /// releasing the proxy twice.
        /// </summary>
        protected override void dispose() {
            if (this.myRecord != null) {
                this.myRecord.StatusChangedEvent -= new StatusChanged(this.OnRecordStatusChanged);
                this.myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(this.OnRecordFieldsChanged);
                this.myRecord.InnerRecordInitialized -= new EventHandler(this.OnInnerRecordInitialized);
                this.myRecord.InnerRecordDeinitializing -= new EventHandler(this.OnInnerRecordDeinitializing);
                this.myRecord.DecrementRefCount();
                this.myRecord = null;
            }
        }

        private void OnRecordStatusChanged(StatusSource src) {
            // The status is copied before the name-change event fires, so listeners called from
            // here already see this object's new status.
            this.SetStatus(src.StatusCode, src.StatusDescription);
            if (this.StatusCode == StatusCode.Ok) {
                this.OnErgonomicNameChanged(this);
            }
        }

        // At the moment, our ErgonomicNames don't depend on changes to record fields (not even updates).
        //------------------------------------------------------------------------------------------------
        private void OnRecordFieldsChanged(Record record, RecordField[] changedFields) {
        }

        private void OnInnerRecordInitialized(object source, EventArgs e) {
            this.OnErgonomicNameChanged(this);
        }

        /// <summary>
        /// Remove the ergonomic name changed event handler from Record.
        /// </summary>
        private void OnInnerRecordDeinitializing(object source, EventArgs e) {
            // Detaching before the inner record is torn down keeps it from calling back into this
            // wrapper.
            this.InnerRecord.ErgonomicNameChanged -= new ErgonomicNameChanged(this.OnErgonomicNameChanged);
        }

        private void OnErgonomicNameChanged(ErgonomicName source) {
            // The event is raised with this wrapper as the source, not the inner record, so
            // listeners only ever hold the wrapper.
            this.ErgonomicNameChanged?.Invoke(this);
        }
        
        private ErgonomicName InnerRecord {
            get {
                return (ErgonomicName)this.myRecord.InnerRecord;
            }
        }

        public event ErgonomicNameChanged ErgonomicNameChanged;

        RecordSnapshotProxy myRecord;
        string mySavedShortName, mySavedLongName;
    }

    /// <summary>
    /// ErgonomicName for openbook-only symbols.
    /// </summary>
    internal class ESignalDummyErgonomicName : RefCountedStatusSource, ErgonomicName {
        /// <summary>
        /// There is nothing to download for these symbols, so the object starts out Ok.
        /// </summary>
        internal ESignalDummyErgonomicName(string symbolName) : base(StatusCode.Ok, new SimpleStatusDescription("Ok")) {
            mySymbolName = symbolName;
        }
        protected override void dispose() {
        }

        public string ShortName {
            get {
                return mySymbolName;
            }
        }

        public string LongName {
            get {
                return mySymbolName;
            }
        }

        public bool IsSnapshot {
            get {
                return false;
            }
            set { /* Nothing special here */ }
        }

        public void Refresh() {
        }

        public event ErgonomicNameChanged ErgonomicNameChanged;

        String mySymbolName;
    }

}
