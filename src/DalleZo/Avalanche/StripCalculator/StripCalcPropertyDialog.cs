/*
 * Runs a modal dialog that edits the display settings of strip calculator windows through named
 * themes kept in a shared ThemeRecordCollection. Execute creates the dialog, and SetTheme clones
 * the incoming record into myBaseTheme. The clone is loaded into the controls through
 * SStripCalcPropertyDialogData.Import and setData; getData and Export turn the controls back into
 * a record for GetTheme. Each combo entry is a display name that carries a base name plus "*" and
 * " (default)" marks, and a group of helpers parses and rebuilds these names; the marks on the
 * selected entry drive SetButtonsState. Every control change goes through OnAnythingChanged, which
 * marks the selected entry as modified once per load or save. Save, Save As, Delete and Set As
 * Default write to the collection, while the apply actions push the theme to forms inside undo
 * actions.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using UtilityLibrary.Old;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.StripCalculator
{
	/// <summary>
	/// The form must be disposed to release its hold on the shared theme collection; Execute does
	/// this once ShowDialog returns.
	/// </summary>
	public class StripCalcPropertyDialog : System.Windows.Forms.Form
	{
		//--------------------------------  Constructors, destructors ------------------

		public StripCalcPropertyDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Paired with ReleaseInstance in Dispose, so each dialog holds the shared collection
			// only while it lives.
			myThemes = ThemeRecordCollection.GetInstance();

			// Each button gets its own item array: a MenuItem can belong to only one menu at a
			// time.
			btnOK.PopupItems = GetApplyToMenuItems();
			btnApplyTo.PopupItems = GetApplyToMenuItems();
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

			// Called on both the disposing and the finalizer path, to balance the GetInstance call
			// in the constructor.
			ThemeRecordCollection.ReleaseInstance();

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new PopupButton();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnApplyTo = new PopupButton();
			this.groupBoxTheme = new System.Windows.Forms.GroupBox();
			this.btnSetAsDefault = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.numericUpDownGridLinesWidth = new System.Windows.Forms.NumericUpDown();
			this.label17 = new System.Windows.Forms.Label();
			this.colorPickerGridLinesColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label16 = new System.Windows.Forms.Label();
			this.checkBoxVGridLines = new System.Windows.Forms.CheckBox();
			this.checkBoxHGridLines = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label18 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBoxDirectionPaintColumnName = new System.Windows.Forms.ComboBox();
			this.colorPickerDirectionDown = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label15 = new System.Windows.Forms.Label();
			this.colorPickerDirectionUp = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label14 = new System.Windows.Forms.Label();
			this.colorPickerDirectionZero = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.comboBoxDirectionFlashColumnName = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.fontPickerCellFont = new FontPickerControl();
			this.colorPickerCellTextColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.numericUpDownAlternateEvery = new System.Windows.Forms.NumericUpDown();
			this.cbAlernateEvery = new System.Windows.Forms.CheckBox();
			this.colorPickerBgSelection = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label5 = new System.Windows.Forms.Label();
			this.colorPickerBg2 = new UtilityLibrary.Old.EnhancedColorPicker();
			this.colorPickerBg1 = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnThemeDelete = new System.Windows.Forms.Button();
			this.btnThemeSaveAs = new System.Windows.Forms.Button();
			this.btnThemeSave = new System.Windows.Forms.Button();
			this.comboBoxTheme = new System.Windows.Forms.ComboBox();
			this.groupBoxTheme.SuspendLayout();
			this.groupBox5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownGridLinesWidth)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownAlternateEvery)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(128, 424);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 24);
			this.btnOK.TabIndex = 22;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(232, 424);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 24);
			this.btnCancel.TabIndex = 23;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnApplyTo
			// 
			this.btnApplyTo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnApplyTo.Location = new System.Drawing.Point(336, 424);
			this.btnApplyTo.Name = "btnApplyTo";
			this.btnApplyTo.Size = new System.Drawing.Size(96, 24);
			this.btnApplyTo.TabIndex = 24;
			this.btnApplyTo.Text = "Apply";
			this.btnApplyTo.Click += new System.EventHandler(this.btnApplyTo_Click);
			// 
			// groupBoxTheme
			// 
			this.groupBoxTheme.Controls.Add(this.btnSetAsDefault);
			this.groupBoxTheme.Controls.Add(this.groupBox5);
			this.groupBoxTheme.Controls.Add(this.groupBox4);
			this.groupBoxTheme.Controls.Add(this.groupBox2);
			this.groupBoxTheme.Controls.Add(this.groupBox1);
			this.groupBoxTheme.Controls.Add(this.btnThemeDelete);
			this.groupBoxTheme.Controls.Add(this.btnThemeSaveAs);
			this.groupBoxTheme.Controls.Add(this.btnThemeSave);
			this.groupBoxTheme.Controls.Add(this.comboBoxTheme);
			this.groupBoxTheme.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBoxTheme.Location = new System.Drawing.Point(8, 8);
			this.groupBoxTheme.Name = "groupBoxTheme";
			this.groupBoxTheme.Size = new System.Drawing.Size(424, 408);
			this.groupBoxTheme.TabIndex = 6;
			this.groupBoxTheme.TabStop = false;
			this.groupBoxTheme.Text = "Theme";
			// 
			// btnSetAsDefault
			// 
			this.btnSetAsDefault.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnSetAsDefault.Location = new System.Drawing.Point(320, 16);
			this.btnSetAsDefault.Name = "btnSetAsDefault";
			this.btnSetAsDefault.Size = new System.Drawing.Size(96, 24);
			this.btnSetAsDefault.TabIndex = 1;
			this.btnSetAsDefault.Text = "Set As Default";
			this.btnSetAsDefault.Click += new System.EventHandler(this.btnSetAsDefault_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.numericUpDownGridLinesWidth);
			this.groupBox5.Controls.Add(this.label17);
			this.groupBox5.Controls.Add(this.colorPickerGridLinesColor);
			this.groupBox5.Controls.Add(this.label16);
			this.groupBox5.Controls.Add(this.checkBoxVGridLines);
			this.groupBox5.Controls.Add(this.checkBoxHGridLines);
			this.groupBox5.Location = new System.Drawing.Point(8, 328);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(408, 72);
			this.groupBox5.TabIndex = 14;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Gridlines";
			// 
			// numericUpDownGridLinesWidth
			// 
			this.numericUpDownGridLinesWidth.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.numericUpDownGridLinesWidth.Location = new System.Drawing.Point(352, 40);
			this.numericUpDownGridLinesWidth.Maximum = new System.Decimal(new int[] {
																						9,
																						0,
																						0,
																						0});
			this.numericUpDownGridLinesWidth.Minimum = new System.Decimal(new int[] {
																						1,
																						0,
																						0,
																						0});
			this.numericUpDownGridLinesWidth.Name = "numericUpDownGridLinesWidth";
			this.numericUpDownGridLinesWidth.Size = new System.Drawing.Size(40, 21);
			this.numericUpDownGridLinesWidth.TabIndex = 23;
			this.numericUpDownGridLinesWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.numericUpDownGridLinesWidth.Value = new System.Decimal(new int[] {
																					  1,
																					  0,
																					  0,
																					  0});
			this.numericUpDownGridLinesWidth.Visible = false;
			this.numericUpDownGridLinesWidth.TextChanged += new System.EventHandler(this.OnNumericUpDownChanged);
			// 
			// label17
			// 
			this.label17.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label17.Location = new System.Drawing.Point(288, 39);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(56, 23);
			this.label17.TabIndex = 5;
			this.label17.Text = "Width:";
			this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label17.Visible = false;
			// 
			// colorPickerGridLinesColor
			// 
			this.colorPickerGridLinesColor.BackColor = System.Drawing.Color.White;
			this.colorPickerGridLinesColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerGridLinesColor.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerGridLinesColor.DroppedDown = false;
			this.colorPickerGridLinesColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerGridLinesColor.Is3DArrowButton = true;
			this.colorPickerGridLinesColor.Is3DColorDropDown = true;
			this.colorPickerGridLinesColor.Location = new System.Drawing.Point(352, 16);
			this.colorPickerGridLinesColor.Name = "colorPickerGridLinesColor";
			this.colorPickerGridLinesColor.Selectable = true;
			this.colorPickerGridLinesColor.ShowAlphaSlider = false;
			this.colorPickerGridLinesColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerGridLinesColor.TabIndex = 22;
			this.colorPickerGridLinesColor.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// label16
			// 
			this.label16.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label16.Location = new System.Drawing.Point(288, 16);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(56, 23);
			this.label16.TabIndex = 3;
			this.label16.Text = "Color:";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxVGridLines
			// 
			this.checkBoxVGridLines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.checkBoxVGridLines.Location = new System.Drawing.Point(16, 42);
			this.checkBoxVGridLines.Name = "checkBoxVGridLines";
			this.checkBoxVGridLines.Size = new System.Drawing.Size(232, 16);
			this.checkBoxVGridLines.TabIndex = 21;
			this.checkBoxVGridLines.Text = "Show vertical gridlines";
			this.checkBoxVGridLines.CheckedChanged += new System.EventHandler(this.OnCheckBoxCheckedChanged);
			// 
			// checkBoxHGridLines
			// 
			this.checkBoxHGridLines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.checkBoxHGridLines.Location = new System.Drawing.Point(16, 19);
			this.checkBoxHGridLines.Name = "checkBoxHGridLines";
			this.checkBoxHGridLines.Size = new System.Drawing.Size(232, 16);
			this.checkBoxHGridLines.TabIndex = 20;
			this.checkBoxHGridLines.Text = "Show horizontal gridlines";
			this.checkBoxHGridLines.CheckedChanged += new System.EventHandler(this.OnCheckBoxCheckedChanged);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.label18);
			this.groupBox4.Controls.Add(this.label4);
			this.groupBox4.Controls.Add(this.comboBoxDirectionPaintColumnName);
			this.groupBox4.Controls.Add(this.colorPickerDirectionDown);
			this.groupBox4.Controls.Add(this.label15);
			this.groupBox4.Controls.Add(this.colorPickerDirectionUp);
			this.groupBox4.Controls.Add(this.label14);
			this.groupBox4.Controls.Add(this.colorPickerDirectionZero);
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this.label12);
			this.groupBox4.Controls.Add(this.label11);
			this.groupBox4.Controls.Add(this.comboBoxDirectionFlashColumnName);
			this.groupBox4.Location = new System.Drawing.Point(8, 232);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(408, 96);
			this.groupBox4.TabIndex = 13;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Direction";
			// 
			// label18
			// 
			this.label18.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label18.Location = new System.Drawing.Point(144, 26);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(120, 16);
			this.label18.TabIndex = 22;
			this.label18.Text = "based on Net Change";
			this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(16, 26);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(32, 16);
			this.label4.TabIndex = 21;
			this.label4.Text = "Color";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxDirectionPaintColumnName
			// 
			this.comboBoxDirectionPaintColumnName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDirectionPaintColumnName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.comboBoxDirectionPaintColumnName.Items.AddRange(new object[] {
																				  "(none)",
																				  "All cells",
																				  "Root",
																				  "Last",
																				  "Change"});
			this.comboBoxDirectionPaintColumnName.Location = new System.Drawing.Point(48, 24);
			this.comboBoxDirectionPaintColumnName.Name = "comboBoxDirectionPaintColumnName";
			this.comboBoxDirectionPaintColumnName.Size = new System.Drawing.Size(88, 21);
			this.comboBoxDirectionPaintColumnName.TabIndex = 15;
			this.comboBoxDirectionPaintColumnName.SelectedValueChanged += new System.EventHandler(this.OnSelectedValueChanged);
			// 
			// colorPickerDirectionDown
			// 
			this.colorPickerDirectionDown.BackColor = System.Drawing.Color.White;
			this.colorPickerDirectionDown.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerDirectionDown.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerDirectionDown.DroppedDown = false;
			this.colorPickerDirectionDown.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerDirectionDown.Is3DArrowButton = true;
			this.colorPickerDirectionDown.Is3DColorDropDown = true;
			this.colorPickerDirectionDown.Location = new System.Drawing.Point(352, 64);
			this.colorPickerDirectionDown.Name = "colorPickerDirectionDown";
			this.colorPickerDirectionDown.Selectable = true;
			this.colorPickerDirectionDown.ShowAlphaSlider = false;
			this.colorPickerDirectionDown.Size = new System.Drawing.Size(40, 23);
			this.colorPickerDirectionDown.TabIndex = 19;
			this.colorPickerDirectionDown.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// label15
			// 
			this.label15.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label15.Location = new System.Drawing.Point(304, 64);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(40, 23);
			this.label15.TabIndex = 12;
			this.label15.Text = "Down:";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerDirectionUp
			// 
			this.colorPickerDirectionUp.BackColor = System.Drawing.Color.White;
			this.colorPickerDirectionUp.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerDirectionUp.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerDirectionUp.DroppedDown = false;
			this.colorPickerDirectionUp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerDirectionUp.Is3DArrowButton = true;
			this.colorPickerDirectionUp.Is3DColorDropDown = true;
			this.colorPickerDirectionUp.Location = new System.Drawing.Point(352, 40);
			this.colorPickerDirectionUp.Name = "colorPickerDirectionUp";
			this.colorPickerDirectionUp.Selectable = true;
			this.colorPickerDirectionUp.ShowAlphaSlider = false;
			this.colorPickerDirectionUp.Size = new System.Drawing.Size(40, 23);
			this.colorPickerDirectionUp.TabIndex = 18;
			this.colorPickerDirectionUp.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// label14
			// 
			this.label14.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label14.Location = new System.Drawing.Point(304, 40);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(40, 23);
			this.label14.TabIndex = 10;
			this.label14.Text = "Up:";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerDirectionZero
			// 
			this.colorPickerDirectionZero.BackColor = System.Drawing.Color.White;
			this.colorPickerDirectionZero.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerDirectionZero.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerDirectionZero.DroppedDown = false;
			this.colorPickerDirectionZero.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerDirectionZero.Is3DArrowButton = true;
			this.colorPickerDirectionZero.Is3DColorDropDown = true;
			this.colorPickerDirectionZero.Location = new System.Drawing.Point(352, 16);
			this.colorPickerDirectionZero.Name = "colorPickerDirectionZero";
			this.colorPickerDirectionZero.Selectable = true;
			this.colorPickerDirectionZero.ShowAlphaSlider = false;
			this.colorPickerDirectionZero.Size = new System.Drawing.Size(40, 23);
			this.colorPickerDirectionZero.TabIndex = 17;
			this.colorPickerDirectionZero.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// label13
			// 
			this.label13.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label13.Location = new System.Drawing.Point(304, 16);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(40, 23);
			this.label13.TabIndex = 8;
			this.label13.Text = "Zero:";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label12.Location = new System.Drawing.Point(144, 50);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(136, 16);
			this.label12.TabIndex = 4;
			this.label12.Text = "based on the last change";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label11
			// 
			this.label11.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label11.Location = new System.Drawing.Point(16, 50);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(32, 16);
			this.label11.TabIndex = 3;
			this.label11.Text = "Flash";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxDirectionFlashColumnName
			// 
			this.comboBoxDirectionFlashColumnName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDirectionFlashColumnName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.comboBoxDirectionFlashColumnName.Items.AddRange(new object[] {
																				  "(none)",
																				  "All cells",
																				  "Root",
																				  "Last",
																				  "Change"});
			this.comboBoxDirectionFlashColumnName.Location = new System.Drawing.Point(48, 48);
			this.comboBoxDirectionFlashColumnName.Name = "comboBoxDirectionFlashColumnName";
			this.comboBoxDirectionFlashColumnName.Size = new System.Drawing.Size(88, 21);
			this.comboBoxDirectionFlashColumnName.TabIndex = 16;
			this.comboBoxDirectionFlashColumnName.SelectedValueChanged += new System.EventHandler(this.OnSelectedValueChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.fontPickerCellFont);
			this.groupBox2.Controls.Add(this.colorPickerCellTextColor);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Location = new System.Drawing.Point(8, 176);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(408, 56);
			this.groupBox2.TabIndex = 11;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Default cell";
			// 
			// fontPickerCellFont
			// 
			this.fontPickerCellFont.BoldVisible = true;
			this.fontPickerCellFont.FaceNameVisible = true;
			this.fontPickerCellFont.FixedSizeFontsOnly = false;
			this.fontPickerCellFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.fontPickerCellFont.FontSizeVisible = true;
			this.fontPickerCellFont.ItalicVisible = true;
			this.fontPickerCellFont.Location = new System.Drawing.Point(48, 23);
			this.fontPickerCellFont.MaxSize = 72;
			this.fontPickerCellFont.MinSize = 6;
			this.fontPickerCellFont.Name = "fontPickerCellFont";
			this.fontPickerCellFont.SelectedFont = new System.Drawing.Font("Tahoma", 8F);
			this.fontPickerCellFont.Size = new System.Drawing.Size(248, 24);
			this.fontPickerCellFont.TabIndex = 11;
			this.fontPickerCellFont.SelectedFontChanged += new FontPickerControl.SelectedFontChangedEventHandler(this.OnSelectedFontChanged);
			// 
			// colorPickerCellTextColor
			// 
			this.colorPickerCellTextColor.BackColor = System.Drawing.Color.White;
			this.colorPickerCellTextColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerCellTextColor.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerCellTextColor.DroppedDown = false;
			this.colorPickerCellTextColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerCellTextColor.Is3DArrowButton = true;
			this.colorPickerCellTextColor.Is3DColorDropDown = true;
			this.colorPickerCellTextColor.Location = new System.Drawing.Point(352, 24);
			this.colorPickerCellTextColor.Name = "colorPickerCellTextColor";
			this.colorPickerCellTextColor.Selectable = true;
			this.colorPickerCellTextColor.ShowAlphaSlider = false;
			this.colorPickerCellTextColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerCellTextColor.TabIndex = 12;
			this.colorPickerCellTextColor.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.Location = new System.Drawing.Point(304, 24);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(40, 23);
			this.label8.TabIndex = 6;
			this.label8.Text = "Color:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label7.Location = new System.Drawing.Point(16, 24);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(32, 23);
			this.label7.TabIndex = 5;
			this.label7.Text = "Font:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.numericUpDownAlternateEvery);
			this.groupBox1.Controls.Add(this.cbAlernateEvery);
			this.groupBox1.Controls.Add(this.colorPickerBgSelection);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.colorPickerBg2);
			this.groupBox1.Controls.Add(this.colorPickerBg1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 80);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(408, 96);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = " Background ";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(320, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 23);
			this.label3.TabIndex = 16;
			this.label3.Text = "row(s)";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numericUpDownAlternateEvery
			// 
			this.numericUpDownAlternateEvery.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.numericUpDownAlternateEvery.Location = new System.Drawing.Point(272, 17);
			this.numericUpDownAlternateEvery.Maximum = new System.Decimal(new int[] {
																						9,
																						0,
																						0,
																						0});
			this.numericUpDownAlternateEvery.Minimum = new System.Decimal(new int[] {
																						1,
																						0,
																						0,
																						0});
			this.numericUpDownAlternateEvery.Name = "numericUpDownAlternateEvery";
			this.numericUpDownAlternateEvery.Size = new System.Drawing.Size(40, 21);
			this.numericUpDownAlternateEvery.TabIndex = 7;
			this.numericUpDownAlternateEvery.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.numericUpDownAlternateEvery.Value = new System.Decimal(new int[] {
																					  1,
																					  0,
																					  0,
																					  0});
			this.numericUpDownAlternateEvery.TextChanged += new System.EventHandler(this.OnNumericUpDownChanged);
			this.numericUpDownAlternateEvery.ValueChanged += new System.EventHandler(this.numericUpDownAlternateEvery_ValueChanged);
			// 
			// cbAlernateEvery
			// 
			this.cbAlernateEvery.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbAlernateEvery.Location = new System.Drawing.Point(168, 16);
			this.cbAlernateEvery.Name = "cbAlernateEvery";
			this.cbAlernateEvery.Size = new System.Drawing.Size(104, 23);
			this.cbAlernateEvery.TabIndex = 6;
			this.cbAlernateEvery.Text = "Alternate every";
			this.cbAlernateEvery.CheckedChanged += new System.EventHandler(this.OnCbAlternateEveryCheckedChanged);
			// 
			// colorPickerBgSelection
			// 
			this.colorPickerBgSelection.BackColor = System.Drawing.Color.White;
			this.colorPickerBgSelection.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerBgSelection.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerBgSelection.DroppedDown = false;
			this.colorPickerBgSelection.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerBgSelection.Is3DArrowButton = true;
			this.colorPickerBgSelection.Is3DColorDropDown = true;
			this.colorPickerBgSelection.Location = new System.Drawing.Point(104, 64);
			this.colorPickerBgSelection.Name = "colorPickerBgSelection";
			this.colorPickerBgSelection.Selectable = true;
			this.colorPickerBgSelection.ShowAlphaSlider = false;
			this.colorPickerBgSelection.Size = new System.Drawing.Size(40, 23);
			this.colorPickerBgSelection.TabIndex = 10;
			this.colorPickerBgSelection.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(24, 64);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 23);
			this.label5.TabIndex = 8;
			this.label5.Text = "Selection:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// colorPickerBg2
			// 
			this.colorPickerBg2.BackColor = System.Drawing.Color.White;
			this.colorPickerBg2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerBg2.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerBg2.DroppedDown = false;
			this.colorPickerBg2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerBg2.Is3DArrowButton = true;
			this.colorPickerBg2.Is3DColorDropDown = true;
			this.colorPickerBg2.Location = new System.Drawing.Point(104, 40);
			this.colorPickerBg2.Name = "colorPickerBg2";
			this.colorPickerBg2.Selectable = true;
			this.colorPickerBg2.ShowAlphaSlider = false;
			this.colorPickerBg2.Size = new System.Drawing.Size(40, 23);
			this.colorPickerBg2.TabIndex = 5;
			this.colorPickerBg2.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// colorPickerBg1
			// 
			this.colorPickerBg1.BackColor = System.Drawing.Color.White;
			this.colorPickerBg1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerBg1.Color = System.Drawing.Color.FromArgb(255, 255, 255);
			this.colorPickerBg1.DroppedDown = false;
			this.colorPickerBg1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerBg1.Is3DArrowButton = true;
			this.colorPickerBg1.Is3DColorDropDown = true;
			this.colorPickerBg1.Location = new System.Drawing.Point(104, 16);
			this.colorPickerBg1.Name = "colorPickerBg1";
			this.colorPickerBg1.Selectable = true;
			this.colorPickerBg1.ShowAlphaSlider = false;
			this.colorPickerBg1.Size = new System.Drawing.Size(40, 23);
			this.colorPickerBg1.TabIndex = 4;
			this.colorPickerBg1.ColorChanged += new UtilityLibrary.Old.EnhancedColorPicker.ColorChangeEventHandler(this.OnColorChanged);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(40, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "Color #2:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(40, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Color #1:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnThemeDelete
			// 
			this.btnThemeDelete.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnThemeDelete.Location = new System.Drawing.Point(320, 48);
			this.btnThemeDelete.Name = "btnThemeDelete";
			this.btnThemeDelete.Size = new System.Drawing.Size(96, 24);
			this.btnThemeDelete.TabIndex = 3;
			this.btnThemeDelete.Text = "Delete";
			this.btnThemeDelete.Click += new System.EventHandler(this.btnThemeDelete_Click);
			// 
			// btnThemeSaveAs
			// 
			this.btnThemeSaveAs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnThemeSaveAs.Location = new System.Drawing.Point(216, 48);
			this.btnThemeSaveAs.Name = "btnThemeSaveAs";
			this.btnThemeSaveAs.Size = new System.Drawing.Size(96, 24);
			this.btnThemeSaveAs.TabIndex = 2;
			this.btnThemeSaveAs.Text = "Save As...";
			this.btnThemeSaveAs.Click += new System.EventHandler(this.btnThemeSaveAs_Click);
			// 
			// btnThemeSave
			// 
			this.btnThemeSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnThemeSave.Location = new System.Drawing.Point(112, 48);
			this.btnThemeSave.Name = "btnThemeSave";
			this.btnThemeSave.Size = new System.Drawing.Size(96, 24);
			this.btnThemeSave.TabIndex = 6;
			this.btnThemeSave.Text = "Save";
			this.btnThemeSave.Visible = false;
			this.btnThemeSave.Click += new System.EventHandler(this.btnThemeSave_Click);
			// 
			// comboBoxTheme
			// 
			this.comboBoxTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxTheme.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.comboBoxTheme.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.comboBoxTheme.Location = new System.Drawing.Point(8, 16);
			this.comboBoxTheme.Name = "comboBoxTheme";
			this.comboBoxTheme.Size = new System.Drawing.Size(304, 21);
			this.comboBoxTheme.Sorted = true;
			this.comboBoxTheme.TabIndex = 0;
			this.comboBoxTheme.SelectionChangeCommitted += new System.EventHandler(this.comboBoxTheme_SelectionChangeCommitted);
			// 
			// StripCalcPropertyDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(442, 456);
			this.Controls.Add(this.groupBoxTheme);
			this.Controls.Add(this.btnApplyTo);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "StripCalcPropertyDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Strip Calculator Display Settings";
			this.groupBoxTheme.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownGridLinesWidth)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownAlternateEvery)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//------------------------------ private and protected stuff  ----------------------

		#region Data

		PopupButton btnOK;
		System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBoxTheme;
		private System.Windows.Forms.ComboBox comboBoxTheme;
		private System.Windows.Forms.Button btnThemeSave;
		private System.Windows.Forms.Button btnThemeSaveAs;
		private System.Windows.Forms.Button btnThemeDelete;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label17;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionDown;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionUp;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionZero;
		private System.Windows.Forms.ComboBox comboBoxDirectionFlashColumnName;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerCellTextColor;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerBgSelection;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerBg2;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerBg1;
		private System.Windows.Forms.NumericUpDown numericUpDownGridLinesWidth;
		private UtilityLibrary.Old.EnhancedColorPicker colorPickerGridLinesColor;
		private System.Windows.Forms.CheckBox checkBoxVGridLines;
		private System.Windows.Forms.CheckBox checkBoxHGridLines;
		private PopupButton btnApplyTo;
		private System.Windows.Forms.Button btnSetAsDefault;
		private FontPickerControl fontPickerCellFont;
        private System.ComponentModel.Container components;
		private System.Windows.Forms.Control myActiveContol;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox cbAlernateEvery;
		private System.Windows.Forms.NumericUpDown numericUpDownAlternateEvery;
		private System.Windows.Forms.ComboBox comboBoxDirectionPaintColumnName;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label18;
		/// <summary>
		/// The form that the current-window and current-page applies target; Execute sets it from
		/// parentForm, and GetSiblingForms reads it with an "as AvalancheForm" cast.
		/// </summary>
		private System.Windows.Forms.Form myActiveControlsParent;



		/// <summary>
		/// Clone of the theme being edited. Every SetActiveTheme replaces it, and GetTheme
		/// overwrites it in place and returns this same object.
		/// </summary>
		private ThemeRecord					myBaseTheme;
		/// <summary>
		/// Clone of an unnamed theme passed to SetTheme, otherwise null. Whether it is set decides
		/// if FillThemesCombo adds the "(No Name)" entry.
		/// </summary>
		private ThemeRecord					myPrivateTheme;
		private ThemeRecordCollection		myThemes;
		/// <summary>
		/// True after the first edit since the last load or save. OnAnythingChanged uses it so that
		/// the "*" mark is applied only once.
		/// </summary>
		private bool						myIsDirty;
		/// <summary>
		/// False while SetActiveTheme loads the controls, so the change events they raise do not
		/// count as edits.
		/// </summary>
		private bool						myCatchDialogChanges;

		/// <summary>
		/// Parsed form of a combo display name, built by GetThemeInfo. BaseName has the marks
		/// removed, and IsDefault and IsModified come from the marks.
		/// </summary>
		struct SThemeInfo
		{
			public string BaseName;
			public bool IsDefault;
			public bool IsModified;
			/// <summary>
			/// A theme is private exactly when its base name is empty; setting the property to any
			/// value clears the name.
			/// </summary>
			public bool IsPrivate { get { return BaseName.Length == 0; } set { BaseName = ""; } }
		}

		#endregion

		#region Public interface

		/// <summary>
		/// Shows the dialog modally for the given control and form. On OK the caller's theme is
		/// disposed and replaced by the edited record; on cancel it is left as passed in.
		/// </summary>
		public static bool Execute(System.Windows.Forms.Control activeControl, System.Windows.Forms.Form parentForm, ref ThemeRecord theme)
		{
			StripCalcPropertyDialog dlg = new StripCalcPropertyDialog();

			dlg.myActiveContol = activeControl;
			dlg.myActiveControlsParent = parentForm;

			dlg.SetTheme(theme);

			bool ok = dlg.ShowDialog(parentForm) == System.Windows.Forms.DialogResult.OK;
			if(ok)
			{
				// The old record is disposed before the reference is replaced. The returned record
				// is the dialog's myBaseTheme itself, which from here on belongs to the caller.
				theme.Dispose();
				theme = dlg.GetTheme();
			}

			dlg.Dispose();
			return ok;
		}

		#endregion


		#region Data access

		/// <summary>
		/// Reads every control into a fresh data struct and is the inverse of setData. It is used
		/// both by GetTheme and by VerifyDialogData.
		/// </summary>
		private SStripCalcPropertyDialogData getData()
		{
			SStripCalcPropertyDialogData d = new SStripCalcPropertyDialogData();
			// An empty Name tells the exported record that it belongs to no stored theme; a
			// modified named theme is sent the same way, because its values no longer match the
			// stored copy.
			if(SelectedThemeInfo.IsPrivate || SelectedThemeInfo.IsModified)
				d.Name = "";					// special case
			else
				d.Name = SelectedThemeInfo.BaseName;
			d.CellBgColor1 = colorPickerBg1.Color;
			d.CellBgColor2 = colorPickerBg2.Color;
			// -1 stands for "no alternation"; setData treats any count of zero or less the same
			// way and shows 1 with the spinner disabled.
			if(cbAlernateEvery.Checked)
				d.CellBgColorAltCnt = (int)numericUpDownAlternateEvery.Value;
			else
				d.CellBgColorAltCnt = -1;
			d.SelectionBgColor = colorPickerBgSelection.Color;
			d.CellFont = fontPickerCellFont.SelectedFont;
			d.CellTextColor = colorPickerCellTextColor.Color;
			d.DirectionPaintCellName = (string)comboBoxDirectionPaintColumnName.SelectedItem;
			d.DirectionFlashCellName = (string)comboBoxDirectionFlashColumnName.SelectedItem;
			d.DirectionUpColor = colorPickerDirectionUp.Color;
			d.DirectionDownColor = colorPickerDirectionDown.Color;
			d.DirectionZeroColor = colorPickerDirectionZero.Color;
			d.HGridLines = checkBoxHGridLines.Checked;
			d.VGridLines = checkBoxVGridLines.Checked;
			d.GridLinesColor = colorPickerGridLinesColor.Color;
			// The decimal spinner value is cast to int; the designer limits it to the range 1 to
			// 9.
			d.GridLinesWidth = (int)numericUpDownGridLinesWidth.Value;
			return d ;
		}

		#endregion

		#region Theme name handling

		/// <summary>
		/// These three strings define the display-name syntax, so changing any of them changes how
		/// existing combo entries are parsed.
		/// </summary>
		private string DefaultThemeMark { get { return " (default)"; } }
		private string ModifiedThemeMark { get { return "*"; } }
		private string PrivateThemeName { get { return "(No Name)"; } }

		/// <summary>
		/// Builds the combo text as base name, then "*" if modified, then " (default)". An empty
		/// base name becomes "(No Name)", so "" with modified set gives "(No Name)*".
		/// </summary>
		private string CreateThemeDisplayName(string baseThemeName, bool isDefault, bool isModified)
		{
			bool isPrivate = (baseThemeName.Length == 0);
			string s = isPrivate ? PrivateThemeName : baseThemeName;
			if(isModified)
				s += ModifiedThemeMark;
			if(isDefault)
				s += DefaultThemeMark;
			return s ;
		}
		/// <summary>
		/// Strips the marks in the reverse of the order CreateThemeDisplayName adds them: first "
		/// (default)", then "*", then maps "(No Name)" back to the empty base name. For example,
		/// "Blue* (default)" gives base "Blue", modified and default. The return value reports
		/// whether the base name is valid; callers that only want the parts ignore it.
		/// </summary>
		private bool AnalyzeThemeDisplayName(string themeDisplayName, out string themeBaseName, out bool isPrivate, out bool isDefault, out bool isModified)
		{
			// Marks are matched only at the end of the string. " (default)" is therefore removed
			// before "*", because "*" sits just in front of it.
			isDefault = themeDisplayName.EndsWith(DefaultThemeMark);
			if(isDefault)
				themeDisplayName = themeDisplayName.Substring(0, themeDisplayName.Length-DefaultThemeMark.Length);
			isModified = themeDisplayName.EndsWith(ModifiedThemeMark);
			if(isModified)
				themeDisplayName = themeDisplayName.Substring(0, themeDisplayName.Length-ModifiedThemeMark.Length);
			// Only an exact "(No Name)" left after stripping the marks counts as private. Its base
			// name becomes empty, which is what SThemeInfo.IsPrivate tests.
			isPrivate  = (themeDisplayName == PrivateThemeName);
			if(isPrivate)
				themeDisplayName = "";
			themeBaseName = themeDisplayName;

			return IsThemeBaseNameValid(themeBaseName);
		}
		private string CreateThemeDisplayName(SThemeInfo thInfo)
		{
			return CreateThemeDisplayName(thInfo.BaseName, thInfo.IsDefault, thInfo.IsModified);
		}
		/// <summary>
		/// Drops both the validity result and the separate private flag; SThemeInfo.IsPrivate
		/// derives privacy from the empty BaseName instead.
		/// </summary>
		private SThemeInfo GetThemeInfo(string themeDisplayName)
		{
			SThemeInfo info = new SThemeInfo();
			bool iIsPrivate;
			AnalyzeThemeDisplayName(themeDisplayName, out info.BaseName, out iIsPrivate, out info.IsDefault, out info.IsModified);
			return info;
		}
		private string GetThemeBaseName(string themeDisplayName)
		{
			return GetThemeInfo(themeDisplayName).BaseName;
		}
		/// <summary>
		/// Compares base names, so a search for "Blue" finds "Blue* (default)", and a search for ""
		/// finds "(No Name)". Returns null when no entry matches, including when the combo is
		/// empty.
		/// </summary>
		private string FindThemeDisplayName(string themeBaseName)
		{
			foreach(object o in comboBoxTheme.Items)
			{
				string s = (string)o;
				if(themeBaseName == GetThemeBaseName(s))
					return s;
			}
			return null;
		}
		/// <summary>
		/// Uses the same base-name match as FindThemeDisplayName but returns the position, or -1
		/// when nothing matches.
		/// </summary>
		private int FindThemeIndex(string themeBaseName)
		{
			for(int i=0 ; i<comboBoxTheme.Items.Count ; ++i)
			{
				string s = (string)comboBoxTheme.Items[i];
				if(themeBaseName == GetThemeBaseName(s))
					return i;
			}
			return -1 ;
		}
		private bool IsPrivateThemeDisplayName(string themeDisplayName)
		{
			return GetThemeInfo(themeDisplayName).IsPrivate;
		}
		private bool IsDefaultThemeDisplayName(string themeDisplayName)
		{
			return GetThemeInfo(themeDisplayName).IsDefault;
		}
		private bool IsModifiedThemeDisplayName(string themeDisplayName)
		{
			return GetThemeInfo(themeDisplayName).IsModified;
		}
		/// <summary>
		/// A base name may not contain any of the mark strings. Otherwise parsing its display name
		/// would cut a false mark off the end and give a different base name.
		/// </summary>
		private bool IsThemeBaseNameValid(string themeBaseName)
		{
			// does not contain any characters that are invalid in file names
			if(!DalleZo.Utility.LoadSaveSerializer.IsNameValid(themeBaseName))
				return false;

			// does not contain any theme-name-modifier-strings
			if(themeBaseName.IndexOf(DefaultThemeMark) >= 0)
				return false;
			if(themeBaseName.IndexOf(ModifiedThemeMark) >= 0)
				return false;
			if(themeBaseName.IndexOf(PrivateThemeName) >= 0)
				return false;

			return true;
		}

		#endregion

		#region Combo handling


		/// <summary>
		/// Setting SelectedItem in code does not raise SelectionChangeCommitted, so the controls
		/// are not reloaded here. Callers load the theme themselves when they need to.
		/// </summary>
		private bool SelectThemeInCombo(string themeBaseName)
		{
			string name = FindThemeDisplayName(themeBaseName);
			if(name == null)
				return false;

			comboBoxTheme.SelectedItem = name;
			return true;
		}
		/// <summary>
		/// New entries never carry marks. An entry whose base name is already listed is refused,
		/// and false is returned.
		/// </summary>
		private bool AddThemeToCombo(string themeBaseName)
		{
			if(FindThemeDisplayName(themeBaseName) != null)
				return false;

			comboBoxTheme.Items.Add( CreateThemeDisplayName(themeBaseName, false, false) );

			return true;
		}
		private bool RemoveThemeFromCombo(string themeBaseName)
		{
			string name = FindThemeDisplayName(themeBaseName);
			if(name == null)
				return false;

			// An entry that is not selected can be removed without reloading the controls.
			if(name != SelectedThemeDisplayName)
			{
				comboBoxTheme.Items.Remove(name);
				return true;
			}

			// if the currently selected item was removed, move selection back to a reasonable position
			int oldIndex = comboBoxTheme.SelectedIndex;
			// Computed before the removal: with 5 items and index 4 selected this gives 3, the
			// last index once one item is gone. A result of -1 means the list will be empty, so no
			// selection is set.
			int newIndex = System.Math.Min( oldIndex, comboBoxTheme.Items.Count-2 );	// new index after the removal, if nothing else changes
			comboBoxTheme.Items.Remove(name);

			if(newIndex >= 0)
			{
				// After the removal, Count-1 is the last valid index, so the old position is kept
				// unless it has fallen off the end. The theme at that position is then loaded
				// explicitly, because setting SelectedIndex does not raise
				// SelectionChangeCommitted.
				comboBoxTheme.SelectedIndex = System.Math.Min( oldIndex, comboBoxTheme.Items.Count-1 );
				OnSelectedThemeChanged(SelectedThemeDisplayName);
			}
			
			return true;
		}

		/// <summary>
		/// Each mark helper parses the display name and rebuilds it with one flag forced and the
		/// others kept. For example, SetDefaultMark("Blue*") gives "Blue* (default)".
		/// </summary>
		private string SetDefaultMark(string themeDisplayName)
		{
			string baseName; bool iIsPrivate, iIsDefault, isModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseName, out iIsPrivate, out iIsDefault, out isModified);
			return CreateThemeDisplayName(baseName, true, isModified);
		}
		private string ClearDefaultMark(string themeDisplayName)
		{
			string baseName; bool iIsPrivate, iIsDefault, isModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseName, out iIsPrivate, out iIsDefault, out isModified);
			return CreateThemeDisplayName(baseName, false, isModified);
		}
		private string SetModifiedMark(string themeDisplayName)
		{
			string baseName; bool iIsPrivate, isDefault, iIsModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseName, out iIsPrivate, out isDefault, out iIsModified);
			return CreateThemeDisplayName(baseName, isDefault, true);
		}
		private string ClearModifiedMark(string themeDisplayName)
		{
			string baseName; bool iIsPrivate, isDefault, iIsModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseName, out iIsPrivate, out isDefault, out iIsModified);
			return CreateThemeDisplayName(baseName, isDefault, false);
		}
		/// <summary>
		/// Rewrites each entry in place through its index, keeping the base name and the other
		/// mark.
		/// </summary>
		private void ClearDefaultMarks()
		{
			for(int i=0 ; i<comboBoxTheme.Items.Count ; ++i)
				comboBoxTheme.Items[i] = ClearDefaultMark( (string)comboBoxTheme.Items[i] );
		}
		private void ClearModifiedMarks()
		{
			for(int i=0 ; i<comboBoxTheme.Items.Count ; ++i)
				comboBoxTheme.Items[i] = ClearModifiedMark( (string)comboBoxTheme.Items[i] );
		}
		private void SetDefaultMarkInCombo(string themeBaseName)
		{
			int index = FindThemeIndex(themeBaseName);
			if(index < 0)
				return;
			// At most one entry carries the default mark, so all marks are cleared before the new
			// one is set.
			ClearDefaultMarks();
			comboBoxTheme.Items[index] = SetDefaultMark( (string)comboBoxTheme.Items[index] );
		}
		private void SetModifiedMarkInCombo(string themeBaseName)
		{
			int index = FindThemeIndex(themeBaseName);
			if(index < 0)
				return;
			// Only one entry can be modified at a time, because switching themes drops unsaved
			// edits; the other marks are cleared first.
			ClearModifiedMarks();
			comboBoxTheme.Items[index] = SetModifiedMark( (string)comboBoxTheme.Items[index] );
		}

		/// <summary>
		/// Rebuilds the list from the collection, marking the stored default. The unnamed entry is
		/// added only when a private theme was passed to SetTheme. The combo is sorted, so indices
		/// do not follow the order of names.
		/// </summary>
		private void FillThemesCombo(bool hasPrivateTheme, string selectedThemeBaseName)
		{
			comboBoxTheme.Items.Clear();

			// named themes
			string[] names = myThemes.GetAllNames();
			foreach(string name in names)
			{
				// Only the name equal to the collection's DefaultThemeName gets the default mark.
				// No entry carries the modified mark after a rebuild.
				bool isDef = (name == myThemes.DefaultThemeName);
				comboBoxTheme.Items.Add( CreateThemeDisplayName(name, isDef, false) );
			}

			// private theme
			if(hasPrivateTheme)
				comboBoxTheme.Items.Add( CreateThemeDisplayName("", false, false) );

			// select active theme
			SelectThemeInCombo(selectedThemeBaseName);
		}
		private void FillThemesCombo()
		{
			// Uses the name of the loaded clone. That name is empty for a private theme, so the
			// "(No Name)" entry is the one selected.
			string activeThemeBaseName = myBaseTheme.Name;
			bool hasPrivateTheme = (myPrivateTheme != null);
			FillThemesCombo(hasPrivateTheme, activeThemeBaseName);
		}

		#endregion

		/// <summary>
		/// Rebuilds the theme combo before loading the controls, so each load also drops any marks
		/// that were shown before.
		/// </summary>
		private void setData(SStripCalcPropertyDialogData d)
		{
			FillThemesCombo();

			colorPickerBg1.Color = d.CellBgColor1;
			colorPickerBg2.Color = d.CellBgColor2;
			if(d.CellBgColorAltCnt > 0)
			{
				numericUpDownAlternateEvery.Enabled = true;
				numericUpDownAlternateEvery.Value = d.CellBgColorAltCnt;
				cbAlernateEvery.Checked = true;
			}
			else
			{
				numericUpDownAlternateEvery.Enabled = false;
				cbAlernateEvery.Checked = false;
				// 1 is the spinner's minimum, so this value is always in range.
				numericUpDownAlternateEvery.Value = 1;
			}
			colorPickerBgSelection.Color = d.SelectionBgColor;
			fontPickerCellFont.SelectedFont = d.CellFont;
			colorPickerCellTextColor.Color = d.CellTextColor;
			comboBoxDirectionPaintColumnName.SelectedItem = d.DirectionPaintCellName;
			comboBoxDirectionFlashColumnName.SelectedItem = d.DirectionFlashCellName;
			colorPickerDirectionUp.Color = d.DirectionUpColor;
			colorPickerDirectionDown.Color = d.DirectionDownColor;
			colorPickerDirectionZero.Color = d.DirectionZeroColor;
			checkBoxHGridLines.Checked = d.HGridLines;
			checkBoxVGridLines.Checked = d.VGridLines;
			colorPickerGridLinesColor.Color = d.GridLinesColor;
			// Assigning a NumericUpDown value outside its Minimum and Maximum (1 to 9 here) throws
			// ArgumentOutOfRangeException.
			numericUpDownGridLinesWidth.Value = d.GridLinesWidth;
		}

		//
		// SetTheme:	this sets the default theme that is initially shown
		//				should be called before ShowDialog or after reseting the combo
		//
		public void SetTheme(ThemeRecord theme)
		{
			// An unnamed theme is not in the collection, so a clone is kept. Choosing its combo
			// entry again later can then restore it.
			if(theme.Name.Length == 0)
			{
				// this is a private theme (not stored in the theme collection) that needs to re-created after the combo reset
				myPrivateTheme = theme.Clone();
			}

			SetActiveTheme(theme);
		}

		/// <summary>
		/// Called both for a committed combo selection and from RemoveThemeFromCombo. It reloads
		/// the controls from the stored record, so unsaved edits are lost.
		/// </summary>
		private void OnSelectedThemeChanged(string themeDisplayName)
		{
			SThemeInfo thInfo = GetThemeInfo(themeDisplayName);
			// A private entry resolves to myPrivateTheme, which SetTheme fills only for an unnamed
			// theme; every other entry is looked up in myThemes by its base name.
			ThemeRecord theme = thInfo.IsPrivate ? myPrivateTheme : myThemes[thInfo.BaseName];

			SetActiveTheme(theme);
		}

		private void SetActiveTheme(ThemeRecord theme)
		{
			SStripCalcPropertyDialogData data = new SStripCalcPropertyDialogData();
			
			// Work on a clone so that edits made in the dialog never touch the record held by the
			// caller or by the theme collection until it is saved.
			myBaseTheme = theme.Clone();
			// Import copies the clone's settings into the data struct, which setData then spreads
			// over the controls.
			data.Import(myBaseTheme);
			
			// Loading the controls fires their change events; with catching switched off they
			// cannot mark the theme as modified. myIsDirty is reset only after the load so the
			// next real edit sets the mark again.
			myCatchDialogChanges = false;
			setData(data);
			SetButtonsState();
			myIsDirty = false;
			myCatchDialogChanges = true;
		}

		//
		// GetTheme:	should be called after ShowDialog returns OK
		//
		public ThemeRecord GetTheme()
		{
			// Writes the current control values into myBaseTheme and returns that same object, not
			// a copy; callers that store it elsewhere clone it first.
			getData().Export(ref myBaseTheme);
			return myBaseTheme;
		}

		private string SelectedThemeDisplayName
		{
			get
			{
				// Null when nothing is selected.
				return (string)comboBoxTheme.SelectedItem;
			}
		}
		private string SelectedThemeBaseName
		{
			get
			{
				return GetThemeBaseName(SelectedThemeDisplayName);
			}
		}
		private SThemeInfo SelectedThemeInfo
		{
			get
			{
				return GetThemeInfo(SelectedThemeDisplayName);
			}
		}

		/// <summary>
		/// The display marks are cleared before the collection is updated, and myIsDirty is reset
		/// whether or not the update succeeds.
		/// </summary>
		private bool SaveExistingTheme(string themeName)
		{
			// A clone is stored so that later edits, which write into myBaseTheme through
			// GetTheme, cannot change the saved copy. The name is set because the exported record
			// may carry an empty name.
			ThemeRecord theme = GetTheme().Clone();
			theme.Name = themeName;	
			ClearModifiedMarks();
			bool ok = myThemes.UpdateTheme(themeName, theme);
			myIsDirty = false;
			return ok;
		}
		/// <summary>
		/// Unlike SaveExistingTheme, this also adds and selects the combo entry, and it does so
		/// whatever the collection returns.
		/// </summary>
		private bool SaveNewTheme(string themeName)
		{
			ThemeRecord theme = GetTheme().Clone();
			theme.Name = themeName;
			bool ok = myThemes.AddNewTheme(themeName, theme);
			ClearModifiedMarks();
			AddThemeToCombo(themeName);
			SelectThemeInCombo(themeName);
			myIsDirty = false;
			return ok;
		}
		/// <summary>
		/// The combo entry is removed whatever the collection returns. Removing the selected entry
		/// loads the theme now at that position.
		/// </summary>
		private bool DeleteTheme(string themeName)
		{
			bool ok = myThemes.DeleteTheme(themeName);
			RemoveThemeFromCombo(themeName);
			return ok;
		}
		/// <summary>
		/// Checks the combo list, not the collection, so the match is by base name regardless of
		/// marks.
		/// </summary>
		private bool ThemeExists(string themeName)
		{
			return FindThemeDisplayName(themeName) != null;
		}
		private string NewThemeName()
		{
			string baseName = "User Theme ";
			// Tries "User Theme 1" upward and returns the first name the collection does not hold.
			// If all 9999 are taken it falls back to a fixed name.
			for(int i=1 ; i<10000 ; ++i)
			{
				string name = baseName + i.ToString();
				if(!myThemes.Contains(name))
					return name;
			}
			return  "User Theme ???";
		}

		private bool IsSelectedThemeDefault { get { return IsDefaultThemeDisplayName(SelectedThemeDisplayName); } }
		private bool IsSelectedThemeModified { get { return IsModifiedThemeDisplayName(SelectedThemeDisplayName); } }
		private bool IsSelectedThemePrivate { get { return IsPrivateThemeDisplayName(SelectedThemeDisplayName); } }


		// Save As...
		private void actionSaveAs()
		{
			// Proposes the first free "User Theme n", then lets the user type a name or pick an
			// existing one. The name is validated, and then an existing theme is overwritten after
			// confirmation or a new theme is added.
			string newName = NewThemeName();

			if(!InputBox.ExecuteCombo("Save Theme As", "New theme name:", myThemes.GetAllNames(), ref newName, this))
				return;

			if(!IsThemeBaseNameValid(newName))
			{
				MessageBox.Show("Not a valid theme name");
				return;
			}

			if(ThemeExists(newName))
			{
				if(InputBox.Confirm("Overwrite theme '" + newName + "'?", "Theme already exists"))
				{
					SaveExistingTheme(newName);
					// SaveExistingTheme does not change the selection, so the overwritten entry is
					// selected here.
					SelectThemeInCombo(newName);
				}
			}
			else
			{
				SaveNewTheme(newName);
			}

			SetButtonsState();
		}

		// Save: for to-be-modified themes (asterisk)
		private void actionSave()
		{
			// Reached from the Save button, which shows only for a modified named theme. It asks
			// for confirmation both before overwriting and before creating.
			string selectedThemeBaseName = SelectedThemeBaseName;

			if(!IsThemeBaseNameValid(selectedThemeBaseName))
			{
				MessageBox.Show("Not a valid theme name");
				return;
			}

			if(ThemeExists(selectedThemeBaseName))
			{
				if(InputBox.Confirm("Save changes to theme " + selectedThemeBaseName + "?", ""))
					SaveExistingTheme(selectedThemeBaseName);
			}
			else
			{
				if(InputBox.Confirm("Create new theme " + selectedThemeBaseName + "?", ""))
					SaveNewTheme(selectedThemeBaseName);
			}

			SetButtonsState();
		}

		// Apply Changes (does not close dialog)
		private void actionApplyChanges()
		{
			string selectedThemeBaseName = SelectedThemeBaseName;

			if(!IsThemeBaseNameValid(selectedThemeBaseName))
			{
				MessageBox.Show("Not a valid theme name");
				return;
			}

			// Unlike Save, an existing theme is overwritten here without asking; only creating a
			// new theme needs confirmation.
			if(ThemeExists(selectedThemeBaseName))
			{
				SaveExistingTheme(selectedThemeBaseName);
			}
			else
			{
				if(InputBox.Confirm("Create new theme " + selectedThemeBaseName + "?", ""))
					SaveNewTheme(selectedThemeBaseName);
			}

			SetButtonsState();
		}

		// Delete
		private void actionDelete()
		{
			string selectedThemeBaseName = SelectedThemeBaseName;

			if(!ThemeExists(selectedThemeBaseName))
			{
				MessageBox.Show("Theme does not exist");
				return;
			}
			// The stored default theme cannot be deleted. SetButtonsState also disables Delete for
			// an entry that shows the default mark.
			if(selectedThemeBaseName == myThemes.DefaultThemeName)
			{
				MessageBox.Show("Cannot delete default theme");
				return;
			}

			if(InputBox.Confirm("Delete theme " + selectedThemeBaseName + "?", ""))
				DeleteTheme(selectedThemeBaseName);

			SetButtonsState();
		}


		// Apply To...
		private void actionApplyTo()
		{
			// The popup button items call the scope-specific handlers directly; this path always
			// applies to every window.
			actionApplyToAllWorkspaces();
		}

		private void actionApplyToCurrentForm()
		{
			// Wrapping the change in one composite action lets a single undo revert the whole
			// apply.
			UndoBuffer.Get.BeginCompositeAction("Apply theme to the current form");
			myThemes.ApplyThemeToForm( GetTheme(), myActiveControlsParent );
			UndoBuffer.Get.EndCompositeAction();
		}

		/// <summary>
		/// Asks FormHierarchyUtility for StripCalcForm instances found from the parent form with
		/// the ParentOnly navigation type, and casts the returned array.
		/// </summary>
		private StripCalcForm[] GetSiblingForms()
		{
			System.Type formType = typeof(DalleZo.Avalanche.StripCalculator.StripCalcForm);
			return (StripCalcForm[])(FormHierarchyUtility.GetFormsOfType(myActiveControlsParent as AvalancheForm, 
				(int)NavigationHierarchyType.ParentOnly, formType));
		}

		private void actionApplyToCurrentWorkspace()
		{
			StripCalcForm[] forms = GetSiblingForms();

			UndoBuffer.Get.BeginCompositeAction("Apply theme to all Strip Calculator forms on the current page");
			foreach(StripCalcForm form in forms)
			{
				// GetTheme runs once per form, exporting the controls again each time into the
				// same record.
				myThemes.ApplyThemeToForm( GetTheme(), form);
			}
			UndoBuffer.Get.EndCompositeAction();
		}

		private void actionApplyToAllWorkspaces()
		{
			// Brackets the change with BeginGlobalAction and EndGlobalAction, rather than the
			// composite pair used by the narrower scopes.
			UndoBuffer.Get.BeginGlobalAction("Apply theme to all Strip Calculator forms");
			myThemes.ApplyThemeToAll( GetTheme() );
			UndoBuffer.Get.EndGlobalAction();
		}

		// Set As Default Theme
		private void actionSetDefaultTheme()
		{
			string selectedThemeBaseName = SelectedThemeBaseName;

			if(!IsThemeBaseNameValid(selectedThemeBaseName))
			{
				MessageBox.Show("Not a valid theme name");
				return;
			}
			if(!ThemeExists(selectedThemeBaseName))
			{
				MessageBox.Show("Theme does not exist");
				return;
			}

			// The collection's default is changed first, then the single default mark is moved in
			// the combo, then the buttons are updated from the new marks.
			myThemes.DefaultThemeName = selectedThemeBaseName;
			SetDefaultMarkInCombo(selectedThemeBaseName);
			SetButtonsState();
		}


		private void comboBoxTheme_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Switching themes discards unsaved edits, so the "*" mark is cleared before the new
			// theme is loaded.
			ClearModifiedMarks();
			OnSelectedThemeChanged(SelectedThemeDisplayName);
			SetButtonsState();
		}

		private void btnThemeSave_Click(object sender, System.EventArgs e)
		{
			// Each save path first runs the colour check, which may ask the user; answering no
			// cancels the save.
			if(!VerifyDialogData())
				return;
			actionSave();
		}

		private void btnThemeSaveAs_Click(object sender, System.EventArgs e)
		{
			if(!VerifyDialogData())
				return;
			actionSaveAs();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// OK and the Apply button both apply to the current window. The Close in that handler
			// runs only while OK has focus, so Apply leaves the dialog open.
			cmenuApplyToActiveForm(null, null);
		}

		private void btnApplyTo_Click(object sender, System.EventArgs e)
		{
			cmenuApplyToActiveForm(null, null);
		}

		private ContextMenu GetApplyToContextMenu()
		{
			return new ContextMenu( GetApplyToMenuItems() );
		}

		private MenuItem[] GetApplyToMenuItems()
		{
			// The item order sets the menu order: current window, this page, then all windows.
			MenuItem[] items = new MenuItem[] {
				new MenuItem("Apply settings to the current window", new EventHandler(cmenuApplyToActiveForm)),
				new MenuItem("Apply settings to all strip calculator windows on this page", new EventHandler(cmenuApplyToActiveWorkspace)),
				new MenuItem("Apply settings to all strip calculator windows", new EventHandler(cmenuApplyToAll))};
			return items;
		}


		private void cmenuApplyToActiveForm(object sender, System.EventArgs e)
		{
			if(!VerifyDialogData())
			{
				// The OK button's DialogResult is OK, so resetting it to None keeps the dialog
				// open after a rejected check.
				DialogResult = System.Windows.Forms.DialogResult.None;
				return;
			}
			actionApplyToCurrentForm();
			if(btnOK.Focused)
				Close();
		}

		private void cmenuApplyToActiveWorkspace(object sender, System.EventArgs e)
		{
			if(!VerifyDialogData())
				return;
			actionApplyToCurrentWorkspace();
			if(btnOK.Focused)
				Close();
		}

		private void cmenuApplyToAll(object sender, System.EventArgs e)
		{
			if(!VerifyDialogData())
				return;
			actionApplyToAllWorkspaces();
			if(btnOK.Focused)
				Close();
		}

		private void btnThemeDelete_Click(object sender, System.EventArgs e)
		{
			actionDelete();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
		}

		private void btnSetAsDefault_Click(object sender, System.EventArgs e)
		{
			actionSetDefaultTheme();
		}

		/// <summary>
		/// All control change handlers funnel into OnAnythingChanged, and the event argument values
		/// are ignored.
		/// </summary>
		private void OnColorChanged(object sender, System.Drawing.Color c)
		{
			OnAnythingChanged();
		}
		private void OnSelectedFontChanged(object sender, FontPickerControl.SelectedFontChangedArgs args)
		{
			OnAnythingChanged();
		}
		private void OnNumericUpDownChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			// Keeps the alternation count at least 1 whenever alternation is switched on.
			if(cbAlernateEvery.Checked && numericUpDownAlternateEvery.Value < 1)
				numericUpDownAlternateEvery.Value = 1;
			OnAnythingChanged();
		}
		private void OnCbAlternateEveryCheckedChanged(object sender, System.EventArgs e)
		{
			// The spinner can be edited only while alternation is on, matching how setData and
			// getData treat an unchecked box.
			numericUpDownAlternateEvery.Enabled = cbAlernateEvery.Checked;
			OnAnythingChanged();
		}
		private void numericUpDownAlternateEvery_ValueChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnSelectedValueChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		/// <summary>
		/// Only the first change after a load or a save does any work: it appends the "*" mark to
		/// the selected entry and updates the buttons. Later changes return early until myIsDirty
		/// is cleared again.
		/// </summary>
		private void OnAnythingChanged()
		{
			if(!myCatchDialogChanges)
				return;

			if(myIsDirty)
				return;

			myIsDirty = true;
			// For the private entry the base name is "", which FindThemeIndex matches, so "(No
			// Name)" becomes "(No Name)*".
			SetModifiedMarkInCombo(SelectedThemeBaseName);
			SetButtonsState();
		}

		private void SetButtonsState()
		{
			// Reads only the marks on the selected display name, so it must run after any change
			// to those marks.
			SThemeInfo thInfo = GetThemeInfo(SelectedThemeDisplayName);
			// Setting as default, and deleting, need a saved named theme: modified or unnamed
			// entries would have nothing stored to refer to.
			btnSetAsDefault.Enabled = !thInfo.IsDefault && !thInfo.IsPrivate && !thInfo.IsModified;
			// Save shows only for a named theme with unsaved changes. It shares a spot with other
			// controls, so it is brought to the front when shown.
			btnThemeSave.Visible = !thInfo.IsPrivate && thInfo.IsModified;
			if(btnThemeSave.Visible)
				btnThemeSave.BringToFront();
			btnThemeSaveAs.Enabled = true;
			// For example, "Blue" enables both Set As Default and Delete, while "Blue*" disables
			// both and shows Save.
			btnThemeDelete.Enabled = !thInfo.IsPrivate && !thInfo.IsModified && !thInfo.IsDefault;
		}

		private bool VerifyDialogData()
		{
			// Builds the data from the controls without writing into myBaseTheme.
			SStripCalcPropertyDialogData data = getData();
			// A failed colour check does not block the action: the user is asked whether to keep
			// the changes, and answering yes lets it go ahead.
			if(data.CheckColors())
				return true;
			string s = data.WarningText + "\nDo you want to keep the changes to the theme?";
			return InputBox.Confirm(s, "");
		}
	}
}
