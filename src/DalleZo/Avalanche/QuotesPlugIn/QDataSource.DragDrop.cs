/*
 * Part of the Quotes grid's data source that connects the grid to printing, selection queries,
 * display toggles, drag-and-drop and paste, in-place edit validation and shared symbol lists.
 * Dragging out turns the selected rows into a data object with up to three formats: quote rows,
 * symbol infos and plain text. Dropping in reads the richest format present and inserts rows at
 * one index. A drag from this grid sets myAmIDragSource before calling DoSystemDragDrop. If the
 * drop lands on the same grid, executeDropOrPaste only records the target position, and
 * OnSystemDragStart then moves the rows after the drag call returns. Loading a shared symbol list
 * replaces every row with a header title followed by the list's entries, and GetSymbolsForSSL
 * writes the rows back in the same "#title" and empty-string encoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.SharedSymbolsLists;
using DalleZo.Avalanche.Utility;

using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.QuotesPlugIn {
    /// <summary>
    /// Data source for the Quotes view.
    /// </summary>
    public partial class QDataSource : IGridDataSource,
                               IGridMixedSource,
                               IGridRowSource,
                               IGridCellSource,
                               IGridContextMenuSource,
                               IGridInPlaceEditSource,
                               DalleZo.Avalanche.Grid.IGridFontSizeFitter,
                               DalleZo.Avalanche.Grid.IGridSystemDnDHandler,
                               IDisposable,
                               IUndoTarget,
                               DalleZo.Utility.Undo.DomObject,
                               ISymbolEditReplacer
     {
        #region Interface implementations

        #region IGridMixedSource members

        /// <summary>
        /// Ignores the print flags and reports data whenever the grid has at least one non-empty
        /// row.
        /// </summary>
        public bool HasDataToPrint(WSPrintFlags wsPrintFlags) {
            return myGrid.HasNonEmptyRow;
        }

        public void BeginPrint(PrintEventArgs e) {
            myGrid.BeginPrint(e);
        }

        /// <summary>
        /// Raises myInPrintPage only for the duration of the grid's page rendering, so InPrintPage
        /// lets row code tell printing apart from screen painting.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e) {
            myInPrintPage = true;
            myGrid.PrintPage(e);
            myInPrintPage = false;
        }

        public void EndPrint(PrintEventArgs e) {
            myGrid.EndPrint(e);
        }

        public bool InPrintPage {
            get {
                return myInPrintPage;
            }
        }

        #endregion

        #region IGridRowSource members

        /// <summary>
        /// Forwards to every row object in myRows; DropSnapshot releases what this creates.
        /// </summary>
        public void CreateSnapshot() {
            foreach (IQRow row in myRows) {
                row.CreateSnapshot();
            }
        }

        public void DropSnapshot() {
            foreach (IQRow row in myRows) {
                row.DropSnapshot();
            }
        }

        #endregion

        #endregion

        #region Public methods
        internal CompositeStatus CompositeStatus {
            get {
                return myCompositeStatus;
            }
        }
        /// <summary>
        /// Pairs with deinitCompositeStatus, which removes the same handler and drops the status
        /// object.
        /// </summary>
        private void initCompositeStatus() {
            myCompositeStatus = new CompositeStatus();
            myCompositeStatus.StatusChangedEvent += new StatusChanged(OnCompositeStatusChanged);
        }

        private void deinitCompositeStatus() {
            myCompositeStatus.StatusChangedEvent -= new StatusChanged(OnCompositeStatusChanged);
            myCompositeStatus = null;
        }
        
        /// <summary>
        /// myDownloadFinished latches: once no Downloading status remains it turns true and is
        /// never re-evaluated here, so OnInitialDownloadFinished runs once per latch rather than on
        /// every status change.
        /// </summary>
        private void OnCompositeStatusChanged(StatusSource src) {
            if (!myDownloadFinished) {
                myDownloadFinished = !myCompositeStatus.Contains(StatusCode.Downloading);

                if (myDownloadFinished) {
                    OnInitialDownloadFinished();
                }
            }
        }

        /// <summary>
        /// Column fitting after the first complete download is skipped when AutoFitColumns is off.
        /// </summary>
        private void OnInitialDownloadFinished() {
            if (AutoFitColumns) {
                myGrid.FitColumns();
            }
        }
        /// <summary>
        /// Maps the grid's selected row indices to row objects, dropping indices whose getRowObject
        /// result is null (empty rows), so the result can be shorter than the selection.
        /// </summary>
        private IQRow[] GetSelectedRowObjects(bool fullSelect) {
            IndexCollection selRows = myGrid.GetSelectedRows(fullSelect);
            ArrayList objs = new ArrayList();

            for (int j = 0 ; j < selRows.Count ; j++) {
                IQRow obj = getRowObject(selRows[j]);

                if (obj != null) {
                    objs.Add(obj);
                }
            }

            return (IQRow[])objs.ToArray(typeof(IQRow));
        }
        /// <summary>
        /// Counts a row only when its column-0 cell is selected and it is a symbol row; the result
        /// follows the grid's selection order and may be empty.
        /// </summary>
        private string[] GetSelectedSymbols() {
            StringCollection selSyms = new StringCollection();
            IndexCollection selRows = myGrid.GetSelectedRows(false);

            int n;
            CellPosition pos;
            IQRow obj;

            for (n = 0 ; n < selRows.Count ; n++) {
                pos = new CellPosition(selRows[n], 0);

                if (myGrid.IsCellSelected(pos)) {
                    obj = getRowObject(pos.RowIndex);

                    if (obj != null && obj.IsSymbolRow()) {
                        selSyms.Add(obj.GetSymbol());
                    }
                }
            }

            string [] all = new string[selSyms.Count];
            selSyms.CopyTo(all, 0);
            return all;
        }

        /// <summary>
        /// Same walk as GetSelectedSymbols, but expression rows are accepted too, and their
        /// GetSymbol text is returned.
        /// </summary>
        private string[] GetSelectedSymbolsOrExpressions() {
            StringCollection selSyms = new StringCollection();
            IndexCollection selRows = myGrid.GetSelectedRows(false);

            int n;
            CellPosition pos;
            IQRow obj;

            for (n = 0 ; n < selRows.Count ; n++) {
                pos = new CellPosition(selRows[n], 0);

                if (myGrid.IsCellSelected(pos)) {
                    obj = getRowObject(pos.RowIndex);

                    if (obj != null && obj.IsSymbolOrExpressionRow()) {
                        selSyms.Add(obj.GetSymbol());
                    }
                }
            }

            string [] all = new string[selSyms.Count];
            selSyms.CopyTo(all, 0);
            return all;
        }

        /// <summary>
        /// Flattens the inner records of each selected row that implements IRecordHolder; other
        /// rows add nothing, and a holder can contribute several records.
        /// </summary>
        private Record[] GetSelectedUnderlyingRecords(bool fullSelect) {
            IQRow [] objs = GetSelectedRowObjects(fullSelect);
            ArrayList recs = new ArrayList();

            foreach (IQRow obj in objs) {
                IRecordHolder recs_holder = obj as IRecordHolder;

                if (recs_holder != null) {
                    recs.AddRange(recs_holder.GetInnerRecords());
                }
            }

            return (Record[])recs.ToArray(typeof(Record));
        }

        /// <summary>
        /// Builds the "Model" submenu: quick-set items first, a separator only when there is at
        /// least one, then edit-parameters and what-if for the selected cell. The root is enabled
        /// only when there is a quick item, which also gates the two trailing entries.
        /// </summary>
        private MenuItem getQuickSelectAnalyticsMenuItem() {
            MenuItem[] quick = getQuickSelectAnalyticsMenuItems();

            MenuItem root = new MenuItem("Model", quick);
            MenuItem editParams = getEditAnalyticParametersMenuItem(myGrid.SelectedCellPositionInfo);
            MenuItem whatIf = getWhatIfAnalyticsMenuItem(myGrid.SelectedCellPositionInfo);

            if (quick.Length > 0) {
                root.MenuItems.Add(getSeparatorMenuItem());
            }

            root.MenuItems.Add(editParams);
            root.MenuItems.Add(whatIf);
            root.Enabled = quick.Length > 0;
            return root;
        }

        /// <summary>
        /// Quick-set items come from the records behind the current non-full selection, so an empty
        /// selection yields an empty array.
        /// </summary>
        private MenuItem[] getQuickSelectAnalyticsMenuItems() {
            return RecordAnalyticsManager.Instance.GetQuickSetRecordAnalyticsMenuItems(
                GetSelectedUnderlyingRecords(false)
            );
        }

        /// <summary>
        /// Indicates if the plugin should show long ergonomic instrument names.
        /// </summary>
        public bool ShowLongErgonomicName {
            get {
                return myShowLongErgonomicName;
            }
            set {
                if (myShowLongErgonomicName == value) {
                    return;
                }

                myGrid.SuspendGridStructure();
                myShowLongErgonomicName = value;
                myGrid.ResumeGridStructure();
                SubmitUndo("toggle show contract name");
            }
        }
        /// <summary>
        /// Follows the same pattern as ShowLongErgonomicName: no-op on equal value, otherwise grid
        /// structure rebuild and an undo entry.
        /// </summary>
        public bool ShowExpandedExpressions {
            get {
                return myShowExpandedExpressions;
            }
            set {
                if (myShowExpandedExpressions == value) {
                    return;
                }

                myGrid.SuspendGridStructure();
                myShowExpandedExpressions = value;
                myGrid.ResumeGridStructure();
                SubmitUndo("toggle show expanded expressions");
            }
        }

        /// <summary>
        /// Sets the flag directly, with no grid rebuild and no undo entry, unlike the
        /// ShowLongErgonomicName setter.
        /// </summary>
        internal void fixShowLongErgonomicName(bool val) {
            myShowLongErgonomicName = val;
        }

        /// <summary>
        /// Resolves the name against the master field set, first as a primary name and then as an
        /// alternate name; an unknown name gives -1.
        /// </summary>
        public int GetVisibleColumnIndexFor(string anyFldName) {
            RecordField fld = RecordFieldSet.MasterSet.FindByName(anyFldName);

            if (fld == null) {
                fld = RecordFieldSet.MasterSet.FindByAltName(anyFldName);
            }

            if (fld == null) {
                return -1;
            }

            return GetVisibleColumnIndexFor(fld);
        }

        /// <summary>
        /// The caption searched must match the header style in use, so abbreviated headers look up
        /// AbbreviatedCaption instead of Caption.
        /// </summary>
        public int GetVisibleColumnIndexFor(RecordField fld) {
            return GetVisibleColumnIndexForCaption(AbbreviatedColumnHeaders ? fld.AbbreviatedCaption : fld.Caption);
        }

        /// <summary>
        /// Returns -1 both when no column carries the caption and when the column exists but is
        /// hidden.
        /// </summary>
        public int GetVisibleColumnIndexForCaption(string fldCaption) {
            int idx = myGrid.Columns.IndexFromText(fldCaption);
            
            if (idx >= 0 && myGrid.IsColumnVisible(idx)) {
                return idx;
            }
            
            return -1;
        }

        public IndexCollection GetVisibleColumnIndices() {
            return myGrid.GetVisibleColumnIndices();
        }
        #endregion
        #region DnD support
        /// <summary>
        /// Builds the drag payload for one row: an instrument uses its symbol for all three
        /// arguments. A valid expression uses null as the first argument and picks the description
        /// from its data source kind. Titles, empty rows and invalid expressions give null. Each
        /// data source obtained here is released with DecrementRefCount on every branch before
        /// returning.
        /// </summary>
        private DalleZo.Avalanche.DataExchange.DESymbolInfo ConvertRowToSymbolInfo(IQRow row) {
            if (row is QInstrument) {
                string sym = row.GetSymbol();
                return new DalleZo.Avalanche.DataExchange.DESymbolInfo(sym, sym, sym);
            } else if (row is QExpression) {
                QExpression ex = (QExpression)row;

                if (ex.IsValid()) {
                    RecordDataSource rds = ex.GetRecordDataSource();
                    string expr = row.GetSymbol();

                    if (rds is SymbolBoundRecordDataSource) {
                        // If this is a SymbolBoundRecordDataSource.
                        rds.DecrementRefCount();
                        return new DalleZo.Avalanche.DataExchange.DESymbolInfo(expr, expr, expr);
                    } else if (rds is ChartDataSourceBasedRecordDataSource) {
                        // If this is a ChartDataSourceBasedRecordDataSource,
                        // try to get the inner chart data source name for the ext symbol description.
                        ChartDataSource cds = ((ChartDataSourceBasedRecordDataSource)rds).GetChartDataSource();
                        // The cooked chart source name is the default description;
                        // aggregation-specific sources may replace it with a modifier's inner
                        // name.
                        string extDescr = cds.GetName(KindOfName.Cooked);

                        if (cds.IsAggregationSpecific()) {
                            // A modifier may sit directly at the top or wrapped inside an
                            // expression chart source; either way its inner name becomes the
                            // description.
                            if (cds is ExpressionChartDataSource) {
                                ExpressionChartDataSource expr_cds = (ExpressionChartDataSource)cds;
                                ChartDataSource inner_cds = expr_cds.GetInnerDataSource();

                                if (inner_cds is ModifierChartDataSource) {
                                    ModifierChartDataSource mod_cds = (ModifierChartDataSource)inner_cds;
                                    extDescr = mod_cds.GetInnerName();
                                }

                                // The inner source obtained from the expression source is released
                                // whether or not it was a modifier.
                                inner_cds.DecrementRefCount();
                            } else if (cds is ModifierChartDataSource) {
                                ModifierChartDataSource mod_cds = (ModifierChartDataSource)cds;
                                extDescr = mod_cds.GetInnerName();
                            }

                            cds.DecrementRefCount();
                            rds.DecrementRefCount();

                            // For aggregation-specific sources the row's own expression text stays
                            // in the second slot and only the third carries the extracted name;
                            // otherwise both carry the chart source name.
                            return new DalleZo.Avalanche.DataExchange.DESymbolInfo(null, row.GetSymbol(), extDescr);
                        } else {
                            cds.DecrementRefCount();
                            rds.DecrementRefCount();
                            return new DalleZo.Avalanche.DataExchange.DESymbolInfo(null, extDescr, extDescr);
                        }
                    } else {
                        // If the expression is something else (NA, Subtraction...).
                        rds.DecrementRefCount();
                        return new DalleZo.Avalanche.DataExchange.DESymbolInfo(null, expr, expr);
                    }
                }
            }

            // Reached for instrument-less rows and invalid expressions, which
            // prepareDataTransferObject then leaves out of the symbol format.
            return null;
        }

        /// <summary>
        /// Starts from None so unrecognised data is refused. Quote rows are checked first and may
        /// be copied or moved; plain symbols may only be copied. The incoming texts are handed to
        /// the grid as DNDSymbols. Plain text is not accepted while dragging.
        /// </summary>
        public bool OnSystemDragEnter(DragEventArgs args) {
            args.Effect = DragDropEffects.None;

            if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DEQuoteRowFormat)) {
                DalleZo.Avalanche.DataExchange.DEQuoteRows rows = (DalleZo.Avalanche.DataExchange.DEQuoteRows)args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEQuoteRowFormat);
                myGrid.DNDSymbols = (string[])rows;
                args.Effect = args.AllowedEffect & (DragDropEffects.Copy | DragDropEffects.Move);

                return true;
            } else if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)) {
                DalleZo.Avalanche.DataExchange.DESymbols syms = (DalleZo.Avalanche.DataExchange.DESymbols)args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat);

                myGrid.DNDSymbols = syms.GetRecordExpressions();
                args.Effect = args.AllowedEffect & DragDropEffects.Copy;

                return true;
            }

            return false;
        }

		/// <summary>
		/// Re-runs the same format check on every move, so the effect and DNDSymbols stay current.
		/// </summary>
		public bool OnSystemDragOver(DragEventArgs args) {
			return OnSystemDragEnter(args);
		}

        /// <summary>
        /// Walks the indices twice. The first pass collects symbol infos only for rows
        /// ConvertRowToSymbolInfo can describe. The second records one quote-row entry per index,
        /// including empty rows as Empty. The quote-row format is always set, while the symbol and
        /// text formats are added only when the first pass found something.
        /// </summary>
        private DataObject prepareDataTransferObject(int[] idxs) {
            DalleZo.Avalanche.DataExchange.DESymbols symbols = new DalleZo.Avalanche.DataExchange.DESymbols();

            int n;
            DalleZo.Avalanche.DataExchange.DESymbolInfo sym;

            for (n = 0 ; n < idxs.Length ; n++) {
                sym = this.ConvertRowToSymbolInfo(getRowObject(idxs[n]));

                if (sym != null) {
                    symbols.Add(sym);
                }
            }

            DalleZo.Avalanche.DataExchange.DEQuoteRows dndQRows = new DalleZo.Avalanche.DataExchange.DEQuoteRows();
            IQRow dndQRow;

            for (n = 0 ; n < idxs.Length ; n++) {
                dndQRow = getRowObject(idxs[n]);

                // Checked before using dndQRow because an empty row has no row object; a non-empty
                // row that is none of the three kinds is skipped.
                if (isEmptyRow(idxs[n])) {
                    dndQRows.Add(new DalleZo.Avalanche.DataExchange.DEQuoteRowInfo("", DalleZo.Avalanche.DataExchange.QuoteRowType.Empty));
                }
                else if (dndQRow.IsSymbolRow()) {
                    dndQRows.Add(new DalleZo.Avalanche.DataExchange.DEQuoteRowInfo(dndQRow.GetSymbol(), DalleZo.Avalanche.DataExchange.QuoteRowType.Symbol));
                }
                else if (dndQRow is QExpression) {
                    dndQRows.Add(new DalleZo.Avalanche.DataExchange.DEQuoteRowInfo(dndQRow.GetSymbol(), DalleZo.Avalanche.DataExchange.QuoteRowType.Expression));
                }
                else if (dndQRow is QTitle) {
                    dndQRows.Add(new DalleZo.Avalanche.DataExchange.DEQuoteRowInfo(((QTitle)dndQRow).Text, DalleZo.Avalanche.DataExchange.QuoteRowType.Title));
                }
            }

            
            DataObject res = new DataObject(DalleZo.Avalanche.DataExchange.DEFormats.DEQuoteRowFormat, dndQRows);

            if (symbols.Count > 0) {
                res.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat, symbols);

                // create string format from symbols
                List<string> stringSymbols = new List<string>();
                // Entries with a null RecordExpression are left out of the text. For example, a
                // symbol info whose Symbol and RecordExpression are both "'X Y'" contributes X Y,
                // with the first and last characters removed.
                for (int i = 0; i < symbols.Count; i++) {
                    DalleZo.Avalanche.DataExchange.DESymbolInfo info = symbols[i];
                    if (info.RecordExpression != null) {
                        if (info.Symbol == info.RecordExpression && info.RecordExpression.StartsWith("'")) {
                            // if is a superencoded symbol, trim it
                            stringSymbols.Add(info.RecordExpression.Substring(1, info.RecordExpression.Length - 2));
                        } else {
                            stringSymbols.Add(info.RecordExpression);
                        }
                    }
                }
                // Lines are joined with CRLF and a CRLF is appended, so each symbol ends its own
                // line, matching the CRLF split used by the text branch of executeDropOrPaste.
                res.SetData(DataFormats.StringFormat, String.Join("\r\n", stringSymbols.ToArray()) + "\r\n");
            }
            return res;
        }

        /// <summary>
        /// Opens a composite undo action before the drag so everything the drop does in this
        /// process, plus the source-side deletion, undoes as one step. Both drag flags are reset at
        /// the start and end. With no selected rows nothing is dragged and no undo action is
        /// opened.
        /// </summary>
        public void OnSystemDragStart(EventArgs e) {
            myAmIDragTarget = false;
            myAmIDragSource = false;
            int[] selectedRows = myGrid.GetSelectedRows(false).SortedArray;
            
            if (selectedRows.Length == 0) {
                return;
            }
            
            DataObject dragged = this.prepareDataTransferObject(selectedRows);
            string undoName = "Drag and Drop";

            UndoBuffer.Get.BeginCompositeAction(undoName);
            myAmIDragTarget = false;
            // While this flag is set, a drop on this same grid only records its position in
            // executeDropOrPaste instead of inserting copies.
            myAmIDragSource = true;

            DragDropEffects effects = myGrid.DoSystemDragDrop(
                dragged,
                DragDropEffects.Copy | DragDropEffects.Move
            );
            
            // Move to this same grid relocates the selected rows to the recorded position. Move
            // elsewhere deletes the sources here, and the undo name is composed from what the
            // target stored into the shared data object.
            if (effects == DragDropEffects.Move) {
                if (myAmIDragTarget) {
                    myGrid.MoveRowsToLocation(myGrid.GetSelectedRows(false), myAmIDragTargetPos);
                    this.SubmitUndo("move rows");
                    undoName = "move rows";
                }
                else {
                    myGrid.SuspendGridStructure();

                    // selectedRows is sorted ascending, so deleting from the end keeps the lower
                    // indices valid; e.g. rows 2 and 5 are removed as 5 then 2.
                    for (int i = selectedRows.Length - 1 ; i >= 0 ; i--) {
                        int pos = selectedRows[i];
                        this.deleteRow(pos);
                    }

                    myGrid.ResumeGridStructure();
                    myGrid.SelectRowRange(0, 1);
                    this.SubmitUndo("delete");

                    // These strings are read back from the same DataObject after the drop target
                    // wrote them with SetData; executeDropOrPaste writes "Quotes" as the
                    // description.
                    string targetName = (string)dragged.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat);

                    undoName = "Move " + ((string)dragged.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat));

                    if (targetName != "Quotes") {
                        undoName = undoName + " from Quotes to " + targetName;
                    }
                }
            }
            else if (effects == DragDropEffects.Copy) {
                // For a copy, the target's action name becomes the composite undo name; any other
                // effect keeps "Drag and Drop".
                undoName = (string)dragged.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat);
            }

            UndoBuffer.Get.EndCompositeAction(undoName);

            myAmIDragTarget = false;
            myAmIDragSource = false;
        }

        /// <summary>
        /// Performs the drop/paste.
        /// </summary>
        /// <param name="dobj">Data object containing either format of DESymbols or DEQuotesRows (or both).</param>
        /// <param name="insertAt">Index of a row to paste the title at.</param>
        /// <param name="isDrop">Is the executor fired by a drop. Set to <c>true</c> in that case.</param>
        public void executeDropOrPaste(IDataObject dobj, int insertAt, bool isDrop) {
            // Only the position is recorded here; the actual move happens in OnSystemDragStart
            // after DoSystemDragDrop returns with Move.
            if (isDrop && myAmIDragSource) {
                // DnD inside the Quote window are treated as "Move" instead of
                // "Copy & Delete source".
                myAmIDragTarget = true;
                myAmIDragTargetPos = insertAt;
                return;
            }

            // Formats are tried from richest to plainest: quote rows, then symbol infos, then
            // text; only the first one present is used.
            if (dobj.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DEQuoteRowFormat)) {
                DalleZo.Avalanche.DataExchange.DEQuoteRows dndrows = (DalleZo.Avalanche.DataExchange.DEQuoteRows)dobj.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEQuoteRowFormat);

                // Every item is inserted at the same insertAt, so walking backwards keeps the
                // source order: A, B, C dropped at row 4 end up as rows 4, 5 and 6.
                for (int i = dndrows.Count - 1 ; i >= 0 ; i--) {
                    switch (dndrows[i].RowType) {
                        case DalleZo.Avalanche.DataExchange.QuoteRowType.Empty:
                            this.insertRow(null, insertAt);
                            break;

                        // Symbols and expressions both go through insertInstrument with the stored
                        // text, which decides the row kind.
                        case DalleZo.Avalanche.DataExchange.QuoteRowType.Symbol:
                            this.insertInstrument(dndrows[i].Text, insertAt);
                            break;

                        case DalleZo.Avalanche.DataExchange.QuoteRowType.Expression:
                            this.insertInstrument(dndrows[i].Text, insertAt);
                            break;

                        case DalleZo.Avalanche.DataExchange.QuoteRowType.Title:
                            this.insertTitle(dndrows[i].Text, insertAt);
                            break;
                    }
                }

                // Selects all inserted rows, then writes the undo name, what was dropped and the
                // target name into the data object for the drag source to read.
                myGrid.SelectRowRange(insertAt, dndrows.Count);
                this.SubmitUndo("Add Rows To Quote Board");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, "Add Rows To Quote Board");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, "objects");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Quotes");
            }
            else if (dobj.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)) {
                DalleZo.Avalanche.DataExchange.DESymbols symbols = (DalleZo.Avalanche.DataExchange.DESymbols)dobj.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat);

                int huge = 0;
                string soleSym = null;

                // Infos with a null RecordExpression are skipped and not counted. Because of the
                // reverse walk, soleSym ends as the first non-null entry, and it is used only when
                // exactly one was inserted.
                for (int i = symbols.Count - 1 ; i >= 0 ; i--) {
                    string recExp = symbols[i].RecordExpression;

                    if (recExp != null) {
                        insertInstrument(recExp, insertAt);
                        huge++;
                        soleSym = recExp;
                    }
                }

                myGrid.SelectRowRange(insertAt, huge);
                this.SubmitUndo("Add Rows To Quote Board");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, "Add Rows To Quote Board");
                // One insertion reports the expression itself; otherwise the count, e.g. "3
                // symbols".
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, huge == 1 ? soleSym : huge.ToString() + " symbols");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Quotes");
            }
            else if (dobj.GetDataPresent(DataFormats.StringFormat, true)) {
                // Try to insert the dropped string. It could be a saved Quotes window
                // saved by hand...
                string dropped = (string)dobj.GetData(DataFormats.StringFormat, true);
                // Text is upper-cased and split only on CRLF with empty lines removed, so bare LF
                // separators leave several entries in one line.
                string[] lines = dropped.ToUpper().Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);

                int huge = 0;
                string soleSym = null;

                for (int i = lines.Length - 1 ; i >= 0 ; i--) {
                    lines[i] = lines[i].Trim();

                    if (lines[i].Length == 0) {
                        continue;
                    }

                    // Take max 100 characters for a symbol. This is done to prevent an unwanted hang when ExpressionExecutor
                    // is processing a measureless string down the road here... Limiting is not the best thing possible,
                    // because someone could type a few more than 100 characters and the rows would be cut without the user's consent.
                    if (lines[i].Length > 100) {
                        // Applied before the tab/comma cut, so only the first 100 characters are
                        // searched for a separator.
                        lines[i] = lines[i].Substring(0, 100);
                    }

                    // take only the part before , or TAB character
                    int firstMark = lines[i].IndexOfAny(new char[] {'\t', ','});

                    // A separator at index 0 is ignored (firstMark > 0), so such a line is kept
                    // whole; otherwise the text before it is trimmed and used.
                    if (firstMark > 0) {
                        lines[i] = lines[i].Substring(0, firstMark).Trim();
                    }

                    if (lines[i].Length == 0) {
                        continue;
                    }

                    // A leading '#' makes a title from the rest of the line, mirroring the "#"
                    // encoding used by GetSymbolsForSSL; soleSym keeps the '#'.
                    if (lines[i].StartsWith("#")) {
                        this.InsertTitle(lines[i].Substring(1), insertAt);
                        huge++;
                        soleSym = lines[i];
                    } else {
                        // It maybe could be a symbol or an expression - but only symbol can be interpreted by the expression executor.
                        InputValidationResult res = InputValidator.Validate(this.Kit, lines[i], PreferWhat.Nothing);

                        // Lines that fail validation are dropped silently, while warnings are
                        // still inserted.
                        if (!res.IsError) {
                            insertInstrument(lines[i], insertAt);
                            huge++;
                            soleSym = lines[i];
                        }
                    }
                }

                // huge counts titles and instruments together, so the description reads "N rows"
                // unless exactly one line was used.
                myGrid.SelectRowRange(insertAt, huge);
                this.SubmitUndo("Add Rows To Quote Board");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, "Add Rows To Quote Board");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, huge == 1 ? soleSym : huge.ToString() + " rows");
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Quotes");
            }
        }

        /// <summary>
        /// Passes isDrop as true, which enables the same-grid move shortcut in executeDropOrPaste.
        /// </summary>
        public void OnSystemDragDrop(DragEventArgs args, int insertAt) {
            IDataObject dobj = args.Data;
            this.executeDropOrPaste(dobj, insertAt, true);
        }
        #endregion
        /// <summary>
        /// Only repaints on change; unlike the other display toggles it neither rebuilds the grid
        /// structure nor records an undo step.
        /// </summary>
        public bool ShowRawPrices {
            get {
                return myShowRawPrices;
            }
            set {
                if (value == myShowRawPrices) {
                    return;
                }

                this.myShowRawPrices = value;
                myGrid.InvalidateAll();
            }
        }

        /// <summary>
        /// Tolerates a grid that is already gone.
        /// </summary>
        public void CloseInPlaceEditor(bool isCanceled) {
            if (myGrid != null) {
                myGrid.CloseInPlaceEditor(isCanceled);
            }
        }

        /// <summary>
        /// Title edits bypass validation. Only a single non-blank line is checked, so multi-line or
        /// blank input leaves ea as it came in.
        /// </summary>
        private void OnIpeValidateEvent (IInPlaceEditor source, InPlaceEditValidateEvArgs ea) {
            if (myIpeInfo.WasInsertTitle || myIpeInfo.WasOverwriteTitle) {
                // Do not validate title edits.
                return;
            }

            string[] result = source.GetResult();

            if (result.Length == 1 && result[0].Trim().Length > 0) {
                // Input starting with "*" is accepted as-is: all error and warning fields are
                // cleared without calling the validator.
                if (result[0].StartsWith("*")) {
                    ea.IsError = ea.IsWarning = false;
                    ea.IsExpressionInOldFormat = false;
                    ea.Column = 0;
                    ea.Message = "";
                    return;
                }

                InputValidationResult res = InputValidator.Validate(Kit, result[0], PreferWhat.Nothing);

                ea.IsError = res.IsError;
                ea.IsWarning = res.IsWarning;
                ea.IsExpressionInOldFormat = res.IsExpressionInOldFormat;
                ea.Column = res.Column;
                ea.Message = res.Message;

                // Old-format expressions are converted and written back into the editor, so the
                // committed text is the new format while ea still carries the validator's flags.
                if (res.IsExpressionInOldFormat) {
                    string newInput = result[0].Trim();
                    newInput = DalleZo.Avalanche.ExpressionFunctions.ExpressionConverter.ConvertExpression(newInput, Kit);
                    source.SetResult(new string[] { newInput });
                }
            }
        }

        /// <summary>
        /// Validates by building the record data source and reading LAST, which forces the
        /// expression to evaluate. isValid, column and msg change only on ExpressionException, so
        /// on success the caller's values stand.
        /// </summary>
        private void ValidateSymbolOrExpression_bak(string s, ref bool isValid, ref int column, ref string msg) {
            RecordDataSource rds = null;
            Record rec = null;

            try {
                rds = RecordExpressionCreator.Create(s, this.Kit, false);
                rec = rds.GetRecord();
                rec.ReadField(StandardRecordFields.LAST);
            } catch (ExpressionException e) {
                isValid = false;
                // The reported column is shifted by one when the input starts with "=".
                column = e.InputPosition.Column + (s.StartsWith("=") ? 1 : 0);
                msg = e.Message;
            } finally {
                // Runs on every path, so the record and data source references are released even
                // when the exception is caught or another exception propagates.
                if (rec != null) rec.DecrementRefCount();
                if (rds != null) rds.DecrementRefCount();
            }
        }

        #region SharedSymbolListSupport
        /// <summary>
        /// The setter only swaps the field; it neither subscribes to manager events nor reloads
        /// rows, unlike LoadSharedSymbolList.
        /// </summary>
        public SharedSymbolsList SharedSymbolList {
            get {
                return mySSL;
            }
            set {
                mySSL = value;
            }
        }

        public bool IsSharedSymbolList {
            get {
                return mySSL != null;
            }
        }

        public string SharedSymbolListName {
            get {
                if (mySSL != null) {
                    return mySSL.Name;
                }

                return null;
            }
        }

        public string SharedSymbolListId {
            get {
                if (mySSL != null) {
                    return mySSL.Id;
                }

                return null;
            }
        }

        /// <summary>
        /// False when no list is attached.
        /// </summary>
        public bool IsSharedSymbolListDirty {
            get {
                return mySSL != null && mySSL.IsDirty;
            }
        }

        /// <summary>
        /// A null or empty id detaches the list (unsubscribing and clearing it) but keeps the
        /// current rows. Otherwise the first list with a matching Id is loaded, and an unknown id
        /// changes nothing.
        /// </summary>
        public void LoadSharedSymbolListById(string listId) {
            if (listId == null || listId.Length == 0) {
                if (mySSL != null) {
                    UnsubscribeSSLEvents();
                    mySSL = null;
                }
                return;
            } else {
                foreach (SharedSymbolsList sl in SharedSymbolsListsManager.Instance.Lists) {
                    if (sl.Id == listId) {
                        LoadSharedSymbolList(sl);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all rows with the list's content and records one undo step unless the undo
        /// buffer is already replaying an action.
        /// </summary>
        public void LoadSharedSymbolList(SharedSymbolsList list) {
            if (list == null) {
                return;
            }

            // Handlers are added only when no list was attached, so switching from one list to
            // another keeps a single subscription.
            if (mySSL == null) {
                SubscribeSSLEvents();
            }

            // mySSL is null while every existing row is deleted and is set to the new list before
            // any new row is inserted.
            mySSL = null;
            myGrid.SuspendGridStructure();

            for (int n = myGrid.Rows.Count - 1 ; n >= 0 ; n--) {
                deleteRow(n);
            }

            mySSL = list;

            // Row 0 is always a header title, marked "* " when the list is dirty; list entries
            // start at row 1, which is why GetSymbolsForSSL and SSLSymbolCount skip row 0 when a
            // list is attached.
            insertRow(new QTitle(this, "Shared Symbol List: " + (mySSL.IsDirty ? "* " : "") + mySSL.Name), 0);

            for (int n = 0 ; n < mySSL.Symbols.Length ; n++) {
                IQRow row = null;

                // An empty entry becomes an empty (null) row, "#text" a title, and anything else a
                // row from createRowObject.
                if (mySSL.Symbols[n] != "") {
                    if (mySSL.Symbols[n].StartsWith("#")) {
                        row = new QTitle(this, mySSL.Symbols[n].Substring(1));
                    }
                    else {
                        row = createRowObject(mySSL.Symbols[n]);
                    }
                }
                insertRow(row, n + 1);
            }

            myGrid.ResumeGridStructure();

            // SSL notification is suspended around the undo submission and resumed right after.
            if (!UndoBuffer.Get.ActionExecutionInProgress) {
                this.SuspendSSLNotify();
                this.SubmitUndo("load shared symbol list");
                this.ResumeSSLNotify();
            }
        }

        /// <summary>
        /// Skips the header row when a list is attached and encodes rows the way
        /// LoadSharedSymbolList reads them: "" for empty, decoded symbol, expression text or
        /// "#title". Other row kinds are skipped, output stops at Max_SSL_Size, and trailing blanks
        /// are trimmed: header, "A", empty, empty gives ["A"].
        /// </summary>
        public string[] GetSymbolsForSSL() {
            List<string> res = new List<string>();

            for (int i = (mySSL != null ? 1 : 0) ; i < myGrid.Rows.Count ; i++) {
                IQRow row = (IQRow)myGrid.Rows[i].ExtId;

                if (row == null) {
                    res.Add("");
                }
                else if (row.IsSymbolRow()) {
                    res.Add(new SymbolName(row.GetSymbol()).Decoded);
                }
                else if (row is QExpression) {
                    res.Add(((QExpression)row).GetExpressionAsString(false));
                }
                else if (row is QTitle) {
                    res.Add("#" + ((QTitle)row).Text);
                }

    		    if (res.Count >= SharedSymbolsListsManager.Max_SSL_Size) {
    			    break;
    		    }
            }

            while (res.Count > 0 && res[res.Count - 1] == "") {
                res.RemoveAt(res.Count - 1);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Counts the same row kinds GetSymbolsForSSL exports, but with no size cap and with
        /// trailing empty rows still counted, so it can exceed that array's length.
        /// </summary>
        public int SSLSymbolCount {
            get {
                int c = 0;

                for (int i = (mySSL != null ? 1 : 0) ; i < myGrid.Rows.Count ; i++) {
                    IQRow row = (IQRow)myGrid.Rows[i].ExtId;

                    if (row == null) {
                        c++;
                    }
                    else if (row.IsSymbolOrExpressionRow()) {
                        c++;
                    }
                    else if (row is QTitle) {
                        c++;
                    }
                }

                return c;
            }
        }

        /// <summary>
        /// Unsubscribes only when a list is attached; mySSL itself is left as it is.
        /// </summary>
        private void deinitSSL() {
            if (mySSL != null) {
                UnsubscribeSSLEvents();
            }
        }

        /// <summary>
        /// These handlers live on the manager singleton, so each subscription must be matched by
        /// UnsubscribeSSLEvents or the singleton keeps this source reachable.
        /// </summary>
        private void SubscribeSSLEvents() {
            SharedSymbolsListsManager.Instance.ListChangedEvent += OnSSListChanged;
            SharedSymbolsListsManager.Instance.ListRenamedEvent += OnSSListRenamed;
            SharedSymbolsListsManager.Instance.ListRemovedEvent += OnSSListRemoved;
        }

        private void UnsubscribeSSLEvents() {
            SharedSymbolsListsManager.Instance.ListChangedEvent -= OnSSListChanged;
            SharedSymbolsListsManager.Instance.ListRenamedEvent -= OnSSListRenamed;
            SharedSymbolsListsManager.Instance.ListRemovedEvent -= OnSSListRemoved;
        }

        /// <summary>
        /// Sets the flag LoadSharedSymbolList raises around its undo submission; ResumeSSLNotify
        /// lowers it.
        /// </summary>
        private void SuspendSSLNotify() {
            mySkipSSLNotify = true;
        }

        private void ResumeSSLNotify() {
            mySkipSSLNotify = false;
        }
        #endregion
    }
}
