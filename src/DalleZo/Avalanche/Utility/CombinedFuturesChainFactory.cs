/*
 * Hands out shared CombinedFuturesChain instances keyed by their root list, so callers asking for
 * the same roots reuse one set of underlying chains. Reusing a cached chain raises its reference
 * count. A chain leaves the cache through its Disposed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Utility
{
	public class CombinedFuturesChainFactory
	{
		private static CombinedFuturesChainFactory ourInstance;

		//---------------------------------------------------

		private IFuturesChainFacet myFCFacet;
		private Hashtable myChains = new Hashtable();

		//---------------------------------------------------

		public CombinedFuturesChainFactory(IFuturesChainFacet fcFacet)
		{
			myFCFacet = fcFacet;
		}

		//---------------------------------------------------

		public CombinedFuturesChain GetChain(string[] roots)
		{
			// Roots are concatenated in order. {"ES","NQ"} gives "ESNQ", while {"NQ","ES"} gives
			// another key and a separate chain.
			string key = createKey(roots);

			CombinedFuturesChain chain = myChains[key] as CombinedFuturesChain;
			if (chain == null)
			{
				chain = new CombinedFuturesChain(myFCFacet, roots, key);
				myChains[key] = chain;
				chain.Disposed += OnCombinedChain_Disposed;
			}
			else
			{
				// Each GetChain call must be matched by one DecrementRefCount from the caller, as
				// ValueLinkPPItem_CC.Dispose does.
				chain.IncrementRefCount();
			}

			return chain;
		}

		//---------------------------------------------------

		private void OnCombinedChain_Disposed(RefCounted obj)
		{
			CombinedFuturesChain chain = obj as CombinedFuturesChain;
			if (chain != null)
			{
				chain.Disposed -= OnCombinedChain_Disposed;
				// After this, the next GetChain for the same roots builds a new chain.
				myChains.Remove(chain.Key);
			}
		}

		//---------------------------------------------------

		private static string createKey(string[] items)
		{
			return String.Concat(items);
		}

		//---------------------------------------------------

		private static Kit Kit
		{
			get { return UndoBuffer.Get.GetImbuedContext()[typeof(Kit)] as Kit; }
		}

		//---------------------------------------------------

		public static CombinedFuturesChainFactory Instance
		{
			get
			{
				if (ourInstance == null)
				{
					// The instance is created lazily from the Kit in the undo buffer's imbued
					// context. If that Kit is not an IFuturesChainFacet, the facet passed in is
					// null.
					ourInstance = new CombinedFuturesChainFactory(Kit as IFuturesChainFacet);
				}
				return ourInstance;
			}
		}

		//---------------------------------------------------
	}
}
