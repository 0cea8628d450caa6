/*
 * Serves as the grid's data, drawing and editing source for a quotes list. Each grid row's
 * external id is an IQRow, and measuring, drawing and editing are handed to it; a null id marks
 * empty space below the data, which is drawn with theme kits and an empty string. In-place editing
 * runs in two steps. GetInPlaceEditor picks a symbol or text editor, records state in myIpeInfo
 * and hooks its validate event. InPlaceEditFinished unhooks it, then finishes a title edit or
 * edits, overwrites or appends rows. Sorting, clipboard copy/cut/paste in several text formats,
 * the symbol chooser and the property setters all finish by raising change events or submitting
 * undo steps.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.CrashReporting;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.EasyBookmark;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	public partial class QDataSource : IGridDataSource, IGridMixedSource, IGridRowSource, IGridCellSource, IGridContextMenuSource, IGridInPlaceEditSource, IGridFontSizeFitter, IGridSystemDnDHandler, IDisposable, IUndoTarget, DomObject, ISymbolEditReplacer
	{
		#region IGridRowSource implementation

		/// <summary>
		/// Row ids are expected to be IQRow objects; a null id is empty space below the data and
		/// gets the default style.
		/// </summary>
		public ERowDrawStyle GetRowDrawStyle(object extRowId)
		{
			if(extRowId==null) {
				return ERowDrawStyle.Default;
			}

			IQRow qrow = extRowId as IQRow;
			return qrow.GetRowDrawStyle();
		}
		#endregion

		#region IGridMixedSource Members
		public Size MeasureRow(SRowDrawInfo rdInfo)
		{
			// empty row
			if(rdInfo.extRowId==null) {
				// Empty space is measured as a blank cell of the grid's default kit, so its height
				// matches an ordinary empty row.
				CellKitPair emptyCells = rdInfo.grid.DefaultCellKit;
				return emptyCells.Measure(rdInfo.g, "");
			}

			IQRow qrow = rdInfo.extRowId as IQRow;
			return qrow.MeasureRow(rdInfo);
			
		}

		public void DrawRow(SRowDrawInfo rdInfo)
		{
			// empty row
			if(rdInfo.extRowId==null) {
				// Empty space gets no row-level painting here; only real rows draw themselves.
				return;
			}

			IQRow qrow = rdInfo.extRowId as IQRow;
			qrow.DrawRow(rdInfo);
		}
		#endregion

		#region IGridCellSource Members
		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			Size size;
			if(cdInfo.extRowId==null) {
				// The empty kit is looked up per row index. The grid's current resize ratio is
				// applied before measuring so that the size agrees with what DrawCell paints using
				// the same ratio.
				CellKitPair emptyCells = ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
				emptyCells.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				size = emptyCells.Measure(cdInfo.g, "");
			}
			else {
				IQRow qrow = cdInfo.extRowId as IQRow;
				size = qrow.MeasureCell(cdInfo);
			}

			return size;
		}

		public void DrawCell(SCellDrawInfo cdInfo)
		{
			if(cdInfo.extRowId==null) {
				CellKitPair emptyCells = ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
				emptyCells.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				emptyCells.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
			}
			else {
				IQRow qrow = cdInfo.extRowId as IQRow;
				qrow.DrawCell(cdInfo);
			}
		}

		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			float useRatio;
			if(cdInfo.extRowId==null) {
				CellKitPair emptyCells = ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
				// The ratio is computed for an empty string, so for empty space it depends only on
				// the kit's font and the given width.
				useRatio = emptyCells.CalcFitWidthFontResizeRatio(cdInfo.g, "", width);
			}
			else {
				IQRow qrow = cdInfo.extRowId as IQRow;
				useRatio = qrow.FitToCellWidthFontRatio(cdInfo, width);
			}

			return useRatio;
		}
		#endregion

        #region IGridFontSizeFitter Members Implementation
		/// <summary>
		/// Passes straight through to the grid, so the font ratio always matches what the grid
		/// uses.
		/// </summary>
		public float FontResizeRatio { get { return myGrid.FontResizeRatio; } }
        #endregion 

		#region IGridAutoSizeRow interface implementation
        /// <summary>
        /// For empty space the passed fontResizeRatio is not used; the height comes from the
        /// default kit measured on an empty string.
        /// </summary>
        public int QuickRowHeight(UniGraphics g, float fontResizeRatio, object extRowId)
        {
            if (extRowId == null)
                return myGrid.DefaultCellKit.Measure(g, "").Height;

            IQRow qrow = (IQRow)extRowId;
            return qrow.QuickRowHeight(g, fontResizeRatio);
        }  
        #endregion

		#region IGridContextMenuSource Members
		public ContextMenu GetContextMenu(SPositionInfo posInfo)
		{
			// The clicked position is kept in cmenuPosInfo so the menu handlers, such as sorting,
			// act on the column that was right-clicked rather than on the current selection.
			cmenuPosInfo = posInfo;
			return CreateContextMenu(posInfo);
		}

		#endregion

		#region IGridInPlaceEditSource Members
		/// <summary>
		/// A typed key replaces the cell content, and the caret is placed after it so typing
		/// continues; with no key the editor opens on the current content. Before returning, it
		/// records the row count, the selected row, its serialized form and whether it is a title
		/// row in myIpeInfo, for InPlaceEditFinished to use.
		/// </summary>
		private IInPlaceEditor createTextIPE(string initCtx, string keyPressed, Font useFont)
		{
			TextBox tb = new TextBox();
			tb.BorderStyle = System.Windows.Forms.BorderStyle.None;
			if(keyPressed.Length>0) {
				tb.Text = keyPressed;
				tb.SelectionStart = tb.TextLength;
				tb.SelectionLength = 0;
			}
			else {
				tb.Text = initCtx;
			}	
            if (useFont != null)
            {
                tb.Font = useFont;
            }
			
			IInPlaceEditor ipe = new InPlaceEditCtrlWrapper(tb, true);
			myIpeInfo.RowCount = myGrid.Rows.Count;
			myIpeInfo.RowIndex = myGrid.SelectedRow;
			myIpeInfo.OverwrittenRow = saveRowToString(myGrid.SelectedRow);
			myIpeInfo.WasOverwriteTitle = isTitleRow(myGrid.SelectedRow);

			linkIpeEvents(ipe);

			return ipe;
		}

		/// <summary>
		/// myIpeInfo is cleared so title flags left by an earlier text edit cannot send
		/// InPlaceEditFinished down a title path.
		/// </summary>
		private IInPlaceEditor createSymbolIPE(string initCtx, string keyPressed, Font useFont)
		{
			myIpeInfo.Clear();

			IInPlaceEditor ipe = new InPlaceEditTBBWrapper(myInstrumentSource.Kit, keyPressed, initCtx, useFont);

			linkIpeEvents(ipe);

			return ipe;
		}
		
		/// <summary>
		/// Must be paired with unlinkIpeEvents, which InPlaceEditFinished calls, so each editor
		/// holds the validate handler only while it is open.
		/// </summary>
		private void linkIpeEvents(IInPlaceEditor ipe)
		{
			ipe.ValidateEvent += new InPlaceEditValidateEvHandler(OnIpeValidateEvent);
		}
		
		private void unlinkIpeEvents(IInPlaceEditor ipe)
		{
			ipe.ValidateEvent -= OnIpeValidateEvent;
		}

		/// <summary>
		/// Returning null means no editor opens. Checks run in order: a missing column, empty space
		/// (only column 0 opens a new symbol editor), the symbol chooser shortcut, the shared-list
		/// first row, non-editable cells, and finally the choice of editor type.
		/// </summary>
		public IInPlaceEditor GetInPlaceEditor(SPositionInfo posInfo, string keyPressed)
		{
			if(posInfo.colExtId==null) {
				return null;
			}

			// Check whether editing empty space below 
			if(posInfo.rowExtId==null) {
				// Open new only if editing symbol column
				if(posInfo.colIndex==0) {
					// The default kit for this row index is scaled by the current ratio, so a
					// new-symbol editor uses the same font size as the cells around it.
					CellKit cell = ThemeKitCollection.GetDefault(posInfo.rowIndex).Normal;
					cell.FontResizeRatio = this.FontResizeRatio;
					Font useFont = cell.ResizedFont;
					return createSymbolIPE("", keyPressed, useFont);
				}
				return null;
			}

			QInstrument instr = posInfo.rowExtId as QInstrument;
			// Special method for Symbol & Look alike cells in Symbol column
			if(instr!=null && keyPressed.Length==0) {
				SQColumn sqc =  (SQColumn)posInfo.colExtId;
				if(instr.StatusCode==StatusCode.Close && sqc.ColumnName=="Symbol") {
					ChooseAndInsertSymbols(instr.GetSymbol(), true);
					return null; // Don't open IPE
				}
			}
			// Check for disabled rows
			if(this.IsSharedSymbolList && posInfo.rowIndex==0) {
				return null; // no editing at all
			}

			// get common edit information
			SQRowEditInfo editInfo = getEditInfo(posInfo.rowExtId, posInfo.colExtId);

			// If cell is not editable -> don't even call IPE
			if(!editInfo.isEditable) {
				return null;
			}

			// Ensure that an IPE font is always available
			if(editInfo.editFont==null) {
				// Both editor constructors get a font, falling back to the grid default kit's
				// scaled normal font.
				editInfo.editFont = myGrid.DefaultCellKit.Normal.ResizedFont;
			}

			// Create specialised or general text based IPE
			if(isSymbolOrExpressionRow(posInfo.rowExtId)) {
				return createSymbolIPE(editInfo.initEditCtx, keyPressed, editInfo.editFont);
			}
			else {
				return createTextIPE(editInfo.initEditCtx, keyPressed, editInfo.editFont);
			}

		}

		/// <summary>
		/// Returns only the first line of an editor's result, or "" when the result is empty.
		/// </summary>
		private string GetSingleIPEResult(IInPlaceEditor ipe)
		{
			string[] result = ipe.GetResult();
			if(result.Length==0) {
				return "";
			}
			else {
				return result[0];
			}
		}

		/// <summary>
		/// Unlinks the validate handler first, then checks the title flags before the cancel check.
		/// A title finish therefore always runs, and gets a null title when the edit was canceled.
		/// </summary>
		public void InPlaceEditFinished(SPositionInfo posInfo, IInPlaceEditor ipe, bool isCanceled)
		{
			unlinkIpeEvents(ipe);

			// Handle special Title cases (Overwrite/Insert from text mode)
			if(myIpeInfo.WasInsertTitle) {
				string title = isCanceled ? null : GetSingleIPEResult(ipe);
				finishInsertAndIpeTitle(isCanceled, title);
				return;
			}
			if(myIpeInfo.WasOverwriteTitle) {
				string title = isCanceled ? null : GetSingleIPEResult(ipe);
				finishOverwriteAndIpeTitle(isCanceled, title);
				return;
			}

			// Handle regular cases
			if(isCanceled) {
				// A canceled edit may leave behind a row created for it; the row object decides
				// through ShouldRemoveAfterIPE whether that row is cleared.
				IQRow firstRow = getRowObject(posInfo.rowExtId);
				if(firstRow!=null && firstRow.ShouldRemoveAfterIPE(true)) {
					clearRow(posInfo.rowIndex);
				}
				return;
			}

			try {
				string[] result = ipe.GetResult();

				// An empty result clears the edited row.
				if(result.Length==0) {
					clearRow(posInfo.rowIndex);
				}
				else if(getEditInfo(posInfo.rowExtId, posInfo.colExtId).isUpdatable) {
					// single edit
					getRowObject(posInfo.rowExtId).SetEditText(posInfo.colExtId, result[0]);
					SubmitUndo("edit row");
				}
				else {
					// inserts & overwrite
					if(myGrid.IsRowValid(posInfo.rowIndex)) {
						OverwriteInstrumentRange(result, posInfo.rowIndex);
						myGrid.SelectedRow += result.Length;
					}
					else {
						AppendInstrumentRange(result);
						myGrid.SelectedRow = myGrid.Rows.Count-1;
					}
				}
			}
			catch(Exception) {
			}
		}

		#endregion

		#region Context menu actions and IGridContextMenuSource Members
       
		/// <summary>
		/// Only columns whose SQColumn has a quote field can be sorted; otherwise null is returned
		/// and sorting does nothing.
		/// </summary>
		private QRowComparer getRowComparer(int colIndex)
		{
			object extColId = myGrid.Columns[colIndex].ExtId;
			if(extColId==null) {
				return null;
			}
			SQColumn sqc = (SQColumn)extColId;
			if(sqc.fld==null) {
				return null; // No sorting option for non quote columns
			}

			return new QRowComparer(sqc.fld);
		}

		private void SortRange(int fromRowIndex, int toRowIndex, IComparer comp, bool ascending)
		{
			// The end index is exclusive, so the count is to minus from.
			myGrid.SortRows(fromRowIndex, toRowIndex - fromRowIndex, comp, ascending);
		}

		private void SortByColumn(int colIndex, bool ascending)
		{
			QRowComparer comp = getRowComparer(colIndex);
			if(comp==null) {
				return ; // No sorting option for non quote columns
			}
			// With a single selection, a bookmark keeps the selected row on the same item after
			// the rows move.
			Bookmark saveBmk = myGrid.IsMultiSelection ? null : myGrid.GetRowBookmark(myGrid.SelectedRow);

			myGrid.SuspendGridStructure();
			// Each run of consecutive symbol rows is sorted on its own, so the other rows stay in
			// place as separators. Example: a title at 0, symbols at 1–3, a title at 4 and symbols
			// at 5–6 sort 1–3 (count 3), then rowIndex becomes 4 and the increment resumes at 5.
			for(int rowIndex=0; rowIndex<myGrid.Rows.Count; rowIndex++) {
				if(isSymbolRow(rowIndex)) {
					int idx_endOfSymbol = rowIndex+1;
					for( ; isSymbolRow(idx_endOfSymbol); idx_endOfSymbol++) ;
					SortRange(rowIndex, idx_endOfSymbol, comp, ascending);
					rowIndex = idx_endOfSymbol;
				}
			}
			if(saveBmk!=null && saveBmk.IsValid) {
				myGrid.SelectedRow = saveBmk.Index;
			}
			myGrid.ResumeGridStructure();
		}

        public void Sort(SPositionInfo posInfo, bool ascending)
		{
			SortByColumn(posInfo.colIndex, ascending);
			
			// The undo label names the direction and the column's header text, for example "Sort
			// ascending by Last".
			string undoText = "Sort " + (ascending ? "ascending" : "descending")+ " by " + myGrid.Columns[posInfo.colIndex].Text;
			SubmitUndo(undoText);
		}

		/// <summary>
		/// Managing changed notification for Task Pane 
		/// </summary>
		public event AutoFitColumnsChangedHandler AutoFitColumnsChanged;
		/// <summary>
		/// Raised by the AutoFitColumns setter, after the grid value has changed, so listeners read
		/// the new state.
		/// </summary>
		protected void OnAutoFitColumnsChanged(bool newValue) { if(AutoFitColumnsChanged!=null) AutoFitColumnsChanged(this, newValue); }

		public event AutoFitFontChangedHandler AutoFitFontChanged;
		protected void OnAutoFitFontChanged(bool newValue) { if(AutoFitFontChanged!=null) AutoFitFontChanged(this, newValue); }

		public event ColumnSetChangedHandler ColumnSetChanged;
		protected void OnColumnSetChanged(string columnSetName) { if(ColumnSetChanged!=null) ColumnSetChanged(this, columnSetName); }

		public event ThemeChangedHandler ThemeChanged;

		public bool AutoFitColumns
		{
			get { return myGrid.AutoFitColumns; }
			set 
			{
				// Unchanged values return early, so no event fires and no empty undo step is
				// recorded.
				if(value==myGrid.AutoFitColumns)
					return;

				myGrid.AutoFitColumns = value;
				OnAutoFitColumnsChanged(value);
				SubmitUndo("toggle auto fit columns");
			}
		}
        public bool AutoFitFont
        {
            get { return myGrid.AutoFitFont; }
            set
            {
                if (value == myGrid.AutoFitFont)
                    return;

                myGrid.AutoFitFont = value;
                OnAutoFitFontChanged(value);
                SubmitUndo("toggle resize font");
            }
        }

		/// <summary>
		/// Only record-field columns switch between the field's abbreviated caption and its full
		/// caption; other headers keep their text. The changes are batched between suspend and
		/// resume calls on the grid structure.
		/// </summary>
		public bool AbbreviatedColumnHeaders
		{
			get { return myAbbreviatedColumnHeaders;  }
			set {
				if(myAbbreviatedColumnHeaders==value) {
					return;
				}
				myAbbreviatedColumnHeaders=value;
				myGrid.SuspendGridStructure();
				for(int i=0; i<myGrid.Columns.Count; i++) {
					GridColumnHeader col = myGrid.Columns[i];
					SQColumn sqcol = (SQColumn)col.ExtId;
					if(sqcol.IsRecordField()) {
						string colText = (myAbbreviatedColumnHeaders) ?
											sqcol.fld.AbbreviatedCaption : 
											sqcol.fld.Caption;
						myGrid.Columns.ChangeItemText(col, colText);
					}
				}
				myGrid.ResumeGridStructure();
			}
		}

		public void BestFitColumns()
		{
			myGrid.AutoSizeAllColumns();
			SubmitUndo("best fit");
		}
		#endregion
		
		#region Clipboard support
		/// <summary>
		/// Clipboard data is placed starting at the selected row; a clipboard failure shows the
		/// data-exchange error dialog.
		/// </summary>
		public void PasteFromClipboard()
		{
			try {
				IDataObject iData = ClipboardWrapper.GetDataObject();
				int overwriteAt = myGrid.SelectedRow;
				executeDropOrPaste(iData, overwriteAt, false);
			}
			catch(ClipboardException) {
				DataExchangeExceptionDialog.Execute(myGrid.FindForm());
			}
		}

		public void CopySelectionToClipboard()
		{
			// Selected rows come back in ascending order and are serialized into one data object
			// for the clipboard.
			int[] copyRows = myGrid.GetSelectedRows(false).SortedArray;
			if(copyRows.Length==0) {
				return; // undo nothing
			}
			DataObject dataToCopy = prepareDataTransferObject(copyRows);
			try {
				ClipboardWrapper.SetDataObject(dataToCopy, true);
			}
			catch(ClipboardException) {
				DataExchangeExceptionDialog.Execute(myGrid.FindForm());
			}
		}

		public void CutSelectionToClipboard()
		{
			int[] cutRows = myGrid.GetSelectedRows(false).SortedArray;
			if(cutRows.Length==0) {
				return; // undo nothing
			}
			DataObject dataToCopy = prepareDataTransferObject(cutRows);
			try {
				ClipboardWrapper.SetDataObject(dataToCopy, true);
				// Undo is suspended so that all deletions become one "Delete" undo step. Rows are
				// deleted from the highest index down, so lower indices still point at the right
				// rows. The selection then moves to the first cut index.
				SuspendUndo();
				for(int i=cutRows.Length-1; i>=0; i--) {
					deleteRow(cutRows[i]);
				}
				if(cutRows.Length>0) {
					myGrid.SelectedRow = cutRows[0];
				}
				ResumeAndSubmitUndo("Delete");
			}
			catch(ClipboardException) {
				DataExchangeExceptionDialog.Execute(myGrid.FindForm());
			}
		}

		/// <summary>
		/// Writes tab-separated cells and CRLF-separated rows, with an optional header line of the
		/// selected columns. Tabs are added for selected columns skipped before a cell. Example:
		/// with columns {1,3} selected and only column 3 selected in a row, one tab comes before
		/// its text.
		/// </summary>
		public void CopySelectionToClipboardAsText(bool includeColumnHeaders = false)
		{

			int[] selectedColumns = myGrid.GetSelectedColumns(false).SortedArray;
			CellPosition[] selectedCells = myGrid.GetSelectedCells().SortedArray;
			StringBuilder result = new StringBuilder();
			if(includeColumnHeaders) {
				for(int i=0; i<selectedColumns.Length; i++) {
					int idx = selectedColumns[i];
					string cellText = myGrid.Columns[idx].Text;
					if(i!=0) {
						result.Append("\t");
					}
					result.Append(cellText);
				}
				result.Append("\r\n");
			}
			int prevRow = -1;
			int firstColumnIndex = 0;
			for(int cellIndex=0; cellIndex<selectedCells.Length; cellIndex++) {
				CellPosition pos = selectedCells[cellIndex];
				if(prevRow!=-1 && prevRow!=pos.RowIndex) {
					result.Append("\r\n");
					firstColumnIndex =0;
				}

				for(int move=firstColumnIndex; selectedColumns[move]<pos.ColumnIndex && move<selectedColumns.Length; move++) {
					result.Append("\t");
					firstColumnIndex++;
				}
				result.Append(ReadCellAsString(pos));
				
				prevRow = pos.RowIndex;
			}
			string copied = result.ToString();
			try {
				ClipboardWrapper.SetDataObject(copied, true);
			}
			catch(ClipboardException) {
				DataExchangeExceptionDialog.Execute(myGrid.FindForm());
			}
		}

		private string ReadCellAsString(CellPosition cellPosition)
		{
			// Empty space has no row object and copies as an empty string.
			IQRow qrow = (IQRow)myGrid.Rows[cellPosition.RowIndex].ExtId;
			if(qrow==null) {
				return "";
			}
			object extColId = myGrid.Columns[cellPosition.ColumnIndex].ExtId;
			return qrow.GetCellContentAsString(extColId);
		}

		private string ReadCellAsLink(CellPosition cellPosition)
		{
			IQRow qrow = (IQRow)myGrid.Rows[cellPosition.RowIndex].ExtId;
			if (qrow == null)
			{
				return "";
			}
			object extColId = myGrid.Columns[cellPosition.ColumnIndex].ExtId;
			return qrow.GetCellContentAsLink(extColId);
		}

		private string ReadCellAsRtdLink(CellPosition cellPosition, bool isSnapshot)
		{
			IQRow qrow = (IQRow)myGrid.Rows[cellPosition.RowIndex].ExtId;
			if (qrow == null)
			{
				return "";
			}
			object extColId = myGrid.Columns[cellPosition.ColumnIndex].ExtId;
			return qrow.GetCellContentAsRtdLink(extColId, isSnapshot);
		}

		/// <summary>
		/// Copies the selected cells as link text, each encoded cell wrapped in the given prefix
		/// and suffix.
		/// </summary>
		public void CopySelectionToClipboardAsLink(string prefix, string suffix, bool includeColumnHeaders)
		{
			CopySelectionToClipboardAsLinkInternal(prefix, suffix, includeColumnHeaders, false, false);
		}

		public void CopySelectionToClipboardAsRtdLink(bool includeColumnHeaders, bool isSnapshot)
		{
			CopySelectionToClipboardAsLinkInternal(null, null, includeColumnHeaders, true, isSnapshot);
		}

		/// <summary>
		/// Copies every column of each row, either all rows or only the selected ones. Rows are
		/// separated by CRLF and cells by tabs, and the header line covers all columns.
		/// </summary>
		public void CopyRowsToClipboardAsRtdLink(bool selectedRowsOnly, bool includeColumnHeaders, bool isSnapshot)
		{
			StringBuilder result = new StringBuilder();

			if (includeColumnHeaders)
			{
				for (int i = 0; i < myGrid.Columns.Count; i++)
				{
					string cellText = myGrid.Columns[i].Text;
					if (i > 0)
					{
						result.Append("\t");
					}
					result.Append(cellText);
				}
				result.Append("\r\n");
			}

			bool isFirstRow = true;
			for (int rowIndex = 0; rowIndex < myGrid.Rows.Count; rowIndex++)
			{
				if(selectedRowsOnly && !myGrid.IsRowSelected(rowIndex, false))
				{
					continue;
				}
				
				if (!isFirstRow)
				{
					result.Append("\r\n");
				}
				isFirstRow = false;

				for (int columnIndex = 0; columnIndex < myGrid.Columns.Count; columnIndex++)
				{
					if (columnIndex > 0)
					{
						result.Append("\t");
					}

					CellPosition cellPosition = new CellPosition(rowIndex, columnIndex);
					string link = ReadCellAsRtdLink(cellPosition, isSnapshot);
					result.Append(link);
				}
			}
			string copied = result.ToString();

			try
			{
				ClipboardWrapper.SetDataObject(copied, true);
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(myGrid.FindForm());
			}
		}

		/// <summary>
		/// Walks every selected row against every selected column. Unselected cells still get their
		/// separator, so the rows stay rectangular. Link cells are DDE-encoded and wrapped, and an
		/// empty link leaves its slot blank. Other exceptions are sent to the crash reporter rather
		/// than thrown.
		/// </summary>
		private void CopySelectionToClipboardAsLinkInternal(string prefix, string suffix, bool includeColumnHeaders,
			bool isRtdLink, bool isRtdSnapshot)
		{
			try
			{
				string usePrefix = (prefix!=null) ? prefix : "";
				string useSuffix = (suffix!=null) ? suffix : "";
				int[] selectedColumns = myGrid.GetSelectedColumns(false).SortedArray;
				int[] selectedRows = myGrid.GetSelectedRows(false).SortedArray;
				StringBuilder result = new StringBuilder();
				if(includeColumnHeaders) {
					for(int i=0; i<selectedColumns.Length; i++) {
						int columnIndex = selectedColumns[i];
						string cellText = myGrid.Columns[columnIndex].Text;
						if(i!=0) {
							result.Append("\t");
						}
						result.Append(cellText);
					}
					result.Append("\r\n");
				}
				for(int ri=0; ri<selectedRows.Length; ri++) {
					int rowIndex = selectedRows[ri];
					bool isRowFirst = ri==0;

					for(int ci=0; ci<selectedColumns.Length; ci++) {
						int columnIndex = selectedColumns[ci];
						bool isColFirstInRow = ci==0;
						CellPosition cellPosition = new CellPosition(rowIndex, columnIndex);
						bool addRowSep = (!isRowFirst && isColFirstInRow); 
						bool addCellSep = (!isColFirstInRow);
						bool isSelected = myGrid.IsCellSelected(cellPosition);
						if(addRowSep) {
							result.Append("\r\n");
						}
						if(addCellSep) {
							result.Append("\t");
						}
						if(isSelected) {
							if(isRtdLink) {
							    string link = ReadCellAsRtdLink(cellPosition, isRtdSnapshot);
								result.Append(link);
							}
							else {
								string cell = ReadCellAsLink(cellPosition);
								string encodedCell = DDEItemEncoder.Encode(cell);
								if(cell!=null && cell.Length>0) {
									result.Append(usePrefix + encodedCell + useSuffix);
								}
							}
						}
					}
				}
				string copied = result.ToString();
				try {
					ClipboardWrapper.SetDataObject(copied, true);
				}
				catch(ClipboardException) {
					DataExchangeExceptionDialog.Execute(myGrid.FindForm());
				}
			}
			catch (Exception e) 
				{ CrashReporter.Instance.ProblemReport(e); }
		}
		#endregion
		
		#region Symbol support
		public void ChooseAndInsertSymbols()
		{           
			ChooseAndInsertSymbols(null, false);
		}

		/// <summary>
		/// The chooser opens at the selected cell, prefilled with useSymbol. An empty result means
		/// nothing is done. The result overwrites or is inserted at a valid selected row, goes to
		/// row 0 for a header position, and is otherwise appended at the end.
		/// </summary>
		public void ChooseAndInsertSymbols(string useSymbol, bool overwrite)
		{
			SPositionInfo posInfo = myGrid.SelectedCellPositionInfo;
			// The chooser opens at the grid position of the selected cell.
			Point formPoint = new Point(posInfo.gridX, posInfo.gridY);

			SymbolName initSymbol = (useSymbol!=null) ? new SymbolName(useSymbol) : new SymbolName("");
			string[] result = SymbolChoice.SymbolChoice.Choose(myInstrumentSource.Kit, myGrid, formPoint, initSymbol, true, true);
			if(result.Length==0)
				return;

			// Normal click, put the symbols into rows
			if(posInfo.isRowValid) {
				if(overwrite) {
					OverwriteInstrumentRange(result, posInfo.rowIndex);
				}
				else {
					InsertInstrumentRange(result, posInfo.rowIndex);
				}
			}
			// Header click, add the symbols  
			else if(posInfo.isOverHeader) {
				if(overwrite) {
					OverwriteInstrumentRange(result, 0);
				}
				else {
					InsertInstrumentRange(result, 0);
				}
			}
			// Click outside grid, append symbol data
			else {
				AppendInstrumentRange(result);
			}
		}
		#endregion

		#region Misc support

		protected void GridStructChangedHandler(GridControl src)
		{
			CheckAndFireColumnSetChanged();
		}

		/// <summary>
		/// ColumnSetChanged fires only when the current collection's name differs from the one last
		/// seen. Nothing is checked while no column manager exists.
		/// </summary>
		private void CheckAndFireColumnSetChanged()
		{
			if(myColumnManager==null)
				return;

			string newName = getCurColumnCollection(true).Name;
			if(newName!=myPrvColumnSetName) {
				myPrvColumnSetName = newName;
				OnColumnSetChanged(newName);
			}
		}

		protected void GridRowDndFinishedHandler(GridControl src)
		{
			SubmitUndo("row reordering");
		}

		protected void GridColumnDndFinishedHandler(GridControl src)
		{
			SubmitUndo("change columns");
		}

		protected void GridRowResizingFinishedHandler(GridControl src)
		{
			SubmitUndo("resize row");
		}

		protected void GridColumnResizingFinishedHandler(GridControl src)
		{
			SubmitUndo("resize column");
		}

		#endregion

        /// <summary>
        /// An empty collection name is shown as the custom set label. The setter ignores that label
        /// and unknown names, and rebuilds columns only when the named set's content differs from
        /// the current one.
        /// </summary>
        public string CurrentColumnSetName
        {
            get {
                string name = getCurColumnCollection(true).Name;
                if(name.Length==0) {
                    name = "[Custom column set]";
                }
                return name;
            }
            set {
                if(value=="[Custom column set]" || myColumnManager[value]==null)
                    return;

                QColumnCollection curCols = getCurColumnCollection();
                QColumnCollection newCols = myColumnManager[value];
                if(curCols.IsEqualContent(newCols))
                    return;
                
                CreateColumnsFromCollectionName(value);
            }
        }

        #region Local event handlers
		private void cmenuSortAscending(object sender, EventArgs e)
		{
			Sort(cmenuPosInfo, true);
		}
		private void cmenuSortDescending(object sender, EventArgs e)
		{
			Sort(cmenuPosInfo, false);
		}
		private void cmenuEditColumns(object sender, EventArgs e)
		{
			ChooseColumns();
		}
		private void cmenuEditSelectAll(object sender, EventArgs e)
		{
			myGrid.SelectAll();
		}
        private void cmenuEditAlerts(object sender, EventArgs e)
        {
        }
		private void cmenuEditCopy(object sender, EventArgs e)
		{
			CopySelectionToClipboard();
		}
		private void cmenuEditCut(object sender, EventArgs e)
		{
			CutSelectionToClipboard();
		}
		private void cmenuEditPaste(object sender, EventArgs e)
		{
			PasteFromClipboard();
		}
		private void cmenuEditCopyAsText(object sender, EventArgs e)
		{
			CopySelectionToClipboardAsText(false);
		}
		private void cmenuEditCopyAsTextWithColumnHeaders(object sender, EventArgs e)
		{
			CopySelectionToClipboardAsText(true);
		}
		private void cmenuEditCopyAsLink(object sender, EventArgs e)
		{
			// Uses a fixed prefix and a single-quote suffix around each encoded cell; the second
			// handler also adds a header line.
			CopySelectionToClipboardAsLink(@"=FSDDE|Quote!'", @"'", false);
		}
		private void cmenuEditCopyAsLinkWithColumnHeaders(object sender, EventArgs e)
		{
			CopySelectionToClipboardAsLink(@"=FSDDE|Quote!'", @"'", true);
		}

		private void cmenuEditCopyRtdAll(object sender, EventArgs e)
		{
			// Copies all rows with column headers as live links, not snapshots.
			CopyRowsToClipboardAsRtdLink(false, true, false);
		}
		#endregion
		#region Types
		/// <summary>
		/// Holds in-place edit state between GetInPlaceEditor and InPlaceEditFinished; Clear resets
		/// the indices to -1, the title flags to false and the saved row to null.
		/// </summary>
		private class SIpeSpecialInfo
		{
			public int RowIndex;
			public int RowCount;
			public string OverwrittenRow;
			public bool WasOverwriteTitle;
			public bool WasInsertTitle;	

			public void Clear()
			{
				RowIndex = RowCount = -1;
				WasOverwriteTitle = WasInsertTitle = false;
				OverwrittenRow = null;
			}
		}
		#endregion
	}
}
