/*
 * Draws a scrollable grid of quote cells, at most 1000 columns by 1000 rows, and handles keyboard,
 * mouse, wheel, scrollbar, symbol editing and drag-and-drop input for it. Each cell is read from a
 * QGridDataSource indexed [row, column]; a null entry is an empty cell, and the source's change
 * event repaints single cells or the whole grid. The shared state is the top-left visible cell
 * (myOrigin), the current cell and an optional selection anchor with a derived top-left and
 * bottom-right corner. Each input handler changes these, then calls CalculateScrollers and
 * Refresh. Painting and hit-testing need the pixel metrics from CalculateCellSizes, which runs
 * only when the font or the candlestick setting changes, so nothing is painted before then. Symbol
 * edits and deletions go through undo buffer actions, and only the origin and current cell are
 * serialized.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Utility;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.QuotesGrid
{
    /// <summary>
    /// QuotesGridDisplayControl is the actual display control for quotes grid.
    /// </summary>
    [Serializable]
    public class QuotesGridDisplayControl : UserControl, ISerializable, DomObject
	{
		/// <summary>
		/// Owns the tooltip, which is created with this container so that disposing the container
		/// disposes it too.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Column indices run from 0 to MAX_CELLS_X - 1. Navigation, hit-testing, painting and
        /// scrollbar limits all clamp against these two bounds.
        /// </summary>
        public static readonly int MAX_CELLS_X = 1000;
        public static readonly int MAX_CELLS_Y = 1000;
        /// <summary>
        /// Sentinel meaning "no cell", used for no selection anchor, no clicked cell, no hover
        /// cell, no insertion marker and no recorded press position. Points compare by value, so
        /// checks against it are plain equality tests.
        /// </summary>
        private static readonly Point EMPTYORG = new Point(-1, -1);
        /// <summary>
        /// Column (X) and row (Y) of the top-left visible cell. Keyboard and scrollbar handlers
        /// write it directly. Painting and hit-testing read it through AdjustedOrigin, which clamps
        /// a copy.
        /// </summary>
        private Point myOrigin = new Point(0, 0);
        /// <summary>
        /// Throughout the control a Point holds the column in X and the row in Y, while the data
        /// source indexer takes the row first, so cell lookups read [cell.Y, cell.X].
        /// </summary>
        private Point myCurrentCell = new Point(0, 0);
        /// <summary>
        /// Anchor of a multi-cell selection: the fixed corner opposite the current cell. While it
        /// equals EMPTYORG only the current cell counts as selected, and the two corner fields
        /// below are not read.
        /// </summary>
        private Point mySelectionOrigin = EMPTYORG;
        /// <summary>
        /// Top-left and bottom-right corners of the selection, rebuilt from the anchor and the
        /// current cell with Min and Max each time either one moves, so top-left is never right of
        /// or below bottom-right.
        /// </summary>
        private Point mySelectionTopLeft;
        private Point mySelectionBottomRight;
        /// <summary>
        /// Cell under the last left-button press, used by OnDoubleClick. It is cleared when the
        /// press scrolls the view or the pointer moves with a drag armed, so a double-click then
        /// does nothing.
        /// </summary>
        private Point myLastClickedCell = EMPTYORG;
        /// <summary>
        /// Number of fully visible columns (Width) and rows (Height). Paging keys, origin
        /// adjustment, scrollbar LargeChange and the wrap after a symbol commit use it; painting
        /// uses the larger count that includes partly visible cells.
        /// </summary>
        private Size myWholeCellsRange = new Size(0, 0);
        private Size mySelectionRange = new Size(1,1);
        /// <summary>
        /// Cell, line, header and candle sizes in pixels, set by CalculateCellSizes from the font.
        /// They stay zero until it first runs.
        /// </summary>
        private int myCellWidth;
        private int myCellHeight;
        private int myLineHeight;
        /// <summary>
        /// Width of the label column at the left edge; every cell's x position is offset by it.
        /// </summary>
        private int myHeaderWidth;
        private int myCandleStickWidth;
        private bool myShowCandleSticks = false;
        /// <summary>
        /// Each colour below is paired with a pen or brush built from it. The matching property
        /// setter disposes the old drawing object and builds a new one, so the pair always agrees.
        /// </summary>
        private Color myBackgroundColor = SystemColors.Window;
        private Brush myBackgroundBrush = new SolidBrush(SystemColors.Window);
        private Color myGridlinesColor = Color.DarkGray;
        private Pen myGridlinesPen = new Pen(Color.DarkGray);
        private Color myTextColor = SystemColors.WindowText;
        private Brush myTextBrush = new SolidBrush(SystemColors.WindowText);
        private Color myCandleStickOutlineColor = SystemColors.WindowText;
        private Pen myCandleStickOutlinePen = new Pen(SystemColors.WindowText);
        private Color myPositiveCandleColor = Color.Green;
        private Brush myPositiveCandleBrush = new SolidBrush(Color.Green);
        private Color myNegativeCandleColor = Color.Red;
        private Brush myNegativeCandleBrush = new SolidBrush(Color.Red);
        private Color myMovingUpColor = Color.Green;
        private Brush myMovingUpBrush = new SolidBrush(Color.Green);
        private Color myMovingDownColor = Color.Red;
        private Brush myMovingDownBrush = new SolidBrush(Color.Red);
        private Color myMovingZeroColor = Color.Blue;
        private Brush myMovingZeroBrush = new SolidBrush(Color.Blue);
        private Color mySelectionBorderColor = SystemColors.HotTrack;
        /// <summary>
        /// Current-cell and anchor borders are drawn with 2 px pens; the setters rebuild them at
        /// the same width.
        /// </summary>
        private Pen mySelectionBorderPen = new Pen(SystemColors.HotTrack, 2);
        private Color mySelectionAnchorBorderColor = Color.Green;
        private Pen mySelectionAnchorBorderPen = new Pen(Color.Green, 2);
        private Color mySelectionTextColor = SystemColors.ControlLightLight;
        private Brush mySelectionTextBrush = new SolidBrush(SystemColors.ControlLightLight);
        private Color mySelectionBackgroundColor = SystemColors.ControlDarkDark;
        private Brush mySelectionBackgroundBrush = new SolidBrush(SystemColors.ControlDarkDark);
        private bool myShowScrollBars = true;
        private HScrollBar myHScroll;
        private VScrollBar myVScroll;
        /// <summary>
        /// Which lines of a cell take the colour of the price direction: the name line for Symbol,
        /// the last line for Last, every line for WholeCell (see PaintCell).
        /// </summary>
        private EColorChange myColorOnChange = EColorChange.Symbol;
        /// <summary>
        /// Which lines get the flash colours while a cell reports Flashing, using the same Symbol,
        /// Last and WholeCell choices.
        /// </summary>
        private EColorChange myFlashOnChange;
        /// <summary>
        /// Whether a new high or low lights only its own line (HighLow) or every line of the cell
        /// (WholeCell).
        /// </summary>
        private EHighLowChange myNewHLOnChange;
        /// <summary>
        /// Button of the press being tracked, or None. A second press while this is set cancels the
        /// selection instead of starting a new action. OnMouseUp resets it.
        /// </summary>
        private MouseButtons myLastButton = MouseButtons.None;
        /// <summary>
        /// True from a left press that starts a selection until the release. While set, mouse moves
        /// extend the selection and OnKeyDown ignores keys.
        /// </summary>
        private bool myMouseSelecting;
        /// <summary>
        /// Cell under the pointer for tooltip purposes. OnPaint refreshes the tooltip whenever it
        /// repaints this cell, so the text follows data changes.
        /// </summary>
        private Point myMouseHoverCell = EMPTYORG;
        /// <summary>
        /// Client pixel position of the press that armed a drag; pointer movement is measured from
        /// here.
        /// </summary>
        private Point myMouseDownPos = EMPTYORG;
        private bool myMouseHoverOverName = false;
        /// <summary>
        /// Set by a left press on the selection when a drag handler exists. The first move beyond
        /// the system drag size starts the drag, and a release clears it.
        /// </summary>
        private bool myCanStartDnD;
        /// <summary>
        /// Pixels the pointer has stayed outside the grid, summed over scroll-timer ticks, per
        /// axis; negative for left and up, positive for right and down.
        /// </summary>
        private Size myScrollDisplacement = new Size(0, 0);
        private System.Windows.Forms.Timer myScrollTimer; 
        /// <summary>
        /// Supplied by the host to build the right-click menu. The argument is true when no
        /// selected cell holds a symbol.
        /// </summary>
        public delegate MenuItem[] PopupMenuItemsDelegateType(bool isEmptySelection);
        private PopupMenuItemsDelegateType myPopupMenuItemsDelegate;
        /// <summary>
        /// Called with a symbol name and three flags: on a single left click, on a double-click
        /// (where a true result skips editing), and on a commit made with Ctrl held.
        /// </summary>
        private SendSymbolLinkDelegateType mySendSymbolLinkDelegate;
        /// <summary>
        /// Edit box laid over the current cell while a symbol is typed. Its Visible flag is the
        /// only edit-mode state.
        /// </summary>
        private SymbolEdit mySymbolEdit;
        private ToolTip myToolTip;
        private QGridDataSource myDataSource;
        /// <summary>
        /// Fills the square between the ends of the two scrollbars.
        /// </summary>
        private Panel myCornerPanel;
        /// <summary>
        /// External drag-and-drop logic. Without it a press on the selection does not arm a drag,
        /// and OnDragEnter and OnDragDrop do nothing beyond the base call.
        /// </summary>
        private IQGSystemDnDHandler mySystemDnDHandler;
        /// <summary>
        /// Cell where the drop marker is drawn during a drag over the grid, or EMPTYORG.
        /// </summary>
        private Point myInsertionMarkerPosition = EMPTYORG;
        /// <summary>
        /// Symbol names handed to the feedback painter when a drag enters the control.
        /// </summary>
        private string[] myDNDSymbols = new string[0];
        /// <summary>
        /// True only while DoSystemDragDrop is blocked inside DoDragDrop, i.e. while this grid is
        /// the drag source.
        /// </summary>
        private bool myAmIDragSource;
        /// <summary>
        /// Exists only between a drag entering the control and the drag leaving or dropping.
        /// </summary>
        private DNDFeedbackPainter myDNDPainter;

        #region Windows Code
        /// <summary>
        /// The whole grid is painted in OnPaint into a double buffer, with no separate background
        /// erase, so full repaints on every move do not flicker. Selectable lets the control take
        /// focus and receive keys.
        /// </summary>
        public QuotesGridDisplayControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.Selectable, true);

			InitializeComponent();
		}
        #endregion

        #region Public Properties
        /// <summary>
        /// Replacing the source moves the change subscription to the new one. Neither a repaint nor
        /// a scrollbar recalculation is started here.
        /// </summary>
        public QGridDataSource DataSource
        {
            get { return myDataSource; }
            set 
            {
                if (myDataSource != null)
                {
                    // The handler is detached from the old source so a replaced source cannot keep
                    // this control alive or repaint it.
                    myDataSource.DataChangedEvent -= new DataChanged(OnDataChanged);
                }
                myDataSource = value;
                if (myDataSource != null)
                {
                    // From here on, cell changes in the source reach OnDataChanged and invalidate
                    // just the affected area.
                    myDataSource.DataChangedEvent += new DataChanged(OnDataChanged);
                }
            }
        }

        /// <summary>
        /// Write-only. Without a delegate a right-button release shows no menu.
        /// </summary>
        public PopupMenuItemsDelegateType PopupMenuItemsDelegate
        {
            set { myPopupMenuItemsDelegate = value; }
        }

        public SendSymbolLinkDelegateType SendSymbolLinkDelegate
        {
            set { mySendSymbolLinkDelegate = value; }
        }

        /// <summary>
        /// Write-only. See mySystemDnDHandler for what changes when it is left null.
        /// </summary>
        public IQGSystemDnDHandler DnDHandler
        { set { mySystemDnDHandler = value; } }

        /// <summary>
        /// Read when a drag enters the control, so it must be set before the drag that should show
        /// these names.
        /// </summary>
        public string[] DNDSymbols
        { set { myDNDSymbols = value; } }

        /// <summary>
        /// Returns the stored origin as set by input handlers, not the clamped copy used for
        /// painting.
        /// </summary>
        public Point Origin { get { return myOrigin; } }
        public Point CurrentPos { get { return myCurrentCell; } }

        /// <summary>
        /// Every colour property follows this order: store the colour, dispose the old drawing
        /// object, build a new one and repaint. The field is replaced right after disposal, so
        /// painting never sees the disposed object.
        /// </summary>
        public Color GridColor
        {
            get { return myGridlinesColor; }
            set
            { 
                myGridlinesColor = value;
                myGridlinesPen.Dispose();
                myGridlinesPen = new Pen(myGridlinesColor);
                Invalidate();
            }
        }
        public Color TextColor
        {
            get { return myTextColor; }
            set 
            { 
                myTextColor = value;
                myTextBrush.Dispose();
                myTextBrush = new SolidBrush(myTextColor);
                Invalidate();
            }
        }
        public Color BackgroundColor
        {
            get { return myBackgroundColor; }
            set 
            { 
                myBackgroundColor = value;
                myBackgroundBrush.Dispose();
                myBackgroundBrush = new SolidBrush(myBackgroundColor);
                Invalidate();
            }
        }
        /// <summary>
        /// Candle colours only repaint when candles are shown, since the brushes are not used
        /// otherwise.
        /// </summary>
        public Color PositiveCandleColor
        {
            get { return myPositiveCandleColor; }
            set 
            { 
                myPositiveCandleColor = value;
                myPositiveCandleBrush.Dispose();
                myPositiveCandleBrush = new SolidBrush(myPositiveCandleColor);
                if(myShowCandleSticks) Invalidate();
            }
        }
        public Color NegativeCandleColor
        {
            get { return myNegativeCandleColor; }
            set 
            { 
                myNegativeCandleColor = value;
                myNegativeCandleBrush.Dispose();
                myNegativeCandleBrush = new SolidBrush(myNegativeCandleColor);
                if (myShowCandleSticks) Invalidate();
            }
        }
        public Color CandleStickOutlineColor
        {
            get { return myCandleStickOutlineColor; }
            set 
            { 
                myCandleStickOutlineColor = value;
                myCandleStickOutlinePen.Dispose();
                myCandleStickOutlinePen = new Pen(myCandleStickOutlineColor);
                if (myShowCandleSticks) Invalidate();
            }
        }
        public Color MovingUpColor
        {
            get { return myMovingUpColor; }
            set 
            {
                myMovingUpColor = value;
                myMovingUpBrush.Dispose();
                myMovingUpBrush = new SolidBrush(myMovingUpColor);
                Invalidate();
            }
        }
        public Color MovingDownColor
        {
            get { return myMovingDownColor; }
            set 
            {
                myMovingDownColor = value;
                myMovingDownBrush.Dispose();
                myMovingDownBrush = new SolidBrush(myMovingDownColor);
                Invalidate();
            }
        }
        public Color MovingZeroColor
        {
            get { return myMovingZeroColor; }
            set 
            { 
                myMovingZeroColor = value;
                myMovingZeroBrush.Dispose();
                myMovingZeroBrush = new SolidBrush(myMovingZeroColor);
                Invalidate();
            }
        }
        public Color SelectionBorderColor
        {
            get { return mySelectionBorderColor; }
            set 
            { 
                mySelectionBorderColor = value;
                mySelectionBorderPen.Dispose();
                mySelectionBorderPen = new Pen(mySelectionBorderColor, 2);
                Invalidate();
            }
        }
        public Color SelectionAnchorBorderColor
        {
            get { return mySelectionAnchorBorderColor; }
            set 
            { 
                mySelectionAnchorBorderColor = value;
                mySelectionAnchorBorderPen.Dispose();
                mySelectionAnchorBorderPen = new Pen(mySelectionAnchorBorderColor, 2);
                Invalidate();
            }
        }
        public Color SelectionTextColor
        {
            get { return mySelectionTextColor; }
            set 
            {
                mySelectionTextColor = value;
                mySelectionTextBrush.Dispose();
                mySelectionTextBrush = new SolidBrush(mySelectionTextColor);
                Invalidate();
            }
        }
        public Color SelectionBackgroundColor
        {
            get { return mySelectionBackgroundColor; }
            set 
            {
                mySelectionBackgroundColor = value;
                mySelectionBackgroundBrush.Dispose();
                mySelectionBackgroundBrush = new SolidBrush(mySelectionBackgroundColor);
                Invalidate();
            }
        }
        /// <summary>
        /// The candle strip widens each cell, so cell sizes are recomputed before the whole-cell
        /// count that divides by the width, and both before the repaint.
        /// </summary>
        public bool ShowCandleSticks
        {
            get {return myShowCandleSticks;}
            set 
            { 
                myShowCandleSticks = value;
                CalculateCellSizes();
                CalculateWholeCellsRange();
                Invalidate();
            }
        }
        /// <summary>
        /// Hides or shows both bars and the corner panel. Layout formulas subtract the bar sizes
        /// only while this flag is set.
        /// </summary>
        public bool ShowScrollBars
        {
            get { return myShowScrollBars; }
            set
            {
                myShowScrollBars = value;
                myVScroll.Visible = value;
                myHScroll.Visible = value;
                myCornerPanel.Visible = value;
                Invalidate();
            }
        }
        /// <summary>
        /// The three change-style settings affect only painting, so each setter just stores the
        /// value and repaints.
        /// </summary>
        public EColorChange ColorOnChange
        {
            get { return myColorOnChange; }
            set { myColorOnChange = value; Invalidate(); }
        }
        public EColorChange FlashOnChange
        {
            get { return myFlashOnChange; }
            set { myFlashOnChange = value; Invalidate(); }
        }
        public EHighLowChange NewHLOnChange
        {
            get { return myNewHLOnChange; }
            set { myNewHLOnChange = value; Invalidate(); }
        }

        #endregion
                                                         
        #region Public and private Methods
        /// <summary>
        /// Selects a rectangle of rows by columns starting at origin, which becomes the current
        /// cell. Example: origin (2,3), rows 2, columns 3 gives anchor (4,4), top-left (2,3),
        /// bottom-right (4,4). A one-by-one request just moves the current cell and clears the
        /// selection. The view is not scrolled; Refresh repaints at once.
        /// </summary>
        public void SelectCells(Point origin, int rows, int columns)
        {
            if (rows > 1 || columns > 1)
            {
                mySelectionOrigin = origin;
                // For multi-cell selections the anchor is the far corner, clamped to the grid, and
                // the current cell is the given origin.
                mySelectionOrigin.Offset(columns - 1, rows - 1);
                if (mySelectionOrigin.X >= MAX_CELLS_X) mySelectionOrigin.X = MAX_CELLS_X - 1;
                if (mySelectionOrigin.Y >= MAX_CELLS_Y) mySelectionOrigin.Y = MAX_CELLS_Y - 1;
                myCurrentCell = origin;
                mySelectionTopLeft = myCurrentCell;
                mySelectionBottomRight = mySelectionOrigin;
            }
            else
            {
                mySelectionOrigin = EMPTYORG;
                myCurrentCell = origin;
            }
            Refresh();
        }

        /// <summary>
        /// Width and height count cells inclusively. Example: top-left (2,3) and bottom-right (4,4)
        /// give a rectangle at (2,3) of size 3 by 2, with columns along X and rows along Y.
        /// </summary>
        public Rectangle SelectedRectangle
        {
            get 
            { 
                if (mySelectionOrigin == EMPTYORG)  return new Rectangle(myCurrentCell, new Size(1, 1)); 
                else return new Rectangle(mySelectionTopLeft, new Size(mySelectionBottomRight.X - mySelectionTopLeft.X + 1, mySelectionBottomRight.Y - mySelectionTopLeft.Y + 1));
            }
        }

        /// <summary>
        /// Lists only selected cells that hold data, in row-major order, as Points with the column
        /// in X. It indexes the source directly, so a source must be set.
        /// </summary>
        public Point[] SelectedNonEmptyIndices
        {
            get
            {
                ArrayList list = new ArrayList();
                if (mySelectionOrigin == EMPTYORG)
                {
                    if (myDataSource[myCurrentCell.Y, myCurrentCell.X] != null) list.Add(myCurrentCell);
                }
                else
                {
                    for (int row = mySelectionTopLeft.Y; row <= mySelectionBottomRight.Y; row++)
                    {
                        for (int column = mySelectionTopLeft.X; column <= mySelectionBottomRight.X; column++)
                        {
                            if (myDataSource[row, column] != null) list.Add(new Point(column, row));
                        }
                    }
                }
                return (Point[])list.ToArray(typeof(Point));
            }
        }

        /// <summary>
        /// Lists every selected position, empty or not, in row-major order. With no selection it
        /// always returns exactly the current cell.
        /// </summary>
        public Point[] SelectedIndices
        {
            get
            {
                ArrayList list = new ArrayList();
                if (mySelectionOrigin == EMPTYORG)
                {
                    list.Add(myCurrentCell);
                }
                else
                {
                    for (int row = mySelectionTopLeft.Y; row <= mySelectionBottomRight.Y; row++)
                    {
                        for (int column = mySelectionTopLeft.X; column <= mySelectionBottomRight.X; column++)
                        {
                            list.Add(new Point(column, row));
                        }
                    }
                }
                return (Point[])list.ToArray(typeof(Point));
            }
        }

        /// <summary>
        /// Same walk as SelectedNonEmptyIndices, returning the cell objects. The result is empty
        /// when every selected cell is empty.
        /// </summary>
        public QGridCellDataSource[] SelectedCells
        {
            get
            {
                ArrayList list = new ArrayList();
                if (mySelectionOrigin == EMPTYORG)
                {
                    if (myDataSource[myCurrentCell.Y, myCurrentCell.X] != null)
                        list.Add(myDataSource[myCurrentCell.Y, myCurrentCell.X]);
                }
                else
                {
                    for (int row = mySelectionTopLeft.Y; row <= mySelectionBottomRight.Y; row++)
                    {
                        for (int column = mySelectionTopLeft.X; column <= mySelectionBottomRight.X; column++)
                        {
                            if (myDataSource[row, column] != null)
                                list.Add(myDataSource[row, column]);
                        }
                    }
                }
                return (QGridCellDataSource[])list.ToArray(typeof(QGridCellDataSource));
            }
        }

        /// <summary>
        /// Same walk again, returning each non-empty cell's SymbolName in row-major order.
        /// </summary>
        public string[] SelectedSymbols
        {
            get
            {
                ArrayList list = new ArrayList();
                if (mySelectionOrigin == EMPTYORG)
                {
                    if (myDataSource[myCurrentCell.Y, myCurrentCell.X] != null) 
                        list.Add(myDataSource[myCurrentCell.Y, myCurrentCell.X].SymbolName);
                }
                else
                {
                    for (int row = mySelectionTopLeft.Y; row <= mySelectionBottomRight.Y; row++)
                    {
                        for (int column = mySelectionTopLeft.X; column <= mySelectionBottomRight.X; column++)
                        {
                            if (myDataSource[row, column] != null) list.Add(myDataSource[row, column].SymbolName);
                        }
                    }
                }
                return (string[])list.ToArray(typeof(string));
            }
        }
        #endregion

        #region ISerializable Members
        /// <summary>
        /// The default constructor runs first to build the child controls. Then only the origin and
        /// current cell saved by GetObjectData are restored; colours, selection and display options
        /// keep their defaults.
        /// </summary>
        public QuotesGridDisplayControl(SerializationInfo info, StreamingContext context) : this()
        {
            NamedValues v = (NamedValues)info.GetValue("QGDCParams", typeof(NamedValues));
            myOrigin = (Point)v["Origin"];
            myCurrentCell = (Point)v["Current"];
        }

        /// <summary>
        /// Both values are stored in one NamedValues bundle under the same key and names the
        /// deserializing constructor reads back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            NamedValues v = new NamedValues("QGDCParams");
            v["Origin"] = myOrigin;
            v["Current"] = myCurrentCell;
            info.AddValue("QGDCParams", v);
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Releases the pens and brushes the control builds itself. The components container
        /// disposes the tooltip.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if( disposing )
			{
                myBackgroundBrush.Dispose();
                myTextBrush.Dispose();
                myGridlinesPen.Dispose();
                myPositiveCandleBrush.Dispose();
                myNegativeCandleBrush.Dispose();
                myMovingUpBrush.Dispose();
                myMovingDownBrush.Dispose();
                myMovingZeroBrush.Dispose();
                mySelectionBackgroundBrush.Dispose();
                mySelectionTextBrush.Dispose();
                mySelectionAnchorBorderPen.Dispose();
                mySelectionBorderPen.Dispose();

				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the child controls and wires the scroll, edit-key and select-click handlers. The
		/// bounds set here are overwritten by OnLayout, which places the bars along the edges from
		/// system metrics.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.myHScroll = new HScrollBar();
            this.myVScroll = new VScrollBar();
            this.mySymbolEdit = new SymbolEdit();
            this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.myCornerPanel = new Panel();
            this.SuspendLayout();
            // 
            // myHScroll
            // 
            this.myHScroll.Location = new System.Drawing.Point(0, 176);
            this.myHScroll.Name = "myHScroll";
            this.myHScroll.Size = new System.Drawing.Size(224, 16);
            this.myHScroll.TabIndex = 0;
            this.myHScroll.Scroll += new ScrollEventHandler(OnHScroll);
            // 
            // myVScroll
            // 
            this.myVScroll.Location = new System.Drawing.Point(224, 0);
            this.myVScroll.Name = "myVScroll";
            this.myVScroll.Size = new System.Drawing.Size(16, 176);
            this.myVScroll.Scroll += new ScrollEventHandler(OnVScroll);
            this.myVScroll.TabIndex = 0;
            // 
            // mySymbolEdit
            // 
            this.mySymbolEdit.Location = new System.Drawing.Point(16, 16);
            this.mySymbolEdit.Name = "mySymbolEdit";
            this.mySymbolEdit.Size = new System.Drawing.Size(96, 24);
            this.mySymbolEdit.TabIndex = 1;
            this.mySymbolEdit.Visible = false;
            this.mySymbolEdit.KeyHandler += new KeyHandlerType(OnSymbolEditKey);
            this.mySymbolEdit.SelectClick += new EventHandler(OnSymbolSelectClick);
            // 
            // myCornerPanel
            // 
            this.myCornerPanel.Location = new System.Drawing.Point(224, 176);
            this.myCornerPanel.Name = "myCornerPanel";
            this.myCornerPanel.Size = new System.Drawing.Size(16, 16);
            this.myCornerPanel.TabIndex = 2;
            // 
            // QuotesGridDisplayControl
            // 
            this.Controls.Add(this.myCornerPanel);
            this.Controls.Add(this.mySymbolEdit);
            this.Controls.Add(this.myVScroll);
            this.Controls.Add(this.myHScroll);
            this.Name = "QuotesGridDisplayControl";
            this.Size = new System.Drawing.Size(240, 200);
            this.ResumeLayout(false);
		}

        /// <summary>
        /// Puts the horizontal bar along the bottom, the vertical bar along the right and the
        /// corner panel in the square between them. Example: a 240 by 200 control with 16 px
        /// metrics gets the horizontal bar at (0,184) sized 224 by 16. Scroll ranges depend on the
        /// size, so they are recomputed.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            myHScroll.Bounds = new Rectangle(0, Height - SystemInformation.HorizontalScrollBarHeight, Width - SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);
            myVScroll.Bounds = new Rectangle(Width - SystemInformation.VerticalScrollBarWidth, 0, SystemInformation.VerticalScrollBarWidth, Height - SystemInformation.HorizontalScrollBarHeight);
            myCornerPanel.Bounds = new Rectangle(Width - SystemInformation.VerticalScrollBarWidth, Height - SystemInformation.HorizontalScrollBarHeight, SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);

            CalculateScrollers();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The row and column arithmetic below divides by these sizes, which stay zero until
            // CalculateCellSizes has run.
            if (myCellHeight <= 0 || myCellWidth <= 0) return;

            Graphics g = e.Graphics;
            // The whole area is first filled with the control colour, so space past the last cell
            // or past MAX_CELLS shows no stale pixels.
            g.FillRectangle(SystemBrushes.Control, 0, 0, Width, Height);

            // This count includes a partly visible last row and column, so the cut-off cell at the
            // window edge is painted too.
            Size cellRange = CalculateWindowCellRange(Width, Height);

            Point orig = AdjustedOrigin(cellRange);
            // The clip rectangle may cover only part of the window, so painting starts at the
            // first row it touches. Both the start row and the remaining row count shift by the
            // same number of rows.
            int startCellRow = orig.Y + e.ClipRectangle.Top / myCellHeight;
            cellRange.Height -= e.ClipRectangle.Top / myCellHeight;

            // Pixel top of the first row that is painted, relative to the top of the window.
            int yc = (startCellRow - orig.Y) * myCellHeight;
            // The header labels are drawn only when the invalidated area reaches into the header
            // column.
            bool paintHeaderColumn = e.ClipRectangle.Left <= myHeaderWidth;

            // The header column is subtracted first; when the clip starts inside the header this
            // is zero or negative and integer division truncates toward zero, so painting starts
            // at the origin column.
            int startCellColumn = orig.X + (e.ClipRectangle.Left - myHeaderWidth) / myCellWidth;
            cellRange.Width -= (e.ClipRectangle.Left - myHeaderWidth) / myCellWidth;

            // Rows stop at MAX_CELLS_Y even when the window could show more, which leaves the
            // control-colour fill below the last row.
            for (int row = startCellRow; row < startCellRow + cellRange.Height && row < MAX_CELLS_Y; row++)
            {
                int xc;
                if (paintHeaderColumn)
                {
                    PaintHeaderCell(g, yc);
                }
                for (int column = startCellColumn; column < startCellColumn + cellRange.Width && column < MAX_CELLS_X; column++)
                {
                    xc = (column - orig.X) * myCellWidth + myHeaderWidth;
                    // A null data source paints every cell as empty rather than indexing into it.
                    PaintCell(g, xc, yc, myCurrentCell.X == column && myCurrentCell.Y == row, mySelectionOrigin.X == column && mySelectionOrigin.Y == row, IsCellInSelection(row, column), myInsertionMarkerPosition.X == column && myInsertionMarkerPosition.Y == row, myDataSource==null?null:myDataSource[row, column]);
                    // The hovered cell may have new data after a change event, so its tooltip text
                    // is rebuilt each time it repaints.
                    if (myMouseHoverCell == new Point(column, row))
                    {
                        UpdateToolTip();
                    }
                }
                yc += myCellHeight;
            }
            // Repaints the square between the bar ends, which the cells painted over.
            if (myShowScrollBars) g.FillRectangle(SystemBrushes.Control, Width - myVScroll.Width, Height - myHScroll.Height, myVScroll.Width, myHScroll.Height);

            // Resize the symbol edit control to accommodate changing window Size
            if (mySymbolEdit.Visible)
            {
                // Same inset as EnterEditMode: one pixel in on each side and one more off the
                // right and bottom, so the box sits inside the cell border.
                Rectangle r = GetCellRect(myCurrentCell.Y, myCurrentCell.X);
                r.Inflate(-1, -1);
                r.Width -= 1;
                r.Height -= 1;
                mySymbolEdit.Bounds = r;
            }
        }

        /// <summary>
        /// Cell sizes come from text measurement, so a font change resizes every cell. The edit box
        /// gets the same font so typed text matches the grid.
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            mySymbolEdit.Font = Font;
            CalculateCellSizes();
            CalculateWholeCellsRange();
            Invalidate();
        }

        /// <summary>
        /// An open edit is discarded because its box is tied to a cell position that may no longer
        /// be visible. The whole-cell count is recomputed for the new size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ExitEditMode(false);
            CalculateWholeCellsRange();
            Invalidate();
        }

        /// <summary>
        /// Wheel deltas smaller than one notch divide to zero, so no row is scrolled, though an
        /// open edit is still closed.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel (e);
            if (e.Delta != 0)
            {
                // One wheel notch reports a delta of 120, so this scrolls one row per notch in the
                // direction of the wheel.
                Scroll(-e.Delta / 120);
            }
        }

        /// <summary>
        /// Modifiers are stripped first, so Shift+Tab, Ctrl+arrows and the other combinations also
        /// reach OnKeyDown instead of being used for dialog navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keys)
        {
            Keys key = keys & Keys.KeyCode;
            return base.IsInputKey (key) || key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right || key == Keys.PageUp || key == Keys.PageDown || key == Keys.Home || key == Keys.End || key == Keys.Tab || key == Keys.Apps || key == Keys.Enter || key == Keys.Return || key == Keys.Escape || key == Keys.Delete;
        }

        /// <summary>
        /// Moves the current cell for navigation keys, scrolls the origin to keep it visible, and
        /// extends or clears the selection by the Shift state. Handled starts true and is reset
        /// only for Ctrl+Tab and unlisted keys.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            e.Handled = true;

            // Keys are ignored while a mouse selection is in progress so the two cannot move the
            // current cell at the same time.
            if (myMouseSelecting) 
            {
                base.OnKeyDown (e);
                return;
            }
            bool ctrl = (e.Modifiers & Keys.Control) != 0, shift = (e.Modifiers & Keys.Shift) != 0;
            // Snapshots used afterwards to decide whether the selection changes and whether a
            // recalculation and repaint are needed.
            Point oldCurrentCell = myCurrentCell;
            Point oldOrigin = myOrigin;
            switch (e.KeyCode)
            {
            case Keys.Home:
                // Home goes to column 0 and scrolls fully left; Ctrl+Home also goes to row 0.
                myCurrentCell.X = 0;
                myOrigin.X = 0;
                if(ctrl)
                {
                    myCurrentCell.Y = 0;
                    myOrigin.Y = 0;
                }
                break;
            case Keys.End:
                // End goes to the last used column of the current row as reported by the source.
                // The origin is moved afterwards by AdjustOriginForVisibleCell.
                myCurrentCell.X = myDataSource==null?myWholeCellsRange.Width : myDataSource.MaxColumnIndexForRow(myCurrentCell.Y);
                break;
            case Keys.Left:
                // Ctrl+Left jumps one screen of whole columns. Example: 3 whole columns and
                // current X 5 give X 2; from X 1 the result is clamped to 0.
                if(ctrl) myCurrentCell.X -= myWholeCellsRange.Width; else myCurrentCell.X -= 1;
                if(myCurrentCell.X < 0) myCurrentCell.X = 0;
                if(myOrigin.X > myCurrentCell.X) myOrigin.X = myCurrentCell.X;
                break;
            case Keys.Right:
                if(ctrl) myCurrentCell.X += myWholeCellsRange.Width; else myCurrentCell.X += 1;
                if(myCurrentCell.X >= MAX_CELLS_X) myCurrentCell.X = MAX_CELLS_X - 1;
                // Keeps the current cell inside the whole visible columns. Example: origin 0 with
                // 3 whole columns, moving to X 3 gives 0 + 3 < 4, so the origin becomes 1.
                if(myOrigin.X + myWholeCellsRange.Width < myCurrentCell.X + 1) 
                    myOrigin.X = myCurrentCell.X - myWholeCellsRange.Width + 1;
                break;
            case Keys.Up:
                if(ctrl) myCurrentCell.Y -= myWholeCellsRange.Height; else myCurrentCell.Y -= 1;
                if(myCurrentCell.Y < 0) myCurrentCell.Y = 0;
                if(myOrigin.Y > myCurrentCell.Y) myOrigin.Y = myCurrentCell.Y;
                break;
            case Keys.Down:
                if(ctrl) myCurrentCell.Y += myWholeCellsRange.Height; else myCurrentCell.Y += 1;
                if(myCurrentCell.Y >= MAX_CELLS_Y) myCurrentCell.Y = MAX_CELLS_Y - 1;
                // Same rule for rows. Example: origin 10 with 2 whole rows, moving to Y 12 gives
                // 12 < 13, so the origin becomes 11.
                if(myOrigin.Y + myWholeCellsRange.Height < myCurrentCell.Y + 1) 
                    myOrigin.Y = myCurrentCell.Y - myWholeCellsRange.Height + 1;
                break;
            case Keys.Tab:
                // Ctrl+Tab is left unhandled so the host can use it for focus or window switching.
                if(ctrl) e.Handled = false;
                else if(shift) {shift = false; goto case Keys.Left;} // Backtab - as normal Tab above
                else goto case Keys.Right;
                break;
            case Keys.PageUp:
                // Page keys reuse the Ctrl jump of a whole screen in the Up and Down cases.
                ctrl = true;
                goto case Keys.Up;
            case Keys.PageDown:
                ctrl = true;
                goto case Keys.Down;
            case Keys.Return:
                // Return opens the editor with the current cell's symbol in it.
                EnterEditMode();
                break;
            case Keys.Delete:
                // Delete clears every non-empty selected cell as one undoable action.
                DeleteFromKeyboard();
                break;
            default:
                e.Handled = false;
                break;
            }
            if (e.Handled)
            {
                // Runs for every handled key, including Return and Delete, so the current cell is
                // visible before any repaint.
                AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
            }

            // Example: current (2,2) with no selection, Shift+Right makes the anchor (2,2) and the
            // current cell (3,2). Moving back onto (2,2) with Shift clears the selection, and any
            // move without Shift clears it as well.
            if (myCurrentCell != oldCurrentCell)
            {
                if (shift)
                {
                    // Shift extends the selection from its anchor; moving back onto the anchor
                    // clears it.
                    if (mySelectionOrigin != myCurrentCell)
                    {
                        if (mySelectionOrigin == EMPTYORG)
                            mySelectionOrigin = oldCurrentCell;
                        mySelectionTopLeft = new Point(Math.Min(mySelectionOrigin.X, myCurrentCell.X), Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
                        mySelectionBottomRight = new Point(Math.Max(mySelectionOrigin.X, myCurrentCell.X), Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));
                    }
                    else
                        mySelectionOrigin = EMPTYORG;
                }
                else
                    mySelectionOrigin = EMPTYORG;
            }
            // Scroll ranges follow the origin, and Refresh paints at once so holding a key shows
            // every step.
            if (myOrigin != oldOrigin || myCurrentCell != oldCurrentCell)
            {
                CalculateScrollers();
                Refresh();
            }

            base.OnKeyDown (e);
        }

        /// <summary>
        /// Typing a letter, digit, punctuation mark, '=' or '$' on the grid opens the editor seeded
        /// with that character in upper case. A key press already handled elsewhere is ignored.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!e.Handled)
            {
                base.OnKeyPress(e);
                if (char.IsLetterOrDigit(e.KeyChar) || 
                    char.IsPunctuation(e.KeyChar) ||
                    e.KeyChar == '=' ||
                    e.KeyChar == '$')
                {
                    EnterEditMode(char.ToUpper(e.KeyChar));
                }
            }
        }

        /// <summary>
        /// The first press of a double-click has stored the clicked cell. That cell becomes the
        /// only selected cell and is scrolled into view. If the link delegate accepts the cell's
        /// valid symbol, editing is skipped; otherwise the editor opens on the cell.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            if (myLastClickedCell != EMPTYORG)
            {
                if (myCurrentCell != myLastClickedCell || mySelectionOrigin != EMPTYORG)
                {
                    myCurrentCell = myLastClickedCell;
                    mySelectionOrigin = EMPTYORG;
                    AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
                    Refresh();
                }
                if (mySendSymbolLinkDelegate != null)
                {
                    if (myDataSource[myCurrentCell.Y, myCurrentCell.X] != null && myDataSource[myCurrentCell.Y, myCurrentCell.X].IsValid() &&
                        mySendSymbolLinkDelegate(myDataSource[myCurrentCell.Y, myCurrentCell.X].SymbolName, true, false, false)) return;
                }
                EnterEditMode();
            }
        }

        /// <summary>
        /// Handles presses in three ways: a second button cancels, the left button moves, extends
        /// or arms a drag, and the right button moves the current cell for the menu.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown (e);
            Point oldCurrentCell = myCurrentCell;
            Point oldOrigin = myOrigin;
            // A second button pressed while another is held cancels any selection and a pending
            // drag, instead of starting a new action.
            if (myLastButton != MouseButtons.None)
            {
                if (mySelectionOrigin != EMPTYORG)
                {
                    mySelectionOrigin = EMPTYORG;
                    Refresh();
                }
                myLastButton = MouseButtons.None;
                myCanStartDnD = false;
                return;
            }
            // Recorded before the press is handled, so OnMouseUp can match a release to this
            // press.
            myLastButton = e.Button;
            bool shift = (ModifierKeys & Keys.Shift) == Keys.Shift;
            bool alt = (ModifierKeys & Keys.Alt) == Keys.Alt;
            // The clicked cell is taken from the pixel position before any scrolling happens.
            Point xyCell = CellFromXY(e.X, e.Y);

            if (e.Button == MouseButtons.Left)
            {
                // A left press anywhere discards an open edit without saving it.
                ExitEditMode(false);
                myLastClickedCell = xyCell;
                // A press on the header or beyond MAX_CELLS is remembered as EMPTYORG, so a
                // following double-click does nothing.
                if (xyCell == EMPTYORG) return;
                if (shift)
                {
                    // With Shift the current cell jumps to the clicked cell, and the selection is
                    // built from the old current cell further down.
                    if (myCurrentCell != xyCell)
                    {
                        myCurrentCell = xyCell;
                    }
                }
                else
                {
                    if (mySendSymbolLinkDelegate != null)
                    {
                        if (myDataSource[xyCell.Y, xyCell.X] != null && myDataSource[xyCell.Y, xyCell.X].IsValid())
                        {
                            // Every plain left click on a valid symbol sends it through the link
                            // delegate. The Alt flag is passed through, and the press goes on to
                            // select or drag.
                            mySendSymbolLinkDelegate(myDataSource[xyCell.Y, xyCell.X].SymbolName, false, alt, false);
                        }
                    }
                    // A press on an already selected cell, or on the lone current cell, arms a
                    // drag; the drag only starts after the pointer moves by the system drag size.
                    // myLastButton is cleared so OnMouseUp treats the press as finished.
                    if (IsCellInSelection(xyCell.Y, xyCell.X) || xyCell == myCurrentCell && mySelectionOrigin == EMPTYORG)
                    {
                        if(mySystemDnDHandler != null)
                        {
                            myLastButton = MouseButtons.None;
                            myCanStartDnD = true;
                            myMouseDownPos = new Point(e.X, e.Y);
                            return;
                        }
                    }
                    else
                    {
                        // A press outside the selection makes the clicked cell current and starts
                        // a mouse selection with no anchor yet; the first move to another cell
                        // sets it.
                        if (myCurrentCell != xyCell)
                        {
                            myCurrentCell = xyCell;
                        }
                        myMouseSelecting = true;
                        mySelectionOrigin = EMPTYORG;
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right press outside the selection moves the current cell there and drops the
                // selection, so the menu acts on that cell. A right press inside the selection
                // keeps it.
                if (xyCell != EMPTYORG && !IsCellInSelection(xyCell.Y, xyCell.X) && xyCell != myCurrentCell)
                {
                    myCurrentCell = xyCell;
                    mySelectionOrigin = EMPTYORG;
                }
            }

            if (myCurrentCell != oldCurrentCell)
            {
                AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
                if (myCurrentCell != oldCurrentCell && shift)
                {
                    if (mySelectionOrigin != myCurrentCell)
                    {
                        if (mySelectionOrigin == EMPTYORG)
                            mySelectionOrigin = oldCurrentCell;
                        // Dragging on after a Shift-click keeps extending from the same anchor.
                        myMouseSelecting = true;
                        mySelectionTopLeft = new Point(Math.Min(mySelectionOrigin.X, myCurrentCell.X), Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
                        mySelectionBottomRight = new Point(Math.Max(mySelectionOrigin.X, myCurrentCell.X), Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));
                    }
                    else
                        mySelectionOrigin = EMPTYORG;
                }
            }

            // After the view scrolls, the cell under the double-click position is no longer the
            // one recorded, so double-click editing is cancelled.
            if (myOrigin != oldOrigin) myLastClickedCell = EMPTYORG;

            if (myOrigin != oldOrigin || myCurrentCell != oldCurrentCell)
            {
                CalculateScrollers();
                Refresh();
            }
        }

        /// <summary>
        /// Stops edge scrolling, shows the context menu for a completed right click, and ends any
        /// mouse selection or armed drag.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            StopScrollTimer();
            // A menu appears only if the right button was the tracked press. A second button
            // pressed earlier resets myLastButton, so no menu follows then.
            if(e.Button == myLastButton && e.Button == MouseButtons.Right && myPopupMenuItemsDelegate != null)
            {
                // The selection counts as empty unless at least one selected cell holds a symbol;
                // without a data source it always counts as empty. The scan stops at the first
                // non-empty cell.
                bool isEmptySelection = true;
                if(myDataSource != null)
                {
                    if(mySelectionOrigin == EMPTYORG)
                        isEmptySelection = myDataSource[myCurrentCell.Y, myCurrentCell.X] == null;
                    else
                        for(int row = mySelectionTopLeft.Y; row <= mySelectionBottomRight.Y; row++)
                        {
                            for(int column = mySelectionTopLeft.X; column <= mySelectionBottomRight.X; column++)
                            {
                                if(myDataSource[row, column] != null)
                                {
                                    isEmptySelection = false;
                                    break;
                                }
                            }
                            if(!isEmptySelection) break;
                        }
                }
                // The menu items come from the host and are shown at the release point in client
                // coordinates.
                ContextMenu popup = new  ContextMenu(myPopupMenuItemsDelegate(isEmptySelection));
                if(popup != null)
                    popup.Show(this, new Point(e.X, e.Y));
            }

            // Releasing any button ends a mouse selection and disarms a pending drag.
            myMouseSelecting = false;
            myCanStartDnD = false;
            // A selection that has shrunk back to its anchor is dropped, so one cell is never
            // shown as a selection.
            if (mySelectionOrigin == myCurrentCell)
            {
                mySelectionOrigin = EMPTYORG;
                Refresh();
            }
            myLastButton = MouseButtons.None;
            base.OnMouseUp (e);
        }

        /// <summary>
        /// The pointer works in one of three modes: extending a mouse selection, waiting to start
        /// an armed drag, or plain hovering for tooltips.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (myMouseSelecting)
            {
                Point oldCurrentCell = myCurrentCell;
                Point oldOrigin = myOrigin;
                // Inside the grid the current cell follows the pointer, and any edge scrolling
                // stops.
                if(AdjustedClientRectangle.Contains(e.X, e.Y))
                {
                    StopScrollTimer();
                    Point xyCell = CellFromXY(e.X, e.Y);
                    if (xyCell != EMPTYORG && myCurrentCell != xyCell)
                    {
                        myCurrentCell = xyCell;
                    }
                }
                else if(!IsScrollTimerRunning())
                {
                    // Outside the grid the current cell first steps one cell toward the pointer
                    // right away. The timer is started only if the cell can still move further in
                    // that direction, e.g. not when column 0 has just been reached.
                    bool needTimer = false;
                    if (e.X < myHeaderWidth)
                    {
                        if (myCurrentCell.X > 0) myCurrentCell.X--;
                        if (myCurrentCell.X > 0) needTimer = true;
                    }
                    if (e.Y < 0)
                    {
                        if (myCurrentCell.Y > 0) myCurrentCell.Y--;
                        if (myCurrentCell.Y > 0) needTimer = true;
                    }
                    // Past the right edge means beyond the vertical bar's left side when bars are
                    // shown, or beyond the control's width otherwise.
                    if (e.X > Width - (myShowScrollBars?myVScroll.Width:0))
                    {
                        if (myCurrentCell.X < MAX_CELLS_X - 1) myCurrentCell.X++;
                        if (myCurrentCell.X < MAX_CELLS_X - 1) needTimer = true;
                    }
                    if (e.Y > Height - (myShowScrollBars?myHScroll.Height:0))
                    {
                        if (myCurrentCell.Y < MAX_CELLS_Y - 1) myCurrentCell.Y++;
                        if (myCurrentCell.Y < MAX_CELLS_Y - 1) needTimer = true;
                    }
                    if (myCurrentCell != oldCurrentCell)
                    {
                        AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
                    }
                    if (needTimer)
                    {
                        StartScrollTimer();
                    }
                }

                // The first move away from the pressed cell makes that cell the anchor, so the
                // selection always spans from where the drag began.
                if (myCurrentCell != oldCurrentCell)
                {
                    if (mySelectionOrigin == EMPTYORG)
                        mySelectionOrigin = oldCurrentCell;
                    mySelectionTopLeft = new Point(Math.Min(mySelectionOrigin.X, myCurrentCell.X), Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
                    mySelectionBottomRight = new Point(Math.Max(mySelectionOrigin.X, myCurrentCell.X), Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));
                }

                if (myOrigin != oldOrigin || myCurrentCell != oldCurrentCell)
                {
                    CalculateScrollers();
                    Refresh();
                }
            }
            else if(myCanStartDnD)
            {
                // Moving with a drag armed cancels double-click editing, even before the drag size
                // is reached.
                myLastClickedCell = EMPTYORG;
                if(Math.Abs(e.X - myMouseDownPos.X) >= SystemInformation.DragSize.Width ||
                    Math.Abs(e.Y - myMouseDownPos.Y) >= SystemInformation.DragSize.Height)
                {
                    myCanStartDnD = false;
                    mySystemDnDHandler.OnSystemDragStart(new EventArgs());
                }
            }
            else
            {
                // In hover mode the tooltip is rebuilt only when the pointer enters another cell
                // or crosses between the name line and the price lines.
                Point mouseHoverCell = CellFromXY(e.X, e.Y);
                bool okhvr = myMouseHoverOverName;
                // The name occupies the first line of each cell; the tooltip differs for the name
                // and for the price lines.
                myMouseHoverOverName = e.Y % myCellHeight < myLineHeight;
                if(mouseHoverCell != myMouseHoverCell || myMouseHoverOverName != okhvr)
                {
                    myMouseHoverCell = mouseHoverCell;
                    UpdateToolTip();
                }
            }
            base.OnMouseMove (e);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Area treated as cells while a mouse selection runs: it starts right of the header and,
        /// when bars are shown, its size is reduced by their thickness.
        /// </summary>
        private Rectangle AdjustedClientRectangle
        {
            get
            { return new Rectangle(myHeaderWidth, 0, Width - (myShowScrollBars?myVScroll.Width:0), Height - (myShowScrollBars?myHScroll.Height:0));
            }
        }

        /// <summary>
        /// Runs every 100 ms while a mouse selection is outside the grid, and moves the current
        /// cell toward the pointer at a speed set by the pointer's distance from the edge.
        /// </summary>
        private void OnScrollTimer(object sender, System.EventArgs e)
        {
            // The timer can still tick after the button is released or the pointer returns inside
            // the grid; such ticks do nothing.
            if(!myMouseSelecting) return;   // return silently
            if(Control.MouseButtons != MouseButtons.Left) return;   // return silently
            if(AdjustedClientRectangle.Contains(Control.MousePosition)) return;   // return silently
            // The timer has no event position, so the pointer is read from the screen and
            // converted to client coordinates.
            Point mouse = PointToClient(Control.MousePosition);
    
            Point oldCurrentCell = myCurrentCell;
            if(mouse.X < myHeaderWidth)
            {
                // Example: 100 px cells with the pointer 30 px left of the header. The sum goes
                // -30, -60, -90, -120; on the fourth tick -120 / 100 moves one column left and
                // -120 % 100 leaves -20.
                myScrollDisplacement.Width += mouse.X - myHeaderWidth;
                // Displacement builds up across timer ticks while the pointer stays outside the
                // grid. A whole cell is moved only once it reaches a full cell width, so the
                // pointer's distance from the edge sets the scroll speed. The remainder is kept
                // for the next tick.
                if(myScrollDisplacement.Width <= -myCellWidth)
                {
                    myCurrentCell.X += myScrollDisplacement.Width / myCellWidth;
                    if (myCurrentCell.X < 0) myCurrentCell.X = 0;
                    myScrollDisplacement.Width %= myCellWidth;
                }
            }
            if(mouse.Y < 0)
            {
                myScrollDisplacement.Height += mouse.Y;
                if(myScrollDisplacement.Height <= -myCellHeight)
                {
                    myCurrentCell.Y += myScrollDisplacement.Height / myCellHeight;
                    if (myCurrentCell.Y < 0) myCurrentCell.Y = 0;
                    myScrollDisplacement.Height %= myCellHeight;
                }
            }
            if(mouse.X > Width - (myShowScrollBars?myVScroll.Width:0))
            {
                // On the right the overshoot is measured from the edge of the vertical bar, or
                // from the control edge when bars are hidden, and is positive.
                myScrollDisplacement.Width += mouse.X - Width + (myShowScrollBars?myVScroll.Width:0);
                if(myScrollDisplacement.Width >= myCellWidth)
                {
                    myCurrentCell.X += myScrollDisplacement.Width / myCellWidth;
                    if (myCurrentCell.X >= MAX_CELLS_X) myCurrentCell.X = MAX_CELLS_X;
                    myScrollDisplacement.Width %= myCellWidth;
                }
            }
            if(mouse.Y > Height - (myShowScrollBars?myHScroll.Height:0))
            {
                myScrollDisplacement.Height += mouse.Y - Height + (myShowScrollBars?myHScroll.Height:0);
                if(myScrollDisplacement.Height >= myCellHeight)
                {
                    myCurrentCell.Y += myScrollDisplacement.Height / myCellHeight;
                    if (myCurrentCell.Y >= MAX_CELLS_Y) myCurrentCell.Y = MAX_CELLS_Y;
                    myScrollDisplacement.Height %= myCellHeight;
                }
            }
            // OnMouseMove set the anchor before starting the timer, since the timer only starts
            // after the current cell has moved, so the rectangle is rebuilt from a real anchor.
            if(myCurrentCell != oldCurrentCell)
            {
                AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
                mySelectionTopLeft = new Point(Math.Min(mySelectionOrigin.X, myCurrentCell.X), Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
                mySelectionBottomRight = new Point(Math.Max(mySelectionOrigin.X, myCurrentCell.X), Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));
                CalculateScrollers();
                Refresh();
            }
        }

        /// <summary>
        /// The timer field is non-null exactly while the timer runs; StopScrollTimer disposes it
        /// and sets it to null.
        /// </summary>
        private bool IsScrollTimerRunning()
        { return myScrollTimer != null; }

        /// <summary>
        /// Does nothing while a timer already exists. A new one ticks every 100 ms into
        /// OnScrollTimer.
        /// </summary>
        private void StartScrollTimer()
        {
            if (myScrollTimer == null)
            {
                myScrollTimer = new System.Windows.Forms.Timer();
                myScrollTimer.Interval = 100;
                myScrollTimer.Tick += OnScrollTimer;
                // Displacement is reset on every start so leftover movement from an earlier drag
                // is not applied.
                myScrollDisplacement = Size.Empty;
                myScrollTimer.Start();
            }
        }

        /// <summary>
        /// The timer is disposed rather than kept, so IsScrollTimerRunning can rely on the field
        /// being null.
        /// </summary>
        private void StopScrollTimer()
        {
            if (myScrollTimer != null)
            {
                myScrollTimer.Stop();
                myScrollTimer.Dispose();
                myScrollTimer = null;
            }
        }

        /// <summary>
        /// Over the name line the tooltip comes from the cell itself; over the price lines it shows
        /// the status description, but only when the status is not OK. Any other case sets an empty
        /// text, which hides the tooltip. SetToolTip is called only when the text changes, since
        /// OnPaint calls this on every repaint of the hovered cell.
        /// </summary>
        private void UpdateToolTip()
        {
            string v = "";
            if (myDataSource != null)
            {
                QGridCellDataSource c = myDataSource[myMouseHoverCell.Y, myMouseHoverCell.X];
                if (c != null)
                {
                    if (myMouseHoverOverName)
                    {
                        v = c.GetCellToolTip();
                    }
                    else
                    {
                        if (c.StatusCode != StatusCode.OK)
                            v = c.StatusDescription.ToString();
                    }
                }
            }
            if (v != myToolTip.GetToolTip(this))
            {
                myToolTip.SetToolTip(this, v);
            }
        }

        /// <summary>
        /// Bounds are inclusive on all four sides. With no anchor even the current cell returns
        /// false.
        /// </summary>
        private bool IsCellInSelection(int row, int column)
        {
            if (mySelectionOrigin == EMPTYORG) return false;
            if (row < mySelectionTopLeft.Y || row > mySelectionBottomRight.Y || column < mySelectionTopLeft.X || column > mySelectionBottomRight.X) return false;
            return true;
        }

        /// <summary>
        /// Scrolls by the least amount that makes the column fully visible, and leaves the origin
        /// alone if it already is. Example: origin 10 with 3 whole columns and column 14 gives 12
        /// &lt; 14, so the origin becomes 12 and columns 12 to 14 show.
        /// </summary>
        private void AdjustOriginForVisibleColumn(int column)
        {
            if (myOrigin.X > column)
            {
                myOrigin.X = column;
            }
            else if (myOrigin.X + myWholeCellsRange.Width - 1 < column)
            {
                myOrigin.X = column - myWholeCellsRange.Width + 1;
            }
        }

        private void AdjustOriginForVisibleRow(int row)
        {
            if (myOrigin.Y > row)
            {
                myOrigin.Y = row;
            }
            else if (myOrigin.Y + myWholeCellsRange.Height - 1 < row)
            {
                myOrigin.Y = row - myWholeCellsRange.Height + 1;
            }
        }

        /// <summary>
        /// Rows and columns are adjusted independently, so a diagonal move scrolls both axes.
        /// </summary>
        private void AdjustOriginForVisibleCell(int row, int column)
        {
            AdjustOriginForVisibleRow(row);
            AdjustOriginForVisibleColumn(column);
        }

        /// <summary>
        /// Closes an open edit without saving, then takes the origin column from the scrollbar's
        /// new value. Event types not listed, such as ThumbPosition, First, Last or EndScroll,
        /// change nothing.
        /// </summary>
        private void OnHScroll(object sender, ScrollEventArgs e)
        {
            ExitEditMode(false);
            bool repaint = false;
            switch (e.Type)
            {
            case ScrollEventType.SmallDecrement:
            case ScrollEventType.LargeDecrement:
            case ScrollEventType.LargeIncrement:
            case ScrollEventType.ThumbTrack:
                if(myOrigin.X != e.NewValue)
                {
                    myOrigin.X = e.NewValue;
                    repaint = true;
                }
                break;
            case ScrollEventType.SmallIncrement:
                // SmallIncrement moves normally until the thumb reaches its last position. At that
                // point the scrollbar Maximum is grown by one step, up to MAX_CELLS - 1, so the
                // grid can scroll past the current data extent.
                if(myHScroll.Value != myHScroll.Maximum - myHScroll.LargeChange + 1) goto case ScrollEventType.SmallDecrement;
                if(myHScroll.Maximum < MAX_CELLS_X - 1)
                {
                    myOrigin.X += myHScroll.SmallChange;
                    myHScroll.Maximum += myHScroll.SmallChange;
                    // The event's new value is moved along with the grown range, so the bar shows
                    // the thumb at the position just scrolled to.
                    e.NewValue += myHScroll.SmallChange;
                    repaint = true;
                }
                break;
            }
            if(repaint)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Same handling as OnHScroll for rows, using the vertical bar.
        /// </summary>
        private void OnVScroll(object sender, ScrollEventArgs e)
        {
            ExitEditMode(false);
            bool repaint = false;
            switch (e.Type)
            {
            case ScrollEventType.SmallDecrement:
            case ScrollEventType.LargeDecrement:
            case ScrollEventType.LargeIncrement:
            case ScrollEventType.ThumbTrack:
                if(myOrigin.Y != e.NewValue)
                {
                    myOrigin.Y = e.NewValue;
                    repaint = true;
                }
                break;
            case ScrollEventType.SmallIncrement:
                // Same growth rule as the horizontal bar, limited by MAX_CELLS_Y.
                if(myVScroll.Value != myVScroll.Maximum - myVScroll.LargeChange + 1) goto case ScrollEventType.SmallDecrement;
                if(myVScroll.Maximum < MAX_CELLS_Y - 1)
                {
                    myOrigin.Y += myVScroll.SmallChange;
                    myVScroll.Maximum += myVScroll.SmallChange;
                    e.NewValue += myVScroll.SmallChange;
                    repaint = true;
                }
                break;
            }
            if(repaint)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Positive steps scroll down. The result is clamped at zero and then through
        /// AdjustedOrigin, and written back, so unlike keyboard moves myOrigin itself stays in
        /// range.
        /// </summary>
        void Scroll(int steps)
        {
            ExitEditMode(false);
            myOrigin.Y += steps;
            if (myOrigin.Y < 0) myOrigin.Y = 0;
            myOrigin = AdjustedOrigin(CalculateWindowCellRange(Width, Height));
            CalculateScrollers();
            Refresh();
        }

        /// <summary>
        /// Converts client pixels to a cell using the clamped origin, so a hit matches the painted
        /// position even when myOrigin lies past the range.
        /// </summary>
        private Point CellFromXY(int x, int y)
        {
            // Clicks on or left of the header column map to no cell.
            if(x <= myHeaderWidth) return EMPTYORG;
            Point orig = AdjustedOrigin(CalculateWindowCellRange(Width, Height));
            // Example: with a 14 px header and 100 px cells, x = 250 gives column (250 - 14) / 100
            // + origin = origin + 2.
            Point cell = new Point((x - myHeaderWidth) / myCellWidth + orig.X,
                                   y / myCellHeight + orig.Y);
            // Positions beyond the MAX_CELLS limits, reachable when the last painted cells are
            // partly visible, map to no cell.
            if(cell.X < 0 || cell.X >= MAX_CELLS_X || cell.Y < 0 || cell.Y >= MAX_CELLS_Y) return EMPTYORG;
            return cell;
        }

        /// <summary>
        /// Measures the font to set line height, cell size, candle width and header width. It
        /// creates a Graphics, so the control must be able to create its handle.
        /// </summary>
        private void CalculateCellSizes()
        {
            using (Graphics g = CreateGraphics())
            {
                Size sz;
                // The sample string sets the cell width so that a typical price fits.
                SizeF szf = g.MeasureString("SFHHHH.HH", Font);
                sz = szf.ToSize();
                myLineHeight = sz.Height;
                // A cell holds six text lines: name, open, high, low, last and delta, plus 4 px of
                // padding.
                myCellHeight = myLineHeight * 6 + 4;
                // The candle strip is one letter width plus 4 px, and the header one letter width
                // plus 5 px.
                myCandleStickWidth = g.MeasureString("H", Font).ToSize().Width + 4;
                // Cell width is the sample text width, plus the candle strip only while candles
                // are shown, plus 4 px padding.
                myCellWidth = sz.Width + (myShowCandleSticks?myCandleStickWidth:0) + 4;
                myHeaderWidth = g.MeasureString("H", Font).ToSize().Width + 5;
            }
        }

        /// <summary>
        /// Counts only fully visible cells. Example: width 240, a 16 px bar, a 14 px header and 100
        /// px cells give (240 - 16 - 14) / 100 = 2 columns; height 200, a 16 px bar and 64 px cells
        /// give 184 / 64 = 2 rows. Before cell sizes are known the result is empty.
        /// </summary>
        private void CalculateWholeCellsRange()
        {
            if (Height <= 0 || Width <= 0 || myCellWidth == 0 || myCellHeight == 0)
            {
                myWholeCellsRange = Size.Empty;
            }
            else
            {
                myWholeCellsRange = new Size((Width - (myShowScrollBars?myVScroll.Width:0) - myHeaderWidth) / myCellWidth, (Height - (myShowScrollBars?myHScroll.Height:0)) / myCellHeight);
            }
        }
        
        /// <summary>
        /// Sets each bar's Maximum, Value and LargeChange from the clamped origin, the painted
        /// range and the data extent.
        /// </summary>
        private void CalculateScrollers()
        {
            Size cellRange = CalculateWindowCellRange(Width, Height);

            Point orig = AdjustedOrigin(cellRange);

            // Leaves one spare column past the visible range or the data, so the user can scroll
            // into empty space to add symbols.
            int hMax = orig.X + cellRange.Width + 1;
            if(myDataSource != null && myDataSource.MaxColumnIndex + 2 > hMax) hMax = myDataSource.MaxColumnIndex + 2;
            if(hMax >= MAX_CELLS_X) hMax = MAX_CELLS_X - 1;
            int vMax = orig.Y + cellRange.Height + 2;
            if(myDataSource != null && myDataSource.MaxRowIndex + 2 > vMax) vMax = myDataSource.MaxRowIndex + 2;
            if(vMax >= MAX_CELLS_X) vMax = MAX_CELLS_X - 1;

            // Maximum is set before Value so the new value falls inside the new range.
            myHScroll.Maximum = hMax;
            myVScroll.Maximum = vMax;
            myHScroll.Value = orig.X;
            myVScroll.Value = orig.Y;
            // LargeChange uses whole cells only, so paging never skips a partly hidden cell.
            myHScroll.LargeChange = myWholeCellsRange.Width;
            myVScroll.LargeChange = myWholeCellsRange.Height;
        }

        private Size CalculateWindowCellRange(int windowWidth, int windowHeight)
        {
            // Before cell sizes are known the range is empty, so paint loops and origin clamping
            // do nothing.
            if(myCellWidth == 0 || myCellHeight == 0)  return new Size(0, 0);

            // Cell count that includes a partly visible last row and column, one more than the
            // whole-cell count. Example: with 300 px usable width and 100 px cells this gives 4,
            // while myWholeCellsRange.Width gives 3. Painting and hit-testing use this count;
            // keyboard paging and origin adjustment use the whole-cell count.
            return new Size((windowWidth - myHeaderWidth - (myShowScrollBars?myVScroll.Width:0)) / myCellWidth + 1, (windowHeight - (myShowScrollBars?myHScroll.Height:0)) / myCellHeight + 1) /*difference is here - it's REALLY cells (1 px cell if Width == 1!)*/;
        }

        /// <summary>
        /// Clamps the scroll origin so the visible range never runs past MAX_CELLS and never goes
        /// below zero. The result is a copy; myOrigin itself is left unchanged unless the caller
        /// assigns it back.
        /// </summary>
        private Point AdjustedOrigin(Size cellRange)
        {
            // Works on a copy; callers that need the clamped origin stored assign the result back,
            // as Scroll does.
            Point orig = myOrigin;
            // Example: with MAX_CELLS_X = 1000 and a range of 4 cells, any origin X above 996
            // becomes 997.
            if (orig.X + cellRange.Width > MAX_CELLS_X) orig.X = MAX_CELLS_X - cellRange.Width + 1;
            if (orig.Y + cellRange.Height > MAX_CELLS_Y) orig.Y = MAX_CELLS_Y - cellRange.Height + 1;
            if (orig.X < 0) orig.X = 0;
            if (orig.Y < 0) orig.Y = 0;
            return orig;
        }

        /// <summary>
        /// Paints the label column for one row: the name line stays blank and the five price lines
        /// get the O, H, L, T and delta labels, centred. The right and bottom gridlines close it
        /// off from the cells.
        /// </summary>
        private void PaintHeaderCell(Graphics g, int yc)
		{
			g.FillRectangle(myBackgroundBrush, 0, yc, myHeaderWidth, myCellHeight);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            Rectangle r = new Rectangle(2, yc + myLineHeight + 2, myHeaderWidth - 4, myLineHeight);
            g.DrawString("O", Font, myTextBrush, r, format);
            r.Offset(0, myLineHeight);
            g.DrawString("H", Font, myTextBrush, r, format);
            r.Offset(0, myLineHeight);
            g.DrawString("L", Font, myTextBrush, r, format);
            r.Offset(0, myLineHeight);
            g.DrawString("T", Font, myTextBrush, r, format);
            r.Offset(0, myLineHeight);
            g.DrawString("Δ:", Font, myTextBrush, r, format);
            g.DrawLine(myGridlinesPen, 0, yc+myCellHeight - 1, myHeaderWidth - 1, yc+myCellHeight - 1);
            g.DrawLine(myGridlinesPen, myHeaderWidth - 1, yc, myHeaderWidth - 1, yc+myCellHeight - 1);
        }

        /// <summary>
        /// Selection always wins, then a cell that is not flashing gets the plain background. A
        /// flashing cell is filled with the direction brush for lastDir: down, up, or the zero
        /// brush for anything else.
        /// </summary>
        private Brush GetBackgroundBrush(bool selected, bool active, bool flashing, PriceDirection deltaDir, PriceDirection lastDir)
        {
            if(selected) return mySelectionBackgroundBrush;
            if(!flashing) return myBackgroundBrush;
            if (lastDir == PriceDirection.Down) return myMovingDownBrush;
            else if (lastDir == PriceDirection.Up) return myMovingUpBrush;
            else return myMovingZeroBrush;
        }

        /// <summary>
        /// Selected and not flashing gives the selection text brush. Not colour-tracked and not
        /// flashing gives the plain text brush. Flashing and selected uses the direction brush for
        /// lastDir; flashing and unselected draws text in the background colour over the coloured
        /// fill. Otherwise text takes the delta direction's colour, or plain text for no move.
        /// Example: colour-tracked, unselected, delta -0.5 gives the moving-down brush.
        /// </summary>
        private Brush GetTextBrush(bool selected, bool active, bool flashing, PriceDirection deltaDir, PriceDirection lastDir)
        {
            if(selected && !flashing) return mySelectionTextBrush;
            if(!active && !flashing) return myTextBrush;
            if(flashing)
            {
                if(selected)
                {
                    if (lastDir == PriceDirection.Down) return myMovingDownBrush;
                    else if (lastDir == PriceDirection.Up) return myMovingUpBrush;
                    else return myMovingZeroBrush;
                }
                else
                    return myBackgroundBrush;
            }
            if (deltaDir == PriceDirection.Down) return myMovingDownBrush;
            else if (deltaDir == PriceDirection.Up) return myMovingUpBrush;
            return myTextBrush;
        }

		/// <summary>
		/// Paints one cell at pixel (xc, yc): background, six text lines with their own colours, a
		/// status marker, an optional candle, and finally a border chosen by current, anchor or
		/// insertion state.
		/// </summary>
		private void PaintCell(Graphics g, int xc, int yc, bool current, bool selanchor, bool selected, bool insertion, QGridCellDataSource cds)
		{
            // While the insertion marker sits on a cell, its selection, current and anchor
            // highlighting is suppressed so the marker stays visible.
            selected &= !insertion;
            current &= !insertion;
            selanchor &= !insertion;

			// An empty cell (cds null) gets only this fill and its border.
			if (selected)
				g.FillRectangle(mySelectionBackgroundBrush, xc, yc, myCellWidth, myCellHeight);
			else
				g.FillRectangle(myBackgroundBrush, xc, yc, myCellWidth, myCellHeight);

            if (cds != null)
            {
                Price delta = cds.Delta;
                PriceDirection dir;
                // An undefined delta counts as no move, so the cell is not coloured up or down.
                if(delta == Price.UNDEFINED || (double)delta == 0) dir = PriceDirection.Zero;
                else if((double)delta > 0) dir = PriceDirection.Up;
                else dir = PriceDirection.Down;
                // Direction of the last price change, used when the cell flashes.
                PriceDirection lastDir = cds.LastChange;
                // The same four flags are recomputed for each line of the cell (name, high, low,
                // last, and the open and delta lines). Each line reacts to a different subset of
                // the EColorChange and EHighLowChange settings.
                bool useMove = myColorOnChange == EColorChange.Symbol || myColorOnChange == EColorChange.WholeCell;
                bool useFlash = cds.Flashing && (myFlashOnChange == EColorChange.Symbol || myFlashOnChange == EColorChange.WholeCell);
                bool newHigh = cds.IsNewHigh && myNewHLOnChange == EHighLowChange.WholeCell;
                bool newLow = cds.IsNewLow && myNewHLOnChange == EHighLowChange.WholeCell;
                bool flashingOrHL = useFlash || newHigh || newLow;
                // When flashing, the colour follows the last price change; otherwise it follows
                // the source's direction for the new high or low.
                PriceDirection flashHLDir = useFlash?lastDir:cds.NewHLDirection;
                Brush bkgNameBrush = GetBackgroundBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                Brush txtNameBrush = GetTextBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                // The high line lights up for a new high under both HighLow and WholeCell. A new
                // low lights it only under WholeCell.
                useMove = myColorOnChange == EColorChange.WholeCell;
                useFlash = cds.Flashing && myFlashOnChange == EColorChange.WholeCell;
                newHigh = cds.IsNewHigh && (myNewHLOnChange == EHighLowChange.HighLow || myNewHLOnChange == EHighLowChange.WholeCell);
                newLow = cds.IsNewLow && myNewHLOnChange == EHighLowChange.WholeCell;
                flashingOrHL = useFlash || newHigh || newLow;
                // GetHLDirection prefers Up when both a new high and a new low are set;
                // GetHLDirectionDownFirst below prefers Down, so each of the high and low lines shows its
                // own extreme.
                flashHLDir = useFlash?lastDir:GetHLDirection(newHigh, newLow);
                Brush bkgHighBrush = GetBackgroundBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                Brush txtHighBrush = GetTextBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                useMove = myColorOnChange == EColorChange.WholeCell;
                useFlash = cds.Flashing && myFlashOnChange == EColorChange.WholeCell;
                newHigh = cds.IsNewHigh && myNewHLOnChange == EHighLowChange.WholeCell;
                newLow = cds.IsNewLow && (myNewHLOnChange == EHighLowChange.HighLow || myNewHLOnChange == EHighLowChange.WholeCell);
                flashingOrHL = useFlash || newHigh || newLow;
                flashHLDir = useFlash?lastDir:GetHLDirectionDownFirst(newHigh, newLow);
                Brush bkgLowBrush = GetBackgroundBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                Brush txtLowBrush = GetTextBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                useMove = myColorOnChange == EColorChange.Last || myColorOnChange == EColorChange.WholeCell;
                useFlash = cds.Flashing && (myFlashOnChange == EColorChange.Last || myFlashOnChange == EColorChange.WholeCell);
                newHigh = cds.IsNewHigh && myNewHLOnChange == EHighLowChange.WholeCell;
                newLow = cds.IsNewLow && myNewHLOnChange == EHighLowChange.WholeCell;
                flashingOrHL = useFlash || newHigh || newLow;
                flashHLDir = useFlash?lastDir:cds.NewHLDirection;
                Brush bkgLastBrush = GetBackgroundBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                Brush txtLastBrush = GetTextBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                useMove = myColorOnChange == EColorChange.WholeCell;
                useFlash = cds.Flashing && myFlashOnChange == EColorChange.WholeCell;
                newHigh = cds.IsNewHigh && myNewHLOnChange == EHighLowChange.WholeCell;
                newLow = cds.IsNewLow && myNewHLOnChange == EHighLowChange.WholeCell;
                flashingOrHL = useFlash || newHigh || newLow;
                flashHLDir = useFlash?lastDir:cds.NewHLDirection;
                Brush bkgDeltaBrush = GetBackgroundBrush(selected, useMove, flashingOrHL, dir, flashHLDir);
                Brush txtDeltaBrush = GetTextBrush(selected, useMove, flashingOrHL, dir, flashHLDir);

                // Names are cut with an ellipsis when too wide; prices are right-aligned.
                StringFormat format = new StringFormat();
                format.Trimming = StringTrimming.EllipsisCharacter;
                    
                StringFormat rformat = new StringFormat();
                rformat.Alignment = StringAlignment.Far;

                    
                // The name line spans the whole cell. Price lines stop short of the candle strip
                // when candles are shown, leaving it free for drawing.
                Rectangle r = new Rectangle(xc + 2, yc + 2, myCellWidth - 4, myLineHeight);
                Rectangle rv = new Rectangle(xc + 2, yc + myLineHeight + 2, (myShowCandleSticks?myCellWidth - myCandleStickWidth:myCellWidth) - 4, myLineHeight);
                g.FillRectangle(bkgNameBrush, r);
                g.DrawString(cds.ErgonomicName, Font, txtNameBrush, r, format);
                // The open line is painted with the delta line's brushes, so the two always share
                // colours.
                g.FillRectangle(bkgDeltaBrush, rv);
                g.DrawString(cds.StrOpen, Font, txtDeltaBrush, rv, rformat);
                rv.Offset(0, myLineHeight);
                g.FillRectangle(bkgHighBrush, rv);
                g.DrawString(cds.StrHigh, Font, txtHighBrush, rv, rformat);
                rv.Offset(0, myLineHeight);
                g.FillRectangle(bkgLowBrush, rv);
                g.DrawString(cds.StrLow, Font, txtLowBrush, rv, rformat);
                rv.Offset(0, myLineHeight);
                g.FillRectangle(bkgLastBrush, rv);
                g.DrawString(cds.StrLast, Font, txtLastBrush, rv, rformat);
                // The prefix is drawn left-aligned in the same rectangle as the right-aligned last
                // price.
                g.DrawString(cds.StrLastPrefix, Font, txtLastBrush, rv);
                rv.Offset(0, myLineHeight);
                g.FillRectangle(bkgDeltaBrush, rv);
                g.DrawString(cds.StrDelta, Font, txtDeltaBrush, rv, rformat);

                // A 3 by 4 px marker in the top-right corner: orange for delayed data, red for
                // stale data.
                if (cds.StatusCode == StatusCode.DELAYED)
                {
                    g.FillRectangle(Brushes.Orange, xc + myCellWidth - 5, yc + 1, 3, 4);
                }
                else if (cds.StatusCode == StatusCode.STALE)
                {
                    g.FillRectangle(Brushes.Red, xc + myCellWidth - 5, yc + 1, 3, 4);
                }

                // The candle is drawn only for OK status with all four prices defined and High and
                // Low truly bounding Open and Last. This keeps the scaled coordinates inside the
                // cell.
                if(myShowCandleSticks && cds.StatusCode == StatusCode.OK && cds.Open != Price.UNDEFINED && cds.High != Price.UNDEFINED && cds.Low != Price.UNDEFINED && cds.Last != Price.UNDEFINED && (double)cds.High >= (double)cds.Low && (double)cds.High >= (double)cds.Open && (double)cds.High >= (double)cds.Last && (double)cds.Low <= (double)cds.Open && (double)cds.Low <= (double)cds.Last)
                {
                    double range = (double)cds.High - (double)cds.Low;
                    // A zero range would divide by zero, so a flat horizontal tick is drawn
                    // instead.
                    if (range == 0)
                    {
                        // A flat tick 3.5 lines below the cell top. Example: with 10 px lines it
                        // sits at 35 px.
                        g.DrawLine(myCandleStickOutlinePen, xc + myCellWidth - myCandleStickWidth, yc + (myLineHeight * 7) / 2, xc + myCellWidth - 5, yc + (myLineHeight * 7) / 2);
                    }
                    else
                    {
                        // The wick runs down the middle of the candle strip from 1.5 lines below
                        // the top to half a line above the bottom, covering the mapped price span.
                        g.DrawLine(myCandleStickOutlinePen, xc + myCellWidth - myCandleStickWidth / 2 - 3, yc + (myLineHeight * 3) / 2, xc + myCellWidth - myCandleStickWidth / 2 - 3, yc + myCellHeight - myLineHeight / 2);
                        // Prices are mapped onto the cell height minus two lines, measured up from
                        // half a line above the bottom edge. Example: with myLineHeight 10 and
                        // myCellHeight 64, rv2 = 44, and a price at High maps to 64 - 5 - 44 = 15.
                        int rv2 = myCellHeight - 2 * myLineHeight;
                        // open1 is the pixel row of the lower of open and last and open2 of the
                        // higher one, so open1 is never above open2.
                        int open1 = myCellHeight - myLineHeight / 2 - (int)((System.Math.Min((double)cds.Open, (double)cds.Last) - (double)cds.Low) / range * rv2);
                        int open2 = myCellHeight - myLineHeight / 2 - (int)((System.Math.Max((double)cds.Open, (double)cds.Last) - (double)cds.Low) / range * rv2);

                        // Open and Last can map to the same pixel row; a rectangle of zero height
                        // is then replaced by a line.
                        if (open1 != open2)
                        {
                            // The body spans open2 to open1. It is filled negative when the price
                            // fell from open to last, positive otherwise, then outlined.
                            Rectangle cander = new Rectangle(xc + myCellWidth - myCandleStickWidth, yc + open2, myCandleStickWidth - 6, open1 - open2);
                            if ((double)cds.Open > (double)cds.Last) g.FillRectangle(myNegativeCandleBrush, cander);
                            else g.FillRectangle(myPositiveCandleBrush, cander);
                            g.DrawRectangle(myCandleStickOutlinePen, cander);
                        }
                        else
                            g.DrawLine(myCandleStickOutlinePen, xc + myCellWidth - myCandleStickWidth, yc + open2, xc + myCellWidth - 5, yc + open2);
                    }
                }
            }

            // Only one border is drawn: the current cell wins over the anchor, and the anchor over
            // the insertion marker.
            if (current)
                g.DrawRectangle(mySelectionBorderPen, xc, yc, myCellWidth - 1, myCellHeight - 1);
            else if (selanchor)
                g.DrawRectangle(mySelectionAnchorBorderPen, xc, yc, myCellWidth - 1, myCellHeight - 1);
            else if (insertion)
            {
                // The insertion marker is a thick line along the top and left edges in the
                // gridline colour, marking the drop point.
                using (Pen pen = new Pen(myGridlinesColor, 3))
                {
                    g.DrawLine(pen, xc, yc + 1, xc + myCellWidth - 1, yc + 1);
                    g.DrawLine(pen, xc + 1, yc, xc + 1, yc + myCellHeight - 1);
                }
                // Paint lines against grid
                g.DrawLine(myGridlinesPen, xc, yc + myCellHeight - 1, xc + myCellWidth - 1, yc + myCellHeight - 1);
                g.DrawLine(myGridlinesPen, xc + myCellWidth - 1, yc, xc + myCellWidth - 1, yc + myCellHeight - 1);
            }
            else
            {
                g.DrawLine(myGridlinesPen, xc, yc + myCellHeight - 1, xc + myCellWidth - 1, yc + myCellHeight - 1);
                g.DrawLine(myGridlinesPen, xc + myCellWidth - 1, yc, xc + myCellWidth - 1, yc + myCellHeight - 1);
            }
		}

        /// <summary>
        /// Gives Up whenever a new high is set, Down for a new low alone, Zero for neither.
        /// </summary>
        private static PriceDirection GetHLDirection(bool newHigh, bool newLow )
        {
            if (!newHigh)
            {
                if (!newLow) return PriceDirection.Zero;
                else return PriceDirection.Down;
            }
            else return PriceDirection.Up;
        }
        
        /// <summary>
        /// Gives Down whenever a new low is set, Up for a new high alone, Zero for neither.
        /// </summary>
        private static PriceDirection GetHLDirectionDownFirst(bool newHigh, bool newLow )
        {
            if (!newLow)
            {
                if (!newHigh) return PriceDirection.Zero;
                else return PriceDirection.Up;
            }
            else return PriceDirection.Down;
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// A cell outside the painted range, including EMPTYORG with its negative indices, causes
        /// no invalidation, so callers can pass a cleared marker position safely.
        /// </summary>
        private void InvalidateCell(int row, int column)
        {
            Size cellRange = CalculateWindowCellRange(Width, Height);
            Point orig = AdjustedOrigin(cellRange);

            if (row >= orig.Y && row < orig.Y + cellRange.Height && column >= orig.X && column < orig.X + cellRange.Width)
            {
                // Only cells inside the painted range, including a partial last row or column, are
                // invalidated; others are ignored.
                Invalidate(new Rectangle((column - orig.X)*myCellWidth + myHeaderWidth, (row - orig.Y) * myCellHeight, myCellWidth, myCellHeight));
            }
        }
        
        /// <summary>
        /// Pixel rectangle of a cell within the painted range, using the same clamped origin as
        /// painting.
        /// </summary>
        private Rectangle GetCellRect(int row, int column)
        {
            Size cellRange = CalculateWindowCellRange(Width, Height);
            Point orig = AdjustedOrigin(cellRange);

            if (row >= orig.Y && row < orig.Y + cellRange.Height && column >= orig.X && column < orig.X + cellRange.Width)
            {
                return new Rectangle((column - orig.X)*myCellWidth + myHeaderWidth, (row - orig.Y) * myCellHeight, myCellWidth, myCellHeight);
            }
            // Returns an empty rectangle for a cell outside the view, so an edit box placed there
            // has no size.
            return Rectangle.Empty;
        }
            
        /// <summary>
        /// Opens the editor over the current cell with its existing symbol. A multi-cell selection
        /// is dropped and the cell scrolled into view first, so the box lands on a visible cell. A
        /// second call while editing does nothing.
        /// </summary>
        private void EnterEditMode()
        {
            if (mySymbolEdit.Visible) return;

            if (mySelectionOrigin != EMPTYORG)
            {
                mySelectionOrigin = EMPTYORG;
                AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
                Refresh();
            }
            // The rectangle is inset one pixel each way and shrunk one more on the right and
            // bottom, so the box sits inside the cell border.
            Rectangle r = GetCellRect(myCurrentCell.Y, myCurrentCell.X);
            r.Inflate(-1, -1);
            r.Width -= 1;
            r.Height -= 1;
            mySymbolEdit.Bounds = r;
            mySymbolEdit.Text = (myDataSource == null || myDataSource[myCurrentCell.Y, myCurrentCell.X] == null)?"":myDataSource[myCurrentCell.Y, myCurrentCell.X].SymbolName;
            mySymbolEdit.Visible = true;
            mySymbolEdit.Focus();
        }

        /// <summary>
        /// Opens the editor with only the typed character. The caret is moved to the end so further
        /// keys append to it. Any selection is kept.
        /// </summary>
        private void EnterEditMode(char c)
        {
            if (mySymbolEdit.Visible) return;

            Rectangle r = GetCellRect(myCurrentCell.Y, myCurrentCell.X);
            r.Inflate(-1, -1);
            r.Width -= 1;
            r.Height -= 1;
            mySymbolEdit.Bounds = r;
            mySymbolEdit.Text = string.Format("{0}", c);
            mySymbolEdit.MoveCaretToEnd();
            mySymbolEdit.Visible = true;
            mySymbolEdit.Focus();
        }

        /// <summary>
        /// With saveChanges false the edit box is hidden and focus returns to the grid. With true
        /// the text is committed as an undoable action and the current cell moves on.
        /// </summary>
        private void ExitEditMode(bool saveChanges)
        {
            if(!mySymbolEdit.Visible) return;

            if (!saveChanges)
            {
                mySymbolEdit.Visible = false;
                Focus();
                return;
            }

            if (myDataSource == null) return;

            // Committing empty text clears the symbol; on an already empty cell nothing is
            // recorded in the undo buffer.
            if (mySymbolEdit.Text.Trim() == "")
            {
                if (myDataSource[myCurrentCell.Y, myCurrentCell.X] == null) return;
                UndoBuffer.Get.Execute(new ClearSymbolsAction(myDataSource, myDataSource[myCurrentCell.Y, myCurrentCell.X]));
            }
            else
            {
                string newName = mySymbolEdit.Text.Trim();
                // Committing a name expects the parent form to be a QuotesGridForm, whose LocalKit
                // the validator uses.
                QuotesGridForm form = ParentForm as QuotesGridForm;
                // The validator may rewrite the name; the rewritten text is shown even if the edit
                // is cancelled.
                bool cancel = !InputValidator.UpdateValidateAndShowHint(form.LocalKit, ref newName, PreferWhat.Nothing, mySymbolEdit);
                if (mySymbolEdit.Text.Trim() != newName) mySymbolEdit.Text = newName;
                // A rejected name keeps the editor open for correction.
                if (cancel) return;
                
                // Placing a name in an empty cell and replacing an existing symbol are different
                // undo actions; the replacement records the old name so undo can restore it.
                if (myDataSource[myCurrentCell.Y, myCurrentCell.X] == null) 
                {
                    UndoBuffer.Get.Execute(new SetSymbolAction(myDataSource, myCurrentCell.Y, myCurrentCell.X, newName));
                }
                else
                {
                    UndoBuffer.Get.Execute(new ChangeSymbolAction(myDataSource, myCurrentCell.Y, myCurrentCell.X, myDataSource[myCurrentCell.Y, myCurrentCell.X].SymbolName, newName));
                }

                // Holding Ctrl at commit also sends the new symbol through the link delegate.
                if ((Control.ModifierKeys & Keys.Control) == Keys.Control && mySendSymbolLinkDelegate != null)
                {
                    mySendSymbolLinkDelegate(newName, false, false, true);
                }
            }
            mySymbolEdit.Visible = false;
            Focus();
            // After a commit the cursor moves right, wrapping to the first visible column of the
            // next row when it passes the visible area, so symbols can be typed in one after
            // another.
            myCurrentCell.X += 1;
            // Example: origin X 0 with 3 whole columns and a commit at X 2 moves to X 3, which is
            // at least 3, so the row goes down one and X returns to column 0.
            if (myCurrentCell.X >= MAX_CELLS_X || myCurrentCell.X >= myOrigin.X + myWholeCellsRange.Width)
            {
                if (myCurrentCell.Y < MAX_CELLS_Y) myCurrentCell.Y += 1;
                myCurrentCell.X = AdjustedOrigin(CalculateWindowCellRange(Width, Height)).X;
                AdjustOriginForVisibleCell(myCurrentCell.Y, myCurrentCell.X);
            }
            Refresh();
        }

        /// <summary>
        /// Clears every non-empty selected cell, or the current one when there is no selection, in
        /// one undo action. Nothing is recorded when all of them are empty.
        /// </summary>
        private void DeleteFromKeyboard()
        {
            QGridCellDataSource[] cells = SelectedCells;
            if(cells.Length > 0)
                UndoBuffer.Get.Execute(new ClearSymbolsAction(myDataSource, cells));
        }

        /// <summary>
        /// Return from the edit box commits the entry; any other key it reports closes the box
        /// without saving.
        /// </summary>
        private void OnSymbolEditKey(Keys k)
        {
            if(k == Keys.Return)
            {
                ExitEditMode(true);
            }
            else
            {
                ExitEditMode(false);
            }
        }

        /// <summary>
        /// Runs a symbol search seeded with the typed text. No result keeps editing. One result is
        /// committed through the normal path with validation, undo and cursor advance. Several
        /// results are inserted from the current cell as one composite undo step.
        /// </summary>
        private void OnSymbolSelectClick(object sender, EventArgs e)
        {
            if (myDataSource == null) return;
            string[] symbols = myDataSource.InvokeMultiSymbolSearch(this, mySymbolEdit.Text);
            switch (symbols.Length)
            {
            case 0:
                return;
            case 1:
                mySymbolEdit.Text = symbols[0];
                ExitEditMode(true);
                break;
            default:
                ExitEditMode(false);
                // Several symbols found by the search are inserted as one composite undo step,
                // together with clearing the cell's old symbol.
                UndoBuffer.Get.BeginCompositeAction("Insert Symbols");
                if (myDataSource[myCurrentCell.Y, myCurrentCell.X] != null)
                {
                    UndoBuffer.Get.Execute(new ClearSymbolsAction(myDataSource, myDataSource[myCurrentCell.Y, myCurrentCell.X]));
                }
                UndoBuffer.Get.Execute(new InsertSymbolsAction(myDataSource, myCurrentCell.Y, myCurrentCell.X, symbols));
                UndoBuffer.Get.EndCompositeAction();
                break;
            }
        }

        /// <summary>
        /// A single-cell change repaints only that cell's rectangle, and only if it is on screen.
        /// </summary>
        private void OnDataChanged(int row, int column, EChangeType changeType)
        {
            // InvalidateAll may change the data extent, so the scrollbar ranges are recalculated
            // as well.
            if (changeType == EChangeType.InvalidateAll)
            {
                Invalidate();
                CalculateScrollers();
                return;
            }
            InvalidateCell(row, column);
        }

        #endregion

        #region Internal Protocol
        /// <summary>
        /// Moves the drop marker to cellPos, which may be EMPTYORG to show none.
        /// </summary>
        private void DrawInsertionMarker(Point cellPos)
        {
            // Only the old and new marker cells are repainted. Update forces the paint at once so
            // the marker keeps up with the drag.
            if(myInsertionMarkerPosition == cellPos) return;
            InvalidateCell(myInsertionMarkerPosition.Y, myInsertionMarkerPosition.X);
            myInsertionMarkerPosition = cellPos;
            InvalidateCell(cellPos.Y, cellPos.X);
            Update();
        }

        /// <summary>
        /// Removes the marker; the cell it was on is repainted without it at once.
        /// </summary>
        private void ClearInsertionMarker()
        {
            InvalidateCell(myInsertionMarkerPosition.Y, myInsertionMarkerPosition.X);
            myInsertionMarkerPosition = EMPTYORG;
            Update();
        }

        /// <summary>
        /// Takes client coordinates and returns the drop cell, or EMPTYORG over the header, outside
        /// the grid or over the dragged selection.
        /// </summary>
        private Point CalcInsertionPos(Point pt)
        {
            Point c = CellFromXY(pt.X, pt.Y);
            if(c == EMPTYORG) return EMPTYORG;
            // Dropping onto the dragged selection itself gives no insertion position.
            if(myAmIDragSource && IsCellInSelection(c.Y, c.X)) return EMPTYORG;
            return c;
        }

        /// <summary>
        /// The handler decides whether the drag is accepted. On refusal no marker or feedback
        /// painter is created. Drag positions arrive in screen coordinates: they are converted for
        /// hit-testing, while the painter gets the screen point.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            if(mySystemDnDHandler == null) return;
            if(!mySystemDnDHandler.OnSystemDragEnter(drgevent)) return;

            Point drgpt = new Point(drgevent.X, drgevent.Y);
            Point c = CalcInsertionPos(PointToClient(drgpt));
            DrawInsertionMarker(c);
            myDNDPainter = new DNDFeedbackPainter(this, true, myDNDSymbols);
            myDNDPainter.Enter(drgpt);
        }

        /// <summary>
        /// Updates the marker and picks Move or Copy for each pointer move, then moves the feedback
        /// painter.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            if(!mySystemDnDHandler.OnSystemDragOver(drgevent)) return;

            Point drgpt = new Point(drgevent.X, drgevent.Y);
            Point c = CalcInsertionPos(PointToClient(drgpt));
            DrawInsertionMarker(c);

            // Over no valid cell the drop is refused. The feedback is hidden and the method
            // returns when a painter exists.
            if(c == EMPTYORG)
            {
                drgevent.Effect = DragDropEffects.None;
                if(myDNDPainter != null)
                {
                    myDNDPainter.Leave();
                    return;
                }
            }
            // KeyState bit 4 is Shift and bit 8 is Ctrl. A drag within this grid, or Shift without
            // Ctrl, moves when the source allows it; otherwise the drop copies.
            if((myAmIDragSource || (drgevent.KeyState & 4) != 0) && (drgevent.KeyState & 8) == 0 && (drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move) drgevent.Effect = DragDropEffects.Move;
            else drgevent.Effect = DragDropEffects.Copy;

            // The painter follows the pointer in screen coordinates.
            if(myDNDPainter != null) myDNDPainter.Move(drgpt);
        }

        /// <summary>
        /// Leaving the control removes the marker and disposes the feedback painter, so the next
        /// drag entering gets a new one.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            ClearInsertionMarker();
            if(myDNDPainter != null)
            {
                myDNDPainter.Leave();
                myDNDPainter.Dispose();
                myDNDPainter = null;
            }
        }

        /// <summary>
        /// The marker and feedback are removed before the handler runs. The handler receives the
        /// target cell, which may be EMPTYORG.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            ClearInsertionMarker();
            if(myDNDPainter != null)
            {
                myDNDPainter.Leave();
                myDNDPainter.Dispose();
                myDNDPainter = null;
            }
            if(mySystemDnDHandler != null)
            {
                Point drgpt = new Point(drgevent.X, drgevent.Y);
                Point c = CalcInsertionPos(PointToClient(drgpt));
                mySystemDnDHandler.OnSystemDragDrop(drgevent, c);
            }
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag (qcdevent);
            // KeyState 18 covers the right mouse button (2) and Alt (16); either one cancels the
            // drag.
            if((qcdevent.KeyState & 18) != 0)
                qcdevent.Action = DragAction.Cancel;
        }

        /// <summary>
        /// Starts a drag with this grid as the source and returns the effect the drop ended with;
        /// DoDragDrop returns None when the drag is cancelled.
        /// </summary>
        public DragDropEffects DoSystemDragDrop(object data, DragDropEffects allowedEffects)
        {
            // The flag is read by CalcInsertionPos and OnDragOver while DoDragDrop runs, because
            // the call blocks until the drop ends.
            myAmIDragSource = true;
            DragDropEffects result = DoDragDrop(data, allowedEffects);
            myAmIDragSource = false;
            return result;
        }
        #endregion
    }
}
