/*
 * Builds the chart window's toolbar item proxies, hooks their events to handlers, and turns symbol
 * text into chart objects. BuildToolbars assigns every proxy field used by the handlers below, so
 * it must run before any of them, and it reads myChartControl.Chart, which must already exist.
 * Symbol text flows from typing, autocomplete, the picker or the dropdown list into
 * OnSymbolEntryCommitted, which runs the Change or Add path depending on which button is enabled.
 * The handlers share mySubscribedToACEvents, which keeps at most one autocomplete subscription
 * alive. They also share myVScale, myTScale and myLGroup, which say where focus goes back to after
 * Escape or an aggregation entry. Chart edits go through the undo buffer or chart actions.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace Avalanche.Application.Charts
{
	public partial class ChartWindow : AvalancheFormBase,
		EditMenuUpdater, AddedToWorkspaceListener, ControlFix,
		DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader,
		DalleZo.Avalanche.ISymbolEditReplacer, DalleZo.Avalanche.ISymbolLinkReceiver,
		DalleZo.Avalanche.ISymbolLinkClient
	{
		#region ToolbarBuilding

		/// <summary>
		/// Creates each proxy and wires its handlers, then collects them all into myProxies. The
		/// order is the symbol-entry group, the cursor, plot-style and colour group, one button per
		/// drawing-tool template, zoom-out and snap, and then one button per study creator.
		/// </summary>
		private void BuildToolbars()
		{
			ArrayList _proxies = new ArrayList();
			// Symbol Expression Field
			mySymbolEntryField = new ToolbarAutoCompleteTextBoxProxy("SymbolEntryComboBox");
			myPickSymbolButton = new ToolbarButtonProxy("PickSymbolButton");
			myAddButton = new ToolbarDropDownButtonProxy("AddDropDownNutton");
			myChangeButton = new ToolbarDropDownButtonProxy("ChangeDropDownButton");
			myDeleteButton = new ToolbarButtonProxy("DeleteButton");

			// Aggregation
			myAggregationCombo = new ToolbarTextComboBoxProxy("AggregationComboBox");
			// Bring to Top
			myBringToFrontButton = new ToolbarButtonProxy("BringToFrontButton");
			// Compress/Expand
			myCompressButton = new ToolbarButtonProxy("CompressChartButton");
			myExpandButton = new ToolbarButtonProxy("ExpandChartButton");
			// Bring prices to left edge
			myGoToLastTimeButton = new ToolbarButtonProxy("GoToLastTimeButton");

			// The order in which proxies are added here is the order they keep in myProxies.
			_proxies.AddRange(new IToolbarItemProxy[] { mySymbolEntryField, myPickSymbolButton, myAddButton,
            myChangeButton, myDeleteButton, myAggregationCombo, myBringToFrontButton,
            myCompressButton, myExpandButton, myGoToLastTimeButton});

			mySymbolEntryField.TextChanged += new EventHandler(this.OnSymbolEntryTextChanged);
			mySymbolEntryField.TextChangedByUser += new EventHandler(this.OnSymbolEntryTextChangedByUser);
			mySymbolEntryField.EnterKeyPressed += new EventHandler(this.OnSymbolEntryField_EnterKeyPressed);
			mySymbolEntryField.ArrowRMBClick += new EventHandler(this.OnSymbolEntryField_ArrowRMBClick);
			myAddButton.Click += new EventHandler(this.OnAddButtonClicked);
			myAddButton.DropDown += new EventHandler(this.OnAddButtonDownArrowClicked);
			myChangeButton.Click += new EventHandler(this.OnChangeButtonClicked);
			// The drop-down arrow is wired to the same handler as a click, so both open the same
			// change behaviour; the plot-style and cursor-track buttons below do the same.
			myChangeButton.DropDown += new EventHandler(this.OnChangeButtonClicked);
			myDeleteButton.Click += new EventHandler(this.OnDeleteButtonClicked);
			mySymbolEntryField.KeyPress += new KeyPressEventHandler(OnSymbolTextBoxKeyPress);

			mySymbolEntryField.SelectionChangeCommitted += new EventHandler(OnSymbolChangeCommitted);

			// The combo is filled with the current aggregation before FitOptimalSize, so the
			// sizing takes that text into account.
			myAggregationCombo.Text = myChartControl.Chart.TimeSeriesProperties.Aggregation.ToString();
			myAggregationCombo.FitOptimalSize();
			myAggregationCombo.SelectionChangeCommitted += new EventHandler(OnAggregationEntered);
			myAggregationCombo.EnterKeyPressed += new EventHandler(OnAggregationComboEnterPressed);

			myBringToFrontButton.Click += new EventHandler(OnBringToTop);
			myPickSymbolButton.Click += new EventHandler(OnPickSymbol);
			myCompressButton.Click += new EventHandler(OnCompress);
			myExpandButton.Click += new EventHandler(OnExpand);
			myGoToLastTimeButton.Click += new EventHandler(GoToLastTime);

			// Cursor Tracking
			myCursorTrackButton = new ToolbarDropDownButtonProxy("CursorTrackDropDownButton");
			// Plot Style
			myPlotStyleButton = new ToolbarDropDownButtonProxy("PlotStyleDropDownButton");
			// Colormart Object Color Button
			myColorPicker = new ToolbarColorPickerProxy("ColorPicker");
			myAlternateColorPicker = new ToolbarColorPickerProxy("AlternateColorPicker");

			ToolbarButtonProxy _thisButton;

			_proxies.AddRange(new IToolbarItemProxy[] {myCursorTrackButton, myPlotStyleButton,
                           myColorPicker, myAlternateColorPicker});

			myPlotStyleButton.Click += new EventHandler(this.OnPlotStyleButtonPressed);
			myPlotStyleButton.DropDown += new EventHandler(this.OnPlotStyleButtonPressed);


			myCursorTrackButton.Click += new EventHandler(this.OnCursorTrackButtonPressed);
			myCursorTrackButton.DropDown += new EventHandler(this.OnCursorTrackButtonPressed);

			myColorPicker.ColorChanged += new ColorChangedHandler(this.OnNewColorPickerColor);
			myAlternateColorPicker.ColorChanged += new ColorChangedHandler(this.OnNewAlternateColorPickerColor);


			// drawing tools

			myDrawingToolbarButtons = new ToolbarButtonProxy[
			PlugInManager.Instance.ChartToolTemplates.Length];
			// Shared index into myDrawingToolbarButtons. It is reset and reused for the study
			// buttons.
			int count = 0;
			foreach (ChartToolTemplate template in PlugInManager.Instance.ChartToolTemplates)
			{
				_thisButton = new ToolbarButtonProxy("DrawingTool." + template.Name);
				// The type tests run in order, so a template that passes the page-wide test never
				// reaches the sticky test; every other template gets the generic checked-change
				// handler.
				if (template is PageWideTrackingToolTemplate)
				{
					_thisButton.Click += new EventHandler(this.OnGlobalTracking);
				}
				else if (template is StickyTrackingToolTemplate)
				{
					_thisButton.Click += new EventHandler(this.OnStickyTracking);
				}
				else
				{
					_thisButton.Click += new EventHandler(this.BasicOnCheckedChange);
				}
				myDrawingToolbarButtons[count++] = _thisButton;
			}
			_proxies.AddRange(myDrawingToolbarButtons);

			// Zoom Tool
			myZoomOutButton = new ToolbarButtonProxy("DrawingTool.ZoomOutButton");
			mySnapOptionButton = new ToolbarButtonProxy("DrawingTool.SnapButton");
			_proxies.Add(myZoomOutButton);
			_proxies.Add(mySnapOptionButton);

			// Snap starts from the static InactiveChartTool.Snap setting, and zoom-out starts
			// disabled.
			mySnapOptionButton.Checked = InactiveChartTool.Snap;
			myZoomOutButton.Click += new EventHandler(this.OnZoomOutButtonClick);
			myZoomOutButton.Enabled = false;
			mySnapOptionButton.CheckedChanged += new EventHandler(OnSnapButtonCheckedChanged);

			StudyCreator[] studyCreators = ChartsTemplate.GetStudyCreators();
			myStudyButtons = new ToolbarButtonProxy[studyCreators.Length];
			count = 0;
			ToolbarButtonProxy _studyButton;
			foreach (StudyCreator studyCreator in studyCreators)
			{
				// The button name is "Study." followed by the creator's unique name.
				// OnStudyButtonClick relies on this prefix to get the name back.
				_studyButton = new ToolbarButtonProxy("Study." + studyCreator.GetUniqueName());
				_studyButton.Click += new EventHandler(this.OnStudyButtonClick);
				myStudyButtons[count++] = _studyButton;
			}

			_proxies.AddRange(myStudyButtons);

			myProxies = (IToolbarItemProxy[])_proxies.ToArray(typeof(IToolbarItemProxy));
		}

		private void OnStudyButtonClick(object sender, System.EventArgs args)
		{
			IToolbarItem _item = sender as IToolbarItem;
			if (_item != null)
			{
				// Strip out the prefix 'Study.' to get the study name to search for
				const int _studyPrefix = 6;
				// The prefix "Study." is 6 characters long, so "Study.Abc" becomes "Abc". This
				// assumes the sender's Name always carries that prefix.
				String _studyName = _item.Name.Substring(_studyPrefix);
				// The loop does not stop at the first match, so if several applicable factories
				// share the unique name, each one's action is executed and recorded in recent
				// studies.
				foreach (StudyFactory studyFactory in GetApplicableStudies())
				{
					if (studyFactory.UniqueName.Equals(_studyName))
					{
						UndoBuffer.Get.Execute(studyFactory.GetAction());
						AddNameToRecentStudies(studyFactory.Description);
					}
				}
			}
		}

		private void OnBringToTop(object sender, System.EventArgs args)
		{
			BringToTopObjectAction();
		}


		// shell event issuer

		private void OnSymbolEntryField_ArrowRMBClick(object sender, EventArgs e)
		{
			// Installs the callback that runs when the user picks a new search type. It then opens
			// the settings popup at the bottom edge, 12 pixels in from the control's right side.
			DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.SearchTypeChanged =
				new VoidFunction(this.OnACSearchTypeChanged);
			DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(
				sender as Control,
				new System.Drawing.Point(((Control)sender).Width - 12 /* this is the usual height of the arrow */,
				((Control)sender).Height));
		}
		private void OnACSearchTypeChanged()
		{
			// Copies the chosen search mode into the field. If the mode is positive and there is
			// text, the query is rerun through the user-typing handler; that handler ignores its
			// arguments, so passing nulls is harmless.
			mySymbolEntryField.LookupMode =
				DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.CurrentSearchMode;
			if (DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.CurrentSearchMode > 0
				&& mySymbolEntryField.Text.Length > 0)
				OnSymbolEntryTextChangedByUser(null, null);
		}

		private void OnPickSymbol(object sender, EventArgs args)
		{
			// Opens the symbol chooser with the current text as its starting name. An empty result
			// leaves the field unchanged; otherwise the first chosen symbol is committed as if
			// Enter had been pressed.
			string[] symbols = DalleZo.Avalanche.SymbolChoice.SymbolChoice.Choose(myKit,
				this, new Point(0, 0), new DalleZo.Avalanche.SymbolName(mySymbolEntryField.Text),
				false, false, true, true);
			if (symbols.Length == 0) return;
			mySymbolEntryField.Text = symbols[0];
			OnSymbolEntryCommitted();
		}

		private void OnSymbolChangeCommitted(object sender, EventArgs e)
		{
			mySymbolEntryField.Text = mySymbolEntryField.SelectedItem.ToString();
			OnSymbolEntryCommitted();
		}

		private void OnAutoCompleteSearchDone(string keyword, int searchType,
			DalleZo.Utility.AutoCompleteSymbol[] symbols)
		{
			// Results are applied only if they still match the current text (trimmed and
			// upper-cased) and the current search mode, so late results for older keystrokes are
			// dropped. For example, a result for "AB" is ignored once the text reads "abc",
			// because "ABC" differs from "AB".
			if (symbols != null && symbols.Length > 0
				&& keyword == mySymbolEntryField.Text.Trim().ToUpperInvariant()
				&& searchType == DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.CurrentSearchMode)
				mySymbolEntryField.LookupList = symbols;
		}

		private void OnSymbolTextBoxKeyPress(object sender, KeyPressEventArgs args)
		{
			// On enter key, trigger the symbol add/edit
			if (args.KeyChar == '\r')
			{
				// Marking the key handled stops the default processing of Enter.
				args.Handled = true;
				OnSymbolEntryCommitted();
			}
			else if (args.KeyChar == (char)27) // excape
			{
				// Escape gives focus back to each stored scale or layer group in turn and clears
				// it. If several are set, the last one focused keeps focus.
				args.Handled = true;

				// Get the control out of embedded mode.
				if (myVScale != null)
				{
					myVScale.Focus();
					myVScale = null;
				}

				if (myTScale != null)
				{
					myTScale.Focus();
					myTScale = null;
				}

				// If we don't have anything else in embedded mode
				// just focus on the layer
				if (myLGroup != null)
				{
					myLGroup.Focus();
					myLGroup = null;
				}

				if (mySubscribedToACEvents)
				{
					// Removing a freshly built delegate works because delegate removal matches on
					// target and method, not on instance.
					DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.AutoCompleteSearchDone -=
						new DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(
						OnAutoCompleteSearchDone);
					mySubscribedToACEvents = false;
				}
			}
		}
		/// <summary>
		/// Drops the autocomplete subscription and records the text as a most-recently-used item.
		/// It then runs Change if that button is enabled, or Add if that one is. If neither is
		/// enabled, only the MRU list is updated.
		/// </summary>
		private void OnSymbolEntryCommitted()
		{
			// unsubscribe from all symbol entered events
			if (mySubscribedToACEvents)
			{
				DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.AutoCompleteSearchDone -=
					new DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(
					OnAutoCompleteSearchDone);
				mySubscribedToACEvents = false;
			}
			mySymbolEntryField.SetMRUItem(mySymbolEntryField.Text);
			if (myChangeButton.Enabled)
			{
				OnChangeButtonClicked(myChangeButton, EventArgs.Empty);
			}
			else if (myAddButton.Enabled)
			{
				OnAddButtonClicked(myAddButton, EventArgs.Empty);
			}
		}

		private void OnCompress(object sender, System.EventArgs e)
		{
			TimeScale _ts = myChartControl.Chart.TimeScale;
			// Shrinks only while the width is above 1, so 3 becomes 2 but 1 stays at 1. There is
			// no matching upper limit in OnExpand.
			if (_ts.AverageBarWidth > 1)
			{
				// Need to do this as a compound action
				// because the scrolling will limit the number
				// of bars shown otherwise.
				UndoBuffer.Get.BeginCompositeAction("Compress Chart");
				// The single change is wrapped in a named composite action so it is undone as one
				// "Compress Chart" step.
				UndoBuffer.Get.Execute(new ChangeAverageBarWidth(_ts, _ts.AverageBarWidth, _ts.AverageBarWidth - 1));
				UndoBuffer.Get.EndCompositeAction();
			}
		}

		private void OnExpand(object sender, EventArgs e)
		{
			TimeScale _ts = myChartControl.Chart.TimeScale;

			UndoBuffer.Get.BeginCompositeAction("Expand Chart");
			UndoBuffer.Get.Execute(new ChangeAverageBarWidth(_ts, _ts.AverageBarWidth, _ts.AverageBarWidth + 1));
			UndoBuffer.Get.EndCompositeAction();
		}
		#endregion

		/// <summary>
		/// When we become the active widget, we need to invalidate
		/// the layer groups so that the axes are drawn with
		/// the non-greyed brush.
		/// </summary>
		public override void onActivate(Form parent)
		{
			TriggerLayerGroupsInvalidation();
		}

		/// <summary>
		/// Deactivation invalidates as well, so the axes are redrawn with the other brush when the
		/// window loses activation.
		/// </summary>
		public override void onDeactivate(Form parent)
		{
			TriggerLayerGroupsInvalidation();
		}

		/// <summary>
		/// Selects the first placeholder Symbol found by walking panes, then layers, then objects.
		/// The _found flag breaks out of all three loops. The symbol field gets focus whether or
		/// not a placeholder exists.
		/// </summary>
		public override void DoDefaultInit()
		{
			bool _found = false;
			foreach (Pane _pane in Chart.Chart.Panes)
			{
				foreach (Layer _layer in _pane.LayerGroup.Layers)
				{
					foreach (LayerObject _lo in _layer.LayerObjects)
					{
						if (_lo is ChartDataSourceProvider)
						{
							ChartDataSourceProvider _cp = (ChartDataSourceProvider)_lo;
							if (_cp is Symbol && (((Symbol)_cp).IsPlaceholder))
							{
								myChartControl.Chart.SelectionManager.SelectedObject = _lo;
								_found = true;
								break;
							}
						}
					}
					if (_found)
						break;
				}
				if (_found)
					break;
			}

			mySymbolEntryField.Focus();
		}

		#region MenuAndToolbarEntries


		// shell events
		private void OnSymbolEntryTextChanged(object sender, EventArgs e)
		{
			// Every text change, whether from code or from the user, refreshes toolbar and menu
			// enablement.
			UpdateToolbarAndMenuEnablements();
		}
		/// <summary>
		/// Only a positive search mode triggers a query. The flag makes sure repeated keystrokes
		/// add just one handler, while each keystroke still queues a query for the current text.
		/// </summary>
		private void OnSymbolEntryTextChangedByUser(object sender, EventArgs e)
		{
			// if we need to, we register an event
			if (DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.CurrentSearchMode > 0)
			{
				// subscribe to autocomplete search events
				if (!mySubscribedToACEvents)
				{
					DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.AutoCompleteSearchDone +=
						new DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(
						OnAutoCompleteSearchDone);
					mySubscribedToACEvents = true;
				}
				// and ask for an auto complete search to be going on
				DalleZo.Avalanche.SymbolChoice.SymbolsAutoComplete.Instance.AddQuery(mySymbolEntryField.Text);
			}
		}
		private void OnSymbolEntryField_EnterKeyPressed(object sender, EventArgs e)
		{
			OnSymbolEntryCommitted();
		}

		private void OnAggregationEntered(object sender, EventArgs e)
		{
			// this will be called on SelectionCommitted
			// Not called, if same aggregation chosen
			if (myAggregationCombo.SelectedItem == null)
				return;

			Aggregation _ag = (Aggregation)myAggregationCombo.SelectedItem;
			ClearAnyAggregationEntryErrors();
			SetAggregation(_ag);
		}

		private void OnAggregationSelectedFromContextMenu(object sender, EventArgs e)
		{
			// The clicked menu item's text is parsed as the aggregation, so those item captions
			// must be valid aggregation strings.
			Aggregation _newAggregation = DalleZo.Avalanche.TimeSeriesSuite.Aggregation.Parse((sender as MenuItem).Text);
			SetAggregation(_newAggregation);
		}

		/// <summary>
		/// Parse throws on text it cannot read. That exception shows a hint at position 0 and
		/// leaves the combo in place so the user can correct it. On success the drop-down closes
		/// and focus returns to the stored scale or layer group, or else to the first layer group.
		/// </summary>
		private void OnAggregationComboEnterPressed(object sender, EventArgs e)
		{
			ToolbarTextComboBox _comboBox = sender as ToolbarTextComboBox;
			try
			{
				// this will be called on EnterPressed

				// It might also be called for garbage text, outerwise
				// quietly parse the number for valid input
				Aggregation _ag = DalleZo.Avalanche.TimeSeriesSuite.Aggregation.Parse(myAggregationCombo.Text);
				ClearAnyAggregationEntryErrors();
				SetAggregation(_ag);
				if (_comboBox != null)
					_comboBox.DroppedDown = false; // same as hide
				if (myVScale != null)
				{
					myVScale.Focus();
					myVScale = null;
				}
				if (myTScale != null)
				{
					myTScale.Focus();
					myTScale = null;
				}
				if (myLGroup != null)
				{
					myLGroup.Focus();
					myLGroup = null;
				}
				else
				{
					myChartControl.Chart.LayerGroups[0].Focus();
				}
			}
			catch (Exception ex)
			{
				if (_comboBox != null)
					InputValidator.ShowHint(myAggregationCombo.Text, 0, ex.Message, true, _comboBox);
				// try again
			}
		}

		private void ClearAnyAggregationEntryErrors()
		{
			// Restores the normal text colour of the aggregation combo.
			myAggregationCombo.ForeColor = SystemColors.ControlText;
		}

		private void SetAggregation(Aggregation ag)
		{
			Aggregation _current = myChartControl.Chart.SimpleTimeSeriesProperties.Aggregation;

			// If the aggregation is unchanged, no undo entry is created.
			if (_current == ag)
				// aggregation not changed
				return;
			UndoBuffer.Get.Execute(new ChangeAggregationAction(
				this, ag, _current, "Change Aggregation from " + _current + " to " + ag));
		}
		#endregion

		#region SymbolEntryRelated

		// shell events
		private void OnAddToNewPane(object sender, EventArgs e)
		{
			OnAddButtonClicked(DefaultAddOption.ToNewPane);
		}
		private void OnAddButtonClicked(object sender, EventArgs e)
		{
			OnAddButtonClicked(myChartControl.Chart.ChartColors.DefaultAddOption);
		}
		/// <summary>
		/// The validator may rewrite the text through ref. The rewritten text is put back into the
		/// field before the validity check, so the user sees it even when it is rejected. ToNewPane
		/// targets an empty layer in a new pane, which may be null; the other options target the
		/// first layer of the first pane.
		/// </summary>
		private void OnAddButtonClicked(DefaultAddOption addOption)
		{
			// First of all, serialize the symbol string with updated default parameters. If no object is selected,
			// leave the symbol as it is.
			string _newSymbolText = mySymbolEntryField.Text;

			// ignore input if field appears to have problems
			bool _invalid = !InputValidator.UpdateValidateAndShowHint(myKit,
				ref _newSymbolText, PreferWhat.Symbols, mySymbolEntryField.CurrentTextBox);

			if (mySymbolEntryField.Text != _newSymbolText)
				mySymbolEntryField.Text = _newSymbolText;

			if (_invalid)
				return;

			Layer _layer = addOption == DefaultAddOption.ToNewPane ? myChartControl.Chart.FindEmptyLayerInNewPane()
                        : (Layer)((Pane)myChartControl.Chart.Panes[0]).LayerGroup.Layers[0];
			SerializedSaveable _so;
			try
			{
				// The object colour comes from the target layer's group, or from the new-pane
				// colour when no layer was found.
				_so = CreateAndPackageLayerObjectFromExpression(_newSymbolText,
					_layer != null ? _layer.LayerGroup.GetGoodObjectColorWithAlternate()
								   : GetNewPaneObjectColorWithAlternate(), ChartsTemplate.GetPlotStyleDefaults());
				switch (addOption)
				{
					case DefaultAddOption.ToNewPane:
						// A null layer means no empty layer in a new pane was found, so the object
						// is added through a new-pane action.
						if (_layer != null)
						{
							// Only this call also passes the layer's value scale to ExecuteAction.
							myChartControl.Chart.ExecuteAction(new AddNewObjectToExistingLayerAction(
								_layer, _so, _newSymbolText, true, myKit,
								myChartControl.Chart.TimeSeriesProperties), _layer.ValueScale);
						}
						else
						{
							myChartControl.Chart.ExecuteAction(new AddNewObjectToNewPaneAction(myChartControl.Chart,
								_so, _newSymbolText, true, myKit, myChartControl.Chart.TimeSeriesProperties));
						}
						break;
					case DefaultAddOption.AsOverlay:
						// Pane index 0, so an overlay from the default button always lands in the
						// first pane.
						myChartControl.Chart.ExecuteAction(new AddNewObjectAsOverlayAction(myChartControl.Chart,
							_so, _newSymbolText, 0, true, myKit, myChartControl.Chart.TimeSeriesProperties));
						break;
					case DefaultAddOption.ToExistingLayer:
						myChartControl.Chart.ExecuteAction(new AddNewObjectToExistingLayerAction(_layer, _so,
							_newSymbolText, true, myKit, myChartControl.Chart.TimeSeriesProperties));
						break;
				}
				// Selecting all text lets the next symbol be typed straight over the one just
				// added.
				mySymbolEntryField.SelectAll();
			}
			catch (ExpressionException ex)
			{
				ToolbarAutoCompleteTextBox _tb = mySymbolEntryField.CurrentTextBox;
				if (_tb != null)
				{
					// Expression errors place the hint at the failing column; other errors, below,
					// place it at column 0.
					InputValidator.ShowHint(_newSymbolText, ex.InputPosition.Column, ex.Message, true, _tb);
				}
			}
			catch (Exception ex)
			{
				ToolbarAutoCompleteTextBox _tb = mySymbolEntryField.CurrentTextBox;
				if (_tb != null)
				{
					InputValidator.ShowHint(_newSymbolText, 0, ex.Message, true, _tb);
				}
			}
		}

		/// <summary>
		/// Sets the aggregation directly, not through the undo buffer, and always targets an empty
		/// layer in a new pane, or a new pane if none is found. The action runs through
		/// PerformUserAction rather than Chart.ExecuteAction. Errors are shown in a dialog and then
		/// rethrown, so the caller still sees the failure.
		/// </summary>
		internal void AddObjectWithAggregation(string symbol, Aggregation ag)
		{
			myChartControl.Chart.SimpleTimeSeriesProperties.Aggregation = ag;
			myAggregationCombo.Text = ag.ToString();
			UpdateToolbarAndMenuEnablements();
			mySymbolEntryField.Text = symbol;

			Layer _layer = myChartControl.Chart.FindEmptyLayerInNewPane();
			try
			{
				SerializedSaveable _so = CreateAndPackageLayerObjectFromExpression(symbol,
					_layer != null ? _layer.LayerGroup.GetGoodObjectColorWithAlternate()
								   : GetNewPaneObjectColorWithAlternate(), ChartsTemplate.GetPlotStyleDefaults());

				if (_layer != null)
				{
					new AddNewObjectToExistingLayerAction(_layer, _so,
						symbol, true, myKit, myChartControl.Chart.TimeSeriesProperties).PerformUserAction();
				}
				else
				{
					new AddNewObjectToNewPaneAction(myChartControl.Chart, _so,
						symbol, true, myKit, myChartControl.Chart.TimeSeriesProperties).PerformUserAction();
				}
				mySymbolEntryField.SelectAll();
			}
			catch (ExpressionException ex)
			{
				using (SymbolCreationErrorDialog _dlg = new SymbolCreationErrorDialog())
				{
					_dlg.AddExpressionException(ex, symbol);
					_dlg.ShowDialog(this);
				}
				throw;
			}
			catch (Exception ex)
			{
				using (SymbolCreationErrorDialog _dlg = new SymbolCreationErrorDialog())
				{
					_dlg.AddException(ex);
					_dlg.ShowDialog(this);
				}
				throw;
			}
		}

		/// <summary>
		/// The menu always offers "Add to New Pane". With one pane, an overlay entry appears only
		/// if that pane is not a single empty layer; with several panes, there is one overlay entry
		/// per pane. Then there is one existing-layer entry per layer of each pane. For example,
		/// pane 1 with two layers and pane 2 with one give "Add to Existing Layer #1 in Pane #1",
		/// "#2 in Pane #1" and "Add to Existing Layer in Pane #2".
		/// </summary>
		private void OnAddButtonDownArrowClicked(object sender, EventArgs e)
		{
			// Need to create a popup menu that looks like the main menus.
			ContextMenu _cm = new ContextMenu();

			_cm.MenuItems.Add("Add to &New Pane", new EventHandler(OnAddToNewPane));
			int _count = myChartControl.Chart.Panes.Count;
			if (_count == 1)
			{
				// Special case, we only add as an overlay if there isn't a single empty layer
				LayerGroup _group = ((Pane)myChartControl.Chart.Panes[0]).LayerGroup;
				bool _isEmpty = _group.Layers.Count == 1 && ((Layer)_group.Layers[0]).LayerObjects.Count == 0;
				if (!_isEmpty)
				{
					_cm.MenuItems.Add("-");
					_cm.MenuItems.Add("As &Overlay", new EventHandler(new OverlayMenuEventHandler(0,
						new VoidFunctionInt(this.OnAddOverlayMenuOption)).OnMenuOptionChosen));
				}
			}
			else if (_count > 1)
			{
				_cm.MenuItems.Add("-");
				// Only panes 1 to 9 get an access key: "&" is added while i + 1 is below 10, so
				// pane 10 shows as "Pane #10" with no mnemonic.
				for (int i = 0; i < _count; i++)
					_cm.MenuItems.Add("Add as Overlay in Pane #" + (i + 1 < 10 ? "&" : "") + (i + 1),
						new EventHandler(new OverlayMenuEventHandler(i,
						new VoidFunctionInt(this.OnAddOverlayMenuOption)).OnMenuOptionChosen));
			}
			_cm.MenuItems.Add("-");

			for (int paneNum = 0; paneNum < _count; paneNum++)
			{
				Pane _pane = (Pane)myChartControl.Chart.Panes[paneNum];
				int _layerCount = _pane.LayerGroup.Layers.Count;
				for (int layerNum = 0; layerNum < _layerCount; layerNum++)
				{
					// The "&Existing" mnemonic is used only when there is exactly one pane with
					// one layer. The layer and pane numbers are added only when there is more than
					// one of each.
					_cm.MenuItems.Add((_count == 1 && _layerCount == 1 ? "Add to &Existing Layer" : "Add to Existing Layer")
						+ (_layerCount > 1 ? " #" + (layerNum + 1) : "") + (_count > 1 ? " in Pane #" + (paneNum + 1) : ""), new EventHandler(new ExistingLayerMenuEventHandler(paneNum, layerNum, new VoidFunctionIntInt(this.OnAddExistingLayerMenuOption)).OnMenuOptionChosen));
				}
			}

			ToolbarDropDownButton _but = sender as ToolbarDropDownButton;
			if (_but != null)
			{
				Rectangle _r = _but.Bounds;
				// The menu opens under the button, in its parent's coordinates.
				_cm.Show(_but.Parent, new Point(_r.X, _r.Bottom));
			}
		}
		/// <summary>
		/// Unlike OnAddButtonClicked, this returns before the rewritten text is put back into the
		/// field when validation fails. The pane and layer numbers are indices from the menu that
		/// was built in OnAddButtonDownArrowClicked.
		/// </summary>
		private void OnAddExistingLayerMenuOption(int paneNumber, int layerNumber)
		{
			// First of all, serialize the symbol string with updated default parameters. If no object is selected,
			// leave the symbol as it is.
			string _newSymbolText = mySymbolEntryField.Text;

			// ignore input if field appears to have problems
			if ( !InputValidator.UpdateValidateAndShowHint(myKit,
				ref _newSymbolText, PreferWhat.Symbols, mySymbolEntryField.CurrentTextBox))
				return;
			if (mySymbolEntryField.Text != _newSymbolText)
				mySymbolEntryField.Text = _newSymbolText;

			try
			{
				SerializedSaveable _so = CreateAndPackageLayerObjectFromExpression(_newSymbolText,
					myChartControl.Chart.GetPane(
					paneNumber).LayerGroup.GetGoodObjectColorWithAlternate(), ChartsTemplate.GetPlotStyleDefaults());
				Pane _thisPane = (Pane)myChartControl.Chart.Panes[paneNumber];
				Layer _thisLayer = (Layer)_thisPane.LayerGroup.Layers[layerNumber];
				myChartControl.Chart.ExecuteAction(new AddNewObjectToExistingLayerAction(_thisLayer, _so,
					_newSymbolText, true, myKit, myChartControl.Chart.TimeSeriesProperties));
				mySymbolEntryField.SelectAll();
			}
			catch (ExpressionException ex)
			{
				// The caret is moved to the column where the expression failed. Errors of other
				// kinds only focus the field and show no hint.
				mySymbolEntryField.SelectionLength = 0;
				mySymbolEntryField.SelectionStart = ex.InputPosition.Column;
				ToolbarAutoCompleteTextBox _tb = mySymbolEntryField.CurrentTextBox;
				if (_tb != null)
				{
					InputValidator.ShowHint(_newSymbolText, ex.InputPosition.Column, ex.Message, true, _tb);
				}
			}
			catch (Exception)
			{
				mySymbolEntryField.Focus();
			}
		}
		#endregion
	}
}
