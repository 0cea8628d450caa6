/*
 * Merges the symbol searches of several kits behind one facet. The handler dispatches on the
 * method name. A search goes to a single kit when the expression names one, and otherwise to a
 * LiveMultiSymbolSearch over all facet kits. LiveMultiSymbolSearch waits until no inner search is
 * pending, then wraps each kit's categories in ProxySymbolCategory with that kit's prefix. It
 * reports Ok if any search succeeded, else Failed with the joined descriptions. The proxy types
 * pass every member through unchanged except Symbol, which gets "prefix@", and they rewrap nested
 * lists and hits so the prefix reaches every symbol.
 */
using System.Collections;
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.MultiKitHandlers {
  [MultiFacetHandlerClass(typeof(SymbolSearchFacet))]
  public class MultiSymbolSearchFacet {

    [MultiFacetHandlerMethod(typeof(SymbolSearchFacet))]
    public static object MultiSymbolSearchFacetHandler(Kit[] kits, MethodInfo method, object[] parameters)
    {
        // Methods are told apart by name. Any name not handled below returns null.
        if (method.Name == "GetSymbolSearchFor")
        {
            char searchType = (char)parameters[0];
            string searchExpression = parameters[1] as string;
            bool hideSessions = (bool)parameters[2];

            string expression = searchExpression;
            // When the expression names a kit, Kit is set and SymbolName holds the rest of the
            // expression for that kit alone.
            MultiSymbolSegmenter split = new MultiSymbolSegmenter(kits, expression);

            if (split.Kit != null)
            {
                SymbolSearchFacet facet = split.Kit as SymbolSearchFacet;
                // A named kit without the search facet gives null rather than falling back to the
                // other kits.
                if (facet == null)
                    return null;

                return facet.GetSymbolSearchFor(searchType, split.SymbolName, hideSessions);
            }
            else
            {
                // With no kit named, the whole unsplit expression goes to every facet kit, in
                // array order.
                ArrayList facets = new ArrayList();

                foreach (Kit kit in kits)
                    if (kit is SymbolSearchFacet)
                        facets.Add(kit);

                return new LiveMultiSymbolSearch((SymbolSearchFacet[])facets.ToArray(typeof(SymbolSearchFacet)), searchType, searchExpression, hideSessions);
            }
        }

        if (method.Name == "GetAdditionalSearchDesignators")
        {
            // Designators of all facet kits are joined in kit order. Duplicates are kept.
            ArrayList accumulator = new ArrayList();
            foreach (Kit kit in kits)
                if (kit is SymbolSearchFacet)
                    accumulator.AddRange(((SymbolSearchFacet)kit).GetAdditionalSearchDesignators());
            return (string[])accumulator.ToArray(typeof(string));
        }

        if (method.Name == "GetAdditionalSearch")
        {
            // The first facet kit in array order that returns a non-null search wins. That search
            // gets AppendKitPrefix set before it is returned.
            string searchKey = parameters[0] as string;
            foreach (Kit kit in kits)
            {
                if (kit is SymbolSearchFacet)
                {
                    AdditionalSearch search = ((SymbolSearchFacet)kit).GetAdditionalSearch(searchKey);
                    if (search != null)
                    {
                        search.AppendKitPrefix = true;
                        return search;
                    }
                }
            }
            return null;
        }

        return null;
    }
  }

	//#######################################################################

	public class LiveMultiSymbolSearch : RefCountedStatusSource, LiveSymbolSearch {
		/// <summary>
		/// Parallel to myKits: mySearches[i] came from myKits[i], and OnStatusChanged relies on the
		/// shared index to tag hits and messages with the right prefix.
		/// </summary>
		private LiveSymbolSearch[] mySearches;
        private SymbolSearchFacet[] myKits;

		public LiveMultiSymbolSearch(SymbolSearchFacet[] kits, char searchType, string searchExpression, bool hideSessions):
	    		base(StatusCode.Pending, new SimpleStatusDescription("Downloading")) {

			myKits = kits;
			mySearches = new LiveSymbolSearch[kits.Length];
			for (int i = 0; i < kits.Length; ++i) {
		   	mySearches[i] = (kits[i]).GetSymbolSearchFor(searchType, searchExpression, hideSessions);
		   	// Each search is started before it is subscribed, so a change raised during creation
		   	// is not seen here. The merge is tried once after all are subscribed, and again on
		   	// each later change of any search.
		   	mySearches[i].StatusChangedEvent += new StatusChanged(OnStatusChanged);
		   	}
			// Called with a null source, since the handler does not read its argument. If every
			// search is already settled, this first call is the only one that merges.
			OnStatusChanged(null);
		}

		public void CancelSearch() {
			foreach (LiveSymbolSearch search in mySearches) {
				search.CancelSearch();
			}
		}

		/// <summary>
		/// True when any inner search reports it. False when there are no searches at all.
		/// </summary>
		public bool ByDescription {
		  get {
			  
			foreach (LiveSymbolSearch search in mySearches)
				if (search.ByDescription)
					return true;
			return false;
		  }
		}

		public bool ByExchange {
		  get {
			  
			foreach (LiveSymbolSearch search in mySearches)
				if (search.ByExchange)
					return true;
			return false;
		  }
		}

		public bool ForForex {
		  get {
			  
			foreach (LiveSymbolSearch search in mySearches)
				if (search.ForForex)
					return true;
			return false;
		  }
		}
        
        /// <summary>
        /// Empty until the first merge. Replaced as a whole on each merge, so an array already
        /// handed out is not changed later.
        /// </summary>
        private SymbolCategory[] myHits = new SymbolCategory[0];
		public SymbolCategory[] Hits {
		  get {
            return myHits;
		  }
        }

		/// <summary>
		/// The handlers stay attached. Swapping in an empty array after the release makes any later
		/// event return at once.
		/// </summary>
		protected override void dispose() {
			foreach (LiveSymbolSearch search in mySearches) {
				search.DecrementRefCount();
			}
			mySearches = new LiveSymbolSearch[0];
		}

		/// <summary>
		/// Merges only once every search is non-null and past Pending. With zero kits the array is
		/// empty, so nothing runs and the status stays Pending.
		/// </summary>
		private void OnStatusChanged(StatusSource source) {
   		if (mySearches == null || mySearches.Length == 0)
   			return;
   		foreach (LiveSymbolSearch search in mySearches)
   		if (search == null || search.StatusCode == StatusCode.Pending)
   			return;
   			
   	   ArrayList hits = new ArrayList();
   	   bool one = false;
   		// Only Ok searches give hits. A Failed or other settled code adds nothing, but does not
   		// stop the others. For example, kit "A" Ok with two categories and kit "B" Failed give two
   		// hits tagged "A", and the status is Ok.
   		for (int i = 0; i < mySearches.Length; ++i) {
   			LiveSymbolSearch search = mySearches[i];
   			if (search.StatusCode == StatusCode.Ok) {
   				SymbolCategory[] cats = search.Hits;
   				foreach (SymbolCategory cat in cats)
   		 			hits.Add (new ProxySymbolCategory(cat, ((Kit)myKits[i]).KitPrefix ));
   		 			
   		 		one = true;
   		 		}
   		 	 }
   		 	 
 	 		myHits = (SymbolCategory[])hits.ToArray(typeof(SymbolCategory));
 	 		
   		if (one)
   			SetStatus (StatusCode.Ok, new SimpleStatusDescription("Ok"));
   		else {
 	         // Reached only when no search was Ok. For two failed kits "A" and "B", the text is
 	         // "A: " plus A's description, a newline, then "B: " plus B's. Entries with no
 	         // description are skipped. A newline follows every entry except the one at the last
 	         // index.
 	         string d = "";
             for (int i = 0; i < myKits.Length; ++i) {
                 if (myKits[i] == null || mySearches[i] == null || mySearches[i].StatusDescription == null)
                     continue;

 	             d += ((Kit)myKits[i]).KitPrefix + ": " + mySearches[i].StatusDescription.ToString();
 	             if (i < myKits.Length - 1)
 	               d += "\n";
             }
    		SetStatus (StatusCode.Failed, new SimpleStatusDescription(d));
    	   }
	 	}
	}

  //#######################################################################

    internal class ProxySymbolCategory : SymbolCategory
    {
        /// <summary>
        /// Category from one kit, kept with that kit's prefix. Every property passes straight
        /// through. Only the lists it hands out are wrapped so their symbols carry the prefix.
        /// </summary>
        private SymbolCategory myUnderlyingCategory;
        private string myKitPrefix;

        public ProxySymbolCategory(SymbolCategory underlyingCategory, string kitPrefix)
        {
            myUnderlyingCategory = underlyingCategory;
            myKitPrefix = kitPrefix;
        }

        public string Source
        {
            get
            {
                return myUnderlyingCategory.Source;
            }
        }

        public string Symbol
        {
            get
            {
                return myUnderlyingCategory.Symbol;
            }
        }

        public SymbolType SymbolType
        {
            get
            {
                return myUnderlyingCategory.SymbolType;
            }
        }

        public string Exchange
        {
            get
            {
                return myUnderlyingCategory.Exchange;
            }
        }

        public bool ExactMatch
        {
            get 
            {
                return myUnderlyingCategory.ExactMatch;
            }
        }

        public string Kit
        {
            get 
            {
                return myUnderlyingCategory.Kit;
            }
        }

        public string Desc
        {
            get
            {
                return myUnderlyingCategory.Desc;
            }
        }

        /// <summary>
        /// Each call builds a new ProxySymbolList around a fresh underlying list. The proxy's
        /// dispose releases the reference it holds on that list.
        /// </summary>
        public LiveSymbolList GetSymbols(bool unexpiredOnly)
        {
            return new ProxySymbolList(myUnderlyingCategory.GetSymbols(unexpiredOnly), myKitPrefix);
        }

        public LiveForexList GetForexes()
        {
            return new ProxyForexList(myUnderlyingCategory.GetForexes(), myKitPrefix);
        }
    }

    /// <summary>
    /// Wraps one kit's symbol list. It copies the underlying status at construction and on every
    /// change, and it rewraps the hits with the kit prefix on each read.
    /// </summary>
    internal class ProxySymbolList : RefCountedStatusSource, LiveSymbolList
    {
        private LiveSymbolList myUnderlyingList;
        private string myKitPrefix;

        public ProxySymbolList(LiveSymbolList underlyingList, string kitPrefix)
        {
            myUnderlyingList = underlyingList;
            myKitPrefix = kitPrefix;

            // The current status is copied before subscribing, so the proxy is right even if the
            // underlying list never changes again.
            SetStatus(myUnderlyingList.StatusCode, myUnderlyingList.StatusDescription);
            myUnderlyingList.StatusChangedEvent += new StatusChanged(OnUnderlyingListStatusChanged);
        }

        public SearchedSymbol[] Hits
        {
            get 
            {
                // A null from the underlying list passes through as null. Otherwise a new array of
                // new proxies is built on every read.
                SearchedSymbol[] underlyingHits = myUnderlyingList.Hits;

                if (underlyingHits == null)
                {
                    return null;
                }

                SearchedSymbol[] hits = new SearchedSymbol[underlyingHits.Length];
                for (int i = 0; i < underlyingHits.Length; i++)
                {
                    hits[i] = new ProxySearchedSymbol(underlyingHits[i], myKitPrefix);
                }
                return hits;
            }
        }

        public bool ExactMatch
        {
            get 
            {
                return myUnderlyingList.ExactMatch;
            }
        }

        /// <summary>
        /// Releases the one reference this proxy holds on the underlying list.
        /// </summary>
        protected override void dispose()
        {
            myUnderlyingList.DecrementRefCount();
        }

        private void OnUnderlyingListStatusChanged(StatusSource source)
        {
            SetStatus(myUnderlyingList.StatusCode, myUnderlyingList.StatusDescription);
        }
    }

    /// <summary>
    /// Forex counterpart of ProxySymbolList, with the same status mirroring, the same per-read
    /// rewrapping of hits and the same release on dispose.
    /// </summary>
    internal class ProxyForexList : RefCountedStatusSource, LiveForexList
    {
        private LiveForexList myUnderlyingList;
        private string myKitPrefix;

        public ProxyForexList(LiveForexList underlyingList, string kitPrefix)
        {
            myUnderlyingList = underlyingList;
            myKitPrefix = kitPrefix;

            SetStatus(myUnderlyingList.StatusCode, myUnderlyingList.StatusDescription);
            myUnderlyingList.StatusChangedEvent += new StatusChanged(OnUnderlyingListStatusChanged);
        }

        public SearchedForex[] Hits
        {
            get 
            {
                SearchedForex[] underlyingHits = myUnderlyingList.Hits;

                if (underlyingHits == null)
                {
                    return null;
                }

                SearchedForex[] hits = new SearchedForex[underlyingHits.Length];
                for (int i = 0; i < underlyingHits.Length; i++)
                {
                    hits[i] = new ProxySearchedForex(underlyingHits[i], myKitPrefix);
                }
                return hits;
            }
        }

        public bool ExactMatch
        {
            get 
            {
                return myUnderlyingList.ExactMatch;
            }
        }

        protected override void dispose()
        {
            myUnderlyingList.DecrementRefCount();
        }

        private void OnUnderlyingListStatusChanged(StatusSource source)
        {
            SetStatus(myUnderlyingList.StatusCode, myUnderlyingList.StatusDescription);
        }
    }

    /// <summary>
    /// Every member passes through unchanged but the symbol, which is tagged with its source's prefix.
    /// </summary>
    internal class ProxySearchedSymbol : SearchedSymbol
    {
        private SearchedSymbol myUnderlyingSymbol;
        private string myKitPrefix;

        public ProxySearchedSymbol(SearchedSymbol underlyingSymbol, string kitPrefix)
        {
            myUnderlyingSymbol = underlyingSymbol;
            myKitPrefix = kitPrefix;
        }

        public string Kit
        {
            get
            {
                return myUnderlyingSymbol.Kit;
            }
        }

        public string Exchange
        {
            get 
            {
                return myUnderlyingSymbol.Exchange;
            }
        }

        public SymbolType SymbolType
        {
            get 
            {
                return myUnderlyingSymbol.SymbolType;
            }
        }

        public string Symbol
        {
            get 
            {
                // In the form "prefix@symbol", as forex symbols are, so the choice goes back to its source.
                return myKitPrefix + '@' + myUnderlyingSymbol.Symbol;
            }
        }

        public string Forward
        {
            get 
            {
                return myUnderlyingSymbol.Forward;
            }
        }

        public string Desc
        {
            get 
            {
                return myUnderlyingSymbol.Desc;
            }
        }

        public string Source
        {
            get 
            {
                return myUnderlyingSymbol.Source;
            }
        }

        public bool Match
        {
            get 
            {
                return myUnderlyingSymbol.Match;
            }
        }
    }

    /// <summary>
    /// Forex hit whose Symbol becomes "prefix@symbol", e.g. prefix "X" and symbol "EUR" give
    /// "X@EUR". Every other member passes through unchanged.
    /// </summary>
    internal class ProxySearchedForex : SearchedForex
    {
        private SearchedForex myUnderlyingForex;
        private string myKitPrefix;

        public ProxySearchedForex(SearchedForex underlyingForex, string kitPrefix)
        {
            myUnderlyingForex = underlyingForex;
            myKitPrefix = kitPrefix;
        }

        public string Kit
        {
            get 
            {
                return myUnderlyingForex.Kit;
            }
        }

        public string Symbol
        {
            get 
            {
                return myKitPrefix + '@' + myUnderlyingForex.Symbol;
            }
        }

        public string Contributor
        {
            get 
            {
                return myUnderlyingForex.Contributor;
            }
        }

        public string Currency
        {
            get 
            {
                return myUnderlyingForex.Currency;
            }
        }

        public string Delivery
        {
            get 
            {
                return myUnderlyingForex.Delivery;
            }
        }

        public string Source
        {
            get
            {
                return myUnderlyingForex.Source;
            }
        }

        public bool Match
        {
            get
            {
                return myUnderlyingForex.Match;
            }
        }
    }
}
