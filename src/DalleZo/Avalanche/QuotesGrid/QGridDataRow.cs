/*
 * Holds one grid row as a sparse set of cell sources keyed by column in a sorted list, along with
 * the lowest and highest occupied columns. When no cells are stored, those bounds sit at 0 and
 * MAX_CELLS_X - 1, so any real column widens them. The column indexer adds, replaces or removes
 * cells and disposes whatever it displaces, while MakeSpace pushes cells rightward to open a gap
 * for insertion. For serialization the row is packed into a single semicolon-separated string, and
 * the deserializing constructor also reads an older per-cell format.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Avalanche.QuotesGrid;
using System.Text;

namespace DalleZo.Avalanche.QuotesGrid
{
    [Serializable()]
    public class QGridDataRow : IDisposable, ISerializable
    {
        /// <summary>
        /// Maps column number to QGridCellDataSource in ascending key order, so GetKey(0) and
        /// GetKey(Count - 1) give the bounds.
        /// </summary>
        SortedList myCells = new SortedList();
        int myMaxCellIndex;
        /// <summary>
        /// Starts at the top of the range so the first stored column lowers it, just as
        /// myMaxCellIndex starts at 0 so the first column raises it.
        /// </summary>
        int myMinCellIndex = QuotesGridDisplayControl.MAX_CELLS_X - 1;
        int myIndex = -1;

        public QGridDataRow(int index)
        {
            myIndex = index;
        }

        public int MaxCellIndex
        {
            get {
                return myMaxCellIndex;
            }
        }

        public int MinCellIndex
        {
            get
            {
                return myMinCellIndex;
            }
        }

        public int Index
        {
            get
            {
                return myIndex;
            }
            set
            {
                myIndex = value;
            }
        }

        public SortedList Cells
        {
            get
            {
                return myCells;
            }
        }

        public QGridCellDataSource this[int column]
        {
            get
            {
                if (myCells.Contains(column))
                    return (QGridCellDataSource)myCells[column];
                return null;
            }
            // Storing a cell disposes the one it replaces, and storing null removes and disposes
            // the cell. Adding can only widen the bounds, but removing recomputes them from the
            // first and last sorted keys, or falls back to the empty sentinels.
            set
            {
                if (value != null)
                {
                    if (myCells.ContainsKey(column))
                        ((QGridCellDataSource)myCells[column]).Dispose();
                    myCells[column] = value;

                    if (column > myMaxCellIndex)
                        myMaxCellIndex = column;
                    if (column < myMinCellIndex)
                        myMinCellIndex = column;
                }
                else if (myCells.ContainsKey(column))
                {
                    ((QGridCellDataSource)myCells[column]).Dispose();
                    myCells.Remove(column);
                    if (myCells.Count == 0)
                    {
                        myMaxCellIndex = 0;
                        myMinCellIndex = QuotesGridDisplayControl.MAX_CELLS_X - 1;
                    }
                    else
                    {
                        myMaxCellIndex = (int)myCells.GetKey(myCells.Count - 1);
                        myMinCellIndex = (int)myCells.GetKey(0);
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the run of cells starting at fromcol to the right so that columns fromcol to
        /// fromcol + size - 1 become free. Occupied cells are packed into consecutive slots from
        /// fromcol + size, so a gap after them absorbs the shift and cells beyond it stay put. With
        /// fromcol 2, size 2 and cells at 2, 3, 5 and 7, the moves are 2 to 4, 3 to 5 and 5 to 6,
        /// and 7 stays where it is. Cells pushed to MAX_CELLS_X or beyond are disposed.
        /// </summary>
        public void MakeSpace(int fromcol, int size)
        {
            if (size == 0)
                return;
            // Moves are sorted by descending old column so each cell lands in a slot that is
            // already vacated, for example 5 to 6 before 3 to 5.
            SortedList list = new SortedList(new InvIntComparer());
            int last = fromcol + size;
            foreach (DictionaryEntry d in myCells)
            {
                int key = (int)d.Key;
                // Keys arrive in ascending order, so once one reaches the current end of the run,
                // no later key can be inside it.
                if (key >= last)
                    break;
                if (key >= fromcol && key < last)
                {
                    list.Add(key, last);
                    last++;
                }
            }

            foreach (DictionaryEntry dd in list)
            {
                int oldindex = (int)dd.Key;
                int index = (int)dd.Value;
                QGridCellDataSource cell = (QGridCellDataSource)myCells[oldindex];
                myCells.Remove(oldindex);
                if (index >= QuotesGridDisplayControl.MAX_CELLS_X)
                {
                    cell.Dispose();
                    continue;
                }
                myCells[index] = cell;
                // Keeps the cell's own column in step with its new key.
                cell.Column = index;
            }
        }

        class InvIntComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((int)y).CompareTo((int)x);
            }
        }

        public void Dispose()
        {
            foreach (DictionaryEntry d in myCells)
                ((QGridCellDataSource)d.Value).Dispose();
            myCells.Clear();
        }

        /// <summary>
        /// Cells rebuilt here get this row's index and their column but no parent.
        /// </summary>
        public QGridDataRow(SerializationInfo info, StreamingContext context)
        {
            myIndex = info.GetInt32("index");
            string rowdata;
            // A missing rowData entry throws, and that is taken to mean the older format of cnt
            // plus entries C0 to Cn, each written as column:symbol.
            try {
                rowdata = info.GetString("rowData");
            } catch {
                rowdata = null;
            }
            if (rowdata == null)
            {
                int cnt = info.GetInt32("cnt");
                for (int i = 0; i < cnt; i++)
                {
                    String str = info.GetString("C" + i.ToString());

                    int j = int.Parse(str.Substring(0, str.IndexOf(':')));
                    string symbol = str.Substring(str.IndexOf(':') + 1);
                    myCells[j] = new QGridCellDataSource(myIndex, j, symbol);
                }
            }
            else {
                // Each part advances cur by one column. An empty part is one skipped column, and a
                // part \tn skips n more columns, so A;\t1;B; puts A at 0 and B at 3.
                string[] parts = rowdata.Split(';');

                int cur = 0;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] != "")
                    {
                        if (parts[i][0] == '\t')
                        {
                            cur += int.Parse(parts[i].Substring(1));
                        }
                        else
                        {
                            myCells[cur] = new QGridCellDataSource(myIndex, cur, DecodeSymbolName(parts[i]));
                        }
                    }
                    cur++;
                }
            }
            // A row that decoded to no cells keeps the empty sentinel bounds.
            if (myCells.Count > 0)
            {
                myMaxCellIndex = (int)myCells.GetKey(myCells.Count - 1);
                myMinCellIndex = (int)myCells.GetKey(0);
            }
        }

        /// <summary>
        /// Writes each cell's symbol followed by ';', putting a lone ';' before it for one empty
        /// column or \tn; for n + 1 empty columns. lastc is the next column the decoder would
        /// reach, so cells at 0 and 3 produce A;\t1;B;.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("index", myIndex);
            StringBuilder builder = new StringBuilder(1000);
            int lastc = 0;
            foreach (DictionaryEntry d in myCells)
            {
                int c = (int)d.Key;
                if (c > lastc)
                {
                    if (c - lastc == 1)
                        builder.Append(";");
                    else
                        builder.Append("\t" + (c - lastc - 1).ToString() + ";");
                    lastc = c;
                }
                string val = ((QGridCellDataSource)d.Value).SymbolName;
                char[] chars = new char[] { ';', '\t' };
                // Symbols containing the separator or a tab are escaped so each one stays a single
                // part.
                if (val.IndexOfAny(chars) >= 0) {
                    val = EncodeSymbolName(val);
                }

                builder.Append(val + ";");
                lastc++;
            }
            info.AddValue("rowData", builder.ToString());
        }

        internal void IncrementRefCounts(ArrayList undoRefCounts)
        {
            foreach (DictionaryEntry d in myCells)
                ((QGridCellDataSource)d.Value).IncrementRefCounts(undoRefCounts);
        }

        private string EncodeSymbolName(string symbol)
        {
            return "/e/" + symbol.Replace("\t", "/tAbChAr/").Replace(";", "/sEmIcOlOn/");
        }

        /// <summary>
        /// Only text with the /e/ prefix and at least one escape marker is unescaped, and anything
        /// else is returned unchanged.
        /// </summary>
        private string DecodeSymbolName(string symbol)
        {
            if (!symbol.StartsWith("/e/"))
                return symbol;
            if (symbol.IndexOf("/tAbChAr/") < 0
                && symbol.IndexOf("/sEmIcOlOn/") < 0)
                return symbol;
            return symbol.Substring(3).Replace("/tAbChAr/", "\t").Replace("/sEmIcOlOn/", ";");
        }
    }
}
