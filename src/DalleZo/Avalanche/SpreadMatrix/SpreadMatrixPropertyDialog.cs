/*
 * Edits the display theme of spread matrix windows and manages the named themes kept in the shared
 * ThemeRecordCollection. Execute passes the caller's theme to SetTheme, which keeps an unnamed
 * theme as myPrivateTheme. SetActiveTheme then loads a clone into myBaseTheme and into the
 * controls. Every theme is one string in the sorted combo, and its private, modified and default
 * state is encoded as marks in that string and parsed back by AnalyzeThemeDisplayName. The first
 * user change after a load sets myIsDirty and the "*" mark. Save, Save As, Delete and Set As
 * Default update both the collection and the combo, and the apply actions export the controls
 * through GetTheme.
 */
namespace DalleZo.Avalanche.SpreadMatrix
{
    using System;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.ComponentModel;
    using UtilityLibrary.Old;

    public class SpreadMatrixPropertyDialog : System.Windows.Forms.Form
	{
        #region control fields

        private PopupButton btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBoxTheme;
        private System.Windows.Forms.ComboBox comboBoxTheme;
        private System.Windows.Forms.Button btnThemeSave;
        private System.Windows.Forms.Button btnThemeSaveAs;
        private System.Windows.Forms.Button btnThemeDelete;
        private System.Windows.Forms.GroupBox groupBox1;
        private PopupButton btnApplyTo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionDown;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionUp;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerDirectionZero;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerCellTextColor;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerBgSelection;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerBg2;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerBg1;
        private System.Windows.Forms.NumericUpDown numericUpDownGridLinesWidth;
        private UtilityLibrary.Old.EnhancedColorPicker colorPickerGridLinesColor;
        private System.Windows.Forms.CheckBox checkBoxVGridLines;
        private System.Windows.Forms.CheckBox checkBoxHGridLines;
        private System.Windows.Forms.Button btnSetAsDefault;
        private FontPickerControl fontPickerCellFont;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private Control myActiveContol;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox cbAlernateEvery;
        private System.Windows.Forms.NumericUpDown numericUpDownAlternateEvery;
        private System.Windows.Forms.CheckBox checkBoxDirectionPaint;
        private System.Windows.Forms.CheckBox checkBoxDirectionFlash;
        /// <summary>
        /// Form whose theme "Apply to the current window" replaces. It is also the starting point
        /// for finding sibling forms on the same page.
        /// </summary>
        private Form myActiveControlsParent;
        /// <summary>
        /// Working clone of the theme being edited. GetTheme exports the controls into this object
        /// and returns it.
        /// </summary>
        private ThemeRecord myBaseTheme;
        /// <summary>
        /// Clone of the unnamed theme passed to SetTheme. While it is non-null, the "(No Name)"
        /// entry is listed and OnSelectedThemeChanged can load it.
        /// </summary>
        private ThemeRecord myPrivateTheme = null;
        private ThemeRecordCollection myThemes;
        /// <summary>
        /// Set by the first user change after a load. It keeps OnAnythingChanged from updating the
        /// combo and buttons more than once, and saving or loading clears it.
        /// </summary>
        private bool myIsDirty;

        /// <summary>
        /// False while controls are filled from a theme, so the change events those assignments
        /// raise are ignored.
        /// </summary>
        private bool myCatchDialogChanges;

        #endregion

        #region ctor, etc.

		public SpreadMatrixPropertyDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Taken here and released in Dispose. OK and Apply each get a freshly built item
            // array, so the two popups do not share MenuItem objects.
            myThemes = ThemeRecordCollection.GetInstance();
            btnOK.PopupItems = GetApplyToMenuItems();
            btnApplyTo.PopupItems = GetApplyToMenuItems();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
                GC.SuppressFinalize(this);
				if (components != null) 
				{
					components.Dispose();
				}
			}
            ThemeRecordCollection.ReleaseInstance();
            base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnOK = new PopupButton();
            this.btnCancel = new System.Windows.Forms.Button();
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
            this.checkBoxDirectionFlash = new System.Windows.Forms.CheckBox();
            this.checkBoxDirectionPaint = new System.Windows.Forms.CheckBox();
            this.colorPickerDirectionDown = new UtilityLibrary.Old.EnhancedColorPicker();
            this.label15 = new System.Windows.Forms.Label();
            this.colorPickerDirectionUp = new UtilityLibrary.Old.EnhancedColorPicker();
            this.label14 = new System.Windows.Forms.Label();
            this.colorPickerDirectionZero = new UtilityLibrary.Old.EnhancedColorPicker();
            this.label13 = new System.Windows.Forms.Label();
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
            this.btnApplyTo = new PopupButton();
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
            this.groupBoxTheme.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxTheme.Location = new System.Drawing.Point(8, 8);
            this.groupBoxTheme.Name = "groupBoxTheme";
            this.groupBoxTheme.Size = new System.Drawing.Size(424, 408);
            this.groupBoxTheme.TabIndex = 6;
            this.groupBoxTheme.TabStop = false;
            this.groupBoxTheme.Text = "Theme";
            // 
            // btnSetAsDefault
            // 
            this.btnSetAsDefault.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.numericUpDownGridLinesWidth.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numericUpDownGridLinesWidth.Location = new System.Drawing.Point(352, 40);
            this.numericUpDownGridLinesWidth.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numericUpDownGridLinesWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownGridLinesWidth.Name = "numericUpDownGridLinesWidth";
            this.numericUpDownGridLinesWidth.Size = new System.Drawing.Size(40, 21);
            this.numericUpDownGridLinesWidth.TabIndex = 23;
            this.numericUpDownGridLinesWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numericUpDownGridLinesWidth.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownGridLinesWidth.Visible = false;
            this.numericUpDownGridLinesWidth.TextChanged += new System.EventHandler(this.OnNumericUpDownChanged);
            // 
            // label17
            // 
            this.label17.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.colorPickerGridLinesColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerGridLinesColor.DroppedDown = false;
            this.colorPickerGridLinesColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label16.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.Location = new System.Drawing.Point(288, 16);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(56, 23);
            this.label16.TabIndex = 3;
            this.label16.Text = "Color:";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkBoxVGridLines
            // 
            this.checkBoxVGridLines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxVGridLines.Location = new System.Drawing.Point(16, 42);
            this.checkBoxVGridLines.Name = "checkBoxVGridLines";
            this.checkBoxVGridLines.Size = new System.Drawing.Size(232, 16);
            this.checkBoxVGridLines.TabIndex = 21;
            this.checkBoxVGridLines.Text = "Show vertical gridlines";
            this.checkBoxVGridLines.CheckedChanged += new System.EventHandler(this.OnCheckBoxCheckedChanged);
            // 
            // checkBoxHGridLines
            // 
            this.checkBoxHGridLines.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxHGridLines.Location = new System.Drawing.Point(16, 19);
            this.checkBoxHGridLines.Name = "checkBoxHGridLines";
            this.checkBoxHGridLines.Size = new System.Drawing.Size(232, 16);
            this.checkBoxHGridLines.TabIndex = 20;
            this.checkBoxHGridLines.Text = "Show horizontal gridlines";
            this.checkBoxHGridLines.CheckedChanged += new System.EventHandler(this.OnCheckBoxCheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.checkBoxDirectionFlash);
            this.groupBox4.Controls.Add(this.checkBoxDirectionPaint);
            this.groupBox4.Controls.Add(this.colorPickerDirectionDown);
            this.groupBox4.Controls.Add(this.label15);
            this.groupBox4.Controls.Add(this.colorPickerDirectionUp);
            this.groupBox4.Controls.Add(this.label14);
            this.groupBox4.Controls.Add(this.colorPickerDirectionZero);
            this.groupBox4.Controls.Add(this.label13);
            this.groupBox4.Location = new System.Drawing.Point(8, 232);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(408, 96);
            this.groupBox4.TabIndex = 13;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Direction";
            // 
            // checkBoxDirectionFlash
            // 
            this.checkBoxDirectionFlash.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxDirectionFlash.Location = new System.Drawing.Point(16, 40);
            this.checkBoxDirectionFlash.Name = "checkBoxDirectionFlash";
            this.checkBoxDirectionFlash.Size = new System.Drawing.Size(272, 24);
            this.checkBoxDirectionFlash.TabIndex = 21;
            this.checkBoxDirectionFlash.Text = "Flash Change based on Spread Value Change";
            // 
            // checkBoxDirectionPaint
            // 
            this.checkBoxDirectionPaint.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxDirectionPaint.Location = new System.Drawing.Point(16, 16);
            this.checkBoxDirectionPaint.Name = "checkBoxDirectionPaint";
            this.checkBoxDirectionPaint.Size = new System.Drawing.Size(272, 24);
            this.checkBoxDirectionPaint.TabIndex = 20;
            this.checkBoxDirectionPaint.Text = "Color Change based on Spread Value";
            // 
            // colorPickerDirectionDown
            // 
            this.colorPickerDirectionDown.BackColor = System.Drawing.Color.White;
            this.colorPickerDirectionDown.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.colorPickerDirectionDown.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerDirectionDown.DroppedDown = false;
            this.colorPickerDirectionDown.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label15.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.colorPickerDirectionUp.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerDirectionUp.DroppedDown = false;
            this.colorPickerDirectionUp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label14.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.colorPickerDirectionZero.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerDirectionZero.DroppedDown = false;
            this.colorPickerDirectionZero.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label13.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(304, 16);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(40, 23);
            this.label13.TabIndex = 8;
            this.label13.Text = "Zero:";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
            this.fontPickerCellFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fontPickerCellFont.Location = new System.Drawing.Point(48, 23);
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
            this.colorPickerCellTextColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerCellTextColor.DroppedDown = false;
            this.colorPickerCellTextColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label8.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(304, 24);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(40, 23);
            this.label8.TabIndex = 6;
            this.label8.Text = "Color:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(320, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(40, 23);
            this.label3.TabIndex = 16;
            this.label3.Text = "row(s)";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDownAlternateEvery
            // 
            this.numericUpDownAlternateEvery.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numericUpDownAlternateEvery.Location = new System.Drawing.Point(272, 17);
            this.numericUpDownAlternateEvery.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numericUpDownAlternateEvery.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownAlternateEvery.Name = "numericUpDownAlternateEvery";
            this.numericUpDownAlternateEvery.Size = new System.Drawing.Size(40, 21);
            this.numericUpDownAlternateEvery.TabIndex = 7;
            this.numericUpDownAlternateEvery.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numericUpDownAlternateEvery.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownAlternateEvery.TextChanged += new System.EventHandler(this.OnNumericUpDownChanged);
            this.numericUpDownAlternateEvery.ValueChanged += new System.EventHandler(this.numericUpDownAlternateEvery_ValueChanged);
            // 
            // cbAlernateEvery
            // 
            this.cbAlernateEvery.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.colorPickerBgSelection.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerBgSelection.DroppedDown = false;
            this.colorPickerBgSelection.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.colorPickerBg2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerBg2.DroppedDown = false;
            this.colorPickerBg2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.colorPickerBg1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.colorPickerBg1.DroppedDown = false;
            this.colorPickerBg1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(40, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 23);
            this.label2.TabIndex = 1;
            this.label2.Text = "Color #2:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(40, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Color #1:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnThemeDelete
            // 
            this.btnThemeDelete.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnThemeDelete.Location = new System.Drawing.Point(320, 48);
            this.btnThemeDelete.Name = "btnThemeDelete";
            this.btnThemeDelete.Size = new System.Drawing.Size(96, 24);
            this.btnThemeDelete.TabIndex = 3;
            this.btnThemeDelete.Text = "Delete";
            this.btnThemeDelete.Click += new System.EventHandler(this.btnThemeDelete_Click);
            // 
            // btnThemeSaveAs
            // 
            this.btnThemeSaveAs.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnThemeSaveAs.Location = new System.Drawing.Point(216, 48);
            this.btnThemeSaveAs.Name = "btnThemeSaveAs";
            this.btnThemeSaveAs.Size = new System.Drawing.Size(96, 24);
            this.btnThemeSaveAs.TabIndex = 2;
            this.btnThemeSaveAs.Text = "Save As...";
            this.btnThemeSaveAs.Click += new System.EventHandler(this.btnThemeSaveAs_Click);
            // 
            // btnThemeSave
            // 
            this.btnThemeSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.comboBoxTheme.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxTheme.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.comboBoxTheme.Location = new System.Drawing.Point(8, 16);
            this.comboBoxTheme.Name = "comboBoxTheme";
            this.comboBoxTheme.Size = new System.Drawing.Size(304, 21);
            this.comboBoxTheme.Sorted = true;
            this.comboBoxTheme.TabIndex = 0;
            this.comboBoxTheme.SelectionChangeCommitted += new System.EventHandler(this.comboBoxTheme_SelectionChangeCommitted);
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
            // SpreadMatrixPropertyDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(442, 456);
            this.Controls.Add(this.groupBoxTheme);
            this.Controls.Add(this.btnApplyTo);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SpreadMatrixPropertyDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Spread Matrix Display Settings";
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

