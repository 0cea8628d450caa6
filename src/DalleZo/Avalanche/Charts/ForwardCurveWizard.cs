/*
 * Edits one forward-curve definition in a modal dialog with three alternative input tabs: a
 * dynamic root with a contract count and month letters, a static ordered list of symbols, and a
 * root assembled from combo boxes on the EOX tab, all sharing the as-of dates held by
 * AtDateSelector. The GenerationSettings getter builds a ForwardCurvesGenerationSettings from
 * whichever tab is selected, while the setter restores every tab from one settings object and
 * picks the tab; ClearSettings instead resets all tabs for a new curve. UpdateControls is the
 * common refresh that keeps enablement in step with the current tab, and many handlers end by
 * calling it. On the EOX tab, combo changes cascade: type refills region and term, region refills
 * basis, basis decides whether hours applies, and term resets the contract limit. OK closes the
 * dialog only after IsValid passes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Text;


using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts {
	/// <summary>
	/// Dialog with three tabs (Dynamic, Static, EOX) plus an as-of date selector.
	/// GenerationSettings reads or restores whichever tab is current.
	/// </summary>
	public class ForwardCurveWizard : System.Windows.Forms.Form, DefaultButtonsSuspenderResumer {
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblDescription;
		private AtDateSelector AtDateSelector;
		private System.Windows.Forms.TabControl ForwardCurveTabControl;
		private System.Windows.Forms.TabPage DynamicPage;
		private System.Windows.Forms.TabPage StaticPage;
		private System.Windows.Forms.GroupBox ContractsGroup;
		private System.Windows.Forms.Label NumberOfContractsLabel;
		private System.Windows.Forms.NumericUpDown NumContractsBox;
		private System.Windows.Forms.CheckBox AllContractsCheckBox;
		private System.Windows.Forms.GroupBox MonthsGroup;
		private System.Windows.Forms.CheckedListBox MonthsList;
		private System.Windows.Forms.RadioButton MonthSelectionRadioButton;
		private System.Windows.Forms.RadioButton AllMonthsRadioButton;
		private System.Windows.Forms.TextBox RootText;
		private System.Windows.Forms.Label RootLabel;
		private System.Windows.Forms.TextBox SymbolOrRangeText;
		private System.Windows.Forms.Label SymbolOrRangeLabel;
		private System.Windows.Forms.Button AddButton;
        private System.Windows.Forms.ListBox SymbolsList;
		private System.Windows.Forms.Button ClearButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.Button UpButton;
		private System.Windows.Forms.Button DownButton;
		private System.Windows.Forms.Button ChangeButton;
		private System.Windows.Forms.Button NoneButton;
		private System.Windows.Forms.Button AllButton;
		private System.Windows.Forms.TabPage EoxPage;
		private System.Windows.Forms.GroupBox EoxContractsGroup;
		private System.Windows.Forms.Label EoxNumberOfContractsLabel;
		private System.Windows.Forms.NumericUpDown EoxNumContractsBox;
		private System.Windows.Forms.CheckBox EoxAllContractsCheckBox;
        private System.Windows.Forms.ComboBox TermCombo;
        private System.Windows.Forms.Label TermLabel;
        private System.Windows.Forms.ComboBox HoursCombo;
        private System.Windows.Forms.Label HoursLabel;
        private System.Windows.Forms.ComboBox BasisCombo;
        private System.Windows.Forms.Label BasisLabel;
        private System.Windows.Forms.ComboBox RegionCombo;
        private System.Windows.Forms.Label RegionLabel;
        private System.Windows.Forms.ComboBox TypeCombo;
        private System.Windows.Forms.Label TypeLabel;

		public ForwardCurveWizard() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Recomputes enablement for the selected tab only, so controls on hidden tabs keep
		/// whatever state they had until their tab is shown and this runs again, for example
		/// through the tab's SelectedIndexChanged hook.
		/// </summary>
		private void UpdateControls() {
			// Tab indexes follow the designer: 0 Dynamic, 1 Static, 2 EOX.
			if(ForwardCurveTabControl.SelectedIndex == 0) {
				NumContractsBox.Enabled = !AllContractsCheckBox.Checked;
				NumberOfContractsLabel.Enabled = NumContractsBox.Enabled;
		
				MonthsList.Enabled = MonthSelectionRadioButton.Checked;
				// Only the highlight is cleared here. Checked months stay but are ignored while
				// "All" is chosen.
				if(AllMonthsRadioButton.Checked)
					MonthsList.SelectedIndex = -1;
			}
			else if(ForwardCurveTabControl.SelectedIndex == 1) {
				// Static Page
				AddButton.Enabled = SymbolOrRangeText.Text.Length > 0;
				// Change replaces exactly one list entry with the edit box text, so it needs a
				// single selection and non-empty text; with two selected items it stays disabled
				// even if text is present.
				ChangeButton.Enabled = 
					SymbolsList.SelectedIndices.Count == 1 &&
					SymbolOrRangeText.Text.Length > 0;

				ClearButton.Enabled = SymbolsList.Items.Count > 0;
				DeleteButton.Enabled = SymbolsList.SelectedItems.Count > 0;
				// SelectedIndices is ascending, so checking the first and last entries keeps the
				// move handlers inside 0..Count-1.
				UpButton.Enabled = SymbolsList.SelectedIndices.Count > 0 && SymbolsList.SelectedIndices[0] > 0;
				DownButton.Enabled = SymbolsList.SelectedIndices.Count > 0 && SymbolsList.SelectedIndices[SymbolsList.SelectedIndices.Count - 1] < SymbolsList.Items.Count - 1;
			}
			else {
                EoxNumContractsBox.Enabled = !EoxAllContractsCheckBox.Checked;
                EoxNumberOfContractsLabel.Enabled = EoxNumContractsBox.Enabled;
            }

			// The date selector refreshes its own controls on every call, whichever tab is
			// current.
			AtDateSelector.UpdateControls();
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, so a missing root or symbol list is
		/// reported before any as-of date problem. Each failure shows a popup under the offending
		/// control and moves focus to where the user should type.
		/// </summary>
		private bool IsValid() {
			// The EOX tab needs no check here beyond the as-of dates.
			if(ForwardCurveTabControl.SelectedIndex == 0 &&RootText.Text.Length == 0) {
				ReportError("No root entered", RootText);
				RootText.Focus();
				return false;
			}
			if(ForwardCurveTabControl.SelectedIndex == 1 && SymbolsList.Items.Count == 0) {
				ReportError("No symbols added", SymbolsList);
				SymbolOrRangeText.Focus();
				return false;
			}
			if(!AtDateSelector.IsValid())
				return false;

			return true;
		}

		/// <summary>
		/// The popup is positioned just under the control, spanning its width. Left and Bottom are
		/// in the coordinates of the control's parent, which is why the parent is passed as the
		/// reference control.
		/// </summary>
		private void ReportError(string error, Control c) {
			new SimplifiedExceptionNotification(
				error,
				AvalancheResources.AvalancheImages.Stop).Show(
				c.Left,
				c.Bottom - 1,
				c.Width,
                c.Parent);
		}

		/// <summary>
		/// The getter builds settings from the selected tab only. The setter fills every tab and
		/// then selects the matching one.
		/// </summary>
		public ForwardCurvesGenerationSettings GenerationSettings {
			get {
				// The as-of dates are read once and passed unchanged to whichever of the three
				// constructors runs below.
				AtDate[] ad = AtDateSelector.AtDates;
				if(ForwardCurveTabControl.SelectedIndex == 0) {
					// Stays empty when "All" is chosen, and the setter reads an empty months
					// string back as "All".
					string months = "";
					if(MonthSelectionRadioButton.Checked) {
						StringBuilder buff = new StringBuilder();
						for(int i = 0, count = MonthsList.Items.Count; i < count; i++)
							if(MonthsList.GetItemChecked(i)) {
								string text = (string)MonthsList.Items[i];
								// Takes the letter inside the trailing parentheses, so "Mar (H)"
								// gives "H". Every month item must end in "(X)".
								buff.Append(text.Substring(text.Length - 2, 1));
							}
						// For checked "Mar (H)" and "Dec (Z)" this gives "HZ", in list order
						// rather than click order.
						months = buff.ToString();
					}
					return new ForwardCurvesGenerationSettings(
							RootText.Text,
							AllContractsCheckBox.Checked ? 0 : (int)NumContractsBox.Value,
							months,
							ad);

				}
				else if(ForwardCurveTabControl.SelectedIndex == 1) {
					// Symbols are copied in their displayed order, so reordering with Up and Down
					// changes the generated settings.
					string[] symbols = new string[SymbolsList.Items.Count];
					for(int i = 0; i < symbols.Length; i++)
						symbols[i] = (string)SymbolsList.Items[i];

					return new ForwardCurvesGenerationSettings(symbols, ad);
				}
				else {
					String partialRoot = EoxGuiHelper.GetPartialRoot(
						TypeCombo.SelectedIndex,
						(string)RegionCombo.SelectedItem,
						(string)BasisCombo.SelectedItem,
						HoursCombo.SelectedIndex);

					// The root is the partial root plus the term code plus "-EOX".
					String root = partialRoot + EoxGuiHelper.GetTermCode(
						TypeCombo.SelectedIndex,
						TermCombo.SelectedIndex)
						+ "-EOX";

					return new ForwardCurvesGenerationSettings(
						root, 
						EoxAllContractsCheckBox.Checked ? 0 : (int)EoxNumContractsBox.Value, 
						ad);
				}
			}
			set {
				// The title switches to "Modify"; ClearSettings switches it back to "Add".
				Text = "Modify Forward Curve";

				AtDateSelector.AtDates =  value.AtDates;

				MonthSelectionRadioButton.Checked = !value.Months.Equals("");
				AllMonthsRadioButton.Checked = value.Months == "";
				if(MonthSelectionRadioButton.Checked) {
					for(int i = 0, count = MonthsList.Items.Count; i < count; i++) {
						string text = (string)MonthsList.Items[i];
						// Same letter extraction as the getter. A month is checked when its letter
						// appears in the stored string.
						MonthsList.SetItemChecked(i, !(value.Months.IndexOf(text.Substring(text.Length - 2, 1)) == -1));
					}
				}

				RootText.Text = value.Root;
				if(!value.Root.Equals("")) {
					AllContractsCheckBox.Checked = value.NumContracts == 0;
					// Zero means all; the box still shows 12 so that unchecking has a value.
					NumContractsBox.Value = value.NumContracts != 0 ? value.NumContracts : 12;
				}
				else {
					// An empty root means the settings came from another tab, so the Dynamic
					// fields get the same defaults as ClearSettings.
					AllContractsCheckBox.Checked = true;
					NumContractsBox.Value = 12;
				}

				// Symbols are appended to whatever the list already holds; ClearSettings is what
				// empties it.
				foreach(string symbol in value.Symbols)
					SymbolsList.Items.Add(symbol);

                if (!value.EoxRoot.Equals("")){
                    String partialRoot = EOX.GetPartialRoot(value.EoxRoot);
                    String termCode = EOX.GetTermCode(value.EoxRoot);

                    // Setting the type fires EoxTypeChanged, which refills the region and term
                    // lists. It must come before region, basis and term are restored.
                    TypeCombo.SelectedIndex = partialRoot.Length == 3 ? 1 : 0;

                    // Setting the region refills the basis list, so the region goes before the
                    // basis.
                    RegionCombo.SelectedItem = EoxGuiHelper.GetRegionOrIso(partialRoot);
                    BasisCombo.SelectedItem = EoxGuiHelper.GetBasisOrMarket(partialRoot);
                    // Setting the term fires TermChanged, which resets the contract maximum and
                    // value. So the contract count must be restored after this line, not before.
                    TermCombo.SelectedItem = EoxGuiHelper.GetTermName(TypeCombo.SelectedIndex, termCode);
                    // HoursCombo.Enabled was just recomputed by the basis change on the previous
                    // line.
                    if (HoursCombo.Enabled)
                        HoursCombo.SelectedIndex = partialRoot.EndsWith("P") ? 0 : 1;
                    else
                        HoursCombo.SelectedIndex = 0;
                    
                    EoxAllContractsCheckBox.Checked = value.NumContracts == 0;
                    // A zero count means "all". The box still needs a value, so it gets the term's
                    // maximum: 84 for term "M", 7 otherwise.
                    EoxNumContractsBox.Value = value.NumContracts != 0 ? value.NumContracts : (termCode == "M" ? 84 : 7);
                }else{
                    // Setting the type and term indexes fires the same cascade as user selection,
                    // refilling region, basis and term lists and resetting the contract limit.
                    TypeCombo.SelectedIndex = 0;
                    TermCombo.SelectedIndex = 0;
                    HoursCombo.SelectedIndex = 0;

                    EoxAllContractsCheckBox.Checked = true;
                    // The count box is left at 84 while "All Available" is ticked.
                    EoxNumContractsBox.Value = 84;
                }
                // Priority when restoring: symbols select Static, then an EOX root selects EOX,
                // otherwise Dynamic.
                ForwardCurveTabControl.SelectedIndex = value.Symbols.Length > 0 ? 1 : (!value.EoxRoot.Equals("") ? 2 : 0);
            }
		}

		/// <summary>
		/// Returns every tab to its defaults and selects Dynamic, so the dialog can be reused to
		/// add a new curve after editing another.
		/// </summary>
		public void ClearSettings() {
			Text = "Add Forward Curve";

			ForwardCurveTabControl.SelectedIndex = 0;
			RootText.Text = "";
			for(int i = 0, count = MonthsList.Items.Count; i < count; i++)
				MonthsList.SetItemChecked(i, false);
			AllMonthsRadioButton.Checked = true;

			AllContractsCheckBox.Checked = true;
			NumContractsBox.Value = 12;

			SymbolsList.Items.Clear();
			SymbolOrRangeText.Text = "";

            TypeCombo.SelectedIndex = 0;
            EoxAllContractsCheckBox.Checked = true;
            // NumericUpDown rejects a Value above Maximum, so the limit is raised to 84 before the
            // value is set.
            EoxNumContractsBox.Maximum = 84;
            EoxNumContractsBox.Value = 84;
            TermCombo.SelectedIndex = 0;
            HoursCombo.SelectedIndex = 0;

			// The as-of dates are reset by the selector itself.
			AtDateSelector.ClearSettings();
		}

		/// <summary>
		/// Derived on every read from GenerationSettings, so the result follows whichever tab is
		/// selected at that moment.
		/// </summary>
		public string[] Expressions {
			get {
				return this.GenerationSettings.Expressions;
			}
		}

        public string Expression
        {
            get
            {
                // With no expressions the loop never runs and the result is just "=".
                string[] expr = Expressions;

                StringBuilder buff = new StringBuilder();
                buff.Append("=");
                for (int i = 0; i < expr.Length; i++)
                {
                    // Drops the first character of each expression and joins them behind a single
                    // "=". {"=A","=B"} gives "=A|B".
                    buff.Append(expr[i].Substring(1));
                    if (i < expr.Length - 1)
                        buff.Append("|");
                }
                return buff.ToString();
            }
        }

		#region Windows Form Designer generated code

		/// <summary>
		/// Builds the layout and wires events; the checkboxes, month radio buttons, tab control and
		/// symbol text box all route their changes to UpdateControls, and the EOX combos to the
		/// cascade handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.lblDescription = new System.Windows.Forms.Label();
			this.AtDateSelector = new AtDateSelector();
			this.ForwardCurveTabControl = new System.Windows.Forms.TabControl();
			this.DynamicPage = new System.Windows.Forms.TabPage();
			this.ContractsGroup = new System.Windows.Forms.GroupBox();
			this.NumberOfContractsLabel = new System.Windows.Forms.Label();
			this.NumContractsBox = new System.Windows.Forms.NumericUpDown();
			this.AllContractsCheckBox = new System.Windows.Forms.CheckBox();
			this.MonthsGroup = new System.Windows.Forms.GroupBox();
			this.MonthsList = new System.Windows.Forms.CheckedListBox();
			this.MonthSelectionRadioButton = new System.Windows.Forms.RadioButton();
			this.AllMonthsRadioButton = new System.Windows.Forms.RadioButton();
			this.RootText = new System.Windows.Forms.TextBox();
			this.RootLabel = new System.Windows.Forms.Label();
			this.StaticPage = new System.Windows.Forms.TabPage();
			this.ChangeButton = new System.Windows.Forms.Button();
			this.AllButton = new System.Windows.Forms.Button();
			this.NoneButton = new System.Windows.Forms.Button();
			this.DownButton = new System.Windows.Forms.Button();
			this.UpButton = new System.Windows.Forms.Button();
			this.DeleteButton = new System.Windows.Forms.Button();
			this.ClearButton = new System.Windows.Forms.Button();
			this.SymbolsList = new System.Windows.Forms.ListBox();
			this.AddButton = new System.Windows.Forms.Button();
			this.SymbolOrRangeText = new System.Windows.Forms.TextBox();
			this.SymbolOrRangeLabel = new System.Windows.Forms.Label();
			this.EoxPage = new System.Windows.Forms.TabPage();
			this.EoxContractsGroup = new System.Windows.Forms.GroupBox();
			this.EoxNumberOfContractsLabel = new System.Windows.Forms.Label();
			this.EoxNumContractsBox = new System.Windows.Forms.NumericUpDown();
			this.EoxAllContractsCheckBox = new System.Windows.Forms.CheckBox();
			this.TermCombo = new System.Windows.Forms.ComboBox();
			this.TermLabel = new System.Windows.Forms.Label();
			this.HoursCombo = new System.Windows.Forms.ComboBox();
			this.HoursLabel = new System.Windows.Forms.Label();
			this.BasisCombo = new System.Windows.Forms.ComboBox();
			this.BasisLabel = new System.Windows.Forms.Label();
			this.RegionCombo = new System.Windows.Forms.ComboBox();
			this.RegionLabel = new System.Windows.Forms.Label();
			this.TypeCombo = new System.Windows.Forms.ComboBox();
			this.TypeLabel = new System.Windows.Forms.Label();
			this.ForwardCurveTabControl.SuspendLayout();
			this.DynamicPage.SuspendLayout();
			this.ContractsGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NumContractsBox)).BeginInit();
			this.MonthsGroup.SuspendLayout();
			this.StaticPage.SuspendLayout();
			this.EoxPage.SuspendLayout();
			this.EoxContractsGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.EoxNumContractsBox)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(488, 360);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 52;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// Mono raises the closing events as soon as a button sets the dialog's result, before
			// btnOk_Click has checked the curve; off Windows that handler sets the result.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				this.btnOk.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnOk.Location = new System.Drawing.Point(408, 360);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 51;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(16, 360);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(320, 32);
			this.lblDescription.TabIndex = 65;
			this.lblDescription.Text = "Note: Custom Forward Curves can be created outside this wizard, view help files " +
				"for Symbol Examples";
			// 
			// AtDateSelector
			// 
			this.AtDateSelector.AtDates = new DalleZo.Avalanche.Charts.AtDate[0];
			this.AtDateSelector.Location = new System.Drawing.Point(272, 32);
			this.AtDateSelector.Name = "AtDateSelector";
			this.AtDateSelector.Size = new System.Drawing.Size(384, 312);
			this.AtDateSelector.TabIndex = 30;
			// 
			// ForwardCurveTabControl
			// 
			this.ForwardCurveTabControl.Controls.Add(this.DynamicPage);
			this.ForwardCurveTabControl.Controls.Add(this.StaticPage);
            this.ForwardCurveTabControl.Controls.Add(this.EoxPage);
			this.ForwardCurveTabControl.Location = new System.Drawing.Point(8, 16);
            this.ForwardCurveTabControl.Name = "ForwardCurveTabControl";
            this.ForwardCurveTabControl.SelectedIndex = 0;
			this.ForwardCurveTabControl.Size = new System.Drawing.Size(256, 328);
			this.ForwardCurveTabControl.TabIndex = 20;
			this.ForwardCurveTabControl.SelectedIndexChanged += new System.EventHandler(this.UpdateControls);
			// 
			// DynamicPage
			// 
			this.DynamicPage.Controls.Add(this.ContractsGroup);
			this.DynamicPage.Controls.Add(this.MonthsGroup);
			this.DynamicPage.Controls.Add(this.RootText);
			this.DynamicPage.Controls.Add(this.RootLabel);
			this.DynamicPage.Location = new System.Drawing.Point(4, 22);
			this.DynamicPage.Name = "DynamicPage";
			this.DynamicPage.Size = new System.Drawing.Size(248, 302);
			this.DynamicPage.TabIndex = 0;
			this.DynamicPage.Text = "Dynamic";
			// 
			// ContractsGroup
			// 
            this.ContractsGroup.Controls.Add(this.NumberOfContractsLabel);
			this.ContractsGroup.Controls.Add(this.NumContractsBox);
			this.ContractsGroup.Controls.Add(this.AllContractsCheckBox);
            this.ContractsGroup.Location = new System.Drawing.Point(8, 40);
            this.ContractsGroup.Name = "ContractsGroup";
            this.ContractsGroup.Size = new System.Drawing.Size(224, 64);
            this.ContractsGroup.TabIndex = 3;
            this.ContractsGroup.TabStop = false;
            this.ContractsGroup.Text = "Contracts";
			// 
			// NumberOfContractsLabel
			// 
			this.NumberOfContractsLabel.Enabled = false;
			this.NumberOfContractsLabel.Location = new System.Drawing.Point(12, 24);
			this.NumberOfContractsLabel.Name = "NumberOfContractsLabel";
			this.NumberOfContractsLabel.Size = new System.Drawing.Size(48, 23);
			this.NumberOfContractsLabel.TabIndex = 4;
			this.NumberOfContractsLabel.Text = "Number:";
			this.NumberOfContractsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// NumContractsBox
			// 
			this.NumContractsBox.Location = new System.Drawing.Point(68, 24);
			this.NumContractsBox.Maximum = new decimal(new int[] {
																	 48,
																	 0,
																	 0,
																	 0});
			this.NumContractsBox.Minimum = new decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			this.NumContractsBox.Name = "NumContractsBox";
			this.NumContractsBox.Size = new System.Drawing.Size(48, 21);
			this.NumContractsBox.TabIndex = 4;
			this.NumContractsBox.Value = new decimal(new int[] {
																   1,
																   0,
																   0,
																   0});
			// 
			// AllContractsCheckBox
			// 
			this.AllContractsCheckBox.Location = new System.Drawing.Point(124, 24);
			this.AllContractsCheckBox.Name = "AllContractsCheckBox";
			this.AllContractsCheckBox.Size = new System.Drawing.Size(88, 24);
			this.AllContractsCheckBox.TabIndex = 5;
			this.AllContractsCheckBox.Text = "All Available";
			this.AllContractsCheckBox.CheckedChanged += new System.EventHandler(this.UpdateControls);
			// 
			// MonthsGroup
			// 
			this.MonthsGroup.Controls.Add(this.MonthsList);
			this.MonthsGroup.Controls.Add(this.MonthSelectionRadioButton);
			this.MonthsGroup.Controls.Add(this.AllMonthsRadioButton);
			this.MonthsGroup.Location = new System.Drawing.Point(8, 112);
			this.MonthsGroup.Name = "MonthsGroup";
			this.MonthsGroup.Size = new System.Drawing.Size(224, 180);
			this.MonthsGroup.TabIndex = 6;
			this.MonthsGroup.TabStop = false;
			this.MonthsGroup.Text = "Months";
			// 
			// MonthsList
			// 
			this.MonthsList.CheckOnClick = true;
			this.MonthsList.ColumnWidth = 90;
			this.MonthsList.Items.AddRange(new object[] {
															"Jan (F)",
															"Feb (G)",
															"Mar (H)",
															"Apr (J)",
															"May (K)",
															"Jun (M)",
															"Jul (N)",
															"Aug (Q)",
															"Sep (U)",
															"Oct (V)",
															"Nov (X)",
															"Dec (Z)"});
			this.MonthsList.Location = new System.Drawing.Point(8, 72);
			this.MonthsList.MultiColumn = true;
			this.MonthsList.Name = "MonthsList";
			this.MonthsList.Size = new System.Drawing.Size(200, 100);
			this.MonthsList.TabIndex = 9;
			// 
			// MonthSelectionRadioButton
			// 
			this.MonthSelectionRadioButton.Location = new System.Drawing.Point(16, 40);
			this.MonthSelectionRadioButton.Name = "MonthSelectionRadioButton";
			this.MonthSelectionRadioButton.Size = new System.Drawing.Size(104, 24);
			this.MonthSelectionRadioButton.TabIndex = 8;
			this.MonthSelectionRadioButton.Text = "Selected Only";
			this.MonthSelectionRadioButton.CheckedChanged += new System.EventHandler(this.UpdateControls);
			// 
			// AllMonthsRadioButton
			// 
			this.AllMonthsRadioButton.Location = new System.Drawing.Point(16, 16);
			this.AllMonthsRadioButton.Name = "AllMonthsRadioButton";
			this.AllMonthsRadioButton.Size = new System.Drawing.Size(104, 24);
			this.AllMonthsRadioButton.TabIndex = 7;
			this.AllMonthsRadioButton.Text = "All";
			this.AllMonthsRadioButton.CheckedChanged += new System.EventHandler(this.UpdateControls);
			// 
			// RootText
			// 
			this.RootText.Location = new System.Drawing.Point(72, 10);
			this.RootText.Name = "RootText";
			this.RootText.Size = new System.Drawing.Size(144, 21);
			this.RootText.TabIndex = 2;
			this.RootText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RootText_KeyPress);
			// 
			// RootLabel
			// 
			this.RootLabel.Location = new System.Drawing.Point(8, 10);
			this.RootLabel.Name = "RootLabel";
			this.RootLabel.Size = new System.Drawing.Size(56, 23);
			this.RootLabel.TabIndex = 1;
			this.RootLabel.Text = "Root:";
			this.RootLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// StaticPage
			// 
			this.StaticPage.Controls.Add(this.ChangeButton);
			this.StaticPage.Controls.Add(this.AllButton);
			this.StaticPage.Controls.Add(this.NoneButton);
			this.StaticPage.Controls.Add(this.DownButton);
			this.StaticPage.Controls.Add(this.UpButton);
			this.StaticPage.Controls.Add(this.DeleteButton);
			this.StaticPage.Controls.Add(this.ClearButton);
			this.StaticPage.Controls.Add(this.SymbolsList);
			this.StaticPage.Controls.Add(this.AddButton);
			this.StaticPage.Controls.Add(this.SymbolOrRangeText);
			this.StaticPage.Controls.Add(this.SymbolOrRangeLabel);
			this.StaticPage.Location = new System.Drawing.Point(4, 22);
			this.StaticPage.Name = "StaticPage";
			this.StaticPage.Size = new System.Drawing.Size(248, 302);
			this.StaticPage.TabIndex = 1;
			this.StaticPage.Text = "Static";
			// 
			// ChangeButton
			// 
			this.ChangeButton.Location = new System.Drawing.Point(184, 64);
			this.ChangeButton.Name = "ChangeButton";
			this.ChangeButton.Size = new System.Drawing.Size(56, 23);
			this.ChangeButton.TabIndex = 5;
			this.ChangeButton.Text = "Change";
			this.ChangeButton.Click += new System.EventHandler(this.ChangeButton_Click);
			// 
			// AllButton
			// 
			this.AllButton.Location = new System.Drawing.Point(184, 262);
			this.AllButton.Name = "AllButton";
			this.AllButton.Size = new System.Drawing.Size(56, 23);
			this.AllButton.TabIndex = 11;
			this.AllButton.Text = "All";
			this.AllButton.Click += new System.EventHandler(this.AllButton_Click);
			// 
			// NoneButton
			// 
			this.NoneButton.Location = new System.Drawing.Point(184, 229);
			this.NoneButton.Name = "NoneButton";
			this.NoneButton.Size = new System.Drawing.Size(56, 23);
			this.NoneButton.TabIndex = 10;
			this.NoneButton.Text = "None";
			this.NoneButton.Click += new System.EventHandler(this.NoneButton_Click);
			// 
			// DownButton
			// 
			this.DownButton.Location = new System.Drawing.Point(184, 196);
			this.DownButton.Name = "DownButton";
			this.DownButton.Size = new System.Drawing.Size(56, 23);
			this.DownButton.TabIndex = 9;
			this.DownButton.Text = "Down";
			this.DownButton.Click += new System.EventHandler(this.DownButton_Click);
			// 
			// UpButton
			// 
			this.UpButton.Location = new System.Drawing.Point(184, 163);
			this.UpButton.Name = "UpButton";
			this.UpButton.Size = new System.Drawing.Size(56, 23);
			this.UpButton.TabIndex = 8;
			this.UpButton.Text = "Up";
			this.UpButton.Click += new System.EventHandler(this.UpButton_Click);
			// 
			// DeleteButton
			// 
			this.DeleteButton.Location = new System.Drawing.Point(184, 130);
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.Size = new System.Drawing.Size(56, 23);
			this.DeleteButton.TabIndex = 7;
			this.DeleteButton.Text = "Delete";
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// ClearButton
			// 
			this.ClearButton.Location = new System.Drawing.Point(184, 97);
			this.ClearButton.Name = "ClearButton";
			this.ClearButton.Size = new System.Drawing.Size(56, 23);
			this.ClearButton.TabIndex = 6;
			this.ClearButton.Text = "Clear";
			this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
			// 
			// SymbolsList
			// 
			this.SymbolsList.Location = new System.Drawing.Point(8, 64);
			this.SymbolsList.Name = "SymbolsList";
			this.SymbolsList.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
			this.SymbolsList.Size = new System.Drawing.Size(168, 225);
			this.SymbolsList.TabIndex = 4;
			this.SymbolsList.SelectedIndexChanged += new System.EventHandler(this.SymbolsList_SelectedIndexChanged);
			// 
			// AddButton
			// 
			this.AddButton.Location = new System.Drawing.Point(184, 24);
			this.AddButton.Name = "AddButton";
			this.AddButton.Size = new System.Drawing.Size(56, 23);
			this.AddButton.TabIndex = 3;
			this.AddButton.Text = "&Add";
			this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
			// 
			// SymbolOrRangeText
			// 
			this.SymbolOrRangeText.Location = new System.Drawing.Point(8, 24);
			this.SymbolOrRangeText.Name = "SymbolOrRangeText";
			this.SymbolOrRangeText.Size = new System.Drawing.Size(168, 21);
			this.SymbolOrRangeText.TabIndex = 2;
			this.SymbolOrRangeText.TextChanged += new System.EventHandler(this.UpdateControls);
			this.SymbolOrRangeText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SymbolOrRangeText_KeyPress);
			// 
			// SymbolOrRangeLabel
			// 
			this.SymbolOrRangeLabel.Location = new System.Drawing.Point(8, 2);
			this.SymbolOrRangeLabel.Name = "SymbolOrRangeLabel";
			this.SymbolOrRangeLabel.Size = new System.Drawing.Size(80, 23);
			this.SymbolOrRangeLabel.TabIndex = 1;
			this.SymbolOrRangeLabel.Text = "Symbol/Range:";
			this.SymbolOrRangeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// EoxPage
			// 
			this.EoxPage.Controls.Add(this.EoxContractsGroup);
			this.EoxPage.Controls.Add(this.TermCombo);
			this.EoxPage.Controls.Add(this.TermLabel);
			this.EoxPage.Controls.Add(this.HoursCombo);
			this.EoxPage.Controls.Add(this.HoursLabel);
			this.EoxPage.Controls.Add(this.BasisCombo);
			this.EoxPage.Controls.Add(this.BasisLabel);
			this.EoxPage.Controls.Add(this.RegionCombo);
			this.EoxPage.Controls.Add(this.RegionLabel);
			this.EoxPage.Controls.Add(this.TypeCombo);
			this.EoxPage.Controls.Add(this.TypeLabel);
			this.EoxPage.Location = new System.Drawing.Point(4, 22);
			this.EoxPage.Name = "EoxPage";
			this.EoxPage.Size = new System.Drawing.Size(248, 302);
			this.EoxPage.TabIndex = 2;
			this.EoxPage.Text = "EOX";
			// 
			// EoxContractsGroup
			// 
            this.EoxContractsGroup.Controls.Add(this.EoxNumberOfContractsLabel);
			this.EoxContractsGroup.Controls.Add(this.EoxNumContractsBox);
			this.EoxContractsGroup.Controls.Add(this.EoxAllContractsCheckBox);
			this.EoxContractsGroup.Location = new System.Drawing.Point(12, 223);
			this.EoxContractsGroup.Name = "EoxContractsGroup";
			this.EoxContractsGroup.Size = new System.Drawing.Size(224, 64);
			this.EoxContractsGroup.TabIndex = 12;
			this.EoxContractsGroup.TabStop = false;
			this.EoxContractsGroup.Text = "Contracts";
			// 
			// EoxNumberOfContractsLabel
			// 
			this.EoxNumberOfContractsLabel.Enabled = false;
			this.EoxNumberOfContractsLabel.Location = new System.Drawing.Point(12, 24);
			this.EoxNumberOfContractsLabel.Name = "EoxNumberOfContractsLabel";
			this.EoxNumberOfContractsLabel.Size = new System.Drawing.Size(48, 23);
			this.EoxNumberOfContractsLabel.TabIndex = 4;
			this.EoxNumberOfContractsLabel.Text = "Number:";
			this.EoxNumberOfContractsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// EoxNumContractsBox
			// 
			this.EoxNumContractsBox.Location = new System.Drawing.Point(68, 24);
			this.EoxNumContractsBox.Maximum = new decimal(new int[] {
																	 84,
																	 0,
																	 0,
																	 0});
			this.EoxNumContractsBox.Minimum = new decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			this.EoxNumContractsBox.Name = "EoxNumContractsBox";
			this.EoxNumContractsBox.Size = new System.Drawing.Size(48, 21);
			this.EoxNumContractsBox.TabIndex = 4;
			this.EoxNumContractsBox.Value = new decimal(new int[] {
																   1,
																   0,
																   0,
																   0});
			// 
			// EoxAllContractsCheckBox
			// 
			this.EoxAllContractsCheckBox.Location = new System.Drawing.Point(124, 24);
			this.EoxAllContractsCheckBox.Name = "EoxAllContractsCheckBox";
			this.EoxAllContractsCheckBox.Size = new System.Drawing.Size(88, 24);
			this.EoxAllContractsCheckBox.TabIndex = 5;
			this.EoxAllContractsCheckBox.Text = "All Available";
			this.EoxAllContractsCheckBox.CheckedChanged += new System.EventHandler(this.UpdateControls);
			// 
			// TermCombo
			// 
			this.TermCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TermCombo.FormattingEnabled = true;
			this.TermCombo.Location = new System.Drawing.Point(66, 177);
			this.TermCombo.Name = "TermCombo";
			this.TermCombo.Size = new System.Drawing.Size(170, 21);
			this.TermCombo.TabIndex = 11;
			this.TermCombo.SelectedIndexChanged += new System.EventHandler(this.TermChanged);
			// 
			// TermLabel
			// 
			this.TermLabel.Location = new System.Drawing.Point(4, 176);
			this.TermLabel.Name = "TermLabel";
			this.TermLabel.Size = new System.Drawing.Size(56, 23);
			this.TermLabel.TabIndex = 10;
			this.TermLabel.Text = "Term:";
			this.TermLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// HoursCombo
			// 
			this.HoursCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.HoursCombo.FormattingEnabled = true;
			this.HoursCombo.Items.AddRange(new object[] {
															"Peak",
															"Off Peak"});
			this.HoursCombo.Location = new System.Drawing.Point(66, 132);
			this.HoursCombo.Name = "HoursCombo";
			this.HoursCombo.Size = new System.Drawing.Size(170, 21);
			this.HoursCombo.TabIndex = 9;
			// 
			// HoursLabel
			// 
			this.HoursLabel.Location = new System.Drawing.Point(4, 131);
			this.HoursLabel.Name = "HoursLabel";
			this.HoursLabel.Size = new System.Drawing.Size(56, 23);
			this.HoursLabel.TabIndex = 8;
			this.HoursLabel.Text = "Hours:";
			this.HoursLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// BasisCombo
			// 
			this.BasisCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.BasisCombo.FormattingEnabled = true;
			this.BasisCombo.Location = new System.Drawing.Point(66, 95);
			this.BasisCombo.Name = "BasisCombo";
			this.BasisCombo.Size = new System.Drawing.Size(170, 21);
			this.BasisCombo.TabIndex = 7;
			this.BasisCombo.SelectedIndexChanged += new System.EventHandler(this.EoxBasisOrMarketChanged);
			// 
			// BasisLabel
			// 
			this.BasisLabel.Location = new System.Drawing.Point(4, 94);
			this.BasisLabel.Name = "BasisLabel";
			this.BasisLabel.Size = new System.Drawing.Size(56, 23);
			this.BasisLabel.TabIndex = 6;
			this.BasisLabel.Text = "Basis:";
			this.BasisLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// RegionCombo
			// 
			this.RegionCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.RegionCombo.FormattingEnabled = true;
			this.RegionCombo.Location = new System.Drawing.Point(66, 58);
			this.RegionCombo.Name = "RegionCombo";
			this.RegionCombo.Size = new System.Drawing.Size(170, 21);
			this.RegionCombo.TabIndex = 5;
			this.RegionCombo.SelectedIndexChanged += new System.EventHandler(this.EoxRegionOrIsoChanged);
			// 
			// RegionLabel
			// 
			this.RegionLabel.Location = new System.Drawing.Point(4, 57);
			this.RegionLabel.Name = "RegionLabel";
			this.RegionLabel.Size = new System.Drawing.Size(56, 23);
			this.RegionLabel.TabIndex = 4;
			this.RegionLabel.Text = "Region:";
			this.RegionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// TypeCombo
			// 
			this.TypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TypeCombo.FormattingEnabled = true;
			this.TypeCombo.Items.AddRange(new object[] {
														   "Nat Gas",
														   "Power"});
			this.TypeCombo.Location = new System.Drawing.Point(66, 15);
			this.TypeCombo.Name = "TypeCombo";
			this.TypeCombo.Size = new System.Drawing.Size(170, 21);
			this.TypeCombo.TabIndex = 3;
			this.TypeCombo.SelectedIndexChanged += new System.EventHandler(this.EoxTypeChanged);
			// 
			// TypeLabel
			// 
			this.TypeLabel.Location = new System.Drawing.Point(4, 14);
			this.TypeLabel.Name = "TypeLabel";
			this.TypeLabel.Size = new System.Drawing.Size(56, 23);
			this.TypeLabel.TabIndex = 2;
			this.TypeLabel.Text = "Type:";
			this.TypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ForwardCurveWizard
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(666, 400);
			this.Controls.Add(this.ForwardCurveTabControl);
			this.Controls.Add(this.AtDateSelector);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ForwardCurveWizard";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Forward Curve";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ForwardCurveWizard_Load);
			this.ForwardCurveTabControl.ResumeLayout(false);
			this.DynamicPage.ResumeLayout(false);
			this.DynamicPage.PerformLayout();
			this.ContractsGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.NumContractsBox)).EndInit();
			this.MonthsGroup.ResumeLayout(false);
			this.StaticPage.ResumeLayout(false);
			this.StaticPage.PerformLayout();
			this.EoxPage.ResumeLayout(false);
			this.EoxContractsGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.EoxNumContractsBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Validation happens here rather than in a closing event; a valid curve sets OK, which
		/// also closes the dialog on platforms where the button itself carries no result.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e) {
			if(IsValid()) {
				DialogResult = DialogResult.OK;
			}
			else {
				// Clearing the result keeps the dialog open, because the OK button's own
				// DialogResult would otherwise close it.
				DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// The Cancel button's designer DialogResult is Cancel, so the dialog reports Cancel when
		/// closed this way.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// Also used by the symbol text box through SymbolOrRangeText_KeyPress, so both fields only
		/// ever receive uppercase letters from typing. The invariant culture keeps the mapping
		/// independent of the user's locale.
		/// </summary>
		private void RootText_KeyPress(object sender, KeyPressEventArgs e) {
			TextBox box = (TextBox) sender;
			if(char.IsLower(e.KeyChar)) {
				// The uppercase letter replaces the selection, and Handled drops the original
				// lowercase key.
				box.SelectedText = char.ToUpper(e.KeyChar, CultureInfo.InvariantCulture).ToString();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Adapter with the EventHandler signature so designer events can call the parameterless
		/// refresh.
		/// </summary>
		private void UpdateControls(object sender, EventArgs e) {
			UpdateControls();
		}

		private void ForwardCurveWizard_Load(object sender, System.EventArgs e) {
			// Register before the first UpdateControls so the selector can suspend the default
			// buttons.
			AtDateSelector.DefaultButtonsSuspenderResumer = this;
			UpdateControls();
		}

		#region DefaultButtonsSuspenderResumer Members

		/// <summary>
		/// Part of DefaultButtonsSuspenderResumer; the date selector calls this and
		/// ResumeDefaultButtons while it needs Enter and Escape for itself.
		/// </summary>
		public void SuspendDefaultButtons() {
			// With no Accept or Cancel button, Enter and Escape inside the date selector cannot
			// close the dialog.
			AcceptButton = null;
			CancelButton = null;
		}

		public void ResumeDefaultButtons() {
			// Restores the same buttons the designer assigns, so the keyboard defaults match the
			// form's original setup.
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		#endregion

		#region Static Page
		/// <summary>
		/// Accepts either a star-prefixed range, which expands to many symbols, or a single symbol.
		/// Every rejected input reports a popup, refocuses the text box and returns before
		/// UpdateControls runs. Added symbols become the only selection.
		/// </summary>
		private void AddButton_Click(object sender, System.EventArgs e) {
			string text = SymbolOrRangeText.Text.Trim();
			// Range syntax is "*ROOT START-END" with an optional "/EXCH". For "*ABC X1-Y2/EX" the
			// text after the star is 12 chars, so i=3, j=6, k=9 and it splits into root "ABC",
			// start "X1", end "Y2", exchange "EX".
			if(text.StartsWith("*")) {
				text = text.Substring(1);
				int i = text.IndexOf(" ");
				int j = text.LastIndexOf("-");
				// A dash before the first space belongs to the root, so it does not count as the
				// range separator.
				if(i > j)
					j = -1;
				int k = text.LastIndexOf("/");

				// A space and a dash after it are both required. The exchange part is optional.
				if(i == -1 || (j == -1 && k != -1) || j == - 1) {
					ReportError("Invalid range", SymbolOrRangeText);
					SymbolOrRangeText.Focus();
					return;
				}
				// Root is everything before the first space, so it cannot contain a space.
				string root = text.Substring(0, i);
				// The exchange is everything after the last slash; with no slash it is empty and
				// no slash is subtracted below.
				string exchange = k != - 1 ? text.Substring(k + 1) : "";
				// Length of "START-END" alone. For the example above this is 12 - 3 - 1 - 2 - 1 =
				// 5.
				int remainderLength = text.Length - root.Length - 1 - exchange.Length - (exchange.Length > 0 ? 1 : 0);
				string start = text.Substring(i + 1, j - i - 1);
				// The end runs from just after the dash for the rest of START-END. In the example,
				// remainderLength 5 minus start length 2 minus the dash leaves 2, so Substring(7,
				// 2) gives "Y2".
				string end = text.Substring(j+1, remainderLength - start.Length - 1);

				try {
					// Errors thrown while expanding the range are caught below and reported as
					// "Invalid range".
					IList symbols = FuturesSymbolReplacer.GetSymbolsInRange(root, start, end, exchange);
					if(symbols.Count == 0) {
						ReportError("Invalid or empty range", SymbolOrRangeText);
						SymbolOrRangeText.Focus();
						return;
					}
					SymbolsList.ClearSelected();
					SymbolsList.SelectionMode = SelectionMode.MultiExtended;
					foreach(string symbol in symbols)
						SymbolsList.SetSelected(SymbolsList.Items.Add(symbol), true);
					SymbolsList.SelectionMode = SelectionMode.MultiSimple;
					// SetSelected fires SelectedIndexChanged, which overwrites the text box. The
					// entered range is therefore written back here.
					SymbolOrRangeText.Text = "*" + text;
					SymbolOrRangeText.SelectAll();
					SymbolOrRangeText.Focus();
				}
				catch(Exception) {
					ReportError("Invalid range", SymbolOrRangeText);
					SymbolOrRangeText.Focus();
					return;
				}

			}
			else {
				try {
					string symbol = text;
					// Text containing ":" is added as typed, with no lookup or expiry check.
					if(symbol.IndexOf(":") == -1) {
						// Any exception from the conversion or the expiry lookup lands in the
						// catch below and is reported as "Invalid symbol".
						symbol = FuturesSymbolReplacer.GetSymbol(text);
						DateTime dt = FuturesSymbolReplacer.GetExpDateFor(symbol);
						// DateTime.MinValue means no expiry date was found for the symbol.
						if(dt == DateTime.MinValue) {
							ReportError("No expiry date for symbol", SymbolOrRangeText);
							SymbolOrRangeText.Focus();
							return;
						}
					}

					SymbolsList.ClearSelected();
					// Items.Add returns the new index, so the added symbol becomes the single
					// selection.
					SymbolsList.SelectedIndex = SymbolsList.Items.Add(symbol);
					// Restored for the same reason: adding and selecting the item rewrote the text
					// box.
					SymbolOrRangeText.Text = text;
					SymbolOrRangeText.SelectAll();
					SymbolOrRangeText.Focus();
				}
				catch(Exception) {
					ReportError("Invalid symbol", SymbolOrRangeText);
					SymbolOrRangeText.Focus();
					return;
				}
			}
			UpdateControls();
		}

		/// <summary>
		/// Applies the same checks as a single-symbol add, then overwrites the selected entry in
		/// place, keeping its position in the ordered list. Ranges are not expanded here; star text
		/// goes through GetSymbol like any other input.
		/// </summary>
		private void ChangeButton_Click(object sender, System.EventArgs e) {
			string text = SymbolOrRangeText.Text.Trim();
			try {
				string symbol = text;
				if(symbol.IndexOf(":") == -1) {
					symbol = FuturesSymbolReplacer.GetSymbol(text);
					DateTime dt = FuturesSymbolReplacer.GetExpDateFor(symbol);
					if(dt == DateTime.MinValue) {
						ReportError("No expiry date for symbol", SymbolOrRangeText);
						SymbolOrRangeText.Focus();
						return;
					}
				}
				// Change is enabled only with exactly one selected item, so index 0 is that item.
				SymbolsList.Items[SymbolsList.SelectedIndices[0]] = symbol;
				// Writing the item back triggers list events that may change the edit box, so the
				// typed text is put back.
				SymbolOrRangeText.Text = text;
				SymbolOrRangeText.SelectAll();
				SymbolOrRangeText.Focus();
			}
			catch(Exception) {
				ReportError("Invalid symbol", SymbolOrRangeText);
				SymbolOrRangeText.Focus();
			}
		}


		private void SymbolOrRangeText_KeyPress(object sender, KeyPressEventArgs e) {
			// KeyPress fires before the character is inserted. TextChanged also calls
			// UpdateControls to see the final text.
			RootText_KeyPress(sender, e);
			UpdateControls();
		}

		/// <summary>
		/// Copying the single selection into the edit box is what lets Change edit an existing
		/// symbol. Any other selection count empties the box, which keeps Change disabled.
		/// </summary>
		private void SymbolsList_SelectedIndexChanged(object sender, System.EventArgs e) {
			if(SymbolsList.SelectedIndices.Count == 1) {
				// A single selection is copied into the edit box so it can be changed.
				SymbolOrRangeText.Text = (string) SymbolsList.SelectedItem;
				SymbolOrRangeText.SelectAll();
			}
			else
				SymbolOrRangeText.Text = "";
			UpdateControls();
		}

		/// <summary>
		/// Removes every symbol at once; with an empty list, IsValid then refuses the Static tab.
		/// </summary>
		private void ClearButton_Click(object sender, System.EventArgs e) {
			SymbolsList.Items.Clear();
			UpdateControls();
		}

		private void DeleteButton_Click(object sender, System.EventArgs e) {
			// Removing from the highest index down leaves the lower selected indices valid.
			for(int i = SymbolsList.SelectedIndices.Count - 1; i >= 0; i--)
				SymbolsList.Items.RemoveAt(SymbolsList.SelectedIndices[i]);
			UpdateControls();
		}

		/// <summary>
		/// Up is enabled only when the first selected index is above 0, so every index minus one
		/// here is still valid.
		/// </summary>
		private void UpButton_Click(object sender, System.EventArgs e) {
			int[] selectedIndices = new int[SymbolsList.SelectedIndices.Count];
			// New positions are captured before swapping because the selection is rebuilt from
			// them afterwards.
			for(int i = 0; i < SymbolsList.SelectedIndices.Count; i++)
				selectedIndices[i] = SymbolsList.SelectedIndices[i] - 1;

			// Ascending order lets an adjacent selected block move as one. Selected items at 2 and
			// 3 end up at 1 and 2.
			for(int i = 0; i < SymbolsList.SelectedIndices.Count; i++)
				SwapItems(SymbolsList.SelectedIndices[i], SymbolsList.SelectedIndices[i] - 1);

			// Selection is rebuilt from the saved new positions, so the moved items stay
			// highlighted. For selected items at 2 and 3 the selection becomes 1 and 2.
			SymbolsList.ClearSelected();
			SymbolsList.SelectionMode = SelectionMode.MultiExtended;
			for(int i = 0; i < selectedIndices.Length; i++)
				SymbolsList.SetSelected(selectedIndices[i], true);
			SymbolsList.SelectionMode = SelectionMode.MultiSimple;
			UpdateControls();
		}

		/// <summary>
		/// Down is enabled only when the last selected index is below Count - 1, so every index
		/// plus one is still in range.
		/// </summary>
		private void DownButton_Click(object sender, System.EventArgs e) {
			int[] selectedIndices = new int[SymbolsList.SelectedIndices.Count];
			for(int i = 0; i < SymbolsList.SelectedIndices.Count; i++)
				selectedIndices[i] = SymbolsList.SelectedIndices[i] + 1;

			// Descending order for the same reason, mirrored for moving down.
			for(int i = SymbolsList.SelectedIndices.Count - 1; i >= 0; i--)
				SwapItems(SymbolsList.SelectedIndices[i], SymbolsList.SelectedIndices[i] + 1);

			SymbolsList.ClearSelected();
			SymbolsList.SelectionMode = SelectionMode.MultiExtended;
			for(int i = 0; i < selectedIndices.Length; i++)
				SymbolsList.SetSelected(selectedIndices[i], true);
			SymbolsList.SelectionMode = SelectionMode.MultiSimple;
			UpdateControls();
		}

		/// <summary>
		/// Exchanges two entries by value; both indexes must be inside the list and both items must
		/// be strings.
		/// </summary>
		private void SwapItems(int ind1, int ind2) {
			string text1 = (string) SymbolsList.Items[ind1];
			string text2 = (string) SymbolsList.Items[ind2];
			SymbolsList.Items[ind1] = text2;
			SymbolsList.Items[ind2] = text1;
		}

		/// <summary>
		/// Only the highlight is removed; the symbols stay in the list.
		/// </summary>
		private void NoneButton_Click(object sender, System.EventArgs e) {
			SymbolsList.ClearSelected();
		}

		/// <summary>
		/// Selects every symbol so that Delete or a move acts on the whole list.
		/// </summary>
		private void AllButton_Click(object sender, System.EventArgs e) {
			SymbolsList.SelectionMode = SelectionMode.MultiExtended;
			for(int i = 0; i < SymbolsList.Items.Count; i++)
				SymbolsList.SetSelected(i, true);
			SymbolsList.SelectionMode = SelectionMode.MultiSimple;
		}
        #endregion

        /// <summary>
        /// Index 0 is "Nat Gas" and index 1 "Power" per the designer; the helper calls take the
        /// same index to choose which lists and labels apply.
        /// </summary>
        private void EoxTypeChanged(object sender, EventArgs e)
        {
            int selected = TypeCombo.SelectedIndex;
            RegionCombo.Items.Clear();
            foreach (string region in EoxGuiHelper.GetRegionsOrIsos(selected))
                RegionCombo.Items.Add(region);
            
            // Index 0 assumes the helper returned at least one region. This fires
            // EoxRegionOrIsoChanged, which cascades into basis and hours.
            RegionCombo.SelectedIndex = 0;
            if (selected == 0)
            {
                RegionLabel.Text = "Region:";
                BasisLabel.Text = "Basis:";
            }
            else
            {
                RegionLabel.Text = "Iso:";
                BasisLabel.Text = "Market:";
            }

            // The term list is refilled after the region cascade, so the term reset below happens
            // last.
            TermCombo.Items.Clear();
            foreach (string term in EoxGuiHelper.GetTerms(selected))
                TermCombo.Items.Add(term);
            // Fires TermChanged, so switching type also resets the contract limit and value.
            TermCombo.SelectedIndex = 0;
        }

        private void EoxRegionOrIsoChanged(object sender, EventArgs e)
        {
            int selected = TypeCombo.SelectedIndex;
            // Null when no region is selected; the helper receives it as is.
            string regionOrIso = RegionCombo.SelectedItem as string;

            BasisCombo.Items.Clear();
            // The basis list depends on both type and region, so it is rebuilt from scratch each
            // time either changes.
            foreach (string basisOrMarket in EoxGuiHelper.GetBasisesOrMarkets(selected, regionOrIso))
                BasisCombo.Items.Add(basisOrMarket);

            // Fires EoxBasisOrMarketChanged, which recomputes whether Hours applies.
            BasisCombo.SelectedIndex = 0;
        }

        private void EoxBasisOrMarketChanged(object sender, EventArgs e)
        {
            int selected = TypeCombo.SelectedIndex;
            string regionOrIso = RegionCombo.SelectedItem as string;
            string basisOrMarket = BasisCombo.SelectedItem as string;

            // Only enablement changes here; the selected hours entry is kept, and the setter sets
            // it after this has run.
            HoursCombo.Enabled = EoxGuiHelper.IsHoursEnabled(selected, regionOrIso, basisOrMarket);
        }

        /// <summary>
        /// Any change of term overwrites the contract count the user chose, which is why the setter
        /// restores the count only after selecting the term.
        /// </summary>
        private void TermChanged(object sender, EventArgs e)
        {
            int selected = TypeCombo.SelectedIndex;
            
            // A monthly term allows up to 84 contracts, other terms up to 7. Maximum is set first
            // so that 84 fits when raising the limit.
            if (EoxGuiHelper.GetTermCode(selected, TermCombo.SelectedIndex) == "M")
            {
                EoxNumContractsBox.Maximum = 84;
                EoxNumContractsBox.Value = 84;
            }
            else
            {
                EoxNumContractsBox.Maximum = 7;
                EoxNumContractsBox.Value = 7;
            }
        }
    }
}
