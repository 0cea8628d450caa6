/*
 * Holds the values of one category found by a symbol search and creates the live symbol and forex
 * lists for it on demand. Each getter caches the list it builds, passing the kit, the route map
 * and this category so the list can query by QuID. Every call increments the list's reference
 * count and returns the cached object. The finalizer releases the cached symbol list's count and
 * drops references.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    /// <summary>
    /// A symbol category found by a symbol search.
    /// </summary>
    internal class QuantumSymbolCategory : SymbolCategory
    {
        #region Private Members

        // state variables and IDs
        private string myExchange;
        private SymbolType mySymbolType;
        private String mySymbol;
        private string myDesc;
        private string mySource;
        private string myQuID;
        private bool myExactMatch;
        /// <summary>
        /// The cached symbol list, built for the unexpiredOnly value stored in
        /// mySymbolListUnexpiredOnly.
        /// </summary>
        private QuantumSymbolList mySymbolListSnapshot;
        private bool mySymbolListUnexpiredOnly;
        /// <summary>
        /// The cached forex list, created on the first GetForexes call and kept for the object's
        /// lifetime.
        /// </summary>
        private QuantumForexList myForexListSnapshot;
        private QuantumKit myKit;
        private RouteMap myRouteMap;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a category from the values of a search result item.
        /// </summary>
        public QuantumSymbolCategory(QuantumKit kit, RouteMap routeMap, string quid, string exchange, SymbolType symbolType, String symbol, string desc, string source, bool exactMatch)
        {
            // Values are stored as given; QuantumSymbolSearch trims them before calling.
            myKit = kit;
            myRouteMap = routeMap;
            myQuID = quid;
            myExchange = exchange;
            mySymbolType = symbolType;
            this.mySymbol = symbol;
            this.myDesc = desc;
            this.mySource = source;
            this.myExactMatch = exactMatch;
        }

        /// <summary>
        /// Object's destructor.
        /// </summary>
        ~QuantumSymbolCategory()
        {
            // Releases this category's hold on the cached symbol list.
            if (mySymbolListSnapshot != null)
            {
                mySymbolListSnapshot.DecrementRefCount();
                mySymbolListSnapshot = null;
            }
            myKit = null;
            mySymbolType = null;
            myExchange = null;
            mySymbol = null;
            myDesc = null;
        }

        #endregion

        #region Public Members

        /// <see cref="SymbolCategory.Kit">
        public string Kit
        {
            // Returns a fixed name whatever kit was passed to the constructor.
            get { return "DalleZo"; }
        }

        /// <summary>
        /// The category's identifier at the service.
        /// </summary>
        public string QuID
        {
            get { return myQuID; }
        }

        /// <see cref="SymbolCategory.Exchange">
        public string Exchange
        {
            get { return myExchange; }
        }

        /// <see cref="SymbolCategory.SymbolType">
        public SymbolType SymbolType
        {
            get { return mySymbolType; }
        }

        /// <see cref="SymbolCategory.Symbol">
        public String Symbol
        {
            get { return mySymbol; }
        }

        /// <see cref="SymbolCategory.Desc">
        public string Desc
        {
            get { return myDesc; }
        }

        /// <see cref="SymbolCategory.Source">
        public string Source
        {
            get { return mySource; }
        }

        /// <see cref="SymbolCategory.ExactMatch">
        public bool ExactMatch
        {
            get { return myExactMatch; }
        }

        #endregion

        #region Internal Members

        /// <see cref="SymbolCategory.GetSymbols">
        public LiveSymbolList GetSymbols(bool unexpiredOnly)
        {
            // For example, the first call with true creates a list whose count becomes 2 after the
            // increment below, and a second call with true reuses it and raises the count to 3.
            if (mySymbolListSnapshot == null || mySymbolListUnexpiredOnly != unexpiredOnly)
            {
                // The list is built once per unexpiredOnly value; a call with a different value
                // replaces the cached list.
                if (mySymbolListSnapshot != null)
                {
                    mySymbolListSnapshot.DecrementRefCount();
                }
                mySymbolListSnapshot = new QuantumSymbolList(myKit, myRouteMap, this, unexpiredOnly, myExactMatch);
                mySymbolListUnexpiredOnly = unexpiredOnly;
            }
            // Every call adds one reference, including calls that reuse the cached list.
            mySymbolListSnapshot.IncrementRefCount();

            return mySymbolListSnapshot;
        }

        /// <see cref="SymbolCategory.GetForexes">
        public LiveForexList GetForexes()
        {
            // There is no parameter to compare here, so the first forex list is reused for every
            // later call.
            if (myForexListSnapshot == null)
            {
                myForexListSnapshot = new QuantumForexList(myKit, myRouteMap, this, myExactMatch);
            }
            // For example, a new list has a count of 1, and this increment makes it 2.
            myForexListSnapshot.IncrementRefCount();

            return myForexListSnapshot;
        }

        #endregion
    }
}
