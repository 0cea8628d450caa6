/*
 * Draws a one-row grid for a single underlying symbol, with one cell per leaf column of a shared
 * header. It repaints when the data source or the header reports a change. A source is attached
 * through DataSource, which moves the three event subscriptions to it. Source events only
 * invalidate, while header column changes repaint at once unless SuspendRefresh has been called.
 * OnPaint picks a text brush and a background brush for each column group (symbol, last, high,
 * low, the rest) from the color, flash and new high/low settings, then draws field text, suffixes
 * and a status marker. Mouse handlers send symbol links and show a menu built from a supplied
 * delegate, and GetPrintSnapshot turns the same row into print cells.
 */
namespace DalleZo.Avalanche.OptionBoard 
{
    using System;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.ComponentModel;
    using System.Windows.Forms;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.Header;

    /// <summary>
    /// Row height, suffix widths and every brush and pen are cached in fields, so OnPaint only
    /// reads them; each color setter rebuilds its own brush or pen.
    /// </summary>
    public class OBUnderlyerGridControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components = null;

		/// <summary>
		/// Called on each qualifying right-button release, and a new ContextMenu is built from its
		/// result every time.
		/// </summary>
		PopupMenuItemsDelegateType myPopupMenuItemsDelegate;
		/// <summary>
		/// Called with the symbol name on a left press and on a double click; while it is null, no
		/// link is sent.
		/// </summary>
		SendSymbolLinkDelegateType mySendSymbolLinkDelegate;
		/// <summary>
		/// Comes from CalcRowHeight and is recomputed when the font changes; OnPaint uses it as the
		/// cell height, and RecommendedHeight returns it.
		/// </summary>
		int myRowHeight;
		OBUnderlyerDataSource myDataSource;
		OBDisplayControl myParent;
		HeaderControl myHeader;
		/// <summary>
		/// Pixel width kept free at the right edge of LAST cells for the field suffix, measured
		/// from the widest suffix that field can have; myVolumeSuffixWidth does the same for
		/// VOLUME.
		/// </summary>
		int myLastSuffixWidth;
		int myVolumeSuffixWidth;
		/// <summary>
		/// Button of a press that OnMouseUp may still act on; None means no press is pending.
		/// </summary>
		MouseButtons myLastButton;
		/// <summary>
		/// When true, header column changes do not repaint; data source events still invalidate.
		/// </summary>
		bool mySuspendRefresh;

		/// <summary>
		/// Each color field is paired with a pen or brush built from it, and the setters below keep
		/// the two in step.
		/// </summary>
		Pen myGridlinesPen = new Pen(Brushes.Gray);
		Color myGridlinesColor	= Color.Gray;

		Brush myTextBrush = new SolidBrush(System.Drawing.SystemColors.WindowText);
		Color myTextColor		= System.Drawing.SystemColors.WindowText;

		Brush myBackgroundBrush = new SolidBrush(System.Drawing.SystemColors.Window);
		Color myBackgroundColor	= Color.White;

		Brush myMovingUpBrush		= new SolidBrush(Color.Green);
		Color myMovingUpColor		= Color.Green;
		Brush myMovingDownBrush		= new SolidBrush(Color.Red);
		Color myMovingDownColor		= Color.Red;
		Brush myMovingZeroBrush		= new SolidBrush(Color.Blue);
		Color myMovingZeroColor		= Color.Blue;

		/// <summary>
		/// Chooses which cells are colored by net change direction: Symbol, Last or WholeRow.
		/// </summary>
		EColorChange myColorOnChange = EColorChange.WholeRow;
		EColorChange myFlashOnChange = EColorChange.Last;
		/// <summary>
		/// Chooses which cells light up on a new high or low; it starts at the enum's default
		/// value.
		/// </summary>
		EHighLowChange myNewHLOnChange;

