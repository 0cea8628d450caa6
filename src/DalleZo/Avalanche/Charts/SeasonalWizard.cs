/*
 * A modal dialog collects years, a season range and a contract form, and turns them into seasonal
 * chart expressions. On load it fills the year list and sets defaults. The radio-button and
 * checkbox handlers enable only the controls that the chosen options use. OK runs validation and
 * keeps the dialog open if it fails. Callers then read Expressions, which gives one string per
 * selected year, or Expression, which merges them into one. Both rebuild their text from the
 * current control state each time they are read.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Collections;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using AvalancheResources;

namespace DalleZo.Avalanche.Charts
{
	public class SeasonalWizard : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox YearsGroup;
		private System.Windows.Forms.GroupBox SeasonGroup;
		private System.Windows.Forms.GroupBox ContractFormGroup;
		private System.Windows.Forms.ComboBox MonthFrom;
		private System.Windows.Forms.ComboBox MonthTo;
		private System.Windows.Forms.RadioButton WholeYearRadioButton;
		private System.Windows.Forms.RadioButton MonthRangeRadioButton;
		/// <summary>
		/// Multi-select list; each selected year produces one entry in Expressions, in
		/// selection-list order.
		/// </summary>
		private System.Windows.Forms.ListBox YearsList;
		private System.Windows.Forms.RadioButton SingleInstrumentRadioButton;
		private System.Windows.Forms.RadioButton SingleRootFuturesRadioButton;
		private System.Windows.Forms.TextBox SymbolText;
		private System.Windows.Forms.TextBox RootText;
		/// <summary>
		/// Items run Jan to Dec, so index plus one is the month number, and the second-last
		/// character of each item is its month letter.
		/// </summary>
		private System.Windows.Forms.ComboBox ExpiryMonthCombo;
		private System.Windows.Forms.Label ToLabel;
		private System.Windows.Forms.Label SymbolLabel;
		private System.Windows.Forms.Label RootLabel;
		private System.Windows.Forms.Label ExpiryMonthLabel;
		private System.Windows.Forms.CheckBox PriorToExpirationCheckBox;
		/// <summary>
		/// Item at index i means i+1 years, which is how Expressions turns the selection into an
		/// offset.
		/// </summary>
		private System.Windows.Forms.ComboBox OffsetCombo;
		private System.Windows.Forms.Label OffsetLabel;
		private System.Windows.Forms.Label SuffixLabel;
		private System.Windows.Forms.TextBox SuffixText;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Label lblSuffixDescription;
		private System.Windows.Forms.RadioButton DailyRangeRadioButton;
		private System.Windows.Forms.Label DailyToLabel;
		private System.Windows.Forms.DateTimePicker DateTimePickerTo;
		private System.Windows.Forms.DateTimePicker DateTimePickerFrom;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public SeasonalWizard()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.YearsGroup = new System.Windows.Forms.GroupBox();
			this.YearsList = new System.Windows.Forms.ListBox();
			this.SeasonGroup = new System.Windows.Forms.GroupBox();
			this.MonthRangeRadioButton = new System.Windows.Forms.RadioButton();
			this.WholeYearRadioButton = new System.Windows.Forms.RadioButton();
			this.MonthTo = new System.Windows.Forms.ComboBox();
			this.MonthFrom = new System.Windows.Forms.ComboBox();
			this.ToLabel = new System.Windows.Forms.Label();
			this.ContractFormGroup = new System.Windows.Forms.GroupBox();
			this.lblSuffixDescription = new System.Windows.Forms.Label();
			this.SuffixText = new System.Windows.Forms.TextBox();
			this.SuffixLabel = new System.Windows.Forms.Label();
			this.OffsetCombo = new System.Windows.Forms.ComboBox();
			this.OffsetLabel = new System.Windows.Forms.Label();
			this.PriorToExpirationCheckBox = new System.Windows.Forms.CheckBox();
			this.ExpiryMonthCombo = new System.Windows.Forms.ComboBox();
			this.ExpiryMonthLabel = new System.Windows.Forms.Label();
			this.RootText = new System.Windows.Forms.TextBox();
			this.RootLabel = new System.Windows.Forms.Label();
			this.SymbolText = new System.Windows.Forms.TextBox();
			this.SymbolLabel = new System.Windows.Forms.Label();
			this.SingleRootFuturesRadioButton = new System.Windows.Forms.RadioButton();
			this.SingleInstrumentRadioButton = new System.Windows.Forms.RadioButton();
			this.lblDescription = new System.Windows.Forms.Label();
			this.DailyRangeRadioButton = new System.Windows.Forms.RadioButton();
			this.DateTimePickerFrom = new System.Windows.Forms.DateTimePicker();
			this.DateTimePickerTo = new System.Windows.Forms.DateTimePicker();
			this.DailyToLabel = new System.Windows.Forms.Label();
			this.YearsGroup.SuspendLayout();
			this.SeasonGroup.SuspendLayout();
			this.ContractFormGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(304, 393);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 41;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(384, 393);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 42;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// YearsGroup
			// 
			this.YearsGroup.Controls.Add(this.YearsList);
			this.YearsGroup.Location = new System.Drawing.Point(8, 16);
			this.YearsGroup.Name = "YearsGroup";
			this.YearsGroup.Size = new System.Drawing.Size(212, 168);
			this.YearsGroup.TabIndex = 10;
			this.YearsGroup.TabStop = false;
			this.YearsGroup.Text = "Years";
			// 
			// YearsList
			// 
			this.YearsList.Location = new System.Drawing.Point(24, 32);
			this.YearsList.Name = "YearsList";
			this.YearsList.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
			this.YearsList.Size = new System.Drawing.Size(168, 121);
			this.YearsList.TabIndex = 11;
			// 
			// SeasonGroup
			// 
			this.SeasonGroup.Controls.Add(this.DailyToLabel);
			this.SeasonGroup.Controls.Add(this.DateTimePickerTo);
			this.SeasonGroup.Controls.Add(this.DateTimePickerFrom);
			this.SeasonGroup.Controls.Add(this.DailyRangeRadioButton);
			this.SeasonGroup.Controls.Add(this.MonthRangeRadioButton);
			this.SeasonGroup.Controls.Add(this.WholeYearRadioButton);
			this.SeasonGroup.Controls.Add(this.MonthTo);
			this.SeasonGroup.Controls.Add(this.MonthFrom);
			this.SeasonGroup.Controls.Add(this.ToLabel);
			this.SeasonGroup.Location = new System.Drawing.Point(8, 192);
			this.SeasonGroup.Name = "SeasonGroup";
			this.SeasonGroup.Size = new System.Drawing.Size(212, 191);
			this.SeasonGroup.TabIndex = 20;
			this.SeasonGroup.TabStop = false;
			this.SeasonGroup.Text = "Season";
			// 
			// MonthRangeRadioButton
			// 
			this.MonthRangeRadioButton.Location = new System.Drawing.Point(16, 56);
			this.MonthRangeRadioButton.Name = "MonthRangeRadioButton";
			this.MonthRangeRadioButton.Size = new System.Drawing.Size(136, 24);
			this.MonthRangeRadioButton.TabIndex = 22;
			this.MonthRangeRadioButton.Text = "Specify Month Range";
			this.MonthRangeRadioButton.CheckedChanged += new System.EventHandler(this.SeasonOptionCheckedChanged);
			// 
			// WholeYearRadioButton
			// 
			this.WholeYearRadioButton.Checked = true;
			this.WholeYearRadioButton.Location = new System.Drawing.Point(16, 24);
			this.WholeYearRadioButton.Name = "WholeYearRadioButton";
			this.WholeYearRadioButton.Size = new System.Drawing.Size(104, 24);
			this.WholeYearRadioButton.TabIndex = 21;
			this.WholeYearRadioButton.TabStop = true;
			this.WholeYearRadioButton.Text = "Whole Year";
			this.WholeYearRadioButton.CheckedChanged += new System.EventHandler(this.SeasonOptionCheckedChanged);
			// 
			// MonthTo
			// 
			this.MonthTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.MonthTo.Enabled = false;
			this.MonthTo.Items.AddRange(new object[] {
															 "Jan",
															 "Feb",
															 "Mar",
															 "Apr",
															 "May",
															 "Jun",
															 "Jul",
															 "Aug",
															 "Sep",
															 "Oct",
															 "Nov",
															 "Dec"});
			this.MonthTo.Location = new System.Drawing.Point(118, 89);
			this.MonthTo.Name = "MonthTo";
			this.MonthTo.Size = new System.Drawing.Size(79, 21);
			this.MonthTo.TabIndex = 24;
			// 
			// MonthFrom
			// 
			this.MonthFrom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.MonthFrom.Enabled = false;
			this.MonthFrom.Items.AddRange(new object[] {
															   "Jan",
															   "Feb",
															   "Mar",
															   "Apr",
															   "May",
															   "Jun",
															   "Jul",
															   "Aug",
															   "Sep",
															   "Oct",
															   "Nov",
															   "Dec"});
			this.MonthFrom.Location = new System.Drawing.Point(16, 89);
			this.MonthFrom.Name = "MonthFrom";
			this.MonthFrom.Size = new System.Drawing.Size(79, 21);
			this.MonthFrom.TabIndex = 23;
			// 
			// ToLabel
			// 
			this.ToLabel.AutoSize = true;
			this.ToLabel.Enabled = false;
			this.ToLabel.Location = new System.Drawing.Point(101, 93);
			this.ToLabel.Name = "ToLabel";
			this.ToLabel.Size = new System.Drawing.Size(11, 13);
			this.ToLabel.TabIndex = 1;
			this.ToLabel.Text = "-";
			this.ToLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ContractFormGroup
			// 
			this.ContractFormGroup.Controls.Add(this.lblSuffixDescription);
			this.ContractFormGroup.Controls.Add(this.SuffixText);
			this.ContractFormGroup.Controls.Add(this.SuffixLabel);
			this.ContractFormGroup.Controls.Add(this.OffsetCombo);
			this.ContractFormGroup.Controls.Add(this.OffsetLabel);
			this.ContractFormGroup.Controls.Add(this.PriorToExpirationCheckBox);
			this.ContractFormGroup.Controls.Add(this.ExpiryMonthCombo);
			this.ContractFormGroup.Controls.Add(this.ExpiryMonthLabel);
			this.ContractFormGroup.Controls.Add(this.RootText);
			this.ContractFormGroup.Controls.Add(this.RootLabel);
			this.ContractFormGroup.Controls.Add(this.SymbolText);
			this.ContractFormGroup.Controls.Add(this.SymbolLabel);
			this.ContractFormGroup.Controls.Add(this.SingleRootFuturesRadioButton);
			this.ContractFormGroup.Controls.Add(this.SingleInstrumentRadioButton);
			this.ContractFormGroup.Location = new System.Drawing.Point(232, 16);
			this.ContractFormGroup.Name = "ContractFormGroup";
			this.ContractFormGroup.Size = new System.Drawing.Size(266, 367);
			this.ContractFormGroup.TabIndex = 30;
			this.ContractFormGroup.TabStop = false;
			this.ContractFormGroup.Text = "Contract Form";
			// 
			// lblSuffixDescription
			// 
			this.lblSuffixDescription.Enabled = false;
			this.lblSuffixDescription.Location = new System.Drawing.Point(80, 237);
			this.lblSuffixDescription.Name = "lblSuffixDescription";
			this.lblSuffixDescription.Size = new System.Drawing.Size(96, 16);
			this.lblSuffixDescription.TabIndex = 39;
			this.lblSuffixDescription.Text = "(i.e. -ICE or =2)";
			// 
			// SuffixText
			// 
			this.SuffixText.Enabled = false;
			this.SuffixText.Location = new System.Drawing.Point(80, 213);
			this.SuffixText.Name = "SuffixText";
			this.SuffixText.Size = new System.Drawing.Size(136, 21);
			this.SuffixText.TabIndex = 35;
			this.SuffixText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxKeyPressed);
			// 
			// SuffixLabel
			// 
			this.SuffixLabel.Enabled = false;
			this.SuffixLabel.Location = new System.Drawing.Point(16, 213);
			this.SuffixLabel.Name = "SuffixLabel";
			this.SuffixLabel.Size = new System.Drawing.Size(64, 23);
			this.SuffixLabel.TabIndex = 38;
			this.SuffixLabel.Text = "Suffix:";
			this.SuffixLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// OffsetCombo
			// 
			this.OffsetCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.OffsetCombo.Enabled = false;
			this.OffsetCombo.Items.AddRange(new object[] {
															 "1 year prior to expiration",
															 "2 years prior to expiration",
															 "3 years prior to expiration",
															 "4 years prior to expiration",
															 "5 years prior to expiration",
															 "6 years prior to expiration",
															 "7 years prior to expiration",
															 "8 years prior to expiration",
															 "9 years prior to expiration",
															 "10 years prior to expiration"});
			this.OffsetCombo.Location = new System.Drawing.Point(64, 326);
			this.OffsetCombo.Name = "OffsetCombo";
			this.OffsetCombo.Size = new System.Drawing.Size(152, 21);
			this.OffsetCombo.TabIndex = 38;
			// 
			// OffsetLabel
			// 
			this.OffsetLabel.Enabled = false;
			this.OffsetLabel.Location = new System.Drawing.Point(16, 326);
			this.OffsetLabel.Name = "OffsetLabel";
			this.OffsetLabel.Size = new System.Drawing.Size(40, 23);
			this.OffsetLabel.TabIndex = 10;
			this.OffsetLabel.Text = "Years:";
			this.OffsetLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// PriorToExpirationCheckBox
			// 
			this.PriorToExpirationCheckBox.Enabled = false;
			this.PriorToExpirationCheckBox.Location = new System.Drawing.Point(19, 296);
			this.PriorToExpirationCheckBox.Name = "PriorToExpirationCheckBox";
			this.PriorToExpirationCheckBox.Size = new System.Drawing.Size(176, 24);
			this.PriorToExpirationCheckBox.TabIndex = 37;
			this.PriorToExpirationCheckBox.Text = "Pick period prior to expiration";
			this.PriorToExpirationCheckBox.CheckedChanged += new System.EventHandler(this.SpecifyOffsetCheckedChanged);
			// 
			// ExpiryMonthCombo
			// 
			this.ExpiryMonthCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ExpiryMonthCombo.Enabled = false;
			this.ExpiryMonthCombo.Items.AddRange(new object[] {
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
			this.ExpiryMonthCombo.Location = new System.Drawing.Point(80, 261);
			this.ExpiryMonthCombo.Name = "ExpiryMonthCombo";
			this.ExpiryMonthCombo.Size = new System.Drawing.Size(136, 21);
			this.ExpiryMonthCombo.TabIndex = 36;
			// 
			// ExpiryMonthLabel
			// 
			this.ExpiryMonthLabel.Enabled = false;
			this.ExpiryMonthLabel.Location = new System.Drawing.Point(8, 261);
			this.ExpiryMonthLabel.Name = "ExpiryMonthLabel";
			this.ExpiryMonthLabel.Size = new System.Drawing.Size(72, 23);
			this.ExpiryMonthLabel.TabIndex = 6;
			this.ExpiryMonthLabel.Text = "Exp. Month:";
			this.ExpiryMonthLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// RootText
			// 
			this.RootText.Enabled = false;
			this.RootText.Location = new System.Drawing.Point(80, 181);
			this.RootText.Name = "RootText";
			this.RootText.Size = new System.Drawing.Size(136, 21);
			this.RootText.TabIndex = 34;
			this.RootText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxKeyPressed);
			// 
			// RootLabel
			// 
			this.RootLabel.Enabled = false;
			this.RootLabel.Location = new System.Drawing.Point(16, 181);
			this.RootLabel.Name = "RootLabel";
			this.RootLabel.Size = new System.Drawing.Size(64, 23);
			this.RootLabel.TabIndex = 4;
			this.RootLabel.Text = "Root:";
			this.RootLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SymbolText
			// 
			this.SymbolText.Location = new System.Drawing.Point(80, 80);
			this.SymbolText.Name = "SymbolText";
			this.SymbolText.Size = new System.Drawing.Size(136, 21);
			this.SymbolText.TabIndex = 32;
			this.SymbolText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxKeyPressed);
			// 
			// SymbolLabel
			// 
			this.SymbolLabel.Location = new System.Drawing.Point(24, 80);
			this.SymbolLabel.Name = "SymbolLabel";
			this.SymbolLabel.Size = new System.Drawing.Size(56, 23);
			this.SymbolLabel.TabIndex = 2;
			this.SymbolLabel.Text = "Symbol:";
			this.SymbolLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SingleRootFuturesRadioButton
			// 
			this.SingleRootFuturesRadioButton.Location = new System.Drawing.Point(8, 129);
			this.SingleRootFuturesRadioButton.Name = "SingleRootFuturesRadioButton";
			this.SingleRootFuturesRadioButton.Size = new System.Drawing.Size(128, 24);
			this.SingleRootFuturesRadioButton.TabIndex = 33;
			this.SingleRootFuturesRadioButton.Text = "Single Root Futures";
			this.SingleRootFuturesRadioButton.CheckedChanged += new System.EventHandler(this.ContractFormOptionCheckChanged);
			// 
			// SingleInstrumentRadioButton
			// 
			this.SingleInstrumentRadioButton.Checked = true;
			this.SingleInstrumentRadioButton.Location = new System.Drawing.Point(8, 32);
			this.SingleInstrumentRadioButton.Name = "SingleInstrumentRadioButton";
			this.SingleInstrumentRadioButton.Size = new System.Drawing.Size(256, 24);
			this.SingleInstrumentRadioButton.TabIndex = 31;
			this.SingleInstrumentRadioButton.TabStop = true;
			this.SingleInstrumentRadioButton.Text = "Single Symbol (i.e. Stock, Index, Continuation)";
			this.SingleInstrumentRadioButton.CheckedChanged += new System.EventHandler(this.ContractFormOptionCheckChanged);
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(16, 393);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(280, 32);
			this.lblDescription.TabIndex = 64;
			this.lblDescription.Text = "Note: Custom Seasonal Charts can be created outside this wizard, view help files for Symbol Examples";
			// 
			// DailyRangeRadioButton
			// 
			this.DailyRangeRadioButton.Location = new System.Drawing.Point(16, 120);
			this.DailyRangeRadioButton.Name = "DailyRangeRadioButton";
			this.DailyRangeRadioButton.Size = new System.Drawing.Size(136, 24);
			this.DailyRangeRadioButton.TabIndex = 25;
			this.DailyRangeRadioButton.Text = "Specify Day Range";
			this.DailyRangeRadioButton.CheckedChanged += new System.EventHandler(this.SeasonOptionCheckedChanged);
			// 
			// DateTimePickerFrom
			// 
			this.DateTimePickerFrom.Enabled = false;
			this.DateTimePickerFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.DateTimePickerFrom.Location = new System.Drawing.Point(16, 150);
			this.DateTimePickerFrom.Name = "DateTimePickerFrom";
			this.DateTimePickerFrom.Size = new System.Drawing.Size(79, 21);
			this.DateTimePickerFrom.TabIndex = 26;
			// 
			// DateTimePickerTo
			// 
			this.DateTimePickerTo.Enabled = false;
			this.DateTimePickerTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.DateTimePickerTo.Location = new System.Drawing.Point(118, 150);
			this.DateTimePickerTo.Name = "DateTimePickerTo";
			this.DateTimePickerTo.Size = new System.Drawing.Size(79, 21);
			this.DateTimePickerTo.TabIndex = 27;
			// 
			// DailyToLabel
			// 
			this.DailyToLabel.AutoSize = true;
			this.DailyToLabel.Enabled = false;
			this.DailyToLabel.Location = new System.Drawing.Point(101, 154);
			this.DailyToLabel.Name = "DailyToLabel";
			this.DailyToLabel.Size = new System.Drawing.Size(11, 13);
			this.DailyToLabel.TabIndex = 28;
			this.DailyToLabel.Text = "-";
			this.DailyToLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SeasonalWizard
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(506, 432);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.ContractFormGroup);
			this.Controls.Add(this.SeasonGroup);
			this.Controls.Add(this.YearsGroup);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SeasonalWizard";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Seasonal";
			this.Load += new System.EventHandler(this.SeasonalWizard_Load);
			this.YearsGroup.ResumeLayout(false);
			this.SeasonGroup.ResumeLayout(false);
			this.SeasonGroup.PerformLayout();
			this.ContractFormGroup.ResumeLayout(false);
			this.ContractFormGroup.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private void SeasonalWizard_Load(object sender, System.EventArgs e)
		{
			// populate the years
			int thisyear, x;
			// Adding a month first means that during December the following year already leads the
			// list; the loop then adds 41 years, from thisyear down to thisyear-40.
			thisyear = DateTime.Now.AddMonths(1).Year;
			for(x=thisyear; x>=(thisyear-40); x--)
				this.YearsList.Items.Add(x);

			// set some defaults
			MonthFrom.SelectedIndex = 0;
			// Index 11 is Dec, so the default month range covers the whole year, Jan-Dec.
			MonthTo.SelectedIndex = 11;
			ExpiryMonthCombo.SelectedIndex = 0;
			OffsetCombo.SelectedIndex = 0;

			DateTimePickerFrom.Value = new DateTime(thisyear, 1, 1);
			DateTimePickerTo.Value = new DateTime(thisyear, 12, 31);
		}

		/// <summary>
		/// Enabled state depends on which button raised the event, not on its Checked value, so
		/// each group's controls follow whichever radio button last reported a change.
		/// </summary>
		private void SeasonOptionCheckedChanged(object sender, System.EventArgs e)
		{
			// only enable textboxes if rangegroup is active
			bool isRange;
			isRange = (object) MonthRangeRadioButton == sender;
			MonthFrom.Enabled = isRange;
			MonthTo.Enabled = isRange;
			ToLabel.Enabled = isRange;

			bool isdailyrange = (object) DailyRangeRadioButton == sender;
			DateTimePickerFrom.Enabled = isdailyrange;
			DateTimePickerTo.Enabled = isdailyrange;
			DailyToLabel.Enabled = isdailyrange;
		}

		/// <summary>
		/// The symbol controls are enabled exactly when the root-futures controls are disabled; the
		/// offset controls also need the prior-to-expiration box ticked.
		/// </summary>
		private void ContractFormOptionCheckChanged(object sender, System.EventArgs e)
		{
			bool isRootFutures;
			isRootFutures = (object) SingleRootFuturesRadioButton==sender;

			// enable symbol tb if instrument group is active
			SymbolLabel.Enabled = !isRootFutures;
			SymbolText.Enabled = !isRootFutures;

			RootLabel.Enabled = isRootFutures;
			RootText.Enabled = isRootFutures;
			SuffixLabel.Enabled = isRootFutures;
			SuffixText.Enabled = isRootFutures;
			ExpiryMonthLabel.Enabled = isRootFutures;
			ExpiryMonthCombo.Enabled = isRootFutures;
			PriorToExpirationCheckBox.Enabled = isRootFutures;
			lblSuffixDescription.Enabled = isRootFutures;

			bool isOffsetSpecified = PriorToExpirationCheckBox.Checked && isRootFutures;
			OffsetLabel.Enabled = isOffsetSpecified;
			OffsetCombo.Enabled = isOffsetSpecified;
		}

		private void SpecifyOffsetCheckedChanged(object sender, System.EventArgs e)
		{
			// Needs root futures as well, so ticking the box can't enable the offset while a
			// single symbol is chosen.
			bool isOffsetSpecified = PriorToExpirationCheckBox.Checked && SingleRootFuturesRadioButton.Checked;
			OffsetLabel.Enabled = isOffsetSpecified;
			OffsetCombo.Enabled = isOffsetSpecified;
		}

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			// btnOk already carries DialogResult.OK; resetting it to None on failure stops the
			// form from closing.
			if(IsValid())
				this.DialogResult = DialogResult.OK;
			else 
				this.DialogResult = DialogResult.None;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, which is shown under the offending
		/// control and given focus. Month order and date order are not checked.
		/// </summary>
		private bool IsValid()
		{
			if(this.YearsList.SelectedItems.Count == 0) 
			{
				ReportError(@"No years selected", YearsList);
				YearsList.Focus();
				return false;
			}

			if(SingleInstrumentRadioButton.Checked && SymbolText.Text.Length == 0)
			{
				ReportError(@"No symbol entered", SymbolText);
				SymbolText.Focus();
				return false;
			}

			if(SingleRootFuturesRadioButton.Checked && RootText.Text.Length==0) 
			{
				ReportError(@"No root entered", RootText);
				RootText.Focus();
				return false;
			}
			return true;
		}

		public string Expression
		{
			get
			{
				string[] expressions = Expressions;
				StringBuilder sb = new StringBuilder();
				sb.Append("=");
				for (int i=0; i<expressions.Length; i++)
				{
					// Each entry starts with '=', which is dropped before joining; e.g.
					// "='ES'[2020]" and "='ES'[2021]" give "='ES'[2020]|'ES'[2021]". With no years
					// selected the result is "=".
					sb.Append(expressions[i].Substring(1));
					if (i<expressions.Length-1)
						sb.Append("|");
				}
				return sb.ToString();
			}
		}

		private string putTicksAround(string text)
		{
			// Only the first '@' counts: "ABC" becomes "'ABC'", while "X@Y" becomes "X@'Y'",
			// leaving the part before '@' unquoted.
			int i = text.IndexOf('@');
			if (i>=0)
			{
				string t1 = text.Substring(0, i);
				string t2 = text.Substring(i+1);
				return t1+"@'"+t2+"'";
			}
			return "'" + text + "'";
		}

		public string[] Expressions
		{
			get
			{
				ArrayList expressions = new ArrayList();
				for (int i=0; i<YearsList.SelectedItems.Count; i++)
				{
					string year = YearsList.SelectedItems[i].ToString();
					StringBuilder expression = new StringBuilder();

					if(this.SingleInstrumentRadioButton.Checked) 
					{
						expression.Append("=");
						expression.Append(putTicksAround(SymbolText.Text));

						expression.Append("[");
						expression.Append(year);

						// Symbol "ES", year 2020 and a Mar-Jun range give "='ES'[2020/3-6]"; Whole
						// Year leaves just "[2020]".
						if(this.MonthRangeRadioButton.Checked)
						{
							expression.Append('/');
							expression.Append(MonthFrom.SelectedIndex+1);
							expression.Append('-');
							expression.Append(MonthTo.SelectedIndex+1);
						}
						else if(this.DailyRangeRadioButton.Checked) 
						{
							// Only the pickers' month and day are used, so the year chosen in the
							// pickers is ignored and the list year applies.
							DateTime dFrom = DateTimePickerFrom.Value;
							DateTime dTo = DateTimePickerTo.Value;
							expression.Append('/');
							expression.Append(dFrom.Month);
							expression.Append('/');
							expression.Append(dFrom.Day);
							expression.Append('-');
							expression.Append(dTo.Month);
							expression.Append('/');
							expression.Append(dTo.Day);
						}

						expression.Append(']');
					} 
					else if(this.SingleRootFuturesRadioButton.Checked) 
					{
						expression.Append("='");
						expression.Append(this.RootText.Text);

						// The root and the contract code are separated by a space inside the
						// quotes.
						expression.Append(" ");

						// "Mar (H)" yields the letter H from its second-last character and month 3
						// from the index.
						string expiry = this.ExpiryMonthCombo.SelectedItem.ToString();
						int month = ExpiryMonthCombo.SelectedIndex+1;

						// The upper-cased copy is used only for the exchange test; the suffix
						// appended later is the text as typed.
						string sfx = this.SuffixText.Text.ToUpper(CultureInfo.InvariantCulture);
						int tempyear = int.Parse(year);
						// The offset shifts only the contract year passed to EncodeYear; e.g. year
						// 2020 with "2 years prior" encodes 2022 but the range still reads [2020].
						int offset = this.PriorToExpirationCheckBox.Checked 
							? this.OffsetCombo.SelectedIndex+1 
							: 0;

						// For these three suffixes the year code goes before the month letter and
						// EncodeYear gets true; for all others the letter comes first and it gets
						// false.
						if(sfx.EndsWith("-ICE") || sfx.EndsWith("-SGX") || sfx.EndsWith("-EEX")) 
						{
							// year comes first for these exchanges
							expression.Append(FuturesSymbolReplacer.EncodeYear(
								tempyear + offset,
								month,
								RootText.Text,
								sfx, 
								true));

							// append middle month letter
							expression.Append(expiry.Substring(expiry.Length-2,1));
						} 
						else 
						{
							expression.Append(expiry.Substring(expiry.Length-2,1));
							expression.Append(FuturesSymbolReplacer.EncodeYear(
								tempyear + offset,
								month,
								RootText.Text,
								sfx, 
								false));
						}

						expression.Append(this.SuffixText.Text);

						expression.Append("'[");
						expression.Append(year);

						if(MonthRangeRadioButton.Checked)
						{
							expression.Append('/');
							expression.Append(MonthFrom.SelectedIndex+1);
							expression.Append('-');
							expression.Append(MonthTo.SelectedIndex+1);
						}
						else if(this.DailyRangeRadioButton.Checked) 
						{
							DateTime dFrom = DateTimePickerFrom.Value;
							DateTime dTo = DateTimePickerTo.Value;
							expression.Append('/');
							expression.Append(dFrom.Month);
							expression.Append('/');
							expression.Append(dFrom.Day);
							expression.Append('-');
							expression.Append(dTo.Month);
							expression.Append('/');
							expression.Append(dTo.Day);
						}

						expression.Append(']');
					} 

					expressions.Add(expression.ToString());
				}
				return (string[]) expressions.ToArray(typeof(string));
			}
		}

		private void ReportError(string error, Control c) 
		{
			SimplifiedExceptionNotification sen = new SimplifiedExceptionNotification(
				error, 
				AvalancheImages.Stop);
			// The notification is placed just under the control, in its parent's coordinates, and
			// matches the control's width.
			sen.Show(c.Left, c.Bottom - 1, c.Width, c.Parent);
		}

		private void TextBoxKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			TextBox t;
			t = (TextBox) sender; // may cause exception - doesnt matter

			// to enforce uppercase lettering
			if(Char.IsLower(e.KeyChar)) 
			{
				// The upper-case letter replaces any selection at the caret, and marking the event
				// handled drops the original lower-case key; other characters pass through
				// unchanged.
				t.SelectedText = Char.ToUpper(e.KeyChar, CultureInfo.InvariantCulture).ToString();
				e.Handled = true;
			}
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			// btnCancel already carries DialogResult.Cancel, so closing here ends the dialog with
			// that result.
			this.Close();
		}
	}
}
