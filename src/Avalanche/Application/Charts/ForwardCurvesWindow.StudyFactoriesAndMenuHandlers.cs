/*
 * Helpers nested in the chart window turn menu and context-menu clicks into chart changes, mostly
 * as undoable actions sent to UndoBuffer.Get.Execute. One action places a no-data-source study's
 * layer objects into an existing pane or a new pane. Owner-drawn and plain menu items pick
 * studies, chart tools, line widths and dash styles, and small handler objects capture one value
 * scale and rebuild its scaling. The toggle and aggregation actions each return a new action from
 * Perform that, when performed, puts the old state back. The clipboard handlers serialize a layer,
 * pane, layer object or time-scale object, and each cut copies first and deletes only when the
 * copy returned true.
 */
namespace Avalanche.Application.Charts
{
    #region Using

    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.Windows.Forms;
    using DalleZo.Avalanche;
    using DalleZo.Avalanche.Charts;
    using DalleZo.Avalanche.DataExchange;
    using DalleZo.Avalanche.PlugIn;
    using DalleZo.Avalanche.Printing;
    using DalleZo.Avalanche.TimeSeriesSuite;
    using DalleZo.Avalanche.Utility;
    using DalleZo.Utility;
    using DalleZo.Utility.CrashReporting;
    using DalleZo.Utility.Undo;
    using DalleZo.Windows.Forms.Utility;

    #endregion

