/*
 * Draws and drives a scrollable grid of option rows: each row is an OBRowDataSource and each
 * column a header leaf column whose tag picks the record field. The DataSources setter takes over
 * the rows, CalculateRowsToDisplay picks and initializes the window of rows around the matching
 * price, and CalculateMatchingRowIndex marks the row, or pair of rows, nearest that price. Keys,
 * mouse and a drag-scroll timer move myTopRow, the current cell and a rectangular selection, all
 * indexed into the displayed rows, which painting, copying, linking and printing then read.
 * CalculateScroller keeps the parent's vertical scroll bar in step with myTopRow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionBoard
{

	public class OBGridControl : UserControl
	{
      #region private members
      // standard constant
      private static readonly Point EMPTYORG = new Point(-1, -1);
      /// <summary>
      /// Delta of one wheel notch; OnMouseWheel divides by it with integer division, so a delta of
      /// 240 counts as two notches and one of 60 as none.
      /// </summary>
      private const int WHEEL_DELTA = 120;

      // components
      private System.ComponentModel.Container components = null;

      /// <summary>
      /// Raised from OnKeyPress with the upper-cased character of a letter, digit or punctuation
      /// key; when null, the key is only passed on.
      /// </summary>
      public AlNumPressed AlNumPressed;
      /// <summary>
      /// Raised from OnKeyDown with true on Ctrl+PageUp and false on Ctrl+PageDown; the grid itself
      /// neither scrolls nor moves the cell for these keys.
      /// </summary>
      public CtrlPagePressed CtrlPagePressed;

      /// <summary>
      /// Each color below is paired with the brush or pen that painting uses. The getter returns
      /// the color field, and the brush is rebuilt from it only when the matching setter runs;
      /// every setter disposes the old brush first, and Dispose releases whichever brushes are
      /// current.
      /// </summary>
      private Color myGridlinesColor = Color.Gray;
      private Pen myGridlinesPen = new Pen(Brushes.Gray);
      private Color myTextColor = SystemColors.WindowText;
      private Brush myTextBrush = new SolidBrush(SystemColors.WindowText);
      private Color myBackgroundColor = Color.White;
      private Brush myBackgroundBrush = new SolidBrush(SystemColors.Window);
      private Color myMatchingBackgroundColor = Color.White;
      private Brush myMatchingBackgroundBrush = new SolidBrush(Color.Orange);
      private Color myMovingUpColor = Color.Green;
      private Brush myMovingUpBrush = new SolidBrush(Color.Green);
      private Color myMovingDownColor = Color.Red;
      private Brush myMovingDownBrush = new SolidBrush(Color.Red);
      private Color myMovingZeroColor = Color.Blue;
      private Brush myMovingZeroBrush = new SolidBrush(Color.Blue);
      private Color myLessRecentBidAskColor = Color.Orange;
      private Brush myLessRecentBidAskBrush = new SolidBrush(Color.Orange);
      private Color mySelectionTextColor = SystemColors.ControlLightLight;
      private Brush mySelectionTextBrush = new SolidBrush(SystemColors.ControlLightLight);
      private Pen mySelectionTextPen = new Pen(SystemColors.ControlLightLight);
      private Color mySelectionBackgroundColor = SystemColors.ControlDarkDark;
      private Brush mySelectionBackgroundBrush = new SolidBrush(SystemColors.ControlDarkDark);
      /// <summary>
      /// Chooses which columns take net-change text colors in OnPaint and GetPrintSnapshot: Symbol
      /// colors the SYMBOL column, Last the LAST column, WholeRow every column.
      /// </summary>
      private EColorChange myColorOnChange = EColorChange.WholeRow;
      /// <summary>
      /// Chooses which columns show the flash background while a field flashes, with the same
      /// Symbol, Last and WholeRow meanings as myColorOnChange.
      /// </summary>
      private EColorChange myFlashOnChange = EColorChange.Last;
      
      /// <summary>
      /// Price the row window is centered on and the highlight is measured against; it starts as
      /// NaN, and CalculateRowsToDisplay shows no rows while Value.IsUndefined reports it as
      /// undefined.
      /// </summary>
      private double myMatchingPrice = double.NaN;
      /// <summary>
      /// Index into myDisplayDataSources of the highlighted row, or -1 for none.
      /// CalculateMatchingRowIndex keeps the previous value in its borderline case, so callers that
      /// change the row window reset it first.
      /// </summary>
      private int myMatchingRowIndex = -1;
      /// <summary>
      /// Size of the row window when not all rows are shown; it only matters once myDataSources
      /// holds more rows than this.
      /// </summary>
      private int myRowsToDisplay = 10;
      /// <summary>
      /// Every row handed in through DataSources, owned by the grid. The searches in
      /// CalculateRowsToDisplay and CalculateMatchingRowIndex stop at the first strike past the
      /// price, so they expect rows in ascending strike order.
      /// </summary>
      private ArrayList myDataSources = new ArrayList();
      /// <summary>
      /// Rows currently shown, a contiguous run of myDataSources; every row index held in the
      /// current cell, selection corners, myTopRow and myMatchingRowIndex refers to this list.
      /// </summary>
      private ArrayList myDisplayDataSources = new ArrayList();
      /// <summary>
      /// Focused cell as (leaf column index, display row index). It is a field of struct type, so
      /// writes such as myCurrentCell.Y-- change it in place.
      /// </summary>
      private Point myCurrentCell = EMPTYORG;
      /// <summary>
      /// Anchor of a range selection, the cell where the range started; EMPTYORG means the
      /// selection is just myCurrentCell. The range runs from here to myCurrentCell and is cached
      /// in mySelectionTopLeft and mySelectionBottomRight.
      /// </summary>
      private Point mySelectionOrigin = EMPTYORG;
      /// <summary>
      /// Cell under the last left press, reset to EMPTYORG when that press scrolls the grid or a
      /// drag starts moving.
      /// </summary>
      private Point myLastClickedCell = EMPTYORG;
      /// <summary>
      /// Client point of the press that armed a drag; OnMouseMove measures the drag threshold from
      /// it.
      /// </summary>
      private Point myMouseDownPos = EMPTYORG;
      /// <summary>
      /// Pixels the pointer has spent beyond the top or bottom edge across scroll timer ticks; each
      /// whole row's worth moves the cell and the remainder carries over.
      /// </summary>
      private Size myScrollDisplacement = new Size(0,0);

      private PopupMenuItemsDelegateType myPopupMenuItemsDelegate;
      private SendSymbolLinkDelegateType mySendSymbolLinkDelegate;
      private EHighLowChange myNewHLOnChange;

      /// <summary>
      /// Pixel height of one row, measured from the font; zero until first measured, which
      /// OnSizeChanged checks for.
      /// </summary>
      private int myRowHeight;
      /// <summary>
      /// Rows that fit in the control counting a partly visible last row, so one more than the
      /// whole rows whenever the height is not a multiple of the row height.
      /// </summary>
      private int myDisplayRows;

      private OBDisplayControl myParent;
      private HeaderControl myHeader;

      /// <summary>
      /// True when the price falls between two rows and both myMatchingRowIndex and the next row
      /// are highlighted.
      /// </summary>
      private bool myIsMatchingRowMidway;
      private bool myShowAllRows;
      private LiveFormatDef myStrikeFormatDef;
      /// <summary>
      /// Display index of the row drawn in the top slot.
      /// </summary>
      private int myTopRow;
      /// <summary>
      /// Whether the parent's scroll bar is shown and OnScroll is attached to it; CalculateScroller
      /// reads it so each change attaches or detaches the handler once.
      /// </summary>
      private bool myShouldShowScroller;
      private bool myHideScrollBar;
      /// <summary>
      /// Set by SuspendRefresh; it stops the repaints from header column changes, scroll bar moves
      /// and the wheel, not those from keys, mouse or Invalidate calls.
      /// </summary>
      private bool mySuspendRefresh;
      /// <summary>
      /// Normalized corners of the range between mySelectionOrigin and myCurrentCell, recomputed
      /// wherever the range changes; only meaningful while mySelectionOrigin is set.
      /// </summary>
      private Point mySelectionTopLeft;
      private Point mySelectionBottomRight;
      /// <summary>
      /// Widths reserved at the right of LAST and VOLUME cells for their suffix text, measured with
      /// the current font.
      /// </summary>
      private int myLastSuffixWidth;
      private int myVolumeSuffixWidth;
      /// <summary>
      /// Button of the press in progress, None between presses; a second press while one is down
      /// cancels the range and is otherwise ignored.
      /// </summary>
      private MouseButtons myLastButton;
      /// <summary>
      /// True while a left drag is extending the selection; keys are ignored meanwhile.
      /// </summary>
      private bool myMouseSelecting;
      /// <summary>
      /// True after a left press on the current cell or inside the range when a drag handler is
      /// set; the next move beyond the system drag size starts a system drag.
      /// </summary>
      private bool myCanStartDnD;
      /// <summary>
      /// Drag-scroll timer, null whenever it is not running.
      /// </summary>
      private System.Windows.Forms.Timer myScrollTimer;
      private IOBSystemDnDHandler mySystemDnDHandler;
      #endregion

      #region constructor / destructor

      public OBGridControl(OBDisplayControl parent, HeaderControl header)
      {
          // This call is required by the Windows.Forms Designer.
			
          SetStyle(ControlStyles.ResizeRedraw, true);
          // AllPaintingInWmPaint with DoubleBuffer makes WinForms paint into an off-screen buffer
          // without a separate erase step, so rows repainted on each data change do not flicker;
          // ResizeRedraw repaints the whole control on resize.
          SetStyle(ControlStyles.AllPaintingInWmPaint, true);
          SetStyle(ControlStyles.DoubleBuffer, true);

          InitializeComponent();

          // add any additional constructor code after InitializeComponent call

          myHeader = header;
          myParent = parent;

          // Header column changes then repaint the whole grid through OnColumnsChanged, unless
          // refresh is suspended.
          myHeader.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);
      }

      /// <summary>
      /// Releases the rows, the strike format reference, each brush and pen field and the designer
      /// container, only when disposing.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
          if( disposing ) { GC.SuppressFinalize(this); }
          if( disposing )
          {
              // The grid owns its rows: each is unhooked from status changes and disposed, as the
              // DataSources setter also does when rows are replaced.
              if (myDataSources.Count > 0)
              {
                  foreach (OBRowDataSource d in myDataSources)
                  {
                      d.StatusChangedEvent -= new StatusChanged(OnRowStatusChanged);
                      d.Dispose();
                  }

                  myDataSources.Clear();
                  myDisplayDataSources.Clear();
              }

              if (myStrikeFormatDef != null)
              {
                  // Gives back the one reference the StrikeFormatDef setter took over.
                  myStrikeFormatDef.DecrementRefCount();
                  myStrikeFormatDef = null;
              }
              
              myBackgroundBrush.Dispose();
              myTextBrush.Dispose();
              myGridlinesPen.Dispose();
              myMovingUpBrush.Dispose();
              myMovingDownBrush.Dispose();
              myMovingZeroBrush.Dispose();
              myLessRecentBidAskBrush.Dispose();
              mySelectionBackgroundBrush.Dispose();
              mySelectionTextBrush.Dispose();
              mySelectionTextPen.Dispose();
              myMatchingBackgroundBrush.Dispose();

              if (components != null)
              {
                  components.Dispose();
              }
          }
          base.Dispose( disposing );
      }

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
		}
		#endregion
      #endregion

      #region Private methods

      /// <summary>
      /// Scrolls just enough to bring a display row into view. The lower bound uses myDisplayRows -
      /// 2 because the last of myDisplayRows may be only partly visible. Example: top 0, 10 display
      /// rows, row 9 gives 0 + 8 &lt; 9, so the top becomes 9 - 10 + 2 = 1 and row 9 lands in the
      /// ninth, fully visible slot.
      /// </summary>
      private void AdjustOriginForVisibleRow(int row)
      {
          if (myTopRow > row)
          {
              myTopRow = row;
          }
          else if (myTopRow + myDisplayRows - 2 < row)
          {
              myTopRow = row - myDisplayRows + 2;
          }
      }

      /// <summary>
      /// Maps a cell's net-change direction to a print color: inactive coloring gives Normal, and
      /// any direction other than Up or Down gives Zero.
      /// </summary>
      private EPrintColor GetPrintColor(bool active, PriceDirection deltaDir)
      {
          if (!active)
          {
              return EPrintColor.Normal;
          }
          else if (deltaDir == PriceDirection.Down)
          {
              return EPrintColor.Down;
          }
          else if (deltaDir == PriceDirection.Up)
          {
              return EPrintColor.Up;
          }
          else
          {
              return EPrintColor.Zero;
          }
      }
      #endregion

      #region properties

      public double MatchingPrice
      {
          get { return myMatchingPrice; }
          // Recomputes only the highlight within the rows already shown; the row window stays
          // until CalculateRowsToDisplay runs again, directly or through RowsToDisplay,
          // ShowAllRows or DataSources.
          set
          {
              myMatchingPrice = value;
              CalculateMatchingRowIndex();
              Invalidate();
          }
      }

      public int RowsToDisplay
      {
          get { return myRowsToDisplay; }
          // Order matters: the window is rebuilt first, the highlight is then found within the new
          // window, and the scroll bar is sized to it last.
          set
          {
              myRowsToDisplay = value;
              CalculateRowsToDisplay();
              // Without this reset the borderline branch of CalculateMatchingRowIndex could keep
              // an index that belonged to the old window.
              myMatchingRowIndex = -1; // force recalculation
              CalculateMatchingRowIndex();
              CalculateScroller();
              Invalidate();
          }
      }

      public OBRowDataSource[] DataSources
      {
          // Takes over the given rows, disposing the previous ones after unhooking their status
          // handler. The top row and selection reset because old indices mean nothing in the new
          // list. Only the window is rebuilt here; the highlight and scroll bar are not
          // recomputed.
          set
          {
              if (myDataSources.Count > 0)
              {
                  foreach (OBRowDataSource d in myDataSources)
                  {
                      d.StatusChangedEvent -= new StatusChanged(OnRowStatusChanged);
                      d.Dispose();
                  }
              }
              myTopRow = 0;
              myCurrentCell = EMPTYORG;
              mySelectionOrigin = EMPTYORG;
              // Copies the array, so later changes to it do not reach the grid; a null value
              // throws here, since the ArrayList copy constructor rejects null.
              myDataSources = new ArrayList(value);
              foreach (OBRowDataSource d in myDataSources)
              {
                  // Data changes and status changes each invalidate just the row that raised them,
                  // if it is shown.
                  d.DataChanged += new RowDataChangedType(OnRowDataChanged);
                  d.StatusChangedEvent += new StatusChanged(OnRowStatusChanged);
              }
              CalculateRowsToDisplay();
          }
      }

      public LiveFormatDef StrikeFormatDef
      {
          // The grid takes over one reference of the given definition: it never increments the
          // count, but decrements it when the definition is replaced or the grid is disposed.
          // STRIKE columns are formatted through it in OnPaint and GetPrintSnapshot without a null
          // check, so it must be set before such a column is shown or printed.
          set
          {
              if (myStrikeFormatDef != null)
              {
                  myStrikeFormatDef.DecrementRefCount();
                  myStrikeFormatDef = null;
              }
              myStrikeFormatDef = value;
          }
      }
      
      public bool ShowAllRows
      {
          get { return myShowAllRows; }
          // Clears the current cell and selection first, since display indices shift when the
          // window grows or shrinks; then follows the same order as RowsToDisplay.
          set
          {
              myCurrentCell = EMPTYORG;
              mySelectionOrigin = EMPTYORG;
              myShowAllRows = value;
              CalculateRowsToDisplay();
              myMatchingRowIndex = -1; // force recalculation
              CalculateMatchingRowIndex();
              CalculateScroller();
              this.Invalidate();
          }
      }

      public bool HideScrollBar
      {
          get { return myHideScrollBar; }
          // Takes effect through CalculateScroller, which hides or shows the parent's bar at once.
          set
          {
              myHideScrollBar = value;
              CalculateScroller();
          }
      }

      public Color GridColor
      {
          get { return myGridlinesColor; }
          set
          {
              // Each color setter disposes the brush or pen in use before creating the new one,
              // then invalidates, so the next paint uses the new color.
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

      public Color SelectionTextColor
      {
          get { return mySelectionTextColor; }
          set
          {
              mySelectionTextColor = value;
              mySelectionTextBrush.Dispose();
              mySelectionTextPen.Dispose();
              // The selection text pen draws the grid lines of selected cells, so it follows the
              // selection text color together with the brush.
              mySelectionTextBrush = new SolidBrush(mySelectionTextColor);
              mySelectionTextPen = new Pen(mySelectionTextColor);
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

      public Color MatchingBackgroundColor
      {
          get { return myMatchingBackgroundColor; }
          set
          {
              myMatchingBackgroundColor = value;
              myMatchingBackgroundBrush.Dispose();
              myMatchingBackgroundBrush = new SolidBrush(myMatchingBackgroundColor);
              Invalidate();
          }
      }

      public Color MovingUpColor
      {
          get { return myMovingUpColor; }
          set { 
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

      public Color LessRecentBidAskColor
      {
          get { return myLessRecentBidAskColor; }
          set
          {
              myLessRecentBidAskColor = value;
              myLessRecentBidAskBrush.Dispose();
              myLessRecentBidAskBrush = new SolidBrush(myLessRecentBidAskColor);
              Invalidate();
          }
      }

      public EColorChange ColorOnChange
      {
          get { return myColorOnChange; }
          set
          {
              myColorOnChange = value;
              Invalidate();
          }
      }

      public EColorChange FlashOnChange
      {
          get { return myFlashOnChange; }
          set
          {
              myFlashOnChange = value;
              Invalidate();
          }
      }

      /// <summary>
      /// With HighLow, a new high colors the HIGH column and a new low the LOW column, along with
      /// BID and ASK, which share the LOW rules; with WholeRow, a new high or low colors every
      /// column.
      /// </summary>
      public EHighLowChange NewHLOnChange
      {
          get { return myNewHLOnChange; }
          set
          {
              myNewHLOnChange = value;
              Invalidate();
          }
      }

      /// <summary>
      /// Called on each right-button release over the grid to get fresh items for a context menu
      /// shown at the pointer.
      /// </summary>
      public PopupMenuItemsDelegateType PopupMenuItemsDelegate
      {
          get { return myPopupMenuItemsDelegate; }
          set { myPopupMenuItemsDelegate = value; }
      }

      /// <summary>
      /// Called with the row's SYMBOL field for the clicked column on a plain left press and on a
      /// double click; null or empty symbols are not sent.
      /// </summary>
      public SendSymbolLinkDelegateType SendSymbolLinkDelegate
      {
          set { mySendSymbolLinkDelegate = value; }
      }

      /// <summary>
      /// When set, a left press on the current cell or inside the range arms a system drag instead
      /// of starting a new selection.
      /// </summary>
      public IOBSystemDnDHandler DnDHandler
      {
          set { mySystemDnDHandler = value; }
      }
      #endregion

      #region public method

      /// <summary>
      /// CalcRowHeight also stores the height in myRowHeight, and CreateGraphics makes the window
      /// handle if it does not exist yet.
      /// </summary>
      public int GetRecommendedHeight()
      {
          return CalcRowHeight();
      }

      /// <summary>
      /// Only blocks the Refresh calls in OnColumnsChanged, OnScroll and OnMouseWheel; state still
      /// updates and Invalidate still repaints.
      /// </summary>
      public void SuspendRefresh()
      {
          mySuspendRefresh = true;
      }

      public void ResumeRefresh()
      {
          mySuspendRefresh = false;
      }

      /// <summary>
      /// Selects every display row and leaf column, leaving the current cell at the bottom-right
      /// corner. With no rows the bottom row is -1, so the range-reading loops read no rows.
      /// </summary>
      public void SelectAll()
      {
          mySelectionOrigin = new Point(0, 0);
          myCurrentCell = new Point(myHeader.LeafColumnsCount - 1, myDisplayDataSources.Count - 1);
          mySelectionTopLeft = new Point(0, 0);
          mySelectionBottomRight = new Point(myHeader.LeafColumnsCount - 1, myDisplayDataSources.Count - 1);
          this.Invalidate();
      }

      public void ClearSelection()
      {
          mySelectionOrigin = EMPTYORG;
          myCurrentCell = EMPTYORG;
          this.Invalidate();
      }

      /// <summary>
      /// Returns the normalized symbols of the range, or of the current cell when no range exists,
      /// or an empty array. The symbol field is read per column name. Blank symbols are skipped and
      /// each symbol is kept once, in first-seen order, walking column by column.
      /// </summary>
      public string[] SelectedSymbols()
      {
          string[] colNames = myHeader.LeafColumnsNames;

          if (mySelectionOrigin == EMPTYORG)
          {
              if (myCurrentCell != EMPTYORG)
              {
                  string sym = ((OBRowDataSource)myDisplayDataSources[myCurrentCell.Y]).
                                    GetFieldString(StandardRecordFields.SYMBOL, colNames[myCurrentCell.X]);
                  // Trim rejects symbols made only of whitespace.
                  if (sym != null && sym.Trim() != "")
                  {
                      return new string[] { new SymbolName(sym).Normalized };
                  }
              }
              return new string[] { };
          }
          else
          {
              List<string> res = new List<string>();
              for (int j = mySelectionTopLeft.X; j <= mySelectionBottomRight.X; j++)
              {
                  for (int i = mySelectionTopLeft.Y; i <= mySelectionBottomRight.Y; i++)
                  {
                      string sym = ((OBRowDataSource)myDisplayDataSources[i]).
                              GetFieldString(StandardRecordFields.SYMBOL, colNames[j]);
                      if (sym != null && sym.Trim() != "")
                      {
                          if (!res.Contains(new SymbolName(sym).Normalized))
                          {
                              res.Add(new SymbolName(sym).Normalized);
                          }
                      }
                  }
              }
              return res.ToArray();
          }
      }

      public bool IsSomethingSelected()
      {
          return mySelectionOrigin != EMPTYORG || myCurrentCell != EMPTYORG;
      }

      /// <summary>
      /// Copies the selection as tab-separated text, each row ending in CRLF. A single cell gives
      /// its bare value with no line end; a 2 by 2 range with values a, b, c, d gives
      /// "a\tb\r\nc\td\r\n".
      /// </summary>
      public string GetSelectionAsText()
      {
          if(!IsSomethingSelected())
          {
              return "";
          }

          HeaderItem[] headerCols = myHeader.LeafColumns;
          string[] colNames = myHeader.LeafColumnsNames;

          if (mySelectionOrigin == EMPTYORG)
          {
              return ((OBRowDataSource)myDisplayDataSources[myCurrentCell.Y]).
                  GetFieldString(headerCols[myCurrentCell.X].Tag as RecordField, colNames[myCurrentCell.X]);
          }
          else
          {
              StringBuilder sb = new StringBuilder();
              for (int i = mySelectionTopLeft.Y; i <= mySelectionBottomRight.Y; i++)
              {
                  for (int j = mySelectionTopLeft.X; j <= mySelectionBottomRight.X; j++)
                  {
                      sb.Append(
                         ((OBRowDataSource)myDisplayDataSources[i]).
                          GetFieldString(headerCols[j].Tag as RecordField, colNames[j]));
                      if (j != mySelectionBottomRight.X)
                      {
                          sb.Append('\t');
                      }
                  }
                  sb.Append("\r\n");
              }
              return sb.ToString();
          }
      }

      /// <summary>
      /// Builds link text, one CRLF-ended line per row with every leaf column tab-separated,
      /// optionally after a line of column names. Rows are all displayed rows, the current cell's
      /// row, or the range's rows; columns are not limited to the selection. With selectedOnly
      /// false it works even when nothing is selected.
      /// </summary>
      public string GetRowsAsLink(bool isRtd, bool selectedOnly, bool withHeaders)
      {
          if (selectedOnly && !IsSomethingSelected())
          {
              return "";
          }

          HeaderItem[] headerCols = myHeader.LeafColumns;
          string[] colNames = myHeader.LeafColumnsNames;

          StringBuilder sb = new StringBuilder();
          int i, j;
          if (withHeaders)
          {
              for (j = 0; j < headerCols.Length; j++)
              {
                      if (j > 0)
                      {
                          sb.Append("\t");
                      }
                      sb.Append(colNames[j]);
              }
              sb.Append("\r\n");
          }
          ArrayList dataSources = new ArrayList();

          if (!selectedOnly)
          {
              dataSources.AddRange(myDisplayDataSources);
          }
          else if (mySelectionOrigin == EMPTYORG)
          {
              dataSources.Add(myDisplayDataSources[myCurrentCell.Y]);
          }
          else
          {
              for (i = mySelectionTopLeft.Y; i <= mySelectionBottomRight.Y; i++)
              {
                  dataSources.Add(myDisplayDataSources[i]);
              }
          }

          foreach (OBRowDataSource rowDs in dataSources)
          {
              for (j = 0; j < headerCols.Length; j++)
              {
                      if (j > 0)
                      {
                          sb.Append("\t");
                      }
                      sb.Append(rowDs.GetLink(isRtd, headerCols[j].Tag as RecordField, colNames[j]));
              }
              sb.Append("\r\n");
          }
          return sb.ToString();
      }

      /// <summary>
      /// Like GetRowsAsLink but limited to the selected columns as well as rows; a lone current
      /// cell gives one header name and one link, each followed by CRLF.
      /// </summary>
      public string GetSelectionAsLink(bool isRtd, bool withHeaders)
      {
          if (!IsSomethingSelected())
          {
              return "";
          }
          HeaderItem[] headerCols = myHeader.LeafColumns;
          string[] colNames = myHeader.LeafColumnsNames;

          StringBuilder sb = new StringBuilder();
          int i, j;
          if (withHeaders)
          {
              if (mySelectionOrigin == EMPTYORG)
              {
                  sb.Append(colNames[myCurrentCell.X]);
              }
              else
              {
                  for (j = mySelectionTopLeft.X; j <= mySelectionBottomRight.X; j++)
                  {
                      sb.Append(colNames[j]);
                      if (j != mySelectionBottomRight.X)
                      {
                          sb.Append("\t");
                      }
                  }
              }
              sb.Append("\r\n");
          }

          if (mySelectionOrigin == EMPTYORG)
          {
              sb.Append(((OBRowDataSource)myDisplayDataSources[myCurrentCell.Y]).
                  GetLink(isRtd, headerCols[myCurrentCell.X].Tag as RecordField, colNames[myCurrentCell.X]));
              sb.Append("\r\n");
          }
          else
          {
              for (i = mySelectionTopLeft.Y; i <= mySelectionBottomRight.Y; i++)
              {
                  for (j = mySelectionTopLeft.X; j <= mySelectionBottomRight.X; j++)
                  {
                      sb.Append(
                         ((OBRowDataSource)myDisplayDataSources[i]).
                          GetLink(isRtd, headerCols[j].Tag as RecordField, colNames[j]));
                      if (j != mySelectionBottomRight.X)
                      {
                          sb.Append('\t');
                      }
                  }
                  sb.Append("\r\n");
              }
          }
          return sb.ToString();
      }

      /// <summary>
      /// Returns a [row, column] grid of cell text, matching flag and print color for every
      /// displayed row and leaf column, or an empty 0 by 0 grid when hidden. Print colors follow
      /// only myColorOnChange and the net change; flashes and new highs or lows are not captured.
      /// Example: with Last chosen and an Up net change, the LAST cell prints Up and every other
      /// cell Normal.
      /// </summary>
      public PrintCell[,] GetPrintSnapshot()
      {
          if (!this.Visible)
          {
              return new PrintCell[0, 0];
          }

          HeaderItem[] headerCols = myHeader.LeafColumns;
          string[] colNames = myHeader.LeafColumnsNames;

          PrintCell[,] cells = new PrintCell[myDisplayDataSources.Count, headerCols.Length];

          for (int i = 0; i < myDisplayDataSources.Count; i++)
          {
              OBRowDataSource srcDs = (OBRowDataSource)myDisplayDataSources[i];
              for (int j = 0; j < headerCols.Length; j++)
              {
                  string value;
                  if (headerCols[j].Tag == StandardRecordFields.STRIKE)
                  {
                      value = myStrikeFormatDef.FormatDef.Format(srcDs.StrikeValue);
                  }
                  else
                  {
                      value = srcDs.GetFieldString((RecordField)headerCols[j].Tag, colNames[j]);
                  }
                  // Mirrors OnPaint: the matching row, plus the following one when the price lies
                  // midway.
                  bool isMatching = (i == myMatchingRowIndex || i == myMatchingRowIndex + 1 && myIsMatchingRowMidway);
                  EPrintColor symColor = GetPrintColor(myColorOnChange == EColorChange.Symbol ||
                      myColorOnChange == EColorChange.WholeRow, srcDs.GetNetChange(colNames[j]));
                  EPrintColor lastColor = GetPrintColor(myColorOnChange == EColorChange.Last ||
                      myColorOnChange == EColorChange.WholeRow, srcDs.GetNetChange(colNames[j]));
                  EPrintColor wholeColor = GetPrintColor(myColorOnChange == EColorChange.WholeRow,
                      srcDs.GetNetChange(colNames[j]));
                  // Columns other than SYMBOL and LAST keep the WholeRow-only color.
                  EPrintColor editionColor = wholeColor;

                  if (headerCols[j].Tag == StandardRecordFields.SYMBOL)
                  {
                      editionColor = symColor;
                  }
                  else if (headerCols[j].Tag == StandardRecordFields.LAST)
                  {
                      editionColor = lastColor;
                  }

                  cells[i, j] = new PrintCell(value, isMatching, editionColor);
              }
          }
          return cells;
      }

      #endregion

      #region internal method

      /// <summary>
      /// Rebuilds myDisplayDataSources and keeps only shown rows initialized. With no defined
      /// matching price nothing shows and all rows are deinitialized; when every row fits, or all
      /// rows are wanted, all show; otherwise a window of myRowsToDisplay rows is centered on the
      /// strike nearest the price.
      /// </summary>
      public void CalculateRowsToDisplay()
      {
          if (Value.IsUndefined(myMatchingPrice))
          {
              myDisplayDataSources.Clear();
              foreach (OBRowDataSource rowSource in myDataSources)
              {
                  rowSource.Deinitialize();
              }
          }
          else if (myDataSources.Count <= myRowsToDisplay || myShowAllRows)
          {
              myDisplayDataSources = new ArrayList(myDataSources);
              foreach (OBRowDataSource rowSource in myDisplayDataSources)
              {
                  rowSource.Initialize();
              }
          }
          else
          {
              // Walks strikes from the start while the distance to the price does not grow,
              // remembering the nearest; a tie keeps the earlier row. With ascending strikes, the
              // first growth means every later strike is farther.
              int indexMax = 0;
              double distMax = 
                  Math.Abs(((OBRowDataSource)myDataSources[0]).StrikeValue - myMatchingPrice);

              for (int i = 1; i < myDataSources.Count; i++)
              {
                  double dist = Math.Abs(((OBRowDataSource)myDataSources[i]).StrikeValue - myMatchingPrice);
                  if (dist > distMax)
                  {
                      break;
                  }
                  if (distMax > dist)
                  {
                      indexMax = i;
                      distMax = dist;
                  }
              }

              // Centers a window on the nearest row, trims it to myRowsToDisplay rows, then slides
              // it to fit. Example with 20 rows and 10 shown: nearest 3 gives -2..8, trimmed to
              // -2..7, slid to 0..9; nearest 18 gives 13..23, trimmed to 13..22, slid to 10..19.
              int indexBottom = indexMax - myRowsToDisplay/2;
              int indexTop = indexMax + myRowsToDisplay/2;
              // Two half-sizes give one row too many for an even size, so the nearest row lands in
              // the sixth slot of ten; odd sizes already fit, e.g. 5 rows give nearest - 2 to
              // nearest + 2.
              if (indexTop - indexBottom + 1 > myRowsToDisplay)
              {
                  indexTop--;
              }
              if (indexBottom < 0)
              {
                  indexTop -= indexBottom;
                  indexBottom = 0;
              }
              if (indexTop >= myDataSources.Count)
              {
                  indexBottom -= indexTop - myDataSources.Count + 1;
                  indexTop = myDataSources.Count - 1;
              }
              // This branch has more rows than myRowsToDisplay, so after sliding the window holds
              // exactly that many rows and the two loops below stop at its edges.
              for (int i = 0; i < indexBottom; i++)
              {
                  OBRowDataSource rowDs = myDataSources[i] as OBRowDataSource;
                  rowDs.Deinitialize();
              }
              for (int i = indexBottom + myRowsToDisplay; i < myDataSources.Count; i++)
              {
                  OBRowDataSource rowDs = myDataSources[i] as OBRowDataSource;
                  rowDs.Deinitialize();
              }
              myDisplayDataSources.Clear();
              myDisplayDataSources.AddRange(myDataSources.GetRange(indexBottom, myRowsToDisplay));
              foreach (OBRowDataSource rowSource in myDisplayDataSources)
              {
                  rowSource.Initialize();
              }
          }
      }

      /// <summary>
      /// Finds i, the first shown row whose strike is not below the price, and judges the price
      /// against strikes i - 1 and i. The lower row is highlighted when the price lies in the lower
      /// quarter of the gap, the upper row in the upper quarter, and both rows when the price is
      /// closer to the midpoint than half of each distance. Between these bands the previous result
      /// stays unless none exists, when the nearest of lower row, midpoint and upper row wins.
      /// </summary>
      private void CalculateMatchingRowIndex()
      {
          if(myDisplayDataSources.Count == 0)
              return;

          int i = 0;
          for (; i < myDisplayDataSources.Count
              && ((OBRowDataSource)myDisplayDataSources[i]).StrikeValue < myMatchingPrice; i++)
          {}

          // No highlight when the price is at or below the first strike, or when the first strike
          // not below it is the last row or none exists.
          if (i >= myDisplayDataSources.Count - 1 || i == 0)
          {
              myMatchingRowIndex = -1;
              myIsMatchingRowMidway = false;
              return;
          }

          double distPrev = myMatchingPrice - ((OBRowDataSource) myDisplayDataSources[i-1]).StrikeValue;
          double distNext = ((OBRowDataSource) myDisplayDataSources[i]).StrikeValue - myMatchingPrice;
          double distMid = Math.Abs((((OBRowDataSource)myDisplayDataSources[i]).StrikeValue + 
              ((OBRowDataSource)myDisplayDataSources[i - 1]).StrikeValue) / 2 - myMatchingPrice);

          // Example with strikes 100 and 110: price 102 gives 6 < 8, the lower row; 108 gives the
          // upper row; 104 gives distMid 1, and 2 is below both 4 and 6, so midway.
          if (distPrev*3 < distNext)
          {
              myMatchingRowIndex = i-1;
              myIsMatchingRowMidway = false;
              return;
          }

          if (distNext*3 < distPrev)
          {
              myMatchingRowIndex = i;
              myIsMatchingRowMidway = false;
              return;
          }
          
          if (distMid*2 < distPrev && distMid*2 < distNext)
          {
              myMatchingRowIndex = i-1;
              myIsMatchingRowMidway = true;
              return;
          }

          // Borderline band, e.g. price 103 with strikes 100 and 110: 21 is not below 3 and 2
          // times 2 is not below 3. An existing choice stays, so small moves inside the band do
          // not switch the highlight; with none, distMid 2 is the smallest of 2, 3 and 7, so
          // midway.
          if (myMatchingRowIndex == -1)
          {
              if (distMid <= distNext && distMid <= distPrev)
              {
                  myMatchingRowIndex = i - 1;
                  myIsMatchingRowMidway = true;
                  return;
              }
              else if (distPrev <= distMid && distPrev <= distNext)
              {
                  myMatchingRowIndex = i - 1;
                  myIsMatchingRowMidway = false;
                  return;
              }
              else
              {
                  myMatchingRowIndex = i;
                  myIsMatchingRowMidway = false;
                  return;
              }
          }
      }

      #endregion

      #region Event handling

      /// <summary>
      /// Rows not shown give index -1, which InvalidateRow ignores.
      /// </summary>
      private void OnRowStatusChanged(StatusSource rowsrc)
      {
          InvalidateRow(myDisplayDataSources.IndexOf(rowsrc));
      }

      private void OnRowDataChanged(OBRowDataSource ds)
      {
          InvalidateRow(myDisplayDataSources.IndexOf(ds));
      }

      /// <summary>
      /// Invalidates one screen row: display row r sits at y = (r - myTopRow) * myRowHeight.
      /// Example: row 7, top 5, 20-pixel rows give a strip from y 40. Rows at or past the bottom of
      /// the window are skipped.
      /// </summary>
      private void InvalidateRow(int row)
      {
          if (row < 0 || row >= myTopRow + myDisplayRows)
          {
              return;
          }
          Invalidate(new Rectangle(0, (row - myTopRow) * myRowHeight, Width, myRowHeight));
      }
      #endregion

      #region Event overrides

      /// <summary>
      /// Row height and suffix widths depend on the font; myDisplayRows is recomputed only in
      /// OnSizeChanged.
      /// </summary>
      protected override void OnFontChanged(EventArgs e)
      {
          base.OnFontChanged(e);
          myRowHeight = CalcRowHeight();
          myLastSuffixWidth = CalcLastSuffixWidth();
          myVolumeSuffixWidth = CalcVolumeSuffixWidth();
          Invalidate();
      }

      /// <summary>
      /// Height of "H" plus 4 pixels, which gives the 2-pixel inset OnPaint leaves above and below
      /// text; e.g. a 15-pixel "H" makes 19-pixel rows. The result is also stored in myRowHeight.
      /// </summary>
      private int CalcRowHeight()
      {
          Graphics g = CreateGraphics();
          myRowHeight = g.MeasureString("H", Font).ToSize().Height + 4;
          g.Dispose();
          return myRowHeight;
      }

      /// <summary>
      /// Width of the suffix string SymbolDataSource returns for LAST, truncated to whole pixels
      /// plus one.
      /// </summary>
      private int CalcLastSuffixWidth()
      {
          Graphics g = CreateGraphics();
          SizeF sf = g.MeasureString(SymbolDataSource.GetMaxSuffixForAField(StandardRecordFields.LAST), Font);
          g.Dispose();
          return (int) sf.Width + 1;

      }

      private int CalcVolumeSuffixWidth()
      {
          Graphics g = CreateGraphics();
          SizeF sf = g.MeasureString(SymbolDataSource.GetMaxSuffixForAField(StandardRecordFields.VOLUME), Font);
          g.Dispose();
          return (int)sf.Width + 1;
      }

      protected override void OnSizeChanged(EventArgs e)
      {
          base.OnSizeChanged(e);
          // A resize may come before any font change, so the row height is measured on demand.
          if (myRowHeight <= 0)
          {
              CalcRowHeight();
          }
          if (Width <= 0 || Height <= 0 || myRowHeight <= 0)
          {
              myDisplayRows = 0;
              return;
          }
          // Rounds up so a partly visible last row counts: height 95 with 20-pixel rows gives (95
          // + 19) / 20 = 5 rows.
          myDisplayRows = (Height + myRowHeight - 1)/myRowHeight;
          // The top row goes no further than leaves the last row in the last whole slot; with 12
          // rows and 5 display rows it stops at 8, showing rows 8 to 11 and leaving the partial
          // slot blank. Lists shorter than the slots clamp it to 0.
          if (myTopRow > myDisplayDataSources.Count - myDisplayRows + 1)
          {
              myTopRow = myDisplayDataSources.Count - myDisplayRows + 1;
          }
          if (myTopRow < 0)
          {
              myTopRow = 0;
          }
          CalculateScroller();
      }

      /// <summary>
      /// Selection wins over everything; without a flash the cell takes the matching or normal
      /// background; a flashing cell takes the up, down or zero color of lastDir.
      /// </summary>
      private Brush GetBackgroundBrush(bool selected, bool matching, bool active, bool flashing, 
            PriceDirection deltaDir, PriceDirection lastDir)
      {
          if (selected)
          {
              return mySelectionBackgroundBrush;
          }
          else if (!flashing)
          {
              if(!matching)
                return myBackgroundBrush;
              else
                return myMatchingBackgroundBrush;
          }
          else if (lastDir == PriceDirection.Down)
          {
              return myMovingDownBrush;
          }
          else if (lastDir == PriceDirection.Up)
          {
              return myMovingUpBrush;
          }
          else
          {
              return myMovingZeroBrush;
          }
      }

      /// <summary>
      /// Picks text color by precedence: selected steady cells use the selection text; cells
      /// without active coloring use normal text; a flashing selected cell draws its text in the
      /// direction color, and a flashing unselected cell draws it in the background color over the
      /// colored background; otherwise the net-change direction picks up, down or normal text.
      /// </summary>
      private Brush GetTextBrush(bool selected, bool active, bool flashing, 
          PriceDirection deltaDir, PriceDirection lastDir)
      {
          if (selected && !flashing)
          {
              return mySelectionTextBrush;
          }
          else if (!active && !flashing)
          {
              return myTextBrush;
          }
          else if (flashing)
          {
              if (selected)
              {
                  if (lastDir == PriceDirection.Down)
                  {
                      return myMovingDownBrush;
                  }
                  else if (lastDir == PriceDirection.Up)
                  {
                      return myMovingUpBrush;
                  }
                  else
                  {
                      return myMovingZeroBrush;
                  }
              }
              else
              {
                  return myBackgroundBrush;
              }
          }
          else if (deltaDir == PriceDirection.Down)
          {
              return myMovingDownBrush;
          }
          else if (deltaDir == PriceDirection.Up)
          {
              return myMovingUpBrush;
          }
          else
          {
              return myTextBrush;
          }
      }

      protected override void OnPaint(PaintEventArgs e)
      {
          base.OnPaint(e);

          Graphics g = e.Graphics;
          // Anything not covered by a row or column below keeps the system control color.
          g.FillRectangle(SystemBrushes.Control, 0, 0, Width, Height);

          StringFormat sfmt = new StringFormat();
          // Long values end in an ellipsis inside the text rectangle.
          sfmt.Trimming = StringTrimming.EllipsisCharacter;

          HeaderItem[] headerCols = myHeader.LeafColumns;
          string[] colNames = myHeader.LeafColumnsNames;
          // Status flags are drawn only in the header's first leaf columns.
          ArrayList firstLeaves = new ArrayList(myHeader.FirstLeafColumns);
          bool isMatching = false;
          int j;
          OBRowDataSource srcDs;
          int row;
          int x;
          int i;
          bool selected;
          bool flash;
          bool isNewHigh;
          bool isNewLow;

          PriceDirection change_HL;
          PriceDirection change_NetChange;
          PriceDirection change_Last;

          bool wholeActive;
          bool flashActive;
          bool highActive;
          bool lowActive;
          bool lastActive;
          PriceDirection activeDir;

          Brush backgroundWholeBrush;
          Brush textWholeBrush;
          Brush backgroundLastBrush;
          Brush textLastBrush;
          Brush backgroundHighBrush;
          Brush textHighBrush;
          Brush backgroundLowBrush;
          Brush textLowBrush;
          Brush backgroundBackupBrush;
          Brush textBackupBrush;
          Brush backgroundSymbolBrush;
          Brush textSymbolBrush;

          // optimization: adjust drawing area to cover area that has been invalidated
          int rowStart = e.ClipRectangle.Top / myRowHeight;
          // Maps the invalidated strip to screen rows: a clip from y 45 to 85 with 20-pixel rows
          // paints screen rows 2 to 4. Screen row i shows display row i + myTopRow.
          int rowsToPaint = (e.ClipRectangle.Bottom / myRowHeight) + 1;

          for (i = rowStart; i < rowsToPaint; i++)
          {
              row = i + myTopRow;
              if (row >= myDisplayDataSources.Count)
              {
                  // Screen rows past the last display row are left as background.
                  continue;
              }
              srcDs = myDisplayDataSources[row] as OBRowDataSource;
              // The matching row, and the next row too when the price sits midway, use the
              // matching background when neither selected nor flashing.
              isMatching = row == myMatchingRowIndex || row == myMatchingRowIndex + 1 && myIsMatchingRowMidway;

              x = 0;
              // optimization: adjust drawing area to cover area that has been invalidated
              int headerStart = 0;
              // Skips columns lying wholly left of the clip while adding their widths, so x is
              // still the true left edge of the first painted column.
              while (headerStart < headerCols.Length && x + headerCols[headerStart].Width < e.ClipRectangle.Left)
              {
                    x += headerCols[headerStart++].Width;
              }

              for (j = headerStart; j < headerCols.Length; j++)
              {
                  // optimization: adjust drawing area to cover area that has been invalidated
                  if (x > e.ClipRectangle.Right)
                  {
                      break;
                  }

                  // Header alignment maps to StringFormat alignment; unknown values draw
                  // left-aligned.
                  switch (headerCols[j].Alignment)
                  {
                      case EHorAlign.Left: 
                          sfmt.Alignment = StringAlignment.Near; 
                          break;
                      case EHorAlign.Right:
                          sfmt.Alignment = StringAlignment.Far; 
                          break;
                      case EHorAlign.Center: 
                          sfmt.Alignment = StringAlignment.Center; 
                          break;
                      default: 
                          sfmt.Alignment = StringAlignment.Near; 
                          break;
                  }

                  // With a range, membership replaces the single-cell test; the current cell is a
                  // corner of the range, so it stays selected.
                  selected = (myCurrentCell == new Point(j, row));
                  if (mySelectionOrigin != EMPTYORG)
                  {
                      selected = IsCellInSelection(row, j);
                  }

                  // Per-cell states come from the row, keyed by the column name.
                  flash = srcDs.GetFlashing(colNames[j]);
                  isNewHigh = srcDs.GetIsNewHigh(colNames[j]);
                  isNewLow = srcDs.GetIsNewLow(colNames[j]);
                  change_HL = srcDs.GetNewHLDirection(colNames[j]);
                  change_NetChange = srcDs.GetNetChange(colNames[j]);
                  change_Last = srcDs.GetLastChange(colNames[j]);

                  // get the style of each elements in cell (ie keep color of volume when last flashes)
                  // according to style defined by user
                  wholeActive = myColorOnChange == EColorChange.Symbol
                      || myColorOnChange == EColorChange.WholeRow;

                  // First pass: brushes for the SYMBOL column, which takes net-change color and
                  // flashes under Symbol or WholeRow and new high or low color only under
                  // WholeRow.
                  flashActive = flash && (myFlashOnChange == EColorChange.Symbol
                                     || myFlashOnChange == EColorChange.WholeRow);
                  highActive = isNewHigh && myNewHLOnChange == EHighLowChange.WholeRow;
                  lowActive = isNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
                  lastActive = flashActive || highActive || lowActive;
                  // A flash shows the direction of the last change; otherwise the new high or low
                  // direction colors the cell.
                  activeDir = flashActive ? change_Last : change_HL;

                  backgroundWholeBrush = GetBackgroundBrush(selected, isMatching, 
                      wholeActive, lastActive, change_NetChange, activeDir);
                  textWholeBrush = GetTextBrush(selected, wholeActive, 
                      lastActive, change_NetChange, activeDir);

                  // Second pass: the same rules for the LAST column, with Last in place of Symbol.
                  wholeActive = myColorOnChange == EColorChange.Last
                                || myColorOnChange == EColorChange.WholeRow;

                  flashActive = flash && (myFlashOnChange == EColorChange.Last
                                     || myFlashOnChange == EColorChange.WholeRow);
                  highActive = isNewHigh && myNewHLOnChange == EHighLowChange.WholeRow;
                  lowActive = isNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
                  lastActive = flashActive || highActive || lowActive;
                  activeDir = flashActive ? change_Last : change_HL;

                  backgroundLastBrush = GetBackgroundBrush(selected, isMatching, 
                      wholeActive, lastActive, change_NetChange, activeDir);
                  textLastBrush = GetTextBrush(selected, wholeActive, 
                      lastActive, change_NetChange, activeDir);

                  // Third pass: the HIGH column, colored by net change and flash only under
                  // WholeRow, and marked by a new high under HighLow or WholeRow.
                  wholeActive = myColorOnChange == EColorChange.WholeRow;

                  flashActive = flash && myFlashOnChange == EColorChange.WholeRow;
                  highActive = isNewHigh && (myNewHLOnChange == EHighLowChange.HighLow
                                       || myNewHLOnChange == EHighLowChange.WholeRow);
                  lowActive = isNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
                  lastActive = flashActive || highActive || lowActive;
                  // Without a flash, a new high shows as Up, else a new low as Down, else Flat.
                  // Example: a new high under HighLow with no flash gives the HIGH cell the up
                  // background.
                  activeDir = flashActive
                        ? change_Last
                        : (highActive ? PriceDirection.Up : (lowActive ? PriceDirection.Down : PriceDirection.Flat));

                  backgroundHighBrush = GetBackgroundBrush(selected, isMatching, 
                      wholeActive, lastActive, change_NetChange, activeDir);
                  textHighBrush = GetTextBrush(selected, wholeActive, 
                      lastActive, change_NetChange, activeDir);

                  // Fourth pass: the LOW column, the mirror of HIGH; a new low wins over a new
                  // high here.
                  wholeActive = myColorOnChange == EColorChange.WholeRow;

                  flashActive = flash && myFlashOnChange == EColorChange.WholeRow;
                  highActive = isNewHigh && myNewHLOnChange == EHighLowChange.WholeRow;
                  lowActive = isNewLow && (myNewHLOnChange == EHighLowChange.HighLow
                                       || myNewHLOnChange == EHighLowChange.WholeRow);
                  lastActive = flashActive || highActive || lowActive;
                  activeDir = flashActive
                        ? change_Last
                        : (lowActive ? PriceDirection.Down : (highActive ? PriceDirection.Up : PriceDirection.Flat));

                  backgroundLowBrush = GetBackgroundBrush(selected, isMatching, 
                      wholeActive, lastActive, change_NetChange, activeDir);
                  textLowBrush = GetTextBrush(selected, wholeActive, 
                      lastActive, change_NetChange, activeDir);

                  // Fifth pass: every other column, colored only under WholeRow.
                  wholeActive = myColorOnChange == EColorChange.WholeRow;

                  flashActive = flash && myFlashOnChange == EColorChange.WholeRow;
                  highActive = isNewHigh && myNewHLOnChange == EHighLowChange.WholeRow;
                  lowActive = isNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
                  lastActive = flashActive || highActive || lowActive;
                  activeDir = flashActive ? change_Last : change_HL;

                  backgroundBackupBrush = GetBackgroundBrush(selected, isMatching, 
                      wholeActive, lastActive, change_NetChange, activeDir);
                  textBackupBrush = GetTextBrush(selected, wholeActive, 
                      lastActive, change_NetChange, activeDir);

                  backgroundSymbolBrush = backgroundBackupBrush;
                  textSymbolBrush = textBackupBrush;

                  // The column tag picks one pair of brushes; BID and ASK share the LOW column's
                  // pair, and any other tag keeps the fifth pass.
                  if (headerCols[j].Tag == StandardRecordFields.SYMBOL)
                  {
                      textSymbolBrush = textWholeBrush;
                      backgroundSymbolBrush = backgroundWholeBrush;
                  }
                  else if (headerCols[j].Tag == StandardRecordFields.LAST)
                  {
                      textSymbolBrush = textLastBrush;
                      backgroundSymbolBrush = backgroundLastBrush;
                  }
                  else if (headerCols[j].Tag == StandardRecordFields.HIGH)
                  {
                      textSymbolBrush = textHighBrush;
                      backgroundSymbolBrush = backgroundHighBrush;
                  }
                  else if (headerCols[j].Tag == StandardRecordFields.LOW)
                  {
                      textSymbolBrush = textLowBrush;
                      backgroundSymbolBrush = backgroundLowBrush;
                  }
                  else if (headerCols[j].Tag == StandardRecordFields.BID
                      || headerCols[j].Tag == StandardRecordFields.ASK)
                  {
                      textSymbolBrush = textLowBrush;
                      backgroundSymbolBrush = backgroundLowBrush;
                  }

                  // paint background
                  Rectangle rect = new Rectangle(x, i*myRowHeight, headerCols[j].Width, myRowHeight);
                  // Backgrounds fill the whole cell, including where the grid lines are drawn
                  // afterwards.
                  g.FillRectangle(backgroundSymbolBrush, rect);

                  // display text
                  Rectangle rectText = new Rectangle(x+2, i*myRowHeight+2, headerCols[j].Width-4, myRowHeight-4);
                  // Text sits 2 pixels inside each cell edge; the paint clip is saved so it can be
                  // restored after the per-cell clip.
                  Rectangle rectClip = e.ClipRectangle;
                  // Clipping to the text box keeps values and flags from spilling into neighbor
                  // cells.
                  g.SetClip(rectText);
                  Rectangle rectLastSuffix = Rectangle.Empty;
                  // LAST and VOLUME cells keep a strip at the right for the suffix, so values stay
                  // aligned whatever suffix each row has.
                  if (headerCols[j].Tag == StandardRecordFields.LAST)
                  {
                      rectLastSuffix = new Rectangle(rectText.Right - myLastSuffixWidth, rectText.Top,
                          myLastSuffixWidth, rectText.Height);
                      rectText.Width -= myLastSuffixWidth;
                  }
                  else if (headerCols[j].Tag == StandardRecordFields.VOLUME)
                  {
                      rectLastSuffix = new Rectangle(rectText.Right - myVolumeSuffixWidth, rectText.Top,
                          myVolumeSuffixWidth, rectText.Height);
                      rectText.Width -= myVolumeSuffixWidth;
                  }
                  string value;
                  if (headerCols[j].Tag == StandardRecordFields.STRIKE)
                  {
                      // Strike cells are formatted from the numeric strike rather than read as a
                      // field.
                      value = myStrikeFormatDef.FormatDef.Format(srcDs.StrikeValue);
                  }
                  else
                  {
                      value = srcDs.GetFieldString((RecordField) headerCols[j].Tag, colNames[j]);
                  }
                  string suffix = srcDs.GetFieldSuffix((RecordField) headerCols[j].Tag, colNames[j]);
                  // Right-aligned values are drawn from the right edge point, so they end where
                  // the suffix strip begins; the point overload has no layout box, so no ellipsis
                  // applies and the clip cuts long values. Suffixes are drawn only for
                  // right-aligned columns.
                  if (sfmt.Alignment == StringAlignment.Far)
                  {
                      g.DrawString(value, Font, textSymbolBrush, rectText.Right, rectText.Top, sfmt);
                      if(suffix != "")
                          g.DrawString(suffix, Font, textSymbolBrush, rectLastSuffix);
                  }
                  else
                  {
                      g.DrawString(value, Font, textSymbolBrush, rectText, sfmt);
                  }
                  
                  // A non-OK field status draws a 3-pixel square at the right end of the text box,
                  // vertically centered: orange for Outofscope, red for Down, nothing for other
                  // codes.
                  if (firstLeaves.Contains(headerCols[j]) && srcDs.GetFieldStatusCode(colNames[j]) != StatusCode.OK)
                  {
                      Rectangle rectFlag = new Rectangle(rectText.Right-4, rectText.Top + (rectText.Height-2)/2, 3, 3);
                      if (srcDs.GetFieldStatusCode(colNames[j]) == StatusCode.Outofscope)
                      {
                          g.FillRectangle(Brushes.Orange, rectFlag);
                      }
                      else if (srcDs.GetFieldStatusCode(colNames[j]) == StatusCode.Down)
                      {
                          g.FillRectangle(Brushes.Red, rectFlag);
                      }
                  }
                  g.SetClip(rectClip);

                  // Each cell draws its right line, except in the last column, and its bottom
                  // line, one pixel inside the cell; selected cells draw them with the selection
                  // text pen.
                  if (j != headerCols.Length - 1)
                  {
                      g.DrawLine((selected ? mySelectionTextPen : myGridlinesPen),
                          x + headerCols[j].Width - 1, i * myRowHeight, 
                          x + headerCols[j].Width - 1, i * myRowHeight + myRowHeight - 1);
                  }
                  g.DrawLine((selected ? mySelectionTextPen : myGridlinesPen), x, i * myRowHeight + myRowHeight - 1,
                      x + headerCols[j].Width - 1, i*myRowHeight + myRowHeight - 1);
                  x += headerCols[j].Width;
              } // for j in columns
          } // for i in rows
      }

      /// <summary>
      /// The constructor measures on the control, which makes its window before its parent's. Mono
      /// leaves such a window outside the parent's when the control is hidden as the parent's window
      /// is made, and it never shows; so under Mono it is dropped then, to be made again inside.
      /// </summary>
      protected override void OnParentChanged(EventArgs e)
      {
          base.OnParentChanged(e);
          if (Parent != null && !Parent.IsHandleCreated && Type.GetType("Mono.Runtime") != null)
              Parent.HandleCreated += OnParentHandleCreated;
      }

      /// <summary>
      /// Runs once per subscription, since it unsubscribes first, and only drops a handle that
      /// already exists.
      /// </summary>
      private void OnParentHandleCreated(object sender, EventArgs e)
      {
          ((Control)sender).HandleCreated -= OnParentHandleCreated;
          if (IsHandleCreated)
              DestroyHandle();
      }

      protected override void OnVisibleChanged(EventArgs e)
      {
          base.OnVisibleChanged(e);
          // Visibility feeds CalculateScroller, so hiding the grid hides and detaches the parent's
          // scroll bar, and showing it brings the bar back.
          CalculateMatchingRowIndex();
          CalculateScroller();
      }
      #endregion

      #region Key and mouse echanges

      /// <summary>
      /// Claims arrows, paging keys, Home, End, Apps and Escape as input keys so they reach
      /// OnKeyDown instead of being taken for dialog navigation.
      /// </summary>
      protected override bool IsInputKey(Keys keys)
      {
          // Modifiers are masked off so Shift or Ctrl with these keys still counts.
          Keys key = keys & Keys.KeyCode;
          return base.IsInputKey(key)
                 || key == Keys.Up
                 || key == Keys.Down
                 || key == Keys.Left
                 || key == Keys.Right
                 || key == Keys.PageUp
                 || key == Keys.PageDown
                 || key == Keys.Home
                 || key == Keys.End
                 || key == Keys.Apps
                 || key == Keys.Escape;
      }

      /// <summary>
      /// Moves the current cell or the top row for navigation keys, then shared steps follow: keep
      /// the current row in view, extend or collapse the selection, and repaint once if anything
      /// moved. Handled is preset and cleared only for other keys.
      /// </summary>
      protected override void OnKeyDown(KeyEventArgs e)
      {
          e.Handled = true;
          if (myMouseSelecting)
          {
              base.OnKeyDown(e);
              return; // ignore Key inputs when the user is selecting with the mouse
          }
          bool ctrl = (e.Modifiers & Keys.Control) != 0;
          bool shift = (e.Modifiers & Keys.Shift) != 0;
          int oldTopRow = myTopRow;
          Point oldCurrentCell = myCurrentCell;
          switch (e.KeyCode)
          {
              case Keys.Escape:
                  myCurrentCell = EMPTYORG;
                  break;
              case Keys.Home:
                  myTopRow = 0;
                  // Home keeps the column when a cell exists, else starts at column 0.
                  myCurrentCell = new Point(myCurrentCell == EMPTYORG ? 0 : myCurrentCell.X, 0);
                  break;
              case Keys.End:
                  // End only scrolls; the current cell stays, and the keep-in-view step below
                  // pulls the view back to it if one exists.
                  myTopRow = myDisplayDataSources.Count - myDisplayRows + 1;
                  if (myTopRow < 0)
                  {
                      myTopRow = 0;
                  }
                  break;
              case Keys.Up:
                  // Ctrl+Up scrolls one row without moving the cell.
                  if (ctrl)
                  {
                      myTopRow--;
                      if (myTopRow < 0)
                      {
                          myTopRow = 0;
                      }
                  }
                  else if (myCurrentCell == EMPTYORG)
                  {
                      // The first arrow press with no cell focuses column 0 of the top visible
                      // row.
                      myCurrentCell = new Point(0, myTopRow);
                  }
                  else
                  {
                      myCurrentCell.Y--;
                      if (myCurrentCell.Y < 0)
                      {
                          myCurrentCell.Y = 0;
                      }
                  }
                  break;
              case Keys.Down:
                  if (ctrl)
                  {
                      myTopRow++;
                      // Same bottom limit as OnSizeChanged, then 0 for short lists.
                      if (myTopRow > myDisplayDataSources.Count - myDisplayRows + 1)
                      {
                          myTopRow = myDisplayDataSources.Count - myDisplayRows + 1;
                      }
                      if (myTopRow < 0)
                      {
                          myTopRow = 0;
                      }
                  }
                  else if (myCurrentCell == EMPTYORG)
                  {
                      myCurrentCell = new Point(0, myTopRow);
                  }
                  else
                  {
                      myCurrentCell.Y++;
                      if (myCurrentCell.Y >= myDisplayDataSources.Count)
                      {
                          myCurrentCell.Y = myDisplayDataSources.Count - 1;
                      }
                      if (myTopRow + myDisplayRows < myCurrentCell.Y)
                      {
                          myTopRow++;
                      }
                  }
                  break;
              case Keys.Left:
                  if (myCurrentCell == EMPTYORG)
                  {
                      myCurrentCell = new Point(0, myTopRow);
                  }
                  else
                  {
                      myCurrentCell.X--;
                      if (myCurrentCell.X < 0)
                      {
                          myCurrentCell.X = 0;
                      }
                  }
                  break;
              case Keys.Right:
                  if (myCurrentCell == EMPTYORG)
                  {
                      myCurrentCell = new Point(0, myTopRow);
                  }
                  else if (myCurrentCell.X < myHeader.LeafColumnsCount - 1)
                  {
                      myCurrentCell.X++;
                  }
                  break;
              case Keys.PageUp:
                  if (ctrl)
                  {
                      // Ctrl+PageUp and Ctrl+PageDown only raise CtrlPagePressed.
                      if(CtrlPagePressed != null)
                        CtrlPagePressed(true);
                  }
                  else
                  {
                      if (myCurrentCell == EMPTYORG)
                      {
                          myCurrentCell = new Point(0, myTopRow);
                      }
                      // Pages by whole rows: a 95-pixel control with 20-pixel rows moves 4 rows.
                      myCurrentCell.Y -= Height / myRowHeight;
                      if (myCurrentCell.Y < 0)
                      {
                          myCurrentCell.Y = 0;
                      }
                      if (myTopRow > myCurrentCell.Y)
                      {
                          myTopRow = myCurrentCell.Y;
                      }
                  }
                  break;
              case Keys.PageDown:
                  if (ctrl)
                  {
                      if (CtrlPagePressed != null)
                          CtrlPagePressed(false);
                  }
                  else
                  {
                      if (myCurrentCell == EMPTYORG)
                      {
                          myCurrentCell = new Point(0, myTopRow);
                      }
                      myCurrentCell.Y += Height / myRowHeight;
                      if (myCurrentCell.Y >= myDisplayDataSources.Count)
                      {
                          myCurrentCell.Y = myDisplayDataSources.Count - 1;
                      }
                      if (myTopRow + myDisplayRows < myCurrentCell.Y)
                      {
                          myTopRow = myCurrentCell.Y - myDisplayRows + 1;
                      }
                  }
                  break;
              default:
                  e.Handled = false;
                  break;
          }
          // Runs after each handled key without Ctrl, so even End is followed by scrolling the
          // current row into view.
          if (e.Handled && myCurrentCell != EMPTYORG && !ctrl)
          {
              AdjustOriginForVisibleRow(myCurrentCell.Y);
          }
          if (myCurrentCell != oldCurrentCell)
          {
              // Shift extends: the old cell becomes the anchor if none exists, and the range spans
              // anchor to new cell. Example: current (1, 2) and Shift+Down give anchor (1, 2),
              // current (1, 3), range (1, 2) to (1, 3). Landing back on the anchor drops the
              // range.
              if (shift)
              {
                  if (mySelectionOrigin != myCurrentCell)
                  {
                      if (mySelectionOrigin == EMPTYORG)
                      {
                          mySelectionOrigin = oldCurrentCell;
                      }
                      mySelectionTopLeft = new Point(Math.Min(mySelectionOrigin.X, myCurrentCell.X),
                          Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
                      mySelectionBottomRight = new Point(Math.Max(mySelectionOrigin.X, myCurrentCell.X),
                          Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));
                  }
                  else
                  {
                      mySelectionOrigin = EMPTYORG;
                  }
              }
              else
              {
                  // Moving without Shift collapses any range to the current cell.
                  mySelectionOrigin = EMPTYORG;
              }
          }
          if (myTopRow != oldTopRow || myCurrentCell != oldCurrentCell)
          {
              CalculateScroller();
              // Refresh paints at once rather than waiting for the next paint message, so held
              // keys show each step.
              Refresh();
          }
          base.OnKeyDown(e);
      }

      /// <summary>
      /// Forwards letters, digits and punctuation upper-cased, e.g. 'a' as 'A', after the base
      /// handler; a press already handled is ignored.
      /// </summary>
      protected override void OnKeyPress(KeyPressEventArgs e)
      {
          if (!(e.Handled))
          {
              base.OnKeyPress(e);
              if (char.IsLetterOrDigit(e.KeyChar) || char.IsPunctuation(e.KeyChar))
              {
                  if (AlNumPressed != null)
                      AlNumPressed(char.ToUpper(e.KeyChar));
              }
          }
      }

      #endregion

      #region mouse

      /// <summary>
      /// This clamps rows past the end to the last row, and x past the last column to the last
      /// column, for drag selection.
      /// </summary>
      private Point CellFromXY(int x, int y)
      {
          // Example: y 45 with 20-pixel rows and top 3 gives row 5.
          int row = myTopRow + y / myRowHeight;
          if (row >= myDisplayDataSources.Count)
          {
              row = myDisplayDataSources.Count - 1;
          }
          HeaderItem[] headerCols = myHeader.LeafColumns;
          int column = 0;
          int offset = 0;
          // A point on a boundary belongs to the left column: with widths 50 and 60, x 50 gives
          // column 0 and x 51 column 1.
          while (column < headerCols.Length - 1 && offset + headerCols[column].Width < x)
          {
              offset += headerCols[column++].Width;
          }
          return new Point(column, row);
      }

      /// <summary>
      /// Unlike CellFromXY, this returns EMPTYORG below the last row or right of the last column,
      /// so a click on empty space clears the selection.
      /// </summary>
      private Point CellFromXYWithCheck(int x, int y)
      {
          int row = myTopRow + y / myRowHeight;
          if (row >= myDisplayDataSources.Count)
          {
              return EMPTYORG;
          }
          HeaderItem[] headerCols = myHeader.LeafColumns;
          int column = 0;
          int offset = 0;
          while (column < headerCols.Length && offset + headerCols[column].Width < x)
          {
              offset += headerCols[column++].Width;
          }
          if (column >= headerCols.Length)
          {
              return EMPTYORG;
          }
          return new Point(column, row);
      }

      /// <summary>
      /// Handles one button at a time. A left press on empty space clears the selection; with Shift
      /// it moves the current cell and the range is extended below; otherwise it sends the cell's
      /// symbol, then either arms a drag, when pressed on the current selection with a drag handler
      /// set, or starts a new drag selection at the cell. A right press moves the cell only outside
      /// the selection, so a context menu acts on what is selected.
      /// </summary>
      protected override void OnMouseDown(MouseEventArgs e)
      {
          base.OnMouseDown(e);
          Point oldCurrentCell = myCurrentCell;
          int oldTopRow = myTopRow;
          // A second button while the first is held cancels the press: the range goes, and both
          // the button state and drag arming reset.
          if (myLastButton != MouseButtons.None)
          {
              if (mySelectionOrigin != EMPTYORG)
              {
                  mySelectionOrigin = EMPTYORG;
                  Refresh();
              }
              myLastButton = MouseButtons.None;
              myCanStartDnD = false;
              return; // second button not handled
          }
          else
          {
              myLastButton = e.Button; 
          }
          bool shift = ((ModifierKeys & Keys.Shift) == Keys.Shift);
          bool alt = ((ModifierKeys & Keys.Alt) == Keys.Alt);
          Point pos = CellFromXYWithCheck(e.X, e.Y);
          if (e.Button == MouseButtons.Left)
          {
              myLastClickedCell = pos;
              if (pos == EMPTYORG)
              {
                  ClearSelection();
                  return;
              }
              else if (shift) // when shift key down, ignore send to chart
              {
                  if (myCurrentCell != pos)
                  {
                      myCurrentCell = pos;
                  }
              }
              else
              {
                  string[] colNames = myHeader.LeafColumnsNames;
                  
                  string sym = ((OBRowDataSource)myDisplayDataSources[pos.Y]).
                              GetFieldString( StandardRecordFields.SYMBOL, colNames[pos.X]);
                  if (mySendSymbolLinkDelegate != null && sym != null && sym != "")
                  {
                      mySendSymbolLinkDelegate(sym, false, alt, false);
                  }

                  // Without a drag handler, a press inside the selection leaves both cell and
                  // range unchanged.
                  if (IsCellInSelection(pos.Y, pos.X) || (pos == myCurrentCell && mySelectionOrigin == EMPTYORG))
                  {
                      if (mySystemDnDHandler != null)
                      {
                          // nop, will initialize when moving
                          myLastButton = MouseButtons.None;
                          // Button state is cleared so a later press is not taken for a second
                          // button; myMouseSelecting stays off, so OnMouseMove takes the drag
                          // path.
                          myCanStartDnD = true;
                          myMouseDownPos = new Point(e.X, e.Y);
                          return;
                      }
                  }
                  else
                  {
                      if (myCurrentCell != pos)
                      {
                          myCurrentCell = pos;
                      }
                      // Drag selection starts; OnMouseMove sets the anchor at this cell on the
                      // first move to another cell.
                      myMouseSelecting = true;
                      mySelectionOrigin = EMPTYORG;
                  }
              }
          }
          else if (e.Button == MouseButtons.Right)
          {
              if (pos != EMPTYORG && !IsCellInSelection(pos.Y, pos.X) && pos != myCurrentCell)
              {
                  myCurrentCell = pos;
                  mySelectionOrigin = EMPTYORG;
              }
          }
          if (myCurrentCell != oldCurrentCell)
          {
              AdjustOriginForVisibleRow(myCurrentCell.Y);
              // Same Shift rule as OnKeyDown; it also turns on drag selection so moving on keeps
              // extending the range.
              if(shift)
              {
                  if (mySelectionOrigin != myCurrentCell)
                  {
                      if (mySelectionOrigin == EMPTYORG)
                      {
                          mySelectionOrigin = oldCurrentCell;
                      }
                      myMouseSelecting = true;
                      mySelectionTopLeft = new Point(
                          Math.Min(mySelectionOrigin.X, myCurrentCell.X),
                          Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
                      mySelectionBottomRight = new Point(
                          Math.Max(mySelectionOrigin.X, myCurrentCell.X),
                          Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));
                  }
                  else
                  {
                      mySelectionOrigin = EMPTYORG;
                  }
              }
          }
          // A press that scrolled the grid forgets its clicked cell.
          if (myTopRow != oldTopRow)
          {
              myLastClickedCell = EMPTYORG;
          }
          if (myTopRow != oldTopRow || myCurrentCell != oldCurrentCell)
          {
              CalculateScroller();
              this.Refresh();
          }
      }

      /// <summary>
      /// A double click sends the symbol with its second argument true; the press before it already
      /// sent it once with false.
      /// </summary>
      protected override void OnMouseDoubleClick(MouseEventArgs e)
      {
          base.OnMouseDoubleClick(e);
          Point pos = CellFromXYWithCheck(e.X, e.Y);
          if (pos != EMPTYORG)
          {
              string[] colNames = myHeader.LeafColumnsNames;
              string sym = ((OBRowDataSource)myDisplayDataSources[pos.Y]).
                              GetFieldString(StandardRecordFields.SYMBOL, colNames[pos.X]);
              if (mySendSymbolLinkDelegate != null && sym != null && sym != "")
              {
                  mySendSymbolLinkDelegate(sym, true, false, false);
              }
          }
      }

      /// <summary>
      /// Ends any press: stops the drag-scroll timer, shows the context menu on release of the same
      /// right button that was pressed, and clears the selection and drag flags. A range whose
      /// anchor equals the current cell becomes a plain single-cell selection.
      /// </summary>
      protected override void OnMouseUp(MouseEventArgs e)
      {
          StopScrollTimer();
          if(e.Button == myLastButton && e.Button == MouseButtons.Right)
          {
              if (myPopupMenuItemsDelegate != null)
              {
                  // Menu items are built anew from the delegate on each release.
                  ContextMenu popupMenu = new ContextMenu(myPopupMenuItemsDelegate());
                  if (popupMenu != null)
                  {
                      popupMenu.Show(this, new Point(e.X, e.Y));
                  }
              }
          }
          myMouseSelecting = false;
          myCanStartDnD = false;
          if (mySelectionOrigin == myCurrentCell)
          {
              mySelectionOrigin = EMPTYORG;
              Refresh();
          }
          myLastButton = MouseButtons.None;
          base.OnMouseUp(e);
      }

      /// <summary>
      /// Client area cut to whole rows: height 95 with 20-pixel rows gives 80, so the partial last
      /// row counts as outside for drag scrolling.
      /// </summary>
      private Rectangle AdjustedClientRectangle()
      {
          return new Rectangle(0, 0, Width, Height - Height % myRowHeight);
      }

      /// <summary>
      /// While drag-selecting, a pointer over whole rows moves the current cell to the cell under
      /// it, and one outside starts drag scrolling. When a drag is armed, moving past the system
      /// drag size from the press point starts a system drag once.
      /// </summary>
      protected override void OnMouseMove(MouseEventArgs e)
      {
          if (myMouseSelecting)
          {
              Point oldCurrentCell = myCurrentCell;
              int oldTopRow = myTopRow;
              Point pos;
              if (AdjustedClientRectangle().Contains(e.X, e.Y))
              {
                  StopScrollTimer();
                  pos = CellFromXY(e.X, e.Y);
                  if (myCurrentCell != pos)
                  {
                      myCurrentCell = pos;
                  }
              }
              else if (!IsScrollTimerRunning())
              {
                  bool start = false;
                  // Above the top edge the cell steps up one row at once, and the timer starts
                  // only if rows remain above.
                  if (e.Y < 0)
                  {
                      if (myCurrentCell.Y > 0)
                      {
                          myCurrentCell.Y--;
                      }
                      if (myCurrentCell.Y > 0)
                      {
                          start = true;
                      }
                  }
                  // Below the last whole row the timer starts with no immediate step, unless the
                  // last row is already current. A pointer beside the grid, within its height,
                  // does neither.
                  if (e.Y > Height - Height % myRowHeight && myCurrentCell.Y < myDisplayDataSources.Count - 1)
                  {
                      start = true;
                  }
                  if (myCurrentCell != oldCurrentCell)
                  {
                      AdjustOriginForVisibleRow(myCurrentCell.Y);
                  }
                  if (start)
                  {
                      StartScrollTimer();
                  }
              }
              // The first move sets the anchor at the cell where the drag began.
              if (myCurrentCell != oldCurrentCell)
              {
                  if (mySelectionOrigin == EMPTYORG)
                  {
                      mySelectionOrigin = oldCurrentCell;
                  }
                  mySelectionTopLeft = new Point(
                      Math.Min(mySelectionOrigin.X, myCurrentCell.X),
                      Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
                  mySelectionBottomRight = new Point(
                      Math.Max(mySelectionOrigin.X, myCurrentCell.X),
                      Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));
              }
              if (myTopRow != oldTopRow || myCurrentCell != oldCurrentCell)
              {
                  CalculateScroller();
                  this.Refresh();
              }
          }
          else if (myCanStartDnD)
          {
              myLastClickedCell = EMPTYORG;
              // Either axis reaching the system drag size starts the drag.
              if (Math.Abs(e.X - myMouseDownPos.X) >= SystemInformation.DragSize.Width ||
                  Math.Abs(e.Y - myMouseDownPos.Y) >= SystemInformation.DragSize.Height)
              {
                  myCanStartDnD = false;
                  mySystemDnDHandler.OnSystemDragStart(new EventArgs());
              }
          }
          base.OnMouseMove(e);
      }
      #endregion

      #region selection

      /// <summary>
      /// True only inside a range, inclusive of both corners; a lone current cell does not count.
      /// </summary>
      private bool IsCellInSelection(int row, int column)
      {
          if (mySelectionOrigin == EMPTYORG)
          {
              return false;
          }
          return row >= mySelectionTopLeft.Y && row <= mySelectionBottomRight.Y
                 && column >= mySelectionTopLeft.X && column <= mySelectionBottomRight.X;
      }

      #endregion

      #region scroll timer management

      /// <summary>
      /// Each 100 ms tick moves the current cell by whole rows as displacement builds beyond the
      /// edge, so a pointer farther out scrolls faster. Example: 20-pixel rows and the pointer 15
      /// pixels above give -15, then -30, which moves one row up and keeps -10.
      /// </summary>
      private void OnScrollTimer(object sender, EventArgs e)
      {
          if (!myMouseSelecting
              || MouseButtons != MouseButtons.Left
              || AdjustedClientRectangle().Contains(MousePosition))
          {
              return; // stop selecting when button is released outside of the Control rect.
          }
          Point mousePos = PointToClient(MousePosition);
          Point oldCurrentCell = myCurrentCell;
          if (mousePos.Y < 0)
          {
              myScrollDisplacement.Height += mousePos.Y;
              if (myScrollDisplacement.Height <= -myRowHeight)
              {
                  myCurrentCell.Y += myScrollDisplacement.Height / myRowHeight;
                  if (myCurrentCell.Y < 0)
                  {
                      myCurrentCell.Y = 0;
                  }
                  // The C# remainder keeps the dividend's sign, so the carried displacement above
                  // stays negative.
                  myScrollDisplacement.Height %= myRowHeight;
              }
          }
          if (mousePos.Y > Height - Height % myRowHeight)
          {
              // Below, the distance is measured from the bottom of the last whole row, as in
              // OnMouseMove.
              myScrollDisplacement.Height += mousePos.Y - (Height - Height % myRowHeight);
              if (myScrollDisplacement.Height >= myRowHeight)
              {
                  myCurrentCell.Y += myScrollDisplacement.Height / myRowHeight;
                  if (myCurrentCell.Y >= myDisplayDataSources.Count)
                  {
                      myCurrentCell.Y = myDisplayDataSources.Count - 1;
                  }
                  myScrollDisplacement.Height %= myRowHeight;
              }
          }
          if (myCurrentCell != oldCurrentCell)
          {
              AdjustOriginForVisibleRow(myCurrentCell.Y);
              mySelectionTopLeft = new Point(
                  Math.Min(mySelectionOrigin.X, myCurrentCell.X),
                  Math.Min(mySelectionOrigin.Y, myCurrentCell.Y));
              mySelectionBottomRight = new Point(
                  Math.Max(mySelectionOrigin.X, myCurrentCell.X),
                  Math.Max(mySelectionOrigin.Y, myCurrentCell.Y));

              CalculateScroller();
              Refresh();
          }
      }

      /// <summary>
      /// A stopped timer is disposed and nulled, so non-null means running.
      /// </summary>
      private bool IsScrollTimerRunning()
      {
          return myScrollTimer != null;
      }

      /// <summary>
      /// Only one timer exists at a time, and displacement restarts from zero. A WinForms timer
      /// ticks on the UI thread, so the tick handler touches grid state directly.
      /// </summary>
      private void StartScrollTimer()
      {
          if (myScrollTimer == null)
          {
              myScrollDisplacement = Size.Empty;
              myScrollTimer = new System.Windows.Forms.Timer();
              myScrollTimer.Interval = 100;
              myScrollTimer.Tick += new EventHandler(OnScrollTimer);
              myScrollTimer.Start();
          }
      }

      private void StopScrollTimer()
      {
          if (myScrollTimer != null)
          {
              myScrollTimer.Stop();
              myScrollTimer.Dispose();
              myScrollTimer = null;
          }
      }
      #endregion

      #region scroll bar and mouse wheel
      /// <summary>
      /// Any header column change repaints the whole grid, unless refresh is suspended.
      /// </summary>
      private void OnColumnsChanged(int parentColumn, int fromColumn)
      {
          if (!mySuspendRefresh)
          {
              Refresh();
          }
      }

      /// <summary>
      /// Shows the parent's bar when fewer whole rows fit than are displayed and the grid is
      /// visible and not told to hide it. The Scroll handler is attached only on the hide-to-show
      /// change and detached on show-to-hide. While shown, the range is refreshed and myTopRow
      /// clamped to it.
      /// </summary>
      private void CalculateScroller()
      {
          int rowsInScreen = myRowHeight > 0 ? Height / myRowHeight : 0;
          // Only whole rows count here, unlike myDisplayRows.
          bool shouldShow = !myHideScrollBar && Visible && (rowsInScreen < myDisplayDataSources.Count);
          if(!shouldShow && myShouldShowScroller)
          {
              myParent.ScrollBar.Scroll -= new ScrollEventHandler(OnScroll);
              myShouldShowScroller = shouldShow;
              myParent.ShowScrollBar = false;
              return; // show -> hide
          }
          if (!shouldShow && !myShouldShowScroller)
          {
              return; // hide -> hide
          }
          if(shouldShow && !myShouldShowScroller)
          {
              myParent.ScrollBar.Scroll += new ScrollEventHandler(OnScroll);
          } // hide -> show, recalculate

          VScrollBar scrollbar = myParent.ScrollBar;
          // A WinForms scroll bar reaches at most Maximum - LargeChange + 1, here Count -
          // myDisplayRows + 1, the same top-row limit used by keys, wheel and resize. Example: 30
          // rows and 8 display rows allow tops 0 to 23.
          scrollbar.Maximum = myDisplayDataSources.Count;
          scrollbar.LargeChange = myDisplayRows;
          if (myTopRow > scrollbar.Maximum - myDisplayRows + 1)
          {
              myTopRow = scrollbar.Maximum - myDisplayRows + 1;
          }
          scrollbar.Value = myTopRow;

          myShouldShowScroller = true;
          myParent.ShowScrollBar = true;
      }

      /// <summary>
      /// Arrow clicks, page clicks and thumb dragging set the top row straight from the new value;
      /// other event types such as EndScroll change nothing.
      /// </summary>
      private void OnScroll(object sender, ScrollEventArgs e)
      {
          bool change = false;
          switch (e.Type)
          {
              case ScrollEventType.SmallDecrement:
              case ScrollEventType.SmallIncrement:
              case ScrollEventType.LargeDecrement:
              case ScrollEventType.LargeIncrement:
              case ScrollEventType.ThumbTrack:
                  if (myTopRow != e.NewValue)
                  {
                      myTopRow = e.NewValue;
                      change = true;
                  }
                  break;
              default:
                  break;
          }
          if (change && !mySuspendRefresh)
          {
              Refresh();
          }
      }

      /// <summary>
      /// Each notch scrolls the system's wheel line count, upward for positive deltas: a delta of
      /// 120 with 3 lines moves the top up 3 rows. The scroll bar is synced even while refresh is
      /// suspended; only the repaint waits.
      /// </summary>
      protected override void OnMouseWheel(MouseEventArgs e)
      {
          base.OnMouseWheel(e);
          if (e.Delta != 0)
          {
              int oldTopRow = myTopRow;
              myTopRow -= (e.Delta/WHEEL_DELTA)*SystemInformation.MouseWheelScrollLines;
              if (myTopRow > myDisplayDataSources.Count - myDisplayRows + 1)
              {
                  myTopRow = myDisplayDataSources.Count - myDisplayRows + 1;
              }
              if (myTopRow < 0)
              {
                  myTopRow = 0;
              }
              if (myTopRow != oldTopRow)
              {
                  CalculateScroller();
                  if (!mySuspendRefresh)
                  {
                      Refresh();
                  }
              }
          }
      }
      #endregion
  }
}
