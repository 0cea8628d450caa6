/*
 * Shows simulation values from an IGridPointDataProvider in a grid. The control is its own
 * DataSource, so the grid calls MeasureCell and DrawCell, which pull formatted text from the
 * provider. Provider events go to InvalidateContext, which either rebuilds the rows and columns or
 * only refreshes the headers and repaints. Display settings live in a per-instance GridProperties,
 * cloned from a static default shared by every instance. ThemedSimulationTable takes its look from
 * a theme and serializes only the auto-size flags.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;


namespace DalleZo.Avalanche.OptionSource
{
  public class SimulationTableControl : 
    GridControl,
    ISimulationTableContext, 
    IOSSerializableContext,
    IGridCellSource,
    IGridContextMenuSource
  {
    #region Constructor
    /// <summary>
    /// The grid is configured first. The shared default is then cloned and applied, so later
    /// changes to the default leave this instance unchanged.
    /// </summary>
    public SimulationTableControl(VoidFunctionString submitUndo)
		{
      InitializeGrid();
      myGridProperties = ourDefaultGridProperties.Clone();
      myGridProperties.SetToGrid(this);
      mySubmitUndo = submitUndo;
		}
    private void InitializeGrid()
    {
      this.AutoFitColumns = true;
      // Меняем Columns и Rows местами, поэтому указываем False
      this.EnableColumnDnd = false;
      this.EnableColumnResizing = true;

      this.EnableRowDnd = false;
      this.EnableRowResizing = false;

      this.MultiSelect = false;
      // Column 0 holds the X values (DrawCell uses XValueFormatter for it) and stays fixed during
      // horizontal scrolling.
      this.NonScrollableColumnCount = 1;
      this.DataSource = this;
    }
    #endregion

    #region Context
    public IGridPointDataProvider PointDataProvider
    {
      get { return myDataProvider; }
      // Assigning the current provider again does nothing. An outgoing provider is unsubscribed
      // and disposed, so the control owns every provider it is given. The new one is subscribed
      // and the grid is refreshed at once.
      set
      {
        if (myDataProvider != value)
        {
          if (myDataProvider != null)
          {
            myDataProvider.OnNewDataSourceEvent -= new VoidFunction(OnDataSourcesChanged);
            myDataProvider.OnRemoveDataSourceEvent -= new OnRemoveDataSourceHandler(OnRemoveDataSource);
            myDataProvider.OnHeaderChanged -= new VoidFunction(OnHeaderChanged);
            myDataProvider.Dispose();
          }
          myDataProvider = value;
          myDataProvider.OnNewDataSourceEvent += new VoidFunction(OnDataSourcesChanged);
          myDataProvider.OnRemoveDataSourceEvent += new OnRemoveDataSourceHandler(OnRemoveDataSource);
          myDataProvider.OnHeaderChanged += new VoidFunction(OnHeaderChanged);
          InvalidateContext(false);
        }
      }
    }
    private void OnHeaderChanged()
    {
      // A header change refreshes only the text of the first column.
      Columns[0].Text = myDataProvider.GetHeader(0);
    }
    public void OnDataSourcesChanged()
    {
      InvalidateContext(false);
    }
    private void OnRemoveDataSource(IPointDataSource dataSource)
    {
      // Passes true so the structure is rebuilt even when the row and column counts still match
      // the provider.
      InvalidateContext(true);
    }
    public void SetPointDataProvider(IGridPointDataProvider dataProvider)
    {
      PointDataProvider = dataProvider;
    }
    public void InvalidateContext(bool forceGridRestructure)
    {
      // For example, a 10×3 grid with a 10×4 provider is rebuilt. With a 10×3 provider, only the
      // header texts change and the grid repaints.
      bool restructureGrid = forceGridRestructure
        || Rows.Count != myDataProvider.RowCount
        || Columns.Count != myDataProvider.ColCount;
      if (restructureGrid)
      {
        // The try/finally makes sure the grid structure is resumed even if the provider throws
        // while the grid is being rebuilt.
        SuspendGridStructure();
        try
        {
          // The selection and the scroll positions are saved before everything is deleted and
          // restored afterwards, so the view does not jump back to the start.
          CellPosition currentPos = SelectedCell;
          int scrollX = HScrollBar.Value;
          int scrollY = VScrollBar.Value;
          GridColumnHeader[] colHeaders = new GridColumnHeader[myDataProvider.ColCount];
          for (int i = 0; i < colHeaders.Length; ++i)
            colHeaders[i] = new GridColumnHeader(null, myDataProvider.GetHeader(i), EHorAlign.Center, 100);
          DeleteAllColumns();
          AppendColumns(colHeaders);
          if (myDataProvider.ColCount > 0) EnsureColumnVisible(0);

          GridRowHeader[] rowHeaders = new GridRowHeader[myDataProvider.RowCount];
          for (int i = 0; i < rowHeaders.Length; ++i)
            rowHeaders[i] = new GridRowHeader(i);
          DeleteAllRows();
          AppendRows(rowHeaders);
          TrailingEmptyRowsCount = 0;
          HScrollBar.Value = scrollX;
          VScrollBar.Value = scrollY;
          // Restores the selection only when its row index lies between 1 and Rows.Count−1 of the
          // rebuilt grid. The column is clamped to the last provider column, so column 5 becomes
          // column 2 when there are three columns.
          if (currentPos.RowIndex > 0 && currentPos.RowIndex < Rows.Count)
          {
            currentPos.RowIndex = Math.Min(currentPos.RowIndex, myDataProvider.RowCount);
            currentPos.ColumnIndex = Math.Min(currentPos.ColumnIndex, myDataProvider.ColCount - 1);
            SelectedCell = currentPos;
          }
        }
        finally
        {
          ResumeGridStructure();
        }
      }
      else
      {
        // Indexing Columns by ColCount is valid here because this branch runs only when the counts
        // match.
        for (int i = 0; i < myDataProvider.ColCount; ++i)
        {
          GridColumnHeader colHeader = Columns[i];
          colHeader.Text = myDataProvider.GetHeader(i);
        }
        InvalidateAll();
      }
    }
    #endregion

    public GetMenuItemsFunction GetExternalMenuItems
    {
      // Write-only. The callback adds extra items at the top and bottom of the context menu.
      set
      {
        myGetExternalMenuItems = value;
      }
    }

		#region Serialization

    /// <summary>
    /// Writes the grid properties first and the auto-size flags second. Deserialize reads them back
    /// in the same order, so overrides must keep both methods symmetric.
    /// </summary>
    public virtual void Serialize(IFormatter formatter, Stream stream)
    {
      SerializeGridProperties(formatter, stream);
      SerializeAutoSizeOptions(formatter, stream);
    }
    public virtual void Deserialize(IFormatter formatter, Stream stream)
    {
      DeserializeGridProperties(formatter, stream);
      DeserializeAutoSizeOptions(formatter, stream);
    }

    protected void SerializeGridProperties(IFormatter formatter, Stream stream)
    {
      formatter.Serialize(stream, myGridProperties);
    }
    protected void DeserializeGridProperties(IFormatter formatter, Stream stream)
    {
      // The old properties are disposed before being replaced. The deserialized set is applied to
      // the grid at once.
      myGridProperties.Dispose();
      myGridProperties = (GridProperties)formatter.Deserialize(stream);
      myGridProperties.SetToGrid(this);
    }

    protected void SerializeAutoSizeOptions(IFormatter formatter, Stream stream)
    {
      // Both flags are stored under named keys in a bag tagged "AutoSize".
      // DeserializeAutoSizeOptions reads them back under the same keys.
      NamedValues namedValues = new NamedValues("AutoSize");
      namedValues["AutoFitColumns"] = AutoFitColumns;
      namedValues["AutoFitFont"] = AutoFitFont;
      formatter.Serialize(stream, namedValues);
    }
    protected void DeserializeAutoSizeOptions(IFormatter formatter, Stream stream)
    {
      // Both flags are set while the grid structure is suspended, and the finally block resumes it
      // even if the stream cannot be read.
      SuspendGridStructure();
      try
      {
        NamedValues namedValues = (NamedValues)formatter.Deserialize(stream);
        AutoFitColumns = (bool)namedValues["AutoFitColumns"];
        AutoFitFont = (bool)namedValues["AutoFitFont"];
      }
      finally
      {
        ResumeGridStructure();
      }
    }

    public virtual void SaveDefaultProperties(IFormatter formatter, Stream stream)
    {
      formatter.Serialize(stream, ourDefaultGridProperties);
    }
    public virtual void LoadDefaultProperties(IFormatter formatter, Stream stream)
    {
      // This replaces the static default shared by all instances. Existing controls keep their own
      // cloned properties until something reapplies them.
      ourDefaultGridProperties = (GridProperties)formatter.Deserialize(stream);
    }
		#endregion

    #region IGridCellSource
    public Size MeasureCell(SCellDrawInfo cdInfo)
    {
      // Measuring uses the grid's default cell kit, while drawing uses the kit for each cell.
      Size sz = cdInfo.grid.DefaultCellKit.Measure(cdInfo.g,
        myDataProvider.GetCellFormatted(cdInfo.rowIndex, cdInfo.colIndex));
      return sz;
    }
    public void DrawCell(SCellDrawInfo cdInfo)
    {
      CellKitPair cellKit = cdInfo.grid.GetCellKit(cdInfo.rowIndex, cdInfo.colIndex);
      string text = myDataProvider.GetCellFormatted(cdInfo.rowIndex, cdInfo.colIndex);
      // Column 0 is formatted with the X formatter and the other columns with the Y formatter.
      // Date values are left-aligned and all other values right-aligned.
      ValueFormatter valueFormatter = (cdInfo.colIndex == 0) ? myDataProvider.XValueFormatter : myDataProvider.YValueFormatter;
      cellKit.HorizontalAlignment = (valueFormatter.ValueUnit == EUpDownType.Date)
        ? EHorAlign.Left : EHorAlign.Right;
      cellKit.Draw(cdInfo.g, cdInfo.drawRect, text, cdInfo.isSelected);
    }
    #endregion

    #region IGridContextMenuSource
    public ContextMenu GetContextMenu(SPositionInfo posInfo)
    {
      // The menu order is: the external Top items, the "Auto size" submenu, a separator, "Display
      // Settings...", then the external Bottom items.
      ArrayList arr = new ArrayList();
      if (myGetExternalMenuItems != null)
      {
        arr.AddRange(myGetExternalMenuItems(this, EMenuItemsPosition.Top));
      }

      MenuItem miAutoFit = new MenuItem("Auto Fit Columns", new EventHandler(OnMenuAutoFitColumns));
      miAutoFit.Checked = AutoFitColumns;
      MenuItem miAutoFitOnce = new MenuItem("Fit Columns To Window Once", new EventHandler(OnMenuAutoFitColumnsOnce));
      // "Fit Columns To Window Once" is enabled only while AutoFitColumns is off.
      miAutoFitOnce.Enabled = !AutoFitColumns;
      MenuItem miBestFit = new MenuItem("Best Fit", new EventHandler(OnMenuAutoSizeAllColumns));
      MenuItem miAutoSize = new MenuItem("Auto size", new MenuItem[] { miAutoFit, miAutoFitOnce, miBestFit });
      DisplaySettingsMenuItem miProp = new DisplaySettingsMenuItem("Display Settings...", new EventHandler(OnMenuProperties),
                        EOSPropertiesPage.SimulationGrid);
      arr.AddRange(new MenuItem[] { 
          miAutoSize,
          new MenuItem("-"),
          miProp
          });

      if (myGetExternalMenuItems != null)
      {
        arr.AddRange(myGetExternalMenuItems(this, EMenuItemsPosition.Bottom));
      }

      MenuItem[] items = new MenuItem[arr.Count];
      arr.CopyTo(items);
      return new ContextMenu(items);
    }
    #endregion

    protected override void OnColumnResizingFinished()
    {
      base.OnColumnResizingFinished();
    }

    /// <summary>
    /// Shared by every instance. Each constructor clones it, and OnApplyProperties can replace it
    /// when the default box is checked.
    /// </summary>
    protected static GridProperties ourDefaultGridProperties = GridProperties.CreateDefault();

    #region helpers
    private void SubmitUndo(string actionName)
    {
      // The undo callback is optional. With null, the action is simply not recorded.
      if (mySubmitUndo != null)
      {
        mySubmitUndo(actionName);
      }
    }

    private void OnMenuAutoFitColumns(object sender, EventArgs e)
    {
      AutoFitColumns = !AutoFitColumns;
      SubmitUndo("toggle Auto Fit Columns");
    }
    private void OnMenuAutoFitColumnsOnce(object sender, EventArgs e)
    {
      FitColumns();
      SubmitUndo("Fit Columns To Window Once");
    }
    private void OnMenuAutoSizeAllColumns(object sender, EventArgs e)
    {
      AutoSizeAllColumns();
      SubmitUndo("Best Fit");
    }
    private void OnMenuAutoFitFont(object sender, EventArgs e)
    {
      AutoFitFont = !AutoFitFont;
    }
    protected virtual void OnMenuProperties(object sender, EventArgs e)
    {
      using (GridsPropertiesDialog dialog = new GridsPropertiesDialog())
      {
        // Both Apply and OK go through OnApplyProperties. When OK follows Apply, the equality
        // check finds nothing changed and leaves the grid as it is.
        dialog.btnApply.Click += new EventHandler(OnApplyProperties);
        dialog.SetProperties(myGridProperties);
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
          OnApplyProperties(dialog.btnApply, e);
        }
      }
    }
    private void OnApplyProperties(object sender, EventArgs e)
    {
      // Works only when the sender is a Button whose Parent is the dialog. The dialog's properties
      // are disposed at the end of the using block, so the grid and the default each keep their
      // own clone.
      Button btn = (Button)sender;
      if (btn == null) return;
      GridsPropertiesDialog dlg = (GridsPropertiesDialog)btn.Parent;
      if (dlg == null) return;
      using(GridProperties gp = dlg.GetProperties())
      {
        if (!gp.Equals(myGridProperties))
        {
          myGridProperties.Dispose();
          myGridProperties = gp.Clone();
          myGridProperties.SetToGrid(this);
        }
        // The shared default is replaced only when the dialog's default checkbox is checked and
        // the values differ. Other open grids keep their current settings.
        if (dlg.cbChangeDefault.Checked && !gp.Equals(ourDefaultGridProperties))
        {
          ourDefaultGridProperties.Dispose();
          ourDefaultGridProperties = gp.Clone();
        }
      }
    }

    #endregion

    #region Privates
    private IGridPointDataProvider myDataProvider;
    private GetMenuItemsFunction myGetExternalMenuItems;
    private GridProperties myGridProperties;
    private VoidFunctionString mySubmitUndo;
    #endregion
  }

  public class ThemedSimulationTable : SimulationTableControl
  {
    public ThemedSimulationTable(ThemeRecordFunction getDefaultTheme,
      EventHandler externalDisplayPropertiesHandler, 
      VoidFunctionString submitUndo) : base(submitUndo)
    {
      // A null getter throws SimulationTableException. The default theme is applied after the base
      // constructor, so it overrides the cloned default properties.
      if (getDefaultTheme == null)
        throw new SimulationTableException("Default Theme getter must be set!");
      myGetDefaultTheme = getDefaultTheme;
      myExternalDisplayPropertiesHandler = externalDisplayPropertiesHandler;
      ThemeRecord theme = myGetDefaultTheme();
      ApplyTheme(theme);
    }

    public EventHandler ExternalDisplayPropertiesHandler
    {
      get
      {
        return myExternalDisplayPropertiesHandler;
      }
      set
      {
        myExternalDisplayPropertiesHandler = value;
      }
    }

    protected override void OnMenuProperties(object sender, EventArgs e)
    {
      // When an external handler is set, it replaces the built-in dialog entirely.
      if (myExternalDisplayPropertiesHandler != null)
      {
        myExternalDisplayPropertiesHandler(sender, e);
        return;
      }
      base.OnMenuProperties(sender, e);
    }

    public void ApplyTheme(ThemeRecord theme)
    {
      // A null theme leaves the grid unchanged.
      if (theme != null)
        theme.SimulationGrid.SetToGrid(this);
    }

    /// <summary>
    /// Writes only the auto-size flags, with no grid properties before them. Its streams therefore
    /// do not match the base-class layout.
    /// </summary>
    public override void Serialize(IFormatter formatter, Stream stream)
    {
      SerializeAutoSizeOptions(formatter, stream);
    }
    public override void Deserialize(IFormatter formatter, Stream stream)
    {
      DeserializeAutoSizeOptions(formatter, stream);
    }

    public override void SaveDefaultProperties(IFormatter formatter, Stream stream)
    {
      // Before saving, the shared default is taken from the current default theme's grid settings,
      // so the saved defaults match that theme.
      ThemeRecord theme = myGetDefaultTheme();
      if (theme != null)
      {
        ourDefaultGridProperties.Dispose();
        ourDefaultGridProperties = theme.SimulationGrid.Clone();
      }
      base.SaveDefaultProperties(formatter, stream);
    }
    public override void LoadDefaultProperties(IFormatter formatter, Stream stream)
    {
      base.LoadDefaultProperties(formatter, stream);
      // After loading, a clone of the loaded default is pushed into the theme, so the theme and
      // the default stay in step.
      ThemeRecord theme = myGetDefaultTheme();
      if (theme != null)
      {
        theme.SimulationGrid = ourDefaultGridProperties.Clone();
      }
    }
    private EventHandler myExternalDisplayPropertiesHandler;
    private ThemeRecordFunction myGetDefaultTheme;
  }
}
