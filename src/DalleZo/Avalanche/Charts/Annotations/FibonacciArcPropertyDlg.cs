/*
 * Edits the settings of Fibonacci arcs. The two anchor points are shown read-only; the three arc
 * percentages, the control line and its colour can be changed. With an owner, the constructor
 * fills the controls from it. OK and Apply first validate the controls into fields through
 * GetData, then ApplySettings records the change as an undoable action. When "Save as default" is
 * checked, the arc change and the default change are grouped into one composite undo step. The
 * three steps are virtual so that derived dialogs can supply their own.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DalleZo.Utility.Undo;

	/// <summary>
	/// Properties of Fibonacci arcs: the anchors are shown, the three arc percentages, the control
	/// line and its colour can be changed. "Save as default" also makes the settings the defaults
	/// of new arcs. The fan dialog derives from this one and reuses its controls.
	/// </summary>
	public class FibonacciArcPropertyDlg : Form
	{
		protected Label label1;
		protected Label label2;
		protected Label label3;
		protected Label label4;
		protected Label label5;
		protected Label label6;
		protected Label label7;
		protected Label label8;
		protected Label label9;
		protected Label label10;
		protected Label label11;
		protected TextBox txtBprice;
		protected TextBox txtBtime;
		protected TextBox txtEprice;
		protected TextBox txtEtime;
		protected TextBox txtArc1;
		protected TextBox txtArc2;
		protected TextBox txtArc3;
		protected GroupBox groupBox1;
		protected GroupBox groupBox2;
		protected Button btnOK;
		protected Button btnApply;
		protected Button btnCancel;
		protected CheckBox chkControlLine;
		protected UtilityLibrary.Old.EnhancedColorPicker ecpControlLineColor;
		protected CheckBox saveSettings;

		/// <summary>
		/// The values read from the controls by GetData.
		/// </summary>
		protected double[] myPercents = new double[3];
		protected bool myShowControlLine;
		protected Color myControlLineColor;

		/// <summary>
		/// Left null by the parameterless constructor. InitControls and ApplySettings here read it.
		/// </summary>
		private FibonacciArcObject myOwner;

		/// <summary>
		/// Builds the controls only; derived dialogs fill them from their own object.
		/// </summary>
		public FibonacciArcPropertyDlg()
		{
			InitializeComponent();
		}

		public FibonacciArcPropertyDlg(FibonacciArcObject owner) : this()
		{
			myOwner = owner;
			InitControls();
		}

		private void InitializeComponent()
		{
			label1 = NewLabel("Start price:", 16, 22, 76);
			label2 = NewLabel("Start time:", 16, 44, 76);
			label3 = NewLabel("End price:", 16, 66, 76);
			label4 = NewLabel("End time:", 16, 88, 76);
			txtBprice = NewTextBox(96, 20, 146, true);
			txtBtime = NewTextBox(96, 42, 146, true);
			txtEprice = NewTextBox(96, 64, 146, true);
			txtEtime = NewTextBox(96, 86, 146, true);
			groupBox1 = NewGroupBox("Anchor points", 8, 4, 242, 112);

			label5 = NewLabel("Arc 1:", 12, 142, 32);
			label6 = NewLabel("Arc 2:", 90, 142, 32);
			label7 = NewLabel("Arc 3:", 168, 142, 32);
			txtArc1 = NewTextBox(44, 140, 32, false);
			txtArc2 = NewTextBox(122, 140, 32, false);
			txtArc3 = NewTextBox(200, 140, 32, false);
			label8 = NewLabel("%", 77, 142, 12);
			label9 = NewLabel("%", 155, 142, 12);
			label10 = NewLabel("%", 233, 142, 12);
			groupBox2 = NewGroupBox("Arcs", 8, 122, 242, 46);

			chkControlLine = new CheckBox();
			chkControlLine.Text = "Display control line";
			chkControlLine.Location = new Point(8, 176);
			chkControlLine.Size = new Size(130, 20);
			label11 = NewLabel("Color:", 140, 178, 36);
			ecpControlLineColor = new UtilityLibrary.Old.EnhancedColorPicker();
			ecpControlLineColor.Location = new Point(178, 176);
			ecpControlLineColor.Size = new Size(60, 20);

			btnOK = NewButton("OK", 296, 8);
			btnApply = NewButton("Apply", 296, 36);
			btnCancel = NewButton("Cancel", 296, 64);
			btnOK.Click += new EventHandler(btnOK_Click);
			btnApply.Click += new EventHandler(btnApply_Click);
			btnCancel.DialogResult = DialogResult.Cancel;

			saveSettings = new CheckBox();
			saveSettings.Text = "Save as default";
			saveSettings.Location = new Point(260, 150);
			saveSettings.Size = new Size(120, 20);

			SuspendLayout();
			Controls.AddRange(new Control[] {
				label1, label2, label3, label4, txtBprice, txtBtime, txtEprice, txtEtime,
				label5, label6, label7, txtArc1, txtArc2, txtArc3, label8, label9, label10,
				chkControlLine, label11, ecpControlLineColor, btnOK, btnApply, btnCancel, saveSettings,
				groupBox1, groupBox2 });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(388, 210);
			Text = "Fibonacci Arcs Properties";
			ResumeLayout(false);
		}

		private static Label NewLabel(string text, int x, int y, int width)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(x, y);
			label.Size = new Size(width, 16);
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
			button.Size = new Size(80, 24);
			return button;
		}

		/// <summary>
		/// Shows the arcs' current settings.
		/// </summary>
		protected virtual void InitControls()
		{
			ControlPoints points = myOwner;
			// "####.##" shows at most two decimals and no leading zero, so 1234.567 becomes
			// "1234.57" and 0.5 becomes ".5". Times use the culture's short date format.
			txtBprice.Text = points.GetPoint(0).GetValue().ToString("####.##");
			txtBtime.Text = points.GetPoint(0).GetDateTime().ToString("d");
			txtEprice.Text = points.GetPoint(1).GetValue().ToString("####.##");
			txtEtime.Text = points.GetPoint(1).GetDateTime().ToString("d");

			txtArc1.Text = myOwner.Percents[0].ToString();
			txtArc2.Text = myOwner.Percents[1].ToString();
			txtArc3.Text = myOwner.Percents[2].ToString();

			chkControlLine.Checked = myOwner.ShowControlLine;
			ecpControlLineColor.Color = myOwner.ControlLine.Color;
			// Unchecked on every fill, so defaults change only when the user asks each time.
			saveSettings.Checked = false;
		}

		/// <summary>
		/// Reads the controls into the fields; false if a value cannot be used.
		/// </summary>
		protected virtual bool GetData()
		{
			TextBox[] arcs = new TextBox[] { txtArc1, txtArc2, txtArc3 };
			for (int i = 0; i < arcs.Length; i++)
			{
				double percent;
				// Parsing uses the current culture. Zero is accepted but a negative value is
				// rejected, so "38.2" passes and "-10" stops at that box. Percentages before the
				// bad box have already been written to myPercents.
				if (!double.TryParse(arcs[i].Text, out percent) || percent < 0)
				{
					MessageBox.Show(this, "The arc percentage must be a positive number.", "Invalid Value",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					arcs[i].Focus();
					return false;
				}
				myPercents[i] = percent;
			}
			myShowControlLine = chkControlLine.Checked;
			myControlLineColor = ecpControlLineColor.Color;
			return true;
		}

		/// <summary>
		/// Changes the arcs, and the defaults as well when asked to, in one undo step.
		/// </summary>
		protected virtual void ApplySettings()
		{
			// The action gets its own copy of the array, because each GetData call reuses
			// myPercents.
			UserAction ownerAction = new FibonacciArcPropertyAction(myOwner, (double[])myPercents.Clone(),
				myShowControlLine, myControlLineColor);
			if (!saveSettings.Checked)
			{
				UndoBuffer.Get.Execute(ownerAction);
				return;
			}
			// The composite step is named after the owner action plus " and defaults", so a single
			// undo reverts both changes.
			UndoBuffer.Get.BeginCompositeAction(ownerAction.GetActionName() + " and defaults");
			UndoBuffer.Get.Execute(ownerAction);
			UndoBuffer.Get.Execute(new DefaultFibonacciArcPropertyAction(myShowControlLine, myControlLineColor,
				(double[])myPercents.Clone()));
			UndoBuffer.Get.EndCompositeAction();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if (GetData())
			{
				ApplySettings();
				DialogResult = DialogResult.OK;
			}
			else
			{
				// None keeps the modal dialog open after a validation error.
				DialogResult = DialogResult.None;
			}
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			// Apply leaves the dialog open; each click records a separate undo step.
			if (GetData())
			{
				ApplySettings();
			}
		}
	}
}
