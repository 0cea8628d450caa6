namespace DalleZo.MultiKitHandlers
{
	using System;

	using DalleZo.Avalanche;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Avalanche.TimeSeriesSuite;
	using DalleZo.Avalanche.KitSupport;
	
	/*=================================================================================
		Class:        MultiTimeSeriesSnapshotSymbolContainmentProxy
		Description:  This class implements a multi symbol, reversible TimeSeriesSnapshot
						over multiple kits.  It is created only in cases were a derived 
						symbol (i.e. M1<1>)  is requested over a multi symbol kit.
	*=================================================================================*/
	internal class MultiTimeSeriesSnapshotSymbolContainmentProxy : SimpleStatusSource,
		TimeSeriesSnapshot
	{
		/*==============================================================================
					Private members
		==============================================================================*/
		private SymbolName mySymbolName;
		/// <summary>
		/// The resolver is shared and reference counted; Dispose releases this proxy's reference.
		/// </summary>
		private SymbolResolver mySymbolResolver;
		/// <summary>
		/// Null until resolution succeeds, and set to null again on Dispose.
		/// </summary>
		private TimeSeriesSnapshot myInnerObject;
		private Aggregation myAggregation;
		/// <summary>
		/// Zero or more selects GetTail with this many bars; -1 selects GetRange over myFrom and
		/// myTo.
		/// </summary>
		private int myCount;
		private DateTime myFrom;
		private DateTime myTo;

		/*==============================================================================
					Construction
		==============================================================================*/
		public MultiTimeSeriesSnapshotSymbolContainmentProxy(Kit[] kits, SymbolName symbolName,
			Aggregation aggregation, int count, DateTime from, DateTime to)
			: base(StatusCode.Pending,  new SimpleStatusDescription("Downloading"))
		{
			// Init the resolver if we have to
			if(!MultiSymbolResolver.Instance.IsInitialized)
			{
				// Only the first proxy built initializes the shared resolver, using its kits.
				MultiSymbolResolver.Instance.Init(kits);
			}

			mySymbolName = symbolName;
			myAggregation = aggregation;
			myCount = count;
			myFrom = from;
			myTo = to;

			// Resolve our symbol
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);

			// How did it go?
			if(mySymbolResolver.Resolved)
			{
				// Already resolved
				if(mySymbolResolver.ResolvedToKit != null)
				{
					// The same tail or range choice is made again in OnSymbolResolved for late
					// resolution.
					if(myCount > -1)
					{
						myInnerObject = ((TimeSeriesSnapshotFacet)mySymbolResolver.ResolvedToKit).
							GetTail(mySymbolName, myAggregation, myCount);
					}
					else
					{
						myInnerObject = ((TimeSeriesSnapshotFacet)mySymbolResolver.ResolvedToKit).
							GetRange(mySymbolName, myAggregation, myFrom, myTo);
					}

					// Events are wired before the status is copied, the reverse of
					// OnSymbolResolved; both orders end with a synced status.
					ConnectEvents();
					OnInnerObjectStatusChanged(null);
				}
				else
				{
					SetStatus(StatusCode.Error, new SimpleStatusDescription("Symbol does not belong to any kit"));
				}
			}
			else
			{
				// Not resolved, we must wait until the resolver is resolved
				SetStatus(StatusCode.Pending, new SimpleStatusDescription("Resolving symbol"));
				
				// The status stays Pending until resolution; Dispose unsubscribes if it never
				// comes.
				mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(OnSymbolResolved);
			}
		}


	#region Implementation of TimeSeriesSnapshot interface

		public void Dispose()
		{
			if(myInnerObject != null)
			{
				DisconnectEvents();
				myInnerObject.Dispose();
				// Cleared so members that check for null fall back to defaults after disposal.
				myInnerObject = null;
			}

			// Cleanup the resolver
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
			// Runs on every Dispose, so calling Dispose twice would release the reference twice.
			mySymbolResolver.DecrementRefCount();
		}

		/// <summary>The unique name identifying this symbol.</summary>
		public SymbolName SymbolName
		{
			get
			{
				return mySymbolName;
			}
		}

		/// <summary>The basic time unit used for this snapshot.</summary>
		public Aggregation Aggregation
		{
			get
			{
				return myAggregation;
			}
		}

		/// <summary>
		/// The specific fields of interest to this client.
		/// These fields are the only fields for which
		/// valid data will be available.
		/// Note that this snapshot is dynamically typed
		/// by the client-specified list of fields,
		/// and thus does not support any "GetXXX" methods.
		/// It is up to the client to ask for only those
		/// fields for which it has knowledge of the format.
		/// </summary>
		public TimeSeriesField[] Fields
		{
			get
			{
				if(myInnerObject == null)
				{
					// Before resolution the default kit supplies the field list from a properties
					// object built on each call.
					return ((TimeSeriesFacet)MultiSymbolResolver.Instance.DefaultKit).GetFieldsFor(mySymbolName, 
						new SimpleTimeSeriesProperties(myAggregation));
				}
				else
				{
					return myInnerObject.Fields;
				}
			}
		}

		/// <summary>The number of valid bars that can be returned
		/// from ReadField() below.</summary>
		public int Count
		{
			get
			{
				// Zero while resolving, so callers iterating by Count read nothing.
				return myInnerObject == null ? 0 : myInnerObject.Count;
			}
		}

		/// <summary>Each entry in the returned array 
		/// represents the data for the specified
		/// field in the specified bar index (indirectly
		/// via Object).</summary>
		/// <param name="index">Bar index.</param>
		/// <param name="field">The field.</param>
		/// <exception cref="IndexOutOfRangeException">
		/// If the index is negative (or at least lower than the
		/// left index), or if the index is greater than that provided
		/// through the Count property.
		/// </exception>
		/// <exception cref="FieldNotFoundException">
		/// If the specified field is not in the
		/// collection of fields provided by the Fields
		/// property.
		/// </exception>
		public object ReadField(int index, TimeSeriesField field)
		{
			// Returns null while unresolved instead of the exceptions the interface describes.
			return myInnerObject == null ? null : myInnerObject.ReadField(index, field);
		}

		/// <summary>Provides formatting information for specified numerical data fields.
		/// See FormatDefinition for more information.</summary>
		public FormatDefinition FormatDefinition
		{
			get
			{
				return myInnerObject == null ? null : myInnerObject.FormatDefinition;
			}
		}

		/// <summary> At any given point in time, the underlying vendor's UTC offset.
		/// This takes into account Daylight Savings adjustments through the specified
		/// time.
		///
		/// This package does not enforce any timezone by default. Subclasses may provide
		/// such information.
		///
		/// You can get a reference to UTC via Time.UTCTimeZone,
		/// but this package defaults to Time.DefaultTimeZone.
		///
		/// To retrieve the current offset from UTC, use GetOffsetFromUTC(DateTime.Now),
		/// </summary>
		public TimeSpan GetOffsetFromUTC(DateTime t)
		{
			// 0 is specified as the default offset
			return myInnerObject == null ? TimeSpan.FromMilliseconds(0) : myInnerObject.GetOffsetFromUTC(t);
		}
			
	#endregion
		
	#region Private methods

		/*==============================================================================
			Method:   OnInnerObjectStatusChanged
		==============================================================================*/
		private void OnInnerObjectStatusChanged(StatusSource source)
		{
			// Only called once myInnerObject is set, as it reads the inner status directly.
			SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
		}

		/*==============================================================================
			Method:   OnSymbolResolved
		==============================================================================*/
		private void OnSymbolResolved(SymbolName symbolName, Kit kit)
		{
			// Unsubscribes first so this proxy handles resolution only once.
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);

			if(mySymbolResolver.ResolvedToKit != null)
			{
				if(myCount > -1)
				{
					myInnerObject = ((TimeSeriesSnapshotFacet)mySymbolResolver.ResolvedToKit).
						GetTail(mySymbolName, myAggregation, myCount);
				}
				else
				{
					myInnerObject = ((TimeSeriesSnapshotFacet)mySymbolResolver.ResolvedToKit).
						GetRange(mySymbolName, myAggregation, myFrom, myTo);
				}

				OnInnerObjectStatusChanged(null);
				ConnectEvents();
			}
			else
			{
				// A resolved symbol with no kit ends as Error; data members then return their
				// empty defaults.
				SetStatus(StatusCode.Error, new SimpleStatusDescription("Symbol does not belong to any kit"));
			}
		}

		/*==============================================================================
			Method:   ConnectEvents
		==============================================================================*/
		private void ConnectEvents()
		{
			// Only status is passed on; a snapshot has no bar listeners to wire.
			myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
		}

		/*==============================================================================
			Method:   DisconnectEvents
		==============================================================================*/
		private void DisconnectEvents()
		{
			myInnerObject.StatusChangedEvent -= new StatusChanged(OnInnerObjectStatusChanged);
		}

	#endregion
	}
}
