using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;


namespace DalleZo.Avalanche.Utility
{
    /// <summary>
    /// Value info of a record data source.
    /// </summary>
    internal class RecordExpressionValueInfo : RefCountedImpl, IValueInfo
    {
        /// <summary>
        /// Constructs a linked property instance.
        /// <param name="dataSource">The base value info upon which this object links.</param>
        /// </summary>
        public RecordExpressionValueInfo(RecordDataSource dataSource)
        {
            // The data source must supply non-null format, name and offset objects. This object
            // holds a reference to each and releases them in Deinit.
            Init(dataSource);
        }

        protected override void dispose()
        {
            Deinit();
        }

        private void Init(RecordDataSource dataSource)
        {
            myFormatDefinition = dataSource.GetFormatDef();
            myErgonomicName = dataSource.GetErgonomicName();
            myTimeZoneOffset = dataSource.GetTimeZoneOffset();
            myFormatDefinition.FormatDefChanged += new FormatDefChanged(OnFormatDefChanged);
            myErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnErgonomicNameChanged);
            // A change to any of the three parts raises the single ValueInfoChangedEvent.
            myTimeZoneOffset.TimeZoneOffsetChanged += new TimeZoneOffsetChanged(OnTimeZoneOffsetChanged);
        }

        private void Deinit()
        {
            // Handlers are removed before the reference counts are dropped, so a released object
            // cannot call back into this one.
            myFormatDefinition.FormatDefChanged -= new FormatDefChanged(OnFormatDefChanged);
            myErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(OnErgonomicNameChanged);
            myTimeZoneOffset.TimeZoneOffsetChanged -= new TimeZoneOffsetChanged(OnTimeZoneOffsetChanged);
            myFormatDefinition.DecrementRefCount();
            myErgonomicName.DecrementRefCount();
            myTimeZoneOffset.DecrementRefCount();
        }

        private void OnFormatDefChanged(LiveFormatDef liveFormatDef)
        {
            OnAnythingChanged();
        }

        private void OnErgonomicNameChanged(ErgonomicName ergonomicName)
        {
            OnAnythingChanged();
        }

        private void OnTimeZoneOffsetChanged(TimeZoneOffset timeZoneOffset)
        {
            OnAnythingChanged();
        }

        /// <summary>
        /// Gets the ergonomic name that is defined for the object
        /// </summary>
        public ErgonomicName ErgonomicName
        {
            get
            {
                return myErgonomicName;
            }
        }

        /// <summary>
        /// Gets the formatting information for the object
        /// </summary>
        public LiveFormatDef LiveFormatDef
        {
            get
            {
                return myFormatDefinition;
            }
        }

        /// <summary>
        /// Gets the offset of symbol time zone from GMT
        /// </summary>
        public TimeZoneOffset TimeZoneOffset
        {
            get
            {
                return myTimeZoneOffset;
            }
        }

        /// <summary>
        /// Occurs when the ergonomic name for the object is changed
        /// </summary>
        public event ValueInfoChangedHandler ValueInfoChangedEvent;

        private void OnAnythingChanged()
        {
            if (ValueInfoChangedEvent != null)
            {
                ValueInfoChangedEvent(this);
            }
        }

        /// <summary>
        /// Gets or sets a flag, that indicates that the object is a snapshot.
        /// </summary>
        public virtual bool IsSnapshot
        {
            // The ergonomic name serves as the source of truth for snapshot mode. All three parts
            // are set together to keep them in step.
            get { return myErgonomicName.IsSnapshot; }
            set
            {
                if (value == myErgonomicName.IsSnapshot)
                    return;

                myErgonomicName.IsSnapshot = value;
                myFormatDefinition.IsSnapshot = value;
                myTimeZoneOffset.IsSnapshot = value;
            }
        }

        /// <summary>
        /// Refreshes the object.
        /// </summary>
        public virtual void Refresh()
        {
            // Only snapshot parts need an explicit refresh. Live parts push their changes through
            // events.
            if (IsSnapshot)
            {
                myErgonomicName.Refresh();
                myFormatDefinition.Refresh();
                myTimeZoneOffset.Refresh();
            }
        }

