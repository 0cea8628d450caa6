/*
 * Caches eSignal chain downloads per symbol root and hands out views of them. ESignalChainCache is
 * a process-wide singleton set up by InitInstance. It normalizes each symbol to its root and
 * lazily creates one ESignalChainCacheItem per root in a Hashtable. Each item lazily creates at
 * most one futures, one futures-option and one stock-option chain, and relays their status events.
 * Callers get a filter or proxy wrapped around the item's shared chain. Option strikes and forward
 * symbols are resolved against those chains and resolved again when the matching inner chain
 * reports a status change, while Disconnect and Reconnect pass a null or new manager pointer to
 * every existing chain.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.RegularExpressions;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite {
	//
	//
	//	ESignal chain event definitions
	public delegate void ESignalChainEvent(object src, ESignalChainEventArgs e);
	/// <summary>
	/// Event payload naming the root whose chains changed; the owning cache item builds one
	/// instance and reuses it for every event it raises.
	/// </summary>
	public class ESignalChainEventArgs : EventArgs
	{
		private string myRoot;

		public ESignalChainEventArgs(string root)
		{
			myRoot = root;
		}
		public string Root { get { return myRoot; } }
	}

	//
	//
	//	ESignal chain type codes
	internal static class ESignalChainTypeCodes
	{
		/// <summary>
		/// Type codes accepted by GetChain and GetChainFor; any other value, such as 1, makes both
		/// return null.
		/// </summary>
		public const int StockOptions = 0;
		public const int Futures = 2;
		public const int FuturesOptions = 3;
	}

	//
	//
	//	ESignal chain cache item
	//	Manages downloads of multiple types of chains associated with a root
    //
	public partial class ESignalChainCacheItem : IDisposable
	{
		/// <summary>
		/// Built once in the constructor and passed with every ChainStatusChanged event this item
		/// raises.
		/// </summary>
		private ESignalChainEventArgs myEventArgs;
		public event ESignalChainEvent ChainStatusChanged;

        /// <summary>
        /// Native manager handed to chains created on demand; it is null between Disconnect and
        /// Reconnect, so a chain created in that window is built with null.
        /// </summary>
        unsafe private EManager* myEManager;

		private string myRoot;
		
		private ESignalChainInternal_IChain myFuturesChain;
		private ESignalChainInternal_IChain myFuturesOptionChain;
		private ESignalChainInternal_IChain myStockOptionChain;

		/// <summary>
		/// Strikes requested before the futures-option chain was ready; the list is created on
		/// first use.
		/// </summary>
		private ArrayList myPendingStrikes;

        private ArrayList myForwards; // forward symbols that use this chain
        /// <summary>
        /// Shared by GetForwardChain and UpdateForwardSymbol, so both hand out and resolve against
        /// the same instance.
        /// </summary>
        private ESignalChainInternal_FuturesFilter myForwardChain; // created on demand, sorted proxy for futures chain

        unsafe public ESignalChainCacheItem(EManager* eManager, string root)
		{
		    myEManager = eManager;
			myRoot = root;
			myEventArgs = new ESignalChainEventArgs(root);
		}

        /// <summary>
        /// Clears the stored manager first, then passes the disconnect to each chain created so
        /// far; chains never requested are skipped.
        /// </summary>
        unsafe public void Disconnect()
        {
            myEManager = null;

            if (myFuturesChain != null) myFuturesChain.Disconnect();
            if (myFuturesOptionChain != null) myFuturesOptionChain.Disconnect();
            if (myStockOptionChain != null) myStockOptionChain.Disconnect();
	    }

        unsafe public void Reconnect(EManager* eManager)
        {
            myEManager = eManager;

            if (myFuturesChain != null) myFuturesChain.Reconnect(eManager);
            if (myFuturesOptionChain != null) myFuturesOptionChain.Reconnect(eManager);
            if (myStockOptionChain != null) myStockOptionChain.Reconnect(eManager);
        }

		/// <summary>
		/// Releases the three chains through Clear, which unsubscribes from each one before
		/// disposing it.
		/// </summary>
		public virtual void Dispose()
		{
			Clear();
		}

		public string Root
		{
			get { return myRoot; }
		}

        /// <summary>
        /// Creates the futures chain on first call with auto refresh on and routes its status
        /// changes to OnInnerChainStatusChanged; later calls return the same instance. The two
        /// getters below follow the same pattern for their chain types.
        /// </summary>
        unsafe public IESignalChainInternal GetFuturesChain()
		{
			// Create on demand
			if (myFuturesChain == null)
			{
                myFuturesChain = new ESignalChainInternal_IChain(myEManager, myRoot, ESignalChainTypeCodes.Futures);
				myFuturesChain.AutoRefresh = true;
				myFuturesChain.ChainStatusChanged += new EventHandler(OnInnerChainStatusChanged);
			}

			// Return item
			return myFuturesChain;
		}

        unsafe public IESignalChainInternal GetFuturesOptionChain()
		{
			// Create on demand
			if (myFuturesOptionChain == null)
			{
                myFuturesOptionChain = new ESignalChainInternal_IChain(myEManager, myRoot, ESignalChainTypeCodes.FuturesOptions);
				myFuturesOptionChain.AutoRefresh = true;
				myFuturesOptionChain.ChainStatusChanged += new EventHandler(OnInnerChainStatusChanged);
			}

			// Return item
			return myFuturesOptionChain;
		}

        unsafe public IESignalChainInternal GetStockOptionChain()
		{
			// Create on demand
			if (myStockOptionChain == null)
			{
                myStockOptionChain = new ESignalChainInternal_IChain(myEManager, myRoot, ESignalChainTypeCodes.StockOptions);
				myStockOptionChain.AutoRefresh = true;
				myStockOptionChain.ChainStatusChanged += new EventHandler(OnInnerChainStatusChanged);
			}

			// Return item
			return myStockOptionChain;
		}


		/// <summary>
		/// Dispatches a type code to the matching lazy getter, so the call creates the chain if it
		/// does not exist yet.
		/// </summary>
		public IESignalChainInternal GetChain(int chainType)
		{
			if (chainType == ESignalChainTypeCodes.Futures) return GetFuturesChain();
			if (chainType == ESignalChainTypeCodes.FuturesOptions) return GetFuturesOptionChain();
			if (chainType == ESignalChainTypeCodes.StockOptions) return GetStockOptionChain();
			
			// should not be here
			return null;
		}


        /// <summary>
        /// Wraps the futures chain in a futures filter on first call, creating the futures chain
        /// too if needed.
        /// </summary>
        public IESignalChainInternal GetForwardChain()
        {
            if (myForwardChain == null)
            {
                myForwardChain = new ESignalChainInternal_FuturesFilter(GetFuturesChain());
            }
            return myForwardChain;
        }

		/// <summary>
		/// Returns a strike object at once; its value may be set now or later. The symbol is
		/// uppercased with the invariant culture and, when the futures-option chain is ready,
		/// compared with every item's option symbol. Each match sets the value, so the last match
		/// wins, and with no match the strike keeps whatever value its constructor gave it.
		/// </summary>
		public IESignalStrike GetOptionStrike(string optionSymbol)
		{
			String sym = optionSymbol.ToUpper(CultureInfo.InvariantCulture);
			ESignalStrike strike = new ESignalStrike(sym);

			IESignalChainInternal foc = GetFuturesOptionChain();
			if (foc.IsReady)
			{
				for(int i = 0; i < foc.Count; i++)
				{
					ESignalChainItemInternal item = foc.GetItemAt(i);
					if (sym.Equals(item.OptionSymbol))
						strike.Value = item.StrikePrice;
				}
			}
			else
			{
				// add to pending buffer, until the chain is retrieved
				if (myPendingStrikes == null)
					myPendingStrikes = new ArrayList();
				// Held until the futures-option chain reports a status change, at which point
				// OnInnerChainStatusChanged calls UpdatePendingStrikes.
				myPendingStrikes.Add(strike);
			}

			return strike;
		}

		/// <summary>
		/// Passes the retry to each chain created so far.
		/// </summary>
		public void RetryDownloadIfNeeded()
		{
			if (myFuturesChain != null) myFuturesChain.RetryDownloadIfNeeded();
			if (myFuturesOptionChain != null) myFuturesOptionChain.RetryDownloadIfNeeded();
			if (myStockOptionChain != null) myStockOptionChain.RetryDownloadIfNeeded();
		}

        /// <summary>
        /// Adds the symbol to the list and resolves it at once against the current state of the
        /// forward chain.
        /// </summary>
        public void RegisterForwardSymbol(ESignalForwardSymbol sym)
        {
            if (myForwards == null) myForwards = new ArrayList();
            myForwards.Add(sym);
            UpdateForwardSymbol(sym);
        }
        public void UnregisterForwardSymbol(ESignalForwardSymbol sym)
        {
            if (myForwards != null)
                myForwards.Remove(sym);
        }
        /// <summary>
        /// Resolves a forward symbol to a concrete futures symbol by its position in the forward
        /// chain; symbols that are not forwards are left untouched.
        /// </summary>
        void UpdateForwardSymbol(ESignalForwardSymbol sym)
        {
            if (sym.IsForward)
            {
                // Create forward chain on demand
                if (myForwardChain == null)
                {
                    myForwardChain = new ESignalChainInternal_FuturesFilter(GetFuturesChain());
                }
                IESignalChainInternal forwardChain = myForwardChain;

                if (forwardChain.IsReady)
                {
                    // ForwardOrder is one-based, so order 1 picks index 0. With 3 items, order 4
                    // gives index 3, which is out of range and marks the symbol as an error, as
                    // does any order of 0 or below.
                    int index = sym.ForwardOrder - 1;
                    if (index >= 0 && index < forwardChain.Count)
                    {
                        ESignalChainItemInternal item = forwardChain.GetItemAt(index);
                        sym.SymbolName = item.OptionSymbol;
                    }
                    else
                    {
                        sym.IsError = true;
                    }
                }
                else if (forwardChain.IsError)
                {
                    sym.IsError = true;
                }
                else
                {
                    // While the chain is still downloading, the symbol has no resolved name yet.
                    sym.SymbolName = null;
                }
            }
        }
        /// <summary>
        /// Re-resolves every registered forward symbol; called each time the futures chain reports
        /// a status change.
        /// </summary>
        private void UpdateForwardSymbols()
        {
            if (myForwards == null)
                return;
            
            // update resolution of the forward symbols
            for (int i = 0; i < myForwards.Count; i++)
            {
                ESignalForwardSymbol sym = (ESignalForwardSymbol)myForwards[i];

                UpdateForwardSymbol(sym);
            }
        }

        private void Clear()
		{
			if (myFuturesChain != null)
			{
				myFuturesChain.ChainStatusChanged -= new EventHandler(OnInnerChainStatusChanged);
				myFuturesChain.Dispose();
				myFuturesChain = null;
			}

			if (myFuturesOptionChain != null)
			{
				myFuturesOptionChain.ChainStatusChanged -= new EventHandler(OnInnerChainStatusChanged);
				myFuturesOptionChain.Dispose();
				myFuturesOptionChain = null;
			}

			if (myStockOptionChain != null)
			{
				myStockOptionChain.ChainStatusChanged -= new EventHandler(OnInnerChainStatusChanged);
				myStockOptionChain.Dispose();
                myStockOptionChain = null;
			}
		}

		private void FireChainStatusChanged()
		{
			if (ChainStatusChanged != null)
				ChainStatusChanged(this, myEventArgs);
		}

		/// <summary>
		/// Routes inner status changes by source before notifying listeners, so pending strikes and
		/// forward symbols are already updated when ChainStatusChanged fires. A stock-option chain
		/// change only notifies.
		/// </summary>
		private void OnInnerChainStatusChanged(object src, EventArgs ea)
		{
			if (src == myFuturesOptionChain)
			{
				UpdatePendingStrikes();
			}
            else if (src == myFuturesChain)
            {
                UpdateForwardSymbols();
            }

            if (ChainStatusChanged != null)
                ChainStatusChanged(this, myEventArgs);
		}

		private Object boxDouble(double d)
		{
			return d; 
		}
	}


	//
	//
	//	ESignal Chain Cache
	//	Manages downloads of multiple types of chains
	//
	public class ESignalChainCache
	{
		public virtual event ESignalChainEvent ChainStatusChanged;

        unsafe private static ESignalChainCache ourInstance;
        /// <summary>
        /// Creates the singleton on the first call only; later calls keep the first manager.
        /// Instance stays null until this has run.
        /// </summary>
        public unsafe static void InitInstance(EManager* eManager)
        {
            if (ourInstance == null)
                ourInstance = new ESignalChainCache(eManager);
        }
        public static ESignalChainCache Instance
        {
            get { return ourInstance; }
        }

        /// <summary>
        /// Stores null and disconnects every cached item, iterating over a copy of the table's
        /// values.
        /// </summary>
        unsafe public void Disconnect()
        {
            myEManager = null;

            ArrayList values = new ArrayList(myCacheItems.Values);
            for (int i = 0; i < values.Count; i++)
                ((ESignalChainCacheItem)values[i]).Disconnect();
        }

        unsafe public void Reconnect(EManager* eManager)
        {
            myEManager = eManager;

            ArrayList values = new ArrayList(myCacheItems.Values);
            for (int i = 0; i < values.Count; i++)
                ((ESignalChainCacheItem)values[i]).Reconnect(myEManager);
        }

        unsafe public ESignalChainCache(EManager* eManager)
		{
            myEManager = eManager;
			// Keyed by the normalized root from extractRoot, with one item per root.
			myCacheItems = new Hashtable();
		}

        /// <summary>
        /// Each call returns a new futures filter around the root's shared futures chain.
        /// </summary>
        public IESignalChainInternal GetFuturesChainFor(string root)
        {
            return new ESignalChainInternal_FuturesFilter( GetCacheItemFor(root).GetFuturesChain() );
        }

		/// <summary>
		/// All three branches turn on the valid-options filter. An underlying filter takes
		/// precedence, so when both filters are given the option symbol filter is ignored.
		/// </summary>
		public IESignalChainInternal GetFuturesOptionChainFor(string root, string underlyingFilter, string optionSymbolFilter)
		{
            ESignalChainInternal_Filter f = new ESignalChainInternal_Filter(GetCacheItemFor(root).GetFuturesOptionChain());
		    if (underlyingFilter != null)
            {
                f.UnderlyingFilter = underlyingFilter;
                f.ValidOptionsOnlyFilter = true;
            }
            else if (optionSymbolFilter != null)
            {
                f.OptionSymbolFilter = optionSymbolFilter;
                f.ValidOptionsOnlyFilter = true;
            }
            else
            {
                f.ValidOptionsOnlyFilter = true;
            }
            return f;
		}

        /// <summary>
        /// With an underlying filter the caller gets a filter over the shared stock-option chain,
        /// otherwise a plain proxy; either way each call returns a new wrapper.
        /// </summary>
        public IESignalChainInternal GetStockOptionChainFor(string root, string underlyingFilter)
		{
            IESignalChainInternal chain = GetCacheItemFor(root).GetStockOptionChain();
		    if (underlyingFilter != null)
            {
                ESignalChainInternal_Filter f = new ESignalChainInternal_Filter(chain);
                f.UnderlyingFilter = underlyingFilter;
                return f;
            }
            else
            {
                return new ESignalChainInternal_Proxy(chain);
            }
        }


		/// <summary>
		/// Futures go through a futures filter, and the option types through the two methods above;
		/// unknown type codes return null.
		/// </summary>
		public IESignalChainInternal GetChainFor(int chainType, String root, String underlyingFilter, String optionSymbolFilter)
		{
			if (chainType == ESignalChainTypeCodes.Futures) return new ESignalChainInternal_FuturesFilter( GetCacheItemFor(root).GetFuturesChain() );
			if (chainType == ESignalChainTypeCodes.FuturesOptions) return GetFuturesOptionChainFor(root, underlyingFilter, optionSymbolFilter);
			if (chainType == ESignalChainTypeCodes.StockOptions) return GetStockOptionChainFor(root, underlyingFilter);
			
			// should not be here
			return null;
		}

        public IESignalStrike GetOptionStrikeFor(string optionSymbol)
        {
            // Symbols without an inner space, or whose tail does not match the strike pattern, get
            // a strike of NaN and never touch the cache. For example, "ES" has no space and
            // returns NaN.
            if (!hasRoot(optionSymbol) || !Regex.IsMatch(optionSymbol, @"[P|C][0-9]+$") )
            {
                return new ESignalStrike(optionSymbol, Double.NaN);
            }

            string root = extractRoot(optionSymbol);
            return GetCacheItemFor(root).GetOptionStrike(optionSymbol);
        }

        public void RetryDownloadIfNeeded()
        {
            ArrayList values = new ArrayList(myCacheItems.Values);
            for (int i = 0; i < values.Count; i++)
                ((ESignalChainCacheItem)values[i]).RetryDownloadIfNeeded();
        }

        /// <summary>
        /// Non-forward symbols are ignored; forward ones go to the cache item for their parsed
        /// root, which is created if needed.
        /// </summary>
        public void RegisterForwardSymbol(ESignalForwardSymbol sym)
        {
            if (sym.IsForward)
            {
                GetCacheItemFor(sym.Root).RegisterForwardSymbol(sym);
            }
        }
        public void UnregisterForwardSymbol(ESignalForwardSymbol sym)
        {
            if (sym.IsForward)
            {
                string root = extractRoot(sym.OriginalSymbolName);
                // Only looks up an existing item, so unregistering never creates a cache item.
                if (myCacheItems.Contains(root))
                {
                    GetCacheItemFor(sym.Root).UnregisterForwardSymbol(sym);
                }
            }
        }

        #region Internal

        private bool ContainsCacheItemFor(string root)
        {
            string rt = extractRoot(root);

            return (myCacheItems.Contains(rt));
        }

        /// <summary>
        /// Normalizes the root first, so "es h5" and "ES" map to the same item; a miss creates and
        /// stores a new item bound to the current manager.
        /// </summary>
        unsafe private ESignalChainCacheItem GetCacheItemFor(string root)
        {
            ESignalChainCacheItem cacheItem = null;
            String _root;

            _root = extractRoot(root);

            cacheItem = (ESignalChainCacheItem)myCacheItems[_root];
            if (cacheItem == null)
            {
                cacheItem = new ESignalChainCacheItem(myEManager, _root);
                myCacheItems.Add(_root, cacheItem);
            }

            return cacheItem;
        }

		//
		//
		//	Utility
		//
		private bool hasRoot(String symbol)
		{
			// True when the trimmed symbol has a space after at least one character: "ES H5" gives
			// true, "ES" gives false.
			return (symbol.Trim().IndexOf(" ") > 0);
		}

		/// <summary>
		/// Keeps the text before the first space, appends a trailing "=1" or "=2" again, then
		/// uppercases with the invariant culture. For example, "es h5 =1" has its space at index 2,
		/// so rootOnly is "es", the "=1" tail is appended and the result is "ES=1". "cl" has no
		/// space and becomes "CL". A space at index 0 counts as no space, so the whole symbol is
		/// kept.
		/// </summary>
		private String extractRoot(String symbol)
		{
			// first, strip spaces
			int spaceIndex = symbol.IndexOf(" ");
			String rootOnly;
            String result;

            if (spaceIndex > 0)
            {
                rootOnly = symbol.Substring(0, spaceIndex);

                if (symbol.EndsWith("=1") || symbol.EndsWith("=2"))
                {
                    result = rootOnly + symbol.Substring(symbol.Length - 2);
                }
                else
                {
                    result = rootOnly;
                }
            }
            else
            {
                rootOnly = symbol;
                result = rootOnly;
            }

			// uppercase all
			return result.ToUpper(CultureInfo.InvariantCulture);
		}

		private bool isOptionSymbolName(String symbol)
		{
			if (! hasRoot(symbol))
				return false;

			return Regex.IsMatch(symbol, @"[P|C][0-9]+$") ? true : false;
		}
		#endregion

		#region Data members
        unsafe private EManager* myEManager;
        private Hashtable myCacheItems;

		#endregion
	}
}
