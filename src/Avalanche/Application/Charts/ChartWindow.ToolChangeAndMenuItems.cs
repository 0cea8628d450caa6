/*
 * Switches the chart window's active tool and builds the context-menu items the window shows. When
 * the tool changes, ChartToolChange finishes any drag the old tool left open and, if needed, stops
 * page-wide tracking on sibling chart windows. It then moves every event subscription from the old
 * tool to the new one, checks the matching drawing-toolbar button and tells the new tool if its
 * window is active. Some menu builders return long-lived item fields after refreshing their
 * Enabled or Checked state. Others create new items whose click handlers capture the scale, layer
 * object or plot owner they act on.
 */
using System; 
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Collections; 
using System.Windows.Forms;

using DalleZo.Utility;  
using DalleZo.Utility.CrashReporting;
using LorleZo; 
using DalleZo.Utility.Undo;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts; 
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Printing; 
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.PlugIn;


namespace Avalanche.Application.Charts 
{
	public partial class ChartWindow : AvalancheFormBase, EditMenuUpdater, 
		AddedToWorkspaceListener, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, 
		Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
	{
		#region Events

		/// <summary>
		/// Callers must pass a non-null newTool, because it is dereferenced throughout without a
		/// check; oldTool may be null. Passing the same tool twice returns at once, so
		/// subscriptions are never doubled.
		/// </summary>
		public void ChartToolChange(ChartTool oldTool, ChartTool newTool) {
			if (oldTool == newTool) return;

			// make sure no objects are in the middle of dragging; if they are, end the drag
			if ( oldTool != null ) {
				// Raises data-changed notifications for whatever the old tool was manipulating, so
				// the effect of an unfinished drag is published before the tool is dropped.
				ManipulableObject obj = oldTool.GetManipulatedObject();
				
				// A layer object notifies only its own layer, and only when it is attached to one.
				// A time-scale object affects every layer group in its chart context, so each
				// group is notified.
				if ( obj is LayerObject ) {
					LayerObject layerObject = (LayerObject) obj;
					if ( layerObject.Layer != null ) layerObject.Layer.OnDataChanged();
				} else if ( obj is TimeScaleObject ) {
					foreach ( LayerGroup lg in ((TimeScaleObject)obj).Owner.ChartContext.LayerGroups ) {
						lg.OnDataChanged();
					}
				}
			}


			// Checking myInStopPageWideTracking keeps a tool change made while this window is
			// stopping page-wide tracking from fanning out to the other windows again.
			bool isSwitchingFromTrackingToNontracking = oldTool != null && !myInStopPageWideTracking 
					&& IsGlobalTracking(oldTool) && !IsGlobalTracking(newTool);
			// Only controls under the same Parent are visited, and this window and hidden windows
			// are skipped. A window with no Parent stops nothing.
			if ( isSwitchingFromTrackingToNontracking && Parent != null ) {
				// stop tracking callout tool on all open chart windows; in case the child windows are open
				foreach ( Control control in Parent.Controls ) {
					ChartWindow win = control as ChartWindow;
					if ( win != null && win != this && win.Visible ) win.StopPageWideTracking();
				}
			}


			// RemoveEvents and AddEvents cover one set of subscriptions. The explicit -= and +=
			// blocks below cover the drag, key and context-menu events.
			if ( oldTool != newTool ) {
				if ( oldTool != null ) RemoveEvents(oldTool);
				AddEvents(newTool);
			}


			// Now update the ChartWindow-specific stuff
			
			// check the button that corresponds to the new tool
			for ( int i = 0; i < PlugInManager.Instance.ChartToolTemplates.Length; i++ ) {
				// can't use reference equality: see comment in ChartRibbon regarding the DynamicChartTool
				ChartToolTemplate chartToolTemplate = PlugInManager.Instance.ChartToolTemplates[i];
				ChartTool actualCurrent = newTool;
				// Assumes myDrawingToolbarButtons is in the same order as ChartToolTemplates and
				// has at least as many entries. Each button whose template type equals the new
				// tool's CreatorType is checked, and all others are cleared.
				myDrawingToolbarButtons[i].Checked = (chartToolTemplate.GetType() == actualCurrent.CreatorType);
			}


			// remove events from old tool
			if ( oldTool != null ) {
				// Each -= here mirrors a += below with the same handler method. Delegate removal
				// matches on target and method, so a newly built delegate removes the one added
				// earlier. Keep the two lists in step, or the old tool will keep calling into this
				// window.
				oldTool.LayerGroupSystemDragEnter -= new LayerGroupSystemDragEnter(OnLayerGroupSystemDragEnter);
				oldTool.LayerGroupSystemDragOver -= new LayerGroupSystemDragOver(OnLayerGroupSystemDragOver);
				oldTool.LayerGroupSystemDragLeave -= new LayerGroupSystemDragLeave(OnLayerGroupSystemDragLeave);
				oldTool.LayerGroupSystemDragDrop -= new LayerGroupSystemDragDrop(OnLayerGroupSystemDragDrop);
				
				oldTool.ValueScaleSystemDragEnter -= new ValueScaleSystemDragEnter(OnValueScaleSystemDragEnter);
				oldTool.ValueScaleSystemDragOver -= new ValueScaleSystemDragOver(OnValueScaleSystemDragOver);
				oldTool.ValueScaleSystemDragLeave -= new ValueScaleSystemDragLeave(OnValueScaleSystemDragLeave);
				oldTool.ValueScaleSystemDragDrop -= new ValueScaleSystemDragDrop(OnValueScaleSystemDragDrop);

				oldTool.TimeScaleSystemDragEnter -= new TimeScaleSystemDragEnter(OnTimeScaleSystemDragEnter);
				oldTool.TimeScaleSystemDragOver -= new TimeScaleSystemDragOver(OnTimeScaleSystemDragOver);
				oldTool.TimeScaleSystemDragLeave -= new TimeScaleSystemDragLeave(OnTimeScaleSystemDragLeave);
				oldTool.TimeScaleSystemDragDrop -= new TimeScaleSystemDragDrop(OnTimeScaleSystemDragDrop);


				oldTool.IsLayerGroupInputCharEvent -= new IsLayerGroupInputCharHandler(OnIsLayerGroupInputChar);
				oldTool.KeyPressLayerGroup -= new KeyPressLayerGroupHandler(OnLayerGroupChar);
				oldTool.IsValueScaleInputCharEvent -= new IsValueScaleInputCharHandler(OnIsValueScaleChar);
				oldTool.KeyPressValueScale -= new KeyPressValueScaleHandler(OnValueScaleChar);
				oldTool.IsTimeScaleInputCharEvent -= new IsTimeScaleInputCharHandler(OnIsTimeScaleChar);
				oldTool.KeyPressTimeScale -= new KeyPressTimeScaleHandler(OnTimeScaleChar);
			}

			// add events to new tool
			newTool.LayerGroupSystemDragEnter += new LayerGroupSystemDragEnter(OnLayerGroupSystemDragEnter);
			newTool.LayerGroupSystemDragOver += new LayerGroupSystemDragOver(OnLayerGroupSystemDragOver);
			newTool.LayerGroupSystemDragLeave += new LayerGroupSystemDragLeave(OnLayerGroupSystemDragLeave);
			newTool.LayerGroupSystemDragDrop += new LayerGroupSystemDragDrop(OnLayerGroupSystemDragDrop);

			newTool.ValueScaleSystemDragEnter += new ValueScaleSystemDragEnter(OnValueScaleSystemDragEnter);
			newTool.ValueScaleSystemDragOver += new ValueScaleSystemDragOver(OnValueScaleSystemDragOver);
			newTool.ValueScaleSystemDragLeave += new ValueScaleSystemDragLeave(OnValueScaleSystemDragLeave);
			newTool.ValueScaleSystemDragDrop += new ValueScaleSystemDragDrop(OnValueScaleSystemDragDrop);

			newTool.TimeScaleSystemDragEnter += new TimeScaleSystemDragEnter(OnTimeScaleSystemDragEnter);
			newTool.TimeScaleSystemDragOver += new TimeScaleSystemDragOver(OnTimeScaleSystemDragOver);
			newTool.TimeScaleSystemDragLeave += new TimeScaleSystemDragLeave(OnTimeScaleSystemDragLeave);
			newTool.TimeScaleSystemDragDrop += new TimeScaleSystemDragDrop(OnTimeScaleSystemDragDrop);


			newTool.IsLayerGroupInputCharEvent += new IsLayerGroupInputCharHandler(OnIsLayerGroupInputChar);
			newTool.KeyPressLayerGroup += new KeyPressLayerGroupHandler(OnLayerGroupChar);
			newTool.IsValueScaleInputCharEvent += new IsValueScaleInputCharHandler(OnIsValueScaleChar);
			newTool.KeyPressValueScale += new KeyPressValueScaleHandler(OnValueScaleChar);
			newTool.IsTimeScaleInputCharEvent += new IsTimeScaleInputCharHandler(OnIsTimeScaleChar);
			newTool.KeyPressTimeScale += new KeyPressTimeScaleHandler(OnTimeScaleChar);
			
			
			// remove events from old tool
			if ( oldTool is SelectionTool || oldTool is DataInfoTool ) {
				// Context-menu events are wired only for SelectionTool and DataInfoTool. A null
				// oldTool fails both type tests, so this block is skipped on the first assignment.
				oldTool.ContextMenuOpeningByLayerGroup -= new ContextMenuOpeningByLayerGroup(OnContextMenuOpeningByLayerGroup);
				oldTool.ContextMenuOpeningByHeaderCell -= new ContextMenuOpeningByHeaderCell(OnContextMenuOpeningByHeaderCell);
				oldTool.ContextMenuOpeningByValueScale -= new ContextMenuOpeningByValueScale(OnContextMenuOpeningByValueScale);
				oldTool.ContextMenuOpeningByTimeScale -= new ContextMenuOpeningByTimeScale(OnContextMenuOpeningByTimeScale);
			
				// Drag-start and pane-deletion are taken only from a SelectionTool. A DataInfoTool
				// wraps an Inner tool, and the double-click event is taken from that inner tool
				// only when it is a SelectionTool.
				if ( oldTool is SelectionTool ) {
					oldTool.LayerGroupSystemDragStart -= new LayerGroupSystemDragStart(OnLayerGroupSystemDragStart);
					oldTool.PaneDeleted -= new PaneDeleted(OnPaneDeleted);
					((SelectionTool) oldTool).ObjectWithAPropertiesDialogDoubleClicked -= new ObjectWithAPropertiesDialogDoubleClickedHandler(OnDoubleClickedObjectWithAPropertiesDialog);
				} else {
					SelectionTool st = ((DataInfoTool) oldTool).Inner as SelectionTool;
					if ( st != null ) st.ObjectWithAPropertiesDialogDoubleClicked -= new ObjectWithAPropertiesDialogDoubleClickedHandler(OnDoubleClickedObjectWithAPropertiesDialog);
				}
			}

			// add events to new tool
			if ( newTool is SelectionTool || newTool is DataInfoTool ) {
				// Same shape as the removal above, so the subscriptions left after a switch depend
				// only on the new tool's type.
				newTool.ContextMenuOpeningByLayerGroup += new ContextMenuOpeningByLayerGroup(OnContextMenuOpeningByLayerGroup);
				newTool.ContextMenuOpeningByHeaderCell += new ContextMenuOpeningByHeaderCell(OnContextMenuOpeningByHeaderCell);
				newTool.ContextMenuOpeningByValueScale += new ContextMenuOpeningByValueScale(OnContextMenuOpeningByValueScale);
				newTool.ContextMenuOpeningByTimeScale += new ContextMenuOpeningByTimeScale(OnContextMenuOpeningByTimeScale);
				
				if ( newTool is SelectionTool ) {
					newTool.LayerGroupSystemDragStart += new LayerGroupSystemDragStart(OnLayerGroupSystemDragStart);
					newTool.PaneDeleted += new PaneDeleted(OnPaneDeleted);
					((SelectionTool) newTool).ObjectWithAPropertiesDialogDoubleClicked += new ObjectWithAPropertiesDialogDoubleClickedHandler(OnDoubleClickedObjectWithAPropertiesDialog);
				} else {
					SelectionTool st = ((DataInfoTool) newTool).Inner as SelectionTool;
					if ( st != null ) st.ObjectWithAPropertiesDialogDoubleClicked += new ObjectWithAPropertiesDialogDoubleClickedHandler(OnDoubleClickedObjectWithAPropertiesDialog);
				}
			}

			// we activate the chart here because we were deactivated while the configuration dialog was open, and so the cursor loading wasn't correct
			Form activeForm = Form.ActiveForm;
			// In an MDI host the tool is told its window is active only when this window is the
			// active child. In a standalone form it is told only when this form itself is active.
			// If no form is active, nothing is sent.
			if ( activeForm != null ) {
				if ( activeForm.IsMdiContainer ) {
					if ( activeForm.ActiveMdiChild == this ) newTool.OnContainerWindowActivated();
				} else {
					if ( activeForm == this ) newTool.OnContainerWindowActivated();
				}
			}
		}
		#endregion


		#region Menu things

		//
		// bring to front
		//
		private MenuItem CreateBringToFrontMenuItem() {
			// The item is a long-lived field, and each call only refreshes its state. It is
			// enabled for visual objects, value scales and time-scale objects. It is checked when
			// enabled and the toolbar's bring-to-front button is disabled, so the menu mirrors
			// that button.
			object selected = myChartControl.Chart.SelectionManager.SelectedObject; 

			myBringToFrontContextMenuItem.Enabled = (
				selected is VisualObject || selected is ValueScale || selected is TimeScaleObject);

			myBringToFrontContextMenuItem.Checked = myBringToFrontContextMenuItem.Enabled
				&& !myBringToFrontButton.Enabled;

			return myBringToFrontContextMenuItem;
		}

		//
		// Value scale
		//
		private MenuItem CreateToggleLogScaleMenuItem(ValueScale valueScale) {

			// Each call builds a new item whose handler object captures this valueScale. A null
			// scale gives a disabled, unchecked item rather than an error, and the two builders
			// that follow work the same way.
			MenuItem res = new MenuItemWithErrorHandling("Log Scale", 
				new EventHandler(new ToggleLogScaleHandler(valueScale).Handler));
			res.Enabled = valueScale != null;
			if ( res.Enabled ) res.Checked = valueScale.IsLogarithmic;
			return res;
		}
		private MenuItem CreateToggleAutoscaleMenuItem(ValueScale valueScale) {

			MenuItem res = new MenuItemWithErrorHandling("Auto-Scale Y-Axis", 
				new EventHandler(new ToggleAutoscaleHandler(valueScale).Handler));
			res.Enabled = valueScale != null;
			if ( res.Enabled ) res.Checked = valueScale.Autoscale;
			return res;
		}
		private MenuItem CreateLockScaleMenuItem(ValueScale valueScale) {

			MenuItem res = new MenuItemWithErrorHandling("Lock Scale", new EventHandler(
				new ToggleLockScaleHandler(valueScale).Handler));
			res.Enabled = valueScale != null;
			if ( res.Enabled ) res.Checked = valueScale.IsLocked;
			return res;
		}
		private MenuItem CreateEditScaleMenuItem(ValueScale valueScale) {
			// Like the toggles above, it is disabled for a null scale, but it has no checked
			// state. This window is passed to the handler along with the scale.
			MenuItem res = new MenuItemWithErrorHandling("Change Scaling...", 
				new EventHandler(new EditScaleSettingsHandler(valueScale, this).Handler));
			res.Enabled = valueScale != null;
			return res;
		}

		//
		// time scale
		//
		private static System.Collections.IList GetAllAggregations() {
			// Built on first use and cached in a static field shared by all chart windows. As a
			// result, DisplayQSAAggregations is read only at that moment, and later changes are
			// not reflected while the process runs. The list holds 14 entries in ascending period
			// order, or 17 when the quarterly, semiannual and annual choices are enabled.
			if ( ourAllAggregations == null ) {
				ourAllAggregations = new ArrayList();
				ourAllAggregations.Add(Aggregation.Tick);
				ourAllAggregations.Add(Aggregation.Intraday1min);
				ourAllAggregations.Add(Aggregation.Intraday2min);
				ourAllAggregations.Add(Aggregation.Intraday3min);
				ourAllAggregations.Add(Aggregation.Intraday4min);
				ourAllAggregations.Add(Aggregation.Intraday5min);
				ourAllAggregations.Add(Aggregation.Intraday10min);
				ourAllAggregations.Add(Aggregation.Intraday15min);
				ourAllAggregations.Add(Aggregation.Intraday20min);
				ourAllAggregations.Add(Aggregation.Intraday30min);
				ourAllAggregations.Add(Aggregation.Intraday60min);
				ourAllAggregations.Add(Aggregation.Daily);
				ourAllAggregations.Add(Aggregation.Weekly);
				ourAllAggregations.Add(Aggregation.Monthly);
				if ( EnablementsHandler.Instance.DisplayQSAAggregations ) {
					ourAllAggregations.Add(Aggregation.Quarterly);
					ourAllAggregations.Add(Aggregation.Semiannually);
					ourAllAggregations.Add(Aggregation.Annually);
				}
			}

			return ourAllAggregations;
		}

		private MenuItem CreateAggregationsMenuItem() {
			MenuItem res = new MenuItem("Time Period");

			// Each entry is labelled with the aggregation's ToString() and shares one click
			// handler. Only the entry equal to the chart's current aggregation is checked, so an
			// aggregation outside the list leaves every entry unchecked.
			Aggregation currentAggregation = myChartControl.Chart.SimpleTimeSeriesProperties.Aggregation;

			foreach ( Aggregation agg in GetAllAggregations() ) {
				MenuItem miti = new MenuItemWithErrorHandling(agg.ToString(), new EventHandler(OnAggregationSelectedFromContextMenu));
				if ( agg == currentAggregation ) miti.Checked = true;
				res.MenuItems.Add(miti);
			}
			return res;
		}
		#endregion 


		#region Other menu

		//
		// abbreviate headers
		//
		private MenuItem CreateAbbreviateHeadersMenuItem() {
			myAbbreviateHeadersContextMenuItem.Checked = myChartControl.Chart.AbbreviateHeaderText;
			return myAbbreviateHeadersContextMenuItem;
		}
		private void OnToggleAbbreviateHeaders(object sender, EventArgs args) {
			// Routed through the undo buffer so the toggle can be undone. The item's Checked state
			// is re-read from the chart the next time the menu is built.
			UndoBuffer.Get.Execute(new ToggleAbbreviateHeaders(myChartControl.Chart));
		}

		private MenuItem CreateShowSymbolDescriptionsMenuItem() {
			myShowDescriptionsContextMenuItem.Checked = myChartControl.Chart.ShowSymbolDescriptions;
			return myShowDescriptionsContextMenuItem;
		}
		private void OnToggleShowDescriptions(object sender, EventArgs args) {
			// Same undoable pattern as the header toggle, applied to the symbol-description
			// setting.
			UndoBuffer.Get.Execute(new ToggleShowDescriptions(myChartControl.Chart));
		}

		//
		// goto last time
		//
		private MenuItem CreateGotoLastTimeMenuItem() {
			// Checked shows whether the time scale currently sits on the last bar, and it is
			// recomputed each time the menu is built.
			myGoToLastTimeContextMenuItem.Checked = myChartControl.Chart.TimeScale.IsPositionedOnLastBar();
			return myGoToLastTimeContextMenuItem;
		}

		//
		// properties
		//
		private MenuItem CreatePropertiesMenuItem(LayerObject layerObject) {
			// A null layer object still produces an item, labelled "Modify object..." and
			// disabled. The item is enabled when the object itself has a properties dialog, or
			// when it holds exactly one visual object that does. With two or more visual objects
			// it stays disabled.
			string objectString = ( layerObject == null ? "object" : layerObject.GetLongName() );
			MenuItem res = new MenuItemWithErrorHandling("Modify " + objectString + "...", 
				new EventHandler(new LayerObjectHandler(new LayerObjectFunction(OpeningObjectWithAPropertiesDialog), 
				layerObject).Handler));
			res.Enabled = layerObject != null && ( layerObject is ObjectWithAPropertiesDialog ||
				( layerObject.GetVisualObjects().Length == 1 && 
					layerObject.GetVisualObjects()[0] is ObjectWithAPropertiesDialog ) );
			
			return res;
		}

		private MenuItem CreateDisplaySettingsMenuItem() {
			return myDisplaySettingsContextMenuItem;
		}


		#endregion


		#region Template things
		private MenuItem CreateApplyTemplateMenuItem() {
			// Apply is disabled when the user has saved no templates. The save and manage items
			// below are returned unchanged.
			myApplyTemplateContextMenuItem.Enabled = ChartsTemplate.UserTemplates.Count > 0;
			return myApplyTemplateContextMenuItem;
		}


		private MenuItem CreateSaveAsTemplateMenuItem() {
			return mySaveAsTemplateContextMenuItem;
		}


		private MenuItem CreateManageTemplatesMenuItem() {
			return myManageTemplatesContextMenuItem;
		}
		#endregion


		#region AvalancheForm things

		private MenuItem[] GetWindowSpecificMenuItems() { 
			// Delegates to the shared fetcher, passing this window so the items can act on it.
			return AvalancheFormMenuItems.MenuItemFetcher(this); 
		}
		#endregion 


		#region Plot-specific menu items
		private MenuItem CreateChangePlotStyleMenuItem(PlotOwner plotOwner) {
			MenuItem res = new MenuItem("Change Plot Style");

			// A null owner gives a disabled, empty submenu. Otherwise there is one entry per
			// compatible style, each with its own action capturing the owner and style, and the
			// current style is checked. An empty CompatiblePlotStyles array leaves the submenu
			// enabled but empty.
			if ( plotOwner == null ) {
				res.Enabled = false;
			} else {
				PlotStyle[] plotStyles = plotOwner.CompatiblePlotStyles;
				foreach ( PlotStyle plotStyle in plotStyles ) {
					MenuItem item = new MenuItemWithErrorHandling(plotStyle.Name, 
						new EventHandler(new ChangePlotStyleAction(plotOwner, plotStyle).OnMenuOptionSelected));
					if ( plotOwner.PlotStyle == plotStyle ) item.Checked = true;
					res.MenuItems.Add(item);
				}
			}

			return res;
		}
		#endregion


		#region Color things

		private MenuItem CreateChangeColorMenuItem(Colored colored) {
			MenuItem res = new MenuItem("Change Color");

			// Disabled when no object is given or when the object reports that it is not colored.
			if ( colored == null || !colored.IsColored ) res.Enabled = false;
			else {
				// The palette holds 48 swatches in eight runs of six, one run per row of the
				// initializer.
				Color[] allColors = new Color[48] {
				   Color.FromArgb(255, 255, 255), Color.FromArgb(224, 224, 224), Color.FromArgb(192, 192, 192), 
				   Color.FromArgb(128, 128, 128), Color.FromArgb(64, 64, 64),    Color.FromArgb(0, 0, 0), 

				   Color.FromArgb(255, 192, 192), Color.FromArgb(255, 128, 128), Color.FromArgb(255, 0, 0), 
				   Color.FromArgb(192, 0, 0),     Color.FromArgb(128, 0, 0),     Color.FromArgb(64, 0, 0), 

				   Color.FromArgb(255, 224, 192), Color.FromArgb(255, 192, 128), Color.FromArgb(255, 128, 0), 
				   Color.FromArgb(192, 64, 0),    Color.FromArgb(128, 64, 0),    Color.FromArgb(128, 64, 64), 

				   Color.FromArgb(255, 255, 192), Color.FromArgb(255, 255, 128), Color.FromArgb(255, 255, 0), 
				   Color.FromArgb(192, 192, 0),   Color.FromArgb(128, 128, 0),   Color.FromArgb(64, 64, 0),

				   Color.FromArgb(192, 255, 192), Color.FromArgb(128, 255, 128), Color.FromArgb(0, 255, 0), 
				   Color.FromArgb(0, 192, 0),     Color.FromArgb(0, 128, 0),     Color.FromArgb(0, 64, 0), 

				   Color.FromArgb(192, 255, 255), Color.FromArgb(128, 255, 255), Color.FromArgb(0, 255, 255), 
				   Color.FromArgb(0, 192, 192),   Color.FromArgb(0, 128, 128),   Color.FromArgb(0, 64, 64), 

				   Color.FromArgb(192, 192, 255), Color.FromArgb(128, 128, 255), Color.FromArgb(0, 0, 255), 
				   Color.FromArgb(0, 0, 192),     Color.FromArgb(0, 0, 128),     Color.FromArgb(0, 0, 64), 

				   Color.FromArgb(255, 192, 255), Color.FromArgb(255, 128, 255), Color.FromArgb(255, 0, 255), 
				   Color.FromArgb(192, 0, 192),   Color.FromArgb(128, 0, 128),   Color.FromArgb(64, 0, 64)
				};

				int i = 0;
				foreach ( Color color in allColors ) {
					// The text is the color's ARGB value as a decimal integer. For example, white
					// (255,255,255) has alpha 255, so ToArgb gives 0xFFFFFFFF and the text is
					// "-1". The item is owner-drawn through the measure and draw handlers.
					MenuItem it = new MenuItemWithErrorHandling(color.ToArgb().ToString(), 
						new EventHandler(OnColorSelectedFromContextMenu));
					it.OwnerDraw = true;
					it.MeasureItem += new MeasureItemEventHandler(MeasureItemEventHandler);
					it.DrawItem += new DrawItemEventHandler(DrawColorItemEventHandler);
					// Break starts a new column before items 0, 6, 12 and so on up to 42. The
					// palette therefore appears as eight columns of six, one column per run above.
					it.Break = i++ % 6 == 0;
					res.MenuItems.Add(it);
				}
			}

			return res;
		}
		#endregion
	}
}
