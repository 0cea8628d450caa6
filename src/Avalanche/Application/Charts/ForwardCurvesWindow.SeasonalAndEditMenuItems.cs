/*
 * Builds the chart window's "Add Seasonal" commands and the right-click menu items for its
 * objects, layers and panes. The two add handlers map the current selection to a target layer,
 * pane number and placement mode, show a wizard, and pass each returned expression to
 * DoAddSeasonal inside one composite undo action. Each call returns the layer that received the
 * expression, and that layer becomes the target for the next one. The menu factories bind each
 * item to a new action-handler instance holding the clicked object, and return null where cutting
 * or deleting is refused. The display toggles copy the current ChartColors into a
 * ChartsProperties, change one setting and apply it through the undo buffer.
 */
using System;
using System.Resources;
using Avalanche.Application;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Serialization.CleanXml;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Printing;
using Crownwood.Magic.Controls;
using UtilityLibrary.Menus;

namespace Avalanche.Application.Charts
{
	public partial class ForwardCurvesWindow : AvalancheFormBase, EditMenuUpdater, ControlFix, DomObjectContainer, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer
	{
		/// <summary>
		/// Adds one expression as a new layer object and returns the layer now holding it, so a
		/// caller can route later expressions into that layer. When changePlotStyle is set, it then
		/// switches that object to the line-and-dot style. For NewTargetObject, targetLayer must be
		/// non-null, because its LayerGroup is read before the switch. For NewOverlayObject,
		/// paneNumber indexes both LayerGroups and Panes.
		/// </summary>
		private Layer DoAddCurve(
			string expression, 
			DefaultAddOption addOption, 
			Layer targetLayer, 
			int paneNumber, 
			bool changePlotStyle)
		{
			// Stays null for AddLayerToExistingPane, so the object gets the new-pane colour
			// instead of a colour picked from an existing group.
			LayerGroup selectedLayerGroup = null;
			if (addOption == DefaultAddOption.NewTargetObject)
			{
				selectedLayerGroup = targetLayer.LayerGroup;
			}
			else if (addOption == DefaultAddOption.NewOverlayObject)
			{
                selectedLayerGroup = myChartControl.Chart.LayerGroups[paneNumber];
			}
			SerializedSaveable s = 
				CreateAndPackageLayerObjectFromExpression(
					expression, 
                    selectedLayerGroup != null ? selectedLayerGroup.GetGoodObjectColorWithAlternate() : GetNewPaneObjectColorWithAlternate(),
					ChartsTemplate.GetPlotStyleDefaults());
			switch (addOption)
			{
				case DefaultAddOption.AddLayerToExistingPane:
					// A null target means nothing usable was selected, so the object goes into a
					// brand-new pane.
					if (targetLayer != null)
					{
						myChartControl.Chart.ExecuteAction(
							new AddNewObjectToExistingLayerAction(
							targetLayer, 
							s, 
							expression, 
							true, 
							myKit,
							myChartControl.Chart.TimeSeriesProperties),
							targetLayer.ValueScale);
						// The new object is read as the last entry of the layer's LayerObjects.
						// The style change goes through UndoBuffer so that it joins the undo
						// history.
						if (changePlotStyle) 
						{
							LayerObject layerObject = 
								(LayerObject) 
								targetLayer.LayerObjects[targetLayer.LayerObjects.Count-1];
							UndoBuffer.Get.Execute(
								new ChangePlotStyleAction(
								(PlotOwner) layerObject, 
								LineAndDotPlot.Style));
						}
					}
					else
					{
						myChartControl.Chart.ExecuteAction(
							new AddNewObjectToNewPaneAction(
							myChartControl.Chart, 
							s, 
							expression, 
							true, 
							myKit, 
							myChartControl.Chart.TimeSeriesProperties));
						// The new pane is taken to be the last pane, and its last layer becomes
						// the returned target. Later expressions are then added to that same
						// layer.
						LayerGroup selectedLayerGroup2 = ((Pane)myChartControl.Chart.Panes[myChartControl.Chart.Panes.Count-1]).LayerGroup;
						targetLayer = (Layer) selectedLayerGroup2.Layers[selectedLayerGroup2.Layers.Count-1];
						if (changePlotStyle) 
						{
							LayerObject layerObject = 
								(LayerObject) 
								targetLayer.LayerObjects[targetLayer.LayerObjects.Count-1];
							UndoBuffer.Get.Execute(
								new ChangePlotStyleAction(
								(PlotOwner) layerObject, 
								LineAndDotPlot.Style));
						}
					}
					break;
				case DefaultAddOption.NewOverlayObject:
					myChartControl.Chart.ExecuteAction(
						new AddNewObjectAsOverlayAction(
						myChartControl.Chart, 
						s, 
						expression,
						paneNumber,
						true,
						myKit,
						myChartControl.Chart.TimeSeriesProperties));
					// The overlay is added to pane paneNumber. That pane's last layer is read back
					// as the layer just created.
					LayerGroup selectedLayerGroup1 = ((Pane)myChartControl.Chart.Panes[paneNumber]).LayerGroup;
					targetLayer = (Layer) selectedLayerGroup1.Layers[selectedLayerGroup1.Layers.Count-1];
					if (changePlotStyle) 
					{
						LayerObject layerObject = 
							(LayerObject) 
							targetLayer.LayerObjects[targetLayer.LayerObjects.Count-1];
						UndoBuffer.Get.Execute(
							new ChangePlotStyleAction(
							(PlotOwner) layerObject, 
							LineAndDotPlot.Style));
					}
					break;
				// Adds to the given layer. targetLayer is left unchanged and is returned as it
				// came in.
				case DefaultAddOption.NewTargetObject:
					myChartControl.Chart.ExecuteAction(
						new AddNewObjectToExistingLayerAction(
						targetLayer, 
						s, 
						expression, 
						true, 
						myKit,
						myChartControl.Chart.TimeSeriesProperties));
					if (changePlotStyle) 
					{
						LayerObject layerObject = 
							(LayerObject) 
							targetLayer.LayerObjects[targetLayer.LayerObjects.Count-1];
						UndoBuffer.Get.Execute(
							new ChangePlotStyleAction(
							(PlotOwner) layerObject, 
							LineAndDotPlot.Style));
					}
					break;
			}
			return targetLayer;
		}

