/*
 * Shows a modal dialog that edits a CandlestickProperties value. setProperties loads the colors,
 * plot style, line width and bar count into the controls, and getProperties builds a new value
 * from the controls. Three radio buttons choose the plot style. UpdateEnablements decides which
 * color pickers and the bar counter can be edited for that style, and it runs after loading and on
 * every style change. The line-width combo is built in code and put where a hidden designer
 * placeholder sat.
 */
#region Using Directives

using System;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

#endregion // Using Directives

namespace DalleZo.Avalanche.Charts
{
	public class CandlestickPropertiesDialog : Form
	{
		private System.Windows.Forms.Label lblDnColor;
		private UtilityLibrary.Old.EnhancedColorPicker cpDnColor;
		private UtilityLibrary.Old.EnhancedColorPicker cpUpColor;
		private System.Windows.Forms.Label lblUpColor;
		private System.Windows.Forms.Label lblColor;
		private UtilityLibrary.Old.EnhancedColorPicker cpColor;
		private System.Windows.Forms.RadioButton rbTraditional;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.Button myOkButton;
		private System.Windows.Forms.RadioButton rb2Colored;
		private UtilityLibrary.Old.EnhancedColorPicker cpAlternateColor;
		private System.Windows.Forms.Label lblAlternateColor;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label2;
		private UtilityLibrary.LineWidthCombo cbLineWidth;
		private System.Windows.Forms.ComboBox cbLineWidthPlaceholder;
		private System.Windows.Forms.RadioButton rbNBars;
		private System.Windows.Forms.NumericUpDown numBars;
		private System.Windows.Forms.CheckBox cbSetDefaults;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;

		/// <summary>
		/// No control is bound to this field. It is copied in by setProperties, returned unchanged
		/// by getProperties, and is false if nothing was loaded. Its only effect here is to gate
		/// cpAlternateColor in the traditional style.
		/// </summary>
		private bool myIsAlternateColored = false;
		
