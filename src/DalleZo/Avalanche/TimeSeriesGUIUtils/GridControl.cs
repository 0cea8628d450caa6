/*
 * Draws a scrolling table of time-series bars under a header's leaf columns, one row per bar, and
 * lets the user move through the bars with the mouse, the wheel and the keys. A cursor time
 * anchors the view: painting finds the bar at or before it and walks toward older bars row by row,
 * while the scrolling handlers move the cursor bar by bar, optionally skipping bars that the
 * filter delegate rejects. OnLastBar pins the cursor to the newest bar and is reported to the
 * parent control, and an idle timer sends the view home after 30 minutes away from that bar.
 * SetDataSource attaches a series, a format definition and a time-zone offset, and their change
 * events only trigger repaints.
 */
#region References
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.Utility;
using System.Collections;

#endregion References

namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Owned by a TimeSeriesTabularDisplayControl, which it calls back for last-bar changes, Home
	/// requests and typed characters. The HeaderControl supplies the column list, widths and
	/// alignments that each paint reads.
	/// </summary>
	internal class GridControl : System.Windows.Forms.UserControl
	{
		#region Fields
		/// <summary>
		/// Owns the tooltip, so the tooltip is released when Dispose disposes the container.
		/// </summary>
		private System.ComponentModel.Container components;
		private ToolTip myToolTip;
		/// <summary>
		/// Pairs of Rectangle and tooltip text, rebuilt on every paint. GetToolTipText returns the
		/// text of the first rectangle that contains a point.
		/// </summary>
		private List<Pair> myTTRects = new List<Pair>();
		/// <summary>
		/// Union of all rectangles in myTTRects, used as a quick hit test before the list is
		/// searched.
		/// </summary>
		private Region myTTRegion = new Region();

		private TimeSeries myTimeSeries;
		private LiveFormatDef myFormatDef;
		private TimeZoneOffset myTZO;

		/// <summary>
		/// True while the view follows the newest bar. OnPaint then resets the cursor to LastTime
		/// and reserves a quarter-row strip for the marker.
		/// </summary>
		private bool myOnLastBar = true;
		// I want to know if the grid is sitting too long on an old time, so the
		// program can go back to current time. So here's a timer.
		private DateTime myInternalCursorTime;
		/// <summary>
		/// Ticks once a minute. myIdleCount counts consecutive ticks spent off the last bar.
		/// </summary>
		private Timer myIdleTimer;
		private int myIdleCount;
		/// <summary>
		/// Height of one row in pixels, set from the font in GridControl_FontChanged. Every row
		/// position and scroll step is a multiple of it.
		/// </summary>
		private int myRowHeight;
		
		private HeaderControl myHeader;
		private TimeSeriesTabularDisplayControl myParent;
		private int myGridlinesWidth = 1;
		private bool myVerticalGridlines = true;
		private bool myHorizontalGridlines = true;
		private bool myMarkHours = true;
		/// <summary>
		/// False puts the newest bar at the top with older bars below it. True mirrors the layout,
		/// so row 0 sits at the bottom edge.
		/// </summary>
		private bool mySortAscending = false;
		private Color myGridlinesColor = Color.DarkGray;
		private Color myBackgroundColor = SystemColors.Window;
		private Color myEmptyRowColor = SystemColors.Window;
		private Color myTextColor = SystemColors.WindowText;
		private Pen myGridlinesPen = new Pen(Color.DarkGray);
		private Brush myTextBrush = new SolidBrush(SystemColors.WindowText);
		private RowBackgroundColorDelegateType myRowBackgroundColorDelegate = null;
		private PopupMenuItemsDelegateType myPopupMenuItemsDelegate = null;
		private UnknownTypeDelegateType myUnknownTypeDelegate = null;
		private UnknownTypeToolTipDelegateType myUnknownTypeToolTipDelegate = null;
		private TimeToolTipDelegateType myTimeToolTipDelegate = null;
		private TimeToolTipDelegateType myExchangeTimeToolTipDelegate = null;
		/// <summary>
		/// When set, returns true for bars that should be skipped. Painting, Scroll and the key
		/// handlers step past such bars.
		/// </summary>
		private FilterDataDelegateType myFilterDataDelegate = null;
		SimpleTimeSeriesProperties myTimeSeriesProperties =
			new SimpleTimeSeriesProperties(Aggregation.Tick);

		/// <summary>
		/// State of left-button grab scrolling: the press point and how many whole rows the pointer
		/// has already moved from it.
		/// </summary>
		private struct ScrollInfo
		{
			public bool Active;
			public Point StartingPoint;
			public int Delta;

			public static ScrollInfo Create()
			{
				return new ScrollInfo
					   {
							Active = false,
							StartingPoint = new Point(0, 0),
							Delta = 0
					   };
			}
		}
		private ScrollInfo myScrollInfo = ScrollInfo.Create();



		/// <summary>
		/// State of right-button auto-scrolling. Active is set from the press, and Scrolling once
		/// the pointer passes the drag threshold. Delta is the current pixel offset from the press
		/// point, and ToScroll holds pixels accumulated but not yet turned into whole rows.
		/// </summary>
		private struct BScrollInfo
		{
			public bool Active;
			public bool Scrolling;
			public Point StartingPoint;
			public int Delta;
			public int ToScroll;
			public Timer ScrollTimer;

			public static BScrollInfo Create()
			{
				return new BScrollInfo
					   {
						   Active = false,
						   Scrolling = false,
							StartingPoint = new Point(0, 0),
							ScrollTimer = null,
							Delta = 0,
						    ToScroll = 0
					   };
			}
		}

		private BScrollInfo myBScrollInfo = BScrollInfo.Create();
		#endregion Fields

		#region Interface
		/// <summary>
		/// Double buffering and ResizeRedraw make whole-control repaints on resize without flicker.
		/// Selectable lets the control take focus, so it receives key input.
		/// </summary>
		public GridControl(TimeSeriesTabularDisplayControl Parent, HeaderControl Header)
		{
			this.SetStyle(ControlStyles.ResizeRedraw,true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint,true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.Selectable,true);
			InitializeComponent();
			myHeader = Header;
			myParent = Parent;

			// This call initializes the idle timer
			InitializeIdleTimer();
		}

		/// <summary>
		/// The FontChanged handler is the only place where the row height is computed.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			myToolTip = new ToolTip(components);
			myToolTip.InitialDelay = 50;
			
			Name = "GridControl";
			Size = new System.Drawing.Size(400, 232);
			FontChanged += new EventHandler(GridControl_FontChanged);
		}

		public SimpleTimeSeriesProperties TimeSeriesProperties
		{
			get { return myTimeSeriesProperties; }
			set
			{
				myTimeSeriesProperties = value;
				Invalidate();
			}
		}

		public bool HGridLines
		{
			get { return myHorizontalGridlines; }
			set
			{
				myHorizontalGridlines = value;
				Invalidate();
			}
		}

		public bool VGridLines
		{
			get { return myVerticalGridlines; }
			set
			{
				myVerticalGridlines = value;
				Invalidate();
			}
		}

		public bool MarkHours
		{
			get { return myMarkHours; }
			set
			{
				myMarkHours = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The pen is rebuilt from both the width and the color on each change, and the previous
		/// pen is disposed. GridColor does the same.
		/// </summary>
		public int GridlinesWidth
		{
			get { return myGridlinesWidth; }
			set
			{
				myGridlinesWidth = value;
				myGridlinesPen.Dispose();
				myGridlinesPen = new Pen(myGridlinesColor, myGridlinesWidth);
				Invalidate();
			}
		}

		public Color GridColor
		{
			get { return myGridlinesColor; }
			set
			{
				myGridlinesColor = value;
				myGridlinesPen.Dispose();
				myGridlinesPen = new Pen(myGridlinesColor, myGridlinesWidth);
				Invalidate();
			}
		}

		/// <summary>
		/// The brush is recreated and the old one disposed, since OnPaint draws all cell text with
		/// myTextBrush.
		/// </summary>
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
				Invalidate();
			}
		}

		/// <summary>
		/// Setting the same value does nothing. A change repaints synchronously through Refresh.
		/// </summary>
		public bool SortAscending
		{
			get { return mySortAscending; }
			set
			{
				if (mySortAscending == value)
					return;
				mySortAscending = value;
				Refresh();
			}
		}

		public RowBackgroundColorDelegateType RowBackgroundColorDelegate
		{
			get { return myRowBackgroundColorDelegate; }
			set { myRowBackgroundColorDelegate = value; }
		}

		public PopupMenuItemsDelegateType PopupMenuItemsDelegate
		{
			get { return myPopupMenuItemsDelegate; }
			set { myPopupMenuItemsDelegate = value; }
		}

		public UnknownTypeDelegateType UnknownTypeDelegate
		{
			get { return myUnknownTypeDelegate; }
			set { myUnknownTypeDelegate = value; }
		}

		public UnknownTypeToolTipDelegateType UnknownTypeToolTipDelegate
		{
			get { return myUnknownTypeToolTipDelegate; }
			set { myUnknownTypeToolTipDelegate = value; }
		}

		public TimeToolTipDelegateType TimeToolTipDelegate
		{
			get { return myTimeToolTipDelegate; }
			set { myTimeToolTipDelegate = value; }
		}

		public TimeToolTipDelegateType ExchangeTimeToolTipDelegate
		{
			get { return myExchangeTimeToolTipDelegate; }
			set { myExchangeTimeToolTipDelegate = value; }
		}

		public FilterDataDelegateType FilterDataDelegate
		{
			get { return myFilterDataDelegate; }
			set { myFilterDataDelegate = value; }
		}

		/// <summary>
		/// Called with the attached series whenever that series reports that its fields changed.
		/// </summary>
		private FieldsChanged myFieldsChangedDelegate;
		public FieldsChanged FieldsChangedDelegate
		{
			get { return myFieldsChangedDelegate; }
			set { myFieldsChangedDelegate = value; }
		}

		/// <summary>
		/// Offset of the attached time zone from UTC at the present moment, or zero when no offset
		/// source is attached.
		/// </summary>
		public TimeSpan TimeZoneOffset
		{
			get
			{
				if (myTZO != null)
					return myTZO.GetOffsetFromUTC(DateTime.Now);
				return new TimeSpan(0);
			}
		}

		/// <summary>
		/// Takes a time in the display zone, converts it to UTC with the offset valid at that time
		/// and makes it the cursor. The view counts as on the last bar when the newest bar is at or
		/// before the new cursor. Nothing happens until both a series and an offset are attached.
		/// </summary>
		public void SetTime(DateTime time)
		{
			if (myTimeSeries != null && myTZO != null)
			{
				myCursorTime =
					DalleZo.Utility.Time.ToUTC(
						time,
						myTZO.GetOffsetFromUTC(time),
						TimeDisplay.DefaultTimeDisplayZone);
				TimeSeriesIterator last = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
				OnLastBar = last.Time <= myCursorTime;
				Invalidate();
			}
		}

		/// <summary>
		/// Inverse of SetTime: the UTC cursor is converted back to display time. Without data, the
		/// current local time is returned.
		/// </summary>
		public DateTime CursorTime
		{
			get
			{
				if (myTimeSeries != null && myTZO != null)
					return DalleZo.Utility.Time.FromUTC(
						myCursorTime,
						myTZO.GetOffsetFromUTC(myCursorTime),
						TimeDisplay.DefaultTimeDisplayZone);
				return DateTime.Now;
			}
		}
				
		public void GotoLastTime()
		{
			OnLastBar = true;
			Invalidate();			
		}

		public bool IsOnLastBar
		{
			get { return myOnLastBar; }
		}

		/// <summary>
		/// The setter notifies the parent only on an actual change, so repeated assignments while
		/// scrolling cause no extra callbacks.
		/// </summary>
		private bool OnLastBar
		{
			get { return myOnLastBar; }
			set
			{
                if (myOnLastBar != value)
                {
                    myOnLastBar = value;
                    OnLastBarChanged();
                }
			}
		}

		private void OnLastBarChanged()
		{
			myParent.OnLastBarChanged(myOnLastBar);
		}

		/// <summary>
		/// The measured height of one line of "H" plus 4 pixels, leaving room for the 2-pixel inset
		/// that OnPaint applies on each side of a cell.
		/// </summary>
		private int CalcRowHeight()
		{
			Graphics temp = CreateGraphics();
			SizeF sz = temp.MeasureString("H", Font);
			temp.Dispose();
			return ((int)sz.Height + 4);
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Paints in this order so that later items cover earlier ones: background, visible rows,
		/// gridlines, hour separators, last-bar marker, end-of-data row, status badge, tooltip.
		/// Rows are indexed from the cursor bar: row 0 is the cursor bar and row n is n bars older.
		/// Only rows that the clip rectangle touches are painted.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Tooltip rectangles are rebuilt by this paint, so those from the previous layout are
			// dropped first.
			ClearToolTips();
			using (Brush b = new SolidBrush(myBackgroundColor))
			{
				g.FillRectangle(b, 0, 0, Width, Height);
			}
			HeaderItem[] items = myHeader.LeafColumns;
			// No columns: only the background is drawn and the tooltip is cleared.
			if (items.Length == 0)
			{
				myToolTip.SetToolTip(this, "");
				base.OnPaint(e);
				return;
			}
			
			StringFormat format = new StringFormat();
			format.Trimming = StringTrimming.EllipsisCharacter;
			// Y positions of boundaries where the hour or date changes between adjacent painted
			// rows. They are collected while painting and drawn later as double lines.
			ArrayList hours = new ArrayList();
			if (myTimeSeries != null)
			{
				// While following the newest bar, the cursor snaps to LastTime on every paint, so
				// newly arriving bars appear without scrolling.
				if (OnLastBar)
					myCursorTime = myTimeSeries.LastTime;

				int h;
				DateTime d;
				TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(myCursorTime);
				// h and d hold the hour and date of the current bar, so that a move to a bar in
				// another hour or day can be detected.
				h = it.Time.Hour;
				d = it.Time.Date;
				int end = 0;
				bool tillEnd = false;
				bool firstRowFilter = false;

				int firstShownRow, lastShownRow;
				// Converts the clip rectangle into row indices. Descending example: rowHeight 20
				// and on the last bar (a strip of 20/4 = 5), with a clip of 0..232, gives
				// firstShownRow (0-5)/20 = 0 and lastShownRow (232-5)/20 = 11. Ascending order
				// measures from the bottom edge instead.
				if (mySortAscending)
				{
					firstShownRow = (Height - e.ClipRectangle.Bottom - (OnLastBar?myRowHeight/4:0))/myRowHeight;
					lastShownRow = (Height - e.ClipRectangle.Top - (OnLastBar?myRowHeight/4:0))/myRowHeight;
				}
				else
				{
					firstShownRow = (e.ClipRectangle.Top - (OnLastBar?myRowHeight/4:0))/myRowHeight;
					lastShownRow = (e.ClipRectangle.Bottom - (OnLastBar?myRowHeight/4:0))/myRowHeight;
				}
				int firstRow = firstShownRow;
				int lastRow = lastShownRow;

				// Now, we wish to see if the given iterator is on the head.
				// If so, then we can simply move its out of the range.
				if (it.IsAtHead())
				{
					// No bar exists at or before the cursor. lastRow -1 skips the row loop, and
					// end stays 0, so the end-of-data row is drawn in row 0.
					tillEnd = true;
					lastRow = -1;
				}
				else
				{
					// If we're here, then the iterator is not at head.
					// So we shall try moving "back" several bars. If we
					// reach the head, then we shall set the number of bars
					// to go up. Otherwise, we reviert all the decrements
					// we've done, and then proceed as usual.

					// OK. First, see if we have a filter function.
					if (myFilterDataDelegate != null)
					{
						// Now, enter a loop. Watch out for moving on to head!
						while (myFilterDataDelegate(it))
						{
							// Steps back past filtered bars so that row 0 shows the first
							// unfiltered one. Head is tested right after each step, so the filter
							// is never called on the head position.
							it.Decrement();
							// If the condition's masked, go back.
							if (it.IsAtHead())
							{
								// Yes, we're on the head!
								tillEnd = true;
								lastRow = -1;
								break;
							}
							// h and d are recomputed only when the bar lies in another hour or
							// day.
							if (it.Time.Hour == h && it.Time.Date == d)
								continue;
							// We have to set the new hour, since it differs now.
							h = it.Time.Hour;
							d = it.Time.Date;
						}
						// At this time we exit the loop with one of two conditions:
						// Either set tillEnd == true (if so, we hit head)
						// or the element for which the condition is false.
						// That iterator is pointed to by it.
					}

					// Steps back lastRow bars so the iterator sits on the oldest row to paint; the
					// paint loop then walks forward. For example, lastRow 11 means 11 decrements.
					for (int ct = 0; ct < lastRow; ++ ct)
					{
						it.Decrement();
						if (!it.IsAtHead())
						{
							if (it.Time.Hour != h || it.Time.Date != d)
							{
								h = it.Time.Hour;
								d = it.Time.Date;
							}
						}
						// Test also the filter all over again.

						if (myFilterDataDelegate != null)
						{
							// The filter is applied again after each step, so every counted row is
							// an unfiltered bar. Reaching head is handled by the check below.
							if (!it.IsAtHead())
								while (myFilterDataDelegate(it))
								{
									it.Decrement();
									// If the condition's masked, go back.
									if (it.IsAtHead())
									{
										// Yes, we're on the head!
										tillEnd = true;
										break;
									}
									if (it.Time.Hour == h && it.Time.Date == d)
										continue;
									// We have to set the new hour, since it differs now.
									h = it.Time.Hour;
									d = it.Time.Date;
								}
						}
						// Test things out
						if (it.IsAtHead())
						{
							// Oops. A problem. This gets us to a head within our circle,
							// meaning we have to reassign lastShownRow.
							it.Increment();
							// Reaching head at step ct means only ct rows exist. The iterator has
							// stepped back onto the first bar, rows ct down to firstRow are
							// painted, and the end-of-data row goes to position ct+1.
							lastRow = ct;
							tillEnd = true;
							// The following means that we draw one filler row space
							// only (e.g. when no more entries, but room still left).
							end = ct + 1;
							break;
						}

					}
					// Back to normal, with (endRow) going backwards.

				}
				// Proceed to paint the data there.
				float rowPos = mySortAscending?
					Height - myRowHeight - lastRow*myRowHeight - (OnLastBar?myRowHeight/4:0):
					lastRow*myRowHeight + (OnLastBar?myRowHeight/4:0);

				#region Print visible rows from the bottom up
				// Add to hours list.

				// Two flags to let us know whether a new hour is encountered, so
				// that we can draw a line, and wether we have hit the beginning
				// (head) of the set of data. If we do hit a head, we scroll back
				// by one row and paint a special row there later.
				// The crucial setting is the vertical array postion.
				for (int ct = lastRow; ct >= firstRow; --ct)
				{
					// Rows are painted from lastRow (the oldest, where the iterator now sits) to
					// firstRow, with one Increment after each. rowPos starts at lastRow's y and
					// moves up one row per step in descending order and down in ascending order.
					// Here filtered bars are skipped forward, and any hour change on the way is
					// noted.
					if (myFilterDataDelegate != null)
					{
						// Yes, there's a filter. Move on until time runs by...
						while (myFilterDataDelegate(it) && it.Increment())
						{
							if (it.Time.Hour != h || it.Time.Date != d)
							{
								h = it.Time.Hour;
								d = it.Time.Date;
								firstRowFilter = true;
							}
							else
								firstRowFilter = false;
						}
					}

					// Records the boundary between the previous row and this one. In descending
					// order, rowPos plus one row is this row's bottom. In ascending order, rowPos
					// minus one row is the previous row's top, and the line is later drawn one row
					// below it.
					if (firstRowFilter)
					{
						hours.Add(rowPos + (mySortAscending?-myRowHeight:myRowHeight));
					}
					DateTime time = it.Time;
					// Draw a rectangle for each row first.
					if (myRowBackgroundColorDelegate != null)
					{
						// Row color from the delegate. Without a delegate, the background fill
						// shows through.
						using (Brush rowColor = new SolidBrush(myRowBackgroundColorDelegate(it)))
						{
							g.FillRectangle(rowColor, 0, rowPos, Width, myRowHeight);
						}
					}
					int left = 0;
					// A head row is only logged; no cells are drawn for it.
					if (it.IsAtHead())
					{
						Log.Info("Tabular display iterator at head at time {0}.", it.Time.ToString());
					}
					else
					{
					// Now print things out in the rectangle
						for (int col = 0; col < items.Length; ++col)
						{
							// Maps the header alignment to the StringFormat. Unknown values fall
							// back to Near.
							switch (items[col].Alignment)
							{
								case EHorAlign.HEAD_ALIGN_NEAR:
									format.Alignment = StringAlignment.Near;
									break;
								case EHorAlign.HEAD_ALIGN_FAR:
									format.Alignment = StringAlignment.Far;
									break;
								case EHorAlign.HEAD_ALIGN_CENTER:
									format.Alignment = StringAlignment.Center;
									break;
								default:
									format.Alignment = StringAlignment.Near;
									break;
							}

							// Cell rectangle inset 2 pixels on every side from the column's span.
							RectangleF rect = new RectangleF(
								left + 2,
								rowPos + 2,
								items[col].Width - 4,
								myRowHeight - 4);
							// The column's Tag has to be the TimeSeriesField it displays,
							// otherwise this cast throws.
							TimeSeriesField field = (TimeSeriesField)items[col].Tag;
							string textToPrint;
							if (field.FieldType == typeof(double))
							{
								double doubleValue = it.ReadDoubleField(field);
								// An undefined value leaves the cell blank.
								if (Value.IsDefined(doubleValue))
								{
									// Prices are formatted by the live format definition and drawn
									// with the cell's right edge as anchor point, clipped to the
									// cell. The previous clip is restored afterwards.
									textToPrint = myFormatDef.FormatDef.Format(new Price(doubleValue));
									Rectangle clip = e.ClipRectangle;
									g.SetClip(rect);
									g.DrawString(textToPrint, Font, myTextBrush, rect.Right - 2, rect.Top, format);
									g.SetClip(clip);
								}
							}
							else if (field.FieldType == typeof(int))
							{
								int intValue = it.ReadIntField(field);
								if (Value.IsDefined(intValue))
								{
									textToPrint = intValue.ToString();
									g.DrawString(textToPrint, Font, myTextBrush, rect, format);
								}
							}
							else if (field.FieldType == typeof(long))
							{
								long longValue = it.ReadLongField(field);
								if (Value.IsDefined(longValue))
								{
									textToPrint = longValue.ToString();
									g.DrawString(textToPrint, Font, myTextBrush, rect, format);
								}
							}
							else if (field.FieldType == typeof(string))
							{
								textToPrint = (string)it.ReadField(field);
								g.DrawString(textToPrint, Font, myTextBrush, rect, format);
							}
							else if (field.FieldType == typeof(DateTime))
							{
								// DATE: when the aggregation has no time of day, the stored time's
								// date is shown unconverted. Otherwise the UTC time is first
								// shifted to the display zone, which can move it onto another
								// date.
								if (field.Name == "DATE")
								{
									if (!myTimeSeriesProperties.Aggregation.HasTime)
									{
										textToPrint = time.ToString("d");
									}
									else
									{
										DateTime exchTime = DalleZo.Utility.Time.FromUTC(
											time,
											myTZO.GetOffsetFromUTC(time),
											TimeDisplay.DefaultTimeDisplayZone);
										textToPrint = exchTime.ToString("d");
									}
								}

								else if (field.Name == "TIME")
								{
										// Formats the bar time in the display zone. The last
										// argument is true for every aggregation except intraday.
										textToPrint = TimeDisplay.Format(time,
										             myTZO.GetOffsetFromUTC(time),
										             TimeDisplay.DefaultTimeDisplayZone,
													 false,
										             TimeDisplay.DefaultShowAMPM,
										             myTimeSeriesProperties.Aggregation.AggregationType !=
										             AggregationType.Intraday);
								}
								else if (field.Name == "EXGDATE")
								{
									// Exchange date and time come from the ExchangeTime field
									// rather than the bar time, and otherwise follow DATE and
									// TIME.
									DateTime extime = (DateTime)it.ReadField(StandardFields.ExchangeTime);
									if (!myTimeSeriesProperties.Aggregation.HasTime)
									{
										textToPrint = extime.ToString("d");
									}
									else
									{
										DateTime exchTime = DalleZo.Utility.Time.FromUTC(
											extime,
											myTZO.GetOffsetFromUTC(extime),
											TimeDisplay.DefaultTimeDisplayZone);
										textToPrint = exchTime.ToString("d");
									}
								}
								else if (field.Name == "EXGTIME")
								{
									DateTime extime = (DateTime)it.ReadField(StandardFields.ExchangeTime);
									textToPrint = TimeDisplay.Format(extime,
										myTZO.GetOffsetFromUTC(extime),
										TimeDisplay.DefaultTimeDisplayZone,
										false,
										TimeDisplay.DefaultShowAMPM,
										myTimeSeriesProperties.Aggregation.AggregationType !=
											AggregationType.Intraday);
								}
								else
								{
									// Any other DateTime column shows the field's own value with
									// the long time pattern.
									DateTime thatTime = (DateTime)(it.ReadField(field));
									textToPrint = thatTime.ToString("T");
								}

								// Text that fits is drawn normally. Longer text is clipped to the
								// cell and drawn from the cell's right edge minus the text's
								// measured width.
								if (g.MeasureString(textToPrint, Font).Width < rect.Width - 4)
									g.DrawString(textToPrint, Font, myTextBrush, rect, format);
								else
								{
									Rectangle clip = e.ClipRectangle;
									g.SetClip(rect);
									g.DrawString(textToPrint, Font, myTextBrush, rect.Right -
										g.MeasureString(textToPrint, Font).Width, rect.Top, format);
									g.SetClip(clip);
								}
								// A tooltip rectangle is registered only when the delegate returns
								// non-empty text.
								if (field.Name == "TIME")
								{
									if (myTimeToolTipDelegate != null)
									{
										textToPrint = myTimeToolTipDelegate(it);
										if ((textToPrint != null) && (textToPrint != ""))
											AddToolTip(
												new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
												textToPrint);
									}
								}
								else if (field.Name == "EXGTIME")
								{
									if (myExchangeTimeToolTipDelegate != null)
									{
										textToPrint = myExchangeTimeToolTipDelegate(it);
										if ((textToPrint != null) && (textToPrint != ""))
											AddToolTip(
												new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
												textToPrint);
									}
								}
							}
							else
							{
								// Fields of unknown type are rendered by the delegate, which can
								// also override the alignment through the ref argument.
								if (myUnknownTypeDelegate != null)
								{
									StringAlignment alignment = StringAlignment.Near;
									textToPrint = myUnknownTypeDelegate(it, field, ref alignment);
									format.Alignment = alignment;
									g.DrawString(textToPrint, Font, myTextBrush, rect, format);
									if (myUnknownTypeToolTipDelegate != null)
									{
										textToPrint = myUnknownTypeToolTipDelegate(it, field);
										if ((textToPrint != null) && (textToPrint != ""))

											AddToolTip(
												new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
												textToPrint);
									}
								}
								else
									g.DrawString("Unhandled type (yet)", Font, myTextBrush, rect, format);
							}
							// Moves to the next column. Vertical lines are drawn 1 pixel left of
							// each boundary, and none after the last column.
							left += items[col].Width;
							if (myVerticalGridlines && col < items.Length - 1)
								g.DrawLine(myGridlinesPen,
									left - 1,
									rowPos,
									left - 1,
									rowPos + myRowHeight - 1);
						}
					}
					// Moves to the next newer bar and notes whether it starts a new hour or day,
					// for the boundary check in the next iteration.
					it.Increment();
					if (it.Time.Hour != h || it.Time.Date != d)
					{
						h = it.Time.Hour;
						d = it.Time.Date;
						firstRowFilter = true;
					}
					else
						firstRowFilter = false;
					if (mySortAscending)
					{
						rowPos += myRowHeight;
					}
					else
					{
						rowPos -= myRowHeight;
					}
				}

				#endregion // Visible rows
				// Moving on to horizontal gridlines, where needed.
				if (myHorizontalGridlines)
				{
					// Row lines sit on each row's top edge in ascending order and on its bottom
					// pixel in descending order.
					if (mySortAscending)
					{
						for (int row = firstRow; row <= lastRow; ++ row)
						{
							int ypos = Height - myRowHeight - row*myRowHeight -
								(OnLastBar?myRowHeight/4 : 0);
							g.DrawLine(myGridlinesPen, 0, ypos, Width, ypos);
						}
						
						// Add lines for full hours.
						if (myMarkHours)
						{
							// An hour boundary is drawn as gridline, background-colored line and
							// gridline on three adjacent pixels, which sets it apart from normal
							// row lines.
							Pen p = new Pen(myBackgroundColor, 1);
							try
							{
								for (int r = 0; r < hours.Count; ++r)
								{
									g.DrawLine(myGridlinesPen, 0,
										(float)hours[r] + myRowHeight - 1,
										Width,
										(float)hours[r] + myRowHeight - 1);
									g.DrawLine(p, 0,
										(float)hours[r] + myRowHeight,
										Width,
										(float)hours[r] + myRowHeight);
									g.DrawLine(myGridlinesPen, 0,
										(float)hours[r] + myRowHeight + 1,
										Width,
										(float)hours[r] + myRowHeight + 1);
								}
							}
							finally
							{
								if (p != null)
									p.Dispose();
							}
						}
					}
					else
					{
						for (int row = firstRow; row <= lastRow; ++ row)
						{
							int ypos = myRowHeight - 1 + row*myRowHeight +
								(OnLastBar?myRowHeight/4 : 0);
							g.DrawLine(myGridlinesPen, 0, ypos, Width, ypos);
						}
						
						// Add lines for full hours.
						if (myMarkHours)
						{
							Pen p = new Pen(myBackgroundColor, 1);
							try
							{
								for (int r = 0; r < hours.Count; ++r)
								{
									g.DrawLine(myGridlinesPen, 0,
										(float)hours[r] - 1,
										Width,
										(float)hours[r] - 1);
									g.DrawLine(p, 0,
										(float)hours[r],
										Width,
										(float)hours[r]);
									g.DrawLine(myGridlinesPen, 0,
										(float)hours[r] + 1,
										Width,
										(float)hours[r] + 1);
								}
							}
							finally
							{
								if (p != null)
									p.Dispose();
							}
						}
					}
				}

				// Drawing the mark in small font at the top/bottom
				// corner, depending on the sorting order.
				// The rectangle's upper left corner is at half the
				// row height to the right of the border and by
				// half the rowHeight (under current settings) below
				// the top/bottom border of the grid, depending on sorting order.
				if (OnLastBar)
				{
					// Builds a tile rowHeight/2+1 wide whose left rowHeight/4+1 pixels are dark.
					// Tiling it across the reserved quarter-row strip gives the striped last-bar
					// marker; for example, rowHeight 20 gives an 11x6 tile with a 6-pixel dark
					// block.
					Bitmap gradTextureBitmap =
						new Bitmap(myRowHeight/2 + 1, myRowHeight/4 + 1);
					Graphics grad = Graphics.FromImage(gradTextureBitmap);
					grad.FillRectangle(SystemBrushes.Control,
					                   0, 0, grad.VisibleClipBounds.Width,
					                   grad.VisibleClipBounds.Height);
					grad.FillRectangle(SystemBrushes.ControlDarkDark,
					                   0, 0, myRowHeight/4 + 1,
					                   myRowHeight/4 + 1);
					grad.Dispose();
					Brush gradTextureBrush = new TextureBrush(gradTextureBitmap);
					if (mySortAscending)
						g.FillRectangle(gradTextureBrush,
					                0,
					                Height - myRowHeight/4 - 1, Width,
					                myRowHeight/4 + 1);
					else
						g.FillRectangle(gradTextureBrush,
					    	            0, 0, Width, myRowHeight/4 + 1);
					gradTextureBrush.Dispose();
					gradTextureBitmap.Dispose();
				}

				// This last part is only used if the end of data is specifically within the
				// grid display area.
				if (tillEnd)
				{
					// Paint end of data message.
					float line = mySortAscending?
						Height - myRowHeight - end*myRowHeight -
						(OnLastBar?myRowHeight/4 : 0):
						end*myRowHeight + (OnLastBar?myRowHeight/4 : 0);
					// The end-of-data row is blanked with the background color and labelled. When
					// head was met at step ct, end is ct+1, the row just past the oldest bar.
					RectangleF rect = new RectangleF(0,
						line + 1, Width, myRowHeight - 1);
					using (Brush b = new SolidBrush(myBackgroundColor))
					{
						g.FillRectangle(b, rect);
					}
					format.Alignment = StringAlignment.Center;
					rect.Inflate(-2, -2);
					g.DrawString("<END OF DATA>", Font, SystemBrushes.WindowText,
						rect, format);
					
				}

				// Status badge in the right-hand corner opposite the newest bar: the bottom in
				// descending order, the top in ascending order. Other status codes draw nothing.
				switch (myStatusCode)
				{
					case StatusCode.Processing:
					{
						SizeF downloadingStringSize = g.MeasureString("Downloading", Font);
						Rectangle rect = new Rectangle(Width - (int)downloadingStringSize.Width - 1,
							                           mySortAscending ? 1 : Height - (int)downloadingStringSize.Height - 1,
						                               (int)downloadingStringSize.Width,
						                               (int)downloadingStringSize.Height);
						g.FillRectangle(Brushes.Yellow, rect);
						g.DrawRectangle(Pens.Gold, rect);
						rect.Location += new Size(2, 1);
						rect.Inflate(+1,+1);
						g.DrawString("Downloading", Font, Brushes.Blue, rect);
						break;
					}
					case StatusCode.Error:
					{
						SizeF errorStringSize = g.MeasureString("Error", Font);
						Rectangle rect = new Rectangle(Width - (int)errorStringSize.Width - 1,
							                           mySortAscending ? 1 : Height - (int)errorStringSize.Height - 1,
						                               (int)errorStringSize.Width,
						                               (int)errorStringSize.Height);
						g.FillRectangle(Brushes.Red, rect);
						g.DrawRectangle(Pens.DarkRed, rect);
						rect.Location += new Size(2, 1);
						rect.Inflate(+1,+1);
						g.DrawString("Error", Font, Brushes.White, rect);
						break;
					}
				}

				// Re-applies the tooltip for the current mouse position, since the rectangles
				// under it may have changed in this paint.
				Point p1 = PointToClient(MousePosition);
				if (myTTRegion.IsVisible(p1,g))
					myToolTip.SetToolTip(this, GetToolTipText(p1));
				else
					myToolTip.SetToolTip(this, "");

			}
			else
			{
				myToolTip.SetToolTip(this, "");
			}
			base.OnPaint(e);
		}
		#endregion

		#region Data handling
		/// <summary>
		/// The data subscriptions and the idle timer are released on both paths; the pen, the brush
		/// and the components only when disposing.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
				GC.SuppressFinalize(this);
			DisposeOfDataIfNecessary();
			DeinitializeIdleTimer();
			if( disposing )
			{
				myTextBrush.Dispose();
				myGridlinesPen.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Unhooks the event handlers and returns the reference counts held on the series, format
		/// definition and offset. The format definition and offset are released here only while a
		/// series is attached.
		/// </summary>
		private void DisposeOfDataIfNecessary()
		{
			if (myStatus != null)
			{
				myStatus.StatusChangedEvent -= OnStatusChanged;
				myStatus = null;
			}
			if (myTimeSeries != null)
			{
				myTimeSeries.BarsInRangeChanged -= new BarsInRangeChanged(OnBarsInRangeChanged);
				myTimeSeries.FieldsChanged -= new FieldsChanged(OnFieldsChanged);
				myTimeSeries.LastTimeChanged -= new LastTimeChanged(OnLastTimeChanged);
				myTimeSeries.TimelineChanged -= new TimelineChanged(OnTimelineChanged);
				myTimeSeries.TimelineIdentityChanged -= new TimelineIdentityChanged(OnTimelineIdentityChanged);
				if (myFormatDef != null)
					myFormatDef.FormatDefChanged -= new FormatDefChanged(OnFormatDefChanged);
				if (myTZO != null)
					myTZO.TimeZoneOffsetChanged -= new TimeZoneOffsetChanged(OnTimeZoneOffsetChanged);
				myTimeSeries.DecrementRefCount();
				myTimeSeries = null;
				if (myFormatDef != null)
					myFormatDef.DecrementRefCount();
				myFormatDef = null;
				if (myTZO != null)
					myTZO.DecrementRefCount();
				myTZO = null;
			}
		}

		/// <summary>
		/// Releases the old source first, then subscribes and starts on the last bar only if all
		/// three arguments are non-null. The composite status merges the statuses of the three
		/// sources, and its initial code is taken from the series.
		/// </summary>
		public void SetDataSource(TimeSeries t, LiveFormatDef fd, TimeZoneOffset tzo)
		{
			DisposeOfDataIfNecessary();
			myTimeSeries = t;
			myFormatDef = fd;
			myTZO = tzo;

			if (myTimeSeries != null && myFormatDef != null && myTZO != null)
			{
				myTimeSeries.BarsInRangeChanged += OnBarsInRangeChanged;
				myTimeSeries.FieldsChanged += OnFieldsChanged;
				myTimeSeries.LastTimeChanged += OnLastTimeChanged;
				myTimeSeries.TimelineChanged += OnTimelineChanged;
				myTimeSeries.TimelineIdentityChanged += OnTimelineIdentityChanged;
				myFormatDef.FormatDefChanged += OnFormatDefChanged;
				myTZO.TimeZoneOffsetChanged += OnTimeZoneOffsetChanged;
				OnLastBar = true;
				myStatus = new CompositeStatus();
				myStatus.Add(myTimeSeries, myFormatDef, myTZO);
				myStatus.StatusChangedEvent += OnStatusChanged;
				myStatusCode = myTimeSeries.StatusCode;
			}
			
			// The hand cursor signals that the grid can be dragged once data is attached.
			if (myTimeSeries != null)
				this.Cursor = CustomCursors.MoveHand;
			else
				this.Cursor = Cursors.Default;
			Invalidate();
		}

		/// <summary>
		/// Releases the data source while the control stays usable, so a later SetDataSource can
		/// attach new data.
		/// </summary>
		public void CleanUp()
		{
			DisposeOfDataIfNecessary();
			myTimeSeries = null;
			myFormatDef = null;
			myTZO = null;
		}

		private StatusCode myStatusCode = StatusCode.Idle;
		private CompositeStatus myStatus = null;
		/// <summary>
		/// Stores the combined status for the badge that OnPaint draws.
		/// </summary>
		public void OnStatusChanged(StatusSource source)
		{
			myStatusCode = source.StatusCode;
			Invalidate();
		}

		public void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
		{
			Invalidate();
		}

		public void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to,
		                                 TimeSeriesField changedField)
		{
			Invalidate();

          }
        
		/// <summary>
		/// Does not repaint; it only forwards the series to FieldsChangedDelegate when one is set.
		/// </summary>
		public void OnFieldsChanged(TimeSeries source)
		{
			if (myFieldsChangedDelegate != null)
				myFieldsChangedDelegate(myTimeSeries);
		}

		/// <summary>
		/// A new timeline identity puts the view back on the newest bar.
		/// </summary>
		public void OnTimelineIdentityChanged(Timeline source)
		{
			OnLastBar = true;
			Invalidate();
		}

		public void OnLastTimeChanged(Timeline source)
		{
			Invalidate();
		}

		public void OnFormatDefChanged(LiveFormatDef source)
		{
			Invalidate();
		}

        private void OnTimeZoneOffsetChanged(TimeZoneOffset timeZoneOffset)
        {
            Invalidate();
        }

		#endregion

		#region Scrolling
		/// <summary>
		/// Moves the cursor by Steps unfiltered bars: negative values go toward older bars,
		/// positive toward newer ones. The cursor moves only on successful steps, so it stops at
		/// either end. The repaint is synchronous.
		/// </summary>
		private void Scroll(int Steps)
		{
			if (Steps == 0)
				return;

			TimeSeriesIterator last = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
			TimeSeriesIterator temp = myTimeSeries.GetSmallerOrEqualIterator(myCursorTime);
			if (Steps < 0)
			{
				for (int i = 0; i > Steps; --i)
				{
					if (DecrementTimeFiltered(temp))
						myCursorTime = temp.Time;
				}
			}
			else
			{
				for (int i = 0; i < Steps; ++i)
				{
					if (IncrementTimeFiltered(temp))
						myCursorTime = temp.Time;
				}
			}
			// On the last bar only when the walk ends at the newest bar's time.
			OnLastBar = temp.Time == last.Time;
			Refresh();
		}

		private void GridControl_FontChanged(object sender, EventArgs e)
		{
			myRowHeight = CalcRowHeight();
			Invalidate();
		}

		/// <summary>
		/// Left starts grab scrolling, right arms auto-scrolling (or a popup menu on release), and
		/// any other button cancels both modes. A left press during auto-scroll, or a right press
		/// during a grab, only cancels that mode. A double click also asks the parent to go home.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (myTimeSeries == null)
				return;

			if (e.Clicks > 1)
			{
				myParent.OnHomePressed();
			}

			if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
			{
				if (myScrollInfo.Active)
				{
					myScrollInfo.Active = false;
					Cursor = CustomCursors.MoveHand;
					Invalidate();
				}
				if (myBScrollInfo.Active)
				{
					myBScrollInfo.Active = false;
					if (myBScrollInfo.Scrolling)
					{
						myBScrollInfo.ScrollTimer.Stop();
						myBScrollInfo.ScrollTimer.Dispose();
						myBScrollInfo.ScrollTimer = null;
					}
					Cursor = CustomCursors.MoveHand;
					Invalidate();
				}
				return;
			}

			if (e.Button == MouseButtons.Left && myBScrollInfo.Active)
			{
				myBScrollInfo.Active = false;
				if (myBScrollInfo.Scrolling)
				{
					myBScrollInfo.ScrollTimer.Stop();
					myBScrollInfo.ScrollTimer.Dispose();
					myBScrollInfo.ScrollTimer = null;
				}
				Cursor = CustomCursors.MoveHand;
				return;
			}
			if (e.Button == MouseButtons.Right && myScrollInfo.Active)
			{
				myScrollInfo.Active = false;
				Cursor = CustomCursors.MoveHand;
				return;
			}

			if (e.Button == MouseButtons.Left)
			{
                Cursor = CustomCursors.MoveHandGrabbing;
                myScrollInfo.Active = true;
                myScrollInfo.Delta = 0;
                myScrollInfo.StartingPoint = new Point(e.X, e.Y);
			}
			else
			{
				myBScrollInfo.Active = true;
				myBScrollInfo.Scrolling = false;
				myBScrollInfo.Delta = 0;
				myBScrollInfo.ToScroll = 0;
				myBScrollInfo.StartingPoint = new Point(e.X, e.Y);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (myTimeSeries == null)
				return;

			if (myScrollInfo.Active)
			{
                // Whole rows moved since the press, with integer division toward zero. Only the
                // change against the previous Delta is applied, so each row is stepped once.
                int delta = (e.Y - myScrollInfo.StartingPoint.Y) / myRowHeight;

				if (delta == myScrollInfo.Delta)
					return;

				TimeSeriesIterator last = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
				TimeSeriesIterator temp = myTimeSeries.GetSmallerOrEqualIterator(myCursorTime);
				// In descending order, dragging down steps to newer bars and dragging up to older
				// ones; ascending order reverses this. These steps use the iterator directly
				// rather than the filtered helpers.
				if (delta < myScrollInfo.Delta)
				{
					if (mySortAscending)
					{
						for (int i = myScrollInfo.Delta; i > delta; --i)
						{
							temp.Increment();
							if (!temp.IsAtHead())
								myCursorTime = temp.Time;
						}
					}
					else
					{
						for (int i = myScrollInfo.Delta; i > delta; --i)
						{
							temp.Decrement();
							if (!temp.IsAtHead())
								myCursorTime = temp.Time;
						}
					}
				}
				else
				{
					if (mySortAscending)
					{
						for (int i = myScrollInfo.Delta; i < delta; ++i)
						{
							temp.Decrement();
							if (!temp.IsAtHead())
								myCursorTime = temp.Time;
						}
					}
					else
					{
						for (int i = myScrollInfo.Delta; i < delta; ++i)
						{
							temp.Increment();
							if (!temp.IsAtHead())
								myCursorTime = temp.Time;
						}

					}
				}
				OnLastBar = temp.Time == last.Time;
				myScrollInfo.Delta = delta;
				Refresh();
				return;
			}

			// Auto-scroll begins only after the pointer moves vertically past the system drag
			// height. From then on, Delta follows the pixel offset and the 100 ms timer turns it
			// into rows.
			if (myBScrollInfo.Active)
			{
				if (myBScrollInfo.Scrolling)
				{
                    myBScrollInfo.Delta = e.Y - myBScrollInfo.StartingPoint.Y;
				}
				else if (Math.Abs(e.Y - myBScrollInfo.StartingPoint.Y) >= SystemInformation.DragSize.Height)
				{
					myBScrollInfo.Scrolling = true;
					myBScrollInfo.ScrollTimer = new Timer();
					myBScrollInfo.ScrollTimer.Interval = 100;
					myBScrollInfo.ScrollTimer.Tick += new EventHandler(ScrollTimerHandler);
					myBScrollInfo.ScrollTimer.Start();
					Cursor = CustomCursors.MoveHandWithArrow;
				}
			}
			else
			{
				// When not scrolling, the tooltip comes from the rectangles recorded at the last
				// paint and is set only when its text differs.
				string s = null;
				Graphics g = CreateGraphics();
				try
				{
					if (myTTRegion.IsVisible(e.Location, g))
						s = GetToolTipText(e.Location);
				}
				finally
				{
					if (g != null)
						g.Dispose();
				}
				if (myToolTip.GetToolTip(this) != s)
					myToolTip.SetToolTip(this, s);
			}
		}

		/// <summary>
		/// Ends a grab. A right release shows the popup menu unless auto-scrolling had actually
		/// started. Afterwards the auto-scroll state and its timer are torn down.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (myTimeSeries == null)
				return;

			if (myScrollInfo.Active)
			{
				myScrollInfo.Active = false;
				Cursor = CustomCursors.MoveHand;
			}

			if (e.Button == MouseButtons.Right)
			{
				if (!myBScrollInfo.Active || !myBScrollInfo.Scrolling)
				{
					if (myPopupMenuItemsDelegate != null)
					{
						ContextMenu items = new ContextMenu(myPopupMenuItemsDelegate());
						if (items != null)
							items.Show(this, new System.Drawing.Point(e.X, e.Y));
					}
				}
			}

			if (myBScrollInfo.Active)
			{
				myBScrollInfo.Active = false;
				if (myBScrollInfo.Scrolling)
				{
					myBScrollInfo.ScrollTimer.Stop();
					myBScrollInfo.ScrollTimer.Dispose();
					myBScrollInfo.ScrollTimer = null;
				}
				Cursor = CustomCursors.MoveHand;
			}
		}

		/// <summary>
		/// Each tick adds the current pixel offset to ToScroll, and once that reaches half a row,
		/// whole rows are scrolled with the remainder kept. Example with rowHeight 20 and Delta 15:
		/// tick 1 gives 15 and Scroll(0) does nothing; tick 2 gives 30, one row is scrolled and 10
		/// remains. A larger offset scrolls faster.
		/// </summary>
		private void ScrollTimerHandler(object sender, EventArgs e)
		{
			if (!myBScrollInfo.Active)
				return;
			myBScrollInfo.ToScroll +=
				myBScrollInfo.Delta;
			if (Math.Abs(myBScrollInfo.ToScroll) < myRowHeight/2)
				return;
			// Dragging down gives a positive offset, which means older bars in descending order
			// and newer ones in ascending order.
			Scroll(mySortAscending ? (myBScrollInfo.ToScroll /
				myRowHeight) : -myBScrollInfo.ToScroll /
				myRowHeight);
			myBScrollInfo.ToScroll %= myRowHeight;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (myTimeSeries == null)
				return;

			// One wheel notch is 120 units, and the step count is notches times the system's wheel
			// lines, negated in ascending order. One notch forward with 3 lines scrolls 3 bars
			// newer in descending order; a delta below 120 gives zero.
			if (e.Delta != 0)
				Scroll((mySortAscending ? -e.Delta : e.Delta)/
					120*SystemInformation.MouseWheelScrollLines);
		}

		/// <summary>
		/// Claims the navigation keys so that they reach OnKeyDown instead of moving focus.
		/// </summary>
		protected override bool IsInputKey(Keys k)
		{
			return base.IsInputKey(k) || k == Keys.Up || k == Keys.Down
				|| k == Keys.PageUp || k == Keys.PageDown
				|| k == Keys.Home || k == Keys.Apps;
		}

		/// <summary>
		/// Keys act in screen terms: the key toward older rows (Down in descending order, Up in
		/// ascending) steps back one unfiltered bar, the opposite key steps forward, and paging
		/// moves up to Height/rowHeight bars. Home defers to the parent, and Apps opens the popup
		/// at the control's corner.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (myTimeSeries == null)
				return;

			if (e.KeyCode == Keys.Home)
			{
				myParent.OnHomePressed();
			}
			if (e.KeyCode == Keys.Down && !mySortAscending ||
				e.KeyCode == Keys.Up && mySortAscending)
			{
				TimeSeriesIterator temp = myTimeSeries.GetSmallerOrEqualIterator(myCursorTime);
				TimeSeriesIterator last = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
				// Nothing changes when no older unfiltered bar exists.
				if (!DecrementTimeFiltered(temp))
					return;
				myCursorTime = temp.Time;
				OnLastBar = temp.Time == last.Time;
				Refresh();
			}
			if (e.KeyCode == Keys.Up && !mySortAscending ||
				e.KeyCode == Keys.Down && mySortAscending)
			{
				TimeSeriesIterator temp = myTimeSeries.GetSmallerOrEqualIterator(myCursorTime);
				TimeSeriesIterator last = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
				if (!IncrementTimeFiltered(temp))
					return;
				myCursorTime = temp.Time;
				OnLastBar = temp.Time == last.Time;
				Refresh();
			}
			if (e.KeyCode == Keys.PageDown && !mySortAscending ||
				e.KeyCode == Keys.PageUp && mySortAscending)
			{
				TimeSeriesIterator temp = myTimeSeries.GetSmallerOrEqualIterator(myCursorTime);
				TimeSeriesIterator last = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
				if (temp.IsAtHead())
					return;
				// Paging back: the cursor keeps the bar reached before each step and stops early
				// at head.
				for (int i = 0; i < (Height/myRowHeight) && (!temp.IsAtHead()); ++i)
				{
					myCursorTime = temp.Time;
					DecrementTimeFiltered (temp);
				}
				OnLastBar = temp.Time == last.Time;
				Refresh();
			}
			if (e.KeyCode == Keys.PageUp && !mySortAscending ||
				e.KeyCode == Keys.PageDown && mySortAscending)
			{
				TimeSeriesIterator temp = myTimeSeries.GetSmallerOrEqualIterator(myCursorTime);
				TimeSeriesIterator last = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
				// Paging forward stops as soon as no newer unfiltered bar exists.
				for (int i = 0; i < (Height/myRowHeight); ++i)
				{
                    myCursorTime = temp.Time;
					bool skip = IncrementTimeFiltered(temp);
					if (!skip)
						break;
                }
				OnLastBar = temp.Time == last.Time;
				Refresh();
			}
			if (e.KeyCode == Keys.Apps && myPopupMenuItemsDelegate != null)
			{
				ContextMenu items = new ContextMenu(myPopupMenuItemsDelegate());
				if (items != null)
					items.Show(this, new System.Drawing.Point(0, 0));
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// Letters, digits, symbols and punctuation go to the parent; other characters are
			// ignored.
			if (Char.IsLetterOrDigit(e.KeyChar) || Char.IsSymbol(e.KeyChar)
				|| Char.IsPunctuation(e.KeyChar))
			{
				myParent.OnAlNumPressed(e.KeyChar);
			}
		}

		/// <summary>
		/// Steps back past bars that the filter rejects. Returns false without moving if the
		/// iterator starts at head, and otherwise false only when the stepping ran onto head.
		/// </summary>
		protected bool DecrementTimeFiltered(TimeSeriesIterator it)
		{
			// Check first for head 
			if (it.IsAtHead())
				return false;
			// No filter? Decrement!
			if (myFilterDataDelegate == null)
				it.Decrement();
			else
			{
				do
				{
					it.Decrement();
				}
				while (!it.IsAtHead() && myFilterDataDelegate(it));
			}
			// Return whether the iterator is off the head.
			return (!it.IsAtHead());
		}

		// Bool: does old time != new time? If old == new,
		// iterator is on head.
		protected bool IncrementTimeFiltered(TimeSeriesIterator it)
		{
			// No filter?
			if (myFilterDataDelegate == null)
				return it.Increment();
			// Else apply filter and remain inside the bounds.
			do
			{
				// Forward counterpart: Increment returning false means there is no newer bar,
				// which ends the search with false even if filtered bars were passed on the way.
				if (!it.Increment())
					return false;
			}
			while (myFilterDataDelegate(it));
			return true;
		}
		#endregion


		#region Current time, idle timer, etc...
		/// <summary>
		/// Every actual change of the cursor, whether from painting, scrolling or SetTime, restarts
		/// the idle count.
		/// </summary>
		private DateTime myCursorTime
		{
			get { return myInternalCursorTime; }
			set
			{
				if (myInternalCursorTime != value)
				{
					ResetIdleCount();
					myInternalCursorTime = value;
				}
			}
		}

		private void InitializeIdleTimer()
		{
			myIdleTimer = new Timer();
			myIdleTimer.Tick += OnIdleTimerTick;
			myIdleTimer.Interval = 60000;
			myIdleTimer.Start();
		}

		private void DeinitializeIdleTimer()
		{
			if (myIdleTimer != null)
			{
				myIdleTimer.Stop();
				myIdleTimer.Dispose();
				myIdleTimer = null;
			}
		}

		public void ResetIdleCount()
		{
			myIdleCount = 0;
		}

		/// <summary>
		/// Counts minutes spent off the last bar, and after 30 consecutive ones asks the parent to
		/// go home. A tick while on the last bar clears the count.
		/// </summary>
		private void OnIdleTimerTick(object sender, EventArgs e)
		{
			if (myOnLastBar)
			{
				myIdleCount = 0;
				return;
			}
			myIdleCount++;
			// If 30 minutes pass and we're not on the last bar,
			// then we scroll to current time.
			if (myIdleCount >= 30)
			{
				myIdleCount = 0;
				myParent.OnHomePressed();
			}
		}
        #endregion

		#region Tooltips
		/// <summary>
		/// Called at the start of each paint, so only cells drawn by that paint carry tooltips.
		/// </summary>
		private void ClearToolTips()
		{
			myTTRegion.MakeEmpty();
			myTTRects.Clear();
		}
		
		private void AddToolTip(Rectangle rect, string text)
		{
			myTTRects.Add(new Pair(rect, text));
			myTTRegion.Union(rect);
		}

		/// <summary>
		/// The first containing rectangle wins. Returns an empty string when none contains the
		/// point.
		/// </summary>
		private string GetToolTipText(Point pt)
		{
			foreach (Pair p in myTTRects)
			{
				if (((Rectangle)p.First).Contains(pt))
					return (string)p.Second;
			}
			return "";
		}
		#endregion
	}
}
