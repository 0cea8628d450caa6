/*
 * Builds the chart window's context-menu entries for editing (paste, cut, copy and delete of
 * objects, layers and panes) and for view settings (tabs, headers, value ornaments, drawing tools,
 * analytics removal and per-source View submenus). Edit entries are CategorizedMenuItems tagged
 * with Action, What and sometimes Where categories. Their click handlers are bound to small
 * action-handler objects, which capture the target when the menu is built. A builder whose action
 * does not apply returns null, so callers have to skip null results. Each settings toggle copies
 * the current chart state into a fresh ChartsProperties, changes one value and runs
 * ApplyPropertiesToWindow through the UndoBuffer. The View builders walk from layer to pane to
 * chart, deferring upward or merging with the wider level's items.
 */
#region using

using System;

using Crownwood.Magic.Controls;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;
using UtilityLibrary.Menus;
using System.Windows.Forms;

#endregion

namespace Avalanche.Application.Charts
{
  public partial class ChartWindow : AvalancheFormBase, 
                                    EditMenuUpdater, AddedToWorkspaceListener, ControlFix,
                                    DomObjectContainer, DomObject, ContextMenuOpener,
                                    Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer,
                                    ISymbolLinkReceiver, ISymbolLinkClient
  {
    #region Methods

    #region Creating context menu items
    /// <summary>
    /// Checks the clipboard in a fixed priority order: a layer object, then a layer, then a layer
    /// group, then symbol names. It builds an item only for the first kind found. It returns null
    /// when none is present, or when the symbol list is empty.
    /// </summary>
    private MenuItem CreatePasteToNewPaneMenuItem()
    {
      if (ClipboardSupport.IsLayerObjectInClipboard())
      {
        // The clipboard name is read twice, once for the visible label and once for the category
        // text. Both therefore describe the same pasted object.
        CategorizedMenuItem item = new CategorizedMenuItem("Paste " + ClipboardSupport.NameInClipboard()
          + " to New Pane", new EventHandler(this.OnPasteLayerObjectToNewPane));
        item.Categorize(ChartContextMenuCategorization.Action, "Paste",
          ClipboardSupport.NameInClipboard() + " to New Pane");
        item.Categorize(ChartContextMenuCategorization.What, "Object");
        item.Categorize(ChartContextMenuCategorization.Where, "Pane");
        return item;
      }
      else if (ClipboardSupport.IsLayerInClipboard())
      {
        CategorizedMenuItem item = new CategorizedMenuItem("Paste Layer to New Pane",
          new EventHandler(this.OnPasteLayerToNewPane));
        item.Categorize(ChartContextMenuCategorization.Action, "Paste", "Layer to New Pane");
        item.Categorize(ChartContextMenuCategorization.What, "Layer");
        item.Categorize(ChartContextMenuCategorization.Where, "Pane");
        return item;
      }
      else if (ClipboardSupport.IsLayerGroupInClipboard())
      {
        // A layer group is pasted as a whole new pane, so it goes to OnPastePane rather than to a
        // to-new-pane layer handler.
        CategorizedMenuItem item = new CategorizedMenuItem("Paste Pane as New",
          new EventHandler(this.OnPastePane));
        item.Categorize(ChartContextMenuCategorization.Action, "Paste", "Pane as New");
        item.Categorize(ChartContextMenuCategorization.What, "Pane");
        item.Categorize(ChartContextMenuCategorization.Where, "Pane");
        return item;
      }
      else if (ClipboardSupport.AreSymbolNamesInClipboard())
      {
        DESymbols symbols = ClipboardSupport.SymbolNamesInClipboard();
        // Several symbols share the layer-object paste handler and are labelled by count. For
        // example, 3 symbols gives "Paste 3 symbols to New Panes", with the plural "Panes".
        if (symbols.Count > 1)
        {
          string count = symbols.Count.ToString() + " symbols";
          CategorizedMenuItem item = new CategorizedMenuItem("Paste " + count
            + " to New Panes", new EventHandler(this.OnPasteLayerObjectToNewPane));
          item.Categorize(ChartContextMenuCategorization.Action, "Paste", count + " to New Panes");
          item.Categorize(ChartContextMenuCategorization.What, "Object");
          item.Categorize(ChartContextMenuCategorization.Where, "Pane");
          return item;
        }
        else if (symbols.Count == 1)
        {
          // A single symbol is labelled by its chart expression instead of a count. It still uses
          // the same handler as the multi-symbol case.
          string expression = symbols[0].ChartExpression;
          CategorizedMenuItem item = new CategorizedMenuItem("Paste " + expression + " to New Pane",
           new EventHandler(this.OnPasteLayerObjectToNewPane));
          item.Categorize(ChartContextMenuCategorization.Action, "Paste", expression + " to New Pane");
          item.Categorize(ChartContextMenuCategorization.What, "Object");
          item.Categorize(ChartContextMenuCategorization.Where, "Pane");
          return item;
        }
      }
      // Reached when the clipboard holds nothing pasteable, or when it holds symbol names but the
      // list has zero entries.
      return null;
    }

    /// <summary>
    /// Time-scale objects are labelled with GetName, while layer objects use GetLongName. The
    /// handler object is created now and keeps this window and the given object, so a click acts on
    /// the object passed in at build time.
    /// </summary>
    private MenuItem CreateDeleteTimeScaleObjectMenuItem(TimeScaleObject timeScaleObject)
    {
      string objectName = timeScaleObject.GetName();
      CategorizedMenuItem item = new CategorizedMenuItem("Delete " + objectName, 
        new EventHandler(new DeleteTimeScaleObjectActionHandler(this, timeScaleObject).OnDeleteTimeScaleObject));
      item.Categorize(ChartContextMenuCategorization.Action, "Delete", objectName);
      item.Categorize(ChartContextMenuCategorization.What, "Object");
      return item;
    }

    private MenuItem CreateDeleteObjectMenuItem(LayerObject layerObject)
    {
      string objectName = layerObject.GetLongName();
      CategorizedMenuItem item = new CategorizedMenuItem("Delete " + objectName,
        new EventHandler(new DeleteLayerObjectActionHandler(this, layerObject).OnDeleteLayerObject));
      item.Categorize(ChartContextMenuCategorization.Action, "Delete", objectName);
      item.Categorize(ChartContextMenuCategorization.What, "Object");
      return item;
    }

    private MenuItem CreateCopyTimeScaleObjectMenuItem(TimeScaleObject timeScaleObject)
    {
      string objectName = timeScaleObject.GetName();
      CategorizedMenuItem item = new CategorizedMenuItem("Copy " + objectName,
        new EventHandler(
          new CopyTimeScaleObjectActionHandler(this, timeScaleObject).OnCopyTimeScaleObject));
      item.Categorize(ChartContextMenuCategorization.Action, "Copy", objectName);
      item.Categorize(ChartContextMenuCategorization.What, "Object");
      return item;
    }

    /// <summary>
    /// Copy and cut for layer objects also hand the VisualObject to their handlers. The time-scale
    /// variants pass only the object.
    /// </summary>
    private MenuItem CreateCopyObjectMenuItem(LayerObject layerObject, VisualObject visualObject)
    {
      string objectName = layerObject.GetLongName();
      CategorizedMenuItem item = new CategorizedMenuItem("Copy " + objectName,
        new EventHandler(
          new CopyLayerObjectActionHandler(this, layerObject, visualObject).OnCopyLayerObject));
      item.Categorize(ChartContextMenuCategorization.Action, "Copy", objectName);
      item.Categorize(ChartContextMenuCategorization.What, "Object");
      return item;
    }

    private MenuItem CreateCutTimeScaleObjectMenuItem(TimeScaleObject timeScaleObject)
    {
      string objectName = timeScaleObject.GetName();
      CategorizedMenuItem item = new CategorizedMenuItem("Cut " + objectName,
        new EventHandler(
          new CutTimeScaleObjectActionHandler(this, timeScaleObject).OnCutTimeScaleObject));
      item.Categorize(ChartContextMenuCategorization.Action, "Cut", objectName);
      item.Categorize(ChartContextMenuCategorization.What, "Object");
      return item;
    }

    private MenuItem CreateCutObjectMenuItem(LayerObject layerObject, VisualObject visualObject)
    {
      string objectName = layerObject.GetLongName();
      CategorizedMenuItem item = new CategorizedMenuItem("Cut " + objectName,
        new EventHandler(
          new CutLayerObjectActionHandler(this, layerObject, visualObject).OnCutLayerObject));
      item.Categorize(ChartContextMenuCategorization.Action, "Cut", objectName);
      item.Categorize(ChartContextMenuCategorization.What, "Object");
      return item;
    }

    /// <summary>
    /// Delete is offered only when three things hold: the layer sits in a pane, that pane has at
    /// least one other layer, and the layer holds objects. Otherwise the method returns null. The
    /// handler is built from the layer's ValueScale, not from the layer itself.
    /// </summary>
    private MenuItem CreateDeleteLayerMenuItem(Layer layer)
    {
      if (layer.LayerGroup != null && layer.LayerGroup.Layers.Count > 1 && layer.LayerObjects.Count > 0)
      {
        CategorizedMenuItem item = new CategorizedMenuItem("Delete Layer",
          new EventHandler(
            new DeleteLayerActionHandler(this, layer.ValueScale).OnDeleteLayer));
        item.Categorize(ChartContextMenuCategorization.Action, "Delete", "Layer");
        item.Categorize(ChartContextMenuCategorization.What, "Layer");
        return item;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Copy is always offered, whatever the pane or chart layout. The layer is converted to a
    /// DESymbol when the menu is built, not when it is clicked.
    /// </summary>
    private MenuItem CreateCopyLayerMenuItem(Layer layer)
    {
      CategorizedMenuItem item = new CategorizedMenuItem("Copy Layer",
        new EventHandler(
          new CopyLayerActionHandler(layer, ConvertLayerToDESymbol(layer)).OnCopyLayer));
      item.Categorize(ChartContextMenuCategorization.Action, "Copy", "Layer");
      item.Categorize(ChartContextMenuCategorization.What, "Layer");
      return item;
    }

    private MenuItem CreateCutLayerMenuItem(Layer layer)
    {
      // The layer needs a pane, and either another layer in that pane or another pane in the
      // chart. For example, a one-layer pane in a two-pane chart qualifies, but the only layer of
      // a single-pane chart does not.
      if (layer.LayerGroup != null && (layer.LayerGroup.Layers.Count > 1 || myChartControl.Chart.PaneCount > 1))
      {
        // Even when the layout allows a cut, a layer with no objects gets no Cut item, and the
        // method falls through to null.
        if (layer.LayerObjects.Count > 0)
        {
          CategorizedMenuItem item = new CategorizedMenuItem("Cut Layer",
            new EventHandler(
              new CutLayerActionHandler(this, layer, ConvertLayerToDESymbol(layer)).OnCutLayer));
          item.Categorize(ChartContextMenuCategorization.Action, "Cut", "Layer");
          item.Categorize(ChartContextMenuCategorization.What, "Layer");
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Requires more than one pane, so the chart's last remaining pane cannot be deleted from this
    /// menu. Returns null otherwise.
    /// </summary>
    private MenuItem CreateDeletePaneMenuItem(LayerGroup layerGroup)
    {
      if (myChartControl.Chart.PaneCount > 1)
      {
        CategorizedMenuItem item = new CategorizedMenuItem("Delete Pane",
          new EventHandler(
            new DeletePaneActionHandler(this, layerGroup).OnDeletePane));
        item.Categorize(ChartContextMenuCategorization.Action, "Delete", "Pane");
        item.Categorize(ChartContextMenuCategorization.What, "Pane");
        return item;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Copying a pane is always offered. The handler gets the chart, the layer group and the
    /// group's DESymbol conversion.
    /// </summary>
    private MenuItem CreateCopyPaneMenuItem(LayerGroup layerGroup)
    {
      CategorizedMenuItem item = new CategorizedMenuItem("Copy Pane",
        new EventHandler(
          new CopyLayerGroupActionHandler(myChartControl.Chart, layerGroup,
            ConvertLayerGroupToDESymbol(layerGroup)).OnCopyLayerGroup));
      item.Categorize(ChartContextMenuCategorization.Action, "Copy", "Pane");
      item.Categorize(ChartContextMenuCategorization.What, "Pane");
      return item;
    }

    /// <summary>
    /// Uses the same more-than-one-pane rule as delete, because cutting also removes the pane from
    /// the chart.
    /// </summary>
    private MenuItem CreateCutPaneMenuItem(LayerGroup layerGroup)
    {
      if (myChartControl.Chart.PaneCount > 1)
      {
        CategorizedMenuItem item = new CategorizedMenuItem("Cut Pane",
          new EventHandler(
            new CutLayerGroupActionHandler(myChartControl.Chart, layerGroup,
              ConvertLayerGroupToDESymbol(layerGroup)).OnCutLayerGroup));
        item.Categorize(ChartContextMenuCategorization.Action, "Cut", "Pane");
        item.Categorize(ChartContextMenuCategorization.What, "Pane");
        return item;
      }
      else
      {
        return null;
      }
    }

    private MenuItem CreateTrackingOptionsMenuItem()
    {
      // The submenu's children come entirely from FillTrackingMenu.
      MenuItem trackingMenuItem = new MenuItem("Cross Tracking");
      FillTrackingMenu(trackingMenuItem.MenuItems);
      return trackingMenuItem;
    }

    /// <summary>
    /// Returns a menu item kept in a field instead of a new one. Its check mark is refreshed from
    /// HideTabsAlways on every build, so it matches the current state.
    /// </summary>
    private MenuItem CreateShowTabsMenuItem()
    {
      myShowChartTabsContextMenuItem.Checked = !myTabs.HideTabsAlways;
      return myShowChartTabsContextMenuItem;
    }

    /// <summary>
    /// Rebuilds a complete ChartsProperties from the live chart, so applying it changes only the
    /// tab setting. Running it through the UndoBuffer makes the toggle undoable.
    /// </summary>
    private void OnShowTabs(object sender, EventArgs args)
    {
      ChartsProperties props = new ChartsProperties();
      props.GetFromChartColors(myChartControl.ChartColors);
      props.ShowingTabs = !ShowingTabs;
      props.ShowSymbolDescriptions = myChartControl.Chart.ShowSymbolDescriptions;
      props.SimpleStudyHeaders = myChartControl.Chart.AbbreviateHeaderText;
      UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, props));
    }

    private MenuItem CreateShowChartHeadersMenuItem()
    {
      // Also reuses a field item, with its check taken from ChartColors.ShowingHeaders each time
      // the menu is built.
      myShowChartHeadersContextMenuItem.Checked=  myChartControl.ChartColors.ShowingHeaders;
      return myShowChartHeadersContextMenuItem; 
    }

    private void OnShowChartHeaders(object sender, EventArgs args)
    {
      ChartsProperties props = new ChartsProperties();
      props.GetFromChartColors(myChartControl.ChartColors);
      props.ShowingTabs = ShowingTabs;
      // Reads the clicked item's check state. The new value is therefore the opposite of what the
      // menu showed when it was opened.
      props.ShowingHeaders = !((MenuItem)sender).Checked;
      props.ShowSymbolDescriptions = myChartControl.Chart.ShowSymbolDescriptions;
      props.SimpleStudyHeaders = myChartControl.Chart.AbbreviateHeaderText;
      UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, props));
    }

    private MenuItem CreateShowUserEnteredObjectOrnamentsMenuItem()
    {
      // Submenu for ornaments on user-entered objects. Its radio children come from
      // FillOrnamentTypeMenuItems.
      MenuItem menuItem = new MenuItem("Symbol and Expression Values");

      FillOrnamentTypeMenuItems(menuItem.MenuItems,
        new EventHandler(OnUserEnteredObjectOrnamentTypeChanged),
        myChartControl.ChartColors.UserEnteredObjectOrnamentType);

      return menuItem;
    }

    /// <summary>
    /// Like the other toggles, copies all current settings first so that only the user-entered
    /// ornament type changes.
    /// </summary>
    private void OnUserEnteredObjectOrnamentTypeChanged(object sender, EventArgs args)
    {
      ChartsProperties props = new ChartsProperties();
      props.GetFromChartColors(myChartControl.ChartColors);
      props.ShowingTabs = ShowingTabs;
      props.ShowSymbolDescriptions = myChartControl.Chart.ShowSymbolDescriptions;
      props.SimpleStudyHeaders = myChartControl.Chart.AbbreviateHeaderText;
      // The clicked item's text is parsed back into the enum. This works because
      // FillOrnamentTypeMenuItems labels each item with type.ToString(). Relabelling those items
      // would make Enum.Parse throw.
      props.UserEnteredObjectOrnamentType = (OrnamentType)Enum.Parse(typeof(OrnamentType), ((MenuItem)sender).Text);
      UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, props));
    }

    private MenuItem CreateShowNonUserEnteredObjectOrnamentsMenuItem()
    {
      // Same construction as the user-entered submenu, but bound to the non-user-entered ornament
      // setting and its own handler.
      MenuItem menuItem = new MenuItem("Study Values");

      FillOrnamentTypeMenuItems(menuItem.MenuItems,
        new EventHandler(OnNonUserEnteredObjectOrnamentTypeChanged), 
        myChartControl.ChartColors.NonUserEnteredObjectOrnamentType);

      return menuItem;
    }

    private void OnNonUserEnteredObjectOrnamentTypeChanged(object sender, EventArgs args)
    {
      ChartsProperties props = new ChartsProperties();
      props.GetFromChartColors(myChartControl.ChartColors);
      props.ShowingTabs = ShowingTabs;
      props.ShowSymbolDescriptions = myChartControl.Chart.ShowSymbolDescriptions;
      props.SimpleStudyHeaders = myChartControl.Chart.AbbreviateHeaderText;
      // Relies on the same label-equals-enum-name rule as the user-entered handler.
      props.NonUserEnteredObjectOrnamentType = (OrnamentType)Enum.Parse(typeof(OrnamentType), ((MenuItem)sender).Text);
      UndoBuffer.Get.Execute(new ApplyPropertiesToWindow(this, props));
    }

    /// <summary>
    /// Adds one radio-style item per OrnamentType value, in the order Enum.GetValues returns them.
    /// Only the item equal to selectedType is checked. Both ornament submenus share this method,
    /// and they differ only in the handler and the selected value.
    /// </summary>
    private void FillOrnamentTypeMenuItems(Menu.MenuItemCollection menuItems, EventHandler clickHandler, 
                                           OrnamentType selectedType)
    {
      foreach (OrnamentType type in Enum.GetValues(typeof(OrnamentType)))
      {
        // Each choice is a MenuItemWithErrorHandling wrapping the shared click handler, whose
        // parse step depends on this text.
        MenuItem menuItem = new MenuItemWithErrorHandling(type.ToString(), clickHandler);
        menuItem.RadioCheck = true;
        menuItem.Checked = selectedType == type;
        menuItems.Add(menuItem);
      }
    }

    /// <summary>
    /// Adds one child per annotation tool template registered with the PlugInManager. With no
    /// templates, the submenu is returned empty.
    /// </summary>
    private MenuItem CreateChangeToolMenuItem()
    {
      MenuItem menuItem = new MenuItem("Add Drawing Tool");
      foreach (AnnotationToolTemplate template in PlugInManager.Instance.AnnotationToolTemplates)
      {
        menuItem.MenuItems.Add(new MyChartToolMenuItem( myChartControl.Chart, template));
      }
      return menuItem;
    }

    private MenuItem CreateRemoveAllAnalyticsMenuItem()
    {
      MenuItem menuItem = new MenuItem("Remove All Analytics", new EventHandler(OnRemoveAllAnalytics));
      // The item is always added but is disabled when the chart has nothing to remove.
      menuItem.Enabled = hasAnalytics();
      return menuItem;
    }

    /// <summary>
    /// Returns true as soon as any layer in any pane reports analytics. Failing that, it returns
    /// true only when the time scale holds at least one object.
    /// </summary>
    private bool hasAnalytics()
    {
      DalleZo.Avalanche.Charts.Chart chart = myChartControl.Chart; 
      foreach (LayerGroup layerGroup in chart.LayerGroups)
      {
        foreach (Layer layer in layerGroup.Layers)
        {
          if (layer.HasAnalytics())
            return true;
        }
      }
      return chart.TimeScale.TimeScaleObjects.Count > 0;
    }

    private void OnRemoveAllAnalytics(object sender, EventArgs args)
    {
      UndoBuffer.Get.Execute(new RemoveAllAnalyticsAction(this));
    }

    /// <summary>
    /// Builds the layer-level View menu. A null layer gives a disabled View. A missing symbol or
    /// one with a record expression defers entirely to the pane level. A chart expression equal to
    /// the pane's also uses the pane menu alone. A distinct expression gets its own items, which
    /// are merged with the pane menu.
    /// </summary>
    private MenuItem CreateViewOtherMenuItem(Layer layer, DalleZo.Avalanche.Charts.Chart chart)
    {
      MenuItem menuItem;
      if (layer == null)
      {
        menuItem = new MenuItem("View");
        menuItem.Enabled = false;
      }
      else
      {
        DESymbolInfo layerSymbol = ConvertLayerToDESymbol(layer);
        if (layerSymbol == null || layerSymbol.RecordExpression != null)
        {
          LayerGroup layerGroup = layer.LayerGroup;
          return CreateViewOtherMenuItem(layerGroup, chart);
        }
        else if (layerSymbol.ChartExpression != null)
        {
          LayerGroup layerGroup = layer.LayerGroup;
          DESymbolInfo layerGroupSymbol = ConvertLayerGroupToDESymbol(layerGroup);
          if (layerGroupSymbol.ChartExpression == layerSymbol.ChartExpression)
          {
            return CreateViewOtherMenuItem(layerGroup, chart);
          }
          else
          {
            // Intraday aggregations are passed through unchanged. Any other aggregation type is
            // replaced with Aggregation.Intraday10min when fetching the source's menu items.
            MenuItem layerMenuItem = new MenuItem("View", 
                PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ChartsTemplate.Instance,
                              layerSymbol.ChartExpression, 
                              Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
            // Renames any data-table entry to name the layer. After merging, it can then be told
            // apart from the pane and chart data-table entries.
            foreach (MenuItem item in layerMenuItem.MenuItems)
            {
              if (item.Text.StartsWith("Show Data Table for "))
              {
                item.Text = "Show Data Table for Layer";
              }
            }
            // Combines the layer's own items with the full pane-level View menu, which may itself
            // already include chart items.
            menuItem = MergeViewMenuItems(new MenuItem[]
            {
              layerMenuItem,
              CreateViewOtherMenuItem(layerGroup, chart)},
            false);
          }
        }
        else
        {
          menuItem = new MenuItem("View");
          menuItem.Enabled = false;
        }
      }

      // Also catches a menu that ends up with no children after building or merging, so an empty
      // View is never left enabled.
      if (menuItem.MenuItems.Count == 0)
      {
        menuItem.Enabled = false;
      }
      return menuItem;
    }

    /// <summary>
    /// Mirrors the layer version one level up, using the chart as the wider level. Deferral happens
    /// when the pane symbol is missing, has a record expression, or matches the chart's expression.
    /// </summary>
    private MenuItem CreateViewOtherMenuItem(LayerGroup layerGroup, DalleZo.Avalanche.Charts.Chart chart)
    {
      MenuItem menuItem;
      if (layerGroup == null)
      {
        menuItem = new MenuItem("View");
        menuItem.Enabled = false;
      }
      else
      {
        DESymbolInfo layerGroupSymbol = ConvertLayerGroupToDESymbol(layerGroup);
        if (layerGroupSymbol == null || layerGroupSymbol.RecordExpression != null)
        {
          DESymbolInfo chartSymbol = ConvertChartToDESymbol(chart);
          return CreateViewOtherMenuItem(chart);
        }
        else if (layerGroupSymbol.ChartExpression != null)
        {
          DESymbolInfo chartSymbol = ConvertChartToDESymbol(chart);
          if (chartSymbol.ChartExpression == layerGroupSymbol.ChartExpression)
          {
            return CreateViewOtherMenuItem(chart);
          }
          else
          {
            MenuItem paneMenuItem = new MenuItem("View", 
                PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ChartsTemplate.Instance,
                              layerGroupSymbol.ChartExpression, 
                              Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
            foreach (MenuItem item in paneMenuItem.MenuItems)
            {
              if (item.Text.StartsWith("Show Data Table for "))
              {
                // Marks this source's data-table entry as belonging to the pane.
                item.Text = "Show Data Table for Pane";
              }
            }
            // Merges the pane's items with the chart-level View menu.
            menuItem = MergeViewMenuItems(new MenuItem[]
            {
              paneMenuItem,
              CreateViewOtherMenuItem(chart)},  
            false);
          }
        }
        else
        {
          menuItem = new MenuItem("View");
          menuItem.Enabled = false;
        }
      }

      if (menuItem.MenuItems.Count == 0)
      {
        menuItem.Enabled = false;
      }
      return menuItem;
    }

    /// <summary>
    /// Top of the chain with no further fallback. A missing chart symbol or one with a record
    /// expression gives a disabled View. Only a chart expression produces items.
    /// </summary>
    private MenuItem CreateViewOtherMenuItem(DalleZo.Avalanche.Charts.Chart chart)
    {
      MenuItem menuItem;
      DESymbolInfo chartSymbol = ConvertChartToDESymbol(chart);
      if (chartSymbol == null || chartSymbol.RecordExpression != null)
      {
        menuItem = new MenuItem("View");
        menuItem.Enabled = false;
      }
      else if (chartSymbol.ChartExpression != null)
      {
        menuItem = new MenuItem("View",
          PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(ChartsTemplate.Instance,
                        chartSymbol.ChartExpression, 
                        Aggregation.AggregationType == AggregationType.Intraday ? Aggregation : Aggregation.Intraday10min));
        foreach (MenuItem item in menuItem.MenuItems)
        {
          if (item.Text.StartsWith("Show Data Table for "))
          {
            // At chart level the data-table entry is labelled for the chart. Lower levels relabel
            // theirs for the layer or the pane.
            item.Text = "Show Data Table for Chart";
          }
        }
      }
      else
      {
        menuItem = new MenuItem("View");
        menuItem.Enabled = false;
      }

      // A chart expression whose source yields no menu items still ends up as a disabled View.
      if (menuItem.MenuItems.Count == 0)
      {
        menuItem.Enabled = false;
      }
      return menuItem;
    }
    #endregion
    #endregion
  }
}
