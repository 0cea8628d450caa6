/*
 * Holds one rectangular selection as an anchor cell, an end cell and a kind (cells, rows, columns
 * or all). Optional row and column ranges clamp moves and supply the full width or height when a
 * row, column or whole-grid selection is expanded. With MultiSelect off, the record acts as a
 * single cell: resizes drag the anchor along and queries look only at the end cell. Query methods
 * switch on the kind and treat start and end as unordered bounds. The collection class saves a
 * record count followed by each record and reads them back in that order.
 */
namespace DalleZo.Avalanche.Grid
{
	using System;
	using System.Runtime.Serialization;
	using System.IO;

	using DalleZo.Utility;
	using DalleZo.Utility.Serialization;

	/// <summary>
	/// Contains a range of selection:
	/// - single cell
	/// - range of cells
	/// - row
	/// - set of rows
	/// - column
	/// - set of columns
	/// - all cells
	/// </summary>
	[Serializable]
	class SelectionRecord
	{
		enum SelectionType
		{
			Cells,
			Rows,
			Columns,
			All
		};

		/// <summary>
		/// Queries report nothing until a Select call or SelectAll sets this; Clear resets it and
		/// both range flags but keeps the stored cells and bounds.
		/// </summary>
		bool mySelectionInitialized = false;
		CellPosition myStartCell;
		CellPosition myEndCell;
		SelectionType mySelectionType;
		/// <summary>
		/// Row bounds from SetRowRange. The flag decides whether resizes clamp, while the bounds
		/// are read by the full-selection queries either way.
		/// </summary>
		bool myRowRangeInitialized = false;
		int myMinRowIndex;
		int myMaxRowIndex;
		bool myColumnRangeInitialized = false;
		int myMinColumnIndex;
		int myMaxColumnIndex;

		/// <summary>
		/// Public and true by default; when false, every query sees just the end cell.
		/// </summary>
		public bool MultiSelect = true;

		public SelectionRecord()
		{
			Clear();
		}
			
		public bool IsSelectionInitialized 
		{
			get { return mySelectionInitialized; }
		}

		public bool IsMultiSelection
		{
			get
			{
				if( ! MultiSelect )
					return false;

				// Rows, Columns and All always count as multiple. A Cells record counts only when
				// start and end differ, so start and end both at row 2, column 3 is single.
				return
					mySelectionType != SelectionType.Cells ||
					myStartCell.RowIndex != myEndCell.RowIndex ||
					myStartCell.ColumnIndex != myEndCell.ColumnIndex;
			}
		}

		public CellPosition SelectedCell
		{
			get
			{
				return myStartCell;
			}

			set
			{
				SelectCell( value );
			}
		}

		public CellPosition EndingCell
		{
			get
			{
				return myEndCell;
			}
		}

		public void Clear()
		{
			mySelectionInitialized = false;
			myRowRangeInitialized = false;
			myColumnRangeInitialized = false;
		}

		/// <summary>
		/// Existing start and end cells are clamped into the new bounds at once when a selection
		/// exists.
		/// </summary>
		public void SetRowRange( int minRowIndex, int maxRowIndex )
		{
			myRowRangeInitialized = true;
			myMinRowIndex = minRowIndex;
			myMaxRowIndex = maxRowIndex;

			NormalizeSelection();
		}

		public void SetColumnRange( int minColIndex, int maxColIndex )
		{
			myColumnRangeInitialized = true;
			myMinColumnIndex = minColIndex;
			myMaxColumnIndex = maxColIndex;

			NormalizeSelection();
		}

		/// <summary>
		/// The anchor and end start equal; later Resize calls move only the end.
		/// </summary>
		public void SelectCell( CellPosition cellPosition )
		{
			myStartCell = myEndCell = cellPosition;
			mySelectionInitialized = true;
			mySelectionType = SelectionType.Cells;
		}

		public void SelectRow( CellPosition cellPosition )
		{
			myStartCell = myEndCell = cellPosition;
			mySelectionInitialized = true;
			mySelectionType = SelectionType.Rows;
		}

