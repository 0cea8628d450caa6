/*
 * Handles the forward curves chart window's drag-and-drop out of a layer group, the space key that
 * toggles cursor tracking, the rewiring of event handlers when the active chart tool changes, and
 * the building of context menu items. ChartToolChange is the hub: it detaches this window's
 * handlers from the outgoing tool and attaches them to the incoming one. That is how drag start,
 * key presses, context menus and double-clicks reach the methods here for whichever tool is
 * current. A drag runs inside one undo composite action, so the drop and the removal of the source
 * undo together. The menu item factories read the current chart or scale state to set Enabled and
 * Checked before returning the item.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Avalanche.Application.Charts
{
	#region Description of ForwardCurvesWindow

	public partial class ForwardCurvesWindow : AvalancheFormBase, DalleZo.Avalanche.PlugIn.EditMenuUpdater
	{
    /// <summary>
    /// Hit-tests the mouse point; when nothing is there, no data object is built and no undo action
    /// is begun. Otherwise the DataObject always carries the serialized layer object and, when a
    /// symbol descriptor can be made, symbol and quote row formats as well.
    /// </summary>
    private void OnLayerGroupSystemDragStart(LayerGroup layerGroup, MouseEventArgs args)
    { VisualObject visualObject = layerGroup.GetObjectAt(args.X, args.Y);
      if(visualObject != null)
      { LayerObject layerObject = visualObject.Owner;
        DataObject dataObject = new DataObject();
        DalleZo.Avalanche.DataExchange.DESymbolInfo desSymbolInfo = ConvertLayerObjectToDESymbol(layerObject, visualObject);
        // ConvertLayerObjectToDESymbol may return null, and in that case drop targets see only the
        // layer-object format.
        if(desSymbolInfo != null)
        { DalleZo.Avalanche.DataExchange.DESymbols desSymbols = new DalleZo.Avalanche.DataExchange.DESymbols();
          desSymbols.Add(desSymbolInfo);
          dataObject.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DESymbolFormat, desSymbols);
          DalleZo.Avalanche.DataExchange.DEQuoteRows desQuoteRows = new DalleZo.Avalanche.DataExchange.DEQuoteRows();
          // The quote row type is Symbol when the layer object is a Symbol, and Indicator for
          // anything else.
          desQuoteRows.Add(new DalleZo.Avalanche.DataExchange.DEQuoteRowInfo(desSymbolInfo.RecordExpression, layerObject is Symbol? DalleZo.Avalanche.DataExchange.QuoteRowType.Symbol : DalleZo.Avalanche.DataExchange.QuoteRowType.Indicator));
          dataObject.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEQuoteRowFormat, desQuoteRows);
        }
        // The serialized form lets a drop target rebuild its own copy of the object; the final
        // constructor argument records whether the object is a ChartDataSourceProvider.
        SerializedSaveable objectSave = SaveableSerializer.Serialize(new DalleZo.Avalanche.Charts.SaveableLayerObject(layerObject));
        DalleZo.Avalanche.DataExchange.DELayerObjectInfo desLayerObjectInfo = new DalleZo.Avalanche.DataExchange.DELayerObjectInfo(objectSave, layerObject.GetLongName(), layerObject is DalleZo.Avalanche.Charts.ChartDataSourceProvider);
        dataObject.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DELayerObjectFormat, desLayerObjectInfo);
        // myDragInitiator names this layer group for the whole modal DoDragDrop call and is
        // cleared as soon as the call returns.
        myDragInitiator = layerGroup;
        Control ctl = layerGroup.Host as Control;
        string undoString = "Drag and Drop";
        // The composite action opens before DoDragDrop, so undoable work done by the drop target
        // and the source deletion below land in one undo entry. EndCompositeAction closes it
        // whatever effect is returned, and a cancelled drag keeps the "Drag and Drop" label.
        UndoBuffer.Get.BeginCompositeAction(undoString);
        // DoDragDrop blocks until the user drops or cancels, and returns the effect the target
        // chose.
        DragDropEffects res = ctl.DoDragDrop(dataObject, DragDropEffects.Copy|DragDropEffects.Move);
        myDragInitiator = null;
        // On Move the target has taken a copy, so the source is removed here. When the object is
        // alone in its layer, the rest depends on the layer group. With one layer in a chart of
        // several panes, the whole pane is deleted. With several layers, the value scale and its
        // layers are deleted. Otherwise only the object goes. Example: a lone indicator in a
        // one-layer group of a two-pane chart deletes its pane.
        if (res == DragDropEffects.Move)
        { Layer layer = layerObject.Layer;
          if(layer.LayerObjects.Count == 1)
          { int nLayers = layerGroup.Layers.Count;
            if (nLayers == 1 && myChartControl.Chart.Panes.Count > 1)
              // have to do special undoable delete for pane.
              UndoBuffer.Get.Execute(new DeletePaneAction(myChartControl.Chart, myChartControl.Chart.GetPaneThatContains(layerGroup)));
            else if (nLayers > 1)
              UndoBuffer.Get.Execute(new DeleteValueScaleAndAssociatedLayersAction(myChartControl.Chart, layerObject.Layer.ValueScale));
            else
              new DeleteLayerObjectActionHandler(this, layerObject).DeleteLayerObject();
          }
          else
            new DeleteLayerObjectActionHandler(this, layerObject).DeleteLayerObject();
          // The drop target writes its description formats back into the same DataObject, and they
          // name the undo entry. A dropped item X on a target Y gives "Move X from Chart to Y",
          // while a target of "Chart" gives just "Move X".
          string dropTarget = (string)dataObject.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat);
          undoString = "Move " + (string)dataObject.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat);
          if (dropTarget != "Chart") undoString += " from Chart to " + dropTarget;
        }
        else if (res == DragDropEffects.Copy)
          undoString = (string)dataObject.GetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat);
        UndoBuffer.Get.EndCompositeAction(undoString);
      }
    }

    /// <summary>
    /// Each of the three drag-enter handlers sets the effect to None, so no system drag is accepted
    /// over a layer group, value scale or time scale; ChartToolChange attaches them to every tool.
    /// </summary>
    private void OnLayerGroupSystemDragEnter(LayerGroup layerGroup, DragEventArgs args)
    { args.Effect = DragDropEffects.None;
    }

    private void OnValueScaleSystemDragEnter(ValueScale valueScale, DragEventArgs args)
    { args.Effect = DragDropEffects.None;
    }

    private void OnTimeScaleSystemDragEnter(TimeScale timeScale, DragEventArgs args)
    { args.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// Casts the shared myTemplate field; this throws InvalidCastException if the template is of
    /// another type.
    /// </summary>
    private ForwardCurvesTemplate MyTemplate
    { get { return (ForwardCurvesTemplate)myTemplate; }
    }
    /// <summary>
    /// Marks the space character as an input key, so the tool passes it to the matching KeyPress
    /// handler; other characters are left unmarked.
    /// </summary>
    private void OnIsLayerGroupInputChar(LayerGroup layerGroup, char c, ref IsInputKeyData isInputKey)
    { if (c == ' ')
        isInputKey.Set();
    }
    
    /// <summary>
    /// Space toggles cursor tracking from a layer group only when the cursor track button has a
    /// current drop-down button whose Parent.Parent is non-null; otherwise e.Handled stays false.
    /// The value and time scale handlers below skip this check.
    /// </summary>
    private void OnLayerGroupChar(LayerGroup layerGroup, KeyPressEventArgs e)
    { if (e.KeyChar == ' '  && !e.Handled )
      { ToolbarDropDownButton butt = myCursorTrackButton.CurrentDropDownButton;
        if( butt != null && butt.Parent.Parent != null)
        { OnCursorTrackButtonPressed(null, EventArgs.Empty);
          e.Handled = true;
        }
      }
    }

    private void OnIsValueScaleChar(ValueScale valueScale, char c, ref IsInputKeyData isInputKey)
    { if (c == ' ')
        isInputKey.Set();
    }
    
    /// <summary>
    /// Unlike the layer group handler, this toggles cursor tracking on any unhandled space, without
    /// checking the drop-down button.
    /// </summary>
    private void OnValueScaleChar(ValueScale valueScale, KeyPressEventArgs e)
    { if(e.KeyChar == ' '  && !e.Handled )
      { OnCursorTrackButtonPressed(null, EventArgs.Empty);
        e.Handled = true;
      }
    }

    private void OnIsTimeScaleChar(TimeScale timeScale, char c, ref IsInputKeyData isInputKey)
    { if (c == ' ')
        isInputKey.Set();
    }
    
    private void OnTimeScaleChar(TimeScale timeScale, KeyPressEventArgs e)
    { if(e.KeyChar == ' '  && !e.Handled )
      { OnCursorTrackButtonPressed(null, EventArgs.Empty);
        e.Handled = true;
      }
    }
		#region EditMenuUpdater Members
		#region ContextMenuOpeners

    /// <summary>
    /// Custom accessors keep subscribers in separate delegate fields, one for each source: layer
    /// groups, value scales and time scales.
    /// </summary>
    public event ContextMenuOpened ContextMenuOpenedByLayerGroup
    { add { layerGroupContextMenuHandlers += value; }
      remove { layerGroupContextMenuHandlers -= value; }
    }
    public event ContextMenuOpened ContextMenuOpenedByValueScale
    { add { valueScaleContextMenuHandlers += value; }
      remove { valueScaleContextMenuHandlers -= value; }
    }
    public event ContextMenuOpened ContextMenuOpenedByTimeScale
    { add { timeScaleContextMenuHandlers += value; }
      remove { timeScaleContextMenuHandlers -= value; }
    }

		#endregion ContextMenuOpeners

    /// <summary>
    /// oldChart may be null and is then passed on as a null tool, but newChart must not be null,
    /// because its ChartTool is read directly.
    /// </summary>
    internal void UpdateMenuEnablementsWhenTabChanged(Chart oldChart, Chart newChart)
    { ChartToolChange(oldChart == null? null : oldChart.ChartTool, newChart.ChartTool);
    }

		#region ChartToolChangeListener

    /// <summary>
    /// Returns at once when the tool has not changed; past that point oldTool and newTool always
    /// differ, so the later oldTool != newTool test always passes.
    /// </summary>
    public void ChartToolChange(ChartTool oldTool, ChartTool newTool)
    { if (oldTool == newTool)
        return;

      // Resynchronizes whatever the old tool was manipulating. A layer object notifies its layer,
      // if it has one. A time scale object notifies every layer group of its owner's chart
      // context.
      if (oldTool != null)
      { ManipulableObject manObj = oldTool.GetManipulatedObject();
        if(manObj is LayerObject)
        { LayerObject layerObj = (LayerObject)manObj;
          if (layerObj.Layer != null)
            layerObj.Layer.OnDataChanged(); //make sure any dependent stuff gets resynchronized:-
        }
        else if(manObj is TimeScaleObject)
        {
          foreach (LayerGroup layerGrp in ((TimeScaleObject)manObj).Owner.ChartContext.LayerGroups)
            layerGrp.OnDataChanged();
        }
      }

      // Leaving a global tracking tool for a non-global one stops page-wide tracking in every
      // other visible ForwardCurvesWindow under the same parent. This propagation is suppressed
      // while myInStopPageWideTracking is set.
      if(oldTool != null
        && !myInStopPageWideTracking
        && IsGlobalTracking(oldTool) && !IsGlobalTracking(newTool)
        && Parent != null)
        foreach (Control ctl in Parent.Controls)
        { ForwardCurvesWindow wind = ctl as ForwardCurvesWindow;
          if (wind != null && wind != this && wind.Visible)
            wind.StopPageWideTracking();
        }
      
      if (oldTool != newTool)	//unstick the global handlers associated with the old tool
      { if (oldTool != null)
          RemoveEvents(oldTool);
        AddEvents(newTool);
      }
				 
      // update the Drawing Tools

        {
          // Buttons are matched to plug-in templates by index, so myDrawingToolbarButtons must be
          // at least as long as the template array. Only the button whose template type equals
          // newTool.CreatorType ends up checked, and newTool must be non-null here.
          for (int i = 0; i < PlugInManager.Instance.StretchedChartCompatibleChartToolTemplates.Length; ++i)
            myDrawingToolbarButtons[i].Checked = PlugInManager.Instance.StretchedChartCompatibleChartToolTemplates[i].GetType() == newTool.CreatorType;

        // Detaching from the old tool before attaching to the new one keeps the old tool from
        // still calling this window. Removing with a fresh delegate works because delegates
        // compare equal by target and method.
        if (oldTool != null)
        { oldTool.LayerGroupSystemDragEnter	-= new LayerGroupSystemDragEnter(OnLayerGroupSystemDragEnter);
          oldTool.ValueScaleSystemDragEnter	-= new ValueScaleSystemDragEnter(OnValueScaleSystemDragEnter);
          oldTool.TimeScaleSystemDragEnter -= new TimeScaleSystemDragEnter(OnTimeScaleSystemDragEnter);
          oldTool.IsLayerGroupInputCharEvent -= new IsLayerGroupInputCharHandler(OnIsLayerGroupInputChar);
          oldTool.KeyPressLayerGroup -= new KeyPressLayerGroupHandler(OnLayerGroupChar);
          oldTool.IsValueScaleInputCharEvent -= new IsValueScaleInputCharHandler(OnIsValueScaleChar);
          oldTool.KeyPressValueScale -= new KeyPressValueScaleHandler(OnValueScaleChar);
          oldTool.IsTimeScaleInputCharEvent -= new IsTimeScaleInputCharHandler(OnIsTimeScaleChar);
          oldTool.KeyPressTimeScale -= new KeyPressTimeScaleHandler(OnTimeScaleChar);
          oldTool.ValueScaleGenerationModificationRequested -= new ValueScaleGenerationModificationRequestedHandler(this.OnValueScaleGenerationModificationRequested);
        }
        newTool.LayerGroupSystemDragEnter	+= new LayerGroupSystemDragEnter(OnLayerGroupSystemDragEnter);
				newTool.ValueScaleSystemDragEnter	+= new ValueScaleSystemDragEnter(OnValueScaleSystemDragEnter);
        newTool.TimeScaleSystemDragEnter += new TimeScaleSystemDragEnter(OnTimeScaleSystemDragEnter);
        newTool.IsLayerGroupInputCharEvent += new IsLayerGroupInputCharHandler(OnIsLayerGroupInputChar);
        newTool.KeyPressLayerGroup += new KeyPressLayerGroupHandler(OnLayerGroupChar);
        newTool.IsValueScaleInputCharEvent += new IsValueScaleInputCharHandler(OnIsValueScaleChar);
        newTool.KeyPressValueScale += new KeyPressValueScaleHandler(OnValueScaleChar);
        newTool.IsTimeScaleInputCharEvent += new IsTimeScaleInputCharHandler(OnIsTimeScaleChar);
        newTool.KeyPressTimeScale += new KeyPressTimeScaleHandler(OnTimeScaleChar);
        newTool.ValueScaleGenerationModificationRequested += new ValueScaleGenerationModificationRequestedHandler(this.OnValueScaleGenerationModificationRequested);
        SelectionTool selTool;
        // Context-menu handlers go only on SelectionTool or DataInfoTool. Drag start and pane
        // deletion go only on SelectionTool. A DataInfoTool gets the double-click handler on its
        // Inner when that is a SelectionTool. The removal mirrors the same type tests, so each add
        // has its matching remove.
        if (oldTool != null)
          if(oldTool is SelectionTool || oldTool is DataInfoTool)
          { oldTool.ContextMenuOpeningByLayerGroup	-= new ContextMenuOpeningByLayerGroup(OnContextMenuOpeningByLayerGroup);
            oldTool.ContextMenuOpeningByHeaderCell	-= new ContextMenuOpeningByHeaderCell(OnContextMenuOpeningByHeaderCell);
            oldTool.ContextMenuOpeningByGenerationSettingsHeaderCell	-= new ContextMenuOpeningByGenerationSettingsHeaderCell(OnContextMenuOpeningByGenerationSettingsHeaderCell);
            oldTool.ContextMenuOpeningByValueScale	-= new ContextMenuOpeningByValueScale(OnContextMenuOpeningByValueScale);
            oldTool.ContextMenuOpeningByTimeScale	-= new ContextMenuOpeningByTimeScale(OnContextMenuOpeningByTimeScale);
            if(oldTool is SelectionTool)
            { oldTool.LayerGroupSystemDragStart -= new LayerGroupSystemDragStart(OnLayerGroupSystemDragStart);
              oldTool.PaneDeleted -= new PaneDeleted(OnPaneDeleted);
              ((SelectionTool)oldTool).ObjectWithAPropertiesDialogDoubleClicked -= new ObjectWithAPropertiesDialogDoubleClickedHandler(this.OnDoubleClickedObjectWithAPropertiesDialog);
            }
            else if((selTool = ((DataInfoTool)oldTool).Inner as SelectionTool) != null)
              selTool.ObjectWithAPropertiesDialogDoubleClicked -= new ObjectWithAPropertiesDialogDoubleClickedHandler(this.OnDoubleClickedObjectWithAPropertiesDialog);
          }
        if(newTool is SelectionTool || newTool is DataInfoTool)
        { newTool.ContextMenuOpeningByLayerGroup	+= new ContextMenuOpeningByLayerGroup(OnContextMenuOpeningByLayerGroup);
          newTool.ContextMenuOpeningByHeaderCell	+= new ContextMenuOpeningByHeaderCell(OnContextMenuOpeningByHeaderCell);
          newTool.ContextMenuOpeningByGenerationSettingsHeaderCell	+= new ContextMenuOpeningByGenerationSettingsHeaderCell(OnContextMenuOpeningByGenerationSettingsHeaderCell);
          newTool.ContextMenuOpeningByValueScale	+= new ContextMenuOpeningByValueScale(OnContextMenuOpeningByValueScale);
          newTool.ContextMenuOpeningByTimeScale	+= new ContextMenuOpeningByTimeScale(OnContextMenuOpeningByTimeScale);
          if(newTool is SelectionTool)
          { newTool.LayerGroupSystemDragStart += new LayerGroupSystemDragStart(OnLayerGroupSystemDragStart);
            newTool.PaneDeleted += new PaneDeleted(OnPaneDeleted);
            ((SelectionTool)newTool).ObjectWithAPropertiesDialogDoubleClicked += new ObjectWithAPropertiesDialogDoubleClickedHandler(this.OnDoubleClickedObjectWithAPropertiesDialog);
          }
          else if((selTool = ((DataInfoTool)newTool).Inner as SelectionTool) != null)
            selTool.ObjectWithAPropertiesDialogDoubleClicked += new ObjectWithAPropertiesDialogDoubleClickedHandler(this.OnDoubleClickedObjectWithAPropertiesDialog);
        }

		    // The new tool is told its window is active when this form is the active MDI child of
		    // the active MDI container, or is itself the active form. The else belongs to the
		    // IsMdiContainer test.
		    Form activeForm = Form.ActiveForm;
		    if(activeForm != null)
		      if(activeForm.IsMdiContainer)
              { if(activeForm.ActiveMdiChild == this)
                  newTool.OnContainerWindowActivated();
              }
		      else if(activeForm == this)
							newTool.OnContainerWindowActivated();
	 } //new tool
  } //ChartToolChange
		#endregion
		#region ContextMenus

    /// <summary>
    /// Reuses one stored menu item and refreshes its state on each call. It is enabled for a
    /// selected visual object, value scale or time scale object. It is shown checked when enabled
    /// and the bring-to-front toolbar button is disabled.
    /// </summary>
    private MenuItem CreateBringToFrontMenuItem()
    { object selObj = myChartControl.Chart.SelectionManager.SelectedObject;
      myBringToFrontContextMenuItem.Enabled = selObj is VisualObject || selObj is ValueScale || selObj is TimeScaleObject;
      myBringToFrontContextMenuItem.Checked = myBringToFrontContextMenuItem.Enabled && !myBringToFrontButton.Enabled;
      return myBringToFrontContextMenuItem;
    }
		/// <summary>
		/// Each call builds a new item bound to a handler object that captures valueScale. A null
		/// scale disables the item, and Checked is read only for a non-null scale, so null is never
		/// dereferenced.
		/// </summary>
		MenuItem CreateToggleLogScaleMenuItem(ValueScale valueScale)
		{ MenuItem toggleLogScaleMenuItem = new MenuItemWithErrorHandling("Log Scale", new EventHandler(new ToggleLogScaleHandler(valueScale).Handler));
			toggleLogScaleMenuItem.Enabled = valueScale != null;
			if(toggleLogScaleMenuItem.Enabled)
				toggleLogScaleMenuItem.Checked = valueScale.IsLogarithmic;
			return toggleLogScaleMenuItem;
		}
		MenuItem CreateToggleAutoscaleMenuItem(ValueScale valueScale)
		{ MenuItem toggleAutoscaleMenuItem = new MenuItemWithErrorHandling("Auto-Scale Y-Axis", new EventHandler(new ToggleAutoscaleHandler(valueScale).Handler));
			toggleAutoscaleMenuItem.Enabled = valueScale != null;
			if(toggleAutoscaleMenuItem.Enabled)
				toggleAutoscaleMenuItem.Checked = valueScale.Autoscale;
			return toggleAutoscaleMenuItem;
		}

		MenuItem CreateLockScaleMenuItem(ValueScale valueScale)
		{ MenuItem lockScaleMenuItem = new MenuItemWithErrorHandling("Lock Scale", new EventHandler(new ToggleLockScaleHandler(valueScale).Handler));
			lockScaleMenuItem.Enabled = valueScale != null;
			if(lockScaleMenuItem.Enabled)
				lockScaleMenuItem.Checked = valueScale.IsLocked;
			return lockScaleMenuItem;
		}

		/// <summary>
		/// Unlike the toggle items, this one has no checked state and only reflects whether a scale
		/// is present.
		/// </summary>
		MenuItem CreateEditScaleMenuItem(ValueScale valueScale)
		{ MenuItem editScaleMenuItem = new MenuItemWithErrorHandling("Change Scaling...", new EventHandler(new EditScaleSettingsHandler(valueScale, this).Handler));
      editScaleMenuItem.Enabled = valueScale != null;
			return editScaleMenuItem;
		}

    /// <summary>
    /// Reuses the stored item and syncs its check mark with the chart's current
    /// AbbreviateHeaderText before each display.
    /// </summary>
    private MenuItem CreateAbbreviateHeadersMenuItem()
    { myAbbreviateHeadersContextMenuItem.Checked = myChartControl.Chart.AbbreviateHeaderText;
      return myAbbreviateHeadersContextMenuItem;
    }

    private MenuItem CreateShowSymbolDescriptionsMenuItem()
    { myShowSymbolDescriptionsContextMenuItem.Checked = myChartControl.Chart.ShowSymbolDescriptions;
      return myShowSymbolDescriptionsContextMenuItem;
    }

    /// <summary>
    /// The action receives the chart plus a flag that is true when the current setting equals the
    /// template default.
    /// </summary>
    private void OnToggleAbbreviateHeaders(object sender, EventArgs args)
    { UndoBuffer.Get.Execute(new ToggleAbbreviateHeaders(myChartControl.Chart, myChartControl.Chart.AbbreviateHeaderText == ForwardCurvesTemplate.DefaultAbbreviateHeaders));
    }
    private void OnToggleShowSymbolDescriptions(object sender, EventArgs args)
    { UndoBuffer.Get.Execute(new ToggleShowSymbolDescriptions(myChartControl.Chart, myChartControl.Chart.ShowSymbolDescriptions == ForwardCurvesTemplate.DefaultShowSymbolDescriptions));
    }

    /// <summary>
    /// A null object yields the label "Modify object..." and a disabled item. The item is enabled
    /// when the object has a properties dialog itself, or has exactly one visual object that does.
    /// </summary>
    private MenuItem CreatePropertiesMenuItem(LayerObject layerObject)
		{ string name = layerObject == null ? "object" : layerObject.GetLongName();
      MenuItem m = new MenuItemWithErrorHandling("Modify " + name + "...", new EventHandler(new LayerObjectHandler(new LayerObjectFunction(OpeningObjectWithAPropertiesDialog), layerObject).Handler));
			m.Enabled = layerObject != null
					&& (layerObject is ObjectWithAPropertiesDialog
							|| (layerObject.GetVisualObjects().Length == 1
								&& layerObject.GetVisualObjects()[0] is ObjectWithAPropertiesDialog));
			return m;
		}

    private MenuItem CreateDisplaySettingsMenuItem()
    { return myDisplaySettingsContextMenuItem;
    }

    private MenuItem[] GetWindowSpecificMenuItems()
    {
      // The window-specific items come from AvalancheFormMenuItems for this form instance.
      return AvalancheFormMenuItems.MenuItemFetcher(this);
    }

    /// <summary>
    /// Builds a submenu with one child per compatible plot style, each bound to its own
    /// ChangePlotStyleAction, and checks the style the owner currently uses. A null owner disables
    /// the submenu. An owner with no compatible styles leaves it enabled but empty.
    /// </summary>
    private MenuItem CreateChangePlotStyleMenuItem(PlotOwner plotOwner)
    { MenuItem styleMenuItem = new MenuItem("Change Plot Style");
      if (plotOwner == null)
        styleMenuItem.Enabled = false;
      else
      { PlotStyle[] styles = plotOwner.CompatiblePlotStyles;
        foreach(PlotStyle plotStyle in styles)
        { MenuItem thisStyle = new MenuItemWithErrorHandling(plotStyle.Name, new EventHandler(new ChangePlotStyleAction(plotOwner, plotStyle).OnMenuOptionSelected));
          if(plotOwner.PlotStyle == plotStyle)
            thisStyle.Checked = true;
          styleMenuItem.MenuItems.Add(thisStyle);
        }
      }
      return styleMenuItem;
    }
		#endregion ContextMenus
		#endregion EditMenuUpdater

	} //class ForwardCurvesWindow
	#endregion ForwardCurvesWindow

} //namespace Avalanche.Application.Charts. File ForwardCurveGalaxyDrawwings.cs
