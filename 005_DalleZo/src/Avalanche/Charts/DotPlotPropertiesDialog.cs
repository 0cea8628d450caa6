using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Edits the properties of a dot plot: its colour and dot size. "Set as default" asks the chart to take them as the
	/// defaults for new plots of this style.
	/// </summary>
	internal class DotPlotPropertiesDialog : Form
	{
		private readonly Label myColorLabel = new Label();
		private readonly UtilityLibrary.Old.EnhancedColorPicker myColorPicker = new UtilityLibrary.Old.EnhancedColorPicker();
		private readonly Label myDotSizeLabel = new Label();
		private readonly NumericUpDown myDotSize = new NumericUpDown();
		private readonly CheckBox mySetDefaultsCheckBox = new CheckBox();
		private readonly Button myOkButton = new Button();
		private readonly Button myCancelButton = new Button();

		public DotPlotPropertiesDialog()
		{
			Text = "Dot Plot Properties";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Font = new Font("Tahoma", 8.25f);

			int y = 12;
			AddRow(myColorLabel, "Color:", myColorPicker, ref y);
			myDotSize.Minimum = 1;
			myDotSize.Maximum = 20;
			myDotSize.DecimalPlaces = 1;
			AddRow(myDotSizeLabel, "Dot size:", myDotSize, ref y);
			mySetDefaultsCheckBox.Text = "Set as default";
			mySetDefaultsCheckBox.Location = new Point(12, y);
			mySetDefaultsCheckBox.Size = new Size(200, 20);
			Controls.Add(mySetDefaultsCheckBox);
			y += 30;

			myOkButton.Text = "OK";
			myOkButton.DialogResult = DialogResult.OK;
			myOkButton.Location = new Point(52, y);
			myCancelButton.Text = "Cancel";
			myCancelButton.DialogResult = DialogResult.Cancel;
			myCancelButton.Location = new Point(134, y);
			Controls.Add(myOkButton);
			Controls.Add(myCancelButton);
			AcceptButton = myOkButton;
			CancelButton = myCancelButton;
			ClientSize = new Size(224, y + 35);
		}

		private void AddRow(Label label, string text, Control control, ref int y)
		{
			label.Text = text;
			label.Location = new Point(12, y + 3);
			label.Size = new Size(90, 20);
			control.Location = new Point(110, y);
			control.Size = new Size(100, 22);
			Controls.Add(label);
			Controls.Add(control);
			y += 30;
		}

		/// <summary>
		/// True if the properties are to become the defaults for new plots.
		/// </summary>
		public bool SetDefaults
		{
			get { return mySetDefaultsCheckBox.Checked; }
		}

		internal void setProperties(DotPlotProperties properties)
		{
			myColorPicker.Color = properties.Color;
			myDotSize.Value = Math.Max(myDotSize.Minimum, Math.Min(myDotSize.Maximum, (decimal)properties.DotSize));
		}

		internal DotPlotProperties getProperties()
		{
			return new DotPlotProperties(myColorPicker.Color, (float)myDotSize.Value);
		}
	}
}
