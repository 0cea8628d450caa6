////////////////////////////////////////////////////////////////////////
//
// Bookmark to EasyBookmark features.
//
namespace DalleZo.Avalanche.EasyBookmark
{
	using System;

	////////////////////////////////////////////////////////////////////////
    //
    // EasyBookmark client class.
    // <p>Represents an index (an integer), that changes to track the changes of a
    // collection, even when insert or delete of an item is made. Using an instance
    // of this class instead of an integer when refering to an index, you can easily
    // make your class rather conform to the collection framework.</p>
    // <p>When items are inserted, an index changes so that it remains refering to 
    // the same item, if any item was removed from the indexed object, the instance 
    // of this class is set to an undefined state such that IsValid returns false. 
    // Users should not take any strong assumption about the value of Index when
    // IsValid returns false.</p> 
    //
    public class Bookmark : IDisposable
	{
		////////////////////////////////////////////////////////////////////////
        //
        // Returns the current index. The returned value is meaningless when
        // IsValid returns false.
        //
        public int Index
		{
			get
			{
				return myIndex;
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Is true if this instance is valid.
        //
        public bool IsValid
		{
			get
			{
				return myNtf != null;
			}
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Releases a bookmark.
        //
        public void Dispose()
		{
			Invalidate();
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Constructs an instance associated with the bookmark notifier.
        //
        internal Bookmark(BookmarkNotifier ntf, int index)
		{
			myNtf = ntf;
			myIndex = index;
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Called when items are inserted.
        //
        internal void OnInsert(int fromIndex, int cnt)
		{
			// Insertion at exactly the bookmark's index pushes it forward; e.g. index 5, insert 2
			// at 5 gives 7.
			if (fromIndex <= myIndex)
			{
				myIndex += cnt;
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Called when items are deleted.
        //
        internal void OnDelete(int fromIndex, int cnt)
		{
			if (fromIndex <= myIndex)
			{
				// The bookmark lies inside the deleted range [fromIndex, fromIndex + cnt), so its
				// item is gone.
				if (myIndex < fromIndex + cnt)
				{
					Invalidate();
				}
				else
				{
					// Items wholly before the bookmark were removed; e.g. index 9, delete 3 from 2
					// gives 6.
					myIndex -= cnt;
				}
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Called when items are cleared.
        //
        internal void OnClear(int fromIndex, int cnt)
		{
			// Unlike delete, a clear leaves the index space the same size, so bookmarks outside
			// the range keep their index.
			if (fromIndex <= myIndex && myIndex < fromIndex + cnt)
			{	// clear and delete are same for a bookmark
				Invalidate();
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Called when items are swapped.
        //
        internal void OnSwap(int index1, int index2)
		{
			if (myIndex == index1)
			{
				myIndex = index2;
			}
			else if (myIndex == index2)
			{
				myIndex = index1;
			}
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Called when items are moved.
        //
        internal void OnMove(int fromIndex, int cnt, int offset)
		{
			// A zero offset is a no-op and returning early keeps the shift arithmetic below from
			// touching anything.
			if (offset == 0)
			{
				return;
			}

			// The bookmark rides with the moved block.
			if (fromIndex <= myIndex && myIndex < fromIndex + cnt)
			{
				myIndex += offset;
				return;
			}

			// The span the block passes over, excluding the block itself; items here shift by cnt
			// the other way. E.g. from 2, cnt 3, offset 4 gives range [2, 9); index 6 becomes 3.
			int rangeFrom = fromIndex + (offset < 0 ? offset : 0);
			int rangeTo = fromIndex + cnt + (offset > 0 ? offset : 0);
			if (rangeFrom <= myIndex && myIndex < rangeTo)
			{
				int charge = -Math.Sign(offset) * cnt;  // sign(offset) < 0 ? +cnt : -cnt
				myIndex += charge;
			}
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Called when an index changes.
        //
        internal void OnIndexChange(int oldIndex, int newIndex)
		{
			if (myIndex == oldIndex)
			{
				myIndex = newIndex;
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Called when an index set changes.
        //
        internal void OnIndexSetChange(IndexChangeSet changeSet)
		{
			// An invalid bookmark's index is meaningless, so it is not remapped.
			if (IsValid)
			{
				myIndex = changeSet[myIndex];
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Discard this bookmark.
        //
        void Invalidate()
		{
			// Guards against dropping twice when Dispose follows a delete or clear that already
			// invalidated it.
			if (myNtf == null)
			{
				return;
			}
			// The notifier is detached before clearing the reference so IsValid turns false only
			// after removal.
			myNtf.DropBookmark(this);
			myNtf = null;
		}

		int myIndex = 0;
		BookmarkNotifier myNtf = null;	// bookmark notifier with which this instance is associated
	}

	////////////////////////////////////////////////////////////////////////////////
    //
    // A class only to hod bookmark objects.
    //
    internal class BookmarkCollection : System.Collections.CollectionBase
	{
		////////////////////////////////////////////////////////////////////////
        //
        // Adds an item.
        //
        internal void Add(Bookmark item)
		{
			List.Add(item);
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Adds an item at a position.
        //
        internal void AddAt(int index, Bookmark item)
		{
			List.Insert(index, item);
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Removes an item.
        //
        internal void Remove(Bookmark item)
		{
			List.Remove(item);
		}

		////////////////////////////////////////////////////////////////////////
        //
        // An indexer.
        //
        internal Bookmark this[int index]
		{
			get
			{
				return (Bookmark) List[index];
			}
		}
	}
}
