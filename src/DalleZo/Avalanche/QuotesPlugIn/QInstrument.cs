/*
 * Presents one market instrument as a grid row and redraws its cells as the instrument's fields
 * and status change. Construction splits an optional "&N" suffix off the symbol into a count of
 * extra previous-price lines, creates the instrument through the parent data source and subscribes
 * to its field and status events. Field changes invalidate a formatted-value cache and, while a
 * GUI proxy is attached and visible, ask it to redraw the affected columns. Three one-shot timers
 * (a 250 ms flash and two 5 s new-high/new-low highlights) are restarted by those changes, and
 * DrawInternalCell picks a themed kit for a cell from whichever timer is still enabled. In print
 * mode the drawing and link paths read a copy made by CreateSnapshot instead of the live
 * instrument. Dispose unsubscribes, removes the instrument from the parent's composite status and
 * releases the proxy.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Runtime.Serialization;


using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using System.Drawing.Drawing2D;
using DalleZo.Utility.Serialization;


namespace DalleZo.Avalanche.QuotesPlugIn
{
	public class QInstrument: IQRow, IDisposable, IRecordHolder, ISymbolEditReplacer
	{
		#region Private Fields
		/// <summary>
		/// Value ExtSign gives for NaN; it differs from the -1, 0 and +1 of Math.Sign, so a move
		/// from NaN to any number, or back, counts as a sign change.
		/// </summary>
		private const int cNaNSign = -2;															// sign used for NaN values

		/// <summary>
		/// Filled through getFieldData; invalidated per field on every FieldsChanged event and
		/// wholesale when the symbol is replaced.
		/// </summary>
		private QFormattedFieldValuesCache myFldCache;												// cache keeper
		/// <summary>
		/// Restarted by setFlashing; while it is enabled, DrawInternalCell uses flash kits for the
		/// flash columns, and its tick asks the proxy to redraw those columns.
		/// </summary>
		private DalleZo.Windows.Forms.Utility.CommonTimer myFlashTimer;						// currency flashing
		private DalleZo.Windows.Forms.Utility.CommonTimer myNewHighTimer;						// new high flashing
		private DalleZo.Windows.Forms.Utility.CommonTimer myNewLowTimer;						// new low flashing
		/// <summary>
		/// Sign (-1, 0 or +1) of the last net-change move, set by setFlashing and read by
		/// DrawInternalCell to choose the up, down or zero flash kit.
		/// </summary>
		private int myFlashingDirection;															// currency flashing
		/// <summary>
		/// Stays NaN until setFlashing sees the first non-NaN net change; also compared in
		/// OnFieldsChanged_InvalidateCells to detect a sign change that needs recoloring.
		/// </summary>
		private double myPrevNetChange = double.NaN;												// currency flashing
		/// <summary>
		/// Last non-NaN high; because it starts as NaN and any comparison with NaN is false, the
		/// first high received never counts as a new high.
		/// </summary>
		private double myPrevHigh = double.NaN;														// new HL flashing
		/// <summary>
		/// Last non-NaN low; starts as NaN, so the first low received never counts as a new low.
		/// </summary>
		private double myPrevLow = double.NaN;														// new HL flashing

		// GUI proxies for objects, that could be visible in the GUI
		private DalleZo.Avalanche.Grid.GridControlRow myGUIProxy;

		// the source of this instrument
		private QDataSource myParent;

		/// <summary>
		/// Null when CreateInstrument returns null, and set to null by deinit.
		/// </summary>
		private DalleZo.Avalanche.InstrumentSuite.Instrument myInstrument;					// main instrument
		/// <summary>
		/// Extra lines below the current one; 0 to 3 when parsed from a symbol suffix, and each row
		/// is this count plus one lines high.
		/// </summary>
		private int myPrevPriceCount;																// additional numd of prev prices
		/// <summary>
		/// Read instead of myInstrument whenever the parent is in print-page mode.
		/// </summary>
		private DalleZo.Avalanche.InstrumentSuite.Instrument mySnapshotInstrument;				// snapshot instrument

		/// <summary>
		/// Cycled through 0 to 3 by testGetLastSuffix.
		/// </summary>
		private int myTestGetLastSuffixCounter;														// for testing
		#endregion


		#region Ctor
		/// <summary>
		/// Example: "IBM&amp;2" creates the instrument for "IBM" with two previous-price lines and
		/// no analytics name.
		/// </summary>
		public QInstrument(QDataSource aParent, string aSymbolName)
		{
			int inPrevPriceCount;
			string inSymbolName;
			checkForPrevPrices(aSymbolName, out inSymbolName, out inPrevPriceCount);

			// keep all data need to reconstruct this instrument 
			myPrevPriceCount = inPrevPriceCount;

			init(aParent, inSymbolName, null);
		}

		/// <summary>
		/// Same suffix handling as the single-name constructor, but the analytics name is passed to
		/// CreateInstrument.
		/// </summary>
		public QInstrument(QDataSource aParent, string aSymbolName, string aAnalyticsName)
		{
			int inPrevPriceCount;
			string inSymbolName;
			checkForPrevPrices(aSymbolName, out inSymbolName, out inPrevPriceCount);

			// keep all data need to reconstruct this instrument 
			myPrevPriceCount = inPrevPriceCount;

			init(aParent, inSymbolName, aAnalyticsName);
		}

		/// <summary>
		/// Reads back the two values written by Serialize; the key names must match those used
		/// there.
		/// </summary>
		public QInstrument(QDataSource aParent, IFormatter formatter, Stream stream)
		{
			NamedValues deser = (NamedValues) formatter.Deserialize(stream);
			int aPrevPriceCount = (int) deser["PrevPriceCount"];
			string aSignature = (string) deser["Signature"];

			// extract name
			AnalyticsSignatureParser parser = new AnalyticsSignatureParser(aSignature);
			string rawSymbol, analyticsSignature;
			string[] parameters;
			parser.ExtractRecordSignature(out rawSymbol, out analyticsSignature, out parameters);
			// When the parser finds no record signature, the first blank-delimited token of the
			// signature is taken as the symbol.
			if (rawSymbol == null)
			{
				StringBuilder strSymbol = new StringBuilder();
				parser.SkipBlanks();
				while (!parser.IsEOS() && !parser.IsNextBlank())
					strSymbol.Append(parser.GetChar());
				rawSymbol = strSymbol.ToString();
			}

			// keep all data need to reconstruct this instrument 
			myPrevPriceCount = aPrevPriceCount;

			init(aParent, rawSymbol, analyticsSignature);
			// Puts the full stored signature back on the new instrument, since init only passed
			// the symbol and analytics signature to CreateInstrument.
			myInstrument.Signature = aSignature;
		}
		#endregion


		#region IDeserializer Impl
		/// <summary>
		/// Stores only the previous-price count and the instrument signature, which are enough for
		/// the stream constructor to rebuild the row; requires a live instrument.
		/// </summary>
		public void Serialize(IFormatter formatter, Stream stream)
		{
			NamedValues nvs = new NamedValues("InstrumentData");
			nvs["PrevPriceCount"] = myPrevPriceCount;
			nvs["Signature"] = myInstrument.Signature;
			formatter.Serialize(stream, nvs);
		}
		#endregion


		#region IRecordHolder impl
		public Record[] GetInnerRecords()
		{
			// Returns null rather than an empty array when there is no instrument.
			return myInstrument != null ? new Record[]{myInstrument.GetInnerRecord()} : null;
		}
		#endregion


		#region IRow Impl
		public void Dispose()
		{
			deinit();
		}
		#endregion


		/// <summary>
		/// Uses the last '&amp;', so "A&amp;B&amp;1" yields "A&amp;B" and 1; "IBM&amp;x" fails to
		/// parse and "IBM&amp;5" is out of range, and both keep the whole string with a count of 0,
		/// as does a name with no '&amp;'.
		/// </summary>
		private void checkForPrevPrices(string inSymbolName, out string outSymbolName, out int numPrevs)
		{
			int posAmp = inSymbolName.LastIndexOf('&');
			if (posAmp >= 0)
			{
				outSymbolName = inSymbolName.Substring(0, posAmp);
				try
				{
					string snum = inSymbolName.Substring(posAmp + 1);
					numPrevs = int.Parse(snum);
				}
				catch (Exception)
				{
					outSymbolName = inSymbolName;
					numPrevs = 0;
				}
				// Accepted counts are 0 to 3, matching the three Prev/PrvBid/PrvAsk/PrvTm/PrCntrb
				// fields getPrevData can read.
				if (numPrevs < 0 || 3 < numPrevs)
				{
					outSymbolName = inSymbolName;
					numPrevs = 0;
				}
			}
			else
			{
				outSymbolName = inSymbolName;
				numPrevs = 0;
			}
		}


		/// <summary>
		/// Events and composite-status registration happen only for a non-null instrument, but the
		/// timers and cache are always created, so deinit can dispose them in every case.
		/// </summary>
		private void init(QDataSource aParent, string aSymbolName, string analyticsName)
		{
			myParent = aParent;
			myInstrument = myParent.InstrumentSource.CreateInstrument(aSymbolName, analyticsName);
			if (myInstrument != null)
			{
				myInstrument.FieldsChangedEvent += new FieldsChangedDelegate(OnFieldsChanged_InvalidateCells);
				myInstrument.StatusChangedEvent += new StatusChanged(OnStatusChanged);
				// Joins the parent's aggregate status; deinit and ReplaceSymbol remove it again
				// before the instrument is disposed.
				myParent.CompositeStatus.Add(myInstrument);
			}

			myGUIProxy = null;

			myFlashTimer = new DalleZo.Windows.Forms.Utility.CommonTimer(250, new EventHandler(OnFlashTimerTick));
			myFlashTimer.Circular = false;
			myNewHighTimer = new DalleZo.Windows.Forms.Utility.CommonTimer(5000, new EventHandler(OnNewHighTimerTick));
			myNewHighTimer.Circular = false;
			myNewLowTimer = new DalleZo.Windows.Forms.Utility.CommonTimer(5000, new EventHandler(OnNewLowTimerTick));
			myNewLowTimer.Circular = false;

			myFldCache = new QFormattedFieldValuesCache(new QFormattedFieldValuesCache.FormattedFieldValuesDelegate(getFieldData));
		}


		/// <summary>
		/// Stops the timers first, then detaches the instrument, then clears and disposes the
		/// proxy; after this myParent is null, so no other member that uses it may be called.
		/// </summary>
		private void deinit()
		{
			myNewLowTimer.Dispose();
			myNewHighTimer.Dispose();
			myFlashTimer.Dispose();

			if (myInstrument != null)
			{
				// Handlers are removed with fresh delegate instances, which works because delegate
				// removal matches by target and method.
				myParent.CompositeStatus.Remove(myInstrument);
				myInstrument.FieldsChangedEvent -= new FieldsChangedDelegate(OnFieldsChanged_InvalidateCells);
				myInstrument.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				myInstrument.Dispose();
				myInstrument = null;
			}


			// detach from GUI & clear all
			if (myGUIProxy != null)
			{
				myGUIProxy.Clear();
				myGUIProxy.Dispose();
				myGUIProxy = null;
			}

			myParent = null;
		}


		/// <summary>
		/// Matching ignores case; on a match the new instrument keeps the old analytics name and
		/// the previous-price count, the old one is unhooked and disposed, the cache is cleared and
		/// the whole row is redrawn. Returns 1 for a replacement, 0 otherwise.
		/// </summary>
		public int ReplaceSymbol(string oldSymbol, string newSymbol)
		{
			if (myInstrument.Symbol.ToUpper() == oldSymbol.ToUpper())
			{
				Instrument newInstrument = myParent.InstrumentSource.CreateInstrument(newSymbol, myInstrument.AnalyticsName);

				myParent.CompositeStatus.Remove(myInstrument);
				myInstrument.FieldsChangedEvent -= new FieldsChangedDelegate(OnFieldsChanged_InvalidateCells);
				myInstrument.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				myInstrument.Dispose();

				myInstrument = newInstrument;
				myInstrument.FieldsChangedEvent += new FieldsChangedDelegate(OnFieldsChanged_InvalidateCells);
				myInstrument.StatusChangedEvent += new StatusChanged(OnStatusChanged);
				myParent.CompositeStatus.Add(myInstrument);

				myFldCache.InvalidateAll();
				myGUIProxy.RowChanged();
				return 1;
			}
			return 0;
		}


		#region +/-/(0) handling
		/// <summary>
		/// Examples: NaN gives -2, -0.5 gives -1, 0 gives 0, 3.2 gives 1.
		/// </summary>
		private int ExtSign(double d)
		{
			return double.IsNaN(d) ? cNaNSign : Math.Sign(d);
		}
		#endregion


		#region Runtime directionality on Last flashing
		// first part of currency flashing imlep -- 
		// store value if necessary for a comparison and set the state variables
		// is invoked when any field is changed
		private void setFlashing()
		{
			// first check the range
			double currNetChange = (double) (Price) ReadNetChange();
			// A NaN net change leaves the baseline and direction untouched and starts no flash.
			if (double.IsNaN(currNetChange))
				return;

			// if there is no previous then just store and do nothing
			if (double.IsNaN(myPrevNetChange))
			{
				// The first valid value only seeds the baseline. Later, a move from 1.50 to 1.25
				// gives direction -1 and a down flash; an unchanged value gives 0 and the zero
				// flash kit.
				myPrevNetChange = currNetChange;
				return;
			}

			// calc the direction
			myFlashingDirection = Math.Sign(currNetChange - myPrevNetChange);

			// restore the previous value for a next comparison
			myPrevNetChange = currNetChange;

			// start the timer
			myFlashTimer.Restart();
		}


		// first part of Hi/Lo flashing impl -- 
		// store value if necessary for a comparison and set the state variables
		// is invoked when High/Low fields are changed
		private void setNewHigh()
		{
			// Each further new high restarts the 5 s period, so a run of highs keeps the highlight
			// on.
			myNewHighTimer.Restart();
		}
		private void setNewLow()
		{
			// Low counterpart of setNewHigh.
			myNewLowTimer.Restart();
		}


		// second part of  imlep --
		// simply initiates a Cell change event
		private void OnFlashTimerTick(object sender, EventArgs e)
		{
			// check we're visible
			if (myGUIProxy == null || !myGUIProxy.IsVisible())
				return;
			// initate a cell changed event
			myGUIProxy.CellChanged(getFlashingColumns());
		}


		// second part of Hi/Lo flashing impl -- 
		// simply initiates a Cell change event
		private void OnNewHighTimerTick(object sender, EventArgs e)
		{
			// check we're visible
			if (myGUIProxy == null || !myGUIProxy.IsVisible())
				return;
			// initate a cell changed event
			myGUIProxy.CellChanged(getNewHLColumns(HighLow.High));
		}
		/// <summary>
		/// Redraws the new-low columns when the 5 s low highlight period ends.
		/// </summary>
		private void OnNewLowTimerTick(object sender, EventArgs e)
		{
			// check we're visible
			if (myGUIProxy == null || !myGUIProxy.IsVisible())
				return;
			// initate a cell changed event
			myGUIProxy.CellChanged(getNewHLColumns(HighLow.Low));
		}
		#endregion


		#region Callbacks from Instrument
		// just invalidate
		private void OnFieldsChanged_InvalidateCells(Record record, RecordField[] flds)
		{
			// first invalidate cache -- ALWAYS
			myFldCache.Invalidate(flds);

			// do nothing if we're not visible
			if (myGUIProxy == null || !myGUIProxy.IsVisible())
				return;

			// Everything from here on runs only for a visible row, so the high, low and net-change
			// baselines are not advanced while the row is hidden.
			IndexCollection indices = new IndexCollection();
			bool needsFlashFiring = false;
			bool needsNewHighFiring = false;
			bool needsNewLowFiring = false;
			bool needsColoring = false;

			// find indices to invalidate
			foreach (RecordField fld in flds)
			{
				// Negative when the field's column is not visible.
				int idx = myParent.GetVisibleColumnIndexFor(fld);
				if (idx >= 0)
					indices.Add(idx);

				// we're interested only in some fields - like Last/High/Low/NetChange that could cause flashing
				if (fld == StandardRecordFields.LAST)
				{
					// A LAST change triggers setFlashing after the loop; the flash direction comes
					// from NET_CHANGE, not from LAST.
					needsFlashFiring = true;
					indices.Add(getFlashingColumns());
				}
				else if (fld == StandardRecordFields.NET_CHANGE)
				{
					double currNetChange = (double) (Price) ReadNetChange();
					// Compares against the baseline kept by setFlashing; e.g. previous 0.5 and
					// current -0.2 give 1 versus -1, so the colored columns are redrawn.
					needsColoring = ExtSign(myPrevNetChange) != ExtSign(currNetChange);
					if (needsColoring)
						indices.Add(getColoredColumns());
				}
				else if (fld == StandardRecordFields.HIGH)
				{
					double currHigh = (double) (Price) ReadHigh();
					// Example: previous 10.0 and current 10.5 start the new-high highlight; a NaN
					// on either side never does.
					if (currHigh > myPrevHigh)
					{
						needsNewHighFiring = true;
						indices.Add(getNewHLColumns(HighLow.High));
					}
					// The baseline only moves to non-NaN values, so a NaN update does not reset
					// it.
					if (!double.IsNaN(currHigh))
						myPrevHigh = currHigh;
				}
				else if (fld == StandardRecordFields.LOW)
				{
					double currLow = (double) (Price) ReadLow();
					if (currLow < myPrevLow)
					{
						needsNewLowFiring = true;
						indices.Add(getNewHLColumns(HighLow.Low));
					}
					if (!double.IsNaN(currLow))
						myPrevLow = currLow;
				}
			}

			// check whether some flashing is needed
			if (needsFlashFiring)
				this.setFlashing();
			// The timers start after the loop, so each starts at most once per event even when
			// several fields arrive together.
			if (needsNewHighFiring)
				this.setNewHigh();
			if (needsNewLowFiring)
				this.setNewLow();

			// and finally fire
			myGUIProxy.CellChanged(indices);
		}


		/// <summary>
		/// Only index 0 is passed to CellChanged; nothing happens for a hidden row.
		/// </summary>
		private void OnStatusChanged(StatusSource s)
		{
			if (myGUIProxy == null || !myGUIProxy.IsVisible())
				return;

			// status is changed on all cells, actually
			myGUIProxy.CellChanged(0);
		}
		#endregion


		#region PlugIn Interface
		// returns the contents of the cell
		public object ReadFieldValue(RecordField fld)
		{
			// Returns the unformatted value from the live instrument, even in print mode.
			return myInstrument.ReadFieldValue(fld);
		}


		public string ShortErgonomicName
		{
			// The short name here is the delay-marked variant.
			get {return myInstrument.ShortErgonomicNameWithDelay;}
		}
		public string LongErgonomicName
		{
			get {return myInstrument.LongErgonomicName;}
		}
		public string ErgonomicName
		{
			// The parent's flag chooses between the long and short names.
			get {return (myParent.ShowLongErgonomicName) ? LongErgonomicName : ShortErgonomicName;}
		}
		#endregion


		#region IRow Impl
		// attaches the GUI proxy
		public GridControlRow GUIProxy
		{
			// Null until the grid attaches it; the timer and event handlers check for null before
			// redrawing.
			get {return myGUIProxy;}
			set { myGUIProxy = value;}
		}

		public StatusCode StatusCode {get {return myInstrument.StatusCode;}}

		/// <summary>
		/// Must run before drawing with InPrintPage set, because the print paths read
		/// mySnapshotInstrument.
		/// </summary>
		public void CreateSnapshot()
		{
			mySnapshotInstrument = myInstrument.Clone(true);
		}
		public void DropSnapshot()
		{
			// Releases the copy made by CreateSnapshot.
			mySnapshotInstrument.Dispose();
			mySnapshotInstrument = null;
		}

		/// <summary>
		/// Cells are drawn one at a time at a common height, so MeasureRow and DrawRow are not
		/// used.
		/// </summary>
		public ERowDrawStyle GetRowDrawStyle() { return ERowDrawStyle.StrictByCells | ERowDrawStyle.SameHeight; }

		// custom draw methode - not invoked
		public Size MeasureRow(SRowDrawInfo rdInfo) { return new Size(0,0);	}
		public void DrawRow(SRowDrawInfo rdInfo) { }

		#region Drawing impl
		// returns quick row height
		public int QuickRowHeight(UniGraphics g, float fontResizeRatio)
		{
			// Example: a 14 px line height with two previous prices gives 14 * 3 = 42 px.
			DalleZo.Avalanche.DrawingResourceKit.CellKitPair default_pair = myParent.ThemeKitCollection.GetDefault(0);
			default_pair.FontResizeRatio = fontResizeRatio;
			int nPrevPrices = myPrevPriceCount + 1;
			return default_pair.Measure(g, "").Height * nPrevPrices;
		}

		// returns regular content (moniker or readable value)
		public string GetCellContentAsString(object colExtId)
		{
			return getData(colExtId);
		}

		/// <summary>
		/// Builds "Name : raw =&gt; formatted" for Price columns and returns null for any other
		/// type or a null column id.
		/// </summary>
		public string GetPriceFormattingInfo(object colExtId)
		{
			if (colExtId == null)
				return null;
			SQColumn qCol = (SQColumn)colExtId;
			if (qCol.fld.FieldType != typeof(Price))
				return null;
			Price price = (Price)myInstrument.ReadFieldValue(qCol.fld);
			return qCol.fld.Name + " : " + price.RawIntString + " => " + getData(colExtId);
		}

		// returns the link
		public string GetCellContentAsLink(object colExtId)
		{
			return getLink(colExtId);
		}

		public string GetCellContentAsRtdLink(object colExtId, bool isSnapshot)
		{
			return getRtdLink(colExtId, isSnapshot);
		}

		// whether is last column
		private bool IsLASTColumn(SQColumn qCol)
		{
			return qCol.fld == StandardRecordFields.LAST;
		}
		/// <summary>
		/// A null column id is never the Last column.
		/// </summary>
		private bool IsLASTColumn(object colExtId)
		{
			if (colExtId == null)
				return false;
			return IsLASTColumn((SQColumn)colExtId);
		}

		// returns content
		private string getData(object colExtId)
		{
			// A null column id gives an empty string.
			return colExtId != null ? getData((SQColumn)colExtId) : "";
		}
		private string getData(SQColumn qCol)
		{
			// Print and raw-price modes read through getFieldData on each call instead of using
			// the cache.
			if (myParent.InPrintPage || myParent.ShowRawPrices)
				return getFieldData(qCol.fld);
			return myFldCache.getData(qCol.fld);
		}
		// returns data from instrument
		private string getFieldData(RecordField fld)
		{
			// Print mode reads the snapshot; the symbol column shows a name instead of a formatted
			// field.
			Instrument inst = myParent.InPrintPage ? mySnapshotInstrument : myInstrument;

			// special symbol handling
			if (fld == StandardRecordFields.SYMBOL)
				return myParent.ShowLongErgonomicName ? inst.LongErgonomicName : inst.ShortErgonomicNameWithDelay;

			// if no special treatment -- create key directly from Instrument
			string resString = inst.ReadFormattedFieldValue(fld);
			// In raw mode a Price value gets its raw integer string appended in angle brackets
			// after the formatted text.
			if (fld.FieldType == typeof(Price) && myParent.ShowRawPrices)
			{
				Price price = (Price)inst[fld];
				resString += "<"+price.RawIntString+">";
			}
			return resString;
		}

		// hyperlink keys
		private string getLink(object colExtId)
		{
			return colExtId != null ? getLink((SQColumn)colExtId) : "";
		}
		/// <summary>
		/// Symbol columns link by symbol through the long or short name form; other named columns
		/// link to "signature.fieldName"; an unnamed column gives an empty string.
		/// </summary>
		private string getLink(SQColumn qCol)
		{
			Instrument inst = myParent.InPrintPage ? mySnapshotInstrument : myInstrument;

			if (qCol.IsSymbol())
				return myParent.ShowLongErgonomicName ? ValueLinkSource.GetLongErgonomicNameValueLinkString(inst.Symbol) : ValueLinkSource.GetShortErgonomicNameValueLinkString(inst.Symbol);
			if (qCol.ColumnName.Length > 0)
			{
				string anm = inst.Signature + "." + qCol.fld.Name;
				return ValueLinkSource.GetRecordFieldLinkString(anm);
			}
			return "";
		}

		// rtd link keys
		private string getRtdLink(object colExtId)
		{
			return getRtdLink(colExtId, false);
		}
		private string getRtdLink(object colExtId, bool isSnapshot)
		{
			return colExtId != null ? getRtdLink((SQColumn)colExtId, isSnapshot) : "";
		}
		/// <summary>
		/// Only record-field columns with a non-empty decoded symbol get a link. "Black Scholes"
		/// analytics fields also pass the first four parameter values, read in order as forward,
		/// interest rate, day-count string and schedule; all other fields use the plain form with
		/// the snapshot flag false.
		/// </summary>
		private string getRtdLink(SQColumn qCol, bool isSnapshot)
		{
			if (!qCol.IsRecordField())
				return "";
			RecordField fld = qCol.fld;
			Instrument inst = myParent.InPrintPage ? mySnapshotInstrument : myInstrument;

			string symbol = inst.DecodedSymbol;
			if (symbol.Length == 0)
				return "";

			if (inst.AnalyticsName == "Black Scholes" && ValueLinkSource.IsAnalyticsRecordField(fld))
			{
				object[] analytics_data = inst.ParameterValues;
				double forward = (double)analytics_data[0];
				double interestRate = (double)analytics_data[1];
				string daycountString = (string)analytics_data[2];
				string schedule = (string)analytics_data[3];
				return ValueLinkSource.GetRtdBlackScholesLinkString(symbol, fld.RtdName, isSnapshot, forward, interestRate, daycountString, schedule);
			}
			return ValueLinkSource.GetRtdFieldLinkString(symbol, fld.RtdName, false);
		}

		// temporary for sufix tester
		private string testGetLastSuffix()
		{
			// The counter runs 1, 2, 3, 0, which returns "f", "sf", "" and "s" in turn.
			myTestGetLastSuffixCounter++;
			myTestGetLastSuffixCounter %= 4;
			if (myTestGetLastSuffixCounter == 0)
				return "s";
			if (myTestGetLastSuffixCounter == 1)
				return "f";
			if (myTestGetLastSuffixCounter == 2)
				return "sf";
			return "";
		}

		// returns separate sufix to print in the normal font
		private bool getSuffixInfo(object extColId, out string maxSuffix, out string curSuffix)
		{
			// A null column id yields no suffix and null outputs.
			if (extColId != null)
			{
				SQColumn qCol = (SQColumn) extColId;
				return getSuffixInfo(qCol.fld, out maxSuffix, out curSuffix);
			}
			maxSuffix = curSuffix = null;
			return false;
		}
		private bool getSuffixInfo(RecordField fld, out string maxSuffix, out string curSuffix)
		{
			// Suffix information always comes from the live instrument's record, even in print
			// mode.
			return InstrumentUtility.GetSuffixInfo(fld, myInstrument.GetInnerRecord(), out maxSuffix, out curSuffix);
		}
		#endregion


		// returns prev content (index == -1 gives the content to print on the first ("main") line)
		private string getPrevData(object colExtId, int prevIndex)
		{
			// prevIndex 0 is the first previous line. Example: prevIndex 1 in the Bid column reads
			// field "PrvBid2"; in the symbol column it shows "& 2"; an index of 3 or more, or an
			// unmapped column, gives "".
			if (colExtId == null)
				return "";
			SQColumn qCol = (SQColumn) colExtId;

			Instrument inst = myParent.InPrintPage ? mySnapshotInstrument : myInstrument;

			// "symbol" cell -- return just the index
			if (qCol.IsSymbol())
				return "& " + (prevIndex+1).ToString();

			if (!(prevIndex < 3))
				return "";
			if (qCol.fld.Name == "Last")
				return inst.ReadFormattedFieldValue("Prev" + (prevIndex+1).ToString());
			if (qCol.fld.Name == "Bid")
				return inst.ReadFormattedFieldValue("PrvBid" + (prevIndex+1).ToString());
			if (qCol.fld.Name == "Ask")
				return inst.ReadFormattedFieldValue("PrvAsk" + (prevIndex+1).ToString());
			if (qCol.fld.Name == "Time")
				return inst.ReadFormattedFieldValue("PrvTm" + (prevIndex+1).ToString());
			if (qCol.fld.Name == "Contributor")
				return inst.ReadFormattedFieldValue("PrCntrb" + (prevIndex+1).ToString());
			return "";
		}


		// draws a red/orange dot at right border of cell - status hint
		private void drawStatusHint(SCellDrawInfo cdInfo)
		{
			// A 5 x 5 dot placed 10 px from the right edge and 5 px below the top of the cell.
			int dotX = cdInfo.drawRect.Right - 10;
			int dotY = cdInfo.drawRect.Top + 5;
			int dotW = 5;
			int dotH = 5;

			UniBrush brush = null;
			switch (StatusCode)
			{
				case StatusCode.StatusCode_Error:
					brush = new UniBrush(Color.Red);
					cdInfo.g.FillEllipse(brush, dotX, dotY, dotW, dotH);
					break;
				case StatusCode.StatusCode_Warning:
					brush = new UniBrush(Color.Orange);
					cdInfo.g.FillEllipse(brush, dotX, dotY, dotW, dotH);
					break;
					// any other status - do not draw anything
			}
			// The brush is created only for error and warning status, so it is disposed only then.
			if (brush != null)
				brush.Dispose();
		}


		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			// Measures the current text, with its suffix if any, and then scales the height by the
			// number of lines, as QuickRowHeight does.
			DalleZo.Avalanche.DrawingResourceKit.CellKitPair pair = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);

			pair.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			string sdata = getData(cdInfo.extColId);
			string suffix, suffixColor;
			bool hasSuffix = this.getSuffixInfo(cdInfo.extColId, out suffix, out suffixColor);

			Size sz;
			if (hasSuffix)
				sz = pair.Measure(cdInfo.g, sdata, suffix);
			else
				sz = pair.Measure(cdInfo.g, sdata);
			int nPrevPrices = myPrevPriceCount + 1;
			sz.Height *= nPrevPrices;
			return sz;
		}

		// for autowidth feature
		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			// Same text and suffix as MeasureCell, so the fitted ratio matches what is drawn.
			DalleZo.Avalanche.DrawingResourceKit.CellKitPair pair = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);
			string sdata = getData(cdInfo.extColId);
			string suffix, suffixColor;
			bool hasSuffix = this.getSuffixInfo(cdInfo.extColId, out suffix, out suffixColor);
			if (hasSuffix)
				return pair.CalcFitWidthFontResizeRatio(cdInfo.g, sdata, suffix, width);
			else
				return pair.CalcFitWidthFontResizeRatio(cdInfo.g, sdata, width);
		}


		// direction support
		private object ReadNetChange() { return myInstrument.ReadFieldValue(StandardRecordFields.NET_CHANGE);  }
		private object ReadLast() { return myInstrument.ReadFieldValue(StandardRecordFields.LAST); }
		private object ReadHigh() { return myInstrument.ReadFieldValue(StandardRecordFields.HIGH); }
		private object ReadLow() { return myInstrument.ReadFieldValue(StandardRecordFields.LOW); }


		// draws all additional prev lines
		public void DrawCell(SCellDrawInfo cdInfo)
		{
			// Example: a 60 px cell with two previous prices gives 20 px lines; i = -1 draws the
			// current line at Y, 0 at Y+20 and 1 at Y+40.
			if (myPrevPriceCount > 0)
			{
				Rectangle newRect = cdInfo.drawRect;
				newRect.Height /= 1 + myPrevPriceCount;
				for (int i=-1; i<myPrevPriceCount; i++)
				{
					cdInfo.drawRect = newRect;
					DrawInternalCell(cdInfo, i);
					newRect.Y += newRect.Height;
				}
			}
			else
				DrawInternalCell(cdInfo, -1);
		}

		#region Direction Support
		private bool isFlashingColumn(SQColumn qCol)
		{
			// "All cells" flashes every column; any other value names the one field column that
			// flashes.
			SDirectionRecord dirTheme = myParent.Theme.Direction;
			return dirTheme.FlashCellName == "All cells" || dirTheme.FlashCellName == qCol.fld.Name;
		}
		private bool isNewHLColumn(SQColumn qCol, HighLow hl)
		{
			SDirectionRecord dirTheme = myParent.Theme.Direction;
			// "High/Low" limits the highlight to the column whose field name matches the enum
			// name, High or Low.
			return dirTheme.NewHLCellName == "All cells" || (dirTheme.NewHLCellName == "High/Low" && qCol.fld.Name == hl.ToString());
		}
		private IndexCollection getFlashingColumns()
		{
			SDirectionRecord dirTheme = myParent.Theme.Direction;
			// These index lists feed CellChanged and must pick the same columns the matching is...
			// predicate selects when drawing.
			if (dirTheme.FlashCellName == "All cells")
				return myParent.GetVisibleColumnIndices();
			IndexCollection idxCol = new IndexCollection();
			int idx = myParent.GetVisibleColumnIndexFor(dirTheme.FlashCellName);
			if (idx >= 0)
				idxCol.Add(idx);
			return idxCol;
		}
		private IndexCollection getColoredColumns()
		{
			SDirectionRecord dirTheme = myParent.Theme.Direction;
			if (dirTheme.PaintCellName == "All cells")
				return myParent.GetVisibleColumnIndices();
			IndexCollection idxCol = new IndexCollection();
			int idx = myParent.GetVisibleColumnIndexFor(dirTheme.PaintCellName);
			if (idx >= 0)
				idxCol.Add(idx);
			return idxCol;
		}
		/// <summary>
		/// Any theme value other than "All cells" or "High/Low" gives an empty list, so nothing is
		/// redrawn.
		/// </summary>
		private IndexCollection getNewHLColumns(HighLow hl)
		{
			SDirectionRecord dirTheme = myParent.Theme.Direction;
			if (dirTheme.NewHLCellName == "All cells")
				return myParent.GetVisibleColumnIndices();
			if (dirTheme.NewHLCellName == "High/Low")
			{
				IndexCollection idxCol = new IndexCollection();
				int idx = myParent.GetVisibleColumnIndexFor(hl.ToString());
				if (idx >= 0)
					idxCol.Add(idx);
				return idxCol;
			}
			return new IndexCollection();
		}
		#endregion


		private void DrawInternalCell(SCellDrawInfo cdInfo, int prevIndex)
		{
			// Previous lines never flash or take direction colors.
			bool isPrevLine = prevIndex >= 0;

			CellKitPair pair = myParent.ThemeKitCollection.GetDefault(cdInfo.rowIndex);

			// column with index -1 could be empty -- print just empty string then
			if (cdInfo.extColId == null)
			{
				// Draws an empty string with the column's alignment for a cell that has no column
				// id.
				pair.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				pair.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
				pair.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
				return;
			}

			SQColumn qCol = (SQColumn) cdInfo.extColId;

			SDirectionRecord dirTheme = myParent.Theme.Direction;
			bool doFlash = myFlashTimer.Enabled && isFlashingColumn(qCol);
			bool doNewHigh = myNewHighTimer.Enabled && isNewHLColumn(qCol, HighLow.High);
			bool doNewLow = myNewLowTimer.Enabled && isNewHLColumn(qCol, HighLow.Low);
			// Timer-driven styles apply only to the current line and not while printing.
			bool always = (doFlash || doNewHigh || doNewLow) && !myParent.InPrintPage && !isPrevLine;
			bool doDirection = (dirTheme.PaintCellName == "All cells" || dirTheme.PaintCellName == qCol.fld.Name) && !isPrevLine;

			// Bid and Ask cells get a separate fore color when the instrument flags its bid/ask as
			// less current.
			bool doTimeSpecially = qCol.IsBidOrAsk() && (bool) myInstrument.ReadFieldValue(StandardRecordFields.IS_BIDASKLESSCURRENT);

			if (always)
			{
				// check direction -- new or sink
				int dir = doFlash ? myFlashingDirection : doNewHigh ? +1 : doNewLow ? -1 : 0;

				// The flash direction takes priority over a new high, which takes priority over a
				// new low; a new high maps to +1 and a new low to -1.
				if (dir == 0)
					pair = myParent.ThemeKitCollection.GetInstrumentFlashZero(cdInfo.rowIndex);
				else if (dir > 0)
				{
					if (doNewHigh)
						pair = myParent.ThemeKitCollection.GetInstrumentFlashHigh(cdInfo.rowIndex);
					else
						pair = myParent.ThemeKitCollection.GetInstrumentFlashUp(cdInfo.rowIndex);
				}
				else
				{
					if (doNewLow)
						pair = myParent.ThemeKitCollection.GetInstrumentFlashLow(cdInfo.rowIndex);
					else
						pair = myParent.ThemeKitCollection.GetInstrumentFlashDown(cdInfo.rowIndex);
				}
			}
			else if (doDirection && !cdInfo.isSelected)
			{
				// Static coloring from the sign of the net change, skipped for selected cells; NaN
				// uses the undefined kit.
				double changed = (double) (Price) ReadNetChange();
				if (double.IsNaN(changed))
					pair = myParent.ThemeKitCollection.GetInstrumentDirUndefined(cdInfo.rowIndex);
				else if (changed > 0)
					pair = myParent.ThemeKitCollection.GetInstrumentDirUp(cdInfo.rowIndex);
				else if (changed < 0)
					pair = myParent.ThemeKitCollection.GetInstrumentDirDown(cdInfo.rowIndex);
				else // (changed == 0)
					pair = myParent.ThemeKitCollection.GetInstrumentDirZero(cdInfo.rowIndex);
			}


			// if the symbol is printed here -- no suffixes are possible - draw right now
			if (qCol.IsSymbol())
			{
				pair.FontResizeRatio = cdInfo.grid.FontResizeRatio;
				if (isPrevLine)
				{
					// Previous lines in the symbol column show "& n" right-aligned; only the
					// current line gets the status dot.
					pair.HorizontalAlignment = EHorAlign.Right;
					pair.Draw(cdInfo.g, cdInfo.drawRect, getPrevData(cdInfo.extColId, prevIndex), cdInfo.isSelected);
				}
				else
				{
					// render current
					pair.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;
					pair.Draw(cdInfo.g, cdInfo.drawRect, getData(cdInfo.extColId), cdInfo.isSelected);
					// render status marker
					this.drawStatusHint(cdInfo);
				}
				return;
			}

			pair.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			pair.HorizontalAlignment = cdInfo.grid.Columns[cdInfo.colIndex].HAlign;

			// it is numeric value with potential subscript - separate printing
			string cellText = isPrevLine ? getPrevData(cdInfo.extColId, prevIndex) : getData(cdInfo.extColId);
			// Previous lines show the Prev* field values and the current line shows the cached or
			// direct value.
			if (doTimeSpecially)
			{
				// process time specially if necessary
				pair = pair.Clone();
				pair.ForeColor = myParent.Theme.LessCurrentBidAskColor;
			}

			string suffix, suffixColor;
			if (this.getSuffixInfo(qCol.fld, out suffix, out suffixColor))
			{
				// check is it is a current or previous - if "then drop current suffixes"
				if (isPrevLine)
					suffixColor = "";
				pair.Draw(cdInfo.g, cdInfo.drawRect, cellText, suffixColor, suffix, cdInfo.isSelected);
			}
			else
				pair.Draw(cdInfo.g, cdInfo.drawRect, cellText, cdInfo.isSelected);



			if (doTimeSpecially)
			{
				pair.Dispose();
			}
		}

		public SQRowEditInfo GetEditInfo(SQColumn extColId)
		{
			// Only the symbol column is editable; the initial text rebuilds "SYM&N" so it parses
			// back through checkForPrevPrices.
			SQRowEditInfo result = new SQRowEditInfo();
			result.isEditable = extColId.IsSymbol();
			result.isUpdatable = false;
			result.initEditCtx = myInstrument.Symbol;
			if (myPrevPriceCount > 0)
				result.initEditCtx += "&" + myPrevPriceCount.ToString();
			result.editActionTitle = "&Symbol '" + result.initEditCtx + "'";
			result.editFont = null;
			return result;
		}


		public bool ShouldRemoveAfterIPE(bool isCanceled)
		{
			// Rows are never removed after in-place editing ends.
			return false;
		}


		public bool SetEditText(object extColId, string editCtx)
		{
			// Edited text is never applied here.
			return false;
		}


		public bool IsSymbolRow()
		{
			return true;
		}
		public bool IsSymbolOrExpressionRow()
		{
			return true;
		}
		public string GetSymbol()
		{
			return myInstrument.Symbol;
		}
		#endregion


		#region Additional prev rows access
		public int PrevRowCount
		{
			// The setter does not check the range; a changed count makes the proxy rebuild the
			// grid structure, so a proxy must be attached.
			set
			{
				// do nothing if the count's not changed
				if (value == myPrevPriceCount)
					return;

				myPrevPriceCount = value;

				// redraw the grid
				myGUIProxy.StructChanged();
			}
			get { return myPrevPriceCount; }
		}
		#endregion

		public string GetCellToolTip(SQColumn extColId)
		{
			// Uses the short name, or the decoded symbol when it is empty; the initial status
			// shows the expiration instead of the status description.
			if (extColId.IsSymbol())
			{
				string nick = myInstrument.ShortErgonomicName;
				if (nick.Length == 0)
					nick = SymbolNameEncoder.Decode(myInstrument.Symbol);
				return myInstrument.StatusCode != StatusCode.StatusCode_Initial
					? nick + ": " + myInstrument.StatusDescription.ToString()
					: nick + ": Expiration: " + myInstrument.ReadFormattedFieldValue(StandardRecordFields.EXPIRATION);
			}
			return "";
		}

		#region Analytics
		/// <summary>
		/// The analytics members forward straight to the live instrument.
		/// </summary>
		public bool HasEditableAnalyticParameters()
		{
			return myInstrument.HasEditableAnalyticParameters();
		}
		public void EditAnalyticParameters(Form parentForm, string caption)
		{
			myInstrument.EditAnalyticParameters(parentForm, caption);
		}
		public bool HasWhatIf()
		{
			return myInstrument.HasWhatIf();
		}
		public void WhatIf()
		{
			myInstrument.WhatIf();
		}
		#endregion

		public FormatDefinition GetFormatDefinition()
		{
			// Returns the live instrument's format definition.
			return myInstrument.FormatDefinition;
		}
	}
}
