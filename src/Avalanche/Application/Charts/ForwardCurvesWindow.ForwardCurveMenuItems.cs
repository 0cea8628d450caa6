/*
 * Builds the context-menu entries of the forward-curves chart window and carries out the actions
 * behind them: adding forward curves or curve spreads to a layer, and modifying them later. Menu
 * builders read the chart's current selection and time-series aggregation to decide whether each
 * entry is enabled. The click handlers then resolve the same selection to a target layer or pane
 * and run a wizard dialog. Accepted wizard results are applied through UndoBuffer as one composite
 * action each, so a whole add or modify can be undone in one step. The last step of each is a
 * ChangeGenerationSettings action that stores the wizard's settings on the layer.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using UtilityLibrary;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Serialization.CleanXml;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.Utility;

namespace Avalanche.Application.Charts
{
    public partial class ForwardCurvesWindow : AvalancheFormBase, EditMenuUpdater, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer
    {
        #region Menu helpers

        /// <summary>
        /// Returns a disabled "Change Color" item when there is nothing colorable; otherwise it
        /// gets a submenu holding one owner-drawn entry per palette color.
        /// </summary>
        private MenuItem CreateChangeColorMenuItem(Colored colored)
        {
            MenuItem result = new MenuItem("Change Color");
            // A null argument and an object whose IsColored is false are treated alike: the item
            // stays in the menu but is greyed out.
            if (colored == null || !colored.IsColored)
            {
                result.Enabled = false;
            }
            else
            {
                // The palette has 48 entries, written as eight groups of six; the layout loop
                // below depends on that grouping.
                Color[] colors = new Color[]
                {
                    Color.FromArgb(255, 255, 255),
                    Color.FromArgb(224, 224, 224),
                    Color.FromArgb(192, 192, 192),
                    Color.FromArgb(128, 128, 128),
                    Color.FromArgb(64, 64, 64),
                    Color.FromArgb(0, 0, 0),

                    Color.FromArgb(255, 192, 192),
                    Color.FromArgb(255, 128, 128),
                    Color.FromArgb(255, 0, 0),
                    Color.FromArgb(192, 0, 0),
                    Color.FromArgb(128, 0, 0),
                    Color.FromArgb(64, 0, 0),

                    Color.FromArgb(255, 224, 192),
                    Color.FromArgb(255, 192, 128),
                    Color.FromArgb(255, 128, 0),
                    Color.FromArgb(192, 64, 0),
                    Color.FromArgb(128, 64, 0),
                    Color.FromArgb(128, 64, 64),

                    Color.FromArgb(255, 255, 192),
                    Color.FromArgb(255, 255, 128),
                    Color.FromArgb(255, 255, 0),
                    Color.FromArgb(192, 192, 0),
                    Color.FromArgb(128, 128, 0),
                    Color.FromArgb(64, 64, 0),

                    Color.FromArgb(192, 255, 192),
                    Color.FromArgb(128, 255, 128),
                    Color.FromArgb(0, 255, 0),
                    Color.FromArgb(0, 192, 0),
                    Color.FromArgb(0, 128, 0),
                    Color.FromArgb(0, 64, 0),

                    Color.FromArgb(192, 255, 255),
                    Color.FromArgb(128, 255, 255),
                    Color.FromArgb(0, 255, 255),
                    Color.FromArgb(0, 192, 192),
                    Color.FromArgb(0, 128, 128),
                    Color.FromArgb(0, 64, 64),

                    Color.FromArgb(192, 192, 255),
                    Color.FromArgb(128, 128, 255),
                    Color.FromArgb(0, 0, 255),
                    Color.FromArgb(0, 0, 192),
                    Color.FromArgb(0, 0, 128),
                    Color.FromArgb(0, 0, 64),

                    Color.FromArgb(255, 192, 255),
                    Color.FromArgb(255, 128, 255),
                    Color.FromArgb(255, 0, 255),
                    Color.FromArgb(192, 0, 192),
                    Color.FromArgb(128, 0, 128),
                    Color.FromArgb(64, 0, 64),
                };

                // i counts entries so that every sixth one can start a new menu column.
                int i = 0;
                foreach (Color color in colors)
                {
                    // The item text is the color's ARGB value as a decimal string; the owner-draw
                    // handlers attached next decide how the entry is painted.
                    MenuItem item = new MenuItemWithErrorHandling(color.ToArgb().ToString(), OnColorSelectedFromContextMenu);
                    item.OwnerDraw = true;
                    item.MeasureItem += new MeasureItemEventHandler(MeasureItemEventHandler);
                    item.DrawItem += new DrawItemEventHandler(DrawColorItemEventHandler);
                    // Break is true for indices 0, 6, 12, … 42, so the 48 colors appear as 8
                    // columns of 6, one column per group.
                    item.Break = (i++ % 6 == 0);
                    result.MenuItems.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the fixed font sizes as a submenu and ticks the one matching the current size; a
        /// null target gives a disabled item.
        /// </summary>
        private MenuItem CreateChangeFontSizeMenuItem(FontSizeable textItem)
        {
            MenuItem result = new MenuItem("Change Text Size");

            if (textItem == null)
            {
                result.Enabled = false;
            }
            else
            {

                // There are 17 sizes from 5 to 72; any other current size (say 11) leaves no entry
                // ticked.
                int[] fontSizes = new int[] { 5, 6, 7, 8, 9, 10, 12, 14, 16, 18, 20, 24, 26, 28, 36, 48, 72 };
                foreach (int fontSize in fontSizes)
                {
                    MenuItem item = new MenuItemWithErrorHandling(fontSize.ToString(), OnFontSizeSelectedFromContextMenu);
                    // Comparison is exact, so at most one entry is checked because the list has no
                    // duplicates.
                    if (textItem.FontSize == fontSize) item.Checked = true;

                    result.MenuItems.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Only creates the labelled item; the submenu and its enabled state come from
        /// PopulateChangeLineWidthMenuItem.
        /// </summary>
        private MenuItem CreateChangeLineWidthMenuItem(LineWidthConfigurablePlot plot)
        {
            MenuItem result = new MenuItem("Change Line Width");
            PopulateChangeLineWidthMenuItem(result, plot);
            return result;
        }

        /// <summary>
        /// Same pattern as the line-width item: the populate helper fills and configures the item.
        /// </summary>
        private MenuItem CreateChangeLineStyleMenuItem(LineConfigurablePlot plot)
        {
            MenuItem result = new MenuItem("Change Line Style");
            PopulateChangeLineStyleMenuItem(result, plot);
            return result;
        }

        /// <summary>
        /// FillStudiesMenu supplies the submenu entries of "Add Study".
        /// </summary>
        private MenuItem CreateAddStudyMenuItem()
        {
            MenuItem add = new MenuItem("Add Study");
            FillStudiesMenu(add);
            return add;
        }

        /// <summary>
        /// creates a new menu item for modifying the forward curve or spread
        /// </summary>
        private MenuItem CreateModifyForwardCurveOrSpreadMenuItem()
        {
            // Forward curves can only be modified under daily, weekly or monthly aggregation; any
            // other aggregation disables the item.
            Aggregation agg = myChartControl.Chart.TimeSeriesProperties.Aggregation;
            bool aggSupports = agg == Aggregation.Daily || agg == Aggregation.Monthly || agg == Aggregation.Weekly;
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            Layer targetLayer = null;
            // Selection is mapped to a layer: a visual object gives its owner's layer, a value
            // scale its first layer.
            if (selectedObject is VisualObject) targetLayer = ((VisualObject)selectedObject).Owner.Layer;
            else if (selectedObject is ValueScale) targetLayer = (Layer)((ValueScale)selectedObject).Layers[0];
            else if (selectedObject is LayerGroup)
            {
                LayerGroup lg = (LayerGroup)selectedObject;
                // A layer group only counts when it holds exactly one layer, otherwise the target
                // would be ambiguous and stays null.
                if (lg.Layers.Count == 1) targetLayer = (Layer)lg.Layers[0];
            }
            else if (selectedObject is TimeScale && myChartControl.Chart.Panes.Count == 1)
            {
                // A selected time scale picks a layer only when the chart has exactly one pane
                // whose group has exactly one layer.
                LayerGroup lg = ((Pane)myChartControl.Chart.Panes[0]).LayerGroup;
                if (lg.Layers.Count == 1) targetLayer = (Layer)lg.Layers[0];
            }

            GenerationSettings gs = targetLayer != null ? targetLayer.GenerationSettings : null;

            // The label names the settings when found, for example "Modify <name>..."; without
            // settings it reads "Modify...".
            MenuItem add = new MenuItemWithErrorHandling("Modify" + (gs != null ? " " + gs.Name : "") + "...", OnModifyForwardCurveOrSpread);
            // Enabled only when a target layer exists and already carries generation settings,
            // which is the precondition DoModifyForwardCurveOrSpread relies on.
            add.Enabled = aggSupports && targetLayer != null && targetLayer.GenerationSettings != null;
            
            return add;
        }

        /// <summary>
        /// Creates a new menu item for adding the seasonal spread
        /// </summary>
        private MenuItem CreateAddSeasonalSpreadMenuItem()
        {
            // Unlike the other builders, this one does not create an item: it updates and returns
            // the window's shared myCreateSeasonalSpreadContextMenuItem, so each call changes that
            // one instance's Enabled state.
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            Aggregation agg = myChartControl.Chart.TimeSeriesProperties.Aggregation;
            bool aggSupports = agg == Aggregation.Daily || agg == Aggregation.Monthly || agg == Aggregation.Weekly;
            // Any of these four selection kinds is accepted; the layer it belongs to is not
            // inspected here.
            bool selectionSupports = selectedObject is VisualObject || selectedObject is ValueScale || selectedObject is TimeScale || selectedObject is LayerGroup;
            myCreateSeasonalSpreadContextMenuItem.Enabled = aggSupports && selectionSupports;
            return myCreateSeasonalSpreadContextMenuItem;
        }

        /// <summary>
        /// Creates a new menu item for adding the seasonal
        /// </summary>
        private MenuItem CreateAddSeasonalMenuItem()
        {
            // Works like the seasonal-spread builder, but on the shared
            // myCreateSeasonalContextMenuItem field.
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            Aggregation agg = myChartControl.Chart.TimeSeriesProperties.Aggregation;
            bool aggSupports = agg == Aggregation.Daily || agg == Aggregation.Monthly || agg == Aggregation.Weekly;
            bool selectionSupports = selectedObject is VisualObject || selectedObject is ValueScale || selectedObject is TimeScale || selectedObject is LayerGroup;
            myCreateSeasonalContextMenuItem.Enabled = aggSupports && selectionSupports;
            return myCreateSeasonalContextMenuItem;
        }

        /// <summary>
        /// Creates a new menu item for adding a forward curve
        /// </summary>
        private MenuItem CreateAddForwardCurveMenuItem()
        {
            // A new item is made per call, wired to OnAddForwardCurve.
            MenuItem add = new MenuItemWithErrorHandling("Add Forward Curve...", OnAddForwardCurve);
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            Aggregation agg = myChartControl.Chart.TimeSeriesProperties.Aggregation;
            bool aggSupports = agg == Aggregation.Daily || agg == Aggregation.Monthly || agg == Aggregation.Weekly;
            // A visual object or value scale only qualifies when its layer has no generation
            // settings yet, so curves are not added to a layer that is already generated; a time
            // scale or layer group always qualifies.
            bool selectionSupports = (selectedObject is VisualObject && ((VisualObject)selectedObject).Owner.Layer.GenerationSettings == null) ||
                                     (selectedObject is ValueScale && ((Layer)((ValueScale)selectedObject).Layers[0]).GenerationSettings == null) ||
                                     (selectedObject is TimeScale && true) ||
                                     selectedObject is LayerGroup;
            add.Enabled = aggSupports && selectionSupports;
            return add;
        }

        /// <summary>
        /// Creates a new menu item for adding a forward curve spread
        /// </summary>
        private MenuItem CreateAddForwardCurveSpreadMenuItem()
        {
            // Same enabling rules as "Add Forward Curve...", but the click goes to
            // OnAddForwardCurveSpread.
            MenuItem add = new MenuItemWithErrorHandling("Add Forward Curve Spread...", OnAddForwardCurveSpread);
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            Aggregation agg = myChartControl.Chart.TimeSeriesProperties.Aggregation;
            bool aggSupports = agg == Aggregation.Daily || agg == Aggregation.Monthly || agg == Aggregation.Weekly;
            bool selectionSupports = (selectedObject is VisualObject && ((VisualObject)selectedObject).Owner.Layer.GenerationSettings == null) ||
                                     (selectedObject is ValueScale && ((Layer)((ValueScale)selectedObject).Layers[0]).GenerationSettings == null) ||
                                     (selectedObject is TimeScale && true) ||
                                     selectedObject is LayerGroup;
            add.Enabled = aggSupports && selectionSupports;
            return add;
        }

#endregion

#region Modify Forward Curve/Spread

        /// <summary>
        /// Menu event adapter; the work happens in the parameterless overload.
        /// </summary>
        private void OnModifyForwardCurveOrSpread(object sender, EventArgs args)
        {
            OnModifyForwardCurveOrSpread();
        }

        /// <summary>
        /// Resolves the target layer from the current selection with the same rules the menu
        /// builder uses, then hands it to DoModifyForwardCurveOrSpread.
        /// </summary>
        private void OnModifyForwardCurveOrSpread()
        {
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            Layer targetLayer = null;
            if (selectedObject is VisualObject) targetLayer = ((VisualObject)selectedObject).Owner.Layer;
            else if (selectedObject is ValueScale) targetLayer = (Layer)((ValueScale)selectedObject).Layers[0];
            else if (selectedObject is TimeScale)
            {
                if (myChartControl.Chart.Panes.Count == 1)
                {
                    LayerGroup lg = ((Pane)myChartControl.Chart.Panes[0]).LayerGroup;
                    if (lg.Layers.Count == 1) targetLayer = (Layer)lg.Layers[0];
                }
            }
            else if (selectedObject is LayerGroup)
            {
                LayerGroup lg = (LayerGroup)selectedObject;
                if (lg.Layers.Count == 1) targetLayer = (Layer)lg.Layers[0];
            }
            // targetLayer is dereferenced immediately in DoModifyForwardCurveOrSpread, so it is
            // expected to be non-null with settings, as the menu item's enabled state requires.
            DoModifyForwardCurveOrSpread(targetLayer);
        }

        /// <summary>
        /// Modifies the forward curve or spread for the target layer
        /// </summary>
        private void DoModifyForwardCurveOrSpread(Layer targetLayer)
        {
            // The runtime type of the settings chooses which wizard is shown; settings of any
            // other type skip both branches and only refresh enablements.
            GenerationSettings settings = targetLayer.GenerationSettings;
            string expression = null;

            if (settings is ForwardCurvesGenerationSettings)
            {
                // The wizard starts from the layer's current settings, so the user edits rather
                // than recreates them.
                using (ForwardCurveWizard wizard = new ForwardCurveWizard())
                {
                    wizard.GenerationSettings = (ForwardCurvesGenerationSettings)settings;
                    if (wizard.ShowDialog(this) == DialogResult.OK)
                    {
                        // Everything from here to EndCompositeAction becomes one undo step.
                        UndoBuffer.Get.BeginCompositeAction("Modify Forward Curves");
                        // expression always holds the last expression processed, so the error
                        // dialog can name the one that failed.
                        expression = null;
                        ForwardCurvesGenerationSettings newSettings = wizard.GenerationSettings;
                        try
                        {
                            string[] newSettingsExpressions = newSettings.Expressions;
                            string[] oldSettingsExpressions = settings.Expressions;

                            // A snapshot is iterated because deleting layer objects changes
                            // targetLayer.LayerObjects during the loop.
                            LayerObject[] layerObjectsCopy = new LayerObject[targetLayer.LayerObjects.Count];
                            targetLayer.LayerObjects.CopyTo(layerObjectsCopy, 0);

                            // remove any forward curves that we need to
                            foreach (LayerObject layerObject in layerObjectsCopy)
                            {
                                // Only objects produced by the old settings and no longer produced
                                // by the new ones are deleted; objects the user added by hand are
                                // not touched.
                                if (settings.IsGenerated(layerObject) && !newSettings.IsGenerated(layerObject))
                                {
                                    UndoBuffer.Get.Execute(new DeleteLayerObjectAction(layerObject));
                                }
                            }

                            // add new ones as needed
                            for (int i = 0; i < newSettingsExpressions.Length; i++)
                            {
                                expression = newSettingsExpressions[i];
                                // An expression is added only if the old settings did not already
                                // generate it, so kept curves are not duplicated.
                                if (!settings.IsGenerated(expression))
                                {
                                    // false selects a forward curve, not a spread; the spread
                                    // branch passes true.
                                    DoAddCurve(expression, DefaultAddOption.LayerInPane, targetLayer, 0, false);
                                }
                            }

                            // sort them according to the forward curve symbols they were generated for
                            bool repeat;
                            // Reorders curves so the k-th generated object matches the k-th new
                            // expression; each pass moves at most one object and then restarts.
                            do
                            {
                                repeat = false;
                                // A fresh snapshot is taken every pass because a reposition
                                // changes the order.
                                layerObjectsCopy = new LayerObject[targetLayer.LayerObjects.Count];
                                targetLayer.LayerObjects.CopyTo(layerObjectsCopy, 0);
                                // curveIndex walks all layer objects, while expressionIndex
                                // advances only on objects generated by the new settings, pairing
                                // them in order with the expressions.
                                for (int curveIndex = 0, expressionIndex = 0; curveIndex < layerObjectsCopy.Length; curveIndex++)
                                {
                                    LayerObject layerObject = layerObjectsCopy[curveIndex];
                                    // Header-bearing objects that are not generation-setting
                                    // objects are the only candidates for being a generated curve.
                                    if (layerObject is LayerObjectWithHeader && !(layerObject is GenerationSettingLayerObject))
                                    {
                                        if (newSettings.IsGenerated(layerObject))
                                        {
                                            // Example: expressions [A, B] with objects ordered
                                            // [curve-B, curve-A]; at curveIndex 0 the expected
                                            // expression is A, which does not match curve-B.
                                            expression = newSettingsExpressions[expressionIndex];
                                            if (!newSettings.IsGenerated(expression, layerObject))
                                            {
                                                // Continuing the example, the search finds curve-A
                                                // at j = 1 and moves it to position 0; the next pass
                                                // sees [curve-A, curve-B], matches both and stops.
                                                for (int j = curveIndex + 1; j < layerObjectsCopy.Length; j++)
                                                {
                                                    LayerObject otherLayerObject = layerObjectsCopy[j];
                                                    if (newSettings.IsGenerated(expression, otherLayerObject))
                                                    {
                                                        // Each reposition is its own undoable action inside
                                                        // the composite, so undo restores the previous order
                                                        // as well.
                                                        UndoBuffer.Get.Execute(
                                                            new RepositionLayerObjectAction(otherLayerObject, curveIndex));
                                                        repeat = true;
                                                        break;
                                                    }
                                                }
                                                // The snapshot is stale after a move, so the pass
                                                // ends here and the do-while starts over.
                                                if (repeat) break;
                                                Param.Check(false);
                                            }
                                            // Advanced for matched and repositioned cases alike,
                                            // keeping the pairing between objects and expressions
                                            // aligned.
                                            expressionIndex++;
                                        }
                                    }
                                }
                            } while (repeat);

                            // Recorded last, after the layer's objects reflect the new settings,
                            // so the layer stores the settings the wizard produced.
                            UndoBuffer.Get.Execute(
                                new ChangeGenerationSettings(myChartControl.Chart, targetLayer, settings, newSettings));
                        }
                        catch (ExpressionException expr)
                        {
                            // Shows the failing expression to the user; the dialog is disposed
                            // right after it closes.
                            SymbolCreationErrorDialog dialog = new SymbolCreationErrorDialog();
                            dialog.AddExpressionException(expr, expression);
                            dialog.ShowDialog(this);
                            dialog.Dispose();
                        }

                        // Runs after both success and a caught ExpressionException, closing the
                        // composite opened above.
                        UndoBuffer.Get.EndCompositeAction();
                    }
                }
            }
            else if (settings is ForwardCurvesSpreadGenerationSettings)
            {
                // This wizard is disposed in the finally block instead of a using block, which
                // amounts to the same thing. Unlike the forward-curve branch, there is no
                // ExpressionException handler here. A failing expression in this branch therefore
                // leaves the method, after EndCompositeAction has run.
                ForwardCurveSpreadWizard wizard = new ForwardCurveSpreadWizard();
                try
                {
                    // As in the forward-curve branch, the wizard is seeded with the current spread
                    // settings.
                    wizard.GenerationSettings = (ForwardCurvesSpreadGenerationSettings)settings;
                    if (wizard.ShowDialog(this) == DialogResult.OK)
                    {
                        UndoBuffer.Get.BeginCompositeAction("Modify " + settings.Name);
                        try
                        {
                        expression = null;
                        ForwardCurvesSpreadGenerationSettings newSettings = wizard.GenerationSettings;
                        string[] newSettingsExpressions = newSettings.Expressions;
                        string[] oldSettingsExpressions = settings.Expressions;

                        LayerObject[] layerObjectsCopy = new LayerObject[targetLayer.LayerObjects.Count];
                        targetLayer.LayerObjects.CopyTo(layerObjectsCopy, 0);

                        // remove any forward curves that we need to
                        foreach (LayerObject layerObject in layerObjectsCopy)
                        {
                            if (settings.IsGenerated(layerObject) && !newSettings.IsGenerated(layerObject))
                            {
                                UndoBuffer.Get.Execute(new DeleteLayerObjectAction(layerObject));
                            }
                        }

                        // add new ones as needed
                        for (int i = 0; i < newSettingsExpressions.Length; i++)
                        {
                            expression = newSettingsExpressions[i];
                            if (!settings.IsGenerated(expression))
                            {
                                // true makes DoAddCurve add a spread for this expression.
                                DoAddCurve(expression, DefaultAddOption.LayerInPane, targetLayer, 0, true);
                            }
                        }

                        // sort them according to the forward curve symbols they were generated for
                        bool repeat;
                        // Same reorder pass as in the forward-curve branch: one move per pass,
                        // restart on every move.
                        do
                        {
                            repeat = false;
                            layerObjectsCopy = new LayerObject[targetLayer.LayerObjects.Count];
                            targetLayer.LayerObjects.CopyTo(layerObjectsCopy, 0);
                            for (int curveIndex = 0, expressionIndex = 0; curveIndex < layerObjectsCopy.Length; curveIndex++)
                            {
                                LayerObject layerObject = layerObjectsCopy[curveIndex];
                                if (layerObject is LayerObjectWithHeader && !(layerObject is GenerationSettingLayerObject))
                                {
                                    if (newSettings.IsGenerated(layerObject))
                                    {
                                        expression = newSettingsExpressions[expressionIndex];
                                        if (!newSettings.IsGenerated(expression, layerObject))
                                        {
                                            for (int j = curveIndex + 1; j < layerObjectsCopy.Length; j++)
                                            {
                                                LayerObject otherLayerObject = layerObjectsCopy[j];
                                                if (newSettings.IsGenerated(expression, otherLayerObject))
                                                {
                                                    UndoBuffer.Get.Execute(new RepositionLayerObjectAction(otherLayerObject, curveIndex));
                                                    repeat = true;
                                                    break;
                                                }
                                            }
                                            if (repeat) break;
                                            Param.Check(false);
                                        }
                                        expressionIndex++;
                                    }
                                }
                            }
                        } while (repeat);

                        // Stores the new spread settings on the layer as the final step of the
                        // composite action.
                        UndoBuffer.Get.Execute(
                            new ChangeGenerationSettings(myChartControl.Chart, targetLayer, settings, newSettings));
                        }
                        finally
                        {
                            // EndCompositeAction runs whether or not every step above succeeded.
                            UndoBuffer.Get.EndCompositeAction();
                        }
                    }
                }
                finally
                {
                    wizard.Dispose();
                }
            }

            // Refreshes toolbar and menu state after either branch, including after a cancelled
            // wizard.
            UpdateToolbarAndMenuEnablements();
        }
#endregion

#region Add Forward Curves/Spreads

        /// <summary>
        /// Shows an empty forward-curve wizard and, on OK, adds one curve per expression, then
        /// records the settings on the layer that received them.
        /// </summary>
        private void DoAddCurves(DefaultAddOption addOption, Layer targetLayer, int paneNumber)
        {
            using (ForwardCurveWizard wizard = new ForwardCurveWizard())
            {
                // Clears any earlier values so each add starts from an empty wizard.
                wizard.ClearSettings();
                if (wizard.ShowDialog(this) == DialogResult.OK)
                {
                    UndoBuffer.Get.BeginCompositeAction("Add Forward Curves");

                    // Tracks the expression being added so a caught ExpressionException can be
                    // reported with it.
                    string expression = null;
                    ForwardCurvesGenerationSettings settings = wizard.GenerationSettings;
                    try
                    {
                        foreach (string testSymbol in settings.Expressions)
                        {
                            expression = testSymbol;
                            // DoAddCurve returns the layer it used; feeding it back keeps every
                            // curve in the same layer as the first.
                            targetLayer = DoAddCurve(expression, addOption, targetLayer, paneNumber, false);
                            // Only the first curve honours the caller's option (Ask, NewLayer or
                            // LayerInPane); later ones go into the layer just returned. Example:
                            // with Ask and expressions [X, Y], X goes where the user chooses,
                            // giving layer L, and Y is added to L.
                            addOption = DefaultAddOption.LayerInPane;
                        }
                        // Replaces whatever settings the receiving layer had with the wizard's
                        // settings, tying the new curves to them for later modification.
                        UndoBuffer.Get.Execute(
                            new ChangeGenerationSettings(myChartControl.Chart, targetLayer, targetLayer.GenerationSettings,
                                                         settings));
                    }
                    catch (ExpressionException expr)
                    {
                        SymbolCreationErrorDialog dialog = new SymbolCreationErrorDialog();
                        dialog.AddExpressionException(expr, expression);
                        dialog.ShowDialog(this);
                        dialog.Dispose();
                    }

                    // Runs after both success and a caught ExpressionException, closing the
                    // composite opened above.
                    UndoBuffer.Get.EndCompositeAction();
                }
            }
            UpdateToolbarAndMenuEnablements();
        }

        /// <summary>
        /// Spread counterpart of DoAddCurves: same flow, with spread settings and true passed to
        /// DoAddCurve.
        /// </summary>
        private void DoAddSpreads(DefaultAddOption addOption, Layer targetLayer, int paneNumber)
        {
            using (ForwardCurveSpreadWizard wizard = new ForwardCurveSpreadWizard())
            {
                wizard.ClearSettings();
                if (wizard.ShowDialog(this) == DialogResult.OK)
                {
                    UndoBuffer.Get.BeginCompositeAction("Add Forward Curve Spreads");

                    string expression = null;
                    ForwardCurvesSpreadGenerationSettings settings = wizard.GenerationSettings;
                    try
                    {
                        foreach (string testSymbol in settings.Expressions)
                        {
                            expression = testSymbol;
                            // As with curves, the layer from the first add becomes the target of
                            // all later spreads.
                            targetLayer = DoAddCurve(expression, addOption, targetLayer, paneNumber, true);
                            addOption = DefaultAddOption.LayerInPane;
                        }
                        UndoBuffer.Get.Execute(
                            new ChangeGenerationSettings(myChartControl.Chart, targetLayer, targetLayer.GenerationSettings,
                                                         settings));
                    }
                    catch (ExpressionException expr)
                    {
                        SymbolCreationErrorDialog dialog = new SymbolCreationErrorDialog();
                        dialog.AddExpressionException(expr, expression);
                        dialog.ShowDialog(this);
                        dialog.Dispose();
                    }

                    UndoBuffer.Get.EndCompositeAction();
                }
            }
            UpdateToolbarAndMenuEnablements();
        }

        /// <summary>
        /// Turns the current selection into an add option, a target layer and a pane number, then
        /// runs DoAddCurves.
        /// </summary>
        private void OnAddForwardCurve(object sender, EventArgs args)
        {
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            DefaultAddOption addOption = DefaultAddOption.Ask;
            Layer targetLayer = null;
            int paneNumber = 0;
            // Looked up in advance, but used only when the time scale is selected.
            Layer emptyLayerInNewPane = myChartControl.Chart.FindEmptyLayerInNewPane();

            // A visual object or a value scale adds into its existing layer without asking.
            if (selectedObject is VisualObject)
            {
                targetLayer = ((VisualObject)selectedObject).Owner.Layer;
                addOption = DefaultAddOption.LayerInPane;
            }
            else if (selectedObject is ValueScale)
            {
                targetLayer = (Layer)((ValueScale)selectedObject).Layers[0];
                addOption = DefaultAddOption.LayerInPane;
            }
            else if (selectedObject is TimeScale)
            {
                // With no empty layer in a new pane, the user is asked where the curves go;
                // otherwise that empty layer is used.
                if (emptyLayerInNewPane == null)
                {
                    addOption = DefaultAddOption.Ask;
                }
                else
                {
                    targetLayer = emptyLayerInNewPane;
                    addOption = DefaultAddOption.LayerInPane;
                }
            }
            else if (selectedObject is LayerGroup)
            {
                // A selected layer group adds a new layer in the pane holding that group.
                paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup((LayerGroup)selectedObject);
                addOption = DefaultAddOption.NewLayer;
            }
            // Any other selection, including none, leaves Ask, a null layer and pane 0.
            DoAddCurves(addOption, targetLayer, paneNumber);
            UpdateToolbarAndMenuEnablements();
        }

        /// <summary>
        /// Same selection mapping as OnAddForwardCurve, but ends in DoAddSpreads.
        /// </summary>
        private void OnAddForwardCurveSpread(object sender, EventArgs args)
        {
            object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
            DefaultAddOption addOption = DefaultAddOption.Ask;
            Layer targetLayer = null;
            int paneNumber = 0;
            // Used only for a selected time scale, as in OnAddForwardCurve.
            Layer emptyLayerInNewPane = myChartControl.Chart.FindEmptyLayerInNewPane();

            if (selectedObject is VisualObject)
            {
                targetLayer = ((VisualObject)selectedObject).Owner.Layer;
                addOption = DefaultAddOption.LayerInPane;
            }
            else if (selectedObject is ValueScale)
            {
                targetLayer = (Layer)((ValueScale)selectedObject).Layers[0];
                addOption = DefaultAddOption.LayerInPane;
            }
            else if (selectedObject is TimeScale)
            {
                if (emptyLayerInNewPane == null)
                {
                    addOption = DefaultAddOption.Ask;
                }
                else
                {
                    targetLayer = emptyLayerInNewPane;
                    addOption = DefaultAddOption.LayerInPane;
                }
            }
            else if (selectedObject is LayerGroup)
            {
                paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup((LayerGroup)selectedObject);
                addOption = DefaultAddOption.NewLayer;
            }
            // A selection of any other kind keeps Ask, a null layer and pane 0.
            DoAddSpreads(addOption, targetLayer, paneNumber);
            UpdateToolbarAndMenuEnablements();
        }

#endregion
    }
}
