/*
 * Maps client pixel coordinates to grid rows and columns, builds the rectangles of cells, headers,
 * rows and columns, and paints the grid. Hit testing starts at the header row or the row-header
 * column and then walks the row or column position infos in order, stopping once the coordinate
 * lies before the current entry. Painting runs through drawAll, which clears the per-paint cache
 * and then draws grid lines, header, rows, background and insertion marker in that order. Each row
 * is painted by a row source, a cell source or a mixed source, as GetRowDrawStyle chooses.
 * drawRange paints a CellComposer's range from the composer's own positions instead of the
 * control's scroll state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Utility.Serialization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Grid
{
public partial class GridControl : System.Windows.Forms.Control
{
#region mapping by coordinates

	/// <summary>
	/// Returns the index under xPos, with -2 and false on a miss. The row-header column is tested
	/// first: a point left of it misses at once, and a point past its right end falls through to
	/// the data columns. Each data column's hit zone reaches myVGridLinesWidth pixels past its
	/// Right, so a point on a vertical grid line belongs to the column on its left. The edge flags
	/// mark the outer 5 pixels. Example: Left 100, Right 180, line width 1 gives hits for x
	/// 100..180, a left edge for 100..104 and a right edge for 176..180.
	/// </summary>
	private bool GetColumnFromX(int xPos, out int colIndex, out bool isLeftEdge, out bool isRightEdge)
	{
		SColumnPositionInfo cpInfo;
		if (getRowHeaderColumnPositionInfo(out cpInfo))
		{
			if (xPos >= cpInfo.Left)
			{
				if (xPos < cpInfo.Right)
				{
					colIndex = cpInfo.Index;
					isLeftEdge = (xPos < cpInfo.Left + 5);
					isRightEdge = (xPos > cpInfo.Right - 5);
					return true;
				}
			}
			else
			{
				colIndex = -2;
				isLeftEdge = false;
				isRightEdge = false;
				return false;
			}
		}

		if (myColumns.Count != 0)
		{
			bool done = !getFirstPositiveColumnPI(out cpInfo);
			while (!done)
			{
				// Columns are walked left to right, so once xPos is left of the current column's
				// Left, no later column can contain it.
				if (xPos >= cpInfo.Left)
				{
					if (xPos < cpInfo.Right + myVGridLinesWidth)
					{
						colIndex = cpInfo.Index;
						isLeftEdge = (xPos < cpInfo.Left + 5);
						isRightEdge = (xPos > cpInfo.Right - 5);
						return true;
					}
				}
				else
				{
					break;
				}
				done = !getNextColumnPI(ref cpInfo);
			}
		}
		colIndex = -2;
		isLeftEdge = false;
		isRightEdge = false;
		return false;
	}

	/// <summary>
	/// The range test includes ClientSize.Width itself, so x equal to the width still reaches the
	/// full hit test.
	/// </summary>
	private bool GetVisibleColumnFromX(int xPos, out int colIndex, out bool isLeftEdge, out bool isRightEdge)
	{
		if (xPos < 0 || ClientSize.Width < xPos)
		{
			colIndex = -2;
			isLeftEdge = false;
			isRightEdge = false;
			return false;
		}
		return GetColumnFromX(xPos, out colIndex, out isLeftEdge, out isRightEdge);
	}

	/// <summary>
	/// Same scheme as GetColumnFromX, applied vertically. The header row is always tested first. A
	/// point above it misses with -2, and a point inside it returns the header's index. A point
	/// below it goes on to the data rows, whose hit zones each include the horizontal grid line
	/// beneath them. The top and bottom flags mark the outer 5 pixels of a row.
	/// </summary>
	private bool GetRowFromY(int yPos, out int rowIndex, out bool isTopEdge, out bool isBottomEdge)
	{
		SRowPositionInfo rpInfo;
		getHeaderPI(out rpInfo);
		if( yPos >= rpInfo.Top)
		{
			if (yPos < rpInfo.Bottom)
			{
				rowIndex = rpInfo.Index;
				isTopEdge = (yPos < rpInfo.Top + 5);
				isBottomEdge = (yPos > rpInfo.Bottom - 5);
				return true;
			}
			else
			{
				bool done = !getFirstPositiveRowPI(out rpInfo);
				while (!done)
				{
					if (yPos >= rpInfo.Top)
					{
						if (yPos < rpInfo.Bottom + myHGridLinesWidth)
						{
							rowIndex = rpInfo.Index;
							isTopEdge = (yPos < rpInfo.Top + 5);
							isBottomEdge = (yPos > rpInfo.Bottom - 5);
							return true;
						}
					}
					else
					{
						break;
					}
					done = !getNextRowPI(ref rpInfo);
				}
			}
		}
		rowIndex = -2;
		isTopEdge = false;
		isBottomEdge = false;
		return false;
	}

	private bool GetVisibleRowFromY(int yPos, out int rowIndex, out bool isTopEdge, out bool isBottomEdge)
	{
		if (yPos < 0 || ClientSize.Height < yPos)
		{
			rowIndex = -2;
			isTopEdge = false;
			isBottomEdge = false;
			return false;
		}
		return GetRowFromY(yPos, out rowIndex, out isTopEdge, out isBottomEdge);
	}

	/// <summary>
	/// isOverHeader and isOverRowHeader are computed before negative indices are marked invalid, so
	/// a header hit reports its flag while the matching valid flag ends up false. Example: a point
	/// in the header over column 3 gives rowIndex -1, isOverHeader true, isRowValid false, rowExtId
	/// null and rowHeight 0. The top-left corner sets both header flags and clears both valid
	/// flags.
	/// </summary>
	public SPositionInfo GetPositionInfo(int x, int y, bool visibleOnly)
	{
		SPositionInfo pInfo = new SPositionInfo();
		pInfo.grid = this;
		pInfo.gridX = x;
		pInfo.gridY = y;
		if (visibleOnly)
		{
			pInfo.isColValid = GetVisibleColumnFromX(x, out pInfo.colIndex, out pInfo.isColLeftEdge, out pInfo.isColRightEdge);
			pInfo.isRowValid = GetVisibleRowFromY(y, out pInfo.rowIndex, out pInfo.isRowTopEdge, out pInfo.isRowBottomEdge);
		}
		else
		{
			pInfo.isColValid = GetColumnFromX(x, out pInfo.colIndex, out pInfo.isColLeftEdge, out pInfo.isColRightEdge);
			pInfo.isRowValid = GetRowFromY(y, out pInfo.rowIndex, out pInfo.isRowTopEdge, out pInfo.isRowBottomEdge);
		}
		pInfo.isOverHeader = (pInfo.isRowValid && pInfo.isColValid && pInfo.rowIndex == -1);
		pInfo.isOverRowHeader = (pInfo.isRowValid && pInfo.isColValid && pInfo.colIndex == -1);
		if (pInfo.rowIndex < 0)
		{
			pInfo.isRowValid = false;
		}
		if (pInfo.colIndex < 0)
		{
			pInfo.isColValid = false;
		}
		// Ids and sizes are read only for valid, non-negative indices; otherwise they default to
		// null and 0.
		pInfo.rowExtId = pInfo.isRowValid ? myRows[pInfo.rowIndex].ExtId : null;
		pInfo.rowHeight = pInfo.isRowValid ? myRows[pInfo.rowIndex].Height : 0;
		pInfo.colExtId = pInfo.isColValid ? myColumns[pInfo.colIndex].ExtId : null;
		pInfo.colWidth = pInfo.isColValid ? myColumns[pInfo.colIndex].Width : 0;
		return pInfo;
	}

	public SPositionInfo GetPositionInfo(int x, int y)
	{
		return GetPositionInfo(x, y, false);
	}

	public SPositionInfo GetVisiblePositionInfo(int x, int y)
	{
		return this.GetPositionInfo(x, y, true);
	}
#endregion

#region rectangles

	/// <summary>
	/// The rectangle spans only the cell itself; the grid lines to its right and below lie outside
	/// it.
	/// </summary>
	private Rectangle getCellRect(SRowPositionInfo rpInfo, SColumnPositionInfo cpInfo)
	{
		return new Rectangle(cpInfo.Left, rpInfo.Top, cpInfo.Width, rpInfo.Height);
	}

	private Rectangle getCellRect(int rowIndex, int colIndex)
	{
		Param.check(IsCellValid(rowIndex, colIndex));

		return getCellRect(getRowPI(rowIndex), getColumnPI(colIndex));
	}

	private Rectangle getRowHeaderCellRect(int rowIndex)
	{
		Param.check(this.IsRowValid(rowIndex));

		return getCellRect(
			getRowPI(rowIndex),
			getRowHeaderColumnPositionInfo() );
	}

	/// <summary>
	/// Hit-tests the cell's top-left corner without visibility clipping. As a result, the returned
	/// info also has its left-edge and top-edge flags set.
	/// </summary>
	public SPositionInfo GetCellPositionInfo(int rowIndex, int colIndex)
	{
		Param.check(isCellPositionValid(rowIndex, colIndex));

		SRowPositionInfo rpInfo = getRowPI(rowIndex);
		SColumnPositionInfo cpInfo = getColumnPI(colIndex);
		return GetPositionInfo(cpInfo.Left, rpInfo.Top);
	}

	public SPositionInfo SelectedCellPositionInfo
	{
		get
		{
			return GetCellPositionInfo(SelectedRow, SelectedColumn);
		}
	}

	private Rectangle getHeaderCellRect(int colIndex)
	{
		Param.check(IsColumnValid(colIndex));
		SRowPositionInfo rpInfo = getHeaderPI();
		SColumnPositionInfo cpInfo = getColumnPI(colIndex);

		return this.getCellRect(rpInfo, cpInfo);
	}

	/// <summary>
	/// Header band from the first visible column position, sized by calcPositiveWidth, at the
	/// header row's top and height.
	/// </summary>
	private Rectangle getHeaderRect()
	{
		SRowPositionInfo rpInfo = this.getHeaderPI();
		int vPos = rpInfo.Top;
		int vSize = rpInfo.Height;
		int hPos = this.firstVisibleColumnPosition();
		int hSize = calcPositiveWidth();
		return new Rectangle(hPos, vPos, hSize, vSize);
	}

	/// <summary>
	/// Top-left corner area, from the origin to the first visible column and first visible row.
	/// </summary>
	private Rectangle getHeaderRowHeaderRect()
	{
		return new Rectangle(
			0, 0, this.firstVisibleColumnPosition(), this.firstVisibleRowPosition());
	}

	private Rectangle getRowRect(int rowIndex)
	{
		SRowPositionInfo rpInfo = getRowPI(rowIndex);
		int vPos = rpInfo.Top;
		int vSize = rpInfo.Height;
		int hPos = this.firstVisibleColumnPosition();
		int hSize = calcPositiveWidth();
		return new Rectangle(hPos, vPos, hSize, vSize);
	}

	/// <summary>
	/// With excludeRowRect set, the start offset is taken off the width so the rectangle ends at
	/// the visible width. Example: hPos 40 and visible width 500 give width 460, ending at x 500.
	/// </summary>
	private Rectangle getVisibleRowRect(int rowIndex, bool excludeRowRect)
	{
		SRowPositionInfo rpInfo = getRowPI(rowIndex);
		int vPos = rpInfo.Top;
		int vSize = rpInfo.Height;
		int hPos = this.firstVisibleColumnPosition();
		int hSize = calcVisibleWidth();

		if (excludeRowRect)
		{
			hSize -= hPos;
		}

		return new Rectangle(hPos, vPos, hSize, vSize);
	}

	/// <summary>
	/// Runs from the header's top through the positive height, so it covers the header cell as well
	/// as the data cells.
	/// </summary>
	private Rectangle getColumnRect(int colIndex)
	{
		SColumnPositionInfo cpInfo = getColumnPI(colIndex);
		int vPos = headerVPosition();
		int vSize = calcPositiveHeight();
		int hPos = cpInfo.Left;
		int hSize = cpInfo.Width;
		return new Rectangle(hPos, vPos, hSize, vSize);
	}

	private Rectangle getVisibleColumnRect(int colIndex)
	{
		SColumnPositionInfo cpInfo = getColumnPI(colIndex);
		int vPos = headerVPosition();
		int vSize = calcVisibleHeight();
		int hPos = cpInfo.Left;
		int hSize = cpInfo.Width;
		return new Rectangle(hPos, vPos, hSize, vSize);
	}
#endregion

#region drawings
	public bool SelectColumnHeaderOnMouseOver
	{
		get
		{
			return mySelectColumnHeaderOnMouseOver;
		}
		set
		{
			mySelectColumnHeaderOnMouseOver = value;
		}
	}
	/// <summary>
	/// Setting the same value returns early, so the header row is only invalidated on a real
	/// change.
	/// </summary>
	public bool HighlightCurrentHeaderCell
	{
		get
		{
			return myHighlightCurrentHeaderCell;
		}
		set
		{
			if (value == myHighlightCurrentHeaderCell) return;

			myHighlightCurrentHeaderCell = value;
			InvalidateHeaderRow();
		}
	}

	/// <summary>
	/// Decides whether the cell is drawn selected. forceSelected wins. Otherwise hover highlighting
	/// applies only when mySelectColumnHeaderOnMouseOver is set: a dragged column is always
	/// highlighted, while any active column or row drag, system drag, drag source state or
	/// selection extension suppresses hover. If none of these apply, the cell is highlighted when
	/// the mouse is in the control and the cursor lies inside cellRect.
	/// </summary>
	private void drawHeaderCell(
		UniGraphics g, Rectangle cellRect, string ctx, bool forceSelected, bool isDragged, ESortDirectionArrow sortArrow)
	{
		bool isCellSelected;
		if (forceSelected)
		{
			isCellSelected = true;
		}
		else
		{
			if (mySelectColumnHeaderOnMouseOver)
			{
				if (isDragged)
				{
					isCellSelected = true;
				}
				else
				{
					if (myColumnDndInfo.isActive || myRowDndInfo.isActive)
					{
						isCellSelected = false;
					}
					else
					{
						if (mySystemDnDActive || myAmIDragSource)
						{
							isCellSelected = false;
						}
						else
						{
							if (myInSelectionExtensionMode)
							{
								isCellSelected = false;
							}
							else
							{
								isCellSelected = (myIsMouseIn && cellRect.Contains(PointToClient(Cursor.Position)));
							}
						}
					}
				}
			}
			else
			{
				isCellSelected = false;
			}
		}

		// Copies the default cell kit's selected brushes onto the header kit. This change stays on
		// the shared header kit after this call.
		if (isCellSelected && myHighlightCurrentHeaderCell)
		{
			myHeaderCellKit.Selected.ForeBrush = myDefaultCellKit.Selected.ForeBrush;
			myHeaderCellKit.Selected.BackBrush = myDefaultCellKit.Selected.BackBrush;
		}

		myHeaderCellKit.Draw(g, cellRect, ctx, isCellSelected);

		// sort arrow
		Image img;
		switch (sortArrow)
		{
			case ESortDirectionArrow.None:
				img = null;
				break;
			case ESortDirectionArrow.Up:
				img = AvalancheResources.AvalancheImages.Arrows.HeaderUpArrow;
				break;
			case ESortDirectionArrow.Down:
				img = AvalancheResources.AvalancheImages.Arrows.HeaderDownArrow;
				break;
			default:
				img = null;
				break;
		}
		if (img != null)
		{
			int imgWidth = img.Width;
			int imgHeight = img.Height;
			// The arrow sits 2 pixels inside the right edge and is centered vertically. Example: a
			// cell height of 20 with an image height of 8 gives a top of cellRect.Top + 6.
			int imgXPos = cellRect.Right - 2 - imgWidth;
			int imgYPos = cellRect.Top + (cellRect.Height - imgHeight) / 2;
			Rectangle imgRect = new Rectangle(imgXPos, imgYPos, imgWidth, imgHeight);
			g.Graphics.DrawImage(img, imgRect);
		}
		// eo sort arrow

		if (isDragged)
		{
			UniPen blackPen = new UniPen(Color.Black, 1);
			myHeaderCellKit.Normal.DrawSimpleBorder(g, cellRect, blackPen);
			blackPen.Dispose();
		}
	}

	/// <summary>
	/// Widened by one grid line and drawn over a transparent background with a gray border, so the
	/// header underneath stays visible while a column is dragged.
	/// </summary>
	private void drawFloatingHeaderCell(UniGraphics g, Rectangle cellRect, int colIndex)
	{
		cellRect.Width += myVGridLinesWidth;
		myHeaderCellKit.Normal.DrawWithTransparentBg(g, cellRect, myColumns[colIndex].Text);
		UniPen grayTextPen = new UniPen(SystemColors.GrayText, 1);
		myHeaderCellKit.Normal.DrawSimpleBorder(g, cellRect, grayTextPen);
		grayTextPen.Dispose();
	}

	/// <summary>
	/// Header cells are widened to cover the vertical grid line on their right. Without a row
	/// header, column 0 also moves left by one line width and grows by two, so it covers the left
	/// border line at x 0 as well.
	/// </summary>
	private void drawHeaderCell(UniGraphics g, Rectangle cellRect, int colIndex)
	{
		if (colIndex == 0 && !RowHeaderVisible)
		{
			cellRect.X -= myVGridLinesWidth;
			cellRect.Width += myVGridLinesWidth + myVGridLinesWidth;
		}
		else
		{
			cellRect.Width += myVGridLinesWidth;
		}

		GridColumnHeader colHeader = myColumns[colIndex];
		// Column selection forces a highlight only when HighlightCurrentHeaderCell is on.
		bool forceSelected = myHighlightCurrentHeaderCell ? IsColumnSelected(colIndex, false) : false;
		this.drawHeaderCell(g, cellRect, colHeader.Text, forceSelected, isColumnDragged(colIndex), colHeader.SortArrow);
	}

	/// <summary>
	/// Paints a cell with no content, using the alternate kit for rows that useAltCellKit picks.
	/// </summary>
	private void drawEmptyCell(UniGraphics g, Rectangle cellRect, bool isSelectedCell, int rowIndex, int colIndex)
	{
		CellKitPair cell = this.useAltCellKit(rowIndex) ? myAltCellKit : myDefaultCellKit;
		cell.Draw(g, cellRect, "", isSelectedCell);
	}

	private void drawCell(
		UniGraphics g, Rectangle cellRect, Rectangle clipRect, bool isSelectedCell, int colIndex, int rowIndex)
	{
		GridColumnHeader colHeader = myColumns[colIndex];
		GridRowHeader rowHeader = myRows[rowIndex];
		SCellDrawInfo cInfo;
		cInfo.extColId = colHeader.ExtId;
		cInfo.colIndex = colIndex;
		cInfo.extRowId = rowHeader.ExtId;
		cInfo.rowIndex = rowIndex;
		cInfo.g = g;
		cInfo.drawRect = cellRect;
		cInfo.clipRect = clipRect;
		cInfo.isSelected = isSelectedCell;
		cInfo.grid = this;
		// When the control does not contain focus, selection is dropped from the drawn cell unless
		// HighlightCurrentHeaderCell is on.
		if (!myDrawAllCache.ContainsFocus && !HighlightCurrentHeaderCell)
		{
			cInfo.isSelected = false;
		}
		myCellSource.DrawCell(cInfo);
	}

	private void drawCell(
		UniGraphics g, Rectangle cellRect, Rectangle clipRect, int colIndex, int rowIndex)
	{
		// While a column drag is active, no cell is drawn selected.
		bool isSelectedCell = myColumnDndInfo.isActive ? false : myDrawAllCache.IsSelectedCell(rowIndex, colIndex);
		this.drawCell(g, cellRect, clipRect, isSelectedCell, colIndex, rowIndex);
	}

	/// <summary>
	/// Covers the band from y 0 down to the header row's top. It runs horizontally from the group's
	/// first column to the column just after it. Example: FromColumnIndex 2 with ColumnCount 3
	/// measures from column 2 to column 5.
	/// </summary>
	private Rectangle calcHeaderGroupRectangle(int groupIndex)
	{
		int y1 = 0;
		int y2 = headerVPosition();

		int fromCol=ColumnHeaderGroups[groupIndex].FromColumnIndex;
		int afterCol=ColumnHeaderGroups[groupIndex].FromColumnIndex+ColumnHeaderGroups[groupIndex].ColumnCount;

		int offset=relColumnPosition(fromCol);
		int groupWidth=absColumnPositionDist(fromCol,afterCol);

		Rectangle groupRectangle=new Rectangle(offset, y1, groupWidth, y2-y1);

		return groupRectangle;
	}

	private void drawHeaderGroupCell(UniGraphics g, Rectangle groupRect, string txt)
	{
		myHeaderCellKit.Draw(g, groupRect, txt, false);
	}

	/// <summary>
	/// draws header groups on the header section
	/// </summary>
	private void drawHeaderGroups(UniGraphics g, Rectangle clipRect)
	{
		if (!HasColumnHeaderGroups)
		{
			return; // nothing to draw
		}

		for (int i = 0;i<ColumnHeaderGroups.Length;i++)
		{
			Rectangle headerGroupRectangle = this.calcHeaderGroupRectangle(i);
			// Groups that do not intersect the clip region are skipped.
			if (g.InClipRegion(headerGroupRectangle))
			{
				string txt = ColumnHeaderGroups[i].Caption;
				this.drawHeaderGroupCell(g, headerGroupRectangle, txt);
			}
		}
	}

	/// <summary>
	/// Expects groups ordered by FromColumnIndex, because it stops at the first group that starts
	/// after the column. Example: with groups covering 0..1 and 4..6, column 3 returns false at the
	/// second group and column 5 returns true.
	/// </summary>
	private bool isColumnInGroup(int columnIndex)
	{
		if (!HasColumnHeaderGroups)
		{
			return false;
		}
		for (int i=0;i<ColumnHeaderGroups.Length;i++)
		{
			GridColumnHeaderGroup grp = ColumnHeaderGroups[i];
			if (columnIndex < grp.FromColumnIndex)
			{
				return false;
			}
			if (columnIndex < grp.FromColumnIndex + grp.ColumnCount)
			{
				return true;
			}
		}
		return false;
	}

	private bool isStandAloneColumn(int columnIndex)
	{
		return !this.isColumnInGroup(columnIndex);
	}

	private void drawHeaderRowHeader(UniGraphics g, Rectangle clipRect)
	{
		Rectangle rect = getHeaderRowHeaderRect();
		if (g.InClipRegion(rect))
		{
			this.drawRowHeader(g, rect, -1);
		}
	}

	/// <summary>
	/// Draws the corner and the group band before the header cells, so stand-alone columns
	/// stretched to y 0 paint over the band above them.
	/// </summary>
	private void drawHeader(UniGraphics g, Rectangle clipRect)
	{
		if (myColumns.Count == 0)
		{
			return;
		}
		if (!myColumnHeaderVisible)
		{
			return;
		}
		this.drawHeaderRowHeader(g, clipRect);
		this.drawHeaderGroups(g, clipRect);

		SRowPositionInfo rpInfo = this.getHeaderPI();

		// A clip region entirely below the header skips the header cells and also the floating
		// drag columns.
		if (clipRect.Top > rpInfo.Bottom)
		{
			return; // there is no column header here
		}

		SColumnPositionInfo cpInfo;
		bool done = !this.getFirstInRectColumnPI(out cpInfo, clipRect);
		while (!done)
		{
			Rectangle cellRect = getCellRect(rpInfo, cpInfo);
			// Under header groups, a column that belongs to no group is stretched up to y 0 so it
			// fills the group band above it.
			if (HasColumnHeaderGroups
				&& this.isStandAloneColumn(cpInfo.Index))
			{
				int tmp = cellRect.Y;
				cellRect.Y = 0;
				cellRect.Height += tmp;
			}
			if (g.InClipRegion(cellRect))
			{
				this.drawHeaderCell(g, cellRect, cpInfo.Index);
			}
			done = !this.getNextInRectColumnPI(ref cpInfo, clipRect);
		}
		// floating column for drag-n-drop
		if (myColumnDndInfo.isActive && myColumnDndInfo.wasDragged)
		{
			IndexCollection floatCols = GetSelectedColumns(true);
			Rectangle rect0 = getHeaderCellRect(myColumnDndInfo.colIndex);
			int currDx = PointToClient(Cursor.Position).X - rect0.Left;
			int dDx = currDx - myColumnDndInfo.columnStartDx;
			for (int i = 0; i < floatCols.Count; i++)
			{
				Rectangle rect = getHeaderCellRect(floatCols[i]);
				rect.X += dDx;
				this.drawFloatingHeaderCell(g, rect, floatCols[i]);
			}
		}
	}

	/// <summary>
	/// Draws every column in the clip rectangle as an empty cell, keeping the selection coloring.
	/// </summary>
	private void drawEmptyRow(UniGraphics g, SRowPositionInfo rpInfo, Rectangle clipRect)
	{
		SColumnPositionInfo cpInfo;
		bool done = !this.getFirstInRectColumnPI(out cpInfo, clipRect);
		while (!done)
		{
			Rectangle cellRect = getCellRect(rpInfo, cpInfo);
			bool isSelectedCell = myDrawAllCache.IsSelectedCell(rpInfo.Index, cpInfo.Index);
			if (g.InClipRegion(cellRect))
			{
				this.drawEmptyCell(g, cellRect, isSelectedCell, rpInfo.Index, cpInfo.Index);
			}
			done = !this.getNextInRectColumnPI(ref cpInfo, clipRect);
		}
	}

	/// <summary>
	/// The first values of hPos and hSize are replaced next: the row is drawn from the first
	/// visible column position, with the width reduced by that position. The row source is called
	/// only when the row's rectangle meets the clip region, and selection is dropped when the
	/// control lacks focus.
	/// </summary>
	private void drawRow_RowAtOnce(UniGraphics g, SRowPositionInfo rpInfo, Rectangle clipRect)
	{
		int hPos = -this.calcNegativeWidth() + myVGridLinesWidth;
		int hSize = this.calcPositiveWidth() - myVGridLinesWidth;
		int vPos = rpInfo.Top;
		int vSize = rpInfo.Bottom - rpInfo.Top;
		hPos = this.firstVisibleColumnPosition();
		hSize -= hPos;
		SRowDrawInfo dInfo;
		dInfo.extRowId = myRows[rpInfo.Index].ExtId;
		dInfo.rowIndex = rpInfo.Index;
		dInfo.g = g;
		dInfo.drawRect = new Rectangle(hPos, vPos, hSize, vSize);
		dInfo.clipRect = clipRect;
		dInfo.isSelected = this.isSelectedRow(rpInfo.Index);
		dInfo.grid = this;
		if (!myDrawAllCache.ContainsFocus)
		{
			dInfo.isSelected = false;
		}
		if (g.InClipRegion(dInfo.drawRect))
		{
			myRowSource.DrawRow(dInfo);
		}
	}

	/// <summary>
	/// Walks every column rather than only those inside clipRect, but still draws only the cells
	/// that lie in the clip region.
	/// </summary>
	private void drawRow_AllCells(UniGraphics g, SRowPositionInfo rpInfo, Rectangle clipRect)
	{
		SColumnPositionInfo cpInfo;
		bool done = !this.getFirstColumnPI(out cpInfo);
		while (!done)
		{
			Rectangle cellRect = getCellRect(rpInfo, cpInfo);
			if (g.InClipRegion(cellRect))
			{
				this.drawCell(g, cellRect, clipRect, cpInfo.Index, rpInfo.Index);
			}
			done = !this.getNextColumnPI(ref cpInfo);
		}
	}

	/// <summary>
	/// Unlike the AllCells path, this calls drawRowExtension after each drawn cell.
	/// </summary>
	private void drawRow_VisibleCells(UniGraphics g, SRowPositionInfo rpInfo, Rectangle clipRect)
	{
		SColumnPositionInfo cpInfo;
		bool done = !this.getFirstInRectColumnPI(out cpInfo, clipRect);
		while (!done)
		{
			Rectangle cellRect = getCellRect(rpInfo, cpInfo);
			if (g.InClipRegion(cellRect))
			{
				this.drawCell(g, cellRect, clipRect, cpInfo.Index, rpInfo.Index);
				drawRowExtension(g, rpInfo.Index, getCellRect(rpInfo, cpInfo));
			}
			done = !this.getNextInRectColumnPI(ref cpInfo, clipRect);
		}
	}
	/// <summary>
	/// Hook called after each cell in VisibleCells rows. It does nothing here; a derived control
	/// can override it to draw over the cell.
	/// </summary>
	protected virtual void drawRowExtension(UniGraphics g, int index, Rectangle r)
	{

	}

	/// <summary>
	/// Without sources, rows are Empty, and a mixed source decides per row. With only a cell
	/// source, the style is VisibleCells; with only a row source, it is RowAtOnce. With both
	/// sources but no mixed source, it is Empty. AllCells can only come from a mixed source.
	/// </summary>
	private ERowDrawStyle GetRowDrawStyle(object extRowId)
	{
		if (myRowSource == null && myCellSource == null)
			return ERowDrawStyle.Empty;

		if (myMixedSource != null)
		{
			return myMixedSource.GetRowDrawStyle(extRowId);
		}
		else
		{
			if (myRowSource == null)
			{
				return ERowDrawStyle.VisibleCells;
			}
			else
			{
				if (myCellSource == null)
				{
					return ERowDrawStyle.RowAtOnce;
				}
				else
				{
					return ERowDrawStyle.Empty;
				}
			}
		}
	}

	private void drawRow(UniGraphics g, SRowPositionInfo rpInfo, Rectangle clipRect)
	{
		// The row header is drawn even when there are no columns; only the cell part is skipped.
		if (this.RowHeaderVisible)
		{
			Rectangle rowHeaderRect =
				new Rectangle(0, rpInfo.Top, myRowHeaderWidth, rpInfo.Height);
			if (g.InClipRegion(rowHeaderRect))
			{
				this.drawRowHeader(g, rowHeaderRect, rpInfo.Index);
			}

		}
		if (myColumns.Count == 0)
		{
			return;
		}

		ERowDrawStyle drawStyle = GetRowDrawStyle(myRows[rpInfo.Index].ExtId);


		switch (drawStyle)
		{
			case ERowDrawStyle.RowAtOnce:
				this.drawRow_RowAtOnce(g, rpInfo, clipRect);
				break;
			case ERowDrawStyle.AllCells:
				this.drawRow_AllCells(g, rpInfo, clipRect);
				break;
			case ERowDrawStyle.VisibleCells:
				this.drawRow_VisibleCells(g, rpInfo, clipRect);
				break;
			case ERowDrawStyle.Empty:
				this.drawEmptyRow(g, rpInfo, clipRect);
				break;
			default:
				break;
		}
	}

	private void drawRows(UniGraphics g, Rectangle clipRect)
	{
		SRowPositionInfo rpInfo;
		bool done = !this.getFirstInRectRowPI(out rpInfo, clipRect);
		while (!done)
		{
			this.drawRow(g, rpInfo, clipRect);
			done = !this.getNextInRectRowPI(ref rpInfo, clipRect);
		}
	}

	private void drawHGridLines(UniGraphics g, Rectangle clipRect)
	{
		if (myHGridLinesWidth == 0)
		{
			return;
		}
		if (myColumns.Count == 0)
		{
			return;
		}
		// Lines run from the clip's left, or the first visible column if that lies further right,
		// to the last in-rect column's right edge. If that span is empty, nothing is drawn.
		int hPos1 = Math.Max(clipRect.Left, this.firstVisibleColumnPosition());
		SColumnPositionInfo cpInfo;
		if (!this.getLastInRectColumnPI(out cpInfo, clipRect))
		{
			return;
		}
		int hPos2 = Math.Min(clipRect.Right, cpInfo.Right);
		if (hPos1 > hPos2)
		{
			return;
		}
		UniPen pen = new UniPen(this.myHGridLinesColor, this.myHGridLinesWidth);
		SRowPositionInfo rpInfo;
		bool done = !this.getFirstInRectRowPI(out rpInfo, clipRect);
		while (!done)
		{
			// Adding half the pen width centers the pen on the line band that starts at the row's
			// bottom.
			int vPos = rpInfo.Bottom + this.myHGridLinesWidth / 2;
			g.DrawLine(pen, hPos1, vPos, hPos2, vPos);

			done = !this.getNextInRectRowPI(ref rpInfo, clipRect);
		}
		pen.Dispose();
	}

	private void drawVGridLines(UniGraphics g, Rectangle clipRect)
	{
		if (myVGridLinesWidth == 0)
		{
			return;
		}
		if (myColumns.Count == 0)
		{
			return;
		}
		int vPos1 = Math.Max(clipRect.Top, this.firstVisibleRowPosition());
		SRowPositionInfo rpInfo;
		if (!this.getLastInRectRowPI(out rpInfo, clipRect))
		{
			return;
		}
		int vPos2 = Math.Min(clipRect.Bottom, rpInfo.Bottom);
		if (vPos1 > vPos2)
		{
			return;
		}
		UniPen pen = new UniPen(this.myVGridLinesColor, this.myVGridLinesWidth);
		int hPos;
		// Without a row header, the grid's left border line is drawn at x = half the line width,
		// but only when the clip reaches left of the first column.
		if (!RowHeaderVisible && clipRect.Left < this.firstVisibleColumnPosition())
		{
			hPos = this.myVGridLinesWidth / 2;
			g.DrawLine(pen, hPos, vPos1, hPos, vPos2);
		}
		SColumnPositionInfo cpInfo;
		bool done = !this.getFirstInRectColumnPI(out cpInfo, clipRect);
		while (!done)
		{
			hPos = cpInfo.Right + myVGridLinesWidth / 2;
			g.DrawLine(pen, hPos, vPos1, hPos, vPos2);

			done = !this.getNextInRectColumnPI(ref cpInfo, clipRect);
		}
		pen.Dispose();
	}

	private void drawGridLines(UniGraphics g, Rectangle clipRect)
	{
		this.drawHGridLines(g, clipRect);
		this.drawVGridLines(g, clipRect);
	}

	/// <summary>
	/// Fills the area right of and below the grid content with BackColor, each part cut to the clip
	/// rectangle. The right strip is limited to the content height, so the bottom-right corner is
	/// filled only by the bottom strip. Nothing is filled when the content reaches both client
	/// edges.
	/// </summary>
	private void drawBackground(UniGraphics g, Rectangle clipRect)
	{
		Rectangle clRect = this.GetGridRectangle();
		int hSize = calcPositiveWidth();
		int vSize = calcPositiveHeight();
		bool shortR = hSize < clRect.Right;
		bool shortB = vSize < clRect.Bottom;
		bool hasSmth = shortR || shortB;
		if (!hasSmth)
		{
			return;
		}
		Rectangle rectR;
		if (shortR)
		{
			rectR = new Rectangle(hSize, 0, clRect.Width - hSize, Math.Min(clRect.Height, vSize));
			rectR.Intersect(clipRect);
		}
		else
		{
			rectR = Rectangle.Empty;
		}
		Rectangle rectB;
		if (shortB)
		{
			rectB = new Rectangle(0, vSize, clRect.Width, clRect.Height - vSize);
			rectB.Intersect(clipRect);
		}
		else
		{
			rectB = Rectangle.Empty;
		}

		bool draw = !(rectR.IsEmpty && rectB.IsEmpty);
		if (draw)
		{
			UniBrush brush = new UniBrush(this.BackColor);
			if (!rectR.IsEmpty)
			{
				g.FillRectangle(brush, rectR);
			}
			if (!rectB.IsEmpty)
			{
				g.FillRectangle(brush, rectB);
			}
			brush.Dispose();
		}
	}

	/// <summary>
	/// A negative position means no marker is shown. The marker is a 3-pixel line across the full
	/// width, drawn in the horizontal grid line color.
	/// </summary>
	private void drawInsertionMarker(UniGraphics g, Rectangle clipRect)
	{
		if (myInsertionMarkerPosition < 0)
		{
			return;
		}
		if (new Rectangle(0, myInsertionMarkerPosition - 1, this.Width, myInsertionMarkerPosition + 1)
			.IntersectsWith(clipRect))
		{
			UniPen pen = new UniPen(this.HGridLinesColor, 3);
			g.DrawLine(pen, 0, myInsertionMarkerPosition, this.Width, myInsertionMarkerPosition);
			pen.Dispose();
		}
	}

	/// <summary>
	/// myInDrawAll blocks reentrant painting. The finally block clears it even if a step throws, so
	/// later paints are not blocked. Grid lines go first and are then painted over by the header
	/// and the rows. The background fills only the area outside the content, and the marker is
	/// drawn last, on top.
	/// </summary>
	private void drawAll(UniGraphics g, Rectangle clipRect)
	{
		if (myInDrawAll)
		{
			return;
		}
		try
		{
			myInDrawAll = true;
			myDrawAllCache.Clear();
			drawGridLines(g, clipRect);
			drawHeader(g, clipRect);
			drawRows(g, clipRect);
			drawBackground(g, clipRect);
			drawInsertionMarker(g, clipRect);
		}
		finally
		{
			myInDrawAll = false;
		}
	}

	private void drawRange(UniGraphics g, CellComposer cells)
	{
		// RowPositions gives the y values of the horizontal lines and ColumnPositions the x values
		// of the vertical ones. The entries at RowCount and ColumnCount are the far edges.
		int[] hPositions = cells.RowPositions();
		int[] vPositions = cells.ColumnPositions();
		int minHPos = vPositions[0];
		int maxHPos = vPositions[cells.ColumnCount];
		int minVPos = hPositions[0];
		int maxVPos = hPositions[cells.RowCount];

		if (this.HGridLinesWidth > 0)
		{
			UniPen pen = new UniPen(g.IsForcedBW ? Color.Black : this.HGridLinesColor, this.HGridLinesWidth);
			for (int i = 0; i < hPositions.Length; i++)
			{
				// With a column header present, the first horizontal line is skipped, and likewise
				// the first vertical line when there is a row header.
				if (i != 0 || cells.ColumnHeaderHeight <= 0)
				{
					int vPos = hPositions[i] + this.HGridLinesWidth / 2;
					g.DrawLine(pen, minHPos, vPos, maxHPos, vPos);
				}
			}
			pen.Dispose();
		}
		if (this.VGridLinesWidth > 0)
		{
			UniPen pen = new UniPen(g.IsForcedBW ? Color.Black : this.VGridLinesColor, this.VGridLinesWidth);
			for (int i = 0; i < vPositions.Length; i++)
			{
				if (i != 0 || cells.RowHeaderWidth <= 0)
				{
					int hPos = vPositions[i] + this.VGridLinesWidth / 2;
					int top = minVPos;
					// In forced black-and-white output, the grid lines are black. The last
					// vertical line is extended up by the header height so it also closes the
					// header's right edge.
					if (g.IsForcedBW && (i == vPositions.Length - 1))
					{
						top -= cells.ColumnHeaderHeight;
					}
					g.DrawLine(pen, hPos, top, hPos,  maxVPos);
				}
			}
			pen.Dispose();
		}
		if (cells.ColumnHeaderHeight > 0)
		{
			if (cells.ColumnHeaderGroupHeight > 0)
			{
				Rectangle headerGroupsRectangle = cells.ColumnHeaderGroupsRectangle();
				// Group cells come from the precomputed myHeaderGroupPortionInfos, which supply
				// each group's offset and width in the target.
				foreach (SHeaderGroupPortionInfo hgPI in myHeaderGroupPortionInfos)
				{
					int x = hgPI.DstLeftOffset;
					int y = headerGroupsRectangle.Top;
					int w = hgPI.DstWidth;
					int h = headerGroupsRectangle.Height;
					Rectangle groupCellRectangle = new Rectangle(x, y, w, h);
					string txt = ColumnHeaderGroups[hgPI.GroupIndex].Caption;
					drawHeaderGroupCell(g, groupCellRectangle, txt);
				}
			}
			for (int i = cells.FromColumnIndex; i <= cells.ToColumnIndex; i++)
			{
				Rectangle cellRect = cells.ColumnHeaderCellRectangle(i, this.isStandAloneColumn(i));
				this.drawHeaderCell(g, cellRect, i);
			}
		}
		for (int r = cells.FromRowIndex; r <= cells.ToRowIndex; r++)
		{
			if (cells.RowHeaderWidth > 0)
			{
				Rectangle rect = cells.RowHeaderCellRectangle(r);
				drawRowHeader(g, rect, r);
			}
			for (int c = cells.FromColumnIndex; c <= cells.ToColumnIndex; c++)
			{
				// Each cell is clipped to its row rectangle and drawn unselected.
				Rectangle cellRect = cells.CellRectangle(r, c);
				Rectangle clipRect = cells.RowRectangle(r);
				this.drawCell(g, cellRect, clipRect, false, c, r);
			}
		}
	}
#endregion
}
}