        #region theme related

        /// <summary>
        /// Reads every control into a new data object without touching myBaseTheme.
        /// VerifyDialogData uses it only for the colour check, and GetTheme exports it.
        /// </summary>
        private SSpreadMatrixPropertyDialogData getData()
        {
            SSpreadMatrixPropertyDialogData sCalcData = new SSpreadMatrixPropertyDialogData();

            // A private or modified theme is exported with an empty name, so it is stored as an
            // unnamed theme rather than overwriting the saved theme it came from.
            if (SelectedThemeInfo.IsPrivate || SelectedThemeInfo.IsModified)
                sCalcData.Name = "";
            else
                sCalcData.Name = SelectedThemeInfo.BaseName;

            // main

            sCalcData.CellBgColor1 = colorPickerBg1.Color;
            sCalcData.CellBgColor2 = colorPickerBg2.Color;
            // -1 means alternation is off; otherwise the count is 1 to 9, taken from the up-down
            // range.
            if (cbAlernateEvery.Checked)
                sCalcData.CellBgColorAltCnt = (int)numericUpDownAlternateEvery.Value;
            else
                sCalcData.CellBgColorAltCnt = -1;
            sCalcData.SelectionBgColor = colorPickerBgSelection.Color;
            sCalcData.CellFont = fontPickerCellFont.SelectedFont;
            sCalcData.CellTextColor = colorPickerCellTextColor.Color;
            // direction
            sCalcData.DirectionPaint = checkBoxDirectionPaint.Checked;
            sCalcData.DirectionFlash = checkBoxDirectionFlash.Checked;
            sCalcData.DirectionUpColor = colorPickerDirectionUp.Color;
            sCalcData.DirectionDownColor = colorPickerDirectionDown.Color;
            sCalcData.DirectionZeroColor = colorPickerDirectionZero.Color;
            // grid lines
            sCalcData.HGridLines = checkBoxHGridLines.Checked;
            sCalcData.VGridLines = checkBoxVGridLines.Checked;
            sCalcData.GridLinesColor = colorPickerGridLinesColor.Color;
            sCalcData.GridLinesWidth = (int)numericUpDownGridLinesWidth.Value;

            return sCalcData;
        }

        // ======= THEME code

        private string DefaultThemeMark
        {
            // The leading space separates the mark from the name. Example: "Blue" becomes "Blue
            // (default)".
            get { return " (default)"; }
        }
        private string ModifiedThemeMark
        {
            // Appended straight after the name, before any default mark.
            get { return "*"; }
        }
        private string PrivateThemeName
        {
            // Shown in place of the empty base name that identifies the private theme.
            get { return "(No Name)"; }
        }

        /// <summary>
        /// Builds the combo text from its parts: base name (or the private placeholder), then "*"
        /// if modified, then " (default)". Example: "Blue", modified, default gives "Blue*
        /// (default)".
        /// </summary>
        private string CreateThemeDisplayName(string baseThemeName, bool isDefault, bool isModified)
        {
            // An empty base name always stands for the private theme.
            bool isPrivate = (baseThemeName.Length == 0);
            string displayName = isPrivate ? this.PrivateThemeName : baseThemeName;
            if (isModified)
                displayName += ModifiedThemeMark;
            if (isDefault)
                displayName += DefaultThemeMark;
            return displayName;
        }

        // parse theme display name into its components
        // returns whether the base name is valid
        private bool AnalyzeThemeDisplayName(
            string themeDisplayName,
            out string themeBaseName,
            out bool isPrivate,
            out bool isDefault,
            out bool isModified)
        {
            // check for (default), then the mark is removed (isDefault attribute)
            isDefault = themeDisplayName.EndsWith(DefaultThemeMark);
            // Marks are stripped in the reverse of the order CreateThemeDisplayName appends them,
            // so the default mark goes first. Example: "Blue* (default)" becomes "Blue*", then
            // "Blue".
            if (isDefault)
                themeDisplayName = themeDisplayName.Substring(0, themeDisplayName.Length - DefaultThemeMark.Length);
            // check for *, then the mark is removed (name modification)
            isModified = themeDisplayName.EndsWith(ModifiedThemeMark);
            if (isModified)
                themeDisplayName = themeDisplayName.Substring(0, themeDisplayName.Length - ModifiedThemeMark.Length);
            // check for no Name, then the mark is changed to empty (isPrivate attribute)
            isPrivate = (themeDisplayName == PrivateThemeName);
            // The private placeholder maps back to an empty base name, which IsThemeBaseNameValid
            // then checks like any other name.
            if (isPrivate)
                themeDisplayName = "";
            themeBaseName = themeDisplayName;
            // The out values are filled even when the name is invalid; GetThemeInfo ignores the
            // return value and uses them anyway.
            return IsThemeBaseNameValid(themeBaseName);
        }

