/*
 * Serves a random-access time series for a symbol whose owning kit may not be known yet, by
 * deferring to a shared symbol resolver and then wrapping the series that the resolved kit
 * returns. The constructor initializes the shared MultiSymbolResolver from the kits if needed and
 * gets a resolver for the symbol. If the resolver is already done, the inner series is fetched at
 * once; otherwise the proxy stays Pending until SymbolResolvedEvent fires. Once an inner series
 * exists, its status is copied into this proxy and the proxy registers itself as the inner series'
 * listener, relaying bar and chunk callbacks to its own listeners. Dispose detaches from the inner
 * series and releases the resolver reference.
 */
namespace DalleZo.MultiKitHandlers
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	
	using DalleZo.Avalanche;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Avalanche.KitSupport;
	using DalleZo.Avalanche.TimeSeriesSuite;

	/*=================================================================================
		Class:        MultiRandomAccessTimeSeriesSymbolContainmentProxy
		Description:  This class implements a multi symbol, reversible, currentizable 
						RandomAccessTimeSeries over multiple kits.  It is created only in 
						the event that a derived symbol (i.e. M1<1>) is requested over a
						multi symbol.
	*=================================================================================*/
	class MultiRandomAccessTimeSeriesSymbolContainmentProxy : DisposableStatusSource,
		RandomAccessTimeSeries, RandomAccessTimeSeriesListener
	{
		/*==============================================================================
					Private members
		==============================================================================*/

		private SymbolName mySymbolName;
		/// <summary>
		/// Kept so the tail request can be made later, from OnSymbolResolved, with the same
		/// arguments the caller gave.
		/// </summary>
		private Aggregation myAggregation;
		/// <summary>
		/// Built once from the aggregation and used only by Fields and DefaultField while no inner
		/// series exists.
		/// </summary>
		private TimeSeriesProperties myTimeSeriesProperties;
		private int myNumBars;
		/// <summary>
		/// Handed straight to the kit's GetRandomAccessTimeSeriesTail call; it is separate from the
		/// listeners added through AddListener.
		/// </summary>
		private RandomAccessTimeSeriesListener myRandomAccessTimeSeriesListener;
		private SymbolResolver mySymbolResolver;
		/// <summary>
		/// Stays null until the symbol resolves to a kit; every forwarding member checks it first.
		/// </summary>
		private RandomAccessTimeSeries myInnerObject;

		/// <summary>
		/// Listeners registered through AddListener; the On* callbacks relay each inner-series
		/// event to every entry in order.
		/// </summary>
		private ArrayList myListeners = new ArrayList();


		/*==============================================================================
					Construction
		==============================================================================*/
		internal MultiRandomAccessTimeSeriesSymbolContainmentProxy(Kit[] kits, SymbolName symbolName,
			Aggregation aggregation, int numBars, RandomAccessTimeSeriesListener listener)
		{
			// Init the resolver if we have to
			if(!MultiSymbolResolver.Instance.IsInitialized)
			{
				// Only the first proxy to run initializes the shared resolver, so later calls with
				// a different kit array do not reinitialize it.
				MultiSymbolResolver.Instance.Init(kits);
			}

			// Save off our vars
			mySymbolName = symbolName;
			myAggregation = aggregation;
			myTimeSeriesProperties = new SimpleTimeSeriesProperties(myAggregation);
			myNumBars = numBars;
			myRandomAccessTimeSeriesListener = listener;
			
			// Resolve our symbol
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);

			// How did it go?
			if(mySymbolResolver.Resolved)
			{
				// Already resolved
				if(mySymbolResolver.ResolvedToKit != null)
				{
					// The resolved kit is cast to RandomAccessTimeSeriesFacet, so a kit that does
					// not implement it raises an InvalidCastException here.
					myInnerObject = ((RandomAccessTimeSeriesFacet)mySymbolResolver.ResolvedToKit).GetRandomAccessTimeSeriesTail(mySymbolName, myAggregation, 
						myNumBars, myRandomAccessTimeSeriesListener);

					// Copies the inner series' current status now, before subscribing, so this
					// proxy does not keep its earlier status until the next change.
					OnInnerObjectStatusChanged(null);
					ConnectEvents();
				}
				else
				{
					// Resolution finished without finding an owner, so no inner series is ever
					// created and reads stay in their null-inner behaviour.
					SetStatus(StatusCode.Error, new SimpleStatusDescription("Symbol does not belong to any kit"));
				}
			}
			else
			{
				// Not resolved, we must wait until the resolver is resolved
				SetStatus(StatusCode.Pending, new SimpleStatusDescription("Resolving symbol"));
				
				// Resolution will complete later; OnSymbolResolved then creates the inner series.
				mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(OnSymbolResolved);
			}
		}


		/*==============================================================================
					Implementation of DisposableStatusSource
		==============================================================================*/
		public override void Dispose()
		{
			// Disconnect and dispose of our inner object if we have one
			if(myInnerObject != null)
			{
				// Unhooks the status handler and removes this proxy as a listener before disposal,
				// so the disposed series cannot call back into it.
				DisconnectEvents();
				myInnerObject.Dispose();
			}

			// Cleanup the resolver
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
			// Releases this proxy's hold on the shared resolver; this runs whether or not the
			// symbol ever resolved.
			mySymbolResolver.DecrementRefCount();
		}


		/*==============================================================================
					Private methods
		==============================================================================*/

		/*==============================================================================
			Method:   OnSymbolResolved
		==============================================================================*/
		private void OnSymbolResolved(SymbolName symbolName, Kit kit)
		{
			// Unsubscribes first so the handler runs only once for this proxy.
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);

			// Reads ResolvedToKit from the resolver rather than the kit argument; a null means no
			// kit owns the symbol.
			if(mySymbolResolver.ResolvedToKit != null)
			{
				// Get the ERATS
				myInnerObject = ((RandomAccessTimeSeriesFacet)mySymbolResolver.ResolvedToKit).GetRandomAccessTimeSeriesTail(mySymbolName, myAggregation, 
					myNumBars, myRandomAccessTimeSeriesListener);

				// Same order as the constructor: copy the current status, then subscribe to later
				// changes.
				OnInnerObjectStatusChanged(null);
				ConnectEvents();
			}
			else
			{
				SetStatus(StatusCode.Error, new SimpleStatusDescription("Symbol does not belong to any kit"));
			}
		}

		/*==============================================================================
			Method:   OnInnerObjectStatusChanged
		==============================================================================*/
		private void OnInnerObjectStatusChanged(StatusSource source)
		{
			// Ignores the source argument and reads myInnerObject, so it may only run once the
			// inner series exists.
			SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
		}


		/*==============================================================================
			Method:   OnBarAdded
		==============================================================================*/
		public void OnBarAdded(DateTime t)
		{
			// Relays to every registered listener in the order they were added; the same pattern
			// is used by the three callbacks below.
			foreach(RandomAccessTimeSeriesListener listener in myListeners)
			{
				listener.OnBarAdded(t);
			}
		}

		/*==============================================================================
			Method:   OnAllChunksReceived
		==============================================================================*/
		public void OnAllChunksReceived()
		{
			foreach(RandomAccessTimeSeriesListener listener in myListeners)
			{
				listener.OnAllChunksReceived();
			}
		}

		/*==============================================================================
			Method:   OnBarChanged
		==============================================================================*/
		public void OnBarChanged(DateTime t)
		{
			foreach(RandomAccessTimeSeriesListener listener in myListeners)
			{
				listener.OnBarChanged(t);
			}
		}

		/*==============================================================================
			Method:   OnChunkReceived
		==============================================================================*/
		public void OnChunkReceived()
		{
			foreach(RandomAccessTimeSeriesListener listener in myListeners)
			{
				listener.OnChunkReceived();
			}
		}


		// These methods wire in and out our inner timeseries object
		/*==============================================================================
			Method:   ConnectEvents
		==============================================================================*/
		private void ConnectEvents()
		{
			// The proxy subscribes to status changes and adds itself as a listener, which is how
			// bar and chunk events reach myListeners.
			myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
			myInnerObject.AddListener(this);
		}

		/*==============================================================================
			Method:   DisconnectEvents
		==============================================================================*/
		private void DisconnectEvents()
		{
			// Mirrors ConnectEvents exactly; removing a delegate built from the same method
			// matches the one added earlier.
			myInnerObject.StatusChangedEvent -= new StatusChanged(OnInnerObjectStatusChanged);
			myInnerObject.Remove(this);
		}

		
	#region Implementation of RandomAccessTimeSeries

		/*==============================================================================
			Method:   GetTimeAt
		==============================================================================*/
		public DateTime GetTimeAt(int index)
		{
			// Before the symbol resolves there is no series to read, so this and the other indexed
			// reads throw.
			if(myInnerObject == null)
			{
				throw new Exception("not implemented");
			}

			return myInnerObject.GetTimeAt(index);
		}

		/*==============================================================================
			Method:   Count
		==============================================================================*/
		public int Count
		{
			get
			{
				// Reports zero bars until the inner series exists, so callers that loop up to
				// Count read nothing before resolution.
				return myInnerObject == null ? 0 : myInnerObject.Count;
			}
		}

		/*==============================================================================
			Method:   GetSessions
		==============================================================================*/
		public CanonicalSession[] GetSessions()
		{
			if(myInnerObject == null)
			{
				throw new Exception("not implemented");
			}

			return myInnerObject.GetSessions();
		}

		/*==============================================================================
			Method:   ReadIntFieldAt
		==============================================================================*/
		public int ReadIntFieldAt(int index, TimeSeriesField field)
		{
			if(myInnerObject == null)
			{
				throw new Exception("not implemented");
			}

			return myInnerObject.ReadIntFieldAt(index, field);
		}

		/*==============================================================================
			Method:   ReadLongFieldAt
		==============================================================================*/
		public long ReadLongFieldAt(int index, TimeSeriesField field)
		{
			if(myInnerObject == null)
			{
				throw new Exception("not implemented");
			}

			return myInnerObject.ReadLongFieldAt(index, field);
		}

		/*==============================================================================
			Method:   ReadDoubleFieldAt
		==============================================================================*/
		public double ReadDoubleFieldAt(int index, TimeSeriesField field)
		{
			if(myInnerObject == null)
			{
				throw new Exception("not implemented");
			}

			return myInnerObject.ReadDoubleFieldAt(index, field);
		}

		/*==============================================================================
			Method:   ReadFieldAt
		==============================================================================*/
		public object ReadFieldAt(int index, TimeSeriesField field)
		{
			if(myInnerObject == null)
			{
				throw new Exception("not implemented");
			}

			return myInnerObject.ReadFieldAt(index, field);
		}

		/*==============================================================================
			Method:   RequestMoreBars
		==============================================================================*/
		public void RequestMoreBars(int numBars)
		{
			// More bars can only be requested from a resolved series; before that the call throws
			// like the reads.
			if(myInnerObject == null)
			{
				throw new Exception("not implemented");
			}

			myInnerObject.RequestMoreBars(numBars);
		}

		/*==============================================================================
			Method:   AddListener
		==============================================================================*/
		public void AddListener(RandomAccessTimeSeriesListener listener)
		{
			// Listeners added here receive events only after resolution, when the inner series
			// starts calling back into this proxy.
			myListeners.Add(listener);
		}

		/*==============================================================================
			Method:   Remove
		==============================================================================*/
		public void Remove(RandomAccessTimeSeriesListener listener)
		{
			myListeners.Remove(listener);
		}

	#endregion

	#region Implementation of FieldCollection

		/*==============================================================================
			Method:   Fields
		==============================================================================*/
		public TimeSeriesField[] Fields
		{
			get
			{
				if(myInnerObject == null)
				{
					// Before resolution the field list is asked of the resolver's default kit,
					// using the stored symbol and properties built from the aggregation.
					return ((TimeSeriesFacet)MultiSymbolResolver.Instance.DefaultKit).GetFieldsFor(mySymbolName, 
						myTimeSeriesProperties);
				}
				else
				{
					return myInnerObject.Fields;
				}
			}
		}

		/*==============================================================================
			Method:   DefaultField
		==============================================================================*/
		public TimeSeriesField DefaultField
		{
			get
			{
				if(myInnerObject == null)
				{
					// Same fallback as Fields: the default kit supplies the default field until
					// the real series is available.
					return ((TimeSeriesFacet)MultiSymbolResolver.Instance.DefaultKit).
						GetDefaultFieldFor(mySymbolName, myTimeSeriesProperties);
				}
				else
				{
					return myInnerObject.DefaultField;
				}
			}
		}

	#endregion
	}
}
