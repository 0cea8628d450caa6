/*
 * Builds a default theme record and turns a theme into a set of cell drawing kits for a quotes
 * grid, choosing a plain or alternate kit for each row by banded alternation.
 * ThemeKitCollection.Init creates the Default, Alternate, Title and Header kits from the theme and
 * derives every other kit by cloning them. Direction kits only recolor the foreground; flash kits
 * are clones of direction kits with their normal foreground and background brushes swapped. The
 * collection owns all these kits and releases them in Dispose or on re-initialisation. The file
 * also declares the delegates, row and undo interfaces, edit-info struct and cell-type enum the
 * grid code uses.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.QuotesPlugIn {
	/// <summary>
	/// Each call builds a fresh ThemeRecord, so a caller can modify the result without touching
	/// another caller's theme.
	/// </summary>
	public class ThemeRecordFactory {
		public static ThemeRecord CreateDefault() {
			ThemeRecord theme = new ThemeRecord();
			theme.GridLines = SGridLinesRecord.CreateDefault();
			theme.Direction = SDirectionRecord.CreateDefault();
			theme.ColorPairs.Normal.Alternate = new SColorPair(Color.Black, Color.Gray);
			theme.ColorPairs.Normal.Default = new SColorPair(Color.Black, Color.White);
			theme.ColorPairs.Normal.Title = new SColorPair(Color.Blue, Color.White);
			theme.ColorPairs.Normal.Header = new SColorPair(SystemColors.ControlText, SystemColors.Control);
			// Selected alternate, default and title cells all get the same highlight pair, so
			// alternation is not visible on selected rows; only the header keeps its own selected
			// colors.
			theme.ColorPairs.Selected.Alternate = theme.ColorPairs.Selected.Default =
				theme.ColorPairs.Selected.Title = new SColorPair(SystemColors.HighlightText, SystemColors.Highlight);
			theme.ColorPairs.Selected.Header = new SColorPair(SystemColors.ControlText, SystemColors.ControlLightLight);
			theme.Fonts.Alternate.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);
			theme.Fonts.Default.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);
			theme.Fonts.Header.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);
			theme.Fonts.Title.SetFont("Tahoma", 8.25f, System.Drawing.FontStyle.Regular);
			theme.Borders.Normal.Alternate = new BorderKitNone();
			theme.Borders.Normal.Default = new BorderKitNone();
			theme.Borders.Normal.Title = new BorderKitNone();
			theme.Borders.Normal.Header = new BorderKitGradient();
			// Selected borders start as a clone of the normal set, so assigning Selected.Header
			// below replaces only the selected header and leaves Normal.Header as the plain
			// gradient.
			theme.Borders.Selected = theme.Borders.Normal.Clone();
			BorderKitGradient selGradient = new BorderKitGradient();
			selGradient.DarkColor = SystemColors.HotTrack;
			// The selected header gradient uses the hot-track color as its dark color and has zero
			// left and right widths.
			selGradient.LeftWidth = selGradient.RightWidth = 0;
			theme.Borders.Selected.Header = selGradient;
			theme.Name = "Default";
			return theme;
		}
	}
	/// <summary>
	/// Owns every kit it creates from the theme, so it must be disposed; calling Init again
	/// disposes the previous kits first.
	/// </summary>
	public class ThemeKitCollection : IDisposable {
		/// <summary>
		/// Returns the row index at which alternation restarts for the given row; useAltCellKit
		/// subtracts it so banding counts from that row instead of from row 0.
		/// </summary>
		public delegate int CellKitAlternationRestartDelegate(int forIndex);
		public ThemeKitCollection(ThemeRecord theme) {
			myAltRestart = null;
			Init(theme);
		}
		public ThemeKitCollection(ThemeRecord theme, CellKitAlternationRestartDelegate altRestart) {
			myAltRestart = altRestart;
			Init(theme);
		}
		public void Dispose() {
			Deinit();
		}
		/// <summary>
		/// A negative AltCount makes every empty row use the Alternate kit; zero gives the Default
		/// kit, and a positive count follows the same banding as GetDefault.
		/// </summary>
		public CellKitPair GetEmpty(int rowIndex) {
			if (myAltCount < 0)
				return myDefault.Alternate;
			return GetDefault(rowIndex);
		}
		public CellKitPair GetDefault(int rowIndex) {
			return GetSingleFrom(myDefault, rowIndex);
		}
		/// <summary>
		/// Title and header kits ignore rowIndex because they have no alternate variant.
		/// </summary>
		public CellKitPair GetTitle(int rowIndex) {
			return myTitle;
		}
		public CellKitPair GetHeader(int rowIndex) {
			return myHeader;
		}
		public CellKitPair GetInstrumentDirUndefined(int rowIndex) {
			return GetSingleFrom(myInstrumentDirUndefined, rowIndex);
		}
		public CellKitPair GetInstrumentDirZero(int rowIndex) {
			return GetSingleFrom(myInstrumentDirZero, rowIndex);
		}
		public CellKitPair GetInstrumentDirUp(int rowIndex) {
			return GetSingleFrom(myInstrumentDirUp, rowIndex);
		}
		public CellKitPair GetInstrumentDirDown(int rowIndex) {
			return GetSingleFrom(myInstrumentDirDown, rowIndex);
		}
		public CellKitPair GetInstrumentFlashZero(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashZero, rowIndex);
		}
		public CellKitPair GetInstrumentFlashUp(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashUp, rowIndex);
		}
		public CellKitPair GetInstrumentFlashDown(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashDown, rowIndex);
		}
		public CellKitPair GetInstrumentFlashHigh(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashHigh, rowIndex);
		}
		public CellKitPair GetInstrumentFlashLow(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashLow, rowIndex);
		}
		public CellKitPair GetExpression(int rowIndex) {
			return GetSingleFrom(myExpression, rowIndex);
		}

		/// <summary>
		/// Holds the plain and alternate variants of one kind of kit; GetSingleFrom picks between
		/// them by row.
		/// </summary>
		private struct SDoubleKitPair {
			public CellKitPair Default;
			public CellKitPair Alternate;
		}

		/// <summary>
		/// Rows alternate in bands of myAltCount. Example with AltCount 2: rows 0–1 give index/2 =
		/// 0 (default), rows 2–3 give 1 (alternate), rows 4–5 give 2 (default). With a restart of
		/// 10, row 13 gives 3/2 = 1, so it is alternate. A negative offset index never yields 1
		/// under C# truncating division and remainder, so it always gets the default kit.
		/// </summary>
		private bool useAltCellKit(int rowIndex) { // isOdd for rowIndex/myAltCount
			if (myAltCount <= 0) return false;
			int myIdx = rowIndex;
			if (myAltRestart != null)
				myIdx -= myAltRestart(rowIndex);
			return (myIdx / myAltCount) % 2 == 1;
		}
		/// <summary>
		/// Deinit runs first so that re-initialising releases the old kits. The order of the steps
		/// below matters: the flash kits clone the direction kits, so those must exist first.
		/// AltCount is read only here, so later changes to the theme's AltCount are not seen until
		/// Init runs again.
		/// </summary>
		private void Init(ThemeRecord theme) {
			Deinit();
			myTheme = theme;
			myAltCount = myTheme.AltCount;
			myDefault.Default = myTheme.CreateCellKitPair(ECellType.Default);
			myDefault.Alternate = myTheme.CreateCellKitPair(ECellType.Alternate);
			myTitle = myTheme.CreateCellKitPair(ECellType.Title);
			myHeader = myTheme.CreateCellKitPair(ECellType.Header);
			// Every derived kit is a separate clone, so changing one kit's colors does not affect
			// the default kits, and Deinit disposes each one individually.
			myInstrumentDirUndefined.Default = myDefault.Default.Clone();
			myInstrumentDirUndefined.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirZero.Default = myDefault.Default.Clone();
			// Only the foreground color of the clone changes; the background and borders stay as
			// in the default kit.
			myInstrumentDirZero.Default.ForeColor = myTheme.Direction.ChangeZero;
			myInstrumentDirZero.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirZero.Alternate.ForeColor = myTheme.Direction.ChangeZero;
			myInstrumentDirUp.Default = myDefault.Default.Clone();
			myInstrumentDirUp.Default.ForeColor = myTheme.Direction.ChangeUp;
			myInstrumentDirUp.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirUp.Alternate.ForeColor = myTheme.Direction.ChangeUp;
			myInstrumentDirDown.Default = myDefault.Default.Clone();
			myInstrumentDirDown.Default.ForeColor = myTheme.Direction.ChangeDown;
			myInstrumentDirDown.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirDown.Alternate.ForeColor = myTheme.Direction.ChangeDown;
			// The swap reads both brushes from the direction kit, not from the clone, so the two
			// assignments need no temporary variable. The result is a kit that shows the direction
			// color as its background.
			myInstrumentFlashZero.Default = myInstrumentDirZero.Default.Clone(); // reverted
			myInstrumentFlashZero.Default.Normal.ForeBrush = myInstrumentDirZero.Default.Normal.BackBrush;
			myInstrumentFlashZero.Default.Normal.BackBrush = myInstrumentDirZero.Default.Normal.ForeBrush;
			myInstrumentFlashZero.Alternate = myInstrumentDirZero.Alternate.Clone(); // reverted
			myInstrumentFlashZero.Alternate.Normal.ForeBrush = myInstrumentDirZero.Alternate.Normal.BackBrush;
			myInstrumentFlashZero.Alternate.Normal.BackBrush = myInstrumentDirZero.Alternate.Normal.ForeBrush;
			myInstrumentFlashUp.Default = myInstrumentDirUp.Default.Clone(); // reverted
			myInstrumentFlashUp.Default.Normal.ForeBrush = myInstrumentDirUp.Default.Normal.BackBrush;
			myInstrumentFlashUp.Default.Normal.BackBrush = myInstrumentDirUp.Default.Normal.ForeBrush;
			myInstrumentFlashUp.Alternate = myInstrumentDirUp.Alternate.Clone(); // reverted
			myInstrumentFlashUp.Alternate.Normal.ForeBrush = myInstrumentDirUp.Alternate.Normal.BackBrush;
			myInstrumentFlashUp.Alternate.Normal.BackBrush = myInstrumentDirUp.Alternate.Normal.ForeBrush;
			myInstrumentFlashDown.Default = myInstrumentDirDown.Default.Clone(); // reverted
			myInstrumentFlashDown.Default.Normal.ForeBrush = myInstrumentDirDown.Default.Normal.BackBrush;
			myInstrumentFlashDown.Default.Normal.BackBrush = myInstrumentDirDown.Default.Normal.ForeBrush;
			myInstrumentFlashDown.Alternate = myInstrumentDirDown.Alternate.Clone(); // reverted
			myInstrumentFlashDown.Alternate.Normal.ForeBrush = myInstrumentDirDown.Alternate.Normal.BackBrush;
			myInstrumentFlashDown.Alternate.Normal.BackBrush = myInstrumentDirDown.Alternate.Normal.ForeBrush;
			// The high and low direction kits have no getter; they serve only as the sources for
			// the flash high and flash low kits below.
			myInstrumentDirHigh.Default = myDefault.Default.Clone();
			myInstrumentDirHigh.Default.ForeColor = myTheme.Direction.ChangeHigh;
			myInstrumentDirHigh.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirHigh.Alternate.ForeColor = myTheme.Direction.ChangeHigh;
			myInstrumentDirLow.Default = myDefault.Default.Clone();
			myInstrumentDirLow.Default.ForeColor = myTheme.Direction.ChangeLow;
			myInstrumentDirLow.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirLow.Alternate.ForeColor = myTheme.Direction.ChangeLow;
			myInstrumentFlashHigh.Default = myInstrumentDirHigh.Default.Clone();
			myInstrumentFlashHigh.Default.Normal.ForeBrush = myInstrumentDirHigh.Default.Normal.BackBrush;
			myInstrumentFlashHigh.Default.Normal.BackBrush = myInstrumentDirHigh.Default.Normal.ForeBrush;
			myInstrumentFlashHigh.Alternate = myInstrumentDirHigh.Alternate.Clone();
			myInstrumentFlashHigh.Alternate.Normal.ForeBrush = myInstrumentDirHigh.Alternate.Normal.BackBrush;
			myInstrumentFlashHigh.Alternate.Normal.BackBrush = myInstrumentDirHigh.Alternate.Normal.ForeBrush;
			myInstrumentFlashLow.Default = myInstrumentDirLow.Default.Clone();
			myInstrumentFlashLow.Default.Normal.ForeBrush = myInstrumentDirLow.Default.Normal.BackBrush;
			myInstrumentFlashLow.Default.Normal.BackBrush = myInstrumentDirLow.Default.Normal.ForeBrush;
			myInstrumentFlashLow.Alternate = myInstrumentDirLow.Alternate.Clone();
			myInstrumentFlashLow.Alternate.Normal.ForeBrush = myInstrumentDirLow.Alternate.Normal.BackBrush;
			myInstrumentFlashLow.Alternate.Normal.BackBrush = myInstrumentDirLow.Alternate.Normal.ForeBrush;
			// Expression cells use unmodified copies of the default kits.
			myExpression.Default = myDefault.Default.Clone();
			myExpression.Alternate = myDefault.Alternate.Clone();
		}
		/// <summary>
		/// A null theme means Init has never run, which is the case when the constructor calls Init
		/// for the first time, so there is nothing to release. Every kit created in Init is
		/// disposed here, including those without getters; a new kit added in Init must also be
		/// added here.
		/// </summary>
		private void Deinit() {
			if (myTheme == null)
				return;
			myDefault.Default.Dispose(); myDefault.Alternate.Dispose(); myTitle.Dispose(); myHeader.Dispose();
			myInstrumentDirUndefined.Default.Dispose(); myInstrumentDirUndefined.Alternate.Dispose();
			myInstrumentDirZero.Default.Dispose(); myInstrumentDirZero.Alternate.Dispose();
			myInstrumentDirUp.Default.Dispose(); myInstrumentDirUp.Alternate.Dispose();
			myInstrumentDirDown.Default.Dispose(); myInstrumentDirDown.Alternate.Dispose();
			myInstrumentFlashZero.Default.Dispose(); myInstrumentFlashZero.Alternate.Dispose();
			myInstrumentFlashUp.Default.Dispose(); myInstrumentFlashUp.Alternate.Dispose();
			myInstrumentFlashDown.Default.Dispose(); myInstrumentFlashDown.Alternate.Dispose();
			myInstrumentDirHigh.Default.Dispose(); myInstrumentDirHigh.Alternate.Dispose();
			myInstrumentDirLow.Default.Dispose(); myInstrumentDirLow.Alternate.Dispose();
			myInstrumentFlashHigh.Default.Dispose(); myInstrumentFlashHigh.Alternate.Dispose();
			myInstrumentFlashLow.Default.Dispose(); myInstrumentFlashLow.Alternate.Dispose();
			myExpression.Default.Dispose(); myExpression.Alternate.Dispose();
		}
		/// <summary>
		/// The struct is passed by value, but only one of its two kits is selected and returned.
		/// </summary>
		private CellKitPair GetSingleFrom(SDoubleKitPair dblKitPair, int rowIndex) {
			if (useAltCellKit(rowIndex))
				return dblKitPair.Alternate;
			else
				return dblKitPair.Default;
		}

		/// <summary>
		/// The band size taken from the theme. Zero or less turns alternation off, and a negative
		/// value also makes GetEmpty return the Alternate kit.
		/// </summary>
		private int myAltCount;

		private SDoubleKitPair myDefault;
		private CellKitPair myTitle, myHeader;
		private SDoubleKitPair myInstrumentDirUndefined, myInstrumentDirZero, myInstrumentDirUp, myInstrumentDirDown;
		private SDoubleKitPair myInstrumentFlashZero, myInstrumentFlashUp, myInstrumentFlashDown;
		private SDoubleKitPair myInstrumentDirHigh, myInstrumentDirLow, myInstrumentFlashHigh, myInstrumentFlashLow;
		private SDoubleKitPair myExpression;

		/// <summary>
		/// Non-null only after Init has run; Deinit uses it as its "kits exist" flag.
		/// </summary>
		ThemeRecord myTheme;
		/// <summary>
		/// Optional; when it is null, alternation bands are counted from row 0.
		/// </summary>
		CellKitAlternationRestartDelegate myAltRestart;
	}
	public delegate bool AddTabOptionsMenuItems(System.Windows.Forms.MenuItem item);
	delegate void MyVSplitterDxEventHandler(MyVSplitter source, int dx);
	delegate void MyVSplitterEventHandler(MyVSplitter source);
	public delegate void QControlEventHandler(QControl source);
	public delegate void QControlSetEventHandler(QControlSet source);
	public delegate void QTabPageEventHandler(QTabPage source);
	public delegate System.Windows.Forms.MenuItem[] ViewSymbolMenuItems(string sym);
	/// <summary>
	/// Contract for one grid row: measuring and drawing the row and its cells, text and link forms
	/// of cell content, editing, serialization and snapshots.
	/// </summary>
	public interface IQRow : IDisposable {
		ERowDrawStyle GetRowDrawStyle();
		Size MeasureRow(SRowDrawInfo rdInfo);
		void DrawRow(SRowDrawInfo rdInfo);
		Size MeasureCell(SCellDrawInfo cdInfo);
		void DrawCell(SCellDrawInfo cdInfo);
		float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width);
		int QuickRowHeight(UniGraphics g, float fontResizeRatio);
		bool IsSymbolRow();
		bool IsSymbolOrExpressionRow();
		string GetSymbol();
		string GetCellContentAsString(object extColId);
		string GetCellContentAsLink(object extColId);
		string GetCellContentAsRtdLink(object extColId, bool isSnapshot);
		GridControlRow GUIProxy { set; }
		SQRowEditInfo GetEditInfo(SQColumn extColId);
		bool SetEditText(object extColId, string editCtx);
		void Serialize(IFormatter formatter, Stream stream);
		bool ShouldRemoveAfterIPE(bool isCanceled);
		void CreateSnapshot();
		void DropSnapshot();
		int PrevRowCount { get; set; }
		string GetCellToolTip(SQColumn extColId);
	}
	public interface IRecordHolder {
		Record[] GetInnerRecords();
	}
	/// <summary>
	/// Undo support works through delta strings: a target produces a delta against its saved
	/// snapshot, applies a delta, and returns the reverse of a given delta.
	/// </summary>
	interface IUndoTarget : DomObject {
		string GetDeltaAndSaveSnapshot();
		string SaveSnapshotAndApplyDelta(string deltaString);
		string GetReversedDelta(string deltaString);
	}
	/// <summary>
	/// Returned by IQRow.GetEditInfo to describe whether a cell can be edited and with what initial
	/// text and font.
	/// </summary>
	public struct SQRowEditInfo {
		public bool isEditable;
		public bool isUpdatable;
		public string editActionTitle;
		public string initEditCtx;
		public Font editFont;
	}
	enum HighLow {
		High, Low
	}
	/// <summary>
	/// Selects which kit ThemeRecord.CreateCellKitPair builds; Init never requests NotSet.
	/// </summary>
	public enum ECellType {
		NotSet, Alternate, Default, Title, Header
	}
}
