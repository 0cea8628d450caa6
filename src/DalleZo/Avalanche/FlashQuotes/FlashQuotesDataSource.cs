/*
 * Supplies a quotes grid with its content. It builds one row object per instrument, or one per
 * call/put option pair, and hands cell measuring, drawing and font fitting to those row objects.
 * It also manages the selectable column collections, a trailing sum row, themes and the context
 * menu. One of the Construct overloads must run first, from an instrument list, a serialized
 * stream or an SSnapshot; Clear removes the event hookups that Construct adds. Structural changes
 * run inside nested grid-structure and undo suspension counters, so only the outermost operation
 * records an undo step. Undo and redo are built on SSnapshot objects, which hold the theme,
 * columns, rows and grid options as separate serialized strings and are compared part by part.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.FlashQuotes;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.UniversalGDI;
using AvalancheResources;
using System.Drawing.Printing;
using System.Reflection;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// The grid calls back through the interfaces implemented here to measure, draw and fit cells
	/// and to get its context menu; the undo and printing interfaces act on the same grid and row
	/// objects.
	/// </summary>
	public class FlashQuotesDataSource : IGridCellSource, IGridContextMenuSource, IGridFontSizeFitter, IDisposable, IUndoTarget, DomObject, IPrintable						 
  {        
    /// <summary>
    /// Set at the end of every Construct overload and reset first thing in Clear;
    /// ApplyDeltaAndSaveSnapshot uses it to decide whether to apply a delta now or queue it.
    /// </summary>
    private bool myIsConstructed = false;
      
    //-----buffers-------
    private ThemeKitCollection myThemeKitCollection;    
    /// <summary>
    /// A private clone of the active theme, owned by this object; the Theme setter disposes the
    /// previous clone only after the grid has switched to kits built from the new one.
    /// </summary>
    private ThemeRecord myTheme;
    private ThemeRecordCollection myThemeCollection;
    /// <summary>
    /// The column layouts the user can switch between, rebuilt by SetColumns or deserializeColumns.
    /// </summary>
    private FColumnCollection[] myColumnCollections;
    /// <summary>
    /// Stays -1 until ApplyColumnCollection first accepts an index; SetSumRow, ColumnCollectionName
    /// and serializeColumns all index the array with it, so a collection must be applied before
    /// they run.
    /// </summary>
    private int myColumnCollectionIndex = -1;
		private Hashtable myStatusHintColumns = new Hashtable();  //map colGroupIndex <-> column to reflect the status bar hint
		private FlashColumnCollectionType mySelectedColumnCollectionType = new FlashColumnCollectionType();
		/// <summary>
		/// Underlyer symbols in first-seen order; a symbol's position in this list becomes the top
		/// 16 bits of its option pair key, so CreateOptionPairs clears and refills it on every
		/// call.
		/// </summary>
		private ArrayList myUnderSymbolNames = new ArrayList();
        
    //-----events---------    
    private EventHandler h;

		/// <summary>
		/// Flipped by a double click on a column header in gridMouseDownHandler.
		/// </summary>
		private bool isSortAscending = true;

    //-----constructor/destructor-----
		public FlashQuotesDataSource()
		{
			// Subscribes to the shared theme collection before any grid exists; Dispose undoes
			// this through deinitThemes.
			initThemes();
		}
    
    //-----construct/clear interface----
    public void Construct(Kit kit, GridControl grid, InstrumentInfo[] instrumentInfos)
    {
      // All three arguments must be non-null before any state changes.
      Param.NotNull(kit, grid, instrumentInfos);
      
      // Undo stays suspended for the whole build, so the SubmitUndo calls inside SetColumns,
      // ApplyColumnCollection and the Theme setter record nothing; InitializeUndo at the end takes
      // the baseline snapshot instead.
      SuspendUndo();
      grid.SuspendGridStructure();
      // Blocks SetSumRow while columns and rows are rebuilt, so the sum row is created once, after
      // everything else exists.
      myBlockSumInstrumentUpdates = true;
                  
      // The instrument source is created on the first Construct only and reused by later ones;
      // every call gets a fresh InstrumentSet.
      if (myInstrumentSource == null)
      {
        myInstrumentSource = new InstrumentSource(kit);        
      }
      // The previous set is kept until the new rows are built and is disposed only afterwards.
      InstrumentSet oldSubscription = myInstrumentSet;
      myInstrumentSet = new InstrumentSet(myInstrumentSource);
      
      myGrid = grid;      
      myGrid.DataSource = this;
      setDefaultGridProperties();

      // Must come after myGrid is assigned, because the Theme setter applies cell kits and grid
      // lines to the grid.
      Theme = myThemeCollection.DefaultTheme.Clone();
      SetColumns(instrumentInfos);
      // SetColumns has just built the collections for the column type that fits the instruments;
      // collection 0 is shown first.
      ApplyColumnCollection(0);      
      // SetRows picks option rows or plain rows from mySelectedColumnCollectionType, which
      // SetColumns has just set, so this order matters.
      SetRows(instrumentInfos);

      if (oldSubscription != null)
      {
        oldSubscription.Dispose();
      }

      myBlockSumInstrumentUpdates = false;            
      SetSumRow();  
      
			// Clear removes these three handlers with new delegate instances, which works because
			// delegates compare equal by target and method.
			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged (OnTimeDisplayChanged);
      FormatDefinition.Changed += new FormatDefinitionChanged( OnFormatDefinitionChanged );
			myGrid.MouseDown += new MouseEventHandler (gridMouseDownHandler);      
      
      grid.ResumeGridStructure();
      // Called only after ResumeGridStructure, because QuickAutoSizeAllColumns does nothing while
      // the grid structure is suspended.
      QuickAutoSizeAllColumns();
      ResumeUndo();
      // The baseline that GetDeltaAndSaveSnapshot later diffs against.
      InitializeUndo();
      
      myIsConstructed = true;
      // Runs last so that redo deltas queued while unconstructed are replayed on the fully built
      // grid.
      ApplyPostedDeltas();
    }    

		//----------------------- SERIALIZATION ----------------------------

		public void Construct(Kit kit, GridControl grid, IFormatter formatter, Stream stream)
		{
			// Follows the same sequence as the first overload, but the theme, columns and rows
			// come from the stream.
			Param.NotNull(kit, grid, formatter, stream);
      
      SuspendUndo();
      myBlockSumInstrumentUpdates = true;
      
      if (myInstrumentSource == null)
      {
        myInstrumentSource = new InstrumentSource(kit);  
      }
      InstrumentSet oldSubscription = myInstrumentSet;
      myInstrumentSet = new InstrumentSet(myInstrumentSource);
      
      myGrid = grid;
      myGrid.DataSource = this;
      setDefaultGridProperties();
		  
      // The saved rows include any sum row, and the row loading relinks mySumInstrument to it, so
      // SetSumRow is not called here; the SetSumRow inside ApplyColumnCollection is skipped
      // because of the block flag.
      Deserialize(kit, formatter, stream);      

      if (oldSubscription != null)
      {
        oldSubscription.Dispose();
      }
      // This method holds no grid structure suspension of its own at this point, so the widths are
      // computed here.
      QuickAutoSizeAllColumns();
		  myBlockSumInstrumentUpdates = false;
		  
      TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged (OnTimeDisplayChanged);
      FormatDefinition.Changed += new FormatDefinitionChanged( OnFormatDefinitionChanged );
      myGrid.MouseDown += new MouseEventHandler (gridMouseDownHandler); 

      ResumeUndo();
      InitializeUndo();
      
      myIsConstructed = true;
      ApplyPostedDeltas();
    }

    /// <summary>
    /// Rebuilds from an SSnapshot instead of a stream; ApplyTo calls SetSumRow while sum updates
    /// are blocked, so that call does nothing and the sum row is rebuilt explicitly after the block
    /// is lifted.
    /// </summary>
    internal void Construct(Kit kit, GridControl grid, SSnapshot snapshot)
    {
      Param.NotNull(kit, grid);
      
      SuspendUndo();
      myBlockSumInstrumentUpdates = true;
      
      if (myInstrumentSource == null)
      {
        myInstrumentSource = new InstrumentSource(kit);        
      }
      InstrumentSet oldSubscription = myInstrumentSet;
      myInstrumentSet = new InstrumentSet(myInstrumentSource);

      myGrid = grid;
      myGrid.DataSource = this;
      setDefaultGridProperties();

      ApplySnapshot(snapshot);
      myBlockSumInstrumentUpdates = false;
      SetSumRow();
      QuickAutoSizeAllColumns();

      if (oldSubscription != null)
      {
        oldSubscription.Dispose();
      }
      
      TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged (OnTimeDisplayChanged);
      FormatDefinition.Changed += new FormatDefinitionChanged( OnFormatDefinitionChanged );
      myGrid.MouseDown += new MouseEventHandler (gridMouseDownHandler);      
      
      ResumeUndo();
      InitializeUndo();
      
      myIsConstructed = true;
      ApplyPostedDeltas();
    }       
    
	  /// <summary>
	  /// A second Clear, or a Clear before any Construct, returns at once. Queued redo deltas are
	  /// dropped. The instrument set and source stay alive; Dispose releases them.
	  /// </summary>
	  public void Clear()
	  {
	    if (!myIsConstructed)
	    {
        return;
      }
	      
	    myIsConstructed = false;
      ClearPostedDeltas();

	    SuspendUndo();
	    SuspendGridStructure();
	    myGrid.DataSource = null;
	    myGrid.ClearGrid();
		
      // These removals match the subscriptions made in every Construct overload.
      TimeDisplay.TimeDisplayChanged -= new TimeDisplayChanged (OnTimeDisplayChanged);
      FormatDefinition.Changed -= new FormatDefinitionChanged( OnFormatDefinitionChanged );
	    myGrid.MouseDown -= new MouseEventHandler (gridMouseDownHandler);      

	    ResumeGridStructure();
	    ResumeUndo();
	  }
    
    public bool IsConstructed
    {
      get
      {
        return myIsConstructed;
      }
    }

		public void Dispose()
		{
		  // Clear runs first so the grid is detached before the theme and kit collection it draws
		  // with are disposed.
		  Clear();
		  deinitThemes();		  		  
		  
			if (myInstrumentSet != null)    myInstrumentSet.Dispose();
			if (myInstrumentSource != null) myInstrumentSource.Dispose();		
		}

    /// <summary>
    /// Rebuilds columns and rows for a new instrument list on an already constructed source. Inner
    /// undo submissions are suppressed by the suspension, and a single undo step named actionName
    /// is recorded at the end; a null actionName records none.
    /// </summary>
    public void Reinit(InstrumentInfo[] instrumentInfos, string actionName)
    {
      Param.NotNull(instrumentInfos);
      
      SuspendUndo();    
      myGrid.SuspendGridStructure();
      myBlockSumInstrumentUpdates = true;
            
      myGrid.DeleteAllColumns();      
      // ClearAllRows disposes every row object before the grid rows are deleted.
      ClearAllRows();      
      SetColumns(instrumentInfos);
      ApplyColumnCollection(0);      
      SetRows(instrumentInfos);      
      
      myBlockSumInstrumentUpdates = false;
      SetSumRow();
            
      myGrid.ResumeGridStructure();
      ResumeUndo();      
      
      QuickAutoSizeAllColumns();
      
      if (actionName != null)
      {
        SubmitUndo(actionName);
      }
    }
	
	
    /// <summary>
    /// Builds a set containing every symbol in the list, then swaps it in.
    /// </summary>
    private void ReplaceInstrumentSet (InstrumentInfo[] instrumentInfos)
    {
      InstrumentSet newSet = new InstrumentSet(myInstrumentSource);
      foreach (InstrumentInfo info in instrumentInfos)
      {
        newSet.Add(info.Symbol);        
      }
      ReplaceInstrumentSet(newSet);
    }
    
    /// <summary>
    /// Disposes the current set, if there is one, before keeping the new one.
    /// </summary>
    private void ReplaceInstrumentSet (InstrumentSet newInstrumentSet)
    {
      if (myInstrumentSet != null)
      {
        myInstrumentSet.Dispose();
      }
      myInstrumentSet = newInstrumentSet;      
    }
    
    /// <summary>
    /// Clears and disposes the row object of each row that has one, then deletes all grid rows;
    /// rows without an object are only deleted.
    /// </summary>
    private void ClearAllRows()
    {
      myGrid.SuspendGridStructure();
			for (int i=0; i<myGrid.Rows.Count; i++)
			{
        IFlashQuotesInstrument rowObj = myGrid.Rows[i].ExtId as IFlashQuotesInstrument;
        if (rowObj != null)
        {
          myGrid.ClearRow(i);
          rowObj.Dispose();
        }
      }
      myGrid.DeleteAllRows();
      myGrid.ResumeGridStructure();
		}
		
    /// <summary>
    /// The SetSumRow call at the end does nothing while sum updates are blocked, as they are during
    /// Construct and Reinit.
    /// </summary>
    private void SetRows (InstrumentInfo[] instrumentInfos)
    {     
      if (mySelectedColumnCollectionType.HasOptions())
      {
        SetOptionRows (instrumentInfos);
      }
      else
      {
        ReplaceInstrumentSet (instrumentInfos);
        SetNonOptionRows (instrumentInfos);
      }

			SetSumRow();
    }    

		/// <summary>
		/// Row i holds instrumentInfos[i]. The GridControlRow proxy gives each row object a handle
		/// to its grid row, and ExtId links the grid row back to the object.
		/// </summary>
		private void SetNonOptionRows(InstrumentInfo[] instrumentInfos)
		{
			myGrid.SuspendGridStructure();

      ClearAllRows();

      for (int i=0; i<instrumentInfos.Length; i++)
      {
        string sym = instrumentInfos[i].Symbol;
        // The set was filled with these same symbols by ReplaceInstrumentSet just before this
        // method runs.
        Instrument inst = myInstrumentSet[sym];
        FlashQuotesInstrument instrGroup = new FlashQuotesInstrument (this, inst);

        myGrid.InsertEmptyRowAt(i);
        GridControlRow gcr = new GridControlRow(myGrid, i);
        instrGroup.GUIProxy = gcr;
        myGrid.Rows[i].ExtId = instrGroup;       
      }

      QuickAutoSizeAllRows();

      myGrid.ResumeGridStructure();
		}

    /// <summary>
    /// One row per call/put pair. The pair's instruments go into a new set, which replaces the
    /// current set only after all rows exist.
    /// </summary>
    private void SetOptionRows(InstrumentInfo[] instrumentInfos)
    {
			myGrid.SuspendGridStructure();

      ClearAllRows();
      
      OptionInstrumentPair[] optionPairs = CreateOptionPairs (instrumentInfos);
      
      InstrumentSet newInstrumentSet = new InstrumentSet(myInstrumentSource);
      Instrument underlyer = null;
			int lastOptionMonth = int.MinValue;
			int lastOptionYear = int.MinValue;

      for (int i=0; i<optionPairs.Length; i++)
      {
        OptionInstrumentPair pair = optionPairs[i];
        pair.CreateInstruments(newInstrumentSet);    
        FlashQuotesDoubleInstrument instrGroup = new FlashQuotesDoubleInstrument (this, pair);
        // IsContinuation marks a row whose underlyer is the same as the previous row's, and
        // IsMYContinuation additionally needs the same option month and year. For example, rows
        // A-Mar, A-Mar, A-Apr, B-Apr get IsContinuation false, true, true, false and
        // IsMYContinuation false, true, false, false.
        instrGroup.IsContinuation = (underlyer == pair.Underlyer);

		    int ourMonth = pair.InfoMonth;
		    int ourYear = pair.InfoYear;
			
		    if (instrGroup.IsContinuation)
		    {
            instrGroup.IsMYContinuation = (lastOptionMonth == ourMonth && lastOptionYear == ourYear);
		    }
		    else
		    {
			    instrGroup.IsMYContinuation = false;
		    }
      
   	    underlyer = pair.Underlyer;
			lastOptionMonth = ourMonth;
			lastOptionYear  = ourYear;
      
        myGrid.InsertEmptyRowAt(i);
        GridControlRow gcr = new GridControlRow(myGrid, i);
        instrGroup.GUIProxy = gcr;
        myGrid.Rows[i].ExtId = instrGroup;
      }
      
      ReplaceInstrumentSet(newInstrumentSet);

			QuickAutoSizeAllRows();
      
      myGrid.ResumeGridStructure();
    }    

    //-----GRID laf (theme independent)
    private void OnTimeDisplayChanged ()
    {
      // Repaints so cells pick up the new time display setting.
      myGrid.Invalidate();
    }
    
    private void OnFormatDefinitionChanged ()
    {
      // Repaints so cells pick up the changed format definitions.
      myGrid.Invalidate();
    }    
    
    private void setDefaultGridProperties()
    {            
      myGrid.EnableColumnResizing = true;
      myGrid.EnableRowResizing = false;
      myGrid.HeaderHeight = 0;
      // SetColumns(FColumnCollection) later replaces this with the full column count.
      myGrid.NonScrollableColumnCount = 1;      
      myGrid.Name = "gridControl";
      myGrid.TabIndex = 1;
      myGrid.Text = "gridControl";      
      myGrid.RowHeaderStyle = GridControl.ERowHeaderStyle.RowNumber;
      myGrid.AutoFitColumns = true;
      myGrid.TrailingEmptyRowsCount = 0;
			myGrid.MultiSelect = true;
      myGrid.OverColumnHeaderCursor = AvalancheCursors.Default;
      myGrid.OverRowHeaderCursor = AvalancheCursors.Default;      
      myGrid.SelectColumnHeaderOnMouseOver = false;
      myGrid.UseGdi = false;
      myGrid.UseGdiDoubleBuffer = false;
      myGrid.PaintThrottlePeriodMs = 0;
      
      // Loads the keyboard mapping registered under the "Flash Quotes" name.
      myGrid.InitKeyboardMapper("Flash Quotes");
    }        
    
    public Size MeasureCell(SCellDrawInfo cdInfo)
    {
      IFlashQuotesInstrument rowObj = cdInfo.extRowId as IFlashQuotesInstrument;
      // A row without a row object, such as one inserted empty, is measured as an empty string
      // using that cell's kit.
      if (rowObj == null) return myGrid.GetCellKit(cdInfo.rowIndex, cdInfo.colIndex).Measure(cdInfo.g, "");
      return rowObj.MeasureCell(cdInfo);
    }
    
    public void DrawCell(SCellDrawInfo cdInfo)
    {      
      // Selection is cleared before either path draws, so cells are always drawn unselected.
      cdInfo.isSelected = false;
      IFlashQuotesInstrument rowObj = cdInfo.extRowId as IFlashQuotesInstrument;
      if (rowObj == null)
      {
        myGrid.GetCellKit(cdInfo.rowIndex, cdInfo.colIndex).Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
        return;
      }
      rowObj.DrawCell(cdInfo);
    }
        
    public float FitToCellWidthFontRatio (SCellDrawInfo cdInfo, int width)
    {      
      IFlashQuotesInstrument rowObj = cdInfo.extRowId as IFlashQuotesInstrument;
      if (rowObj == null)
      {
        // Rows without a row object use the theme's empty kit pair for their row index.
        CellKitPair cellKits = ThemeKitCollection.GetEmpty (cdInfo.rowIndex);
        return cellKits.CalcFitWidthFontResizeRatio(cdInfo.g, "", width);
      }
      return rowObj.FitToCellWidthFontRatio(cdInfo, width);
    }

    public int QuickRowHeight(UniGraphics g, float fontResizeRatio, object extRowId)
    {
       IFlashQuotesInstrument rowObj = extRowId as IFlashQuotesInstrument;
       // A row without an object gets the height of an empty string in the default kit.
       if (rowObj == null) return myGrid.DefaultCellKit.Measure (g, "").Height;
       return rowObj.QuickRowHeight(g, fontResizeRatio);
    }

    //---------columns---------
    private void SetColumns(InstrumentInfo[] instrumentInfos)
    {
      // Picks the one column type that fits all the instruments and builds its column collections;
      // SetRows later shapes the rows from this same type.
      mySelectedColumnCollectionType = FlashColumnCollectionType.AutoSelectSingleValidType(instrumentInfos);
      myColumnCollections = mySelectedColumnCollectionType.CreateColumnCollections();
    }
		
    private void SetColumns (FColumnCollection cols)
    {      
      // Headers and groups are built before the grid is touched, so the grid is only suspended for
      // the swap itself.
      GridColumnHeader[] gCols       = GetColumnsFromCollection (cols);
      GridColumnHeaderGroup[] gGroups = GetColumnGroupsFromCollection(cols);

      SuspendUndo();
      myGrid.SuspendGridStructure();
      myGrid.DeleteAllColumns();
      myGrid.AppendColumns(gCols);
      // Every column of the collection is made non-scrollable.
      myGrid.NonScrollableColumnCount = gCols.Length;
      myGrid.ColumnHeaderGroups = gGroups;
      myGrid.ResumeGridStructure();
      ResumeUndo();
      // Records an undo step only when no outer operation holds undo suspended.
      SubmitUndo("Change columns");
    }
    
    private EHorAlign GetHorizontalAlignment (SFColumn col)
    {
      // Record fields take the alignment that InstrumentSource gives their field, the
      // month-and-year column is right-aligned, and every other column is left-aligned.
      if (col.IsRecordField()) return InstrumentSource.GetHorizontalAlignment(col.Fld);
      if (col == SFColumn.MONTH_AND_YEAR) return EHorAlign.Right ;
      return EHorAlign.Left;
    }
    
    private GridColumnHeader[] GetColumnsFromCollection (FColumnCollection cols)
    {
      GridColumnHeader[] gCols = new GridColumnHeader[cols.Count];
      for (int i=0; i<cols.Count; i++)
      {
        SFColumn col = cols[i];
        gCols[i] = new GridColumnHeader();
        gCols[i].ExtId = col;
        gCols[i].Text = col.ToString();
        gCols[i].HAlign = GetHorizontalAlignment(col);
        // A starting width only; QuickAutoSizeAllColumns replaces it once the grid structure is
        // resumed.
        gCols[i].Width = 100;
      }
      return gCols;
    }
    
    private GridColumnHeaderGroup[] GetColumnGroupsFromCollection(FColumnCollection cols)
    {
      if (cols.GroupCount == 0)
      {
        // A null array gives the grid no header groups.
        return null;
      }
        
      GridColumnHeaderGroup[] groups = new GridColumnHeaderGroup[cols.GroupCount];
      for (int i=0; i < groups.Length; i++)
      {        
        string groupName         = cols.GroupName (i);
        int startIndex           = cols.FirstIndexInGroup (i);
        int numIndicesInGroup    = cols.NumIndicesInGroup (i); 
        // Each group covers numIndicesInGroup columns starting at startIndex, and its caption is
        // right-aligned.
        groups[i] = new GridColumnHeaderGroup (groupName, startIndex, numIndicesInGroup, EHorAlign.Right);
      }
      
      return groups;
    }
    
    //-----themes
    private void initThemes()
    {
      myThemeCollection = ThemeRecordCollection.GetInstance();
      myThemeCollection.ThemeUpdated += new ThemeRecordCollection.UpdatedEventHandler (themeUpdated);
      myThemeCollection.ThemeDeleted += new ThemeRecordCollection.DeletedEventHandler (themeDeleted);
      myThemeCollection.ThemeApply += new ThemeRecordCollection.ApplyToEventHandler (themeApply);
    }
    
    private void deinitThemes()
    {
      myThemeCollection.ThemeUpdated -= new ThemeRecordCollection.UpdatedEventHandler (themeUpdated);
      myThemeCollection.ThemeDeleted -= new ThemeRecordCollection.DeletedEventHandler (themeDeleted);
      myThemeCollection.ThemeApply -= new ThemeRecordCollection.ApplyToEventHandler (themeApply);
      // Pairs the GetInstance call in initThemes; this object's theme clone and kit collection are
      // disposed here as well.
      ThemeRecordCollection.ReleaseInstance();
      myThemeCollection = null;

      if (myTheme != null)
      {
        myTheme.Dispose();
        myTheme = null;
      }

      if (myThemeKitCollection != null)
      {
        myThemeKitCollection.Dispose();
        myThemeKitCollection = null;
      }
    }
    
    private void themeUpdated (object sender, ThemeRecordCollection.UpdatedArgs args)
    {
      // Reacts only when the edited theme is the one in use, and takes a fresh clone so the edit
      // shows.
      if (Theme.Name == args.ThemeName)
      {
        Theme = myThemeCollection[args.ThemeName].Clone();        
      }
    }
    
    private void themeDeleted (object sender, ThemeRecordCollection.DeletedArgs args)
    {
      // If the theme in use is deleted, the grid falls back to a clone of the default theme.
      if (Theme.Name == args.ThemeName)
      {
        Theme = myThemeCollection.DefaultTheme.Clone();
      }
    }

    public Form ParentForm
    {
      get
      {
        // Walks up the parent chain from the grid and returns the first Form; the result is null
        // when no form contains the grid.
        for (Control c = myGrid; c != null; c = c.Parent)
        {
          Form f = c as Form;
          if (f != null) return f;
        }
        return null;
      }
    }

    private void themeApply (object sender, ThemeRecordCollection.ApplyToArgs args)
    {
      bool isApplicable;

      // A target control takes precedence over a target form; when both are null, the theme
      // applies to every listener.
      if (args.Control != null)
      {
        isApplicable = (myGrid == args.Control);
      }
      else if (args.Form != null)
      {
        isApplicable = (ParentForm == args.Form);
      }
      else
      {
        isApplicable = true;
      }

      if (isApplicable)
      {
        Theme = args.Theme.Clone();
      }
    }
    
    public ThemeRecord Theme
    {
      get
      {
        return myTheme;
      }
      
      set
      {
				ThemeRecord oldTheme = myTheme;
				ThemeKitCollection oldThemeKitColl = myThemeKitCollection;

        // The setter clones the value, so the caller keeps ownership of the object it passes; the
        // old theme and kits are disposed only after applyThemeToGrid has given the grid the new
        // kits.
        myTheme = value.Clone();
        myThemeKitCollection = new ThemeKitCollection(myTheme);        
        
        SuspendUndo();
        myGrid.SuspendGridStructure();
        applyThemeToGrid();
        myGrid.ResumeGridStructure();
        ResumeUndo();                
        // Ignored when an outer operation such as Construct or deserialization holds undo
        // suspended.
        SubmitUndo("Change theme");

        if (oldTheme != null)		    oldTheme.Dispose();
        if (oldThemeKitColl != null)  oldThemeKitColl.Dispose();
      }
    }    

    public ThemeKitCollection ThemeKitCollection
    {
      get
      {
        return myThemeKitCollection;
      }
    }    
    
    private void applyThemeToGrid()
    {
      myGrid.SuspendGridStructure();
      
      // Header, default and alternate cell kits are rebuilt from the theme; AltCount is passed to
      // the grid along with the alternate kit.
      myGrid.HeaderCellKit = myTheme.CreateCellKitPair (ECellType.Header) ;
      myGrid.DefaultCellKit = myTheme.CreateCellKitPair (ECellType.Default) ;
      myGrid.AltCellKit = myTheme.CreateCellKitPair (ECellType.Alternate) ;
      myGrid.AltCount = myTheme.AltCount;

      myGrid.HGridLinesColor = myTheme.GridLines.Horizontal.Color;
      myGrid.HGridLinesWidth = myTheme.GridLines.Horizontal.Width;
      myGrid.VGridLinesColor = myTheme.GridLines.Vertical.Color;
      myGrid.VGridLinesWidth = myTheme.GridLines.Vertical.Width;
      
      myGrid.TrailingEmptyRowsCount = 0;

      myGrid.ResumeGridStructure();
    }
    
    //------context menu----
    private MenuItem getSeparatorMenuItem()
    {
      return new MenuItem ("-");
    }

    private MenuItem[] getThemesMenuItems (SPositionInfo posInfo)
    {
      // Theme names are sorted, then followed by a separator and a "Customize..." entry, so the
      // array is two longer than the name list.
      string[] names = myThemeCollection.GetAllNames();
      Array.Sort(names);
      MenuItem[] items = new MenuItem[names.Length + 2];
      for (int i=0; i<names.Length; i++)
      {
        items[i] = new MenuItem(names[i], new EventHandler (cmenuQuickSetTheme));
      }
      items[names.Length] = getSeparatorMenuItem();
      items[names.Length + 1] = getThemesDialogMenuItem(posInfo);
      return items;
    }
    
    private void cmenuQuickSetTheme (object sender, EventArgs e)
    {
      MenuItem mi = (MenuItem) sender;
      // The menu item's text serves as the key into the theme collection; the Theme setter clones
      // the entry, so the collection's record is never edited in place.
      string themeName = mi.Text;      
      Theme = myThemeCollection[themeName];
    }
    

    private MenuItem getThemesDialogMenuItem (SPositionInfo posInfo)
    {    
      return new MenuItem ("Customize...", new EventHandler(cmenuProperties));
    }

    private void cmenuProperties (object sender, EventArgs e)
    {      
      ThemeRecord themeRecord = Theme;
      
      // The dialog works on a ref copy, and the result is applied only when Execute returns true.
      if (FlashQuotesPropertyDialog.Execute(myGrid, ParentForm, ref themeRecord))
      {
        Theme = themeRecord;
      }
    }  

    private MenuItem[] getParentFormMenuItems()
    {      
      FlashQuotesForm form = ParentForm as FlashQuotesForm;
      if (form != null)
      {
        // Items come from the parent form only when it is a FlashQuotesForm; otherwise the list is
        // empty.
        return form.GetAvalancheFormMenuItems();
      }
      
      return new MenuItem[0];
    }

    public ContextMenu GetContextMenu (SPositionInfo posInfo)
    {      
      ArrayList itemList = new ArrayList();
      MenuItem[] pfMenuItems = getParentFormMenuItems();
      if (pfMenuItems != null && pfMenuItems.Length > 0)
      {
        if (itemList.Count > 0)
        {
          itemList.Add (new MenuItem("-"));
        }
        itemList.AddRange (pfMenuItems);
      }      
      
      // Parent-form items come first, then a separator and the "Display Settings" submenu with the
      // theme choices.
      MenuItem dsSettingsMenu = new MenuItem ("Display Settings", getThemesMenuItems(posInfo));
      itemList.Add (new MenuItem("-"));
      itemList.Add (dsSettingsMenu);

      MenuItem[] menuItems = (MenuItem[]) itemList.ToArray(typeof (MenuItem));      
      return new ContextMenu (menuItems);
    }

    //-----miscellaneous operations-----
    public void ApplyNextColumnCollection()
    {
      bool valid = myColumnCollections != null && myColumnCollections.Length > 0;
      if (valid)
      {
        // Wraps around: with three collections, index 2 moves to 0, and the initial -1 moves to 0.
        int newCollIndex = (myColumnCollectionIndex + 1) % myColumnCollections.Length;
        ApplyColumnCollection(newCollIndex);        
      }
    }

    public void ApplyPrevColumnCollection()
    {
      bool valid = myColumnCollections != null && myColumnCollections.Length > 0;
      if (valid)
      {
        // Index 0, or the initial -1, wraps to the last collection.
        int newCollIndex = myColumnCollectionIndex - 1;
        if (newCollIndex < 0) newCollIndex = myColumnCollections.Length - 1;
        ApplyColumnCollection(newCollIndex);        
      }
    }    
    
    public void ApplyColumnCollection (int collectionIndex)
    {
      bool valid1 = myColumnCollections != null && myColumnCollections.Length > 0;
      // An out-of-range index leaves the columns as they are, but undo submission and the
      // ColumnsChanged event still happen.
      bool valid2 = 0 <= collectionIndex && collectionIndex < myColumnCollections.Length;
      bool valid = valid1 && valid2;

      SuspendUndo();
      myGrid.SuspendGridStructure();
      
      if (valid)
      {
        myColumnCollectionIndex = collectionIndex;
        FColumnCollection newCollection = myColumnCollections[myColumnCollectionIndex];
				// Hint columns are recorded before the grid columns change, so IsStatusHintColumn
				// matches the new layout.
				SetStatusHintColumns(newCollection);

        SetColumns(newCollection);
				// Rebuilds the sum row, because whether one is wanted depends on the new
				// collection having summable columns.
				SetSumRow();
      }
      
      myGrid.ResumeGridStructure();
      ResumeUndo();
      SubmitUndo("Change columns");
      
      if (valid)
      {
        // Widths are fitted only after a successful switch, and only if no outer caller still
        // holds the grid structure suspended.
        QuickAutoSizeAllColumns();
      }
      
      if (h != null)
      {
        // Raises ColumnsChanged with null event arguments.
        h(this, null);
      }      
    }

		private void SetStatusHintColumns(FColumnCollection colCollection)
		{
			// Maps each column group id to the first column of that group.
			myStatusHintColumns.Clear();
			for (int colGroupId = 0; colGroupId < colCollection.GroupCount; colGroupId++)
			{
				myStatusHintColumns.Add (colGroupId, colCollection.FirstColumnInGroup(colGroupId));			
			}
		}
		
		//status bar hint column determination
		internal bool IsStatusHintColumn (SFColumn col)
		{
			// An ungrouped column is a hint column only when it is the symbol column; a grouped
			// column is one only when its name matches the first column recorded for its group.
			if (col.GroupId == -1)  // ungrouped column
			{
				return col.IsSymbol();
			}
			else  // grouped column
			{
				return ((SFColumn)myStatusHintColumns[col.GroupId]).Name == col.Name;
			}
		}
		
    public event System.EventHandler ColumnsChanged 
    {
      add
      {
        EventHandler origH, newH;
        do
        {
          // Lock-free add: reads the handler, combines it with the new one, and retries if another
          // thread replaced h between the read and the CompareExchange.
          origH = h;
          newH = (EventHandler) System.Delegate.Combine(origH, value);
        } while (System.Threading.Interlocked.CompareExchange(ref h, newH, origH) != origH);
      }
      remove
      {
        EventHandler origH, newH;
        do
        {
          // Lock-free remove, using the same retry loop as add.
          origH = h;
          newH = (EventHandler) System.Delegate.Remove(origH, value);
        } while (System.Threading.Interlocked.CompareExchange(ref h, newH, origH) != origH);
      }    
    }    
    
    public string ColumnCollectionName
    {
      get
      {
        // Needs a collection to have been applied, because index -1 would be out of range.
        return myColumnCollections[myColumnCollectionIndex].Name;
      }
      
      set
      {
        // The first collection whose name equals the value is applied; an unknown name changes
        // nothing.
        int foundIndex = -1;
        for (int i=0; i<myColumnCollections.Length; i++)
        {
          if (myColumnCollections[i].Name == value)
          {
            foundIndex = i;
            break;
          }
        }
        
        if (foundIndex >= 0)
        {
          ApplyColumnCollection (foundIndex);
        }
      }
    }
    
    public string[] AllColumnCollectionNames
    {
      get
      {
        string[] result = new string[myColumnCollections.Length];
        for (int i=0; i<myColumnCollections.Length; i++)
        {
          result[i] = myColumnCollections[i].Name;
        }
        return result;
      }
    }

    public InstrumentSet InstrumentSet
    {
      get
      {
        return myInstrumentSet;
      }
    }
    
    public void ScrollUp()
    {
    	myGrid.ScrollUp();
    }
    
    public void ScrollDown()
    {
    	myGrid.ScrollDown();
    }

    public void SuspendGridStructure()
    {
      myGrid.SuspendGridStructure();
    }
    
    public void ResumeGridStructure()
    {
      myGrid.ResumeGridStructure();
    }    
    
    //-----multi-row instrument operations (options)-----    
    private ulong calcOptPairKey (string underSym, int rawStrike, int optMonth, int optYear)
    {      
      // Packs the underlyer's list index into bits 48 to 63, the month-year count year*12+month-1
      // into bits 32 to 47, and the raw strike into the low 32 bits. For example, underlyer index
      // 2, year 5, month 3 and strike 1500 give (2<<48)+(62<<32)+1500, so two options share a key
      // only when all three parts match.
      ushort mappedUnderlyer = (ushort) myUnderSymbolNames.IndexOf(underSym);
      ushort mappedMonthYear= (ushort) (optYear*12 + optMonth - 1);
      uint mappedStrike = (uint) rawStrike;      

      ulong part1 = (ulong) mappedUnderlyer << 48;
      ulong part2 = ((ulong) mappedMonthYear & 0xFFFF) << 32;
      ulong part3 = ((ulong) mappedStrike & 0xFFFFFFFF);
      return part1 + part2 + part3;
    }

    public OptionInstrumentPair[] CreateOptionPairs (InstrumentInfo[] instrumentInfos)
    {
      // Only options with option info and a non-empty underlyer are paired; everything else is
      // skipped. A call and a put with the same key share one pair, and a second call or put with
      // that key overwrites the earlier symbol.
      myUnderSymbolNames.Clear();      
      Hashtable dictionary = new Hashtable();
        
      foreach (InstrumentInfo instrInfo in instrumentInfos)
      {
        if (instrInfo.InstrumentType.IsOption)
        {
          OptionInstrumentInfo optInfo = instrInfo.OptionInfo;
          if (optInfo != null)
          {            
            string sym = instrInfo.Symbol;            
            string underSym = optInfo.Underlyer;
            if (underSym != null && underSym.Length != 0)
            {                              
              // The underlyer is added before calcOptPairKey runs, so its index lookup always
              // finds it.
              if (!myUnderSymbolNames.Contains(underSym))
              {
                myUnderSymbolNames.Add(underSym);
              }
              
              int pairStrike = optInfo.Strike;
              int pairOptMonth = optInfo.Month;
              int pairOptYear = optInfo.Year;
              ulong pairKey = calcOptPairKey(underSym, pairStrike, pairOptMonth, pairOptYear);
              bool isPut = optInfo.IsPut;
                            
              OptionInstrumentPair pairInfo = dictionary[pairKey] as OptionInstrumentPair;
              if (pairInfo == null)
              {
                pairInfo = new OptionInstrumentPair(pairKey);
                pairInfo.UnderlyerSymbol = underSym;
                pairInfo.InfoStrike = pairStrike;
                pairInfo.InfoYear = pairOptYear;                
                pairInfo.InfoMonth = pairOptMonth;                
                dictionary[pairKey] = pairInfo;
              }              
              
              if (isPut)
              {
                pairInfo.PutSymbol = sym;
              }
              else
              {
                pairInfo.CallSymbol = sym;
              }                            
            }                        
          }
        }        
      }
            
      ArrayList pairArray = new ArrayList(dictionary.Values);
      // The pairs are ordered by OptionInstrumentPair's own comparison, and SetOptionRows lays out
      // rows in that order.
      pairArray.Sort();
      OptionInstrumentPair[] pairs = (OptionInstrumentPair[]) pairArray.ToArray(typeof (OptionInstrumentPair));

      return pairs;
    }
    
		//----sorting------
		
		//calls maintain no-undo status
		public void SortByColumns(SFColumn[] cols, bool ascending)
		{
		  // Sorts every row, including the sum row; SetSumRow then removes the sum row and appends
		  // a fresh one, so it always ends up last.
		  SuspendUndo();
		  
			FlashQuotesInstrumentComparer icomp = new FlashQuotesInstrumentComparer (cols);
			myGrid.SuspendGridStructure();		  		  
			myGrid.SortRows (0, myGrid.Rows.Count, icomp, ascending);
			SetSumRow();
			myGrid.ResumeGridStructure();
			
			ResumeUndo();
			SubmitUndo("Sort by columns");
		}
		
		//calls maintain no-undo status
		public void SortByColumn (int colIndex, bool ascending)
		{
		  // Because undo is suspended here, the SubmitUndo inside SortByColumns records nothing,
		  // and only the "Sort by column" step below is recorded.
		  SuspendUndo();
		  
			SFColumn sortCol = (SFColumn) myGrid.Columns[colIndex].ExtId;
			SFColumn[] sortColumns = null;
			
			// The month-and-year column sorts together with the column right after it; for
			// example, sorting on it at index 3 sorts by columns 3 and then 4.
			if (sortCol == SFColumn.MONTH_AND_YEAR)
			{
				SFColumn otherHalf = (SFColumn) myGrid.Columns[colIndex + 1].ExtId;
				sortColumns = new SFColumn[] {sortCol, otherHalf};
			}
			else
			{
				sortColumns = new SFColumn[] {sortCol};
			}
			
			SortByColumns(sortColumns, ascending);
			
			ResumeUndo();
			SubmitUndo("Sort by column " + sortCol.Name);
		}

		private void gridMouseDownHandler (object sender, System.Windows.Forms.MouseEventArgs e)
		{                       
      SPositionInfo posInfo = myGrid.GetPositionInfo(e.X, e.Y);     
      if (posInfo.isColValid)
      {
		    // Only a double click on a valid column header, away from the column's right edge,
		    // flips the sort direction.
		    if (posInfo.isOverHeader && !posInfo.isColRightEdge && e.Clicks == 2) //double click
		    {
			    isSortAscending = !isSortAscending;                    
		    }
      }            
		}        
      
    //----serialization----
		
    public void Serialize(IFormatter formatter, Stream stream)
    {
      // The five parts are written in a fixed order that Deserialize reads back in the same order;
      // SSnapshot stores each of them as a separate string.
      serializeOptions(formatter, stream);
      serializeTheme(formatter, stream);
      serializeColumns(formatter, stream);
      quickSerializeRows(formatter, stream);
      serializeGridOptions(formatter, stream);
    }
    
    public void Deserialize(Kit kit, IFormatter formatter, Stream stream)
    {
      // Times the whole load and writes the result to debug output.
      StopWatch sw = new StopWatch ("Deserialization time");
      
			myGrid.SuspendGridStructure();
		    deserializeOptions(formatter, stream);
      deserializeTheme(formatter, stream);
      deserializeColumns(formatter, stream);
     	quickDeserializeRows(formatter, stream);
      deserializeGridOptions(formatter, stream);
      myGrid.ResumeGridStructure();

			sw.SendToDebug(true);
    }    
    
    private void serializeOptions(IFormatter formatter, Stream stream)
    {
    }

    private void deserializeOptions(IFormatter formatter, Stream stream)
    {
    }    
    
    private void serializeTheme(IFormatter formatter, Stream stream)
    {
      // A theme with an empty name is saved in full behind a marker string; a named theme is saved
      // by name only and resolved from the shared collection on load.
      bool saveInFull = myTheme.Name.Length == 0;
      string formattedThemeName = saveInFull ? "***PRIVATE THEME***" : myTheme.Name;
      formatter.Serialize(stream, formattedThemeName);
      if (saveInFull)
      {
        myTheme.Save(formatter, stream);
      }
    }
    
    private void deserializeTheme(IFormatter formatter, Stream stream)
    {
      string deserThemeName = (string) formatter.Deserialize(stream);
      bool pvt = (deserThemeName == "***PRIVATE THEME***");
      ThemeRecord deserTheme;
      if (pvt)
      {
        deserTheme = new ThemeRecord();
        deserTheme.Load(formatter, stream);        
      }
      else if (myThemeCollection.Contains(deserThemeName))
      {
        deserTheme = myThemeCollection[deserThemeName].Clone();        
      }
			else
      {
        deserTheme = myThemeCollection.DefaultTheme.Clone();
      }
			Theme = deserTheme;
    }
    
    private void serializeColumns(IFormatter formatter, Stream stream)
    {      
      // Layout: the collection count, each collection's own data, then the selected index.
      int numCollections = myColumnCollections.Length;
      formatter.Serialize(stream, numCollections);
      for (int i=0; i<numCollections; i++)
      {
        myColumnCollections[i].Save(formatter, stream);
      }
      formatter.Serialize(stream, myColumnCollectionIndex);
    }
    
    private void deserializeColumns(IFormatter formatter, Stream stream)
    {
      int numCollections = (int) formatter.Deserialize(stream);
      myColumnCollections = new FColumnCollection[numCollections];
      for (int i=0; i<numCollections; i++)
      {
        myColumnCollections[i] = new FColumnCollection();
        myColumnCollections[i].Load(formatter, stream);
      }
      
      int selectedCollIndex = (int) formatter.Deserialize(stream);
      // Applying the saved index also rebuilds the grid columns; an out-of-range index leaves the
      // columns unchanged.
      ApplyColumnCollection(selectedCollIndex);
    }
    
    private void serializeRowObject (IFormatter formatter, Stream stream, IFlashQuotesInstrument rowObj)
    {      
      // A null row is written as the "**Empty**" marker; any other row is written as its type's
      // full name followed by the object's own data.
      if (rowObj == null)
      {
        formatter.Serialize(stream, "**Empty**");
      }
      else
      {
        formatter.Serialize(stream, rowObj.GetType().FullName);
        rowObj.Serialize(formatter, stream);
      }
    }
        
    private IFlashQuotesInstrument deserializeRowObject (IFormatter formatter, Stream stream)
    {
      string typename = (string) formatter.Deserialize(stream);
      if (typename == "**Empty**")
      {
        return null;
      }
      
      // The row object is rebuilt through reflection, so its type must have a public constructor
      // taking (FlashQuotesDataSource, IFormatter, Stream).
      Type type = Type.GetType (typename);      
      Type[] args = {typeof(FlashQuotesDataSource), typeof(IFormatter), typeof(Stream)};
      ConstructorInfo ci = type.GetConstructor(args);                        
      object[] objects = {this, formatter, stream};
      IFlashQuotesInstrument instrGroup = (IFlashQuotesInstrument) ci.Invoke(objects);      
      
      return instrGroup;
    }

    private void serializeRows (IFormatter formatter, Stream stream)
    {
      // Layout: the row count, then one entry per row from serializeRowObject.
      int count = myGrid.Rows.Count;
      formatter.Serialize(stream, count);
      for (int i=0; i<count; i++)
      {
        serializeRowAt(formatter, stream, i);
      }
    }
    
    private void deserializeRows (IFormatter formatter, Stream stream)
    {
      int count = (int) formatter.Deserialize(stream);      
      myGrid.SuspendGridStructure();

      // Existing row objects are disposed before the saved rows are inserted at their indexes.
      ClearAllRows();
      for (int i=0; i<count; i++)
      {
        deserializeRowAt(formatter, stream, i);
      }
      
      relinkSumInstrument();
      myGrid.ResumeGridStructure();
    }

    private void quickSerializeRows (IFormatter formatter, Stream stream)
    {
      HierarchicalWriteAdapter ha = new HierarchicalWriteAdapter (formatter, stream);

      // Every row, including the sum row, gives its QuickSerialize string; the strings are joined
      // with ';' into one value stored as "Rows".
      int count = myGrid.Rows.Count;
      string[] quickStrings = new string[count];
      for (int i=0; i<count; i++)
      {
        IFlashQuotesInstrument instrGroup = getRowObject(i);
        quickStrings[i] = instrGroup.QuickSerialize();
      }      
      
      string serString = string.Join (";", quickStrings);
      ha.Serialize(serString, "Rows");
      ha.Flush();
    }
    
    private void quickDeserializeRows (IFormatter formatter, Stream stream)
    {
      myGrid.SuspendGridStructure();
      // Existing row objects are disposed, then each ';'-separated token is turned back into a row
      // object by FlashQuotesInstrumentUtil and inserted at its index.
      ClearAllRows();
      HierarchicalReadAdapter ha = new HierarchicalReadAdapter (formatter, stream);        
      
      string serString = (string) ha.Deserialize();      
      Parser parser = new Parser (serString);      
      string[] quickStrings = parser.Tokenize(';');      
      for (int i = quickStrings.Length, n = 0; n < i; n++)
      {
        IFlashQuotesInstrument instrGroup = FlashQuotesInstrumentUtil.QuickDeserialize (this, quickStrings[n]);
        insertRow (instrGroup, n);
      }
      
      // Points mySumInstrument at the rebuilt sum row, because the previous one went away with
      // ClearAllRows.
      relinkSumInstrument();
      myGrid.ResumeGridStructure();
    }

    private void relinkSumInstrument()
    {
      // Takes the first FlashQuotesSumInstrument found among the rows; if there is none,
      // mySumInstrument is left as it was.
      for (int i=0; i<myGrid.Rows.Count; i++)
      {
        FlashQuotesSumInstrument instrGroup = myGrid.Rows[i].ExtId as FlashQuotesSumInstrument;
        if (instrGroup != null)
        {
          mySumInstrument = instrGroup;
          return;
        }
      }
    }
        
    private IFlashQuotesInstrument getRowObject(object extRowId)
    {
      if (extRowId == null)  return null;
      // The cast throws InvalidCastException if ExtId holds some other type.
      return (IFlashQuotesInstrument) extRowId;        
    }
    
    private IFlashQuotesInstrument getRowObject(int rowIndex)
    {
      return getRowObject(myGrid.Rows[rowIndex].ExtId);
    }      
    
    private void dropRowObject (int rowIndex)
    {
      IFlashQuotesInstrument rowObj = getRowObject(rowIndex);
      if (rowObj != null)
        rowObj.Dispose();
    }
    
    private void linkRowObject (IFlashQuotesInstrument rowObject, int rowIndex)
    {
      myGrid.Rows[rowIndex].ExtId = rowObject;
      rowObject.GUIProxy = new GridControlRow(myGrid, rowIndex);
      // Each linked row is auto-sized individually, unlike the shortcut taken in
      // QuickAutoSizeAllRows.
      myGrid.AutoSizeRow(rowIndex);      
    }
    
    private void insertRow (IFlashQuotesInstrument rowObject, int rowIndex)
    {
      myGrid.SuspendGridStructure();      
      myGrid.InsertEmptyRowAt(rowIndex);
            
      // A null row object leaves an empty row, which MeasureCell and DrawCell handle as empty
      // content.
      if (rowObject != null)
        linkRowObject(rowObject, rowIndex);
      
      myGrid.ResumeGridStructure();
    }
    
    
    private void serializeRowAt (IFormatter formatter, Stream stream, int rowIndex)
    {
      IFlashQuotesInstrument rowObj = getRowObject(rowIndex);
      serializeRowObject(formatter, stream, rowObj);
    }
    
    private void deserializeRowAt (IFormatter formatter, Stream stream, int rowIndex)
    {
      IFlashQuotesInstrument rowObject = deserializeRowObject(formatter, stream);
      insertRow (rowObject, rowIndex);
    }

    private void serializeGridOptions (IFormatter formatter, Stream stream)
    {
      // Only the row header style and the scrollbar visibility are saved.
      formatter.Serialize(stream, myGrid.RowHeaderStyle);
      formatter.Serialize(stream, myGrid.HideScrollbars);
    } 
    
    private void deserializeGridOptions (IFormatter formatter, Stream stream)
    {
      myGrid.RowHeaderStyle = (GridControl.ERowHeaderStyle) formatter.Deserialize(stream);
      myGrid.HideScrollbars = (bool) formatter.Deserialize(stream);
    }
    
    //-----sum row------
    private void AppendSumRow()
    {
			myGrid.SuspendGridStructure();
			FlashQuotesSumInstrument sumInstr = new FlashQuotesSumInstrument (this);
      // The sum row is always appended after every existing row.
      int rowIndex = myGrid.Rows.Count;
      myGrid.InsertEmptyRowAt(rowIndex);
      
      GridControlRow gcr = new GridControlRow(myGrid, rowIndex);
      sumInstr.GUIProxy = gcr;
      myGrid.Rows[rowIndex].ExtId = sumInstr;            
      mySumInstrument = sumInstr;
      myGrid.ResumeGridStructure();
    }
    
    private void RemoveSumRow()
    {
      myGrid.SuspendGridStructure();
      
      if (mySumInstrument == null)
      {
        return;
      }

      for (int i=0; i<myGrid.Rows.Count; i++)
      {
        // The sum row is found by equality with mySumInstrument, deleted, and its object disposed.
        if (object.Equals (myGrid.Rows[i].ExtId, mySumInstrument))
        {
          myGrid.DeleteRow(i);
          break;
        }
      }      
      mySumInstrument.Dispose();
      mySumInstrument = null;
      
      myGrid.ResumeGridStructure();
    }
    
    private void SetSumRow()
    {
      // Does nothing while sum updates are blocked. Otherwise any existing sum row is removed, and
      // a new one is appended when the current collection has summable columns, which needs a
      // valid collection index.
      if (myBlockSumInstrumentUpdates)
      {
        return;
      }
      
      myGrid.SuspendGridStructure();      
      
      bool already  = mySumInstrument != null;
      bool wanted   = myColumnCollections[myColumnCollectionIndex].HasSummableColumns;

      if (already)  RemoveSumRow();
      if (wanted)   AppendSumRow();      
      
      myGrid.ResumeGridStructure();
    }    
    
    //-----private undo/redo functions-----
    public string GetDeltaAndSaveSnapshot()
    {
      SSnapshot newSnapshot = new SSnapshot (this);      
      // For each part that changed, Diff keeps the saved snapshot's earlier value and leaves
      // unchanged parts null.
      SSnapshot delta = newSnapshot.Diff(mySavedSnapshot);
      if (delta.IsNull())
      {
        // When nothing changed, the saved snapshot is kept and null is returned; otherwise the
        // current state becomes the new saved snapshot.
        return null;
      }
      mySavedSnapshot = newSnapshot;
      return delta.Content;
    }
    
    private void ApplyDelta (SSnapshot delta)
    {
      // The delta is applied under undo and grid suspension, so the parts it restores record no
      // undo steps of their own.
      SuspendUndo();
      myGrid.SuspendGridStructure();      
      delta.ApplyTo(this);
      myGrid.ResumeGridStructure();
      ResumeUndo();      
    }
        
    public void ApplyDeltaAndSaveSnapshot (string deltaString, bool isRedo)
    {
      // Applies the delta at once when constructed; otherwise PostDelta handles it, and isRedo
      // matters only in that case.
      if (IsConstructed)
      {
        SSnapshot delta = new SSnapshot(deltaString);
        ApplyDelta(delta);
        mySavedSnapshot = new SSnapshot (this);
      }
      else
      {
        PostDelta(deltaString, isRedo);
      }                  
    }
    
    private void PostDelta (string deltaString, bool isRedo)
    {
      // Redo deltas are queued in order. An undo arriving while unconstructed is not queued and
      // instead drops the latest queued redo; for example, a queue of [A, B] followed by an undo
      // leaves [A].
      if (isRedo)
      {
        myQueuedRedoActions.Add (deltaString);
      }
      else
      {
        if (myQueuedRedoActions.Count > 0)
        {
          myQueuedRedoActions.RemoveAt(myQueuedRedoActions.Count - 1);
        }
      }      
    }
    
    private void ApplyPostedDeltas()
    {
      // Replays the queued deltas in order and refreshes the saved snapshot after each one, so it
      // keeps matching the grid.
      for (int i=0; i < myQueuedRedoActions.Count ; i++)
      {
        string deltaString = (string) myQueuedRedoActions[i];
        SSnapshot delta = new SSnapshot(deltaString);
        ApplyDelta(delta);
        mySavedSnapshot = new SSnapshot (this);
      }
      ClearPostedDeltas();
    }
    
    private void ClearPostedDeltas()
    {
      myQueuedRedoActions.Clear();
    }
    
    public string GetReversedDelta (string deltaString)
    {      
      SSnapshot s = new SSnapshot(deltaString);
      // For each part the delta carries, the result holds the saved snapshot's value when it
      // differs from the delta's; for example, a delta holding old theme T1 while the saved theme
      // is T2 gives a reversed delta holding T2.
      SSnapshot reversedDelta = mySavedSnapshot.ReverseDiff(s);
      return reversedDelta.Content;
    }    
    
    internal SSnapshot GetSnapshot()
    {
      return new SSnapshot(this);
    }
    
    internal void ApplySnapshot (SSnapshot s)
    {
      s.ApplyTo(this);
    }
    
    private void InitializeUndo()
    {
      mySavedSnapshot = new SSnapshot(this);
    }
    
    private void SubmitUndo (string actionName)
    {
      // Records only when no suspension is active, and suspends undo during the action so that any
      // SubmitUndo reached inside it is ignored.
      if (myUndoSuspendCount == 0)
      {
        SuspendUndo();
        GenericUndoAction.Execute(this, actionName);
        ResumeUndo();
      }
    }        
    
    internal void SuspendUndo()
    {
      // A nesting counter; every SuspendUndo needs a matching ResumeUndo, or SubmitUndo stays
      // silent.
      myUndoSuspendCount ++;
    }
    
    internal void ResumeUndo()
    {
      myUndoSuspendCount --;
    }    
    
    //-----auto fit-----
    public void BestFitColumns()
    {
      QuickAutoSizeAllColumns();
    }        

    private void QuickAutoSizeAllRows()
    {
      bool someRows = myGrid.Rows.Count > 0;
      if (someRows)
      {
        myGrid.SuspendGridStructure();

        //first row is measured      
        myGrid.AutoSizeRow(0);
        // Only row 0 is measured and its height is copied to the ordinary rows, while the sum row
        // at the end is measured separately. For example, with five rows including a sum row, rows
        // 0 and 4 are measured and rows 1 to 3 copy row 0's height.
        int row0height = myGrid.Rows[0].Height;

        if (mySumInstrument != null)
        {
          myGrid.AutoSizeRow(myGrid.Rows.Count - 1);
        }

        //rest of the rows are copied to be the same
        for (int i = 1, i_end = myGrid.Rows.Count - ((mySumInstrument != null)?1:0); i < i_end; i ++)
        {                        
          myGrid.Rows[i].Height = row0height;
        }
        
        myGrid.ResumeGridStructure();
      }      
    }
    
    private void QuickAutoSizeAllColumns()
    {
      // Returns without any work while the grid structure is suspended, so callers run it after
      // resuming.
      if (myGrid.IsGridStructureSuspended)
      {
        return;
      }

      StopWatch aasac = new StopWatch ("AutoSizeAllColumns");
      int[] columnWidths = quickCalcColumnWidths();
      myGrid.Columns.Widths = columnWidths;
      aasac.SendToDebug(true);      
    }

		private int[] quickCalcColumnWidths()
		{
			// Each column's width is the largest of three values: its longest content string
			// measured through row 0's object, the sum row's cell width, and the header width.
			int colCount = myGrid.Columns.Count;
			int rowCount = myGrid.Rows.Count;

			// just return empty widths if no rows
			if (rowCount == 0)
			{
				// With no rows at all, every column gets width 0.
				int[] emptyWidths = new int[colCount];
				for (int i=0; i<colCount; i++)
				{
					emptyWidths[i] = 0;
				}
				return emptyWidths;
			}
			
		  using (UniGraphics g = new UniGraphics(myGrid))
		  {
			  bool haveSumInstrument = mySumInstrument != null;
			  if (haveSumInstrument)
			  {
				  // The sum row, which sits last, is left out of the content scan.
				  rowCount--;
			  }

        //pass 1: find longest contentAsString for each column across all rows
        string[] longestContentStrings = new string[colCount];
        object[] extColIds = new object[colCount];
        for (int j=0; j<colCount; j++) extColIds[j] = myGrid.Columns[j].ExtId;
			
        for (int i=0; i<rowCount; i++)
        {
				  IFlashQuotesInstrument instrGroup = getRowObject(i);
				  if (instrGroup == mySumInstrument)
				  {
					  // The scan also stops at the sum row if it is met earlier.
					  break;
				  }

          for (int j=0; j<colCount; j++)
          {
            string content = instrGroup.GetCellContentAsString(extColIds[j]);
					
            // The longest content is chosen by character count, not pixels; for example, "10.25"
            // beats "9.5".
            if (longestContentStrings[j] == null)
            {
              longestContentStrings[j] = content;
            }
            else if (longestContentStrings[j].Length < content.Length)
            {
              longestContentStrings[j] = content;
            }            
          }
        }
      
				//pass 2: measure all resulting longest content strings
        int[] contentWidths = new int[colCount];

				// Reached when the only row is the sum row; content widths stay 0.
				if (rowCount == 0)  // no rows at all (besides sum row)
				{
					for (int j=0; j<colCount; j++)
					{
						contentWidths[j] = 0;
					}
					
				}
				else
				{          
				  SCellDrawInfo cdInfo;				
				  cdInfo.extRowId = myGrid.Rows[0].ExtId;
				  cdInfo.rowIndex = 0;
				  cdInfo.grid = myGrid;
				  cdInfo.isSelected = false;
				  cdInfo.drawRect = Rectangle.Empty;
				  cdInfo.clipRect = Rectangle.Empty;
				  cdInfo.g = g;

				  // All the longest strings are measured with row 0's object and formatting; if
				  // row 0 has no object, the content widths stay 0.
				  IFlashQuotesInstrument instrObj = getRowObject(0);

				  if (instrObj != null)
				  {
				    for (int i=0; i<colCount; i++)
				    {
				      cdInfo.extColId = extColIds[i];
				      cdInfo.colIndex = i;
            
              contentWidths[i] = instrObj.MeasureCellWithExternalData(cdInfo, longestContentStrings[i]).Width;
				    }
				  }
				}
				
				//pass 3: get width that includes the sum row
        if (haveSumInstrument)
        {          
          SCellDrawInfo cd2Info;
          cd2Info.rowIndex = myGrid.Rows.Count - 1;				
          cd2Info.extRowId = myGrid.Rows[cd2Info.rowIndex].ExtId;
          cd2Info.grid = myGrid;
          cd2Info.isSelected = false;
          cd2Info.drawRect = Rectangle.Empty;
          cd2Info.clipRect = Rectangle.Empty;
          cd2Info.g = g;

          for (int i=0; i<colCount; i++)
          {
            cd2Info.extColId = extColIds[i];
            cd2Info.colIndex = i;
            // Sum row cells are measured directly and widen a column only when wider than its
            // content.
            int sumWidth = mySumInstrument.MeasureCell(cd2Info).Width;
            if (sumWidth > contentWidths[i])
            {
              contentWidths[i] = sumWidth;
            }
          }
        }
        
        //pass 4: use greater of header text size vs. longestRowText
        int[] headerWidths = myGrid.MeasureColumnHeaderWidths();
        int[] colWidths = new int[colCount];        
        for (int i=0; i<colCount; i++)
        {
          // For example, a content width of 80 and a header width of 95 give a column width of 95.
          colWidths[i] = Math.Max (contentWidths[i], headerWidths[i]);
        }
        return colWidths;
      }
		}

    //-----IPrintable------    
    private bool myInPrintPage = false;
    
    /// <summary>
    /// True only while PrintPage is running the grid's page printing.
    /// </summary>
    public bool InPrintPage
    {
      get
      {
        return myInPrintPage;
      }
    }

    public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
    {
      // The print flags are not consulted; any non-empty grid row counts as data.
      return myGrid.HasNonEmptyRow;
    }

    public void CreateSnapshot(WSPrintFlags wsPrintFlags)
    {
      // Each row object is asked to create its snapshot before printing; rows without an object
      // are skipped.
      for (int i=0; i<myGrid.Rows.Count; i++)
      {
        IFlashQuotesInstrument instrGroup = myGrid.Rows[i].ExtId as IFlashQuotesInstrument;
        if (instrGroup != null)
        {
          instrGroup.CreateSnapshot();
        }
      }
    }

    public void DropSnapshot()
    {
      // Releases the per-row snapshots made by CreateSnapshot.
      for (int i=0; i<myGrid.Rows.Count; i++)
      {
        IFlashQuotesInstrument instrGroup = myGrid.Rows[i].ExtId as IFlashQuotesInstrument;
        if (instrGroup != null)
        {
          instrGroup.DropSnapshot();
        }
      }
    }
    
    public void BeginPrint(WSPrintEventArgs e)
    {      
      myGrid.BeginPrint(e);
    }

    public void PrintPage(WSPrintPageEventArgs e)
    {
      myInPrintPage = true;
      myGrid.PrintPage(e);
      myInPrintPage = false;
    }

    public void EndPrint(WSPrintEventArgs e)
    {
      myGrid.EndPrint(e);      
    }    

		//-----members-----
		private GridControl myGrid;
		private InstrumentSource myInstrumentSource;
		private InstrumentSet myInstrumentSet;
		/// <summary>
		/// The sum row's object, or null when there is no sum row; SetSumRow, RemoveSumRow and
		/// relinkSumInstrument keep it in step with the grid.
		/// </summary>
		private FlashQuotesSumInstrument mySumInstrument;
    /// <summary>
    /// Redo delta strings that arrived while unconstructed, replayed by ApplyPostedDeltas.
    /// </summary>
    private ArrayList myQueuedRedoActions = new ArrayList();
	  /// <summary>
	  /// While true, SetSumRow does nothing; Construct and Reinit set it during their rebuilds.
	  /// </summary>
	  private bool myBlockSumInstrumentUpdates = false;

    //-----nested classes-----
    [Serializable]
    internal class SSnapshot
    {
      public SSnapshot (FlashQuotesDataSource source)
      {
        // Captures the source's current state.
        GetFrom(source);
      }

      public SSnapshot (string str)
      {
        // Rebuilds a snapshot from a Content string.
        LoadFromString(str);
      }
      
      public void GetFrom (FlashQuotesDataSource source)
      {
        XmlStringSerializer serializer;

        // Each part is written to its own XML string with a fresh serializer, so the parts can be
        // compared and replaced independently.
        serializer = new XmlStringSerializer();
        source.serializeOptions(serializer.Formatter, serializer.Stream);
        Options = serializer.Content;
        
        serializer = new XmlStringSerializer();
        source.serializeTheme(serializer.Formatter, serializer.Stream);
        Theme = serializer.Content;
        
        serializer = new XmlStringSerializer();
        source.serializeColumns(serializer.Formatter, serializer.Stream);
        Columns = serializer.Content;
        
        serializer = new XmlStringSerializer();
				source.quickSerializeRows(serializer.Formatter, serializer.Stream);
        Rows = serializer.Content;
        
        serializer = new XmlStringSerializer();
        source.serializeGridOptions(serializer.Formatter, serializer.Stream);
        GridOptions = serializer.Content;
      }
      
      public void ApplyTo (FlashQuotesDataSource source)
      {        
        // Only non-null parts are applied, so a delta from Diff changes just the parts that
        // differed; all of it runs under the source's undo and grid suspension.
        source.SuspendUndo();
        source.SuspendGridStructure();
        
        XmlStringDeserializer deserializer;

        if (Options != null) 
        { 
          deserializer = new XmlStringDeserializer(Options);
          source.deserializeOptions(deserializer.Formatter, deserializer.Stream);
        }
        if (Theme != null)
        {
          deserializer = new XmlStringDeserializer(Theme);
          source.deserializeTheme(deserializer.Formatter, deserializer.Stream);
        }
        if (Rows != null)
        {
          deserializer = new XmlStringDeserializer(Rows);
          source.quickDeserializeRows(deserializer.Formatter, deserializer.Stream);
        }
        if (Columns != null)
        {
          deserializer = new XmlStringDeserializer(Columns);
          source.deserializeColumns(deserializer.Formatter, deserializer.Stream);
        }
				
        if (GridOptions != null)
        {
				  deserializer = new XmlStringDeserializer (GridOptions);
				  source.deserializeGridOptions(deserializer.Formatter, deserializer.Stream);
        }

				// Rebuilds the sum row for the applied columns; this does nothing while the source
				// is blocking sum updates.
				source.SetSumRow();

        Form f = source.ParentForm;
        source.ResumeGridStructure();
        source.ResumeUndo();
      }

      public string DataSet, Options, Theme, Columns, Rows, GridOptions;

      public SSnapshot()
      {        
      }

      private string Diff (string s1, string s2)
      {
        // Returns s2 when the strings differ and null when they are the same.
        bool same = s1 == s2;        
        return same? null : s2;
      }
      
      public SSnapshot Diff (SSnapshot other)
      {
        SSnapshot diff = new SSnapshot();        
        diff.DataSet = Diff(DataSet, other.DataSet);
        diff.Options = Diff(Options, other.Options);
        diff.Theme = Diff(Theme, other.Theme);
        diff.Columns = Diff(Columns, other.Columns);
        diff.Rows = Diff(Rows, other.Rows);
        diff.GridOptions = Diff(GridOptions, other.GridOptions);
        return diff;
      }

      private string ReverseDiff (string s, string diff)
      {
        // Returns null when the delta does not carry this part or already equals it; otherwise it
        // returns s.
        bool same = diff == null;
        if (same) return null;

        same = s == diff;
        if (same) return null;

        return s;
      }
      
      public SSnapshot ReverseDiff (SSnapshot diff)
      {
        SSnapshot revDiff = new SSnapshot();        
        revDiff.DataSet = ReverseDiff(DataSet, diff.DataSet);
        revDiff.Options = ReverseDiff(Options, diff.Options);
        revDiff.Theme = ReverseDiff(Theme, diff.Theme);
        revDiff.Columns = ReverseDiff(Columns, diff.Columns);
        revDiff.Rows = ReverseDiff(Rows, diff.Rows);
        revDiff.GridOptions = ReverseDiff(GridOptions, diff.GridOptions);
        return revDiff;
      }

      private void SerializeNullableString (IFormatter formatter, Stream stream, string str)
      {
        // Writes a null flag first and the string only when it is not null.
        bool isNull = str == null;
        formatter.Serialize(stream, isNull);
        if (!isNull)
        {
          formatter.Serialize(stream, str);
        }
      }
      
      private string DeserializeNullableString (IFormatter formatter, Stream stream)
      {
        bool isNull = (bool)formatter.Deserialize(stream);
        if (isNull)
        {
          return null;
        }
        else
        {
          return (string) formatter.Deserialize(stream);
        }
      }               

      private void Save (IFormatter formatter, Stream stream)
      {
        // The six parts are written in a fixed order that Load reads back in the same order.
        SerializeNullableString(formatter, stream, DataSet);
        SerializeNullableString(formatter, stream, Options);
        SerializeNullableString(formatter, stream, Theme);
        SerializeNullableString(formatter, stream, Columns);
        SerializeNullableString(formatter, stream, Rows);
        SerializeNullableString(formatter, stream, GridOptions);
      }

      private void Load (IFormatter formatter, Stream stream)
      {
        DataSet = DeserializeNullableString(formatter, stream);
        Options = DeserializeNullableString(formatter, stream);
        Theme = DeserializeNullableString(formatter, stream);
        Columns = DeserializeNullableString(formatter, stream);
        Rows = DeserializeNullableString(formatter, stream);
        GridOptions = DeserializeNullableString(formatter, stream);
      }

      private string SaveToString()
      {
        XmlStringSerializer xser = new XmlStringSerializer();
        Save(xser.Formatter, xser.Stream);
        return xser.Content;
      }

      private void LoadFromString (string str)
      {
        XmlStringDeserializer xdes = new XmlStringDeserializer (str);
        Load (xdes.Formatter, xdes.Stream);
      }      

      public string Content
      {
        get
        {
          // The getter and setter round-trip all six parts through an XML string.
          return SaveToString();
        }
        set
        {
          LoadFromString(value);
        }
      }
      
      public bool IsEqual(SSnapshot other)
      {
        return 
          DataSet   == other.DataSet && 
          Options   == other.Options && 
          Theme     == other.Theme && 
          Columns   == other.Columns && 
          Rows      == other.Rows && 
          GridOptions == other.GridOptions;
      }
      
      public bool IsNull()
      {
        // True when all six parts are null, as for a Diff between identical snapshots.
        return
          DataSet   == null && 
          Options   == null && 
          Theme     == null && 
          Columns   == null && 
          Rows      == null && 
          GridOptions == null;
      }
    }
		
		/// <summary>
		/// SubmitUndo records steps only while this counter is zero.
		/// </summary>
		private int myUndoSuspendCount = 0;
    /// <summary>
    /// The state that deltas are computed against; InitializeUndo sets it, and it is refreshed
    /// after each applied or saved delta.
    /// </summary>
    private SSnapshot mySavedSnapshot = null;
  }  
}
