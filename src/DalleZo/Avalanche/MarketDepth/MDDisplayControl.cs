/*
 * Stacks a level 1 quote header and grid, a depth meter and a level 2 composite inside one
 * control. The constructor builds the children disabled, with a default set of level 1 columns.
 * ApplyProperties later rebuilds those columns and pushes fonts, colors and view flags from a
 * MarketDepthProperties. The Show and DomeView setters store flags that OnLayout reads to place
 * each child. Column and key events from the header and the level 2 composite are raised again
 * through this control's own events. Each data-source setter feeds two children at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.MarketDepth
{
	public class MDDisplayControl : UserControl, DomObjectContainer, DomObject
	{
        private HeaderControl myLevel1QuoteHeader;
		private MDLevel1QuoteGridControl myLevel1QuoteGrid;
		private MDDepthMeterControl myDepthMeter;
		private MDLevel2Control myLevel2Composite;
		
		private System.ComponentModel.Container components = null;

		public MDDisplayControl()
		{
			// The whole client area is filled in OnPaint, so double buffering with
			// AllPaintingInWmPaint keeps resizing from flickering, and ResizeRedraw repaints on
			// every size change.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// Layout is held off while children are added and sized; the ResumeLayout(true) at the
			// end then runs OnLayout once.
			SuspendLayout();

			myLevel1QuoteHeader = new HeaderControl();
			myLevel1QuoteHeader.Size = new Size(Width, myLevel1QuoteHeader.RecommendedHeight);
            // Every child starts disabled, matching myEnabled's initial false; SetEnabled switches
            // all four together.
            myLevel1QuoteHeader.Enabled = false;
			Controls.Add(myLevel1QuoteHeader);
            myLevel1QuoteHeader.MouseDown += new MouseEventHandler(OnAnyMouseDown);
			
			// The grid receives the header instance, so the header must be created before it.
			myLevel1QuoteGrid = new MDLevel1QuoteGridControl(this, myLevel1QuoteHeader);
			myLevel1QuoteGrid.Enabled = false;
			Controls.Add(myLevel1QuoteGrid);
            myLevel1QuoteGrid.MouseDown += new MouseEventHandler(OnAnyMouseDown);

            myDepthMeter = new MDDepthMeterControl(this);
			myDepthMeter.Enabled = false;
			Controls.Add(myDepthMeter);

			myLevel2Composite = new MDLevel2Control(this);
			// Key events from the level 2 composite go through OnL2AlNumPressed and
			// OnL2CtrlPagePressed to this control's OnAlNumPressed and OnCtrlPagePressed events.
			myLevel2Composite.OnAlNumPressed +=new AlNumPressed(OnL2AlNumPressed);
			myLevel2Composite.OnCtrlPagePressed +=new CtrlPagePressed(OnL2CtrlPagePressed);
			myLevel2Composite.SetEnabled(false);
			Controls.Add(myLevel2Composite);

			// Initialize Level 1 Quote Header Fields
			myLevel1QuoteHeader.Items.Add(new HeaderItem("Symbol",		EHorAlign.Left,		10, StandardRecordFields.SYMBOL));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("Change",		EHorAlign.Center,	10, StandardRecordFields.NET_CHANGE));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("%Change",		EHorAlign.Center,	10, StandardRecordFields.PERCENT_CHANGE));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("Bid",			EHorAlign.Center,	10, StandardRecordFields.BID));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("BidSize",		EHorAlign.Center,	10, StandardRecordFields.BID_SIZE));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("Ask",			EHorAlign.Center,	10, StandardRecordFields.ASK));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("AskSize",		EHorAlign.Center,	10, StandardRecordFields.ASK_SIZE));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("High",		EHorAlign.Center,	10, StandardRecordFields.HIGH));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("Low",			EHorAlign.Center,	10, StandardRecordFields.LOW));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("Last",		EHorAlign.Center,	10, StandardRecordFields.LAST));
			myLevel1QuoteHeader.Items.Add(new HeaderItem("VolumeAccum",	EHorAlign.Center,	10, StandardRecordFields.ACC_VOLUME));
			myLevel1QuoteHeader.Items.Add(new HeaderItem(5));

			myLevel1QuoteHeader.ColumnMoved += new ColumnMovedType (OnLevel1QuoteColumnMoved);
			myLevel1QuoteHeader.ColumnsChanged +=new ColumnsChangedType(OnLevel1QuoteColumnsChanged);

			myLevel1QuoteGrid.Size = new Size(Width, myLevel1QuoteGrid.GetRecommendedHeight());

			myLevel2Composite.ColumnMoved += new ColumnMovedType(OnLevel2ColumnMoved);
			myLevel2Composite.ColumnsChanged +=new ColumnsChangedType(OnLevel2ColumnsChanged);

			this.Name = "MDDisplayControl";
			this.Size = new System.Drawing.Size(488, 150);
			this.MouseDown += new MouseEventHandler(OnAnyMouseDown);

            int mmColor = 208;

            // Six pastel tints, four whites and a blue, built from the light channel value above.
            myLevel2Composite.MMColors = new Color[]{	Color.FromArgb(255, 255, mmColor),	
                                                        Color.FromArgb(mmColor, 255, mmColor),	
                                                        Color.FromArgb(255, mmColor, 255),	
                                                        Color.FromArgb(mmColor, 255, 255),	
                                                        Color.FromArgb(255, mmColor, mmColor),
                                                        Color.FromArgb(mmColor, mmColor, mmColor),
                                                        Color.White, Color.White, Color.White, Color.White,
                                                        Color.Blue	
                                                    };

            // The depth meter is given the same colors as the level 2 composite; ApplyProperties
            // later replaces them with props.LevelColors.
            myDepthMeter.MMColors = myLevel2Composite.MMColors;

			ResumeLayout(true);
		}


		/// <summary>
		/// These events stay null until something subscribes, so each handler below checks for null
		/// before raising them.
		/// </summary>
		public event ColumnMovedType Level1QuoteColumnMoved = null;
		public event ColumnsChangedType Level1QuoteColumnsChanged = null;
		public event ColumnMovedType Level2ColumnMoved = null;
		public event ColumnsChangedType Level2ColumnsChanged = null;

		/// <summary>
		/// Only the level 1 header and the level 2 composite are exposed as sub-objects, under the
		/// keys "L1QH" and "L2C".
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("L1QH", myLevel1QuoteHeader);
			collection.Add("L2C", myLevel2Composite);
		}

		public void ApplyProperties(MarketDepthProperties props, bool setL2Fields)
		{
			// Grid refreshing is held off while header items and colors change, then resumed once
			// after all of them are set.
			myLevel1QuoteGrid.SuspendRefresh();
			myLevel1QuoteHeader.Items.Clear();
			double totalWidth = 0.0;
			// L1QFields, L1QVisibilities and L1QWidths are read as parallel lists by index. Only
			// visible fields become header items. For example, fields A, B, C with visibilities
			// true, false, true give two columns, A and C, with widths L1QWidths[0] and
			// L1QWidths[2].
			for (int i = 0; i < props.L1QFields.Count; i++)
			{
				if (props.L1QVisibilities[i])
				{
					DisplayField field = props.L1QFields[i];
					totalWidth += props.L1QWidths[i];
					// DisplayField.RecordField looks the record field up by name on first use when
					// none was given at construction.
					myLevel1QuoteHeader.Items.Add(new HeaderItem(field.DisplayName, MDLevel1QuoteDataSource.GetFieldAlignment(field), 
						props.L1QWidths[i], field.RecordField));
				}
			}

			myLevel1QuoteHeader.Font = props.TextFont;
			myLevel1QuoteGrid.Font = props.TextFont;
			myLevel1QuoteGrid.TextColor = props.L1QTextColor;
			myLevel1QuoteGrid.BackgroundColor = props.L1QBackgroundColor;
			myLevel1QuoteGrid.GridColor = props.GridLinesColor;
			myLevel1QuoteGrid.MovingUpColor = props.L1QMovingUpColor;
			myLevel1QuoteGrid.MovingDownColor = props.L1QMovingDownColor;
			myLevel1QuoteGrid.MovingZeroColor = props.L1QMovingZeroColor;
			myLevel1QuoteGrid.ColorOnChange = props.L1QColorOnChange;
			myLevel1QuoteGrid.FlashOnChange = props.L1QFlashOnChange;
			myLevel1QuoteGrid.NewHLOnChange = props.L1QNewHLOnChange;

			myLevel1QuoteGrid.ResumeRefresh();

			// Column widths are recalculated only after the item list has been rebuilt.
			myLevel1QuoteHeader.RecalcWidths();

			// Each of these setters triggers its own layout pass. The final PerformLayout runs
			// after the level 2 properties and meter colors are in place.
			DomeView = props.DomeView;
			ShowLevel1Quote = props.ShowLevel1Quote;
			ShowMeter = props.ShowMeter;

			myLevel2Composite.ApplyProperties(props, setL2Fields);
			myDepthMeter.MMColors = props.LevelColors;
			PerformLayout();
		}

		/// <summary>
		/// Returns the same header as Level1QuoteHeader; likewise L1QuoteGrid and Level1QuoteGrid
		/// return the same grid.
		/// </summary>
		public HeaderControl L1QuoteHeader { get { return myLevel1QuoteHeader; } }
		public MDLevel1QuoteGridControl L1QuoteGrid {get {return myLevel1QuoteGrid;}}
		public event AlNumPressed OnAlNumPressed = null;
		public event CtrlPagePressed OnCtrlPagePressed = null;

		#region MDDisplayControl Level 1 Members
		/// <summary>
		/// The level 1 source goes to both the quote grid and the level 2 composite.
		/// </summary>
		public void SetLevel1QuoteDataSource(MDLevel1QuoteDataSource ds)
		{
			myLevel1QuoteGrid.DataSource = ds;
			myLevel2Composite.L1DataSource = ds;
		}
		public HeaderControl Level1QuoteHeader {get {return myLevel1QuoteHeader;}}
		public MDLevel1QuoteGridControl Level1QuoteGrid{get {return myLevel1QuoteGrid;}}
		#endregion

		#region MDDisplayControl Level 2 Members
		public HeaderControl L2BidHeader {get {return myLevel2Composite.BidHeader;}}
		public HeaderControl L2AskHeader {get {return myLevel2Composite.AskHeader;}}
		public HeaderControl L2DomeHeader {get {return myLevel2Composite.DomeHeader;}}
		public MDTableControl L2Table {get {return myLevel2Composite.Table;}}
		
		/// <summary>
		/// One level 2 source feeds both the level 2 composite and the depth meter.
		/// </summary>
		public void SetLevel2DataSource(MDLevel2DataSource ds)
		{
			myLevel2Composite.DataSource = ds;
			myDepthMeter.DataSource = ds;
		}
		#endregion

		/// <summary>
		/// OnLayout reads these flags, so they must change only through the properties that also
		/// relayout.
		/// </summary>
		private bool myShowLevel1 = true;
		private bool myShowLevel2 = true;
		private bool myShowMeter  = true;

		public bool ShowMDMain
		{
			get { return myShowLevel2; }
			set 
			{ 
				myShowLevel2 = value;
				myLevel2Composite.Visible = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// Toggles header and grid together inside Suspend/ResumeLayout; ResumeLayout(true)
		/// performs the layout that PerformLayout does in the other setters.
		/// </summary>
		public bool ShowLevel1Quote
		{
			get { return myShowLevel1; }
			set
			{
				myShowLevel1 = value;
				SuspendLayout();
				myLevel1QuoteHeader.Visible = value; 
				myLevel1QuoteGrid.Visible = value;
				ResumeLayout(true); 
			}
		}

		private bool myShowTicker = false;
		public bool ShowTicker
		{
			get { return myShowTicker; }
			set { myShowTicker = value; PerformLayout(); }
		}
		
		public bool ShowMeter
		{
			get {return myShowMeter;}
			set 
			{
				myShowMeter = value;
				myDepthMeter.Visible = value;
				PerformLayout();
			}
		}

		private bool myDomeView = false;
		/// <summary>
		/// The dome flag is pushed to both the composite and the meter, because OnLayout places
		/// them side by side in dome view and stacked otherwise.
		/// </summary>
		public bool DomeView
		{
			get {return myDomeView;}
			set 
			{
				myDomeView = value;
				myLevel2Composite.DomeView = value;
				myDepthMeter.DomeView = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// The same column index is shown or hidden on both the bid and ask headers, keeping the
		/// two sides in step.
		/// </summary>
		public void ShowColumn(int idx, bool show)
		{
			if (show)
			{
				myLevel2Composite.BidHeader.ShowColumn(idx);
				myLevel2Composite.AskHeader.ShowColumn(idx);
			}
			else
			{
				myLevel2Composite.BidHeader.HideColumn(idx);
				myLevel2Composite.AskHeader.HideColumn(idx);
			}
		}

		public void ShowDomeColumn(int idx, bool show)
		{
			if (show)
			{
				myLevel2Composite.DomeHeader.ShowColumn(idx);
			}
			else
			{
				myLevel2Composite.DomeHeader.HideColumn(idx);
			}
		}


		private double myTickerPercentageWidth;
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}

		/// <summary>
		/// Children are placed top to bottom, with curPos tracking the next free y. Example: with
		/// header height 20 and grid height 40, the grid spans 20 to 60, and curPos becomes 64
		/// after a 4 pixel gap.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			// No layout is done while hidden; making the control visible triggers it again.
			if (!Visible)
				return;

			int curPos = 0;
			if (myShowLevel1)
			{
				
				myLevel1QuoteHeader.Height = myLevel1QuoteHeader.RecommendedHeight;
				myLevel1QuoteHeader.Width = ClientSize.Width;
				myLevel1QuoteGrid.Top = myLevel1QuoteHeader.Bottom;
				myLevel1QuoteGrid.Width = myLevel1QuoteHeader.Width;
				myLevel1QuoteGrid.Height = myLevel1QuoteGrid.RecommendedHeight;
				curPos = myLevel1QuoteGrid.Bottom + 4;
			}
			
			if (myShowMeter)
			{
				if (myDomeView)
				{
					// In dome view the meter becomes a vertical strip at the right edge, its width
					// equal to the grid's recommended height. It starts one header height below
					// curPos and fills to the bottom. curPos is not advanced, because the meter
					// sits beside level 2.
					myDepthMeter.Bounds = new Rectangle(Width - myLevel1QuoteGrid.RecommendedHeight - 4, curPos + myLevel1QuoteHeader.RecommendedHeight,
						myLevel1QuoteGrid.RecommendedHeight, Height - curPos - myLevel1QuoteHeader.RecommendedHeight);
				}
				else
				{
					// Otherwise the meter is a full-width horizontal strip. Continuing the
					// example: it spans 64 to 104, and curPos becomes 108.
					myDepthMeter.Bounds = new Rectangle(0, curPos, Width, myLevel1QuoteGrid.RecommendedHeight);
					curPos += myDepthMeter.Height + 4;
				}
			}
			
			if (myShowLevel2)
			{
				if (DomeView)
				{
					// Level 2 is narrowed by the meter width plus 8 to leave room for the meter
					// strip. With Width 488 and grid height 40, it is 440 wide.
					myLevel2Composite.Bounds = new Rectangle(0, curPos + 1, Width - (myShowMeter ? myLevel1QuoteGrid.RecommendedHeight + 8 : 0), 
						Height - curPos - 1);
				}
				else
				{
					// The 1 pixel offset leaves the gap where OnPaint draws its separator line.
					myLevel2Composite.Bounds = new Rectangle(0, curPos + 1, Width, Height - curPos - 1);
					// When the table's scroll bar is showing, the meter is narrowed by the scroll
					// bar width. This cannot accumulate over passes, because the meter's bounds
					// were reset above.
					if (myShowMeter && myLevel2Composite.ScrollBar.Visible)
						myDepthMeter.Width -= SystemInformation.VerticalScrollBarWidth;
				}
			}
			// Repaints so that the separator line follows the new level 2 position.
			Invalidate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The grid is repainted to follow the new column order before the move is passed on.
		/// </summary>
		private void OnLevel1QuoteColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			myLevel1QuoteGrid.Invalidate();
			if (Level1QuoteColumnMoved != null)
				Level1QuoteColumnMoved(parentColumn, fromIndex, toIndex);
		}

		private void OnLevel1QuoteColumnsChanged(int parentColumn, int fromColumn)
		{
			if (Level1QuoteColumnsChanged != null)
				Level1QuoteColumnsChanged(parentColumn, fromColumn);
		}

		private void OnLevel2ColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			if (Level2ColumnMoved != null)
				Level2ColumnMoved(parentColumn, fromIndex, toIndex);
		}

		private void OnLevel2ColumnsChanged(int parentColumn, int fromColumn)
		{
			if (Level2ColumnsChanged != null)
				Level2ColumnsChanged(parentColumn, fromColumn);
		}

        private void OnAnyMouseDown(object sender, MouseEventArgs e)
        {
        }


		private void OnL2AlNumPressed(char key)
		{
			if (OnAlNumPressed != null)
				OnAlNumPressed(key);
		}

		private void OnL2CtrlPagePressed(bool pageUp)
		{
			if (OnCtrlPagePressed != null)
				OnCtrlPagePressed(pageUp);
		}

		/// <summary>
		/// Focus is handed to the level 2 composite so that keystrokes reach it, but only while it
		/// is visible.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			if (myLevel2Composite.Visible)
				myLevel2Composite.Focus();
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Letters, digits and punctuation are uppercased and sent through the same path as
			// level 2 keys, so 'a' is reported as 'A'. Other keys fall through to the base handler
			// unmarked.
			if (char.IsLetterOrDigit(e.KeyChar) || char.IsPunctuation(e.KeyChar))
			{
				e.Handled = true;
				OnL2AlNumPressed(char.ToUpper(e.KeyChar));
			}
			base.OnKeyPress (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Fills the background, then draws a light line one pixel above the level 2 composite,
			// in the gap OnLayout leaves.
			e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
			if (myLevel2Composite.Visible)
				e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, myLevel2Composite.Top - 1, myLevel2Composite.Width-2, myLevel2Composite.Top - 1);
			base.OnPaint (e);
		}

		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
        }

        private bool myEnabled = false;
		/// <summary>
		/// The flag is recorded only for GetEnabled; the children's states are set directly.
		/// </summary>
		public void SetEnabled(bool enabled)
		{
			myLevel1QuoteHeader.Enabled = enabled;
			myLevel1QuoteGrid.Enabled = enabled;
			myLevel2Composite.SetEnabled(enabled);
			myDepthMeter.Enabled = enabled;
			myEnabled = enabled;
		}
		public bool GetEnabled()
		{
			return myEnabled;
		}
	}
}
