/*
 * Presents one chosen field of another record as a record with only the LAST and LAST_TIME fields.
 * Reading LAST reads the chosen field and converts it to a Price, while LAST_TIME is read straight
 * from the wrapped record. Field and status change events of the wrapped record are re-raised with
 * this wrapper as source through handlers bound in the constructor and after deserialization, and
 * unbound in dispose. The wrapper holds one reference on the wrapped record from construction, or
 * deserialization, until dispose.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Utility;
namespace DalleZo.Avalanche.RecordFunctions
{
    [Serializable]
    public class RecordWithField : RefCountedImpl, DalleZo.Avalanche.RecordSuite.Record, StatusSource, IDeserializationCallback
    {
        /// <summary>
        /// Owned reference released in dispose; null after dispose and for the parameterless
        /// constructor.
        /// </summary>
        private DalleZo.Avalanche.RecordSuite.Record myRecord;
        /// <summary>
        /// The wrapped record's field whose value is reported as LAST.
        /// </summary>
        private DalleZo.Avalanche.RecordSuite.RecordField myRecordField;
        public RecordWithField()
        {
        }
        protected RecordWithField(int forcedRefCount) : base(forcedRefCount)
        {
        }
        public RecordWithField(DalleZo.Avalanche.RecordSuite.Record record, DalleZo.Avalanche.RecordSuite.RecordField field)
        {
            DalleZo.Utility.Param.NotNull(record);
            record.IncrementRefCount();
            myRecord = record;
            myRecordField = field;
            DalleZo.Utility.EventBinder.Bind(this, typeof(RecordWithField));
        }
        /// <summary>
        /// A new array is built on each call, so a caller may change it without affecting later
        /// calls.
        /// </summary>
        public DalleZo.Avalanche.RecordSuite.RecordField[] GetFields()
        {
            DalleZo.Avalanche.RecordSuite.RecordField[] fields = new DalleZo.Avalanche.RecordSuite.RecordField[2];
            fields[0] = DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST;
            fields[1] = DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST_TIME;
            return fields;
        }
        public object ReadField(DalleZo.Avalanche.RecordSuite.RecordField field)
        {
            // Fields are matched by reference identity against the standard field objects, not by
            // value.
            if ((object)field == (object)DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST)
            {
                object fieldValue = myRecord.ReadField(myRecordField);
                if(fieldValue is Price)
                {
                    return fieldValue;
                } else if (fieldValue is double)
                {
                    double doubleValue = (double)fieldValue;
                    // NaN marks a missing double and maps to the undefined price; a value such as
                    // 12.5 becomes Price(12.5).
                    if (double.IsNaN(doubleValue)) { return Value.UndefinedPrice; }
                    return new Price(doubleValue);
                } else if (fieldValue is Int32)
                {
                    Int32 intValue = (Int32)fieldValue;
                    // int.MinValue is treated as the missing-value marker for integers; 42 becomes
                    // Price(42).
                    if (intValue == int.MinValue) { return Value.UndefinedPrice; }
                    return new Price(intValue);
                }
                // Any other value type, or null, yields the undefined value for LAST's own field
                // type.
                return Value.GetUndefinedFor(field.FieldType);
            }
            // LAST_TIME comes from the wrapped record's own LAST_TIME field, whichever field was
            // chosen for LAST.
            if ((object)field == (object)DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST_TIME) { return myRecord.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST_TIME); }
            return Value.GetUndefinedFor(field.FieldType);
        }
        [DalleZo.Utility.ListensToAttribute("myRecord", "FieldsChangedEvent")]
        public void OnFieldsChanged(DalleZo.Avalanche.RecordSuite.Record record, DalleZo.Avalanche.RecordSuite.RecordField[] changedFields)
        {
            // Changes to other fields are dropped, and a change to the wrapped field is reported
            // as a change to LAST.
            if (!(FieldsChangedEvent == null))
            {
                foreach (DalleZo.Avalanche.RecordSuite.RecordField changedField in changedFields)
                {
                    // The break reports LAST at most once per change batch, even if the wrapped
                    // field appears more than once.
                    if (((object)changedField).Equals((object)myRecordField))
                    {
                        FieldsChangedEvent(this, new DalleZo.Avalanche.RecordSuite.RecordField[] { DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST });
                        break;
                    }
                }
            }
        }
        public event DalleZo.Avalanche.RecordSuite.FieldsChangedDelegate FieldsChangedEvent;
        public bool Initialized { get { return myRecord.Initialized; } }
        public bool IsSnapshot { get { return myRecord.IsSnapshot; } set { myRecord.IsSnapshot = value; } }
        public void Refresh() { myRecord.Refresh(); }
        public event StatusChanged StatusChangedEvent;
        public StatusCode StatusCode { get { return myRecord.StatusCode; } }
        public StatusDescription StatusDescription { get { return myRecord.StatusDescription; } }
        [DalleZo.Utility.ListensToAttribute("myRecord", "StatusChangedEvent")]
        public void OnInnerStatusChanged(StatusSource s)
        {
            if (!(StatusChangedEvent == null))
            {
                StatusChangedEvent(this);
            }
        }
        protected override void dispose()
        {
            // The null check makes a second dispose do nothing; handlers are unbound before the
            // reference is released.
            if (!(myRecord == null))
            {
                DalleZo.Utility.EventBinder.Unbind(this, typeof(RecordWithField));
                myRecord.DecrementRefCount();
                myRecord = null;
            }
        }
        protected virtual void SubscribeToEventsOnDeserialization() { DalleZo.Utility.EventBinder.Bind(this, typeof(RecordWithField)); }
        /// <summary>
        /// The reference is taken again before the handlers are rebound, matching the order in the
        /// constructor.
        /// </summary>
        protected virtual void OnDeserialization()
        {
            myRecord.IncrementRefCount();
            SubscribeToEventsOnDeserialization();
        }
        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender) { OnDeserialization(); }
    }
}
