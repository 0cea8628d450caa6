/*
 * Builds a fixed-size dialog in code. It shows two anchor points read-only and lets the user edit
 * one colour and one width for the lines. OK and Apply both go through ApplySettings, which
 * validates the width and pushes the change through the undo buffer. When "Save as default" is
 * checked, it pushes the defaults change as well. Construction order matters: the controls are
 * created first, and only then does InitControls fill them from the owner.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DalleZo.Utility.Undo;

	/// <summary>
	/// Properties of speed resistance lines: the anchors are shown, the colour and width of the
	/// three lines can be changed. "Save as default" also makes them the defaults of new lines.
	/// The speed arc dialog derives from this one and reuses its controls.
	/// </summary>
	public class SpeedResistanceLinesPropDlg : Form
	{
		protected Label label1;
		protected Label label2;
		protected Label label3;
		protected Label label4;
		protected Label label5;
		protected Label label6;
		protected TextBox txtBprice;
		protected TextBox txtBtime;
		protected TextBox txtEprice;
		protected TextBox txtEtime;
		protected TextBox txtLineWidth;
		protected GroupBox groupBox1;
		protected GroupBox groupBox2;
		protected Button btnOK;
		protected Button btnApply;
		protected Button btnCancel;
		protected CheckBox saveSettings;
		/// <summary>
		/// The one colour picker; its colour is given to all three lines.
		/// </summary>
		protected UtilityLibrary.Old.EnhancedColorPicker LineColor;

		/// <summary>
		/// Set only by the owner constructor; the parameterless constructor leaves it null.
		/// </summary>
		private SpeedResistanceObject myOwner;

		/// <summary>
		/// Builds the controls only; derived dialogs fill them from their own object.
		/// </summary>
		public SpeedResistanceLinesPropDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() creates the controls before InitControls writes into them.
		/// </summary>
		public SpeedResistanceLinesPropDlg(SpeedResistanceObject owner) : this()
		{
			myOwner = owner;
			InitControls();
		}

		private void InitializeComponent()
		{
			label1 = NewLabel("Start price:", 16, 22);
			label2 = NewLabel("Start time:", 16, 44);
			label3 = NewLabel("End price:", 16, 66);
			label4 = NewLabel("End time:", 16, 88);
			txtBprice = NewTextBox(80, 20, 92, true);
			txtBtime = NewTextBox(80, 42, 92, true);
			txtEprice = NewTextBox(80, 64, 92, true);
			txtEtime = NewTextBox(80, 86, 92, true);
			groupBox1 = NewGroupBox("Anchor points", 8, 4, 172, 112);

			label5 = NewLabel("Color:", 16, 138);
			LineColor = new UtilityLibrary.Old.EnhancedColorPicker();
			LineColor.Location = new Point(80, 136);
			LineColor.Size = new Size(60, 20);
			label6 = NewLabel("Width:", 16, 178);
			txtLineWidth = NewTextBox(80, 176, 40, false);
			txtLineWidth.MaxLength = 2;
			groupBox2 = NewGroupBox("Lines", 8, 120, 172, 86);

			saveSettings = new CheckBox();
			saveSettings.Text = "Save as default";
			saveSettings.Location = new Point(8, 214);
			saveSettings.Size = new Size(172, 20);

			btnOK = NewButton("OK", 188, 8);
			btnApply = NewButton("Apply", 188, 36);
			btnCancel = NewButton("Cancel", 188, 64);
			btnOK.Click += new EventHandler(btnOK_Click);
			btnApply.Click += new EventHandler(btnApply_Click);
			btnCancel.DialogResult = DialogResult.Cancel;

			SuspendLayout();
			Controls.AddRange(new Control[] {
				label1, label2, label3, label4, label5, label6, txtBprice, txtBtime, txtEprice, txtEtime,
				LineColor, txtLineWidth, saveSettings, btnOK, btnApply, btnCancel, groupBox1, groupBox2 });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(274, 239);
			Text = "Speed Resistance Lines Properties";
			ResumeLayout(false);
		}

		private static Label NewLabel(string text, int x, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(x, y);
			label.Size = new Size(62, 16);
			return label;
		}

		private static TextBox NewTextBox(int x, int y, int width, bool readOnly)
		{
			TextBox textBox = new TextBox();
			textBox.Location = new Point(x, y);
			textBox.Size = new Size(width, 20);
			textBox.ReadOnly = readOnly;
			return textBox;
		}

		private static GroupBox NewGroupBox(string text, int x, int y, int width, int height)
		{
			GroupBox groupBox = new GroupBox();
			groupBox.Text = text;
			groupBox.Location = new Point(x, y);
			groupBox.Size = new Size(width, height);
			return groupBox;
		}

		private static Button NewButton(string text, int x, int y)
		{
			Button button = new Button();
			button.Text = text;
			button.Location = new Point(x, y);
			button.Size = new Size(78, 24);
			return button;
		}

		/// <summary>
		/// Shows the current settings; the lines share one colour and width, taken from the first.
		/// </summary>
		protected virtual void InitControls()
		{
			ControlPoints points = myOwner;
			// The custom format keeps at most two decimals, so 1234.567 shows as "1234.57". The
			// "d" format used for the times is the culture's short date.
			txtBprice.Text = points.GetPoint(0).GetValue().ToString("####.##");
			txtBtime.Text = points.GetPoint(0).GetDateTime().ToString("d");
			txtEprice.Text = points.GetPoint(1).GetValue().ToString("####.##");
			txtEtime.Text = points.GetPoint(1).GetDateTime().ToString("d");
			LineColor.Color = myOwner.GetLine(0).Color;
			txtLineWidth.Text = myOwner.GetLine(0).Width.ToString();
			saveSettings.Checked = false;
		}

		/// <summary>
		/// Gives all three lines the colour and width shown, and makes them the defaults as well
		/// when asked to, in one undo step. False if the width is not valid.
		/// </summary>
		protected virtual bool ApplySettings()
		{
			int width;
			// Text that does not parse, such as "abc", is rejected, and so are "0" and any number
			// above LineItem.MaxLineWidth. The dialog then stays open with focus on the width box.
			if (!int.TryParse(txtLineWidth.Text, out width) || width < 1 || width > LineItem.MaxLineWidth)
			{
				MessageBox.Show(this, "Line width must be between 1 and " + LineItem.MaxLineWidth + ".", "Invalid Value",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtLineWidth.Focus();
				return false;
			}

			Color color = LineColor.Color;
			UserAction changeAction = new SpeedResistancePropertiesAction(myOwner,
				new Color[] { color, color, color }, new int[] { width, width, width });
			// Without defaults, the line change is a single undo step.
			if (!saveSettings.Checked)
			{
				UndoBuffer.Get.Execute(changeAction);
				return true;
			}
			// Wrapping both executes in one composite action means a single undo reverts the lines
			// and the defaults together.
			UndoBuffer.Get.BeginCompositeAction(changeAction.GetActionName() + " and defaults");
			UndoBuffer.Get.Execute(changeAction);
			UndoBuffer.Get.Execute(new DefaultSpeedResistancePropertiesAction(color, width));
			UndoBuffer.Get.EndCompositeAction();
			return true;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// DialogResult.None keeps the form open after a failed validation, so the user can
			// correct the width.
			DialogResult = ApplySettings() ? DialogResult.OK : DialogResult.None;
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			// Apply keeps the dialog open whatever the outcome; an invalid width only shows the
			// message.
			ApplySettings();
		}
	}
}
