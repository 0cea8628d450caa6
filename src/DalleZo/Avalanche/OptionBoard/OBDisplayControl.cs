/*
 * Shows an option board page as a vertical stack: the underlyer header and its row, then the
 * strike header and strike grid with a scroll bar at their right, and a message label covering the
 * whole area. DisplayState, through updateState, decides which parts are visible, while OnLayout
 * places all of them on every layout pass. ApplyProperties turns an OptionBoardProperties into
 * header columns and grid colours, holding both grids' refresh meanwhile. New strike rows set
 * myIsLayoutPending, and the next defined matching price clears it and lays the rows out; header
 * column events are passed on as this control's own events.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.Header;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.OptionBoard
{
	/// <summary>
	/// The display of one option board page: the underlyer header and row on top, below them the
	/// strike header and grid with its scroll bar, or a message while the board waits for its
	/// query or underlyer. The strike header has the top-level fields as columns; "Calls" and
	/// "Puts" are groups whose columns (named "Call ..." and "Put ...") show the call and the put
	/// of each strike.
	/// </summary>
	public class OBDisplayControl : UserControl, DomObjectContainer
	{
		private HeaderControl myUnderlyerHeader;
		private OBUnderlyerGridControl myUnderlyerGrid;
		private HeaderControl myHeader;
		private OBGridControl myGrid;
		private VScrollBar myScrollBar;
		private Label myMessage;
		/// <summary>
		/// Starts Inactive, so a new control shows the "Enter an option symbol" message until a
		/// state is set.
		/// </summary>
		private EDisplayState myDisplayState = EDisplayState.Inactive;
		private string myErrorMessage = "";
		/// <summary>
		/// What the strike grid asked for; the bar is only visible when this is true and the state
		/// is Full.
		/// </summary>
		private bool myShowScrollBar;
		/// <summary>
		/// The properties last applied, kept by reference; UseShortText changes this object in
		/// place and applies it again.
		/// </summary>
		private OptionBoardProperties myProperties;
		private bool myIsLayoutPending;

		public event ColumnMovedType ColumnMoved;
		public event ColumnsChangedType ColumnsChanged;
		public event ColumnMovedType UnderlyerColumnMoved;
		public event ColumnsChangedType UnderlyerColumnsChanged;

		public OBDisplayControl()
		{
			// Layout is held while the children are built and configured; ResumeLayout(true) then
			// performs the pending layout at the end.
			SuspendLayout();
			myUnderlyerHeader = new HeaderControl();
			myUnderlyerGrid = new OBUnderlyerGridControl(this, myUnderlyerHeader);
			myHeader = new HeaderControl();
			myGrid = new OBGridControl(this, myHeader);
			myScrollBar = new VScrollBar();
			myScrollBar.Visible = false;
			myMessage = new Label();
			myMessage.TextAlign = ContentAlignment.MiddleCenter;
			myMessage.BackColor = SystemColors.Window;
			// Added last, the message label is at the back of the z-order, so in WaitingUnderlyer
			// the underlyer header and row are drawn over its top part.
			Controls.AddRange(new Control[] { myUnderlyerHeader, myUnderlyerGrid, myHeader, myGrid, myScrollBar, myMessage });

			myHeader.ColumnMoved += OnHeaderColumnMoved;
			myHeader.ColumnsChanged += OnHeaderColumnsChanged;
			myUnderlyerHeader.ColumnMoved += OnUnderlyerHeaderColumnMoved;
			myUnderlyerHeader.ColumnsChanged += OnUnderlyerHeaderColumnsChanged;

			Name = "OBDisplayControl";
			Size = new Size(480, 240);
			ApplyProperties(OptionBoardProperties.CreateDefault());
			updateState();
			ResumeLayout(true);
		}

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("UH", myUnderlyerHeader);
			collection.Add("H", myHeader);
		}

		#region Parts

		public HeaderControl Header { get { return myHeader; } }
		public HeaderControl UnderlyerHeader { get { return myUnderlyerHeader; } }
		public OBGridControl Grid { get { return myGrid; } }
		public OBUnderlyerGridControl UnderlyerGrid { get { return myUnderlyerGrid; } }
		public VScrollBar ScrollBar { get { return myScrollBar; } }

		/// <summary>
		/// Set by the strike grid when its rows do not fit.
		/// </summary>
		public bool ShowScrollBar
		{
			get { return myShowScrollBar; }
			set
			{
				if (myShowScrollBar == value)
					return;
				myShowScrollBar = value;
				// In any state other than Full the request is only stored; updateState shows the
				// bar once the state becomes Full.
				myScrollBar.Visible = value && myDisplayState == EDisplayState.Full;
				PerformLayout();
			}
		}

		#endregion

		#region State

		public EDisplayState DisplayState
		{
			get { return myDisplayState; }
			set
			{
				// No change test here: setting the same state still refreshes the message,
				// visibility and layout.
				myDisplayState = value;
				updateState();
			}
		}

		public string ErrorMessage
		{
			get { return myErrorMessage; }
			set
			{
				myErrorMessage = value == null ? "" : value;
				updateState();
			}
		}

		/// <summary>
		/// The grids show in the Full state only; the other states show their message instead. The
		/// underlyer's row shows while it is awaited too: its first paint starts its data source.
		/// </summary>
		private void updateState()
		{
			bool full = myDisplayState == EDisplayState.Full;
			bool underlyer = full || myDisplayState == EDisplayState.WaitingUnderlyer;
			switch (myDisplayState)
			{
				case EDisplayState.WaitingQueryMessage: myMessage.Text = "Searching options..."; break;
				case EDisplayState.ErrorQueryMessage: myMessage.Text = myErrorMessage; break;
				case EDisplayState.WaitingUnderlyer: myMessage.Text = "Waiting for the underlyer..."; break;
				case EDisplayState.Inactive: myMessage.Text = "Enter an option symbol"; break;
				// Full and any unlisted state get empty text; in Full the label is hidden anyway.
				default: myMessage.Text = ""; break;
			}
			myMessage.Visible = !full;
			myUnderlyerHeader.Visible = underlyer;
			myUnderlyerGrid.Visible = underlyer;
			myHeader.Visible = full;
			myGrid.Visible = full;
			myScrollBar.Visible = full && myShowScrollBar;
			PerformLayout();
			Invalidate(true);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			// Layout can run before the constructor has created the children, and the SetBounds
			// calls below would then hit null fields.
			if (myGrid == null)
				return;
			int width = ClientSize.Width;
			int y = 0;
			// Hidden parts still receive their bounds and take up height, and y advances by each
			// part's actual Height after SetBounds. Example: a 480 by 240 client with heights 20,
			// 18 and 20 and a visible 17-pixel bar puts the strike grid at y 58, 463 wide and 182
			// high.
			myUnderlyerHeader.SetBounds(0, y, width, myUnderlyerHeader.RecommendedHeight);
			y += myUnderlyerHeader.Height;
			myUnderlyerGrid.SetBounds(0, y, width, myUnderlyerGrid.GetRecommendedHeight());
			y += myUnderlyerGrid.Height;
			int gridWidth = myScrollBar.Visible ? width - myScrollBar.Width : width;
			myHeader.SetBounds(0, y, gridWidth, myHeader.RecommendedHeight);
			y += myHeader.Height;
			myGrid.SetBounds(0, y, gridWidth, Math.Max(0, ClientSize.Height - y));
			myScrollBar.SetBounds(gridWidth, y, myScrollBar.Width, Math.Max(0, ClientSize.Height - y));
			myMessage.SetBounds(0, 0, width, ClientSize.Height);
		}

		#endregion

		#region Data

		public void SetGridDataSources(OBRowDataSource[] rows)
		{
			myGrid.DataSources = rows;
			// Marks the rows as not yet laid out; SetMatchingPrice does that once a defined price
			// arrives.
			myIsLayoutPending = true;
			myGrid.Invalidate();
		}

		public void SetUnderlyerDataSource(OBUnderlyerDataSource underlyer)
		{
			myUnderlyerGrid.DataSource = underlyer;
			myUnderlyerGrid.Invalidate();
		}

		/// <summary>
		/// The format of the underlyer's prices, used for the strikes; the grid keeps the reference.
		/// </summary>
		public void SetPriceFormatDef(LiveFormatDef formatDef)
		{
			myGrid.StrikeFormatDef = formatDef;
		}

		/// <summary>
		/// The underlyer price the strikes are matched against. The first defined price after new
		/// rows lays them out: the strikes shown are centred on it.
		/// </summary>
		public void SetMatchingPrice(double price)
		{
			myGrid.MatchingPrice = price;
			// While the price is undefined the flag stays set, so the layout waits for the first
			// real price.
			if (myIsLayoutPending && !Value.IsUndefined(price))
			{
				myIsLayoutPending = false;
				// Assigning RowsToDisplay its own value, after MatchingPrice is set, is the step
				// that lays the new rows out around that price.
				myGrid.RowsToDisplay = myGrid.RowsToDisplay;
			}
		}

		#endregion

		#region Display settings

		/// <summary>
		/// These write-only setters go straight to the grid and leave myProperties alone, so a
		/// later ApplyProperties puts back the values held in the properties.
		/// </summary>
		public bool ShowAllSymbols
		{
			set { myGrid.ShowAllRows = value; }
		}

		public bool HideScrollbar
		{
			set { myGrid.HideScrollBar = value; }
		}

		public int LinesToDisplay
		{
			set { myGrid.RowsToDisplay = value; }
		}

		public bool UseShortText
		{
			set
			{
				// Ignored until some properties have been applied; the object changed is the one
				// passed to ApplyProperties, so its owner sees the new value too.
				if (myProperties == null || myProperties.UseShortText == value)
					return;
				myProperties.UseShortText = value;
				ApplyProperties(myProperties);
			}
		}

		/// <summary>
		/// Builds both headers from the field lists and widths of the properties and passes the
		/// colours, font and strike settings to the grids.
		/// </summary>
		public void ApplyProperties(OptionBoardProperties props)
		{
			myProperties = props;
			// Refresh of both grids is held while the many settings below change, and resumed at
			// the end of the method.
			myGrid.SuspendRefresh();
			myUnderlyerGrid.SuspendRefresh();

			ArrayList items = new ArrayList();
			int widthIndex = 0;
			double[] widths = props.Widths;
			// flatCount is the number of leaf and group columns together. Example: fields Strike,
			// Calls and Puts with 3 call and 2 put fields give 1 + (1 + 3) + (1 + 2) = 8.
			int flatCount = 0;
			foreach (DisplayField field in props.Fields)
				flatCount += 1 + (field.Name == "Calls" ? props.CallsFields.Count : field.Name == "Puts" ? props.PutsFields.Count : 0);
			// Widths of length flatCount are read in order, each group's own entry first and then
			// its children's; any other length falls back to ratio 10 per leaf.
			bool flatWidths = widths != null && widths.Length == flatCount;
			foreach (DisplayField field in props.Fields)
			{
				double ratio = flatWidths ? widths[widthIndex++] : 10;
				DisplayFieldsCollection groupFields = field.Name == "Calls" ? props.CallsFields : field.Name == "Puts" ? props.PutsFields : null;
				if (groupFields == null)
				{
					items.Add(newItem("", field, ratio, props.UseShortText));
					continue;
				}
				string prefix = field.Name == "Calls" ? "Call " : "Put ";
				HeaderItem[] subItems = new HeaderItem[groupFields.Count];
				for (int i = 0; i < subItems.Length; i++)
					subItems[i] = newItem(prefix, groupFields[i], flatWidths ? widths[widthIndex++] : 10, props.UseShortText);
				// Without flat widths a group's ratio is 10 per child, for example 30 for three
				// call columns, so it matches the sum of its children.
				if (!flatWidths)
					ratio = 10 * subItems.Length;
				items.Add(new HeaderItem(field.LongDisplayName, field.DisplayName, EHorAlign.Center, ratio, false, field.RecordField, subItems));
			}
			myHeader.Items.Clear();
			myHeader.Items.AddRange((HeaderItem[])items.ToArray(typeof(HeaderItem)));
			// Otherwise widths with one entry per top-level item, 3 in the example above, are
			// applied as ratios after the items are added; a length matching neither leaves the
			// defaults.
			if (!flatWidths && widths != null && widths.Length == items.Count)
				myHeader.ColumnWidthRatios = widths;

			myUnderlyerHeader.Items.Clear();
			for (int i = 0; i < props.UnderlyerFields.Count; i++)
			{
				// Underlyer widths are matched by index; a missing or short array gives 10 for the
				// columns beyond it.
				double ratio = props.UnderlyerWidths != null && i < props.UnderlyerWidths.Length ? props.UnderlyerWidths[i] : 10;
				myUnderlyerHeader.Items.Add(newItem("", props.UnderlyerFields[i], ratio, props.UseShortText));
			}

			myHeader.Font = props.TextFont;
			myUnderlyerHeader.Font = props.TextFont;
			myGrid.Font = props.TextFont;
			myUnderlyerGrid.Font = props.TextFont;
			myGrid.GridColor = props.GridLinesColor;
			myGrid.TextColor = props.TextColor;
			myGrid.BackgroundColor = props.BackgroundColor;
			myGrid.SelectionTextColor = props.SelectionTextColor;
			myGrid.SelectionBackgroundColor = props.SelectionBackgroundColor;
			myGrid.MatchingBackgroundColor = props.MatchingRowColor;
			myGrid.MovingUpColor = props.MovingUpColor;
			myGrid.MovingDownColor = props.MovingDownColor;
			myGrid.MovingZeroColor = props.MovingZeroColor;
			myGrid.LessRecentBidAskColor = props.LessCurrentTextColor;
			myGrid.ColorOnChange = props.ColorOnChange;
			myGrid.FlashOnChange = props.FlashOnChange;
			myGrid.NewHLOnChange = props.NewHLOnChange;
			myUnderlyerGrid.GridColor = props.GridLinesColor;
			myUnderlyerGrid.TextColor = props.TextColor;
			myUnderlyerGrid.BackgroundColor = props.BackgroundColor;
			myUnderlyerGrid.MovingUpColor = props.MovingUpColor;
			myUnderlyerGrid.MovingDownColor = props.MovingDownColor;
			myUnderlyerGrid.MovingZeroColor = props.MovingZeroColor;
			myUnderlyerGrid.ColorOnChange = props.ColorOnChange;
			myUnderlyerGrid.FlashOnChange = props.FlashOnChange;
			myUnderlyerGrid.NewHLOnChange = props.NewHLOnChange;

			myGrid.HideScrollBar = props.HideScrollbar;
			myGrid.RowsToDisplay = props.RowsToDisplay;
			myGrid.ShowAllRows = props.ShowAllRows;

			myHeader.RecalcWidths();
			myUnderlyerHeader.RecalcWidths();
			myUnderlyerGrid.ResumeRefresh();
			myGrid.ResumeRefresh();
			PerformLayout();
			Invalidate(true);
		}

		private static HeaderItem newItem(string prefix, DisplayField field, double ratio, bool useShortText)
		{
			// The visible text follows UseShortText, while the second text always uses the short
			// name; a call field whose DisplayName is "Bid" would get "Call Bid".
			string text = prefix + (useShortText ? field.DisplayName : field.LongDisplayName);
			return new HeaderItem(text, prefix + field.DisplayName, OBDataSource.GetFieldAlignment(field), ratio, false, field.RecordField, new HeaderItem[] { });
		}

		#endregion

		#region Selection

		public string[] SelectedSymbols
		{
			get { return myGrid.SelectedSymbols(); }
		}

		public bool IsSelectionEmpty
		{
			get { return !myGrid.IsSomethingSelected(); }
		}

		public string GetSelectionAsText()
		{
			return myGrid.GetSelectionAsText();
		}

		public string GetSelectionAsLink(bool isRtd, bool withHeaders)
		{
			return myGrid.GetSelectionAsLink(isRtd, withHeaders);
		}

		public string GetRowsAsLink(bool isRtd, bool selectedOnly, bool withHeaders)
		{
			return myGrid.GetRowsAsLink(isRtd, selectedOnly, withHeaders);
		}

		public DragDropEffects DoSystemDragDrop(object data, DragDropEffects allowedEffects)
		{
			return myGrid.DoDragDrop(data, allowedEffects);
		}

		#endregion

		#region Header events

		private void OnHeaderColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			if (ColumnMoved != null)
				ColumnMoved(parentColumn, fromIndex, toIndex);
		}

		private void OnHeaderColumnsChanged(int parentColumn, int fromColumn)
		{
			if (ColumnsChanged != null)
				ColumnsChanged(parentColumn, fromColumn);
		}

		private void OnUnderlyerHeaderColumnMoved(int parentColumn, int fromIndex, int toIndex)
		{
			if (UnderlyerColumnMoved != null)
				UnderlyerColumnMoved(parentColumn, fromIndex, toIndex);
		}

		private void OnUnderlyerHeaderColumnsChanged(int parentColumn, int fromColumn)
		{
			if (UnderlyerColumnsChanged != null)
				UnderlyerColumnsChanged(parentColumn, fromColumn);
		}

		#endregion
	}
}