		public void SelectColumn( CellPosition cellPosition )
		{
			myStartCell = myEndCell = cellPosition;
			mySelectionInitialized = true;
			mySelectionType = SelectionType.Columns;
		}

		public void ResizeToCell( CellPosition cellPosition )
		{
			// The end is stored unclamped here; only the step-wise resizes below clamp it.
			myEndCell = cellPosition;
			mySelectionType = SelectionType.Cells;

			if( ! MultiSelect )
				myStartCell = myEndCell;
		}

		public void ResizeToRow( int rowIndex )
		{
			// Keeps the anchor's column so the end differs only by row.
			myEndCell = new CellPosition( rowIndex, myStartCell.ColumnIndex );
			mySelectionType = SelectionType.Rows;

			if( ! MultiSelect )
				myStartCell = myEndCell;
		}

		public void ResizeToColumn( int colIndex )
		{
			myEndCell = new CellPosition( myStartCell.RowIndex, colIndex );
			mySelectionType = SelectionType.Columns;

			if( ! MultiSelect )
				myStartCell = myEndCell;
		}

		/// <summary>
		/// Example: row range 0 to 9, end row 2, ResizeUp(5) gives -3, which is clamped to 0; with
		/// no row range set, the -3 is kept.
		/// </summary>
		public void ResizeUp( int numRows )
		{
			myEndCell.RowIndex -= numRows;
			NormalizeRow( ref myEndCell );

			if( ! MultiSelect )
				myStartCell = myEndCell;
		}

		public void ResizeDown( int numRows )
		{
			myEndCell.RowIndex += numRows;
			NormalizeRow( ref myEndCell );

			if( ! MultiSelect )
				myStartCell = myEndCell;
		}

		public void ResizeLeft( int numCols )
		{
			myEndCell.ColumnIndex -= numCols;
			NormalizeColumn( ref myEndCell );

			if( ! MultiSelect )
				myStartCell = myEndCell;
		}

		public void ResizeRight( int numCols )
		{
			myEndCell.ColumnIndex += numCols;
			NormalizeColumn( ref myEndCell );

			if( ! MultiSelect )
				myStartCell = myEndCell;
		}

		/// <summary>
		/// Start and end stay as they were; the kind All makes every query succeed.
		/// </summary>
		public void SelectAll()
		{
			mySelectionInitialized = true;
			mySelectionType = SelectionType.All;
		}

		public bool IsCellSelected( CellPosition cellPosition )
		{
			if( ! mySelectionInitialized )
				return false;

			// In single mode only the end cell is selected, since resizes keep the start equal to
			// it.
			if( ! MultiSelect )
				return cellPosition.IsEqual( myEndCell );

			switch( mySelectionType )
			{
				case SelectionType.Cells:
					return IsBetweenCells( cellPosition, myStartCell, myEndCell );

				case SelectionType.Rows:
					return IsBetweenRows( cellPosition, myStartCell, myEndCell );

				case SelectionType.Columns:
					return IsBetweenColumns( cellPosition, myStartCell, myEndCell );

				case SelectionType.All:
					return true;
			}
			
			return false;
		}

		public bool IsRowSelected( int rowIndex, bool fullSelect )
		{
			if( ! mySelectionInitialized )
				return false;

			// In single mode a row counts as fully selected only when the column range is a single
			// column, because only one cell is ever selected.
			if( ! MultiSelect )
				return  ( ! fullSelect || isSingleColumn()) && rowIndex == myEndCell.RowIndex;
			
			switch( mySelectionType )
			{
				case SelectionType.Cells:
					// The row is full when the cells at both ends of the column range lie in the
					// rectangle; the rectangle has no gaps, so every column between them is
					// covered too.
					if( fullSelect )
						return IsCellSelected( new CellPosition( rowIndex, myMinColumnIndex ) ) &&
							IsCellSelected( new CellPosition( rowIndex, myMaxColumnIndex ) );
					else
						return IsBetween( rowIndex, myStartCell.RowIndex, myEndCell.RowIndex );

				case SelectionType.Rows:
					return IsBetween( rowIndex, myStartCell.RowIndex, myEndCell.RowIndex );

				case SelectionType.Columns:
					// Selected columns cover every row alike, so one row is full only when all
					// columns are, which IsAllSelected tests.
					if( fullSelect )
						return IsAllSelected();
					else
						return IsBetween( rowIndex, myStartCell.RowIndex, myEndCell.RowIndex );

				case SelectionType.All:
					return true;
			}
			
			return false;
		}

