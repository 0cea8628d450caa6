/*
 * Wraps eSignal symbol-search results in the program's search interfaces. The two live list
 * classes turn a result item group into per-item wrappers the first time Hits is read, and they
 * report Ok as their status. ESignalSearchedFutures parses one futures symbol into root, month and
 * year, or records why it could not. ESignalLiveFuturesSearch starts a blocking futures search on
 * a thread-pool thread from its constructor and stores the outcome under a lock. It posts a
 * status-change notification through MessageQueuePoster and builds a de-duplicated, year-month
 * ordered hit array on demand. ESignalLivePlattsSearch builds one category per allowed Platts code
 * and is finished before its constructor returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DalleZo.Utility;
using DalleZo.Avalanche.Authentication;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	// There here should be wrappers only
	#region ESignalLiveSymbolList
	internal class ESignalLiveSymbolList : LiveSymbolList, StatusSource, RefCounted
	{
		#region Private vars	
		/// <summary>
		/// Source group whose Items become hits; ExactMatch is read from it on every access.
		/// </summary>
		private eSSSResultItemGroup myOriginalItemGroup;
		/// <summary>
		/// Stays null until Hits is first read, then is cached, so later reads return the same
		/// wrapper instances.
		/// </summary>
		private ESignalSearchedSymbol[] myHits;	
		private int myRefCount;
		#endregion

		public ESignalLiveSymbolList(eSSSResultItemGroup originalItemGroup)
		{
            myOriginalItemGroup = originalItemGroup;
			// The count starts at 1 for the creator's reference; the counter methods below only
			// adjust this number and take no action at zero.
			myRefCount = 1;
		}

        /// <summary>
        /// Builds one wrapper per item, in the group's order, on the first call only; an empty
        /// Items array yields an empty, non-null array.
        /// </summary>
        private ESignalSearchedSymbol[] getOrCreateHits() {
            if (myHits == null) {
                myHits = new ESignalSearchedSymbol[myOriginalItemGroup.Items.Length];
                for (int i = 0; i < myOriginalItemGroup.Items.Length; i++) {
                    myHits[i] = new ESignalSearchedSymbol(myOriginalItemGroup.Items[i]);
                }
            }
            return myHits;
        }

		#region Implementation of LiveSymbolList

        public SearchedSymbol[] Hits
        {
            get { return getOrCreateHits(); }
        }

        public bool ExactMatch
        {
			get { return myOriginalItemGroup.IsExactMatch; }
		}
        #endregion

        #region Implementation of StatusSource
        public StatusDescription StatusDescription
        {
            get { return new SimpleStatusDescription( StatusCode.Ok ); }
        }

		public void FireStatusChanged()
		{
			if ( StatusChangedEvent != null )
			{
				StatusChangedEvent( this );
			}
		}

		public event StatusChanged StatusChangedEvent;

		public StatusCode StatusCode
		{
			get { return StatusCode.Ok; }
		}
		#endregion

		#region Implementation of RefCounted

		public void DecrementRefCount() { myRefCount--; }
		public void IncrementRefCount() { myRefCount++; }
		public int RefCount { get { return myRefCount; } }
		#endregion

	}

	/// <summary>
	/// Forex counterpart of ESignalLiveSymbolList: same lazy hit creation and fixed Ok status, but
	/// items are wrapped as ESignalSearchedForex.
	/// </summary>
	internal class ESignalLiveForexList : LiveForexList, StatusSource, RefCounted
	{
		#region Private vars	
		private eSSSResultItemGroup myOriginalItemGroup;
		private ESignalSearchedForex[] myHits;	
		private int myRefCount;
		#endregion

		public ESignalLiveForexList(eSSSResultItemGroup originalItemGroup)
		{
            myOriginalItemGroup = originalItemGroup;
			myRefCount = 1;
		}

        /// <summary>
        /// Same lazy build as the symbol list: one forex wrapper per item on the first call, cached
        /// afterwards.
        /// </summary>
        private ESignalSearchedForex[] getOrCreateHits() {
            if (myHits == null) {
                myHits = new ESignalSearchedForex[myOriginalItemGroup.Items.Length];
                for (int i = 0; i < myOriginalItemGroup.Items.Length; i++) {
                    myHits[i] = new ESignalSearchedForex(myOriginalItemGroup.Items[i]);
                }
            }
            return myHits;
        }
		
		#region Implementation of LiveForexList

        public SearchedForex[] Hits
        {
            get { return getOrCreateHits(); }
        }

        public bool ExactMatch
        {
			get { return myOriginalItemGroup.IsExactMatch; }
		}
        #endregion

        #region Implementation of StatusSource
        public StatusDescription StatusDescription
        {
            get { return new SimpleStatusDescription( StatusCode.Ok ); }
        }

		public void FireStatusChanged()
		{
			if ( StatusChangedEvent != null )
			{
				StatusChangedEvent( this );
			}
		}

		public event StatusChanged StatusChangedEvent;

		public StatusCode StatusCode
		{
			get { return StatusCode.Ok; }
		}
		#endregion

		#region Implementation of RefCounted

        public void DecrementRefCount() { myRefCount--; }
		public void IncrementRefCount() { myRefCount++; }
		public int RefCount { get { return myRefCount; } }
		#endregion
	}
	#endregion

    #region Search by ESignalSearchedSymbol, ESignalSearchedForex, ESignalSearchedFutures and ESignalLiveFuturesSearch
    internal class ESignalSearchedSymbol : SearchedSymbol
	{
		private eSSSResultItem myOriginalItem;

		public ESignalSearchedSymbol(eSSSResultItem originalItem)
		{
			eSInstrumentType.FindByCode( originalItem.InstrumentType );

			myOriginalItem = originalItem;
		}

        #region Implementation of SearchedSymbol
		public string Source { get { return "eSignal"; } } // this stands for data source we search for symbols
        public bool Match { get { return myOriginalItem.IsExactMatch; } }
        /// <summary>
        /// The raw eSignal symbol passes through SymbolNameEncoder.Normalize on every read; the
        /// stored item is not changed.
        /// </summary>
        public string Symbol { get { return SymbolNameEncoder.Normalize(myOriginalItem.Symbol); } }
        /// <summary>
        /// The instrument type code is mapped to the program's SymbolType each time the property is
        /// read.
        /// </summary>
        public SymbolType SymbolType { get { return SymbolTypeMatcher.GetFsSymbolType( myOriginalItem.InstrumentType ); } }
        public string Exchange { get { return myOriginalItem.Exchange; } }
        public string Forward { get { return myOriginalItem.Forward; } }
		public string Kit { get { return "eSignal"; } }
		public string Desc { get { return myOriginalItem.Name; } }
        #endregion
	}

	internal class ESignalSearchedForex : SearchedForex
	{
		private eSSSResultItem myOriginalItem;

		public ESignalSearchedForex(eSSSResultItem originalItem)
		{
			myOriginalItem = originalItem;
		}

        #region Implementation of SearchedForex
		public string Source { get { return "eSignal"; } } // this stands for data source we search for symbols
        public bool Match { get { return myOriginalItem.IsExactMatch; } }
        public string Contributor { get { return "eSignal"; } }
        public string Delivery { get { return "???"; } }
        public string Symbol { get { return SymbolNameEncoder.Normalize(myOriginalItem.Symbol); } }
        public string Currency { get { return "???"; } }
        public string Kit { get { return "eSignal"; } } 
        #endregion
	}

	// eSignal returns fixed symbols such as ESU9-CME, futures groups as well as expired spreads, we must exclude them
	internal class ESignalSearchedFutures : SearchedFutures
	{
        /// <summary>
        /// Orders futures by Year, then Month; the day is not considered. For example, 2041/3
        /// against 2040/12 returns 1, so the 2041 contract sorts later. An inverted comparer
        /// negates every result.
        /// </summary>
        public class YMComparer: IComparer {
            private bool myIsInverted;

            public YMComparer(bool isInverted) {
                myIsInverted = isInverted;
            }

            #region Implementation of IComparer
            /// <summary>
            /// Both arguments go through 'as', so anything that is not an ESignalSearchedFutures is
            /// compared as null, and null sorts before any contract.
            /// </summary>
            public int Compare( object x, object y )
            {
                int ret = compareInternal( x as ESignalSearchedFutures, y as ESignalSearchedFutures );

                if ( !myIsInverted )
                {
                    return ret;
                }
                return -ret;
            }
            #endregion

            private int compareInternal( ESignalSearchedFutures c1, ESignalSearchedFutures c2 ) {
                if ( c1 == null && c2 == null ) {
                    return 0;
                }
                if ( c1 == null ) {
                    return -1;
                }
                if ( c2 == null ) {
                    return 1;
                }

                if ( c1.Year != c2.Year ) {
                    return c1.Year - c2.Year;
                }
                if ( c1.Month != c2.Month ) {
                    return c1.Month - c2.Month;
                }

                return 0;
            }
        }

        /// <summary>
        /// A month code's index plus one is the month number: 'F' at index 0 is month 1 and 'U' at
        /// index 8 is month 9.
        /// </summary>
        private const string MONTH_CODES = "FGHJKMNQUVXZ";
        /// <summary>
        /// A year character's index equals its digit value, and -1 means the character is not a
        /// digit.
        /// </summary>
        private const string YEAR_CODES = "0123456789";

        private eSSSResultItem myOriginalItem;

        private bool myIsOk;
        private string myErrorDescription;
        private string mySymbol;
        private string myRoot;
        /// <summary>
        /// Month and Year stay -1 unless parse succeeds.
        /// </summary>
        private int myMonth = -1;
        private int myYear = -1;
        private bool myIsPlainFutures;

        /// <summary>
        /// Parsing happens once here, so every property is fixed after construction.
        /// </summary>
        public ESignalSearchedFutures(eSSSResultItem originalItem) {
            myOriginalItem = originalItem;
            parse( originalItem );
        }

        #region Implementation of SearchedFutures
        public string Symbol { get { return myOriginalItem.Symbol; } }
        public string Root { get { return myRoot; } }
        public int Month { get { return myMonth; } }
        public int Year { get { return myYear; } }
        public bool IsOk { get { return myIsOk; } }
        public string ErrorDescription { get { return myErrorDescription; } }
        public bool IsPlainFutures { get { return myIsPlainFutures; } }

        #endregion

        /// <summary>
        /// Accepts only instrument type "H". Index positions are counted from SymbolRoot.Length,
        /// while the length checks use FuturesSymbolRoot. A space must follow the root. In the
        /// plain layout the month code comes next, then one or two year digits. Symbols ending in
        /// -ICE, -SGX or -EEX instead put the year digits before the month code. Every failure sets
        /// IsOk false with a reason and leaves Month and Year at -1.
        /// </summary>
        private void parse( eSSSResultItem originalItem ) {
            if (originalItem.InstrumentType != "H") {
                myIsOk = false;
                myErrorDescription = "Not a futures";
                return;
            }

            mySymbol = originalItem.Symbol;
            bool isEurope = mySymbol.Length > 4 && (mySymbol.ToUpper().EndsWith( "-ICE" ) || mySymbol.ToUpper().EndsWith( "-SGX" ) || mySymbol.ToUpper().EndsWith("-EEX"));
            myRoot = originalItem.FuturesSymbolRoot;

            if ( mySymbol.Length < myRoot.Length + 3 ) {
                myIsOk = false;
                myErrorDescription = "Symbol is shorter than expected";
                return;
            }
            // Rejects the symbol unless the character right after the root is a space.
            if ( mySymbol[ myOriginalItem.SymbolRoot.Length ] != ' ') {
                // GetSymbolRoot may return something like FZMR5-past and
                // ESignalKit will generate something like FZMR5-pastZN U6-CBT.
                myIsOk = false;
                myErrorDescription = "Expired futures or invalid futures name";
                return;
            }

            // Plain layout: a digit at root+3 means a two-digit year. Suffixed layout: a digit at
            // root+2 does. For example, with root "B", "B 25F-ICE" has '5' at index 3 and takes
            // the two-digit path.
            bool twoDigitsYear = false;
            if (isEurope) {
                twoDigitsYear = Char.IsDigit( mySymbol[ myOriginalItem.SymbolRoot.Length + 2 ] );
            } else {
                if ( mySymbol.Length > myOriginalItem.SymbolRoot.Length + 3 ) {
                    twoDigitsYear = Char.IsDigit( mySymbol[ myOriginalItem.SymbolRoot.Length + 3 ] );
                }
            }


            if ( twoDigitsYear && ( mySymbol.Length < myRoot.Length + 4 ) ) {
                myIsOk = false;
                myErrorDescription = "Symbol is shorter than expected";
                return;
            }
            // Plain layout: the month is at root+1. Suffixed layout: it is at root+2, or root+3
            // when the year has two digits. In "B 25F-ICE" that is index 4, 'F', which gives month
            // 1.
            char monthCode = mySymbol[ myOriginalItem.SymbolRoot.Length + (isEurope ? 2+(twoDigitsYear ? 1 : 0) : 1) ];
            int monthN = MONTH_CODES.IndexOf( monthCode );

            if (monthN < 0 ) {
                myIsOk = false;
                myErrorDescription = "Not a month code (probably continuation - # or spot - A)";
                return;
            }
            myMonth = monthN + 1;

            // The first year digit is at root+2 in the plain layout ("ES U5" gives '5') and at
            // root+1 in the suffixed one.
            char yearCode = mySymbol[ myOriginalItem.SymbolRoot.Length + (isEurope ? 1 : 2) ] ;

            int year =  YEAR_CODES.IndexOf( yearCode );

            if ( year < 0 ) {
                myIsOk = false;
                myErrorDescription = "Not a year char";
                return; // not a year code 
            }

            if ( twoDigitsYear ) {
                // The second digit's IndexOf result is used without a check, because the
                // twoDigitsYear test already found a digit at this position.
                yearCode = mySymbol[ myOriginalItem.SymbolRoot.Length + (isEurope ? 2 : 3) ];

                year = year*10 +  YEAR_CODES.IndexOf( yearCode );
            }

            // The year is placed in the current century (two digits) or decade (one digit) and
            // moved forward if it would be in the past. With a current year of 2041, digit 5 gives
            // 2045, and digit 0 gives 2040, which becomes 2050. Only whole years are compared, so
            // a month already past in the current year stays in the current year.
            if ( twoDigitsYear ) {
                int currentYear = DateTime.Now.Year;
                int currentCentury = currentYear - ( currentYear % 100 );
                int realYear = currentCentury + year;
                if ( realYear < currentYear ) {
                    realYear += 100;
                }
                myYear = realYear;
            } else {
                int currentYear = DateTime.Now.Year;
                int currentDecade = currentYear - ( currentYear % 10 );
                int realYear = currentDecade + year;
                if ( realYear < currentYear ) {
                    realYear += 10;
                }
                myYear = realYear;
            }
            myIsOk = true;
            // Plain means exactly root, space, month and one year digit, e.g. "ES U5" for root
            // "ES"; longer symbols such as suffixed ones are not plain.
            myIsPlainFutures = ( mySymbol.Length == myRoot.Length + 3 );
        }
	}

	/// <summary>
	/// Runs one futures search per instance. Until the search ends, Hits is null and the status is
	/// ConnectionInProgress.
	/// </summary>
	internal class ESignalLiveFuturesSearch : LiveFuturesSearch, StatusSource, RefCounted
	{
		#region Private vars
		private int myRefCount;
		private string myRoot;
        private string myBareRoot;
        /// <summary>
        /// Set by the worker thread under the lock; null until the search finishes or if it failed
        /// with no result.
        /// </summary>
        private eSSSResultItem[] mySrchResult;
        private bool myIsCompleted;
        private bool myIsError;
        private string myErrorMessage;
        private bool myIsCanceled;
        private ESignalSearchedFutures[] myHits; 
        #endregion

		public ESignalLiveFuturesSearch(string root)
		{
			myRoot = root;
		    myBareRoot = extractBareRoot( root );
            // The search starts at once on a pool thread. The ref count is not set here, so it
            // starts at 0, unlike the list classes.
            ThreadPool.QueueUserWorkItem( SearchEntryPoint );
		}

        /// <summary>
        /// Keeps only the text before the first occurrence of ch; the string is returned unchanged
        /// if ch is absent.
        /// </summary>
        private string stripFromChar( string s, char ch ) {
            int loc = s.IndexOf( ch );
            if ( loc >= 0 ) {
                return s.Substring( 0, loc );
            } else {
                return s;
            }
        }

        /// <summary>
        /// eSignal reacts incorrectly to a root with space or =
        /// Therefore we strip them
        /// </summary>
        private string extractBareRoot( string root ) {
            if ( root == null ) {
                return null;
            }
            // Each strip cuts at the first space, '=' or '-' in turn, so "XY =1-Z" becomes "XY".
            string ret = stripFromChar( root, ' ' );
            ret = stripFromChar( ret, '=' );
            ret = stripFromChar( ret, '-' );
            return ret;
        }
        
        #region Implementation of LiveFuturesSearch
        public string Root { get { return myRoot; } }
        public string BareRoot { get { return myBareRoot; } }

        /// <summary>
        /// Sets the flag under the same lock as the worker's result handling. If a cancel lands
        /// during the blocking call, the results are dropped and no notification is posted.
        /// </summary>
        public void CancelSearch() {
            lock ( this ) {
                myIsCanceled = true;
            }
        }

        public SearchedFutures[] Hits { get { return getOrCreateHits(); } }
		#endregion

		#region Implementation of StatusSource
        /// <summary>
        /// Precedence is canceled, then error, then completed, then downloading; the flags are read
        /// without taking the lock.
        /// </summary>
        public StatusDescription StatusDescription
        {
			get {
                if ( myIsCanceled ) {
                    return new SimpleStatusDescription( "Canceled" );
                } 
				if ( myIsError ) {
                    return new SimpleStatusDescription( myErrorMessage );
                }
                if ( myIsCompleted ) {
                    return new SimpleStatusDescription( "Ok" );
                } 
                return new SimpleStatusDescription( "Downloading" );
			}
		}

        private void FireStatusChanged()
		{
			if ( StatusChangedEvent != null )
			{
				StatusChangedEvent( this );
			}
		}

		public event StatusChanged StatusChangedEvent;

        public StatusCode StatusCode
        {
			get {
                if ( myIsCanceled ) {
                    return StatusCode.Failed;
                } 
				if ( myIsError ) {
                    return StatusCode.Failed;
                }
                if ( myIsCompleted ) {
                    return StatusCode.Ok;
                } 
                return StatusCode.ConnectionInProgress;
			}
		}
		#endregion

		#region Implementation of RefCounted

        /// <summary>
        /// When the count drops to zero or below, the search is canceled; with the initial count of
        /// 0, a single decrement without a prior increment cancels it.
        /// </summary>
        public void DecrementRefCount()
		{
			myRefCount--;
            if ( myRefCount <= 0 ) {
                CancelSearch();
            }
		}

        public void IncrementRefCount() { myRefCount++; }
		public int RefCount { get { return myRefCount; } }
		#endregion

        /// <summary>
        /// Makes an ordered by month and year set of SearchdFutureSymbols.
        /// </summary>
        private ESignalSearchedFutures[] getOrCreateHits() {
            lock ( this ) {
                if ( myHits == null ) {
                    if ( mySrchResult == null ) {
                        return null;
                    }

                    // Create Hashtable according to Year and Month 
                    // so that obsolete futures are not added     
                    Hashtable ht = new Hashtable();

                    foreach( eSSSResultItem result in mySrchResult ) {
                        ESignalSearchedFutures pgs = new ESignalSearchedFutures( result );

                        if ( pgs.IsOk ) {
                            // The hit's root may equal either the root as given or its stripped
                            // form.
                            if ( pgs.Root == myRoot || pgs.Root == myBareRoot ) {
                                // The key joins year and month text, e.g. 2041 and 3 give "20413".
                                string keyMY = pgs.Year + pgs.Month.ToString();
                                ESignalSearchedFutures prevHit = ht[ keyMY ] as ESignalSearchedFutures;

                                // The first contract for a key is kept unless a plain futures
                                // arrives, which replaces it; of two plain contracts with the same
                                // key, the later one wins.
                                if ( prevHit == null || pgs.IsPlainFutures ) {
                                    ht[ keyMY ] = pgs;
                                }
                            }
                        }
                    }

                    // Sort by Year-Month order

                    ArrayList arr = new ArrayList( ht.Values );
                    arr.Sort( new ESignalSearchedFutures.YMComparer( false ) );

                    // A search with no records gives an empty array here, not null, because
                    // mySrchResult was set to an empty array.
                    myHits = ( ESignalSearchedFutures[] ) arr.ToArray( typeof( ESignalSearchedFutures ) );
                }
                return myHits;
            }
        }

        /// <summary>
        /// Runs on the pool thread. Cancellation is checked before the blocking call and again
        /// under the lock after it.
        /// </summary>
        private void SearchEntryPoint( object notUsed ) {
            if (myIsCanceled) {
                return;
            }            

            eSSSResultItem[] result;
            string error;
            
            // The full root is passed here; the bare root is used only when filtering hits.
            bool ok = eSSymbolSearch.SearchFutures( myRoot, out result, out error ); // this is blocking call

            lock ( this ) {
                if ( myIsCanceled ) {
                    return;
                }

                // The "No records" error is turned into a completed search with an empty result
                // instead of a failure.
                if ( !ok && error == "No records" ) {
                    myIsCompleted = true;
                    myIsError = false;
                    mySrchResult = new eSSSResultItem[0];
                } else {
                    myIsCompleted = ok;
                    myIsError = !ok;
                    myErrorMessage = error;
                    mySrchResult = result;
                }
                // The status event is posted to the message queue instead of being raised directly
                // on the pool thread; the post happens while the lock is held.
                MessageQueuePoster.Post( new VoidFunction( FireStatusChanged ) );
            }
        }
    }

    /// <summary>
    /// Needs no network search: its categories come from the allowed Platts list, so it is complete
    /// when constructed.
    /// </summary>
    internal class ESignalLivePlattsSearch : RefCountedStatusSource, LiveSymbolSearch, StatusSource, RefCounted {
        private ESignalPlattsSymbolCategory[] myCategories;
        private ESignalSymbolSearchFacet myParentFacet;

        public ESignalLivePlattsSearch(ESignalSymbolSearchFacet parentFacet)
                : base( StatusCode.ConnectionInProgress, new SimpleStatusDescription( "Downloading" ) ) {
            myParentFacet = parentFacet;
            // A null or empty list of allowed codes gives an empty category array, not null, so
            // Hits is non-null until dispose.
            PlattsCat[] codes = EnablementsHandler.Instance.AllowedPlatts;
            if ( codes == null || codes.Length == 0 ) {
                myCategories = new ESignalPlattsSymbolCategory[0]; // If code is null (for any reason) just return empty SymbolCategories object.
            } else {
	            myCategories = new ESignalPlattsSymbolCategory[ codes.Length ];
	            for ( int i = 0; i < codes.Length; i++ ) {
	                myCategories[ i ] = new ESignalPlattsSymbolCategory( myParentFacet, codes[ i ].Code, codes[ i ].Description );
	            }
            }
            // Moves from the Downloading status given to the base constructor to Ok before the
            // constructor returns.
            SetStatus( StatusCode.Ok, new SimpleStatusDescription( "Ok" ) );
        }

        #region Implementation of LiveSymbolSearch
        public SymbolCategory[] Hits { get { return myCategories; } }
        public bool ForForex { get { return false; } }
        public bool ByExchange { get { return false; } }
        public bool ByDescription { get { return false; } }
        /// <summary>
        /// Left empty because no background work is running to stop.
        /// </summary>
        public void CancelSearch() {
        }
        #endregion

        /// <summary>
        /// Clears the categories, so Hits returns null after disposal.
        /// </summary>
        protected override void dispose() {
            myCategories = null;
        }
    }
    #endregion
}
