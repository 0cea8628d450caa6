/*
 * Presents an eSignal PLATTS category as a SymbolCategory whose symbols come from a ref-counted
 * live list created on first request. That list runs a symbol search for the category code and,
 * once the search reports OK, takes the first hit's own symbol list. It then copies that list's
 * hits when that list reports OK. With no search hits it reports OK with an empty array, and an
 * Other status from the search is passed through.
 */
#region Using directives


using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

#endregion

namespace DalleZo.Avalanche.ESignalKitSuite {
internal class ESignalPlattsSymbolCategory : SymbolCategory
{
	private ESignalSymbolSearchFacet myParentFacet;
	private string myCode, myDescription;
	private LiveSymbolList myLiveSymbolList;

	public ESignalPlattsSymbolCategory(ESignalSymbolSearchFacet parentFacet, string code, string description)
	{
		myParentFacet = parentFacet;
		myCode = code;
		myDescription = description;
	}

	/// <summary>
	/// Releases one reference on the cached list, if one was ever created, and clears the field.
	/// </summary>
	~ESignalPlattsSymbolCategory()
	{
		if (myLiveSymbolList != null) {
			myLiveSymbolList.DecrementRefCount();
			myLiveSymbolList = null;
		}
	}

	// -------------------------------------------------------------------------
	// Implementation of SymbolCategory
	// -------------------------------------------------------------------------
	
	public string Source {
		get { return "eSignal"; }
	}

	public string Symbol {
		get { return ""; }
	}

	public LiveForexList GetForexes() {
		return null;
	}
	
	public SymbolType SymbolType {
		get { return SymbolType.FromTypeCode(6); }
	}

	public string Exchange {
		get { return myCode; }
	}

	public bool ExactMatch {
		get { return false; }
	}
	
	/// <summary>
	/// The list is created once and cached, so only the first call's unexpiredOnly takes effect;
	/// every call increments the reference count before returning the same instance.
	/// </summary>
	public LiveSymbolList GetSymbols(bool unexpiredOnly)
	{
		if (myLiveSymbolList == null) {
			myLiveSymbolList = new ESignalLivePlattsSymbolList(myParentFacet, myCode, unexpiredOnly);
		}

		myLiveSymbolList.IncrementRefCount();
		return myLiveSymbolList;
	}

	public string Kit {
		get { return "ES"; }
	}

	public string Desc {
		get { return myDescription; }
	}
}

// -------------------------------------------------------------------------
// ESignalLivePlattsSymbolList
// -------------------------------------------------------------------------

internal class ESignalLivePlattsSymbolList : RefCountedStatusSource, LiveSymbolList
{
	// Workaround since eSignal's API doesn't support returning a list of the PLATTS contracts.
	private ESignalSymbolSearchFacet myParentFacet;
	private LiveSymbolSearch mySymbolSearch;
	private SearchedSymbol[] myHits;
	private LiveSymbolList myNestedList;

	/// <summary>
	/// Until the search fires, status stays DataNotAvailable with "Downloading" and Hits is null.
	/// </summary>
	public ESignalLivePlattsSymbolList(ESignalSymbolSearchFacet parentFacet, string code, bool unexpiredOnly)
		: base(StatusCode.DataNotAvailable, new SimpleStatusDescription("Downloading"))
	{
		myParentFacet = parentFacet;
		mySymbolSearch = myParentFacet.GetSymbolSearchFor('L', code, unexpiredOnly);
		mySymbolSearch.StatusChangedEvent += OnSymbolSearchStatusChanged;
	}

	public SearchedSymbol[] Hits {
		get { return myHits; }
	}

	public bool ExactMatch {
		get { return false; }
	}

	/// <summary>
	/// Unsubscribing before releasing stops later status changes of the nested list from reaching
	/// this object; nulling each field makes a repeated call do nothing.
	/// </summary>
	protected override void dispose() {
		if (myNestedList != null) {
			myNestedList.StatusChangedEvent -= OnNestedListStatusChanged;
			myNestedList.DecrementRefCount();
			myNestedList = null;
		}
		if (mySymbolSearch != null) {
			mySymbolSearch.CancelSearch();
			mySymbolSearch.DecrementRefCount();
			mySymbolSearch = null;
		}
	}

	private void OnSymbolSearchStatusChanged(StatusSource source) {
		if (mySymbolSearch.StatusCode == StatusCode.Other) {
			SetStatus(StatusCode.Other, mySymbolSearch.StatusDescription);
		} else if (mySymbolSearch.StatusCode == StatusCode.OK) {
			SymbolCategory[] hits = mySymbolSearch.Hits;
			
			if (hits != null && hits.Length > 0) {
				// If the search reports OK again, the existing nested list is reused instead of
				// subscribing a second time.
				if (myNestedList == null) {
					myNestedList = hits[0].GetSymbols(true);
					myNestedList.StatusChangedEvent += OnNestedListStatusChanged;
				}
				// The nested list may still be downloading; the status is set once it reports OK.
				OnNestedListStatusChanged(null);
				return;
			} else {
				myHits = new SearchedSymbol[0];
			}

			SetStatus(StatusCode.OK, new SimpleStatusDescription("Ok"));
		}
	}

	private void OnNestedListStatusChanged(StatusSource source) {
		if (myNestedList != null && myNestedList.StatusCode == StatusCode.OK) {
			// A null Hits from the nested list becomes an empty array, so Hits is non-null once
			// this list reports OK.
			myHits = myNestedList.Hits ?? new SearchedSymbol[0];
			SetStatus(StatusCode.OK, new SimpleStatusDescription("Ok"));
		}
	}
}

} // End of namespace DalleZo.Avalanche.ESignalKitSuite
