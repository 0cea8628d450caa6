/*
 * Handles the grid's interactive and output work: dragging to reorder columns and rows, choosing
 * the mouse cursor, running in-place editors, paginating and printing, extending a selection with
 * the mouse, and saving selection and scroll state. Column and row drags start with a throttler
 * that arms a possible drag. The drag only starts once the throttler reports that the pointer
 * reached its start location. Each later move then shifts the selection one index at a time, and
 * the stop methods make a final move and raise change notifications. Printing runs in order:
 * BeginPrint, then PrintPage once per page (the first call measures and splits the grid), then
 * EndPrint to release the print state.
 */
#region Using directives

using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.IO;

using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.Grid.Utilities;      // IInPlaceEditor interface
using DalleZo.Avalanche.EasyBookmark;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Printing;
using DalleZo.Utility;

#endregion

namespace DalleZo.Avalanche.Grid
{

#region GridControl class

/// <summary>
///   The purpose of GridControl class is to display tabular information.
/// </summary>
public partial class GridControl : Control
  {
  #region Internal procedures

  #region Column Dnd
  /// <summary>
  /// Records the dragged column, its position info and the pointer's offset from that column's left
  /// edge. wasDragged stays false until the first move after the start.
  /// </summary>
  private void internalStartColumnDnd(int aColIndex) {
    myColumnDndInfo.isActive = true;
    myColumnDndInfo.colIndex = aColIndex;
    getColumnPI(aColIndex, out myColumnDndInfo.pi);
    myColumnDndInfo.columnStartDx = MyMousePosition.X - myColumnDndInfo.pi.Left;
    myColumnDndInfo.wasDragged = false;
    Cursor = SafeCursor(ColumnDndCursor);
    }

  /// <summary>
  /// Returns true when it handled the move, false when no drag is armed or active. The call that
  /// turns an armed drag into a real one only starts it and does not move columns. Each step of the
  /// loops below moves the selected columns by one and re-reads the position info, so a pointer
  /// several columns away moves several steps in one call. Example: dragging column 5 left with the
  /// pointer two columns further left moves it to 4, then 3.
  /// </summary>
  private bool MoveColumnDnd(Point curPos) {
    if (myColumnDndStartThrottler.IsDndPossible && myColumnDndStartThrottler.IsDndStartLocation(curPos)) {
      internalStartColumnDnd(myColumnDndStartThrottler.DndIndex);
      myColumnDndStartThrottler.ClearDndPossible();
      return true;
      }
    
    if (!myColumnDndInfo.isActive) return false;

    myColumnDndInfo.wasDragged = true;
    bool doAllInvalidate = false;
    
    //// Problem was: when dragging the column left past the left margin then
    //// exceedingly asymmetric row header width drag artifact appeared;
    //// the myGridStructTotalSuspend flag prevents
    //// InvalidateByGridStructChanged() and Invalidate* methods
    //// from being called when column indices are set during this DnD.
    myGridStructTotalSuspend = true;
    ReturnMouseToClientRect(getHeaderRect());
    // Leftward moves stop at firstVisibleScrollableColumnIndex(), while rightward moves stop at
    // lastVisibleColumnIndex().
    while (curPos.X < myColumnDndInfo.pi.Left) {
      if (myColumnDndInfo.colIndex <= firstVisibleScrollableColumnIndex()) break; // --->

      doAllInvalidate = true;
      MoveSelectedColumns(-1);
      myColumnDndInfo.colIndex--;
      getColumnPI(myColumnDndInfo.colIndex, out myColumnDndInfo.pi);
      }

    while (true) {
      
      if (myColumnDndInfo.colIndex >= lastVisibleColumnIndex()) break; // --->

      if (curPos.X <= myColumnDndInfo.pi.Right) break; // --->
      
      doAllInvalidate = true;
      MoveSelectedColumns(+1);
      myColumnDndInfo.colIndex++;
      getColumnPI(myColumnDndInfo.colIndex, out myColumnDndInfo.pi);
      }
    // A real move repaints and flushes the whole grid before the suspend flag is cleared below. A
    // drag that moved nothing repaints only the header row.
    if (doAllInvalidate) {
      InvalidateAll();
      FlushInvalidations(true);
      }
    else {
      InvalidateHeaderRow();
      }
    myGridStructTotalSuspend = false;
    return true;
    }

  /// <summary>
  /// Clears any armed but unstarted drag, so a press that never moved far enough is forgotten.
  /// </summary>
  private void StopColumnDnd(int x, int y) {
    if (myColumnDndStartThrottler.IsDndPossible) myColumnDndStartThrottler.ClearDndPossible();
    if (!myColumnDndInfo.isActive) return; // --->

    // The final move to the release point must run while isActive is still true, because
    // MoveColumnDnd returns early when no drag is active.
    MoveColumnDnd(new Point(x, y));
    myColumnDndInfo.isActive = false;
    // This must follow clearing isActive, because SetCursorShape leaves the cursor unchanged while
    // a column drag is active.
    SetCursorShape(x, y);
    OnGridStructChanged();
    OnColumnDndFinished();
    }

  private void StopColumnDnd() {
    StopColumnDnd(MyMousePosition.X, MyMousePosition.Y);
    }
  #endregion Column Dnd