		/// <summary>
		/// The styles make the control redraw on resize, paint double buffered and never take
		/// focus; the measurements only need Font, so they run before header and parent are stored.
		/// </summary>
		public OBUnderlyerGridControl(OBDisplayControl parent, HeaderControl header)
        {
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

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
				
			// Removing with a fresh delegate works because delegate equality compares target and
			// method, so the source drops its references to this control.
			if (disposing)
			{
				// inputs
				if (myDataSource != null)
				{
					myDataSource.SymbolNameChanged -= new UnderlyerNameChangedType(OnSymbolNameChanged);
					myDataSource.FieldsChanged -= new UnderlyerFieldsChangedType(OnFieldsChanged);
					myDataSource.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
					myDataSource = null;
				}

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
			// 
			// OBUnderlyerGridControl
			// 
			this.Name = "OBUnderlyerGridControl";
			this.Size = new System.Drawing.Size(448, 120);
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// Write-only; the handlers move from the old source to the new one, and setting null
		/// leaves a plain background on the next paint.
		/// </summary>
		public OBUnderlyerDataSource DataSource
		{
			set
			{
				if (myDataSource != null)
				{
					myDataSource.SymbolNameChanged -= new UnderlyerNameChangedType(OnSymbolNameChanged);
					myDataSource.FieldsChanged -= new UnderlyerFieldsChangedType(OnFieldsChanged);
					myDataSource.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				}

				myDataSource = value;

				if (myDataSource != null)
				{
					myDataSource.SymbolNameChanged += new UnderlyerNameChangedType(OnSymbolNameChanged);
					myDataSource.FieldsChanged += new UnderlyerFieldsChangedType(OnFieldsChanged);
					myDataSource.StatusChangedEvent += new StatusChanged(OnStatusChanged);
				}
				Invalidate();
			}
		}
		
		/// <summary>
		/// Returns the cached height, whereas GetRecommendedHeight measures it again.
		/// </summary>
		public int RecommendedHeight
		{
			get
			{
				return myRowHeight;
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
				// The old pen is disposed before it is replaced, so each color change swaps one
				// GDI object and triggers a repaint.
				myGridlinesPen.Dispose();
				myGridlinesPen = new Pen(myGridlinesColor);
				Invalidate();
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
				Invalidate();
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
				Invalidate();
			}
		}

		public Color MovingUpColor
		{
			get
			{
				return myMovingUpColor;
			}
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
			get
			{
				return myMovingDownColor;
			}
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
			get
			{
				return myMovingZeroColor;
			}
			set
			{
				myMovingZeroColor = value;
				myMovingZeroBrush.Dispose();
				myMovingZeroBrush = new SolidBrush(myMovingZeroColor);
				Invalidate();
			}
		}

		public EColorChange ColorOnChange
		{
			get
			{
				return myColorOnChange;
			}
			set
			{
				myColorOnChange = value;
				Invalidate();
			}
		}

		public EColorChange FlashOnChange
		{
			get
			{
				return myFlashOnChange;
			}
			set
			{
				myFlashOnChange = value;
				Invalidate();
			}
		}

		public EHighLowChange NewHLOnChange
		{
			get
			{
				return myNewHLOnChange;
			}
			set
			{
				myNewHLOnChange = value;
				Invalidate();
			}
		}

		public PopupMenuItemsDelegateType PopupMenuItemsDelegate
		{
			set
			{
				myPopupMenuItemsDelegate = value;
			}
			get
			{
				return myPopupMenuItemsDelegate;
			}
		}

		public SendSymbolLinkDelegateType SendSymbolLinkDelegate
		{
			set
			{
				mySendSymbolLinkDelegate = value;
			}
		}

        public int GetRecommendedHeight()
        {
            return CalcRowHeight();
        }

        /// <summary>
        /// Only OnColumnsChanged checks this flag, and ResumeRefresh does not repaint by itself.
        /// </summary>
        public void SuspendRefresh()
        {
            this.mySuspendRefresh = true;
        }

        public void ResumeRefresh()
        {
            this.mySuspendRefresh = false;
        }

		#endregion
    
		#region Private methods
        /// <summary>
        /// All three measurements depend on Font, so they are recomputed together before the
        /// repaint.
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
		/// The handler removes itself so it runs only once; after DestroyHandle, WinForms creates
		/// the handle again when it is next needed.
		/// </summary>
		private void OnParentHandleCreated(object sender, EventArgs e)
		{
			((Control)sender).HandleCreated -= OnParentHandleCreated;
			if (IsHandleCreated)
				DestroyHandle();
		}

		/// <summary>
		/// Measures one capital letter; the extra 4 pixels hold the 2-pixel inset OnPaint leaves at
		/// top and bottom, e.g. a height of 15.6 becomes 15 + 4 = 19.
		/// </summary>
		int CalcRowHeight()
		{
			Graphics g = CreateGraphics();
            SizeF sf = g.MeasureString("H", Font);
            g.Dispose();

            return (int)sf.Height + 4;
		}

	    /// <summary>
	    /// The measured width is truncated and 1 pixel is added, e.g. 12.7 becomes 13.
	    /// </summary>
	    int CalcLastSuffixWidth()
		{
			Graphics g = this.CreateGraphics();
			SizeF sf = g.MeasureString(SymbolDataSource.GetMaxSuffixForAField(StandardRecordFields.LAST), Font);
			g.Dispose();
			return (int)sf.Width + 1;
		}

	    int CalcVolumeSuffixWidth()
		{
			Graphics g = this.CreateGraphics();
			SizeF sf = g.MeasureString(SymbolDataSource.GetMaxSuffixForAField(StandardRecordFields.VOLUME), Font);
			g.Dispose();
			return (int)sf.Width + 1;
		}

		/// <summary>
		/// Only flashing decides: a flashing cell is filled with the direction color (Down, Up,
		/// otherwise the zero color) and any other cell gets the normal background.
		/// </summary>
		private Brush GetBackgroundBrush(bool active, bool flashing, PriceDirection deltaDir, PriceDirection lastDir)
		{	
			if (flashing)
			{
				if (lastDir == PriceDirection.Down)
					return myMovingDownBrush;
				if (lastDir == PriceDirection.Up)
					return myMovingUpBrush;
				return myMovingZeroBrush;
			}
            else
            {
            	return myBackgroundBrush;
            }
		}

		/// <summary>
		/// Checks run in this order: an idle cell gets normal text, and a flashing cell gets the
		/// background brush so its text shows against the colored fill. An active cell takes its
		/// color from the net change direction, and a zero change falls back to normal text.
		/// </summary>
		private Brush GetTextBrush(bool active, bool flashing, PriceDirection deltaDir, PriceDirection lastDir)
		{	
			if (!active && !flashing)
				return myTextBrush;
			else if (flashing)
				return myBackgroundBrush;
			else if (deltaDir == PriceDirection.Down)
				return myMovingDownBrush;
			else if (deltaDir == PriceDirection.Up)
				return myMovingUpBrush;
            return myTextBrush;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			System.Drawing.Graphics	g = e.Graphics;
            // If the source has not finished initializing, this paint only starts initialization
            // and draws nothing; the source is expected to raise a change event that invalidates
            // the control again. With no data source set, only the background is drawn.
            if (myDataSource == null)
            {
                g.FillRectangle(SystemBrushes.Control, 0, 0, Width, Height);
                return;
            }
            bool bDataSourceInitialized = myDataSource.IsInitialized;
            if (!bDataSourceInitialized)
            {
                myDataSource.Initialize();
                return;
            }
            else
            {
                g.FillRectangle(SystemBrushes.Control, 0, 0, Width, Height);
            }

            // Text that does not fit its cell ends in an ellipsis instead of being cut
            // mid-character.
            StringFormat sFormat = new StringFormat();
            sFormat.Trimming = StringTrimming.EllipsisCharacter;

            HeaderItem[]	colInfo = myHeader.LeafColumns;

			// The net change direction sets the text color of active cells; the flash direction
			// sets the fill of flashing cells.
			PriceDirection netChangeDirection = myDataSource.NetChange;
			PriceDirection lastChangeDirection = myDataSource.LastChange;
			
			// Example: with WholeRow coloring, an active flash and FlashOnChange Last,
			// symbolActive is true and symbolFlashing is false. With no new high or low, the
			// symbol text takes the net change color on a normal background while the LAST cell
			// flashes.
			bool symbolActive = myColorOnChange == EColorChange.Symbol || myColorOnChange == EColorChange.WholeRow;
			bool symbolFlashing = myDataSource.Flashing && (myFlashOnChange == EColorChange.Symbol || myFlashOnChange == EColorChange.WholeRow);
			bool symbolNewHigh = myDataSource.IsNewHigh && myNewHLOnChange == EHighLowChange.WholeRow;
			bool symbolNewLow = myDataSource.IsNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
			bool symbolHLFlash = symbolFlashing || symbolNewHigh || symbolNewLow;
            // A flash from a trade takes the last change direction; otherwise the new high or low
            // direction is used.
            PriceDirection symbolFlashDirection = symbolFlashing ? myDataSource.LastChange : myDataSource.NewHLDirection;
            
			Brush symbolBkgdBrush = GetBackgroundBrush(symbolActive, symbolHLFlash, netChangeDirection, symbolFlashDirection);
			Brush symbolTextBrush = GetTextBrush(symbolActive, symbolHLFlash, netChangeDirection, symbolFlashDirection);
			
			bool lastActive = myColorOnChange == EColorChange.Last || myColorOnChange == EColorChange.WholeRow;
			bool lastFlashing = myDataSource.Flashing && (myFlashOnChange == EColorChange.Last || myFlashOnChange == EColorChange.WholeRow);
			bool lastNewHigh = myDataSource.IsNewHigh && myNewHLOnChange == EHighLowChange.WholeRow;
			bool lastNewLow = myDataSource.IsNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
			bool lastHLFlash = lastFlashing || lastNewHigh || lastNewLow;
            PriceDirection lastFlashDirection = lastFlashing ? myDataSource.LastChange : myDataSource.NewHLDirection;
			
			// LAST passes LastChange directly instead of lastFlashDirection, so a new high or low
			// on this cell is also colored by the last change.
			Brush lastBkgdBrush = GetBackgroundBrush(lastActive, lastHLFlash, netChangeDirection, myDataSource.LastChange);
			Brush lastTextBrush = GetTextBrush(lastActive, lastHLFlash, netChangeDirection, myDataSource.LastChange);

			// HIGH is colored only under WholeRow. A new high lights it under HighLow or WholeRow,
			// and a new low only under WholeRow. Without a flash, a new high is Up and a new low
			// is Down.
			bool higLowActive = myColorOnChange == EColorChange.WholeRow;
			bool highLowFlashing = myDataSource.Flashing && myFlashOnChange == EColorChange.WholeRow;
			bool highHighActive = myDataSource.IsNewHigh && (myNewHLOnChange == EHighLowChange.HighLow || myNewHLOnChange == EHighLowChange.WholeRow);
			bool highLowNewLow = myDataSource.IsNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
       		bool highLowHLFlash = highLowFlashing || highHighActive || highLowNewLow;
            PriceDirection highLowFlashDirection = highLowFlashing ? myDataSource.LastChange : (highHighActive ? PriceDirection.Up : (highLowNewLow ? PriceDirection.Down : PriceDirection.Zero));
			Brush highLowBkgdBrush = GetBackgroundBrush(higLowActive, highLowHLFlash, netChangeDirection, highLowFlashDirection);
			Brush highLowTextBrush = GetTextBrush(higLowActive, highLowHLFlash, netChangeDirection, highLowFlashDirection);
			
			// LOW mirrors HIGH: a new low lights it under HighLow or WholeRow, a new high only
			// under WholeRow, and the new low is checked first for the direction.
			bool lowHighActive = myColorOnChange == EColorChange.WholeRow;
			bool lowHighFlashing = myDataSource.Flashing && myFlashOnChange == EColorChange.WholeRow;
			bool lowHighNewHigh = myDataSource.IsNewHigh && (myNewHLOnChange == EHighLowChange.WholeRow);
			bool lowLowActive = myDataSource.IsNewLow && (myNewHLOnChange == EHighLowChange.HighLow || myNewHLOnChange == EHighLowChange.WholeRow);
			bool lowHLFlash = lowHighFlashing || lowHighNewHigh || lowLowActive;
            PriceDirection lowHighFlashDirection = lowHighFlashing ? myDataSource.LastChange : (lowLowActive ? PriceDirection.Down : (lowHighNewHigh ? PriceDirection.Up : PriceDirection.Zero));
			Brush lowHighBkgdBrush = GetBackgroundBrush(lowHighActive, lowHLFlash, netChangeDirection, lowHighFlashDirection);
			Brush lowHighTextBrush = GetTextBrush(lowHighActive, lowHLFlash, netChangeDirection, lowHighFlashDirection);

			// Brushes for every column not matched below; they apply only under the WholeRow
			// settings and use the last change direction for the fill.
			bool lowLowFlashActive = myColorOnChange == EColorChange.WholeRow;
			bool lowLowFlashFlashing = myDataSource.Flashing && myFlashOnChange == EColorChange.WholeRow;
			bool lowLowFlashHigh = myDataSource.IsNewHigh && myNewHLOnChange == EHighLowChange.WholeRow;
			bool lowLowFlashLow = myDataSource.IsNewLow && myNewHLOnChange == EHighLowChange.WholeRow;
			bool lowLowFlashFlash = lowLowFlashFlashing || lowLowFlashHigh || lowLowFlashLow;
            PriceDirection lowLowFlashFlashDirection = lowLowFlashFlashing ? myDataSource.LastChange : (myDataSource.NewHLDirection);
			Brush lowLowBkgdBrush = GetBackgroundBrush(lowLowFlashActive, lowLowFlashFlash, netChangeDirection, myDataSource.LastChange);
			Brush lowLowTextBrush = GetTextBrush(lowLowFlashActive, lowLowFlashFlash, netChangeDirection, myDataSource.LastChange);

			int locationX = 0, i;
			
			// Columns are laid out left to right, and locationX adds up each header width.
			for (i=0; i<colInfo.Length; i++)
			{
				#region Draw background
				switch (colInfo[i].Alignment)
				{			
					case EHorAlign.Left:
						sFormat.Alignment = StringAlignment.Near;
						break;
					case EHorAlign.Right:
						sFormat.Alignment = StringAlignment.Far;
						break;
					case EHorAlign.Center:
						sFormat.Alignment = StringAlignment.Center;
						break;
					default:
						sFormat.Alignment = StringAlignment.Near;
						break;
				}

				Brush	textBrush = lowLowTextBrush;
				Brush bkgdBrush = lowLowBkgdBrush;
				
				if (colInfo[i].Tag == StandardRecordFields.SYMBOL)
				{
					textBrush = symbolTextBrush;
					bkgdBrush = symbolBkgdBrush;
				}
				else if (colInfo[i].Tag == StandardRecordFields.LAST)
				{			
					textBrush = lastTextBrush;
					bkgdBrush = lastBkgdBrush;
				}
				else if (colInfo[i].Tag == StandardRecordFields.HIGH)
				{			
					textBrush = highLowTextBrush;
					bkgdBrush = highLowBkgdBrush;
				}
				else if (colInfo[i].Tag == StandardRecordFields.LOW)
				{			
					textBrush = lowHighTextBrush;
					bkgdBrush = lowHighBkgdBrush;
				}

				// The whole cell is filled, then the text rectangle is inset by 2 pixels on each
				// side.
				Rectangle	clearBkRect = new Rectangle(locationX, 0, colInfo[i].Width, myRowHeight);

                g.FillRectangle(bkgdBrush, clearBkRect);
				
				Rectangle	rect = new Rectangle(locationX+2, 2, -4+colInfo[i].Width, -4+myRowHeight);
				locationX += colInfo[i].Width;
				#endregion Draw background

				#region Draw data
				if (myDataSource != null)
				{
					Rectangle oldRect = e.ClipRectangle;
					
					// Clipping keeps text and suffix inside the cell; the paint event's clip
					// rectangle is put back once the cell is done.
					g.SetClip(rect);
					Rectangle suffixRect = Rectangle.Empty;

					// The suffix area is cut from the right of the text rectangle; e.g. a cell 80
					// wide gives a rect 76 wide, and with a suffix width of 13 the text gets 63
					// and the suffix gets the last 13.
					if (colInfo[i].Tag == StandardRecordFields.LAST)
					{
						suffixRect = new Rectangle(rect.Right - myLastSuffixWidth, rect.Top, myLastSuffixWidth, rect.Height);
						rect.Width -= myLastSuffixWidth;
					}
					else if (colInfo[i].Tag == StandardRecordFields.VOLUME)
					{
						suffixRect = new Rectangle(rect.Right - myVolumeSuffixWidth, rect.Top, myVolumeSuffixWidth, rect.Height);
						rect.Width -= myVolumeSuffixWidth;
					}

					// Right-aligned text is drawn from the point rect.Right, so it ends where the
					// suffix starts. Suffixes are drawn only in this branch, so left or centered
					// LAST and VOLUME columns show none.
					if (sFormat.Alignment == StringAlignment.Far)
					{
						g.DrawString(myDataSource.GetFieldString((RecordField)colInfo[i].Tag), Font, textBrush, rect.Right, rect.Top, sFormat);
						if (colInfo[i].Tag == StandardRecordFields.LAST || colInfo[i].Tag == StandardRecordFields.VOLUME)
						{
							g.DrawString(myDataSource.GetFieldSuffix((RecordField)colInfo[i].Tag), Font, textBrush, suffixRect);
						}
					}
					else
					{
						g.DrawString(myDataSource.GetFieldString((RecordField)colInfo[i].Tag), Font, textBrush, rect, sFormat);
					}

					// A 3-by-3 pixel marker at the right edge, centered vertically; a status other
					// than Ready, Late or Unavailable shows no marker.
					if (colInfo[i].Tag == StandardRecordFields.SYMBOL && myDataSource.StatusCode != StatusCode.Ready)
					{
						// Show an orange or red marker to indicate status
						Rectangle r = new Rectangle(rect.Right - 4, rect.Top + (rect.Height - 2) / 2, 3, 3);
						if (myDataSource.StatusCode == StatusCode.Late)
						{
							g.FillRectangle(Brushes.Orange, r);
						}
						else if (myDataSource.StatusCode == StatusCode.Unavailable)
						{
							g.FillRectangle(Brushes.Red, r);
						}
					}

					g.SetClip(oldRect);
				}
				#endregion Draw Data
			}
			
			// Gridlines are drawn after all cells so the fills do not cover them: a vertical line
			// on each column's last pixel and a horizontal line along the control's bottom row.
			locationX = 0;
 			#region Draw gridlines
			// Draw column borders
			for (i=0; i<colInfo.Length; i++)
			{
                g.DrawLine(myGridlinesPen, locationX + colInfo[i].Width - 1, 0, locationX + colInfo[i].Width - 1, Height);
                g.DrawLine(myGridlinesPen, locationX, Height - 1, locationX + colInfo[i].Width - 1, Height - 1);
                locationX += colInfo[i].Width;
			}

			#endregion

            base.OnPaint(e);
		}
		#endregion

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// The Alt state is passed as the third argument of the link call.
			bool altKey = (ModifierKeys&Keys.Alt) == Keys.Alt;

			// A link is sent on every left press, whatever the pending-press state below.
			if (e.Button == MouseButtons.Left && mySendSymbolLinkDelegate != null && myDataSource != null)
			{
				mySendSymbolLinkDelegate(myDataSource.SymbolName, false, altKey, false);
			}

			// A press that arrives while another is pending clears the pending one without
			// recording itself, so the next release does nothing.
			if (myLastButton != MouseButtons.None)
			{
				myLastButton = MouseButtons.None;
				return;
			}

			myLastButton = e.Button;	    
		}

		/// <summary>
		/// A double click sends the link with the second argument true and no Alt flag.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);

			if (mySendSymbolLinkDelegate != null && myDataSource != null)
			{
				mySendSymbolLinkDelegate(myDataSource.SymbolName, true, false, false);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// The menu opens only when the release matches the recorded press, and that button
			// must be Right.
			if (e.Button == myLastButton)
			{
				// On MouseUp, show context menu

				if (e.Button == MouseButtons.Right && myPopupMenuItemsDelegate != null)
				{
					ContextMenu theMenu = new ContextMenu(myPopupMenuItemsDelegate());

					if (theMenu != null)
						theMenu.Show(this, new Point(e.X, e.Y));
				}
			}
			myLastButton = MouseButtons.None;

		    base.OnMouseUp(e);
		}

		/// <summary>
		/// Source events only invalidate, so Windows merges several updates into one paint.
		/// </summary>
		private void OnSymbolNameChanged(OBUnderlyerDataSource	source)
		{
			Invalidate();
		}

		private void OnFieldsChanged(OBUnderlyerDataSource	source)
		{
			Invalidate();
		}

        private void OnStatusChanged(StatusSource source)
        {
            Invalidate();
        }

		/// <summary>
		/// Refresh paints at once instead of queuing the paint like Invalidate; both arguments are
		/// ignored.
		/// </summary>
		void OnColumnsChanged(int parentColumn, int fromColumn)
		{
			if (!mySuspendRefresh)
				Refresh();
		}

		/// <summary>
		/// Print colors ignore flashing and new high or low; only the color setting and the net
		/// change count.
		/// </summary>
		EPrintColor GetPrintColor(bool active, PriceDirection deltaDir)
		{
			if (!active)
				return EPrintColor.Normal;
			else if (deltaDir == PriceDirection.Down)
				return EPrintColor.Down;
			else if (deltaDir == PriceDirection.Up)
				return EPrintColor.Up;
			return EPrintColor.Zero;
		}

		/// <summary>
		/// A hidden control yields an empty array; otherwise there is one cell per leaf column in
		/// header order, holding field text without suffixes. Columns other than SYMBOL and LAST
		/// use the WholeRow-only color.
		/// </summary>
		public PrintCell[] GetPrintSnapshot()
		{
			if (!Visible)
				return new PrintCell[0];

			HeaderItem[]	colInfo = myHeader.LeafColumns;

			PrintCell[]		headers = new PrintCell[colInfo.Length];

			for (int i=0; i<colInfo.Length; i++)
			{
				string		text = myDataSource.GetFieldString((RecordField)colInfo[i].Tag);

				EPrintColor symbolPrintColor = GetPrintColor(
					myColorOnChange == EColorChange.Symbol || myColorOnChange == EColorChange.WholeRow,
                    myDataSource.NetChange);

				EPrintColor lastPrintColor = GetPrintColor(
					myColorOnChange == EColorChange.Last || myColorOnChange == EColorChange.WholeRow,
					myDataSource.NetChange);

				EPrintColor highLowPrintColor = GetPrintColor(myColorOnChange == EColorChange.WholeRow,
					myDataSource.NetChange);

				EPrintColor printColor = highLowPrintColor;
				
				if (colInfo[i].Tag == StandardRecordFields.SYMBOL)
					printColor = symbolPrintColor;
				else if (colInfo[i].Tag == StandardRecordFields.LAST)
					printColor = lastPrintColor;

				// Every cell is built with the second argument false.
				headers[i] = new PrintCell(text, false, printColor);


			}
			return headers;
		}


	}
}
