/*
 * Holds a news collection backed by unmanaged news objects, reached through raw pointers to a
 * manager, a news object and a headline listener. Its count comes from the list of story IDs, its
 * capacity is fixed and it cannot extend. On connecting, a query is posted only if no news object
 * exists yet. Headline completion reaches OnNewsHeadlinesComplete through the IntPtr helper, the
 * regular timer, or a one-second burst timer that keeps postponing completion while a flag is set.
 * Event subscription is serialized, and each raise method copies its delegate before calling it.
 */
using System;
using DalleZo.Avalanche.Logging;
using DalleZo.Avalanche.Application;
using DalleZo.Avalanche.Common;
using DalleZo.Avalanche.Symbol;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Metadata;
using DalleZo.Avalanche.SymbolSearch;
using DalleZo.Avalanche.Utility;

using DalleZo.Windows.Forms;
using DalleZo.Windows.Forms.Utility;
using System.Collections;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	partial class ESignalNewsCollection : RefCountedStatusSource, NewsCollection
	{
		private unsafe EManager* myEManager;
		/// <summary>
		/// A null myNews makes Count report zero whatever myStoryIDs holds; the burst and regular
		/// timers pass this pointer on as it stands.
		/// </summary>
		private unsafe INews* myNews;
		private unsafe INewsHeadlineListener* myHeadlineListener;
		private NewsFilter myFilter;

		private bool myInitialUpdateReceived;
		private Hashtable myStories;
		/// <summary>
		/// Once myNews is set, the length of this list is the Count the collection reports.
		/// </summary>
		ArrayList myStoryIDs;
		private ESignalKit myKit;
		private CommonTimer myTimer;
		private CommonTimer myBurstTimer;
		/// <summary>
		/// Setting this keeps the burst timer alive for one more tick. Each tick clears it, so
		/// completion fires only after a whole tick in which it stayed false.
		/// </summary>
		private bool myBurstStillActive;

		#region Overriden properties and methods

		public override NewsFilter Filter
		{
			get
			{
				return myFilter;
			}
		}
		/// <summary>
		/// Capacity is fixed at 1000, and the setter discards any value given to it.
		/// </summary>
		public override int Capacity
		{
			get
			{
				return 1000;
			}
			set { }
		}
		public override int Count
		{
			get
			{
				unsafe
				{
					if (myNews == null) { return 0; }
					return myStoryIDs.Count;
				}
			}
		}
		/// <summary>
		/// No lock is taken; it reports success for any pair of story IDs.
		/// </summary>
		public override bool LockOldestStory(NewsStoryID prevOldestStoryID, NewsStoryID nextOldestStoryID)
		{
			return true;
		}
		/// <summary>
		/// Extension is unsupported: CanExtend, IsExtending and Extend all report false, and
		/// ExtensionLength stays 0 with its setter ignored.
		/// </summary>
		public override bool CanExtend
		{
			get
			{
				return false;
			}
		}
		public override bool IsExtending
		{
			get
			{
				return false;
			}
		}
		public override ulong ExtensionLength
		{
			get
			{
				return 0;
			}
			set { }
		}
		public override bool Extend()
		{
			return false;
		}
		#endregion
		/// <summary>
		/// Takes an IntPtr rather than INews* to match OnNewsHeadlinesCompleteHelper, which
		/// converts the pointer back before calling OnNewsHeadlinesComplete.
		/// </summary>
		internal delegate void NewsHeadlinesCompleteAsyncDelegate(System.IntPtr news);

		internal void OnNewsHeadlinesCompleteHelper(System.IntPtr pnews)
		{
			unsafe
			{
				INews* news = (INews*)pnews.ToPointer();

				OnNewsHeadlinesComplete(news);
			}
		}

		internal unsafe void OnNewsStoryURL(INews* news, INewsHeadline* headline)
		{
		}

		internal delegate void NewsHeadlineUpdateAsync(ESignalNewsStoryID storyID);

		internal unsafe void ConnectedToTheServer()
		{
			// When myNews is already set, a further connection posts no new query.
			if (myNews == null)
			{
				PostQueryToTheServer();
			}
		}
		private void StartBurstTimer()
		{
			// Stopping first disposes any burst timer already running, so two never tick at once
			// and the field always refers to the live one.
			StopBurstTimer();
			myBurstTimer = new CommonTimer(1000);
			myBurstTimer.Circular = true;
			myBurstTimer.Tick += new EventHandler(OnBurstTimerTick);
			myBurstTimer.Start();
		}

		private void StopBurstTimer()
		{
			if (myBurstTimer != null)
			{
				myBurstTimer.Stop();
				myBurstTimer.Dispose();
				// Clearing the field is what IsBurstTimerRunning tests, so after this OnTimerTick
				// delivers completion again.
				myBurstTimer = null;
			}
		}

		private bool IsBurstTimerRunning()
		{
			return myBurstTimer != null;
		}

		private unsafe void OnBurstTimerTick(object source, EventArgs e)
		{
			// Example: the flag is true at the first tick, so it is only cleared. If nothing sets
			// it again, the second tick, about 2000 ms after the start, stops the timer and
			// reports completion once.
			if (myBurstStillActive)
			{
				myBurstStillActive = false;
			}
			else
			{
				StopBurstTimer();
				OnNewsHeadlinesComplete(myNews);
			}
		}

		private unsafe void OnTimerTick(object source, EventArgs e)
		{
			// While a burst timer exists, the burst path owns completion, so the regular timer
			// skips it and completion is not reported twice.
			if (!(IsBurstTimerRunning()))
			{
				OnNewsHeadlinesComplete(myNews);
			}
		}



		#region Stubs for the Events


		public override event NewsCollectionStoryEventHandler LockedStoryDiscardedEvent
		{
			// Synchronized locks on this instance, so concurrent add and remove calls cannot lose
			// a handler from the combined delegate. The same holds for every event accessor below.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				__LockedStoryDiscardedEvent = (NewsCollectionStoryEventHandler)System.Delegate.Combine(__LockedStoryDiscardedEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				__LockedStoryDiscardedEvent = (NewsCollectionStoryEventHandler)System.Delegate.Remove(__LockedStoryDiscardedEvent, value);
			}
		}

		protected void raise_LockedStoryDiscardedEvent(NewsCollection i1, NewsStoryID i2)
		{
			// Copying to a local first means that a remove on another thread after the null check
			// cannot leave a null delegate to invoke.
			NewsCollectionStoryEventHandler handler = __LockedStoryDiscardedEvent;
			if (handler != null)
			{
				handler(i1, i2);
			}
		}
		public override event NewsCollectionChangedDelegate newsCollectionChangedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				__newsCollectionChangedEvent = (NewsCollectionChangedDelegate)System.Delegate.Combine(__newsCollectionChangedEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				__newsCollectionChangedEvent = (NewsCollectionChangedDelegate)System.Delegate.Remove(__newsCollectionChangedEvent, value);
			}
		}

		protected void raise_newsCollectionChangedEvent(NewsCollection i1, NewsCollectionUpdate i2)
		{
			NewsCollectionChangedDelegate handler = __newsCollectionChangedEvent;
			if (handler != null)
			{
				handler(i1, i2);
			}
		}
		public override event NewsCollectionEventHandler NewsCollectionEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				__NewsCollectionEvent = (NewsCollectionEventHandler)System.Delegate.Combine(__NewsCollectionEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				__NewsCollectionEvent = (NewsCollectionEventHandler)System.Delegate.Remove(__NewsCollectionEvent, value);
			}
		}

		protected void raise_NewsCollectionEvent(NewsCollection i1, ENewsCollectionEventType i2, NewsStoryID i3)
		{
			NewsCollectionEventHandler handler = __NewsCollectionEvent;
			if (handler != null)
			{
				handler(i1, i2, i3);
			}
		}
		public override event ExtendableEventHandler ExtensionStarted
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				__ExtensionStarted = (ExtendableEventHandler)System.Delegate.Combine(__ExtensionStarted, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				__ExtensionStarted = (ExtendableEventHandler)System.Delegate.Remove(__ExtensionStarted, value);
			}
		}

		protected void raise_ExtensionStarted(IExtendable i1)
		{
			ExtendableEventHandler handler = __ExtensionStarted;
			if (handler != null)
			{
				handler(i1);
			}
		}
		public override event ExtendableEventHandler ExtensionFinished
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				__ExtensionFinished = (ExtendableEventHandler)System.Delegate.Combine(__ExtensionFinished, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				__ExtensionFinished = (ExtendableEventHandler)System.Delegate.Remove(__ExtensionFinished, value);
			}
		}

		protected void raise_ExtensionFinished(IExtendable i1)
		{
			ExtendableEventHandler handler = __ExtensionFinished;
			if (handler != null)
			{
				handler(i1);
			}
		}

		/// <summary>
		/// These are the backing delegates for the events above; null means there is no subscriber,
		/// which each raise method checks.
		/// </summary>
		private NewsCollectionStoryEventHandler __LockedStoryDiscardedEvent;

		private NewsCollectionChangedDelegate __newsCollectionChangedEvent;

		private NewsCollectionEventHandler __NewsCollectionEvent;

		private ExtendableEventHandler __ExtensionStarted;

		private ExtendableEventHandler __ExtensionFinished;

		#endregion


	}
}
