/*
 * Wraps one row of a GridControl through a bookmark taken from the grid, so invalidation, clear
 * and structure-change requests reach the grid at the bookmark's current index. Each of these
 * requests first checks the bookmark's validity and is silently skipped once it is no longer
 * valid.
 */
namespace DalleZo.Avalanche.Grid
{
	using System;

	using DalleZo.Avalanche.EasyBookmark;
	
	using DalleZo.Utility;

	public class GridControlRow: IDisposable
	{
		Bookmark myBmk;
		GridControl myGrid;

		public GridControlRow( GridControl grid, int rowIndex )
		{
			Param.NotNull( grid );
			Param.Check( rowIndex >= 0 );

			myGrid = grid;
			myBmk = grid.GetRowBookmark( rowIndex );
		}

		/// <summary>
		/// Clear must run before the references are dropped, since it still needs the grid and the
		/// bookmark's index.
		/// </summary>
		public void Dispose()
		{
			Clear();
			myGrid = null;
			myBmk.Dispose();
			myBmk = null;
		}

		public bool IsOK()
		{
			return myBmk.IsValid;
		}

		public bool IsVisible()
		{
			return IsOK() && myGrid.Visible && myGrid.IsRowVisible( myBmk.Index );
		}

		public void RowChanged()
		{
			if( IsOK() )
				myGrid.InvalidateRow( myBmk.Index );
		}

		public void RowHeaderChanged()
		{
			if( IsOK() )
				myGrid.InvalidateRowHdrCell( myBmk.Index );
		}


		public void CellChanged( int colIndex )
		{
			if( IsOK() )
				myGrid.InvalidateCell( myBmk.Index, colIndex );
		}

		public void CellChanged( IndexCollection colIndices )
		{
			if( IsOK() )
				foreach( int colIndex in colIndices )
					myGrid.InvalidateCell( myBmk.Index, colIndex );
		}

		public void StructChanged()
		{
			if( IsOK() )
				myGrid.OnGridStructChanged();
		}

		public void Clear()
		{
			if( IsOK() )
				myGrid.ClearRow( myBmk.Index );
		}

		public int RowIndex
		{
			get
			{
				return myBmk.Index;
			}
		}
	}
}
