/*
 * A modal dialog for editing one level line: its level value, label text, color, dash style and
 * line width. The second constructor fills the controls, formatting the level through the given
 * FormatDefinition, and the caller reads the Data properties once the dialog returns. Clicking OK
 * validates the level and width; on failure it sets a one-shot flag that OnClosing consumes to
 * cancel the close the OK button's DialogResult would otherwise cause. The width box accepts only
 * digit and control keys and is rechecked on every text change.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.ComponentModel;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Summary description for LevelLineDlg.
	/// </summary>
	internal class LevelLineDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox myLevelTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox myText;
		private System.Windows.Forms.Label label3;
		private UtilityLibrary.Old.EnhancedColorPicker myColorCombo;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox myStyleCombo;
		private System.Windows.Forms.Button myOkButton;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.CheckBox saveSettings;
		private System.Windows.Forms.TextBox txtWidth;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private double myLevel;
		private FormatDefinition myFormatDef;
		/// <summary>
		/// One-shot flag: set by a failed OK validation, cleared by the next OnClosing after it
		/// cancels that close.
		/// </summary>
		bool myPreventNextClose;

		public LevelLineDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Every item must be a DashStyle, because OnDrawLineStyle and LineStyle cast items
			// back to DashStyle.
			foreach (DashStyle style in new DashStyle[] { DashStyle.Solid, DashStyle.Dash, DashStyle.DashDot, DashStyle.DashDotDot, DashStyle.Dot } )
				myStyleCombo.Items.Add(style);
		}
		/// <summary>
		/// Chains to this() so the controls exist before being filled; formatDef must not be null,
		/// since Format is called here and ParsePrice later.
		/// </summary>
		public LevelLineDlg(double level, FormatDefinition formatDef,
			Color color, string text, DashStyle dashStyle, int width) : this()
		{
			myLevel = level;
			myFormatDef = formatDef;
			myLevelTextBox.Text = myFormatDef.Format(myLevel);
			myColorCombo.Color = color;
			myText.Text = text;
			myStyleCombo.SelectedItem = dashStyle;
			txtWidth.Text = width.ToString();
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
			if ( disposing && components != null )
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
			this.label1 = new System.Windows.Forms.Label();
			this.myLevelTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.myText = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.myColorCombo = new UtilityLibrary.Old.EnhancedColorPicker();
			this.label4 = new System.Windows.Forms.Label();
			this.myStyleCombo = new System.Windows.Forms.ComboBox();
			this.myOkButton = new System.Windows.Forms.Button();
			this.myCancelButton = new System.Windows.Forms.Button();
			this.saveSettings = new System.Windows.Forms.CheckBox();
			this.txtWidth = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(34, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Level:";
			// 
			// myLevelTextBox
			// 
			this.myLevelTextBox.Location = new System.Drawing.Point(56, 8);
			this.myLevelTextBox.Name = "myLevelTextBox";
			this.myLevelTextBox.Size = new System.Drawing.Size(64, 20);
			this.myLevelTextBox.TabIndex = 1;
			this.myLevelTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(16, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(29, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Text:";
			// 
			// myText
			// 
			this.myText.Location = new System.Drawing.Point(56, 40);
			this.myText.Name = "myText";
			this.myText.Size = new System.Drawing.Size(360, 20);
			this.myText.TabIndex = 3;
			this.myText.Text = "";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(136, 10);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(34, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Color:";
			// 
			// myColorCombo
			// 
			this.myColorCombo.BackColor = System.Drawing.Color.White;
			this.myColorCombo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myColorCombo.Color = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.myColorCombo.DroppedDown = false;
			this.myColorCombo.Is3DArrowButton = true;
			this.myColorCombo.Is3DColorDropDown = false;
			this.myColorCombo.Location = new System.Drawing.Point(170, 6);
			this.myColorCombo.Name = "myColorCombo";
			this.myColorCombo.Selectable = true;
			this.myColorCombo.ShowAlphaSlider = false;
			this.myColorCombo.Size = new System.Drawing.Size(40, 24);
			this.myColorCombo.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(224, 10);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(33, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "Style:";
			// 
			// myStyleCombo
			// 
			this.myStyleCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.myStyleCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.myStyleCombo.Location = new System.Drawing.Point(256, 8);
			this.myStyleCombo.Name = "myStyleCombo";
			this.myStyleCombo.Size = new System.Drawing.Size(64, 21);
			this.myStyleCombo.TabIndex = 7;
			this.myStyleCombo.DrawItem += new DrawItemEventHandler(OnDrawLineStyle); 
			// 
			// myOkButton
			// 
			this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.myOkButton.Location = new System.Drawing.Point(240, 72);
			this.myOkButton.Name = "myOkButton";
			this.myOkButton.TabIndex = 21;
			this.myOkButton.Text = "OK";
			this.myOkButton.Click += new System.EventHandler(OnOkButtonClicked);
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(328, 72);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.TabIndex = 22;
			this.myCancelButton.Text = "Cancel";
			// 
			// saveSettings
			// 
			this.saveSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.saveSettings.Location = new System.Drawing.Point(64, 76);
			this.saveSettings.Name = "saveSettings";
			this.saveSettings.Size = new System.Drawing.Size(104, 16);
			this.saveSettings.TabIndex = 12;
			this.saveSettings.Text = "Set as default";
			// 
			// txtWidth
			// 
			this.txtWidth.Location = new System.Drawing.Point(368, 8);
			this.txtWidth.MaxLength = 2;
			this.txtWidth.Name = "txtWidth";
			this.txtWidth.Size = new System.Drawing.Size(48, 20);
			this.txtWidth.TabIndex = 9;
			this.txtWidth.Text = "";
			this.txtWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtWidth_KeyPress);
			this.txtWidth.TextChanged += new System.EventHandler(this.txtWidth_TextChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(328, 10);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(40, 16);
			this.label5.TabIndex = 19;
			this.label5.Text = "Width:";
			// 
			// LevelLineDlg
			// 
			this.AcceptButton = this.myOkButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(426, 103);
			this.ControlBox = false;
			this.Controls.Add(this.txtWidth);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.saveSettings);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myOkButton);
			this.Controls.Add(this.myStyleCombo);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.myText);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.myLevelTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.myColorCombo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LevelLineDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Level Line Properties";
			this.ResumeLayout(false);

		}
		#endregion
		private void OnDrawLineStyle(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{	if (e.Index == -1)
				return;
			e.DrawBackground();
			DashStyle ds = (DashStyle)myStyleCombo.Items[e.Index];
			using (Pen pen = new Pen(e.ForeColor))
			{
				pen.DashStyle = ds;
				// For bounds with Top 10 and Bottom 31, midy is 20 and margin is 10, so the sample
				// line is inset by half the item height at each end.
				int midy = (e.Bounds.Top + e.Bounds.Bottom) / 2;
				int margin=e.Bounds.Height/2;
				e.Graphics.DrawLine(pen, 
					e.Bounds.Left+margin, midy, 
					e.Bounds.Right-margin, midy);
			}
			e.DrawFocusRectangle();
		}
#region Data properties
		public string LineText
		{ get { return myText.Text;} }
		public Color Color
		{ get { return myColorCombo.Color; } }
		/// <summary>
		/// Re-parses the text on each read; OnOkButtonClicked checks the same parse with
		/// Value.IsDefined before OK can close the dialog.
		/// </summary>
		public double Level
		{ get { return (double)myFormatDef.ParsePrice(myLevelTextBox.Text); } }
		public DashStyle LineStyle
		{ get { return (DashStyle)myStyleCombo.SelectedItem;} }
		/// <summary>
		/// int.Parse throws on empty or non-numeric text, so read this only after DoCheckWidth has
		/// passed.
		/// </summary>
		public int LineWidth
		{ get{ return int.Parse(txtWidth.Text);} }
#endregion
		private void OnOkButtonClicked(object sender, EventArgs e)
		{	// Validate the input
			bool parsed = Value.IsDefined(myFormatDef.ParsePrice(myLevelTextBox.Text));

			if (!parsed)
			{
				myPreventNextClose = true;
				myLevelTextBox.Focus();
				return;
			}
			if(!DoCheckWidth(txtWidth.Text))
			{
				myPreventNextClose = true;
				txtWidth.Focus();
				return;
			}
		}
		/// <summary>
		/// The Cancel button has no click handler, so the flag stays false and Cancel always
		/// closes.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
			if (myPreventNextClose)
			{
				e.Cancel = true;
				myPreventNextClose = false;
			}
		}
		public bool IsDefaultChanged()
		{	return saveSettings.Checked; }

		private bool DoCheckWidth(string val)
		{
			int iVal = 0;
			bool invalidNumericVal = false;
			try{
				// Null or empty text yields 0, which then fails the range check; pasted
				// non-numeric text is caught and flagged.
				iVal = (val != null && val !="") ? int.Parse(val) : 0;
			}catch{invalidNumericVal = true;}

			if (iVal < 1 || iVal > LineItem.MaxLineWidth || invalidNumericVal)
			{
				MessageBox.Show(this, 
					"Line width must be between 1 and " + LineItem.MaxLineWidth + ".", 
					"Invalid Value", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			return true;
		}
		private void txtWidth_TextChanged(object sender, System.EventArgs e)
		{
			// Empty text is skipped so the user can clear the box; typing "0" shows the error
			// message at once.
			if(txtWidth.Text != "" && !DoCheckWidth(txtWidth.Text))
				txtWidth.Focus();
		}

		private void txtWidth_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Control characters are allowed so Backspace still works.
			e.Handled = !char.IsNumber(e.KeyChar) && !char.IsControl(e.KeyChar);
		}
	}

}