    /// <summary>
    /// Load and performs actions on a ChartControl.
    /// </summary>
    public partial class ForwardCurvesWindow
        : AvalancheFormBase
        , EditMenuUpdater
        , ControlFix
        , IPrintable
        , IPrintableHeader
        , DomObjectContainer
        , DomObject
        , ContextMenuOpener
        , Saveable
        , ISymbolEditReplacer
    {
        #region StudyFactory support

        private partial class NoDataSourceStudyFactoryAction : NoDataSourceStudyFactory, StudyFactoryAction
        {
            /// <summary>
            /// Builds the studies and places them in the chart, returning the undo action that
            /// reverses the placement. The first layer object goes into an existing pane when one
            /// qualifies. Otherwise every object goes into a freshly created pane.
            /// </summary>
            public UndoAction PerformUserAction()
            {
                ListDictionary studiesDict = new ListDictionary();
                Chart chart = myChart.myChartControl.Chart;
                Debug.Assert(chart != null);

                // The first element is treated as the main study object. Each further element gets
                // its own layer and value scale in the chosen pane.
                LayerObject[] layerObjects =
                    myCreator.CreateStudies(studiesDict, myKit, chart.TimeSeriesProperties);

                /* I don't like this horrible-looking chunk of code here at all,
                 * as it knows rather strangely about the structure of the chart,
                 * but at least it has the advantage of encapsulating most of the
                 * logic required for insertion of a NoDataSourceStudy into one
                 * consistent place.
                 */

                /* Work out where the layer objects need to go. While we're at it,
                 * find out whether the chart contains any panes where a layer could be added
                 * without getting a new layer in the same pane.
                 */
                Pane candidatePane = null;
                // Picks the first pane, in chart order, in which no layer holds a
                // ChartDataSourceProvider object. The loop stops at the first match, so later
                // panes are never inspected once one qualifies.
                foreach (Pane pane in chart.Panes)
                {
                    // Starts true and drops to false as soon as any layer object in the pane is a
                    // ChartDataSourceProvider. A pane whose layers are all empty therefore still
                    // qualifies.
                    bool atLeastOneObjectOrLayer = true;
                    foreach (Layer layer in pane.LayerGroup.Layers)
                    {
                        foreach (LayerObject layerObject in layer.LayerObjects)
                        {
                            if (layerObject is ChartDataSourceProvider)
                            {
                                atLeastOneObjectOrLayer = false;
                                // This break leaves only the layer-object loop. The outer layer
                                // loop keeps running, but the flag cannot return to true.
                                break;
                            }
                        }
                    }

                    if (atLeastOneObjectOrLayer)
                    {
                        candidatePane = pane;
                        break;
                    }
                }

                // Example: three layer objects and a qualifying pane. Object 0 joins the pane's
                // top layer, and objects 1 and 2 each get a new value scale and a new layer, so
                // two layers are recorded for undo.
                if (candidatePane != null)
                {
                    candidatePane.LayerGroup.TopLayer.AddLayerObject(layerObjects[0]);
                    // Sized for every object after the first; with a single layer object it is
                    // empty and no scales or layers are added.
                    Layer[] remainingNewlyEmptyLayers = new Layer[layerObjects.Length - 1];
                    for (int i = 1; i < layerObjects.Length; i++)
                    {
                        // Each extra object gets its own scale control, registered with the pane
                        // before the layer that uses it is built.
                        ValueScaleControl vsc = new ValueScaleControl(candidatePane.LayerGroup, chart.ChartColors);
                        candidatePane.AddScale(vsc);
                        Layer newLayer = new Layer(vsc, chart);
                        candidatePane.LayerGroup.AddLayer(newLayer, false);
                        remainingNewlyEmptyLayers[i - 1] = newLayer;
                        newLayer.AddLayerObject(layerObjects[i]);
                    }

                    // The undo action is told which object went into the existing top layer and
                    // which layers were newly created, so undoing can remove exactly those.
                    return new UndoAddLayerObjectsAndLayers(chart, new LayerObject[] { layerObjects[0] },
                        remainingNewlyEmptyLayers, this, GetActionName());
                }
                else
                {
                    // The proportions are read before the new pane is added, so the undo action
                    // can restore the pane sizes the chart had before this insertion.
                    int[] proportions = chart.GetPaneProportions();
                    NewPaneLayerObjectAdder.AddLayerObjectsToNewPane(chart, layerObjects);

                    // Reversal removes the last pane, which relies on AddLayerObjectsToNewPane
                    // having placed its pane last.
                    return new RemoveLastPaneUndoAction(chart, GetActionName(), proportions, this);
                }
            }
        }

        #endregion
        #region Command management

        /// <summary>
        /// Menu entry for one study factory; its text is the factory's description.
        /// </summary>
        private class MyStudyMenuItem : MenuItem
        {
            private StudyFactory myFactory;

            public MyStudyMenuItem(StudyFactory f) : base(f.Description)
            {
                myFactory = f;
            }

            protected override void OnClick(EventArgs args)
            {
                base.OnClick(args);
                // The factory supplies the action, and running it through the undo buffer makes
                // the study insertion undoable.
                UndoBuffer.Get.Execute(myFactory.GetAction());

                // The description is recorded only after Execute returns, so an exception thrown
                // while adding the study skips the recent-studies update.
                AddNameToRecentStudies(myFactory.Description);
            }

            /// <summary>
            /// Overridden so that copies of this item are again MyStudyMenuItem instances holding
            /// the same factory, keeping the click behaviour in cloned menus.
            /// </summary>
            public override MenuItem CloneMenu()
            {
                return new MyStudyMenuItem(myFactory);
            }
        }

        #region Chart Tools
        /// <summary>
        /// Menu entry that switches the chart to the tool described by a template; the entry text
        /// is the template name.
        /// </summary>
        private class MyChartToolMenuItem : MenuItem
        {
            private Chart myChart;
            private ChartToolTemplate myChartToolTemplate;

            public MyChartToolMenuItem(Chart chart, ChartToolTemplate chartToolTemplate)
                : base(chartToolTemplate.Name)
            {
                myChart = chart;
                myChartToolTemplate = chartToolTemplate;
            }

            protected override void OnClick(EventArgs e)
            {
                base.OnClick(e);

                // A new tool instance is created from the template on every click rather than
                // being reused between clicks.
                myChart.ChartTool = myChartToolTemplate.NewTool(myChart);
            }
        }

        #endregion Chart Tools

        #region Line width menu
        /// <summary>
        /// Owner-drawn menu entry offering one pen width for a plot, drawn as a width sample with a
        /// check glyph when Checked is set.
        /// </summary>
        private class MyLineWidthMenuItem : MenuItem
        {
            private LineWidthConfigurablePlot myPlot;
            private float myLineWidth;
            private Font myFont;
            private Font myCheckmarkFont;
            private Color myForeColor;
            private Color myBackColor;
            private UtilityLibrary.LineWidthCombo.LineWidthItem myLineWidthItem;

            public MyLineWidthMenuItem(LineWidthConfigurablePlot plot, float lineWidth, Font font, Color foreColor, Color backColor)
            {
                myPlot = plot;
                myLineWidth = lineWidth;
                myFont = font;
                // The check-mark font is 1.2 times the menu font size in the same unit; for
                // example, an 8 pt menu font gives 9.6 pt.
                myCheckmarkFont = new Font("Marlett", font.Size * 1.2f, font.Unit);
                myForeColor = foreColor;
                myBackColor = backColor;

                // With OwnerDraw set, Windows Forms asks this item for its size and drawing
                // through OnMeasureItem and OnDrawItem.
                OwnerDraw = true;

                // Holds the drawing helper for this item's width; OnDrawItem delegates the sample
                // rendering to it.
                myLineWidthItem = new UtilityLibrary.LineWidthCombo.LineWidthItem(lineWidth);
            }

            protected override void OnClick(EventArgs e)
            {
                // Nothing is queued when the plot already uses this width, so selecting the
                // current width adds no empty undo step.
                if (myPlot.PenWidth != myLineWidth)
                    UndoBuffer.Get.Execute(new ChangePenWidthAction(myPlot, myPlot.PenWidth, myLineWidth));
            }

            protected override void OnMeasureItem(MeasureItemEventArgs e)
            {
                // Five capital H characters reserve room for the line sample, and "5½ pt" reserves
                // room for the size label.
                SizeF textSize = e.Graphics.MeasureString("HHHHH", myFont);
                SizeF checkmarkSize = e.Graphics.MeasureString("a", myCheckmarkFont);
                SizeF sizeSize = e.Graphics.MeasureString("5½ pt", myFont);

                // Height is the taller of the text and the check glyph, so neither is clipped.
                e.ItemHeight = Math.Max((int) textSize.Height, (int) checkmarkSize.Height);
                // Width is the sum of three parts: check column, sample area and size label, for
                // example 10 + 40 + 30 gives an 80-pixel-wide item.
                e.ItemWidth = (int) textSize.Width + (int) checkmarkSize.Width + (int) sizeSize.Width;
            }

            protected override void OnDrawItem(DrawItemEventArgs e)
            {
                base.OnDrawItem(e);

                SizeF checkmarkSize = e.Graphics.MeasureString("a", myCheckmarkFont);

                int checkmarkWidth = (int) checkmarkSize.Width;

                // The sample is offset by the check glyph's width, leaving a left column where the
                // check glyph is drawn afterwards.
                myLineWidthItem.Draw(e.Graphics, myFont, e.Bounds, e.State, true, (int) e.Graphics.MeasureString("5½ pt", myFont).Width,
                    false, checkmarkWidth);


                // Selected items use swapped colours, so the glyph brush picks the back colour
                // when highlighted and the fore colour otherwise.
                bool selected = (e.State & DrawItemState.Selected) != 0;
                if (Checked)
                {
                    using (Brush brush = new SolidBrush(selected ? myBackColor : myForeColor))
                    {
                        // The "b" glyph is centred vertically; for example, a 20-pixel item with a
                        // 14-pixel glyph places it 3 pixels below the item top.
                        e.Graphics.DrawString("b", myCheckmarkFont, brush, e.Bounds.Left, e.Bounds.Top + (e.Bounds.Height - checkmarkSize.Height) / 2);
                    }
                }
            }
        }
        #endregion

        #region Line style menu
        /// <summary>
        /// Owner-drawn menu entry offering one dash style for a plot, drawn as a 2-pixel sample
        /// line after a check column.
        /// </summary>
        private class MyLineStyleMenuItem : MenuItem
        {
            private LineConfigurablePlot myPlot;
            private DashStyle myDashStyle;
            private Font myFont;
            private Font myCheckmarkFont;
            private Color myForeColor;
            private Color myBackColor;

            public MyLineStyleMenuItem(LineConfigurablePlot plot, DashStyle dashStyle, Font font, Color foreColor, Color backColor)
            {
                myPlot = plot;
                myDashStyle = dashStyle;
                myFont = font;
                myCheckmarkFont = new Font("Marlett", font.Size * 1.2f, font.Unit);
                myForeColor = foreColor;
                myBackColor = backColor;

                // Sizing and painting come from OnMeasureItem and OnDrawItem below.
                OwnerDraw = true;
            }

            protected override void OnClick(EventArgs e)
            {
                // Clicking the style already in use queues no undo action.
                if (myPlot.PenDashStyle != myDashStyle)
                    UndoBuffer.Get.Execute(new ChangePenStyleAction(myPlot, myPlot.PenDashStyle, myDashStyle));
            }

            protected override void OnMeasureItem(MeasureItemEventArgs e)
            {
                SizeF textSize = e.Graphics.MeasureString("HHHHH", myFont);
                SizeF checkmarkSize = e.Graphics.MeasureString("a", myCheckmarkFont);

                e.ItemHeight = Math.Max((int) textSize.Height, (int) checkmarkSize.Height);
                // Width covers the check column plus five H characters of sample space; unlike the
                // width menu there is no size label.
                e.ItemWidth = (int) textSize.Width + (int) checkmarkSize.Width;
            }

            protected override void OnDrawItem(DrawItemEventArgs e)
            {
                base.OnDrawItem(e);

                bool selected = (e.State & DrawItemState.Selected) != 0;
                // The background is painted with the fore colour when selected and the back colour
                // otherwise. The glyph and line below use the opposite colour so they stay
                // visible.
                using (Brush brush = new SolidBrush(selected ? myForeColor : myBackColor))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }

                SizeF checkmarkSize = e.Graphics.MeasureString("a", myCheckmarkFont);

                // Vertical midpoint of the item bounds, used for the sample line; for example,
                // bounds from 40 to 60 give 50.
                int middle = (e.Bounds.Top + e.Bounds.Bottom) / 2;

                if (Checked)
                {
                    using (Brush brush = new SolidBrush(selected ? myBackColor : myForeColor))
                    {
                        e.Graphics.DrawString("b", myCheckmarkFont, brush, e.Bounds.Left, e.Bounds.Top + (e.Bounds.Height - checkmarkSize.Height) / 2);
                    }
                }

                // The sample starts after the check column and stops 5 pixels short of the right
                // edge, drawn with this item's dash style.
                using (Pen pen = new Pen(selected ? myBackColor : myForeColor, 2))
                {
                    pen.DashStyle = myDashStyle;
                    e.Graphics.DrawLine(pen, e.Bounds.Left + (int) checkmarkSize.Width, middle, e.Bounds.Right - 5,
                                        middle);
                }
            }
        }
        #endregion

