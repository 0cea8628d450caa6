/*
 * Builds the OptionSource toolbar and keeps its items in step with the active option-source view,
 * which is either a full OSControl or an OSSummaryControl. When a view activates, Attach copies
 * the view's state into the items, subscribes to the view's change events and sets which items are
 * enabled. Detach unsubscribes and disables every item. User edits flow back through
 * ApplyControlParams, which gathers every item into a new OSControlParams and hands it to the
 * active OSControl. The shared myApplyControlParamsEnabled flag is lowered whenever the code
 * itself writes to the items, so those writes are not sent back as user edits.
 */
namespace DalleZo.Avalanche.OptionSource
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using DalleZo.Windows.Forms.Utility;
	using DalleZo.Windows.UsefulFunctions;

	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.SymbolChoice;
	using DalleZo.Avalanche.ExpressionFunctions;

	using LorleZo;
	using AvalancheResources;
	using DalleZo.Utility;
	
	// This is the Add-In class. An instance of this class is created when the Add-In is loaded
	public class OSToolbar_CommonPlugIn : EasyCommonPlugInToolbar
	{
		/// <summary>
		/// Toolbar items created in the constructor; their order on the toolbar is set by the items
		/// array, not by this field order.
		/// </summary>
		EasyToolbarSymbolTextBox tbSymbolEntry;
		EasyToolbarPickSymbolButton btnPickSymbol;
		EasyToolbarTextComboBox comboOptSelMode;
		EasyToolbarNumericUpDown udLines;
		EasyToolbarCheckButton btnShowAll;
		EasyToolbarCheckButton btnHideZeroQty;
		EasyToolbarPushButton btnBestFit;
		EasyToolbarCheckButton chkFitColumns;
		EasyToolbarCheckButton chkResizeFont;
		EasyToolbarTextComboBox comboColumnSet;
		EasyToolbarCheckButton chkShowTest;
		EasyToolbarCheckButton mySnapshotToggleButton;
		EasyToolbarPushButton mySnapshotRefreshButton;
		EasyToolbarDatePicker dtPickerValuationDate;

		public OSToolbar_CommonPlugIn()
			: base("OptionSource Toolbar")
		{
			// Starts true so user edits are applied; the refresh and init helpers lower it only
			// while they fill items themselves.
			myApplyControlParamsEnabled = true;

			tbSymbolEntry = EasyToolbarBuilder.StdSymbolTextBox();
			btnPickSymbol = EasyToolbarBuilder.StdPickSymbolButton();

			comboOptSelMode = EasyToolbarBuilder.CreateTextComboBox("OS.OptionSelectionModeComboBox", null, "Option selection mode"); 

			udLines = EasyToolbarBuilder.CreateNumericUpDown("OS.NumberOfStrikes", "Strikes:", "Number of strikes", 5, 100);
			btnShowAll = EasyToolbarBuilder.CreateCheckButton("OS.ShowAll", "Show All", "Show All Strikes", null, ToolbarItemDisplayStyle.ImageAndText);
			btnHideZeroQty = EasyToolbarBuilder.CreateCheckButton("OS.HideZeroQty", "Hide Zero-Qty Lines", "Hide Zero-Qty Lines", null, ToolbarItemDisplayStyle.ImageAndText);

			btnBestFit = EasyToolbarBuilder.StdBestFitButton();
			chkFitColumns = EasyToolbarBuilder.StdFitColumnsChkButton();
			chkResizeFont = EasyToolbarBuilder.CreateCheckButton("OS.ResizeFont", "Resize Font", "Resize Font", AvalancheResources.AvalancheImages.QuotesToolbar.ResizeFont, ToolbarItemDisplayStyle.ImageOnly);

			comboColumnSet = EasyToolbarBuilder.CreateTextComboBox("OS.ColumnSet", null, "Column Set");

			chkShowTest = EasyToolbarBuilder.CreateCheckButton("OS.ShowTest",
															   "Analyze",
															   "Analyze",
															   null,
															   ToolbarItemDisplayStyle.ImageAndText);
			mySnapshotToggleButton = EasyToolbarBuilder.StdSnapshotToggleChkButton();
			mySnapshotRefreshButton = EasyToolbarBuilder.StdSnapshotRefreshButton();

			dtPickerValuationDate = EasyToolbarBuilder.CreateDatePicker("OS.ValuationDate", "Valuation Date", "Valuation Date");

			// SEPARATOR splits the snapshot toggle and refresh pair from the view-related items.
			IEasyToolbarItem[] items = new IEasyToolbarItem[] { 
					tbSymbolEntry, btnPickSymbol, 
					udLines, btnShowAll, btnHideZeroQty,
					comboOptSelMode,
					btnBestFit, chkFitColumns, comboColumnSet, 
					chkShowTest, dtPickerValuationDate,
					SEPARATOR,
					mySnapshotToggleButton,
					mySnapshotRefreshButton,
			};
			Add(items);


			// events
			tbSymbolEntry.EnterKeyPressed += new EventHandler(OnSymbolEntryEnterKeyPressed);
			tbSymbolEntry.TextBoxKeyPress += new KeyPressEventHandler(OnSymbolEntryKeyPressed);

			btnPickSymbol.Click += new EventHandler(OnPickSymbol);

			// Strike count, selection mode, show-all and hide-zero share ApplyControlParams, so
			// any one of them changing sends the full set of current values.
			udLines.ValueChanged += new EventHandler(ApplyControlParams);
			// The handler is already attached, so this initial value goes through
			// ApplyControlParams, which builds params only when ActiveOS.Control is non-null.
			udLines.Value = 10;

			comboOptSelMode.SelectedValueChanged += new EventHandler(ApplyControlParams);

			btnShowAll.CheckedChanged += new EventHandler(ApplyControlParams);
			btnHideZeroQty.CheckedChanged += new EventHandler(ApplyControlParams);

			btnBestFit.Click += new EventHandler(OnBestFit);
			chkFitColumns.CheckedChanged += new EventHandler(OnFitColumns);
			// Column set has its own handler because a summary view takes the name directly on its
			// data source rather than through OSControlParams.
			comboColumnSet.SelectedValueChanged += new EventHandler(OnColumnSetChanged);
			dtPickerValuationDate.ValueChanged += new EventHandler(OnValuationDateValueChanged);

			chkShowTest.CheckedChanged += new EventHandler(chkShowTest_CheckedChanged);

			mySnapshotToggleButton.Click += new EventHandler(OnSnapshotToggleButton_Click);
			mySnapshotToggleButton.CheckedChanged += new EventHandler(OnSnapshotToggleButton_CheckedChanged);
			mySnapshotRefreshButton.Click += new EventHandler(OnSnapshotRefreshButton_Click);
		}

		/// <summary>
		/// Lets typing elsewhere start a symbol entry. A letter, digit, symbol or punctuation
		/// character replaces the box's text with that character uppercased, e.g. 'a' gives "A"
		/// with the caret at position 1, after it. A space only moves focus, and any other key is
		/// ignored.
		/// </summary>
		public void OnAlNumPressed(char key)
		{
			if (char.IsLetterOrDigit(key) || char.IsSymbol(key) || char.IsPunctuation(key))
			{
				tbSymbolEntry.Focus();

				tbSymbolEntry.Text = char.ToUpper(key).ToString();
				tbSymbolEntry.SelectionStart = 1;
			}
			else if (key == ' ')
				tbSymbolEntry.Focus();
		}

		/// <summary>
		/// Prefers the full view; the summary view is used only when no OSControl is active, and
		/// with neither nothing happens.
		/// </summary>
		void OnBestFit(object sender, EventArgs e)
		{
			if (ActiveOS.Control != null)
			{
				ActiveOS.Control.BestFitColumns();
			}
			else if (ActiveOS.SummaryControl != null)
			{
				ActiveOS.SummaryControl.BestFitColumns();
			}
		}

		void OnFitColumns(object sender, EventArgs e)
		{
			if (ActiveOS.Control != null)
			{
				ActiveOS.Control.AutoFitColumns = chkFitColumns.Checked;
			}
			else if (ActiveOS.SummaryControl != null)
			{
				ActiveOS.SummaryControl.AutoFitColumns = chkFitColumns.Checked;
			}
		}

		/// <summary>
		/// Copies the view's current params into the items. Callers lower
		/// myApplyControlParamsEnabled first because each assignment may raise an item's change
		/// handler, which would otherwise resend partly updated params to the view.
		/// </summary>
		private void RefreshControlParams(OSControl c)
		{
			OSControlParams cp = c.GetControlParams();
			tbSymbolEntry.Text = cp.SearchQuery;
			comboOptSelMode.Text = cp.OptionSelectionMode.Name;
			udLines.Value = cp.NStrikes;
			btnShowAll.Checked = cp.ShowAllStrikes;
			btnHideZeroQty.Checked = cp.HideZeroQtyLines;
			comboColumnSet.Text = cp.CurrentColumnSetName;
		}

		/// <summary>
		/// Only the column set applies to a summary view; setToolbarItemEnablements keeps its other
		/// items disabled.
		/// </summary>
		private void RefreshControlParams(OSSummaryControl c)
		{
			comboColumnSet.Text = c.DataSource.CurrentColumnSetName;
		}

		/// <summary>
		/// Subscribed to OSControl.RefreshControlParamsEvent, so the view can ask the toolbar to
		/// reload its state. No init helper runs inside, so the flag is simply restored to true
		/// afterwards.
		/// </summary>
		private void RefreshControlParams()
		{
			myApplyControlParamsEnabled = false;
			if (ActiveOS.Control != null)
				RefreshControlParams(ActiveOS.Control);
			else if (ActiveOS.SummaryControl != null)
				RefreshControlParams(ActiveOS.SummaryControl);
			myApplyControlParamsEnabled = true;
		}

		/// <summary>
		/// Dispatches on runtime type. Any other control gets no subscriptions but still passes
		/// through setToolbarItemEnablements, which then disables every item.
		/// </summary>
		internal void Attach(System.Windows.Forms.Control c)
		{
			if (c is OSControl)
				AttachOS(c as OSControl);
			else if (c is OSSummaryControl)
				AttachSummary(c as OSSummaryControl);

			setToolbarItemEnablements(c);
		}

		/// <summary>
		/// Passing null afterwards disables every item, since null matches neither view type.
		/// </summary>
		internal void Detach(System.Windows.Forms.Control c)
		{
			if (c is OSControl)
				DetachOS(c as OSControl);
			else if (c is OSSummaryControl)
				DetachSummary(c as OSSummaryControl);

			setToolbarItemEnablements(null);
		}

		/// <summary>
		/// Order matters here. The checkboxes are set first so setDisplayProperties sees the new
		/// fit-columns state, and the combos are rebuilt before RefreshControlParams writes their
		/// text, so that text matches a listed item.
		/// </summary>
		internal void AttachOS(OSControl c)
		{
			chkFitColumns.Checked = c.AutoFitColumns;
			chkResizeFont.Checked = c.AutoFitFont;

			setDisplayProperties();

			initColumnsCombo(c);
			initOptSelModeCombo(c);
			initValuationDatePicker(c);

			myApplyControlParamsEnabled = false;
			RefreshControlParams(c);
			myApplyControlParamsEnabled = true;

			c.TestControlAvailabilityEvent += new VoidFunctionBool(OnTestControlAvailabilityChanged);
			c.TestControlVisibilityEvent += new VoidFunctionBool(OnTestControlVisibilityChanged);

			c.AutoFitColumnsChanged += new OSControl.AutoFitColumnsChangedProxyHandler(OnAutoFitColumnsChanged);
			c.AutoFitFontChanged += new OSControl.AutoFitFontChangedProxyHandler(OnAutoFitFontChanged);
			c.ColumnSetChanged += new OSControl.ColumnSetChangedProxyHandler(OnColumnSetChanged);
			c.ValuationDateChanged += new OSControl.ValuationDateChangedProxyHandler(OnValuationDateChanged);
			c.RefreshControlParamsEvent += new VoidFunction(RefreshControlParams);

			// Set after subscribing. If the check state changes, chkShowTest_CheckedChanged runs
			// and writes ShowTest back to ActiveOS.Control.
			chkShowTest.Checked = c.ShowTest;
			chkShowTest.Enabled = c.IsTestControlAvailable;

			// Snapshot mode is read from the form's ProxyKit, not from the view, and both attach
			// paths read it the same way.
			mySnapshotToggleButton.Checked = ActiveOS.Form.ProxyKit.IsSnapshot_Default;
		}

		/// <summary>
		/// Removes exactly the handlers AttachOS adds; delegates built from the same target and
		/// method compare equal, so these new instances remove the earlier ones. Each Attach needs
		/// a matching Detach, otherwise handlers stack up and fire more than once.
		/// </summary>
		internal void DetachOS(OSControl c)
		{
			c.TestControlAvailabilityEvent -= new VoidFunctionBool(OnTestControlAvailabilityChanged);
			c.TestControlVisibilityEvent -= new VoidFunctionBool(OnTestControlVisibilityChanged);
			
			c.AutoFitColumnsChanged -= new OSControl.AutoFitColumnsChangedProxyHandler(OnAutoFitColumnsChanged);
			c.AutoFitFontChanged -= new OSControl.AutoFitFontChangedProxyHandler(OnAutoFitFontChanged);
			c.ColumnSetChanged -= new OSControl.ColumnSetChangedProxyHandler(OnColumnSetChanged);
			c.ValuationDateChanged -= new OSControl.ValuationDateChangedProxyHandler(OnValuationDateChanged);
			c.RefreshControlParamsEvent -= new VoidFunction(RefreshControlParams);
		}

		/// <summary>
		/// Skips the option-selection combo and full params refresh of AttachOS, because a summary
		/// view exposes only its column set and fit settings.
		/// </summary>
		internal void AttachSummary(OSSummaryControl c)
		{
			chkFitColumns.Checked = c.AutoFitColumns;
			chkResizeFont.Checked = c.AutoFitFont;

			setDisplayProperties();

			initColumnsCombo(c);
			initValuationDatePicker(c);

			RefreshControlParams(c);

			mySnapshotToggleButton.Checked = ActiveOS.Form.ProxyKit.IsSnapshot_Default;

			c.AutoFitColumnsChanged += new OSSummaryControl.AutoFitColumnsChangedProxyHandler(OnAutoFitColumnsChanged_Summary);
			c.AutoFitFontChanged += new OSSummaryControl.AutoFitFontChangedProxyHandler(OnAutoFitFontChanged_Summary);
			c.ColumnSetChanged += new OSSummaryControl.ColumnSetChangedProxyHandler(OnColumnSetChanged_Summary);
		}

		internal void DetachSummary(OSSummaryControl c)
		{
			c.AutoFitColumnsChanged -= new OSSummaryControl.AutoFitColumnsChangedProxyHandler(OnAutoFitColumnsChanged_Summary);
			c.AutoFitFontChanged -= new OSSummaryControl.AutoFitFontChangedProxyHandler(OnAutoFitFontChanged_Summary);
			c.ColumnSetChanged -= new OSSummaryControl.ColumnSetChangedProxyHandler(OnColumnSetChanged_Summary);
		}

		/// <summary>
		/// Activation attaches the control and deactivation detaches that same control.
		/// </summary>
		internal void OnOSControlActivate(System.Windows.Forms.Control osControl)
		{
			Attach(osControl);
		}

		internal void OnOSControlDeactivate(System.Windows.Forms.Control osControl)
		{
			Detach(osControl);
		}

		/// <summary>
		/// There are three states. A full view enables everything, except that Analyze follows
		/// IsTestControlAvailable. A summary view enables only the layout, column-set and snapshot
		/// items. Anything else, including null, disables all of them. The refresh button is
		/// enabled only when the toggle is both enabled and checked, so in the last case it is off
		/// whatever the check state.
		/// </summary>
		private void setToolbarItemEnablements(System.Windows.Forms.Control c)
		{
			if (c is OSControl)
			{
				tbSymbolEntry.Enabled = true;
				btnPickSymbol.Enabled = true;
				comboOptSelMode.Enabled = true;
				udLines.Enabled = true;
				btnShowAll.Enabled = true;
				btnHideZeroQty.Enabled = true;
				btnBestFit.Enabled = true;
				chkFitColumns.Enabled = true;
				chkResizeFont.Enabled = true;
				comboColumnSet.Enabled = true;
				dtPickerValuationDate.Enabled = true;
				chkShowTest.Enabled = (c as OSControl).IsTestControlAvailable;
				mySnapshotToggleButton.Enabled = true;
				mySnapshotRefreshButton.Enabled = mySnapshotToggleButton.Enabled && mySnapshotToggleButton.Checked;
			}

			else if (c is OSSummaryControl)
			{
				tbSymbolEntry.Enabled = false;
				btnPickSymbol.Enabled = false;
				comboOptSelMode.Enabled = false;
				udLines.Enabled = false;
				btnShowAll.Enabled = false;
				btnHideZeroQty.Enabled = false;
				btnBestFit.Enabled = true;
				chkFitColumns.Enabled = true;
				chkResizeFont.Enabled = true;
				comboColumnSet.Enabled = true;
				dtPickerValuationDate.Enabled = false;
				chkShowTest.Enabled = false;
				mySnapshotToggleButton.Enabled = true;
				mySnapshotRefreshButton.Enabled = mySnapshotToggleButton.Enabled && mySnapshotToggleButton.Checked;
			}
			else
			{
				tbSymbolEntry.Enabled = false;
				btnPickSymbol.Enabled = false;
				comboOptSelMode.Enabled = false;
				udLines.Enabled = false;
				btnShowAll.Enabled = false;
				btnHideZeroQty.Enabled = false;
				btnBestFit.Enabled = false;
				chkFitColumns.Enabled = false;
				chkResizeFont.Enabled = false;
				comboColumnSet.Enabled = false;
				dtPickerValuationDate.Enabled = false;
				chkShowTest.Enabled = false;
				mySnapshotToggleButton.Enabled = false;
				mySnapshotRefreshButton.Enabled = mySnapshotToggleButton.Enabled && mySnapshotToggleButton.Checked;
			}
		}

		/// <summary>
		/// Raised by the attached OSControl: availability decides whether Analyze can be clicked,
		/// and visibility sets its check state.
		/// </summary>
		void OnTestControlAvailabilityChanged(bool testControlAvailable)
		{
			chkShowTest.Enabled = testControlAvailable;
		}

		void OnTestControlVisibilityChanged(bool testControlVisible)
		{
			chkShowTest.Checked = testControlVisible;
		}

		/// <summary>
		/// Reads the property from the view rather than using newValue, then re-evaluates whether
		/// Resize Font may be toggled.
		/// </summary>
		void OnAutoFitColumnsChanged(OSControl osControl, bool newValue)
		{
			chkFitColumns.Checked = osControl.AutoFitColumns;
			setDisplayProperties();
		}

		void OnAutoFitColumnsChanged_Summary(OSSummaryControl osControl, bool newValue)
		{
			chkFitColumns.Checked = osControl.AutoFitColumns;
			setDisplayProperties();
		}

		void OnAutoFitFontChanged(OSControl osControl, bool newValue)
		{
			chkResizeFont.Checked = osControl.AutoFitFont;
			setDisplayProperties();
		}

		void OnAutoFitFontChanged_Summary(OSSummaryControl osControl, bool newValue)
		{
			chkResizeFont.Checked = osControl.AutoFitFont;
			setDisplayProperties();
		}

		/// <summary>
		/// A column set change on the view rebuilds the whole combo list, so any newly added sets
		/// appear along with the new selection.
		/// </summary>
		void OnColumnSetChanged(OSControl osControl, string newColumnSet)
		{
			initColumnsCombo(osControl);
		}

		void OnValuationDateChanged(OSControl osControl, DalleZo.Utility.Date valuationDate)
		{
			initValuationDatePicker(osControl);
		}

		void OnColumnSetChanged_Summary(OSSummaryControl osControl, string newColumnSet)
		{
			initColumnsCombo(osControl);
		}

		/// <summary>
		/// A full view receives the column set along with the rest of the params. A summary view
		/// has its data source's CurrentColumnSetName set directly from the selected item.
		/// </summary>
		void OnColumnSetChanged(object sender, System.EventArgs e)
		{
			if (ActiveOS.Control != null)
				ApplyControlParams(sender, e);
			else if (ActiveOS.SummaryControl != null)
				ActiveOS.SummaryDataSource.CurrentColumnSetName = (string)comboColumnSet.SelectedItem;
		}

		/// <summary>
		/// Resize Font is enabled only while Fit Columns is checked; this runs on attach and after
		/// every change to either box.
		/// </summary>
		void setDisplayProperties()
		{
			chkResizeFont.Enabled = chkFitColumns.Checked;
		}

		void initColumnsCombo(System.Windows.Forms.Control osControl)
		{
			// Every init helper lowers myApplyControlParamsEnabled and raises it again when it
			// returns, so AttachOS, which fills more toolbar items after calling them, lowers the
			// flag around those itself.
			myApplyControlParamsEnabled = false;

			// Set by ApplyControlParams while it assigns CurrentColumnSetName, so a rebuild
			// reached during that assignment leaves the combo and its selection as the user left
			// them.
			if (!mySkipInitColumnsCombo)
			{
				if (osControl is OSControl)
				{
					comboColumnSet.Items_Clear();
					comboColumnSet.Items_AddRange((osControl as OSControl).DataSource.GetAllColumnSetNames());
					// The view's current name may be missing from GetAllColumnSetNames, so it is
					// appended to allow the selection below. For example, names {A, B} with
					// current C give items A, B, C with C selected.
					if (!comboColumnSet.Items.Contains((osControl as OSControl).DataSource.CurrentColumnSetName))
						comboColumnSet.Items_Add((osControl as OSControl).DataSource.CurrentColumnSetName);

					comboColumnSet.SelectedItem = (osControl as OSControl).DataSource.CurrentColumnSetName;

					comboColumnSet.FitOptimalSize();
				}
				else if (osControl is OSSummaryControl)
				{
					comboColumnSet.Items_Clear();
					comboColumnSet.Items_AddRange((osControl as OSSummaryControl).DataSource.GetAllColumnSetNames());
					if (!comboColumnSet.Items.Contains((osControl as OSSummaryControl).DataSource.CurrentColumnSetName))
						comboColumnSet.Items_Add((osControl as OSSummaryControl).DataSource.CurrentColumnSetName);

					comboColumnSet.SelectedItem = (osControl as OSSummaryControl).DataSource.CurrentColumnSetName;

					comboColumnSet.FitOptimalSize();
				}
			}

			myApplyControlParamsEnabled = true;
		}

		/// <summary>
		/// Only a full view supplies UserValuationDate; a summary view and any other control both
		/// show Date.Undefined.
		/// </summary>
		void initValuationDatePicker(System.Windows.Forms.Control osControl)
		{
			myApplyControlParamsEnabled = false;

			Date vd;
			if (osControl is OSControl)
				vd = (osControl as OSControl).DataSource.UserValuationDate;
			else if (osControl is OSSummaryControl)
				vd = Date.Undefined;
			else
				vd = Date.Undefined;

			dtPickerValuationDate.Value = vd;

			myApplyControlParamsEnabled = true;
		}

		// cell editor: we send the text entered in the symbol box to the current control
		void OnSymbolEntryEnterKeyPressed(object sender, EventArgs e)
		{
			if (ActiveOS.Control == null)
			{
				return;
			}

			// The validator may rewrite symName. The box is updated only if its trimmed text
			// differs, and a validation failure returns before anything is sent to the view.
			string symName = tbSymbolEntry.Text.Trim();

			bool stop = !InputValidator.UpdateValidateSymbolNameAndShowHint(ActiveOS.Control.Kit, ref symName, tbSymbolEntry.CurrentTextBox);
			if (tbSymbolEntry.Text.Trim() != symName)
				tbSymbolEntry.Text = symName;
			if (stop)
				return; // Leave if invalid symbol (we shouldn't come here, anyway was checked earlier).

			ApplyControlParams(sender, e);

			// Hands focus back to the active view once the params are sent.
			if (ActiveOS.Control != null)
				ActiveOS.Control.Focus();
			else if (ActiveOS.SummaryControl != null)
				ActiveOS.SummaryControl.Focus();
		}

		/// <summary>
		/// Gate for ApplyControlParams; it is false while the toolbar writes to its own items.
		/// </summary>
		bool myApplyControlParamsEnabled;
		/// <summary>
		/// True only during the column-set assignment in ApplyControlParams; initColumnsCombo
		/// checks it.
		/// </summary>
		bool mySkipInitColumnsCombo;

		/// <summary>
		/// Builds a fresh OSControlParams from every item, so the view receives the full toolbar
		/// state and not just the item that changed. For example, changing strikes to 20 also
		/// resends the current symbol text, mode, column set and date. With no full view active it
		/// does nothing, and summary views never receive these params.
		/// </summary>
		private void ApplyControlParams(object sender, System.EventArgs e)
		{
			if (!myApplyControlParamsEnabled)
				return;

			if (ActiveOS.Control != null)
			{
				OSControlParams cp = new OSControlParams();

				cp.SearchQuery = tbSymbolEntry.Text;
				cp.NStrikes = (int)udLines.Value;
				cp.ShowAllStrikes = btnShowAll.Checked;
				cp.HideZeroQtyLines = btnHideZeroQty.Checked;
				// The mode is looked up by its display name, and initOptSelModeCombo fills the
				// list with exactly those names.
				cp.OptionSelectionMode = OSOptionSelectionMode.FromName(comboOptSelMode.Text);

				mySkipInitColumnsCombo = true;
				cp.CurrentColumnSetName = comboColumnSet.Text;
				mySkipInitColumnsCombo = false;

				cp.UserValuationDate = dtPickerValuationDate.Value;

				ActiveOS.Control.ApplyControlParams(cp);
			}
		}

		private void OnSymbolEntryKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		}

		private void OnPickSymbol(object sender, System.EventArgs e)
		{
			if (ActiveOS.Control == null)
				return;

			// Opens the symbol chooser seeded with the current text. An empty result means nothing
			// was chosen and the toolbar is left unchanged; otherwise only the first returned
			// symbol is used.
			string[] choose = SymbolChoice.ChooseOneWithoutForwards(ActiveOS.Control.Kit, ActiveOS.Control, new System.Drawing.Point(0 , 0), new SymbolName(tbSymbolEntry.Text), new SymbolType(2));
			if (choose.Length == 0)
				return;

			tbSymbolEntry.Text = choose[0];
			ApplyControlParams(sender, e);

			ActiveOS.Control.Focus();
		}

		private void initOptSelModeCombo(OSControl osControl)
		{
			myApplyControlParamsEnabled = false;

			comboOptSelMode.Items.Clear();
            // Lists every mode by name, then selects the view's current mode, so the combo text is
            // one of the names FromName receives later.
            foreach (DalleZo.Avalanche.OptionSource.OSOptionSelectionMode z in OSOptionSelectionMode.All)
			{
				comboOptSelMode.Items_Add(z.Name);
			}

			comboOptSelMode.SelectedItem = osControl.DataSource.OptionSelectionMode.Name;

			comboOptSelMode.FitOptimalSize();

			myApplyControlParamsEnabled = true;
		}

		/// <summary>
		/// After ShowTest is set, the button's enablement is re-read from the view, which reports
		/// availability separately from visibility.
		/// </summary>
		void chkShowTest_CheckedChanged(object sender, EventArgs e)
		{
			if (ActiveOS.Control != null)
			{
				ActiveOS.Control.ShowTest = chkShowTest.Checked;
				chkShowTest.Enabled = ActiveOS.Control.IsTestControlAvailable;
			}
		}

		/// <summary>
		/// Re-entrancy guard shared by both valuation-date handlers. Applying params and reloading
		/// the picker can change its value again, and this guard stops that from recursing into
		/// another apply.
		/// </summary>
		bool myInOnValuationDateChanged;

		/// <summary>
		/// Sends the params, then reloads the picker from the view so it shows the date the view
		/// holds afterwards.
		/// </summary>
		private void OnValuationDateChanged(object sender, System.EventArgs e)
		{
			if (myInOnValuationDateChanged)
				return;

			myInOnValuationDateChanged = true;
			ApplyControlParams(sender, e);
			initValuationDatePicker(ActiveOS.Control);
			myInOnValuationDateChanged = false;
		}

		private void OnValuationDateValueChanged(object sender, System.EventArgs e)
		{
			if (myInOnValuationDateChanged)
				return;

			myInOnValuationDateChanged = true;
			ApplyControlParams(sender, e);
			// If only a summary view is active, or none, ActiveOS.Control is null and the picker
			// falls to the Undefined branch of initValuationDatePicker.
			initValuationDatePicker(ActiveOS.Control);
			myInOnValuationDateChanged = false;

		}

		#region ValuationDateUtility

		/// <summary>
		/// Turns a date string or a dialog choice into a Date. The two marker strings select today
		/// or the dialog instead of parsing.
		/// </summary>
		internal class ValuationDateUtility
		{
			public static readonly string TODAY_STRING = "<Today>";
			public static readonly string SELECT_STRING = "<Choose>...";

			/// <summary>
			/// TODAY_STRING and any text DateTime.Parse rejects both return Value.UndefinedDate, so
			/// the caller cannot tell an unparsable string from TODAY_STRING.
			/// </summary>
			public static DalleZo.Utility.Date GetValuationDate(Form parentForm, DalleZo.Utility.Date currentDate, string valDateString)
			{
				if (valDateString == TODAY_STRING)
				{
					return Value.UndefinedDate;
				}
				else if (valDateString == SELECT_STRING)
				{
					return SelectValuationDate(parentForm, currentDate);
				}
				else
				{
					try
					{
						// DateTime.Parse with no format provider uses the current culture's date
						// conventions.
						DateTime dt = DateTime.Parse(valDateString);
						return DalleZo.Utility.Date.From(dt);
					}
					catch
					{
						return Value.UndefinedDate;
					}
				}

			}

			/// <summary>
			/// The dialog opens on today when currentDate is undefined. Cancelling returns
			/// currentDate unchanged, even if it is undefined, rather than today.
			/// </summary>
			public static DalleZo.Utility.Date SelectValuationDate(Form parentForm, DalleZo.Utility.Date currentDate)
			{
				DalleZo.Utility.Date date = currentDate;
				if (Value.IsUndefined(date))
					date = DalleZo.Utility.Date.Today;

				bool ok = DatePickerDialog.Execute(parentForm, "Select Valuation Date", ref date);
				if (!ok)
					date = currentDate;

				return date;
			}
		}
		#endregion // ValuationDateUtility

		void OnSnapshotToggleButton_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Writes the snapshot default on the form's ProxyKit, then re-runs the enablement rules so
		/// the refresh button follows the toggle.
		/// </summary>
		void OnSnapshotToggleButton_CheckedChanged(object sender, EventArgs e)
		{
			ActiveOS.Form.ProxyKit.IsSnapshot_Default = mySnapshotToggleButton.Checked;

			setToolbarItemEnablements(ActiveOS.BaseControl);
		}

		void OnSnapshotRefreshButton_Click(object sender, System.EventArgs e)
		{
			// Refreshes through the form's ProxyKit rather than through the active view.
			ActiveOS.Form.ProxyKit.Refresh();
		}

	}
}
