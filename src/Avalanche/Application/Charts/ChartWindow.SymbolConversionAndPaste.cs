/*
 * Builds the chart window's right-click menu and turns chart content into symbol or expression
 * descriptions for data exchange. It also pastes clipboard content over an existing plotted object
 * or into a new pane. The context-menu handler works out which layer object, value scale and layer
 * group the click refers to, then adds menu items in a fixed order. The conversion helpers either
 * convert one object directly or gather names from a layer, layer group or whole chart and merge
 * them into one expression. Pasting goes through the chart's action and undo machinery, so each
 * paste can be undone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters.Soap;
using System.Collections;
using System.Text;


using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using UtilityLibrary.Menus;
using Microsoft.Win32;

namespace Avalanche.Application.Charts
{
	public partial class ChartWindow : AvalancheFormBase, EditMenuUpdater, AddedToWorkspaceListener, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
	{
        #region Context Menu

        /// <summary>
        /// Items are added in a fixed visual order, with separators between groups. When the
        /// clicked object is not a plotted object, a layer or a layer group, the object-specific
        /// arguments below stay null and are passed on as null.
        /// </summary>
        public void OnContextMenuOpenedByLayerGroup(ContextMenuOpenedEventArgs eventArgs)
        {
            object currentObject = eventArgs.EventSource;
            LayerObject layerObject = null;
            ValueScale valueScale = null;
            LayerGroup layerGroup = null;

            // A visual object stands for its owning layer object. Either way, the value-scale menu
            // items act on the scale of the layer that object sits in.
            if (currentObject is VisualObject || currentObject is LayerObject)
            {
                layerObject = currentObject is VisualObject ? ((VisualObject)currentObject).Owner : currentObject as LayerObject;
                valueScale = layerObject.Layer.ValueScale;
            }
            else if (currentObject is LayerGroup)
            {
                // For a group, the scale items get a scale only when the group holds exactly one
                // layer. With two or more layers there is no single scale to act on, so they get
                // null.
                layerObject = LayerObjectFinder.GetMainLayerObject(currentObject, false);
                valueScale = ((LayerGroup)currentObject).Layers.Count == 1 ? (((LayerGroup)currentObject).Layers[0] as Layer).ValueScale : null;
            }

            eventArgs.Add(CreatePropertiesMenuItem(layerObject));
            eventArgs.Add(CreateBringToFrontMenuItem());
            eventArgs.Add(new MenuItem("-"));

            MenuItemCategorizer contextMenuCategorizer = CreateContextMenuCategorizer();

            // The Edit submenu is filled by category. Only the branches whose type tests match the
            // clicked object add entries, and more than one branch can apply if the object
            // implements several of these types.
            if (currentObject is VisualObject || currentObject is LayerObject)
            {
                LayerObject layerObj = currentObject is VisualObject ? ((VisualObject)currentObject).Owner : currentObject as LayerObject;
                VisualObject visualObject = currentObject is VisualObject ? (VisualObject)currentObject : null;
                CreateAndCategorizeAllForObject(contextMenuCategorizer, layerObj, visualObject);
            }

            if (currentObject is TimeScaleObject)
            {
                TimeScaleObject timeScaleObject = (TimeScaleObject)currentObject;
                CreateAndCategorizeAllForTimeScaleObject(contextMenuCategorizer, timeScaleObject);
            }

            if (currentObject is LayerGroup)
            {
                layerGroup = (LayerGroup)currentObject;
                CreateAndCategorizeAllForLayerGroup(contextMenuCategorizer, layerGroup);
            }

            eventArgs.Add(CreateEditMenuItem(contextMenuCategorizer));

            // The View submenu merges items for the object and its layer. When the click was on
            // something other than a plotted object or layer, the group branch is used only if no
            // main layer object was found. In that branch layerGroup is still null unless the
            // clicked object was a group.
            if (currentObject is VisualObject || currentObject is LayerObject)
            {
                eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(layerObject), CreateViewOtherMenuItem(layerObject.Layer, myChartControl.Chart) }, true));
            }
            else if (layerObject != null)
            {
                eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(layerObject), CreateViewOtherMenuItem(layerObject.Layer, myChartControl.Chart) }, true));
            }
            else
            {
                eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(layerObject), CreateViewOtherMenuItem(layerGroup, myChartControl.Chart) }, true));
            }

            eventArgs.Add(new MenuItem("-"));

            if (currentObject is FontSizeable)
            {
                eventArgs.Add(CreateChangeFontSizeMenuItem((FontSizeable)(currentObject)));
            }

            // The color target is taken from a wrapped Colored when the object exposes one;
            // otherwise the object itself is cast. A non-matching object yields null.
            Colored colored = (currentObject is WithColored)
                ? ((WithColored)currentObject).Colored
                : currentObject as Colored;
            eventArgs.Add(CreateChangeColorMenuItem(colored));
            eventArgs.Add(CreateChangeAlternateColorMenuItem(currentObject as AlternateColored));
            eventArgs.Add(CreateChangePlotStyleMenuItem(layerObject as PlotOwner));

            if (currentObject is LineWidthConfigurablePlot)
            {
                LineWidthConfigurablePlot lineWidthConfigurablePlot = (LineWidthConfigurablePlot)currentObject;
                eventArgs.Add(CreateChangeLineWidthMenuItem(lineWidthConfigurablePlot));
            }

            if (currentObject is LineConfigurablePlot)
            {
                LineConfigurablePlot lineConfigurablePlot = (LineConfigurablePlot)currentObject;
                eventArgs.Add(CreateChangeLineStyleMenuItem(lineConfigurablePlot));
            }

            eventArgs.Add(CreateGotoLastTimeMenuItem());
            eventArgs.Add(CreateAggregationsMenuItem());
            eventArgs.Add(CreateTimeTemplatesMenuItem());
            eventArgs.Add(new MenuItem("-"));
            eventArgs.Add(CreateAddStudyMenuItem());
            eventArgs.Add(CreateAddSeasonalMenuItem());
            eventArgs.Add(CreateAddSeasonalSpreadMenuItem());
            eventArgs.Add(CreateChangeToolMenuItem());
            eventArgs.Add(CreateRemoveAllAnalyticsMenuItem());
            eventArgs.Add(new MenuItem("-"));

            eventArgs.Add(CreateTrackingOptionsMenuItem());
            eventArgs.Add(CreateToggleAutoscaleMenuItem(valueScale));
            eventArgs.Add(CreateLockScaleMenuItem(valueScale));
            eventArgs.Add(CreateEditScaleMenuItem(valueScale));
            eventArgs.Add(CreateToggleLogScaleMenuItem(valueScale));
            eventArgs.Add(new MenuItem("-"));

            eventArgs.Add(CreateShowTabsMenuItem());
            eventArgs.Add(CreateShowChartHeadersMenuItem());
            eventArgs.Add(CreateAbbreviateHeadersMenuItem());
            eventArgs.Add(CreateShowSymbolDescriptionsMenuItem());
            eventArgs.Add(new MenuItem("-"));

            eventArgs.Add(CreateApplyTemplateMenuItem());
            eventArgs.Add(CreateSaveAsTemplateMenuItem());
            eventArgs.Add(CreateManageTemplatesMenuItem());

            // Window-specific items come from a virtual-style hook and are added with separation
            // from the fixed items above.
            eventArgs.AddSeparated(GetWindowSpecificMenuItems());

            eventArgs.Add(CreateDisplaySettingsMenuItem());
        }

        #endregion
        #region Operations

        /// <summary>
        /// Reads the scale's current visible minimum and maximum. It creates a Graphics from the
        /// scale's host to build a rendering context, and the using block disposes that Graphics
        /// after the values are copied out.
        /// </summary>
        private static DoubleRange GetCurrentDisplayedRange(ValueScale valueScale)
        {
            // Get the max and min values of the current scale.
            using (Graphics g = valueScale.Host.CreateGraphics())
            {
                ValueScaleRenderingContext valueScaleRenderingContext = valueScale.GetValueScaleRenderingContext(
                    g, valueScale.Host.RenderingContext);
                return new DoubleRange(valueScaleRenderingContext.MinValue, valueScaleRenderingContext.MaxValue);
            }
        }

        /// <summary>
        /// Delegates to the time scale's double-click handler with no event arguments. The button
        /// state is then refreshed, so it goes disabled if the scale now reports it sits on the
        /// last bar.
        /// </summary>
        private void GoToLastTime(object sender, EventArgs args)
        {
            TimeScale timeScale = myChartControl.Chart.TimeScale;
            timeScale.OnDoubleClick(null);
            UpdateGoToLastTimeEnablement(myChartControl.Chart);
        }

        /// <summary>
        /// The button is enabled exactly when the time scale is not positioned on its last bar.
        /// </summary>
        private void UpdateGoToLastTimeEnablement(Chart chart)
        {
            myGoToLastTimeButton.Enabled = !chart.TimeScale.IsPositionedOnLastBar();
        }

        #endregion Operations
        #region Paste Support and Proxy Buttons

        /// <summary>
        /// A null group contains nothing, so the answer is false. Otherwise only Symbol objects are
        /// checked, comparing their name text to symbolName with case-sensitive string equality.
        /// </summary>
        private static bool IsSymbolAlreadyInLayerGroup(LayerGroup layerGroup, string symbolName)
        {
            if (layerGroup == null)
            {
                return false;
            }

            foreach (Layer layer in layerGroup.Layers)
            {
                foreach (LayerObject layerObject in layer.LayerObjects)
                {
                    if (layerObject is Symbol && ((Symbol)layerObject).SymbolName.ToString() == symbolName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one data-exchange entry for a single clicked object. Symbols use their long name
        /// for the first three arguments. Derived objects get a null first argument, a second
        /// argument possibly prefixed with the upper-cased aggregation, and an "=name" third
        /// argument. Any other type yields null.
        /// </summary>
        private DESymbolInfo ConvertLayerObjectToDESymbol(LayerObject layerObject, VisualObject visualObject)
        {
            string layerObjectName = layerObject.GetLongName();
            string aggregation = Aggregation.ToString().ToUpper();
            if (layerObject is Symbol)
            {
                return new DESymbolInfo(layerObjectName, layerObjectName, layerObjectName, aggregation);
            }
            if (layerObject is Study)
            {
                // The long name may already carry a leading "="; it is stripped once so the
                // prefixes added below are not doubled.
                if (layerObjectName.StartsWith("="))
                {
                    layerObjectName = layerObjectName.Substring(1);
                }
                Study study = (Study)layerObject;
                // For a multi-field study clicked on one plot, the plot's field name is appended.
                // Example: with aggregation text "DAILY", name "=S" and field "F", the second
                // argument is "=DAILY:S.F" and the third is "=S". If no field matches the plot,
                // the result is the same as for the whole study.
                if (visualObject is Plot && study.Fields.Length > 1)
                {
                    string fieldName = study.FindFieldNameByPlot((Plot)visualObject);
                    if (fieldName == null)
                    {
                        return new DESymbolInfo(null, "=" + aggregation + ":" + layerObjectName, "=" + layerObjectName, aggregation);
                    }
                    else
                    {
                        return new DESymbolInfo(null, "=" + aggregation + ":" + layerObjectName + "." + fieldName, "=" + layerObjectName, aggregation);
                    }
                }
                else
                {
                    return new DESymbolInfo(null, "=" + aggregation + ":" + layerObjectName, "=" + layerObjectName, aggregation);
                }
            }
            if (layerObject is ChartDataSourceLayerObject)
            {
                if (layerObjectName.StartsWith("="))
                {
                    layerObjectName = layerObjectName.Substring(1);
                }
                bool isAggNeutral;
                // The data source is queried once and its reference count is decremented straight
                // away, so this method keeps no reference to it. When the query returns true the
                // aggregation prefix is added; otherwise the second argument is just "=name".
                ChartDataSource chartDataSource = ((ChartDataSourceLayerObject)layerObject).GetChartDataSource();
                isAggNeutral = chartDataSource.IsAggregationSpecific();
                chartDataSource.DecrementRefCount();
                return new DESymbolInfo(null, isAggNeutral ? "=" + aggregation + ":" + layerObjectName : "=" + layerObjectName, "=" + layerObjectName, aggregation);
            }
            if (layerObject is SeasonalLayerObject)
            {
                if (layerObjectName.StartsWith("="))
                {
                    layerObjectName = layerObjectName.Substring(1);
                }
                bool isAggNeutral;
                ChartDataSource chartDataSource = ((SeasonalLayerObject)layerObject).GetChartDataSource();
                isAggNeutral = chartDataSource.IsAggregationSpecific();
                chartDataSource.DecrementRefCount();
                return new DESymbolInfo(null, isAggNeutral ? "=" + aggregation + ":" + layerObjectName : "=" + layerObjectName, "=" + layerObjectName, aggregation);
            }
            if (layerObject is ForwardCurveLayerObject)
            {
                if (layerObjectName.StartsWith("="))
                {
                    layerObjectName = layerObjectName.Substring(1);
                }
                bool isAggNeutral;
                ChartDataSource chartDataSource = ((ForwardCurveLayerObject)layerObject).GetChartDataSource();
                isAggNeutral = chartDataSource.IsAggregationSpecific();
                chartDataSource.DecrementRefCount();
                return new DESymbolInfo(null, isAggNeutral ? "=" + aggregation + ":" + layerObjectName : "=" + layerObjectName, "=" + layerObjectName, aggregation);
            }
            return null;
        }

        /// <summary>
        /// Sorts one object's short name into buckets. Every Symbol, Study and data-source-backed
        /// object lands in "all" and in exactly one of symbols, aggSpecifics or nonAggSpecifics.
        /// Objects of other types are skipped entirely. GetResultingExpression relies on this
        /// one-bucket rule.
        /// </summary>
        private static void ProcessOneLayerObject(LayerObject layerObject, ArrayList symbols, ArrayList aggSpecifics, ArrayList nonAggSpecifics, ArrayList all)
        {
            string shortName = layerObject.GetShortName();
            if (layerObject is Symbol)
            {
                symbols.Add(shortName);
                all.Add(shortName);
            }
            else if (layerObject is Study)
            {
                aggSpecifics.Add(shortName);
                all.Add(shortName);
            }
            else if (layerObject is ChartDataSourceLayerObject)
            {
                bool isAggNeutral;
                // As in ConvertLayerObjectToDESymbol, the source is released right after the
                // single IsAggregationSpecific query. A true result puts the name in aggSpecifics.
                ChartDataSource chartDataSource = ((ChartDataSourceLayerObject)layerObject).GetChartDataSource();
                isAggNeutral = chartDataSource.IsAggregationSpecific();
                chartDataSource.DecrementRefCount();
                if (isAggNeutral)
                {
                    aggSpecifics.Add(shortName);
                }
                else
                {
                    nonAggSpecifics.Add(shortName);
                }
                all.Add(shortName);
            }
            else if (layerObject is SeasonalLayerObject)
            {
                bool isAggNeutral;
                ChartDataSource chartDataSource = ((SeasonalLayerObject)layerObject).GetChartDataSource();
                isAggNeutral = chartDataSource.IsAggregationSpecific();
                chartDataSource.DecrementRefCount();
                if (isAggNeutral)
                {
                    aggSpecifics.Add(shortName);
                }
                else
                {
                    nonAggSpecifics.Add(shortName);
                }
                all.Add(shortName);
            }
            else if (layerObject is ForwardCurveLayerObject)
            {
                bool isAggNeutral;
                ChartDataSource chartDataSource = ((ForwardCurveLayerObject)layerObject).GetChartDataSource();
                isAggNeutral = chartDataSource.IsAggregationSpecific();
                chartDataSource.DecrementRefCount();
                if (isAggNeutral)
                {
                    aggSpecifics.Add(shortName);
                }
                else
                {
                    nonAggSpecifics.Add(shortName);
                }
                all.Add(shortName);
            }
        }

        /// <summary>
        /// Merges the collected buckets. An empty "all" gives null. A single entry is converted by
        /// whichever bucket holds it, with the aggregation's ToString text as prefix where needed.
        /// Two or more entries are joined into one expression with no first or second argument.
        /// </summary>
        private DESymbolInfo GetResultingExpression(ArrayList symbols, ArrayList aggSpecifics, ArrayList nonAggSpecifics, ArrayList all)
        {
            string aggregation = Aggregation.ToString();
            if (all.Count == 0)
            {
                return null;
            }
            else if (all.Count == 1)
            {
                if (symbols.Count == 1)
                {
                    string symbolName = (string)symbols[0];
                    return new DESymbolInfo(symbolName, symbolName, symbolName, aggregation);
                }
                else if (aggSpecifics.Count == 1)
                {
                    string agg = (string)aggSpecifics[0];
                    if (agg.StartsWith("="))
                    {
                        agg = agg.Substring(1);
                    }
                    return new DESymbolInfo(null, "=" + aggregation + ":" + agg, "=" + agg, aggregation);
                }
                else if (nonAggSpecifics.Count == 1)
                {
                    string nonAgg = (string)nonAggSpecifics[0];
                    if (nonAgg.StartsWith("="))
                    {
                        nonAgg = nonAgg.Substring(1);
                    }
                    return new DESymbolInfo(null, "=" + nonAgg, "=" + nonAgg, aggregation);
                }
                else
                {
                    // Given the one-bucket rule in ProcessOneLayerObject, a single entry is always
                    // in one of the three lists, so this branch only fires if the lists were
                    // filled some other way.
                    Param.Check(false);
                    return null;
                }
            }
            else
            {
                // Each name loses one leading "=" and the names are joined with '|' in collection
                // order. Example: all = ["A", "=B", "C"] gives the third argument "=A|B|C".
                StringBuilder layerObjectNames = new StringBuilder();
                string sAll = (string)all[0];
                if (sAll.StartsWith("="))
                {
                    sAll = sAll.Substring(1);
                }
                layerObjectNames.Append(sAll);
                for (int i = 1; i < all.Count; ++i)
                {
                    layerObjectNames.Append('|');
                    sAll = (string)all[i];
                    if (sAll.StartsWith("="))
                    {
                        sAll = sAll.Substring(1);
                    }
                    layerObjectNames.Append(sAll);
                }
                return new DESymbolInfo(null, null, "=" + layerObjectNames, aggregation);
            }
        }

        /// <summary>
        /// Collects every object of one layer in its stored order and merges them as described in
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
        /// Same as ConvertLayerToDESymbol but across all layers of the group, layer by layer. The
        /// joined order follows the layer order, then the object order within each layer.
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
        /// Covers the whole chart by walking panes, then each pane's layers, then their objects.
        /// The order of names in a multi-object result follows that nesting.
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
        /// Replaces one plotted object with clipboard content through an undoable
        /// ReplaceObjectAction on the object's own value scale. A packaged layer object takes
        /// precedence over symbol names. If the clipboard holds neither, nothing happens.
        /// </summary>
        private void PasteOverLayerObject(LayerObject layerObject)
        {
            ValueScale valueScale = layerObject.Layer.ValueScale;
            // Colors are carried over from the object's first visual part: the main color, and the
            // alternate only if that part also supports one. When there is no colored part, the
            // layer group picks a color pair instead. These colors are used only on the
            // symbol-name path.
            VisualObject plot = (layerObject.GetVisualObjects().Length != 0) ? layerObject.GetVisualObjects()[0] : null;
            Colored colored = (plot != null && plot is Colored) ? (Colored)plot : null;
            AlternateColored alternateColored = (plot != null && plot is AlternateColored) ? (AlternateColored)plot : null;
            Color[] colorWithAlternate = null;

            if (colored != null)
            {
                if (alternateColored != null)
                {
                    colorWithAlternate = new Color[] { colored.Color, alternateColored.AlternateColor };
                }
                else
                {
                    colorWithAlternate = new Color[] { colored.Color };
                }
            }
            else
            {
                colorWithAlternate = layerObject.Layer.LayerGroup.GetGoodObjectColorWithAlternate();
            }

            if (ClipboardSupport.IsLayerObjectInClipboard())
            {
                myChartControl.Chart.ExecuteAction(new ReplaceObjectAction(layerObject, ClipboardSupport.PackagedLayerObjectInClipboard(), myChartControl.Chart), valueScale);
                return;
            }

            if (ClipboardSupport.AreSymbolNamesInClipboard())
            {
                DESymbols symbols = ClipboardSupport.SymbolNamesInClipboard();
                // Exactly one symbol is expected here; the check enforces that before index 0 is
                // read.
                Param.Check(symbols.Count == 1);
                string expression = symbols[0].ChartExpression;
                try
                {
                    // Note: Don't convert the expression by calling ExpressionConverter.UpdateExpression() here.  We don't want the
                    // conversion to be done if the expression fails to parse.
                    SerializedSaveable packagedLayerObject = CreateAndPackageLayerObjectFromExpression(
                        expression, colorWithAlternate,
                        layerObject, ChartsTemplate.GetPlotStyleDefaults());
                    myChartControl.Chart.ExecuteAction(new ReplaceObjectAction(layerObject, packagedLayerObject, myChartControl.Chart), valueScale);
                }
                catch (ExpressionException ex)
                {
                    SymbolCreationErrorDialog errorDialog = new SymbolCreationErrorDialog();
                    errorDialog.AddExpressionException(ex, expression);
                    errorDialog.ShowDialog(this);
                    errorDialog.Dispose();
                }
                return;
            }
        }

        /// <summary>
        /// Convenience overload for creating a new object that replaces nothing, so no plot style
        /// or time template is inherited.
        /// </summary>
        private SerializedSaveable CreateAndPackageLayerObjectFromExpression(
            string expression,
            Color[] colorwithAlternate,
            PlotStyleAdditionalSettings additionalCreationSettings)
        {
            return CreateAndPackageLayerObjectFromExpression(expression, colorwithAlternate, null, additionalCreationSettings);
        }

        /// <summary>
        /// Turns an expression into a serialized layer object. The expression is converted first,
        /// then built against time-series properties that follow the chart. When
        /// objectBeingReplaced is given, some of its display settings are inherited. The live
        /// object is disposed after serialization, so callers only ever receive the package.
        /// </summary>
        private SerializedSaveable CreateAndPackageLayerObjectFromExpression(
            string expression,
            Color[] colorWithAlternate,
            LayerObject objectBeingReplaced,
            PlotStyleAdditionalSettings additionalCreationSettings)
        {
            string convertedExpression = ExpressionConverter.UpdateExpression(expression, myKit);

            TimeSeriesProperties tsProps = myChartControl.Chart.TimeSeriesProperties;
            // A custom time template on a replaced Symbol is kept by combining it with the chart's
            // aggregation. The new properties object listens for changes on the chart's
            // properties. Removing the handler before adding it keeps it attached at most once.
            if (objectBeingReplaced != null && objectBeingReplaced is Symbol) // Override any custom time templates on the symbol being edited to match the chart.
            {
                using (ChartDataSourceProxy cdsp = ((Symbol)objectBeingReplaced).GetImbuedIdentity())
                {
                    ChartDataSource cds = cdsp.GetInner();
                    if (cds != null && cds is SymbolChartDataSource && ((SymbolChartDataSource)cds).TimeTemplate != null)
                    {
                        SimpleTimeSeriesProperties stsp = new SimpleTimeSeriesProperties(tsProps.Aggregation, ((SymbolChartDataSource)cds).TimeTemplate);
                        tsProps.TimeSeriesPropertiesChangedEvent -= stsp.OnParentTimeSeriesPropertiesChanged;
                        tsProps.TimeSeriesPropertiesChangedEvent += stsp.OnParentTimeSeriesPropertiesChanged;
                        tsProps = stsp;
                    }
                    // GetInner's result has its reference count decremented here; the proxy itself
                    // is disposed by the using block.
                    if (cds != null)
                        cds.DecrementRefCount();
                }
            }
            tsProps = new ExpressionTimeSeriesPropertiesProxy(tsProps);

            FunctionCollection functions = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, tsProps);
            LayerObject layerObject = LayerObjectCreator.Create(functions, ScreenRenderingContext.Instance, convertedExpression,
                myKit, tsProps, colorWithAlternate, additionalCreationSettings, myChartControl.Chart.IsStretched, false);

            // The old plot style carries over only when both objects have the same runtime type,
            // both own plots, and the new object lists that style among its compatible ones.
            // Otherwise the style chosen at creation stays.
            if (objectBeingReplaced != null)
            {
                if (layerObject.GetType() == objectBeingReplaced.GetType() &&
                    layerObject is PlotOwner &&
                    objectBeingReplaced is PlotOwner &&
                    Array.IndexOf<PlotStyle>(((PlotOwner)layerObject).CompatiblePlotStyles, ((PlotOwner)objectBeingReplaced).PlotStyle) != -1)
                {
                    ((PlotOwner)layerObject).PlotStyle = ((PlotOwner)objectBeingReplaced).PlotStyle;
                }
                // When both objects support additional settings, the old object's settings replace
                // the additionalCreationSettings used at creation.
                if (layerObject is WithPlotStyleAdditionalSettings && objectBeingReplaced is WithPlotStyleAdditionalSettings)
                {
                    ((WithPlotStyleAdditionalSettings)layerObject).PlotStyleAdditionalSettings = ((WithPlotStyleAdditionalSettings)objectBeingReplaced).PlotStyleAdditionalSettings;
                }
            }

            SerializedSaveable packagedLayerObject = SaveableSerializer.Serialize(new SaveableLayerObject(layerObject));
            layerObject.Dispose();
            return packagedLayerObject;
        }

        /// <summary>
        /// Asks the chart's palette for a color pair, passing an empty array as the list of colors
        /// already in use.
        /// </summary>
        private Color[] GetNewPaneObjectColorWithAlternate()
        {
            return myChartControl.Chart.ChartColors.GetGoodColorWithAlternate(new Color[0]);
        }


        /// <summary>
        /// Does nothing unless a packaged layer is on the clipboard. The paste is always executed
        /// through the undo buffer.
        /// </summary>
        private void OnPasteLayerToNewPane(object sender, EventArgs e)
        {
            if (ClipboardSupport.IsLayerInClipboard())
            {
                SerializedSaveable packagedLayer = ClipboardSupport.PackagedLayerInClipboard();
                UserAction userAction = new AddLayerToNewPaneAction(myChartControl.Chart, packagedLayer, true);
                // If the chart reports an empty layer in a new pane, the add and the deletion of
                // the pane holding that layer are grouped into one composite action named after
                // the add. A single undo then reverts both; otherwise the add action runs on its
                // own.
                Layer layer = myChartControl.Chart.FindEmptyLayerInNewPane(true);
                if (layer != null)
                {
                    int index = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(layer.LayerGroup);
                    Pane pane = (Pane)myChartControl.Chart.Panes[index];
                    CompositeAction ca = new CompositeAction(userAction.GetActionName());
                    ca.AddUserAction(userAction);
                    ca.AddUserAction(new DeletePaneAction(myChartControl.Chart, pane));
                    UndoBuffer.Get.Execute(ca);
                }
                else
                {
                    UndoBuffer.Get.Execute(userAction);
                }
            }
        }

        #endregion Paste Support and Proxy Buttons
    }

}
