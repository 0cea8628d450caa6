/*
 * Wraps a record facet and a symbol-info facet in proxy facets that hand out reference-counted
 * proxy objects, keep a list of every proxy they issued, and can refresh, re-mode or dispose them
 * together. Each Get call fetches a base object, wraps it in a proxy, stores the proxy, then
 * releases the reference the base call returned. The format-definition, ergonomic-name and
 * time-zone-offset proxies take their own reference on the base in their constructors. Proxies
 * report reference-count changes to their parent facet, which drops and disposes a proxy when its
 * count reaches zero. Deserialized proxies find their parent through the ProxyKit in the streaming
 * context and rejoin its list in OnDeserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.CommonCollections;

using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.ProxyKitSupport
{
	/// <summary>
	/// Record facet that returns ProxyRecord wrappers and keeps them in myRecords so they can be
	/// refreshed, switched between snapshot and live mode, or disposed as a group.
	/// </summary>
	public class ProxyRecordFacet : System.IDisposable, RecordFacet
	{
		private RecordFacet myBaseRecordFacet ;
		public ProxyRecordFacet( RecordFacet baseRecordFacet )
		{
			myBaseRecordFacet = baseRecordFacet ;
		}

		/// <summary>
		/// The clone shares the base facet but starts with an empty record list and both snapshot
		/// flags false, because those are fresh instance fields, not copies.
		/// </summary>
		public ProxyRecordFacet Clone()
		{
			return new ProxyRecordFacet( myBaseRecordFacet ) ;
		}
		/// <summary>
		/// Disposes every tracked proxy, then empties the list; a null entry or an object that is
		/// not a ProxyRecord would throw here.
		/// </summary>
		public void Dispose()
		{
			foreach( object rawProxyRecord in myRecords )
			{
				ProxyRecord proxyRecord = rawProxyRecord as ProxyRecord ;
				proxyRecord.Dispose() ;
			}
			myRecords.Clear() ;
		}

		/// <summary>
		/// Always asks the base for the facet's default mode and ignores the force flag, since no
		/// mode is passed in.
		/// </summary>
		public Record GetRecordFor( SymbolName symbol )
		{
			Record baseRecord = myBaseRecordFacet.GetRecordFor( symbol, myIsSnapshot_Default ) ;
			ProxyRecord proxyRecord = new ProxyRecord( this, baseRecord ) ;
			myRecords.Add( proxyRecord ) ;

			// The base call hands back a reference owned by the caller; once the record is wrapped
			// that reference is released here, so the facet does not hold an extra count on the
			// base.
			baseRecord.DecrementRefCount() ;

			return proxyRecord ;
		}
		public Record GetRecordFor( SymbolName symbol, bool isSnapshot )
		{
			// When forcing is on, the caller's requested mode is replaced, e.g. a request for a
			// snapshot with default false and force true yields a live record.
			if( myIsSnapshot_ForceDefault )
			{
				isSnapshot = myIsSnapshot_Default ;
			}
			Record baseRecord = myBaseRecordFacet.GetRecordFor( symbol, isSnapshot ) ;
			ProxyRecord proxyRecord = new ProxyRecord( this, baseRecord ) ;
			myRecords.Add( proxyRecord ) ;

			baseRecord.DecrementRefCount() ;

			return proxyRecord ;
		}
		/// <summary>
		/// Historic records bypass both snapshot flags; the time, aggregation and exact-time
		/// arguments go to the base unchanged.
		/// </summary>
		public Record GetHistoricRecordFor( SymbolName symbol, System.DateTime forWhen, TimeSeriesSuite.Aggregation ag, bool exactTime )
		{
			Record baseRecord = myBaseRecordFacet.GetHistoricRecordFor( symbol, forWhen, ag, exactTime ) ;
			ProxyRecord proxyRecord = new ProxyRecord( this, baseRecord ) ;
			myRecords.Add( proxyRecord ) ;

			baseRecord.DecrementRefCount() ;

			return proxyRecord ;
		}
		/// <summary>
		/// Field lists and throttling come straight from the base facet; the proxy neither caches
		/// nor tracks them.
		/// </summary>
		public RecordField[] GetFields()
		{
			return myBaseRecordFacet.GetFields() ;
		}
		public bool ThrottleRecordUpdates
		{
			get
			{
				return myBaseRecordFacet.ThrottleRecordUpdates ;
			}
			set
			{
				myBaseRecordFacet.ThrottleRecordUpdates = value ;
			}
		}

		/// <summary>
		/// Only a drop to zero has an effect: the proxy leaves the list and is disposed, while
		/// every other increment or decrement is ignored.
		/// </summary>
		internal void RefCountChanged( ProxyRecord source, int prevRefCount, int nextRefCount )
		{
			if( nextRefCount == 0 )
			{
				myRecords.Remove( source ) ;
				source.Dispose() ;
			}
		}
		/// <summary>
		/// Called by a deserialized ProxyRecord so that Refresh, the snapshot flags and Dispose
		/// reach it like a proxy issued by GetRecordFor.
		/// </summary>
		internal void JustDeserialized( ProxyRecord source )
		{
			myRecords.Add( source ) ;
		}

		private ObjectCollection myRecords = new ObjectCollection() ;

		/// <summary>
		/// When true, every mode request is overridden by myIsSnapshot_Default, and changes to the
		/// default are pushed into tracked records.
		/// </summary>
		private bool myIsSnapshot_ForceDefault ;
		public bool IsSnapshot_Default
		{
			get
			{
				return myIsSnapshot_Default ;
			}
			set
			{
				// Setting the same value returns early, so no tracked record is touched.
				if( value == myIsSnapshot_Default )
				{
					return ;
				}

				myIsSnapshot_Default = value ;
				forceDefaultIsSnapshotIfNeeded() ;
			}
		}
		public bool IsSnapshot_ForceDefault
		{
			get
			{
				return myIsSnapshot_ForceDefault ;
			}
			set
			{
				// Turning forcing off leaves tracked records in whatever mode they already have;
				// turning it on pushes the current default into all of them.
				if( value == myIsSnapshot_ForceDefault )
				{
					return ;
				}

				myIsSnapshot_ForceDefault = value ;

				forceDefaultIsSnapshotIfNeeded() ;
			}
		}
		private bool myIsSnapshot_Default = false ;
		public void Refresh()
		{
			// Each entry is cast to Record here, so the list must hold only records.
			foreach( Record record in myRecords )
			{
				record.Refresh() ;
			}
		}

		/// <summary>
		/// Does nothing unless forcing is on; with forcing on and default true, every tracked
		/// record is set to snapshot mode.
		/// </summary>
		private void forceDefaultIsSnapshotIfNeeded()
		{
			if( myIsSnapshot_ForceDefault )
			{
				foreach( Record record in myRecords )
				{
					record.IsSnapshot = myIsSnapshot_Default ;
				}
			}
		}
	}

	/// <summary>
	/// Proxy over a LiveFormatDef that keeps its own reference count, relays the base's property
	/// values and re-raises the base's events with itself as the sender.
	/// </summary>
	[System.Serializable]
	public class ProxyLiveFormatDef : System.IDisposable, LiveFormatDef, StatusSource, RefCounted, System.Runtime.Serialization.ISerializable, IDeserializationCallback
	{
		/// <summary>
		/// Hand-written backing delegates for the FormatDefChanged and StatusChangedEvent events,
		/// updated through the compare-exchange accessors below.
		/// </summary>
		private FormatDefChanged memFormatDefHook ;
		private StatusChanged memSourceStatusHook ;

		private ProxySymbolInfoFacet myParent ;
		private LiveFormatDef myBaseObject ;
		/// <summary>
		/// Starts at 1 for the reference given to the caller; each change is reported to myParent,
		/// which disposes the proxy at zero.
		/// </summary>
		private int myRefCount ;

		internal ProxyLiveFormatDef( ProxySymbolInfoFacet parent, LiveFormatDef baseLiveFormatDef )
		{
			myParent = parent ;
			myBaseObject = baseLiveFormatDef ;
			// The proxy's own reference keeps the base alive after the facet releases the
			// reference the base call returned.
			baseLiveFormatDef.IncrementRefCount() ;

			myRefCount = 1 ;

			SubscribeToBaseEvents() ;
		}
		/// <summary>
		/// The deserialization constructor only restores fields; taking a base reference,
		/// subscribing and registering wait for OnDeserialization, because the base object may not
		/// be fully rebuilt while this constructor runs.
		/// </summary>
		public ProxyLiveFormatDef( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			ProxyKit pk = KitSerializationContextHelpers.GetProxyKitFromStreamingContext( context ) ;
			myParent = pk.SymbolInfoFacet ;

			// A direct cast, so a stored value that is not a LiveFormatDef throws here instead of
			// becoming null.
			myBaseObject = ( LiveFormatDef )info.GetValue( "BaseObject", typeof( System.Object ) ) ;

			// Reference counts are not serialized; a restored proxy always starts with one
			// reference.
			myRefCount = 1 ;
		}
		/// <summary>
		/// Runs after the whole object graph is deserialized, so the base can now be counted and
		/// subscribed to and the proxy added to the parent's list.
		/// </summary>
		public void OnDeserialization( object sender )
		{
			myBaseObject.IncrementRefCount() ;

			SubscribeToBaseEvents() ;

			myParent.JustDeserialized( this ) ;
		}
		/// <summary>
		/// Only the base object is written; subscribers, parent and count are rebuilt on load.
		/// </summary>
		public void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			info.AddValue( "BaseObject", myBaseObject ) ;
		}

		/// <summary>
		/// The null check makes a second call a no-op. Dispose does not touch the proxy's own count
		/// or the parent's list, so the parent can call it while iterating that list. After Dispose
		/// the members that read myBaseObject must not be used.
		/// </summary>
		public void Dispose()
		{
			if( myBaseObject != null )
			{
				UnsubscribeFromBaseEvents() ;
				myBaseObject.DecrementRefCount() ;
				myBaseObject = null ;
			}
		}

		public event FormatDefChanged FormatDefChanged
		{
			add
			{
				// Lock-free add: read the current delegate, build the combined one, and store it
				// only if the field still holds what was read; if another thread changed it in
				// between, retry with the newer value.
				FormatDefChanged a,
								 b = this.memFormatDefHook;
				do
				{
					a = b;
					FormatDefChanged c = (FormatDefChanged)System.Delegate.Combine(a, value);
					b = System.Threading.Interlocked.CompareExchange<FormatDefChanged>(ref this.memFormatDefHook, c, a);
				}
				while ((object)b != (object)a);
			}
			remove
			{
				// Same retry loop as add, using Delegate.Remove; removing a handler that is not
				// subscribed leaves the delegate unchanged.
				FormatDefChanged a, b = this.memFormatDefHook;
				do
				{
					a = b;
					FormatDefChanged c = (FormatDefChanged)System.Delegate.Remove(a, value);
					b = System.Threading.Interlocked.CompareExchange<FormatDefChanged>(ref this.memFormatDefHook, c, a);
				}
				while ((object)b != (object)a);
			}
		}
		public FormatDefinition FormatDef
		{
			get
			{
				return myBaseObject.FormatDef ;
			}
		}
		public bool IsSnapshot
		{
			get
			{
				return myBaseObject.IsSnapshot ;
			}
			set
			{
				myBaseObject.IsSnapshot = value ;
			}
		}
		public void Refresh()
		{
			myBaseObject.Refresh() ;
		}
		public StatusCode StatusCode 
		{
			get
			{
				return myBaseObject.StatusCode ;
			}
		}
		public StatusDescription StatusDescription
		{
			get
			{
				return myBaseObject.StatusDescription ;
			}
		}
		public event StatusChanged StatusChangedEvent
		{
			add
			{
				StatusChanged a,
							  b = this.memSourceStatusHook;
				do
				{
					a = b;
					StatusChanged c = (StatusChanged)System.Delegate.Combine(a, value);
					b = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref this.memSourceStatusHook, c, a);
				}
				while ((object)b != (object)a);
			}
			remove
			{
				StatusChanged a, b = this.memSourceStatusHook;
				do
				{
					a = b;
					StatusChanged c = (StatusChanged)System.Delegate.Remove(a, value);
					b = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref this.memSourceStatusHook, c, a);
				}
				while ((object)b != (object)a);
			}
		}

		/// <summary>
		/// Increments are reported too, though the parent reacts only when the new count is zero.
		/// </summary>
		public void IncrementRefCount()
		{
			int prevRefCount = myRefCount ;
			myRefCount ++ ;
			myParent.RefCountChanged( this, prevRefCount, myRefCount ) ;
		}
		/// <summary>
		/// Going from 1 to 0 makes the parent remove and dispose this proxy, which releases the
		/// base reference taken at construction.
		/// </summary>
		public void DecrementRefCount()
		{
			int prevRefCount = myRefCount ;
			myRefCount -- ;
			myParent.RefCountChanged( this, prevRefCount, myRefCount ) ;
		}
		public int RefCount
		{
			get
			{
				return myRefCount ;
			}
		}

		private void SubscribeToBaseEvents()
		{
			myBaseObject.FormatDefChanged += this.BaseObject_FormatDefChanged ;
			myBaseObject.StatusChangedEvent += this.BaseObject_StatusChangedEvent ;
		}
		private void UnsubscribeFromBaseEvents()
		{
			myBaseObject.FormatDefChanged -= this.BaseObject_FormatDefChanged ;
			myBaseObject.StatusChangedEvent -= this.BaseObject_StatusChangedEvent ;
		}
		/// <summary>
		/// The base's argument is dropped and the proxy passes itself, so subscribers only ever see
		/// the proxy.
		/// </summary>
		private void BaseObject_FormatDefChanged( LiveFormatDef d )
		{
			if (this.memFormatDefHook != null)
			{
				this.memFormatDefHook(this);
			}
		}
		private void BaseObject_StatusChangedEvent( StatusSource source )
		{
			if (this.memSourceStatusHook != null)
			{
				this.memSourceStatusHook(this);
			}
		}
	}

	/// <summary>
	/// Proxy over an ErgonomicName that follows the same counting, event-relay and serialization
	/// pattern as ProxyLiveFormatDef.
	/// </summary>
	[System.Serializable]
	public class ProxyErgonomicName : System.IDisposable, ErgonomicName, RefCounted, StatusSource, System.Runtime.Serialization.ISerializable, IDeserializationCallback
	{
		private ErgonomicNameChanged memErgoNameHook ;
		private StatusChanged memSourceStatusHook ;

		private ProxySymbolInfoFacet myParent ;
		private ErgonomicName myBaseObject ;
		private int myRefCount ;

		internal ProxyErgonomicName( ProxySymbolInfoFacet parent, ErgonomicName baseErgonomicName )
		{
			myParent = parent ;
			myBaseObject = baseErgonomicName ;
			baseErgonomicName.IncrementRefCount() ;

			myRefCount = 1 ;

			// Subscribes inline with the same two handlers that SubscribeToBaseEvents attaches
			// after deserialization.
			myBaseObject.ErgonomicNameChanged += this.BaseObject_ErgonomicNameChanged ;
			myBaseObject.StatusChangedEvent += this.BaseObject_StatusChangedEvent ;
		}
		public ProxyErgonomicName( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			ProxyKit pk = KitSerializationContextHelpers.GetProxyKitFromStreamingContext( context ) ;
			myParent = pk.SymbolInfoFacet ;

			// Uses an as-cast, so a stored value of another type leaves myBaseObject null, and
			// OnDeserialization then throws on IncrementRefCount.
			myBaseObject = info.GetValue("BaseObject", typeof(object)) as ErgonomicName ;

			myRefCount = 1 ;
		}
		public void OnDeserialization( object sender )
		{
			myBaseObject.IncrementRefCount() ;

			SubscribeToBaseEvents() ;

			myParent.JustDeserialized( this ) ;
		}
		public void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			info.AddValue( "BaseObject", myBaseObject ) ;
		}

		/// <summary>
		/// Idempotent; unsubscribes before releasing the base so the base no longer calls into a
		/// disposed proxy.
		/// </summary>
		public void Dispose()
		{
			if( myBaseObject != null )
			{
				UnsubscribeFromBaseEvents() ;
				myBaseObject.DecrementRefCount() ;
				myBaseObject = null ;
			}
		}
		public string ShortName
		{
			get
			{
				return myBaseObject.ShortName ;
			}
		}
		public string LongName
		{
			get
			{
				return myBaseObject.LongName ;
			}
		}
		public event ErgonomicNameChanged ErgonomicNameChanged
		{
			// Compare-exchange retry loop as in ProxyLiveFormatDef; the loop ends once the field
			// held the value this thread read.
			add
			{
				ErgonomicNameChanged a,
									 b = this.memErgoNameHook;
				do
				{
					a = b;
					ErgonomicNameChanged c = (ErgonomicNameChanged)System.Delegate.Combine(a, value);
					b = System.Threading.Interlocked.CompareExchange<ErgonomicNameChanged>(ref this.memErgoNameHook, c, a);
				}
				while ((object)b != (object)a);
			}
			remove
			{
				ErgonomicNameChanged a, b = this.memErgoNameHook;
				do
				{
					a = b;
					ErgonomicNameChanged c = (ErgonomicNameChanged)System.Delegate.Remove(a, value);
					b = System.Threading.Interlocked.CompareExchange<ErgonomicNameChanged>(ref this.memErgoNameHook, c, a);
				}
				while ((object)b != (object)a);
			}
		}
		public bool IsSnapshot
		{
			get
			{
				return myBaseObject.IsSnapshot ;
			}
			set
			{
				myBaseObject.IsSnapshot = value ;
			}
		}
		public void Refresh()
		{
			myBaseObject.Refresh() ;
		}
		public void IncrementRefCount()
		{
			int prevRefCount = myRefCount ;
			myRefCount ++ ;
			myParent.RefCountChanged( this, prevRefCount, myRefCount ) ;
		}
		/// <summary>
		/// Reports to the parent facet, which disposes the proxy when the count reaches zero.
		/// </summary>
		public void DecrementRefCount()
		{
			int prevRefCount = myRefCount ;
			myRefCount -- ;
			myParent.RefCountChanged( this, prevRefCount, myRefCount ) ;
		}
		public int RefCount
		{
			get
			{
				return myRefCount ;
			}
		}
		public StatusCode StatusCode
		{
			get
			{
				return myBaseObject.StatusCode ;
			}
		}
		public StatusDescription StatusDescription
		{
			get
			{
				return myBaseObject.StatusDescription ;
			}
		}
		public event StatusChanged StatusChangedEvent
		{
			add
			{
				StatusChanged a,
							  b = this.memSourceStatusHook;
				do
				{
					a = b;
					StatusChanged c = (StatusChanged)System.Delegate.Combine(a, value);
					b = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref this.memSourceStatusHook, c, a);
				}
				while ((object)b != (object)a);
			}
			remove
			{
				StatusChanged a, b = this.memSourceStatusHook;
				do
				{
					a = b;
					StatusChanged c = (StatusChanged)System.Delegate.Remove(a, value);
					b = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref this.memSourceStatusHook, c, a);
				}
				while ((object)b != (object)a);
			}
		}

		private void SubscribeToBaseEvents()
		{
			myBaseObject.ErgonomicNameChanged += this.BaseObject_ErgonomicNameChanged ;
			myBaseObject.StatusChangedEvent += this.BaseObject_StatusChangedEvent ;
		}
		private void UnsubscribeFromBaseEvents()
		{
			myBaseObject.ErgonomicNameChanged -= this.BaseObject_ErgonomicNameChanged ;
			myBaseObject.StatusChangedEvent -= this.BaseObject_StatusChangedEvent ;
		}
		/// <summary>
		/// Re-raises with the proxy as the source and ignores the base object passed in.
		/// </summary>
		private void BaseObject_ErgonomicNameChanged( ErgonomicName n )
		{
			if (this.memErgoNameHook != null)
			{
				this.memErgoNameHook(this);
			}
		}
		private void BaseObject_StatusChangedEvent( StatusSource source )
		{
			if (this.memSourceStatusHook != null)
			{
				this.memSourceStatusHook(this);
			}
		}
	}

	/// <summary>
	/// Proxy over a TimeZoneOffset that follows the same counting, event-relay and serialization
	/// pattern as the other two proxies.
	/// </summary>
	[System.Serializable]
	public class ProxyTimeZoneOffset : System.IDisposable, TimeZoneOffset, RefCounted, StatusSource, System.Runtime.Serialization.ISerializable, IDeserializationCallback
	{
		private TimeZoneOffsetChanged memTZOffsHook ;
		private StatusChanged memSourceStatusHook ;

		private ProxySymbolInfoFacet myParent ;
		private TimeZoneOffset myBaseObject ;
		private int myRefCount ;

		internal ProxyTimeZoneOffset( ProxySymbolInfoFacet parent, TimeZoneOffset baseTimeZoneOffset )
		{
			myParent = parent ;
			myBaseObject = baseTimeZoneOffset ;
			baseTimeZoneOffset.IncrementRefCount() ;

			myRefCount = 1 ;

			SubscribeToBaseEvents() ;
		}
		public ProxyTimeZoneOffset( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			ProxyKit pk = KitSerializationContextHelpers.GetProxyKitFromStreamingContext( context ) ;
			myParent = pk.SymbolInfoFacet ;

			// The as-cast leaves a null base if the stored value is not a TimeZoneOffset.
			myBaseObject = info.GetValue("BaseObject", typeof(object)) as TimeZoneOffset ;

			myRefCount = 1 ;
		}
		public void OnDeserialization( object sender )
		{
			myBaseObject.IncrementRefCount() ;

			SubscribeToBaseEvents() ;

			myParent.JustDeserialized( this ) ;
		}
		public void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			info.AddValue( "BaseObject", myBaseObject ) ;
		}

		public void Dispose()
		{
			if( myBaseObject != null )
			{
				UnsubscribeFromBaseEvents() ;
				myBaseObject.DecrementRefCount() ;
				myBaseObject = null ;
			}
		}
		/// <summary>
		/// Computes nothing itself; the offset for t comes entirely from the base.
		/// </summary>
		public System.TimeSpan GetOffsetFromUTC( System.DateTime t )
		{
			return myBaseObject.GetOffsetFromUTC( t ) ;
		}
		/// <summary>
		/// Same compare-exchange accessor pattern as the other proxy events.
		/// </summary>
		public event TimeZoneOffsetChanged TimeZoneOffsetChanged
		{
			add
			{
				TimeZoneOffsetChanged a,
									  b = this.memTZOffsHook;
				do
				{
					a = b;
					TimeZoneOffsetChanged c = (TimeZoneOffsetChanged)System.Delegate.Combine(a, value);
					b = System.Threading.Interlocked.CompareExchange<TimeZoneOffsetChanged>(ref this.memTZOffsHook, c, a);
				}
				while ((object)b != (object)a);
			}
			remove
			{
				TimeZoneOffsetChanged a, b = this.memTZOffsHook;
				do
				{
					a = b;
					TimeZoneOffsetChanged c = (TimeZoneOffsetChanged)System.Delegate.Remove(a, value);
					b = System.Threading.Interlocked.CompareExchange<TimeZoneOffsetChanged>(ref this.memTZOffsHook, c, a);
				}
				while ((object)b != (object)a);
			}
		}
		public bool IsSnapshot
		{
			get
			{
				return myBaseObject.IsSnapshot ;
			}
			set
			{
				myBaseObject.IsSnapshot = value ;
			}
		}
		public void Refresh()
		{
			myBaseObject.Refresh() ;
		}
		public void IncrementRefCount()
		{
			int prevRefCount = myRefCount ;
			myRefCount ++ ;
			myParent.RefCountChanged( this, prevRefCount, myRefCount ) ;
		}
		/// <summary>
		/// A decrement that reaches zero disposes this proxy through the parent, releasing the
		/// base.
		/// </summary>
		public void DecrementRefCount()
		{
			int prevRefCount = myRefCount ;
			myRefCount -- ;
			myParent.RefCountChanged( this, prevRefCount, myRefCount ) ;
		}
		public int RefCount
		{
			get
			{
				return myRefCount ;
			}
		}
		public StatusCode StatusCode 
		{
			get
			{
				return myBaseObject.StatusCode ;
			}
		}
		public StatusDescription StatusDescription
		{
			get
			{
				return myBaseObject.StatusDescription ;
			}
		}
		public event StatusChanged StatusChangedEvent
		{
			add
			{
				StatusChanged a,
							  b = this.memSourceStatusHook;
				do
				{
					a = b;
					StatusChanged c = (StatusChanged)System.Delegate.Combine(a, value);
					b = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref this.memSourceStatusHook, c, a);
				}
				while ((object)b != (object)a);
			}
			remove
			{
				StatusChanged a, b = this.memSourceStatusHook;
				do
				{
					a = b;
					StatusChanged c = (StatusChanged)System.Delegate.Remove(a, value);
					b = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref this.memSourceStatusHook, c, a);
				}
				while ((object)b != (object)a);
			}
		}

		private void SubscribeToBaseEvents()
		{
			myBaseObject.TimeZoneOffsetChanged += this.BaseObject_TimeZoneOffsetChanged ;
			myBaseObject.StatusChangedEvent += this.BaseObject_StatusChangedEvent ;
		}
		private void UnsubscribeFromBaseEvents()
		{
			myBaseObject.TimeZoneOffsetChanged -= this.BaseObject_TimeZoneOffsetChanged ;
			myBaseObject.StatusChangedEvent -= this.BaseObject_StatusChangedEvent ;
		}
		/// <summary>
		/// Subscribers receive the proxy, not the base offset that raised the change.
		/// </summary>
		private void BaseObject_TimeZoneOffsetChanged( TimeZoneOffset timeZoneOffset )
		{
			if (this.memTZOffsHook != null)
			{
				this.memTZOffsHook(this);
			}
		}
		private void BaseObject_StatusChangedEvent( StatusSource source )
		{
			if (this.memSourceStatusHook != null)
			{
				this.memSourceStatusHook(this);
			}
		}
	}

	/// <summary>
	/// Symbol-info facet that issues format-definition, ergonomic-name and time-zone-offset
	/// proxies, with one tracking list per kind and the same snapshot flags as ProxyRecordFacet.
	/// </summary>
	public class ProxySymbolInfoFacet : System.IDisposable, SymbolInfoFacet
	{
		public ProxySymbolInfoFacet( SymbolInfoFacet baseSymbolInfoFacet )
		{
			myBaseSymbolInfoFacet = baseSymbolInfoFacet ;
		}

		/// <summary>
		/// The clone shares the base facet but has empty lists and both snapshot flags false.
		/// </summary>
		public ProxySymbolInfoFacet Clone()
		{
			return new ProxySymbolInfoFacet( myBaseSymbolInfoFacet ) ;
		}
		/// <summary>
		/// Disposes format definitions, then names, then offsets, emptying each list after its
		/// loop; the proxies' Dispose does not call back into these lists, so iterating them here
		/// is allowed.
		/// </summary>
		public void Dispose()
		{
			foreach( object rawProxyLiveFormatDef in myLiveFormatDefs )
			{
				ProxyLiveFormatDef proxyLiveFormatDef = rawProxyLiveFormatDef as ProxyLiveFormatDef ;
				proxyLiveFormatDef.Dispose() ;
			}
			myLiveFormatDefs.Clear() ;

			foreach( object rawProxyErgoName in myErgonomicNames )
			{
				ProxyErgonomicName proxyErgoName = rawProxyErgoName as ProxyErgonomicName ;
				proxyErgoName.Dispose() ;
			}
			myErgonomicNames.Clear() ;

			foreach( object rawProxyTZOffset in myTimeZoneOffsets )
			{
				ProxyTimeZoneOffset proxyTZOffset = rawProxyTZOffset as ProxyTimeZoneOffset ;
				proxyTZOffset.Dispose() ;
			}
			myTimeZoneOffsets.Clear() ;
		}

		public bool IsQuotesOnlySymbol( SymbolName s )
		{
			return myBaseSymbolInfoFacet.IsQuotesOnlySymbol( s ) ;
		}
		/// <summary>
		/// Forcing replaces the requested mode; the overload without a flag always uses the
		/// default.
		/// </summary>
		public LiveFormatDef GetFormatDefFor( SymbolName s, bool isSnapshot )
		{
			if (myIsSnapshot_ForceDefault)
            {
                isSnapshot = myIsSnapshot_Default;
            }

            LiveFormatDef baseLiveFormatDef = myBaseSymbolInfoFacet.GetFormatDefFor( s, isSnapshot ) ;
			// The proxy constructor takes its own base reference, so the reference from the base
			// call is released below and the proxy holds the only reference this facet keeps.
			ProxyLiveFormatDef proxyLiveFormatDef = new ProxyLiveFormatDef( this, baseLiveFormatDef ) ;
			myLiveFormatDefs.Add( proxyLiveFormatDef ) ;

			baseLiveFormatDef.DecrementRefCount() ;

			return proxyLiveFormatDef ;
		}
		public LiveFormatDef GetFormatDefFor( SymbolName s )
		{
			LiveFormatDef baseLiveFormatDef = myBaseSymbolInfoFacet.GetFormatDefFor( s, myIsSnapshot_Default );
			ProxyLiveFormatDef proxyLiveFormatDef = new ProxyLiveFormatDef( this, baseLiveFormatDef ) ;
			myLiveFormatDefs.Add( proxyLiveFormatDef ) ;

			baseLiveFormatDef.DecrementRefCount() ;

			return proxyLiveFormatDef ;
		}
		/// <summary>
		/// Follows the same fetch, wrap, track and release order as GetFormatDefFor.
		/// </summary>
		public ErgonomicName GetErgonomicNameFor( SymbolName s, bool isSnapshot )
		{
			if (myIsSnapshot_ForceDefault)
            {
                isSnapshot = myIsSnapshot_Default;
            }

			ErgonomicName baseErgoName = myBaseSymbolInfoFacet.GetErgonomicNameFor( s, isSnapshot ) ;
			ProxyErgonomicName proxyErgoName = new ProxyErgonomicName( this, baseErgoName ) ;
			myErgonomicNames.Add( proxyErgoName ) ;

			baseErgoName.DecrementRefCount() ;

			return proxyErgoName ;
		}
		public ErgonomicName GetErgonomicNameFor( SymbolName s )
		{
			ErgonomicName baseErgoName = myBaseSymbolInfoFacet.GetErgonomicNameFor( s, myIsSnapshot_Default ) ;
			ProxyErgonomicName proxyErgoName = new ProxyErgonomicName( this, baseErgoName ) ;
			myErgonomicNames.Add( proxyErgoName ) ;

			baseErgoName.DecrementRefCount() ;

			return proxyErgoName ;
		}
		/// <summary>
		/// Follows the same fetch, wrap, track and release order as GetFormatDefFor; releasing
		/// before wrapping could drop the base's count to zero before the proxy takes its
		/// reference.
		/// </summary>
		public TimeZoneOffset GetTimeZoneOffsetFor( SymbolName s, bool isSnapshot )
		{
			if (myIsSnapshot_ForceDefault)
            {
                isSnapshot = myIsSnapshot_Default;
            }

			TimeZoneOffset baseTZOffset = myBaseSymbolInfoFacet.GetTimeZoneOffsetFor( s, isSnapshot ) ;
			ProxyTimeZoneOffset proxyTZOffset = new ProxyTimeZoneOffset( this, baseTZOffset ) ;
			myTimeZoneOffsets.Add( proxyTZOffset ) ;

			baseTZOffset.DecrementRefCount() ;

			return proxyTZOffset ;
		}
		public TimeZoneOffset GetTimeZoneOffsetFor( SymbolName s )
		{
			TimeZoneOffset baseTZOffset = myBaseSymbolInfoFacet.GetTimeZoneOffsetFor( s, myIsSnapshot_Default ) ;
			ProxyTimeZoneOffset proxyTZOffset = new ProxyTimeZoneOffset( this, baseTZOffset ) ;
			myTimeZoneOffsets.Add( proxyTZOffset ) ;

			baseTZOffset.DecrementRefCount() ;

			return proxyTZOffset ;
		}

		/// <summary>
		/// One overload per proxy type keeps each proxy in its own list; reaching zero removes and
		/// disposes it.
		/// </summary>
		internal void RefCountChanged( ProxyLiveFormatDef source, int prevRefCount, int nextRefCount )
		{
			if( nextRefCount == 0 )
			{
				myLiveFormatDefs.Remove( source ) ;
				source.Dispose() ;
			}
		}
		/// <summary>
		/// Registers a proxy rebuilt by deserialization so that group refresh, mode changes and
		/// disposal reach it.
		/// </summary>
		internal void JustDeserialized( ProxyLiveFormatDef source )
		{
			myLiveFormatDefs.Add( source ) ;
		}
		internal void RefCountChanged( ProxyErgonomicName source, int prevRefCount, int nextRefCount )
		{
			if( nextRefCount == 0 )
			{
				myErgonomicNames.Remove( source ) ;
				source.Dispose() ;
			}
		}
		internal void JustDeserialized( ProxyErgonomicName source )
		{
			myErgonomicNames.Add( source ) ;
		}
		internal void RefCountChanged( ProxyTimeZoneOffset source, int prevRefCount, int nextRefCount )
		{
			if( nextRefCount == 0 )
			{
				myTimeZoneOffsets.Remove( source ) ;
				source.Dispose() ;
			}
		}
		internal void JustDeserialized( ProxyTimeZoneOffset source )
		{
			myTimeZoneOffsets.Add( source ) ;
		}

		private SymbolInfoFacet myBaseSymbolInfoFacet ;
		private ObjectCollection myLiveFormatDefs = new ObjectCollection() ;
		private ObjectCollection myErgonomicNames = new ObjectCollection() ;
		private ObjectCollection myTimeZoneOffsets = new ObjectCollection() ;

		private bool myIsSnapshot_ForceDefault ;
		public bool IsSnapshot_Default
		{
			get
			{
				return myIsSnapshot_Default ;
			}
			set
			{
				if( value == myIsSnapshot_Default )
				{
					return ;
				}

				myIsSnapshot_Default = value ;
				forceDefaultIsSnapshotIfNeeded() ;
			}
		}
		public bool IsSnapshot_ForceDefault
		{
			get
			{
				return myIsSnapshot_ForceDefault ;
			}
			set
			{
				if( value == myIsSnapshot_ForceDefault )
				{
					return ;
				}

				myIsSnapshot_ForceDefault = value ;

				forceDefaultIsSnapshotIfNeeded() ;
			}
		}
		private bool myIsSnapshot_Default = false ;
		/// <summary>
		/// Refreshes all three kinds in turn; entries are cast to the interface type, so each list
		/// must hold only its own kind.
		/// </summary>
		public void Refresh()
		{
			foreach( LiveFormatDef liveFormatDef in myLiveFormatDefs )
			{
				liveFormatDef.Refresh() ;
			}
			foreach( ErgonomicName ergonomicName in myErgonomicNames )
			{
				ergonomicName.Refresh() ;
			}
			foreach( TimeZoneOffset timeZoneOffset in myTimeZoneOffsets )
			{
				timeZoneOffset.Refresh() ;
			}
		}
		/// <summary>
		/// Pushes the default mode into every tracked proxy of all three kinds, but only while
		/// forcing is on; otherwise proxies keep their current mode.
		/// </summary>
		private void forceDefaultIsSnapshotIfNeeded()
		{
			if( myIsSnapshot_ForceDefault )
			{
				foreach( LiveFormatDef liveFormatDef in myLiveFormatDefs )
				{
					liveFormatDef.IsSnapshot = myIsSnapshot_Default ;
				}
				foreach( ErgonomicName ergonomicName in myErgonomicNames )
				{
					ergonomicName.IsSnapshot = myIsSnapshot_Default ;
				}
				foreach( TimeZoneOffset timeZoneOffset in myTimeZoneOffsets )
				{
					timeZoneOffset.IsSnapshot = myIsSnapshot_Default ;
				}
			}
		}
	}
}
