/*
 * Wires the forward-curves window's toolbar, symbol entry box and chart context menus to undoable
 * chart edits. BuildToolbars creates named toolbar proxies and hooks up their events. The symbol
 * box's Enter key, dropdown commit and symbol picker all lead to OnSymbolEntryCommitted, which
 * prefers the Change action over Add. Typed text starts an autocomplete search whose results are
 * accepted only while they still match the box, and the mySubscribedToACEvents flag keeps the
 * result handler attached at most once. Adds, color and font-size changes, study creation and
 * property edits all go through UndoBuffer.Get or the chart's ExecuteAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility;


namespace Avalanche.Application.Charts {
	public partial class ForwardCurvesWindow: AvalancheFormBase, DalleZo.Avalanche.PlugIn.EditMenuUpdater,
		ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader,
		ISymbolEditReplacer {

		#region PropertiesDialog support
		/// <summary>
		/// Shows the properties dialog of a chart object and turns a study's dialog result into one
		/// named composite undo step; results of any other type are ignored.
		/// </summary>
		private void ProcessObjectProperties(ObjectWithAPropertiesDialog objectWithAPropertiesDialog) {

			// The cast assumes every object passed in is also a LayerObject; anything else throws
			// InvalidCastException here.
			LayerObject studyOrSymbol = (LayerObject)objectWithAPropertiesDialog;
			ObjectWithAPropertiesDialogArgument propertiesDialogArgument = null;
			// Only studies get a dialog argument, built from the template's GUID check, the chart
			// and the expression validator; every other object's dialog receives null.
			if (objectWithAPropertiesDialog is Study)
				propertiesDialogArgument = new Study.StudyPropertiesDialogArgument(
				new StudyTemplateCollectionContainsGuid(ChartsTemplate.StudyTemplates.ContainsGuid),
				myChartControl.Chart, new Study.ValidateExpressionAndShowHint(ValidateExpression));

			ObjectWithAPropertiesDialogResult result = objectWithAPropertiesDialog.ShowPropertiesDialog(
				studyOrSymbol.Layer.LayerGroup.Host, propertiesDialogArgument);

			if (result is Study.StudyPropertiesDialogResult) {
				Study study = (Study)studyOrSymbol;
				// Everything executed up to EndCompositeAction is grouped, so one undo reverts the
				// property changes, the data-source change and any changed defaults together.
				UndoBuffer.Get.BeginCompositeAction("Change Study Properties");
				// The same symbol-box refresh action is executed first and last in the group, so
				// it sits at both ends of the property changes.
				UndoBuffer.Get.Execute(new UpdateSymbolTextBoxAction(this));
				Study.StudyPropertiesDialogResult studyPropertiesDialogResult = (Study.StudyPropertiesDialogResult)result;
				UserAction haveToNotifyStudyAction = null;
				// A held property action means the study's data source was changed; the action is
				// built now, with CreateChartDataSourceFromExpression turning an expression into a
				// chart data source.
				if (studyPropertiesDialogResult.HeldPropertyAction != null) {
					Study.ChangeDataSourcePropertyHolder heldPropertyAction = (Study.ChangeDataSourcePropertyHolder)
						studyPropertiesDialogResult.HeldPropertyAction;
					haveToNotifyStudyAction = heldPropertyAction.GetAction(
						new Study.ProvideChartDataSourceFromExpression(CreateChartDataSourceFromExpression));
				}
				// Three cases reach the study. With only a dialog action, it is wrapped alone.
				// With both actions, they are wrapped together as dialog action then data-source
				// action. With only a data-source action, that is wrapped alone. With neither, no
				// notify action runs at all.
				if (studyPropertiesDialogResult.Action != null) {
					if (haveToNotifyStudyAction == null) {
						Study.NotifyStudyOfChangedInputsAction notifyStudyOfChangedInputsAction = new
							Study.NotifyStudyOfChangedInputsAction(study, studyPropertiesDialogResult.Action,
							"Change Study Properties");
						UndoBuffer.Get.Execute(notifyStudyOfChangedInputsAction);
					} else {
						// Order matters: the dialog's own changes run before the data-source
						// change inside the composite.
						UserAction[] compositeActions = new UserAction[2] { studyPropertiesDialogResult.Action, haveToNotifyStudyAction };
						CompositeAction2 compositeAction = new CompositeAction2(compositeActions, "Change Study Properties");
						Study.NotifyStudyOfChangedInputsAction notifyStudyOfChangedInputsAction = new Study.NotifyStudyOfChangedInputsAction(
							study, compositeAction, "Change Study Properties");
						UndoBuffer.Get.Execute(notifyStudyOfChangedInputsAction);
					}
				} else if (haveToNotifyStudyAction != null) {
					Study.NotifyStudyOfChangedInputsAction notifyStudyOfChangedInputsAction = new Study.NotifyStudyOfChangedInputsAction(
						study, haveToNotifyStudyAction, "Change Study Properties");
					UndoBuffer.Get.Execute(notifyStudyOfChangedInputsAction);
				}
				// Each changed default property value becomes its own template action in the same
				// group, so defaults are undone together with the study change.
				foreach (Study.PropertyDefaultValueChanged changedDefault in studyPropertiesDialogResult.GetAllDefaultPropertyValueChanges()) {
					UserAction changeDefaultAction = ChartsTemplate.GetChangeDefaultPropertyAction(changedDefault);
					UndoBuffer.Get.Execute(changeDefaultAction);
				}
				UndoBuffer.Get.Execute(new UpdateSymbolTextBoxAction(this));
				// The group's undo label says whether template defaults changed as well.
				UndoBuffer.Get.EndCompositeAction(studyPropertiesDialogResult.AreThereAnyDefaultPropertyValueChanges() ?
					"Change Study Properties and defaults" : "Change Study Properties");
			}
		}
		#endregion
		
		#region Handler for mneuItem.MeasureItem event
		/// <summary>
		/// Sizes each color menu item to the width and height of the text "xx" in the form's font,
		/// giving small swatches that scale with that font.
		/// </summary>
		private void MeasureItemEventHandler(object sender, MeasureItemEventArgs e) {
			SizeF sizeF = e.Graphics.MeasureString("xx", Font);
			e.ItemHeight = (int)sizeF.Height;
			e.ItemWidth = (int)sizeF.Width;
		}
		#endregion

		#region Handler for mneuItem.DrawItem event
		/// <summary>
		/// Owner-draws a color menu item whose Text holds the color as a signed 32-bit ARGB
		/// integer; non-numeric text makes Int32.Parse throw.
		/// </summary>
		private void DrawColorItemEventHandler(object sender, DrawItemEventArgs e) {
			int color = Int32.Parse((sender as MenuItem).Text);
			Color c = Color.FromArgb(color);
			bool sel = ((e.State & DrawItemState.Selected) != 0);
			using (Brush brush = new SolidBrush(c))
				e.Graphics.FillRectangle(brush, e.Bounds);
			// A selected item gets a 2-pixel hatched frame in the form's fore and back colors; an
			// unselected one gets a frame in BackColor, which keeps a gap between adjacent
			// swatches.
			using (Pen pen = sel ? new Pen(new HatchBrush(HatchStyle.DarkDownwardDiagonal, ForeColor, BackColor), 2)
				: new Pen(BackColor)) {
				// Inset alignment keeps the frame inside e.Bounds, so it is not clipped by
				// neighboring items.
				pen.Alignment = PenAlignment.Inset;
				e.Graphics.DrawRectangle(pen, e.Bounds);
			}
		}
		#endregion

		#region GriuView context menu's color selection
		/// <summary>
		/// Applies the color encoded in the clicked item's Text to the selected chart object, if it
		/// is colored itself or holds a colored part.
		/// </summary>
		private void OnColorSelectedFromContextMenu(object sender, System.EventArgs args) {
			int color = Int32.Parse((sender as MenuItem).Text);
			Color pickedColor = Color.FromArgb(color);

			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;

			Colored colored = null;
			if (selectedObject is Colored)
				colored = (Colored)selectedObject;
			else if (selectedObject is WithColored)
				colored = ((WithColored)selectedObject).Colored;

			// No undo step is recorded when nothing colorable is selected or the color is
			// unchanged; the old color is passed so undo can restore it.
			if (colored != null && colored.Color != pickedColor)
				UndoBuffer.Get.Execute(new ChangeColorAction(colored, pickedColor, colored.Color));
		}
		#endregion

		#region GriuView context menu's font size selection
		/// <summary>
		/// Same pattern for font size: the item's Text is the size, and an undo step is recorded
		/// only for a font-sizeable selection whose size differs.
		/// </summary>
		private void OnFontSizeSelectedFromContextMenu(object sender, EventArgs args) {
			int size = Int32.Parse((sender as MenuItem).Text);
			object selectedObject = myChartControl.Chart.SelectionManager.SelectedObject;
			if (selectedObject is FontSizeable) {
				FontSizeable fontSizeable = selectedObject as FontSizeable;
				if (fontSizeable.FontSize != size)
					UndoBuffer.Get.Execute(new ChangeFontSizeAction(fontSizeable, size, fontSizeable.FontSize));
			}
		}
		#endregion

		#region Build Toolbars
		/// <summary>
		/// Creates every toolbar item proxy by its string name, hooks its events and stores the
		/// whole set in myProxies. The names are the lookup keys, and OnStudyButtonClick relies on
		/// the "Study." prefix used below.
		/// </summary>
		private void BuildToolbars() {
			ArrayList proxies = new ArrayList();
			mySymbolEntryField = new LorleZo.ToolbarAutoCompleteTextBoxProxy("SymbolEntryComboBox");
			myPickSymbolButton = new LorleZo.ToolbarButtonProxy("PickSymbolButton");
			myAddButton = new LorleZo.ToolbarDropDownButtonProxy("ForwardCurve.AddDropDownNutton");
			myChangeButton = new LorleZo.ToolbarDropDownButtonProxy("ForwardCurve.ChangeDropDownButton");
			myAddCurvesButton = new LorleZo.ToolbarDropDownButtonProxy("ForwardCurve.AddCurvesDropDownButton");
			myAddSpreadsButton = new LorleZo.ToolbarDropDownButtonProxy("ForwardCurve.AddSpreadsDropDownButton");
			myModifyButton = new LorleZo.ToolbarDropDownButtonProxy("ForwardCurve.ModifyDropDownButton");
			myDeleteButton = new LorleZo.ToolbarButtonProxy("ForwardCurve.DeleteButton");
			myBringToFrontButton = new LorleZo.ToolbarButtonProxy("ForwardCurve.BringToFrontButton");
			// Proxies are collected in this order: symbol tools, then plot controls, drawing
			// tools, the snap button, and study buttons last.
			proxies.AddRange(new LorleZo.IToolbarItemProxy[] {
					mySymbolEntryField,
					myPickSymbolButton,
					myAddButton,
					myChangeButton,
					myDeleteButton,
					myBringToFrontButton,
					myAddCurvesButton,
					myAddSpreadsButton,
					myModifyButton
			});
			mySymbolEntryField.TextChanged += new System.EventHandler(OnSymbolEntryTextChanged);
			mySymbolEntryField.TextChangedByUser += new System.EventHandler(OnSymbolEntryTextChangedByUser);
			mySymbolEntryField.ArrowRMBClick += new System.EventHandler(OnSymbolEntryField_ArrowRMBClick);
			mySymbolEntryField.EnterKeyPressed += new System.EventHandler(OnSymbolEntryField_EnterKeyPressed);
			myAddButton.Click += new System.EventHandler(OnAddButtonClicked);
			myAddButton.DropDown += new System.EventHandler(OnAddButtonDownArrowClicked);
			myAddCurvesButton.Click += new System.EventHandler(OnAddCurvesButtonClicked);
			myAddCurvesButton.DropDown += new System.EventHandler(OnAddCurvesButtonDownArrowClicked);
			myAddSpreadsButton.Click += new System.EventHandler(OnAddSpreadsButtonClicked);
			myAddSpreadsButton.DropDown += new System.EventHandler(OnAddSpreadsButtonDownArrowClicked);
			myChangeButton.Click += new System.EventHandler(OnChangeButtonClicked);
			// For Change, Modify, plot style and cursor tracking, clicking the button body and
			// clicking its arrow run the same handler.
			myChangeButton.DropDown += new System.EventHandler(OnChangeButtonClicked);
			myModifyButton.Click += new System.EventHandler(OnModifyButtonClicked);
			myModifyButton.DropDown += new System.EventHandler(OnModifyButtonClicked);
			myDeleteButton.Click += new System.EventHandler(OnDeleteButtonClicked);
			mySymbolEntryField.KeyPress += new System.Windows.Forms.KeyPressEventHandler(OnSymbolTextBoxKeyPress);
			mySymbolEntryField.SelectionChangeCommitted +=new EventHandler(OnSymbolChangeCommitted);
			myBringToFrontButton.Click += new System.EventHandler(OnBringToTop);
			myPickSymbolButton.Click += new System.EventHandler(OnPickSymbol);

			myCursorTrackButton = new LorleZo.ToolbarDropDownButtonProxy("ForwardCurve.CursorTrackDropDownButton");
			myPlotStyleButton = new LorleZo.ToolbarDropDownButtonProxy("ForwardCurve.PlotStyleDropDownButton");
			myColorPicker = new LorleZo.ToolbarColorPickerProxy("ForwardCurve.ColorPicker");
			proxies.AddRange(new LorleZo.IToolbarItemProxy[] {
					myCursorTrackButton,
					myPlotStyleButton,
					myColorPicker
			});
			myPlotStyleButton.Click += new System.EventHandler(OnPlotStyleButtonPressed);
			myPlotStyleButton.DropDown += new System.EventHandler(OnPlotStyleButtonPressed);
			myCursorTrackButton.Click += new System.EventHandler(OnCursorTrackButtonPressed);
			myCursorTrackButton.DropDown += new System.EventHandler(OnCursorTrackButtonPressed);
			myColorPicker.ColorChanged += new LorleZo.ColorChangedHandler(OnNewColorPickerColor);

			// One button is made per chart tool template; page-wide and sticky tracking tools get
			// their own handlers and all others share BasicOnCheckedChange.
			ChartToolTemplate[] chartToolTemplates = PlugInManager.Instance.StretchedChartCompatibleChartToolTemplates;
			myDrawingToolbarButtons = new LorleZo.ToolbarButtonProxy[chartToolTemplates.Length];
			int index = 0;
			foreach (ChartToolTemplate chartToolTemplate in chartToolTemplates) {
				LorleZo.ToolbarButtonProxy button = new LorleZo.ToolbarButtonProxy(
					"ForwardCurve.DrawingTool." + chartToolTemplate.Name);
				if (chartToolTemplate is PageWideTrackingToolTemplate)
					button.Click += new EventHandler(OnGlobalTracking);
				else if (chartToolTemplate is StickyTrackingToolTemplate)
					button.Click += new EventHandler(OnStickyTracking);
				else
					button.Click += new EventHandler(BasicOnCheckedChange);

				myDrawingToolbarButtons[index++] = button;
			}
			proxies.AddRange(myDrawingToolbarButtons);
			mySnapOptionButton = new LorleZo.ToolbarButtonProxy("ForwardCurve.DrawingTool.SnapButton");
			proxies.Add(mySnapOptionButton);
			mySnapOptionButton.CheckedChanged += new EventHandler(OnSnapButtonCheckedChanged);

			{
				// One button per study creator, named "Study." plus the creator's unique name; all
				// share OnStudyButtonClick.
				StudyCreator[] studyCreators = ChartsTemplate.GetStudyCreators();
				myStudyButtons = new LorleZo.ToolbarButtonProxy[studyCreators.Length];
				index = 0;
				foreach (StudyCreator sc in studyCreators) {
					LorleZo.ToolbarButtonProxy button = new LorleZo.ToolbarButtonProxy("Study." + sc.GetUniqueName());
					button.Click += new EventHandler(OnStudyButtonClick);
					myStudyButtons[index++] = button;
				}

				proxies.AddRange(myStudyButtons);

				myProxies =
					(LorleZo.IToolbarItemProxy[])proxies.ToArray(typeof(LorleZo.IToolbarItemProxy));
			}
		}
		
		/// <summary>
		/// Recovers the study name by stripping the "Study." prefix from the clicked item's name,
		/// e.g. "Study.X" gives "X", then executes the action of each applicable factory with that
		/// unique name and records it in the recent list.
		/// </summary>
		private void OnStudyButtonClick(object sender, EventArgs args) {
			LorleZo.IToolbarItem toolbarItem = sender as LorleZo.IToolbarItem;
			if (toolbarItem != null) {
				string uniqueName = toolbarItem.Name.Substring("Study.".Length);
				foreach (StudyFactory studyFactory in GetApplicableStudies()) {
					// There is no break, so two factories sharing a unique name would both run; a
					// name with no applicable factory does nothing.
					if (studyFactory.UniqueName.Equals(uniqueName)) {
						UndoBuffer.Get.Execute(studyFactory.GetAction());
						AddNameToRecentStudies(studyFactory.Description);
					}
				}
			}
		}
		#endregion

		#region Context menu's Bring To Top
		private void OnBringToTop(object sender, EventArgs args) {
			BringToTopObjectAction();
		}
		#endregion

		#region Handle extended controls' events
		/// <summary>
		/// Right-clicking the box's arrow opens the autocomplete settings just under the control,
		/// 12 pixels in from its right edge, and registers the callback for a search-mode change.
		/// </summary>
		private void OnSymbolEntryField_ArrowRMBClick(object sender, EventArgs e) {
			SymbolsAutoComplete.Instance.SearchTypeChanged = new VoidFunction(OnACSearchTypeChanged);
			SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(sender as Control,
				new Point(((Control)sender).Width - 12, ((Control)sender).Height));
		}

		/// <summary>
		/// After a mode change, the box adopts the new lookup mode; if searching is on (mode above
		/// zero) and the box has text, the query is re-sent at once.
		/// </summary>
		private void OnACSearchTypeChanged() {
			mySymbolEntryField.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0 &&
					mySymbolEntryField.Text.Length > 0)
				OnSymbolEntryTextChangedByUser(null, null);
		}

        /// <summary>
        /// Opens the symbol chooser seeded with the current text; a cancelled choice returns
        /// nothing and leaves the box alone, otherwise only the first symbol is used and committed.
        /// </summary>
        private void OnPickSymbol(object sender, EventArgs args) {
            string[] chosenSymbols = SymbolChoice.Choose(myKit, this, new Point(0, 0),
                new SymbolName(mySymbolEntryField.Text), false/*single*/, false/*sector*/, true/*exchange = all sources*/, true/*forForwardCurve*/);
            if (chosenSymbols.Length == 0)
                return;
            mySymbolEntryField.Text = chosenSymbols[0];
            OnSymbolEntryCommitted();
        }

		private void OnSymbolChangeCommitted(object sender, EventArgs e) {
			mySymbolEntryField.Text = (string)mySymbolEntryField.SelectedItem;
			OnSymbolEntryCommitted();
		}

		/// <summary>
		/// Drops stale results: the keyword must equal the box text after trimming and upper-casing
		/// (" cl " matches "CL"), and the search type must still be the current mode; empty or null
		/// results never replace the list.
		/// </summary>
		private void OnAutoCompleteSearchDone(string keyword, int searchType, AutoCompleteSymbol[] symbols) {
			if (symbols != null && symbols.Length > 0 &&
				keyword == mySymbolEntryField.Text.Trim().ToUpperInvariant()
				&& searchType == SymbolsAutoComplete.Instance.CurrentSearchMode) {
				mySymbolEntryField.LookupList = symbols;
			}
		}
		#endregion

		#region Symbol Text box's keystroke handling
		/// <summary>
		/// Enter commits the entry. Escape returns focus to each stored scale or layer-group
		/// control that is set, clears those references and stops listening for autocomplete
		/// results.
		/// </summary>
		private void OnSymbolTextBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs args) {
			if (args.KeyChar == '\r')  // ENTER key
            {
				args.Handled = true;
				OnSymbolEntryCommitted();
			} else if (args.KeyChar == (char)(Keys.Escape)) {
				args.Handled = true;
				if (myVScale != null) {
					myVScale.Focus();
					myVScale = null;
				}
				if (myTScale != null) {
                    myTScale.Focus();
					myTScale = null;
                }
				if (myLGroup != null) {
					myLGroup.Focus();
					myLGroup = null;
				}
				if (mySubscribedToACEvents) {
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
					mySubscribedToACEvents = false;
				}
			}
		}

		/// <summary>
		/// Shared commit path for Enter, dropdown selection and the symbol picker. It detaches from
		/// autocomplete, records the text as most recently used, then replaces the selected object
		/// if Change is enabled, else adds if Add is enabled, else does nothing.
		/// </summary>
		private void OnSymbolEntryCommitted() {
			if (mySubscribedToACEvents) {
				SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
				mySubscribedToACEvents = false;
			}
			mySymbolEntryField.SetMRUItem(mySymbolEntryField.Text);
			if (myChangeButton.Enabled)
				OnChangeButtonClicked(myChangeButton, System.EventArgs.Empty);
			else if (myAddButton.Enabled)
				OnAddButtonClicked(myAddButton, System.EventArgs.Empty);
		}
		#endregion
		
		/// <summary>
		/// Activation and deactivation both invalidate the layer groups so they repaint for the new
		/// active state.
		/// </summary>
		public override void onActivate(System.Windows.Forms.Form parent) {
			TriggerLayerGroupsInvalidation();
		}

		public override void onDeactivate(System.Windows.Forms.Form parent) {
			TriggerLayerGroupsInvalidation();
		}

		#region Initial updates on Symbol's textbox
		/// <summary>
		/// Selects the chart's placeholder symbol, if there is one, so a committed entry can
		/// replace it. The found flag ends all three loops at the first match, and the entry box
		/// gets focus either way.
		/// </summary>
		public override void DoDefaultInit() {
			bool found = false;
			foreach (Pane pane in Chart.Chart.Panes) {
				foreach (Layer layer in pane.LayerGroup.Layers) {
					foreach (LayerObject layerObject in layer.LayerObjects) {
						if (layerObject is ChartDataSourceProvider) {
							ChartDataSourceProvider chartDataSourceProvider =
								(ChartDataSourceProvider)layerObject;
							if (chartDataSourceProvider is Symbol &&
								((Symbol)chartDataSourceProvider).IsPlaceholder) {
								myChartControl.Chart.SelectionManager.SelectedObject = layerObject;
								found = true;
								break;
							}
						}
					}
					if (found)
						break;
				}
				if (found)
					break;
			}
			mySymbolEntryField.Focus();
		}
	
		/// <summary>
		/// Any text change, by code or user, recomputes which toolbar buttons and menu items are
		/// enabled.
		/// </summary>
		private void OnSymbolEntryTextChanged(object sender, EventArgs e) {
			UpdateToolbarAndMenuEnablements();
		}
		#endregion

		/// <summary>
		/// Only user typing starts a search, and only when autocomplete is on. The flag keeps
		/// OnAutoCompleteSearchDone from being subscribed twice; each change queues a query for the
		/// current text.
		/// </summary>
		private void OnSymbolEntryTextChangedByUser(object sender, EventArgs e) {
			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0) {
				if (!mySubscribedToACEvents) {
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone +=
						new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
					mySubscribedToACEvents = true;
				}
				SymbolsAutoComplete.Instance.AddQuery(mySymbolEntryField.Text);
			}
		}

		private void OnSymbolEntryField_EnterKeyPressed(object sender, EventArgs e) {
			OnSymbolEntryCommitted();
		}

		#region Handle ADD button and its DropDown
		private void OnAddToNewPane(object sender, EventArgs e) {
			OnAddButtonClicked(DefaultAddOption.NewPane);
		}

		/// <summary>
		/// The plain Add, Add Curves and Add Spreads clicks use the chart's default add option; the
		/// "to new pane" handlers force NewPane.
		/// </summary>
		private void OnAddButtonClicked(object sender, EventArgs e) {
			OnAddButtonClicked(myChartControl.Chart.ChartColors.DefaultAddOption);
		}
		#endregion

		#region Handle ADD CURVES button and its DropDown
		private void OnAddCurvesToNewPane(object sender, EventArgs e) {
			OnAddCurvesButtonClicked(DefaultAddOption.NewPane);
		}

		private void OnAddCurvesButtonClicked(object sender, EventArgs e) {
			OnAddCurvesButtonClicked(myChartControl.Chart.ChartColors.DefaultAddOption);
		}
		#endregion

		#region Handle ADD SPREADS button and its DropDown
		private void OnAddSpreadsToNewPane(object sender, EventArgs e) {
			OnAddSpreadsButtonClicked(DefaultAddOption.NewPane);
		}

		private void OnAddSpreadsButtonClicked(object sender, EventArgs e) {
			OnAddSpreadsButtonClicked(myChartControl.Chart.ChartColors.DefaultAddOption);
		}
		#endregion

		#region Add button and its dropdown
		/// <summary>
		/// Validates and normalizes the typed expression, writes the corrected text back into the
		/// box, and stops if it is invalid.
		/// </summary>
		private void OnAddButtonClicked(DefaultAddOption addOption) {

			string expressionString = mySymbolEntryField.Text;
			bool invalid = !InputValidator.UpdateValidateAndShowHint(myKit,
				ref expressionString, PreferWhat.Credit,
				mySymbolEntryField.CurrentTextBox);
			if (mySymbolEntryField.Text != expressionString)
				mySymbolEntryField.Text = expressionString;
			if (invalid)
				return;

			// Get an empty layer for this Symbol or create one
			Layer layer = (addOption == DefaultAddOption.NewPane) ?
				myChartControl.Chart.FindEmptyLayerInNewPane() :
				(Layer)((Pane)myChartControl.Chart.Panes[0]).LayerGroup.Layers[0];

			SerializedSaveable serializedSaveable;
			try
			{
				// The color comes from the target layer group when one is known, otherwise from
				// the new-pane palette; plot-style defaults come from the template.
				serializedSaveable =
					CreateAndPackageLayerObjectFromExpression(expressionString, (layer != null) ? layer.LayerGroup.GetGoodObjectColorWithAlternate() : GetNewPaneObjectColorWithAlternate(),
					ChartsTemplate.GetPlotStyleDefaults());

				switch (addOption) {
					// For NewPane, an existing empty layer found in a new pane is reused; if none
					// is found, a new pane is created.
					case DefaultAddOption.NewPane:
						if (layer != null)
							myChartControl.Chart.ExecuteAction(new AddNewObjectToExistingLayerAction(layer, serializedSaveable,
								expressionString, true, myKit, myChartControl.Chart.TimeSeriesProperties), layer.ValueScale);
						else
							myChartControl.Chart.ExecuteAction(new AddNewObjectToNewPaneAction(myChartControl.Chart,
								serializedSaveable, expressionString, true, myKit, myChartControl.Chart.TimeSeriesProperties));
						break;
					case DefaultAddOption.Superpose:
						// Superpose overlays the object on the chart, passing 0 as the position
						// argument.
						myChartControl.Chart.ExecuteAction(new AddNewObjectAsOverlayAction(myChartControl.Chart, serializedSaveable, expressionString, 0,
							true, myKit, myChartControl.Chart.TimeSeriesProperties));
						break;
					case DefaultAddOption.ExistingPane:
						// ExistingPane always targets the first layer of the first pane.
						myChartControl.Chart.ExecuteAction(new AddNewObjectToExistingLayerAction(layer, serializedSaveable, expressionString, true, myKit,
							myChartControl.Chart.TimeSeriesProperties));
						break;
				}
				// Selecting the text after a successful add lets the next symbol be typed straight
				// over it.
				mySymbolEntryField.SelectAll();
			}
            catch (ExpressionException ex)
            {
				// Expression errors show a hint at the failing column; any other exception shows
				// its message at position 0, and only when a text box is currently available.
				LorleZo.ToolbarAutoCompleteTextBox tb = mySymbolEntryField.CurrentTextBox;
				if (tb != null)
					InputValidator.ShowHint(expressionString, ex.InputPosition.Column, ex.Message, true, tb);
			}
            catch (Exception ex)
            {
				LorleZo.ToolbarAutoCompleteTextBox tb = mySymbolEntryField.CurrentTextBox;
				if (tb != null)
					InputValidator.ShowHint(expressionString, 0, ex.Message, true, tb);
			}
		}
		#endregion

		#region Handle Add button and its dropdown
		/// <summary>
		/// Searches the chart's layer groups for a layer whose GenerationSettings is null, or for
		/// NewPane an empty layer in a new pane. It then maps the option to DoAddCurves: a found
		/// layer means an existing-pane add with -1, NewPane without one makes a new pane, and
		/// Superpose or ExistingPane without a layer overlays at 0.
		/// </summary>
		private void OnAddCurvesButtonClicked(DefaultAddOption addOption) {
			Layer layer = null;
			if (addOption == DefaultAddOption.NewPane)
				layer = myChartControl.Chart.FindEmptyLayerInNewPane();
			else {
				foreach (LayerGroup layerGroup in myChartControl.Chart.LayerGroups)
					foreach (Layer lay in layerGroup.Layers)
						if (lay.GenerationSettings == null) {
							layer = lay;
							break;
						}
			}

			switch (addOption) {
				case DefaultAddOption.NewPane:
					if (layer != null)
						DoAddCurves(DefaultAddOption.ExistingPane, layer, -1);
					else
						DoAddCurves(DefaultAddOption.NewPane, null, -1);
					break;
				case DefaultAddOption.Superpose:
					DoAddCurves(DefaultAddOption.Superpose, null, 0);
					break;
				case DefaultAddOption.ExistingPane:
					if (layer != null)
						DoAddCurves(DefaultAddOption.ExistingPane, layer, -1);
					else
						DoAddCurves(DefaultAddOption.Superpose, null, 0);
					break;
			}
		}
		#endregion
	}
}
