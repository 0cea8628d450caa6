/*
 * Builds the right-click context menus a chart window shows when a value scale or the time scale
 * is clicked. Each public handler appends items to the event args in a fixed order, and that order
 * is the order the user sees. An Edit submenu is filled through a categorizer: the
 * CreateAndCategorizeAll* helpers walk from the clicked thing out to its object, layer and pane,
 * adding delete, copy, cut and paste items. A View submenu is built by merging per-object and
 * chart-level View menus into one item. The remaining items cover plot style, aggregation,
 * analytics, scaling, display toggles and templates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.DataExchange;
using DalleZo.Utility.CrashReporting;

using UtilityLibrary.Menus;

namespace Avalanche.Application.Charts
{
    /// <summary>
    /// A chart window that is intended to be used by the DalleZo.Avalanche.Application.
    /// </summary>
    public partial class ChartWindow : AvalancheFormBase
    {
		#region Context menu

        /// <summary>
        /// Builds a "View" submenu for one layer object, choosing which PopUpMenuManager list to
        /// ask for by the object's runtime type. The aggregation handed over is the window's own
        /// when it is intraday, otherwise Intraday10min; for example, a daily chart asks for
        /// ten-minute intraday views. A null or unrecognised object gives an empty, disabled item.
        /// </summary>
        private MenuItem CreateViewOtherMenuItem(LayerObject layerObject)
        {
            MenuItem viewMenu;

            // GetMainLayerObject can return null, as the other callers in this class check, so
            // null must give a valid item rather than throw.
            if (layerObject == null)
            {
                viewMenu = new MenuItem("View");
                viewMenu.Enabled = false;
            }
            else if (layerObject is Symbol)
            {
                // Symbols use the plain single-item list, with no default-field or
                // aggregation-specific distinction.
                viewMenu = new MenuItem("View",
                    PopUpMenuManager.Instance.GetMenuItemsForSingle(ChartsTemplate.Instance, layerObject.GetLongName(),
                    Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
            }
            else if (layerObject is Study)
            {
                Study study = (Study)layerObject;
                // Studies are always given the chart-source lists; only whether they have a
                // default field decides which of the two is used.
                bool hasDefaultField = study.IsWithDefaultField();

                if (hasDefaultField)
                {
                    viewMenu = new MenuItem("View",
                        PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                        Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                }
                else
                {
                    viewMenu = new MenuItem("View",
                        PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                        Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                }
            }
            else if (layerObject is ChartDataSourceLayerObject)
            {
                // Both flags are read before DecrementRefCount releases the source, so cds is not
                // touched after the release; new checks on the source belong before that call.
                ChartDataSource cds = ((ChartDataSourceLayerObject)layerObject).GetChartDataSource();

                bool aggregationSpecific = cds.IsAggregationSpecific();
                bool hasDefaultField = cds.IsWithDefaultField();
                cds.DecrementRefCount();
                // Aggregation-specific sources choose between the with- and without-default-field
                // lists as studies do; all others get the record-source list.
                if (aggregationSpecific)
                {
                    if (hasDefaultField)
                    {
                        viewMenu = new MenuItem("View",
                            PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                            Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                    }
                    else
                    {
                        viewMenu = new MenuItem("View",
                            PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                            Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                    }
                }
                else
                {
                    viewMenu = new MenuItem("View",
                        PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(ChartsTemplate.Instance, layerObject.GetLongName(),
                        Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                }
            }
            else if (layerObject is SeasonalLayerObject)
            {
                // Same decision as for ChartDataSourceLayerObject, applied to the seasonal
                // object's source, including the release right after reading the flags.
                ChartDataSource cds = ((SeasonalLayerObject)layerObject).GetChartDataSource();

                bool aggregationSpecific = cds.IsAggregationSpecific();
                bool hasDefaultField = cds.IsWithDefaultField();
                cds.DecrementRefCount();
                if (aggregationSpecific)
                {
                    if (hasDefaultField)
                    {
                        viewMenu = new MenuItem("View",
                            PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                            Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                    }
                    else
                    {
                        viewMenu = new MenuItem("View",
                            PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                            Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                    }
                }
                else
                {
                    viewMenu = new MenuItem("View",
                        PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(ChartsTemplate.Instance, layerObject.GetLongName(),
                        Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                }
            }
            else if (layerObject is ForwardCurveLayerObject)
            {
                // Same decision again for forward curves, with the source released once both flags
                // are read.
                ChartDataSource cds = ((ForwardCurveLayerObject)layerObject).GetChartDataSource();

                bool aggregationSpecific = cds.IsAggregationSpecific();
                bool hasDefaultField = cds.IsWithDefaultField();
                cds.DecrementRefCount();
                if (aggregationSpecific)
                {
                    if (hasDefaultField)
                    {
                        viewMenu = new MenuItem("View",
                            PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                            Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                    }
                    else
                    {
                        viewMenu = new MenuItem("View",
                            PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ChartsTemplate.Instance, layerObject.GetLongName(),
                            Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                    }
                }
                else
                {
                    viewMenu = new MenuItem("View",
                        PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(ChartsTemplate.Instance, layerObject.GetLongName(),
                        Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
                }
            }
            else
            {
                // An empty disabled View menu
                viewMenu = new MenuItem("View");
                viewMenu.Enabled = false;
            }

            // Also disables a submenu that the manager filled with no items, so MergeViewMenuItems
            // treats it like the null case and skips it.
            if (viewMenu.MenuItems.Count == 0)
            {
                viewMenu.Enabled = false;
            }
            return viewMenu;
        }

        /// <summary>
        /// Places the categorized items first, then a separator and Copy Image, so Copy Image is
        /// always present even when the categorizer yields nothing.
        /// </summary>
        private MenuItem CreateEditMenuItem(MenuItemCategorizer categorizer)
        {
            MenuItem editMenu = new MenuItem("Edit", categorizer.GetCategorized());

            editMenu.MenuItems.Add(new MenuItem("-"));
            
            editMenu.MenuItems.Add(new MenuItemWithErrorHandling("Copy Image", OnCopyImage));

            return editMenu;
        }

        private void OnCopyImage(object sender, EventArgs args)
        {
            // Captures the window's client area as it is currently drawn and stores it in DIB
            // format.
            Bitmap bitmap = FormBitmap.GetClientArea(this);

            DataObject dataObject = new DataObject();
            dataObject.SetData(DataFormats.Dib, bitmap);

            // A ClipboardException is reported through the data exchange error dialog instead of
            // propagating out of the menu handler.
            try
            {
                ClipboardWrapper.SetDataObject(dataObject, true);
            }
            catch (ClipboardException)
            {
                DataExchangeExceptionDialog.Execute(this);
            }
        }

        /// <summary>
        /// Creates a cascading categorizer keyed on ChartContextMenuCategorization.Action. It
        /// registers predefined Delete, Copy, Cut and Paste entries, so items added later under
        /// those categories are grouped beneath these four headings.
        /// </summary>
        private MenuItemCategorizer CreateContextMenuCategorizer()
        {
            CascadingMenuItemCategorizer result = new CascadingMenuItemCategorizer(ChartContextMenuCategorization.Action);

            result.UsePredefinedMenuItemForCategory("Delete", new CategorizedMenuItem("Delete", false));
            result.UsePredefinedMenuItemForCategory("Copy", new CategorizedMenuItem("Copy", false));
            result.UsePredefinedMenuItemForCategory("Cut", new CategorizedMenuItem("Cut", false));
            result.UsePredefinedMenuItemForCategory("Paste", new CategorizedMenuItem("Paste", false));

            return result;
        }

        private void CreateAndCategorizeMenuItemsForTimeScaleObject(MenuItemCategorizer categorizer, TimeScaleObject timeScaleObject)
        {
            // Time scale objects get delete, copy and cut items but no paste item. The object,
            // layer and pane helpers each add four items.
            categorizer.Add(CreateDeleteTimeScaleObjectMenuItem(timeScaleObject));
            categorizer.Add(CreateCopyTimeScaleObjectMenuItem(timeScaleObject));
			categorizer.Add(CreateCutTimeScaleObjectMenuItem(timeScaleObject));
        }

        private void CreateAndCategorizeMenuItemsForObject(MenuItemCategorizer categorizer, LayerObject layerObject, VisualObject visualObject)
        {
            // visualObject may be null; callers pass null when the object was reached through a
            // scale or pane instead of being clicked directly.
            categorizer.Add(CreateDeleteObjectMenuItem(layerObject));
            categorizer.Add(CreateCopyObjectMenuItem(layerObject, visualObject));
            categorizer.Add(CreateCutObjectMenuItem(layerObject, visualObject));
            categorizer.Add(CreatePasteOverMenuItem(layerObject));
        }

        private void CreateAndCategorizeMenuItemsForLayer(MenuItemCategorizer categorizer, Layer layer)
        {
            // Adds the delete, copy, cut and paste-into items for one layer.
            categorizer.Add(CreateDeleteLayerMenuItem(layer));
            categorizer.Add(CreateCopyLayerMenuItem(layer));
			categorizer.Add(CreateCutLayerMenuItem(layer));
            categorizer.Add(CreatePasteToLayerMenuItem(layer));
        }

        private void CreateAndCategorizeMenuItemsForPane(MenuItemCategorizer categorizer, LayerGroup layerGroup)
        {
            // Adds the delete, copy, cut and paste-as-overlay items for the pane's layer group.
            categorizer.Add(CreateDeletePaneMenuItem(layerGroup));
            categorizer.Add(CreateCopyPaneMenuItem(layerGroup));
			categorizer.Add(CreateCutPaneMenuItem(layerGroup));
            categorizer.Add(CreatePasteAsOverlayMenuItem(layerGroup));
        }

        /// <summary>
        /// Creates all menu items for a value scale.
        /// </summary>
        private void CreateAndCategorizeAllForValueScale(MenuItemCategorizer categorizer, ValueScale valueScale)
        {
            // Only the scale's first layer is used, and its main object's items are added only
            // when one is found. The order is object, layer, pane, then the two chart-wide paste
            // items.
            LayerGroup layerGroup = valueScale.LayerGroup;
            Layer layer = valueScale.Layers[0] as Layer;
            LayerObject layerObject = LayerObjectFinder.GetMainLayerObject(layer, false);
            if (layerObject != null)
            {
                CreateAndCategorizeMenuItemsForObject(categorizer, layerObject, null);
            }
            CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
            CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup);
            categorizer.Add(CreatePasteToNewPaneMenuItem());
            categorizer.Add(CreatePasteTimeScaleObjectMenuItem());
        }

        private void CreateAndCategorizeAllForTimeScale(MenuItemCategorizer categorizer)
        {
            // Object and layer items are offered only when the target is unambiguous. Pane items
            // need exactly one pane, and layer and object items also need that pane to hold
            // exactly one layer. With two panes, only the two paste items are added.
            if (myChartControl.Chart.Panes.Count == 1)
            {
                LayerGroup layerGroup = ((Pane)myChartControl.Chart.Panes[0]).LayerGroup;
                if (layerGroup.Layers.Count == 1)
                {
                    Layer layer = layerGroup.Layers[0] as Layer;
                    LayerObject layerObject = LayerObjectFinder.GetMainLayerObject(layer, false);
                    if (layerObject != null)
                    {
                        CreateAndCategorizeMenuItemsForObject(categorizer, layerObject, null);
                    }
                    CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
                }
                // Reached whenever the chart has a single pane, even when the pane holds several
                // layers.
                CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup);
            }

            // The paste-to-new-pane and paste-time-scale-object items are added whatever the pane
            // layout is.
            categorizer.Add(CreatePasteToNewPaneMenuItem());
            categorizer.Add(CreatePasteTimeScaleObjectMenuItem());
        }

        private void CreateAndCategorizeAllForTimeScaleObject(MenuItemCategorizer categorizer, TimeScaleObject timeScaleObject)
        {
            // Time scale objects belong to no layer, so no layer or pane items follow; only the
            // two chart-wide paste items are added.
            CreateAndCategorizeMenuItemsForTimeScaleObject(categorizer, timeScaleObject);

            categorizer.Add(CreatePasteToNewPaneMenuItem());
            categorizer.Add(CreatePasteTimeScaleObjectMenuItem());
        }

        /// <summary>
        /// Creates all menu items for a layer object.
        /// </summary>
        private void CreateAndCategorizeAllForObject(MenuItemCategorizer categorizer, LayerObject layerObject, VisualObject visualObject)
        {
            // The object must belong to a layer inside a layer group; both are dereferenced
            // without checks.
            Layer layer = layerObject.Layer;
            LayerGroup layerGroup = layer.LayerGroup;

            // Items go from the most specific level to the widest: object, layer, pane, then
            // chart.
            CreateAndCategorizeMenuItemsForObject(categorizer, layerObject, visualObject);
            CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
            CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup);
            categorizer.Add(CreatePasteToNewPaneMenuItem());
            categorizer.Add(CreatePasteTimeScaleObjectMenuItem());
        }

        private void CreateAndCategorizeAllForLayerGroup(MenuItemCategorizer categorizer, LayerGroup layerGroup)
        {
            // Mirrors the single-pane branch of the time scale case. Layer and object items appear
            // only when the pane has exactly one layer, and pane items are always added.
            if (layerGroup.Layers.Count == 1)
            {
                Layer layer = layerGroup.Layers[0] as Layer;
                LayerObject layerObject = LayerObjectFinder.GetMainLayerObject(layer, false);
                if (layerObject != null)
                {
                    CreateAndCategorizeMenuItemsForObject(categorizer, layerObject, null);
                }
                CreateAndCategorizeMenuItemsForLayer(categorizer, layer);
            }

            CreateAndCategorizeMenuItemsForPane(categorizer, layerGroup);

            categorizer.Add(CreatePasteToNewPaneMenuItem());
            categorizer.Add(CreatePasteTimeScaleObjectMenuItem());
        }

        /// <summary>
        /// Combines several same-titled View submenus into one. The result starts disabled and
        /// becomes enabled at the first enabled input. A separator is added only when a later
        /// enabled input arrives after an earlier one. For example, inputs [disabled, A with items
        /// a1 and a2, B with item b1] give a1, a2, -, b1. Disabled inputs contribute nothing.
        /// </summary>
        private MenuItem MergeViewMenuItems(MenuItem[] viewMenuItems, bool insertSeparator)
        {
            // The array must be non-empty, and every input must carry the first one's text;
            // Param.Check is applied to both conditions.
            DalleZo.Utility.Param.Check(viewMenuItems.Length > 0);

            MenuItem mergedViewAsMenuItem = new MenuItem(viewMenuItems[0].Text);
            mergedViewAsMenuItem.Enabled = false;

            for (int i = 0; i < viewMenuItems.Length; ++i)
            {
                MenuItem viewMenuItem = viewMenuItems[i];
                DalleZo.Utility.Param.Check(viewMenuItem.Text == mergedViewAsMenuItem.Text);

                if (viewMenuItem.Enabled)
                {
                    if (mergedViewAsMenuItem.Enabled && insertSeparator)
                    {
                        mergedViewAsMenuItem.MenuItems.Add(new MenuItem(@"-"));
                    }
                    foreach(MenuItem menuItem in viewMenuItem.MenuItems)
                    {
                        // Items are added as CloneMenu copies, so the input menus keep their own
                        // item collections unchanged.
                        mergedViewAsMenuItem.MenuItems.Add(menuItem.CloneMenu());
                    }
                    mergedViewAsMenuItem.Enabled = true;
                }

            }

            return mergedViewAsMenuItem;
        }

        /// <summary>
        /// This method is invoked when the a value scale is right clicked
        /// </summary>
        public void OnContextMenuOpenedByValueScale(ContextMenuOpenedEventArgs eventArgs)
        {
            // The event source must be a ValueScale with at least one layer; both are dereferenced
            // without checks. layerObject may still be null, and the helpers below accept that.
            ValueScale valueScale = eventArgs.EventSource as ValueScale;
            Layer layer = valueScale.Layers[0] as Layer;
            LayerObject layerObject = LayerObjectFinder.GetMainLayerObject(layer, false);

            // The order of the Add calls is the displayed order; the "-" items split the menu into
            // groups.
            eventArgs.Add(CreatePropertiesMenuItem(layerObject));
            eventArgs.Add(CreateBringToFrontMenuItem());
            eventArgs.Add(new MenuItem(@"-"));
            // The categorizer has to be filled before CreateEditMenuItem reads its categorized
            // items.
            MenuItemCategorizer editMenuCategorizer = CreateContextMenuCategorizer();
            CreateAndCategorizeAllForValueScale(editMenuCategorizer, valueScale);
            eventArgs.Add(CreateEditMenuItem(editMenuCategorizer));
            // Merges the main object's View menu with the one built for the layer within the
            // chart, with a separator between them when both are enabled.
            eventArgs.Add(MergeViewMenuItems(
                new MenuItem[] { CreateViewOtherMenuItem(layerObject), CreateViewOtherMenuItem(layer, myChartControl.Chart) },
                true));
            eventArgs.Add(new MenuItem("-"));

            // The as-cast gives null when there is no main object or when it is not a PlotOwner.
            eventArgs.Add(CreateChangePlotStyleMenuItem(layerObject as PlotOwner));
            eventArgs.Add(CreateGotoLastTimeMenuItem());
            eventArgs.Add(CreateAggregationsMenuItem());
            eventArgs.Add(CreateTimeTemplatesMenuItem());
			eventArgs.Add(new MenuItem(@"-"));

            eventArgs.Add(CreateAddStudyMenuItem());
			eventArgs.Add(CreateAddSeasonalMenuItem());
            eventArgs.Add(CreateAddSeasonalSpreadMenuItem());
			eventArgs.Add(CreateChangeToolMenuItem());
			eventArgs.Add(CreateRemoveAllAnalyticsMenuItem());
			eventArgs.Add(new MenuItem(@"-"));

            eventArgs.Add(CreateTrackingOptionsMenuItem());
            // Casts the event source again; this is the same object as valueScale.
            eventArgs.Add(CreateToggleAutoscaleMenuItem((ValueScale)eventArgs.EventSource));
			eventArgs.Add(CreateLockScaleMenuItem(valueScale));
            eventArgs.Add(CreateEditScaleMenuItem(valueScale));
			eventArgs.Add(CreateToggleLogScaleMenuItem(valueScale));
			eventArgs.Add(new MenuItem(@"-"));

            eventArgs.Add(CreateShowTabsMenuItem());
            eventArgs.Add(CreateShowChartHeadersMenuItem());
            eventArgs.Add(CreateAbbreviateHeadersMenuItem());
            eventArgs.Add(CreateShowSymbolDescriptionsMenuItem());
            eventArgs.Add(CreateShowUserEnteredObjectOrnamentsMenuItem());
            eventArgs.Add(CreateShowNonUserEnteredObjectOrnamentsMenuItem());

            eventArgs.Add(new MenuItem(@"-"));
            eventArgs.Add(CreateApplyTemplateMenuItem());
            eventArgs.Add(CreateSaveAsTemplateMenuItem());
            eventArgs.Add(CreateManageTemplatesMenuItem());

            // Window-specific items form their own separated group, placed just before display
            // settings.
            eventArgs.AddSeparated(GetWindowSpecificMenuItems());
            eventArgs.Add(CreateDisplaySettingsMenuItem());
        }

        /// <summary>
        /// This method is invoked when the time scale is right clicked.
        /// </summary>
        public void OnContextMenuOpenedByTimeScale(ContextMenuOpenedEventArgs eventArgs)
        {
            // The main object for the whole chart, which may be null; it drives the Properties,
            // View and plot-style items.
            LayerObject layerObject = LayerObjectFinder.GetMainLayerObject(myChartControl.Chart, false);
            // A value scale is used only when the chart has one pane holding one layer. Otherwise
            // null is passed to the four scale items; a chart with two panes, for example, gives
            // null.
            ValueScale valueScale =
                myChartControl.Chart.Panes.Count == 1
                && ((Pane)myChartControl.Chart.Panes[0]).LayerGroup.Layers.Count == 1
                ? ((Layer)((Pane)myChartControl.Chart.Panes[0]).LayerGroup.Layers[0]).ValueScale
                : null;

            eventArgs.Add(CreatePropertiesMenuItem(layerObject));
            eventArgs.Add(new MenuItem(@"-"));
            MenuItemCategorizer editMenuCategorizer = CreateContextMenuCategorizer();
            CreateAndCategorizeAllForTimeScale(editMenuCategorizer);
            eventArgs.Add(CreateEditMenuItem(editMenuCategorizer));
            // Merges the main object's View menu with the chart-level one, in the same way as the
            // value scale menu does.
            eventArgs.Add(MergeViewMenuItems(
                new MenuItem[] { CreateViewOtherMenuItem(layerObject), CreateViewOtherMenuItem(myChartControl.Chart) },
                true));
            eventArgs.Add(new MenuItem(@"-"));

            eventArgs.Add(CreateChangePlotStyleMenuItem(layerObject as PlotOwner));
            eventArgs.Add(CreateGotoLastTimeMenuItem());
            eventArgs.Add(CreateAggregationsMenuItem());
            eventArgs.Add(CreateTimeTemplatesMenuItem());
			eventArgs.Add(new MenuItem(@"-"));

			eventArgs.Add(CreateAddStudyMenuItem());
			eventArgs.Add(CreateAddSeasonalMenuItem());
            eventArgs.Add(CreateAddSeasonalSpreadMenuItem());
			eventArgs.Add(CreateChangeToolMenuItem());
			eventArgs.Add(CreateRemoveAllAnalyticsMenuItem());
			eventArgs.Add(new MenuItem(@"-"));

            eventArgs.Add(CreateTrackingOptionsMenuItem());
			eventArgs.Add(CreateToggleAutoscaleMenuItem(valueScale));
			eventArgs.Add(CreateLockScaleMenuItem(valueScale));
			eventArgs.Add(CreateEditScaleMenuItem(valueScale));
			eventArgs.Add(CreateToggleLogScaleMenuItem(valueScale));
			eventArgs.Add(new MenuItem(@"-"));

            // Unlike the value scale menu, the two object-ornament toggles are not offered here.
            eventArgs.Add(CreateShowTabsMenuItem());
            eventArgs.Add(CreateShowChartHeadersMenuItem());
            eventArgs.Add(CreateAbbreviateHeadersMenuItem());
            eventArgs.Add(CreateShowSymbolDescriptionsMenuItem());
						
            eventArgs.Add(new MenuItem(@"-"));
            eventArgs.Add(CreateApplyTemplateMenuItem());
            eventArgs.Add(CreateSaveAsTemplateMenuItem());
            eventArgs.Add(CreateManageTemplatesMenuItem());

            eventArgs.AddSeparated(GetWindowSpecificMenuItems());
            eventArgs.Add(CreateDisplaySettingsMenuItem());
        }

        #endregion
    }
}
