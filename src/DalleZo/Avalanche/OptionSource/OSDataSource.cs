/*
 * Adapts an options record set to a grid control. The class installs itself as the grid's data
 * source, wraps each record in a row object kept in the grid row's ExtId, and hands measuring,
 * drawing, editing and tooltips to those row objects. Three constructors share the same wiring of
 * grid events, status, theme collection and column manager, and differ only in where theme,
 * columns and rows come from: defaults, a workspace stream, or import info. A theme must exist
 * before columns and records are built, because record sets are created with the theme's
 * OSOptions. The record set's StructureChanged event rebuilds every grid row, so context-menu
 * commands block its events while changing records, unblock once, and then submit an undo step.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.EasyBookmark;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.OptionSourceAnalyticsValueLinks;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Utility.CrashReporting;
using DalleZo.Windows.UsefulFunctions;

namespace DalleZo.Avalanche.OptionSource
{
	public class OSDataSource : IOSDataSource, IGridDataSource, IGridMixedSource, IGridRowSource, IGridCellSource, IGridContextMenuSource, IGridInPlaceEditSource, IGridFontSizeFitter, IGridRowHeaderCellSource, IDisposable
	{
		#region		Static

		public delegate void	AutoFitColumnsChangedHandler(OSDataSource source, bool newValue);
		public delegate void	AutoFitFontChangedHandler(OSDataSource source, bool newValue);
		public delegate void	ColumnSetChangedHandler(OSDataSource source, string columnSetName);
		public delegate void	ValuationDateChangedHandler(OSDataSource source, DalleZo.Utility.Date valuationDate);

		internal class	MultiChoiceSearchedFutureOption			: DalleZo.Utility.MultiChoiceListContentBase
									{
										public	MultiChoiceSearchedFutureOption(SearchedOption[] options, FormatDefinition formatDef)
											{
												myOriginalData = options;
												AddColumn("Symbol", HorizontalAlignment.Left);
												AddColumn("Strike Price", HorizontalAlignment.Right);
												AddColumn("P/C", HorizontalAlignment.Center);
												// Without a format definition the strike is rounded
												// to two decimals and printed with two places, so
												// 102.456 shows as "102.46".
												foreach(SearchedOption option in options)
													AddRow(new string[]{option.Symbol, formatDef != null ? formatDef.Format(option.StrikePrice) : Math.Round(option.StrikePrice, 2).ToString("f2"), option.IsCall ? "C" : "P"});
											}

										//	sort the options by strike price, not by the column at column index 1 (strike prices)

										public override int Compare(object x, object y)
											{
												// With no sorting column, or with SortOrder.None,
												// every pair is reported as equal, so items keep
												// their current relative order.
												if(Value.IsUndefined(mySortingColumn))
													return 0;

												if(mySortOrder == SortOrder.None)
													return 0;

												//	sort by strike price?

												if(mySortingColumn == 1)
												{
													// Column 1 holds formatted text, and comparing
													// "100.00" with "99.50" as text would put 100 first.
													// Each list item's Tag is used as an index into the
													// original option array so that strikes are compared
													// as numbers.
													SearchedOption optX	= ((SearchedOption[])myOriginalData)[(int)((ListViewItem)x).Tag];
													SearchedOption optY	= ((SearchedOption[])myOriginalData)[(int)((ListViewItem)y).Tag];

													int comp			= optX.StrikePrice.CompareTo(optY.StrikePrice);

													// Descending order comes from negating the ascending
													// result rather than swapping the operands.
													return (mySortOrder == SortOrder.Ascending) ? comp : -comp;
												}//	sort by strike

												// The symbol and P/C columns fall back to the base
												// class comparison of the displayed text.
												return base.Compare(x, y);
											}
									}

		/// <summary>
		/// Same chooser content and the same strike-aware sorting as
		/// MultiChoiceSearchedFutureOption, but built from option-chain items. The insert-by-MY and
		/// insert-by-underlying commands use it.
		/// </summary>
		internal class MultiChoiceIOptionChainItem : DalleZo.Utility.MultiChoiceListContentBase
		{
			public MultiChoiceIOptionChainItem (IOptionChainItem[] options, FormatDefinition formatDef)
			{
				myOriginalData = options;
				AddColumn("Symbol", HorizontalAlignment.Left);
				AddColumn("Strike Price", HorizontalAlignment.Right);
				AddColumn("P/C", HorizontalAlignment.Center);
				foreach (IOptionChainItem option in options)
					AddRow(new string[] {option.Symbol,
											formatDef != null ? formatDef.Format(option.StrikePrice) : Math.Round(option.StrikePrice, 2).ToString("f2"),
											option.IsCall ? "C" : "P"});
			}

			//	sort the options by strike price, not by the column at column index 1 (strike prices)

			public override int Compare(object x, object y)
			{
				if (Value.IsUndefined(mySortingColumn))
					return 0;

				if (mySortOrder == SortOrder.None)
					return 0;

				//	sort by strike price?

				if (mySortingColumn == 1)
				{
					IOptionChainItem optX = ((IOptionChainItem[]) myOriginalData) [(int) ((ListViewItem) x).Tag];
					IOptionChainItem optY = ((IOptionChainItem[]) myOriginalData) [(int) ((ListViewItem) y).Tag];

					int comp = optX.StrikePrice.CompareTo(optY.StrikePrice);

					return (mySortOrder == SortOrder.Ascending) ? comp : -comp;
				}//	sort by strike

				return base.Compare(x, y);
			}
		}

		/// <summary>
		/// Bookkeeping for a symbol lookup started by typing into an empty row: the instrument
		/// being resolved, the grid row it was typed into, the typed text, and the row object whose
		/// record is removed once the instrument type is known.
		/// </summary>
		private class InstrumentQueryData
			{
				public Instrument			Instrument;
				public int					RowIndex;
				public string				TargetSymbol;
				public IOSRow				RowObject;
			}

		/// <summary>
		/// Print stages in the order their pages are produced. Each value is the previous one plus
		/// one, and Finished means no pane is left to print.
		/// </summary>
		private enum	EPrintingProgress
							{
								PositionPage		= 0,
								SimulationGrid		= PositionPage + 1,
								SimulationChart		= SimulationGrid + 1,
								Finished			= SimulationChart + 1
							}

		#endregion	Static

		#region		Private Data

		/// <summary>
		/// Kit supplied at construction. deserializeColumns and importColumns also cast it to
		/// RecordFacet to list the fields that saved column names are matched against.
		/// </summary>
		private Kit							myKit;
		/// <summary>
		/// Proxy around the current record set. It stays null until a query, an import or a
		/// workspace supplies rows, and setRecordSet is the only place that creates or swaps it.
		/// </summary>
		private OSRecordSetProxy			myRecordSet;
		private GridControl					myGrid;
		private AddTabOptionsMenuItems		myToiDelegate					= null;
		private ViewSymbolMenuItems			myViewSymDelegate				= null;
		/// <summary>
		/// Private clone of the applied theme. The Theme setter disposes the previous clone after
		/// installing a new one.
		/// </summary>
		private ThemeRecord					myTheme							= null;
		private ThemeRecordCollection		myThemeCollection				= null;
		/// <summary>
		/// Shared column-set manager, obtained in initColumns and released in deinitColumns. It is
		/// null after Dispose, and CheckAndFireColumnSetChanged tests for that.
		/// </summary>
		private OSColumnCollectionManager	myColumnManager					= null;

		/// <summary>
		/// Cell kits built from myTheme. The Theme setter replaces them together with the theme and
		/// disposes the old collection.
		/// </summary>
		private ThemeKitCollection			myThemeKitCollection			= null;
		private SimulationControl			mySimulationPage				= null;

		/// <summary>
		/// Backing delegates for the custom add/remove event accessors further down; each is
		/// invoked only when non-null.
		/// </summary>
		private AutoFitColumnsChangedHandler	myAutoFitColumnsChanged		= null;
		private AutoFitFontChangedHandler		myAutoFitFontChanged		= null;
		private ColumnSetChangedHandler			myColumnSetChanged			= null;
		private ValuationDateChangedHandler		myValuationDateChanged		= null;

		/// <summary>
		/// Selects abbreviated or full captions for field columns. It is written to the Columns
		/// block and read back only when that node is present.
		/// </summary>
		private bool							myAbbreviatedColumnHeaders	= false;

		/// <summary>
		/// Pending instrument-type lookups keyed by instrument. ConvertToNonEmpty adds entries and
		/// the status callback removes them, both under myInstrumentQueriesLock.
		/// </summary>
		private Dictionary<Instrument, InstrumentQueryData>	myInstrumentQueries	= new Dictionary<Instrument, InstrumentQueryData>();
		private object			myInstrumentQueriesLock		= new object();

		//	Control Bar Flags

		private string			myPrvColumnSetName			= "";

		//	Context Menu Variables

		private	bool			isSortAscending				= true;

		//	GridToolTip

		private System.Windows.Forms.ToolTip	myGridToolTip					= new ToolTip();
		/// <summary>
		/// Last tooltip text that was set, so SetToolTip is called only when the text under the
		/// mouse actually changes.
		/// </summary>
		private string							myLastGridToolTipText			= "";

		//	temporarily used over the position info when building context menus

		private	SPositionInfo	cmenuPosInfo;

		//	Printing

		private bool			myInPrintPage					= false;
		/// <summary>
		/// Current print stage. BeginPrint sets it, PrintPage advances it, and EndPrint resets it
		/// to Finished.
		/// </summary>
		private EPrintingProgress myPrintingProgress			= EPrintingProgress.Finished;
		/// <summary>
		/// Panes selected for the current print job. Each flag is cleared when its pane finishes,
		/// and that is how getPrintingProgress finds the next stage.
		/// </summary>
		private bool			myPrintPositionPage				= true;
		private bool			myPrintSimulationGrid			= true;
		private bool			myPrintSimulationChart			= true;

		/// <summary>
		/// Aggregated status that OnCompositeStatusChanged watches for the end of the initial
		/// download.
		/// </summary>
		private	CompositeStatus myCompositeStatus				= null;
		/// <summary>
		/// Latches to true the first time the composite status holds no INIT entry, so the initial
		/// column auto-size runs only once.
		/// </summary>
		private	bool			myDownloadFinished				= false;

		//	Search parameter

		private string				mySrchQuery						= "";
		/// <summary>
		/// Default search parameters. They are used whenever a record set is built and travel
		/// together in OSControlParams.
		/// </summary>
		private int					myNStrikes						= 10;
		private bool				myShowAllStrikes				= false;
		private bool				myHideZeroQtyLines				= false;
		private OSOptionSelectionMode myOptSelMode					= OSOptionSelectionMode.OutOfTheMoney;
		/// <summary>
		/// Undefined until set. The property setter forwards every change to the record set and
		/// raises ValuationDateChanged.
		/// </summary>
		private DalleZo.Utility.Date		myUserValuationDate	= Value.UndefinedDate;

		/// <summary>
		/// Subscribers to RecordSetDataChangedProxy. They are called when position quantities
		/// change and again after every structure rebuild.
		/// </summary>
		private OSRecordSetEventHandler	myRecordSetDataChangedProxy	= null;

		#endregion	Private Data

		#region		Construction and Initialization

		//	Intrinsic Data Representation 

		public	OSDataSource(Kit kit, GridControl grid, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate)
			{
				// Kit and grid are required. All three constructors repeat this same wiring and
				// differ only after initColumns.
				Param.check(kit != null && grid != null);

				myKit									= kit;
				myGrid									= grid;
				setDefaultGridProperties();
				// From this point the grid calls back into this object to measure, draw and edit
				// rows.
				myGrid.DataSource						= this;

				// A double-click on a header sorts; mouse movement refreshes the cell tooltip.
				myGrid.MouseDown						+= new MouseEventHandler(gridMouseDownHandler);
				myGrid.MouseMove						+= new MouseEventHandler(gridMouseMoveHandler);

				// Structure changes re-check the column-set name. Drag and resize completion
				// submit undo steps, and a row-header click toggles the row's active flag.
				myGrid.GridStructureChangedEvent		+= new GridControl.GenericGridEventHandler(GridStructChangedHandler);
				myGrid.RowDndFinishedEvent				+= new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
				myGrid.ColumnDndFinishedEvent			+= new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
				myGrid.RowResizingFinishedEvent			+= new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
				myGrid.ColumnResizingFinishedEvent		+= new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
				myGrid.RowHeaderClickEvent				+= new GridControl.GenericGridPositionInfoEventHandler(GridRowHeaderClickHandler);

				myGrid.AllowDrop						= true;

				myToiDelegate							= toiDelegate;
				myViewSymDelegate						= viewSymDelegate;

				// Status, theme collection and column manager must be ready before Theme is
				// assigned and columns are created below.
				initCompositeStatus();
				initThemes();
				initColumns();

				//	Theme has to be created first.
				//	OSOptions created by Theme are required by columns and records.

				Theme									= myThemeCollection.DefaultTheme.Clone();

				//	Columns have to be created AFTER theme has been created

				CreateDefaultColumns();
				// Rows are sized only after the theme has applied its fonts to the grid.
				myGrid.AutoSizeAllRows();

				// These are static events, so Dispose must remove the handlers; otherwise the
				// static publishers keep a reference to this instance.
				TimeDisplay.TimeDisplayChanged			+= new TimeDisplayChanged(OnTimeDisplayChanged);
				FormatDefinition.Changed				+= new FormatDefinitionChanged(OnFormatDefinitionChanged);
			}

		//	Workspace Import

		public	OSDataSource(Kit kit, GridControl grid, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, IFormatter formatter, Stream stream)
			{
				Param.check(kit != null && grid != null);

				myKit									= kit;
				myGrid									= grid;
				setDefaultGridProperties();
				myGrid.DataSource						= this;

				myGrid.MouseDown						+= new MouseEventHandler(gridMouseDownHandler);
				myGrid.MouseMove						+= new MouseEventHandler(gridMouseMoveHandler);

				myGrid.GridStructureChangedEvent		+= new GridControl.GenericGridEventHandler(GridStructChangedHandler);
				myGrid.RowDndFinishedEvent				+= new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
				myGrid.ColumnDndFinishedEvent			+= new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
				myGrid.RowResizingFinishedEvent			+= new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
				myGrid.ColumnResizingFinishedEvent		+= new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
				myGrid.RowHeaderClickEvent				+= new GridControl.GenericGridPositionInfoEventHandler(GridRowHeaderClickHandler);

				myGrid.AllowDrop						= true;

				myToiDelegate							= toiDelegate;
				myViewSymDelegate						= viewSymDelegate;

				// No default theme is assigned here. deserializeTheme assigns one before
				// deserializeColumns and deserializeRows run, which keeps the theme-first rule.
				initCompositeStatus();
				initThemes();
				initColumns();

				//	theme, columns and rows come from the workspace

				Deserialize(formatter, stream);

				TimeDisplay.TimeDisplayChanged			+= new TimeDisplayChanged(OnTimeDisplayChanged);
				FormatDefinition.Changed				+= new FormatDefinitionChanged(OnFormatDefinitionChanged);
			}

		//	Command Import

		public	OSDataSource(Kit kit, GridControl grid, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, OSImportInfo importInfo)
			{
				Param.check(kit != null && grid != null);

				myKit									= kit;
				myGrid									= grid;
				setDefaultGridProperties();
				myGrid.DataSource						= this;

				myGrid.MouseDown						+= new MouseEventHandler(gridMouseDownHandler);
				myGrid.MouseMove						+= new MouseEventHandler(gridMouseMoveHandler);

				myGrid.GridStructureChangedEvent		+= new GridControl.GenericGridEventHandler(GridStructChangedHandler);
				myGrid.RowDndFinishedEvent				+= new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
				myGrid.ColumnDndFinishedEvent			+= new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
				myGrid.RowResizingFinishedEvent			+= new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
				myGrid.ColumnResizingFinishedEvent		+= new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
				myGrid.RowHeaderClickEvent				+= new GridControl.GenericGridPositionInfoEventHandler(GridRowHeaderClickHandler);

				myGrid.AllowDrop						= true;

				myToiDelegate							= toiDelegate;
				myViewSymDelegate						= viewSymDelegate;

				initCompositeStatus();
				initThemes();
				initColumns();

				//	Theme has to be created before the imported columns and records

				Theme									= myThemeCollection.DefaultTheme.Clone();

				// Columns are imported first and then the record set is built from the same import
				// info.
				Import(importInfo);
				myGrid.AutoSizeAllRows();

				TimeDisplay.TimeDisplayChanged			+= new TimeDisplayChanged(OnTimeDisplayChanged);
				FormatDefinition.Changed				+= new FormatDefinitionChanged(OnFormatDefinitionChanged);
			}

		//	return null if this data source is from a command import.

		public	OSControl	ParentOSControl
			{
				// Null when the grid's parent is not an OSControl. SubmitUndo, printing, export
				// and several commands dereference it, so they need the grid hosted in an
				// OSControl.
				get {return myGrid.Parent as OSControl;}
			}

		//	command import

		private void Import(OSImportInfo importInfo)
			{
				// Structure updates are suspended so that replacing columns and rows triggers a
				// single relayout.
				myGrid.SuspendGridStructure();

				importColumns(importInfo);
				importRows(importInfo);

				myGrid.AutoSizeAllColumns();

				myGrid.ResumeGridStructure();
			}

		//	Workspace Import

		private void Deserialize(IFormatter formatter, Stream stream)
			{
				myGrid.SuspendGridStructure();

				// Blocks are read back positionally in the order Serialize writes them: options,
				// theme, columns, rows, grid options, selection, control parameters. The theme
				// comes before the rows because the record set is built with the theme's
				// OSOptions.
				HierarchicalAdapter reader = new HierarchicalAdapter(formatter, stream);
				reader.BeginRead();

				reader.Formatter.BeginReadBlock();
				deserializeOptions(formatter, stream);
				reader.Formatter.EndReadBlock();

				reader.Formatter.BeginReadBlock();
				deserializeTheme(formatter, stream);
				reader.Formatter.EndReadBlock();

				reader.Formatter.BeginReadBlock();
				deserializeColumns(formatter, stream);
				reader.Formatter.EndReadBlock();

				reader.Formatter.BeginReadBlock();
				deserializeRows(formatter, stream);
				reader.Formatter.EndReadBlock();

				reader.Formatter.BeginReadBlock();
				deserializeGridOptions(formatter, stream);
				reader.Formatter.EndReadBlock();

				reader.Formatter.BeginReadBlock();
				deserializeSelection(formatter, stream);
				reader.Formatter.EndReadBlock();

				// The control-parameter block is last and wrapped in a try, so any exception while
				// reading or applying it is ignored and the parts already loaded stay in place.
				try
				{
					reader.Formatter.BeginReadBlock();
					deserializeControlParameters(formatter, stream);
					reader.Formatter.EndReadBlock();
				}
				catch(Exception)
				{
				}

				reader.EndRead();

				myGrid.ResumeGridStructure();
			}

		//	Workspace Export

		public		void	Serialize(IFormatter formatter, Stream stream)
			{
				// Each part is written inside its own named block. Deserialize reads them by
				// position, not by name, so the order here and there must stay identical.
				HierarchicalAdapter writer = new HierarchicalAdapter(formatter, stream);
				writer.BeginWrite();

				writer.Formatter.BeginWriteBlock("Options");
					serializeOptions(formatter, stream);
				writer.Formatter.EndWriteBlock();

				writer.Formatter.BeginWriteBlock("Theme");
					serializeTheme(formatter, stream);
				writer.Formatter.EndWriteBlock();

				writer.Formatter.BeginWriteBlock("Columns");
					serializeColumns(formatter, stream);
				writer.Formatter.EndWriteBlock();

				writer.Formatter.BeginWriteBlock("Rows");
					serializeRows(formatter, stream);
				writer.Formatter.EndWriteBlock();

				writer.Formatter.BeginWriteBlock("GridOptions");
					serializeGridOptions(formatter, stream);
				writer.Formatter.EndWriteBlock();

				writer.Formatter.BeginWriteBlock("Selection");
					serializeSelection(formatter, stream);
				writer.Formatter.EndWriteBlock();

				writer.Formatter.BeginWriteBlock("ControlParams");
					serializeControlParameters(formatter, stream);
				writer.Formatter.EndWriteBlock();

				writer.EndWrite();
			}

		private		void	serializeOptions(IFormatter formatter, Stream stream)
			{
			}

		private		void	deserializeOptions(IFormatter formatter, Stream stream)
			{
			}

		private		void	serializeTheme(IFormatter formatter, Stream stream)
			{
				HierarchicalAdapter writer = new HierarchicalAdapter(formatter, stream);

				writer.BeginWrite();

				// A theme with an empty name is not in the shared collection, so its full content
				// is saved under a marker name. A named theme is saved by name only and looked up
				// again on load.
				bool				isPrivateTheme		= myTheme.Name.Length == 0;
				string				themeName			= isPrivateTheme ? "***PRIVATE THEME***" : myTheme.Name;
				writer.Formatter.Serialize(themeName, "Name");

					if(isPrivateTheme)
					{
						writer.Formatter.BeginWriteBlock("Content");
						myTheme.Save(writer.Formatter, writer.WriteStream);
						writer.Formatter.EndWriteBlock();
					}

				writer.EndWrite();
			}

		private		void	deserializeTheme(IFormatter formatter, Stream stream)
			{
				HierarchicalAdapter reader = new HierarchicalAdapter(formatter, stream);

				reader.BeginRead();

				// The name is read first. The marker selects the embedded content, a known name
				// clones the shared theme, and an unknown name falls back to a clone of the
				// default theme.
				string				themeName			= (string) reader.Formatter.Deserialize();

				bool				privateTheme		= (themeName == "***PRIVATE THEME***");
				ThemeRecord			theme;

				if(privateTheme)
				{
					theme							= new ThemeRecord();
					reader.Formatter.BeginReadBlock();
					theme.Load(reader.Formatter, reader.ReadStream);
					reader.Formatter.EndReadBlock();
				}
				else
				if(myThemeCollection.Contains(themeName))
				{
					theme							= myThemeCollection[themeName].Clone();
				}
				else
				{
					theme							= myThemeCollection.DefaultTheme.Clone();
				}

				//	apply theme to grid

				Theme								= theme;

				reader.EndRead();
			}

		/// <summary>
		/// Resolves a saved column name first among the predefined OS fields, then among the kit's
		/// record fields by exact Name. Returns null when neither matches.
		/// </summary>
		private RecordField getRecordFieldFromName(string name)
			{
				// check predefined field

				RecordField	ff	= OSFields.GetRecordFieldByName(name);

				if(ff != null)
					return ff;

				// check by column name

				RecordField[]	flds	= (myKit as RecordFacet).GetFields();

				foreach(RecordField fld in flds)
				{
					if(fld.Name == name)
						return fld;
				}

				//	not found

				return null;
			}

		/// <summary>
		/// Never returns null. An unknown name yields a new string-typed field whose name and
		/// caption are both that name, so every saved or imported column name produces a column.
		/// </summary>
		private RecordField getOrCreateRecordFieldFromName(string name)
			{
				// find

				RecordField	fld	= getRecordFieldFromName(name);

				if(fld != null)
					return fld;

				// create

				return new RecordField(name, name, typeof(string));
			}

		private		void	serializeColumns(IFormatter formatter, Stream stream)
			{
				HierarchicalAdapter writer = new HierarchicalAdapter(formatter, stream);

				writer.BeginWrite();

				// Names and widths go into parallel arrays indexed by column position. A column
				// without an ExtId is saved with an empty name.
				int				colCount	= myGrid.Columns.Count;
				string[]		colNames	= new string[colCount];
				int[]			colWidths	= new int[colCount];

				for(int i = 0; i < colCount; i++)
				{
					object				extCol		= myGrid.Columns[i].ExtId;
					colWidths[i]					= myGrid.Columns[i].Width;

					if(extCol == null)
					{
						colNames[i]					= "";
					}
					else
					{
						SOSColumn			col			= (SOSColumn) extCol;
						colNames[i]					= col.fld.Name;
					}
				}

				writer.Formatter.Serialize(colNames, "Names");
				writer.Formatter.Serialize(colWidths, "Widths");

				//	abbreviated column headings

				writer.Formatter.Serialize(myAbbreviatedColumnHeaders, "AbbreviatedColumnHeaders");

				writer.EndWrite();
			}

		private		void	deserializeColumns(IFormatter formatter, Stream stream)
			{
				HierarchicalAdapter reader = new HierarchicalAdapter(formatter, stream);

				reader.BeginRead();

				// Names and widths are read positionally. The abbreviated-header flag is read only
				// when it is the next node, so a block written without it still loads.
				string[]	colNames	= (string[]) reader.Formatter.Deserialize();
				int[]		colWidths	= (int[]) reader.Formatter.Deserialize();

				//	abbreviated column headings (if exists)

				if(reader.Formatter.PeekNodeName() == "AbbreviatedColumnHeaders")
					myAbbreviatedColumnHeaders		= (bool) reader.Formatter.Deserialize();

				int colCount						= colNames.Length;

				reader.EndRead();

				// An empty saved column list leaves the current columns untouched instead of
				// clearing the grid.
				if(colCount == 0)
					return;

				RecordField[]	flds					= new RecordField[colCount];

				for(int ci = 0; ci < colCount; ci++)
					flds[ci]							= getOrCreateRecordFieldFromName(colNames[ci]);

				GridColumnHeader[] grchs				= GetColumnsFromFields(flds);

				// Widths are matched to headers by position, so the saved name and width arrays
				// must have the same length.
				for(int ci = 0; ci < grchs.Length; ci++)
					grchs[ci].Width						= colWidths[ci];

				myGrid.SuspendGridStructure();

				myGrid.DeleteAllColumns();
				myGrid.AppendColumns(grchs);

				myGrid.ResumeGridStructure();
			}

		/// <summary>
		/// Same field lookup as deserializeColumns, but the import carries no widths, so every
		/// imported column starts 50 wide.
		/// </summary>
		private		void	importColumns(OSImportInfo importInfo)
			{
				string[]	colNames	= importInfo.Columns;
				int colCount			= colNames.Length;

				if(colCount == 0)
					return;

				RecordField[]	flds					= new RecordField[colCount];

				for(int ci = 0; ci < colCount; ci++)
					flds[ci]							= getOrCreateRecordFieldFromName(colNames[ci]);

				GridColumnHeader[] grchs				= GetColumnsFromFields(flds);

				for(int ci = 0; ci < grchs.Length; ci++)
					grchs[ci].Width						= 50;


				myGrid.SuspendGridStructure();

				myGrid.DeleteAllColumns();
				myGrid.AppendColumns(grchs);

				myGrid.ResumeGridStructure();
			}

		private		void	serializeRows(IFormatter formatter, Stream stream)
			{
				// When there is no inner record set, an empty RecordSet bag is written;
				// deserializeRows turns that back into no record set.
				NamedValues		recordSet	= myRecordSet != null && myRecordSet.InnerRecordSet != null
													? myRecordSet.GetValues("RecordSet")
													: new NamedValues("RecordSet");

				formatter.Serialize(stream, recordSet);
			}

		private		void	deserializeRows(IFormatter formatter, Stream stream)
			{
				NamedValues		recordSet	= (NamedValues) formatter.Deserialize(stream);

				// An empty bag gives null, and setRecordSet(null) disposes any current set,
				// deletes all rows and hides the grid.
				OSRecordSet		rs			= recordSet.Count > 0 ? new OSRecordSet(myKit, Theme.OSOptions, recordSet, OSAValueLinkSource.Instance) : null;

				setRecordSet(rs);
			}

		private void	importRows(OSImportInfo importInfo)
			{
				InitializeRecordSet(importInfo);
			}

		private		void	serializeGridOptions(IFormatter formatter, Stream stream)
			{
				NamedValues	namedValues		= new NamedValues("GridOptions");

				// Grid options are stored under fixed keys; the loader casts HideScrollbars,
				// AutoFitColumns and AutoFitFont back to bool by the same keys.
				namedValues["RowHeaderStyle"]	= myGrid.RowHeaderStyle;
				namedValues["HideScrollbars"]	= myGrid.HideScrollbars;
				namedValues["AutoFitColumns"]	= AutoFitColumns;
				namedValues["AutoFitFont"]		= AutoFitFont;

				formatter.Serialize(stream, namedValues);
			}

		private		void	deserializeGridOptions(IFormatter formatter, Stream stream)
			{
				NamedValues	namedValues		= (NamedValues) formatter.Deserialize(stream);

				myGrid.RowHeaderStyle			= GridControl.ERowHeaderStyle.Cell;
				myGrid.HideScrollbars			= (bool) namedValues["HideScrollbars"];
				// Assigning through the properties rather than the grid raises the change events
				// and submits an undo step whenever the loaded value differs from the current one.
				AutoFitColumns					= (bool) namedValues["AutoFitColumns"];
				AutoFitFont						= (bool) namedValues["AutoFitFont"];
			}

		private		void	serializeSelection(IFormatter formatter, Stream stream)
			{
				// Selection is written before scroll position, and deserializeSelection reads them
				// in that same order.
				myGrid.SaveSelection(formatter, stream);
				myGrid.SaveScrollPosition(formatter, stream);
			}

		private		void	deserializeSelection(IFormatter formatter, Stream stream)
			{
				myGrid.LoadSelection(formatter, stream);
				myGrid.LoadScrollPosition(formatter, stream);
			}

		private void serializeControlParameters(IFormatter formatter, Stream stream)
			{
				NamedValues namedValues = new NamedValues("ControlParameters");

				// Search query, strike options, column-set name and valuation date travel together
				// as one OSControlParams object.
				namedValues["OSControlParams"] = GetControlParams();

				formatter.Serialize(stream, namedValues);
			}

		private void deserializeControlParameters(IFormatter formatter, Stream stream)
			{
				NamedValues namedValues		= (NamedValues) formatter.Deserialize(stream);

				OSControlParams osctrlPrms	= (OSControlParams) namedValues["OSControlParams"];

				// applyToRecordSet is false because the Rows block has already recreated the
				// record set. Only the stored fields, the column set and the valuation date are
				// updated here.
				ApplyControlParams(osctrlPrms, false);
			}

		//	Disposer

		public		void	Dispose()
			{
				// Handlers are removed from the static publishers and this object is dropped from
				// the object-id map before rows are torn down.
				TimeDisplay.TimeDisplayChanged			-= new TimeDisplayChanged(OnTimeDisplayChanged);
				FormatDefinition.Changed				-= new FormatDefinitionChanged(OnFormatDefinitionChanged);
				SimpleObjectIdMap.Instance.RemoveObject(this);

				myGrid.SuspendGridStructure();

				// Row objects are disposed while the grid still holds them, before the record set
				// itself is disposed.
				for(int i = 0; i < myGrid.Rows.Count; i++)
				{
					IOSRow rowObject					= getRowObject(i);
					rowObject.Dispose();
				}

				if(myRecordSet != null)
					myRecordSet.Dispose();

				if(myGrid != null)
				{
					myGrid.MouseDown					-= new MouseEventHandler(gridMouseDownHandler);
					myGrid.MouseMove					-= new MouseEventHandler(gridMouseMoveHandler);
					myGrid.GridStructureChangedEvent	-= new GridControl.GenericGridEventHandler(GridStructChangedHandler);
					myGrid.RowDndFinishedEvent			-= new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
					myGrid.ColumnDndFinishedEvent		-= new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
					myGrid.RowResizingFinishedEvent		-= new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
					myGrid.ColumnResizingFinishedEvent	-= new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
					myGrid.RowHeaderClickEvent			-= new GridControl.GenericGridPositionInfoEventHandler(GridRowHeaderClickHandler);
				}

				// After this, members that dereference myGrid cannot run; only
				// IsInPlaceEditorActive and CloseInPlaceEditor check for null.
				myGrid									= null;

				// deinitThemes releases the shared theme collection and disposes the current theme
				// clone and its kit collection.
				deinitCompositeStatus();
				deinitThemes();
				deinitColumns();
			}

		#endregion	Construction and Initialization

		#region		Theme and Column Management

		/// <summary>
		/// Undo steps are recorded by the parent OSControl, so every caller needs the grid hosted
		/// in one.
		/// </summary>
		private void SubmitUndo(string actionName)
			{
				ParentOSControl.SubmitUndo(actionName);
			}

		/// <summary>
		/// Time display and number formats are global settings that are not cached per cell, so a
		/// change forces a full repaint to re-render every value.
		/// </summary>
		private void OnTimeDisplayChanged()
			{
				myGrid.InvalidateAll();
			}

		private void OnFormatDefinitionChanged()
			{
				myGrid.InvalidateAll();
			}

		//	Grid stuff

		private	void	setDefaultGridProperties()
			{
				//	Control Properties

				myGrid.EnableColumnResizing			= true;
				// Users cannot resize rows because rows are auto-sized from content. The first
				// column stays fixed while scrolling, and several rows or columns can be selected.
				myGrid.EnableRowResizing			= false;
				myGrid.HeaderHeight					= 0;
				myGrid.NonScrollableColumnCount		= 1;
				myGrid.Name							= "gridControl";
				myGrid.TabIndex						= 1;
				myGrid.Text							= "gridControl";
				myGrid.RowHeaderStyle				= GridControl.ERowHeaderStyle.Cell;
				myGrid.AutoFitColumns				= true;
				myGrid.MultiSelect					= true;

				myGrid.SelectColumnHeaderOnMouseOver= true;
				// GDI drawing, GDI double buffering and paint throttling are all turned off for
				// this grid.
				myGrid.UseGdi						= false;
				myGrid.UseGdiDoubleBuffer			= false;
				myGrid.PaintThrottlePeriodMs		= 0;

				//	Keyboard Shortcuts

				myGrid.InitKeyboardMapper("OptionSource");
			}

		/// <summary>
		/// Copies the theme's header, default and alternate cell kits, alternation count and
		/// grid-line colours and widths onto the grid inside one suspend/resume pair.
		/// </summary>
		private	void	applyThemeToGrid()
			{
				myGrid.SuspendGridStructure();

				//	Cell Kits and Sizes

				myGrid.HeaderCellKit				= myTheme.CreateCellKitPair(ECellType.Header);
				myGrid.DefaultCellKit				= myTheme.CreateCellKitPair(ECellType.Default);
				myGrid.AltCellKit					= myTheme.CreateCellKitPair(ECellType.Alternate);
				myGrid.AltCount						= myTheme.AltCount;

				//	Grid Lines

				myGrid.HGridLinesColor				= myTheme.GridLines.Horizontal.Color;
				myGrid.HGridLinesWidth				= myTheme.GridLines.Horizontal.Width;
				myGrid.VGridLinesColor				= myTheme.GridLines.Vertical.Color;
				myGrid.VGridLinesWidth				= myTheme.GridLines.Vertical.Width;

				// no trailing white space removal.
				myGrid.TrailingEmptyRowsCount = 0;
				myGrid.RemoveExtraTrailingRows = true;
				myGrid.ResumeGridStructure();
			}

		/// <summary>
		/// Keeps user widths across a column-set change by matching header text. A new column whose
		/// caption existed before gets the old width; any other keeps the 100 set by
		/// GetColumnsFromCollection.
		/// </summary>
		private	void ApplyWidths(GridColumnHeader[] colHdrs, OSColumnWidths colWidths)
			{
				foreach(GridColumnHeader colHdr in colHdrs)
				{
					if(colWidths.Contains(colHdr.Text))
						colHdr.Width				= colWidths[colHdr.Text];
				}
			}

		//-------------------------------
		// Column Management
		//-------------------------------

		private static EHorAlign GetHorizontalAlignment(RecordField fld)
			{
				// A null field, meaning an empty column, is centred. Position and update-mode
				// fields stretch, the USD money fields align right, and every other field uses the
				// instrument source's rule.
				if(fld == null)
					return EHorAlign.Middle;

				if(fld == OSFields.PC)
					return EHorAlign.Stretch;

				if(fld == OSFields.U)
					return EHorAlign.Stretch;

				if(fld == OSFields.USD_Price)
					return EHorAlign.Right;

				if(fld == OSFields.USD_Value)
					return EHorAlign.Right;

				if(fld == OSFields.USD_SinglePL)
					return EHorAlign.Right;

				if(fld == OSFields.USD_TotalPL)
					return EHorAlign.Right;

				if(fld == OSFields.USD_Theta)
					return EHorAlign.Right;

				if(fld == OSFields.USD_Vega)
					return EHorAlign.Right;

				return InstrumentSource.GetHorizontalAlignment(fld);
			}

		//*********************************************
		//	Column Set
		//*********************************************

		private	GridColumnHeader[]	GetColumnsFromCollection(OSColumnCollection cols)
			{
				// Columns that are not record fields get a null ExtId, which the rest of the class
				// treats as an empty column. Every column starts 100 wide until auto-size or
				// ApplyWidths changes it.
				GridColumnHeader[] colHeaders	= new GridColumnHeader[cols.Count];

				for(int i = 0; i < cols.Count; i++)
				{
					colHeaders[i]					= new GridColumnHeader();
					colHeaders[i].ExtId				= cols[i].IsRecordField() ? cols[i] : null;
					colHeaders[i].Text				= cols[i].GetCaption(AbbreviatedColumnHeaders);
					colHeaders[i].HAlign			= GetHorizontalAlignment(cols[i].fld);
					colHeaders[i].Width				= 100;
				}

				return colHeaders;
			}

		private GridColumnHeader[] GetDefaultColumns()
			{
				return GetColumnsFromCollection(myColumnManager.DefaultColumns);
			}

		private	GridColumnHeader[]	GetColumnsFromCollectionName(string colName)
			{
				// The name must exist in the column manager; the parameter check enforces this
				// before indexing.
				Param.Check(myColumnManager.Contains(colName));
				return GetColumnsFromCollection(myColumnManager[colName]);
			}

		private	void	CreateColumnsFromCollection(OSColumnCollection cols)
			{
				GridColumnHeader[] colHeaders		= GetColumnsFromCollection(cols);

				// With auto-fit on, widths come from content; otherwise widths are carried over by
				// caption from the current columns. Either way the change is recorded as one undo
				// step.
				if(myGrid.AutoFitColumns)
				{
					myGrid.SuspendGridStructure();
					myGrid.DeleteAllColumns();
					myGrid.AppendColumns(colHeaders);
					myGrid.AutoSizeAllColumns();
					myGrid.ResumeGridStructure();
				}
				else
				{
					OSColumnWidths colWidths		= getCurColumnWidths();
					ApplyWidths(colHeaders, colWidths);

					myGrid.SuspendGridStructure();
					myGrid.DeleteAllColumns();
					myGrid.AppendColumns(colHeaders);
					myGrid.ResumeGridStructure();
				}

				SubmitUndo("change columns");
			}

		private	void	CreateDefaultColumns()
			{
				CreateColumnsFromCollection(myColumnManager.DefaultColumns);
			}

		private	void	CreateColumnsFromCollectionName(string colName)
			{
				CreateColumnsFromCollection(myColumnManager[colName]);
			}

		/// <summary>
		/// Builds one header per field, wrapping each non-null field in an SOSColumn. A null field
		/// gives an empty column with blank text, and captions follow AbbreviatedColumnHeaders.
		/// </summary>
		public GridColumnHeader[] GetColumnsFromFields(RecordField[] flds)
			{
				GridColumnHeader[] colHeaders	= new GridColumnHeader[flds.Length];

				for(int i = 0; i < flds.Length; i++)
				{
					colHeaders[i]					= new GridColumnHeader();

					if(flds[i] == null)
						colHeaders[i].ExtId			= null;
					else
						colHeaders[i].ExtId			= new SOSColumn(flds[i]);

					colHeaders[i].HAlign			= GetHorizontalAlignment(flds[i]);

					if(flds[i] == null)
						colHeaders[i].Text			= "";
					else
						colHeaders[i].Text			= AbbreviatedColumnHeaders ? flds[i].AbbreviatedCaption : flds[i].Caption;
					
					colHeaders[i].Width				= 100;
				}

				return colHeaders;
			}

		private OSColumnCollection getCurColumnCollection()
			{
				return getCurColumnCollection(false);
			}

		/// <summary>
		/// Snapshot of the grid's current columns in order. Empty columns become an SOSColumn with
		/// an empty name so positions still line up. With setName, the manager supplies the name of
		/// a stored set with matching content, which is how the current set is recognised.
		/// </summary>
		private OSColumnCollection getCurColumnCollection(bool setName)
			{
				OSColumnCollection	cols			= new OSColumnCollection();

				for(int i = 0; i < myGrid.Columns.Count; i++)
				{
					object extCol					= myGrid.Columns[i].ExtId;

					if(extCol == null)
					{
						cols.Add(new SOSColumn(""));
					}
					else
					{
						cols.Add((SOSColumn) extCol);
					}
				}

				if(setName)
					cols.Name						= myColumnManager.GetMatchingColumnSetName(cols);

				return cols;
			}

		/// <summary>
		/// Widths are keyed by header text, the same key ApplyWidths later looks up.
		/// </summary>
		private OSColumnWidths getCurColumnWidths()
			{
				OSColumnWidths colWidths			= new OSColumnWidths();

				for(int i = 0; i < myGrid.Columns.Count; i++)
				{
					int width						= myGrid.Columns[i].Width;
					string text						= myGrid.Columns[i].Text;
					colWidths[text]					= width;
				}

				return colWidths;
			}

		/// <summary>
		/// Opens the column dialog on the current set. Returns false when the dialog is cancelled,
		/// and true after the chosen columns have replaced the old ones.
		/// </summary>
		public bool ChooseColumns()
			{
				OSColumnCollection		sourceCols		= getCurColumnCollection(true);
				OSColumnCollection		destCols;

				if(!OSColumnDialog.Choose(sourceCols, out destCols))
					return false;

				CreateColumnsFromCollection(destCols);

				return true;
			}

		//	ROW MANAGEMENT HELPER

		//	index checking

		private	void	checkRow(int rowIndex)
			{
				// Out-of-range indices fail the parameter check instead of reaching the grid's row
				// list.
				Param.check(rowIndex >= 0 && rowIndex < myGrid.Rows.Count);
			}

		//	RowObject access

		private	IOSRow getRowObject(object extRowId)
			{
				// A row's ExtId is either null, for a grid row with no record, or the IOSRow
				// attached by linkRowObject.
				return extRowId == null ? null : (IOSRow) extRowId;
			}

		private IOSRow getRowObject(int rowIndex)
			{
				checkRow(rowIndex);
				return getRowObject(myGrid.Rows[rowIndex].ExtId);
			}

		private bool  isEmptyRow(int rowIndex)
			{
				checkRow(rowIndex);
				return myGrid.Rows[rowIndex].ExtId == null;
			}

		//	Symbol of a row object or a row

		private	string	getSymbol(object extRowId)
			{
				string	symbol					= getRowObject(extRowId).Symbol;

				if(symbol == null)
					return "";

				return symbol;

			}

		private	string	getSymbol(int rowIndex)
			{
				IOSRow rowObject					= getRowObject(rowIndex);

				if(rowObject == null)
					return "";

				return rowObject.Symbol;
			}

		/// <summary>
		/// Rows without a row object are neither editable nor updatable. Otherwise the row object
		/// decides per column, and a column without an ExtId is passed as default(SOSColumn).
		/// </summary>
		private SOSRowEditInfo getEditInfo(object extRowId, object extColId)
			{
				SOSRowEditInfo	erInfo;
				IOSRow			rowObject			= getRowObject(extRowId);

				if(rowObject == null)
				{
					erInfo.isEditable				= false;
					erInfo.isUpdatable				= false;
					erInfo.editActionTitle			= "";
					erInfo.initEditCtx				= "";
					erInfo.editFont					= null;
				}
				else
				{
					SOSColumn		editCol		= extColId == null ? default(SOSColumn) : (SOSColumn) extColId;
					erInfo						= rowObject.GetEditInfo(editCol);
				}

				return erInfo;
			}

		//	dropping a row

		private void dropRowObject(int rowIndex)
			{
				//	checking

				checkRow(rowIndex);

				//	object and reference

				IOSRow rowObject					= getRowObject(rowIndex);

				//	nothing...
			}

		//	link a row object

		private void linkRowObject(IOSRow rowObject, int rowIndex)
			{
				//	checking

				checkRow(rowIndex);

				//	connection

				myGrid.Rows[rowIndex].ExtId			= rowObject;
				// The row object gets a proxy bound to this grid and row index, and the row is
				// then sized to its content.
				rowObject.GUIProxy					= new GridControlRow(myGrid, rowIndex);
				myGrid.AutoSizeRow(rowIndex);
			}

		//	row deletion

		private	void	deleteRow(int rowIndex)
			{
				//	checking

				checkRow(rowIndex);

				//	drop row

				dropRowObject(rowIndex);

				//	grid delete (dangling pointers are seriously dangerous)

				if(myGrid.IsRowValid(rowIndex))
					myGrid.DeleteRow(rowIndex);
			}

		//	deleting rows

		private void deleteRows(int startRowIndex, int rowCount)
			{
				// Deletes from the bottom up so the indices of rows still to be deleted do not
				// shift. For example, start 2 and count 3 deletes rows 4, 3 and 2 in that order.
				for(int rowIndex = startRowIndex + rowCount - 1; rowIndex >= startRowIndex; rowIndex--)
					deleteRow(rowIndex);
			}

		private	void	clearRow(int rowIndex)
			{
				//	checking

				checkRow(rowIndex);

				//	drop row

				dropRowObject(rowIndex);
	 
				//	grid clear

				if(myGrid.IsRowValid(rowIndex))
					myGrid.ClearRow(rowIndex);

				if(myGrid.IsRowValid(rowIndex))
					myGrid.AutoSizeRow(rowIndex);
			}

		//	appending a row

		private void appendRow(IOSRow rowObject)
			{
				//	insertion stuff

				insertRow(rowObject, appendRowIndex());
			}

		//	inserting a row

		private void insertRow(IOSRow rowObject, int rowIndex)
			{
				//	suspend update

				myGrid.SuspendGridStructure();

				//	insert

				myGrid.InsertEmptyRowAt(rowIndex);

				//	overwrite (unless this is an empty row)

				if(rowObject != null)
					linkRowObject(rowObject, rowIndex);
				
				//	resume update

				myGrid.ResumeGridStructure();
			}

		//	overwriting a row

		private void overwriteRow(IOSRow rowObject, int rowIndex)
			{
				//	checking

				checkRow(rowIndex);
				
				//	clear

				clearRow(rowIndex);

				//	overwrite (unless this is an empty row)

				if(rowObject != null)
					linkRowObject(rowObject, rowIndex);
			}

		//	Find out the last used row.

		private int	lastUsedRowIndex()
			{
				// search downwards for a row for which there is a row object

				int rowIndex						= myGrid.Rows.Count - 1;
				// Scans upward from the last row. Returns -1 when no row has a row object, and
				// appendRowIndex turns that into 0.
				for(; rowIndex >= 0; rowIndex--)
					if((object) myGrid.Rows[rowIndex].ExtId != null)
						break;

				//	non-negative value: index of the last used row

				//	negative value: all rows have a null row object

				return rowIndex;
			}

		/// <summary>
		/// One past the last row with a row object, so appended rows go after the last used row
		/// rather than after trailing empty rows.
		/// </summary>
		private int appendRowIndex()
			{
				return lastUsedRowIndex() + 1;
			}

		//	Store Options

		internal	string	saveOptionsToString()
			{
				// Each save/restore pair below runs one serialize routine through an XML
				// formatter, so a single part can be stored as a string. Restores that touch the
				// grid are wrapped in suspend/resume.
				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginWrite();
				serializeOptions(formatter, formatter.WriteStream);
				formatter.EndWrite();
				return formatter.ContentAsXml;
			}

		internal	void	restoreOptionsFromString(string s)
			{
				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginRead(s);
				deserializeOptions(formatter, formatter.ReadStream);
				formatter.EndRead();
			}

		//	Store Rows

		internal	string	saveRowsToString()
			{
				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginWrite();
				serializeRows(formatter, formatter.WriteStream);
				formatter.EndWrite();
				return formatter.ContentAsXml;
			}

		internal	void	restoreRowsFromString(string s)
			{
				myGrid.SuspendGridStructure();

				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginRead(s);
				deserializeRows(formatter, formatter.ReadStream);
				formatter.EndRead();

				myGrid.ResumeGridStructure();
			}

		//	Store Columns

		internal	string	saveColumnsToString()
			{
				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginWrite();
				serializeColumns(formatter, formatter.WriteStream);
				formatter.EndWrite();
				return formatter.ContentAsXml;
			}

		internal	void	restoreColumnsFromString(string s)
			{
				myGrid.SuspendGridStructure();

				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginRead(s);
				deserializeColumns(formatter, formatter.ReadStream);
				formatter.EndRead();
				myGrid.ResumeGridStructure();
			}

		//	Store Theme

		internal	string	saveThemeToString()
			{
				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginWrite();
				serializeTheme(formatter, formatter.WriteStream);
				formatter.EndWrite();
				return formatter.ContentAsXml;
			}

		internal	void	restoreThemeFromString(string s)
			{
				myGrid.SuspendGridStructure();

				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginRead(s);
				deserializeTheme(formatter, formatter.ReadStream);
				formatter.EndRead();
				myGrid.ResumeGridStructure();
			}

		//	Store Grid Options

		internal	string	saveGridOptionsToString()
			{
				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginWrite();
				serializeGridOptions(formatter, formatter.WriteStream);
				formatter.EndWrite();
				return formatter.ContentAsXml;
			}

		internal	void	restoreGridOptionsFromString(string s)
			{
				myGrid.SuspendGridStructure();

				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginRead(s);
				deserializeGridOptions(formatter, formatter.ReadStream);
				formatter.EndRead();
				myGrid.ResumeGridStructure();
			}

		//	Store Selection

		internal	string	saveSelectionToString()
			{
				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginWrite();
				serializeSelection(formatter, formatter.WriteStream);
				formatter.EndWrite();
				return formatter.ContentAsXml;
			}

		internal	void	restoreSelectionFromString(string s)
			{
				myGrid.SuspendGridStructure();

				HierarchicalXmlFormatter formatter	= new HierarchicalXmlFormatter();
				formatter.BeginRead(s);
				deserializeSelection(formatter, formatter.ReadStream);
				formatter.EndRead();
				myGrid.ResumeGridStructure();
			}

		//	Store OSControl Parameters

		internal string saveControlParamsToString()
			{
				HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();

				formatter.BeginWrite();
				serializeControlParameters(formatter, formatter.WriteStream);
				formatter.EndWrite();

				return formatter.ContentAsXml;
			}

		internal void restoreControlParamsFromString(string s)
			{
				HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();

				formatter.BeginRead(s);
				deserializeControlParameters(formatter, formatter.ReadStream);
				formatter.EndRead();
			}

		//	Theme Collection

		private void initThemes()
			{
				// Shared collection obtained with GetInstance. This view follows theme updates,
				// deletions and apply requests until deinitThemes releases it.
				myThemeCollection					= ThemeRecordCollection.GetInstance();

				myThemeCollection.ThemeUpdated		+= new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
				myThemeCollection.ThemeDeleted		+= new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
				myThemeCollection.ThemeApply		+= new ThemeRecordCollection.ApplyToEventHandler(themeApply);
			}

		private void deinitThemes()
			{
				myThemeCollection.ThemeUpdated		-= new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
				myThemeCollection.ThemeDeleted		-= new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
				myThemeCollection.ThemeApply		-= new ThemeRecordCollection.ApplyToEventHandler(themeApply);

				// Releasing the instance balances the GetInstance call in initThemes.
				ThemeRecordCollection.ReleaseInstance();
				myThemeCollection					= null;
				myTheme.Dispose();
				myThemeKitCollection.Dispose();
			}

		//	Column Collection

		private void initColumns()
			{
				myColumnManager						= OSColumnCollectionManager.GetInstance();
				myColumnManager.ColumnsUpdated		+= new OSColumnCollectionManager.UpdatedEventHandler(ColumnManager_ColumnsUpdated);
				myColumnManager.ColumnsDeleted		+= new OSColumnCollectionManager.DeletedEventHandler(ColumnManager_ColumnsDeleted);
			}

		private void deinitColumns()
			{
				myColumnManager.ColumnsUpdated		-= new OSColumnCollectionManager.UpdatedEventHandler(ColumnManager_ColumnsUpdated);
				myColumnManager.ColumnsDeleted		-= new OSColumnCollectionManager.DeletedEventHandler(ColumnManager_ColumnsDeleted);
				OSColumnCollectionManager.ReleaseInstance();
				myColumnManager						= null;
			}

		//	Manager Event Handlers

		private void ColumnManager_ColumnsUpdated(object sender, OSColumnCollectionManager.UpdatedArgs args)
			{
				CheckAndFireColumnSetChanged();
			}

		private	void ColumnManager_ColumnsDeleted(object sender, OSColumnCollectionManager.DeletedArgs args)
			{
				CheckAndFireColumnSetChanged();
			}

		//	Theme Collection Event Handlers

		private void themeUpdated(object sender, ThemeRecordCollection.UpdatedArgs args)
			{
				// When the shared theme this view uses by name is updated, a fresh clone is
				// applied. When it is deleted, the view falls back to the default theme.
				if(Theme.Name == args.ThemeName)
					Theme = myThemeCollection[args.ThemeName].Clone();
			}

		private void themeDeleted(object sender, ThemeRecordCollection.DeletedArgs args)
			{
				if(Theme.Name == args.ThemeName)
					Theme = myThemeCollection.DefaultTheme.Clone();
			}

		/// <summary>
		/// An apply request targets one grid control, one form, or, when both are null, every view.
		/// </summary>
		private void themeApply(object sender, ThemeRecordCollection.ApplyToArgs args)
			{
				bool bApply							= false;

				if(args.Control != null)
					bApply							= myGrid == args.Control;
				else if(args.Form != null)
					bApply							= ParentForm == args.Form;
				else
					bApply							= true;

				if(bApply)
				{
					Theme							= args.Theme.Clone();
					SubmitUndo("apply fonts and colors");
				}
			}

		//	Theme

		public		ThemeRecord	Theme
			{
				get {return myTheme;}

				// Clones the value, builds new cell kits, restyles the grid and resizes its rows,
				// then passes the theme to the simulation page and the theme's OSOptions to the
				// record set. The old theme and kits are disposed only after the new ones are in
				// place.
				set
					{
						//	initialisation

						ThemeRecord						oldTheme							= myTheme;
						ThemeKitCollection				oldThemeKitCollection				= myThemeKitCollection;

						//	theme has to be cloned in order to make theme modification possible without
						//	changing the original theme in ThemeRecordCollection.

						myTheme								= value.Clone();
						// GetAltColorRestartIndex is the callback that tells the kit collection
						// when alternate row colouring restarts.
						myThemeKitCollection				= new ThemeKitCollection(myTheme, new ThemeKitCollection.CellKitAlternationRestartDelegate(GetAltColorRestartIndex));

						myGrid.SuspendGridStructure();

						applyThemeToGrid();
						myGrid.AutoSizeAllRows();

						myGrid.ResumeGridStructure();

						if(mySimulationPage != null)
                            mySimulationPage.Theme				= myTheme;

						if(myRecordSet != null)
							myRecordSet.UpdateOSOptions(myTheme.OSOptions);

						//	theme (clone) and theme kits are initially created with usage count 1,
						//	the GUI (grid in this case) has to increment the usage count by itself

						if(oldTheme != null)
							oldTheme.Dispose();

						if(oldThemeKitCollection != null)
							oldThemeKitCollection.Dispose();
					}
			}

		public ThemeKitCollection ThemeKitCollection
			{
				get {return myThemeKitCollection;}
			}

		public Kit	Kit
			{
				get {return myKit;}
			}

		//	Simulation

		public SimulationControl SimulationPage
			{
				get
					{
						return mySimulationPage;
					}
	
				// Assigning the same page does nothing. A new non-null page immediately receives
				// the current theme.
				set
					{
						if(mySimulationPage == value)
							return;

						mySimulationPage = value;

						if(mySimulationPage == null)
							return;

						mySimulationPage.Theme			= myTheme;
					}
			}

		public SimulationControl CreateSimulationPage()
			{
				// The simulation control gets callbacks for the default theme, the
				// display-settings dialog and the parent control's undo submission.
				SimulationControl simCtrl = new SimulationControl(null,
																  new ThemeRecordFunction(GetDefaultTheme),
																  new EventHandler(OnMenuDisplaySettings),
																  new VoidFunctionString(ParentOSControl.SubmitUndo));

				SimulationPage				= simCtrl;

				simCtrl.GridVisible			= true;
				simCtrl.ChartVisible		= true;

				return simCtrl;
			}

		public ThemeRecord GetDefaultTheme()
			{
				return myThemeCollection != null ? myThemeCollection.DefaultTheme : null;
			}

		//	Special Values

		public bool IsInSymbolEntryMode
			{
				// Symbol-entry mode covers three cases: no record set, a set that is not ready
				// yet, and a set in error.
				get {return myRecordSet == null || !myRecordSet.IsReady || myRecordSet.IsError;}
			}

		//	Keyboard Control

		//	Row Manipulation

		private bool	DeleteSelectedRows()
			{
				// Skips the first and last grid rows and any row whose first cell is not selected,
				// then removes the remaining records with events blocked so the grid is rebuilt
				// once on unblock. Returns false when nothing qualifies, so the Delete key can
				// fall through to clearing cells.
				IndexCollection		indices	= myGrid.GetSelectedRows(false);
				ArrayList rows				= new ArrayList();

				foreach(int rowIndex in indices)
				{
					if(rowIndex == 0)
						continue;

					if(rowIndex == myGrid.Rows.Count - 1)
						continue;

					bool isSelected			= myGrid.IsCellSelected(new CellPosition(rowIndex, 0));

					if(!isSelected)
						continue;

					IOSRow rowObject		= getRowObject(rowIndex);
					rows.Add(rowObject);
				}

				if(rows.Count == 0)
					return false;

				myGrid.SuspendGridStructure();
				myRecordSet.BlockEvents();

				foreach(IOSRow rowObject in rows)
				{
					myRecordSet.RemoveRecord(rowObject.InnerOSRecord);
				}

				myRecordSet.UnblockEvents(true);
				myGrid.ResumeGridStructure();

				SubmitUndo("Delete Row" + (rows.Count > 1 ? "s" : ""));

				return true;
			}

		private bool	ClearSelectedCells()
			{
				// Clears only when every selected cell is updatable. A mix of updatable and
				// read-only cells, or no selection at all, clears nothing and returns false.
				CellPosition[]		cellPositions	= myGrid.GetSelectedCells().SortedArray;
				bool isEditable						= false;
				bool notEditable					= false;

				foreach(CellPosition cellPos in cellPositions)
				{
					SOSRowEditInfo		editInfo	= getEditInfo(myGrid.Rows[cellPos.RowIndex].ExtId, myGrid.Columns[cellPos.ColumnIndex].ExtId);

					if(editInfo.isUpdatable)
						isEditable					= true;
					else
						notEditable					= true;
				}

				if(isEditable && !notEditable)
				{
					foreach(CellPosition cellPos in cellPositions)
					{
						SOSRowEditInfo		editInfo	= getEditInfo(myGrid.Rows[cellPos.RowIndex].ExtId, myGrid.Columns[cellPos.ColumnIndex].ExtId);

						if(editInfo.isUpdatable)
							getRowObject(cellPos.RowIndex).SetEditText(myGrid.Columns[cellPos.ColumnIndex].ExtId, "");
					}

					SubmitUndo(cellPositions.Length > 1 ? "Clear Cells" : "Clear Cell");
					return true;
				}

				return false;
			}

		/// <summary>
		/// Delete-key priority: whole rows first, then cell contents, then fully selected columns.
		/// </summary>
		private void	ProcDeleteKey()
			{
				if(DeleteSelectedRows())
					return;

				if(ClearSelectedCells())
					return;

				if(FullySelectedColumnsCount() > 0)
					DeleteSelectedColumns();
			}

		private void	ProcInsertKey()
			{
				InsertEmptyRow();
			}

		/// <summary>
		/// Returning false leaves the Space key unhandled, so the grid processes it.
		/// </summary>
		private bool ProcSpaceKey()
			{
				return false;
			}

		public		bool			IsInPlaceEditorActive 
			{
				get {return myGrid == null ? false : myGrid.IsInPlaceEditorActive;}
			}

		/// <summary>
		/// Keys are intercepted only while no in-place editor is open, so Delete and Insert inside
		/// an editor keep their text-editing meaning.
		/// </summary>
		public void  PreviewKey(KeyEventArgs e)
			{
				if(!myGrid.IsInPlaceEditorActive)
				{
					switch(e.KeyCode)
					{
						case Keys.Delete:	ProcDeleteKey();	e.Handled = true;	return;
						case Keys.Insert:	ProcInsertKey();	e.Handled = true;	return;
						case Keys.Space:						if(ProcSpaceKey())	e.Handled = true;	return;
						default:	return;
					}
				}
			}

		//	inserting an empty column at a specified location

		public void InsertEmptyColumn(int colIndex)
			{
				myGrid.InsertEmptyColumnAt(colIndex);
				SubmitUndo("insert empty column");
			}

		//	appending an empty column

		public void AppendEmptyColumn()
			{
				myGrid.AppendEmptyColumn();
				SubmitUndo("insert empty column");
			}

		// delete a column by column index	
		public void DeleteColumn(int colIndex)
			{
				string colName						= myGrid.Columns[colIndex].Text;
				myGrid.DeleteColumn(colIndex);
				SubmitUndo("Delete Column " + colName);

			}

		//	Delete columns with a collection of column indices

		public void DeleteColumns(IndexCollection colIndices)
			{
				// A single column goes through DeleteColumn to get an undo name that includes the
				// column text. Several columns are deleted from the highest index down so earlier
				// indices stay valid.
				if(colIndices.Count == 0)
					return;

				if(colIndices.Count == 1)
				{
					DeleteColumn(colIndices[0]);
					return;
				}

				myGrid.SuspendGridStructure();

				int[] sortedArray					= colIndices.SortedArray;

				for(int i = sortedArray.Length - 1; i >= 0; i--)
					myGrid.DeleteColumn(sortedArray[i]);

				myGrid.ResumeGridStructure();

				SubmitUndo("Delete Columns");
			}

		public void ClearColumn(int colIndex)
			{
				string colName						= myGrid.Columns[colIndex].Text;
				myGrid.ClearColumn(colIndex);
				SubmitUndo("clear column " + colName);
			}

		private	int FullySelectedRowsCount()
			{
				return myGrid.GetSelectedRows(true).Count;
			}

		private	int FullySelectedColumnsCount()
			{
				return myGrid.GetSelectedColumns(true).Count;
			}

		//	Fully Selected Columns

		public void DeleteSelectedColumns()
			{
				//	get selected indices

				IndexCollection colIndices			= myGrid.GetSelectedColumns(true);

				// remove column 0

				if(colIndices.Contains(0))
					colIndices.Remove(0);

				// delete specified columns

				DeleteColumns(colIndices);
			}

		// Grid Data Source

		//	Create-Destroy-Navigate

		public		ERowDrawStyle	GetRowDrawStyle(object extRowId)
			{
				// A grid row without a row object uses the custom draw style; rows with an object
				// choose their own style.
				return (extRowId == null) ? ERowDrawStyle.Custom : ((IOSRow) extRowId).GetRowDrawStyle();
			}

		//	Row Drawing (by GridControl)

		public		Size	MeasureRow(SRowDrawInfo rdInfo)
			{
				if(rdInfo.extRowId == null)
					return rdInfo.grid.DefaultCellKit.Measure(rdInfo.g, "");

				IOSRow rowObject					= (IOSRow) rdInfo.extRowId;
				return rowObject.MeasureRow(rdInfo);
			}

		public		void	DrawRow(SRowDrawInfo rdInfo)
			{
				if(rdInfo.extRowId == null)
					return;

				IOSRow rowObject					= (IOSRow) rdInfo.extRowId;
				rowObject.DrawRow(rdInfo);
			}

		//	Cell Drawing (by GridControl)

		public		Size	MeasureCell(SCellDrawInfo cdInfo)
			{
				// Empty rows are measured and drawn with the theme's empty-cell kit picked by row
				// index and scaled by the grid's font resize ratio. Rows with an object handle
				// this themselves.
				if(cdInfo.extRowId == null)
				{
					CellKitPair kitPair		= ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
					kitPair.FontResizeRatio	= cdInfo.grid.FontResizeRatio;
					return kitPair.Measure(cdInfo.g, "");
				}

				IOSRow rowObject			= (IOSRow) cdInfo.extRowId;
				return rowObject.MeasureCell(cdInfo);
			}

		public		void	DrawCell(SCellDrawInfo cdInfo)
			{
				if(cdInfo.extRowId == null)
				{
					CellKitPair kitPair		= ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
					kitPair.FontResizeRatio	= cdInfo.grid.FontResizeRatio;
					kitPair.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
					return;
				}

				IOSRow rowObject					= (IOSRow) cdInfo.extRowId;
				rowObject.DrawCell(cdInfo);
			}

		//	special for font size fitting

		public	float	FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
			{
				// Returns the font ratio at which the cell content fits in width. An empty row
				// measures an empty string with its empty-cell kit.
				if(cdInfo.extRowId == null)
				{
					CellKitPair kitPair		= ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
					return kitPair.CalcFitWidthFontResizeRatio(cdInfo.g, "", width);
				}

				IOSRow rowObject					= (IOSRow) cdInfo.extRowId;
				return rowObject.FitToCellWidthFontRatio(cdInfo, width);
			}

		//	Cell and Spread Editing

		public		float	FontResizeRatio
			{
				get
					{
						return myGrid.FontResizeRatio;
					}
			}

		/// <summary>
		/// Quick height estimate without a full measure. Empty rows use the default kit's height
		/// for empty text.
		/// </summary>
		public int QuickRowHeight(UniGraphics g, float fontResizeRatio, object extRowId)
			{
				if(extRowId == null)
					return myGrid.DefaultCellKit.Measure(g, "").Height;

				IOSRow rowObject				= (IOSRow) extRowId;
				return rowObject.QuickRowHeight(g, fontResizeRatio);
			}

		/// <summary>
		/// When a key started the edit, the editor holds just that key with the caret after it,
		/// replacing the old value. Without a key the editor opens on the current edit text.
		/// </summary>
		private IInPlaceEditor	createTextIPE(string initCtx, string keyPressed, Font useFont, bool expandToEOL)
			{
				TextBox result					= new TextBox();
				result.BorderStyle				= BorderStyle.None;

				if(keyPressed.Length > 0)
				{
					result.Text					= keyPressed;

					// put cursor to the end

					result.SelectionStart		= result.TextLength;
					result.SelectionLength		= 0;
				}
				else
				{
					result.Text					= initCtx;
				}

				if(useFont != null)
					result.Font					= useFont;

				IInPlaceEditor ipe				= new InPlaceEditCtrlWrapper(result, expandToEOL);
				linkIpeEvents(ipe);

				return ipe;
			}

		private void	linkIpeEvents(IInPlaceEditor ipe)
			{
				ipe.ValidateEvent				+= new InPlaceEditValidateEvHandler(OnIpeValidateEvent);
			}

		private void	unlinkIpeEvents(IInPlaceEditor ipe)
			{
				ipe.ValidateEvent				-= new InPlaceEditValidateEvHandler(OnIpeValidateEvent);
			}

		/// <summary>
		/// No editor is created for empty columns, empty rows or non-editable cells. The grid's
		/// default font is used when the row supplies none, and editors on empty rows extend to the
		/// end of the line.
		/// </summary>
		public IInPlaceEditor	GetInPlaceEditor(SPositionInfo posInfo, string keyPressed)
			{
				if(posInfo.colExtId == null)
					return null;

				if(posInfo.rowExtId == null)
					return null;

				IOSRow rowObject			= posInfo.rowExtId as IOSRow;

				SOSRowEditInfo editInfo		= getEditInfo(posInfo.rowExtId, posInfo.colExtId);

				if(!editInfo.isEditable)
					return null;

				if(editInfo.editFont == null)
					editInfo.editFont		= myGrid.DefaultCellKit.Normal.ResizedFont;

				return createTextIPE(editInfo.initEditCtx, keyPressed, editInfo.editFont, rowObject.IsEmptyRow);
			}

		/// <summary>
		/// Returns the first result line, or an empty string when the editor returned none.
		/// </summary>
		private string	GetSingleIPEResult(IInPlaceEditor ipe)
			{
				string[] result				= ipe.GetResult();
				return result.Length == 0 ? "" : result[0];
			}

		//	spec requirement:

		//	when editing an empty row by typing a symbol (not an option symbol),
		//	the row becomes a futures row and shows the record of that particular
		//	symbol (not some randomly selected option).

		private void ConvertToNonEmpty(int rowIndex, IOSRow rowObject, string text)
			{
				// The row shows a downloading message at once, while the instrument type is
				// resolved through its status event.
				rowObject.SetEditText(new SOSColumn(StandardRecordFields.SYMBOL), "Downloading data for " + text);

				InstrumentSource	instrumentSource	= new InstrumentSource(this.Kit);

				Instrument			queryInstrument	= RecordSet.RecordSource.GetInstrument(text);

				InstrumentQueryData data	= new InstrumentQueryData();
				data.Instrument				= queryInstrument;
				data.RowIndex				= rowIndex;
				data.TargetSymbol			= text;
				data.RowObject				= rowObject;

				lock(myInstrumentQueriesLock)
				{
					// The entry is registered before subscribing so the callback can find it; an
					// entry already keyed by the same instrument is overwritten.
					myInstrumentQueries[queryInstrument] = data;
				}
				queryInstrument.StatusChangedEvent	+= new StatusChanged(instrumentTypeQueryInstrument_StatusChangedEvent);

				// An instrument that is already OK may raise no further status change, so the
				// handler is called directly.
				if(queryInstrument.StatusCode == StatusCode.OK)
					instrumentTypeQueryInstrument_StatusChangedEvent(queryInstrument);
			}

		//	this function is called when the type of the query instrument is first determined

		private void instrumentTypeQueryInstrument_StatusChangedEvent(StatusSource source)
			{
				// INIT means the type is not known yet. Once it is known, an option is inserted
				// with the underlying read from the instrument, and anything else is inserted as
				// futures. The entry is then removed, the instrument disposed, the record of the
				// typed row removed and the new row selected. An instrument that is not in the map
				// is ignored.
				if(source.StatusCode == StatusCode.INIT)
					return;

				lock(myInstrumentQueriesLock)
				{
					InstrumentQueryData data;

					if(myInstrumentQueries.TryGetValue(source as Instrument, out data))
					{
						// Only the option path takes the row index returned by InsertOption; the
						// futures path selects the originally typed row index.
						if(data.Instrument.InstrumentType.IsOption)
							// underlying symbol is not known at this stage (and maybe not necessary either)
							data.RowIndex		= RecordSet.InsertOption(data.RowIndex, data.Instrument.ReadFieldValue(StandardRecordFields.UND_INSTRUMENT).ToString(), data.TargetSymbol);
						else
							RecordSet.InsertFutures(data.RowIndex, data.TargetSymbol);

						myInstrumentQueries.Remove(data.Instrument);
						data.Instrument.Dispose();
						data.Instrument				= null;

						myRecordSet.RemoveRecord(data.RowObject.InnerOSRecord);
						myGrid.SelectedRow			= data.RowIndex;
					}
				}
			}

		/// <summary>
		/// Handles the end of an in-place edit. Only updatable cells are written, and any exception
		/// from the write path is swallowed.
		/// </summary>
		public void InPlaceEditFinished(SPositionInfo posInfo, IInPlaceEditor ipe, bool isCanceled)
			{
				unlinkIpeEvents(ipe);

				try
				{
					string[] values						= ipe.GetResult();

					if(values.Length > 0)
					{
						if(getEditInfo(posInfo.rowExtId, posInfo.colExtId).isUpdatable)
						{
							IOSRow rowObject			= getRowObject(posInfo.rowExtId);
							SOSColumn editCol			= (SOSColumn) posInfo.colExtId;

							string cellText				= values[0];

							// Typing into the symbol column of an empty row starts a symbol
							// lookup. A leading space keeps the text as plain row text instead.
							if(rowObject.InnerOSRecord is OSEmptyRecord && editCol.IsSymbol() && !cellText.StartsWith(" "))
							{
								//	1. Symbol

								//	Spec requirement:
								//	when editing an empty row by typing a symbol (not an option symbol),
								//	the row becomes a futures row and shows the record of that particular
								//	symbol (not some randomly selected option).

								ConvertToNonEmpty(posInfo.rowIndex, rowObject, cellText);
								SubmitUndo("edit row");
							}
							else
							{
								//	2. Option symbol or option parameter

								rowObject.SetEditText(posInfo.colExtId, values[0]);
								SubmitUndo("edit row");

								myGrid.Select();
							}
						}
					}
				}
				catch(Exception)
				{
				}
			}

		// Grid Event Handlers

		//*******************************
		//		Sorting
		//*******************************

		//	sort helper

		private OSRowComparer getRowComparer(int colIndex)
			{
				// Returns null for empty columns and for columns without a field, which makes
				// sorting by them do nothing.
				object extCol						= myGrid.Columns[colIndex].ExtId;

				if(extCol == null)
					return null;

				SOSColumn column					= (SOSColumn) extCol;

				if(column.fld == null)
					return null;

				return new OSRowComparer(column.fld);
			}

		private	void	SortRange(int fromRowIndex, int toRowIndex, IComparer comp, bool ascending)
			{
				// SortRows takes a start index and a count, and the end index here is exclusive.
				// For example, from 3 to 7 sorts the four rows 3 to 6.
				myGrid.SortRows(fromRowIndex, toRowIndex - fromRowIndex, comp, ascending);
			}

		private bool	isOptionRow(int rowIndex)
			{
				IOSRow rowObject					= getRowObject(rowIndex);
				return rowObject == null ? false : rowObject.IsOptionRow;
			}

		private	void	SortByColumn(int colIndex, bool ascending)
			{
				OSRowComparer comp					= getRowComparer(colIndex);

				if(comp == null)
					return;

				//	finding the selected row if there is only one selected row

				Bookmark selRow						= myGrid.IsMultiSelection ? null : myGrid.GetRowBookmark(myGrid.SelectedRow);

				//	performing sorting (without redrawing)

				myGrid.SuspendGridStructure();

				// Each contiguous run of option rows is sorted on its own, so underlying, total
				// and empty rows stay in place and act as separators. For example, rows U, O, O,
				// E, O, T sort rows 1 to 2 and row 4 separately.
				for(int startRowIndex = 0; startRowIndex < myGrid.Rows.Count; startRowIndex++)
				{
					if(!isOptionRow(startRowIndex))
						continue;

					int endRowIndex					= startRowIndex + 1;
					for(; isOptionRow(endRowIndex); endRowIndex++){}

					SortRange(startRowIndex, endRowIndex, comp, ascending);
					startRowIndex					= endRowIndex;
				}

				//	maintaining the (last) selected row

				if(selRow != null && selRow.IsValid)
					myGrid.SelectedRow				= selRow.Index;

				//	redraw

				myGrid.ResumeGridStructure();
			}

		/// <summary>
		/// The undo name records the direction and the column's header text.
		/// </summary>
		public void	Sort(SPositionInfo posInfo, bool ascending)
			{
				SortByColumn(posInfo.colIndex, ascending);
				string	undoActionName				= "Sort " + (ascending ? "ascending" : "descending") + " by " + myGrid.Columns[posInfo.colIndex].Text;

				SubmitUndo(undoActionName);
			}

		//	Changed Event

		//	Auto Fit Columns

		public event AutoFitColumnsChangedHandler AutoFitColumnsChanged
			{
				add		{myAutoFitColumnsChanged += value;}
				remove	{myAutoFitColumnsChanged -= value;}
			}

		/// <summary>
		/// Setting the current value does nothing. A real change updates the grid, raises
		/// AutoFitColumnsChanged and submits an undo step; AutoFitFont below works the same way.
		/// </summary>
		public	bool				AutoFitColumns
			{
				get
					{
						return myGrid.AutoFitColumns;
					}

				set
					{
						if(value == myGrid.AutoFitColumns)
							return;

						myGrid.AutoFitColumns			= value;
						OnAutoFitColumnsChanged(value);
						SubmitUndo("toggle auto fit columns");
					}
			}

		protected void OnAutoFitColumnsChanged(bool newValue)
			{
				if(myAutoFitColumnsChanged != null)
					myAutoFitColumnsChanged(this, newValue);
			}

		//	Auto Fit Font

		public event AutoFitFontChangedHandler AutoFitFontChanged
			{
				add		{myAutoFitFontChanged += value;}
				remove	{myAutoFitFontChanged -= value;}
			}

		public	bool	AutoFitFont
			{
				get
					{
						return myGrid.AutoFitFont;
					}

				set
					{
						if(value == myGrid.AutoFitFont)
							return;

						myGrid.AutoFitFont				= value;
						OnAutoFitFontChanged(value);
						SubmitUndo("toggle resize font");
					}
			}

		protected void OnAutoFitFontChanged(bool newValue)
			{
				if(myAutoFitFontChanged != null)
					myAutoFitFontChanged(this, newValue);
			}

		//	Abbreviated Column Headers

		public bool AbbreviatedColumnHeaders
			{
				get {return myAbbreviatedColumnHeaders;}

				// Rewrites the captions of field columns in place. Widths and column order are not
				// touched.
				set
					{
						if(myAbbreviatedColumnHeaders == value)
							return;

						myAbbreviatedColumnHeaders		= value;

						myGrid.SuspendGridStructure();

						for(int i = 0; i < myGrid.Columns.Count; i++)
						{
							GridColumnHeader		grch			= myGrid.Columns[i];
							// Empty columns have no SOSColumn and keep their text.
							if(grch.ExtId == null)
								continue;
							SOSColumn				oscol			= (SOSColumn) grch.ExtId;
							// Every other column is assumed to have an SOSColumn with a field.
							grch.Text						= myAbbreviatedColumnHeaders ? oscol.fld.AbbreviatedCaption : oscol.fld.Caption;
						}
						myGrid.ResumeGridStructure();
					}
			}

		//	Best Fit

		public		void	BestFitColumns()
			{
				myGrid.AutoSizeAllColumns();
				SubmitUndo("best fit");
			}

		//	Column Changed Event

		private string ReadRowSymbol(int rowIndex)
			{
				IOSRow orow		= (IOSRow) myGrid.Rows[rowIndex].ExtId;

				return orow == null ? "" : orow.Symbol;
			}

		/// <summary>
		/// These readers return an empty string for empty rows; otherwise the row object renders
		/// the cell as text, as a DDE link or as an RTD link.
		/// </summary>
		private	string	ReadCellAsString(CellPosition cellPosition)
			{
				IOSRow orow		= (IOSRow) myGrid.Rows[cellPosition.RowIndex].ExtId;

				if(orow == null)
					return "";

				object extCol	= myGrid.Columns[cellPosition.ColumnIndex].ExtId;

				return orow.GetCellContentAsString(extCol);
			}

		private	string	ReadCellAsLink(CellPosition cellPosition)
			{
				IOSRow orow			= (IOSRow) myGrid.Rows[cellPosition.RowIndex].ExtId;

				if(orow == null)
					return "";

				object extCol		= myGrid.Columns[cellPosition.ColumnIndex].ExtId;

				return orow.GetCellContentAsLink(extCol);
			}

		//	read the content of the cell as rtd

		private	string	ReadCellAsRtdLink(CellPosition cellPosition)
			{
				IOSRow orow			= (IOSRow) myGrid.Rows[cellPosition.RowIndex].ExtId;

				if(orow == null)
					return "";

				object extCol		= myGrid.Columns[cellPosition.ColumnIndex].ExtId;

				return orow.GetCellContentAsRtdLink(extCol);
			}

		//	Cut/Paste

		public void CopySelectionToClipboardAsText()
			{
				//	obtain the sorted array of CellPositions

				CellPosition[]		cellPositions	= myGrid.GetSelectedCells().SortedArray;

				// -1 marks that no cell has been written yet. After that, a change of row emits a
				// line break and another cell in the same row emits a tab; with row-major ordering
				// a 2x2 selection yields a\tb\r\nc\td.
				int	plcPrvRowIndex					= -1;

				//	build a string

				#region Build a string
					string clipText = "";

					foreach(CellPosition cellPosition in cellPositions)
					{
						// line break ot tabbing

						if(plcPrvRowIndex != -1)
						{
							if(plcPrvRowIndex != cellPosition.RowIndex)
								clipText	+= "\r\n";
							else
								clipText	+= "\t";
						}

						// cell content

						clipText			+= ReadCellAsString(cellPosition);

						// update the row index

						plcPrvRowIndex		= cellPosition.RowIndex;
					}
				#endregion

				//	set the data object to the clipboard

					try
					{

						// Clipboard failures open the data-exchange error dialog instead of
						// propagating.
						DalleZo.Avalanche.DataExchange.ClipboardWrapper.SetDataObject(clipText, true);
					}
					catch(DalleZo.Avalanche.DataExchange.ClipboardException)
					{
						DataExchangeExceptionDialog.Execute(myGrid.FindForm());
					}

			}

		/// <summary>
		/// Lays out the bounding grid of the selected rows and columns, so unselected cells inside
		/// it become empty fields and the tab and line-break structure stays rectangular. Each
		/// selected cell's link is encoded and wrapped in the prefix and suffix. Any other
		/// exception goes to the crash reporter.
		/// </summary>
		public void CopySelectionToClipboardAsLink(string prefix, string suffix, bool includeColumnHeaders)
			{
				try
				{
					//	ensure value,anything

					prefix							= (prefix != null) ? prefix : "";
					suffix							= (suffix != null) ? suffix : "";

					//	getting all the information

					int[] sortedColList				= myGrid.GetSelectedColumns(false).SortedArray;
					int[] sortedRowList				= myGrid.GetSelectedRows(false).SortedArray;

					//	task completion
				
					StringBuilder	clpTextBuilder	= new StringBuilder();

					// add header

					if(includeColumnHeaders)
					{
						for(int ci = 0; ci < sortedColList.Length; ci++)
						{
							int clmi				= sortedColList[ci];
							string header			= myGrid.Columns[clmi].Text;

							if(ci != 0)
								clpTextBuilder.Append("\t");

							clpTextBuilder.Append(header);
						}

						clpTextBuilder.Append("\r\n");
					}

					//	loop over all selected cells

					for(int rxi = 0; rxi < sortedRowList.Length; rxi++)
					{
						int row						= sortedRowList[rxi];
						bool isFirstRow				= rxi == 0;

						for(int cxi = 0; cxi < sortedColList.Length; cxi++)
						{
							int clm					= sortedColList[cxi];
							bool isFirstCol			= cxi == 0;

							//	current position of interest

							CellPosition cell		= new CellPosition(row, clm);

							//	some conditions

							bool breakLine			= isFirstRow ? false : isFirstCol;
							// A line break goes before the first column of every row except the
							// first, and a tab before every other column.
							bool addTab				= !isFirstCol;
							bool isSelected			= myGrid.IsCellSelected(cell);

							//	add stuff

							if(breakLine)
								clpTextBuilder.Append("\r\n");

							if(addTab)
								clpTextBuilder.Append("\t");

							if(isSelected)
							{
								string cellLink		= ReadCellAsLink(cell);
								string cellLink2	= DDEItemEncoder.Encode(cellLink);

								if(cellLink != null && cellLink.Length > 0)
									clpTextBuilder.Append(prefix + cellLink2 + suffix);
							}
						}
					}

					//	set the data object to the clipboard

					string clpText2				= clpTextBuilder.ToString();

					try
					{
						DalleZo.Avalanche.DataExchange.ClipboardWrapper.SetDataObject(clpText2, true);
					}
					catch(DalleZo.Avalanche.DataExchange.ClipboardException)
					{
						DataExchangeExceptionDialog.Execute(myGrid.FindForm());
					}
				}
				catch(Exception e)
				{
					CrashReporter.Instance.ProblemReport(e);
				}
			}

		/// <summary>
		/// Copies whole rows with every column, either all rows or only the selected ones. Unlike
		/// the cell copy, every cell of a copied row is included.
		/// </summary>
		public void CopyRowsToClipboardAsRtdLink(bool includeColumnHeaders, bool selectedRowsOnly)
			{
				//	task completion

				StringBuilder clpTextBuilder		= new StringBuilder();

				// add header

				if(includeColumnHeaders)
				{
					for(int ci = 0; ci < myGrid.Columns.Count; ci++)
					{
						string header				= myGrid.Columns[ci].Text;

						if(ci > 0)
							clpTextBuilder.Append("\t");

						clpTextBuilder.Append(header);
					}

					clpTextBuilder.Append("\r\n");
				}

				//	loop over all selected cells

				bool isFirstRow						= true;

				for(int rowi = 0; rowi < myGrid.Rows.Count; rowi++)
					if(!selectedRowsOnly || myGrid.IsRowSelected(rowi, false))
					{
						if(!isFirstRow)
							clpTextBuilder.Append("\r\n");

						isFirstRow					= false;

						for(int coli = 0; coli < myGrid.Columns.Count; coli++)
						{
							if(coli > 0)
								clpTextBuilder.Append("\t");

							CellPosition cell		= new CellPosition(rowi, coli);
							string cellLink			= ReadCellAsRtdLink(cell);

							clpTextBuilder.Append(cellLink);
						}
					}

				//	set the data object to the clipboard

				string clpText						= clpTextBuilder.ToString();

					try
					{
						DalleZo.Avalanche.DataExchange.ClipboardWrapper.SetDataObject(clpText, true);
					}
					catch(DalleZo.Avalanche.DataExchange.ClipboardException)
					{
						DataExchangeExceptionDialog.Execute(myGrid.FindForm());
					}
			}

		/// <summary>
		/// Same rectangular layout as the DDE cell copy, but RTD links are appended as returned,
		/// with no encoding, prefix or suffix.
		/// </summary>
		public void CopySelectionToClipboardAsRtdLink(bool includeColumnHeaders)
			{
				try
				{
					//	getting all the information

					int[] sortedColList				= myGrid.GetSelectedColumns(false).SortedArray;
					int[] sortedRowList				= myGrid.GetSelectedRows(false).SortedArray;

					//	task completion
				
					StringBuilder	clpTextBuilder	= new StringBuilder();

					// add header

					if(includeColumnHeaders)
					{
						for(int ci = 0; ci < sortedColList.Length; ci++)
						{
							int clmi				= sortedColList[ci];
							string header			= myGrid.Columns[clmi].Text;

							if(ci != 0)
								clpTextBuilder.Append("\t");

							clpTextBuilder.Append(header);
						}

						clpTextBuilder.Append("\r\n");
					}

					//	loop over all selected cells

					for(int rxi = 0; rxi < sortedRowList.Length; rxi++)
					{
						int row						= sortedRowList[rxi];
						bool isFirstRow				= rxi == 0;

						for(int cxi = 0; cxi < sortedColList.Length; cxi++)
						{
							int clm					= sortedColList[cxi];
							bool isFirstCol			= cxi == 0;

							//	current position of interest

							CellPosition cell		= new CellPosition(row, clm);

							//	some conditions

							bool breakLine			= isFirstRow ? false : isFirstCol;
							bool addTab				= !isFirstCol;
							bool isSelected			= myGrid.IsCellSelected(cell);

							//	add stuff

							if(breakLine)
								clpTextBuilder.Append("\r\n");

							if(addTab)
								clpTextBuilder.Append("\t");

							if(isSelected)
							{
								string cellLink		= ReadCellAsRtdLink(cell);

								if(cellLink != null && cellLink.Length > 0)
									clpTextBuilder.Append(cellLink);
							}
						}
					}

					//	set the data object to the clipboard

					string clpText2					= clpTextBuilder.ToString();

					try
					{
						DalleZo.Avalanche.DataExchange.ClipboardWrapper.SetDataObject(clpText2, true);
					}
					catch(DalleZo.Avalanche.DataExchange.ClipboardException)
					{
						DataExchangeExceptionDialog.Execute(myGrid.FindForm());
					}
				}
				catch(Exception e)
				{
					CrashReporter.Instance.ProblemReport(e);
				}
			}

		//	Export

		private static string quoteField(string value, string delimiter)
			{
				// Quotes a value only when it contains the delimiter, a quote or a line break, and
				// doubles any inner quotes. For example, a,b becomes "a,b" and 5"x becomes "5""x".
				// Null yields an empty field.
				if(value == null)
					return "";

				if(value.Contains(delimiter) || value.Contains("\"") || value.Contains("\r") || value.Contains("\n"))
					return "\"" + value.Replace("\"", "\"\"") + "\"";

				return value;
			}

		/// <summary>
		/// Writes a header line, then one line per grid row, empty rows included, with every column
		/// separated by the delimiter.
		/// </summary>
		public string	ExportAsText(string delimiter)
			{
				// A value that contains the delimiter, a quote or a line break is written quoted.
				StringBuilder	contentBuilder		= new StringBuilder();

				//	column headers

				for(int ci = 0; ci < myGrid.Columns.Count; ci++)
				{
					string header					= myGrid.Columns[ci].Text;

					if(ci > 0)
						contentBuilder.Append(delimiter);

					contentBuilder.Append(quoteField(header, delimiter));
				}

				//	content

				contentBuilder.Append("\r\n");

				bool isFirstRow						= true;

				for(int rowi = 0; rowi < myGrid.Rows.Count; rowi++)
				{
					if(!isFirstRow)
						contentBuilder.Append("\r\n");

					isFirstRow						= false;

					for(int coli = 0; coli < myGrid.Columns.Count; coli++)
					{
						if(coli > 0)
							contentBuilder.Append(delimiter);

						CellPosition cell			= new CellPosition(rowi, coli);
						string cellContent			= quoteField(ReadCellAsString(cell), delimiter);

						contentBuilder.Append(cellContent);
					}
				}

				return contentBuilder.ToString();
			}

		/// <summary>
		/// Rows without a symbol are left out. Each exported row writes one Cell element per
		/// column, named by the column's header text.
		/// </summary>
		public string	ExportAsXML()
			{
				StringBuilder	contentBuilder		= new StringBuilder();

				contentBuilder.Append("<OSExport>");

				for(int rowi = 0; rowi < myGrid.Rows.Count; rowi++)
				{
					string symbol					= ReadRowSymbol(rowi);

					if(!string.IsNullOrEmpty(symbol))
					{
						contentBuilder.Append("\r\n\t<Row symbol=\"" + symbol + "\">");

						for(int coli = 0; coli < myGrid.Columns.Count; coli++)
						{
							string header			= myGrid.Columns[coli].Text;
							CellPosition cell		= new CellPosition(rowi, coli);
							string cellContent		= ReadCellAsString(cell);

							contentBuilder.Append("\r\n\t\t<Cell name=\"" + header + "\">");
							contentBuilder.Append(cellContent);
							contentBuilder.Append("</Cell>");
						}

						contentBuilder.Append("\r\n\t</Row>");
					}
				}

				contentBuilder.Append("\r\n</OSExport>");

				return contentBuilder.ToString();
			}

		/// <summary>
		/// Returns null when the dialog is cancelled. The suggested file name joins a fixed prefix
		/// with the symbol, and csv is the default extension.
		/// </summary>
		public string GetExportFilePath(string symbolName)
			{
				string filePath							= null;

				using(SaveFileDialog saveFileDialog = new SaveFileDialog())
				{
					saveFileDialog.AddExtension			= true;
					saveFileDialog.CheckPathExists		= true;
					saveFileDialog.Filter				= "CSV (*.csv)|*.csv|TAB (*.txt)|*.txt|XML (*.xml)|*.xml";
					// The dialog starts in an Export folder under the user's documents folder, the
					// same place GetImportFilePath uses.
					saveFileDialog.InitialDirectory		= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My DalleZo Workspaces\\Export");
					saveFileDialog.OverwritePrompt		= true;
					saveFileDialog.Title				= "Export OptionSource Positions";
					saveFileDialog.ValidateNames		= true;
					saveFileDialog.AddExtension			= true;
					saveFileDialog.DefaultExt			= "csv";

					saveFileDialog.FileName				= "OptionSource-" + symbolName;
					DialogResult dr						= saveFileDialog.ShowDialog(Form.ActiveForm);

					if(dr == DialogResult.OK)
						filePath						= saveFileDialog.FileName;

					saveFileDialog.Dispose();
				}

				return filePath;
			}

		/// <summary>
		/// Returns the chosen path, or null when the dialog is cancelled.
		/// </summary>
		public static string GetImportFilePath()
			{
				string filePath							= null;

				using(OpenFileDialog openFileDialog		= new OpenFileDialog())
				{
					openFileDialog.Title				= "Import OptionSource Positions";
					openFileDialog.Filter				= "CSV (*.csv)|*.csv|TAB (*.txt)|*.txt|XML (*.xml)|*.xml";
					openFileDialog.InitialDirectory		= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My DalleZo Workspaces\\Export");

					if(openFileDialog.ShowDialog(Form.ActiveForm) == DialogResult.OK)
						filePath						= openFileDialog.FileName;
				}

				return filePath;
			}

		public static OSImportInfo ImportInfoFromText(string filePath, string delimiter)
			{
				OSImportInfo importInfo					= new OSImportInfo();

				StreamReader reader						= new StreamReader(filePath);
				string line;

				do
				{
					line								= reader.ReadLine();
				} while(line != null);

				return importInfo;
			}

		public static OSImportInfo ImportInfoFromXML(string filePath)
			{
				OSImportInfo importInfo					= new OSImportInfo();

				return importInfo;
			}

		/// <summary>
		/// Needs a ready record set. The format comes from the chosen file's extension: XML for
		/// .xml, comma for .csv, tab for .txt. Write errors appear in a message box; on success the
		/// user may open the file.
		/// </summary>
		public void OnExport()
			{
				if(!myRecordSet.IsReady)
					return;

				string filePath							= GetExportFilePath(myRecordSet.FirstUnderlier.Symbol);

				if(filePath == null)
					return;

				string content;

				if(filePath.EndsWith(".xml"))
				{
					content							= ExportAsXML();
				}
				else if(filePath.EndsWith(".csv"))
				{
					content							= ExportAsText(",");
				}
				else if(filePath.EndsWith(".txt"))
				{
					content							= ExportAsText("\t");
				}
				else
				{
					content							= "***Unknown Export Format***";
				}

				try
				{
					File.WriteAllText(filePath, content);

					bool openFile					= DialogResult.Yes == MessageBox.Show("Preview Exported File?", "Export Succeed", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

					if(openFile)
						ProcessStarter.RunProgramOnSameDesktopAs(ParentOSControl, filePath, "");
				}
				catch(Exception e)
				{
					MessageBox.Show(e.Message, "OptionSource Action Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

		/// <summary>
		/// Import is delegated to the parent OS form.
		/// </summary>
		public void OnImport()
			{
				OSParentForm.ActionImportTab();
			}

		protected void GridStructChangedHandler(GridControl src)
			{
				CheckAndFireColumnSetChanged();
			}

		//	Private function to set the current column set name on event.
		//	The new (previously current) column set name is not checked against
		//	the global list.

		private void CheckAndFireColumnSetChanged()
			{
				// Skipped after Dispose, when the column manager is gone. The event fires only
				// when the recognised set name differs from the last one reported, so repeated
				// structure changes within the same set raise nothing.
				if(myColumnManager == null)
					return;

				string newColumnSetName				= getCurColumnCollection(true).Name;

				if(newColumnSetName == myPrvColumnSetName)
					return;

				myPrvColumnSetName					= newColumnSetName;

				OnColumnSetChanged(newColumnSetName);
			}


		#region	Row Drag and Drop

		private long[] CalculateNewRecordOrder_bak(OSRecordSetProxy rs, GridControl src)
			{
				//	get the original sequence

				long[] origRecordOrder				= rs.GetRecordOrder();

				if(origRecordOrder == null && origRecordOrder.Length == 0)
					return null;

				//	build the new sequence

				ArrayList recordOrder				= new ArrayList();

				//	the underlying futures record must always be at index 0

				recordOrder.Add(origRecordOrder[0]);

				//	only one total, for options only

				long totalRowId						= 0;
				int totalRowIndex					= 0;

				//	go over all rows

				int lastOptionalRowIndex			= 0;	// row index of the underlying record

				for(int rowIndex = 0; rowIndex < src.Rows.Count; rowIndex++)
				{
					//	the record at this row

					IOSRow rowObject				= getRowObject(src.Rows[rowIndex].ExtId);

					//	total row is always written on the end of the array -- cache for now, keep row
					//	index for later order correction

					if(rowObject.IsTotalRow)
					{
						totalRowId					= rowObject.InnerOSRecord.RecordId;
						totalRowIndex				= rowIndex;
						continue;
					}

					//	underlying must always be at index 0

					if(rowObject.InnerOSRecord.RecordId == origRecordOrder[0])
					{
						lastOptionalRowIndex		= rowIndex;
						continue;
					}

					//	everything else is written in order in the array

					recordOrder.Add(rowObject.InnerOSRecord.RecordId);
				}

				//	insert the total row if not 0

				if(totalRowId != 0)
					recordOrder.Add(totalRowId);

                if (lastOptionalRowIndex != 0)
                    src.MoveRowToLocation(lastOptionalRowIndex, 0);

				//	insert total row

				if(totalRowIndex != 0)
				{
					src.MoveRowToLocation(totalRowIndex, src.Rows.Count - 1);
				}

				//	return the index array

				return (long[]) recordOrder.ToArray(typeof(long));
			}

		/// <summary>
		/// Rebuilds the record order from the grid after a drag: underlying rows first, then
		/// options and other rows in their new grid order, then total rows. For example, grid U1,
		/// O2, T3, O4, U5 gives U1, U5, O2, O4, T3.
		/// </summary>
		private long[] CalculateNewRecordOrder(OSRecordSetProxy rs, GridControl src)
			{
				//	get the original sequence

				long[] origRecordOrder				= rs.GetRecordOrder();

				if(origRecordOrder == null && origRecordOrder.Length == 0)
					return null;

				//	build the new sequence (from collecting all subset of indices in the sequence,
				//	in the order they appear in the new sequence)

				ArrayList recordOrderUnderlyings	= new ArrayList();
				ArrayList recordOrderOptions		= new ArrayList();
				ArrayList recordOrderTotals			= new ArrayList();

				//	go over all rows

				for(int rowIndex = 0; rowIndex < src.Rows.Count; rowIndex++)
				{
					//	the record at this row

					IOSRow rowObject				= getRowObject(src.Rows[rowIndex].ExtId);

					//	underlying always go on top

					if(rowObject.IsUnderlyingRow)
					{
						recordOrderUnderlyings.Add(rowObject.InnerOSRecord.RecordId);
						continue;
					}

					//	total r

					if(rowObject.IsTotalRow)
					{
						recordOrderTotals.Add(rowObject.InnerOSRecord.RecordId);
						continue;
					}

					//	everything else is written in order in the array

					recordOrderOptions.Add(rowObject.InnerOSRecord.RecordId);
				}

				//	compose the whole array

				ArrayList newRecordOrder			= new ArrayList();
				newRecordOrder.AddRange(recordOrderUnderlyings);
				newRecordOrder.AddRange(recordOrderOptions);
				newRecordOrder.AddRange(recordOrderTotals);

				//	return the index array

				return (long[]) newRecordOrder.ToArray(typeof(long));
			}

		/// <summary>
		/// Moves grid rows to match the record set's order. For each target index it scans forward
		/// for the row holding that record id and moves it up. Rows above the target are already
		/// placed, so the scan starts at the target index.
		/// </summary>
		private void ApplyRecordOrderToGrid(OSRecordSetProxy rs, GridControl grid)
			{
				long[] recordOrder					= rs.GetRecordOrder();

				for(int destRowIndex = 0; destRowIndex < recordOrder.Length; destRowIndex++)
				{
					//	get the record id

					long id							= recordOrder[destRowIndex];

					for(int scanRowIndex = destRowIndex; scanRowIndex < myGrid.Rows.Count; scanRowIndex++ )
					{
						IOSRow rowObject			= getRowObject(scanRowIndex);

						if(rowObject.InnerOSRecord.RecordId != id)
							continue;

						//	found the row with that record

						if(scanRowIndex == destRowIndex)
							break;

						//	move that row to the target position

						grid.MoveRowToLocation(scanRowIndex, destRowIndex);
					break;
					}
				}
			}

		/// <summary>
		/// After a row drop, the record order is derived from the grid, stored in the record set,
		/// and applied back, so underlyings move to the top and totals to the bottom.
		/// </summary>
		protected void GridRowDndFinishedHandler(GridControl src)
			{
				long[] recordOrder = CalculateNewRecordOrder(myRecordSet, src);

				myRecordSet.SetRecordOrder(recordOrder);

				ApplyRecordOrderToGrid(myRecordSet, src);

				SubmitUndo("row reordering");
			}

		#endregion	Row Drag and Drop

		#region	Column Drag and Drop

		protected void GridColumnDndFinishedHandler(GridControl src)
			{
				SubmitUndo("change columns");
			}

		#endregion	Column Drag and Drop

		protected void GridRowResizingFinishedHandler(GridControl src)
			{
				SubmitUndo("resize row");
			}

		protected void GridColumnResizingFinishedHandler(GridControl src)
			{
				SubmitUndo("resize column");
			}

		/// <summary>
		/// A click on a row header toggles the row's active flag and redraws only that header cell.
		/// Out-of-range indices and empty rows are left for the grid to handle.
		/// </summary>
		private void GridRowHeaderClickHandler(GridControl source, GridControl.GenericGridPositionInfoEventArgs eventArgs)
			{
				int rowIndex				= eventArgs.PosInfo.rowIndex;

				if(!(0 <= rowIndex && rowIndex < myGrid.Rows.Count))
					return;

				IOSRow rowObject			= getRowObject(rowIndex);

				if(rowObject != null)
				{
					rowObject.IsActive		= !rowObject.IsActive;
					myGrid.InvalidateRowHdrCell(rowIndex);

					eventArgs.IsHandled		= true;
				}
			}

		//	Column Set Changed Event

		//	Changer

		public string CurrentColumnSetName
			{
				// A column layout that matches no stored set reports the custom label instead of
				// an empty name.
				get
					{
						string curColSetName				= getCurColumnCollection(true).Name;

						if(curColSetName.Length == 0)
							curColSetName					= "[Custom column set]";

						return curColSetName;
					}

				// The custom label, unknown names and a set with the same content as the current
				// columns change nothing. Otherwise the named set replaces the columns and submits
				// an undo step.
				set
					{
						if(value == "[Custom column set]")
							return;

						OSColumnCollection current			= myColumnManager[value];

						if(current == null)
							return;

						OSColumnCollection currentColSet	= getCurColumnCollection();

						if(currentColSet.IsEqualContent(current))
							return;

						CreateColumnsFromCollectionName(value);
					}
			}

		//	Event

		public event ColumnSetChangedHandler ColumnSetChanged
			{
				add		{myColumnSetChanged += value;}
				remove	{myColumnSetChanged -= value;}
			}

		protected void OnColumnSetChanged(string columnSetName)
			{
				if(myColumnSetChanged != null)
					myColumnSetChanged(this, columnSetName);
			}

		#endregion	Theme and Column Management

		//	Grid Event Handlers

		#region	Grid Gui Event Handlers

		//	selected row, row index

		private	IOSRow getSelectedOSRow()
			{
				return getRowObject(myGrid.SelectedRow);
			}

		private	IOSRow[] getSelectedOSRows()
			{
				ArrayList rows						= new ArrayList();

				foreach(int rowIndex in myGrid.GetSelectedRows(false).Array)
				{
					IOSRow rowObject				= getRowObject(rowIndex);

					if(rowObject != null)
						rows.Add(rowObject);
				}

				return (IOSRow[]) rows.ToArray(typeof(IOSRow));
			}

		/// <summary>
		/// Selected rows that are option rows; empty rows and rows of other kinds are skipped.
		/// </summary>
		private IOSRow[] getSelectedOSOptionRows()
			{
				ArrayList selOptions				= new ArrayList();

				foreach(int rowIndex in myGrid.GetSelectedRows(false).Array)
				{
					IOSRow rowObject				= getRowObject(rowIndex);

					if(rowObject == null)
						continue;

					if(!rowObject.IsOptionRow)
						continue;

					selOptions.Add(rowObject);
				}

				return (IOSRow[]) selOptions.ToArray(typeof(IOSRow));
			}

		//	Mouse Event Handling

		private void gridMouseDownHandler(Object sender, MouseEventArgs e)
			{
				//	double click on column header
				//	-> sort

				SPositionInfo posInfo		= myGrid.GetPositionInfo(e.X, e.Y);
	
				// Only a double-click on a header, away from a column's resize edge, sorts. Each
				// such sort flips the direction for the next one, whichever column it hits.
				if(posInfo.isColValid && posInfo.isOverHeader && !posInfo.isColRightEdge)
				{
					if(e.Clicks == 2)
					{
						Sort(posInfo, isSortAscending);
						isSortAscending		= !isSortAscending;
					}
				}

				//	Everything else involves GridControl so we are more or less done.
			}

		private void gridMouseMoveHandler(Object sender, MouseEventArgs e)
			{
				SPositionInfo posInfo		= myGrid.GetPositionInfo(e.X, e.Y);

				string s					= "";

				if(posInfo.isOverCell)
				{
					IOSRow row				= getRowObject(posInfo.rowIndex);

					if(row != null)
					{
						if(posInfo.colExtId != null)
						{
							SOSColumn col	= (SOSColumn)posInfo.colExtId;

							s				= row.GetCellToolTip(col);
						}
					}
				}

				// SetToolTip is called only when the text changes, so moving within one cell does
				// not reset the tooltip.
				if(s != myLastGridToolTipText)
				{
					myGridToolTip.SetToolTip(myGrid, s);
					myLastGridToolTipText	= s;
				}
			}

		/// <summary>
		/// The clicked menu item's text is written as the update mode into the U field of every
		/// selected non-empty row.
		/// </summary>
		private void OnSetTheoreticalPriceMode(object source, EventArgs ea)
			{
				MenuItem miSource		= source as MenuItem;

				foreach(IOSRow row in GetSelectedRowObjects(false))
				{
					IOSRecord rec		= row.InnerOSRecord;

					if(rec == null)
						continue;

					if(rec is OSEmptyRecord)
						continue;

					rec.UpdateFieldValue(OSFields.U, miSource.Text);
				}

			}

		/// <summary>
		/// Returns the mode shared by all selected rows, or an empty string when they differ or
		/// nothing is selected; the context menu checks the item that matches.
		/// </summary>
		private string getSelectedTheoreticalPriceMode()
			{
				string mode			= null;

				foreach(IOSRow row in GetSelectedRowObjects(false))
				{
					IOSRecord rec	= row.InnerOSRecord;

					string rowMode	= rec.ReadFormattedFieldValue(OSFields.U, InPrintPage);

					if(mode == null)
					{
						mode		= rowMode;
					}
					else
					{
						if(mode != rowMode)
							return "";
					}
				}

				return mode == null ? "" : mode;
			}

		//	Column Management	

		public string[] GetAllColumnSetNames()
			{
				return myColumnManager.GetAllColumnSetNames();
			}

		//	cmenu -- named column selection

		private void cmenuQuickSetColumns(object sender, EventArgs e)
			{
				MenuItem selMenuItem	= (MenuItem) sender;
				string colName			= selMenuItem.Text;

				CreateColumnsFromCollectionName(colName);
			}

		//	cmenu -- custom column selection

		private void cmenuSelectColumns(object sender, EventArgs e)
			{
				ChooseColumns();
			}

		//	column menu items -- "quick columns"

		public MenuItem[]	GetQuickSetColumnsMenuItems()
			{
				// One item per stored set, sorted by name. The set whose content matches the
				// current columns is checked.
				string[] colNames				= myColumnManager.GetAllColumnSetNames();
				Array.Sort(colNames);
				MenuItem[] result				= new MenuItem[colNames.Length];

				OSColumnCollection curCols		= getCurColumnCollection();

				int j							= 0;

				foreach(string colName in colNames)
				{
					result[j]					= new MenuItem(colName, new EventHandler(cmenuQuickSetColumns));
					result[j].Checked			= curCols.IsEqualContent(myColumnManager[colName]);
					j++;
				}

				return result;
			}

		//	column menu items -- whole package

		private	MenuItem[]	getColumnMenuItems(SPositionInfo posInfo)
			{
				//	build

				MenuItem[] miQuickSet			= GetQuickSetColumnsMenuItems();
				MenuItem miCustom				= new MenuItem("Customize...", new EventHandler(cmenuSelectColumns));

				//	pack

				bool hasQuickSetItems			= miQuickSet.Length > 0;
				// The result holds the quick items, a separator and Customize, or only Customize
				// when no sets are stored. For example, three sets give five items.
				int packSz						= hasQuickSetItems ? miQuickSet.Length + 2 : 1;
				MenuItem[] miPack				= new MenuItem[packSz];

				if(hasQuickSetItems)
				{
					miQuickSet.CopyTo(miPack, 0);
					miPack[packSz - 2]			= new MenuItem("-");
				}

				miPack[packSz - 1]				= miCustom;

				//	return

				return miPack;
			}

		public MenuItem[]	GetColumnMenuItems()
			{
				return getColumnMenuItems(myGrid.SelectedCellPositionInfo);
			}

		/// <summary>
		/// Always returns true, so the Columns menu is never hidden.
		/// </summary>
		private	bool appendColumnMenuItems(MenuItem item, SPositionInfo posInfo)
			{
				item.MenuItems.AddRange(getColumnMenuItems(posInfo));
				return true;
			}

		/// <summary>
		/// The three collectors below scan selected rows in index order and keep base records with
		/// a user DTE, a user strike or a non-zero quantity. The context menu enables its Clear
		/// items from their counts.
		/// </summary>
		private		OSRecordBase[]		getSelectedRecordsWithUserDefinedDte()
			{
				ArrayList records					= new ArrayList();

				foreach(int rowIndex in myGrid.GetSelectedRows(false).SortedArray)
				{
					IOSRow row							= myGrid.Rows[rowIndex].ExtId as IOSRow;
					OSRecordBase rooRec					= row.InnerOSRecord as OSRecordBase;
					
					if(rooRec == null)
						continue;

					if(!rooRec.IsUserDTE)
						continue;

					records.Add(rooRec);
				}

				return (OSRecordBase[]) records.ToArray(typeof(OSRecordBase));
			}

		private OSRecordBase[] getSelectedRecordsWithUserDefinedStrike()
			{
				ArrayList rows						= new ArrayList();

				foreach(int rowIndex in myGrid.GetSelectedRows(false).SortedArray)
				{
					IOSRow row							= myGrid.Rows[rowIndex].ExtId as IOSRow;
					OSRecordBase rooRec					= row.InnerOSRecord as OSRecordBase;

					if(rooRec == null)
						continue;

					if(!rooRec.IsUdfStrike)
						continue;

					rows.Add(rooRec);
				}

				return (OSRecordBase[]) rows.ToArray(typeof(OSRecordBase));
			}

		//	Position Quantities

		private OSRecordBase[]	getSelectedRecordsWithPositionQtys()
			{
				ArrayList selRecs					= new ArrayList();

				foreach(int rowIndex in myGrid.GetSelectedRows(false).SortedArray)
				{
					IOSRow row						= myGrid.Rows[rowIndex].ExtId as IOSRow;
					OSRecordBase record				= row.InnerOSRecord as OSRecordBase;

					if(record == null)
						continue;

					if(!(record.PositionQuantity != 0))
						continue;

					selRecs.Add(record);
				}

				return (OSRecordBase[]) selRecs.ToArray(typeof(OSRecordBase));
			}

		private	OSFuturesRecord[] GetSelectedUnderlyings()
			{
				ArrayList result				= new ArrayList();

				foreach(int rowIndex in myGrid.GetSelectedRows(false).SortedArray)
				{
					IOSRow row					= getRowObject(rowIndex);

					if(row.IsUnderlyingRow)
						result.Add(row.InnerOSRecord);
				}

				return (OSFuturesRecord[]) result.ToArray(typeof(OSFuturesRecord));
			}

		private string[] getSelectedSymbolNames()
			{
				ArrayList result					= new ArrayList();

				foreach(int rowIndex in myGrid.GetSelectedRows(false).SortedArray)
				{
					IOSRow osRow					= myGrid.Rows[rowIndex].ExtId as IOSRow;
					OSRecordBase record				= osRow.InnerOSRecord as OSRecordBase;

					if(record == null)
						continue;

					if(record.InnerInstrument == null)
						continue;

					result.Add(record.InnerInstrument.Symbol);
				}

				return (string[]) result.ToArray(typeof(string));
			}

		/// <summary>
		/// isFuturesOnly is true when every selected instrument is a FUTURE, and also when nothing
		/// with an instrument is selected.
		/// </summary>
		private void getSelectedSymbolNames(out string[] symbolNames, out bool isFuturesOnly)
			{
				ArrayList result					= new ArrayList();
				bool hasOptions						= false;

				foreach(int rowIndex in myGrid.GetSelectedRows(false).SortedArray)
				{
					IOSRow osRow					= myGrid.Rows[rowIndex].ExtId as IOSRow;
					OSRecordBase record				= osRow.InnerOSRecord as OSRecordBase;

					if(record == null)
						continue;

					if(record.InnerInstrument == null)
						continue;

					result.Add(record.InnerInstrument.Symbol);
					hasOptions						= hasOptions || record.InnerInstrument.InstrumentType != InstrumentType.FUTURE;
				}

				symbolNames							= (string[]) result.ToArray(typeof(string));
				isFuturesOnly						= !hasOptions;
			}

		/// <summary>
		/// Non-null only when exactly one row is selected, that row is an underlying, and it is not
		/// already row 0.
		/// </summary>
		private	OSFuturesRecord	GetSelectedUnderlyingNotOnTop()
			{
				int[] sortedSelIdxs	= myGrid.GetSelectedRows(false).SortedArray;

				if(sortedSelIdxs.Length != 1)
					return null;

				if(sortedSelIdxs[0] == 0)
					return null;

				IOSRow row			= getRowObject(sortedSelIdxs[0]);

				if(row == null || !row.IsUnderlyingRow)
					return null;

				return row.InnerOSRecord as OSFuturesRecord;
			}

		private	bool CanMoveSelectedUnderlyingToTheTop()
			{
				return GetSelectedUnderlyingNotOnTop() != null;
			}

		//	Moves the selected underlying row to the top.
		//	Preserves record ordering but changes the underlying index.

		private bool moveSelectedUnderlyingToTheTop()
			{
				if(!CanMoveSelectedUnderlyingToTheTop())
					return false;

				// Moving by minus the row index puts the selected row at row 0. The recomputed
				// order keeps all underlyings ahead of options, and the search is then re-pointed
				// at the new first underlier.
				myGrid.MoveRow(myGrid.SelectedRow, -myGrid.SelectedRow);

				long[] recordOrder			= CalculateNewRecordOrder(myRecordSet, myGrid);

				myRecordSet.SetRecordOrder(recordOrder);

				ApplyRecordOrderToGrid(myRecordSet, myGrid);

				myRecordSet.Search.ChangeUnderlying(myRecordSet.FirstUnderlier.Symbol);
				// The stored query follows the new base, so saved control parameters reflect it.
				mySrchQuery					= myRecordSet.FirstUnderlier.Symbol;

				return true;
			}

		//	command

		protected void MoveSelectedUnderlyingToTheTop()
			{
				if(moveSelectedUnderlyingToTheTop())
				{
					myGrid.SelectedRow		= 0;
					SubmitUndo("Set as Base Underlying");
				}
			}

		//*******************************
		//*******************************
		//		GetViewSymbolMenuItems
		//*******************************
		//*******************************

		private	MenuItem[] getViewSymbolMenuItems()
			{
				// With no symbols there are no view items. One symbol uses the single-symbol menu
				// with the futures-only flag; several symbols use the multi-symbol menu.
				string[] symbolNames					= null;
				bool isFuturesOnly						= true;
				getSelectedSymbolNames(out symbolNames, out isFuturesOnly);

				if(symbolNames.Length == 0)
					return new MenuItem[]{};

				if(symbolNames.Length == 1)
					return PopUpMenuManager.Instance.GetMenuItemsForSingle(OSFormTemplate.Instance, symbolNames[0], isFuturesOnly, symbolNames[0]);

				return PopUpMenuManager.Instance.GetMenuItemsForMulti(OSFormTemplate.Instance, symbolNames);
			}

		//*******************************
		//*******************************
		//		Sort Menu
		//*******************************
		//*******************************

		private MenuItem getSortMenuItem(SPositionInfo posInfo)
			{
				// Only field columns get Ascending and Descending items. The click position is
				// kept in cmenuPosInfo because the click handlers receive no position. In every
				// other case the Sort item is disabled.
				MenuItem result							= new MenuItem("Sort");

				if(posInfo.colExtId != null)
				{
					SOSColumn col						= (SOSColumn) posInfo.colExtId;

					if(col.IsRecordField())
					{
						// cell click position

						cmenuPosInfo					= posInfo;

						// build menu item

						string colName					= col.fld.Name;
						MenuItem miAscend				= new MenuItem("Ascending by "+ colName, new EventHandler(miSortAsc_Click));
						MenuItem miDescend				= new MenuItem("Descending by "+ colName, new EventHandler(miSortDesc_Click));

						result.MenuItems.AddRange(new MenuItem[]{miAscend, miDescend});

						return result;
					}
				}

				if(result.MenuItems.Count == 0)
					result.Enabled						= false;

				return result;
			}

		private		void	miSortDesc_Click(object sender, EventArgs e)
			{
				Sort(cmenuPosInfo, false);
			}

		private		void	miSortAsc_Click(object sender, EventArgs e)
			{
				Sort(cmenuPosInfo, true);
			}

		//	DDE Menu

		private	MenuItem getDDEMenuItemEx(SPositionInfo posInfo)
			{
				MenuItem miDDE					= new MenuItem("DDE");
				MenuItem miSelCellsDDE			= new MenuItem("Selected Cells", new EventHandler(cmenuEditCopyAsLink));
				MenuItem miSelCellsHdrDDE		= new MenuItem("Selected Cells With Headers", new EventHandler(cmenuEditCopyAsLinkWithColumnHeaders));

				miDDE.MenuItems.Add(miSelCellsDDE);
				miDDE.MenuItems.Add(miSelCellsHdrDDE);

				return miDDE;
			}

		//	RTD Menu

		private	MenuItem getRtdMenuItemEx(SPositionInfo posInfo)
			{
				// All Symbols copies every row with headers; the other entries copy selected rows
				// or selected cells, with or without headers.
				MenuItem miRtd					= new MenuItem("RTD");

				miRtd.MenuItems.AddRange(new MenuItem[] 
								{
									new MenuItem("All Symbols", new EventHandler(cmenuCopyRtdAll)),
									new MenuItem("Selected Rows", new EventHandler(cmenuCopyRtdSelectedRows)),
									new MenuItem("Selected Rows With Headers", new EventHandler(cmenuCopyRtdSelectedRowsWithHeaders)),
									new MenuItem("Selected Cells", new EventHandler(cmenuCopyRtdSelectedCells)),
									new MenuItem("Selected Cells With Headers", new EventHandler(cmenuCopyRtdSelectedCellsWithHeaders))
								});

				return miRtd;
			}

		private		void	cmenuCopyRtdAll(object sender, EventArgs e)
			{
				CopyRowsToClipboardAsRtdLink(true, false);
			}

		private		void	cmenuCopyRtdSelectedRows(object sender, EventArgs e)
			{
				CopyRowsToClipboardAsRtdLink(false, true);
			}

		private		void	cmenuCopyRtdSelectedRowsWithHeaders(object sender, EventArgs e)
			{
				CopyRowsToClipboardAsRtdLink(true, true);
			}

		private		void	cmenuCopyRtdSelectedCells(object sender, EventArgs e)
			{
				CopySelectionToClipboardAsRtdLink(false);
			}

		private		void	cmenuCopyRtdSelectedCellsWithHeaders(object sender, EventArgs e)
			{
				CopySelectionToClipboardAsRtdLink(true);
			}

		//*******************************

		private		void	cmenuEditCopyAsText(object sender, EventArgs e)
			{
				CopySelectionToClipboardAsText();
			}
		private		void	cmenuEditCopyAsLink(object sender, EventArgs e)
			{
				// The fixed prefix and suffix are wrapped around each encoded cell link.
				CopySelectionToClipboardAsLink(@"=FSDDE|Quote!'", @"'", false);
			}

		private		void	cmenuEditCopyAsLinkWithColumnHeaders(object sender, EventArgs e)
			{
				CopySelectionToClipboardAsLink(@"=FSDDE|Quote!'", @"'", true);
			}

		private		void	cmenuEditCopyAsRtdLink(object sender, EventArgs e)
			{
				CopySelectionToClipboardAsRtdLink(false);
			}
		private		void	cmenuEditCopyAsRtdLinkWithColumnHeaders(object sender, EventArgs e)
			{
				CopySelectionToClipboardAsRtdLink(true);
			}

		//*******************************
		//	Context Menu
		//*******************************

		public	MenuItem[] GetContextMenuItems(SPositionInfo posInfo)
			{
				// The menu is rebuilt for every right-click from the current selection; the flags
				// below enable or disable most of the items.
				IOSRow[] selRows			= getSelectedOSOptionRows();

				int[] sortedSelRowIndices	= myGrid.GetSelectedRows(false).SortedArray;

				// With no selected row, neither the first nor the last row counts as covered.
				bool coversFirstRow			= sortedSelRowIndices.Length > 0 && sortedSelRowIndices[0] == 0;
				bool coversLastRow			= sortedSelRowIndices.Length > 0 && sortedSelRowIndices[sortedSelRowIndices.Length - 1] == myGrid.Rows.Count - 1;

				bool hasUdDteRows			= getSelectedRecordsWithUserDefinedDte().Length > 0;
				bool hasUdStrikeRows		= getSelectedRecordsWithUserDefinedStrike().Length > 0;
				bool hasPosQtyRows			= getSelectedRecordsWithPositionQtys().Length > 0;

				#region	Menu Item Building
				//*******************************
				//	Menu Item Building
				//*******************************

				//	User Defined DTE

				MenuItem miClearDTEMenu		= new MenuItem("Clear");
				miClearDTEMenu.Click		+= new EventHandler(OnClearUserDefinedDTE_Click);
				miClearDTEMenu.Enabled		= hasUdDteRows;

				MenuItem miSetDTEMenu		= new MenuItem("Offset");
				miSetDTEMenu.Click			+= new EventHandler(OnUpdateUserDefinedDTE_Click);
				miSetDTEMenu.Enabled		= selRows.Length > 0;

				MenuItem miUpdDTEMenu		= new MenuItem("Set");
				miUpdDTEMenu.Click			+= new EventHandler(OnSetUserDefinedDTE_Click);
				miUpdDTEMenu.Enabled		= selRows.Length > 0;

				MenuItem miDTEMenu			= new MenuItem("User Defined DTE");
				miDTEMenu.MenuItems.Add(miUpdDTEMenu);
				miDTEMenu.MenuItems.Add(miSetDTEMenu);
				miDTEMenu.MenuItems.Add(miClearDTEMenu);

				//	User Defined Strike

				MenuItem miSetUdfStrikeMenu	= new MenuItem("Set");
				miSetUdfStrikeMenu.Click	+= new EventHandler(OnSetUserDefinedStrike_Click);

				MenuItem miClrUdfStrikeMenu	= new MenuItem("Clear");
				miClrUdfStrikeMenu.Click	+= new EventHandler(OnClearUserDefinedStrike_Click);
				miClrUdfStrikeMenu.Enabled	= hasUdStrikeRows;

				MenuItem miUdfStrikeMenu	= new MenuItem("User Defined Strike");
				miUdfStrikeMenu.MenuItems.Add(miSetUdfStrikeMenu);
				miUdfStrikeMenu.MenuItems.Add(miClrUdfStrikeMenu);

				//	Position Quantities

				MenuItem miSetQtyMenu		= new MenuItem("Set");
				miSetQtyMenu.Click			+= new EventHandler(OnSetQty_Click);

				MenuItem miClearQtyMenu		= new MenuItem("Clear");
				miClearQtyMenu.Click		+= new EventHandler(OnClearQty_Click);
				miClearQtyMenu.Enabled		= hasPosQtyRows;

				MenuItem miQtyMenu			= new MenuItem("Qty");
				miQtyMenu.MenuItems.Add(miSetQtyMenu);
				miQtyMenu.MenuItems.Add(miClearQtyMenu);

				//	Clear of Rows

				MenuItem miClearRowMenu		= new MenuItem("Clear Row" + (selRows.Length > 1 ? "s" : ""));
				miClearRowMenu.Click		+= new EventHandler(OnClearRow_Click);
				// Clear and Delete are disabled when nothing is selected or the selection touches
				// the first or last grid row; Duplicate is disabled only for the last row.
				miClearRowMenu.Enabled		= sortedSelRowIndices.Length > 0 && (!coversFirstRow && !coversLastRow);

				//	Delete of Rows

				MenuItem miDeleteRowMenu	= new MenuItem("Delete Row" + (selRows.Length > 1 ? "s" : ""));
				miDeleteRowMenu.Click		+= new EventHandler(OnDeleteRow_Click);
				miDeleteRowMenu.Enabled		= sortedSelRowIndices.Length > 0 && (!coversFirstRow && !coversLastRow);

				//	Duplication of Rows

				MenuItem miDuplicateRowMenu	= new MenuItem("Duplicate Row" + (selRows.Length > 1 ? "s" : ""));
				miDuplicateRowMenu.Click	+= new EventHandler(OnDuplicateRow_Click);
				miDuplicateRowMenu.Enabled	= sortedSelRowIndices.Length > 0 && !coversLastRow;

				//	Insertion of Rows

				MenuItem miSetAsBaseMenu	= new MenuItem("Set as Base Underlying");
				miSetAsBaseMenu.Click		+= new EventHandler(OnMoveUnderlyingToTheTop_Click);
				miSetAsBaseMenu.Enabled		= CanMoveSelectedUnderlyingToTheTop();

				MenuItem miInsertMenu		= new MenuItem("Insert Options");
				miInsertMenu.Click			+= new EventHandler(OnInsertRow_Click);
				// Option inserts need search results and may not target a selection that includes
				// the first row.
				miInsertMenu.Enabled		= myRecordSet.ValidOptionSymbolNames.Length > 0 && !coversFirstRow;

				MenuItem miInsertMYMenu		= new MenuItem("Insert Options for MY");
				foreach (string root in myRecordSet.Search.RootMYs)
				{
					MenuItem miInsertMY		= new MenuItem(root);
					miInsertMY.Click		+= new EventHandler(OnInsertMYRow_Click);
					miInsertMYMenu.MenuItems.Add(miInsertMY);
				}
				miInsertMYMenu.Enabled		= miInsertMYMenu.MenuItems.Count > 0 && !coversFirstRow;

				MenuItem miInsertMenuByUnderlying	= new MenuItem("Insert Options for Underlying");
				foreach(string rootUnderlying in myRecordSet.Search.RootUnderlyings)
				{
					MenuItem miInsertRowForUnderlying	= new MenuItem(rootUnderlying);
					miInsertRowForUnderlying.Click		+= new EventHandler(OnInsertRowForUnderlying_Click);
					miInsertMenuByUnderlying.MenuItems.Add(miInsertRowForUnderlying);
				}
				miInsertMenuByUnderlying.Enabled		= miInsertMenuByUnderlying.MenuItems.Count > 0 && !coversFirstRow;

				MenuItem miInsertFutMenu			= new MenuItem("Insert Futures");
				foreach(string rootUnderlying in myRecordSet.Search.RootFutures)
				{
					MenuItem miInsertFut			= new MenuItem(rootUnderlying);
					miInsertFut.Click				+= new EventHandler(OnInsertFutures_Click);
					miInsertFutMenu.MenuItems.Add(miInsertFut);
				}

				MenuItem miInsertEmptyRowMenu		= new MenuItem("Insert Empty Row");
				miInsertEmptyRowMenu.Click			+= new EventHandler(OnInsertEmptyRow_Click);

				//	Update Mode

				MenuItem miUpdModeMenu		= new MenuItem("Update Mode");
				// Disabled only when exactly one row is selected and it is the last row.
				miUpdModeMenu.Enabled		= sortedSelRowIndices.Length != 1 || !coversLastRow;

				string selTUMode			= getSelectedTheoreticalPriceMode();

				// A selection containing options offers every mode; otherwise only the modes for
				// non-option rows are offered.
				foreach(OSTheoreticalPriceMode tpMode in (selRows.Length > 0) ? OSTheoreticalPriceMode.All : OSTheoreticalPriceMode.AllForNonOption)
				{
					MenuItem miTUSubMenu	= new MenuItem(tpMode.Description, new EventHandler(OnSetTheoreticalPriceMode));
					miTUSubMenu.Checked		= tpMode.Description == selTUMode;
					miUpdModeMenu.MenuItems.Add(miTUSubMenu);
				}

				//	Column Management

				MenuItem miColumnsMenu		= new MenuItem("Columns");

				if(!appendColumnMenuItems(miColumnsMenu, posInfo))
					miColumnsMenu.Visible	= false;

				MenuItem miAbbreviatedMenu	= new MenuItem("Abbreviated Column Names", new EventHandler(cmenuToggleAbbreviatedColumnHeaders));
				miAbbreviatedMenu.Checked	= AbbreviatedColumnHeaders;

				//	Copy stuff

				MenuItem miCopyAsText		= new MenuItem("Copy as Text", new EventHandler(cmenuEditCopyAsText));
				MenuItem miCopyAsDDE		= getDDEMenuItemEx(posInfo);
				MenuItem miCopyAsRTD		= getRtdMenuItemEx(posInfo);

				//	Export and Import

				MenuItem miExport			= new MenuItem("Export");
				miExport.Click				+= new EventHandler(miExport_Click);
				miExport.Enabled			= myRecordSet.IsReady;

				MenuItem miImport			= new MenuItem("Import");
				miImport.Click				+= new EventHandler(miImport_Click);

				//	Sorting Menu

				MenuItem miSortMenu			= getSortMenuItem(posInfo);

				//	Display Settings Menu

				DisplaySettingsMenuItem miDsMenu	= new DisplaySettingsMenuItem("Display Settings...", new EventHandler(OnMenuDisplaySettings), EOSPropertiesPage.PositionPage);
				DisplaySettingsMenuItem miCsMenu	= new DisplaySettingsMenuItem("Calculation Settings...", new EventHandler(OnMenuDisplaySettings), EOSPropertiesPage.CalculationProperies);
				#endregion

				//	pack menus

				MenuItem[] miPack			= new MenuItem[]
												{
													miUpdModeMenu,
													miDTEMenu,
													miUdfStrikeMenu,
													miQtyMenu,
													new MenuItem("-"),
													miSetAsBaseMenu,
													miInsertFutMenu,
													miInsertMenu,
													miInsertMYMenu,
													miInsertMenuByUnderlying,
													miInsertEmptyRowMenu,
													new MenuItem("-"),
													miClearRowMenu,
													miDeleteRowMenu,
													miDuplicateRowMenu,
													new MenuItem("-"),
													miCopyAsText,
													miCopyAsDDE,
													miCopyAsRTD,
													new MenuItem("-"),
													miExport,
													new MenuItem("-"),
													miColumnsMenu,
													miAbbreviatedMenu,
													miSortMenu,
													new MenuItem("-"),
													miDsMenu,
													miCsMenu
												};

				//	additional OS View {} and View Symbol menus (optional)

				MenuItem[] miViews			= getViewSymbolMenuItems();

				// A View submenu and a separator are prepended only when the selection has
				// instrument symbols.
				if(miViews.Length == 0)
					return miPack;

				//	prepend the view items

				ArrayList miResult			= new ArrayList();

				miResult.Add(new MenuItem("View", miViews));
				miResult.Add(new MenuItem("-"));
				miResult.AddRange(miPack);

				return (MenuItem[]) miResult.ToArray(typeof(MenuItem));
			}

		private void miImport_Click(object sender, EventArgs e)
			{
				OnImport();
			}

		private void miExport_Click(object sender, EventArgs e)
			{
				OnExport();
			}

		private void cmenuToggleAbbreviatedColumnHeaders(object sender, EventArgs e)
			{
				AbbreviatedColumnHeaders	= !AbbreviatedColumnHeaders;
			}

		//*******************************

		public	ContextMenu GetContextMenu(SPositionInfo posInfo)
			{
				return new ContextMenu(GetContextMenuItems(posInfo));
			}

		// DISPLAY SETTING

		public void OnMenuDisplaySettings(object sender, EventArgs e)
			{
				// Opens the property dialog on the page named by the menu item, or on the position
				// page by default. The edited theme is applied only when the dialog returns true.
				ThemeRecord theme				= Theme;

				EOSPropertiesPage	page		= EOSPropertiesPage.PositionPage;

				if(sender is DisplaySettingsMenuItem)
					page						= ((DisplaySettingsMenuItem)sender).PropertyPage;

				if(OSPropertyDialog.Execute(myGrid, ParentForm, ref theme, page))
					Theme						= theme;
			}

		/// <summary>
		/// Walks up the parent chain from the grid to the first Form. Returns null when the grid is
		/// not on a form.
		/// </summary>
		public Form ParentForm
			{
				get
					{
						//	get the top-most control

						Control c						= myGrid;

						//	loop up the containing form

						while(true)
						{
							Form f						= c as Form;

							if(f != null)
								return f;

							c							= c.Parent;

							if(c == null)
								return null;
						}
					}
			}

		public OSForm OSParentForm
			{
				get
					{
						return ParentForm as OSForm;
					}
			}

		//	this function determines the nth rank when to switch from
		//	alternate color back to the default color.

		private int GetAltColorRestartIndex(int forIndex)
			{
				// Returns 1 for every index.
				return 1;
			}

		#region		Printing

		/// <summary>
		/// Printable whenever the grid has a non-empty row; the print flags are not consulted.
		/// </summary>
		public		bool	HasDataToPrint(WSPrintFlags wsPrintFlags)
			{
				return  myGrid.HasNonEmptyRow;
			}

		/// <summary>
		/// Each row object freezes its data for printing, and so does the test control when shown.
		/// DropSnapshot, called from EndPrint, releases both.
		/// </summary>
		private void CreateSnapshot()
			{
				//	link OS record based snap shot data to grid

				for(int i = 0; i <= myGrid.Rows.Count - 1; i++)
				{
					IOSRow rowObject		= getRowObject(i);
					rowObject.CreateSnapshot();
				}

				if(ParentOSControl.ShowTest)
					ParentOSControl.TestControl.CreateSnapshot();
			}

		/// <summary>
		/// The position page is on by default, and the simulation grid and chart follow their
		/// visibility. Only a single-source print with a visible simulation pane asks the user,
		/// with those defaults preselected. The answer replaces all three flags, and the simulation
		/// panes still require visibility.
		/// </summary>
		private void selectPrintingPanes(bool isSingleDataSourcePrint)
			{
				myPrintPositionPage				= true;
				myPrintSimulationGrid			= ParentOSControl.TestControl != null && ParentOSControl.TestControl.GridVisible;
				myPrintSimulationChart			= ParentOSControl.TestControl != null && ParentOSControl.TestControl.ChartVisible;

				if(!isSingleDataSourcePrint)
					return;

				if(!myPrintSimulationGrid &&
					!myPrintSimulationChart)
					return;
	
				//	pane names

				string[] paneNames				= new string[]{"Position Pane", "Analytic Grid", "Analytic Chart"};

				//	checkbox states

				ArrayList defChkStatesList		= new ArrayList();
				defChkStatesList.Add(0);

				if(myPrintSimulationGrid)
					defChkStatesList.Add(1);

				if(myPrintSimulationChart)
					defChkStatesList.Add(2);

				//	have the user choose wanted export panes

				int[] defCheckStates			= (int[]) defChkStatesList.ToArray(typeof(int));
				int[] panesToExport				= InputBox.ChooseMulti	(
																			"OS Panes to Print",
																			paneNames,
																			defCheckStates,
																			ParentForm
																		);

				//	update wanted export states

					myPrintPositionPage				
						= myPrintSimulationChart
						= myPrintSimulationGrid
						= false;

					foreach(int exportPaneIndex in panesToExport)
					{
						if(exportPaneIndex == 0)
							myPrintPositionPage		= true;
						if(exportPaneIndex == 1)
							myPrintSimulationGrid	= ParentOSControl.TestControl.GridVisible;
						if(exportPaneIndex == 2)
							myPrintSimulationChart	= ParentOSControl.TestControl.ChartVisible;
					}
			}

		/// <summary>
		/// Returns the first pending stage in the fixed order position page, grid, chart, or
		/// Finished when none is pending.
		/// </summary>
		private EPrintingProgress getPrintingProgress()
			{
				if(myPrintPositionPage)
					return EPrintingProgress.PositionPage;

				if(myPrintSimulationGrid)
					return EPrintingProgress.SimulationGrid;

				if(myPrintSimulationChart)
					return EPrintingProgress.SimulationChart;

				return EPrintingProgress.Finished;
			}

		private void clearPrintingProgress(EPrintingProgress ppToClear)
			{
				switch(ppToClear)
				{
				case EPrintingProgress.PositionPage:
					myPrintPositionPage			= false;
					break;
				case EPrintingProgress.SimulationGrid:
					myPrintSimulationGrid		= false;
					break;
				case EPrintingProgress.SimulationChart:
					myPrintSimulationChart		= false;
					break;
				}
			}

		/// <summary>
		/// Clears the stage just finished and returns the next pending one, so each pane is printed
		/// at most once per job.
		/// </summary>
		private EPrintingProgress getNextPrintingProgress(EPrintingProgress prevPP)
			{
				clearPrintingProgress(prevPP);
				return getPrintingProgress();
			}

		/// <summary>
		/// Only the position grid needs BeginPrint, so it is called only when the position page is
		/// the first stage.
		/// </summary>
		public		void BeginPrint(PrintEventArgs e, bool isSingleDataSourcePrint)
			{
				selectPrintingPanes(isSingleDataSourcePrint);
				CreateSnapshot();

				myPrintingProgress = getPrintingProgress();

				if(myPrintingProgress == EPrintingProgress.PositionPage)
					myGrid.BeginPrint(e);
			}

		/// <summary>
		/// Prints one page of the current stage. When that stage reports no more pages, the next
		/// stage is chosen and more pages are requested only if one remains. InPrintPage is true
		/// only during this call, so formatting can tell print output from screen output.
		/// </summary>
		public		void PrintPage(PrintPageEventArgs e)
			{
				myInPrintPage					= true;

				try
				{
					if(myPrintingProgress == EPrintingProgress.PositionPage)
					{
						myGrid.PrintPage(e);
					}
					else if(myPrintingProgress == EPrintingProgress.SimulationGrid && ParentOSControl.TestControl != null)
					{
						ParentOSControl.TestControl.PrintGrid(e);
					}
					else if(myPrintingProgress == EPrintingProgress.SimulationChart && ParentOSControl.TestControl != null)
					{
						ParentOSControl.TestControl.PrintChart(e);
					}
					if(!e.HasMorePages)
					{
						myPrintingProgress = getNextPrintingProgress(myPrintingProgress);
						e.HasMorePages = myPrintingProgress != EPrintingProgress.Finished;
					}
				}
				finally
				{
					myInPrintPage	= false;
				}
			}

		public void PrintPage_bak(PrintPageEventArgs e)
			{
				myInPrintPage					= true;

				try
				{
					if(myPrintingProgress == EPrintingProgress.PositionPage)
					{
						myGrid.PrintPage(e);
					}
					else if(myPrintingProgress == EPrintingProgress.SimulationGrid && ParentOSControl.TestControl != null)
					{
						ParentOSControl.TestControl.PrintGrid(e);
					}
					else if(myPrintingProgress == EPrintingProgress.SimulationChart && ParentOSControl.TestControl != null)
					{
						ParentOSControl.TestControl.PrintChart(e);
					}

					if(!e.HasMorePages)
					{
						if(myPrintingProgress == EPrintingProgress.PositionPage && ParentOSControl.ShowTest)
						{
							if(ParentOSControl.TestControl.HasDataToPrint())
							{
								e.HasMorePages				= true;
								myPrintingProgress			= ParentOSControl.TestControl.GridVisible ? EPrintingProgress.SimulationGrid : EPrintingProgress.SimulationChart;
							}
						}
						else if(myPrintingProgress == EPrintingProgress.SimulationGrid && ParentOSControl.ShowTest && ParentOSControl.TestControl.ChartVisible)
						{
							e.HasMorePages				= true;
							myPrintingProgress			= EPrintingProgress.SimulationChart;
						}
					}
				}
				finally
				{
					myInPrintPage	= false;
				}
			}

		public		void EndPrint(PrintEventArgs e)
			{
				myGrid.EndPrint(e);
				myPrintingProgress				= EPrintingProgress.Finished;

				if(ParentOSControl.ShowTest)
					ParentOSControl.TestControl.EndPrint(e);

				DropSnapshot();
			}

		private void DropSnapshot()
			{
				for(int i = 0; i <= myGrid.Rows.Count - 1; i++)
				{
					IOSRow rowObject		= getRowObject(i);
					rowObject.DropSnapshot();
				}

				if(ParentOSControl.ShowTest)
					ParentOSControl.TestControl.DropSnapshot();
			}

		public bool InPrintPage
			{
				get {return myInPrintPage;}
			}
			
		#endregion	Printing

		#region		Status

		internal	CompositeStatus	CompositeStatus
			{
				get {return myCompositeStatus;}
			}

		private	void initCompositeStatus()
			{
				myCompositeStatus					= new CompositeStatus();

				myCompositeStatus.StatusChangedEvent += new StatusChanged(OnCompositeStatusChanged);
			}

		private void deinitCompositeStatus()
			{
				myCompositeStatus.StatusChangedEvent -= new StatusChanged(OnCompositeStatusChanged);
				myCompositeStatus					= null;
			}

		/// <summary>
		/// The first time the composite status has no INIT entry, the download counts as finished;
		/// later status changes are ignored.
		/// </summary>
		private		void	OnCompositeStatusChanged(StatusSource src)
			{
				if(!myDownloadFinished)
				{
					myDownloadFinished			= !myCompositeStatus.Contains(StatusCode.INIT);

					if(myDownloadFinished)
						OnInitialDownloadFinished();
				}
			}

		/// <summary>
		/// Columns are auto-sized once after the first data arrives, so widths fit real values
		/// rather than empty cells.
		/// </summary>
		private	void	OnInitialDownloadFinished()
			{
				if(AutoFitColumns)
					myGrid.AutoSizeAllColumns();
			}

		#endregion	Status

		#region		Grid Structure

		//*******************************
		//	Grid Structure
		//*******************************

		//	Order of Selection

		private IOSRow[] GetSelectedRowObjects(bool fullSelect)
			{
				//	get the selected row indices

				IndexCollection selRowIndices		= myGrid.GetSelectedRows(fullSelect);

				// fullSelect is passed through to the grid, and rows without a row object are
				// dropped.
				ArrayList osRows					= new ArrayList();

				//	collect all non-empty row objects

				for(int i = 0; i < selRowIndices.Count; i++)
				{
					IOSRow rowObject				= getRowObject(selRowIndices[i]);

					if(rowObject != null)
						osRows.Add(rowObject);
				}

				//	return result

				return (IOSRow[]) osRows.ToArray(typeof(IOSRow));
			}

		public		int		GetVisibleColumnIndexFor(RecordField fld)
			{
				// Looks up by the caption currently shown, abbreviated or full.
				return GetVisibleColumnIndexFor(AbbreviatedColumnHeaders ? fld.AbbreviatedCaption : fld.Caption);
			}

		public		int		GetVisibleColumnIndexFor(string fldCaption)
			{
				// Returns -1 when no column has that text or when the column is hidden.
				int index							= myGrid.Columns.IndexFromText(fldCaption);

				if(index >= 0 && myGrid.IsColumnVisible(index))
					return index;
				
				return -1;
			}

		public		IndexCollection	GetVisibleColumnIndices()
			{
				return myGrid.GetVisibleColumnIndices();
			}

		public	void	CloseInPlaceEditor(bool isCanceled)
			{
				if(myGrid != null)
					myGrid.CloseInPlaceEditor(isCanceled);
			}

		private void OnIpeValidateEvent(IInPlaceEditor source, InPlaceEditValidateEvArgs ea)
			{
				// sanity check for the first edit line
				string[] result			= source.GetResult();
				if(result.Length == 1)
				{
					string editResult	= result[0].Trim();

					if(editResult.Length > 0)
					{
						//	need nothing special for this dialog...
					}
				}
			}

		#endregion	Grid Structure

		#region		Record Set Access

		public	IOSRecordSet	RecordSet
			{
				get {return myRecordSet;}
			}

		//	search new search query (does not initialize control)

		private		void	InitializeRecordSet()
			{
				// Rebuilds the record set from the stored query and options.
				InitializeRecordSet(mySrchQuery, myOptSelMode, myNStrikes, myShowAllStrikes, myHideZeroQtyLines);
			}

		//	search new search query (does not initialize control)

		private		void	InitializeRecordSet(OSImportInfo importInfo)
			{
				bool					allStrikes		= myShowAllStrikes;
				OSRecordSet rs							= new OSRecordSet(myKit, Theme.OSOptions, importInfo, myOptSelMode, myNStrikes, allStrikes, myHideZeroQtyLines, OSAValueLinkSource.Instance);

				setRecordSet(rs);
			}

		//	search the current search query (does initialize control)

		private		void	InitializeRecordSet(string srchQry, OSOptionSelectionMode optSelMode, int maxStrikes, bool allStrikes, bool hideZeroQty)
			{
				// Queries are stored encoded and decoded here before the search.
				srchQry							= SymbolNameEncoder.Decode(srchQry);

				OSRecordSet rs					= new OSRecordSet(myKit, Theme.OSOptions, srchQry, optSelMode, maxStrikes, allStrikes, hideZeroQty, OSAValueLinkSource.Instance);

				setRecordSet(rs);
			}

		/// <summary>
		/// Pushes strike count, all-strikes, zero-quantity hiding and selection mode onto the
		/// existing set without a new search. Does nothing when there is no set.
		/// </summary>
		private		void	AmendRecordSet()
			{
				if(myRecordSet == null)
					return;

				myRecordSet.MaxStrikes				= myNStrikes;
				myRecordSet.AllStrikes				= myShowAllStrikes;
				myRecordSet.HideZeroQtyLines		= myHideZeroQtyLines;
				myRecordSet.OptionSelectionMode		= myOptSelMode;
			}

		/// <summary>
		/// A null set detaches and disposes the current set and deletes all rows. The first real
		/// set is wrapped in a proxy and subscribed, and its rows are built at once when it is
		/// already ready. Later sets are swapped inside the same proxy, which keeps the
		/// subscriptions.
		/// </summary>
		private		void	setRecordSet(OSRecordSet recordSet)
			{
				myGrid.SuspendGridStructure();

				if(recordSet == null)
				{
					if(myRecordSet != null)
					{
						myRecordSet.StructureChanged			-= new OSRecordSetEventHandler(OnRecordSet_StructureChanged);
						myRecordSet.PositionQuantityChangedEvent-= new OSRecordSetEventHandler(OnRecordSet_PositionQuantityChanged);
						myRecordSet.Dispose();
						myRecordSet						= null;

						myGrid.DeleteAllRows();
					}
				}
				else
				{
					if(myRecordSet == null)
					{
						myRecordSet						= new OSRecordSetProxy(recordSet, true);

						myRecordSet.StructureChanged	+= new OSRecordSetEventHandler(OnRecordSet_StructureChanged);
						myRecordSet.PositionQuantityChangedEvent
														+= new OSRecordSetEventHandler(OnRecordSet_PositionQuantityChanged);


						if(myRecordSet.IsReady)
							OnRecordSet_StructureChanged(myRecordSet);
					}
					else
					{
						myRecordSet.SetInnerRecordSet(recordSet, true);
					}
				}

				// The stored query is taken from the set, or emptied when there is none. The grid
				// is visible only while a set exists.
				mySrchQuery							= myRecordSet == null ? "" : myRecordSet.SrchQry;
				myGrid.Visible						= myRecordSet != null;

				myGrid.ResumeGridStructure();
			}

		//*************************************
		//	RecordSetDataChangedProxy (Event)
		//*************************************

		//	When Model.PositionQuantity or ReportedPrice changes

		private	void	OnRecordSet_PositionQuantityChanged(IOSRecordSet recordSet)
			{
				//	pass on to the outside OnRecordSetDataChanged (proxy)

				if(myRecordSetDataChangedProxy != null)
					myRecordSetDataChangedProxy(recordSet);
			}

		public event OSRecordSetEventHandler RecordSetDataChangedProxy
			{
				add		{myRecordSetDataChangedProxy	+= value;}
				remove	{myRecordSetDataChangedProxy	-= value;}
			}

		//	When the structure of the records changes
		//	Processing of OSRecordSet.StructureChangedEvent

		private	void	OnRecordSet_StructureChanged(IOSRecordSet source)
			{
				//	Remove all ows

				myGrid.SuspendGridStructure();

				// Every structure change drops all grid rows and appends one row object per record
				// in record order, so the grid mirrors the set. A set that is not ready leaves the
				// grid empty, and the data-changed proxy is notified afterwards.
				deleteRows(0, myGrid.Rows.Count);

				//	add back all rows corresponding to each record

				if(source.IsReady)
				{
					foreach(IOSRecord rec in source.Records)
					{
						//	call the wrapper creator

						appendRow(new OSRow(this, rec));
					}
				}

				//	Redraw

				OnRecordSet_PositionQuantityChanged(source);

				myGrid.ResumeGridStructure();
			}

		#endregion	Record Set Access

		#region		Properties

		public void ApplyControlParams(OSControlParams controlParams)
			{
				ApplyControlParams(controlParams, true);
			}

		/// <summary>
		/// Decodes the query, stores every parameter, and switches the column set and valuation
		/// date when they differ. If allowed, it then rebuilds the set for a new non-blank query or
		/// amends it for changed strike options. A blank query keeps the current one.
		/// </summary>
		public void ApplyControlParams(OSControlParams controlParams, bool applyToRecordSet)
			{
				//	decode symbol name

				controlParams.SearchQuery		= SymbolNameEncoder.Decode(controlParams.SearchQuery);

				//*****************************
				//	identify changed properties (and set to true)
				//*****************************

				//	SearchQuery

				bool changesQuery				= mySrchQuery != controlParams.SearchQuery && controlParams.SearchQuery.Trim() != "";

				//	RecordSet

				bool changesRecordSet			= myNStrikes != controlParams.NStrikes
													|| myShowAllStrikes != controlParams.ShowAllStrikes
													|| myHideZeroQtyLines != controlParams.HideZeroQtyLines
													|| myOptSelMode.Name != controlParams.OptionSelectionMode.Name;

				//*****************************
				//	Apply new properties
				//*****************************

				//	SearchQuery

				if(controlParams.SearchQuery.Trim() != "")
				{
					mySrchQuery					= controlParams.SearchQuery;
					ParentOSControl.Title		= mySrchQuery;
				}

				//	RecordSet

				myNStrikes						= controlParams.NStrikes;
				myShowAllStrikes				= controlParams.ShowAllStrikes;
				myHideZeroQtyLines				= controlParams.HideZeroQtyLines;
				myOptSelMode					= controlParams.OptionSelectionMode;

				//	Column

				if(CurrentColumnSetName != controlParams.CurrentColumnSetName)
					CurrentColumnSetName		= controlParams.CurrentColumnSetName;

				//	Date

				if(UserValuationDate != controlParams.UserValuationDate)
				{
					UserValuationDate			= controlParams.UserValuationDate;
				}

				// A new query rebuilds the set, which already includes the other options, so
				// AmendRecordSet is skipped.
				if(applyToRecordSet && changesQuery)
				{
					InitializeRecordSet();
					return;
				}

				if(applyToRecordSet && changesRecordSet && mySrchQuery.Trim() != "")
					AmendRecordSet();
			}

		/// <summary>
		/// An empty query stays empty and any other query is encoded, mirroring the decode in
		/// ApplyControlParams.
		/// </summary>
		public OSControlParams GetControlParams()
			{
				OSControlParams ctrlParams		= new OSControlParams();

				//	SearchQuery

				ctrlParams.SearchQuery			= mySrchQuery != "" ? SymbolNameEncoder.Encode(mySrchQuery) : mySrchQuery;

				//	RecordSet

				ctrlParams.NStrikes				= myNStrikes;
				ctrlParams.ShowAllStrikes		= myShowAllStrikes;
				ctrlParams.HideZeroQtyLines		= myHideZeroQtyLines;
				ctrlParams.OptionSelectionMode	= myOptSelMode;

				//	Column

				ctrlParams.CurrentColumnSetName	= CurrentColumnSetName;

				//	Date

				ctrlParams.UserValuationDate	= UserValuationDate;

				//	Finish

				return ctrlParams;
			}

		//	Setter/Getter

		public string SrchQuery
			{
				get {return mySrchQuery;}

				// Any new query, even an empty one, rebuilds the record set; a non-empty query
				// also becomes the parent's title.
				set
					{
						if(mySrchQuery == value)
							return;

						mySrchQuery				= value;
						if(mySrchQuery != "")
							ParentOSControl.Title = mySrchQuery;

						InitializeRecordSet();
					}
			}

		//	number of strikes

		public		int		NStrikes
			{
				get {return myNStrikes;}

				// Each of these setters ignores an unchanged value; otherwise it stores the value
				// and amends the current set in place.
				set
					{
						if(myNStrikes == value)
							return;

						myNStrikes = value;
						AmendRecordSet();
					}
			}

		//	all strikes

		public		bool		ShowAllStrikes
			{
				get {return myShowAllStrikes;}

				set
					{
						if(myShowAllStrikes == value)
							return;

						myShowAllStrikes = value;
						AmendRecordSet();
					}
			}

		//	hide zero qty lines

		public		bool		HideZeroQtyLines
			{
				get {return myHideZeroQtyLines;}

				set
					{
						if(myHideZeroQtyLines == value)
							return;

						myHideZeroQtyLines = value;
						AmendRecordSet();
					}
			}

		//	option selection mode

		public		OSOptionSelectionMode		OptionSelectionMode
			{
				get {return myOptSelMode;}

				set
					{
						if(myOptSelMode == value)
							return;

						myOptSelMode = value;
						AmendRecordSet();
					}
			}

		//	user date

		public		DalleZo.Utility.Date		UserValuationDate
			{
				get {return myUserValuationDate;}

				// Real changes are forwarded to the record set and raise ValuationDateChanged.
				set
					{
						if(myUserValuationDate == value)
							return;

						myUserValuationDate = value;

						if(myRecordSet != null)
							myRecordSet.UserValuationDate = myUserValuationDate;

						OnValuationDateChanged(myUserValuationDate);
					}
			}

		public event ValuationDateChangedHandler ValuationDateChanged
			{
				add		{myValuationDateChanged += value;}
				remove	{myValuationDateChanged -= value;}
			}

		protected void OnValuationDateChanged(DalleZo.Utility.Date valuationDate)
			{
				if(myValuationDateChanged != null)
					myValuationDateChanged(this, valuationDate);
			}

		#endregion	Properties

		//-------------------------------
		// User Defined DTE & Strike
		//-------------------------------

		private void OnClearUserDefinedDTE_Click(object sender, EventArgs e)
			{
				// Writing Int32.MinValue clears a user DTE. Events are blocked so the grid
				// rebuilds once, and an undo step is submitted only when something changed.
				myRecordSet.BlockEvents();
				int cnt									= 0;
				foreach(OSRecordBase rooRec in getSelectedRecordsWithUserDefinedDte())
				{
					if(rooRec.IsUserDTE)
					{
						rooRec.UserDTE					= Int32.MinValue;
						cnt++;
					}
				}
				myRecordSet.UnblockEvents(true);
				if (cnt > 0)
					SubmitUndo("Clear user-defined DTE" + (cnt>1 ? "s" : "") );
			}

		private void OnSetUserDefinedDTE_Click(object sender, EventArgs e)
			{
				//	check if there're option selected

				bool hasOptionSelected					= getSelectedOSOptionRows().Length > 0;

				if(!hasOptionSelected)
					return;

				//	present the user with a dialog

				int udDTE								= 0;

				// Accepts 0 to 99999, starting from 0. Cancelling changes nothing.
				if(NumericUpDownDialog.Execute(ParentForm, "DTE Value", ref udDTE, 0, 99999))
					SetSelectedUserDefinedDTEsTo(udDTE);
			}

		private void OnUpdateUserDefinedDTE_Click(object sender, EventArgs e)
			{
				//	check if there're option selected

				bool hasOptionSelected					= getSelectedOSOptionRows().Length > 0;

				if(!hasOptionSelected)
					return;

				// present the user with a dialog

				const int MIN_OFFSET					= -99999;
				const int MAX_OFFSET					= 99999;
				int udDTE								= 0;

				// Offsets range from -99999 to 99999 and are added to each selected option's DTE.
				if(NumericUpDownDialog.Execute(ParentForm, "DTE Offset", ref udDTE, MIN_OFFSET, MAX_OFFSET))
					OffsetSelectedUserDefinedDTEsBy(udDTE);
			}

		//	user-defined dte

			private int SetSelectedUserDefinedDTEsTo(int dte)
			{
				// Block, change, unblock with a rebuild, and submit undo only when at least one
				// record changed; the strike and quantity helpers below follow the same pattern.
				myRecordSet.BlockEvents();
				int cnt						= setSelectedUserDefinedDTEsTo(dte);
				myRecordSet.UnblockEvents(true);
				if (cnt > 0)
					SubmitUndo("Update user-defined DTE" + (cnt>1 ? "s" : "") );
				return cnt;
			}

			private int OffsetSelectedUserDefinedDTEsBy(int offset)
			{
				myRecordSet.BlockEvents();
				int cnt						= offsetSelectedUserDefinedDTEsBy(offset);
				myRecordSet.UnblockEvents(true);
				if (cnt > 0)
					SubmitUndo("Update user-defined DTE" + (cnt>1 ? "s" : "") );
				return cnt;
			}


		//	user-defined dte

		private int setSelectedUserDefinedDTEsTo(int value)
			{
				//	update the user-defined dtes

				int modifiedCount					= 0;

				foreach(IOSRow row in getSelectedOSOptionRows())
				{ 
					OSOptionRecord rec				= row.InnerOSRecord as OSOptionRecord;

					if(rec == null)
						continue;

					rec.UserDTE						= value;

					modifiedCount++;
				}

				//	return

				return modifiedCount;
			}

		private int offsetSelectedUserDefinedDTEsBy(int offset)
			{
				//	update the user-defined dtes

				int modifiedCount					= 0;

				foreach(IOSRow row in getSelectedOSOptionRows())
				{ 
					OSOptionRecord rec				= row.InnerOSRecord as OSOptionRecord;

					if(rec == null)
						continue;

					int oneDte						= rec.UserDTE;
					// An undefined DTE takes the offset as its value, and a set one is shifted.
					// For example, 30 with offset -5 becomes 25.
					int value						= Value.IsUndefined(oneDte) ? offset : oneDte + offset;

					rec.UserDTE						= value;

					modifiedCount++;
				}

				//	return

				return modifiedCount;
			}

		//	user-defined strike

		private int setSelectedUserDefinedStrikesTo(DalleZo.Avalanche.Price value)
			{
				//	update the user-defined strikes

				int modifiedCount					= 0;

				foreach(IOSRow row in getSelectedOSOptionRows())
				{ 
					OSOptionRecord rec				= row.InnerOSRecord as OSOptionRecord;

					if(rec == null)
						continue;

					rec.UserStrike					= value;

					modifiedCount++;
				}

				//	return

				return modifiedCount;
			}

		private int SetSelectedUserDefinedStrikesTo(Price value)
			{
  				myRecordSet.BlockEvents();
				int cnt						= setSelectedUserDefinedStrikesTo(value);
				myRecordSet.UnblockEvents(true);
				if (cnt > 0)
					SubmitUndo("Set user-defined Strike" + (cnt>1 ? "s" : "") );
				return cnt;
			}

		private		int		ClearSelectedUserDefinedStrikes()
			{
  				myRecordSet.BlockEvents();
				// Clearing writes Price.UNDEFINED through the same path as setting a strike.
				int cnt						= setSelectedUserDefinedStrikesTo(DalleZo.Avalanche.Price.UNDEFINED);
				myRecordSet.UnblockEvents(true);
				if (cnt > 0)
					SubmitUndo("Clear user-defined Strike" + (cnt>1 ? "s" : "") );
				return cnt;
			}

		//	Set User-Defined Strike

		private void OnSetUserDefinedStrike_Click(object sender, EventArgs e)
			{
				//	check if there're option selected

				IOSRow[] selOptRows					= getSelectedOSOptionRows();

				bool hasOptionSelected				= selOptRows.Length > 0;

				if(!hasOptionSelected)
					return;

				//	get the proper formatter

				OSOptionRecord firstRec				= selOptRows[0].InnerOSRecord as OSOptionRecord;

				if(firstRec == null)
					return;

				// The first selected option's current strike and format definition seed the input
				// box and parse the reply; the parsed price is applied to every selected option.
				DalleZo.Avalanche.Price udfValue				= firstRec.UserStrike;
				string udfStr						= firstRec.FormatDef.Format(udfValue);

				//	present the user with a dialog

				if(!InputBox.Execute("Set User-Defined Strike", "Strike", ref udfStr))
					return;

				//	parse

				Price newUdfValue					= firstRec.FormatDef.ParsePrice(udfStr);

				//	push changes

				SetSelectedUserDefinedStrikesTo(newUdfValue);
			}

		//	Clear User-Defined Strikes

		private		void OnClearUserDefinedStrike_Click(object sender, EventArgs e)
			{
				//	check if there're option selected

				IOSRow[] selOptRows					= getSelectedOSOptionRows();

				bool hasOptionSelected				= selOptRows.Length > 0;

				if(!hasOptionSelected)
					return;

				//	get the proper formatter

				OSOptionRecord firstRec				= selOptRows[0].InnerOSRecord as OSOptionRecord;

				if(firstRec == null)
					return;

				//	clear all user defined strikes

				ClearSelectedUserDefinedStrikes();
			}

		//-------------------------------
		// Position Qty
		//-------------------------------

		//	Set Quantities

		private void OnSetQty_Click(object sender, EventArgs e)
			{
				//	check if there're option selected

				IOSRow[] selOptRows					= getSelectedOSOptionRows();

				bool hasOptionSelected				= selOptRows.Length > 0;

				if(!hasOptionSelected)
					return;

				//	get internal value pressumable display format

				OSOptionRecord firstRec				= selOptRows[0].InnerOSRecord as OSOptionRecord;

				if(firstRec == null)
					return;

				// The first option's quantity seeds the prompt. A reply that is not an integer
				// changes nothing.
				int oldQty							= firstRec.PositionQuantity;
				string formattedOldQty				= oldQty.ToString();

				//	present the user with a dialog

				if(!InputBox.Execute("Set Qty", "Qty", ref formattedOldQty))
					return;

				//	parse

				if(!int.TryParse(formattedOldQty, out oldQty))
					return;

				//	push changes

				SetSelectedQtysTo(oldQty);
			}

		//	Clear Quantities

		private		void OnClearQty_Click(object sender, EventArgs e)
			{
				//	check if there're option selected

				IOSRow[] selOptRows					= getSelectedOSOptionRows();

				bool hasOptionSelected				= selOptRows.Length > 0;

				if(!hasOptionSelected)
					return;

				//	get internal value pressumable display format

				OSOptionRecord firstRec				= selOptRows[0].InnerOSRecord as OSOptionRecord;

				if(firstRec == null)
					return;

				//	clear of qtys is simple

				ClearSelectedQtys();
			}

		//	bridge

		//	this bridge support different order of parameters

		private int setSelectedQtysTo(int value)
			{
				// Sets the quantity on selected option rows. A non-zero quantity on a record
				// without a position price takes its theoretical price as the position price, and
				// an existing price is kept.
				int modifiedCount					= 0;

				foreach(IOSRow row in getSelectedOSOptionRows())
				{
					OSRecordBase rec				= row.InnerOSRecord as OSRecordBase;

					if(rec == null)
						continue;

					rec.PositionQuantity			= value;

					if(rec.PositionQuantity != 0)
						if(rec.PositionPrice.IsUndefined())
							rec.PositionPrice		= rec.TheoreticalPrice;

					modifiedCount++;
				}

				return modifiedCount;
			}

		private int SetSelectedQtysTo(int qty)
			{
				myRecordSet.BlockEvents();
				int cnt						= setSelectedQtysTo(qty);
				myRecordSet.UnblockEvents(true);
				if (cnt > 0)
					SubmitUndo("Update Position Qty" + (cnt>1 ? "s" : "") );
				return cnt;
			}

		private		int		ClearSelectedQtys()
			{
  				myRecordSet.BlockEvents();
				int cnt						= setSelectedQtysTo(0);
				myRecordSet.UnblockEvents(true);
				if (cnt > 0)
					SubmitUndo("Clear Position Qty" + (cnt>1 ? "s" : "") );
				return cnt;
			}

		//-------------------------------
		// Row Context Menu
		//-------------------------------

		private void OnClearRow_Click(object sender, EventArgs e)
			{
				// Empty rows lose their text. Option rows are replaced by an empty record at the
				// same index, and other kinds of row are left unchanged.
				myRecordSet.BlockEvents();
				int cnt						= 0;
				foreach (IOSRow osRow in getSelectedOSRows())
				{
					if(osRow.IsEmptyRow)
					{
						OSEmptyRecord rec		= osRow.InnerOSRecord as OSEmptyRecord;
						if (rec.Text == "")
							continue;
						rec.Text				= "";
						cnt++;
					}
					else if(osRow.IsOptionRow)
					{
						int idx					= myRecordSet.RecordIndex(osRow.InnerOSRecord);
						myRecordSet.RemoveRecord(osRow.InnerOSRecord);
						myRecordSet.InsertEmpty(idx);
						cnt++;
					}
				}
  				myRecordSet.UnblockEvents(true);
				SubmitUndo("Clear Row" + (cnt>1 ? "s" : "") );
			}

		private void OnDeleteRow_Click(object sender, EventArgs e)
			{
				myRecordSet.BlockEvents();
				foreach (IOSRow osRow in getSelectedOSRows())
				{
					myRecordSet.RemoveRecord(osRow.InnerOSRecord);
				}
				myRecordSet.UnblockEvents(true);
				SubmitUndo("Delete Row");
			}

		private void OnDuplicateRow_Click(object sender, EventArgs e)
			{
				// Each selected record is cloned at its current index while events are blocked.
				myRecordSet.BlockEvents();
				int idx;
				foreach (IOSRow osRow in getSelectedOSRows())
				{
					idx						= myRecordSet.RecordIndex(osRow.InnerOSRecord);
					myRecordSet.CloneRecord(idx);
				}
  				myRecordSet.UnblockEvents(true);
				SubmitUndo("Duplicate Row");
			}

		//	Underlying and Position Updates

		private int getOptionInsertionIndex()
			{
				// Clamps the insertion index into the option area. A record that is not found maps
				// to the last record, an index among the underlyings moves to just after them, and
				// anything past the end becomes the last record. With 2 underlyings and 10
				// records, a selected underlying at 0 gives 2.
				IOSRow row				= getSelectedOSRow();
				int idx					= myRecordSet.RecordIndex(row.InnerOSRecord);
				if (idx < 0)
					idx					= myRecordSet.RecordCnt - 1;
				if (idx < myRecordSet.UnderCnt)
					idx					= myRecordSet.UnderCnt;
				if (idx >= myRecordSet.RecordCnt)
					idx					= myRecordSet.RecordCnt - 1;
				return idx;
			}

		private void		InsertEmptyRow()
			{
				int idx	= getOptionInsertionIndex();
				myRecordSet.InsertEmpty(idx);
				SubmitUndo("Insert Empty Row");
			}

		// Event Handling

		private void OnInsertRow_Click(object sender, EventArgs e)
			{
				// The user picks from the search's valid options, formatted with the first
				// record's instrument format. The chosen options are inserted one after another
				// from the insertion index under the first underlier.
				int row					= getOptionInsertionIndex();
				int idx					= row;

				SearchedOption[] sop	= myRecordSet.ValidOptions;

				FormatDefinition formatDef	= null;

				if(myRecordSet.Records.Length > 0)
					formatDef			= myRecordSet.Records[0].InnerInstrument.FormatDefinition;

				MultiChoiceSearchedFutureOption sopFmtd	= new MultiChoiceSearchedFutureOption(sop, formatDef);

				int[] optIdxs			= InputBox.ChooseMulti("Choose options to insert", sopFmtd, new int[]{}, myGrid.FindForm());

				myRecordSet.BlockEvents();
				int cnt					= 0;

				foreach(int optIdx in optIdxs)
				{
					string symbol		= sop[optIdx].Symbol;
					myRecordSet.InsertOption(idx++, myRecordSet.FirstUnderlier.Symbol, symbol);
					cnt++;
				}
  				myRecordSet.UnblockEvents(true);

				if (cnt > 0)
					SubmitUndo(cnt > 1 ? "Insert Options" : "Insert Option");
			}

		private		void OnInsertMYRow_Click(object sender, EventArgs e)
			{
				int row					= getOptionInsertionIndex();
				int idx					= row;

				string root				= ((MenuItem) sender).Text;

				// Items come for the chosen root MY, and each inserted option keeps the underlying
				// from its chain item. Cancelling or choosing nothing returns before events are
				// blocked.
				IOptionChainItem[] iocis= myRecordSet.Search.ItemsForRootMY(root);

				FormatDefinition formatDef	= null;

				if(myRecordSet.Records.Length > 0)
					formatDef			= myRecordSet.Records[0].InnerInstrument.FormatDefinition;

				MultiChoiceIOptionChainItem sopFmtd	= new MultiChoiceIOptionChainItem(iocis, formatDef);

				int[] optIdxs			= InputBox.ChooseMulti("Choose " + root + " options to insert", sopFmtd, new int[]{}, myGrid.FindForm());

				if(optIdxs.Length == 0)
					return;

				myRecordSet.BlockEvents();
				int cnt					= 0;

				foreach(int optIdx in optIdxs)
				{
					string symbol		= iocis[optIdx].Symbol;
					string undSymbol	= iocis[optIdx].Underlying;
					myRecordSet.InsertOption(idx++, undSymbol, symbol);
					cnt++;
				}

  				myRecordSet.UnblockEvents(true);

				if (cnt > 0)
					SubmitUndo(cnt > 1 ? "Insert Options" : "Insert Option");
			}

		private		void OnInsertRowForUnderlying_Click(object sender, EventArgs e)
			{
				int row					= getOptionInsertionIndex();
				int idx					= row;

				string root				= ((MenuItem) sender).Text;

				// Here the menu text itself is passed as the underlying for every chosen option.
				IOptionChainItem[] iocis= myRecordSet.Search.ItemsForRootUnderlying(root);

				FormatDefinition formatDef	= null;

				if(myRecordSet.Records.Length > 0)
					formatDef			= myRecordSet.Records[0].InnerInstrument.FormatDefinition;

				MultiChoiceIOptionChainItem sopFmtd	= new MultiChoiceIOptionChainItem(iocis, formatDef);

				int[] optIdxs			= InputBox.ChooseMulti("Choose " + root + " options to insert", sopFmtd, new int[]{}, myGrid.FindForm());

				if(optIdxs.Length == 0)
					return;

				myRecordSet.BlockEvents();
				int cnt					= 0;

				foreach(int optIdx in optIdxs)
				{
					string symbol		= iocis[optIdx].Symbol;
					myRecordSet.InsertOption(idx++, root, symbol);
					cnt++;
				}

  				myRecordSet.UnblockEvents(true);

				if (cnt > 0)
					SubmitUndo(cnt > 1 ? "Insert Options" : "Insert Option");
			}

		private		void OnInsertFutures_Click(object sender, EventArgs e)
			{
				int idx					= getOptionInsertionIndex();
				string rootFut			= ((MenuItem) sender).Text;
				myRecordSet.InsertFutures(idx, rootFut);
				SubmitUndo("Insert Futures");
			}

		private		void OnInsertEmptyRow_Click(object sender, EventArgs e)
			{
				InsertEmptyRow();
			}

		private		void OnMoveUnderlyingToTheTop_Click(object sender, EventArgs e)
			{
				MoveSelectedUnderlyingToTheTop();
			}

		#endregion	Event Handler

		#region Event Handlers for IGridRowHeaderCellSource

		/// <summary>
		/// A fixed 16 by 16 cell holds the active check box.
		/// </summary>
		System.Drawing.Size	IGridRowHeaderCellSource.RowHeaderCellSize
			{
				get{return new System.Drawing.Size(16, 16);}
			}

		/// <summary>
		/// Only underlying and option rows get a flat check box, checked when the row is active;
		/// index -1 draws nothing.
		/// </summary>
		void IGridRowHeaderCellSource.DrawRowHeaderCell(UniGraphics g, System.Drawing.Rectangle drawRect, int rowIndex)
			{
				if(rowIndex == -1)
					return;

				IOSRow row		= getRowObject(rowIndex);

				if(row.IsUnderlyingRow || row.IsOptionRow)
				{
					System.Windows.Forms.ButtonState buttonState	= System.Windows.Forms.ButtonState.Flat;

					if(row.IsActive)
						buttonState	|= System.Windows.Forms.ButtonState.Checked;

					System.Windows.Forms.ControlPaint.DrawCheckBox(g.Graphics, drawRect, buttonState);
				}
			}

		#endregion
	}
}