        #region Short Headers menu
        /// <summary>
        /// Undoable toggle of the chart context's short-header flag, optionally flipping the
        /// template default as well.
        /// </summary>
        [Serializable]
        private class ToggleAbbreviateHeaders : DoAndUndoUserAction
        {
            [SerializeReferenceOnly]
            private ChartContext myChartContext;
            /// <summary>
            /// When true, the template-wide default flips together with this context.
            /// </summary>
            private bool myToggleDefaults;

            public ToggleAbbreviateHeaders(ChartContext context, bool toggleDefaults)
            {
                myChartContext = context;
                myToggleDefaults = toggleDefaults;
            }

            public override String GetActionName()
            {
                return "Toggle Short Study Headers";
            }

            protected override DoAndUndoUserAction Perform()
            {
                // A pure flip, so performing the same action again restores the previous state.
                myChartContext.AbbreviateHeaderText = !myChartContext.AbbreviateHeaderText;
                // The static default flips independently of the context value; if the two differed
                // beforehand, they still differ afterwards.
                if (myToggleDefaults)
                    ForwardCurvesTemplate.DefaultAbbreviateHeaders = !ForwardCurvesTemplate.DefaultAbbreviateHeaders;

                // Returns an identical toggle as the inverse, because flipping twice returns both
                // flags to where they started.
                return new ToggleAbbreviateHeaders(myChartContext, myToggleDefaults);
            }
        }
        #endregion

