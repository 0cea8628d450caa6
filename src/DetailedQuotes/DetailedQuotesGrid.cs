/*
 * A Windows Forms control that lays out up to MaxCellIndex + 1 quote fields from a
 * DetailedQuotesDataSource in a grid filled column by column. Rows are sized to the control's
 * height, and the grid scrolls sideways through columns whose widths are measured from their
 * contents. Painting, hit-testing and scrolling share the same index arithmetic (ConvertToIndex
 * and ConvertToPoint), the same origin, and the same column-width and visible-range fields, so
 * RecalculateCellSizes must run before the range and scroll-bar calculations that read those
 * widths. Mouse and keyboard input move a current cell and an anchored selection. In edit mode a
 * drop-down of available fields opens over a cell, and field changes, deletions and template
 * switches go to the undo buffer as action objects. Drag and drop is delegated to an
 * IDQDnDHandler, while this control draws the insertion marker and picks move or copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System. Linq;
using System. Runtime. Serialization;
using System.Windows.Forms;
using DetailedQuotes. Actions;
using DalleZo. Avalanche;
using DalleZo. Avalanche. DataExchange;
using DalleZo. Avalanche. RecordSuite;
using DalleZo. Utility;
using DalleZo. Utility. Serialization;
using DalleZo. Utility. Undo;

namespace DetailedQuotes
{
    public class DetailedQuotesGrid : UserControl, ISerializable
    {
        /// <summary>
        /// Sentinel (-1, -1) meaning "no cell". CellFromXY, ConvertToPoint and the marker, hover
        /// and click fields all use it, so comparing against it decides whether a point lies on the
        /// grid.
        /// </summary>
        private static readonly Point EMPTYORG = new Point(-1, -1);

        private DateTime lastSelectionScrollTime = DateTime.Now;
        private Point lastLocation = new Point(0, 0);
        private IContainer components;
        private VScrollBar myVScroll;
        private ToolTip myToolTip;
        /// <summary>
        /// Fields whose value text DrawRecord colours by sign (up, down or zero colour) instead of
        /// the general text colour.
        /// </summary>
        private readonly HashSet<RecordField> ColoredRecords = new HashSet<RecordField> { StandardRecordFields.NET_CHANGE, StandardRecordFields.PERCENT_CHANGE };
        private ComboBox cbParameters;
        private readonly ContextMenu menu = new ContextMenu();
        private HScrollBar myHScroll;
        private bool isMenuVisible;

        private StatusControl myStatusControl;
        private bool myEditMode;
        private bool myShowStatus;
        private Point myLastClickedCell = EMPTYORG;
        /// <summary>
        /// Cell drawn with the insertion outline while a drag is over the grid; EMPTYORG when there
        /// is none.
        /// </summary>
        private Point myInsertionMarkerPosition = EMPTYORG;
        /// <summary>
        /// Last cell under the pointer, read by UpdateToolTip to choose the tip text.
        /// </summary>
        private Point myMouseHoverCell = EMPTYORG;
        private int myColumnCount;
        private int myRowCount;
        /// <summary>
        /// Number of columns and rows that fit wholly in the client area, set by
        /// CalculateWholeCellsRange. It gives the scroll bars their large change and drives the
        /// keep-visible logic in the AdjustOriginFor methods.
        /// </summary>
        private Size myWholeCellsRange = new Size(0, 0);
        /// <summary>
        /// Per-column pixel widths rebuilt by RecalculateCellSizes. Until the first measurement it
        /// is null: GetColumnWidth then falls back to myCellWidth, while GetColumnPosition and
        /// GetColumnIndex return -1.
        /// </summary>
        private List<int> columnWidths;
        private Size myScrollDisplacement = new Size(0, 0);
        private Point myMouseDownPos = EMPTYORG;
        private Point myMousePosition;
        private string prevText;
        private PopupMenuItemsDelegateType myPopupMenuItemsDelegate;
        private DetailedQuotesDataSource myDataSource;
        private DetailedQuotesProperties myProperties;

        private int myCellWidth;
        private int myCellHeight;
        /// <summary>
        /// Top-left visible cell as (column, row). X is the horizontal scroll position in whole
        /// columns; Y is reset to 0 whenever CalculateGridDimensions runs.
        /// </summary>
        private Point myOrigin;
        private string[] myDNDSymbols = new string[0];
        /// <summary>
        /// Linear column-major index of the current cell. A value of -1, or any value past
        /// MaxCellIndex, means there is no current cell, and myCurrentCell then yields EMPTYORG.
        /// </summary>
        private int myCurrentCellIndex;
        /// <summary>
        /// Anchor index for shift and drag selections; SelectRange spans from here to the current
        /// index.
        /// </summary>
        private int mySelectionStart;
        private MouseButtons myLastButton;
        private bool myMouseSelecting;
        /// <summary>
        /// Exists only while a drag is over the grid and is null otherwise.
        /// </summary>
        private Timer myDnDTimer;
        private Timer myToolTipTimer;
        /// <summary>
        /// Set when the mouse goes down inside the existing selection of an editable grid. A drag
        /// starts only once the pointer then moves beyond the system drag size.
        /// </summary>
        private bool myCanStartDnD;
        /// <summary>
        /// True only while DoSystemDragDrop is inside DoDragDrop, so drop targeting and the
        /// move/copy choice can recognise a drag that started from this grid.
        /// </summary>
        private bool myAmIDragSource;
        private IDQDnDHandler mySystemDnDHandler;
        private DNDFeedbackPainter myDNDPainter;

        /// <summary>
        /// Current cell as (column, row), derived from myCurrentCellIndex on every read so it
        /// cannot drift from the index. It is EMPTYORG without a data source.
        /// </summary>
        private Point myCurrentCell
        {
            get
            {
                if (DataSource == null)
                    return EMPTYORG;
                return ConvertToPoint(myCurrentCellIndex);
            }
        }

        public DetailedQuotesGrid()
        {
            // Double buffering with AllPaintingInWmPaint lets OnPaint clear and redraw every cell
            // in one pass without visible erasing; Selectable lets the control take keyboard focus
            // for navigation.
            SetStyle(ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            InitializeComponent();
            menu.Collapse += menu_Collapse;
            menu.Popup += menu_Popup;

            // Tips are not shown on hover at once. Each mouse move restarts this 2-second timer,
            // and UpdateToolTip runs only after the pointer has rested that long.
            myToolTipTimer = new Timer();
            myToolTipTimer.Interval = 2000;
            myToolTipTimer.Tick += myToolTipTimer_Tick;

            // OnPaint and IsIndexInSelection read this list directly, so it is created before
            // anything can paint.
            SelectedIndices = new List<int>();
            myCellHeight = 23;
            myCellWidth = 150;
            MinimumSize = new Size(myCellWidth, 0);
            // Valid indices are 0..500, so there are 501 cells. CalculateGridDimensions splits
            // them into columns of RowCount cells; for example, 9 rows give ceil(501 / 9) = 56
            // columns.
            MaxCellIndex = 500;
            CalculateGridDimensions();

            SetScrollBarsVisibility();
            myHScroll.VisibleChanged += myHScroll_VisibleChanged;
            cbParameters.Format += cbParameters_Format;
            // A 7 x 7 indicator in the top-left corner that stays hidden until a non-zero status
            // code arrives while ShowStatus is on.
            myStatusControl = new StatusControl();
            myStatusControl.Location = new Point(0, 0);
            myStatusControl.Size = new Size(7, 7);
            myStatusControl.Visible = false;
            Controls.Add(myStatusControl);
        }

        /// <summary>
        /// One-shot: the timer is stopped after a single tick, and OnMouseMove restarts it on the
        /// next movement.
        /// </summary>
        private void myToolTipTimer_Tick(object sender, EventArgs e)
        {
            UpdateToolTip();
            myToolTipTimer.Stop();
        }

        private void menu_Popup(object sender, EventArgs e)
        {
            isMenuVisible = true;
        }

        /// <summary>
        /// OnMouseUp attaches the menu only while it is open, and this detaches it when it closes,
        /// so the control holds no standing context menu between right-clicks.
        /// </summary>
        private void menu_Collapse(object sender, EventArgs e)
        {
            isMenuVisible = false;
            ContextMenu = null;
        }

        /// <summary>
        /// Write-only. The indicator becomes visible only when ShowStatus is set and the new status
        /// has a non-zero code.
        /// </summary>
        public StatusHolder Status
        {
            set
            {
                myStatusControl.Status = value;
                myStatusControl.Visible = ShowStatus && !(myStatusControl.Status.StatusCode == 0);
            }
        }

        /// <summary>
        /// Setting the mode either way closes any open field editor without saving its choice.
        /// </summary>
        public bool EditMode
        {
            get => myEditMode;
            set
            {
                myEditMode = value;
                ExitEditMode(false);
            }
        }

        /// <summary>
        /// Editing needs edit mode plus a data source that has a symbol. The menu items, drag
        /// start, delete and editor opening all check this.
        /// </summary>
        public bool CanEdit => myEditMode && myDataSource != null && myDataSource.Symbol != null;

        public bool ShowStatus
        {
            get => myShowStatus;
            set
            {
                // A null status counts as showable here, so turning ShowStatus on before any
                // Status is assigned makes the indicator visible.
                myStatusControl.Visible = value && (myStatusControl.Status == null || !(myStatusControl.Status.StatusCode == 0));
                myShowStatus = value;
            }
        }

        /// <summary>
        /// Showing or hiding the horizontal bar changes the usable height, so the row count, column
        /// count and scroll ranges are recomputed.
        /// </summary>
        private void myHScroll_VisibleChanged(object sender, EventArgs e)
        {
            CalculateGridDimensions();
            CalculateScrollers();
        }

        /// <summary>
        /// Reads back only the origin and current index written by GetObjectData, and the key names
        /// must match that method. Selection and column widths are not restored.
        /// </summary>
        public void Deserialize(SerializationInfo info, StreamingContext context)
        {
            var paramSet = (NamedValues)info.GetValue("QGDCParams", typeof(NamedValues));
            myOrigin = (Point)paramSet["Origin"];
            myCurrentCellIndex = (int)paramSet["Current"];
        }

        public IDQDnDHandler DnDHandler
        {
            set => mySystemDnDHandler = value;
        }

        public string[] DNDSymbols
        {
            set => myDNDSymbols = value;
        }

        /// <summary>
        /// Stores the origin and current cell index in a NamedValues set under QGDCParams, the same
        /// key Deserialize reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var paramSet = new NamedValues("QGDCParams");
            paramSet["Origin"] = myOrigin;
            paramSet["Current"] = myCurrentCellIndex;
            info.AddValue("QGDCParams", paramSet);
        }

        /// <summary>
        /// Shows each RecordField in the editor list by its caption rather than its default text.
        /// </summary>
        private void cbParameters_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.ListItem is RecordField)
                e.Value = (e.ListItem as RecordField).Caption;
        }

        /// <summary>
        /// The list is rebuilt every time it drops down, so it reflects fields added or removed
        /// since it was last opened.
        /// </summary>
        private void cbParameters_DropDown(object sender, EventArgs e)
        {
            RefreshCBFields();
        }

        /// <summary>
        /// Offers every presentable field of the data source's kit that is not already placed in a
        /// cell, so fields already shown are not offered again. The data source's Kit must be a
        /// RecordFacet, or the cast throws.
        /// </summary>
        private void RefreshCBFields()
        {
            var availableFields = ((RecordFacet)DataSource.Kit).GetFields().Where(f => f.IsPresentable && !DataSource.AddedFields.Select(af => af.RecordField).Contains(f)).ToList();
            cbParameters.Items.Clear();
            cbParameters.Items.AddRange(availableFields.ToArray());
        }

        /// <summary>
        /// Column-major: cells fill down a column before moving right. With RowCount 9, row 2 of
        /// column 3 is 9 * 3 + 2 = 29. Only the upper row bound is checked, so (-1, -1) gives
        /// -(RowCount + 1).
        /// </summary>
        public int ConvertToIndex(int row, int column)
        {
            if (row < RowCount)
                return RowCount * column + row;
            return -1;
        }

        /// <summary>
        /// Inverse of ConvertToIndex, returning (column, row): with RowCount 9, index 29 gives (3,
        /// 2). Indices below 0 or above MaxCellIndex give (-1, -1).
        /// </summary>
        public Point ConvertToPoint(int index)
        {
            if (index < 0 || index > MaxCellIndex)
                return new Point(-1, -1);
            return new Point(index / RowCount, index % RowCount);
        }

        /// <summary>
        /// Both bars are hidden when the properties turn scroll bars off. Otherwise the vertical
        /// bar stays hidden and the horizontal one is shown, including when no properties are set.
        /// Visible is written only on change, so VisibleChanged, which recomputes the grid, fires
        /// only when needed.
        /// </summary>
        private void SetScrollBarsVisibility()
        {
            if ((Properties != null) && !Properties.ShowScrollBars)
            {
                myVScroll.Visible = myHScroll.Visible = false;
                return;
            }

            myVScroll.Visible = false;
            bool hbVisible = Properties != null ? Properties.ShowScrollBars : true;
            if (hbVisible != myHScroll.Visible)
                myHScroll.Visible = hbVisible;
        }

        public int MaxColumnIndexForRow(int row)
        {
            if (row < RowCount - 1)
                return ColumnCount;
            return MaxCellIndex % ColumnCount - 1;
        }

        /// <summary>
        /// Syncs both scroll bars with the current origin. The horizontal range ends at
        /// MaxColumnForDisplay, and the origin is clamped so the last page still fits: with Maximum
        /// 10 and 4 whole columns, X stays within 0..7. The bar is disabled only when X is 0 and
        /// Maximum does not exceed the page.
        /// </summary>
        private void CalculateScrollers()
        {
            CalculateWindowCellRange(Width, Height);
            myVScroll.Maximum = RowCount - 1;
            myVScroll.Value = myOrigin.Y;
            myVScroll.LargeChange = myWholeCellsRange.Height;
            myHScroll.Maximum = MaxColumnForDisplay;
            myOrigin.X = Math.Max(0, Math.Min(myHScroll.Maximum - myWholeCellsRange.Width + 1, myOrigin.X));
            myHScroll.Value = myOrigin.X;
            myHScroll.LargeChange = myWholeCellsRange.Width;
            myHScroll.Enabled = (myOrigin.X > 0) || ((myHScroll.Maximum - myHScroll.LargeChange) > 0);
        }

        /// <summary>
        /// Rightmost column the horizontal bar must reach: the largest of the current cell's
        /// column, the column of the highest selected index, and the column of the highest index
        /// holding a field. The End key also uses it.
        /// </summary>
        private int MaxColumnForDisplay
        {
            get
            {
                var maxExistingIndex = myDataSource != null ? myDataSource.MaxExistingFieldIndex : 0;
                int maxSelectedColumn = 0;
                if (SelectedIndices != null && SelectedIndices.Count > 0)
                {
                    var selectedPoint = ConvertToPoint(SelectedIndices.Max());
                    maxSelectedColumn = selectedPoint.X;
                }
                var curCell = myCurrentCell;
                return Math.Max(Math.Max(curCell.X, maxSelectedColumn), ConvertToPoint(maxExistingIndex).X);
            }
        }

        /// <summary>
        /// Both arguments are ignored. Any change repaints the whole control and recomputes the
        /// scroll bars, whose range depends on the highest filled index.
        /// </summary>
        public void RefreshData(int index, EChangeType changeType)
        {
            Invalidate();
            CalculateScrollers();
        }

        public void RefreshData()
        {
            RefreshData(-1, EChangeType.InvalidateAll);
        }

        /// <summary>
        /// Counts columns at least partly visible from the origin, including the one cut by the
        /// right edge. With 150-pixel columns and 400 pixels of width, GetColumnIndex gives 2, so
        /// the range is 3. The height comes from myWholeCellsRange, which must be current.
        /// </summary>
        private Size CalculateWindowCellRange(int windowWidth, int windowHeight)
        {
            if (myCellWidth == 0 || myCellHeight == 0)
                return new Size(0, 0);
            return new Size(Math.Max(0, GetColumnIndex(windowWidth - (myVScroll.Visible ? myVScroll.Width : 0), myOrigin.X) - myOrigin.X + 1), myWholeCellsRange.Height);
        }

        public DetailedQuotesDataSource DataSource
        {
            get => myDataSource;
            set => myDataSource = value;
        }

        public PopupMenuItemsDelegateType PopupMenuItemsDelegate
        {
            set => myPopupMenuItemsDelegate = value;
        }

        private int ColumnCount
        {
            get => myColumnCount;
            set => myColumnCount = value;
        }

        private int RowCount
        {
            get => myRowCount;
            set => myRowCount = value;
        }

        /// <summary>
        /// Highest valid cell index. Cells past it are not painted, not hit by CellFromXY, and not
        /// reached by the Right or Down keys.
        /// </summary>
        private int MaxCellIndex { get; set; }

        /// <summary>
        /// Returns the stored origin as is; the cell range argument does not change the result.
        /// </summary>
        private Point AdjustedOrigin(Size cellRange)
        {
            return myOrigin;
        }

        /// <summary>
        /// Pins the scroll bars to the right and bottom edges at system sizes before the range and
        /// scroll calculations, which read the bars' sizes.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            myVScroll.Bounds = new Rectangle(Width - SystemInformation.VerticalScrollBarWidth, 0, SystemInformation.VerticalScrollBarWidth, Height);
            myHScroll.Bounds = new Rectangle(0, Height - SystemInformation.HorizontalScrollBarHeight, Width, SystemInformation.HorizontalScrollBarHeight);
            CalculateWholeCellsRange();
            CalculateScrollers();
        }

        /// <summary>
        /// The row count, and with it the whole cell-to-column mapping, follows the height. Any
        /// open editor is closed unsaved. Calling AdjustOriginForVisibleColumn with the current
        /// origin acts only through its last branch, which pulls the origin back when the view
        /// reaches past the last column.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (DataSource == null)
                return;
            CalculateGridDimensions();
            ExitEditMode(false);
            CalculateWholeCellsRange();
            AdjustOriginForVisibleColumn(myOrigin.X);
            Invalidate();
        }

        /// <summary>
        /// Rows are as many whole cell heights as fit above the horizontal bar, at least one;
        /// columns are just enough to hold MaxCellIndex + 1 cells. For example, height 235, bar 18
        /// and cell 23 give 217 / 23 = 9 rows and ceil(501 / 9) = 56 columns. The row origin is
        /// reset to 0 each time.
        /// </summary>
        private void CalculateGridDimensions()
        {
            myOrigin.Y = 0;
            if (myCellHeight != 0 && Height > myCellHeight)
                RowCount = Math.Max((Height - (myHScroll.Visible ? myHScroll.Height : 0)) / myCellHeight, 1);
            else
                RowCount = 1;
            ColumnCount = Math.Max((int)Math.Ceiling((float)(MaxCellIndex + 1) / RowCount), 1);
        }

        /// <summary>
        /// Unlike CalculateWindowCellRange, the width leaves out the column cut by the right edge
        /// (no + 1): 400 pixels of 150-wide columns gives 2. The width is forced to at least 1, so
        /// the keep-visible arithmetic always has a page. Without measured widths it falls to that
        /// minimum.
        /// </summary>
        private void CalculateWholeCellsRange()
        {
            if ((Height <= 0) || (Width <= 0) || (myCellWidth == 0) || (myCellHeight == 0))
                myWholeCellsRange = Size.Empty;
            else
                myWholeCellsRange = new Size(Math.Max(GetColumnIndex(Width - (myVScroll.Visible ? myVScroll.Width : 0), myOrigin.X) - myOrigin.X, 0), (Height - (myHScroll.Visible ? myHScroll.Height : 0)) / myCellHeight);
            if (myWholeCellsRange.Width == 0)
                myWholeCellsRange.Width = 1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (myCellHeight <= 0 || myCellWidth <= 0)
                return;

            // Column widths are re-measured on every paint, so they follow the current value text.
            // Rows, columns and scroll bars are recomputed only when the row height changed.
            bool isRecalculated = RecalculateCellSizes();
            if (isRecalculated)
            {
                CalculateWholeCellsRange();
                CalculateGridDimensions();
                CalculateScrollers();
            }

            var g = e.Graphics;
            g.FillRectangle(SystemBrushes.Control, 0, 0, Width, Height);
            var windowCellRange = CalculateWindowCellRange(Width, Height);

            Point origin = myOrigin;
            // The clip rectangle is turned into a first row and column so cells above and left of
            // the invalidated area are skipped. Columns here are estimated with the default cell
            // width, not the measured widths.
            int startingRow = Math.Max(origin.Y + e.ClipRectangle.Top / myCellHeight, 0);
            windowCellRange.Height -= e.ClipRectangle.Top / myCellHeight;
            int startingColumn = Math.Max(origin.X + e.ClipRectangle.Left / myCellWidth, 0);
            windowCellRange.Width -= e.ClipRectangle.Left / myCellWidth;
            for (int irow = startingRow; irow < startingRow + windowCellRange.Height && irow < RowCount; irow++)
            {
                for (int jcol = startingColumn; jcol < startingColumn + windowCellRange.Width && jcol < ColumnCount; jcol++)
                {
                    int colWidth = GetColumnWidth(jcol);
                    int xpos = GetColumnPosition(jcol);
                    
                    // Cells past MaxCellIndex in the last column are left as plain background.
                    int symbolIndex = ConvertToIndex(irow, jcol);
                    if (myDataSource != null && symbolIndex <= MaxCellIndex)
                    {
                        // x is measured from the origin column's left edge, so the first visible
                        // column starts at 0.
                        PaintCell(g, xpos - GetColumnPosition(origin.X), (irow - origin.Y) * myCellHeight,

                            SelectedIndices.Exists(sc => sc == ConvertToIndex(irow,jcol)),
                                  myInsertionMarkerPosition.X == jcol && myInsertionMarkerPosition.Y == irow,
                            myDataSource != null ? myDataSource[ConvertToIndex(irow, jcol)] : null,
                            colWidth);
                    }
                }
            }
            // Paints a row of empty cells just below the last real row, filling the strip left
            // when the height is not a whole number of rows. The last column is left out.
            for (int jcol = startingColumn; jcol < startingColumn + windowCellRange.Width && jcol < ColumnCount - 1; jcol++)
            {
                int irow = RowCount;
                int colWidth = GetColumnWidth(jcol);
                int xpos = GetColumnPosition(jcol);
                PaintCell(g, xpos - GetColumnPosition(origin.X), (irow - origin.Y) * myCellHeight, false, false, null, GetColumnWidth(jcol));
            }
            if (myVScroll.Visible)
                g.FillRectangle(SystemBrushes.Control, Width - myVScroll.Width, Height, myVScroll.Width, 0);
        }

        /// <summary>
        /// Rebuilds columnWidths at the default width for every column, then widens each placed
        /// field's column to fit its label (when shown) plus its value. That sum is scaled by 1.2
        /// for right-aligned values and padded on both sides: label 100, value 60, padding 4 gives
        /// 1.2 * 160 + 8 = 200. Returns true only when the row height (tallest text plus padding)
        /// changed.
        /// </summary>
        private bool RecalculateCellSizes()
        {
            int prevCH = myCellHeight;
            columnWidths = new List<int>();
            for (int i = 0; i < ColumnCount; i++)
                columnWidths.Add(myCellWidth);
            var gr = CreateGraphics();
            if (DataSource != null)
            {
                var font = Properties.GeneralTextFont;
                int maxHeight = 0;
                foreach (var param in DataSource.AddedFields)
                {
                    // Each field's Index must lie within 0..MaxCellIndex. Otherwise ConvertToPoint
                    // gives column -1, which is not a valid position in columnWidths.
                    var indices = ConvertToPoint(param.Index);
                    SizeF nameSize;
                    if (Properties.ShowLabels)
                        nameSize = Utils.MeasureDisplayStringWidth(gr, param.GetRecordDisplayName(Properties.ShowShortFieldNames), font).Size;
                    else
                        nameSize = new SizeF(0, 0);
                    var rectangle = Utils.MeasureDisplayStringWidth(gr, param.RecordValueAsString, font);
                    int height = (int)Math.Max(nameSize.Height, rectangle.Height);
                    if (maxHeight < height)
                        maxHeight = height;
                    float rightAlignFactor = Properties.RightAlignValues ? 1.2f : 1.0f;
                    columnWidths[indices.X] = (int)Math.Max(columnWidths[indices.X], rightAlignFactor * (nameSize.Width + rectangle.Width) + Properties.CellPadding * 2);
                }
                // With no text measured, the row height stays as it was.
                if (maxHeight != 0)
                {
                    myCellHeight = maxHeight + Properties.CellPadding * 2;
                    font.Dispose();
                    gr.Dispose();
                    return myCellHeight != prevCH;
                }
                font.Dispose();
            }
            gr.Dispose();
            return false;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Takes a (column, row) point, as produced by CellFromXY; gives -1 without a data source.
        /// </summary>
        private int ToIndex(Point point)
        {
            if (DataSource == null)
                return -1;
            return ConvertToIndex(point.Y, point.X);
        }

        /// <summary>
        /// Keeps the cursor's screen X within xMin..xMax by moving it to the nearer end when it is
        /// outside; an empty span is ignored. The ends are converted to screen space because
        /// Cursor.Position uses screen pixels.
        /// </summary>
        private void ReturnMouseToClientX(int xMin, int xMax)
        {
            if (xMin > xMax)
                return;
            int screenMin, screenMax;
            Point point = PointToScreen(new Point(xMin, 0));
            screenMin = point.X;
            point = PointToScreen(new Point(xMax, 0));
            screenMax = point.X;
            point = Cursor.Position;
            if (point.X < screenMin)
            {
                Cursor.Position = new Point(screenMin, Cursor.Position.Y);
            }
            else
            {
                point = Cursor.Position;
                if (point.X > screenMax)
                    Cursor.Position = new Point(screenMax, Cursor.Position.Y);
            }
        }

        /// <summary>
        /// Vertical counterpart of ReturnMouseToClientX.
        /// </summary>
        private void ReturnMouseToClientY(int yMin, int yMax)
        {
            if (yMin > yMax)
                return;
            int screenMin, screenMax;
            Point point = PointToScreen(new Point(0, yMin));
            screenMin = point.Y;
            point = PointToScreen(new Point(0, yMax));
            screenMax = point.Y;
            point = Cursor.Position;
            if (point.Y < screenMin)
            {
                point = Cursor.Position;
                Cursor.Position = new Point(point.X, screenMin);
            }
            else
            {
                point = Cursor.Position;
                if (point.Y > screenMax)
                    Cursor.Position = new Point(Cursor.Position.X, screenMax);
            }
        }

        /// <summary>
        /// Right - 1 and Bottom - 1 keep the cursor on the last pixel inside the rectangle, since
        /// Right and Bottom lie one past it.
        /// </summary>
        public void ReturnMouseToClientRect(Rectangle r)
        {
            ReturnMouseToClientX(r.Left, r.Right - 1);
            ReturnMouseToClientY(r.Top, r.Bottom - 1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
          
            // Moves outside every cell are ignored entirely, so hover, cursor and selection keep
            // their last state.
            Point p = CellFromXY(e.X, e.Y);
            if (p == EMPTYORG)
                return;
            myMousePosition = new Point(e.X, e.Y);
            // Only a real change of position restarts the tip delay; repeated move events at the
            // same point do not postpone it.
            if (lastLocation != myMousePosition)
            {
                myToolTipTimer.Stop();
                myToolTipTimer.Start();
            }
            int index = Math.Max(ToIndex(p), 0);
            myMouseHoverCell = p;
            // The move cursor marks a possible drag. In an editable grid with no editor open, it
            // shows when a drag is armed or when the pointer rests over a selected cell with no
            // button held.
            if (CanEdit && (myCanStartDnD || (IsIndexInSelection(index) && e.Button == MouseButtons.None)))
                Cursor = !cbParameters.Visible ? Cursors.SizeAll : Cursors.Default;
            else
                Cursor = Cursors.Default;
            // Once armed in OnMouseDown, a drag waits until the pointer leaves the system drag
            // rectangle around the mouse-down point. The handler's OnSystemDragStart is then
            // called once and the flag is cleared.
            if (myCanStartDnD)
            {
                myLastClickedCell = EMPTYORG;
                if (Math.Abs(e.X - myMouseDownPos.X) >= SystemInformation.DragSize.Width || Math.Abs(e.Y - myMouseDownPos.Y) >= SystemInformation.DragSize.Height)
                {
                    myCanStartDnD = false;
                    mySystemDnDHandler.OnSystemDragStart(new EventArgs());
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // During a left-button drag the current cell follows the pointer, and the
                // selection spans from the anchor to it.
                myCurrentCellIndex = index;
                // Dragging while the editor is open closes it unsaved and re-anchors the selection
                // at the hovered cell.
                if (cbParameters.Visible)
                {
                    ExitEditMode(false);
                    mySelectionStart = index;
                }
                SelectRange(mySelectionStart, myCurrentCellIndex);

                if (CanEdit)
                {
                    // Scrolls toward the current column at most once every 500 ms, so scrolling by
                    // dragging proceeds at a limited pace.
                    if (( DateTime.Now - lastSelectionScrollTime ).TotalMilliseconds > 500)
                    {
                        int origCurrentColumn = myOrigin.X;
                        AdjustOriginForVisibleColumn(myCurrentCell.X);
                        if (origCurrentColumn != myOrigin.X)
                            CalculateScrollers();
                        lastSelectionScrollTime = DateTime.Now;
                    }
                }

                Refresh();
            }

            // Recorded only after a move over a cell, because the early return above skips this
            // line.
            lastLocation = new Point(e.X, e.Y);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            myToolTipTimer.Stop();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Replaces the selection with every index between the two ends, inclusive and in either
        /// order, with the lower end clamped to 0. SelectRange(7, 3) selects 3..7, and
        /// SelectRange(-1, 2) selects 0..2. The upper end is not checked against MaxCellIndex.
        /// </summary>
        public void SelectRange(int startIndex, int endIndex)
        {
            SelectedIndices.Clear();
            for (int i = Math.Max(0, Math.Min(startIndex, endIndex)); i <= Math.Max(startIndex, endIndex); i++)
                SelectedIndices.Add(i);
        }

        /// <summary>
        /// Does nothing when no timer exists, so drag leave and drop can both call it.
        /// </summary>
        private void StopDnDTimer()
        {
            if (myDnDTimer != null)
            {
                myDnDTimer.Stop();
                myDnDTimer.Dispose();
                myDnDTimer = null;
            }
        }

        /// <summary>
        /// Creates the 10 ms timer only if none exists, so repeated drag-enter events do not stack
        /// timers.
        /// </summary>
        private void StartDnDTimer()
        {
            if (myDnDTimer == null)
            {
                myDnDTimer = new Timer
                {
                    Interval = 10
                };
                myDnDTimer.Tick += OnDnDTimer;
                myDnDTimer.Start();
            }
        }

        /// <summary>
        /// While a drag is over the grid, each tick moves the cursor back inside the client
        /// rectangle.
        /// </summary>
        private void OnDnDTimer(object sender, EventArgs e)
        {
            ReturnMouseToClientRect(ClientRectangle);
        }

        private Rectangle AdjustedClientRectangle => new Rectangle(0, 0, Width - (myVScroll.Visible ? myVScroll.Width : 0), Height);

        private bool IsScrollTimerRunning()
        {
            return myDnDTimer != null;
        }

        private void DoVScroll(int steps)
        {
            ExitEditMode(false);
            myOrigin.Y += steps;
            if (myOrigin.Y < 0)
                myOrigin.Y = 0;
            myOrigin = AdjustedOrigin(CalculateWindowCellRange(Width, Height));
            CalculateScrollers();
            Refresh();
        }

        private void OnVScroll(object sender, ScrollEventArgs e)
        {
        }

        private void OnHScroll(object sender, ScrollEventArgs e)
        {
            DoHScroll(e.NewValue);
        }

        /// <summary>
        /// Closes the editor and re-measures widths first, then repaints only when the origin
        /// actually changed.
        /// </summary>
        private void DoHScroll(int newValue)
        {
            ExitEditMode( false );
            RecalculateCellSizes();
            bool repaint = false;
            if (myOrigin.X != newValue)
            {
                myOrigin.X = newValue;
                repaint = true;
            }
            if (repaint)
                Refresh();
        }

        /// <summary>
        /// Runs from the hover timer. The tip is switched off when tips are disabled, when there is
        /// no current symbol, or while the context menu is open. In edit mode the text names the
        /// double-click action for a filled or empty cell; outside edit mode it is empty. A tip is
        /// shown for 2 s only when its text differs from the last one.
        /// </summary>
        private void UpdateToolTip()
        {
            if (!ShowToolTip || myDataSource == null || myDataSource.CurrentSymbol == null || isMenuVisible)
            {
                myToolTip.Active = false;
                return;
            }
            string str = "";
            if (myDataSource != null)
            {
                var field = myDataSource[ConvertToIndex(myMouseHoverCell.Y, myMouseHoverCell.X)];
                if (field != null)
                    str = EditMode ? "Double click to change field" : string.Empty;
                else
                    str = EditMode ? "Double click to add new field" : string.Empty;
            }
            if (str != prevText)
            {
                prevText = str;
                myToolTip.Show(str, this, PointToClient(MousePosition), 2000);
            }
        }

        /// <summary>
        /// Falls back to the default width before the first measurement; after it, index must be
        /// below the measured column count.
        /// </summary>
        private int GetColumnWidth(int index)
        {
            if (columnWidths == null)
                return myCellWidth;
            return columnWidths[index];
        }

        /// <summary>
        /// A column's left edge is the sum of the widths before it. Columns past the measured ones
        /// count at the widest measured width: widths 150, 180, 150 give 330 for column 2 and 480 +
        /// 2 * 180 = 840 for column 5.
        /// </summary>
        private int GetColumnPosition(int index)
        {
            if (columnWidths == null) return -1;
            if (index > columnWidths.Count)
                return columnWidths.Take(index).Sum() + (index - columnWidths.Count) * columnWidths.Max();
            return columnWidths.Take(index).Sum();
        }

        /// <summary>
        /// Walks right from the origin column until a column's right edge, measured from the
        /// origin's left edge, reaches position. With widths 150, 180, 150 and origin 0, position
        /// 200 gives 1 and position 150 gives 0, since a boundary pixel belongs to the left column.
        /// Position 0 or less gives the origin itself.
        /// </summary>
        private int GetColumnIndex(int position, int origin)
        {
            if (columnWidths == null) return -1;
            int ncol = origin;
            for (int originPosition = GetColumnPosition(origin); GetColumnPosition(ncol + 1) - originPosition < position; ncol++) { }
            return ncol;
        }

        /// <summary>
        /// Draws one cell at client pixels (xc, yc). Selected cells get the selection fill. The
        /// insertion target gets thin top and left lines and 3-pixel bottom and right lines, even
        /// with gridlines off. Other cells get the background and optional gridlines. Nothing is
        /// drawn without properties, and every brush and pen is created per cell and disposed at
        /// the end.
        /// </summary>
        private void PaintCell(Graphics g, int xc, int yc, bool current, bool insertion, DetailedQuotesField cds, int colWidth)
        {
            if (Properties != null)
            {
                Brush backBrush = new SolidBrush(Properties.CellBackgroundColor);
                Pen backPen = new Pen(Properties.CellBackgroundColor);
                Pen gridPen = new Pen(Properties.GridlinesColor);
                Pen thickGridPen = new Pen(Properties.GridlinesColor, 3);
                Brush selectedBrush = new SolidBrush(Properties.SelectionBackgroundColor);
                // When a cell is both selected and the insertion target, the selection look wins.
                if (current)
                {
                    g.FillRectangle(selectedBrush, xc, yc, colWidth, myCellHeight);
                    if (Properties.ShowGridlines)
                        g.DrawRectangle(backPen, xc, yc, colWidth, myCellHeight);
                }
                else if (insertion)
                {
                    g.FillRectangle(backBrush, xc, yc, colWidth, myCellHeight);
                    g.DrawLine(gridPen, xc, yc, xc + colWidth, yc);
                    g.DrawLine(gridPen, xc, yc, xc, yc + myCellHeight);
                    g.DrawLine(thickGridPen, xc, yc + myCellHeight, xc + colWidth, yc + myCellHeight);
                    g.DrawLine(thickGridPen, xc + colWidth, yc, xc + colWidth, yc + myCellHeight);
                }
                else
                {
                    g.FillRectangle(backBrush, xc, yc, colWidth, myCellHeight);
                    if (Properties.ShowGridlines)
                    {
                        g.DrawLine(gridPen, xc, yc, xc + colWidth, yc);
                        g.DrawLine(gridPen, xc, yc, xc, yc + myCellHeight);
                        g.DrawLine(gridPen, xc, yc + myCellHeight, xc + colWidth, yc + myCellHeight);
                        g.DrawLine(gridPen, xc + colWidth, yc, xc + colWidth, yc + myCellHeight);
                    }
                }
                if (cds != null)
                    DrawRecord(g, xc, yc, cds, current, colWidth);
                backBrush.Dispose();
                backPen.Dispose();
                gridPen.Dispose();
                selectedBrush.Dispose();
                thickGridPen.Dispose();
            }
        }

        /// <summary>
        /// Draws only when both the display name and the value text exist. Selected cells always
        /// use the selection text colour. Otherwise net and percent change take the up, down or
        /// zero colour by the sign of their numeric value.
        /// </summary>
        private void DrawRecord(Graphics g, int xc, int yc, DetailedQuotesField cds, bool current, int colWidth)
        {
            if (cds.GetRecordDisplayName(Properties.ShowShortFieldNames) != null)
            {
                var font = Properties.GeneralTextFont;
                SizeF nameSize = g.MeasureString(cds.GetRecordDisplayName(Properties.ShowShortFieldNames), font);
                Color nameColor;
                if (current)
                    nameColor = Properties.SelectionTextColor;
                else
                    nameColor = Properties.GeneralTextColor;
                if (cds.RecordValueAsString != null)
                {
                    Color textColor;
                    if (current)
                        textColor = Properties.SelectionTextColor;
                    else
                    {
                        textColor = Properties.GeneralTextColor;
                        if (ColoredRecords.Contains(cds.RecordField))
                        {
                            textColor = Properties.ZeroColor;
                            if (cds.RecordValueAsDouble > 0)
                                textColor = Properties.UpColor;
                            else if (cds.RecordValueAsDouble < 0)
                                textColor = Properties.DownColor;
                        }
                    }
                    Brush textBrush = new SolidBrush(textColor);
                    Brush nameBrush = new SolidBrush(nameColor);
                    // labelShift is the label's measured width plus 3 pixels. Only left-aligned
                    // values use it, so they start after the colon; right-aligned values use the
                    // whole padded cell.
                    int labelShift = 0;
                    if (Properties.ShowLabels)
                    {
                        string name = cds.GetRecordDisplayName(Properties.ShowShortFieldNames) + ":";
                        g.DrawString(name, font, nameBrush, new Rectangle(new Point(xc + Properties.CellPadding, yc + Properties.CellPadding), new Size(colWidth - 2 * Properties.CellPadding, myCellHeight - 2 * Properties.CellPadding)), new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center });
                        labelShift = (int)g.MeasureString(name, font).Width + 3;
                    }
                    nameBrush.Dispose();
                    // Draw the Current Value
                    if (Properties.RightAlignValues)
                        g.DrawString(cds.RecordValueAsString, font, textBrush, new Rectangle(new Point(xc + Properties.CellPadding, yc + Properties.CellPadding), new Size(colWidth - 2 * Properties.CellPadding, myCellHeight - 2 * Properties.CellPadding)), new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center });
                    else
                        g.DrawString(cds.RecordValueAsString, font, textBrush, new Rectangle(new Point( xc + Properties.CellPadding + labelShift, yc + Properties.CellPadding), new Size(colWidth - 2 * Properties.CellPadding - labelShift, myCellHeight - 2 * Properties.CellPadding)), new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center });
                    textBrush.Dispose();
                }
                font.Dispose();
            }
        }

        /// <summary>
        /// Only mouse double clicks on a cell open the editor. The current index is set to that
        /// cell first, so EnterEditMode edits it.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (e is MouseEventArgs)
            {
                var me = e as MouseEventArgs;
                Point p = CellFromXY(me.X, me.Y);
                if (p == EMPTYORG)
                    return; //  Double click outside any cell. This does nothing
                myCurrentCellIndex = ToIndex(CellFromXY(me.X, me.Y));
                if (myCurrentCellIndex >= 0)
                    EnterEditMode();
            }
        }

        /// <summary>
        /// Opens the field drop-down over the current cell. The selection collapses to that cell,
        /// which is scrolled into view and repainted so its rectangle reflects the current widths.
        /// The combo is then placed one pixel inside the cell, cleared, focused and dropped down,
        /// which fires the DropDown handler that fills it. Does nothing if already open or not
        /// editable.
        /// </summary>
        private void EnterEditMode()
        {
            if (cbParameters.Visible || !CanEdit)
                return;
            Cursor = Cursors.Default;
            myCanStartDnD = false;
            SelectCurrentCell();
            AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
            Refresh();
            var rect = GetCellRect(myCurrentCell.Y, myCurrentCell.X);
            rect.Offset(1, 1);

            cbParameters.Bounds = rect;
            cbParameters.Visible = true;
            cbParameters.SelectedIndex = -1;
            cbParameters.Focus();
            cbParameters.DroppedDown = true;
        }

        /// <summary>
        /// Client rectangle of a cell, measured from the origin column's left edge and the origin
        /// row; Rectangle.Empty when the cell lies outside the visible range.
        /// </summary>
        private Rectangle GetCellRect(int row, int column)
        {
            var windowRange = CalculateWindowCellRange(Width, Height);
            var origin = AdjustedOrigin(windowRange);
            if ((row >= origin.Y) && (row < (origin.Y + windowRange.Height)) && (column >= origin.X) && (column < (origin.X + windowRange.Width)))
                return new Rectangle(GetColumnPosition(column) - GetColumnPosition(origin.X), (row - origin.Y) * myCellHeight, GetColumnWidth(column), myCellHeight);
            return Rectangle.Empty;
        }

        private void AdjustOriginForVisibleCell(int row, int column)
        {
            AdjustOriginForVisibleRow(row);
            AdjustOriginForVisibleColumn(column);
        }

        /// <summary>
        /// Scrolls horizontally by the least amount that shows column whole: a column left of the
        /// view becomes the first, one right of it the last whole one. With 3 whole columns and
        /// origin 10, column 14 gives origin 12 and column 5 gives origin 5. If the column is
        /// already visible but the view reaches the last column, the origin is set to ColumnCount
        /// minus the page width.
        /// </summary>
        private void AdjustOriginForVisibleColumn(int column)
        {
            if (myOrigin.X > column)
                myOrigin.X = column;
            else if ((myOrigin.X + myWholeCellsRange.Width - 1) < column)
            {
                myOrigin.X = column - myWholeCellsRange.Width + 1;
            }
            else if ((myOrigin.X + myWholeCellsRange.Width) >= ColumnCount)
                myOrigin.X = ColumnCount - myWholeCellsRange.Width;
        }

        /// <summary>
        /// Vertical counterpart of AdjustOriginForVisibleColumn, without the end-of-grid rule.
        /// </summary>
        private void AdjustOriginForVisibleRow(int row)
        {
            if (myOrigin.Y > row)
            {
                myOrigin.Y = row;
            }
            else if ((myOrigin.Y + myWholeCellsRange.Height - 1) < row)
                myOrigin.Y = row - myWholeCellsRange.Height + 1;
        }

        /// <summary>
        /// Clicks outside every cell are ignored. A press while another button is still tracked as
        /// down cancels: the current cell is cleared and no new selection is made.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Point p = CellFromXY(e.X, e.Y);
            if (p == EMPTYORG)
                return;
            ExitEditMode(false);
            // Snapshots used afterwards to decide whether the scroll bars need updating and the
            // grid needs repainting.
            Point pNew = myCurrentCell, pOld = myOrigin;
            if (myLastButton != MouseButtons.None)
            {
                if (myCurrentCell != EMPTYORG)
                {
                    myCurrentCellIndex = -1;
                    Refresh();
                }
                myLastButton = MouseButtons.None;
                myCanStartDnD = false;
            }
            else
            {
                myLastButton = e.Button;
                var shiftKey = ( ModifierKeys & Keys.Shift ) == Keys.Shift;
                myLastClickedCell = p;
                if (p == EMPTYORG)
                    return;
                if (e.Button == MouseButtons.Left)
                {
                    int cellIndex = ToIndex(p);
                    // Shift-click extends the selection from the anchor, treating a negative
                    // anchor as 0.
                    if (shiftKey)
                    {
                        myCurrentCellIndex = cellIndex;
                        if (mySelectionStart < 0)
                            mySelectionStart = 0;
                        SelectRange(mySelectionStart, myCurrentCellIndex);
                        AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
                    }
                    else if (!IsIndexInSelection(cellIndex))
                    {
                        // A plain click outside the selection starts a new single-cell selection
                        // anchored at that cell.
                        mySelectionStart = cellIndex;
                        myCurrentCellIndex = cellIndex;
                        SelectedIndices.Clear();
                        SelectedIndices.Add(myCurrentCellIndex);
                    }
                    else if ((mySystemDnDHandler != null) && !cbParameters.Visible && CanEdit)
                    {
                        // A plain click inside the selection of an editable grid arms a drag
                        // instead of changing the selection. The tracked button is cleared, so a
                        // later press is not taken as a second button.
                        myLastButton = MouseButtons.None;
                        myCanStartDnD = true;
                        myMouseDownPos = new Point(e.X, e.Y);
                        Refresh();
                        return;
                    } // else no preselection required as we are starting some kind of Drag' n drop
                }
                if (CanEdit && myCurrentCell != pNew)
                    AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
                // A scroll clears the remembered clicked cell.
                if (myOrigin != pOld)
                    myLastClickedCell = EMPTYORG;
                if ((myOrigin != pOld) || (myCurrentCell != pNew))
                {
                    CalculateScrollers();
                    Refresh();
                }
            }
        }
        /// <summary>
        /// Arrow, paging, Home, End, Tab, Apps, Enter, Escape and Delete are claimed as input keys,
        /// so they reach OnKeyDown instead of being used by the form for focus or dialog handling.
        /// Modifiers are stripped first, so Shift and Ctrl combinations count as well.
        /// </summary>
        protected override bool IsInputKey(Keys keys)
        {
            Keys strippedKeys = keys & Keys.KeyCode;
            return base.IsInputKey(strippedKeys) || (strippedKeys == Keys.Up || strippedKeys == Keys.Down || strippedKeys == Keys.Left || strippedKeys == Keys.Right || strippedKeys == Keys.PageUp || strippedKeys == Keys.PageDown || strippedKeys == Keys.Home || strippedKeys == Keys.End || strippedKeys == Keys.Tab || strippedKeys == Keys.Apps || strippedKeys == Keys.Enter || strippedKeys == Keys.Escape || strippedKeys == Keys.Delete);
        }

        /// <summary>
        /// Collapses the selection to the current cell and makes that cell the new anchor.
        /// </summary>
        private void SelectCurrentCell()
        {
            SelectedIndices.Clear();
            SelectedIndices.Add(myCurrentCellIndex);
            mySelectionStart = myCurrentCellIndex;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
           
            // Every key is first taken as handled, and only the default branch clears that. Any
            // open editor is closed unsaved before the key acts.
            e.Handled = true;
            ExitEditMode(false);
            if (myMouseSelecting)
            {
                base.OnKeyDown(e);
                return;
            }
            bool ctrlKeyDown = (e.Modifiers & Keys.Control) != 0;
            bool shiftKeyDown = (e.Modifiers & Keys.Shift) != 0;
            bool shouldAdjustOriginForVisibleCell = true;
            var previousCell = myCurrentCell;
            var previousOrigin = myOrigin;
            switch (e.KeyCode)
            {
                case Keys.Home:
                    // Home moves to column 0 of the current row.
                    myCurrentCellIndex = ConvertToIndex(myCurrentCell.Y, 0);
                    if (shiftKeyDown)
                        SelectRange(myCurrentCellIndex, mySelectionStart);
                    else
                        SelectCurrentCell();
                    break;
                case Keys.End:
                    // End moves to the current row in the rightmost column of interest. If that
                    // cell lies past MaxCellIndex, column ColumnCount - 2 is used instead: with 9
                    // rows and MaxCellIndex 500, row 7 in column 55 gives 502, too high, so column
                    // 54 gives 493.
                    int maxIndex = ConvertToIndex(myCurrentCell.Y, MaxColumnForDisplay);
                    myCurrentCellIndex = maxIndex == -1 || maxIndex > MaxCellIndex ? ConvertToIndex(myCurrentCell.Y, ColumnCount - 2) : maxIndex;
                    if (shiftKeyDown)
                        SelectRange(myCurrentCellIndex, mySelectionStart);
                    else
                        SelectCurrentCell();
                    break;
                case Keys.Left:
                    {
                        // Ctrl+Left scrolls one column without moving the current cell and skips
                        // the keep-visible step below.
                        if (ctrlKeyDown)
                        {
                            if (myOrigin.X > 0)
                                myOrigin.Offset( -1, 0);
                            shouldAdjustOriginForVisibleCell = false;
                            break;
                        }
                        // Left from column 0 stays in column 0 and moves up one row, if there is
                        // one.
                        int newColumn = myCurrentCell.X - 1;
                        int newRow = myCurrentCell.Y;
                        if (newColumn < 0)
                        {
                            newColumn = 0;
                            if (newRow > 0)
                                newRow--;
                        }
                        myCurrentCellIndex = ConvertToIndex(newRow, newColumn);
                        if (shiftKeyDown)
                            SelectRange(myCurrentCellIndex, mySelectionStart);
                        else
                            SelectCurrentCell();
                        break;
                    }
                case Keys.Right:
                    {
                        if (ctrlKeyDown)
                        {
                            // Ctrl+Right scrolls only while columns remain to the right of the
                            // whole-column page.
                            if (myOrigin.X < (ColumnCount - myWholeCellsRange.Width))
                                myOrigin.Offset(1, 0);
                            shouldAdjustOriginForVisibleCell = false;
                            break;
                        }
                        int newColumn = myCurrentCell.X + 1;
                        int newRow = myCurrentCell.Y;
                        // Right from the last column stays in it and moves down one row; an index
                        // past MaxCellIndex is clamped to it.
                        if (newColumn >= ColumnCount)
                        {
                            newColumn = ColumnCount - 1;
                            newRow++;
                        }
                        var index = ConvertToIndex(newRow, newColumn);
                        if (index > MaxCellIndex)
                            myCurrentCellIndex = MaxCellIndex;
                        else
                            myCurrentCellIndex = index;
                        if (shiftKeyDown)
                            SelectRange(myCurrentCellIndex, mySelectionStart);
                        else
                            SelectCurrentCell();
                        break;
                    }
                case Keys.Up:
                    // Up and Down step the linear index by one. Because cells run down columns,
                    // this moves one row and wraps between the bottom of one column and the top of
                    // the next: with 9 rows, Up from index 9 (column 1, row 0) reaches 8 (column
                    // 0, row 8).
                    if (myCurrentCellIndex > 0)
                        myCurrentCellIndex--;
                    if (shiftKeyDown)
                        SelectRange(myCurrentCellIndex, mySelectionStart);
                    else
                        SelectCurrentCell();
                    break;
                case Keys.Down:
                    if (myCurrentCellIndex < MaxCellIndex)
                        myCurrentCellIndex++;
                    if (shiftKeyDown)
                        SelectRange(myCurrentCellIndex, mySelectionStart);
                    else
                        SelectCurrentCell();
                    break;
                case Keys.Return:
                    EnterEditMode();
                    break;
                case Keys.Delete:
                    DeleteFromKeyboard();
                    break;
                // Tab and the paging keys stay marked handled, so they are swallowed without
                // moving.
                case Keys.Tab:
                    break;
                case Keys.PageUp:
                    break;
                case Keys.PageDown:
                    break;
                default:
                    e.Handled = false;
                    break;
            }
            // The view follows the current cell only in an editable grid.
            if (CanEdit && e.Handled && shouldAdjustOriginForVisibleCell)
                AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
            // Scroll bars are recomputed and the grid repainted only when the origin or current
            // cell changed.
            if ((myOrigin != previousOrigin) || (myCurrentCell != previousCell))
            {
                CalculateScrollers();
                Refresh();
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Sets the field of every selected cell that holds one to null through a
        /// ChangeFieldAction. All of these run between BeginCompositeAction and EndCompositeAction
        /// with the same key; empty selected cells are skipped. SelectedCells builds a new list, so
        /// changes the actions make to the data source do not disturb the loop.
        /// </summary>
        private void DeleteFromKeyboard()
        {
            if (!CanEdit)
                return;

            var selection = SelectedCells;
            var commentKey = "Delete fields";
            UndoBuffer.Get.BeginCompositeAction(commentKey);
            foreach (var cell in selection)
            {
                if (cell != null)
                {
                    UndoBuffer.Get.Execute(new ChangeFieldAction(myDataSource, cell.Index, null));
                }
            }
            UndoBuffer.Get.EndCompositeAction(commentKey);
        }

        /// <summary>
        /// Removes a field from the data source directly, without the undo buffer, then disposes it
        /// and invalidates all data. A null cell is ignored.
        /// </summary>
        public void RemoveCell(DetailedQuotesField cell)
        {
            if (cell != null)
            {
                DataSource.RemoveField(cell.Index);
                cell.Dispose();
                DataSource.InvalidateAll();
            }
        }

        /// <summary>
        /// Field at the current index; needs a data source.
        /// </summary>
        public DetailedQuotesField SelectedCell
        {
            get
            {
                return myDataSource[myCurrentCellIndex];
            }
        }

        /// <summary>
        /// Setting it repaints nothing and leaves the selection unchanged.
        /// </summary>
        public int CurrentCellIndex
        {
            get => myCurrentCellIndex;
            set => myCurrentCellIndex = value;
        }

        /// <summary>
        /// Linear cell indices, rewritten by SelectRange, SelectCurrentCell and mouse clicks.
        /// </summary>
        public List<int> SelectedIndices { get; set; }

        /// <summary>
        /// One entry per selected index, in selection order; an entry is null where the data source
        /// has no field at that index. The list is empty when there is no selection list or no data
        /// source.
        /// </summary>
        public List<DetailedQuotesField> SelectedCells
        {
            get
            {
                if (( SelectedIndices == null ) || ( myDataSource == null ))
                    return new List<DetailedQuotesField>();
                return SelectedIndices.Select(si => myDataSource[si]).ToList();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            
            // A right-click rebuilds the context menu each time from the grid's own items plus
            // those the delegate supplies; without a delegate no menu appears.
            if (e.Button == MouseButtons.Right && myPopupMenuItemsDelegate != null)
            {
                // emptySelection reflects only the current cell, not the whole selection.
                bool emptySelection = true;
                if (myDataSource != null)
                {
                    emptySelection = myDataSource[ConvertToIndex(myCurrentCell.Y, myCurrentCell.X)] == null;
                }
                menu.MenuItems.Clear();
                if (myDataSource != null && myDataSource.Symbol != null)
                {
                    var changeFieldsItem = new MenuItem("Change Field", OnEditField) { Enabled = CanEdit };
                    var removeFieldsItem = new MenuItem("Delete Fields", OnDeleteFields) { Enabled = CanEdit };
                    menu.MenuItems.Add(changeFieldsItem);
                    menu.MenuItems.Add(removeFieldsItem);
                    menu.MenuItems.Add(new MenuItem("-"));

                    var predefinedFieldsSubMenu = new MenuItem("Predefined Fields") { Enabled = CanEdit };
                    foreach (var field in DetailedQuotesTemplate.InstrumentFields.PredefinedFields.Keys)
                    {
                        // Item text is the enum key's name, which OnChangePredefinedFields parses
                        // back, so the text has to stay exactly that name.
                        var item = new MenuItem(field.ToString(), OnChangePredefinedFields) { Enabled = CanEdit };
                        predefinedFieldsSubMenu.MenuItems.Add(item);
                    }

                    var setDefaultFieldsItem = new MenuItem("Set Current Fields as Default", OnSetDefaultFields) { Enabled = CanEdit };
                    predefinedFieldsSubMenu.MenuItems.Add(new MenuItem("-"));
                    predefinedFieldsSubMenu.MenuItems.Add(setDefaultFieldsItem);
                    menu.MenuItems.Add(predefinedFieldsSubMenu);

                    menu.MenuItems.Add(new MenuItem("-"));
                }
                menu.MenuItems.AddRange(myPopupMenuItemsDelegate(emptySelection));
                if (menu != null)
                {
                    // Attached only while the menu is open; menu_Collapse detaches it again.
                    ContextMenu = menu;
                    menu.Show(this, new Point(e.X, e.Y));
                }
            }
            // Any button release ends mouse selection and clears the button tracking that
            // OnMouseDown relies on.
            myMouseSelecting = false;
            myLastButton = MouseButtons.None;

            base.OnMouseUp(e);
        }

        private void OnSetDefaultFields(object sender, EventArgs e)
        {
            // Runs a SetDefaultFieldsAction for the data source through the undo buffer.
            UndoBuffer.Get.Execute(new SetDefaultFieldsAction(myDataSource));
        }

        /// <summary>
        /// Maps the clicked item's text back to a PredefinedInstrumentTypeField and applies that
        /// field set through the undo buffer. Enum.Parse throws if the text is not a member name.
        /// </summary>
        private void OnChangePredefinedFields(object sender, EventArgs e)
        {
            var menu = sender as MenuItem;
            var script = (PredefinedInstrumentTypeField)Enum.Parse(typeof(PredefinedInstrumentTypeField), menu.Text);
            UndoBuffer.Get.Execute(new ChangeInstrumentSpecificFieldsAction(myDataSource, script));
        }

        private void OnEditField(object sender, EventArgs e)
        {
            EnterEditMode();
        }

        private void OnDeleteFields(object sender, EventArgs e)
        {
            DeleteFromKeyboard();
        }

        /// <summary>
        /// Closes the field editor; does nothing when it is not open. Without saving it only hides
        /// the editor and refocuses the grid. With saving it records the selected RecordField (null
        /// if none) for the current index as an undoable ChangeFieldAction, then hides the editor
        /// and repaints.
        /// </summary>
        private void ExitEditMode(bool saveChanges)
        {
            if (!cbParameters.Visible)
                return;
            if (!saveChanges)
            {
                cbParameters.Visible = false;
                Focus();
                return;
            }
            if (myDataSource == null)
                return;
            var selectedField = cbParameters.SelectedItem as RecordField;
            UndoBuffer.Get.Execute(new ChangeFieldAction(myDataSource, myCurrentCellIndex, selectedField));
            cbParameters.Visible = false;
            Focus();
            this.Refresh();
        }

        /// <summary>
        /// Focus is handed on to the combo box. While the combo is hidden it cannot take focus, so
        /// the grid keeps it.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            cbParameters.Focus();
        }

        /// <summary>
        /// A committed choice is saved at once, and the list is then rebuilt so the chosen field is
        /// no longer offered.
        /// </summary>
        private void cbParameters_SelectionChangeCommitted(object sender, EventArgs e)
        {
            var selectedField = cbParameters.SelectedItem as RecordField;
            if (selectedField == null)
                return;
            ExitEditMode(true);
            RefreshCBFields();
        }

        /// <summary>
        /// Hit-tests client pixels to a (column, row) cell. Columns come from measured widths
        /// starting at the origin column; rows from whole cell heights, so y 50 with height 23
        /// gives row 2 plus origin.Y. Points outside the rows and columns, or past MaxCellIndex,
        /// give EMPTYORG.
        /// </summary>
        private Point CellFromXY(int x, int y)
        {
            var range = CalculateWindowCellRange(Width, Height);
            Point origin = AdjustedOrigin(range);

            var result = new Point(GetColumnIndex(x, origin.X), y / myCellHeight + origin.Y);
            if ((result.X < 0) || (result.Y < 0) || (result.X >= ColumnCount) || (result.Y >= RowCount) || ConvertToIndex(result.Y, result.X) > MaxCellIndex)
                return EMPTYORG;
            return result;
        }

        /// <summary>
        /// With no current cell nothing counts as selected, even if SelectedIndices has entries.
        /// </summary>
        private bool IsIndexInSelection(int index)
        {
            if (myCurrentCell == EMPTYORG)
                return false;
            return SelectedIndices.Contains(index);
        }

        public DetailedQuotesProperties Properties
        {
            get => myProperties;
            set
            {
                myProperties = value;
                AdjustPropertiesData();
            }
        }

        /// <summary>
        /// Widths are measured before the whole-cell range that reads them. Scroll-bar visibility
        /// comes last because changing it can fire VisibleChanged, which recomputes the grid again.
        /// </summary>
        private void AdjustPropertiesData()
        {
            RecalculateCellSizes();
            CalculateWholeCellsRange();
            CalculateGridDimensions();
            SetScrollBarsVisibility();
        }

        /// <summary>
        /// Invalidates just the cell's rectangle, and only when the cell is on screen.
        /// </summary>
        private void InvalidateCell(int row, int column)
        {
            var windowRange = CalculateWindowCellRange(Width, Height);
            var origin = AdjustedOrigin(windowRange);
            if ((row >= origin.Y) && (row < (origin.Y + windowRange.Height)) && (column >= origin.X) && (column < (origin.X + windowRange.Width)))
                Invalidate(GetCellRect(row, column));
        }

        /// <summary>
        /// Repaints the whole grid synchronously, but only when the marker moves to another cell,
        /// so repeated drag-over events on the same cell cause no repaint.
        /// </summary>
        private void DrawInsertionMarker(Point cellPos)
        {
            if (myInsertionMarkerPosition == cellPos)
                return;
            myInsertionMarkerPosition = cellPos;
            Invalidate();
            Update();
        }

        /// <summary>
        /// Invalidates only the old marker cell before resetting the position, then paints at once
        /// so the marker disappears immediately.
        /// </summary>
        private void ClearInsertionMarker()
        {
            InvalidateCell(myInsertionMarkerPosition.Y, myInsertionMarkerPosition.X);
            myInsertionMarkerPosition = ( EMPTYORG );
            Update();
        }

        /// <summary>
        /// Gives no target when the point is off the grid, or when this grid is the drag source and
        /// the point is over the cells being dragged.
        /// </summary>
        private Point CalcInsertionPos(Point pt)
        {
            var cellPos = CellFromXY(pt.X, pt.Y);
            if (cellPos == EMPTYORG)
                return EMPTYORG;
            if (myAmIDragSource && IsIndexInSelection(ToIndex(cellPos)))
                return EMPTYORG;
            return cellPos;
        }

        /// <summary>
        /// The cursor-clamping timer starts even when no handler accepts the drag; the marker and
        /// feedback painter appear only if the handler accepts. Drag coordinates arrive in screen
        /// space, hence PointToClient.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            StartDnDTimer();
            if (mySystemDnDHandler == null)
                return;
            if (!mySystemDnDHandler.OnSystemDragEnter(drgevent))
                return;
            var pt = new Point(drgevent.X, drgevent.Y);
            var cellPos = CalcInsertionPos(PointToClient(pt));
            DrawInsertionMarker(cellPos);
            myDNDPainter = new DNDFeedbackPainter(this, true, myDNDSymbols);
            myDNDPainter.Enter(pt);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            // A missing handler, or one that rejects the data, makes the grid refuse the drop.
            if (mySystemDnDHandler == null || !mySystemDnDHandler.OnSystemDragOver(drgevent))
            {
                drgevent.Effect = DragDropEffects.None;
                return;
            }
            var pt = new Point(drgevent.X, drgevent.Y);
            var cellPos = CalcInsertionPos(PointToClient(pt));
            DrawInsertionMarker(cellPos);
            // Off the grid or over the dragged selection, the drop is refused and the feedback
            // hidden.
            if (cellPos == EMPTYORG)
            {
                drgevent.Effect = DragDropEffects.None;
                if (myDNDPainter != null)
                {
                    myDNDPainter.Leave();
                    return;
                }
            }
            // Move is chosen when the drag comes from this grid or Shift is held (KeyState bit 4),
            // Ctrl is not held (bit 8), and the source allows Move; otherwise the effect is Copy.
            if ((myAmIDragSource || ( drgevent.KeyState & 4 ) != 0) && ( drgevent.KeyState & 8 ) == 0 && ( drgevent.AllowedEffect & DragDropEffects.Move ) == DragDropEffects.Move)
                drgevent.Effect = DragDropEffects.Move;
            else
                drgevent.Effect = DragDropEffects.Copy;
            myDNDPainter?.Move(pt);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            StopDnDTimer();
            ClearInsertionMarker();
            if(myDNDPainter!=null)
            {
                myDNDPainter.Leave();
                myDNDPainter.Dispose();
                myDNDPainter = null;
            }
           
        }

        /// <summary>
        /// The timer, marker and feedback are cleaned up first, so they go away even with no
        /// handler or an off-grid drop. An off-grid point becomes ConvertToIndex(-1, -1) =
        /// -(RowCount + 1), which the negative check discards. The handler receives the current
        /// cell index as the source and the target index.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            StopDnDTimer();
            ClearInsertionMarker();
            if (myDNDPainter != null)
            {
                myDNDPainter.Leave();
                myDNDPainter.Dispose();
                myDNDPainter = null;
            }
            if (mySystemDnDHandler == null)
                return;
            var pt = new Point(drgevent.X, drgevent.Y);
            var cellPos = CalcInsertionPos(PointToClient(pt));
            int targetIndex = ConvertToIndex(cellPos.Y, cellPos.X);
            if (targetIndex < 0)
                return;
            mySystemDnDHandler.OnSystemDragDrop(drgevent, myCurrentCellIndex, targetIndex);
        }

        /// <summary>
        /// Cancels a drag started here when the right or middle mouse button (KeyState bits 2 and
        /// 16) is pressed.
        /// </summary>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag(qcdevent);
            if ((qcdevent.KeyState & 18) != 0)
                qcdevent.Action = DragAction.Cancel;
        }

        /// <summary>
        /// DoDragDrop blocks until the drag ends, so myAmIDragSource is true for exactly the drag
        /// events this grid receives from its own drag.
        /// </summary>
        public DragDropEffects DoSystemDragDrop(object data, DragDropEffects allowedEffects)
        {
            myAmIDragSource = true;
            var result = DoDragDrop(data, allowedEffects);
            myAmIDragSource = false;
            return result;
        }
        /// <summary>
        /// In the editor, Escape, Left and Right close it unsaved, and Return saves the current
        /// choice.
        /// </summary>
        private void cbParameters_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                ExitEditMode(false);
            }
            else if (e.KeyCode == Keys.Return)
                ExitEditMode(true);
        }

        /// <summary>
        /// Enables hover tips. It is false by default, so UpdateToolTip switches tips off unless it
        /// is set.
        /// </summary>
        public bool ShowToolTip { get; set; }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the scroll bars, the tool tip and the hidden, sorted drop-down editor, and wires
        /// their events; the constructor adds the status indicator afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            myVScroll = new VScrollBar();
            myToolTip = new ToolTip(components);
            cbParameters = new ComboBox();
            myHScroll = new HScrollBar();
            SuspendLayout();
            myVScroll.Location = new Point(213, 0);
            myVScroll.Name = "myVScroll";
            myVScroll.Size = new Size(19, 215);
            myVScroll.TabIndex = 4;
            myToolTip.AutomaticDelay = 0;
            cbParameters.DropDownStyle = ComboBoxStyle.DropDownList;
            cbParameters.FormattingEnabled = true;
            cbParameters.Location = new Point(47, 105);
            cbParameters.Name = "cbParameters";
            cbParameters.Size = new Size(121, 21);
            cbParameters.Sorted = true;
            cbParameters.TabIndex = 7;
            cbParameters.Visible = false;
            cbParameters.DropDown += cbParameters_DropDown;
            cbParameters.SelectionChangeCommitted += cbParameters_SelectionChangeCommitted;
            cbParameters.Format += cbParameters_Format;
            cbParameters.KeyDown += cbParameters_KeyDown;
            myHScroll.Location = new Point(0, 217);
            myHScroll.Name = "myHScroll";
            myHScroll.Size = new Size(212, 18);
            myHScroll.TabIndex = 8;
            myHScroll.Scroll += OnHScroll;
            AllowDrop = true;
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(myHScroll);
            Controls.Add(cbParameters);
            Controls.Add(myVScroll);
            Name = "DetailedQuotesGrid";
            Size = new Size(233, 235);
            ResumeLayout(false);
        }

        /// <summary>
        /// Supplies extra context-menu items; the flag is true when the current cell holds no
        /// field.
        /// </summary>
        public delegate MenuItem[] PopupMenuItemsDelegateType(bool isEmptySelection);
    }
}
