using System;
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Groups cells into rows by row index and tracks the lowest and highest row and column seen.
	/// </summary>
	public class  ExtDataRowArrayBuilder
	{
        public void Clear()
        {
            myRowsByIndex.Clear();

            // Restores the empty-state bounds: minima at their type's MaxValue, maxima at 0.
            myMinRowIndex = Int32.MaxValue;
            myMaxRowIndex = 0;

            myMinColIndex = UInt16.MaxValue;
            myMaxColIndex = 0;
        }

        public void Add(int rowIndex, ushort colIndex, String strVal)
        {
            Add(new ExtDataCell_Text(rowIndex, colIndex, strVal));
        }

        public void Add(int rowIndex, ushort colIndex, uint uintVal)
        {
            Add(new ExtDataCell_Number(rowIndex, colIndex, uintVal));
        }

        public void Add(int rowIndex, ushort colIndex, int intVal)
        {
            Add(new ExtDataCell_Number(rowIndex, colIndex, intVal));
        }

        public void Add(int rowIndex, ushort colIndex, double dblVal)
        {
            Add(new ExtDataCell_Number(rowIndex, colIndex, dblVal));
        }

        public void Add(int rowIndex, ushort colIndex, Date dateVal)
        {
            Add(new ExtDataCell_Date(rowIndex, colIndex, dateVal));
        }

        public void Add(int rowIndex, ushort colIndex, TimeSpan timeVal)
        {
            Add(new ExtDataCell_Time(rowIndex, colIndex, timeVal));
        }

        public void Add(IExtDataCell cell)
        {
            // Lookup and insert both use a boxed int key. A Hashtable treats a boxed ushort as a
            // different key, so a ushort key would miss existing rows.
            ExtDataRow row = myRowsByIndex[cell.RowIndex] as ExtDataRow;
            if (row == null)
            {
                row = new ExtDataRow(cell.RowIndex);
                myRowsByIndex.Add(row.RowIndex, row);
            }

            // A second cell for the same row and column throws here, after the row already exists.
            row.Add(cell);

            myMinRowIndex = Math.Min(cell.RowIndex, myMinRowIndex);
            myMaxRowIndex = Math.Max(cell.RowIndex, myMaxRowIndex);

            myMinColIndex = Math.Min(cell.ColIndex, myMinColIndex);
            myMaxColIndex = Math.Max(cell.ColIndex, myMaxColIndex);
        }

        public void AddLine(int rowIndex, string[] strVals)
        {
            for (ushort i = 0; i < strVals.Length; ++i)
                Add(rowIndex, i, strVals[i]);
        }

        public void AddNextLine(string[] strVals)
        {
            // The next row follows the highest row seen, not the row count: rows 0 and 5 make the
            // next one 6. An empty builder starts at 0.
            int rowIndex = myRowsByIndex.Count > 0 ? (myMaxRowIndex + 1) : 0;
            AddLine(rowIndex, strVals);
        }

        /// <summary>
        /// With no cells added, the minima read their type's MaxValue and the maxima 0.
        /// </summary>
        public int MinRowIndex { get { return myMinRowIndex; } }
        public int MaxRowIndex { get { return myMaxRowIndex; } }
        public ushort MinColIndex { get { return myMinColIndex; } }
        public ushort MaxColIndex { get { return myMaxColIndex; } }

        Hashtable myRowsByIndex = new Hashtable();
        int myMinRowIndex = Int32.MaxValue;
        ushort myMinColIndex = UInt16.MaxValue;
        int myMaxRowIndex;
        ushort myMaxColIndex;

        /// <summary>
        /// Returns a new array sorted by row index. Missing row numbers are not filled in.
        /// </summary>
        public ExtDataRow[] GetRows()
        {
            ArrayList sorter = new ArrayList(myRowsByIndex.Values);
            sorter.Sort(ExtDataRow.RowIndexComparer.Instance);

            return sorter.ToArray(typeof(ExtDataRow)) as ExtDataRow[];
        }
    }
}
