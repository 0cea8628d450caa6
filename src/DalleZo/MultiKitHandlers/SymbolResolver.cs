/*
 * Works out which kit owns one symbol and raises SymbolResolvedEvent with that kit. The
 * constructor first tries shortcuts: no kits to ask, a single kit with no default, or a symbol
 * listed by ForcedESignalSymbolList while some kit has the prefix ES. Otherwise it skips kits
 * whose validity checker rejects the symbol and asks the rest in order through SymbolBelongsTo
 * status sources. A negative answer moves on to the next kit, the last negative answer falls back
 * to KitToDefaultIfAllNegative, and an Error is retried on the same kit after a non-circular
 * timer.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// resolvedToKit is null when the answer falls back to KitToDefaultIfAllNegative and that
	/// default is null.
	/// </summary>
	public delegate void SymbolResolved(SymbolName symbolName, Kit resolvedToKit);
	
	public class SymbolResolver : RefCountedImpl
	{
		public event SymbolResolved SymbolResolvedEvent;
		//
		private MultiSymbolResolver myParent;
		private SymbolName mySymbolName;
		private int myAskingIndex;
		private SymbolBelongsTo mySBT;
		//
		private bool myResolved;
		private Kit myResolvedToKit;
		//
		private int myRetryAttempts;
		private CommonTimer myRetryTimer;
		//
		public bool Resolved { get { return myResolved; } }
		public Kit ResolvedToKit { get { return myResolvedToKit; } }
		//
		internal SymbolResolver(MultiSymbolResolver parent, SymbolName symbolName)
		{
			myParent = parent;
			mySymbolName = symbolName;
			//
			if (myParent.KitsToAsk.Length == 0)
			{
				// With nothing to ask, the default kit is the answer, and OnSymbolResolved is
				// posted through MessageQueuePoster rather than called inside the constructor.
				myResolvedToKit = myParent.KitToDefaultIfAllNegative;
				
				MessageQueuePoster.Post(new VoidFunction(OnSymbolResolved));
				
				return;
			}
			//
			//
			// Hack to resolve E-Signal Symbols quickly...
			//
			if (myParent.KitToDefaultIfAllNegative == null) 
			{
				if (myParent.KitsToAsk.Length == 0)
				{
				    MessageQueuePoster.Post(new VoidFunction(OnSymbolResolved));
						return;
				}
				else
					if (myParent.KitsToAsk.Length == 1)
				{
						myResolvedToKit = myParent.KitsToAsk[0];
						MessageQueuePoster.Post(new VoidFunction(OnSymbolResolved));
							return;
				}
			}
			//
			bool isES = false;
			Kit esKit = null;
			// The ES shortcut applies only when some kit in AllKits has the prefix ES (compared in
			// uppercase) and the forced list contains the symbol. Unlike the other shortcuts, it
			// sets Resolved before the posted call runs.
			foreach(Kit myParentKit in myParent.AllKits)
			{
				if (myParentKit.KitPrefix.ToUpper() == "ES")
				{
					isES = true;
					esKit = myParentKit;
					break;
				}					
			}
			if (isES)
			{
				if (ForcedESignalSymbolList.IsESSymbol(symbolName.Decoded)) 
				{
					myResolved = true;
					myResolvedToKit = esKit;
					MessageQueuePoster.Post(new VoidFunction(OnSymbolResolved));
					return;
				}
			}
			
			//
			while (myAskingIndex < myParent.KitsToAsk.Length)
			{
				// A kit is skipped only if it offers a checker that rejects the symbol; a kit
				// without a checker is always asked. For example, if the first of three kits
				// rejects the symbol, asking starts at index 1.
				if (myParent.KitsToAsk[myAskingIndex] is SymbolValidityCheckerFactory)
				{
					SymbolValidityChecker checker = ((SymbolValidityCheckerFactory) myParent.KitsToAsk[myAskingIndex]).GetSymbolValidityChecker();
					
					if (!checker.IsValidSymbol(mySymbolName.Decoded)) {
						myAskingIndex++;
						continue;
					}
				}
					
				break;
			}
			
			
			// Every kit rejected the symbol, so the default kit is used and no kit is asked.
			if (myAskingIndex == myParent.KitsToAsk.Length)
			{
				myResolvedToKit = myParent.KitToDefaultIfAllNegative;
				
				MessageQueuePoster.Post(new VoidFunction(OnSymbolResolved));
				
				return;
			}
			//
			StartSearching();
		}
		//
		protected override void dispose()
		{
			StopRetryTimer();
			//
			if (mySBT != null)
			{
				mySBT.StatusChangedEvent -= new StatusChanged(OnSBTStatusChanged);
				mySBT.DecrementRefCount();
				//
				mySBT = null;
			}
			// Removes this resolver from the parent's table for its symbol name.
			myParent.RemoveResolver(mySymbolName);
		}

		private void StartSearching()
		{
			SymbolContainmentFacet askKit = myParent.KitsToAsk[myAskingIndex] as SymbolContainmentFacet;
			mySBT = askKit.SymbolBelongsTo(mySymbolName);
			//
			mySBT.StatusChangedEvent += new StatusChanged(OnSBTStatusChanged);
			//
			if (mySBT.StatusCode == StatusCode.Ready)
				OnSBTStatusChanged(mySBT);
		}
		//
		private void OnSBTStatusChanged(StatusSource source)
		{
			if (mySBT != source) return;
			//
			//
			if (mySBT.StatusCode == StatusCode.Ready)
			{
				// The handler is unhooked once the source is Ready, so later status changes from
				// it are ignored. On a positive answer the source stays referenced until dispose.
				mySBT.StatusChangedEvent -= new StatusChanged(OnSBTStatusChanged);
				//
				if (mySBT.IsMySymbol)
				{
					myResolvedToKit = myParent.KitsToAsk[myAskingIndex];
					OnSymbolResolved();
				}
				else
				{
					mySBT.DecrementRefCount();
					mySBT = null;
					//
					//ask the next asker
					if (myAskingIndex < myParent.KitsToAsk.Length-1)
					{
						myAskingIndex ++;
						SymbolContainmentFacet askKit = myParent.KitsToAsk[myAskingIndex] as SymbolContainmentFacet;
						mySBT = askKit.SymbolBelongsTo(mySymbolName);
						mySBT.StatusChangedEvent += new StatusChanged(OnSBTStatusChanged);
						if (mySBT.StatusCode == StatusCode.Ready)
							OnSBTStatusChanged(mySBT);
					}
					else
					{
						myResolvedToKit = myParent.KitToDefaultIfAllNegative;
						OnSymbolResolved();
					}
				}
			}
			else
			if (mySBT.StatusCode == StatusCode.Error)
			{
				mySBT.StatusChangedEvent -= new StatusChanged(OnSBTStatusChanged);
				mySBT.DecrementRefCount();
				mySBT = null;
				//
				myRetryAttempts ++;
				StartRetryTimer();
			}
		}
		private void StartRetryTimer()
		{
			StopRetryTimer();
			// The first six Error answers wait 10000 before the retry and later ones wait 60000;
			// the counter is never reset, so the seventh error in total already waits 60000.
			myRetryTimer = new CommonTimer((myRetryAttempts<=6)? 10000 : 60000, new EventHandler(OnRetryTimerTick));
			myRetryTimer.Circular = false;
			myRetryTimer.Start();
		}
		private void StopRetryTimer()
		{
			if (myRetryTimer != null)
			{
				myRetryTimer.Stop();
				myRetryTimer.Dispose();
				myRetryTimer = null;
			}
		}

		private void OnRetryTimerTick(object source, EventArgs e)
		{
			// Asks the same kit again through a fresh SymbolBelongsTo and releases any source
			// still held.
			SymbolContainmentFacet askKit = myParent.KitsToAsk[myAskingIndex] as SymbolContainmentFacet;
			
			if (mySBT != null) {
				mySBT.StatusChangedEvent -= new StatusChanged(OnSBTStatusChanged);
				mySBT.DecrementRefCount();
			}
			
			mySBT = askKit.SymbolBelongsTo(mySymbolName);
			mySBT.StatusChangedEvent += new StatusChanged(OnSBTStatusChanged);
			if (mySBT.StatusCode == StatusCode.Ready)
				OnSBTStatusChanged(mySBT);
		}
		
		//
		private void OnSymbolResolved()
		{
			myResolved = true;
			//
			if (SymbolResolvedEvent != null)
				SymbolResolvedEvent(mySymbolName, myResolvedToKit);
		}
	}
}
