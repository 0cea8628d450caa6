using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.Header;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.MarketDepth
{
	/// <summary>
	/// The level 2 part of a market depth page: the bid and ask headers (side by side) or the dome
	/// header above the level 2 table, and the table's vertical scroll bar on the right. It feeds
	/// the table with the rows of its level 2 data source and passes header and key events up.
	/// </summary>
	public class MDLevel2Control : UserControl, DomObjectContainer, DomObject
	{
		private MDDisplayControl myParent;
		private HeaderControl myBidHeader;
		private HeaderControl myAskHeader;
		private HeaderControl myDomeHeader;
		private MDTableControl myTable;
		private VScrollBar myScrollBar;
		private MDLevel2DataSource myDataSource;
		private bool myDomeView;
		private bool myShowScrollBar;
		private bool myEnabled = true;

		public event AlNumPressed OnAlNumPressed = null;
		public event CtrlPagePressed OnCtrlPagePressed = null;
		/// <summary>
		/// Raised for the header of the active layout only: the bid header side by side (the ask
		/// header follows it), the dome header in dome view.
		/// </summary>
		public event ColumnMovedType ColumnMoved = null;
		public event ColumnsChangedType ColumnsChanged = null;

		public MDLevel2Control(MDDisplayControl parent)
		{
			myParent = parent;
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			SuspendLayout();
			myBidHeader = new HeaderControl();
			myAskHeader = new HeaderControl();
			myDomeHeader = new HeaderControl();
			myTable = new MDTableControl(this, myBidHeader, myAskHeader, myDomeHeader);
			myScrollBar = new VScrollBar();
			myScrollBar.Visible = false;

			Controls.Add(myBidHeader);
			Controls.Add(myAskHeader);
			Controls.Add(myDomeHeader);
			Controls.Add(myTable);
			Controls.Add(myScrollBar);

			myBidHeader.ColumnMoved += new ColumnMovedType(OnSideHeaderColumnMoved);
			myBidHeader.ColumnsChanged += new ColumnsChangedType(OnSideHeaderColumnsChanged);
			myAskHeader.ColumnMoved += new ColumnMovedType(OnSideHeaderColumnMoved);
			myAskHeader.ColumnsChanged += new ColumnsChangedType(OnSideHeaderColumnsChanged);
			myDomeHeader.ColumnMoved += new ColumnMovedType(OnDomeHeaderColumnMoved);
			myDomeHeader.ColumnsChanged += new ColumnsChangedType(OnDomeHeaderColumnsChanged);

			myTable.AlNumPressed = new AlNumPressed(OnTableAlNumPressed);
			myTable.CtrlPagePressed = new CtrlPagePressed(OnTableCtrlPagePressed);
			myTable.KeyPress += new KeyPressEventHandler(OnTableKeyPress);

			MarketDepthProperties defaults = MarketDepthProperties.CreateDefault();
			SetHeaderFields(myBidHeader, defaults.L2SFields, defaults.L2SWidths, defaults.L2SVisibilities);
			SetHeaderFields(myAskHeader, defaults.L2SFields, defaults.L2SWidths, defaults.L2SVisibilities);
			SetHeaderFields(myDomeHeader, defaults.L2DFields, defaults.L2DWidths, defaults.L2DVisibilities);
			ShowLayoutHeaders();
			ResumeLayout(false);
		}

		#region Parts
		public HeaderControl BidHeader { get { return myBidHeader; } }
		public HeaderControl AskHeader { get { return myAskHeader; } }
		public HeaderControl DomeHeader { get { return myDomeHeader; } }
		public MDTableControl Table { get { return myTable; } }
		public VScrollBar ScrollBar { get { return myScrollBar; } }

		/// <summary>
		/// Set by the table when its rows no longer fit; the table then narrows by the bar's width.
		/// </summary>
		public bool ShowScrollBar
		{
			get { return myShowScrollBar; }
			set
			{
				if (myShowScrollBar == value)
					return;
				myShowScrollBar = value;
				myScrollBar.Visible = value;
				PerformLayout();
			}
		}

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("BH", myBidHeader);
			collection.Add("AH", myAskHeader);
			collection.Add("DH", myDomeHeader);
		}
		#endregion

		#region Data
		public MDLevel1QuoteDataSource L1DataSource
		{
			set { myTable.L1DataSource = value; }
		}

		/// <summary>
		/// The table shows nothing until the new source sends its next rows.
		/// </summary>
		public MDLevel2DataSource DataSource
		{
			get { return myDataSource; }
			set
			{
				if (myDataSource != null)
					myDataSource.MDRowsUpdated -= new MDRowsUpdatedType(OnMDRowsUpdated);
				myDataSource = value;
				if (myDataSource != null)
					myDataSource.MDRowsUpdated += new MDRowsUpdatedType(OnMDRowsUpdated);
				myTable.SetDataRows(new MDRow[0], new MDRow[0], 0);
			}
		}

		private void OnMDRowsUpdated(MDRow[] bids, MDRow[] asks, long maxSize)
		{
			myTable.SetDataRows(bids, asks, maxSize);
		}

		public void SetEnabled(bool enabled)
		{
			myEnabled = enabled;
			myBidHeader.Enabled = enabled;
			myAskHeader.Enabled = enabled;
			myDomeHeader.Enabled = enabled;
			myTable.Enabled = enabled;
			myScrollBar.Enabled = enabled;
		}

		public bool GetEnabled()
		{
			return myEnabled;
		}
		#endregion

		#region Appearance
		public Color[] MMColors
		{
			get { return myTable.MMColors; }
			set { myTable.MMColors = value; }
		}

		public bool DomeView
		{
			get { return myDomeView; }
			set
			{
				myDomeView = value;
				myTable.DomeView = value;
				ShowLayoutHeaders();
				PerformLayout();
			}
		}

		/// <summary>
		/// Copies the level 2 settings to the table and, with setL2Fields, rebuilds the header
		/// columns from the saved fields, widths and visibilities of both layouts.
		/// </summary>
		public void ApplyProperties(MarketDepthProperties props, bool setL2Fields)
		{
			myTable.SuspendRefresh();
			if (setL2Fields)
			{
				SetHeaderFields(myBidHeader, props.L2SFields, props.L2SWidths, props.L2SVisibilities);
				SetHeaderFields(myAskHeader, props.L2SFields, props.L2SWidths, props.L2SVisibilities);
				SetHeaderFields(myDomeHeader, props.L2DFields, props.L2DWidths, props.L2DVisibilities);
			}
			myBidHeader.Font = props.TextFont;
			myAskHeader.Font = props.TextFont;
			myDomeHeader.Font = props.TextFont;
			myTable.Font = props.TextFont;
			myTable.TextColor = props.TextColor;
			myTable.BackgroundColor = props.BackgroundColor;
			myTable.GridColor = props.GridLinesColor;
			myTable.ShowGridlines = props.ShowGridlines;
			myTable.HighlightRow = props.HighlightRow;
			myTable.ShowPriceMarkers = props.ShowPriceMarkers;
			myTable.ShowSizeMarkers = props.ShowSizeMarkers;
			myTable.HBidColor = props.BidHistogramColor;
			myTable.HAskColor = props.AskHistogramColor;
			myTable.HistogramColor = props.HistogramColor;
			myTable.HistogramGradient = props.HistogramGradient;
			myTable.ShowBidHistogram = props.ShowBidHistogram;
			myTable.ShowAskHistogram = props.ShowAskHistogram;
			myTable.MMColors = props.LevelColors;
			myTable.HideScrollBar = props.HideScrollbar;
			DomeView = props.DomeView;
			myTable.ResumeRefresh();
			PerformLayout();
			myTable.Invalidate();
		}

		private static string FieldCaption(MDTFields field)
		{
			switch (field)
			{
				case MDTFields.EMDFMM:		return "MM";
				case MDTFields.EMDFPrice:	return "Price";
				case MDTFields.EMDFSize:	return "Size";
				case MDTFields.EMDFTime:	return "Time";
				default:					return "";
			}
		}

		/// <summary>
		/// One column a field, tagged with the field so the table knows what each column shows.
		/// </summary>
		private static void SetHeaderFields(HeaderControl header, MDTFields[] fields, double[] widths, bool[] visibilities)
		{
			header.Items.Clear();
			for (int i = 0; i < fields.Length; i++)
			{
				HeaderItem item = new HeaderItem(FieldCaption(fields[i]), 
					fields[i] == MDTFields.EMDFMM ? EHorAlign.Left : EHorAlign.Right, widths[i], fields[i]);
				item.Visible = visibilities[i];
				header.Items.Add(item);
			}
			header.RecalcWidths();
		}

		private void ShowLayoutHeaders()
		{
			myBidHeader.Visible = !myDomeView;
			myAskHeader.Visible = !myDomeView;
			myDomeHeader.Visible = myDomeView;
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			int headerHeight = (myDomeView ? myDomeHeader : myBidHeader).RecommendedHeight;
			int scrollWidth = myShowScrollBar ? SystemInformation.VerticalScrollBarWidth : 0;
			int width = Math.Max(ClientSize.Width - scrollWidth, 0);
			int tableHeight = Math.Max(ClientSize.Height - headerHeight, 0);

			if (myDomeView)
			{
				myDomeHeader.Bounds = new Rectangle(0, 0, width, headerHeight);
				myDomeHeader.RecalcWidths();
			}
			else
			{
				// The ask header starts where the bid header ends; the table draws the ask side
				// from the ask header's Left.
				myBidHeader.Bounds = new Rectangle(0, 0, width / 2, headerHeight);
				myAskHeader.Bounds = new Rectangle(width / 2, 0, width - width / 2, headerHeight);
				myBidHeader.RecalcWidths();
				myAskHeader.RecalcWidths();
			}
			myTable.Bounds = new Rectangle(0, headerHeight, width, tableHeight);
			myScrollBar.Bounds = new Rectangle(width, headerHeight, scrollWidth, tableHeight);
		}
		#endregion

		#region Event relays
		private void OnSideHeaderColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			// The table repeats a move of one side on the other without raising it again, so each
			// user move is reported once, whichever side it was made on.
			if (ColumnMoved != null && !myDomeView)
				ColumnMoved(parentColumn, fromIndex, toIndex);
		}

		private void OnSideHeaderColumnsChanged(int parentColumn, int fromColumn)
		{
			if (ColumnsChanged != null && !myDomeView)
				ColumnsChanged(parentColumn, fromColumn);
		}

		private void OnDomeHeaderColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			if (ColumnMoved != null && myDomeView)
				ColumnMoved(parentColumn, fromIndex, toIndex);
		}

		private void OnDomeHeaderColumnsChanged(int parentColumn, int fromColumn)
		{
			if (ColumnsChanged != null && myDomeView)
				ColumnsChanged(parentColumn, fromColumn);
		}

		private void OnTableKeyPress(object sender, KeyPressEventArgs e)
		{
			if (Char.IsLetterOrDigit(e.KeyChar) && myTable.AlNumPressed != null)
			{
				myTable.AlNumPressed(e.KeyChar);
				e.Handled = true;
			}
		}

		private void OnTableAlNumPressed(char key)
		{
			if (OnAlNumPressed != null)
				OnAlNumPressed(key);
		}

		private void OnTableCtrlPagePressed(bool pageUp)
		{
			if (OnCtrlPagePressed != null)
				OnCtrlPagePressed(pageUp);
		}
		#endregion
	}
}