        #region Show symbol descriptions menu

        /// <summary>
        /// Indicates whether or not to display symbol descriptions on price labels 
        /// </summary>
        [Serializable]
        class ToggleShowSymbolDescriptions : DoAndUndoUserAction
        {
            [SerializeReferenceOnly]
            ChartContext myChartContext;
            bool myToggleDefaults;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="context">The particular chart context to use.</param>
            /// <param name="toggleDefaults">Whether or not we should change the default value of
            /// ForwardCurvesTemplate.DefaultShowSymbolDescriptions as well as this context.</param>
            public ToggleShowSymbolDescriptions(ChartContext context, bool toggleDefaults)
            {
                myChartContext = context;
                myToggleDefaults = toggleDefaults;
            }

            public override String GetActionName()
            {
                return "Toggle Show Symbol Descriptions";
            }

            /// <summary>
            /// Toggles the ChartContext.ShowSymbolDescriptions, iff myToggleDefaults is true changes the default setting 
            /// (ForwardCurvesTemplate.DefaultShowSymbolDescriptions) as well.
            /// </summary>
            protected override DoAndUndoUserAction Perform()
            {
                myChartContext.ShowSymbolDescriptions = !myChartContext.ShowSymbolDescriptions;
                if (myToggleDefaults)
                    ForwardCurvesTemplate.DefaultShowSymbolDescriptions = !ForwardCurvesTemplate.DefaultShowSymbolDescriptions;

                // The inverse is an identical toggle with the same context and default-flag
                // choice, since a second flip restores both values.
                return new ToggleShowSymbolDescriptions(myChartContext, myToggleDefaults);
            }
        }

        #endregion