  #region Row Dnd
  /// <summary>
  /// Only arms the throttler with the press position and row. The drag itself starts in MoveRowDnd.
  /// Nothing is armed when the row is not a drag position or an in-place editor is open.
  /// </summary>
  private void StartRowDnd(int aRowIndex, bool fullSelect) {
    if (!isRowDndPosition(aRowIndex)) return;
    if (IsInPlaceEditorActive) return;
    myRowDndStartThrottler.SetDndPossible(MyMousePosition, aRowIndex);
    myRowDndFullSelect = fullSelect;
    }

  /// <summary>
  /// When a system drag handler is set, the row drag is handed to it and the internal drag state is
  /// never set. Later MoveRowDnd calls then return false.
  /// </summary>
  private void internalStartRowDnd(int aRowIndex, bool fullSelect) {
    if (mySystemDnDHandler != null) {
      mySystemDnDActive = false;
      mySystemDnDHandler.OnSystemDragStart(new EventArgs());
      return;
      }
    myRowDndInfo.isActive = true;
    myRowDndInfo.rowIndex = aRowIndex;
    myRowDndInfo.isFullSelect = fullSelect;
    myRowDndInfo.wasDragged = false;
    getRowPI(aRowIndex, out myRowDndInfo.pi);
    Cursor = SafeCursor(RowDndCursor);
    }

  /// <summary>
  /// Unlike the column version, this tests the live mouse position rather than curPos against the
  /// start location. It also returns false while armed but not yet far enough.
  /// </summary>
  private bool MoveRowDnd(Point curPos) {
    if (myRowDndStartThrottler.IsDndPossible) {
      if (myRowDndStartThrottler.IsDndStartLocation(MyMousePosition)) {
        internalStartRowDnd(myRowDndStartThrottler.DndIndex, myRowDndFullSelect);
        myRowDndStartThrottler.ClearDndPossible();
        return true;
        }
      return false;
      }

    if (!myRowDndInfo.isActive) return false;

    myRowDndInfo.wasDragged = true;
    bool doAllInvalidate = false;
    myGridStructTotalSuspend = true;
    while (curPos.Y < myRowDndInfo.pi.Top) {
      if (myRowDndInfo.rowIndex <= firstVisibleRowIndex()) break; // --->

      doAllInvalidate = true;
      MoveSelectedRows(-1, myRowDndInfo.isFullSelect);
      myRowDndInfo.rowIndex--;
      getRowPI(myRowDndInfo.rowIndex, out myRowDndInfo.pi);
      }

    // doAllInvalidate is set before the last-visible-row test. A pointer below the last visible
    // row therefore still forces a full repaint even when no row moves.
    while (true) {
      if (curPos.Y <= myRowDndInfo.pi.Bottom) break; // --->

      doAllInvalidate = true;
      if (myRowDndInfo.rowIndex >= lastVisibleRowIndex()) break; // --->

      MoveSelectedRows(+1, myRowDndInfo.isFullSelect);
      myRowDndInfo.rowIndex++;
      getRowPI(myRowDndInfo.rowIndex, out myRowDndInfo.pi);
      }

    // There is no else branch, so a row drag step that moved nothing repaints nothing.
    if (doAllInvalidate) {
      InvalidateAll();
      FlushInvalidations(true);
      }

    myGridStructTotalSuspend = false;
    return true;
    }

  /// <summary>
  /// A press that never dragged acts as a click: on column 0 it selects that cell. Only a real drag
  /// makes the final move and raises OnGridStructChanged.
  /// </summary>
  private void StopRowDnd(int x, int y) {
    if (myRowDndStartThrottler.IsDndPossible) myRowDndStartThrottler.ClearDndPossible();
    mySystemDnDActive = false;
    if (!myRowDndInfo.isActive) return; // --->

    if (!myRowDndInfo.wasDragged) {
      SPositionInfo posInfo = GetPositionInfo(x, y);
      if (posInfo.colIndex == 0) {
        mySelection.SelectCell(new CellPosition(posInfo.rowIndex, posInfo.colIndex));
        InvalidateAll();
        }
      }
    else {
      MoveRowDnd(new Point(x, y));
      OnGridStructChanged();
      }

    myRowDndInfo.isActive = false;
    SetCursorShape(x, y);
    OnRowDndFinished();
    }

  private void StopRowDnd() {
    StopRowDnd(MyMousePosition.X, MyMousePosition.Y);
    }
  #endregion Row Dnd
  #region Cell Dnd

  /// <summary>
  /// Starts a system copy drag only from a selected cell, and only when the cell source supplies a
  /// data object. Returns true when the drag was started.
  /// </summary>
  private bool StartCellDnd(SPositionInfo posInfo) {
    if (myGridCellDnDSource == null) return false;
    if (!isSelectedCell(posInfo.rowIndex, posInfo.colIndex)) return false;
    DataObject dataObject = myGridCellDnDSource.GetDataTransferObject(this, posInfo);
    if (dataObject == null) return false;
    DoSystemDragDrop(dataObject, DragDropEffects.Copy);
    return true;
    }

  #endregion Cell Dnd


