/*
 * Edits OptionBoardProperties on two tabs: general colours, font and strike options, and the
 * column lists. setData fills the controls and splits each field list into an available and a
 * selected list box; the call and put columns share one pair of list boxes, cbSpecificSet picks
 * which set is on screen, and myCallsFields and myPutsFields hold both sets between switches.
 * getData builds a new OptionBoardProperties from the controls and those collections. OK and Apply
 * first save the set on screen, then pass their first popup entry to OnApplyTo, which calls
 * ApplyTo with the level looked up in myMenuToEnvMap; the other popup entries choose wider levels.
 * setData has to run before getData, since it creates the collections getData copies.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using UtilityLibrary;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.OptionBoard
{
	/// <summary>
	/// Summary description for OptionBoardPropertiesDialog.
	/// </summary>
	public class OptionBoardPropertiesDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		
		/// <summary>
		/// Public and read directly by OnApplyTo as the third ApplyTo argument.
		/// </summary>
		public System.Windows.Forms.CheckBox chkChangeDefault;
		private PopupButton btnOK;
		private PopupButton btnApply;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TabControl myPropertyTabs;
		private System.Windows.Forms.TabPage tpGeneral;
		private System.Windows.Forms.TabPage tpColumns;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkShowAllRows;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown udRowsToDisplay;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox comboBoxDirectionPaintObjectName;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.ComboBox comboBoxDirectionFlashObjectName;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBoxHighlightProps;
		private System.Windows.Forms.GroupBox groupBoxCellProps;
		private System.Windows.Forms.GroupBox groupBoxTextProps;
		private System.Windows.Forms.GroupBox groupBoxGridlinesProps;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.ListBox lbAvailableCommon;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ListBox lbSelectedCommon;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ListBox lbSelectedSpecific;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.ListBox lbAvailableSpecific;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Button btnCommonAdd;
		private System.Windows.Forms.Button btnCommonRemove;
		private System.Windows.Forms.Button btnCommonMoveUp;
		private System.Windows.Forms.Button btnCommonMoveDown;
		private System.Windows.Forms.Button btnSpecificMoveDown;
		private System.Windows.Forms.Button btnSpecificMoveUp;
		private System.Windows.Forms.Button btnSpecificRemove;
		private System.Windows.Forms.Button btnSpecificAdd;
		private System.Windows.Forms.ComboBox cbSpecificSet;
		private System.Windows.Forms.CheckBox chkHideScrollbar;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerBackgroundColor;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerTextColor;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerSelBackgroundColor;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerSelTextColor;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionZero;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionDown;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionUp;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerGridLinesColor;
		private FontPickerControl fontPickerFont;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label label23;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerMatchingBackgroundColor;
		/// <summary>
		/// The saved call and put column sets; whichever set is on screen may be newer in
		/// lbSelectedSpecific until SaveSpecificFields runs.
		/// </summary>
		private DisplayFieldsCollection myCallsFields;
		private DisplayFieldsCollection myPutsFields;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.ComboBox comboBoxDirectionNewHLObjectName;
		private System.Windows.Forms.Label label24;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerLessCurrentText;
		/// <summary>
		/// No control edits this list: setData copies it in and getData copies it out unchanged.
		/// </summary>
		private DisplayFieldsCollection myUnderlyerFields;
		Hashtable myMenuToEnvMap = new Hashtable();

		/// <summary>
		/// InitializeComponent has to come first so the buttons exist; each button then gets its
		/// own array of new MenuItems from a second walk of the levels.
		/// </summary>
		public OptionBoardPropertiesDialog(Form parent)
		{
			InitializeComponent();
			this.btnOK.PopupItems = GetApplyToMenuItems(parent);
			btnApply.PopupItems = GetApplyToMenuItems(parent);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if( disposing && (components != null) )
			{
				components.Dispose();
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
			this.chkChangeDefault = new System.Windows.Forms.CheckBox();
			this.btnOK = new DalleZo.Avalanche.PopupButton();
			this.btnApply = new DalleZo.Avalanche.PopupButton();
			this.btnCancel = new System.Windows.Forms.Button();
			this.myPropertyTabs = new System.Windows.Forms.TabControl();
			this.tpGeneral = new System.Windows.Forms.TabPage();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.colorPickerMatchingBackgroundColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label23 = new System.Windows.Forms.Label();
			this.groupBoxGridlinesProps = new System.Windows.Forms.GroupBox();
			this.colorPickerGridLinesColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label16 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkShowAllRows = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.udRowsToDisplay = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label21 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.comboBoxDirectionNewHLObjectName = new System.Windows.Forms.ComboBox();
			this.colorPickerDirectionZero = new UtilityLibrary.Old.EnhancedColorPicker();
			this.colorPickerDirectionDown = new UtilityLibrary.Old.EnhancedColorPicker();
			this.colorPickerDirectionUp = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label13 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.comboBoxDirectionPaintObjectName = new System.Windows.Forms.ComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.comboBoxDirectionFlashObjectName = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.chkHideScrollbar = new System.Windows.Forms.CheckBox();
			this.groupBoxHighlightProps = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.colorPickerSelBackgroundColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label7 = new System.Windows.Forms.Label();
			this.colorPickerSelTextColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.groupBoxCellProps = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.colorPickerBackgroundColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label9 = new System.Windows.Forms.Label();
			this.colorPickerTextColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.groupBoxTextProps = new System.Windows.Forms.GroupBox();
			this.fontPickerFont = new FontPickerControl();
			this.label10 = new System.Windows.Forms.Label();
			this.tpColumns = new System.Windows.Forms.TabPage();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.btnSpecificMoveDown = new System.Windows.Forms.Button();
			this.btnSpecificMoveUp = new System.Windows.Forms.Button();
			this.label11 = new System.Windows.Forms.Label();
			this.lbSelectedSpecific = new System.Windows.Forms.ListBox();
			this.label19 = new System.Windows.Forms.Label();
			this.btnSpecificRemove = new System.Windows.Forms.Button();
			this.btnSpecificAdd = new System.Windows.Forms.Button();
			this.lbAvailableSpecific = new System.Windows.Forms.ListBox();
			this.cbSpecificSet = new System.Windows.Forms.ComboBox();
			this.label20 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.btnCommonMoveDown = new System.Windows.Forms.Button();
			this.btnCommonMoveUp = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.lbSelectedCommon = new System.Windows.Forms.ListBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btnCommonRemove = new System.Windows.Forms.Button();
			this.btnCommonAdd = new System.Windows.Forms.Button();
			this.lbAvailableCommon = new System.Windows.Forms.ListBox();
			this.label24 = new System.Windows.Forms.Label();
			this.colorPickerLessCurrentText = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myPropertyTabs.SuspendLayout();
			this.tpGeneral.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBoxGridlinesProps.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udRowsToDisplay)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBoxHighlightProps.SuspendLayout();
			this.groupBoxCellProps.SuspendLayout();
			this.groupBoxTextProps.SuspendLayout();
			this.tpColumns.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// chkChangeDefault
			// 
			this.chkChangeDefault.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.chkChangeDefault.Location = new System.Drawing.Point(16, 448);
			this.chkChangeDefault.Name = "chkChangeDefault";
			this.chkChangeDefault.Size = new System.Drawing.Size(208, 24);
			this.chkChangeDefault.TabIndex = 30;
			this.chkChangeDefault.Text = "Use these settings for new windows";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(48, 480);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 24);
			this.btnOK.TabIndex = 31;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// btnApply
			// 
			this.btnApply.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnApply.Location = new System.Drawing.Point(256, 480);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(96, 24);
			this.btnApply.TabIndex = 33;
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.OnApplyClick);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(152, 480);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 24);
			this.btnCancel.TabIndex = 32;
			this.btnCancel.Text = "Cancel";
			// 
			// myPropertyTabs
			// 
			this.myPropertyTabs.Controls.Add(this.tpGeneral);
			this.myPropertyTabs.Controls.Add(this.tpColumns);
			this.myPropertyTabs.Location = new System.Drawing.Point(8, 8);
			this.myPropertyTabs.Name = "myPropertyTabs";
			this.myPropertyTabs.SelectedIndex = 0;
			this.myPropertyTabs.Size = new System.Drawing.Size(376, 432);
			this.myPropertyTabs.TabIndex = 1;
			// 
			// tpGeneral
			// 
			this.tpGeneral.Controls.Add(this.groupBox6);
			this.tpGeneral.Controls.Add(this.groupBoxGridlinesProps);
			this.tpGeneral.Controls.Add(this.groupBox1);
			this.tpGeneral.Controls.Add(this.groupBox4);
			this.tpGeneral.Controls.Add(this.groupBox2);
			this.tpGeneral.Controls.Add(this.groupBoxHighlightProps);
			this.tpGeneral.Controls.Add(this.groupBoxCellProps);
			this.tpGeneral.Controls.Add(this.groupBoxTextProps);
			this.tpGeneral.Location = new System.Drawing.Point(4, 22);
			this.tpGeneral.Name = "tpGeneral";
			this.tpGeneral.Size = new System.Drawing.Size(368, 406);
			this.tpGeneral.TabIndex = 0;
			this.tpGeneral.Text = "General";
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.colorPickerMatchingBackgroundColor);
			this.groupBox6.Controls.Add(this.label23);
			this.groupBox6.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBox6.Location = new System.Drawing.Point(8, 112);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(352, 48);
			this.groupBox6.TabIndex = 6;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "At the Money Strikes";
			// 
			// colorPickerMatchingBackgroundColor
			// 
			this.colorPickerMatchingBackgroundColor.BackColor = System.Drawing.Color.White;
			this.colorPickerMatchingBackgroundColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerMatchingBackgroundColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerMatchingBackgroundColor.DroppedDown = false;
			this.colorPickerMatchingBackgroundColor.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerMatchingBackgroundColor.Is3DArrowButton = true;
			this.colorPickerMatchingBackgroundColor.Is3DColorDropDown = true;
			this.colorPickerMatchingBackgroundColor.Location = new System.Drawing.Point(248, 16);
			this.colorPickerMatchingBackgroundColor.Name = "colorPickerMatchingBackgroundColor";
			this.colorPickerMatchingBackgroundColor.Selectable = true;
			this.colorPickerMatchingBackgroundColor.ShowAlphaSlider = false;
			this.colorPickerMatchingBackgroundColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerMatchingBackgroundColor.TabIndex = 7;
			// 
			// label23
			// 
			this.label23.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label23.Location = new System.Drawing.Point(176, 19);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(72, 16);
			this.label23.TabIndex = 24;
			this.label23.Text = "Background:";
			this.label23.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBoxGridlinesProps
			// 
			this.groupBoxGridlinesProps.Controls.Add(this.colorPickerGridLinesColor);
			this.groupBoxGridlinesProps.Controls.Add(this.label16);
			this.groupBoxGridlinesProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBoxGridlinesProps.Location = new System.Drawing.Point(184, 304);
			this.groupBoxGridlinesProps.Name = "groupBoxGridlinesProps";
			this.groupBoxGridlinesProps.Size = new System.Drawing.Size(176, 48);
			this.groupBoxGridlinesProps.TabIndex = 19;
			this.groupBoxGridlinesProps.TabStop = false;
			this.groupBoxGridlinesProps.Text = "Gridlines";
			// 
			// colorPickerGridLinesColor
			// 
			this.colorPickerGridLinesColor.BackColor = System.Drawing.Color.White;
			this.colorPickerGridLinesColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerGridLinesColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerGridLinesColor.DroppedDown = false;
			this.colorPickerGridLinesColor.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerGridLinesColor.Is3DArrowButton = true;
			this.colorPickerGridLinesColor.Is3DColorDropDown = true;
			this.colorPickerGridLinesColor.Location = new System.Drawing.Point(72, 16);
			this.colorPickerGridLinesColor.Name = "colorPickerGridLinesColor";
			this.colorPickerGridLinesColor.Selectable = true;
			this.colorPickerGridLinesColor.ShowAlphaSlider = false;
			this.colorPickerGridLinesColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerGridLinesColor.TabIndex = 20;
			// 
			// label16
			// 
			this.label16.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label16.Location = new System.Drawing.Point(8, 16);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(56, 23);
			this.label16.TabIndex = 3;
			this.label16.Text = "Color:";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkShowAllRows);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.udRowsToDisplay);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBox1.Location = new System.Drawing.Point(8, 352);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(352, 48);
			this.groupBox1.TabIndex = 21;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Strikes";
			// 
			// chkShowAllRows
			// 
			this.chkShowAllRows.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.chkShowAllRows.Location = new System.Drawing.Point(184, 15);
			this.chkShowAllRows.Name = "chkShowAllRows";
			this.chkShowAllRows.Size = new System.Drawing.Size(152, 24);
			this.chkShowAllRows.TabIndex = 23;
			this.chkShowAllRows.Text = "Show All Available Strikes";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label3.Location = new System.Drawing.Point(120, 15);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 24);
			this.label3.TabIndex = 2;
			this.label3.Text = "Strikes";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// udRowsToDisplay
			// 
			this.udRowsToDisplay.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.udRowsToDisplay.Location = new System.Drawing.Point(64, 17);
			this.udRowsToDisplay.Minimum = new decimal(new int[] {
																									 5,
																									 0,
																									 0,
																									 0});
			this.udRowsToDisplay.Name = "udRowsToDisplay";
			this.udRowsToDisplay.Size = new System.Drawing.Size(48, 21);
			this.udRowsToDisplay.TabIndex = 22;
			this.udRowsToDisplay.Value = new decimal(new int[] {
																													 5,
																													 0,
																													 0,
																													 0});
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label1.Location = new System.Drawing.Point(16, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 15);
			this.label1.TabIndex = 0;
			this.label1.Text = "Show";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.label21);
			this.groupBox4.Controls.Add(this.label22);
			this.groupBox4.Controls.Add(this.comboBoxDirectionNewHLObjectName);
			this.groupBox4.Controls.Add(this.colorPickerDirectionZero);
			this.groupBox4.Controls.Add(this.colorPickerDirectionDown);
			this.groupBox4.Controls.Add(this.colorPickerDirectionUp);
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this.label15);
			this.groupBox4.Controls.Add(this.label14);
			this.groupBox4.Controls.Add(this.label18);
			this.groupBox4.Controls.Add(this.label8);
			this.groupBox4.Controls.Add(this.comboBoxDirectionPaintObjectName);
			this.groupBox4.Controls.Add(this.label12);
			this.groupBox4.Controls.Add(this.label17);
			this.groupBox4.Controls.Add(this.comboBoxDirectionFlashObjectName);
			this.groupBox4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBox4.Location = new System.Drawing.Point(8, 208);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(352, 96);
			this.groupBox4.TabIndex = 11;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Direction";
			// 
			// label21
			// 
			this.label21.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label21.Location = new System.Drawing.Point(160, 66);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(96, 16);
			this.label21.TabIndex = 29;
			this.label21.Text = "vs New High/Low";
			this.label21.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label22
			// 
			this.label22.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label22.Location = new System.Drawing.Point(8, 66);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(56, 16);
			this.label22.TabIndex = 28;
			this.label22.Text = "Highlight";
			this.label22.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxDirectionNewHLObjectName
			// 
			this.comboBoxDirectionNewHLObjectName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDirectionNewHLObjectName.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.comboBoxDirectionNewHLObjectName.Items.AddRange(new object[] {
																																					"(none)",
																																					"Whole Row",
																																					"High/Low"});
			this.comboBoxDirectionNewHLObjectName.Location = new System.Drawing.Point(64, 64);
			this.comboBoxDirectionNewHLObjectName.Name = "comboBoxDirectionNewHLObjectName";
			this.comboBoxDirectionNewHLObjectName.Size = new System.Drawing.Size(88, 21);
			this.comboBoxDirectionNewHLObjectName.TabIndex = 14;
			// 
			// colorPickerDirectionZero
			// 
			this.colorPickerDirectionZero.BackColor = System.Drawing.Color.White;
			this.colorPickerDirectionZero.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerDirectionZero.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerDirectionZero.DroppedDown = false;
			this.colorPickerDirectionZero.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerDirectionZero.Is3DArrowButton = true;
			this.colorPickerDirectionZero.Is3DColorDropDown = true;
			this.colorPickerDirectionZero.Location = new System.Drawing.Point(304, 40);
			this.colorPickerDirectionZero.Name = "colorPickerDirectionZero";
			this.colorPickerDirectionZero.Selectable = true;
			this.colorPickerDirectionZero.ShowAlphaSlider = false;
			this.colorPickerDirectionZero.Size = new System.Drawing.Size(40, 23);
			this.colorPickerDirectionZero.TabIndex = 16;
			// 
			// colorPickerDirectionDown
			// 
			this.colorPickerDirectionDown.BackColor = System.Drawing.Color.White;
			this.colorPickerDirectionDown.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerDirectionDown.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerDirectionDown.DroppedDown = false;
			this.colorPickerDirectionDown.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerDirectionDown.Is3DArrowButton = true;
			this.colorPickerDirectionDown.Is3DColorDropDown = true;
			this.colorPickerDirectionDown.Location = new System.Drawing.Point(304, 64);
			this.colorPickerDirectionDown.Name = "colorPickerDirectionDown";
			this.colorPickerDirectionDown.Selectable = true;
			this.colorPickerDirectionDown.ShowAlphaSlider = false;
			this.colorPickerDirectionDown.Size = new System.Drawing.Size(40, 23);
			this.colorPickerDirectionDown.TabIndex = 17;
			// 
			// colorPickerDirectionUp
			// 
			this.colorPickerDirectionUp.BackColor = System.Drawing.Color.White;
			this.colorPickerDirectionUp.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerDirectionUp.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerDirectionUp.DroppedDown = false;
			this.colorPickerDirectionUp.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerDirectionUp.Is3DArrowButton = true;
			this.colorPickerDirectionUp.Is3DColorDropDown = true;
			this.colorPickerDirectionUp.Location = new System.Drawing.Point(304, 16);
			this.colorPickerDirectionUp.Name = "colorPickerDirectionUp";
			this.colorPickerDirectionUp.Selectable = true;
			this.colorPickerDirectionUp.ShowAlphaSlider = false;
			this.colorPickerDirectionUp.Size = new System.Drawing.Size(40, 23);
			this.colorPickerDirectionUp.TabIndex = 15;
			// 
			// label13
			// 
			this.label13.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label13.Location = new System.Drawing.Point(272, 42);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(38, 16);
			this.label13.TabIndex = 27;
			this.label13.Text = "Zero";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label15
			// 
			this.label15.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label15.Location = new System.Drawing.Point(272, 66);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(38, 16);
			this.label15.TabIndex = 25;
			this.label15.Text = "Down";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label14
			// 
			this.label14.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label14.Location = new System.Drawing.Point(272, 18);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(38, 16);
			this.label14.TabIndex = 24;
			this.label14.Text = "Up";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label18
			// 
			this.label18.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label18.Location = new System.Drawing.Point(160, 18);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(80, 16);
			this.label18.TabIndex = 22;
			this.label18.Text = "vs Net Change";
			this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label8.Location = new System.Drawing.Point(8, 18);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(32, 16);
			this.label8.TabIndex = 21;
			this.label8.Text = "Color";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxDirectionPaintObjectName
			// 
			this.comboBoxDirectionPaintObjectName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDirectionPaintObjectName.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.comboBoxDirectionPaintObjectName.Items.AddRange(new object[] {
																																					"(none)",
																																					"Whole Row",
																																					"Symbol",
																																					"Last"});
			this.comboBoxDirectionPaintObjectName.Location = new System.Drawing.Point(64, 16);
			this.comboBoxDirectionPaintObjectName.Name = "comboBoxDirectionPaintObjectName";
			this.comboBoxDirectionPaintObjectName.Size = new System.Drawing.Size(88, 21);
			this.comboBoxDirectionPaintObjectName.TabIndex = 12;
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label12.Location = new System.Drawing.Point(160, 42);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(80, 16);
			this.label12.TabIndex = 4;
			this.label12.Text = "vs Last Change";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label17
			// 
			this.label17.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label17.Location = new System.Drawing.Point(8, 42);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(32, 16);
			this.label17.TabIndex = 3;
			this.label17.Text = "Flash";
			this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxDirectionFlashObjectName
			// 
			this.comboBoxDirectionFlashObjectName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDirectionFlashObjectName.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.comboBoxDirectionFlashObjectName.Items.AddRange(new object[] {
																																					"(none)",
																																					"Whole Row",
																																					"Symbol",
																																					"Last"});
			this.comboBoxDirectionFlashObjectName.Location = new System.Drawing.Point(64, 40);
			this.comboBoxDirectionFlashObjectName.Name = "comboBoxDirectionFlashObjectName";
			this.comboBoxDirectionFlashObjectName.Size = new System.Drawing.Size(88, 21);
			this.comboBoxDirectionFlashObjectName.TabIndex = 13;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.chkHideScrollbar);
			this.groupBox2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBox2.Location = new System.Drawing.Point(8, 304);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(172, 48);
			this.groupBox2.TabIndex = 17;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Scrollbar";
			// 
			// chkHideScrollbar
			// 
			this.chkHideScrollbar.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.chkHideScrollbar.Location = new System.Drawing.Point(24, 16);
			this.chkHideScrollbar.Name = "chkHideScrollbar";
			this.chkHideScrollbar.Size = new System.Drawing.Size(136, 24);
			this.chkHideScrollbar.TabIndex = 18;
			this.chkHideScrollbar.Text = "Always Hide Scrollbar";
			// 
			// groupBoxHighlightProps
			// 
			this.groupBoxHighlightProps.Controls.Add(this.label6);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerSelBackgroundColor);
			this.groupBoxHighlightProps.Controls.Add(this.label7);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerSelTextColor);
			this.groupBoxHighlightProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBoxHighlightProps.Location = new System.Drawing.Point(8, 160);
			this.groupBoxHighlightProps.Name = "groupBoxHighlightProps";
			this.groupBoxHighlightProps.Size = new System.Drawing.Size(352, 48);
			this.groupBoxHighlightProps.TabIndex = 8;
			this.groupBoxHighlightProps.TabStop = false;
			this.groupBoxHighlightProps.Text = "Selection";
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label6.Location = new System.Drawing.Point(160, 19);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(88, 16);
			this.label6.TabIndex = 28;
			this.label6.Text = "Background:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerSelBackgroundColor
			// 
			this.colorPickerSelBackgroundColor.BackColor = System.Drawing.Color.White;
			this.colorPickerSelBackgroundColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerSelBackgroundColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerSelBackgroundColor.DroppedDown = false;
			this.colorPickerSelBackgroundColor.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerSelBackgroundColor.Is3DArrowButton = true;
			this.colorPickerSelBackgroundColor.Is3DColorDropDown = true;
			this.colorPickerSelBackgroundColor.Location = new System.Drawing.Point(248, 16);
			this.colorPickerSelBackgroundColor.Name = "colorPickerSelBackgroundColor";
			this.colorPickerSelBackgroundColor.Selectable = true;
			this.colorPickerSelBackgroundColor.ShowAlphaSlider = false;
			this.colorPickerSelBackgroundColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerSelBackgroundColor.TabIndex = 10;
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label7.Location = new System.Drawing.Point(48, 19);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(40, 16);
			this.label7.TabIndex = 27;
			this.label7.Text = "Text:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerSelTextColor
			// 
			this.colorPickerSelTextColor.BackColor = System.Drawing.Color.White;
			this.colorPickerSelTextColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerSelTextColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerSelTextColor.DroppedDown = false;
			this.colorPickerSelTextColor.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerSelTextColor.Is3DArrowButton = true;
			this.colorPickerSelTextColor.Is3DColorDropDown = true;
			this.colorPickerSelTextColor.Location = new System.Drawing.Point(96, 16);
			this.colorPickerSelTextColor.Name = "colorPickerSelTextColor";
			this.colorPickerSelTextColor.Selectable = true;
			this.colorPickerSelTextColor.ShowAlphaSlider = false;
			this.colorPickerSelTextColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerSelTextColor.TabIndex = 9;
			// 
			// groupBoxCellProps
			// 
			this.groupBoxCellProps.Controls.Add(this.label24);
			this.groupBoxCellProps.Controls.Add(this.colorPickerLessCurrentText);
			this.groupBoxCellProps.Controls.Add(this.label2);
			this.groupBoxCellProps.Controls.Add(this.colorPickerBackgroundColor);
			this.groupBoxCellProps.Controls.Add(this.label9);
			this.groupBoxCellProps.Controls.Add(this.colorPickerTextColor);
			this.groupBoxCellProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBoxCellProps.Location = new System.Drawing.Point(8, 64);
			this.groupBoxCellProps.Name = "groupBoxCellProps";
			this.groupBoxCellProps.Size = new System.Drawing.Size(352, 48);
			this.groupBoxCellProps.TabIndex = 3;
			this.groupBoxCellProps.TabStop = false;
			this.groupBoxCellProps.Text = "Cell Colors";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label2.Location = new System.Drawing.Point(88, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.TabIndex = 24;
			this.label2.Text = "Background:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerBackgroundColor
			// 
			this.colorPickerBackgroundColor.BackColor = System.Drawing.Color.White;
			this.colorPickerBackgroundColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerBackgroundColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerBackgroundColor.DroppedDown = false;
			this.colorPickerBackgroundColor.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerBackgroundColor.Is3DArrowButton = true;
			this.colorPickerBackgroundColor.Is3DColorDropDown = true;
			this.colorPickerBackgroundColor.Location = new System.Drawing.Point(160, 16);
			this.colorPickerBackgroundColor.Name = "colorPickerBackgroundColor";
			this.colorPickerBackgroundColor.Selectable = true;
			this.colorPickerBackgroundColor.ShowAlphaSlider = false;
			this.colorPickerBackgroundColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerBackgroundColor.TabIndex = 5;
			// 
			// label9
			// 
			this.label9.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label9.Location = new System.Drawing.Point(8, 16);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 16);
			this.label9.TabIndex = 23;
			this.label9.Text = "Text:";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerTextColor
			// 
			this.colorPickerTextColor.BackColor = System.Drawing.Color.White;
			this.colorPickerTextColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerTextColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.colorPickerTextColor.DroppedDown = false;
			this.colorPickerTextColor.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerTextColor.Is3DArrowButton = true;
			this.colorPickerTextColor.Is3DColorDropDown = true;
			this.colorPickerTextColor.Location = new System.Drawing.Point(48, 16);
			this.colorPickerTextColor.Name = "colorPickerTextColor";
			this.colorPickerTextColor.Selectable = true;
			this.colorPickerTextColor.ShowAlphaSlider = false;
			this.colorPickerTextColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerTextColor.TabIndex = 4;
			// 
			// groupBoxTextProps
			// 
			this.groupBoxTextProps.Controls.Add(this.fontPickerFont);
			this.groupBoxTextProps.Controls.Add(this.label10);
			this.groupBoxTextProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBoxTextProps.Location = new System.Drawing.Point(8, 8);
			this.groupBoxTextProps.Name = "groupBoxTextProps";
			this.groupBoxTextProps.Size = new System.Drawing.Size(352, 56);
			this.groupBoxTextProps.TabIndex = 1;
			this.groupBoxTextProps.TabStop = false;
			this.groupBoxTextProps.Text = "Text properties";
			// 
			// fontPickerFont
			// 
			this.fontPickerFont.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.fontPickerFont.Location = new System.Drawing.Point(88, 24);
			this.fontPickerFont.Name = "fontPickerFont";
			this.fontPickerFont.SelectedFont = new System.Drawing.Font("Tahoma", 8F);
			this.fontPickerFont.Size = new System.Drawing.Size(248, 24);
			this.fontPickerFont.TabIndex = 2;
			// 
			// label10
			// 
			this.label10.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label10.Location = new System.Drawing.Point(48, 24);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(32, 23);
			this.label10.TabIndex = 7;
			this.label10.Text = "Font:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tpColumns
			// 
			this.tpColumns.Controls.Add(this.groupBox5);
			this.tpColumns.Controls.Add(this.groupBox3);
			this.tpColumns.Location = new System.Drawing.Point(4, 22);
			this.tpColumns.Name = "tpColumns";
			this.tpColumns.Size = new System.Drawing.Size(368, 406);
			this.tpColumns.TabIndex = 1;
			this.tpColumns.Text = "Columns";
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.btnSpecificMoveDown);
			this.groupBox5.Controls.Add(this.btnSpecificMoveUp);
			this.groupBox5.Controls.Add(this.label11);
			this.groupBox5.Controls.Add(this.lbSelectedSpecific);
			this.groupBox5.Controls.Add(this.label19);
			this.groupBox5.Controls.Add(this.btnSpecificRemove);
			this.groupBox5.Controls.Add(this.btnSpecificAdd);
			this.groupBox5.Controls.Add(this.lbAvailableSpecific);
			this.groupBox5.Controls.Add(this.cbSpecificSet);
			this.groupBox5.Controls.Add(this.label20);
			this.groupBox5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBox5.Location = new System.Drawing.Point(8, 192);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(352, 208);
			this.groupBox5.TabIndex = 2;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Instrument-specific Columns";
			// 
			// btnSpecificMoveDown
			// 
			this.btnSpecificMoveDown.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnSpecificMoveDown.Location = new System.Drawing.Point(296, 104);
			this.btnSpecificMoveDown.Name = "btnSpecificMoveDown";
			this.btnSpecificMoveDown.Size = new System.Drawing.Size(48, 24);
			this.btnSpecificMoveDown.TabIndex = 9;
			this.btnSpecificMoveDown.Text = "Down";
			this.btnSpecificMoveDown.Click += new System.EventHandler(this.btnSpecificMoveDown_Click);
			// 
			// btnSpecificMoveUp
			// 
			this.btnSpecificMoveUp.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnSpecificMoveUp.Location = new System.Drawing.Point(296, 72);
			this.btnSpecificMoveUp.Name = "btnSpecificMoveUp";
			this.btnSpecificMoveUp.Size = new System.Drawing.Size(48, 24);
			this.btnSpecificMoveUp.TabIndex = 8;
			this.btnSpecificMoveUp.Text = "Up";
			this.btnSpecificMoveUp.Click += new System.EventHandler(this.btnSpecificMoveUp_Click);
			// 
			// label11
			// 
			this.label11.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label11.Location = new System.Drawing.Point(184, 24);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(88, 16);
			this.label11.TabIndex = 7;
			this.label11.Text = "Selected";
			// 
			// lbSelectedSpecific
			// 
			this.lbSelectedSpecific.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lbSelectedSpecific.Location = new System.Drawing.Point(184, 40);
			this.lbSelectedSpecific.Name = "lbSelectedSpecific";
			this.lbSelectedSpecific.Size = new System.Drawing.Size(104, 121);
			this.lbSelectedSpecific.TabIndex = 6;
			this.lbSelectedSpecific.DoubleClick += new System.EventHandler(this.lbSelectedSpecific_DoubleClick);
			// 
			// label19
			// 
			this.label19.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label19.Location = new System.Drawing.Point(8, 24);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(88, 16);
			this.label19.TabIndex = 5;
			this.label19.Text = "Available";
			// 
			// btnSpecificRemove
			// 
			this.btnSpecificRemove.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnSpecificRemove.Location = new System.Drawing.Point(120, 72);
			this.btnSpecificRemove.Name = "btnSpecificRemove";
			this.btnSpecificRemove.Size = new System.Drawing.Size(56, 24);
			this.btnSpecificRemove.TabIndex = 2;
			this.btnSpecificRemove.Text = "Remove";
			this.btnSpecificRemove.Click += new System.EventHandler(this.btnSpecificRemove_Click);
			// 
			// btnSpecificAdd
			// 
			this.btnSpecificAdd.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnSpecificAdd.Location = new System.Drawing.Point(120, 40);
			this.btnSpecificAdd.Name = "btnSpecificAdd";
			this.btnSpecificAdd.Size = new System.Drawing.Size(56, 24);
			this.btnSpecificAdd.TabIndex = 1;
			this.btnSpecificAdd.Text = "Add";
			this.btnSpecificAdd.Click += new System.EventHandler(this.btnSpecificAdd_Click);
			// 
			// lbAvailableSpecific
			// 
			this.lbAvailableSpecific.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lbAvailableSpecific.Location = new System.Drawing.Point(8, 40);
			this.lbAvailableSpecific.Name = "lbAvailableSpecific";
			this.lbAvailableSpecific.Size = new System.Drawing.Size(104, 121);
			this.lbAvailableSpecific.Sorted = true;
			this.lbAvailableSpecific.TabIndex = 0;
			this.lbAvailableSpecific.DoubleClick += new System.EventHandler(this.lbAvailableSpecific_DoubleClick);
			// 
			// cbSpecificSet
			// 
			this.cbSpecificSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSpecificSet.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbSpecificSet.Items.AddRange(new object[] {
																											 "Calls",
																											 "Puts"});
			this.cbSpecificSet.Location = new System.Drawing.Point(184, 176);
			this.cbSpecificSet.Name = "cbSpecificSet";
			this.cbSpecificSet.Size = new System.Drawing.Size(120, 21);
			this.cbSpecificSet.TabIndex = 10;
			// 
			// label20
			// 
			this.label20.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label20.Location = new System.Drawing.Point(56, 178);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(112, 16);
			this.label20.TabIndex = 6;
			this.label20.Text = "Columns Apply To:";
			this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.btnCommonMoveDown);
			this.groupBox3.Controls.Add(this.btnCommonMoveUp);
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Controls.Add(this.lbSelectedCommon);
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Controls.Add(this.btnCommonRemove);
			this.groupBox3.Controls.Add(this.btnCommonAdd);
			this.groupBox3.Controls.Add(this.lbAvailableCommon);
			this.groupBox3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupBox3.Location = new System.Drawing.Point(8, 8);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(352, 176);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Common Columns";
			// 
			// btnCommonMoveDown
			// 
			this.btnCommonMoveDown.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnCommonMoveDown.Location = new System.Drawing.Point(296, 104);
			this.btnCommonMoveDown.Name = "btnCommonMoveDown";
			this.btnCommonMoveDown.Size = new System.Drawing.Size(48, 24);
			this.btnCommonMoveDown.TabIndex = 9;
			this.btnCommonMoveDown.Text = "Down";
			this.btnCommonMoveDown.Click += new System.EventHandler(this.btnCommonMoveDown_Click);
			// 
			// btnCommonMoveUp
			// 
			this.btnCommonMoveUp.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnCommonMoveUp.Location = new System.Drawing.Point(296, 72);
			this.btnCommonMoveUp.Name = "btnCommonMoveUp";
			this.btnCommonMoveUp.Size = new System.Drawing.Size(48, 24);
			this.btnCommonMoveUp.TabIndex = 8;
			this.btnCommonMoveUp.Text = "Up";
			this.btnCommonMoveUp.Click += new System.EventHandler(this.btnCommonMoveUp_Click);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label5.Location = new System.Drawing.Point(184, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 16);
			this.label5.TabIndex = 7;
			this.label5.Text = "Selected";
			// 
			// lbSelectedCommon
			// 
			this.lbSelectedCommon.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lbSelectedCommon.Location = new System.Drawing.Point(184, 40);
			this.lbSelectedCommon.Name = "lbSelectedCommon";
			this.lbSelectedCommon.Size = new System.Drawing.Size(104, 121);
			this.lbSelectedCommon.TabIndex = 6;
			this.lbSelectedCommon.DoubleClick += new System.EventHandler(this.lbSelectedCommon_DoubleClick);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label4.Location = new System.Drawing.Point(8, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 16);
			this.label4.TabIndex = 5;
			this.label4.Text = "Available";
			// 
			// btnCommonRemove
			// 
			this.btnCommonRemove.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnCommonRemove.Location = new System.Drawing.Point(120, 72);
			this.btnCommonRemove.Name = "btnCommonRemove";
			this.btnCommonRemove.Size = new System.Drawing.Size(56, 24);
			this.btnCommonRemove.TabIndex = 2;
			this.btnCommonRemove.Text = "Remove";
			this.btnCommonRemove.Click += new System.EventHandler(this.btnCommonRemove_Click);
			// 
			// btnCommonAdd
			// 
			this.btnCommonAdd.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btnCommonAdd.Location = new System.Drawing.Point(120, 40);
			this.btnCommonAdd.Name = "btnCommonAdd";
			this.btnCommonAdd.Size = new System.Drawing.Size(56, 24);
			this.btnCommonAdd.TabIndex = 1;
			this.btnCommonAdd.Text = "Add";
			this.btnCommonAdd.Click += new System.EventHandler(this.btnCommonAdd_Click);
			// 
			// lbAvailableCommon
			// 
			this.lbAvailableCommon.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lbAvailableCommon.Location = new System.Drawing.Point(8, 40);
			this.lbAvailableCommon.Name = "lbAvailableCommon";
			this.lbAvailableCommon.Size = new System.Drawing.Size(104, 121);
			this.lbAvailableCommon.Sorted = true;
			this.lbAvailableCommon.TabIndex = 0;
			this.lbAvailableCommon.DoubleClick += new System.EventHandler(this.lbAvailableCommon_DoubleClick);
			// 
			// label24
			// 
			this.label24.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label24.Location = new System.Drawing.Point(200, 16);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(104, 16);
			this.label24.TabIndex = 26;
			this.label24.Text = "Less Current Text:";
			this.label24.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerLessCurrentText
			// 
			this.colorPickerLessCurrentText.BackColor = System.Drawing.Color.White;
			this.colorPickerLessCurrentText.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerLessCurrentText.Color = System.Drawing.Color.Orange;
			this.colorPickerLessCurrentText.DroppedDown = false;
			this.colorPickerLessCurrentText.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.colorPickerLessCurrentText.Is3DArrowButton = true;
			this.colorPickerLessCurrentText.Is3DColorDropDown = true;
			this.colorPickerLessCurrentText.Location = new System.Drawing.Point(304, 16);
			this.colorPickerLessCurrentText.Name = "colorPickerLessCurrentText";
			this.colorPickerLessCurrentText.Selectable = true;
			this.colorPickerLessCurrentText.ShowAlphaSlider = false;
			this.colorPickerLessCurrentText.Size = new System.Drawing.Size(40, 23);
			this.colorPickerLessCurrentText.TabIndex = 25;
			// 
			// OptionBoardPropertiesDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(394, 511);
			this.Controls.Add(this.myPropertyTabs);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.chkChangeDefault);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionBoardPropertiesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Option Board Display Settings";
			this.myPropertyTabs.ResumeLayout(false);
			this.tpGeneral.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBoxGridlinesProps.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udRowsToDisplay)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBoxHighlightProps.ResumeLayout(false);
			this.groupBoxCellProps.ResumeLayout(false);
			this.groupBoxTextProps.ResumeLayout(false);
			this.tpColumns.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		public OptionBoardProperties getData()
		{
			// Each call builds a new object from the current control values.
			OptionBoardProperties data = new OptionBoardProperties();
			
			data.TextFont = fontPickerFont.SelectedFont;
			data.TextColor = colorPickerTextColor.Color;
			data.BackgroundColor = colorPickerBackgroundColor.Color;
			// LessCurrentTextColor feeds the grid's LessRecentBidAskColor in
			// OBDisplayControl.ApplyProperties.
			data.LessCurrentTextColor = colorPickerLessCurrentText.Color;
			// MatchingRowColor is the background OBDisplayControl gives rows matched to the
			// underlyer price.
			data.MatchingRowColor = colorPickerMatchingBackgroundColor.Color;
			data.GridLinesColor = colorPickerGridLinesColor.Color;
			data.SelectionTextColor = colorPickerSelTextColor.Color;
			data.SelectionBackgroundColor = colorPickerSelBackgroundColor.Color;
			data.MovingUpColor = colorPickerDirectionUp.Color;
			data.MovingZeroColor = colorPickerDirectionZero.Color;
			data.MovingDownColor = colorPickerDirectionDown.Color;
			// HideScrollbar, RowsToDisplay and ShowAllRows reach the strike grid through
			// OBDisplayControl.ApplyProperties.
			data.HideScrollbar = chkHideScrollbar.Checked;
			// The control's minimum is 5, so values read back are never below 5.
			data.RowsToDisplay = (int)udRowsToDisplay.Value;
			data.ShowAllRows = chkShowAllRows.Checked;
			// If no item is selected, SelectedIndex is -1 and that is cast into the enum as it
			// stands.
			data.ColorOnChange = (EColorChange)comboBoxDirectionPaintObjectName.SelectedIndex;
			data.FlashOnChange = (EColorChange)comboBoxDirectionFlashObjectName.SelectedIndex;
			// Index order follows the combo items: (none), Whole Row, High/Low.
			data.NewHLOnChange = (EHighLowChange)comboBoxDirectionNewHLObjectName.SelectedIndex;
			// The collections are copied so that later edits in the dialog do not change the
			// returned properties.
			data.UnderlyerFields = new DisplayFieldsCollection(myUnderlyerFields.ToArray());
			// Common columns come from the list box itself rather than a stored collection, since
			// they have only one list pair.
			data.Fields = new DisplayFieldsCollection();
			// The selected list's order becomes the column order of the strike header.
			foreach (DisplayField df2 in lbSelectedCommon.Items)
				data.Fields.Add(df2);
			data.CallsFields = new DisplayFieldsCollection(myCallsFields.ToArray());
			data.PutsFields = new DisplayFieldsCollection(myPutsFields.ToArray());
			// Widths are reset to defaults after the field lists are built.
			data.SetDefaultWidths();
			return data;
		}

		public void setData(OptionBoardProperties data)
		{
			fontPickerFont.SelectedFont = data.TextFont;
			colorPickerTextColor.Color = data.TextColor;
			colorPickerBackgroundColor.Color = data.BackgroundColor;
			colorPickerLessCurrentText.Color = data.LessCurrentTextColor;
			colorPickerMatchingBackgroundColor.Color = data.MatchingRowColor;
			colorPickerGridLinesColor.Color = data.GridLinesColor;
			colorPickerSelTextColor.Color = data.SelectionTextColor;
			colorPickerSelBackgroundColor.Color = data.SelectionBackgroundColor;
			colorPickerDirectionUp.Color = data.MovingUpColor;
			colorPickerDirectionZero.Color = data.MovingZeroColor;
			colorPickerDirectionDown.Color = data.MovingDownColor;
			chkHideScrollbar.Checked = data.HideScrollbar;
			// Setting Value outside the control's range throws, so RowsToDisplay must be at least
			// 5 here.
			udRowsToDisplay.Value = data.RowsToDisplay;
			chkShowAllRows.Checked = data.ShowAllRows;
			// Combo indexes map straight to enum values, so item order must follow EColorChange
			// (and EHighLowChange below). An enum value beyond the item count throws.
			comboBoxDirectionPaintObjectName.SelectedIndex = (int)data.ColorOnChange;
			comboBoxDirectionFlashObjectName.SelectedIndex = (int)data.FlashOnChange;
			comboBoxDirectionNewHLObjectName.SelectedIndex = (int)data.NewHLOnChange;
			myUnderlyerFields = new DisplayFieldsCollection(data.UnderlyerFields.ToArray());

			// Starts from the full global field list and strikes each selected name, so a field
			// appears in exactly one of the available and selected lists.
			DisplayFieldsCollection remainingCommon = new DisplayFieldsCollection(OBDataSource.GlobalDisplayFields);
			foreach (DisplayField df2 in data.Fields) 
			{
				// Removal is by name, so the match against the global list uses Name rather than
				// object identity.
				remainingCommon.Remove(df2.Name);
				lbSelectedCommon.Items.Add(df2);
			}
			// The available list is Sorted and orders what it gets, while the selected list keeps
			// the order of data.Fields.
			foreach (DisplayField df3 in remainingCommon) 
				lbAvailableCommon.Items.Add(df3);
			
			myCallsFields = new DisplayFieldsCollection(data.CallsFields.ToArray());
			myPutsFields = new DisplayFieldsCollection(data.PutsFields.ToArray());
			// The specific lists are built the same way, against InstrumentDisplayFields instead
			// of the global list.
			DisplayFieldsCollection remainingSpecific = new DisplayFieldsCollection(OBDataSource.InstrumentDisplayFields);
			// The specific lists are filled with the call fields to match Calls, the index chosen
			// below; myPutsFields is only shown once the user switches sets.
			foreach (DisplayField df2 in data.CallsFields)
			{
				remainingSpecific.Remove(df2.Name);
				lbSelectedSpecific.Items.Add(df2);
			}
			foreach (DisplayField df3 in remainingSpecific)
				lbAvailableSpecific.Items.Add(df3);
			
			// The handler is detached while the index is set to Calls, so it does not fire and
			// save the freshly loaded call fields over the put fields.
			cbSpecificSet.SelectedIndexChanged -= new System.EventHandler(this.cbSpecificSet_SelectedIndexChanged);
			cbSpecificSet.SelectedIndex = 0;
			cbSpecificSet.SelectedIndexChanged += new System.EventHandler(this.cbSpecificSet_SelectedIndexChanged);
		}

		private MenuItem[] GetApplyToMenuItems(System.Windows.Forms.Form parent)
		{
			ArrayList itemList = new ArrayList();

			AvalancheForm parentForm = parent as AvalancheForm;
			// With no AvalancheForm parent there are no entries, and OK and Apply then skip
			// OnApplyTo.
			if (parentForm == null)
				return new MenuItem[0];
            
			// Walks up from this tab through each ParentEnvironment until one is null, adding one
			// menu entry per level; the first entry is always "This Tab".
			for (AvalancheEnvironmentForms tabEnviron = new TabEnvironment(parentForm); tabEnviron != null; tabEnviron = tabEnviron.ParentEnvironment)
			{
				// Entries read "Apply Settings To " plus each level's name, so the first is "Apply
				// Settings To This Tab".
				MenuItem item = new MenuItem("Apply Settings To " + tabEnviron.AvalancheEnvironmentName, new System.EventHandler(this.OnApplyTo));
				itemList.Add(item);
				// The map keys on the MenuItem, so OnApplyTo can find the environment from the
				// sender. Both buttons call this method, so each adds its own items to the same
				// map.
				myMenuToEnvMap.Add(item, tabEnviron);
			}
            
			// Innermost level first, so index 0 is the level that OK and Apply use.
			return (MenuItem[])itemList.ToArray(typeof(MenuItem));
		}

		private void OnApplyTo(object sender, EventArgs e)
		{
			// A sender not in the map gives null, which is passed to ApplyTo as the level.
			AvalancheEnvironmentForms environ = (AvalancheEnvironmentForms)myMenuToEnvMap[sender];
			// getData runs once per apply and builds new properties, so each handler call gets its
			// own object.
			if (ApplyTo != null)
				ApplyTo.Invoke(environ, getData(), this.chkChangeDefault.Checked);
			// Runs only when OK has focus. The dialog closes with DialogResult.None rather than
			// OK, so a caller testing for OK will not see one.
			if (btnOK.Focused) {
				DialogResult = DialogResult.None;
				Close();
			}
		}

		/// <summary>
		/// Signature of ApplyTo: the level chosen, the properties from getData and the state of
		/// chkChangeDefault.
		/// </summary>
		public delegate void ApplyToHandler(AvalancheEnvironmentForms level, OptionBoardProperties newcp, bool isChangeDefaultChecked);
		public ApplyToHandler ApplyTo;
		/// <summary>
		/// A single-form environment for the dialog's owner, used as the lowest "Apply To" level.
		/// </summary>
		public class TabEnvironment : AvalancheEnvironmentForms
		{
			/// <summary>
			/// The owner form passed to the dialog; the only member of this environment's form set.
			/// </summary>
			private AvalancheForm myParentForm;
			public TabEnvironment(AvalancheForm parentForm) {
				myParentForm = parentForm;
			}
			public DalleZo.Avalanche.PlugIn.AvalancheForm[] FormSet
			{
				get {
					// A new one-element array on every read; ActiveFormSet returns the same thing.
					AvalancheForm[] myforms = new AvalancheForm[1];
					myforms[0] = myParentForm;
					return myforms;
				}
			}
			public DalleZo.Avalanche.PlugIn.AvalancheForm[] ActiveFormSet
			{
				get {
					return this.FormSet;
				}
			}
			public AvalancheEnvironmentForms ParentEnvironment
			{
				get {
					// Returns null when the form's environment is not an
					// AvalancheEnvironmentForms, and that ends the menu walk.
					return myParentForm.AvalancheEnvironment as DalleZo.Avalanche.PlugIn.AvalancheEnvironmentForms;
				}
			}
			public string AvalancheEnvironmentName
			{
				get {
					// A fixed name, used in the menu text built by GetApplyToMenuItems.
					return "This Tab";
				}
			}
		}

		private void OnApplyClick(object sender, EventArgs e)
		{
			// Saves the specific set on screen before applying, since myCallsFields/myPutsFields
			// only pick up edits when the set is switched or saved here.
			SaveSpecificFields(cbSpecificSet.SelectedIndex);
			if (btnApply.PopupItems != null && btnApply.PopupItems.Length > 0)
				OnApplyTo(btnApply.PopupItems[0], new EventArgs());
		}

		private void OnOKClick(object sender, EventArgs e)
		{
			// Same save as Apply; without it, specific column edits made since the last set switch
			// would not reach getData.
			SaveSpecificFields(cbSpecificSet.SelectedIndex);
			if (btnOK.PopupItems != null && btnOK.PopupItems.Length > 0)
				OnApplyTo(btnOK.PopupItems[0], new EventArgs());
		}

		private void btnCommonAdd_Click(object sender, System.EventArgs e)
		{
			if (lbAvailableCommon.SelectedIndex >= 0)
			{
				Object o = lbAvailableCommon.SelectedItem;
				// Moving the object between lists keeps each field in exactly one of the two
				// common lists.
				lbAvailableCommon.Items.Remove(o);
				lbSelectedCommon.Items.Add(o);
				// Selects the item just added at the end of the list so it can be moved right
				// away. Available lists are Sorted, so on remove the last index is not always the
				// item moved back.
				lbSelectedCommon.SelectedIndex = lbSelectedCommon.Items.Count - 1;
			}
		}

		private void lbAvailableCommon_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-click runs the same step as the button, with null sender and args, which the
			// handler does not read.
			btnCommonAdd_Click(null, null);
		}

		private void btnCommonRemove_Click(object sender, System.EventArgs e)
		{
			// Requiring more than one item means the last selected common column cannot be
			// removed, so the list is never empty.
			if (lbSelectedCommon.SelectedIndex >= 0 && lbSelectedCommon.Items.Count > 1)
			{
				Object o = lbSelectedCommon.SelectedItem;
				lbSelectedCommon.Items.Remove(o);
				lbAvailableCommon.Items.Add(o);
				lbAvailableCommon.SelectedIndex = lbAvailableCommon.Items.Count - 1;
			}
		}

		private void lbSelectedCommon_DoubleClick(object sender, System.EventArgs e)
		{
			btnCommonRemove_Click(null, null);
		}

		private void btnCommonMoveUp_Click(object sender, System.EventArgs e)
		{
			int i = lbSelectedCommon.SelectedIndex;
			// Index 0 cannot move up, and -1 (no selection) fails the test as well.
			if (i > 0)
			{
				Object o = lbSelectedCommon.SelectedItem;
				lbSelectedCommon.Items.Remove(o);
				// Remove then Insert at i - 1 swaps the item with its upper neighbour; example: at
				// index 2 it moves to 1 and stays selected.
				lbSelectedCommon.Items.Insert(i - 1, o);
				lbSelectedCommon.SelectedIndex = i - 1;
			}
		}

		private void btnCommonMoveDown_Click(object sender, System.EventArgs e)
		{
			int i = lbSelectedCommon.SelectedIndex;
			// The last item cannot move down; -1 is excluded by the first test.
			if (i >= 0 && i < lbSelectedCommon.Items.Count - 1)
			{
				Object o = lbSelectedCommon.SelectedItem;
				lbSelectedCommon.Items.Remove(o);
				// After removal, Insert at i + 1 places the item below its old lower neighbour: in
				// a four-item list, index 1 goes to 2.
				lbSelectedCommon.Items.Insert(i + 1, o);
				lbSelectedCommon.SelectedIndex = i + 1;
			}
		}

		private void btnSpecificAdd_Click(object sender, System.EventArgs e)
		{
			if (lbAvailableSpecific.SelectedIndex >= 0)
			{
				Object o = lbAvailableSpecific.SelectedItem;
				lbAvailableSpecific.Items.Remove(o);
				lbSelectedSpecific.Items.Add(o);
				// As with the common list, the new item is selected at the bottom of the selected
				// list so Up can move it at once.
				lbSelectedSpecific.SelectedIndex = lbSelectedSpecific.Items.Count - 1;
			}
		}

		private void lbAvailableSpecific_DoubleClick(object sender, System.EventArgs e)
		{
			btnSpecificAdd_Click(null, null);
		}

		private void btnSpecificRemove_Click(object sender, System.EventArgs e)
		{
			// Same rule as common columns: at least one specific column always stays selected in
			// the set on screen.
			if (lbSelectedSpecific.SelectedIndex >= 0 && lbSelectedSpecific.Items.Count > 1)
			{
				Object o = lbSelectedSpecific.SelectedItem;
				lbSelectedSpecific.Items.Remove(o);
				lbAvailableSpecific.Items.Add(o);
				lbAvailableSpecific.SelectedIndex = lbAvailableSpecific.Items.Count - 1;
			}
		}

		private void lbSelectedSpecific_DoubleClick(object sender, System.EventArgs e)
		{
			btnSpecificRemove_Click(null, null);
		}

		private void btnSpecificMoveUp_Click(object sender, System.EventArgs e)
		{
			int i = lbSelectedSpecific.SelectedIndex;
			// Same rules as the common Up button: index 0 and no selection do nothing.
			if (i > 0)
			{
				Object o = lbSelectedSpecific.SelectedItem;
				lbSelectedSpecific.Items.Remove(o);
				lbSelectedSpecific.Items.Insert(i - 1, o);
				lbSelectedSpecific.SelectedIndex = i - 1;
			}
		}

		private void btnSpecificMoveDown_Click(object sender, System.EventArgs e)
		{
			int i = lbSelectedSpecific.SelectedIndex;
			// Same rules as the common Down button.
			if (i >= 0 && i < lbSelectedSpecific.Items.Count - 1)
			{
				Object o = lbSelectedSpecific.SelectedItem;
				lbSelectedSpecific.Items.Remove(o);
				lbSelectedSpecific.Items.Insert(i + 1, o);
				lbSelectedSpecific.SelectedIndex = i + 1;
			}
		}

		/// <summary>
		/// Copies the selected specific list into the puts collection when index is 1, and into the
		/// calls collection for any other value, including -1 when no set is selected.
		/// </summary>
		private void SaveSpecificFields(int index)
		{
			// Reads the list box whatever set is meant; the caller's index decides only which
			// collection receives it.
			DisplayFieldsCollection specificFields = new DisplayFieldsCollection();
			DisplayFieldsCollection defaultFields = new DisplayFieldsCollection(OBDataSource.InstrumentDisplayFields);
			// The list box order is kept, and each save makes a new collection, so earlier
			// references to the old set do not change.
			foreach (DisplayField df in lbSelectedSpecific.Items)
				specificFields.Add(df);
			if (index == 1)
				myPutsFields = new DisplayFieldsCollection(specificFields.ToArray());
			else
				myCallsFields = new DisplayFieldsCollection(specificFields.ToArray());
		}

		/// <summary>
		/// Flips which call/put set the shared specific lists show. SelectedIndex is already the
		/// new value, so the lists still hold the set just left: when switching to Calls (0) they
		/// are saved as Puts (1), and vice versa, before the other set is loaded.
		/// </summary>
		private void cbSpecificSet_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DisplayFieldsCollection specificFields = new DisplayFieldsCollection();
			// Example: switching from Calls to Puts leaves SelectedIndex at 1, so the else branch
			// saves the lists as calls with index 0 and loads the puts set.
			if (cbSpecificSet.SelectedIndex == 0)
			{
				SaveSpecificFields(1);
				specificFields = new DisplayFieldsCollection(myCallsFields.ToArray());
			}
			else
			{
				SaveSpecificFields(0);
				specificFields = new DisplayFieldsCollection(myPutsFields.ToArray());
			}
			// Both lists are cleared and rebuilt the same way as in setData, so each instrument
			// field again lands in exactly one of them.
			lbSelectedSpecific.Items.Clear();
			lbAvailableSpecific.Items.Clear();

			DisplayFieldsCollection remainingSpecific = new DisplayFieldsCollection(OBDataSource.InstrumentDisplayFields);
			foreach (DisplayField df2 in specificFields)
			{
				remainingSpecific.Remove(df2.Name);
				lbSelectedSpecific.Items.Add(df2);
			}
			foreach (DisplayField df3 in remainingSpecific)
				lbAvailableSpecific.Items.Add(df3);
		}
	}
}
