/*
 * Keeps a most-recently-used list of distinct strings, newest first, capped at Capacity entries.
 * SetMRUItem moves or inserts a string at the front, trims the tail and raises Changed. Readers
 * can take a front slice, the sorted matches for a prefix, or a full snapshot.
 */
using System;
using System.Collections;

namespace LorleZo
{
	public delegate void StringHistoryChangedEventHandler(StringHistory source, bool mruChanged, bool histChanged);

	public class StringHistory
	{
		private StringHistoryChangedEventHandler ChangedEvent;
		public event StringHistoryChangedEventHandler Changed { add { ChangedEvent += value; } remove { ChangedEvent -= value; } }

		/// <summary>
		/// Setting Capacity trims at once, dropping the oldest entries from the end.
		/// </summary>
		private int myCapacity = 1000;

		private ArrayList myList = new ArrayList();

		public StringHistory()
		{
		}
		public int Count { get { return myList.Count; } }

		public int Capacity
		{
			get { return myCapacity; }
			set
			{
				myCapacity = value;
				trimToCapacity();
			}
		}

		public void SetMRUItem(String s)
		{
			// IndexOf uses string equality, so the match is case-sensitive. Index 0 means the
			// string is already newest: nothing changes and no event fires.
			int index = myList.IndexOf(s);
			bool indexChanged = (index != 0);
			bool added = (index == -1);
			if (index == 0) return;

			if (index > 0)
			{
				myList.RemoveAt(index);
			}
			// Example: with [a,b,c], SetMRUItem("c") gives [c,a,b] and raises (true,false);
			// SetMRUItem("d") gives [d,a,b,c] and raises (true,true).
			myList.Insert(0, s);

			// With capacity 2, inserting c into [a,b] gives [c,a].
			trimToCapacity();

			if (ChangedEvent != null)
			{
				if (indexChanged || added)
				{
					ChangedEvent(this, indexChanged, added);
				}
			}
		}

		public String[] GetMRUList(int maxCount)
		{
			int size = Math.Min(maxCount, myList.Count);
			String[] mru = new String[size];
			for (int i = 0; i < size; ++i)
			{
				mru[i] = (String)myList[i];
			}
			return mru;
		}

		public String[] GetAutoCompleteList(String prefix)
		{
			ArrayList al = new ArrayList();
			foreach (String s in myList)
			{
				// StartsWith(string) compares using the current culture.
				if (s.StartsWith(prefix))
				{
					al.Add(s);
				}
			}
			// Matches come back in alphabetical order, not in recency order.
			al.Sort();
			return (String[])al.ToArray(typeof(String));
		}

		public String[] CompleteHistory
		{
			get { return ((String[])myList.ToArray(typeof(String))); }
			set
			{
				// The array's order becomes the MRU order as given, with no trimming and no
				// Changed event.
				myList.Clear();
				myList.AddRange(value);
			}
		}

		private void trimToCapacity()
		{
			if (myList.Count > myCapacity)
			{
				myList.RemoveRange(myCapacity, myList.Count - myCapacity);
			}
		}
	}
}
