/*
 * Batches news story changes for a collection as an ordered list of NewsUpdateItem entries, with
 * flags marking the initial batch and batches of extension stories. MDSNewsCollection merges
 * queued batches with Append and builds a batch of effective changes with AddItem. It reads Items
 * to apply a batch and to release its stories.
 */
using System.Collections;
using System.IO;
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.KitSupport
{
	public class MDSNewsCollectionUpdate : NewsCollectionUpdate, AbstractUpdate {
		/// <summary>
		/// Protected and not assigned in this class, so it stays 0 unless a subclass sets it;
		/// Append requires both updates to have equal values.
		/// </summary>
		protected ulong myCollectionID;
		private bool myIsInitial;
		private bool myIsExtension;
		private ArrayList myUpdates = new ArrayList();

		public MDSNewsCollectionUpdate(bool isInitial, bool isExtension) {
			myIsInitial = isInitial;
			myIsExtension = isExtension;
		}

		public MDSNewsCollectionUpdate(bool isInitial)
			: this(isInitial, false) {
		}

		public ulong CollectionID {
			get {
				return myCollectionID;
			}
		}

		/// <summary>
		/// Returns a fresh array on each call; changing the array does not change the update.
		/// </summary>
		public NewsUpdateItem[] Items {
			get {
				NewsUpdateItem[] items = new NewsUpdateItem[myUpdates.Count];
				for (int i = 0; i < myUpdates.Count; i++) {
					items[i] = myUpdates[i] as NewsUpdateItem;
				}
				return items;
			}
		}

		public int Count {
			get {
				return myUpdates.Count;
			}
		}

		public bool IsInitial {
			get {
				return myIsInitial;
			}
		}

		public bool IsExtension {
			get {
				return myIsExtension;
			}
		}

		public void AddItem(MDSNewsStory story, NewsUpdateType type, NewsStoryID id) {
			myUpdates.Add(new NewsUpdateItem(story, type, id));
		}

		/// <summary>
		/// Copies other's items after this update's own, keeping their order. An initial other
		/// makes this update initial as well, and the flag is never cleared. Param.Check fails if
		/// other is not an MDSNewsCollectionUpdate or has a different CollectionID.
		/// </summary>
		public virtual void Append(NewsCollectionUpdate other) {
			MDSNewsCollectionUpdate mDSNewsCollectionUpdate = other as MDSNewsCollectionUpdate;
			DalleZo.Utility.Param.Check(mDSNewsCollectionUpdate != null);
			DalleZo.Utility.Param.Check(mDSNewsCollectionUpdate.CollectionID == myCollectionID);
			if (mDSNewsCollectionUpdate.IsInitial) {
				myIsInitial = true;
			}
			NewsUpdateItem[] items = mDSNewsCollectionUpdate.Items;
			foreach (NewsUpdateItem item in items) {
				myUpdates.Add(item);
			}
		}

		/// <summary>
		/// Read and Run do nothing here; subclasses can override them.
		/// </summary>
		public virtual void Read(System.IO.BinaryReader inStream)    {
		}

		public virtual void Run()    {
		}
	}
}
