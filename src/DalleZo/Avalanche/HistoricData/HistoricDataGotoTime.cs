using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.HistoricData
{
	/// <summary>
	/// Asks where the data table should go: to its last bar, or to a given time. The caller reads
	/// rbLast and Value after OK.
	/// </summary>
	public class HistoricDataGotoTime : Form
	{
		public RadioButton rbLast;
		public RadioButton rbTime;
		private DateTimePicker myTimePicker;
		private Button myOKButton;
		private Button myCancelButton;

		public HistoricDataGotoTime()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The time to go to, as shown in the table (date and time of day).
		/// </summary>
		public DateTime Value
		{
			get { return myTimePicker.Value; }
			set
			{
				// The picker refuses dates outside its range, so an unset time keeps today.
				if (value >= myTimePicker.MinDate && value <= myTimePicker.MaxDate)
					myTimePicker.Value = value;
			}
		}

		private void InitializeComponent()
		{
			rbLast = new RadioButton();
			rbTime = new RadioButton();
			myTimePicker = new DateTimePicker();
			myOKButton = new Button();
			myCancelButton = new Button();
			SuspendLayout();

			rbLast.Location = new Point(12, 12);
			rbLast.Size = new Size(200, 20);
			rbLast.Text = "Last bar";
			rbLast.Checked = true;

			rbTime.Location = new Point(12, 40);
			rbTime.Size = new Size(60, 20);
			rbTime.Text = "Time:";
			rbTime.CheckedChanged += new EventHandler(OnRadioCheckedChanged);

			myTimePicker.Location = new Point(76, 40);
			myTimePicker.Size = new Size(160, 20);
			myTimePicker.Format = DateTimePickerFormat.Custom;
			myTimePicker.CustomFormat = "M/d/yyyy H:mm:ss";
			myTimePicker.Enabled = false;

			myOKButton.Location = new Point(80, 76);
			myOKButton.Size = new Size(75, 24);
			myOKButton.Text = "OK";
			myOKButton.DialogResult = DialogResult.OK;

			myCancelButton.Location = new Point(161, 76);
			myCancelButton.Size = new Size(75, 24);
			myCancelButton.Text = "Cancel";
			myCancelButton.DialogResult = DialogResult.Cancel;

			AcceptButton = myOKButton;
			CancelButton = myCancelButton;
			ClientSize = new Size(248, 112);
			Controls.AddRange(new Control[] { rbLast, rbTime, myTimePicker, myOKButton, myCancelButton });
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Go To Time";
			ResumeLayout(false);
		}

		private void OnRadioCheckedChanged(object sender, EventArgs e)
		{
			myTimePicker.Enabled = rbTime.Checked;
		}
	}
}
