/*
 * Keeps a capped, time-sorted set of news stories for one filter and reports changes to
 * subscribers. Incoming MDSNewsCollectionUpdate batches are queued until the initial update
 * arrives, then applied to a SortedNewsCollection. Its per-story and burst events are forwarded
 * through NewsCollectionEvent. newsCollectionChangedEvent receives a summary of only the changes
 * that took effect. ApplyExtension adds older stories that a subclass fetches in Extend, and a
 * CommonTimer built with 60000 calls ReduceStep, which trims the oldest stories down to a floor
 * raised by locked stories and ExtensionLength, raising LockedStoryDiscardedEvent when a locked
 * one goes.
 */
using System;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.KitSupport
{
	public abstract class MDSNewsCollection : RefCountedStatusSource, NewsCollection, DalleZo.Utility.RefCounted, StatusSource, IExtendable {
		/// <summary>
		/// Smallest number of stories ReduceStep keeps; the locked and extension counts can raise
		/// it, and Capacity caps it.
		/// </summary>
		private const int NON_REDUCIBLE_COUNT = 300;
		private NewsCollectionChangedDelegate myNewsCollectionChanged;
		private NewsCollectionEventHandler myNewsCollectionEvent;
		protected MDSNewsFilter myFilter;
		/// <summary>
		/// Updates received before the initial update, merged into one object in arrival order;
		/// null when nothing is queued.
		/// </summary>
		private MDSNewsCollectionUpdate myPendingUpdate;
		/// <summary>
		/// True until an initial update arrives, and while true ApplyUpdate queues instead of
		/// applying; nothing sets it back to true.
		/// </summary>
		private bool myDelayUpdates = true;
		private SortedNewsCollection myStories;
		/// <summary>
		/// Lock counts per story ID, moved by LockOldestStory and consulted by ReduceStep when
		/// choosing how many stories to keep and which discards to report.
		/// </summary>
		private StoryLockCollection myStoryLocks = new StoryLockCollection();
		private NewsCollectionStoryEventHandler myLockedStoryDiscarded;
		/// <summary>
		/// Drives ReduceStep through OnReduceStepTimer; stopped and disposed in dispose.
		/// </summary>
		private CommonTimer myReduceStepTimer;
		public abstract bool CanExtend {
			get;
		}

		public abstract bool IsExtending {
			get;
		}

		private ExtendableEventHandler myExtensionStarted;
		private ExtendableEventHandler myExtensionFinished;
		/// <summary>
		/// Param.Check enforces a non-null filter and a positive capacity. The story events are
		/// hooked here, before any update can be applied, so every add and remove is forwarded.
		/// </summary>
		public MDSNewsCollection(NewsFilter filter, int capacity) {
			DalleZo.Utility.Param.Check(filter != null);
			DalleZo.Utility.Param.Check(capacity > 0);
			myFilter = new MDSNewsFilter(filter);
			myStories = new SortedNewsCollection();
			myStories.Capacity = capacity;
			myStories.CollectionEvent += myStories_CollectionEvent;
			myReduceStepTimer = new CommonTimer(60000, OnReduceStepTimer);
		}

		/// <summary>
		/// Stops the timer so ReduceStep cannot run after disposal, then detaches from the story
		/// events so they are no longer forwarded.
		/// </summary>
		protected override void dispose() {
			myReduceStepTimer.Stop();
			myReduceStepTimer.Dispose();
			myStories.CollectionEvent -= myStories_CollectionEvent;
		}

		/// <summary>
		/// Yields null for an ID not in the collection, since the lookup goes through a Hashtable.
		/// </summary>
		public NewsStory this[NewsStoryID storyID] {
			get {
				DalleZo.Utility.Param.Check(storyID != null);
				return myStories.GetById(storyID);
			}
		}

		/// <summary>
		/// A new array ordered oldest to newest by time, with ties ordered by ID.
		/// </summary>
		public NewsStory[] Stories {
			get {
				return myStories.AsArray();
			}
		}

		public int Count {
			get {
				return myStories.Count;
			}
		}

		/// <summary>
		/// Position in time order with 0 the oldest, or -1 when the ID is absent.
		/// </summary>
		public int IndexOf(NewsStoryID storyID) {
			return myStories.IndexOfId(storyID);
		}

		public NewsStory GetStoryAt(int index) {
			return myStories.GetByIndex(index);
		}

		/// <summary>
		/// Null when the collection is empty or the stored story is not an MDSNewsStory.
		/// </summary>
		public MDSNewsStory OldestStory {
			get {
				return myStories.OldestStory as MDSNewsStory;
			}
		}

		public MDSNewsStory NewestStory {
			get {
				return myStories.NewestStory as MDSNewsStory;
			}
		}

		public NewsFilter Filter {
			get {
				return myFilter;
			}
		}

		/// <summary>
		/// Lock-free subscribe: the handler is combined into a snapshot and published with
		/// CompareExchange, retrying if another thread changed the field in between; every event in
		/// this class uses the same pattern.
		/// </summary>
		public event NewsCollectionChangedDelegate newsCollectionChangedEvent {
			add {
				NewsCollectionChangedDelegate latestHandler = myNewsCollectionChanged;
				NewsCollectionChangedDelegate oldHandler;
				do {
					oldHandler = latestHandler;
					NewsCollectionChangedDelegate newHandler = (NewsCollectionChangedDelegate)Delegate.Combine(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myNewsCollectionChanged, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
			remove {
				NewsCollectionChangedDelegate latestHandler = myNewsCollectionChanged;
				NewsCollectionChangedDelegate oldHandler;
				do {
					oldHandler = latestHandler;
					NewsCollectionChangedDelegate newHandler = (NewsCollectionChangedDelegate)Delegate.Remove(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myNewsCollectionChanged, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
		}

		public event NewsCollectionEventHandler NewsCollectionEvent {
			add {
				NewsCollectionEventHandler latestHandler = myNewsCollectionEvent;
				NewsCollectionEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					NewsCollectionEventHandler newHandler = (NewsCollectionEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myNewsCollectionEvent, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
			remove {
				NewsCollectionEventHandler latestHandler = myNewsCollectionEvent;
				NewsCollectionEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					NewsCollectionEventHandler newHandler = (NewsCollectionEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myNewsCollectionEvent, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
		}

		public void ApplyUpdate(MDSNewsCollectionUpdate update) {
			DalleZo.Utility.Param.Check(update != null);
			// The initial update takes in the queued ones after its own items and releases them with its own.
			// From then on, updates are applied at once.
			if (update.IsInitial) {
				// Cleared before the branch below so the merged initial update is applied rather
				// than queued.
				myDelayUpdates = false;
				if (myPendingUpdate != null) {
					// Append requires the pending update to have the same CollectionID as this
					// one.
					update.Append(myPendingUpdate);
					myPendingUpdate = null;
				}
			}
			if (myDelayUpdates) {
				if (myPendingUpdate == null) {
					myPendingUpdate = update;
				}
				else {
					// Only the merged update is released later; it carries copies of B's items.
					myPendingUpdate.Append(update);
				}
			}
			else {
				// update2 holds only the items that changed the collection, and that is what
				// subscribers see.
				MDSNewsCollectionUpdate update2 = ApplyUpdateInternal(update);
				NotifySubscribers(update2);
				// Drops one reference per ADD story in the original update, including stories the
				// collection declined; accepted stories stay alive through the reference that
				// SortedNewsCollection.Add took.
				ReleaseUpdate(update);
			}
		}

		/// <summary>
		/// Apply extension stories to the collection
		/// and notify about it
		/// </summary>
		/// <param name="extStories">extension stories</param>
		/// <returns>number of stories added to the collection</returns>
		public int ApplyExtension(NewsStory[] extStories) {
			// Marked as an extension and not initial. Items are recorded as APPEND rather than
			// ADD, and this update is never passed to ReleaseUpdate.
			MDSNewsCollectionUpdate uupdate = new MDSNewsCollectionUpdate(false, true);

			// One burst around all the adds, so NewsCollectionEvent listeners see a single
			// BEGIN/END pair for the whole batch.
			myStories.FireBeginBurst();

			int result = 0;

			for (int i = 0; i < extStories.Length; i++) {
				MDSNewsStory mdsstory = extStories[i] as MDSNewsStory;
				if (mdsstory == null) {
					continue;
				}

				if (myStories.Contains(mdsstory)) {
					continue;
				}

				NewsStoryID id = mdsstory.ID;
				if (id == null) {
					continue;
				}

				// Add may decline an older story when the collection is full; only accepted
				// stories are reported and counted here.
				if (myStories.Add(mdsstory)) {
					uupdate.AddItem(mdsstory, NewsUpdateType.APPEND, id);
					result++;
				}
			}

			myStories.FireEndBurst();
			// Subscribers are notified even when no story was accepted; they then get an empty
			// update.
			NotifySubscribers(uupdate);

			return result;
		}

		private void NotifySubscribers(MDSNewsCollectionUpdate update) {
			if (myNewsCollectionChanged != null) {
				myNewsCollectionChanged(this, update);
			}
		}

		/// <summary>
		/// Only ADD items carry a reference to release; DELETE and other item types are ignored.
		/// </summary>
		private void ReleaseUpdate(MDSNewsCollectionUpdate update) {
			NewsUpdateItem[] items = update.Items;
			foreach (NewsUpdateItem newsUpdateItem in items) {
				switch (newsUpdateItem.UpdateType) {
					case NewsUpdateType.ADD:
						{
							MDSNewsStory mDSNewsStory = newsUpdateItem.Story as MDSNewsStory;
							if (mDSNewsStory != null) {
								mDSNewsStory.DecrementRefCount();
							}
							break;
						}
				}
			}
		}

		/// <summary>
		/// Builds a new update with the same IsInitial flag that holds only items that took effect:
		/// an ADD the collection accepted, or a DELETE whose ID was present. Example: ADD s1, ADD
		/// s1 again, DELETE s9 when s9 is absent gives an update with one ADD.
		/// </summary>
		private MDSNewsCollectionUpdate ApplyUpdateInternal(MDSNewsCollectionUpdate update) {
			MDSNewsCollectionUpdate mDSNewsCollectionUpdate = new MDSNewsCollectionUpdate(update.IsInitial);
			myStories.FireBeginBurst();
			NewsUpdateItem[] items = update.Items;
			foreach (NewsUpdateItem newsUpdateItem in items) {
				switch (newsUpdateItem.UpdateType) {
					case NewsUpdateType.ADD:
						if (myStories.Add(newsUpdateItem.Story)) {
							mDSNewsCollectionUpdate.AddItem(newsUpdateItem.Story as MDSNewsStory, NewsUpdateType.ADD, newsUpdateItem.ID);
						}
						break;
					case NewsUpdateType.DELETE:
						if (myStories.Remove(newsUpdateItem.ID)) {
							mDSNewsCollectionUpdate.AddItem(newsUpdateItem.Story as MDSNewsStory, NewsUpdateType.DELETE, newsUpdateItem.ID);
						}
						break;
				}
			}
			myStories.FireEndBurst();
			return mDSNewsCollectionUpdate;
		}

		/// <summary>
		/// Setting a lower value trims the oldest stories at once through SortedNewsCollection;
		/// values below 1 become 1.
		/// </summary>
		public int Capacity {
			get {
				return myStories.Capacity;
			}
			set {
				myStories.Capacity = value;
			}
		}

		/// <summary>
		/// Moves one lock from prevOldestStoryID to nextOldestStoryID. When next is not null and
		/// not in the collection, it returns false and changes no lock. A null next only releases
		/// the previous lock, and a null prev only adds one. Example: calling (null, A) and then
		/// (A, B) leaves B with count 1 and no entry for A.
		/// </summary>
		public bool LockOldestStory(NewsStoryID prevOldestStoryID, NewsStoryID nextOldestStoryID) {
			if (nextOldestStoryID != null && !myStories.Contains(nextOldestStoryID)) {
				return false;
			}
			myStoryLocks.Relock(prevOldestStoryID, nextOldestStoryID);
			return true;
		}

		public event NewsCollectionStoryEventHandler LockedStoryDiscardedEvent {
			add {
				NewsCollectionStoryEventHandler latestHandler = myLockedStoryDiscarded;
				NewsCollectionStoryEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					NewsCollectionStoryEventHandler newHandler = (NewsCollectionStoryEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myLockedStoryDiscarded, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
			remove {
				NewsCollectionStoryEventHandler latestHandler = myLockedStoryDiscarded;
				NewsCollectionStoryEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					NewsCollectionStoryEventHandler newHandler = (NewsCollectionStoryEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myLockedStoryDiscarded, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
		}

		private void OnReduceStepTimer(object sender, EventArgs e) {
			ReduceStep();
		}

		/// <summary>
		/// Smallest sort index, meaning the oldest, among locked IDs still present, or -1 when none
		/// is present. Example: locks at indexes 40 and 12 give 12.
		/// </summary>
		private int CalcOldestLockedStoryIndex() {
			int oldestIndex = -1;
			NewsStoryID[] lockedStoryIDs = myStoryLocks.GetLockedStoryIDs();
			foreach (NewsStoryID id in lockedStoryIDs) {
				if (!myStories.Contains(id)) {
					continue;
				}
				int index = myStories.IndexOfId(id);
				if (index >= 0) {
					if (oldestIndex == -1) {
						oldestIndex = index;
					}
					else {
						oldestIndex = Math.Min(oldestIndex, index);
					}
				}
			}
			return oldestIndex;
		}

		/// <summary>
		/// Number of stories from the oldest locked one through the newest, inclusive. Example:
		/// Count 500 and oldest locked index 120 give 380.
		/// </summary>
		private int CalcLockedCount() {
			int oldestIndex = CalcOldestLockedStoryIndex();
			if (oldestIndex == -1) {
				return 0;
			}
			return Count - oldestIndex;
		}

		/// <summary>
		/// Target size for trimming: the larger of 300 and the locked count plus ExtensionLength,
		/// capped at Capacity. Example: locked 380 plus ExtensionLength 50 gives 430; with Capacity
		/// 400 the result is 400.
		/// </summary>
		private int CalcReducedCount() {
			int reducedCount = NON_REDUCIBLE_COUNT;
			int lockedAndExtensionCount = CalcLockedCount() + (int)ExtensionLength;
			if (reducedCount < lockedAndExtensionCount) {
				reducedCount = lockedAndExtensionCount;
			}
			if (reducedCount > Capacity) {
				reducedCount = Capacity;
			}
			return reducedCount;
		}

		/// <summary>
		/// Removes the oldest stories, inside one burst, until Count reaches the CalcReducedCount
		/// target. Removing a locked story drops its lock entry whatever its count, and raises
		/// LockedStoryDiscardedEvent with its ID. Example: Count 450 with target 430 removes 20.
		/// </summary>
		private void ReduceStep() {
			if (IsExtending) {
				return;
			}
			int reducedCount = CalcReducedCount();
			if (Count <= reducedCount) {
				return;
			}
			int removeCount = Count - reducedCount;
			myStories.FireBeginBurst();
			while (removeCount-- > 0) {
				// Read again on each pass, because each Remove moves the next story to index 0.
				NewsStoryID oldestStoryID = OldestStory.ID;
				if (oldestStoryID == null) {
					break;
				}
				// Checked before removal, because the lock entry is deleted right after.
				bool wasLocked = myStoryLocks.Contains(oldestStoryID);
				myStories.Remove(oldestStoryID);
				if (wasLocked) {
					myStoryLocks.Remove(oldestStoryID);
					if (myLockedStoryDiscarded != null) {
						myLockedStoryDiscarded(this, oldestStoryID);
					}
				}
			}
			myStories.FireEndBurst();
		}

		public event ExtendableEventHandler ExtensionStarted {
			add {
				ExtendableEventHandler latestHandler = myExtensionStarted;
				ExtendableEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					ExtendableEventHandler newHandler = (ExtendableEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myExtensionStarted, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
			remove {
				ExtendableEventHandler latestHandler = myExtensionStarted;
				ExtendableEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					ExtendableEventHandler newHandler = (ExtendableEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myExtensionStarted, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
		}

		public event ExtendableEventHandler ExtensionFinished {
			add {
				ExtendableEventHandler latestHandler = myExtensionFinished;
				ExtendableEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					ExtendableEventHandler newHandler = (ExtendableEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myExtensionFinished, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
			remove {
				ExtendableEventHandler latestHandler = myExtensionFinished;
				ExtendableEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					ExtendableEventHandler newHandler = (ExtendableEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myExtensionFinished, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
		}

		public abstract bool Extend();

		/// <summary>
		/// Lets subclasses raise ExtensionStarted, with the collection as the argument.
		/// </summary>
		protected void FireExtensionStarted()    {
			if (myExtensionStarted != null) {
                myExtensionStarted(this);
            }
        }

		protected void FireExtensionFinished()    {
			if (myExtensionFinished != null) {
                myExtensionFinished(this);
            }
        }

		/// <summary>
		/// Forwards the sorted store's add, remove, clear and burst events with this collection as
		/// the source.
		/// </summary>
		private void myStories_CollectionEvent(SortedNewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id)    {
			if (myNewsCollectionEvent != null) {
                myNewsCollectionEvent(this, eventType, id);
            }
        }

		/// <summary>
		/// Added to the trim floor in CalcReducedCount after a cast to int.
		/// </summary>
		public abstract ulong ExtensionLength
		{
			get;
			set;
		}
	}
}
