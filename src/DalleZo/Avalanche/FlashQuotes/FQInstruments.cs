/*
 * Supplies grid rows for a quotes view: FlashQuotesDoubleInstrument puts a call, a put and an
 * optional underlyer in one row, FlashQuotesSumInstrument shows a totals row, and SFColumn
 * identifies a column by name, record field and group id. The grid gives each row a GridControlRow
 * through GUIProxy, then calls MeasureCell, DrawCell and related methods with an SCellDrawInfo
 * whose extColId is an SFColumn. In the double row the group id picks which wrapped instrument
 * answers. The sum row reads cached volume and open interest totals; these go stale when the
 * shared InstrumentSet raises ContentChangedEvent, and the row is then asked to repaint. Both rows
 * persist through NamedValues with an IFormatter or through a short brace-delimited text, and
 * CreateSnapshot and DropSnapshot freeze values that the sum row reads while its parent is
 * printing.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.IO;
using System.Drawing;

using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.PlugIn;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;


namespace DalleZo.Avalanche.FlashQuotes {
	// ------------------------------ FlashQuotesDoubleInstrument ------------------------------

	public class FlashQuotesDoubleInstrument : IFlashQuotesInstrument, IDisposable {
		/// <summary>
		/// Row this object draws into; null until the grid assigns it, and the GUIProxy setter
		/// passes it down to every wrapped leg.
		/// </summary>
		private GridControlRow	myGUIProxy;
		private FlashQuotesDataSource	myParent;

		/// <summary>
		/// Call leg (group 0) and put leg (group 1); either is null when the pair had no such
		/// instrument.
		/// </summary>
		private FlashQuotesInstrument	myInstrument0;
		private FlashQuotesInstrument	myInstrument1;
		/// <summary>
		/// Underlyer leg, answering columns of group -1; init marks it NeverColor.
		/// </summary>
		private FlashQuotesInstrument	myUnderInstrument;

		/// <summary>
		/// A false value means the symbol (or month/year) is shown for this row; persistence stores
		/// the negation as a display flag or a non-empty field.
		/// </summary>
		private bool	myIsContinuation;
		private bool	myIsMYContinuation;

		/// <summary>
		/// Set only when the pair's InfoStrike is not -1; the three info values then override
		/// strike and month/year cells, and -1 marks them unset.
		/// </summary>
		private bool	myHasInfoValues	= false;
		private int		myInfoStrike	= -1;
		private int		myInfoYear		= -1;
		private int		myInfoMonth		= -1;


		public FlashQuotesDoubleInstrument(FlashQuotesDataSource aParent, OptionInstrumentPair pair) {
			init(aParent, pair);
		}

		/// <summary>
		/// Reads the NamedValues that Serialize writes; a missing symbol key yields a null leg and
		/// missing info keys yield -1, which leaves the info values unset.
		/// </summary>
		public FlashQuotesDoubleInstrument(FlashQuotesDataSource aParent, IFormatter formatter, Stream stream) {
			NamedValues	nv = (NamedValues)formatter.Deserialize(stream);
			string		sym0 = (string)nv["Symbol0"];
			string		sym1 = (string)nv["Symbol1"];
			string		symUnder = (string)nv["Underlyer"];

			// With IsContinuation keys present they are read directly; otherwise the display flags
			// are negated. Serialize writes only the display flags, and only when true, so a
			// stream without them loads as a continuation row.
			if (nv.Contains("IsContinuation")) {
				myIsContinuation = nv.SafeGetBoolean("IsContinuation", false);
				myIsMYContinuation = nv.SafeGetBoolean("IsMYContinuation", false);
			} else {
				bool displaySymbol = nv.SafeGetBoolean("DisplaySymbol", false);
				bool displayMY = nv.SafeGetBoolean("DisplayMY", false);

				myIsContinuation = !displaySymbol;
				myIsMYContinuation = !displayMY;
			}

			// Symbols are resolved through the parent's InstrumentSet; a null symbol leaves that
			// side of the pair null, and init then creates no leg for it.
			Instrument instr0 = (sym0 == null) ? null : aParent.InstrumentSet[sym0];
			Instrument instr1 = (sym1 == null) ? null : aParent.InstrumentSet[sym1];
			Instrument instrUnder = (symUnder == null) ? null : aParent.InstrumentSet[symUnder];

			// Both persistence constructors rebuild an OptionInstrumentPair so that one init path
			// creates the legs.
			OptionInstrumentPair pair = new OptionInstrumentPair(0);
			pair.Call = instr0;
			pair.Put = instr1;
			pair.Underlyer = instrUnder;
			pair.InfoStrike = nv.SafeGetInt32("Strike", -1);
			pair.InfoMonth = nv.SafeGetInt32("Month", -1);
			pair.InfoYear = nv.SafeGetInt32("Year", -1);

			init(aParent, pair);
		}

		/// <summary>
		/// Null legs are left out, flags are written only when the symbol or month/year is
		/// displayed, and strike, month and year are written together only when info values exist.
		/// </summary>
		public void Serialize(IFormatter formatter, Stream stream) {
			NamedValues	nv = new NamedValues("FQDoubleInstrument");

			if (myInstrument0 != null) {
				nv.Add("Symbol0", myInstrument0.Symbol);
			}
			if (myInstrument1 != null) {
				nv.Add("Symbol1", myInstrument1.Symbol);
			}
			if (myUnderInstrument != null) {
				nv.Add("Underlyer", myUnderInstrument.Symbol);
			}
			if (!myIsContinuation) {
				nv["DisplaySymbol"] = true;
			}
			if (!myIsMYContinuation) {
				nv["DisplayMY"] = true;
			}
			if (myHasInfoValues) {
				nv["Strike"] = myInfoStrike;
				nv["Month"] = myInfoMonth;
				nv["Year"] = myInfoYear;
			}
			
			formatter.Serialize(stream, nv);
		}

		/// <summary>
		/// Parses the text from QuickSerialize: eight fields in braces, underlyer, call, put, two
		/// flags, strike, year, month. For example "{U,C,,,1,,,}" gives underlyer U, call C, no
		/// put, symbol continuation, month/year displayed and no info values.
		/// </summary>
		public FlashQuotesDoubleInstrument(FlashQuotesDataSource aParent, string quickSerializationString) {
			Parser	p = new Parser(quickSerializationString);

			p.SkipChar('{', false, false);
			
			string	sUnderlyerId = p.GetUpToDelimiter(',', false);
			string	sInstrument0 = p.GetUpToDelimiter(',', false);
			string	sInstrument1 = p.GetUpToDelimiter(',', false);
			string	sIsContinuation = p.GetUpToDelimiter(',', false);
			string	sIsMYContinuation = p.GetUpToDelimiter(',', false);
			
			string	sInfoStrike = p.GetUpToDelimiter(',', false);
			string	sInfoYear = p.GetUpToDelimiter(',', false);
			
			// The last field ends at the closing brace rather than a comma.
			string	sInfoMonth = p.GetUpToDelimiter('}', false);

			// Symbols are added to the parent's InstrumentSet before the indexer lookups below so
			// those lookups find them; empty call and put fields are skipped.
			aParent.InstrumentSet.Add(sUnderlyerId);
			if (sInstrument0.Length > 0) aParent.InstrumentSet.Add(sInstrument0);
			if (sInstrument1.Length > 0) aParent.InstrumentSet.Add(sInstrument1);

			// QuickSerialize writes "1" for a displayed field, but any non-empty text here counts
			// as not a continuation.
			myIsContinuation = (sIsContinuation.Length == 0);
			myIsMYContinuation = (sIsMYContinuation.Length == 0);

			Instrument	instr0 = (sInstrument0.Length == 0) ? null : aParent.InstrumentSet[sInstrument0];
			Instrument	instr1 = (sInstrument1.Length == 0) ? null : aParent.InstrumentSet[sInstrument1];
			Instrument	instrUnder = (sUnderlyerId.Length == 0) ? null : aParent.InstrumentSet[sUnderlyerId];

			// Empty info fields become -1; int.Parse throws on text that is not a whole number.
			int infoStrike = (sInfoStrike.Length == 0) ? -1 : int.Parse(sInfoStrike);
			int infoYear = (sInfoYear.Length == 0) ? -1 : int.Parse(sInfoYear);
			int infoMonth = (sInfoMonth.Length == 0) ? -1 : int.Parse(sInfoMonth);

			OptionInstrumentPair pair = new OptionInstrumentPair(0);
			pair.Call = instr0;
			pair.Put = instr1;
			pair.Underlyer = instrUnder;
			pair.InfoStrike = infoStrike;
			pair.InfoMonth = infoMonth;
			pair.InfoYear = infoYear;

			init(aParent, pair);
		}

		/// <summary>
		/// Produces the eight-field text read by the string constructor, keeping its field order,
		/// with year before month.
		/// </summary>
		public string QuickSerialize() {
			// The underlyer is written as an empty field when missing, like the call and put.
			string	sUnder = (myUnderInstrument == null) ? "" : myUnderInstrument.Symbol;

			string	sInstr0 = (myInstrument0 == null) ? "" : myInstrument0.Symbol;
			string	sInstr1 = (myInstrument1 == null) ? "" : myInstrument1.Symbol;
			// An empty flag field means continuation, mirroring the parser's empty-is-continuation
			// rule.
			string	sIsCont = myIsContinuation ? "" : "1";
			string	sIsMYCont = myIsMYContinuation ? "" : "1";
			// Without info values all three fields are empty, so reading back gives a strike of -1
			// and no info values.
			string	sInfoStrike = myHasInfoValues ? myInfoStrike.ToString() : "";
			string	sInfoYear = myHasInfoValues ? myInfoYear.ToString() : "";
			string	sInfoMonth = myHasInfoValues ? myInfoMonth.ToString() : "";

			StringBuilder	sb = new StringBuilder();

			sb.Append("{");
			sb.Append(sUnder + ",");
			sb.Append(sInstr0 + ",");
			sb.Append(sInstr1 + ",");
			sb.Append(sIsCont + ",");
			sb.Append(sIsMYCont + ",");
			sb.Append(sInfoStrike + ",");
			sb.Append(sInfoYear + ",");
			sb.Append(sInfoMonth + "}");

			return sb.ToString();
		}

		public void Dispose() {
			deinit();
		}

		/// <summary>
		/// Wraps each non-null leg in a new FlashQuotesInstrument that this object owns and
		/// disposes in deinit.
		/// </summary>
		private void init(FlashQuotesDataSource aParent, OptionInstrumentPair pair) {
			myParent = aParent;

			if (pair.Call != null) {
				myInstrument0 = new FlashQuotesInstrument(aParent, pair.Call);
			}
			if (pair.Put != null) {
				myInstrument1 = new FlashQuotesInstrument(aParent, pair.Put);
			}
			if (pair.Underlyer != null) {
				myUnderInstrument = new FlashQuotesInstrument(aParent, pair.Underlyer);
				myUnderInstrument.NeverColor = true;
			}

			// Only the strike decides whether info values exist; a pair with strike 50 and month
			// -1 still stores month -1 and shows it.
			myHasInfoValues = (pair.InfoStrike != -1);
			if (myHasInfoValues) {
				myInfoStrike = pair.InfoStrike;
				myInfoYear = pair.InfoYear;
				myInfoMonth = pair.InfoMonth;
			}
			// The row is attached later through the GUIProxy setter, which also reaches the legs
			// created here.
			myGUIProxy = null;
		}

		/// <summary>
		/// Each leg is detached from the row before it is disposed; the row is then cleared and
		/// disposed here too.
		/// </summary>
		private void deinit() {
			if (myInstrument0 != null) {
				myInstrument0.GUIProxy = null;
				myInstrument0.Dispose();
				myInstrument0 = null;
			}
			if (myInstrument1 != null) {
				myInstrument1.GUIProxy = null;
				myInstrument1.Dispose();
				myInstrument1 = null;
			}
			if (myUnderInstrument != null) {
				myUnderInstrument.GUIProxy = null;
				myUnderInstrument.Dispose();
				myUnderInstrument = null;
			}
			if (myGUIProxy != null) {
				myGUIProxy.Clear();
				myGUIProxy.Dispose();
				myGUIProxy = null;
			}
			myParent = null;
		}



		/// <summary>
		/// Setting the row also sets it on every existing leg, so all legs draw into the same grid
		/// row.
		/// </summary>
		public GridControlRow GUIProxy {
			get {return myGUIProxy;}
			set {
				myGUIProxy = value;

				if (myInstrument0 != null) {
					myInstrument0.GUIProxy = value;
				}
				if (myInstrument1 != null) {
					myInstrument1.GUIProxy = value;
				}
				if (myUnderInstrument != null) {
					myUnderInstrument.GUIProxy = value;
				}
			}
		}


		/// <summary>
		/// The column's group id picks the leg. Replacement text comes only from group -1 columns,
		/// so strike, month/year, expiration and DTE cells in the underlyer's group show the pair's
		/// values measured by the underlyer leg.
		/// </summary>
		public Size MeasureCell(SCellDrawInfo cdInfo) {
			// try Instruments
			FlashQuotesInstrument	instr = GetInstrumentFromExtColId(cdInfo.extColId);
			
			if (instr != null) {
				string	extData = GetExtDataFromExtColId(cdInfo.extColId);	// try ExtData
				
				if (extData != null) {
					return instr.MeasureCellWithExternalData(cdInfo, extData);
				}
				else {
					return instr.MeasureCell(cdInfo);
				}
			}
			// With no leg for the column the empty string is measured with the grid's own cell
			// kit.
			return cdInfo.grid.GetCellKit(cdInfo.rowIndex, cdInfo.colIndex).Measure(cdInfo.g, "");
		}

		/// <summary>
		/// Measures caller-supplied text with the leg for the column, or with the grid's cell kit
		/// when there is none.
		/// </summary>
		public Size MeasureCellWithExternalData(SCellDrawInfo cdInfo, string extData) {
			FlashQuotesInstrument	instr = GetInstrumentFromExtColId(cdInfo.extColId);

			if (instr != null) {
				return instr.MeasureCellWithExternalData(cdInfo, extData);
			}
			else {
				return cdInfo.grid.GetCellKit(cdInfo.rowIndex, cdInfo.colIndex).Measure(cdInfo.g, extData);
			}
		}

		/// <summary>
		/// Follows the same leg and replacement-text choice as MeasureCell, so measured and drawn
		/// content agree.
		/// </summary>
		public void DrawCell(SCellDrawInfo cdInfo) {
			// try Instruments
			FlashQuotesInstrument	instr = GetInstrumentFromExtColId(cdInfo.extColId);
			
			if (instr != null) {
				string	extData = GetExtDataFromExtColId(cdInfo.extColId);	// try ExtData
				
				if (extData != null) {
					instr.DrawCellWithExternalData(cdInfo, extData);
				}
				else {
					instr.DrawCell(cdInfo);
				}
			}
			else {
				// Cells with no leg are still painted, using the row's empty kit.
				cdInfo.grid.GetEmptyRowKit(cdInfo.rowIndex).Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);	// empty kit
			}
		}

		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width) {
			FlashQuotesInstrument	instr = GetInstrumentFromExtColId(cdInfo.extColId);

			if (instr != null) {
				return instr.FitToCellWidthFontRatio(cdInfo, width);
			}
			// A ratio of 1.0 leaves the font size unchanged when no leg owns the column.
			return 1.0f;
		}

		/// <summary>
		/// Height comes from the theme's default data-row kit at the given font ratio, not from any
		/// leg.
		/// </summary>
		public int QuickRowHeight(UniGraphics g, float fontResizeRatio) {
			CellKitPair	cKit = myParent.ThemeKitCollection.GetDefault((int)RowType.Data);
			cKit.FontResizeRatio = fontResizeRatio;
			return cKit.Measure(g, "").Height;
		}

		/// <summary>
		/// Snapshots are forwarded to each present leg.
		/// </summary>
		public void CreateSnapshot() {
			if (myInstrument0 != null) {
				myInstrument0.CreateSnapshot();
			}
			if (myInstrument1 != null) {
				myInstrument1.CreateSnapshot();
			}
			if (myUnderInstrument != null) {
				myUnderInstrument.CreateSnapshot();
			}
		}

		public void DropSnapshot() {
			if (myInstrument0 != null) {
				myInstrument0.DropSnapshot();
			}
			if (myInstrument1 != null) {
				myInstrument1.DropSnapshot();
			}
			if (myUnderInstrument != null) {
				myUnderInstrument.DropSnapshot();
			}
		}

		internal bool IsContinuation {
			get {return myIsContinuation;}
			set {myIsContinuation = value;}
		}

		internal bool IsMYContinuation {
			get {return myIsMYContinuation;}
			set {myIsMYContinuation = value;}
		}

		/// <summary>
		/// extColId must be an SFColumn or null; any other type makes the cast throw.
		/// </summary>
		private FlashQuotesInstrument GetInstrumentFromExtColId(object extColId) {
			if (extColId == null) {
				return null;
			}
			SFColumn colData = (SFColumn)extColId;
			return InstrumentFromGroupId(colData.GroupId);
		}

		private FlashQuotesInstrument GetAnyOptionInstrument() {	// used to display Symbol, M|Y, DTE or Expiration for continuation instrument
			// The call is preferred; the put is used only when there is no call.
			if (myInstrument0 != null) {
				return myInstrument0;
			}
			if (myInstrument1 != null) {
				return myInstrument1;
			}
			return null;
		}

		private string GetAnyOptionData(object extColId) {
			FlashQuotesInstrument	instrument = GetAnyOptionInstrument();

			if (instrument == null) {
				return null;
			}
			return instrument.getData(extColId);
		}

		private string GetExtDataFromExtColId(object extColId) {	// retrives Strike or M|Y value from Info
			if (extColId != null) {
				SFColumn	colData = (SFColumn)extColId;

				// Only group -1 columns get replacement text; columns of the call and put groups
				// come from the leg itself.
				if (colData.GroupId != -1) {
					return null;
				}

				// Info strike wins; otherwise the raw strike of the call or put is shown as an
				// integer, and with neither leg the cell is blank, not the underlyer's value.
				if (colData.Fld == StandardRecordFields.STRIKE || colData.Fld == StandardRecordFields.RAW_STRIKE) {
					if (myHasInfoValues) {
						return myInfoStrike.ToString();
					}
					else {
						FlashQuotesInstrument	anyOption = GetAnyOptionInstrument();	// any option will do

						if (anyOption == null) {
							return "";
						}
						else {
							return ((int)anyOption.ReadFieldValue(StandardRecordFields.RAW_STRIKE)).ToString();
						}
					}
				}
				else if (colData == SFColumn.MONTH_AND_YEAR) {
					if (myHasInfoValues) {
						return FlashQuotesInstrument.FormatMonthAndYear(myInfoMonth, myInfoYear);
					}
					else {
						return GetAnyOptionData(extColId);	// from any option
					}
				}
				else if (colData.Fld == StandardRecordFields.SYMBOL) {
					// Null lets the symbol column fall through to the underlyer's own symbol.
					return null;
				}
				else if (colData.Fld == StandardRecordFields.EXPIRATION) {
					return GetAnyOptionData(extColId);	// from any option
				}
				else if (colData.Fld == StandardRecordFields.DTE) {
					return GetAnyOptionData(extColId);	// from any option
				}
			}
			return null;
		}
		
		/// <summary>
		/// Group -1 maps to the underlyer, 0 to the call, 1 to the put, and any other id to null.
		/// </summary>
		private FlashQuotesInstrument InstrumentFromGroupId(int groupId) {
			if (groupId == -1) {
				return myUnderInstrument;
			}
			if (groupId == 0) {
				return myInstrument0;
			}
			if (groupId == 1) {
				return myInstrument1;
			}
			return null;
		}

		/// <summary>
		/// Strike and month/year sort by the call, or by the put when there is no call; for other
		/// columns group 0 reads the call and every other group id, -1 included, reads the put.
		/// </summary>
		public IComparable GetComparableValue(SFColumn col) {
			bool	useC0 = (col.Fld == StandardRecordFields.STRIKE || col == SFColumn.MONTH_AND_YEAR);
			
			IFlashQuotesInstrument	instr = null;

			if (useC0) {
				instr = (myInstrument0 != null) ? myInstrument0 : myInstrument1;
			}
			else {
				if (col.GroupId == 0) {
					instr = myInstrument0;
				}
				else {
					instr = myInstrument1;	// PUT
				}
			}
			if (instr == null) {
				return null;
			}
			return instr.GetComparableValue(col);
		}


		/// <summary>
		/// Replacement text wins over the leg's content; a column with neither gives the empty
		/// string.
		/// </summary>
		public string GetCellContentAsString(Object extColId) {
			string	extData = GetExtDataFromExtColId(extColId);
			if (extData != null) {
				return extData;
			}

			IFlashQuotesInstrument	instr = GetInstrumentFromExtColId(extColId);
			if (instr == null) {
				return "";
			}
			return instr.GetCellContentAsString(extColId);
		}
	}

	// ---------------------------------------------------------------------
	//			RecordFieldGroupCalculator... family
	// ---------------------------------------------------------------------

	abstract class RecordFieldGroupCalculatorBase : IDisposable {
		/// <summary>
		/// Shared set whose values for one record field are summed by subclasses.
		/// </summary>
		private InstrumentSet		myInstrumentSet;
		private RecordField			myRecordField;

		/// <summary>
		/// Cached result plus its validity flag; Result fills the cache and OnContentChanged clears
		/// it.
		/// </summary>
		private bool	mySavedResultValid;
		private object	mySavedResult;

		/// <summary>
		/// Subscribes to the set's content changes, so Dispose must run to unsubscribe.
		/// </summary>
		public RecordFieldGroupCalculatorBase(InstrumentSet instrumentSet, RecordField recordField) {
			myInstrumentSet = instrumentSet;
			myRecordField = recordField;

			mySavedResultValid = false;
			mySavedResult = null;

			instrumentSet.ContentChangedEvent += new EventHandler(OnContentChanged);
		}

		public void Dispose() {
			myInstrumentSet.ContentChangedEvent -= new EventHandler(OnContentChanged);
			myInstrumentSet = null;
			myRecordField = null;

			mySavedResultValid = false;
			mySavedResult = null;
		}

		public bool IsField(RecordField field) {
			return (myRecordField == field);
		}

		/// <summary>
		/// The event fires only when a valid cache is dropped, so several changes between two reads
		/// of Result raise it once.
		/// </summary>
		protected virtual void OnContentChanged(object src, EventArgs e) {
			if (mySavedResultValid) {
				mySavedResultValid = false;
		
				if (ResultChangedEvent != null) {
					ResultChangedEvent(this, null);
				}
			}
		}

		/// <summary>
		/// Recomputed lazily from every value of the field in the set, only after a change or on
		/// first read.
		/// </summary>
		public object Result {
		get {
			if (!mySavedResultValid) {
				mySavedResult = Calculate(myInstrumentSet.GetAllValues(myRecordField));
				mySavedResultValid = true;
			}
			return mySavedResult;
		}}

		public event EventHandler ResultChangedEvent;

		// calculation handler
		protected abstract object Calculate(object[] values);
	}

	/// <summary>
	/// Sums a 32-bit record field across the instrument set.
	/// </summary>
	class IntSumRecordFieldGroupCalculator : RecordFieldGroupCalculatorBase {
		public IntSumRecordFieldGroupCalculator(InstrumentSet instrumentSet, RecordField recordField) : base(instrumentSet, recordField) {
			// Ensures the field holds ints, so the unboxing cast in Calculate cannot fail on type.
			Param.Check(recordField.FieldType == typeof(int));
		}

		/// <summary>
		/// Undefined values are skipped: for values 5, undefined and 7 the result is 12, and an
		/// empty set gives 0.
		/// </summary>
		protected override object Calculate(object[] values) {
			int	result = 0;
			int	intValue;

			foreach (object v in values) {
				intValue = (int)v;
				if (Value.IsDefined(intValue)) {
					result += intValue;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns int.MinValue when Result is null.
		/// </summary>
		public int IntResult {
		get {
			object r = Result;
			if (r == null) {
				return int.MinValue;
			}
			return (int)r;
		}}
	}

	/// <summary>
	/// Same scheme as the int calculator, for a 64-bit field.
	/// </summary>
	class LongSumRecordFieldGroupCalculator : RecordFieldGroupCalculatorBase {
		public LongSumRecordFieldGroupCalculator(InstrumentSet instrumentSet, RecordField recordField) : base(instrumentSet, recordField) {
			Param.Check(recordField.FieldType == typeof(long));
		}

		protected override object Calculate(object[] values) {
			long	result = 0;
			long	longValue;

			foreach (object v in values) {
				longValue = (long)v;
				if (Value.IsDefined(longValue)) {
					result += longValue;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns long.MinValue when Result is null.
		/// </summary>
		public long LongResult {
		get {
			object r = Result;
			if (r == null) {
				return long.MinValue;
			}
			return (long)r;
		}}
	}

	// ------------------------------ FlashQuotesSumInstrument ------------------------------

	public class FlashQuotesSumInstrument : IFlashQuotesInstrument, IDisposable {
		private GridControlRow	myGUIProxy;
		
		private FlashQuotesDataSource	myParent;
		/// <summary>
		/// The parent's InstrumentSet, shared with the two sum calculators.
		/// </summary>
		private InstrumentSet			myInstrumentSet;

		/// <summary>
		/// Volume and open interest totals; their change events trigger a repaint of this row.
		/// </summary>
		private LongSumRecordFieldGroupCalculator	myVolumeSum;
		private IntSumRecordFieldGroupCalculator	myOpenIntSum;

		/// <summary>
		/// Values frozen by CreateSnapshot and shown while the parent is printing.
		/// </summary>
		private long	myVolumeSumSnapshot;
		private int		myOpenIntSumSnapshot;


		public FlashQuotesSumInstrument(FlashQuotesDataSource aParent) {	// must be Created as Last instrument (after typical instruments and Continuations are Created)
			myParent = aParent;
			myInstrumentSet = myParent.InstrumentSet;
			InitSumFields();
		}

		/// <summary>
		/// The formatter and stream are not read: this row keeps no state of its own, matching the
		/// empty Serialize and QuickSerialize.
		/// </summary>
		public FlashQuotesSumInstrument(FlashQuotesDataSource aParent, IFormatter formatter, Stream stream) {
			myParent = aParent;
			myInstrumentSet = myParent.InstrumentSet;
			InitSumFields();
		}

		public FlashQuotesSumInstrument(FlashQuotesDataSource aParent, string quickSerializationData) {
			myParent = aParent;
			myInstrumentSet = myParent.InstrumentSet;
			InitSumFields();
		}

		public string QuickSerialize() {
			return "";
		}

		public void Dispose() {
			DeinitSumFields();
			
			myInstrumentSet = null;
			myParent = null;
		}

		private void InitSumFields() {
			myVolumeSum = new LongSumRecordFieldGroupCalculator(myInstrumentSet, StandardRecordFields.VOLUME);
			myVolumeSum.ResultChangedEvent += new EventHandler(OnContentChanged);

			myOpenIntSum = new IntSumRecordFieldGroupCalculator(myInstrumentSet, StandardRecordFields.OPEN_INT);
			myOpenIntSum.ResultChangedEvent += new EventHandler(OnContentChanged);
		}

		/// <summary>
		/// Handlers are removed before disposing so the calculators no longer call back into this
		/// row.
		/// </summary>
		private void DeinitSumFields() {
			if (myVolumeSum != null) {
				myVolumeSum.ResultChangedEvent -= new EventHandler(OnContentChanged);
				myVolumeSum.Dispose();
				myVolumeSum = null;
			}
			if (myOpenIntSum != null) {
				myOpenIntSum.ResultChangedEvent -= new EventHandler(OnContentChanged);
				myOpenIntSum.Dispose();
				myOpenIntSum = null;
			}
		}

		/// <summary>
		/// Called when either sum goes stale, to have the grid repaint the totals row.
		/// </summary>
		private void OnContentChanged(object source, EventArgs e) {
			myGUIProxy.RowChanged();
		}



		public GridControlRow GUIProxy {
			get {return myGUIProxy;}
			set {myGUIProxy = value;}
		}

		/// <summary>
		/// Takes the totals kit for the row index and applies the grid's font ratio and the
		/// column's alignment.
		/// </summary>
		private CellKitPair GetCellKit(SCellDrawInfo cdInfo) {
			CellKitPair	ck = myParent.ThemeKitCollection.GetTotal(cdInfo.rowIndex);

			ck.FontResizeRatio = cdInfo.grid.FontResizeRatio;
			ck.HorizontalAlignment = (cdInfo.grid.Columns[cdInfo.colIndex]).HAlign;
			return ck;
		}


		/// <summary>
		/// The symbol column shows "Totals:", volume and open interest show the snapshot while
		/// printing and the live sum otherwise, and other columns are blank. The field's maximum
		/// suffix reserves width while the current suffix stays empty.
		/// </summary>
		private void GetData(object extColId, out string data, out bool hasSuffix, out string maxSuffix, out string curSuffix) {
			if (extColId == null) {
				data = "";
				hasSuffix = false;
				maxSuffix = curSuffix = null;
				return;
			}

			SFColumn	colData = (SFColumn)extColId;

			if (colData.IsSymbol()) {
				data = "Totals:";
			}
			else {
				if (myVolumeSum.IsField(colData.Fld)) {
					data = myParent.InPrintPage ? myVolumeSumSnapshot.ToString() : myVolumeSum.LongResult.ToString();
				}
				else if (myOpenIntSum.IsField(colData.Fld)) {
					data = myParent.InPrintPage ? myOpenIntSumSnapshot.ToString() : myOpenIntSum.IntResult.ToString();
				}
				else {
					data = "";
				}
			}
			maxSuffix = InstrumentUtility.GetMaxSuffixFor(colData.Fld);
			hasSuffix = (maxSuffix != null);
			curSuffix = hasSuffix ? "" : null;
		}

		public Size MeasureCell(SCellDrawInfo cdInfo) {
			CellKitPair	ck = GetCellKit(cdInfo);

			string	data;
			bool	hasSuffix;
			string	maxSuffix;
			string	curSuffix;	// will be "" if hasSuffix is true
			GetData(cdInfo.extColId, out data, out hasSuffix, out maxSuffix, out curSuffix);		
			
			if (hasSuffix) {
				return ck.Measure(cdInfo.g, data, maxSuffix);
			}
			else {
				return ck.Measure(cdInfo.g, data);
			}
		}

		/// <summary>
		/// Measures the given text but keeps the column's suffix width, so widths match normal
		/// cells.
		/// </summary>
		public Size MeasureCellWithExternalData(SCellDrawInfo cdInfo, string extData) {
			CellKitPair	ck = GetCellKit(cdInfo);

			string	data;
			bool	hasSuffix;
			string	maxSuffix;
			string	curSuffix;	// will be "" if hasSuffix is true
			GetData(cdInfo.extColId, out data, out hasSuffix, out maxSuffix, out curSuffix);		
			
			if (hasSuffix) {
				return ck.Measure(cdInfo.g, extData, maxSuffix);
			}
			else {
				return ck.Measure(cdInfo.g, extData);
			}
		}

		/// <summary>
		/// Uses the totals kit directly, without the grid's font ratio or column alignment applied
		/// by GetCellKit.
		/// </summary>
		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width) {
			CellKitPair	ck = myParent.ThemeKitCollection.GetTotal(cdInfo.rowIndex);

			string	data;
			bool	hasSuffix;
			string	maxSuffix;
			string	curSuffix;	// will be "" if hasSuffix is true
			GetData(cdInfo.extColId, out data, out hasSuffix, out maxSuffix, out curSuffix);		
			
			if (hasSuffix) {
				return ck.CalcFitWidthFontResizeRatio(cdInfo.g, data, maxSuffix, width);
			}
			else {
				return ck.CalcFitWidthFontResizeRatio(cdInfo.g, data, width);
			}
		}

		/// <summary>
		/// Height comes from the totals kit of row index 0 at the given font ratio.
		/// </summary>
		public int QuickRowHeight(UniGraphics g, float fontResizeRatio) {
			CellKitPair	cKit = myParent.ThemeKitCollection.GetTotal(0);
			cKit.FontResizeRatio = fontResizeRatio;
			return cKit.Measure(g, "").Height;
		}

		public void DrawCell(SCellDrawInfo cdInfo) {
			CellKitPair	ck = GetCellKit(cdInfo);

			string	data;
			bool	hasSuffix;
			string	maxSuffix;
			string	curSuffix;	// will be "" if hasSuffix is true
			GetData(cdInfo.extColId, out data, out hasSuffix, out maxSuffix, out curSuffix);		
			
			if (hasSuffix) {
				ck.Draw(cdInfo.g, cdInfo.drawRect, data, curSuffix, maxSuffix, cdInfo.isSelected);
			}
			else {
				ck.Draw(cdInfo.g, cdInfo.drawRect, data, cdInfo.isSelected);
			}
		}

		/// <summary>
		/// Null gives the totals row no sort key.
		/// </summary>
		public IComparable GetComparableValue(SFColumn col) {
			return null;
		}

		public void Serialize(IFormatter formatter, Stream stream) {
			
		}

		public string GetCellContentAsString(Object extColId) {
			string	data;
			bool	hasSuffix;
			string	maxSuffix;
			string	curSuffix;	// will be "" if hasSuffix is true

			GetData(extColId, out data, out hasSuffix, out maxSuffix, out curSuffix);
			return data;
		}

		/// <summary>
		/// Reading the results recomputes any stale sum before it is frozen.
		/// </summary>
		public void CreateSnapshot() {
			myVolumeSumSnapshot = myVolumeSum.LongResult;
			myOpenIntSumSnapshot = myOpenIntSum.IntResult;
		}

		/// <summary>
		/// Snapshots return to 0 until the next CreateSnapshot.
		/// </summary>
		public void DropSnapshot() {
			myVolumeSumSnapshot = 0;
			myOpenIntSumSnapshot = 0;
		}

	}

	// ------------------------------ SFColumn ------------------------------

	public struct SFColumn {
		/// <summary>
		/// The month/year column: name "MY", no record field, group -1; columns match it only when
		/// all three parts are equal.
		/// </summary>
		public static SFColumn	MONTH_AND_YEAR = new SFColumn("MY", null, -1);

		public string			Name;
		public int				GroupId;

		/// <summary>
		/// A null field marks a column not backed by a record field, such as month/year.
		/// </summary>
		public RecordField		Fld;	// null means "MY" column


		public SFColumn(string aName, RecordField aRecField, int aGroupId) {
			Name = aName;
			Fld = aRecField;
			GroupId = aGroupId;
		}

		public static RecordField GetFieldByName(string fldName) {
			return RecordAnalyticsManager.Instance.GetFieldByName(fldName);
		}

		public override string ToString() {
			return Name;
		}

		public bool IsSymbol() {
			return (Fld == StandardRecordFields.SYMBOL);
		}

		public bool IsBidOrAsk() {
			return (Fld == StandardRecordFields.BID || Fld == StandardRecordFields.ASK);
		}
		
		public bool IsRecordField() {
			return (Fld != null);
		}

		/// <summary>
		/// Accepts two layouts: a bare field-name string followed by name and group id as separate
		/// objects, or one NamedValues. In both, an empty field name gives a null field.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream) {
			object	recv = formatter.Deserialize(stream);

			if (!(recv is NamedValues)) {	// old (deprecated) version
				string recvFldName = (string)recv;
				Fld = (recvFldName.Length > 0) ? GetFieldByName(recvFldName) : null;
				Name = (string)formatter.Deserialize(stream);
				GroupId = (int)formatter.Deserialize(stream);
			}
			else {
				NamedValues	nv = recv as NamedValues;
				string recvFldName = nv.GetString("FldName");
				Fld = (recvFldName.Length > 0) ? GetFieldByName(recvFldName) : null;
				Name = nv.GetString("Name");
				GroupId = nv.GetInt32("GroupId");
			}
		}

		/// <summary>
		/// Always writes the NamedValues layout, with an empty field name for columns without a
		/// record field.
		/// </summary>
		public void Save(IFormatter formatter, Stream stream) {
			NamedValues	nv = new NamedValues("SFColumn");

			nv["FldName"] = IsRecordField() ? Fld.Name : "";
			nv["Name"] = Name;
			nv["GroupId"] = GroupId;
			formatter.Serialize(stream, nv);
		}

		/// <summary>
		/// Columns are equal when name, group id and field all match.
		/// </summary>
		public static bool operator == (SFColumn c1, SFColumn c2) {
			return (c1.Name == c2.Name && c1.GroupId == c2.GroupId && c1.Fld == c2.Fld);
		}
		
		public static bool operator != (SFColumn c1, SFColumn c2) {
			return (c1.Name != c2.Name || c1.GroupId != c2.GroupId || c1.Fld != c2.Fld);
		}

		public override bool Equals(object other) {
			return other is SFColumn && this == (SFColumn)other;
		}

		/// <summary>
		/// Combines the three parts with weights; for MONTH_AND_YEAR the field adds 0 and the group
		/// adds 100 × -1, giving the name's hash minus 100.
		/// </summary>
		public override int GetHashCode() {
			return Name.GetHashCode() + 100*GroupId.GetHashCode() + 100000*((Fld == null) ? 0 : Fld.GetHashCode());
		}
	}

}
