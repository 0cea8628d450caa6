/*
 * Provides undoable edits to a quotes grid: setting, changing, deleting, inserting and clearing
 * symbols, moving the selection, and adjusting reference counts. Each class captures what it needs
 * when constructed and implements both UserAction and UndoAction. PerformUserAction applies the
 * change and returns the same object as its undo, and PerformUndoAction reverses it and returns
 * the same object again, so one instance flips back and forth. Single-cell edits write through the
 * data source's [row, column] indexer and invalidate that cell, while multi-cell edits invalidate
 * everything. Actions that must bring back earlier contents snapshot them through UndoBuffer at
 * construction.
 */
using System;
using System.Drawing;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.QuotesGrid
{
    /// <summary>
    /// Undo sets the cell to null; nothing about the cell's earlier contents is recorded.
    /// </summary>
    [Serializable]
    public class SetSymbolAction : UserAction, UndoAction
    {
        int myRow;
        int myColumn;
        string mySymbol;
        [SerializeReferenceOnly()]
        QGridDataSource myDS;

        public SetSymbolAction(QGridDataSource ds, int row, int column, string symbol)
        {
            myDS = ds;
            myRow = row;
            myColumn = column;
            mySymbol = symbol;
        }
        public string GetActionName()
        {
            return "Set Symbol";
        }
        public UndoAction PerformUserAction()
        {
            // A fresh cell object is built on every perform, so redo does not reuse the earlier
            // instance.
            QGridCellDataSource c = new QGridCellDataSource(mySymbol);
            myDS[myRow, myColumn] = c;
            myDS.InvalidateCell(myRow, myColumn);
            return this;
        }
        public UserAction PerformUndoAction()
        {
            myDS[myRow, myColumn] = null;
            myDS.InvalidateCell(myRow, myColumn);
            return this;
        }
    }

    /// <summary>
    /// Only the symbol string is kept, so undo rebuilds the cell from that string alone.
    /// </summary>
    [Serializable]
    public class DeleteSymbolAction : UserAction, UndoAction
    {
        int myRow;
        int myColumn;
        string mySymbol;
        [SerializeReferenceOnly()]
        QGridDataSource myDS;

        public DeleteSymbolAction(QGridDataSource ds, int row, int column, string symbol)
        {
            myDS = ds;
            myRow = row;
            myColumn = column;
            mySymbol = symbol;
        }
        public string GetActionName()
        {
            return "Delete Symbol";
        }

        public UndoAction PerformUserAction()
        {            
            myDS[myRow, myColumn] = null;
            myDS.InvalidateCell(myRow, myColumn);
            return this;
        }
        public UserAction PerformUndoAction()
        {
            QGridCellDataSource c = new QGridCellDataSource(mySymbol);
            myDS[myRow, myColumn] = c;
            myDS.InvalidateCell(myRow, myColumn);
            return this;
        }
    }

    /// <summary>
    /// Both directions create a new cell from the stored string, replacing whatever object occupies
    /// the cell.
    /// </summary>
    [Serializable]
    public class ChangeSymbolAction : UserAction, UndoAction
    {
        int myRow;
        int myColumn;
        string myOldSymbol;
        string myNewSymbol;
        [SerializeReferenceOnly()]
        QGridDataSource myDS;

        public ChangeSymbolAction(QGridDataSource ds, int row, int column, string oldSymbol, string newSymbol)
        {
            myDS = ds;
            myRow = row;
            myColumn = column;
            myOldSymbol = oldSymbol;
            myNewSymbol = newSymbol;
        }
        public string GetActionName()
        {
            return "Change Symbol";
        }

        public UndoAction PerformUserAction()
        {
            QGridCellDataSource c = new QGridCellDataSource(myNewSymbol);
            myDS[myRow, myColumn] = c;
            myDS.InvalidateCell(myRow, myColumn);            
            return this;
        }
        public UserAction PerformUndoAction()
        {
            QGridCellDataSource c = new QGridCellDataSource(myOldSymbol);
            myDS[myRow, myColumn] = c;
            myDS.InvalidateCell(myRow, myColumn);
            return this;
        }
    }

    /// <summary>
    /// Undo restores the whole row from a snapshot rather than removing the inserted symbols one by
    /// one.
    /// </summary>
    [Serializable]
    public class InsertSymbolsAction : UserAction, UndoAction
    {
        int myRow;
        int myColumn;
        string[] mySymbols;

        bool myPackageEmpty;
        DalleZo.Utility.Serialization.PackagedObjects myPackagedRow;
        [SerializeReferenceOnly()]
        QGridDataSource myDS;

        public InsertSymbolsAction(QGridDataSource ds, int row, int column, string[] symbols)
        {
            myDS = ds;
            myRow = row;
            myColumn = column;
            mySymbols = symbols;

            // The snapshot is taken here, before PerformUserAction runs, so the action must be
            // constructed before the row is modified. A missing row is remembered as a flag, and
            // undo puts null back.
            myPackageEmpty = myDS[row] == null;
            myPackagedRow = myPackageEmpty ? null : UndoBuffer.Get.Serialize(myDS[row]);
        }
        public string GetActionName()
        {
            // Yields "Insert Symbols" for two or more symbols and "Insert Symbol" otherwise.
            return "Insert Symbol" + (mySymbols.Length > 1 ? "s" : "");
        }

        public UndoAction PerformUserAction()
        {
            myDS.InsertSymbols(myRow, myColumn, mySymbols);
            myDS.InvalidateAll();
            return this;
        }

        public UserAction PerformUndoAction()
        {
            myDS[myRow] = myPackageEmpty ? null : (QGridDataRow)UndoBuffer.Get.Deserialize(myPackagedRow);
            myDS.InvalidateAll();
            return this;
        }
    }

    [Serializable]
    public class ClearSymbolsAction : UserAction, UndoAction
    {
        /// <summary>
        /// Each Point stores X = column and Y = row, so a cell at row 3, column 1 becomes Point(1,
        /// 3) and is cleared through myDS[3, 1].
        /// </summary>
        Point[] myIndices;
        DalleZo.Utility.Serialization.PackagedObjects myPackagedCells;

        [SerializeReferenceOnly()]
        QGridDataSource myDS;

        /// <summary>
        /// With no cells both arrays are empty, perform and undo only invalidate the grid, and the
        /// name is "Delete Symbol".
        /// </summary>
        public ClearSymbolsAction(QGridDataSource ds, params QGridCellDataSource[] cells)
        {
            myDS = ds;
            myIndices = new Point[cells.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                myIndices[i] = new Point(cells[i].Column, cells[i].Row);
            }
            // The cells are serialized now, so undo puts back deserialized copies at each copy's
            // own Row and Column, not the original objects.
            myPackagedCells = UndoBuffer.Get.Serialize(cells);
        }
        public string GetActionName()
        {
            return "Delete Symbol" + (myIndices.Length > 1 ? "s" : "");
        }

        public UndoAction PerformUserAction()
        {
            foreach (Point p in myIndices)
            {
                myDS[p.Y, p.X] = null;
            }
            myDS.InvalidateAll();
            return this;
        }

        public UserAction PerformUndoAction()
        {
            // The array cast relies on the snapshot having been made from a QGridCellDataSource
            // array in the constructor.
            QGridCellDataSource[] cells = (QGridCellDataSource[])UndoBuffer.Get.Deserialize(myPackagedCells);
            foreach (QGridCellDataSource cell in cells)
            {
                myDS[cell.Row, cell.Column] = cell;
            }
            myDS.InvalidateAll();
            return this;
        }
    }

    [Serializable]
    public class ChangeSelectionAction : UserAction, UndoAction
    {
        Rectangle myOldSel, myNewSel;
        [SerializeReferenceOnly()]
        QuotesGridDisplayControl myQGDC;
        

        /// <summary>
        /// The current selection is read from the control at construction, so undo returns to
        /// wherever the selection was when the action was built.
        /// </summary>
        public ChangeSelectionAction(QuotesGridDisplayControl qgdc, Rectangle newSel)
        {
            myQGDC = qgdc;
            myOldSel = qgdc.SelectedRectangle;
            myNewSel = newSel;
        }
        public string GetActionName()
        {
            return "Move Selection";
        }

        public UndoAction PerformUserAction()
        {
            // SelectCells takes the height before the width, the reverse of the Rectangle's own
            // Width, Height order.
            myQGDC.SelectCells(myNewSel.Location, myNewSel.Height, myNewSel.Width);
            return this;
        }
        public UserAction PerformUndoAction()
        {
            myQGDC.SelectCells(myOldSel.Location, myOldSel.Height, myOldSel.Width);
            return this;
        }
    }


    /// <summary>
    /// This class and DecrementRefCountsAction mirror each other, so undoing one has the same
    /// effect as performing the other.
    /// </summary>
    [Serializable]
    public class IncrementRefCountsAction : UserAction, UndoAction
    {
        [SerializeReferenceOnly()]
        QGridDataSource myQGDS;

        public IncrementRefCountsAction(QGridDataSource qgds)
        {
            myQGDS = qgds;
        }
        public string GetActionName()
        {
            return "Increment RefCounts";
        }

        public UndoAction PerformUserAction()
        {
            myQGDS.IncrementRefCounts();
            return this;
        }
        public UserAction PerformUndoAction()
        {
            myQGDS.DecrementRefCounts();
            return this;
        }
    }

    [Serializable]
    public class DecrementRefCountsAction : UserAction, UndoAction
    {
        [SerializeReferenceOnly()]
        QGridDataSource myQGDS;

        public DecrementRefCountsAction(QGridDataSource qgds)
        {
            myQGDS = qgds;
        }
        public string GetActionName()
        {
            return "Decrement RefCounts";
        }

        public UndoAction PerformUserAction()
        {
            myQGDS.DecrementRefCounts();
            return this;
        }
        public UserAction PerformUndoAction()
        {
            myQGDS.IncrementRefCounts();
            return this;
        }
    }

}
