/*
 * Shows a modal dialog that collects the settings for a forward curve spread in one of three
 * modes, picked by the top tab: two roots with a contract count and months (Dynamic), two
 * hand-built symbol lists (Static), or two EOX roots assembled from cascading combo boxes. Most
 * change events go through UpdateControls, which enables the visible tab's controls and the shared
 * multiplier and alignment controls, then refreshes the at-date panel. OK runs IsValid and keeps
 * the dialog open on failure, showing a popup under the offending control. The GenerationSettings
 * getter builds a ForwardCurvesSpreadGenerationSettings from the selected tab only. Its setter
 * fills every tab from stored settings and picks the tab last. Callers are expected to run
 * ClearSettings first, because the symbol lists are appended to rather than replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;
using DalleZo.Windows.Forms.Utility;
using AvalancheResources;
using System.Drawing;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// The DefaultButtonsSuspenderResumer interface is met by SuspendDefaultButtons and
	/// ResumeDefaultButtons, which swap AcceptButton and CancelButton off and on.
	/// </summary>
	public class ForwardCurveSpreadWizard : System.Windows.Forms.Form, DefaultButtonsSuspenderResumer
	{
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.GroupBox MultipliersGroup;
		private System.Windows.Forms.CheckBox OverrideDefaultMultipliersCheckBox;
		private System.Windows.Forms.TextBox MultiplierText1;
		private System.Windows.Forms.Label MultiplierLabel2;
		private System.Windows.Forms.Label MultiplierLabel1;
		private System.Windows.Forms.TextBox MultiplierText2;
		/// <summary>
		/// The at-date panel is shared by all three tabs, and its AtDates go into every settings
		/// object the getter builds.
		/// </summary>
		private DalleZo.Avalanche.Charts.AtDateSelector AtDateSelector;
		/// <summary>
		/// The alignment day can run from 1 to 31 and starts at 15. It only counts when
		/// AlignmentCheckBox is checked; otherwise the settings carry 0.
		/// </summary>
		private System.Windows.Forms.NumericUpDown AlignmentBox;
		private System.Windows.Forms.CheckBox AlignmentCheckBox;
		private System.Windows.Forms.TabControl ForwardCurveSpreadTabControl;
		private System.Windows.Forms.TabPage DynamicPage;
		private System.Windows.Forms.TabPage StaticPage;
		private System.Windows.Forms.GroupBox ContractsGroup;
		private System.Windows.Forms.Label NumberOfContractsLabel;
		/// <summary>
		/// The designer limits this box to 1 through 48. The value is ignored while
		/// AllContractsCheckBox is checked.
		/// </summary>
		private System.Windows.Forms.NumericUpDown NumContractsBox;
		private System.Windows.Forms.CheckBox AllContractsCheckBox;
		private System.Windows.Forms.GroupBox MonthsGroup;
		/// <summary>
		/// Each of the 12 items ends in "(letter)". GenerationSettings and its setter both take the
		/// character second from the end, so that format must be kept.
		/// </summary>
		private System.Windows.Forms.CheckedListBox MonthsList;
		private System.Windows.Forms.RadioButton MonthSelectionRadioButton;
		private System.Windows.Forms.RadioButton AllMonthsRadioButton;
		private System.Windows.Forms.GroupBox RootsGroup;
		private System.Windows.Forms.TextBox RootText2;
		private System.Windows.Forms.TextBox RootText1;
		private System.Windows.Forms.Label RootLabel2;
		private System.Windows.Forms.Label RootLabel1;
		private System.Windows.Forms.Button ChangeButton;
		private System.Windows.Forms.Button AllButton;
		private System.Windows.Forms.Button NoneButton;
		private System.Windows.Forms.Button DownButton;
		private System.Windows.Forms.Button UpButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.Button ClearButton;
		private System.Windows.Forms.Button AddButton;
		private System.Windows.Forms.TextBox SymbolOrRangeText;
		private System.Windows.Forms.Label SymbolOrRangeLabel;
		private System.Windows.Forms.TabControl SymbolsTabControl;
		private System.Windows.Forms.TabPage SymbolsPage1;
		private System.Windows.Forms.TabPage SymbolsPage2;
		/// <summary>
		/// MultiSimple selection lets clicks toggle rows. Bulk selection code switches to
		/// MultiExtended for a moment and then back to this mode.
		/// </summary>
		private System.Windows.Forms.ListBox Symbols1List;
		private System.Windows.Forms.ListBox Symbols2List;
		private System.Windows.Forms.TabPage EoxPage;
		private System.Windows.Forms.GroupBox EoxContractsGroup;
		private System.Windows.Forms.Label EoxNumberOfContractsLabel;
		/// <summary>
		/// The designer maximum is 84. EoxTermChanged resets both Maximum and Value to 84 or 7,
		/// depending on the two terms.
		/// </summary>
		private System.Windows.Forms.NumericUpDown EoxNumContractsBox;
		private System.Windows.Forms.CheckBox EoxAllContractsCheckBox;
		private System.Windows.Forms.TabControl EoxTabControl;
		private System.Windows.Forms.TabPage EoxPage1;
		private System.Windows.Forms.TabPage EoxPage2;
		/// <summary>
		/// The items here are not set by the designer; EoxTypeChanged fills them from
		/// EoxGuiHelper.GetTerms.
		/// </summary>
		private System.Windows.Forms.ComboBox TermCombo1;
		private System.Windows.Forms.Label TermLabel1;
		private System.Windows.Forms.ComboBox HoursCombo1;
		private System.Windows.Forms.Label HoursLabel1;
		private System.Windows.Forms.ComboBox BasisCombo1;
		private System.Windows.Forms.Label BasisLabel1;
		private System.Windows.Forms.ComboBox RegionCombo1;
		private System.Windows.Forms.Label RegionLabel1;
		private System.Windows.Forms.ComboBox TypeCombo1;
		private System.Windows.Forms.Label TypeLabel1;
		private System.Windows.Forms.ComboBox TermCombo2;
		private System.Windows.Forms.Label TermLabel2;
		private System.Windows.Forms.ComboBox HoursCombo2;
		private System.Windows.Forms.Label HoursLabel2;
		private System.Windows.Forms.ComboBox BasisCombo2;
		private System.Windows.Forms.Label BasisLabel2;
		private System.Windows.Forms.ComboBox RegionCombo2;
		private System.Windows.Forms.Label RegionLabel2;
		private System.Windows.Forms.ComboBox TypeCombo2;
		private System.Windows.Forms.Label TypeLabel2;
		private System.ComponentModel.Container components = null;

		public ForwardCurveSpreadWizard()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.lblDescription = new System.Windows.Forms.Label();
            this.MultipliersGroup = new System.Windows.Forms.GroupBox();
            this.OverrideDefaultMultipliersCheckBox = new System.Windows.Forms.CheckBox();
            this.MultiplierText1 = new System.Windows.Forms.TextBox();
            this.MultiplierLabel2 = new System.Windows.Forms.Label();
            this.MultiplierLabel1 = new System.Windows.Forms.Label();
            this.MultiplierText2 = new System.Windows.Forms.TextBox();
            this.AtDateSelector = new DalleZo.Avalanche.Charts.AtDateSelector();
            this.AlignmentBox = new System.Windows.Forms.NumericUpDown();
            this.AlignmentCheckBox = new System.Windows.Forms.CheckBox();
            this.ForwardCurveSpreadTabControl = new System.Windows.Forms.TabControl();
            this.DynamicPage = new System.Windows.Forms.TabPage();
            this.RootsGroup = new System.Windows.Forms.GroupBox();
            this.RootText2 = new System.Windows.Forms.TextBox();
            this.RootText1 = new System.Windows.Forms.TextBox();
            this.RootLabel2 = new System.Windows.Forms.Label();
            this.RootLabel1 = new System.Windows.Forms.Label();
            this.ContractsGroup = new System.Windows.Forms.GroupBox();
            this.NumberOfContractsLabel = new System.Windows.Forms.Label();
            this.NumContractsBox = new System.Windows.Forms.NumericUpDown();
            this.AllContractsCheckBox = new System.Windows.Forms.CheckBox();
            this.MonthsGroup = new System.Windows.Forms.GroupBox();
            this.MonthsList = new System.Windows.Forms.CheckedListBox();
            this.MonthSelectionRadioButton = new System.Windows.Forms.RadioButton();
            this.AllMonthsRadioButton = new System.Windows.Forms.RadioButton();
            this.StaticPage = new System.Windows.Forms.TabPage();
            this.SymbolsTabControl = new System.Windows.Forms.TabControl();
            this.SymbolsPage1 = new System.Windows.Forms.TabPage();
            this.Symbols1List = new System.Windows.Forms.ListBox();
            this.SymbolsPage2 = new System.Windows.Forms.TabPage();
            this.Symbols2List = new System.Windows.Forms.ListBox();
            this.ChangeButton = new System.Windows.Forms.Button();
            this.AllButton = new System.Windows.Forms.Button();
            this.NoneButton = new System.Windows.Forms.Button();
            this.DownButton = new System.Windows.Forms.Button();
            this.UpButton = new System.Windows.Forms.Button();
            this.DeleteButton = new System.Windows.Forms.Button();
            this.ClearButton = new System.Windows.Forms.Button();
            this.AddButton = new System.Windows.Forms.Button();
            this.SymbolOrRangeText = new System.Windows.Forms.TextBox();
            this.SymbolOrRangeLabel = new System.Windows.Forms.Label();
            this.EoxPage = new System.Windows.Forms.TabPage();
            this.EoxTabControl = new System.Windows.Forms.TabControl();
            this.EoxPage1 = new System.Windows.Forms.TabPage();
            this.EoxPage2 = new System.Windows.Forms.TabPage();
            this.EoxContractsGroup = new System.Windows.Forms.GroupBox();
            this.EoxNumberOfContractsLabel = new System.Windows.Forms.Label();
            this.EoxNumContractsBox = new System.Windows.Forms.NumericUpDown();
            this.EoxAllContractsCheckBox = new System.Windows.Forms.CheckBox();
            this.TermCombo1 = new System.Windows.Forms.ComboBox();
            this.TermLabel1 = new System.Windows.Forms.Label();
            this.HoursCombo1 = new System.Windows.Forms.ComboBox();
            this.HoursLabel1 = new System.Windows.Forms.Label();
            this.BasisCombo1 = new System.Windows.Forms.ComboBox();
            this.BasisLabel1 = new System.Windows.Forms.Label();
            this.RegionCombo1 = new System.Windows.Forms.ComboBox();
            this.RegionLabel1 = new System.Windows.Forms.Label();
            this.TypeCombo1 = new System.Windows.Forms.ComboBox();
            this.TypeLabel1 = new System.Windows.Forms.Label();
            this.TermCombo2 = new System.Windows.Forms.ComboBox();
            this.TermLabel2 = new System.Windows.Forms.Label();
            this.HoursCombo2 = new System.Windows.Forms.ComboBox();
            this.HoursLabel2 = new System.Windows.Forms.Label();
            this.BasisCombo2 = new System.Windows.Forms.ComboBox();
            this.BasisLabel2 = new System.Windows.Forms.Label();
            this.RegionCombo2 = new System.Windows.Forms.ComboBox();
            this.RegionLabel2 = new System.Windows.Forms.Label();
            this.TypeCombo2 = new System.Windows.Forms.ComboBox();
            this.TypeLabel2 = new System.Windows.Forms.Label();
            this.MultipliersGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AlignmentBox)).BeginInit();
            this.ForwardCurveSpreadTabControl.SuspendLayout();
            this.DynamicPage.SuspendLayout();
            this.RootsGroup.SuspendLayout();
            this.ContractsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NumContractsBox)).BeginInit();
            this.MonthsGroup.SuspendLayout();
            this.StaticPage.SuspendLayout();
            this.SymbolsTabControl.SuspendLayout();
            this.SymbolsPage1.SuspendLayout();
            this.SymbolsPage2.SuspendLayout();
            this.EoxPage.SuspendLayout();
            this.EoxTabControl.SuspendLayout();
            this.EoxPage1.SuspendLayout();
            this.EoxPage2.SuspendLayout();
            this.EoxContractsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EoxNumContractsBox)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(448, 432);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 70;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(528, 432);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 71;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(16, 432);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(320, 32);
            this.lblDescription.TabIndex = 72;
            this.lblDescription.Text = "Note: Custom Forward Curves Spreads can be created outside this wizard, view help" +
                " files for Symbol Examples";
            // 
            // MultipliersGroup
            // 
            this.MultipliersGroup.Controls.Add(this.OverrideDefaultMultipliersCheckBox);
            this.MultipliersGroup.Controls.Add(this.MultiplierText1);
            this.MultipliersGroup.Controls.Add(this.MultiplierLabel2);
            this.MultipliersGroup.Controls.Add(this.MultiplierLabel1);
            this.MultipliersGroup.Controls.Add(this.MultiplierText2);
            this.MultipliersGroup.Location = new System.Drawing.Point(312, 8);
            this.MultipliersGroup.Name = "MultipliersGroup";
            this.MultipliersGroup.Size = new System.Drawing.Size(384, 88);
            this.MultipliersGroup.TabIndex = 30;
            this.MultipliersGroup.TabStop = false;
            this.MultipliersGroup.Text = "Multipliers";
            // 
            // OverrideDefaultMultipliersCheckBox
            // 
            this.OverrideDefaultMultipliersCheckBox.Location = new System.Drawing.Point(16, 16);
            this.OverrideDefaultMultipliersCheckBox.Name = "OverrideDefaultMultipliersCheckBox";
            this.OverrideDefaultMultipliersCheckBox.Size = new System.Drawing.Size(112, 24);
            this.OverrideDefaultMultipliersCheckBox.TabIndex = 31;
            this.OverrideDefaultMultipliersCheckBox.Text = "Override Default";
            this.OverrideDefaultMultipliersCheckBox.CheckedChanged += new System.EventHandler(this.UpdateControls);
            // 
            // MultiplierText1
            // 
            this.MultiplierText1.Enabled = false;
            this.MultiplierText1.Location = new System.Drawing.Point(56, 48);
            this.MultiplierText1.Name = "MultiplierText1";
            this.MultiplierText1.Size = new System.Drawing.Size(120, 21);
            this.MultiplierText1.TabIndex = 33;
            this.MultiplierText1.Text = "1.00";
            this.MultiplierText1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MultiplierText_KeyPress);
            // 
            // MultiplierLabel2
            // 
            this.MultiplierLabel2.Enabled = false;
            this.MultiplierLabel2.Location = new System.Drawing.Point(208, 48);
            this.MultiplierLabel2.Name = "MultiplierLabel2";
            this.MultiplierLabel2.Size = new System.Drawing.Size(24, 23);
            this.MultiplierLabel2.TabIndex = 34;
            this.MultiplierLabel2.Text = "#2";
            this.MultiplierLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // MultiplierLabel1
            // 
            this.MultiplierLabel1.Enabled = false;
            this.MultiplierLabel1.Location = new System.Drawing.Point(16, 48);
            this.MultiplierLabel1.Name = "MultiplierLabel1";
            this.MultiplierLabel1.Size = new System.Drawing.Size(32, 23);
            this.MultiplierLabel1.TabIndex = 32;
            this.MultiplierLabel1.Text = "#1";
            this.MultiplierLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // MultiplierText2
            // 
            this.MultiplierText2.Enabled = false;
            this.MultiplierText2.Location = new System.Drawing.Point(240, 48);
            this.MultiplierText2.Name = "MultiplierText2";
            this.MultiplierText2.Size = new System.Drawing.Size(120, 21);
            this.MultiplierText2.TabIndex = 35;
            this.MultiplierText2.Text = "1.00";
            this.MultiplierText2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MultiplierText_KeyPress);
            // 
            // AtDateSelector
            // 
            this.AtDateSelector.AtDates = new DalleZo.Avalanche.Charts.AtDate[0];
            this.AtDateSelector.Location = new System.Drawing.Point(312, 104);
            this.AtDateSelector.Name = "AtDateSelector";
            this.AtDateSelector.Size = new System.Drawing.Size(384, 312);
            this.AtDateSelector.TabIndex = 40;
            // 
            // AlignmentBox
            // 
            this.AlignmentBox.Location = new System.Drawing.Point(256, 16);
            this.AlignmentBox.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
            this.AlignmentBox.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.AlignmentBox.Name = "AlignmentBox";
            this.AlignmentBox.Size = new System.Drawing.Size(48, 21);
            this.AlignmentBox.TabIndex = 22;
            this.AlignmentBox.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // AlignmentCheckBox
            // 
            this.AlignmentCheckBox.Location = new System.Drawing.Point(160, 16);
            this.AlignmentCheckBox.Name = "AlignmentCheckBox";
            this.AlignmentCheckBox.Size = new System.Drawing.Size(88, 24);
            this.AlignmentCheckBox.TabIndex = 21;
            this.AlignmentCheckBox.Text = "Align on:";
            this.AlignmentCheckBox.CheckedChanged += new System.EventHandler(this.UpdateControls);
            // 
            // ForwardCurveSpreadTabControl
            // 
            this.ForwardCurveSpreadTabControl.Controls.Add(this.DynamicPage);
            this.ForwardCurveSpreadTabControl.Controls.Add(this.StaticPage);
            this.ForwardCurveSpreadTabControl.Controls.Add(this.EoxPage);
            this.ForwardCurveSpreadTabControl.Location = new System.Drawing.Point(8, 48);
            this.ForwardCurveSpreadTabControl.Name = "ForwardCurveSpreadTabControl";
            this.ForwardCurveSpreadTabControl.SelectedIndex = 0;
            this.ForwardCurveSpreadTabControl.Size = new System.Drawing.Size(296, 368);
            this.ForwardCurveSpreadTabControl.TabIndex = 10;
            this.ForwardCurveSpreadTabControl.SelectedIndexChanged += new System.EventHandler(this.UpdateControls);
            // 
            // DynamicPage
            // 
            this.DynamicPage.Controls.Add(this.RootsGroup);
            this.DynamicPage.Controls.Add(this.ContractsGroup);
            this.DynamicPage.Controls.Add(this.MonthsGroup);
            this.DynamicPage.Location = new System.Drawing.Point(4, 22);
            this.DynamicPage.Name = "DynamicPage";
            this.DynamicPage.Size = new System.Drawing.Size(288, 342);
            this.DynamicPage.TabIndex = 0;
            this.DynamicPage.Text = "Dynamic";
            // 
            // RootsGroup
            // 
            this.RootsGroup.Controls.Add(this.RootText2);
            this.RootsGroup.Controls.Add(this.RootText1);
            this.RootsGroup.Controls.Add(this.RootLabel2);
            this.RootsGroup.Controls.Add(this.RootLabel1);
            this.RootsGroup.Location = new System.Drawing.Point(16, 8);
            this.RootsGroup.Name = "RootsGroup";
            this.RootsGroup.Size = new System.Drawing.Size(256, 80);
            this.RootsGroup.TabIndex = 10;
            this.RootsGroup.TabStop = false;
            this.RootsGroup.Text = "Roots";
            // 
            // RootText2
            // 
            this.RootText2.Location = new System.Drawing.Point(56, 48);
            this.RootText2.Name = "RootText2";
            this.RootText2.Size = new System.Drawing.Size(152, 21);
            this.RootText2.TabIndex = 14;
            this.RootText2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RootText_KeyPress);
            // 
            // RootText1
            // 
            this.RootText1.Location = new System.Drawing.Point(56, 16);
            this.RootText1.Name = "RootText1";
            this.RootText1.Size = new System.Drawing.Size(152, 21);
            this.RootText1.TabIndex = 12;
            this.RootText1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RootText_KeyPress);
            // 
            // RootLabel2
            // 
            this.RootLabel2.Location = new System.Drawing.Point(24, 48);
            this.RootLabel2.Name = "RootLabel2";
            this.RootLabel2.Size = new System.Drawing.Size(24, 23);
            this.RootLabel2.TabIndex = 13;
            this.RootLabel2.Text = "#2";
            this.RootLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // RootLabel1
            // 
            this.RootLabel1.Location = new System.Drawing.Point(24, 16);
            this.RootLabel1.Name = "RootLabel1";
            this.RootLabel1.Size = new System.Drawing.Size(24, 23);
            this.RootLabel1.TabIndex = 11;
            this.RootLabel1.Text = "#1";
            this.RootLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ContractsGroup
            // 
            this.ContractsGroup.Controls.Add(this.NumberOfContractsLabel);
            this.ContractsGroup.Controls.Add(this.NumContractsBox);
            this.ContractsGroup.Controls.Add(this.AllContractsCheckBox);
            this.ContractsGroup.Location = new System.Drawing.Point(16, 88);
            this.ContractsGroup.Name = "ContractsGroup";
            this.ContractsGroup.Size = new System.Drawing.Size(256, 64);
            this.ContractsGroup.TabIndex = 20;
            this.ContractsGroup.TabStop = false;
            this.ContractsGroup.Text = "Contracts";
            // 
            // NumberOfContractsLabel
            // 
            this.NumberOfContractsLabel.Enabled = false;
            this.NumberOfContractsLabel.Location = new System.Drawing.Point(12, 24);
            this.NumberOfContractsLabel.Name = "NumberOfContractsLabel";
            this.NumberOfContractsLabel.Size = new System.Drawing.Size(48, 23);
            this.NumberOfContractsLabel.TabIndex = 21;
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
            this.NumContractsBox.TabIndex = 22;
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
            this.AllContractsCheckBox.TabIndex = 23;
            this.AllContractsCheckBox.Text = "All Available";
            this.AllContractsCheckBox.CheckedChanged += new System.EventHandler(this.UpdateControls);
            // 
            // MonthsGroup
            // 
            this.MonthsGroup.Controls.Add(this.MonthsList);
            this.MonthsGroup.Controls.Add(this.MonthSelectionRadioButton);
            this.MonthsGroup.Controls.Add(this.AllMonthsRadioButton);
            this.MonthsGroup.Location = new System.Drawing.Point(16, 152);
            this.MonthsGroup.Name = "MonthsGroup";
            this.MonthsGroup.Size = new System.Drawing.Size(256, 176);
            this.MonthsGroup.TabIndex = 30;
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
            this.MonthsList.Location = new System.Drawing.Point(8, 64);
            this.MonthsList.MultiColumn = true;
            this.MonthsList.Name = "MonthsList";
            this.MonthsList.Size = new System.Drawing.Size(200, 100);
            this.MonthsList.TabIndex = 33;
            // 
            // MonthSelectionRadioButton
            // 
            this.MonthSelectionRadioButton.Location = new System.Drawing.Point(16, 40);
            this.MonthSelectionRadioButton.Name = "MonthSelectionRadioButton";
            this.MonthSelectionRadioButton.Size = new System.Drawing.Size(104, 24);
            this.MonthSelectionRadioButton.TabIndex = 32;
            this.MonthSelectionRadioButton.Text = "Selected Only";
            this.MonthSelectionRadioButton.CheckedChanged += new System.EventHandler(this.UpdateControls);
            // 
            // AllMonthsRadioButton
            // 
            this.AllMonthsRadioButton.Location = new System.Drawing.Point(16, 16);
            this.AllMonthsRadioButton.Name = "AllMonthsRadioButton";
            this.AllMonthsRadioButton.Size = new System.Drawing.Size(104, 24);
            this.AllMonthsRadioButton.TabIndex = 31;
            this.AllMonthsRadioButton.Text = "All";
            this.AllMonthsRadioButton.CheckedChanged += new System.EventHandler(this.UpdateControls);
            // 
            // StaticPage
            // 
            this.StaticPage.Controls.Add(this.SymbolsTabControl);
            this.StaticPage.Controls.Add(this.ChangeButton);
            this.StaticPage.Controls.Add(this.AllButton);
            this.StaticPage.Controls.Add(this.NoneButton);
            this.StaticPage.Controls.Add(this.DownButton);
            this.StaticPage.Controls.Add(this.UpButton);
            this.StaticPage.Controls.Add(this.DeleteButton);
            this.StaticPage.Controls.Add(this.ClearButton);
            this.StaticPage.Controls.Add(this.AddButton);
            this.StaticPage.Controls.Add(this.SymbolOrRangeText);
            this.StaticPage.Controls.Add(this.SymbolOrRangeLabel);
            this.StaticPage.Location = new System.Drawing.Point(4, 22);
            this.StaticPage.Name = "StaticPage";
            this.StaticPage.Size = new System.Drawing.Size(288, 342);
            this.StaticPage.TabIndex = 1;
            this.StaticPage.Text = "Static";
            // 
            // SymbolsTabControl
            // 
            this.SymbolsTabControl.Controls.Add(this.SymbolsPage1);
            this.SymbolsTabControl.Controls.Add(this.SymbolsPage2);
            this.SymbolsTabControl.Location = new System.Drawing.Point(16, 96);
            this.SymbolsTabControl.Name = "SymbolsTabControl";
            this.SymbolsTabControl.SelectedIndex = 0;
            this.SymbolsTabControl.Size = new System.Drawing.Size(192, 232);
            this.SymbolsTabControl.TabIndex = 14;
            this.SymbolsTabControl.SelectedIndexChanged += new System.EventHandler(this.SymbolsList_SelectedIndexChanged);
            // 
            // SymbolsPage1
            // 
            this.SymbolsPage1.Controls.Add(this.Symbols1List);
            this.SymbolsPage1.Location = new System.Drawing.Point(4, 22);
            this.SymbolsPage1.Name = "SymbolsPage1";
            this.SymbolsPage1.Size = new System.Drawing.Size(184, 206);
            this.SymbolsPage1.TabIndex = 0;
            this.SymbolsPage1.Text = "#1";
            // 
            // Symbols1List
            // 
            this.Symbols1List.Location = new System.Drawing.Point(8, 10);
            this.Symbols1List.Name = "Symbols1List";
            this.Symbols1List.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.Symbols1List.Size = new System.Drawing.Size(168, 186);
            this.Symbols1List.TabIndex = 5;
            this.Symbols1List.SelectedIndexChanged += new System.EventHandler(this.SymbolsList_SelectedIndexChanged);
            // 
            // SymbolsPage2
            // 
            this.SymbolsPage2.Controls.Add(this.Symbols2List);
            this.SymbolsPage2.Location = new System.Drawing.Point(4, 22);
            this.SymbolsPage2.Name = "SymbolsPage2";
            this.SymbolsPage2.Size = new System.Drawing.Size(184, 206);
            this.SymbolsPage2.TabIndex = 1;
            this.SymbolsPage2.Text = "#2";
            // 
            // Symbols2List
            // 
            this.Symbols2List.Location = new System.Drawing.Point(8, 10);
            this.Symbols2List.Name = "Symbols2List";
            this.Symbols2List.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.Symbols2List.Size = new System.Drawing.Size(168, 186);
            this.Symbols2List.TabIndex = 6;
            this.Symbols2List.SelectedIndexChanged += new System.EventHandler(this.SymbolsList_SelectedIndexChanged);
            // 
            // ChangeButton
            // 
            this.ChangeButton.Location = new System.Drawing.Point(220, 104);
            this.ChangeButton.Name = "ChangeButton";
            this.ChangeButton.Size = new System.Drawing.Size(56, 23);
            this.ChangeButton.TabIndex = 15;
            this.ChangeButton.Text = "Change";
            this.ChangeButton.Click += new System.EventHandler(this.ChangeButton_Click);
            // 
            // AllButton
            // 
            this.AllButton.Location = new System.Drawing.Point(220, 302);
            this.AllButton.Name = "AllButton";
            this.AllButton.Size = new System.Drawing.Size(56, 23);
            this.AllButton.TabIndex = 21;
            this.AllButton.Text = "All";
            this.AllButton.Click += new System.EventHandler(this.AllButton_Click);
            // 
            // NoneButton
            // 
            this.NoneButton.Location = new System.Drawing.Point(220, 269);
            this.NoneButton.Name = "NoneButton";
            this.NoneButton.Size = new System.Drawing.Size(56, 23);
            this.NoneButton.TabIndex = 20;
            this.NoneButton.Text = "None";
            this.NoneButton.Click += new System.EventHandler(this.NoneButton_Click);
            // 
            // DownButton
            // 
            this.DownButton.Location = new System.Drawing.Point(220, 236);
            this.DownButton.Name = "DownButton";
            this.DownButton.Size = new System.Drawing.Size(56, 23);
            this.DownButton.TabIndex = 19;
            this.DownButton.Text = "Down";
            this.DownButton.Click += new System.EventHandler(this.DownButton_Click);
            // 
            // UpButton
            // 
            this.UpButton.Location = new System.Drawing.Point(220, 203);
            this.UpButton.Name = "UpButton";
            this.UpButton.Size = new System.Drawing.Size(56, 23);
            this.UpButton.TabIndex = 18;
            this.UpButton.Text = "Up";
            this.UpButton.Click += new System.EventHandler(this.UpButton_Click);
            // 
            // DeleteButton
            // 
            this.DeleteButton.Location = new System.Drawing.Point(220, 170);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(56, 23);
            this.DeleteButton.TabIndex = 17;
            this.DeleteButton.Text = "Delete";
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // ClearButton
            // 
            this.ClearButton.Location = new System.Drawing.Point(220, 137);
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.Size = new System.Drawing.Size(56, 23);
            this.ClearButton.TabIndex = 16;
            this.ClearButton.Text = "Clear";
            this.ClearButton.Click += new System.EventHandler(this.ClearButton_Click);
            // 
            // AddButton
            // 
            this.AddButton.Location = new System.Drawing.Point(220, 64);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new System.Drawing.Size(56, 23);
            this.AddButton.TabIndex = 13;
            this.AddButton.Text = "&Add";
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // SymbolOrRangeText
            // 
            this.SymbolOrRangeText.Location = new System.Drawing.Point(16, 64);
            this.SymbolOrRangeText.Name = "SymbolOrRangeText";
            this.SymbolOrRangeText.Size = new System.Drawing.Size(192, 21);
            this.SymbolOrRangeText.TabIndex = 12;
            this.SymbolOrRangeText.TextChanged += new System.EventHandler(this.UpdateControls);
            this.SymbolOrRangeText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SymbolOrRangeText_KeyPress);
            // 
            // SymbolOrRangeLabel
            // 
            this.SymbolOrRangeLabel.Location = new System.Drawing.Point(16, 32);
            this.SymbolOrRangeLabel.Name = "SymbolOrRangeLabel";
            this.SymbolOrRangeLabel.Size = new System.Drawing.Size(80, 23);
            this.SymbolOrRangeLabel.TabIndex = 11;
            this.SymbolOrRangeLabel.Text = "Symbol/Range:";
            this.SymbolOrRangeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EoxPage
            // 
            this.EoxPage.Controls.Add(this.EoxContractsGroup);
            this.EoxPage.Controls.Add(this.EoxTabControl);
            this.EoxPage.Location = new System.Drawing.Point(4, 22);
            this.EoxPage.Name = "EoxPage";
            this.EoxPage.Size = new System.Drawing.Size(288, 342);
            this.EoxPage.TabIndex = 2;
            this.EoxPage.Text = "EOX";
            this.EoxPage.UseVisualStyleBackColor = true;
            // 
            // EoxTabControl
            // 
            this.EoxTabControl.Controls.Add(this.EoxPage1);
            this.EoxTabControl.Controls.Add(this.EoxPage2);
            this.EoxTabControl.Location = new System.Drawing.Point(16, 3);
            this.EoxTabControl.Name = "EoxTabControl";
            this.EoxTabControl.SelectedIndex = 0;
            this.EoxTabControl.Size = new System.Drawing.Size(256, 272);
            this.EoxTabControl.TabIndex = 10;
            // 
            // EoxPage1
            // 
            this.EoxPage1.Controls.Add(this.TermCombo1);
            this.EoxPage1.Controls.Add(this.TermLabel1);
            this.EoxPage1.Controls.Add(this.HoursCombo1);
            this.EoxPage1.Controls.Add(this.HoursLabel1);
            this.EoxPage1.Controls.Add(this.BasisCombo1);
            this.EoxPage1.Controls.Add(this.BasisLabel1);
            this.EoxPage1.Controls.Add(this.RegionCombo1);
            this.EoxPage1.Controls.Add(this.RegionLabel1);
            this.EoxPage1.Controls.Add(this.TypeCombo1);
            this.EoxPage1.Controls.Add(this.TypeLabel1);
            this.EoxPage1.Location = new System.Drawing.Point(4, 22);
            this.EoxPage1.Name = "EoxPage1";
            this.EoxPage1.Size = new System.Drawing.Size(248, 246);
            this.EoxPage1.TabIndex = 0;
            this.EoxPage1.Text = "#1";
            // 
            // EoxPage2
            // 
            this.EoxPage2.Controls.Add(this.TermCombo2);
            this.EoxPage2.Controls.Add(this.TermLabel2);
            this.EoxPage2.Controls.Add(this.HoursCombo2);
            this.EoxPage2.Controls.Add(this.HoursLabel2);
            this.EoxPage2.Controls.Add(this.BasisCombo2);
            this.EoxPage2.Controls.Add(this.BasisLabel2);
            this.EoxPage2.Controls.Add(this.RegionCombo2);
            this.EoxPage2.Controls.Add(this.RegionLabel2);
            this.EoxPage2.Controls.Add(this.TypeCombo2);
            this.EoxPage2.Controls.Add(this.TypeLabel2);
            this.EoxPage2.Location = new System.Drawing.Point(4, 22);
            this.EoxPage2.Name = "EoxPage2";
            this.EoxPage2.Size = new System.Drawing.Size(248, 246);
            this.EoxPage2.TabIndex = 1;
            this.EoxPage2.Text = "#2";
            // 
            // EoxContractsGroup
            // 
            this.EoxContractsGroup.Controls.Add(this.EoxNumberOfContractsLabel);
            this.EoxContractsGroup.Controls.Add(this.EoxNumContractsBox);
            this.EoxContractsGroup.Controls.Add(this.EoxAllContractsCheckBox);
            this.EoxContractsGroup.Location = new System.Drawing.Point(16, 281);
            this.EoxContractsGroup.Name = "EoxContractsGroup";
            this.EoxContractsGroup.Size = new System.Drawing.Size(256, 58);
            this.EoxContractsGroup.TabIndex = 30;
            this.EoxContractsGroup.TabStop = false;
            this.EoxContractsGroup.Text = "Contracts";
            // 
            // EoxNumberOfContractsLabel
            // 
            this.EoxNumberOfContractsLabel.Enabled = false;
            this.EoxNumberOfContractsLabel.Location = new System.Drawing.Point(12, 24);
            this.EoxNumberOfContractsLabel.Name = "EoxNumberOfContractsLabel";
            this.EoxNumberOfContractsLabel.Size = new System.Drawing.Size(48, 23);
            this.EoxNumberOfContractsLabel.TabIndex = 31;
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
            this.EoxNumContractsBox.TabIndex = 32;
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
            this.EoxAllContractsCheckBox.TabIndex = 33;
            this.EoxAllContractsCheckBox.Text = "All Available";
            this.EoxAllContractsCheckBox.CheckedChanged += new System.EventHandler(this.UpdateControls);
            // 
            // TermCombo1
            // 
            this.TermCombo1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TermCombo1.FormattingEnabled = true;
            this.TermCombo1.Location = new System.Drawing.Point(67, 194);
            this.TermCombo1.Name = "TermCombo1";
            this.TermCombo1.Size = new System.Drawing.Size(170, 21);
            this.TermCombo1.TabIndex = 21;
            this.TermCombo1.SelectedIndexChanged += new System.EventHandler(this.EoxTermChanged);
            // 
            // TermLabel1
            // 
            this.TermLabel1.Location = new System.Drawing.Point(5, 193);
            this.TermLabel1.Name = "TermLabel1";
            this.TermLabel1.Size = new System.Drawing.Size(56, 23);
            this.TermLabel1.TabIndex = 20;
            this.TermLabel1.Text = "Term:";
            this.TermLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // HoursCombo1
            // 
            this.HoursCombo1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HoursCombo1.FormattingEnabled = true;
            this.HoursCombo1.Items.AddRange(new object[] {
            "Peak",
            "Off Peak"});
            this.HoursCombo1.Location = new System.Drawing.Point(67, 149);
            this.HoursCombo1.Name = "HoursCombo1";
            this.HoursCombo1.Size = new System.Drawing.Size(170, 21);
            this.HoursCombo1.TabIndex = 19;
            // 
            // HoursLabel1
            // 
            this.HoursLabel1.Location = new System.Drawing.Point(5, 148);
            this.HoursLabel1.Name = "HoursLabel1";
            this.HoursLabel1.Size = new System.Drawing.Size(56, 23);
            this.HoursLabel1.TabIndex = 18;
            this.HoursLabel1.Text = "Hours:";
            this.HoursLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // BasisCombo1
            // 
            this.BasisCombo1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BasisCombo1.FormattingEnabled = true;
            this.BasisCombo1.Location = new System.Drawing.Point(67, 112);
            this.BasisCombo1.Name = "BasisCombo1";
            this.BasisCombo1.Size = new System.Drawing.Size(170, 21);
            this.BasisCombo1.TabIndex = 17;
            this.BasisCombo1.SelectedIndexChanged += new System.EventHandler(this.EoxBasisOrMarketChanged);
            // 
            // BasisLabel1
            // 
            this.BasisLabel1.Location = new System.Drawing.Point(5, 111);
            this.BasisLabel1.Name = "BasisLabel1";
            this.BasisLabel1.Size = new System.Drawing.Size(56, 23);
            this.BasisLabel1.TabIndex = 16;
            this.BasisLabel1.Text = "Basis:";
            this.BasisLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // RegionCombo1
            // 
            this.RegionCombo1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RegionCombo1.FormattingEnabled = true;
            this.RegionCombo1.Location = new System.Drawing.Point(67, 75);
            this.RegionCombo1.Name = "RegionCombo1";
            this.RegionCombo1.Size = new System.Drawing.Size(170, 21);
            this.RegionCombo1.TabIndex = 15;
            this.RegionCombo1.SelectedIndexChanged += new System.EventHandler(this.EoxRegionOrIsoChanged);
            // 
            // RegionLabel1
            // 
            this.RegionLabel1.Location = new System.Drawing.Point(5, 74);
            this.RegionLabel1.Name = "RegionLabel1";
            this.RegionLabel1.Size = new System.Drawing.Size(56, 23);
            this.RegionLabel1.TabIndex = 14;
            this.RegionLabel1.Text = "Region:";
            this.RegionLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TypeCombo1
            // 
            this.TypeCombo1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TypeCombo1.FormattingEnabled = true;
            this.TypeCombo1.Items.AddRange(new object[] {
            "Nat Gas",
            "Power"});
            this.TypeCombo1.Location = new System.Drawing.Point(67, 32);
            this.TypeCombo1.Name = "TypeCombo1";
            this.TypeCombo1.Size = new System.Drawing.Size(170, 21);
            this.TypeCombo1.TabIndex = 13;
            this.TypeCombo1.SelectedIndexChanged += new System.EventHandler(this.EoxTypeChanged);
            // 
            // TypeLabel1
            // 
            this.TypeLabel1.Location = new System.Drawing.Point(5, 31);
            this.TypeLabel1.Name = "TypeLabel1";
            this.TypeLabel1.Size = new System.Drawing.Size(56, 23);
            this.TypeLabel1.TabIndex = 12;
            this.TypeLabel1.Text = "Type:";
            this.TypeLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TermCombo2
            // 
            this.TermCombo2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TermCombo2.FormattingEnabled = true;
            this.TermCombo2.Location = new System.Drawing.Point(67, 194);
            this.TermCombo2.Name = "TermCombo2";
            this.TermCombo2.Size = new System.Drawing.Size(170, 21);
            this.TermCombo2.TabIndex = 21;
            this.TermCombo2.SelectedIndexChanged += new System.EventHandler(this.EoxTermChanged);
            // 
            // TermLabel2
            // 
            this.TermLabel2.Location = new System.Drawing.Point(5, 193);
            this.TermLabel2.Name = "TermLabel2";
            this.TermLabel2.Size = new System.Drawing.Size(56, 23);
            this.TermLabel2.TabIndex = 20;
            this.TermLabel2.Text = "Term:";
            this.TermLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // HoursCombo2
            // 
            this.HoursCombo2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HoursCombo2.FormattingEnabled = true;
            this.HoursCombo2.Items.AddRange(new object[] {
            "Peak",
            "Off Peak"});
            this.HoursCombo2.Location = new System.Drawing.Point(67, 149);
            this.HoursCombo2.Name = "HoursCombo2";
            this.HoursCombo2.Size = new System.Drawing.Size(170, 21);
            this.HoursCombo2.TabIndex = 19;
            // 
            // HoursLabel2
            // 
            this.HoursLabel2.Location = new System.Drawing.Point(5, 148);
            this.HoursLabel2.Name = "HoursLabel2";
            this.HoursLabel2.Size = new System.Drawing.Size(56, 23);
            this.HoursLabel2.TabIndex = 18;
            this.HoursLabel2.Text = "Hours:";
            this.HoursLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // BasisCombo2
            // 
            this.BasisCombo2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BasisCombo2.FormattingEnabled = true;
            this.BasisCombo2.Location = new System.Drawing.Point(67, 112);
            this.BasisCombo2.Name = "BasisCombo2";
            this.BasisCombo2.Size = new System.Drawing.Size(170, 21);
            this.BasisCombo2.TabIndex = 17;
            this.BasisCombo2.SelectedIndexChanged += new System.EventHandler(this.EoxBasisOrMarketChanged);
            // 
            // BasisLabel2
            // 
            this.BasisLabel2.Location = new System.Drawing.Point(5, 111);
            this.BasisLabel2.Name = "BasisLabel2";
            this.BasisLabel2.Size = new System.Drawing.Size(56, 23);
            this.BasisLabel2.TabIndex = 16;
            this.BasisLabel2.Text = "Basis:";
            this.BasisLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // RegionCombo2
            // 
            this.RegionCombo2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RegionCombo2.FormattingEnabled = true;
            this.RegionCombo2.Location = new System.Drawing.Point(67, 75);
            this.RegionCombo2.Name = "RegionCombo2";
            this.RegionCombo2.Size = new System.Drawing.Size(170, 21);
            this.RegionCombo2.TabIndex = 15;
            this.RegionCombo2.SelectedIndexChanged += new System.EventHandler(this.EoxRegionOrIsoChanged);
            // 
            // RegionLabel2
            // 
            this.RegionLabel2.Location = new System.Drawing.Point(5, 74);
            this.RegionLabel2.Name = "RegionLabel2";
            this.RegionLabel2.Size = new System.Drawing.Size(56, 23);
            this.RegionLabel2.TabIndex = 14;
            this.RegionLabel2.Text = "Region:";
            this.RegionLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // TypeCombo2
            // 
            this.TypeCombo2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TypeCombo2.FormattingEnabled = true;
            this.TypeCombo2.Items.AddRange(new object[] {
            "Nat Gas",
            "Power"});
            this.TypeCombo2.Location = new System.Drawing.Point(67, 32);
            this.TypeCombo2.Name = "TypeCombo2";
            this.TypeCombo2.Size = new System.Drawing.Size(170, 21);
            this.TypeCombo2.TabIndex = 13;
            this.TypeCombo2.SelectedIndexChanged += new System.EventHandler(this.EoxTypeChanged);
            // 
            // TypeLabel2
            // 
            this.TypeLabel2.Location = new System.Drawing.Point(5, 31);
            this.TypeLabel2.Name = "TypeLabel2";
            this.TypeLabel2.Size = new System.Drawing.Size(56, 23);
            this.TypeLabel2.TabIndex = 12;
            this.TypeLabel2.Text = "Type:";
            this.TypeLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ForwardCurveSpreadWizard
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(706, 472);
            this.Controls.Add(this.ForwardCurveSpreadTabControl);
            this.Controls.Add(this.AlignmentBox);
            this.Controls.Add(this.AlignmentCheckBox);
            this.Controls.Add(this.AtDateSelector);
            this.Controls.Add(this.MultipliersGroup);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblDescription);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ForwardCurveSpreadWizard";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Forward Curve Spread";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ForwardCurveSpreadWizard_Load);
            this.MultipliersGroup.ResumeLayout(false);
            this.MultipliersGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AlignmentBox)).EndInit();
            this.ForwardCurveSpreadTabControl.ResumeLayout(false);
            this.DynamicPage.ResumeLayout(false);
            this.RootsGroup.ResumeLayout(false);
            this.RootsGroup.PerformLayout();
            this.ContractsGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.NumContractsBox)).EndInit();
            this.MonthsGroup.ResumeLayout(false);
            this.StaticPage.ResumeLayout(false);
            this.StaticPage.PerformLayout();
            this.SymbolsTabControl.ResumeLayout(false);
            this.SymbolsPage1.ResumeLayout(false);
            this.SymbolsPage2.ResumeLayout(false);
            this.EoxPage.ResumeLayout(false);
            this.EoxTabControl.ResumeLayout(false);
            this.EoxPage1.ResumeLayout(false);
            this.EoxPage2.ResumeLayout(false);
            this.EoxContractsGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.EoxNumContractsBox)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs once when the form loads, so the enabled states match the initial check boxes
		/// before the user does anything.
		/// </summary>
		private void ForwardCurveSpreadWizard_Load(object sender, System.EventArgs e)
		{
			// AtDateSelector calls back through this to suspend and resume the default buttons.
			AtDateSelector.DefaultButtonsSuspenderResumer = this;
			UpdateControls();
		}

		/// <summary>
		/// One shared handler serves CheckedChanged, SelectedIndexChanged and TextChanged on many
		/// controls. The sender and arguments are ignored, and everything is recomputed from
		/// current control states.
		/// </summary>
		private void UpdateControls(Object sender, System.EventArgs e)
		{
			UpdateControls();
		}

		/// <summary>
		/// Symbols tab 0 maps to list #1, and any other index maps to list #2.
		/// </summary>
		private ListBox CurrentSymbolsList {
			get {
				return (SymbolsTabControl.SelectedIndex == 0) ? Symbols1List : Symbols2List;
			}
		}

		private void UpdateControls()
		{
			// Only the visible tab's controls are refreshed. Switching tabs fires UpdateControls,
			// so the others are refreshed when shown.
			if (ForwardCurveSpreadTabControl.SelectedIndex == 0)
			{
				// With All Available checked, the count box and its label are disabled together.
				NumContractsBox.Enabled = !AllContractsCheckBox.Checked;
				NumberOfContractsLabel.Enabled = NumContractsBox.Enabled;
				// Months can only be ticked in Selected Only mode. If neither radio button is
				// checked, the list stays disabled.
				MonthsList.Enabled = MonthSelectionRadioButton.Checked;
				// Clears only the highlighted row; checked months are kept.
				if (AllMonthsRadioButton.Checked)
					MonthsList.SelectedIndex = -1;
			}
			else if (ForwardCurveSpreadTabControl.SelectedIndex == 1)
			{
				// Add needs some text. Change also needs exactly one selected row, because it
				// replaces that row in place.
				AddButton.Enabled = (SymbolOrRangeText.Text.Length > 0);
				ChangeButton.Enabled = (CurrentSymbolsList.SelectedIndices.Count == 1) && (SymbolOrRangeText.Text.Length > 0);
				// These states are based on the list for the current symbols sub-tab only.
				ClearButton.Enabled = (CurrentSymbolsList.Items.Count > 0);
				DeleteButton.Enabled = (CurrentSymbolsList.SelectedItems.Count > 0);
				// Up is only enabled when the first selected item is not already at the top.
				UpButton.Enabled = (CurrentSymbolsList.SelectedIndices.Count > 0) && (CurrentSymbolsList.SelectedIndices[0] > 0);
				// Down is only enabled when the last selected item is not already at the bottom.
				DownButton.Enabled = (CurrentSymbolsList.SelectedIndices.Count > 0) && (CurrentSymbolsList.SelectedIndices[CurrentSymbolsList.SelectedIndices.Count - 1] < CurrentSymbolsList.Items.Count - 1);
			}
			else
			{
				// This mirrors the Dynamic tab's contract controls for the EOX page.
				EoxNumContractsBox.Enabled = !EoxAllContractsCheckBox.Checked;
				EoxNumberOfContractsLabel.Enabled = EoxNumContractsBox.Enabled;
			}

			// The multiplier state is refreshed whichever tab is shown.
			bool enableMultipliers = OverrideDefaultMultipliersCheckBox.Checked;
			MultiplierText1.Enabled = enableMultipliers;
			MultiplierText2.Enabled = enableMultipliers;
			MultiplierLabel1.Enabled = enableMultipliers;
			MultiplierLabel2.Enabled = enableMultipliers;
			AlignmentBox.Enabled = AlignmentCheckBox.Checked;
			
			// Refresh at date panel
			AtDateSelector.UpdateControls();
		}

		/// <summary>
		/// Only the active tab's inputs are checked; the EOX tab adds no checks of its own. The
		/// at-dates and multipliers are checked for every tab.
		/// </summary>
		private bool IsValid()
		{
			// Root 1 is checked before root 2, and the method stops at the first failure, so only
			// one popup appears at a time.
			if ((ForwardCurveSpreadTabControl.SelectedIndex == 0) && (RootText1.Text.Length == 0))
			{
				ReportError("No root entered", RootText1);
				RootText1.Focus();
				return false;
			}
			if ((ForwardCurveSpreadTabControl.SelectedIndex == 0) && (RootText2.Text.Length == 0))
			{
				ReportError("No root entered", RootText2);
				RootText2.Focus();
				return false;
			}
			// Focus moves to the entry box rather than the list, because symbols are typed there
			// and then added.
			if ((ForwardCurveSpreadTabControl.SelectedIndex == 1) && (Symbols1List.Items.Count == 0))
			{
				// Shows the empty list's tab so the error popup sits next to it.
				SymbolsTabControl.SelectedIndex = 0;
				ReportError("No symbols added", Symbols1List);
				SymbolOrRangeText.Focus();
				return false;
			}
			if ((ForwardCurveSpreadTabControl.SelectedIndex == 1) && (Symbols2List.Items.Count == 0))
			{
				SymbolsTabControl.SelectedIndex = 1;
				ReportError("No symbols added", Symbols2List);
				SymbolOrRangeText.Focus();
				return false;
			}
			// The at-date check runs after the tab checks, so a tab error is always reported
			// first.
			if (!AtDateSelector.IsValid())
				return false;
			// The multipliers are checked even when the override box is off, because the getter
			// parses them in every case.
			if (!AreMultipliersValid())
				return false;
			return true;
		}

		/// <summary>
		/// Each box is parsed in turn, and the first one that fails gets the popup and the focus.
		/// </summary>
		private bool AreMultipliersValid()
		{
			try
			{
				// Invariant culture makes '.' the decimal separator, matching the key filter and
				// the setter's ToString. An empty box or text like "1..2" fails here.
				double.Parse(MultiplierText1.Text, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				ReportError("Invalid multiplier", MultiplierText1);
				MultiplierText1.Focus();
				return false;
			}
			try
			{
				// Same check for the second multiplier; it is only reached once the first has
				// parsed.
				double.Parse(MultiplierText2.Text, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				ReportError("Invalid multiplier", MultiplierText2);
				MultiplierText2.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// c.Parent must not be null, because the popup is positioned in that parent's coordinates.
		/// </summary>
		private void ReportError(string error, Control c)
		{
			// The popup uses the Stop image.
			SimplifiedExceptionNotification exc = new SimplifiedExceptionNotification(error, AvalancheImages.Stop);
			// Places the popup just under the control, in the parent's coordinates.
			exc.Show(c.Left, c.Bottom - 1, c.Width, c.Parent);
		}
	
		public ForwardCurvesSpreadGenerationSettings GenerationSettings
		{
			// Values on tabs that are not selected are ignored. double.Parse throws if a
			// multiplier box holds text that is not a number, so callers should read this after
			// IsValid has passed.
			get
			{
				// The at-dates are read once and shared by whichever branch below runs.
				AtDate[] atDates = AtDateSelector.AtDates;
				if (ForwardCurveSpreadTabControl.SelectedIndex == 0)
				{
					string monthsText = "";
					// In All mode, or in Selected Only mode with nothing ticked, monthsText stays
					// empty. The setter reads an empty string back as all months.
					if (MonthSelectionRadioButton.Checked)
					{
						StringBuilder sb = new StringBuilder();
						for (int i=0; i<MonthsList.Items.Count; i++)
							if (MonthsList.GetItemChecked(i))
							{
								string item = (string)MonthsList.Items[i];
								// Each item ends in "(X)", and this takes the letter X. Jan and
								// Mar checked give "FH". The setter decodes this with IndexOf, so
								// the item format must keep the letter second from the end.
								sb.Append(item.Substring(item.Length-2, 1));
							}
						// The letters come out in list order, January first, whatever order the
						// user ticked them in.
						monthsText = sb.ToString();
					}
					// Zero contracts means all available, and alignment 0 means no alignment. The
					// DefaultMultipliers flag is the inverse of the override box. Multipliers are
					// parsed even when the override is off, so the text boxes must always hold
					// valid numbers.
					return new ForwardCurvesSpreadGenerationSettings
						(RootText1.Text,
						RootText2.Text,
						AllContractsCheckBox.Checked ? 0 : (int)NumContractsBox.Value,
						monthsText,
						atDates,
						AlignmentCheckBox.Checked ? (int)AlignmentBox.Value : 0,
						!OverrideDefaultMultipliersCheckBox.Checked,
						double.Parse(MultiplierText1.Text, CultureInfo.InvariantCulture),
						double.Parse(MultiplierText2.Text, CultureInfo.InvariantCulture));
				}
				else if (ForwardCurveSpreadTabControl.SelectedIndex == 1)
				{
					// The items are copied in their displayed order, so Up and Down decide the
					// order of symbols in the settings.
					string[] symbols1 = new string[Symbols1List.Items.Count];
					for (int i=0; i<symbols1.Length; i++)
						symbols1[i] = (string)Symbols1List.Items[i];
					string[] symbols2 = new string[Symbols2List.Items.Count];
					for (int i=0; i<symbols2.Length; i++)
						symbols2[i] = (string)Symbols2List.Items[i];

					return new ForwardCurvesSpreadGenerationSettings
						(symbols1,
						 symbols2,
						 atDates,
						 AlignmentCheckBox.Checked ? (int)AlignmentBox.Value : 0,
						 !OverrideDefaultMultipliersCheckBox.Checked,
						 double.Parse(MultiplierText1.Text, CultureInfo.InvariantCulture),
						 double.Parse(MultiplierText2.Text, CultureInfo.InvariantCulture));
				}
				else
				{
					// Each side's root is its partial root plus the term code plus "-EOX".
					string chartRoot0 = EoxGuiHelper.GetPartialRoot(TypeCombo1.SelectedIndex, (string)RegionCombo1.SelectedItem, (string)BasisCombo1.SelectedItem, HoursCombo1.SelectedIndex);
					string chartRoot1 = chartRoot0 + EoxGuiHelper.GetTermCode(TypeCombo1.SelectedIndex, TermCombo1.SelectedIndex) + "-EOX";
					// The second side is built from its own combo boxes in the same way.
					string chartRoot2 = EoxGuiHelper.GetPartialRoot(TypeCombo2.SelectedIndex, (string)RegionCombo2.SelectedItem, (string)BasisCombo2.SelectedItem, HoursCombo2.SelectedIndex);
					string chartRoot3 = chartRoot2 + EoxGuiHelper.GetTermCode(TypeCombo2.SelectedIndex, TermCombo2.SelectedIndex) + "-EOX";

					// EOX settings carry a contract count like Dynamic, but no months. Here too, 0
					// means all available.
					return new ForwardCurvesSpreadGenerationSettings
						(chartRoot1,
							chartRoot3,
							EoxAllContractsCheckBox.Checked ? 0 : (int)EoxNumContractsBox.Value,
							atDates,
							AlignmentCheckBox.Checked ? (int)AlignmentBox.Value : 0,
							!OverrideDefaultMultipliersCheckBox.Checked,
							double.Parse(MultiplierText1.Text, CultureInfo.InvariantCulture),
							double.Parse(MultiplierText2.Text, CultureInfo.InvariantCulture));
				}
			}
			// Every tab's controls are written, whichever mode the stored settings use. Several
			// assignments below fire combo and check box handlers as they run.
			set
			{
				// ClearSettings sets the title back to "Add".
				Text = "Modify Forward Curve Spread";
				// The at-dates are restored first; they are independent of the tab.
				AtDateSelector.AtDates = value.AtDates;

				// An empty Months string means all months.
				MonthSelectionRadioButton.Checked = value.Months != "";
				// Both radio buttons are set explicitly, so neither keeps its old state.
				AllMonthsRadioButton.Checked = value.Months == "";
				if (MonthSelectionRadioButton.Checked)
				{
					for (int i=0; i<MonthsList.Items.Count; i++)
					{
						string item = (string)MonthsList.Items[i];
						// A month is ticked if its letter appears anywhere in Months. For example,
						// "FH" ticks Jan (F) and Mar (H) and unticks the rest.
						MonthsList.SetItemChecked(i, (value.Months.IndexOf(item.Substring(item.Length-2, 1)) != -1));
					}
				}
				RootText1.Text = value.Root1;
				RootText2.Text = value.Root2;
				// An empty Root1 means the settings are not dynamic, so the Dynamic tab gets the
				// defaults: all contracts, with 12 in the box.
				if (!value.Root1.Equals(""))
				{
					AllContractsCheckBox.Checked = (value.NumContracts == 0);
					// A stored count above the box maximum of 48 would make NumericUpDown throw.
					NumContractsBox.Value = ((value.NumContracts != 0) ? value.NumContracts : 12);
				}
				else
				{
					AllContractsCheckBox.Checked = true;
					NumContractsBox.Value = 12;
				}
				// Zero alignment turns the check box off.
				AlignmentCheckBox.Checked = value.Alignment != 0;
				// With alignment off, the box still shows 15, so checking it again gives a usable
				// day.
				AlignmentBox.Value = ((value.Alignment == 0) ? 15 : value.Alignment);
				
				OverrideDefaultMultipliersCheckBox.Checked = !value.DefaultMultipliers;
				// With the invariant culture, 1.0 becomes "1", not "1.00", and 1.5 becomes "1.5".
				MultiplierText1.Text = value.Multiplier1.ToString(CultureInfo.InvariantCulture);
				MultiplierText2.Text = value.Multiplier2.ToString(CultureInfo.InvariantCulture);

				// Items are appended, not replaced, so any earlier entries stay unless
				// ClearSettings ran first.
				foreach (string symbol in value.Symbols1)
					Symbols1List.Items.Add(symbol);
				foreach (string symbol in value.Symbols2)
					Symbols2List.Items.Add(symbol);

				// An EOX root is split back into its partial root and term code, and the combo
				// boxes are restored in cascade order: Type, Region, Basis, Term, Hours.
				if (!value.EoxRoot1.Equals(""))
				{
					string partialRoot = EOX.GetPartialRoot(value.EoxRoot1);
					string termCode = EOX.GetTermCode(value.EoxRoot1);

					// First one
					TypeCombo1.SelectedIndex = partialRoot.Length == 3 ? 1 : 0;
					// Selecting the region fires EoxRegionOrIsoChanged, which refills the Basis
					// list for that region.
					RegionCombo1.SelectedItem = EoxGuiHelper.GetRegionOrIso(partialRoot);
					// Selecting the basis fires EoxBasisOrMarketChanged, which sets
					// HoursCombo1.Enabled; the branch below reads that state.
					BasisCombo1.SelectedItem = EoxGuiHelper.GetBasisOrMarket(partialRoot);
					TermCombo1.SelectedItem = EoxGuiHelper.GetTermName(TypeCombo1.SelectedIndex, termCode);
					// A partial root ending in "P" maps to index 0 (Peak), and anything else to 1
					// (Off Peak). When Hours is disabled, index 0 is chosen.
					if (HoursCombo1.Enabled)
						HoursCombo1.SelectedIndex = (partialRoot.EndsWith("P") ? 0 : 1);
					else
                        HoursCombo1.SelectedIndex = 0;


					// The partialRoot variable is reused for side 2, while termCode is kept
					// because both term codes are needed for the contract default below.
					partialRoot = EOX.GetPartialRoot(value.EoxRoot2);
					string termCode2 = EOX.GetTermCode(value.EoxRoot2);

					// Second one
					TypeCombo2.SelectedIndex = partialRoot.Length == 3 ? 1 : 0;
					RegionCombo2.SelectedItem = EoxGuiHelper.GetRegionOrIso(partialRoot);
					BasisCombo2.SelectedItem = EoxGuiHelper.GetBasisOrMarket(partialRoot);
					TermCombo2.SelectedItem = EoxGuiHelper.GetTermName(TypeCombo2.SelectedIndex, termCode2);
					if (HoursCombo2.Enabled)
						HoursCombo2.SelectedIndex = (partialRoot.EndsWith("P") ? 0 : 1);
					else
						HoursCombo2.SelectedIndex = 0;

					// Num contracts
					EoxAllContractsCheckBox.Checked = value.NumContracts == 0;
					// This runs after the Term assignments, whose EoxTermChanged calls already set
					// Maximum to 84 or 7 and overwrote Value. A stored NumContracts must fit that
					// maximum, or NumericUpDown throws ArgumentOutOfRangeException. Zero means all
					// available, and the box then shows the same default EoxTermChanged would use.
					EoxNumContractsBox.Value = (value.NumContracts != 0) ? value.NumContracts : (termCode == "M" && termCode2 == "M" ? 84 : 7);
				}
				else
				{
					// Without an EOX root, both sides fall back to the first type, term and hours.
					// Setting the type index fires the cascade that refills the other lists.
					TypeCombo1.SelectedIndex = 0;
					TermCombo1.SelectedIndex = 0;
					HoursCombo1.SelectedIndex = 0;
					TypeCombo2.SelectedIndex = 0;
					TermCombo2.SelectedIndex = 0;
					HoursCombo2.SelectedIndex = 0;
					EoxAllContractsCheckBox.Checked = true;
					// These are the same EOX contract defaults that ClearSettings applies.
					EoxNumContractsBox.Value = 84;
				}

				// Static wins when Symbols1 has entries, then EOX when EoxRoot1 is set, otherwise
				// Dynamic. It is set last so UpdateControls sees the final values.
				ForwardCurveSpreadTabControl.SelectedIndex = (value.Symbols1.Length > 0) ? 1 : (!value.EoxRoot1.Equals("")) ? 2 : 0;
			}
		}

		/// <summary>
		/// Defaults: all contracts with 12 in the box, alignment on at 15, multipliers 1.00, and
		/// EOX all contracts with 84.
		/// </summary>
		public void ClearSettings()
		{
			// Resets every tab, not just the visible one, so the dialog can be reused for a fresh
			// Add.
			Text = "Add Forward Curve Spread";
			RootText1.Text = "";
			RootText2.Text = "";
			// Every month is unticked as well, so a later switch to Selected Only starts with none
			// ticked.
			for (int i=0; i<MonthsList.Items.Count; i++)
				MonthsList.SetItemChecked(i, false);
			AllMonthsRadioButton.Checked = true;

			AllContractsCheckBox.Checked = true;
			NumContractsBox.Value = 12;
			AlignmentCheckBox.Checked = true;
			AlignmentBox.Value = 15;
			OverrideDefaultMultipliersCheckBox.Checked = false;
			MultiplierText1.Text = "1.00";
			MultiplierText2.Text = "1.00";

			// Both lists are emptied here, which the GenerationSettings setter relies on because
			// it only appends items.
			Symbols1List.Items.Clear();
			Symbols2List.Items.Clear();
			SymbolOrRangeText.Text = "";

			EoxAllContractsCheckBox.Checked = true;
			// Maximum is raised before Value, because an earlier term change may have left the
			// maximum at 7, and setting 84 first would throw.
			EoxNumContractsBox.Maximum = 84;
			EoxNumContractsBox.Value = 84;

			// Setting the type fires EoxTypeChanged, which refills the Region, Basis and Term
			// lists. The explicit Term and Hours resets below then land on those new lists.
			TypeCombo1.SelectedIndex = 0;
			// Setting the term can fire EoxTermChanged, which may reset Maximum and Value again
			// from the two terms.
			TermCombo1.SelectedIndex = 0;
			HoursCombo1.SelectedIndex = 0;

			TypeCombo2.SelectedIndex = 0;
			TermCombo2.SelectedIndex = 0;
			HoursCombo2.SelectedIndex = 0;

			// The at-date panel has its own reset.
			AtDateSelector.ClearSettings();
		}

		public string[] Expressions
		{
			get
			{
				// A full settings object is built on every read, so the multiplier boxes must
				// parse and the selected tab decides the result.
				return GenerationSettings.Expressions;
			}
		}

		public string Expression
		{
			get
			{
				// Expressions is read once and then reused inside the loop.
				string[] expressions = Expressions;
				StringBuilder sb = new StringBuilder();
				sb.Append("=");
				for (int i=0; i<expressions.Length; i++)
				{
					// The first character of each expression is dropped, and the results are
					// joined by "|" behind one leading "=". For example, "=A" and "=B" give
					// "=A|B". Every expression must have at least one character; no expressions
					// gives "=".
					sb.Append(expressions[i].Substring(1));
					if (i < expressions.Length - 1)
						sb.Append("|");
				}
				return sb.ToString();
			}
		}

		private void RootText_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Lower-case letters are replaced at the caret, overwriting any selected text. Other
			// characters pass through unchanged.
			TextBox t = (TextBox)sender;
			if (char.IsLower(e.KeyChar))
			{
                // Replace the lower case letter by the upper case equivalent
				t.SelectedText = char.ToUpper(e.KeyChar, CultureInfo.InvariantCulture).ToString();

                // And don't let its lower case counterpart be accepted
				e.Handled = true;
			}
		}

		/// <summary>
		/// btnOk has DialogResult OK from the designer, so the form would close on its own. Setting
		/// None keeps it open after a validation failure.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			if (IsValid())
				DialogResult = DialogResult.OK;
			else
				DialogResult = DialogResult.None;	// Disable closing
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// The CancelButton setting already supplies the Cancel result.
			Close();
		}

		/// <summary>
		/// While suspended, Enter and Esc no longer trigger OK and Cancel.
		/// </summary>
		public void SuspendDefaultButtons()
		{
			// Both are cleared together; ResumeDefaultButtons restores the designer's pairing.
			AcceptButton = null;
			CancelButton = null;
		}

		public void ResumeDefaultButtons()
		{
			// This restores the same buttons the designer assigned.
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		private void MultiplierText_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Pasted text is not filtered here; AreMultipliersValid catches any text that does not
			// parse.
			TextBox t = (TextBox)sender;
			// Only digits and '.' are accepted from key presses.
			if (e.KeyChar != '.' && !char.IsDigit(e.KeyChar))
				e.Handled = true;
		}

		/// <summary>
		/// Text starting with '*' is treated as a range "root fromYears-toYears[/months]". Anything
		/// else is a single symbol, and the result goes into the list on the current symbols
		/// sub-tab.
		/// </summary>
		private void AddButton_Click(object sender, System.EventArgs e)
		{
			// Range handling
			string s = SymbolOrRangeText.Text.Trim();
			if (s.StartsWith("*"))
			{
				s = s.Substring(1);
				int space1Index = s.IndexOf(" ");
				int dash1Index = s.LastIndexOf("-");
				// A dash that only appears before the first space is part of the root, not a year
				// separator, so it is dropped and the range is rejected below.
				if (space1Index > dash1Index)
					dash1Index = -1;
				// The last slash, if present, marks where the optional month letters begin.
				int slash1Index = s.LastIndexOf("/");

				// The range must have a space after the root and a dash after that space;
				// otherwise it is rejected.
				if (space1Index == -1 || (dash1Index == -1 && slash1Index != -1) || dash1Index == -1)
				{
					ReportError("Invalid range", SymbolOrRangeText);
					SymbolOrRangeText.Focus();
					return;
				}
				// The root is everything before the first space.
				string root = s.Substring(0, space1Index);
				// Without a slash, endMonths is empty and the range lookup gets no month filter.
				string endMonths = (slash1Index != -1) ? s.Substring(slash1Index + 1) : "";

				// Lengths are counted on s with the leading '*' already removed. Example: "XY
				// 10-12/FGH" (12 chars) gives root "XY", endMonths "FGH", endLength 12-2-1-3-1 =
				// 5, fromYears "10" and toYears "12". Without "/FGH" the endLength is also 5.
				int endLength = s.Length - root.Length - 1 - endMonths.Length - ((endMonths.Length > 0) ? 1 : 0);
				// The from-years are the characters between the first space and the year dash.
				string fromYears = s.Substring(space1Index + 1, dash1Index - space1Index - 1);
				string toYears = s.Substring(dash1Index + 1, endLength - fromYears.Length - 1);

                IList symbols;
				try
				{
					// Any exception from the lookup or the list updates is caught below and
					// reported as an invalid range.
					symbols = FuturesSymbolReplacer.GetSymbolsInRange(root, fromYears, toYears, endMonths);
					if (symbols.Count == 0)
					{
						ReportError("Invalid or empty range", SymbolOrRangeText);
						SymbolOrRangeText.Focus();
						return;
					}

					// Clear selection
					CurrentSymbolsList.ClearSelected();
					// Selection mode is switched for the bulk SetSelected calls and always
					// restored to MultiSimple, the mode the designer sets. Up, Down and All use
					// the same pattern.
					CurrentSymbolsList.SelectionMode = SelectionMode.MultiExtended;
					// Add new items
					foreach (string symbol in symbols)
						CurrentSymbolsList.SetSelected(CurrentSymbolsList.Items.Add(symbol), true);
					CurrentSymbolsList.SelectionMode = SelectionMode.MultiSimple;

					// The '*' was stripped above and is put back so the box shows the range as
					// entered.
					SymbolOrRangeText.Text = "*" + s;
					SymbolOrRangeText.SelectAll();
					SymbolOrRangeText.Focus();
				}
				catch (Exception)
				{
					ReportError("Invalid range", SymbolOrRangeText);
					SymbolOrRangeText.Focus();
					return;
				}
			}
			else
			{
				// Handling a single, possibly manual, symbol
				try
				{
					// The trimmed text is used for both the lookup and the value written back to
					// the box.
					string parsedSymbol = s;
					// Text containing ':' is added as typed, with no lookup or expiry check. Any
					// other text is converted and must have an expiry date. DateTime.MinValue
					// means there is none.
					if (parsedSymbol.IndexOf(":") == -1)
					{
						// An exception thrown here or by the expiry lookup lands in the catch
						// below as "Invalid symbol".
						parsedSymbol = FuturesSymbolReplacer.GetSymbol(s);
						DateTime expiryDate = FuturesSymbolReplacer.GetExpDateFor(parsedSymbol);
						if (expiryDate == DateTime.MinValue)
						{
							ReportError("No expiry date for symbol", SymbolOrRangeText);
							SymbolOrRangeText.Focus();
							return;
						}
					}

					// Clear selection
					CurrentSymbolsList.ClearSelected();
					// Add new item + select it
					CurrentSymbolsList.SelectedIndex = CurrentSymbolsList.Items.Add(parsedSymbol);

					// The text box keeps what was typed, while the list holds the converted
					// symbol.
					SymbolOrRangeText.Text = s;
					SymbolOrRangeText.SelectAll();
					SymbolOrRangeText.Focus();
				}
				catch (Exception)
				{
					ReportError("Invalid symbol", SymbolOrRangeText);
					SymbolOrRangeText.Focus();
					return;
				}
			}
			// Only a successful add reaches this refresh; every error path returns earlier.
			UpdateControls();
		}

		private void SymbolsList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A single selection is copied into the text box for editing with Change; otherwise
			// the box is cleared. Setting Text also fires UpdateControls through TextChanged.
			if (CurrentSymbolsList.SelectedIndices.Count == 1)
			{
				// Items are added as strings, so the cast holds for anything this form put in the
				// list.
				SymbolOrRangeText.Text = (string)CurrentSymbolsList.SelectedItem;
				SymbolOrRangeText.SelectAll();
			}
			else
				SymbolOrRangeText.Text = "";
			// When the text does not change, TextChanged does not fire, so this call still
			// refreshes the buttons for the new selection.
			UpdateControls();
		}

		private void ChangeButton_Click(object sender, System.EventArgs e)
		{
			// Uses the same trimming and conversion as a single-symbol add.
			string s = SymbolOrRangeText.Text.Trim();
			try
			{
				string parsedSymbol = s;
				// Same rule as AddButton_Click: text with ':' is taken verbatim, and other text
				// must convert and have an expiry date.
				if (parsedSymbol.IndexOf(":") == -1)
				{
					parsedSymbol = FuturesSymbolReplacer.GetSymbol(s);
					DateTime expiryDate = FuturesSymbolReplacer.GetExpDateFor(parsedSymbol);
					if (expiryDate == DateTime.MinValue)
					{
						ReportError("No expiry date for symbol", SymbolOrRangeText);
						SymbolOrRangeText.Focus();
						return;
					}
				}
				// Replaces the item in place, keeping its position. ChangeButton is only enabled
				// with exactly one selection.
				CurrentSymbolsList.Items[CurrentSymbolsList.SelectedIndices[0]] = parsedSymbol;

				// Writing the trimmed text back fires TextChanged and so UpdateControls when the
				// text differs.
				SymbolOrRangeText.Text = s;
				SymbolOrRangeText.SelectAll();
				SymbolOrRangeText.Focus();
			}
			catch (Exception)
			{
				ReportError("Invalid symbol", SymbolOrRangeText);
				SymbolOrRangeText.Focus();
			}
		}

		private void ClearButton_Click(object sender, System.EventArgs e)
		{
			// Only the current sub-tab's list is emptied; the other list is untouched.
			CurrentSymbolsList.Items.Clear();
			UpdateControls();
		}

		private void DeleteButton_Click(object sender, System.EventArgs e)
		{
			// Remove from the highest selected index down so earlier removals do not shift the
			// indices still to be removed.
			for (int i=CurrentSymbolsList.SelectedIndices.Count-1; i>=0; i--)
				CurrentSymbolsList.Items.RemoveAt(CurrentSymbolsList.SelectedIndices[i]);
			// Refreshes the button states, which depend on the now smaller list and selection.
			UpdateControls();
		}

		private void UpButton_Click(object sender, System.EventArgs e)
		{
			// The target indices are captured before any swap, because the selection is cleared
			// and rebuilt from them afterwards. The loop runs in ascending order so adjacent
			// selected items move up as a block. For A B C D with C and D selected, the swaps give
			// A C B D, then A C D B, with the new selection {1,2}.
			int[] newSelectedIndices = new int[CurrentSymbolsList.SelectedIndices.Count];
			for (int i=0; i<CurrentSymbolsList.SelectedIndices.Count; i++)
				newSelectedIndices[i] = CurrentSymbolsList.SelectedIndices[i] - 1;
			for (int i=0; i<CurrentSymbolsList.SelectedIndices.Count; i++)
				SwapItems(CurrentSymbolsList.SelectedIndices[i], CurrentSymbolsList.SelectedIndices[i] - 1);
			// SwapItems replaces item values by index, so the selection stays at the old indices.
			// It is cleared and rebuilt from the captured targets.
			CurrentSymbolsList.ClearSelected();
			CurrentSymbolsList.SelectionMode = SelectionMode.MultiExtended;
			for (int i=0; i<newSelectedIndices.Length; i++)
				CurrentSymbolsList.SetSelected(newSelectedIndices[i], true);
			CurrentSymbolsList.SelectionMode = SelectionMode.MultiSimple;
			UpdateControls();
		}

		private void DownButton_Click(object sender, System.EventArgs e)
		{
			// For A B C D with A and B selected, the descending swaps give A C B D, then C A B D,
			// and the new selection is {1,2}.
			int[] newSelectedIndices = new int[CurrentSymbolsList.SelectedIndices.Count];
			for (int i=0; i<CurrentSymbolsList.SelectedIndices.Count; i++)
				newSelectedIndices[i] = CurrentSymbolsList.SelectedIndices[i] + 1;
			// Descending order is the mirror of UpButton_Click. DownButton is only enabled when
			// the last selected index is below Count-1, so i+1 stays in range.
			for (int i=CurrentSymbolsList.SelectedIndices.Count - 1; i>=0; i--)
				SwapItems(CurrentSymbolsList.SelectedIndices[i], CurrentSymbolsList.SelectedIndices[i] + 1);
			CurrentSymbolsList.ClearSelected();
			CurrentSymbolsList.SelectionMode = SelectionMode.MultiExtended;
			for (int i=0; i<newSelectedIndices.Length; i++)
				CurrentSymbolsList.SetSelected(newSelectedIndices[i], true);
			CurrentSymbolsList.SelectionMode = SelectionMode.MultiSimple;
			UpdateControls();
		}

		/// <summary>
		/// Both indices must be in range for the current list. The swap writes through the Items
		/// indexer, so the items keep their list positions while their values are exchanged.
		/// </summary>
		private void SwapItems(int ind1, int ind2)
		{
			string item1 = (string)CurrentSymbolsList.Items[ind1];
			string item2 = (string)CurrentSymbolsList.Items[ind2];
			CurrentSymbolsList.Items[ind1] = item2;
			CurrentSymbolsList.Items[ind2] = item1;
		}

		private void NoneButton_Click(object sender, System.EventArgs e)
		{
			// Only the current sub-tab's list loses its selection.
			CurrentSymbolsList.ClearSelected();
		}

		private void AllButton_Click(object sender, System.EventArgs e)
		{
			// MultiSimple is switched out for the loop and restored afterwards, as in
			// AddButton_Click.
			CurrentSymbolsList.SelectionMode = SelectionMode.MultiExtended;
			for (int i=0; i<CurrentSymbolsList.Items.Count; i++)
				CurrentSymbolsList.SetSelected(i, true);
			CurrentSymbolsList.SelectionMode = SelectionMode.MultiSimple;
		}

		private void SymbolOrRangeText_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Shares the upper-casing of the root boxes.
			RootText_KeyPress(sender, e);
			// KeyPress comes before the character reaches the box, so this refresh still sees the
			// old text. TextChanged fires UpdateControls again once the text has changed.
			UpdateControls();
		}

		/// <summary>
		/// Index 0 uses the Region/Basis labels and index 1 uses Iso/Market. Setting SelectedIndex
		/// to 0 on the refilled lists fires the Region and Term handlers in turn, and fails if the
		/// helper returned no entries.
		/// </summary>
		private void EoxTypeChanged(object sender, System.EventArgs e)
		{
			if (sender == TypeCombo1)
			{
				// The type index chooses which region and term lists EoxGuiHelper returns for this
				// side.
				int index = TypeCombo1.SelectedIndex;

				// The list is cleared before it is refilled so entries from the previous type do
				// not remain.
				RegionCombo1.Items.Clear();
				foreach (string regionOrIso in EoxGuiHelper.GetRegionsOrIsos(index))
					RegionCombo1.Items.Add(regionOrIso);
				// This fires EoxRegionOrIsoChanged, which refills the Basis list, and that in turn
				// sets the Hours enabled state.
				RegionCombo1.SelectedIndex = 0;

				if (index == 0)
				{
					RegionLabel1.Text = "Region:";
					BasisLabel1.Text = "Basis:";
				}
				else
				{
					RegionLabel1.Text = "Iso:";
					BasisLabel1.Text = "Market:";
				}

				TermCombo1.Items.Clear();
				foreach (string term in EoxGuiHelper.GetTerms(index))
					TermCombo1.Items.Add(term);

				// This fires EoxTermChanged, which resets the contract maximum and value.
				TermCombo1.SelectedIndex = 0;
			}

			if (sender == TypeCombo2)
			{
				// Side 2 follows the same steps with its own controls.
				int index = TypeCombo2.SelectedIndex;

				RegionCombo2.Items.Clear();
				foreach (string regionOrIso in EoxGuiHelper.GetRegionsOrIsos(index))
					RegionCombo2.Items.Add(regionOrIso);
				RegionCombo2.SelectedIndex = 0;

				if (index == 0)
				{
					RegionLabel2.Text = "Region:";
					BasisLabel2.Text = "Basis:";
				}
				else
				{
					RegionLabel2.Text = "Iso:";
					BasisLabel2.Text = "Market:";
				}

				TermCombo2.Items.Clear();
				foreach (string term in EoxGuiHelper.GetTerms(index))
					TermCombo2.Items.Add(term);

				TermCombo2.SelectedIndex = 0;
			}
		}

		private void EoxRegionOrIsoChanged(object sender, System.EventArgs e)
		{
			if (sender == RegionCombo1)
			{
				// The basis choices depend on both the side's type and the region just selected.
				int index = TypeCombo1.SelectedIndex;
				string regionOrIso = RegionCombo1.SelectedItem as string;
				BasisCombo1.Items.Clear();

				foreach (string basisOrMarket in EoxGuiHelper.GetBasisesOrMarkets(index, regionOrIso))
					BasisCombo1.Items.Add(basisOrMarket);

				// This fires EoxBasisOrMarketChanged for this side, and an empty list makes this
				// assignment throw.
				BasisCombo1.SelectedIndex = 0;
			}

			if (sender == RegionCombo2)
			{
				int index = TypeCombo2.SelectedIndex;
				string regionOrIso = RegionCombo2.SelectedItem as string;
				BasisCombo2.Items.Clear();

				foreach (string basisOrMarket in EoxGuiHelper.GetBasisesOrMarkets(index, regionOrIso))
					BasisCombo2.Items.Add(basisOrMarket);

				BasisCombo2.SelectedIndex = 0;
			}
		}

		private void EoxBasisOrMarketChanged(object sender, System.EventArgs e)
		{
			if (sender == BasisCombo1)
			{
				int index = TypeCombo1.SelectedIndex;
				string regionOrIso = RegionCombo1.SelectedItem as string;
				string basisOrMarket = BasisCombo1.SelectedItem as string;
				
				// A disabled Hours combo still keeps its index, and the getter passes that index
				// to GetPartialRoot.
				HoursCombo1.Enabled = EoxGuiHelper.IsHoursEnabled(index, regionOrIso, basisOrMarket);
			}

			if (sender == BasisCombo2)
			{
				int index = TypeCombo2.SelectedIndex;
				string regionOrIso = RegionCombo2.SelectedItem as string;
				string basisOrMarket = BasisCombo2.SelectedItem as string;
				
				// Side 2 uses the same rule with its own selections.
				HoursCombo2.Enabled = EoxGuiHelper.IsHoursEnabled(index, regionOrIso, basisOrMarket);
			}
		}

		/// <summary>
		/// Both sides monthly allows up to 84 contracts, otherwise up to 7. The value is reset to
		/// that maximum on every term change.
		/// </summary>
		private void EoxTermChanged(object sender, System.EventArgs e)
		{
			int type1index = TypeCombo1.SelectedIndex;
			int type2index = TypeCombo2.SelectedIndex;
			// A type combo with no selection yet (-1) skips the update. This happens during the
			// cascade, when one side's term fires before the other side's type is chosen.
			if ((type1index >= 0) && (type2index >= 0))
			{
				// Only the term code "M" counts as monthly here.
				bool isMonth1 = EoxGuiHelper.GetTermCode(type1index, TermCombo1.SelectedIndex) == "M";
				bool isMonth2 = EoxGuiHelper.GetTermCode(type2index, TermCombo2.SelectedIndex) == "M";
				if (isMonth1 && isMonth2)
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
}
