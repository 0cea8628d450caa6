/*
 * Switches the chart tool on every tab page of a ForwardCurvesWindow between the tracking modes
 * and the selection tool, and spreads a mode to every visible sibling ForwardCurvesWindow under
 * the same parent control. Tab changes go through the undo buffer, and SelectTabPage moves this
 * window's chart event handlers from the old page's chart to the new one. The file also numbers
 * new "Chart-N" tab titles and replaces a symbol across the window's DOM subtree as undoable
 * actions. Nested action classes undo plot style default changes and add studies to a chart.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KeyboardMapper;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using LorleZo;
namespace Avalanche.Application.Charts
{
	
	/// <summary> This window displays charts of objects.</summary>
	public partial class ForwardCurvesWindow:AvalancheFormBase, EditMenuUpdater, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer
	{
		public ChartControl Chart
		// WONTFIX: This refers to the chartControl of the selected tab page but the name suggests something different.
		{
			get
			{
				return myChartControl;
			}
		}
		/// <summary>
		/// Runs once before the type is first used, so the key binding table, context name and
		/// recent-studies collection are shared by every window.
		/// </summary>
		static ForwardCurvesWindow()
		{
			ourKeyBindingList = new KeyboardActionRecord[]{new KeyboardActionRecord("Choose new tick.", new char[]{'/'}, ActionType.ENUMERATE), new KeyboardActionRecord("Delete Object", new Keys[]{Keys.Delete, Keys.None}, ActionType.REGULAR), new KeyboardActionRecord("Bring to top", new Keys[]{Keys.Prior, Keys.None}, ActionType.REGULAR)};
			ourContextName = "Chart";
			ourRecentStudies = new StringCollection();
		}
		/// <summary>
		/// Gives every tab page its own DataInfoTool in All mode, with OnNoTracking as callback and
		/// a SelectionTool as fallback, and activates it at once; the Bar and data-info-only
		/// variants differ only in the DataInfoMode passed.
		/// </summary>
		private void  StartSimpleTracking()
		{
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				// This local hides the field of the same name, so only this page's control gets
				// the new tool and the field keeps pointing at the selected tab's control.
				ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				myChartControl.Chart.ChartTool = new DataInfoTool(myChartControl.Chart, new DataInfoToolData(), false, false, true, new VoidFunction(OnNoTracking), DataInfoMode.All, new SelectionTool(myChartControl.Chart), true);
				myChartControl.Chart.ChartTool.OnContainerWindowActivated();
			}
		}
		
		/// <summary>
		/// Runs f on every visible, undisposed ForwardCurvesWindow among the parent's controls,
		/// this window included. Parent is not checked for null here, so the window must be
		/// parented when this is called.
		/// </summary>
		private void  CallForAllPeerCharts(VoidFunction f)
		{
			foreach (Control c in this.Parent.Controls)
			{
				ForwardCurvesWindow e = c as ForwardCurvesWindow;
				if (e != null && e.Visible && !e.IsDisposed)
				{
					// Invoking f.Method by reflection ignores the delegate's own target and runs
					// the parameterless instance method with e as this. That lets a delegate
					// created on this window act on each peer.
					f.Method.Invoke(e, null);
				}
			}
		}
		
		/// <summary>
		/// Menu handler; the mode is applied to every peer window, not just this one.
		/// </summary>
		private void  OnSimpleTracking(object sender, EventArgs args)
		{
			CallForAllPeerCharts(new VoidFunction(StartSimpleTracking));
		}
		
		private void  StartBarTracking()
		{
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				myChartControl.Chart.ChartTool = new DataInfoTool(myChartControl.Chart, new DataInfoToolData(), false, false, true, new VoidFunction(OnNoTracking), DataInfoMode.Bar, new SelectionTool(myChartControl.Chart), true);
				myChartControl.Chart.ChartTool.OnContainerWindowActivated();
			}
		}
		
		private void  OnBarTracking(object sender, EventArgs args)
		{
			CallForAllPeerCharts(new VoidFunction(StartBarTracking));
		}
		
		private void  StartDataInfoOnlyTracking()
		{
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				myChartControl.Chart.ChartTool = new DataInfoTool(myChartControl.Chart, new DataInfoToolData(), false, false, true, new VoidFunction(OnNoTracking), DataInfoMode.None, new SelectionTool(myChartControl.Chart), true);
				myChartControl.Chart.ChartTool.OnContainerWindowActivated();
			}
		}
		
		private void  OnDataInfoOnlyTracking(object sender, EventArgs args)
		{
			CallForAllPeerCharts(new VoidFunction(StartDataInfoOnlyTracking));
		}
		
		/// <summary>
		/// Unlike the other modes, the tool uses a ChartScalingTool as fallback, calls
		/// SetSelectionTool when it ends, is tagged with StickyTrackingToolTemplate and is not
		/// activated here.
		/// </summary>
		private void  StartStickyTracking()
		{
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				DataInfoTool myTool = new DataInfoTool(myChartControl.Chart, new DataInfoToolData(), true, false, false, new VoidFunction(SetSelectionTool), DataInfoMode.All, new ChartScalingTool(myChartControl.Chart), false);
				myTool.CreatorType = typeof (StickyTrackingToolTemplate);
				myChartControl.Chart.ChartTool = myTool;
			}
		}
		
		private void  OnStickyTracking(object sender, EventArgs args)
		{
			CallForAllPeerCharts(new VoidFunction(StartStickyTracking));
		}
		
		/// <summary>
		/// Works on the field, the selected tab's control, so when a sticky tool ends only the
		/// selected tab goes back to the selection tool.
		/// </summary>
		private void  SetSelectionTool()
		{
			SetSelectionTool(myChartControl);
		}
		
		/// <summary>
		/// Tags the tool with SelectionToolTemplate, as StopPageWideTracking does.
		/// </summary>
		private void  SetSelectionTool(ChartControl chartControl)
		{
			SelectionTool selTool = new SelectionTool(chartControl.Chart);
			selTool.CreatorType = typeof (SelectionToolTemplate);
			chartControl.Chart.ChartTool = selTool;
		}
		
		/// <summary>
		/// Callback for page-wide tracking: when it ends on one page, every tab of this window gets
		/// a selection tool.
		/// </summary>
		private void  SetSelectionToolInAllTabs()
		{
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				SetSelectionTool(myChartControl);
			}
		}
		
		/// <summary>
		/// Only tabs whose tool is a DataInfoTool are reset; any other tool, such as a scaling
		/// tool, is left in place.
		/// </summary>
		private void  StopTracking()
		{
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				if (myChartControl.Chart.ChartTool is DataInfoTool)
				{
					SetSelectionTool(myChartControl);
				}
			}
		}
		
		// Turn off tracking in all peer windows to avoid a loop.
		// Tracking will be "adopted" by this window with the OnGlobalTracking call.
		private void  TurnOffTrackingInAllOtherPeers()
		{
			if (this.Parent == null || this.Parent.Controls == null)
			{
				// deserializing
				return ;
			}
			
			foreach (Control c in this.Parent.Controls)
			{
				ForwardCurvesWindow chartWindow = c as ForwardCurvesWindow;
				
				if (chartWindow != null && chartWindow.Visible && !chartWindow.IsDisposed)
				{
					chartWindow.StopTracking();
				}
			}
		}
		
		/// <summary>
		/// One DataInfoToolData is created and handed to every visible peer, so the tools on all
		/// their tabs share one tracking state.
		/// </summary>
		private void  OnGlobalTracking(object sender, EventArgs args)
		{
			DataInfoToolData sharedData = new DataInfoToolData();
			foreach (Control c in this.Parent.Controls)
			{
				ForwardCurvesWindow chartWindow = c as ForwardCurvesWindow;
				if (chartWindow != null && chartWindow.Visible)
				{
					chartWindow.StartPageWideTracking(sharedData);
				}
			}
		}
		
		/// <summary>
		/// Each tab gets its own DataInfoTool, but all of them use the passed sharedData. Ending it
		/// runs SetSelectionToolInAllTabs, and the tool is tagged with
		/// PageWideTrackingToolTemplate.
		/// </summary>
		public void  StartPageWideTracking(DataInfoToolData sharedData)
		{
			for (int i = 0; i < myTabs.TabPages.Count; i++)
			{
				ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
				DataInfoTool myTool = new DataInfoTool(myChartControl.Chart, sharedData, true, true, false, new VoidFunction(SetSelectionToolInAllTabs), DataInfoMode.All, new ChartScalingTool(myChartControl.Chart), false);
				myTool.CreatorType = typeof (PageWideTrackingToolTemplate);
				myChartControl.Chart.ChartTool = myTool;
			}
		}
		
		public void  StopPageWideTracking()
		{
			// The flag is raised while the tools are replaced. The finally block lowers it even if
			// an assignment throws, so it cannot stay set.
			myInStopPageWideTracking = true;
			try
			{
				for (int i = 0; i < myTabs.TabPages.Count; i++)
				{
					ChartControl myChartControl = ((ChartTabPage) myTabs.TabPages[i]).ChartControl;
					SelectionTool selTool = new SelectionTool(myChartControl.Chart.SelectionManager, myChartControl.Chart);
					selTool.CreatorType = typeof (SelectionToolTemplate);
					myChartControl.Chart.ChartTool = selTool;
				}
			}
			finally
			{
				myInStopPageWideTracking = false;
			}
		}
		
		/// <summary>
		/// Builds a fresh tracking menu on each press and drops it below the toolbar's current
		/// drop-down button. If there is no current button, no menu is shown; if the button has no
		/// parent, the menu opens at this window's origin.
		/// </summary>
		private void  OnCursorTrackButtonPressed(System.Object sender, System.EventArgs e)
		{
			ContextMenu menu = new ContextMenu();
			FillTrackingMenu(menu.MenuItems);
			ToolbarDropDownButton currentDropDownButton = myCursorTrackButton.CurrentDropDownButton;
			if (currentDropDownButton != null)
			{
				if (currentDropDownButton.Parent != null)
				{
					// Toolbar coordinates are converted to screen and then to this window's client
					// coordinates. Example: bounds (10,0,24,22) on a toolbar at screen (100,200)
					// become screen (110,200); with this client area at screen (90,150) that is
					// (20,50), so the menu opens at (20,72).
					Rectangle buttonRectInToolbarCoords = currentDropDownButton.Bounds;
					Rectangle buttonRectInParentCoords = currentDropDownButton.Parent.RectangleToScreen(buttonRectInToolbarCoords);
					Rectangle buttonRectInOurCoords = this.RectangleToClient(buttonRectInParentCoords);
					Point pos = new Point(buttonRectInOurCoords.Left, buttonRectInOurCoords.Bottom);
					menu.Show(this, pos);
				}
				else
				{
					menu.Show(this, new Point(0, 0));
				}
			}
		}
		
		/// <summary>
		/// Collects every ReplacableSymbolDomObject reachable from this window, in depth-first
		/// pre-order.
		/// </summary>
		private ReplacableSymbolDomObject[] FindReplacableSymbolDomObjects()
		{
			ArrayList ret = new ArrayList();
			FindReplacableSymbolDomObjects(ret, this);
			return (ReplacableSymbolDomObject[]) ret.ToArray(typeof(ReplacableSymbolDomObject));
		}
		
		/// <summary>
		/// Walks the sub-objects of each container recursively. The Contains test keeps an object
		/// reached through two containers from being listed twice, at the cost of a linear search
		/// for each hit.
		/// </summary>
		private void  FindReplacableSymbolDomObjects(ArrayList ret, DomObject target)
		{
			if (target is ReplacableSymbolDomObject && (! (ret.Contains(target))))
			{
				ret.Add(target);
			}
			if (target is DomObjectContainer)
			{
				SimpleDomObjectCollection col = new SimpleDomObjectCollection();
				((DomObjectContainer) target).GetDomSubObjects(col);
				foreach (DomObject o in col.SubObjects)
				{
					FindReplacableSymbolDomObjects(ret, o);
				}
			}
		}
		
		/// <summary>
		/// Matching uses SymbolName's == operator, so the result depends on how that type defines
		/// equality. If nothing matches, an empty array is returned.
		/// </summary>
		private ReplacableSymbolDomObject[] FilterObjectsBySymbol(ReplacableSymbolDomObject[] objects, SymbolName s)
		{
			ArrayList ret = new ArrayList();
			foreach (ReplacableSymbolDomObject o in objects)
			{
				if (o.SymbolName == s)
				{
					ret.Add(o);
				}
			}
			return (ReplacableSymbolDomObject[]) ret.ToArray(typeof(ReplacableSymbolDomObject));
		}
		
		/// <summary>
		/// The suspension flag makes nested calls return at once, so a selection change raised
		/// while the action runs adds no second undo entry. An entry is recorded only when the
		/// index differs from myPrevSelectedTabIndex.
		/// </summary>
		private void  OnTabsSelectionChanged(object sender, EventArgs e)
		{
			if (myTabSelectionChangesSuspended)
				return ;
			myTabSelectionChangesSuspended = true;
			// arg sometimes we get called more than once  
			if (myPrevSelectedTabIndex != myTabs.SelectedIndex)
			{
				UndoBuffer.Get.Execute(new ForwardCurvesWindow.SelectTabPageAction(this, myPrevSelectedTabIndex, myTabs.SelectedIndex));
			}
			myTabSelectionChangesSuspended = false;
		}
		
		/// <summary>
		/// Moves this window's chart handlers and caption events from the old tab's chart to the
		/// new one, so only the selected chart feeds this window. An oldIndex of -1 means no page
		/// was selected before, and then chrt stays null when the enablements are updated.
		/// </summary>
		private void  SelectTabPage(int index, int oldIndex)
		{
			ChartTabPage page = null;
			ChartControl cc = null;
			Chart chrt = null;
			if (oldIndex != - 1)
			{
				// important to do this first since we may still be hooked up to its
				// chart controls for context menu enablements
				page = (ChartTabPage) myTabs.TabPages[oldIndex];
				cc = page.ChartControl;
				chrt = cc.Chart;
				chrt.ChartChanged -= new ChartChanged(this.OnChartChanged);
				chrt.SelectionManager.SelectionChanged -= new SelectionChanged(OnSelectionChanged);
				chrt.NewPlotStyleDefaultsSetRequested -= new NewPlotStyleDefaultsSetRequested(OnNewPlotStyleDefaultsSetRequested);
				chrt.ChartToolChanged -= new ChartToolChanged(ChartToolChange);
				CleanupCaptionEventsAndData(chrt);
				chrt.IsActive = false;
			}
			
			// must assign myChartControl before everything else because people might get hold of it
			ChartTabPage newPage = (ChartTabPage) myTabs.TabPages[index];
			ChartControl newControl = newPage.ChartControl;
			Chart c = newControl.Chart;
			myTabs.SelectedIndex = index;
			
			// Re-attaches the same four handlers that were detached from the old chart, keeping
			// the subscribe and unsubscribe sets in step.
			c.ChartChanged += new ChartChanged(OnChartChanged);
			c.SelectionManager.SelectionChanged += new SelectionChanged(OnSelectionChanged);
			c.NewPlotStyleDefaultsSetRequested += new NewPlotStyleDefaultsSetRequested(OnNewPlotStyleDefaultsSetRequested);
			c.ChartToolChanged += new ChartToolChanged(ChartToolChange);
			InitCaptionEvents(c);
			// mainly to update title
			CreateCaption(c);
			c.IsActive = true;
			
			// this fixes the bug whereby switching a window that was not visible does not change
			// enablements properly 
			UpdateMenuEnablementsWhenTabChanged(chrt, c);
			UpdateToolbarAndMenuEnablements(c);
			c.SelectFirstLayerGroup();
			
			// Recorded last, so OnTabsSelectionChanged compares the next selection against this
			// page.
			myPrevSelectedTabIndex = index;
		}
		
		/// <summary>
		/// Works on the field, so it acts on whichever tab is selected when it runs.
		/// </summary>
		private void  SelectFirstLayerGroupLater()
		{
			myChartControl.Chart.SelectFirstLayerGroup();
		}
		
		/// <summary>
		/// Raises the title counter past a "Chart-N" title first, so later generated titles do not
		/// reuse N.
		/// </summary>
		public void  CreateAndAddPageWithChartControl(String title, ChartControl chartControl)
		{
			ChartTabPage page = new ChartTabPage(title);
			AdjustNextTabTitleGreaterThanExistingTabName(title);
			page.ChartControl = chartControl;
			myTabs.TabPages.Add(page);
		}
		
		/// <summary>
		/// pos must lie in the range TabPages.Insert accepts, from 0 to the page count.
		/// </summary>
		public void  CreateAndInsertPageWithChartControl(String title, ChartControl chartControl, int pos)
		{
			ChartTabPage page = new ChartTabPage(title);
			AdjustNextTabTitleGreaterThanExistingTabName(title);
			page.ChartControl = chartControl;
			myTabs.TabPages.Insert(pos, page);
		}
		
		/// <summary>
		/// GetNextTabTitle has already raised the counter to N, so the adjust step finds N equal to
		/// the counter and leaves it unchanged.
		/// </summary>
		public void  CreateAndAddPageWithChartControl(ChartControl chartControl)
		{
			CreateAndAddPageWithChartControl(GetNextTabTitle(), chartControl);
		}
		
		/// <summary>
		/// The counter is only ever raised. Example: "Chart-7" with the counter at 3 sets it to 7,
		/// and the next generated title is "Chart-8". A non-numeric or overflowing suffix throws in
		/// Int32.Parse, is caught and is ignored.
		/// </summary>
		private void  AdjustNextTabTitleGreaterThanExistingTabName(String existingTitle)
		{
			if (existingTitle.StartsWith("Chart-"))
			{
				// 6 is the length of the "Chart-" prefix.
				String suffix = existingTitle.Substring(6);
				try
				{
					int num = System.Int32.Parse(suffix);
					if (num >= myNewTabCounter)
					{
						myNewTabCounter = num;
					}
				}
				catch (System.Exception)
				{
				}
			}
		}
		
		private String GetNextTabTitle()
		{
			myNewTabCounter++;
			return "Chart-" + myNewTabCounter;
		}
		/// <summary>
		/// Takes back one increment made by GetNextTabTitle, so the next generated title reuses
		/// that number; there is no lower bound.
		/// </summary>
		public void  DecrNextTabCounter()
		{
			myNewTabCounter--;
		}
		
		/// <summary>
		/// Returns how many objects carried the old symbol. When that count is zero no undo entry
		/// is made; otherwise two entries are recorded: the symbol change, then a move of the
		/// selected chart's reference time to TimeScalePosition.LastTime.
		/// </summary>
		public int ReplaceSymbol(String oldSymbol, String newSymbol)
		{
			
			Param.NotNull(oldSymbol, newSymbol);
			// String == compares values, so replacing a symbol with itself changes nothing and
			// reports 0.
			if (oldSymbol == newSymbol)
				return 0;
			ReplacableSymbolDomObject[] replacableSymbolObjects = FilterObjectsBySymbol(FindReplacableSymbolDomObjects(), new SymbolName(oldSymbol));
			if (replacableSymbolObjects.Length > 0)
			{
				SymbolName[] oldObjectSymbols = new SymbolName[replacableSymbolObjects.Length];
				SymbolName[] newObjectSymbols = new SymbolName[replacableSymbolObjects.Length];
				// Each object keeps its own old SymbolName and gets its own new SymbolName
				// instance, so the undo action can restore every object separately.
				for (int i = 0; i < replacableSymbolObjects.Length; i++)
				{
					oldObjectSymbols[i] = (replacableSymbolObjects[i]).SymbolName;
					newObjectSymbols[i] = new SymbolName(newSymbol);
				}
				UndoBuffer.Get.Execute(new ReplaceSymbolInMultipleObjectsAction(replacableSymbolObjects, oldObjectSymbols, newObjectSymbols, myChartControl.Chart));
				// all charts have been updated but time scale is set only
				// for the visible one
				UndoBuffer.Get.Execute(new ChangeReferenceTimeAction(myChartControl.Chart.TimeScale, new TimeScalePosition(myChartControl.Chart.TimeScale), TimeScalePosition.LastTime));
			}
			return replacableSymbolObjects.Length;
		}
		
		/// <summary>
		/// Makes the value scale the selected object before the modify step runs, assigning it only
		/// when it is not already selected.
		/// </summary>
		private void  OnValueScaleGenerationModificationRequested(ValueScale valueScale)
		{
			if (myChartControl.Chart.SelectionManager.SelectedObject != valueScale)
			{
				myChartControl.Chart.SelectionManager.SelectedObject = valueScale;
			}
			OnModifyForwardCurveOrSpread();
		}
		/// <summary>
		/// Perform swaps in the new defaults and returns the same action type holding the previous
		/// defaults, so undoing is performing that inverse, and undoing that again restores the new
		/// settings.
		/// </summary>
		[Serializable]
        private class ChangePlotStyleDefaults:DoAndUndoUserAction
        {
            
            private readonly PlotStyle myPlotStyle;
            private readonly AdditionalSettings mySettings;
            
            public ChangePlotStyleDefaults(PlotStyle plotStyle, AdditionalSettings settings)
            {
                myPlotStyle = plotStyle;
                mySettings = settings;
            }
            
            protected override DoAndUndoUserAction Perform()
            {
                
                AdditionalSettings oldSettings = ChartsTemplate.GetPlotStyleDefaultsFor(myPlotStyle);
                ChartsTemplate.SetPlotStyleDefaultsFor(myPlotStyle, mySettings);
                return new ForwardCurvesWindow.ChangePlotStyleDefaults(myPlotStyle, oldSettings);
            }
            
            public override String GetActionName()
            {
                return "Change Plot Style Defaults";
            }
        }
        /// <summary>
        /// Sorts study factories by Description with String.CompareTo; both arguments must be
        /// StudyFactory instances with a non-null Description.
        /// </summary>
        private class StudyFactoryComparer:IComparer
        {
            public int Compare(Object x, Object y)
            {
                return ((StudyFactory)x).Description.CompareTo(((StudyFactory)y).Description);
            }
        }
        internal class NewPaneLayerObjectAdder
        {
            /// <summary>
            /// Adds a single pane and layer group, then gives each layer object its own value scale
            /// and layer in that group. An empty array still leaves an empty new pane.
            /// </summary>
            internal static void  AddLayerObjectsToNewPane(Chart c, LayerObject[] layerObjects)
            {
                Pane pane = c.CreateAndAppendNewPane(0.7);
                LayerGroupControl layerGroup = new LayerGroupControl(c.TimeScale, c.SelectionManager, c.ChartColors, c);
                pane.LayerGroup = layerGroup;
                
                foreach (LayerObject layerObject in layerObjects)
                {
                    ValueScaleControl valueScale = new ValueScaleControl(layerGroup, c.ChartColors);
                    pane.AddScale(valueScale);
                    
                    Layer layer = new Layer(valueScale, c);
                    layerGroup.LayerGroup.AddLayer(layer, false);
                    layer.AddLayerObject(layerObject);
                }
            }
        }
        /// <summary>
        /// Keeps everything needed to build a study action later; UniqueName is taken from the
        /// creator once, at construction.
        /// </summary>
        [Serializable]
        private class SingleDataSourceStudyFactory:StudyFactory
        {
            
            [SerializeReferenceOnly]
            protected ChartDataSource myInput;
            protected StudyCreator myCreator;
            [SerializeReferenceOnly]
            protected Layer myLayer;
            [SerializeReferenceOnly]
            protected ForwardCurvesWindow myChart;
            protected String myInputPropertyName;
            protected String myUniqueName;
            protected String myDescription;
            
            [AppDomainLifetime]
            protected Kit myKit;
            
            public SingleDataSourceStudyFactory(Kit kit, ChartDataSource input, String inputPropertyName, StudyCreator creator, Layer layer, ForwardCurvesWindow chart, String description)
            {
                myKit = kit;
                myInput = input;
                myInputPropertyName = inputPropertyName;
                myCreator = creator;
                myLayer = layer;
                myChart = chart;
                myUniqueName = creator.GetUniqueName();
                myDescription = description;
            }
            
            public String UniqueName
            {
                get
                {
                    return myUniqueName;
                }
                
            }
            public String Description
            {
                get
                {
                    return myDescription;
                }
                
            }
            
            /// <summary>
            /// Each call returns a new action built from the same captured arguments.
            /// </summary>
            public ForwardCurvesWindow.StudyFactoryAction GetAction()
            {
                return new SingleDataSourceStudyFactoryAction(myKit, myInput, myInputPropertyName, myCreator, myLayer, myChart, myDescription);
            }
        }
        [Serializable]
        private class SingleDataSourceStudyFactoryAction:SingleDataSourceStudyFactory, StudyFactoryAction
        {
            public SingleDataSourceStudyFactoryAction(Kit kit, ChartDataSource input, String inputPropertyName, StudyCreator creator, Layer layer, ForwardCurvesWindow chart, String description) : base(kit, input, inputPropertyName, creator, layer, chart, description)
            {
            }
            
            /// <summary>
            /// Example: a description of "Moving Average" gives "Add Moving Average".
            /// </summary>
            public String GetActionName()
            {
                return "Add " + myDescription;
            }
            
            /// <summary>
            /// Creates the studies on the chart of the window's selected tab, with the captured
            /// input placed under myInputPropertyName so it overrides that input. It then places
            /// them according to the creator's placement and returns the matching undo action.
            /// </summary>
            public UndoAction PerformUserAction()
            {
                Chart chart;
                LayerObject[] layerObjects;
                ChartDataSource tmpInput = myInput;
                // The input's reference count is held only while CreateStudies runs.
                tmpInput.IncrementRefCount();
                IDictionary inputOverride = new ListDictionary();
                inputOverride[myInputPropertyName] = tmpInput;
                chart = myChart.myChartControl.Chart;
                layerObjects = myCreator.CreateStudies(inputOverride, myKit, chart.TimeSeriesProperties);
                tmpInput.DecrementRefCount();
                
                switch (myCreator.GetPlacement())
                {
                    
                    case StudyPlacement2.COMMON_PANE:  // add to the existing layer
                        foreach (LayerObject layerObject in layerObjects)
                        {
                            myLayer.AddLayerObject(layerObject);
                        }
                        return new UndoAddLayerObjectsAndLayers(chart, layerObjects, new Layer[0], this, GetActionName());
                    
                    case StudyPlacement2.NEW_PANE:  // make new pane
                        // The proportions are captured before the new pane is added, so the undo
                        // action can put them back.
                        int[] origPaneProportions = chart.GetPaneProportions();
                        NewPaneLayerObjectAdder.AddLayerObjectsToNewPane(chart, layerObjects);
                        // used to be new AddObjectAction, but that doesn't work if multiple new panes were added
                        return new RemoveLastPaneUndoAction(chart, GetActionName(), origPaneProportions, this);
                    
                    // Each study gets its own value scale and layer in the existing layer's pane.
                    // The undo action receives the new layers and an empty layer-object list, the
                    // reverse of the common-pane case.
                    case StudyPlacement2.NEW_SCALE:  // add to the same pane group but with new value scale
                        LayerGroup layerGroup = myLayer.LayerGroup;
                        System.Collections.ArrayList layersAdded = new System.Collections.ArrayList();
                        Pane parentPane = chart.GetPaneThatContains(myLayer.LayerGroup);
                        foreach (LayerObject layerObject in layerObjects)
                        {
                            ValueScaleControl valueScale = new ValueScaleControl(layerGroup, chart.ChartColors);
                            parentPane.AddScale(valueScale);
                            
                            Layer layer = new Layer(valueScale, chart);
                            layerGroup.AddLayer(layer, false);
                            layer.AddLayerObject(layerObject);
                            layersAdded.Add(layer);
                        }
                        return new UndoAddLayerObjectsAndLayers(chart, new LayerObject[0], (Layer[]) layersAdded.ToArray(typeof(Layer)), this, GetActionName());
                    
                    // For any other placement the studies are created but not added, and null is
                    // returned.
                    default:
                        return null;
                    
                }
            }
        }
        /// <summary>
        /// Like SingleDataSourceStudyFactory but with no input source or target layer, so the
        /// creator alone decides the studies.
        /// </summary>
        [Serializable]
        private class NoDataSourceStudyFactory:StudyFactory
        {
            protected String myUniqueName;
            protected String myDescription;
            protected StudyCreator myCreator;
            [SerializeReferenceOnly]
            protected ForwardCurvesWindow myChart;
            
            [AppDomainLifetime]
            protected Kit myKit;
            
            public NoDataSourceStudyFactory(Kit kit, StudyCreator creator, ForwardCurvesWindow chart, String description)
            {
                myKit = kit;
                myCreator = creator;
                myChart = chart;
                myUniqueName = creator.GetUniqueName();
                myDescription = description;
            }
            
            public String UniqueName
            {
                get
                {
                    return myUniqueName;
                }
                
            }
            public String Description
            {
                get
                {
                    return myDescription;
                }
                
            }
            
            public ForwardCurvesWindow.StudyFactoryAction GetAction()
            {
                return new NoDataSourceStudyFactoryAction(myKit, myCreator, myChart, myDescription);
            }
        }
        [Serializable]
        private partial class NoDataSourceStudyFactoryAction:NoDataSourceStudyFactory, StudyFactoryAction
        {
            /// <summary>
            /// The constructor checks that the creator's placement is NEW_PANE, so this action is
            /// only built for creators that put their studies in a new pane.
            /// </summary>
            public NoDataSourceStudyFactoryAction(Kit kit, StudyCreator creator, ForwardCurvesWindow chart, String description) : base(kit, creator, chart, description)
            {
                Param.Check(creator.GetPlacement() == StudyPlacement2.NEW_PANE);
            }
            
            public String GetActionName()
            {
                return "Add " + myDescription;
            }
        }
    }
}
