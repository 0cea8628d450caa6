/*
 * Merges several futures chains, one per root, into one list holding only the entries found in
 * every chain, and tells listeners when the merged ready or error state changes. The constructor
 * fetches a chain per root from the facet and subscribes to its status, so every status change
 * re-checks readiness and error across all chains. The merged list is built once, the first time
 * all chains are ready, and is kept until disposal. Instances are reference counted and shared
 * through CombinedFuturesChainFactory, which caches them under Key.
 */
using System;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Utility
{
	public class CombinedFuturesChain : RefCountedImpl
	{
		//-----------------------------------
		public delegate void ChangeHandler(CombinedFuturesChain source);
		//-----------------------------------
		private event ChangeHandler ChangeEvent;
		//-----------------------------------

		private IFuturesChainFacet myFCFacet;
		private string[] myRoots;
		private string myKey;

		private IFuturesChain[] myChains;
		private ArrayList myItems;

		private bool myIsReady;
		private bool myIsError;

		/// <summary>
		/// These hold the flags as of the last notification, so Changed is raised only on a real
		/// transition.
		/// </summary>
		private bool myWasReady;
		private bool myWasError;

		//-------------------------------------------------------------

		public CombinedFuturesChain(IFuturesChainFacet fcFacet, string[] roots, string key)
		{
			myFCFacet = fcFacet;
			myRoots = roots;
			myKey = key;

			init();
		}

		//-------------------------------------------------------------

		protected override void dispose()
		{
			// This undoes init: it unsubscribes from and disposes every underlying chain it
			// fetched, and drops the merged list.
			deinit();
		}

		//-------------------------------------------------------------

		public string[] Roots { get { return myRoots; } }
		public string Key { get { return myKey; } }

		public int Count
		{
			get
			{
				if (myItems != null)
					return myItems.Count;
				else
					return 0;
			}
		}

		/// <summary>
		/// The index counts over the merged entries in sorted order. An index outside 0..Count-1,
		/// or a call before the list exists, throws; ValueLinkPPItem_CC.buildResult catches that.
		/// </summary>
		public string GetSymbolNameForRoot(string root, int index)
		{
			return (myItems[index] as CombinedFuturesChainItem).SymbolNameForRoot(root);
		}

		/// <summary>
		/// This stays true once the merged list exists, even if a chain later stops reporting
		/// ready, because the list is never rebuilt or cleared before disposal.
		/// </summary>
		public bool IsReady { get { return myItems != null; } }
		public bool IsError { get { return hasChainError(); } }

		//-------------------------------------------------------------

		public event ChangeHandler Changed
		{
			add { this.ChangeEvent += value; }
			remove { this.ChangeEvent -= value; }
		}

		//-------------------------------------------------------------

		private void init()
		{
			if (myChains == null)
			{
				myChains = new IFuturesChain[myRoots.Length];
				for (int i = 0; i < myRoots.Length; i++)
				{
					string root = myRoots[i];
					myChains[i] = myFCFacet.GetFuturesChainFor(root);
					myChains[i].StatusChanged += OnChainStatusChanged;
				}
				// The first state is evaluated directly because chains that are already ready may
				// raise no further status change. No handler can be attached yet, so this only
				// records the flags and may build the list.
				OnChainStatusChanged(null, null);
			}
		}

		//-------------------------------------------------------------

		private void deinit()
		{
			myItems = null;
			if (myChains != null)
			{
				foreach (IFuturesChain chain in myChains)
				{
					chain.StatusChanged -= OnChainStatusChanged;
					chain.Dispose();
				}
				myChains = null;
			}
		}

		//-------------------------------------------------------------

		private void buildItems()
		{
			Hashtable chainItems = new Hashtable();
			foreach (IFuturesChain chain in myChains)
			{
				for (int i = 0; i < chain.Count; i++)
				{
					IFuturesChainItem chainItem = chain[i];
					// Entries from different roots that yield the same integer key are merged into
					// one combined item.
					int key = CombinedFuturesChainItem.ExtractIntKey(chainItem);
					CombinedFuturesChainItem combItem = chainItems[key] as CombinedFuturesChainItem;
					if (combItem == null)
					{
						combItem = new CombinedFuturesChainItem(key);
						chainItems.Add(key, combItem);
					}
					combItem.AddItem(chainItem);
				}
			}

			myItems = new ArrayList();
			foreach (CombinedFuturesChainItem combItem in chainItems.Values)
			{
				// Only keys reached through every root survive. With two roots, an item whose
				// RootCount is 1 is dropped.
				if (combItem.RootCount == myRoots.Length)
					myItems.Add(combItem);
			}
			myItems.Sort(CombinedFuturesChainItem.GetComparer());
		}

		//-------------------------------------------------------------

		private void OnChainStatusChanged(object sender, EventArgs e)
		{
			myIsReady = areChainsReady();
			myIsError = hasChainError();

			// The list is built at most once, on the first notification that finds all chains
			// ready.
			if ((myItems == null) && myIsReady)
			{
				buildItems();
			}

			// The list is built before this point, so handlers already see Count and the items.
			if ((myWasReady != myIsReady) || (myWasError != myIsError)) 
			{
				if (ChangeEvent != null)
					ChangeEvent(this);

				myWasReady = myIsReady;
				myWasError = myIsError;
			}
		}

		//-------------------------------------------------------------

		private bool areChainsReady()
		{
			foreach (IFuturesChain chain in myChains)
			{
				if (! chain.IsReady)
					return false;
			}
			return true;
		}
		
		//-------------------------------------------------------------

		private bool hasChainError()
		{
			foreach (IFuturesChain chain in myChains)
			{
				if (chain.IsError)
					return true;
			}
			return false;
		}

		//-------------------------------------------------------------
	}
}
