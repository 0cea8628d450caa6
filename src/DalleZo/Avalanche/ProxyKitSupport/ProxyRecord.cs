/*
 * Wraps a base Record so that it can be shared under its own reference count. Reads and status
 * queries go straight to the base record. The base record's field and status events are raised
 * again with the proxy as sender. Each change to the proxy's count is reported to the parent
 * ProxyRecordFacet. The proxy holds one reference on the base record and one event subscription
 * from construction or OnDeserialization until Dispose. Serialization writes only the base record.
 */
namespace DalleZo.Avalanche.ProxyKitSupport
{
	using System;
	using System.Runtime.Serialization;
	using System.Windows.Forms;

	using DalleZo.Avalanche.Expressions;
	using DalleZo.Avalanche.KitSupport;
	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.TimeSeriesSuite;
	using DalleZo.Avalanche.TimeSeriesSuite.Studies;
	using DalleZo.Utility;

	#region ProxyRecord

	[Serializable]
	public class ProxyRecord : IDisposable, Record, RefCounted, StatusSource, ISerializable, IDeserializationCallback
	{
		#region Private Members

		ProxyRecordFacet myParent;
		Record myBaseObject;
		/// <summary>
		/// Counts holders of this proxy, separately from the base record's own count; starts at 1
		/// in both constructors.
		/// </summary>
		int myRefCount;

		#endregion

		#region Construction

		public ProxyRecord(ProxyRecordFacet parent, Record baseRecord)
		{
			myParent = parent;
			myBaseObject = baseRecord;
			// This reference is released only in Dispose.
			myBaseObject.IncrementRefCount();
			myRefCount = 1;

			SubscribeToBaseEvents();
		}

		public ProxyRecord(SerializationInfo info, StreamingContext context)
		{
			// This yields the proxy kit of the local kit in the context, or else the shared spare
			// proxy kit.
			ProxyKit proxyKit = KitSerializationContextHelpers.GetProxyKitFromStreamingContext(context);

			myParent = proxyKit.RecordFacet;
			myBaseObject = 
				(Record) 
				info.GetValue(
				"BaseObject",
				typeof (object));

			// The base record is not touched here; its reference and event hookup wait for
			// OnDeserialization, when the object graph is complete.
			myRefCount = 1;
		}

		// Post-deserialization: attach to base record.

		public void OnDeserialization(object sender)
		{
			myBaseObject.IncrementRefCount();
			SubscribeToBaseEvents();
			// The parent is notified only after the proxy is fully attached to the base record.
			myParent.JustDeserialized(this);
		}

		#endregion

		#region ISerializable Members

		/// <summary>
		/// Only the base record is written; on reading, the parent comes from the context and the
		/// count starts again at 1.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Proxied implementation: serialize the base object.
			info.AddValue(
				"BaseObject",
				myBaseObject);
		}

		#endregion

		#region Implementation of IDisposable and its major constituents

		public void Dispose()
		{
			// The null check makes a second Dispose do nothing, so the base count drops only once.
			if (myBaseObject != null)
			{
				UnsubscribeFromBaseEvents();
				myBaseObject.DecrementRefCount();
				myBaseObject = null;
			}
		}

		#endregion

		#region Implementation of Record

		public RecordField[] GetFields()
		{
			return myBaseObject.GetFields();
		}

		public object ReadField(RecordField field)
		{
			return myBaseObject.ReadField(field);
		}

		public event FieldsChangedDelegate FieldsChangedEvent;

		public bool Initialized
		{
			get
			{
				return myBaseObject.Initialized;
			}
		}

		public bool IsSnapshot
		{
			get
			{
				return myBaseObject.IsSnapshot;
			}
			set
			{
				myBaseObject.IsSnapshot = value;
			}
		}

		public void Refresh()
		{
			myBaseObject.Refresh();
		}

		public void IncrementRefCount()
		{
			int oldRefCount = myRefCount;
			myRefCount += 1;
			// The parent receives both values, e.g. 1 then 2 after a first extra holder.
			myParent.RefCountChanged(this, oldRefCount, myRefCount);
		}

		public void DecrementRefCount()
		{
			int oldRefCount = myRefCount;
			// There is no check here; reaching zero is passed to the parent like any other change,
			// e.g. 1 then 0.
			myRefCount -= 1;
			myParent.RefCountChanged(this, oldRefCount, myRefCount);
		}

		public int RefCount
		{
			get
			{
				return myRefCount;
			}
		}

		#endregion

		#region Implementation of StatusSource

		public StatusCode StatusCode
		{
			get
			{
				return myBaseObject.StatusCode;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				return myBaseObject.StatusDescription;
			}
		}

		public event StatusChanged StatusChangedEvent;

		#endregion

		#region Private Methods

		void SubscribeToBaseEvents()
		{
			myBaseObject.FieldsChangedEvent += new FieldsChangedDelegate(BaseObject_FieldsChangedEvent);
			myBaseObject.StatusChangedEvent += new StatusChanged(BaseObject_StatusChangedEvent);
		}

		void UnsubscribeFromBaseEvents()
		{
			myBaseObject.FieldsChangedEvent -= new FieldsChangedDelegate(BaseObject_FieldsChangedEvent);
			myBaseObject.StatusChangedEvent -= new StatusChanged(BaseObject_StatusChangedEvent);
		}

		void BaseObject_FieldsChangedEvent(Record record, RecordField[] changedFields)
		{
			// Listeners get this proxy as the sender, not the base record, while the list of
			// changed fields is passed through unchanged.
			if (FieldsChangedEvent != null)
				FieldsChangedEvent(this, changedFields);
		}

		void BaseObject_StatusChangedEvent(StatusSource source)
		{
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		public Record BaseRecord
		{
			get
			{
				return myBaseObject;
			}
		}

		/// <summary>
		/// Follows BaseRecord through nested proxies, e.g. proxy A over proxy B over record R
		/// returns R. A non-proxy record is returned as is, and null gives null.
		/// </summary>
		public static Record FindBaseNonProxyRecord(Record record)
		{
			Record probe = record;
			ProxyRecord probeAsProxyRecord =
				probe as
				ProxyRecord;

			while (probeAsProxyRecord != null)
			{
				probe = probeAsProxyRecord.BaseRecord;
				probeAsProxyRecord = probe as ProxyRecord;
			}

			return
				probe;
		}

		#endregion
	}

	#endregion
}
