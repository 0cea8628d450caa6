/*
 * Tracks a grid's selection as one current SelectionRecord being edited plus a list of records
 * committed earlier, all clamped to the cell range given by SetRange. Select calls start over:
 * they clear every record, reapply the range and place a new anchor. Resize calls move only the
 * current record's end. Append calls, when MultiSelect is on, push the current record into the
 * list and start a fresh one. Queries combine the current record with every committed one. Save
 * and Load must keep the same order: the list, then the current record, both corner cells and the
 * range flag.
 */
namespace DalleZo.Avalanche.Grid {
	using System.Runtime.Serialization;
	using System.IO;

	using DalleZo.Utility.Serialization;

	public class MultiSelectionManager
	{
		/// <summary>
		/// Set by SetRange or Load; until then IsInitialized stays false even after a cell is
		/// selected.
		/// </summary>
		bool myIsRangeInitialized = false;

		SelectionRecordCollection mySelections =
			new SelectionRecordCollection();
		
		SelectionRecord myCurrentSelection =
			new SelectionRecord();

		CellPosition myTopLeftCell = new CellPosition();
		CellPosition myBottomRightCell = new CellPosition();

		/// <summary>
		/// Gets value indicating whether there is any initial data in the
		/// Selection manager. I.e. there is existing selected cell(s) can
		/// be provided by property CurrentSelectionCell
		/// </summary>
		public bool IsInitialized {
			get {
				if( ! myIsRangeInitialized )
					return false;

				if( ! myCurrentSelection.IsSelectionInitialized )
					return false;

				return true;
			}
		}

		public bool IsMultiSelection
		{
			get
			{
				// True when the current record spans more than one cell or any earlier selection
				// was committed.
				return myCurrentSelection.IsMultiSelection || mySelections.Count > 0;
			}
		}

		public CellPosition SelectedCell {
			get {
				if( IsInitialized )
					return myCurrentSelection.SelectedCell;

				// Without both a range and a selection, callers get cell (0, 0) instead of stale
				// record data.
				return new CellPosition(0, 0);
			}

			set {
				SelectCell( value );
			}
		}
		
		public CellPosition EndingCell
		{
			get
			{
				if( IsInitialized )
					return myCurrentSelection.EndingCell;

				return new CellPosition( 0, 0 );
			}
		}

		public void Clear() {
			mySelections.Clear();
			myCurrentSelection.Clear();
		}

		/// <summary>
		/// With keepCurrentSelection the existing records are clamped into the new range; otherwise
		/// all selections are dropped and only the range is reapplied.
		/// </summary>
		public void SetRange( CellPosition topLeftCell, CellPosition bottomRightCell, bool keepCurrentSelection ) {
			myTopLeftCell = topLeftCell;
			myBottomRightCell = bottomRightCell;
			myIsRangeInitialized = true;

			if( keepCurrentSelection )
				NormalizeSelection();
			else
				ReinitSelection();
		}

		/// <summary>
		/// Select calls discard every earlier selection, committed ones included, before placing
		/// the new anchor.
		/// </summary>
		public void SelectCell( CellPosition cellPosition ) {
			ReinitSelection();
			myCurrentSelection.SelectCell( cellPosition );
		}

		public void SelectRow( CellPosition cellPosition ) {
			ReinitSelection();
			myCurrentSelection.SelectRow( cellPosition );
		}

		public void SelectColumn( CellPosition cellPosition ) {
			ReinitSelection();
			myCurrentSelection.SelectColumn( cellPosition );
		}

		/// <summary>
		/// Resizing keeps the anchor and the committed records; only the current record's end
		/// moves.
		/// </summary>
		public void ResizeToCell( CellPosition cellPosition ) {
			myCurrentSelection.ResizeToCell( cellPosition );
		}

		public void ResizeToRow( int rowIndex ) {
			myCurrentSelection.ResizeToRow( rowIndex );
		}

		public void ResizeToColumn( int colIndex ) {
			myCurrentSelection.ResizeToColumn( colIndex );
		}
		
		public void ResizeUp( int numRows ) {
			myCurrentSelection.ResizeUp( numRows );
		}

		public void ResizeDown( int numRows ) {
			myCurrentSelection.ResizeDown( numRows );
		}

		public void ResizeLeft( int numCols ) {
			myCurrentSelection.ResizeLeft( numCols );
		}

		public void ResizeRight( int numCols ) {
			myCurrentSelection.ResizeRight( numCols );
		}
		
		public void SelectAll() {
			myCurrentSelection.SelectAll();
		}

		/// <summary>
		/// With MultiSelect off nothing is committed, so the call just moves the current record's
		/// anchor to the cell.
		/// </summary>
		public void AppendCell(  CellPosition cellPosition ) {
			CommitCurrentSelection();
			myCurrentSelection.SelectCell( cellPosition );
		}

		public void AppendRow( CellPosition cellPosition ) {
			CommitCurrentSelection();
			myCurrentSelection.SelectRow( cellPosition );
		}

		public void AppendColumn( CellPosition cellPosition ) {
			CommitCurrentSelection();
			myCurrentSelection.SelectColumn( cellPosition );
		}

		/// <summary>
		/// With fullSelect each record reports only rows it covers across the whole column range.
		/// </summary>
		public IndexCollection GetSelectedRows( bool fullSelect )
		{
			IndexCollection selectedRows = new IndexCollection();

			myCurrentSelection.GetSelectedRows( ref selectedRows, fullSelect );

			foreach( SelectionRecord selectionRec in mySelections )
				selectionRec.GetSelectedRows( ref selectedRows, fullSelect );

			return selectedRows;
		}

