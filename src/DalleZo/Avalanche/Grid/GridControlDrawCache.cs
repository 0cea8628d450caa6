/*
 * Memoizes grid state that painting asks for repeatedly. ContainsFocus and IsMultiSelection read
 * the grid on first access and return that value until Clear resets their flags, so the values can
 * lag behind the grid until Clear is called. IsSelectedCell answers per cell from either the
 * grid's multi-selection or its single selected cell.
 */
namespace DalleZo.Avalanche.Grid
	{
	/// <summary> Internal class used to cache information that are frequently used while drawing </summary>
	internal class GridControlDrawCache
		{
		GridControl myGrid;
		bool myContainsFocus;
		bool myContainsFocusInitialized;

		bool myIsMultiSelection;
		bool myIsMultiSelectionInitialized;

		bool mySelectedCellInitialized;
		CellPosition mySelectedCell;

		internal GridControlDrawCache(GridControl grid)
			{
			myGrid = grid;
			Clear();
			}

		internal void Clear()
			{
			myContainsFocusInitialized = false;
			myIsMultiSelectionInitialized = false;
			mySelectedCellInitialized = false;
			}

		internal bool ContainsFocus
			{
			get
				{
				if (!myContainsFocusInitialized)
					{
					myContainsFocus = myGrid.ContainsFocus;
					myContainsFocusInitialized = true;
					}	
				return myContainsFocus;
				}
			}

		internal bool IsMultiSelection
			{
			get
				{
				if (!myIsMultiSelectionInitialized)
					{
					myIsMultiSelection = myGrid.IsMultiSelection;
					myIsMultiSelectionInitialized = true;
					}
				return myIsMultiSelection;
				}
			}
		
		/// <summary>
		/// In multi-selection mode each query goes to the grid; otherwise the cell matches only
		/// when both indices equal those of the grid's SelectedCell.
		/// </summary>
		internal bool IsSelectedCell(int rowIndex, int colIndex)
			{
			if(IsMultiSelection)
				return myGrid.IsCellSelected(new CellPosition(rowIndex,colIndex));
			
			if (!mySelectedCellInitialized)
				{
				mySelectedCell = myGrid.SelectedCell;
				}

			return (rowIndex == mySelectedCell.RowIndex & colIndex == mySelectedCell.ColumnIndex);
			}
		internal bool IsSelectedCell(CellPosition cellPosition)
			{
			return IsSelectedCell(cellPosition.RowIndex, cellPosition.ColumnIndex);
			}
		}
	}
