/*
 * Draws a one-row quote strip: each leaf column of the header becomes a cell that shows one field
 * of the level 1 data source. Each cell's fill and text brushes are worked out on every paint from
 * the colour-on-change, flash-on-change and new high/low settings, together with the source's net
 * change, last change and high/low flags. The Symbol, Last, High and Low columns get their own
 * brushes, and every other column shares one row brush. Data source events invalidate the control,
 * while header column changes force an immediate refresh unless refresh is suspended. The same
 * rules, reduced to net change only, feed a print snapshot.
 */
namespace DalleZo.Avalanche.MarketDepth {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DalleZo.Avalanche.Header;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.ExpressionFunctions;
	
	public class MDLevel1QuoteGridControl : System.Windows.Forms.UserControl {
		private System.ComponentModel.Container components = null;
		private Color myGridlinesColor = Color.Gray;
		private Pen myGridlinesPen = new Pen(Brushes.Gray);
		private bool myShowGridlines = true;
		private Color myTextColor = SystemColors.WindowText;
		private Brush myTextBrush = new SolidBrush(SystemColors.WindowText);
		private Color myBackgroundColor = Color.White;
		private Brush myBackgroundBrush = new SolidBrush(SystemColors.Window);
		private Color myMovingUpColor = Color.Green;
		private Brush myMovingUpBrush = new SolidBrush(Color.Green);
		private Color myMovingDownColor = Color.Red;
		private Brush myMovingDownBrush = new SolidBrush(Color.Red);
		private Color myMovingZeroColor = Color.Blue;
		private Brush myMovingZeroBrush = new SolidBrush(Color.Blue);
		/// <summary>
		/// These three settings decide which cells take part in direction colouring, flashing and
		/// new high/low marking; OnPaint reads them for each cell group.
		/// </summary>
		private EColorChange myColorOnChange = EColorChange.WholeRow;
		private EColorChange myFlashOnChange = EColorChange.Last;
		private EHighLowChange myNewHLOnChange;
		/// <summary>
		/// Cached row height; the constructor and OnFontChanged recompute it from the current font.
		/// </summary>
		private int myRowHeight;
		private MDLevel1QuoteDataSource myDataSource;
		private MDDisplayControl myParent;
		private PopupMenuItemsDelegateType myPopupMenuItemsDelegate;
		private HeaderControl myHeader;
		/// <summary>
		/// Pixel widths kept free on the right of the Last and Volume cells so their suffix text
		/// has a fixed slot.
		/// </summary>
		private int myLastSuffixWidth;
		private int myVolumeSuffixWidth;
		/// <summary>
		/// Button seen on the last mouse-down, used to pair a press with its release; None means no
		/// press is pending.
		/// </summary>
		private MouseButtons myLastButton = MouseButtons.None;
		/// <summary>
		/// Read only by OnColumnsChanged; data source events still invalidate while this is set.
		/// </summary>
		private bool mySuspendRefresh = false;

		/// <summary>
		/// Control styles are set first and measurements are taken after InitializeComponent, so
		/// the control's font is in place when they are measured. The header must not be null,
		/// because its ColumnsChanged event is hooked here and unhooked in Dispose.
		/// </summary>
		public MDLevel1QuoteGridControl(MDDisplayControl parent, HeaderControl header) {
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, false);
			
			InitializeComponent();
			myRowHeight = CalcRowHeight();
			myLastSuffixWidth = CalcLastSuffixWidth();
			myVolumeSuffixWidth = CalcVolumeSuffixWidth();
			myHeader = header;
			myParent = parent;

