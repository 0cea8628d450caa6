/*
 * Connects a StripCalculator to a GridControl so the grid shows the calculator's strips as rows
 * and columns. The constructor creates the calculator and subscribes to its structure, cell and
 * status events. Those events resize the grid or repaint it, and the grid pulls cell text, sizes
 * and drawing back through IGridCellSource. Painting, tooltips, context menus and clipboard
 * copying all read the calculator live; no cell data is copied into the grid. Theme state is the
 * current ThemeRecord plus a ThemeKitCollection built from it, and the two are always replaced
 * together by the Theme setter. StripCalcTemplate plugs the form into the application and defines
 * its toolbar.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Utility.CrashReporting;

namespace DalleZo.Avalanche.StripCalculator
{	
	#region Main class
	/// <summary>
	/// Serves as the grid's data source and context-menu source and owns the calculator, the theme
	/// record and its kits. Dispose must be called to detach the handlers it registers on the grid,
	/// the calculator and the shared theme collection.
	/// </summary>
	public class StripCalcDataSource : IDisposable, IGridCellSource, IGridContextMenuSource
	{
		private	static readonly object	DUMMY_ROW_EXT_ID = 1;

		private const int	MSG_DX = 1;
		private const int	MSG_DY = 1;

		private GridControl				myGrid;
		private StripCalculator			myCalc;
		/// <summary>
		/// myTheme and myThemeKitCollection are swapped as a pair in the Theme setter, which
		/// disposes the previous pair; the kits are always built from myTheme.
		/// </summary>
		private ThemeKitCollection		myThemeKitCollection;
		private ThemeRecord				myTheme;
		/// <summary>
		/// Shared instance obtained by GetInstance in initThemes and given back by ReleaseInstance
		/// in deinitThemes.
		/// </summary>
		private ThemeRecordCollection	myThemeCollection;

		// *********************************************************************
		//   Construction
		// *********************************************************************

		public	StripCalcDataSource (Kit kit, GridControl grid, string root, int nStrips, string themeString)
		{
			// Stored first because initGrid, setGridColumns and the Theme setter all work through
			// myGrid.
			myGrid = grid;
			myCalc = new StripCalculator (kit, root, nStrips);
			// These handlers keep the grid in step with the calculator; Dispose removes the same
			// three subscriptions.
			myCalc.StructureChanged += new StructureChangedDelegate (myCalc_StructureChanged);
			myCalc.CellChanged += new CellChangedDelegate (myCalc_CellChanged);
			myCalc.StatusChanged += new StripCalculatorDelegate(myCalc_StatusChanged);

			// Registers this object as the grid's DataSource before any columns or rows exist, so
			// the grid has a cell source from the start.
			initGrid ();

			setGridColumns ();
			setGridRows ();

			// Must run before Theme is set, because the initial theme is the collection's default.
			// The Theme setter clones its value again and builds the cell kits.
			initThemes ();
			Theme = myThemeCollection.DefaultTheme.Clone ();
		}

		// *********************************************************************
		//   Public interface
		// *********************************************************************
		
		public void Dispose ()
		{
			// Themes go first because deinitThemes disposes the theme and kits; the grid handlers
			// and data source are removed next, and the calculator last.
			deinitThemes ();
			deinitGrid ();

			// The null check lets a second Dispose skip the calculator part; the field is cleared
			// once it is disposed.
			if (myCalc != null)
			{
				myCalc.StructureChanged -= new StructureChangedDelegate (myCalc_StructureChanged);
				myCalc.CellChanged -= new CellChangedDelegate (myCalc_CellChanged);
				myCalc.StatusChanged -= new StripCalculatorDelegate(myCalc_StatusChanged);
				myCalc.Dispose ();
				myCalc = null;
			}
		}

		/// <summary>
		/// Only forwards to the calculator; any grid update after a change comes from the
		/// calculator's events, not from this property.
		/// </summary>
		public string Root
		{
			get
			{ return myCalc.Root; }
			set
			{ myCalc.Root = value; }
		}

		public int StripCount
		{
			get
			{ return myCalc.StripCount; }
			set
			{ myCalc.StripCount = value; }
		}

		// *********************************************************************
		//   Initialization
		// *********************************************************************

		private void	setGridColumns ()
		{
			// Suspend and Resume bracket the batch of column changes so the grid handles them as
			// one structural update.
			myGrid.SuspendGridStructure ();

			// Columns are rebuilt from scratch on every call. Each one takes the calculator's
			// header text and alignment and a starting width of 100.
			myGrid.DeleteAllColumns ();

			for (int colIndex = 0; colIndex < myCalc.ColumnCount; colIndex++)
			{
				GridColumnHeader	header = new GridColumnHeader (null, myCalc.GetColumnHeaderText (colIndex), 
					myCalc.GetColumnAlignment (colIndex), 100);
				myGrid.AppendColumn (header);
			}

			myGrid.ResumeGridStructure ();
		}

		private void	setGridRows ()
		{
			myGrid.SuspendGridStructure ();

			// Only the difference is applied and existing rows are kept, since cells are always
			// read from the calculator. Example: 12 calculator rows against 10 grid rows appends
			// 2; 8 against 10 gives delta -2, start 8, and deletes rows 8 and 9.
			int	delta = myCalc.RowCount - myGrid.Rows.Count;
			if (delta > 0)
				myGrid.AppendEmptyRows (delta);
			else if (delta < 0)
			{
				int	start = myGrid.Rows.Count + delta;
				myGrid.DeleteRows (start, -delta);
			}

			myGrid.ResumeGridStructure ();
		}

		// *********************************************************************
		//   IGridCellSource - painting of the cells
		// *********************************************************************

		private string	getCellText (SCellDrawInfo cdInfo)
		{
			// Used only by MeasureCell; DrawCell reads the full cell value itself.
			return myCalc.GetCellValue (cdInfo.rowIndex, cdInfo.colIndex).CellText;
		}

		private void drawStatusHint (SCellDrawInfo cdInfo, DrawingResourceKit.CellKitPair cellKit, EStripCalcStatus sts)
		{
			// The hint is a 5 by 5 mark whose corner is 5 pixels right of and 5 pixels below the
			// cell's top-left corner.
			int left = cdInfo.drawRect.Left + 5;
			int bottom = cdInfo.drawRect.Top + 5;
			int w = 5;
			int h = 5;
			UniBrush brush = null;

			switch (sts)
			{
				// Error draws a red dot and Downloading an orange dot. Warning draws a deep-pink
				// asterisk centred over the whole cell.
				case EStripCalcStatus.Error:
					brush = new UniBrush (Color.Red);
					cdInfo.g.FillEllipse (brush, left, bottom, w, h);
					break;
				case EStripCalcStatus.Downloading:
					brush = new UniBrush (Color.Orange);
					cdInfo.g.FillEllipse (brush, left, bottom, w, h);
					break;
				case EStripCalcStatus.Warning:
					brush = new UniBrush (Color.Orange);
					// The kit is cloned so that the alignment and colour changes made for the
					// asterisk never touch the kit used for the cell itself.
					using (CellKit cell = cellKit.Normal.Clone ())
					{
						cell.HorizontalAlignment = EHorAlign.Center;
						cell.ForeColor = Color.DeepPink;
						cell.DrawText (cdInfo.g, cdInfo.drawRect, "*");
					}
					break;
				// Ok and any other status draw nothing.
				default:
					break;
			}

			// Only some branches create a brush, so it is disposed here once, after the switch.
			if (brush != null)
				brush.Dispose ();
		}

		Size IGridCellSource.MeasureCell (SCellDrawInfo cdInfo)
		{
			// Sizes are always measured with the grid's default kit, whatever kit DrawCell picks
			// for the cell.
			string		text		= getCellText (cdInfo);
			CellKitPair	defaultKit	= cdInfo.grid.DefaultCellKit;

			return defaultKit.Measure (cdInfo.g, text);
		}
		
		void IGridCellSource.DrawCell (SCellDrawInfo cdInfo)
		{
			// Get direction
			StripCellValue cellValue	= myCalc.GetCellValue (cdInfo.rowIndex, cdInfo.colIndex);
			string	header	= myCalc.GetColumnHeaderText (cdInfo.colIndex);

			// Get theme and determined whether we'll render with flash and/or direction
			SDirectionRecord	dirTheme	= Theme.Direction;
			// A cell flashes only when its value is flashing and the theme's FlashCellName is "All
			// cells", equals this column's header, or the cell is in column 0 with header "Root".
			// Example: with FlashCellName "Bid", a flashing cell under "Ask" is drawn without
			// flash, but a flashing Root cell in column 0 still flashes.
			bool flash = (cellValue.IsFlashing && 
				(dirTheme.FlashCellName == "All cells" || dirTheme.FlashCellName == header ||
				(header == "Root" && cdInfo.colIndex == 0)));
			// Same column test as flash, but without needing the value to flash.
			bool dir = (dirTheme.PaintCellName == "All cells" || dirTheme.PaintCellName == header || 
				(header == "Root" && cdInfo.colIndex == 0));

			// Determined which cell kit to use
			CellKitPair		cellKit;
			// Flash takes priority over direction colouring, which takes priority over the default
			// kit. Direction colours are skipped for selected cells, while the flash kit is used
			// even on a selection. Every kit is chosen by row index as well.
			if (flash)
				cellKit = ThemeKitCollection.GetInstrumentFlash (cdInfo.rowIndex, cellValue.FlashingDirection);
			else if (dir && !cdInfo.isSelected)
				cellKit = ThemeKitCollection.GetInstrumentDir (cdInfo.rowIndex, cellValue.NetChange);
			else
				cellKit = ThemeKitCollection.GetDefault (cdInfo.rowIndex);

			// Draw the cell
			string	text		= cellValue.CellText;
			// The alignment is overwritten from the cell value on every draw, so a value set for
			// an earlier cell never carries over.
			cellKit.HorizontalAlignment = cellValue.HorizontalAlignment;
			cellKit.Draw (cdInfo.g, cdInfo.drawRect, text, cdInfo.isSelected);
			if (cellValue.HasStatusHint)
			{
				// Drawn after the text so the hint lies on top of it.
				drawStatusHint (cdInfo, cellKit, cellValue.Status);
			}
		}

		// *********************************************************************
		//   Grid events
		// *********************************************************************

		private void	initGrid ()
		{
			myGrid.DataSource = this;
			// -1 turns off the trailing empty row, as applyThemeToGrid also does. Row and column
			// drag-and-drop are off because the layout comes from the calculator.
			myGrid.TrailingEmptyRowsCount = -1;
			myGrid.EnableColumnDnd = false;
			myGrid.EnableRowDnd = false;
			// Paint draws the status messages over the grid and MouseMove drives the status
			// tooltips.
			myGrid.Paint += new PaintEventHandler (myGrid_Paint);
			myGrid.MouseMove += new MouseEventHandler (myGrid_MouseMove);
		}

		private void	deinitGrid ()
		{
			if (myGrid != null)
			{
				myGrid.Paint -= new PaintEventHandler (myGrid_Paint);
				myGrid.MouseMove -= new MouseEventHandler (myGrid_MouseMove);
				myGrid.DataSource = null;
				myGrid = null;
			}
		}

		// *********************************************************************
		//   StripCalculator events
		// *********************************************************************

		private void myCalc_StructureChanged ()
		{
			// Columns are rebuilt before the row count is matched.
			setGridColumns ();
			setGridRows ();
		}

		private void myCalc_CellChanged (int rowIndex, int colIndex)
		{
			// Only cells the grid currently holds are handled, and the whole row is repainted
			// rather than the single cell.
			if (myGrid.IsCellValid (rowIndex, colIndex))
				myGrid.InvalidateRow (rowIndex);
		}

		private void myCalc_StatusChanged ()
		{
			// Only an error repaints the whole grid, so that myGrid_Paint can show the error text;
			// other status changes cause no repaint here.
			if (myCalc.IsError)
				myGrid.InvalidateAll ();
		}

		// *********************************************************************
		//   Message painting
		// *********************************************************************

		private void getMessageRects (Graphics g, string msg, out RectangleF borderRect, out RectangleF textRect)
		{
			// The message box sits 1 pixel inside the header's left edge and 1 pixel below it. The
			// text is offset 1 more pixel and the border is 2 pixels larger than the text.
			// Example: header left 0 and bottom 20 with text 80 by 13 gives a border at (1,21) of
			// 82 by 15 and text at (2,22).
			Rectangle	headerRect	= myGrid.GetHeaderRectangle ();

			PointF	p			= new PointF (headerRect.Left + 1, headerRect.Bottom + 1);
			PointF	textPoint	= new PointF (p.X + 1, p.Y + 1);
			SizeF	textSize	= g.MeasureString (msg, myGrid.Font);
			SizeF	borderSize	= new SizeF (textSize.Width + 2, textSize.Height + 2);

			textRect	= new RectangleF (textPoint, textSize);
			borderRect	= new RectangleF (p, borderSize);
		}

		private enum EMsgType
		{ Info, Downloading, Error };

		private void DrawGridMessage (Graphics g, string msg, EMsgType msgType)
		{
			RectangleF	borderRect, textRect;
			getMessageRects (g, msg, out borderRect, out textRect);

			// Determined colors
			Color	fillColor, borderColor, textColor;
			switch (msgType)
			{
				// default shares the Info branch, so all three colours are assigned on every path.
				default:
				case EMsgType.Info:
					fillColor	= myGrid.BackColor;
					borderColor	= myGrid.BackColor;
					textColor	= myGrid.ForeColor;
					break;
				case EMsgType.Downloading:
					fillColor	= Color.Yellow;
					borderColor	= Color.Gold;
					textColor	= Color.Blue;
					break;
				case EMsgType.Error:
					fillColor	= Color.Yellow;
					borderColor	= Color.Gold;
					textColor	= Color.Red;
					break;
			}

			// The brushes and pen are disposed as soon as the message is drawn.
			using (Brush fill = new SolidBrush (fillColor))
			using (Pen border = new Pen (borderColor))
			using (Brush text = new SolidBrush (textColor))
			{
				g.FillRectangle (fill, borderRect);
				g.DrawRectangle (border, borderRect.X, borderRect.Y, borderRect.Width, borderRect.Height);
				g.DrawString (msg, myGrid.Font, text, textRect.Location);
			}
		}

		private void myGrid_Paint (object sender, PaintEventArgs e)
		{
			// A ready calculator shows "No Data" only when it has no rows, and nothing otherwise.
			// An error shows the calculator's error text. Any other state is treated as
			// downloading.
			if (myCalc.IsReady)
			{
				if (myCalc.RowCount == 0)
					DrawGridMessage (e.Graphics, "No Data", EMsgType.Info);
			}
			else if (myCalc.IsError)
				DrawGridMessage (e.Graphics, myCalc.ErrorText, EMsgType.Error);
			else
				DrawGridMessage (e.Graphics, "Downloading...", EMsgType.Downloading);
		}

		// *********************************************************************
		//   Grid mouse move
		// *********************************************************************

		private	string	myLastGridToolTipText = "";
		/// <summary>
		/// The last text is cached so SetToolTip runs only when the text changes, not on every
		/// mouse move.
		/// </summary>
		ToolTip			myGridToolTip = new ToolTip ();

		private void	myGrid_MouseMove (object sender, MouseEventArgs e)
		{
			SPositionInfo	pinfo	= myGrid.GetPositionInfo (e.X, e.Y);
			string	text	= "";
			if (pinfo.isOverCell)
			{
				StripCellValue	cellVal	= myCalc.GetCellValue (pinfo.rowIndex, pinfo.colIndex);
				// Only cells whose status is not Ok give a tooltip; an empty string clears it,
				// including when the mouse is outside any cell.
				text	= (cellVal.Status != EStripCalcStatus.Ok) ? cellVal.StatusText : "";
			}
		
			if (text != myLastGridToolTipText)
			{
				myGridToolTip.SetToolTip (myGrid, text);
				myLastGridToolTipText	= text;
			}
		}

		// *********************************************************************
		//   Themes - public stuff
		// *********************************************************************

		public StripCalcForm ParentForm
		{
			get
			{
				// Walks up the chain of parent controls to the enclosing StripCalcForm. It returns
				// null when none is found, and also when myGrid is null, because the loop then
				// never runs.
				for (Control parent = myGrid; parent != null; parent = parent.Parent)
					if (parent is StripCalcForm)
						return (StripCalcForm) parent;
				return null;
			}
		}

		public ThemeKitCollection ThemeKitCollection
		{
			get
			{ return myThemeKitCollection; }
		}

		// *********************************************************************
		//   Themes - internal stuff
		// *********************************************************************

		private void	initThemes ()
		{
			// Pairs with ReleaseInstance in deinitThemes; the three handlers registered here are
			// removed there.
			myThemeCollection = ThemeRecordCollection.GetInstance ();
			myThemeCollection.ThemeUpdated += new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
			myThemeCollection.ThemeDeleted += new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
			myThemeCollection.ThemeApply += new ThemeRecordCollection.ApplyToEventHandler(themeApply);
		}

		private void	deinitThemes ()
		{
			myThemeCollection.ThemeUpdated -= new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
			myThemeCollection.ThemeDeleted -= new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
			myThemeCollection.ThemeApply -= new ThemeRecordCollection.ApplyToEventHandler(themeApply);
			// The instance is released only after this object has unsubscribed from it.
			ThemeRecordCollection.ReleaseInstance ();
			myThemeCollection = null;

			// Disposes the current theme and kit pair created by the Theme setter.
			myTheme.Dispose ();
			myThemeKitCollection.Dispose ();
		}


		#region Themes events

		private void	themeUpdated (object sender, ThemeRecordCollection.UpdatedArgs args)
		{
			// Themes are matched by name; only the theme in use is refreshed, with a fresh clone
			// from the collection.
			if (Theme.Name == args.ThemeName)
				Theme = myThemeCollection [args.ThemeName].Clone ();
		}


		private void	themeDeleted (object sender, ThemeRecordCollection.DeletedArgs args)
		{
			// Deleting the theme in use falls back to a clone of the default theme.
			if (Theme.Name == args.ThemeName)
				Theme = myThemeCollection.DefaultTheme.Clone ();
		}


		private void	themeApply (object sender, ThemeRecordCollection.ApplyToArgs args)
		{
			bool	applyHere;
			// A target control applies only when it is this grid, and a target form only when it
			// is the grid's parent StripCalcForm. With neither given, every data source applies
			// the theme. The change goes through setThemeWithUndo so the form records it.
			if (args.Control != null)
				applyHere = (myGrid == args.Control);
			else if (args.Form != null)
				applyHere = (ParentForm == args.Form);
			else
				applyHere = true;

			if (applyHere) 
				setThemeWithUndo (args.Theme.Clone());
		}
		#endregion

		/// <summary>
		/// Returns 0 for every index and is handed to each new ThemeKitCollection as its
		/// alternation-restart callback.
		/// </summary>
		private	int	GetAltColorRestartIndex (int forIndex)
		{
			return 0;
		}

		/// <summary>
		/// Builds new header, default and alternate kit pairs from myTheme and copies the
		/// alternation count and grid-line settings onto the grid.
		/// </summary>
		private void applyThemeToGrid ()		// assumes theme and kits are up-to-date
		{
			myGrid.SuspendGridStructure ();

			myGrid.HeaderCellKit	= myTheme.CreateCellKitPair (ECellType.Header);
			myGrid.DefaultCellKit	= myTheme.CreateCellKitPair (ECellType.Default);
			myGrid.AltCellKit		= myTheme.CreateCellKitPair (ECellType.Alternate);
			myGrid.AltCount			= myTheme.AltCount;
			myGrid.HGridLinesColor	= myTheme.GridLines.Horizontal.Color;
			myGrid.HGridLinesWidth	= myTheme.GridLines.Horizontal.Width;
			myGrid.VGridLinesColor	= myTheme.GridLines.Vertical.Color;
			myGrid.VGridLinesWidth	= myTheme.GridLines.Vertical.Width;
			myGrid.TrailingEmptyRowsCount = -1;			// Disable last empty row
			myGrid.RemoveExtraTrailingRows = false;

			myGrid.ResumeGridStructure ();
			myGrid.InvalidateAll ();						// Repaints
		}

		public ThemeRecord Theme
		{
			get
			{ return myTheme; }
			set
			{
				// Get rid of the old stuff
				ThemeRecord			oldTheme		= myTheme;
				// The old pair is kept until the grid has been switched to the new kits and is
				// disposed only afterwards.
				ThemeKitCollection	oldThemeKits	= myThemeKitCollection;

				// Make new theme
				myTheme				= value.Clone ();
				// The value is cloned, so the caller keeps ownership of the record it passed in; a
				// null value cannot be handled here.
				myThemeKitCollection = 
					new ThemeKitCollection (myTheme, new ThemeKitCollection.CellKitAlternationRestartDelegate (GetAltColorRestartIndex));

				// Apply new theme
				myGrid.SuspendGridStructure ();
				// applyThemeToGrid nests its own Suspend and Resume inside this pair.
				applyThemeToGrid ();
				// Rows are resized because MeasureCell measures with the grid's DefaultCellKit,
				// which has just been replaced.
				myGrid.AutoSizeAllRows ();
				myGrid.ResumeGridStructure ();

				// Delete the old stuff (if any)
				if (oldTheme != null)
					oldTheme.Dispose ();
				if (oldThemeKits != null)
					oldThemeKits.Dispose ();
			}
		}

		// *********************************************************************
		//   IGridContextMenuSource
		// *********************************************************************
		
		public ContextMenu GetContextMenu (SPositionInfo posInfo)
		{
			// A new menu is built on every request from the current cell and selection.
			return new ContextMenu (GetContextMenuItems (posInfo));
		}

		public MenuItem[] GetContextMenuItems (SPositionInfo posInfo)
		{
			// Sections are symbol views, copy commands and theme settings. A separator follows a
			// section only when it has items; the copy section always has two items, so its
			// separator is always added.
			ArrayList	menuItems = new ArrayList ();

			// Add quotations view items
			MenuItem[]	quotesItems	= getViewSymbolMenuItems (posInfo);
			if (quotesItems.Length > 0)
			{
				menuItems.AddRange (quotesItems);
				menuItems.Add (new MenuItem ("-"));
			}

			// Add selected cells items
			MenuItem[]	selCellItems = getSelectedCellsMenuItems (posInfo);
			if (selCellItems.Length > 0)
			{
				menuItems.AddRange (selCellItems);
				menuItems.Add (new MenuItem ("-"));
			}

			// Add themes menu items
			menuItems.AddRange (getThemesMenuItems (posInfo));

			// Converts the untyped list into the MenuItem array the callers expect.
			return (MenuItem[]) menuItems.ToArray (typeof (MenuItem));
		}

		private	MenuItem[]	getThemesMenuItems (SPositionInfo posInfo)
		{
			// The only theme entry opens the display settings dialog.
			return new MenuItem[] 
				{ 
					new MenuItem ("Display Settings...", new EventHandler(cmenuProperties)),
				};
		}

		private	MenuItem[]	getViewSymbolMenuItems (SPositionInfo posInfo)
		{
			// A cell with no formula, or an empty one, gets no symbol-view items. Otherwise
			// PopUpMenuManager supplies items for that formula with this object as the source.
			string	formula	= myCalc.GetCellFormula (posInfo.rowIndex, posInfo.colIndex);
			if (formula != null && formula.Length > 0)
			{
				PopUpMenuManager	popupManager	= PopUpMenuManager.Instance;
				return popupManager.GetMenuItemsForSingleRecordSource (this, formula);
			}

			return new MenuItem[0];
		}

		private MenuItem[]	getSelectedCellsMenuItems (SPositionInfo posInfo)
		{
			// Construct items
			MenuItem	copyText	= new MenuItem ("Copy as &Text");
			MenuItem	copyLink	= new MenuItem ("Copy as &DDE Link");

			// React
			copyText.Click += new EventHandler (miCopyAsText_Click);
			copyLink.Click += new EventHandler (miCopyAsDDELink_Click);

			// Enable/Disable
			copyText.Enabled	= myGrid.GetSelectedCells ().Count > 0;
			copyLink.Enabled	= myGrid.GetSelectedCells ().Count > 0;
			
			return new MenuItem[] { copyText, copyLink };
		}

		private void	cmenuProperties (object sender, EventArgs e)
		{
			// The dialog may replace the record through ref. Unlike theme-apply events, this path
			// assigns Theme directly and sends no change to the parent form.
			ThemeRecord	title	= Theme;
			if (StripCalcPropertyDialog.Execute (myGrid, ParentForm, ref title))
				Theme	= title;
		}

		private void	cmenuQuickSetTheme (object sender, EventArgs e)
		{
			// Get selected theme
			MenuItem	mi		= (MenuItem) sender;
			string		tname	= mi.Text;

			// Set Theme
			setThemeWithUndo (myThemeCollection [tname]);
		}

		private void	setThemeWithUndo (ThemeRecord themeRecord)
		{
			// The theme is serialized before and after the change and both strings are passed to
			// the parent form. This requires the grid to sit inside a StripCalcForm.
			string	oldTheme	= ThemeAsString;

			Theme = themeRecord;

			string	newTheme	= ThemeAsString;

			ParentForm.SubmitThemeChange (oldTheme, newTheme);
		}

		#region Theme serialization and deserialization

		private	void	serializeTheme (IFormatter formatter, System.IO.Stream stream)
		{
			// Determine whether the theme is unique or not
			bool	isPrivateTheme	= (myTheme.Name.Length == 0);

			// Write a theme name
			string	themeName	= isPrivateTheme ? "***PRIVATE THEME***" : myTheme.Name;
			formatter.Serialize (stream, themeName);

			// If the theme is unique the write down its settings
			if (isPrivateTheme)
				myTheme.Save (formatter, stream);
		}


		/// <summary>
		/// Reading mirrors serializeTheme. After the marker, the full settings are loaded. A known
		/// name is cloned from the collection, and an unknown name, such as a deleted theme, falls
		/// back to the default.
		/// </summary>
		private void	deserializeTheme (IFormatter formatter, System.IO.Stream stream)
		{
			// Read theme name and determine whether theme is unique or not
			string	themeName		= (string) formatter.Deserialize (stream);
			bool	isPrivateTheme	= (themeName == "***PRIVATE THEME***");

			// Get theme - either from 'private' string or from collection
			ThemeRecord	theme;
			if (isPrivateTheme)
			{
				// Read private theme
				theme	= new ThemeRecord ();
				theme.Load (formatter, stream);
			}
			else if (myThemeCollection.Contains (themeName))
				theme	= myThemeCollection [themeName].Clone ();
			else
				theme	= myThemeCollection.DefaultTheme.Clone ();

			Theme	= theme;
		}

		private	string	saveThemeToString ()
		{
			// BeginWrite and EndWrite bracket the writing, and ContentAsXml then holds the result
			// as an XML string.
			HierarchicalXmlFormatter	formatter	= new HierarchicalXmlFormatter ();

			// Save xml to string
			formatter.BeginWrite ();
			serializeTheme (formatter, formatter.WriteStream);
			formatter.EndWrite ();

			// Return theme string - will save to workspace by the undo mechanism
			return formatter.ContentAsXml;
		}

		private	void	restoreThemeFromString (string s)
		{
			// Structure updates stay suspended while the theme is read; finally resumes them even
			// when reading throws, which the ThemeAsString setter catches.
			myGrid.SuspendGridStructure ();
			try
			{
				// Read theme string
				HierarchicalXmlFormatter	formatter	= new HierarchicalXmlFormatter ();
				formatter.BeginRead (s);
				deserializeTheme (formatter, formatter.ReadStream);
				formatter.EndRead ();
			}
			finally
			{
				myGrid.ResumeGridStructure ();
			}
		}

		public	string	ThemeAsString
		{
			get
			{ return saveThemeToString (); }
			set
			{
				// Any exception from a null or unreadable string is swallowed, and the default
				// theme is used instead.
				bool	success	= false;
				if (value != null)
				{
					try
					{
						restoreThemeFromString (value);
						success	= true;
					}
					catch
					{}
				}

				if (!success)						// Set default theme
					Theme	= myThemeCollection.DefaultTheme.Clone ();
			}
		}

		#endregion

		// ----------------------------------------------------------------------------------------
		//  Copy selection to clipboard
		// ----------------------------------------------------------------------------------------

		private void miCopyAsText_Click (object sender, EventArgs e)
		{
			CopySelectionToClipboardAsText ();
		}

		private void miCopyAsDDELink_Click (object sender, EventArgs e)
		{
			// Builds each link as this prefix, the encoded cell link and this suffix, with no
			// header row.
			CopySelectionToClipboardAsLink ("=FSDDE|Quote!'", "'", false);
		}

		private string	ReadCellAsString (CellPosition cp)
		{
			// row index id is the as the quotation index
			return myCalc.GetCellValue (cp.RowIndex, cp.ColumnIndex).CellText;
		}

		private string	ReadCellAsLink (CellPosition cp)
		{
			// row index id is the as the quotation index
			return myCalc.GetCellDDELink (cp.RowIndex, cp.ColumnIndex);
		}

		public void CopySelectionToClipboardAsText ()
		{
			// Get column headers (visible selected)
			CellPosition[]	positions	= myGrid.GetSelectedCells ().SortedArray;

			// Iterate through all positions and collect information
			int			lastRow			= -1;
			StringBuilder	rowSB	= new StringBuilder ();
			for (int i = 0; i < positions.Length; i++)
			{
				// Get position to render
				CellPosition	pos	= positions [i];

				// Writing info: separators
				if (lastRow != -1)
					if (lastRow != pos.RowIndex)
						rowSB.Append ("\r\n");
					else
						rowSB.Append ("\t");

				// Writing info: data
				rowSB.Append (ReadCellAsString (pos));

				lastRow	= pos.RowIndex;
			}

			// Set clipboard
			string	data	= rowSB.ToString ();
			// A clipboard failure shows the data-exchange error dialog instead of propagating.
			try
			{ ClipboardWrapper.SetDataObject (data, true); }
			catch
			{ DataExchangeExceptionDialog.Execute (myGrid.FindForm()); }
		}

		/// <summary>
		/// Walks the full rectangle of selected rows by selected columns. Unselected cells inside
		/// it, and cells with no link, leave empty fields so the tabs stay aligned. Example:
		/// selecting only (0,0) and (1,1) gives "L00\t\r\n\tL11" with the prefix and suffix around
		/// each link.
		/// </summary>
		public void CopySelectionToClipboardAsLink (string prefix, string suffix, bool includeColumnHeaders)
		{
			try
			{
				// Handle null prefixes and sufixes
				string	__prefix	= (prefix != null) ? prefix : "";
				string	__suffix		= (suffix != null) ? suffix : "";

				// Get column and row headers (visible selected)
				int[]	colIndexes	= myGrid.GetSelectedColumns (false).SortedArray;
				int[]	rowIndexes	= myGrid.GetSelectedRows (false).SortedArray;

				// Iterate through all colIndexes and rowIndexes and collect information
				StringBuilder	rowSB	= new StringBuilder ();

				// Render column headets
				if (includeColumnHeaders)
				{
					for (int cIndex = 0; cIndex < colIndexes.Length; cIndex++)
					{
						// Get column to render
						int	colIndex	= colIndexes [cIndex];

						// Get header caption
						string	header	= myGrid.Columns [colIndex].Text;

						// Writing info: separators
						if (cIndex != 0)
							rowSB.Append ("\t");
						
						// Writing info: data
						rowSB.Append (header);
					}
					rowSB.Append ("\r\n");
				}

				// Render rows
				for (int rIndex = 0; rIndex < rowIndexes.Length; rIndex++)
				{
					// Get row to render
					int	rowIndex	= rowIndexes [rIndex];

					bool	isFirstAmongVisibleRows	= (rIndex == 0);
					for (int cIndex = 0; cIndex < colIndexes.Length; cIndex++)
					{
						// Get column to render
						int		colIndex			= colIndexes [cIndex];

						bool	isFirstAmongVisibleCols	= (cIndex == 0);
						CellPosition	cp			= new CellPosition (rowIndex, colIndex);
						// A line break goes before the first column of every row after the first,
						// and a tab before every other column.
						bool			writeRowSep	= !isFirstAmongVisibleRows && isFirstAmongVisibleCols;
						bool			writeColSep	= !isFirstAmongVisibleCols;
			
						// Get selection status
						bool			select		= myGrid.IsCellSelected (cp);

						// Writing info: separators
						if (writeRowSep)
							rowSB.Append ("\r\n");
						else if (writeColSep)
							rowSB.Append ("\t");
						
						// Writing info: data
						if (select)
						{
							string	link		= ReadCellAsLink (cp);
							// Each link is encoded with DDEItemEncoder; nothing is written for a
							// null or empty link.
							string	encodedLink	= DDEItemEncoder.Encode (link);
							if (link != null && link.Length > 0)
								rowSB.Append (__prefix + encodedLink + __suffix);
						}
					}
				}

				// Set clipboard
				string	data	= rowSB.ToString ();
				try
				{ ClipboardWrapper.SetDataObject (data, true); }
				catch
				{ DataExchangeExceptionDialog.Execute (myGrid.FindForm()); }
			}
			catch (Exception e)
			{
				// Any exception outside the clipboard call is sent to the crash reporter rather
				// than rethrown.
				CrashReporter.Instance.ProblemReport (e);
			}
		}
	}
	#endregion

	#region Plug-in Template Class
	/// <summary>
	/// Plug-in template that creates, saves and restores strip calculator forms and declares their
	/// toolbar.
	/// </summary>
	[Order (30, 3)]
	public class StripCalcTemplate : FormTemplate
	{
		// *********************************************************************
		//   Public Overrides
		// *********************************************************************

		public override	string			MenuItemText				{ get {return STRIP_CALC_TOOLBAR;} }
		/// <summary>
		/// The menu entry and the button both use the toolbar's name as their text.
		/// </summary>
		public override	string			ButtonText					{ get {return STRIP_CALC_TOOLBAR;} }
		public override	Icon			Icon						{ get {return AvalancheResources.AvalancheIcons.PlugInIcons.Quotes;} }
		public override	Shortcut		MenuItemDefaultShortcut		{ get {return Shortcut.None;} }

		/// <summary>
		/// Each new form gets this template's icon.
		/// </summary>
		public override	AvalancheForm	NewForm (Kit kit)
		{
			StripCalcForm	newForm	= new StripCalcForm (kit, this);
			newForm.Icon = Icon;
			return newForm;
		}

		public override	AvalancheForm	DeserializeForm (IFormatter formatter, System.IO.Stream stream)
		{
			// Expects the formatter's context to be an IDictionary keyed by type that holds a Kit;
			// any other context makes the cast or lookup fail.
			IDictionary		params1	= (IDictionary) formatter.Context.Context;
			Kit				kit		= (Kit) params1 [typeof (Kit)];
			StripCalcForm	form	= new StripCalcForm (kit, this, formatter, stream);
			
			form.Icon = Icon;
			return form;
		}

		/// <summary>
		/// Assumes the form was created by this template, so the cast to StripCalcForm holds.
		/// </summary>
		public override	void	SerializeForm (IFormatter formatter, System.IO.Stream stream, AvalancheForm form)
		{
			((StripCalcForm) form).Serialize (formatter, stream);
		}

		/// <summary>
		/// The toolbar lists four items by name. Of these, CreateToolbarItem here builds only the
		/// strips control and returns EMPTY for the other three names.
		/// </summary>
		public override	ToolbarInfo[]	DefinedToolbars ()
		{
			return new ToolbarInfo[]
				{ 
					new ToolbarInfo (	STRIP_CALC_TOOLBAR, true,
						new string[] {
						"SymbolEntryTextBox",
						STRIPS_UP_DOWN,
						"BestFitButton",
						"FitColumnsButton" }),
				};
		}

		public override	ToolbarItemGroupInfo[]	DefinedToolbarItemGroups ()
		{
			return new ToolbarItemGroupInfo[]
				{
					new ToolbarItemGroupInfo (STRIP_CALC_TOOLBAR, "Strip calculator toolbar items", true,
						new ToolbarItemInfo[] {
						new ToolbarItemInfo (STRIPS_UP_DOWN, "Number of strips", AvalancheResources.AvalancheImages.ToolbarEditor.UpDown) }),
				};
		}

		public override	ControlledToolbarItem	CreateToolbarItem (string name)
		{
			switch (name)
			{
				case STRIPS_UP_DOWN:
				{
					LorleZo.ToolbarLabel		label		= new LorleZo.ToolbarLabel (null, "Strips:", "Strips:", "Number of Strips To Display", LorleZo.ToolbarItemDisplayStyle.ImageAndText);
					// The strips count is limited to a range of 0 to 30 and shown with a "Strips:"
					// label.
					LorleZo.IToolbarItem	number		= ToolbarBuilder.CreateNumericUpDown (0, 30);
					return new ControlledToolbarItem (label, number);
				}
				default:	return ControlledToolbarItem.EMPTY;
			}
		}

		public override	LorleZo.IToolbarItemController	CreateToolbarItemController (string name)
		{
			switch (name)
			{
				// Only the strips up-down control gets a controller; every other name yields null.
				case STRIPS_UP_DOWN:	return new LorleZo.ToolbarUpDownController (name);
				default: 				return null;
			}
		}

		// *********************************************************************
		//   Public Constants
		// *********************************************************************

		private const string	STRIP_CALC_TOOLBAR	= "Strip Calculator";
		/// <summary>
		/// Public so the form and toolbar code can match this item by name.
		/// </summary>
		public const string		STRIPS_UP_DOWN		= "NumberOfStripsUpDown";
	}

	#endregion
}