        private ErgonomicName myErgonomicName;
        private LiveFormatDef myFormatDefinition;
        private TimeZoneOffset myTimeZoneOffset;
    }

    /// <summary>
    /// A record field link.
    /// </summary>
    public class RecordExpressionValueLink : ValueLinkBase, IValueInfo, ILastTimeSource
	{
        /// <summary>
        /// Constructs a linked property instance.
        /// </summary>
        public RecordExpressionValueLink(string creationString, RecordDataSource recordDataSource)
            : this(creationString, recordDataSource, StandardRecordFields.LAST)
        {
        }

        /// <summary>
        /// Constructs a linked property instance.
        /// </summary>
        public RecordExpressionValueLink(string creationString, RecordDataSource recordDataSource, RecordField valueField)
            : base(creationString)
        {
           
            myRecordDataSource = recordDataSource;
            // recordDataSource is not checked for null, so passing null throws here.
            myRecord = myRecordDataSource.GetRecord();
            // The value info is built from the same data source, so the record and its display
            // info describe the same symbol.
            myValueInfo = new RecordExpressionValueInfo(recordDataSource);
            myValueField = valueField;

            myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnBaseFieldsChanged);
            myRecord.StatusChangedEvent += new StatusChanged(OnBaseStatusChanged);

            myValueInfo.ValueInfoChangedEvent += new ValueInfoChangedHandler(OnValueInfoChanged);
        }

        /// <summary>
        /// Disposes the object and all the references it holds.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing comes before the decrements so no callbacks arrive while the objects
            // are being released.
            myValueInfo.ValueInfoChangedEvent -= new ValueInfoChangedHandler(OnValueInfoChanged);

            myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(OnBaseFieldsChanged);
            myRecord.StatusChangedEvent -= new StatusChanged(OnBaseStatusChanged);
            // This link releases one reference each on the record, the data source and the value
            // info. A second Dispose would release them again.
            myRecord.DecrementRefCount();
            myRecordDataSource.DecrementRefCount();
            myValueInfo.DecrementRefCount();
        }

        /// <summary>
        /// Gets the actual value of the field link, could be null.
        /// </summary>
        public override object Value
        {
            get
            {
                // The SYMBOL field is shown as the ergonomic short name instead of the raw record
                // value.
                if (myValueField == StandardRecordFields.SYMBOL)
                    return ErgonomicName.ShortName;

                return myRecord.ReadField(myValueField);
            }
        }

        /// <summary>
        /// Gets formatted value of the object
        /// </summary>
        public virtual string FormattedValue
        {
            get
            {
                object val = Value;

                // A missing value formats as an empty string, never as null.
                if (val == null)
                    return "";

                // Only an exact Price type uses the price format definition. Every other value
                // falls back to ToString.
                if (val.GetType() == typeof(Price))
                    return LiveFormatDef.FormatDef.Format((Price)val);
                else
                    return val.ToString();
            }
        }

        private void OnBaseFieldsChanged(Record record, RecordField[] changedFields)
        {
            bool fieldsChanged = false;
            bool lastTimeChanged = false;

            foreach (RecordField f in changedFields)
            {
                // Fields are matched with Equals here, unlike the case-insensitive name comparison
                // in RecordFieldLink.
                if (f.Equals(myValueField))
                    fieldsChanged = true;

                if (f.Equals(StandardRecordFields.LAST_TIME))
                    lastTimeChanged = true;

                if (fieldsChanged && lastTimeChanged)
                    break;
            }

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
            // For SYMBOL the displayed value comes from the ergonomic name, so a change in value
            // info also counts as a change in value.
            if (myValueField == StandardRecordFields.SYMBOL)
                OnValueChanged();

            if (ValueInfoChangedEvent != null) {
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
            // This cast throws if LAST_TIME does not hold a DateTime, and IsLastTimeAvailable
            // depends on this getter.
            get { return (DateTime) myRecord.ReadField(StandardRecordFields.LAST_TIME); }            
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

        private RecordDataSource myRecordDataSource;
        private Record myRecord;
        private RecordExpressionValueInfo myValueInfo;
        private RecordField myValueField;
    }
}
