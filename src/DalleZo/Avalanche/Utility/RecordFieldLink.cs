using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.Utility
{
    /// <summary>
    /// Links a field with value info.
    /// </summary>
    public class RecordFieldLink : ValueLinkBase, IValueInfo, ILastTimeSource
    {
        /// <summary>
        /// Creates a record field link that uses the value info of the record cache.
        /// </summary>
        /// <param name="creationString">creation string</param>
        /// <param name="record">record</param>
        /// <param name="field">field</param>
        public RecordFieldLink(string creationString, Record record, RecordField field)
            : this(creationString, record, field, false)
        {
        }

        /// <summary>
        /// Creates a record field link. To shield the external record from
        /// touching its references count, flag ignoreValueInfo should be passed
        /// false.
        /// </summary>
        /// <param name="creationString">creation string</param>
        /// <param name="record">record</param>
        /// <param name="field">field</param>
        /// <param name="ignoreValueInfo">flag, that govens the handling of 
        /// the value info</param>
        public RecordFieldLink(string creationString, Record record, RecordField field, bool ignoreValueInfo)
            : base(creationString)
        {
            // Both record and field must be non-null; the null checks below cover only a missing
            // value info.
            DalleZo.Utility.Param.NotNull(record, field);

            myRecord = record;
            myField = field;
            // The cache lookup may return null. That leaves the link invalid unless
            // ignoreValueInfo is true, in which case it still works without display info.
            myValueInfo = LinkRecordCache.Instance.FindRecordInfo(record);
            myLocalKit = null;
            myIsExternalRecord = ignoreValueInfo;

            // An invalid link subscribes to nothing, so Dispose only releases what this
            // constructor obtained.
            if (!IsValid) return;

            // Field and status events from the record are passed on to listeners of this link
            // through the base class notifications.
            myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnBaseFieldsChanged);
            myRecord.StatusChangedEvent += new StatusChanged(OnBaseStatusChanged);

            if (myValueInfo != null)
                myValueInfo.ValueInfoChangedEvent += new ValueInfoChangedHandler(OnValueInfoChanged);
        }

        /// <summary>
        /// Creates record field link.
        /// </summary>
        /// <param name="creationString">creation string</param>
        /// <param name="symbolName">symbol name</param>
        /// <param name="field">field to link</param>
        /// <param name="localKit">kit to use for links</param>
        public RecordFieldLink(string creationString, string symbolName, RecordField field, DalleZo.Avalanche.KitSupport.Kit localKit)
            : base(creationString)
        {
            DalleZo.Utility.Param.NotNull(symbolName, field, localKit);

            // The kit is cast to RecordFacet with "as". A kit that is not a RecordFacet makes this
            // call fail with a null reference before IsValid is checked.
            myRecord = (localKit as RecordFacet).GetRecordFor(new SymbolName(symbolName));
            myField = field;
            // This link creates its own value info, and Dispose decrements its reference count
            // because myLocalKit is set.
            myValueInfo = new ValueInfo(symbolName, localKit);
            myLocalKit = localKit;

            if (!IsValid) return;

            myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnBaseFieldsChanged);
            myRecord.StatusChangedEvent += new StatusChanged(OnBaseStatusChanged);

            myValueInfo.ValueInfoChangedEvent += new ValueInfoChangedHandler(OnValueInfoChanged);
        }

        /// <summary>
        /// Gets a flag, that indicates whether the record field link is valid
        /// </summary>
        public bool IsValid
        {
            // A link built with ignoreValueInfo stays valid without value info. Value, StatusCode
            // and StatusDescription then still read the record, while the IValueInfo members
            // return null.
            get { return (myRecord != null) && (myField != null) && ((myValueInfo != null) || myIsExternalRecord); }
        }

        /// <summary>
        /// Disposes the object and all the references it holds.
        /// </summary>
        public override void Dispose()
        {
            if (myValueInfo != null)
            {
                myValueInfo.ValueInfoChangedEvent -= new ValueInfoChangedHandler(OnValueInfoChanged);

                // Only a value info created by the kit constructor is owned here. A value info
                // found in the cache is only unsubscribed, never decremented.
                if (myLocalKit != null)
                    myValueInfo.DecrementRefCount();

                myValueInfo = null;
            }

            if (myRecord != null)
            {
                myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(OnBaseFieldsChanged);
                myRecord.StatusChangedEvent -= new StatusChanged(OnBaseStatusChanged);

                // Kit-built and external records are released by decrementing their own reference
                // count. Cache-supplied records go back through the cache so its bookkeeping stays
                // consistent.
                if ((myLocalKit != null) || myIsExternalRecord)
                {
                    myRecord.DecrementRefCount();
                }
                else
                {
                    LinkRecordCache.Instance.ReleaseRecord(myRecord);
                }

                // Clearing the fields makes IsValid false, so a second Dispose does nothing and
                // later reads return null or Failed.
                myRecord = null;
            }

            myField = null;
        }

        /// <summary>
        /// Gets the actual value of the field link, could be null.
        /// </summary>
        public override object Value
        {
            get
            {
                if (!IsValid) return null;

                return myRecord.ReadField(myField);
            }
        }

        /// <summary>
        /// Gets formatted value of the object
        /// </summary>
        public string FormattedValue
        {
            get
            {
                // A link with no value info formats with a null time zone offset and format
                // definition.
                TimeZoneOffset localOffset = TimeZoneOffset;

                return RecordValueFormatter.Format(
                    myField,
                    myRecord,
                    localOffset,
                    LiveFormatDef,
                    TimeDisplay.DefaultShowDates,
                    TimeDisplay.DefaultTimeDisplayZone);
            }
        }

        private void OnBaseFieldsChanged(Record record, RecordField[] changedFields)
        {
            bool fieldsChanged = false;
            bool lastTimeChanged = false;

            foreach (RecordField f in changedFields)
            {
                // Field names are compared without regard to case. For example, "last_time" and
                // "LAST_TIME" count as the same field.
                if (f.Name.ToUpper() == myField.Name.ToUpper())
                    fieldsChanged = true;

                if (f.Name.ToUpper() == StandardRecordFields.LAST_TIME.Name.ToUpper())
                    lastTimeChanged = true;

                // Once both flags are set, the rest of the changed fields cannot alter the result.
                if (fieldsChanged && lastTimeChanged)
                    break;
            }

            // Value is notified before LastTime, so last-time listeners see the new value already
            // in place.
            if (fieldsChanged)
                OnValueChanged();

            if (lastTimeChanged)
                OnLastTimeChanged();
        }

        private void OnBaseStatusChanged(StatusSource source)
        {
            OnStatusChanged();
        }

        /// <summary>
        /// Gets the current status of the object
        /// </summary>
        public override DalleZo.Avalanche.StatusCode StatusCode
        {
            get
            {
                // An invalid link reports Failed instead of touching a missing record.
                if (!IsValid) return DalleZo.Avalanche.StatusCode.Failed;

                return myRecord.StatusCode;
            }
        }

        /// <summary>
        /// Gets the description of the current status of the object
        /// </summary>
        public override StatusDescription StatusDescription
        {
            get
            {
                if (!IsValid) return new SimpleStatusDescription("Field object not initialized");

                return myRecord.StatusDescription;
            }
        }

        // DalleZo.Avalanche.Utility.IValueInfo

        /// <summary>
        /// Gets the ergonomic name that is defined for the object
        /// </summary>
        public ErgonomicName ErgonomicName
        {
            get
            {
                if (myValueInfo == null)
                    return null;

                return myValueInfo.ErgonomicName;
            }
        }

        /// <summary>
        /// Gets the formatting information for the object
        /// </summary>
        public LiveFormatDef LiveFormatDef
        {
            get
            {
                if (myValueInfo == null)
                    return null;

                return myValueInfo.LiveFormatDef;
            }
        }

        /// <summary>
        /// Gets the offset of symbol time zone from GMT
        /// </summary>
        public TimeZoneOffset TimeZoneOffset
        {
            get
            {
                if (myValueInfo == null)
                    return null;

                return myValueInfo.TimeZoneOffset;
            }
        }

        /// <summary>
        /// Occurs when the ergonomic name for the object is changed
        /// </summary>
        public event ValueInfoChangedHandler ValueInfoChangedEvent;

        private void OnValueInfoChanged(IValueInfo source)
        {
            if (ValueInfoChangedEvent != null)
            {
                ValueInfoChangedEvent(this);
            }
        }

        // DalleZo.Avalanche.Utility.ILastTimeSource

        /// <summary>
        /// Indicates if there is a valid last time available from this IValueInfo
        /// implementation
        /// </summary>
        public bool IsLastTimeAvailable
        {
            get { return DalleZo.Avalanche.Value.IsDefined(LastTime); }
        }

        /// <summary>
        /// Gets the last time stamp.
        /// </summary>
        public DateTime LastTime
        {
            // This cast throws if the record holds no DateTime for LAST_TIME. IsLastTimeAvailable
            // goes through this getter, so it throws in that case too.
            get { return (DateTime)myRecord.ReadField(StandardRecordFields.LAST_TIME); }
        }

        /// <summary>
        /// Gets the offset of this value's time zone from GMT.
        /// </summary>
        public TimeZoneOffset LastTimeZoneOffset
        {
            get { return TimeZoneOffset; }
        }

        /// <summary>
        /// Occurs when the <see cref="LastTime"/> value changes.
        /// </summary>
        public event LastTimeChangedEventHandler LastTimeChangedEvent;

        private void OnLastTimeChanged()
        {
            if (LastTimeChangedEvent != null)
                LastTimeChangedEvent(this);
        }

        /// <summary>
        /// Gets or sets a flag, that indicates that the object is a snapshot.
        /// </summary>
        public override bool IsSnapshot
        {
            get { return myRecord.IsSnapshot; }
            set
            {
                // Setting the current mode again does nothing, which avoids releasing and
                // recreating the cached record info.
                if (value == myRecord.IsSnapshot)
                    return;

                // The cached record info is released before the mode change and created again
                // after it, so the cache entry reflects the new snapshot mode.
                LinkRecordCache.Instance.ReleaseRecordInfo(myRecord);
                myRecord.IsSnapshot = value;
                LinkRecordCache.Instance.CreateRecordInfo(myRecord);
            }
        }

        /// <summary>
        /// Refreshes the object.
        /// </summary>
        public override void Refresh()
        {
            // Live records update on their own, so a refresh is only issued in snapshot mode.
            if (IsSnapshot)
            {
                myRecord.Refresh();
                // An external record link may have no value info to refresh.
                if (myValueInfo != null)
                    myValueInfo.Refresh();
            }
        }

        private Record myRecord;
        private RecordField myField;
        private ValueInfo myValueInfo;
        private DalleZo.Avalanche.KitSupport.Kit myLocalKit;
        private bool myIsExternalRecord;

    }
}