        private string CreateThemeDisplayName(SThemeInfo thInfo)
        {
            return CreateThemeDisplayName(thInfo.BaseName, thInfo.IsDefault, thInfo.IsModified);
        }
        // returns theme info filled with details from display name
        private SThemeInfo GetThemeInfo(string themeDisplayName)
        {
            SThemeInfo thInfo = new SThemeInfo();
            bool isPrivate;
            // isPrivate is discarded because SThemeInfo works it out from an empty BaseName.
            this.AnalyzeThemeDisplayName(themeDisplayName, 
                out thInfo.BaseName, out isPrivate, out thInfo.IsDefault, out thInfo.IsModified);
            return thInfo;
        }
        // returns theme base name from display name
        private string GetThemeBaseName(string themeDisplayName)
        {
            // Parses the full display name, so all marks are removed. Example: "Blue* (default)"
            // gives "Blue".
            return GetThemeInfo(themeDisplayName).BaseName;
        }
        // find theme display name in combo
        private string FindThemeDisplayName(string themeBaseName)
        {
            // Items are matched on base name, so a lookup succeeds whatever marks the item
            // carries.
            foreach (object item in comboBoxTheme.Items)
            {
                // Items are only ever added as display-name strings, which this cast relies on.
                string displayName = (string)item;
                if (themeBaseName == GetThemeBaseName(displayName))
                    return displayName;
            }
            return null;
        }
        // find theme index in combo
        private int FindThemeIndex(string themeBaseName)
        {
            // Uses the same base-name match as FindThemeDisplayName but returns the position, so
            // callers can replace the item in place. It returns -1 when the theme is not listed.
            for (int i = 0; i < comboBoxTheme.Items.Count; ++i)
            {
                string displayName = (string)comboBoxTheme.Items[i];
                if (themeBaseName == GetThemeBaseName(displayName))
                    return i;
            }
            return -1;
        }
        private bool IsPrivateThemeDisplayName(string themeDisplayName)
        {
            // True only for the "(No Name)" entry, whatever marks it carries.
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
        /// A base name must not contain any display mark; otherwise AnalyzeThemeDisplayName could
        /// strip part of the real name and map it to another theme.
        /// </summary>
        private bool IsThemeBaseNameValid(string themeBaseName)
        {
            // name must be a valid file name
            if (!DalleZo.Utility.LoadSaveSerializer.IsNameValid(themeBaseName))
                return false;

            // cannot contain any of the reserved marks
            if (themeBaseName.IndexOf(DefaultThemeMark) >= 0)
                return false;
            if (themeBaseName.IndexOf(ModifiedThemeMark) >= 0)
                return false;
            if (themeBaseName.IndexOf(PrivateThemeName) >= 0)
                return false;
            return true;
        }
        private bool SelectThemeInCombo(string themeBaseName)
        {
            string displayName = FindThemeDisplayName(themeBaseName);
            if (displayName == null)
                return false;
            // Setting SelectedItem from code does not raise SelectionChangeCommitted, so the
            // controls are not reloaded here.
            comboBoxTheme.SelectedItem = displayName;
            return true;
        }
        private bool AddThemeToCombo(string themeBaseName)
        {
            // A base name already listed is not added again. A new item carries no marks.
            if (FindThemeDisplayName(themeBaseName) != null)
                return false;
            comboBoxTheme.Items.Add(CreateThemeDisplayName(themeBaseName, false, false));
            return true;
        }
        private bool RemoveThemeFromCombo(string themeBaseName)
        {
            string displayName = FindThemeDisplayName(themeBaseName);
            if (displayName == null)
                return false;

            // An item that is not selected can be removed without changing the selection.
            if (displayName != SelectedThemeDisplayName)
            {
                comboBoxTheme.Items.Remove(displayName);
                return true;
            }

            // selected item must be removed: reselect combo afterwards
            int oldIndex = comboBoxTheme.SelectedIndex;
            // Items.Count-2 is the last valid index once the item is gone. A negative result means
            // the list becomes empty and nothing is reselected. Example: 3 items with index 2
            // selected gives 1.
            int preRemovalReSelect = Math.Min(oldIndex, comboBoxTheme.Items.Count-2);
            // The item is removed only after the reselect index has been worked out from the old
            // count.
            comboBoxTheme.Items.Remove(displayName);
            if (preRemovalReSelect >= 0)
            {
                // Selecting by index from code does not raise SelectionChangeCommitted, so the
                // neighbouring theme is loaded explicitly here.
                comboBoxTheme.SelectedIndex = System.Math.Min(oldIndex, comboBoxTheme.Items.Count-1);
                OnSelectedThemeChanged(SelectedThemeDisplayName);
            }

            return true;
        }

        // modify item in the combo box

        // set/clear default mark
        private string SetDefaultMark(string themeDisplayName)
        {
            string themeBaseName;
            bool isPrivate;
            bool isDefault;
            bool isModified;
            // The name is rebuilt from its parsed parts with the default flag forced on. An
            // existing modified mark survives, and no mark is doubled.
            AnalyzeThemeDisplayName(themeDisplayName, out themeBaseName, out isPrivate, out isDefault, out isModified);
            isDefault = true;
            return CreateThemeDisplayName(themeBaseName, isDefault, isModified);
        }
        private string ClearDefaultMark(string themeDisplayName)
        {
            string themeBaseName;
            bool isPrivate;
            bool isDefault;
            bool isModified;
            // Rebuilds the name without the default mark and keeps any modified mark. Example:
            // "Blue* (default)" becomes "Blue*".
            AnalyzeThemeDisplayName(themeDisplayName, out themeBaseName, out isPrivate, out isDefault, out isModified);
            isDefault = false;
            return CreateThemeDisplayName(themeBaseName, isDefault, isModified);
        }
        private string SetModifiedMark(string themeDisplayName)
        {
            string themeBaseName;
            bool isPrivate;
            bool isDefault;
            bool isModified;
            // Rebuilds the name with "*" before any default mark. Example: "Blue (default)"
            // becomes "Blue* (default)".
            AnalyzeThemeDisplayName(themeDisplayName, out themeBaseName, out isPrivate, out isDefault, out isModified);
            isModified = true;
            return CreateThemeDisplayName(themeBaseName, isDefault, isModified);
        }
        private string ClearModifiedMark(string themeDisplayName)
        {
            string themeBaseName;
            bool isPrivate;
            bool isDefault;
            bool isModified;
            // Rebuilds the name without "*" and keeps any default mark.
            AnalyzeThemeDisplayName(themeDisplayName, out themeBaseName, out isPrivate, out isDefault, out isModified);
            isModified = false;
            return CreateThemeDisplayName(themeBaseName, isDefault, isModified);
        }

        /// <summary>
        /// Only one item may carry the default mark, so all marks are cleared before one is set.
        /// </summary>
        private void ClearDefaultMarks()
        {
            for (int i = 0; i < comboBoxTheme.Items.Count; ++i)
            {
                string displayName = (string)comboBoxTheme.Items[i];
                // Each item is replaced in place by its rebuilt name. Items without the mark come
                // back unchanged.
                comboBoxTheme.Items[i] = ClearDefaultMark(displayName);
            }
        }
        /// <summary>
        /// Only the selected theme can carry the modified mark, so marks are cleared before one is
        /// set.
        /// </summary>
        private void ClearModifiedMarks()
        {
            for (int i = 0; i < comboBoxTheme.Items.Count; ++i)
            {
                string displayName = (string)comboBoxTheme.Items[i];
                // Clears "*" on every item, including items that were not marked.
                comboBoxTheme.Items[i] = ClearModifiedMark(displayName);
            }
        }


        private void SetDefaultMarkInCombo(string themeBaseName)
        {
            // The index is found before the marks are cleared. FindThemeIndex matches on base
            // name, which the marks do not alter.
            int i = FindThemeIndex(themeBaseName);
            if (i < 0)
                return;
            ClearDefaultMarks();
            // Only this one item gets the default mark after all marks are cleared.
            comboBoxTheme.Items[i] = SetDefaultMark((string)comboBoxTheme.Items[i]);
        }
        private void SetModifiedMarkInCombo(string themeBaseName)
        {
            int i = FindThemeIndex(themeBaseName);
            if (i < 0)
                return;
            ClearModifiedMarks();
            // Only the selected theme ends up with "*" after the marks are cleared.
            comboBoxTheme.Items[i] = SetModifiedMark((string)comboBoxTheme.Items[i]);
        }

        // get themes etc.
        private void FillThemesCombo(bool hasPrivateTheme, string selectedThemeBaseName)
        {
            // The combo is sorted, so items are found by base name afterwards, never by the order
            // they were added.
            comboBoxTheme.Items.Clear();

            // Every collection name is listed without the modified mark. Only the collection's
            // default name gets the default mark.
            string[] names = myThemes.GetAllNames();
            foreach (string themeName in names)
            {
                bool isDefault = themeName == myThemes.DefaultThemeName;
                comboBoxTheme.Items.Add(CreateThemeDisplayName(themeName, isDefault, false));
            }
            // The private theme appears in the list only when the dialog was opened with an
            // unnamed theme.
            if (hasPrivateTheme)
                comboBoxTheme.Items.Add(CreateThemeDisplayName("", false, false));

            // When the base name is not listed, nothing is selected.
            SelectThemeInCombo(selectedThemeBaseName);
        }
        /// <summary>
        /// Selects the entry for myBaseTheme, so SetActiveTheme must assign myBaseTheme before
        /// setData calls this.
        /// </summary>
        private void FillThemesCombo()
        {
            // base theme has the right selection state
            string selectedThemeName = myBaseTheme.Name;
            // The private entry is listed only while myPrivateTheme is non-null.
            bool hasPrivateTheme = myPrivateTheme != null;
            FillThemesCombo(hasPrivateTheme, selectedThemeName);
        }

        /// <summary>
        /// Fills the combo first and then every control. It is called only from SetActiveTheme,
        /// with change tracking off.
        /// </summary>
        private void setData(SSpreadMatrixPropertyDialogData data)
        {
            // theme-related
            this.FillThemesCombo();

            // main
            colorPickerBg1.Color = data.CellBgColor1;
            colorPickerBg2.Color = data.CellBgColor2;
            // When alternation is off, the up-down is reset to 1 so that switching it back on
            // starts at a value in range.
            if (data.CellBgColorAltCnt > 0)
            {
                numericUpDownAlternateEvery.Enabled = true;
                numericUpDownAlternateEvery.Value = data.CellBgColorAltCnt;
                cbAlernateEvery.Checked = true;
            }
            else
            {
                numericUpDownAlternateEvery.Enabled = false;
                cbAlernateEvery.Checked = false;
                numericUpDownAlternateEvery.Value = 1;
            }
                
            colorPickerBgSelection.Color = data.SelectionBgColor;
            // The font picker gets the font object held by the data.
            fontPickerCellFont.SelectedFont = data.CellFont;
            colorPickerCellTextColor.Color = data.CellTextColor;
            // direction
            checkBoxDirectionPaint.Checked = data.DirectionPaint;
            checkBoxDirectionFlash.Checked = data.DirectionFlash;
            colorPickerDirectionUp.Color = data.DirectionUpColor;
            colorPickerDirectionDown.Color = data.DirectionDownColor;
            colorPickerDirectionZero.Color = data.DirectionZeroColor;
            // grid lines
            checkBoxHGridLines.Checked = data.HGridLines;
            checkBoxVGridLines.Checked = data.VGridLines;
            colorPickerGridLinesColor.Color = data.GridLinesColor;
            // This value must lie within 1 to 9, or NumericUpDown throws.
            numericUpDownGridLinesWidth.Value = data.GridLinesWidth;
        }


        // tools

        // the passed-in theme becomes the current theme
        public void SetTheme(ThemeRecord theme)
        {
            // keep private theme if a private theme is passed in
            if (theme.Name.Length == 0)
                myPrivateTheme = theme.Clone();
            
            // Only an unnamed theme is kept as myPrivateTheme. Any theme, named or not, is then
            // loaded as the active one.
            this.SetActiveTheme(theme);
        }
        // load existing theme into the dialog
        private void OnSelectedThemeChanged(string themeDisplayName)
        {
            SThemeInfo thInfo = GetThemeInfo(themeDisplayName);
            // myPrivateTheme is non-null here, because the private entry is listed only when it
            // exists.
            ThemeRecord theme = thInfo.IsPrivate ? myPrivateTheme : myThemes[thInfo.BaseName];
            SetActiveTheme(theme);
        }

        private void SetActiveTheme(ThemeRecord theme)
        {
            SSpreadMatrixPropertyDialogData data = new SSpreadMatrixPropertyDialogData();
            // The dialog edits a clone, so the theme passed in or held in the collection is left
            // unchanged until a save or apply.
            myBaseTheme = theme.Clone();
            data.Import(myBaseTheme);

            // Change tracking is suspended while controls are loaded programmatically; otherwise
            // every assignment would mark the theme modified.
            myCatchDialogChanges = false;

            setData(data);
            // The dirty flag is reset after loading, because loading is not a user edit.
            myIsDirty = false;
            // Buttons are set after the dirty flag is cleared, so they reflect a clean theme.
            SetButtonsState();

            // Tracking is switched on last, so only later user edits count as changes.
            myCatchDialogChanges = true;
        }
        // get theme that reflects current dialog state, done for CURRENT THEME ONLY
        public ThemeRecord GetTheme()
        {
            // myBaseTheme is modified
            SSpreadMatrixPropertyDialogData data = this.getData();
            // Writes the control values into myBaseTheme itself and returns that same object.
            // Callers that store the result clone it first.
            data.Export(ref myBaseTheme);
            return myBaseTheme;
        }

        // misc calculations

        // selected theme details

        private string SelectedThemeDisplayName
        {
            // Null when nothing is selected.
            get { return (String)comboBoxTheme.SelectedItem; }
        }
        private string SelectedThemeBaseName
        {
            // The marks are stripped, so this is the name used in the collection. It is empty for
            // the private entry.
            get { return GetThemeBaseName(SelectedThemeDisplayName); }
        }
        private SThemeInfo SelectedThemeInfo
        {
            get { return GetThemeInfo(SelectedThemeDisplayName); }
        }

        // modifies existing theme
        private bool SaveExistingTheme(string themeName)
        {
            // current state is saved to themeName
            ThemeRecord theme = this.GetTheme().Clone();
            // The clone is renamed, because getData exported an empty name for a modified theme.
            theme.Name = themeName;
            // Modified marks are cleared before the update so the combo matches the saved state
            // even if the update fails.
            ClearModifiedMarks();
            // update collection
            bool success = myThemes.UpdateTheme(themeName, theme);
            // The dirty flag is cleared whatever UpdateTheme returns.
            myIsDirty = false;
            return success;
        }
        // creates new theme
        private bool SaveNewTheme(string themeName)
        {
            // current state is saved to themeName
            ThemeRecord theme = this.GetTheme().Clone();
            theme.Name = themeName;
            // The collection is updated first. The new combo item is then added without marks.
            bool success = myThemes.AddNewTheme(themeName, theme);
            ClearModifiedMarks();
            // add to combo
            AddThemeToCombo(themeName);
            // Selecting the new name moves the combo off the private or modified entry the edits
            // were made under.
            SelectThemeInCombo(themeName);
            myIsDirty = false;
            return success;
        }
        private bool DeleteTheme(string themeName)
        {
            // delete from collection
            bool success = myThemes.DeleteTheme(themeName);
            // delete from combo
            RemoveThemeFromCombo(themeName);
            return success;
        }
        // does themeName exist
        private bool ThemeExists(string themeName)
        {
            // Looks in the combo, matching on base name.
            return FindThemeDisplayName(themeName) != null;
        }
        // new name for a theme
        private string NewThemeName()
        {
            // Suggests the first unused "User Theme N", starting at 1. Example: if 1 and 2 exist,
            // it offers "User Theme 3".
            string partialName = "User Theme ";

            // Tries numbers 1 to 9999 and returns the fixed fallback name only when every one is
            // taken.
            for (int i = 1; i < 10000; ++i)
            {
                string myThemeName = partialName + i.ToString();
                // Checked against the collection rather than the combo.
                if (!myThemes.Contains(myThemeName))
                    return myThemeName;
            }
            return "User Theme ???";
        }

        // selected theme details

        private bool IsSelectedThemeDefault
        {
            get { return IsDefaultThemeDisplayName(this.SelectedThemeDisplayName); }
        }
        private bool IsSelectedThemeModified
        {
            get { return IsModifiedThemeDisplayName(this.SelectedThemeDisplayName); }
        }
        private bool IsSelectedThemePrivate
        {
            get { return IsPrivateThemeDisplayName(this.SelectedThemeDisplayName); }
        }
        // button actions
        private void actionSaveAs()
        {
            string themeName;
            // The existing names fill the list of the input box, so an existing theme can be
            // picked and then overwritten after confirmation.
            string[] existingThemes = myThemes.GetAllNames();

            // Get the new theme name (with combo ability), constrained by existing theme names
            bool ok;
            themeName = NewThemeName();
            ok = DalleZo.Utility.InputBox.ExecuteCombo("Save Theme As", "New theme name:", 
                existingThemes, ref themeName, this);
            // ok is false when the input box is cancelled. Nothing is saved in that case.
            if (!ok)
                return; // user pressed  cancel

            if (!IsThemeBaseNameValid(themeName))
            {
                MessageBox.Show("Not a valid theme name");
                return;
            }

            // ThemeExists checks the combo, not the collection, so it matches what the user sees.
            if (ThemeExists(themeName))
            {
                if (DalleZo.Utility.InputBox.Confirm("Overwrite theme '" + themeName + "'?", "Theme already exists"))
                {
                    SaveExistingTheme(themeName);
                    // Overwriting keeps the existing combo item. Selecting it switches the combo
                    // to the overwritten theme.
                    SelectThemeInCombo(themeName);
                }
            }
            else
            {
                // new theme
                SaveNewTheme(themeName);
            }
            // Runs after every path that got past the checks, so the buttons match the new combo
            // state.
            SetButtonsState();
        }
        private void actionSave()
        {
            // For the private entry the base name is empty, which IsThemeBaseNameValid checks
            // before anything is saved.
            string themeName = SelectedThemeBaseName;

            if (!IsThemeBaseNameValid(themeName))
            {
                MessageBox.Show("Not a valid theme name");
                return;
            }

            if (ThemeExists(themeName))
            {
                // Nothing is written unless the user confirms.
                if (DalleZo.Utility.InputBox.Confirm("Save changes to theme " + themeName + "?", ""))
                {
                    SaveExistingTheme(themeName);
                }
            }
            else 
            {
                if (DalleZo.Utility.InputBox.Confirm("Create new theme " + themeName + "?", ""))
                {
                    SaveNewTheme(themeName);
                }
            }
            SetButtonsState();
        }
        private void actionApplyChanges()
        {
            string themeName = SelectedThemeBaseName;

            if (!IsThemeBaseNameValid(themeName))
            {
                MessageBox.Show("Not a valid theme name");
                return;
            }

            // Unlike actionSave, this overwrites an existing theme without asking.
            if (ThemeExists(themeName))
            {
                SaveExistingTheme(themeName);
            }
            else 
            {
                // A name not yet in the combo still asks before a new theme is created.
                if (DalleZo.Utility.InputBox.Confirm("Create new theme " + themeName + "?", ""))
                {
                    SaveNewTheme(themeName);
                }
            }
            SetButtonsState();
        }
        

        private void actionDelete()
        {
            string themeName = SelectedThemeBaseName;

            if (!ThemeExists(themeName))
            {
                MessageBox.Show("Theme does not exist");
                return;
            }
            // The default theme may not be deleted. The Delete button is also disabled for it in
            // SetButtonsState.
            if (themeName == myThemes.DefaultThemeName)
            {
                MessageBox.Show("Cannot delete default theme");
                return;
            }

            // The confirmation comes last, after both checks have passed.
            if (DalleZo.Utility.InputBox.Confirm("Delete theme " + themeName + "?", ""))
            {
                DeleteTheme(themeName);
            }
            SetButtonsState();
        }
        private void actionApplyTo()
        {
            // default behavior
            actionApplyToAllWorkspaces();
        }

        private void actionApplyToCurrentForm()
        {
            // Wraps the apply in one undo step so it can be reverted as a unit.
            DalleZo.Utility.Undo.UndoBuffer.Get.BeginCompositeAction("Apply theme to the current form");
            // GetTheme writes the controls into myBaseTheme, and that same record goes to the
            // collection.
            myThemes.ApplyThemeToForm(this.GetTheme(), myActiveControlsParent);
            DalleZo.Utility.Undo.UndoBuffer.Get.EndCompositeAction();
        }
        private SpreadMatrixForm[] GetSiblingForms()
        {
            Type type = typeof(SpreadMatrixForm);
            // The as-cast gives null when the parent is not an AvalancheForm, and that null is
            // passed on to GetFormsOfType.
            DalleZo.Avalanche.PlugIn.AvalancheForm avCaller = myActiveControlsParent as DalleZo.Avalanche.PlugIn.AvalancheForm;
            // The cast assumes GetFormsOfType returns an array whose element type is
            // SpreadMatrixForm.
            return (SpreadMatrixForm[])FormHierarchyUtility.GetFormsOfType(avCaller, FormHierarchyUtility.HierarchyLevel.Workspace, type);
        }

        private void actionApplyToCurrentWorkspace()
        {
            SpreadMatrixForm[] workWinForms = this.GetSiblingForms();

            DalleZo.Utility.Undo.UndoBuffer.Get.BeginCompositeAction("Apply theme to all Spread Matrix forms on the current page");
            foreach (SpreadMatrixForm form in workWinForms)
                myThemes.ApplyThemeToForm(this.GetTheme(), form);
            DalleZo.Utility.Undo.UndoBuffer.Get.EndCompositeAction();
        }
        private void actionApplyToAllWorkspaces()
        {
            // Applying to every window uses a global undo action instead of a composite one,
            // because it spans all workspaces.
            DalleZo.Utility.Undo.UndoBuffer.Get.BeginGlobalAction("Apply theme to all Spread Matrix forms");
            // The collection applies the theme to all forms, so this scope does not need the
            // parent form.
            myThemes.ApplyThemeToAll(this.GetTheme());
            DalleZo.Utility.Undo.UndoBuffer.Get.EndGlobalAction();
        }
        private void actionSetDefaultTheme()
        {
            string themeName = SelectedThemeBaseName;
            if (!IsThemeBaseNameValid(themeName))
            {
                MessageBox.Show("Not a valid theme name");
                return;
            }
            if (!ThemeExists(themeName))
            {
                MessageBox.Show("Theme does not exist");
                return;
            }
            // The collection is updated first. The combo then moves its single default mark to
            // this entry.
            myThemes.DefaultThemeName = themeName;
            // Next have to change to combo
            SetDefaultMarkInCombo(themeName);
            SetButtonsState();
        }

        #endregion

        #region event handlers

        private void comboBoxTheme_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            // Switching themes discards the pending modified state. The edits are lost, and the
            // newly loaded theme starts clean.
            ClearModifiedMarks();
            OnSelectedThemeChanged(SelectedThemeDisplayName);
            SetButtonsState();
        }

