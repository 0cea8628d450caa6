/*
 * Works out which grid rows and columns are on screen and scrolls to bring a row, column or cell
 * into view. Helpers walk position info (first, last, next or previous row or column inside the
 * grid rectangle), and the scroll bar values are set to first-visible indices. Cells, rows,
 * headers and the whole grid are measured through the cell kits or the source interfaces that
 * DataSource captures, and the resize and auto-size methods apply those sizes. Most public sizing
 * calls are wrapped in gridStructChangeStart/End. With AutoFitColumns, widths are spread over the
 * client width by percents, and with AutoFitFont a shared font ratio shrinks until content fits,
 * after which row heights are recomputed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;


namespace DalleZo.Avalanche.Grid
{
  using UniversalGDI;
  using Utility;
  using Windows.Forms.Utility;
  using System.Drawing.Text;
  using DalleZo.Utility;

  public partial class GridControl : Control
  {
    #region HeaderHeight: Specify/get header height
    /// <summary>
    /// Get/set height of the header row.
    /// </summary>
    [Browsable(false)]
    public int HeaderHeight
    {
      get
      {
        // A hidden header reports zero height whatever value is stored, so layout code sees no
        // header row at all.
        if (!myColumnHeaderVisible)
        {
          return 0;
        }
        // Zero means "not yet measured": the first read measures an empty string with the header
        // cell kit and caches the result until it is set again.
        if (myHeaderHeight == 0)
        {
          UniGraphics g = new UniGraphics(this);

          myHeaderHeight = myHeaderCellKit.Measure(g, "").Height;

          g.Dispose();
        }
        return myHeaderHeight;
      }
      set
      {
        // Negative heights fail the check; zero is allowed and makes the next read remeasure,
        // which is how AutoSizeHeaderRow works.
        Param.check(0 <= value);

        myHeaderHeight = value;
      }
    }
    #endregion

    #region DataSource: Values should be set here only.
    /// <summary>
    /// RowSource / CellSource(MixedSource) should be set here.
    /// </summary>
    public Object DataSource
    {
      set
      {
        setCombinedDataSource(value);
      }
    }
    /// <summary>
    /// One object may implement any subset of these interfaces; `as` gives null for each one it
    /// does not implement, so every call replaces all nine fields, and passing null clears them
    /// all.
    /// </summary>
    private void setCombinedDataSource(Object combinedSource)
    {
      myRowSource = combinedSource as IGridRowSource;
      myCellSource = combinedSource as IGridCellSource;
      myMixedSource = combinedSource as IGridMixedSource;
      myRowHeaderCellSource = combinedSource as IGridRowHeaderCellSource;
      myContextMenuSource = combinedSource as IGridContextMenuSource;
      myInPlaceEditSource = combinedSource as IGridInPlaceEditSource;
      myFontSizeFitter = combinedSource as IGridFontSizeFitter;
      mySystemDnDHandler = combinedSource as IGridSystemDnDHandler;
      myGridCellDnDSource = combinedSource as IGridCellDnDSource;

    }
    #endregion

    /// <summary>
    /// Returns the index of the last row that lies at least partly inside the grid rectangle, or 0
    /// when the walker finds none.
    /// </summary>
    private int lastVisibleRowIndex()
    {
      SRowPositionInfo mySRowPositionInfo;
      if (!getLastInRectRowPI(out mySRowPositionInfo, GetGridRectangle()))
      {
        return 0;
      }
      return mySRowPositionInfo.Index;
    }
    /// <summary>
    /// Finds the last row lying wholly inside the grid rectangle; both branches return the Index
    /// held in the out struct.
    /// </summary>
    private int lastFullyVisibleRowIndex()
    {
      SRowPositionInfo mySRowPositionInfo;
      if (!getLastFullyInRectRowPI(out mySRowPositionInfo, GetGridRectangle()))
        return mySRowPositionInfo.Index;
      return mySRowPositionInfo.Index;
    }
    /// <summary>
    /// Finds the top row to scroll to so that rowIndex ends up as the bottom visible row: it steps
    /// backward from the target and decrements rowIndex once for each previous row whose updated
    /// Position is still non-negative.
    /// </summary>
    private int firstFullyVisibleRowIndexFor(int rowIndex)
    {
      SRowPositionInfo mySRowPositionInfo = new SRowPositionInfo();
      mySRowPositionInfo.Index = rowIndex;
      mySRowPositionInfo.Height = myRows[rowIndex].Height;

      // Starting Position is the space left above the target row: grid height minus the target's
      // height minus firstVisibleRowPosition().
      mySRowPositionInfo.Position = (GetGridRectangle()).Height - mySRowPositionInfo.Height - firstVisibleRowPosition();
      while (getPrevRowPI(ref mySRowPositionInfo))
      {
        if (mySRowPositionInfo.Position < 0)
        {
          break;
        }
        rowIndex--;
      }
      return rowIndex;
    }

    private int lastVisibleColumnIndex()
    {
      SColumnPositionInfo mySColumnPositionInfo;
      if (!getLastInRectColumnPI(out mySColumnPositionInfo, GetGridRectangle()))
        return 0;
      return mySColumnPositionInfo.Index;
    }
    private int lastFullyVisibleColumnIndex()
    {
      SColumnPositionInfo mySColumnPositionInfo;
      if (!getLastFullyInRectColumnPI(out mySColumnPositionInfo, GetGridRectangle()))
        return 0;
      return mySColumnPositionInfo.Index;
    }
    /// <summary>
    /// Column version of the backward walk above, but the result is clamped so it never goes before
    /// the first scrollable column, which is the lowest value the horizontal scroll bar is given
    /// here.
    /// </summary>
    private int firstFullyVisibleColumnIndexFor(int colIndex)
    {
      if (colIndex <= firstScrollableColumnIndex())
      {
        return firstScrollableColumnIndex();
      }
      SColumnPositionInfo mySColumnPositionInfo = new SColumnPositionInfo();
      mySColumnPositionInfo.Index = colIndex;
      mySColumnPositionInfo.Width = myColumns[colIndex].Width;
      mySColumnPositionInfo.Position = (GetGridRectangle()).Width - mySColumnPositionInfo.Width -
          firstScrollableColumnPosition();
      while (getPrevColumnPI(ref mySColumnPositionInfo))
      {
        if (mySColumnPositionInfo.Position < 0)
        {
          break;
        }

        // Stops as soon as the walk reaches the first scrollable column, even if there is still
        // room to the left.
        if (--colIndex <= firstScrollableColumnIndex())
        {
          break;
        }
      }
      return Math.Max(colIndex, firstScrollableColumnIndex());
    }

    /// <summary>
    /// Scrolls vertically only when needed and returns true on every path; an invalid index fails
    /// Param.check first.
    /// </summary>
    public bool EnsureRowVisible(int rowIndex)
    {
      Param.check(IsRowValid(rowIndex));

      // When ensuring is disabled, no scrolling happens but success is still reported.
      if (!EnableEnsureRowVisible)
      {
        return true;
      }

      int newRowIndex;

      // A row above the top becomes the first visible row; a row past the last fully visible row
      // is placed at the bottom through firstFullyVisibleRowIndexFor; otherwise nothing moves.
      if (rowIndex < firstVisibleRowIndex())
      {
        newRowIndex = rowIndex;
      }
      else if (rowIndex > lastFullyVisibleRowIndex())
      {
        newRowIndex = firstFullyVisibleRowIndexFor(rowIndex);
      }
      else
      {
        return true;
      }

      // The vertical scroll bar value is a row index, so assigning it scrolls the grid.
      myVScrollBar.Value = newRowIndex;

      return true;
    }

    /// <summary>
    /// This method is mainly used in keyboard handler for ensuring 
    /// that the selected column will be visible.
    /// </summary>
    public bool EnsureColumnVisible(int colIndex)
    {
      Param.check(IsColumnValid(colIndex));

      int newColIndex;

      // For a column before the first scrollable index, the only action is to pull the horizontal
      // scroll bar back to the first scrollable index when it is past it.
      if (colIndex < firstScrollableColumnIndex())
      {
        if (myHScrollBar.Value > firstScrollableColumnIndex())
        {
          myHScrollBar.Value = firstScrollableColumnIndex();
        }
        return true;
      }
      else if (colIndex < firstVisibleScrollableColumnIndex())
      {
        newColIndex = colIndex;
      }
      else if (colIndex > lastFullyVisibleColumnIndex())
      {
        newColIndex = firstFullyVisibleColumnIndexFor(colIndex);
      }
      else
      {
        return true;
      }

      // The horizontal scroll bar value is a column index, just like the vertical one for rows.
      myHScrollBar.Value = newColIndex;

      return true;
    }

    /// <summary>
    /// This function makes the cell specified by rowIndex and colIndex visible.
    /// </summary>
    public bool EnsureVisible(int rowIndex, int colIndex)
    {
      Param.check(IsCellValid(rowIndex, colIndex));

      // Both calls always run, so the column is scrolled even when the row call returns false; the
      // result is true only when both are true.
      bool rowEnsuringResult = EnsureRowVisible(rowIndex);
      bool colEnsuringResult = EnsureColumnVisible(colIndex);

      if (rowEnsuringResult)
        return colEnsuringResult;
      return false;
    }

    public bool EnsureVisible(CellPosition cellPosition)
    {
      return EnsureVisible(cellPosition.RowIndex, cellPosition.ColumnIndex);
    }

    public int FirstVisibleRowIndex()
    {
      return firstVisibleRowIndex();
    }
    public int LastVisibleRowIndex()
    {
      return lastVisibleRowIndex();
    }
    public int LastFullyVisibleRowIndex()
    {
      return lastFullyVisibleRowIndex();
    }

    /// <summary>
    /// Walks up the parent chain to the nearest Form and caches it; while no Form ancestor exists
    /// the walk repeats on every read.
    /// </summary>
    protected Form ParentForm
    {
      get
      {
        if (mySavedParentForm == null)
        {
          for (Control ctl = Parent; ctl != null; ctl = ctl.Parent)
            if (ctl is Form)
            {
              mySavedParentForm = (Form)ctl;
              break;
            }
        }
        return mySavedParentForm;
      }

    }
    /// <summary>
    /// A grid counts as visible only when it is Visible, has a parent form, that form is Visible,
    /// and the form is not minimized.
    /// </summary>
    public bool IsGridVisible()
    {
      if (!Visible)
        return false;

      Form ctl = ParentForm;
      if (ctl == null)
        return false;

      if (!ctl.Visible)
        return false;

      if (ctl.WindowState == FormWindowState.Minimized)
        return false;
      return true;
    }

    /// <summary>
    /// True when the column's left or right edge lies within the grid rectangle, bounds included;
    /// for example, with the rectangle at x 0..100 a column at 90..140 counts as visible.
    /// </summary>
    public bool IsColumnVisible(int colIndex)
    {
      if (!IsGridVisible())
        return false;

      SColumnPositionInfo posInfo = getColumnPI(colIndex);

      Rectangle gridRect = GetGridRectangle();

      return ((gridRect.Left <= posInfo.Left) && (posInfo.Left <= gridRect.Right)) ||
        (((gridRect.Left <= posInfo.Right) && (posInfo.Right <= gridRect.Right)));
    }

    /// <summary>
    /// Collects the indices from the first in-rect column onward until the walker leaves the
    /// rectangle; empty when there are no columns.
    /// </summary>
    public IndexCollection GetVisibleColumnIndices()
    {
      IndexCollection res = new IndexCollection();
      if (myColumns.Count > 0)
      {
        Rectangle rect = GetGridRectangle();
        SColumnPositionInfo mySColumnPositionInfo;
        bool stillInRect;
        stillInRect = getFirstInRectColumnPI(out mySColumnPositionInfo, rect);
        while (stillInRect)
        {
          res.Add(mySColumnPositionInfo.Index);
          stillInRect = getNextInRectColumnPI(ref mySColumnPositionInfo, rect);
        }
      }
      return res;
    }

    /// <summary>
    /// Same walk as GetVisibleColumnIndices, over rows and the vertical axis.
    /// </summary>
    public IndexCollection GetVisibleRowIndices()
    {
      IndexCollection res = new IndexCollection();
      if (myRows.Count > 0)
      {
        Rectangle rect = GetGridRectangle();
        SRowPositionInfo mySRowPositionInfo;
        bool stillInRect;
        stillInRect = getFirstInRectRowPI(out mySRowPositionInfo, rect);
        while (stillInRect)
        {
          res.Add(mySRowPositionInfo.Index);
          stillInRect = getNextInRectRowPI(ref mySRowPositionInfo, rect);
        }
      }
      return res;
    }

    /// <summary>
    /// True when the row's top or bottom edge falls inside the grid rectangle, bounds included.
    /// </summary>
    public bool IsRowVisible(int rowIndex)
    {
      if (!IsGridVisible())
        return false;

      SRowPositionInfo posInfo = getRowPI(rowIndex);

      Rectangle gridRect = GetGridRectangle();
      bool res = ((gridRect.Top <= posInfo.Top) && (posInfo.Top <= gridRect.Bottom)) ||
        (((gridRect.Top <= posInfo.Bottom) && (posInfo.Bottom <= gridRect.Bottom)));

      return res;
    }

    /// <summary>
    /// Needs both the top and bottom edges inside the rectangle, so a row cut off by the bottom
    /// edge returns false.
    /// </summary>
    public bool IsRowFullyVisible(int rowIndex)
    {
      if (!IsGridVisible())
        return false;

      SRowPositionInfo posInfo = getRowPI(rowIndex);

      Rectangle gridRect = GetGridRectangle();
      return ((gridRect.Top <= posInfo.Top) && (posInfo.Bottom <= gridRect.Bottom));
    }

    /// <summary>
    /// Combines the column and row edge tests used above; the column test runs first and returns
    /// early on failure.
    /// </summary>
    public bool IsCellVisible(int rowIndex, int colIndex)
    {
      if (!IsGridVisible())
        return false;

      Rectangle gridRect = GetGridRectangle();

      {
        SColumnPositionInfo posInfo = getColumnPI(colIndex);
        bool res =
          ((gridRect.Left <= posInfo.Left) && (posInfo.Left <= gridRect.Right)) ||
          (((gridRect.Left <= posInfo.Right) && (posInfo.Right <= gridRect.Right)));
        if (!res)
          return false;
      }
      {
        SRowPositionInfo posInfo = getRowPI(rowIndex);
        bool res =
          ((gridRect.Top <= posInfo.Top) && (posInfo.Top <= gridRect.Bottom)) ||
          (((gridRect.Top <= posInfo.Bottom) && (posInfo.Bottom <= gridRect.Bottom)));

        if (!res)
          return false;
      }
      return true;
    }
    /// <summary>
    /// Fills the struct that source interfaces receive. drawRect and clipRect are both the whole
    /// grid rectangle here, not the cell's own rectangle.
    /// </summary>
    internal SCellDrawInfo GetCellDrawInfo(UniGraphics g, int rowIndex, int colIndex)
    {
      GridColumnHeader columnHeader = myColumns[colIndex];
      GridRowHeader rowHeader = myRows[rowIndex];
      SCellDrawInfo drawInfo;

      drawInfo.extColId = columnHeader.ExtId;
      drawInfo.colIndex = colIndex;

      drawInfo.extRowId = rowHeader.ExtId;
      drawInfo.rowIndex = rowIndex;

      drawInfo.g = g;

      Rectangle gridRect = GetGridRectangle();
      drawInfo.drawRect = gridRect;
      drawInfo.clipRect = gridRect;

      // While myInDrawAll is set, selection is read from myDrawAllCache rather than from
      // isSelectedCell.
      if (myInDrawAll)
      {
        drawInfo.isSelected = myDrawAllCache.IsSelectedCell(rowIndex, colIndex);
      }
      else
      {
        drawInfo.isSelected = isSelectedCell(rowIndex, colIndex);
      }

      drawInfo.grid = this;
      return drawInfo;
    }
    internal SRowDrawInfo GetRowDrawInfo(UniGraphics g, int rowIndex)
    {
      GridRowHeader rowHeader = myRows[rowIndex];
      SRowDrawInfo drawInfo;

      drawInfo.extRowId = rowHeader.ExtId;
      drawInfo.rowIndex = rowIndex;

      drawInfo.g = g;

      Rectangle gridRect = GetGridRectangle();
      drawInfo.drawRect = gridRect;
      drawInfo.clipRect = gridRect;

      drawInfo.isSelected = isSelectedRow(rowIndex);

      drawInfo.grid = this;
      return drawInfo;
    }

    /// <summary>
    /// Without a cell source, every cell is sized as the default cell kit's measurement of the
    /// placeholder "***".
    /// </summary>
    internal Size MeasureCell(UniGraphics g, int rowIndex, int colIndex)
    {
      if (myCellSource == null)
      {
        return myDefaultCellKit.Measure(g, "***");
      }
      SCellDrawInfo drawInfo = GetCellDrawInfo(g, rowIndex, colIndex);

      return myCellSource.MeasureCell(drawInfo);
    }
    /// <summary>
    /// Row index -1 stands for the header row and measures the column's header text; without a font
    /// fitter the default kit measures an empty string.
    /// </summary>
    internal float CalcFitToCellWidthFontRatio(UniGraphics g, int rowIndex, int colIndex, int width)
    {
      if (rowIndex == -1)
        return HeaderCellKit.CalcFitWidthFontResizeRatio(g, myColumns[colIndex].Text, width);
      if (myFontSizeFitter == null)
        return DefaultCellKit.CalcFitWidthFontResizeRatio(g, "", width);
      return myFontSizeFitter.FitToCellWidthFontRatio(GetCellDrawInfo(g, rowIndex, colIndex), width);
    }

    /// <summary>
    /// The row header height is the minimum. RowAtOnce rows ask the row source for the whole row.
    /// AllCells and VisibleCells both measure every column and take the tallest cell. Any other
    /// style uses the default kit's height for "ABC".
    /// </summary>
    internal int MeasureRow(UniGraphics g, int rowIndex)
    {
      int rowHeight;
      GridRowHeader rowHeader;
      ERowDrawStyle rowDrawStyle;
      rowHeight = calcRowHeaderSize(g).Height;

      rowHeader = myRows[rowIndex];
      rowDrawStyle = GetRowDrawStyle(rowHeader.ExtId);

      if (rowDrawStyle == ERowDrawStyle.RowAtOnce)
      {
        return Math.Max(rowHeight, myRowSource.MeasureRow(GetRowDrawInfo(g, rowIndex)).Height);
      }
      else if ((rowDrawStyle == ERowDrawStyle.AllCells) || (rowDrawStyle == ERowDrawStyle.VisibleCells))
      {
        int maxHeight;
        int i;
        Size sz;

        maxHeight = 0;
        for (i = 0; i < myColumns.Count; i++)
        {
          sz = MeasureCell(g, rowIndex, i);
          if (sz.Height > maxHeight)
          {
            maxHeight = sz.Height;
          }
        }
        return Math.Max(rowHeight, maxHeight);
      }
      else
      {
        return Math.Max(rowHeight, myDefaultCellKit.Measure(g, "ABC").Height);
      }
    }
    internal Size MeasureColumnHeader(UniGraphics g, int colIndex)
    {
      return myHeaderCellKit.Measure(g, myColumns[colIndex].Text);
    }

    /// <summary>
    /// Measures widths of all column headers.
    /// </summary>
    /// <returns></returns>
    public int[] MeasureColumnHeaderWidths()
    {
      int count = myColumns.Count;
      int[] res = new int[count];
      // One graphics object is reused for all headers and disposed by the using block.
      using (UniGraphics g = new UniGraphics(this))
      {
        for (int i = 0; i < count; i++)
        {
          res[i] = MeasureColumnHeader(g, i).Width;
        }
      }
      return res;
    }

    internal int MeasureColumn(UniGraphics g, int colIndex)
    {
      int maxWidthRowIndex;
      return MeasureColumn(g, colIndex, out maxWidthRowIndex);
    }

    /// <summary>
    /// Starts from the header width with maxWidthRowIndex -1 (header widest), then takes the widest
    /// cell. For example, header 40 and cells 30, 55, 50 give 55 with index 1.
    /// </summary>
    internal int MeasureColumn(UniGraphics g, int colIndex, out int maxWidthRowIndex)
    {
      int max;
      int j;
      object rowExtId;
      int tmp;
      Size columnHeaderSize;

      columnHeaderSize = MeasureColumnHeader(g, colIndex);
      max = columnHeaderSize.Width;
      maxWidthRowIndex = -1;

      for (j = 0; j < myRows.Count; j++)
      {
        rowExtId = myRows[j].ExtId;

        // RowAtOnce rows are drawn as a whole by the row source, so they take no part in
        // per-column widths.
        if (GetRowDrawStyle(rowExtId) == ERowDrawStyle.RowAtOnce)
        {
          continue;
        }

        tmp = MeasureCell(g, j, colIndex).Width;
        if (max < tmp)
        {
          max = tmp;
          maxWidthRowIndex = j;
        }
      }
      return max;
    }
    /// <summary>
    /// Produces every size needed to lay out the grid in one pass. With excludeEmptyTrailingRows,
    /// rows whose ExtId is null are trimmed from the end only: five rows with the last two null
    /// measure three.
    /// </summary>
    internal void MeasureGrid(UniGraphics g, out int colHeaderGroupsHeight, out int[] colHeaderGroupWidths, out int colHeaderHeight, out int rowHeaderWidth, out int[] rowHeights, out int[] colWidths, bool excludeEmptyTrailingRows)
    {
      int rowCount = myRows.Count;
      if (excludeEmptyTrailingRows)
      {
        while (rowCount > 0 && this.myRows[rowCount - 1].ExtId == null)
        {
          rowCount--;
        }
      }
      int colCount = myColumns.Count;

      colHeaderHeight = 0;
      rowHeaderWidth = 0;

      rowHeights = new int[rowCount];
      colWidths = new int[colCount];

      {// gathering column info
        int i;
        for (i = 0; i < colCount; i++)
        {
          // Each column starts at its header width; the header height is the tallest header.
          Size colHeaderSize = MeasureColumnHeader(g, i);
          colHeaderHeight = Math.Max(colHeaderHeight, colHeaderSize.Height);
          colWidths[i] = colHeaderSize.Width;
        }
      }

      {// row header height
        Size rowHeaderSize = calcRowHeaderSize(g);

        rowHeaderWidth = rowHeaderSize.Width;
        {
          for (int i = 0; i < rowCount; i++)
          {
            // Every row starts at the row header height, which acts as its minimum.
            rowHeights[i] = rowHeaderSize.Height;
          }
        }
      }

      {// row heights and column widthes
        int i, j;
        for (i = 0; i < colCount; i++)
        {
          for (j = 0; j < rowCount; j++)
          {
            // Each cell is measured once and raises both its row's height and its column's width.
            Size cellSize = MeasureCell(g, j, i);
            rowHeights[j] = Math.Max(rowHeights[j], cellSize.Height);
            colWidths[i] = Math.Max(colWidths[i], cellSize.Width);
          }
        }
      }

      colHeaderGroupsHeight = headerVPosition();

      {//--- Column Header Groups ---
        int colHeaderGroupHCount = this.ColumnHeaderGroupCount;
        colHeaderGroupWidths = new int[colHeaderGroupHCount];

        for (int i = 0; i < colHeaderGroupHCount; i++)
        {
          //--- Get the group ---
          GridColumnHeaderGroup colHeaderGroup = this.ColumnHeaderGroups[i];
          colHeaderGroupWidths[i] = 0;
          // A group covers ColumnCount columns starting at FromColumnIndex. Its width is the sum
          // of those column widths plus one vertical grid line per column; for example, columns 40
          // and 60 with 1-pixel lines give 102.
          for (int j = colHeaderGroup.FromColumnIndex; j < colHeaderGroup.FromColumnIndex + colHeaderGroup.ColumnCount; j++)
          {
            colHeaderGroupWidths[i] += colWidths[j];
          }

          //--- Adjust for the vert grid line positions ---
          colHeaderGroupWidths[i] += this.VGridLinesWidth * colHeaderGroup.ColumnCount;
        }
      }//--- Group width calculated ---
    }

    /// <summary>
    /// Wraps the out-parameter overload so callers get one SGridSizeInfo value.
    /// </summary>
    internal SGridSizeInfo MeasureGrid(UniGraphics g, bool excludeEmptyTrailingRows)
    {
      SGridSizeInfo gridWidthsInfo = new SGridSizeInfo();
      MeasureGrid(g,
        out gridWidthsInfo.ColumnHeaderGroupsHeight,
        out gridWidthsInfo.ColumnHeaderGroupWidths,
        out gridWidthsInfo.ColumnHeaderHeight,
        out gridWidthsInfo.RowHeaderWidth,
        out gridWidthsInfo.RowHeights,
        out gridWidthsInfo.ColumnWidths,
        excludeEmptyTrailingRows);
      return gridWidthsInfo;
    }

    /// <summary>
    /// Adds the row header width (if visible), each column's measured width, one grid line between
    /// each pair of adjacent columns, and the vertical scroll bar width when it is shown. For
    /// example, 30 + (50 + 70) + 1 + 17 = 168.
    /// </summary>
    internal int MeasureOptimalGridWidth(UniGraphics g)
    {
      int rowHeaderWidth = (RowHeaderVisible ? myRowHeaderWidth : 0);
      int colCount = myColumns.Count;
      int columnsWidth = 0;
      for (int i = 0; i < colCount; i++)
      {
        columnsWidth += MeasureColumn(g, i);
      }
      int vscrollWidth = myVGridLinesWidth * (colCount - 1);
      int scrollbarWidth = myVScrollBar.Visible ? myVScrollBar.Width : 0;
      return rowHeaderWidth + columnsWidth + vscrollWidth + scrollbarWidth;
    }

    public int OptimalWidth
    {
      // Creates a graphics object on every read and measures every cell, so the cost grows with
      // rows times columns.
      get
      {
        using (UniGraphics g = new UniGraphics(this))
        {
          return MeasureOptimalGridWidth(g);
        }
      }
    }

    /// <summary>
    /// Row -1 is the header. The height is clamped so it never drops below 2; resizeBy is rewritten
    /// to the change actually applied. For example, height 10 and resizeBy -15 give resizeBy -8,
    /// height 2, and a return of false.
    /// </summary>
    internal bool ResizeRowBy(UniGraphics g, int rowIndex, ref int resizeBy)
    {
      bool fits = true;
      if (rowIndex == -1)
      {
        if (HeaderHeight + resizeBy < 2)
        {
          resizeBy = 2 - HeaderHeight;
          fits = false;
        }
        HeaderHeight += resizeBy;
      }
      else
      {
        if (myRows[rowIndex].Height + resizeBy < 2)
        {
          fits = false;
          resizeBy = 2 - myRows[rowIndex].Height;
        }
        myRows[rowIndex].Height += resizeBy;
      }
      return fits;
    }
    internal bool ResizeRowBy(int rowIndex, ref int resizeBy)
    {
      UniGraphics g = new UniGraphics(this);
      bool res = ResizeRowBy(g, rowIndex, ref resizeBy);
      g.Dispose();
      return res;
    }
    /// <summary>
    /// Uses the same clamp to 2 pixels as rows. Under AutoFitColumns the width goes through the
    /// collection's ForceColumnResizedWidth instead of being set directly.
    /// </summary>
    internal bool ResizeColumnBy(UniGraphics g, int colIndex, ref int resizeBy)
    {
      bool fits = true;
      if (myColumns[colIndex].Width + resizeBy < 2)
      {
        resizeBy = 2 - myColumns[colIndex].Width;
        fits = false;
      }
      if (AutoFitColumns)
      {
        myColumns.ForceColumnResizedWidth(colIndex, myColumns[colIndex].Width + resizeBy);
      }
      else
      {
        myColumns[colIndex].Width += resizeBy;
      }
      return fits;
    }
    internal bool ResizeColumnBy(int colIndex, ref int resizeBy)
    {
      UniGraphics g = new UniGraphics(this);
      bool res = ResizeColumnBy(g, colIndex, ref resizeBy);
      g.Dispose();
      return res;
    }

    /// <summary>
    /// For row -1 the header height is taken from column 0's header measurement, so at least one
    /// column must exist.
    /// </summary>
    internal void AutoSizeRow(UniGraphics g, int rowIndex)
    {
      if (rowIndex == -1)
      {
        HeaderHeight = MeasureColumnHeader(g, 0).Height;
      }
      else
      {
        myRows[rowIndex].Height = MeasureRow(g, rowIndex);
      }
    }
    /// <summary>
    /// Checks the index, then measures inside a structure-change bracket with a temporary graphics
    /// object.
    /// </summary>
    public void AutoSizeRow(int rowIndex)
    {
      Param.check(IsRowValid(rowIndex));

      gridStructChangeStart();

      UniGraphics g = new UniGraphics(this);
      AutoSizeRow(g, rowIndex);
      g.Dispose();

      gridStructChangeEnd();
    }
    /// <summary>
    /// Setting zero clears the cached height so the next HeaderHeight read measures it again;
    /// nothing is measured here.
    /// </summary>
    public void AutoSizeHeaderRow()
    {
      gridStructChangeStart();

      HeaderHeight = 0;

      gridStructChangeEnd();
    }

    /// <summary>
    /// Sets the width directly with no structure-change bracket; public callers supply that.
    /// </summary>
    internal void AutoSizeColumn(UniGraphics g, int colIndex)
    {
      myColumns[colIndex].Width = MeasureColumn(g, colIndex);
    }

    public void AutoSizeColumn(int colIndex)
    {
      gridStructChangeStart();

      UniGraphics g = new UniGraphics(this);

      // Under AutoFitColumns the measured width goes through ForceColumnResizedWidth, matching
      // ResizeColumnBy.
      if (AutoFitColumns)
      {
        myColumns.ForceColumnResizedWidth(colIndex, MeasureColumn(g, colIndex));
      }
      else
      {
        AutoSizeColumn(g, colIndex);
      }

      g.Dispose();

      gridStructChangeEnd();
    }

    /// <summary>
    /// Unlike AutoSizeAllColumns(g), this internal overload brackets itself with
    /// gridStructChangeStart/End.
    /// </summary>
    internal void AutoSizeAllRows(UniGraphics g)
    {
      gridStructChangeStart();

      for (int i = 0; i < myRows.Count; i++)
      {
        AutoSizeRow(g, i);
      }

      gridStructChangeEnd();
    }
    internal void QuickAutoSizeAllRows()
    {
      using (UniGraphics g = new UniGraphics(this))
      {
        QuickAutoSizeAllRows(g);
      }
    }
    /// <summary>
    /// A font fitter can supply a row height from the current font ratio and row id without
    /// measuring cells; otherwise the full MeasureRow runs.
    /// </summary>
    private int GetQuickRowHeight(UniGraphics g, float fontResizeRatio, Object extRowId, int rowIndex)
    {
      if (myFontSizeFitter != null)
      {
        return myFontSizeFitter.QuickRowHeight(g, fontResizeRatio, extRowId);
      }
      else
      {
        return MeasureRow(g, rowIndex);
      }
    }
    internal void QuickAutoSizeAllRows(UniGraphics g)
    {
      // Returns early without rows or columns, because the header height below is measured from
      // column 0.
      if (myRows.Count == 0 || myColumns.Count == 0)
        return;

      HeaderHeight = MeasureColumnHeader(g, 0).Height;

      object rowExtId;
      for (int i = 0; i < myRows.Count; i++)
      {
        rowExtId = myRows[i].ExtId;
        // Every row is resized from the current internal font ratio, so this must run after that
        // ratio is set.
        myRows[i].Height = GetQuickRowHeight(g, internalFontResizeRatio, rowExtId, i);
      }
    }

    public void AutoSizeAllRows()
    {
      using (UniGraphics g = new UniGraphics(this))
      {
        AutoSizeAllRows(g);
      }
    }

    /// <summary>
    /// Carries no bracket of its own; the public overload and AutoSizeGrid callers provide it.
    /// </summary>
    internal void AutoSizeAllColumns(UniGraphics g)
    {
      for (int i = 0; i < myColumns.Count; i++)
      {
        AutoSizeColumn(g, i);
      }
    }
    public void AutoSizeAllColumns()
    {
      gridStructChangeStart();

      UniGraphics g = new UniGraphics(this);
      AutoSizeAllColumns(g);
      g.Dispose();

      // After sizing, the stored width percents are refreshed from the new widths;
      // internalAdjustAllColumnWidths later spreads the client width by them through
      // ApplyPercents.
      if (AutoFitColumns)
      {
        myColumns.CalculatePercents();
      }

      gridStructChangeEnd();
    }

    public bool AutoFitColumns
    {
      get
      {
        return myAutoFitColumns;
      }
      set
      {
        // Assigning the current value does nothing; a change also switches the collection's
        // percent tracking and raises a structure change.
        if (value == myAutoFitColumns)
          return;
        myAutoFitColumns = value;
        myColumns.UpdateWidthPercents = value;
        OnGridStructChanged();
      }
    }
    public bool AutoFitFont
    {
      get
      {
        return myAutoFitFont;
      }
      set
      {
        if (value == myAutoFitFont)
          return;
        myAutoFitFont = value;
        // A change raises a structure change.
        OnGridStructChanged();
      }
    }
    public bool ShouldAutoFitColumns
    {
      get
      {
        // True only when auto-fit is on, structure changes are not suspended, the control is
        // Visible, and the columns do not already fill the grid width exactly.
        return AutoFitColumns && !GridStructureSuspended && Visible && !isFitted();
      }
    }
    private bool isFitted()
    {
      // Only exact equality of total width and grid width counts as fitted.
      int totalWidth = calcTotalWidth();
      int ww = calcGridSize().Width;
      return totalWidth == ww;
    }
    private float internalFontResizeRatio
    {
      get
      {
        return myFontResizeRatio;
      }
      set
      {
        // The new ratio is pushed into all four cell kits so they share one scale. No
        // structure-change event is raised here, unlike the public FontResizeRatio.
        myFontResizeRatio = value;

        myHeaderCellKit.FontResizeRatio = value;
        myRowHeaderCellKit.FontResizeRatio = value;
        myDefaultCellKit.FontResizeRatio = value;
        myAltCellKit.FontResizeRatio = value;
      }
    }
    public float FontResizeRatio
    {
      get
      {
        return internalFontResizeRatio;
      }
      set
      {
        // Sets the ratio and raises a structure change.
        internalFontResizeRatio = value;
        OnGridStructChanged();
      }
    }
    /// <summary>
    /// A column's minimum width is its measured content width, header included; the sum covers all
    /// columns.
    /// </summary>
    private void calcMinColumnWidths(out int[] widths, out int sum)
    {
      sum = 0;
      widths = new int[myColumns.Count];
      using (UniGraphics g = new UniGraphics(this))
      {
        for (int i = 0; i < myColumns.Count; i++)
        {
          sum += widths[i] = MeasureColumn(g, i);
        }
      }
    }
    private void calcMinColumnWidths(out int[] widths, out int sum, out int[] maxWidthRowIndices)
    {
      sum = 0;
      widths = new int[myColumns.Count];
      maxWidthRowIndices = new int[myColumns.Count];
      using (UniGraphics g = new UniGraphics(this))
      {
        for (int i = 0; i < myColumns.Count; i++)
        {
          sum += widths[i] = MeasureColumn(g, i, out maxWidthRowIndices[i]);
        }
      }
    }
    /// <summary>
    /// Scales columns from fromColIndex to the end in proportion, so they fill intoWidth minus one
    /// grid line per column in the grid, then adds or removes single pixels in turn to absorb
    /// rounding. For example, widths 10, 10, 10 into a remaining 20 round to 7 each (21), and one
    /// pixel is taken from the first column.
    /// </summary>
    private void internalResizeColumnsIntoWidth(int fromColIndex, int intoWidth)
    {
      // Needs at least two columns from fromColIndex to the end; for example, with three columns
      // and fromColIndex 2 nothing changes.
      int colCount = myColumns.Count - fromColIndex - 1;
      if (colCount <= 0)
      {
        return;
      }

      SColumnPositionInfo columnPositionInfo;
      columnPositionInfo = getColumnPI(fromColIndex);


      int totalGridLinesWidth = myColumns.Count * VGridLinesWidth;
      int remainingWidth = intoWidth - totalGridLinesWidth;

      int i;

      int originalWidth = 0;
      for (i = fromColIndex; i < myColumns.Count; i++)
      {
        originalWidth += myColumns[i].Width;
      }
      double resizeRatio = remainingWidth / (double)originalWidth;

      int summaryWidth = 0;
      for (i = fromColIndex; i < myColumns.Count; i++)
      {
        int width = (int)Math.Round(myColumns[i].Width * resizeRatio);
        myColumns[i].Width = width;
        summaryWidth += width;
      }
      // Adds missing pixels one column at a time, wrapping back to fromColIndex after the last
      // column.
      for (i = fromColIndex; summaryWidth < remainingWidth; )
      {
        myColumns[i].Width++;
        summaryWidth++;
        if (++i >= myColumns.Count)
        {
          i = fromColIndex;
        }
      }
      // Removes extra pixels, continuing from whatever column the loop above stopped at.
      for (; summaryWidth > remainingWidth; )
      {
        myColumns[i].Width--;
        summaryWidth--;
        if (++i >= myColumns.Count)
        {
          i = fromColIndex;
        }
      }
    }
    private void internalResizeAllColumnsIntoWidth(int intoWidth)
    {
      internalResizeColumnsIntoWidth(0, intoWidth);
    }
    /// <summary>
    /// Resets the ratio to 1 so the minimum widths are measured at full font size. Then, for each
    /// column narrower than its content, it asks for the ratio that fits the widest cell and keeps
    /// the smallest, so the result never exceeds 1.
    /// </summary>
    private void internalFitFontResizeRatio()
    {
      internalFontResizeRatio = 1;
      int sumWidth;
      int[] columnWidths;
      int[] columnMaxWidthRowIndices;
      calcMinColumnWidths(out columnWidths, out sumWidth, out columnMaxWidthRowIndices);

      float resizeRatio = 1;

      UniGraphics g = new UniGraphics(this);

      for (int i = 0; i < myColumns.Count; i++)
      {
        int width = myColumns[i].Width;
        if (width < columnWidths[i])
        {
          int rowIndex = columnMaxWidthRowIndices[i];
          // A stored row index of -1 means the header was widest and is handled by the header
          // branch of CalcFitToCellWidthFontRatio.
          float tmpResizeRatio = CalcFitToCellWidthFontRatio(g, rowIndex, i, width);
          resizeRatio = Math.Min(resizeRatio, tmpResizeRatio);
        }
      }
      g.Dispose();

      internalFontResizeRatio = resizeRatio;
    }
    /// <summary>
    /// Under AutoFitColumns, this hides the vertical scroll bar and fits the columns from
    /// fromColIndex into the client width to the right of that column's left edge, then refits or
    /// resets the font ratio.
    /// </summary>
    private void internalAdjustColumnWidths(int fromColIndex)
    {
      if (fromColIndex >= myColumns.Count)
        return;
      if (AutoFitColumns)
      {
        myVScrollBar.Visible = false;

        SColumnPositionInfo columnPositionInfo;
        columnPositionInfo = getColumnPI(fromColIndex);

        int intoWidth = ClientSize.Width - columnPositionInfo.Left;
        internalResizeColumnsIntoWidth(fromColIndex, intoWidth);

        if (AutoFitFont)
        {
          internalFitFontResizeRatio();
        }
        else
        {
          internalFontResizeRatio = 1;
        }
      }
    }
    private void internalAdjustAllColumnWidths()
    {
      // Does nothing with no columns or a zero-width control.
      if (myColumns.Count == 0) return;
      if (Width == 0) return;


      // AdjustScroller runs first so the vertical scroll bar's visibility is settled before its
      // width is subtracted; the horizontal bar is hidden because the columns fill the width.
      AdjustScroller();
      myHScrollBar.Visible = false;

      int clientWidth = ClientSize.Width;

      // Subtracts column 0's left offset, the scroll bar if shown, and one grid line per column.
      // For example, 500 - 40 - 17 - 5 leaves 438 to spread by percents.
      clientWidth -= getColumnPI(0).Left;
      if (myVScrollBar.Visible)
      {
        clientWidth -= myVScrollBar.Width;
      }

      clientWidth -= VGridLinesWidth * myColumns.Count;

      myColumns.ApplyPercents(clientWidth);

      // Row heights, the row header kit and the scrollers are only recomputed when the font ratio
      // actually changed.
      float oldFontResizeRatio = FontResizeRatio;
      if (AutoFitFont)
      {
        internalFitFontResizeRatio();
      }
      else
      {
        internalFontResizeRatio = 1;
      }

      if (oldFontResizeRatio != FontResizeRatio)
      {
        QuickAutoSizeAllRows();
        FitRowHeaderCellKit();
        AdjustScroller();
      }
    }

    /// <summary>
    /// Recomputes the column widths and font ratio, then repaints.
    /// </summary>
    public void FitColumns()
    {
      internalAdjustAllColumnWidths();
      Invalidate();
    }

    internal void AutoSizeGrid(UniGraphics g)
    {
      // Rows are sized before columns, each in its own structure-change bracket.
      AutoSizeAllRows(g);
      AutoSizeAllColumns(g);
    }
    public void AutoSizeGrid()
    {
      gridStructChangeStart();
      UniGraphics g = new UniGraphics(this);
      AutoSizeGrid(g);
      g.Dispose();
      gridStructChangeEnd();
    }

    /// <summary>
    /// Nothing is shown without a context menu source or when it returns null; otherwise the menu
    /// opens at the grid coordinates in posInfo.
    /// </summary>
    private void showContextMenu(SPositionInfo posInfo)
    {
      if (myContextMenuSource == null)
      {
        return;
      }
      ContextMenu ctxMenu = myContextMenuSource.GetContextMenu(posInfo);
      if (ctxMenu == null) return;

      OneTimeContextMenuManager.Show(ctxMenu, this, new Point(posInfo.gridX, posInfo.gridY));
    }
    /// <summary>
    /// Opens the menu at the centre of the selected cell by offsetting the cell origin by half its
    /// width and height.
    /// </summary>
    private void showContextMenu()
    {
      SPositionInfo posInfo = GetCellPositionInfo(SelectedRow, SelectedColumn);
      posInfo.gridX += posInfo.colWidth / 2;
      posInfo.gridY += posInfo.rowHeight / 2;
      showContextMenu(posInfo);
    }

    /// <summary>
    /// Row resizing starts only when enabled, over a row's top or bottom edge in the row header,
    /// and on a valid row.
    /// </summary>
    private bool isRowResizingPos(SPositionInfo posInfo)
    {
      return
        myEnableRowResizing &&
        (posInfo.isRowBottomEdge || posInfo.isRowTopEdge) &&
        posInfo.isOverRowHeader &&
        posInfo.isRowValid;
    }
    /// <summary>
    /// Column resizing also needs the pointer over the header and a valid colIndexToResize, besides
    /// a column edge and the enable flag.
    /// </summary>
    private bool isColResizingPos(SPositionInfo posInfo)
    {
      return
        myEnableColResizing &&
        (posInfo.isColRightEdge || posInfo.isColLeftEdge) &&
        posInfo.isOverHeader &&
        posInfo.isColValid &&
        IsColumnValid(posInfo.colIndexToResize);
    }
    #region Events
    public event GenericGridPositionInfoEventHandler RowHeaderClickEvent;
    /// <summary>
    /// Raises RowHeaderClickEvent only when handlers are attached.
    /// </summary>
    protected virtual void OnRowHeaderClickEvent(GenericGridPositionInfoEventArgs e)
    {
      if (RowHeaderClickEvent != null)
      {
        RowHeaderClickEvent(this, e);
      }
    }
    #endregion
  }
}
