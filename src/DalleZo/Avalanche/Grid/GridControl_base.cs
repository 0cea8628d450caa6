/*
 * GridControl edits its row and column structure, paints itself, routes repaint requests, holds
 * grid line settings and manages the cell selection. Every structural edit runs between
 * gridStructChangeStart and gridStructChangeEnd. These pairs nest, because batch operations are
 * built from single-item calls that open their own pair. Each edit also reports the affected index
 * span to myRowNtf or myColNtf. Batch operations disable the notifier around their nested calls,
 * re-enable it, and then report the whole span once. Painting goes from OnPaint through a
 * UniGraphics wrapper into drawAll, with an optional GridPaintThrottler. Selection state lives in
 * mySelection and is clamped against the row count, the column count and BlockedColumnCount.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.EasyBookmark;
using DalleZo.Utility;
using System.Collections.Generic;

namespace DalleZo.Avalanche.Grid
{
    /**
     * @brief This is the base Grid class, including proper interface for native and managed GDI drawing.
     */
	public partial class GridControl : System.Windows.Forms.Control
	{
        public GridColumnHeaderCollection Columns
        {
            get
            {
                return myColumns;
            }
        }

        public GridRowHeaderCollection Rows
        {
            get
            {
                return myRows;
            }
        }

        /// <summary>
        /// Clears the contents of rowCnt consecutive rows starting at fromRowIndex, keeping the
        /// rows in place.
        /// </summary>
        public void ClearRows(int fromRowIndex, int rowCnt)
        {
            // Both ends of the span must be existing rows; for fromRowIndex 3 and rowCnt 4, rows 3
            // and 6 are checked.
            Param.check((IsRowValid(fromRowIndex) && IsRowValid(fromRowIndex + rowCnt - 1)));

            gridStructChangeStart();
            // Each ClearRow call may report to myRowNtf on its own; with the notifier disabled,
            // the single Clear call after Enable reports the span instead.
            myRowNtf.Disable();
            for (int i = 0; i < rowCnt; i++)
                ClearRow(fromRowIndex + i);
            myRowNtf.Enable();
            myRowNtf.Clear(fromRowIndex, rowCnt);
            gridStructChangeEnd();
        }

        public void ClearAllRows()
        {
            // An empty grid returns early, so no structure-change bracket or notification is
            // produced.
            if (myRows.Count == 0)
                return;

            gridStructChangeStart();
            myRowNtf.Disable();
            for (int i = 0; i < myRows.Count; i++)
                ClearRow(i);
            myRowNtf.Enable();
            myRowNtf.ClearAll();
            gridStructChangeEnd();
        }

        /// <summary>
        /// Exchanges two rows by overwriting each index with the other's header, then reports one
        /// Swap to the row notifier.
        /// </summary>
        public void SwapRows(int rowIndex1, int rowIndex2)
        {
            Param.check((IsRowValid(rowIndex1) && IsRowValid(rowIndex2)));

            gridStructChangeStart();
            myRowNtf.Disable();

            // Both headers are read before either overwrite, because the first OverwriteRow
            // replaces the header at rowIndex1.
            GridRowHeader tmp1 = myRows[rowIndex1];
            GridRowHeader tmp2 = myRows[rowIndex2];
            OverwriteRow(rowIndex1, tmp2);
            OverwriteRow(rowIndex2, tmp1);

            myRowNtf.Enable();
            myRowNtf.Swap(rowIndex1, rowIndex2);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Moves one row by a signed offset; the rows in between shift by one toward the vacated
        /// index.
        /// </summary>
        public void MoveRow(int rowIndex, int offset)
        {
            // Both the current index and the target index rowIndex + offset must be existing rows.
            Param.check((IsRowValid(rowIndex) && IsRowValid(rowIndex + offset)));

            gridStructChangeStart();
            myRowNtf.Disable();

            GridRowHeader tmp = myRows[rowIndex];
            // Deleting first shifts the later rows up, so inserting at rowIndex + offset leaves
            // the row at exactly that final index; for 6 rows, moving row 1 by +3 deletes it and
            // then reinserts it at index 4.
            DeleteRow(rowIndex);
            InsertRowAt(tmp, rowIndex + offset);

            myRowNtf.Enable();
            myRowNtf.Move(rowIndex, 1, offset);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Converts an absolute destination into the relative offset MoveRow expects; moving from 5
        /// to 2 gives offset -3.
        /// </summary>
        public void MoveRowToLocation(int srcIndex, int dstIndex)
        {
            MoveRow(srcIndex, dstIndex - srcIndex);
        }

        /// <summary>
        /// Moves a contiguous block of rowCnt rows by offset while keeping their order.
        /// </summary>
        public void MoveRows(int fromRowIndex, int rowCnt, int offset)
        {
            // The checks span the whole region the block touches. For fromRowIndex 2, rowCnt 3 and
            // offset +4, rows 2 and 8 are checked. For offset -2, rows 0 and 4 are checked.
            if (offset > 0)
                Param.check((IsRowValid(fromRowIndex) && IsRowValid(fromRowIndex + rowCnt + offset - 1)));
            else
                Param.check((IsRowValid(fromRowIndex + offset) && IsRowValid(fromRowIndex + rowCnt - 1)));

            gridStructChangeStart();
            myRowNtf.Disable();

            // The headers are copied out before DeleteRows removes them from myRows.
            GridRowHeader[] tmpRows = new GridRowHeader[rowCnt];
            for (int i = 0; i < rowCnt; i++)
                tmpRows[i] = myRows[fromRowIndex + i];
            DeleteRows(fromRowIndex, rowCnt);
            // After the block is deleted, inserting at fromRowIndex + offset puts its first row
            // there; with 10 rows, block 2..4 and offset +4 the block ends up at 6..8.
            InsertRowsAt(tmpRows, fromRowIndex + offset);

            myRowNtf.Enable();
            myRowNtf.Move(fromRowIndex, rowCnt, offset);
            gridStructChangeEnd();
        }

        public void MoveRowsToLocation(int fromRowIndex, int rowCnt, int dstIndex)
        {
            int offset = dstIndex - fromRowIndex;
            MoveRows(fromRowIndex, rowCnt, offset);
        }

        /// <summary>
        /// Moves a possibly scattered set of rows by the same offset. It returns false and changes
        /// nothing when the set is empty, the offset is zero, or the outermost row would leave the
        /// grid.
        /// </summary>
        public bool MoveRows(IndexCollection rows, int offset)
        {
            int[] sortedRows = rows.SortedArray;
            int cnt = sortedRows.Length;
            if (cnt == 0 || offset == 0)
                return false;

            gridStructChangeStart();

            // all move operations are checked in advance, so that there is no chance to fail

            bool isValid;
            if (offset > 0)
            {
                // The rows are sorted, so checking only the last one is enough for a positive
                // offset; every other row lands at a smaller index.
                int row1 = sortedRows[cnt - 1];
                isValid = IsRowValid(row1 + offset);
                if (isValid)
                {
                    // Moving from the last row backwards keeps rows already moved out of the way
                    // of rows still to move; rows 2 and 3 moved by +2 end at 4 and 5 in their
                    // original order.
                    for (int i = cnt - 1; i >= 0; i--)
                        MoveRow(sortedRows[i], offset);
                }
            }
            else if (offset < 0)
            {
                int row1 = sortedRows[0];
                isValid = IsRowValid(row1 + offset);
                if (isValid)
                {
                    // With a negative offset the first row is the outermost one, so it is checked
                    // and the moves run front to back for the same reason.
                    for (int i = 0; i < cnt; i++)
                        MoveRow(sortedRows[i], offset);
                }
            }
            else
                isValid = false;

            gridStructChangeEnd();
            return isValid;
        }

        /// <summary>
        /// Moves the selected rows by offset and then rebuilds the selection at their new indices.
        /// </summary>
        public void MoveSelectedRows(int offset, bool fullSelect)
        {
            IndexCollection selRows = GetSelectedRows(fullSelect);
            int n = selRows.Count;
            if (n == 0)
                return;

            // When the move is refused, the selection is rebuilt at the original indices.
            bool isValid = MoveRows(selRows, offset);

            // default is all rows selected and kept selected after the operation
            for (int i = 0; i < n; i++)
            {
                // Each new selection entry keeps the current SelectedColumn; the first entry
                // replaces the selection and the rest are appended.
                CellPosition newCellPos = new CellPosition(selRows[i] + (isValid ? offset : 0), SelectedColumn);
                if (i == 0)
                    mySelection.SelectRow(newCellPos);
                else
                    mySelection.AppendRow(newCellPos);
            }
        }

        /// <summary>
        /// Moves a set of rows, possibly scattered, so that they land as one contiguous block at
        /// dstIndex in ascending index order. Empty placeholder rows are inserted at the target,
        /// and each moved row is swapped with its placeholder. The leftover placeholders are then
        /// deleted. Bookmarks are used throughout because inserts and deletes shift raw indices.
        /// </summary>
        public void MoveRowsToLocation(IndexCollection rows, int dstIndex)
        {
            {
                gridStructChangeStart();

                int[] selrows = rows.SortedArray;

                // remember rows to move as bookmarks
                Bookmark[] rowbms = new Bookmark[rows.Count];
                // Bookmarks are created on the sorted indices, so rowbms[i] pairs the i-th
                // smallest source row with the i-th placeholder; this pairing is what keeps the
                // block in order.
                for (int i = 0; i < rows.Count; i++)
                    rowbms[i] = myRowNtf.CreateBookmark(selrows[i]);

                // insert n rows into the right location; these empty rows will be moved in the next step
                InsertEmptyRowsAt(dstIndex, rows.Count);

                // remember the empty space where the rows are moved to as bookmarks
                Bookmark[] dstbms = new Bookmark[rows.Count];
                // The placeholders occupy dstIndex to dstIndex + Count - 1 at this point. After
                // the swaps, dstbms[i].Index is used as the position of an empty leftover row to
                // delete.
                for (int i = 0; i < rows.Count; i++)
                    dstbms[i] = myRowNtf.CreateBookmark(dstIndex + i);

                // Swap the n rows with the empty n rows; this will preserve the row order
                for (int i = 0; i < rows.Count; i++)
                    SwapRows(rowbms[i].Index, dstbms[i].Index);

                // delete the empty rows left
                for (int i = rows.Count - 1; i >= 0; i--)
                    DeleteRow(dstbms[i].Index);

                // Reselect the moved rows
                for (int i = 0; i < rows.Count; i++)
                {
                    // rowbms[i].Index now gives the moved row's final position; the first one
                    // replaces the selection and the others are added to it.
                    int idx = rowbms[i].Index;
                    if (i == 0)
                        setSelectedRow(idx);
                    else
                        addSelectedRow(idx);
                }

                // delete bookmarks
                for (int i = 0; i < rows.Count; i++)
                {
                    // Every bookmark created above is disposed before the structure-change bracket
                    // closes.
                    rowbms[i].Dispose();
                    dstbms[i].Dispose();
                }

                gridStructChangeEnd();
            }
        }

        /// <summary>
        /// Compares every pair (i, j) with i &lt; j inside the span and swaps them whenever they
        /// are out of order, giving O(n²) comparisons. After pass i, index i holds the extreme
        /// value for the sort direction. The comparer receives GridRowHeader objects from myRows.
        /// </summary>
        private void SortRows_BubbleSort(int fromRowIndex, int rowCnt, IComparer comparer, bool ascending)
        {
            Param.check((IsRowValid(fromRowIndex) && IsRowValid(fromRowIndex + rowCnt - 1)));
            
            gridStructChangeStart();
            int leftBound = fromRowIndex;
            int rightBound = fromRowIndex + rowCnt - 1;
            for (int i = leftBound; i < rightBound; i++)
            {
                for (int j = i + 1; j <= rightBound; j++)
                {
                    int unit = comparer.Compare(myRows[i], myRows[j]);
                    // For an ascending sort, a positive Compare result means row i sorts after row
                    // j; for a descending sort, a negative result does.
                    bool isWrong = (ascending && unit > 0) || (!ascending && unit < 0);
                    if (isWrong)
                        SwapRows(i, j);
                }
            }
            gridStructChangeEnd();
        }

        /// <summary>
        /// Binary search over rows fromRowIndex to fromRowIndex + rowCnt - 1, which must already be
        /// sorted. It returns the index at which toInsert belongs. lowerBound is the first row
        /// still in play, and upperBound counts how many rows remain.
        /// </summary>
        private int findSortedInsertionIndex(int fromRowIndex, int rowCnt, IComparer comparer, object toInsert, bool ascending)
        {
            int lowerBound = fromRowIndex;
            int upperBound = rowCnt;

            while (true)
            {
                if (upperBound < 0)
                    return lowerBound;
                if (upperBound == 0)
                    return lowerBound;
                // The midpoint is taken within the remaining count; with 3 rows left starting at
                // lowerBound 0, midIndex is 1 and row 1 is compared.
                int midIndex = upperBound >> 1;
                int midRow = lowerBound + midIndex;

                int unit = comparer.Compare(toInsert, myRows[midRow]);
                // An equal row ends the search at once, so the new row goes in front of that equal
                // row.
                if (unit == 0)
                    return midRow;
                bool goRight = unit > 0;
                // relation is true when toInsert belongs after the middle row: a positive compare
                // for an ascending sort, or a negative compare for a descending one.
                bool relation = (ascending && goRight) || (!ascending && !goRight);
                if (relation)
                {
                    lowerBound = midRow + 1;
                    // The search continues right of midRow. The rows left are the old count minus
                    // the midIndex rows before midRow and minus midRow itself.
                    upperBound = upperBound - midIndex - 1;
                }
                else
                    upperBound = midIndex;
            }
        }

        /// <summary>
        /// Insertion sort on the span. Rows fromRowIndex up to i2 - 1 are kept sorted, and row i2
        /// is placed among them by binary search and MoveRowToLocation. Example with prefix values
        /// 1, 3, 5, inserting 4 in ascending order: row 1 compares greater, row 2 compares smaller,
        /// so the index is 2 and MoveRow(3, -1) runs. Fewer than two rows are already sorted.
        /// </summary>
        private void SortRows_SortedInsertions(int fromRowIndex, int rowCnt, IComparer comparer, bool ascending)
        {
            if (rowCnt < 2)
                return;

            // i1 is the length of the sorted prefix, and i2 = fromRowIndex + i1 is the row being
            // inserted.
            int i2 = fromRowIndex + 1;
            for (int i1 = 1; i1 < rowCnt; i1++)
            {
                // Find row i2's index where it should be inserted into the first part of the array
                // (e.g. the first part is 12 elements, then sort the 13th element in) 
                int idx2 = findSortedInsertionIndex(fromRowIndex, i1, comparer, myRows[i2], ascending);
                // The search returns i2 itself when the row already belongs at the end of the
                // prefix, and then no move is made.
                if (idx2 != i2)
                    MoveRowToLocation(i2, idx2);

                // the next row
                i2++;
            }
        }

        /// <summary>
        /// SortRows delegates to the insertion-sort variant.
        /// </summary>
        public void SortRows(int fromRowIndex, int rowCnt, IComparer comparer, bool ascending)
        {
            SortRows_SortedInsertions(fromRowIndex, rowCnt, comparer, ascending);
        }

        /// <summary>
        /// Appending is insertion at index myColumns.Count.
        /// </summary>
        public void AppendColumn(GridColumnHeader colHdr)
        {
            InsertColumnAt(colHdr, myColumns.Count);
        }

        public void AppendColumns(GridColumnHeader[] colHdrs)
        {
            InsertColumnsAt(colHdrs, myColumns.Count);
        }

        public void AppendEmptyColumn()
        {
            InsertEmptyColumnAt(myColumns.Count);
        }

        public void AppendEmptyColumns(int colCnt)
        {
            InsertEmptyColumnsAt(myColumns.Count, colCnt);
        }

        /// <summary>
        /// Inserts one header at colIndex. An index past the end is padded with empty columns
        /// first; with 3 columns and colIndex 5, empty columns 3 and 4 are added, then the header
        /// goes in at 5.
        /// </summary>
        public void InsertColumnAt(GridColumnHeader colHdr, int colIndex)
        {
            Param.check((0 <= colIndex));

            gridStructChangeStart();
            // insert empty columns if colIndex is beyond the current number of columns
            if (colIndex > myColumns.Count)
                AppendEmptyColumns(colIndex - myColumns.Count);

            // This reports Insert(colIndex, 1) to myColNtf. When a batch caller has disabled the
            // notifier, the caller reports the span itself.
            myColumns.AddAt(colIndex, colHdr);
            myColNtf.Insert(colIndex, 1);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Replaces the header at colIndex by deleting and reinserting at the same index, then
        /// reports the column as cleared in addition to the Delete and Insert reports from the
        /// nested calls.
        /// </summary>
        public void OverwriteColumn(int colIndex, GridColumnHeader colHdr)
        {
            Param.check(IsColumnValid(colIndex));

            gridStructChangeStart();
            DeleteColumn(colIndex);
            InsertColumnAt(colHdr, colIndex);
            myColNtf.Clear(colIndex, 1);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Exchanges two columns through two overwrites. Both headers are read first because the
        /// first overwrite replaces the header at colIndex1.
        /// </summary>
        public void SwapColumns(int colIndex1, int colIndex2)
        {
            Param.check((IsColumnValid(colIndex1) && IsColumnValid(colIndex2)));

            gridStructChangeStart();
            GridColumnHeader tmp1 = myColumns[colIndex1];
            GridColumnHeader tmp2 = myColumns[colIndex2];
            OverwriteColumn(colIndex1, tmp2);
            OverwriteColumn(colIndex2, tmp1);
            myColNtf.Swap(colIndex1, colIndex2);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Moves one column by a signed offset, deleting it and reinserting it at colIndex +
        /// offset, the same way as MoveRow.
        /// </summary>
        public void MoveColumn(int colIndex, int offset)
        {
            Param.check((IsColumnValid(colIndex) && IsColumnValid(colIndex + offset)));

            gridStructChangeStart();
            myColNtf.Disable();

            GridColumnHeader tmp = myColumns[colIndex];
            DeleteColumn(colIndex);
            InsertColumnAt(tmp, colIndex + offset);

            myColNtf.Enable();
            myColNtf.Move(colIndex, 1, offset);
            gridStructChangeEnd();
        }

        /// <summary>
        /// The range checks cover the whole span that the block touches, as in MoveRows.
        /// </summary>
        public void MoveColumns(int fromColIndex, int colCnt, int offset)
        {
            if (offset > 0)
                Param.check((IsColumnValid(fromColIndex) && IsColumnValid(fromColIndex + colCnt + offset - 1)));
            else
                Param.check((IsColumnValid(fromColIndex + offset) && IsColumnValid(fromColIndex + colCnt - 1)));

            gridStructChangeStart();
            myColNtf.Disable();

            // Headers are copied before DeleteColumns removes them, and then they are reinserted
            // as a block at fromColIndex + offset.
            GridColumnHeader[] tmpCols = new GridColumnHeader[colCnt];
            for (int i = 0; i < colCnt; i++)
                tmpCols[i] = myColumns[fromColIndex + i];
            DeleteColumns(fromColIndex, colCnt);
            InsertColumnsAt(tmpCols, fromColIndex + offset);

            myColNtf.Enable();
            myColNtf.Move(fromColIndex, colCnt, offset);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Moves a set of columns by the same offset with the same ordering rules as the row
        /// version. It returns false when the set is empty, the offset is zero, or the outermost
        /// column fails the check.
        /// </summary>
        public bool MoveColumns(IndexCollection cols, int offset)
        {
            int[] sortedCols = cols.SortedArray;
            int cnt = sortedCols.Length;
            if (cnt == 0 || offset == 0)
                return false;

            gridStructChangeStart();

            // all move operations are checked in advance, so that there is no chance to fail

            bool isValid;
            if (offset > 0)
            {
                int row1 = sortedCols[cnt - 1];
                isValid = IsColumnValid(row1 + offset);
                if (isValid)
                {
                    for (int i = cnt - 1; i >= 0; i--)
                        MoveColumn(sortedCols[i], offset);
                }
            }
            else if (offset < 0)
            {
                int row1 = sortedCols[0];
                // For a negative offset, the leftmost selected column may not end up before the
                // index returned by firstScrollableColumnIndex(). This is a stricter bound than
                // IsColumnValid.
                isValid = row1 + offset >= firstScrollableColumnIndex();
                if (isValid)
                {
                    for (int i = 0; i < cnt; i++)
                        MoveColumn(sortedCols[i], offset);
                }
            }
            else
                isValid = false;

            gridStructChangeEnd();
            return isValid;
        }

        /// <summary>
        /// Moves the fully selected columns and reselects them at their new indices. If the move
        /// was refused, they are reselected in place, keeping the current SelectedRow.
        /// </summary>
        public void MoveSelectedColumns(int offset)
        {
            IndexCollection selCols = GetSelectedColumns(true);
            int n = selCols.Count;
            if (n == 0)
                return;

            bool isValid = MoveColumns(selCols, offset);

            // default is all columns selected and kept selected after the operation
            for (int i = 0; i < n; i++)
            {
                CellPosition newCellPos = new CellPosition(SelectedRow, selCols[i] + (isValid ? offset : 0));
                if (i == 0)
                    mySelection.SelectColumn(newCellPos);
                else
                    mySelection.AppendColumn(newCellPos);
            }
        }

        /// <summary>
        /// Inserts the headers in array order at consecutive indices starting at colIndex. Because
        /// InsertColumnAt pads, a colIndex past the end is also accepted.
        /// </summary>
        public void InsertColumnsAt(GridColumnHeader[] colHdrs, int colIndex)
        {
            Param.check((0 <= colIndex));

            gridStructChangeStart();
            myColNtf.Disable();

            for (int i = 0; i < colHdrs.Length; i++)
                InsertColumnAt(colHdrs[i], colIndex + i);

            myColNtf.Enable();
            myColNtf.Insert(colIndex, colHdrs.Length);
            gridStructChangeEnd();
        }

        public void InsertEmptyColumnAt(int colIndex)
        {
            Param.check((0 <= colIndex));

            // A new default GridColumnHeader is created for each empty column.
            GridColumnHeader colHdr = new GridColumnHeader();
            InsertColumnAt(colHdr, colIndex);
        }

        /// <summary>
        /// Inserts colCnt empty columns one at a time, then reports the whole span once after
        /// re-enabling the notifier.
        /// </summary>
        public void InsertEmptyColumnsAt(int fromColIndex, int colCnt)
        {
            Param.check((0 <= fromColIndex));

            gridStructChangeStart();
            myColNtf.Disable();

            for (int i = 0; i < colCnt; i++)
                InsertEmptyColumnAt(fromColIndex + i);

            myColNtf.Enable();
            myColNtf.Insert(fromColIndex, colCnt);
            gridStructChangeEnd();
        }

        public void DeleteColumn(int colIndex)
        {
            Param.check(IsColumnValid(colIndex));

            gridStructChangeStart();
            myColumns.RemoveAt(colIndex);
            myColNtf.Delete(colIndex, 1);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Deletes colCnt columns starting at fromColIndex after checking that both ends of the
        /// span exist.
        /// </summary>
        public void DeleteColumns(int fromColIndex, int colCnt)
        {
            Param.check((IsColumnValid(fromColIndex) && IsColumnValid(fromColIndex + colCnt - 1)));

            gridStructChangeStart();
            myColNtf.Disable();

            // The index stays at fromColIndex because each removal shifts later columns left;
            // deleting 2 from index 1 of A, B, C, D removes B, then C.
            for (int i = 0; i < colCnt; i++)
                DeleteColumn(fromColIndex);

            myColNtf.Enable();
            myColNtf.Delete(fromColIndex, colCnt);
            gridStructChangeEnd();
        }

        /// <summary>
        /// Clears the whole collection in one step and reports DeleteAll rather than per-column
        /// deletes.
        /// </summary>
        public void DeleteAllColumns()
        {
            gridStructChangeStart();
            myColumns.Clear();
            myColNtf.DeleteAll();
            gridStructChangeEnd();
        }

        /// <summary>
        /// Clears the header's content through its clear method while the column keeps its index.
        /// </summary>
        public void ClearColumn(int colIndex)
        {
            Param.check(IsColumnValid(colIndex));
            gridStructChangeStart();
            myColumns[colIndex].clear();
            myColNtf.Clear(colIndex, 1);
            gridStructChangeEnd();
        }

        public void ClearColumns(int fromColIndex, int colCnt)
        {
            Param.check((IsColumnValid(fromColIndex) && IsColumnValid(fromColIndex + colCnt - 1)));
            gridStructChangeStart();
            myColNtf.Disable();
            for (int i = 0; i < colCnt; i++)
                ClearColumn(fromColIndex + i);
            myColNtf.Enable();
            myColNtf.Clear(fromColIndex, colCnt);
            gridStructChangeEnd();
        }

        public void ClearAllColumns()
        {
            if (myColumns.Count == 0)
                return;

            gridStructChangeStart();
            myColNtf.Disable();
            // ClearColumns brackets and disables the notifier again inside this call, so the
            // nesting is two levels deep before the final ClearAll report.
            ClearColumns(0, myColumns.Count);
            myColNtf.Enable();
            myColNtf.ClearAll();
            gridStructChangeEnd();
        }

        /// <summary>
        /// With a throttler the request is passed to it; otherwise the whole control is invalidated
        /// at once.
        /// </summary>
        public void InvalidateAll()
        {
            if (myPaintThrottler != null)
                myPaintThrottler.InvalidateAll();
            else
                Invalidate();
        }

        public void InvalidateHeaderRow()
        {
            if (myPaintThrottler != null)
                myPaintThrottler.InvalidateHeaderRow();
            else
                Invalidate(getHeaderRect());
        }

        /// <summary>
        /// Without a throttler, only a visible row's rectangle is invalidated, and rows outside the
        /// visible area are skipped. With a throttler, the row index is handed over unchanged.
        /// </summary>
        public void InvalidateRow(int rowIndex)
        {
            Param.check(IsRowValid(rowIndex));

            if (myPaintThrottler != null)
                myPaintThrottler.InvalidateRow(rowIndex);
            else
            {
                if (!IsRowVisible(rowIndex))
                    return;
                Invalidate(getRowRect(rowIndex));
            }
        }

        public void InvalidateRowHdrCell(int rowIndex)
        {
            Param.check(IsRowValid(rowIndex));

            if (myPaintThrottler != null)
                myPaintThrottler.InvalidateRowHeaderCell(rowIndex);
            else
            {
                if (!IsRowVisible(rowIndex))
                    return;
                Invalidate(getRowHeaderCellRect(rowIndex));
            }
        }

        public void InvalidateColumn(int colIndex)
        {
            Param.check(IsColumnValid(colIndex));

            if (myPaintThrottler != null)
                myPaintThrottler.InvalidateColumn(colIndex, false);
            else
            {
                if (!IsColumnVisible(colIndex))
                    return;
                Invalidate(getColumnRect(colIndex));
            }
        }

        public void InvalidateCell(int rowIndex, int colIndex)
        {
            Param.check(IsCellValid(rowIndex, colIndex));

            if (myPaintThrottler != null)
                myPaintThrottler.InvalidateCell(rowIndex, colIndex);
            else
            {
                if (!IsCellVisible(rowIndex, colIndex))
                    return;
                Invalidate(getCellRect(rowIndex, colIndex));
            }
        }

        /// <summary>
        /// Blocking and unblocking only take effect through the throttler; when
        /// PaintThrottlePeriodMs is 0 they do nothing.
        /// </summary>
        public void BlockInvalidations()
        {
            if (myPaintThrottler != null)
                myPaintThrottler.BlockInvalidations();
        }

        public void UnblockInvalidations()
        {
            if (myPaintThrottler != null)
                myPaintThrottler.UnblockInvalidations();
        }

        /// <summary>
        /// Nothing happens unless updateNow is true. With a throttler, the pending invalidations
        /// are flushed. Without one, Control.Update paints the invalid region straight away.
        /// </summary>
        public void FlushInvalidations(bool updateNow)
        {
            if (updateNow)
            {
                if (myPaintThrottler != null)
                    myPaintThrottler.Flush();
                else
                    Update();
            }
        }

        /// <summary>
        /// Applies both flags only when at least one has changed. GDI mode sets the Opaque style,
        /// so WinForms does not paint the background first. WinForms double buffering is turned off
        /// only when GDI drawing also does its own double buffering. For useGdi true with
        /// useGdiDoubleBuffer false, the result is Opaque on and DoubleBuffer on.
        /// </summary>
        private void SetGdiOptions(bool useGdi, bool useGdiDoubleBuffer)
        {
            if (myUseGdi != useGdi || myUseGdiDoubleBuffer != useGdiDoubleBuffer)
            {
                myUseGdi = useGdi;
                myUseGdiDoubleBuffer = useGdiDoubleBuffer;

                if (myUseGdi)
                    SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);
                else
                    SetStyle(System.Windows.Forms.ControlStyles.Opaque, false);

                if (myUseGdi && myUseGdiDoubleBuffer)
                    SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, false);
                else
                    SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
            }
        }

        /// <summary>
        /// A period of 0 or less means no throttler, and invalidations go directly to
        /// Control.Invalidate. A positive period replaces any existing throttler with a new one
        /// built for that period. Setting the current value again is a no-op.
        /// </summary>
        private void SetPaintThrottler(int periodMs)
        {
            // force periodMs to >= 0
            if (periodMs < 0)
                periodMs = 0;

            if (periodMs == myPaintThrottlePeriodMs)
                return;

            myPaintThrottlePeriodMs = periodMs;

            // reset existing paint throttler, if present
            if (myPaintThrottler != null)
            {
                // The old throttler is disposed before it is dropped, even when the new period is
                // also positive.
                myPaintThrottler.Dispose();
                myPaintThrottler = null;
            }

            // create new paint throttler, if periodMs > 0
            if (myPaintThrottlePeriodMs > 0)
                myPaintThrottler = new GridPaintThrottler(this, myPaintThrottlePeriodMs);
        }

        public bool UseGdi
        {
            set
            {
                // Each setter passes the other flag's current value, so the two flags can be
                // changed independently.
                SetGdiOptions(value, myUseGdiDoubleBuffer);
            }

            get
            {
                return myUseGdi;
            }
        }

        public bool UseGdiDoubleBuffer
        {
            set
            {
                SetGdiOptions(myUseGdi, value);
            }

            get
            {
                return myUseGdiDoubleBuffer;
            }
        }

        public int PaintThrottlePeriodMs
        {
            set
            {
                SetPaintThrottler(value);
            }

            get
            {
                return myPaintThrottlePeriodMs;
            }
        }

        /// <summary>
        /// All painting runs through _OnPaint, which calls base.OnPaint at the end so that Paint
        /// handlers still run.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            _OnPaint(pe);
        }

        private void _OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            // In the designer, grid drawing is skipped entirely.
            if (!DesignMode)
            {
                // nothing to do when the clip region is empty
                if (!pe.ClipRectangle.IsEmpty)
                {
                    // UniGraphics wraps the Graphics that WinForms supplies. BeginPaint receives
                    // the clip rectangle and the two GDI flags, and drawAll draws only what falls
                    // in that rectangle.
                    using (UniGraphics uniGraphics = new UniGraphics(pe.Graphics))
                    {
                        try
                        {
                            uniGraphics.BeginPaint(pe.ClipRectangle, myUseGdi, myUseGdiDoubleBuffer);
                            drawAll(uniGraphics, pe.ClipRectangle);
                            uniGraphics.EndPaint();
                        }

                        catch (Exception err)
                        {
                            // Drawing exceptions are written to the trace and swallowed; EndPaint
                            // is not reached in that case, and the using block still disposes the
                            // wrapper.
                            Trace.WriteLine("IGNORING EXCEPTION in GridControl::drawAll: " + err.Message);
                            Trace.WriteLine(err.StackTrace);

                            // A full repaint is requested after a failed draw, so the control
                            // draws again on a later paint.
                            InvalidateAll();
                        }
                    }
                }
            }
            base.OnPaint(pe);
        }

        public void DirectDraw(System.Drawing.Region region)
        {
            _DirectDraw(region);
        }

        /// <summary>
        /// Draws the given region at once, outside a paint message, on a UniGraphics created from
        /// the control itself. drawAll receives the region's bounds rounded to whole pixels.
        /// </summary>
        private void _DirectDraw(System.Drawing.Region region)
        {
            UniGraphics uniGraphics = new UniGraphics(this);
            System.Drawing.Rectangle repaintRect = System.Drawing.Rectangle.Round(region.GetBounds(uniGraphics.Graphics));

            uniGraphics.BeginPaint(region, myUseGdi, myUseGdiDoubleBuffer);
            drawAll(uniGraphics, repaintRect);
            uniGraphics.EndPaint();
            uniGraphics.Dispose();
        }

        #region scroll bars

        protected System.Windows.Forms.HScrollBar HScrollBar
        {
            get
            {
                return myHScrollBar;
            }
        }

        protected System.Windows.Forms.VScrollBar VScrollBar
        {
            get
            {
                return myVScrollBar;
            }
        }

        #endregion
        #region Grid paint methods

        /// <summary>
        /// Builds the header, default and alternate cell kits, then derives the row header kit from
        /// the header kit. The header kit must exist before InitRowHeaderCellKit clones it.
        /// </summary>
        private void InitCellDrawKit()
        {
            myHeaderCellKit = CellKitPair.CreateHeaderCellKitPair();
            myDefaultCellKit = CellKitPair.CreateDefault();
            myAltCellKit = CellKitPair.CreateDefault();
  
            InitRowHeaderCellKit();
        }

        /// <summary>
        /// Initialize row header cell kit, but is restricted to non-data changes (eg, height of font)
        /// propeties (such as height or visibility of the header)
        /// </summary>
        private void InitRowHeaderCellKit()
        {
            // Once a row header kit exists, a hidden row header only sets its width to 0 and keeps
            // the old kit. The first call always builds the kit.
            if (myRowHeaderCellKit != null && !RowHeaderVisible)
            {
                myRowHeaderWidth = 0;
                return;
            }

            if (myRowHeaderCellKit != null)
                myRowHeaderCellKit.Dispose();
            // The previous kit is disposed, and a clone of the header kit is resized so its font
            // fits the computed row header height.
            myRowHeaderCellKit = myHeaderCellKit.Clone();

            using (UniGraphics uniGraphics = new UniGraphics(this))
            {
                System.Drawing.Size desSize = calcRowHeaderSize(uniGraphics);
                myRowHeaderCellKit.FontResizeRatio = myRowHeaderCellKit.CalcFitHeightFontResizeRatio(uniGraphics, desSize.Height);

                setRowHeaderWidth(uniGraphics);
            }
        }

        /// <summary>
        /// Scales the row header font so that the number Rows.Count + 1 fits within the current row
        /// header width and the computed height. With 99 rows, the text "100" is measured.
        /// </summary>
        private void FitRowHeaderCellKit()
        {
            using (UniGraphics uniGraphics = new UniGraphics(this))
            {
                System.Drawing.Size size = calcRowHeaderSize(uniGraphics);
                size.Width = myRowHeaderWidth;

                float resize = myRowHeaderCellKit.CalcFitFontResizeRatio(uniGraphics, (myRows.Count + 1).ToString(), size);
                myRowHeaderCellKit.FontResizeRatio = resize;
            }
        }

        /// <summary>
        /// adjust header cells font setting to match with ordinary cells
        /// </summary>
        private void AdjustHeaderCellFont()
        {
            if (myHeaderCellKit != null && myDefaultCellKit != null
                && myHeaderCellKit.Normal != null && myDefaultCellKit.Normal != null
                && myHeaderCellKit.Normal.Font != null && myDefaultCellKit.Normal.Font != null )
            {
                // The header font is replaced only when the two fonts differ; all six null checks
                // above must pass first.
                bool isFontAligned = myHeaderCellKit.Normal.Font.Equals(myDefaultCellKit.Normal.Font);
                if (!isFontAligned)
                {
                    myHeaderCellKit.Font = myDefaultCellKit.Normal.Font;
                    HeaderHeight = 0; // auto calculate
                }
            }
        }

        #endregion
        #region HGridLines handler

        [System.ComponentModel.Category("Grid lines"),
         System.ComponentModel.Description("Horizontal grid lines width")]
        public int HGridLinesWidth
        {
            set
            {
                // Negative widths are rejected; zero is accepted.
                Param.check(0 <= value);
                myHGridLinesWidth = value;
            }

            get
            {
                return myHGridLinesWidth;
            }
        }

        [System.ComponentModel.Category("Grid lines"),
         System.ComponentModel.Description("Horizontal grid lines color")]
        public System.Drawing.Color HGridLinesColor
        {
            set
            {
                myHGridLinesColor = value;
            }

            get
            {
                return myHGridLinesColor;
            }
        }

        #endregion
        #region VGridLines handler

        [System.ComponentModel.Category("Grid lines"),
         System.ComponentModel.Description("Vertical grid lines width")]
        public int VGridLinesWidth
        {
            set
            {
                Param.check(0 <= value);
                myVGridLinesWidth = value;
            }

            get
            {
                return myVGridLinesWidth;
            }
        }

        [System.ComponentModel.Category("Grid lines"),
         System.ComponentModel.Description("Vertical grid lines color")]
        public System.Drawing.Color VGridLinesColor
        {
            set
            {
                myVGridLinesColor = value;
            }

            get
            {
                return myVGridLinesColor;
            }
        }

        #endregion
        #region selection, event handlers

        public event GenericGridEventHandler SelectionChangedEvent;

        /// <summary>
        /// Handlers are invoked with this control as the only argument; when there are no
        /// subscribers, nothing happens.
        /// </summary>
        protected virtual void fireSelectionChangedEvent()
        {
            if (SelectionChangedEvent != null)
                SelectionChangedEvent(this);
        }

        public event GenericGridEventHandler SelectionResizedEvent;

        protected virtual void fireSelectionResizedEvent()
        {
            if (SelectionResizedEvent != null)
                SelectionResizedEvent(this);
        }
        #endregion
        #region selection, public methods

        public bool IsMultiSelection
        {
            get
            {
                return mySelection.IsMultiSelection;
            }
        }

        /// <summary>
        /// Sets/gets whether multi-selection is allowed or not. 
        /// </summary>
        public bool MultiSelect
        {
            get
            {
                return mySelection.MultiSelect;
            }

            set
            {

                mySelection.MultiSelect = value;
            }
        }

        /// <summary>
        /// Sets/gets the selected cell directly
        /// </summary>
        [Browsable(false)]
        public CellPosition SelectedCell
        {
            get
            {
                return mySelection.SelectedCell;
            }

            // Setting the cell goes through setSelectedCell rather than writing mySelection
            // directly.
            set
            {
                setSelectedCell(value.RowIndex, value.ColumnIndex);
            }
        }

        /// <summary>
        /// Sets/gets the row index of the selected cell
        /// </summary>
        public int SelectedRow
        {
            get
            {
                return mySelection.SelectedCell.RowIndex;
            }

            set
            {
                // Changing only the row keeps the current column, and changing only the column
                // keeps the current row.
                setSelectedCell(value, SelectedColumn);
            }
        }

        /// <summary>
        /// Sets/gets the column index of the selected cell
        /// </summary>
        public int SelectedColumn
        {
            get
            {
                return mySelection.SelectedCell.ColumnIndex;
            }

            set
            {
                setSelectedCell(SelectedRow, value);
            }
        }

        /// <summary>
        /// Gets the collection of selected row indexes
        /// </summary>
        public IndexCollection GetSelectedRows(bool fullSelect)
        {
            return mySelection.GetSelectedRows(fullSelect);
        }

        /// <summary>
        /// Gets the collection of selected column indexes
        /// </summary>
        public IndexCollection GetSelectedColumns(bool fullSelect)
        {
            return mySelection.GetSelectedColumns(fullSelect);
        }

        /// <summary>
        /// Gets the collection of selected cells
        /// </summary>
        public CellPositionCollection GetSelectedCells()
        {
            return mySelection.GetSelectedCells();
        }

        /// <summary>
        /// Gets whether specified row is selected
        /// </summary>
        public bool IsRowSelected(int rowIndex, bool fullSelect)
        {
            return mySelection.IsRowSelected(rowIndex, fullSelect);
        }

        /// <summary>
        /// Gets whether specified column is selected
        /// </summary>
        public bool IsColumnSelected(int colIndex, bool fullSelect)
        {
            return mySelection.IsColumnSelected(colIndex, fullSelect);
        }

        /// <summary>
        /// Gets whether specified cell is selected
        /// </summary>
        public bool IsCellSelected(CellPosition cellPosition)
        {
            return mySelection.IsCellSelected(cellPosition);
        }

        /// <summary>
        /// Causes the control to select all cells.
        /// </summary>
        public void SelectAll()
        {
            // Selects every cell, raises SelectionResizedEvent and repaints the whole control.
            mySelection.SelectAll();
            fireSelectionResizedEvent();
            Invalidate();
        }

        /// <summary>
        /// Removes all cell, column, and row selections.
        /// </summary>
        public void ClearSelection()
        {
            // Reinitializes the selection over the full grid without keeping the current
            // selection, then repaints.
            initSelection(false);
            Invalidate();
        }

        /// <summary>
        /// Causes the control to select a range of rows
        /// </summary>
        public void SelectRowRange(int firstRow, int count)
        {
            // The range starts at column 0 of firstRow and is extended down by count - 1 rows;
            // count 3 covers firstRow to firstRow + 2.
            mySelection.SelectRow(new CellPosition(firstRow, 0));
            if (count > 1)
                mySelection.ResizeDown(count - 1);
            fireSelectionResizedEvent();
        }

        /// <summary>
        /// Gets/sets the width (num of columns) of leftmost cells that will not be selected by default
        /// </summary>
        public int BlockedColumnCount
        {
            get
            {
                return myBlockedColumnCount;
            }

            set
            {
                // The selected cell is clamped again only when the value actually changes.
                if (myBlockedColumnCount != value)
                {
                    myBlockedColumnCount = value;
                    normalizeSelectedCell();
                }
            }
        }

        #endregion
        # region selection, private methods

        /// <summary>
        /// Sets the selectable range to the whole grid, from (0, 0) to (Rows.Count - 1,
        /// Columns.Count - 1). An uninitialized selection starts at row 0 in the first unblocked
        /// column. With 5 columns and 2 blocked, that is (0, 2); with 5 blocked, it falls back to
        /// (0, 0).
        /// </summary>
        private void initSelection(bool keepCurrentSelection)
        {
            mySelection.SetRange(new CellPosition(0, 0), new CellPosition(myRows.Count - 1, myColumns.Count - 1),
                                keepCurrentSelection);
            if (!mySelection.IsInitialized)
            {
                if (myBlockedColumnCount < myColumns.Count)
                    mySelection.SelectedCell = new CellPosition(0, myBlockedColumnCount);
                else
                    mySelection.SelectedCell = new CellPosition(0, 0);
            }
        }

        /// <summary>
        /// Skips initialization while the grid has no rows or no columns, so the range is never set
        /// with a -1 end.
        /// </summary>
        private void reinitSelection(bool keepCurrentSelection)
        {
            if (myRows.Count > 0 && myColumns.Count > 0)
                initSelection(keepCurrentSelection);
        }

        private bool isSelectedCell(int rowIndex, int colIndex)
        {
            return mySelection.IsCellSelected(new CellPosition(rowIndex, colIndex));
        }

        /// <summary>
        /// With a multi-selection, a row counts as selected when its cell in the first visible
        /// column is selected; otherwise the row selection is tested with fullSelect false.
        /// </summary>
        private bool isSelectedRow(int rowIndex)
        {
            if (mySelection.IsMultiSelection)
                return mySelection.IsCellSelected(new CellPosition(rowIndex, firstVisibleColumnIndex()));
            else
                return mySelection.IsRowSelected(rowIndex, false);
        }

        /// <summary>
        /// Clamps the position to the grid, applying Min before Max. With 10 rows, 6 columns and 2
        /// blocked columns, the cell (15, 0) becomes (9, 2). The blocked count wins over the column
        /// count when it is larger, and a grid with no rows gives row 0.
        /// </summary>
        private CellPosition normalizeCell(CellPosition cellPosition)
        {
            cellPosition.ColumnIndex = Math.Min(cellPosition.ColumnIndex, myColumns.Count - 1);
            cellPosition.ColumnIndex = Math.Max(cellPosition.ColumnIndex, myBlockedColumnCount);
            cellPosition.RowIndex = Math.Min(cellPosition.RowIndex, myRows.Count - 1);
            cellPosition.RowIndex = Math.Max(cellPosition.RowIndex, 0);

            return cellPosition;
        }

        private void normalizeSelectedCell()
        {
            // Starts from the current selected cell and clamps it.
            CellPosition cellPosition = new CellPosition(mySelection.SelectedCell.RowIndex, mySelection.SelectedCell.ColumnIndex);
            cellPosition.ColumnIndex = Math.Min(cellPosition.ColumnIndex, myColumns.Count - 1);
            cellPosition.ColumnIndex = Math.Max(cellPosition.ColumnIndex, myBlockedColumnCount);
            cellPosition.RowIndex = Math.Min(cellPosition.RowIndex, myRows.Count - 1);
            cellPosition.RowIndex = Math.Max(cellPosition.RowIndex, 0);
            // The clamped cell is stored only if it is a valid cell, so a result past the last
            // column is discarded. Afterwards, if the cell lies before the first scrollable column
            // and the horizontal scroll bar value is beyond that index, the scroll bar is set back
            // to it.
            if (IsCellValid(cellPosition.RowIndex, cellPosition.ColumnIndex))
                mySelection.SelectedCell = cellPosition;

            // move to the selected cell
            if (cellPosition.ColumnIndex < firstScrollableColumnIndex() && myHScrollBar.Value > firstScrollableColumnIndex())
                myHScrollBar.Value = firstScrollableColumnIndex();
        }

        #endregion
	}
}
