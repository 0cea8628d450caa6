namespace DalleZo.Avalanche.EasyBookmark
{
    ////////////////////////////////////////////////////////////////////////
    //
    // Source of bookmark notifications.
    //
    /// <summary>
    /// An instance of this class represents an index space.
    /// Users can create bookmarks associated with an instance of this class
    /// to track the position in the index space.
    /// </summary>
    public class BookmarkNotifier
	{
		////////////////////////////////////////////////////////////////////////
        //
        // Constructs an instance whose range is from 0 to -1.
        //
        public BookmarkNotifier()
		{
			myMinIndex = 0;
			myMaxIndex = -1;
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Constructs an instance whose range is from min to max index. 
        //
        public BookmarkNotifier(int minIndex, int maxIndex)
		{
			myMinIndex = minIndex;
			myMaxIndex = maxIndex;
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Releases all bookmarks.
        //
        public void Dispose()
		{
			// Dropping a bookmark removes it from myBmks, which is why every notifier loop walks
			// backwards. With the default range of 0 to -1 the count is 0 and nothing is cleared.
			Clear(myMinIndex, (myMaxIndex - myMinIndex + 1));	// Dropping a bookmark removes an entry from myBmks. Clear uses only a valid index.
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Creates a bookmark that refers to the position <index>.
        //
        public Bookmark CreateBookmark(int index)
		{
			// Only indices inside the current range may be bookmarked.
			DalleZo.Utility.Param.Check(myMinIndex <= index && index <= myMaxIndex);	
			Bookmark bmk = new Bookmark(this, index);
			myBmks.Add(bmk);
			return bmk;
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Notifies items were added.
        //
        public void Insert(int fromIndex, int cnt)
		{
			// While disabled, notifications are dropped entirely, including the change to
			// myMaxIndex, so the range is not resynchronised on Enable.
			if (myDisableCnt > 0)
			{
				return;
			}
			// Only the upper bound grows; myMinIndex never moves.
			myMaxIndex += cnt;
			// Iterating backwards lets a bookmark remove itself from myBmks without skipping the
			// next one.
			for (int i = myBmks.Count - 1; i >= 0; i--)
			{
				myBmks[i].OnInsert(fromIndex, cnt);
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Notifies items were deleted.
        //
        public void Delete(int fromIndex, int cnt)
		{
			if (myDisableCnt > 0)
			{
				return;
			}
			// The range shrinks before bookmarks are told, though they use only the arguments, not
			// the range.
			myMaxIndex -= cnt;
			for (int i = myBmks.Count - 1; i >= 0; i--)
			{
				myBmks[i].OnDelete(fromIndex, cnt);
			}
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Notifies items were cleared.
        //
        public void Clear(int fromIndex, int cnt)
		{
			if (myDisableCnt > 0)
			{
				return;
			}
			for (int i = myBmks.Count - 1; i >= 0; i--)
			{
				myBmks[i].OnClear(fromIndex, cnt);
			}
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Notifies items were swapped.
        //
        public void Swap(int index1, int index2)
		{
			if (myDisableCnt > 0)
			{
				return;
			}
			for (int i = myBmks.Count - 1; i >= 0; i--)
			{
				myBmks[i].OnSwap(index1, index2);
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Notifies items were moved.
        //
        public void Move(int fromIndex, int cnt, int offset)
		{
			if (myDisableCnt > 0)
			{
				return;
			}
			for (int i = myBmks.Count - 1; i >= 0; i--)
			{
				myBmks[i].OnMove(fromIndex, cnt, offset);
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Notifies indices changed.
        //
        public void IndexChange(int oldIndex, int newIndex)
		{
			if (myDisableCnt > 0)
			{
				return;
			}
			for (int i = myBmks.Count - 1; i >= 0; i--)
			{
				myBmks[i].OnIndexChange(oldIndex, newIndex);
			}
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Notifies an entire index set changed.
        //  <p>NotifyInsert/Delete may be better than this method from a viewpoint
        //  of computation speed.</p>
        //
        public void IndexSetChange(IndexChangeSet changeSet)
		{
			if (myDisableCnt > 0)
			{
				return;
			}
			for (int i = myBmks.Count - 1; i >= 0; i--)
			{
				myBmks[i].OnIndexSetChange(changeSet);
			}
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Fills the current range of this notifier with the delete notification.
        //
        public void DeleteAll()
		{
			// Covers the whole current range; afterwards myMaxIndex becomes myMinIndex - 1 and
			// every bookmark is invalidated.
			Delete(myMinIndex, (myMaxIndex - myMinIndex + 1));
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Fills the current range of this notifier with the Clear notification.
        //
        public void ClearAll()
		{
			Clear(myMinIndex, (myMaxIndex - myMinIndex + 1));
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Disables notification after this call (and before Enable is called).
        // <p>Nested Enables and Disables are acceptable.</p>
        //
        public void Disable()
		{
			myDisableCnt++;
		}

		////////////////////////////////////////////////////////////////////////
        //
        // Enables notification.
        //
        public void Enable()
		{
			// The decrement happens even when the check fails, so an unmatched Enable leaves the
			// count negative.
			DalleZo.Utility.Param.check(--myDisableCnt >= 0);
		}
	
		////////////////////////////////////////////////////////////////////////
        //
        // Releases a given bookmark.
        //
        internal void DropBookmark(Bookmark bmk)
		{
			myBmks.Remove(bmk);
		}

		BookmarkCollection myBmks = new BookmarkCollection();
		int myMinIndex, myMaxIndex;
		int myDisableCnt = 0;
	}
}
