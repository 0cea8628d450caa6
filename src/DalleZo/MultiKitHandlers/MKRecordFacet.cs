/*
 * Routes RecordFacet calls made on a set of kits to the right kit. A symbol of the form
 * "prefix@symbol" whose prefix names a kit goes straight to that kit. Any other symbol goes to a
 * MultiRecordSymbolContainmentProxy, which waits for MultiSymbolResolver to pick the kit and then
 * builds its inner record. Records from a chosen kit are wrapped in MultiRecordSymbolNameProxy,
 * which puts the kit prefix back onto symbol-typed field values. GetFields merges the fields of
 * all kits, the throttle flag is kept in a static and pushed to every RecordFacet kit, and any
 * other member is served by the first kit.
 */
using System;
using System.Reflection;
using System.Collections;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.MultiKitHandlers
{
	[MultiFacetHandlerClass(typeof(RecordFacet))]
	public class MultiRecordFacet
	{
		/// <summary>
		/// Shared by all handler calls, starting at true; the getter returns this value and never
		/// asks a kit, so it reflects the last value set through this handler.
		/// </summary>
		private static bool ourThrottleRecordUpdates = true;

        /// <summary>
        /// One handler receives every RecordFacet member called on the kit set and tells them apart
        /// by method.Name; names starting with "get_" or "set_" are property accessors.
        /// </summary>
        [MultiFacetHandlerMethod(typeof(RecordFacet))]
        public static Object MultiRecordFacetHandler(Kit[] kits, MethodInfo method, Object[] parameters)
		{
			if (method.Name == "GetRecordFor")
			{
				SymbolName symbolName = (SymbolName) parameters[0];
				String root = symbolName.ToString();
				
                // The snapshot argument is optional: when it is absent, the kit's one-argument
                // overload is invoked.
                Object objIsSnapshot = parameters.Length > 1 ? parameters[1] : null;

				// Example: for "abc@xyz" and a kit with KitPrefix "ABC", seq.Kit is that kit and
				// seq.SymbolName is the decoded "xyz"; with no matching prefix, seq.Kit is null.
				MultiSymbolSegmenter seq = new MultiSymbolSegmenter(kits, root);
				if (seq.Kit != null)
				{
					Object[] objs;
					if (objIsSnapshot != null)
					{
						objs = new Object[2];
						// The kit gets the symbol without its prefix; the wrapping proxy adds the
						// prefix again when symbol fields are read.
						objs[0] = new SymbolName(seq.SymbolName); 
						objs[1] = objIsSnapshot;
					}
					else
					{
						objs = new Object[1];
						objs[0] = new SymbolName(seq.SymbolName); 
					}

					// The proxy is built while the handler still holds the record that Invoke
					// returned; only after that is the handler's reference given up with
					// DecrementRefCount.
					Record orgrec = (Record) method.Invoke(seq.Kit, objs);
					MultiRecordSymbolNameProxy mrsnr = new MultiRecordSymbolNameProxy(orgrec, seq.KitId);
					orgrec.DecrementRefCount();
					return mrsnr;
				}
				else
				{
					// No prefix matched, so the choice of kit is left to MultiSymbolResolver; the
					// original symbol, still undecoded, is passed on.
					return new MultiRecordSymbolContainmentProxy(kits, (SymbolName) parameters[0], objIsSnapshot);
				}
			}
			else if (method.Name == "GetHistoricRecordFor")
			{
				// Historic lookups always take four arguments: symbol, point in time, aggregation
				// and the exact-time flag.
				String root = ((SymbolName) parameters[0]).ToString();
				Object forWhen = (parameters[1]);
				Object ag = (parameters[2]);
				Object exactTime = (parameters[3]);
				
				MultiSymbolSegmenter seq = new MultiSymbolSegmenter(kits, root);
				if (seq.Kit != null)
				{
					Object[] objs;
					objs = new Object[4];
					objs[0] = new SymbolName(seq.SymbolName); 
					objs[1] = forWhen;
					objs[2] = ag;
					objs[3] = exactTime;

					Record orgrec = (Record) method.Invoke(seq.Kit, objs);
					MultiRecordSymbolNameProxy mrsnr = new MultiRecordSymbolNameProxy(orgrec, seq.KitId);
					orgrec.DecrementRefCount();
					return mrsnr;
				}
				else
				{
					// The boxed arguments are unboxed here so that the historic constructor
					// overload is chosen.
					return new MultiRecordSymbolContainmentProxy(kits, (SymbolName) parameters[0], (DateTime) forWhen, (Aggregation) ag, (bool) exactTime);
				}
			}
			else if (method.Name == "GetFields")
			{
				// Fields are merged in kit order, and Contains compares with Equals, so a field
				// reported by several kits appears once, at its first position.
				ArrayList fields = new ArrayList();

				foreach (Kit kit in kits)
				{
					if (kit is RecordFacet)
					{
						RecordField[] rf = ((RecordFacet)kit).GetFields();
						foreach (RecordField r in rf)
						{
							if (! fields.Contains(r))
							{
								fields.Add(r);
							}
						}
					}
				}

				return (RecordField[]) fields.ToArray(typeof(RecordField));
			}
			else if (method.Name == "set_ThrottleRecordUpdates")
			{
				// The flag is stored before it is forwarded, so the getter returns the new value
				// even when no kit is a RecordFacet.
				MultiRecordFacet.ourThrottleRecordUpdates = (bool) parameters[0];
				foreach (Kit kit in kits)
				{
					if (kit is RecordFacet)
					{
						((RecordFacet)kit).ThrottleRecordUpdates = (bool) parameters[0];
					}
				}
				return null;
			}
			else if (method.Name == "get_ThrottleRecordUpdates")
			{
				return MultiRecordFacet.ourThrottleRecordUpdates;
			}

			// Every other member is answered by the first kit alone.
			return method.Invoke(kits[0], parameters);
		}
	}


	/// <summary>
	/// Stands in for a record whose kit is chosen by MultiSymbolResolver. Until an inner record
	/// exists, it reports PARTIAL status (or ERROR if no kit owns the symbol), returns undefined
	/// field values, and lists the fields of all kits. After that, it delegates to a
	/// MultiRecordSymbolNameProxy and relays its status and field changes.
	/// </summary>
	class MultiRecordSymbolContainmentProxy : DalleZo.Avalanche.Utility.RefCountedStatusSource, Record
	{
		public MultiRecordSymbolContainmentProxy(Kit[] kits, SymbolName symbolName, Object objIsSnapshot)
		{
			// The shared resolver is set up with the first kit set that reaches here; later
			// proxies reuse that setup whatever kits they are given.
			if (! MultiSymbolResolver.Instance.IsInitialized)
			{
				MultiSymbolResolver.Instance.Init(kits);
			}

			mySymbolName = symbolName;
			myObjIsSnapshot = objIsSnapshot;
			myKits = kits;
			// The resolver can have the answer already, which is handled below, or deliver it
			// later through SymbolResolvedEvent, which is handled in OnSymbolResolved.
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);

			// A resolved result with no kit gives an Error status and no inner record, so fields
			// read as undefined.
			if (mySymbolResolver.Resolved)
			{
				if (mySymbolResolver.ResolvedToKit != null)
				{
					RecordFacet resolvedFacet = (RecordFacet) mySymbolResolver.ResolvedToKit;
					Record record2 = (myObjIsSnapshot != null) ? resolvedFacet.GetRecordFor(mySymbolName, (bool) myObjIsSnapshot) 
						: resolvedFacet.GetRecordFor(mySymbolName);

					myInnerObject = new MultiRecordSymbolNameProxy(record2, mySymbolResolver.ResolvedToKit.KitPrefix);

					record2.DecrementRefCount();
					// Copies the inner record's current status now, because the status handler
					// subscribed on the next line would only see later changes.
					this.OnInnerObjectStatusChanged(null);
					myInnerObject.StatusChangedEvent += new DalleZo.Avalanche.StatusChanged(this.OnInnerObjectStatusChanged);
					myInnerObject.FieldsChangedEvent += new FieldsChangedDelegate(this.OnInnerObjectFieldsChanged);
					return;
				}
				SetStatus(DalleZo.Avalanche.StatusCode.ERROR, new SimpleStatusDescription("Symbol does not belong to any kit"));
			}
			else
			{
				// The status stays PARTIAL until OnSymbolResolved replaces it with the inner
				// record's status or with ERROR.
				base.SetStatus(DalleZo.Avalanche.StatusCode.PARTIAL, new SimpleStatusDescription("Resolving symbol"));
				mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(this.OnSymbolResolved);
			}
		}

		/// <summary>
		/// Follows the same flow as the snapshot constructor, but stores the historic parameters so
		/// that a later resolution can ask for a historic record too.
		/// </summary>
		public MultiRecordSymbolContainmentProxy(Kit[] kits, SymbolName symbolName, DateTime forWhen, Aggregation ag, bool exactTime)
		{
			if (! MultiSymbolResolver.Instance.IsInitialized)
			{
				MultiSymbolResolver.Instance.Init(kits);
			}

			mySymbolName = symbolName;
			myObjIsSnapshot = null;
			this.myIsHistoric = true;
			this.myDateTime = forWhen;
			this.myExactTime = exactTime;
			this.myAggregation = ag;
			myKits = kits;
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);

			if (mySymbolResolver.Resolved)
			{
				if (mySymbolResolver.ResolvedToKit != null)
				{
					RecordFacet resolvedFacet = (RecordFacet) mySymbolResolver.ResolvedToKit;
					Record record2 = resolvedFacet.GetHistoricRecordFor(mySymbolName, myDateTime, myAggregation, myExactTime);
				
					myInnerObject = new MultiRecordSymbolNameProxy(record2, mySymbolResolver.ResolvedToKit.KitPrefix);

					record2.DecrementRefCount();
					this.OnInnerObjectStatusChanged(null);
					myInnerObject.StatusChangedEvent += new DalleZo.Avalanche.StatusChanged(this.OnInnerObjectStatusChanged);
					myInnerObject.FieldsChangedEvent += new FieldsChangedDelegate(this.OnInnerObjectFieldsChanged);
					return;
				}
				SetStatus(DalleZo.Avalanche.StatusCode.ERROR, new SimpleStatusDescription("Symbol does not belong to any kit"));
			}
			else
			{
				base.SetStatus(DalleZo.Avalanche.StatusCode.PARTIAL, new SimpleStatusDescription("Resolving symbol"));
				mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(this.OnSymbolResolved);
			}
		}

		public bool Initialized
		{
			get
			{
				// False while the symbol is being resolved and after an ERROR, because no inner
				// record exists then.
				return myInnerObject != null && myInnerObject.Initialized ;
			}
		}

		public bool IsSnapshot
		{
			get
			{
				if (myInnerObject != null)
				{
					return myInnerObject.IsSnapshot ;
				}
				else 
				{
					// Before resolution this returns the requested flag; a missing flag (null)
					// reads as false.
					return (myObjIsSnapshot != null && (bool) myObjIsSnapshot);
				}
			}
			set 
			{
				// The value is kept so that a record created on a later resolution is requested
				// with this flag.
				myObjIsSnapshot = value;
				if (myInnerObject != null)
				{
					myInnerObject.IsSnapshot = value;
				}
			}
		}

		public void Refresh()
		{
			if (myInnerObject != null)
			{
				myInnerObject.Refresh() ;
			}
		}

		/// <summary>
		/// Each accessor retries its combine or remove whenever another thread changed
		/// myFieldsChangedDelegate between the read and the compare-exchange, so concurrent
		/// subscriptions are not lost.
		/// </summary>
		public event FieldsChangedDelegate FieldsChangedEvent
		{
			add
			{
				FieldsChangedDelegate delegate2;
				FieldsChangedDelegate delegate3 = this.myFieldsChangedDelegate;
				
				do
				{
					delegate2 = delegate3;
					FieldsChangedDelegate delegate4 = ((FieldsChangedDelegate) Delegate.Combine(delegate2, value));
					delegate3 = System.Threading.Interlocked.CompareExchange<FieldsChangedDelegate>(ref this.myFieldsChangedDelegate, delegate4, delegate2);
				}
				while (delegate3 != delegate2);
			}
			remove
			{
				FieldsChangedDelegate delegate2;
				FieldsChangedDelegate delegate3 = this.myFieldsChangedDelegate;
				
				do
				{
					delegate2 = delegate3;
					FieldsChangedDelegate delegate4 = ((FieldsChangedDelegate) Delegate.Remove(delegate2, value));
					delegate3 = System.Threading.Interlocked.CompareExchange<FieldsChangedDelegate>(ref this.myFieldsChangedDelegate, delegate4, delegate2);
				}
				while (delegate3 != delegate2);
			}
		}

		public RecordField[] GetFields()
		{
			if (myInnerObject == null)
			{
				// Without an inner record the union of every RecordFacet kit's fields is returned,
				// because any of those kits could end up serving the symbol.
				RecordFieldSet recordFieldSet = new RecordFieldSet();
				foreach (Kit kit in myKits)
				{
					RecordFacet recordFacet = kit as RecordFacet;
					if (recordFacet != null)
					{
						recordFieldSet.AddRange(recordFacet.GetFields());
					}
				}
				return recordFieldSet.AsArray;
			}
			else 
			{
				return myInnerObject.GetFields();
			}
		}

		public Object ReadField(RecordField field)
		{
			// SYMBOL always reads as the name given to the constructor, not as the inner proxy's
			// kit-prefixed value.
			if (field ==  DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL)
			{
				return mySymbolName;
			}
			else 
			{
				if (myInnerObject == null)
				{
					return field.UndefinedValue ;
				}
				else 
				{
					return myInnerObject.ReadField(field) ;
				}
			}
		}
		
		/// <summary>
		/// Detaches this object's handlers from the resolver and from the inner proxy before
		/// releasing each of them.
		/// </summary>
		protected override void dispose()
		{
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(this.OnSymbolResolved);
			mySymbolResolver.DecrementRefCount ();
			
			if (myInnerObject != null)
			{
				myInnerObject.StatusChangedEvent -= new DalleZo.Avalanche.StatusChanged(this.OnInnerObjectStatusChanged);
				myInnerObject.FieldsChangedEvent -= new FieldsChangedDelegate(this.OnInnerObjectFieldsChanged);
				myInnerObject.DecrementRefCount ();
			}
		}

		/// <summary>
		/// The handler removes itself first, so it runs once. It then builds the inner record the
		/// same way the constructors do, copies the status and raises FieldsChanged with the
		/// resolved field list, so listeners that saw the union of all kits' fields learn the
		/// actual set.
		/// </summary>
		private void OnSymbolResolved(SymbolName symbolName, Kit kit)
		{
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(this.OnSymbolResolved);

			if (mySymbolResolver.ResolvedToKit != null)
			{
				RecordFacet resolvedFacet = (RecordFacet) mySymbolResolver.ResolvedToKit;
				Record record2;

				if (myIsHistoric)
				{
					record2 = resolvedFacet.GetHistoricRecordFor(mySymbolName, myDateTime, myAggregation, myExactTime);
				}
				else 
				{
					record2 = (myObjIsSnapshot != null) ? resolvedFacet.GetRecordFor(mySymbolName, (bool) myObjIsSnapshot) 
						: resolvedFacet.GetRecordFor(mySymbolName);
				}

				myInnerObject = new MultiRecordSymbolNameProxy(record2, mySymbolResolver.ResolvedToKit.KitPrefix);

				record2.DecrementRefCount();
				myInnerObject.StatusChangedEvent += new DalleZo.Avalanche.StatusChanged(this.OnInnerObjectStatusChanged);
				myInnerObject.FieldsChangedEvent += new FieldsChangedDelegate(this.OnInnerObjectFieldsChanged);
				OnInnerObjectStatusChanged(null);
				OnInnerObjectFieldsChanged(null, GetFields());
			}
			else
			{
				SetStatus(DalleZo.Avalanche.StatusCode.ERROR, new SimpleStatusDescription("Symbol does not belong to any kit"));
			}
		}

		/// <summary>
		/// The source argument is ignored and the status is read from myInnerObject, so this must
		/// only run after myInnerObject is set.
		/// </summary>
		private void OnInnerObjectStatusChanged(DalleZo.Avalanche.StatusSource source)
		{
			SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
		}


		private void OnInnerObjectFieldsChanged(Record record, RecordField[] changedFields)
		{
			// Reading the delegate into a local means a concurrent unsubscribe cannot set the
			// field to null between the check and the call.
			FieldsChangedDelegate changedDelegate = this.myFieldsChangedDelegate;
			if (changedDelegate != null)
			{
				changedDelegate(this, changedFields);
			}
		}
		
		private FieldsChangedDelegate myFieldsChangedDelegate;
		private SymbolResolver mySymbolResolver;
		private Record myInnerObject;
		private SymbolName mySymbolName;
		private Kit[] myKits;
		/// <summary>
		/// Holds a boxed bool, or null when no snapshot argument was given.
		/// </summary>
		private Object myObjIsSnapshot;
		private bool myIsHistoric;
		private DateTime myDateTime;
		private Aggregation myAggregation;
		private bool myExactTime;
	}

	/// <summary>
	/// Wraps a kit's record so that symbol-typed field values carry the kit id: with id "ABC", a
	/// value whose Normalized form is "xyz" reads as "ABC@xyz". Other fields, and null values, pass
	/// through unchanged.
	/// </summary>
	class MultiRecordSymbolNameProxy : RecordProxy
	{
		public MultiRecordSymbolNameProxy(Record baseRecord, String kitId) : base(baseRecord)
		{
			myKitId = kitId; 
			// An empty id is treated as no id, so symbols are then returned without a prefix.
			if (myKitId != null && myKitId.Length == 0)
				myKitId = null;
		}

		public override Object ReadField(RecordField field)
		{
			Object o = base.ReadField(field);
			if (myKitId != null && o != null && field.FieldType == typeof(DalleZo.Avalanche.SymbolName))
			{
				SymbolName s = (SymbolName) o;
				String name = myKitId + "@" + s.Normalized;
				return new SymbolName(name);
			}
			else
			{
				return o;
			}
		}

		private String myKitId;
	}
}