        #region Aggregation
        /// <summary>
        /// The user action allowing us to change aggregation
        /// </summary>
        [Serializable]
        public class ChangeAggregationAction : DoAndUndoUserAction
        {
            [SerializeReferenceOnly]
            private ForwardCurvesWindow myChartWindow;
            /// <summary>
            /// The action stores both aggregations so the inverse can be built by swapping them.
            /// </summary>
            private Aggregation myNewAg, myPrevAg;
            private string myActionName;

            /// <summary>
            /// Set up a new action to change our aggregation
            /// </summary>
            /// <param name="chartWindow">Our chart window</param>
            /// <param name="newAg">The new aggregation to apply</param>
            /// <param name="prevAg">The current aggregation</param>
            /// <param name="actionName">Human readable name for this user action</param>
            public ChangeAggregationAction(ForwardCurvesWindow chartWindow, Aggregation newAg, Aggregation prevAg, string actionName)
            {
                myChartWindow = chartWindow;
                myNewAg = newAg;
                myPrevAg = prevAg;
                myActionName = actionName;
            }

            /// <summary>
            /// Perform this user action, which involved changing the aggregation of the data
            /// being displayed.
            /// </summary>
            /// <returns>An instance of an inverseUserAction</returns>
            protected override DoAndUndoUserAction Perform()
            {
                // Sets the aggregation on the chart's time-series properties, then refreshes the
                // window's command states to match.
                myChartWindow.myChartControl.Chart.SimpleTimeSeriesProperties.Aggregation = myNewAg;
                myChartWindow.UpdateToolbarAndMenuEnablements();

                // Jumps the time scale to its last time, so the view starts at the end of the
                // re-aggregated data.
                myChartWindow.Chart.Chart.TimeScale.GoToLastTime();

                // Change the scale so that we have a best fit
                // for the whole report, we have to iterate all the panes
                foreach (Pane pane in myChartWindow.Chart.Chart.Panes)
                {
                    foreach (ValueScale valueScale in pane.ValueScales)
                    {
                        // Locked scales keep their range; only unlocked ones are switched to
                        // autoscale.
                        if (!valueScale.IsLocked)
                        {
                            valueScale.SetAutoscale();
                        }
                    }
                }

                // The inverse swaps new and previous, so undoing reapplies the old aggregation
                // through this same Perform, including the jump and the autoscale.
                return new ChangeAggregationAction(myChartWindow, myPrevAg, myNewAg, myActionName);
            }

            /// <summary>
            /// Return a client readable name for this user action
            /// </summary>
            /// <returns>String containing readable action name</returns>
            public override string GetActionName()
            {
                return myActionName;
            }
        }
        #endregion

        #region Scale menu handlers

        /// <summary>
        /// Context-menu handler bound to one value scale. Clicking flips logarithmic display while
        /// keeping autoscale, the displayed range and the lock unchanged.
        /// </summary>
        private class ToggleLogScaleHandler
        {
            private readonly ValueScale myValueScale;

            public ToggleLogScaleHandler(ValueScale valueScale)
            {
                myValueScale = valueScale;
            }

            public void Handler(object sender, EventArgs args)
            {
                ValueScale scale = myValueScale;
                // The displayed range is captured first so both the old and new scaling records
                // carry the range visible at the time of the click.
                DoubleRange currentDisplayedRange = GetCurrentDisplayedRange(scale);

                // ChangeValueScaleScaling takes the old autoscale, range, lock and log values
                // followed by the new ones; only the log flag differs here.
                UndoBuffer.Get.Execute(new ChangeValueScaleScaling(scale, scale.Autoscale, currentDisplayedRange, scale.IsLocked, scale.IsLogarithmic,
                                                                   scale.Autoscale, currentDisplayedRange, scale.IsLocked, !scale.IsLogarithmic));
            }
        }

        private class ToggleAutoscaleHandler
        {
            private readonly ValueScale myValueScale;

            public ToggleAutoscaleHandler(ValueScale valueScale)
            {
                myValueScale = valueScale;
            }

            public void Handler(object sender, EventArgs args)
            {
                ValueScale scale = myValueScale;
                DoubleRange currentDisplayedRange = GetCurrentDisplayedRange(scale);
                
                // Same pattern, but only the autoscale flag is flipped.
                UndoBuffer.Get.Execute(new ChangeValueScaleScaling(scale, scale.Autoscale, currentDisplayedRange, scale.IsLocked, scale.IsLogarithmic,
                                                                   !scale.Autoscale, currentDisplayedRange, scale.IsLocked, scale.IsLogarithmic));
            }
        }

        /// <summary>
        /// Autoscale/Lock/Unlock
        /// </summary>
        private class ToggleLockScaleHandler
        {
            private readonly ValueScale myValueScale;

