/*
 * Implements a Windows Forms grid control whose rows and columns live in header collections, with
 * cell drawing styled through cloned cell kits. Every structural edit, such as inserting, deleting
 * or clearing rows or changing a style property, goes through gridStructChangeStart and
 * gridStructChangeEnd or calls OnGridStructChanged directly. That path recalculates layout through
 * recalcGrid, invalidates and repaints, then raises GridStructureChangedEvent. A nesting counter
 * lets batches of edits trigger a single recalculation when the outermost batch ends. Row and
 * column bookmark notifiers are updated with each edit so that bookmarks follow their rows and
 * columns as indices shift.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.EasyBookmark;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.KeyboardMapper;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;


namespace DalleZo.Avalanche.Grid
{
   public partial class GridControl : Control
   {
      #region consts
      public const int CELL_H_SPACING = 1;
      public const int CELL_V_SPACING = 1;
      public const int MOUSE_H_SENSITIVITY = 5;
      public const int MOUSE_V_SENSITIVITY = 5;
      /// <summary>
      /// Holds the same one-pixel horizontal and vertical spacing as CELL_H_SPACING and
      /// CELL_V_SPACING, packed into a Size.
      /// </summary>
      public readonly Size CELL_SPACING = new Size(1, 1);
      #endregion

      #region extra styling
      private int myHGridLinesWidth = 1;
      private Color myHGridLinesColor = Color.LightGray;
      private int myVGridLinesWidth = 1;
      private Color myVGridLinesColor = Color.LightGray;
      #endregion

      #region internal variables

      #region column and row bookmarks
      /// <summary>
      /// These notifiers issue the bookmarks returned by GetColumnBookmark and GetRowBookmark. Each
      /// row insert, delete or clear reports its index range here so that existing bookmarks can
      /// shift with the data.
      /// </summary>
      private BookmarkNotifier myColNtf = new BookmarkNotifier(0, -1);
      private BookmarkNotifier myRowNtf = new BookmarkNotifier(0, -1);
      #endregion

      #region selection
      private MultiSelectionManager mySelection = new MultiSelectionManager();

      private ERowHeaderStyle myRowHeaderStyle;
      private bool myColumnHeaderVisible = true;

      protected bool EnableEnsureRowVisible = true;
      #endregion

      #region font resize
      private float myFontResizeRatio = 1.0f;
      #endregion

      #region cell resizing
      private bool myEnableRowResizing = true;
      private bool myEnableColResizing = true;
      #endregion

      #region resize data structure
      protected ResizeInfo myResizeInfo = default(ResizeInfo);
      #endregion

      public SendSymbolLinkDelegateType SendSymbolLinkDelegate;

      #region column dnd

      private bool myEnableColumnDnd = true;
      private bool myEnableRowDnd = true;
      private string[] myDNDSymbols = new string[0];
      #endregion

      private int myInsertionMarkerPosition = -1;
      private DndStartThrottler myColumnDndStartThrottler = new DndStartThrottler();
      private DndStartThrottler myRowDndStartThrottler = new DndStartThrottler();

      /// <summary>
      /// Nesting depth of structural edits; recalculation is skipped while it is above zero.
      /// </summary>
      private int myGridStructChangeCounter;
      private bool myGridStructTotalSuspend;
      /// <summary>
      /// Re-entrancy guard around recalcGrid. recalcGrid can add or delete trailing rows, and those
      /// edits call OnGridStructChanged again; this flag turns those nested calls into no-ops.
      /// </summary>
      private bool myInternalBlock;

      #region pre-defined cursors

      public Cursor RowResizingCursor = AvalancheResources.AvalancheCursors.HSplit;
      public Cursor ColumnResizingCursor = AvalancheResources.AvalancheCursors.VSplit;
      public Cursor OverColumnHeaderCursor = AvalancheResources.AvalancheCursors.HandPoint;
      public Cursor OverRowHeaderCursor = AvalancheResources.AvalancheCursors.HandPoint;
      public Cursor ColumnDndCursor = AvalancheResources.AvalancheCursors.HandMove;
      public Cursor RowDndCursor = AvalancheResources.AvalancheCursors.HandMoveVertical;
      #endregion

      #region inplace edit data
      private int myIpeRowIndex = -1;
      private int myIpeColIndex = -1;
      private IInPlaceEditor myInPlaceEditor;
      private bool myIpeFullRow;
      #endregion

      private SGridSizeInfo myPrintSizeInfo = default(SGridSizeInfo);

      #region paint throttler
      private bool myUseGdi = false;
      private bool myUseGdiDoubleBuffer = false;
      private int myPaintThrottlePeriodMs;
      private GridPaintThrottler myPaintThrottler = null;
      #endregion

      #region cell kits
      private CellKitPair myHeaderCellKit;
      private CellKitPair myRowHeaderCellKit;
      private CellKitPair myDefaultCellKit;
      private CellKitPair myAltCellKit;
      #endregion

      #region rows and columns
      private GridColumnHeaderCollection myColumns;
      private GridRowHeaderCollection myRows;
      private int myBlockedColumnCount;
      private int myNonScrollableColumnCount;
      /// <summary>
      /// Number of empty rows (rows with a null ExtId) kept at the end of the grid; a negative
      /// value turns this upkeep off.
      /// </summary>
      private int myNumTrailingRows = 1;
      private bool myRemoveExtraTrailingRows = true;
      #endregion

      #region scroll bars
      private HScrollBarWoutFontHandleLeak myHScrollBar;
      private VScrollBarWoutFontHandleLeak myVScrollBar;
      private Button myCornerButton;
      private bool myHideScrollbars;
      #endregion

      #region headers
      private bool mySelectColumnHeaderOnMouseOver;
      private bool myHighlightCurrentHeaderCell;
      private int myHeaderHeight;
      private bool myWasMouseOverHeader;
      public GridColumnHeaderGroup[] ColumnHeaderGroups;
      #endregion

      #region drawing
      private bool myInDrawAll;
      private GridControlDrawCache myDrawAllCache;
      private Size myPrvGridSize = new Size(0, 0);
      private int myPrvWidth;
      private bool myPrvVSBVisible;
      private bool myIsMouseIn;
      #endregion

      #region sources
      private IGridRowSource myRowSource;
      private IGridCellSource myCellSource;
      private IGridMixedSource myMixedSource;
      private IGridRowHeaderCellSource myRowHeaderCellSource;
      private IGridContextMenuSource myContextMenuSource;
      private IGridInPlaceEditSource myInPlaceEditSource;
      private IGridFontSizeFitter myFontSizeFitter;
      private IGridSystemDnDHandler mySystemDnDHandler;
      private IGridCellDnDSource myGridCellDnDSource;
      #endregion

      private Form mySavedParentForm;

      #region auto fit
      private bool myAutoFitColumns;
      private bool myAutoFitFont;
      #endregion

      private LocalKeyboardMapper myKbdMapper;

      #region row and column dnd state
      private SColumnDndInfo myColumnDndInfo;
      private SRowDndInfo myRowDndInfo;
      private bool mySystemDnDActive;
      private bool myAmIDragSource;
      private bool myRowDndFullSelect;
      private DNDFeedbackPainter myDNDPainter;
      #endregion

      #region printing
      private SGridRangeInfo[] myPrintPages;
      private int myNextPrintPage;
      private CellComposer[] myPageCellGroups;
      private Bitmap[] myPrintHeaderGroupBitmaps;
      private SHeaderGroupPortionInfo[] myHeaderGroupPortionInfos;
      #endregion

      #region selection extension
      private bool myInSelectionExtensionMode;
      private CommonTimer mySelectionExtensionTimer;
      private Size myAutoSelectionExtensionSize = new Size(0, 0);
      #endregion

      #endregion

      #region constructors

      public GridControl()
      {
         InitCellDrawKit();
         InitControl();
      }

      /// <summary>
      /// The paint throttler and the cell kits are released whether or not disposing is true; the
      /// rows, columns and scroll bars are torn down only on an explicit dispose. The in-place
      /// editor is closed before teardown so that it no longer refers to rows that are about to be
      /// cleared.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing) GC.SuppressFinalize(this);

         if (myPaintThrottler != null)
         {
            myPaintThrottler.Dispose();
            myPaintThrottler = null;
         }

         SuspendLayout();

         CloseInPlaceEditor(false);

         if (disposing)
         {
            DeinitControl();
         }

         // Each kit is nulled after disposal so that a second Dispose call skips it.
         if (myHeaderCellKit != null)
         {
            myHeaderCellKit.Dispose();
            myHeaderCellKit = null;
         }
         if (myRowHeaderCellKit != null)
         {
            myRowHeaderCellKit.Dispose();
            myRowHeaderCellKit = null;
         }
         if (myDefaultCellKit != null)
         {
            myDefaultCellKit.Dispose();
            myDefaultCellKit = null;
         }
         if (myAltCellKit != null)
         {
            myAltCellKit.Dispose();
            myAltCellKit = null;
         }

         mySelectionExtensionTimer.Dispose();

         base.Dispose(disposing);
      }

      /// <summary>
      /// Creates the collections before the scroll bars, and the scroll bars before their cursors
      /// are set, because each step uses the objects made just before it.
      /// </summary>
      private void InitControl()
      {
         SetStyle(ControlStyles.DoubleBuffer, true);

         myColumns = new GridColumnHeaderCollection(this);
         myRows = new GridRowHeaderCollection(this);

         initScrollBars();

         myHScrollBar.Cursor = AvalancheResources.AvalancheCursors.Default;
         myVScrollBar.Cursor = AvalancheResources.AvalancheCursors.Default;
         myCornerButton.Cursor = AvalancheResources.AvalancheCursors.Default;

         // Timer with an interval value of 100 that drives OnSelectionExtensionTimer for automatic
         // selection extension.
         mySelectionExtensionTimer = new CommonTimer(100, OnSelectionExtensionTimer);

         myDrawAllCache = new GridControlDrawCache(this);
			EnableSymbolDnD = true;
      }

      private void DeinitControl()
      {
         myRows.Clear();
         myColumns.Clear();
         deinitScrollBars();
      }

      #endregion

      #region row and column header visibility

      /// <summary>
      /// ERowHeaderStyle is an enum which allows us to select
      /// among differnet ways to manage (completly visible, only
      /// partially visible, not visible) the row's header cells:
      /// if the value is "Hidden" we speak of a grid with no
      /// row header and so the grid column width is horizontally
      /// maximized (no horizontal space is used by a row header),
      /// otherwise a generic grid column width is reduced due
      /// the space occupied by the grid row header.
      /// </summary>
      public ERowHeaderStyle RowHeaderStyle
      {
         get
         {
            return myRowHeaderStyle;
         }
         set
         {
            if (value == myRowHeaderStyle)
            {
               return;
            }
            else
            {
               myRowHeaderStyle = value;
               OnGridStructChanged();
            }
         }
      }

      public bool RowHeaderVisible => RowHeaderStyle != ERowHeaderStyle.Hidden;

      public bool ColumnHeaderVisible
      {
         get
         {
            return myColumnHeaderVisible;
         }
         set
         {
            if (value == myColumnHeaderVisible)
            {
               return;
            }
            else
            {
               myColumnHeaderVisible = value;
               OnGridStructChanged();
            }
         }
      }

      private int myRowHeaderWidth = 10;

      /// <summary>
      /// Derives the header width from the row height. For example, a 16-pixel row gives 0 when
      /// Hidden, 16 when Empty and 32 when RowNumber; Custom uses the width from the row header
      /// cell source, or the row height when no source is set.
      /// </summary>
      private int calcRowHeaderWidth(int rowHeight, ERowHeaderStyle rhStyle)
      {
         switch (rhStyle)
         {
            case ERowHeaderStyle.Hidden: return 0;
            case ERowHeaderStyle.Empty: return rowHeight;
            case ERowHeaderStyle.RowNumber: return 2 * rowHeight;
            case ERowHeaderStyle.Custom: return myRowHeaderCellSource != null ? myRowHeaderCellSource.RowHeaderCellSize.Width : rowHeight;
            default: return 0;
         }
      }

      private Size calcRowHeaderSize(UniGraphics g)
      {
         // A custom source supplies both dimensions; otherwise the height is that of a sample "X"
         // measured with the default cell kit, and the width follows from that height.
         if (RowHeaderStyle == ERowHeaderStyle.Custom && myRowHeaderCellSource != null)
         {
            return myRowHeaderCellSource.RowHeaderCellSize;
         }
         int h = myDefaultCellKit.Measure(g, "X").Height;
         return new Size(calcRowHeaderWidth(h, RowHeaderStyle), h);
      }

      private Size calcRowHeaderSize()
      {
         using (UniGraphics g = new UniGraphics(this))
         {
            return calcRowHeaderSize(g);
         }
      }

      /// <summary>
      /// Row index -1 stands for the header row. For data rows the rectangle grows by one
      /// horizontal grid line so that the header cell also covers the line below it. Rectangle is a
      /// struct, so this change does not reach the caller. RowNumber shows 1-based numbers, so row
      /// 0 is drawn as "1".
      /// </summary>
      private void drawRowHeader(UniGraphics g, Rectangle drawRect, int rowIndex)
      {
         if (rowIndex >= 0) drawRect.Height += HGridLinesWidth;
         switch (RowHeaderStyle)
         {
            default: return;
            case ERowHeaderStyle.Empty:
               myRowHeaderCellKit.Draw(g, drawRect, "", false);
               break;
            case ERowHeaderStyle.RowNumber:
               myRowHeaderCellKit.Draw(g, drawRect, (rowIndex + 1).ToString(), false);
               break;
            case ERowHeaderStyle.Custom:
               if (myRowHeaderCellSource != null)
               {
                  myRowHeaderCellSource.DrawRowHeaderCell(g, drawRect, rowIndex);
               }
               break;
         }
      }

      private void setRowHeaderWidth(UniGraphics g)
      {
         myRowHeaderWidth = calcRowHeaderSize(g).Width;
      }

      /// <summary>
      /// Returns true only when the recalculated width differs from the stored one, so callers can
      /// tell whether the layout moved.
      /// </summary>
      private bool setRowHeaderWidth()
      {
         using (UniGraphics g = new UniGraphics(this))
         {
            int oldW = myRowHeaderWidth;
            myRowHeaderWidth = calcRowHeaderSize(g).Width;
            bool b = oldW != myRowHeaderWidth; return b;
         }
      }
      #endregion

      #region row and column validation

      /// <summary>
      /// With hdrRow set, index -1 (the column header row) also counts as valid; the valid range is
      /// then -1 through Count-1.
      /// </summary>
      public bool IsRowValid(int rowIndex, bool hdrRow)
      {
         if (hdrRow) return -1 <= rowIndex && rowIndex < myRows.Count;
         else return 0 <= rowIndex && rowIndex < myRows.Count;
      }

      public bool IsRowValid(int rowIndex)
      {
         return IsRowValid(rowIndex, false);
      }

      public bool IsColumnValid(int colIndex, bool hdrCol)
      {
         // Column -1 denotes the row header column and is accepted only when hdrCol is set and the
         // row header is shown.
         if (hdrCol && RowHeaderVisible) return -1 <= colIndex && colIndex < myColumns.Count;
         else return 0 <= colIndex && colIndex < myColumns.Count;
      }

      public bool IsColumnValid(int colIndex)
      {
         return IsColumnValid(colIndex, false);
      }

      public bool IsCellValid(int rowIndex, int colIndex, bool hdrCell)
      {
         return IsRowValid(rowIndex, hdrCell) && IsColumnValid(colIndex, hdrCell);
      }

      public bool IsCellValid(int rowIndex, int colIndex)
      {
         return IsCellValid(rowIndex, colIndex, false);
      }

      #region before insert or delete operation you may want to check if an insert position is valid or not

      /// <summary>
      /// Insertion positions may equal Count, which means appending at the end; this is one more
      /// than IsRowValid allows.
      /// </summary>
      private bool isRowPositionValid(int rowIndex, bool hdrRow)
      {
         if (hdrRow) return -1 <= rowIndex && rowIndex <= myRows.Count;
         else return 0 <= rowIndex && rowIndex <= myRows.Count;
      }

      private bool isRowPositionValid(int rowIndex)
      {
         return isRowPositionValid(rowIndex, false);
      }

      private bool isColumnPositionValid(int colIndex, bool hdrCol)
      {
         if (hdrCol && RowHeaderVisible) return -1 <= colIndex && colIndex <= myColumns.Count;
         else return 0 <= colIndex && colIndex <= myColumns.Count;
      }

      private bool isColumnPositionValid(int colIndex)
      {
         return isColumnPositionValid(colIndex, false);
      }

      private bool isCellPositionValid(int rowIndex, int colIndex, bool hdrCell)
      {
         return isRowPositionValid(rowIndex, hdrCell) && isColumnPositionValid(colIndex, hdrCell);
      }

      private bool isCellPositionValid(int rowIndex, int colIndex)
      {
         return isCellPositionValid(rowIndex, colIndex, false);
      }

      #endregion

      #region bookmarks

      /// <summary>
      /// The column index must be in range and must not be the header column; the bookmark then
      /// tracks that column through later inserts and deletes.
      /// </summary>
      public Bookmark GetColumnBookmark(int colIndex)
      {
         Param.check(IsColumnValid(colIndex));
         return myColNtf.CreateBookmark(colIndex);
      }

      public Bookmark GetRowBookmark(int rowIndex)
      {
         Param.check(IsRowValid(rowIndex));
         return myRowNtf.CreateBookmark(rowIndex);
      }

      #endregion

      #endregion

      #region drawing info

      /// <summary>
      /// The setter disposes the old kit and stores a clone, so the caller keeps ownership of the
      /// kit it passes in. It then adjusts the header font and rebuilds the row header kit, which
      /// has no setter of its own, before recalculating the grid.
      /// </summary>
      public CellKitPair HeaderCellKit
      {
         get
         {
            return myHeaderCellKit;
         }
         set
         {
            if (myHeaderCellKit != null)
            {
               myHeaderCellKit.Dispose();
            }
            myHeaderCellKit = value.Clone();
            AdjustHeaderCellFont();
            InitRowHeaderCellKit();
            OnGridStructChanged();
         }
      }

      public CellKitPair RowHeaderCellKit => myRowHeaderCellKit;

      public CellKitPair DefaultCellKit
      {
         get
         {
            return myDefaultCellKit;
         }
         set
         {
            if (myDefaultCellKit != null)
            {
               myDefaultCellKit.Dispose();
            }
            myDefaultCellKit = value.Clone();
            AdjustHeaderCellFont();
            InitRowHeaderCellKit();
            OnGridStructChanged();
         }
      }

      public CellKitPair AltCellKit
      {
         get
         {
            return myAltCellKit;
         }
         set
         {
            if (myAltCellKit != null)
            {
               myAltCellKit.Dispose();
            }
            myAltCellKit = value.Clone();
            OnGridStructChanged();
         }
      }

      /// <summary>
      /// Zero turns alternate styling off. A positive value N switches kits every N rows. A
      /// negative value puts the alternate kit on rows that have no ExtId.
      /// </summary>
      private int myAltCount;

      public int AltCount
      {
         get
         {
            return myAltCount;
         }
         // Triggers a full recalculation on every set, including when the value does not change.
         set
         {
            myAltCount = value;
            OnGridStructChanged();
         }
      }

      /// <summary>
      /// Positive-count example: with myAltCount = 2, rows 0 and 1 give (0/2)%2 = 0 and use the
      /// default kit, rows 2 and 3 give 1 and use the alternate kit, and rows 4 and 5 go back to
      /// the default.
      /// </summary>
      private bool useAltCellKit(int rowIndex)
      {
         Param.Check(IsRowValid(rowIndex));

         if (myAltCount == 0) return false;

         //Alt rows when the row has no symbol
         if(myAltCount < 0)
	         return myRows[rowIndex].ExtId == null;

         return (rowIndex / myAltCount) % 2 == 1;
      }

      /// <summary>
      /// Returns a fresh clone, adjusted by the row's own ModifyCellKit, so the caller owns it and
      /// the shared default and alternate kits stay unchanged.
      /// </summary>
      public CellKitPair GetRowKit(int rowIndex)
      {
         Param.Check(IsRowValid(rowIndex));
         GridRowHeader row = myRows[rowIndex];
         CellKitPair kit = (useAltCellKit(rowIndex) ? myAltCellKit : myDefaultCellKit).Clone();
         row.ModifyCellKit(ref kit);
         return kit;
      }

      public CellKitPair GetEmptyRowKit(int rowIndex)
      {
         Param.Check(IsRowValid(rowIndex));
         // When myAltCount is -1 the plain alternate kit is returned, without the row's own
         // changes; any other value gives the same result as GetRowKit.
         return myAltCount == -1 ? myAltCellKit.Clone() : GetRowKit(rowIndex);
      }

      /// <summary>
      /// Column changes are applied on top of the row's kit, so where both set the same attribute
      /// the column wins.
      /// </summary>
      public CellKitPair GetCellKit(int rowIndex, int colIndex)
      {
         Param.check(IsCellValid(rowIndex, colIndex));
         GridColumnHeader col = myColumns[colIndex];
         CellKitPair kit = GetRowKit(rowIndex);
         col.ModifyCellKit(ref kit);
         return kit;
      }

      #endregion

      #region empty row handling

      /// <summary>
      /// Counts rows with a null ExtId backwards from the last row until it meets one that has an
      /// ExtId. For ExtIds [a, null, b, null, null] the result is 2.
      /// </summary>
      private int getTrailingEmptyRowCount()
      {
         int n = 0;
         for (int i = myRows.Count - 1; i >= 0; i--)
         {
            if (myRows[i].ExtId != null) break;
            n++;
         }
         return n;
      }

      /// <summary>
      /// Example: with myNumTrailingRows = 1 and three trailing empty rows, the last two rows are
      /// deleted, but only if RemoveExtraTrailingRows is set; with zero trailing empty rows, one
      /// row is appended. These edits run inside recalcGrid, where myInternalBlock stops them from
      /// recursing.
      /// </summary>
      private void keepEmptyRowCount()
      {
         if (myNumTrailingRows < 0) return;
         int n = getTrailingEmptyRowCount();
         if (myNumTrailingRows > n)
         {
            AppendEmptyRows(myNumTrailingRows - n);
         }
         else if (myRemoveExtraTrailingRows && myNumTrailingRows < n)
         {
            int nExtraTrailingCount = n - myNumTrailingRows;
            DeleteRows(myRows.Count - nExtraTrailingCount, nExtraTrailingCount);
         }
      }

      public int TrailingEmptyRowsCount
      {
         get
         {
            return myNumTrailingRows;
         }
         set
         {
            myNumTrailingRows = value;
            OnGridStructChanged();
         }
      }

      public bool RemoveExtraTrailingRows
      {
         get
         {
            return myRemoveExtraTrailingRows;
         }
         set
         {
            myRemoveExtraTrailingRows = value;
            OnGridStructChanged();
         }
      }

      #endregion

      #region structural changes

      /// <summary>
      /// Unlike the public IsGridStructureSuspended, this also counts disposal and the
      /// total-suspend flag.
      /// </summary>
      private bool GridStructureSuspended
      {
         get
         {
            return Disposing || myGridStructChangeCounter > 0 || myGridStructTotalSuspend;
         }
      }

      public event GenericGridEventHandler GridStructureChangedEvent;

      /// <summary>
      /// recalcGrid runs with myInternalBlock set, so the row edits it makes do not start another
      /// recalculation. The throttler is reset before the forced repaint, and subscribers are
      /// notified only after layout and painting are done.
      /// </summary>
      protected internal void OnGridStructChanged()
      {
         if (Disposing || GridStructureSuspended || myInternalBlock) return;

         myInternalBlock = true;
         recalcGrid();
         myInternalBlock = false;

         if (myPaintThrottler != null) myPaintThrottler.Reset();
         InvalidateAll();
         FlushInvalidations(false);

         if (GridStructureChangedEvent != null) GridStructureChangedEvent(this);
      }

      public event GenericGridEventHandler RowDndFinishedEvent;

      protected virtual void OnRowDndFinished()
      {
         if (RowDndFinishedEvent != null) RowDndFinishedEvent(this);
      }

      public event GenericGridEventHandler ColumnDndFinishedEvent;

      protected virtual void OnColumnDndFinished()
      {
         if (ColumnDndFinishedEvent != null) ColumnDndFinishedEvent(this);
      }

      public event GenericGridEventHandler RowResizingFinishedEvent;

      protected virtual void OnRowResizingFinished()
      {
         if (RowResizingFinishedEvent != null) RowResizingFinishedEvent(this);
      }

      public event GenericGridEventHandler ColumnResizingFinishedEvent;

      protected virtual void OnColumnResizingFinished()
      {
         if (ColumnResizingFinishedEvent != null) ColumnResizingFinishedEvent(this);
      }

      /// <summary>
      /// Does nothing while the control is hidden. Otherwise it resizes the scroll range and, when
      /// auto-fit is on, spreads the columns over the new width.
      /// </summary>
      protected internal void OnGridResized(bool widthChanged)
      {
         if (!Visible) return;
         AdjustScroller();
         if (AutoFitColumns) internalAdjustAllColumnWidths();
      }

      /// <summary>
      /// The order of these steps matters. Trailing rows are fixed first so the scroller sees the
      /// final row count. The scroller is then adjusted once to record whether the vertical scroll
      /// bar is shown. After fonts, row headers, column widths and row heights are recalculated,
      /// the scroller is adjusted again. If the bar has appeared or disappeared, the usable width
      /// has changed, so the columns are fitted a second time.
      /// </summary>
      private void recalcGrid()
      {
         float oldFontResizeRatio = FontResizeRatio;
         // The font ratio is kept only when both column and font auto-fit are on; otherwise text
         // is drawn at normal size.
         if (!AutoFitColumns || !AutoFitFont) FontResizeRatio = 1.0f;

         keepEmptyRowCount();

         AdjustScroller();
         bool oldVSB = myVScrollBar.Visible;

         reinitSelection(true);

         AdjustHeaderCellFont();
         InitRowHeaderCellKit();
         setRowHeaderWidth();

         if (AutoFitColumns)
         {
            internalAdjustAllColumnWidths();
         }

         // The row header kit is refitted only when auto-fit actually changed the font ratio.
         if (oldFontResizeRatio != FontResizeRatio)
         {
            FitRowHeaderCellKit();
         }

         QuickAutoSizeAllRows();

         AdjustScroller();
         bool newVSB = myVScrollBar.Visible;
         if (oldVSB != newVSB && AutoFitColumns)
         {
            internalAdjustAllColumnWidths();
         }
      }

      /// <summary>
      /// Calls must be paired with gridStructChangeEnd. Each end call tries to recalculate, but the
      /// work only happens once the counter is back to zero, which is the outermost end.
      /// </summary>
      protected internal void gridStructChangeStart()
      {
         myGridStructChangeCounter++;
      }

      protected internal void gridStructChangeEnd()
      {
         myGridStructChangeCounter--;
         OnGridStructChanged();
      }

      /// <summary>
      /// Public form of the nesting counter. Every call needs a matching ResumeGridStructure, or
      /// the grid stops recalculating and repainting after structural edits.
      /// </summary>
      public void SuspendGridStructure()
      {
         gridStructChangeStart();
      }

      public void ResumeGridStructure()
      {
         gridStructChangeEnd();
      }

      public bool IsGridStructureSuspended
      {
         get { return myGridStructChangeCounter > 0; }
      }

      /// <summary>
      /// Wrapping both deletions in one bracket gives a single recalculation instead of one per
      /// deletion.
      /// </summary>
      public void DeleteGrid()
      {
         gridStructChangeStart();
         DeleteAllRows();
         DeleteAllColumns();
         gridStructChangeEnd();
      }

      public void ClearGrid()
      {
         gridStructChangeStart();
         ClearAllRows();
         ClearAllColumns();
         gridStructChangeEnd();
      }

      /// <summary>
      /// Replaces the whole grid with nRows by nCols empty cells. The outer bracket keeps the
      /// nested delete and append calls from recalculating separately. The final recalculation can
      /// still add or remove trailing empty rows.
      /// </summary>
      public void CreateEmptyGrid(int nRows, int nCols)
      {
         Param.check(nRows >= 0 && nCols >= 0);
         gridStructChangeStart();
         DeleteGrid();
         AppendEmptyRows(nRows);
         AppendEmptyColumns(nCols);
         gridStructChangeEnd();
      }

      public void AppendRow(GridRowHeader rowHdr)
      {
         InsertRowAt(rowHdr, myRows.Count);
      }

      public void AppendRows(GridRowHeader[] rowHdrs)
      {
         InsertRowsAt(rowHdrs, myRows.Count);
      }

      public void AppendEmptyRow()
      {
         InsertEmptyRowAt(myRows.Count);
      }

      public void AppendEmptyRows(int rowCnt)
      {
         InsertEmptyRowsAt(myRows.Count, rowCnt);
      }

      /// <summary>
      /// An index past the end is allowed; the gap is first filled with empty rows, so inserting at
      /// 5 into a 3-row grid adds rows 3 and 4 and then places the row at 5. A row with no positive
      /// height gets the taller of the default text height and the row header height.
      /// </summary>
      public void InsertRowAt(GridRowHeader rowHdr, int rowIndex)
      {
         Param.check(0 <= rowIndex);

         gridStructChangeStart();
         if (rowIndex > myRows.Count)
         {
            AppendEmptyRows(rowIndex - myRows.Count);
         }
         if (rowHdr.Height <= 0)
         {
            using (UniGraphics g = new UniGraphics(this))
            {
               Size sz = myDefaultCellKit.Measure(g, "");
               int h = sz.Height;
               int hRowHdr = calcRowHeaderSize(g).Height;
               rowHdr.Height = Math.Max(h, hRowHdr);
            }
         }
         myRows.AddAt(rowIndex, rowHdr);
         myRowNtf.Insert(rowIndex, 1);
         gridStructChangeEnd();
      }

      /// <summary>
      /// The notifier is switched off while rows are inserted one by one, then told once about the
      /// whole block. This keeps bookmarks from being shifted for every single row.
      /// </summary>
      public void InsertRowsAt(GridRowHeader[] rowHdrs, int rowIndex)
      {
         Param.check(0 <= rowIndex);
         gridStructChangeStart();
         myRowNtf.Disable();
         for (int i = 0; i < rowHdrs.Length; i++)
         {
            InsertRowAt(rowHdrs[i], rowIndex + i);
         }
         myRowNtf.Enable();
         myRowNtf.Insert(rowIndex, rowHdrs.Length);
         gridStructChangeEnd();
      }

      public void InsertEmptyRowAt(int rowIndex)
      {
         Param.check(0 <= rowIndex);
         GridRowHeader rowHdr = new GridRowHeader();
         InsertRowAt(rowHdr, rowIndex);
      }

      /// <summary>
      /// Uses the same disable, loop, then single-notify pattern as InsertRowsAt. A rowCnt of zero
      /// or less inserts nothing.
      /// </summary>
      public void InsertEmptyRowsAt(int fromRowIndex, int rowCnt)
      {
         Param.check(0 <= fromRowIndex);
         gridStructChangeStart();
         myRowNtf.Disable();
         for (int i = 0; i < rowCnt; i++)
         {
            InsertEmptyRowAt(fromRowIndex + i);
         }
         myRowNtf.Enable();
         myRowNtf.Insert(fromRowIndex, rowCnt);
         gridStructChangeEnd();
      }

      public void DeleteRow(int rowIndex)
      {
         Param.check(IsRowValid(rowIndex));
         gridStructChangeStart();
         myRows.RemoveAt(rowIndex);
         myRowNtf.Delete(rowIndex, 1);
         gridStructChangeEnd();
      }

      /// <summary>
      /// Both the first and the last index in the range must be valid rows. Deleting at
      /// fromRowIndex rowCnt times removes the block, because each deletion moves the next row down
      /// into that index.
      /// </summary>
      public void DeleteRows(int fromRowIndex, int rowCnt)
      {
         Param.check(IsRowValid(fromRowIndex) && IsRowValid(fromRowIndex + rowCnt - 1));
         gridStructChangeStart();
         myRowNtf.Disable();
         for (int i = 0; i < rowCnt; i++)
         {
            DeleteRow(fromRowIndex);
         }
         myRowNtf.Enable();
         myRowNtf.Delete(fromRowIndex, rowCnt);
         gridStructChangeEnd();
      }

      public void OverwriteRow(int rowIndex, GridRowHeader rowHdr)
      {
         Param.check(IsRowValid(rowIndex));
         gridStructChangeStart();
         DeleteRow(rowIndex);
         InsertRowAt(rowHdr, rowIndex);
         gridStructChangeEnd();
      }

      /// <summary>
      /// Replaces one row with a block, so the row count grows by rowHdrs.Length - 1; an empty
      /// array simply deletes the row.
      /// </summary>
      public void OverwriteRow(int rowIndex, GridRowHeader[] rowHdrs)
      {
         Param.check(IsRowValid(rowIndex));
         gridStructChangeStart();
         DeleteRow(rowIndex);
         InsertRowsAt(rowHdrs, rowIndex);
         gridStructChangeEnd();
      }

      public void DeleteAllRows()
      {
         gridStructChangeStart();
         myRows.Clear();
         myRowNtf.DeleteAll();
         gridStructChangeEnd();
      }

      /// <summary>
      /// Empties the row's contents but keeps the row and its position; the notifier is told that
      /// the row was cleared, not deleted.
      /// </summary>
      public void ClearRow(int rowIndex)
      {
         Param.check(IsRowValid(rowIndex));
         gridStructChangeStart();
         myRows[rowIndex].clear();
         myRowNtf.Clear(rowIndex, 1);
         gridStructChangeEnd();
      }

      #endregion
   }
}
