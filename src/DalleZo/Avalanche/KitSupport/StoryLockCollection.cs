/*
 * Counts locks per news story ID in a DictionaryBase, and a key is present only while its count is
 * above zero. Lock and Unlock change the count by one, Relock moves one lock from one ID to
 * another, and Remove drops an entry whatever its count. GetLockedStoryIDs copies the keys for
 * MDSNewsCollection's trimming.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.KitSupport
{
	internal class StoryLockCollection : DictionaryBase {
		public bool Lock(NewsStoryID id) {
			uint lockCount = GetLockCount(id);
			SetLockCount(id, lockCount + 1);
			return true;
		}

		/// <summary>
		/// Returns false for an ID with no locks; when the count reaches 0 the key is removed.
		/// </summary>
		public bool Unlock(NewsStoryID id) {
			uint lockCount = GetLockCount(id);
			if (lockCount == 0) {
				return false;
			}
			SetLockCount(id, lockCount - 1);
			return true;
		}

		public void Relock(NewsStoryID unlockId, NewsStoryID lockId) {
			if (unlockId != null) {
				Unlock(unlockId);
			}
			if (lockId != null) {
				Lock(lockId);
			}
		}

		public bool Contains(NewsStoryID id) {
			return Dictionary.Contains(id);
		}

		public bool Remove(NewsStoryID id) {
			if (Dictionary.Contains(id)) {
				Dictionary.Remove(id);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A copy of the keys, so the caller can iterate while entries are removed.
		/// </summary>
		public NewsStoryID[] GetLockedStoryIDs() {
			NewsStoryID[] ids = new NewsStoryID[Dictionary.Keys.Count];
			Dictionary.Keys.CopyTo(ids, 0);
			return ids;
		}

		private uint GetLockCount(NewsStoryID id) {
			if (!Dictionary.Contains(id)) {
				return 0u;
			}
			return (uint)Dictionary[id];
		}

		private void SetLockCount(NewsStoryID id, uint lockCount) {
			if (lockCount == 0) {
				if (Dictionary.Contains(id)) {
					Dictionary.Remove(id);
				}
			}
			else {
				Dictionary[id] = lockCount;
			}
		}
	}
}