		/// <summary>
		/// Chooses where the wizard's expressions go from the current selection. A visual object or
		/// value scale means its layer. A time scale means a prepared empty layer in a new pane if
		/// one exists, otherwise a new pane. A layer group means an overlay in that group's pane.
		/// Anything else, including no selection, means a new pane. For example, with a layer group
		/// in pane 2 selected and three expressions, the first creates an overlay layer in pane 2
		/// and the other two are added to that layer.
		/// </summary>
		private void OnAddSeasonalSpread(object sender, EventArgs args) 
		{
			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
			DefaultAddOption defaultAddOption = DefaultAddOption.AddLayerToExistingPane;
			Layer targetLayer = null;
			int paneNumber = 0;
			// Looked up before the selection is examined, but only the TimeScale branch uses it.
			Layer emptyLayer = myChartControl.Chart.FindEmptyLayerInNewPane();
			if (selectedObject is VisualObject)
			{
				targetLayer = ((VisualObject) selectedObject).Owner.Layer;
				defaultAddOption = DefaultAddOption.NewTargetObject;
			}
			else if (selectedObject is ValueScale)
			{
				// A value scale can carry several layers; only its first layer is used as the
				// target.
				targetLayer = (Layer) ((ValueScale) selectedObject).Layers[0];
				defaultAddOption = DefaultAddOption.NewTargetObject;
			}
			else if (selectedObject is TimeScale)
			{
				if (emptyLayer == null)
				{
					defaultAddOption = DefaultAddOption.AddLayerToExistingPane;
				}
				else
				{
					targetLayer = emptyLayer;
					defaultAddOption = DefaultAddOption.NewTargetObject;
				}
			}
			else if (selectedObject is LayerGroup)
			{
				paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup((LayerGroup) selectedObject);
				defaultAddOption = DefaultAddOption.NewOverlayObject;
			}
			using (SeasonalSpreadWizard d = new SeasonalSpreadWizard())
			{
				if (d.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					// Groups every expression this wizard adds into one undo step labelled for the
					// spread command.
					UndoBuffer.Get.BeginCompositeAction("Add Seasonal Spread Expressions");
					// Kept outside the loop so the error dialog can name the expression that
					// failed.
					string currentExpression = null;
					try
					{
						foreach (string expression in d.Expressions)
						{
							currentExpression = expression;
							targetLayer = DoAddSeasonal(
								expression, 
								defaultAddOption, 
								targetLayer, 
								paneNumber
								);
							// After the first expression, every later one goes into the layer
							// returned by the previous call.
							defaultAddOption = DefaultAddOption.NewTargetObject;
						}
					}
					catch (ExpressionException ee)
					{
						// Only ExpressionException is caught here. Expressions added before the
						// failure stay in the chart and remain part of the composite action, which
						// is still closed below.
						SymbolCreationErrorDialog errorWindow = new SymbolCreationErrorDialog();
						errorWindow.AddExpressionException(ee, currentExpression);
						errorWindow.ShowDialog(this);
						errorWindow.Dispose();
					}
					UndoBuffer.Get.EndCompositeAction();
				}
			}

			// Runs whether the wizard was confirmed or cancelled, so the enablements match the
			// chart's current state.
			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// Same selection-to-target mapping and chaining as OnAddSeasonalSpread, but it shows
		/// SeasonalWizard and uses its own undo label. A change to one handler's mapping will
		/// usually need the same change in the other.
		/// </summary>
		private void OnAddSeasonal(object sender, EventArgs args) 
		{
			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
			DefaultAddOption defaultAddOption = DefaultAddOption.AddLayerToExistingPane;
			Layer targetLayer = null;
			int paneNumber = 0;
            Layer emptyLayer = myChartControl.Chart.FindEmptyLayerInNewPane();
			if (selectedObject is VisualObject)
			{
				targetLayer = ((VisualObject) selectedObject).Owner.Layer;
				defaultAddOption = DefaultAddOption.NewTargetObject;
			}
			else if (selectedObject is ValueScale)
			{
				targetLayer = (Layer) ((ValueScale) selectedObject).Layers[0];
				defaultAddOption = DefaultAddOption.NewTargetObject;
			}
			else if (selectedObject is TimeScale)
			{
                if (emptyLayer == null)
				{
					defaultAddOption = DefaultAddOption.AddLayerToExistingPane;
				}
				else
				{
                    targetLayer = emptyLayer;
					defaultAddOption = DefaultAddOption.NewTargetObject;
				}
			}
			else if (selectedObject is LayerGroup)
			{
				paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup((LayerGroup) selectedObject);
				defaultAddOption = DefaultAddOption.NewOverlayObject;
			}
			// The using block disposes the wizard after its Expressions have been read.
			using (SeasonalWizard d = new SeasonalWizard())
			{
				if (d.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					UndoBuffer.Get.BeginCompositeAction("Add Seasonal Expressions");
					string currentExpression = null;
					try
					{
						foreach (string expression in d.Expressions)
						{
							currentExpression = expression;
							targetLayer = DoAddSeasonal(
								expression, 
								defaultAddOption, 
								targetLayer, 
								paneNumber
								);
							defaultAddOption = DefaultAddOption.NewTargetObject;
						}
					}
					catch (ExpressionException ee)
					{
						SymbolCreationErrorDialog errorWindow = new SymbolCreationErrorDialog();
						errorWindow.AddExpressionException(ee, currentExpression);
						errorWindow.ShowDialog(this);
						errorWindow.Dispose();
					}
					UndoBuffer.Get.EndCompositeAction();
				}
			}

			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// Places one expression the same way DoAddCurve does, but never changes the plot style. It
		/// returns the layer that holds the new object, so the add handlers can chain later
		/// expressions into it.
		/// </summary>
		private Layer DoAddSeasonal(string expression, DefaultAddOption addOption, Layer targetLayer, int paneNumber)
		{
			// Only NewTargetObject and NewOverlayObject give an existing group to pick a colour
			// from; otherwise a new-pane colour is used.
			LayerGroup selectedLayerGroup = null;
			if (addOption == DefaultAddOption.NewTargetObject)
			{
				selectedLayerGroup = targetLayer.LayerGroup;
			}
			else if (addOption == DefaultAddOption.NewOverlayObject)
			{
				selectedLayerGroup = myChartControl.Chart.LayerGroups[paneNumber];
			}
			SerializedSaveable s = 
				CreateAndPackageLayerObjectFromExpression(
				expression, 
                selectedLayerGroup != null ? selectedLayerGroup.GetGoodObjectColorWithAlternate() : GetNewPaneObjectColorWithAlternate(),
				ChartsTemplate.GetPlotStyleDefaults());
			switch (addOption)
			{
				case DefaultAddOption.AddLayerToExistingPane:
					// Both add handlers send a null target in this mode, so in practice their
					// first expression takes the new-pane branch.
					if (targetLayer != null)
					{
                        // Unlike the NewTargetObject case below, this call also passes the layer's
                        // ValueScale to ExecuteAction.
                        myChartControl.Chart.ExecuteAction(
							new AddNewObjectToExistingLayerAction(
							targetLayer, 
							s, 
							expression, 
							true, 
							myKit,
							myChartControl.Chart.TimeSeriesProperties),
							targetLayer.ValueScale);
					}
					else
					{
						myChartControl.Chart.ExecuteAction(
							new AddNewObjectToNewPaneAction(
							myChartControl.Chart, 
							s, 
							expression, 
							true, 
							myKit, 
							myChartControl.Chart.TimeSeriesProperties));
						// The pane just created is read as the last pane in the chart, and its
						// last layer becomes the target.
						LayerGroup selectedLayerGroup2 = ((Pane)myChartControl.Chart.Panes[myChartControl.Chart.Panes.Count-1]).LayerGroup;
						targetLayer = (Layer) selectedLayerGroup2.Layers[selectedLayerGroup2.Layers.Count-1];
					}
					break;
				case DefaultAddOption.NewOverlayObject:
					myChartControl.Chart.ExecuteAction(
						new AddNewObjectAsOverlayAction(
						myChartControl.Chart, 
						s, 
						expression,
                        paneNumber,
                        true,
                        myKit,
                        myChartControl.Chart.TimeSeriesProperties));
                    // The overlay layer is read back as the last layer of pane paneNumber.
                    LayerGroup selectedLayerGroup1 = ((Pane)myChartControl.Chart.Panes[paneNumber]).LayerGroup;
					targetLayer = (Layer) selectedLayerGroup1.Layers[selectedLayerGroup1.Layers.Count-1];
					break;
				case DefaultAddOption.NewTargetObject:
					// Appends to the layer passed in, which the method then returns unchanged.
					myChartControl.Chart.ExecuteAction(
						new AddNewObjectToExistingLayerAction(
						targetLayer, 
						s, 
						expression, 
						true, 
						myKit,
						myChartControl.Chart.TimeSeriesProperties));
					break;
			}
			return targetLayer;
		}

        /// <summary>
        /// The handler instance holds this window and the time scale object, so a click acts on the
        /// object the menu was built for. Time scale objects are captioned with GetName, whereas
        /// layer objects use GetLongName.
        /// </summary>
        private MenuItem CreateDeleteTimeScaleObjectMenuItem(TimeScaleObject timeScaleObject)
        {
            string timeScaleObjectName = timeScaleObject.GetName();
            // The item's caption and its Action category both use the object's name.
            CategorizedMenuItem setColorMenuItem = new CategorizedMenuItem("Delete " + timeScaleObjectName,
                new EventHandler(new DeleteTimeScaleObjectActionHandler(this, timeScaleObject).OnDeleteTimeScaleObject));
            setColorMenuItem.Categorize(ChartContextMenuCategorization.Action, "Delete", timeScaleObjectName);
            setColorMenuItem.Categorize(ChartContextMenuCategorization.What, "Object");
            return setColorMenuItem;
        }

		/// <summary>
		/// Captioned "Delete" plus the layer object's long name, and tagged as an object-level
		/// action.
		/// </summary>
		private MenuItem CreateDeleteObjectMenuItem(LayerObject layerObject)
		{
            string layerObjectName = layerObject.GetLongName();
			CategorizedMenuItem setColorMenuItem = new CategorizedMenuItem("Delete " + layerObjectName,
				new EventHandler(new DeleteLayerObjectActionHandler(this, layerObject).OnDeleteLayerObject));
            setColorMenuItem.Categorize(ChartContextMenuCategorization.Action, "Delete", layerObjectName);
            setColorMenuItem.Categorize(ChartContextMenuCategorization.What, "Object");
			return setColorMenuItem;
		}

        private MenuItem CreateCopyTimeScaleObjectMenuItem(TimeScaleObject timeScaleObject)
        {
            string timeScaleObjectName = timeScaleObject.GetName();
            CategorizedMenuItem setColorMenuItem = new CategorizedMenuItem("Copy " + timeScaleObjectName,
                new EventHandler(new CopyTimeScaleObjectActionHandler(this, timeScaleObject).OnCopyTimeScaleObject));
            setColorMenuItem.Categorize(ChartContextMenuCategorization.Action, "Copy", timeScaleObjectName);
            setColorMenuItem.Categorize(ChartContextMenuCategorization.What, "Object");
            return setColorMenuItem;
        }

		/// <summary>
		/// The handler also receives the visual object that was clicked, alongside its layer
		/// object.
		/// </summary>
		private MenuItem CreateCopyObjectMenuItem(LayerObject layerObject, VisualObject visualObject)
		{
            string layerObjectName = layerObject.GetLongName();
			CategorizedMenuItem setColorMenuItem = new CategorizedMenuItem("Copy " + layerObjectName,
				new EventHandler(new CopyLayerObjectActionHandler(this, layerObject, visualObject).OnCopyLayerObject));
            setColorMenuItem.Categorize(ChartContextMenuCategorization.Action, "Copy", layerObjectName);
            setColorMenuItem.Categorize(ChartContextMenuCategorization.What, "Object");
			return setColorMenuItem;
		}

		/// <summary>
		/// Like the copy item, but its handler also receives this window.
		/// </summary>
		private MenuItem CreateCutTimeScaleObjectMenuItem(TimeScaleObject timeScaleObject)
		{
            string timeScaleObjectName = timeScaleObject.GetName();
            CategorizedMenuItem setColorMenuItem = new CategorizedMenuItem("Cut " + timeScaleObjectName,
                new EventHandler(new CutTimeScaleObjectActionHandler(this, timeScaleObject).OnCutTimeScaleObject));
            setColorMenuItem.Categorize(ChartContextMenuCategorization.Action, "Cut", timeScaleObjectName);
            setColorMenuItem.Categorize(ChartContextMenuCategorization.What, "Object");
            return setColorMenuItem;
		}
		/// <summary>
		/// Receives both the layer object and the clicked visual object, like the copy item for
		/// layer objects.
		/// </summary>
		private MenuItem CreateCutObjectMenuItem(LayerObject layerObject, VisualObject visualObject)
		{
            string layerObjectName = layerObject.GetLongName();
            CategorizedMenuItem setColorMenuItem = new CategorizedMenuItem("Cut " + layerObjectName,
                new EventHandler(new CutLayerObjectActionHandler(this, layerObject, visualObject).OnCutLayerObject));
            setColorMenuItem.Categorize(ChartContextMenuCategorization.Action, "Cut", layerObjectName);
            setColorMenuItem.Categorize(ChartContextMenuCategorization.What, "Object");
            return setColorMenuItem;
		}
		
		/// <summary>
		/// Offered only when the layer's group has more than one layer and the layer holds at least
		/// one object. Otherwise it returns null, so callers must skip null items. The handler is
		/// given the layer's ValueScale rather than the layer.
		/// </summary>
		private MenuItem CreateDeleteLayerMenuItem(Layer layer)
		{
			if (layer.LayerGroup != null &&
				layer.LayerGroup.Layers.Count > 1 && layer.LayerObjects.Count > 0)
			{
				CategorizedMenuItem deleteLayerMenuItem = new CategorizedMenuItem("Delete Layer",
					new EventHandler(new DeleteLayerActionHandler(this, layer.ValueScale).OnDeleteLayer));
				deleteLayerMenuItem.Categorize(ChartContextMenuCategorization.Action, "Delete", "Layer");
                deleteLayerMenuItem.Categorize(ChartContextMenuCategorization.What, "Layer");
				return deleteLayerMenuItem;
			}
			return null;
		}

		/// <summary>
		/// Always offered. The layer is converted to a DESymbolInfo when the menu is built, so the
		/// copy reflects the layer as it was at that moment.
		/// </summary>
		private MenuItem CreateCopyLayerMenuItem(Layer layer)
		{
			DESymbolInfo select = ConvertLayerToDESymbol(layer);
			CategorizedMenuItem copyLayerMenuItem = new CategorizedMenuItem("Copy Layer",
				new EventHandler(new CopyLayerActionHandler(layer, select).OnCopyLayer));
            copyLayerMenuItem.Categorize(ChartContextMenuCategorization.Action, "Copy", "Layer");
            copyLayerMenuItem.Categorize(ChartContextMenuCategorization.What, "Layer");
			return copyLayerMenuItem;
		}

		/// <summary>
		/// Less strict than delete: a layer may be cut when its group has other layers or the chart
		/// has other panes. For example, the only layer of one pane in a two-pane chart can be cut
		/// but not deleted. A layer with no objects is never offered.
		/// </summary>
		private MenuItem CreateCutLayerMenuItem(Layer layer)
		{
			if (layer.LayerGroup != null && ( layer.LayerGroup.Layers.Count > 1 || myChartControl.Chart.PaneCount > 1) &&
				layer.LayerObjects.Count > 0)
			{
				DESymbolInfo select = ConvertLayerToDESymbol(layer);
				CategorizedMenuItem cutLayerMenuItem = new CategorizedMenuItem("Cut Layer",
					new EventHandler(new CutLayerActionHandler(this, layer, select).OnCutLayer));
                cutLayerMenuItem.Categorize(ChartContextMenuCategorization.Action, "Cut", "Layer");
                cutLayerMenuItem.Categorize(ChartContextMenuCategorization.What, "Layer");
				return cutLayerMenuItem;
			}
			return null;
		}	

		private MenuItem CreateDeletePaneMenuItem(LayerGroup layerGroup)
		{
			// Can't delete last pane
			if (myChartControl.Chart.PaneCount > 1)
			{
				CategorizedMenuItem deletePaneMenuItem = new CategorizedMenuItem("Delete Pane",
					new EventHandler(new DeletePaneActionHandler(this, layerGroup).OnDeletePane));
				deletePaneMenuItem.Categorize(ChartContextMenuCategorization.Action, "Delete", "Pane");
                deletePaneMenuItem.Categorize(ChartContextMenuCategorization.What, "Pane");
				return deletePaneMenuItem;
			}
			return null;
		}

		/// <summary>
		/// Always offered. The handler is given the chart and the pane's DESymbolInfo rather than
		/// this window.
		/// </summary>
		private MenuItem CreateCopyPaneMenuItem(LayerGroup layerGroup)
		{
			DESymbolInfo select = ConvertLayerGroupToDESymbol(layerGroup);
            CategorizedMenuItem copyPaneMenuItem = new CategorizedMenuItem("Copy Pane",
				new EventHandler(new CopyLayerGroupActionHandler(myChartControl.Chart, layerGroup, select).OnCopyLayerGroup));
            copyPaneMenuItem.Categorize(ChartContextMenuCategorization.Action, "Copy", "Pane");
            copyPaneMenuItem.Categorize(ChartContextMenuCategorization.What, "Pane");
			return copyPaneMenuItem;
		}

		/// <summary>
		/// Uses the same pane-count rule as Delete Pane. The pane is converted to a DESymbolInfo
		/// only when the item will be offered.
		/// </summary>
		private MenuItem CreateCutPaneMenuItem(LayerGroup layerGroup)
		{
			// Can't delete last pane
			if (myChartControl.Chart.PaneCount > 1)
			{
				DESymbolInfo select = ConvertLayerGroupToDESymbol(layerGroup);
				CategorizedMenuItem cutPaneMenuItem = new CategorizedMenuItem("Cut Pane",
					new EventHandler(new CutLayerGroupActionHandler(myChartControl.Chart, layerGroup, select).OnCutLayerGroup));
                cutPaneMenuItem.Categorize(ChartContextMenuCategorization.Action, "Cut", "Pane");
                cutPaneMenuItem.Categorize(ChartContextMenuCategorization.What, "Pane");
				return cutPaneMenuItem;
			}
			return null;
		}

		/// <summary>
		/// FillTrackingMenu fills the submenu of the new "Cross Tracking" item.
		/// </summary>
		private MenuItem CreateTrackingOptionsMenuItem()
		{
			MenuItem trackingOptionsMenuItem = new MenuItem("Cross Tracking");
			FillTrackingMenu(trackingOptionsMenuItem.MenuItems);
			return trackingOptionsMenuItem;
		}

		/// <summary>
		/// Reuses one stored item, whose check mark is refreshed from the tabs' HideTabsAlways
		/// setting each time the menu is built.
		/// </summary>
		private MenuItem CreateShowTabsMenuItem()
		{
            myShowChartTabsContextMenuItem.Checked = !myTabs.HideTabsAlways;
			return myShowChartTabsContextMenuItem;
		}

		/// <summary>
		/// Flips the window's ShowingTabs value rather than reading the menu check. It applies the
		/// change through the undo buffer, so the toggle can be undone.
		/// </summary>
		private void OnShowTabs(object sender, EventArgs args) 
		{
            ChartsProperties chartsProperties = new ChartsProperties();	
			chartsProperties.GetFromChartColors(myChartControl.ChartColors);
			chartsProperties.ShowingTabs = !ShowingTabs;
			UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, chartsProperties));
		}

