/*
 * Binds a GridControl to a list of quote rows and acts as its data source, and also saves and
 * restores the whole view to a stream. Both constructors wire the grid's mouse, drag-and-drop and
 * resize events to this instance and set up statuses, themes and columns. One then builds default
 * columns and the other reads a saved layout, and both do this between SuspendUndo and ResumeUndo
 * before InitializeUndo. Serialize writes named blocks for options, theme, columns, either the
 * rows or a shared symbol list name, grid options and selection, and Deserialize reads them back
 * in that same order. Column headers carry an SQColumn in ExtId, which ties each grid column back
 * to its record field.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.SharedSymbolsLists;

namespace DalleZo.Avalanche.QuotesPlugIn {

	//------------------------------------------------------------------
	public partial class QDataSource : IGridDataSource, IGridMixedSource, IGridContextMenuSource, IGridInPlaceEditSource, IGridFontSizeFitter, IGridSystemDnDHandler, IDisposable, IUndoTarget, ISymbolEditReplacer {
		/// <summary>
		/// Prefix that deserializeRowObject adds to a row type name when Type.GetType cannot
		/// resolve the name as it was stored.
		/// </summary>
		private const string CURRENT_NAME_SPACE = "DalleZo.Avalanche.QuotesPlugIn";

		#region ------------------------ members ------------------------

		/// <summary>
		/// Row objects owned by this source; Dispose disposes each one and then sets the field to
		/// null, so the instance cannot be used after Dispose.
		/// </summary>
		private QRowCollection myRows = new QRowCollection();
		private InstrumentSource myInstrumentSource;
		private GridControl myGrid;

		private AddTabOptionsMenuItems myToiDelegate;
		private ViewSymbolMenuItems myViewSymDelegate;
		private SendSymbolLinkDelegateType mySendSymbolLinkDelegate;

		private ToolTip myGridToolTip = new ToolTip();
		private string myLastGridToolTipText = "";

		/// <summary>
		/// Current theme, assigned through the Theme property by both constructors and by
		/// deserializeTheme; applyThemeToGrid copies its cell kits, alternation count and grid line
		/// settings onto the grid.
		/// </summary>
		private ThemeRecord myTheme;

		private ThemeRecordCollection myThemeCollection;

		private QColumnCollectionManager myColumnManager;
		private string myPrvColumnSetName = "";

		private ThemeKitCollection myThemeKitCollection;

		private SIpeSpecialInfo myIpeInfo = new SIpeSpecialInfo();

		private bool isSortAscending = true;

		private SSnapshot mySavedSnapshot;
		private int myUndoSuspendCount;

		#endregion ------------------------ end of members -------------------------

		#region ------------------------ constructors -------------------------
		/// <summary>
		/// The grid's DataSource is set to this instance before initThemes and initColumns run.
		/// Bracketing the setup with SuspendUndo/ResumeUndo keeps calls made during it, such as the
		/// SubmitUndo inside CreateDefaultColumns, within the suspended span. InitializeUndo comes
		/// only after ResumeUndo.
		/// </summary>
		public QDataSource(Kit kit, GridControl grid, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate) {
			Param.check(kit != null && grid != null);

			SuspendUndo();

			myInstrumentSource = new InstrumentSource(kit);

			myGrid = grid;
			setDefaultGridProperties();
			
			myGrid.DataSource = this;
			myGrid.MouseDown += new MouseEventHandler(gridMouseDownHandler);
			myGrid.MouseMove += new MouseEventHandler(gridMouseMoveHandler);
			myGrid.GridStructureChangedEvent += new GridControl.GenericGridEventHandler(GridStructChangedHandler);
			myGrid.RowDndFinishedEvent += new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
			myGrid.ColumnDndFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
			myGrid.RowResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
			myGrid.ColumnResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
			myGrid.AllowDrop = true;

			myToiDelegate = toiDelegate;
			myViewSymDelegate = viewSymDelegate;
			mySendSymbolLinkDelegate = sendSymbolLinkDelegate;

			initCompositeStatus();
			initThemes();
			initColumns();

			// The default theme is cloned, so later edits to this source's theme do not touch the
			// entry held in the theme collection.
			Theme = myThemeCollection.DefaultTheme.Clone();
			CreateDefaultColumns();
			myGrid.AutoSizeAllRows();

			// These are static events and hold a reference to this instance until Dispose removes
			// the handlers.
			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
			FormatDefinition.Changed += new FormatDefinitionChanged(OnFormatDefinitionChanged);

			ResumeUndo();
			InitializeUndo();
		}

		//..................................................................
		// Constructor for deserializing existing quote
		public QDataSource(Kit kit, GridControl grid, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate, IFormatter formatter, Stream stream) {
			// Performs the same wiring as the first constructor, but the layout comes from the
			// stream rather than from the default theme and columns.
			Param.check(kit != null && grid != null);

			SuspendUndo();

			myInstrumentSource = new InstrumentSource(kit);

			myGrid = grid;
			setDefaultGridProperties();
			
			myGrid.DataSource = this;
			myGrid.MouseDown += new MouseEventHandler(gridMouseDownHandler);
			myGrid.MouseMove += new MouseEventHandler(gridMouseMoveHandler);
			myGrid.GridStructureChangedEvent += new GridControl.GenericGridEventHandler(GridStructChangedHandler);
			myGrid.RowDndFinishedEvent += new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
			myGrid.ColumnDndFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
			myGrid.RowResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
			myGrid.ColumnResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
			myGrid.AllowDrop = true;

			myToiDelegate = toiDelegate;
			myViewSymDelegate = viewSymDelegate;
			mySendSymbolLinkDelegate = sendSymbolLinkDelegate;

			initCompositeStatus();
			initThemes();
			initColumns();

			// Runs after initColumns and initThemes, because deserializeTheme and
			// deserializeColumns look names up in the theme collection and the instrument source.
			Deserialize(formatter, stream);
			
			// Rows are auto-sized only when the loaded grid options left AutoFitColumns on.
			if(myGrid.AutoFitColumns) {
				myGrid.AutoSizeAllRows();
			}

			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
			FormatDefinition.Changed += new FormatDefinitionChanged(OnFormatDefinitionChanged);
			
			ResumeUndo();
			InitializeUndo();
		}
		//..................................................................
		public QDataSource Clone(GridControl gridToUse) {
			// The new instance is built with the default theme and columns first. The four string
			// round-trips then overwrite options, columns, theme and grid options, in that order.
			// Rows are not copied.
			QDataSource newQDataSrc = new QDataSource(this.Kit, gridToUse, myToiDelegate, myViewSymDelegate, mySendSymbolLinkDelegate);
			newQDataSrc.SuspendUndo();
			
			newQDataSrc.restoreOptionsFromString(this.saveOptionsToString());
			newQDataSrc.restoreColumnsFromString(this.saveColumnsToString());
			newQDataSrc.restoreThemeFromString(this.saveThemeToString());
			newQDataSrc.restoreGridOptionsFromString(this.saveGridOptionsToString());

			newQDataSrc.ResumeUndo();

			return newQDataSrc;
		}
		#endregion ------------------------ end of constructors --------------------------

		//----------------------------------------------------------------
		#region ------------------------ Serialization ---------------------------

		//..................................................................
		private void Deserialize(IFormatter formatter, Stream stream) {
			// Blocks are read by position, and only the fourth block's name is checked. The order
			// must therefore match Serialize exactly: options, theme, columns, rows or shared
			// symbol list, grid options, selection.
			myGrid.SuspendGridStructure();
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginRead();

			adapter.Formatter.BeginReadBlock();
			deserializeOptions(formatter, stream);
			adapter.Formatter.EndReadBlock();

			adapter.Formatter.BeginReadBlock();
			deserializeTheme(formatter, stream);
			adapter.Formatter.EndReadBlock();

			adapter.Formatter.BeginReadBlock();
			deserializeColumns(formatter, stream);
			adapter.Formatter.EndReadBlock();

			string blockType;
			int blockSize;
			adapter.Formatter.BeginReadBlock(out blockType, out blockSize);
			// Any block name other than "Rows" is read as a shared symbol list name.
			if(blockType == "Rows") {
				deserializeRows(formatter, stream);
			} else {
				deserializeSSL(formatter, stream);
			}
			adapter.Formatter.EndReadBlock();

			adapter.Formatter.BeginReadBlock();
			deserializeGridOptions(formatter, stream);
			adapter.Formatter.EndReadBlock();

			adapter.Formatter.BeginReadBlock();
			// Selection and scroll position are read last, after the rows and columns they refer
			// to have been rebuilt.
			deserializeSelection(formatter, stream);
			adapter.Formatter.EndReadBlock();

			adapter.EndRead();
			myGrid.ResumeGridStructure();
		}

		//..................................................................
		public void Serialize(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginWrite();
	
			adapter.Formatter.BeginWriteBlock("Options");
			serializeOptions(formatter, stream);
			adapter.Formatter.EndWriteBlock();
	
			adapter.Formatter.BeginWriteBlock("Theme");
			serializeTheme(formatter, stream);
			adapter.Formatter.EndWriteBlock();
	
			adapter.Formatter.BeginWriteBlock("Columns");
			serializeColumns(formatter, stream);
			adapter.Formatter.EndWriteBlock();

			// A source that was loaded with a shared symbol list name keeps writing that name,
			// even when it is not currently a shared list. In that case its rows are not written.
			if(IsSharedSymbolList || myDeserializedSSLName != null) {
				adapter.Formatter.BeginWriteBlock("SharedSymbolList");
				serializeSSL(formatter, stream);
				adapter.Formatter.EndWriteBlock();
			} else {
				adapter.Formatter.BeginWriteBlock("Rows");
				serializeRows (formatter, stream);
				adapter.Formatter.EndWriteBlock();
			}

			adapter.Formatter.BeginWriteBlock("GridOptions");
			serializeGridOptions(formatter, stream);
			adapter.Formatter.EndWriteBlock();

			adapter.Formatter.BeginWriteBlock("Selection");
			serializeSelection(formatter, stream);
			adapter.Formatter.EndWriteBlock();

			adapter.EndWrite();
		}

		//----
		private void serializeOptions(IFormatter formatter, Stream stream) {
			HierarchicalWriteAdapter wAdapter = new HierarchicalWriteAdapter(formatter, stream);
			wAdapter.Serialize(myShowLongErgonomicName, "ShowLongErgonomicName");
			wAdapter.Serialize(myShowExpandedExpressions, "ShowExpandedExpressions");
			wAdapter.Serialize(myAbbreviatedColumnHeaders, "AbbreviatedColumnHeaders");
			wAdapter.Flush();
		}
		//..................................................................
		private void deserializeOptions(IFormatter formatter, Stream stream) {
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			string nextNodeName;
			// Reads named nodes until none remain, so the stored options can come in any order. If
			// skipping an unknown node throws, reading of this block stops and the options read so
			// far are kept.
			while ((nextNodeName = adapter.PeekNodeName()) != null) {
				if(nextNodeName == "ShowLongErgonomicName") {
					myShowLongErgonomicName = (bool)adapter.Deserialize();
				} 
				else if (nextNodeName == "ShowExpandedExpressions") {
					myShowExpandedExpressions = (bool)adapter.Deserialize();
				} 
				else if (nextNodeName == "AbbreviatedColumnHeaders") {
					myAbbreviatedColumnHeaders = (bool)adapter.Deserialize();
				} 
				else {
					try {
						adapter.Deserialize();
					}
					catch {
						break;
					}
				}
			}
			adapter.Flush();
		}

		//------
		private void serializeTheme(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginWrite();
			// A theme with an empty name is treated as private and is written in full under
			// "Content". A named theme is stored by name only and is looked up again when loaded.
			bool isPrivateTheme = (myTheme.Name.Length == 0);
			string serializeName = isPrivateTheme ? "***PRIVATE THEME***" : myTheme.Name;	
			adapter.Formatter.Serialize(serializeName, "Name");
			
			if(isPrivateTheme) {
				adapter.Formatter.BeginWriteBlock("Content");
				myTheme.Save(adapter.Formatter, adapter.WriteStream);
				adapter.Formatter.EndWriteBlock();
			}
			
			adapter.EndWrite();
		}
		//..................................................................
		private void deserializeTheme(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginRead();
			
			string deserializedName = (string)adapter.Formatter.Deserialize();
			bool isPrivateTheme = (deserializedName == "***PRIVATE THEME***");
			
			ThemeRecord threc;
			if (isPrivateTheme) {
				threc = new ThemeRecord();
				adapter.Formatter.BeginReadBlock();
				threc.Load(adapter.Formatter, adapter.ReadStream);
				adapter.Formatter.EndReadBlock();
			} else if (myThemeCollection.Contains(deserializedName)) {
				threc = myThemeCollection[deserializedName].Clone();
			} else {
				threc = myThemeCollection.DefaultTheme.Clone();	
			}		
			// Assigned through the Theme property, which is where the grid picks up the theme's
			// appearance.
			Theme = threc; // not undo-applied
			adapter.EndRead();
		}

		//--------
		public SendSymbolLinkDelegateType SendSymbolLinkDelegate {
			get{
				return mySendSymbolLinkDelegate;
			}
		}
		//............................................................
		private RecordField getRecordFieldFromName(string name) {
			return myInstrumentSource.GetField(name);
		}

		//------------------------------------------------
		private RecordField getOrCreateRecordFieldFromName(string name) {
			// Unknown field names become string fields whose name doubles as caption, so a saved
			// column survives even when the instrument source no longer offers that field.
			RecordField fld = getRecordFieldFromName(name); 
			if(fld == null) {
				fld = new RecordField(name, name, typeof(string));
			}
			return fld;
		}

		//--------
		private void serializeColumns(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginWrite();
			int nCol = myGrid.Columns.Count;
			// Names and widths are written as two parallel arrays indexed by column position. A
			// column without an SQColumn is written with an empty name.
			string[] serializeFlds = new string[nCol];
			int[] serializeWidths = new int[nCol];
			for(int i=0; i<nCol; i++) {
				object extId = myGrid.Columns[i].ExtId;
				serializeWidths[i] = myGrid.Columns[i].Width;
				
				if(extId == null) {
					serializeFlds[i] = "";
				} else {
					SQColumn qcol = (SQColumn)extId;
					serializeFlds[i] = qcol.fld.Name;
				}
			}
			adapter.Formatter.Serialize(serializeFlds, "Names");
			adapter.Formatter.Serialize(serializeWidths, "Widths");
			adapter.EndWrite();			
		}
		//....................................................
		private void deserializeColumns(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginRead();
			string[] fldNames = (string[])adapter.Formatter.Deserialize();
			int[] columnWidths = (int[])adapter.Formatter.Deserialize();
			// columnWidths is indexed by the same positions as fldNames, so it must be at least as
			// long. For example, names {"Last","Bid"} with widths {80,60} give Last 80 and Bid 60,
			// replacing the 100 set by GetColumnsFromFields.
			int nCol = fldNames.Length;
			adapter.EndRead();
			
			// An empty name array leaves the grid's current columns as they are.
			if(nCol == 0) {
				return;
			}

			RecordField[] flds = new RecordField[nCol];
			for(int i=0; i<nCol; i++) {
				flds[i] = getOrCreateRecordFieldFromName(fldNames[i]);
			}

			GridColumnHeader[] colHdrs = GetColumnsFromFields(flds);
			for(int i=0; i<colHdrs.Length; i++) {
				colHdrs[i].Width = columnWidths[i];
			}

			myGrid.SuspendGridStructure();
			myGrid.DeleteAllColumns();
			myGrid.AppendColumns(colHdrs);
			myGrid.ResumeGridStructure();
		}
		//..............................................
		private void serializeRowObject(IFormatter formatter, Stream stream, IQRow rowObj) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginWrite();
			adapter.Formatter.BeginWriteBlock("Row");
			// A row with no object is written with a null type and no body, and
			// deserializeRowObject turns it back into a null row.
			if(rowObj == null) {
				adapter.Formatter.Serialize(null, "Type");
			} else {
				// Only the short class name is stored, without namespace or assembly. That is why
				// deserializeRowObject may have to add CURRENT_NAME_SPACE before Type.GetType can
				// find the type.
				string className = rowObj.GetType().Name;
				adapter.Formatter.Serialize(className, "Type");
				rowObj.Serialize(adapter.Formatter, adapter.WriteStream);
			}
			adapter.Formatter.EndWriteBlock();
			adapter.EndWrite();
		}	
		//......................
		private IQRow deserializeRowObject(IFormatter formatter, Stream stream) {
			IQRow row;
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginRead();
			adapter.Formatter.BeginReadBlock();
			object className = adapter.Formatter.Deserialize();
			
			if(className == null) {
				row = null;
			} else {
				string className1 = (string)className;
				Type rowType = Type.GetType(className1);
				if(rowType == null && !className1.StartsWith(CURRENT_NAME_SPACE)) { //wrong overloaded value due to Avalanche's artificial name-space change
					className1 = CURRENT_NAME_SPACE + "." + className1;
					rowType = Type.GetType(className1);
				}
				// Only concrete types that implement IQRow are accepted, so a stream cannot make
				// this code build an arbitrary type.
				if(rowType == null || !typeof(IQRow).IsAssignableFrom(rowType) || rowType.IsAbstract) {
					throw new SerializationException("Unknown row type: " + className1);
				}
				// Each row type is rebuilt through its public constructor taking (QDataSource,
				// IFormatter, Stream); that constructor reads the row's own body from the stream.
				Type[] paramTypes = new Type[] { typeof(QDataSource), typeof(IFormatter), typeof(Stream) };
				System.Reflection.ConstructorInfo cInfo = rowType.GetConstructor(paramTypes);
				object[] args = new object[] { this, adapter.Formatter, adapter.ReadStream };
				row = (IQRow)cInfo.Invoke(args);
			}
			adapter.Formatter.EndReadBlock();
			adapter.EndRead();
			return row;
		}
		//....
		private void serializeRowAt(IFormatter formatter, Stream stream, int rowIndex) {
			IQRow rowObj = (IQRow)myGrid.Rows[rowIndex].ExtId;
			serializeRowObject(formatter, stream, rowObj);
		}
		private void deserializeRowAt(IFormatter formatter, Stream stream, int rowIndex) {
			IQRow rowObj = deserializeRowObject(formatter, stream);
			insertRow(rowObj, rowIndex);
		}

		//------
		private void serializeRows(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginWrite();
			int rowCount = myGrid.Rows.Count;
			// The count is written first so that deserializeRows knows how many row blocks follow.
			adapter.Formatter.Serialize(rowCount, "RowCount");
			for(int i = 0; i < rowCount; i++) {
				serializeRowAt(adapter.Formatter, adapter.WriteStream, i);
			}
			adapter.EndWrite();
		}
		//....................................................
		private void deserializeRows(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginRead();
			int rowCount = (int)adapter.Formatter.Deserialize();
			myGrid.SuspendGridStructure();
			for(int i = 0; i < rowCount; i++) {
				deserializeRowAt(adapter.Formatter, adapter.ReadStream, i);
			}
			// For example, if the grid holds 8 rows after 3 have been read, rowsLeftOver is 5 and
			// rows 3 through 7 are deleted, leaving exactly the 3 rows from the stream.
			int rowsLeftOver = myGrid.Rows.Count - rowCount; // delete any left over rows (i.e. overwrite some existing rows)
			if (rowsLeftOver > 0) {
				int startingRow = rowCount;
				deleteRows(startingRow, rowsLeftOver);
			}
			myGrid.ResumeGridStructure();
			adapter.EndRead();
		}

		//------
		private void serializeSSL(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginWrite();
			// The live shared list name takes precedence; the name from the last load is used only
			// when this source is not currently a shared list.
			if(IsSharedSymbolList) {
				adapter.Formatter.Serialize(SharedSymbolListName, "SSLName");
			} else {
				adapter.Formatter.Serialize(myDeserializedSSLName, "SSLName");
			}
			adapter.EndWrite();
		}
		//..................................................................
		private void deserializeSSL(IFormatter formatter, Stream stream) {
			HierarchicalAdapter adapter = new HierarchicalAdapter(formatter, stream);
			adapter.BeginRead();
			myDeserializedSSLName = (string)adapter.Formatter.Deserialize();
			adapter.EndRead();
			// The name is kept in myDeserializedSSLName before TryLoadingSSL runs, so Serialize
			// writes it back even if loading the list does not attach it.
			TryLoadingSSL();
		}
		
		//------
		private void serializeGridOptions(IFormatter formatter, Stream stream) {
			// Grid options go through the formatter as a single NamedValues object rather than as
			// hierarchical nodes, so deserializeGridOptions reads them back with one Deserialize
			// call.
			var gridOptions = new NamedValues("GridOptions");
			gridOptions["RowHeaderStyle"] = myGrid.RowHeaderStyle;
			gridOptions["HideScrollbars"] = myGrid.HideScrollbars;
			gridOptions["AutoFitColumns"] = AutoFitColumns;
			gridOptions["AutoFitFont"] = AutoFitFont;
			formatter.Serialize(stream, gridOptions);	
		}
		//..................................................................
		private void deserializeGridOptions(IFormatter formatter, Stream stream) {
			var gridOptions = (NamedValues)formatter.Deserialize(stream);	
			// Each value is cast to the type it was written with, so every key that
			// serializeGridOptions writes is expected to be present.
			myGrid.RowHeaderStyle = (GridControl.ERowHeaderStyle)gridOptions["RowHeaderStyle"];
			myGrid.HideScrollbars = (bool)gridOptions["HideScrollbars"];
			AutoFitColumns = (bool)gridOptions["AutoFitColumns"];
			AutoFitFont = (bool)gridOptions["AutoFitFont"];
		}
		
		//--------
		private void serializeSelection(IFormatter formatter, Stream stream) {
			myGrid.SaveSelection(formatter, stream);
			myGrid.SaveScrollPosition(formatter, stream);
		}
		//....................................................
		private void deserializeSelection(IFormatter formatter, Stream stream) {
			myGrid.LoadSelection(formatter, stream);
			myGrid.LoadScrollPosition(formatter, stream);
		}
		#endregion ---------------------------- end of Serialization --------------------------

		//----------------------------------------------------------------
		#region ------------------------ IDisposable ---------------------------
		public void Dispose() {
			// Removing with a new delegate works because delegates compare equal when their target
			// and method match. This removal lets the static events release this instance.
			TimeDisplay.TimeDisplayChanged  -= new TimeDisplayChanged(OnTimeDisplayChanged);
			FormatDefinition.Changed  -= new FormatDefinitionChanged(OnFormatDefinitionChanged);

			DalleZo.Utility.Undo.SimpleObjectIdMap.Instance.RemoveObject(this);
			
			myGrid.SuspendGridStructure();
			
			// The shared symbol list is detached before the rows are disposed.
			if(IsSharedSymbolList) {
				deinitSSL();
			}
			
			foreach(IQRow row in myRows) {
				row.Dispose();
			}
			myRows.Clear();
			myRows = null;

			if(myInstrumentSource != null)
				myInstrumentSource.Dispose();
			
			if(myGrid != null) {
				myGrid.MouseDown -= new MouseEventHandler(gridMouseDownHandler);
				myGrid.MouseMove -= new MouseEventHandler(gridMouseMoveHandler);
				myGrid.GridStructureChangedEvent -= new GridControl.GenericGridEventHandler(GridStructChangedHandler);
				myGrid.RowDndFinishedEvent -= new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
				myGrid.ColumnDndFinishedEvent -= new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
				myGrid.RowResizingFinishedEvent -= new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
				myGrid.ColumnResizingFinishedEvent -= new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
			}
			myGrid = null;
			
			deinitCompositeStatus();
			deinitThemes();
			deinitColumns();
		}
		
		//....................................................
		private void OnTimeDisplayChanged() {
			// Time display and format definitions affect how every cell renders, so the whole grid
			// is invalidated instead of single cells.
			myGrid.InvalidateAll();
		}

		//..................................................................
		private void OnFormatDefinitionChanged() {
			myGrid.InvalidateAll();
		}

		#endregion ------------------------ end of IDisposable -------------------------
		
		//----------------------------------------------------------------
		#region ------------------------ themes & columns  ---------------------------
		//....................................................
		private void setDefaultGridProperties() {
			// Columns can be resized but rows cannot. HeaderHeight 0 and NonScrollableColumnCount
			// 1 keep the first column fixed while the others scroll.
			myGrid.EnableColumnResizing = true;
			myGrid.EnableRowResizing = false;
			myGrid.HeaderHeight = 0;
			myGrid.NonScrollableColumnCount = 1;
			myGrid.Name = "gridControl";
			// we want it below the top control holding Tabs and Toolbar,
			// but we want it on top of the QDataSource's tab pages
			myGrid.TabIndex = 1; 
			myGrid.Text = "gridControl";
			myGrid.RowHeaderStyle = GridControl.ERowHeaderStyle.None;
			myGrid.AutoFitColumns = true;
			myGrid.MultiSelect = true;
			myGrid.SelectColumnHeaderOnMouseOver = true;
			myGrid.UseGdi = false;
			myGrid.UseGdiDoubleBuffer = false;
			myGrid.PaintThrottlePeriodMs = 0;
			myGrid.InitKeyboardMapper("Quotes");
		}

		//..................................................................
		private void applyThemeToGrid() {
			// All of the theme's settings are applied inside one
			// SuspendGridStructure/ResumeGridStructure pair, as with the other multi-step grid
			// changes here.
			myGrid.SuspendGridStructure();
			myGrid.HeaderCellKit = myTheme.CreateCellKitPair(ECellType.Header);
			myGrid.DefaultCellKit = myTheme.CreateCellKitPair(ECellType.Default);
			myGrid.AltCellKit = myTheme.CreateCellKitPair(ECellType.Alternate);
			myGrid.AltCount = myTheme.AltCount;
			myGrid.HGridLinesColor = myTheme.GridLines.Horizontal.Color;
			myGrid.HGridLinesWidth = myTheme.GridLines.Horizontal.Width;
			myGrid.VGridLinesColor = myTheme.GridLines.Vertical.Color;
			myGrid.VGridLinesWidth = myTheme.GridLines.Vertical.Width;
			// A single trailing empty row is kept, and RemoveExtraTrailingRows is turned off.
			myGrid.TrailingEmptyRowsCount = 1;
			myGrid.RemoveExtraTrailingRows = false;
			
			myGrid.ResumeGridStructure();
		}

		//..................................................................
		private void ApplyWidths(GridColumnHeader[] colHdrs, QColumnWidths colWidths) {
			// Widths are matched by header caption. A header whose caption is not in colWidths
			// keeps the width it already has.
			foreach(GridColumnHeader gch in colHdrs) {
				if(colWidths.Contains(gch.Text)) {
					gch.Width = colWidths[gch.Text];
				}
			}
		}

		//......................
		private GridColumnHeader[] GetColumnsFromCollection(QColumnCollection cols) {
			GridColumnHeader[] colHdrs = new GridColumnHeader[cols.Count];
			for(int i = 0; i < cols.Count; i++) {
				colHdrs[i] = new GridColumnHeader();
				// Only columns backed by a record field get an SQColumn in ExtId; other columns
				// get null and so are written with an empty name when saved.
				colHdrs[i].ExtId = cols[i].IsRecordField() ? cols[i] : null;
				colHdrs[i].Text = cols[i].GetCaption(AbbreviatedColumnHeaders);
				// Columns without a field are centred; columns with a field take their alignment
				// from InstrumentSource.
				colHdrs[i].HAlign = cols[i].fld != null ? InstrumentSource.GetHorizontalAlignment(cols[i].fld) : EHorAlign.Center;
				colHdrs[i].Width = 100;
			}
			return colHdrs;
		}
		//..................................................
		private GridColumnHeader[] GetDefaultColumns() {
			return GetColumnsFromCollection(myColumnManager.DefaultColumns);
		}
		//..................................................
		private GridColumnHeader[] GetColumnsFromCollectionName(string colName) {
			Param.Check(myColumnManager.Contains(colName));
			return GetColumnsFromCollection(myColumnManager[colName]);			
		}

		//..................................................................
		private void CreateColumnsFromCollection(QColumnCollection cols) {
			GridColumnHeader[] colHdrs = GetColumnsFromCollection(cols);
			// With auto-fit on, widths come from FitColumns. With it off, columns whose caption
			// already exists keep their current width. For example, if "Last" is 80 wide now and
			// the new set is "Last" and "Bid", the result is Last 80 and Bid 100.
			if(myGrid.AutoFitColumns) { 
				myGrid.SuspendGridStructure();
				myGrid.DeleteAllColumns();
				myGrid.AppendColumns(colHdrs);
				myGrid.FitColumns();
				myGrid.ResumeGridStructure();
			} else {
				QColumnWidths curColWidths = getCurColumnWidths();			
				ApplyWidths(colHdrs, curColWidths);
				myGrid.SuspendGridStructure();
				myGrid.DeleteAllColumns();
				myGrid.AppendColumns(colHdrs);
				myGrid.ResumeGridStructure();
			}
			// Every column change, including one made by ChooseColumns, is recorded as one undo
			// step named "change columns".
			SubmitUndo("change columns");
		}
		//................
		private void CreateDefaultColumns() {
			CreateColumnsFromCollection(myColumnManager.DefaultColumns);
		}
		//................
		private void CreateColumnsFromCollectionName(string colName) {
			CreateColumnsFromCollection(myColumnManager[colName]);
		}


		//..................................................................
		public GridColumnHeader[] GetColumnsFromFields(RecordField[] flds) {
			// A null field yields a blank, centred column with no ExtId. Every header starts at
			// width 100, which callers such as deserializeColumns may overwrite.
			GridColumnHeader[] colHdrs = new GridColumnHeader[flds.Length];
			for(int i = 0; i < flds.Length; i++) {
				colHdrs[i] = new GridColumnHeader();
				if(flds[i] == null) {
					colHdrs[i].ExtId = null;
				} else {
					colHdrs[i].ExtId = new SQColumn(flds[i]);
				}
				if(flds[i] == null) {
					colHdrs[i].HAlign = EHorAlign.Center;
				} else {
					colHdrs[i].HAlign = InstrumentSource.GetHorizontalAlignment(flds[i]);
				}
				if(flds[i] == null) {
					colHdrs[i].Text = "";
				} else {
					colHdrs[i].Text = myAbbreviatedColumnHeaders ? flds[i].AbbreviatedCaption : flds[i].Caption;
				}
				colHdrs[i].Width = 100;
			}
			return colHdrs;
		}
		
		//.................................................
		private QColumnCollection getCurColumnCollection() {
			return getCurColumnCollection(false);
		}
		//......
		private QColumnCollection getCurColumnCollection(bool setName) {
			// Columns without ExtId are added as empty SQColumns, so the collection has exactly as
			// many entries as the grid has columns.
			QColumnCollection cols = new QColumnCollection();
			for(int i = 0; i < myGrid.Columns.Count; i++) {
				object ext = myGrid.Columns[i].ExtId;
				if(ext == null) {
					cols.Add(new SQColumn(""));
				} else {
					cols.Add((SQColumn)ext);
				}
			}
			// When requested, the collection is named after a matching predefined column set, so
			// the chooser dialog can show which set is in use.
			if(setName) {
				cols.Name = myColumnManager.GetMatchingColumnSetName(cols);
			}
			return cols;
		}

		//..................................................................
		private QColumnWidths getCurColumnWidths() {
			QColumnWidths widths = new QColumnWidths();
			for(int i = 0; i < myGrid.Columns.Count; i++) {
				int width = myGrid.Columns[i].Width;
				string name = myGrid.Columns[i].Text;
				// Widths are keyed by caption, so if two columns share a caption, the width of the
				// later one is kept.
				widths[name] = width;
			}
			return widths;
		}

		//..................................................................
		public bool ChooseColumns() {
			// Returns false, leaving the columns untouched, when the dialog is cancelled;
			// otherwise the chosen set replaces the current columns.
			QColumnCollection oldSelection = getCurColumnCollection(true);
			QColumnCollection chosenCollection;
			if(!QuotesColumnDialog.Choose(oldSelection, out chosenCollection)) {
				return false;
			}
			CreateColumnsFromCollection(chosenCollection);
			return true;
		}

		//....................................................
		private void checkRow(int rowIndex) {
			// Valid indexes run from 0 to Rows.Count minus 1; for a grid with 4 rows, 0 to 3 pass.
			Param.check(0 <= rowIndex && rowIndex < myGrid.Rows.Count);
		}
		#endregion ------------------------ end of themes&columns -------------------------
	}
}
