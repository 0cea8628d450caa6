/*
 * Builds a fixed-layout dialog in code. The caller loads and reads its public controls directly,
 * and three properties handle the radio buttons and the picker formats. The four radio buttons
 * share one container, so checking one unchecks the others. Every CheckedChanged re-runs
 * UpdateEnabledControls, so only the chosen range's inputs can be edited. The constructor sets
 * dates without times and the LastRecords range; the caller then sets ShowTime, ShowFilename and
 * RangeOption to suit the table.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.HistoricData
{
	/// <summary>
	/// Asks which rows of the data table to export or copy (the last N records, N records up to a
	/// time, a from-to range or all records) and how to write them. The caller fills the controls
	/// from its settings and reads them back after OK.
	/// </summary>
	public class HistoricDataExportData : Form
	{
		public Label laFilename;
		public CheckBox chkDecimalOutput;
		public CheckBox chkFourDigitYears;
		public CheckBox chkLastRecordFirst;
		public NumericUpDown udLastRecords;
		public NumericUpDown udRecordsUntil;
		public DateTimePicker dtpUpTo;
		public DateTimePicker dtpFrom;
		public DateTimePicker dtpTo;

		private Label myFilenameCaption;
		private RadioButton myLastRecordsButton;
		private RadioButton myRecordsToButton;
		private RadioButton myFromToButton;
		private RadioButton myAllRecordsButton;
		private Label myUpToLabel;
		private Label myToLabel;
		private Button myOKButton;
		private Button myCancelButton;

		public HistoricDataExportData()
		{
			InitializeComponent();
			// Both setters must run after InitializeComponent, because they act on the pickers and
			// buttons it creates.
			ShowTime = false;
			RangeOption = SHistoricDataProps.RangeOption.LastRecords;
		}

		/// <summary>
		/// Intraday and tick tables pick times as well as dates.
		/// </summary>
		public bool ShowTime
		{
			set
			{
				foreach (DateTimePicker picker in new DateTimePicker[] { dtpUpTo, dtpFrom, dtpTo })
				{
					picker.Format = DateTimePickerFormat.Custom;
					// A custom format keeps the text independent of the system date style. Without
					// the time part, the time of day stays in Value but cannot be seen or edited.
					picker.CustomFormat = value ? "M/d/yyyy H:mm" : "M/d/yyyy";
				}
			}
		}

		/// <summary>
		/// Copying to the clipboard has no file, so the file name line is hidden.
		/// </summary>
		public bool ShowFilename
		{
			set
			{
				myFilenameCaption.Visible = value;
				laFilename.Visible = value;
			}
		}

		public SHistoricDataProps.RangeOption RangeOption
		{
			get
			{
				// The buttons are tested in this order, with LastRecords as the fallback, so if no
				// button is checked the result is LastRecords.
				if (myRecordsToButton.Checked)
					return SHistoricDataProps.RangeOption.RecordsTo;
				if (myFromToButton.Checked)
					return SHistoricDataProps.RangeOption.FromTo;
				if (myAllRecordsButton.Checked)
					return SHistoricDataProps.RangeOption.AllRecords;
				return SHistoricDataProps.RangeOption.LastRecords;
			}
			set
			{
				// Each button is set from its own comparison, so exactly one ends up checked. The
				// explicit call below covers the case where no Checked value actually changed and
				// no event fired.
				myLastRecordsButton.Checked = value == SHistoricDataProps.RangeOption.LastRecords;
				myRecordsToButton.Checked = value == SHistoricDataProps.RangeOption.RecordsTo;
				myFromToButton.Checked = value == SHistoricDataProps.RangeOption.FromTo;
				myAllRecordsButton.Checked = value == SHistoricDataProps.RangeOption.AllRecords;
				UpdateEnabledControls();
			}
		}

		/// <summary>
		/// The RecordsTo button has no text: its meaning comes from the up-down and the "records up
		/// to" label beside it, with the date picker on the line below. SuspendLayout is called
		/// after the controls are created but before they are added to the form.
		/// </summary>
		private void InitializeComponent()
		{
			myFilenameCaption = NewLabel("File:", 12, 12, 40);
			laFilename = NewLabel("", 56, 12, 260);

			myLastRecordsButton = NewRadioButton("Last", 12, 40);
			udLastRecords = NewUpDown(100, 40);
			Label lastRecordsLabel = NewLabel("records", 174, 42, 60);

			myRecordsToButton = NewRadioButton("", 12, 68);
			udRecordsUntil = NewUpDown(100, 68);
			myUpToLabel = NewLabel("records up to", 174, 70, 76);
			dtpUpTo = NewPicker(100, 94);

			myFromToButton = NewRadioButton("From", 12, 124);
			dtpFrom = NewPicker(100, 124);
			myToLabel = NewLabel("to", 60, 152, 36);
			dtpTo = NewPicker(100, 150);

			myAllRecordsButton = NewRadioButton("All records", 12, 180);

			chkDecimalOutput = NewCheckBox("Decimal output", 12, 212);
			chkFourDigitYears = NewCheckBox("Four-digit years", 12, 236);
			chkLastRecordFirst = NewCheckBox("Last record first", 12, 260);

			myOKButton = new Button();
			myOKButton.Location = new Point(160, 292);
			myOKButton.Size = new Size(75, 24);
			myOKButton.Text = "OK";
			myOKButton.DialogResult = DialogResult.OK;

			myCancelButton = new Button();
			myCancelButton.Location = new Point(241, 292);
			myCancelButton.Size = new Size(75, 24);
			myCancelButton.Text = "Cancel";
			myCancelButton.DialogResult = DialogResult.Cancel;

			SuspendLayout();
			Controls.AddRange(new Control[] {
				myFilenameCaption, laFilename,
				myLastRecordsButton, udLastRecords, lastRecordsLabel,
				myRecordsToButton, udRecordsUntil, myUpToLabel, dtpUpTo,
				myFromToButton, dtpFrom, myToLabel, dtpTo,
				myAllRecordsButton,
				chkDecimalOutput, chkFourDigitYears, chkLastRecordFirst,
				myOKButton, myCancelButton });
			AcceptButton = myOKButton;
			CancelButton = myCancelButton;
			ClientSize = new Size(328, 328);
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Export Data";
			ResumeLayout(false);
		}

		private static Label NewLabel(string text, int x, int y, int width)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(x, y);
			label.Size = new Size(width, 18);
			return label;
		}

		private RadioButton NewRadioButton(string text, int x, int y)
		{
			RadioButton button = new RadioButton();
			button.Text = text;
			button.Location = new Point(x, y);
			button.Size = new Size(84, 20);
			// Every range button reports here, including the one being unchecked, so a single
			// click runs the update twice with the same result.
			button.CheckedChanged += new EventHandler(OnRangeOptionChanged);
			return button;
		}

		private static NumericUpDown NewUpDown(int x, int y)
		{
			NumericUpDown upDown = new NumericUpDown();
			upDown.Location = new Point(x, y);
			upDown.Size = new Size(70, 20);
			// Both counts range from 1 to 1000000, so zero records cannot be asked for. A value
			// the caller sets outside this range throws.
			upDown.Minimum = 1;
			upDown.Maximum = 1000000;
			return upDown;
		}

		private static DateTimePicker NewPicker(int x, int y)
		{
			DateTimePicker picker = new DateTimePicker();
			picker.Location = new Point(x, y);
			picker.Size = new Size(150, 20);
			return picker;
		}

		private static CheckBox NewCheckBox(string text, int x, int y)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			box.Location = new Point(x, y);
			box.Size = new Size(200, 20);
			return box;
		}

		private void OnRangeOptionChanged(object sender, EventArgs e)
		{
			UpdateEnabledControls();
		}

		/// <summary>
		/// Only the inputs of the chosen range can be edited.
		/// </summary>
		private void UpdateEnabledControls()
		{
			// dtpUpTo belongs to RecordsTo together with udRecordsUntil. The check boxes apply to
			// every range and are never disabled.
			udLastRecords.Enabled = myLastRecordsButton.Checked;
			udRecordsUntil.Enabled = myRecordsToButton.Checked;
			dtpUpTo.Enabled = myRecordsToButton.Checked;
			dtpFrom.Enabled = myFromToButton.Checked;
			dtpTo.Enabled = myFromToButton.Checked;
		}
	}
}
