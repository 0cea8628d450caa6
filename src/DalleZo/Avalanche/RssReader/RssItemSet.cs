/*
 * Holds a channel's items in two structures: an ArrayList kept in display order, and a hashtable
 * keyed by Guid that decides duplicates. Merge adds only items with unseen guids, so existing
 * items keep their read and flag state, then re-sorts newest first and raises a single Changed
 * only if something was added. Changed also fires on other structural changes, on Sort, and
 * whenever a member item raises its own Changed.
 */
using System;
using System.Collections;
using DalleZo.Utility;
namespace DalleZo.Avalanche.RssReader
{
	public class RssItemSet
	{
		public delegate void ChangedDelegate(RssItemSet source);
		public event ChangedDelegate Changed;

		Hashtable myItemByGuid = new Hashtable();
		ArrayList myItemAL = new ArrayList();
		public RssItemSet(RssChannel parent, SRssItems data)
		{
			Merge(parent, data);
		}

		public RssItemSet(RssChannel parent, EasyXmlReader rd)
		{
			Read(parent, rd);
		}

		/// <summary>
		/// Shallow copy. The items stay subscribed to the source set, not to this one.
		/// </summary>
		public RssItemSet(RssItemSet other)
		{
			myItemAL = other.myItemAL.Clone() as ArrayList;
			myItemByGuid = other.myItemByGuid.Clone() as Hashtable;
		}

		public void Read(RssChannel parent, EasyXmlReader rd)
		{
			Clear();
			// Gives each cached item its file position as the tie-break helper: 0, 1, 2 and so on.
			int sortOrderHelperCounter = 0;
			if (rd.BeginReadNode("item"))
			{
				do
				{
					// Changed is not blocked here, so each added item and the final Sort each
					// raise it.
					AddIfNotPresent(new RssItem(parent, rd, sortOrderHelperCounter++));
				} while (rd.NextNode("item"));
				rd.EndReadNode();
				Sort();
			}
		}

		public void Write(EasyXmlWriter wr)
		{
			foreach (RssItem item in myItemAL)
			{
				wr.BeginWriteNode("item");
				item.Write(wr);
				wr.EndWriteNode();
			}
		}

		/// <summary>
		/// The helper i is the item's position in the feed. For example, a feed of 3 items with 1
		/// new guid adds one item and raises one Changed. A feed with only known guids raises none,
		/// because Sort's event is blocked.
		/// </summary>
		public void Merge(RssChannel parent, SRssItems data)
		{
			int cntModified = 0;
			blockChanged();
			for (int i = 0; i < data.Count; i++)
			{
				bool isModified = AddIfNotPresent(new RssItem(parent, data[i], i));
				if (isModified)
					cntModified++;
			}
			Sort();
			unblockChanged(cntModified>0);
		}

		/// <summary>
		/// Raises Changed only when something was actually removed.
		/// </summary>
		public void Clear()
		{
			if (Count > 0)
			{
				myItemByGuid.Clear();
				myItemAL.Clear();
				fireChanged();
			}
		}

		public int Count
		{
			get
			{
				return myItemAL.Count;
			}
		}

		public bool Contains(RssItem item)
		{
			return contains(item);
		}

		public bool AddIfNotPresent(RssItem item)
		{
			if (contains(item))
				return false;
			add(item);
			fireChanged();
			return true;
		}

		/// <summary>
		/// Removes by guid and then adds, raising a single Changed at the end.
		/// </summary>
		public void AddOrReplace(RssItem item)
		{
			blockChanged();
			Remove(item);
			add(item);
			unblockChanged(true);
		}

		/// <summary>
		/// Looks up by guid, so it removes the stored instance even when item is a different object
		/// with the same guid.
		/// </summary>
		public bool Remove(RssItem item)
		{
			RssItem cur = myItemByGuid[item.Guid] as RssItem;
			if (cur == null)
				return false;
			remove(cur);
			fireChanged();
			return true;
		}

		public RssItem this[int index]
		{
			get
			{
				return myItemAL[index] as RssItem;
			}
		}

		public RssItem this[string guid]
		{
			get
			{
				return myItemByGuid[guid] as RssItem;
			}
		}

		public RssItem[] AsArray
		{
			get
			{
				return myItemAL.ToArray(typeof(RssItem)) as RssItem[];
			}
		}

		public void Sort()
		{
			myItemAL.Sort(RssItem.TimeStampComparer);
			fireChanged();
		}

		private bool contains(RssItem item)
		{
			return myItemByGuid.Contains(item.Guid);
		}

		/// <summary>
		/// The hashtable assignment overwrites an entry with the same guid, while the list would
		/// gain a second entry, so callers check contains first or remove first.
		/// </summary>
		private void add(RssItem item)
		{
			myItemByGuid[item.Guid] = item;
			myItemAL.Add(item);
			item.Changed += new RssItem.ChangedDelegate(item_Changed);
		}

		private void remove(RssItem item)
		{
			item.Changed -= new RssItem.ChangedDelegate(item_Changed);
			myItemByGuid.Remove(item.Guid);
			myItemAL.Remove(item);
		}

		int myChangedBlockedCnt;
		private void fireChanged()
		{
			if (Changed != null && myChangedBlockedCnt<=0)
				Changed(this);
		}

		private void blockChanged()
		{
			myChangedBlockedCnt++;
		}

		private void unblockChanged(bool fire)
		{
			myChangedBlockedCnt--;
			if (fire)
				fireChanged();
		}

		/// <summary>
		/// Relays any member item's change as a change of the whole set.
		/// </summary>
		private void item_Changed(RssItem source)
		{
			fireChanged();
		}
	}
}
