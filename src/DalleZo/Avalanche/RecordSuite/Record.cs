using System;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

using DalleZo.Avalanche;

namespace DalleZo.Avalanche.RecordSuite
{
	/// <summary>
	/// Provides a view of the data contained in a Record object
	/// </summary>
	/// <remarks>
	/// RecordProxy is an implementation of the Proxy/Adapter Design pattern, as modified for data 
	/// browsers. 
    /// <para>
	/// The purpose of this class is to enable controls such as data grids to easily handle changes 
    /// of the record object, fields and statuses. Many controls are able to register "interest" 
    /// in new an updated ticks through a FRBR, but they cannot easily do so for new records and new 
    /// fields, as the record is created outside the control. A control is able to display ticks from a record that
    /// is created outside of it, and it will create a proxy for the record. For as long as this 
    /// RecordProxy exists, the control is interested in its record. Once the control does not need
    /// the information in the proxy anymore, the control should dispose it, which signals that 
	/// its interest in the record is over. 	
    /// </para>
     /// </remarks>
	[Serializable]
	public class RecordProxy : RefCountedImpl, Record, IDeserializationCallback
	{
		/// <summary>
		/// Each held inner record carries exactly one reference count added by this proxy. Every
		/// path that replaces or releases it must decrement that count and unbind events.
		/// </summary>
		private Record myInnerObject;

		/// <summary>
		/// Perform the subscription rituals
		/// </summary>
		protected virtual void SubscribeToEventsOnDeserialization()
		{
			EventBinder.Bind(this, typeof(RecordProxy));
		}

        /// <summary>
        /// RecordProxy was deserialized and now consumes the hooks on the inner record
        /// </summary>
		protected virtual void OnDeserialization()
		{
			// Serialization restores the inner record without the proxy's reference or its event
			// bindings, so both are re-established here.
			if (myInnerObject != null)
			{
				myInnerObject.IncrementRefCount();
				SubscribeToEventsOnDeserialization();
			}
		}

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            OnDeserialization();
        }

		/// <summary>
		/// Constructs a new instance of RecordProxy.
		/// </summary>
		public RecordProxy()
		{
		}

		/// <summary>
		/// Constructs a new instance of RecordProxy with a forced refcount.
		/// </summary>
		/// <param name="forcedRefCount">
		/// </param>
		protected RecordProxy(int forcedRefCount) : base(forcedRefCount)
		{
		}

		/// <summary>
		/// Constructs a new instance of RecordProxy with a record.
		/// </summary>
		/// <param name="record">
		/// The Record object to wrap
		/// </param>
		public RecordProxy(Record record)
		{
			Param.NotNull(record);
			record.IncrementRefCount();
			myInnerObject = record;

			EventBinder.Bind(this, typeof(RecordProxy));
		}

		/// <summary>
		/// Replaces the wrapped record and notifies listeners of the change
		/// </summary>
		public void SetRecord(Record record)
		{
			Param.NotNull(record);
			if (myInnerObject == record)
				return;

			StatusCode oldCode = myInnerObject == null ? StatusCode.Error : myInnerObject.StatusCode;
            if (myInnerObject != null)
            {
                EventBinder.Unbind(this, typeof(RecordProxy));
                myInnerObject.DecrementRefCount();
                myInnerObject = null;
            }
            if (record != null)
            {
                record.IncrementRefCount();
                myInnerObject = record;
                EventBinder.Bind(this, typeof(RecordProxy));
            }

		    if (fieldsChangedDelegate != null && myInnerObject != null)
		        fieldsChangedDelegate(this, myInnerObject.GetFields());

            if (statusChangedDelegate != null && myInnerObject != null && myInnerObject.StatusCode != oldCode)
                OnInnerStatusChanged(this);
		}
	    /// <summary>
        /// Return the fields bound to the inner object
        /// </summary>
		public virtual RecordField[] GetFields()
		{
		    // A proxy without a record reports no fields. Most other passthroughs dereference the
		    // inner record directly and would throw in that state.
		    if (myInnerObject == null)
		        return new RecordField[0];

            return myInnerObject.GetFields();
		}

		/// <summary>
		/// Read the field from the inner object
		/// </summary>
		public virtual object ReadField(RecordField field)
		{
			return myInnerObject.ReadField(field);
		}

		#region FieldsChangedEvent forwarding
		private FieldsChangedDelegate fieldsChangedDelegate;