		public bool IsColumnSelected( int colIndex, bool fullSelect )
		{
			if( ! mySelectionInitialized )
				return false;

			if( ! MultiSelect )
			{
				if( fullSelect )
					return isSingleRow();
				else
					return colIndex == myEndCell.ColumnIndex;
			}

			switch( mySelectionType )
			{
				case SelectionType.Cells:
					// Mirror of the row test: both ends of the row range must fall in the
					// rectangle.
					if( fullSelect )
						return IsCellSelected( new CellPosition( myMinRowIndex, colIndex ) ) &&
							IsCellSelected( new CellPosition( myMaxRowIndex, colIndex ) );
					else
						return IsBetween( colIndex, myStartCell.ColumnIndex, myEndCell.ColumnIndex );

				case SelectionType.Rows:
					if( fullSelect )
						return IsAllSelected();
					else
						return IsBetween( colIndex, myStartCell.ColumnIndex, myEndCell.ColumnIndex );

				case SelectionType.Columns:
					return IsBetween( colIndex, myStartCell.ColumnIndex, myEndCell.ColumnIndex );

				case SelectionType.All:
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Cells needs the rectangle to contain both corners of the range. Rows and Columns walk
		/// the range along one edge, so a Rows record over rows 2 to 5 in a 0 to 9 range fails at
		/// row 0.
		/// </summary>
		public bool IsAllSelected()
		{
			if( ! mySelectionInitialized )
				return false;

			if( ! MultiSelect )
				return isSingleCell();

			switch( mySelectionType )
			{
				case SelectionType.Cells:
					return  IsCellSelected( new CellPosition( myMinRowIndex, myMinColumnIndex ) ) &&
						IsCellSelected( new CellPosition( myMaxRowIndex, myMaxColumnIndex ) );

				case SelectionType.Rows:
					for( int iRow=myMinRowIndex; iRow<=myMaxRowIndex; ++iRow )
						if( ! IsCellSelected( new CellPosition( iRow , myMinColumnIndex ) ) )
							return false;
					return true;

				case SelectionType.Columns:
					for( int iCol=myMinColumnIndex; iCol<=myMaxColumnIndex; ++iCol )
						if( ! IsCellSelected( new CellPosition( myMinRowIndex, iCol ) ) )
							return false;
					return true;

				case SelectionType.All:
					return true;
			}

			return false;

		}

		/// <summary>
		/// Returns false only when nothing is selected; otherwise true, even when no row qualified
		/// and nothing was added.
		/// </summary>
		public bool GetSelectedRows( ref IndexCollection rowCol, bool fullSelect ) {
			if( ! mySelectionInitialized )
				return false;

			if( ! MultiSelect )
			{
				if( ! fullSelect || isSingleColumn())
					rowCol.Add( myEndCell.RowIndex );
				return true;
			}

			int minRow = Math.Min( myStartCell.RowIndex, myEndCell.RowIndex );
			int maxRow = Math.Max( myStartCell.RowIndex, myEndCell.RowIndex );

			switch( mySelectionType )
			{
				// All rows of a cell rectangle share the same columns, so testing minRow decides
				// for the whole span.
				case SelectionType.Cells:
					if( IsRowSelected( minRow, fullSelect ) )
						rowCol.AddRange( minRow, maxRow );
					return true;

				case SelectionType.Rows:
					rowCol.AddRange( minRow, maxRow );
					return true;

				case SelectionType.Columns:
					// A column selection touches every row. Without fullSelect the minRow test
					// always passes and the whole row range is added; with it, the rows are added
					// only if every column is selected.
					if( IsRowSelected( minRow, fullSelect ) )
						rowCol.AddRange( myMinRowIndex, myMaxRowIndex );
					return true;

				case SelectionType.All:
					rowCol.AddRange( myMinRowIndex, myMaxRowIndex );
					return true;
			}
			
			return false;
		}

		public bool GetSelectedColumns( ref IndexCollection colCol, bool fullSelect )
		{
			if( ! mySelectionInitialized )
				return false;

			int minCol = Math.Min( myStartCell.ColumnIndex, myEndCell.ColumnIndex );
			int maxCol = Math.Max( myStartCell.ColumnIndex, myEndCell.ColumnIndex );

			if( ! MultiSelect )
			{
				if( ! fullSelect || isSingleRow())
					colCol.Add( myEndCell.ColumnIndex );
				return true;
			}

			switch( mySelectionType )
			{
				case SelectionType.Cells:
					if( IsColumnSelected( minCol, fullSelect ) )
						colCol.AddRange( minCol, maxCol );
					return true;

				case SelectionType.Rows:
					if( IsColumnSelected( minCol, fullSelect ) )
						colCol.AddRange( myMinColumnIndex, myMaxColumnIndex );
					return true;

				case SelectionType.Columns:
					colCol.AddRange( minCol, maxCol );
					return true;

				case SelectionType.All:
					colCol.AddRange( myMinColumnIndex, myMaxColumnIndex );
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Rows and Columns kinds are expanded to the stored column or row range; single mode
		/// yields just the end cell.
		/// </summary>
		public bool GetSelectedCells( ref CellPositionCollection cellCol )
		{
			if( ! mySelectionInitialized )
				return false;

			int minRow = Math.Min( myStartCell.RowIndex, myEndCell.RowIndex );
			int maxRow = Math.Max( myStartCell.RowIndex, myEndCell.RowIndex );
			int minCol = Math.Min( myStartCell.ColumnIndex, myEndCell.ColumnIndex );
			int maxCol = Math.Max( myStartCell.ColumnIndex, myEndCell.ColumnIndex );

			if( ! MultiSelect )
			{
				cellCol.Add( myEndCell );
				return true;
			}

			switch( mySelectionType )
			{
				case SelectionType.Cells:
					cellCol.AddRange( minRow, maxRow, minCol, maxCol );
					return true;

				case SelectionType.Rows:
					cellCol.AddRange( minRow, maxRow, myMinColumnIndex, myMaxColumnIndex );
					return true;

				case SelectionType.Columns:
					cellCol.AddRange( myMinRowIndex, myMaxRowIndex, minCol, maxCol );
					return true;

				case SelectionType.All:
					cellCol.AddRange( myMinRowIndex, myMaxRowIndex, myMinColumnIndex, myMaxColumnIndex );
					return true;
			}
			
			return false;
		}
		/// <summary>
		/// Checks that the value between bounds, including bounds.
		/// </summary>
		private bool IsBetween( int val, int bound1, int bound2 )
		{
			// Bounds may come in either order; for example, 5 with bounds 7 and 3 is tested
			// against 3..7 and passes.
			if( bound1 > bound2 )
			{
				int tmp = bound1;
				bound1 = bound2;
				bound2 = tmp;
			}

			return val >= bound1 && val <= bound2;
		}

		private bool IsBetweenRows( CellPosition cell, CellPosition bound1, CellPosition bound2 )
		{
			return IsBetween( cell.RowIndex, bound1.RowIndex, bound2.RowIndex );
		}

		private bool IsBetweenColumns( CellPosition cell, CellPosition bound1, CellPosition bound2 )
		{
			return IsBetween( cell.ColumnIndex, bound1.ColumnIndex, bound2.ColumnIndex );
		}

		private bool IsBetweenCells( CellPosition cell, CellPosition bound1, CellPosition bound2 )
		{
			return IsBetweenRows( cell, bound1, bound2 ) && IsBetweenColumns( cell, bound1, bound2 );
		}

		/// <summary>
		/// Clamps into bound1..bound2 inclusive, assuming bound1 is not above bound2.
		/// </summary>
		private void NormalizeValue( ref int val, int bound1, int bound2 )
		{
			if( val < bound1 )
				val = bound1;
			else if( val > bound2 )
				val = bound2;
		}
		
		/// <summary>
		/// No clamping until SetRowRange has run, so Clear turns clamping off.
		/// </summary>
		private void NormalizeRow( ref CellPosition cellPosition )
		{
			if( myRowRangeInitialized )
				NormalizeValue( ref cellPosition.RowIndex, myMinRowIndex, myMaxRowIndex );
		}

		private void NormalizeColumn( ref CellPosition cellPosition )
		{
			if( myColumnRangeInitialized )
				NormalizeValue( ref cellPosition.ColumnIndex, myMinColumnIndex, myMaxColumnIndex );
		}

		private void NormalizeCell( ref CellPosition cellPosition )
		{
			NormalizeRow( ref cellPosition );
			NormalizeColumn( ref cellPosition );
		}

		/// <summary>
		/// Skipped before a selection exists, so ranges set on a fresh record only store bounds.
		/// </summary>
		private void NormalizeSelection()
		{
			if( mySelectionInitialized )
			{
				NormalizeCell( ref myStartCell );
				NormalizeCell( ref myEndCell );
			}
		}

		/// <summary>
		/// Compares the stored bounds only, not the current selection.
		/// </summary>
		private bool isSingleRow()
		{
			return myMinRowIndex == myMaxRowIndex;
		}

		private bool isSingleColumn()
		{
			return myMinColumnIndex == myMaxColumnIndex;
		}

		private bool isSingleCell()
		{
			return isSingleRow() && isSingleColumn();
		}

		/// <summary>
		/// Inclusive test against the stored row bounds, whether or not a range was set.
		/// </summary>
		private bool checkRow( int rowIndex )
		{
			return myMinRowIndex <= rowIndex && rowIndex <= myMaxRowIndex;
		}

		private bool checkColumn( int colIndex )
		{
			return myMinColumnIndex <= colIndex && colIndex <= myMaxColumnIndex;
		}

		private bool checkCell( CellPosition cellPosition )
		{
			return checkRow( cellPosition.RowIndex ) && checkColumn( cellPosition.ColumnIndex );
		}
	}


	/// <summary>
	/// Collection of SelectionRecords.
	/// </summary>
	class SelectionRecordCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// A record already in the list is not added a second time.
		/// </summary>
		public void Add( SelectionRecord val )
		{
			if( ! List.Contains( val ) )
				List.Add( val );
		}

		public SelectionRecord this[ int index ]
		{
			get
			{
				return (SelectionRecord) List[index];
			}
		}

		/// <summary>
		/// Clears first, then reads the count and that many records in the order Save wrote them.
		/// </summary>
		public void Load( IFormatter formatter, Stream stream )
		{
			HierarchicalReadAdapter readAdapter =
				new HierarchicalReadAdapter( formatter, stream );

			Clear();

			int numSelections = (int) readAdapter.Deserialize();

			for( int i = 0; i < numSelections; ++i )
			{
				SelectionRecord selectionRec =
					(SelectionRecord)readAdapter.Deserialize();
				Add( selectionRec );
			}
		}

		public void Save( IFormatter formatter, Stream stream )
		{
			HierarchicalWriteAdapter writeAdapter =
				new HierarchicalWriteAdapter( formatter, stream );
			
			// The count precedes the records so Load knows how many to read.
			writeAdapter.Serialize( Count, "NumberOfSelectionRecords" );

			for( int i = 0; i < Count; ++i )
				writeAdapter.Serialize( this[i], "SelectionRecord" );

			writeAdapter.Flush();
		}
	}

}