  /// <summary>
  /// Leaves the cursor alone during resizing, column or row drags, and selection extension, so
  /// their cursors stay shown. Otherwise the checks run in priority order: column resize zone, row
  /// resize zone, column header, row header, then the overridable default.
  /// </summary>
  protected internal void SetCursorShape(int x, int y) {
    if (myResizeInfo.active) return; // --->
    if (myColumnDndInfo.isActive) return; // --->
    if (myRowDndInfo.isActive) return; // --->
    if (myInSelectionExtensionMode) return; // --->

    SPositionInfo posInfo = GetPositionInfo(x,y);
    if (isColResizingPos(posInfo)) {
      Cursor = SafeCursor(ColumnResizingCursor);
      return;
      }
    if (isRowResizingPos(posInfo)) {
      Cursor = SafeCursor(RowResizingCursor);
      return;
      }
    if (posInfo.isOverHeader && posInfo.isColValid) {
      Cursor = SafeCursor(OverColumnHeaderCursor);
      return; // --->
      }
    if (posInfo.isOverRowHeader && posInfo.isRowValid) {
      Cursor = SafeCursor(OverRowHeaderCursor);
      return; // --->
      }
    SetDefaultCursorShape(posInfo.colIndex);
    }

  private Cursor SafeCursor(Cursor cur) {
    if (cur != null) return cur;
    // Ok, we've been unable to load one of the grid cursors,
    // let's use default ones. But even default cursors can fail (really happened):
    // so we must test every time given.
    // Thus, the client calls to SafeCursor(). We check argument and return one
    // of the default cursors in case it's null.
    return Cursors.Default;
    }

  /// <summary>
  /// The base version ignores colIndex. Overrides can pick a cursor per column.
  /// </summary>
  protected virtual void SetDefaultCursorShape(int colIndex) {
    Cursor = Cursors.Default;
    }

  #endregion Internal procedures

  #region In-Place Editor

        /// <summary> True if ActiveInPlaceEditor is not null.
        /// 
        /// The information is taken from the EditorTracker class. This way, this property
        /// may return true even though no grid control is involved in
        /// actually active editing.
        /// 
        /// If global InPlaceEditor property of the EditorTracker 
        /// instance doesn't implement IInPlaceEditor interface
        /// this property is false.
        /// </summary>
  public static bool IsGlobalInPlaceEditorActive {
    get { return GlobalActiveInPlaceEditor != null; }
    }

  /// <summary> Returns the globally active editor, nominally being the active editor of this grid.
  /// 
  /// The information is returned from the EditorTracker class. This way, this property
  /// may return an editor active in some other grid control or even in some
  /// non-grid owned part of the application. Also, the result may be and editor (only) 
  /// for modal dialog (and dialog should be false-modal precisely for being able to 
  /// provide in-place editing capabilities).
  /// 
  /// If global InPlaceEditor property of the EditorTracker 
  /// instance doesn't implement IInPlaceEditor interface
  /// the return value is null.
  /// </summary>
  public static IInPlaceEditor GlobalActiveInPlaceEditor {
    get { return DalleZo.Windows.Forms.Utility.EditorTracker.Instance.GetGlobalEditor() as IInPlaceEditor; }
    set { DalleZo.Windows.Forms.Utility.EditorTracker.Instance.SetGlobalEditor(value); }
    }

        public bool IsInPlaceEditorActive {
          get { return myInPlaceEditor != null; }
          }

        public IInPlaceEditor ActiveInPlaceEditor {
          get { return myInPlaceEditor; }
          }
  /// <summary>
  /// Unsubscribes first, so this handler runs once per editor. The cell position is computed before
  /// the indices are reset to -1. The grid and global state are cleared before the source is told,
  /// so IsInPlaceEditorActive is false during InPlaceEditFinished. The editor is disposed only
  /// after the source has used it.
  /// </summary>
  protected void OnInPlaceEditEnd(bool isCanceled) {
    myInPlaceEditor.InPlaceEditEndEvent -= new InPlaceEditEndEvHandler(OnInPlaceEditEnd);
    // Prevent the editor running for editing from being disposed
    IInPlaceEditor savedInPlaceEditor = myInPlaceEditor;
    SPositionInfo posInfo = GetCellPositionInfo(myIpeRowIndex, myIpeColIndex);
    myInPlaceEditor = null;
    GlobalActiveInPlaceEditor = null;
    myIpeRowIndex = -1;
    myIpeColIndex = -1;
    myInPlaceEditSource.InPlaceEditFinished(posInfo, savedInPlaceEditor, isCanceled);
    savedInPlaceEditor.Dispose();
    }

  /// <summary>
  /// Re-fits an open editor to its row (visible part) or cell. This matters after scrolling or
  /// resizing changes their rectangles.
  /// </summary>
  private void MoveInPlaceEditor() {
    if (myInPlaceEditor == null) return; // --->
    if (myIpeFullRow) {
      myInPlaceEditor.Bounds = getVisibleRowRect(myIpeRowIndex, true);
      }
    else {
      myInPlaceEditor.Bounds = getCellRect(myIpeRowIndex, myIpeColIndex);
      }
    }

  /// <summary>
  /// Does not clear myInPlaceEditor itself. The grid state is cleared in OnInPlaceEditEnd, the
  /// handler attached to the editor's end event.
  /// </summary>
  public void CloseInPlaceEditor(bool isCanceled) {
    if (myInPlaceEditor != null) myInPlaceEditor.Deactivate(isCanceled);
    }

  /// <summary>
  /// Keeps the editor open when its WantsToRemainActive accepts the control receiving focus.
  /// </summary>
  private void closeInPlaceEditorIfNeeded(Control ctrlWithFocus, bool isCanceled) {
    if (myInPlaceEditor == null) return; // --->
    
    if (!myInPlaceEditor.WantsToRemainActive(ctrlWithFocus)) myInPlaceEditor.Deactivate(isCanceled);
    }

