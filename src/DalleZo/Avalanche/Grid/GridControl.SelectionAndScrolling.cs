/*
 * Tracks the grid's current cell and multi-cell selection, moves it in response to navigation
 * commands, scrolls the view, and computes the pixel layout of rows, columns and scroll bars.
 * Navigation helpers compute a target cell and pass it to setSelectedCell or to the resize family.
 * Those update mySelection, bring the affected cell into view, raise the selection events and
 * repaint. The scroll bars' Value fields are the shared scroll state: the vertical Value is the
 * first visible row and the horizontal Value is the first visible scrollable column. Relative
 * positions and the in-rectangle walkers read them. AdjustScroller settles bar visibility before
 * ranges and layout, because the grid area shrinks by the width or height of every visible bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Grid
{
    public partial class GridControl : Control
    {
        #region MultiSelection implementation

        /// <summary>
        /// Normalizes the requested cell and stores it, then scrolls it into view, closes any
        /// in-place editor, repaints and raises the selection-changed event. The early return skips
        /// all of this only when the same cell is chosen again in single-cell mode. With a
        /// multi-selection active, re-selecting the current cell still runs the full update and
        /// repaint.
        /// </summary>
        protected virtual void setSelectedCell(int rowIndex, int colIndex)
        {
            // Read before SelectedCell changes, so the previously selected row can still be
            // repainted after the move.
            int selRowIndex = SelectedRow;

            // Captured before the assignment, so the repaint choice below reflects the selection
            // as it was before the new cell was set.
            bool isMS = mySelection.IsMultiSelection;

            CellPosition newSelectedCell = normalizeCell(new CellPosition(rowIndex, colIndex));

            if (mySelection.SelectedCell.IsEqual(newSelectedCell) &&
                !mySelection.IsMultiSelection)
                return;

            mySelection.SelectedCell = newSelectedCell;
            EnsureVisible(mySelection.SelectedCell.RowIndex, mySelection.SelectedCell.ColumnIndex);
            closeInPlaceEditorIfNeeded(this, true);

            if (isMS)
            {
                // A former multi-cell range can cover many rows and columns, so the whole control
                // is repainted rather than tracking each row.
                InvalidateAll();
            }
            else
            {
                // Single-cell case: only the new row is repainted, plus the old one if it differs.
                // Moving from row 3 to row 4 invalidates rows 4 and 3, while moving within row 3
                // invalidates row 3 alone.
                InvalidateRow(newSelectedCell.RowIndex);
                if (newSelectedCell.RowIndex != selRowIndex)
                    InvalidateRow(selRowIndex);
                // The header row is repainted as well when header highlighting is on, so its
                // highlight follows the new cell.
                if (myHighlightCurrentHeaderCell)
                    InvalidateHeaderRow();
            }

            // Pending invalidations are flushed before the event fires, so handlers run after the
            // repaint has been pushed.
            FlushInvalidations(true);
            fireSelectionChangedEvent();
        }
        /// <summary>
        /// Offsets the current cell by dRow and dCol and clamps each index separately into the grid
        /// before selecting. For example, with 10 rows, row 8 moved down by a page of 5 gives 13,
        /// which is clamped to 9.
        /// </summary>
        private void moveSelectedCell(int dRow, int dCol)
        {
            int newRowIndex = mySelection.SelectedCell.RowIndex + dRow;
            if (newRowIndex < 0) newRowIndex = 0;
            else if (newRowIndex >= Rows.Count) newRowIndex = Rows.Count - 1;
            int newColIndex = mySelection.SelectedCell.ColumnIndex + dCol;
            if (newColIndex < 0) newColIndex = 0;
            else if (newColIndex >= Columns.Count) newColIndex = Columns.Count - 1;
            setSelectedCell(newRowIndex, newColIndex);
        }
        private void moveSelectedCellUp()
        {
            moveSelectedCell(-1, 0);
        }
        private void moveSelectedCellDown()
        {
            moveSelectedCell(1, 0);
        }
        private void moveSelectedCellLeft()
        {
            moveSelectedCell(0, -1);
            // For rows that isFullRowSelect reports as whole-row rows, a left or right move also
            // scrolls the view one column, so the key still shifts the visible content.
            if (isFullRowSelect(mySelection.SelectedCell.RowIndex))
                scrollLeft();
        }
        private void moveSelectedCellRight()
        {
            moveSelectedCell(0, 1);
            if (isFullRowSelect(mySelection.SelectedCell.RowIndex))
                scrollRight();
        }
        private void moveSelectedCellPageUp()
        {
            // A page is the vertical bar's LargeChange, which AdjustVScroller derives from how
            // many rows fit when the grid is scrolled to the end.
            moveSelectedCell(-myVScrollBar.LargeChange, 0);
        }
        private void moveSelectedCellPageDown()
        {
            moveSelectedCell(myVScrollBar.LargeChange, 0);
        }
        private void moveSelectedCellPageLeft()
        {
            // A horizontal page uses the horizontal bar's LargeChange in the same way, and
            // moveSelectedCell clamps the result to the column range.
            moveSelectedCell(0, -myHScrollBar.LargeChange);
        }
        private void moveSelectedCellPageRight()
        {
            moveSelectedCell(0, myHScrollBar.LargeChange);
        }
        private void moveSelectedCellToTop()
        {
            // Jump moves keep the current column or row and pass an edge index directly to
            // setSelectedCell, without the clamping done by moveSelectedCell.
            setSelectedCell(0, mySelection.SelectedCell.ColumnIndex);
        }
        private void moveSelectedCellToBottom()
        {
            setSelectedCell(myRows.Count - 1, mySelection.SelectedCell.ColumnIndex);
        }
        private void moveSelectedCellToLeftEnd()
        {
            setSelectedCell(mySelection.SelectedCell.RowIndex, 0);
        }
        private void moveSelectedCellToRightEnd()
        {
            setSelectedCell(mySelection.SelectedCell.RowIndex, myColumns.Count - 1);
        }
        private void moveSelectedCellToTopLeft()
        {
            setSelectedCell(0, 0);
        }

        /// <summary>
        /// Selects a whole row anchored at the first visible column, but only for a valid row once
        /// the selection is initialized. Otherwise nothing changes. This path repaints the whole
        /// control and does not call fireSelectionChangedEvent or closeInPlaceEditorIfNeeded.
        /// </summary>
        protected void setSelectedRow(int rowIndex)
        {
            if (IsRowValid(rowIndex) && mySelection.IsInitialized)
            {
                CellPosition CellPos = new CellPosition(rowIndex, firstVisibleColumnIndex());
                mySelection.SelectRow(CellPos);
                EnsureVisible(mySelection.EndingCell);
                Invalidate();
            }
        }
        /// <summary>
        /// Column counterpart of setSelectedRow, anchored at the first visible row, with the same
        /// validity and initialization guard.
        /// </summary>
        private void setSelectedColumn(int colIndex)
        {
            if (IsColumnValid(colIndex) && mySelection.IsInitialized)
            {
                CellPosition CellPos = new CellPosition(firstVisibleRowIndex(), colIndex);
                mySelection.SelectColumn(CellPos);
                EnsureVisible(mySelection.EndingCell);
                Invalidate();
            }
        }
        /// <summary>
        /// Extends the selection with a normalized cell through AppendCell, then scrolls the
        /// selection's EndingCell into view rather than the anchor. The whole control is repainted
        /// because the range can span many rows.
        /// </summary>
        protected virtual void addSelectedCell(int rowIndex, int colIndex)
        {
            CellPosition newEndingCell = normalizeCell(new CellPosition(rowIndex, colIndex));
            mySelection.AppendCell(newEndingCell);
            EnsureVisible(mySelection.EndingCell);
            Invalidate();
        }
        /// <summary>
        /// Appends a whole row, anchored at the first visible column like setSelectedRow, then
        /// scrolls the new ending cell into view.
        /// </summary>
        private void addSelectedRow(int rowIndex)
        {
            CellPosition newEndingCell = new CellPosition(rowIndex, firstVisibleColumnIndex());
            mySelection.AppendRow(newEndingCell);
            EnsureVisible(mySelection.EndingCell);
            Invalidate();
        }
        private void addSelectedColumn(int colIndex)
        {
            CellPosition newEndingCell = new CellPosition(firstVisibleRowIndex(), colIndex);
            mySelection.AppendColumn(newEndingCell);
            EnsureVisible(mySelection.EndingCell);
            Invalidate();
        }
        /// <summary>
        /// Passes the row count to the selection, then scrolls its EndingCell into view, raises the
        /// resized event and repaints. Every resize helper below follows this same order, so
        /// handlers always see the selection after it has been resized.
        /// </summary>
        protected virtual void resizeSelectionUp(int numRows)
        {
            mySelection.ResizeUp(numRows);
            EnsureVisible(mySelection.EndingCell);
            fireSelectionResizedEvent();
            Invalidate();
        }
        protected virtual void resizeSelectionDown(int numRows)
        {
            mySelection.ResizeDown(numRows);
            EnsureVisible(mySelection.EndingCell);
            fireSelectionResizedEvent();
            Invalidate();
        }
        private void resizeSelectionLeft(int numCols)
        {
            mySelection.ResizeLeft(numCols);
            EnsureVisible(mySelection.EndingCell);
            fireSelectionResizedEvent();
            Invalidate();
        }
        private void resizeSelectionRight(int numCols)
        {
            mySelection.ResizeRight(numCols);
            EnsureVisible(mySelection.EndingCell);
            fireSelectionResizedEvent();
            Invalidate();
        }

        /// <summary>
        /// Resizes to a row or column index given directly, as opposed to the relative counts used
        /// above.
        /// </summary>
        private void resizeSelectionToRow(int rowIndex)
        {
            mySelection.ResizeToRow(rowIndex);
            EnsureVisible(mySelection.EndingCell);
            fireSelectionResizedEvent();
            Invalidate();
        }
        private void resizeSelectionToColumn(int colIndex)
        {
            mySelection.ResizeToColumn(colIndex);
            EnsureVisible(mySelection.EndingCell);
            fireSelectionResizedEvent();
            Invalidate();
        }
        protected virtual void resizeSelectionToCell(CellPosition cellPosition)
        {
            mySelection.ResizeToCell(cellPosition);
            EnsureVisible(mySelection.EndingCell);
            fireSelectionResizedEvent();
            Invalidate();
        }

        /// <summary>
        /// Returns false for an invalid row or when there is no row source. A row source without a
        /// cell source makes every valid row a full-row row. With both sources, the mixed source's
        /// draw style for the row's ExtId decides, and RowAtOnce means true. With a cell source but
        /// no mixed source, the result is false.
        /// </summary>
        private bool isFullRowSelect(int rowIndex)
        {
            if (!IsRowValid(rowIndex))
                return false;
            if (myRowSource == null)
                return false;
            if (myCellSource == null)
                return true;
            if (myMixedSource != null)
            {
                GridRowHeader rowHdr = myRows[rowIndex];
                return myMixedSource.GetRowDrawStyle(rowHdr.ExtId) == ERowDrawStyle.RowAtOnce;
            }
            return false;
        }
        /// <summary>
        /// Single-step resizes use a count of 1.
        /// </summary>
        private void resizeSelectionUp()
        {
            resizeSelectionUp(1);
        }
        private void resizeSelectionDown()
        {
            resizeSelectionDown(1);
        }
        private void resizeSelectionLeft()
        {
            resizeSelectionLeft(1);
        }
        private void resizeSelectionRight()
        {
            resizeSelectionRight(1);
        }
        /// <summary>
        /// Page resizes use the same LargeChange values as page moves.
        /// </summary>
        private void resizeSelectionPageUp()
        {
            resizeSelectionUp(myVScrollBar.LargeChange);
        }
        private void resizeSelectionPageDown()
        {
            resizeSelectionDown(myVScrollBar.LargeChange);
        }
        private void resizeSelectionPageLeft()
        {
            resizeSelectionLeft(myHScrollBar.LargeChange);
        }
        private void resizeSelectionPageRight()
        {
            resizeSelectionRight(myHScrollBar.LargeChange);
        }
        /// <summary>
        /// Edge resizes target a cell in the selected cell's column or row. With the selected cell
        /// at (7, 2), resize-to-top extends the selection to (0, 2).
        /// </summary>
        private void resizeSelectionToTop()
        {
            resizeSelectionToCell(new CellPosition(0, mySelection.SelectedCell.ColumnIndex));
        }
        private void resizeSelectionToBottom()
        {
            resizeSelectionToCell(new CellPosition(myRows.Count - 1, mySelection.SelectedCell.ColumnIndex));
        }
        private void resizeSelectionToLeftEnd()
        {
            resizeSelectionToCell(new CellPosition(mySelection.SelectedCell.RowIndex, 0));
        }
        private void resizeSelectionToRightEnd()
        {
            resizeSelectionToCell(new CellPosition(mySelection.SelectedCell.RowIndex, myColumns.Count - 1));
        }
        private void resizeSelectionToTopLeft()
        {
            resizeSelectionToCell(new CellPosition(0, 0));
        }

        #endregion

        #region Scrolling

        /// <summary>
        /// Steps back one column only while the view is scrolled past the first scrollable column.
        /// AdjustHScroller sets the bar's Minimum to that index, so the guard keeps Value inside
        /// the bar's range.
        /// </summary>
        private void scrollLeft()
        {
            if (firstVisibleScrollableColumnIndex() > firstScrollableColumnIndex())
            {
                myHScrollBar.Value = myHScrollBar.Value - 1;
            }
        }
        /// <summary>
        /// Advances one column only while the last column is not fully visible, so scrolling stops
        /// once the final column fits.
        /// </summary>
        private void scrollRight()
        {
            if (lastFullyVisibleColumnIndex() < myColumns.Count - 1)
            {
                myHScrollBar.Value = myHScrollBar.Value + 1;
            }
        }
        private void scrollUp()
        {
            if (firstVisibleRowIndex() > 0)
                myVScrollBar.Value = myVScrollBar.Value - 1;
        }

        /// <summary>
        /// Moves up by cnt rows, with the result clamped at 0, so a count larger than the current
        /// Value lands on the first row.
        /// </summary>
        private void scrollUp(int cnt)
        {
            if (firstVisibleRowIndex() > 0)
                myVScrollBar.Value = Math.Max(0, myVScrollBar.Value - cnt);
        }

        private void scrollDown()
        {
            if (lastFullyVisibleRowIndex() < myRows.Count - 1)
                myVScrollBar.Value = myVScrollBar.Value + 1;
        }
        /// <summary>
        /// Moves down by cnt rows while the last row is not yet fully visible, and the new Value is
        /// capped at the last row index.
        /// </summary>
        private void scrollDown(int cnt)
        {
            if (lastFullyVisibleRowIndex() < myRows.Count - 1)
                myVScrollBar.Value = Math.Min(myRows.Count - 1, myVScrollBar.Value + cnt);
        }

        /// <summary>
        /// The public scroll methods wrap the private single-step versions one to one.
        /// </summary>
        public void ScrollUp()
        {
            scrollUp();
        }

        public void ScrollDown()
        {
            scrollDown();
        }

        public void ScrollLeft()
        {
            scrollLeft();
        }

        public void ScrollRight()
        {
            scrollRight();
        }

        #endregion

        #region Grid sizes calculation

        public int NonScrollableColumnCount
        {
            get { return myNonScrollableColumnCount; }
            // Columns before this count stay fixed while the rest scroll horizontally. Every
            // assignment triggers OnGridStructChanged, even when the value is unchanged.
            set
            {
                myNonScrollableColumnCount = value;
                OnGridStructChanged();
            }
        }
        public bool HideScrollbars
        {
            get { return myHideScrollbars; }
            set
            {
                // An unchanged value returns before OnGridStructChanged, so no structural update
                // runs.
                if (myHideScrollbars == value) return;
                myHideScrollbars = value;
                OnGridStructChanged();
            }
        }
        /// <summary>
        /// Scrolling shifts every cell's on-screen position, so the in-place editor is moved to
        /// follow its cell and the whole control is repainted.
        /// </summary>
        protected void OnHScrollBarValueChanged(object sender, EventArgs e)
        {
            MoveInPlaceEditor();
            InvalidateAll();
        }

        protected void OnVScrollBarValueChanged(object sender, EventArgs e)
        {
            MoveInPlaceEditor();
            InvalidateAll();
        }

        /// <summary>
        /// Creates both bars and the corner button, hooks the ValueChanged handlers and parents all
        /// three to the grid. The geometry methods in this file read the bars, so this must run
        /// before any of them are called.
        /// </summary>
        private void initScrollBars()
        {
            myHScrollBar = new HScrollBarWoutFontHandleLeak();
            myHScrollBar.ValueChanged += new EventHandler(OnHScrollBarValueChanged);
            myVScrollBar = new VScrollBarWoutFontHandleLeak();
            myVScrollBar.ValueChanged += new EventHandler(OnVScrollBarValueChanged);
            myCornerButton = new Button();
            // The corner button only fills the square between the two bars, as placed by
            // AlignControls, so it takes no input.
            myCornerButton.Enabled = false;
            myHScrollBar.Parent = this;
            myVScrollBar.Parent = this;
            myCornerButton.Parent = this;
        }

        /// <summary>
        /// The handlers are detached before each bar is disposed, so disposal cannot trigger a
        /// repaint through them.
        /// </summary>
        private void deinitScrollBars()
        {
            myHScrollBar.ValueChanged -= new EventHandler(OnHScrollBarValueChanged);
            myHScrollBar.Dispose();
            myVScrollBar.ValueChanged -= new EventHandler(OnVScrollBarValueChanged);
            myVScrollBar.Dispose();
        }

        /// <summary>
        /// Sets the range from the first scrollable column to the last column. LargeChange is the
        /// number of columns from the one firstFullyVisibleColumnIndexFor returns for the last
        /// column through the end. For example, with 20 columns and a result of 14, LargeChange is
        /// 20 - 14 = 6. An empty grid keeps LargeChange at 1.
        /// </summary>
        private void AdjustHScroller()
        {
            myHScrollBar.Minimum = firstScrollableColumnIndex();
            myHScrollBar.Maximum = Math.Max(0, myColumns.Count - 1);
            if (myColumns.Count == 0)
                myHScrollBar.LargeChange = 1;
            else
                myHScrollBar.LargeChange = Math.Max(1, myColumns.Count - firstFullyVisibleColumnIndexFor(myColumns.Count - 1));
            // A WinForms scroll bar reaches at most Maximum - LargeChange + 1 through user input,
            // so Value is clamped there after columns shrink or resize. With Maximum 19 and
            // LargeChange 6, Value is capped at 14.
            if (myHScrollBar.Value > myHScrollBar.Maximum - myHScrollBar.LargeChange + 1)
                myHScrollBar.Value = myHScrollBar.Maximum - myHScrollBar.LargeChange + 1;
        }

        /// <summary>
        /// Row counterpart of AdjustHScroller. Minimum is 0 because rows have no fixed part, and
        /// the same Value clamp keeps the last page full.
        /// </summary>
        private void AdjustVScroller()
        {
            myVScrollBar.Minimum = 0;
            myVScrollBar.Maximum = Math.Max(0, myRows.Count - 1);
            if (myRows.Count == 0)
                myVScrollBar.LargeChange = 1;
            else
                myVScrollBar.LargeChange = Math.Max(1, myRows.Count - firstFullyVisibleRowIndexFor(myRows.Count - 1));
            if (myVScrollBar.Value > myVScrollBar.Maximum - myVScrollBar.LargeChange + 1)
                myVScrollBar.Value = myVScrollBar.Maximum - myVScrollBar.LargeChange + 1;
        }

        /// <summary>
        /// Visibility comes first because calcGridSize, which AlignControls uses, subtracts only
        /// the bars that are visible. The editor is moved last, after the ranges and layout are
        /// final.
        /// </summary>
        private void AdjustScroller()
        {
            setScrollBarsVisibility();
            AdjustHScroller();
            AdjustVScroller();
            AlignControls();
            MoveInPlaceEditor();
        }

        /// <summary>
        /// Compares the full content size with the client size. When only one bar is needed, the
        /// other is rechecked against the client area reduced by the first bar, since showing one
        /// bar takes space from the other direction. For example, with client 400x300, content
        /// 500x290 and a 17-pixel horizontal bar, both bars show, because 290 &gt; 283.
        /// </summary>
        protected virtual void setScrollBarsVisibility()
        {
            Size totalSize = calcTotalSize();
            int hscrollHeight = myHScrollBar.Height;
            int vscrollWidth = myVScrollBar.Width;
            bool isHSBarNeeded = totalSize.Width > ClientSize.Width;
            bool isVSBarNeeded = totalSize.Height > ClientSize.Height;

            // HideScrollbars overrides every other rule and hides both bars.
            if (myHideScrollbars)
            {
                myHScrollBar.Visible = false;
                myVScrollBar.Visible = false;
            }
            else if (isHSBarNeeded && isVSBarNeeded)
            {
                myHScrollBar.Visible = true;
                myVScrollBar.Visible = true;
            }
            else if (!isHSBarNeeded && !isVSBarNeeded)
            {
                myHScrollBar.Visible = false;
                myVScrollBar.Visible = false;
            }
            else if (isHSBarNeeded)
            {
                myHScrollBar.Visible = true;
                myVScrollBar.Visible = totalSize.Height > ClientSize.Height - hscrollHeight;
            }
            else
            {
                myVScrollBar.Visible = true;
                myHScrollBar.Visible = totalSize.Width > ClientSize.Width - vscrollWidth;
            }

            // AutoFitColumns is applied last and hides the horizontal bar whatever the width
            // comparison gave.
            if (AutoFitColumns && myHScrollBar.Visible)
                myHScrollBar.Visible = false;

            // The corner square exists only when both bars are shown.
            myCornerButton.Visible = myHScrollBar.Visible && myVScrollBar.Visible;
        }

        /// <summary>
        /// The client rectangle minus the strips taken by visible bars. Its origin stays at the
        /// client's top-left.
        /// </summary>
        public Rectangle GetGridRectangle()
        {
            Rectangle gridRect = ClientRectangle;
            if (myVScrollBar.Visible)
                gridRect.Width -= myVScrollBar.Width;
            if (myHScrollBar.Visible)
                gridRect.Height -= myHScrollBar.Height;
            return gridRect;
        }

        /// <summary>
        /// Bounding box from the first to the last column and row that at least partly overlap the
        /// grid area. Cells cut off at the right or bottom can make it extend past the grid
        /// rectangle. It is Rectangle.Empty if any of the four walks finds nothing, such as when
        /// there are no rows.
        /// </summary>
        public Rectangle GetVisibleCellsRectangle()
        {
            Rectangle gridRect = GetGridRectangle();
            SColumnPositionInfo cpInfo1, cpInfo2;
            SRowPositionInfo rpInfo1, rpInfo2;
            bool ok1 = getFirstInRectColumnPI(out cpInfo1, gridRect);
            bool ok2 = getLastInRectColumnPI(out cpInfo2, gridRect);
            bool ok3 = getFirstInRectRowPI(out rpInfo1, gridRect);
            bool ok4 = getLastInRectRowPI(out rpInfo2, gridRect);
            if (!ok1 || !ok2 || !ok3 || !ok4)
                return Rectangle.Empty;
            Point p1 = new Point(cpInfo1.Left, rpInfo1.Top);
            Point p2 = new Point(cpInfo2.Right, rpInfo2.Bottom);
            Size s = new Size(p2.X - p1.X, p2.Y - p1.Y);
            return new Rectangle(p1, s);
        }
        /// <summary>
        /// Same as GetVisibleCellsRectangle, but only columns and rows lying wholly inside the grid
        /// area count. It is empty if none does.
        /// </summary>
        public Rectangle GetFullyVisibleCellsRectangle()
        {
            Rectangle gridRect = GetGridRectangle();
            SColumnPositionInfo cpInfo1, cpInfo2;
            SRowPositionInfo rpInfo1, rpInfo2;
            bool ok1 = getFirstFullyInRectColumnPI(out cpInfo1, gridRect);
            bool ok2 = getLastFullyInRectColumnPI(out cpInfo2, gridRect);
            bool ok3 = getFirstFullyInRectRowPI(out rpInfo1, gridRect);
            bool ok4 = getLastFullyInRectRowPI(out rpInfo2, gridRect);
            if (!ok1 || !ok2 || !ok3 || !ok4)
                return Rectangle.Empty;
            Point p1 = new Point(cpInfo1.Left, rpInfo1.Top);
            Point p2 = new Point(cpInfo2.Right, rpInfo2.Bottom);
            Size s = new Size(p2.X - p1.X, p2.Y - p1.Y);
            return new Rectangle(p1, s);
        }

        /// <summary>
        /// Size-only form of GetGridRectangle, used by the layout helpers.
        /// </summary>
        private Size calcGridSize()
        {
            Size gridSize = ClientSize;
            if (myVScrollBar.Visible)
                gridSize.Width = gridSize.Width - myVScrollBar.Width;
            if (myHScrollBar.Visible)
                gridSize.Height = gridSize.Height - myHScrollBar.Height;
            return gridSize;
        }
        /// <summary>
        /// The part of inRect lying beyond both the grid's right edge and its bottom edge. For a
        /// 400x300 client with 17-pixel bars, the grid is 383x283 and this gives (383, 283, 17,
        /// 17). If either bar is hidden, that overhang is 0 and a zero-size rectangle results.
        /// </summary>
        private Rectangle GetHangingGridRect(Rectangle inRect)
        {
            Size gridSize = calcGridSize();
            Point p = new Point(gridSize.Width, gridSize.Height);
            int newWidth = inRect.Right - gridSize.Width;
            int newHeight = inRect.Bottom - gridSize.Height;
            if (newWidth <= 0 || newHeight <= 0)
                return new Rectangle(0, 0, 0, 0);
            else
                return new Rectangle(p, new Size(newWidth, newHeight));
        }
        /// <summary>
        /// The horizontal bar runs along the grid's bottom for the grid's width, the vertical bar
        /// along its right side for the grid's height, and the corner button fills the square left
        /// between them. Each bar keeps its own thickness.
        /// </summary>
        private void AlignControls()
        {
            Size gridSize = calcGridSize();
            myHScrollBar.Bounds = new Rectangle(new Point(0, gridSize.Height),
              new Size(gridSize.Width, myHScrollBar.Height));
            myVScrollBar.Bounds = new Rectangle(new Point(gridSize.Width, 0),
              new Size(myVScrollBar.Width, gridSize.Height));
            myCornerButton.Bounds = GetHangingGridRect(ClientRectangle);
        }
        /// <summary>
        /// With column header groups, the column header row starts HeaderHeight pixels down,
        /// leaving a band of that height above it. Otherwise it starts at the top.
        /// </summary>
        private int headerVPosition()
        {
            if (HasColumnHeaderGroups)
                return HeaderHeight;
            else
                return 0;
        }
        private int firstVisibleRowIndex()
        {
            return myVScrollBar.Value;
        }
        /// <summary>
        /// Data rows start below the header row. With HeaderHeight 20 that is y = 20, or 40 when
        /// header groups are present.
        /// </summary>
        private int firstVisibleRowPosition()
        {
            return headerVPosition() + HeaderHeight;
        }
        /// <summary>
        /// The x where column 0 starts: after the row header when it is shown, otherwise after one
        /// vertical grid line.
        /// </summary>
        private int firstVisibleColumnPosition()
        {
            if (RowHeaderVisible)
                return myRowHeaderWidth;
            else
                return myVGridLinesWidth;
        }
        /// <summary>
        /// Without fixed columns, the first visible column is the scroll position. With fixed
        /// columns, column 0 always stays on screen.
        /// </summary>
        private int firstVisibleColumnIndex()
        {
            if (firstScrollableColumnIndex() == 0)
                return firstVisibleScrollableColumnIndex();
            else
                return 0;
        }
        private int firstScrollableColumnIndex()
        {
            return myNonScrollableColumnCount;
        }
        private int firstVisibleScrollableColumnIndex()
        {
            return myHScrollBar.Value;
        }
        /// <summary>
        /// The unscrolled x of the first scrollable column. Scrollable columns are drawn from here
        /// on, whatever the scroll position.
        /// </summary>
        private int firstScrollableColumnPosition()
        {
            return absColumnPosition(firstScrollableColumnIndex());
        }
        /// <summary>
        /// Unscrolled y of a row: the data start plus each earlier row's height and one grid line.
        /// With start 20, rows 18 high and 1-pixel lines, row 3 is at 20 + 3 × 19 = 77. Passing
        /// Count gives the total height.
        /// </summary>
        private int absRowPosition(int rowIndex)
        {
            int position = firstVisibleRowPosition();
            for (int i = 0; i < rowIndex; i++)
                position += myRows[i].Height + myHGridLinesWidth;
            return position;
        }
        /// <summary>
        /// Unscrolled x of a column, built the same way from column widths and vertical grid lines,
        /// starting after the row header.
        /// </summary>
        private int absColumnPosition(int colIndex)
        {
            int position = firstVisibleColumnPosition();
            for (int i = 0; i < colIndex; i++)
                position += myColumns[i].Width + myVGridLinesWidth;
            return position;
        }
        /// <summary>
        /// Signed pixel distance between two row starts. Reversed arguments give the negated
        /// distance, so the loop always runs upward over rows from the lower index to the higher.
        /// </summary>
        private int absRowPositionDist(int fromRowIndex, int toRowIndex)
        {
            if (fromRowIndex > toRowIndex)
                return -absRowPositionDist(toRowIndex, fromRowIndex);
            int position = 0;
            for (int i = fromRowIndex; i < toRowIndex; i++)
                position += myRows[i].Height + myHGridLinesWidth;
            return position;
        }
        /// <summary>
        /// Column counterpart of absRowPositionDist, with the same sign rule and one vertical grid
        /// line added per column.
        /// </summary>
        private int absColumnPositionDist(int fromColIndex, int toColIndex)
        {
            if (fromColIndex > toColIndex)
                return -absColumnPositionDist(toColIndex, fromColIndex);
            int position = 0;
            for (int i = fromColIndex; i < toColIndex; i++)
                position += myColumns[i].Width + myVGridLinesWidth;
            return position;
        }
        /// <summary>
        /// On-screen y of a row. Rows scrolled off the top get the negative distance down to the
        /// first visible row, measured from 0 rather than from the header. With Value 5, row 3 gets
        /// -(h3 + h4 + 2 lines). Visible rows start at the data start.
        /// </summary>
        private int relRowPosition(int rowIndex)
        {
            if (rowIndex < myVScrollBar.Value)
                return -absRowPositionDist(rowIndex, myVScrollBar.Value);
            else
                return firstVisibleRowPosition() + absRowPositionDist(myVScrollBar.Value, rowIndex);
        }
        /// <summary>
        /// On-screen x of a column. Fixed columns keep their unscrolled x, and columns scrolled off
        /// to the left are negative. Later columns are laid out from the first scrollable column's
        /// x. With a 30-pixel row header, two fixed 50-pixel columns and 1-pixel lines, that x is
        /// 132, and with Value 5, column 7 sits at 132 + w5 + w6 + 2.
        /// </summary>
        private int relColumnPosition(int colIndex)
        {
            if (colIndex < firstScrollableColumnIndex())
                return absColumnPosition(colIndex);
            int firstVisibleScrollableIndex = firstVisibleScrollableColumnIndex();
            if (colIndex < firstVisibleScrollableIndex)
                return -absColumnPositionDist(colIndex, firstVisibleScrollableIndex);
            else
                return firstScrollableColumnPosition() + absColumnPositionDist(firstVisibleScrollableIndex, colIndex);
        }
        /// <summary>
        /// Full unscrolled content extent, header offsets included. setScrollBarsVisibility
        /// compares these totals with the client size.
        /// </summary>
        private int calcTotalWidth()
        {
            return absColumnPosition(myColumns.Count);
        }
        private int calcTotalHeight()
        {
            return absRowPosition(myRows.Count);
        }
        protected Size calcTotalSize()
        {
            return new Size(calcTotalWidth(), calcTotalHeight());
        }

        /// <summary>
        /// Screen x just past the last column, so the content extent from the current scroll
        /// position.
        /// </summary>
        private int calcPositiveWidth()
        {
            return relColumnPosition(myColumns.Count);
        }
        private int calcPositiveHeight()
        {
            return relRowPosition(myRows.Count);
        }
        private Size calcPositiveSize()
        {
            return new Size(calcPositiveWidth(), calcPositiveHeight());
        }

        /// <summary>
        /// Width of the scrollable columns scrolled out to the left, from the first scrollable
        /// column up to the scroll position.
        /// </summary>
        private int calcNegativeWidth()
        {
            int firstScrollableIndex = firstScrollableColumnIndex();
            int firstVisibleIndex = myHScrollBar.Value;
            return absColumnPositionDist(firstScrollableIndex, firstVisibleIndex);
        }
        /// <summary>
        /// Height of the rows scrolled out above, from row 0 up to the first visible row.
        /// </summary>
        private int calcNegativeHeight()
        {
            return absRowPositionDist(0, myVScrollBar.Value);
        }
        private Size calcNegativeSize()
        {
            return new Size(calcNegativeWidth(), calcNegativeHeight());
        }
        /// <summary>
        /// Right edge of the last column that overlaps the grid area, or 0 when no column does.
        /// </summary>
        private int calcVisibleWidth()
        {
            SColumnPositionInfo cpInfo;
            Rectangle visibleGridRect = new Rectangle(new Point(0, 0), calcGridSize());
            bool ok = getLastInRectColumnPI(out cpInfo, visibleGridRect);
            if (!ok)
                return 0;
            return Math.Min(cpInfo.Right, visibleGridRect.Right);   // declared for full row select
        }
        /// <summary>
        /// Bottom edge of the last row that overlaps the grid area, or 0 when no row does.
        /// </summary>
        private int calcVisibleHeight()
        {
            SRowPositionInfo rpInfo;
            Rectangle visibleGridRect = new Rectangle(new Point(0, 0), calcGridSize());
            bool ok = getLastInRectRowPI(out rpInfo, visibleGridRect);
            if (!ok)
                return 0;
            return Math.Min(rpInfo.Bottom, visibleGridRect.Bottom);     // declared for full row select
        }
        private Size calcVisibleSize()
        {
            return new Size(calcVisibleWidth(), calcVisibleHeight());
        }
        /// <summary>
        /// The row header is treated as a pseudo-column with index -1 at x 0. It has width 0 and
        /// the method returns false when the header is hidden.
        /// </summary>
        private bool getRowHeaderColumnPositionInfo(out SColumnPositionInfo cpInfo)
        {
            cpInfo.Index = -1;
            cpInfo.Position = 0;
            cpInfo.Width = RowHeaderVisible ? myRowHeaderWidth : 0;
            return RowHeaderVisible;
        }
        private SColumnPositionInfo getRowHeaderColumnPositionInfo()
        {
            SColumnPositionInfo cpInfo;
            getRowHeaderColumnPositionInfo(out cpInfo);
            return cpInfo;
        }
        /// <summary>
        /// Returns false with a default struct for positions isColumnPositionValid rejects. A
        /// position it accepts that is not an actual column gets width 0.
        /// </summary>
        private bool getColumnPI(int colIndex, out SColumnPositionInfo cpInfo)
        {
            if (!isColumnPositionValid(colIndex))
            {
                cpInfo = new SColumnPositionInfo();
                return false;
            }
            cpInfo.Index = colIndex;
            cpInfo.Position = relColumnPosition(colIndex);
            if (IsColumnValid(colIndex))
                cpInfo.Width = myColumns[colIndex].Width;
            else
                cpInfo.Width = 0;
            return true;
        }

        private SColumnPositionInfo getColumnPI(int colIndex)
        {
            SColumnPositionInfo cpInfo;
            getColumnPI(colIndex, out cpInfo);
            return cpInfo;
        }

        private bool getFirstColumnPI(out SColumnPositionInfo cpInfo)
        {
            return getColumnPI(0, out cpInfo);
        }
        /// <summary>
        /// Starting point for column walks: column 0 when fixed columns exist, otherwise the first
        /// visible scrollable column.
        /// </summary>
        private bool getFirstPositiveColumnPI(out SColumnPositionInfo cpInfo)
        {
            int newIndex;
            if (firstScrollableColumnIndex() > 0)
                newIndex = 0;
            else
                newIndex = myHScrollBar.Value;
            return getColumnPI(newIndex, out cpInfo);
        }
        /// <summary>
        /// Advances the position by the current column's width plus one grid line, then the index.
        /// Stepping past the last fixed column jumps to the scroll position, so scrolled-off
        /// columns are skipped and the on-screen x stays continuous. With two fixed columns and
        /// Value 5, column 1 is followed by column 5. cpInfo is only updated on success.
        /// </summary>
        private bool getNextColumnPI(ref SColumnPositionInfo cpInfo)
        {
            SColumnPositionInfo tempCpInfo = new SColumnPositionInfo();
            tempCpInfo = cpInfo;
            tempCpInfo.Position = tempCpInfo.Position + absColumnPositionDist(tempCpInfo.Index, tempCpInfo.Index + 1);
            tempCpInfo.Index = tempCpInfo.Index + 1;
            if (tempCpInfo.Index == myColumns.Count)
                return false;
            if (tempCpInfo.Index == firstScrollableColumnIndex())
                tempCpInfo.Index = myHScrollBar.Value;
            tempCpInfo.Width = myColumns[tempCpInfo.Index].Width;

            cpInfo = tempCpInfo;
            return true;
        }
        /// <summary>
        /// Steps back one column. An index that falls before the first visible scrollable column
        /// jumps to the last fixed column, and the walk fails when there is none. cpInfo is only
        /// updated on success.
        /// </summary>
        private bool getPrevColumnPI(ref SColumnPositionInfo cpInfo)
        {
            SColumnPositionInfo tempCpInfo = new SColumnPositionInfo();
            tempCpInfo = cpInfo;
            if ((--tempCpInfo.Index) < 0)
                return false;
            tempCpInfo.Position = tempCpInfo.Position - absColumnPositionDist(tempCpInfo.Index, tempCpInfo.Index + 1);
            if (tempCpInfo.Index < firstVisibleScrollableColumnIndex())
                if ((tempCpInfo.Index = firstScrollableColumnIndex() - 1) < 0)
                    return false;
            tempCpInfo.Width = myColumns[tempCpInfo.Index].Width;

            cpInfo = tempCpInfo;
            return true;
        }
        /// <summary>
        /// Walks forward from the first visible column, skipping those whose right edge lies left
        /// of the clip. It fails if it runs out of columns.
        /// </summary>
        private bool getFirstInRectColumnPI(out SColumnPositionInfo cpInfo, Rectangle clipRect)
        {
            if (!getFirstPositiveColumnPI(out cpInfo))
                return false;
            while (cpInfo.Right < clipRect.Left)
                if (!getNextColumnPI(ref cpInfo))
                    return false;
            return true;
        }
        /// <summary>
        /// Accepts the next column only if its left edge is at or before the clip's right edge, so
        /// a walk ends at the first column wholly past the clip.
        /// </summary>
        private bool getNextInRectColumnPI(ref SColumnPositionInfo cpInfo, Rectangle clipRect)
        {
            SColumnPositionInfo tempCpInfo = new SColumnPositionInfo();
            tempCpInfo = cpInfo;
            if (!getNextColumnPI(ref tempCpInfo))
                return false;
            bool insideRect = (tempCpInfo.Left <= clipRect.Right);
            if (insideRect)
                cpInfo = tempCpInfo;
            return insideRect;
        }
        /// <summary>
        /// If the first overlapping column is cut off on the left, the next one is used instead.
        /// Success also requires that column's right edge to fit inside the clip.
        /// </summary>
        private bool getFirstFullyInRectColumnPI(out SColumnPositionInfo cpInfo, Rectangle clipRect)
        {
            if (!getFirstInRectColumnPI(out cpInfo, clipRect))
                return false;
            if (cpInfo.Left < clipRect.Left)
                if (!getNextInRectColumnPI(ref cpInfo, clipRect))
                    return false;
            return (cpInfo.Right <= clipRect.Right);
        }
        private bool getNextFullyInRectColumnPI(ref SColumnPositionInfo cpInfo, Rectangle clipRect)
        {
            SColumnPositionInfo tempCpInfo = new SColumnPositionInfo();
            tempCpInfo = cpInfo;
            if (!getNextInRectColumnPI(ref tempCpInfo, clipRect))
                return false;
            bool insideRect = (tempCpInfo.Right <= clipRect.Right);
            if (insideRect)
                cpInfo = tempCpInfo;
            return insideRect;
        }
        /// <summary>
        /// Walks every overlapping column and keeps the last one. It returns whether at least one
        /// column was found.
        /// </summary>
        private bool getLastInRectColumnPI(out SColumnPositionInfo cpInfo, Rectangle clipRect)
        {
            bool ok = false;
            for (bool ok2 = getFirstInRectColumnPI(out cpInfo, clipRect);
              ok2; ok2 = getNextInRectColumnPI(ref cpInfo, clipRect))
                ok = true;
            return ok;
        }
        /// <summary>
        /// Same walk as getLastInRectColumnPI, restricted to columns lying wholly inside the clip.
        /// </summary>
        private bool getLastFullyInRectColumnPI(out SColumnPositionInfo cpInfo, Rectangle clipRect)
        {
            bool ok = false;
            for (bool ok2 = getFirstFullyInRectColumnPI(out cpInfo, clipRect);
              ok2; ok2 = getNextFullyInRectColumnPI(ref cpInfo, clipRect))
                ok = true;
            return ok;
        }
        /// <summary>
        /// The header row is a pseudo-row with index -1 at headerVPosition and height HeaderHeight.
        /// It always succeeds.
        /// </summary>
        private bool getHeaderPI(out SRowPositionInfo rpInfo)
        {
            rpInfo.Index = -1;
            rpInfo.Position = headerVPosition();
            rpInfo.Height = HeaderHeight;
            return true;
        }
        private SRowPositionInfo getHeaderPI()
        {
            SRowPositionInfo rpInfo;
            getHeaderPI(out rpInfo);
            return rpInfo;
        }
        /// <summary>
        /// Rows are bounds-checked directly against the row count. Out-of-range indices return
        /// false with a default struct.
        /// </summary>
        private bool getRowPI(int rowIndex, out SRowPositionInfo rpInfo)
        {
            if (rowIndex < 0 || rowIndex >= myRows.Count)
            {
                rpInfo = new SRowPositionInfo();
                return false;
            }
            rpInfo.Index = rowIndex;
            rpInfo.Position = relRowPosition(rowIndex);
            rpInfo.Height = myRows[rowIndex].Height;
            return true;
        }

        private SRowPositionInfo getRowPI(int rowIndex)
        {
            SRowPositionInfo rpInfo;
            getRowPI(rowIndex, out rpInfo);
            return rpInfo;
        }
        private bool getFirstRowPI(out SRowPositionInfo rpInfo)
        {
            return getRowPI(0, out rpInfo);
        }
        /// <summary>
        /// Row walks start at the first visible row, since rows have no fixed part.
        /// </summary>
        private bool getFirstPositiveRowPI(out SRowPositionInfo rpInfo)
        {
            return getRowPI(myVScrollBar.Value, out rpInfo);
        }
        /// <summary>
        /// The next row is simply index + 1, with the position advanced by the current row's height
        /// plus one grid line. It fails past the last row.
        /// </summary>
        private bool getNextRowPI(ref SRowPositionInfo rpInfo)
        {
            SRowPositionInfo tempRpInfo = new SRowPositionInfo();
            tempRpInfo = rpInfo;
            tempRpInfo.Position = tempRpInfo.Position + absRowPositionDist(tempRpInfo.Index, tempRpInfo.Index + 1);
            tempRpInfo.Index = tempRpInfo.Index + 1;
            if (tempRpInfo.Index == myRows.Count)
                return false;
            tempRpInfo.Height = myRows[tempRpInfo.Index].Height;

            rpInfo = tempRpInfo;
            return true;
        }
        /// <summary>
        /// Steps back one row, subtracting the earlier row's height plus one grid line. It fails
        /// before row 0.
        /// </summary>
        private bool getPrevRowPI(ref SRowPositionInfo rpInfo)
        {
            SRowPositionInfo tempRpInfo = new SRowPositionInfo();
            tempRpInfo = rpInfo;
            if ((--tempRpInfo.Index) < 0)
                return false;
            tempRpInfo.Position = tempRpInfo.Position - absRowPositionDist(tempRpInfo.Index, tempRpInfo.Index + 1);
            tempRpInfo.Height = myRows[tempRpInfo.Index].Height;

            rpInfo = tempRpInfo;
            return true;
        }
        /// <summary>
        /// Skips rows whose bottom lies above the clip's top. It fails if none remain.
        /// </summary>
        private bool getFirstInRectRowPI(out SRowPositionInfo rpInfo, Rectangle clipRect)
        {
            if (!getFirstPositiveRowPI(out rpInfo))
                return false;
            while (rpInfo.Bottom < clipRect.Top)
                if (!getNextRowPI(ref rpInfo))
                    return false;
            return true;
        }
        /// <summary>
        /// Accepts the next row only if its top is at or above the clip's bottom edge.
        /// </summary>
        private bool getNextInRectRowPI(ref SRowPositionInfo rpInfo, Rectangle clipRect)
        {
            SRowPositionInfo tempRpInfo = new SRowPositionInfo();
            tempRpInfo = rpInfo;
            if (!getNextRowPI(ref tempRpInfo))
                return false;
            bool insideRect = (tempRpInfo.Top <= clipRect.Bottom);
            if (insideRect)
                rpInfo = tempRpInfo;
            return insideRect;
        }
        /// <summary>
        /// If the first overlapping row starts at or above the clip's top, the next one is used
        /// instead. Success requires that row's bottom to fit inside the clip.
        /// </summary>
        private bool getFirstFullyInRectRowPI(out SRowPositionInfo rpInfo, Rectangle clipRect)
        {
            if (!getFirstInRectRowPI(out rpInfo, clipRect))
                return false;
            if (rpInfo.Top <= clipRect.Top)
                if (!getNextInRectRowPI(ref rpInfo, clipRect))
                    return false;
            return (rpInfo.Bottom <= clipRect.Bottom);
        }
        private bool getNextFullyInRectRowPI(ref SRowPositionInfo rpInfo, Rectangle clipRect)
        {
            SRowPositionInfo tempRpInfo = new SRowPositionInfo();
            tempRpInfo = rpInfo;
            if (!getNextInRectRowPI(ref tempRpInfo, clipRect))
                return false;
            bool insideRect = (tempRpInfo.Bottom <= clipRect.Bottom);
            if (insideRect)
                rpInfo = tempRpInfo;
            return insideRect;
        }
        /// <summary>
        /// Walks every overlapping row and keeps the last one. It returns whether any row was
        /// found.
        /// </summary>
        private bool getLastInRectRowPI(out SRowPositionInfo rpInfo, Rectangle clipRect)
        {
            bool ok = false;
            for (bool ok2 = getFirstInRectRowPI(out rpInfo, clipRect);
              ok2; ok2 = getNextInRectRowPI(ref rpInfo, clipRect))
                ok = true;
            return ok;
        }
        /// <summary>
        /// Same walk restricted to rows lying wholly inside the clip.
        /// </summary>
        private bool getLastFullyInRectRowPI(out SRowPositionInfo rpInfo, Rectangle clipRect)
        {
            bool ok = false;
            for (bool ok2 = getFirstFullyInRectRowPI(out rpInfo, clipRect);
              ok2; ok2 = getNextFullyInRectRowPI(ref rpInfo, clipRect))
                ok = true;
            return ok;
        }
        #endregion
    }
}
