/*
 * Collects the cells of one row keyed by column and tracks the lowest and highest column seen.
 * Cells are built lazily into an array sorted by row, then column, and any Add discards that
 * array. ReadAsStringArray places each cell's string at its column position.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	// content and dimensions of data
	public class  ExtDataRow
	{
		public readonly int RowIndex;

        public ExtDataRow(int rowIndex)
		{
            RowIndex = rowIndex;
		}

        internal class RowIndexComparer : IComparer
        {
            public static readonly RowIndexComparer Instance = new RowIndexComparer(); 
            public int Compare(Object x, Object y)
            {
                ExtDataRow v1 = x as ExtDataRow;
                ExtDataRow v2 = y as ExtDataRow;

                // Row indexes are never negative, so their difference cannot overflow.
                return v1.RowIndex - v2.RowIndex;
            }
        }

        internal class CellIndexComparer : IComparer
        {
            public static readonly CellIndexComparer Instance = new CellIndexComparer();
            public int Compare(Object x, Object y)
            {
                IExtDataCell v1 = x as IExtDataCell;
                IExtDataCell v2 = y as IExtDataCell;

                int res = v1.RowIndex - v2.RowIndex;
                // Both ColIndex values are promoted to int, so the difference stays within
                // -65535..65535 and cannot overflow.
                if(res == 0) res = v1.ColIndex - v2.ColIndex;
                return res;
            }
        }

        public void Add(IExtDataCell cell)
        {
            // Hashtable.Add throws for a key already present, so a second cell at the same column
            // is refused.
            myCellsByColIndex.Add(cell.ColIndex, cell);
            // Clearing the cached array makes the next Cells read sort again, so cells added after
            // a read still appear.
            myCells = null;

            myMinColIndex = Math.Min(myMinColIndex, cell.ColIndex);
            myMaxColIndex = Math.Max(myMaxColIndex, cell.ColIndex);
        }

        public int MinColIndex { get { return myMinColIndex; } }
        public int MaxColIndex { get { return myMaxColIndex; } }

        public IExtDataCell[] Cells
		{
			get
			{
                if (myCells == null)
                {
                    ArrayList sorter = new ArrayList(myCellsByColIndex.Values);
                    sorter.Sort(CellIndexComparer.Instance);
                    myCells = sorter.ToArray(typeof(IExtDataCell)) as IExtDataCell[];
                }

                return myCells;
			}
		}

        // array is as long as record with highest colun index
        public string[] ReadAsStringArray()
        {
          IExtDataCell[] cells = Cells;
          // Length is the highest column plus one: cells at columns 2 and 5 give 6 slots, with 0,
          // 1, 3 and 4 left null. The zero-length check makes an empty row return an empty array.
          int colCount = cells.Length > 0 ? myMaxColIndex + 1 : 0;

          string [] res = new string[colCount];

          foreach (IExtDataCell cell in cells)
          {
            res[cell.ColIndex] = cell.ToString();
          }

          return res;
        }

        Hashtable myCellsByColIndex = new Hashtable();
        IExtDataCell[] myCells;
        /// <summary>
        /// Starts at UInt16.MaxValue so the first Add's Math.Min takes that cell's column.
        /// </summary>
        ushort myMinColIndex = UInt16.MaxValue;
        ushort myMaxColIndex;
	}
}
