/*
 * Stores news stories keyed by ID and ordered by time, with ties broken by ID, and holds at most
 * Capacity of them. A Hashtable gives lookup by ID and a SortedList of SortKey gives order and
 * index, so both maps must change together. Add and Remove update both maps and each story's
 * reference count. Every change raises before and after events, and FireBeginBurst/FireEndBurst
 * nest so listeners get one BEGIN/END pair around a batch. When the store is full, a newer story
 * evicts the oldest and an older one is rejected.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.KitSupport
{
	public class SortedNewsCollection {
		public delegate void SortedNewsCollectionEventHandler(SortedNewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id);
		private SortedNewsCollectionEventHandler myCollectionEventHandler;
		public int Capacity {
			get {
				return myCapacity;
			}
			set {
				// Values below 1 become 1. Lowering the capacity below Count removes the oldest
				// stories inside one burst; for example, Count 10 with capacity set to 7 removes
				// the three oldest.
				int newCapacity = Math.Max(value, 1);
				if (newCapacity == myCapacity) {
					return;
				}
				myCapacity = newCapacity;
				if (myCapacity >= Count) {
					return;
				}
				FireBeginBurst();
				while (myCapacity < Count) {
					Remove(OldestStory.ID);
				}
				FireEndBurst();
			}
		}

		public int Count {
			get {
				return myIdMap.Count;
			}
		}

		private SortedList mySortMap = new SortedList();

		private Hashtable myIdMap = new Hashtable();

		/// <summary>
		/// Effectively unbounded until Capacity is set.
		/// </summary>
		private int myCapacity = int.MaxValue;

		public SortedNewsCollection() {
		}

		public bool Contains(NewsStoryID id) {
			return myIdMap.Contains(id);
		}

		public bool Contains(NewsStory story) {
			return Contains(story.ID);
		}

		/// <summary>
		/// Returns false for a null story, for a duplicate ID, or when the store is full and the
		/// story sorts before the oldest. Example: at capacity 3 with times 9:00, 9:05 and 9:10, an
		/// 8:55 story is rejected, while a 9:02 story evicts 9:00 and lands at index 0.
		/// </summary>
		public bool Add(NewsStory story) {
			if (story == null) {
				return false;
			}
			if (myIdMap.Contains(story.ID)) {
				return false;
			}
			bool evictOldest = false;
			if (Count == Capacity) {
				if (SortKey.Compare(story, OldestStory) < 0) {
					return false;
				}
				evictOldest = true;
			}
			if (evictOldest) {
				// The eviction and the insert share one burst, so listeners see the replacement as
				// a single change; a plain add raises only the add events.
				FireBeginBurst();
				Remove(OldestStory.ID);
			}
			FireBeforeAdd(story.ID);
			myIdMap.Add(story.ID, story);
			mySortMap.Add(new SortKey(story), story);
			// The store holds one reference per stored story and releases it in Remove or Clear.
			story.IncrementRefCount();
			FireAfterAdd(story.ID);
			if (evictOldest) {
				FireEndBurst();
			}
			return true;
		}

		/// <summary>
		/// A missing ID reads as null from the Hashtable, so the method returns false and raises no
		/// events.
		/// </summary>
		public bool Remove(NewsStoryID id) {
			NewsStory newsStory = myIdMap[id] as NewsStory;
			if (newsStory == null) {
				return false;
			}
			FireBeforeRemove(id);
			myIdMap.Remove(id);
			// The rebuilt key matches the stored entry only if the story's TIME and ID are
			// unchanged since Add.
			mySortMap.Remove(new SortKey(newsStory));
			newsStory.DecrementRefCount();
			FireAfterRemove(id);
			return true;
		}

		/// <summary>
		/// The stories are copied before the maps are emptied so that their references can be
		/// released afterwards; an empty store raises no events.
		/// </summary>
		public void Clear() {
			if (Count > 0) {
				FireBeforeClear();
				NewsStory[] stories = AsArray();
				myIdMap.Clear();
				mySortMap.Clear();
				foreach (NewsStory newsStory in stories) {
					newsStory.DecrementRefCount();
				}
				FireAfterClear();
			}
		}

		public NewsStory GetById(NewsStoryID id) {
			return myIdMap[id] as NewsStory;
		}

		public NewsStory GetByIndex(int index) {
			return mySortMap.GetByIndex(index) as NewsStory;
		}

		public NewsStory OldestStory {
			get {
				if (Count == 0) {
					return null;
				}
				return GetByIndex(0);
			}
		}

		public NewsStory NewestStory {
			get {
				if (Count == 0) {
					return null;
				}
				return GetByIndex(Count - 1);
			}
		}

		public int IndexOfStory(NewsStory story) {
			// -1 when the story is not stored.
			return mySortMap.IndexOfKey(new SortKey(story));
		}

		public int IndexOfId(NewsStoryID id) {
			NewsStory byId = GetById(id);
			if (byId == null) {
				return -1;
			}
			return mySortMap.IndexOfKey(new SortKey(byId));
		}

		public NewsStory[] AsArray() {
			NewsStory[] stories = new NewsStory[Count];
			mySortMap.Values.CopyTo(stories, 0);
			return stories;
		}

		public event SortedNewsCollectionEventHandler CollectionEvent {
			add {
				SortedNewsCollectionEventHandler latestHandler = myCollectionEventHandler;
				SortedNewsCollectionEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					SortedNewsCollectionEventHandler newHandler = (SortedNewsCollectionEventHandler)Delegate.Combine(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myCollectionEventHandler, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
			remove {
				SortedNewsCollectionEventHandler latestHandler = myCollectionEventHandler;
				SortedNewsCollectionEventHandler oldHandler;
				do {
					oldHandler = latestHandler;
					SortedNewsCollectionEventHandler newHandler = (SortedNewsCollectionEventHandler)Delegate.Remove(oldHandler, value);
					latestHandler = System.Threading.Interlocked.CompareExchange(ref myCollectionEventHandler, newHandler, oldHandler);
				} while (latestHandler != oldHandler);
			}
		}

		private void FireBeforeAdd(NewsStoryID id) {
			if (myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.BEFORE_ADD, id);
			}
		}

		private void FireAfterAdd(NewsStoryID id) {
			if (myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.AFTER_ADD, id);
			}
		}

		private void FireBeforeRemove(NewsStoryID id) {
			if (myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.BEFORE_REMOVE, id);
			}
		}

		private void FireAfterRemove(NewsStoryID id) {
			if (myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.AFTER_REMOVE, id);
			}
		}

		private void FireBeforeClear() {
			if (myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.BEFORE_CLEAR, null);
			}
		}

		private void FireAfterClear() {
			if (myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.AFTER_CLEAR, null);
			}
		}

		private int myFireBurstCounter;

		/// <summary>
		/// Nests by counting. Example: an eviction in Add during ApplyUpdateInternal's burst moves
		/// the counter 1 to 2 to 1 and raises no extra events.
		/// </summary>
		public void FireBeginBurst() {
			int previousCount;
			myFireBurstCounter = (previousCount = myFireBurstCounter) + 1;
			if (previousCount == 0 && myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.BEGIN_BURST_CHANGE, null);
			}
		}

		/// <summary>
		/// Must pair with FireBeginBurst; END_BURST_CHANGE fires only when the counter returns to
		/// 0.
		/// </summary>
		public void FireEndBurst() {
			if ((myFireBurstCounter -= 1) == 0 && myCollectionEventHandler != null) {
				myCollectionEventHandler(this, ENewsCollectionEventType.END_BURST_CHANGE, null);
			}
		}

		/// <summary>
		/// Orders stories by their TIME field read as a DateTime, with ties ordered by ID; Compare
		/// builds keys for two stories and compares them.
		/// </summary>
		private class SortKey : IComparable {
			private DateTime myTime;

			private NewsStoryID myId;

			public SortKey(NewsStory story) {
				myTime = (DateTime)story[StandardNewsFields.TIME];
				myId = story.ID;
			}

			public int CompareTo(object obj) {
				SortKey sortKey = obj as SortKey;
				int result = myTime.CompareTo(sortKey.myTime);
				if (result == 0) {
					result = myId.CompareTo(sortKey.myId);
				}
				return result;
			}

			public static int Compare(NewsStory story1, NewsStory story2) {
				SortKey sortKey = new SortKey(story1);
				SortKey sortKey2 = new SortKey(story2);
				return sortKey.CompareTo(sortKey2);
			}
		}
	}
}