  /// <summary>
  /// Returns false for an invalid cell, no edit source, a position not over a cell, or no editor
  /// from the source. Bookmarks are taken before the current editor is closed, and the indices are
  /// read back from them afterwards. This way the target cell is found again if closing moves rows
  /// or columns.
  /// </summary>
  public  bool InPlaceEdit(int rowIndex, int colIndex, string keyPressed) {
    if (!IsCellValid(rowIndex, colIndex)) return false; // --->
    using (Bookmark rowBm = GetRowBookmark(rowIndex)) {
      using (Bookmark colBm = GetColumnBookmark(colIndex)) {
    CloseInPlaceEditor(true);
    rowIndex = rowBm.Index;
    colIndex = colBm.Index;
      }
    }
    if (myInPlaceEditSource == null) return false; // --->

    SPositionInfo posInfo = GetCellPositionInfo(rowIndex, colIndex);
    if (!posInfo.isOverCell) return false; // --->
    myInPlaceEditor = myInPlaceEditSource.GetInPlaceEditor(posInfo, keyPressed);
    // The global editor is assigned before the null check, so a null editor from the source also
    // clears the global registration.
    GlobalActiveInPlaceEditor = myInPlaceEditor;
    if (myInPlaceEditor == null) return false; // --->
    myIpeRowIndex = rowIndex;
    myIpeColIndex = colIndex;
    setSelectedCell(rowIndex, colIndex);

    myInPlaceEditor.InPlaceEditEndEvent += new InPlaceEditEndEvHandler(OnInPlaceEditEnd);
    // Full-row editors cover the visible part of the row. Other editors get exactly the cell
    // rectangle from posInfo.
    myIpeFullRow = myInPlaceEditor.ExpandToFullRow;
    Rectangle r;
    if (myIpeFullRow) {
      r = getVisibleRowRect(posInfo.rowIndex, true);
      }
    else {
      r = new Rectangle(posInfo.gridX, posInfo.gridY, posInfo.colWidth, posInfo.rowHeight);
      }
    myInPlaceEditor.Activate(this, r);
    return true;
    }

  /// <summary>
  /// Edits the current selected cell. The overload below passes an empty key string.
  /// </summary>
  private bool InPlaceEditSelectedCell(string keyPressed) {
    return InPlaceEdit(mySelection.SelectedCell.RowIndex, mySelection.SelectedCell.ColumnIndex, keyPressed);
    }

  private void    InPlaceEditSelectedCell()
    {
    InPlaceEditSelectedCell("");
    }

  #endregion In-Place Editor

  #region Control methods

  /// <summary>
  /// Skips layout while disposing, and otherwise recomputes the scroll bars after the base layout.
  /// </summary>
  protected override void OnLayout(LayoutEventArgs levent) {
    if (Disposing) return;
    base.OnLayout(levent);
    AdjustScroller();
    }

  /// <summary>
  /// The constructor measures on the grid, which makes its window before its parent's. Mono
  /// leaves such a window outside the parent's when the grid is hidden as the parent's window is
  /// made, and it never shows; so under Mono it is dropped then, to be made again inside.
  /// </summary>
  protected override void OnParentChanged(EventArgs e) {
    base.OnParentChanged(e);
    if (Parent != null && !Parent.IsHandleCreated && Type.GetType("Mono.Runtime") != null)
      Parent.HandleCreated += OnParentHandleCreated;
    }

  /// <summary>
  /// Unsubscribes itself so it runs once. Destroying the grid's handle lets it be recreated after
  /// the parent's window exists.
  /// </summary>
  private void OnParentHandleCreated(object sender, EventArgs e) {
    ((Control)sender).HandleCreated -= OnParentHandleCreated;
    if (IsHandleCreated) DestroyHandle();
    }

  protected override void OnVisibleChanged(EventArgs e) {
    if (Disposing) return;
    base.OnVisibleChanged(e);
    // Becoming visible re-runs the structure update, since hidden grids skip resize handling.
    if (Visible) OnGridStructChanged();
    }

  /// <summary>
  /// gridIsResized is true only when the width or the vertical scroll bar's visibility changed. A
  /// height change alone passes false, although the grid is still repainted. Example: width 400 to
  /// 400 with the scroll bar appearing gives true.
  /// </summary>
  protected override void OnResize(EventArgs e) {
    if (Disposing) return;
    if (!Visible) return; // --->
    // Mono also resizes the grid when its constructor first draws on it, before the columns
    // and scroll bars exist.
    if (myVScrollBar == null) return;
    base.OnResize(e);
    bool gridIsResized = Width != myPrvWidth || myPrvVSBVisible != myVScrollBar.Visible;
    myPrvWidth = Width;
    myPrvVSBVisible = myVScrollBar.Visible;
    OnGridResized(gridIsResized);
    InvalidateAll();
    FlushInvalidations(true);
    }

  private bool isShiftKeyPressed() {
      return (ModifierKeys & Keys.Shift) == Keys.Shift;
    }

  private bool isControlKeyPressed() {
      return (ModifierKeys & Keys.Control) == Keys.Control;
    }

  private bool isAltKeyPressed() {
    return (ModifierKeys & Keys.Alt) == Keys.Alt;
    }

  #endregion Control methods

  #region Printing

