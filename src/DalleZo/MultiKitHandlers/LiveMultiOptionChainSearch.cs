/*
 * Presents an option chain search for one symbol across several kits by first finding the kit that
 * owns the symbol and then delegating to that kit's own search. The constructor gets a resolver
 * from MultiSymbolResolver, and once it reports a kit, OnSymbolResolved fetches that kit's search
 * and follows its status changes. updateStatus turns the resolver and inner search state into this
 * object's status, and Hits and UnderlyerSymbol read through only while that status is Ready.
 * deinit, reached from dispose or CancelSearch, unhooks and releases both objects.
 */
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Summary description for LiveMultiOptionChainSearch.
	/// </summary>
	internal class LiveMultiOptionChainSearch : RefCountedStatusSource, LiveOptionChainSearch
	{
		private OptionChainSearchFacet[] myKits;
		private SymbolName mySymbolName;
		private SymbolResolver mySymbolResolver;
		//
		private LiveOptionChainSearch myInnerSearch;
		
		public LiveMultiOptionChainSearch(OptionChainSearchFacet[] kits, string symbol)
		{
			myKits = kits;
			mySymbolName = new SymbolName(symbol);
			mySymbolResolver = MultiSymbolResolver.Instance.GetResolverFor(mySymbolName);
			// Subscribing first and then checking Resolved covers both cases: a resolver that has
			// already finished and one that is still working.
			mySymbolResolver.SymbolResolvedEvent += new SymbolResolved(OnSymbolResolved);
			//
			if (mySymbolResolver.Resolved)
				OnSymbolResolved(mySymbolName, mySymbolResolver.ResolvedToKit);
				//
				//
			updateStatus();
		}

		protected override void dispose()
		{
			deinit();
		}
		private void deinit()
		{
			if (myInnerSearch != null)
			{
				myInnerSearch.StatusChangedEvent -= new StatusChanged(OnInnerSearchStatusChanged);
				myInnerSearch.DecrementRefCount();
				myInnerSearch = null;
			}
			
			if (mySymbolResolver != null)
			{
				mySymbolResolver.SymbolResolvedEvent -= new SymbolResolved(OnSymbolResolved);
				mySymbolResolver.DecrementRefCount();
				mySymbolResolver = null;
			}
		}

		private void OnSymbolResolved(SymbolName symbolName, Kit kit)
		{
			OptionChainSearchFacet kitOCSF = kit as OptionChainSearchFacet;
			// The resolved kit may be null or may lack OptionChainSearchFacet, for example the
			// all-negative default, which leaves no inner search and an Error "Empty" status.
			myInnerSearch = (kitOCSF != null) ? kitOCSF.GetOptionChainSearchFor(mySymbolName.Decoded) : null; //null if not there
			//
			if (myInnerSearch != null)
				myInnerSearch.StatusChangedEvent += new StatusChanged(OnInnerSearchStatusChanged);
			//
			updateStatus();
		}
		//
		private void OnInnerSearchStatusChanged(StatusSource source)
		{
			updateStatus();
		}
		//
		private void updateStatus()
		{
			// The checks run in this order: a released resolver (after CancelSearch or dispose)
			// gives Error, an unresolved symbol gives WaitingForDependent, no inner search gives
			// Error, and otherwise the inner search's code and text are copied.
			if (mySymbolResolver == null)
			{
				setStatus(StatusCode.Error, "Not Initialized");
				return;
			}
			//
			if (!mySymbolResolver.Resolved)
			{
				setStatus(StatusCode.WaitingForDependent, "Resolving Symbol");
				return;
			}
			//
			if (myInnerSearch == null)
			{
				setStatus(StatusCode.Error, "Empty");
				return;
			}
			//
			// else mirror the status of the inner status
			setStatus(myInnerSearch.StatusCode, myInnerSearch.StatusDescription.ToString());
		}
		private void setStatus(StatusCode code)
		{
			setStatus(code, null);
		}
		private void setStatus(StatusCode code, string desc)
		{
			if (desc != null)
				base.SetStatus(code, new SimpleStatusDescription(desc));
			else
				base.SetStatus(code, new SimpleStatusDescription(code));
		}
		private bool isReady { get { return this.StatusCode == StatusCode.Ready; } }
		private void writeHits(SearchedOption[] hits)
		{
		}

		public SearchedOption[] Hits
		{
			get 
			{ 
				if (isReady) writeHits(myInnerSearch.Hits);
				return isReady? myInnerSearch.Hits : null;
			}
		}
		public string UnderlyerSymbol
		{
			get 
			{ 
				return isReady? myInnerSearch.UnderlyerSymbol : null;
			}
		}
		/// <summary>
		/// After deinit the resolver is null, so the status becomes Error "Not Initialized" and
		/// Hits returns null from then on.
		/// </summary>
		public void CancelSearch()
		{
			deinit();
			updateStatus();
		}

	}
}