			myHeader.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);
		}
		
		protected override void Dispose( bool disposing )  {
			if (disposing) {GC.SuppressFinalize(this);}

			// Unhooking both the data source and the header events stops them from calling back
			// into a disposed control.
			if( disposing ) {
				if (myDataSource != null) {
					myDataSource.SymbolNameChanged -= new Level1QuoteNameChangedType(OnSymbolNameChanged);
					myDataSource.FieldsChanged -= new Level1QuoteFieldsChangedType(OnFieldsChanged);
					myDataSource.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
					myDataSource = null;
				}
				myHeader.ColumnsChanged -= new ColumnsChangedType(OnColumnsChanged);
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.Name = "MDLevel1QuoteGridControl";
			this.Size = new System.Drawing.Size(448, 120);
		}
		#endregion

		#region Public Members
		/// <summary>
		/// The setter detaches the handlers from the old source before it attaches them to the new
		/// one, so one source never fires twice into this control. Null is accepted, and OnPaint
		/// then draws only the background fill.
		/// </summary>
		public MDLevel1QuoteDataSource DataSource {
			set {
				if (myDataSource != null) {
					myDataSource.SymbolNameChanged -= new Level1QuoteNameChangedType(OnSymbolNameChanged);
					myDataSource.FieldsChanged -= new Level1QuoteFieldsChangedType(OnFieldsChanged);
					myDataSource.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				}

				myDataSource = value;

				if (myDataSource!=null) {
					myDataSource.SymbolNameChanged += new Level1QuoteNameChangedType(OnSymbolNameChanged);
					myDataSource.FieldsChanged += new Level1QuoteFieldsChangedType(OnFieldsChanged);
					myDataSource.StatusChangedEvent += new StatusChanged(OnStatusChanged);
				}

				Invalidate();
			}
		}		

		/// <summary>
		/// Returns the height cached at construction or at the last font change, while
		/// GetRecommendedHeight measures again on every call.
		/// </summary>
		public int RecommendedHeight {
			get { return myRowHeight; }
		}

		/// <summary>
		/// Each colour property follows the same pattern: it stores the colour, disposes the old
		/// GDI pen or brush, creates a new one and invalidates so the next paint uses it.
		/// </summary>
		public Color GridColor {
			get { return myGridlinesColor;}
			set {
				myGridlinesColor = value;
				myGridlinesPen.Dispose();
				myGridlinesPen = new Pen(myGridlinesColor);

				Invalidate();
			}
		}

		public bool ShowGridlines {
			get {return myShowGridlines;}
			set {
				myShowGridlines = value;
				Invalidate();
			}
		}
		
		public Color TextColor {
			get { return myTextColor;}
			set {
				myTextColor = value;
				myTextBrush.Dispose();
				myTextBrush = new SolidBrush(myTextColor);

				Invalidate();
			}
		}

		public Color BackgroundColor {
			get {return myBackgroundColor;}
			set {
				myBackgroundColor = value;
				myBackgroundBrush.Dispose();
				myBackgroundBrush = new SolidBrush(myBackgroundColor);
				
				Invalidate();
			}
		}

		public Color MovingUpColor {
			get { return myMovingUpColor;}
			set {
				myMovingUpColor = value;
				myMovingUpBrush.Dispose();
				myMovingUpBrush = new SolidBrush(myMovingUpColor);

				Invalidate();
			}
		}
		
		public Color MovingDownColor {
			get { return myMovingDownColor;}
			set {
				myMovingDownColor = value;
				myMovingDownBrush.Dispose();
				myMovingDownBrush = new SolidBrush(myMovingDownColor);
				
				Invalidate();
			}
		}

		public Color MovingZeroColor {
			get { return myMovingZeroColor;}
			set {
				myMovingZeroColor = value;
				myMovingZeroBrush.Dispose();
				myMovingZeroBrush = new SolidBrush(myMovingZeroColor);
				
				Invalidate();
			}
		}

		public EColorChange ColorOnChange {
			get {return myColorOnChange;}
			set {
				myColorOnChange = value;
				Invalidate();
			}
		}
		
		public EColorChange FlashOnChange {
			get {return myFlashOnChange;}
			set {
				myFlashOnChange = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Values used by OnPaint: WholeRow marks every cell on a new high or low, and HighLow
		/// marks only the matching High or Low cell.
		/// </summary>
		public EHighLowChange NewHLOnChange {
			get {return myNewHLOnChange;}
			set {
				myNewHLOnChange = value;
				Invalidate();
			}
		}
		
		public PopupMenuItemsDelegateType PopupMenuItemsDelegate {
			get {return myPopupMenuItemsDelegate;}
			set {myPopupMenuItemsDelegate = value;}
		}
		#endregion

		#region Overriden Members
		public int GetRecommendedHeight() {
			return CalcRowHeight();
		}

		/// <summary>
		/// SuspendRefresh and ResumeRefresh only gate the header-driven Refresh; ResumeRefresh does
		/// not repaint by itself.
		/// </summary>
		public void SuspendRefresh() {
			mySuspendRefresh = true;
		}

		public void ResumeRefresh() {
			mySuspendRefresh = false;
		}

		/// <summary>
		/// Row height and suffix widths all depend on the font, so they are measured again before
		/// the invalidate.
		/// </summary>
		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged (e);
			myRowHeight = CalcRowHeight();
			myLastSuffixWidth = CalcLastSuffixWidth();
			myVolumeSuffixWidth = CalcVolumeSuffixWidth();

			Invalidate();
		}
		
		/// <summary>
		/// Measures the letter H and adds 4 pixels of padding; a measured height of 13.6 truncates
		/// to 13 and gives 17.
		/// </summary>
		private int CalcRowHeight() {
			Graphics g = CreateGraphics();
			SizeF size = g.MeasureString("H", Font);
			g.Dispose();
			return (int) size.Height + 4;
		}

		/// <summary>
		/// Width of the widest suffix the Last field can carry, truncated, plus one pixel; the
		/// Volume version below works the same way.
		/// </summary>
		private int CalcLastSuffixWidth() {
			Graphics g = CreateGraphics();
			SizeF size = g.MeasureString(SymbolDataSource.GetMaxSuffixForAField(StandardRecordFields.LAST),Font);
			g.Dispose();
			return (int) size.Width + 1;
		}

		private int CalcVolumeSuffixWidth() {
			Graphics g = CreateGraphics();
			SizeF size = g.MeasureString(SymbolDataSource.GetMaxSuffixForAField(StandardRecordFields.VOLUME),Font);
			g.Dispose();
			return (int) size.Width + 1;
		}
		
		/// <summary>
		/// A cell that is not flashing keeps the normal background. A flashing cell is filled with
		/// the up, down or zero colour according to lastDir, where any direction other than Up or
		/// Down uses the zero brush.
		/// </summary>
		private Brush GetBackgroundBrush(bool active, bool flashing,PriceDirection deltaDir, PriceDirection lastDir) {
			if(!flashing)
				return myBackgroundBrush;

			if(lastDir==PriceDirection.Down) 
				return myMovingDownBrush;

			if (lastDir == PriceDirection.Up)
				return myMovingUpBrush;

			return myMovingZeroBrush;
		}

		/// <summary>
		/// Text on a flashing cell is painted with the background brush, so it stands out against
		/// the coloured fill. An active cell that is not flashing uses the up or down colour from
		/// deltaDir, and a zero delta falls back to the normal text brush.
		/// </summary>
		private Brush GetTextBrush(bool active, bool flashing,PriceDirection deltaDir, PriceDirection lastDir) {
			if (!active && !flashing)
				return myTextBrush;

			if (flashing)
				return myBackgroundBrush;

			if (deltaDir == PriceDirection.Down)
				return myMovingDownBrush;

			if (deltaDir == PriceDirection.Up)
				return myMovingUpBrush;

			return myTextBrush;
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			
			// The whole client area is filled with the system control colour first, so any space
			// right of the last column shows that colour.
			g.FillRectangle(SystemBrushes.Control,0,0,Width,Height);

			if (myDataSource == null) {
				base.OnPaint(e);
				return;
			}

			StringFormat format = new StringFormat();
			format.Trimming=StringTrimming.EllipsisCharacter;
			HeaderItem[] items = myHeader.LeafColumns;

			// The net change drives the text colour of active cells; the last change drives the
			// fill of flashing cells.
			PriceDirection dir=myDataSource.NetChange;
			PriceDirection ldir=myDataSource.LastChange;

			bool active;
			bool flashing;
			bool newHL;
			bool newHigh;
			bool newLow;
			PriceDirection hldir;
			
			// Symbol cell brushes: direction colouring applies for Symbol or WholeRow, and
			// flashing applies when the source is flashing and FlashOnChange is Symbol or
			// WholeRow. A new high or low counts only under WholeRow.
			active = (
						myColorOnChange == EColorChange.Symbol ||
						myColorOnChange == EColorChange.WholeRow);
			flashing = (
						myDataSource.Flashing && 
						(myFlashOnChange==EColorChange.Symbol ||
						myFlashOnChange==EColorChange.WholeRow));
			newHL = (
						myDataSource.IsNewHigh && 
						myNewHLOnChange == EHighLowChange.WholeRow) ||
						(myDataSource.IsNewLow &&
						myNewHLOnChange == EHighLowChange.WholeRow);
			// While flashing, the fill follows the last change; otherwise it follows the source's
			// new high/low direction.
			hldir = flashing ? ldir : myDataSource.NewHLDirection;
			Brush bkgBrush = GetBackgroundBrush(active,flashing || newHL,dir,hldir);
			Brush txtBrush = GetTextBrush(active,flashing || newHL,dir,hldir);

			// Last cell brushes use the same tests with Last in place of Symbol; the fill
			// direction always comes from LastChange.
			active = (
						myColorOnChange == EColorChange.Last ||
						myColorOnChange == EColorChange.WholeRow);
			flashing = (
						myDataSource.Flashing &&
						(myFlashOnChange == EColorChange.Last ||
						myFlashOnChange == EColorChange.WholeRow));
			newHL = (
						myDataSource.IsNewHigh && 
						myNewHLOnChange == EHighLowChange.WholeRow) ||
						(myDataSource.IsNewLow &&
						myNewHLOnChange == EHighLowChange.WholeRow);
			hldir = flashing ? ldir : myDataSource.NewHLDirection;
			Brush lastBkgBrush = GetBackgroundBrush(active, flashing || newHL, dir, myDataSource.LastChange);
			Brush lastTxtBrush = GetTextBrush(active, flashing || newHL, dir, myDataSource.LastChange);

			// High cell brushes: a new high marks this cell under HighLow or WholeRow, but a new
			// low marks it only under WholeRow. For example, with HighLow, IsNewHigh true and no
			// flashing, hldir becomes Up, so the cell is filled with the up brush and its text
			// uses the background brush.
			active = (
						myColorOnChange == EColorChange.WholeRow);
			flashing = (
						myDataSource.Flashing &&
						myFlashOnChange == EColorChange.WholeRow);
			newHigh = myDataSource.IsNewHigh && 
						(myNewHLOnChange == EHighLowChange.HighLow ||
						myNewHLOnChange == EHighLowChange.WholeRow);
			newLow = myDataSource.IsNewLow &&
						myNewHLOnChange == EHighLowChange.WholeRow;
			newHL = newHigh || newLow;
			hldir = flashing ? ldir : (newHigh ? PriceDirection.Up : (newLow ? PriceDirection.Down : PriceDirection.Zero));
			Brush hiBkgBrush = GetBackgroundBrush(active, flashing || newHL, dir, hldir);
			Brush hiTxtBrush = GetTextBrush(active, flashing || newHL, dir, hldir);
			// Low cell brushes mirror the High case: a new low marks it under HighLow or WholeRow,
			// and a new low takes precedence over a new high when choosing the direction.
			active = (
						myColorOnChange == EColorChange.WholeRow);
			flashing = (
						myDataSource.Flashing &&
						myFlashOnChange == EColorChange.WholeRow);
			newHigh = myDataSource.IsNewHigh && 
						myNewHLOnChange == EHighLowChange.WholeRow;
			newLow = myDataSource.IsNewLow &&
						(myNewHLOnChange == EHighLowChange.HighLow ||
						myNewHLOnChange == EHighLowChange.WholeRow);
			newHL = newHigh || newLow;
			hldir = flashing ? ldir : (newLow ? PriceDirection.Down : (newHigh ? PriceDirection.Up : PriceDirection.Zero));
			Brush loBkgBrush = GetBackgroundBrush(active, flashing || newHL, dir, hldir);
			Brush loTxtBrush = GetTextBrush(active, flashing || newHL, dir, hldir);

			// Brushes shared by every column that is not Symbol, Last or High/Low; these columns
			// take part only under WholeRow.
			active = (
						myColorOnChange == EColorChange.WholeRow);
			flashing = (
						myDataSource.Flashing &&
						myFlashOnChange == EColorChange.WholeRow);
			newHL = (
						myDataSource.IsNewHigh && 
						myNewHLOnChange == EHighLowChange.WholeRow) ||
						(myDataSource.IsNewLow &&
						myNewHLOnChange == EHighLowChange.WholeRow);
			hldir = flashing ? ldir : myDataSource.NewHLDirection;
			Brush rowBkgBrush = GetBackgroundBrush(active, flashing || newHL, dir, myDataSource.LastChange);
			Brush rowTxtBrush = GetTextBrush(active, flashing || newHL, dir, myDataSource.LastChange);

			// Columns are laid out left to right, and left accumulates each leaf column's width.
			int left = 0;
			for (int j = 0;j < items.Length;j++)
			{
				switch(items[j].Alignment)
				{
					case EHorAlign.Left:
						format.Alignment = StringAlignment.Near;
						break;
					case EHorAlign.Right:
						format.Alignment = StringAlignment.Far;
						break;
					case EHorAlign.Center:
						format.Alignment = StringAlignment.Center;
						break;
					default://Default to Near
						format.Alignment = StringAlignment.Near;
						break;
				}

				Brush txtBrush1 = rowTxtBrush;
				Brush bkgBrush1 = rowBkgBrush;

				// Tags are compared by reference with the standard field objects to pick the brush
				// pair for the column.
				if (items[j].Tag == (object) StandardRecordFields.SYMBOL)
				{
					txtBrush1 = txtBrush;
					bkgBrush1 = bkgBrush;
				}
				else if (items[j].Tag == (object) StandardRecordFields.LAST)
				{
					txtBrush1 = lastTxtBrush;
					bkgBrush1 = lastBkgBrush;
				}
				else if (items[j].Tag == (object) StandardRecordFields.HIGH)
				{
					txtBrush1 = hiTxtBrush;
					bkgBrush1 = hiBkgBrush;
				}
				else if (items[j].Tag == (object) StandardRecordFields.LOW)
				{
					txtBrush1 = loTxtBrush;
					bkgBrush1 = loBkgBrush;
				}

				// The fill covers the whole cell, and the text rectangle is inset 2 pixels on
				// every side.
				Rectangle bkgrect = new Rectangle(left,0,items[j].Width,myRowHeight);
				g.FillRectangle(bkgBrush1,bkgrect);

				Rectangle rect = new Rectangle(left+2,2,items[j].Width-4,myRowHeight-4);
				left += items[j].Width;

				if (myDataSource != null) {
					// Clipping to the text rectangle keeps long values inside their cell; the
					// previous clip is restored after the cell is drawn.
					Rectangle oldClip = e.ClipRectangle;
					g.SetClip(rect);

					Rectangle suffixRect = Rectangle.Empty;
					// For Last and Volume the suffix slot is cut from the right of the text
					// rectangle. For example, an 80-pixel column gives a 76-pixel text area, and a
					// 10-pixel suffix leaves 66 pixels for the value.
					if (items[j].Tag == (object) StandardRecordFields.LAST)
					{
						suffixRect = new Rectangle(rect.Right-myLastSuffixWidth,rect.Top,myLastSuffixWidth,rect.Height);
						rect.Width-=myLastSuffixWidth;
					}
					else if (items[j].Tag == (object) StandardRecordFields.VOLUME)
					{
						suffixRect = new Rectangle(rect.Right-myVolumeSuffixWidth,rect.Top,myVolumeSuffixWidth,rect.Height);
						rect.Width-=myVolumeSuffixWidth;
					}

					// Right-aligned text is drawn at a point on the right edge with Far alignment,
					// so the value ends where the suffix slot begins and the suffix goes into that
					// slot.
					if (format.Alignment == StringAlignment.Far) {
						g.DrawString(myDataSource.GetFieldString((RecordField) items[j].Tag),Font,txtBrush1,rect.Right,rect.Top,format);
						if (items[j].Tag == (object) StandardRecordFields.LAST ||
							items[j].Tag == (object) StandardRecordFields.VOLUME)
						{
							g.DrawString(myDataSource.GetFieldSuffix((RecordField) items[j].Tag),Font, txtBrush1,suffixRect);
						}
					}
					else {
						g.DrawString(myDataSource.GetFieldString((RecordField) items[j].Tag),Font,txtBrush1,rect,format);
					}

					// A 3 by 3 marker near the right of the symbol cell shows the feed status:
					// orange for Delayed and red for NoFeed, while any other non-normal code draws
					// nothing.
					if (items[j].Tag == (object) StandardRecordFields.SYMBOL &&
						myDataSource.StatusCode != StatusCode.Normal) {
						Rectangle circleRect = new Rectangle(rect.Right-4,rect.Top + (rect.Height-2)/2,3,3);
						if (myDataSource.StatusCode == StatusCode.Delayed) {
							g.FillRectangle(Brushes.Orange,circleRect);
						} else if (myDataSource.StatusCode == StatusCode.NoFeed) {
							g.FillRectangle(Brushes.Red,circleRect);
						}
					}

					g.SetClip(oldClip);
				}
			}

			// Gridlines are drawn after all cells so they sit on top: one vertical line at each
			// column's right edge and one horizontal line along the bottom.
			left = 0;
			if (myShowGridlines)
			for (int j = 0;j < items.Length;j++)
			{
				g.DrawLine(myGridlinesPen,left+items[j].Width-1,0,left+items[j].Width-1,Height);
				g.DrawLine(myGridlinesPen,left,Height-1,left+items[j].Width-1,Height-1);

				left += items[j].Width;
			}
			
			base.OnPaint(e);
		}

		/// <summary>
		/// The first press records its button. A second press while one is pending clears the
		/// record, so pressing two buttons together cannot open the menu.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown (e);

			if (myLastButton != MouseButtons.None) {
				myLastButton = MouseButtons.None;
				return;
			}

			myLastButton = e.Button;
		}

		/// <summary>
		/// The menu opens only when a right-button press is released by the right button and a
		/// delegate is set; the delegate supplies fresh items each time.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			if (e.Button == myLastButton && e.Button == MouseButtons.Right &&
				myPopupMenuItemsDelegate != null
				) {
				ContextMenu menu = new ContextMenu(myPopupMenuItemsDelegate());
				if (menu != null) {
					menu.Show(this,new Point(e.X,e.Y));
				}
			}
			
			myLastButton = MouseButtons.None;
			base.OnMouseUp (e);
		}
		#endregion

		#region Private Helper Members
		/// <summary>
		/// Data source changes only invalidate, so several updates can merge into one paint.
		/// </summary>
		private void OnSymbolNameChanged(MDLevel1QuoteDataSource source) {
			Invalidate();
		}

		private void OnFieldsChanged(MDLevel1QuoteDataSource source) {
			Invalidate();
		}
		
		private void OnStatusChanged(StatusSource source) {
			Invalidate();
		}

		/// <summary>
		/// Column changes repaint at once with Refresh, unless SuspendRefresh is in effect.
		/// </summary>
		private void OnColumnsChanged(int parentColumn, int fromColumn){
			if (!mySuspendRefresh) {
				Refresh();
			}
		}

		/// <summary>
		/// The print counterpart of GetTextBrush: an inactive cell prints normal, and an active
		/// cell prints in the colour of its net change direction.
		/// </summary>
		private EPrintColor GetPrintColor(bool active, PriceDirection deltaDir) {
			if (!active)
				return EPrintColor.Normal;

			if (deltaDir == PriceDirection.Down)
				return EPrintColor.Down;

			if (deltaDir == PriceDirection.Up)
				return EPrintColor.Up;

			return EPrintColor.Zero;
		}

		#endregion

		#region Printing
		/// <summary>
		/// A hidden control or one with no data source gives an empty snapshot; otherwise one cell
		/// per leaf column, coloured by net change only, with no flashing or high/low marks.
		/// </summary>
		public PrintCell[] GetPrintSnapshot() {
			if (!Visible || myDataSource == null) {
				return new PrintCell[0];
			}

			HeaderItem[] items = myHeader.LeafColumns;
			PrintCell[] cells = new PrintCell[items.Length];

			for (int j = 0;j < items.Length;j++) {
				string text = myDataSource.GetFieldString((RecordField) items[j].Tag);

				// The three colours follow the same Symbol, Last and WholeRow rules as painting,
				// but always use NetChange.
				EPrintColor symbolColor = GetPrintColor((myColorOnChange == EColorChange.Symbol || myColorOnChange == EColorChange.WholeRow),myDataSource.NetChange);
				EPrintColor lastColor =  GetPrintColor((myColorOnChange == EColorChange.Last || myColorOnChange == EColorChange.WholeRow),myDataSource.NetChange);
				EPrintColor otherColor = GetPrintColor((myColorOnChange == EColorChange.WholeRow),myDataSource.NetChange);
				EPrintColor cellColor = otherColor;
				
				// Only Symbol and Last get their own colour, so High, Low and every other column
				// print with the row colour.
				if (items[j].Tag == (object) StandardRecordFields.SYMBOL) {
					cellColor = symbolColor;
				} else if (items[j].Tag == (object) StandardRecordFields.LAST) {
					cellColor = lastColor;
				} 

				cells[j] = new PrintCell(text,cellColor);
			}

			return cells;
		}
		#endregion
	}
}
