/*
 * Binds an option-summary grid to row objects built from a set of OSControl instances and answers
 * the grid's callbacks for rows, cells, row headers, context menus and in-place editing.
 * SetOSControls rebuilds the rows: each control gets a single-total row, then its item rows and a
 * blank separator when it is expanded, and a grand-total row goes last. Measuring and drawing are
 * forwarded to the IOSSummaryRow stored in each grid row's ExtId; a null ExtId is drawn as an
 * empty row. Columns come from a shared column-set manager and styling from a shared theme
 * collection, and both are subscribed in the constructors and released in Dispose. State is saved
 * as named blocks whose read order must match the write order, and user actions are recorded
 * through the parent control's undo.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

using DalleZo.Avalanche;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.EasyBookmark;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;

using U  = DalleZo.Avalanche.OptionSourceAnalytics.OSFields;

namespace DalleZo.Avalanche.OptionSource {
  /// <summary>
  /// The grid calls back through these interfaces, so every grid row's ExtId must be either an
  /// IOSSummaryRow or null; the callbacks cast ExtId directly and treat null as a blank separator
  /// row.
  /// </summary>
  public class OSSummaryDataSource: IOSDataSource, IGridDataSource, IGridMixedSource, IGridRowSource, IGridCellSource, IGridContextMenuSource, IGridInPlaceEditSource, IGridFontSizeFitter, IGridRowHeaderCellSource, IDisposable {
    public delegate void AutoFitColumnsChangedHandler(OSSummaryDataSource source, bool newValue);
    public delegate void AutoFitFontChangedHandler(OSSummaryDataSource source, bool newValue);
    public delegate void ColumnSetChangedHandler(OSSummaryDataSource source, string columnSetName);
    /// <summary>
    /// Per-row expanded and selected flags read from a saved stream; getInfoMapToUse hands it to
    /// the next SetOSControls call only once and then clears it.
    /// </summary>
    private OSSingleTotalInfoMap mySavedInfoMap = null;
    private Kit myKit;
    private OSInstrumentSource myRecordSource;
    private GridControl myGrid;
    /// <summary>
    /// Row objects currently linked to grid rows, kept so deleteAllRows and dropRowObject can
    /// dispose them; blank separator rows have no entry here.
    /// </summary>
    private OSSummaryRowCollection myRows = new OSSummaryRowCollection();
    private AddTabOptionsMenuItems myToiDelegate;
    private ViewSymbolMenuItems myViewSymDelegate;
    private ThemeRecord myTheme;
    private ThemeRecordCollection myThemeCollection = null;
    private OSColumnCollectionManager myColumnManager;
    private ThemeKitCollection myThemeKitCollection = null;
    /// <summary>
    /// Last column-set name reported through ColumnSetChanged; it starts empty, so the first check
    /// raises the event only if the current columns match a named set.
    /// </summary>
    private string myPrvColumnSetName = "";
    public event AutoFitColumnsChangedHandler AutoFitColumnsChanged;
    public event AutoFitFontChangedHandler AutoFitFontChanged;
    public event ColumnSetChangedHandler ColumnSetChanged;
    /// <summary>
    /// Order matters: grid defaults are set before the grid is bound, initThemes must run before
    /// the Theme setter uses the theme collection, the Theme must exist before OSInstrumentSource
    /// reads Theme.OSOptions, and initColumns supplies the manager that CreateDefaultColumns needs.
    /// </summary>
    public OSSummaryDataSource(Kit kit, GridControl grid, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate) {
      Param.check(kit!=null && grid!=null);
      myKit = kit;
      myGrid = grid;
      setDefaultGridProperties();
      myGrid.DataSource = this;
      myGrid.MouseMove += new System.Windows.Forms.MouseEventHandler(gridMouseMoveHandler);
      myGrid.GridStructureChangedEvent += new GridControl.GenericGridEventHandler(GridStructChangedHandler);
      myGrid.RowDndFinishedEvent += new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
      myGrid.ColumnDndFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
      myGrid.RowResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
      myGrid.ColumnResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
      myGrid.RowHeaderClickEvent += new GridControl.GenericGridPositionInfoEventHandler(GridRowHeaderClickHandler);
      myGrid.AllowDrop = true;
      myToiDelegate = toiDelegate;
      myViewSymDelegate = viewSymDelegate;
      initCompositeStatus();
      initThemes();
      initColumns();
      // The default theme is cloned here and cloned again inside the Theme setter, so the shared
      // collection's instance is never held or disposed by this object.
      Theme = myThemeCollection.DefaultTheme.Clone();
      myRecordSource = new OSInstrumentSource(kit, Theme.OSOptions);
      CreateDefaultColumns();
      myGrid.AutoSizeAllRows();
      TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
      FormatDefinition.Changed += new FormatDefinitionChanged(OnFormatDefinitionChanged);
    }
    /// <summary>
    /// Uses the same grid wiring as the other constructor, but the theme, columns, grid options and
    /// selection are read from the stream before the instrument source is built. No rows are
    /// created here; any saved single-total flags wait in mySavedInfoMap for the first
    /// SetOSControls.
    /// </summary>
    public OSSummaryDataSource(Kit kit, GridControl grid, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, IFormatter formatter, Stream stream) {
      Param.check(kit!=null && grid!=null);
      myKit = kit;
      myGrid = grid;
      setDefaultGridProperties();
      myGrid.DataSource = this;
      myGrid.MouseMove += new System.Windows.Forms.MouseEventHandler(gridMouseMoveHandler);
      myGrid.GridStructureChangedEvent += new GridControl.GenericGridEventHandler(GridStructChangedHandler);
      myGrid.RowDndFinishedEvent += new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
      myGrid.ColumnDndFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
      myGrid.RowResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
      myGrid.ColumnResizingFinishedEvent += new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
      myGrid.RowHeaderClickEvent += new GridControl.GenericGridPositionInfoEventHandler(GridRowHeaderClickHandler);
      myGrid.AllowDrop = true;
      myToiDelegate = toiDelegate;
      myViewSymDelegate = viewSymDelegate;
      initCompositeStatus();
      initThemes();
      initColumns();
      Deserialize(formatter, stream);
      myRecordSource = new OSInstrumentSource(kit, Theme.OSOptions);
      // Rows are auto-sized only when auto-fit columns is on after deserialization, which may have
      // changed that flag.
      if(myGrid.AutoFitColumns) myGrid.AutoSizeAllRows();
      TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
      FormatDefinition.Changed += new FormatDefinitionChanged(OnFormatDefinitionChanged);
    }
    /// <summary>
    /// Null when the grid is not hosted directly inside an OSSummaryControl.
    /// </summary>
    public OSSummaryControl ParentOSSummaryControl { get { return myGrid.Parent as OSSummaryControl; } }

    /// <summary>
    /// Scans the linked row objects and returns the first grand-total row, or null before any rows
    /// are built.
    /// </summary>
    internal OSGrandTotalRow GrandTotalRow { get {
        foreach(IOSSummaryRow row in myRows) {
          if(row is OSGrandTotalRow) {
            return row as OSGrandTotalRow;
          }
        }
        return null;
      } }
    /// <summary>
    /// Walks grid rows in their current display order and collects only single-total rows, so item
    /// rows, blank rows and the grand total are skipped; the nth entry is the nth single-total row
    /// as the user currently sees it.
    /// </summary>
    private OSSingleTotalInfoMap getInfoMapFromGrid() {
      OSSingleTotalInfoMap result = new OSSingleTotalInfoMap();
      OSSingleTotalRow stRow;
      foreach(GridRowHeader gridRow in myGrid.Rows) {
        stRow = gridRow.ExtId as OSSingleTotalRow;
        if(stRow != null) result.AddInfo(stRow);
      }
      return result;
    }
    /// <summary>
    /// Saved flags from deserialization win exactly once; clearing the field makes every later
    /// rebuild take its flags from the live grid instead.
    /// </summary>
    private OSSingleTotalInfoMap getInfoMapToUse() {
      OSSingleTotalInfoMap result = this.mySavedInfoMap;
      this.mySavedInfoMap = null;
      if(result == null) result = this.getInfoMapFromGrid();
      return result;
    }
    /// <summary>
    /// The grand-total row's StructureChanged handler is detached before the row is disposed, so no
    /// subscription to this object survives; the list and the grid rows are cleared after all row
    /// objects are disposed.
    /// </summary>
    private void deleteAllRows() {
      // factor this out since this does not require me to be within structure suspension
      foreach(IOSSummaryRow summaryRow in myRows) {
        if(summaryRow != null) {
          if(summaryRow is OSGrandTotalRow) {
            (summaryRow as OSGrandTotalRow).StructureChanged -= new OSGrandTotalRowEventHandler(gtRow_StructureChanged);
          }
          summaryRow.Dispose();
        }
      }
      myRows.Clear();
      myGrid.DeleteAllRows();
    }
    /// <summary>
    /// Rebuilds rows only when hosted in an OSForm, passing true so controls without saved flags
    /// start expanded.
    /// </summary>
    public void RefreshOSControls() {
      OSForm ownerOSForm = this.ParentForm as OSForm;
      if(ownerOSForm != null) this.SetOSControls(ownerOSForm.OSControls, true);
    }
    /// <summary>
    /// Flags are captured before deleteAllRows because getInfoMapFromGrid reads the rows that are
    /// about to be removed. Flags are matched by position: with three controls and two saved
    /// entries, controls 0 and 1 keep their saved flags and control 2 defaults to selected, with
    /// its expansion taken from expandedPositions.
    /// </summary>
    public void SetOSControls(OSControl[] osControls, bool expandedPositions) {
      OSSingleTotalInfoMap savedInfos = this.getInfoMapToUse();
      myGrid.SuspendGridStructure();
        deleteAllRows();
        OSGrandTotalRow gtRow = new OSGrandTotalRow(this, myRecordSource);
        int idx = 0;
        OSSingleTotalInfo oldinfo;
        bool isSelected, isExpanded;
        OSSingleTotalRow stRow;
        // Layout per control: the single-total row, then, if expanded, its item rows and a null
        // blank row; the grand-total row is appended after the loop.
        foreach(OSControl osCtrl in osControls) {
          oldinfo = savedInfos.GetInfoAt(idx++);
          isSelected = oldinfo != null ? oldinfo.IsSelected : true;
          isExpanded = oldinfo != null ? oldinfo.IsExpanded : expandedPositions;
          stRow = new OSSingleTotalRow(this, osCtrl, isSelected, isExpanded);
          appendRow(stRow);
          if(stRow.IsExpanded) {
            foreach(OSSingleItemRow itemRow in stRow.ItemRows) {
              appendRow(itemRow);
            }
            appendRow(null);
          }
          // The grand total aggregates only single-total rows whose select box is checked.
          if(stRow.IsSelected) gtRow.Add(stRow);
        }
        appendRow(gtRow);
        // GrandTotalRow finds gtRow because appendRow already linked it into myRows; deleteAllRows
        // detaches this handler again on the next rebuild.
        this.GrandTotalRow.StructureChanged += new OSGrandTotalRowEventHandler(gtRow_StructureChanged);
      myGrid.ResumeGridStructure();
    }
    // Serialization // - - - - - - - - - - - - - - - - - - - -
    private void Deserialize(IFormatter formatter, Stream stream) {
      myGrid.SuspendGridStructure();
        HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
        ha.BeginRead();
          ha.Formatter.BeginReadBlock();
            deserializeOptions(formatter,stream);
          ha.Formatter.EndReadBlock();
          ha.Formatter.BeginReadBlock();
            deserializeTheme(formatter,stream);
          ha.Formatter.EndReadBlock();
          ha.Formatter.BeginReadBlock();
            deserializeColumns(formatter,stream);
          ha.Formatter.EndReadBlock();
          ha.Formatter.BeginReadBlock();
            deserializeGridOptions(formatter,stream);
          ha.Formatter.EndReadBlock();
          ha.Formatter.BeginReadBlock();
            deserializeSelection(formatter, stream);
          ha.Formatter.EndReadBlock();
          if(ha.Formatter.IsNextNodeName("SingleTotalInfos")) {
            ha.Formatter.BeginReadBlock();
              this.deserializeSingleTotalInfos(formatter, stream);
            ha.Formatter.EndReadBlock();
          }
        ha.EndRead();
      myGrid.ResumeGridStructure();
    }
    private void applySingleTotalInfos() {
    }
    /// <summary>
    /// Each section is a named block; Deserialize reads them back in exactly this order, so adding
    /// or reordering a block must be done in both methods.
    /// </summary>
    public void Serialize(IFormatter formatter, Stream stream) {
      HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
      ha.BeginWrite();
        ha.Formatter.BeginWriteBlock("Options");
          serializeOptions(formatter,stream);
        ha.Formatter.EndWriteBlock();
        ha.Formatter.BeginWriteBlock("Theme");
          serializeTheme(formatter,stream);
        ha.Formatter.EndWriteBlock();
        ha.Formatter.BeginWriteBlock("Columns");
          serializeColumns(formatter,stream);
        ha.Formatter.EndWriteBlock();
        ha.Formatter.BeginWriteBlock("GridOptions");
          serializeGridOptions(formatter,stream);
        ha.Formatter.EndWriteBlock();
        ha.Formatter.BeginWriteBlock("Selection");
          serializeSelection(formatter, stream);
        ha.Formatter.EndWriteBlock();
        ha.Formatter.BeginWriteBlock("SingleTotalInfos");
          serializeSingleTotalInfos(formatter, stream);
        ha.Formatter.EndWriteBlock();
      ha.EndWrite();
    }
    /// <summary>
    /// Written from the live grid rows, so the saved flags follow the current display order of
    /// single-total rows.
    /// </summary>
    private void serializeSingleTotalInfos(IFormatter formatter, Stream stream) {
      OSSingleTotalInfoMap infoMap = this.getInfoMapFromGrid();
      infoMap.Serialize(formatter, stream);
    }
    private void deserializeSingleTotalInfos(IFormatter formatter, Stream stream) {
      OSSingleTotalInfoMap infoMap = new OSSingleTotalInfoMap(formatter, stream);
      this.mySavedInfoMap = infoMap;
    }
    
    private void serializeOptions(IFormatter formatter, Stream stream) {
    }
    private void deserializeOptions(IFormatter formatter, Stream stream) {
    }
    /// <summary>
    /// A named theme is stored by name only, so loading picks up the current version from the
    /// shared collection; an unnamed theme is written as a marker name followed by a Content block
    /// holding the full theme.
    /// </summary>
    private void serializeTheme(IFormatter formatter, Stream stream) {
      HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
      ha.BeginWrite();
        bool isPrivateTheme = myTheme.Name.Length == 0;
        string text = isPrivateTheme ? "***PRIVATE THEME***" : myTheme.Name;
        ha.Formatter.Serialize(text, "Name");
        if(isPrivateTheme) {
          ha.Formatter.BeginWriteBlock("Content");
            myTheme.Save(ha.Formatter, ha.WriteStream);
          ha.Formatter.EndWriteBlock();
        }
      ha.EndWrite();
    }
    /// <summary>
    /// The marker name selects an inline theme read from the Content block; any other name is
    /// looked up in the shared collection, and a name that no longer exists falls back to a clone
    /// of the default theme.
    /// </summary>
    private void deserializeTheme(IFormatter formatter, Stream stream) {
      HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
      ha.BeginRead();
      string storedName = (string)ha.Formatter.Deserialize();
      bool isPrivateTheme = storedName == "***PRIVATE THEME***";
      ThemeRecord theme;
      if(isPrivateTheme) {
        theme = new ThemeRecord();
        ha.Formatter.BeginReadBlock();
          theme.Load(ha.Formatter, ha.ReadStream);
        ha.Formatter.EndReadBlock();
      }
      else { // public theme
        if(myThemeCollection.Contains(storedName)) {
          theme = myThemeCollection[storedName].Clone();
        }
        else {
          theme = myThemeCollection.DefaultTheme.Clone();
        }
      }
      this.Theme = theme;
      ha.EndRead();
    }
    /// <summary>
    /// Looks in the OSFields table first, then in the kit's record fields by exact name; returns
    /// null when neither has the name.
    /// </summary>
    private RecordField getRecordFieldFromName(string name) {
      RecordField result = U.GetRecordFieldByName(name);
      if(result != null) return result;
      RecordField[] flds = (myKit as RecordFacet).GetFields();
      foreach(RecordField fld in flds) {
        if(fld.Name == name) {
          return fld;
        }
      }
      return null;
    }
    /// <summary>
    /// A name that matches no known field still yields a string-typed field built from the name
    /// alone, so a saved column is restored even when its field no longer exists.
    /// </summary>
    private RecordField getOrCreateRecordFieldFromName(string name) {
      RecordField result = this.getRecordFieldFromName(name);
      // if we failed to find a suitable match - make up a field
      if(result == null) result = new RecordField(name, name, typeof(string));
      return result;
    }
    /// <summary>
    /// Names and widths are written as parallel arrays indexed by column position; a column with no
    /// ExtId is written with an empty name.
    /// </summary>
    private void serializeColumns(IFormatter formatter, Stream stream) {
      HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
      ha.BeginWrite();
        int numCols = myGrid.Columns.Count;
        string[] colNames = new string[numCols];
        int[] colWidths = new int[numCols];
        for(int i=0; i<numCols; i++) {
          object extId = myGrid.Columns[i].ExtId;
          colWidths[i] = myGrid.Columns[i].Width;
          if(extId == null) {
            colNames[i] = "";
          }
          else {
            SOSColumn col = (SOSColumn)extId;
            colNames[i] = col.fld.Name;
          }
        }
        ha.Formatter.Serialize(colNames, "Names");
        ha.Formatter.Serialize(colWidths, "Widths");
      ha.EndWrite();
    }
    /// <summary>
    /// Each stored name is mapped through getOrCreateRecordFieldFromName and widths are applied by
    /// position. When zero names are stored the method returns early and the grid's current columns
    /// stay unchanged.
    /// </summary>
    private void deserializeColumns(IFormatter formatter, Stream stream) {
      HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
      ha.BeginRead();
        string[] colNames = (string[])ha.Formatter.Deserialize();
        int[] colWidths = (int[])ha.Formatter.Deserialize();
        int numCols = colNames.Length;
      ha.EndRead();
      if(numCols == 0) return;
      RecordField[] flds = new RecordField[numCols];
      int i;
      for(i=0; i<numCols; i++) flds[i] = getOrCreateRecordFieldFromName(colNames[i]);
      GridColumnHeader[] colHdrs = GetColumnsFromFields(flds);
      for(i=0; i<colHdrs.Length; i++) colHdrs[i].Width = colWidths[i];
      myGrid.SuspendGridStructure();
        myGrid.DeleteAllColumns();
        myGrid.AppendColumns(colHdrs);
      myGrid.ResumeGridStructure();
    }
    /// <summary>
    /// Grid options are written as one NamedValues object; the keys read back in
    /// deserializeGridOptions must match these.
    /// </summary>
    private void serializeGridOptions(IFormatter formatter, Stream stream) {
      NamedValues values = new NamedValues("GridOptions");
      values["RowHeaderStyle"] = myGrid.RowHeaderStyle;
      values["HideScrollbars"] = myGrid.HideScrollbars;
      values["AutoFitColumns"] = AutoFitColumns;
      values["AutoFitFont"] = AutoFitFont;
      formatter.Serialize(stream, values);
    }
    /// <summary>
    /// The row header style is set to the fixed default flags rather than read from the stored
    /// values. AutoFitColumns and AutoFitFont go through their properties, so a changed value
    /// raises the matching event and submits an undo step.
    /// </summary>
    private void deserializeGridOptions(IFormatter formatter, Stream stream) {
      NamedValues values = (NamedValues)formatter.Deserialize(stream);
      myGrid.RowHeaderStyle = GridControl.ERowHeaderStyle.RowNumbers | GridControl.ERowHeaderStyle.Sorting | GridControl.ERowHeaderStyle.ResetSorting;
      myGrid.HideScrollbars = (bool)values["HideScrollbars"];
      AutoFitColumns = (bool)values["AutoFitColumns"];
      AutoFitFont = (bool)values["AutoFitFont"];
    }
    /// <summary>
    /// Selection is written before scroll position, and deserializeSelection reads them in the same
    /// order.
    /// </summary>
    private void serializeSelection(IFormatter formatter, Stream stream) {
      myGrid.SaveSelection(formatter, stream);
      myGrid.SaveScrollPosition(formatter, stream);
    }

    /// <summary>
    /// Any exception while loading selection or scroll position is swallowed, so the rest of the
    /// stream still loads and the grid keeps whatever selection it had.
    /// </summary>
    private void deserializeSelection(IFormatter formatter, Stream stream) {
      try {
        myGrid.LoadSelection(formatter, stream);
        myGrid.LoadScrollPosition(formatter, stream);
      }
      catch {}
    }
    // IGridDataSource/IDisposable methods // - - - - - - - - - 
    public void Dispose() {
      TimeDisplay.TimeDisplayChanged -= new TimeDisplayChanged(OnTimeDisplayChanged);
      FormatDefinition.Changed -= new FormatDefinitionChanged(OnFormatDefinitionChanged);
      SimpleObjectIdMap.Instance.RemoveObject(this);
      myGrid.SuspendGridStructure();
        deleteAllRows();
        myRows = null;
        if(myRecordSource != null) myRecordSource.Dispose();
        if(myGrid != null) {
          myGrid.MouseMove     -= new System.Windows.Forms.MouseEventHandler(gridMouseMoveHandler);
          myGrid.GridStructureChangedEvent -= new GridControl.GenericGridEventHandler(GridStructChangedHandler);
          myGrid.RowDndFinishedEvent -= new GridControl.GenericGridEventHandler(GridRowDndFinishedHandler);
          myGrid.ColumnDndFinishedEvent -= new GridControl.GenericGridEventHandler(GridColumnDndFinishedHandler);
          myGrid.RowResizingFinishedEvent -= new GridControl.GenericGridEventHandler(GridRowResizingFinishedHandler);
          myGrid.ColumnResizingFinishedEvent -= new GridControl.GenericGridEventHandler(GridColumnResizingFinishedHandler);
          myGrid.RowHeaderClickEvent -= new GridControl.GenericGridPositionInfoEventHandler(GridRowHeaderClickHandler);
        }
        myGrid = null;
        deinitCompositeStatus();
        deinitThemes();
        deinitColumns();
    }
    /// <summary>
    /// Time display and number format settings are global, so any change repaints the whole grid.
    /// </summary>
    private void OnTimeDisplayChanged() {
      myGrid.InvalidateAll();
    }
    private void OnFormatDefinitionChanged() {
      myGrid.InvalidateAll();
    }
    /// <summary>
    /// Undo steps are forwarded to the hosting OSSummaryControl.
    /// </summary>
    private void SubmitUndo(string actionName) {
      ParentOSSummaryControl.SubmitUndo(actionName);
    }
    // auxilliary functions // - - - - - - - - - - - - - - - // - - - - - - - - - - - -
    // setupers
    private void setDefaultGridProperties() { myGrid.EnableColumnResizing = true;
                               myGrid.EnableRowResizing = false;
                               myGrid.HeaderHeight = 0;
                               myGrid.NonScrollableColumnCount = 1;
                               myGrid.Name = "gridControl";
                               myGrid.TabIndex = 1;
                               myGrid.Text = "gridControl";
                               myGrid.RowHeaderStyle = GridControl.ERowHeaderStyle.RowNumbers | GridControl.ERowHeaderStyle.Sorting | GridControl.ERowHeaderStyle.ResetSorting;
                               myGrid.AutoFitColumns = true;
                               myGrid.MultiSelect = true;
                               myGrid.SelectColumnHeaderOnMouseOver = true;
                               myGrid.EnableRowDnd = false;
                               myGrid.UseGdi = false;
                               myGrid.UseGdiDoubleBuffer = false;
                               myGrid.PaintThrottlePeriodMs = 0;
                               myGrid.InitKeyboardMapper("OptionSource");
    }
    /// <summary>
    /// Copies the theme's header, default and alternate cell kits, alternation count and grid-line
    /// colours and widths onto the grid in one structure suspension.
    /// </summary>
    private void applyThemeToGrid() {
      myGrid.SuspendGridStructure();
        myGrid.HeaderCellKit = myTheme.CreateCellKitPair(ECellType.Header);
        myGrid.DefaultCellKit = myTheme.CreateCellKitPair(ECellType.Default);
        myGrid.AltCellKit = myTheme.CreateCellKitPair(ECellType.Alternate);
        myGrid.AltCount = myTheme.AltCount;
        myGrid.HGridLinesColor = myTheme.GridLines.Horizontal.Color;
        myGrid.HGridLinesWidth = myTheme.GridLines.Horizontal.Width;
        myGrid.VGridLinesColor = myTheme.GridLines.Vertical.Color;
        myGrid.VGridLinesWidth = myTheme.GridLines.Vertical.Width;
        myGrid.TrailingEmptyRowsCount = 0;
        myGrid.RemoveExtraTrailingRows = true;
      myGrid.ResumeGridStructure();
    }
    /// <summary>
    /// Widths are matched by header text; a header whose text is not in the map keeps the width it
    /// already has.
    /// </summary>
    private void ApplyWidths(GridColumnHeader[] colHdrs, OSColumnWidths colWidths) {
      foreach(GridColumnHeader ch in colHdrs) {
        if(colWidths.Contains(ch.Text)) ch.Width = colWidths[ch.Text];
      }
    }
    /// <summary>
    /// Spacer columns (null field) align left, the listed fields are centred or right-aligned, and
    /// every other field uses InstrumentSource's alignment.
    /// </summary>
    private static EHorAlign GetHorizontalAlignment(RecordField fld) {
      if(fld == null)         return EHorAlign.Left;
      if(fld == U.PC)         return EHorAlign.Center;
      if(fld == U.U)          return EHorAlign.Center;
      if(fld == U.USD_Price)  return EHorAlign.Right;
      if(fld == U.USD_Value)  return EHorAlign.Right;
      if(fld == U.USD_SinglePL)  return EHorAlign.Right;
      if(fld == U.USD_TotalPL)  return EHorAlign.Right;
      if(fld == U.USD_Theta)  return EHorAlign.Right;
      if(fld == U.USD_Vega)  return EHorAlign.Right;
      return InstrumentSource.GetHorizontalAlignment(fld);
    }
    /// <summary>
    /// Only record-field columns get an ExtId, so spacer columns are stored as null and skipped by
    /// column serialization; every header starts at width 100.
    /// </summary>
    private GridColumnHeader[] GetColumnsFromCollection(OSColumnCollection cols) { 
      GridColumnHeader[] result = new GridColumnHeader[cols.Count];
      for(int i=0; i<cols.Count; i++) {
        result[i] = new GridColumnHeader();
        result[i].ExtId = cols[i].IsRecordField() ? cols[i] : null; // Avoid serialization problems when column is a spacer.
        result[i].Text = cols[i].ToString();
        result[i].HAlign = GetHorizontalAlignment(cols[i].fld);
        result[i].Width = 100;
      }
      return result;
    }
    private GridColumnHeader[] GetDefaultColumns() {
      return GetColumnsFromCollection(myColumnManager.DefaultColumns);
    }
    /// <summary>
    /// Precondition: the named set must exist in the column manager.
    /// </summary>
    private GridColumnHeader[] GetColumnsFromCollectionName(string colName) {
      Param.Check(myColumnManager.Contains(colName));
      return GetColumnsFromCollection(myColumnManager[colName]);
    }
    /// <summary>
    /// With auto-fit on, the new columns replace the old ones and are fitted to the grid width.
    /// Otherwise widths carry over by header text: if Price is 80 wide and the new set has Price
    /// and Delta, Price stays 80 and Delta gets the default 100. Both paths submit one undo step.
    /// </summary>
    private void CreateColumnsFromCollection(OSColumnCollection cols) {
      GridColumnHeader[] colHdrs = GetColumnsFromCollection(cols);  
      if(myGrid.AutoFitColumns) {
        myGrid.SuspendGridStructure();
          myGrid.DeleteAllColumns();
          myGrid.AppendColumns(colHdrs);
          myGrid.FitColumns();
        myGrid.ResumeGridStructure();
      }
      else {
        OSColumnWidths widths = getCurColumnWidths();
        ApplyWidths(colHdrs, widths);
        myGrid.SuspendGridStructure();
          myGrid.DeleteAllColumns();
          myGrid.AppendColumns(colHdrs);
        myGrid.ResumeGridStructure();
      }
      SubmitUndo("change columns");
    }
    /// <summary>
    /// A set named "Summary Columns" is preferred when the manager has one; otherwise the manager's
    /// default columns are used.
    /// </summary>
    private void CreateDefaultColumns() {
      if(myColumnManager.Contains("Summary Columns")) {
        CreateColumnsFromCollection(myColumnManager["Summary Columns"]);
        return;
      }
      CreateColumnsFromCollection(myColumnManager.DefaultColumns);
    }
    private void CreateColumnsFromCollectionName(string colName) {
      CreateColumnsFromCollection(myColumnManager[colName]);
    }
    /// <summary>
    /// A null field becomes a spacer column with empty text and no ExtId; any other field is
    /// wrapped in a new SOSColumn and titled with the field name.
    /// </summary>
    public GridColumnHeader[] GetColumnsFromFields(RecordField[] flds) {
      GridColumnHeader[] colHdrs = new GridColumnHeader[flds.Length];
      for(int i=0; i<flds.Length; i++) {
        colHdrs[i] = new GridColumnHeader();
        if(flds[i]==null) {
          colHdrs[i].ExtId = null;
        }
        else {
          colHdrs[i].ExtId = new SOSColumn(flds[i]);
        }
        colHdrs[i].HAlign = GetHorizontalAlignment(flds[i]);
        if(flds[i] == null) colHdrs[i].Text = "";
        else colHdrs[i].Text = flds[i].Name;
        colHdrs[i].Width = 100;
      }
      return colHdrs;
    }
    private OSColumnCollection getCurColumnCollection() { return getCurColumnCollection(false); }
    /// <summary>
    /// Spacer columns are added as SOSColumn("") so the collection keeps one entry per grid column;
    /// with setName true, the name is whichever manager set matches the current columns.
    /// </summary>
    private OSColumnCollection getCurColumnCollection(bool setName) {
      OSColumnCollection result = new OSColumnCollection();
      for(int i=0; i<myGrid.Columns.Count; i++) {
        object extId = myGrid.Columns[i].ExtId;
        if(extId == null) result.Add(new SOSColumn(""));
        else result.Add((SOSColumn)extId);
      }
      if(setName) result.Name = myColumnManager.GetMatchingColumnSetName(result);
      return result;
    }
    /// <summary>
    /// Widths keyed by header text; if two columns share a text, the later column's width wins.
    /// </summary>
    private OSColumnWidths getCurColumnWidths() {
      OSColumnWidths result = new OSColumnWidths();
      for(int i=0; i<myGrid.Columns.Count; i++) {
        int w = myGrid.Columns[i].Width;
        string colName = myGrid.Columns[i].Text;
        result[colName] = w;
      }
      return result;
    }
    /// <summary>
    /// Returns true only when the dialog was confirmed and the new columns were applied.
    /// </summary>
    public bool ChooseColumns() {
      OSColumnCollection curCols = getCurColumnCollection(true);
      OSColumnCollection newCols;
      if(OSColumnDialog.Choose(curCols, out newCols)) {
        CreateColumnsFromCollection(newCols);
        return true;
      }
      return false;
    }
    /// <summary>
    /// Precondition for every index-based row helper: the index must address an existing grid row.
    /// </summary>
    private void checkRow(int rowIndex) { Param.check(0 <= rowIndex && rowIndex < myGrid.Rows.Count); }
    /// <summary>
    /// Null ExtId marks a blank separator row, so callers must handle a null result.
    /// </summary>
    private IOSSummaryRow getRowObject(object extRowId) { if(extRowId == null) return null; return (IOSSummaryRow)extRowId; }
    private IOSSummaryRow getRowObject(int rowIndex) { checkRow(rowIndex); return getRowObject(myGrid.Rows[rowIndex].ExtId); }
    private bool isEmptyRow(int rowIndex) { checkRow(rowIndex); return myGrid.Rows[rowIndex].ExtId == null; }
    /// <summary>
    /// Every cell gets an info with isEditable false, so GetInPlaceEditor stops before creating an
    /// editor.
    /// </summary>
    private SOSRowEditInfo getEditInfo(object extRowId, object extColId) {
      SOSRowEditInfo result;
      result.isEditable = false;
      result.isUpdatable = false;
      result.editActionTitle = "";
      result.initEditCtx = "";
      result.editFont = null;
      return result;
    }
    /// <summary>
    /// Unlinks and disposes the row object but leaves the grid row in place; callers decide whether
    /// to delete or clear it.
    /// </summary>
    private void dropRowObject(int rowIndex) {
      checkRow(rowIndex);
      IOSSummaryRow rowObject = getRowObject(rowIndex);
      if(rowObject !=null) {
        myRows.Remove(rowObject);
        rowObject.Dispose();
      }
    }
    /// <summary>
    /// The GUI proxy is bound to this row index, the object is tracked in myRows for disposal, and
    /// the row height is fitted to its content.
    /// </summary>
    private void linkRowObject(IOSSummaryRow rowObject, int rowIndex) {
      checkRow(rowIndex);
      myGrid.Rows[rowIndex].ExtId = rowObject;
      rowObject.GUIProxy = new GridControlRow(myGrid, rowIndex);
      myRows.Add(rowObject);
      myGrid.AutoSizeRow(rowIndex);
    }
    /// <summary>
    /// The grid row is removed only if it is still valid after the row object has been disposed.
    /// </summary>
    private void deleteRow(int rowIndex) { checkRow(rowIndex);
                                           dropRowObject(rowIndex);
                                           if(myGrid.IsRowValid(rowIndex)) myGrid.DeleteRow(rowIndex); }
    /// <summary>
    /// Deletes from the last index down so the earlier indices stay valid; start 2 with count 3
    /// deletes rows 4, 3 and 2.
    /// </summary>
    private void deleteRows(int startRowIndex, int rowCount) { for(int i=startRowIndex+rowCount-1; i>=startRowIndex; i--) deleteRow(i); }
    /// <summary>
    /// The row object is disposed while the grid row stays as an empty row, which is then
    /// re-measured.
    /// </summary>
    private void clearRow(int rowIndex) {
      checkRow(rowIndex);
      dropRowObject(rowIndex);
      if(myGrid.IsRowValid(rowIndex)) myGrid.ClearRow(rowIndex);
      if(myGrid.IsRowValid(rowIndex)) myGrid.AutoSizeRow(rowIndex);
    }
    /// <summary>
    /// Appending at Rows.Count; a null object leaves the new row blank with no ExtId.
    /// </summary>
    private void appendRow(IOSSummaryRow rowObject) { this.insertRow(rowObject, this.appendRowIndex()); }
    /// <summary>
    /// The empty row is inserted first so linkRowObject's checkRow sees a valid index.
    /// </summary>
    private void insertRow(IOSSummaryRow rowObject, int rowIndex) {
      myGrid.SuspendGridStructure();
      myGrid.InsertEmptyRowAt(rowIndex);
      if(rowObject != null) this.linkRowObject(rowObject, rowIndex);
      myGrid.ResumeGridStructure();
    }
    /// <summary>
    /// Reuses an existing grid row: the old object is disposed before the new one is linked at the
    /// same index.
    /// </summary>
    private void overwriteRow(IOSSummaryRow rowObject, int rowIndex) {
      checkRow(rowIndex);
      clearRow(rowIndex);
      if(rowObject != null) this.linkRowObject(rowObject, rowIndex);
    }
    /// <summary>
    /// Skips trailing blank rows; for rows [A, blank, B, blank, blank] the result is 2, and it is
    /// -1 when there are no rows or all are blank.
    /// </summary>
    private int lastUsedRowIndex() {
      int result = myGrid.Rows.Count - 1;
      while(result >= 0 && myGrid.Rows[result].ExtId == null) result--; 
      return result;
    }
    private int appendRowIndex() { return myGrid.Rows.Count; }
    // Save/Restore Settings //
    internal string saveOptionsToString() {
      HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
      f.BeginWrite();
        serializeOptions(f, f.WriteStream);
      f.EndWrite();
      return f.ContentAsXml;
    }
    internal void restoreOptionsFromString(string s) {
      HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
      f.BeginRead(s);
        deserializeOptions(f, f.ReadStream);
      f.EndRead();
    }
    internal string saveColumnsToString() {
      HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
      f.BeginWrite();
        serializeColumns(f, f.WriteStream);
      f.EndWrite();
      return f.ContentAsXml;
    }
    internal void restoreColumnsFromString(string s) {
      myGrid.SuspendGridStructure();
        HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
        f.BeginRead(s);
          deserializeColumns(f, f.ReadStream);
        f.EndRead();
      myGrid.ResumeGridStructure();
    }
    internal string saveThemeToString() {
      HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
      f.BeginWrite();
        serializeTheme(f, f.WriteStream);
      f.EndWrite();
      return f.ContentAsXml;
    }
    internal void restoreThemeFromString(string s) {
      myGrid.SuspendGridStructure();
        HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
        f.BeginRead(s);
          deserializeTheme(f, f.ReadStream);
        f.EndRead();
      myGrid.ResumeGridStructure();
    }
    internal string saveGridOptionsToString() {
      HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
      f.BeginWrite();
        serializeGridOptions(f, f.WriteStream);
      f.EndWrite();
      return f.ContentAsXml;
    }
    internal void restoreGridOptionsFromString(string s) {
      myGrid.SuspendGridStructure();
        HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
        f.BeginRead(s);
          deserializeGridOptions(f, f.ReadStream);
        f.EndRead();
      myGrid.ResumeGridStructure();
    }
    internal string saveSelectionToString() {
      HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
      f.BeginWrite();
        serializeSelection(f, f.WriteStream);
      f.EndWrite();
      return f.ContentAsXml;
    }
    internal void restoreSelectionFromString(string s) {
      myGrid.SuspendGridStructure();
        HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
        f.BeginRead(s);
          deserializeSelection(f, f.ReadStream);
        f.EndRead();
      myGrid.ResumeGridStructure();
    }
    // Theming
    private void initThemes() {
      myThemeCollection = ThemeRecordCollection.GetInstance();
      myThemeCollection.ThemeUpdated += new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
      myThemeCollection.ThemeDeleted += new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
      myThemeCollection.ThemeApply += new ThemeRecordCollection.ApplyToEventHandler(themeApply);
    }
    /// <summary>
    /// The current theme and its kit collection are owned by this object and disposed here.
    /// </summary>
    private void deinitThemes() {
      myThemeCollection.ThemeUpdated -= new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
      myThemeCollection.ThemeDeleted -= new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
      myThemeCollection.ThemeApply -= new ThemeRecordCollection.ApplyToEventHandler(themeApply);
      ThemeRecordCollection.ReleaseInstance();
      myThemeCollection = null;
      myTheme.Dispose();
      myThemeKitCollection.Dispose();
    }
    /// <summary>
    /// The column manager is a shared instance; deinitColumns unsubscribes and releases it and sets
    /// the field to null, which CheckAndFireColumnSetChanged tests.
    /// </summary>
    private void initColumns() {
      myColumnManager = OSColumnCollectionManager.GetInstance();
      myColumnManager.ColumnsUpdated += new OSColumnCollectionManager.UpdatedEventHandler(ColumnManager_ColumnsUpdated);
      myColumnManager.ColumnsDeleted += new OSColumnCollectionManager.DeletedEventHandler(ColumnManager_ColumnsDeleted);
    }
    private void deinitColumns() {
      myColumnManager.ColumnsUpdated -= new OSColumnCollectionManager.UpdatedEventHandler(ColumnManager_ColumnsUpdated);
      myColumnManager.ColumnsDeleted -= new OSColumnCollectionManager.DeletedEventHandler(ColumnManager_ColumnsDeleted);
      OSColumnCollectionManager.ReleaseInstance();
      myColumnManager = null;
    }
    /// <summary>
    /// Editing or deleting a column set can change which set name the current columns match.
    /// </summary>
    private void ColumnManager_ColumnsUpdated(object sender, OSColumnCollectionManager.UpdatedArgs args) {
      CheckAndFireColumnSetChanged();
    }
    private void ColumnManager_ColumnsDeleted(object sender, OSColumnCollectionManager.DeletedArgs args) {
      CheckAndFireColumnSetChanged();
    }
    /// <summary>
    /// Only an update to the theme currently in use is re-applied, as a fresh clone from the
    /// collection.
    /// </summary>
    private void themeUpdated(object sender, ThemeRecordCollection.UpdatedArgs args) {
      if(this.Theme.Name == args.ThemeName) {
        this.Theme = myThemeCollection[args.ThemeName].Clone();
      }
    }
    /// <summary>
    /// When the theme in use is deleted from the collection, the default theme replaces it.
    /// </summary>
    private void themeDeleted(object sender, ThemeRecordCollection.DeletedArgs args) {
      if(this.Theme.Name == args.ThemeName) {
        this.Theme = myThemeCollection.DefaultTheme.Clone();
      }
    }
    /// <summary>
    /// A request targeting a control applies only to this grid, one targeting a form applies only
    /// when that is the grid's form, and a request with neither applies everywhere.
    /// </summary>
    private void themeApply(object sender, ThemeRecordCollection.ApplyToArgs args) {
      bool isApplicable;
      if(args.Control != null) {
        isApplicable = this.myGrid == args.Control;
      }
      else if(args.Form != null) {
        isApplicable = this.ParentForm == args.Form;
      }
      else isApplicable = true;
      if(isApplicable) {
        this.Theme = args.Theme.Clone();
        SubmitUndo("apply fonts and colors");
      }
    }
    /// <summary>
    /// The setter stores a clone, so the caller keeps ownership of the value passed in. A new kit
    /// collection is built for the new theme, applied and the rows re-measured; the old theme and
    /// kit collection are disposed only after the new ones are in place.
    /// </summary>
    public ThemeRecord Theme {
      get { return myTheme; }
      set {
        ThemeRecord oldTheme = myTheme;
        ThemeKitCollection oldThemeKitCollection = myThemeKitCollection;
        myTheme = value.Clone();
        myThemeKitCollection = new ThemeKitCollection(myTheme, new ThemeKitCollection.CellKitAlternationRestartDelegate(GetAltColorRestartIndex));
        myGrid.SuspendGridStructure();
          applyThemeToGrid();
          myGrid.AutoSizeAllRows();
        myGrid.ResumeGridStructure();
        if(oldTheme != null) oldTheme.Dispose();
        if(oldThemeKitCollection != null) oldThemeKitCollection.Dispose();
      }
    }
    public ThemeKitCollection ThemeKitCollection { get { return myThemeKitCollection; } }
    public Kit Kit { get { return myKit; } }
    
    /// <summary>
    /// Returns null after deinitThemes has cleared the collection.
    /// </summary>
    public ThemeRecord GetDefaultTheme() { if(myThemeCollection != null) return myThemeCollection.DefaultTheme; return null; }
    
    public bool IsInSymbolEntryMode { get { return false; } }
    // Key Events
    private void ProcDeleteKey() {
    }
    private void ProcInsertKey() {
    }
    private bool ProcSpaceKey() {
      return false;
    }
    public bool IsInPlaceEditorActive { get { return myGrid == null ? false : myGrid.IsInPlaceEditorActive; } }
    /// <summary>
    /// Keys are left alone while an in-place editor is open. Delete and Insert are always marked
    /// handled; Space is marked handled only when ProcSpaceKey returns true.
    /// </summary>
    public void PreviewKey(System.Windows.Forms.KeyEventArgs e) {
      if(myGrid.IsInPlaceEditorActive) return;
      switch(e.KeyCode) {
        case System.Windows.Forms.Keys.Delete: ProcDeleteKey(); e.Handled = true; break;
        case System.Windows.Forms.Keys.Insert: ProcInsertKey(); e.Handled = true; break;
        case System.Windows.Forms.Keys.Space:  if(ProcSpaceKey()) e.Handled = true; break;
      }
    }
    // Column management
    public void InsertEmptyColumn(int colIndex) {
      myGrid.InsertEmptyColumnAt(colIndex);
      SubmitUndo("insert empty column");
    }
    public void AppendEmptyColumn() {
      myGrid.AppendEmptyColumn();
      SubmitUndo("insert empty column");
    }
    /// <summary>
    /// The column text is read before deletion so the undo label can name it.
    /// </summary>
    public void DeleteColumn(int colIndex) {
      string name = myGrid.Columns[colIndex].Text;
      myGrid.DeleteColumn(colIndex);
      SubmitUndo("delete column " + name);
    }
    /// <summary>
    /// A single column goes through DeleteColumn so its undo label names it; several are deleted
    /// from highest index to lowest so the rest stay valid, e.g. {1, 3, 4} deletes 4, 3 and then 1,
    /// as one undo step.
    /// </summary>
    public void DeleteColumns(IndexCollection colIndices) { 
      if(colIndices.Count == 0) return;
      if(colIndices.Count == 1) { DeleteColumn(colIndices[0]); return; }
      myGrid.SuspendGridStructure();
      int[] indices = colIndices.SortedArray;
      for(int i=indices.Length-1; i>=0; i--) myGrid.DeleteColumn(indices[i]);
      myGrid.ResumeGridStructure();
      SubmitUndo("delete columns");
    }
    public void ClearColumn(int colIndex) {
      string name = myGrid.Columns[colIndex].Text;
      myGrid.ClearColumn(colIndex);
      SubmitUndo("clear column " + name);
    }
    private int FullySelectedRowsCount() {
      return myGrid.GetSelectedRows(true).Count;
    }
    private int FullySelectedColumnsCount() {
      return myGrid.GetSelectedColumns(true).Count;
    }
    /// <summary>
    /// Column 0, the fixed first column, is removed from the selection, so it is never deleted this
    /// way.
    /// </summary>
    public void DeleteSelectedColumns() {
      IndexCollection colIndices = myGrid.GetSelectedColumns(true);
      if(colIndices.Contains(0)) colIndices.Remove(0);
      DeleteColumns(colIndices);
    }
    // IGridRowSource Members
    public ERowDrawStyle GetRowDrawStyle(object extRowId) {
      if(extRowId == null) return ERowDrawStyle.Empty;
      return ((IOSSummaryRow)extRowId).GetRowDrawStyle(); // Proxied to Row object.
    }
    /// <summary>
    /// A blank row is measured as an empty string with the grid's default cell kit.
    /// </summary>
    public System.Drawing.Size MeasureRow(SRowDrawInfo rdInfo) { // Proxied to Row object.
      if(rdInfo.extRowId == null) return rdInfo.grid.DefaultCellKit.Measure(rdInfo.g, "");
      IOSSummaryRow rowObj = (IOSSummaryRow)rdInfo.extRowId;
      return rowObj.MeasureRow(rdInfo);
    }
    public void DrawRow(SRowDrawInfo rdInfo) { // Proxied to Row object.
      if(rdInfo.extRowId == null) return;
      IOSSummaryRow rowObj = (IOSSummaryRow)rdInfo.extRowId;
      rowObj.DrawRow(rdInfo);
    }
    // IGridCellSource Members
    public System.Drawing.Size MeasureCell(SCellDrawInfo cdInfo) { // Proxied to Row object.
      Size result;
      if(cdInfo.extRowId == null) {
        CellKitPair ckpEmpty = this.ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
        ckpEmpty.FontResizeRatio = cdInfo.grid.FontResizeRatio;
        result = ckpEmpty.Measure(cdInfo.g, "");
      }
      else {
        IOSSummaryRow rowObj = (IOSSummaryRow)cdInfo.extRowId;
        result = rowObj.MeasureCell(cdInfo);
      }
      return result;
    }
    /// <summary>
    /// Blank cells are painted with the empty kit so selection highlighting still shows on
    /// separator rows.
    /// </summary>
    public void DrawCell(SCellDrawInfo cdInfo) {
      // Proxied to Row object.
      if(cdInfo.extRowId == null) {
        CellKitPair ckpEmpty = this.ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
        ckpEmpty.FontResizeRatio = cdInfo.grid.FontResizeRatio;
        ckpEmpty.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
        return;
      }
      IOSSummaryRow rowObj = (IOSSummaryRow)cdInfo.extRowId;
      rowObj.DrawCell(cdInfo);
    }
    /// <summary>
    /// Returns the font scale that makes the cell content fit the given width; blank cells are
    /// measured as an empty string.
    /// </summary>
    public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width) { // Proxied to Row object.
      if(cdInfo.extRowId == null) {
        CellKitPair ckpEmpty = this.ThemeKitCollection.GetEmpty(cdInfo.rowIndex);
        return ckpEmpty.CalcFitWidthFontResizeRatio(cdInfo.g, "", width);
      }
      IOSSummaryRow rowObj = (IOSSummaryRow)cdInfo.extRowId;
      return rowObj.FitToCellWidthFontRatio(cdInfo, width);
    }
    public float FontResizeRatio { get { return myGrid.FontResizeRatio; } }
    /// <summary>
    /// Blank rows take their height from the default kit; other rows compute it themselves at the
    /// given font ratio.
    /// </summary>
    public int QuickRowHeight(UniGraphics g, float fontResizeRatio, object extRowId) { // Proxied to Row object.
      if(extRowId == null) return myGrid.DefaultCellKit.Measure(g, "").Height;
      IOSSummaryRow rowObj = (IOSSummaryRow)extRowId;
      return rowObj.QuickRowHeight(g, fontResizeRatio);
    }
    // IGridInPlaceEditSource Members
    private IInPlaceEditor createTextIPE(string initCtx, string keyPressed, Font useFont) {
      TextBox tb = new TextBox();
      tb.BorderStyle = BorderStyle.None;
      if(keyPressed.Length > 0) {
        tb.Text = keyPressed;
        tb.SelectionStart = tb.TextLength;
        tb.SelectionLength = 0;
      }
      else {
        tb.Text = initCtx;
      }
      if(useFont != null) tb.Font = useFont;
      IInPlaceEditor result;
      result = new InPlaceEditCtrlWrapper(tb, false);
      linkIpeEvents(result);
      return result;
    }
    /// <summary>
    /// Every editor created here is linked to OnIpeValidateEvent; unlinkIpeEvents removes the same
    /// handler.
    /// </summary>
    private void linkIpeEvents(IInPlaceEditor ipe) {
      ipe.ValidateEvent += new InPlaceEditValidateEvHandler(OnIpeValidateEvent);
    }
    private void unlinkIpeEvents(IInPlaceEditor ipe) {
      ipe.ValidateEvent -= new InPlaceEditValidateEvHandler(OnIpeValidateEvent);
    }
    /// <summary>
    /// Spacer columns and blank rows never get an editor; without a font in the edit info, the
    /// default kit's resized normal font is used.
    /// </summary>
    public IInPlaceEditor GetInPlaceEditor(SPositionInfo posInfo, string keyPressed) {
      if(posInfo.colExtId == null) return null;
      if(posInfo.rowExtId == null) return null;
      SOSRowEditInfo editInfo = getEditInfo(posInfo.rowExtId, posInfo.colExtId);
      if(!editInfo.isEditable) return null;
      if(editInfo.editFont == null)
        editInfo.editFont = myGrid.DefaultCellKit.Normal.ResizedFont;
      return createTextIPE(editInfo.initEditCtx, keyPressed, editInfo.editFont);
    }
    /// <summary>
    /// Returns the first result line, or an empty string when the editor returned none.
    /// </summary>
    private string GetSingleIPEResult(IInPlaceEditor ipe) {
      string[] results = ipe.GetResult();
      if(results.Length == 0) return "";
      return results[0];
    }
    public void InPlaceEditFinished(SPositionInfo posInfo, IInPlaceEditor ipe, bool isCanceled) {
    }
    // IGridContextMenuSource Members
    private OSRowComparer getRowComparer(int colIndex) {
      object extId = myGrid.Columns[colIndex].ExtId;
      if(extId == null) return null;
      SOSColumn col = (SOSColumn)extId;
      if(col.fld == null) return null;
      return new OSRowComparer(col.fld);
    }
    /// <summary>
    /// The count is toRowIndex - fromRowIndex, so toRowIndex is exclusive: from 2 to 5 sorts rows
    /// 2, 3 and 4.
    /// </summary>
    private void SortRange(int fromRowIndex, int toRowIndex, System.Collections.IComparer comp, bool ascending) {
      myGrid.SortRows(fromRowIndex, toRowIndex - fromRowIndex, comp, ascending);
    }
    /// <summary>
    /// All rows are sorted as one range. With a single selected row, a bookmark keeps that row
    /// object selected after it moves; with multi-selection the selection is not restored.
    /// </summary>
    private void SortByColumn(int colIndex, bool ascending) {
      OSRowComparer comp = getRowComparer(colIndex);
      if(comp == null) return;
      Bookmark bmSelectedRow = myGrid.IsMultiSelection ? null : myGrid.GetRowBookmark(myGrid.SelectedRow);
      myGrid.SuspendGridStructure();
        myGrid.SortRows(0, myGrid.Rows.Count, comp, ascending);
        if(bmSelectedRow != null && bmSelectedRow.IsValid) myGrid.SelectedRow = bmSelectedRow.Index;
      myGrid.ResumeGridStructure();
    }
    /// <summary>
    /// The undo label names the direction and the column text, e.g. "Sort ascending by Price".
    /// </summary>
    public void Sort(SPositionInfo posInfo, bool ascending) {
      SortByColumn(posInfo.colIndex, ascending);
      string actionName = "Sort " + (ascending ? "ascending" : "descending") + " by " + myGrid.Columns[posInfo.colIndex].Text;
      SubmitUndo(actionName);
    }
    protected void OnAutoFitColumnsChanged(bool newValue) {
      if(AutoFitColumnsChanged != null) AutoFitColumnsChanged(this, newValue);
    }
    protected void OnAutoFitFontChanged(bool newValue) {
      if(AutoFitFontChanged != null) AutoFitFontChanged(this, newValue);
    }
    protected void OnColumnSetChanged(string columnSetName) {
      if(ColumnSetChanged != null) ColumnSetChanged(this, columnSetName);
    }
    /// <summary>
    /// Acts only on a real change: the grid flag is set, AutoFitColumnsChanged is raised and one
    /// undo step is submitted.
    /// </summary>
    public bool AutoFitColumns { 
      get { return myGrid.AutoFitColumns; }
      set { 
        if(value != myGrid.AutoFitColumns) { 
          myGrid.AutoFitColumns = value; 
          OnAutoFitColumnsChanged(value);
          SubmitUndo("toggle auto fit columns");
        }
      } 
    }
    /// <summary>
    /// Same pattern as AutoFitColumns: no event and no undo when the value is unchanged.
    /// </summary>
    public bool AutoFitFont {
      get { return myGrid.AutoFitFont; }
      set {
        if(value != myGrid.AutoFitFont) {
          myGrid.AutoFitFont = value;
          OnAutoFitFontChanged(value);
          SubmitUndo("toggle resize font");
        }
      }
    }
    public void BestFitColumns() {
      myGrid.AutoSizeAllColumns();
      SubmitUndo("best fit");
    }
    /// <summary>
    /// Blank rows read as an empty string; other rows format the cell for the given column ExtId,
    /// which is null for spacer columns.
    /// </summary>
    private string ReadCellAsString(CellPosition cellPosition) {
      IOSSummaryRow rowObj = (IOSSummaryRow)myGrid.Rows[cellPosition.RowIndex].ExtId;
      if(rowObj == null) return "";
      object colObj = myGrid.Columns[cellPosition.ColumnIndex].ExtId;
      return rowObj.GetCellContentAsString(colObj);
    }
    /// <summary>
    /// Any structural change to the grid, such as adding, removing or moving columns, may change
    /// which column set matches.
    /// </summary>
    protected void GridStructChangedHandler(GridControl src) {
      CheckAndFireColumnSetChanged();
    }
    /// <summary>
    /// ColumnSetChanged is raised only when the matching set name differs from the last reported
    /// one; the name is empty when no set matches, and nothing happens after deinitColumns.
    /// </summary>
    private void CheckAndFireColumnSetChanged() {
      if(myColumnManager != null) {
        string colName = getCurColumnCollection(true).Name;
        if(colName != myPrvColumnSetName) {
          myPrvColumnSetName = colName;
          OnColumnSetChanged(colName);
        }
      }
    }
    protected void GridRowDndFinishedHandler(GridControl src) {
      SubmitUndo("row reordering");
    }
    protected void GridColumnDndFinishedHandler(GridControl src) {
      SubmitUndo("change columns");
    }
    protected void GridRowResizingFinishedHandler(GridControl src) {
      SubmitUndo("resize row");
    }
    protected void GridColumnResizingFinishedHandler(GridControl src) {
      SubmitUndo("resize column");
    }
    /// <summary>
    /// The getter shows "[Custom column set]" when no set matches. The setter ignores that label,
    /// null, names unknown to the manager, and sets whose content already equals the current
    /// columns, so no redundant undo step is made.
    /// </summary>
    public string CurrentColumnSetName {
      get {
        string result = getCurColumnCollection(true).Name;
        if(result.Length == 0) result = "[Custom column set]";
        return result; 
      }
      set {
        if(value == "[Custom column set]") return;
        if(value == null) return;
        if(myColumnManager[value] == null) return;
        OSColumnCollection curCols = getCurColumnCollection();
        OSColumnCollection newCols = myColumnManager[value];
        if(curCols.IsEqualContent(newCols)) return;
        CreateColumnsFromCollectionName(value);
      }
    }
    // Gui Events
    private void gridMouseMoveHandler(object sender, System.Windows.Forms.MouseEventArgs e) {
    }
    // ContextMenu handlers
    public string[] GetAllColumnSetNames() {
      return myColumnManager.GetAllColumnSetNames();
    }
    /// <summary>
    /// The menu item's text is the set name, so a click rebuilds the columns from the set with that
    /// name.
    /// </summary>
    private void cmenuQuickSetColumns(object sender, System.EventArgs e) {
      System.Windows.Forms.MenuItem miSender = (System.Windows.Forms.MenuItem)sender;
      string colName = miSender.Text;
      CreateColumnsFromCollectionName(colName);
    }
    private void cmenuSelectColumns(object sender, System.EventArgs e) {
      ChooseColumns();
    }
    /// <summary>
    /// Set names are sorted alphabetically and the item whose set has the same content as the
    /// current columns is checked.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetQuickSetColumnsMenuItems() {
      string[] quickSets = myColumnManager.GetAllColumnSetNames();
      Array.Sort(quickSets);
      System.Windows.Forms.MenuItem[] mis = new MenuItem[quickSets.Length];
      OSColumnCollection curCols = getCurColumnCollection();
      int i=0;
      foreach(string colSetName in quickSets) {
        mis[i] = new MenuItem(colSetName, new EventHandler(cmenuQuickSetColumns));
        mis[i].Checked = curCols.IsEqualContent(myColumnManager[colSetName]);
        i++;  
      }
      return mis;
    }
    /// <summary>
    /// With three quick sets the result has five items: the sets at 0 to 2, a separator at 3 and
    /// "Customize..." at 4; with no sets only "Customize..." is returned.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getColumnMenuItems(SPositionInfo posInfo) {
      System.Windows.Forms.MenuItem[] results;
      MenuItem[] misQuickSets = GetQuickSetColumnsMenuItems();
      MenuItem miSelect = new MenuItem("Customize...", new EventHandler(cmenuSelectColumns));
      bool hasQuickSets = misQuickSets.Length > 0;
      int count = hasQuickSets ? misQuickSets.Length + 2 : 1;
      results = new MenuItem[count];
      if(hasQuickSets) {
        misQuickSets.CopyTo(results, 0);
        results[count - 2] = new MenuItem("-");
      }
      results[count - 1] = miSelect;
      return results;
    }
    public System.Windows.Forms.MenuItem[] GetColumnMenuItems() {
      return getColumnMenuItems(myGrid.SelectedCellPositionInfo);
    }
    private bool appendColumnMenuItems(System.Windows.Forms.MenuItem item, SPositionInfo posInfo) {
      item.MenuItems.AddRange(getColumnMenuItems(posInfo));
      return true;
    }
    /// <summary>
    /// Builds a Columns submenu, a separator and two settings items; each settings item carries the
    /// property page to open.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetContextMenuItems(SPositionInfo posInfo) {

      MenuItem miColumns = new MenuItem("Columns");
      miColumns.Visible = appendColumnMenuItems(miColumns, posInfo);
      DisplaySettingsMenuItem miDisplaySettings = new DisplaySettingsMenuItem("Display Settings...", new EventHandler(OnMenuDisplaySettings), EOSPropertiesPage.PositionPage);
      DisplaySettingsMenuItem miCalcSettings =  new DisplaySettingsMenuItem("Calculation Settings...", new EventHandler(OnMenuDisplaySettings), EOSPropertiesPage.CalculationProperies);
      MenuItem[] items = new MenuItem[]{
        miColumns,
        new MenuItem("-"),
        miDisplaySettings,
        miCalcSettings
      };
      return items;
    }
    public System.Windows.Forms.ContextMenu GetContextMenu(SPositionInfo posInfo) {
      return new ContextMenu(GetContextMenuItems(posInfo));
    }
    /// <summary>
    /// The dialog opens on the page carried by the clicked item, or the position page for other
    /// senders; the theme is reassigned, and so cloned and applied, only when the dialog returns
    /// true.
    /// </summary>
    public void OnMenuDisplaySettings(object sender, System.EventArgs e) {
      ThemeRecord newTheme = Theme;
      EOSPropertiesPage propPage = EOSPropertiesPage.PositionPage;
      if(sender is DisplaySettingsMenuItem) propPage = (sender as DisplaySettingsMenuItem).PropertyPage;
      if(OSPropertyDialog.Execute(myGrid, this.ParentForm, ref newTheme, propPage)) {
        Theme = newTheme;
      }
    }
    /// <summary>
    /// Walks up the parent chain from the grid and returns the first Form, or null when the grid is
    /// not yet on a form.
    /// </summary>
    public Form ParentForm {
      get { 
        for(Control ctrl = myGrid; ctrl != null; ctrl = ctrl.Parent) {
          Form f = ctrl as Form;
          if(f != null) return f;
        }
        return null;
      }
    }
    public OSForm OSParentForm {
      get { return this.ParentForm as OSForm; }
    }
    /// <summary>
    /// Passed to the theme kit collection as its alternation restart callback; it returns 1 for
    /// every index.
    /// </summary>
    private int GetAltColorRestartIndex(int forIndex) {
      return 1;
    }
    // IPrintable members
    public bool HasDataToPrint(WSPrintFlags wsPrintFlags) {
      return myGrid.HasNonEmptyRow;
    }
    /// <summary>
    /// Each row object freezes its values so every printed page shows the same data; BeginPrint
    /// takes the snapshots before the grid starts printing and EndPrint drops them after it
    /// finishes.
    /// </summary>
    private void CreateSnapshot() {
      for(int i=0; i<=myGrid.Rows.Count-1; i++) {
        IOSSummaryRow row = getRowObject(i);
        if(row != null) row.CreateSnapshot();
      }
    }
    public void BeginPrint(PrintEventArgs e, bool isSingleDataSourcePrint) { 
      CreateSnapshot();
      myGrid.BeginPrint(e);
    }
    /// <summary>
    /// The flag is true only while the grid prints a page and is reset in finally even if printing
    /// throws.
    /// </summary>
    public void PrintPage(PrintPageEventArgs e) { 
      myInPrintPage = true; 
        try { myGrid.PrintPage(e); }
        finally { myInPrintPage = false; }
    }
    public void EndPrint(PrintEventArgs e) { 
      myGrid.EndPrint(e);
      DropSnapshot();
    }
    private void DropSnapshot() {
      for(int i=0; i<=myGrid.Rows.Count-1; i++) {
        IOSSummaryRow row = getRowObject(i);
        if(row != null) row.DropSnapshot();
      }
    }
    /// <summary>
    /// Read through InPrintPage by code that needs to know whether a page is being printed.
    /// </summary>
    private bool myInPrintPage = false;
    public bool InPrintPage { get { return myInPrintPage; } }

    internal CompositeStatus CompositeStatus { get { return myCompositeStatus; } }
    /// <summary>
    /// Aggregated status of the data feeds; its change event drives the one-time column fit after
    /// the first download.
    /// </summary>
    private CompositeStatus myCompositeStatus;
    private bool myDownloadFinished = false;
    private void initCompositeStatus() {
      myCompositeStatus = new CompositeStatus();
      myCompositeStatus.StatusChangedEvent += new StatusChanged(OnCompositeStatusChanged);
    }
    private void deinitCompositeStatus() {
      myCompositeStatus.StatusChangedEvent -= new StatusChanged(OnCompositeStatusChanged);
      myCompositeStatus = null;
    }
    /// <summary>
    /// Once no NotInitialized status remains, the download is marked finished and handled once;
    /// later status changes are ignored.
    /// </summary>
    private void OnCompositeStatusChanged(StatusSource src) {
      // We can't depend on downloading to exceed 1 second.
      if(!myDownloadFinished) { 
        myDownloadFinished = !myCompositeStatus.Contains(StatusCode.NotInitialized);
        if(myDownloadFinished) OnInitialDownloadFinished();
      }
    }
    /// <summary>
    /// Columns are fitted only if auto-fit is on, since the content widths are known only after
    /// data arrives.
    /// </summary>
    private void OnInitialDownloadFinished() {
      if(AutoFitColumns) myGrid.FitColumns();
    }
    /// <summary>
    /// Blank rows in the selection have no row object and are left out, so the array can be shorter
    /// than the selected row count.
    /// </summary>
    private IOSSummaryRow[] GetSelectedRowObjects(bool fullSelect) {
      IndexCollection rowIndices = myGrid.GetSelectedRows(fullSelect);
      System.Collections.ArrayList resultList = new System.Collections.ArrayList();
      for(int i=0; i<rowIndices.Count; i++) {
        IOSSummaryRow obj = getRowObject(rowIndices[i]);
        if(obj != null) resultList.Add(obj);
      }
      return (IOSSummaryRow[])resultList.ToArray(typeof(IOSSummaryRow));
    }

    // IOSDataSource Members //
    public int GetVisibleColumnIndexFor(RecordField fld) {
      return this.GetVisibleColumnIndexFor(fld.Name);
    }
    /// <summary>
    /// Looks the column up by header text; returns -1 when no column has that text or the column is
    /// hidden.
    /// </summary>
    public int GetVisibleColumnIndexFor(string fldName) {
      int index = myGrid.Columns.IndexFromText(fldName);
      if(index >= 0 && myGrid.IsColumnVisible(index)) return index;
      return -1;
    }
    public IndexCollection GetVisibleColumnIndices() { // In display order.
      return myGrid.GetVisibleColumnIndices();
    }
    public void CloseInPlaceEditor(bool isCanceled) {
      if(myGrid != null) myGrid.CloseInPlaceEditor(isCanceled);
    }
    private void OnIpeValidateEvent(IInPlaceEditor source, InPlaceEditValidateEvArgs ea) {
      string[] results = source.GetResult();
      if(results.Length == 1) {
        if(results[0].Trim().Length > 0) {
        }
      }
    }
    
    /// <summary>
    /// Any change in the grand total's structure makes the owning form refresh its summary tabs.
    /// </summary>
    private void gtRow_StructureChanged(OSGrandTotalRow source) {
      (this.ParentForm as OSForm).UpdateSummaryTabs();
    }
    /// <summary>
    /// 32 by 16 pixels, split into two 16 by 16 halves: expand box on the left, select box on the
    /// right.
    /// </summary>
    private static System.Drawing.Size getRowHeaderCellPreferredSize() { return new System.Drawing.Size(32, 16); }
    /// <summary>
    /// The left half is the expand box and the right half the select box, both of width Width/2;
    /// for a rect at X 0 with width 32, expand covers 0 to 15 and select covers 16 to 31.
    /// </summary>
    private static void splitRowHdrCellRect(System.Drawing.Rectangle rowHdrCellRect, out System.Drawing.Rectangle expandBoxRect, out System.Drawing.Rectangle selectBoxRect) {
      expandBoxRect = new System.Drawing.Rectangle(rowHdrCellRect.X, rowHdrCellRect.Y, rowHdrCellRect.Width/2, rowHdrCellRect.Height);
      selectBoxRect = new System.Drawing.Rectangle(expandBoxRect.Right, expandBoxRect.Y, expandBoxRect.Width, expandBoxRect.Height);
    }
    /// <summary>
    /// Uses the same split as drawing, so a click lands in the box that was drawn; position is
    /// tested in grid coordinates.
    /// </summary>
    private static void rowHeaderCellHitTest(System.Drawing.Rectangle rowHdrCellRect, SPositionInfo testPosInfo, out bool isOverExpandBox, out bool isOverSelectBox) {
      Rectangle expandBoxRect, selectBoxRect;
      splitRowHdrCellRect(rowHdrCellRect, out expandBoxRect, out selectBoxRect);
      isOverExpandBox = expandBoxRect.Contains(testPosInfo.gridX, testPosInfo.gridY);
      isOverSelectBox = selectBoxRect.Contains(testPosInfo.gridX, testPosInfo.gridY);
    }
    // RowHeader drawing - proxied to specific rows. // - - - - - - - 

    //   IGridRowHeaderCellSource Member - - - - - - -
    System.Drawing.Size IGridRowHeaderCellSource.RowHeaderCellSize { get { return getRowHeaderCellPreferredSize(); } }
    /// <summary>
    /// Only valid rows with a row object get boxes; blank rows draw nothing, and each box appears
    /// only if the row reports it as expandable or selectable.
    /// </summary>
    void IGridRowHeaderCellSource.DrawRowHeaderCell(UniGraphics g, System.Drawing.Rectangle drawRect, int rowIndex) {
      if(myGrid.IsRowValid(rowIndex, false)) {
        IOSSummaryRow obj = getRowObject(rowIndex);
        if(obj != null) {
          Rectangle expandBoxRect, selectBoxRect;
          splitRowHdrCellRect(drawRect, out expandBoxRect, out selectBoxRect);
          this.drawRowHeaderCell_ExpandBox(g, expandBoxRect, obj.IsExpandable, obj.IsExpanded);
          this.drawRowHeaderCell_SelectBox(g, selectBoxRect, obj.IsSelectable, obj.IsSelected);
        }
      }
    }

    //   Specific implementation - - - - - - - - - - -
    private void drawRowHeaderCell_ExpandBox(UniGraphics g, Rectangle r, bool isExpandable, bool isExpanded) {
      if(isExpandable) {
        using(UniPen pen = new UniPen(SystemPens.ControlText)) {
          r.Inflate(-2, -2);
          r.Width -= 1;
          System.Windows.Forms.ControlPaint.DrawCheckBox(g.Graphics, r, System.Windows.Forms.ButtonState.Flat | System.Windows.Forms.ButtonState.Inactive);
          int xCenter = r.X + (r.Width + 1)/2 - 1, yCenter = r.Y + (r.Height + 1)/2 - 1; // drawCheckBox draws at lt..rb.
          // Plan: draw x and y for center, draw +/- x-2,y-2..x+2,y+2 between the lines
          int left = xCenter - 2, right = xCenter + 2;
          g.DrawLine(pen, left, yCenter, right, yCenter);
          if(!isExpanded) {
            int top = yCenter - 2, bottom = yCenter + 2;
            g.DrawLine(pen, xCenter, top, xCenter, bottom);
          }
        }
      }
    }
    /// <summary>
    /// A flat check box, checked when the row is selected; nothing is drawn for rows that cannot be
    /// selected.
    /// </summary>
    private void drawRowHeaderCell_SelectBox(UniGraphics g, Rectangle r, bool isSelectable, bool isSelected) {
      if(isSelectable) {
        System.Windows.Forms.ButtonState bs = System.Windows.Forms.ButtonState.Flat;
        if(isSelected) bs |= System.Windows.Forms.ButtonState.Checked;
        System.Windows.Forms.ControlPaint.DrawCheckBox(g.Graphics, r, bs);
      }
    }
    /// <summary>
    /// A click toggles the box it lands on; an expand-box hit returns at once so one click never
    /// toggles both. Expansion is checked first, and toggling is left to the row object's
    /// IsExpanded and IsSelected setters.
    /// </summary>
    private void GridRowHeaderClickHandler(GridControl source, GridControl.GenericGridPositionInfoEventArgs e) {
      if(e.PosInfo.isRowValid) {
        IOSSummaryRow rowObj = getRowObject(e.PosInfo.rowIndex);
        if(rowObj != null) {
          Rectangle rowHdrCellRect = myGrid.GetRowHeaderCellRectangle(e.PosInfo.rowIndex);
          bool isOverExpandBox, isOverSelectBox;
          rowHeaderCellHitTest(rowHdrCellRect, e.PosInfo, out isOverExpandBox, out isOverSelectBox);
          if(rowObj.IsExpandable) { if(isOverExpandBox) { rowObj.IsExpanded = !rowObj.IsExpanded; return; } }
          if(rowObj.IsSelectable) { if(isOverSelectBox) { rowObj.IsSelected = !rowObj.IsSelected; } }
        }
      }
    }
  }
}
