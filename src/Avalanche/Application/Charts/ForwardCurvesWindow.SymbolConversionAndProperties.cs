/*
 * Builds the right-click menu for objects in the forward curves chart, turns chart contents into
 * symbol descriptions for data exchange, and creates or validates layer objects from expression
 * text. The context menu handler inspects the event source's type to find a layer object and value
 * scale, then adds property, edit, view, style, curve, study and scale items in a fixed order. The
 * conversion methods share one pattern: ProcessOneLayerObject sorts each object's short name into
 * symbol, aggregation-specific and non-aggregation-specific lists plus a combined list, and
 * GetResultingExpression turns those lists into one DESymbolInfo. Each ChartDataSource fetched
 * only to ask IsAggregationSpecific has its reference count decremented right after.
 * Expression-based creation serializes a temporary layer object and disposes it before returning.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using UtilityLibrary;
using UtilityLibrary.Menus;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace Avalanche.Application.Charts
{
    public partial class ForwardCurvesWindow : AvalancheFormBase, EditMenuUpdater, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, DalleZo.Avalanche.ISymbolEditReplacer
    {
        #region Override Methods
        #region Open Context Menu

        /// <summary>
        /// Collects menu items in display order; the source may be a visual object, a layer object,
        /// a time scale object or a layer group, and the type tests below run independently, so a
        /// source matching several types gets items from each branch.
        /// </summary>
        public void OnContextMenuOpenedByLayerGroup(ContextMenuOpenedEventArgs eventArgs)
        {
            object eventSource = eventArgs.EventSource;

            // Determine layerObject and valueScale
            // 
            LayerObject layerObject = null;
            // Stays null unless the source is a layer object, a visual object or a group with
            // exactly one layer, so the scale items below receive null for a time scale object or
            // a multi-layer group.
            ValueScale valueScale = null;
            LayerGroup layerGroup = null;
            if (eventSource is VisualObject || eventSource is LayerObject)
            {
                // A visual object is reduced to its owning layer object, so clicking a plot or its
                // owner gives the same properties and scale target.
                layerObject = (eventSource is VisualObject ? ((VisualObject)eventSource).Owner : eventSource as LayerObject);
                valueScale = layerObject.Layer.ValueScale;
            }
            else if (eventSource is LayerGroup)
            {
                // The main layer object of a group may be null, and that decides which view menu
                // branch runs further down.
                layerObject = LayerObjectFinder.GetMainLayerObject(eventSource, false);

                // A group with two layers has no single scale to offer, so valueScale is left
                // null; with one layer, that layer's scale is used.
                valueScale = ((LayerGroup)eventSource).Layers.Count == 1 ? (((LayerGroup)eventSource).Layers[0] as Layer).ValueScale : null;
            }

            eventArgs.Add(CreatePropertiesMenuItem(layerObject));
            eventArgs.Add(CreateBringToFrontMenuItem());
            eventArgs.Add(new MenuItem("-"));

            // The categorizer is filled by whichever create-and-categorize calls match the source
            // type, then wrapped into one Edit menu item.
            MenuItemCategorizer edit = CreateContextMenuCategorizer();

            if (eventSource is VisualObject || eventSource is LayerObject)
            {
                LayerObject obj = eventSource is VisualObject ? ((VisualObject)eventSource).Owner : eventSource as LayerObject;

                VisualObject visual = eventSource is VisualObject ? (VisualObject)eventSource : null;

                // The visual object is passed only when the user clicked a visual object directly;
                // for a layer object it is null.
                CreateAndCategorizeAllForObject(edit, obj, visual);
            }
            if (eventSource is TimeScaleObject)
            {
                TimeScaleObject timeScalObj = (TimeScaleObject)eventSource;


                CreateAndCategorizeAllForTimeScaleObject(edit, timeScalObj);
            }
            if (eventSource is LayerGroup)
            {
                layerGroup = (LayerGroup)eventSource;

                CreateAndCategorizeAllForLayerGroup(edit, layerGroup);
            }

            eventArgs.Add(CreateEditMenuItem(edit));

            // The three branches differ only in the second view source: the layer of the clicked
            // or main layer object, or the group itself when no layer object was found.
            if (eventSource is VisualObject || eventSource is LayerObject)
            {
                eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(layerObject),
                                                            CreateViewOtherMenuItem(layerObject.Layer, myChartControl.Chart) }, true));
            }
            else if (layerObject != null)
            {
                eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(layerObject),
                                                            CreateViewOtherMenuItem(layerObject.Layer, myChartControl.Chart) }, true));
            }
            else
            {
                eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(layerObject),
                                                            CreateViewOtherMenuItem(layerGroup, myChartControl.Chart) }, true));
            }
            eventArgs.Add(new MenuItem("-"));

            //Fonts
            if (eventSource is FontSizeable)
            {
                eventArgs.Add(CreateChangeFontSizeMenuItem(eventSource as FontSizeable));
            }


            //Colors
            Colored colored = eventSource is WithColored ? ((WithColored)eventSource).Colored : eventSource as Colored;

            // colored comes from the source's Colored property when the source wraps one,
            // otherwise from casting the source; it is null when neither applies.
            eventArgs.Add(CreateChangeColorMenuItem(colored));


            //PlotStyle
            eventArgs.Add(CreateChangePlotStyleMenuItem(layerObject as PlotOwner));

            // A source implementing both the line-width and line-style interfaces gets both items.
            if (eventSource is LineWidthConfigurablePlot)
            {
                LineWidthConfigurablePlot plot = (LineWidthConfigurablePlot)eventSource;

                eventArgs.Add(CreateChangeLineWidthMenuItem(plot));
            }

            if (eventSource is LineConfigurablePlot)
            {
                LineConfigurablePlot plot = (LineConfigurablePlot)eventSource;

                eventArgs.Add(CreateChangeLineStyleMenuItem(plot));
            }


            eventArgs.Add(new MenuItem("-"));

            eventArgs.Add(CreateAddForwardCurveMenuItem());
            eventArgs.Add(CreateAddForwardCurveSpreadMenuItem());
            eventArgs.Add(CreateModifyForwardCurveOrSpreadMenuItem());
            eventArgs.Add(new MenuItem("-"));
            eventArgs.Add(CreateAddStudyMenuItem());
            eventArgs.Add(CreateAddSeasonalMenuItem());
            eventArgs.Add(CreateAddSeasonalSpreadMenuItem());
            eventArgs.Add(CreateChangeToolMenuItem());
            eventArgs.Add(new MenuItem("-"));
            eventArgs.Add(CreateTrackingOptionsMenuItem());

            // Scale section 
            eventArgs.Add(CreateToggleAutoscaleMenuItem(valueScale));
            // All scale items take the valueScale found at the top of the method, which may be
            // null.
            eventArgs.Add(CreateLockScaleMenuItem(valueScale));
            eventArgs.Add(CreateEditScaleMenuItem(valueScale));
            eventArgs.Add(CreateToggleLogScaleMenuItem(valueScale));

            eventArgs.Add(new MenuItem("-"));

            // View section
            eventArgs.Add(CreateShowTabsMenuItem());
            eventArgs.Add(CreateShowChartHeadersMenuItem());
            eventArgs.Add(CreateAbbreviateHeadersMenuItem());
            eventArgs.Add(CreateShowSymbolDescriptionsMenuItem());

            // Window-specific menu items
            eventArgs.AddSeparated(GetWindowSpecificMenuItems());

            // Display settings is added last, after the separated block of window-specific items.
            eventArgs.Add(CreateDisplaySettingsMenuItem());
        }

        /// <summary>
        /// Changes the chart's aggregation through the undo buffer so it can be undone; an
        /// unchanged aggregation returns before Execute, so no undo entry is recorded.
        /// </summary>
        private void SetAggregation(DalleZo.Avalanche.TimeSeriesSuite.Aggregation ag)
        {
            DalleZo.Avalanche.TimeSeriesSuite.Aggregation oldAg = myChartControl.Chart.SimpleTimeSeriesProperties.Aggregation;

            if (oldAg == ag)
                return;

            // The old aggregation is passed along with the new one so the action can restore it,
            // and both appear in the undo description text.
            UndoBuffer.Get.Execute(new ChangeAggregationAction(this, ag, oldAg,
                "Change Aggregation from " + oldAg + " to " + ag));
        }

        #endregion
        #endregion
        #region Static helper methods

        /// <summary>
        /// Reads the minimum and maximum values currently drawn on a value scale by building a
        /// rendering context from a temporary Graphics of the scale's host; the Graphics is
        /// disposed in finally, even if the context call throws.
        /// </summary>
        static private DoubleRange GetCurrentDisplayedRange(ValueScale valueScale)
        {
            Graphics g = valueScale.Host.CreateGraphics();

            try
            {
                ValueScaleRenderingContext vsrc = valueScale.GetValueScaleRenderingContext(g, valueScale.Host.RenderingContext);

                return new DoubleRange(vsrc.MinValue, vsrc.MaxValue);
            }
            finally
            {
                g.Dispose();
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Returns true when any Symbol in any layer of the group has a SymbolName whose string
        /// form equals symbolName by ordinal, case-sensitive comparison; a null group counts as not
        /// containing it.
        /// </summary>
        private static bool IsSymbolAlreadyInLayerGroup(LayerGroup layerGroup, string symbolName)
        {
            if (layerGroup == null)
                return false;

            foreach (Layer layer in layerGroup.Layers)
                foreach (LayerObject layerObj in layer.LayerObjects)
                    if (layerObj is Symbol && ((Symbol)(layerObj)).SymbolName.ToString() == symbolName)
                        return true;

            return false;
        }

        /// <summary>
        /// Describes one layer object for data exchange using its long name. Symbols use the plain
        /// name in three fields; studies and data-source-based objects get a leading '=' removed
        /// and re-added, with the upper-cased aggregation prefixed when the data is aggregation
        /// specific. Other types give null.
        /// </summary>
        private DESymbolInfo ConvertLayerObjectToDESymbol(LayerObject layerObject, VisualObject visualObject)
        {
            string name = layerObject.GetLongName();
            // Upper-cased here, while GetResultingExpression uses the aggregation string
            // unchanged.
            string aggregationName = Aggregation.ToString().ToUpper();

            if (layerObject is Symbol)
            {
                return new DESymbolInfo(name, name, name, aggregationName);
            }

            if (layerObject is Study)
            {
                // Stripping first keeps the result from getting '==' when the long name already
                // starts with '='.
                if (name.StartsWith("="))
                    name = name.Substring(1);

                Study study = (Study)layerObject;

                // A plot of a multi-field study gets its field appended: study S, aggregation AGG
                // and field F give '=AGG:S.F'. If no field matches the plot, the result is
                // '=AGG:S'.
                if (visualObject is Plot && study.Fields.Length > 1)
                {
                    string fieldName = study.FindFieldNameByPlot((Plot)visualObject);

                    if (fieldName == null)
                    {
                        return new DESymbolInfo(null,
                            "=" + aggregationName + ":" + name,
                            "=" + name, aggregationName);
                    }
                    else
                    {
                        return new DESymbolInfo(null,
                            "=" + aggregationName + ":" + name + "." + fieldName,
                            "=" + name, aggregationName);
                    }
                }
                else
                {
                    return new DESymbolInfo(null, "=" + aggregationName + ":" + name, "=" + name, aggregationName);
                }
            }

            if (layerObject is ChartDataSourceLayerObject)
            {
                if (name.StartsWith("="))
                    name = name.Substring(1);

                ChartDataSource source = ((ChartDataSourceLayerObject)layerObject).GetChartDataSource();

                // Only this flag is kept, so the source fetched above is released on the next
                // line.
                bool isAggSpecific = source.IsAggregationSpecific();

                source.DecrementRefCount();

                // With aggregation AGG, an aggregation-specific name X becomes '=AGG:X' and any
                // other becomes '=X'; the third field is '=X' in both cases.
                return new DESymbolInfo(null, isAggSpecific ? "=" + aggregationName + ":" + name : "=" + name,
                    "=" + name, aggregationName);
            }

            // Same handling as the data source branch above, for seasonal objects.
            if (layerObject is SeasonalLayerObject)
            {
                if (name.StartsWith("="))
                    name = name.Substring(1);

                ChartDataSource source = ((SeasonalLayerObject)layerObject).GetChartDataSource();

                bool isAggSpecific = source.IsAggregationSpecific();

                source.DecrementRefCount();

                return new DESymbolInfo(null, isAggSpecific ? "=" + aggregationName + ":" + name : "=" + name,
                    "=" + name, aggregationName);
            }
            // Same handling again, for forward curve objects.
            if (layerObject is ForwardCurveLayerObject)
            {
                if (name.StartsWith("="))
                    name = name.Substring(1);

                ChartDataSource source = ((ForwardCurveLayerObject)layerObject).GetChartDataSource();

                bool isAggSpecific = source.IsAggregationSpecific();

                source.DecrementRefCount();

                return new DESymbolInfo(null, isAggSpecific ? "=" + aggregationName + ":" + name : "=" + name,
                    "=" + name, aggregationName);
            }

            // A layer object of any other type has no data exchange form.
            return null;
        }

        /// <summary>
        /// Puts one layer object's short name into the bucket for its kind and also appends it to
        /// all. Studies always count as aggregation specific; data-source, seasonal and forward
        /// curve objects are split by their source's flag. Objects of other types are added to no
        /// list.
        /// </summary>
        private static void ProcessOneLayerObject(LayerObject layerObject, ArrayList symbols, ArrayList aggSpecifics,
            ArrayList nonAggSpecifics, ArrayList all)
        {
            string name = layerObject.GetShortName();

            if (layerObject is Symbol)
            {
                symbols.Add(name);
                all.Add(name);
            }
            else if (layerObject is Study)
            {
                aggSpecifics.Add(name);
                all.Add(name);
            }
            else if (layerObject is ChartDataSourceLayerObject)
            {
                // The source is released as soon as its flag has been read, matching the other
                // branches.
                ChartDataSource source = ((ChartDataSourceLayerObject)layerObject).GetChartDataSource();

                bool isAggSpecific = source.IsAggregationSpecific();

                source.DecrementRefCount();

                if (isAggSpecific)
                {
                    aggSpecifics.Add(name);
                }
                else
                {
                    nonAggSpecifics.Add(name);
                }

                all.Add(name);
            }
            else if (layerObject is SeasonalLayerObject)
            {
                ChartDataSource source = ((SeasonalLayerObject)layerObject).GetChartDataSource();

                bool isAggSpecific = source.IsAggregationSpecific();

                source.DecrementRefCount();

                if (isAggSpecific)
                {
                    aggSpecifics.Add(name);
                }
                else
                {
                    nonAggSpecifics.Add(name);
                }

                all.Add(name);
            }
            else if (layerObject is ForwardCurveLayerObject)
            {
                ChartDataSource source = ((ForwardCurveLayerObject)layerObject).GetChartDataSource();

                bool isAggSpecific = source.IsAggregationSpecific();

                source.DecrementRefCount();

                if (isAggSpecific)
                {
                    aggSpecifics.Add(name);
                }
                else
                {
                    nonAggSpecifics.Add(name);
                }

                all.Add(name);
            }
        }

        /// <summary>
        /// Turns the buckets into one description. Nothing collected gives null; one item gives the
        /// same form ConvertLayerObjectToDESymbol would build, chosen by bucket; several items are
        /// joined with '|' and only the third field is set.
        /// </summary>
        private DESymbolInfo GetResultingExpression(ArrayList symbols, ArrayList aggSpecifics,
            ArrayList nonAggSpecifics, ArrayList all)
        {
            // Used without upper-casing, unlike ConvertLayerObjectToDESymbol.
            string currentAggregationString = Aggregation.ToString();

            if (all.Count == 0)
            {
                return null;
            }

            // With one item in all, one bucket also holds exactly that name, because
            // ProcessOneLayerObject adds to all only after adding to a bucket.
            if (all.Count == 1)
            {
                if (symbols.Count == 1)
                {
                    string sym = (string)symbols[0];

                    return new DESymbolInfo(sym, sym, sym, currentAggregationString);
                }
                else if (aggSpecifics.Count == 1)
                {
                    string sym = (string)aggSpecifics[0];

                    if (sym.StartsWith("="))
                        sym = sym.Substring(1);

                    // A single aggregation-specific name S with aggregation AGG gives '=AGG:S' and
                    // '=S'.
                    return new DESymbolInfo(null, "=" + currentAggregationString + ":" + sym, "=" + sym, currentAggregationString);
                }
                else if (nonAggSpecifics.Count == 1)
                {
                    string sym = (string)nonAggSpecifics[0];
                    if (sym.StartsWith("="))
                        sym = sym.Substring(1);

                    return new DESymbolInfo(null, "=" + sym, "=" + sym, currentAggregationString);
                }
                else
                {
                    Param.Check(false); // Shouldn't be reachable
                    return null;
                }
            }

            // Each name loses a leading '=' before joining; names 'A', '=B' and 'C' give '=A|B|C'.
            StringBuilder expression = new StringBuilder();

            string item = (string)all[0];
            if (item.StartsWith("="))
                item = item.Substring(1);

            expression.Append(item);

            for (int i = 1; i < all.Count; i++)
            {
                expression.Append('|');
                item = (string)all[i];
                if (item.StartsWith("="))
                    item = item.Substring(1);
                expression.Append(item);
            }

            return new DESymbolInfo(null, null, "=" + expression.ToString(), currentAggregationString);
        }

        /// <summary>
        /// Collects every object of one layer, in layer order, and combines them with
        /// GetResultingExpression.
        /// </summary>
        private DESymbolInfo ConvertLayerToDESymbol(Layer layer)
        {
            ArrayList symbols = new ArrayList();
            ArrayList aggSpecifics = new ArrayList();
            ArrayList nonAggSpecifics = new ArrayList();
            ArrayList all = new ArrayList();

            foreach (LayerObject layerObject in layer.LayerObjects)
            {
                ProcessOneLayerObject(layerObject, symbols, aggSpecifics, nonAggSpecifics, all);
            }

            return GetResultingExpression(symbols, aggSpecifics, nonAggSpecifics, all);
        }

        /// <summary>
        /// Same as ConvertLayerToDESymbol, walking every layer of the group in order.
        /// </summary>
        private DESymbolInfo ConvertLayerGroupToDESymbol(LayerGroup layerGroup)
        {
            ArrayList symbols = new ArrayList();
            ArrayList aggSpecifics = new ArrayList();
            ArrayList nonAggSpecifics = new ArrayList();
            ArrayList all = new ArrayList();

            foreach (Layer layer in layerGroup.Layers)
            {
                foreach (LayerObject layerObject in layer.LayerObjects)
                {
                    ProcessOneLayerObject(layerObject, symbols, aggSpecifics, nonAggSpecifics, all);
                }
            }

            return GetResultingExpression(symbols, aggSpecifics, nonAggSpecifics, all);
        }

        /// <summary>
        /// Walks every pane's layer group, then each layer and object, so a joined expression lists
        /// names in pane, layer and object order.
        /// </summary>
        private DESymbolInfo ConvertChartToDESymbol(Chart chart)
        {
            ArrayList symbols = new ArrayList();
            ArrayList aggSpecifics = new ArrayList();
            ArrayList nonAggSpecifics = new ArrayList();
            ArrayList all = new ArrayList();

            foreach (Pane pane in chart.Panes)
            {
                LayerGroup layerGroup = pane.LayerGroup;

                foreach (Layer layer in layerGroup.Layers)
                {
                    foreach (LayerObject layerObject in layer.LayerObjects)
                    {
                        ProcessOneLayerObject(layerObject, symbols, aggSpecifics, nonAggSpecifics, all);
                    }
                }
            }

            return GetResultingExpression(symbols, aggSpecifics, nonAggSpecifics, all);
        }

        /// <summary>
        /// Overload for creating a new object that replaces nothing, so no aggregation template or
        /// plot style is carried over.
        /// </summary>
        private SerializedSaveable CreateAndPackageLayerObjectFromExpression(string expression, Color[] colorwithAlternate, PlotStyleAdditionalSettings additionalCreationSettings)
        {
            return CreateAndPackageLayerObjectFromExpression(expression, colorwithAlternate, null, additionalCreationSettings);
        }

        /// <summary>
        /// Builds a layer object from expression text and returns it serialized. When replacing a
        /// Symbol whose source carries a time template, a child time series properties object with
        /// that template is used. The replaced object's plot style and additional settings are then
        /// copied across when they fit.
        /// </summary>
        private SerializedSaveable CreateAndPackageLayerObjectFromExpression(string expression, Color[] colorWithAlternate, LayerObject objectBeingReplaced, PlotStyleAdditionalSettings additionalCreationSettings)
        {
            FunctionCollection functions = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, myChartControl.Chart.TimeSeriesProperties);

            string newExpression = ExpressionConverter.UpdateExpression(expression, myKit);

            TimeSeriesProperties tsp = myChartControl.Chart.TimeSeriesProperties;

            // Swapping out the aggregation from a symbol selected in the EQL window
            //
            if (objectBeingReplaced != null && objectBeingReplaced is Symbol)
            {
                // Both the proxy and its inner source are counted references; each is decremented
                // below once the template has been read.
                ChartDataSourceProxy ic = ((Symbol)objectBeingReplaced).GetImbuedIdentity();
                ChartDataSource imbuedSource = ic.GetInner();

                if (imbuedSource != null && imbuedSource is SymbolChartDataSource && ((SymbolChartDataSource)imbuedSource).TimeTemplate != null)
                {
                    SimpleTimeSeriesProperties newTsp = new SimpleTimeSeriesProperties(tsp.Aggregation, ((SymbolChartDataSource)imbuedSource).TimeTemplate);

                    // The new properties object listens for changes to the chart's properties;
                    // removing the handler before adding it keeps it from being subscribed twice.
                    tsp.TimeSeriesPropertiesChangedEvent -= new TimeSeriesPropertiesChanged(newTsp.OnParentTimeSeriesPropertiesChanged);
                    tsp.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(newTsp.OnParentTimeSeriesPropertiesChanged);

                    tsp = newTsp;
                }

                if (imbuedSource != null)
                    imbuedSource.DecrementRefCount();
                ic.DecrementRefCount();
            }

            LayerObject layerObject = LayerObjectCreator.Create(functions, ScreenRenderingContext.Instance, newExpression,
                myKit, tsp, colorWithAlternate, additionalCreationSettings, myChartControl.Chart.IsStretched, false);

            // Read before the object is disposed, since the check that uses it comes after
            // disposal.
            bool hasFirstTime = layerObject.HasFirstTime;

            // Swapping out chart type to match a current object's type
            //
            if (objectBeingReplaced != null)
            {
                // The plot style is copied only when both objects have the same concrete type and
                // the new object lists that style among its compatible styles; otherwise the style
                // chosen at creation stays.
                if (layerObject.GetType() == objectBeingReplaced.GetType() &&
                    layerObject is PlotOwner && objectBeingReplaced is PlotOwner &&
                    Array.IndexOf<PlotStyle>(((PlotOwner)layerObject).CompatiblePlotStyles, ((PlotOwner)objectBeingReplaced).PlotStyle) != -1)
                {
                    ((PlotOwner)layerObject).PlotStyle = ((PlotOwner)objectBeingReplaced).PlotStyle;
                }

                if (layerObject is WithPlotStyleAdditionalSettings && objectBeingReplaced is WithPlotStyleAdditionalSettings)
                {
                    ((WithPlotStyleAdditionalSettings)layerObject).PlotStyleAdditionalSettings = ((WithPlotStyleAdditionalSettings)objectBeingReplaced).PlotStyleAdditionalSettings;
                }
            }

            // Serialized before disposal; only this serialized copy leaves the method.
            SerializedSaveable ss = SaveableSerializer.Serialize(new SaveableLayerObject(layerObject));

            layerObject.Dispose();

            // Checked after disposal so the temporary object is released even when the expression
            // is rejected.
            if (!hasFirstTime)
            {
                throw new ExpressionException("Can't add that type of object to window", new InputPosition(0, 0));
            }

            return ss;
        }

        /// <summary>
        /// Asks the chart's palette for a color and its alternate, passing an empty color array as
        /// input.
        /// </summary>
        private Color[] GetNewPaneObjectColorWithAlternate()
        {
            return myChartControl.Chart.ChartColors.GetGoodColorWithAlternate(new Color[0]);
        }

        /// <summary>
        /// Opens properties for a layer object: directly when the object has a dialog, otherwise
        /// through its only visual object when that one has a dialog, hosted in the layer group's
        /// host. Anything else reaches Param.Check(false).
        /// </summary>
        private void OpeningObjectWithAPropertiesDialog(LayerObject layerObject)
        {
            if (layerObject is ObjectWithAPropertiesDialog)
            {
                ObjectWithAPropertiesDialog objectWithAPropertiesDialog = (ObjectWithAPropertiesDialog)layerObject;

                ProcessObjectProperties(objectWithAPropertiesDialog);

                return;
            }

            VisualObject[] visualObjects = layerObject.GetVisualObjects();

            if (visualObjects.Length == 1 && visualObjects[0] is ObjectWithAPropertiesDialog)
            {
                // No argument is given to the dialog.
                ObjectWithAPropertiesDialogArgument arg = null;

                ((ObjectWithAPropertiesDialog)visualObjects[0]).ShowPropertiesDialog(layerObject.Layer.LayerGroup.Host, arg);

                return;
            }

            Param.Check(false); // Not reachable since it's assumed input is correct

        }

        /// <summary>
        /// Double-click dispatch: layer objects go through ProcessObjectProperties, while visual
        /// objects and time scale objects open their own dialog, hosted by the layer group or by
        /// the time scale's owner.
        /// </summary>
        private void OnDoubleClickedObjectWithAPropertiesDialog(ObjectWithAPropertiesDialog objectWithAPropertiesDialog)
        {
            if (objectWithAPropertiesDialog is LayerObject)
            {
                ProcessObjectProperties(objectWithAPropertiesDialog);
                return;
            }
            else if (objectWithAPropertiesDialog is VisualObject)
            {
                LayerObject layerObject = (objectWithAPropertiesDialog as VisualObject).Owner;

                ObjectWithAPropertiesDialogArgument arg = null;                

                objectWithAPropertiesDialog.ShowPropertiesDialog(layerObject.Layer.LayerGroup.Host, arg);

                return;
            }
            else if (objectWithAPropertiesDialog is TimeScaleObject)
            {
                TimeScaleObject timeScaleObject = (TimeScaleObject)objectWithAPropertiesDialog;

                ObjectWithAPropertiesDialogArgument arg = null;

                objectWithAPropertiesDialog.ShowPropertiesDialog(timeScaleObject.Owner.Host, arg);

                return;
            }

            Param.Check(false); // Not reachable since it's assumed input is correct
        }

        /// <summary>
        /// Creates a data source from expression text with the same function set and expression
        /// update used for layer objects, against the chart's own time series properties.
        /// </summary>
        private ChartDataSource CreateChartDataSourceFromExpression(string expression)
        {
            FunctionCollection functions = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, myChartControl.Chart.TimeSeriesProperties);

            string newExpression = ExpressionConverter.UpdateExpression(expression, myKit);

            return ChartDataSourceCreator.Create(functions, newExpression, myKit, myChartControl.Chart.TimeSeriesProperties, true);
        }

        /// <summary>
        /// Will try to cleanup and validate the expression
        /// </summary>
        /// <param name="expression">expression to clean and validate</param>
        /// <returns>true if expression is valid</returns>
        private bool ValidateExpression(ref string expression, Control c)
        {
            // expression may be rewritten through ref, so the caller keeps the cleaned text; the
            // aggregation-specific reading is preferred, and c is handed to the validator with the
            // hint.
            return InputValidator.UpdateValidateAndShowHint(myKit, ref expression, PreferWhat.PreferAggregationSpecific, c);
        }
        #endregion
    }        
}
