/*
 * Handles dragging and dropping onto a chart's layer groups, value scales and time scale, handles
 * the space key typed on them, and exposes three context-menu events. The DragEnter handlers
 * accept either packaged layer-object data or symbol data and create the shared myDNDFeedback
 * painter. The DragOver handlers pick Move or Copy and move that painter, and DragLeave or
 * DragDrop ends it, disposes it and clears the field. A drop turns the dragged data into undoable
 * chart actions. A packaged layer object becomes one action, while symbols are parsed one at a
 * time inside a single composite undo action, and any parse failures are collected into one error
 * dialog. After a drop, the action name, a description of what was dropped and a fixed "Chart"
 * description are written back into the drag's data object.
 */
namespace Avalanche.Application.Charts {
    public partial class ChartWindow : DalleZo.Avalanche.PlugIn.AvalancheFormBase, DalleZo.Avalanche.PlugIn.EditMenuUpdater, DalleZo.Avalanche.PlugIn.AddedToWorkspaceListener, DalleZo.Avalanche.Charts.ControlFix, DalleZo.Utility.Undo.DomObjectContainer, DalleZo.Utility.Undo.DomObject, ContextMenuOpener, DalleZo.Avalanche.Utility.Saveable, DalleZo.Avalanche.Printing.IPrintable, DalleZo.Avalanche.Printing.IPrintableHeader, DalleZo.Avalanche.ISymbolEditReplacer, DalleZo.Avalanche.ISymbolLinkReceiver, DalleZo.Avalanche.ISymbolLinkClient {
        /// <summary>
        /// Ends the feedback when a drag leaves a layer group. The painter is told to leave, then
        /// disposed, and the field is cleared so DragOver handlers stop moving it and the next
        /// DragEnter starts fresh.
        /// </summary>
        private void OnLayerGroupSystemDragLeave(DalleZo.Avalanche.Charts.LayerGroup layerGroup, System.EventArgs args) {
            if (myDNDFeedback != null) {
                myDNDFeedback.Leave();
                myDNDFeedback.Dispose();
                myDNDFeedback = null;
            }
        }
        /// <summary>
        /// Drops layer-object or symbol data onto a layer group. A group with exactly one layer is
        /// handled specially: its main layer object can be replaced, and if that layer holds no
        /// objects it is filled directly instead of receiving an overlay. Data in neither format is
        /// ignored once the feedback is cleared.
        /// </summary>
        private void OnLayerGroupSystemDragDrop(DalleZo.Avalanche.Charts.LayerGroup layerGroup, System.Windows.Forms.DragEventArgs args) {
            // The feedback is torn down before anything else, so the drop painting is gone before
            // actions run or a modal error dialog opens.
            if (myDNDFeedback != null) {
                myDNDFeedback.Leave();
                myDNDFeedback.Dispose();
                myDNDFeedback = null;
            }
            // Only a group with exactly one layer offers an object to replace. With two or more
            // layers this stays null, so the drop can only add.
            DalleZo.Avalanche.Charts.LayerObject existingLayerObject = layerGroup.Layers.Count == 1 ? DalleZo.Avalanche.Charts.LayerObjectFinder.GetMainLayerObject(layerGroup.Layers[0], false) : null;
            // Set only when the single layer has no layer objects. For example, one layer holding
            // 0 objects yields that layer, while one layer holding 1 object yields null.
            DalleZo.Avalanche.Charts.Layer emptyLayer = (layerGroup.Layers.Count == 1) && (((DalleZo.Avalanche.Charts.Layer)layerGroup.Layers[0]).LayerObjects.Count == 0) ? ((DalleZo.Avalanche.Charts.Layer)layerGroup.Layers[0]) : null;
            // This is the packaged layer-object path, and it always produces exactly one action.
            if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)) {
                DalleZo.Avalanche.DataExchange.DELayerObjectInfo info = ((DalleZo.Avalanche.DataExchange.DELayerObjectInfo)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)));
                DalleZo.Avalanche.Utility.SerializedSaveable package = info.Package;
                DalleZo.Utility.Undo.UserAction action;
                // True when the drag started from a layer group in the same chart context as this
                // target. In that case the drop adds rather than replaces, so an existing object
                // is replaced only by objects dragged in from another chart context.
                bool dragSameLayerGroup = (myDragInitiator != null) && (myDragInitiator.ChartContext == layerGroup.ChartContext);
                // There are three outcomes: replace the existing main object, fill the empty
                // single layer, or add the package as an overlay in the pane that holds this
                // group.
                if ((existingLayerObject != null) && !dragSameLayerGroup) {
                    action = new DalleZo.Avalanche.Charts.ReplaceObjectAction(existingLayerObject, package, this.myChartControl.Chart, true);
                    myChartControl.Chart.ExecuteAction(action, existingLayerObject.Layer.ValueScale);
                } else {
                    if (!(emptyLayer != null)) {
                        // The pane index for the overlay is looked up through the chart, because
                        // the event supplies only the layer group.
                        int pane = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(layerGroup);
                        // Overlay additions run without a value scale argument, while replace and
                        // fill actions pass the affected layer's value scale.
                        action = new DalleZo.Avalanche.Charts.AddNewObjectAsOverlayAction(myChartControl.Chart, package, info.Name, pane, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                        myChartControl.Chart.ExecuteAction(action);
                    } else {
                        action = new DalleZo.Avalanche.Charts.AddNewObjectToExistingLayerAction(emptyLayer, package, info.Name, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                        myChartControl.Chart.ExecuteAction(action, emptyLayer.ValueScale);
                    }
                }
                // Results are written back into the drag's data object: the undo action's name,
                // the dropped object's name, and a fixed "Chart" target description.
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, action.GetActionName());
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, info.Name);
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Chart");
            } else {
                // Symbol path: each chart expression becomes its own layer object. All of them are
                // wrapped in one composite undo action, so a single Undo reverts the whole drop.
                if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)) {
                    DalleZo.Avalanche.DataExchange.DESymbols symbols = ((DalleZo.Avalanche.DataExchange.DESymbols)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)));
                    string lastActionName = "";
                    // The composite is opened with an empty name. EndCompositeAction below gives
                    // it its final name once the number of created symbols is known.
                    DalleZo.Utility.Undo.UndoBuffer.Get.BeginCompositeAction("");
                    DalleZo.Utility.Colored goodObjColor = null;
                    DalleZo.Utility.AlternateColored altObjColor = null;
                    // Colors are taken from the first visual object of the existing main object,
                    // but only when that object implements Colored and/or AlternateColored.
                    if (existingLayerObject != null) {
                        DalleZo.Avalanche.Charts.VisualObject existingVO = existingLayerObject.GetVisualObjects().Length > 0 ? existingLayerObject.GetVisualObjects()[0] : null;
                        goodObjColor = ((existingVO != null) && (existingVO is DalleZo.Utility.Colored)) ? ((DalleZo.Utility.Colored)existingVO) : null;
                        altObjColor = ((existingVO != null) && (existingVO is DalleZo.Utility.AlternateColored)) ? ((DalleZo.Utility.AlternateColored)existingVO) : null;
                    }
                    System.Drawing.Color[] colorToUse = null;
                    // Example: a visual object implementing both interfaces gives {Color,
                    // AlternateColor}, and one implementing only Colored gives {Color}.
                    // AlternateColored alone, neither interface, or no existing object falls back
                    // to the layer group's suggested colors.
                    if (goodObjColor != null) {
                        if (altObjColor != null) {
                            System.Drawing.Color[] arrayColor = { goodObjColor.Color, altObjColor.AlternateColor };
                            colorToUse = arrayColor;
                        } else {
                            System.Drawing.Color[] arrayColor = { goodObjColor.Color };
                            colorToUse = arrayColor;
                        }
                    } else {
                        colorToUse = layerGroup.GetGoodObjectColorWithAlternate();
                    }
                    // With several symbols nothing is replaced; every symbol is added, so the
                    // first symbol of a multi-symbol drop cannot overwrite the existing object.
                    if (symbols.Count > 1) {
                        existingLayerObject = null;
                    }
                    SymbolCreationErrorDialog anErrorDialog = null;
                    // Starts at the full count and is decremented for each failed expression, so
                    // after the loop it holds the number actually created.
                    int numSymbolsCreated = symbols.Count;
                    string createdSymbolDesc = "";
                    foreach (DalleZo.Avalanche.DataExchange.DESymbolInfo symInfo in symbols) {
                        string chartExpression = symInfo.ChartExpression;
                        // An ExpressionException raised while building or applying one symbol
                        // sends that expression to the error dialog and skips it; the remaining
                        // symbols are still processed.
                        try {
                            DalleZo.Avalanche.Utility.SerializedSaveable package = CreateAndPackageLayerObjectFromExpression(chartExpression, colorToUse, existingLayerObject, ChartsTemplate.GetPlotStyleDefaults());
                            DalleZo.Utility.Undo.UserAction action;
                            if (existingLayerObject != null) {
                                action = new DalleZo.Avalanche.Charts.ReplaceObjectAction(existingLayerObject, package, this.myChartControl.Chart, true);
                                myChartControl.Chart.ExecuteAction(action, existingLayerObject.Layer.ValueScale);
                                // Cleared after the single replacement so the existing object is
                                // used at most once.
                                existingLayerObject = null;
                            } else {
                                if (!(emptyLayer != null)) {
                                    int pane = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(layerGroup);
                                    action = new DalleZo.Avalanche.Charts.AddNewObjectAsOverlayAction(myChartControl.Chart, package, chartExpression, pane, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                                    myChartControl.Chart.ExecuteAction(action);
                                } else {
                                    action = new DalleZo.Avalanche.Charts.AddNewObjectToExistingLayerAction(emptyLayer, package, chartExpression, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                                    myChartControl.Chart.ExecuteAction(action, emptyLayer.ValueScale);
                                    // Cleared after its first use, so any later symbol in the same
                                    // drop becomes an overlay instead of going into the same
                                    // layer.
                                    emptyLayer = null;
                                }
                            }
                            // Overwritten on each success, so when exactly one symbol succeeds its
                            // own action name and expression are reported.
                            lastActionName = action.GetActionName();
                            createdSymbolDesc = chartExpression;
                        } catch (DalleZo.Avalanche.Expressions.ExpressionException exception) {
                            // The dialog is created on the first failure and reused to collect
                            // every failing expression.
                            if (anErrorDialog == null) {
                                anErrorDialog = new SymbolCreationErrorDialog();
                            }
                            anErrorDialog.AddExpressionException(exception, chartExpression);
                            numSymbolsCreated--;
                        }
                    }
                    // Shown once, modally, after every symbol has been tried, and disposed right
                    // after.
                    if (anErrorDialog != null) {
                        anErrorDialog.ShowDialog(this);
                        anErrorDialog.Dispose();
                    }
                    // Example: 3 symbols with 1 failure leave numSymbolsCreated at 2, which gives
                    // "Add 2 symbols to the Chart" and "2 symbols". With 1 created, that action's
                    // name and expression are used. With 0, neither format is written and the
                    // composite closes with an empty name.
                    if (numSymbolsCreated > 1) {
                        lastActionName = "Add " + numSymbolsCreated + " symbols to the Chart";
                        args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, lastActionName);
                        args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, (numSymbolsCreated.ToString() + " symbols"));
                    } else {
                        if (numSymbolsCreated == 1) {
                            args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, lastActionName);
                            args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, createdSymbolDesc);
                        }
                    }
                    // A partial drop is reported as Copy rather than Move, so the drag is not
                    // reported as having moved every item. Example: 2 of 3 created with Effect
                    // Move ends as Copy.
                    if ((numSymbolsCreated != symbols.Count) && (args.Effect == System.Windows.Forms.DragDropEffects.Move)) {
                        args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    }
                    // Closes the composite begun above and gives it the name chosen from the
                    // created count.
                    DalleZo.Utility.Undo.UndoBuffer.Get.EndCompositeAction(lastActionName);
                    args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Chart");
                }
            }
        }
        /// <summary>
        /// Accepts a drag over a value scale. Drags that started from this scale's own layer group
        /// are refused. Layer-object data is accepted with feedback showing its name, and symbol
        /// data with feedback showing each chart expression, both as Copy. Anything else gets None.
        /// </summary>
        private void OnValueScaleSystemDragEnter(DalleZo.Avalanche.Charts.ValueScale valueScale, System.Windows.Forms.DragEventArgs args) {
            if (valueScale.LayerGroup == myDragInitiator) {
                args.Effect = System.Windows.Forms.DragDropEffects.None;
            } else {
                if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)) {
                    DalleZo.Avalanche.DataExchange.DELayerObjectInfo info = ((DalleZo.Avalanche.DataExchange.DELayerObjectInfo)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)));
                    string name = info.Name;
                    // The painter is attached to the scale's host control, and Enter draws it at
                    // the cursor point given by the event.
                    myDNDFeedback = new DalleZo.Avalanche.DataExchange.DNDFeedbackPainter((valueScale.Host as System.Windows.Forms.Control), true, new string[] {
                                name});
                    myDNDFeedback.Enter(new System.Drawing.Point(args.X, args.Y));
                    args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                } else {
                    if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)) {
                        DalleZo.Avalanche.DataExchange.DESymbols symbol = ((DalleZo.Avalanche.DataExchange.DESymbols)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)));
                        myDNDFeedback = new DalleZo.Avalanche.DataExchange.DNDFeedbackPainter((valueScale.Host as System.Windows.Forms.Control), true, symbol.GetChartExpressions());
                        myDNDFeedback.Enter(new System.Drawing.Point(args.X, args.Y));
                        args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    } else {
                        args.Effect = System.Windows.Forms.DragDropEffects.None;
                    }
                }
            }
        }
        /// <summary>
        /// Does something only after DragEnter has created feedback. KeyState bit 4 is Shift and
        /// bit 8 is Ctrl. Shift without Ctrl gives Move when the source allows it, and every other
        /// key combination gives Copy. Examples: Shift+Ctrl gives Copy, and Shift with a source
        /// that allows only Copy gives Copy.
        /// </summary>
        private void OnValueScaleSystemDragOver(DalleZo.Avalanche.Charts.ValueScale valueScale, System.Windows.Forms.DragEventArgs args) {
            if (myDNDFeedback != null) {
                if (((args.KeyState & 4) != 0)) {
                    if (((args.KeyState & 8) == 0)) {
                        if (((args.AllowedEffect & System.Windows.Forms.DragDropEffects.Move) == System.Windows.Forms.DragDropEffects.Move)) {
                            args.Effect = System.Windows.Forms.DragDropEffects.Move;
                        } else {
                            args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                        }
                    } else {
                        args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    }
                } else {
                    args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                }
                // The feedback follows the cursor on every DragOver.
                myDNDFeedback.Move(new System.Drawing.Point(args.X, args.Y));
            }
        }
        /// <summary>
        /// Same teardown as leaving a layer group: leave, dispose, then clear the field.
        /// </summary>
        private void OnValueScaleSystemDragLeave(DalleZo.Avalanche.Charts.ValueScale valueScale, System.EventArgs args) {
            if (myDNDFeedback != null) {
                myDNDFeedback.Leave();
                myDNDFeedback.Dispose();
                myDNDFeedback = null;
            }
        }
        /// <summary>
        /// Returns myTemplate cast to ChartsTemplate; the cast throws if the field holds a template
        /// of another type.
        /// </summary>
        private ChartsTemplate MyTemplate {
            get {
                return ((ChartsTemplate)(myTemplate));
            }
        }
        /// <summary>
        /// Drops data onto a value scale. Unlike the layer-group drop, everything goes into the
        /// scale's first layer, either replacing its main object or adding to it, and every action
        /// runs against that layer's value scale.
        /// </summary>
        private void OnValueScaleSystemDragDrop(DalleZo.Avalanche.Charts.ValueScale valueScale, System.Windows.Forms.DragEventArgs args) {
            if (myDNDFeedback != null) {
                myDNDFeedback.Leave();
                myDNDFeedback.Dispose();
                myDNDFeedback = null;
            }
            // The scale must hold at least one layer; only the first one is used.
            DalleZo.Avalanche.Charts.Layer layer = ((DalleZo.Avalanche.Charts.Layer)(valueScale.Layers[0]));
            DalleZo.Avalanche.Charts.LayerObject existingLayerObject = DalleZo.Avalanche.Charts.LayerObjectFinder.GetMainLayerObject(layer, false);
            if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)) {
                DalleZo.Avalanche.DataExchange.DELayerObjectInfo info = ((DalleZo.Avalanche.DataExchange.DELayerObjectInfo)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)));
                DalleZo.Avalanche.Utility.SerializedSaveable package = info.Package;
                DalleZo.Utility.Undo.UserAction action;
                // Same chart-context check as the layer-group drop: an object dragged from the
                // same context is added and never replaces anything.
                bool dragSameLayerGroup = (myDragInitiator != null) && (myDragInitiator.ChartContext == valueScale.LayerGroup.ChartContext);
                if ((existingLayerObject != null) && !dragSameLayerGroup) {
                    action = new DalleZo.Avalanche.Charts.ReplaceObjectAction(existingLayerObject, package, this.myChartControl.Chart, true);
                } else {
                    action = new DalleZo.Avalanche.Charts.AddNewObjectToExistingLayerAction(layer, package, info.Name, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                }
                myChartControl.Chart.ExecuteAction(action, layer.ValueScale);
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, action.GetActionName());
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, info.Name);
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Chart");
            } else {
                if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)) {
                    DalleZo.Avalanche.DataExchange.DESymbols symbols = ((DalleZo.Avalanche.DataExchange.DESymbols)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)));
                    string lastActionName = "";
                    DalleZo.Utility.Undo.UndoBuffer.Get.BeginCompositeAction("");
                    DalleZo.Utility.Colored goodObjColor = null;
                    DalleZo.Utility.AlternateColored altObjColor = null;
                    if (existingLayerObject != null) {
                        DalleZo.Avalanche.Charts.VisualObject existingVO = existingLayerObject.GetVisualObjects().Length > 0 ? existingLayerObject.GetVisualObjects()[0] : null;
                        goodObjColor = ((existingVO != null) && (existingVO is DalleZo.Utility.Colored)) ? ((DalleZo.Utility.Colored)existingVO) : null;
                        altObjColor = ((existingVO != null) && (existingVO is DalleZo.Utility.AlternateColored)) ? ((DalleZo.Utility.AlternateColored)existingVO) : null;
                    }
                    System.Drawing.Color[] colorToUse = null;
                    if (goodObjColor != null) {
                        if (altObjColor != null) {
                            System.Drawing.Color[] arrayColor = { goodObjColor.Color, altObjColor.AlternateColor };
                            colorToUse = arrayColor;
                        } else {
                            System.Drawing.Color[] arrayColor = { goodObjColor.Color };
                            colorToUse = arrayColor;
                        }
                    } else {
                        // The fallback colors come from the first layer's own group.
                        colorToUse = layer.LayerGroup.GetGoodObjectColorWithAlternate();
                    }
                    // As on a layer group, several symbols never replace the existing object.
                    if (symbols.Count > 1) {
                        existingLayerObject = null;
                    }
                    SymbolCreationErrorDialog anErrorDialog = null;
                    int numSymbolsCreated = symbols.Count;
                    string createdSymbolDesc = "";
                    foreach (DalleZo.Avalanche.DataExchange.DESymbolInfo symInfo in symbols) {
                        string chartExpression = symInfo.ChartExpression;
                        try {
                            DalleZo.Avalanche.Utility.SerializedSaveable package = CreateAndPackageLayerObjectFromExpression(chartExpression, colorToUse, existingLayerObject, ChartsTemplate.GetPlotStyleDefaults());
                            DalleZo.Utility.Undo.UserAction action;
                            // A replacement happens only in a single-symbol drop onto a layer that
                            // has a main object. Otherwise every symbol is added to the first
                            // layer, so a multi-symbol drop stacks them all in that one layer
                            // instead of creating overlays.
                            if (existingLayerObject != null) {
                                action = new DalleZo.Avalanche.Charts.ReplaceObjectAction(existingLayerObject, package, this.myChartControl.Chart, true);
                                existingLayerObject = null;
                            } else {
                                action = new DalleZo.Avalanche.Charts.AddNewObjectToExistingLayerAction(layer, package, chartExpression, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                            }
                            // Both branches share this call, always with the first layer's value
                            // scale.
                            myChartControl.Chart.ExecuteAction(action, layer.ValueScale);
                            lastActionName = action.GetActionName();
                            createdSymbolDesc = chartExpression;
                        } catch (DalleZo.Avalanche.Expressions.ExpressionException exception) {
                            if (anErrorDialog == null) {
                                anErrorDialog = new SymbolCreationErrorDialog();
                            }
                            anErrorDialog.AddExpressionException(exception, chartExpression);
                            numSymbolsCreated--;
                        }
                    }
                    if (anErrorDialog != null) {
                        anErrorDialog.ShowDialog(this);
                        anErrorDialog.Dispose();
                    }
                    if (numSymbolsCreated > 1) {
                        lastActionName = "Add " + numSymbolsCreated + " symbols to the Chart";
                        args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, lastActionName);
                        args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, (numSymbolsCreated.ToString() + " symbols"));
                    } else {
                        if (numSymbolsCreated == 1) {
                            args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, lastActionName);
                            args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, createdSymbolDesc);
                        }
                    }
                    // Same partial-drop rule as the layer group: fewer created than dragged turns
                    // Move into Copy.
                    if ((numSymbolsCreated != symbols.Count) && (args.Effect == System.Windows.Forms.DragDropEffects.Move)) {
                        args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    }
                    DalleZo.Utility.Undo.UndoBuffer.Get.EndCompositeAction(lastActionName);
                    args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Chart");
                }
            }
        }
        /// <summary>
        /// Accepts drags over the time scale with the same format checks and feedback as the value
        /// scale, but without checking where the drag started.
        /// </summary>
        private void OnTimeScaleSystemDragEnter(DalleZo.Avalanche.Charts.TimeScale timeScale, System.Windows.Forms.DragEventArgs args) {
            if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)) {
                DalleZo.Avalanche.DataExchange.DELayerObjectInfo info = ((DalleZo.Avalanche.DataExchange.DELayerObjectInfo)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)));
                myDNDFeedback = new DalleZo.Avalanche.DataExchange.DNDFeedbackPainter((timeScale.Host as System.Windows.Forms.Control), true, new string[] {
                                info.Name});
                myDNDFeedback.Enter(new System.Drawing.Point(args.X, args.Y));
                args.Effect = System.Windows.Forms.DragDropEffects.Copy;
            } else {
                if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)) {
                    DalleZo.Avalanche.DataExchange.DESymbols symbol = ((DalleZo.Avalanche.DataExchange.DESymbols)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)));
                    myDNDFeedback = new DalleZo.Avalanche.DataExchange.DNDFeedbackPainter((timeScale.Host as System.Windows.Forms.Control), true, symbol.GetChartExpressions());
                    myDNDFeedback.Enter(new System.Drawing.Point(args.X, args.Y));
                    args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                } else {
                    args.Effect = System.Windows.Forms.DragDropEffects.None;
                }
            }
        }
        /// <summary>
        /// Same Shift/Ctrl rule as the value scale: only Shift without Ctrl, with a source that
        /// allows Move, gives Move.
        /// </summary>
        private void OnTimeScaleSystemDragOver(DalleZo.Avalanche.Charts.TimeScale timeScale, System.Windows.Forms.DragEventArgs args) {
            if (myDNDFeedback != null) {
                if (((args.KeyState & 4) != 0)) {
                    if (((args.KeyState & 8) == 0)) {
                        if (((args.AllowedEffect & System.Windows.Forms.DragDropEffects.Move) == System.Windows.Forms.DragDropEffects.Move)) {
                            args.Effect = System.Windows.Forms.DragDropEffects.Move;
                        } else {
                            args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                        }
                    } else {
                        args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    }
                } else {
                    args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                }
                myDNDFeedback.Move(new System.Drawing.Point(args.X, args.Y));
            }
        }
        private void OnTimeScaleSystemDragLeave(DalleZo.Avalanche.Charts.TimeScale timeScale, System.EventArgs args) {
            if (myDNDFeedback != null) {
                myDNDFeedback.Leave();
                myDNDFeedback.Dispose();
                myDNDFeedback = null;
            }
        }
        /// <summary>
        /// Drops onto the time scale always place the data in a pane of its own. An empty layer in
        /// a new pane is reused if the chart reports one; otherwise a new pane is created.
        /// </summary>
        private void OnTimeScaleSystemDragDrop(DalleZo.Avalanche.Charts.TimeScale timeScale, System.Windows.Forms.DragEventArgs args) {
            if (myDNDFeedback != null) {
                myDNDFeedback.Leave();
                myDNDFeedback.Dispose();
                myDNDFeedback = null;
            }
            // Null when the chart has no such empty layer, in which case every item gets a new
            // pane.
            DalleZo.Avalanche.Charts.Layer emptyLayer = myChartControl.Chart.FindEmptyLayerInNewPane();
            if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)) {
                DalleZo.Avalanche.DataExchange.DELayerObjectInfo info = ((DalleZo.Avalanche.DataExchange.DELayerObjectInfo)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat)));
                DalleZo.Avalanche.Utility.SerializedSaveable package = info.Package;
                DalleZo.Utility.Undo.UserAction action;
                // A packaged object fills the empty layer if there is one, and otherwise goes
                // through AddNewObjectToNewPaneAction.
                if (emptyLayer != null) {
                    action = new DalleZo.Avalanche.Charts.AddNewObjectToExistingLayerAction(emptyLayer, package, info.Name, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                    myChartControl.Chart.ExecuteAction(action, emptyLayer.ValueScale);
                } else {
                    action = new DalleZo.Avalanche.Charts.AddNewObjectToNewPaneAction(myChartControl.Chart, package, info.Name, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                    myChartControl.Chart.ExecuteAction(action);
                }
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, action.GetActionName());
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, info.Name);
                args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Chart");
            } else {
                if (args.Data.GetDataPresent(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)) {
                    DalleZo.Avalanche.DataExchange.DESymbols symbols = ((DalleZo.Avalanche.DataExchange.DESymbols)(args.Data.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat)));
                    string lastActionName = "";
                    // The symbols share one composite undo action, named at the end from the
                    // created count exactly as in the other drops.
                    DalleZo.Utility.Undo.UndoBuffer.Get.BeginCompositeAction("");
                    SymbolCreationErrorDialog anErrorDialog = null;
                    int numSymbolsCreated = symbols.Count;
                    string createdSymbolDesc = "";
                    foreach (DalleZo.Avalanche.DataExchange.DESymbolInfo symInfo in symbols) {
                        string chartExpression = symInfo.ChartExpression;
                        try {
                            // While the empty layer is unused, colors come from its layer group;
                            // once it has been used or if it never existed, they come from the
                            // chart's color set.
                            DalleZo.Avalanche.Utility.SerializedSaveable package = CreateAndPackageLayerObjectFromExpression(chartExpression, (emptyLayer != null ? emptyLayer.LayerGroup.GetGoodObjectColorWithAlternate() : this.myChartControl.Chart.ChartColors.GetGoodColorWithAlternate(new System.Drawing.Color[] {
                                            })), ChartsTemplate.GetPlotStyleDefaults());
                            DalleZo.Utility.Undo.UserAction action;
                            if (emptyLayer != null) {
                                action = new DalleZo.Avalanche.Charts.AddNewObjectToExistingLayerAction(emptyLayer, package, chartExpression, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                                myChartControl.Chart.ExecuteAction(action, emptyLayer.ValueScale);
                                // Cleared after the first symbol. Example: 3 symbols with an empty
                                // layer available put the first into that layer and create two new
                                // panes.
                                emptyLayer = null;
                            } else {
                                action = new DalleZo.Avalanche.Charts.AddNewObjectToNewPaneAction(myChartControl.Chart, package, chartExpression, true, myKit, myChartControl.Chart.TimeSeriesProperties);
                                myChartControl.Chart.ExecuteAction(action);
                            }
                            lastActionName = action.GetActionName();
                            createdSymbolDesc = chartExpression;
                        } catch (DalleZo.Avalanche.Expressions.ExpressionException exception) {
                            if (anErrorDialog == null) {
                                anErrorDialog = new SymbolCreationErrorDialog();
                            }
                            anErrorDialog.AddExpressionException(exception, chartExpression);
                            numSymbolsCreated--;
                        }
                    }
                    if (anErrorDialog != null) {
                        anErrorDialog.ShowDialog(this);
                        anErrorDialog.Dispose();
                    }
                    if (numSymbolsCreated > 1) {
                        lastActionName = "Add " + numSymbolsCreated + " symbols to the Chart";
                        args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, lastActionName);
                        args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, (numSymbolsCreated.ToString() + " symbols"));
                    } else {
                        if (numSymbolsCreated == 1) {
                            args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, lastActionName);
                            args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, createdSymbolDesc);
                        }
                    }
                    // Same partial-drop rule: if any expression failed, a Move is reported as
                    // Copy.
                    if ((numSymbolsCreated != symbols.Count) && (args.Effect == System.Windows.Forms.DragDropEffects.Move)) {
                        args.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    }
                    DalleZo.Utility.Undo.UndoBuffer.Get.EndCompositeAction(lastActionName);
                    args.Data.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Chart");
                }
            }
        }
        /// <summary>
        /// Claims the space character as input on a layer group so OnLayerGroupChar can act on it.
        /// </summary>
        private void OnIsLayerGroupInputChar(DalleZo.Avalanche.Charts.LayerGroup layerGroup, char c, ref DalleZo.Avalanche.Charts.IsInputKeyData isInputKey) {
            if (c == ' ') {
                isInputKey.Set();
            }
        }
        /// <summary>
        /// Space on a layer group acts as a press of the cursor-track button. This happens only
        /// when the button's current drop-down item has a parent whose own Parent is not null;
        /// otherwise e.Handled stays false. Keypresses already handled are skipped.
        /// </summary>
        private void OnLayerGroupChar(DalleZo.Avalanche.Charts.LayerGroup layerGroup, System.Windows.Forms.KeyPressEventArgs e) {
            if (e.KeyChar == ' ' && !e.Handled) {
                LorleZo.ToolbarDropDownButton current = this.myCursorTrackButton.CurrentDropDownButton;
                if ((current != null) && current.Parent.Parent != null) {
                    OnCursorTrackButtonPressed(null, System.EventArgs.Empty);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Claims the space character as input on a value scale for OnValueScaleChar.
        /// </summary>
        private void OnIsValueScaleChar(DalleZo.Avalanche.Charts.ValueScale valueScale, char c, ref DalleZo.Avalanche.Charts.IsInputKeyData isInputKey) {
            if (c == ' ') {
                isInputKey.Set();
            }
        }
        /// <summary>
        /// Space on a value scale always acts as a cursor-track button press unless the keypress
        /// was already handled; unlike the layer-group case, the drop-down item is not checked.
        /// </summary>
        private void OnValueScaleChar(DalleZo.Avalanche.Charts.ValueScale valueScale, System.Windows.Forms.KeyPressEventArgs e) {
            if (e.KeyChar == ' ' && !e.Handled) {
                OnCursorTrackButtonPressed(null, System.EventArgs.Empty);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Claims the space character as input on the time scale for OnTimeScaleChar.
        /// </summary>
        private void OnIsTimeScaleChar(DalleZo.Avalanche.Charts.TimeScale timeScale, char c, ref DalleZo.Avalanche.Charts.IsInputKeyData isInputKey) {
            if (c == ' ') {
                isInputKey.Set();
            }
        }
        /// <summary>
        /// Same unconditional space handling as the value scale.
        /// </summary>
        private void OnTimeScaleChar(DalleZo.Avalanche.Charts.TimeScale timeScale, System.Windows.Forms.KeyPressEventArgs e) {
            if (e.KeyChar == ' ' && !e.Handled) {
                OnCursorTrackButtonPressed(null, System.EventArgs.Empty);
                e.Handled = true;
            }
        }
        /// <summary>
        /// These accessors update the backing delegate without a lock. Each attempt combines the
        /// current list with the new handler, and CompareExchange stores the result only if the
        /// field still holds the list that was read. If another thread changed it in between, the
        /// loop retries with the newer list.
        /// </summary>
        public event ContextMenuOpened ContextMenuOpenedByLayerGroup {
            add {
                ContextMenuOpened handler;
                ContextMenuOpened handler2 = myLayerGroupContextMenuOpened;
                do {
                    handler = handler2;
                    ContextMenuOpened handler3 = ((ContextMenuOpened)(System.Delegate.Combine(handler, value)));
                    handler2 = System.Threading.Interlocked.CompareExchange(ref myLayerGroupContextMenuOpened, handler3, handler);
                } while ((handler2 != handler));
            }
            // Removal uses the same retry loop, with Delegate.Remove in place of Combine.
            remove {
                ContextMenuOpened handler;
                ContextMenuOpened handler2 = myLayerGroupContextMenuOpened;
                do {
                    handler = handler2;
                    ContextMenuOpened handler3 = ((ContextMenuOpened)(System.Delegate.Remove(handler, value)));
                    handler2 = System.Threading.Interlocked.CompareExchange(ref myLayerGroupContextMenuOpened, handler3, handler);
                } while ((handler2 != handler));
            }
        }
        /// <summary>
        /// Same lock-free add and remove pattern, backed by myValueScaleContextMenuOpened.
        /// </summary>
        public event ContextMenuOpened ContextMenuOpenedByValueScale {
            add {
                ContextMenuOpened handler;
                ContextMenuOpened handler2 = myValueScaleContextMenuOpened;
                do {
                    handler = handler2;
                    ContextMenuOpened handler3 = ((ContextMenuOpened)(System.Delegate.Combine(handler, value)));
                    handler2 = System.Threading.Interlocked.CompareExchange(ref myValueScaleContextMenuOpened, handler3, handler);
                } while ((handler2 != handler));
            }
            remove {
                ContextMenuOpened handler;
                ContextMenuOpened handler2 = myValueScaleContextMenuOpened;
                do {
                    handler = handler2;
                    ContextMenuOpened handler3 = ((ContextMenuOpened)(System.Delegate.Remove(handler, value)));
                    handler2 = System.Threading.Interlocked.CompareExchange(ref myValueScaleContextMenuOpened, handler3, handler);
                } while ((handler2 != handler));
            }
        }
        /// <summary>
        /// Same lock-free add and remove pattern, backed by myTimeScaleContextMenuOpened.
        /// </summary>
        public event ContextMenuOpened ContextMenuOpenedByTimeScale {
            add {
                ContextMenuOpened handler;
                ContextMenuOpened handler2 = myTimeScaleContextMenuOpened;
                do {
                    handler = handler2;
                    ContextMenuOpened handler3 = ((ContextMenuOpened)(System.Delegate.Combine(handler, value)));
                    handler2 = System.Threading.Interlocked.CompareExchange(ref myTimeScaleContextMenuOpened, handler3, handler);
                } while ((handler2 != handler));
            }
            remove {
                ContextMenuOpened handler;
                ContextMenuOpened handler2 = myTimeScaleContextMenuOpened;
                do {
                    handler = handler2;
                    ContextMenuOpened handler3 = ((ContextMenuOpened)(System.Delegate.Remove(handler, value)));
                    handler2 = System.Threading.Interlocked.CompareExchange(ref myTimeScaleContextMenuOpened, handler3, handler);
                } while ((handler2 != handler));
            }
        }
        /// <summary>
        /// Brings the toolbar in line with the newly active chart tab. It reports a tool change
        /// from the old chart's tool (null when there was no old chart) to the new chart's tool,
        /// shows the new chart's aggregation in the combo box, and refreshes zoom history. newChart
        /// must not be null.
        /// </summary>
        internal void UpdateMenuEnablementsWhenTabChanged(DalleZo.Avalanche.Charts.Chart oldChart, DalleZo.Avalanche.Charts.Chart newChart) {
            ChartToolChange((oldChart == null) ? null : oldChart.ChartTool, newChart.ChartTool);
            myAggregationCombo.Text = newChart.TimeSeriesProperties.Aggregation.ToString();
            OnZoomHistoryChanged(newChart);
        }
    }
}