		[NonSerializedEvent]
		public event FieldsChangedDelegate FieldsChangedEvent
		{
			// Lock-free add: the combined delegate is retried with CompareExchange until no other
			// thread has swapped the field in between, so concurrent subscribers are never lost.
			add
			{
                FieldsChangedDelegate initialValueReference = fieldsChangedDelegate;
                FieldsChangedDelegate assumedValueReference;
                do
                {
                    assumedValueReference = initialValueReference;
                    FieldsChangedDelegate newValue =
                            (FieldsChangedDelegate)
                            Delegate.Combine(assumedValueReference, value);
                    initialValueReference =
                        System.Threading.Interlocked.CompareExchange(ref fieldsChangedDelegate,
                            newValue, assumedValueReference);
                } while (initialValueReference != assumedValueReference);
			}
			remove
			{
                FieldsChangedDelegate initialValueReference = fieldsChangedDelegate;
                FieldsChangedDelegate assumedValueReference;
                do
                {
                    assumedValueReference = initialValueReference;
                    FieldsChangedDelegate newValue =
                            (FieldsChangedDelegate)
                            Delegate.Remove(assumedValueReference, value);
                    initialValueReference =
                        System.Threading.Interlocked.CompareExchange(ref fieldsChangedDelegate,
                            newValue, assumedValueReference);
                } while (initialValueReference != assumedValueReference);
			}
		}

        /// <summary>
        /// Proxy FieldsChanged
        /// </summary>
		[ListensTo("myInnerObject", "FieldsChangedEvent")]
		public void OnFieldsChanged(Record record, RecordField[] changedFields)
		{
            // The proxy itself is passed as sender, not the inner record, so listeners stay tied
            // to the proxy across record swaps.
            if (fieldsChangedDelegate != null)
                fieldsChangedDelegate(this, changedFields);
		}

		#endregion

		#region StatusSource member forwarding
		private StatusChanged statusChangedDelegate;

        /// <summary>
        /// Passthrough - this proxies an exising record
        /// </summary>
		public bool Initialized
		{
			get { return myInnerObject.Initialized; }
		}

        /// <summary>
        /// Passthrough - semantics depend on inner record
        /// </summary>
        public bool IsSnapshot
        {
            get { return myInnerObject.IsSnapshot; }
            set { myInnerObject.IsSnapshot = value; }
        }

        /// <summary>
        /// Passthrough - semantics depend on inner record
        /// </summary>
        public void Refresh()
        {
            myInnerObject.Refresh();
        }

        /// <summary>
        /// Passthrough - this proxies an exising record
        /// </summary>
		public StatusCode StatusCode
		{
			get { return myInnerObject.StatusCode; }
		}

        /// <summary>
        /// Passthrough - this proxies an exising record
        /// </summary>
		public StatusDescription StatusDescription
		{
			get { return myInnerObject.StatusDescription; }
		}

		/// <summary>
		/// Event forwarding
		/// </summary>
		[NonSerializedEvent]
		public event StatusChanged StatusChangedEvent
		{
			add
			{
                StatusChanged initialValueReference = statusChangedDelegate;
                StatusChanged assumedValueReference;
                do
                {
                    assumedValueReference = initialValueReference;
                    StatusChanged newValue =
                            (StatusChanged)
                            Delegate.Combine(assumedValueReference, value);
                    initialValueReference =
                        System.Threading.Interlocked.CompareExchange(ref statusChangedDelegate,
                            newValue, assumedValueReference);
                } while (initialValueReference != assumedValueReference);
			}
			remove
			{
                StatusChanged initialValueReference = statusChangedDelegate;
                StatusChanged assumedValueReference;
                do
                {
                    assumedValueReference = initialValueReference;
                    StatusChanged newValue =
                            (StatusChanged)
                            Delegate.Remove(assumedValueReference, value);
                    initialValueReference =
                        System.Threading.Interlocked.CompareExchange(ref statusChangedDelegate,
                            newValue, assumedValueReference);
                } while (initialValueReference != assumedValueReference);
			}
		}

        /// <summary>
        /// Proxy event handler
        /// </summary>
		[ListensTo("myInnerObject", "StatusChangedEvent")]
		public void OnInnerStatusChanged(StatusSource source)
		{
            if (statusChangedDelegate != null)
                statusChangedDelegate(this);
		}
		#endregion

		#region IDisposable Members

        /// <summary>
        /// Dispose inner object
        /// </summary>
		protected override void dispose()
		{
            // Safe to call when no record is held, which covers a proxy created with the
            // parameterless constructor.
            if (myInnerObject != null)
            {
                EventBinder.Unbind(this, typeof(RecordProxy));
                myInnerObject.DecrementRefCount();
                myInnerObject = null;
            }
		}
		#endregion

		/// <summary>
		/// Protected member to give access to the inner Record
		/// </summary>
		protected internal Record BaseRecord
		{
			get { return myInnerObject; }
		}
	}
}
