using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using UtilityLibrary;
using UtilityLibrary.Old;


namespace DalleZo.Avalanche.OptionSource
{
	public partial class OSPropertyDialog : Form
	{
		
        /// <summary>
        /// Layout stays suspended until every control is added and configured, avoiding repeated
        /// relayouts.
        /// </summary>
        private void InitializeComponent()
        {
            btnCancel = new System.Windows.Forms.Button();
            groupBoxTheme = new System.Windows.Forms.GroupBox();
            btnSetAsDefault = new System.Windows.Forms.Button();
            btnThemeDelete = new System.Windows.Forms.Button();
            btnThemeSaveAs = new System.Windows.Forms.Button();
            btnThemeSave = new System.Windows.Forms.Button();
            comboBoxTheme = new System.Windows.Forms.ComboBox();
            spnThetaMultiplier = new System.Windows.Forms.DomainUpDown();
            spnGammaMultiplier = new System.Windows.Forms.DomainUpDown();
            txtDividendRate = new System.Windows.Forms.TextBox();
            chkDividendRate = new System.Windows.Forms.CheckBox();
            chkInterestRate = new System.Windows.Forms.CheckBox();
            txtInterestRate = new System.Windows.Forms.TextBox();
            label87 = new System.Windows.Forms.Label();
            label88 = new System.Windows.Forms.Label();
            label86 = new System.Windows.Forms.Label();
            label85 = new System.Windows.Forms.Label();
            chkGreekDisplayFormat = new System.Windows.Forms.CheckBox();
            cbGreekDisplayFormat = new System.Windows.Forms.ComboBox();
            label84 = new System.Windows.Forms.Label();
            chkValueDisplayFormat = new System.Windows.Forms.CheckBox();
            cbValueDisplayFormat = new System.Windows.Forms.ComboBox();
            label83 = new System.Windows.Forms.Label();
            cbTotalPriceFormat = new System.Windows.Forms.ComboBox();
            label82 = new System.Windows.Forms.Label();
            cbMyColumnFormat = new System.Windows.Forms.ComboBox();
            label81 = new System.Windows.Forms.Label();
            label79 = new System.Windows.Forms.Label();
            label80 = new System.Windows.Forms.Label();
            tabSimulationProperties = new System.Windows.Forms.TabPage();
            label89 = new System.Windows.Forms.Label();
            chkHistVolCentered = new System.Windows.Forms.CheckBox();
            spnHistVolPeriod = new System.Windows.Forms.DomainUpDown();
            label72 = new System.Windows.Forms.Label();
            cbTheoreticalPriceMode = new System.Windows.Forms.ComboBox();
            label71 = new System.Windows.Forms.Label();
            tabPositionPage = new System.Windows.Forms.TabPage();
            label70 = new System.Windows.Forms.Label();
            colorPickerEditableCell = new UtilityLibrary.Old.EnhancedColorPicker();
            checkBoxUseEditableCellColor = new System.Windows.Forms.CheckBox();
            label30 = new System.Windows.Forms.Label();
            label31 = new System.Windows.Forms.Label();
            numericUpDownGridLinesWidth = new System.Windows.Forms.NumericUpDown();
            label17 = new System.Windows.Forms.Label();
            colorPickerGridLinesColor = new UtilityLibrary.Old.EnhancedColorPicker();
            label16 = new System.Windows.Forms.Label();
            checkBoxVGridLines = new System.Windows.Forms.CheckBox();
            checkBoxHGridLines = new System.Windows.Forms.CheckBox();
            colorPickerDirectionLow = new UtilityLibrary.Old.EnhancedColorPicker();
            label21 = new System.Windows.Forms.Label();
            colorPickerDirectionHigh = new UtilityLibrary.Old.EnhancedColorPicker();
            label22 = new System.Windows.Forms.Label();
            label19 = new System.Windows.Forms.Label();
            label20 = new System.Windows.Forms.Label();
            comboBoxDirectionNewHLColumnName = new System.Windows.Forms.ComboBox();
            label18 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            comboBoxDirectionPaintColumnName = new System.Windows.Forms.ComboBox();
            colorPickerDirectionDown = new UtilityLibrary.Old.EnhancedColorPicker();
            label15 = new System.Windows.Forms.Label();
            colorPickerDirectionUp = new UtilityLibrary.Old.EnhancedColorPicker();
            label14 = new System.Windows.Forms.Label();
            colorPickerDirectionZero = new UtilityLibrary.Old.EnhancedColorPicker();
            label13 = new System.Windows.Forms.Label();
            label12 = new System.Windows.Forms.Label();
            label11 = new System.Windows.Forms.Label();
            comboBoxDirectionFlashColumnName = new System.Windows.Forms.ComboBox();
            label28 = new System.Windows.Forms.Label();
            label29 = new System.Windows.Forms.Label();
            colorPickerTitleTextColor = new UtilityLibrary.Old.EnhancedColorPicker();
            label9 = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            label26 = new System.Windows.Forms.Label();
            label27 = new System.Windows.Forms.Label();
            label24 = new System.Windows.Forms.Label();
            label25 = new System.Windows.Forms.Label();
            colorPickerCellTextColor = new UtilityLibrary.Old.EnhancedColorPicker();
            label8 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            colorPickerBgSelection = new UtilityLibrary.Old.EnhancedColorPicker();
            colorPickerBgTitle = new UtilityLibrary.Old.EnhancedColorPicker();
            label5 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            colorPickerBg2 = new UtilityLibrary.Old.EnhancedColorPicker();
            colorPickerBg1 = new UtilityLibrary.Old.EnhancedColorPicker();
            label2 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            numericUpDownAlternateEvery = new System.Windows.Forms.NumericUpDown();
            radioButtonUseForEmptyRows = new System.Windows.Forms.RadioButton();
            radioButtonAlternateEvery = new System.Windows.Forms.RadioButton();
            lblChartColors = new System.Windows.Forms.Label();
            label23 = new System.Windows.Forms.Label();
            fontPickerTitleFont = new DalleZo.Avalanche.FontPickerControl();
            fontPickerCellFont = new DalleZo.Avalanche.FontPickerControl();
            tabSimulationGrid = new System.Windows.Forms.TabPage();
            chkGridAlternateEvery = new System.Windows.Forms.CheckBox();
            label41 = new System.Windows.Forms.Label();
            label42 = new System.Windows.Forms.Label();
            spnGridGridlinesWidth = new System.Windows.Forms.NumericUpDown();
            label43 = new System.Windows.Forms.Label();
            cpGridGridlines = new UtilityLibrary.Old.EnhancedColorPicker();
            label44 = new System.Windows.Forms.Label();
            chkGridShowVGridlines = new System.Windows.Forms.CheckBox();
            chkGridShowHGridlines = new System.Windows.Forms.CheckBox();
            label37 = new System.Windows.Forms.Label();
            label38 = new System.Windows.Forms.Label();
            cpGridForeground = new UtilityLibrary.Old.EnhancedColorPicker();
            label39 = new System.Windows.Forms.Label();
            label40 = new System.Windows.Forms.Label();
            cpGridBackground2 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpGridBackground1 = new UtilityLibrary.Old.EnhancedColorPicker();
            label32 = new System.Windows.Forms.Label();
            label33 = new System.Windows.Forms.Label();
            label34 = new System.Windows.Forms.Label();
            spnGridAlternateRows = new System.Windows.Forms.NumericUpDown();
            label35 = new System.Windows.Forms.Label();
            label36 = new System.Windows.Forms.Label();
            label62 = new System.Windows.Forms.Label();
            fpGridFont = new DalleZo.Avalanche.FontPickerControl();
            tabSimulationChart = new System.Windows.Forms.TabPage();
            chkZeroLine = new System.Windows.Forms.CheckBox();
            cbTitleLayout = new System.Windows.Forms.ComboBox();
            label78 = new System.Windows.Forms.Label();
            cpTitleBackground = new UtilityLibrary.Old.EnhancedColorPicker();
            label76 = new System.Windows.Forms.Label();
            cpTitleForeground = new UtilityLibrary.Old.EnhancedColorPicker();
            label77 = new System.Windows.Forms.Label();
            label73 = new System.Windows.Forms.Label();
            label74 = new System.Windows.Forms.Label();
            label75 = new System.Windows.Forms.Label();
            cpMarker = new UtilityLibrary.Old.EnhancedColorPicker();
            label69 = new System.Windows.Forms.Label();
            cpAutoColor8 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpAutoColor7 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpAutoColor6 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpAutoColor5 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpAutoColor4 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpAutoColor3 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpAutoColor2 = new UtilityLibrary.Old.EnhancedColorPicker();
            cpAutoColor1 = new UtilityLibrary.Old.EnhancedColorPicker();
            label67 = new System.Windows.Forms.Label();
            label68 = new System.Windows.Forms.Label();
            cpCrosshairsColor = new UtilityLibrary.Old.EnhancedColorPicker();
            label66 = new System.Windows.Forms.Label();
            label65 = new System.Windows.Forms.Label();
            label63 = new System.Windows.Forms.Label();
            label64 = new System.Windows.Forms.Label();
            label61 = new System.Windows.Forms.Label();
            label59 = new System.Windows.Forms.Label();
            label60 = new System.Windows.Forms.Label();
            label56 = new System.Windows.Forms.Label();
            cbGridLines = new System.Windows.Forms.ComboBox();
            cpGrid = new UtilityLibrary.Old.EnhancedColorPicker();
            label57 = new System.Windows.Forms.Label();
            label58 = new System.Windows.Forms.Label();
            cbGridStyle = new UtilityLibrary.DashStyleCombo();
            label53 = new System.Windows.Forms.Label();
            label54 = new System.Windows.Forms.Label();
            label47 = new System.Windows.Forms.Label();
            cpBackground = new UtilityLibrary.Old.EnhancedColorPicker();
            label48 = new System.Windows.Forms.Label();
            cpForeground = new UtilityLibrary.Old.EnhancedColorPicker();
            label49 = new System.Windows.Forms.Label();
            cpAlternateBackground = new UtilityLibrary.Old.EnhancedColorPicker();
            label50 = new System.Windows.Forms.Label();
            cpSelectedPanel = new UtilityLibrary.Old.EnhancedColorPicker();
            lblSelectedPanel = new System.Windows.Forms.Label();
            label51 = new System.Windows.Forms.Label();
            cpComponentDivider = new UtilityLibrary.Old.EnhancedColorPicker();
            label52 = new System.Windows.Forms.Label();
            cpSelectedObject = new UtilityLibrary.Old.EnhancedColorPicker();
            chkDrawSelectionRectangles = new System.Windows.Forms.CheckBox();
            label45 = new System.Windows.Forms.Label();
            label46 = new System.Windows.Forms.Label();
            label55 = new System.Windows.Forms.Label();
            fpChartTitleFont = new DalleZo.Avalanche.FontPickerControl();
            fontPickerDataViewFont = new DalleZo.Avalanche.FontPickerControl();
            fontPickerFont = new DalleZo.Avalanche.FontPickerControl();
            tabControl = new System.Windows.Forms.TabControl();
            btnApplyTo = new DalleZo.Avalanche.PopupButton();
            btnOK = new DalleZo.Avalanche.PopupButton();
            chkHistVolIncludeIncomplete = new System.Windows.Forms.CheckBox();
            groupBoxTheme.SuspendLayout();
            tabSimulationProperties.SuspendLayout();
            tabPositionPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownGridLinesWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownAlternateEvery)).BeginInit();
            tabSimulationGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(spnGridGridlinesWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(spnGridAlternateRows)).BeginInit();
            tabSimulationChart.SuspendLayout();
            tabControl.SuspendLayout();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(280, 572);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(96, 24);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // groupBoxTheme
            // 
            groupBoxTheme.Controls.Add(btnSetAsDefault);
            groupBoxTheme.Controls.Add(btnThemeDelete);
            groupBoxTheme.Controls.Add(btnThemeSaveAs);
            groupBoxTheme.Controls.Add(btnThemeSave);
            groupBoxTheme.Controls.Add(comboBoxTheme);
            groupBoxTheme.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            groupBoxTheme.Location = new System.Drawing.Point(8, 8);
            groupBoxTheme.Name = "groupBoxTheme";
            groupBoxTheme.Size = new System.Drawing.Size(472, 80);
            groupBoxTheme.TabIndex = 0;
            groupBoxTheme.TabStop = false;
            groupBoxTheme.Text = "Theme";
            // 
            // btnSetAsDefault
            // 
            btnSetAsDefault.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnSetAsDefault.Location = new System.Drawing.Point(368, 16);
            btnSetAsDefault.Name = "btnSetAsDefault";
            btnSetAsDefault.Size = new System.Drawing.Size(96, 24);
            btnSetAsDefault.TabIndex = 1;
            btnSetAsDefault.Text = "Set As Default";
            btnSetAsDefault.Click += new System.EventHandler(btnSetAsDefault_Click);
            // 
            // btnThemeDelete
            // 
            btnThemeDelete.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnThemeDelete.Location = new System.Drawing.Point(368, 48);
            btnThemeDelete.Name = "btnThemeDelete";
            btnThemeDelete.Size = new System.Drawing.Size(96, 24);
            btnThemeDelete.TabIndex = 4;
            btnThemeDelete.Text = "Delete";
            btnThemeDelete.Click += new System.EventHandler(btnThemeDelete_Click);
            // 
            // btnThemeSaveAs
            // 
            btnThemeSaveAs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnThemeSaveAs.Location = new System.Drawing.Point(264, 48);
            btnThemeSaveAs.Name = "btnThemeSaveAs";
            btnThemeSaveAs.Size = new System.Drawing.Size(96, 24);
            btnThemeSaveAs.TabIndex = 3;
            btnThemeSaveAs.Text = "Save As...";
            btnThemeSaveAs.Click += new System.EventHandler(btnThemeSaveAs_Click);
            // 
            // btnThemeSave
            // 
            btnThemeSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnThemeSave.Location = new System.Drawing.Point(160, 48);
            btnThemeSave.Name = "btnThemeSave";
            btnThemeSave.Size = new System.Drawing.Size(96, 24);
            btnThemeSave.TabIndex = 2;
            btnThemeSave.Text = "Save";
            btnThemeSave.Visible = false;
            btnThemeSave.Click += new System.EventHandler(btnThemeSave_Click);
            // 
            // comboBoxTheme
            // 
            comboBoxTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxTheme.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            comboBoxTheme.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            comboBoxTheme.Location = new System.Drawing.Point(8, 16);
            comboBoxTheme.Name = "comboBoxTheme";
            comboBoxTheme.Size = new System.Drawing.Size(352, 21);
            comboBoxTheme.Sorted = true;
            comboBoxTheme.TabIndex = 0;
            comboBoxTheme.SelectionChangeCommitted += new System.EventHandler(comboBoxTheme_SelectionChangeCommitted);
            // 
            // spnThetaMultiplier
            // 
            spnThetaMultiplier.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            spnThetaMultiplier.Items.Add("365");
            spnThetaMultiplier.Items.Add("90");
            spnThetaMultiplier.Items.Add("30");
            spnThetaMultiplier.Items.Add("7");
            spnThetaMultiplier.Items.Add("1");
            spnThetaMultiplier.Location = new System.Drawing.Point(165, 216);
            spnThetaMultiplier.Name = "spnThetaMultiplier";
            spnThetaMultiplier.Size = new System.Drawing.Size(80, 21);
            spnThetaMultiplier.TabIndex = 12;
            spnThetaMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            spnThetaMultiplier.SelectedItemChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            spnThetaMultiplier.TextChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            // 
            // spnGammaMultiplier
            // 
            spnGammaMultiplier.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            spnGammaMultiplier.Items.Add("1000");
            spnGammaMultiplier.Items.Add("100");
            spnGammaMultiplier.Items.Add("10");
            spnGammaMultiplier.Items.Add("1");
            spnGammaMultiplier.Items.Add("0.1");
            spnGammaMultiplier.Items.Add("0.01");
            spnGammaMultiplier.Items.Add("0.001");
            spnGammaMultiplier.Items.Add("0.0001");
            spnGammaMultiplier.Location = new System.Drawing.Point(165, 192);
            spnGammaMultiplier.Name = "spnGammaMultiplier";
            spnGammaMultiplier.Size = new System.Drawing.Size(80, 21);
            spnGammaMultiplier.TabIndex = 11;
            spnGammaMultiplier.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            spnGammaMultiplier.SelectedItemChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            spnGammaMultiplier.TextChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            // 
            // txtDividendRate
            // 
            txtDividendRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            txtDividendRate.Location = new System.Drawing.Point(165, 160);
            txtDividendRate.Name = "txtDividendRate";
            txtDividendRate.Size = new System.Drawing.Size(80, 21);
            txtDividendRate.TabIndex = 9;
            txtDividendRate.Text = "1";
            txtDividendRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            txtDividendRate.TextChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // chkDividendRate
            // 
            chkDividendRate.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkDividendRate.Checked = true;
            chkDividendRate.CheckState = System.Windows.Forms.CheckState.Checked;
            chkDividendRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkDividendRate.Location = new System.Drawing.Point(253, 160);
            chkDividendRate.Name = "chkDividendRate";
            chkDividendRate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkDividendRate.Size = new System.Drawing.Size(88, 24);
            chkDividendRate.TabIndex = 10;
            chkDividendRate.Text = "Use Default";
            chkDividendRate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkDividendRate.CheckedChanged += new System.EventHandler(chkValueDisplayFormat_CheckedChanged);
            // 
            // chkInterestRate
            // 
            chkInterestRate.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkInterestRate.Checked = true;
            chkInterestRate.CheckState = System.Windows.Forms.CheckState.Checked;
            chkInterestRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkInterestRate.Location = new System.Drawing.Point(253, 136);
            chkInterestRate.Name = "chkInterestRate";
            chkInterestRate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkInterestRate.Size = new System.Drawing.Size(88, 24);
            chkInterestRate.TabIndex = 8;
            chkInterestRate.Text = "Use Default";
            chkInterestRate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkInterestRate.CheckedChanged += new System.EventHandler(chkValueDisplayFormat_CheckedChanged);
            // 
            // txtInterestRate
            // 
            txtInterestRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            txtInterestRate.Location = new System.Drawing.Point(165, 136);
            txtInterestRate.Name = "txtInterestRate";
            txtInterestRate.Size = new System.Drawing.Size(80, 21);
            txtInterestRate.TabIndex = 7;
            txtInterestRate.Text = "1";
            txtInterestRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            txtInterestRate.TextChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label87
            // 
            label87.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label87.Location = new System.Drawing.Point(40, 216);
            label87.Name = "label87";
            label87.Size = new System.Drawing.Size(120, 23);
            label87.TabIndex = 182;
            label87.Text = "Theta Multiplier:";
            label87.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label88
            // 
            label88.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label88.Location = new System.Drawing.Point(39, 192);
            label88.Name = "label88";
            label88.Size = new System.Drawing.Size(120, 23);
            label88.TabIndex = 181;
            label88.Text = "Gamma Multiplier:";
            label88.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label86
            // 
            label86.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label86.Location = new System.Drawing.Point(39, 160);
            label86.Name = "label86";
            label86.Size = new System.Drawing.Size(120, 23);
            label86.TabIndex = 180;
            label86.Text = "Dividend Rate:";
            label86.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label85
            // 
            label85.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label85.Location = new System.Drawing.Point(40, 136);
            label85.Name = "label85";
            label85.Size = new System.Drawing.Size(120, 23);
            label85.TabIndex = 179;
            label85.Text = "Interest Rate:";
            label85.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkGreekDisplayFormat
            // 
            chkGreekDisplayFormat.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkGreekDisplayFormat.Checked = true;
            chkGreekDisplayFormat.CheckState = System.Windows.Forms.CheckState.Checked;
            chkGreekDisplayFormat.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkGreekDisplayFormat.Location = new System.Drawing.Point(341, 104);
            chkGreekDisplayFormat.Name = "chkGreekDisplayFormat";
            chkGreekDisplayFormat.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkGreekDisplayFormat.Size = new System.Drawing.Size(88, 24);
            chkGreekDisplayFormat.TabIndex = 6;
            chkGreekDisplayFormat.Text = "Use Default";
            chkGreekDisplayFormat.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkGreekDisplayFormat.CheckedChanged += new System.EventHandler(chkValueDisplayFormat_CheckedChanged);
            // 
            // cbGreekDisplayFormat
            // 
            cbGreekDisplayFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbGreekDisplayFormat.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbGreekDisplayFormat.ItemHeight = 13;
            cbGreekDisplayFormat.Items.AddRange(new object[] { "Raw", "Ticks", "Rounded Ticks" });
            cbGreekDisplayFormat.Location = new System.Drawing.Point(165, 104);
            cbGreekDisplayFormat.Name = "cbGreekDisplayFormat";
            cbGreekDisplayFormat.Size = new System.Drawing.Size(168, 21);
            cbGreekDisplayFormat.TabIndex = 5;
            cbGreekDisplayFormat.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label84
            // 
            label84.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label84.Location = new System.Drawing.Point(40, 104);
            label84.Name = "label84";
            label84.Size = new System.Drawing.Size(120, 23);
            label84.TabIndex = 177;
            label84.Text = "Greek Display Format:";
            label84.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkValueDisplayFormat
            // 
            chkValueDisplayFormat.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkValueDisplayFormat.Checked = true;
            chkValueDisplayFormat.CheckState = System.Windows.Forms.CheckState.Checked;
            chkValueDisplayFormat.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkValueDisplayFormat.Location = new System.Drawing.Point(341, 80);
            chkValueDisplayFormat.Name = "chkValueDisplayFormat";
            chkValueDisplayFormat.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkValueDisplayFormat.Size = new System.Drawing.Size(88, 24);
            chkValueDisplayFormat.TabIndex = 4;
            chkValueDisplayFormat.Text = "Use Default";
            chkValueDisplayFormat.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkValueDisplayFormat.CheckedChanged += new System.EventHandler(chkValueDisplayFormat_CheckedChanged);
            // 
            // cbValueDisplayFormat
            // 
            cbValueDisplayFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbValueDisplayFormat.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbValueDisplayFormat.ItemHeight = 13;
            cbValueDisplayFormat.Items.AddRange(new object[] { "Classic", "Formatted", "Decimal" });
            cbValueDisplayFormat.Location = new System.Drawing.Point(165, 80);
            cbValueDisplayFormat.Name = "cbValueDisplayFormat";
            cbValueDisplayFormat.Size = new System.Drawing.Size(168, 21);
            cbValueDisplayFormat.TabIndex = 3;
            cbValueDisplayFormat.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label83
            // 
            label83.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label83.Location = new System.Drawing.Point(40, 80);
            label83.Name = "label83";
            label83.Size = new System.Drawing.Size(120, 23);
            label83.TabIndex = 174;
            label83.Text = "Value Display Format:";
            label83.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbTotalPriceFormat
            // 
            cbTotalPriceFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbTotalPriceFormat.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbTotalPriceFormat.ItemHeight = 13;
            cbTotalPriceFormat.Items.AddRange(new object[] { "Show as Title/Footer", "Show as Labels", "Hide" });
            cbTotalPriceFormat.Location = new System.Drawing.Point(165, 56);
            cbTotalPriceFormat.Name = "cbTotalPriceFormat";
            cbTotalPriceFormat.Size = new System.Drawing.Size(168, 21);
            cbTotalPriceFormat.TabIndex = 2;
            cbTotalPriceFormat.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label82
            // 
            label82.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label82.Location = new System.Drawing.Point(56, 56);
            label82.Name = "label82";
            label82.Size = new System.Drawing.Size(104, 23);
            label82.TabIndex = 172;
            label82.Text = "Total Price Format:";
            label82.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbMyColumnFormat
            // 
            cbMyColumnFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbMyColumnFormat.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbMyColumnFormat.ItemHeight = 13;
            cbMyColumnFormat.Items.AddRange(new object[] { "Show as Title/Footer", "Show as Labels", "Hide" });
            cbMyColumnFormat.Location = new System.Drawing.Point(165, 32);
            cbMyColumnFormat.Name = "cbMyColumnFormat";
            cbMyColumnFormat.Size = new System.Drawing.Size(168, 21);
            cbMyColumnFormat.TabIndex = 1;
            cbMyColumnFormat.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label81
            // 
            label81.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label81.Location = new System.Drawing.Point(31, 32);
            label81.Name = "label81";
            label81.Size = new System.Drawing.Size(128, 23);
            label81.TabIndex = 170;
            label81.Text = "Symbol Column Format:";
            label81.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label79
            // 
            label79.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label79.Location = new System.Drawing.Point(8, 7);
            label79.Name = "label79";
            label79.Size = new System.Drawing.Size(120, 16);
            label79.TabIndex = 167;
            label79.Text = "Calculation settings";
            // 
            // label80
            // 
            label80.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label80.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label80.Location = new System.Drawing.Point(64, 14);
            label80.Name = "label80";
            label80.Size = new System.Drawing.Size(384, 3);
            label80.TabIndex = 168;
            // 
            // tabSimulationProperties
            // 
            tabSimulationProperties.Controls.Add(chkHistVolIncludeIncomplete);
            tabSimulationProperties.Controls.Add(label89);
            tabSimulationProperties.Controls.Add(chkHistVolCentered);
            tabSimulationProperties.Controls.Add(spnHistVolPeriod);
            tabSimulationProperties.Controls.Add(label72);
            tabSimulationProperties.Controls.Add(cbTheoreticalPriceMode);
            tabSimulationProperties.Controls.Add(label71);
            tabSimulationProperties.Controls.Add(spnThetaMultiplier);
            tabSimulationProperties.Controls.Add(spnGammaMultiplier);
            tabSimulationProperties.Controls.Add(txtDividendRate);
            tabSimulationProperties.Controls.Add(chkDividendRate);
            tabSimulationProperties.Controls.Add(chkInterestRate);
            tabSimulationProperties.Controls.Add(txtInterestRate);
            tabSimulationProperties.Controls.Add(label87);
            tabSimulationProperties.Controls.Add(label88);
            tabSimulationProperties.Controls.Add(label86);
            tabSimulationProperties.Controls.Add(label85);
            tabSimulationProperties.Controls.Add(chkGreekDisplayFormat);
            tabSimulationProperties.Controls.Add(cbGreekDisplayFormat);
            tabSimulationProperties.Controls.Add(label84);
            tabSimulationProperties.Controls.Add(chkValueDisplayFormat);
            tabSimulationProperties.Controls.Add(cbValueDisplayFormat);
            tabSimulationProperties.Controls.Add(label83);
            tabSimulationProperties.Controls.Add(cbTotalPriceFormat);
            tabSimulationProperties.Controls.Add(label82);
            tabSimulationProperties.Controls.Add(cbMyColumnFormat);
            tabSimulationProperties.Controls.Add(label81);
            tabSimulationProperties.Controls.Add(label79);
            tabSimulationProperties.Controls.Add(label80);
            tabSimulationProperties.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tabSimulationProperties.Location = new System.Drawing.Point(4, 22);
            tabSimulationProperties.Name = "tabSimulationProperties";
            tabSimulationProperties.Size = new System.Drawing.Size(464, 442);
            tabSimulationProperties.TabIndex = 3;
            tabSimulationProperties.Text = "Calculation";
            // 
            // label89
            // 
            label89.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label89.Location = new System.Drawing.Point(165, 297);
            label89.Name = "label89";
            label89.Size = new System.Drawing.Size(33, 23);
            label89.TabIndex = 188;
            label89.Text = "Days";
            label89.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkHistVolCentered
            // 
            chkHistVolCentered.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkHistVolCentered.Checked = true;
            chkHistVolCentered.CheckState = System.Windows.Forms.CheckState.Checked;
            chkHistVolCentered.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkHistVolCentered.Location = new System.Drawing.Point(253, 298);
            chkHistVolCentered.Name = "chkHistVolCentered";
            chkHistVolCentered.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkHistVolCentered.Size = new System.Drawing.Size(72, 24);
            chkHistVolCentered.TabIndex = 187;
            chkHistVolCentered.Text = "Centered";
            chkHistVolCentered.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkHistVolCentered.CheckedChanged += new System.EventHandler(chkHistVolCentered_CheckedChanged);
            // 
            // spnHistVolPeriod
            // 
            spnHistVolPeriod.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            spnHistVolPeriod.Items.Add("252");
            spnHistVolPeriod.Items.Add("126");
            spnHistVolPeriod.Items.Add("63");
            spnHistVolPeriod.Items.Add("30");
            spnHistVolPeriod.Items.Add("20");
            spnHistVolPeriod.Items.Add("10");
            spnHistVolPeriod.Items.Add("5");
            spnHistVolPeriod.Location = new System.Drawing.Point(197, 298);
            spnHistVolPeriod.Name = "spnHistVolPeriod";
            spnHistVolPeriod.Size = new System.Drawing.Size(48, 21);
            spnHistVolPeriod.TabIndex = 186;
            spnHistVolPeriod.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            spnHistVolPeriod.SelectedItemChanged += new System.EventHandler(spnHistVolPeriod_SelectedItemChanged);
            // 
            // label72
            // 
            label72.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label72.Location = new System.Drawing.Point(-1, 297);
            label72.Name = "label72";
            label72.Size = new System.Drawing.Size(161, 23);
            label72.TabIndex = 185;
            label72.Text = "Historic Volatility:";
            label72.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbTheoreticalPriceMode
            // 
            cbTheoreticalPriceMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbTheoreticalPriceMode.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbTheoreticalPriceMode.ItemHeight = 13;
            cbTheoreticalPriceMode.Items.AddRange(new object[] { "Raw", "Ticks", "Rounded Ticks" });
            cbTheoreticalPriceMode.Location = new System.Drawing.Point(165, 264);
            cbTheoreticalPriceMode.Name = "cbTheoreticalPriceMode";
            cbTheoreticalPriceMode.Size = new System.Drawing.Size(168, 21);
            cbTheoreticalPriceMode.TabIndex = 183;
            cbTheoreticalPriceMode.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label71
            // 
            label71.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label71.Location = new System.Drawing.Point(-1, 264);
            label71.Name = "label71";
            label71.Size = new System.Drawing.Size(161, 23);
            label71.TabIndex = 184;
            label71.Text = "Default Update:";
            label71.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tabPositionPage
            // 
            tabPositionPage.Controls.Add(label70);
            tabPositionPage.Controls.Add(colorPickerEditableCell);
            tabPositionPage.Controls.Add(checkBoxUseEditableCellColor);
            tabPositionPage.Controls.Add(label30);
            tabPositionPage.Controls.Add(label31);
            tabPositionPage.Controls.Add(numericUpDownGridLinesWidth);
            tabPositionPage.Controls.Add(label17);
            tabPositionPage.Controls.Add(colorPickerGridLinesColor);
            tabPositionPage.Controls.Add(label16);
            tabPositionPage.Controls.Add(checkBoxVGridLines);
            tabPositionPage.Controls.Add(checkBoxHGridLines);
            tabPositionPage.Controls.Add(colorPickerDirectionLow);
            tabPositionPage.Controls.Add(label21);
            tabPositionPage.Controls.Add(colorPickerDirectionHigh);
            tabPositionPage.Controls.Add(label22);
            tabPositionPage.Controls.Add(label19);
            tabPositionPage.Controls.Add(label20);
            tabPositionPage.Controls.Add(comboBoxDirectionNewHLColumnName);
            tabPositionPage.Controls.Add(label18);
            tabPositionPage.Controls.Add(label4);
            tabPositionPage.Controls.Add(comboBoxDirectionPaintColumnName);
            tabPositionPage.Controls.Add(colorPickerDirectionDown);
            tabPositionPage.Controls.Add(label15);
            tabPositionPage.Controls.Add(colorPickerDirectionUp);
            tabPositionPage.Controls.Add(label14);
            tabPositionPage.Controls.Add(colorPickerDirectionZero);
            tabPositionPage.Controls.Add(label13);
            tabPositionPage.Controls.Add(label12);
            tabPositionPage.Controls.Add(label11);
            tabPositionPage.Controls.Add(comboBoxDirectionFlashColumnName);
            tabPositionPage.Controls.Add(label28);
            tabPositionPage.Controls.Add(label29);
            tabPositionPage.Controls.Add(colorPickerTitleTextColor);
            tabPositionPage.Controls.Add(label9);
            tabPositionPage.Controls.Add(label10);
            tabPositionPage.Controls.Add(label26);
            tabPositionPage.Controls.Add(label27);
            tabPositionPage.Controls.Add(label24);
            tabPositionPage.Controls.Add(label25);
            tabPositionPage.Controls.Add(colorPickerCellTextColor);
            tabPositionPage.Controls.Add(label8);
            tabPositionPage.Controls.Add(label7);
            tabPositionPage.Controls.Add(colorPickerBgSelection);
            tabPositionPage.Controls.Add(colorPickerBgTitle);
            tabPositionPage.Controls.Add(label5);
            tabPositionPage.Controls.Add(label6);
            tabPositionPage.Controls.Add(colorPickerBg2);
            tabPositionPage.Controls.Add(colorPickerBg1);
            tabPositionPage.Controls.Add(label2);
            tabPositionPage.Controls.Add(label1);
            tabPositionPage.Controls.Add(label3);
            tabPositionPage.Controls.Add(numericUpDownAlternateEvery);
            tabPositionPage.Controls.Add(radioButtonUseForEmptyRows);
            tabPositionPage.Controls.Add(radioButtonAlternateEvery);
            tabPositionPage.Controls.Add(lblChartColors);
            tabPositionPage.Controls.Add(label23);
            tabPositionPage.Controls.Add(fontPickerTitleFont);
            tabPositionPage.Controls.Add(fontPickerCellFont);
            tabPositionPage.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tabPositionPage.Location = new System.Drawing.Point(4, 22);
            tabPositionPage.Name = "tabPositionPage";
            tabPositionPage.Size = new System.Drawing.Size(464, 442);
            tabPositionPage.TabIndex = 0;
            tabPositionPage.Text = "Position Pane";
            // 
            // label70
            // 
            label70.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label70.Location = new System.Drawing.Point(240, 88);
            label70.Name = "label70";
            label70.Size = new System.Drawing.Size(104, 23);
            label70.TabIndex = 102;
            label70.Text = "Editable cells color:";
            label70.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // colorPickerEditableCell
            // 
            colorPickerEditableCell.BackColor = System.Drawing.Color.White;
            colorPickerEditableCell.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerEditableCell.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerEditableCell.DroppedDown = false;
            colorPickerEditableCell.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerEditableCell.Is3DArrowButton = true;
            colorPickerEditableCell.Is3DColorDropDown = true;
            colorPickerEditableCell.Location = new System.Drawing.Point(352, 88);
            colorPickerEditableCell.Name = "colorPickerEditableCell";
            colorPickerEditableCell.Selectable = true;
            colorPickerEditableCell.ShowAlphaSlider = false;
            colorPickerEditableCell.Size = new System.Drawing.Size(40, 23);
            colorPickerEditableCell.TabIndex = 7;
            colorPickerEditableCell.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // checkBoxUseEditableCellColor
            // 
            checkBoxUseEditableCellColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            checkBoxUseEditableCellColor.Location = new System.Drawing.Point(248, 118);
            checkBoxUseEditableCellColor.Name = "checkBoxUseEditableCellColor";
            checkBoxUseEditableCellColor.Size = new System.Drawing.Size(176, 16);
            checkBoxUseEditableCellColor.TabIndex = 8;
            checkBoxUseEditableCellColor.Text = "Always use editable cells color";
            checkBoxUseEditableCellColor.CheckedChanged += new System.EventHandler(OnCheckBoxCheckedChanged);
            // 
            // label30
            // 
            label30.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label30.Location = new System.Drawing.Point(8, 364);
            label30.Name = "label30";
            label30.Size = new System.Drawing.Size(60, 16);
            label30.TabIndex = 97;
            label30.Text = "Gridlines";
            // 
            // label31
            // 
            label31.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label31.Location = new System.Drawing.Point(72, 372);
            label31.Name = "label31";
            label31.Size = new System.Drawing.Size(376, 3);
            label31.TabIndex = 98;
            // 
            // numericUpDownGridLinesWidth
            // 
            numericUpDownGridLinesWidth.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numericUpDownGridLinesWidth.Location = new System.Drawing.Point(408, 412);
            numericUpDownGridLinesWidth.Maximum = new decimal(new int[] { 9, 0, 0, 0 });
            numericUpDownGridLinesWidth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownGridLinesWidth.Name = "numericUpDownGridLinesWidth";
            numericUpDownGridLinesWidth.Size = new System.Drawing.Size(40, 21);
            numericUpDownGridLinesWidth.TabIndex = 22;
            numericUpDownGridLinesWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            numericUpDownGridLinesWidth.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownGridLinesWidth.Visible = false;
            numericUpDownGridLinesWidth.ValueChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            // 
            // label17
            // 
            label17.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label17.Location = new System.Drawing.Point(344, 412);
            label17.Name = "label17";
            label17.Size = new System.Drawing.Size(56, 23);
            label17.TabIndex = 92;
            label17.Text = "Width:";
            label17.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            label17.Visible = false;
            // 
            // colorPickerGridLinesColor
            // 
            colorPickerGridLinesColor.BackColor = System.Drawing.Color.White;
            colorPickerGridLinesColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerGridLinesColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerGridLinesColor.DroppedDown = false;
            colorPickerGridLinesColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerGridLinesColor.Is3DArrowButton = true;
            colorPickerGridLinesColor.Is3DColorDropDown = true;
            colorPickerGridLinesColor.Location = new System.Drawing.Point(408, 388);
            colorPickerGridLinesColor.Name = "colorPickerGridLinesColor";
            colorPickerGridLinesColor.Selectable = true;
            colorPickerGridLinesColor.ShowAlphaSlider = false;
            colorPickerGridLinesColor.Size = new System.Drawing.Size(40, 23);
            colorPickerGridLinesColor.TabIndex = 21;
            colorPickerGridLinesColor.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label16
            // 
            label16.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label16.Location = new System.Drawing.Point(344, 388);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(56, 23);
            label16.TabIndex = 91;
            label16.Text = "Color:";
            label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkBoxVGridLines
            // 
            checkBoxVGridLines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            checkBoxVGridLines.Location = new System.Drawing.Point(48, 412);
            checkBoxVGridLines.Name = "checkBoxVGridLines";
            checkBoxVGridLines.Size = new System.Drawing.Size(232, 16);
            checkBoxVGridLines.TabIndex = 20;
            checkBoxVGridLines.Text = "Show vertical gridlines";
            checkBoxVGridLines.CheckedChanged += new System.EventHandler(OnCheckBoxCheckedChanged);
            // 
            // checkBoxHGridLines
            // 
            checkBoxHGridLines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            checkBoxHGridLines.Location = new System.Drawing.Point(48, 388);
            checkBoxHGridLines.Name = "checkBoxHGridLines";
            checkBoxHGridLines.Size = new System.Drawing.Size(232, 16);
            checkBoxHGridLines.TabIndex = 19;
            checkBoxHGridLines.Text = "Show horizontal gridlines";
            checkBoxHGridLines.CheckedChanged += new System.EventHandler(OnCheckBoxCheckedChanged);
            // 
            // colorPickerDirectionLow
            // 
            colorPickerDirectionLow.BackColor = System.Drawing.Color.White;
            colorPickerDirectionLow.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerDirectionLow.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerDirectionLow.DroppedDown = false;
            colorPickerDirectionLow.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerDirectionLow.Is3DArrowButton = true;
            colorPickerDirectionLow.Is3DColorDropDown = true;
            colorPickerDirectionLow.Location = new System.Drawing.Point(408, 330);
            colorPickerDirectionLow.Name = "colorPickerDirectionLow";
            colorPickerDirectionLow.Selectable = true;
            colorPickerDirectionLow.ShowAlphaSlider = false;
            colorPickerDirectionLow.Size = new System.Drawing.Size(40, 23);
            colorPickerDirectionLow.TabIndex = 18;
            colorPickerDirectionLow.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label21
            // 
            label21.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label21.Location = new System.Drawing.Point(360, 330);
            label21.Name = "label21";
            label21.Size = new System.Drawing.Size(40, 23);
            label21.TabIndex = 90;
            label21.Text = "Low:";
            label21.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // colorPickerDirectionHigh
            // 
            colorPickerDirectionHigh.BackColor = System.Drawing.Color.White;
            colorPickerDirectionHigh.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerDirectionHigh.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerDirectionHigh.DroppedDown = false;
            colorPickerDirectionHigh.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerDirectionHigh.Is3DArrowButton = true;
            colorPickerDirectionHigh.Is3DColorDropDown = true;
            colorPickerDirectionHigh.Location = new System.Drawing.Point(320, 330);
            colorPickerDirectionHigh.Name = "colorPickerDirectionHigh";
            colorPickerDirectionHigh.Selectable = true;
            colorPickerDirectionHigh.ShowAlphaSlider = false;
            colorPickerDirectionHigh.Size = new System.Drawing.Size(40, 23);
            colorPickerDirectionHigh.TabIndex = 15;
            colorPickerDirectionHigh.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label22
            // 
            label22.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label22.Location = new System.Drawing.Point(280, 330);
            label22.Name = "label22";
            label22.Size = new System.Drawing.Size(32, 23);
            label22.TabIndex = 89;
            label22.Text = "High:";
            label22.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label19
            // 
            label19.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label19.Location = new System.Drawing.Point(128, 330);
            label19.Name = "label19";
            label19.Size = new System.Drawing.Size(128, 18);
            label19.TabIndex = 88;
            label19.Text = "based on new high/low";
            label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label20
            // 
            label20.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label20.Location = new System.Drawing.Point(16, 330);
            label20.Name = "label20";
            label20.Size = new System.Drawing.Size(32, 16);
            label20.TabIndex = 87;
            label20.Text = "Flash";
            label20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxDirectionNewHLColumnName
            // 
            comboBoxDirectionNewHLColumnName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxDirectionNewHLColumnName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            comboBoxDirectionNewHLColumnName.ItemHeight = 13;
            comboBoxDirectionNewHLColumnName.Items.AddRange(new object[] { "(none)", "All cells", "High/Low" });
            comboBoxDirectionNewHLColumnName.Location = new System.Drawing.Point(48, 330);
            comboBoxDirectionNewHLColumnName.Name = "comboBoxDirectionNewHLColumnName";
            comboBoxDirectionNewHLColumnName.Size = new System.Drawing.Size(72, 21);
            comboBoxDirectionNewHLColumnName.TabIndex = 13;
            comboBoxDirectionNewHLColumnName.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label18
            // 
            label18.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label18.Location = new System.Drawing.Point(128, 282);
            label18.Name = "label18";
            label18.Size = new System.Drawing.Size(120, 18);
            label18.TabIndex = 86;
            label18.Text = "based on net change";
            label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label4.Location = new System.Drawing.Point(16, 282);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(32, 16);
            label4.TabIndex = 84;
            label4.Text = "Color";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxDirectionPaintColumnName
            // 
            comboBoxDirectionPaintColumnName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxDirectionPaintColumnName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            comboBoxDirectionPaintColumnName.ItemHeight = 13;
            comboBoxDirectionPaintColumnName.Items.AddRange(new object[] { "(none)", "All cells", "Symbol", "Last", "Change" });
            comboBoxDirectionPaintColumnName.Location = new System.Drawing.Point(48, 282);
            comboBoxDirectionPaintColumnName.Name = "comboBoxDirectionPaintColumnName";
            comboBoxDirectionPaintColumnName.Size = new System.Drawing.Size(72, 21);
            comboBoxDirectionPaintColumnName.TabIndex = 11;
            comboBoxDirectionPaintColumnName.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // colorPickerDirectionDown
            // 
            colorPickerDirectionDown.BackColor = System.Drawing.Color.White;
            colorPickerDirectionDown.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerDirectionDown.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerDirectionDown.DroppedDown = false;
            colorPickerDirectionDown.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerDirectionDown.Is3DArrowButton = true;
            colorPickerDirectionDown.Is3DColorDropDown = true;
            colorPickerDirectionDown.Location = new System.Drawing.Point(408, 306);
            colorPickerDirectionDown.Name = "colorPickerDirectionDown";
            colorPickerDirectionDown.Selectable = true;
            colorPickerDirectionDown.ShowAlphaSlider = false;
            colorPickerDirectionDown.Size = new System.Drawing.Size(40, 23);
            colorPickerDirectionDown.TabIndex = 17;
            colorPickerDirectionDown.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label15
            // 
            label15.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label15.Location = new System.Drawing.Point(360, 306);
            label15.Name = "label15";
            label15.Size = new System.Drawing.Size(40, 23);
            label15.TabIndex = 74;
            label15.Text = "Down:";
            label15.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // colorPickerDirectionUp
            // 
            colorPickerDirectionUp.BackColor = System.Drawing.Color.White;
            colorPickerDirectionUp.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerDirectionUp.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerDirectionUp.DroppedDown = false;
            colorPickerDirectionUp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerDirectionUp.Is3DArrowButton = true;
            colorPickerDirectionUp.Is3DColorDropDown = true;
            colorPickerDirectionUp.Location = new System.Drawing.Point(320, 306);
            colorPickerDirectionUp.Name = "colorPickerDirectionUp";
            colorPickerDirectionUp.Selectable = true;
            colorPickerDirectionUp.ShowAlphaSlider = false;
            colorPickerDirectionUp.Size = new System.Drawing.Size(40, 23);
            colorPickerDirectionUp.TabIndex = 14;
            colorPickerDirectionUp.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label14
            // 
            label14.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label14.Location = new System.Drawing.Point(288, 306);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(24, 23);
            label14.TabIndex = 73;
            label14.Text = "Up:";
            label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // colorPickerDirectionZero
            // 
            colorPickerDirectionZero.BackColor = System.Drawing.Color.White;
            colorPickerDirectionZero.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerDirectionZero.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerDirectionZero.DroppedDown = false;
            colorPickerDirectionZero.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerDirectionZero.Is3DArrowButton = true;
            colorPickerDirectionZero.Is3DColorDropDown = true;
            colorPickerDirectionZero.Location = new System.Drawing.Point(408, 282);
            colorPickerDirectionZero.Name = "colorPickerDirectionZero";
            colorPickerDirectionZero.Selectable = true;
            colorPickerDirectionZero.ShowAlphaSlider = false;
            colorPickerDirectionZero.Size = new System.Drawing.Size(40, 23);
            colorPickerDirectionZero.TabIndex = 16;
            colorPickerDirectionZero.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label13
            // 
            label13.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label13.Location = new System.Drawing.Point(360, 282);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(40, 23);
            label13.TabIndex = 72;
            label13.Text = "Zero:";
            label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label12
            // 
            label12.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label12.Location = new System.Drawing.Point(128, 306);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(136, 18);
            label12.TabIndex = 71;
            label12.Text = "based on the last change";
            label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label11
            // 
            label11.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label11.Location = new System.Drawing.Point(16, 306);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(32, 16);
            label11.TabIndex = 70;
            label11.Text = "Flash";
            label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxDirectionFlashColumnName
            // 
            comboBoxDirectionFlashColumnName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxDirectionFlashColumnName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            comboBoxDirectionFlashColumnName.ItemHeight = 13;
            comboBoxDirectionFlashColumnName.Items.AddRange(new object[] { "(none)", "All cells", "Symbol", "Last", "Change" });
            comboBoxDirectionFlashColumnName.Location = new System.Drawing.Point(48, 306);
            comboBoxDirectionFlashColumnName.Name = "comboBoxDirectionFlashColumnName";
            comboBoxDirectionFlashColumnName.Size = new System.Drawing.Size(72, 21);
            comboBoxDirectionFlashColumnName.TabIndex = 12;
            comboBoxDirectionFlashColumnName.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label28
            // 
            label28.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label28.Location = new System.Drawing.Point(8, 257);
            label28.Name = "label28";
            label28.Size = new System.Drawing.Size(60, 16);
            label28.TabIndex = 68;
            label28.Text = "Direction";
            // 
            // label29
            // 
            label29.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label29.Location = new System.Drawing.Point(72, 264);
            label29.Name = "label29";
            label29.Size = new System.Drawing.Size(376, 3);
            label29.TabIndex = 69;
            // 
            // colorPickerTitleTextColor
            // 
            colorPickerTitleTextColor.BackColor = System.Drawing.Color.White;
            colorPickerTitleTextColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerTitleTextColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerTitleTextColor.DroppedDown = false;
            colorPickerTitleTextColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerTitleTextColor.Is3DArrowButton = true;
            colorPickerTitleTextColor.Is3DColorDropDown = true;
            colorPickerTitleTextColor.Location = new System.Drawing.Point(408, 224);
            colorPickerTitleTextColor.Name = "colorPickerTitleTextColor";
            colorPickerTitleTextColor.Selectable = true;
            colorPickerTitleTextColor.ShowAlphaSlider = false;
            colorPickerTitleTextColor.Size = new System.Drawing.Size(40, 23);
            colorPickerTitleTextColor.TabIndex = 10;
            colorPickerTitleTextColor.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label9
            // 
            label9.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label9.Location = new System.Drawing.Point(360, 224);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(40, 23);
            label9.TabIndex = 65;
            label9.Text = "Color:";
            label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label10
            // 
            label10.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label10.Location = new System.Drawing.Point(16, 224);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(32, 23);
            label10.TabIndex = 64;
            label10.Text = "Font:";
            label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label26
            // 
            label26.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label26.Location = new System.Drawing.Point(8, 200);
            label26.Name = "label26";
            label26.Size = new System.Drawing.Size(60, 16);
            label26.TabIndex = 62;
            label26.Text = "Total row";
            // 
            // label27
            // 
            label27.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label27.Location = new System.Drawing.Point(72, 207);
            label27.Name = "label27";
            label27.Size = new System.Drawing.Size(376, 3);
            label27.TabIndex = 63;
            // 
            // label24
            // 
            label24.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label24.Location = new System.Drawing.Point(8, 143);
            label24.Name = "label24";
            label24.Size = new System.Drawing.Size(72, 16);
            label24.TabIndex = 60;
            label24.Text = "Default cell";
            // 
            // label25
            // 
            label25.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label25.Location = new System.Drawing.Point(80, 150);
            label25.Name = "label25";
            label25.Size = new System.Drawing.Size(368, 3);
            label25.TabIndex = 61;
            // 
            // colorPickerCellTextColor
            // 
            colorPickerCellTextColor.BackColor = System.Drawing.Color.White;
            colorPickerCellTextColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerCellTextColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerCellTextColor.DroppedDown = false;
            colorPickerCellTextColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerCellTextColor.Is3DArrowButton = true;
            colorPickerCellTextColor.Is3DColorDropDown = true;
            colorPickerCellTextColor.Location = new System.Drawing.Point(408, 167);
            colorPickerCellTextColor.Name = "colorPickerCellTextColor";
            colorPickerCellTextColor.Selectable = true;
            colorPickerCellTextColor.ShowAlphaSlider = false;
            colorPickerCellTextColor.Size = new System.Drawing.Size(40, 23);
            colorPickerCellTextColor.TabIndex = 8;
            colorPickerCellTextColor.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label8
            // 
            label8.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label8.Location = new System.Drawing.Point(360, 167);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(40, 23);
            label8.TabIndex = 57;
            label8.Text = "Color:";
            label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            label7.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label7.Location = new System.Drawing.Point(16, 167);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(32, 23);
            label7.TabIndex = 56;
            label7.Text = "Font:";
            label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // colorPickerBgSelection
            // 
            colorPickerBgSelection.BackColor = System.Drawing.Color.White;
            colorPickerBgSelection.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerBgSelection.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerBgSelection.DroppedDown = false;
            colorPickerBgSelection.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerBgSelection.Is3DArrowButton = true;
            colorPickerBgSelection.Is3DColorDropDown = true;
            colorPickerBgSelection.Location = new System.Drawing.Point(112, 112);
            colorPickerBgSelection.Name = "colorPickerBgSelection";
            colorPickerBgSelection.Selectable = true;
            colorPickerBgSelection.ShowAlphaSlider = false;
            colorPickerBgSelection.Size = new System.Drawing.Size(40, 23);
            colorPickerBgSelection.TabIndex = 6;
            colorPickerBgSelection.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // colorPickerBgTitle
            // 
            colorPickerBgTitle.BackColor = System.Drawing.Color.White;
            colorPickerBgTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerBgTitle.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerBgTitle.DroppedDown = false;
            colorPickerBgTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerBgTitle.Is3DArrowButton = true;
            colorPickerBgTitle.Is3DColorDropDown = true;
            colorPickerBgTitle.Location = new System.Drawing.Point(112, 88);
            colorPickerBgTitle.Name = "colorPickerBgTitle";
            colorPickerBgTitle.Selectable = true;
            colorPickerBgTitle.ShowAlphaSlider = false;
            colorPickerBgTitle.Size = new System.Drawing.Size(40, 23);
            colorPickerBgTitle.TabIndex = 5;
            colorPickerBgTitle.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label5
            // 
            label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label5.Location = new System.Drawing.Point(32, 112);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(72, 23);
            label5.TabIndex = 53;
            label5.Text = "Selection:";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label6
            // 
            label6.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label6.Location = new System.Drawing.Point(32, 88);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(72, 23);
            label6.TabIndex = 52;
            label6.Text = "Total Row:";
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // colorPickerBg2
            // 
            colorPickerBg2.BackColor = System.Drawing.Color.White;
            colorPickerBg2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerBg2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerBg2.DroppedDown = false;
            colorPickerBg2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerBg2.Is3DArrowButton = true;
            colorPickerBg2.Is3DColorDropDown = true;
            colorPickerBg2.Location = new System.Drawing.Point(112, 56);
            colorPickerBg2.Name = "colorPickerBg2";
            colorPickerBg2.Selectable = true;
            colorPickerBg2.ShowAlphaSlider = false;
            colorPickerBg2.Size = new System.Drawing.Size(40, 23);
            colorPickerBg2.TabIndex = 1;
            colorPickerBg2.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // colorPickerBg1
            // 
            colorPickerBg1.BackColor = System.Drawing.Color.White;
            colorPickerBg1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            colorPickerBg1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            colorPickerBg1.DroppedDown = false;
            colorPickerBg1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            colorPickerBg1.Is3DArrowButton = true;
            colorPickerBg1.Is3DColorDropDown = true;
            colorPickerBg1.Location = new System.Drawing.Point(112, 32);
            colorPickerBg1.Name = "colorPickerBg1";
            colorPickerBg1.Selectable = true;
            colorPickerBg1.ShowAlphaSlider = false;
            colorPickerBg1.Size = new System.Drawing.Size(40, 23);
            colorPickerBg1.TabIndex = 0;
            colorPickerBg1.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label2
            // 
            label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.Location = new System.Drawing.Point(48, 56);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(56, 23);
            label2.TabIndex = 49;
            label2.Text = "Color #2:";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(48, 32);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(56, 23);
            label1.TabIndex = 48;
            label1.Text = "Color #1:";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new System.Drawing.Point(400, 32);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(40, 23);
            label3.TabIndex = 47;
            label3.Text = "row(s)";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDownAlternateEvery
            // 
            numericUpDownAlternateEvery.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            numericUpDownAlternateEvery.Location = new System.Drawing.Point(352, 32);
            numericUpDownAlternateEvery.Maximum = new decimal(new int[] { 9, 0, 0, 0 });
            numericUpDownAlternateEvery.Name = "numericUpDownAlternateEvery";
            numericUpDownAlternateEvery.Size = new System.Drawing.Size(40, 21);
            numericUpDownAlternateEvery.TabIndex = 3;
            numericUpDownAlternateEvery.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            numericUpDownAlternateEvery.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownAlternateEvery.ValueChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            // 
            // radioButtonUseForEmptyRows
            // 
            radioButtonUseForEmptyRows.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            radioButtonUseForEmptyRows.Location = new System.Drawing.Point(248, 56);
            radioButtonUseForEmptyRows.Name = "radioButtonUseForEmptyRows";
            radioButtonUseForEmptyRows.Size = new System.Drawing.Size(184, 23);
            radioButtonUseForEmptyRows.TabIndex = 4;
            radioButtonUseForEmptyRows.Text = "Use Color #2 for empty rows";
            radioButtonUseForEmptyRows.CheckedChanged += new System.EventHandler(OnRadioButtonCheckedChanged);
            // 
            // radioButtonAlternateEvery
            // 
            radioButtonAlternateEvery.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            radioButtonAlternateEvery.Location = new System.Drawing.Point(248, 32);
            radioButtonAlternateEvery.Name = "radioButtonAlternateEvery";
            radioButtonAlternateEvery.Size = new System.Drawing.Size(104, 23);
            radioButtonAlternateEvery.TabIndex = 2;
            radioButtonAlternateEvery.Text = "Alternate every";
            radioButtonAlternateEvery.CheckedChanged += new System.EventHandler(OnRadioButtonCheckedChanged);
            // 
            // lblChartColors
            // 
            lblChartColors.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            lblChartColors.Location = new System.Drawing.Point(8, 7);
            lblChartColors.Name = "lblChartColors";
            lblChartColors.Size = new System.Drawing.Size(80, 16);
            lblChartColors.TabIndex = 42;
            lblChartColors.Text = "Background";
            // 
            // label23
            // 
            label23.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label23.Location = new System.Drawing.Point(88, 14);
            label23.Name = "label23";
            label23.Size = new System.Drawing.Size(360, 3);
            label23.TabIndex = 43;
            // 
            // fontPickerTitleFont
            // 
            fontPickerTitleFont.BoldVisible = false;
            fontPickerTitleFont.FaceNameVisible = false;
            fontPickerTitleFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fontPickerTitleFont.FontSizeVisible = false;
            fontPickerTitleFont.ItalicVisible = false;
            fontPickerTitleFont.Location = new System.Drawing.Point(48, 224);
            fontPickerTitleFont.Name = "fontPickerTitleFont";
            fontPickerTitleFont.SelectedFont = new System.Drawing.Font("Tahoma", 8f);
            fontPickerTitleFont.Size = new System.Drawing.Size(296, 24);
            fontPickerTitleFont.TabIndex = 9;
            fontPickerTitleFont.SelectedFontChanged += new DalleZo.Avalanche.FontPickerControl.SelectedFontChangedEventHandler(OnSelectedFontChanged);
            // 
            // fontPickerCellFont
            // 
            fontPickerCellFont.BoldVisible = false;
            fontPickerCellFont.FaceNameVisible = false;
            fontPickerCellFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fontPickerCellFont.FontSizeVisible = false;
            fontPickerCellFont.ItalicVisible = false;
            fontPickerCellFont.Location = new System.Drawing.Point(48, 167);
            fontPickerCellFont.Name = "fontPickerCellFont";
            fontPickerCellFont.SelectedFont = new System.Drawing.Font("Tahoma", 8f);
            fontPickerCellFont.Size = new System.Drawing.Size(296, 24);
            fontPickerCellFont.TabIndex = 7;
            fontPickerCellFont.SelectedFontChanged += new DalleZo.Avalanche.FontPickerControl.SelectedFontChangedEventHandler(OnSelectedFontChanged);
            // 
            // tabSimulationGrid
            // 
            tabSimulationGrid.Controls.Add(chkGridAlternateEvery);
            tabSimulationGrid.Controls.Add(label41);
            tabSimulationGrid.Controls.Add(label42);
            tabSimulationGrid.Controls.Add(spnGridGridlinesWidth);
            tabSimulationGrid.Controls.Add(label43);
            tabSimulationGrid.Controls.Add(cpGridGridlines);
            tabSimulationGrid.Controls.Add(label44);
            tabSimulationGrid.Controls.Add(chkGridShowVGridlines);
            tabSimulationGrid.Controls.Add(chkGridShowHGridlines);
            tabSimulationGrid.Controls.Add(label37);
            tabSimulationGrid.Controls.Add(label38);
            tabSimulationGrid.Controls.Add(cpGridForeground);
            tabSimulationGrid.Controls.Add(label39);
            tabSimulationGrid.Controls.Add(label40);
            tabSimulationGrid.Controls.Add(cpGridBackground2);
            tabSimulationGrid.Controls.Add(cpGridBackground1);
            tabSimulationGrid.Controls.Add(label32);
            tabSimulationGrid.Controls.Add(label33);
            tabSimulationGrid.Controls.Add(label34);
            tabSimulationGrid.Controls.Add(spnGridAlternateRows);
            tabSimulationGrid.Controls.Add(label35);
            tabSimulationGrid.Controls.Add(label36);
            tabSimulationGrid.Controls.Add(label62);
            tabSimulationGrid.Controls.Add(fpGridFont);
            tabSimulationGrid.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tabSimulationGrid.Location = new System.Drawing.Point(4, 22);
            tabSimulationGrid.Name = "tabSimulationGrid";
            tabSimulationGrid.Size = new System.Drawing.Size(464, 442);
            tabSimulationGrid.TabIndex = 2;
            tabSimulationGrid.Text = "Analysis Table Pane";
            // 
            // chkGridAlternateEvery
            // 
            chkGridAlternateEvery.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkGridAlternateEvery.Location = new System.Drawing.Point(248, 32);
            chkGridAlternateEvery.Name = "chkGridAlternateEvery";
            chkGridAlternateEvery.Size = new System.Drawing.Size(104, 24);
            chkGridAlternateEvery.TabIndex = 110;
            chkGridAlternateEvery.Text = "Alternate every";
            chkGridAlternateEvery.Click += new System.EventHandler(OnRadioButtonCheckedChanged);
            // 
            // label41
            // 
            label41.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label41.Location = new System.Drawing.Point(8, 160);
            label41.Name = "label41";
            label41.Size = new System.Drawing.Size(56, 16);
            label41.TabIndex = 130;
            label41.Text = "Gridlines";
            // 
            // label42
            // 
            label42.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label42.Location = new System.Drawing.Point(72, 168);
            label42.Name = "label42";
            label42.Size = new System.Drawing.Size(376, 3);
            label42.TabIndex = 131;
            // 
            // spnGridGridlinesWidth
            // 
            spnGridGridlinesWidth.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            spnGridGridlinesWidth.Location = new System.Drawing.Point(408, 208);
            spnGridGridlinesWidth.Maximum = new decimal(new int[] { 9, 0, 0, 0 });
            spnGridGridlinesWidth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            spnGridGridlinesWidth.Name = "spnGridGridlinesWidth";
            spnGridGridlinesWidth.Size = new System.Drawing.Size(40, 21);
            spnGridGridlinesWidth.TabIndex = 117;
            spnGridGridlinesWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            spnGridGridlinesWidth.Value = new decimal(new int[] { 1, 0, 0, 0 });
            spnGridGridlinesWidth.Visible = false;
            spnGridGridlinesWidth.ValueChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            // 
            // label43
            // 
            label43.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label43.Location = new System.Drawing.Point(344, 208);
            label43.Name = "label43";
            label43.Size = new System.Drawing.Size(56, 16);
            label43.TabIndex = 129;
            label43.Text = "Width:";
            label43.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            label43.Visible = false;
            // 
            // cpGridGridlines
            // 
            cpGridGridlines.BackColor = System.Drawing.Color.White;
            cpGridGridlines.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpGridGridlines.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpGridGridlines.DroppedDown = false;
            cpGridGridlines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpGridGridlines.Is3DArrowButton = true;
            cpGridGridlines.Is3DColorDropDown = true;
            cpGridGridlines.Location = new System.Drawing.Point(408, 184);
            cpGridGridlines.Name = "cpGridGridlines";
            cpGridGridlines.Selectable = true;
            cpGridGridlines.ShowAlphaSlider = false;
            cpGridGridlines.Size = new System.Drawing.Size(40, 23);
            cpGridGridlines.TabIndex = 116;
            cpGridGridlines.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label44
            // 
            label44.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label44.Location = new System.Drawing.Point(360, 184);
            label44.Name = "label44";
            label44.Size = new System.Drawing.Size(40, 16);
            label44.TabIndex = 128;
            label44.Text = "Color:";
            label44.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkGridShowVGridlines
            // 
            chkGridShowVGridlines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkGridShowVGridlines.Location = new System.Drawing.Point(48, 208);
            chkGridShowVGridlines.Name = "chkGridShowVGridlines";
            chkGridShowVGridlines.Size = new System.Drawing.Size(144, 16);
            chkGridShowVGridlines.TabIndex = 115;
            chkGridShowVGridlines.Text = "Show vertical gridlines";
            chkGridShowVGridlines.CheckedChanged += new System.EventHandler(OnCheckBoxCheckedChanged);
            // 
            // chkGridShowHGridlines
            // 
            chkGridShowHGridlines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkGridShowHGridlines.Location = new System.Drawing.Point(48, 184);
            chkGridShowHGridlines.Name = "chkGridShowHGridlines";
            chkGridShowHGridlines.Size = new System.Drawing.Size(152, 16);
            chkGridShowHGridlines.TabIndex = 114;
            chkGridShowHGridlines.Text = "Show horizontal gridlines";
            chkGridShowHGridlines.CheckedChanged += new System.EventHandler(OnCheckBoxCheckedChanged);
            // 
            // label37
            // 
            label37.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label37.Location = new System.Drawing.Point(8, 96);
            label37.Name = "label37";
            label37.Size = new System.Drawing.Size(72, 16);
            label37.TabIndex = 126;
            label37.Text = "Default Cell";
            // 
            // label38
            // 
            label38.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label38.Location = new System.Drawing.Point(80, 104);
            label38.Name = "label38";
            label38.Size = new System.Drawing.Size(368, 3);
            label38.TabIndex = 127;
            // 
            // cpGridForeground
            // 
            cpGridForeground.BackColor = System.Drawing.Color.White;
            cpGridForeground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpGridForeground.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpGridForeground.DroppedDown = false;
            cpGridForeground.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpGridForeground.Is3DArrowButton = true;
            cpGridForeground.Is3DColorDropDown = true;
            cpGridForeground.Location = new System.Drawing.Point(408, 120);
            cpGridForeground.Name = "cpGridForeground";
            cpGridForeground.Selectable = true;
            cpGridForeground.ShowAlphaSlider = false;
            cpGridForeground.Size = new System.Drawing.Size(40, 23);
            cpGridForeground.TabIndex = 113;
            cpGridForeground.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label39
            // 
            label39.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label39.Location = new System.Drawing.Point(360, 120);
            label39.Name = "label39";
            label39.Size = new System.Drawing.Size(40, 23);
            label39.TabIndex = 125;
            label39.Text = "Color:";
            label39.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label40
            // 
            label40.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label40.Location = new System.Drawing.Point(16, 120);
            label40.Name = "label40";
            label40.Size = new System.Drawing.Size(32, 23);
            label40.TabIndex = 124;
            label40.Text = "Font:";
            label40.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cpGridBackground2
            // 
            cpGridBackground2.BackColor = System.Drawing.Color.White;
            cpGridBackground2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpGridBackground2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpGridBackground2.DroppedDown = false;
            cpGridBackground2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpGridBackground2.Is3DArrowButton = true;
            cpGridBackground2.Is3DColorDropDown = true;
            cpGridBackground2.Location = new System.Drawing.Point(112, 56);
            cpGridBackground2.Name = "cpGridBackground2";
            cpGridBackground2.Selectable = true;
            cpGridBackground2.ShowAlphaSlider = false;
            cpGridBackground2.Size = new System.Drawing.Size(40, 23);
            cpGridBackground2.TabIndex = 108;
            cpGridBackground2.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpGridBackground1
            // 
            cpGridBackground1.BackColor = System.Drawing.Color.White;
            cpGridBackground1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpGridBackground1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpGridBackground1.DroppedDown = false;
            cpGridBackground1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpGridBackground1.Is3DArrowButton = true;
            cpGridBackground1.Is3DColorDropDown = true;
            cpGridBackground1.Location = new System.Drawing.Point(112, 32);
            cpGridBackground1.Name = "cpGridBackground1";
            cpGridBackground1.Selectable = true;
            cpGridBackground1.ShowAlphaSlider = false;
            cpGridBackground1.Size = new System.Drawing.Size(40, 23);
            cpGridBackground1.TabIndex = 107;
            cpGridBackground1.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label32
            // 
            label32.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label32.Location = new System.Drawing.Point(48, 56);
            label32.Name = "label32";
            label32.Size = new System.Drawing.Size(56, 23);
            label32.TabIndex = 123;
            label32.Text = "Color #2:";
            label32.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label33
            // 
            label33.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label33.Location = new System.Drawing.Point(48, 32);
            label33.Name = "label33";
            label33.Size = new System.Drawing.Size(56, 23);
            label33.TabIndex = 122;
            label33.Text = "Color #1:";
            label33.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label34
            // 
            label34.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label34.Location = new System.Drawing.Point(400, 32);
            label34.Name = "label34";
            label34.Size = new System.Drawing.Size(40, 23);
            label34.TabIndex = 120;
            label34.Text = "row(s)";
            label34.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // spnGridAlternateRows
            // 
            spnGridAlternateRows.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            spnGridAlternateRows.Location = new System.Drawing.Point(352, 32);
            spnGridAlternateRows.Maximum = new decimal(new int[] { 9, 0, 0, 0 });
            spnGridAlternateRows.Name = "spnGridAlternateRows";
            spnGridAlternateRows.Size = new System.Drawing.Size(40, 21);
            spnGridAlternateRows.TabIndex = 111;
            spnGridAlternateRows.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            spnGridAlternateRows.Value = new decimal(new int[] { 1, 0, 0, 0 });
            spnGridAlternateRows.ValueChanged += new System.EventHandler(numericUpDownAlternateEvery_ValueChanged);
            // 
            // label35
            // 
            label35.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label35.Location = new System.Drawing.Point(8, 7);
            label35.Name = "label35";
            label35.Size = new System.Drawing.Size(72, 16);
            label35.TabIndex = 118;
            label35.Text = "Background";
            // 
            // label36
            // 
            label36.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label36.Location = new System.Drawing.Point(88, 14);
            label36.Name = "label36";
            label36.Size = new System.Drawing.Size(360, 3);
            label36.TabIndex = 119;
            // 
            // label62
            // 
            label62.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label62.Location = new System.Drawing.Point(56, 32);
            label62.Name = "label62";
            label62.Size = new System.Drawing.Size(56, 23);
            label62.TabIndex = 121;
            label62.Text = "Color #1:";
            label62.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fpGridFont
            // 
            fpGridFont.BoldVisible = false;
            fpGridFont.FaceNameVisible = false;
            fpGridFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fpGridFont.FontSizeVisible = false;
            fpGridFont.ItalicVisible = false;
            fpGridFont.Location = new System.Drawing.Point(48, 120);
            fpGridFont.Name = "fpGridFont";
            fpGridFont.SelectedFont = new System.Drawing.Font("Tahoma", 8f);
            fpGridFont.Size = new System.Drawing.Size(296, 24);
            fpGridFont.TabIndex = 112;
            fpGridFont.SelectedFontChanged += new DalleZo.Avalanche.FontPickerControl.SelectedFontChangedEventHandler(OnSelectedFontChanged);
            // 
            // tabSimulationChart
            // 
            tabSimulationChart.Controls.Add(chkZeroLine);
            tabSimulationChart.Controls.Add(cbTitleLayout);
            tabSimulationChart.Controls.Add(label78);
            tabSimulationChart.Controls.Add(cpTitleBackground);
            tabSimulationChart.Controls.Add(label76);
            tabSimulationChart.Controls.Add(cpTitleForeground);
            tabSimulationChart.Controls.Add(label77);
            tabSimulationChart.Controls.Add(label73);
            tabSimulationChart.Controls.Add(label74);
            tabSimulationChart.Controls.Add(label75);
            tabSimulationChart.Controls.Add(cpMarker);
            tabSimulationChart.Controls.Add(label69);
            tabSimulationChart.Controls.Add(cpAutoColor8);
            tabSimulationChart.Controls.Add(cpAutoColor7);
            tabSimulationChart.Controls.Add(cpAutoColor6);
            tabSimulationChart.Controls.Add(cpAutoColor5);
            tabSimulationChart.Controls.Add(cpAutoColor4);
            tabSimulationChart.Controls.Add(cpAutoColor3);
            tabSimulationChart.Controls.Add(cpAutoColor2);
            tabSimulationChart.Controls.Add(cpAutoColor1);
            tabSimulationChart.Controls.Add(label67);
            tabSimulationChart.Controls.Add(label68);
            tabSimulationChart.Controls.Add(cpCrosshairsColor);
            tabSimulationChart.Controls.Add(label66);
            tabSimulationChart.Controls.Add(label65);
            tabSimulationChart.Controls.Add(label63);
            tabSimulationChart.Controls.Add(label64);
            tabSimulationChart.Controls.Add(label61);
            tabSimulationChart.Controls.Add(label59);
            tabSimulationChart.Controls.Add(label60);
            tabSimulationChart.Controls.Add(label56);
            tabSimulationChart.Controls.Add(cbGridLines);
            tabSimulationChart.Controls.Add(cpGrid);
            tabSimulationChart.Controls.Add(label57);
            tabSimulationChart.Controls.Add(label58);
            tabSimulationChart.Controls.Add(cbGridStyle);
            tabSimulationChart.Controls.Add(label53);
            tabSimulationChart.Controls.Add(label54);
            tabSimulationChart.Controls.Add(label47);
            tabSimulationChart.Controls.Add(cpBackground);
            tabSimulationChart.Controls.Add(label48);
            tabSimulationChart.Controls.Add(cpForeground);
            tabSimulationChart.Controls.Add(label49);
            tabSimulationChart.Controls.Add(cpAlternateBackground);
            tabSimulationChart.Controls.Add(label50);
            tabSimulationChart.Controls.Add(cpSelectedPanel);
            tabSimulationChart.Controls.Add(lblSelectedPanel);
            tabSimulationChart.Controls.Add(label51);
            tabSimulationChart.Controls.Add(cpComponentDivider);
            tabSimulationChart.Controls.Add(label52);
            tabSimulationChart.Controls.Add(cpSelectedObject);
            tabSimulationChart.Controls.Add(chkDrawSelectionRectangles);
            tabSimulationChart.Controls.Add(label45);
            tabSimulationChart.Controls.Add(label46);
            tabSimulationChart.Controls.Add(label55);
            tabSimulationChart.Controls.Add(fpChartTitleFont);
            tabSimulationChart.Controls.Add(fontPickerDataViewFont);
            tabSimulationChart.Controls.Add(fontPickerFont);
            tabSimulationChart.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tabSimulationChart.Location = new System.Drawing.Point(4, 22);
            tabSimulationChart.Name = "tabSimulationChart";
            tabSimulationChart.Size = new System.Drawing.Size(464, 442);
            tabSimulationChart.TabIndex = 1;
            tabSimulationChart.Text = "Analysis Chart Pane";
            // 
            // chkZeroLine
            // 
            chkZeroLine.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkZeroLine.Checked = true;
            chkZeroLine.CheckState = System.Windows.Forms.CheckState.Checked;
            chkZeroLine.Location = new System.Drawing.Point(368, 248);
            chkZeroLine.Name = "chkZeroLine";
            chkZeroLine.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkZeroLine.Size = new System.Drawing.Size(88, 24);
            chkZeroLine.TabIndex = 22;
            chkZeroLine.Text = "Zero Line";
            chkZeroLine.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkZeroLine.CheckedChanged += new System.EventHandler(OnCheckBoxCheckedChanged);
            // 
            // cbTitleLayout
            // 
            cbTitleLayout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbTitleLayout.ItemHeight = 13;
            cbTitleLayout.Items.AddRange(new object[] { "Show as Title/Footer", "Show as Labels", "Hide" });
            cbTitleLayout.Location = new System.Drawing.Point(256, 336);
            cbTitleLayout.Name = "cbTitleLayout";
            cbTitleLayout.Size = new System.Drawing.Size(192, 21);
            cbTitleLayout.TabIndex = 27;
            cbTitleLayout.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label78
            // 
            label78.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label78.Location = new System.Drawing.Point(176, 336);
            label78.Name = "label78";
            label78.Size = new System.Drawing.Size(72, 23);
            label78.TabIndex = 167;
            label78.Text = "Titles layout:";
            label78.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cpTitleBackground
            // 
            cpTitleBackground.BackColor = System.Drawing.Color.White;
            cpTitleBackground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpTitleBackground.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpTitleBackground.DroppedDown = false;
            cpTitleBackground.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpTitleBackground.Is3DArrowButton = true;
            cpTitleBackground.Is3DColorDropDown = true;
            cpTitleBackground.Location = new System.Drawing.Point(120, 336);
            cpTitleBackground.Name = "cpTitleBackground";
            cpTitleBackground.Selectable = true;
            cpTitleBackground.ShowAlphaSlider = false;
            cpTitleBackground.Size = new System.Drawing.Size(40, 23);
            cpTitleBackground.TabIndex = 26;
            cpTitleBackground.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label76
            // 
            label76.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label76.Location = new System.Drawing.Point(368, 304);
            label76.Name = "label76";
            label76.Size = new System.Drawing.Size(40, 23);
            label76.TabIndex = 166;
            label76.Text = "Color:";
            label76.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cpTitleForeground
            // 
            cpTitleForeground.BackColor = System.Drawing.Color.White;
            cpTitleForeground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpTitleForeground.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpTitleForeground.DroppedDown = false;
            cpTitleForeground.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpTitleForeground.Is3DArrowButton = true;
            cpTitleForeground.Is3DColorDropDown = true;
            cpTitleForeground.Location = new System.Drawing.Point(408, 304);
            cpTitleForeground.Name = "cpTitleForeground";
            cpTitleForeground.Selectable = true;
            cpTitleForeground.ShowAlphaSlider = false;
            cpTitleForeground.Size = new System.Drawing.Size(40, 23);
            cpTitleForeground.TabIndex = 25;
            cpTitleForeground.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label77
            // 
            label77.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label77.Location = new System.Drawing.Point(16, 336);
            label77.Name = "label77";
            label77.Size = new System.Drawing.Size(96, 23);
            label77.TabIndex = 166;
            label77.Text = "Background Color:";
            label77.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label73
            // 
            label73.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label73.Location = new System.Drawing.Point(16, 304);
            label73.Name = "label73";
            label73.Size = new System.Drawing.Size(32, 24);
            label73.TabIndex = 162;
            label73.Text = "Font:";
            label73.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label74
            // 
            label74.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label74.Location = new System.Drawing.Point(8, 280);
            label74.Name = "label74";
            label74.Size = new System.Drawing.Size(72, 16);
            label74.TabIndex = 160;
            label74.Text = "Axis Titles";
            // 
            // label75
            // 
            label75.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label75.Location = new System.Drawing.Point(72, 288);
            label75.Name = "label75";
            label75.Size = new System.Drawing.Size(376, 3);
            label75.TabIndex = 161;
            // 
            // cpMarker
            // 
            cpMarker.BackColor = System.Drawing.Color.White;
            cpMarker.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpMarker.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpMarker.DroppedDown = false;
            cpMarker.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpMarker.Is3DArrowButton = true;
            cpMarker.Is3DColorDropDown = true;
            cpMarker.Location = new System.Drawing.Point(96, 80);
            cpMarker.Name = "cpMarker";
            cpMarker.Selectable = true;
            cpMarker.ShowAlphaSlider = false;
            cpMarker.Size = new System.Drawing.Size(40, 23);
            cpMarker.TabIndex = 6;
            cpMarker.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label69
            // 
            label69.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label69.Location = new System.Drawing.Point(16, 192);
            label69.Name = "label69";
            label69.Size = new System.Drawing.Size(64, 23);
            label69.TabIndex = 158;
            label69.Text = "Colors 1-8:";
            label69.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cpAutoColor8
            // 
            cpAutoColor8.BackColor = System.Drawing.Color.White;
            cpAutoColor8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor8.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor8.DroppedDown = false;
            cpAutoColor8.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor8.Is3DArrowButton = true;
            cpAutoColor8.Is3DColorDropDown = true;
            cpAutoColor8.Location = new System.Drawing.Point(408, 192);
            cpAutoColor8.Name = "cpAutoColor8";
            cpAutoColor8.Selectable = true;
            cpAutoColor8.ShowAlphaSlider = false;
            cpAutoColor8.Size = new System.Drawing.Size(40, 23);
            cpAutoColor8.TabIndex = 18;
            cpAutoColor8.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpAutoColor7
            // 
            cpAutoColor7.BackColor = System.Drawing.Color.White;
            cpAutoColor7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor7.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor7.DroppedDown = false;
            cpAutoColor7.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor7.Is3DArrowButton = true;
            cpAutoColor7.Is3DColorDropDown = true;
            cpAutoColor7.Location = new System.Drawing.Point(363, 192);
            cpAutoColor7.Name = "cpAutoColor7";
            cpAutoColor7.Selectable = true;
            cpAutoColor7.ShowAlphaSlider = false;
            cpAutoColor7.Size = new System.Drawing.Size(40, 23);
            cpAutoColor7.TabIndex = 17;
            cpAutoColor7.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpAutoColor6
            // 
            cpAutoColor6.BackColor = System.Drawing.Color.White;
            cpAutoColor6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor6.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor6.DroppedDown = false;
            cpAutoColor6.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor6.Is3DArrowButton = true;
            cpAutoColor6.Is3DColorDropDown = true;
            cpAutoColor6.Location = new System.Drawing.Point(318, 192);
            cpAutoColor6.Name = "cpAutoColor6";
            cpAutoColor6.Selectable = true;
            cpAutoColor6.ShowAlphaSlider = false;
            cpAutoColor6.Size = new System.Drawing.Size(40, 23);
            cpAutoColor6.TabIndex = 16;
            cpAutoColor6.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpAutoColor5
            // 
            cpAutoColor5.BackColor = System.Drawing.Color.White;
            cpAutoColor5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor5.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor5.DroppedDown = false;
            cpAutoColor5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor5.Is3DArrowButton = true;
            cpAutoColor5.Is3DColorDropDown = true;
            cpAutoColor5.Location = new System.Drawing.Point(274, 192);
            cpAutoColor5.Name = "cpAutoColor5";
            cpAutoColor5.Selectable = true;
            cpAutoColor5.ShowAlphaSlider = false;
            cpAutoColor5.Size = new System.Drawing.Size(40, 23);
            cpAutoColor5.TabIndex = 15;
            cpAutoColor5.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpAutoColor4
            // 
            cpAutoColor4.BackColor = System.Drawing.Color.White;
            cpAutoColor4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor4.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor4.DroppedDown = false;
            cpAutoColor4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor4.Is3DArrowButton = true;
            cpAutoColor4.Is3DColorDropDown = true;
            cpAutoColor4.Location = new System.Drawing.Point(229, 192);
            cpAutoColor4.Name = "cpAutoColor4";
            cpAutoColor4.Selectable = true;
            cpAutoColor4.ShowAlphaSlider = false;
            cpAutoColor4.Size = new System.Drawing.Size(40, 23);
            cpAutoColor4.TabIndex = 14;
            cpAutoColor4.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpAutoColor3
            // 
            cpAutoColor3.BackColor = System.Drawing.Color.White;
            cpAutoColor3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor3.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor3.DroppedDown = false;
            cpAutoColor3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor3.Is3DArrowButton = true;
            cpAutoColor3.Is3DColorDropDown = true;
            cpAutoColor3.Location = new System.Drawing.Point(185, 192);
            cpAutoColor3.Name = "cpAutoColor3";
            cpAutoColor3.Selectable = true;
            cpAutoColor3.ShowAlphaSlider = false;
            cpAutoColor3.Size = new System.Drawing.Size(40, 23);
            cpAutoColor3.TabIndex = 13;
            cpAutoColor3.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpAutoColor2
            // 
            cpAutoColor2.BackColor = System.Drawing.Color.White;
            cpAutoColor2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor2.DroppedDown = false;
            cpAutoColor2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor2.Is3DArrowButton = true;
            cpAutoColor2.Is3DColorDropDown = true;
            cpAutoColor2.Location = new System.Drawing.Point(141, 192);
            cpAutoColor2.Name = "cpAutoColor2";
            cpAutoColor2.Selectable = true;
            cpAutoColor2.ShowAlphaSlider = false;
            cpAutoColor2.Size = new System.Drawing.Size(40, 23);
            cpAutoColor2.TabIndex = 12;
            cpAutoColor2.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // cpAutoColor1
            // 
            cpAutoColor1.BackColor = System.Drawing.Color.White;
            cpAutoColor1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAutoColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAutoColor1.DroppedDown = false;
            cpAutoColor1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAutoColor1.Is3DArrowButton = true;
            cpAutoColor1.Is3DColorDropDown = true;
            cpAutoColor1.Location = new System.Drawing.Point(96, 192);
            cpAutoColor1.Name = "cpAutoColor1";
            cpAutoColor1.Selectable = true;
            cpAutoColor1.ShowAlphaSlider = false;
            cpAutoColor1.Size = new System.Drawing.Size(40, 23);
            cpAutoColor1.TabIndex = 11;
            cpAutoColor1.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label67
            // 
            label67.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label67.Location = new System.Drawing.Point(8, 168);
            label67.Name = "label67";
            label67.Size = new System.Drawing.Size(72, 16);
            label67.TabIndex = 143;
            label67.Text = "Plot Colors";
            // 
            // label68
            // 
            label68.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label68.Location = new System.Drawing.Point(72, 175);
            label68.Name = "label68";
            label68.Size = new System.Drawing.Size(376, 3);
            label68.TabIndex = 144;
            // 
            // cpCrosshairsColor
            // 
            cpCrosshairsColor.BackColor = System.Drawing.Color.White;
            cpCrosshairsColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpCrosshairsColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpCrosshairsColor.DroppedDown = false;
            cpCrosshairsColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpCrosshairsColor.Is3DArrowButton = true;
            cpCrosshairsColor.Is3DColorDropDown = true;
            cpCrosshairsColor.Location = new System.Drawing.Point(408, 400);
            cpCrosshairsColor.Name = "cpCrosshairsColor";
            cpCrosshairsColor.Selectable = true;
            cpCrosshairsColor.ShowAlphaSlider = false;
            cpCrosshairsColor.Size = new System.Drawing.Size(40, 23);
            cpCrosshairsColor.TabIndex = 29;
            cpCrosshairsColor.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label66
            // 
            label66.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label66.Location = new System.Drawing.Point(344, 400);
            label66.Name = "label66";
            label66.Size = new System.Drawing.Size(64, 23);
            label66.TabIndex = 142;
            label66.Text = "Crosshairs:";
            label66.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label65
            // 
            label65.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label65.Location = new System.Drawing.Point(16, 400);
            label65.Name = "label65";
            label65.Size = new System.Drawing.Size(32, 24);
            label65.TabIndex = 140;
            label65.Text = "Font:";
            label65.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label63
            // 
            label63.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label63.Location = new System.Drawing.Point(8, 376);
            label63.Name = "label63";
            label63.Size = new System.Drawing.Size(112, 16);
            label63.TabIndex = 137;
            label63.Text = "Data View Window";
            // 
            // label64
            // 
            label64.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label64.Location = new System.Drawing.Point(72, 384);
            label64.Name = "label64";
            label64.Size = new System.Drawing.Size(376, 3);
            label64.TabIndex = 138;
            // 
            // label61
            // 
            label61.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label61.Location = new System.Drawing.Point(16, 248);
            label61.Name = "label61";
            label61.Size = new System.Drawing.Size(32, 24);
            label61.TabIndex = 135;
            label61.Text = "Font:";
            label61.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label59
            // 
            label59.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label59.Location = new System.Drawing.Point(8, 224);
            label59.Name = "label59";
            label59.Size = new System.Drawing.Size(120, 16);
            label59.TabIndex = 132;
            label59.Text = "Scales and Headers";
            // 
            // label60
            // 
            label60.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label60.Location = new System.Drawing.Point(72, 233);
            label60.Name = "label60";
            label60.Size = new System.Drawing.Size(376, 3);
            label60.TabIndex = 133;
            // 
            // label56
            // 
            label56.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label56.Location = new System.Drawing.Point(296, 136);
            label56.Name = "label56";
            label56.Size = new System.Drawing.Size(40, 23);
            label56.TabIndex = 131;
            label56.Text = "Lines:";
            label56.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbGridLines
            // 
            cbGridLines.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbGridLines.ItemHeight = 13;
            cbGridLines.Items.AddRange(new object[] { "None", "Horizontal", "Vertical", "Both" });
            cbGridLines.Location = new System.Drawing.Point(344, 136);
            cbGridLines.Name = "cbGridLines";
            cbGridLines.Size = new System.Drawing.Size(104, 21);
            cbGridLines.TabIndex = 10;
            cbGridLines.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // cpGrid
            // 
            cpGrid.BackColor = System.Drawing.Color.White;
            cpGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpGrid.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpGrid.DroppedDown = false;
            cpGrid.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpGrid.Is3DArrowButton = true;
            cpGrid.Is3DColorDropDown = true;
            cpGrid.Location = new System.Drawing.Point(96, 136);
            cpGrid.Name = "cpGrid";
            cpGrid.Selectable = true;
            cpGrid.ShowAlphaSlider = false;
            cpGrid.Size = new System.Drawing.Size(40, 23);
            cpGrid.TabIndex = 8;
            cpGrid.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label57
            // 
            label57.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label57.Location = new System.Drawing.Point(16, 136);
            label57.Name = "label57";
            label57.Size = new System.Drawing.Size(88, 23);
            label57.TabIndex = 129;
            label57.Text = "Gridlines Color:";
            label57.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label58
            // 
            label58.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label58.Location = new System.Drawing.Point(144, 136);
            label58.Name = "label58";
            label58.Size = new System.Drawing.Size(32, 23);
            label58.TabIndex = 130;
            label58.Text = "Style:";
            label58.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbGridStyle
            // 
            cbGridStyle.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            cbGridStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbGridStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbGridStyle.Location = new System.Drawing.Point(184, 136);
            cbGridStyle.Name = "cbGridStyle";
            cbGridStyle.Size = new System.Drawing.Size(96, 22);
            cbGridStyle.TabIndex = 9;
            cbGridStyle.SelectedValueChanged += new System.EventHandler(OnSelectedValueChanged);
            // 
            // label53
            // 
            label53.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label53.Location = new System.Drawing.Point(8, 112);
            label53.Name = "label53";
            label53.Size = new System.Drawing.Size(56, 16);
            label53.TabIndex = 124;
            label53.Text = "Gridlines";
            // 
            // label54
            // 
            label54.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label54.Location = new System.Drawing.Point(72, 119);
            label54.Name = "label54";
            label54.Size = new System.Drawing.Size(376, 3);
            label54.TabIndex = 125;
            // 
            // label47
            // 
            label47.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label47.Location = new System.Drawing.Point(16, 80);
            label47.Name = "label47";
            label47.Size = new System.Drawing.Size(80, 23);
            label47.TabIndex = 123;
            label47.Text = "Annot. Marker:";
            label47.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cpBackground
            // 
            cpBackground.BackColor = System.Drawing.Color.White;
            cpBackground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpBackground.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpBackground.DroppedDown = false;
            cpBackground.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpBackground.Is3DArrowButton = true;
            cpBackground.Is3DColorDropDown = true;
            cpBackground.Location = new System.Drawing.Point(240, 32);
            cpBackground.Name = "cpBackground";
            cpBackground.Selectable = true;
            cpBackground.ShowAlphaSlider = false;
            cpBackground.Size = new System.Drawing.Size(40, 23);
            cpBackground.TabIndex = 1;
            cpBackground.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label48
            // 
            label48.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label48.Location = new System.Drawing.Point(16, 32);
            label48.Name = "label48";
            label48.Size = new System.Drawing.Size(72, 23);
            label48.TabIndex = 117;
            label48.Text = "Foreground:";
            label48.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cpForeground
            // 
            cpForeground.BackColor = System.Drawing.Color.White;
            cpForeground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpForeground.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpForeground.DroppedDown = false;
            cpForeground.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpForeground.Is3DArrowButton = true;
            cpForeground.Is3DColorDropDown = true;
            cpForeground.Location = new System.Drawing.Point(96, 32);
            cpForeground.Name = "cpForeground";
            cpForeground.Selectable = true;
            cpForeground.ShowAlphaSlider = false;
            cpForeground.Size = new System.Drawing.Size(40, 23);
            cpForeground.TabIndex = 0;
            cpForeground.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label49
            // 
            label49.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label49.Location = new System.Drawing.Point(168, 32);
            label49.Name = "label49";
            label49.Size = new System.Drawing.Size(72, 23);
            label49.TabIndex = 118;
            label49.Text = "Background:";
            label49.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cpAlternateBackground
            // 
            cpAlternateBackground.BackColor = System.Drawing.Color.White;
            cpAlternateBackground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpAlternateBackground.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpAlternateBackground.DroppedDown = false;
            cpAlternateBackground.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpAlternateBackground.Is3DArrowButton = true;
            cpAlternateBackground.Is3DColorDropDown = true;
            cpAlternateBackground.Location = new System.Drawing.Point(408, 32);
            cpAlternateBackground.Name = "cpAlternateBackground";
            cpAlternateBackground.Selectable = true;
            cpAlternateBackground.ShowAlphaSlider = false;
            cpAlternateBackground.Size = new System.Drawing.Size(40, 23);
            cpAlternateBackground.TabIndex = 2;
            cpAlternateBackground.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label50
            // 
            label50.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label50.Location = new System.Drawing.Point(288, 32);
            label50.Name = "label50";
            label50.Size = new System.Drawing.Size(120, 23);
            label50.TabIndex = 122;
            label50.Text = "Alternate Background:";
            label50.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cpSelectedPanel
            // 
            cpSelectedPanel.BackColor = System.Drawing.Color.White;
            cpSelectedPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpSelectedPanel.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpSelectedPanel.DroppedDown = false;
            cpSelectedPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpSelectedPanel.Is3DArrowButton = true;
            cpSelectedPanel.Is3DColorDropDown = true;
            cpSelectedPanel.Location = new System.Drawing.Point(96, 56);
            cpSelectedPanel.Name = "cpSelectedPanel";
            cpSelectedPanel.Selectable = true;
            cpSelectedPanel.ShowAlphaSlider = false;
            cpSelectedPanel.Size = new System.Drawing.Size(40, 23);
            cpSelectedPanel.TabIndex = 3;
            cpSelectedPanel.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // lblSelectedPanel
            // 
            lblSelectedPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblSelectedPanel.Location = new System.Drawing.Point(16, 56);
            lblSelectedPanel.Name = "lblSelectedPanel";
            lblSelectedPanel.Size = new System.Drawing.Size(88, 23);
            lblSelectedPanel.TabIndex = 120;
            lblSelectedPanel.Text = "Selected Panel:";
            lblSelectedPanel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label51
            // 
            label51.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label51.Location = new System.Drawing.Point(136, 80);
            label51.Name = "label51";
            label51.Size = new System.Drawing.Size(104, 23);
            label51.TabIndex = 121;
            label51.Text = "Component Divider:";
            label51.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cpComponentDivider
            // 
            cpComponentDivider.BackColor = System.Drawing.Color.White;
            cpComponentDivider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpComponentDivider.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpComponentDivider.DroppedDown = false;
            cpComponentDivider.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpComponentDivider.Is3DArrowButton = true;
            cpComponentDivider.Is3DColorDropDown = true;
            cpComponentDivider.Location = new System.Drawing.Point(240, 80);
            cpComponentDivider.Name = "cpComponentDivider";
            cpComponentDivider.Selectable = true;
            cpComponentDivider.ShowAlphaSlider = false;
            cpComponentDivider.Size = new System.Drawing.Size(40, 23);
            cpComponentDivider.TabIndex = 7;
            cpComponentDivider.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // label52
            // 
            label52.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label52.Location = new System.Drawing.Point(152, 56);
            label52.Name = "label52";
            label52.Size = new System.Drawing.Size(88, 23);
            label52.TabIndex = 119;
            label52.Text = "Selected Object:";
            label52.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cpSelectedObject
            // 
            cpSelectedObject.BackColor = System.Drawing.Color.White;
            cpSelectedObject.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            cpSelectedObject.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            cpSelectedObject.DroppedDown = false;
            cpSelectedObject.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cpSelectedObject.Is3DArrowButton = true;
            cpSelectedObject.Is3DColorDropDown = true;
            cpSelectedObject.Location = new System.Drawing.Point(240, 56);
            cpSelectedObject.Name = "cpSelectedObject";
            cpSelectedObject.Selectable = true;
            cpSelectedObject.ShowAlphaSlider = false;
            cpSelectedObject.Size = new System.Drawing.Size(40, 23);
            cpSelectedObject.TabIndex = 4;
            cpSelectedObject.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(OnColorChanged);
            // 
            // chkDrawSelectionRectangles
            // 
            chkDrawSelectionRectangles.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkDrawSelectionRectangles.Checked = true;
            chkDrawSelectionRectangles.CheckState = System.Windows.Forms.CheckState.Checked;
            chkDrawSelectionRectangles.Location = new System.Drawing.Point(296, 56);
            chkDrawSelectionRectangles.Name = "chkDrawSelectionRectangles";
            chkDrawSelectionRectangles.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkDrawSelectionRectangles.Size = new System.Drawing.Size(160, 24);
            chkDrawSelectionRectangles.TabIndex = 5;
            chkDrawSelectionRectangles.Text = "Draw Selection Rectangles";
            chkDrawSelectionRectangles.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkDrawSelectionRectangles.CheckedChanged += new System.EventHandler(OnCheckBoxCheckedChanged);
            // 
            // label45
            // 
            label45.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            label45.Location = new System.Drawing.Point(8, 7);
            label45.Name = "label45";
            label45.Size = new System.Drawing.Size(48, 16);
            label45.TabIndex = 107;
            label45.Text = "Colors";
            // 
            // label46
            // 
            label46.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            label46.Location = new System.Drawing.Point(56, 14);
            label46.Name = "label46";
            label46.Size = new System.Drawing.Size(392, 3);
            label46.TabIndex = 108;
            // 
            // label55
            // 
            label55.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label55.Location = new System.Drawing.Point(16, 32);
            label55.Name = "label55";
            label55.Size = new System.Drawing.Size(72, 23);
            label55.TabIndex = 117;
            label55.Text = "Foreground:";
            label55.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fpChartTitleFont
            // 
            fpChartTitleFont.BoldVisible = false;
            fpChartTitleFont.FaceNameVisible = false;
            fpChartTitleFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fpChartTitleFont.FontSizeVisible = false;
            fpChartTitleFont.ItalicVisible = false;
            fpChartTitleFont.Location = new System.Drawing.Point(48, 304);
            fpChartTitleFont.Name = "fpChartTitleFont";
            fpChartTitleFont.SelectedFont = new System.Drawing.Font("Tahoma", 8f);
            fpChartTitleFont.Size = new System.Drawing.Size(296, 24);
            fpChartTitleFont.TabIndex = 23;
            fpChartTitleFont.SelectedFontChanged += new DalleZo.Avalanche.FontPickerControl.SelectedFontChangedEventHandler(OnSelectedFontChanged);
            // 
            // fontPickerDataViewFont
            // 
            fontPickerDataViewFont.BoldVisible = false;
            fontPickerDataViewFont.FaceNameVisible = false;
            fontPickerDataViewFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fontPickerDataViewFont.FontSizeVisible = false;
            fontPickerDataViewFont.ItalicVisible = false;
            fontPickerDataViewFont.Location = new System.Drawing.Point(48, 400);
            fontPickerDataViewFont.Name = "fontPickerDataViewFont";
            fontPickerDataViewFont.SelectedFont = new System.Drawing.Font("Tahoma", 8f);
            fontPickerDataViewFont.Size = new System.Drawing.Size(296, 24);
            fontPickerDataViewFont.TabIndex = 28;
            fontPickerDataViewFont.SelectedFontChanged += new DalleZo.Avalanche.FontPickerControl.SelectedFontChangedEventHandler(OnSelectedFontChanged);
            // 
            // fontPickerFont
            // 
            fontPickerFont.BoldVisible = false;
            fontPickerFont.FaceNameVisible = false;
            fontPickerFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fontPickerFont.FontSizeVisible = false;
            fontPickerFont.ItalicVisible = false;
            fontPickerFont.Location = new System.Drawing.Point(48, 248);
            fontPickerFont.Name = "fontPickerFont";
            fontPickerFont.SelectedFont = new System.Drawing.Font("Tahoma", 8f);
            fontPickerFont.Size = new System.Drawing.Size(296, 24);
            fontPickerFont.TabIndex = 21;
            fontPickerFont.SelectedFontChanged += new DalleZo.Avalanche.FontPickerControl.SelectedFontChangedEventHandler(OnSelectedFontChanged);
            // 
            // tabControl
            // 
            tabControl.Controls.Add(tabSimulationProperties);
            tabControl.Controls.Add(tabPositionPage);
            tabControl.Controls.Add(tabSimulationGrid);
            tabControl.Controls.Add(tabSimulationChart);
            tabControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tabControl.HotTrack = true;
            tabControl.ItemSize = new System.Drawing.Size(76, 18);
            tabControl.Location = new System.Drawing.Point(8, 92);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new System.Drawing.Size(472, 468);
            tabControl.TabIndex = 1;
            // 
            // btnApplyTo
            // 
            btnApplyTo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            btnApplyTo.Location = new System.Drawing.Point(384, 572);
            btnApplyTo.Name = "btnApplyTo";
            btnApplyTo.Size = new System.Drawing.Size(96, 24);
            btnApplyTo.TabIndex = 4;
            btnApplyTo.Text = "Apply";
            btnApplyTo.Click += new System.EventHandler(btnApplyTo_Click);
            // 
            // btnOK
            // 
            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(176, 572);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(96, 24);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.Click += new System.EventHandler(btnOK_Click);
            // 
            // chkHistVolIncludeIncomplete
            // 
            chkHistVolIncludeIncomplete.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            chkHistVolIncludeIncomplete.Checked = true;
            chkHistVolIncludeIncomplete.CheckState = System.Windows.Forms.CheckState.Checked;
            chkHistVolIncludeIncomplete.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chkHistVolIncludeIncomplete.Location = new System.Drawing.Point(341, 298);
            chkHistVolIncludeIncomplete.Name = "chkHistVolIncludeIncomplete";
            chkHistVolIncludeIncomplete.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            chkHistVolIncludeIncomplete.Size = new System.Drawing.Size(88, 24);
            chkHistVolIncludeIncomplete.TabIndex = 189;
            chkHistVolIncludeIncomplete.Text = "Show Partial";
            chkHistVolIncludeIncomplete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // OSPropertyDialog
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            ClientSize = new System.Drawing.Size(490, 608);
            Controls.Add(tabControl);
            Controls.Add(btnApplyTo);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(groupBoxTheme);
            Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "OSPropertyDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "OptionSource Settings";
            groupBoxTheme.ResumeLayout(false);
            tabSimulationProperties.ResumeLayout(false);
            tabSimulationProperties.PerformLayout();
            tabPositionPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(numericUpDownGridLinesWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownAlternateEvery)).EndInit();
            tabSimulationGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(spnGridGridlinesWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(spnGridAlternateRows)).EndInit();
            tabSimulationChart.ResumeLayout(false);
            tabControl.ResumeLayout(false);
            ResumeLayout(false);

        }
    }
}
