/*
 * A fixed dialog, always on top and centred, with no control box, so the two buttons close it with
 * Abort or Ignore as their DialogResult. chkSendReport is public so the caller can read it
 * afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Utility.CrashReporting
{
	/// <summary>
	/// Tells the user that the program failed. chkSendReport chooses whether the report is sent;
	/// the dialog closes with Abort to end the program, or with Ignore to go on.
	/// </summary>
	public class CrashReportDialog : Form
	{
		private Label myMessageLabel;
		public CheckBox chkSendReport;
		private LinkLabel myPreviewLink;
		private Button myContinueButton;
		private Button myExitButton;
		private CrashReportPreviewDialog myPreviewDialog;

		public CrashReportDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the report when the user asks to see it.
		/// </summary>
		public CrashReportPreviewDialog PreviewDialog
		{
			get { return myPreviewDialog; }
			set { myPreviewDialog = value; }
		}

		private void OnPreviewClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Without a preview dialog set, the link does nothing.
			if (myPreviewDialog != null)
				myPreviewDialog.ShowDialog(this);
		}

		private void InitializeComponent()
		{
			this.myMessageLabel = new Label();
			this.chkSendReport = new CheckBox();
			this.myPreviewLink = new LinkLabel();
			this.myContinueButton = new Button();
			this.myExitButton = new Button();
			this.SuspendLayout();
			// 
			// myMessageLabel
			// 
			this.myMessageLabel.Location = new Point(12, 12);
			this.myMessageLabel.Name = "myMessageLabel";
			this.myMessageLabel.Size = new Size(400, 48);
			this.myMessageLabel.TabIndex = 0;
			this.myMessageLabel.Text = "The application has encountered a problem. A report of the problem can be sent to help fix it.";
			// 
			// chkSendReport
			// 
			this.chkSendReport.Checked = true;
			this.chkSendReport.CheckState = CheckState.Checked;
			this.chkSendReport.Location = new Point(12, 68);
			this.chkSendReport.Name = "chkSendReport";
			this.chkSendReport.Size = new Size(260, 20);
			this.chkSendReport.TabIndex = 1;
			this.chkSendReport.Text = "Send the problem report";
			// 
			// myPreviewLink
			// 
			this.myPreviewLink.Location = new Point(280, 70);
			this.myPreviewLink.Name = "myPreviewLink";
			this.myPreviewLink.Size = new Size(132, 18);
			this.myPreviewLink.TabIndex = 2;
			this.myPreviewLink.TabStop = true;
			this.myPreviewLink.Text = "What does it contain?";
			this.myPreviewLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnPreviewClicked);
			// 
			// myContinueButton
			// 
			this.myContinueButton.DialogResult = DialogResult.Ignore;
			this.myContinueButton.Location = new Point(226, 100);
			this.myContinueButton.Name = "myContinueButton";
			this.myContinueButton.Size = new Size(90, 24);
			this.myContinueButton.TabIndex = 3;
			this.myContinueButton.Text = "Continue";
			// 
			// myExitButton
			// 
			this.myExitButton.DialogResult = DialogResult.Abort;
			this.myExitButton.Location = new Point(322, 100);
			this.myExitButton.Name = "myExitButton";
			this.myExitButton.Size = new Size(90, 24);
			this.myExitButton.TabIndex = 4;
			this.myExitButton.Text = "Exit";
			// 
			// CrashReportDialog
			// 
			this.AcceptButton = this.myContinueButton;
			this.ClientSize = new Size(424, 136);
			this.ControlBox = false;
			this.Controls.AddRange(new Control[] { this.myExitButton, this.myContinueButton, this.myPreviewLink, this.chkSendReport, this.myMessageLabel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CrashReportDialog";
			this.ShowInTaskbar = true;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Problem Report";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
