/*
 * Modal dialog that edits a cycle annotation's central line color, cycle line color and bar
 * spacing. The caller builds it with the current values and reads the three properties after it
 * closes. IsDefaultChanged reports whether those values should also become defaults.
 * BarsSpacingChanged delivers the spacing while the user changes the spinner, before the dialog
 * closes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Utility;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.Charts.Annotations
{
	public class CyclePropertyDlg : Form
	{
		private CheckBox saveSettings;
		private Button myCancelButton;
		private Button myOkButton;
        private EnhancedColorPicker myCColorCombo;
        private Label laCColor;
		private Label label1;
        private EnhancedColorPicker myLColorCombo;
		private Label label2;
		private NumericUpDown myBarsSpacing;
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public CyclePropertyDlg()
		{
			InitializeComponent();

			// The handler is hooked after InitializeComponent, so the designer's initial value of
			// 1 raises nothing. The overloaded constructor's assignment also runs before any
			// caller can subscribe, so it raises nothing either.
			myBarsSpacing.ValueChanged += new EventHandler(myBarsSpacing_ValueChanged);
		}
		
		public CyclePropertyDlg(Color cLineColor, Color linesColor, int barsSpacing) : this()
		{
			myCColorCombo.Color = cLineColor;
			myLColorCombo.Color = linesColor;
			// NumericUpDown throws ArgumentOutOfRangeException unless barsSpacing lies in the
			// designer's range of 1 to 1000.
			myBarsSpacing.Value = barsSpacing;
		}

		public event BarsSpacingChangedDelegate BarsSpacingChanged;

		/// <summary>
		/// Reflects the "Set as default" box; applying the defaults is left to the caller.
		/// </summary>
		public bool IsDefaultChanged()
		{
			return saveSettings.Checked;
		}

		public Color CentralLineColor
		{
			get { return myCColorCombo.Color; }
		}

		public Color LinesColor
		{
			get { return myLColorCombo.Color; }
		}

		public int BarsSpacing
		{
			get { return (int)myBarsSpacing.Value; }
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
            this.saveSettings = new System.Windows.Forms.CheckBox();
            this.myCancelButton = new System.Windows.Forms.Button();
            this.myOkButton = new System.Windows.Forms.Button();
            this.myCColorCombo = new UtilityLibrary.Old.EnhancedColorPicker();
            this.laCColor = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.myLColorCombo = new UtilityLibrary.Old.EnhancedColorPicker();
            this.myBarsSpacing = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.myBarsSpacing)).BeginInit();
            this.SuspendLayout();
            // 
            // saveSettings
            // 
            this.saveSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.saveSettings.Location = new System.Drawing.Point(32, 128);
            this.saveSettings.Name = "saveSettings";
            this.saveSettings.Size = new System.Drawing.Size(104, 16);
            this.saveSettings.TabIndex = 4;
            this.saveSettings.Text = "Set as default";
            // 
            // myCancelButton
            // 
            this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.myCancelButton.Location = new System.Drawing.Point(112, 160);
            this.myCancelButton.Name = "myCancelButton";
            this.myCancelButton.TabIndex = 6;
            this.myCancelButton.Text = "Cancel";
            // 
            // myOkButton
            // 
            this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.myOkButton.Location = new System.Drawing.Point(24, 160);
            this.myOkButton.Name = "myOkButton";
            this.myOkButton.TabIndex = 5;
            this.myOkButton.Text = "OK";
            // 
            // myCColorCombo
            // 
            this.myCColorCombo.BackColor = System.Drawing.Color.White;
            this.myCColorCombo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.myCColorCombo.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.myCColorCombo.DroppedDown = false;
            this.myCColorCombo.Is3DArrowButton = true;
            this.myCColorCombo.Is3DColorDropDown = false;
            this.myCColorCombo.Location = new System.Drawing.Point(136, 24);
            this.myCColorCombo.Name = "myCColorCombo";
            this.myCColorCombo.Selectable = true;
            this.myCColorCombo.ShowAlphaSlider = false;
            this.myCColorCombo.Size = new System.Drawing.Size(40, 24);
            this.myCColorCombo.TabIndex = 1;
            // 
            // laCColor
            // 
            this.laCColor.Location = new System.Drawing.Point(16, 24);
            this.laCColor.Name = "laCColor";
            this.laCColor.Size = new System.Drawing.Size(104, 24);
            this.laCColor.TabIndex = 18;
            this.laCColor.Text = "Central Line Color:";
            this.laCColor.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 24);
            this.label1.TabIndex = 20;
            this.label1.Text = "Cycle Lines Color:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // myLColorCombo
            // 
            this.myLColorCombo.BackColor = System.Drawing.Color.White;
            this.myLColorCombo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.myLColorCombo.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.myLColorCombo.DroppedDown = false;
            this.myLColorCombo.Is3DArrowButton = true;
            this.myLColorCombo.Is3DColorDropDown = false;
            this.myLColorCombo.Location = new System.Drawing.Point(136, 56);
            this.myLColorCombo.Name = "myLColorCombo";
            this.myLColorCombo.Selectable = true;
            this.myLColorCombo.ShowAlphaSlider = false;
            this.myLColorCombo.Size = new System.Drawing.Size(40, 24);
            this.myLColorCombo.TabIndex = 2;
            // 
            // myBarsSpacing
            // 
            this.myBarsSpacing.Location = new System.Drawing.Point(136, 88);
            this.myBarsSpacing.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.myBarsSpacing.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.myBarsSpacing.Name = "myBarsSpacing";
            this.myBarsSpacing.Size = new System.Drawing.Size(40, 21);
            this.myBarsSpacing.TabIndex = 3;
            this.myBarsSpacing.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 86);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 24);
            this.label2.TabIndex = 22;
            this.label2.Text = "Cycle Number:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CyclePropertyDlg
            // 
            this.AcceptButton = this.myOkButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.myCancelButton;
            this.ClientSize = new System.Drawing.Size(218, 200);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.myBarsSpacing);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.myLColorCombo);
            this.Controls.Add(this.laCColor);
            this.Controls.Add(this.saveSettings);
            this.Controls.Add(this.myCancelButton);
            this.Controls.Add(this.myOkButton);
            this.Controls.Add(this.myCColorCombo);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CyclePropertyDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cycle Properties";
            ((System.ComponentModel.ISupportInitialize)(this.myBarsSpacing)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void myBarsSpacing_ValueChanged(object sender, EventArgs e)
		{
			// The designer's Minimum of 1 already keeps the value positive; the second test only
			// matters if that range is widened.
			if(BarsSpacingChanged != null)
				if(myBarsSpacing.Value > 0)
					BarsSpacingChanged((int)myBarsSpacing.Value);
		}
	}
}
