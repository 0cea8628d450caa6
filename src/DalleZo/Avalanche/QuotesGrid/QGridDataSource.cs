/*
 * Stores a sparse grid of cell sources as rows keyed by row index, each row a QGridDataRow, and
 * keeps the grid-wide lowest and highest occupied columns in step with its rows. Cells placed
 * through the indexers get their row and column set and, if they have no parent yet, are attached
 * to this source and initialized. The same attaching runs after deserialization. Removing the last
 * cell of a row through the cell indexer drops the row. The class also validates record
 * expressions against the kit, opens symbol search dialogs, raises DataChangedEvent, and holds
 * reference counts for undo between IncrementRefCounts and DecrementRefCounts.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.QuotesGrid;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.ExpressionFunctions;


namespace DalleZo.Avalanche.QuotesGrid
{
    public class QGridDataSource : IDisposable, DalleZo.Utility.Undo.DomObject
	{
        public event DataChanged DataChangedEvent;

        /// <summary>
        /// Maps row index to QGridDataRow, sorted so that the first and last keys give the row
        /// range.
        /// </summary>
        SortedList myRows = new SortedList();
        string myExpressionError = "";
        int myExpressionErrorColumn = 0;

        /// <summary>
        /// Grid-wide column bounds. With no rows they are 0 and MAX_CELLS_X - 1, the same empty
        /// sentinels the rows use.
        /// </summary>
        int myMaxColumnIndex;
        int myMinColumnIndex = QuotesGridDisplayControl.MAX_CELLS_X - 1;

        /// <summary>
        /// Holds the references collected by IncrementRefCounts until DecrementRefCounts releases
        /// them.
        /// </summary>
        ArrayList myUndoRefCounts = new ArrayList();

        Kit myKit;
        FunctionCollection myFunctionCollection;

        bool myShowExpandedSymbolNames = false;

        public QGridDataSource(Kit kit)
        {
            myKit = kit;

            // Built once per kit and reused by every IsValidExpression call.
            myFunctionCollection = RecordExpressionCreator.GetRecordExpressionFunctions(myKit);
        }

        public bool ShowExpandedSymbolNames
        {
            get
            {
                return myShowExpandedSymbolNames;
            }
            set
            {
                myShowExpandedSymbolNames = value;
            }
        }

        public void Dispose()
        {
            foreach (DictionaryEntry d in myRows)
                ((QGridDataRow)d.Value).Dispose();
            myRows.Clear();
        }

        public QGridCellDataSource this[int row, int column]
        {
            get
            {
                if (myRows.Contains(row))
                    return ((QGridDataRow)myRows[row])[column];
                return null;
            }
            // Coordinates outside the grid are ignored without notice. A null value removes the
            // cell, drops the row if it is left empty, and then rescans all rows for the column
            // bounds. A non-null value can only widen the bounds, so it is enough to compare
            // against this row's bounds.
            set
            {
                if (row < 0 || row >= QuotesGridDisplayControl.MAX_CELLS_Y
                    || column < 0 || column >= QuotesGridDisplayControl.MAX_CELLS_X)
                    return;
                if (myRows.Contains(row)) {
                    ((QGridDataRow)myRows[row])[column] = value;
                    if (value == null)
                    {
                        if (((QGridDataRow)myRows[row]).Cells.Count == 0)
                            myRows.Remove(row);
                        RecalcMinMaxColumnIndices();
                    }
                    else
                    {
                        value.Row = row;
                        value.Column = column;
                        // A cell that already has a parent keeps it and is not initialized again.
                        if (value.Parent == null) {
                            value.Parent = this;
                            value.Initialize();
                        }
                        if (myMaxColumnIndex < ((QGridDataRow)myRows[row]).MaxCellIndex)
                            myMaxColumnIndex = ((QGridDataRow)myRows[row]).MaxCellIndex;
                        if (myMinColumnIndex > ((QGridDataRow)myRows[row]).MinCellIndex)
                            myMinColumnIndex = ((QGridDataRow)myRows[row]).MinCellIndex;
                    }
                } else {
                    if (value != null) {
                        // A missing row is created only for a non-null value, so clearing a cell
                        // in an absent row does nothing.
                        myRows[row] = new QGridDataRow(row);
                        ((QGridDataRow)myRows[row])[column] = value;
                        value.Row = row;
                        value.Column = column;
                        if (value.Parent == null) {
                            value.Parent = this;
                            value.Initialize();
                        }
                        if (myMaxColumnIndex < ((QGridDataRow)myRows[row]).MaxCellIndex)
                            myMaxColumnIndex = ((QGridDataRow)myRows[row]).MaxCellIndex;
                        if (myMinColumnIndex > ((QGridDataRow)myRows[row]).MinCellIndex)
                            myMinColumnIndex = ((QGridDataRow)myRows[row]).MinCellIndex;
                    }
                }
            }
        }

        public QGridDataRow this[int row]
        {
            get
            {
                if (myRows.Contains(row))
                    return ((QGridDataRow)myRows[row]);
                return null;
            }
            // Replacing a row disposes the old one and its cells before storing the new one, and
            // null just removes it. Parentless cells of the new row are attached and initialized,
            // and the column bounds are recomputed in every case.
            set
            {
                if (row < 0 || row > QuotesGridDisplayControl.MAX_CELLS_Y)
                    return;
                if (myRows.Contains(row))
                {
                    ((QGridDataRow)myRows[row]).Dispose();
                    myRows.Remove(row);
                }
                if (value != null)
                {
                    myRows[row] = value;
                    foreach (DictionaryEntry d in value.Cells)
                    {
                        QGridCellDataSource cell = (QGridCellDataSource)d.Value;
                        if (cell.Parent == null) {
                            cell.Parent = this;
                            cell.Initialize();
                        }
                    }
                }
                RecalcMinMaxColumnIndices();
            }
        }

        /// <summary>
        /// Opens room for the symbols with MakeSpace and then places one new cell per symbol from
        /// col onward. A null entry leaves its freed column empty, and symbols that would land at
        /// MAX_CELLS_X or beyond are dropped. For col 3 with three symbols, the occupied run
        /// starting at column 3 is packed from column 6, and the new cells fill 3, 4 and 5.
        /// </summary>
        public void InsertSymbols(int row, int col, string[] symbols)
        {
            if (symbols.Length == 0)
                return;

            // Without an existing row there is nothing to shift.
            if (myRows.Contains(row))
                ((QGridDataRow)myRows[row]).MakeSpace(col, symbols.Length);

            for (int i=0; i<symbols.Length && col + i < QuotesGridDisplayControl.MAX_CELLS_X; i++)
            {
                if (symbols[i] != null)
                    this[row, col + i] = new QGridCellDataSource(symbols[i]);
            }
        }

        public int MaxRowIndex
        {
            get
            {
                // Rows are sorted by index, so the last key is the highest occupied row. The
                // result is 0 when there are no rows.
                if (myRows.Count == 0)
                    return 0;
                return (int) myRows.GetKey(myRows.Count - 1);
            }
        }

        public int MaxColumnIndex
        {
            get
            {
                return myMaxColumnIndex;
            }
        }

        public int MinRowIndex
        {
            get
            {
                if (myRows.Count == 0)
                    return QuotesGridDisplayControl.MAX_CELLS_X - 1;
                return (int) myRows.GetKey(0);
            }
        }

        public int MinColumnIndex
        {
            get
            {
                return myMinColumnIndex;
            }
        }

        public int MaxColumnIndexForRow(int row)
        {
            // Returns 0 for a row that holds no cells.
            if (myRows.Contains(row))
                return ((QGridDataRow)myRows[row]).MaxCellIndex;
            return 0;
        }

        /// <summary>
        /// Returns true if the expression is valid, false if it's not
        /// </summary>
        public bool IsValidExpression(string expression)
        {
            // Clearing first means a successful check leaves empty error text and column 0.
            myExpressionError = "";
            myExpressionErrorColumn = 0;
            if (myKit == null || expression == null) {
                myExpressionError = "Cannot evaluate";
                return false;
            }
            try {
                // The expression is updated for the kit and built into a record data source. Only
                // whether construction succeeds matters, so the built source is released straight
                // away.
                string updatedExpression = ExpressionConverter.UpdateExpression(expression, myKit);
                RecordDataSource rds = RecordExpressionCreator.Create(updatedExpression, myKit, myFunctionCollection, false);
                rds.DecrementRefCount();
                return true;
            }
            catch (ExpressionException ee)
            {
                // Expression errors also report the input column where they occurred, while other
                // exceptions leave the column at 0.
                myExpressionErrorColumn = ee.InputPosition.Column;
                myExpressionError = ee.Message;
                return false;
            }
            catch (Exception eee)
            {
                myExpressionError = eee.Message;
                return false;
            }
        }

        public string LastExpressionError
        {
            get
            {
                return myExpressionError;
            }
        }

        public int LastExpressionErrorColumn
        {
            get
            {
                return myExpressionErrorColumn;
            }
        }

        #region Private_Operations

        internal void OnDataChanged(int row, int column, EChangeType changeType)
        {
            // Raises DataChangedEvent only when it has subscribers.
            if (DataChangedEvent != null)
                DataChangedEvent(row, column, changeType);
        }

        /// <summary>
        /// Should be called after a spell change of some of the cells
        /// </summary>
        public void InvalidateCell(int row, int column)
        {
            if (DataChangedEvent != null)
                DataChangedEvent(row, column, EChangeType.Invalidate);
        }

        /// <summary>
        /// Should be called after a change of all grid cells global reference variable
        /// </summary>
        public void InvalidateAll()
        {
            // The coordinates are fixed at 0, so the change type is what tells this call apart
            // from InvalidateCell.
            if (DataChangedEvent != null)
                DataChangedEvent(0, 0, EChangeType.InvalidateAll);
        }


        #endregion

        #region Operations

        public string[] InvokeSingleSymbolSearch(Control parent, string searchExpr)
        {
            // Both search methods pass searchExpr as a SymbolName and differ only in the first
            // boolean given to SymbolChoice.Choose.
            return SymbolChoice.SymbolChoice.Choose(myKit, parent, new Point(0, 0), new SymbolName(searchExpr), false, false);
        }

        public string[] InvokeMultiSymbolSearch(Control parent, string searchExpr)
        {
            return SymbolChoice.SymbolChoice.Choose(myKit, parent, new Point(0, 0), new SymbolName(searchExpr), true, false);
        }

        public void IncrementRefCounts()
        {
            // Clears the list and refills it through every row's cells. Call DecrementRefCounts
            // before calling this again, because entries still in the list are dropped here
            // without being released.
            myUndoRefCounts.Clear();
            foreach (DictionaryEntry d in myRows)
                ((QGridDataRow)d.Value).IncrementRefCounts(myUndoRefCounts);
        }

        public void DecrementRefCounts()
        {
            // Every entry must be a DalleZo.Utility.RefCounted, or the cast in the foreach throws.
            foreach (DalleZo.Utility.RefCounted rc in myUndoRefCounts)
                rc.DecrementRefCount();
            myUndoRefCounts.Clear();
        }

        #endregion

        #region Access

        internal Kit Kit
        {
            get
            {
                return myKit;
            }
        }

        internal FunctionCollection FunctionCollection
        {
            get
            {
                return myFunctionCollection;
            }
        }


        #endregion

        #region Serialization/Undo

        /// <summary>
        /// Replaces the row list with the one read from the stream, then attaches and initializes
        /// every cell, since rows rebuilt by QGridDataRow's serialization constructor have no
        /// parent. This happens before EndRead, and the column bounds are recomputed last.
        /// </summary>
        internal void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            DalleZo.Utility.Serialization.HierarchicalAdapter ha = new DalleZo.Utility.Serialization.HierarchicalAdapter(formatter, stream);
            ha.BeginRead();
            myRows = (SortedList) ha.Formatter.Deserialize();
            foreach (DictionaryEntry d in myRows)
            {
                foreach (DictionaryEntry d1 in ((QGridDataRow)d.Value).Cells)
                {
                    QGridCellDataSource cell = (QGridCellDataSource)d1.Value;
                    cell.Parent = this;
                    cell.Initialize();
                }
            }
            ha.EndRead();
            RecalcMinMaxColumnIndices();
        }

        public void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            DalleZo.Utility.Serialization.HierarchicalAdapter ha = new DalleZo.Utility.Serialization.HierarchicalAdapter(formatter, stream);
            ha.BeginWrite();
            // The formatter writes each row through QGridDataRow.GetObjectData as its packed
            // string.
            ha.Formatter.Serialize(myRows);
            ha.EndWrite();
        }

        /// <summary>
        /// Does a full scan over every row's bounds, used wherever a removal or replacement may
        /// have shrunk them.
        /// </summary>
        private void RecalcMinMaxColumnIndices()
        {
            if (myRows.Count == 0)
            {
                myMaxColumnIndex = 0;
                myMinColumnIndex = QuotesGridDisplayControl.MAX_CELLS_X - 1;
                return;
            }

            int max = 0;
            int min = QuotesGridDisplayControl.MAX_CELLS_X - 1;

            foreach (DictionaryEntry d in myRows)
            {
                if (((QGridDataRow)d.Value).MaxCellIndex > max)
                    max = ((QGridDataRow)d.Value).MaxCellIndex;
                if (((QGridDataRow)d.Value).MinCellIndex < min)
                    min = ((QGridDataRow)d.Value).MinCellIndex;
            }
            myMaxColumnIndex = max;
            myMinColumnIndex = min;
        }

        #endregion 

    }
}
