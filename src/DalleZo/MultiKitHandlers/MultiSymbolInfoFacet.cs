/*
 * Routes symbol-information calls across several kits. When no single kit can answer yet, it
 * returns proxies that fill in once the symbol is resolved. The handler first asks a segmenter to
 * pick a kit from the symbol name and forwards the call there with a rebuilt symbol name. Failing
 * that, three lookups get a proxy, one goes to the kit prefixed "ES", and all others go to the
 * first kit. Each proxy shares the MultiSymbolResolver singleton and shows a Warn "Downloading"
 * status until its resolver reports a kit; it then builds the real object from that kit and relays
 * its status and change events.
 */
using System;
using System.Reflection;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.MultiKitHandlers 
{
	#region MultiFacetHandler implementation

	/// <summary>
	/// Registered by attribute as the multi-kit handler for SymbolInfoFacet; it holds only the
	/// static dispatch method.
	/// </summary>
	[MultiFacetHandlerClass(typeof(SymbolInfoFacet))]
	public class MultiSymbolInfoFacet
	{
		/// <summary>
		/// Receives the facet method that was called and its arguments. parameters[0] must be a
		/// SymbolName, and an optional second argument passes through as the snapshot flag. Returns
		/// what the chosen kit's method returns, or a proxy.
		/// </summary>
		[MultiFacetHandlerMethod(typeof(SymbolInfoFacet))]
		public static object MultiSymbolInfoFacetHandler(Kit[] kits, MethodInfo method, object[] parameters)
		{
			// ToString gives the segmenter a plain string; when forwarding, a new SymbolName is
			// built from the segmenter's result instead.
			string symbolName = ((SymbolName)parameters[0]).ToString();
			// Null when the call used the one-argument overload; the same arity is kept when
			// forwarding so Invoke matches the method's signature.
			object objIsSnapshot = (parameters.Length > 1) ? parameters[1] : null;

			MultiSymbolSegmenter symbolSegmenter =
				new MultiSymbolSegmenter(kits, symbolName);

			// A non-null Kit means the segmenter tied the symbol to one kit, and the symbol name
			// it yields replaces the caller's.
			if (symbolSegmenter.Kit != null)
			{
				object[] p = (objIsSnapshot != null) ?
					new object[] { new SymbolName(symbolSegmenter.SymbolName),
									objIsSnapshot } :
					new object[] {new SymbolName(symbolSegmenter.SymbolName)};
				return method.Invoke(symbolSegmenter.Kit, p);
			}

			// special handling for GetFormatDefFor
			if (method.Name == "GetFormatDefFor")
			{
				// The proxies receive the caller's original SymbolName, not a segmented one, and
				// resolve it themselves.
				return new MultiFormatDefSymbolContainmentProxy(kits,
					(SymbolName)parameters[0], objIsSnapshot);
			}
			else if (method.Name == "GetErgonomicNameFor")
			{
				return new MultiErgonomicNameSymbolContainmentProxy(kits,
					(SymbolName)parameters[0], objIsSnapshot);
			}
			else if (method.Name == "GetTimeZoneOffsetFor")
			{
				return new MultiTimeZoneOffsetSymbolContainmentProxy(kits,
					(SymbolName)parameters[0], objIsSnapshot);
			}
			else if (method.Name == "IsQuotesOnlySymbol")
			{
				foreach (Kit kit in kits)
				{
					// Only a kit whose prefix is exactly "ES" can answer, and it gets the caller's
					// parameters unchanged; with no such kit the symbol counts as not quotes-only.
					if (kit.KitPrefix == "ES")
					{
						return method.Invoke(kit, parameters); 
					}
				}
				return false;
			}

			// In all other cases, the kit to be picked for default is immaterial.
			// Therefore, we can forward the method to the first kit in the kits array.
			return method.Invoke(kits[0], parameters);
		}	
	}
	#endregion

	#region MultiFormatDefSymbolContainmentProxy class

	/// <summary>
	/// Stands in for a LiveFormatDef while the kit owning the symbol may still be unknown. Callers
	/// get it at once, and it switches to the kit's real object when resolution completes.
	/// </summary>
	internal class MultiFormatDefSymbolContainmentProxy : RefCountedStatusSource, LiveFormatDef
	{
		private FormatDefChanged myFormatDefChanged = null;
		private SymbolName mySymbolName;
		private Object myObjIsSnapshot = null;
		private SymbolResolver mySymbolResolver;

		/// <summary>
		/// Null until the resolver names a kit; every member checks it before forwarding.
		/// </summary>
		private LiveFormatDef myInnerObject = null;
		/// <summary>
		/// Default definition reported until an inner object supplies its own.
		/// </summary>
		private FormatDefinition myFormatDef = FormatDefinition.Create(2, 1, 1);

		public MultiFormatDefSymbolContainmentProxy(Kit[] kits, SymbolName symbolName,
			object objIsSnapshot)
		{
			// The resolver singleton is set up with the first kit list that reaches any proxy;
			// once it is initialized, later kit arrays are not passed to it.
			if (MultiSymbolResolver.Instance.IsInitialized == false)
			{
				MultiSymbolResolver.Instance.Init(kits);
			}

			this.mySymbolName = symbolName;
			myObjIsSnapshot	= objIsSnapshot;
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);

			// There are three outcomes. Resolved to a kit builds the inner object now; resolved
			// with no kit leaves the default definition and status untouched; unresolved waits for
			// SymbolResolvedEvent.
			if (mySymbolResolver.Resolved)
			{
				if (mySymbolResolver.ResolvedToKit != null)
				{
					SymbolInfoFacet facet =
						(SymbolInfoFacet)mySymbolResolver.ResolvedToKit;

					// A boxed bool selects the two-argument overload, while null keeps the
					// one-argument call; the cast throws if a non-bool was passed.
					if (myObjIsSnapshot != null)
					{
						myInnerObject = facet.GetFormatDefFor(mySymbolName, (bool)myObjIsSnapshot);
					}
					else
					{
						myInnerObject = facet.GetFormatDefFor(mySymbolName);
					}
					myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
					myInnerObject.FormatDefChanged += new FormatDefChanged(OnInnerObjectFormatDefChanged);

					myFormatDef = myInnerObject.FormatDef;
				}
			}
			else
			{
				// Status stays Warn until OnSymbolResolved copies the inner object's status.
				SetStatus(StatusCode.Warn, new SimpleStatusDescription("Downloading"));
				mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(OnSymbolResolved);
			}
		}
		// implementation LiveFormatDef
		public FormatDefinition FormatDef { get { return myFormatDef; } }

		/// <summary>
		/// Handlers are added and removed without a lock. Each pass builds a new combined delegate
		/// and swaps it in only if the field still holds the value read; if another thread changed
		/// it in between, CompareExchange returns that value and the loop retries with it.
		/// </summary>
		public event FormatDefChanged FormatDefChanged
		{
			add
			{
				FormatDefChanged oldValue = myFormatDefChanged;
				FormatDefChanged assumedValue;
				FormatDefChanged newValue;
				do
				{
					assumedValue = oldValue;
					newValue = (FormatDefChanged)Delegate.Combine(assumedValue, value);
					oldValue = System.Threading.Interlocked.CompareExchange(
						ref myFormatDefChanged, newValue, assumedValue);
				}
				while (oldValue != assumedValue);
			}

			remove
			{
				FormatDefChanged oldValue = myFormatDefChanged;
				FormatDefChanged assumedValue;
				FormatDefChanged newValue;
				do
				{
					assumedValue = oldValue;
					newValue = (FormatDefChanged)Delegate.Remove(assumedValue, value);
					oldValue = System.Threading.Interlocked.CompareExchange(
						ref myFormatDefChanged, newValue, assumedValue);
				}
				while (oldValue != assumedValue);
			}
		}

		public Boolean IsSnapshot
		{
			get
			{
				if (myInnerObject != null)
					return myInnerObject.IsSnapshot;

				// Before an inner object exists, the flag passed at construction or set below
				// answers; a call made without one is not a snapshot.
				return myObjIsSnapshot != null && (bool)myObjIsSnapshot;
			}

			// Before resolution the value is kept so that the inner object is later created with
			// that snapshot setting; afterwards it goes straight to the inner object.
			set
			{
				if (myInnerObject != null)
				{
					myInnerObject.IsSnapshot = value;
					return;
				}
				
				myObjIsSnapshot	= value;
			}

		}

		/// <summary>
		/// Does nothing until an inner object exists.
		/// </summary>
		public void Refresh()
		{
			if (myInnerObject != null)
				myInnerObject.Refresh();
		}

		/// <summary>
		/// Removing with newly built delegates works because delegates compare equal by target and
		/// method. The resolver's count is always decremented, the inner object's only if one was
		/// created.
		/// </summary>
		protected override void dispose()
		{
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
			mySymbolResolver.DecrementRefCount();

			if (myInnerObject != null)
			{
				myInnerObject.StatusChangedEvent -= new StatusChanged(OnInnerObjectStatusChanged);
				myInnerObject.FormatDefChanged -= new FormatDefChanged(OnInnerObjectFormatDefChanged);
				myInnerObject.DecrementRefCount();
			}
		}

		private void OnSymbolResolved(SymbolName symbolName, Kit kit)
		{
			// Unsubscribes first, so later raises of the event no longer reach this proxy.
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);

			// If resolution ends with no kit, the proxy keeps its default definition and its Warn
			// status.
			if (mySymbolResolver.ResolvedToKit != null)
			{
				SymbolInfoFacet facet =
					(SymbolInfoFacet)mySymbolResolver.ResolvedToKit;

				// A snapshot flag set through IsSnapshot while waiting is honoured here, because
				// the setter stored it in myObjIsSnapshot.
				if (myObjIsSnapshot != null)
				{
					myInnerObject = facet.GetFormatDefFor(mySymbolName, (bool)myObjIsSnapshot);
				}
				else
				{
					myInnerObject = facet.GetFormatDefFor(mySymbolName);
				}
				myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
				myInnerObject.FormatDefChanged += new FormatDefChanged(OnInnerObjectFormatDefChanged);

				// status needed to be updated since it is set to StatusCode.Warn(Downloading) in ctor.
				// and only OnInnerObjectStatusChanged was attached to innerobject.
				SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
				// Copies the real definition and notifies existing listeners, who until now saw
				// only the default.
				OnInnerObjectFormatDefChanged(null);
			}
		}

		/// <summary>
		/// Reads myInnerObject instead of the source argument, so it can be called with null.
		/// </summary>
		private void OnInnerObjectStatusChanged(StatusSource source)
		{
			SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
		}

		/// <summary>
		/// Refreshes the cached definition before raising, so a listener reading FormatDef sees the
		/// new value.
		/// </summary>
		private void OnInnerObjectFormatDefChanged(LiveFormatDef d)
		{
			myFormatDef = myInnerObject.FormatDef;
			if (myFormatDefChanged != null)
				myFormatDefChanged(this);
		}

	}
	#endregion

	#region MultiErgonomicNameSymbolContainmentProxy class

	/// <summary>
	/// Follows the same resolve-then-forward pattern as the format proxy, for short and long
	/// display names.
	/// </summary>
	internal class MultiErgonomicNameSymbolContainmentProxy : RefCountedStatusSource,
		ErgonomicName
	{
		private ErgonomicNameChanged myErgonomicNameChanged = null;

		private SymbolName mySymbolName;
		private object myObjIsSnapshot = null;
		private SymbolResolver mySymbolResolver;

		private ErgonomicName myInnerObject = null;
		private string myShortName;
		private string myLongName;

		public MultiErgonomicNameSymbolContainmentProxy(Kit[] kits, SymbolName symbolName,
			object objIsSnapshot)
		{
			if (MultiSymbolResolver.Instance.IsInitialized == false)
			{
				MultiSymbolResolver.Instance.Init(kits);
			}

			this.mySymbolName = symbolName;
			myObjIsSnapshot	= objIsSnapshot;
			// Both names start as the decoded symbol, so callers see a readable name before the
			// kit supplies the real ones.
			myShortName = symbolName.Decoded;
			myLongName = symbolName.Decoded;
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);

			if (mySymbolResolver.Resolved)
			{
				if (mySymbolResolver.ResolvedToKit != null)
				{
					SymbolInfoFacet facet =
						(SymbolInfoFacet)mySymbolResolver.ResolvedToKit;

					if (myObjIsSnapshot != null)
					{
						myInnerObject = facet.GetErgonomicNameFor(mySymbolName, (bool)myObjIsSnapshot);
					}
					else
					{
						myInnerObject = facet.GetErgonomicNameFor(mySymbolName);
					}
					// Names are copied into fields, so the getters answer without reaching the
					// inner object.
					myShortName		= myInnerObject.ShortName;
					myLongName		= myInnerObject.LongName;
					myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
					myInnerObject.ErgonomicNameChanged += new ErgonomicNameChanged(OnInnerObjectErgonomicNameChanged);
				}
			}
			else
			{
				// Status stays Warn and the names stay the decoded symbol until OnSymbolResolved
				// runs.
				SetStatus(StatusCode.Warn, new SimpleStatusDescription("Downloading"));
				mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(OnSymbolResolved);
			}
		}
		// implementation Ergonomicname
		public String ShortName { get { return myShortName; } }

		public String LongName { get { return myLongName; } }
		
		public event ErgonomicNameChanged ErgonomicNameChanged
		{
			add
			{
				ErgonomicNameChanged oldValue = myErgonomicNameChanged;
				ErgonomicNameChanged assumedValue;
				ErgonomicNameChanged newValue;
				do
				{
					assumedValue = oldValue;
					newValue = (ErgonomicNameChanged)Delegate.Combine(assumedValue, value);
					oldValue = System.Threading.Interlocked.CompareExchange(
						ref myErgonomicNameChanged, newValue, assumedValue);
				}
				while (oldValue != assumedValue);
			}

			remove
			{
				ErgonomicNameChanged oldValue = myErgonomicNameChanged;
				ErgonomicNameChanged assumedValue;
				ErgonomicNameChanged newValue;
				do
				{
					assumedValue = oldValue;
					newValue = (ErgonomicNameChanged)Delegate.Remove(assumedValue, value);
					oldValue = System.Threading.Interlocked.CompareExchange(
						ref myErgonomicNameChanged, newValue, assumedValue);
				}
				while (oldValue != assumedValue);
			}

		}

		public Boolean IsSnapshot
		{
			get
			{
				if (myInnerObject != null)
					return myInnerObject.IsSnapshot;

				return myObjIsSnapshot != null && (bool)myObjIsSnapshot;
			}

			set
			{
				if (myInnerObject != null)
				{
					myInnerObject.IsSnapshot = value;
					return;
				}
				
				myObjIsSnapshot	= value;
			}

		}

		public void Refresh()
		{
			if (myInnerObject != null)
				myInnerObject.Refresh();
		}

		protected override void dispose()
		{
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
			mySymbolResolver.DecrementRefCount();

			if (myInnerObject != null)
			{
				myInnerObject.StatusChangedEvent -= new StatusChanged(OnInnerObjectStatusChanged);
				myInnerObject.ErgonomicNameChanged -= new ErgonomicNameChanged(OnInnerObjectErgonomicNameChanged);
				myInnerObject.DecrementRefCount();
			}
		}

		private void OnSymbolResolved(SymbolName symbolName, Kit kit)
		{
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);

			if (mySymbolResolver.ResolvedToKit != null)
			{
				SymbolInfoFacet facet =
					(SymbolInfoFacet)mySymbolResolver.ResolvedToKit;

				if (myObjIsSnapshot != null)
				{
					myInnerObject = facet.GetErgonomicNameFor(mySymbolName, (bool)myObjIsSnapshot);
				}
				else
				{
					myInnerObject = facet.GetErgonomicNameFor(mySymbolName);
				}
				// Names are taken from the new inner object before any listener is told.
				myShortName		= myInnerObject.ShortName;
				myLongName		= myInnerObject.LongName;

				// Syncs status and raises ErgonomicNameChanged for listeners that saw the decoded
				// placeholders; subscriptions to the inner object are added only afterwards.
				OnInnerObjectStatusChanged(null);
				OnInnerObjectErgonomicNameChanged(null);

				// status needed to be updated since it is set to StatusCode.Warn(Downloading) in ctor.
				// and only OnInnerObjectStatusChanged was attached to innerobject.
				SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
				myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
				myInnerObject.ErgonomicNameChanged += new ErgonomicNameChanged(OnInnerObjectErgonomicNameChanged);
			}
		}

		private void OnInnerObjectStatusChanged(StatusSource source)
		{
			SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
		}

		/// <summary>
		/// Caches both names so ShortName and LongName stay current, and raises the event with the
		/// proxy, not the inner object, as sender.
		/// </summary>
		private void OnInnerObjectErgonomicNameChanged(ErgonomicName n)
		{
			myShortName	= myInnerObject.ShortName;
			myLongName		= myInnerObject.LongName;

			if (myErgonomicNameChanged != null)
				myErgonomicNameChanged(this);
		}
	}
	#endregion

	#region MultiTimeZoneOffsetSymbolContainmentProxy class

	/// <summary>
	/// Follows the same pattern for time-zone offsets but keeps no cached value, so every query
	/// goes to the inner object.
	/// </summary>
	internal class MultiTimeZoneOffsetSymbolContainmentProxy : RefCountedStatusSource,
		TimeZoneOffset
	{
		private TimeZoneOffsetChanged myTimeZoneOffsetChanged = null;

		private SymbolName mySymbolName;
		private object myObjIsSnapshot = null;
		private SymbolResolver mySymbolResolver;

		private TimeZoneOffset myInnerObject = null;

		public MultiTimeZoneOffsetSymbolContainmentProxy(Kit[] kits, SymbolName symbolName,
			object objIsSnapshot)
		{
			if (MultiSymbolResolver.Instance.IsInitialized == false)
			{
				MultiSymbolResolver.Instance.Init(kits);
			}

			this.mySymbolName = symbolName;
			myObjIsSnapshot	= objIsSnapshot;
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(symbolName);

			if (mySymbolResolver.Resolved)
			{
				if (mySymbolResolver.ResolvedToKit != null)
				{
					SymbolInfoFacet facet =
						(SymbolInfoFacet)mySymbolResolver.ResolvedToKit;

					if (myObjIsSnapshot != null)
					{
						myInnerObject = facet.GetTimeZoneOffsetFor(mySymbolName, (bool)myObjIsSnapshot);
					}
					else
					{
						myInnerObject = facet.GetTimeZoneOffsetFor(mySymbolName);
					}

					// Copies the inner object's status before subscribing to its changes.
					OnInnerObjectStatusChanged(null);
					OnInnerObjectTimeZoneOffsetChanged(null);
					myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
					myInnerObject.TimeZoneOffsetChanged += new TimeZoneOffsetChanged(OnInnerObjectTimeZoneOffsetChanged);
				}
			}
			else
			{
				// Until resolution the proxy reports Warn and a zero offset.
				SetStatus(StatusCode.Warn, new SimpleStatusDescription("Downloading"));
				mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(OnSymbolResolved);
			}
		}
		// implementation TimeZoneOffset
		public TimeSpan GetOffsetFromUTC(DateTime t)
		{
			// Before resolution, or when resolution found no kit, the offset is zero: for any t,
			// GetOffsetFromUTC returns 00:00:00.
			if (myInnerObject != null)
				return myInnerObject.GetOffsetFromUTC(t);
			return TimeSpan.FromMinutes(0.0);
		}

		public event TimeZoneOffsetChanged TimeZoneOffsetChanged
		{
			add
			{
				TimeZoneOffsetChanged oldValue = myTimeZoneOffsetChanged;
				TimeZoneOffsetChanged assumedValue;
				TimeZoneOffsetChanged newValue;
				do
				{
					assumedValue = oldValue;
					newValue = (TimeZoneOffsetChanged)Delegate.Combine(assumedValue, value);
					oldValue = System.Threading.Interlocked.CompareExchange(
						ref myTimeZoneOffsetChanged, newValue, assumedValue);
				}
				while (oldValue != assumedValue);
			}

			remove
			{
				TimeZoneOffsetChanged oldValue = myTimeZoneOffsetChanged;
				TimeZoneOffsetChanged assumedValue;
				TimeZoneOffsetChanged newValue;
				do
				{
					assumedValue = oldValue;
					newValue = (TimeZoneOffsetChanged)Delegate.Remove(assumedValue, value);
					oldValue = System.Threading.Interlocked.CompareExchange(
						ref myTimeZoneOffsetChanged, newValue, assumedValue);
				}
				while (oldValue != assumedValue);
			}

		}

		public Boolean IsSnapshot
		{
			get
			{
				if (myInnerObject != null)
					return myInnerObject.IsSnapshot;

				return myObjIsSnapshot != null && (bool)myObjIsSnapshot;
			}

			set
			{
				if (myInnerObject != null)
				{
					myInnerObject.IsSnapshot = value;
					return;
				}
				
				myObjIsSnapshot	= value;
			}

		}

		public void Refresh()
		{
			if (myInnerObject != null)
				myInnerObject.Refresh();
		}

		protected override void dispose()
		{
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
			mySymbolResolver.DecrementRefCount();

			if (myInnerObject != null)
			{
				myInnerObject.StatusChangedEvent -= new StatusChanged(OnInnerObjectStatusChanged);
				myInnerObject.TimeZoneOffsetChanged -= new TimeZoneOffsetChanged(OnInnerObjectTimeZoneOffsetChanged);
				myInnerObject.DecrementRefCount();
			}
		}

		private void OnSymbolResolved(SymbolName symbolName, Kit kit)
		{
			mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);

			if (mySymbolResolver.ResolvedToKit != null)
			{
				SymbolInfoFacet facet =
					(SymbolInfoFacet)mySymbolResolver.ResolvedToKit;

				if (myObjIsSnapshot != null)
				{
					myInnerObject = facet.GetTimeZoneOffsetFor(mySymbolName, (bool)myObjIsSnapshot);
				}
				else
				{
					myInnerObject = facet.GetTimeZoneOffsetFor(mySymbolName);
				}

				// status needed to be updated since it is set to StatusCode.Warn(Downloading) in ctor.
				// and only OnInnerObjectStatusChanged was attached to innerobject.
				OnInnerObjectStatusChanged(null);
				// Listeners learn that the offset may now differ from the zero returned while
				// waiting.
				OnInnerObjectTimeZoneOffsetChanged(null);
				myInnerObject.StatusChangedEvent += new StatusChanged(OnInnerObjectStatusChanged);
				myInnerObject.TimeZoneOffsetChanged += new TimeZoneOffsetChanged(OnInnerObjectTimeZoneOffsetChanged);
			}
		}

		private void OnInnerObjectStatusChanged(StatusSource source)
		{
			SetStatus(myInnerObject.StatusCode, myInnerObject.StatusDescription);
		}

		/// <summary>
		/// Carries no value; listeners call GetOffsetFromUTC again to read the new offset.
		/// </summary>
		private void OnInnerObjectTimeZoneOffsetChanged(TimeZoneOffset timeZoneOffset)
		{
			if (myTimeZoneOffsetChanged != null)
				myTimeZoneOffsetChanged(this);
		}
	}
	#endregion
}
