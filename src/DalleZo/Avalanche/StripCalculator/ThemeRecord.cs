/*
 * Keeps named grid themes and turns them into the drawing kits a grid paints with. ThemeRecord
 * holds one theme and writes and reads it through an IFormatter in a fixed order.
 * ThemeRecordCollection stores themes by name in a per-user folder under ApplicationData, adds a
 * factory "Default" theme when none was loaded, and writes each add or update to disk. It raises
 * events on update, delete and apply. It is shared through a reference-counted static instance, so
 * each GetInstance call must be matched by ReleaseInstance. ThemeKitCollection builds every cell
 * kit pair from one theme in advance and, for each row index, picks the normal or the banded
 * variant.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.RssReader;
using FontRecord = DalleZo.Avalanche.QuotesPlugIn.FontRecord;
using BorderKitRecord2 = DalleZo.Avalanche.QuotesPlugIn.BorderKitRecord2;

namespace DalleZo.Avalanche.StripCalculator {
	/// <summary>
	/// A named grid theme: colours, fonts, borders, grid lines, direction colouring and row banding.
	/// It owns its font and border records; the struct records are copied by assignment.
	/// </summary>
	public class ThemeRecord : IDisposable, INamedLoadSave
	{
		public SGridLinesRecord GridLines;
		public SDirectionRecord Direction;
		public SColorPairRecord2 ColorPairs;
		private int myTrailingEmptyRowsCount = 2;
		/// <summary>
		/// Rows per band of alternating colours; 0 or less turns banding off.
		/// </summary>
		private int myAltCount = -1;
		/// <summary>
		/// Every instance starts with fresh font and border records; the copy constructor and the
		/// setters dispose these when they swap in clones.
		/// </summary>
		private FontRecord myFonts = new FontRecord();
		private BorderKitRecord2 myBorders = new BorderKitRecord2();
		private string myName = "";

		/// <summary>
		/// ColorPairs keeps its default value here; ThemeRecordFactory.CreateDefault fills it in.
		/// </summary>
		public ThemeRecord()
		{
			GridLines = SGridLinesRecord.CreateDefault();
			Direction = SDirectionRecord.CreateDefault();
		}

		/// <summary>
		/// Fonts and borders are cloned through their setters, so the copy owns its own.
		/// </summary>
		public ThemeRecord(ThemeRecord other)
		{
			GridLines = other.GridLines;
			Direction = other.Direction;
			ColorPairs = other.ColorPairs;
			TrailingEmptyRowsCount = other.TrailingEmptyRowsCount;
			AltCount = other.AltCount;
			// The setter clones other.Fonts and disposes the empty record created by the field
			// initializer.
			Fonts = other.Fonts;
			Borders = other.Borders;
			Name = other.Name;
		}

		/// <summary>
		/// Fonts and borders are cloned, while GridLines, Direction and ColorPairs are copied by
		/// value.
		/// </summary>
		public ThemeRecord Clone()
		{
			return new ThemeRecord(this);
		}

		/// <summary>
		/// Only the font and border records hold anything to dispose.
		/// </summary>
		public void Dispose()
		{
			myFonts.Dispose();
			myBorders.Dispose();
		}

		#region Properties
		public int TrailingEmptyRowsCount
		{
			get { return myTrailingEmptyRowsCount; }
			set { myTrailingEmptyRowsCount = value; }
		}

		public int AltCount
		{
			get { return myAltCount; }
			set { myAltCount = value; }
		}

		public FontRecord Fonts
		{
			get { return myFonts; }
			// Param.NotNull rejects null before anything changes. The clone is taken before the
			// old record is disposed, so assigning a theme's own Fonts back to it still clones a
			// live record.
			set { Param.NotNull(value); FontRecord clone = value.Clone(); myFonts.Dispose(); myFonts = clone; }
		}

		public BorderKitRecord2 Borders
		{
			get { return myBorders; }
			// Same order as Fonts: clone first, then dispose the old record.
			set { Param.NotNull(value); BorderKitRecord2 clone = value.Clone(); myBorders.Dispose(); myBorders = clone; }
		}

		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}
		#endregion

		#region Cell kits
		/// <summary>
		/// Builds the drawing kit of one cell type in one selection state from the theme's font,
		/// colours and border. The records' cell types list the same members in the same order.
		/// </summary>
		public CellKit CreateCellKit(ECellType cellType, bool isSelected)
		{
			// Each enum cast maps a value by its number, which relies on the matching member order
			// noted above.
			QuotesPlugIn.ECellType type = (QuotesPlugIn.ECellType)cellType;
			CellKit kit = new CellKit();
			kit.UniFont = Fonts.Get(type);
			kit.ForeColor = ColorPairs.Get(isSelected).Get((RssReader.ECellType)cellType).Fg;
			kit.BackColor = ColorPairs.Get(isSelected).Get((RssReader.ECellType)cellType).Bg;
			kit.Border = Borders.Get(isSelected).Get(type);
			// Spacing is fixed for every kit and does not come from the theme.
			kit.Spacing = new Size(2, 0);
			return kit;
		}

		/// <summary>
		/// The pair copies both kits, which are disposed here.
		/// </summary>
		public CellKitPair CreateCellKitPair(ECellType cellType)
		{
			CellKit normal = CreateCellKit(cellType, false);
			CellKit selected = CreateCellKit(cellType, true);
			CellKitPair pair = new CellKitPair(normal, selected);
			normal.Dispose();
			selected.Dispose();
			return pair;
		}
		#endregion

		#region ILoadSave Members
		/// <summary>
		/// Reads the items in the order Save writes them. The name is not part of the stream:
		/// LoadSaveSerializer stores it with the record.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Load is called on the struct fields themselves, so the fields change in place;
			// calling it through a property would change only a copy.
			GridLines.Load(formatter, stream);
			Direction.Load(formatter, stream);
			ColorPairs.Load(formatter, stream);
			// The adapter reads from the stream at the position left after ColorPairs, which is
			// where Save wrote the two counts.
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			TrailingEmptyRowsCount = (int)adapter.Deserialize();
			AltCount = (int)adapter.Deserialize();
			// The existing records load in place through the fields, without the clone-and-dispose
			// step of the setters.
			myFonts.Load(formatter, stream);
			myBorders.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			GridLines.Save(formatter, stream);
			Direction.Save(formatter, stream);
			ColorPairs.Save(formatter, stream);
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(TrailingEmptyRowsCount, "TrailingEmptyRowCount");
			adapter.Serialize(AltCount, "AltCount");
			// Flush pushes out whatever the adapter holds before the font and border records write
			// to the same stream, so the counts come before them, as Load expects.
			adapter.Flush();
			myFonts.Save(formatter, stream);
			myBorders.Save(formatter, stream);
		}
		#endregion
	}

	/// <summary>
	/// Keys are theme names and values are ThemeRecords, which the collection disposes in Dispose.
	/// </summary>
	public	class ThemeRecordCollection : System.Collections.DictionaryBase, IDisposable {
		public class UpdatedArgs : EventArgs {
			public string ThemeName;

			public UpdatedArgs(string themeName) {
				ThemeName = themeName;
				}
			}
		public delegate void UpdatedEventHandler(object sender, UpdatedArgs args);

		public class DeletedArgs : EventArgs {
			public string ThemeName;

			public DeletedArgs(string themeName) {
				ThemeName = themeName;
				}
			}
		public delegate void DeletedEventHandler(object sender, DeletedArgs args);

		/// <summary>
		/// Control and Form may each be null; the ApplyThemeTo helpers pass null for whichever one
		/// they do not target.
		/// </summary>
		public class ApplyToArgs : EventArgs {
			public ThemeRecord Theme;
			public Control Control;
			public Form Form;

			public ApplyToArgs(ThemeRecord theme, Control control, Form form) {
				Theme = theme;
				Control = control;
				Form = form;
				}
			}
		public delegate void ApplyToEventHandler(object sender, ApplyToArgs args);

		// Events ==================================================================================
		private UpdatedEventHandler myThemeUpdatedEvent;
		/// <summary>
		/// The add and remove loops read the current delegate, build the combined one, and swap it
		/// in with CompareExchange only if the field has not changed meanwhile. Otherwise they
		/// retry, so two concurrent subscribers cannot overwrite each other.
		/// </summary>
		public event UpdatedEventHandler ThemeUpdated {
			add {
				UpdatedEventHandler tmp;
				UpdatedEventHandler comparand;
				do {
					tmp = myThemeUpdatedEvent;
					comparand = (UpdatedEventHandler)Delegate.Combine(tmp, value);
					}
				while (tmp != System.Threading.Interlocked.CompareExchange<UpdatedEventHandler>(ref myThemeUpdatedEvent, comparand, tmp));
				}
			remove {
				UpdatedEventHandler tmp;
				UpdatedEventHandler comparand;
				do {
					tmp = myThemeUpdatedEvent;
					comparand = (UpdatedEventHandler)Delegate.Remove(tmp, value);
					}
				while (tmp != System.Threading.Interlocked.CompareExchange<UpdatedEventHandler>(ref myThemeUpdatedEvent, comparand, tmp));
				}
			}
		/// <summary>
		/// Raised only by UpdateTheme, after the theme has been saved.
		/// </summary>
		protected void OnThemeUpdated(UpdatedArgs args) {
			if (myThemeUpdatedEvent != null) {
				myThemeUpdatedEvent(this, args);
				}
			}

		private DeletedEventHandler myThemeDeletedEvent;
		/// <summary>
		/// Uses the same compare-and-swap retry loop as ThemeUpdated.
		/// </summary>
		public event DeletedEventHandler ThemeDeleted {
			add {
				DeletedEventHandler tmp;
				DeletedEventHandler comparand;
				do {
					tmp = myThemeDeletedEvent;
					comparand = (DeletedEventHandler)Delegate.Combine(tmp, value);
					}
				while (tmp != System.Threading.Interlocked.CompareExchange<DeletedEventHandler>(ref myThemeDeletedEvent, comparand, tmp));
				}
			remove {
				DeletedEventHandler tmp;
				DeletedEventHandler comparand;
				do {
					tmp = myThemeDeletedEvent;
					comparand = (DeletedEventHandler)Delegate.Remove(tmp, value);
					}
				while (tmp != System.Threading.Interlocked.CompareExchange<DeletedEventHandler>(ref myThemeDeletedEvent, comparand, tmp));
				}
			}
		/// <summary>
		/// Raised only by DeleteTheme, after the entry and its file are gone.
		/// </summary>
		protected void OnThemeDeleted(DeletedArgs args) {
			if (myThemeDeletedEvent != null) {
				myThemeDeletedEvent(this, args);
				}
			}

		private ApplyToEventHandler myThemeApplyEvent;
		/// <summary>
		/// Uses the same compare-and-swap retry loop as ThemeUpdated.
		/// </summary>
		public event ApplyToEventHandler ThemeApply {
			add {
				ApplyToEventHandler tmp;
				ApplyToEventHandler comparand;
				do {
					tmp = myThemeApplyEvent;
					comparand = (ApplyToEventHandler)Delegate.Combine(tmp, value);
					}
				while (tmp != System.Threading.Interlocked.CompareExchange<ApplyToEventHandler>(ref myThemeApplyEvent, comparand, tmp));
				}
			remove {
				ApplyToEventHandler tmp;
				ApplyToEventHandler comparand;
				do {
					tmp = myThemeApplyEvent;
					comparand = (ApplyToEventHandler)Delegate.Remove(tmp, value);
					}
				while (tmp != System.Threading.Interlocked.CompareExchange<ApplyToEventHandler>(ref myThemeApplyEvent, comparand, tmp));
				}
			}
		/// <summary>
		/// Raised by every ApplyTheme method; the handlers do the actual work.
		/// </summary>
		protected void OnThemeApplyTo(ApplyToArgs args) {
			if (myThemeApplyEvent != null) {
				myThemeApplyEvent(this, args);
				}
			}

		// Initialization =========================================================================
		public ThemeRecordCollection() {
			// Themes load from disk first, so a saved "Default" theme takes precedence over the
			// factory one.
			LoadThemes();
			
			// Load the default themes if it hasn't been loaded.
			if (!Contains("Default")) {
				ThemeRecord def = ThemeRecordFactory.CreateDefault();
				// AddNewTheme also saves the factory theme, so its file exists for the next start.
				AddNewTheme(def.Name, def);
				}
				
			// Options load last and set DefaultThemeName, falling back to "Default".
			LoadOptions();
			}

		public void Dispose() {
			// Every stored record is disposed, so any ThemeRecord handed out earlier must not be
			// used afterwards.
			foreach (System.Collections.DictionaryEntry entry in Dictionary) {
				ThemeRecord record = (ThemeRecord)entry.Value;
				record.Dispose();
				}
			Dictionary.Clear();
			}

		// Loading/Saving =========================================================================
		private IFormatter myFormatter = new HierarchicalXmlFormatter();

		/// <summary>
		/// The path is recomputed on each access from the current user's ApplicationData folder.
		/// </summary>
		private string ThemeDirectory {
			get {
				string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string fsDataDir = Path.Combine(appDataDir, "DalleZo Workstation Data");
				string themesDataDir = Path.Combine(fsDataDir, "Themes");
				
				return themesDataDir;
				}
			}

		private string ThemeExtension {
			get {
				return "sctm";
				}
			}
		
		/// <summary>
		/// The theme name is used verbatim, so "Default" maps to Default.sctm in ThemeDirectory.
		/// </summary>
		private string getThemeFileName(string themeName) {
			string fn = themeName+"."+ThemeExtension;
			return Path.Combine(ThemeDirectory, fn);
			}

		/// <summary>
		/// The options file sits next to the theme files and holds only the default theme name.
		/// </summary>
		private string OptionsFileName {
			get {
				return Path.Combine(ThemeDirectory, "SCTOptions.opt");
				}
			}

		private void createThemeDir() {
			if(!Directory.Exists(ThemeDirectory)) {
				Directory.CreateDirectory(ThemeDirectory);
				}
			}

		/// <summary>
		/// Returns how many themes were added. Loaded items that are not ThemeRecords are skipped.
		/// </summary>
		public int LoadThemes() {
			createThemeDir();
			INamedLoadSave[] list = LoadSaveSerializer.LoadNamedFromDirectory(myFormatter, ThemeDirectory, ThemeExtension);
			
			int loaded = 0;
			foreach (INamedLoadSave item in list) {
				ThemeRecord theme = item as ThemeRecord;
				if (theme != null) {
					// Dictionary.Add throws ArgumentException for a name that is already present,
					// which includes two files carrying the same theme name.
					Dictionary.Add(theme.Name, theme);
					++loaded;
					}
				}

			return loaded;
			}

		/// <summary>
		/// Returns the serializer's result; AddNewTheme and UpdateTheme ignore it.
		/// </summary>
		public bool SaveTheme(ThemeRecord theme) {
			return LoadSaveSerializer.SaveNamedToFile(myFormatter, ThemeDirectory, ThemeExtension, theme);
			}

		/// <summary>
		/// A missing or unreadable options file both leave DefaultThemeName at "Default" and return
		/// false.
		/// </summary>
		public bool LoadOptions() {
			createThemeDir();
			if (!File.Exists(OptionsFileName)) {
				myDefaultThemeName = "Default";
				return false;
				}
			try {
				// The formatter must return a string here, because the cast fails otherwise, and
				// the catch then takes the fallback path.
				Stream optFile = new FileStream(OptionsFileName, FileMode.Open);
				string themeName = (string)myFormatter.Deserialize(optFile);
				optFile.Close();
				optFile = null;
				
				myDefaultThemeName = themeName;
				return true;
				}
			catch {
				myDefaultThemeName = "Default";
				return false;
				}
			}

		public bool SaveOptions() {
			try {
				// FileMode.Create replaces any earlier options file. Any exception makes the
				// method return false.
				Stream optFile = new FileStream(OptionsFileName, FileMode.Create);
				string themeName = myDefaultThemeName;
				myFormatter.Serialize(optFile, themeName);
				optFile.Close();

				return true;
				}
			catch { return false; }
			}

		// Dictionary modification ================================================================
		public bool AddNewTheme(string themeName, ThemeRecord theme) {
			// An existing name leaves the collection unchanged and returns false. Adding raises no
			// event.
			if (Contains(themeName)) return false;

			Dictionary.Add(themeName, theme);
			// The name is set from the key before saving, so the saved record carries the name it
			// is stored under.
			theme.Name = themeName;
			SaveTheme(theme);
			return true;
			}

		/// <summary>
		/// Only an existing name can be updated; use AddNewTheme for new ones.
		/// </summary>
		public bool UpdateTheme(string themeName, ThemeRecord theme) {
			if (!Contains(themeName)) return false;

			// The given record replaces the stored one under the same key.
			this[themeName] = theme;
			theme.Name = themeName;
			SaveTheme(theme);

			OnThemeUpdated(new UpdatedArgs(themeName));
			return true;
			}

		public bool DeleteTheme(string themeName) {
			if (!Contains(themeName)) return false;

			Dictionary.Remove(themeName);

			// File.Delete does not throw when the file is already missing.
			File.Delete(getThemeFileName(themeName));
				
			OnThemeDeleted(new DeletedArgs(themeName));
			return true;
			}

		// Applying ===============================================================================
		public void ApplyThemeTo(ThemeRecord theme, Control control, Form form) {
			// The collection itself changes nothing; subscribers to ThemeApply decide what to
			// restyle from the arguments.
			OnThemeApplyTo(new ApplyToArgs(theme, control, form));
			}

		public void ApplyThemeToControl(ThemeRecord theme, Control control) {
			ApplyThemeTo(theme, control, null);
			}

		public void ApplyThemeToForm(ThemeRecord theme, Form form) {
			ApplyThemeTo(theme, null, form);
			}

		public void ApplyThemeToAll(ThemeRecord theme) {
			// Passes null for both the control and the form.
			ApplyThemeTo(theme, null, null);
			}

		// Element Access =========================================================================
		public bool Contains(string name) {
			return Dictionary.Contains(name);
			}

		/// <summary>
		/// Get returns null for an unknown name instead of throwing. Set adds or replaces without
		/// saving or raising events.
		/// </summary>
		public ThemeRecord this[string name] {
			get {
				if (!Contains(name)) return null;
				return (ThemeRecord)Dictionary[name];
				}
			set {
				Dictionary[name] = value;
				}
			}

		/// <summary>
		/// Both arrays are snapshots in the hashtable's own order, which is neither insertion order
		/// nor sorted.
		/// </summary>
		public string[] GetAllNames() {
			string[] names = new string[Dictionary.Count];
			Dictionary.Keys.CopyTo(names, 0);
			return names;
			}

		public ThemeRecord[] GetAllThemes() {
			ThemeRecord[] themes = new ThemeRecord[Dictionary.Count];
			Dictionary.Values.CopyTo(themes, 0);
			return themes;
			}

		private static ThemeRecordCollection ourInstance;
		private static int ourUseCnt;
		/// <summary>
		/// Each call increments the use count; only the first one constructs the collection, which
		/// reads the theme folder.
		/// </summary>
		public static ThemeRecordCollection GetInstance() {
			++ourUseCnt;
			if (ourInstance == null) ourInstance = new ThemeRecordCollection();
			return ourInstance;
			}

		/// <summary>
		/// When the count drops to zero, the shared collection and every theme it holds are
		/// disposed. The next GetInstance then reloads from disk.
		/// </summary>
		public static void ReleaseInstance() {
			if ((--ourUseCnt) == 0) {
				ourInstance.Dispose();
				ourInstance = null;
				}
			}

		private string myDefaultThemeName;
		public string DefaultThemeName {
			get	{ 
				return myDefaultThemeName; 
				}
			// The new name is written to the options file immediately.
			set {
				myDefaultThemeName = value;
				SaveOptions();
				}
			}

		/// <summary>
		/// Falls back to the theme named "Default" when the chosen one is missing, and returns null
		/// if that is missing too.
		/// </summary>
		public ThemeRecord DefaultTheme {
			get {
				if (Contains(DefaultThemeName)) return this[myDefaultThemeName];
				return this["Default"];
				}
			}
		}
	
	public class ThemeRecordFactory {
		/// <summary>
		/// The ThemeRecord constructor already sets GridLines and Direction, so the two assignments
		/// below repeat them.
		/// </summary>
		public static ThemeRecord CreateDefault() {
			ThemeRecord theme = new ThemeRecord();

			theme.GridLines = SGridLinesRecord.CreateDefault();
			theme.Direction = SDirectionRecord.CreateDefault();

			theme.ColorPairs.Normal.Alternate	= new SColorPair(Color.Black, Color.Gray);
			theme.ColorPairs.Normal.Default		= new SColorPair(Color.Black, Color.White);
			theme.ColorPairs.Normal.Title		= new SColorPair(Color.Blue, Color.White);
			theme.ColorPairs.Normal.Header		= new SColorPair(SystemColors.ControlText, SystemColors.Control);

			// Alternate, Default and Title all get the same selected colour pair.
			theme.ColorPairs.Selected.Alternate	= 
				theme.ColorPairs.Selected.Default = 
				theme.ColorPairs.Selected.Title	= new SColorPair(SystemColors.HighlightText, SystemColors.Highlight);

			theme.ColorPairs.Selected.Header = new SColorPair(SystemColors.ControlText, SystemColors.ControlLightLight);

			theme.Fonts.Alternate.SetFont("Tahoma", 8.25f, FontStyle.Regular);
			theme.Fonts.Default.SetFont("Tahoma", 8.25f, FontStyle.Regular);
			theme.Fonts.Header.SetFont("Tahoma", 8.25f, FontStyle.Regular);
			theme.Fonts.Title.SetFont("Tahoma", 8.25f, FontStyle.Regular);

			theme.Borders.Normal.Alternate	= new BorderKitNone();
			theme.Borders.Normal.Default	= new BorderKitNone();
			theme.Borders.Normal.Title		= new BorderKitNone();
			theme.Borders.Normal.Header		= new BorderKitGradient();

			// The selected borders start as a clone of the normal set; only the header is then
			// replaced.
			theme.Borders.Selected = theme.Borders.Normal.Clone();
			BorderKitGradient brdSelHeader	= new BorderKitGradient();
			brdSelHeader.DarkColor			= SystemColors.HotTrack;
			brdSelHeader.LeftWidth = brdSelHeader.RightWidth = 0;
				
			theme.Borders.Selected.Header = brdSelHeader;
			
			// This name is the key the collection constructor checks for.
			theme.Name = "Default";

			return theme;
			}
		}

	/// <summary>
	/// Holds cell kit pairs built once from a theme and chooses between banded variants by row.
	/// Dispose releases them.
	/// </summary>
	public class ThemeKitCollection : IDisposable {
		// Different alternation restart policy
		public delegate int CellKitAlternationRestartDelegate(int forIndex);
		private CellKitAlternationRestartDelegate myAltRestart;

		// Alternation count
		private int myAltCount;

		/// <summary>
		/// Holds one kit pair for normal rows and one for alternate rows.
		/// </summary>
		private struct SDoubleKitPair {
			public CellKitPair Default;
			public CellKitPair Alternate;
			}

		private SDoubleKitPair myDefault;
		private CellKitPair myTitle;
		private CellKitPair myHeader;

		private SDoubleKitPair myInstrumentDirUndefined;
		private SDoubleKitPair myInstrumentDirZero;
		private SDoubleKitPair myInstrumentDirUp;
		private SDoubleKitPair myInstrumentDirDown;

		private SDoubleKitPair myInstrumentFlashZero;
		private SDoubleKitPair myInstrumentFlashUp;
		private SDoubleKitPair myInstrumentFlashDown;

		private SDoubleKitPair myExpression;

		/// <summary>
		/// Besides holding the source theme, a non-null value tells Deinit there are kits to
		/// dispose.
		/// </summary>
		private ThemeRecord myTheme;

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
		/// A negative AltCount gives every empty row the Alternate kit. AltCount 0 reaches
		/// GetDefault, where banding is off, so empty rows get Default.
		/// </summary>
		public CellKitPair GetEmpty(int rowIndex) {
			if (myAltCount < 0) return myDefault.Alternate;
			return GetDefault(rowIndex);
			}
		public CellKitPair GetDefault(int rowIndex) {
			return GetSingleFrom(myDefault, rowIndex);
			}
		/// <summary>
		/// Title and header have a single pair each and ignore rowIndex.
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
		/// <summary>
		/// NaN gives the undefined kit. Positive values, including +infinity, give up; negative
		/// values give down; 0 and -0 give zero.
		/// </summary>
		public CellKitPair GetInstrumentDir(int rowIndex, double netChange) {
			if (double.IsNaN(netChange)) return GetInstrumentDirUndefined(rowIndex);
			if (netChange > 0) return GetInstrumentDirUp(rowIndex);
			if (netChange < 0) return GetInstrumentDirDown(rowIndex);
			return GetInstrumentDirZero(rowIndex);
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
		/// <summary>
		/// Only the sign of flashDirection matters.
		/// </summary>
		public CellKitPair GetInstrumentFlash(int rowIndex, int flashDirection) {
			if (flashDirection == 0) return GetInstrumentFlashZero(rowIndex);
			if (flashDirection < 0) return GetInstrumentFlashDown(rowIndex);
			return GetInstrumentFlashUp(rowIndex);
			}

		public CellKitPair GetExpression(int rowIndex) {
			return GetSingleFrom(myExpression, rowIndex);
			}
		
		// Semi-internals ========================================================
		private bool useAltCellKit(int rowIndex) {
			// Example: with AltCount 2 and no restart delegate, rows 0-1 give 0, rows 2-3 give 1
			// (alternate), and rows 4-5 give 2 (default). A delegate returning 10 for row 13 makes
			// idx 3, and 3/2 is 1, so the row is alternate. A negative idx yields a remainder of 0
			// or -1, so it always uses the default kit.
			if (myAltCount <= 0) return false;

			int idx = rowIndex;
			if (myAltRestart != null)
				idx -= myAltRestart(rowIndex);

			return ((idx/myAltCount) % 2) == 1;
			}

		/// <summary>
		/// Init runs only from the constructors. On that first call myTheme is null, so Deinit does
		/// nothing.
		/// </summary>
		private void Init(ThemeRecord theme) {
			Deinit();
			myTheme = theme;
			// AltCount is read once; later changes to the theme's AltCount are not seen by this
			// collection.
			myAltCount = myTheme.AltCount;

			myDefault.Default		= myTheme.CreateCellKitPair(ECellType.Default);
			myDefault.Alternate		= myTheme.CreateCellKitPair(ECellType.Alternate);
			myTitle					= myTheme.CreateCellKitPair(ECellType.Title);
			myHeader				= myTheme.CreateCellKitPair(ECellType.Header);

			// Each category gets its own clones, so disposing one never disposes another's kits.
			myInstrumentDirUndefined.Default	= myDefault.Default.Clone();
			myInstrumentDirUndefined.Alternate	= myDefault.Alternate.Clone();

			// Direction kits are the default kits with only ForeColor replaced by the theme's
			// direction colour.
			myInstrumentDirZero.Default							= myDefault.Default.Clone();
			myInstrumentDirZero.Default.ForeColor				= myTheme.Direction.ChangeZero;
			myInstrumentDirZero.Alternate						= myDefault.Alternate.Clone();
			myInstrumentDirZero.Alternate.ForeColor				= myTheme.Direction.ChangeZero;
			
			myInstrumentDirUp.Default							= myDefault.Default.Clone();
			myInstrumentDirUp.Default.ForeColor					= myTheme.Direction.ChangeUp;
			myInstrumentDirUp.Alternate							= myDefault.Alternate.Clone();
			myInstrumentDirUp.Alternate.ForeColor				= myTheme.Direction.ChangeUp;
			
			myInstrumentDirDown.Default							= myDefault.Default.Clone();
			myInstrumentDirDown.Default.ForeColor				= myTheme.Direction.ChangeDown;
			myInstrumentDirDown.Alternate						= myDefault.Alternate.Clone();
			myInstrumentDirDown.Alternate.ForeColor				= myTheme.Direction.ChangeDown;
			
			// Flash kits clone the direction kits and swap the fore and back brushes of the Normal
			// state only. The direction kits must therefore already exist at this point.
			myInstrumentFlashZero.Default									= myInstrumentDirZero.Default.Clone();
			myInstrumentFlashZero.Default.Normal.ForeBrush		= myInstrumentDirZero.Default.Normal.BackBrush;
			myInstrumentFlashZero.Default.Normal.BackBrush		= myInstrumentDirZero.Default.Normal.ForeBrush;

			myInstrumentFlashZero.Alternate									= myInstrumentDirZero.Alternate.Clone();
			myInstrumentFlashZero.Alternate.Normal.ForeBrush		= myInstrumentDirZero.Alternate.Normal.BackBrush;
			myInstrumentFlashZero.Alternate.Normal.BackBrush		= myInstrumentDirZero.Alternate.Normal.ForeBrush;

			myInstrumentFlashUp.Default										= myInstrumentDirUp.Default.Clone();
			myInstrumentFlashUp.Default.Normal.ForeBrush			= myInstrumentDirUp.Default.Normal.BackBrush;
			myInstrumentFlashUp.Default.Normal.BackBrush			= myInstrumentDirUp.Default.Normal.ForeBrush;

			myInstrumentFlashUp.Alternate									= myInstrumentDirUp.Alternate.Clone();
			myInstrumentFlashUp.Alternate.Normal.ForeBrush		= myInstrumentDirUp.Alternate.Normal.BackBrush;
			myInstrumentFlashUp.Alternate.Normal.BackBrush		= myInstrumentDirUp.Alternate.Normal.ForeBrush;
			
			myInstrumentFlashDown.Default									= myInstrumentDirDown.Default.Clone();
			myInstrumentFlashDown.Default.Normal.ForeBrush		= myInstrumentDirDown.Default.Normal.BackBrush;
			myInstrumentFlashDown.Default.Normal.BackBrush		= myInstrumentDirDown.Default.Normal.ForeBrush;

			myInstrumentFlashDown.Alternate									= myInstrumentDirDown.Alternate.Clone();
			myInstrumentFlashDown.Alternate.Normal.ForeBrush		= myInstrumentDirDown.Alternate.Normal.BackBrush;
			myInstrumentFlashDown.Alternate.Normal.BackBrush		= myInstrumentDirDown.Alternate.Normal.ForeBrush;

			myExpression.Default			= myDefault.Default.Clone();
			myExpression.Alternate			= myDefault.Alternate.Clone();			
			}

		/// <summary>
		/// Disposes the kits created by Init; it returns early if Init has not run.
		/// </summary>
		private void Deinit() {
			if (myTheme == null) return;

			myDefault.Default.Dispose();
			myDefault.Alternate.Dispose();
			myTitle.Dispose();
			myHeader.Dispose();

			myInstrumentDirUndefined.Default.Dispose();
			myInstrumentDirUndefined.Alternate.Dispose();

			myInstrumentDirZero.Default.Dispose();
			myInstrumentDirZero.Alternate.Dispose();

			myInstrumentDirUp.Default.Dispose();
			myInstrumentDirUp.Alternate.Dispose();
			
			myInstrumentDirDown.Default.Dispose();
			myInstrumentDirDown.Alternate.Dispose();

			myInstrumentFlashZero.Default.Dispose();
			myInstrumentFlashZero.Alternate.Dispose();

			myInstrumentFlashUp.Default.Dispose();
			myInstrumentFlashUp.Alternate.Dispose();
			
			myInstrumentFlashDown.Default.Dispose();
			myInstrumentFlashDown.Alternate.Dispose();
			}

		/// <summary>
		/// The struct is copied on the way in, but it holds only the two pair references.
		/// </summary>
		private CellKitPair GetSingleFrom(SDoubleKitPair dblKitPair, int rowIndex) {
			if (useAltCellKit(rowIndex)) return dblKitPair.Alternate;
			return dblKitPair.Default;
			}
		}
	}
