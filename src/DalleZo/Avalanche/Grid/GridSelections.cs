/*
 * Provides two set-like collections, one of integer indexes and one of cell positions. Add skips
 * values already present, using a linear Contains, so each value appears at most once and
 * insertion order is kept. SortedArray sorts the underlying list in place before copying it, which
 * also changes the order later seen by the indexer. Cell positions sort by row first and then by
 * column, through CellPosition.CompareTo.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.Grid
{
    // -----------------------------------------------------
    // GridControl.GridSelections
    // -----------------------------------------------------

    

    /// <summary>
    /// Collection of integers
    /// </summary>
    public class IndexCollection : System.Collections.CollectionBase
    {
        public void Add(int val)
        {
            // The duplicate check scans the list, so each Add costs time in proportion to Count.
            if (!this.List.Contains(val))
                this.List.Add(val);
        }

        public void Add(IndexCollection addFrom)
        {
            foreach (int val in addFrom)
            {
                this.Add(val);
            }
        }

        public void AddRange(int fromVal, int toVal)
        {
            // The range is inclusive at both ends. If fromVal is greater than toVal, nothing is
            // added.
            for (int val = fromVal; val <= toVal; ++val)
            {
                this.Add(val);
            }
        }

        public void Remove(int val)
        {
            // Removing a value that is not present does nothing.
            this.List.Remove(val);
        }

        public bool Contains(int val)
        {
            return this.List.Contains(val);
        }

        public int this[int index]
        {
            get
            {
                return (int)this.List[index];
            }
        }

        public int[] Array
        {
            get
            {
                // A copy in insertion order, unless SortedArray has already reordered the list.
                int[] result = new int[this.InnerList.Count];
                for (int i = 0; i < this.InnerList.Count; i++)
                {
                    result[i] = (int)this.InnerList[i];
                }
                return result;
            }
        }

        public int[] SortedArray
        {
            get
            {
                int[] result = new int[this.InnerList.Count];
                // This sorts the stored list itself, not just the returned copy.
                this.InnerList.Sort();
                this.InnerList.CopyTo(result);
                return result;
            }
        }
    }

    /// <summary>
    /// Collection of CellPositions
    /// </summary>
    public class CellPositionCollection : System.Collections.CollectionBase
    {
        public void Add(CellPosition val)
        {
            if (!this.List.Contains(val))
                this.List.Add(val);
        }

        public void AddRange(int fromRow, int toRow, int fromCol, int toCol)
        {
            for (int irow = fromRow; irow <= toRow; ++irow)
                for (int icol = fromCol; icol <= toCol; ++icol)
                {
                    // This covers the inclusive rectangle row by row. For example, rows 0..1 and
                    // columns 2..3 add (0,2), (0,3), (1,2), (1,3), skipping any already present.
                    this.Add(new CellPosition(irow, icol));
                }
        }

        public void Remove(CellPosition val)
        {
            this.List.Remove(val);
        }

        public bool Contains(CellPosition val)
        {
            return this.List.Contains(val);
        }

        public CellPosition this[int index]
        {
            get
            {
                return (CellPosition)this.List[index];
            }
        }

        public CellPosition[] SortedArray
        {
            get
            {
                CellPosition[] result = new CellPosition[this.InnerList.Count];
                // The sort orders by RowIndex and then by ColumnIndex, and it also reorders the
                // stored list in place.
                this.InnerList.Sort();
                this.InnerList.CopyTo(result);
                return result;
            }
        }
    }
}