            public ToggleLockScaleHandler(ValueScale valueScale)
            {
                myValueScale = valueScale;
            }

            public void Handler(object sender, EventArgs args)
            {
                ValueScale scale = myValueScale;
                DoubleRange currentDisplayedRange = GetCurrentDisplayedRange(scale);

                // Toggling the lock also switches autoscale off in the new state, and the current
                // displayed range becomes the fixed range.
                UndoBuffer.Get.Execute(new ChangeValueScaleScaling(scale, scale.Autoscale, currentDisplayedRange, scale.IsLocked, scale.IsLogarithmic,
                                                                   false, currentDisplayedRange, !scale.IsLocked, scale.IsLogarithmic));
            }

        }

        /// <summary>
        /// Edit Scale Settings
        /// </summary>
        private class EditScaleSettingsHandler
        {
            readonly ValueScale myValueScale;
            readonly IWin32Window myOwner;
            public EditScaleSettingsHandler(ValueScale valueScale, IWin32Window owner)
            {
                myValueScale = valueScale;
                myOwner = owner;
            }

            /// <summary>
            /// Opens the scale settings dialog, pre-filled from the scale, and queues a scaling
            /// change only when the result differs from the current settings.
            /// </summary>
            public void Handler(object sender, EventArgs args)
            {
                ValueScale scale = myValueScale;
                DoubleRange currentDisplayedRange = GetCurrentDisplayedRange(scale);

                // The dialog is disposed when the using block ends, including on the early returns
                // below.
                using (ValueScaleSettingsDlg dlg = new ValueScaleSettingsDlg())
                {
                    dlg.Init(scale.Autoscale, currentDisplayedRange, scale.IsLocked, scale.FormatDef);
                    // Any result other than OK leaves the scale untouched.
                    if (dlg.ShowDialog(myOwner) != DialogResult.OK)
                        return;

                    // Both old and new settings are autoscale, so any range typed in the dialog is
                    // ignored and nothing changes.
                    if (dlg.GetAutoScale() && scale.Autoscale)
                        return;
                    // Both are manual with the same range and lock; for example, a current range
                    // of 10 to 20 returned as 10 to 20 is skipped, while 10 to 25 is applied.
                    if (!dlg.GetAutoScale() && !scale.Autoscale &&
                        currentDisplayedRange.From == dlg.GetMinPrice() && currentDisplayedRange.To == dlg.GetMaxPrice() &&
                        scale.IsLocked == dlg.GetLocked())
                        return;

                    // Only OK gets here; the checks above skip unchanged settings.
                    UndoBuffer.Get.Execute(
                        new ChangeValueScaleScaling(scale, scale.Autoscale, currentDisplayedRange, scale.IsLocked, scale.IsLogarithmic,
                                                    dlg.GetAutoScale(),
                                                    new DoubleRange(dlg.GetMinPrice(), dlg.GetMaxPrice()),
                                                    dlg.GetLocked(), scale.IsLogarithmic));
                }
            }

        }

#endregion Scale menu handlers


        /// <summary>
        /// Cut for a time-scale object, built from the copy and delete handlers.
        /// </summary>
        private class CutTimeScaleObjectActionHandler
        {
            private readonly ForwardCurvesWindow myForwardCurvesWindow;
            private readonly TimeScaleObject myTimeScaleObject;

            public CutTimeScaleObjectActionHandler(ForwardCurvesWindow ForwardCurvesWindow, TimeScaleObject timeScaleObject)
            {
                myForwardCurvesWindow = ForwardCurvesWindow;
                myTimeScaleObject = timeScaleObject;
            }

            public void OnCutTimeScaleObject(object sender, EventArgs e)
            {
                CutTimeScaleObject();
            }

            public void CutTimeScaleObject()
            {
                // The delete runs only when the copy returned true, so a clipboard failure leaves
                // the object in place.
                if (new CopyTimeScaleObjectActionHandler(myForwardCurvesWindow, myTimeScaleObject).CopyTimeScaleObject())
                    new DeleteTimeScaleObjectActionHandler(myForwardCurvesWindow, myTimeScaleObject).DeleteTimeScaleObject();
            }
        }

        /// <summary>
        /// Cut for a layer object: copy with its visual object, then delete on success.
        /// </summary>
        private class CutLayerObjectActionHandler
        {
            private readonly ForwardCurvesWindow myForwardCurvesWindow;
            private readonly LayerObject myLayerObject;
            private readonly VisualObject myVisualObject;

