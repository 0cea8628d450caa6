/*
 * Hosts an interactive chart as a Windows Forms control made of five child controls: X and Y axes,
 * a plot area and two axis titles, which all share one ChartSettings object and one measures
 * object. Series data comes in through the series manager. Each data change re-fits any AutoFit
 * axis ranges from the series minima and maxima and then invalidates the affected children, while
 * any settings change starts a layout pass that measures the titles, lays out the axes and plot,
 * measures the chart and then notifies layout listeners. After construction one tool is always
 * active, falling back to a selection tool, and the context menu switches between tracking tools
 * and header layouts, reporting header changes through the undo callback. The chart saves and
 * restores its settings and chart-tool visual objects as a fixed sequence of formatter writes, and
 * it can draw itself onto a printed page using separate print measures.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Reflection;
using System.Runtime.Serialization;
using System.IO;
using System.Windows.Forms;
using DalleZo.Avalanche.Printing;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Passes itself as the context to its child controls, series manager, measures and tools, so
	/// they reach shared settings, measures and invalidation through it.
	/// </summary>
	public class Chart : Control, IChartContext, IChartContextMenuSource, IOSSerializableContext
	{
    /// <summary>
    /// Indexed by the integer value of EChartHeadersLayout in SetHeadersLayout, so the order of
    /// these names must follow that enum's values.
    /// </summary>
    public static string[] HeaderLayoutUndoActionNames = new string []
        { "Change Headers Layout to Top-Left",
          "Change Headers Layout to Top-Right",
          "Change Headers Layout to Bottom-Left",
          "Change Headers Layout to Bottom-Right",
          "Hide Headers" };

		/// <summary>
		/// submitUndo may be null, in which case SubmitUndo does nothing.
		/// </summary>
		public Chart ( VoidFunctionString submitUndo )
		{
			// User painting done entirely in WM_PAINT with double buffering avoids flicker, and
			// ResizeRedraw repaints the whole control on every resize.
			SetStyle( ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			mySelectionManager = new SelectionManager();
			mySelectionManager.SelectionChanged += new SelectionChanged( OnSelectionChanged );

			myVisualObjectManager = new VisualObjectManager( this );

			mySeriesManager = new ChartSeriesManager( this );
			// Every series data change goes through OnDataChanged, which re-fits AutoFit axes
			// before repainting.
			mySeriesManager.OnDataChangedEvent += new VoidFunction( OnDataChanged );
			myMeasures = new ScreenMeasures( this );

			// Add the plot first if a control contain both plot and axis then executing order of the
			// mouse event handlers are the order of the controls in collection
			Controls.Add( myXAxis = new ChartXAxis( this ) );
			Controls.Add( myYAxis = new ChartYAxis( this ) );
			Controls.Add( myPlotArea = new ChartPlotArea( this ) );
			// NOTE potential framework WM_PAINT order issue x and y titles should
			// be added to the end otherwise order changes when chart is serialized and deserialized
			// ANY changes here should affect ChartSettings ctor
			Controls.Add( myXTitle = new ChartXTitle( this ) );
			Controls.Add( myYTitle = new ChartYTitle( this ) );
			// Attributes of axes are shared globally
			mySettings = new ChartSettings( myXAxis.AxisSettings, myYAxis.AxisSettings, myPlotArea.GridSettings );
			// default chart properties lays just behind the x axis & y axis properties
			ourDefaultChartProperties.SetToChartSettings( mySettings );
			// Subscribed after the defaults are applied, so applying them does not start a layout;
			// from here on, every settings change runs DoLayout.
			mySettings.OnPropertyChangedEvent += new VoidFunction( DoLayout );
			// Switching this axis to AutoFit re-fits it at once from the current series.
			myXAxis.AxisSettings.OnValueScaleTypeChangedEvent += new OnValueScaleTypeChangedHandler( OnValueScaleTypeChanged );
			// Starting upper bound for the axis; if the axis is in AutoFit mode, it is replaced
			// from the series on the next data change.
			myXAxis.AxisSettings.MaxValue = 100;
			myXTitle.Text = ""; // title is needed for correct printing
			// bring the label to foreground so that labels are seen while zooming
			myXTitle.BringToFront();
			myYAxis.AxisSettings.OnValueScaleTypeChangedEvent += new OnValueScaleTypeChangedHandler( OnValueScaleTypeChanged );
			myYAxis.AxisSettings.MaxValue = 100;
			myYTitle.Text = ""; // title is needed for correct printing
			// bring the label to foreground so that labels are seen while zooming
			myYTitle.BringToFront();
			mySubmitUndo = submitUndo;
			// Set last because the ActiveTool setter calls InvalidateContext, which needs the plot
			// and both axes to exist.
			ActiveTool = new SelectionTool( this, new VoidFunction( CancelActiveTool ) );
		}

		/// <summary>
		/// Runs layout in a fixed order: titles are measured first, axes and plot are laid out
		/// next, and MeasureChart then recomputes ticks and sizes. Only after that are the titles
		/// laid out, so they are placed against the final measures, and layout listeners are told
		/// last.
		/// </summary>
		protected override void OnLayout( LayoutEventArgs levent )
		{
			base.OnLayout( levent ); // this force WM_PAINT to implement fast chart redraw & layout

			// Measure x, y title writable text correctly.
			// NOTE Chart title can be moved & resized hence we can't rely on OnSizeChanged()
			// because it is called before parent size changed.
			// For printing there is separate chart title layout logic in PrintMeasures
			// MeasureLabel/MeasuredMapping doesn't work before control shown yet - OK while OnLayout is called twice
			using ( Graphics g = CreateGraphics() )
			{
				// Null checks let this run while the constructor is still assigning child fields,
				// since adding child controls can lay out the parent before all fields are set.
				if( myXTitle != null )
					myXTitle.MeasureLabel( g );
				if( myYTitle != null )
					myYTitle.MeasureLabel( g );
			}

			if ( myXAxis != null )
				myXAxis.DoLayout();
			if ( myYAxis != null )
				myYAxis.DoLayout();
			if ( myPlotArea != null )
				myPlotArea.DoLayout();

			MeasureChart();

			if( myXTitle != null )
				myXTitle.DoLayout();
			if( myYTitle != null )
				myYTitle.DoLayout();

			// any axis change needs to repositioning
			if ( myOnLayoutChanged != null )
				myOnLayoutChanged();
		}

		/// <summary>
		/// Forwards the action name to the undo callback given to the constructor.
		/// </summary>
		public void SubmitUndo ( string actionName )
		{
			if ( mySubmitUndo != null )
				mySubmitUndo( actionName );
		}

		/// <summary>
		/// Only a switch to AutoFit acts here: the ranges are re-fitted, the cached value scales
		/// dropped and plot and axes repainted. Switching to any other scale type does nothing.
		/// </summary>
		public void OnValueScaleTypeChanged( ChartValueScaleSettings valueScale )
		{
			if ( valueScale.ValueScaleType == EChartValueScaleType.AutoFit )
			{
				AutoFitAllDataSources();
				myMeasures.InvalidateValueScales();
				InvalidateContext();
			}
		}

		/// <summary>
		/// Re-fits AutoFit axes after a series change. The series and axis invalidation runs only
		/// when an axis bound actually moved, while the plot is repainted in either case and
		/// external data listeners are told last.
		/// </summary>
		public void OnDataChanged()
		{
			// Snapshot of both axes' bounds taken before fitting, used to tell whether fitting
			// changed them.
			PointData prevMinPoint = new PointData( myXAxis.AxisSettings.MinValue, myYAxis.AxisSettings.MinValue );
			PointData prevMaxPoint = new PointData( myXAxis.AxisSettings.MaxValue, myYAxis.AxisSettings.MaxValue );

			AutoFitAllDataSources();

			if ( !prevMinPoint.Equals( myXAxis.AxisSettings.MinValue, myYAxis.AxisSettings.MinValue ) ||
					 !prevMaxPoint.Equals( myXAxis.AxisSettings.MaxValue, myYAxis.AxisSettings.MaxValue ) )
			{
				// Series measures depend on the X value scale range, so they are reset whenever a
				// bound changed.
				InvalidateSeries();
				myMeasures.InvalidateValueScales();
				myXAxis.Invalidate();
				myYAxis.Invalidate();
			}
			myPlotArea.Invalidate();

			if ( myOnDataChanged != null )
				myOnDataChanged();
		}

		/// <summary>
		/// Rebuilds the range of each AutoFit axis as the union of all series ranges and leaves
		/// fixed axes untouched. For example, series with X ranges [0, 10] and [-5, 4] give X
		/// bounds -5 and 10.
		/// </summary>
		private void AutoFitAllDataSources()
		{
			// With neither axis in AutoFit mode, the fixed ranges keep their values and no update
			// is started.
			if ( myXAxis.AxisSettings.ValueScaleType != EChartValueScaleType.AutoFit &&
					 myYAxis.AxisSettings.ValueScaleType != EChartValueScaleType.AutoFit )
				return;

			// The changes below are bracketed by BeginUpdate and EndUpdate, with EndUpdate in the
			// finally block so it runs even if reading a series throws.
			mySettings.BeginUpdate();
			// reset the auto fitted ranges so that they are collected from the series again
			if ( myXAxis.AxisSettings.ValueScaleType == EChartValueScaleType.AutoFit )
				myXAxis.AxisSettings.MinValue = myXAxis.AxisSettings.MaxValue = double.NaN;
			if ( myYAxis.AxisSettings.ValueScaleType == EChartValueScaleType.AutoFit )
				myYAxis.AxisSettings.MinValue = myYAxis.AxisSettings.MaxValue = double.NaN;

			try
			{
				foreach ( IChartSeriesHeader header in mySeriesManager.GetSeriesHeaders() )
				{
					IChartSeries series = header.ChartSeries;
					// A series whose X minimum is NaN is skipped for both axes, not just for X.
					if ( double.IsNaN( series.MinValue.x ) )
						continue;

					// X bounds start from the first usable series: a NaN axis bound takes the
					// series value, and otherwise the wider of the two is kept.
					if ( myXAxis.AxisSettings.ValueScaleType == EChartValueScaleType.AutoFit )
					{
						double xMin = myXAxis.AxisSettings.MinValue;
						myXAxis.AxisSettings.MinValue = double.IsNaN( xMin ) ? series.MinValue.x : Math.Min( xMin, series.MinValue.x );
						double xMax = myXAxis.AxisSettings.MaxValue;
						myXAxis.AxisSettings.MaxValue = double.IsNaN( xMax ) ? series.MaxValue.x : Math.Max( xMax, series.MaxValue.x );
					}

					if ( myYAxis.AxisSettings.ValueScaleType == EChartValueScaleType.AutoFit )
					{
						// undefined values on either side are replaced by the other side
						double axisMin = myYAxis.AxisSettings.MinValue;
						double seriesMin = series.MinValue.y;
						// Example: axis min NaN with series min 3 gives 3; axis min 2 with series
						// min NaN gives 2; both NaN leaves NaN. A series with no Y values
						// therefore never clears a bound already collected.
						myYAxis.AxisSettings.MinValue = Math.Min( double.IsNaN( axisMin ) ? seriesMin : axisMin,
																											double.IsNaN( seriesMin ) ? axisMin : seriesMin );
						double axisMax = myYAxis.AxisSettings.MaxValue;
						double seriesMax = series.MaxValue.y;
						myYAxis.AxisSettings.MaxValue = Math.Max( double.IsNaN( axisMax ) ? seriesMax : axisMax,
																											double.IsNaN( seriesMax ) ? axisMax : seriesMax );
					}
				}
			}
			finally
			{
				mySettings.EndUpdate();
			}
		}

		#region IChartWinData members

		/// <summary>
		/// Custom event over a backing delegate field, raised by OnDataChanged after the chart has
		/// re-fitted and invalidated itself.
		/// </summary>
		public event VoidFunction OnDataChangedEvent
		{
			add { myOnDataChanged = (VoidFunction) Delegate.Combine( myOnDataChanged, value ); }
			remove { myOnDataChanged = (VoidFunction) Delegate.Remove( myOnDataChanged, value ); }
		}

		/// <summary>
		/// Raised at the end of every OnLayout pass, after the titles are laid out.
		/// </summary>
		public event VoidFunction OnLayoutChangedEvent
		{
			add { myOnLayoutChanged = (VoidFunction) Delegate.Combine( myOnLayoutChanged, value ); }
			remove { myOnLayoutChanged = (VoidFunction) Delegate.Remove( myOnLayoutChanged, value ); }
		}

		public ChartXAxis XAxis
		{
			get { return myXAxis; }
		}

		public ChartYAxis YAxis
		{
			get { return myYAxis; }
		}

		public ChartPlotArea PlotArea
		{
			get { return myPlotArea; }
		}

		public ChartLabel XTitle
		{
			get { return myXTitle; }
		}

		public ChartLabel YTitle
		{
			get { return myYTitle; }
		}

		public IChartMeasures Measures
		{
			get { return myMeasures; }
		}

		public SelectionManager SelectionManager
		{
			get { return mySelectionManager; }
		}
	
		public VisualObjectManager VisualObjectManager
		{
			get { return myVisualObjectManager; }
		}
	
		/// <summary>
		/// The provider is stored on the series manager, not on the chart.
		/// </summary>
		public void SetPointDataProvider( IPointDataProvider dataProvider )
		{
			mySeriesManager.PointDataProvider = dataProvider;
		}

		public ChartSettings Settings
		{
			get { return mySettings; }
		}

		/// <summary>
		/// This property and SeriesHeadersManager return the same series manager object through two
		/// interfaces.
		/// </summary>
		public IChartSeriesContainer SeriesManager
		{
			get { return mySeriesManager; }
		}

		public IChartSeriesHeaderContainer SeriesHeadersManager
		{
			get { return mySeriesManager; }
		}
		#endregion

		#region IChartWinUI members

		/// <summary>
		/// Setting a tool deactivates the old one, activates the new one, raises the tool-changed
		/// event and repaints plot and axes.
		/// </summary>
		public IChartTool ActiveTool
		{
			get
			{
				return myActiveTool;
			}

			set
			{
				// Assigning the tool that is already active does nothing, so no activation or
				// change event is repeated.
				if ( myActiveTool == value )
					return;
				if ( myActiveTool != null )
					myActiveTool.Active = false;
				// Null is replaced by a new SelectionTool, so after any assignment a tool is
				// active.
				myActiveTool = value != null ? value : new SelectionTool( this, new VoidFunction( CancelActiveTool ) );
				myActiveTool.Active = true;
				if ( myOnActiveChartToolChanged != null )
					myOnActiveChartToolChanged();
				InvalidateContext();
			}
		}

		public event VoidFunction OnActiveChartToolChangedEvent
		{
			add { myOnActiveChartToolChanged = ( VoidFunction ) Delegate.Combine( myOnActiveChartToolChanged, value ); }
			remove { myOnActiveChartToolChanged = ( VoidFunction ) Delegate.Remove( myOnActiveChartToolChanged, value ); }
		}

		/// <summary>
		/// Given as the cancel callback to each tool created here; through the setter it falls back
		/// to the default selection tool.
		/// </summary>
		public void CancelActiveTool()
		{
			// set to default tool
			ActiveTool = null;
		}
		#endregion

		#region Context menu
		/// <summary>
		/// Builds the menu in this order: external top items, the sender's own items when it is a
		/// tool with a property dialog, the Tracking and Chart Headers submenus, a separator,
		/// Display Settings, and finally external bottom items.
		/// </summary>
		public System.Windows.Forms.ContextMenu GetContextMenuForObject( object sender )
		{
			ArrayList menuItems = new ArrayList();
			if ( myGetExternalMenuItems != null)
				menuItems.AddRange( myGetExternalMenuItems( sender, EMenuItemsPosition.Top ) );

			if ( sender is IChartToolWithPropertyDialog )
				menuItems.AddRange( ( ( IChartToolWithPropertyDialog ) sender ).GetContextMenuItems() );

			MenuItem trackingMenuItemNoTracking = new MenuItem( "No Tracking", new System.EventHandler( OnMenuNoTracking ) );
			// No Tracking is checked whenever the active tool is not a DataInfoTool; otherwise
			// only the item matching Settings.TrackingMode is checked.
			trackingMenuItemNoTracking.Checked = !( ActiveTool is DataInfoTool);

			MenuItem trackingMenuItemCross = new MenuItem( "Cross Tracking", new System.EventHandler( OnMenuCrossTracking ) );
			trackingMenuItemCross.Checked = ActiveTool is DataInfoTool && Settings.TrackingMode == EDataInfoMode.Cross;

			MenuItem trackingMenuItemVertical = new MenuItem( "Vertical Bar", new System.EventHandler( OnMenuVerticalBar ) );
			trackingMenuItemVertical.Checked = ActiveTool is DataInfoTool && Settings.TrackingMode == EDataInfoMode.Vertical;

			MenuItem trackingMenuItemCursor = new MenuItem( "Cursor Tracking", new System.EventHandler( OnMenuCursorTracking ) );
			trackingMenuItemCursor.Checked = ActiveTool is DataInfoTool && Settings.TrackingMode == EDataInfoMode.JustInfo;

			MenuItem trackingMenu = new MenuItem( "Tracking", new MenuItem[]{ trackingMenuItemNoTracking,
																																				trackingMenuItemCross,
																																				trackingMenuItemVertical,
																																				trackingMenuItemCursor } );

			DisplaySettingsMenuItem menuItemProperties = new DisplaySettingsMenuItem("Display Settings...", new System.EventHandler( OnMenuProperties ), EOSPropertiesPage.SimulationChart );

			MenuItem showHeadersTopLeft = new MenuItem( "Show in Top-Left Corner", new System.EventHandler( OnMenuShowHeadersTopLeft ) );
			// Each header item is checked when it matches the current Settings.ShowingHeaders
			// value.
			showHeadersTopLeft.Checked = Settings.ShowingHeaders == EChartHeadersLayout.TopLeft;
			MenuItem showHeadersTopRight = new MenuItem( "Show in Top-Right Corner", new System.EventHandler( OnMenuShowHeadersTopRight ) );
			showHeadersTopRight.Checked = Settings.ShowingHeaders == EChartHeadersLayout.TopRight;
			MenuItem showHeadersBottomLeft = new MenuItem( "Show in Bottom-Left Corner", new System.EventHandler( OnMenuShowHeadersBottomLeft ) );
			showHeadersBottomLeft.Checked = Settings.ShowingHeaders == EChartHeadersLayout.BottomLeft;
			MenuItem showHeadersBottomRight = new MenuItem( "Show in Bottom-Right Corner", new System.EventHandler( OnMenuShowHeadersBottomRight ) );
			showHeadersBottomRight.Checked = Settings.ShowingHeaders == EChartHeadersLayout.BottomRight;
			MenuItem hideHeaders = new MenuItem( "Hide", new System.EventHandler( OnMenuHideHeaders ) );
			hideHeaders.Checked = Settings.ShowingHeaders == EChartHeadersLayout.Hide;

			MenuItem chartHeaders = new MenuItem( "Chart Headers",
				                                    new MenuItem[ ]{ showHeadersTopLeft,
																														 showHeadersTopRight,
																														 showHeadersBottomLeft,
																														 showHeadersBottomRight,
																														 hideHeaders } );

			// A MenuItem whose text is "-" is shown by Windows Forms as a separator.
			menuItems.AddRange( new MenuItem[]{ trackingMenu, chartHeaders, new MenuItem( "-" ), menuItemProperties } );

			if ( myGetExternalMenuItems != null)
				menuItems.AddRange( myGetExternalMenuItems( sender, EMenuItemsPosition.Bottom ) );

			// ContextMenu takes an array, so the accumulated list is copied into one.
			MenuItem[] items = new MenuItem[menuItems.Count];
			menuItems.CopyTo( items );
			return new ContextMenu( items );
		}

		/// <summary>
		/// Write-only hook. When set, it is called twice per menu build: once for the items placed
		/// at the top and once for those at the bottom.
		/// </summary>
		public GetMenuItemsFunction GetExternalMenuItems
		{
			set { myGetExternalMenuItems = value; }
		}

		#endregion

		#region Custom serialization methods
		/// <summary>
		/// Writes three objects in sequence: chart properties, a chart-tool record and the visual
		/// objects. Deserialize reads them back in the same order because the formatter consumes
		/// the stream sequentially, so both methods must change together.
		/// </summary>
		public virtual void Serialize( IFormatter formatter, Stream stream )
		{
		SerializeChartProperties( formatter, stream);
		SerializeChartTool( formatter, stream );
		SerializeVisualObjects( formatter, stream ); 
		}

		public virtual void Deserialize( IFormatter formatter, Stream stream )
		{
		DeserializeChartProperties( formatter, stream );
		DeserializeChartTool( formatter, stream );
		DeserializeVisualObjects( formatter, stream );
		}

		/// <summary>
		/// Snapshots the current settings into a ChartProperties object and writes that snapshot,
		/// not the settings object itself.
		/// </summary>
		protected void SerializeChartProperties( IFormatter formatter, Stream stream )
		{
			using ( ChartProperties chartProperties = new ChartProperties() )
			{
				chartProperties.GetFromChartSettings( Settings );
				// specific serialization of the chart
				formatter.Serialize( stream, chartProperties );
			}
		}

		/// <summary>
		/// Expects the next object in the stream to be a ChartProperties; the cast throws if it is
		/// anything else.
		/// </summary>
		protected void DeserializeChartProperties( IFormatter formatter, Stream stream )
		{
			using ( ChartProperties chartProperties = (ChartProperties) formatter.Deserialize( stream ) )
				chartProperties.SetToChartSettings( Settings );
		}

		protected void SerializeVisualObjects( IFormatter formatter, Stream stream )
		{
			NamedValues visualObjects = new NamedValues( "VisualObjects" );
			// Only IChartTool objects get a "VisualObject{i}" entry, and the count is the number
			// of entries written.
			int i = 0;
			foreach ( IVisualObject visualObject in myVisualObjectManager.GetVisualObjects( true ) )
			{
				if ( visualObject is IChartTool )
					visualObjects[string.Format( "VisualObject{0}", i++ )] = ChartToolFactory.ChartToolToString( ( IChartTool ) visualObject );
			}
			// Example: objects [tool A, non-tool, tool B] are written as VisualObject0 = A and
			// VisualObject1 = B with count 2, so the keys stay contiguous for the reading loop.
			visualObjects["VisualObjectsCount"] = i;
			formatter.Serialize( stream, visualObjects );
		}

		protected void DeserializeVisualObjects( IFormatter formatter, Stream stream )
		{
			NamedValues visualObjects = ( NamedValues ) formatter.Deserialize( stream );
			// The count is read with 0 as the fallback argument, and then keys VisualObject0 up to
			// count minus one are read.
			int objectCount = visualObjects.SafeGetInt32( "VisualObjectsCount", 0 );
			// Existing objects are removed first, so loading replaces the current objects instead
			// of adding to them.
			myVisualObjectManager.RemoveAllObjects( true );
			for ( int i = 0; i < objectCount; i++ )
			{
				string toolString = visualObjects.GetString( string.Format( "VisualObject{0}", i ) );
				// Each stored string is turned back into a tool bound to this chart, with
				// CancelActiveTool as its cancel callback.
				myVisualObjectManager.AddVisualObject( (IVisualObject)ChartToolFactory.CreateChartTool( toolString, this, new VoidFunction( CancelActiveTool ), false ) );
			}
		}

		protected void SerializeChartTool( IFormatter formatter, Stream stream )
		{
			// Written with no entries.
			NamedValues chartTool = new NamedValues( "ChartTool" );
			formatter.Serialize( stream, chartTool );
		}

		protected void DeserializeChartTool( IFormatter formatter, Stream stream )
		{
			// Read only to move the stream past this record, so that the visual objects that
			// follow are read from the right position.
			NamedValues chartTool = (NamedValues) formatter.Deserialize( stream );
		}
		#endregion

		#region Default properties methods
		/// <summary>
		/// Writes the static defaults shared by all charts, not this chart's own settings.
		/// </summary>
		public virtual void SaveDefaultProperties( IFormatter formatter, Stream stream )
		{
			formatter.Serialize( stream, ourDefaultChartProperties );
		}

		/// <summary>
		/// Replaces the static defaults used by charts constructed afterwards; the settings of
		/// charts that already exist are not changed here.
		/// </summary>
		public virtual void LoadDefaultProperties( IFormatter formatter, Stream stream )
		{
			ourDefaultChartProperties = ( ChartProperties )formatter.Deserialize( stream );
		}
		#endregion

		#region Tracking mode menu event handling
		private void OnMenuNoTracking( object sender, System.EventArgs e )
		{
			ActiveTool = null;
		}

		private void OnMenuCrossTracking( object sender, System.EventArgs e )
		{
			ActivateDataInfoTool( EDataInfoMode.Cross );
		}
		
		private void OnMenuVerticalBar( object sender, System.EventArgs e )
		{
			ActivateDataInfoTool( EDataInfoMode.Vertical );
		}

		private void OnMenuCursorTracking( object sender, System.EventArgs e )
		{
			ActivateDataInfoTool( EDataInfoMode.JustInfo );
		}

		/// <summary>
		/// Stores the mode in Settings, so the context menu checks the matching item, and activates
		/// a new DataInfoTool in that mode in place of the current tool.
		/// </summary>
		private void ActivateDataInfoTool( EDataInfoMode infoMode )
		{
			Settings.TrackingMode = infoMode;
			ActiveTool = new DataInfoTool( this, infoMode, new VoidFunction( CancelActiveTool ), EDataInfoValueEvaluation.DefinedValues ) ;
		}
		#endregion

		#region Chart header context menu handling
		/// <summary>
		/// Changes the layout first and then submits the undo entry named after it.
		/// </summary>
		private void SetHeadersLayout( EChartHeadersLayout headersLayout)
		{
			Settings.ShowingHeaders = headersLayout;
			SubmitUndo( HeaderLayoutUndoActionNames[(int)headersLayout] );
		}

		private void OnMenuShowHeadersTopLeft( object sender, System.EventArgs e )
		{
			SetHeadersLayout( EChartHeadersLayout.TopLeft );
		}

		private void OnMenuShowHeadersTopRight( object sender, System.EventArgs e )
		{
			SetHeadersLayout( EChartHeadersLayout.TopRight );
		}

		private void OnMenuShowHeadersBottomLeft( object sender, System.EventArgs e )
		{
			SetHeadersLayout( EChartHeadersLayout.BottomLeft );
		}

		private void OnMenuShowHeadersBottomRight( object sender, System.EventArgs e )
		{
			SetHeadersLayout( EChartHeadersLayout.BottomRight );
		}

		private void OnMenuHideHeaders( object sender, System.EventArgs e )
		{
			SetHeadersLayout( EChartHeadersLayout.Hide );
		}
		#endregion

		#region Load-Save properties methods
		protected virtual void OnMenuProperties( object sender, System.EventArgs e )
		{
			// Apply is wired to OnApplyProperties so changes can be applied while the dialog stays
			// open. OK calls the same handler with the Apply button as sender, because the handler
			// finds the dialog through that button's Parent.
			using ( ChartsPropertiesDialog dlg = new ChartsPropertiesDialog() )
			{
				dlg.btnApply.Click += new System.EventHandler( OnApplyProperties );
				using ( ChartProperties props = new ChartProperties() )
				{
					// The dialog is filled from a snapshot of the current settings.
					props.GetFromChartSettings( Settings );
					dlg.SetProperties( props );
					if ( dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK ) 
					{
						OnApplyProperties( dlg.btnApply, e );
					}
				}
			}
		}

		/// <summary>
		/// Applies the dialog's properties to the chart when they differ from the current settings.
		/// If the change-default checkbox is ticked, it also copies the resulting settings into the
		/// static defaults when they differ from the defaults.
		/// </summary>
		private void OnApplyProperties( System.Object sender, System.EventArgs e )
		{
			System.Windows.Forms.Button applyButton = (System.Windows.Forms.Button) sender;
			if ( applyButton == null ) return;
			ChartsPropertiesDialog dlg = (ChartsPropertiesDialog) applyButton.Parent;
			if ( dlg == null ) return;

			// Apply new
			using ( ChartProperties props = dlg.GetProperties() )
			{
				using ( ChartProperties props_ = new ChartProperties() )
				{
					props_.GetFromChartSettings( Settings );
					if ( !props.Equals( props_ ) )
						props.SetToChartSettings( mySettings );
				}
				// Runs after the apply step, so mySettings already matches the dialog's values
				// when they are copied into the defaults.
				if ( dlg.cbChangeDefault.Checked && !props.Equals( ourDefaultChartProperties ) )
					ourDefaultChartProperties.GetFromChartSettings( mySettings );
			}
		}
		#endregion

		#region Painting
		/// <summary>
		/// Unhooks the handlers attached in the constructor and disposes the series manager before
		/// the base control disposes its children.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				System.GC.SuppressFinalize( this );
			if ( disposing )
			{
				if ( mySeriesManager != null )
				{
					mySeriesManager.OnDataChangedEvent -= new VoidFunction( OnDataChanged );
					mySeriesManager.Dispose();
				}
				mySelectionManager.SelectionChanged -= new SelectionChanged( OnSelectionChanged );
				if ( Settings != null )
					Settings.OnPropertyChangedEvent -= new VoidFunction( DoLayout );
			}
			base.Dispose( disposing );
		}

		public Control GetChartControl()
		{
			return this;
		}

		public Size GetClientSize()
		{
			return ClientSize;
		}

		/// <summary>
		/// Turns settings changes into a Windows Forms layout pass, which ends in OnLayout.
		/// </summary>
		public void DoLayout()
		{
			PerformLayout();
		}

		/// <summary>
		/// Repaints the plot and both axes but not the titles.
		/// </summary>
		public void InvalidateContext()
		{
			InvalidatePlot();
			InvalidateXAxis();
			InvalidateYAxis();
		}

		public void InvalidatePlot()
		{
			myPlotArea.Invalidate();
		}

		public void InvalidateXAxis()
		{
			myXAxis.Invalidate();
		}

		public void InvalidateYAxis()
		{
			myYAxis.Invalidate();
		}

		/// <summary>
		/// Resets each series' measures to the From..To range of the current X value scale in the
		/// screen measures.
		/// </summary>
		public void InvalidateSeries()
		{
			foreach ( IChartSeriesHeader header in mySeriesManager.GetSeriesHeaders() )
				header.ChartSeries.ResetMeasures( myMeasures.XValueScaleRange.From, myMeasures.XValueScaleRange.To  );
		}

		/// <summary>
		/// Recomputes the screen measures, drops the cached value scales and repaints plot and
		/// axes. It returns early while any child or the measures object is still null.
		/// </summary>
		public void MeasureChart()
		{
			if ( myXAxis == null || myYAxis == null || myPlotArea == null || myMeasures == null )
				return;
			// Make all calculations that are required, including: tick count, tick step, widths etc.
			myMeasures.MeasureChart();
			myMeasures.InvalidateValueScales();
			InvalidateContext();
		}
		#endregion

		#region Selection handling
		/// <summary>
		/// Any selection change repaints plot and axes; the before and after objects are not used.
		/// </summary>
		private void OnSelectionChanged( object before, object after )
		{
			InvalidateContext();
		}
		#endregion

		/// <summary>
		/// Returns early when the active tool already has the requested type, so choosing the same
		/// tool again leaves the current instance in place.
		/// </summary>
		public void ChangeChartTool( ChartToolInfo toolInfo )
		{
			// if you selected the same tool no action required
			if ( ActiveTool != null && ActiveTool.GetType() == toolInfo.ToolType )
				return;
			ChartToolFactory.CreateChartTool( toolInfo.ToolType, null, this, new VoidFunction( CancelActiveTool ), true );
		}

		// draw the chart to a graph. Used for printing special cased because MeasureChart() method should be called even if
		// chart was not modified
		public void Print( PrintPageEventArgs e )
		{
			// Each part is drawn under its own translation: the page margin offset plus that
			// part's rectangle from PrintMeasures, which are computed for this page apart from the
			// screen measures.
			Graphics g = e.Graphics;
			
			// Page margins
			Rectangle marginBounds = e.MarginBounds;
			
			// Clipp with page margins
			g.Clip = new Region( marginBounds );
			
			// Calculate proper printing measures for chart printing.
			PrintMeasures measures = new PrintMeasures( this );
			measures.MeasureChart( e );
			// Forced black-and-white is taken only when the arguments are WSPrintPageEventArgs.
			WSPrintPageEventArgs wse = e as WSPrintPageEventArgs;
			if ( wse != null )
				measures.IsForcedBW = wse.IsForcedBW;

			// Save graphics transform
			Matrix saveTransform = g.Transform;

			// Draw plot
			Matrix transformation1 = new Matrix();
			transformation1.Translate( marginBounds.X + measures.PlotAreaRect.X, marginBounds.Y + measures.PlotAreaRect.Y, MatrixOrder.Append );
			g.Transform = transformation1;
			myPlotArea.DrawPlotArea( g, e.PageBounds, measures );

			// Entry i of headersLayout lays out the header at position i in the series header
			// list. When the layout is null, no headers are drawn.
			HeaderLayoutData[] headersLayout = myPlotArea.GetSeriesHeadersLayout( mySettings.ShowingHeaders, measures, g );
			if ( headersLayout != null )
			{
				ArrayList headers = SeriesHeadersManager.GetSeriesHeaders();
				for ( int i = 0; i < headers.Count; i++ )
				{
					IChartSeriesHeader objHeader = ( IChartSeriesHeader ) headers[i];
					
					Matrix transformation = new Matrix();
					// Header bounds are relative to the plot area, so the plot's offset is added
					// to them.
					transformation.Translate( marginBounds.X + measures.PlotAreaRect.X + headersLayout[i].Bounds.X,
						marginBounds.Y + measures.PlotAreaRect.Y + headersLayout[i].Bounds.Y, MatrixOrder.Append );
					g.Transform = transformation;
					objHeader.DrawHeader( g, headersLayout[i], measures );
				}
			}

			// Draw Y Axis
			Matrix transformation2 = new Matrix();
			transformation2.Translate( marginBounds.X + measures.YAxisRect.X, marginBounds.Y + measures.YAxisRect.Y, MatrixOrder.Append );
			g.Transform = transformation2;
			myYAxis.DrawBackgroundAndLine( g, e.PageBounds, measures );
			myYAxis.DrawValueScale( g, e.PageBounds, measures );
			myYAxis.DrawVisualObjects( g, measures );

			// Call tool draw method
			if ( ActiveTool != null )
				ActiveTool.YAxisPaintHook( g, measures );

			// Draw X Axis
			Matrix transformation3 = new Matrix();
			transformation3.Translate( marginBounds.X + measures.XAxisRect.X, marginBounds.Y + measures.XAxisRect.Y, MatrixOrder.Append );
			g.Transform = transformation3;
			myXAxis.DrawBackgroundAndLine( g, e.PageBounds, measures );
			myXAxis.DrawValueScale( g, e.PageBounds, measures );
			myXAxis.DrawVisualObjects( g, measures );

			// Call tool draw method
			if ( ActiveTool != null )
				ActiveTool.XAxisPaintHook( g, measures );
			
			// Draw X Title
			Matrix transformation4 = new Matrix();
			transformation4.Translate( marginBounds.X + measures.XTitleRect.X, marginBounds.Y + measures.XTitleRect.Y, MatrixOrder.Append );
			g.Transform = transformation4;
			myXTitle.DrawBackground( g, e.PageBounds, measures );
			// Bounding lines around the X title are drawn only when its DrawBounds flag is set.
			if ( myXTitle.DrawBounds )
				myXTitle.DrawBoundingLines( g, e.PageBounds, measures );
			myXTitle.DrawText( g, e.PageBounds, measures );
			
			// Draw Y Title
			Matrix transformation5 = new Matrix();
			transformation5.Translate( marginBounds.X + measures.YTitleRect.X, marginBounds.Y + measures.YTitleRect.Y, MatrixOrder.Append );
			g.Transform = transformation5;
			myYTitle.DrawBackground( g, e.PageBounds, measures );
			if ( myYTitle.DrawBounds )
				myYTitle.DrawBoundingLines( g, e.PageBounds, measures );
			myYTitle.DrawText( g, e.PageBounds, measures );
			
			// Reset graphics transform
			g.Transform = saveTransform;

			// Draw page border
			marginBounds.Inflate( -1, -1 );
			// The margin rectangle was first shrunk by one pixel on each side, so the right and
			// bottom border lines stay inside the clip region set from the same rectangle.
			using ( Pen pen = new Pen( Color.Black ) )
				g.DrawRectangle( pen, marginBounds );

			myMeasures.InvalidateValueScales();
		}

		#region member data
		/// <summary>
		/// Static, so one set of defaults serves every Chart. Each constructor applies it, and both
		/// the properties dialog and LoadDefaultProperties can update or replace it.
		/// </summary>
		protected static ChartProperties ourDefaultChartProperties= ChartProperties.CreateDefault() ;

		private ChartXAxis myXAxis;
		private ChartYAxis myYAxis;
		private ChartPlotArea myPlotArea;

		private ChartSettings mySettings;
		private IChartMeasures myMeasures;
		private ChartSeriesManager mySeriesManager;
		private ChartXTitle myXTitle;
		private ChartYTitle myYTitle;
		private SelectionManager mySelectionManager;
		private VisualObjectManager myVisualObjectManager;
		/// <summary>
		/// Non-null after construction, since the ActiveTool setter replaces null with a
		/// SelectionTool.
		/// </summary>
		private IChartTool myActiveTool;
		private GetMenuItemsFunction myGetExternalMenuItems;
    private VoidFunctionString mySubmitUndo;

		/// <summary>
		/// Backing delegates for the custom events. Each is null while nothing is subscribed, which
		/// is why it is checked before being invoked.
		/// </summary>
		VoidFunction myOnDataChanged;
		VoidFunction myOnLayoutChanged;
		VoidFunction myOnActiveChartToolChanged;
		#endregion
  }
}
