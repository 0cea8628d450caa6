/*
 * Keeps a set of RSS categories indexed two ways, by integer id and by name, in two hashtables
 * that every add, update and delete keeps in step. AddNew gives a category that arrives with id 0
 * the next value of a running counter starting at 1000, and moves that counter past any larger
 * explicit id, so later automatic ids do not collide with it. The indexers fall back to the
 * Unassigned and All pseudo-categories when the tables have no match. Each mutation raises
 * Changed. Read clears the set and re-adds each "category" node through AddNew, so loaded data
 * passes the same checks. The static Parse and Write wrap the set in a "categories" node.
 */
using System;
using System.Collections;
using System.Globalization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	public class RssCategorySet : IEasyXmlTarget
	{
		public const string XML_NAME = "categories";

		public delegate void ChangedDelegate(RssCategorySet source);
		public event ChangedDelegate Changed;
		/// <summary>
		/// Id handed to the next category added with Id 0. Adding a category with explicit id 1500
		/// moves it to 1501.
		/// </summary>
		int myNextCategoryId = 1000;
		/// <summary>
		/// Both tables hold the same category objects, so a category is found by id exactly when it
		/// is found by its name.
		/// </summary>
		Hashtable myCatById = new Hashtable();
		Hashtable myCatByName = new Hashtable();
		public RssCategorySet()
		{
		}

		/// <summary>
		/// A null reader yields an empty set.
		/// </summary>
		public RssCategorySet(EasyXmlReader rd)
		{
			if (rd != null)
				Read(rd);
		}

		/// <summary>
		/// Raises Changed even when the set is already empty, and leaves myNextCategoryId where it
		/// is, so ids are not reused after a clear.
		/// </summary>
		public void Clear()
		{
			myCatByName.Clear();
			myCatById.Clear();
			fireChanged();
		}

		public int Count
		{
			get
			{
				return myCatById.Count;
			}
		}

		public bool ContainsId(int catId)
		{
			return myCatById.Contains(catId);

		}

		public bool ContainsName(string catName)
		{
			return myCatByName.Contains(catName);
		}

		/// <summary>
		/// Matches by id only, so cat must not be null.
		/// </summary>
		public bool Contains(RssCategory cat)
		{
			return ContainsId(cat.Id);
		}

		/// <summary>
		/// Returns the stored id, which for an Id 0 input is newly assigned. For example, with the
		/// counter at 1000, adding "News" with Id 0 stores a new RssCategory(1000, "News", ...),
		/// moves the counter to 1001 and returns 1000. The caller's object keeps Id 0.
		/// </summary>
		public int AddNew(RssCategory cat)
		{
			if (cat == null)
				RssException.Throw("Undefined category");
			if (cat.Name == null || cat.Name.Length == 0)
				RssException.Throw("Undefined category name");
			if (ContainsName(cat.Name))
				RssException.Throw("Category Name '" + cat.Name + "' already exists");
			// Name checks run before this call. The id check runs after it, because a new id is
			// only known once it is assigned.
			updateAddNewCategoryId(ref cat);
			if (ContainsId(cat.Id))
				RssException.Throw("Category Id " + cat.Id.ToString(CultureInfo.InvariantCulture) + " already exists");
			myCatById.Add(cat.Id, cat);
			myCatByName.Add(cat.Name, cat);
			fireChanged();
			return cat.Id;
		}

		/// <summary>
		/// Replaces the stored category that has the same id. For example, renaming id 1000 from
		/// "News" to "World" finds no name conflict, stores the new object under 1000, drops the
		/// "News" key and adds "World".
		/// </summary>
		public void Update(RssCategory cat)
		{
			if (cat == null)
				RssException.Throw("Undefined category");
			RssCategory curr = myCatById[cat.Id] as RssCategory;
			if (curr == null)
				RssException.Throw("Category Id " + cat.Id.ToString(CultureInfo.InvariantCulture) + " not found");
			if (curr == cat)
				return;	// Nothing to do
			if (cat.Name == null || cat.Name.Length == 0)
				RssException.Throw("Undefined category name");
			// If the same Id then update must take place. 
			// if not, check that the new NAME does exists only once.
			bool isRemove = false;
			// A name hit with the same id can only be the entry stored under this id. Removing its
			// name twice is harmless, because Hashtable.Remove ignores a missing key.
			RssCategory conflict = myCatByName[cat.Name] as RssCategory;
			if (conflict != null)
			{
				if (conflict.Id != cat.Id)
					RssException.Throw("Category Name '" + cat.Name + "' already exists");
				isRemove = true;
			}
			// From here no exception.
			myCatById[cat.Id] = cat;
			if (isRemove)
				myCatByName.Remove(conflict.Name);
			myCatByName.Remove(curr.Name);
			myCatByName.Add(cat.Name, cat);
			fireChanged();
		}

		/// <summary>
		/// Looks only in the table, so the Unassigned and All pseudo-categories count as not found
		/// and throw.
		/// </summary>
		public void Delete(int catId)
		{
			RssCategory cat = myCatById[catId] as RssCategory;
			if (cat == null)
				RssException.Throw("Category Id " + catId.ToString(CultureInfo.InvariantCulture) + " not found");
			myCatById.Remove(cat.Id);
			myCatByName.Remove(cat.Name);
			fireChanged();
		}

		/// <summary>
		/// Returns null when the name is neither stored nor the name of a pseudo-category.
		/// </summary>
		public RssCategory this[string catName]
		{
			get
			{
				RssCategory ret = myCatByName[catName] as RssCategory;
				if (ret == null)
				{
					if (catName == RssCategory.Unassigned.Name)
						ret = RssCategory.Unassigned;
					else if (catName == RssCategory.All.Name)
						ret = RssCategory.All;
				}
				return ret;
			}
		}

		public RssCategory this[int catId]
		{
			get
			{
				RssCategory ret = myCatById[catId] as RssCategory;
				if (ret == null)
				{
					if (catId == RssCategory.Unassigned.Id)
						ret = RssCategory.Unassigned;
					else if (catId == RssCategory.All.Id)
						ret = RssCategory.All;
				}
				return ret;
			}
		}

		/// <summary>
		/// Stored ids come out in ascending order. Pseudo ids are appended after them, not sorted
		/// in among them.
		/// </summary>
		public int[] GetCategoryIds(bool includeUnassigned, bool includeAll)
		{
			ArrayList al = new ArrayList(myCatById.Keys);
			al.Sort();
			if (includeUnassigned)
				al.Add(RssCategory.Unassigned.Id);
			if (includeAll)
				al.Add(RssCategory.All.Id);
			return al.ToArray(typeof(int)) as int[];
		}

		/// <summary>
		/// Names are sorted by ArrayList's default comparer, and pseudo names are appended at the
		/// end.
		/// </summary>
		public string[] GetCategoryNames(bool includeUnassigned, bool includeAll)
		{
			ArrayList al = new ArrayList(myCatByName.Keys);
			al.Sort();
			if (includeUnassigned)
				al.Add(RssCategory.Unassigned.Name);
			if (includeAll)
				al.Add(RssCategory.All.Name);
			return al.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// Order follows GetCategoryIds, so the result is by id, not by name. Pseudo entries
		/// resolve through the indexer's fallback.
		/// </summary>
		public RssCategory[] GetAsArray(bool includeUnassigned, bool includeAll)
		{
			ArrayList al = new ArrayList();
			foreach (int id in GetCategoryIds(includeUnassigned, includeAll))
				al.Add(this[id]);
			return al.ToArray(typeof(RssCategory)) as RssCategory[];
		}

		/// <summary>
		/// Clear raises Changed, and then each AddNew raises Changed again. A duplicate name or id
		/// in the XML throws partway through and leaves the categories read so far in place.
		/// </summary>
		public void Read(EasyXmlReader rd)
		{
			Clear();
			if (rd.BeginReadNode("category"))
			{
				do
				{
					AddNew(new RssCategory(rd));
				} while(rd.NextNode("category"));
				rd.EndReadNode();
			}
		}

		/// <summary>
		/// Only stored categories are written. The pseudo-categories are never persisted.
		/// </summary>
		public void Write(EasyXmlWriter wr)
		{
			RssCategory[] cats = GetAsArray(false, false);
			foreach (RssCategory cat in cats)
				wr.EasyWriteNode("category", cat);
		}

		/// <summary>
		/// Replaces the caller's reference when an id is assigned, which is why cat is passed by
		/// ref.
		/// </summary>
		private void updateAddNewCategoryId(ref RssCategory cat)
		{
			if (cat.Id == 0)
			{
				cat = new RssCategory(myNextCategoryId, cat.Name, cat.Description);
				myNextCategoryId++;
			}
			else if (cat.Id >= myNextCategoryId)
			{
				myNextCategoryId = cat.Id + 1;
			}
		}

		
		/// <summary>
		/// While this count is above zero, fireChanged does nothing.
		/// </summary>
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
		/// Returns null when there is no "categories" node. Disposing the returned object ends the
		/// node after reading.
		/// </summary>
		public static RssCategorySet Parse(EasyXmlReader rd)
		{
			using (IDisposable autoDispose = rd.AutoReadNode(XML_NAME))
			{
				if (autoDispose == null)
					return null;
				return new RssCategorySet(rd);
			}
		}

		/// <summary>
		/// A null set writes nothing, not even an empty node.
		/// </summary>
		public static void Write(EasyXmlWriter wr, RssCategorySet cs)
		{
			if (cs == null)
				return;
			using (wr.AutoWriteNode(XML_NAME))
			{
				cs.Write(wr);
			}
		}
	}
}
