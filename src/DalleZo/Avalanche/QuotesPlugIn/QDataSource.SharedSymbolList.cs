/*
 * Keeps a quotes grid and a shared symbol list in step, in both directions. Grid rows from index 1
 * onward are turned into strings and pushed to the list, while list-changed, renamed and removed
 * events rebuild, retitle or clear the grid. Row 0 is kept as a title row showing the list name
 * and a "* " marker while the list is dirty. After deserialization the list is found by its saved
 * name, waiting for the manager's initial load if it is not yet complete. The nested snapshot type
 * captures six serialized sections of the source, computes forward and reverse diffs between
 * snapshots and stores them as XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.SharedSymbolsLists;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using Color=System.Drawing.Color;

namespace DalleZo.Avalanche.QuotesPlugIn
{
    public partial class QDataSource : IGridDataSource, IGridMixedSource, IGridRowSource, IGridCellSource, IGridContextMenuSource, IGridInPlaceEditSource, IGridFontSizeFitter, IGridSystemDnDHandler, IDisposable, IUndoTarget, DomObject, ISymbolEditReplacer
    {

        #region Shared Symbol List
        /// <summary>
        /// Encodes each grid row as a list entry: a symbol row as its decoded symbol, an expression
        /// row as its expression text, a title row as "#" plus its text, and a row with no object
        /// as "". The list is replaced and the change announced only when the encoded entries
        /// differ; otherwise only the title is refreshed.
        /// </summary>
        public void NotifySharedSymbolList()
        {
            // Nothing is pushed while no list is bound or while notification is suppressed.
            if (mySSL == null || mySkipSSLNotify)
                return;
            List<string> newSymbols = new List<string>();
            int row;
            // Starts at 1 because row 0 is the list title and is not part of the list's contents.
            for (row = 1; row < myGrid.Rows.Count; row++) {
                IQRow rowObj = (IQRow) myGrid.Rows[row].ExtId;
                // An empty placeholder keeps later entries at the same positions as their grid
                // rows; a row object that matches none of the branches adds no entry.
                if (rowObj == null) {
                    newSymbols.Add("");
                } else if (rowObj.IsSymbolRow()) {
                    newSymbols.Add(new SymbolName(rowObj.GetSymbol()).Decoded);
                } else if (rowObj is QExpression) {
                    newSymbols.Add(((QExpression) rowObj).GetExpressionAsString(false));
                } else if (rowObj is QTitle) {
                    newSymbols.Add("#" + ((QTitle) rowObj).Text);
                }
            }
            // Trailing blank entries are dropped, so ["A", "", "B", "", ""] becomes ["A", "", "B"]
            // and blank rows at the bottom of the grid do not count as a change.
            while (newSymbols.Count > 0 && newSymbols[newSymbols.Count - 1] == "") {
                newSymbols.RemoveAt(newSymbols.Count - 1);
            }
            // Rebuilds when the counts differ, or otherwise at the first position whose entry
            // differs.
            bool rebuild = mySSL.Symbols.Length != newSymbols.Count;
            if (!rebuild) {
                for (row = 0; row < mySSL.Symbols.Length; row++) {
                    if (mySSL.Symbols[row] != newSymbols[row]) {
                        rebuild = true;
                        break;
                    }
                }
            }
            if (rebuild) {
                mySSL.Symbols = newSymbols.ToArray();
                // Passing this as the initiator lets OnSSListChanged on this source skip
                // rebuilding a grid that already matches the list.
                SharedSymbolsListsManager.Instance.FireListChanged(mySSL.Id, this);
            } else {
                QTitle title = getRowObject(0) as QTitle;
                if (title != null) {
                    title.Text = "Shared Symbol List: " + (mySSL.IsDirty ? "* " : "") + mySSL.Name;
                }
            }
        }

        /// <summary>
        /// Refreshes the title for every change, then rebuilds the rows only when the change came
        /// from another source.
        /// </summary>
        private void OnSSListChanged(string listId, object initiator)
        {
            QTitle title = getRowObject(0) as QTitle;
            if (title != null) {
                title.Text = "Shared Symbol List: " + (mySSL.IsDirty ? "* " : "") + mySSL.Name;
            }
            if (initiator == this)
                return;
            // Suspending grid structure around the bulk delete and insert batches the changes
            // until ResumeGridStructure.
            myGrid.SuspendGridStructure();
            // remove the rows
            for (int row = myGrid.Rows.Count - 1; row >= 1; row--) {
                deleteRow(row);
            }
            // create new rows
            for (int row = 0; row < mySSL.Symbols.Length; row++) {
                IQRow rowObj = null;
                if (mySSL.Symbols[row].Trim() != "") {
                    if (mySSL.Symbols[row].StartsWith("#")) {
                        rowObj = new QTitle(this, mySSL.Symbols[row].Substring(1));
                    } else {
                        rowObj = createRowObject(mySSL.Symbols[row]);
                    }
                }
                insertRow(rowObj, row + 1);
            }
            myGrid.ResumeGridStructure();
        }

        private void OnSSListRenamed(string listId, object initiator)
        {
            QTitle title = getRowObject(0) as QTitle;
            if (title != null) {
                title.Text = "Shared Symbol List: " + (mySSL.IsDirty ? "* " : "") + mySSL.Name;
            }
        }

        /// <summary>
        /// Acts only when the removed list is the one bound here. It then unbinds, stops listening
        /// and deletes every row, including the title.
        /// </summary>
        private void OnSSListRemoved(string listId, object initiator)
        {
            if (mySSL.Id != listId)
                return;
            mySSL = null;
            UnsubscribeSSLEvents();
            myGrid.SuspendGridStructure();
            // remove the rows
            for (int row = myGrid.Rows.Count - 1; row >= 0; row--) {
                deleteRow(row);
            }
            myGrid.ResumeGridStructure();
        }

        /// <summary>
        /// Binds at once if the manager has finished its initial load. Otherwise it subscribes to
        /// the completion event and shows a placeholder "Loading Symbol List &lt;name&gt;" title
        /// until then.
        /// </summary>
        private void TryLoadingSSL()
        {
            if (SharedSymbolsListsManager.Instance.InitialLoadComplete) {
                LoadDeserializedSymbolList();
            } else {
                SharedSymbolsListsManager.Instance.InitialLoadCompleted += OnSSLsInitialLoadCompleted;
                myGrid.SuspendGridStructure();
                insertRow(new QTitle(this, "Loading Symbol List " + myDeserializedSSLName), 0);
                myGrid.ResumeGridStructure();
            }
        }

        private void OnSSLsInitialLoadCompleted()
        {
            // Unsubscribing first makes the handler run only once, for the first completion.
            SharedSymbolsListsManager.Instance.InitialLoadCompleted -= OnSSLsInitialLoadCompleted;
            LoadDeserializedSymbolList();
        }

        /// <summary>
        /// Looks up the list by name, and the first list with that name wins. If one is found, the
        /// grid is rebuilt from it with a title row and the pending name is cleared. If none is
        /// found, the grid is left holding only a "does not exist" title.
        /// </summary>
        private void LoadDeserializedSymbolList()
        {
            SharedSymbolsList list = null;
            foreach (SharedSymbolsList ssl in SharedSymbolsListsManager.Instance.Lists) {
                if (ssl.Name == myDeserializedSSLName) {
                    list = ssl;
                    break;
                }
            }
            if (list != null) {
                myGrid.SuspendGridStructure();
                // remove existing rows
                for (int row = myGrid.Rows.Count - 1; row >= 0; row--) {
                    deleteRow(row);
                }
                // create the title
                SubscribeSSLEvents();
                // The list must be assigned before the title and rows are built, because both read
                // from it.
                mySSL = list;
                insertRow(new QTitle(this, "Shared Symbol List: " + (mySSL.IsDirty ? "* " : "") + mySSL.Name), 0);
                // create new rows
                for (int row = 0; row < mySSL.Symbols.Length; row++) {
                    IQRow rowObj = null;
                    if (mySSL.Symbols[row].Trim() != "") {
                        if (mySSL.Symbols[row].StartsWith("#")) {
                            rowObj = new QTitle(this, mySSL.Symbols[row].Substring(1));
                        } else {
                            rowObj = createRowObject(mySSL.Symbols[row]);
                        }
                    }
                    insertRow(rowObj, row + 1);
                }
                myGrid.ResumeGridStructure();
                // The pending name is cleared only on success; on failure it stays available for
                // the error title.
                myDeserializedSSLName = null;
            } else {
                // remove existing rows and create a title
                for (int row = myGrid.Rows.Count - 1; row >= 0; row--) {
                    deleteRow(row);
                }
                insertRow(new QTitle(this, "Symbol List " + myDeserializedSSLName + " does not exist"), 0);
            }
        }
        #endregion

        /// <summary>
        /// Each field holds one serialized section of a QDataSource, and null means the section is
        /// absent. In a diff snapshot, null marks a section that did not change.
        /// </summary>
        [Serializable]
        private class SSnapshot
        {
            public string Options = null;
            public string Theme = null;
            public string Columns = null;
            public string Rows = null;
            public string GridOptions = null;
            public string Selection = null;

            public SSnapshot()
            {
            }

            public SSnapshot(QDataSource source)
            {
                GetFrom(source);
            }

            public SSnapshot(string str)
            {
                LoadFromString(str);
            }

            /// <summary>
            /// Captures all six sections from the source's save methods.
            /// </summary>
            public void GetFrom(QDataSource source)
            {
                Options = source.saveOptionsToString();
                Theme = source.saveThemeToString();
                Columns = source.saveColumnsToString();
                Rows = source.saveRowsToString();
                GridOptions = source.saveGridOptionsToString();
                Selection = source.saveSelectionToString();
            }

            /// <summary>
            /// Restores only the sections that are non-null, in a fixed order: options, theme,
            /// columns, rows, grid options, then selection. A diff therefore touches only the
            /// sections that changed.
            /// </summary>
            public void ApplyTo(QDataSource source)
            {
                if (Options != null) {
                    source.restoreOptionsFromString(Options);
                }
                if (Theme != null) {
                    source.restoreThemeFromString(Theme);
                }
                if (Columns != null) {
                    source.restoreColumnsFromString(Columns);
                }
                if (Rows != null) {
                    source.restoreRowsFromString(Rows);
                }
                if (GridOptions != null) {
                    source.restoreGridOptionsFromString(GridOptions);
                }
                if (Selection != null) {
                    source.restoreSelectionFromString(Selection);
                }
            }

            /// <summary>
            /// Returns the newer value when it differs from the older one, and null when they are
            /// equal.
            /// </summary>
            private string Diff(string s1, string s2)
            {
                if (s1 == s2)
                    return null;
                else
                    return s2;
            }

            /// <summary>
            /// Builds the changes from this snapshot to the other. With Theme "A" here and "B"
            /// there, diff.Theme is "B"; with identical Rows, diff.Rows is null. Applying the diff
            /// to a source in this state brings it to the other state.
            /// </summary>
            public SSnapshot Diff(SSnapshot other)
            {
                SSnapshot diff = new SSnapshot();
                diff.Options = Diff(Options, other.Options);
                diff.Theme = Diff(Theme, other.Theme);
                diff.Columns = Diff(Columns, other.Columns);
                diff.Rows = Diff(Rows, other.Rows);
                diff.GridOptions = Diff(GridOptions, other.GridOptions);
                diff.Selection = Diff(Selection, other.Selection);
                return diff;
            }

            /// <summary>
            /// For a section the diff changes, returns this snapshot's value so it can be restored.
            /// It returns null when the diff leaves the section alone or already holds the same
            /// value.
            /// </summary>
            private string ReverseDiff(string s, string diff)
            {
                if (diff == null)
                    return null;
                else if (s == diff)
                    return null;
                else
                    return s;
            }

            /// <summary>
            /// Called on the earlier snapshot with a forward diff, it yields the undo diff. With
            /// Theme "A" here and diff.Theme "B", the result's Theme is "A".
            /// </summary>
            public SSnapshot ReverseDiff(SSnapshot diff)
            {
                SSnapshot reverseDiff = new SSnapshot();
                reverseDiff.Options = ReverseDiff(Options, diff.Options);
                reverseDiff.Theme = ReverseDiff(Theme, diff.Theme);
                reverseDiff.Columns = ReverseDiff(Columns, diff.Columns);
                reverseDiff.Rows = ReverseDiff(Rows, diff.Rows);
                reverseDiff.GridOptions = ReverseDiff(GridOptions, diff.GridOptions);
                reverseDiff.Selection = ReverseDiff(Selection, diff.Selection);
                return reverseDiff;
            }

            /// <summary>
            /// Writes a bool flag before the string, and the string only when non-null, so a null
            /// round-trips as null instead of an empty string.
            /// </summary>
            private void SerializeNullableString(System.Runtime.Serialization.IFormatter formatter, Stream stream, String str)
            {
                bool isNull = (str == null);
                formatter.Serialize(stream, isNull);
                if (!isNull) {
                    formatter.Serialize(stream, str);
                }
            }

            private string DeserializeNullableString(System.Runtime.Serialization.IFormatter formatter, Stream stream)
            {
                bool isNull = (bool) formatter.Deserialize(stream);
                if (isNull)
                    return null;
                else
                    return (string) formatter.Deserialize(stream);
            }

            private void Save(System.Runtime.Serialization.IFormatter formatter, Stream stream)
            {
                SerializeNullableString(formatter, stream, Options);
                SerializeNullableString(formatter, stream, Theme);
                SerializeNullableString(formatter, stream, Columns);
                SerializeNullableString(formatter, stream, Rows);
                SerializeNullableString(formatter, stream, GridOptions);
                SerializeNullableString(formatter, stream, Selection);
            }

            /// <summary>
            /// Reads the sections in exactly the order Save writes them; changing either order
            /// alone would put sections into the wrong fields.
            /// </summary>
            private void Load(System.Runtime.Serialization.IFormatter formatter, Stream stream)
            {
                Options = DeserializeNullableString(formatter, stream);
                Theme = DeserializeNullableString(formatter, stream);
                Columns = DeserializeNullableString(formatter, stream);
                Rows = DeserializeNullableString(formatter, stream);
                GridOptions = DeserializeNullableString(formatter, stream);
                Selection = DeserializeNullableString(formatter, stream);
            }

            /// <summary>
            /// Writes all sections through the XML formatter between BeginWrite and EndWrite, then
            /// returns the accumulated XML.
            /// </summary>
            private string SaveToString()
            {
                HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
                formatter.BeginWrite ();
                Save(formatter, formatter.WriteStream);
                formatter.EndWrite ();
                return formatter.ContentAsXml;
            }

            private void LoadFromString(string str)
            {
                HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
                formatter.BeginRead(str);
                Load(formatter, formatter.ReadStream);
                formatter.EndRead();
            }

            public string Content
            {
                get {
                    return SaveToString();
                }
                set {
                    LoadFromString(value);
                }
            }

            /// <summary>
            /// Compares sections with string equality, so two null sections count as equal.
            /// </summary>
            public bool IsEqual(SSnapshot other)
            {
                return Options == other.Options && Theme == other.Theme && Columns == other.Columns && Rows == other.Rows && GridOptions == other.GridOptions && Selection == other.Selection;
            }

            /// <summary>
            /// True for a diff in which no section changed.
            /// </summary>
            public bool IsNull()
            {
                return Options == null && Theme == null && Columns == null && Rows == null && GridOptions == null && Selection == null;
            }

            private static int SafeStringLength(string s)
            {
                if (s == null)
                    return 0;
                return s.Length;
            }

            /// <summary>
            /// Total characters across all sections, with null counted as 0. With Options at 10
            /// characters, Rows at 30 and the rest null, the result is 40.
            /// </summary>
            public int Length
            {
                get {
                    return       SafeStringLength(Options)
                                    + SafeStringLength(Theme)
                                    + SafeStringLength(Columns)
                                    + SafeStringLength(Rows)
                                    + SafeStringLength(GridOptions)
                                    + SafeStringLength(Selection)
                                    ;
                }
            }
        }

        //
        //  types declaration
        //
        public delegate void AutoFitColumnsChangedHandler(QDataSource source, bool newValue);
        public delegate void AutoFitFontChangedHandler(QDataSource source, bool newValue);
        public delegate void ColumnSetChangedHandler(QDataSource source, string columnSetName);
        public delegate void ThemeChangedHandler(QDataSource source, ThemeRecord theme);

    }
}
