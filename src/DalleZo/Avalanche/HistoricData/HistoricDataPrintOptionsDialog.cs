using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.HistoricData
{
	/// <summary>
	/// Edits the data table's print options: how many rows to print, whether to fit the columns to
	/// the page width and whether to print in colour. ExtraData carries a
	/// HistoricDataForm.TSPrintOptions in and, after OK, the edited copy out.
	/// </summary>
	public class HistoricDataPrintOptionsDialog : Form
	{
		private NumericUpDown myNumBarsUpDown;
		private CheckBox myFitWidthCheckBox;
		private CheckBox myColorCheckBox;
		protected Button myOKButton;
		protected Button myCancelButton;

		public HistoricDataPrintOptionsDialog()
		{
			InitializeComponent();
		}

		public object ExtraData
		{
			get
			{
				HistoricDataForm.TSPrintOptions options = new HistoricDataForm.TSPrintOptions();
				options.NumBars = (int)myNumBarsUpDown.Value;
				options.FitWidth = myFitWidthCheckBox.Checked;
				options.Color = myColorCheckBox.Checked;
				return options;
			}
			set
			{
				HistoricDataForm.TSPrintOptions options = (HistoricDataForm.TSPrintOptions)value;
				myNumBarsUpDown.Value = Math.Max(myNumBarsUpDown.Minimum, Math.Min(myNumBarsUpDown.Maximum, options.NumBars));
				myFitWidthCheckBox.Checked = options.FitWidth;
				myColorCheckBox.Checked = options.Color;
			}
		}

		/// <summary>
		/// Lays the options out below the given height, so a subclass can put its own controls
		/// above them.
		/// </summary>
		protected void LayOutOptions(int top)
		{
			Label numBarsLabel = new Label();
			numBarsLabel.Text = "Rows to print:";
			numBarsLabel.Location = new Point(12, top + 2);
			numBarsLabel.Size = new Size(90, 18);

			myNumBarsUpDown = new NumericUpDown();
			myNumBarsUpDown.Location = new Point(108, top);
			myNumBarsUpDown.Size = new Size(80, 20);
			myNumBarsUpDown.Minimum = 1;
			myNumBarsUpDown.Maximum = 1000000;

			myFitWidthCheckBox = new CheckBox();
			myFitWidthCheckBox.Text = "Fit to page width";
			myFitWidthCheckBox.Location = new Point(12, top + 28);
			myFitWidthCheckBox.Size = new Size(200, 20);

			myColorCheckBox = new CheckBox();
			myColorCheckBox.Text = "Print in color";
			myColorCheckBox.Location = new Point(12, top + 52);
			myColorCheckBox.Size = new Size(200, 20);

			myOKButton = new Button();
			myOKButton.Text = "OK";
			myOKButton.Location = new Point(108, top + 84);
			myOKButton.Size = new Size(75, 24);
			myOKButton.DialogResult = DialogResult.OK;

			myCancelButton = new Button();
			myCancelButton.Text = "Cancel";
			myCancelButton.Location = new Point(189, top + 84);
			myCancelButton.Size = new Size(75, 24);
			myCancelButton.DialogResult = DialogResult.Cancel;

			Controls.AddRange(new Control[] { numBarsLabel, myNumBarsUpDown, myFitWidthCheckBox, myColorCheckBox, myOKButton, myCancelButton });
			AcceptButton = myOKButton;
			CancelButton = myCancelButton;
			ClientSize = new Size(276, top + 120);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			LayOutOptions(12);
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Data Table Print Options";
			ResumeLayout(false);
		}
	}
}
