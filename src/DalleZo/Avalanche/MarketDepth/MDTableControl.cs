/*
 * Draws a market depth table of bid and ask rows for a parent level-2 control, either as two
 * side-by-side tables under the bid and ask headers or as a single "dome" column in which asks
 * stack upward and bids downward from the vertical middle. Rows arrive through SetDataRows,
 * OnPaint walks them, and PaintRow draws each cell according to the tag of each leaf column of the
 * header in use. Consecutive rows with the same price share a color level, which picks the row's
 * highlight color. The scroll position lives in myTopRow, which the keyboard, the mouse wheel and
 * the parent's scroll bar all change, and CalculateScroller clamps it and keeps the scroll bar in
 * step. Column resizes and moves on the bid header are mirrored onto the ask header and the
 * reverse, and GetPrintSnapshot builds the same rows as a grid of print cells.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Header;

namespace DalleZo.Avalanche.MarketDepth
{
	public class MDTableControl : UserControl
	{
		private System.ComponentModel.Container components;

		// Colors
		private Color[] myMMColors = new Color[] { Color.White };
		private Brush[] myMMBrushes = new Brush[] { new SolidBrush(Color.White)};
		private Color myHBidColor = Color.FromArgb(224,255,224);
		/// <summary>
		/// Placeholder gradient sized 100x10. In gradient mode CheckSizeBrushes replaces it with
		/// one fitted to the size column's position and width.
		/// </summary>
		private Brush myHBidBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0,0,100,10),
			Color.FromArgb(224,255,224), Color.White,
			System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
		private Color myHAskColor = Color.FromArgb(255,224,255);
		private Brush myHAskBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0,0,100,10),
			Color.FromArgb(255,224,255), Color.White,
			System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
		private Color myHistogramColor = Color.White;
		private bool myShowBidHistogram = true;
		private bool myShowAskHistogram = true;
		private bool myHistogramGradient = true;
		private bool myHighlightRow = true;
		private bool myShowGridlines = true;
		private bool myShowPriceMarkers = true;
		private bool myShowSizeMarkers = true;
		private Color myGridlinesColor = Color.Gray;
		private Pen myGridlinesPen = new Pen(Brushes.Gray);
		private Color myTextColor = SystemColors.WindowText;
		private Brush myTextBrush = new SolidBrush(SystemColors.WindowText);
		private Color myBackgroundColor = Color.White;
		private Brush myBackgroundBrush = new SolidBrush(SystemColors.Window);

		private HeaderControl myBidHeader;
		private HeaderControl myAskHeader;
		private HeaderControl myDomeHeader;
		/// <summary>
		/// Supplies the ScrollBar and the ShowScrollBar switch that CalculateScroller drives.
		/// </summary>
		private MDLevel2Control myParent;
		private bool myDomeView;

		private MDLevel1QuoteDataSource myL1DataSource;

		public AlNumPressed AlNumPressed;
		public CtrlPagePressed CtrlPagePressed;

		/// <summary>
		/// Pixel height of every row, taken from the font by CalcRowHeight. It stays zero until the
		/// font changes or the first size change computes it.
		/// </summary>
		private int myRowHeight;
		/// <summary>
		/// Width of an "H" in the current font, reserved at the right of price and size cells for
		/// the change marker.
		/// </summary>
		private int myMarkWidth;
		private PopupMenuItemsDelegateType myPopupMenuItemsDelegate;
		/// <summary>
		/// Both sides start empty, so painting before SetDataRows draws no rows.
		/// </summary>
		private MDRow[] myBids = new MDRow[0];
		private MDRow[] myAsks = new MDRow[0];
		/// <summary>
		/// Sum of bids and asks in dome view, and the longer side in table view, because the two
		/// sides share rows in table view.
		/// </summary>
		private int myRowsCount;
		/// <summary>
		/// Divisor that scales histogram bar widths in PaintRow.
		/// </summary>
		private long myMaxSize;
		/// <summary>
		/// An origin of -1 means no gradient has been fitted yet. Real origins are never negative,
		/// so resetting to -1 forces CheckSizeBrushes to rebuild the brush on the next paint.
		/// </summary>
		private int myHBidOrigin = -1;
		private int myHBidWidth = -1;
		private int myHAskOrigin = -1;
		private int myHAskWidth = -1;
		/// <summary>
		/// Visible rows, with a partly visible last row counted. For example, Height 100 and row
		/// height 18 give (100+17)/18 = 6.
		/// </summary>
		private int myDisplayRows;
		/// <summary>
		/// In table view this is the first visible row index. In dome view it shifts both sides
		/// away from the middle, and negative values bring more asks into view.
		/// </summary>
		private int myTopRow;
		/// <summary>
		/// True while OnScroll is subscribed to the parent's scroll bar. CalculateScroller compares
		/// it with the new need so the handler is added or removed only once.
		/// </summary>
		private bool myShouldShowScroller;
		private bool myHideScrollBar;
		/// <summary>
		/// Suppresses the immediate Refresh in the header, scroll-bar and wheel handlers.
		/// Invalidate calls and key scrolling still repaint.
		/// </summary>
		private bool mySuspendRefresh;
		private static readonly Point EMPTYORG = new Point(-1,-1);
		private Point myCurrentCell = new Point(-1,-1);
		private Point mySelectionOrigin = new Point(-1,-1);
		private Point myLastClickedCell = new Point(-1,-1);
		private Point myMouseDownPos = new Point(-1,-1);
		/// <summary>
		/// Button of the current press. It is reset to None when a second button is pressed so the
		/// following releases do nothing.
		/// </summary>
		private MouseButtons myLastButton = MouseButtons.None;

		/// <summary>
		/// Initializes a new instance of the MDTableControl class.
		/// </summary>
		public MDTableControl(MDLevel2Control parent, HeaderControl bidHeader, HeaderControl askHeader, 
			HeaderControl domeHeader)
		{
			// Double buffering, with all painting done in OnPaint, and a full redraw on resize
			// because rows are laid out from the control height.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer
				| ControlStyles.ResizeRedraw, true);

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			myParent = parent;
			myBidHeader = bidHeader;
			// The bid and ask handlers mirror each change onto the other header, and the dome
			// handlers only repaint.
			myBidHeader.ColumnsChanged += new ColumnsChangedType(OnBidHeaderColumnsChanged);
			myBidHeader.ColumnMoved += new ColumnMovedType(OnBidHeaderColumnMoved);
			myAskHeader = askHeader;
			myAskHeader.ColumnsChanged += new ColumnsChangedType(OnAskHeaderColumnsChanged);
			myAskHeader.ColumnMoved += new ColumnMovedType(OnAskHeaderColumnMoved);
			myDomeHeader = domeHeader;
			myDomeHeader.ColumnsChanged += new ColumnsChangedType(OnDomeHeaderColumnsChanged);
			myDomeHeader.ColumnMoved += new ColumnMovedType(OnDomeHeaderColumnMoved);
			// Static event, so Dispose removes this handler again. Until then the static event
			// keeps a reference to this control.
			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
		}
		public bool DomeView
		{
			get
			{
				return myDomeView;
			}
			set
			{
				// The early return keeps the scroll position when the mode is set to its current
				// value.
				if (myDomeView == value)
					return;
				myDomeView = value;
				if (myDomeView)
					myRowsCount = myBids.Length + myAsks.Length;
				else
					myRowsCount = Math.Max(myBids.Length, myAsks.Length);
				// myTopRow means different things in the two views, so switching resets it before
				// the scroll bar is recalculated.
				myTopRow = 0;
				CalculateScroller();
				this.Invalidate();
			}
		}

		public Color[] MMColors
		{
			get
			{
				return myMMColors;
			}
			set
			{
				// Old brushes are disposed before the new set is built. PaintRow reads the last
				// entry, so the array is expected to hold at least one color.
				foreach (Brush myColor in myMMBrushes)
				{
					myColor.Dispose();
				}
				myMMColors = value;
				myMMBrushes = new Brush[myMMColors.Length];
				for (int i = 0; i < myMMColors.Length; i++)
				{
					myMMBrushes[i] = new SolidBrush(myMMColors[i]);
				}
		
				this.Invalidate();
			}
		}

		public Color HBidColor
		{
			get
			{
				return myHBidColor;
			}
			set
			{
				myHBidColor = value;
				// In gradient mode the cached origin is cleared so CheckSizeBrushes refits a
				// gradient with the new color on the next paint. In solid mode the brush is
				// replaced at once.
				if (myHistogramGradient)
					myHBidOrigin = -1;
				else
				{
					myHBidBrush.Dispose();
					myHBidBrush = new SolidBrush(myHBidColor);
				}
				this.Invalidate();
			}
		}

		public Color HAskColor
		{
			get
			{
				return myHAskColor;
			}
			set
			{
				myHAskColor = value;
				if (myHistogramGradient)
					myHAskOrigin = -1;
				else
				{
					myHAskBrush.Dispose();
					myHAskBrush = new SolidBrush(myHAskColor);
				}
				this.Invalidate();
			}
		}

		public Color HistogramColor
		{
			get
			{
				return myHistogramColor;
			}
			set
			{
				myHistogramColor = value;
				// This is the end color of both gradients, so both cached origins are cleared to
				// force a rebuild. Solid brushes ignore it.
				myHBidOrigin = -1;
				myHAskOrigin = -1;
				this.Invalidate();
			}
		}

		public bool ShowBidHistogram
		{
			get
			{
				return myShowBidHistogram;
			}
			set
			{
				myShowBidHistogram = value;
				this.Invalidate();
			}
		}

		public bool ShowAskHistogram
		{
			get
			{
				return myShowAskHistogram;
			}
			set
			{
				myShowAskHistogram = value;
				this.Invalidate();
			}
		}

		public bool HistogramGradient
		{
			get
			{
				return myHistogramGradient;
			}
			set
			{
				myHistogramGradient = value;
				// Turning gradients on clears the cached origins so the next paint fits new
				// gradients. Turning them off replaces both histogram brushes with solid ones.
				if (myHistogramGradient)
				{
					myHBidOrigin = -1;
					myHAskOrigin = -1;
				}
				else
				{
					myHBidBrush.Dispose();
					myHBidBrush = new SolidBrush(myHBidColor);
					myHAskBrush.Dispose();
					myHAskBrush = new SolidBrush(myHAskColor);
				}
				this.Invalidate();
			}
		}

		public bool HighlightRow
		{
			get
			{
				return myHighlightRow;
			}
			set
			{
				myHighlightRow = value;
				this.Invalidate();
			}
		}

		public bool HideScrollBar
		{
			get
			{
				return myHideScrollBar;
			}
			set
			{
				myHideScrollBar = value;
				// Recalculating shows or hides the parent's scroll bar at once.
				CalculateScroller();
			}
		}

		public Color TextColor
		{
			get
			{
				return myTextColor;
			}
			set
			{
				myTextColor = value;
				myTextBrush.Dispose();
				myTextBrush = new SolidBrush(myTextColor);
				this.Invalidate();
			}
		}

		public Color BackgroundColor
		{
			get
			{
				return myBackgroundColor;
			}
			set
			{
				myBackgroundColor = value;
				myBackgroundBrush.Dispose();
				myBackgroundBrush = new SolidBrush(myBackgroundColor);
				this.Invalidate();
			}
		}

		public Color GridColor
		{
			get
			{
				return myGridlinesColor;
			}
			set
			{
				myGridlinesColor = value;
				myGridlinesPen.Dispose();
				myGridlinesPen = new Pen(myGridlinesColor);
				this.Invalidate();
			}
		}

		public bool ShowGridlines
		{
			get
			{
				return myShowGridlines;
			}
			set
			{
				myShowGridlines = value;
				this.Invalidate();
			}
		}

		public bool ShowPriceMarkers
		{
			get
			{
				return myShowPriceMarkers;
			}
			set
			{
				myShowPriceMarkers = value;
				this.Invalidate();
			}
		}

		public bool ShowSizeMarkers
		{
			get
			{
				return myShowSizeMarkers;
			}
			set
			{
				myShowSizeMarkers = value;
				this.Invalidate();
			}
		}

		public MDLevel1QuoteDataSource L1DataSource
		{
			set
			{
				// Paint and print format every price and time through this source, so it must be
				// set before rows with price or time columns are drawn.
				myL1DataSource = value;
				this.Invalidate();
			}
		}

		public PopupMenuItemsDelegateType PopupMenuItemsDelegate
		{
			get
			{
				return myPopupMenuItemsDelegate;
			}
			set
			{
				myPopupMenuItemsDelegate = value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Brushes and pens hold GDI handles, so they are released here when the control is
			// disposed explicitly.
			if( disposing )
			{
				foreach (Brush myColor in myMMBrushes)
				{
					myColor.Dispose();
				}
				myHBidBrush.Dispose();
				myHAskBrush.Dispose();
				myGridlinesPen.Dispose();
				myTextBrush.Dispose();
				TimeDisplay.TimeDisplayChanged -= new TimeDisplayChanged(OnTimeDisplayChanged);
				if(components != null)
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
			// 
			// MDTableControl
			// 
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// The arrays are kept by reference, and the scroller is recalculated only when the row
		/// count changes. For example, in table view 5 bids and 7 asks give 7 rows. A later update
		/// to 6 and 7 keeps 7 and skips the recalculation.
		/// </summary>
		public void SetDataRows(MDRow[] bids, MDRow[] asks, long maxSize)
		{
			myBids = bids;
			myAsks = asks;
			myMaxSize = maxSize;
			int rowsCount = myRowsCount;
			if (myDomeView)
				myRowsCount = myBids.Length + myAsks.Length;
			else
				myRowsCount = Math.Max(myBids.Length, myAsks.Length);
			if (rowsCount != myRowsCount)
				CalculateScroller();
			this.Invalidate();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// If the font has never changed, the row height is computed on the first size change.
			if (myRowHeight <= 0)
				myRowHeight = CalcRowHeight();
			if (this.Width <= 0 || this.Height <= 0 || myRowHeight <= 0)
			{
				myDisplayRows = 0;
				return;
			}
		
			myDisplayRows = ((this.Height + myRowHeight - 1) / myRowHeight);
			// In table view the top row may go one past the point where the last row fits. For
			// example, 10 rows with 6 display rows allow a top row of 5, which shows rows 5 to 9
			// and one empty slot.
			if (!myDomeView)
			{
				if (myTopRow > myRowsCount - myDisplayRows + 1)
					myTopRow = myRowsCount - myDisplayRows + 1;
				if (myTopRow < 0)
					myTopRow = 0;
			}
			CalculateScroller();
		}

		/// <summary>
		/// Finds the x offset of the size column by adding up the widths of the leaf columns before
		/// it. The gradient is rebuilt only when that offset or width changed, and it spans the
		/// whole column so every bar in it uses the same color ramp.
		/// </summary>
		private void CheckSizeBrushes()
		{
			if (!myHistogramGradient)
				return;
			int totWidth;
			int bidSizeOrigin;
			int bidSizeWidth;
			HeaderItem[] leafs;

			if (myDomeView)
			{
				totWidth = 0;
				bidSizeOrigin = -1;
				bidSizeWidth = -1;
				leafs = myDomeHeader.LeafColumns;
				foreach (HeaderItem myColumn in leafs)
				{
					if ((MDTFields)myColumn.Tag == MDTFields.EMDFSize)
					{
						bidSizeOrigin = totWidth;
						bidSizeWidth = myColumn.Width;
						break;
					}
					totWidth += myColumn.Width;
				}
				// In dome view both sides share one size column, so both brushes get the same
				// rectangle and are rebuilt together.
				if (bidSizeOrigin != -1 && bidSizeWidth > 0 && (bidSizeOrigin != myHBidOrigin || bidSizeWidth != myHBidWidth
					|| bidSizeOrigin != myHAskOrigin || bidSizeWidth != myHAskWidth))
				{
					myHBidOrigin = bidSizeOrigin;
					myHBidWidth = bidSizeWidth;
					myHAskOrigin = bidSizeOrigin;
					myHAskWidth = bidSizeWidth;
					myHAskBrush.Dispose();
					myHBidBrush.Dispose();
					System.Drawing.Drawing2D.LinearGradientBrush hBidBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
						new Rectangle(myHBidOrigin, 0, myHBidWidth, myRowHeight),
						myHBidColor, myHistogramColor, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
					System.Drawing.Drawing2D.LinearGradientBrush hAskBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
						new Rectangle(myHAskOrigin, 0, myHAskWidth, myRowHeight),
						myHAskColor, myHistogramColor, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
					// Factor 0 at the start gives the pure bid or ask color. The ramp reaches the
					// histogram color by 20% of the column width and stays there.
					System.Drawing.Drawing2D.Blend myBlend = new System.Drawing.Drawing2D.Blend(3);
					myBlend.Factors = new float[] { 0f, 1.0f, 1.0f };
					myBlend.Positions = new float[] { 0.0f, 0.2f, 1.0f };
					hAskBrush.Blend = myBlend;
					hBidBrush.Blend = myBlend;
					myHBidBrush = hBidBrush;
					myHAskBrush = hAskBrush;
				}
			}
			else
			{
				int askSizeOrigin;
				int askSizeWidth;

				totWidth = 0;
				bidSizeOrigin = -1;
				bidSizeWidth = -1;
				leafs = myBidHeader.LeafColumns;
				foreach (HeaderItem myColumn in leafs)
				{
					if ((MDTFields)myColumn.Tag == MDTFields.EMDFSize)
					{
						bidSizeOrigin = totWidth;
						bidSizeWidth = myColumn.Width;
						break;
					}
					totWidth += myColumn.Width;
				}
				if (bidSizeOrigin != -1 && bidSizeWidth > 0)
				{
					if (bidSizeOrigin != myHBidOrigin || bidSizeWidth != myHBidWidth)
					{
						myHBidOrigin = bidSizeOrigin;
						myHBidWidth = bidSizeWidth;
						myHBidBrush.Dispose();
						System.Drawing.Drawing2D.LinearGradientBrush hBidBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
							new Rectangle(myHBidOrigin, 0, myHBidWidth, myRowHeight),
							myHBidColor, myHistogramColor, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
						System.Drawing.Drawing2D.Blend myBlend = new System.Drawing.Drawing2D.Blend(3);
						myBlend.Factors = new float[] { 0f, 1.0f, 1.0f };
						myBlend.Positions = new float[] { 0.0f, 0.2f, 1.0f };
						hBidBrush.Blend = myBlend;
						myHBidBrush = hBidBrush;
					}
				}

				totWidth = 0;
				askSizeOrigin = -1;
				askSizeWidth = -1;
				leafs = myAskHeader.LeafColumns;
				foreach (HeaderItem myColumn in leafs)
				{
					if ((MDTFields)myColumn.Tag == MDTFields.EMDFSize)
					{
						askSizeOrigin = totWidth;
						askSizeWidth = myColumn.Width;
						break;
					}
					totWidth += myColumn.Width;
				}
				if (askSizeOrigin != -1 && askSizeWidth > 0)
				{
					if (askSizeOrigin != myHAskOrigin || askSizeWidth != myHAskWidth)
					{
						// Brush coordinates are control coordinates, so the ask header's left edge
						// is added to the offset within that header.
						myHAskOrigin = askSizeOrigin + myAskHeader.Left;
						myHAskWidth = askSizeWidth;
						myHAskBrush.Dispose();
						System.Drawing.Drawing2D.LinearGradientBrush hAskBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
							new Rectangle(myHAskOrigin, 0, myHAskWidth, myRowHeight),
							myHAskColor, myHistogramColor, System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
						System.Drawing.Drawing2D.Blend myBlend = new System.Drawing.Drawing2D.Blend(3);
						myBlend.Factors = new float[] { 0f, 1.0f, 1.0f };
						myBlend.Positions = new float[] { 0.0f, 0.2f, 1.0f };
						hAskBrush.Blend = myBlend;
						myHAskBrush = hAskBrush;
					}
				}
			}
		}

		private void OnTimeDisplayChanged()
		{
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// Areas not covered by any row keep the system control color.
			g.Clear(SystemColors.Control);
			CheckSizeBrushes();

			if (myDomeView)
			{
				// The first ask sits just above the middle, and each later ask is one row higher.
				// For example, Height 200, row height 20 and top row 0 put ask 0 at y=80 and ask 1
				// at y=60.
				int cy = this.Height/2-myRowHeight - myTopRow*myRowHeight;
				int coloridx = -1;
				Price lastPrice = Value.UndefinedPrice;
				for (int i = 0; i < myAsks.Length; i++, cy-=myRowHeight)
				{
					// The level advances on each new price and stops at the last color. With 3
					// colors, prices 10, 10 and 9.5 get levels 0, 0 and 1.
					if (lastPrice != myAsks[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myAsks[i].Price;
						coloridx++;
					}
					// Stops once a row would lie wholly above the top edge. The level is updated
					// first so the counting stays the same as in table view.
					if (cy <= - myRowHeight)
						break;
					// The ask nearest the middle gets the bold bottom line that separates it from
					// the bids.
					PaintRow(g, cy, myAsks[i], myDomeHeader, coloridx, false, i == 0, false);
				}
				// After the loop cy is one row above the highest painted ask, so this draws a
				// border just above that row.
				if (cy + myRowHeight - 1 >= 0 && myShowGridlines)
					g.DrawLine(myGridlinesPen, 0, cy+myRowHeight - 1, this.Width - 1, cy + myRowHeight - 1);
				
				// Bids start at the middle and go downward, and the first bid also draws a top
				// line.
				cy = this.Height/2 - myTopRow*myRowHeight;
				coloridx = -1;
				lastPrice = Value.UndefinedPrice;
				for (int i = 0; i < myBids.Length; i++, cy+=myRowHeight)
				{
					if (lastPrice != myBids[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myBids[i].Price;
						coloridx++;
					}
					if (cy >= this.Height)
						break;
					PaintRow(g, cy, myBids[i], myDomeHeader, coloridx, true, false, i == 0);
				}
			}
			else
			{
				// Both sides start at y=0. Rows above myTopRow are skipped but still counted for
				// color levels, so a row keeps its color while scrolling.
				int cy = 0;
				int coloridx = -1;
				
				Price lastPrice = Value.UndefinedPrice;
				for (int i = 0; i < myBids.Length && i - myTopRow < myDisplayRows; i++)
				{
					if (lastPrice != myBids[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myBids[i].Price;
						coloridx++;
					}
					if (i < myTopRow)
						continue;
					PaintRow(g, cy, myBids[i], myBidHeader, coloridx, true, false, false);
					cy+=myRowHeight;
				}
			
				// Keeps the bottom of the bid rows. If the ask rows go lower, a line closes the
				// left edge of those extra ask rows.
				int y = cy;
				cy = 0;
				coloridx = -1;
			
				lastPrice = Value.UndefinedPrice;
				for (int i = 0; i < myAsks.Length && i - myTopRow < myDisplayRows ; i++)
				{
					if (lastPrice != myAsks[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myAsks[i].Price;
						coloridx++;
					}
					if (i < myTopRow)
						continue;
					PaintRow(g, cy, myAsks[i], myAskHeader, coloridx, false, false, false);
					cy+=myRowHeight;
				}
				if (cy > y && myShowGridlines)
					g.DrawLine(myGridlinesPen, myBidHeader.Right - 1, y, myBidHeader.Right - 1, cy - 1);
			}
		}

		private string CalcMark(int change)
		{
			if (change == 0) return " ";
			if (change > 0) return "+";
			return "-";
		}

		/// <summary>
		/// Fills the row with its level color, or with the background when highlighting is off. It
		/// then walks the header's leaf columns from header.Left and draws each cell by its tag,
		/// with the text inset 2 px.
		/// </summary>
		private void PaintRow(Graphics g, int cy, MDRow row, HeaderControl header, 
			int coloridx, bool bid, bool boldBottomLine, bool paintTopLine)
		{
			StringFormat myFormat = new StringFormat();
			myFormat.Trimming = StringTrimming.EllipsisCharacter;
			HeaderItem[] cols = header.LeafColumns;
			int xoff = header.Left;
			// Levels past the end of the color arrays use the last color.
			Brush aBrush = (coloridx < myMMBrushes.Length) ? 
				myMMBrushes[coloridx] : myMMBrushes[myMMBrushes.Length-1];
			Color aColor = (coloridx < myMMColors.Length) ? 
				myMMColors[coloridx] : myMMColors[myMMColors.Length - 1];
			if (myHighlightRow)
				g.FillRectangle(aBrush, header.Left, cy, header.Width, myRowHeight);
			else
				g.FillRectangle(myBackgroundBrush, header.Left, cy, header.Width, myRowHeight);
			for (int i = 0; i < cols.Length; i++)
			{
				RectangleF cellRect = new RectangleF(xoff + 2, cy + 2, cols[i].Width - 4, myRowHeight - 4);
				// The alignment is reset for every column because the marker drawing below
				// switches it to Center.
				switch (cols[i].Alignment)
				{
					case EHorAlign.Left :
						myFormat.Alignment = StringAlignment.Near;
						break;
					case EHorAlign.Right :
						myFormat.Alignment = StringAlignment.Far;
						break;
					case EHorAlign.Center:
						myFormat.Alignment = StringAlignment.Center;
						break;
					default :
						myFormat.Alignment = StringAlignment.Near;
						break;
				}
				switch ((MDTFields)cols[i].Tag)
				{
					case MDTFields.EMDFMM:
						g.DrawString(row.MM, this.Font, myTextBrush, cellRect, myFormat);
						break;
					case MDTFields.EMDFPrice:
					{
						// When whole rows are not highlighted, only the price cell shows the level
						// color.
						if (!myHighlightRow)
						{
							RectangleF rect = new RectangleF(xoff, cy, cols[i].Width, myRowHeight);
							g.FillRectangle(aBrush, rect);
						}
						if (myShowPriceMarkers)
						{
							RectangleF textRect = cellRect;
							// The text is narrowed by the marker width, and the "+", "-" or blank
							// marker is centered in the strip that remains.
							textRect.Width -= myMarkWidth;
							RectangleF markRect = new RectangleF(textRect.Right, textRect.Top,
								myMarkWidth, textRect.Height);
							g.DrawString(myL1DataSource.FormatPrice(row.Price), this.Font, myTextBrush, textRect, myFormat);
							myFormat.Alignment = StringAlignment.Center;
							g.DrawString(CalcMark(row.PriceChange), this.Font, myTextBrush, markRect, myFormat);
						}
						else
							g.DrawString(myL1DataSource.FormatPrice(row.Price), this.Font, myTextBrush, cellRect, myFormat);
						break;
					}
					
					case MDTFields.EMDFSize:
					{
						// Bar width is (column width - 6) * size / max size. For example, width
						// 80, size 500 and max 1000 give 37 px.
						Rectangle histogram = new Rectangle(xoff + 2, cy+2, (int)(((cols[i].Width - 6) * row.Size) / myMaxSize),
							myRowHeight - 6);
						if ((myShowBidHistogram && bid) || (myShowAskHistogram && !bid))
						{
							g.FillRectangle(bid ? myHBidBrush : myHAskBrush, histogram);
							g.DrawRectangle(Pens.DarkGray, histogram);
						}
						if (myShowSizeMarkers)
						{
							RectangleF textRect = cellRect;
							textRect.Width -= myMarkWidth;
							RectangleF markRect = new RectangleF(textRect.Right, textRect.Top,
								myMarkWidth, textRect.Height);
							g.DrawString(row.Size.ToString(), this.Font, myTextBrush, textRect, myFormat);
							myFormat.Alignment = StringAlignment.Center;
							g.DrawString(CalcMark(row.SizeChange), this.Font, myTextBrush, markRect, myFormat);
						}
						else
							g.DrawString(row.Size.ToString(), this.Font, myTextBrush, cellRect, myFormat);
						break;
					}

					case MDTFields.EMDFTime:
						g.DrawString(myL1DataSource.FormatTime(row.Time), this.Font, myTextBrush, cellRect, myFormat);
						break;
				}		
				xoff += cols[i].Width;
				if (myShowGridlines)
					g.DrawLine(myGridlinesPen, xoff-1, cy, xoff-1, cy + myRowHeight - 1);
			}
			// The bold separator is drawn even when gridlines are off. It sits one pixel higher
			// than a normal bottom gridline.
			if (boldBottomLine)
				g.DrawLine(myGridlinesPen, header.Left, cy+myRowHeight-2, header.Right-1, cy + myRowHeight-2);
			else if (myShowGridlines)
				g.DrawLine(myGridlinesPen, header.Left, cy+myRowHeight-1, header.Right-1, cy + myRowHeight-1);
			if (paintTopLine)
				g.DrawLine(myGridlinesPen, header.Left, cy, header.Right - 1, cy);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			// The row height and the marker width both come from the font, so both are measured
			// again here.
			myRowHeight = CalcRowHeight();
			myMarkWidth = CalcMarkWidth();
		}

		private int CalcRowHeight()
		{
			Graphics g = this.CreateGraphics();
			SizeF sz = g.MeasureString("H", this.Font);
			g.Dispose();
			// The 4 extra pixels match the 2 px inset at the top and bottom of each cell in
			// PaintRow.
			return (int) sz.Height + 4;
		}
		
		private int CalcMarkWidth()
		{
			Graphics g = this.CreateGraphics();
			SizeF sz = g.MeasureString("H", this.Font);
			g.Dispose();
			return (int) sz.Width;
		}

		public void SuspendRefresh()
		{
			mySuspendRefresh = true;
		}

		public void ResumeRefresh()
		{
			// Resuming does not repaint, so changes appear at the next paint.
			mySuspendRefresh = false;
		}

		/// <summary>
		/// Writes one print cell for each leaf column, starting at column col. The price cell
		/// always gets level+1. The other cells get level+1 only when whole rows are highlighted
		/// and 0 otherwise, which matches how PaintRow colors them.
		/// </summary>
		private void FillPrintRow(PrintCell[,] cells, MDRow data, int row, int col, 
			HeaderControl header, int level, bool breakBefore, bool breakAfter)
		{
			HeaderItem[] cols = header.LeafColumns;
			for (int i = 0; i < cols.Length; i++)
			{
				switch ((MDTFields)cols[i].Tag)
				{
					case MDTFields.EMDFMM:
						cells[row, col + i] = new PrintCell(data.MM,
							myHighlightRow ? level + 1 : 0, breakBefore, breakAfter);
						break;
					case MDTFields.EMDFPrice:
						cells[row, col + i] = new PrintCell(myL1DataSource.FormatPrice(data.Price),
							level + 1, breakBefore, breakAfter);
						break;
					
					case MDTFields.EMDFSize:
						cells[row, col + i] = new PrintCell(data.Size.ToString(),
							myHighlightRow ? level + 1 : 0, breakBefore, breakAfter);
						break;

					case MDTFields.EMDFTime:
						cells[row, col + i] = new PrintCell(myL1DataSource.FormatTime(data.Time),
							myHighlightRow ? level + 1 : 0, breakBefore, breakAfter);
						break;
				}		
			}
		}

		public PrintCell[,] GetPrintSnapshot()
		{
			// A hidden control yields an empty 0x0 grid.
			if (!this.Visible)
				return new PrintCell[0, 0];
			PrintCell[,] res = new PrintCell[myRowsCount, 
				myDomeView ? myDomeHeader.LeafColumnsCount : myBidHeader.LeafColumnsCount + myAskHeader.LeafColumnsCount];
			if (myDomeView)
			{
				int coloridx = -1;
				Price lastPrice = Value.UndefinedPrice;
				for (int i = 0; i < myAsks.Length; i++)
				{
					if (lastPrice != myAsks[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myAsks[i].Price;
						coloridx++;
					}
					// Asks are written in reverse, so the first ask lands on the last ask row,
					// just above the bids. For example, 3 asks and 2 bids give asks on rows 2, 1
					// and 0 and bids on rows 3 and 4. The flags mark the break between the two
					// sides.
					FillPrintRow(res, myAsks[i], myAsks.Length - 1 - i, 0, myDomeHeader, 
						coloridx, false, i == 0);
				}
				coloridx = -1;
				lastPrice = Value.UndefinedPrice;
				for (int i = 0; i < myBids.Length; i++)
				{
					if (lastPrice != myBids[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myBids[i].Price;
						coloridx++;
					}
					FillPrintRow(res, myBids[i], myAsks.Length + i, 0, myDomeHeader, 
						coloridx, i==0, false);
				}
			}
			else
			{
				int coloridx = -1;
				Price lastPrice = Value.UndefinedPrice;
				for (int i = 0; i < myBids.Length; i++)
				{
					if (lastPrice != myBids[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myBids[i].Price;
						coloridx++;
					}
					FillPrintRow(res, myBids[i], i, 0, myBidHeader, coloridx, false, false);
				}
				coloridx = -1;
				lastPrice = Value.UndefinedPrice;
				// In table view asks are placed to the right of all bid columns. The grid height
				// is the longer side, so cells below the shorter side stay null.
				int col = myBidHeader.LeafColumnsCount;
				for (int i = 0; i < myAsks.Length; i++)
				{
					if (lastPrice != myAsks[i].Price && coloridx < myMMColors.Length - 1)
					{
						lastPrice = myAsks[i].Price;
						coloridx++;
					}
					FillPrintRow(res, myAsks[i], i, col, myAskHeader, coloridx, false, false);
				}
			}
			return res;
		}
		
		private void OnBidHeaderColumnsChanged(int parentColumn, int fromColumn)
		{
			// Copies the width ratios so both tables keep matching column widths.
			myAskHeader.ColumnWidthRatios = myBidHeader.ColumnWidthRatios;
			if (!mySuspendRefresh)
				this.Refresh();
		}

		private void OnAskHeaderColumnsChanged(int parentColumn, int fromColumn)
		{
			myBidHeader.ColumnWidthRatios = myAskHeader.ColumnWidthRatios;
			if (!mySuspendRefresh)
				this.Refresh();
		}

		private void OnDomeHeaderColumnsChanged(int parentColumn, int fromColumn)
		{
			if (!mySuspendRefresh)
				this.Refresh();
		}

		private void OnBidHeaderColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			// The same index move is applied to the ask header's items so the two headers keep the
			// same column order.
			HeaderItem hi = myAskHeader.Items[fromIndex];
			myAskHeader.Items.RemoveAt(fromIndex);
			myAskHeader.Items.AddAt(toIndex, hi);
		
			if (!mySuspendRefresh)
				this.Refresh();
		}

		private void OnAskHeaderColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			HeaderItem hi = myBidHeader.Items[fromIndex];
			myBidHeader.Items.RemoveAt(fromIndex);
			myBidHeader.Items.AddAt(toIndex, hi);
		
			if (!mySuspendRefresh)
				this.Refresh();
		}
		private void OnDomeHeaderColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			if (!mySuspendRefresh)
				this.Refresh();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			CalculateScroller();
		}

		protected override bool IsInputKey(Keys keys)
		{
			// Navigation keys are normally taken for focus movement. Treating them as input keys
			// sends them to OnKeyDown.
			Keys keyCode = keys & Keys.KeyCode;
			return base.IsInputKey (keyCode) || keyCode == Keys.Up || keyCode == Keys.Down 
				|| keyCode == Keys.Left || keyCode == Keys.Right || keyCode == Keys.Prior
				|| keyCode == Keys.Next || keyCode == Keys.Home || keyCode == Keys.End
				|| keyCode == Keys.Apps || keyCode == Keys.Escape;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.Handled = true;
			bool ctrl = (e.Modifiers & Keys.Control) != 0;
			int oldTopRow = myTopRow;
			// Number of whole rows in half the height. Dome-view scroll limits use it.
			int halfView = (myRowHeight > 0) ? this.Height / 2 / myRowHeight : 0;
			
			switch (e.KeyCode)
			{
				case	Keys.Home :
				{
					myTopRow = 0;
					break;
				}
				case	Keys.End :
				{
					if (!myDomeView)
					{
						myTopRow = myRowsCount - myDisplayRows + 1;
						if (myTopRow < 0)
							myTopRow = 0;
					}
					break;
				}
				case	Keys.Up :
				{
					if (myDomeView)
					{
                        myTopRow--;
						// Lets the topmost ask reach the top edge. For example, halfView 5 and 8
						// asks give a limit of -3, and at that value ask 7 is drawn at y=0.
						int lowestRow = (myAsks.Length > halfView) ? halfView - myAsks.Length : 0;
						if (myTopRow < lowestRow)
							myTopRow = lowestRow;
					}
					else
					{
						myTopRow--;
						if (myTopRow < 0)
							myTopRow = 0;
					}
					break;
				}
				case	Keys.Down :
				{
                    if (myDomeView)
					{
                        myTopRow++;
						// Lets the last bid reach the bottom. For example, 8 bids and halfView 5
						// give a limit of 3.
						int topRow = (myBids.Length > halfView) ? myBids.Length - halfView : 0;
						if (myTopRow > topRow)
							myTopRow = topRow;
					}
					else
					{
						myTopRow++;
						if (myTopRow > myRowsCount - myDisplayRows + 1)
							myTopRow = myRowsCount - myDisplayRows + 1;
					}
					break;
				}
				case	Keys.PageUp :
				{
					// Ctrl+PageUp raises CtrlPagePressed(true) and does not scroll. Ctrl+PageDown
					// passes false.
					if (ctrl)
					{
						if (CtrlPagePressed != null)
							CtrlPagePressed(true);
					}
					else if (myDomeView)
					{
                        // Scrolls by the number of whole rows that fit in the height, then clamps
                        // to the same limit as the Up key.
                        myTopRow -= this.Height / myRowHeight;
						int lowestRow = (myAsks.Length > halfView) ? halfView - myAsks.Length : 0;
						if (myTopRow < lowestRow)
							myTopRow = lowestRow;
					}
					else
					{
						myTopRow -= this.Height / myRowHeight;
						if (myTopRow < 0)
							myTopRow = 0;
					}
					break;
				}
				case	Keys.PageDown :
				{
					if (ctrl)
					{
						if (CtrlPagePressed != null)
							CtrlPagePressed(false);
					}
					else if (myDomeView)
					{
						myTopRow += this.Height / myRowHeight;
						int topRow = (myBids.Length > halfView) ? myBids.Length - halfView : 0;
						if (myTopRow > topRow)
							myTopRow = topRow;
					}
					else
					{
						myTopRow += this.Height / myRowHeight;
						if (myTopRow > myRowsCount - myDisplayRows + 1)
							myTopRow = myRowsCount - myDisplayRows + 1;
					}
					break;
				}
				// Escape, Left and Right are marked handled but do nothing.
				case	Keys.Escape :
				{
					break;
				}
				case	Keys.Left :
				{
					break;
				}
				case	Keys.Right :
				{
					break;
				}
				default:
				{
					e.Handled = false;
					break;
				}
			}

			// The scroll bar is updated and the control repainted only when the position actually
			// changed.
			if (myTopRow != oldTopRow)
			{
				CalculateScroller();
				Refresh();
			}
			base.OnKeyDown(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!e.Handled)
			{
				base.OnKeyPress(e);
				// Letters, digits and punctuation are forwarded in upper case to AlNumPressed.
				if ((char.IsLetterOrDigit(e.KeyChar) || char.IsPunctuation(e.KeyChar)) 
					&& AlNumPressed != null)
					AlNumPressed(Char.ToUpper(e.KeyChar));
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			// A second button pressed while one is held clears the tracked button. Neither release
			// then matches, so no context menu appears.
			if (myLastButton != MouseButtons.None)
			{
				myLastButton = MouseButtons.None;
				return;
			}
			myLastButton = e.Button;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == myLastButton)
			{
				if (e.Button == MouseButtons.Right && myPopupMenuItemsDelegate != null)
				{
					// The menu is built fresh on each right-click from the items the delegate
					// returns.
					MenuItem[] items = myPopupMenuItemsDelegate();
					ContextMenu menu = new ContextMenu(items);
					if (menu != null)
						menu.Show(this, new Point(e.X, e.Y));
				}
			}
			myLastButton = MouseButtons.None;
			base.OnMouseUp (e);
		}

		private void OnColumnsChanged(int parentColumn, int fromColumn)
		{
			if (!mySuspendRefresh)
				this.Refresh();
		}

		/// <summary>
		/// Decides whether the parent's scroll bar is needed. In dome view it is needed when either
		/// side is longer than half the view, and in table view when there are more rows than whole
		/// rows fit. It then shows or hides the bar and sets its range from the same limits the key
		/// and wheel handlers use.
		/// </summary>
		private void CalculateScroller()
		{
			bool shouldShowScroller;
			int halfView = (myRowHeight > 0) ? this.Height / 2 / myRowHeight : 0 ;
			int fullView;
			if (myDomeView)
			{
				shouldShowScroller = !myHideScrollBar && Visible
					&& ((halfView < myBids.Length) || (halfView < myAsks.Length));
				// Without a scroller the dome view returns to its centered position.
				if (!shouldShowScroller)
					myTopRow = 0;
			}
			else
			{
				fullView = (myRowHeight > 0) ? this.Height / myRowHeight : 0;
				shouldShowScroller = !myHideScrollBar && Visible && fullView < myRowsCount;
			}
			// If the bar is no longer needed it is hidden and OnScroll removed. If it was not
			// needed before and is not now, nothing changes. Otherwise the range and value are
			// refreshed.
			if (!shouldShowScroller && myShouldShowScroller)
			{
				myParent.ScrollBar.Scroll -= new ScrollEventHandler(OnScroll);
				myShouldShowScroller = shouldShowScroller;
				myParent.ShowScrollBar = false;
			}
			else if (!shouldShowScroller && !myShouldShowScroller)
				return;
			else
			{
				if (shouldShowScroller && !myShouldShowScroller)
					myParent.ScrollBar.Scroll += new ScrollEventHandler(OnScroll);
				VScrollBar sb = myParent.ScrollBar;
				if (myDomeView)
				{
					int minVal = (myAsks.Length > halfView) ? halfView - myAsks.Length : 0;
					int maxVal = (myBids.Length > halfView) ? myBids.Length - halfView : 0;
					sb.Minimum = minVal;
					// A WinForms scroll bar's Value can only reach Maximum - LargeChange + 1, so
					// myDisplayRows - 1 is added for the thumb to reach maxVal.
					sb.Maximum = maxVal + myDisplayRows - 1;
					sb.LargeChange = myDisplayRows;
					if (myTopRow < minVal)
						myTopRow = minVal;
					if (myTopRow > maxVal)
						myTopRow = maxVal;
					sb.Value = myTopRow;
				}
				else
				{
					sb.Minimum = 0;
					// With Maximum equal to the row count, the highest value is rowsCount -
					// displayRows + 1, which matches the table-view clamp elsewhere.
					sb.Maximum = myRowsCount;
					sb.LargeChange = myDisplayRows;
					if (myTopRow > sb.Maximum - myDisplayRows + 1)
						myTopRow = sb.Maximum - myDisplayRows + 1;
					sb.Value = myTopRow;
				}
				myShouldShowScroller = true;
				myParent.ShowScrollBar = true;
			}
		}

		private void OnScroll(object sender, ScrollEventArgs e)
		{
			bool update = false;
			switch (e.Type)
			{
				// Only these types copy the new value. ThumbTrack already follows a drag, so the
				// final thumb position and EndScroll add nothing.
				case ScrollEventType.SmallDecrement :			// Up arrow
				case ScrollEventType.SmallIncrement :			// Down arrow
				case ScrollEventType.LargeDecrement :			// Up bar
				case ScrollEventType.LargeIncrement :			// Down bar
				case ScrollEventType.ThumbTrack :
					if (myTopRow != e.NewValue)
					{
						myTopRow = e.NewValue;
						update = true;
					}
					break;
			}
			if (update && !mySuspendRefresh)
				this.Refresh();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel (e);
			if (e.Delta != 0)
			{
				int oldTopRow = myTopRow;
                
				// One wheel notch is 120 units and moves by the system's scroll-line count. For
				// example, Delta 120 with 3 lines moves up 3 rows, and a Delta below 120 moves
				// nothing.
				myTopRow -= (e.Delta / 120) * SystemInformation.MouseWheelScrollLines;
				if (myDomeView)
				{
					int halfView = (myRowHeight > 0) ? this.Height / 2 / myRowHeight : 0 ;
					int topRow = (myBids.Length > halfView) ? myBids.Length - halfView : 0;
					int lowestRow = (myAsks.Length > halfView) ? halfView - myAsks.Length : 0;
					if (myTopRow < lowestRow)
						myTopRow = lowestRow;
					if (myTopRow > topRow)
						myTopRow = topRow;
					// Snaps a multi-line step that lands one row off center back to 0, so the
					// centered view can be reached. For example, with 3 lines, a top row of 4
					// scrolled up becomes 1, which is then set to 0.
					if ((myTopRow == -1 || myTopRow == 1) && SystemInformation.MouseWheelScrollLines > 1
						&& oldTopRow != 0 && oldTopRow != myTopRow)
						myTopRow = 0;
				}
				else
				{
					if (myTopRow > myRowsCount - myDisplayRows + 1)
						myTopRow = myRowsCount - myDisplayRows + 1;
					if (myTopRow < 0)
						myTopRow = 0;
				}
				if (myTopRow != oldTopRow)
				{
					CalculateScroller();
					if (!mySuspendRefresh)
						this.Refresh();
				}
			}
		}
	}
}
