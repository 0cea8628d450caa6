/*
 * Pastes clipboard content into the chart (a whole pane, a layer, a layer object, a list of
 * symbols or a time-scale object) and handles property dialogs and context-menu changes for chart
 * objects. Changes are wrapped in user actions run through the global undo buffer or the chart's
 * ExecuteAction, and multi-step changes are grouped into one composite so that a single undo
 * reverses them. A symbol paste builds one layer object per symbol from its chart expression. The
 * first goes into an available empty layer and the rest become overlays or new panes, and
 * expression errors are collected for one dialog shown after the loop. A study property edit
 * gathers the dialog's input change, its data source change and its default-value changes into one
 * named composite.
 */
namespace Avalanche.Application.Charts {
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

public partial class ChartWindow :
    AvalancheFormBase,
    EditMenuUpdater,
    AddedToWorkspaceListener,
    ControlFix,
    DomObjectContainer,
    DomObject,
    ContextMenuOpener,
    Saveable,
    IPrintable,
    IPrintableHeader,
    ISymbolEditReplacer,
    ISymbolLinkReceiver,
    ISymbolLinkClient
{
    //================================================================
    void OnPastePane (object sender, EventArgs e) {
        // When no layer group is on the clipboard, this handler does nothing.
        if (ClipboardSupport.IsLayerGroupInClipboard()) {
            SerializedSaveable savedLayerGroup = ClipboardSupport.PackagedLayerGroupInClipboard();
            // The add action is only built here; it runs later, either alone or as the first step
            // of a composite.
            UserAction action1 = new AddPaneAction(myChartControl.Chart, savedLayerGroup, true);

            // now see if there is an empty layer in the new pane
            // we will delete the empty layer if it exists
            Layer emptyLayer = myChartControl.Chart.FindEmptyLayerInNewPane(true);
            // When an empty layer exists, its pane is deleted in the same composite that adds the
            // pasted pane, and the composite takes the add action's name, so one undo restores
            // both.
            if (emptyLayer != null) {
                // The pane is found through the empty layer's group, and that index is then used
                // to pick the pane from Panes.
                int paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(emptyLayer.LayerGroup);
                Pane pane = (Pane)myChartControl.Chart.Panes[paneNumber];
                CompositeAction compound = new CompositeAction(action1.GetActionName());
                compound.AddUserAction(action1);
                compound.AddUserAction(new DeletePaneAction(myChartControl.Chart, pane));
                UndoBuffer.Get.Execute(compound);
            } else
                UndoBuffer.Get.Execute(action1);
        }
    }
  
    //================================================================
    void PasteLayerAsOverlay (LayerGroup layerGroup) {
        // Blank means exactly one layer holding zero objects. A group with one layer and 3 objects
        // is not blank, and neither is a group with two empty layers.
        bool layerGroupIsBlank = layerGroup.Layers.Count == 1 && ((Layer)layerGroup.Layers[0]).LayerObjects.Count == 0;

        // The pane index is read before any action runs, so it refers to the pane holding this
        // group as the chart is now.
        int paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(layerGroup);
        SerializedSaveable layerSaved = ClipboardSupport.PackagedLayerInClipboard();
        UserAction action1 = new AddLayerAsOverlayAction(myChartControl.Chart, layerSaved, paneNumber, true);

        // If the blank layer is the only thing in this ValueScale, delete the ValueScale
        if (layerGroupIsBlank) {
            Layer layer = (Layer)layerGroup.Layers[0];
            // The overlay is added first and then the blank layer's value scale and its layers are
            // deleted, both under the add action's name.
            UserAction action2 = new DeleteValueScaleAndAssociatedLayersAction(myChartControl.Chart, layer.ValueScale);
            CompositeAction compound = new CompositeAction(action1.GetActionName());
            compound.AddUserAction(action1);
            compound.AddUserAction(action2);
            UndoBuffer.Get.Execute(compound);
        } else
            UndoBuffer.Get.Execute(action1);
    }

    //================================================================
    void PasteLayerObjectAsOverlay (LayerGroup layerGroup) {
        // This uses the same blank test as PasteLayerAsOverlay. layerFromGroup is the single empty
        // layer to fill, or null when the group already has content.
        bool isLayerGroupEmpty = layerGroup.Layers.Count == 1 && ((Layer)layerGroup.Layers[0]).LayerObjects.Count == 0;
        Layer layerFromGroup = isLayerGroupEmpty ? (Layer)layerGroup.Layers[0] : null;

        // A packaged layer object is checked before symbol names, so it wins when both are
        // present.
        if (ClipboardSupport.IsLayerObjectInClipboard()) {
            SerializedSaveable serializedLayerObject = ClipboardSupport.PackagedLayerObjectInClipboard();
            if (isLayerGroupEmpty) {
                // The empty layer receives the object directly, and its value scale is passed
                // along to ExecuteAction.
                myChartControl.Chart.ExecuteAction(
                    new AddNewObjectToExistingLayerAction(
                        layerFromGroup, serializedLayerObject, ClipboardSupport.NameInClipboard(),
                        myKit, myChartControl.Chart.TimeSeriesProperties
                    ), layerFromGroup.ValueScale
                );
            } else {
                // A non-empty group gets the object as an overlay in the pane that holds the
                // group.
                int paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(layerGroup);
                myChartControl.Chart.ExecuteAction(new AddNewObjectAsOverlayAction(
                    myChartControl.Chart, serializedLayerObject, ClipboardSupport.NameInClipboard(),
                    paneNumber, myKit, myChartControl.Chart.TimeSeriesProperties
                ));
            }
        } else if (ClipboardSupport.AreSymbolNamesInClipboard()) {
            DESymbols symbols = ClipboardSupport.SymbolNamesInClipboard();
            string actionName = "";
            // The composite opens with an empty name and is named at EndCompositeAction, once the
            // number of added symbols is known.
            UndoBuffer.Get.BeginCompositeAction("");
            SymbolCreationErrorDialog errorDialog = null;
            // The count starts at the number of symbols and drops by one per failed expression, so
            // it ends as the number added. With 5 symbols and 2 failures it ends at 3, giving "Add
            // 3 symbols to the Chart".
            int addSymbolCount = symbols.Count;
            foreach (DESymbolInfo symbol in symbols) {
                string chartExpression = symbol.ChartExpression;
                try {
                    // Each symbol's color is asked of the target group, once per symbol.
                    SerializedSaveable serializedLayerObject = CreateAndPackageLayerObjectFromExpression(
                        chartExpression, layerGroup.GetGoodObjectColorWithAlternate(), ChartsTemplate.GetPlotStyleDefaults()
                    );
                    if (layerFromGroup != null) {
                        UserAction action = new AddNewObjectToExistingLayerAction(
                            layerFromGroup, serializedLayerObject, chartExpression,
                            myKit, myChartControl.Chart.TimeSeriesProperties
                        );
                        myChartControl.Chart.ExecuteAction(action, layerFromGroup.ValueScale);
                        layerFromGroup = null;  // the first symbol goes into the layer, the rest go as overlays
                        actionName = action.GetActionName();
                    } else {
                        // The pane index is looked up again on every pass rather than once before
                        // the loop.
                        int paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(layerGroup);
                        UserAction action = new AddNewObjectAsOverlayAction(
                            myChartControl.Chart, serializedLayerObject, chartExpression, paneNumber,
                            myKit, myChartControl.Chart.TimeSeriesProperties
                        );
                        myChartControl.Chart.ExecuteAction(action);
                        actionName = action.GetActionName();
                    }
                } catch (ExpressionException e) {
                    // The error dialog is created only on the first failure, and later failures
                    // are added to the same dialog.
                    if (errorDialog == null)
                        errorDialog = new SymbolCreationErrorDialog();
                    errorDialog.AddExpressionException(e, chartExpression);
                    --addSymbolCount;
                }
            }
            // The errors are shown once, modally, after every symbol has been tried, and the
            // dialog is then disposed.
            if (errorDialog != null) {
                errorDialog.ShowDialog(this);
                errorDialog.Dispose();
            }
            // With one added symbol the name stays that of its action, and with none it stays
            // empty.
            if (addSymbolCount > 1)
                actionName = "Add " + addSymbolCount + " symbols to the Chart";
            UndoBuffer.Get.EndCompositeAction(actionName);
        } else {
            Param.Check(false);
        }
    }

    //================================================================
    void OnPasteTimeScaleObject (object sender, EventArgs e) {
        // A time-scale object is added to the chart's TimeScale rather than to a layer.
        if (ClipboardSupport.IsTimeScaleObjectInClipboard()) {
            SerializedSaveable serializedTimeScaleObject = ClipboardSupport.PackagedTimeScaleObjectInClipboard();
            myChartControl.Chart.ExecuteAction(
                new AddNewTimeScaleObject(
                    myChartControl.Chart.TimeScale, serializedTimeScaleObject, ClipboardSupport.TimeScaleObjectNameInClipboard(),
                    myKit, myChartControl.Chart.TimeSeriesProperties
                )
            );
        } else {
            Param.Check(false);
       } 
    }

    //================================================================
    void OnPasteLayerObjectToNewPane (object sender, EventArgs e) {
        // The empty layer is looked up once, before the clipboard is checked. This call passes no
        // argument, unlike the one in OnPastePane, which passes true.
        Layer layerFromEmptyPane = myChartControl.Chart.FindEmptyLayerInNewPane();

        if (ClipboardSupport.IsLayerObjectInClipboard()) {
            SerializedSaveable serializedLayerObject = ClipboardSupport.PackagedLayerObjectInClipboard();
            // An existing empty layer in a new pane is filled instead of creating another pane.
            if (layerFromEmptyPane != null) {
                myChartControl.Chart.ExecuteAction(
                    new AddNewObjectToExistingLayerAction(
                        layerFromEmptyPane, serializedLayerObject, ClipboardSupport.NameInClipboard(),
                        myKit, myChartControl.Chart.TimeSeriesProperties
                    ), layerFromEmptyPane.ValueScale
                );
            } else {
                myChartControl.Chart.ExecuteAction(
                    new AddNewObjectToNewPaneAction(
                        myChartControl.Chart, serializedLayerObject, ClipboardSupport.NameInClipboard(),
                        myKit, myChartControl.Chart.TimeSeriesProperties
                    )
                );
            }
        } else if (ClipboardSupport.AreSymbolNamesInClipboard()) {
            DESymbols symbols = ClipboardSupport.SymbolNamesInClipboard();
            string actionName = "";
            UndoBuffer.Get.BeginCompositeAction("");
            SymbolCreationErrorDialog errorDialog = null;
            int addSymbolCount = symbols.Count;
            foreach (DESymbolInfo symbol in symbols) {
                string chartExpression = symbol.ChartExpression;
                try {
                    SerializedSaveable serializedLayerObject = CreateAndPackageLayerObjectFromExpression(
                        chartExpression, 
                        layerFromEmptyPane != null ? layerFromEmptyPane.LayerGroup.GetGoodObjectColorWithAlternate() : GetNewPaneObjectColorWithAlternate(),
                        ChartsTemplate.GetPlotStyleDefaults()
                    );
                    if (layerFromEmptyPane != null) {
                        UserAction action = new AddNewObjectToExistingLayerAction(
                            layerFromEmptyPane, serializedLayerObject, chartExpression,
                            myKit, myChartControl.Chart.TimeSeriesProperties
                        );
                        myChartControl.Chart.ExecuteAction(action, layerFromEmptyPane.ValueScale);
                        layerFromEmptyPane = null;  // the first symbol goes into the layer, the rest go as overlays
                        actionName = action.GetActionName();
                    } else {
                        // Every symbol after the first gets a pane of its own.
                        UserAction action = new AddNewObjectToNewPaneAction(
                            myChartControl.Chart, serializedLayerObject, chartExpression,
                            myKit, myChartControl.Chart.TimeSeriesProperties
                        );
                        myChartControl.Chart.ExecuteAction(action);
                        actionName = action.GetActionName();
                    }
                } catch (ExpressionException ex) {
                    if (errorDialog == null)
                        errorDialog = new SymbolCreationErrorDialog();
                    errorDialog.AddExpressionException(ex, chartExpression);
                    --addSymbolCount;
                }
            }
            // As in PasteLayerObjectAsOverlay, all failed expressions are reported together after
            // the loop.
            if (errorDialog != null) {
                errorDialog.ShowDialog(this);
                errorDialog.Dispose();
            }
            // The composite is named by the success count, e.g. 4 symbols with 1 failure gives
            // "Add 3 symbols to the Chart".
            if (addSymbolCount > 1)
                actionName = "Add " + addSymbolCount + " symbols to the Chart";
            UndoBuffer.Get.EndCompositeAction(actionName);
        } else {
            Param.Check(false);
        }
    }

    //================================================================
    void OpeningObjectWithAPropertiesDialog (LayerObject layerObject) {
        // A layer object that has a dialog itself goes through ProcessObjectProperties. Otherwise
        // its dialog is shown only when it has exactly one visual object and that object provides
        // a dialog.
        ObjectWithAPropertiesDialog objWithPropDialog;
        if (layerObject is ObjectWithAPropertiesDialog) {
            objWithPropDialog = (ObjectWithAPropertiesDialog)layerObject;
            ProcessObjectProperties(objWithPropDialog);
        } else {
            VisualObject[] visualObjs = layerObject.GetVisualObjects();
            // Zero or several visual objects, or a single one without a dialog, fall through to
            // Param.Check(false).
            if (visualObjs.Length == 1 && visualObjs[0] is ObjectWithAPropertiesDialog) {
                // The visual object's dialog gets a null argument, and its result is not used.
                ObjectWithAPropertiesDialogArgument objPropArg = null;
                ((ObjectWithAPropertiesDialog)visualObjs[0]).ShowPropertiesDialog(layerObject.Layer.LayerGroup.Host, objPropArg);
            } else {
                Param.Check(false);
            }
        }
    }

    //================================================================
    void OnDoubleClickedObjectWithAPropertiesDialog (ObjectWithAPropertiesDialog objectWithAPropertiesDialog) {
        // Dispatch is by runtime type, and LayerObject is tested first. The dialog's host comes
        // from the owning layer group, or from the time-scale object's owner.
        if (objectWithAPropertiesDialog is LayerObject) {
            ProcessObjectProperties(objectWithAPropertiesDialog);
        } else if (objectWithAPropertiesDialog is VisualObject) {
            // A visual object reaches its host through its owning layer object.
            LayerObject layerObject = ((VisualObject)objectWithAPropertiesDialog).Owner;
            ObjectWithAPropertiesDialogArgument objPropArg = null;
            objectWithAPropertiesDialog.ShowPropertiesDialog(layerObject.Layer.LayerGroup.Host, objPropArg);
        } else if (objectWithAPropertiesDialog is TimeScaleObject) {
            TimeScaleObject timeScaleObject = (TimeScaleObject)objectWithAPropertiesDialog;
            ObjectWithAPropertiesDialogArgument objPropArg = null;
            objectWithAPropertiesDialog.ShowPropertiesDialog(timeScaleObject.Owner.Host, objPropArg);
        } else {
            Param.Check(false);
        }
    }

    //================================================================
    void MeasureItemEventHandler (object sender, MeasureItemEventArgs e) {
        // Each color item is sized to the measured size of two characters in the form's font,
        // truncated to int, so a measured width of 14.7 becomes 14.
        SizeF size = e.Graphics.MeasureString("xx", this.Font);
        e.ItemHeight = (int)size.Height;
        e.ItemWidth = (int)size.Width;       
     }

	//----------------------------------------------------------------				
    void DrawColorItemEventHandler (object sender, DrawItemEventArgs e) {
        // put a solid rectangle of the item's color in the menuitem size 
		int argb = int.Parse((sender as MenuItem).Text);
		// The menu item text holds the color as a decimal ARGB integer, and int.Parse throws on
		// text that is not one. For example, "-16777216" is 0xFF000000, which is opaque black.
		Color itemColor = Color.FromArgb(argb);

        // Selected is a flag within State, so it is tested with a bit mask.
        bool isSelectedItem = (e.State & DrawItemState.Selected) != 0;

        using (Brush brush = new SolidBrush(itemColor))
        {
            // The whole item rectangle is filled with the color itself.
            e.Graphics.FillRectangle(brush, e.Bounds);
        }

        // A selected item gets a 2-pixel hatched border in the form's fore and back colors. Other
        // items get a plain border in the back color.
        using (Pen pen = isSelectedItem
                   ? new Pen(new HatchBrush(HatchStyle.DarkDownwardDiagonal, this.ForeColor, this.BackColor), 2)
                   : new Pen(this.BackColor))
        {
            // Inset alignment keeps the stroke inside e.Bounds, so the border does not spill onto
            // neighboring items.
            pen.Alignment = PenAlignment.Inset;
            e.Graphics.DrawRectangle(pen, e.Bounds);
        }
    }

    //----------------------------------------------------------------				
    void OnColorSelectedFromContextMenu (object sender, System.EventArgs args) {
		// The text is parsed the same way as in DrawColorItemEventHandler, so the color drawn is
		// the color applied.
		int argb = int.Parse((sender as MenuItem).Text);
		Color itemColor = Color.FromArgb(argb);
		object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
        Colored coloredItem = null;
        // The selection is either Colored itself or a WithColored that exposes one. Any other
        // selection is ignored.
        if (selectedObject is Colored) {
            coloredItem = (Colored)selectedObject;
        } else if (selectedObject is WithColored) {
            coloredItem = ((WithColored)selectedObject).Colored;
        }
        // No action is recorded when the color is unchanged, which keeps no-op entries out of the
        // undo history. The action receives both the new and the old color.
        if (coloredItem != null && coloredItem.Color != itemColor) {
            UndoBuffer.Get.Execute(new ChangeColorAction(coloredItem, itemColor, coloredItem.Color));
        }
    }
    
    //----------------------------------------------------------------				
    void OnAlternateColorSelectedFromContextMenu (object sender, System.EventArgs args) {
		int argb = int.Parse((sender as MenuItem).Text);
		Color itemColor = Color.FromArgb(argb);

		object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
        // Selections without an alternate color are ignored.
        if (selectedObject is AlternateColored) {
            AlternateColored alternateColoredItem = (AlternateColored)selectedObject;
            if (alternateColoredItem.AlternateColor != itemColor) {
                UndoBuffer.Get.Execute(new ChangeAlternateColorAction(alternateColoredItem, itemColor, alternateColoredItem.AlternateColor));
            }
        }
    }

    //----------------------------------------------------------------				
    void OnFontSizeSelectedFromContextMenu (object sender, System.EventArgs args) {
		// The menu text is the size itself, and a selection at that size already is left alone.
		int fontSize = int.Parse((sender as MenuItem).Text);

		object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
        if (selectedObject is FontSizeable) {
            FontSizeable fontSizeableItem = selectedObject as FontSizeable;
            if (fontSizeableItem.FontSize != fontSize) {
                UndoBuffer.Get.Execute(new ChangeFontSizeAction(fontSizeableItem, fontSize, fontSizeableItem.FontSize));
            }
        }
    }

   //================================================================
   void ProcessObjectProperties (ObjectWithAPropertiesDialog objectWithAPropertiesDialog) {
        // The cast requires a LayerObject and throws InvalidCastException otherwise. Both callers
        // pass only layer objects here.
        LayerObject layerObject = (LayerObject)objectWithAPropertiesDialog;
        ObjectWithAPropertiesDialogArgument objectDialogArgument = null;
        // Only studies get a dialog argument: a template-GUID lookup, the chart, and
        // ValidateExpression for checking expressions typed in the dialog.
        if (objectWithAPropertiesDialog is Study) {
            objectDialogArgument = new Study.StudyPropertiesDialogArgument(
                new StudyTemplateCollectionContainsGuid(ChartsTemplate.StudyTemplates.ContainsGuid),
                myChartControl.Chart, new Study.ValidateExpressionAndShowHint(ValidateExpression)
            );
        }

        ObjectWithAPropertiesDialogResult objPropResult = objectWithAPropertiesDialog.ShowPropertiesDialog(
                                                layerObject.Layer.LayerGroup.Host, objectDialogArgument);
        // Any other result, including null, makes no change.
        if (objPropResult is DalleZo.Avalanche.TimeSeriesSuite.Studies.Study.StudyPropertiesDialogResult) {
            Study study = (Study)layerObject;
            
            // UpdateSymbolTextBoxAction runs both first and last inside the composite, bracketing
            // the study changes.
            UndoBuffer.Get.BeginCompositeAction("Change Study Properties");
            UndoBuffer.Get.Execute(new UpdateSymbolTextBoxAction(this));
            
            DalleZo.Avalanche.TimeSeriesSuite.Studies.Study.StudyPropertiesDialogResult studyPropResult =
                            (DalleZo.Avalanche.TimeSeriesSuite.Studies.Study.StudyPropertiesDialogResult)objPropResult;

            UserAction dataSourceAction = null;
            // A held data source change becomes an action only now, with
            // CreateChartDataSourceFromExpression supplied to build the new source.
            if (studyPropResult.HeldPropertyAction != null) {
                Study.ChangeDataSourcePropertyHolder heldPropertyAction = 
                    (Study.ChangeDataSourcePropertyHolder)studyPropResult.HeldPropertyAction;
                dataSourceAction = heldPropertyAction.GetAction(new Study.ProvideChartDataSourceFromExpression(CreateChartDataSourceFromExpression));
            }

            // There are three cases. With both changes, the input change and the data source
            // change run in that order in one CompositeAction2 wrapped in a notify action. With
            // only one change, that change is wrapped alone. With neither, no notify action runs.
            if (studyPropResult.Action != null) {
                if (dataSourceAction == null) {
                    Study.NotifyStudyOfChangedInputsAction inputsAction = 
                        new Study.NotifyStudyOfChangedInputsAction(
                            study, studyPropResult.Action, "Change Study Properties"
                        );
                    UndoBuffer.Get.Execute(inputsAction);
                } else {
                    UndoBuffer.Get.Execute(
                        new Study.NotifyStudyOfChangedInputsAction(
                            study, 
                            new CompositeAction2(new UserAction[]{studyPropResult.Action, dataSourceAction}, "Change Study Properties"),
                            "Change Study Properties"
                        )
                    );
                }
            } else if (dataSourceAction != null) {
                Study.NotifyStudyOfChangedInputsAction inputsAction = 
                    new Study.NotifyStudyOfChangedInputsAction(study, dataSourceAction, "Change Study Properties");
                UndoBuffer.Get.Execute(inputsAction);
            }
            // Each changed default becomes its own template action inside the same composite.
            foreach (Study.PropertyDefaultValueChanged changedProp in studyPropResult.GetAllDefaultPropertyValueChanges()) {
                UserAction act = ChartsTemplate.GetChangeDefaultPropertyAction(changedProp);
                UndoBuffer.Get.Execute(act);
            }
            
            UndoBuffer.Get.Execute(new UpdateSymbolTextBoxAction(this));
            // The composite's name records whether any defaults changed.
            UndoBuffer.Get.EndCompositeAction(studyPropResult.AreThereAnyDefaultPropertyValueChanges()
                                      ? "Change Study Properties and defaults" : "Change Study Properties");
        }
   }

    //================================================================
    ChartDataSource CreateChartDataSourceFromExpression (string expression) {
        // The functions are those available to layer-object expressions for this kit and the
        // chart's time series properties.
        FunctionCollection functions = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, myChartControl.Chart.TimeSeriesProperties);
        // The expression is passed through ExpressionConverter.UpdateExpression before the data
        // source is created from it.
        string expressionToBeValidated = ExpressionConverter.UpdateExpression(expression, myKit);
        return ChartDataSourceCreator.Create(functions, expressionToBeValidated, myKit, myChartControl.Chart.TimeSeriesProperties, true);
    }

    //================================================================
    bool ValidateExpression (ref string expression, Control c) {
        // The expression is passed by ref, so any text the validator updates flows back to the
        // study dialog.
        return InputValidator.UpdateValidateAndShowHint(myKit, ref expression, PreferWhat.Nothing, c);
    }
}
}