		public CandlestickPropertiesDialog()
		{			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The combo lists only the widths in this array, in this order.
			cbLineWidth = new UtilityLibrary.LineWidthCombo(new float[] { -1f, 0f, 1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 4.5f, 5f });
			cbLineWidth.DrawMode = DrawMode.OwnerDrawFixed;
			cbLineWidth.DropDownStyle = ComboBoxStyle.DropDownList;
			cbLineWidth.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			// Location and TabIndex are copied from the hidden placeholder, so the designer layout
			// and tab order are kept. The placeholder sits inside groupBox1, so the new combo must
			// be added to groupBox1 for the copied Location to mean the same spot.
			cbLineWidth.Location = cbLineWidthPlaceholder.Location;
			cbLineWidth.Name = "cbLineWidth";
			cbLineWidth.ShowLegend = true;
			cbLineWidth.Size = new System.Drawing.Size(96, 22);
			cbLineWidth.TabIndex = cbLineWidthPlaceholder.TabIndex;

			groupBox1.Controls.Remove(cbLineWidthPlaceholder);
			groupBox1.Controls.Add(cbLineWidth);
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

		internal void setProperties (CandlestickProperties props)
		{
			cbLineWidth.SelectedWidth = props.LineWidth;
			
			// If the value is none of these three, no radio button is touched and the one checked
			// before stays checked.
			switch (props.PlotStyleTraditional)
			{
				case PlotStyleTraditional.Traditional:
					rbTraditional.Checked = true;
					break;

				case PlotStyleTraditional.MarketConditions:
					rb2Colored.Checked = true;
					break;
				case PlotStyleTraditional.NBars:
					rbNBars.Checked = true;
					break;
			}
			
			cpUpColor.Color = props.UpColor;
			cpDnColor.Color = props.DnColor;
			cpColor.Color = props.Color;			
			cpAlternateColor.Color = props.AlternateColor;

			// This must be set before UpdateEnablements runs, because it decides whether
			// cpAlternateColor is enabled.
			myIsAlternateColored = props.IsAlternateColored;
			// NumericUpDown throws if the value is outside Minimum (1) to Maximum, so a count of 0
			// fails here.
			numBars.Value = props.NumberOfBars;

			// This call is needed because rbTraditional and rb2Colored react only to Click.
			// Checking them in code raises no handler, so the enablements would stay stale.
			UpdateEnablements();
		}

		internal CandlestickProperties getProperties( )
		{
			// Traditional is the fallback when no radio button is checked.
			PlotStyleTraditional pstyle = PlotStyleTraditional.Traditional;
			
			if (rbTraditional.Checked)
			{
				pstyle = PlotStyleTraditional.Traditional;
			}
			else if (rb2Colored.Checked)
			{
				pstyle = PlotStyleTraditional.MarketConditions;
			}
			else if (rbNBars.Checked)
			{
				pstyle = PlotStyleTraditional.NBars;
			}

			return new CandlestickProperties(cpUpColor.Color, cpDnColor.Color, cpColor.Color, 
									cpAlternateColor.Color, pstyle, myIsAlternateColored, 
									cbLineWidth.SelectedWidth, (int)numBars.Value);
		}

		#region // InitializeComponent

		private void InitializeComponent() 
		{
			this.lblDnColor = new System.Windows.Forms.Label();
			this.cpDnColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.cpUpColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.lblUpColor = new System.Windows.Forms.Label();
			this.lblColor = new System.Windows.Forms.Label();
			this.cpColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.rbTraditional = new System.Windows.Forms.RadioButton();
			this.rb2Colored = new System.Windows.Forms.RadioButton();
			this.myCancelButton = new System.Windows.Forms.Button();
			this.myOkButton = new System.Windows.Forms.Button();
			this.cpAlternateColor = new UtilityLibrary.Old.EnhancedColorPicker();
			this.lblAlternateColor = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cbLineWidthPlaceholder = new System.Windows.Forms.ComboBox();
			this.rbNBars = new System.Windows.Forms.RadioButton();
			this.numBars = new System.Windows.Forms.NumericUpDown();
			this.cbSetDefaults = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			((System.ComponentModel.ISupportInitialize)(this.numBars)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblDnColor
			// 
			this.lblDnColor.AutoSize = true;
			this.lblDnColor.Location = new System.Drawing.Point(40, 104);
			this.lblDnColor.Name = "lblDnColor";
			this.lblDnColor.Size = new System.Drawing.Size(69, 16);
			this.lblDnColor.TabIndex = 16;
			this.lblDnColor.Text = "Last < Open:"; 
			this.lblDnColor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cpDnColor
			// 
			this.cpDnColor.BackColor = System.Drawing.Color.White;
			this.cpDnColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.cpDnColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.cpDnColor.DroppedDown = false;
			this.cpDnColor.Is3DArrowButton = true;
			this.cpDnColor.Is3DColorDropDown = true;
			this.cpDnColor.Location = new System.Drawing.Point(128, 104);
			this.cpDnColor.Name = "cpDnColor";
			this.cpDnColor.Selectable = true;
			this.cpDnColor.ShowAlphaSlider = false;
			this.cpDnColor.Size = new System.Drawing.Size(40, 24);
			this.cpDnColor.TabIndex = 13;
			//			
			// cpUpColor
			// 
			this.cpUpColor.BackColor = System.Drawing.Color.White;
			this.cpUpColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.cpUpColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.cpUpColor.DroppedDown = false;
			this.cpUpColor.Is3DArrowButton = true;
			this.cpUpColor.Is3DColorDropDown = true;
			this.cpUpColor.Location = new System.Drawing.Point(128, 72);
			this.cpUpColor.Name = "cpUpColor";
			this.cpUpColor.Selectable = true;
			this.cpUpColor.ShowAlphaSlider = false;
			this.cpUpColor.Size = new System.Drawing.Size(40, 24);
			this.cpUpColor.TabIndex = 12;
			// 
			// lblUpColor
			// 
			this.lblUpColor.AutoSize = true;
			this.lblUpColor.Location = new System.Drawing.Point(40, 72);
			this.lblUpColor.Name = "lblUpColor";
			this.lblUpColor.Size = new System.Drawing.Size(69, 16);
			this.lblUpColor.TabIndex = 13;
			this.lblUpColor.Text = "Last > Open:"; 
			this.lblUpColor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblColor
			// 
			this.lblColor.AutoSize = true;
			this.lblColor.Location = new System.Drawing.Point(24, 24);
			this.lblColor.Name = "lblColor";
			this.lblColor.Size = new System.Drawing.Size(34, 16);
			this.lblColor.TabIndex = 18;
			this.lblColor.Text = "Color:";
			this.lblColor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cpColor
			// 
			this.cpColor.BackColor = System.Drawing.Color.White;
			this.cpColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.cpColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.cpColor.DroppedDown = false;
			this.cpColor.Is3DArrowButton = true;
			this.cpColor.Is3DColorDropDown = true;
			this.cpColor.Location = new System.Drawing.Point(88, 24);
			this.cpColor.Name = "cpColor";
			this.cpColor.Selectable = true;
			this.cpColor.ShowAlphaSlider = false;
			this.cpColor.Size = new System.Drawing.Size(40, 24);
			this.cpColor.TabIndex = 6;
			// 
			// rbTraditional
			// 
			this.rbTraditional.Location = new System.Drawing.Point(192, 24);
			this.rbTraditional.Name = "rbTraditional";
			this.rbTraditional.Size = new System.Drawing.Size(152, 32);
			this.rbTraditional.TabIndex = 14;
			this.rbTraditional.TabStop = true;
			this.rbTraditional.Text = "Use colors to represent session times";
			this.rbTraditional.Click += new System.EventHandler(this.rbTraditional_Click);
			// 
			// rb2Colored
			// 
			this.rb2Colored.Location = new System.Drawing.Point(16, 24);
			this.rb2Colored.Name = "rb2Colored";
			this.rb2Colored.Size = new System.Drawing.Size(168, 32);
			this.rb2Colored.TabIndex = 11;
			this.rb2Colored.TabStop = true;
			this.rb2Colored.Text = "Use colors to represent market conditions";
			this.rb2Colored.Click += new System.EventHandler(this.rb2Colored_Click);
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(208, 312);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.TabIndex = 230;
			this.myCancelButton.Text = "Cancel"; 
			// 
			// myOkButton
			// 
			this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.myOkButton.Location = new System.Drawing.Point(112, 312);
			this.myOkButton.Name = "myOkButton";
			this.myOkButton.TabIndex = 229;
			this.myOkButton.Text = "OK"; 
			// 
			// cpAlternateColor
			// 
			this.cpAlternateColor.BackColor = System.Drawing.Color.White;
			this.cpAlternateColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.cpAlternateColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.cpAlternateColor.DroppedDown = false;
			this.cpAlternateColor.Is3DArrowButton = true;
			this.cpAlternateColor.Is3DColorDropDown = true;
			this.cpAlternateColor.Location = new System.Drawing.Point(272, 24);
			this.cpAlternateColor.Name = "cpAlternateColor";
			this.cpAlternateColor.Selectable = true;
			this.cpAlternateColor.ShowAlphaSlider = false;
			this.cpAlternateColor.Size = new System.Drawing.Size(40, 24);
			this.cpAlternateColor.TabIndex = 7;
			// 
			// lblAlternateColor
			// 
			this.lblAlternateColor.AutoSize = true;
			this.lblAlternateColor.Location = new System.Drawing.Point(160, 24);
			this.lblAlternateColor.Name = "lblAlternateColor";
			this.lblAlternateColor.Size = new System.Drawing.Size(83, 16);
			this.lblAlternateColor.TabIndex = 20;
			this.lblAlternateColor.Text = "Alternate Color:";
			this.lblAlternateColor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(40, 144);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(61, 16);
			this.label2.TabIndex = 40;
			this.label2.Text = "Line Width:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbLineWidthPlaceholder
			// 
			this.cbLineWidthPlaceholder.Location = new System.Drawing.Point(128, 142);
			this.cbLineWidthPlaceholder.Name = "cbLineWidthPlaceholder";
			this.cbLineWidthPlaceholder.Size = new System.Drawing.Size(96, 21);
			this.cbLineWidthPlaceholder.TabIndex = 17;
			this.cbLineWidthPlaceholder.Visible = false;
			//
			// rbNBars
			// 
			this.rbNBars.Location = new System.Drawing.Point(192, 64);
			this.rbNBars.Name = "rbNBars";
			this.rbNBars.Size = new System.Drawing.Size(152, 32);
			this.rbNBars.TabIndex = 15;
			this.rbNBars.TabStop = true;
			this.rbNBars.Text = "Use colors to represent number of bars";
			this.rbNBars.CheckedChanged += new System.EventHandler(this.rbNBars_CheckedChanged);
			//
			// numBars
			// 
			this.numBars.Location = new System.Drawing.Point(240, 104);
			this.numBars.Minimum = 1;
			this.numBars.Name = "numBars";
			this.numBars.Size = new System.Drawing.Size(56, 20);
			this.numBars.TabIndex = 16;
			this.numBars.Value = 3;
			// 
			// cbSetDefaults
			// 
			this.cbSetDefaults.Location = new System.Drawing.Point(16, 184);
			this.cbSetDefaults.Name = "cbSetDefaults";
			this.cbSetDefaults.Size = new System.Drawing.Size(200, 24);
			this.cbSetDefaults.TabIndex = 120;
			this.cbSetDefaults.Text = "Use these settings as defaults"; 
			//
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cpDnColor);
			this.groupBox1.Controls.Add(this.lblDnColor);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.cbLineWidthPlaceholder);
			this.groupBox1.Controls.Add(this.cpUpColor);
			this.groupBox1.Controls.Add(this.rbNBars);
			this.groupBox1.Controls.Add(this.lblUpColor);
			this.groupBox1.Controls.Add(this.numBars);
			this.groupBox1.Controls.Add(this.rbTraditional);
			this.groupBox1.Controls.Add(this.rb2Colored);
			this.groupBox1.Controls.Add(this.cbSetDefaults);
			this.groupBox1.Location = new System.Drawing.Point(16, 80);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(360, 216);
			this.groupBox1.TabIndex = 200;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Plot Style"; 
			//
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cpAlternateColor);
			this.groupBox2.Controls.Add(this.lblAlternateColor);
			this.groupBox2.Controls.Add(this.lblColor);
			this.groupBox2.Controls.Add(this.cpColor);
			this.groupBox2.Location = new System.Drawing.Point(16, 16);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(360, 56);
			this.groupBox2.TabIndex = 199;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Plot Colors"; 
			// 
			// CandlestickPropertiesDialog
			// 
			this.AcceptButton = this.myOkButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(394, 352);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myOkButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CandlestickPropertiesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Plot Properties";
			((System.ComponentModel.ISupportInitialize)(this.numBars)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region // Event handlers

		/// <summary>
		/// In traditional style with myIsAlternateColored false, only cpColor is enabled. With it
		/// true, cpAlternateColor is enabled too. In NBars style, cpColor, cpAlternateColor and
		/// numBars are all enabled. In market-conditions style, only the up and down pickers are
		/// enabled.
		/// </summary>
		private void UpdateEnablements()
		{
			cpUpColor.Enabled = rb2Colored.Checked;
			cpDnColor.Enabled = rb2Colored.Checked;
			cpColor.Enabled = rbTraditional.Checked || rbNBars.Checked;
			cpAlternateColor.Enabled = (rbTraditional.Checked && myIsAlternateColored) || rbNBars.Checked;
			numBars.Enabled = rbNBars.Checked;
		}
		
		private void rb2Colored_Click(object sender, System.EventArgs e)
		{
			UpdateEnablements();
		}

		private void rbTraditional_Click(object sender, System.EventArgs e)
		{
			UpdateEnablements();
		}

		/// <summary>
		/// CheckedChanged fires when rbNBars becomes checked and also when it becomes unchecked, so
		/// keyboard moves into or out of this style still refresh the enablements.
		/// </summary>
		private void rbNBars_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateEnablements();
		}
		
		#endregion // Event handlers

		/// <summary>
		/// This only reports the checkbox. Acting on it is up to the caller after the dialog
		/// closes.
		/// </summary>
		public bool SetDefaults
		{
			get { return cbSetDefaults.Checked; }
		}
	}
}
