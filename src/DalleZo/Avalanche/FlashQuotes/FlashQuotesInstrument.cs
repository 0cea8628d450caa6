/*
 * Wraps an Instrument as one row of a flash-quotes grid: it supplies cell text, sort keys and cell
 * sizes, and paints each cell with a theme kit chosen from recent price movement. The instrument's
 * field-change events start three timers, one for up/down flashes on LAST updates and two for new
 * highs and lows. Each event or timer tick asks the row's GUI proxy to repaint, but only when a
 * proxy is set and visible. While the parent is printing, reads go to a snapshot clone made by
 * CreateSnapshot instead of the live instrument. A row persists as its symbol alone.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.IO;
using System.Windows.Forms;

#region Using directives

using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility;

#endregion

namespace DalleZo.Avalanche.FlashQuotes
{
	public class FlashQuotesInstrument : IFlashQuotesInstrument, IDisposable
	{
		private bool myOwnsInstrument;

		/// <summary>
		/// Each timer is non-circular and started by Restart. DrawInternalCell checks its Enabled
		/// flag to decide whether that highlight still shows, and every tick only triggers a
		/// repaint.
		/// </summary>
		private CommonTimer myFlashTimer, myNewHighTimer, myNewLowTimer;

		private int myFlashingDirection = 0;
		//1 for up, -1 for down, 0 for undefined (timer expired)
		
		private bool myNeverColor = false;
		//Use this flag to prevent an instrument from participating
		//in the color directions, e.g. for Price Comparison cell

		private double myPrevNetChange = double.NaN;
		//NetChange from the previous update - for up/down flashing

		private double myPrevHigh = double.NaN, myPrevLow = double.NaN;
		//prev values used in new high/low notification

		private bool myCalculatedMonthAndYearFromSymbolName = false;
		/// <summary>
		/// Cached by calcMonthAndYear; -1 means the symbol gave no month or year.
		/// </summary>
		private int myMonthFromSymbolName = -1;
		private int myYearFromSymbolName = -1;

		//GUI Proxies are not serialized!
		//There is just one proxy per row/rownumber,
		//else we'll be out of handles.
		private GridControlRow myGUIProxy;

		//Temporary GUI wrapper class data
		private FlashQuotesDataSource myParent;
		private Instrument myInstrument;

		/// <summary>
		/// Clone used in place of myInstrument while the parent is in print page; null until
		/// CreateSnapshot.
		/// </summary>
		private Instrument mySnapshotInstrument;
	
		#region Serialization

		/// <summary>
		/// Every constructor sets myOwnsInstrument to false, so deinit unsubscribes from the
		/// instrument but never disposes it.
		/// </summary>
		public FlashQuotesInstrument(FlashQuotesDataSource aParent, Instrument aInstrument)
		{
			myOwnsInstrument = false;
			init(aParent, aInstrument);
		}

		/// <summary>
		/// Reads back the NamedValues written by Serialize. Only the "Symbol" entry is used, and it
		/// is resolved against the parent's shared instrument set.
		/// </summary>
		public FlashQuotesInstrument(FlashQuotesDataSource aParent, IFormatter formatter, Stream stream)
		{
			NamedValues named = (NamedValues)formatter.Deserialize(stream);
			string symbol = (string)named["Symbol"];
			
			Instrument i = aParent.InstrumentSet[symbol];
			// The set's indexer returns null for an unknown symbol, so the symbol is added and
			// then looked up again to get the new instrument.
			if(i == null)
			{
				aParent.InstrumentSet.Add(symbol);
				i = aParent.InstrumentSet[symbol];
			}

			myOwnsInstrument = false;
			init(aParent, i);
		}

		public void Serialize(IFormatter formatter, Stream stream)
		{
			NamedValues named = new NamedValues("FQInstrument");
			named["Symbol"] = myInstrument.Symbol;
			formatter.Serialize(stream, named);
		}

		/// <summary>
		/// The quick form is the bare symbol, as returned by QuickSerialize, and it is resolved the
		/// same way as the formatter constructor.
		/// </summary>
		public FlashQuotesInstrument(FlashQuotesDataSource aParent, string quickSerializationData)
		{
			string symbol = quickSerializationData;
			Instrument i = aParent.InstrumentSet[symbol];
			if(i == null)
			{
				aParent.InstrumentSet.Add(symbol);
				i = aParent.InstrumentSet[symbol];
			}

			myOwnsInstrument = false;
			init(aParent, i);
		}

		public string QuickSerialize()
		{
			return myInstrument.Symbol;
		}

		public DalleZo.Avalanche.RecordSuite.Record[] GetInnerRecords()
		{
			// With no instrument this returns null rather than an empty array.
			if(myInstrument != null)
				return new DalleZo.Avalanche.RecordSuite.Record[] { myInstrument.GetInnerRecord() };
			return null;
		}

		#endregion  //Serialization - Deserialization
		
		#region Public methods, properties & events

		public void Dispose()
		{
			deinit();
		}

		public string Symbol
		{
			get
			{
				return myInstrument != null ? myInstrument.Symbol : null;
			}
		}

		/// <summary>
		/// Subscribes to the instrument's events and builds the timers. deinit reverses this, so
		/// the two must stay paired.
		/// </summary>
		private void init(FlashQuotesDataSource aParent, Instrument aInstrument)
		{
			myParent = aParent;
			myInstrument = aInstrument;

			if(myInstrument != null)
			{
				myInstrument.FieldsChangedEvent += new FieldsChangedDelegate(OnFieldsChanged);
				//Listening StatusChanged:
				myInstrument.StatusChangedEvent += new StatusChanged(OnStatusChanged);
			}

			myGUIProxy = null;

			// The short 250 window covers up/down flashes; the 5000 windows below cover new-high
			// and new-low highlights. All three share one tick handler.
			myFlashTimer = new CommonTimer(250, new EventHandler(OnFlashTimerTick));
			myFlashTimer.Circular = false;

			myNewHighTimer = new CommonTimer(5000, new EventHandler(OnFlashTimerTick));
			myNewHighTimer.Circular = false;

			myNewLowTimer = new CommonTimer(5000, new EventHandler(OnFlashTimerTick));
			myNewLowTimer.Circular = false;
		}

		/// <summary>
		/// Timers are disposed first so no tick can reach the proxy while it is torn down. Removing
		/// handlers built from the same methods detaches the ones added in init.
		/// </summary>
		private void deinit()
		{
			myNewLowTimer.Dispose();
			myNewHighTimer.Dispose();
			myFlashTimer.Dispose();

			if(myInstrument != null)
			{
				myInstrument.FieldsChangedEvent -= new FieldsChangedDelegate(OnFieldsChanged);
				myInstrument.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				
				if(myOwnsInstrument)
					myInstrument.Dispose();
				myInstrument = null;
			}

			// The snapshot is always this row's own clone, so it is disposed here no matter who
			// owns the instrument.
			if(mySnapshotInstrument != null)
			{
				mySnapshotInstrument.Dispose();
				mySnapshotInstrument = null;
			}

			//Proxy cleanup:
			if(myGUIProxy != null)
			{
				// The proxy is both cleared and disposed, because each row has a single proxy and
				// leaking it would use up handles.
				myGUIProxy.Clear();
				myGUIProxy.Dispose();
				myGUIProxy = null;
			}

			myParent = null;
		}

		#endregion 

		#region Flashing logic
	
		/// <summary>
		/// Sets the direction from the change in NetChange between LAST updates. Example: the
		/// previous value is 1.5 and the current one is 1.2, so Sign(-0.3) gives -1 and the row
		/// flashes down; an equal value gives 0, which draws the zero-flash kit.
		/// </summary>
		private void setFlashing()
		{
			double curNetChange = (double)(Price)ReadNetChange();

			// A NaN NetChange leaves both the direction and the stored previous value untouched.
			if(double.IsNaN(curNetChange))
				return;

			// The first valid value only seeds the comparison; no flash starts until a second one
			// arrives.
			if(double.IsNaN(myPrevNetChange))
			{
				myPrevNetChange = curNetChange;
				return;
			}

			//Decide on te flashing direction by comparing with previous NetChange:
			myFlashingDirection = Math.Sign(curNetChange - myPrevNetChange);
			myPrevNetChange = curNetChange;
			myFlashTimer.Restart();
		}

		private void setNewHigh()
		{
			myNewHighTimer.Restart();
		}

		private void setNewLow()
		{
			myNewLowTimer.Restart();
		}

		/// <summary>
		/// Repaints when a timer fires so the cell drops its flash colours once Enabled reflects
		/// the expiry.
		/// </summary>
		private void OnFlashTimerTick(object sender, EventArgs e)
		{
			if(myGUIProxy == null || !myGUIProxy.IsVisible())
				return;

			myGUIProxy.RowChanged();
		}

		#endregion

		//Use this property to prevent an instrument from participating
		//in the color directions, e.g. for Price Comparison cell
		public bool NeverColor
		{
			set { myNeverColor = value; }
			get { return myNeverColor; }
		}

		#region IInstrument members

		//Instrument events
		private void OnFieldsChanged(Record record, RecordField[] flds)
		{
			// Hidden or proxy-less rows ignore updates completely, so myPrevHigh and myPrevLow
			// only track while the row is visible.
			if(myGUIProxy == null || !myGUIProxy.IsVisible())
				return;

			bool need2SetFlashing = false;
			bool need2SetNewHigh = false;
			bool need2SetNewLow = false;

			// All fields in one event are scanned before any timer is restarted, so a single event
			// triggers each highlight at most once.
			foreach(RecordField fld in flds)
				if(fld == StandardRecordFields.LAST)
					need2SetFlashing = true;

				else if(fld == StandardRecordFields.HIGH)
				{
					double curHigh = (double)(Price)record.ReadField(StandardRecordFields.HIGH);

					// A comparison with NaN is false, so the first high received is only stored
					// and never flagged as new; later a value above it, say 10.5 after 10.2, is
					// flagged.
					if(curHigh > myPrevHigh)
						need2SetNewHigh = true;

					// A NaN reading does not overwrite the last valid high; the low branch below
					// behaves the same way.
					if(!double.IsNaN(curHigh))
						myPrevHigh = curHigh;
				}

				else if(fld == StandardRecordFields.LOW)
				{
					double curLow = (double)(Price)record.ReadField(StandardRecordFields.LOW);
					
					if(curLow < myPrevLow)
						need2SetNewLow = true;

					if(!double.IsNaN(curLow))
						myPrevLow = curLow;
				}

			if(need2SetFlashing)
				setFlashing();
			if(need2SetNewHigh)
				setNewHigh();
			if(need2SetNewLow)
				setNewLow();

			//Invalidation has to happen even if no flashing has 
			//really started -- this is to manage difired data painting duties:
			myGUIProxy.RowChanged();
		}

		private void OnStatusChanged(StatusSource s)
		{
			if(myGUIProxy == null || !myGUIProxy.IsVisible())
				return;

			myGUIProxy.RowChanged();
		}

		public Object ReadFieldValue(RecordField fld)
		{
			return ActiveInstrument.ReadFieldValue(fld);
		}

		/// <summary>
		/// ShortErgonomicName and ErgonomicName return the same delayed short name.
		/// </summary>
		public string ShortErgonomicName
		{
			get 
			{
				return myInstrument.ShortErgonomicNameWithDelay;
			}
		}

		public string LongErgonomicName
		{
			get 
			{
				return myInstrument.LongErgonomicName;
			}
		}

		public string ErgonomicName
		{
			get 
			{
				return myInstrument.ShortErgonomicNameWithDelay;
			}
		}

		#endregion

		#region Month and year logic

		/// <summary>
		/// A symbol letter's position here plus one gives its month, for example 'H' at index 2
		/// gives month 3.
		/// </summary>
		private static string MONTH_LETTERS = "FGHJKMNQUVXZ";

		private static readonly string[] MONTH_STRINGS =
		{"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
				
		/// <summary>
		/// Returns -1 for any letter outside MONTH_LETTERS.
		/// </summary>
		private static int MonthFromLetter(char letter)
		{
			int monthCode = MONTH_LETTERS.IndexOf(letter);
		
			if(monthCode >= 0)
				return monthCode + 1;
			else
				return -1;
		}

		private static bool IsMonthLetter(char letter)
		{
			return MONTH_LETTERS.IndexOf(letter) >= 0;
		}

		private static bool IsYearString(string year)
		{
			// Accepts exactly two digits, so "5" or "105" are rejected.
			return year != null && year.Length == 2 && char.IsDigit(year[0]) && char.IsDigit(year[1]);
		}

		//Parameters: instrument symbol
		//Out parameters: month and year
		//Return value: bool on whether month and year could be calculated
		private static bool MonthAndYearFromSymbolName(string instrumentName, out int month, out int year)
		{
			Parser p = new Parser(instrumentName);

			// If the symbol has no letters, the space stays and fails IsMonthLetter.
			char letter = ' ';
			while(p.IsNextAlpha(false))
				letter = p.GetChar();

			string yearString = "";
			if(p.IsNextDigit(false))
			{
				yearString += p.GetChar();
				if(p.IsNextDigit(false))
					yearString += p.GetChar();
			}

			if(!IsMonthLetter(letter) || !IsYearString(yearString))
			{
			    month = -1;
				year = -1;
				return false;
			}

			month = MonthFromLetter(letter);
			year = int.Parse(yearString);
			if(year < 80)
				year += 2000;
			else
				year += 1900;

				return true;
		}

		/// <summary>
		/// Parses the symbol once and caches the result, but only on success; a failed parse is
		/// attempted again on every call.
		/// </summary>
		private bool calcMonthAndYear()
		{
			if(!myCalculatedMonthAndYearFromSymbolName)
			{
				myCalculatedMonthAndYearFromSymbolName =
					MonthAndYearFromSymbolName(myInstrument.Symbol, out myMonthFromSymbolName, out myYearFromSymbolName);
			}
			return myCalculatedMonthAndYearFromSymbolName;
		}
		
		//Month, year and Month and year properties:

		public int Month
		{
			// Month and Year unbox the instrument's OPTION_MONTH and OPTION_YEAR fields, not the
			// symbol parse, and read through ActiveInstrument.
			get { return (int)ReadFieldValue(StandardRecordFields.OPTION_MONTH); }
		}

		public int Year
		{
			get { return (int)ReadFieldValue(StandardRecordFields.OPTION_YEAR); }
		}

		/// <summary>
		/// Out-of-range months give an empty string; for example, 3 and 2005 give "Mar 2005".
		/// </summary>
		public static string FormatMonthAndYear(int month, int year)
		{
			if(month < 1 || month > 12)
				return "";
			else return MONTH_STRINGS[month - 1] + " " + year;
		}

		public string MonthAndYear
		{
			get { return FormatMonthAndYear(Month, Year); }
		}
		
		#endregion

		public GridControlRow GUIProxy
		{
			set { myGUIProxy = value; }
			get { return myGUIProxy; }
		}
		
		#region Snapshot shenanigans
		
		public StatusCode StatusCode
		{
			get { return ActiveInstrument.StatusCode; }
		}

		/// <summary>
		/// Must be called before the parent enters print page, because ActiveInstrument then
		/// returns mySnapshotInstrument. DropSnapshot expects a snapshot to exist.
		/// </summary>
		public void CreateSnapshot()
		{
			mySnapshotInstrument = myInstrument.Clone(true);
		}

		public void DropSnapshot()
		{
			mySnapshotInstrument.Dispose();
			mySnapshotInstrument = null;
		}

		private DalleZo.Avalanche.InstrumentSuite.Instrument ActiveInstrument
		{
			get { return myParent.InPrintPage ? mySnapshotInstrument : myInstrument; }
		}

		#endregion

		#region Instrument drawing

		//IDrawableGridRow methods

		public void DrawRow(SRowDrawInfo rdInfo)
		{
		}

		#endregion

		/// <summary>
		/// Height comes from measuring an empty string with row 0's default kit at the given font
		/// ratio.
		/// </summary>
		public int QuickRowHeight(UniGraphics g, float fontResizeRatio)
		{
			CellKitPair defaultKit = myParent.ThemeKitCollection.GetDefault(0);
			defaultKit.FontResizeRatio = fontResizeRatio;
			Size sz = defaultKit.Measure(g, "");
			return sz.Height;
		}

		#region IPrintableGridRow Members

		public string GetCellContentAsString(object colExtId)
		{
			return getData(colExtId);
		}

		#endregion

		private bool IsLASTColumn(SFColumn qCol)
		{
			return qCol.Fld == StandardRecordFields.LAST;
		}
		
		private bool IsLASTColumn(object colExtId)
		{
			if(colExtId == null)
				return false;
			return IsLASTColumn((SFColumn)colExtId);
		}

		/// <summary>
		/// Returns the text shown in a cell. The symbol column uses the live instrument's delayed
		/// short name; record-field columns use ActiveInstrument so that printing reads the
		/// snapshot.
		/// </summary>
		internal string getData(object colExtId)
		{
			if(colExtId == null)
				return "";
			SFColumn qCol = (SFColumn)colExtId;

			if(qCol.IsSymbol())
				return myInstrument.ShortErgonomicNameWithDelay;
			else if(qCol.IsRecordField())
			{
				return ActiveInstrument.ReadFormattedFieldValue(qCol.Fld);
			}
			else if(qCol == SFColumn.MONTH_AND_YEAR)
				return MonthAndYear;
			else
				return "";
		}

		public IComparable GetComparableValue(SFColumn col)
		{
			if(col.IsSymbol())
				return ShortErgonomicName;
			else if(col.IsRecordField())
				return ReadFieldValue(col.Fld) as IComparable;
			//Month and year cells are sorted by the underlying values:
			else if(col == SFColumn.MONTH_AND_YEAR)
			{
				// Sort key in months. March 2005 gives 2005 * 12 + 3 = 24063, so keys follow
				// calendar order.
				return Year * 12 + Month;
			}
			else
				return null;
		}

		private bool getSuffixInfo(object extColId, out string maxSuffix, out string curSuffix)
		{
			if(extColId != null)
			{
				SFColumn qCol = (SFColumn)extColId;
				return getSuffixInfo(qCol.Fld, out maxSuffix, out curSuffix);
			}
			else
			{
				maxSuffix = curSuffix = null;
				return false;
			}
		}

		/// <summary>
		/// Suffix information always comes from the live instrument's record, even while printing.
		/// </summary>
		private bool getSuffixInfo(RecordField fld, out string maxSuffix, out string curSuffix)
		{
			return InstrumentUtility.GetSuffixInfo(fld, myInstrument.GetInnerRecord(), out maxSuffix, out curSuffix);
		}
		
		/// <summary>
		/// Gives text for earlier quotes, for prevIndex 0 to 2. For example, prevIndex 1 on the
		/// "Last" column reads field "Prev2"; the symbol column shows "&amp; 2". Other fields or
		/// indexes give "".
		/// </summary>
		private string getPrevData(object colExtId, int prevIndex)
		{
			if(colExtId == null)
				return "";
			SFColumn qCol = (SFColumn)colExtId;
			Instrument i = ActiveInstrument;

			if(qCol.IsSymbol())
				return "& " + (prevIndex + 1);
			//Show 3 prev quotes where possible:
			else if(prevIndex <= 2)
			{
				if(qCol.Fld.Name == "Last")
					return i.ReadFormattedFieldValue("Prev" + (prevIndex + 1));

				else if(qCol.Fld.Name == "Bid")
					return i.ReadFormattedFieldValue("PrvBid" + (prevIndex + 1));

				else if(qCol.Fld.Name == "Ask")
					return i.ReadFormattedFieldValue("PrvAsk" + (prevIndex + 1));

				else if(qCol.Fld.Name == "Time")
					return i.ReadFormattedFieldValue("PrvTm" + (prevIndex + 1));

				else if(qCol.Fld.Name == "Contributor")
					return i.ReadFormattedFieldValue("PrCntrb" + (prevIndex + 1));
			}

			return "";
		}

		private void drawStatusHint(SCellDrawInfo cdInfo)
		{
			// Draws a 5x5 dot 10 pixels in from the cell's right edge and 5 down from its top.
			int left = cdInfo.drawRect.Right - 10;
			int top = cdInfo.drawRect.Top + 5;
			int width = 5;
			int height = 5;

			UniBrush brush = null;

			// Only Error (red) and LOCAL (orange) draw a dot; any other status leaves the brush
			// null and draws nothing.
			switch(ActiveInstrument.StatusCode)
			{
				case StatusCode.Error:
					brush = new UniBrush(Color.Red);
					cdInfo.g.FillEllipse(brush, left, top, width, height);
					break;
				case StatusCode.LOCAL:
					brush = new UniBrush(Color.Orange);
					cdInfo.g.FillEllipse(brush, left, top, width, height);
					break;
			}

			if(brush != null)
				brush.Dispose();
		}

		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			return MeasureInternalCell(cdInfo, null);
		}

		public Size MeasureCellWithExternalData(SCellDrawInfo cdInfo, string extData)
		{
			return MeasureInternalCell(cdInfo, extData);
		}

		/// <summary>
		/// With a suffix, the maximum suffix is measured so that the cell width holds for every
		/// suffix the field can show.
		/// </summary>
		private Size MeasureInternalCell(SCellDrawInfo cdInfo, string extData)
		{
			CellKitPair useKit = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			useKit.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			
			string data = (extData == null) ? getData(cdInfo.extColId) : extData;
			string maxSuffix, curSuffix;
			bool isSuffixed = getSuffixInfo(cdInfo.extColId, out maxSuffix, out curSuffix);
			Size inflatedCellSize =
					isSuffixed ?
						useKit.Measure(cdInfo.g, data, maxSuffix)
						:
						useKit.Measure(cdInfo.g, data);

			return inflatedCellSize;
		}

		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			CellKitPair useKit = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			string data = getData(cdInfo.extColId);
			string maxSuffix, curSuffix;
			if(getSuffixInfo(cdInfo.extColId, out maxSuffix, out curSuffix))
				return useKit.CalcFitWidthFontResizeRatio(cdInfo.g, data, maxSuffix, width);
			else
				return useKit.CalcFitWidthFontResizeRatio(cdInfo.g, data, width);
		}

		private object ReadNetChange()
		{
			return ActiveInstrument.ReadFieldValue(StandardRecordFields.NET_CHANGE);
		}
		
		public void DrawCell(SCellDrawInfo cdInfo)
		{
			DrawInternalCell(cdInfo, null);
		}

		public void DrawCellWithExternalData(SCellDrawInfo cdInfo, string extData)
		{
			DrawInternalCell(cdInfo, extData);
		}

		//Cell paint/draw logic
		private void DrawInternalCell(SCellDrawInfo cdInfo, string extData)
		{
			CellKitPair thisKit;

			thisKit = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);

			// Cells without a column id draw an empty cell with the default kit.
			if(cdInfo.extColId == null)
			{
				thisKit.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				thisKit.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
				
				thisKit.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
				return;
			}

			SFColumn qCol = (SFColumn)cdInfo.extColId;
			
			SDirectionRecord thisdr = myParent.Theme.Direction;
			string colName = qCol.Name;
			//Will be true if
			//a) flash through timer is enabled, and
			//b) Flash is chosen to be painted for the current cell:
			bool flash = myFlashTimer.Enabled
				&& (thisdr.FlashCellName == "All cells"
				|| thisdr.FlashCellName == colName);
			bool highFlash = myNewHighTimer.Enabled
				&& (thisdr.NewHLCellName == "All cells" || thisdr.NewHLCellName == "High/Low" && colName == "High");
			bool lowFlash = myNewLowTimer.Enabled
				&& (thisdr.NewHLCellName == "All cells" || thisdr.NewHLCellName == "High/Low" && colName == "Low");
			
			// Flashing is suppressed for NeverColor rows and while printing, but the timers keep
			// running.
			bool doneFlash = (flash || highFlash || lowFlash) && !NeverColor && !myParent.InPrintPage;
			
			//Check if up/down paint is chosen for this cell:
			bool paintItABit = (thisdr.PaintCellName == "All cells"
				|| thisdr.PaintCellName == colName) && !NeverColor;
			
			bool needs_less_current_quote_marking = qCol.IsBidOrAsk() && (bool)myInstrument.ReadFieldValue(StandardRecordFields.IS_BIDASKLESSCURRENT);

			if(doneFlash)
			{
				// An up/down flash takes priority over high/low. If both a flash and a new high
				// are active with direction +1, the FlashHigh kit is chosen; with direction 0 the
				// FlashZero kit is chosen even when highFlash is set.
				int flashDirection = flash ? myFlashingDirection : highFlash ? 1 : lowFlash ? -1 : 0;

				thisKit =
					flashDirection == 0 ? myParent.ThemeKitCollection.GetInstrumentFlashZero(cdInfo.rowIndex) :
					flashDirection > 0 ?
						highFlash ? myParent.ThemeKitCollection.GetInstrumentFlashHigh(cdInfo.rowIndex) :
						myParent.ThemeKitCollection.GetInstrumentFlashUp(cdInfo.rowIndex) :
					lowFlash ? myParent.ThemeKitCollection.GetInstrumentFlashLow(cdInfo.rowIndex) :
					myParent.ThemeKitCollection.GetInstrumentFlashDown(cdInfo.rowIndex);
			}
			else if(paintItABit && !cdInfo.isSelected)
			{
				//Paint instrument cell hard-coded
				double curNetChange = (double)(Price)ReadNetChange();
				// Plain direction colouring follows the sign of NetChange, with NaN as undefined
				// and 0 as zero.
				if(double.IsNaN(curNetChange))
					thisKit =
						myParent.ThemeKitCollection.GetInstrumentDirUndefined(cdInfo.rowIndex);
				else if(curNetChange > 0)
					thisKit = myParent.ThemeKitCollection.GetInstrumentDirUp(cdInfo.rowIndex);
				else if(curNetChange < 0)
					thisKit = myParent.ThemeKitCollection.GetInstrumentDirDown(cdInfo.rowIndex);
				else
					thisKit = myParent.ThemeKitCollection.GetInstrumentDirZero(cdInfo.rowIndex);
			}

			string data = extData == null ? getData(cdInfo.extColId) : extData;

			if(qCol.IsSymbol())
			{
				thisKit.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				thisKit.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
				thisKit.Draw(cdInfo.g, cdInfo.drawRect, data, cdInfo.isSelected);
			}
			else
			{
				thisKit.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				thisKit.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;

				if(needs_less_current_quote_marking)
				{
					// The colour change is made on a clone so that it does not alter the kit held
					// by ThemeKitCollection. The clone is disposed after drawing.
					thisKit = thisKit.Clone();
					thisKit.ForeColor = myParent.Theme.LessCurrentBidAskColor;
				}

					string maxSuffix, curSuffix;
					if(getSuffixInfo(qCol.Fld, out maxSuffix, out curSuffix))
						thisKit.Draw(cdInfo.g, cdInfo.drawRect, data, curSuffix, maxSuffix, cdInfo.isSelected);
					else
						thisKit.Draw(cdInfo.g, cdInfo.drawRect, data, cdInfo.isSelected);
				if(needs_less_current_quote_marking)
					thisKit.Dispose();
			}

			//Draw the status mark:
			if(extData == null && IsStatusHintColumn(qCol))
				drawStatusHint(cdInfo);
		}

		#region IPrintableGridRow

		public bool IsSymbolRow()
		{
			return true;
		}

		public string GetSymbol()
		{
			return myInstrument.Symbol;
		}
		
		#endregion

		#region Analytic params

		public bool HasEditableAnalyticParameters()
		{
			return myInstrument.HasEditableAnalyticParameters();
		}

		public void EditAnalyticParameters(Form parentForm, string caption)
		{
			myInstrument.EditAnalyticParameters(parentForm, caption);
		}

		#endregion

		#region Cell Purpose

		private bool IsStatusHintColumn(SFColumn c)
		{
			return myParent.IsStatusHintColumn(c);
		}

		#endregion
	}

}
