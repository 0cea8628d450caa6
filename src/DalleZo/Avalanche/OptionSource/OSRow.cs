/*
 * Adapts one option-source record to the grid's row interface: it formats field values for cells,
 * chooses a theme cell-kit for each cell, and draws full-span empty rows and the small status and
 * marker glyphs. The constructor subscribes to the record's data changes and to its inner
 * instrument's field and status events, and Dispose removes those same handlers. Field-change
 * events turn into cell invalidations through the GUI proxy and restart one of three timers
 * (last-price flash, new high, new low). DrawCell then reads each timer's Enabled state to pick a
 * highlight kit. The previous net change, high and low are kept between events to detect direction
 * changes and new extremes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// OptionSource grid data provider
	/// </summary>
	public class OSRow : IOSRow, IDisposable
	{
		/// <summary>
		/// Three separate timers, so that a flash, a new high and a new low can be highlighted
		/// independently and overlap in time; DrawCell treats a cell as highlighted while the
		/// matching timer is Enabled.
		/// </summary>
		private CommonTimer myFlashTimer;
		private CommonTimer myNewHighTimer;
		private CommonTimer myNewLowTimer;
		/// <summary>
		/// Sign of the last net-change move (-1, 0 or +1) set by setFlashing; DrawCell uses it to
		/// choose the FlashUp, FlashDown or FlashZero kit.
		/// </summary>
		private int myFlashingDirection;
        /// <summary>
        /// Set by the grid through GUIProxy; it may be null until then, and every event handler
        /// returns early while it is null or the row is not visible.
        /// </summary>
        private GridControlRow myGUIProxy;
		private OSDataSource myParent;
		private IOSRecord myRecord;
		/// <summary>
		/// NaN means no value seen yet; NaN compares false with any number, so the first real high
		/// or low only seeds these fields and is not reported as a new extreme.
		/// </summary>
		private double myPrevNetChange = double.NaN;
		private double myPrevHigh = double.NaN;
		private double myPrevLow = double.NaN;

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="aParent"></param>
		/// <param name="osRecord"></param>
		public OSRow(OSDataSource aParent, IOSRecord osRecord)
		{
			this.myParent = aParent;
			this.myRecord = osRecord;
			// The instrument events are attached only if an instrument exists now; Dispose checks
			// InnerInstrument again before detaching them.
			this.myRecord.DataChanged += OnRecordDataChanged;
			if(this.myRecord.InnerInstrument != null)
			{
				this.myRecord.InnerInstrument.FieldsChangedEvent += OnFieldsChanged_InvalidateCells;
				this.myRecord.InnerInstrument.StatusChangedEvent += OnStatusChanged;
			}
			
			// Init timers
			this.myFlashTimer = new CommonTimer(250, OnFlashTimerTick);
            // Circular is turned off on all three timers, and each interval is given to the
            // CommonTimer constructor: 250 for the flash and 5000 for new high and new low.
            this.myFlashTimer.Circular = false;
            this.myNewHighTimer = new CommonTimer(5000, OnNewHighTimerTick);
            this.myNewHighTimer.Circular = false;
            this.myNewLowTimer = new CommonTimer(5000, OnNewLowTimerTick);
            this.myNewLowTimer.Circular = false;
		}

		/// <summary>
		/// Dispose OSRow
		/// </summary>
		public void Dispose()
		{
			// A second call finds myRecord null and does nothing.
			if (this.myRecord != null)
			{
				if (this.myRecord.InnerInstrument != null)
				{
					this.myRecord.InnerInstrument.FieldsChangedEvent -= OnFieldsChanged_InvalidateCells;
					this.myRecord.InnerInstrument.StatusChangedEvent -= OnStatusChanged;
				}
				this.myRecord.DataChanged -= OnRecordDataChanged;
				// Once the record is cleared, IsActive, CreateSnapshot and DropSnapshot see a null
				// record and take their null branch.
				this.myRecord = null;
			}
		}

		/// <summary>
		/// Inner OS record's symbol
		/// </summary>
		public string Symbol
		{
			get { return this.myRecord.Symbol; }
		}

		/// <summary>
		/// Is this OptionRow
		/// </summary>
		public bool IsOptionRow
		{
			get { return this.myRecord is OSOptionRecord; }
		}

		/// <summary>
		/// Is this UnderlyingRow
		/// </summary>
		public bool IsUnderlyingRow
		{
			get 
			{ 
				// Only a futures record can be the underlying; every other record type, including
				// null, gives false.
				OSFuturesRecord rec = this.myRecord as OSFuturesRecord;
				if (rec==null) return false;
				return rec.IsUnderlying;
			}
		}

		/// <summary>
		/// Is this TotalRow
		/// </summary>
		public bool IsTotalRow
		{
			get { return this.myRecord is OSTotalRecord; }
		}

		/// <summary>
		/// Is this EmptyRow
		/// </summary>
		public bool IsEmptyRow
		{
			get { return this.myRecord is OSEmptyRecord; }
		}

		/// <summary>
		/// Current row's active state
		/// </summary>
		public bool IsActive
		{
			get { return this.myRecord == null ? false : this.myRecord.IsActive; }
			set 
			{
				// An unchanged value returns before RowChanged, so setting the same state again
				// does not repaint.
				if (this.myRecord == null || value == IsActive)
					return;
				this.myRecord.IsActive = value;
				this.myGUIProxy.RowChanged();
			}
		}

		/// <summary>
		/// Builds one set of column indices to invalidate from all changed fields, then restarts
		/// timers and sends a single CellChanged. Because it returns early while the row is hidden,
		/// the stored previous high and low are not updated during that time.
		/// </summary>
		private void OnFieldsChanged_InvalidateCells(Record record, RecordField[] flds)
		{
            if (this.myGUIProxy == null || !this.myGUIProxy.IsVisible())
				return;

			IndexCollection cols = new IndexCollection();
			bool setFlashing = false;
            bool setNewHigh = false;
            bool setNewLow = false;
			bool setPainting = false;
			foreach(RecordField fld in flds)
			{
				// Only fields that have a visible column (a non-negative index) add their own
				// column; the LAST, NET_CHANGE, HIGH and LOW branches below run even when that
				// field has no visible column.
				int colIdx = myParent.GetVisibleColumnIndexFor(fld);
				if(colIdx >= 0)
					cols.Add(colIdx);

				// A LAST update invalidates the themed flash columns now; setFlashing below
				// computes the direction and starts the flash timer.
				if(fld == StandardRecordFields.LAST)
				{
					setFlashing = true;
					cols.Add(this.getFlashingColumns());
				}
				else if(fld == StandardRecordFields.NET_CHANGE)
				{
					// The value read is cast through Price to double; an unset price yields NaN,
					// which ExtSign handles.
					double curNC = (double)((Price)ReadNetChange());
					// myPrevNetChange is written only in setFlashing. For example, if it holds NaN
					// and the current net change is 0.5, ExtSign gives -2 against 1 and the
					// colored columns are repainted.
					setPainting = (ExtSign(this.myPrevNetChange) != ExtSign(curNC));
					if (setPainting) 
						cols.Add(this.getColoredColumns());
				}
				else if (fld == StandardRecordFields.HIGH)
				{
					double curHigh = (double)((Price)this.ReadHigh());
					// Example: with a stored high of 10.0, a value of 10.5 marks a new high and
					// stores 10.5; a later NaN neither marks one nor overwrites the 10.5.
					if(curHigh > this.myPrevHigh)
					{
						setNewHigh = true;
						cols.Add(this.getNewHLColumns(HighLow.High));
					}
					if(!double.IsNaN(curHigh))
						this.myPrevHigh = curHigh;
				}
				else if (fld == StandardRecordFields.LOW)
				{
					double curLow = (double)((Price)this.ReadLow());
					if(curLow < this.myPrevLow)
					{
						setNewLow = true;
						cols.Add(this.getNewHLColumns(HighLow.Low));
					}
					if(!double.IsNaN(curLow))
						this.myPrevLow = curLow;
				}
			}

			// Timers are restarted after the loop, so a batch with several LAST changes restarts
			// the flash timer once.
			if(setFlashing)
				this.setFlashing();
			if(setNewHigh)
				this.setNewHigh();
			if(setNewLow)
				this.setNewLow();

			// The collection may hold the same index more than once, for example when LAST is
			// itself the flash column.
			this.myGUIProxy.CellChanged(cols);
		}

		private void OnStatusChanged(StatusSource s)
		{
            if (this.myGUIProxy == null || !this.myGUIProxy.IsVisible())
				return;

			// A status change repaints only column 0, where the symbol cell draws the status dot.
			this.myGUIProxy.CellChanged(0);
		}

		private void OnRecordDataChanged(IOSRecord source)
		{
            if (this.myGUIProxy == null || !this.myGUIProxy.IsVisible())
				return;

			this.myGUIProxy.RowChanged();
		}

		/// <summary>
		/// Maps NaN to -2, a value distinct from Math.Sign's -1, 0 and 1, so moving between no
		/// value and any value counts as a sign change.
		/// </summary>
		private int ExtSign(double d)
		{
			if (double.IsNaN(d))
				return -2;
			return Math.Sign(d);
		}

		private void setFlashing()
		{
			// A NaN net change leaves both the direction and the timer untouched.
			double currNc = (double)((Price)ReadNetChange());
			if (double.IsNaN(currNc)) return;
			// The first real value is stored without starting a flash, because there is nothing to
			// compare it with yet.
			if (double.IsNaN(this.myPrevNetChange)) 
			{
				myPrevNetChange = currNc;
				return;
			}
			// Example: going from 1.25 to 1.50 gives +1 and the FlashUp kit; an unchanged value
			// gives 0 and the FlashZero kit.
			this.myFlashingDirection = Math.Sign(currNc - myPrevNetChange);
			this.myPrevNetChange = currNc;
			this.myFlashTimer.Restart();
		}

		private void setNewHigh()
		{
			this.myNewHighTimer.Restart();
		}

		private void setNewLow()
		{
			this.myNewLowTimer.Restart();
		}

		/// <summary>
		/// Each tick handler repaints the affected columns so that DrawCell evaluates the timer's
		/// Enabled state again.
		/// </summary>
		private void OnFlashTimerTick(object sender, EventArgs e)
		{            
            if (this.myGUIProxy == null || !this.myGUIProxy.IsVisible())
				return;
            this.myGUIProxy.CellChanged(this.getFlashingColumns());
		}

		private void OnNewHighTimerTick(object sender, EventArgs e)
		{
            if (this.myGUIProxy == null || !this.myGUIProxy.IsVisible())
				return;
			this.myGUIProxy.CellChanged(this.getNewHLColumns(HighLow.High));
		}

		private void OnNewLowTimerTick(object sender, EventArgs e)
		{
            if (this.myGUIProxy == null || !this.myGUIProxy.IsVisible())
				return;
			this.myGUIProxy.CellChanged(this.getNewHLColumns(HighLow.Low));
		}

		/// <summary>
		/// Gets inner OS record
		/// </summary>
		public IOSRecord InnerOSRecord
		{
			get{return myRecord;}
		}

		/// <summary>
		/// Read row's field value
		/// </summary>
		/// <param name="fld"></param>
		/// <returns></returns>
		public object ReadFieldValue(RecordField fld)
		{
			// The print-page flag is passed to the record; the formatted and link readers below
			// pass the same flag.
			return this.myRecord.ReadFieldValue(fld, myParent.InPrintPage);
		}

		// ---- GridControl.IRow impl ----

		/// <summary>
		/// Current GridControlRow's proxy
		/// </summary>
        public GridControlRow GUIProxy
		{
			get{ return myGUIProxy; }
			set{ myGUIProxy = value; }
		}

		/// <summary>
		/// Gets current row's draw style
		/// </summary>
		/// <returns></returns>
		public ERowDrawStyle GetRowDrawStyle()
		{
			// Only empty rows span the full width; MeasureRow and DrawRow do nothing for any other
			// row type.
			return this.IsEmptyRow ? ERowDrawStyle.FullspanEmpty : ERowDrawStyle.Normal;
		}

		/// <summary>
		/// Gets script row height
		/// </summary>
		/// <param name="rdInfo"></param>
		/// <returns></returns>
		public Size MeasureRow(SRowDrawInfo rdInfo)
		{
			// Normal rows report a zero size here; their cells are measured by MeasureCell.
			if (!IsEmptyRow)
				return new Size(0,0);

			CellKitPair ckp = this.GetCellKitPair(rdInfo.rowIndex);
			ckp.FontResizeRatio = rdInfo.grid.FontResizeRatio;
			string rdata = getRowData();
			return ckp.Measure(rdInfo.g, rdata);
		}

		/// <summary>
		/// Draw row title
		/// </summary>
		/// <param name="rdInfo"></param>
		public void DrawRow(SRowDrawInfo rdInfo)
		{
			if (!this.IsEmptyRow)
				return;

			// DrawRow always takes the kit for row index 0, while MeasureRow uses rdInfo.rowIndex.
			CellKitPair ckp = this.GetCellKitPair(0);
			ckp.FontResizeRatio = rdInfo.grid.FontResizeRatio;
			ckp.HorizontalAlignment = EHorAlign.Left;
            ckp.Draw(rdInfo.g, rdInfo.drawRect, this.getRowData(), rdInfo.isSelected);
		}

		/// <summary>
		/// Fast calc row height
		/// </summary>
		/// <param name="g"></param>
		/// <param name="fontResizeRatio"></param>
		/// <returns></returns>
		public int QuickRowHeight(UniGraphics g, float fontResizeRatio)
		{
			CellKitPair ckp = this.GetCellKitPair(0);
			ckp.FontResizeRatio = fontResizeRatio;
			// Measuring an empty string gives the line height of the scaled font without depending
			// on any cell text.
			return ckp.Measure(g, "").Height;
		}

		/// <summary>
		/// Picks the base kit by record type: the title kit for total rows, the empty kit for empty
		/// rows, and the default kit for the rest.
		/// </summary>
		private CellKitPair GetCellKitPair(int rowIndex)
		{
			if (this.IsTotalRow)
				return this.myParent.ThemeKitCollection.GetTitle(rowIndex);
			else if (this.IsEmptyRow)
				return this.myParent.ThemeKitCollection.GetEmpty(rowIndex);
			return this.myParent.ThemeKitCollection.GetDefault(rowIndex);
		}

		/// <summary>
		/// Simple string data
		/// </summary>
		/// <param name="colExtId"></param>
		/// <returns></returns>
		public string GetCellContentAsString(object colExtId)
		{
			return this.getData(colExtId);
		}

		/// <summary>
		/// DDE link data
		/// </summary>
		/// <param name="colExtId"></param>
		/// <returns></returns>
		public string GetCellContentAsLink(object colExtId)
		{
			return getLink(colExtId);
		}

		/// <summary>
		/// RTD data
		/// </summary>
		/// <param name="colExtId"></param>
		/// <returns></returns>
		public string GetCellContentAsRtdLink(object colExtId)
		{
			return getRtdLink(colExtId);
		}

		private bool IsLASTColumn(SOSColumn qCol)
		{
			return (qCol.fld==StandardRecordFields.LAST);
		}

		/// <summary>
		/// A null column id means the cell has no option-source column; a non-null id is cast and
		/// throws if it is not an SOSColumn.
		/// </summary>
		private bool IsLASTColumn(object extColId)
		{
			if (extColId==null)
				return false;
			else return IsLASTColumn((SOSColumn)extColId);
		}

		/// <summary>
		/// Only empty rows have row-level text, the symbol formatted with the print flag off; every
		/// other row gets an empty string.
		/// </summary>
		private string getRowData()
		{
			if (IsEmptyRow)
				return this.myRecord.ReadFormattedFieldValue(StandardRecordFields.SYMBOL, false);

			return "";
		}

		/// <summary>
		/// getData, getLink and getRtdLink share the same pattern: an empty string for a null
		/// column, otherwise a cast to SOSColumn and a lookup of its field.
		/// </summary>
		private string getData(object colExtId)
		{
			if (colExtId == null)
				return "";
			SOSColumn col = (SOSColumn)colExtId;
			return this.getFieldData(col.fld);
		}

		private string getFieldData(RecordField fld)
		{
			return this.myRecord.ReadFormattedFieldValue(fld, myParent.InPrintPage);
		}

		private string getLink(object colExtId)
		{
			if (colExtId == null)
				return "";
			SOSColumn col = (SOSColumn)colExtId;
			return this.getFieldLink(col.fld);
		}

		private string getFieldLink(RecordField fld)
		{
			return this.myRecord.GetDDELink(fld);
		}

		private string getRtdLink(object colExtId)
		{
			if (colExtId == null)
				return "";
			SOSColumn col = (SOSColumn)colExtId;
			return this.myRecord.GetRTDLink(col.fld);
		}

		private int myTestGetLastSuffixCounter = 0;
		private string testGetLastSuffix()
		{
			++this.myTestGetLastSuffixCounter;
			this.myTestGetLastSuffixCounter %= 4;
			if(this.myTestGetLastSuffixCounter == 0)
				return "s";
			if(this.myTestGetLastSuffixCounter == 1)
				return "f";
			if(this.myTestGetLastSuffixCounter == 2)
				return "sf";
			return "";
		}

		/// <summary>
		/// With no column both suffixes are null and the result is false, so callers fall back to
		/// drawing or measuring without a suffix.
		/// </summary>
		private bool getSuffixInfo(object extColId, out string maxSuffix, out string curSuffix)
		{
			if(extColId != null)
			{
				SOSColumn qCol = (SOSColumn)extColId;
				return this.getSuffixInfo(qCol.fld, out maxSuffix, out curSuffix);
			}
			maxSuffix = curSuffix = null;
			return false;
		}

		private bool getSuffixInfo(RecordField fld, out string maxSuffix, out string curSuffix)
		{
			// With no inner instrument a null record is passed to InstrumentUtility.GetSuffixInfo.
			Record iRec = this.myRecord.InnerInstrument != null ? this.myRecord.InnerInstrument.GetInnerRecord() : null;
			return InstrumentUtility.GetSuffixInfo(fld, iRec, out maxSuffix, out curSuffix); 
		}

		private void drawStatusHint(SCellDrawInfo cdInfo)
		{
			if (this.myRecord.InnerInstrument == null)
				return;
			// Places a 5 by 5 dot 10 pixels left of the cell's right edge and 5 pixels below its
			// top.
			int x = cdInfo.drawRect.Right - 10;
			int y = cdInfo.drawRect.Top + 5;
			int width = 5;
			int height = 5;
			UniBrush br = null;
			// Only error (red) and warning (orange) draw a dot; any other status draws nothing,
			// and the brush is created only for those two cases.
			switch (this.myRecord.InnerInstrument.StatusCode)
			{
				case StatusCode.SC_ERROR:
					br = new UniBrush(Color.Red);
					cdInfo.g.FillEllipse(br, x, y, width, height);
					break;
				case StatusCode.SC_WARNING:
					br = new UniBrush(Color.Orange);
					cdInfo.g.FillEllipse(br, x, y, width, height);
					break;
			}
			if (br != null) br.Dispose();
		}

		/// <summary>
		/// Draw small asterisk in the top left corner of the cell to indicate that ISD maybe is different from the row
		/// </summary>
		private void drawSmallAsterisk(SCellDrawInfo cdInfo)
		{
			// Places a 5 by 5 square 10 pixels right of the cell's left edge and 5 pixels below
			// its top, filled with semi-transparent orange.
			int x = cdInfo.drawRect.Left + 10;
			int y = cdInfo.drawRect.Top + 5;
			int width = 5;
			int height = 5;
			using (UniBrush br = new UniBrush(Color.Orange))
			{
				Rectangle rect = new Rectangle(new Point(x, y), new Size(width, height));
				cdInfo.g.FillRectangleTransparent(br, rect);
			}
		}

		/// <summary>
		/// Return cell content size (in pixels)
		/// </summary>
		/// <param name="cdInfo"></param>
		/// <returns></returns>
		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			// Measures with the base kit only; the highlight and direction kits chosen in DrawCell
			// do not affect the measured size.
			CellKitPair ckp = this.GetCellKitPair(cdInfo.rowIndex);
			ckp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			string data = this.getData(cdInfo.extColId);
			string maxSuffix, curSuffix;
			// The out arguments are passed here in the reverse order of the signature, so the
			// first suffix returned is bound to curSuffix; DrawCell passes them in signature order.
			bool hasSuffix = this.getSuffixInfo(cdInfo.extColId, out curSuffix, out maxSuffix);
			Size sz;
			if (hasSuffix)
				sz = ckp.Measure(cdInfo.g, data, curSuffix);
			else
				sz = ckp.Measure(cdInfo.g, data);
			return sz;
		}

		/// <summary>
		/// Draw cell content 
		/// </summary>
		/// <param name="cdInfo"></param>
		public void DrawCell(SCellDrawInfo cdInfo)
		{
			// Select correct cellKitPair
			CellKitPair ckp = this.GetCellKitPair(cdInfo.rowIndex);

			// Total and empty rows draw their plain formatted text with the column alignment and
			// skip every highlight, suffix and marker step below.
			if (this.IsTotalRow)
			{
				ckp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				ckp.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
				ckp.Draw(cdInfo.g, cdInfo.drawRect, this.getData(cdInfo.extColId), cdInfo.isSelected);
				return;
			}
			if (this.IsEmptyRow)
			{
				ckp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				ckp.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
                ckp.Draw(cdInfo.g, cdInfo.drawRect, this.getData(cdInfo.extColId), cdInfo.isSelected);
				return;
			}

			// A cell without an option-source column is drawn as blank text so that the kit still
			// paints its background.
			if(cdInfo.extColId == null)
			{
				ckp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				ckp.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
				ckp.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
				return;
			}

			SOSColumn qCol = (SOSColumn)cdInfo.extColId;

			SDirectionRecord dir = myParent.Theme.Direction;

			// Select correct cellKitPair (wiki\style)
			bool isFlashingCell = this.myFlashTimer.Enabled && this.isFlashingColumn(qCol);
			bool isNewHighCell = this.myNewHighTimer.Enabled && this.isNewHLColumn(qCol, HighLow.High);
			bool isNewLowCell = this.myNewLowTimer.Enabled && this.isNewHLColumn(qCol, HighLow.Low);
			// Highlights are turned off while printing, so a printed page shows direction colors
			// or default kits only.
			bool isHlMomentCell = (isFlashingCell || isNewHighCell || isNewLowCell) && !myParent.InPrintPage;
			// "All cells" paints every column; otherwise only the column whose field name matches
			// the theme setting is painted.
			bool isPaintCell = (dir.PaintCellName == "All cells" || dir.PaintCellName == qCol.fld.Name);
			bool isEditable = this.GetEditInfo(qCol).isEditable;

			if(isHlMomentCell)
			{
				// A running flash decides the direction before new high or low does. For example,
				// a flash of -1 on a cell that also has an active new high falls into the less
				// branch and gets FlashDown, because isNewLowCell is false.
				int flashingDirection = isFlashingCell ? this.myFlashingDirection : 
					isNewHighCell ? 1 : (isNewLowCell ? -1 : 0);
				if(flashingDirection == 0)
					ckp = myParent.ThemeKitCollection.GetInstrumentFlashZero(cdInfo.rowIndex, isEditable);
				else if(flashingDirection > 0)
				{
					if(isNewHighCell)
						ckp = myParent.ThemeKitCollection.GetInstrumentFlashHigh(cdInfo.rowIndex, isEditable);
					else
						ckp = myParent.ThemeKitCollection.GetInstrumentFlashUp(cdInfo.rowIndex, isEditable);
				}
				else // less
				{
					if(isNewLowCell)
						ckp = myParent.ThemeKitCollection.GetInstrumentFlashLow(cdInfo.rowIndex, isEditable);
					else
						ckp = myParent.ThemeKitCollection.GetInstrumentFlashDown(cdInfo.rowIndex, isEditable);
				}
			}
			else if (isPaintCell && !cdInfo.isSelected)
			{
				// Direction coloring follows the sign of the net change: NaN gives Undefined,
				// above zero Up, below zero Down, and zero Zero. It is skipped for selected cells
				// so that the selection colors show.
				double netChange = (double)((Price)this.ReadNetChange());
				if (double.IsNaN(netChange))
					ckp = myParent.ThemeKitCollection.GetInstrumentDirUndefined(cdInfo.rowIndex, isEditable);
					else if (netChange > 0)
					ckp = myParent.ThemeKitCollection.GetInstrumentDirUp(cdInfo.rowIndex, isEditable);
				else if (netChange < 0)
					ckp = myParent.ThemeKitCollection.GetInstrumentDirDown(cdInfo.rowIndex, isEditable);
				else
					ckp = myParent.ThemeKitCollection.GetInstrumentDirZero(cdInfo.rowIndex, isEditable);
			}
			else if(isEditable)
				ckp = myParent.ThemeKitCollection.GetEditableCellKitPair();
			else
				ckp = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
				
			// Draw cell
			if (qCol.IsSymbol())
			{
				// Symbol name formats are left-aligned and MY or MonthYear formats are centered;
				// any other format keeps the kit's current alignment.
				ckp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				OSMYColumnFormat myColFmt = myParent.Theme.OSOptions.MYColumnFormat;
				if (myColFmt.IsSymbolName)
					ckp.HorizontalAlignment = EHorAlign.Left;
				else if (myColFmt == OSMYColumnFormat.MY || myColFmt == OSMYColumnFormat.MonthYear)
					ckp.HorizontalAlignment = EHorAlign.Center;
				ckp.Draw(cdInfo.g, cdInfo.drawRect, this.getData(cdInfo.extColId), cdInfo.isSelected);

				// The status dot is drawn after the text so it sits on top; the return skips the
				// DTE and strike markers for symbol columns.
				drawStatusHint(cdInfo);
				return;
			}
			else
			{
				ckp.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				ckp.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
				string data = this.getData(cdInfo.extColId);
				string curSuffix, maxSuffix;
				// Signature order here binds the first suffix to maxSuffix and the second to
				// curSuffix, and both go to Draw.
				if (this.getSuffixInfo(qCol.fld, out maxSuffix, out curSuffix))
					ckp.Draw(cdInfo.g, cdInfo.drawRect, data, curSuffix, maxSuffix, cdInfo.isSelected);
				else
					ckp.Draw(cdInfo.g, cdInfo.drawRect, data, cdInfo.isSelected);
			}
			// The marker is drawn left-aligned on top of the value: "**" when a user valuation
			// date is set, otherwise "*" for a user DTE.
			if (qCol.IsDTE_OS())
			{
				OSOptionRecord rec = this.InnerOSRecord as OSOptionRecord;;
				if (rec != null && (rec.IsUserDTE || rec.IsUserValuationDate))
				{
					string asterisk = rec.IsUserValuationDate ? "**" : "*";
					ckp.HorizontalAlignment = EHorAlign.Left;
					ckp.DrawText(cdInfo.g, cdInfo.drawRect, asterisk, cdInfo.isSelected);
				}
			}

			// A user-defined strike on an option record gets a single left-aligned "*" over the
			// strike value.
			if (qCol.IsStrike())
			{
				OSOptionRecord rec = this.InnerOSRecord as OSOptionRecord;;
				if (rec != null && rec.IsUdfStrike)
				{
					string asterisk = "*";
					ckp.HorizontalAlignment = EHorAlign.Left;
					ckp.DrawText(cdInfo.g, cdInfo.drawRect, asterisk, cdInfo.isSelected);
				}
			}
		}

		/// <summary>
		/// Calc pending fontRatio (0<ratio<=1) to fit current cell contents in specified width, 
		/// or default font ratio (==1) if all text fits without any changes
		/// </summary>
		/// <param name="cdInfo"></param>
		/// <param name="width"></param>
		/// <returns></returns>
		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			// Always uses the default kit for the row, whatever highlight or type kit DrawCell
			// would pick.
			CellKitPair ckp = this.myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			string data = this.getData(cdInfo.extColId);
			string maxSuffix, curSuffix;
			bool hasSuffix = this.getSuffixInfo(cdInfo.extColId, out curSuffix, out maxSuffix);
			if (hasSuffix)
				return ckp.CalcFitWidthFontResizeRatio(cdInfo.g, data, curSuffix, width);
			else
				return ckp.CalcFitWidthFontResizeRatio(cdInfo.g, data, width);
		}

		/// <summary>
		/// Reads NetChange field data from myRecord
		/// </summary>
		/// <returns></returns>
		private object ReadNetChange()
		{
			return this.myRecord.ReadFieldValue(StandardRecordFields.NET_CHANGE, myParent.InPrintPage);
		}

		/// <summary>
		/// Reads LAST field data from myRecord
		/// </summary>
		/// <returns></returns>
		private object ReadLast()
		{
			return this.myRecord.ReadFieldValue(StandardRecordFields.LAST, myParent.InPrintPage);
		}

		/// <summary>
		/// Reads HIGH field data from myRecord
		/// </summary>
		/// <returns></returns>
		private object ReadHigh()
		{
			return this.myRecord.ReadFieldValue(StandardRecordFields.HIGH, myParent.InPrintPage);
		}

		/// <summary>
		/// Reads LOW field data from myRecord
		/// </summary>
		/// <returns></returns>
		private object ReadLow()
		{
			return this.myRecord.ReadFieldValue(StandardRecordFields.LOW, myParent.InPrintPage);
		}
		
		/// <summary>
		/// "All cells" matches any column; otherwise the theme's flash setting must equal this
		/// column's field name.
		/// </summary>
		private bool isFlashingColumn(SOSColumn qCol)
		{
			SDirectionRecord dir = myParent.Theme.Direction;
			return dir.FlashCellName == "All cells" || dir.FlashCellName == qCol.fld.Name;
		}

		private bool isNewHLColumn(SOSColumn qCol, HighLow hl)
		{
			SDirectionRecord dir = myParent.Theme.Direction;
			// "High/Low" limits the highlight to the field whose name equals the enum name, High
			// or Low, for the side that moved.
			return (dir.NewHLCellName == "All cells" || (dir.NewHLCellName == "High/Low" && qCol.fld.Name == hl.ToString()));
		}

		/// <summary>
		/// getFlashingColumns, getColoredColumns and getNewHLColumns mirror the DrawCell
		/// predicates, so the invalidated columns are those that can change their kit.
		/// </summary>
		private IndexCollection getFlashingColumns()
		{
			SDirectionRecord dir = myParent.Theme.Direction;
			if (dir.FlashCellName == "All cells")
				return myParent.GetVisibleColumnIndices();
			IndexCollection res = new IndexCollection();
			int colIdx = this.myParent.GetVisibleColumnIndexFor(dir.FlashCellName);
			if (colIdx >= 0)
				res.Add(colIdx);
			return res;
		}
		
		private IndexCollection getColoredColumns()
		{
			SDirectionRecord dir = myParent.Theme.Direction;
			if (dir.PaintCellName == "All cells")
				return myParent.GetVisibleColumnIndices();
			IndexCollection res = new IndexCollection();
			int colIdx = this.myParent.GetVisibleColumnIndexFor(dir.PaintCellName);
			if (colIdx >= 0)
				res.Add(colIdx);
			return res;
		}

		private IndexCollection getNewHLColumns(HighLow hl)
		{
			SDirectionRecord dir = myParent.Theme.Direction;
			if (dir.NewHLCellName == "All cells")
				return myParent.GetVisibleColumnIndices();
			if (dir.NewHLCellName == "High/Low")
			{
				IndexCollection res = new IndexCollection();
				int colIdx = this.myParent.GetVisibleColumnIndexFor(hl.ToString());
				if (colIdx >= 0)
					res.Add(colIdx);
				return res;
			}
			// Any other new high/low setting selects no columns, so nothing is invalidated or
			// highlighted for it.
			return new IndexCollection();
		}

		/// <summary>
		/// Get cell edit info (editable, updatable, initEditCtx, editActionTitle)
		/// </summary>
		/// <param name="extColId"></param>
		/// <returns></returns>
		public SOSRowEditInfo GetEditInfo(SOSColumn extColId)
		{
			SOSRowEditInfo curInfo;
			// All fields of the struct are assigned on both branches; editable and updatable
			// always have the same value.
			if(this.myRecord.IsUpdatableField(extColId.fld))
			{
				curInfo.isEditable = curInfo.isUpdatable = true;
				// The edit box starts from the record's current formatted value, using the same
				// print flag as display.
				curInfo.initEditCtx = this.myRecord.ReadFormattedFieldValue(extColId.fld, myParent.InPrintPage);
				curInfo.editActionTitle = "Update Record";
			}
			else
			{
				curInfo.isEditable = curInfo.isUpdatable = false;
				curInfo.initEditCtx = "";
				curInfo.editActionTitle = "";
			}

			curInfo.editFont = null;
			return curInfo;
		}

		/// <summary>
		/// Should IPE be removed after closing 
		/// </summary>
		/// <param name="isCanceled"></param>
		/// <returns></returns>
		public bool ShouldRemoveAfterIPE(bool isCanceled)
		{
			return false;
		}

		/// <summary>
		/// Stores edit text to current row
		/// </summary>
		/// <param name="extColId"></param>
		/// <param name="editCtx"></param>
		/// <returns></returns>
		public bool SetEditText(object extColId, string editCtx)
		{
			// A null column rejects the edit; otherwise the record parses and stores the text and
			// its result is returned.
			if(extColId == null)
				return false;
			SOSColumn qCol = (SOSColumn)extColId;
			return this.myRecord.UpdateFormattedFieldValue(qCol.fld, editCtx);
		}

		/// <summary>
		/// Is symbol row
		/// </summary>
		/// <returns></returns>
		public bool IsSymbolRow()
		{
			return false;
		}

		public bool IsSymbolOrExpressionRow()
		{
			return false;
		}

		public string GetSymbol()
		{
			return this.myRecord.InnerInstrument.Symbol;
		}

		public string GetCellToolTip(SOSColumn extColId)
		{
			return "";
		}

		public bool HasEditableAnalyticParameters()
		{
			return false;
		}

		public void EditAnalyticParameters(System.Windows.Forms.Form parentForm, string caption)
		{
			// Empty
		}

		public bool HasWhatIf()
		{
            return false;
		}

        public void WhatIf()
		{
			// Empty
		}

		/// <summary>
		/// Create Snapshot
		/// </summary>
		public void CreateSnapshot()
		{
			// Both snapshot calls pass through to the record and do nothing once Dispose has
			// cleared it.
			if (myRecord!=null)
				myRecord.CreateSnapshot();
		}
		
		/// <summary>
		/// Dispose snapshot
		/// </summary>
		public void DropSnapshot()
		{
			if (myRecord!=null)
				myRecord.DropSnapshot();
		}
	}
}