  private GridControl.SIndexRange[] GetColumnRanges(int rowHeaderWidth, int[] columnWidths, int groupWidth) {
    ArrayList l = new ArrayList();
    SIndexRange info;
    info.FromIndex = 0;
    info.Count = 0;
    int x = rowHeaderWidth > 0 ? rowHeaderWidth : VGridLinesWidth;
    for (int i = 0; i < columnWidths.Length; i++) {
      int colWidth = columnWidths[i] + VGridLinesWidth;
      if ((x + colWidth) > groupWidth && info.Count > 0) {
	l.Add(info);
	info.FromIndex = i;
	info.Count = 1;
	x = rowHeaderWidth + colWidth;
	}
      else {
	info.Count++;
	x += colWidth;
	}
      }
    if (info.Count > 0) l.Add(info);
    SIndexRange[] result = new SIndexRange[l.Count];
    l.CopyTo(result);
    return result;
    }

  /// <summary>
  /// Same greedy split as GetColumnRanges, applied to rows. Each page band starts below the column
  /// header height passed in.
  /// </summary>
  private GridControl.SIndexRange[] GetRowRanges(int colHeaderHeight, int[] rowHeights, int groupHeight) {
    ArrayList l = new ArrayList();
    SIndexRange info;
    info.FromIndex = 0;
    info.Count = 0;
    int y = colHeaderHeight;
    for (int i = 0; i < rowHeights.Length; i++) {
      int rowHeight = rowHeights[i] + HGridLinesWidth;
      if ((y + rowHeight) > groupHeight && info.Count > 0) {
	l.Add(info);
	info.FromIndex = i;
	info.Count = 1;
	y = colHeaderHeight + rowHeight;
	}
      else {
	info.Count++;
	y += rowHeight;
	}
      }
    if (info.Count > 0) l.Add(info);
    SIndexRange[] result = new SIndexRange[l.Count];
    l.CopyTo(result);
    return result;
    }

  /// <summary>
  /// Produces one page per row range times column range, row bands outermost. Example: 2 row ranges
  /// and 3 column ranges give 6 pages, with all column slices of the first band printed first.
  /// Column headers appear on every page. Row headers appear only on the first column slice, and
  /// only when they have a width.
  /// </summary>
  private SGridRangeInfo[] GetPrintRanges(SGridSizeInfo sizeInfo, Size pageSize) {
    ArrayList l = new ArrayList();
    SIndexRange[] colRanges = GetColumnRanges(sizeInfo.RowHeaderWidth, sizeInfo.ColumnWidths, pageSize.Width);
    SIndexRange[] rowRanges = GetRowRanges(sizeInfo.ColumnHeaderHeight + sizeInfo.ColumnHeaderGroupsHeight, sizeInfo.RowHeights, pageSize.Height);
    foreach (SIndexRange rowRange in rowRanges) {
      bool isFirst = true;
      foreach (SIndexRange colRange in colRanges) {
	SGridRangeInfo info;
	info.FromColumn = colRange.FromIndex;
	info.ToColumn = colRange.ToIndex;
	info.FromRow = rowRange.FromIndex;
	info.ToRow = rowRange.ToIndex;
	info.ColumnHeader = true;
	info.RowHeader = isFirst && sizeInfo.RowHeaderWidth > 0;
	isFirst = false;
	l.Add(info);
	}
      }
    SGridRangeInfo[] result = new SGridRangeInfo[l.Count];
    l.CopyTo(result);
    return result;
    }

  /// <summary>
  /// printPage indexes this result by myNextPrintPage, while it uses myPrintPages only for the page
  /// count.
  /// </summary>
  private CellComposer[] GetPageCellGroups(SGridSizeInfo sizeInfo, Rectangle pageRect) {
    return CellComposer.GroupCells(
	pageRect,
	sizeInfo.ColumnHeaderHeight, sizeInfo.ColumnHeaderGroupsHeight, true,
	sizeInfo.RowHeaderWidth, false,
	HGridLinesWidth, VGridLinesWidth,
	sizeInfo.RowHeights, sizeInfo.ColumnWidths);
    }

  /// <summary>
  /// Pre-renders each header group caption into its own bitmap, sized to the group's measured width
  /// by the group row height. Earlier bitmaps are released first.
  /// </summary>
  private void CreatePrintHeaderGroupBitmaps(Graphics gDst, SGridSizeInfo sizeInfo) {
    ReleasePrintHeaderGroupBitmaps();
    int n = ColumnHeaderGroupCount;
    myPrintHeaderGroupBitmaps = new Bitmap[n];
    for (int i = 0; i < n; i++) {
      int w = sizeInfo.ColumnHeaderGroupWidths[i];
      int h = sizeInfo.ColumnHeaderGroupsHeight;
      Bitmap bmp = new Bitmap(w, h);
      Rectangle r = new Rectangle(0, 0, w, h);
      string para = ColumnHeaderGroups[i].Caption;
      // UniGraphics does not generally own the graphics so we must to dispose
      // manually
      using (UniGraphics dg = new UniGraphics(bmp))
        drawHeaderGroupCell(dg, r, para);
      myPrintHeaderGroupBitmaps[i] = bmp;
      }
    }

  /// <summary>
  /// Disposes every bitmap and clears the array, so a second call does nothing.
  /// </summary>
  private void ReleasePrintHeaderGroupBitmaps() {
    if (myPrintHeaderGroupBitmaps != null) {
      foreach (Bitmap b in myPrintHeaderGroupBitmaps) b.Dispose();
      myPrintHeaderGroupBitmaps = null;
      }
    }

