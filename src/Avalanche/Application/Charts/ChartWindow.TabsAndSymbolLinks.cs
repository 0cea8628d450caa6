/*
 * Manages the chart tabs of a chart window and the undoable actions that change its charts. A user
 * tab switch is recorded as an undoable action. SelectTabPage then moves this window's event
 * handlers, caption and menu state from the chart that is being left to the chart that is shown,
 * and remembers the new index in myPrevSelectedTabIndex for the next switch. New tabs are named
 * "Chart-N" from the shared counter myNewTabCounter, which titles given by callers can push
 * upward. Symbol replacement and incoming symbol links change the chart in myChartControl through
 * the undo buffer or Chart.ExecuteAction. The nested classes are undoable actions: changing plot
 * style defaults, adding two-input studies, removing all analytics, and applying a chart template
 * with a snapshot that undo restores.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Crownwood.Magic.Controls;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KeyboardMapper;
using DalleZo.Avalanche.Utility;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using System.Collections.Generic;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.ExpressionFunctions;

namespace Avalanche.Application.Charts
{
    public partial class ChartWindow : AvalancheFormBase, EditMenuUpdater, AddedToWorkspaceListener, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
    {
        /// <summary>
        /// Turns a user tab switch into a SelectTabPageAction that carries the previous and new
        /// index. The suspension flag guards against re-entry: executing the action can set
        /// myTabs.SelectedIndex (SelectTabPage does), which raises this event again, and that
        /// nested event is ignored while the flag is set. One switch therefore makes one undo
        /// entry.
        /// </summary>
        private void OnTabsSelectionChanged(object sender, EventArgs e)
        {
            if (! myTabSelectionChangesSuspended)
            {
                myTabSelectionChangesSuspended = true;

                // When the index has not changed, for example because the event fired again for
                // the same tab, nothing is recorded.
                if (myPrevSelectedTabIndex != myTabs.SelectedIndex)
                {
                    UndoBuffer.Get.Execute(new SelectTabPageAction(this, myPrevSelectedTabIndex, myTabs.SelectedIndex));
                }
                
                myTabSelectionChangesSuspended = false;
            }
        }

        /// <summary>
        /// Moves the window's wiring from the chart on oldIndex to the chart on index. It
        /// unsubscribes its handlers from the old chart and subscribes the same handlers to the new
        /// one, rebuilds the caption, refreshes menus and toolbar, and stores index as the previous
        /// selection. An oldIndex of -1 means there is nothing to detach, so only the new side
        /// runs; for example, the first display uses oldIndex -1 and index 0.
        /// </summary>
        private void SelectTabPage(int index, int oldIndex)
        {
            ChartTabPage oldTab = null;
            ChartControl oldChartControl = null;
            Chart oldChart = null;

            if (oldIndex != -1) 
            {
                oldTab = (ChartTabPage)myTabs.TabPages[oldIndex];
                oldChartControl = oldTab.ChartControl;
                oldChart = oldChartControl.Chart;

                // These removals use new delegate instances, which .NET matches by target and
                // method, so they undo the += block below. Each -= pairs with a += there. Without
                // them, events from a hidden tab would still reach this window, and switching back
                // to that tab would attach the handlers twice.
                oldChart.ChartChanged -= new ChartChanged(OnChartChanged);
                oldChart.SelectionManager.SelectionChanged -= new SelectionChanged(OnSelectionChanged);
                oldChart.NewPlotStyleDefaultsSetRequested -= new NewPlotStyleDefaultsSetRequested(OnNewPlotStyleDefaultsSetRequested);
                oldChart.ZoomingManager.ZoomHistoryChanged -= new VoidFunction(OnZoomHistoryChanged);
                oldChart.ChartToolChanged -= new ChartToolChanged(ChartToolChange);

                CleanupCaptionEventsAndData(oldChart);
                
                //Makes certain operations, such as value scale shifts,
                //no longer operate on the hidden tab
                oldChart.IsActive = false;
            }

            // The cast expects every page to be a ChartTabPage, which is what the Create methods
            // below add.
            ChartTabPage newTab = (ChartTabPage)myTabs.TabPages[index];
            ChartControl newChartControl = newTab.ChartControl;
            Chart newChart = newChartControl.Chart;

            // Need to do this to cause chart to redraw. Not sure why.
            myTabs.SelectedIndex = index;

            newChart.ChartChanged += new ChartChanged(OnChartChanged);
            newChart.SelectionManager.SelectionChanged += new SelectionChanged(OnSelectionChanged);
            newChart.NewPlotStyleDefaultsSetRequested += new NewPlotStyleDefaultsSetRequested(OnNewPlotStyleDefaultsSetRequested);
            newChart.ZoomingManager.ZoomHistoryChanged += new VoidFunction(OnZoomHistoryChanged);
            newChart.ChartToolChanged += new ChartToolChanged(ChartToolChange);

            InitCaptionEvents(newChart);

            CreateCaption(newChart);

            newChart.IsActive = true;

            // oldChart is still null here when oldIndex was -1.
            UpdateMenuEnablementsWhenTabChanged(oldChart, newChart);
            UpdateToolbarAndMenuEnablements(newChart);

            newChart.SelectFirstLayerGroup();

            // The next OnTabsSelectionChanged compares against this value to tell which tab is
            // being left, and puts it in the undo action.
            myPrevSelectedTabIndex = index;
        }

        /// <summary>
        /// Performs the same first-layer-group selection that ends SelectTabPage, but on whatever
        /// chart myChartControl holds at call time.
        /// </summary>
        private void SelectFirstLayerGroupLater()
        {
            myChartControl.Chart.SelectFirstLayerGroup();
        }

        /// <summary>
        /// Appends the tab at the end. The title is passed to the counter adjustment so that a
        /// given title such as "Chart-7" is never produced again by GetNextTabTitle.
        /// </summary>
        public void CreateAndAddPageWithChartControl(String title, ChartControl chartControl)
        {
            ChartTabPage tab = new ChartTabPage(title);
            AdjustNextTabTitleGreaterThanExistingTabName(title);
            tab.ChartControl = chartControl;
            myTabs.TabPages.Add(tab);
        }

        /// <summary>
        /// Same as the add overload, but inserts at pos, which must be between 0 and the current
        /// tab count.
        /// </summary>
        public void CreateAndInsertPageWithChartControl(String title, ChartControl chartControl, int pos)
        {
            ChartTabPage tab = new ChartTabPage(title);
            AdjustNextTabTitleGreaterThanExistingTabName(title);
            tab.ChartControl = chartControl;
            myTabs.TabPages.Insert(pos, tab);
        }

        /// <summary>
        /// Generates the title first, then adds. With the counter at 3 the tab becomes "Chart-4";
        /// the adjustment then sees 4 &gt;= 4 and leaves the counter at 4.
        /// </summary>
        public void CreateAndAddPageWithChartControl(ChartControl chartControl)
        {
            CreateAndAddPageWithChartControl(GetNextTabTitle(), chartControl);
        }

        /// <summary>
        /// Reads the text after the six-character "Chart-" prefix as a number and raises the
        /// counter to it if it is not smaller. For example, "Chart-12" with the counter at 5 sets
        /// it to 12, so the next generated title is "Chart-13". Text that int.Parse rejects
        /// ("Chart-", "Chart-abc", values past int range) throws, and the catch leaves the counter
        /// unchanged. Titles without the prefix never touch the counter.
        /// </summary>
        private void AdjustNextTabTitleGreaterThanExistingTabName(String existingTitle)
        {
            if (existingTitle.StartsWith("Chart-"))
            {
                String num = existingTitle.Substring(6);
                try
                {
                    int number = int.Parse(num);

                    if (number >= myNewTabCounter)
                    {
                        myNewTabCounter = number;
                    }
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Increments before formatting, so the counter always holds the number most recently
        /// handed out.
        /// </summary>
        private String GetNextTabTitle()
        {
            myNewTabCounter++;
            return "Chart-" + myNewTabCounter;
        }

        /// <summary>
        /// Steps the counter back one, so the next GetNextTabTitle hands out the number it produced
        /// last once more.
        /// </summary>
        public void DecrNextTabCounter()
        {
            myNewTabCounter--;
        }

        #region ISymbolEditReplacer Members

        /// <summary>
        /// Renames oldSymbol to newSymbol in every replaceable-symbol object of this window that
        /// uses it. The change is one undoable action for all objects, followed by a second action
        /// that moves the time scale reference to its last time. Returns how many objects changed.
        /// Equal symbols or no matches return 0 and record nothing; two series on the old symbol
        /// give two array entries and a result of 2.
        /// </summary>
        public int ReplaceSymbol(String oldSymbol, String newSymbol)
        {
            Param.NotNull(oldSymbol, newSymbol);
            
            if (oldSymbol == newSymbol)
            {
                return 0;
            }
            
            ReplacableSymbolDomObject []companions = FilterObjectsBySymbol(FindReplacableSymbolDomObjects(), new SymbolName(oldSymbol));
        
            if (companions.Length != 0)
            {
                // These are parallel arrays: entry i in both belongs to companions[i], so the
                // action can give each object back its own old name on undo. Each new entry is a
                // separate SymbolName with the same text.
                SymbolName[] oldSymbols = new SymbolName[companions.Length];
                SymbolName[] newSymbols = new SymbolName[companions.Length];
            
                for (int i = 0; i < companions.Length; ++i)
                {
                    oldSymbols[i] = companions[i].SymbolName;
                    newSymbols[i] = new SymbolName(newSymbol);
                }
        
                UndoBuffer.Get.Execute(new ReplaceSymbolInMultipleObjectsAction(companions, oldSymbols, newSymbols, myChartControl.Chart));
                // The starting position is built from the current time scale, and the target is
                // its last time, so the replaced data is shown from its end.
                UndoBuffer.Get.Execute(new ChangeReferenceTimeAction(myChartControl.Chart.TimeScale,  new TimeScalePosition(myChartControl.Chart.TimeScale), TimeScalePosition.LastTime));
            }
    
            return companions.Length;
        }

        #endregion
        #region ISymbolLinkClient Members

        /// <summary>
        /// Hides the inherited property with new. Both accessors pass straight to the base, so
        /// there is one stored value, whichever declaration is used.
        /// </summary>
        public new ESymbolLinkLevel SymbolLinkLevel
        {
            get { return base.SymbolLinkLevel; }
            set { base.SymbolLinkLevel = value; }
        }
        /// <summary>
        /// Puts linkedSymbol into the current chart. Null, blank and invalid input are ignored. A
        /// chart without main layer objects gets a new object, built from the text, added to its
        /// first layer; otherwise the first main object is replaced by one built from the text. Any
        /// exception while building or executing ends the method silently.
        /// </summary>
        public void ReceiveSymbolLink(String linkedSymbol)
        {
            if (linkedSymbol == null || linkedSymbol.Trim() == "")
            {
                return;
            }

            // Validation runs against myKit and prefers reading the text as a study or symbol. An
            // error result returns before the chart is touched.
            InputValidationResult inputValidationResult =
                 InputValidator.Validate(myKit, linkedSymbol, PreferWhat.STUDY_OR_SYMBOL);
            if (inputValidationResult.IsError)
            {
                return;
            }

            IList mainLayerObjects = LayerObjectFinder.GetMainLayerObjects(myChartControl.Chart, true, false);
            if (mainLayerObjects.Count == 0)
            {
                // Uses layer 0 of pane 0's layer group, so the chart must have at least one pane
                // with one layer. Colours come from that layer's group, and
                // GetNewPaneObjectColorWithAlternate applies only when firstLayer is null.
                Layer firstLayer = (Layer)((Pane)myChartControl.Chart.Panes[0]).LayerGroup.Layers[0];

                SerializedSaveable packagedObjects;
                try
                {
                    packagedObjects = CreateAndPackageLayerObjectFromExpression(linkedSymbol,
                        firstLayer != null ? firstLayer.LayerGroup.GetGoodObjectColorWithAlternate() : GetNewPaneObjectColorWithAlternate(), 
                        ChartsTemplate.GetPlotStyleDefaults());

                    myChartControl.Chart.ExecuteAction(
                        new AddNewObjectToExistingLayerAction(firstLayer, packagedObjects, linkedSymbol, true, myKit, myChartControl.Chart.TimeSeriesProperties));
                }
                catch (ExpressionException)
                {
                    //The above shouldn't normally happen, as inputValidationResult.IsError should be true in that case
                    return;
                }
                catch (Exception)
                {
                    //The above shouldn't normally happen, as inputValidationResult.IsError should be true in that case
                    return;
                }
            }
            else
            {
                // Only the first main object is replaced; any further main objects stay as they
                // are.
                LayerObject layerObject = (LayerObject)mainLayerObjects[0];
                VisualObject visualObject = layerObject.GetVisualObjects().Length != 0 ?
                  layerObject.GetVisualObjects()[0] : null;

                // The layer's value scale is read before the replacement and handed to
                // ExecuteAction together with the action.
                ValueScale originalValueScale = layerObject.Layer.ValueScale;

                // The replacement keeps the old look. It gets primary and alternate colour when
                // the first visual object offers both, only the primary colour when it is Colored
                // but not AlternateColored, and otherwise colours from the layer group. An object
                // that is AlternateColored but not Colored also falls back to the group colours.
                Colored colored = visualObject != null && visualObject is Colored ?
                  (Colored)visualObject : null;
                AlternateColored alternateColored = visualObject != null && visualObject is AlternateColored ?
                    (AlternateColored)visualObject : null;

                Color[] colors = null;

                if (colored != null)
                {
                    if (alternateColored != null)
                    {
                        colors = new Color[2];
                        colors[0] = colored.Color;
                        colors[1] = alternateColored.AlternateColor;
                    }
                    else
                    {
                        colors = new Color[1];
                        colors[0] = colored.Color;
                    }
                }
                else
                {
                    colors = layerObject.Layer.LayerGroup.GetGoodObjectColorWithAlternate();
                }

                SerializedSaveable packagedObjects;
                try
                {
                    // Unlike the add path, this overload also receives the layer object that is
                    // being replaced.
                    packagedObjects = CreateAndPackageLayerObjectFromExpression(linkedSymbol, colors, layerObject,
                        ChartsTemplate.GetPlotStyleDefaults());

                    myChartControl.Chart.ExecuteAction(new ReplaceObjectAction(layerObject,
                        packagedObjects, myChartControl.Chart, true), originalValueScale);
                }
                catch (ExpressionException)
                {
                    //The above shouldn't normally happen, as inputValidationResult.IsError should be true in that case
                    return;
                }
                catch (Exception)
                {
                    //The above shouldn't normally happen, as inputValidationResult.IsError should be true in that case
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// Undoable change of the global plot style defaults for one PlotStyle. Perform installs
        /// its settings and returns a new instance that holds the settings it replaced, so undo is
        /// the same kind of action with the old value, and redo swaps them back again.
        /// </summary>
        [Serializable]
        private class ChangePlotStyleDefaults : DoAndUndoUserAction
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
                // The previous settings must be read before the set. In the other order the
                // inverse action would carry the new settings, and undo would change nothing.
                AdditionalSettings previousSettings = ChartsTemplate.GetPlotStyleDefaultsFor(myPlotStyle);
                ChartsTemplate.SetPlotStyleDefaultsFor(myPlotStyle, mySettings);
                return new ChangePlotStyleDefaults(myPlotStyle, previousSettings);
            }

            public override string GetActionName()
            {
                return "Change Plot Style Defaults";
            }
        }

        #region Study Factory, used in DoubleDataSource and SingleDataSource

        /// <summary>
        /// Orders study factories by Description using String.CompareTo. Both arguments must be
        /// StudyFactory instances or the cast fails.
        /// </summary>
        private class StudyFactoryComparer : IComparer
        {
            public int Compare(Object x, Object y)
            {
                return (((StudyFactory)x).Description.CompareTo(((StudyFactory)y).Description));
            }
        }  

        /// <summary>
        /// Holds what is needed to add a study that takes two chart data sources: the inputs, the
        /// property names under which the creator expects them, the creator and the window. The
        /// unique name is read from the creator once, at construction. GetAction copies every field
        /// into a new DoubleDataSourceStudyFactoryAction.
        /// </summary>
        [Serializable]
        private class DoubleDataSourceStudyFactory : StudyFactory
        {
            [SerializeReferenceOnly]
            protected ChartDataSource myInput1;
            [SerializeReferenceOnly]
            protected ChartDataSource myInput2;
            protected StudyCreator myCreator;
            [SerializeReferenceOnly]
            protected ChartWindow myChart;
            protected String myInputPropertyName1;
            protected String myInputPropertyName2;
            protected String myUniqueName;
            protected String myDescription;

            [AppDomainLifetime]
            protected Kit myKit;

            public DoubleDataSourceStudyFactory(Kit kit, ChartDataSource input1, String inputPropertyName1, 
                ChartDataSource input2,
                String inputPropertyName2, StudyCreator creator, ChartWindow chart, String description)
            {
                myKit = kit;
                myInput1 = input1;
                myInputPropertyName1 = inputPropertyName1;
                myInput2 = input2;
                myInputPropertyName2 = inputPropertyName2;
                myCreator = creator;
                myChart = chart;
                myUniqueName = creator.GetUniqueName();
                myDescription = description;
            }
            public String UniqueName
            {
                get {return myUniqueName;}
            }

            public String Description
            {
                get {return myDescription;}
            }

            public StudyFactoryAction GetAction()
            {
                return new DoubleDataSourceStudyFactoryAction(myKit, myInput1, myInputPropertyName1, myInput2, myInputPropertyName2,
                    myCreator, myChart, myDescription);
            }
        }
      
        /// <summary>
        /// Action form of the two-input factory. The constructor requires a creator that places all
        /// studies in a separate pane. Performing it creates the studies, then uses the first pane
        /// whose layers hold no ChartDataSourceProvider, or appends a new pane when no pane
        /// qualifies.
        /// </summary>
        [Serializable]
        private class DoubleDataSourceStudyFactoryAction : DoubleDataSourceStudyFactory, ChartWindow.StudyFactoryAction, UserAction
        {
            public DoubleDataSourceStudyFactoryAction(Kit kit, ChartDataSource input1, String inputPropertyName1, 
                ChartDataSource input2,
                String inputPropertyName2, StudyCreator creator, ChartWindow chart, String description) 
                : base (kit, input1, inputPropertyName1, input2, inputPropertyName2, creator, chart, description)
            {
                Param.Check(creator.GetPlacement() == StudyPlacement2.AllToSeparatePane);
            }

            public String GetActionName()
            {
                return "Add " + myDescription;
            }

            public UndoAction PerformUserAction()
            {
                // Each input's reference count is raised before CreateStudies and lowered right
                // after it, so these calls leave the counts where they were.
                ChartDataSource input1 = myInput1;
                input1.IncrementRefCount();
                ChartDataSource input2 = myInput2;
                input2.IncrementRefCount();

                // The keys are the constructor's property names. If both names are equal, the
                // second input overwrites the first.
                ListDictionary dictionary = new ListDictionary();
                dictionary[myInputPropertyName1] = input1;
                dictionary[myInputPropertyName2] = input2;

                Chart chart = myChart.myChartControl.Chart;

                LayerObject[] newLayerObjects = myCreator.CreateStudies(dictionary, myKit, chart.TimeSeriesProperties);
                input1.DecrementRefCount();
                input2.DecrementRefCount();

                // The search stops at the first qualifying pane. The inner break only leaves one
                // layer's object loop; later layers are still scanned, but noDataSource stays
                // false. A pane with no objects qualifies.
                Pane targetPane = null;
                // Try to find a pane without data sources. If none found, create a new one.
                foreach (Pane pane in chart.Panes)
                {
                    bool noDataSource = true;
                    foreach (Layer layer in pane.LayerGroup.Layers)
                    {
                        foreach (LayerObject obj in layer.LayerObjects)
                        {
                            if (obj is ChartDataSourceProvider)
                            {
                                noDataSource = false;
                                break;
                            }
                        }                        
                    }
                    if (noDataSource)
                    {
                        targetPane = pane;
                        break;
                    }
                }
                if (targetPane != null)
                {
                    // The first study goes to the top layer. Each further study gets its own value
                    // scale and layer in that pane, so three studies add two layers, which are
                    // kept for undo. newLayerObjects must hold at least one study.
                    targetPane.LayerGroup.TopLayer.AddLayerObject(newLayerObjects[0]);
                    Layer[] layersCreatedForSecondaryObjects = new Layer[newLayerObjects.Length - 1];
                    for (int i = 1; i < newLayerObjects.Length; ++i)
                    {
                        ValueScaleControl newValueScale = new ValueScaleControl(targetPane.LayerGroup, chart.ChartColors);
                        targetPane.AddScale(newValueScale);
                        Layer newLayer = new Layer(newValueScale, chart);
                        targetPane.LayerGroup.AddLayer(newLayer, false);
                        layersCreatedForSecondaryObjects[i - 1] = newLayer;
                        newLayer.AddLayerObject(newLayerObjects[i]);
                    }

                    return new UndoAddLayerObjectsAndLayers(chart, new LayerObject[] { newLayerObjects[0]}, 
                        layersCreatedForSecondaryObjects, this, GetActionName());
                }
                else
                {
                    // Proportions are captured before the new pane exists, so undo can remove the
                    // last pane and restore the earlier sizes.
                    int[] proportions = chart.GetPaneProportions();
                    ChartWindow.NewPaneLayerObjectAdder.AddLayerObjectsToNewPane(chart, newLayerObjects);
                    
                    return new RemoveLastPaneUndoAction(chart, GetActionName(), proportions, this);
                }
            }
        }

        internal class NewPaneLayerObjectAdder
        {
            /// <summary>
            /// Appends one pane with its own layer group, then gives each object its own value
            /// scale and layer there, in array order. An empty array still appends a pane, with no
            /// layers.
            /// </summary>
            internal static void AddLayerObjectsToNewPane(Chart chart, LayerObject []layerObjects)
            {
                Pane newPane = chart.CreateAndAppendNewPane(0.7);
                LayerGroupControl newLayerGroup = new LayerGroupControl(chart.TimeScale, chart.SelectionManager, chart.ChartColors, chart);
                newPane.LayerGroup = newLayerGroup;

                foreach (LayerObject newLayerObject in layerObjects)
                {
                    ValueScaleControl newValueScale = new ValueScaleControl(newLayerGroup, chart.ChartColors);
                    newPane.AddScale(newValueScale);
                    Layer newLayer = new Layer(newValueScale, chart);
                    newLayerGroup.LayerGroup.AddLayer(newLayer, false);
                    newLayer.AddLayerObject(newLayerObject);
                }
            }

        }

        [Serializable]
        private partial class SingleDataSourceStudyFactory : StudyFactory
        {
            [SerializeReferenceOnly]
            protected ChartDataSource myInput;
            protected StudyCreator myCreator;
            [SerializeReferenceOnly]
            protected Layer myLayer;
            [SerializeReferenceOnly]
            protected ChartWindow myChart;
            protected String myInputPropertyName;
            protected String myUniqueName;
            protected String myDescription;
            [AppDomainLifetime]
            protected Kit myKit;
        }

        /// <summary>
        /// Builds one composite undoable action that removes every time scale object and every
        /// chart part that holds only analytics. Three passes decide what goes: first whole panes,
        /// then whole layers in the panes that stay, then single analytics objects in the layers
        /// that stay. Nothing is listed twice. When no layer anywhere holds non-analytics, one pane
        /// and one layer are spared, so the chart keeps a place to plot.
        /// </summary>
        [Serializable]
        private class RemoveAllAnalyticsAction : UserAction
        {
            [SerializeReferenceOnly]
            protected ChartWindow myChart;

            public RemoveAllAnalyticsAction(ChartWindow chart)
            {
                myChart = chart;
            }

            public String GetActionName()
            {
                return "Remove All Analytics";
            }

            public UndoAction PerformUserAction()
            {
                Chart chart = myChart.myChartControl.Chart;

                ArrayList compositeActions = new ArrayList();

                ArrayList emptyPanes = new ArrayList();
                ArrayList emptyLayers = new ArrayList();
                ArrayList analyticsLayerObjects = new ArrayList();

                bool hasNonAnalytics = false;

                // A group is removable when none of its layers reports HasNonAnalytics, which
                // includes a group with no layers.
                foreach (LayerGroup layerGroup in chart.LayerGroups)
                {
                    bool groupHasNonAnalytics = false;
                    foreach (Layer layer in layerGroup.Layers)
                    {
                        if (layer.HasNonAnalytics())
                        {
                            groupHasNonAnalytics = true;
                            hasNonAnalytics = true;
                            break;
                        }
                    }
                    if (!groupHasNonAnalytics)
                    {
                        emptyPanes.Add(layerGroup);
                    }
                }

                // Want one empty pane left if all panes will be empty.
                if (!hasNonAnalytics && emptyPanes.Count >= 1)
                {
                    // Dropping index 0 spares the first group. With three groups that hold only
                    // analytics, two are deleted.
                    emptyPanes.RemoveAt(0);
                }

                // Only groups that stay are scanned, so layers of deleted panes are not listed a
                // second time.
                foreach (LayerGroup layerGroup in chart.LayerGroups)
                {
                    if (!emptyPanes.Contains(layerGroup))
                    {
                        foreach (Layer layer in layerGroup.Layers)
                        {
                            if (!layer.HasNonAnalytics())
                            {
                                emptyLayers.Add(layer);
                            }
                        }
                    }
                }

                // Want one empty layer left if all layers will be empty.
                if (!hasNonAnalytics && emptyLayers.Count >= 1)
                {
                    // As with panes, the first analytics-only layer is spared.
                    emptyLayers.RemoveAt(0);
                }

                // Objects are gathered from every layer that stays, including the spared one, so
                // its analytics are still removed.
                foreach (LayerGroup layerGroup in chart.LayerGroups)
                {
                    if (!emptyPanes.Contains(layerGroup))
                    {
                        foreach (Layer layer in layerGroup.Layers)
                        {
                            if (!emptyLayers.Contains(layer))
                            {
                                foreach (LayerObject o in layer.AnalyticsLayerObjects)
                                {
                                    analyticsLayerObjects.Add(o);
                                }
                            }
                        }                        
                    }
                }

                // Time scale objects are removed whether or not any pane is removed.
                foreach (TimeScaleObject o in chart.TimeScale.TimeScaleObjects)
                {
                    compositeActions.Add(new DeleteTimeScaleObjectAction(o));
                }

                for (int i = emptyPanes.Count - 1; i >= 0; i--)
                {
                    // Panes are looked up from their layer groups now, while all of them still
                    // exist.
                    compositeActions.Add(new DeletePaneAction(chart, chart.GetPaneThatContains((LayerGroup)emptyPanes[i])));
                }

                for (int i = emptyLayers.Count - 1; i >= 0; i--)
                {
                    compositeActions.Add(new DeleteValueScaleAndAssociatedLayersAction(chart, ((Layer)emptyLayers[i]).ValueScale));
                }

                for (int i = analyticsLayerObjects.Count - 1; i >= 0; i--)
                {
                    compositeActions.Add(new DeleteLayerObjectAction((LayerObject)analyticsLayerObjects[i]));
                }              

                // The composite is performed here and its undo action is returned. The array
                // conversion requires every collected entry to be a UserAction.
                CompositeAction2 ret = new CompositeAction2(
                    (UserAction[])compositeActions.ToArray(typeof(UserAction)), "Remove All Analytics");

                return ret.PerformUserAction();            
            }
        }

        /// <summary>
        /// Replaces the current tab's chart with one built from a named user template; undo
        /// rebuilds the previous chart from a snapshot. Both Perform methods return this, so the
        /// object serves as its own undo and redo. If the template name is unknown, the snapshot is
        /// still taken but nothing is replaced.
        /// </summary>
        [Serializable]
        internal class ApplyTemplateToCurrentTabAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly]
            private ChartWindow myChartWindow;
            String myTemplateName;
            String myPlaceholderSymbol;
            PackagedObjects myPackagedPage;

            public ApplyTemplateToCurrentTabAction(ChartWindow chart, string templateName)
            {
                myChartWindow = chart;
                myTemplateName = templateName;
            }

            #region UserAction implementation

            public UndoAction PerformUserAction()
            {
                // The snapshot is retaken on each perform, so a redo after an undo saves the chart
                // that undo restored. Aggregation is written before the chart, and
                // PerformUndoAction reads it back in that order.
                myPackagedPage = UndoBuffer.Get.Serialize(
                    SaveableSerializer.Serialize(new Saveable[] { myChartWindow.myChartControl.Chart.TimeSeriesProperties.Aggregation, myChartWindow.myChartControl.Chart }, "ChartPageData"));

                if (ChartsTemplate.UserTemplates.ContainsKey(myTemplateName))
                {
                    ChartControl chartControl = myChartWindow.CreateChartControlFromUserTemplate(ChartsTemplate.UserTemplates[myTemplateName] as UserTemplate);

                    chartControl.Dock = DockStyle.Fill;

                    myChartWindow.ReplaceCurrentWithChartControl(chartControl);
                }
                
                return this;
            }

            /// <summary>
            /// Rebuilds the saved page. The XML part must open with a "ChartPageData" element whose
            /// first content is the aggregation. The graph part is read with CleanXmlFormatter. The
            /// context gets TimeSeriesProperties built from the restored aggregation, so
            /// deserialized objects use the snapshot's aggregation rather than the current one. The
            /// Kit must be present in the context that CreateContext returns.
            /// </summary>
            public UserAction PerformUndoAction()
            {
                ChartControl chartControl;
                SerializedSaveable restoredChartPage = (SerializedSaveable)UndoBuffer.Get.Deserialize(myPackagedPage);

                IDictionary context = myChartWindow.myChartControl.Chart.CreateContext();

                StringReader stringReader = new StringReader(restoredChartPage.HierarchicalPart);
                XmlTextReader xmlTextReader = new XmlTextReader(stringReader);
                // A null XmlResolver stops the reader from resolving external resources such as
                // DTDs. The first Read must succeed, or Param.Check fails.
                xmlTextReader.XmlResolver = null;
                Param.Check(xmlTextReader.Read());

                using (XmlReadBlock xmlReadBlock = new XmlReadBlock(xmlTextReader, "ChartPageData"))
                {
                    Aggregation aggregation =
                       new Aggregation(xmlTextReader);
                    MemoryStream memoryStream =
                        new MemoryStream(Encoding.UTF8.GetBytes(restoredChartPage.GraphPart));
                    IFormatter formatter = new CleanXmlFormatter();
                    ISurrogateSelector nonSerializedEventsSelector = new NonSerializedEventsSurrogateSelector();
                    ISurrogateSelector referenceCountedObjectsSelector = new RefCountedSurrogateSelector();
                    // The reference-counted selector is asked first; types it has no surrogate for
                    // fall through to the chained non-serialized-events selector.
                    referenceCountedObjectsSelector.ChainSelector(nonSerializedEventsSelector);
                    formatter.SurrogateSelector = referenceCountedObjectsSelector;

                    SimpleTimeSeriesProperties propsWithNewAggregation =
                      new SimpleTimeSeriesProperties(aggregation);

                    context["TimeSeriesProperties"] = propsWithNewAggregation;

                    formatter.Context = new StreamingContext(StreamingContextStates.All, context);

                    object[] graphs;
                    graphs = (object[])
                        formatter.Deserialize(memoryStream);
                    memoryStream.Close();

                    ObjectToIdAndBackMapImpl idMap =
                        new ObjectToIdAndBackMapImpl(graphs);
                    Kit kit = (Kit)context[typeof(Kit)];
                    Param.Check(kit != null);

                    // Warning: the following hard codes the expectation that
                    // the first object is a series of ChartPageControl
                    // serialization data.
                    chartControl = new ChartControl(kit, xmlTextReader, idMap, propsWithNewAggregation);
                    // The formatter is handed back to the undo buffer once deserialization is
                    // done.
                    UndoBuffer.Get.ReturnReadFormatter(formatter);

                }
                // The control is docked the same way as in PerformUserAction, so the restored
                // chart fills the tab just like the template chart did.
                chartControl.Dock = DockStyle.Fill;

                myChartWindow.ReplaceCurrentWithChartControl(chartControl);

                return this;
            }

            public string GetActionName()
            {
                return "Apply Charts Template";
            }

            #endregion
        }

        #endregion

    }
}