            public CutLayerObjectActionHandler(ForwardCurvesWindow ForwardCurvesWindow, LayerObject layerObject, VisualObject visualObject)
            {
                myForwardCurvesWindow = ForwardCurvesWindow;
                myLayerObject = layerObject;
                myVisualObject = visualObject;
            }

            public void OnCutLayerObject(object sender, EventArgs e)
            {
                CutLayerObject();
            }

            public void CutLayerObject()
            {
                // A failed copy returns false and the delete handler is never created.
                if (new CopyLayerObjectActionHandler(myForwardCurvesWindow, myLayerObject, myVisualObject).CopyLayerObject())
                    new DeleteLayerObjectActionHandler(myForwardCurvesWindow, myLayerObject).DeleteLayerObject();
            }
        }

        /// <summary>
        /// Cut for a whole layer, optionally carrying the layer's symbol information to the
        /// clipboard.
        /// </summary>
        private class CutLayerActionHandler
        {
            private readonly Layer myLayer;
            private readonly DESymbolInfo myLayerSymbolInfo;
            private readonly ForwardCurvesWindow myForwardCurvesWindow;

            public CutLayerActionHandler(ForwardCurvesWindow ForwardCurvesWindow, Layer layer, DESymbolInfo layerSymbolInfo)
            {
                myLayer = layer;
                myLayerSymbolInfo = layerSymbolInfo;
                myForwardCurvesWindow = ForwardCurvesWindow;
            }

            public void OnCutLayer(object sender, EventArgs e)
            {
                CutLayer();
            }

            public void CutLayer()
            {
                Layer layer = myLayer;

                // The removal path depends on whether the layer is the last one in its group.
                if (new CopyLayerActionHandler(layer, myLayerSymbolInfo).CopyLayer())
                {
                    // If this was the last layer in the pane, delete the entire pane.
                    // This has to use a PaneHandler because it uses a different undo mechanism.
                    if (layer.LayerGroup.Layers.Count == 1)
                        new DeletePaneActionHandler(myForwardCurvesWindow, layer.LayerGroup).DeletePane();
                    else
                        UndoBuffer.Get.Execute(new DeleteValueScaleAndAssociatedLayersAction(
                            myForwardCurvesWindow.myChartControl.Chart, layer.ValueScale));
                }
            }
        }

        /// <summary>
        /// Puts a serialized layer on the clipboard, plus its symbol when one is given.
        /// </summary>
        private class CopyLayerActionHandler
        {
            private readonly Layer myLayer;
            private readonly DESymbolInfo myLayerSymbolInfo;

            public CopyLayerActionHandler(Layer layer, DESymbolInfo layerSymbolInfo)
            {
                myLayer = layer;
                myLayerSymbolInfo = layerSymbolInfo;
            }

            public void OnCopyLayer(object sender, EventArgs e)
            {
                CopyLayer();
            }

            public bool CopyLayer()
            {
                Layer layer = myLayer;

                DataObject dataObject = new DataObject();
                // The layer is serialized into a SerializedSaveable and stored under the layer
                // clipboard format.
                SerializedSaveable soap = SaveableSerializer.Serialize(layer);
                dataObject.SetData(DEFormats.DELayerFormat, soap);

                // Symbol information is optional; when present it is added as a one-entry symbol
                // list under the compound-symbol format.
                if (myLayerSymbolInfo != null)
                {
                    DESymbols symbols = new DESymbols();
                    symbols.Add(myLayerSymbolInfo);
                    dataObject.SetData(DEFormats.DECompoundSymbolFormat, symbols);
                }

                // Only ClipboardException is caught. Any other exception from the clipboard call
                // leaves this method without a return value.
                try
                {
                    ClipboardWrapper.SetDataObject(dataObject, true);
                    return true;
                }
                catch (ClipboardException)
                {
                    // The error dialog is owned by the form hosting the layer's group, and false
                    // tells a cutting caller not to delete.
                    DataExchangeExceptionDialog.Execute(myLayer.LayerGroup.Host.FindForm());
                    return false;
                }
            }
        }

        /// <summary>
        /// Cut for a layer group, which removes the entire pane containing it.
        /// </summary>
        private class CutLayerGroupActionHandler
        {
            private readonly LayerGroup myLayerGroup;
            private readonly DESymbolInfo myLayerGroupSymbolInfo;
            private readonly Chart myChart;

            public CutLayerGroupActionHandler(Chart chart, LayerGroup layerGroup, DESymbolInfo layerGroupSymbolInfo)
            {
                myLayerGroup = layerGroup;
                myLayerGroupSymbolInfo = layerGroupSymbolInfo;
                myChart = chart;
            }

