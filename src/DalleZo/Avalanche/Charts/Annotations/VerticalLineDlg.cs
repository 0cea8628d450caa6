/*
 * Edits the colour, dash style and width of a vertical line in a fixed-size dialog. The
 * constructor fills the style list, which is owner-drawn as line samples. Typing in the width box
 * is limited to digits and control keys, and each edit is range-checked by DoCheckWidth. When OK
 * fails that check, a flag cancels the close that the OK button's dialog result would trigger.
 * Callers read Color, LineStyle, LineWidth and IsDefaultChanged afterwards.
 */
using System;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts.Annotations
{
	public class VerticalLineDlg : Form
	{
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.Button myOkButton;
		private System.Windows.Forms.ComboBox myStyleCombo;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private UtilityLibrary.Old.EnhancedColorPicker myColorCombo;
		private System.Windows.Forms.CheckBox saveSettings;
		private System.Windows.Forms.TextBox txtWidth;
		private System.Windows.Forms.Label label2;
		
		private Container components = null;
		private bool myPreventNextClose = false;

		public VerticalLineDlg()
		{
			InitializeComponent();

			DashStyle[] styles = new DashStyle[]
				{DashStyle.Solid, DashStyle.Dash, DashStyle.DashDot, DashStyle.DashDotDot, DashStyle.Dot};
			foreach(DashStyle style in styles) myStyleCombo.Items.Add(style);
		}

		/// <summary>
		/// Chains to the default constructor first so the style items exist before one is selected.
		/// </summary>
		public VerticalLineDlg(Color color, DashStyle dashStyle, int width) : this()  
		{
			myColorCombo.Color = color;
			myStyleCombo.SelectedItem = dashStyle;
			txtWidth.Text = width.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing) GC.SuppressFinalize(this);
				
			if(disposing && components != null) components.Dispose();
				
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.myCancelButton = new System.Windows.Forms.Button();
			this.myOkButton = new System.Windows.Forms.Button();
			this.myStyleCombo = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.myColorCombo = new UtilityLibrary.Old.EnhancedColorPicker();
			this.saveSettings = new System.Windows.Forms.CheckBox();
			this.txtWidth = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(228, 56);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.TabIndex = 22;
			this.myCancelButton.Text = "Cancel";
			// 
			// myOkButton
			// 
			this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.myOkButton.Location = new System.Drawing.Point(140, 56);
			this.myOkButton.Name = "myOkButton";
			this.myOkButton.TabIndex = 21;
			this.myOkButton.Text = "OK";
			this.myOkButton.Click += new System.EventHandler(this.OnOkButtonClicked);
			// 
			// myStyleCombo
			// 
			this.myStyleCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.myStyleCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.myStyleCombo.Location = new System.Drawing.Point(141, 16);
			this.myStyleCombo.Name = "myStyleCombo";
			this.myStyleCombo.Size = new System.Drawing.Size(64, 21);
			this.myStyleCombo.TabIndex = 12;
			this.myStyleCombo.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawLineStyle);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(101, 18);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(33, 16);
			this.label4.TabIndex = 12;
			this.label4.Text = "Style:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(13, 18);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(34, 16);
			this.label3.TabIndex = 10;
			this.label3.Text = "Color:";
			// 
			// myColorCombo
			// 
			this.myColorCombo.BackColor = System.Drawing.Color.White;
			this.myColorCombo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.myColorCombo.Color = System.Drawing.Color.FromArgb(((System.Byte) (255)), ((System.Byte) (255)), ((System.Byte) (255)));
			this.myColorCombo.DroppedDown = false;
			this.myColorCombo.Is3DArrowButton = true;
			this.myColorCombo.Is3DColorDropDown = false;
			this.myColorCombo.Location = new System.Drawing.Point(53, 16);
			this.myColorCombo.Name = "myColorCombo";
			this.myColorCombo.Selectable = true;
			this.myColorCombo.ShowAlphaSlider = false;
			this.myColorCombo.Size = new System.Drawing.Size(40, 24);
			this.myColorCombo.TabIndex = 11;
			// 
			// saveSettings
			// 
			this.saveSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.saveSettings.Location = new System.Drawing.Point(12, 56);
			this.saveSettings.Name = "saveSettings";
			this.saveSettings.Size = new System.Drawing.Size(104, 16);
			this.saveSettings.TabIndex = 16;
			this.saveSettings.Text = "Set as default";
			// 
			// txtWidth
			// 
			this.txtWidth.Location = new System.Drawing.Point(253, 16);
			this.txtWidth.MaxLength = 2;
			this.txtWidth.Name = "txtWidth";
			this.txtWidth.Size = new System.Drawing.Size(48, 20);
			this.txtWidth.TabIndex = 13;
			this.txtWidth.Text = "";
			this.txtWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtWidth_KeyPress);
			this.txtWidth.TextChanged += new System.EventHandler(this.txtWidth_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(213, 18);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 17;
			this.label2.Text = "Width:";
			// 
			// VerticalLineDlg
			// 
			this.AcceptButton = this.myOkButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(314, 96);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtWidth,
																		  this.label2,
																		  this.saveSettings,
																		  this.myCancelButton,
																		  this.myOkButton,
																		  this.myStyleCombo,
																		  this.label4,
																		  this.label3,
																		  this.myColorCombo});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VerticalLineDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Vertical Line Properties";
			this.ResumeLayout(false);
		}

		private void OnDrawLineStyle(object sender, DrawItemEventArgs e)
		{
			// Index -1 is passed when there is no item to paint.
			if(e.Index == -1) return ;

			e.DrawBackground();

			DashStyle style = (DashStyle)myStyleCombo.Items[e.Index];
			using(Pen pen = new Pen(e.ForeColor)) 
			{
				pen.DashStyle = style;
				int height;
				int lineWidth;
				height = (e.Bounds.Top+e.Bounds.Bottom)/2;
				// The inset at each end is half the item height; a 16-pixel-high item leaves 8
				// pixels on both sides of the sample line.
				lineWidth = e.Bounds.Height/2;
				
				e.Graphics.DrawLine(pen, e.Bounds.Left+lineWidth, height, e.Bounds.Right-lineWidth, height);
			}

			e.DrawFocusRectangle();
		}
		public bool IsDefaultChanged() { return saveSettings.Checked; } 
		public Color Color { get { return myColorCombo.Color; } }
		public DashStyle LineStyle { get { return (DashStyle)myStyleCombo.SelectedItem; } }
		/// <summary>
		/// int.Parse throws on empty or invalid text, so read this only after OK has passed the
		/// width check.
		/// </summary>
		public int LineWidth { get { return int.Parse(this.txtWidth.Text); } }
		
		private bool DoCheckWidth(string val)
		{
			int lineVal = 0;
			bool isError = false;


			try
			{
				// Empty or null text counts as 0 and fails the range check just like a parse
				// error.
				lineVal = (val != null && val != "")? int.Parse(val): 0;
			}
			catch
			{
				isError = true;
			}

			if (lineVal < 1 || lineVal > LineItem.MaxLineWidth  ||  isError)
			{
				MessageBox.Show(
					this,
					"Line width must be between 1 and " + LineItem.MaxLineWidth.ToString() + ".", 
					"Invalid Value",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error
					);

				return false;
			}

			return true;
		}

		private void txtWidth_TextChanged(object sender, EventArgs e)
		{
			// Validates on every non-empty edit, so typing a lone 0 shows the error at once;
			// clearing the box does not.
			if (this.txtWidth.Text != "")
			{
				if (!DoCheckWidth(this.txtWidth.Text)) txtWidth.Focus();
			}
		}

		private void txtWidth_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!Char.IsNumber(e.KeyChar) && !Char.IsControl(e.KeyChar))
			{
				// Setting Handled stops the character from reaching the box; control characters
				// such as backspace still get through.
				e.Handled = true;
			}
		}

		private void OnOkButtonClicked(object sender, System.EventArgs e)
		{
			if (!DoCheckWidth(this.txtWidth.Text))
			{
				// The OK button still closes the form through its DialogResult, so the next
				// OnClosing must cancel that close.
				myPreventNextClose = true;
				this.txtWidth.Focus();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
			if (myPreventNextClose)
			{
				e.Cancel = true;
				// Reset so that only one close is blocked.
				myPreventNextClose = false;
			}
		}

	}
}