  private SHeaderGroupPortionInfo[] GetHeaderGroupPortionInfos(SGridSizeInfo sizeInfo, CellComposer cellComposer) {
    ArrayList result = new ArrayList();
    for (int i = 0; i < ColumnHeaderGroupCount; i++) {
      GridColumnHeaderGroup group = ColumnHeaderGroups[i];
      if (group.IntersectsWithRange(cellComposer.FromColumnIndex, cellComposer.ColumnCount)) {
	SHeaderGroupPortionInfo info;
	int fromAdjusted = Math.Max(group.FromColumnIndex, cellComposer.FromColumnIndex);
	int toAdjusted = Math.Min(group.ToColumnIndex, cellComposer.ToColumnIndex);
	info.GroupIndex = i;
	info.FromColIndex = fromAdjusted;
	info.ColCount = toAdjusted - fromAdjusted + 1;
	info.SrcBitmap = myPrintHeaderGroupBitmaps[i];
	int leftDiff = fromAdjusted - group.FromColumnIndex;
	if (leftDiff == 0) info.SrcLeftOffset = 0; else {
	  info.SrcLeftOffset = VGridLinesWidth * (leftDiff - 1);
	  for (int j = group.FromColumnIndex; j < fromAdjusted; j++) info.SrcLeftOffset += sizeInfo.ColumnWidths[j];
	  }
	int rightDiff = group.ToColumnIndex - toAdjusted;
	if (rightDiff == 0) info.SrcRightOffset = 0; else {
	  info.SrcRightOffset = VGridLinesWidth * rightDiff;
	  for (int j = toAdjusted + 1; j <= group.ToColumnIndex; j++) info.SrcRightOffset += sizeInfo.ColumnWidths[j];
	  }
	info.DstLeftOffset = cellComposer.ColumnPosition(fromAdjusted);
	result.Add(info);
	}
      }
    return (SHeaderGroupPortionInfo[])result.ToArray(typeof(SHeaderGroupPortionInfo));
    }

  private void CreateHeaderGroupPortionInfos(SGridSizeInfo sizeInfo, CellComposer cellComposer) {
    ReleaseHeaderGroupPortionInfos();
    myHeaderGroupPortionInfos = GetHeaderGroupPortionInfos(sizeInfo, cellComposer);
    }

  private void ReleaseHeaderGroupPortionInfos() {
    myHeaderGroupPortionInfos = null;
    }

  /// <summary>
  /// Measures the grid for print on the printer graphics and splits it into pages within the margin
  /// bounds. It also resets the page counter, builds the header group bitmaps and clears
  /// myDrawAllCache. It always returns true.
  /// </summary>
  private bool initPrint(System.Drawing.Printing.PrintPageEventArgs e) {
    Rectangle pageRect;
    UniGraphics gdst;

    {
      Rectangle tmpRect = e.MarginBounds;
      pageRect = new Rectangle(tmpRect.Location, e.MarginBounds.Size);
    }

    gdst = new UniGraphics(e.Graphics);
    try {
      myPrintSizeInfo = MeasureGrid(gdst, true);
    }
    finally {
      if (gdst != null) gdst.Dispose();
    }
    myPrintPages = GetPrintRanges(myPrintSizeInfo, pageRect.Size);
    myPageCellGroups = GetPageCellGroups(myPrintSizeInfo, pageRect);
    myNextPrintPage = 0;

    CreatePrintHeaderGroupBitmaps(e.Graphics, myPrintSizeInfo);
    myDrawAllCache.Clear();
    return true;
    }

  /// <summary>
  /// An empty page list ends the job at once. Each call draws the current page with black-and-white
  /// forced when the page settings ask for it. It then releases that page's header group portions
  /// and advances the counter. HasMorePages stays true while pages remain.
  /// </summary>
  private bool printPage(System.Drawing.Printing.PrintPageEventArgs e) {
      if (myPrintPages.Length == 0){
        e.HasMorePages = false;
        return false;
        };
      UniGraphics gDst;
      { Rectangle tmpRect = e.MarginBounds;
	new Rectangle(tmpRect.Location, e.MarginBounds.Size);}
      CreateHeaderGroupPortionInfos(myPrintSizeInfo, myPageCellGroups[myNextPrintPage]);
      gDst = new UniGraphics(e.Graphics);
      try {
        gDst.IsForcedBW = WSPrintPageEventArgs.ShouldPrintBW(e.PageSettings);
        drawRange(gDst, myPageCellGroups[myNextPrintPage]);
        }
      finally {
	if (gDst != null) gDst.Dispose();
        }
    ReleaseHeaderGroupPortionInfos();
      myNextPrintPage++;
    e.HasMorePages = myNextPrintPage < myPrintPages.Length;
      return true;
    }

  /// <summary>
  /// Nulling myPrintPages makes the next PrintPage call run initPrint again, so a later print job
  /// is measured afresh.
  /// </summary>
  private bool    deinitPrint()
    {
    ReleasePrintHeaderGroupBitmaps();

      myPrintPages = null;
      myNextPrintPage = 0;
      return true;
    }

    /// <summary>
    /// True when any row has a non-null ExtId. A grid with no rows gives false.
    /// </summary>
    public bool HasNonEmptyRow {
      get {
        for (int i = 0; i < myRows.Count; i++)
          if (myRows[i].ExtId != null) return true;
        return false;
        }
      }

