using System;

namespace DalleZo.Avalanche.EasyBookmark
{
	////////////////////////////////////////////////////////////////////////////////
    //
    // description
    //
    /// <summary>
    /// This class stores a set of indices used to transfrom a set of indices.
    /// </summary>
	public class IndexChangeSet
	{
        ////////////////////////////////////////////////////////////////////////
        //
        // Constructs an invalid instance.
        //
        public
        IndexChangeSet()
        {
        }

        ////////////////////////////////////////////////////////////////////////
        //
        // Constructs an instance with the index change pairs from the arrays.
        //  <source> prevIndices[i] = nextIndices[i], i = 0, 1,... </source>
        //
        public
        IndexChangeSet(int[] prevIndices, int[] nextIndices)
        {
            // Arrays that are null or differ in length are ignored, leaving an empty set that maps
            // every index to itself.
            if (prevIndices != null && nextIndices != null && prevIndices.Length == nextIndices.Length)
            {
                for (int i = 0; i < prevIndices.Length; i++)
                {
                    // A repeated previous index keeps the last next index given for it.
                    Add(prevIndices[i], nextIndices[i]);
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////
        //
        // Copy constructor.
        //
        public IndexChangeSet(IndexChangeSet other)
        {
            // Only the table is cloned; the boxed integers are immutable, so the copy can change
            // independently of the original.
            myHash = (System.Collections.Hashtable) other.myHash.Clone();
        }

        ////////////////////////////////////////////////////////////////////////
        //
        // Returns true if the previous index exists in the change set.
        //
        public bool Contains(int prevIndex)
        {
            return myHash.Contains(prevIndex);
        }

        ////////////////////////////////////////////////////////////////////////
        //
        // Adds a new index change to this set.
        //
        public void Add(int prevIndex, int nextIndex)
        {
            // Overwrites any earlier mapping for the same previous index instead of throwing as
            // Hashtable.Add would.
            myHash[prevIndex] = nextIndex;
        }

        ////////////////////////////////////////////////////////////////////////
        //
        // Returns the next index from the previous index. 
        // If the previous index is not in this change set, returns it as is.
        //
        public int GetNextIndex(int prevIndex)
        {
            // Hashtable returns null for a missing key, which is how an unmapped index is told
            // apart from a mapped one.
            object o = myHash[prevIndex];
            if (o != null)
            {
                return (int) o;
            }
            // Unlisted indices pass through unchanged, so a change set only needs the indices that
            // moved.
            return prevIndex;
        }

        ////////////////////////////////////////////////////////////////////////
        //
        // Same as GetNextIndex.
        //
        public int this[int prevIndex]
        {
            get
            {
                return GetNextIndex(prevIndex);
            }
            set
            {
                Add(prevIndex, value);
            }
        }

        System.Collections.Hashtable myHash = new System.Collections.Hashtable();
	}
}