        private void btnThemeSave_Click(object sender, System.EventArgs e)
        {
            // If the colour check fails and the user declines to keep the changes, nothing is
            // saved.
            if (!VerifyDialogData())
                return;

            actionSave();
        }
        private void btnThemeSaveAs_Click(object sender, System.EventArgs e)
        {
            // Same check as Save, run before the name is asked for.
            if (!VerifyDialogData())
                return;

            actionSaveAs();
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // A plain OK or Apply click applies to the current window only. The other scopes come
            // from the popup items.
            cmenuApplyToActiveForm(null, null);
        }
        private void btnApplyTo_Click(object sender, System.EventArgs e)
        {
            // Apply runs the same handler as OK. Inside it, btnOK.Focused decides whether the
            // dialog closes.
            cmenuApplyToActiveForm(null, null);
        }

        private ContextMenu GetApplyToContextMenu()
        {
            return new System.Windows.Forms.ContextMenu(GetApplyToMenuItems());
        }
        private MenuItem [] GetApplyToMenuItems()
        {
            // A new array is built on each call. The items invoke this dialog's handlers for the
            // three apply scopes.
            MenuItem[] items = new MenuItem[3];
            items[0] = new MenuItem("Apply settings to the current window", new System.EventHandler(this.cmenuApplyToActiveForm));
            items[1] = new MenuItem("Apply settings to all strip calculator windows on this page", new System.EventHandler(this.cmenuApplyToActiveWorkspace));
            items[2] = new MenuItem("Apply settings to all strip calculator windows", new System.EventHandler(this.cmenuApplyToAll));
            return items;
        }
        private void cmenuApplyToActiveForm(object sender, System.EventArgs e)
        {
            if (!VerifyDialogData())
            {
                // Resetting DialogResult to None keeps an OK click from closing the dialog after
                // the colour check was declined.
                this.DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }

            actionApplyToCurrentForm();

            // The dialog closes only when the action came from the OK button; Apply leaves it
            // open.
            if (btnOK.Focused)
                this.Close();   // no new theme - the NoName mode will work
        }
        private void cmenuApplyToActiveWorkspace(object sender, System.EventArgs e)
        {
            // Runs the same colour check before applying to every spread matrix form on the page.
            if (!VerifyDialogData())
                return;

            actionApplyToCurrentWorkspace();

            if (btnOK.Focused)
                this.Close();   // no new theme - the NoName mode will work
        }
        private void cmenuApplyToAll(object sender, System.EventArgs e)
        {
            // Runs the same colour check before applying to every spread matrix form.
            if (!VerifyDialogData())
                return;

            actionApplyToAllWorkspaces();

            if (btnOK.Focused)
                this.Close();   // no new theme - the NoName mode will work
        }