  /// <summary>
  /// Cancels printing when there is no such row.
  /// </summary>
  public void BeginPrint(System.Drawing.Printing.PrintEventArgs e) {
    e.Cancel = !HasNonEmptyRow;
    }

  /// <summary>
  /// The first page of a job triggers initialization lazily.
  /// </summary>
  public void PrintPage(System.Drawing.Printing.PrintPageEventArgs e) {
    if (myPrintPages == null) initPrint(e);
    printPage(e);
    }

  public void EndPrint(System.Drawing.Printing.PrintEventArgs e) {
    deinitPrint();
    }

    #endregion Printing

  #region Init implementation specifics
  /// <summary>
  /// Reads the pointer before the base call and updates the row header hover state for it.
  /// </summary>
  protected override void OnMouseEnter(EventArgs e) {
      myIsMouseIn = true;
      Point clientMousePos = PointToClient(Control.MousePosition);
    base.OnMouseEnter(e);
      CheckMouseMoveOverRowHeader(clientMousePos.X, clientMousePos.Y);
      }

    /// <summary>
    /// Leaving the control cancels any resize and drags, clears the hover state with -1, -1, and
    /// repaints.
    /// </summary>
    protected override void OnMouseLeave(System.EventArgs e)
    {
      myIsMouseIn = false;
      base.OnMouseLeave(e);
      CheckMouseMoveOverRowHeader(-1, -1);
      StopResizing();
      StopRowDnd();
      StopColumnDnd();
      InvalidateAll();
    }

    /// <summary>
    /// Converts the live screen cursor position, which can differ from coordinates carried by a
    /// mouse event.
    /// </summary>
    private Point MyMousePosition {
      get {
        return PointToClient(Control.MousePosition);
        }
    }
  #endregion Init implementation specifics

  #region Session persistence
  public void SaveSelection(IFormatter formatter, Stream stream) {
    mySelection.Save(formatter, stream);
    }
  public void LoadSelection(IFormatter formatter, Stream stream) {
    mySelection.Load(formatter, stream);
    }
  /// <summary>
  /// Writes the horizontal value, then the vertical one. LoadScrollPosition reads them back in that
  /// same order.
  /// </summary>
  public void SaveScrollPosition(IFormatter formatter, Stream stream) {
    HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
    adapter.Serialize(myHScrollBar.Value, "HScrollBarValue");
    adapter.Serialize(myVScrollBar.Value, "VScrollBarValue");
    adapter.Flush();
    }

  public void LoadScrollPosition(IFormatter formatter, Stream stream) {
    // Recomputes the scroll bar ranges first, since ScrollBar.Value throws when given a value
    // outside Minimum..Maximum.
    AdjustScroller();
    HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
    int hsbValue = (int)adapter.Deserialize();
    int vsbValue = (int)adapter.Deserialize();
    myHScrollBar.Value = hsbValue;
    myVScrollBar.Value = vsbValue;
    }

  /// <summary>
  /// A null group array counts as zero groups.
  /// </summary>
  public int ColumnHeaderGroupCount {
    get {
      if (ColumnHeaderGroups == null) return 0;
      return ColumnHeaderGroups.Length;
      }
    }

  public bool HasColumnHeaderGroups {
    get { return ColumnHeaderGroupCount > 0; }
    }

  #endregion // Session persistence

  #region Auto Scroll Selection
  /// <summary>
  /// Returns the signed distance from the rectangle per axis: negative left of or above it, zero
  /// inside or on an edge. The Width holds X and the Height holds Y. Example: rectangle
  /// (10,10,100,50) and point (5,80) give (-5, 20).
  /// </summary>
  private Size RectToPointDistance(Rectangle r, Point p) {
    int vDist;
    if (p.X < r.Left) vDist = p.X - r.Left;
    else if (p.X <= r.Right) vDist = 0;
    else vDist = p.X - r.Right;

    int hDist;
    if (p.Y < r.Top) hDist = p.Y - r.Top;
    else if (p.Y <= r.Bottom) hDist = 0;
    else hDist = p.Y - r.Bottom;

    return new Size(vDist, hDist);
    }

  /// <summary>
  /// Moves the selection's ending cell by Height rows and Width columns, clamped to the first and
  /// last row and column. Example: ending row 8, step 10, 12 rows gives 18, clamped to 11.
  /// </summary>
  private void selectionAutoExtensionStep(Size size) {
    // we ensure that the point of interest is the ending selection cell
    CellPosition pi = mySelection.EndingCell;
    pi.RowIndex += size.Height;
    if (pi.RowIndex < 0) {
      pi.RowIndex = 0;
      } 
    else if (pi.RowIndex >= myRows.Count) {
      pi.RowIndex = myRows.Count - 1;
      }
    pi.ColumnIndex += size.Width;
    if (pi.ColumnIndex < 0) {
      pi.ColumnIndex = 0;
      }
    else if(pi.ColumnIndex >= myColumns.Count){
      pi.ColumnIndex = myColumns.Count - 1;
      }
    resizeSelectionToCell(pi);
    }
  #endregion Auto scroll selection

  #region Selection Extension
  /// <summary>
  /// The mode flag also stops SetCursorShape from changing the cursor during the extension.
  /// </summary>
  private bool StartSelectionExtension(SPositionInfo posInfo) {
    setSelectedCell(posInfo.rowIndex, posInfo.colIndex);
    myInSelectionExtensionMode = true;
    return true;
    }

