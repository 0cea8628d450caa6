/*
 * Collects a set of years, a season, a contract form and optional multipliers, and turns them into
 * chart expressions, one per selected year. InitializeComponent builds the controls and wires
 * every handler. Load fills the year list and sets the default combo selections, which the
 * Expressions getter relies on for non-null SelectedItem values. The check-changed handlers keep
 * each control's Enabled state in step with the chosen options. OK runs IsValid and keeps the
 * dialog open on failure. Expressions reads the live control values each time it is called, and
 * Expression joins its results.
 */
#region Using directives

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using DalleZo.Windows.Forms.Utility;

#endregion
namespace DalleZo.Avalanche.Charts {
	/// <summary>
	/// Dialog that turns the chosen years, season, contract form and multipliers into one chart
	/// expression per selected year.
	/// </summary>
	public class SeasonalSpreadWizard : System.Windows.Forms.Form {
		#region Class Data

		/// <summary>
		/// Both contract-form radio buttons sit directly in this group, so WinForms treats them as
		/// one exclusive pair. The two tab controls under them hold the inputs for leg #1 and leg
		/// #2.
		/// </summary>
		private System.Windows.Forms.GroupBox ContractFormGroup;
		private System.Windows.Forms.GroupBox YearsGroup;
		/// <summary>
		/// Holds ints from Load, and MultiSimple lets any number of years be toggled. Each selected
		/// year yields one expression.
		/// </summary>
		private System.Windows.Forms.ListBox YearsList;
		private System.Windows.Forms.GroupBox SeasonGroup;
		private System.Windows.Forms.RadioButton FuturesSpreadRadioButton;
		private System.Windows.Forms.RadioButton CashSpreadRadioButton;
		private System.Windows.Forms.TabControl CashSpreadTabControl;
		private System.Windows.Forms.TabPage CashSpreadPage1;
		private System.Windows.Forms.TabPage CashSpreadPage2;
		private System.Windows.Forms.TextBox SymbolText1;
		private System.Windows.Forms.Label SymbolLabel1;
		private System.Windows.Forms.TextBox SymbolText2;
		private System.Windows.Forms.Label SymbolLabel2;
		private System.Windows.Forms.TabControl FuturesSpreadTabControl;
		private System.Windows.Forms.TabPage FuturesSpreadPage1;
		private System.Windows.Forms.TabPage FuturesSpreadPage2;
		private System.Windows.Forms.TextBox SuffixText1;
		private System.Windows.Forms.Label SuffixLabel1;
		/// <summary>
		/// Index i stands for i + 1 years before expiry. The value is read only while
		/// PriorToExpirationCheckBox1 is checked.
		/// </summary>
		private System.Windows.Forms.ComboBox OffsetCombo1;
		private System.Windows.Forms.Label OffsetLabel1;
		private System.Windows.Forms.CheckBox PriorToExpirationCheckBox1;
		/// <summary>
		/// The index plus one is the month number passed to EncodeYear, and the letter in
		/// parentheses is written into the symbol.
		/// </summary>
		private System.Windows.Forms.ComboBox ExpiryMonthCombo1;
		private System.Windows.Forms.Label ExpiryMonthLabel1;
		private System.Windows.Forms.TextBox RootText1;
		private System.Windows.Forms.Label RootLabel1;
		private System.Windows.Forms.TextBox SuffixText2;
		private System.Windows.Forms.Label SuffixLabel2;
		private System.Windows.Forms.ComboBox OffsetCombo2;
		private System.Windows.Forms.Label OffsetLabel2;
		private System.Windows.Forms.CheckBox PriorToExpirationCheckBox2;
		private System.Windows.Forms.ComboBox ExpiryMonthCombo2;
		private System.Windows.Forms.Label ExpiryMonthLabel2;
		private System.Windows.Forms.TextBox RootText2;
		private System.Windows.Forms.Label RootLabel2;
		private System.Windows.Forms.GroupBox MultipliersGroup;
		private System.Windows.Forms.Label MultiplierLabel2;
		private System.Windows.Forms.Label MultiplierLabel1;
		/// <summary>
		/// Its text is copied into the expression exactly as typed, but only while the override box
		/// is checked.
		/// </summary>
		private System.Windows.Forms.TextBox MultiplierText1;
		private System.Windows.Forms.TextBox MultiplierText2;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.CheckBox OverrideDefaultMultipliersCheckBox;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Label lblSuffixDescription1;
		private System.Windows.Forms.Label lblSuffixDescription2;
		private System.Windows.Forms.Label DailyToLabel;
		private System.Windows.Forms.DateTimePicker DateTimePickerTo;
		private System.Windows.Forms.DateTimePicker DateTimePickerFrom;
		/// <summary>
		/// The three season buttons share SeasonGroup, so exactly one is checked. Whole Year, the
		/// default, adds no range after the year.
		/// </summary>
		private System.Windows.Forms.RadioButton DailyRangeRadioButton;
		private System.Windows.Forms.RadioButton MonthRangeRadioButton;
		private System.Windows.Forms.RadioButton WholeYearRadioButton;
		private System.Windows.Forms.ComboBox MonthTo;
		private System.Windows.Forms.ComboBox MonthFrom;
		private System.Windows.Forms.Label ToLabel;
		private System.ComponentModel.Container components = null;

		#endregion

		#region Windows.Forms Designer Code