        private void btnThemeDelete_Click(object sender, System.EventArgs e)
        {
            // actionDelete checks existence and the default name and asks for confirmation before
            // removing anything.
            actionDelete();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
        }
        private void btnSetAsDefault_Click(object sender, System.EventArgs e)
        {
            // actionSetDefaultTheme only accepts a valid name that is listed in the combo.
            actionSetDefaultTheme();
        }

        #endregion

        #region class tools
        public static bool Execute(Control activeControl, 
            Form parentForm,
            ref ThemeRecord theme)
        {
            // The constructor takes the collection reference that the Dispose call below releases.
            SpreadMatrixPropertyDialog dialog = new SpreadMatrixPropertyDialog();
            dialog.myActiveContol = activeControl;
            dialog.myActiveControlsParent = parentForm;

            // the current theme is uploaded to the dialog
            dialog.SetTheme(theme);
            // show dialog

            bool dialogWasOK = (dialog.ShowDialog(parentForm) == System.Windows.Forms.DialogResult.OK);
            // On OK, the caller's theme is disposed and replaced by the dialog's working copy, so
            // the caller must not keep the old reference.
            if (dialogWasOK)
            {
                // a forgotten theme must not remain in the original, 
                // or it will be freed outside of its ThemeRecordCollection
                theme.Dispose();    // recognizes private theme
                // take current theme out of the dialog
                theme = dialog.GetTheme();
            }

            dialog.Dispose();

            // Dispose releases the collection instance taken in the constructor.
            return dialogWasOK == true;
        }
        #endregion