		public IndexCollection GetSelectedColumns( bool fullSelect )
		{
			IndexCollection selectedColumns = new IndexCollection();

			myCurrentSelection.GetSelectedColumns( ref selectedColumns, fullSelect );

			foreach( SelectionRecord selectionRec in mySelections )
				selectionRec.GetSelectedColumns( ref selectedColumns, fullSelect );

			return selectedColumns;
		}

		public CellPositionCollection GetSelectedCells()
		{
			CellPositionCollection selectedCells = new CellPositionCollection();

			myCurrentSelection.GetSelectedCells( ref selectedCells );

			foreach( SelectionRecord selectionRec in mySelections )
				selectionRec.GetSelectedCells( ref selectedCells );

			return selectedCells;
		}

		/// <summary>
		/// A cell counts as selected if the current record or any committed record contains it.
		/// </summary>
		public bool IsCellSelected( CellPosition cellPosition )
		{
			if( myCurrentSelection.IsCellSelected( cellPosition ) )
				return true;

			foreach( SelectionRecord selectionRec in mySelections )
				if( selectionRec.IsCellSelected( cellPosition ) )
					return true;

			return false;
		}

		/// <summary>
		/// Each record is asked on its own, so with fullSelect a row counts only if a single record
		/// covers all its columns.
		/// </summary>
		public bool IsRowSelected( int rowIndex, bool fullSelect )
		{
			if( myCurrentSelection.IsRowSelected( rowIndex, fullSelect ) )
				return true;

			foreach( SelectionRecord selectionRec in mySelections )
				if( selectionRec.IsRowSelected( rowIndex, fullSelect ) )
					return true;

			return false;
		}
		
		public bool IsColumnSelected( int colIndex, bool fullSelect )
		{
			if( myCurrentSelection.IsColumnSelected( colIndex, fullSelect ) )
				return true;

			foreach( SelectionRecord selectionRec in mySelections )
				if( selectionRec.IsColumnSelected( colIndex, fullSelect ) )
					return true;

			return false;
		}
		
		/// <summary>
		/// Clear resets the records' range flags, so the row and column ranges must be set again
		/// right after it.
		/// </summary>
		private void ReinitSelection() {
			Clear();

			myCurrentSelection.SetRowRange( myTopLeftCell.RowIndex, myBottomRightCell.RowIndex );
			myCurrentSelection.SetColumnRange( myTopLeftCell.ColumnIndex, myBottomRightCell.ColumnIndex );
		}

		private void NormalizeSelection()
		{
			myCurrentSelection.SetRowRange( myTopLeftCell.RowIndex, myBottomRightCell.RowIndex );
			myCurrentSelection.SetColumnRange( myTopLeftCell.ColumnIndex, myBottomRightCell.ColumnIndex );

			foreach( SelectionRecord selectionRec in mySelections )
			{
				selectionRec.SetRowRange( myTopLeftCell.RowIndex, myBottomRightCell.RowIndex );
				selectionRec.SetColumnRange( myTopLeftCell.ColumnIndex, myBottomRightCell.ColumnIndex );
			}
		}

		/// <summary>
		/// The new record copies the range and gets MultiSelect on; it has no cell yet, so the
		/// range calls only store bounds.
		/// </summary>
		private void CommitCurrentSelection()
		{
			if( MultiSelect )
			{
				mySelections.Add( myCurrentSelection );
				myCurrentSelection = new SelectionRecord();
				myCurrentSelection.MultiSelect = true;
				myCurrentSelection.SetRowRange( myTopLeftCell.RowIndex, myBottomRightCell.RowIndex );
				myCurrentSelection.SetColumnRange( myTopLeftCell.ColumnIndex, myBottomRightCell.ColumnIndex );
			}
		}

		/// <summary>
		/// Reads in exactly the order Save writes; the current record is replaced wholesale, so its
		/// MultiSelect value comes from the stream.
		/// </summary>
		public void Load( IFormatter formatter, Stream stream )
		{
			mySelections.Load( formatter, stream );

			HierarchicalReadAdapter readAdapter =
				new HierarchicalReadAdapter( formatter, stream );

			myCurrentSelection = (SelectionRecord) readAdapter.Deserialize();
			myTopLeftCell = (CellPosition) readAdapter.Deserialize();
			myBottomRightCell = (CellPosition) readAdapter.Deserialize();
			myIsRangeInitialized = (bool) readAdapter.Deserialize();
		}

		public void Save( IFormatter formatter, Stream stream )
		{
			mySelections.Save( formatter, stream );

			HierarchicalWriteAdapter writeAdapter =
				new HierarchicalWriteAdapter( formatter, stream );
			
			writeAdapter.Serialize( myCurrentSelection, "CurrentSelection" );
			writeAdapter.Serialize( myTopLeftCell, "TopLeftCell" );
			writeAdapter.Serialize( myBottomRightCell, "BottomRightCell" );
			writeAdapter.Serialize( myIsRangeInitialized, "IsRangeInitialized" );			

			writeAdapter.Flush();
		}

		/// <summary>
		/// The flag lives on the current record. Switching it off drops every selection, committed
		/// ones included, and reapplies the range, but only after SetRange has been called.
		/// </summary>
		public bool MultiSelect {
			get
			{
				return myCurrentSelection.MultiSelect;
			}

			set
			{
				if( myCurrentSelection.MultiSelect == value )
					return;

				myCurrentSelection.MultiSelect = value;

				if( ! value && myIsRangeInitialized )
					ReinitSelection();
			}
		}
	}
}