  /// <summary>
  /// Over a cell, the selection follows the pointer and the timer stops. Outside the fully visible
  /// cells, the target uses the row and column under the pointer where valid. Otherwise it takes
  /// the first visible index for a negative distance and the last for zero or positive. The timer
  /// then keeps growing the selection by a step sized from the distance.
  /// </summary>
  private bool MoveSelectionExtension(Point clientPt) {
    if (!myInSelectionExtensionMode) return false; // --->
    SPositionInfo pi = GetVisiblePositionInfo(clientPt.X, clientPt.Y);
    if (pi.isOverCell) {
      mySelectionExtensionTimer.Stop();
      resizeSelectionToCell(new CellPosition(pi.rowIndex, pi.colIndex));
      }
    else {
      Rectangle fvRect = GetFullyVisibleCellsRectangle();
      Size distance = RectToPointDistance(fvRect, clientPt);
      int selRow;
      if (pi.isRowValid) {
	selRow = pi.rowIndex;
	}
      else if (distance.Height < 0) {
	selRow = firstVisibleRowIndex();
	}
      else {
	selRow = lastVisibleRowIndex();
	}
      int selCol;
      if (pi.isColValid) {
	selCol = pi.colIndex;
	}
      else if (distance.Width < 0) {
	selCol = firstVisibleColumnIndex();
	}
      else {
	selCol = lastVisibleColumnIndex();
	}
      resizeSelectionToCell(new CellPosition(selRow, selCol));
      myAutoSelectionExtensionSize = calcSelectionExtensionSize(distance);
      mySelectionExtensionTimer.Start();
      }
    return true;
    }

  /// <summary>
  /// Stops the timer before clearing the mode, so no further ticks extend the selection.
  /// </summary>
  private bool StopSelectionExtension(Point clientPtr) {
    mySelectionExtensionTimer.Stop();
    myInSelectionExtensionMode = false;
    return true;
    }

  /// <summary>
  /// Ticks arriving after the mode ends are ignored.
  /// </summary>
  private void OnSelectionExtensionTimer(object sender, System.EventArgs e) {
    if (myInSelectionExtensionMode) selectionAutoExtensionStep(myAutoSelectionExtensionSize);
    }

  /// <summary>
  /// units is floor(|distance|/baseUnit)+1. One to three units step that many, then 4, 5, 6 and 7
  /// units step 10, 20, 30 and 50, and anything larger steps 100, keeping the sign. Example: base
  /// 20, distance -65 gives 4 units, so -10. A non-positive base gives a step of ±1.
  /// </summary>
  private int calcSelectionExtensionCount(int distance, int baseUnit) {
    if (distance == 0) return 0; // --->
    if (baseUnit <= 0) return Math.Sign(distance);
    int sign = Math.Sign(distance);
    int units = (Math.Abs(distance) + baseUnit) / baseUnit;
    int rslt;
    if (units <= 3) rslt = units;
    else if (units == 4) rslt = 10;
    else if (units == 5) rslt = 20;
    else if (units == 6) rslt = 30;
    else if (units == 7) rslt = 50;
    else rslt = 100;
    return sign * rslt;
    }

  /// <summary>
  /// Both axes use HeaderHeight as the unit, so column steps are also scaled by row header height.
  /// </summary>
  private Size calcSelectionExtensionSize(Size distance) {
    int y = calcSelectionExtensionCount(distance.Height, HeaderHeight);
    int x = calcSelectionExtensionCount(distance.Width, HeaderHeight);
    return new Size(x, y);
    }
  #endregion Selection Extension

  protected override void OnParentFontChanged(EventArgs e)
  {
    base.OnParentFontChanged(e);
  }

  protected override void OnFontChanged(EventArgs e)
  {
    base.OnFontChanged(e);
  }
  #region Events
  /// <summary>
  /// Focus changes repaint the whole grid.
  /// </summary>
  protected override void OnGotFocus(EventArgs e) {
    base.OnGotFocus(e);
    InvalidateAll();
    }
  protected override void OnLostFocus(EventArgs e) {
    base.OnLostFocus(e);
    InvalidateAll();
    }
  #endregion

  #region Public methods to keep out of sight of .NET clients
  /// <summary>
  /// These public methods only forward to the private rectangle helpers of the same meaning.
  /// </summary>
  public Rectangle GetCellRectangle(int rowIndex, int colIndex) {
    return getCellRect(rowIndex, colIndex);
    }
  public Rectangle GetRowRectangle(int rowIndex) {
    return getRowRect(rowIndex);
    }
  public Rectangle GetHeaderCellRectangle(int colIndex) {
    return getHeaderCellRect(colIndex);
    }
  public Rectangle GetHeaderRectangle() {
    return getHeaderRect();
    }
  public Rectangle GetRowHeaderCellRectangle(int rowIndex) {
    return getRowHeaderCellRect(rowIndex);
    }
  #endregion

  #region Symbol DnD suport
  public bool EnableSymbolDnD	{ get; set; }
  #endregion Symbol DnD suport

  #region GenericGridPositionInfoEventArgs class

  public partial class GenericGridPositionInfoEventArgs: EventArgs {
          public SPositionInfo PosInfo;
          public bool IsHandled;
          }
  #endregion
  }
#endregion GridControl class
}