        #region events handlers
        private void OnColorChanged(object sender, Color c)
        {
            // Every change event, whatever its source, funnels into OnAnythingChanged.
            OnAnythingChanged();
        }
        private void OnSelectedFontChanged(object sender, FontPickerControl.SelectedFontChangedArgs args)
        {
            OnAnythingChanged();
        }
        private void OnNumericUpDownChanged(object sender, EventArgs e)
        {
            OnAnythingChanged();
        }
        private void OnCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // This guard keeps the alternate count at 1 or more whenever alternation is on.
            if (cbAlernateEvery.Checked && numericUpDownAlternateEvery.Value < 1)
                numericUpDownAlternateEvery.Value = 1;

            OnAnythingChanged();
        }


        private void OnCbAlternateEveryCheckedChanged(object sender, System.EventArgs e)
        {
            // The up-down can be used only while alternation is on. getData stores -1 instead of
            // its value when alternation is off.
            numericUpDownAlternateEvery.Enabled = cbAlernateEvery.Checked;
            OnAnythingChanged();
        }
        private void numericUpDownAlternateEvery_ValueChanged(object sender, System.EventArgs e)
        {
            OnAnythingChanged();
        }

        private void OnSelectedValueChanged(object sender, EventArgs e)
        {
            OnAnythingChanged();
        }

        private void OnAnythingChanged()
        {
            // Ignores changes raised while SetActiveTheme fills the controls.
            if (!myCatchDialogChanges)
                return;

            // Only the first change after a load updates the combo mark and buttons; later changes
            // return early.
            if (myIsDirty)
                return;

            myIsDirty = true;
            // For the private theme the base name is empty, so the "(No Name)" entry gets the "*"
            // mark.
            SetModifiedMarkInCombo(SelectedThemeBaseName);
            SetButtonsState();
        }
        private void SetButtonsState()
        {
            // The button states come from the marks on the selected combo entry, not from the
            // collection.
            SThemeInfo thInfo = GetThemeInfo(SelectedThemeDisplayName);
            
            // Set-as-default needs a saved, unmodified, named theme that is not already the
            // default.
            btnSetAsDefault.Enabled = !thInfo.IsDefault && !thInfo.IsPrivate && !thInfo.IsModified;
            // Save applies only to a modified named theme. BringToFront keeps it above any control
            // drawn at the same place.
            btnThemeSave.Visible = !thInfo.IsPrivate && thInfo.IsModified;
            if (btnThemeSave.Visible)
                btnThemeSave.BringToFront();
            btnThemeSaveAs.Enabled = true;
            // Delete needs a saved, unmodified theme that is not the default, which matches the
            // checks in actionDelete.
            btnThemeDelete.Enabled = !thInfo.IsPrivate && !thInfo.IsModified && !thInfo.IsDefault;
        }
        private bool VerifyDialogData()
        {
            // getData only reads the controls, so this check exports nothing into myBaseTheme.
            SSpreadMatrixPropertyDialogData dialogData = this.getData();
            // When colors fail the check, the user may still keep the changes; a "no" answer
            // cancels the calling action.
            if (dialogData.CheckColors())
                return true;

            // The warning from the failed check is followed by the question, and a "yes" returns
            // true.
            string message = dialogData.WarningText + "\nDo you want to keep the changes to the theme?";
            return DalleZo.Utility.InputBox.Confirm(message, "");
        }
        #endregion

        /// <summary>
        /// Display-name details of one combo entry. The private flag is derived from an empty
        /// BaseName, and setting it always empties the name, whatever value is given.
        /// </summary>
        private struct SThemeInfo
        {
            /// <summary>
            /// Empty for the private theme. Otherwise it is the name used in the collection,
            /// without marks.
            /// </summary>
            public string BaseName;
            /// <summary>
            /// True when the display name ends with " (default)".
            /// </summary>
            public bool IsDefault;
            /// <summary>
            /// True when "*" follows the base name.
            /// </summary>
            public bool IsModified;
            public bool IsPrivate
            {
                get { return BaseName.Length == 0; }
                set { BaseName = ""; }
            }
        }
    }
}
