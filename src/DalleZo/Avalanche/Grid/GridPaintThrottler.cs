/*
 * Coalesces repaint requests for a GridControl and paints them on a timer. Invalidate calls record
 * whole rows, row header cells or single cells, with row index -1 standing for the column header
 * row. Requests outside the visible rows and columns captured by Reset are dropped, as are
 * requests already covered by a whole-row or whole-grid invalidation. On each timer tick that is
 * not blocked, Flush either repaints the whole control or builds a Region from the recorded
 * rectangles for DirectDraw, then clears the records. The visible snapshot is taken only in Reset,
 * so indices that become visible later are ignored until Reset runs again.
 */
using System;
using System.Drawing;
using System.Text;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Grid
	{
	internal class GridPaintThrottler : IDisposable 
		{
		GridControl myGrid;
		IndexCollection myInvalidatedRows = new IndexCollection();
		IndexCollection myInvalidatedRowHeaderCells = new IndexCollection();
		CellPositionCollection myInvalidatedCells = new CellPositionCollection();
		/// <summary>
		/// Snapshots of visible indices taken in Reset; used to filter invalidation requests and to
		/// drive the diagnostic listings.
		/// </summary>
		IndexCollection myVisibleColumns;
		IndexCollection myVisibleRows;
		bool myIsAllInvalidated = false;
		/// <summary>
		/// Nesting depth of BlockInvalidations; while it is above zero the timer skips Flush, but
		/// requests are still recorded.
		/// </summary>
		int myBlockInvalidationsCounter = 0;
		CommonTimer myTimer;

		public GridPaintThrottler(GridControl grid, int periodMs)
			{
			myGrid = grid;
			Reset();
			// The timer calls OnTimer every periodMs; Dispose releases it.
			myTimer = new CommonTimer(periodMs, new EventHandler(OnTimer));
			myTimer.Start();
			}

		public void Dispose()
		{
		myTimer.Dispose();
		}

		public void Reset()
			{
			myVisibleColumns = myGrid.GetVisibleColumnIndices();
			myVisibleRows = myGrid.GetVisibleRowIndices();
			// -1 stands for the column header row and is added so header invalidations pass the
			// visibility checks.
			myVisibleRows.Add(-1);
			ClearInvalidations();
			}

		public void ClearInvalidations()
			{
			myIsAllInvalidated = false;            
			myInvalidatedRows.Clear();
			myInvalidatedRowHeaderCells.Clear();
			myInvalidatedCells.Clear();
			}

		public bool IsDirty
			{
			get
				{
				return (myIsAllInvalidated || myInvalidatedRows.Count > 0
					|| myInvalidatedRowHeaderCells.Count > 0 || myInvalidatedCells.Count > 0);
				}
			}

		public void Flush()
			{
			if (!IsDirty)
				return;

			// A whole-grid invalidation goes through the control's normal paint path; Update makes
			// it paint now instead of waiting for the next paint message.
			if (myIsAllInvalidated)
				{
				myGrid.Invalidate(false);
				myGrid.Update();
				ClearInvalidations();
				return;
				}

			Region toRepaint = CreateRegion();
			// Partial repaints draw only the computed region directly; the region is disposed
			// right after because it wraps a GDI+ handle.
			myGrid.DirectDraw(toRepaint);
			toRepaint.Dispose();
			ClearInvalidations();
			}

		Region CreateRegion()
			{
			// A parameterless Region starts infinite, so each branch sets it explicitly: empty
			// when nothing is dirty, infinite for a full invalidation, and otherwise empty before
			// rectangles are added.
			Region result = new Region();
			if (!IsDirty)
				result.MakeEmpty();
			else
				if (myIsAllInvalidated)
				result.MakeInfinite();
			else
					{
					result.MakeEmpty();

					Rectangle rect;
					foreach (int rowIndex in myInvalidatedRows)
						{
						rect = (rowIndex == -1) ? myGrid.GetHeaderRectangle() : myGrid.GetRowRectangle(rowIndex);
						result.Union(rect);
						}
					foreach (int rowIndex in myInvalidatedRowHeaderCells)
						{
						rect = myGrid.GetRowHeaderCellRectangle(rowIndex);
						result.Union(rect);
						}
					foreach (CellPosition cellPosition in myInvalidatedCells)
						{
						// Cells in a row already queued whole are skipped, since the row rectangle
						// covers them. Such cells can still be present, because InvalidateRow does
						// not remove them and InvalidateColumn adds cells without this check.
						if (myInvalidatedRows.Contains(cellPosition.RowIndex))
							continue;
						rect = (cellPosition.RowIndex == -1) ? myGrid.GetHeaderCellRectangle(cellPosition.ColumnIndex) : myGrid.GetCellRectangle(cellPosition.RowIndex, cellPosition.ColumnIndex);
						result.Union(rect);
						}
					}
			return result;
			}

		public void PrintInvalidatedCells()
			{
			StringBuilder sb = new StringBuilder();
			sb.Append("\nInvalidated cells:");
			foreach (int rowIndex in myVisibleRows)
				{
				if (rowIndex == -1)
					sb.Append("\n\tHeader :");
				else
					sb.Append("\n\tRow " + rowIndex + ": ");
				foreach (int columnIndex in myVisibleColumns)
					{
					if (IsCellInvalidated(rowIndex, columnIndex))
						sb.Append(columnIndex + ";");
					}
				}
			}
		public void PrintInRegionCells()
			{
			StringBuilder sb = new StringBuilder();
			sb.Append("\nCells in region:");
			Region region = CreateRegion();
		
			Graphics g = myGrid.CreateGraphics();
			g.Dispose();


			foreach (int rowIndex in myVisibleRows)
				{
				if (rowIndex == -1)
					sb.Append("\n\tHeader :");
				else
					sb.Append("\n\tRow " + rowIndex + ": ");
				foreach (int columnIndex in myVisibleColumns)
					{
					Rectangle cellRect = rowIndex == -1 ? myGrid.GetHeaderCellRectangle(columnIndex) : myGrid.GetCellRectangle(rowIndex, columnIndex);

					// IsVisible is true when the cell rectangle intersects any part of the region.
					if(region.IsVisible(cellRect))
						sb.Append(columnIndex + ";");
					}
				}
			region.Dispose();
			}
		public void RegionTest()
			{
			PrintInvalidatedCells();
			PrintInRegionCells();
			}
		public void InvalidateCell(int rowIndex, int colIndex)
			{
			if (myIsAllInvalidated)
				return;
			if (!myVisibleRows.Contains(rowIndex))
				return;
			if (!myVisibleColumns.Contains(colIndex))
				return;
			// A row already queued whole covers this cell, so recording it separately would add
			// nothing.
			if (myInvalidatedRows.Contains(rowIndex))
				return;

				myInvalidatedCells.Add(new CellPosition(rowIndex, colIndex));

			}

		public void InvalidateRow(int rowIndex)
			{
			if (myIsAllInvalidated)
				return;
			if (!myVisibleRows.Contains(rowIndex))
				return;

			myInvalidatedRows.Add(rowIndex);
			}

		public void InvalidateRowHeaderCell(int rowIndex)
			{
			if (myIsAllInvalidated)
				return;
			if (!myVisibleRows.Contains(rowIndex))
				return;

			myInvalidatedRowHeaderCells.Add(rowIndex);
			}

		public void InvalidateColumn(int colIndex, bool includeHeaderCell)
			{
			if (myIsAllInvalidated)
				return;
			if (!myVisibleColumns.Contains(colIndex))
				return;

			// Adds a cell for each visible row without the per-cell checks of InvalidateCell; the
			// header row -1 is included when includeHeaderCell is true or the header row is not
			// already queued.
			foreach (int rowIndex in myVisibleRows)
				if (includeHeaderCell || rowIndex != -1 || !myInvalidatedRows.Contains(rowIndex))
					myInvalidatedCells.Add(new CellPosition(rowIndex, colIndex));
			}

		public void InvalidateHeaderCell(int colIndex)
			{
			InvalidateCell(-1, colIndex);
			}

		public void InvalidateHeaderRow()
			{
			InvalidateRow(-1);
			}

		public void InvalidateAll()
			{
			// Individual records are cleared because the whole control will repaint; later
			// requests return early until the next Flush clears the flag.
			if (!myIsAllInvalidated)
				{
				ClearInvalidations();
				myIsAllInvalidated = true;
				}
			}

		public void BlockInvalidations()
			{
			myBlockInvalidationsCounter++;
			}

		public void UnblockInvalidations()
			{
			// Unmatched calls at zero are ignored, keeping the counter non-negative.
			if (myBlockInvalidationsCounter > 0)
				myBlockInvalidationsCounter--;
			}

		/// <summary>
		/// Row header cell records are not consulted; a cell counts as invalidated through the
		/// whole grid, its row, or its own record.
		/// </summary>
		public bool IsCellInvalidated(int rowIndex, int colIndex)
			{
			if (myIsAllInvalidated)
				return true;
			if (myInvalidatedRows.Contains(rowIndex))
				return true;
			if (myInvalidatedCells.Contains(new CellPosition(rowIndex, colIndex)))
				return true;

			return false;
			}

		void OnTimer(object source, EventArgs e)
			{
			// While blocked, records accumulate and are flushed on the first tick after the
			// counter returns to zero.
			if (myBlockInvalidationsCounter > 0)
				return;
			Flush();
			}
		}




	}