		/// <summary>
		/// Constructor
		/// </summary>
		public SeasonalSpreadWizard() {

			// All event handlers are attached inside InitializeComponent, so none of them runs
			// before construction finishes.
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
		/// The initial Enabled flags are set by hand to match cash mode, Whole Year and an
		/// unchecked override. Each radio button's Checked = true is assigned before its
		/// CheckedChanged handler is attached, so no handler runs to set that state.
		/// </summary>
		void InitializeComponent() {

			ContractFormGroup = new GroupBox();
			FuturesSpreadTabControl = new TabControl();
			FuturesSpreadPage1 = new TabPage();
			lblSuffixDescription1 = new Label();
			SuffixText1 = new TextBox();
			SuffixLabel1 = new Label();
			OffsetCombo1 = new ComboBox();
			OffsetLabel1 = new Label();
			PriorToExpirationCheckBox1 = new CheckBox();
			ExpiryMonthCombo1 = new ComboBox();
			ExpiryMonthLabel1 = new Label();
			RootText1 = new TextBox();
			RootLabel1 = new Label();
			FuturesSpreadPage2 = new TabPage();
			lblSuffixDescription2 = new Label();
			SuffixText2 = new TextBox();
			SuffixLabel2 = new Label();
			OffsetCombo2 = new ComboBox();
			OffsetLabel2 = new Label();
			PriorToExpirationCheckBox2 = new CheckBox();
			ExpiryMonthCombo2 = new ComboBox();
			ExpiryMonthLabel2 = new Label();
			RootText2 = new TextBox();
			RootLabel2 = new Label();
			CashSpreadTabControl = new TabControl();
			CashSpreadPage1 = new TabPage();
			SymbolText1 = new TextBox();
			SymbolLabel1 = new Label();
			CashSpreadPage2 = new TabPage();
			SymbolText2 = new TextBox();
			SymbolLabel2 = new Label();
			FuturesSpreadRadioButton = new RadioButton();
			CashSpreadRadioButton = new RadioButton();
			YearsGroup = new GroupBox();
			YearsList = new ListBox();
			btnCancel = new Button();
			SeasonGroup = new GroupBox();
			btnOk = new Button();
			MultipliersGroup = new GroupBox();
			OverrideDefaultMultipliersCheckBox = new CheckBox();
			MultiplierText1 = new TextBox();
			MultiplierLabel2 = new Label();
			MultiplierLabel1 = new Label();
			MultiplierText2 = new TextBox();
			lblDescription = new Label();
			DailyToLabel = new Label();
			DateTimePickerTo = new DateTimePicker();
			DateTimePickerFrom = new DateTimePicker();
			DailyRangeRadioButton = new RadioButton();
			MonthRangeRadioButton = new RadioButton();
			WholeYearRadioButton = new RadioButton();
			MonthTo = new ComboBox();
			MonthFrom = new ComboBox();
			ToLabel = new Label();
			ContractFormGroup.SuspendLayout();
			FuturesSpreadTabControl.SuspendLayout();
			FuturesSpreadPage1.SuspendLayout();
			FuturesSpreadPage2.SuspendLayout();
			CashSpreadTabControl.SuspendLayout();
			CashSpreadPage1.SuspendLayout();
			CashSpreadPage2.SuspendLayout();
			YearsGroup.SuspendLayout();
			SeasonGroup.SuspendLayout();
			MultipliersGroup.SuspendLayout();
			SuspendLayout();
			//
			// ContractFormGroup
			//
			ContractFormGroup.Controls.Add( FuturesSpreadTabControl );
			ContractFormGroup.Controls.Add( CashSpreadTabControl );
			ContractFormGroup.Controls.Add( FuturesSpreadRadioButton );
			ContractFormGroup.Controls.Add( CashSpreadRadioButton );
			ContractFormGroup.Location = new System.Drawing.Point( 232, 8 );
			ContractFormGroup.Name = "ContractFormGroup";
			ContractFormGroup.Size = new System.Drawing.Size( 260, 424 );
			ContractFormGroup.TabIndex = 40;
			ContractFormGroup.TabStop = false;
			ContractFormGroup.Text = "Contract Form";
			//
			// FuturesSpreadTabControl
			//
			FuturesSpreadTabControl.Controls.Add( FuturesSpreadPage1 );
			FuturesSpreadTabControl.Controls.Add( FuturesSpreadPage2 );
			FuturesSpreadTabControl.Location = new System.Drawing.Point( 16, 192 );
			FuturesSpreadTabControl.Name = "FuturesSpreadTabControl";
			FuturesSpreadTabControl.SelectedIndex = 0;
			FuturesSpreadTabControl.Size = new System.Drawing.Size( 232, 216 );
			FuturesSpreadTabControl.TabIndex = 52;
			//
			// FuturesSpreadPage1
			//
			FuturesSpreadPage1.Controls.Add( lblSuffixDescription1 );
			FuturesSpreadPage1.Controls.Add( SuffixText1 );
			FuturesSpreadPage1.Controls.Add( SuffixLabel1 );
			FuturesSpreadPage1.Controls.Add( OffsetCombo1 );
			FuturesSpreadPage1.Controls.Add( OffsetLabel1 );
			FuturesSpreadPage1.Controls.Add( PriorToExpirationCheckBox1 );
			FuturesSpreadPage1.Controls.Add( ExpiryMonthCombo1 );
			FuturesSpreadPage1.Controls.Add( ExpiryMonthLabel1 );
			FuturesSpreadPage1.Controls.Add( RootText1 );
			FuturesSpreadPage1.Controls.Add( RootLabel1 );
			FuturesSpreadPage1.Location = new System.Drawing.Point( 4, 22 );
			FuturesSpreadPage1.Name = "FuturesSpreadPage1";
			FuturesSpreadPage1.Size = new System.Drawing.Size( 224, 190 );
			FuturesSpreadPage1.TabIndex = 0;
			FuturesSpreadPage1.Text = "#1";
			//
			// lblSuffixDescription1
			//
			lblSuffixDescription1.Enabled = false;
			lblSuffixDescription1.Location = new System.Drawing.Point( 80, 72 );
			lblSuffixDescription1.Name = "lblSuffixDescription1";
			lblSuffixDescription1.Size = new System.Drawing.Size( 96, 16 );
			lblSuffixDescription1.TabIndex = 48;
			lblSuffixDescription1.Text = "(i.e. -ICE or =2)";
			//
			// SuffixText1
			//
			SuffixText1.Enabled = false;
			SuffixText1.Location = new System.Drawing.Point( 80, 48 );
			SuffixText1.Name = "SuffixText1";
			SuffixText1.Size = new System.Drawing.Size( 136, 21 );
			SuffixText1.TabIndex = 43;
			SuffixText1.KeyPress += new KeyPressEventHandler( TextBoxKeyPressed );
			//
			// SuffixLabel1
			//
			SuffixLabel1.Enabled = false;
			SuffixLabel1.Location = new System.Drawing.Point( 16, 48 );
			SuffixLabel1.Name = "SuffixLabel1";
			SuffixLabel1.Size = new System.Drawing.Size( 64, 23 );
			SuffixLabel1.TabIndex = 46;
			SuffixLabel1.Text = "Suffix:";
			SuffixLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// OffsetCombo1
			//
			OffsetCombo1.DropDownStyle = ComboBoxStyle.DropDownList;
			OffsetCombo1.Enabled = false;
			OffsetCombo1.Items.AddRange( new object[] {
                                                           "1 year prior to expiration",
                                                           "2 years prior to expiration",
                                                           "3 years prior to expiration",
                                                           "4 years prior to expiration",
                                                           "5 years prior to expiration",
                                                           "6 years prior to expiration",
                                                           "7 years prior to expiration",
                                                           "8 years prior to expiration",
                                                           "9 years prior to expiration",
                                                           "10 years prior to expiration"} );
			OffsetCombo1.Location = new System.Drawing.Point( 64, 160 );
			OffsetCombo1.Name = "OffsetCombo1";
			OffsetCombo1.Size = new System.Drawing.Size( 152, 21 );
			OffsetCombo1.TabIndex = 47;
			//
			// OffsetLabel1
			//
			OffsetLabel1.Enabled = false;
			OffsetLabel1.Location = new System.Drawing.Point( 16, 160 );
			OffsetLabel1.Name = "OffsetLabel1";
			OffsetLabel1.Size = new System.Drawing.Size( 40, 23 );
			OffsetLabel1.TabIndex = 41;
			OffsetLabel1.Text = "Years:";
			OffsetLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// PriorToExpirationCheckBox1
			//
			PriorToExpirationCheckBox1.Enabled = false;
			PriorToExpirationCheckBox1.Location = new System.Drawing.Point( 16, 136 );
			PriorToExpirationCheckBox1.Name = "PriorToExpirationCheckBox1";
			PriorToExpirationCheckBox1.Size = new System.Drawing.Size( 176, 24 );
			PriorToExpirationCheckBox1.TabIndex = 45;
			PriorToExpirationCheckBox1.Text = "Pick period prior to expiration";
			PriorToExpirationCheckBox1.CheckedChanged += new EventHandler( SpecifyOffsetCheckedChanged );
			//
			// ExpiryMonthCombo1
			//
			ExpiryMonthCombo1.DropDownStyle = ComboBoxStyle.DropDownList;
			ExpiryMonthCombo1.Enabled = false;
			ExpiryMonthCombo1.Items.AddRange( new object[] {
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
                                                                "Dec (Z)"} );
			ExpiryMonthCombo1.Location = new System.Drawing.Point( 80, 96 );
			ExpiryMonthCombo1.Name = "ExpiryMonthCombo1";
			ExpiryMonthCombo1.Size = new System.Drawing.Size( 136, 21 );
			ExpiryMonthCombo1.TabIndex = 44;
			//
			// ExpiryMonthLabel1
			//
			ExpiryMonthLabel1.Enabled = false;
			ExpiryMonthLabel1.Location = new System.Drawing.Point( 8, 96 );
			ExpiryMonthLabel1.Name = "ExpiryMonthLabel1";
			ExpiryMonthLabel1.Size = new System.Drawing.Size( 72, 23 );
			ExpiryMonthLabel1.TabIndex = 40;
			ExpiryMonthLabel1.Text = "Exp. Month:";
			ExpiryMonthLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// RootText1
			//
			RootText1.Enabled = false;
			RootText1.Location = new System.Drawing.Point( 80, 16 );
			RootText1.Name = "RootText1";
			RootText1.Size = new System.Drawing.Size( 136, 21 );
			RootText1.TabIndex = 42;
			RootText1.KeyPress += new KeyPressEventHandler( TextBoxKeyPressed );
			//
			// RootLabel1
			//
			RootLabel1.Enabled = false;
			RootLabel1.Location = new System.Drawing.Point( 16, 16 );
			RootLabel1.Name = "RootLabel1";
			RootLabel1.Size = new System.Drawing.Size( 64, 23 );
			RootLabel1.TabIndex = 39;
			RootLabel1.Text = "Root:";
			RootLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// FuturesSpreadPage2
			//
			FuturesSpreadPage2.Controls.Add( lblSuffixDescription2 );
			FuturesSpreadPage2.Controls.Add( SuffixText2 );
			FuturesSpreadPage2.Controls.Add( SuffixLabel2 );
			FuturesSpreadPage2.Controls.Add( OffsetCombo2 );
			FuturesSpreadPage2.Controls.Add( OffsetLabel2 );
			FuturesSpreadPage2.Controls.Add( PriorToExpirationCheckBox2 );
			FuturesSpreadPage2.Controls.Add( ExpiryMonthCombo2 );
			FuturesSpreadPage2.Controls.Add( ExpiryMonthLabel2 );
			FuturesSpreadPage2.Controls.Add( RootText2 );
			FuturesSpreadPage2.Controls.Add( RootLabel2 );
			FuturesSpreadPage2.Location = new System.Drawing.Point( 4, 22 );
			FuturesSpreadPage2.Name = "FuturesSpreadPage2";
			FuturesSpreadPage2.Size = new System.Drawing.Size( 224, 190 );
			FuturesSpreadPage2.TabIndex = 1;
			FuturesSpreadPage2.Text = "#2";
			//
			// lblSuffixDescription2
			//
			lblSuffixDescription2.Enabled = false;
			lblSuffixDescription2.Location = new System.Drawing.Point( 80, 72 );
			lblSuffixDescription2.Name = "lblSuffixDescription2";
			lblSuffixDescription2.Size = new System.Drawing.Size( 96, 16 );
			lblSuffixDescription2.TabIndex = 57;
			lblSuffixDescription2.Text = "(i.e. -ICE or =2)";
			//
			// SuffixText2
			//
			SuffixText2.Enabled = false;
			SuffixText2.Location = new System.Drawing.Point( 80, 48 );
			SuffixText2.Name = "SuffixText2";
			SuffixText2.Size = new System.Drawing.Size( 136, 21 );
			SuffixText2.TabIndex = 52;
			SuffixText2.KeyPress += new KeyPressEventHandler( TextBoxKeyPressed );
			//
			// SuffixLabel2
			//
			SuffixLabel2.Enabled = false;
			SuffixLabel2.Location = new System.Drawing.Point( 16, 48 );
			SuffixLabel2.Name = "SuffixLabel2";
			SuffixLabel2.Size = new System.Drawing.Size( 64, 23 );
			SuffixLabel2.TabIndex = 55;
			SuffixLabel2.Text = "Suffix:";
			SuffixLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// OffsetCombo2
			//
			OffsetCombo2.DropDownStyle = ComboBoxStyle.DropDownList;
			OffsetCombo2.Enabled = false;
			OffsetCombo2.Items.AddRange( new object[] {
                                                           "1 year prior to expiration",
                                                           "2 years prior to expiration",
                                                           "3 years prior to expiration",
                                                           "4 years prior to expiration",
                                                           "5 years prior to expiration",
                                                           "6 years prior to expiration",
                                                           "7 years prior to expiration",
                                                           "8 years prior to expiration",
                                                           "9 years prior to expiration",
                                                           "10 years prior to expiration"} );
			OffsetCombo2.Location = new System.Drawing.Point( 64, 160 );
			OffsetCombo2.Name = "OffsetCombo2";
			OffsetCombo2.Size = new System.Drawing.Size( 152, 21 );
			OffsetCombo2.TabIndex = 56;
			//
			// OffsetLabel2
			//
			OffsetLabel2.Enabled = false;
			OffsetLabel2.Location = new System.Drawing.Point( 16, 160 );
			OffsetLabel2.Name = "OffsetLabel2";
			OffsetLabel2.Size = new System.Drawing.Size( 40, 23 );
			OffsetLabel2.TabIndex = 50;
			OffsetLabel2.Text = "Years:";
			OffsetLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// PriorToExpirationCheckBox2
			//
			PriorToExpirationCheckBox2.Enabled = false;
			PriorToExpirationCheckBox2.Location = new System.Drawing.Point( 16, 136 );
			PriorToExpirationCheckBox2.Name = "PriorToExpirationCheckBox2";
			PriorToExpirationCheckBox2.Size = new System.Drawing.Size( 176, 24 );
			PriorToExpirationCheckBox2.TabIndex = 54;
			PriorToExpirationCheckBox2.Text = "Pick period prior to expiration";
			PriorToExpirationCheckBox2.CheckedChanged += new EventHandler( SpecifyOffsetCheckedChanged );
			//
			// ExpiryMonthCombo2
			//
			ExpiryMonthCombo2.DropDownStyle = ComboBoxStyle.DropDownList;
			ExpiryMonthCombo2.Enabled = false;
			ExpiryMonthCombo2.Items.AddRange( new object[] {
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
                                                                "Dec (Z)"} );
			ExpiryMonthCombo2.Location = new System.Drawing.Point( 80, 96 );
			ExpiryMonthCombo2.Name = "ExpiryMonthCombo2";
			ExpiryMonthCombo2.Size = new System.Drawing.Size( 136, 21 );
			ExpiryMonthCombo2.TabIndex = 53;
			//
			// ExpiryMonthLabel2
			//
			ExpiryMonthLabel2.Enabled = false;
			ExpiryMonthLabel2.Location = new System.Drawing.Point( 8, 96 );
			ExpiryMonthLabel2.Name = "ExpiryMonthLabel2";
			ExpiryMonthLabel2.Size = new System.Drawing.Size( 72, 23 );
			ExpiryMonthLabel2.TabIndex = 49;
			ExpiryMonthLabel2.Text = "Exp. Month:";
			ExpiryMonthLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// RootText2
			//
			RootText2.Enabled = false;
			RootText2.Location = new System.Drawing.Point( 80, 16 );
			RootText2.Name = "RootText2";
			RootText2.Size = new System.Drawing.Size( 136, 21 );
			RootText2.TabIndex = 51;
			RootText2.KeyPress += new KeyPressEventHandler( TextBoxKeyPressed );
			//
			// RootLabel2
			//
			RootLabel2.Enabled = false;
			RootLabel2.Location = new System.Drawing.Point( 16, 16 );
			RootLabel2.Name = "RootLabel2";
			RootLabel2.Size = new System.Drawing.Size( 64, 23 );
			RootLabel2.TabIndex = 48;
			RootLabel2.Text = "Root:";
			RootLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// CashSpreadTabControl
			//
			CashSpreadTabControl.Controls.Add( CashSpreadPage1 );
			CashSpreadTabControl.Controls.Add( CashSpreadPage2 );
			CashSpreadTabControl.Location = new System.Drawing.Point( 16, 56 );
			CashSpreadTabControl.Name = "CashSpreadTabControl";
			CashSpreadTabControl.SelectedIndex = 0;
			CashSpreadTabControl.Size = new System.Drawing.Size( 232, 88 );
			CashSpreadTabControl.TabIndex = 42;
			//
			// CashSpreadPage1
			//
			CashSpreadPage1.Controls.Add( SymbolText1 );
			CashSpreadPage1.Controls.Add( SymbolLabel1 );
			CashSpreadPage1.Location = new System.Drawing.Point( 4, 22 );
			CashSpreadPage1.Name = "CashSpreadPage1";
			CashSpreadPage1.Size = new System.Drawing.Size( 224, 62 );
			CashSpreadPage1.TabIndex = 0;
			CashSpreadPage1.Text = "#1";
			//
			// SymbolText1
			//
			SymbolText1.Location = new System.Drawing.Point( 80, 16 );
			SymbolText1.Name = "SymbolText1";
			SymbolText1.Size = new System.Drawing.Size( 136, 21 );
			SymbolText1.TabIndex = 34;
			SymbolText1.KeyPress += new KeyPressEventHandler( TextBoxKeyPressed );
			//
			// SymbolLabel1
			//
			SymbolLabel1.Location = new System.Drawing.Point( 24, 16 );
			SymbolLabel1.Name = "SymbolLabel1";
			SymbolLabel1.Size = new System.Drawing.Size( 56, 23 );
			SymbolLabel1.TabIndex = 33;
			SymbolLabel1.Text = "Symbol:";
			SymbolLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// CashSpreadPage2
			//
			CashSpreadPage2.Controls.Add( SymbolText2 );
			CashSpreadPage2.Controls.Add( SymbolLabel2 );
			CashSpreadPage2.Location = new System.Drawing.Point( 4, 22 );
			CashSpreadPage2.Name = "CashSpreadPage2";
			CashSpreadPage2.Size = new System.Drawing.Size( 224, 62 );
			CashSpreadPage2.TabIndex = 1;
			CashSpreadPage2.Text = "#2";
			//
			// SymbolText2
			//
			SymbolText2.Location = new System.Drawing.Point( 80, 16 );
			SymbolText2.Name = "SymbolText2";
			SymbolText2.Size = new System.Drawing.Size( 136, 21 );
			SymbolText2.TabIndex = 34;
			SymbolText2.KeyPress += new KeyPressEventHandler( TextBoxKeyPressed );
			//
			// SymbolLabel2
			//
			SymbolLabel2.Location = new System.Drawing.Point( 24, 16 );
			SymbolLabel2.Name = "SymbolLabel2";
			SymbolLabel2.Size = new System.Drawing.Size( 56, 23 );
			SymbolLabel2.TabIndex = 33;
			SymbolLabel2.Text = "Symbol:";
			SymbolLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// FuturesSpreadRadioButton
			//
			FuturesSpreadRadioButton.Location = new System.Drawing.Point( 8, 160 );
			FuturesSpreadRadioButton.Name = "FuturesSpreadRadioButton";
			FuturesSpreadRadioButton.Size = new System.Drawing.Size( 128, 24 );
			FuturesSpreadRadioButton.TabIndex = 51;
			FuturesSpreadRadioButton.Text = "Futures Spread";
			FuturesSpreadRadioButton.CheckedChanged += new EventHandler( ContractFormOptionCheckChanged );
			//
			// CashSpreadRadioButton
			//
			CashSpreadRadioButton.Checked = true;
			CashSpreadRadioButton.Location = new System.Drawing.Point( 8, 24 );
			CashSpreadRadioButton.Name = "CashSpreadRadioButton";
			CashSpreadRadioButton.Size = new System.Drawing.Size( 240, 24 );
			CashSpreadRadioButton.TabIndex = 41;
			CashSpreadRadioButton.TabStop = true;
			CashSpreadRadioButton.Text = "Spread (i.e. Stock, Index, Continuation)";
			CashSpreadRadioButton.CheckedChanged += new EventHandler( ContractFormOptionCheckChanged );
			//
			// YearsGroup
			//
			YearsGroup.Controls.Add( YearsList );
			YearsGroup.Location = new System.Drawing.Point( 12, 8 );
			YearsGroup.Name = "YearsGroup";
			YearsGroup.Size = new System.Drawing.Size( 210, 160 );
			YearsGroup.TabIndex = 10;
			YearsGroup.TabStop = false;
			YearsGroup.Text = "Years";
			//
			// YearsList
			//
			YearsList.Location = new System.Drawing.Point( 24, 24 );
			YearsList.Name = "YearsList";
			YearsList.SelectionMode = SelectionMode.MultiSimple;
			YearsList.Size = new System.Drawing.Size( 168, 121 );
			YearsList.TabIndex = 11;
			//
			// btnCancel
			//
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point( 400, 440 );
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size( 75, 23 );
			btnCancel.TabIndex = 62;
			btnCancel.Text = "Cancel";
			btnCancel.Click += new EventHandler( CancelButton_Click );
			//
			// SeasonGroup
			//
			SeasonGroup.Controls.Add( DailyToLabel );
			SeasonGroup.Controls.Add( DateTimePickerTo );
			SeasonGroup.Controls.Add( DateTimePickerFrom );
			SeasonGroup.Controls.Add( DailyRangeRadioButton );
			SeasonGroup.Controls.Add( MonthRangeRadioButton );
			SeasonGroup.Controls.Add( WholeYearRadioButton );
			SeasonGroup.Controls.Add( MonthTo );
			SeasonGroup.Controls.Add( MonthFrom );
			SeasonGroup.Controls.Add( ToLabel );
			SeasonGroup.Location = new System.Drawing.Point( 12, 176 );
			SeasonGroup.Name = "SeasonGroup";
			SeasonGroup.Size = new System.Drawing.Size( 210, 172 );
			SeasonGroup.TabIndex = 20;
			SeasonGroup.TabStop = false;
			SeasonGroup.Text = "Season";
			//
			// btnOk
			//
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Location = new System.Drawing.Point( 320, 440 );
			btnOk.Name = "btnOk";
			btnOk.Size = new System.Drawing.Size( 75, 23 );
			btnOk.TabIndex = 61;
			btnOk.Text = "OK";
			btnOk.Click += new EventHandler( OkButton_Click );
			//
			// MultipliersGroup
			//
			MultipliersGroup.Controls.Add( OverrideDefaultMultipliersCheckBox );
			MultipliersGroup.Controls.Add( MultiplierText1 );
			MultipliersGroup.Controls.Add( MultiplierLabel2 );
			MultipliersGroup.Controls.Add( MultiplierLabel1 );
			MultipliersGroup.Controls.Add( MultiplierText2 );
			MultipliersGroup.Location = new System.Drawing.Point( 12, 354 );
			MultipliersGroup.Name = "MultipliersGroup";
			MultipliersGroup.Size = new System.Drawing.Size( 210, 78 );
			MultipliersGroup.TabIndex = 30;
			MultipliersGroup.TabStop = false;
			MultipliersGroup.Text = "Multipliers";
			//
			// OverrideDefaultMultipliersCheckBox
			//
			OverrideDefaultMultipliersCheckBox.Location = new System.Drawing.Point( 16, 17 );
			OverrideDefaultMultipliersCheckBox.Name = "OverrideDefaultMultipliersCheckBox";
			OverrideDefaultMultipliersCheckBox.Size = new System.Drawing.Size( 112, 24 );
			OverrideDefaultMultipliersCheckBox.TabIndex = 31;
			OverrideDefaultMultipliersCheckBox.Text = "Override Default";
			OverrideDefaultMultipliersCheckBox.CheckedChanged += new EventHandler( OverrideDefaultMultipliersCheckedChanged );
			//
			// MultiplierText1
			//
			MultiplierText1.Enabled = false;
			MultiplierText1.Location = new System.Drawing.Point( 43, 46 );
			MultiplierText1.Name = "MultiplierText1";
			MultiplierText1.Size = new System.Drawing.Size( 55, 21 );
			MultiplierText1.TabIndex = 33;
			MultiplierText1.Text = "1.00";
			//
			// MultiplierLabel2
			//
			MultiplierLabel2.Enabled = false;
			MultiplierLabel2.Location = new System.Drawing.Point( 107, 45 );
			MultiplierLabel2.Name = "MultiplierLabel2";
			MultiplierLabel2.Size = new System.Drawing.Size( 25, 23 );
			MultiplierLabel2.TabIndex = 1;
			MultiplierLabel2.Text = "#2";
			MultiplierLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// MultiplierLabel1
			//
			MultiplierLabel1.Enabled = false;
			MultiplierLabel1.Location = new System.Drawing.Point( 9, 45 );
			MultiplierLabel1.Name = "MultiplierLabel1";
			MultiplierLabel1.Size = new System.Drawing.Size( 25, 23 );
			MultiplierLabel1.TabIndex = 0;
			MultiplierLabel1.Text = "#1";
			MultiplierLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// MultiplierText2
			//
			MultiplierText2.Enabled = false;
			MultiplierText2.Location = new System.Drawing.Point( 141, 46 );
			MultiplierText2.Name = "MultiplierText2";
			MultiplierText2.Size = new System.Drawing.Size( 55, 21 );
			MultiplierText2.TabIndex = 34;
			MultiplierText2.Text = "1.00";
			//
			// lblDescription
			//
			lblDescription.Location = new System.Drawing.Point( 16, 440 );
			lblDescription.Name = "lblDescription";
			lblDescription.Size = new System.Drawing.Size( 296, 32 );
			lblDescription.TabIndex = 63;
			lblDescription.Text = "Note: Custom Seasonal Charts can be created outside this wizard, view help files for Symbol Examples";
			//
			// DailyToLabel
			//
			DailyToLabel.AutoSize = true;
			DailyToLabel.Enabled = false;
			DailyToLabel.Location = new System.Drawing.Point( 100, 147 );
			DailyToLabel.Name = "DailyToLabel";
			DailyToLabel.Size = new System.Drawing.Size( 11, 13 );
			DailyToLabel.TabIndex = 37;
			DailyToLabel.Text = "-";
			DailyToLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// DateTimePickerTo
			//
			DateTimePickerTo.Enabled = false;
			DateTimePickerTo.Format = DateTimePickerFormat.Short;
			DateTimePickerTo.Location = new System.Drawing.Point( 117, 143 );
			DateTimePickerTo.Name = "DateTimePickerTo";
			DateTimePickerTo.Size = new System.Drawing.Size( 79, 21 );
			DateTimePickerTo.TabIndex = 36;
			//
			// DateTimePickerFrom
			//
			DateTimePickerFrom.Enabled = false;
			DateTimePickerFrom.Format = DateTimePickerFormat.Short;
			DateTimePickerFrom.Location = new System.Drawing.Point( 15, 143 );
			DateTimePickerFrom.Name = "DateTimePickerFrom";
			DateTimePickerFrom.Size = new System.Drawing.Size( 79, 21 );
			DateTimePickerFrom.TabIndex = 35;
			//
			// DailyRangeRadioButton
			//
			DailyRangeRadioButton.Location = new System.Drawing.Point( 15, 113 );
			DailyRangeRadioButton.Name = "DailyRangeRadioButton";
			DailyRangeRadioButton.Size = new System.Drawing.Size( 136, 24 );
			DailyRangeRadioButton.TabIndex = 34;
			DailyRangeRadioButton.Text = "Specify Day Range";
			DailyRangeRadioButton.CheckedChanged += new EventHandler( SeasonOptionCheckedChanged );
			//
			// MonthRangeRadioButton
			//
			MonthRangeRadioButton.Location = new System.Drawing.Point( 15, 49 );
			MonthRangeRadioButton.Name = "MonthRangeRadioButton";
			MonthRangeRadioButton.Size = new System.Drawing.Size( 136, 24 );
			MonthRangeRadioButton.TabIndex = 31;
			MonthRangeRadioButton.Text = "Specify Month Range";
			MonthRangeRadioButton.CheckedChanged += new EventHandler( SeasonOptionCheckedChanged );
			//
			// WholeYearRadioButton
			//
			WholeYearRadioButton.Checked = true;
			WholeYearRadioButton.Location = new System.Drawing.Point( 15, 17 );
			WholeYearRadioButton.Name = "WholeYearRadioButton";
			WholeYearRadioButton.Size = new System.Drawing.Size( 104, 24 );
			WholeYearRadioButton.TabIndex = 30;
			WholeYearRadioButton.TabStop = true;
			WholeYearRadioButton.Text = "Whole Year";
			WholeYearRadioButton.CheckedChanged += new EventHandler( SeasonOptionCheckedChanged );
			//
			// MonthTo
			//
			MonthTo.DropDownStyle = ComboBoxStyle.DropDownList;
			MonthTo.Enabled = false;
			MonthTo.Items.AddRange( new object[] {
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
                                                     "Dec"} );
			MonthTo.Location = new System.Drawing.Point( 117, 82 );
			MonthTo.Name = "MonthTo";
			MonthTo.Size = new System.Drawing.Size( 79, 21 );
			MonthTo.TabIndex = 33;
			//
			// MonthFrom
			//
			MonthFrom.DropDownStyle = ComboBoxStyle.DropDownList;
			MonthFrom.Enabled = false;
			MonthFrom.Items.AddRange( new object[] {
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
                                                       "Dec"} );
			MonthFrom.Location = new System.Drawing.Point( 15, 82 );
			MonthFrom.Name = "MonthFrom";
			MonthFrom.Size = new System.Drawing.Size( 79, 21 );
			MonthFrom.TabIndex = 32;
			//
			// ToLabel
			//
			ToLabel.AutoSize = true;
			ToLabel.Enabled = false;
			ToLabel.Location = new System.Drawing.Point( 100, 86 );
			ToLabel.Name = "ToLabel";
			ToLabel.Size = new System.Drawing.Size( 11, 13 );
			ToLabel.TabIndex = 29;
			ToLabel.Text = "-";
			ToLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// SeasonalSpreadWizard
			//
			AcceptButton = btnOk;
			AutoScaleBaseSize = new System.Drawing.Size( 5, 14 );
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size( 506, 480 );
			Controls.Add( lblDescription );
			Controls.Add( MultipliersGroup );
			Controls.Add( ContractFormGroup );
			Controls.Add( YearsGroup );
			Controls.Add( btnCancel );
			Controls.Add( SeasonGroup );
			Controls.Add( btnOk );
			Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)) );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SeasonalSpreadWizard";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Add Seasonal Spread";
			Load += new EventHandler( SeasonalSpreadWizard_Load );
			ContractFormGroup.ResumeLayout( false );
			FuturesSpreadTabControl.ResumeLayout( false );
			FuturesSpreadPage1.ResumeLayout( false );
			FuturesSpreadPage1.PerformLayout();
			FuturesSpreadPage2.ResumeLayout( false );
			FuturesSpreadPage2.PerformLayout();
			CashSpreadTabControl.ResumeLayout( false );
			CashSpreadPage1.ResumeLayout( false );
			CashSpreadPage1.PerformLayout();
			CashSpreadPage2.ResumeLayout( false );
			CashSpreadPage2.PerformLayout();
			YearsGroup.ResumeLayout( false );
			SeasonGroup.ResumeLayout( false );
			SeasonGroup.PerformLayout();
			MultipliersGroup.ResumeLayout( false );
			MultipliersGroup.PerformLayout();
			ResumeLayout( false );
		}

		#endregion
		#region Event handlers

		/// <summary>
		/// Sets default selections only. No SelectedIndexChanged handlers exist, so these
		/// assignments trigger nothing.
		/// </summary>
		private void SeasonalSpreadWizard_Load(object sender, EventArgs e) {

			int
				m,
				min;
			DateTime
				now;

			now = DateTime.Now;
			// Using the year of next month means that in December the list already starts at the
			// coming year. The list then holds 41 years, newest first.
			min = now.AddMonths( 1 ).Year;
			// If next month falls in year Y, the items run from Y down to Y - 40, which is 41
			// entries.
			for( m = min; m >= min - 40; m-- ) {

				YearsList.Items.Add( m );
			}
			// Indexes 0 and 11 make the default month range Jan through Dec.
			MonthFrom.SelectedIndex = 0;
			MonthTo.SelectedIndex = 11;
			ExpiryMonthCombo1.SelectedIndex = 0;
			ExpiryMonthCombo2.SelectedIndex = 0;
			OffsetCombo1.SelectedIndex = 0;
			OffsetCombo2.SelectedIndex = 0;
			// The year seeded here is irrelevant to the output, which uses only month and day.
			DateTimePickerFrom.Value = new DateTime( min, 1, 1 );
			DateTimePickerTo.Value = new DateTime( min, 12, 31 );
		}

		/// <summary>
		/// Only toggles availability. Expressions decides on the checkbox's Checked value, not on
		/// the text boxes' Enabled state.
		/// </summary>
		private void OverrideDefaultMultipliersCheckedChanged(object sender, EventArgs e) {

			bool
				bOverrideMultipliers = OverrideDefaultMultipliersCheckBox.Checked;

			MultiplierLabel1.Enabled = bOverrideMultipliers;
			MultiplierText1.Enabled = bOverrideMultipliers;
			MultiplierLabel2.Enabled = bOverrideMultipliers;
			MultiplierText2.Enabled = bOverrideMultipliers;
		}

		void SeasonOptionCheckedChanged( object sender, System.EventArgs e ) {

			bool
				bDailyOptionEnabled,
				bMonthOptionEnabled;

			// State follows only which button raised the event. The whole-year button matches
			// neither range, so both ranges are disabled.
			bMonthOptionEnabled = ( sender == MonthRangeRadioButton );
			MonthFrom.Enabled = bMonthOptionEnabled;
			MonthTo.Enabled = bMonthOptionEnabled;
			ToLabel.Enabled = bMonthOptionEnabled;

			bDailyOptionEnabled = ( sender == DailyRangeRadioButton );
			DateTimePickerFrom.Enabled = bDailyOptionEnabled;
			DateTimePickerTo.Enabled = bDailyOptionEnabled;
			DailyToLabel.Enabled = bDailyOptionEnabled;
		}

		/// <summary>
		/// Wired to both contract-form buttons. Any sender other than the futures button is treated
		/// as cash mode.
		/// </summary>
		void ContractFormOptionCheckChanged( object sender, System.EventArgs e ) {

			bool
				bFuturesGroupEnabled,
				bCashGroupEnabled;

			bFuturesGroupEnabled = ( sender == FuturesSpreadRadioButton );
			bCashGroupEnabled = !( bFuturesGroupEnabled );

			SymbolLabel1.Enabled = bCashGroupEnabled;
			SymbolText1.Enabled = bCashGroupEnabled;
			RootLabel1.Enabled = bFuturesGroupEnabled;
			RootText1.Enabled = bFuturesGroupEnabled;
			SuffixLabel1.Enabled = bFuturesGroupEnabled;
			SuffixText1.Enabled = bFuturesGroupEnabled;
			ExpiryMonthLabel1.Enabled = bFuturesGroupEnabled;
			ExpiryMonthCombo1.Enabled = bFuturesGroupEnabled;
			PriorToExpirationCheckBox1.Enabled = bFuturesGroupEnabled;
			lblSuffixDescription1.Enabled = bFuturesGroupEnabled;
			// Offset controls are enabled only in futures mode with their checkbox checked.
			// SpecifyOffsetCheckedChanged applies the same rule.
			bool enabled = ( PriorToExpirationCheckBox1.Checked && bFuturesGroupEnabled );
			OffsetLabel1.Enabled = enabled;
			OffsetCombo1.Enabled = enabled;

			SymbolLabel2.Enabled = bCashGroupEnabled;
			SymbolText2.Enabled = bCashGroupEnabled;
			RootLabel2.Enabled = bFuturesGroupEnabled;
			RootText2.Enabled = bFuturesGroupEnabled;
			SuffixLabel2.Enabled = bFuturesGroupEnabled;
			SuffixText2.Enabled = bFuturesGroupEnabled;
			ExpiryMonthLabel2.Enabled = bFuturesGroupEnabled;
			ExpiryMonthCombo2.Enabled = bFuturesGroupEnabled;
			PriorToExpirationCheckBox2.Enabled = bFuturesGroupEnabled;
			lblSuffixDescription2.Enabled = bFuturesGroupEnabled;
			enabled = ( PriorToExpirationCheckBox2.Checked && bFuturesGroupEnabled );
			OffsetLabel2.Enabled = enabled;
			OffsetCombo2.Enabled = enabled;
		}

		/// <summary>
		/// Shared by both prior-to-expiration checkboxes, which are told apart by sender. The extra
		/// futures-mode test gives the same result as ContractFormOptionCheckChanged.
		/// </summary>
		private void SpecifyOffsetCheckedChanged( object sender, System.EventArgs e ) {

			if( sender == PriorToExpirationCheckBox1 ) {

				bool enabled = ( PriorToExpirationCheckBox1.Checked && FuturesSpreadRadioButton.Checked );
				OffsetLabel1.Enabled = enabled;
				OffsetCombo1.Enabled = enabled;
			}
			else if( sender == PriorToExpirationCheckBox2 ) {

				bool enabled = ( PriorToExpirationCheckBox2.Checked && FuturesSpreadRadioButton.Checked );
				OffsetLabel2.Enabled = enabled;
				OffsetCombo2.Enabled = enabled;
			}
		}


		private void OkButton_Click( object sender, System.EventArgs e ) {

			if ( IsValid() ) {

				DialogResult = DialogResult.OK;
			}
			else {

				// The OK button's DialogResult would otherwise close the form, so resetting it to
				// None keeps the dialog open after a failed check.
				DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// NumberStyles.Float allows leading and trailing whitespace, a sign, a decimal point and
		/// an exponent, but no thousands separator. So "1.5" and "2e1" pass, while "1,5" and an
		/// empty box throw and fail. Text that passes is later inserted unchanged.
		/// </summary>
		private bool AreMultipliersValid() {
			try {

				// Both multipliers are parsed even when the override is unchecked. The "1.00"
				// defaults always pass.
				double.Parse( MultiplierText1.Text, NumberStyles.Float, CultureInfo.InvariantCulture );
			}
			catch( Exception ) {
				// Returns at the first bad field, so MultiplierText2 is checked only when
				// MultiplierText1 parses.
				ReportError( "Invalid multiplier", MultiplierText1 );
				MultiplierText1.Focus();
				return false;
			}
			try {

				double.Parse( MultiplierText2.Text, NumberStyles.Float, CultureInfo.InvariantCulture );
			}
			catch( Exception ) {
				ReportError( "Invalid multiplier", MultiplierText2 );
				MultiplierText2.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only the inputs of the active contract form are required to be non-empty. Suffixes and
		/// the season range are not tested here.
		/// </summary>
		private bool IsValid() {

			// Checks run in a fixed order, and only the first failure is reported and focused.
			if( YearsList.SelectedItems.Count == 0 ) {

				ReportError( "No years selected", YearsList );
				YearsList.Focus();
				return false;
			}
			if( !AreMultipliersValid() ) {

				return false;
			}
			if( CashSpreadRadioButton.Checked && SymbolText1.Text.Length == 0 ) {
				// The tab holding the empty field is selected first so that the field is visible
				// when the error popup and focus land on it.
				CashSpreadTabControl.SelectedIndex = 0;
				ReportError( "No symbol entered", SymbolText1 );
				SymbolText1.Focus();
				return false;
			}
			if( CashSpreadRadioButton.Checked && SymbolText2.Text.Length == 0 ) {
				CashSpreadTabControl.SelectedIndex = 1;
				ReportError( "No symbol entered", SymbolText2 );
				SymbolText2.Focus();
				return false;
			}
			if( FuturesSpreadRadioButton.Checked && RootText1.Text.Length == 0 ) {
				FuturesSpreadTabControl.SelectedIndex = 0;
				ReportError( "No root entered", RootText1 );
				RootText1.Focus();
				return false;
			}
			if( FuturesSpreadRadioButton.Checked && RootText2.Text.Length == 0 ) {
				FuturesSpreadTabControl.SelectedIndex = 1;
				ReportError( "No root entered", RootText2 );
				RootText2.Focus();
				return false;
			}
			return true;
		}

		#endregion
		#region Public methods

		/// <summary>
		/// Calls Expressions afresh on each read, so the result reflects the controls as they are
		/// at that moment.
		/// </summary>
		public string Expression {
			get {
				string[]
					expressions;
				StringBuilder
					expression;
				int
					index;

				expressions = Expressions;
				expression = new StringBuilder();
				expression.Append( "=" );
				for( index = 0; index < expressions.Length; index++ ) {

					// Each per-year expression starts with "=", so the first character is dropped
					// and the pieces are joined by "|" under a single "=". For example,
					// "=(A-B)[2020]" and "=(A-B)[2019]" become "=(A-B)[2020]|(A-B)[2019]". With no
					// years selected the result is just "=".
					expression.Append( expressions[index].Substring( 1 ) );
					if( index < expressions.Length - 1 ) {

						expression.Append( "|" );
					}
				}
				return expression.ToString();
			}
		}

		/// <summary>
		/// For example, "ABC@" gives "ABC@''". An empty string gives "''", which IsValid prevents
		/// in cash mode.
		/// </summary>
		private string putTicksAround( string text ) {
		
			int
				atIndex;
			string
				first,
				second;

			// Only the part after the first "@" is quoted: "ABC@XYZ" becomes "ABC@'XYZ'", and
			// "ABC" becomes "'ABC'".
			atIndex = text.IndexOf( "@" );
			if ( atIndex >= 0 ) {
				first = text.Substring(0, atIndex );
				second = text.Substring( atIndex + 1 );
				return first + "@'" + second + "'";
			}
			else {

				return "'" + text + "'";
			}
		}
		/// <summary>
		/// Returns one expression per selected year, in list order, which is newest first. Either
		/// the cash or the futures radio button is always checked, so every entry starts with "=(".
		/// </summary>
		public string[] Expressions {
			// Builds the strings in an ArrayList and converts it to a string[] at the end. With no
			// year selected, the array is empty.
			get {
			
				ArrayList
					strings;
				int
					index;
				string
					year;
				StringBuilder
					expression;
				string
					month;
				int
					monthIndex,
					expiryYear;
				string
					suffix;
				DateTime
					from,
					to;

				strings = new ArrayList();
				for( index = 0; index < YearsList.SelectedItems.Count; index++ ) {
					// The list items are ints, so this string parses back with int.Parse below.
					year = YearsList.SelectedItems[index].ToString();
					expression = new StringBuilder();
					if( CashSpreadRadioButton.Checked ) {

						// For example, symbols IBM and MSFT with multipliers 2 and 1.5, year 2020
						// and months Mar-May give "=(2*'IBM'-1.5*'MSFT')[2020/3-5]". Without the
						// override the multipliers and "*" are omitted.
						expression.Append( "=(" );
						if( OverrideDefaultMultipliersCheckBox.Checked ) {

							// The raw text is inserted, not the parsed value, so the
							// invariant-culture check in AreMultipliersValid is what keeps a "."
							// decimal separator here.
							expression.Append( MultiplierText1.Text );
							expression.Append( "*" );
						}
						expression.Append( putTicksAround( SymbolText1.Text ) );
						expression.Append( "-" );
						if( OverrideDefaultMultipliersCheckBox.Checked ) {

							expression.Append( MultiplierText2.Text );
							expression.Append( "*" );
						}
						expression.Append( putTicksAround( SymbolText2.Text ) );
						expression.Append( ")" );
						expression.Append( "[" );
						expression.Append( year );
						if( MonthRangeRadioButton.Checked ) {

							expression.Append( '/' );
							// Month combo indexes are zero-based, while the expression uses 1 to
							// 12.
							expression.Append( MonthFrom.SelectedIndex + 1 );
							expression.Append( '-' );
							expression.Append( MonthTo.SelectedIndex + 1 );
						}
						else if( DailyRangeRadioButton.Checked ) {

							// Only month and day are written, so the pickers' year never reaches
							// the expression. For example, Mar 15 to Jun 1 gives "/3/15-6/1".
							from = DateTimePickerFrom.Value;
							to = DateTimePickerTo.Value;
							expression.Append( '/' );
							expression.Append( from.Month );
							expression.Append( '/' );
							expression.Append( from.Day );
							expression.Append( '-' );
							expression.Append( to.Month );
							expression.Append( '/' );
							expression.Append( to.Day );
						}
						expression.Append( ']' );
					}
					else if( FuturesSpreadRadioButton.Checked ) {

						// The futures leg is written as a quoted symbol: root, a space, then the
						// month letter and encoded year in an order chosen by the suffix, then the
						// suffix.
						expression.Append( "=(" );
						if( OverrideDefaultMultipliersCheckBox.Checked ) {

							expression.Append( MultiplierText1.Text );
							expression.Append( "*" );
						}
						expression.Append( "'" );
						expression.Append( RootText1.Text );
						expression.Append( ' ' );
						// SelectedItem is set in Load and the combo is a drop-down list, so it is
						// never null here.
						month = ExpiryMonthCombo1.SelectedItem.ToString();
						monthIndex = ExpiryMonthCombo1.SelectedIndex + 1;
						// The offset combo's index 0 means one year. For example, year 2020 with
						// "3 years prior to expiration" (index 2) gives expiry year 2023. The
						// offset applies only while the checkbox is checked.
						expiryYear = int.Parse( year ) + ( PriorToExpirationCheckBox1.Checked ? OffsetCombo1.SelectedIndex + 1 : 0 );
						// ToUpper with the invariant culture makes the suffix test independent of
						// the user's culture.
						suffix = SuffixText1.Text.ToUpper( CultureInfo.InvariantCulture );
						// The suffix is upper-cased only for this test, so "-ice" also matches.
						// These suffixes put the encoded year before the month letter; all others
						// put the month letter first.
						if ( suffix.EndsWith( "-ICE" ) || suffix.EndsWith( "-SGX" ) || suffix.EndsWith( "-EEX" ) ) {
							// The final argument is true in this branch and false in the other,
							// matching the order in which the year and letter are appended.
							expression.Append( FuturesSymbolReplacer.EncodeYear( expiryYear, monthIndex, RootText1.Text, suffix, true ) );
							// Takes the code letter inside the parentheses, so every expiry item
							// must end with "X)". For example, "Mar (H)" has length 7, and
							// Substring(5, 1) gives "H".
							expression.Append( month.Substring( month.Length - 2, 1 ) );
						}
						else {
							expression.Append( month.Substring( month.Length - 2, 1 ) );
							expression.Append( FuturesSymbolReplacer.EncodeYear( expiryYear, monthIndex, RootText1.Text, suffix, false ) );
						}
						// The original suffix text is appended, not the upper-cased copy. Text
						// pasted into the box does not pass through TextBoxKeyPressed, so it keeps
						// its case here.
						expression.Append( SuffixText1.Text );
						// Closes the first quoted symbol and adds the minus sign that subtracts
						// leg #2.
						expression.Append( "'-" );
						if( OverrideDefaultMultipliersCheckBox.Checked ) {

							expression.Append( MultiplierText2.Text );
							expression.Append( "*" );
						}
						expression.Append( "'" );
						expression.Append( RootText2.Text );
						expression.Append( ' ' );
						// Leg #2 mirrors leg #1 using the #2 controls, including its own offset
						// checkbox and suffix rule.
						month = ExpiryMonthCombo2.SelectedItem.ToString();
						monthIndex = ExpiryMonthCombo2.SelectedIndex + 1;
						// For example, year 2020 with PriorToExpirationCheckBox2 unchecked gives
						// expiry year 2020, whatever OffsetCombo2 shows.
						expiryYear = int.Parse( year ) + ( PriorToExpirationCheckBox2.Checked ? OffsetCombo2.SelectedIndex + 1 : 0 );
						suffix = SuffixText2.Text.ToUpper( CultureInfo.InvariantCulture );
						if ( suffix.EndsWith( "-ICE" ) || suffix.EndsWith( "-SGX" ) || suffix.EndsWith( "-EEX" ) ) {
							expression.Append( FuturesSymbolReplacer.EncodeYear( expiryYear, monthIndex, RootText2.Text, suffix, true ) );
							expression.Append( month.Substring( month.Length - 2, 1 ) );
						}
						else {
							expression.Append( month.Substring( month.Length - 2, 1 ) );
							expression.Append( FuturesSymbolReplacer.EncodeYear( expiryYear, monthIndex, RootText2.Text, suffix, false ) );
						}
						expression.Append( SuffixText2.Text );
						expression.Append( "'" );
						expression.Append( ")" );
						// The bracketed season part uses the same format as in the cash branch, so
						// both forms end in "[year]", "[year/m-m]" or "[year/m/d-m/d]".
						expression.Append( "[" );
						expression.Append( year );
						if( MonthRangeRadioButton.Checked ) {

							expression.Append( '/' );
							expression.Append( MonthFrom.SelectedIndex + 1 );
							expression.Append( '-' );
							expression.Append( MonthTo.SelectedIndex + 1 );
						}
						else if( DailyRangeRadioButton.Checked ) {

							from = DateTimePickerFrom.Value;
							to = DateTimePickerTo.Value;
							expression.Append( '/' );
							expression.Append( from.Month );
							expression.Append( '/' );
							expression.Append( from.Day );
							expression.Append( '-' );
							expression.Append( to.Month );
							expression.Append( '/' );
							expression.Append( to.Day );
						}
						expression.Append( ']' );
					}
					// Each year's builder is new, so no text carries over between years.
					strings.Add( expression.ToString() );
				}
				return ( string[] ) strings.ToArray( typeof( string ) );
			}
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Only shows the message. Callers set focus and return false themselves.
		/// </summary>
		private void ReportError( string error, Control c ) {
			// The popup is placed just under the control, in its parent's coordinates.
			new SimplifiedExceptionNotification( error, AvalancheResources.AvalancheImages.Stop ).Show( c.Left, c.Bottom - 1, c.Width, c.Parent );
		}

		private void TextBoxKeyPressed( object sender, System.Windows.Forms.KeyPressEventArgs e ) {

			TextBox
				textBox;
			char
				key;

			textBox = ( TextBox ) sender;
			key = e.KeyChar;
			// Lowercase keystrokes are replaced by their uppercase form over the current
			// selection, and the original character is suppressed. This handler is attached to
			// symbol, root and suffix boxes, not to the multipliers.
			if( char.IsLower( key ) ) {

				// The invariant-culture ToUpper maps each letter the same way on every machine,
				// for example "i" to "I".
				textBox.SelectedText = char.ToUpper( key, CultureInfo.InvariantCulture ).ToString();
				e.Handled = true;
			}
		}

		private void CancelButton_Click(object sender, System.EventArgs e) {
		
			// Under ShowDialog, the button's DialogResult.Cancel is what the caller receives.
			// Close then ends the dialog.
			Close();
		}
		#endregion
	}
}