            public void OnCutLayerGroup(object sender, EventArgs e)
            {
                CutLayerGroup();
            }

            public void CutLayerGroup()
            {
                // The pane is looked up before copying, and the same pane is then passed to the
                // delete action.
                Pane pane = myChart.GetPaneThatContains(myLayerGroup);

                // DeletePaneAction runs through the undo buffer, so the cut can be undone, but
                // only after a successful copy.
                if (new CopyLayerGroupActionHandler(myChart, myLayerGroup, myLayerGroupSymbolInfo).CopyLayerGroup())
                    UndoBuffer.Get.Execute(new DeletePaneAction(myChart, pane));
            }
        }

        /// <summary>
        /// Copies the pane that contains the layer group, rather than the group alone, to the
        /// clipboard.
        /// </summary>
        private class CopyLayerGroupActionHandler
        {
            private readonly LayerGroup myLayerGroup;
            private readonly DESymbolInfo myLayerGroupSymbolInfo;
            private Chart myChart;

            public CopyLayerGroupActionHandler(Chart chart, LayerGroup layerGroup, DESymbolInfo layerGroupSymbolInfo)
            {
                myLayerGroup = layerGroup;
                myLayerGroupSymbolInfo = layerGroupSymbolInfo;
                myChart = chart;
            }

            public void OnCopyLayerGroup(object sender, EventArgs e)
            {
                CopyLayerGroup();
            }

            public bool CopyLayerGroup()
            {
                try
                {
                    // The pane lookup and serialization sit inside the try, but only
                    // ClipboardException is caught and reported.
                    Pane pane = myChart.GetPaneThatContains(myLayerGroup);

                    // The whole pane is serialized under the pane clipboard format.
                    SerializedSaveable soap = SaveableSerializer.Serialize(pane);
                    DataObject obj = new DataObject();
                    obj.SetData(DEFormats.DEPaneFormat, soap);
                    ClipboardWrapper.SetDataObject(obj, true);

                    // Symbol information is optional and, when given, is added as a one-entry list
                    // under the compound-symbol format.
                    if (myLayerGroupSymbolInfo != null)
                    {
                        DESymbols symbols = new DESymbols();
                        symbols.Add(myLayerGroupSymbolInfo);
                        obj.SetData(DEFormats.DECompoundSymbolFormat, symbols);
                    }
                    // This call places the data object, including any symbol list added after the
                    // first call, on the clipboard.
                    ClipboardWrapper.SetDataObject(obj, true);
                    return true;
                }
                catch (ClipboardException)
                {
                    // On failure, the dialog is owned by the form hosting the layer group, and
                    // false tells the cut handler to keep the pane.
                    DataExchangeExceptionDialog.Execute(myLayerGroup.Host.FindForm());
                    return false;
                }
            }
        }

        /// <summary>
        /// Copies one time-scale object to the clipboard under the time-scale object format.
        /// </summary>
        private class CopyTimeScaleObjectActionHandler
        {
            private readonly TimeScaleObject myTimeScaleObject;
            private readonly ForwardCurvesWindow myForwardCurvesWindow;

            public CopyTimeScaleObjectActionHandler(ForwardCurvesWindow ForwardCurvesWindow, TimeScaleObject timeScaleObject)
            {
                myTimeScaleObject = timeScaleObject;
                myForwardCurvesWindow = ForwardCurvesWindow;
            }

            public void OnCopyTimeScaleObject(object sender, EventArgs e)
            {
                CopyTimeScaleObject();
            }

            public bool CopyTimeScaleObject()
            {
                DataObject dataObject = new DataObject();
                // The object is wrapped in a SaveableTimeScaleObject before serialization, and the
                // result is packed together with the object's name.
                SerializedSaveable soap = SaveableSerializer.Serialize(new SaveableTimeScaleObject(myTimeScaleObject));
                DETimeScaleObjectInfo infoObj = new DETimeScaleObjectInfo(soap, myTimeScaleObject.GetName());
                dataObject.SetData(DEFormats.DETimeScaleObjectFormat, infoObj);
                // Serialization happens before this try, so only failures of the clipboard call
                // itself are caught.
                try
                {
                    ClipboardWrapper.SetDataObject(dataObject, true);
                    return true;
                }
                catch (ClipboardException)
                {
                    // The window itself owns the error dialog; false stops a cut from deleting the
                    // object.
                    DataExchangeExceptionDialog.Execute(myForwardCurvesWindow);
                    return false;
                }
            }
        }

        private partial class CopyLayerObjectActionHandler
        {
        }

        #endregion
    }
}