		private MenuItem CreateShowChartHeadersMenuItem()
		{
            myShowChartHeadersContextMenuItem.Checked = myChartControl.ChartColors.ShowingHeaders;
			return myShowChartHeadersContextMenuItem;
		}

		/// <summary>
		/// The new header state is the inverse of the clicked item's check mark. ShowingTabs is
		/// copied from the window so that applying the properties keeps the current tab state.
		/// </summary>
		private void OnShowChartHeaders(object sender, EventArgs args) 
		{
            ChartsProperties chartsProperties = new ChartsProperties();	
			chartsProperties.GetFromChartColors(myChartControl.ChartColors);
			chartsProperties.ShowingTabs = ShowingTabs;
			chartsProperties.ShowingHeaders = !((MenuItem) sender).Checked;
			UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, chartsProperties));
		}

		/// <summary>
		/// Offers one radio item per ornament type for user-entered objects, with the current type
		/// checked.
		/// </summary>
		private MenuItem CreateShowUserEnteredObjectOrnamentsMenuItem()
		{
            MenuItem menuItem = new MenuItem("Symbol and Expression Values");
		    FillOrnamentTypeMenuItems(menuItem.MenuItems, OnUserEnteredObjectOrnamentTypeChanged, myChartControl.ChartColors.UserEnteredObjectOrnamentType);
		    return menuItem;
		}

		private void OnUserEnteredObjectOrnamentTypeChanged(object sender, EventArgs args) 
		{
			ChartsProperties chartsProperties = new ChartsProperties();	
			chartsProperties.GetFromChartColors(myChartControl.ChartColors);
			chartsProperties.ShowingTabs = ShowingTabs;
			// The item text is parsed back to the enum value, which works because
			// FillOrnamentTypeMenuItems captions each item with the value's ToString(). Enum.Parse
			// throws if the text is not a member name.
			chartsProperties.UserEnteredObjectOrnamentType = (OrnamentType) Enum.Parse(typeof(OrnamentType), ((MenuItem) sender).Text);
			UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, chartsProperties));
		}

		private MenuItem CreateShowNonUserEnteredObjectOrnamentsMenuItem()
		{
            MenuItem menuItem = new MenuItem("Study Values");
            FillOrnamentTypeMenuItems(menuItem.MenuItems, OnNonUserEnteredObjectOrnamentTypeChanged, myChartControl.ChartColors.NonUserEnteredObjectOrnamentType);
		    return menuItem;
		}

		/// <summary>
		/// Same as the user-entered handler, but it sets the ornament type for study values.
		/// </summary>
		private void OnNonUserEnteredObjectOrnamentTypeChanged(object sender, EventArgs args) 
		{
			ChartsProperties chartsProperties = new ChartsProperties();	
			chartsProperties.GetFromChartColors(myChartControl.ChartColors);
			chartsProperties.ShowingTabs = ShowingTabs;
			chartsProperties.NonUserEnteredObjectOrnamentType = (OrnamentType) Enum.Parse(typeof(OrnamentType), ((MenuItem) sender).Text);
			UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, chartsProperties));
		}

        /// <summary>
        /// Adds one radio item per OrnamentType value, in the order Enum.GetValues returns them,
        /// and checks the item equal to selectedType. All items share clickHandler, which tells
        /// them apart by their text.
        /// </summary>
        private void FillOrnamentTypeMenuItems(Menu.MenuItemCollection menuItems, EventHandler clickHandler, OrnamentType selectedType)
        {
            MenuItem menuItem;
            foreach (OrnamentType ornamentType in Enum.GetValues(typeof(OrnamentType)))
            {
                menuItem = new MenuItemWithErrorHandling(ornamentType.ToString(), clickHandler);
                menuItem.RadioCheck = true;
                menuItem.Checked = selectedType == ornamentType;
                menuItems.Add(menuItem);
            }
        }

        /// <summary>
        /// Adds one submenu entry per annotation tool template from the plug-in manager. With no
        /// templates, the submenu is left empty.
        /// </summary>
        private MenuItem CreateChangeToolMenuItem()
        {
            MenuItem changeToolMenuItem = new MenuItem("Add Drawing Tool");
            foreach (AnnotationToolTemplate annotationToolTemplate in PlugInManager.Instance.AnnotationToolTemplates)
            {
                changeToolMenuItem.MenuItems.Add(new MyChartToolMenuItem(myChartControl.Chart, annotationToolTemplate));
            }
            return changeToolMenuItem;
        }

	    /// <summary>
	    /// Builds the View submenu for a layer, falling back to the overload that takes its layer
	    /// group. Layers with no symbol info, or with a record expression, get the group's menu
	    /// alone. A layer whose chart expression matches its group's also gets the group's menu
	    /// alone. A layer with its own chart expression gets its menu merged with the group's. A
	    /// layer with neither, or a null layer, gets a disabled empty "View".
	    /// </summary>
	    private MenuItem CreateViewOtherMenuItem(Layer layer, Chart chart)
	    {
	        MenuItem menuItem;
	        if (layer == null)
	        {
	            menuItem = new MenuItem("View");
	            menuItem.Enabled = false; 
	        }
	        else
	        {
	            DESymbolInfo dESymbolInfo = ConvertLayerToDESymbol(layer);
                if (dESymbolInfo == null || dESymbolInfo.RecordExpression != null)
                {
                    return CreateViewOtherMenuItem(layer.LayerGroup, chart);
                }
                if (dESymbolInfo.ChartExpression != null)
                {
                    LayerGroup layerGroup = layer.LayerGroup;
                    DESymbolInfo dESymbolInfo2 = ConvertLayerGroupToDESymbol(layerGroup);
                    // When the layer shows the same chart expression as its pane, a separate layer
                    // menu would repeat the pane's, so only the pane's menu is used.
                    if (dESymbolInfo2.ChartExpression == dESymbolInfo.ChartExpression)
                    {
	                    return CreateViewOtherMenuItem(layerGroup, chart);
                    }

                    // Uses the window's Aggregation only when it is intraday; any other
                    // aggregation is replaced by Intraday10min for this menu.
                    MenuItem singleChartViewMenu = new MenuItem("View", 
                        PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(
                            ForwardCurvesTemplate.Instance, dESymbolInfo.ChartExpression, 
                            Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                    foreach (MenuItem menuItem2 in singleChartViewMenu.MenuItems)
                    {
                        // Data-table items are recaptioned so that, in the merged menu, they read
                        // as acting on the layer.
                        if (menuItem2.Text.StartsWith("Show Data Table for "))
                        {
                            menuItem2.Text = "Show Data Table for Layer";
                        }
                    }
                    return MergeViewMenuItems(
                        new MenuItem[] { singleChartViewMenu, CreateViewOtherMenuItem(layerGroup, chart) }, 
                        false);
	           }
	           else
	           {
	               menuItem = new MenuItem("View"); 
                   menuItem.Enabled = false; 
	           }
	           
	        }
	        // Only the null-layer and no-chart-expression paths get here, and both have created an
	        // empty "View" item, so the item ends up disabled.
	        if (menuItem.MenuItems.Count == 0)
	        {
	            menuItem.Enabled = false; 
	        }
	        return menuItem;
	    }
	}
}
