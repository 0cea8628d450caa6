/*
 * A fixed-size modal message form with two text areas, closed by whichever button the user presses
 * through that button's DialogResult: Retry, Cancel, OK, or Abort for the credentials button.
 * Callers set the texts and button choices before showing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Startup.Logic
{
	/// <summary>
	/// The message box of the login: a problem (UpperText), what to do about it (LowerText) and
	/// Retry and Cancel buttons. ShowOkButtonOnly leaves a single OK button; ShowCredentialsButton
	/// adds a button that closes with DialogResult.Abort so that the credentials can be edited.
	/// </summary>
	public class ErrorStatusDlg : Form
	{
		private Label laUpper;
		private Label laLower;
		private Button btnOk;
		private Button btnCredentials;
		public Button btnRetry;
		public Button btnCancel;

		public ErrorStatusDlg()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.laUpper = new Label();
			this.laLower = new Label();
			this.btnOk = new Button();
			this.btnCredentials = new Button();
			this.btnRetry = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();

			this.laUpper.Location = new Point(12, 12);
			this.laUpper.Size = new Size(376, 72);
			this.laUpper.Name = "laUpper";

			this.laLower.Location = new Point(12, 92);
			this.laLower.Size = new Size(376, 56);
			this.laLower.Name = "laLower";

			this.btnCredentials.DialogResult = DialogResult.Abort;
			this.btnCredentials.Location = new Point(12, 160);
			this.btnCredentials.Size = new Size(100, 24);
			this.btnCredentials.Name = "btnCredentials";
			this.btnCredentials.Text = "&Credentials...";
			this.btnCredentials.Visible = false;

			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(300, 160);
			this.btnOk.Size = new Size(88, 24);
			this.btnOk.Name = "btnOk";
			this.btnOk.Text = "OK";
			this.btnOk.Visible = false;

			this.btnRetry.DialogResult = DialogResult.Retry;
			this.btnRetry.Location = new Point(204, 160);
			this.btnRetry.Size = new Size(88, 24);
			this.btnRetry.Name = "btnRetry";
			this.btnRetry.Text = "&Retry";

			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(300, 160);
			this.btnCancel.Size = new Size(88, 24);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";

			this.AcceptButton = this.btnRetry;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(400, 196);
			this.Controls.Add(this.laUpper);
			this.Controls.Add(this.laLower);
			this.Controls.Add(this.btnCredentials);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnRetry);
			this.Controls.Add(this.btnCancel);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Name = "ErrorStatusDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = AvalancheResources.CompanyInfo.FullProductName;
			this.ResumeLayout(false);
		}

		public string UpperText
		{
			get { return laUpper.Text; }
			set { laUpper.Text = value; }
		}

		public string LowerText
		{
			get { return laLower.Text; }
			set { laLower.Text = value; }
		}

		public bool ShowCredentialsButton
		{
			get { return btnCredentials.Visible; }
			set { btnCredentials.Visible = value; }
		}

		/// <summary>
		/// Hides Retry and Cancel and shows a single OK button.
		/// </summary>
		public void ShowOkButtonOnly()
		{
			btnRetry.Visible = false;
			btnCancel.Visible = false;
			btnOk.Visible = true;
			// OK takes Cancel's place and becomes both the Enter and the Escape button, so either
			// key closes the form with DialogResult.OK. Retry never remains the default once only
			// OK is shown.
			this.AcceptButton = btnOk;
			this.CancelButton = btnOk;
		}
	}
}
