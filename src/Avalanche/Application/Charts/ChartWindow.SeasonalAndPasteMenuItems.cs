/*
 * Builds the chart window's context-menu items and runs the seasonal commands they trigger. The
 * style submenus offer a colour grid, a list of text sizes, and line width and style choices; each
 * is disabled when the clicked object does not support that setting. The two seasonal items are
 * stored fields whose enabled state is recomputed from the current selection and the chart's
 * aggregation every time the menu is built. Their handlers first pick a placement from the
 * selection, then show a wizard, then add each resulting expression through DoAddSeasonal inside
 * one composite undo action, passing the returned layer on to the next expression. The paste items
 * are created, labelled and enabled according to what the clipboard holds, and a null return means
 * no item is offered.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Undo;

using UtilityLibrary.Menus;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// A sophisticated plug-in capable of displaying and managing chart data.
	/// </summary>
	public partial class ChartWindow : AvalancheFormBase, EditMenuUpdater, AddedToWorkspaceListener, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
	{
		/// <summary>
		/// Returns a "Change Alternate Color" item with a grid of colour choices, or the same item
		/// disabled when the object cannot take an alternate colour.
		/// </summary>
		private MenuItem CreateChangeAlternateColorMenuItem(AlternateColored alternateColored)
		{
			// Is null when the object does not also implement Colored, and that alone disables the
			// item.
			Colored colored = alternateColored as Colored;
			MenuItem changeAlternateColorMenuItem = new MenuItem("Change Alternate Color");
			// Stays enabled only when the object is both alternate-coloured and coloured and both
			// flags are set.
			if ((alternateColored == null) || !alternateColored.IsAlternateColored || (colored == null) || !colored.IsColored)
			{
				changeAlternateColorMenuItem.Enabled = false;
			}
			else
			{
				// Draw a menu of colors.
				Color[] colors = new Color[]
				{
					// Whites.
					Color.FromArgb(0xff,0xff,0xff),
					Color.FromArgb(0xe0,0xe0,0xe0),
					Color.FromArgb(0xc0,0xc0,0xc0),
					Color.FromArgb(0x80,0x80,0x80),
					Color.FromArgb(0x40,0x40,0x40),
					Color.FromArgb(0x00,0x00,0x00),

					// Reds.
					Color.FromArgb(0xff,0xc0,0xc0),
					Color.FromArgb(0xff,0x80,0x80),
					Color.FromArgb(0xff,0x00,0x00),
					Color.FromArgb(0xc0,0x00,0x00),
					Color.FromArgb(0x80,0x00,0x00),
					Color.FromArgb(0x40,0x00,0x00),

					// Oranges and browns.
					Color.FromArgb(0xff,0xe0,0xc0),
					Color.FromArgb(0xff,0xc0,0x80),
					Color.FromArgb(0xff,0x80,0x00),
					Color.FromArgb(0xc0,0x40,0x00),
					Color.FromArgb(0x80,0x40,0x00),
					Color.FromArgb(0x80,0x40,0x40),

					// Yellows.
					Color.FromArgb(0xff,0xff,0xc0),
					Color.FromArgb(0xff,0xff,0x80),
					Color.FromArgb(0xff,0xff,0x00),
					Color.FromArgb(0xc0,0xc0,0x00),
					Color.FromArgb(0x80,0x80,0x00),
					Color.FromArgb(0x40,0x40,0x00),

					// Greens.
					Color.FromArgb(0xc0,0xff,0xc0),
					Color.FromArgb(0x80,0xff,0x80),
					Color.FromArgb(0x00,0xff,0x00),
					Color.FromArgb(0x00,0xc0,0x00),
					Color.FromArgb(0x00,0x80,0x00),
					Color.FromArgb(0x00,0x40,0x00),

					// Tirqouises.
					Color.FromArgb(0xc0,0xff,0xff),
					Color.FromArgb(0x80,0xff,0xff),
					Color.FromArgb(0x00,0xff,0xff),
					Color.FromArgb(0x00,0xc0,0xc0),
					Color.FromArgb(0x00,0x80,0x80),
					Color.FromArgb(0x00,0x40,0x40),

					//Blues.
					Color.FromArgb(0xc0,0xc0,0xff),
					Color.FromArgb(0x80,0x80,0xff),
					Color.FromArgb(0x00,0x00,0xff),
					Color.FromArgb(0x00,0x00,0xc0),
					Color.FromArgb(0x00,0x00,0x80),
					Color.FromArgb(0x00,0x00,0x40),

					// Purples.
					Color.FromArgb(0xff,0xc0,0xff),
					Color.FromArgb(0xff,0x80,0xff),
					Color.FromArgb(0xff,0x00,0xff),
					Color.FromArgb(0xc0,0x00,0xc0),
					Color.FromArgb(0x80,0x00,0x80),
					Color.FromArgb(0x40,0x00,0x40),
				};
				// Counts the colour items so that every sixth one starts a new column.
				int itemNumber = 0;
				foreach (Color color in colors)
				{
					// The item text is the colour's ToArgb value in decimal; for example,
					// FromArgb(0xff,0x00,0x00) has alpha 255 and gives "-65536". Every colour item
					// shares the same click handler.
					MenuItem colorItem = new MenuItemWithErrorHandling(color.ToArgb().ToString(), new EventHandler(OnAlternateColorSelectedFromContextMenu));
					// Owner drawing hands sizing and painting to the two handlers hooked up below
					// instead of the default text rendering.
					colorItem.OwnerDraw = true;
					colorItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(MeasureItemEventHandler);
					colorItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(DrawColorItemEventHandler);

					// Indices 0, 6, 12, … 42 get a break, so the 48 colours form eight columns of
					// six, one column per colour family.
					colorItem.Break = (itemNumber++ % 6 == 0);
					changeAlternateColorMenuItem.MenuItems.Add(colorItem);
				}
			}
			return changeAlternateColorMenuItem;
		}

		/// <summary>
		/// Offers 17 fixed text sizes and ticks the one equal to the item's current FontSize; a
		/// null item gives a disabled menu.
		/// </summary>
		private MenuItem CreateChangeFontSizeMenuItem(FontSizeable textItem)
		{
			MenuItem menuItem = new MenuItem("Change Text Size");
			if (textItem == null)
			{
				menuItem.Enabled = false;
			}
			else
			{
				int[] sizes = {5, 6, 7, 8, 9, 10, 12, 14, 16, 18, 20, 24, 26, 28, 36, 48, 72};
				foreach (int size in sizes)
				{
					MenuItem sizeMenuItem = new MenuItemWithErrorHandling(size.ToString(), new EventHandler(OnFontSizeSelectedFromContextMenu));
					// When the current size is not in the list, for example 11, no entry is
					// ticked.
					if (textItem.FontSize == size)
						sizeMenuItem.Checked = true;
					menuItem.MenuItems.Add(sizeMenuItem);
				}
			}
			return menuItem;
		}

		/// <summary>
		/// The submenu contents, including any handling of a null plot, come from
		/// PopulateChangeLineWidthMenuItem.
		/// </summary>
		private MenuItem CreateChangeLineWidthMenuItem(LineWidthConfigurablePlot plot)
		{
			MenuItem changeLineWidthMenuItem = new MenuItem("Change Line Width");
			PopulateChangeLineWidthMenuItem(changeLineWidthMenuItem, plot);
			return changeLineWidthMenuItem;
		}

		/// <summary>
		/// Same pattern as the line-width item, but filled by PopulateChangeLineStyleMenuItem.
		/// </summary>
		private MenuItem CreateChangeLineStyleMenuItem(LineConfigurablePlot plot)
		{
			MenuItem changeLineStyleMenuItem = new MenuItem("Change Line Style");
			PopulateChangeLineStyleMenuItem(changeLineStyleMenuItem, plot);
			return changeLineStyleMenuItem;
		}

		/// <summary>
		/// Wraps the studies list produced by FillStudiesMenu in a single "Add Study" item.
		/// </summary>
		private MenuItem CreateAddStudyMenuItem()
		{
			MenuItem addStudyMenuItem = new MenuItem("Add Study");

			FillStudiesMenu(addStudyMenuItem);

			return addStudyMenuItem;
		}

		/// <summary>
		/// Wraps the entries produced by FillTimeTemplatesMenu in a "Time Templates" item.
		/// </summary>
		private MenuItem CreateTimeTemplatesMenuItem()
		{
			MenuItem addTimeTemplateMenuItem = new MenuItem("Time Templates");

			FillTimeTemplatesMenu(addTimeTemplateMenuItem);

			return addTimeTemplateMenuItem;
		}

		/// <summary>
		/// Reuses the stored seasonal-spread item and only recomputes whether it is enabled, so the
		/// item's handler wiring is kept from build to build.
		/// </summary>
		private MenuItem CreateAddSeasonalSpreadMenuItem()
		{
			// Only these four selection types map to a placement in OnAddSeasonalSpread; with
			// nothing selected, or any other type, the item is disabled.
			bool currentSelectionIsValid = (myChartControl.Chart.SelectionManager.SelectedObject is VisualObject || myChartControl.Chart.SelectionManager.SelectedObject is ValueScale || myChartControl.Chart.SelectionManager.SelectedObject is TimeScale || myChartControl.Chart.SelectionManager.SelectedObject is LayerGroup);
			Aggregation aggregation = myChartControl.Chart.TimeSeriesProperties.Aggregation;
			// Seasonal expressions are allowed only at daily, weekly or monthly aggregation; with
			// any other aggregation the item is disabled even for a valid selection.
			bool aggregationIsValid = aggregation == Aggregation.Daily || aggregation == Aggregation.Monthly || aggregation == Aggregation.Weekly;
			myCreateSeasonalSpreadContextMenuItem.Enabled = aggregationIsValid && currentSelectionIsValid;
			return myCreateSeasonalSpreadContextMenuItem;
		}

		/// <summary>
		/// Same enablement rule as the seasonal-spread item, applied to the stored plain-seasonal
		/// item.
		/// </summary>
		private MenuItem CreateAddSeasonalMenuItem()
		{
			bool currentSelectionIsValid = (myChartControl.Chart.SelectionManager.SelectedObject is VisualObject || myChartControl.Chart.SelectionManager.SelectedObject is ValueScale || myChartControl.Chart.SelectionManager.SelectedObject is TimeScale || myChartControl.Chart.SelectionManager.SelectedObject is LayerGroup);
			Aggregation aggregation = myChartControl.Chart.TimeSeriesProperties.Aggregation;
			bool aggregationIsValid = aggregation == Aggregation.Daily || aggregation == Aggregation.Monthly || aggregation == Aggregation.Weekly;
			myCreateSeasonalContextMenuItem.Enabled = aggregationIsValid && currentSelectionIsValid;
			return myCreateSeasonalContextMenuItem;
		}

		/// <summary>
		/// Chooses where the new plots go from the current selection, runs the seasonal-spread
		/// wizard and adds every expression it returns as one undoable step.
		/// </summary>
		private void OnAddSeasonalSpread(object sender, System.EventArgs args)
		{
			object selection = myChartControl.Chart.SelectionManager.SelectedObject;
			// Defaults to a new pane with no target layer, which is what happens when the
			// selection matches none of the branches below.
			DefaultAddOption addOption = DefaultAddOption.NewPane;
			Layer targetLayer = null;
			int paneNumber = 0;
			// Looked up before the type checks, but only used when a time scale is selected.
			Layer layerToUseForAddingToTimeScaleObject = myChartControl.Chart.FindEmptyLayerInNewPane();
			if (selection is VisualObject)
			{
				// A selected plot sends the new plots into the layer that owns it.
				targetLayer = (selection as VisualObject).Owner.Layer;
				addOption = DefaultAddOption.ToExistingLayer;
			}
			else if (selection is ValueScale)
			{
				// A selected value scale sends the new plots into its first layer.
				targetLayer = ((selection as ValueScale).Layers[0]) as Layer;
				addOption = DefaultAddOption.ToExistingLayer;
			}
			else if (selection is TimeScale)
			{
				// For a time scale, an empty layer found in a new pane is reused if there is one;
				// otherwise a fresh pane is created.
				if (layerToUseForAddingToTimeScaleObject == null)
				{
					addOption = DefaultAddOption.NewPane;
				}
				else
				{
					targetLayer = layerToUseForAddingToTimeScaleObject;
					addOption = DefaultAddOption.ToExistingLayer;
				}
			}
			else if (selection is LayerGroup)
			{
				// A selected pane (layer group) overlays the new plots on that pane, located by
				// its index.
				paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(selection as LayerGroup);
				addOption = DefaultAddOption.AsOverlay;
			}

			using (SeasonalSpreadWizard wizard = new SeasonalSpreadWizard())
			{
				// Placement was fixed above, so cancelling the wizard changes nothing on the
				// chart.
				if (wizard.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					// Groups every expression added by this wizard run into one undo entry.
					UndoBuffer.Get.BeginCompositeAction("Add Seasonal Spread Expressions");
					// Holds the expression being added so the error dialog can name the one that
					// failed.
					string currentExpression = null;
					try
					{
						foreach (string expression in wizard.Expressions)
						{
							currentExpression = expression;
							// The returned layer becomes the target for the next expression; for
							// example, with a new pane, the first expression creates the pane and
							// the rest land in that pane's last layer.
							targetLayer = DoAddSeasonal(currentExpression, addOption, targetLayer, paneNumber);

							// Subsequent plot additions will be in the same layer.
							addOption = DefaultAddOption.ToExistingLayer;
						}
					}
					catch (ExpressionException exp)
					{
						// An invalid expression stops the loop, but plots added before it stay in
						// the chart and in the composite undo action.
						SymbolCreationErrorDialog dialog = new SymbolCreationErrorDialog();
						dialog.AddExpressionException(exp, currentExpression);
						dialog.ShowDialog(this);
						dialog.Dispose();
					}
					// Placed after the catch, so the composite action is closed both on success
					// and after an expression error.
					UndoBuffer.Get.EndCompositeAction();
				}
			}
			// Runs whether the wizard was accepted or cancelled.
			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// Mirrors OnAddSeasonalSpread with the seasonal wizard and its own undo label; the
		/// placement rules and the layer passed between expressions are the same.
		/// </summary>
		private void OnAddSeasonal(object sender, System.EventArgs args)
		{
			object selection = myChartControl.Chart.SelectionManager.SelectedObject;
			DefaultAddOption addOption = DefaultAddOption.NewPane;
			Layer targetLayer = null;
			int paneNumber = 0;
			// As in the spread handler, used only when the selection is a time scale.
			Layer layerToUseForAddingToTimeScaleObject = myChartControl.Chart.FindEmptyLayerInNewPane();
			if (selection is VisualObject)
			{
				targetLayer = (selection as VisualObject).Owner.Layer;
				addOption = DefaultAddOption.ToExistingLayer;
			}
			else if (selection is ValueScale)
			{
				targetLayer = ((selection as ValueScale).Layers[0]) as Layer;
				addOption = DefaultAddOption.ToExistingLayer;
			}
			else if (selection is TimeScale)
			{
				if (layerToUseForAddingToTimeScaleObject == null)
				{
					addOption = DefaultAddOption.NewPane;
				}
				else
				{
					targetLayer = layerToUseForAddingToTimeScaleObject;
					addOption = DefaultAddOption.ToExistingLayer;
				}
			}
			else if (selection is LayerGroup)
			{
				paneNumber = myChartControl.Chart.FindPaneNumberThatHasLayerGroup(selection as LayerGroup);
				addOption = DefaultAddOption.AsOverlay;
			}

			// Only the wizard type differs from the spread handler; its Expressions feed the same
			// DoAddSeasonal loop.
			using (SeasonalWizard wizard = new SeasonalWizard())
			{
				if (wizard.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					// One undo entry covers all the seasonal expressions from this run.
					UndoBuffer.Get.BeginCompositeAction("Add Seasonal Expressions");
					string currentExpression = null;
					try
					{
						foreach (String expression in wizard.Expressions)
						{
							currentExpression = expression;
							// Passes the layer from the previous addition on, so later expressions
							// join the first one's layer.
							targetLayer = DoAddSeasonal(currentExpression, addOption, targetLayer, paneNumber);

							// Subsequent plot additions will be in the same layer.
							addOption = DefaultAddOption.ToExistingLayer;
						}
					}
					catch (ExpressionException exp)
					{
						// Shows which expression failed; earlier expressions stay added.
						SymbolCreationErrorDialog dialog = new SymbolCreationErrorDialog();
						dialog.AddExpressionException(exp, currentExpression);
						dialog.ShowDialog(this);
						dialog.Dispose();
					}
					UndoBuffer.Get.EndCompositeAction();
				}
			}
			UpdateToolbarAndMenuEnablements();
		}

		/// <summary>
		/// Adds one expression as a plot according to addOption and returns the layer it went into,
		/// so callers can send the next expression to the same place.
		/// </summary>
		private Layer DoAddSeasonal(string expression, DefaultAddOption addOption, Layer targetLayer, int paneNumber)
		{
			// Stays null for NewPane, which makes the colour come from the new-pane colour source
			// instead of an existing group.
			LayerGroup targetLayerGroup = null;
			if (addOption == DefaultAddOption.ToExistingLayer)
			{
				targetLayerGroup = targetLayer.LayerGroup;
			}
			else if (addOption == DefaultAddOption.AsOverlay)
			{
				// paneNumber indexes LayerGroups here and Panes below, so the two lists are
				// expected to be in the same order.
				targetLayerGroup = myChartControl.Chart.LayerGroups[paneNumber];
			}
			// The expression becomes a serialized layer object coloured to suit its destination
			// and styled with the template's plot defaults.
			SerializedSaveable newLayerObject = CreateAndPackageLayerObjectFromExpression(expression, (targetLayerGroup != null) ? targetLayerGroup.GetGoodObjectColorWithAlternate() : GetNewPaneObjectColorWithAlternate(), ChartsTemplate.GetPlotStyleDefaults());
			switch (addOption)
			{
				// NewPane with a target layer adds to that layer instead of creating a pane.
				case DefaultAddOption.NewPane:
					if (targetLayer != null)
					{
						myChartControl.Chart.ExecuteAction(new AddNewObjectToExistingLayerAction(targetLayer, newLayerObject, expression, true, myKit, myChartControl.Chart.TimeSeriesProperties), targetLayer.ValueScale);
					}
					else
					{
						myChartControl.Chart.ExecuteAction(new AddNewObjectToNewPaneAction(myChartControl.Chart, newLayerObject, expression, true, myKit, myChartControl.Chart.TimeSeriesProperties));
						// The new pane is taken to be the last one in Panes, and its last layer is
						// returned as the target for later expressions.
						LayerGroup newLayerGroup = (myChartControl.Chart.Panes[myChartControl.Chart.Panes.Count - 1] as Pane).LayerGroup;
						targetLayer = newLayerGroup.Layers[newLayerGroup.Layers.Count - 1] as Layer;
					}
					break;
				case DefaultAddOption.AsOverlay:
					myChartControl.Chart.ExecuteAction(new AddNewObjectAsOverlayAction(myChartControl.Chart, newLayerObject, expression, paneNumber, true, myKit, myChartControl.Chart.TimeSeriesProperties));
					// After overlaying, the overlay's layer is taken to be the last one in that
					// pane's layer group.
					LayerGroup existingLayerGroup = (myChartControl.Chart.Panes[paneNumber] as Pane).LayerGroup;
					targetLayer = existingLayerGroup.Layers[existingLayerGroup.Layers.Count - 1] as Layer;
					break;
				// Needs a non-null targetLayer; the callers set one for this option.
				case DefaultAddOption.ToExistingLayer:
					myChartControl.Chart.ExecuteAction(new AddNewObjectToExistingLayerAction(targetLayer, newLayerObject, expression, true, myKit, myChartControl.Chart.TimeSeriesProperties));
					break;
			}
			return targetLayer;
		}

		/// <summary>
		/// Offers to replace a plot with the clipboard contents. It returns null unless the plot is
		/// a ChartDataSourceProvider and the clipboard holds a matching layer object or exactly one
		/// symbol.
		/// </summary>
		private MenuItem CreatePasteOverMenuItem(LayerObject layerObject)
		{
			string pasteOverItemName = layerObject.GetLongName();
			LayerGroup targetLayerGroup = layerObject.Layer.LayerGroup;
			if (layerObject is ChartDataSourceProvider)
			{
				// A copied data-source layer object can always be pasted over, so this item is
				// never disabled.
				if (ClipboardSupport.IsLayerObjectWhichIsChartDataSourceProviderInClipboard())
				{
					CategorizedMenuItem pasteOverItem = new CategorizedMenuItem("Paste " + ClipboardSupport.NameInClipboard() + " over " + pasteOverItemName, new EventHandler(new LayerObjectHandler(new LayerObjectFunction(PasteOverLayerObject), layerObject).Handler));
					pasteOverItem.Categorize(ChartContextMenuCategorization.Action, "Paste", ClipboardSupport.NameInClipboard() + " over " + pasteOverItemName);
					pasteOverItem.Categorize(ChartContextMenuCategorization.What, "Object");
					pasteOverItem.Categorize(ChartContextMenuCategorization.Where, "Over");
					return pasteOverItem;
				}
				else if ( ClipboardSupport.AreSymbolNamesInClipboard() )
				{
					DESymbols clipboardNames = ClipboardSupport.SymbolNamesInClipboard();
					// Two or more symbols give no paste-over item, because only one plot is being
					// replaced.
					if ( clipboardNames.Count == 1 )
					{
						String itemToPaste = clipboardNames[0].ChartExpression;
						CategorizedMenuItem pasteOverItem = new CategorizedMenuItem("Paste " + itemToPaste + " over " + pasteOverItemName, new EventHandler(new LayerObjectHandler(new LayerObjectFunction(PasteOverLayerObject), layerObject).Handler));
						// Disabled when the symbol is already in this pane or when it equals the
						// plot's own long name, so a plot is never replaced by itself.
						pasteOverItem.Enabled = ! IsSymbolAlreadyInLayerGroup( targetLayerGroup, itemToPaste ) && itemToPaste != pasteOverItemName;
						pasteOverItem.Categorize(ChartContextMenuCategorization.Action, "Paste", itemToPaste + " over " + pasteOverItemName);
						pasteOverItem.Categorize(ChartContextMenuCategorization.What, "Object");
						pasteOverItem.Categorize(ChartContextMenuCategorization.Where, "Over");
						return pasteOverItem;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a paste-into-layer item from the clipboard; every variant uses the same handler
		/// bound to this layer.
		/// </summary>
		private MenuItem CreatePasteToLayerMenuItem(Layer layer)
		{
			// No layer, such as a click outside any layer, means no paste item.
			if (layer == null)
			{
				return null;
			}
			else if (ClipboardSupport.IsLayerObjectInClipboard())
			{
				CategorizedMenuItem pasteToLayerItem = new CategorizedMenuItem("Paste " + ClipboardSupport.NameInClipboard() + " to Layer", new EventHandler(new PasteLayerObjectToLayerActionHandler(this, layer).OnPasteLayerObjectToLayer));
				pasteToLayerItem.Categorize(ChartContextMenuCategorization.Action, "Paste", ClipboardSupport.NameInClipboard() + " to Layer");
				pasteToLayerItem.Categorize(ChartContextMenuCategorization.What, "Object");
				pasteToLayerItem.Categorize(ChartContextMenuCategorization.Where, "Layer");
				return pasteToLayerItem;
			}
			else if ( ClipboardSupport.AreSymbolNamesInClipboard() )
			{
				DESymbols clipboardNames = ClipboardSupport.SymbolNamesInClipboard();
				// Several symbols are labelled by their count, for example "Paste 3 symbols to
				// Layer", and the item is never disabled.
				if ( clipboardNames.Count > 1 )
				{
					String itemToPaste = clipboardNames.Count + " symbols";
					CategorizedMenuItem pasteToLayerItem = new CategorizedMenuItem("Paste " + itemToPaste + " to Layer", new EventHandler(new PasteLayerObjectToLayerActionHandler(this, layer).OnPasteLayerObjectToLayer));
					pasteToLayerItem.Categorize(ChartContextMenuCategorization.Action, "Paste", itemToPaste + " to Layer");
					pasteToLayerItem.Categorize(ChartContextMenuCategorization.What, "Object");
					pasteToLayerItem.Categorize(ChartContextMenuCategorization.Where, "Layer");
					return pasteToLayerItem;
				}
				else if ( clipboardNames.Count == 1 )
				{
					String itemToPaste = clipboardNames[0].ChartExpression;
					CategorizedMenuItem pasteToLayerItem = new CategorizedMenuItem("Paste " + itemToPaste + " to Layer", new EventHandler(new PasteLayerObjectToLayerActionHandler(this, layer).OnPasteLayerObjectToLayer));
					pasteToLayerItem.Enabled = ! IsSymbolAlreadyInLayerGroup( layer.LayerGroup, itemToPaste );
					pasteToLayerItem.Categorize(ChartContextMenuCategorization.Action, "Paste", itemToPaste + " to Layer");
					pasteToLayerItem.Categorize(ChartContextMenuCategorization.What, "Object");
					pasteToLayerItem.Categorize(ChartContextMenuCategorization.Where, "Layer");
					return pasteToLayerItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a paste-as-overlay item for a pane; the clipboard is checked in this order: layer
		/// object, then layer, then symbol names.
		/// </summary>
		private MenuItem CreatePasteAsOverlayMenuItem(LayerGroup layerGroup)
		{
			// An empty pane means exactly one layer with no objects.
			bool clickedOnEmptyPane = (layerGroup.Layers.Count == 1 && (layerGroup.Layers[0] as Layer).LayerObjects.Count == 0);
			// Since clickedOnEmptyPane already requires a single layer, any empty pane returns
			// null here.
			if ( clickedOnEmptyPane && layerGroup.Layers.Count == 1 )
				return null; // can't paste overlay on completely empty layer group
			String asOverlayText = (clickedOnEmptyPane) ? "" : " as Overlay";
			if (ClipboardSupport.IsLayerObjectInClipboard())
			{
				CategorizedMenuItem pasteAsOverlayItem = new CategorizedMenuItem("Paste " + ClipboardSupport.NameInClipboard() + asOverlayText, new EventHandler(new LayerGroupEventHandler(new LayerGroupFunction(PasteLayerObjectAsOverlay), layerGroup).Handler));
				pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Action, "Paste", ClipboardSupport.NameInClipboard() + asOverlayText);
				pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.What, "Object");
				pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Where, "Overlay");
				return pasteAsOverlayItem;
			}
			else if (ClipboardSupport.IsLayerInClipboard())
			{
				// A copied layer is pasted as an overlay through its own handler and is
				// categorized as a Layer, not an Object.
				CategorizedMenuItem pasteAsOverlayItem = new CategorizedMenuItem("Paste Layer" + asOverlayText, new EventHandler(new LayerGroupEventHandler(new LayerGroupFunction(PasteLayerAsOverlay), layerGroup).Handler));
				pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Action, "Paste", "Layer" + asOverlayText);
				pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.What, "Layer");
				pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Where, "Overlay");
				return pasteAsOverlayItem;
			}
			else if (ClipboardSupport.AreSymbolNamesInClipboard())
			{
				DESymbols clipboardNames = ClipboardSupport.SymbolNamesInClipboard();
				// Several symbols use the same overlay handler as a layer object, labelled with
				// the count and the plural "as Overlays".
				if (clipboardNames.Count > 1)
				{
					String itemToPaste = clipboardNames.Count + " symbols";
					CategorizedMenuItem pasteAsOverlayItem = new CategorizedMenuItem("Paste " + itemToPaste + " as Overlays", new EventHandler(new LayerGroupEventHandler(new LayerGroupFunction(PasteLayerObjectAsOverlay), layerGroup).Handler));
					pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Action, "Paste", itemToPaste + " as Overlays");
					pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.What, "Object");
					pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Where, "Overlay");
					return pasteAsOverlayItem;
				}
				else if (clipboardNames.Count == 1)
				{
					String itemToPaste = clipboardNames[0].ChartExpression;
					CategorizedMenuItem pasteAsOverlayItem = new CategorizedMenuItem("Paste " + itemToPaste + asOverlayText, new EventHandler(new LayerGroupEventHandler(new LayerGroupFunction(PasteLayerObjectAsOverlay), layerGroup).Handler));
					// A single symbol is disabled when this pane's layer group already contains
					// it.
					pasteAsOverlayItem.Enabled = ! IsSymbolAlreadyInLayerGroup( layerGroup, itemToPaste );
					pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Action, "Paste", itemToPaste + asOverlayText);
					pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.What, "Object");
					pasteAsOverlayItem.Categorize(ChartContextMenuCategorization.Where, "Overlay");
					return pasteAsOverlayItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Offers a paste item only when a time-scale object is on the clipboard; it is categorized
		/// under Chart rather than a layer or pane.
		/// </summary>
		private MenuItem CreatePasteTimeScaleObjectMenuItem()
		{
			if (ClipboardSupport.IsTimeScaleObjectInClipboard())
			{
				CategorizedMenuItem pasteTimeScaleObjectItem = new CategorizedMenuItem("Paste " + ClipboardSupport.TimeScaleObjectNameInClipboard(), new EventHandler(OnPasteTimeScaleObject));
				pasteTimeScaleObjectItem.Categorize(ChartContextMenuCategorization.Action, "Paste", ClipboardSupport.TimeScaleObjectNameInClipboard());
				pasteTimeScaleObjectItem.Categorize(ChartContextMenuCategorization.What, "Object");
				pasteTimeScaleObjectItem.Categorize(ChartContextMenuCategorization.Where, "Chart");
				return pasteTimeScaleObjectItem;
			}
			return null;
		}
	}
}
