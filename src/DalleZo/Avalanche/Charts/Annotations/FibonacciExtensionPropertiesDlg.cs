/*
 * Modal dialog that edits the settings of eight level lines, two control lines and a few display
 * flags. A caller fills the public properties before showing the dialog and reads them back after
 * OK. Each array property maps index i to row i+1 through the private accessor properties. Numeric
 * getters parse the text boxes and throw on bad text, so they are safe to read only after OK,
 * because OK validates every numeric box first. Cancel closes the dialog through the form's
 * CancelButton with DialogResult.Cancel.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.Charts.Annotations
{
	public class FibonacciExtensionPropertiesDlg : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.CheckBox myDisplayLine1;
		private System.Windows.Forms.CheckBox myDisplayLine2;
		private System.Windows.Forms.CheckBox myDisplayLine3;
		private System.Windows.Forms.CheckBox myDisplayLine4;
		private System.Windows.Forms.CheckBox myDisplayLine5;
		private System.Windows.Forms.CheckBox myDisplayLine6;
		private System.Windows.Forms.CheckBox myDisplayLine7;
		private System.Windows.Forms.CheckBox myDisplayLine8;
		private System.Windows.Forms.TextBox myLine1Percent;
		private System.Windows.Forms.TextBox myLine2Percent;
		private System.Windows.Forms.TextBox myLine3Percent;
		private System.Windows.Forms.TextBox myLine4Percent;
		private System.Windows.Forms.TextBox myLine5Percent;
		private System.Windows.Forms.TextBox myLine6Percent;
		private System.Windows.Forms.TextBox myLine7Percent;
		private System.Windows.Forms.TextBox myLine8Percent;
		private System.Windows.Forms.TextBox myLine1Width;
		private System.Windows.Forms.TextBox myLine2Width;
		private System.Windows.Forms.TextBox myLine3Width;
		private System.Windows.Forms.TextBox myLine4Width;
		private System.Windows.Forms.TextBox myLine5Width;
		private System.Windows.Forms.TextBox myLine6Width;
		private System.Windows.Forms.TextBox myLine7Width;
		private System.Windows.Forms.TextBox myLine8Width;
		private UtilityLibrary.Old.EnhancedColorPicker myLine1Color;
		private UtilityLibrary.Old.EnhancedColorPicker myLine2Color;
		private UtilityLibrary.Old.EnhancedColorPicker myLine3Color;
		private UtilityLibrary.Old.EnhancedColorPicker myLine4Color;
		private UtilityLibrary.Old.EnhancedColorPicker myLine5Color;
		private UtilityLibrary.Old.EnhancedColorPicker myLine6Color;
		private UtilityLibrary.Old.EnhancedColorPicker myLine7Color;
		private UtilityLibrary.Old.EnhancedColorPicker myLine8Color;
		private System.Windows.Forms.TextBox myControlLine1Width;
		private System.Windows.Forms.TextBox myControlLine2Width;
		private UtilityLibrary.Old.EnhancedColorPicker myControlLine1Color;
		private UtilityLibrary.Old.EnhancedColorPicker myControlLine2Color;
		private System.Windows.Forms.CheckBox myExtendForever;
		private System.Windows.Forms.CheckBox mySetAsDefault;
		private System.Windows.Forms.Button myOkButton;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.CheckBox myDisplayPrices;
		private System.Windows.Forms.CheckBox myDisplayPercents;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// After construction the color pickers are white and every text box is empty, so the
		/// numeric getters throw until a setter or the user fills the boxes.
		/// </summary>
		public FibonacciExtensionPropertiesDlg()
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
				GC.SuppressFinalize(this);
			}
			
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The base call disposes the controls in the Controls collection, which includes every
			// field created by InitializeComponent.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.myDisplayLine1 = new System.Windows.Forms.CheckBox();
			this.myLine1Percent = new System.Windows.Forms.TextBox();
			this.myLine1Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myLine1Width = new System.Windows.Forms.TextBox();
			this.myLine2Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myLine2Percent = new System.Windows.Forms.TextBox();
			this.myDisplayLine2 = new System.Windows.Forms.CheckBox();
			this.myLine2Width = new System.Windows.Forms.TextBox();
			this.myDisplayLine3 = new System.Windows.Forms.CheckBox();
			this.myLine4Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myLine3Width = new System.Windows.Forms.TextBox();
			this.myLine3Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myLine4Percent = new System.Windows.Forms.TextBox();
			this.myDisplayLine4 = new System.Windows.Forms.CheckBox();
			this.myLine4Width = new System.Windows.Forms.TextBox();
			this.myLine3Percent = new System.Windows.Forms.TextBox();
			this.myLine6Percent = new System.Windows.Forms.TextBox();
			this.myDisplayLine6 = new System.Windows.Forms.CheckBox();
			this.myLine6Width = new System.Windows.Forms.TextBox();
			this.myDisplayLine7 = new System.Windows.Forms.CheckBox();
			this.myLine8Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myLine5Width = new System.Windows.Forms.TextBox();
			this.myDisplayLine8 = new System.Windows.Forms.CheckBox();
			this.myLine6Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myLine5Percent = new System.Windows.Forms.TextBox();
			this.myDisplayLine5 = new System.Windows.Forms.CheckBox();
			this.myLine7Percent = new System.Windows.Forms.TextBox();
			this.myLine8Width = new System.Windows.Forms.TextBox();
			this.myLine5Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.myLine7Width = new System.Windows.Forms.TextBox();
			this.myLine8Percent = new System.Windows.Forms.TextBox();
			this.myLine7Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label4 = new System.Windows.Forms.Label();
			this.myControlLine1Width = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.myControlLine1Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label7 = new System.Windows.Forms.Label();
			this.myControlLine2Width = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.myControlLine2Color = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label9 = new System.Windows.Forms.Label();
			this.myExtendForever = new System.Windows.Forms.CheckBox();
			this.myOkButton = new System.Windows.Forms.Button();
			this.myCancelButton = new System.Windows.Forms.Button();
			this.label12 = new System.Windows.Forms.Label();
			this.mySetAsDefault = new System.Windows.Forms.CheckBox();
			this.myDisplayPrices = new System.Windows.Forms.CheckBox();
			this.myDisplayPercents = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(88, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(45, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Percent";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(144, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "Color";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(192, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(34, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Width";
			// 
			// myDisplayLine1
			// 
			this.myDisplayLine1.Location = new System.Drawing.Point(16, 40);
			this.myDisplayLine1.Name = "myDisplayLine1";
			this.myDisplayLine1.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine1.TabIndex = 0;
			this.myDisplayLine1.Text = "Display";
			// 
			// myLine1Percent
			// 
			this.myLine1Percent.Location = new System.Drawing.Point(88, 40);
			this.myLine1Percent.Name = "myLine1Percent";
			this.myLine1Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine1Percent.TabIndex = 1;
			this.myLine1Percent.Text = "";
			// 
			// myLine1Color
			// 
			this.myLine1Color.BackColor = System.Drawing.Color.White;
			this.myLine1Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine1Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine1Color.DroppedDown = false;
			this.myLine1Color.Is3DArrowButton = true;
			this.myLine1Color.Is3DColorDropDown = true;
			this.myLine1Color.Location = new System.Drawing.Point(144, 40);
			this.myLine1Color.Name = "myLine1Color";
			this.myLine1Color.Selectable = true;
			this.myLine1Color.ShowAlphaSlider = false;
			this.myLine1Color.Size = new System.Drawing.Size(40, 20);
			this.myLine1Color.TabIndex = 2;
			this.myLine1Color.TabStop = true;
			// 
			// myLine1Width
			// 
			this.myLine1Width.Location = new System.Drawing.Point(192, 40);
			this.myLine1Width.Name = "myLine1Width";
			this.myLine1Width.Size = new System.Drawing.Size(32, 20);
			this.myLine1Width.TabIndex = 3;
			this.myLine1Width.Text = "";
			// 
			// myLine2Color
			// 
			this.myLine2Color.BackColor = System.Drawing.Color.White;
			this.myLine2Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine2Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine2Color.DroppedDown = false;
			this.myLine2Color.Is3DArrowButton = true;
			this.myLine2Color.Is3DColorDropDown = true;
			this.myLine2Color.Location = new System.Drawing.Point(144, 64);
			this.myLine2Color.Name = "myLine2Color";
			this.myLine2Color.Selectable = true;
			this.myLine2Color.ShowAlphaSlider = false;
			this.myLine2Color.Size = new System.Drawing.Size(40, 20);
			this.myLine2Color.TabIndex = 6;
			this.myLine2Color.TabStop = true;
			// 
			// myLine2Percent
			// 
			this.myLine2Percent.Location = new System.Drawing.Point(88, 64);
			this.myLine2Percent.Name = "myLine2Percent";
			this.myLine2Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine2Percent.TabIndex = 5;
			this.myLine2Percent.Text = "";
			// 
			// myDisplayLine2
			// 
			this.myDisplayLine2.Location = new System.Drawing.Point(16, 64);
			this.myDisplayLine2.Name = "myDisplayLine2";
			this.myDisplayLine2.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine2.TabIndex = 4;
			this.myDisplayLine2.Text = "Display";
			// 
			// myLine2Width
			// 
			this.myLine2Width.Location = new System.Drawing.Point(192, 64);
			this.myLine2Width.Name = "myLine2Width";
			this.myLine2Width.Size = new System.Drawing.Size(32, 20);
			this.myLine2Width.TabIndex = 7;
			this.myLine2Width.Text = "";
			// 
			// myDisplayLine3
			// 
			this.myDisplayLine3.Location = new System.Drawing.Point(16, 88);
			this.myDisplayLine3.Name = "myDisplayLine3";
			this.myDisplayLine3.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine3.TabIndex = 8;
			this.myDisplayLine3.Text = "Display";
			// 
			// myLine4Color
			// 
			this.myLine4Color.BackColor = System.Drawing.Color.White;
			this.myLine4Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine4Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine4Color.DroppedDown = false;
			this.myLine4Color.Is3DArrowButton = true;
			this.myLine4Color.Is3DColorDropDown = true;
			this.myLine4Color.Location = new System.Drawing.Point(144, 112);
			this.myLine4Color.Name = "myLine4Color";
			this.myLine4Color.Selectable = true;
			this.myLine4Color.ShowAlphaSlider = false;
			this.myLine4Color.Size = new System.Drawing.Size(40, 20);
			this.myLine4Color.TabIndex = 14;
			this.myLine4Color.TabStop = true;
			// 
			// myLine3Width
			// 
			this.myLine3Width.Location = new System.Drawing.Point(192, 88);
			this.myLine3Width.Name = "myLine3Width";
			this.myLine3Width.Size = new System.Drawing.Size(32, 20);
			this.myLine3Width.TabIndex = 11;
			this.myLine3Width.Text = "";
			// 
			// myLine3Color
			// 
			this.myLine3Color.BackColor = System.Drawing.Color.White;
			this.myLine3Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine3Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine3Color.DroppedDown = false;
			this.myLine3Color.Is3DArrowButton = true;
			this.myLine3Color.Is3DColorDropDown = true;
			this.myLine3Color.Location = new System.Drawing.Point(144, 88);
			this.myLine3Color.Name = "myLine3Color";
			this.myLine3Color.Selectable = true;
			this.myLine3Color.ShowAlphaSlider = false;
			this.myLine3Color.Size = new System.Drawing.Size(40, 20);
			this.myLine3Color.TabIndex = 10;
			this.myLine3Color.TabStop = true;
			// 
			// myLine4Percent
			// 
			this.myLine4Percent.Location = new System.Drawing.Point(88, 112);
			this.myLine4Percent.Name = "myLine4Percent";
			this.myLine4Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine4Percent.TabIndex = 13;
			this.myLine4Percent.Text = "";
			// 
			// myDisplayLine4
			// 
			this.myDisplayLine4.Location = new System.Drawing.Point(16, 112);
			this.myDisplayLine4.Name = "myDisplayLine4";
			this.myDisplayLine4.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine4.TabIndex = 12;
			this.myDisplayLine4.Text = "Display";
			// 
			// myLine4Width
			// 
			this.myLine4Width.Location = new System.Drawing.Point(192, 112);
			this.myLine4Width.Name = "myLine4Width";
			this.myLine4Width.Size = new System.Drawing.Size(32, 20);
			this.myLine4Width.TabIndex = 15;
			this.myLine4Width.Text = "";
			// 
			// myLine3Percent
			// 
			this.myLine3Percent.Location = new System.Drawing.Point(88, 88);
			this.myLine3Percent.Name = "myLine3Percent";
			this.myLine3Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine3Percent.TabIndex = 9;
			this.myLine3Percent.Text = "";
			// 
			// myLine6Percent
			// 
			this.myLine6Percent.Location = new System.Drawing.Point(88, 160);
			this.myLine6Percent.Name = "myLine6Percent";
			this.myLine6Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine6Percent.TabIndex = 21;
			this.myLine6Percent.Text = "";
			// 
			// myDisplayLine6
			// 
			this.myDisplayLine6.Location = new System.Drawing.Point(16, 160);
			this.myDisplayLine6.Name = "myDisplayLine6";
			this.myDisplayLine6.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine6.TabIndex = 20;
			this.myDisplayLine6.Text = "Display";
			// 
			// myLine6Width
			// 
			this.myLine6Width.Location = new System.Drawing.Point(192, 160);
			this.myLine6Width.Name = "myLine6Width";
			this.myLine6Width.Size = new System.Drawing.Size(32, 20);
			this.myLine6Width.TabIndex = 23;
			this.myLine6Width.Text = "";
			// 
			// myDisplayLine7
			// 
			this.myDisplayLine7.Location = new System.Drawing.Point(16, 184);
			this.myDisplayLine7.Name = "myDisplayLine7";
			this.myDisplayLine7.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine7.TabIndex = 24;
			this.myDisplayLine7.Text = "Display";
			// 
			// myLine8Color
			// 
			this.myLine8Color.BackColor = System.Drawing.Color.White;
			this.myLine8Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine8Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine8Color.DroppedDown = false;
			this.myLine8Color.Is3DArrowButton = true;
			this.myLine8Color.Is3DColorDropDown = true;
			this.myLine8Color.Location = new System.Drawing.Point(144, 208);
			this.myLine8Color.Name = "myLine8Color";
			this.myLine8Color.Selectable = true;
			this.myLine8Color.ShowAlphaSlider = false;
			this.myLine8Color.Size = new System.Drawing.Size(40, 20);
			this.myLine8Color.TabIndex = 30;
			this.myLine8Color.TabStop = true;
			// 
			// myLine5Width
			// 
			this.myLine5Width.Location = new System.Drawing.Point(192, 136);
			this.myLine5Width.Name = "myLine5Width";
			this.myLine5Width.Size = new System.Drawing.Size(32, 20);
			this.myLine5Width.TabIndex = 19;
			this.myLine5Width.Text = "";
			// 
			// myDisplayLine8
			// 
			this.myDisplayLine8.Location = new System.Drawing.Point(16, 208);
			this.myDisplayLine8.Name = "myDisplayLine8";
			this.myDisplayLine8.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine8.TabIndex = 28;
			this.myDisplayLine8.Text = "Display";
			// 
			// myLine6Color
			// 
			this.myLine6Color.BackColor = System.Drawing.Color.White;
			this.myLine6Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine6Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine6Color.DroppedDown = false;
			this.myLine6Color.Is3DArrowButton = true;
			this.myLine6Color.Is3DColorDropDown = true;
			this.myLine6Color.Location = new System.Drawing.Point(144, 160);
			this.myLine6Color.Name = "myLine6Color";
			this.myLine6Color.Selectable = true;
			this.myLine6Color.ShowAlphaSlider = false;
			this.myLine6Color.Size = new System.Drawing.Size(40, 20);
			this.myLine6Color.TabIndex = 22;
			this.myLine6Color.TabStop = true;
			// 
			// myLine5Percent
			// 
			this.myLine5Percent.Location = new System.Drawing.Point(88, 136);
			this.myLine5Percent.Name = "myLine5Percent";
			this.myLine5Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine5Percent.TabIndex = 17;
			this.myLine5Percent.Text = "";
			// 
			// myDisplayLine5
			// 
			this.myDisplayLine5.Location = new System.Drawing.Point(16, 136);
			this.myDisplayLine5.Name = "myDisplayLine5";
			this.myDisplayLine5.Size = new System.Drawing.Size(64, 16);
			this.myDisplayLine5.TabIndex = 16;
			this.myDisplayLine5.Text = "Display";
			// 
			// myLine7Percent
			// 
			this.myLine7Percent.Location = new System.Drawing.Point(88, 184);
			this.myLine7Percent.Name = "myLine7Percent";
			this.myLine7Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine7Percent.TabIndex = 25;
			this.myLine7Percent.Text = "";
			// 
			// myLine8Width
			// 
			this.myLine8Width.Location = new System.Drawing.Point(192, 208);
			this.myLine8Width.Name = "myLine8Width";
			this.myLine8Width.Size = new System.Drawing.Size(32, 20);
			this.myLine8Width.TabIndex = 31;
			this.myLine8Width.Text = "";
			// 
			// myLine5Color
			// 
			this.myLine5Color.BackColor = System.Drawing.Color.White;
			this.myLine5Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine5Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine5Color.DroppedDown = false;
			this.myLine5Color.Is3DArrowButton = true;
			this.myLine5Color.Is3DColorDropDown = true;
			this.myLine5Color.Location = new System.Drawing.Point(144, 136);
			this.myLine5Color.Name = "myLine5Color";
			this.myLine5Color.Selectable = true;
			this.myLine5Color.ShowAlphaSlider = false;
			this.myLine5Color.Size = new System.Drawing.Size(40, 20);
			this.myLine5Color.TabIndex = 18;
			this.myLine5Color.TabStop = true;
			// 
			// myLine7Width
			// 
			this.myLine7Width.Location = new System.Drawing.Point(192, 184);
			this.myLine7Width.Name = "myLine7Width";
			this.myLine7Width.Size = new System.Drawing.Size(32, 20);
			this.myLine7Width.TabIndex = 27;
			this.myLine7Width.Text = "";
			// 
			// myLine8Percent
			// 
			this.myLine8Percent.Location = new System.Drawing.Point(88, 208);
			this.myLine8Percent.Name = "myLine8Percent";
			this.myLine8Percent.Size = new System.Drawing.Size(48, 20);
			this.myLine8Percent.TabIndex = 29;
			this.myLine8Percent.Text = "";
			// 
			// myLine7Color
			// 
			this.myLine7Color.BackColor = System.Drawing.Color.White;
			this.myLine7Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myLine7Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myLine7Color.DroppedDown = false;
			this.myLine7Color.Is3DArrowButton = true;
			this.myLine7Color.Is3DColorDropDown = true;
			this.myLine7Color.Location = new System.Drawing.Point(144, 184);
			this.myLine7Color.Name = "myLine7Color";
			this.myLine7Color.Selectable = true;
			this.myLine7Color.ShowAlphaSlider = false;
			this.myLine7Color.Size = new System.Drawing.Size(40, 20);
			this.myLine7Color.TabIndex = 26;
			this.myLine7Color.TabStop = true;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(264, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(78, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Control Line 1";
			// 
			// myControlLine1Width
			// 
			this.myControlLine1Width.Location = new System.Drawing.Point(408, 40);
			this.myControlLine1Width.Name = "myControlLine1Width";
			this.myControlLine1Width.Size = new System.Drawing.Size(32, 20);
			this.myControlLine1Width.TabIndex = 33;
			this.myControlLine1Width.Text = "";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(368, 40);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(36, 16);
			this.label5.TabIndex = 2;
			this.label5.Text = "Width:";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(264, 40);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(34, 16);
			this.label6.TabIndex = 1;
			this.label6.Text = "Color:";
			// 
			// myControlLine1Color
			// 
			this.myControlLine1Color.BackColor = System.Drawing.Color.White;
			this.myControlLine1Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myControlLine1Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myControlLine1Color.DroppedDown = false;
			this.myControlLine1Color.Is3DArrowButton = true;
			this.myControlLine1Color.Is3DColorDropDown = true;
			this.myControlLine1Color.Location = new System.Drawing.Point(304, 40);
			this.myControlLine1Color.Name = "myControlLine1Color";
			this.myControlLine1Color.Selectable = true;
			this.myControlLine1Color.ShowAlphaSlider = false;
			this.myControlLine1Color.Size = new System.Drawing.Size(40, 20);
			this.myControlLine1Color.TabIndex = 32;
			this.myControlLine1Color.TabStop = true;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(368, 96);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(36, 16);
			this.label7.TabIndex = 2;
			this.label7.Text = "Width:";
			// 
			// myControlLine2Width
			// 
			this.myControlLine2Width.Location = new System.Drawing.Point(408, 96);
			this.myControlLine2Width.Name = "myControlLine2Width";
			this.myControlLine2Width.Size = new System.Drawing.Size(32, 20);
			this.myControlLine2Width.TabIndex = 35;
			this.myControlLine2Width.Text = "";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.Location = new System.Drawing.Point(264, 72);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(78, 16);
			this.label8.TabIndex = 7;
			this.label8.Text = "Control Line 2";
			// 
			// myControlLine2Color
			// 
			this.myControlLine2Color.BackColor = System.Drawing.Color.White;
			this.myControlLine2Color.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myControlLine2Color.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myControlLine2Color.DroppedDown = false;
			this.myControlLine2Color.Is3DArrowButton = true;
			this.myControlLine2Color.Is3DColorDropDown = true;
			this.myControlLine2Color.Location = new System.Drawing.Point(304, 96);
			this.myControlLine2Color.Name = "myControlLine2Color";
			this.myControlLine2Color.Selectable = true;
			this.myControlLine2Color.ShowAlphaSlider = false;
			this.myControlLine2Color.Size = new System.Drawing.Size(40, 20);
			this.myControlLine2Color.TabIndex = 34;
			this.myControlLine2Color.TabStop = true;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(264, 96);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(34, 16);
			this.label9.TabIndex = 1;
			this.label9.Text = "Color:";
			// 
			// myExtendForever
			// 
			this.myExtendForever.Location = new System.Drawing.Point(264, 176);
			this.myExtendForever.Name = "myExtendForever";
			this.myExtendForever.Size = new System.Drawing.Size(184, 24);
			this.myExtendForever.TabIndex = 42;
			this.myExtendForever.Text = "Extend Forever";
			// 
			// myOkButton
			// 
			this.myOkButton.Location = new System.Drawing.Point(272, 264);
			this.myOkButton.Name = "myOkButton";
			this.myOkButton.TabIndex = 100;
			this.myOkButton.Text = "OK";
			this.myOkButton.Click += new System.EventHandler(this.OnOkButtonClicked);
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(368, 264);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.TabIndex = 101;
			this.myCancelButton.Text = "Cancel";
			// 
			// label12
			// 
			this.label12.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label12.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label12.Location = new System.Drawing.Point(16, 248);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(432, 3);
			this.label12.TabIndex = 11;
			// 
			// mySetAsDefault
			// 
			this.mySetAsDefault.Location = new System.Drawing.Point(264, 208);
			this.mySetAsDefault.Name = "mySetAsDefault";
			this.mySetAsDefault.Size = new System.Drawing.Size(184, 24);
			this.mySetAsDefault.TabIndex = 50;
			this.mySetAsDefault.Text = "Use these settings as default";
			// 
			// myDisplayPrices
			// 
			this.myDisplayPrices.Location = new System.Drawing.Point(264, 144);
			this.myDisplayPrices.Name = "myDisplayPrices";
			this.myDisplayPrices.Size = new System.Drawing.Size(184, 16);
			this.myDisplayPrices.TabIndex = 40;
			this.myDisplayPrices.Text = "Display Prices";
			// 
			// myDisplayPercents
			// 
			this.myDisplayPercents.Location = new System.Drawing.Point(264, 160);
			this.myDisplayPercents.Name = "myDisplayPercents";
			this.myDisplayPercents.Size = new System.Drawing.Size(176, 16);
			this.myDisplayPercents.TabIndex = 41;
			this.myDisplayPercents.Text = "Display Percents";
			// 
			// label10
			// 
			this.label10.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label10.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label10.Location = new System.Drawing.Point(352, 24);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(96, 3);
			this.label10.TabIndex = 11;
			// 
			// label11
			// 
			this.label11.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label11.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label11.Location = new System.Drawing.Point(352, 80);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(96, 3);
			this.label11.TabIndex = 11;
			// 
			// FibonacciExtensionPropertiesDlg
			// 
			this.AcceptButton = this.myOkButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(466, 304);
			this.Controls.Add(this.myDisplayPercents);
			this.Controls.Add(this.myDisplayPrices);
			this.Controls.Add(this.mySetAsDefault);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myOkButton);
			this.Controls.Add(this.myExtendForever);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.myLine1Width);
			this.Controls.Add(this.myLine1Percent);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.myLine2Percent);
			this.Controls.Add(this.myLine2Width);
			this.Controls.Add(this.myLine3Width);
			this.Controls.Add(this.myLine4Percent);
			this.Controls.Add(this.myLine4Width);
			this.Controls.Add(this.myLine3Percent);
			this.Controls.Add(this.myLine6Percent);
			this.Controls.Add(this.myLine6Width);
			this.Controls.Add(this.myLine5Width);
			this.Controls.Add(this.myLine5Percent);
			this.Controls.Add(this.myLine7Percent);
			this.Controls.Add(this.myLine8Width);
			this.Controls.Add(this.myLine7Width);
			this.Controls.Add(this.myLine8Percent);
			this.Controls.Add(this.myControlLine1Width);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.myControlLine2Width);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.myLine1Color);
			this.Controls.Add(this.myDisplayLine1);
			this.Controls.Add(this.myLine2Color);
			this.Controls.Add(this.myDisplayLine2);
			this.Controls.Add(this.myDisplayLine3);
			this.Controls.Add(this.myLine4Color);
			this.Controls.Add(this.myLine3Color);
			this.Controls.Add(this.myDisplayLine4);
			this.Controls.Add(this.myDisplayLine6);
			this.Controls.Add(this.myDisplayLine7);
			this.Controls.Add(this.myLine8Color);
			this.Controls.Add(this.myDisplayLine8);
			this.Controls.Add(this.myLine6Color);
			this.Controls.Add(this.myDisplayLine5);
			this.Controls.Add(this.myLine5Color);
			this.Controls.Add(this.myLine7Color);
			this.Controls.Add(this.myControlLine1Color);
			this.Controls.Add(this.myControlLine2Color);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.label11);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FibonacciExtensionPropertiesDlg";
			this.Text = "Fibonacci Extension Properties";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each accessor builds a new array in row order 1 to 8. All four must keep the same order,
		/// because the public array properties pair index i of one array with index i of the
		/// others.
		/// </summary>
		private TextBox[] LinePercentTextBoxes 
		{
			get
			{
				TextBox[] boxes = {myLine1Percent, myLine2Percent, myLine3Percent, myLine4Percent, 
								   myLine5Percent, myLine6Percent, myLine7Percent, myLine8Percent};
				return boxes;
			}
		}
		private CheckBox[] DisplayLineCheckBoxes 
		{
			get
			{
				CheckBox[] boxes = {myDisplayLine1, myDisplayLine2, myDisplayLine3, myDisplayLine4,
								    myDisplayLine5, myDisplayLine6, myDisplayLine7, myDisplayLine8};
				return boxes;
			}
		}
		private TextBox[] LineWidthTextBoxes 
		{
			get
			{
				TextBox[] boxes = {myLine1Width, myLine2Width, myLine3Width, myLine4Width,
								   myLine5Width, myLine6Width, myLine7Width, myLine8Width};
				return boxes;
			}
		}
		private EnhancedColorPicker[] LineColorControls 
		{
			get 
			{
				EnhancedColorPicker[] boxes = {myLine1Color, myLine2Color, myLine3Color, myLine4Color,
											   myLine5Color, myLine6Color, myLine7Color, myLine8Color };
				return boxes;
			}
		}

		/// <summary>
		/// Gets/sets the percents of the lines
		/// </summary>
		public double[] LinePercents
		{
			// Each box is parsed with the invariant culture, so a period is the decimal separator
			// whatever the user's locale is. Empty or non-numeric text throws FormatException.
			get
			{
				TextBox[] textBoxes = LinePercentTextBoxes;
				double[] result = new double[textBoxes.Length];
				for (int i = 0; i < textBoxes.Length; i++)
				{
					result[i] = double.Parse(textBoxes[i].Text, CultureInfo.InvariantCulture);
				}
				return result;
			}
			// Only value.Length rows are written, starting at row 1. A shorter array leaves the
			// later rows unchanged, and an array longer than eight throws
			// IndexOutOfRangeException.
			set
			{
				TextBox[] textBoxes = LinePercentTextBoxes;
				for (int i = 0; i < value.Length; i++)
				{
					textBoxes[i].Text = value[i].ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		/// <summary>
		/// Gets/sets the values determining if each line should be displayed
		/// </summary>
		public bool[] DisplayLines
		{
			get
			{
				CheckBox[] checkBoxes = DisplayLineCheckBoxes;
				bool[] result = new bool[checkBoxes.Length];
				for (int i = 0; i < checkBoxes.Length; i++)
				{
					result[i] = checkBoxes[i].Checked;
				}
				return result;
			}
			set 
			{
				CheckBox[] checkBoxes = DisplayLineCheckBoxes;
				// Like the percents setter, this writes only as many rows as the array holds.
				for (int i = 0; i < value.Length; i++)
				{
					checkBoxes[i].Checked = value[i];
				}
			}
		}

		/// <summary>
		/// Gets/sets the widths of the lines
		/// </summary>
		public int[] LineWidths
		{
			// The getter does no range check itself; widths below 1 are rejected only by
			// ValidateContent when OK is clicked.
			get
			{
				TextBox[] textBoxes = LineWidthTextBoxes;
				int[] result = new int[textBoxes.Length];
				for (int i = 0; i < textBoxes.Length; i++)
				{
					result[i] = int.Parse(textBoxes[i].Text, CultureInfo.InvariantCulture);
				}
				return result;
			}
			set 
			{
				TextBox[] textBoxes = LineWidthTextBoxes;
				// Widths are written in the invariant culture, so the getter can parse them back
				// unchanged.
				for (int i = 0; i < value.Length; i++)
				{
					textBoxes[i].Text = value[i].ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		/// <summary>
		/// Gets/sets the colors of the lines
		/// </summary>
		public Color[] LineColors
		{
			// Colors come straight from the pickers, so this getter cannot fail on user input.
			get
			{
				EnhancedColorPicker[] colorControls = LineColorControls;
				Color[] result = new Color[colorControls.Length];
				for (int i = 0; i < colorControls.Length; i++)
				{
					result[i] = colorControls[i].Color;
				}
				return result;
			}
			set 
			{
				EnhancedColorPicker[] colorControls = LineColorControls;
				for (int i = 0; i < value.Length; i++)
				{
					colorControls[i].Color = value[i];
				}
			}
		}

		/// <summary>
		/// Gets/sets the width of the first control line
		/// </summary>
		public int ControlLine1Width
		{
			// This throws if the box holds anything other than an integer in the invariant
			// culture.
			get
			{
				return int.Parse(myControlLine1Width.Text, CultureInfo.InvariantCulture);
			}
			set
			{
				myControlLine1Width.Text = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Gets/sets the width of the second control line
		/// </summary>
		public int ControlLine2Width
		{
			get
			{
				return int.Parse(myControlLine2Width.Text, CultureInfo.InvariantCulture);
			}
			set
			{
				myControlLine2Width.Text = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Gets/sets the color of the first control line
		/// </summary>
		public Color ControlLine1Color
		{
			get
			{
				return myControlLine1Color.Color;
			}
			set
			{
				myControlLine1Color.Color = value;
			}
		}

		/// <summary>
		/// Gets/sets the color of the second control line
		/// </summary>
		public Color ControlLine2Color
		{
			get
			{
				return myControlLine2Color.Color;
			}
			set
			{
				myControlLine2Color.Color = value;
			}
		}

		/// <summary>
		/// Gets/sets the value indicating if the tool should extend forever
		/// </summary>
		public bool ExtendForever
		{
			get
			{
				return myExtendForever.Checked;
			}
			set
			{
				myExtendForever.Checked = value;
			}
		}

		/// <summary>
		/// Gets the value indicating if the settings should be used as default
		/// </summary>
		public bool SetAsDefaults
		{
			// There is no setter, so the box starts unchecked in each new dialog and only the user
			// can tick it.
			get
			{
				return mySetAsDefault.Checked;
			}
		}

		/// <summary>
		/// Reads and writes the checkbox directly without any conversion.
		/// </summary>
		public bool DisplayPrices
		{
			get
			{
				return myDisplayPrices.Checked;
			}
			set
			{
				myDisplayPrices.Checked = value;
			}
		}

		public bool DisplayPercents
		{
			get
			{
				return myDisplayPercents.Checked;
			}
			set
			{
				myDisplayPercents.Checked = value;
			}
		}

		/// <summary>
		/// Checks run in this order: percents, then line widths, then the two control-line widths.
		/// The method stops at the first bad box and gives it focus so the user lands on it. A
		/// percent only has to parse as a double, so any sign or size that parses is accepted,
		/// while widths must be integers of at least 1.
		/// </summary>
		private bool ValidateContent()
		{
			// Validate the percents
			foreach (TextBox tb in LinePercentTextBoxes)
			{
				// Catching Exception covers both FormatException and OverflowException from
				// double.Parse.
				try 
				{
					double.Parse(tb.Text, CultureInfo.InvariantCulture);
				} 
				catch (Exception) 
				{ 
					tb.Focus(); 
					return false;
				}
			}

			// Validate the widths
			foreach (TextBox tb in LineWidthTextBoxes)
			{
				if (!ValidateWidthTextBox(tb)) return false;
			}
			if (!ValidateWidthTextBox(myControlLine1Width)) return false;
			if (!ValidateWidthTextBox(myControlLine2Width)) return false;

			return true;
		}

		private bool ValidateWidthTextBox(TextBox tb)
		{
			try
			{
				int value = int.Parse(tb.Text, CultureInfo.InvariantCulture);
				// Throwing here routes an out-of-range value through the same catch as unparsable
				// text. For example, "0" parses to 0, fails the check, gets focus and returns
				// false, exactly like "abc".
				if (value < 1) throw new ArgumentOutOfRangeException();
			}
			catch (Exception)
			{
				tb.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// When validation fails the dialog stays open with focus on the offending box. When it
		/// passes, setting DialogResult to OK before Close makes ShowDialog return OK, and every
		/// numeric getter can then be read without throwing.
		/// </summary>
		private void OnOkButtonClicked(object sender, EventArgs e)
		{
			if (ValidateContent())
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}
	}
}
