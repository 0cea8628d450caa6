using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility;
using UtilityLibrary.Menus;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility;
using AvalancheResources;
using DalleZo.Utility.Undo;

namespace Avalanche.Application.Charts {
	public partial class ForwardCurvesWindow : AvalancheFormBase {

		private ChartControl myChartControl {
			get { return (ChartControl)myControl; }
		}

		// For those menu items open LayerObject:
		// View >Symbol Name,
		//   View >Study/Serial Name,
		//     View >Field Name

		private MenuItem CreateViewOtherMenuItem(LayerGroup layerGroup, Chart chart) {
			MenuItem viewMenuItem;
			if (layerGroup == null) {
				// If no valid object data, add a greyed-out View menu item
				viewMenuItem = new MenuItem("View");
				viewMenuItem.Enabled = false;
			} else {
				DESymbolInfo deSymbol = ConvertLayerGroupToDESymbol(layerGroup);
				if (deSymbol == null || deSymbol.RecordExpression != null) {
					// Handles standalone STUDY_CHART.
					// Standalone CHART.0001s (created by PRICE_SPREAD()) will 
					// be handled in the if-statement Shortly.
					ConvertChartToDESymbol(chart); // Required to preserve existing System behavior.
					// Falls back to the Chart overload, so the View menu is built as if the pane
					// held only Chart.0001. This covers a pane with no resolvable symbol and a
					// pane whose symbol is a record expression.
					return CreateViewOtherMenuItem(chart); // Handle as pane has only Chart.0001
				} else	if (deSymbol.ChartExpression != null) {
					// Handles overlaid STUDY_CHART.00nn and CHART.0001s created by PRICE_SPREAD()
					DESymbolInfo deSymbol2 = ConvertChartToDESymbol(chart);
					// The pane's chart expression matches the chart's own, so the pane adds
					// nothing beyond Chart.0001. The chart-level menu alone is enough, and merging
					// would list the same items twice.
					if (deSymbol2.ChartExpression == deSymbol.ChartExpression) {
						// If pane has only Chart.0001, then do the following
						return CreateViewOtherMenuItem(chart);
					} else {
						// If pane has more layers than Chart.0001, then do the following
						MenuItem viewLayerGroupMenuItem = new MenuItem("View",PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(
							ForwardCurvesTemplate.Instance, deSymbol.ChartExpression, Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
						// Make sure this connects to a replaced menu item
						foreach(MenuItem viewLayerGroupMenuItemSub in viewLayerGroupMenuItem.MenuItems) {
							// The relabel keeps this pane-level item distinguishable from the
							// chart-level "Show Data Table for Chart" item once both are merged
							// into one View menu.
							if (viewLayerGroupMenuItemSub.Text.StartsWith("Show Data Table for ")) {
								viewLayerGroupMenuItemSub.Text = "Show Data Table for Pane";
							}
						}
						// Merge two View menu items
						viewMenuItem = MergeViewMenuItems(new MenuItem[] { viewLayerGroupMenuItem, CreateViewOtherMenuItem(chart) } , false);
					}
				} else {
					viewMenuItem = new MenuItem("View");
					viewMenuItem.Enabled = false;
				}
			}
			// A View item can end up with no children, for example when the provider returns none.
			// It is greyed out so an empty submenu never opens.
			if (viewMenuItem.MenuItems.Count == 0) {
				viewMenuItem.Enabled = false;
			}
			return viewMenuItem;
		}

		private MenuItem CreateViewOtherMenuItem(Chart chart) {
			MenuItem viewChartMenuItem;
			DESymbolInfo deSymbol = ConvertChartToDESymbol(chart);
			if (deSymbol == null) {
				viewChartMenuItem = new MenuItem("View");
				viewChartMenuItem.Enabled = false;
			} else {
				// Record-expression charts get a disabled View item with no children. The early
				// return skips the empty-children check below, so it must already be disabled
				// here.
				if (deSymbol.RecordExpression != null) {
					// Handles: Standalone RECORD_CHART and Chart.0001 under VALUE_SPACING
					MenuItem viewChartMenuItem2 = new MenuItem("View");
					viewChartMenuItem2.Enabled = false;
					return viewChartMenuItem2;
				} else if (deSymbol.ChartExpression != null) {
					// Handles any charts except for: standalone record chart and VALUE_SPACING
					viewChartMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(
						ForwardCurvesTemplate.Instance, deSymbol.ChartExpression, Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
					// Make sure this connects to a replaced menu item
					foreach(MenuItem viewChartMenuItemSub in viewChartMenuItem.MenuItems) {
						// The relabel pairs with "Show Data Table for Pane" so the two entries
						// stay distinct when a pane menu and a chart menu are merged.
						if (viewChartMenuItemSub.Text.StartsWith("Show Data Table for ")) {
							viewChartMenuItemSub.Text = "Show Data Table for Chart";
						}
					}
				} else {
					viewChartMenuItem = new MenuItem("View");
					viewChartMenuItem.Enabled = false;
				}
			}
			if (viewChartMenuItem.MenuItems.Count == 0) {
				viewChartMenuItem.Enabled = false;
			}
			return viewChartMenuItem;
		}

		private MenuItem CreateViewOtherMenuItem(LayerObject layerObject) {

			MenuItem viewMenuItem;
			if (layerObject == null) {
				// When not valid object data, add a greyed-out View menu item
				viewMenuItem = new MenuItem("View");
				viewMenuItem.Enabled = false;
			}

			if (layerObject is Symbol) {
				// Any aggregation other than Intraday is replaced by Intraday10min for the menu
				// provider. Every branch below applies this same rule.
				viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingle(ForwardCurvesTemplate.Instance,
					layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
			} else if (layerObject is Study) {
				bool withDefaultField = ((Study)layerObject).IsWithDefaultField();
				if (withDefaultField) {
					viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ForwardCurvesTemplate.Instance,
						layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
				} else {
					viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ForwardCurvesTemplate.Instance,
						layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
				}
			} else if (layerObject is ChartDataSourceLayerObject) {
				ChartDataSource chartDataSource = ((ChartDataSourceLayerObject)layerObject).GetChartDataSource();
				bool isAggregationSpecific = chartDataSource.IsAggregationSpecific();
				bool withDefaultField = chartDataSource.IsWithDefaultField();
				// Both flags are read before the reference is released. After DecrementRefCount
				// the data source is not touched again.
				chartDataSource.DecrementRefCount();

				// A source that is not aggregation-specific gets the record-source menu, whatever
				// its default-field flag says.
				if (isAggregationSpecific) {
					if (withDefaultField) {
						viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ForwardCurvesTemplate.Instance,
							layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
					} else {
						viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ForwardCurvesTemplate.Instance,
							layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
					}
				} else {
					viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(ForwardCurvesTemplate.Instance,
						layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
				}
			} else if (layerObject is SeasonalLayerObject) {
				ChartDataSource chartDataSource = ((SeasonalLayerObject)layerObject).GetChartDataSource();
				bool isAggregationSpecific = chartDataSource.IsAggregationSpecific();
				bool withDefaultField = chartDataSource.IsWithDefaultField();
				// Releases the reference taken by GetChartDataSource, after both flags have been
				// read.
				chartDataSource.DecrementRefCount();

				if (isAggregationSpecific) {
					if (withDefaultField) {
						viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ForwardCurvesTemplate.Instance,
							layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
					} else {
						viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ForwardCurvesTemplate.Instance,
							layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
					}
				} else {
					viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(ForwardCurvesTemplate.Instance,
						layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
				}
			} else if (layerObject is ForwardCurveLayerObject) {
				ChartDataSource chartDataSource = ((ForwardCurveLayerObject)layerObject).GetChartDataSource();
				bool isAggregationSpecific = chartDataSource.IsAggregationSpecific();
				bool withDefaultField = chartDataSource.IsWithDefaultField();
				// Releases the reference taken by GetChartDataSource, after both flags have been
				// read.
				chartDataSource.DecrementRefCount();

				if (isAggregationSpecific) {
					if (withDefaultField) {
						viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ForwardCurvesTemplate.Instance,
							layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
					} else {
						viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ForwardCurvesTemplate.Instance,
							layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
					}
				} else {
					viewMenuItem = new MenuItem("View", PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(ForwardCurvesTemplate.Instance,
						layerObject.GetLongName(), Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
				}
			} else {
				// If no valid object data, add a greyed-out View menu item
				viewMenuItem = new MenuItem("View");
				viewMenuItem.Enabled = false;
			}
			// Disables a View item that ended up with no sub-items, whichever branch built it.
			if (viewMenuItem.MenuItems.Count == 0) {
				viewMenuItem.Enabled = false;
			}
			return viewMenuItem;
		} // CreateViewOtherMenuItem()

		private MenuItem CreateEditMenuItem(MenuItemCategorizer categorizer) {
			// First make Edit sub-menu items, because some may need to be disabled.
			MenuItem editMenuItem = new MenuItem("Edit", categorizer.GetCategorized());
			// The Copy Image item always follows a separator after the categorized Delete/Copy/Cut
			// items, even when the categorizer produced none.
			editMenuItem.MenuItems.Add(new MenuItem("-"));
			editMenuItem.MenuItems.Add(new MenuItemWithErrorHandling("Copy Image", new EventHandler(OnCopyImage)));
			return editMenuItem;
		}

		private void OnCopyImage(object sender, EventArgs args) {
			// We'll copy the client area bitmap because this window has no child windows.
			Bitmap bitmap = FormBitmap.GetClientArea(this);
			DataObject data = new DataObject();
			// The client-area bitmap is placed on the clipboard in device-independent bitmap
			// format.
			data.SetData(DataFormats.Dib, bitmap);
			try {
				ClipboardWrapper.SetDataObject(data, true);
			} catch(ClipboardException) {
				// A clipboard failure is reported in a dialog rather than propagated out of the
				// menu handler.
				DataExchangeExceptionDialog.Execute(this);
			}
		}

		private MenuItemCategorizer CreateContextMenuCategorizer() {
			CascadingMenuItemCategorizer categorizer = new CascadingMenuItemCategorizer(ChartContextMenuCategorization.Action);
			// use basic action names for action text
			// (default behavior is to look for the name after the last '-')
			categorizer.UsePredefinedMenuItemForCategory("Delete", new CategorizedMenuItem("Delete", false));
			categorizer.UsePredefinedMenuItemForCategory("Copy", new CategorizedMenuItem("Copy", false));
			categorizer.UsePredefinedMenuItemForCategory("Cut", new CategorizedMenuItem("Cut", false));
			return categorizer;
		}

		private void CreateAndCategorizeMenuItemsForTimeScaleObject(MenuItemCategorizer categorizer, TimeScaleObject timeScaleObject) {
			categorizer.Add(CreateDeleteTimeScaleObjectMenuItem(timeScaleObject));
			categorizer.Add(CreateCopyTimeScaleObjectMenuItem(timeScaleObject));
			categorizer.Add(CreateCutTimeScaleObjectMenuItem(timeScaleObject));
		}

		private void CreateAndCategorizeMenuItemsForObject(MenuItemCategorizer categorizer, LayerObject layerObject, VisualObject visualObject) {
			categorizer.Add(CreateDeleteObjectMenuItem(layerObject));
			categorizer.Add(CreateCopyObjectMenuItem(layerObject, visualObject));
			categorizer.Add(CreateCutObjectMenuItem(layerObject, visualObject));
		}
		
		private void CreateAndCategorizeMenuItemsForLayer(MenuItemCategorizer categorizer, Layer layer) {
			categorizer.Add(CreateDeleteLayerMenuItem(layer));
			categorizer.Add(CreateCopyLayerMenuItem(layer));
			categorizer.Add(CreateCutLayerMenuItem(layer));
		}
		
		private void CreateAndCategorizeMenuItemsForPane(MenuItemCategorizer categorizer, LayerGroup layerGroup) {
			categorizer.Add(CreateDeletePaneMenuItem(layerGroup));
			categorizer.Add(CreateCopyPaneMenuItem(layerGroup));
			categorizer.Add(CreateCutPaneMenuItem(layerGroup));
		}

		private void CreateAndCategorizeAllForValueScale(MenuItemCategorizer categorizer, ValueScale valueScale) {
			LayerGroup layerGroup = valueScale.LayerGroup;
			// Only the first layer of the value scale is used. The scale must own at least one
			// layer.
			Layer layer = valueScale.Layers[0] as Layer;
			LayerObject mainLayerObject = LayerObjectFinder.GetMainLayerObject(layer, false);
			// A layer with no main object still gets layer and pane actions. Only the object
			// actions are skipped.
			if (mainLayerObject != null) {
				CreateAndCategorizeMenuItemsForObject(categorizer, mainLayerObject, null);
			}
			CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
			CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup);
		}

		private void CreateAndCategorizeAllForTimeScale(MenuItemCategorizer categorizer) {
			// "for time scale" means "we're only interested with pane actions".
			// This is only used for single-pane chart and single-layer pane.
			if (myChartControl.Chart.Panes.Count == 1) {
				// Charts with several panes get no Edit actions from the time scale, because no
				// single pane is implied.
				Pane pane = (Pane)myChartControl.Chart.Panes[0];
				LayerGroup layerGroup = pane.LayerGroup;
				// Object and layer actions are offered only when the pane has exactly one layer,
				// so the target is unambiguous.
				if (layerGroup.Layers.Count == 1) {
					Layer layer = layerGroup.Layers[0] as Layer;
					LayerObject mainLayerObject = LayerObjectFinder.GetMainLayerObject(layer, false);
					if (mainLayerObject != null) {
						CreateAndCategorizeMenuItemsForObject(categorizer, mainLayerObject, null);
					}
					CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
				}
				CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup); // can delete even if layer count is not 1
			}
		}

		private void CreateAndCategorizeAllForTimeScaleObject(MenuItemCategorizer categorizer, TimeScaleObject timeScaleObject) {
			CreateAndCategorizeMenuItemsForTimeScaleObject(categorizer, timeScaleObject);
		}

		private void CreateAndCategorizeAllForObject(MenuItemCategorizer categorizer, LayerObject layerObject, VisualObject visualObject) {
			Layer layer = layerObject.Layer;
			LayerGroup layerGroup = layer.LayerGroup;
			
			CreateAndCategorizeMenuItemsForObject(categorizer, layerObject, visualObject);
			CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
			CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup);
		}
		
		private void CreateAndCategorizeAllForLayerGroup(MenuItemCategorizer categorizer, LayerGroup layerGroup) {
			// Object and layer actions are offered only for a single-layer group. Pane actions are
			// always offered.
			if (layerGroup.Layers.Count == 1) {
				Layer layer = layerGroup.Layers[0] as Layer;
				LayerObject mainLayerObject = LayerObjectFinder.GetMainLayerObject(layer, false);
				if (mainLayerObject != null) {
					CreateAndCategorizeMenuItemsForObject(categorizer, mainLayerObject, null);
				}
				CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
			}
			CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup);
		}

		// Merge multiple menu items having the same suffix but different prefixes.
		// Each menu item should have exactly one menu item as its sub menu item.
		// Insert a separator between merged menu items, if insertSeparator is true.
		private MenuItem MergeViewMenuItems( MenuItem[] viewMenuItems, bool insertSeparator) {
			// At least one menu item is required, since its text names the merged item.
			Param.Check(viewMenuItems.Length > 0);
			// Create a greyed-out view menu item
			MenuItem menuItem = new MenuItem(viewMenuItems[0].Text);
			menuItem.Enabled = false;

			for (int i = 0; i < viewMenuItems.Length; i++) {
				MenuItem viewMenuItem = viewMenuItems[i];
				// All inputs must carry the same text, for example "View". Mixing differently
				// named menus fails this check.
				Param.Check(viewMenuItem.Text == menuItem.Text);
				// Disabled inputs contribute nothing. If none is enabled, the result stays a
				// greyed-out item with no children.
				if (viewMenuItem.Enabled) {
					// menuItem.Enabled is true only once an earlier input was merged. So a
					// separator goes between merged groups and never before the first.
					if (menuItem.Enabled) {
						// Add a separator before second or later valid menu item
						if (insertSeparator) {
							menuItem.MenuItems.Add(new MenuItem("-"));
						}
					}
					// First sub menu item represents a product (e.g. "SOYBEAN ON 30-MAR-2009")
					foreach (MenuItem productMenuItem in viewMenuItem.MenuItems)
					{
						// Second sub menu item represents a chart source expression (e.g. "Show Data Table for CMX.C.SR3H07")
						// Need to deep-copy, otherwise menu items will not work
						// properly. (If careless, it will produce an infinite loop
						//  with Command.CreateShowDataBoxTableTemplateRecordsCommand)
						menuItem.MenuItems.Add(productMenuItem.CloneMenu());
					}
					// Enabled is set after the copy so the separator test above holds for the next
					// input.
					menuItem.Enabled = true; // Make the menu item enabled
				}
			}
			return menuItem;
		} // MergeViewMenuItems()

		public void OnContextMenuOpenedByValueScale(ContextMenuOpenedEventArgs eventArgs) {
			ValueScale valueScale = eventArgs.EventSource as ValueScale;
			// The first layer of the clicked scale supplies the main object. The same object
			// drives Properties, View and plot style.
			Layer layer = valueScale.Layers[0] as Layer;	
			LayerObject mainLayerObject = LayerObjectFinder.GetMainLayerObject(layer, false);

			// Properties
			eventArgs.Add(CreatePropertiesMenuItem(mainLayerObject));

			eventArgs.Add(CreateBringToFrontMenuItem());

			eventArgs.Add(new MenuItem("-"));

			// Edit.Delete, Edit.Copy, Edit.Cut
			MenuItemCategorizer editMenuItemCategorizer = CreateContextMenuCategorizer();
			CreateAndCategorizeAllForValueScale(editMenuItemCategorizer, valueScale);
			eventArgs.Add(CreateEditMenuItem(editMenuItemCategorizer));

			// View >Symbol Name, View >Study/Serial Name, View >Field Name
			eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(mainLayerObject), CreateViewOtherMenuItem(layer, this.myChartControl.Chart) }, true));

			eventArgs.Add(new MenuItem("-"));

			// Lines Only, Bars Only, Candles Only, Lines and Markers, Bars and Markers, Candles and Markers, Points and Vector
			eventArgs.Add(CreateChangePlotStyleMenuItem(mainLayerObject as PlotOwner));

			eventArgs.Add(new MenuItem("-"));

			// Plot Forwards, Plot Forwards Spread, Edit Plot Forwards or Spread
			eventArgs.Add(CreateAddForwardCurveMenuItem());
			eventArgs.Add(CreateAddForwardCurveSpreadMenuItem());
			eventArgs.Add(CreateModifyForwardCurveOrSpreadMenuItem());

			eventArgs.Add(new MenuItem("-"));

			// Add >Study >MA, Add >Study >Volume, etc. 
			//    >Seasonals>Add Seasonal..,  >Seasonals>Add Seasonal Spread..
			eventArgs.Add(CreateAddStudyMenuItem());
			eventArgs.Add(CreateAddSeasonalMenuItem());
			eventArgs.Add(CreateAddSeasonalSpreadMenuItem());

			// View, Draw Lines, Magnify, Magnify (X), Magnify (Y)
			eventArgs.Add(CreateChangeToolMenuItem());

			eventArgs.Add(new MenuItem("-"));

			// Tracking Options
			eventArgs.Add(CreateTrackingOptionsMenuItem());

			// Autoscale, Lock Scale, Edit Scale, Logarithmic Scale
			eventArgs.Add(CreateToggleAutoscaleMenuItem(valueScale));
			eventArgs.Add(CreateLockScaleMenuItem(valueScale));
			eventArgs.Add(CreateEditScaleMenuItem(valueScale));
			eventArgs.Add(CreateToggleLogScaleMenuItem(valueScale));

			eventArgs.Add(new MenuItem("-"));

			eventArgs.Add(CreateShowTabsMenuItem());

			eventArgs.Add(CreateShowChartHeadersMenuItem());
			
			eventArgs.Add(CreateAbbreviateHeadersMenuItem());

			eventArgs.Add(CreateShowSymbolDescriptionsMenuItem());

			eventArgs.Add(CreateShowUserEnteredObjectOrnamentsMenuItem());

			eventArgs.Add(CreateShowNonUserEnteredObjectOrnamentsMenuItem());

			// Window-specific items are added as their own separated group before Display
			// Settings.
			eventArgs.AddSeparated(GetWindowSpecificMenuItems());

			eventArgs.Add(CreateDisplaySettingsMenuItem());
		} // OnContextMenuOpenedByValueScale()

		public void OnContextMenuOpenedByTimeScale(ContextMenuOpenedEventArgs eventArgs) {
			// The main object is looked up over the whole chart, because a time-scale click names
			// no pane or layer.
			LayerObject mainLayerObject = LayerObjectFinder.GetMainLayerObject(myChartControl.Chart, false);

			// A value scale is chosen only for a chart with one pane holding one layer. Otherwise
			// the scale items below receive null.
			ValueScale valueScale = myChartControl.Chart.Panes.Count == 1
				&& ((Pane)myChartControl.Chart.Panes[0]).LayerGroup.Layers.Count == 1
				? ((Layer)((Pane)myChartControl.Chart.Panes[0]).LayerGroup.Layers[0]).ValueScale : null;

			// Properties
			eventArgs.Add(CreatePropertiesMenuItem(mainLayerObject));

			eventArgs.Add(new MenuItem("-"));

			// Edit.Delete, Edit.Copy, Edit.Cut
			MenuItemCategorizer editMenuItemCategorizer = CreateContextMenuCategorizer();
			CreateAndCategorizeAllForTimeScale(editMenuItemCategorizer);
			eventArgs.Add(CreateEditMenuItem(editMenuItemCategorizer));

			// View >Symbol Name, View >Study/Serial Name, View >Field Name
			eventArgs.Add(MergeViewMenuItems(new MenuItem[] { CreateViewOtherMenuItem(mainLayerObject), CreateViewOtherMenuItem(this.myChartControl.Chart) }, true));

			eventArgs.Add(new MenuItem("-"));

			// Lines Only, Bars Only, Candles Only, Lines and Markers, Bars and Markers, Candles and Markers, Points and Vector
			eventArgs.Add(CreateChangePlotStyleMenuItem(mainLayerObject as PlotOwner));

			eventArgs.Add(new MenuItem("-"));

			// Plot Forwards, Plot Forwards Spread, Edit Plot Forwards or Spread
			eventArgs.Add(CreateAddForwardCurveMenuItem());
			eventArgs.Add(CreateAddForwardCurveSpreadMenuItem());
			eventArgs.Add(CreateModifyForwardCurveOrSpreadMenuItem());

			eventArgs.Add(new MenuItem("-"));

			// Add >Study >MA, Add >Study >Volume, etc. 
			//    >Seasonals>Add Seasonal..,  >Seasonals>Add Seasonal Spread..
			eventArgs.Add(CreateAddStudyMenuItem());
			eventArgs.Add(CreateAddSeasonalMenuItem());
			eventArgs.Add(CreateAddSeasonalSpreadMenuItem());

			// View, Draw Lines, Magnify, Magnify (X), Magnify (Y)
			eventArgs.Add(CreateChangeToolMenuItem());

			eventArgs.Add(new MenuItem("-"));

			// Tracking Options
			eventArgs.Add(CreateTrackingOptionsMenuItem());

			// Autoscale, Lock Scale, Edit Scale, Logarithmic Scale
			eventArgs.Add(CreateToggleAutoscaleMenuItem(valueScale));
			eventArgs.Add(CreateLockScaleMenuItem(valueScale));
			eventArgs.Add(CreateEditScaleMenuItem(valueScale));
			eventArgs.Add(CreateToggleLogScaleMenuItem(valueScale));

			eventArgs.Add(new MenuItem("-"));

			eventArgs.Add(CreateShowTabsMenuItem());
			
			eventArgs.Add(CreateShowChartHeadersMenuItem());
			
			eventArgs.Add(CreateAbbreviateHeadersMenuItem());

			eventArgs.Add(CreateShowSymbolDescriptionsMenuItem());

			// This menu omits the bring-to-front and ornament items that the value-scale menu has.
			eventArgs.AddSeparated(GetWindowSpecificMenuItems());

			eventArgs.Add(CreateDisplaySettingsMenuItem());
		} // OnContextMenuOpenedByTimeScale()
	} // class ForwardCurvesWindow
} // Avalanche.Application.Charts
