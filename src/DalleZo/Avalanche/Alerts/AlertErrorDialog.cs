using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Alerts
{
	/// <summary>
	/// Tells the user that the alert row being edited holds an invalid value. The caller appends
	/// the row's error description to WarningText. Retry returns to the row editor; Cancel drops
	/// the edit.
	/// </summary>
	public class AlertErrorDialog : Form
	{
		private Label myWarningText;
		private Button btnRetry;
		private Button btnCancel;

		public AlertErrorDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The message label; it starts with a general sentence that the caller completes.
		/// </summary>
		public Label WarningText
		{
			get { return myWarningText; }
		}

		private void InitializeComponent()
		{
			myWarningText = new Label();
			btnRetry = new Button();
			btnCancel = new Button();
			SuspendLayout();

			myWarningText.Location = new Point(12, 12);
			myWarningText.Size = new Size(336, 64);
			myWarningText.Text = "The alert cannot be saved. ";

			btnRetry.DialogResult = DialogResult.Retry;
			btnRetry.Location = new Point(192, 88);
			btnRetry.Size = new Size(75, 23);
			btnRetry.Text = "&Retry";

			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(273, 88);
			btnCancel.Size = new Size(75, 23);
			btnCancel.Text = "Cancel";

			AcceptButton = btnRetry;
			CancelButton = btnCancel;
			ClientSize = new Size(360, 123);
			Controls.Add(myWarningText);
			Controls.Add(btnRetry);
			Controls.Add(btnCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Alerts";
			ResumeLayout(false);
		}
	}
}
