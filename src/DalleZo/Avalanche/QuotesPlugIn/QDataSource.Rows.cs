using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.SharedSymbolsLists;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.QuotesPlugIn {

	/// <summary>
	/// The row model of the quotes board: row objects linked to grid rows, the row and column
	/// commands, themes and column sets, and the snapshot-delta undo of the whole data source.
	/// </summary>
	public partial class QDataSource {

		#region ------------------------ state ------------------------
		// Position of the cell a context menu was opened on; the menu handlers act on it.
		private SPositionInfo cmenuPosInfo;

		private bool myAbbreviatedColumnHeaders;
		private bool myShowLongErgonomicName;
		private bool myShowExpandedExpressions;
		private bool myShowRawPrices;

		private CompositeStatus myCompositeStatus;
		private bool myDownloadFinished;
		private bool myInPrintPage;

		// Drag and drop of rows within this grid is a move: the drop only records the target row.
		private bool myAmIDragSource;
		private bool myAmIDragTarget;
		private int myAmIDragTargetPos;

		private SharedSymbolsList mySSL;
		private string myDeserializedSSLName;
		private bool mySkipSSLNotify;
		#endregion

		#region ------------------------ properties ------------------------
		public Kit Kit {
			get { return myInstrumentSource.Kit; }
		}

		public InstrumentSource InstrumentSource {
			get { return myInstrumentSource; }
		}

		/// <summary>
		/// The data source keeps its own clone of the theme it is given, with the cell kits built
		/// from it; the previous theme and kits are disposed.
		/// </summary>
		public ThemeRecord Theme {
			get { return myTheme; }
			set {
				ThemeRecord oldTheme = myTheme;
				ThemeKitCollection oldKits = myThemeKitCollection;

				myTheme = value.Clone();
				myThemeKitCollection = new ThemeKitCollection(myTheme, new ThemeKitCollection.CellKitAlternationRestartDelegate(GetAltColorRestartIndex));

				myGrid.SuspendGridStructure();
				applyThemeToGrid();
				myGrid.AutoSizeAllRows();
				myGrid.ResumeGridStructure();
				myGrid.InvalidateAll();

				if (oldTheme != null)
					oldTheme.Dispose();
				if (oldKits != null)
					oldKits.Dispose();

				if (ThemeChanged != null)
					ThemeChanged(this, myTheme);
			}
		}

		public ThemeKitCollection ThemeKitCollection {
			get { return myThemeKitCollection; }
		}
		#endregion

		#region ------------------------ themes & column sets ------------------------
		private void initThemes() {
			myThemeCollection = ThemeRecordCollection.GetInstance();
			myThemeCollection.ThemeUpdated += new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
			myThemeCollection.ThemeDeleted += new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
			myThemeCollection.ThemeApply += new ThemeRecordCollection.ApplyToEventHandler(themeApply);
		}

		private void deinitThemes() {
			myThemeCollection.ThemeUpdated -= new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
			myThemeCollection.ThemeDeleted -= new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
			myThemeCollection.ThemeApply -= new ThemeRecordCollection.ApplyToEventHandler(themeApply);
			ThemeRecordCollection.ReleaseInstance();
			myThemeCollection = null;
			if (myTheme != null)
				myTheme.Dispose();
			if (myThemeKitCollection != null)
				myThemeKitCollection.Dispose();
		}

		private void themeUpdated(object sender, ThemeRecordCollection.UpdatedArgs args) {
			if (myTheme.Name == args.ThemeName)
				Theme = myThemeCollection[args.ThemeName];
		}

		private void themeDeleted(object sender, ThemeRecordCollection.DeletedArgs args) {
			if (myTheme.Name == args.ThemeName)
				Theme = myThemeCollection.DefaultTheme;
		}

		/// <summary>
		/// An apply event addresses this grid, the form holding it, a control the grid lies in, or
		/// every grid when it names no target.
		/// </summary>
		private void themeApply(object sender, ThemeRecordCollection.ApplyToArgs args) {
			bool apply;
			if (args.Control != null)
				apply = myGrid == args.Control;
			else if (args.Form != null)
				apply = ParentForm == args.Form;
			else if (args.Parent != null)
				apply = args.Parent.Contains(myGrid);
			else
				apply = true;

			if (apply) {
				Theme = args.Theme;
				SubmitUndo("apply fonts and colors");
			}
		}

		private void initColumns() {
			myColumnManager = QColumnCollectionManager.GetInstance();
			myColumnManager.ColumnsUpdated += new QColumnCollectionManager.UpdatedEventHandler(ColumnManager_ColumnsUpdated);
			myColumnManager.ColumnsDeleted += new QColumnCollectionManager.DeletedEventHandler(ColumnManager_ColumnsDeleted);
		}

		private void deinitColumns() {
			myColumnManager.ColumnsUpdated -= new QColumnCollectionManager.UpdatedEventHandler(ColumnManager_ColumnsUpdated);
			myColumnManager.ColumnsDeleted -= new QColumnCollectionManager.DeletedEventHandler(ColumnManager_ColumnsDeleted);
			QColumnCollectionManager.ReleaseInstance();
			myColumnManager = null;
		}

		private void ColumnManager_ColumnsUpdated(object sender, QColumnCollectionManager.UpdatedArgs args) {
			CheckAndFireColumnSetChanged();
		}

		private void ColumnManager_ColumnsDeleted(object sender, QColumnCollectionManager.DeletedArgs args) {
			CheckAndFireColumnSetChanged();
		}
		#endregion

		#region ------------------------ undo ------------------------
		/// <summary>
		/// Changes made while undo is suspended become part of the next submitted step.
		/// </summary>
		internal void SuspendUndo() {
			myUndoSuspendCount++;
		}

		internal void ResumeUndo() {
			myUndoSuspendCount--;
		}

		/// <summary>
		/// Takes the current state as the base the next undo step is measured against.
		/// </summary>
		private void InitializeUndo() {
			mySavedSnapshot = new SSnapshot(this);
		}

		/// <summary>
		/// Records what changed since the last step as one undo step. Nothing is recorded while
		/// undo is suspended or another undo action is running, nor when nothing changed.
		/// </summary>
		internal void SubmitUndo(string actionName) {
			if (myUndoSuspendCount > 0 || mySavedSnapshot == null)
				return;
			UndoBuffer.Get.ExecuteIfNotPartOfOtherAction(new GenericUndoAction(this, actionName));
		}

		private void ResumeAndSubmitUndo(string actionName) {
			ResumeUndo();
			SubmitUndo(actionName);
		}

		/// <summary>
		/// The undo delta holds the parts of the saved snapshot that differ from the current
		/// state; null when nothing changed.
		/// </summary>
		public string GetDeltaAndSaveSnapshot() {
			SSnapshot current = new SSnapshot(this);
			SSnapshot delta = current.Diff(mySavedSnapshot);
			mySavedSnapshot = current;
			return delta.IsNull() ? null : delta.Content;
		}

		/// <summary>
		/// The current values of the parts a delta changes: applying it redoes what the delta
		/// undoes.
		/// </summary>
		public string GetReversedDelta(string deltaString) {
			return mySavedSnapshot.ReverseDiff(new SSnapshot(deltaString)).Content;
		}

		public string SaveSnapshotAndApplyDelta(string deltaString) {
			SSnapshot delta = new SSnapshot(deltaString);
			SSnapshot reversed = new SSnapshot(this).ReverseDiff(delta);
			SuspendUndo();
			try {
				delta.ApplyTo(this);
			}
			finally {
				ResumeUndo();
			}
			mySavedSnapshot = new SSnapshot(this);
			return reversed.Content;
		}
		#endregion

		#region ------------------------ state as strings ------------------------
		private delegate void WriteOrRead(IFormatter formatter, Stream stream);

		private static string saveToString(WriteOrRead write) {
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
			formatter.BeginWrite();
			write(formatter, formatter.WriteStream);
			formatter.EndWrite();
			return formatter.ContentAsXml;
		}

		private static void restoreFromString(string content, WriteOrRead read) {
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
			formatter.BeginRead(content);
			read(formatter, formatter.ReadStream);
			formatter.EndRead();
		}

		private string saveOptionsToString() { return saveToString(serializeOptions); }
		private void restoreOptionsFromString(string s) { restoreFromString(s, deserializeOptions); }

		private string saveThemeToString() { return saveToString(serializeTheme); }
		private void restoreThemeFromString(string s) { restoreFromString(s, deserializeTheme); }

		private string saveColumnsToString() { return saveToString(serializeColumns); }
		private void restoreColumnsFromString(string s) { restoreFromString(s, deserializeColumns); }

		private string saveRowsToString() { return saveToString(serializeRows); }
		private void restoreRowsFromString(string s) { restoreFromString(s, deserializeRows); }

		private string saveGridOptionsToString() { return saveToString(serializeGridOptions); }
		private void restoreGridOptionsFromString(string s) { restoreFromString(s, deserializeGridOptions); }

		private string saveSelectionToString() { return saveToString(serializeSelection); }
		private void restoreSelectionFromString(string s) { restoreFromString(s, deserializeSelection); }

		private string saveRowToString(int rowIndex) {
			if (!myGrid.IsRowValid(rowIndex))
				return null;
			return saveToString(delegate(IFormatter formatter, Stream stream) { serializeRowAt(formatter, stream, rowIndex); });
		}
		#endregion

		#region ------------------------ row objects ------------------------
		private IQRow getRowObject(object extRowId) {
			return extRowId as IQRow;
		}

		private IQRow getRowObject(int rowIndex) {
			checkRow(rowIndex);
			return getRowObject(myGrid.Rows[rowIndex].ExtId);
		}

		private bool isEmptyRow(int rowIndex) {
			checkRow(rowIndex);
			return myGrid.Rows[rowIndex].ExtId == null;
		}

		private bool isSymbolRow(object extRowId) {
			IQRow row = getRowObject(extRowId);
			return row != null && row.IsSymbolRow();
		}

		/// <summary>
		/// False past the last row, so a scan can run until it leaves the grid.
		/// </summary>
		private bool isSymbolRow(int rowIndex) {
			return myGrid.IsRowValid(rowIndex) && isSymbolRow(myGrid.Rows[rowIndex].ExtId);
		}

		private bool isSymbolOrExpressionRow(object extRowId) {
			IQRow row = getRowObject(extRowId);
			return row != null && row.IsSymbolOrExpressionRow();
		}

		private bool isTitleRow(int rowIndex) {
			return myGrid.IsRowValid(rowIndex) && myGrid.Rows[rowIndex].ExtId is QTitle;
		}

		private string getSymbol(object extRowId) {
			IQRow row = getRowObject(extRowId);
			return row == null ? "" : row.GetSymbol();
		}

		/// <summary>
		/// An empty row can't be edited through its row; a column without a field passes an empty
		/// column to the row.
		/// </summary>
		private SQRowEditInfo getEditInfo(object extRowId, object extColId) {
			IQRow row = getRowObject(extRowId);
			if (row == null)
				return new SQRowEditInfo();
			SQColumn column = extColId == null ? default(SQColumn) : (SQColumn)extColId;
			return row.GetEditInfo(column);
		}

		/// <summary>
		/// Text starting with '*' defines a chain, with '=' an expression; anything else is a
		/// symbol.
		/// </summary>
		private IQRow createRowObject(string text) {
			text = text.Trim();
			if (text.StartsWith("*")) {
				QChain chain = new QChain(this, text);
				chain.Changed += new EventHandler(OnChainChanged);
				return chain;
			}
			if (text.StartsWith("="))
				return new QExpression(this, text);
			return new QInstrument(this, text);
		}

		private void linkRowObject(IQRow row, int rowIndex) {
			myGrid.Rows[rowIndex].ExtId = row;
			row.GUIProxy = new GridControlRow(myGrid, rowIndex);
			myRows.Add(row);
			myGrid.AutoSizeRow(rowIndex);
		}

		/// <summary>
		/// Detaches and disposes the row object of a grid row; the grid row itself stays.
		/// </summary>
		private void dropRowObject(int rowIndex) {
			IQRow row = getRowObject(rowIndex);
			if (row == null)
				return;
			myGrid.Rows[rowIndex].ExtId = null;
			myRows.Remove(row);
			QChain chain = row as QChain;
			if (chain != null)
				chain.Changed -= new EventHandler(OnChainChanged);
			row.Dispose();
		}

		/// <summary>
		/// Rows are added after the last row in use, above the empty rows the grid keeps at its
		/// end.
		/// </summary>
		private int appendRowIndex() {
			int rowIndex = myGrid.Rows.Count - 1;
			while (rowIndex >= 0 && myGrid.Rows[rowIndex].ExtId == null)
				rowIndex--;
			return rowIndex + 1;
		}

		private void insertRow(IQRow row, int rowIndex) {
			myGrid.SuspendGridStructure();
			myGrid.InsertEmptyRowAt(rowIndex);
			if (row != null)
				linkRowObject(row, rowIndex);
			myGrid.ResumeGridStructure();
		}

		private void deleteRow(int rowIndex) {
			checkRow(rowIndex);
			dropRowObject(rowIndex);
			myGrid.DeleteRow(rowIndex);
		}

		/// <summary>
		/// Deletes from the last row up, so the rows still to go keep their indices.
		/// </summary>
		private void deleteRows(int startRowIndex, int rowCount) {
			for (int rowIndex = startRowIndex + rowCount - 1; rowIndex >= startRowIndex; rowIndex--)
				deleteRow(rowIndex);
		}

		private void clearRow(int rowIndex) {
			checkRow(rowIndex);
			dropRowObject(rowIndex);
			myGrid.ClearRow(rowIndex);
			if (myGrid.IsRowValid(rowIndex))
				myGrid.AutoSizeRow(rowIndex);
		}

		private void overwriteRow(IQRow row, int rowIndex) {
			clearRow(rowIndex);
			if (row != null)
				linkRowObject(row, rowIndex);
		}

		private void insertInstrument(string text, int rowIndex) {
			insertRow(createRowObject(text), rowIndex);
		}

		private void insertTitle(string text, int rowIndex) {
			insertRow(new QTitle(this, text), rowIndex);
		}

		/// <summary>
		/// A chain that has its symbols is replaced by one row a symbol; one that fails keeps its
		/// row with the error text.
		/// </summary>
		private void OnChainChanged(object sender, EventArgs e) {
			QChain chain = (QChain)sender;
			if (!chain.IsReady || chain.Count == 0 || myGrid == null)
				return;
			for (int rowIndex = 0; rowIndex < myGrid.Rows.Count; rowIndex++) {
				if (myGrid.Rows[rowIndex].ExtId != chain)
					continue;
				string[] symbols = chain.GetSymbols(true);
				myGrid.SuspendGridStructure();
				deleteRow(rowIndex);
				for (int i = symbols.Length - 1; i >= 0; i--)
					insertInstrument(symbols[i], rowIndex);
				myGrid.ResumeGridStructure();
				SubmitUndo("insert chain");
				return;
			}
		}
		#endregion

		#region ------------------------ row and column commands ------------------------
		public void InsertEmptyRow(int rowIndex) {
			insertRow(null, rowIndex);
			SubmitUndo("insert empty row");
		}

		public void AppendEmptyRow() {
			InsertEmptyRow(appendRowIndex());
		}

		/// <summary>
		/// Inside the insert-title edit the step is recorded when the edit ends, with the title
		/// typed.
		/// </summary>
		public void InsertTitle(string text, int rowIndex) {
			insertTitle(text, rowIndex);
			if (!myIpeInfo.WasInsertTitle)
				SubmitUndo("insert title");
		}

		public void AppendTitle(string text) {
			InsertTitle(text, appendRowIndex());
		}

		/// <summary>
		/// Inserts a title above the selected row and opens it for editing.
		/// </summary>
		public void InsertTitle() {
			cmenuInsertTitle(this, EventArgs.Empty);
		}

		public void InsertInstrument(string text, int rowIndex) {
			insertInstrument(text, rowIndex);
			SubmitUndo("insert symbol");
		}

		public void InsertInstrumentRange(string[] texts, int rowIndex) {
			myGrid.SuspendGridStructure();
			for (int i = texts.Length - 1; i >= 0; i--)
				insertInstrument(texts[i], rowIndex);
			myGrid.ResumeGridStructure();
			SubmitUndo(texts.Length == 1 ? "insert symbol" : "insert symbols");
		}

		/// <summary>
		/// Rows from rowIndex on are replaced one a symbol; symbols past the last row are added.
		/// </summary>
		public void OverwriteInstrumentRange(string[] texts, int rowIndex) {
			myGrid.SuspendGridStructure();
			for (int i = 0; i < texts.Length; i++) {
				if (myGrid.IsRowValid(rowIndex + i))
					overwriteRow(createRowObject(texts[i]), rowIndex + i);
				else
					insertInstrument(texts[i], appendRowIndex());
			}
			myGrid.ResumeGridStructure();
			SubmitUndo(texts.Length == 1 ? "overwrite symbol" : "overwrite symbols");
		}

		public void AppendInstrumentRange(string[] texts) {
			InsertInstrumentRange(texts, appendRowIndex());
		}

		public void DeleteRow(int rowIndex) {
			if (!myGrid.IsRowValid(rowIndex))
				return;
			deleteRow(rowIndex);
			SubmitUndo("delete row");
		}

		/// <summary>
		/// Deletes the selected rows; with fullSelect only rows selected as a whole.
		/// </summary>
		public bool DeleteSelectedRows(bool fullSelect) {
			int[] rows = myGrid.GetSelectedRows(fullSelect).SortedArray;
			if (rows.Length == 0)
				return false;
			myGrid.SuspendGridStructure();
			for (int i = rows.Length - 1; i >= 0; i--) {
				if (myGrid.IsRowValid(rows[i]))
					deleteRow(rows[i]);
			}
			myGrid.ResumeGridStructure();
			SubmitUndo(rows.Length == 1 ? "delete row" : "delete rows");
			return true;
		}

		public void ClearRow(int rowIndex) {
			if (!myGrid.IsRowValid(rowIndex))
				return;
			clearRow(rowIndex);
			SubmitUndo("delete row content");
		}

		/// <summary>
		/// Empties the selected symbol rows; titles and other rows stay.
		/// </summary>
		public void ClearSelectedRows() {
			bool cleared = false;
			myGrid.SuspendGridStructure();
			foreach (int rowIndex in myGrid.GetSelectedRows(false).SortedArray) {
				if (isSymbolRow(rowIndex)) {
					clearRow(rowIndex);
					cleared = true;
				}
			}
			myGrid.ResumeGridStructure();
			if (cleared)
				SubmitUndo("delete rows content");
		}

		private int FullySelectedRowsCount() {
			return myGrid.GetSelectedRows(true).Count;
		}

		private int SymbolOnlySelectedRowsCount(bool fullSelect) {
			int count = 0;
			foreach (int rowIndex in myGrid.GetSelectedRows(fullSelect).SortedArray) {
				if (isSymbolRow(rowIndex))
					count++;
			}
			return count;
		}

		public void InsertEmptyColumn(int colIndex) {
			myGrid.InsertEmptyColumnAt(colIndex);
			SubmitUndo("insert empty column");
		}

		public void AppendEmptyColumn() {
			myGrid.AppendEmptyColumn();
			SubmitUndo("insert empty column");
		}

		public void DeleteColumn(int colIndex) {
			string colName = myGrid.Columns[colIndex].Text;
			myGrid.DeleteColumn(colIndex);
			SubmitUndo("delete column " + colName);
		}

		/// <summary>
		/// Delete removes the selected rows, Insert adds an empty row above the selected one;
		/// keys go to the editor while one is open.
		/// </summary>
		public void PreviewKey(KeyEventArgs e) {
			if (myGrid.IsInPlaceEditorActive)
				return;
			switch (e.KeyCode) {
				case Keys.Delete:
					if (!DeleteSelectedRows(true) && myGrid.IsRowValid(myGrid.SelectedRow))
						ClearRow(myGrid.SelectedRow);
					e.Handled = true;
					break;
				case Keys.Insert:
					if (myGrid.IsRowValid(myGrid.SelectedRow))
						InsertEmptyRow(myGrid.SelectedRow);
					else
						AppendEmptyRow();
					e.Handled = true;
					break;
			}
		}

		public int ReplaceSymbol(string oldSymbol, string newSymbol) {
			int count = 0;
			foreach (IQRow row in myRows) {
				ISymbolEditReplacer replacer = row as ISymbolEditReplacer;
				if (replacer != null)
					count += replacer.ReplaceSymbol(oldSymbol, newSymbol);
			}
			if (count > 0)
				SubmitUndo("replace symbol");
			return count;
		}
		#endregion

		#region ------------------------ title editing ------------------------
		/// <summary>
		/// Ends the edit of a title just inserted: a cancelled or empty title takes its row away
		/// again, else the title and its row become one undo step.
		/// </summary>
		private void finishInsertAndIpeTitle(bool isCanceled, string title) {
			int rowIndex = myIpeInfo.RowIndex;
			myIpeInfo.Clear();
			if (!isTitleRow(rowIndex))
				return;
			if (isCanceled || title == null || title.Trim().Length == 0) {
				deleteRow(rowIndex);
				return;
			}
			getRowObject(rowIndex).SetEditText(null, title);
			SubmitUndo("insert title");
		}

		/// <summary>
		/// Ends the edit of an existing title; a cancelled edit leaves it as it was.
		/// </summary>
		private void finishOverwriteAndIpeTitle(bool isCanceled, string title) {
			int rowIndex = myIpeInfo.RowIndex;
			myIpeInfo.Clear();
			if (isCanceled || !isTitleRow(rowIndex))
				return;
			getRowObject(rowIndex).SetEditText(null, title);
			SubmitUndo("edit title");
		}
		#endregion
	}
}
